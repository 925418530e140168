/*
 * Dashes the caster from enemy to enemy, moving it with DOTween and spawning a slash projectile at
 * each stop. The slash count starts at 5, rises by one every three levels and is capped at 12.
 * Levels past the cap add a damage multiplier to each slash instead, and the description shows
 * both. The last move tween is stored so it can be killed before the next move and when the
 * component is disabled.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class 青莲剑步_技能 : SkillBase
{
    [Header("技能参数")]
    [Tooltip("斩击总次数")]
    public int 斩击次数 = 5;
    
    [Tooltip("每次移动到目标位置所需时间")]
    public float 移动时间 = 0.2f;
    
    [Tooltip("每次斩击后的停顿时间")]
    public float 斩击后延迟 = 0.1f;
    
    private DG.Tweening.Tween 当前移动动画;
    private const float 动画复用阈值 = 0.1f;
    
    /// <summary>
    /// 获取斩击次数描述
    /// </summary>
    private string 获取斩击次数描述(int 实际斩击)
    {
        return 严格本地化格式("技能_斩击次数描述", string.Empty, 实际斩击);
    }
    
    public override void 生成主描述()
    {
        // At level 30 this gives 5 + 10 = 15 slashes. The display is capped at 12, and the 3 extra
        // slashes show as a bonus of 45.
        int 实际斩击 = 5 + 等级 / 3;
        int 最大斩击 = Mathf.Min(实际斩击, 12);
        
        string 划痕描述 = 严格本地化("技能_青莲剑步描述", string.Empty);
        string 斩击次数描述 = 获取斩击次数描述(最大斩击);
        if (!string.IsNullOrEmpty(斩击次数描述))
        {
            划痕描述 += "\n" + 斩击次数描述;
        }
        
        if (实际斩击 > 12)
        {
            float 加成倍率 = (实际斩击 - 12) * 15;
            划痕描述 += "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_高等级_次数转倍率"), Mathf.RoundToInt(加成倍率));
        }
        
        主描述 = 划痕描述;
    }
    
    public override IEnumerator 释放技能()
    {
        if (层级.Instance.敌人层.childCount == 0)
        {
            yield break;
        }
        
        // The wait is floored at 0.01 seconds, so a zero or negative delay still yields. It is
        // built once and reused by every slash.
        WaitForSeconds 斩击间隔等待 = 协程优化工具.等待(Mathf.Max(0.01f, 斩击后延迟));
        GameObject 当前目标 = null;

        int 实际斩击 = Mathf.Min(5 + 等级 / 3, 12);
        for (int i = 0; i < 实际斩击; i++)
        {
            // Passing the previous target steers the pick away from it. Null means no living enemy
            // is left, which ends the skill early.
            当前目标 = 获取随机目标(当前目标);
            if (当前目标 == null)
            {
                yield break;
            }

            释放者.目标 = 当前目标;
            调整朝向();

            yield return 优化移动到目标(当前目标.transform.position).WaitForCompletion();
                        
            播放动画();
            创建斩击特效();

            // No pause follows the final slash.
            if (i < 实际斩击 - 1)
            {
                yield return 斩击间隔等待;
            }
        }
    }
    
    private void 创建斩击特效()
    {
        if (子弹 == null)
        {
            return;
        }
        
        // The offset sign is opposite to the caster's x scale, and its size follows the scene
        // scale setting.
        float 方向 = 释放者.transform.localScale.x > 0 ? -0.06f : 0.06f;
        方向 *= 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
        Vector3 目标位置 = 释放者.transform.position + new Vector3(方向, 0f, 0f);
        
        GameObject 子弹实例 = 创建自由子弹(子弹, 目标位置);
        
        // 青莲剑步超高值加成
        int 实际斩击 = 5 + 等级 / 3;
        if (实际斩击 > 12 && 子弹实例 != null)
        {
            // Each slash past 12 adds 15 to 伤害倍率. Level 30 adds 45, matching the description.
            float 加成倍率 = (实际斩击 - 12) * 0.15f;
            子弹Base 弹丸脚本 = 子弹实例.GetComponent<子弹Base>();
            if (弹丸脚本 != null)
            {
                弹丸脚本.伤害倍率 += (long)(加成倍率 * 100);
            }
        }
    }
    
    public void 调整朝向()
    {
        if (释放者.目标 == null)
        {
            return;
        }
        
        // An equal x position counts as facing left.
        if (释放者.目标.transform.position.x - 释放者.transform.position.x > 0)
        {
            释放者.朝向右 = true;
        }
        else
        {
            释放者.朝向右 = false;
        }
    }
    
    public GameObject 获取随机目标(GameObject 当前目标)
    {
        Transform 敌人层级 = 层级.Instance.敌人层;
        if (敌人层级 == null || 敌人层级.childCount == 0)
        {
            return null;
        }

        GameObject 任意存活目标 = null;
        GameObject 非当前目标 = null;
        int 候选数量 = 0;

        foreach (Transform 敌人变换 in 敌人层级)
        {
            GameObject 敌人对象 = 敌人变换.gameObject;
            if (!敌人对象.activeSelf)
            {
                continue;
            }
            character 敌人角色 = 敌人变换.GetComponent<character>();
            if (敌人角色 == null || 敌人角色.true_hp <= 0 || 敌人角色.状态 == 角色状态.死亡)
            {
                continue;
            }

            if (任意存活目标 == null)
            {
                任意存活目标 = 敌人对象;
            }

            // The current target is kept as the fallback before being skipped, so a lone survivor
            // is picked again.
            if (敌人对象 == 当前目标)
            {
                continue;
            }

            候选数量++;
            // The k-th candidate replaces the pick with chance 1/k, so every other living enemy is
            // equally likely in one pass.
            if (UnityEngine.Random.Range(0, 候选数量) == 0)
            {
                非当前目标 = 敌人对象;
            }
        }
        return 非当前目标 != null ? 非当前目标 : 任意存活目标;
    }
    
    private DG.Tweening.Tween 优化移动到目标(Vector3 目标位置)
    {
        if (当前移动动画 != null && 当前移动动画.IsActive())
        {
            // Kill(false) stops the tween without snapping to its end, leaving the caster wherever
            // the earlier move reached.
            当前移动动画.Kill(false);
        }
        
        当前移动动画 = 释放者.transform.DOMove(目标位置, 移动时间, false);
        return 当前移动动画;
    }

    private void OnDisable()
    {
        if (当前移动动画 != null && 当前移动动画.IsActive())
        {
            当前移动动画.Kill(false);
        }
    }
}

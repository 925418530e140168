/*
 * Fires a set of blade projectiles and flies each one along a three-point Catmull-Rom arc with
 * DOTween. 释放技能 waits 0.2 s and then runs 目标发射阶段. That phase takes one snapshot of the living
 * enemies, spawns the projectiles from the pool and starts one 执行目标发射 per projectile without
 * waiting for it. 执行目标发射 settles the landing point, either the assigned enemy or a random spot
 * beside the caster, and hands off to 曲线发射. The completion callback of 曲线发射 applies damage through
 * DOTween触发伤害 and then returns the projectile.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 冰刃技能 - 发射弧形轨迹飞行的冰刃子弹，
/// 每把冰刃沿弧线飞向分配的敌人，
/// 没有敌人时飞向释放者左右的随机点。
/// </summary>
public class 冰刃_技能 : SkillBase
{
    // 重写主描述生成方法
    public override void 生成主描述()
    {
        // The localized template receives 子弹数量 as its first format argument.
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_冰刃描述"), 子弹数量);
    }

    #region 主流程

    public override System.Collections.IEnumerator 释放技能()
    {
        yield return 协程优化工具.等待(0.2f);

        // The skill coroutine ends once the last projectile has been spawned, not when the
        // projectiles land.
        yield return StartCoroutine(目标发射阶段());
    }

    public System.Collections.IEnumerator 目标发射阶段()
    {
        // 获取所有有效敌对目标
        var 有效敌人列表 = new List<character>();
        // The enemy list is built once, so enemies that appear during the volley are never
        // assigned.
        if (层级.Instance.敌人层 != null && 层级.Instance.敌人层.childCount > 0)
        {
            for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
            {
                var 敌人 = 层级.Instance.敌人层.GetChild(i).gameObject;
                if (敌人 != null)
                {
                    var 目标角色 = 敌人.GetComponent<character>();
                    if (目标角色 != null && 目标角色.true_hp > 0)
                    {
                        有效敌人列表.Add(目标角色);
                    }
                }
            }
        }

        // If this count is zero or less, nothing is fired.
        int 子弹发射数量 = 获取实际子弹数量();
        for (int i = 0; i < 子弹发射数量; i++)
        {
            // Spawn point is raised by 1.5 units above the caster.
            Vector3 发射位置 = 释放者.transform.position + Vector3.up * 1.5f;
            GameObject 冰刃 = 子弹对象池辅助.创建子弹(子弹, 发射位置, Quaternion.identity, 层级.Instance.子弹层);
            // A failed spawn uses up one of the projectiles and skips the interval wait, so the
            // next spawn happens in the same frame.
            if (冰刃 == null) continue;

            子弹Base 冰刃组件 = 冰刃.GetComponent<子弹Base>();
            if (冰刃组件 == null)
            {
                // A projectile without 子弹Base goes straight back to the pool and is never
                // launched.
                子弹对象池辅助.归还子弹(冰刃);
                continue;
            }
            冰刃组件.释放人 = 释放者;
            冰刃组件.父技能 = this;

            character 分配目标 = null;
            if (有效敌人列表.Count > 0)
            {
                // The first projectiles take distinct enemies in list order and any extra ones
                // pick at random. For example, 3 enemies and 5 blades gives blades 0 to 2 enemies
                // 0 to 2, and blades 3 and 4 random enemies.
                分配目标 = i < 有效敌人列表.Count ? 有效敌人列表[i] : 有效敌人列表[Random.Range(0, 有效敌人列表.Count)];
            }

            // This call is not awaited, so several blades are in flight at once.
            StartCoroutine(执行目标发射(冰刃, 分配目标));

            // With an interval of zero or less, every blade is spawned in the same frame.
            if (子弹间隔 > 0f)
            {
                yield return 协程优化工具.等待(子弹间隔);
            }
        }
    }

    private System.Collections.IEnumerator 执行目标发射(GameObject 冰刃, character 分配目标)
    {
        if (冰刃 == null) yield break;

        Vector3 起始位置 = 冰刃.transform.position;

        // 有存活目标则飞向目标，否则飞向随机点
        Vector3 目标位置;
        // The target is checked again because it may have died or been deactivated while earlier
        // blades were being spawned.
        if (分配目标 != null && 分配目标.true_hp > 0 && 分配目标.gameObject.activeInHierarchy)
        {
            目标位置 = 分配目标.transform.position;
        }
        else
        {
            目标位置 = 生成随机目标位置(起始位置);
            // Clearing the target makes a blade that lands on a random point deal no damage.
            分配目标 = null;
        }

        yield return StartCoroutine(曲线发射(冰刃, 起始位置, 目标位置, 分配目标));
    }

    public Vector3 生成随机目标位置(Vector3 起始位置)
    {
        Transform 释放者 = this.释放者.transform;
        // The point is level with the caster's position and lies up to 2 units to its left or
        // right. The start position passed in does not affect the result.
        Vector3 方向 = new Vector3(
            Random.Range(-2f, 2f),  // 随机左右
            0f,
            0f
        );
        
        return 释放者.transform.position + 方向;
    }

    /// <summary>DOPath 曲线发射：沿弧线飞到目标点，到达后结算伤害并回收</summary>
    private System.Collections.IEnumerator 曲线发射(GameObject 冰刃, Vector3 起始位置, Vector3 目标位置, character 目标敌人)
    {
        if (冰刃 == null) yield break;

        float 飞行速度 = 3f;
        // The duration is distance divided by 3. For example, 6 units takes 2 s.
        float 飞行时间 = Vector3.Distance(起始位置, 目标位置) / 飞行速度;

        // 三点路径：起点 → 曲线控制点 → 目标点
        Vector3 控制点 = (起始位置 + 目标位置) / 2f;
        // The midpoint is raised 1 to 2 units so that the arc bends upward.
        控制点 += Vector3.up * Random.Range(1f, 2f);  // 随机上弯

        Vector3[] path = new Vector3[] { 起始位置, 控制点, 目标位置 };

        // 用 DOPath 让冰刃沿着弧形路径飞
        // 每次更新时调整朝向使其顺滑追随轨迹
        Vector3 上一个位置 = 起始位置;

        // The landing point is fixed at launch, so the blade flies to where the enemy stood rather
        // than chasing it. SetLink ties the tween to the blade's lifetime.
        Tween tween = 冰刃.transform.DOPath(path, 飞行时间, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetEase(Ease.OutQuad)
            .SetLink(冰刃)
            .OnUpdate(() =>
            {
                if (冰刃 == null) return;
                
                Vector3 当前位置 = 冰刃.transform.position;
                // The heading comes from the displacement since the last update. A zero step keeps
                // the previous rotation, which avoids a NaN angle.
                Vector3 飞行方向 = (当前位置 - 上一个位置).normalized;
                if (飞行方向 != Vector3.zero)
                {
                    float targetAngle = Mathf.Atan2(飞行方向.y, 飞行方向.x) * Mathf.Rad2Deg;
                    // 直接设置旋转，朝向飞行方向
                    冰刃.transform.rotation = Quaternion.AngleAxis(targetAngle, Vector3.forward);
                }
                上一个位置 = 当前位置;

                // A target that dies in flight is dropped, so the completion callback deals no
                // damage.
                if (目标敌人 != null && 目标敌人.true_hp <= 0)
                {
                    目标敌人 = null;
                }
            })
            .OnComplete(() =>
            {
                // 飞行完毕，对击中目标造成伤害
                if (目标敌人 != null && 目标敌人.true_hp > 0)
                {
                    DOTween触发伤害(冰刃, 目标敌人);
                }

                if (冰刃 != null)
                {
                    // The blade's own 销毁自己 is preferred, and the pool return is used only when the
                    // component is missing.
                    var 子弹组件 = 冰刃.GetComponent<子弹Base>();
                    if (子弹组件 != null)
                    {
                        子弹组件.销毁自己();
                    }
                    else
                    {
                        子弹对象池辅助.归还子弹(冰刃);
                    }
                }
            });

        yield return tween.WaitForCompletion();
    }

    #endregion
}

/*
 * Passive skill that fires a pooled sword-wave from the caster at a target and deals flat damage
 * of 80 + 50 × 等级 when it arrives; level 3, for example, gives 230. The description uses the same
 * formula. The hit, damage record, kill and 安息 heal all run in the tween's completion callback.
 */
using UnityEngine;
using DG.Tweening;

public class 剑气_被动 : 被动技能
{
    public GameObject 剑气;

    public override void 生成主描述()
    {
        int 伤害 = 80 + 等级 * 50;
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_剑气描述"), 伤害);
    }

    /// <summary>
    /// Moves the wave in 0.5 s to the target position captured at cast time. A target that moved
    /// meanwhile is still hit if active, while one deactivated in flight takes nothing.
    /// </summary>
    public void 造成伤害(GameObject 目标, GameObject 释放人)
    {
        // 伤害计算
        int 伤害 = 80 + 等级 * 50;
        
        // 使用对象池生成剑气子弹
        GameObject 剑气对象 = 子弹对象池辅助.创建子弹(剑气, 释放人.transform.position, Quaternion.identity, 层级.Instance.子弹层);
        
        // The pool may return null, and then no wave is fired and no damage is dealt.
        if (剑气对象 == null) return;
        
        // 计算方向
        Vector2 direction = (Vector2)(目标.transform.position - 释放人.transform.position);
        // Atan2 gives the angle from +x in degrees, so a target straight above gives 90 and the
        // wave points up.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        剑气对象.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        
        // 计算目标位置（父节点坐标系）
        Vector3 localTargetPos = 剑气对象.transform.parent != null ? 
            剑气对象.transform.parent.InverseTransformPoint(目标.transform.position) : 
            目标.transform.position;
            
        // 使用DOTween移动剑气子弹
        剑气对象.transform.DOLocalMove(localTargetPos, 0.5f).OnComplete(delegate {
            // 对目标造成伤害
            if (目标 != null && 目标.gameObject.activeInHierarchy)
            {
                character 目标Char = 目标.GetComponent<character>();
                character 释放人Char = 释放人 != null ? 释放人.GetComponent<character>() : null;
                
                if (目标Char != null)
                {
                    // The fixed damage is subtracted straight from true_hp and floored at 0.
                    long 剩余血量 = 目标Char.true_hp - 伤害;
                    if (剩余血量 <= 0L)
                    {
                        目标Char.true_hp = 0L;
                    }
                    else
                    {
                        目标Char.true_hp = 剩余血量;
                    }
                    
                    // 显示伤害飘字
                    if (GamePlay.Instance != null)
                        GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 伤害.ToString());
                        
                    // 记录伤害统计
                    if (释放人Char != null)
                    {
                        // The recorded skill reference is whatever the caster is preparing at
                        // impact. The name is fixed as 剑气 and the class as 刺客.
                        SkillBase 使用的技能 = 释放人Char.当前待施法技能;
                        伤害统计工具.记录伤害(
                            归属玩家: 释放人Char,
                            伤害目标: 目标Char,
                            伤害值: 伤害,
                            技能名: "剑气",
                            是暴击: false,
                            技能引用: 使用的技能,
                            归属玩家角色ID: 0,
                            归属玩家名称: null,
                            归属玩家职业: character.职业.刺客
                        );
                    }
                    
                    // 检查目标血量是否归零
                    if (目标Char.true_hp <= 0L)
                    {
                        // Sets 凶手 before 开始死亡, so the death sequence sees the caster as killer.
                        目标Char.true_hp = 0L;
                        目标Char.凶手 = 释放人Char;
                        目标Char.开始死亡();
                        
                        // 安息被动判断
                        if (目标.CompareTag("Monster") && 释放人Char != null && 释放人Char.被动技能 != null)
                        {
                            // 安息 heals only when the victim is tagged Monster. It heals 5% of max
                            // HP, truncated (1000 gives 50), added first and then clamped to max.
                            if (释放人Char.被动技能.技能名字 == "安息")
                            {
                                int 回复量 = (int)(释放人Char.true_maxHP * 0.05f);
                                释放人Char.true_hp += 回复量;
                                if (GamePlay.Instance != null)
                                    GamePlay.Instance.发射飞字(释放人.transform.position, 伤害数字.伤害类型.治疗, 回复量.ToString());
                                
                                // The floating number shows the full 回复量 even when the clamp
                                // leaves less actually gained.
                                if (释放人Char.true_hp > 释放人Char.true_maxHP)
                                    释放人Char.true_hp = 释放人Char.true_maxHP;
                            }
                        }
                    }
                }
            }
            
            // 销毁剑气子弹
            if (剑气对象 != null)
            {
                // Only an active wave is released, either through its own 子弹Base or otherwise
                // through 子弹对象池辅助.
                if (剑气对象.activeInHierarchy)
                {
                    // 使用对象池归还子弹
                    子弹Base 子弹组件 = 剑气对象.GetComponent<子弹Base>();
                    if (子弹组件 != null)
                    {
                        子弹组件.销毁自己();
                    }
                    else
                    {
                        子弹对象池辅助.归还子弹(剑气对象);
                    }
                }
            }
        });
    }
}

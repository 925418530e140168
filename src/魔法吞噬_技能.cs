/*
 * A skill that drains every child of the enemy layer. For each one it removes mana and deals a
 * shadow hit built from the caster's physical damage and the drained amount. It then launches a
 * pooled bullet that spins, shrinks and flies to the caster over one second; when that tween ends
 * the caster gains the drained mana and the bullet is released. Enemies are handled 0.1 s apart,
 * and the drain of 8 + 5 per level is shared by description, damage and refund.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class 魔法吞噬_技能 : SkillBase
{
    /// <summary>暗影伤害系数</summary>
    public float 暗影伤害系数 = 0.6f;
    
    /// <summary>吸蓝伤害系数</summary>
    public float 吸蓝伤害系数 = 3f;
    
    public override void 生成主描述()
    {
        int 吸取量 = 8 + 等级 * 5;
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_魔法吞噬描述", true, 0, true, false, null, null, true), 吸取量);
        
        // 添加暗影伤害描述
        int 暗影系数 = (int)(暗影伤害系数 * 100);
        // Both coefficients show as truncated whole percents; the defaults 0.6 and 3 give 60 and
        // 300.
        int 吸蓝系数 = (int)(吸蓝伤害系数 * 100);
        
        string 暗影伤害描述 = I2.Loc.LocalizationManager.GetTranslation("技能_魔法吞噬_暗影伤害描述", true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(暗影伤害描述))
        {
            主描述 += "\n" + string.Format(暗影伤害描述, 暗影系数, 吸蓝系数, 等级 * 5);
        }
    }
    

    public override IEnumerator 释放技能()
    {
        // Without a caster, an enemy layer, a bullet layer or any enemy, nothing happens.
        if (释放者 == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            yield break;
        }

        if (层级.Instance.子弹层 == null)
        {
            yield break;
        }

        int 怪物数量 = 层级.Instance.敌人层.childCount;
        if (怪物数量 <= 0)
        {
            yield break;
        }

        int 吸取量 = 8 + 等级 * 5;

        foreach (Transform 怪物 in 层级.Instance.敌人层)
        {
            if (怪物 == null) continue;

            Monster 怪物脚本 = 怪物.GetComponent<Monster>();
            character 怪物角色 = 怪物.GetComponent<character>();
            // Mana drops by the drain but never below zero, while the caster's refund is always
            // the full drain amount.
            if (怪物脚本 != null)
            {
                // 扣除魔法值
                怪物脚本.true_mp = System.Math.Max(0L, 怪物脚本.true_mp - 吸取量);
            }

            // 造成暗影伤害
            if (怪物角色 != null)
            {
                long 基础伤害 = character.获取安全平均整数(释放者.true_最小物理伤害, 释放者.true_最大物理伤害);
                // Average physical damage × 暗影伤害系数 plus drain × 吸蓝伤害系数, then raised 5% per level;
                // average 100 at level 2: 60 + 18 × 3 = 114, plus 11 (11.4 rounded) = 125, before
                // defense.
                long 暗影伤害 = character.安全四舍五入到Long(基础伤害 * 暗影伤害系数 + 吸取量 * 吸蓝伤害系数);
                暗影伤害 += character.安全四舍五入到Long(暗影伤害 * 等级 * 0.05);
                long 最终伤害 = character.计算防御后伤害(怪物角色, 暗影伤害, 释放者, 150f, -1f, true, false);
                if (最终伤害 > 0)
                {
                    // HP is clamped at zero; reaching it sets the caster as killer and starts
                    // death, otherwise the hit reaction plays.
                    long 扣减血量 = 怪物角色.true_hp - 最终伤害;
                    怪物角色.true_hp = 扣减血量 > 0 ? 扣减血量 : 0;
                    
                    // 显示伤害数字
                    if (GamePlay.Instance != null)
                    {
                        GamePlay.Instance.发射飞字(怪物角色.transform.position, 伤害数字.伤害类型.普通,
                            最终伤害.ToString());
                    }
                    
                    // 记录伤害统计
                    伤害统计工具.记录伤害(释放者, 怪物角色, 最终伤害, "魔法吞噬", false, this, 0, null, character.职业.刺客, null, false);
                    
                    if (怪物角色.true_hp <= 0)
                    {
                        怪物角色.凶手 = 释放者;
                        怪物角色.开始死亡();
                    }
                    else
                    {
                        怪物角色.开始受伤();
                    }
                }
            }

            // 创建回蓝子弹
            GameObject 子弹 = 子弹对象池辅助.创建子弹(this.子弹, 怪物.transform.position, Quaternion.identity,
                层级.Instance.子弹层);
            // A bullet is spawned for each enemy even when it has no character or took no damage.
            if (子弹 != null)
            {
                // 添加子弹视觉效果
                子弹.transform.DORotate(new Vector3(0, 0, 360), 1f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear);
                子弹.transform.DOScale(Vector3.one * 0.3f, 1f).SetEase(Ease.InOutSine);

                // 子弹移动到释放者位置并增加魔法值
                Vector3 目标位置 = 子弹.transform.parent != null
                    ? 子弹.transform.parent.InverseTransformPoint(释放者.transform.position)
                    : 释放者.transform.position;

                // The target point is the caster's position converted into the bullet's parent
                // space, as the tween is local, and fixed at launch, so the bullet does not follow
                // a moving caster.
                子弹.transform.DOLocalMove(目标位置, 1f).OnComplete(() =>
                {
                    // The refund is skipped if the caster is gone or inactive when the bullet
                    // arrives; mana is capped at true_maxMP.
                    if (释放者 != null && 释放者.gameObject.activeInHierarchy)
                    {
                        释放者.true_mp += 吸取量;
                        if (释放者.true_mp >= 释放者.true_maxMP)
                        {
                            释放者.true_mp = 释放者.true_maxMP;
                            if (GamePlay.Instance != null)
                            {
                                GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.回蓝,
                                    "+" + 吸取量.ToString());
                            }

                            释放者.开始受伤();
                        }
                    }

                    // 销毁子弹
                    if (子弹 != null && 子弹.activeInHierarchy)
                    {
                        // A bullet with 子弹Base releases itself through 销毁自己; otherwise it goes
                        // straight back to the pool; an already inactive bullet is left alone.
                        子弹Base 子弹组件 = 子弹.GetComponent<子弹Base>();
                        if (子弹组件 != null)
                        {
                            子弹组件.销毁自己();
                        }
                        else
                        {
                            子弹对象池辅助.归还子弹(子弹);
                        }
                    }
                });

                // The wait only happens after a successful spawn, so a failed spawn moves on to
                // the next enemy at once.
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}

/*
 * On hit, deals extra damage equal to the caster's max MP × skill level × 2.4%, passed through the
 * defence calculation. The result is subtracted from the target's HP, shown as a number and
 * recorded in the damage statistics. If the target dies, it is credited to the caster and starts
 * dying. When the target is tagged Monster and the caster's passive is 安息, the caster also regains
 * 5% of max HP, capped at max.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 月光箭子弹 - 继承自子弹Base
/// </summary>
public class 月光箭_子弹 : 子弹Base
{
    public override void 造成额外伤害(character 伤害目标)
    {
        if (释放人 == null || 伤害目标 == null || 伤害目标.true_hp <= 0) return;

        // 额外伤害：释放人最大MP × 技能等级 × 2.4%，经过防御计算
        if (伤害目标.true_hp > 0)
        {
            // Treated as level 1 when the bullet has no parent skill.
            int 技能等级 = 父技能 != null ? 父技能.等级 : 1;
            // Example: 500 max MP at level 3 gives 500 × 3 × 0.024 = 36. The raw value is never
            // below 1.
            int naturalDamage = Mathf.Max(1, character.安全四舍五入到Int(释放人.true_maxMP * (double)技能等级 * 0.024f));
            int extraDamage = character.计算防御后伤害(伤害目标, naturalDamage, 释放人, 150f, -1f, true, false);
            // Damage that defence reduces to zero stops here, so nothing is shown or recorded.
            if (extraDamage <= 0)
            {
                return;
            }

            long newHP = 伤害目标.true_hp - extraDamage;
            伤害目标.true_hp = newHP <= 0 ? 0 : newHP;
            if (GamePlay.Instance != null)
            {
                // Shown in the mana-restore number style rather than as plain damage.
                GamePlay.Instance.发射飞字(伤害目标.transform.position, 伤害数字.伤害类型.回蓝, extraDamage.ToString());
            }

            if (释放人 != null)
            {
                // Credited to the owning player when one is set, otherwise to the caster.
                伤害统计工具.记录伤害(归属玩家 != null ? 归属玩家 : 释放人, 伤害目标, extraDamage, "月光箭", false, 父技能, 0, null, character.职业.刺客);
            }

            if (伤害目标.true_hp <= 0)
            {
                伤害目标.true_hp = 0;
                伤害目标.凶手 = 释放人;
                伤害目标.开始死亡();

                if (伤害目标.gameObject.CompareTag("Monster") && 释放人.被动技能 && 释放人.被动技能.技能名字 == "安息")
                {
                    int healAmount = character.安全四舍五入到Int(释放人.true_maxHP * (double)0.05f);
                    // The clamp comes after the floating text, so the text can show more than was
                    // actually restored.
                    释放人.true_hp += healAmount;
                    if (GamePlay.Instance != null)
                    {
                        GamePlay.Instance.发射飞字(释放人.transform.position, 伤害数字.伤害类型.治疗, healAmount.ToString());
                    }
                    if (释放人.true_hp > 释放人.true_maxHP)
                    {
                        释放人.true_hp = 释放人.true_maxHP;
                    }
                }
            }
        }
    }
}

/*
 * Handles a firework projectile hitting a character. The hit is scaled from the caster's fire
 * mastery, then reduced by the target's defence. It is recorded under a skill source, shown as a
 * floating number and taken from health. Any reflect damage then goes back to the caster through
 * the same defence rule. Every hit on a live target with charges left spends one pierce charge,
 * even when defence absorbs it all.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class 子弹烟花 : 子弹Base
{
    public override void 造成伤害(character 伤害目标)
    {
        if (伤害目标.状态 != 角色状态.死亡 && 穿透 > 0)
        {
            // Example: 火焰掌握 0.3 gives 0.75; the int cast truncates it to 0 and Max lifts it to 1,
            // so the hit before defence is never zero.
            float 张力伤害 = 释放人.true_火焰掌握 * 2.5f;
            int 火焰打击 = Mathf.Max(1, (int)张力伤害);
            int 实际伤害 = character.计算防御后伤害(伤害目标, 火焰打击, 释放人);
            if (实际伤害 <= 0)
            {
                穿透--;
                return;
            }

            character 归属角色 = 归属玩家 != null ? 归属玩家 : 释放人;
            // The source label falls back from 归属技能名 to the parent skill's name, then to a fixed
            // name.
            string 统计来源 = !string.IsNullOrEmpty(归属技能名)
                ? 归属技能名
                : (父技能 != null ? 父技能.技能名 : "纵火者烟花");
            伤害统计工具.记录伤害(归属角色, 伤害目标, 实际伤害, 统计来源, false, 父技能);

            GamePlay.Instance.发射飞字(伤害目标.transform.position, 伤害数字.伤害类型.普通, 实际伤害.ToString());

            // The subtraction is done in long and clamped at zero before being written back as
            // int.
            long 血量剩余 = 伤害目标.true_hp - 实际伤害;
            伤害目标.true_hp = 血量剩余 <= 0 ? 0 : (int)血量剩余;

            if (伤害目标.true_hp <= 0)
            {
                伤害目标.凶手 = 释放人;
                伤害目标.开始死亡();
            }
            else
            {
                伤害目标.开始受伤();
            }

            if (击中效果)
            {
                GameObject E = Instantiate(击中效果, transform.parent);
                E.transform.localPosition = transform.localPosition;
            }

            if (伤害目标.true_伤害反弹 > 0)
            {
                // Reflect uses the target's own 反弹伤害 value, not the damage just dealt, and is only
                // tried when true_伤害反弹 is positive.
                long 反弹最终伤害 = character.计算防御后伤害(释放人, 伤害目标.反弹伤害, 伤害目标);
                if (反弹最终伤害 > 0)
                {
                    long 我方剩余 = 释放人.true_hp - 反弹最终伤害;
                    释放人.true_hp = 我方剩余 <= 0 ? 0 : (int)我方剩余;
                    GamePlay.Instance.发射飞字(伤害目标.transform.position, 伤害数字.伤害类型.普通, 反弹最终伤害.ToString());
                    if (释放人.true_hp <= 0)
                    {
                        释放人.开始死亡();
                    }
                    else
                    {
                        释放人.开始受伤();
                    }
                }
            }

            穿透--;
        }
    }
}

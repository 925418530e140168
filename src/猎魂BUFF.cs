/*
 * Applies or stacks a damage buff under a given transform. If a child Buff with the same name
 * exists, its duration and remaining time grow by the template's duration plus the extra time, and
 * its 单次伤害 grows by a freshly computed amount. Otherwise the template is instantiated under the
 * layer, linked to target and caster, and given that damage. A missing layer, template, target or
 * caster makes the call do nothing.
 */
using System;
using UnityEngine;

    public class 猎魂BUFF : BuffSkill
    {
        public override void 上buff(string buff名, Transform 层, float 额外持续时间 = 0f)
        {
            long 计算单次伤害(character src)
            {
                // With no character component on the caster the damage is zero, so a stack still
                // lengthens the buff without adding damage.
                if (src == null)
                {
                    return 0L;
                }

                long 基础伤害 = character.获取安全平均整数(src.true_最小物理伤害, src.true_最大物理伤害);
                // Damage is the caster's average physical damage times 0.25 + 0.08 per level plus
                // the talent bonus; average 100 at level 5 with no talent gives 100 × 0.65 = 65.
                double 赋魔伤害倍率 = 0.25 + 0.08 * src.level;
                赋魔伤害倍率 += TalentEffectHelper.获取猎魂标记伤害加成(src); // 应用天赋加成
                return character.安全四舍五入到Int(基础伤害 * 赋魔伤害倍率);
            }

            if (层 == null || buff == null || 目标角色 == null || 释放角色 == null)
            {
                return;
            }

            character src = 释放角色.GetComponent<character>();

            if (层.childCount > 0)
            {
                bool existed = false;

                // Every child whose name matches is extended, not just the first.
                foreach (Transform child in 层)
                {
                    Buff childBuff = child.GetComponent<Buff>();
                    if (childBuff == null || childBuff.buff名 != buff名)
                    {
                        continue;
                    }

                    existed = true;
                    Buff 模板Buff = buff.GetComponent<Buff>();
                    // A template without a Buff still marks the match as existing, so nothing is
                    // added and no new copy is made.
                    if (模板Buff == null)
                    {
                        continue;
                    }

                    float 总额外加成 = 模板Buff.持续时间 + 额外持续时间;
                    childBuff.持续时间 += 总额外加成;
                    childBuff.剩余时间 += 总额外加成;
                    childBuff.单次伤害 = character.安全四舍五入到Long(childBuff.单次伤害 + 计算单次伤害(src));
                }

                if (!existed)
                {
                    GameObject newBuff = UnityEngine.Object.Instantiate(buff, 层);
                    Buff newScript = newBuff.GetComponent<Buff>();
                    if (newScript == null)
                    {
                        return;
                    }
                    newScript.触发角色 = 目标角色.GetComponent<character>();
                    newScript.释放角色 = 释放角色.GetComponent<character>();
                    newScript.持续时间 += 额外持续时间;
                    newScript.剩余时间 += 额外持续时间;
                    newScript.单次伤害 = 计算单次伤害(src);
                    newBuff.transform.localPosition = Vector3.zero;
                }
            }
            else
            {
                // An empty layer goes straight to a new instance, set up as in the no-match case.
                GameObject newBuff = UnityEngine.Object.Instantiate(buff, 层);
                Buff newScript = newBuff.GetComponent<Buff>();
                if (newScript == null)
                {
                    return;
                }
                newScript.触发角色 = 目标角色.GetComponent<character>();
                newScript.释放角色 = 释放角色.GetComponent<character>();
                newScript.持续时间 += 额外持续时间;
                newScript.剩余时间 += 额外持续时间;
                newScript.单次伤害 = 计算单次伤害(src);
                newBuff.transform.localPosition = Vector3.zero;
            }
        }
    }

/*
 * Decides whether a configured buff prefab lands on a target each time 判断触发BUff is called, then
 * creates it in, or merges it into, the target's buff or debuff container. 判断触发BUff adds talent,
 * passive and blessing bonuses to 触发概率 and rolls once against Random.value. On success it picks
 * the target's debuff or buff transform and hands off to 上buff, along with any extra duration.
 * 上buff screens immunity and control resistance, computes duration and per-tick damage with talent
 * bonuses, then either stacks onto an existing mergeable Buff or sets up a fresh one. Both public
 * methods catch and log exceptions instead of throwing.
 */
using UnityEngine;
using static GamePlay;
using static 东方神话词条辅助;

public class BuffSkill : MonoBehaviour
{
    /// <summary>
    /// Damage-over-time debuffs ignore the prefab's own duration and tick interval and use these
    /// two values instead: 15 s long, ticking every 0.5 s.
    /// </summary>
    private const float 默认持续伤害Debuff时长 = 15f;
    private const float 默认持续伤害Debuff间隔 = 0.5f;

    public GameObject 目标角色;     // 目标游戏对象
    public GameObject 释放角色;     // 释放角色游戏对象
    public GameObject buff;        // buff   
    public float 触发概率;         // 触发概率

    /// <summary>
    /// 挂载本组件的技能名字，生成 buff 时写入 Buff.归属技能名。
    /// </summary>
    public string 来源技能名;
    public SkillBase 来源技能引用;

    /// <summary>
    /// Rounds through character.安全四舍五入到Int and clamps to at least 最低值, or to at least 0 when 最低值 is
    /// 0 or less; for example 0.4 with 最低值 1 gives 1.
    /// </summary>
    private static int 安全四舍五入到正整型(double value, int 最低值 = 0)
    {
        int r = character.安全四舍五入到Int(value);
        return 最低值 > 0 ? Mathf.Max(最低值, r) : Mathf.Max(0, r);
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// Counts as damage-over-time only when the buff is a debuff and either its 类型 is 中毒, 流血 or 燃烧
    /// or its buff名 matches one of the four listed names, so the name check also catches buffs
    /// whose 类型 is something else.
    /// </summary>
    private static bool 是持续伤害Debuff(Buff buff组件)
    {
        if (buff组件 == null)
        {
            return false;
        }

        if (!buff组件.isDebuff)
        {
            return false;
        }

        if (buff组件.类型 == Buff.buff类型.中毒
            || buff组件.类型 == Buff.buff类型.流血
            || buff组件.类型 == Buff.buff类型.燃烧)
        {
            return true;
        }

        return buff组件.buff名 == "中毒"
            || buff组件.buff名 == "种田"
            || buff组件.buff名 == "流血"
            || buff组件.buff名 == "燃烧";
    }

    /// <summary>
    /// Returns the fixed 15 s for damage-over-time debuffs, otherwise the prefab's own 持续时间, and 0
    /// for null.
    /// </summary>
    private static float 获取基础持续时间(Buff buff组件)
    {
        if (是持续伤害Debuff(buff组件))
        {
            return 默认持续伤害Debuff时长;
        }

        return buff组件 != null ? buff组件.持续时间 : 0f;
    }

    private static float 获取基础伤害间隔(Buff buff组件)
    {
        if (是持续伤害Debuff(buff组件))
        {
            return 默认持续伤害Debuff间隔;
        }

        return buff组件 != null ? buff组件.伤害间隔 : 0f;
    }

    /// <summary>
    /// Control means stun, freeze or slow by 类型, or any buff whose 形式 stops behaviour or slows;
    /// only these reach the resistance checks in 上buff.
    /// </summary>
    private static bool 是控制类Debuff(Buff buff组件)
    {
        if (buff组件 == null)
        {
            return false;
        }

        return buff组件.类型 == Buff.buff类型.眩晕
            || buff组件.类型 == Buff.buff类型.冻结
            || buff组件.类型 == Buff.buff类型.减速
            || buff组件.形式 == Buff.生效形式.停止行为
            || buff组件.形式 == Buff.生效形式.减速;
    }

    /// <summary>
    /// Builds a "source|buff" key such as "盾击|眩晕", falling back to the GameObject name, then to
    /// 未命名来源, and to 控制 when the buff has no name.
    /// </summary>
    private string 生成传奇BOSS控制标识(Buff buff组件)
    {
        string 来源 = !string.IsNullOrWhiteSpace(来源技能名) ? 来源技能名 : gameObject.name;
        if (string.IsNullOrWhiteSpace(来源))
        {
            来源 = "未命名来源";
        }

        string buff名 = buff组件 != null && !string.IsNullOrWhiteSpace(buff组件.buff名) ? buff组件.buff名 : "控制";
        return $"{来源}|{buff名}";
    }

    private void 安全获取GamePlay引用()
    {
    }

    /// <summary>
    /// 按触发概率（含天赋、被动、赐福加成）判断是否给目标施加 buff
    /// </summary>
    public void 判断触发BUff()
    {
        // The bonus is accumulated across two separate try blocks, so an exception while reading
        // talents still lets the roll happen with whatever was added so far.
        float 附加概率 = 0f;
        try {
            character 释放 = 释放角色?.GetComponent<character>();
            Buff buff组件 = buff?.GetComponent<Buff>();
            // Only freeze buffs gain the caster's soul-freeze talent chance.
            if (释放 != null && buff组件 != null && buff组件.类型 == Buff.buff类型.冻结)
                附加概率 += TalentEffectHelper.获取灵魂冰冻几率(释放);

            // 被动：麻痹 增加眩晕几率
            if (释放?.被动技能 != null)
            {
                string buffName = buff组件?.buff名;
                if (buffName == "眩晕" && 释放.被动技能.技能名字 == "麻痹")
                {
                    // Passive 麻痹 adds 0.05 plus 0.05 per level, capped at 0.5; level 3 gives 0.2,
                    // and level 9 or higher gives 0.5.
                    附加概率 += Mathf.Min(0.05f + 释放.被动技能.等级 * 0.05f, 0.5f);
                }
            }
        } catch (System.Exception e) {
            Debug.LogError($"BuffSkill判断触发BUff异常: {e.Message}");
        }

        try {
            Buff buff组件 = buff?.GetComponent<Buff>();

            if (Instance?.赐福 == GamePlay.全局赐福.火之王赐福)
            {
                if (buff组件?.buff名 == "燃烧")
                {
                    // The blessing value is a percentage, so a 赐福数值 of 20 adds 0.2 to the burn
                    // chance.
                    附加概率 += Instance.赐福数值 / 100f;
                }
            }

            // The total is capped at 1; for example 0.3 plus a 0.2 bonus passes when Random.value
            // is below 0.5, and a total of 0 or less never passes.
            if (Mathf.Min(触发概率 + 附加概率, 1f) > UnityEngine.Random.value)
            {
                string buffName = buff组件?.buff名;
                // isDebuff picks the container: debuffs go to the target's debuff transform with
                // extra duration, everything else to its buff transform with none.
                if (buff组件?.isDebuff == true)
                {
                    character 目标 = 目标角色?.GetComponent<character>();
                    if (目标?.debuff != null)
                    {
                        float 额外持续 = 0f;
                        character 释放D = 释放角色?.GetComponent<character>();
                        if (释放D != null && buffName == "眩晕")
                        {
                            // Extra stun time depends on which skill object this component sits
                            // on, matched by substring of the GameObject name; 跳斩 also tries its
                            // follow-up talent effect.
                            if (gameObject.name.Contains("盾击"))
                            {
                                额外持续 = TalentEffectHelper.获取盾击眩晕时间(释放D);
                            }
                            else if (gameObject.name.Contains("跳斩"))
                            {
                                额外持续 = TalentEffectHelper.获取跳斩眩晕时间(释放D);
                                TalentEffectHelper.尝试触发跳斩圣辉(释放D);
                            }
                        }
                        // 冰冻类debuff额外延长
                        if (释放D != null && buffName == "冻结")
                            额外持续 += TalentEffectHelper.获取绝对零度冻结延长(释放D);
                        // 冰墙类debuff额外延长
                        if (释放D != null && gameObject.name.Contains("冰墙"))
                            额外持续 += TalentEffectHelper.获取冰墙持续加成(释放D);
                        上buff(buffName, 目标.debuff, 额外持续);
                    }
                }
                else
                {
                    character 目标 = 目标角色?.GetComponent<character>();
                    if (目标?.buff != null)
                    {
                        上buff(buffName, 目标.buff);
                    }
                }
            }
        } catch (System.Exception e) {
            Debug.LogError($"BuffSkill触发buff异常: {e.Message}");
        }
    }

    /// <summary>
    /// 施加 Buff，子类可重写此方法以添加自定义行为
    /// </summary>
    /// <param name="buff名">Buff名称</param>
    /// <param name="层">目标Buff容器</param>
    /// <param name="额外持续时间">额外持续时间（用于灵魂技能等增加持续时间）</param>
    public virtual void 上buff(string buff名, Transform 层, float 额外持续时间 = 0f)
    {
        try
        {
            character 目标 = 目标角色?.GetComponent<character>();
            目标角色?.GetComponent<Monster>();
            Buff buff组件 = buff?.GetComponent<Buff>();
            {
                // The immunity check runs before the null checks on buff and 层, receiving the
                // caster's character or null.
                if (目标 != null && 目标.应免疫该Buff(buff组件, 释放角色 != null ? 释放角色.GetComponent<character>() : null))
                    return;
            }

            // Control debuffs can be blocked three ways, in this order: the necklace affix, the
            // demon set's control immunity, then a roll against the highest 词条_倔强 value used as a
            // probability, so 0.15 blocks 15% of attempts.
            if (目标 != null && 是控制类Debuff(buff组件))
            {
                if (饰品词条管理器.Instance != null && 饰品词条管理器.Instance.检查不屈意志项链(目标))
                    return;

                if (目标.套装层?.恶魔 != null)
                {
                    if (目标.套装层.恶魔.是否控制免疫())
                        return;
                }

                词条base 倔强词条 = 目标.获取最高数值词条("词条_倔强");
                if (倔强词条 != null && UnityEngine.Random.value < 倔强词条.属性增伤百分比)
                {
                    return;
                }
            }

            if (buff == null || 层 == null)
            {
                return;
            }

            bool 是复用已有buff = false;
            // Returns either an existing mergeable instance under 层, with the out flag set true,
            // or a new one; later steps branch on that flag.
            Buff 实例 = Buff.获取或创建可合并Buff(buff, 层, out 是复用已有buff);

            目标 = 目标角色?.GetComponent<character>();
            character 释放 = 释放角色?.GetComponent<character>();

            if (实例 != null)
            {
                // Base values come from the prefab's Buff when it exists, so a reused instance's
                // accumulated numbers are not taken as the base.
                Buff 配置 = buff组件 != null ? buff组件 : 实例;

                // 刨冰天赋：伤害与持续时间加成
                float 刨冰伤害加成 = 0f;
                float 刨冰持续加成 = 0f;
                if (释放 != null && 配置.buff名 == "刨冰" && 天赋管理器.Instance != null)
                {
                    // Each point of this talent adds 8% damage and 0.5 s duration to 刨冰; 3 points
                    // give +24% and +1.5 s.
                    int 点数 = 天赋管理器.Instance.获取天赋点数(释放, "node_35_frs_ice_blade");
                    if (点数 > 0)
                    {
                        刨冰伤害加成 = 0.08f * 点数;
                        刨冰持续加成 = 0.5f * 点数;
                    }
                }

                // 点燃延展：燃烧持续与伤害加成
                float 点燃持续加成 = 0f;
                float 点燃伤害加成 = 0f;
                if (释放 != null && 配置.buff名 == "燃烧")
                {
                    点燃持续加成 = TalentEffectHelper.获取点燃延展持续加成(释放);
                    点燃伤害加成 = TalentEffectHelper.获取点燃延展伤害加成(释放);
                }

                // Sums the base duration, the caller's extra time and both talent bonuses; a
                // debuff on a BOSS keeps half, e.g. (15 + 1) × 0.5 = 8 s.
                float 持续 = 获取基础持续时间(配置) + 额外持续时间 + 刨冰持续加成 + 点燃持续加成;
                if (目标 != null && 配置.isDebuff && 目标.类型 == character.角色类型.BOSS)
                {
                    持续 *= 0.5f;
                }

                long 单次伤害 = 配置.单次伤害;
                if (刨冰伤害加成 > 0f)
                {
                    // The two multipliers compound and keep a floor of 1: 100 damage with +24%
                    // becomes 124, and then +10% gives 136.
                    单次伤害 = 安全四舍五入到正整型(单次伤害 * (double)(1f + 刨冰伤害加成), 1);
                }
                if (点燃伤害加成 > 0f)
                {
                    单次伤害 = 安全四舍五入到正整型(单次伤害 * (double)(1f + 点燃伤害加成), 1);
                }

                if (是复用已有buff)
                {
                    // Stacking a DoT extends both total and remaining time, capped at 5000 s, and
                    // adds this hit's damage to the per-tick damage only below 500 stacks; 层数
                    // stops at 500.
                    if (是持续伤害Debuff(配置))
                    {
                        实例.持续时间 = Mathf.Min(5000f, 实例.持续时间 + 持续);
                        实例.剩余时间 = Mathf.Min(5000f, 实例.剩余时间 + 持续);
                        int 当前层数 = Mathf.Clamp(实例.层数, 0, 500);
                        if (当前层数 < 500)
                        {
                            实例.单次伤害 = 安全四舍五入到正整型((double)实例.单次伤害 + 单次伤害, 1);
                        }
                        实例.层数 = Mathf.Min(500, 当前层数 + 1);
                    }
                    else
                    {
                        // Other merged buffs extend their time and add damage without any cap.
                        实例.持续时间 += 持续;
                        实例.剩余时间 += 持续;
                        实例.单次伤害 = 安全四舍五入到正整型((double)实例.单次伤害 + 单次伤害, 1);
                    }
                }
                else
                {
                    if (是持续伤害Debuff(配置))
                    {
                        // A fresh instance takes the computed values directly, and DoTs start at 1
                        // stack.
                        实例.层数 = 1;
                    }
                    实例.持续时间 = 持续;
                    实例.剩余时间 = 持续;
                    实例.单次伤害 = 单次伤害;
                }

                if (是持续伤害Debuff(配置))
                {
                    // The tick interval is reset to 0.5 s for DoTs on both new and reused
                    // instances.
                    实例.伤害间隔 = 获取基础伤害间隔(配置);
                }

                实例.触发角色 = 目标;
                实例.释放角色 = 释放;

                // Ownership fields are written only when this component has them set, so a reused
                // instance otherwise keeps its earlier owner.
                if (!string.IsNullOrEmpty(来源技能名))
                    实例.归属技能名 = 来源技能名;
                if (来源技能引用 != null)
                    实例.归属技能引用 = 来源技能引用;

                if (gameObject.name.Contains("冰墙"))
                    实例.来自冰墙 = true;

                if (释放 != null && 目标 != null && 实例.isDebuff)
                {
                    // Suppression is attempted only for debuffs, and only when both caster and
                    // target have a character.
                    东方神话词条辅助.尝试触发镇压(释放, 目标, 实例);
                }

                实例.transform.localPosition = Vector3.zero;
                // Only new instances are pool-activated and switched on; for a reused instance
                // only its numbers change.
                if (!是复用已有buff)
                {
                    实例.池化激活();
                    实例.gameObject.SetActive(true);
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"上buff方法发生异常: {ex.Message}");
        }
    }
}

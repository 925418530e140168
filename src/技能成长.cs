/*
 * Holds the growth settings for one skill and applies them to the SkillBase or 被动技能 component on
 * the same GameObject. 确保层级引用 rebinds those two references; it runs in Awake, OnEnable and Start,
 * and again before 根据等级升级. 计算升级消耗 prices the next level from the skill kind and level. 升级 applies
 * one level of growth, while 根据等级升级 replays the growth for every level already reached. 升级子弹 adds
 * flat increments to a bullet, and the cooldown helpers keep SkillBase.CDtime from dropping below
 * the floor given by 获取最小冷却时间.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class 技能成长 : MonoBehaviour
{
    // 技能效果枚举
    public enum 升级类型
    {
        /// <summary>
        /// 升级 and 根据等级升级 handle only 普通技能 and 被动技能; both switches do nothing for the two 特殊 values.
        /// </summary>
        普通技能,
        被动技能,
        特殊被动技能,
        特殊普通技能
    }

    public SkillBase 技能;

    public 被动技能 被动;
    [HideInInspector]
    public int 子弹数量;
    public float 冷却减少;
    public long 伤害倍率;
    public int 穿透;
    public float 击退;
    public float buff概率;
    public 升级类型 类型;
    /// <summary>
    /// Step added on each 被动技能升级 call: truncated to int for flat stats, divided by 100 for
    /// fractional ones.
    /// </summary>
    public float 升级倍率;
    public int 吸血 = 0;
    public int 吸蓝 = 0;
    /// <summary>
    /// Set by 计算升级消耗; it is a gold cost only while 消耗金币 is true.
    /// </summary>
    public int 升级消耗;

    [Tooltip("已废弃：子弹数量不再由技能升级增长，请通过天赋系统调整")]
    [HideInInspector]
    public int 子弹数量升级间隔 = 1;  // 每X级增加一次子弹数量（仅当子弹数量>0时有效）
    [Tooltip("冷却减少升级间隔：设置为1时每次升级都减少冷却时间，设置为3时每3级减少一次冷却时间")]
    public int 冷却减少升级间隔 = 1;  // 每X级减少一次冷却时间（仅当冷却减少>0时有效）
        [Tooltip("最小冷却限制：技能冷却时间不能低于此值，即使等级很高也无法再减少")]
    public float 最小冷却限制 = 0.1f;     // 技能冷却时间的最小值（秒）
    public bool 消耗金币 = true; // 是否消耗金币作为升级代价（终结技=false）

    void Awake()
    {
        // 确保技能和被动技能层级结构正确
        确保层级引用();
    }

    void OnEnable()
    {
        // 每次激活时都确保引用正确
        确保层级引用();
    }

    /// <summary>
    /// 确保技能和被动技能引用正确
    /// </summary>
    public void 确保层级引用()
    {
        // SkillBase 组件直接挂在技能成长 GameObject 上，优先使用自身，避免 GetComponentInParent
        // 回退到父对象链而误把其他技能引用带进来。
        SkillBase 直接技能 = GetComponent<SkillBase>();
        // An assigned reference is kept only if it sits on this same GameObject; otherwise the
        // local component is taken, which may be null.
        if (技能 == null || 技能.gameObject != gameObject)
        {
            技能 = 直接技能;
        }

        被动技能 直接被动 = GetComponent<被动技能>();
        if (被动 == null || 被动.gameObject != gameObject)
        {
            被动 = 直接被动;
        }
    }

    public void 计算升级消耗()
    {
        // Reset first so a false left over from an earlier 终结技 pricing does not carry into another
        // kind.
        消耗金币 = true; // 默认消耗金币
        if (技能)
        {
            switch (技能.技能种类)
            {
                case SkillBase.种类.普攻:
                    // Example: a level 4 普攻 costs 50 * 4^1.5 = 50 * 8 = 400.
                    升级消耗 = CalculateUpgradeCost(50, 技能.等级, 1.5);
                    break;
                case SkillBase.种类.战技:
                    升级消耗 = CalculateUpgradeCost(100, 技能.等级, 1.7);
                    break;
                case SkillBase.种类.终结技:
                    消耗金币 = false;
                    升级消耗 = CalculateUpgradeCost(25, 技能.等级, 2.0);
                    break;
            }
        }
        else if (被动 != null)
        {
            升级消耗 = CalculateUpgradeCost(100, 被动.等级, 1.5);
        }
        else
        {
            Debug.LogWarning($"[{gameObject.name}] 技能和被动技能都为空，使用默认升级消耗");
            // Falls back to level 1 of the passive curve: 100 * 1^1.5 = 100.
            升级消耗 = CalculateUpgradeCost(100, 1, 1.5);
        }
    }

    /// <summary>
    /// Level 0 gives 0, because 0 raised to a positive exponent is 0. Math.Round rounds halves to
    /// even; for example, 100 * 2^1.7 ≈ 324.9 gives 325.
    /// </summary>
    public int CalculateUpgradeCost(double 初始值, int level, double 指数)
    {
        // 公式：金额 = 常数 * (当前等级 ^ 指数)

        double 常数 = 初始值; // 初始值
        double exponent = 指数; // 指数
        double result = 常数 * Math.Pow(level, exponent);  // 计算金额
        return (int)Math.Round(result);  // 返回四舍五入的结果
    }

    public virtual void 生成主描述()
    {
    }




    /// <summary>
    /// 获取层级 - 现在使用智能引用确保方法
    /// </summary>
    public void 获取层级()
    {
        确保层级引用();
    }

    void Start()
    {
        // 确保层级引用在Start中重新检查
        确保层级引用();
    }

    public void 升级()
    {
        // Applies one level's growth on top of current values, so each call stacks with earlier
        // ones.
        switch (类型)
        {
            case 升级类型.普通技能:
                {
                    普通技能升级();
                    break;
                }
            case 升级类型.被动技能:
                {
                    被动技能升级();

                    break;
                }
        }
    }

    /// <summary>
    /// 根据等级执行对应次数的升级效果
    /// 在子弹生成后调用，确保从升级后的基础数值开始计算
    /// 支持间隔升级（如每3级或5级才减少一次冷却时间）
    /// </summary>
    public void 根据等级升级()
    {
        // Rebinds first so the levels below are read from this object's own components.
        确保层级引用();

        switch (类型)
        {
            case 升级类型.普通技能:
                // Level 1 is the base, so only levels 2..等级 are replayed. With 冷却减少 0.5, interval
                // 3, level 7 and CDtime 3.0, levels 3 and 6 qualify, giving 2.0.
                if (技能 != null)
                {
                    // 遍历从2级到当前等级，逐级检查升级条件
                    for (int i = 2; i <= 技能.等级; i++)
                    {
                        // 冷却减少 - 检查是否到达升级时机
                        if (应该减少冷却时间(i))
                        {
                            // 计算新的冷却时间
                            float 新冷却时间 = 技能.CDtime - 冷却减少;

                            // 检查是否达到最小冷却限制
                            float 最小限制 = 获取最小冷却时间();
                            if (新冷却时间 >= 最小限制)
                            {
                                // 未达到最小值，正常减少冷却时间
                                技能.CDtime -= 冷却减少;
                            }
                            else
                            {
                                // 已经或即将到达最小值，设置为最小限制
                                技能.CDtime = 最小限制;
                                // Leaving here is safe, since 是否达到冷却时间下限 would refuse every later
                                // level anyway.
                                break; // 已经达到最小限制，后续等级不再升级
                            }
                        }
                    }
                }
                break;

            case 升级类型.被动技能:
                // 被动技能可以根据等级动态升级属性
                if (被动 != null)
                {
                    // Runs 等级-1 times, so level 1 adds nothing and level 4 adds 升级倍率 three times;
                    // it adds to current values, so a second run compounds.
                    for (int i = 1; i < 被动.等级; i++)
                    {
                        被动技能升级();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// 检查是否应该在指定等级增加子弹数量
    /// </summary>
    /// <param name="等级">当前等级</param>
    /// <returns>是否应该增加子弹数量</returns>
    public bool 应该增加子弹数量(int 等级)
    {
        // 如果子弹数量增加量为0或负数，不增加
        if (子弹数量 <= 0)
        {
            return false;
        }

        // 检查是否达到子弹数量上限
        if (技能 != null && 是否达到子弹数量上限())
        {
            return false;
        }

        // 如果间隔为1，每级都增加
        if (子弹数量升级间隔 <= 1)
        {
            // Intervals of 0 or below also land here, so the modulo below never divides by zero.
            return true;
        }

        // 检查是否到达间隔等级
        return (等级 % 子弹数量升级间隔 == 0);
    }

    /// <summary>
    /// 检查是否应该在指定等级减少冷却时间
    /// </summary>
    /// <param name="等级">当前等级</param>
    /// <returns>是否应该减少冷却时间</returns>
    public bool 应该减少冷却时间(int 等级)
    {
        // 如果冷却减少量为0或负数，不减少
        if (冷却减少 <= 0f)
        {
            return false;
        }

        // 检查是否达到最小冷却限制
        if (技能 != null && 是否达到冷却时间下限())
        {
            // CDtime is already at or under the floor, so no level lowers it further.
            return false;
        }

        // 如果间隔为1，每级都减少
        if (冷却减少升级间隔 <= 1)
        {
            // Intervals of 0 or below also land here, so the modulo below never divides by zero.
            return true;
        }

        // 检查是否到达间隔等级
        return (等级 % 冷却减少升级间隔 == 0);
    }

    /// <summary>
    /// 检查是否达到子弹数量上限
    /// </summary>
    /// <returns>如果达到上限返回true，否则返回false</returns>
    public bool 是否达到子弹数量上限()
    {
        if (技能 == null)
            return false;

        int 当前子弹数量 = 技能.子弹数量;
        int 上限 = 获取最大子弹数量();

        // For example, a 战技 with 12 bullets is at its cap.
        return (当前子弹数量 >= 上限);
    }

    /// <summary>
    /// 根据技能类型获取子弹数量上限
    /// </summary>
    /// <returns>子弹数量上限</returns>
    public int 获取最大子弹数量()
    {
        if (技能 == null)
            return int.MaxValue; // 如果没有技能组件，返回无限大

        switch (技能.技能种类)
        {
            case SkillBase.种类.普攻:
                return 8;  // 普攻最大8发子弹
            case SkillBase.种类.战技:
                return 12;  // 战技最大12颗子弹
            case SkillBase.种类.终结技:
                return 15;  // 终结技最大15个子弹
            default:
                return int.MaxValue; // 其他类型无上限
        }
    }

    /// <summary>
    /// 检查是否达到冷却时间下限
    /// </summary>
    /// <returns>如果达到下限返回true，否则返回false</returns>
    public bool 是否达到冷却时间下限()
    {
        if (技能 == null)
            return false;

        float 当前冷却时间 = 技能.CDtime;
        float 下限 = 获取最小冷却时间();

        return (当前冷却时间 <= 下限);
    }

    /// <summary>
    /// 获取技能的最小冷却时间限制
    /// 优先使用Inspector中设置的最小冷却限制值，如果未设置则使用默认值
    /// </summary>
    /// <returns>最小冷却时间（秒）</returns>
    public float 获取最小冷却时间()
    {
        if (技能 == null)
            return 最小冷却限制; // 如果没有技能组件，返回设置的最小冷却限制

        // 优先使用Inspector中设置的最小冷却限制
        if (最小冷却限制 > 0f)
        {
            // The field defaults to 0.1, so the per-kind table below is used only when the
            // Inspector value is 0 or negative.
            return 最小冷却限制;
        }

        // 如果未设置，根据技能类型返回默认限制
        switch (技能.技能种类)
        {
            case SkillBase.种类.普攻:
                return 0.1f;  // 普攻最小冷却0.1秒
            case SkillBase.种类.战技:
                return 0.5f;   // 战技最小冷却0.5秒
            case SkillBase.种类.终结技:
                return 1.0f;   // 终结技最小冷却1.0秒
            default:
                // A 0 floor lets the cooldown helpers clamp CDtime to 0 rather than let it go
                // negative.
                return 0f;     // 其他类型无限制
        }
    }



    // 技能子弹属性提升
    public void 升级子弹(子弹Base 升级子弹)
    {

        // 伤害倍率提升
        if (伤害倍率 > 0)
        {
            // Every call adds these increments to the bullet's current values, so calling it twice
            // on one bullet applies them twice.
            升级子弹.伤害倍率 += 伤害倍率;
        }

        // 穿透次数增加
        if (穿透 > 0)
        {
            升级子弹.穿透 += 穿透;  // 直接增加穿透次数
        }

        // 击退距离增加
        if (击退 > 0)
        {
            升级子弹.击退 += 击退;
        }

        // Buff概率增加（需要BuffSkill组件）
        if (buff概率 > 0 )
        {
            // Expects a BuffSkill on the bullet. The probability is clamped at 1.0, so 0.9 + 0.2
            // gives 1.0.
            var buffSkill = 升级子弹.GetComponent<BuffSkill>();
            buffSkill.触发概率 = Mathf.Min(buffSkill.触发概率 + buff概率, 1.0f); // 触发概率上限为1（100%）
        }

        // 吸血/吸蓝效果（需要击中效果组件）
        // 吸血等级升级增加吸血数值
        if (吸血 > 0)
        {
            // 吸血 and 吸蓝 both add to the same 击中效果.数值 field, so setting both sums them.
            var hitEffect = 升级子弹.GetComponent<击中效果>();
            hitEffect.数值 += 吸血;
        }
        if (吸蓝 > 0)
        {
            var hitEffect = 升级子弹.GetComponent<击中效果>();
            hitEffect.数值 += 吸蓝;
        }
    }

    // 技能升级效果
    public void 普通技能升级()
    {
        // 减少冷却时间
        if (技能 != null && 应该减少冷却时间(技能.等级))
        {
            // 计算新的冷却时间
            float 新冷却时间 = 技能.CDtime - 冷却减少;

            // 检查是否达到最小冷却限制
            float 最小限制 = 获取最小冷却时间();
            // Example: with CDtime 0.3, 冷却减少 0.5 and a floor of 0.1, the result -0.2 is below the
            // floor, so CDtime becomes 0.1.
            if (新冷却时间 >= 最小限制)
            {
                // 未达到最小值，正常减少冷却时间
                技能.CDtime -= 冷却减少;
            }
            else
            {
                // 已经或即将到达最小值，设置为最小限制
                技能.CDtime = 最小限制;
            }
        }
    }

    // 被动技能属性提升
    public void 被动技能升级()
    {
        // 物理攻击
        if (被动.最大物理伤害 > 0 || 被动.最小物理伤害 > 0)
        {
            // Expects 被动 to be assigned. Only stats already above zero grow, so a passive never
            // gains a stat it lacked; flat stats add (int)升级倍率, so 2.7 adds 2.
            被动.最大物理伤害 += (int)升级倍率;
            被动.最小物理伤害 += (int)升级倍率;
        }

        // 魔法攻击
        if (被动.最大魔法伤害 > 0 || 被动.最小魔法伤害 > 0)
        {
            被动.最大魔法伤害 += (int)升级倍率;
            被动.最小魔法伤害 += (int)升级倍率;
        }

        // 防御
        if (被动.防御 > 0)
        {
            被动.防御 += (int)升级倍率;
        }

        // 移动速度
        if (被动.移动速度 > 0)
        {
            // Fractional stats add 升级倍率 / 100, so 5 adds 0.05.
            被动.移动速度 += 升级倍率 / 100f;  // 转换为百分比
        }

        // 暴击概率
        if (被动.暴击概率 > 0)
        {
            被动.暴击概率 += 升级倍率 / 100f;  // 转换为百分比
        }

        // 暴击伤害
        if (被动.暴击伤害 > 0)
        {
            被动.暴击伤害 += 升级倍率 / 100f;  // 转换为百分比
        }

        // 性质掌握属性提升
        if (被动.火焰掌握 > 0)
        {
            被动.火焰掌握 += (int)升级倍率;
        }
        if (被动.冰霜掌握 > 0)
        {
            被动.冰霜掌握 += (int)升级倍率;
        }
        if (被动.雷电掌握 > 0)
        {
            被动.雷电掌握 += (int)升级倍率;
        }
        if (被动.宠物掌握 > 0)
        {
            被动.宠物掌握 += (int)升级倍率;
        }
        if (被动.毒掌握 > 0)
        {
            被动.毒掌握 += (int)升级倍率;
        }
        if (被动.黑暗掌握 > 0)
        {
            被动.黑暗掌握 += (int)升级倍率;
        }
        if (被动.神圣掌握 > 0)
        {
            被动.神圣掌握 += (int)升级倍率;
        }

        // 闪避率
        if (被动.闪避率 > 0)
        {
            被动.闪避率 += 升级倍率 / 100f;  // 转换为百分比
        }

        // 吸血
        if (被动.吸血 > 0)
        {
            被动.吸血 += (int)升级倍率;
        }

        // 反弹伤害
        if (被动.反弹伤害 > 0)
        {
            被动.反弹伤害 += (int)升级倍率;
        }

        // 经验获取
        if (被动.成长 > 0)
        {
            被动.成长 += 升级倍率 / 100f;  // 转换为百分比
        }

        // HP/MP提升
        if (被动.hp > 0)
        {
            被动.hp += (int)升级倍率;
        }
        if (被动.mp > 0)
        {
            被动.mp += (int)升级倍率;
        }

        // 生命/魔法恢复速度
        if (被动.hp回复 > 0)
        {
            被动.hp回复 += (int)升级倍率;
        }
        if (被动.mp回复 > 0)
        {
            被动.mp回复 += (int)升级倍率;
        }

        // 技能冷却缩减
        if (被动.冷却缩减 > 0)
        {
            // Same rule: with 升级倍率 5, each call adds 0.05 to an existing nonzero reduction.
            被动.冷却缩减 += 升级倍率 / 100f; // 转换为百分比
        }
    }
}

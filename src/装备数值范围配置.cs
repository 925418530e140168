/*
 * A ScriptableObject that turns an equipment piece's quality and level into a min–max range for
 * each attribute, then rolls random values inside those ranges and writes them onto the equipment.
 * 获取配置 loads one shared asset from Resources and caches it. 尝试获取范围 uses 选择匹配项 to pick the most
 * specific enabled entry for the equipment and attribute. It computes the range with either the
 * fixed-range formula or the growth formula, then applies the result factor, the optional limits
 * and a final ordering. 应用到装备 runs this for every attribute type and hands each usable range to
 * 应用属性值, which rounds integer attributes before writing them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "装备数值范围配置", menuName = "游戏配置/装备数值范围配置")]
public class 装备数值范围配置 : ScriptableObject
{
    public const string 默认资源路径 = "装备数值范围配置";

    public enum 计算方式
    {
        固定范围 = 0,
        /// <summary>
        /// Any value other than 固定范围 falls through to the growth formula in 尝试获取范围.
        /// </summary>
        通用成长 = 1
    }

    [Serializable]
    public class 品质系数项
    {
        public int 品质 = 1;
        public float 系数 = 1f;
    }

    [Serializable]
    public class 属性范围项
    {
        public bool 启用 = true;
        public bool 通配装备类型 = false;
        public EquipBase.装备类型 装备类型;
        public bool 通配武器类型 = false;
        public EquipBase.武器类型 武器类型 = EquipBase.武器类型.无;
        public EquipBase.属性类型 属性类型 = EquipBase.属性类型.物理伤害;
        public 计算方式 方式 = 计算方式.通用成长;
        public float 固定范围品质线性最小 = 0f;
        public float 固定范围品质线性最大 = 0f;
        public bool 固定范围最小乘品质系数 = false;
        public bool 固定范围最大乘品质系数 = false;
        public bool 固定范围最小乘上限系数 = false;
        public bool 固定范围最大乘上限系数 = false;
        public float 基础小 = 1f;
        public float 基础大 = 2f;
        public float 等级加成小 = 1f;
        public float 等级加成大 = 2f;
        /// <summary>
        /// A negative value here and in the next three fields means the asset-level default (默认…)
        /// is used instead.
        /// </summary>
        public float 品质扩展系数 = -1f;
        public float 随机系数最小 = -1f;
        public float 随机系数最大 = -1f;
        public float 上限系数 = -1f;
        /// <summary>
        /// Multiplies both ends of the range; values of zero or below, or values within 0.0001 of
        /// 1, are ignored.
        /// </summary>
        public float 结果系数 = 1f;
        /// <summary>
        /// Each limit only takes effect when it is above zero, so 0 means no bound on that side.
        /// </summary>
        public bool 使用范围限制 = false;
        public float 最小限制 = 0f;
        public float 最大限制 = 0f;
    }

    public bool 启用 = true;
    /// <summary>
    /// Both denominators are floored at 1 when used, so 0 or negative values cannot divide by zero.
    /// </summary>
    public float 等级线性分母 = 20f;
    public float 等级平方根分母 = 15f;
    public float 默认品质系数 = 1f;
    public float 默认品质扩展系数 = 0.15f;
    public float 默认随机系数最小 = 0.85f;
    public float 默认随机系数最大 = 1.15f;
    public float 默认上限系数 = 1.15f;

    public List<品质系数项> 品质系数表 = new List<品质系数项>();
    public List<属性范围项> 属性范围列表 = new List<属性范围项>();

    private static 装备数值范围配置 _缓存;

    /// <summary>
    /// The cache is only filled on a successful load. If neither path finds the asset, null is
    /// returned and the next call tries loading again.
    /// </summary>
    public static 装备数值范围配置 获取配置()
    {
        if (_缓存 != null)
        {
            return _缓存;
        }
        _缓存 = Resources.Load<装备数值范围配置>(默认资源路径);
        if (_缓存 == null)
        {
            _缓存 = Resources.Load<装备数值范围配置>("配置/装备数值范围配置");
        }
        return _缓存;
    }

    public bool 尝试获取范围(EquipBase 装备, EquipBase.属性类型 类型, out float 最小, out float 最大)
    {
        最小 = 0f;
        最大 = 0f;
        // Both outputs stay 0 and false is returned whenever no range can be produced.
        if (!启用 || 装备 == null)
        {
            return false;
        }
        属性范围项 选中项 = 选择匹配项(装备, 类型);
        // The first output is the low end of the range and the second is the high end. A
        // fixed-range start is, for example, 基础小 5 + quality 3 × linear 2 = 11.
        if (选中项 == null || !选中项.启用)
        {
            return false;
        }
        if (选中项.方式 == 计算方式.固定范围)
        {
            float 品质系数 = 获取品质系数(装备.品质);
            // Each of the four flags scales only its own end of the range, so the two ends can
            // receive different multipliers.
            float 上限系数 = 选中项.上限系数 >= 0f ? 选中项.上限系数 : 默认上限系数;
            float 起点 = 选中项.基础小 + 装备.品质 * 选中项.固定范围品质线性最小;
            float 终点 = 选中项.基础大 + 装备.品质 * 选中项.固定范围品质线性最大;
            if (选中项.固定范围最小乘品质系数)
            {
                起点 *= 品质系数;
            }
            if (选中项.固定范围最大乘品质系数)
            {
                终点 *= 品质系数;
            }
            if (选中项.固定范围最小乘上限系数)
            {
                起点 *= 上限系数;
            }
            if (选中项.固定范围最大乘上限系数)
            {
                终点 *= 上限系数;
            }
            // The ends are ordered here because the per-end multipliers can push the start above
            // the end.
            最小 = Mathf.Min(起点, 终点);
            最大 = Mathf.Max(起点, 终点);
        }
        else
        {
            float 扩展系数 = 选中项.品质扩展系数 >= 0f ? 选中项.品质扩展系数 : 默认品质扩展系数;
            float 随机系数小 = 选中项.随机系数最小 >= 0f ? 选中项.随机系数最小 : 默认随机系数最小;
            float 随机系数大 = 选中项.随机系数最大 >= 0f ? 选中项.随机系数最大 : 默认随机系数最大;
            float 上限系数 = 选中项.上限系数 >= 0f ? 选中项.上限系数 : 默认上限系数;
            float 品质系数 = 获取品质系数(装备.品质);
            // For example, at level 20 with denominators 20 and 15, the level ratio is 1 + 20/20 +
            // √20/15 ≈ 2.298.
            float 等级比例 = 1f;
            等级比例 += 装备.等级 / Mathf.Max(1f, 等级线性分母);
            等级比例 += Mathf.Sqrt(装备.等级) / Mathf.Max(1f, 等级平方根分母);
            // Quality 1 or below gives growth 1. Quality 3 with an expansion factor of 0.15 gives
            // 1.3.
            float 成长系数 = 1f + Mathf.Max(0, 装备.品质 - 1) * 扩展系数;
            float 基础小 = 选中项.基础小 * 成长系数;
            float 基础大 = 选中项.基础大 * 成长系数;
            // The cap factor enlarges only the upper end. For example, base 1, growth 1.3, ratio
            // 2.298, level 20, level bonus 1, quality factor 1 and random 0.85 give (1.3 + 2.987 +
            // 20) × 0.85 ≈ 20.64.
            最小 = (基础小 + (基础小 * 等级比例 + 装备.等级 * 选中项.等级加成小) * 品质系数) * 随机系数小;
            最大 = (基础大 + (基础大 * 等级比例 + 装备.等级 * 选中项.等级加成大) * 品质系数 * 上限系数) * 随机系数大;
        }
        if (选中项.结果系数 > 0f && Math.Abs(选中项.结果系数 - 1f) > 0.0001f)
        {
            最小 = 最小 * 选中项.结果系数;
            最大 = 最大 * 选中项.结果系数;
        }
        if (选中项.使用范围限制)
        {
            if (选中项.最小限制 > 0f)
            {
                最小 = Mathf.Max(最小, 选中项.最小限制);
            }
            if (选中项.最大限制 > 0f)
            {
                最大 = Mathf.Min(最大, 选中项.最大限制);
            }
        }
        // The limits or a negative result factor can invert the range, so the ends are swapped
        // back into order here.
        if (最小 > 最大)
        {
            float 临时 = 最小;
            最小 = 最大;
            最大 = 临时;
        }
        // A range that lies entirely at or below zero counts as unusable.
        return 最大 > 0f || 最小 > 0f;
    }

    /// <summary>
    /// Returns true if at least one attribute was written. Attributes without a matching entry, or
    /// with a non-positive range, are left untouched.
    /// </summary>
    public bool 应用到装备(EquipBase 装备)
    {
        if (!启用 || 装备 == null)
        {
            return false;
        }
        bool 成功 = false;
        Array 类型数组 = Enum.GetValues(typeof(EquipBase.属性类型));
        foreach (object 项 in 类型数组)
        {
            EquipBase.属性类型 类型 = (EquipBase.属性类型)项;
            if (!尝试获取范围(装备, 类型, out float 最小, out float 最大))
            {
                continue;
            }
            if (最大 <= 0f && 最小 <= 0f)
            {
                continue;
            }
            if (应用属性值(装备, 类型, 最小, 最大))
            {
                成功 = true;
            }
        }
        return 成功;
    }

    /// <summary>
    /// The first entry whose quality matches wins. Qualities missing from the table use 默认品质系数.
    /// </summary>
    private float 获取品质系数(int 品质)
    {
        int 下标 = 0;
        while (下标 < 品质系数表.Count)
        {
            品质系数项 项 = 品质系数表[下标];
            if (项 != null && 项.品质 == 品质)
            {
                return 项.系数;
            }
            下标++;
        }
        return 默认品质系数;
    }

    /// <summary>
    /// Only enabled entries for the requested attribute are considered.
    /// </summary>
    private 属性范围项 选择匹配项(EquipBase 装备, EquipBase.属性类型 类型)
    {
        属性范围项 结果 = null;
        int 分数 = -1;
        int 下标 = 0;
        while (下标 < 属性范围列表.Count)
        {
            属性范围项 项 = 属性范围列表[下标];
            if (项 != null && 项.启用 && 项.属性类型 == 类型)
            {
                if (项.通配装备类型 || 项.装备类型 == 装备.类型)
                {
                    bool 武器匹配 = true;
                    if (装备.类型 == EquipBase.装备类型.武器)
                    {
                        武器匹配 = 项.通配武器类型 || 项.武器类型 == 装备.武器;
                    }
                    else
                    {
                        // A non-weapon can only match an entry that uses the weapon wildcard or
                        // has weapon type 无.
                        武器匹配 = 项.通配武器类型 || 项.武器类型 == EquipBase.武器类型.无;
                    }
                    if (武器匹配)
                    {
                        // A specific equipment type scores 2 and a specific weapon type scores 1,
                        // so the fully specific entry wins (3). Because the comparison is strict,
                        // the earlier entry in the list wins a tie.
                        int 当前分数 = 0;
                        当前分数 += 项.通配装备类型 ? 0 : 2;
                        当前分数 += 项.通配武器类型 ? 0 : 1;
                        if (当前分数 > 分数)
                        {
                            结果 = 项;
                            分数 = 当前分数;
                        }
                    }
                }
            }
            下标++;
        }
        return 结果;
    }

    private bool 应用属性值(EquipBase 装备, EquipBase.属性类型 类型, float 最小, float 最大)
    {
        bool 整数 = 是整数属性(类型);
        // Damage attributes roll two independent values inside the range. These become the item's
        // min and max damage, swapped so that the lower one is the minimum.
        if (类型 == EquipBase.属性类型.物理伤害)
        {
            int 随机下限 = Mathf.RoundToInt(UnityEngine.Random.Range(最小, 最大));
            int 随机上限 = Mathf.RoundToInt(UnityEngine.Random.Range(最小, 最大));
            if (随机上限 < 随机下限)
            {
                int 临时 = 随机下限;
                随机下限 = 随机上限;
                随机上限 = 临时;
            }
            装备.最小物理伤害 = 随机下限;
            装备.最大物理伤害 = 随机上限;
            return true;
        }
        if (类型 == EquipBase.属性类型.魔法伤害)
        {
            int 随机下限 = Mathf.RoundToInt(UnityEngine.Random.Range(最小, 最大));
            int 随机上限 = Mathf.RoundToInt(UnityEngine.Random.Range(最小, 最大));
            if (随机上限 < 随机下限)
            {
                int 临时 = 随机下限;
                随机下限 = 随机上限;
                随机上限 = 临时;
            }
            装备.最小魔法伤害 = 随机下限;
            装备.最大魔法伤害 = 随机上限;
            return true;
        }
        if (整数)
        {
            // Unity's float Random.Range includes both ends, and rounding can therefore reach the
            // rounded bounds.
            int 随机值 = Mathf.RoundToInt(UnityEngine.Random.Range(最小, 最大));
            switch (类型)
            {
                case EquipBase.属性类型.防御:
                    装备.防御 = 随机值;
                    break;
                case EquipBase.属性类型.hp:
                    装备.hp = 随机值;
                    break;
                case EquipBase.属性类型.mp:
                    装备.mp = 随机值;
                    break;
                case EquipBase.属性类型.hp回复:
                    装备.hp回复 = 随机值;
                    break;
                case EquipBase.属性类型.mp回复:
                    装备.mp回复 = 随机值;
                    break;
                case EquipBase.属性类型.火焰掌握:
                    装备.火焰掌握 = 随机值;
                    break;
                case EquipBase.属性类型.冰霜掌握:
                    装备.冰霜掌握 = 随机值;
                    break;
                case EquipBase.属性类型.神圣掌握:
                    装备.神圣掌握 = 随机值;
                    break;
                case EquipBase.属性类型.黑暗掌握:
                    装备.黑暗掌握 = 随机值;
                    break;
                case EquipBase.属性类型.雷电掌握:
                    装备.雷电掌握 = 随机值;
                    break;
                case EquipBase.属性类型.毒掌握:
                    装备.毒掌握 = 随机值;
                    break;
                case EquipBase.属性类型.宠物掌握:
                    装备.宠物掌握 = 随机值;
                    break;
                case EquipBase.属性类型.吸血:
                    装备.吸血 = 随机值;
                    break;
                case EquipBase.属性类型.反弹伤害:
                    装备.反弹伤害 = 随机值;
                    break;
                // Types reported by 是整数属性 but missing from this switch are not written, and the
                // call reports false.
                default:
                    return false;
            }
            return true;
        }
        // Attributes outside the integer list keep their fractional random value. Only the five
        // types below are written.
        float 随机数 = UnityEngine.Random.Range(最小, 最大);
        switch (类型)
        {
            case EquipBase.属性类型.移动速度:
                装备.移动速度 = 随机数;
                break;
            case EquipBase.属性类型.暴击概率:
                装备.暴击概率 = 随机数;
                break;
            case EquipBase.属性类型.暴击伤害:
                装备.暴击伤害 = 随机数;
                break;
            case EquipBase.属性类型.闪避率:
                装备.闪避率 = 随机数;
                break;
            case EquipBase.属性类型.冷却缩减:
                装备.冷却缩减 = 随机数;
                break;
            default:
                return false;
        }
        return true;
    }

    private static bool 是整数属性(EquipBase.属性类型 类型)
    {
        return 类型 == EquipBase.属性类型.防御
               || 类型 == EquipBase.属性类型.hp
               || 类型 == EquipBase.属性类型.mp
               || 类型 == EquipBase.属性类型.hp回复
               || 类型 == EquipBase.属性类型.mp回复
               || 类型 == EquipBase.属性类型.火焰掌握
               || 类型 == EquipBase.属性类型.冰霜掌握
               || 类型 == EquipBase.属性类型.神圣掌握
               || 类型 == EquipBase.属性类型.黑暗掌握
               || 类型 == EquipBase.属性类型.雷电掌握
               || 类型 == EquipBase.属性类型.毒掌握
               || 类型 == EquipBase.属性类型.宠物掌握
               || 类型 == EquipBase.属性类型.吸血
               || 类型 == EquipBase.属性类型.反弹伤害;
    }
}

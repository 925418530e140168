/*
 * Formats equipment affix descriptions and computes value ranges for each attribute type on a
 * piece of equipment. Small helpers detect unresolved {0}–{4} placeholders, format raw and
 * percentage parameters, and decide whether a unified description should replace handwritten text.
 * Localized templates are filled with a hard-coded Chinese fallback. 获取属性科学范围 first asks the range
 * configuration. When that is disabled or has no entry, it derives a min/max pair from level and
 * quality using 获取品质加成, and uses 视为法杖类装备 to choose between physical and magic damage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public partial class EquipBase : EquipData
{
    private static bool 包含未解析描述占位符(string 描述)
    {
        if (string.IsNullOrWhiteSpace(描述))
        {
            return false;
        }

        for (int i = 0; i <= 4; i++)
        {
            if (描述.Contains("{" + i + "}", System.StringComparison.Ordinal) ||
                描述.Contains("{" + i + "}%", System.StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    private static string 格式化描述参数原值(float 数值, bool 是整数 = false)
    {
        if (是整数)
        {
            return Mathf.RoundToInt(数值).ToString();
        }

        // "0.##" drops trailing zeros: 1.5 gives "1.5" and 2 gives "2".
        return 数值.ToString("0.##");
    }

    private static string 格式化描述参数百分值(float 数值, bool 是整数 = false)
    {
        if (是整数)
        {
            // The integer path is rounded without the ×100 scaling, so a value of 5 shows as "5".
            return Mathf.RoundToInt(数值).ToString();
        }

        // For example, 0.125 becomes "12.5", with no percent sign appended.
        return (数值 * 100f).ToString("0.##");
    }

    private bool 应优先使用统一词条描述(词条base 词条, string 统一描述)
    {
        if (词条 == null || string.IsNullOrWhiteSpace(统一描述))
        {
            return false;
        }

        // Extra-gain affixes return false here, as do names listed in 需保留手写描述词条.
        if (词条.类型 == 词条base.词条类型.额外获得)
        {
            return false;
        }

        return !需保留手写描述词条.Contains(词条.词条名称);
    }

    private string 套用占位词条描述(string 键, string 中文模板, string 参数)
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation(键);
        // Uses the Chinese template when the translation is missing, echoes the key back, or lacks
        // the {1} slot that receives the parameter.
        if (string.IsNullOrEmpty(模板) || 模板 == 键 || !模板.Contains("{1}"))
        {
            模板 = 中文模板;
        }

        try
        {
            // Slot {0} is filled with an empty string and the parameter goes into {1}.
            return string.Format(模板, string.Empty, 参数);
        }
        catch (System.FormatException)
        {
            // A localized template with braces that need more arguments throws here, so formatting
            // retries with the Chinese template.
            return string.Format(中文模板, string.Empty, 参数);
        }
    }

    /// <summary>
    /// 格式化百分比数值（例如：0.05 -> 5.00%）
    /// </summary>
    private string 格式化百分比(float 数值)
    {
        return (数值 * 100f).ToString("F2") + "%";
    }

    /// <summary>
    /// 整数型词条额外获得数量遵循0~1比例配置，同时兼容直接填写整数的旧数据。
    /// </summary>
    private int 获取离散整数词条显示值(float 数值, int 默认值 = 1)
    {
        // Fractions are read as percentages: 0.03 gives 3, and 0.004 rounds to 0 but is raised to
        // 1.
        if (数值 > 0f && 数值 < 1f)
        {
            return Mathf.Max(1, Mathf.RoundToInt(数值 * 100f));
        }

        if (数值 > 0f)
        {
            // Values of 1 or more are whole counts: 2.6 gives 3.
            return Mathf.Max(1, Mathf.RoundToInt(数值));
        }

        // Zero or negative input falls back to the default.
        return 默认值;
    }

    private int 获取灵魂灯笼显示值(词条base 词条)
    {
        if (词条 == null)
        {
            return 1;
        }

        // An explicit positive count takes precedence over the fractional custom value.
        if (词条.额外获得数量 > 0)
        {
            return 词条.额外获得数量;
        }

        return 获取离散整数词条显示值(词条.自定义浮点一);
    }

    private string 生成额外获得词条描述(词条base 词条)
    {
        if (词条 == null)
        {
            return string.Empty;
        }

        // The chance is stored as a fraction: 0.1 becomes "10.00".
        string 百分比 = (词条.自定义浮点一 * 100f).ToString("F2");
        string 键 = 词条.属性关键词;
        if (string.IsNullOrEmpty(键))
        {
            // With no keyword set, the resource name falls back to the diamond or gold key,
            // depending on the resource kind.
            键 = 词条.额外获得 == 词条base.额外获得_资源.钻石 ? "通用_钻石" : "通用_金币";
        }

        string 资源名 = 本地化(键);
        string 数量 = Mathf.Max(1, 词条.额外获得数量).ToString();
        // The template receives the percentage as {0}, the resource name as {1} and the count (at
        // least 1) as {2}.
        return string.Format(I2.Loc.LocalizationManager.GetTranslation("武器词条_获得金币描述"), 百分比, 资源名, 数量);
    }

    public (float 最小值, float 最大值) 获取属性科学范围(属性类型 类型)
    {
        装备数值范围配置 配置 = 装备数值范围配置.获取配置();

        float 配置最低, 配置最高;
        // A matching configuration entry overrides every formula below.
        if (配置 != null && 配置.启用 && 配置.尝试获取范围(this, 类型, out 配置最低, out 配置最高))
        {
            return (配置最低, 配置最高);
        }

        float 等级 = this.等级;
        float 品质系数 = 获取品质加成(this.品质);

        // At level 20 this gives 1 + 1 + √20/15 ≈ 2.30.
        float 成长系数 = 1.0f + (等级 / 20.0f) + (Mathf.Sqrt(等级) / 15.0f);
        // Quality 3 gives 1 + 2 × 0.15 = 1.3; quality 1 or lower gives 1.
        float 覆盖加成 = 1.0f + (Mathf.Max(0, this.品质 - 1) * 0.15f);

        // Upper bounds use 1.84 where lower bounds use 0.85, which keeps the range wide.
        float 上限系数 = 1.84f;

        switch (类型)
        {
            case 属性类型.物理伤害:
                if (视为法杖类装备()) return (0f, 0f);
                
                bool 拥有物理伤害 = 最大物理伤害 > 0 || 最小物理伤害 > 0;
                // Non-weapons get a physical range only if they already carry physical damage.
                if (this.类型 != 装备类型.武器 && !拥有物理伤害) return (0f, 0f);
                
                float 基础最小 = 3;
                float 基础最大 = 7;
                if (this.类型 == 装备类型.武器) {
                    switch(this.武器) {
                        case 武器类型.剑: 基础最小 = 3; 基础最大 = 7; break;
                        case 武器类型.斧: 基础最小 = 5; 基础最大 = 10; break;
                        case 武器类型.长柄: 基础最小 = 6; 基础最大 = 12; break;
                        case 武器类型.弓: 基础最小 = 4; 基础最大 = 8; break;
                        default: 基础最小 = 3; 基础最大 = 7; break;
                    }
                }

                基础最小 *= 覆盖加成;
                基础最大 *= 覆盖加成;

                // Traced for a level 1, quality 1 sword: growth ≈ 1.1167, min = 3 + (3.35 + 3) ×
                // 0.85 ≈ 8.40 and max = 7 + (7.82 + 4) × 1.84 ≈ 28.74.
                float 适配最低 = 基础最小 + (基础最小 * 成长系数 + 等级 * 3.0f) * 品质系数 * 0.85f;
                float 适配最高 = 基础最大 + (基础最大 * 成长系数 + 等级 * 4.0f) * 品质系数 * 上限系数;
                
                // Only the lower bound is clamped to at least 1.
                return (Mathf.Max(1, 适配最低), 适配最高);

            case 属性类型.魔法伤害:
                bool 拥有魔法伤害 = 最大魔法伤害 > 0 || 最小魔法伤害 > 0;
                // Magic damage applies only to staff-like gear or gear that already has magic
                // damage.
                if (!视为法杖类装备() && !拥有魔法伤害) return (0f, 0f);
                
                float 魔法基础最小 = 4 * 覆盖加成;
                float 魔法基础最大 = 9 * 覆盖加成;
                
                float 魔法适配最低 = 魔法基础最小 + (魔法基础最小 * 成长系数 + 等级 * 3.0f) * 品质系数 * 0.85f;
                float 魔法适配最高 = 魔法基础最大 + (魔法基础最大 * 成长系数 + 等级 * 4.0f) * 品质系数 * 上限系数;
                
                return (Mathf.Max(1, 魔法适配最低), 魔法适配最高);

            case 属性类型.防御:
                float 防御基础最小 = 2;
                float 防御基础最大 = 5;
                
                // Slots not named here keep the 2–5 base.
                if (this.类型 == 装备类型.衣服) { 防御基础最小 = 10; 防御基础最大 = 20; }
                else if (this.类型 == 装备类型.副手) { 防御基础最小 = 8; 防御基础最大 = 15; }
                else if (this.类型 == 装备类型.头盔 || this.类型 == 装备类型.裤子) { 防御基础最小 = 5; 防御基础最大 = 10; }

                防御基础最小 *= 覆盖加成;
                防御基础最大 *= 覆盖加成;

                float 防御适配最低 = 防御基础最小 + (防御基础最小 * 成长系数 + 等级 * 2.0f) * 品质系数 * 0.85f;
                float 防御适配最高 = 防御基础最大 + (防御基础最大 * 成长系数 + 等级 * 3.0f) * 品质系数 * 上限系数;
                
                return (Mathf.Max(1, 防御适配最低), 防御适配最高);

            case 属性类型.hp:
                float hp基础最小 = 20 * 覆盖加成; 
                float hp基础最大 = 50 * 覆盖加成; 
                
                float hp适配最低 = hp基础最小 + (hp基础最小 * 成长系数 + 等级 * 8.0f) * 品质系数 * 0.85f;
                float hp适配最高 = hp基础最大 + (hp基础最大 * 成长系数 + 等级 * 12.0f) * 品质系数 * 上限系数;
                return (Mathf.Max(1, hp适配最低), hp适配最高);

            case 属性类型.mp:
                float mp基础最小 = 10 * 覆盖加成;
                float mp基础最大 = 30 * 覆盖加成;
                
                float mp适配最低 = mp基础最小 + (mp基础最小 * 成长系数 + 等级 * 8.0f) * 品质系数 * 0.85f;
                float mp适配最高 = mp基础最大 + (mp基础最大 * 成长系数 + 等级 * 12.0f) * 品质系数 * 上限系数;
                // MP uses the HP-style formula and then scales both ends by 0.15.
                return (Mathf.Max(1, mp适配最低 * 0.15f), mp适配最高 * 0.15f);

            case 属性类型.移动速度:
                // Level is ignored here; at quality 1 the maximum is 0.2 × 1.0 × 1.6 = 0.32.
                return (0.05f, 0.2f * 品质系数 * 1.6f);

            case 属性类型.暴击概率:
                // At quality 1 the maximum is 0.075 × 1.6 = 0.12, capped at 0.3 for high quality.
                return (0.01f, Mathf.Min((0.05f + this.品质 * 0.025f) * 1.6f, 0.3f));

            case 属性类型.暴击伤害:
                return (0.15f, Mathf.Min((0.3f + this.品质 * 0.1f) * 1.6f, 1.3f));

            case 属性类型.冷却缩减:
                return (0.01f, Mathf.Min((0.03f + this.品质 * 0.015f) * 1.6f, 0.15f));

            case 属性类型.闪避率:
                return (0.01f, Mathf.Min((0.02f + this.品质 * 0.01f) * 1.6f, 0.1f));

            case 属性类型.hp回复:
            case 属性类型.mp回复:
                // Regeneration grows linearly with level; at level 1 and quality 1 the range is
                // (1, 1.84).
                float 基础 = 1.0f + (this.品质 - 1) * 0.33f;
                float 系数 = 0.0368f + (this.品质 - 1) * 0.0117f;
                float 最小hp = 基础 + (等级 - 1f) * 系数;
                return (Mathf.Max(1, 最小hp * 0.85f), 最小hp * 上限系数);

            case 属性类型.火焰掌握:
            case 属性类型.冰霜掌握:
            case 属性类型.神圣掌握:
            case 属性类型.黑暗掌握:
            case 属性类型.雷电掌握:
            case 属性类型.毒掌握:
            case 属性类型.宠物掌握:
                // All seven mastery types share one formula.
                float 掌握基础 = 2 * 覆盖加成;
                float 掌握最低 = 掌握基础 + (掌握基础 * 成长系数 + 等级 * 1.0f) * 品质系数 * 0.85f;
                float 掌握最高 = 掌握基础 + (掌握基础 * 成长系数 + 等级 * 1.5f) * 品质系数 * 上限系数;
                return (Mathf.Max(1, 掌握最低), 掌握最高);

            case 属性类型.吸血:
            case 属性类型.反弹伤害:
                float 深掌握基础 = 1 * 覆盖加成;
                float 深掌握最低 = 深掌握基础 + (深掌握基础 * 成长系数 + 等级 * 1.0f) * 品质系数 * 0.85f;
                float 深掌握最高 = 深掌握基础 + (深掌握基础 * 成长系数 + 等级 * 1.5f) * 品质系数 * 上限系数;
                return (Mathf.Max(1, 深掌握最低), 深掌握最高);

            default:
                // Attribute types not handled above get an empty range.
                return (0f, 0f);
        }
    }

    private float 获取品质加成(int 品质)
    {
        switch (品质)
        {
            case 1: return 1.0f;
            case 2: return 1.3f;
            case 3: return 1.4f;
            case 4: return 1.6f;
            case 5: return 1.8f;
            case 6: return 2.0f;
            case 7: return 2.5f;
            case 8: return 3.0f;
            case 9: return 3.5f;
            case 10: return 4.0f;
            // Qualities outside 1–10 follow a linear rule: 12 gives 6.5 and 0 gives 0.5.
            default: return 1.0f + (品质 - 1) * 0.5f;
        }
    }

    private bool 视为法杖类装备()
    {
        if (类型 == 装备类型.武器 && 武器 == 武器类型.杖)
        {
            return true;
        }

        // The 符卡 set counts as staff-like regardless of slot or weapon type.
        return 套装 == 装备套装.符卡;
    }
}

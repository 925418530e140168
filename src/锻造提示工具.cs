/*
 * Builds the rich-text strings and fills the hover tooltips for forging and inlay materials in the
 * forge UI. Callers pass a tooltip Transform whose children by index are an icon Image (0), a name
 * text (1) and a description text (2); some paths also use a quality text (4). Inlay descriptions
 * come from the material's non-zero stats. Forging descriptions come from a switch on the item's
 * name key, plus an optional "affix pool" block that the forge table UI reached through
 * 层级.Instance supplies. The shown methods keep no mutable state between calls, and every visible
 * string goes through I2 LocalizationManager.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using System.Collections.Generic;

public static class 锻造提示工具
{
    private static readonly Dictionary<int, Vector2> 提示框初始尺寸缓存 = new Dictionary<int, Vector2>();
    private static readonly Dictionary<int, Vector2> 描述区初始尺寸缓存 = new Dictionary<int, Vector2>();
    /// <summary>
    /// Raw affix keys that never appear in a pool preview. They are matched with ordinal comparison
    /// against 词条名称 before localization, so a translated name that equals one of these keys is not
    /// filtered.
    /// </summary>
    private static readonly HashSet<string> 非法锻造词条键 = new HashSet<string>(StringComparer.Ordinal)
    {
        "武器词条_通用附加伤害",
        "武器词条_通用附加伤害附加伤害",
        "武器词条_通用吸血",
        "词条_溢出",
        "词条_勒索",
        "词条_绩效奖金",
        "词条_赔偿",
        "词条_保护费",
        "技能_返还"
    };

    /// <summary>
    /// 重置提示框尺寸到初始状态
    /// 用于在切换物品前先重置尺寸，避免状态残留
    /// </summary>
    public static void 重置提示框尺寸(Transform 提示)
    {
        // Null input, or a Transform that is not a RectTransform, does nothing, because
        // LayoutRebuilder needs a RectTransform.
        if (提示 == null) return;

        RectTransform 提示框 = 提示 as RectTransform;
        if (提示框 == null) return;
        // Child 0 is set active on every call, so any show method that hides its icon and then
        // calls this again ends with child 0 active.
        if (提示框.childCount > 0)
        {
            Transform 背景框 = 提示框.GetChild(0);
            if (背景框 != null)
            {
                背景框.gameObject.SetActive(true);
            }
        }

        // Forces the layout groups and content size fitters to recompute now, instead of at the
        // end of the frame, so the tooltip size matches its current text.
        LayoutRebuilder.ForceRebuildLayoutImmediate(提示框);
    }

    /// <summary>
    /// Maps quality 1–10 to a localized tier name; any other value, such as 0 or 11, returns the
    /// unlocalized "品质" followed by the number, e.g. "品质11".
    /// </summary>
    public static string 获取品质本地化文本(int 品质)
    {
        switch (品质)
        {
            case 1: return LocalizationManager.GetTranslation("品质_普通");
            case 2: return LocalizationManager.GetTranslation("品质_优质");
            case 3: return LocalizationManager.GetTranslation("品质_稀有");
            case 4: return LocalizationManager.GetTranslation("品质_超凡");
            case 5: return LocalizationManager.GetTranslation("品质_史诗");
            case 6: return LocalizationManager.GetTranslation("品质_传说");
            case 7: return LocalizationManager.GetTranslation("品质_神器");
            case 8: return LocalizationManager.GetTranslation("品质_圣物");
            case 9: return LocalizationManager.GetTranslation("品质_禁忌");
            case 10: return LocalizationManager.GetTranslation("品质_创世");
            default: return "品质" + 品质;
        }
    }

    /// <summary>
    /// A blank or whitespace base name returns the quality text alone; otherwise quality 3 with
    /// base name X gives "[&lt;tier 3 text&gt;] X".
    /// </summary>
    public static string 组合品质名称(int 品质, string 基础名称)
    {
        string 品质文本 = 获取品质本地化文本(品质);
        if (string.IsNullOrWhiteSpace(基础名称))
        {
            return 品质文本;
        }
        return "[" + 品质文本 + "] " + 基础名称;
    }

    /// <summary>
    /// Gives the single stat line an inlay of the given core type and quality would grant, without
    /// needing a material instance. Each stat scales linearly with quality.
    /// </summary>
    public static string 生成指定品质镶嵌材料描述(镶嵌材料.核心属性 核心, int 品质)
    {
        // Quality below 1 is clamped to 1, so quality 0 or -5 gives the same text as quality 1.
        int 品质值 = Mathf.Max(1, 品质);
        string 描述 = "";
        switch (核心)
        {
            case 镶嵌材料.核心属性.物理伤害:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_物理攻击") + "+" + (80 * 品质值);
                break;
            case 镶嵌材料.核心属性.魔法伤害:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_魔法攻击") + "+" + (80 * 品质值);
                break;
            case 镶嵌材料.核心属性.防御:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_防御") + "+" + (70 * 品质值);
                break;
            case 镶嵌材料.核心属性.移动速度:
                // Move speed is printed as the raw product with a percent sign, not times 100:
                // quality 3 gives 0.06 and "+0.06%".
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_移动速度") + "+" + (0.02f * 品质值).ToString("F2") + "%";
                break;
            case 镶嵌材料.核心属性.暴击概率:
                // Crit rate is a fraction scaled to percent: quality 3 gives 0.005*3*100 = 1.5,
                // shown as "+1.50%".
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_暴击率") + "+" + (0.005f * 品质值 * 100f).ToString("F2") + "%";
                break;
            case 镶嵌材料.核心属性.暴击伤害:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_暴击伤害") + "+" + (0.03f * 品质值 * 100f).ToString("F0") + "%";
                break;
            case 镶嵌材料.核心属性.闪避率:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_闪避率") + "+" + (0.005f * 品质值 * 100f).ToString("0.##") + "%";
                break;
            case 镶嵌材料.核心属性.火焰掌握:
                描述 = "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_火焰掌握") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.冰霜掌握:
                描述 = "\n <color=#A0E2FF>" + LocalizationManager.GetTranslation("角色面板_冰霜掌握") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.神圣掌握:
                描述 = "\n <color=#F6C24E>" + LocalizationManager.GetTranslation("角色面板_神圣掌握") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.黑暗掌握:
                描述 = "\n <color=#EFC9FA>" + LocalizationManager.GetTranslation("角色面板_黑暗掌握") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.雷电掌握:
                描述 = "\n <color=#F6C24E>" + LocalizationManager.GetTranslation("角色面板_雷电掌握") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.毒掌握:
                描述 = "\n <color=#ADF354>" + LocalizationManager.GetTranslation("角色面板_毒掌握") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.宠物掌握:
                描述 = "\n <color=#FF00CF>" + LocalizationManager.GetTranslation("角色面板_宠物掌握") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.吸血:
                描述 = "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_吸血") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.反弹伤害:
                描述 = "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_反弹伤害") + "+" + (100 * 品质值) + "</color>";
                break;
            case 镶嵌材料.核心属性.hp:
                描述 = "\n " + LocalizationManager.GetTranslation("通用_生命值") + "+" + (500 * 品质值);
                break;
            // A core type with no case here yields an empty string, so the caller gets no stat
            // line for it.
            default:
                描述 = "";
                break;
        }
        return 描述;
    }

    /// <summary>
    /// Lists every non-zero stat of a concrete inlay material, each on its own line starting with
    /// "\n ", so a non-empty result begins with a newline. Null returns "".
    /// </summary>
    public static string 生成镶嵌材料描述(镶嵌材料 m)
    {
        string d = "";
        if (m == null) return d; 
        // A material whose stats are all zero is described by its core type at the top tier
        // instead, so the text is never empty for a core that has a case.
        if (是所有属性为零(m)) return 生成最高品质镶嵌材料描述(m.核心);
        // Flat stats are cast to int, which truncates: 79.9 shows as "+79".
        if (m.物理伤害 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_物理攻击") + "+" + ((int)m.物理伤害).ToString();
        if (m.魔法伤害 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_魔法攻击") + "+" + ((int)m.魔法伤害).ToString();
        if (m.防御 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_防御") + "+" + ((int)m.防御).ToString();
        // Move speed is shown as stored with two decimals, while crit rate, crit damage, dodge and
        // cooldown below are stored as fractions and multiplied by 100.
        if (m.移动速度 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_移动速度") + "+" + m.移动速度.ToString("F2") + "%";
        if (m.暴击概率 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_暴击率") + "+" + (m.暴击概率 * 100f).ToString("F2") + "%";
        if (m.暴击伤害 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_暴击伤害") + "+" + (m.暴击伤害 * 100f).ToString("F0") + "%";
        if (m.神圣掌握 != 0) d += "\n <color=#F6C24E>" + LocalizationManager.GetTranslation("角色面板_神圣掌握") + "+" + ((int)m.神圣掌握).ToString() + "</color>";
        if (m.黑暗掌握 != 0) d += "\n <color=#EFC9FA>" + LocalizationManager.GetTranslation("角色面板_黑暗掌握") + "+" + ((int)m.黑暗掌握).ToString() + "</color>";
        if (m.火焰掌握 != 0) d += "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_火焰掌握") + "+" + ((int)m.火焰掌握).ToString() + "</color>";
        if (m.冰霜掌握 != 0) d += "\n <color=#A0E2FF>" + LocalizationManager.GetTranslation("角色面板_冰霜掌握") + "+" + ((int)m.冰霜掌握).ToString() + "</color>";
        if (m.雷电掌握 != 0) d += "\n <color=#F6C24E>" + LocalizationManager.GetTranslation("角色面板_雷电掌握") + "+" + ((int)m.雷电掌握).ToString() + "</color>";
        if (m.宠物掌握 != 0) d += "\n <color=#FF00CF>" + LocalizationManager.GetTranslation("角色面板_宠物掌握") + "+" + ((int)m.宠物掌握).ToString() + "</color>";
        if (m.毒掌握 != 0) d += "\n <color=#ADF354>" + LocalizationManager.GetTranslation("角色面板_毒掌握") + "+" + ((int)m.毒掌握).ToString() + "</color>";
        if (m.闪避率 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_闪避率") + "+" + (m.闪避率 * 100f).ToString("0.##") + "%";
        if (m.吸血 != 0) d += "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_吸血") + "+" + ((int)m.吸血).ToString() + "</color>";
        if (m.反弹伤害 != 0) d += "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_反弹伤害") + "+" + ((int)m.反弹伤害).ToString() + "</color>";
        if (m.hp != 0) d += "\n " + LocalizationManager.GetTranslation("通用_生命值") + "+" + ((int)m.hp).ToString();
        if (m.mp != 0) d += "\n " + LocalizationManager.GetTranslation("通用_魔法值") + "+" + ((int)m.mp).ToString();
        if (m.hp回复 != 0) d += "\n " + LocalizationManager.GetTranslation("通用描述_生命回复") + "+" + m.hp回复.ToString();
        if (m.mp回复 != 0) d += "\n " + LocalizationManager.GetTranslation("通用描述_魔法回复") + "+" + m.mp回复.ToString();
        if (m.冷却缩减 != 0) d += "\n " + LocalizationManager.GetTranslation("角色面板_冷却缩减") + "+" + (m.冷却缩减 * 100f).ToString("0.##") + "%";
        return d;
    }

    /// <summary>
    /// True only when every listed stat is exactly zero; null counts as all zero.
    /// </summary>
    private static bool 是所有属性为零(镶嵌材料 m) 
    {
        if (m == null) return true;
        return m.物理伤害 == 0 && m.魔法伤害 == 0 && m.防御 == 0 &&
               m.移动速度 == 0 && m.暴击概率 == 0 && m.暴击伤害 == 0 && m.闪避率 == 0 &&
               m.火焰掌握 == 0 && m.冰霜掌握 == 0 && m.神圣掌握 == 0 && m.黑暗掌握 == 0 &&
               m.雷电掌握 == 0 && m.毒掌握 == 0 && m.宠物掌握 == 0 && m.吸血 == 0 && m.反弹伤害 == 0 &&
               m.hp == 0 && m.mp == 0 && m.hp回复 == 0 && m.mp回复 == 0 && m.冷却缩减 == 0;
    }

    /// <summary>
    /// 获取某个核心类型的最高品质镶嵌材料描述（用于产出材料目录等场景）
    /// </summary>
    public static string 生成最高品质镶嵌材料描述(镶嵌材料.核心属性 核心)
    {
        // Every case multiplies its per-quality base by 7, e.g. physical attack 80*7 = 560 and
        // crit damage 0.03*7*100 = 21, shown as "+21%".
        string 描述 = "";
        switch (核心)
        {
            case 镶嵌材料.核心属性.物理伤害:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_物理攻击") + "+" + (80 * 7);
                break;
            case 镶嵌材料.核心属性.魔法伤害:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_魔法攻击") + "+" + (80 * 7);
                break;
            case 镶嵌材料.核心属性.防御:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_防御") + "+" + (70 * 7);
                break;
            case 镶嵌材料.核心属性.移动速度:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_移动速度") + "+" + (0.02f * 7).ToString("F2") + "%";
                break;
            case 镶嵌材料.核心属性.暴击概率:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_暴击率") + "+" + (0.005f * 7 * 100f).ToString("F2") + "%";
                break;
            case 镶嵌材料.核心属性.暴击伤害:
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_暴击伤害") + "+" + (0.03f * 7 * 100f).ToString("F0") + "%";
                break;
            case 镶嵌材料.核心属性.闪避率:
                // 0.005*7*100 is 3.5, and the "0.##" format drops trailing zeros, so the text
                // reads "+3.5%".
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_闪避率") + "+" + (0.005f * 7 * 100f).ToString("0.##") + "%";
                break;
            case 镶嵌材料.核心属性.火焰掌握:
                描述 = "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_火焰掌握") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.冰霜掌握:
                描述 = "\n <color=#A0E2FF>" + LocalizationManager.GetTranslation("角色面板_冰霜掌握") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.神圣掌握:
                描述 = "\n <color=#F6C24E>" + LocalizationManager.GetTranslation("角色面板_神圣掌握") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.黑暗掌握:
                描述 = "\n <color=#EFC9FA>" + LocalizationManager.GetTranslation("角色面板_黑暗掌握") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.雷电掌握:
                描述 = "\n <color=#F6C24E>" +LocalizationManager.GetTranslation("角色面板_雷电掌握") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.毒掌握:
                描述 = "\n <color=#ADF354>" + LocalizationManager.GetTranslation("角色面板_毒掌握") + "+" + (100 * 7)+ "</color>";
                break;
            case 镶嵌材料.核心属性.宠物掌握:
                描述 = "\n <color=#FF00CF>" + LocalizationManager.GetTranslation("角色面板_宠物掌握") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.吸血:
                描述 = "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_吸血") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.反弹伤害:
                描述 = "\n <color=#FF6266>" + LocalizationManager.GetTranslation("角色面板_反弹伤害") + "+" + (100 * 7) + "</color>";
                break;
            case 镶嵌材料.核心属性.hp:
                描述 = "\n " + LocalizationManager.GetTranslation("通用_生命值") + "+" + (500 * 7);
                break;
            case 镶嵌材料.核心属性.mp:
                描述 = "\n " + LocalizationManager.GetTranslation("通用_魔法值") + "+" + (500 * 7);
                break;
            case 镶嵌材料.核心属性.hp回复:
                描述 = "\n " + LocalizationManager.GetTranslation("通用描述_生命回复") + "+" + (1 * 7).ToString();
                break;
            case 镶嵌材料.核心属性.mp回复:
                描述 = "\n " + LocalizationManager.GetTranslation("通用描述_魔法回复")  + "+" + (1 * 7).ToString();
                break;
            case 镶嵌材料.核心属性.冷却缩减:
                // Cooldown reduction is 0.02*7*100 = 14, shown as "+14%".
                描述 = "\n " + LocalizationManager.GetTranslation("角色面板_冷却缩减") + "+" + (0.02f * 7 * 100).ToString("0.##") + "%";
                break;
            default:
                描述 = "";
                break;
        }
        return 描述;
    }

    /// <summary>
    /// Fills a generic tooltip for an inlay material. Any null argument returns before the tooltip
    /// is touched.
    /// </summary>
    public static void 显示镶嵌材料提示(Transform 提示, Goodsbase 物品, 镶嵌材料 材料)
    {
        if (提示 == null || 物品 == null || 材料 == null) return;

        // Resetting first clears any state left from the item shown before.
        重置提示框尺寸(提示);
        
        提示.gameObject.SetActive(true);

        // GetChild(0) throws if the tooltip has no children, because the null check only covers a
        // missing Image component.
        Image 图标 = 提示.GetChild(0).GetComponent<Image>();
        if (图标 != null) 图标.sprite = 物品.图标;

        string 品质文本 = 获取品质本地化文本(物品.品质);
        string 名称 = LocalizationManager.GetTranslation(物品.物品名字);
        TextMeshProUGUI 名称文本 = 提示.GetChild(1).GetComponent<TextMeshProUGUI>();
        名称文本.text = 品质文本 + " " + 名称;

        string 描述 = 生成镶嵌材料描述(材料);
        TextMeshProUGUI 描述文本 = 提示.GetChild(2).GetComponent<TextMeshProUGUI>();
        描述文本.text = 描述;

        // Rebuilds the layout once more, now that the new name and description are set.
        重置提示框尺寸(提示);
    }

    /// <summary>
    /// Same fill order as the inlay version, but the description comes from the forging-material
    /// path, and the out flag decides the icon's visibility.
    /// </summary>
    public static void 显示锻造材料提示(Transform 提示, Goodsbase 物品, 锻造材料base 材料)
    {
        if (提示 == null || 物品 == null || 材料 == null) return;

        重置提示框尺寸(提示);
        
        提示.gameObject.SetActive(true);

        bool 显示词条池;
        // The out flag is true only when an affix pool block was actually appended to the
        // description.
        string 描述 = 生成锻造材料描述(材料, 物品, out 显示词条池);

        Image 图标 = 提示.GetChild(0).GetComponent<Image>();
        if (图标 != null)
        {
            图标.sprite = 物品.图标;
            // The icon is hidden while a pool preview is shown, so the pool text has the room.
            图标.gameObject.SetActive(!显示词条池);
        }

        string 品质文本 = 获取品质本地化文本(物品.品质);
        string 名称 = LocalizationManager.GetTranslation(物品.物品名字);
        TextMeshProUGUI 名称文本 = 提示.GetChild(1).GetComponent<TextMeshProUGUI>();
        名称文本.text = 品质文本 + " " + 名称;

        TextMeshProUGUI 描述文本 = 提示.GetChild(2).GetComponent<TextMeshProUGUI>();
        描述文本.text = 描述;

        重置提示框尺寸(提示);
    }

    /// <summary>
    /// Overload for callers that only need the text and not the pool flag.
    /// </summary>
    public static string 生成锻造材料描述(锻造材料base 锻造材料组件, Goodsbase 物品)
    {
        bool 显示词条池;
        return 生成锻造材料描述(锻造材料组件, 物品, out 显示词条池);
    }

    /// <summary>
    /// Returns only the material's base effect lines, without any pool block. A null object or a
    /// missing Goodsbase or 锻造材料base component returns "".
    /// </summary>
    public static string 获取材料基础效果描述(GameObject 物品对象)
    {
        if (物品对象 == null) return "";

        Goodsbase 物品组件 = 物品对象.GetComponent<Goodsbase>();
        if (物品组件 == null) return "";

        锻造材料base 锻造材料 = 物品对象.GetComponent<锻造材料base>();
        if (锻造材料 == null) return "";

        return 生成基础效果描述(锻造材料, 物品组件);
    }

    /// <summary>
    /// Same name-keyed switch as the first half of 生成锻造材料描述, so a new material case has to be added
    /// in both places to stay consistent.
    /// </summary>
    private static string 生成基础效果描述(锻造材料base 锻造材料组件, Goodsbase 物品)
    {
        string 物品名字 = 物品.物品名字;
        switch (物品名字)
        {
            case "锻造_劣质清洁剂":
            case "锻造_优质清洁剂":
            {
                string 基础文本 = LocalizationManager.GetTranslation("锻造_清洁剂描述");
                // 负面概率 is a fraction: 0.125 becomes "12.50" and fills {0} of the localized warning
                // template.
                string 警告文本 = string.Format(LocalizationManager.GetTranslation("锻造_清除词条描述"), (锻造材料组件.负面概率 * 100f).ToString("F2"));
                return 格式化效果行(基础文本) + "\n" + 格式化警告行(警告文本);
            }
            case "锻造_极品清洁剂":
                return 格式化效果行(LocalizationManager.GetTranslation("锻造_清洁剂描述"));
            case "锻造_污染的磨刀石":
            case "锻造_污染的魔法水晶":
            case "锻造_污染的光明石":
            {
                // The three polluted items share one case; the nested conditional picks the
                // matching clean description key, and 光明石 is the fallback for the third name.
                string 基础文本 = LocalizationManager.GetTranslation(
                    物品名字 == "锻造_污染的磨刀石"
                        ? "锻造_磨刀石描述"
                        : 物品名字 == "锻造_污染的魔法水晶"
                            ? "锻造_魔法水晶描述"
                            : "锻造_光明石描述");
                string 负面文本 = string.Format(LocalizationManager.GetTranslation("副本_负面描述"), (锻造材料组件.负面概率 * 100f).ToString("F2"));
                return 格式化效果行(基础文本) + "\n" + 格式化警告行(负面文本);
            }
            case "锻造_极品磨刀石":
                return 格式化效果行(LocalizationManager.GetTranslation("锻造_磨刀石描述"));
            case "锻造_极品魔法水晶":
                return 格式化效果行(LocalizationManager.GetTranslation("锻造_魔法水晶描述"));
            case "锻造_极品光明石":
                return 格式化效果行(LocalizationManager.GetTranslation("锻造_光明石描述"));
            default:
                // Items without a dedicated case use their own 主描述 key as the effect text.
                return 格式化效果行(LocalizationManager.GetTranslation(物品.主描述));
        }
    }

    /// <summary>
    /// Builds the effect lines from the item's name key, then appends the affix pool preview under
    /// a divider when the forge UI can supply one. 有词条池 is set false first, so it is defined on
    /// every return path.
    /// </summary>
    public static string 生成锻造材料描述(锻造材料base 锻造材料组件, Goodsbase 物品, out bool 有词条池)
    {
        有词条池 = false;
        if (锻造材料组件 == null || 物品 == null) return "";

        string 物品名字 = 物品.物品名字;
        string 描述 = "";
        switch (物品名字)
        {
            case "锻造_劣质清洁剂":
            case "锻造_优质清洁剂":
            {
                string 基础文本 = LocalizationManager.GetTranslation("锻造_清洁剂描述");
                // Only the poor and good cleaners show a failure-chance line; the top-grade
                // cleaner below shows the base effect alone.
                string 警告文本 = string.Format(LocalizationManager.GetTranslation("锻造_清除词条描述"), (锻造材料组件.负面概率 * 100f).ToString("F2"));
                描述 = 格式化效果行(基础文本) + "\n" + 格式化警告行(警告文本);
                break;
            }
            case "锻造_极品清洁剂":
                描述 = 格式化效果行(LocalizationManager.GetTranslation("锻造_清洁剂描述"));
                break;
            case "锻造_污染的磨刀石":
            case "锻造_污染的魔法水晶":
            case "锻造_污染的光明石":
            {
                string 基础文本 = LocalizationManager.GetTranslation(
                    物品名字 == "锻造_污染的磨刀石"
                        ? "锻造_磨刀石描述"
                        : 物品名字 == "锻造_污染的魔法水晶"
                            ? "锻造_魔法水晶描述"
                            : "锻造_光明石描述");
                string 负面文本 = string.Format(LocalizationManager.GetTranslation("副本_负面描述"), (锻造材料组件.负面概率 * 100f).ToString("F2"));
                描述 = 格式化效果行(基础文本) + "\n" + 格式化警告行(负面文本);
                break;
            }
            case "锻造_极品磨刀石":
                描述 = 格式化效果行(LocalizationManager.GetTranslation("锻造_磨刀石描述"));
                break;
            case "锻造_极品魔法水晶":
                描述 = 格式化效果行(LocalizationManager.GetTranslation("锻造_魔法水晶描述"));
                break;
            case "锻造_极品光明石":
                描述 = 格式化效果行(LocalizationManager.GetTranslation("锻造_光明石描述"));
                break;
            default:
                描述 = 格式化效果行(LocalizationManager.GetTranslation(物品.主描述));
                break;
        }

        // The pool text depends on the live forge UI, so the same item can produce different text
        // depending on whether that UI exists.
        string 词条池描述 = 生成锻造材料词条池描述(物品, 锻造材料组件);
        有词条池 = !string.IsNullOrEmpty(词条池描述);
        // With no pool the plain effect text is returned unchanged.
        if (string.IsNullOrEmpty(词条池描述)) return 描述;

        System.Text.StringBuilder 合并 = new System.Text.StringBuilder();
        // A blank effect text is skipped, so the divider becomes the first line instead of
        // following an empty line.
        if (!string.IsNullOrWhiteSpace(描述))
        {
            合并.Append(描述).Append("\n");
        }
        // Dim, shrunken divider that separates the effect lines from the pool listing.
        合并.Append("<color=#555555><size=70%>──────────────────</size></color>\n");
        合并.Append(词条池描述);
        return 合并.ToString();
    }

    /// <summary>
    /// Whitespace-only text yields an empty string, not an empty color tag; other text is trimmed
    /// and wrapped in light gray.
    /// </summary>
    private static string 格式化效果行(string 文本)
    {
        if (string.IsNullOrWhiteSpace(文本)) return string.Empty;
        return "<color=#E8E8E8>" + 文本.Trim() + "</color>";
    }

    /// <summary>
    /// Same rule as 格式化效果行, but in orange for failure or negative-chance lines.
    /// </summary>
    private static string 格式化警告行(string 文本)
    {
        if (string.IsNullOrWhiteSpace(文本)) return string.Empty;
        return "<color=#FF9944>" + 文本.Trim() + "</color>";
    }

    /// <summary>
    /// Gathers icon, quality, names and description for one item object. The result's other fields
    /// keep their initial values when the object or its Goodsbase is missing.
    /// </summary>
    public static MaterialDisplayInfo 获取材料显示信息(GameObject 物品对象)
    {
        MaterialDisplayInfo 信息 = new MaterialDisplayInfo();

        if (物品对象 == null) return 信息;

        Goodsbase 物品信息 = 物品对象.GetComponent<Goodsbase>();
        if (物品信息 == null) return 信息;

        信息.图标 = 物品信息.图标;
        信息.品质 = 物品信息.品质;
        信息.品质文本 = 获取品质本地化文本(物品信息.品质);
        信息.基础名称 = LocalizationManager.GetTranslation(物品信息.物品名字);

        // The inlay component is checked first, so an object that has both components is treated
        // as an inlay material.
        镶嵌材料 镶嵌组件 = 物品对象.GetComponent<镶嵌材料>();
        if (镶嵌组件 != null)
        {
            信息.材料类型 = MaterialType.镶嵌材料;
            信息.描述 = 生成镶嵌材料描述(镶嵌组件);
            // The inlay full name is the quality text and the base name joined with no separator.
            信息.完整名称 = 信息.品质文本 + 信息.基础名称;
            return 信息;
        }

        锻造材料base 锻造材料组件 = 物品对象.GetComponent<锻造材料base>();
        if (锻造材料组件 != null)
        {
            信息.材料类型 = MaterialType.锻造材料;
            信息.描述 = 生成锻造材料描述(锻造材料组件, 物品信息);
        }
        // Forging materials, and objects with neither component, use the base name alone.
        信息.完整名称 = 信息.基础名称;

        return 信息;
    }

    /// <summary>
    /// Generic fill path for any material object. It returns without showing anything when the
    /// object is neither an inlay nor a forging material.
    /// </summary>
    public static void 显示材料提示(Transform 提示, GameObject 物品对象)
    {
        if (提示 == null || 物品对象 == null) return;

        MaterialDisplayInfo 信息 = 获取材料显示信息(物品对象);
        if (信息.材料类型 == MaterialType.无) return;

        重置提示框尺寸(提示);

        提示.gameObject.SetActive(true);

        Image 图标 = 提示.GetChild(0).GetComponent<Image>();
        TextMeshProUGUI 名称文本 = 提示.GetChild(1).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI 描述文本 = 提示.GetChild(2).GetComponent<TextMeshProUGUI>();

        // 锻造材料时隐藏顶部展示图标，只保留词条池信息
        锻造材料base 锻造组件 = 物品对象.GetComponent<锻造材料base>();
        // The pool text is built again here only to decide whether the icon is hidden; the
        // description itself already came from 获取材料显示信息.
        bool 锻造类型材料 = 锻造组件 != null;
        bool 有词条池预览 = false;
        if (锻造类型材料)
        {
            Goodsbase 物品组件 = 物品对象.GetComponent<Goodsbase>();
            if (物品组件 != null)
            {
                有词条池预览 = !string.IsNullOrEmpty(生成锻造材料词条池描述(物品组件, 锻造组件));
            }
        }
        // Only forging materials that have a non-empty pool preview lose the icon; inlay materials
        // always keep it.
        bool 隐藏图标 = 锻造类型材料 && 有词条池预览;
        图标.sprite = 信息.图标;
        图标.gameObject.SetActive(!隐藏图标);

        名称文本.text = 信息.完整名称;
        描述文本.text = 信息.描述;

        // Child 4 must hold a TextMeshProUGUI; the text set on the next line is replaced straight
        // away by the colored "label:number" form.
        TextMeshProUGUI 品质文本 = 提示.GetChild(4).GetComponent<TextMeshProUGUI>();
        品质文本.text = 信息.品质文本;
        string 颜色hex = ColorUtility.ToHtmlStringRGB(获取品质背景颜色(物品对象.GetComponent<Goodsbase>().品质));
        // The quality number is colored with the same palette as the quality background, e.g.
        // quality 3 gives the light-blue hex.
        品质文本.text = "<color=#" + 颜色hex + ">" + LocalizationManager.GetTranslation("背包_品质") + ":" + 物品对象.GetComponent<Goodsbase>().品质.ToString() + "</color>";

        重置提示框尺寸(提示);
    }

    /// <summary>
    /// Routes a forge-slot hover to one of the scene's tooltips. Forging materials use the
    /// dedicated forge-material tooltip, inlay materials use the inventory item tooltip, and
    /// anything else closes both generic tooltips.
    /// </summary>
    public static void 显示锻造格子提示(Goodsbase 物品)
    {
        if (物品 == null) return;

        // Both generic tooltips come from the 层级 singleton; if it is missing they are treated as
        // absent and only the null-guarded steps run.
        Transform 提示容器 = 层级.Instance != null ? 层级.Instance.物品提示 : null;
        GameObject 装备提示对象 = 层级.Instance != null ? 层级.Instance.装备提示框 : null;

        // Forging materials close both generic tooltips first, so only the dedicated tooltip stays
        // visible.
        锻造材料base 锻造材料 = 物品.GetComponent<锻造材料base>();
        if (锻造材料 != null)
        {
            if (提示容器 != null)
            {
                提示容器.gameObject.SetActive(false);
            }
            if (装备提示对象 != null)
            {
                装备提示对象.SetActive(false);
            }

            if (锻造材料提示框.instance != null)
            {
                锻造材料提示框.instance.显示材料信息(物品, 锻造材料);
            }
        }
        else
        {
            // 镶嵌材料单独用 背包提示框，进入这里时关掉锻造材料提示框
            if (锻造材料提示框.instance != null)
            {
                锻造材料提示框.instance.gameObject.SetActive(false);
            }

            // From here on the forge-material tooltip has already been closed, whatever the item
            // turns out to be.
            镶嵌材料 镶嵌材料 = 物品.GetComponent<镶嵌材料>();
            if (镶嵌材料 == null)
            {
                // 非锻造材料 也不是镶嵌材料，比如武器锻造格子里放的装备
                // 这里主动关掉两个提示
                if (提示容器 != null)
                {
                    提示容器.gameObject.SetActive(false);
                }
                if (装备提示对象 != null)
                {
                    装备提示对象.SetActive(false);
                }
                return;
            }

            // 镶嵌材料用 背包提示框
            Transform 提示 = 提示容器;
            // Unlike the other show methods, this path does not call 重置提示框尺寸, and it null-checks
            // each child component before writing to it.
            if (提示 == null) return;
            提示.gameObject.SetActive(true);


            Image 图标 = 提示.GetChild(0).GetComponent<Image>();
            if (图标 != null)
            {
                图标.sprite = 物品.图标;
                图标.gameObject.SetActive(true);
            }

            string 品质文本 = 获取品质本地化文本(物品.品质);
            string 名称 = LocalizationManager.GetTranslation(物品.物品名字);
            TextMeshProUGUI 名称文本 = 提示.GetChild(1).GetComponent<TextMeshProUGUI>();
            if (名称文本 != null)
            {
                名称文本.text = 品质文本 + " " + 名称;
            }

            string 描述 = 生成镶嵌材料描述(镶嵌材料);
            TextMeshProUGUI 描述文本 = 提示.GetChild(2).GetComponent<TextMeshProUGUI>();
            if (描述文本 != null)
            {
                描述文本.text = 描述;
            }

            // Same colored "label:number" quality line as 显示材料提示, written into child 4 of the
            // inventory tooltip.
            TextMeshProUGUI 品质文本组件 = 提示.GetChild(4).GetComponent<TextMeshProUGUI>();
            if (品质文本组件 != null)
            {
                string 颜色hex = ColorUtility.ToHtmlStringRGB(获取品质背景颜色(物品.品质));
                品质文本组件.text = "<color=#" + 颜色hex + ">" + LocalizationManager.GetTranslation("背包_品质") + ":" + 物品.品质.ToString() + "</color>";
            }
        }
    }

    /// <summary>
    /// Produces the gold title line plus the bulleted affix names for an item, or "" when the forge
    /// UI, the title translation or any displayable affix is missing.
    /// </summary>
    private static string 生成锻造材料词条池描述(Goodsbase 物品, 锻造材料base 材料)
    {
        if (物品 == null || 材料 == null) return string.Empty;

        // The preview list comes from the forge table UI component on 层级.Instance.锻造UI; without it
        // no pool is shown.
        GameObject 锻造UI对象 = 层级.Instance != null ? 层级.Instance.锻造UI : null;
        锻造台UI 锻造界面 = 锻造UI对象 != null ? 锻造UI对象.GetComponent<锻造台UI>() : null;
        if (锻造界面 == null) return string.Empty;

        string 标题 = LocalizationManager.GetTranslation("锻造_词条池");
        // A translation equal to its own key is treated as untranslated, so the whole block is
        // dropped rather than showing the raw key.
        if (string.IsNullOrEmpty(标题) || 标题 == "锻造_词条池") return string.Empty;

        // Any "{0}" placeholder is removed and a colon is added unless the title already ends with
        // a full-width or ASCII one.
        string 标题展示 = 标题.Replace("{0}", "").TrimEnd();
        if (!标题展示.EndsWith("：") && !标题展示.EndsWith(":"))
        {
            标题展示 += ":";
        }

        StringBuilder 描述构建 = new StringBuilder();
        描述构建.Append("<color=#FFD873><size=85%>").Append(标题展示).Append("</size></color>");

        List<词条base> 词条池 = 锻造界面.获取提示框同源词条池预览(物品);
        if (词条池 != null && 词条池.Count > 0)
        {
            // Passing a null label key means no group heading line; a false return means every
            // affix was filtered out, so no title-only block is produced.
            if (!追加词条池分组(描述构建, null, 词条池))
            {
                return string.Empty;
            }
            return 描述构建.ToString();
        }

        return string.Empty;
    }

    private static string 获取词条池标签Key_按当前装备(EquipBase 装备)
    {
        if (装备 == null)
        {
            return "装备_防具";
        }

        switch (装备.类型)
        {
            case EquipBase.装备类型.武器:
                switch (装备.武器)
                {
                    case EquipBase.武器类型.剑: return "武器_剑";
                    case EquipBase.武器类型.斧: return "武器_斧";
                    case EquipBase.武器类型.长柄: return "武器_长柄";
                    case EquipBase.武器类型.杖: return "武器_杖";
                    case EquipBase.武器类型.弓: return "武器_弓";
                    default: return "装备_武器";
                }
            case EquipBase.装备类型.饰品:
                return "装备_饰品";
            case EquipBase.装备类型.副手:
                return "装备_副手";
            default:
                return "装备_防具";
        }
    }

    /// <summary>
    /// Appends one group of unique, displayable affix names as bullets inside left alignment. It
    /// returns false, leaving sb unchanged, when nothing survives filtering.
    /// </summary>
    private static bool 追加词条池分组(StringBuilder sb, string 标签Key, List<词条base> 词条池)
    {
        if (sb == null || 词条池 == null || 词条池.Count == 0) return false;

        List<string> 词条名列表 = new List<string>();
        HashSet<string> 去重集合 = new HashSet<string>(StringComparer.Ordinal);
        // The list keeps first-seen order; the set drops later entries whose localized name,
        // suffix included, repeats an earlier one.
        收集词条名称(词条池, 词条名列表, 去重集合);
        if (词条名列表.Count == 0) return false;

        // The heading uses the translated label, or the raw key if the translation comes back
        // empty.
        if (!string.IsNullOrWhiteSpace(标签Key))
        {
            string 标签文本 = LocalizationManager.GetTranslation(标签Key);
            if (string.IsNullOrEmpty(标签文本)) 标签文本 = 标签Key;
            sb.Append("\n<size=84%><color=#FFD873>").Append(标签文本).Append("</color></size>");
        }

        // Two columns are used only for Simplified Chinese and only when every bullet is short
        // enough.
        bool 启用简中两列 = 当前语言是简体中文() && 词条名适合两列(词条名列表);
        sb.Append("\n<align=left>");
        if (启用简中两列)
        {
            // Names are paired per line: five names give lines (0,1), (2,3) and (4), and the last
            // line has no right column.
            for (int i = 0; i < 词条名列表.Count; i += 2)
            {
                sb.Append("\n<size=82%><color=#BBBBBB>• ").Append(词条名列表[i]).Append("</color>");
                // The second name starts at 50% of the line width after a dim separator bar.
                if (i + 1 < 词条名列表.Count)
                {
                    sb.Append("<pos=50%><color=#6F6579>|</color>  <color=#BBBBBB>• ")
                      .Append(词条名列表[i + 1]).Append("</color>");
                }
                sb.Append("</size>");
            }
        }
        else
        {
            for (int i = 0; i < 词条名列表.Count; i++)
            {
                sb.Append("\n<size=82%><color=#BBBBBB>• ").Append(词条名列表[i]).Append("</color></size>");
            }
        }
        sb.Append("</align>");
        return true;
    }

    /// <summary>
    /// Needs at least two names, and each bullet's estimated width must be at most 22.
    /// </summary>
    private static bool 词条名适合两列(List<string> 词条名列表)
    {
        if (词条名列表 == null || 词条名列表.Count < 2) return false;

        // 词条名均较短时才启用两列
        for (int i = 0; i < 词条名列表.Count; i++)
        {
            // "• " counts as 3 (the bullet is non-ASCII), so a name of 9 CJK characters gives 21
            // and fits, while 10 characters gives 23 and disables two columns.
            if (获取文本显示宽度("• " + 词条名列表[i]) > 22)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Matches I2's current language name either by its English form or by a name containing "简体",
    /// ignoring case; a null language is treated as empty.
    /// </summary>
    private static bool 当前语言是简体中文()
    {
        string 语言 = LocalizationManager.CurrentLanguage ?? string.Empty;
        return 语言.Contains("Chinese (Simplified)", StringComparison.OrdinalIgnoreCase)
               || 语言.Contains("简体", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Rough display width: each ASCII char counts 1 and every other UTF-16 unit counts 2,
    /// approximating full-width CJK glyphs.
    /// </summary>
    private static int 获取文本显示宽度(string 文本)
    {
        if (string.IsNullOrEmpty(文本)) return 0;
        int 宽度 = 0;
        for (int i = 0; i < 文本.Length; i++)
        {
            if (文本[i] <= 127) 宽度 += 1;
            else 宽度 += 2;
        }
        return 宽度;
    }

    private static bool 是否显示锻造词条池(锻造材料base 材料)
    {
        return 材料 != null;
    }

    /// <summary>
    /// Filters the raw pool in order: null entries, blank names, blocked keys, names that localize
    /// to a placeholder template, and duplicates are all skipped.
    /// </summary>
    private static void 收集词条名称(List<词条base> 词条池, List<string> 输出, HashSet<string> 去重集合)
    {
        if (词条池 == null || 输出 == null || 去重集合 == null) return;

        for (int i = 0; i < 词条池.Count; i++)
        {
            词条base 词条 = 词条池[i];
            if (词条 == null) continue;
            if (string.IsNullOrWhiteSpace(词条.词条名称)) continue;
            // The blocklist is checked against the raw key, before any translation.
            if (非法锻造词条键.Contains(词条.词条名称)) continue;
            string 词条名 = 本地化词条名(词条);
            if (string.IsNullOrWhiteSpace(词条名)) continue;
            // HashSet.Add returns false for a name already seen, which is how duplicates are
            // skipped.
            if (!去重集合.Add(词条名)) continue;
            输出.Add(词条名);
        }
    }

    // 翻译文本里带占位符的词条不显示，其余取翻译表里的名字
    private static string 本地化词条名(词条base 词条)
    {
        if (词条 == null) return string.Empty;
        string 原词条名 = 词条.词条名称;
        if (string.IsNullOrWhiteSpace(原词条名)) return string.Empty;

        string 翻译 = LocalizationManager.GetTranslation(原词条名);
        if (!string.IsNullOrEmpty(翻译))
        {
            // Only the {0} and {1} placeholders are checked; other templates pass through as
            // names.
            if (翻译.Contains("{0}") || 翻译.Contains("{1}"))
            {
                return string.Empty;
            }
        }

        // An empty translation falls back to the raw key, so an untranslated affix still shows
        // under its key.
        string result = !string.IsNullOrEmpty(翻译) ? 翻译 : 原词条名;

        // 词条绑定了锻造部位的，在名字后面加上【部位】后缀
        string 部位后缀 = 获取词条部位后缀(词条);
        if (!string.IsNullOrEmpty(部位后缀))
        {
            return result + 部位后缀;
        }
        return result;
    }

    // 用 词条base.获取锻造部位 把部位分类算一遍，然后查对应的本地化展示名
    private static string 获取词条部位后缀(词条base 词条)
    {
        // Affixes whose forge slot is the generic value get no suffix.
        if (词条 == null) return string.Empty;
        词条base.锻造词条部位 部位 = 词条base.获取锻造部位(词条);
        if (部位 == 词条base.锻造词条部位.通用)
        {
            return string.Empty;
        }
        string 部位本地化键 = 词条base.获取锻造部位本地化键(部位);
        string 翻译 = !string.IsNullOrWhiteSpace(部位本地化键)
            ? LocalizationManager.GetTranslation(部位本地化键)
            : string.Empty;
        // A missing translation, or one that echoes the key, falls back to the enum member's name.
        if (string.IsNullOrWhiteSpace(翻译) || string.Equals(翻译, 部位本地化键, StringComparison.Ordinal))
        {
            翻译 = 部位.ToString();
        }
        if (!string.IsNullOrWhiteSpace(翻译))
        {
            // Full-width brackets, e.g. a slot shown as X gives the suffix "【X】".
            return "【" + 翻译 + "】";
        }
        return string.Empty;
    }

    private static void 自适应扩展提示框(Transform 提示, bool 隐藏图标 = false)
    {
        重置提示框尺寸(提示);
    }

    /// <summary>
    /// Quality background palette for tiers 1–20; tiers 11, 12 and 17 have no color note.
    /// </summary>
    public static Color 获取品质背景颜色(int 品质)
    {
        switch (品质)
        {
            case 1: return new Color(0.5f, 0.5f, 0.5f);//灰色
            case 2: return new Color(0.68f, 0.95f, 0.33f);//黄绿色
            case 3: return new Color(0.63f, 0.88f, 1f);//浅蓝色
            case 4: return new Color(0.94f, 0.78f, 0.98f);//浅紫色
            case 5: return new Color(0.96f, 0.76f, 0.3f);//浅黄色
            case 6: return new Color(1f, 0.4f, 0.4f);//浅红色
            case 7: return new Color(1f, 0f, 0.8f);//粉紫色
            case 8: return new Color(0.8f, 0.6f, 1f);//浅淡紫
            case 9: return new Color(1f, 0.84f, 0f);//亮金色
            case 10: return new Color(0f, 1f, 1f);//青色
            case 11: return new Color(0.1f, 0.85f, 0.75f);
            case 12: return new Color(0.2f, 1f, 0.5f);
            case 13: return new Color(0.82f, 0.82f, 0.92f);//淡银蓝
            case 14: return new Color(1f, 0.55f, 0.65f);//莓紫
            case 15: return new Color(0.6f, 0.3f, 1f);//紫罗兰
            case 16: return new Color(1f, 0.65f, 0.15f);//橙黄
            case 17: return new Color(0.15f, 0.55f, 1f);
            case 18: return new Color(0.95f, 0.2f, 0.7f);//粉红偏紫
            case 19: return new Color(0.9f, 0.9f, 0.95f);//白银（直接对应白色）
            case 20: return new Color(1f, 0.95f, 0.7f);//稀有白金
            // Out-of-range quality, including 0 and 21 or more, returns the same gray as tier 1.
            default: return new Color(0.5f, 0.5f, 0.5f);
        }
    }
}

/*
 * Describes one transform (幻化) item: where its prefab comes from, and which localization keys and
 * rich text its tooltip shows. Static switches map each 幻化效果类型 to a description key, a skin-name
 * key and a skin-description key. The instance methods combine these keys with the inherited 物品名字
 * and 主描述 fields. Lookups go through a shared helper that falls back to the key itself when a
 * translation is blank or equals the key. 获取提示描述富文本 gathers the job line, description and credit
 * and hands them to 格式化提示描述富文本, which wraps each one in TextMeshPro tags. 使用物品 opens the confirm
 * dialog with this item selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class 幻化base : Goodsbase
{
    [Header("幻化基础信息")]
    public string 幻化ID;

    [Header("幻化预制体")]
    public GameObject 幻化预制体;
    public string 幻化资源路径;

    [Header("DLC配置")]
    public bool 需要DLC = false;
    public uint DLC_AppID = 0;

    [Header("幻化特殊效果")]
    public 幻化效果类型 效果类型;

    [Header("附加信息")]
    public string 制作鸣谢Key;

    public 幻化base()
    {
    }

    public System.Collections.Generic.List<character.职业> 适配职业 = new System.Collections.Generic.List<character.职业>();   

    /// <summary>
    /// Prefers the assigned prefab reference. Only when that is null does it load 幻化资源路径 through
    /// Resources, and with neither set it returns null.
    /// </summary>
    public GameObject 获取幻化预制体()
    {
        if (幻化预制体 != null)
        {
            return 幻化预制体;
        }

        if (!string.IsNullOrEmpty(幻化资源路径))
        {
            return Resources.Load<GameObject>(幻化资源路径);
        }

        return null;
    }

    /// <summary>
    /// Maps an effect type to its description key. Any type not listed yields an empty string,
    /// which every caller here treats as "no key" through IsNullOrWhiteSpace.
    /// </summary>
    public static string 获取效果描述Key(幻化效果类型 效果类型)
    {
        switch (效果类型)
        {
            case 幻化效果类型.火法师: return "幻化描述_支持者包_火法师";
            case 幻化效果类型.森之妖精: return "幻化描述_支持者包_森之妖精";
            case 幻化效果类型.魅魔: return "幻化描述_支持者包_魅魔";
            case 幻化效果类型.白毛修女: return "幻化描述_支持者包_白毛修女";
            case 幻化效果类型.王之宝库: return "幻化描述_王之宝库";
            case 幻化效果类型.强力治疗: return "幻化描述_强力治疗";
            case 幻化效果类型.破绽: return "幻化描述_破绽";
            case 幻化效果类型.死亡祝福: return "幻化描述_死亡祝福";
            case 幻化效果类型.物理学: return "幻化描述_物理学";
            case 幻化效果类型.剧毒之箭: return "幻化描述_剧毒之箭";
            case 幻化效果类型.站桩施法: return "幻化描述_站桩施法";
            case 幻化效果类型.战争女神: return "幻化描述_战争女神";
            case 幻化效果类型.雷电查克拉: return "幻化描述_雷电查克拉";
            case 幻化效果类型.剑来: return "幻化描述_剑来";
            case 幻化效果类型.X斩: return "幻化描述_X斩";
            case 幻化效果类型.幻影转移: return "幻化描述_幻影转移";
            case 幻化效果类型.黑刃: return "幻化描述_黑刃";
            case 幻化效果类型.血剑: return "幻化描述_血剑";
            case 幻化效果类型.黑夜护盾: return "幻化描述_黑夜护盾";
            case 幻化效果类型.出卖: return "幻化描述_出卖";
            case 幻化效果类型.深海: return "幻化描述_深海";
            case 幻化效果类型.X芯片: return "幻化描述_X芯片";
            case 幻化效果类型.数据灌输: return "幻化描述_数据灌输";
            case 幻化效果类型.数据回收: return "幻化描述_数据回收";
            case 幻化效果类型.天才学徒: return "幻化描述_天才学徒";
            case 幻化效果类型.强力脉冲: return "幻化描述_强力脉冲";
            case 幻化效果类型.鲜血斩: return "幻化描述_鲜血斩";
            case 幻化效果类型.收割: return "幻化描述_收割";
            case 幻化效果类型.猴毛分身: return "幻化描述_猴毛分身";
            case 幻化效果类型.哮天犬: return "幻化描述_哮天犬";
            case 幻化效果类型.三昧真火: return "幻化描述_三昧真火";
            case 幻化效果类型.法天相地: return "幻化描述_法天相地";
            case 幻化效果类型.太阴: return "幻化描述_太阴";
            case 幻化效果类型.纯阳剑: return "幻化描述_纯阳剑";
            case 幻化效果类型.吞鬼: return "幻化描述_吞鬼";
            case 幻化效果类型.封神榜: return "幻化描述_封神榜";
            case 幻化效果类型.雷电体质: return "幻化描述_雷电体质";
            case 幻化效果类型.永恒之枪: return "幻化描述_永恒之枪";
            case 幻化效果类型.恶作剧: return "幻化描述_恶作剧";
            case 幻化效果类型.丰收: return "幻化描述_丰收";
            case 幻化效果类型.看破弱点: return "幻化描述_看破弱点";
            case 幻化效果类型.巨人皮肤: return "幻化描述_巨人皮肤";
            case 幻化效果类型.疾病: return "幻化描述_疾病";
            case 幻化效果类型.青春苹果: return "幻化描述_青春苹果";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Only four effect types have a skin description key, and 获取皮肤名称Key below covers the same
    /// four.
    /// </summary>
    public static string 获取皮肤描述Key(幻化效果类型 效果类型)
    {
        switch (效果类型)
        {
            case 幻化效果类型.雷电查克拉: return "皮肤_雷电忍者描述";
            case 幻化效果类型.剑来: return "皮肤_剑神描述";
            case 幻化效果类型.X斩: return "皮肤_暗夜之子描述";
            case 幻化效果类型.幻影转移: return "皮肤_暗夜公主描述";
            default: return string.Empty;
        }
    }

    public static string 获取皮肤名称Key(幻化效果类型 效果类型)
    {
        switch (效果类型)
        {
            case 幻化效果类型.雷电查克拉: return "皮肤_雷电忍者";
            case 幻化效果类型.剑来: return "皮肤_剑神";
            case 幻化效果类型.X斩: return "皮肤_暗夜之子";
            case 幻化效果类型.幻影转移: return "皮肤_暗夜公主";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// A skin name key, when the effect type has one, replaces the item name. Either way the text
    /// goes through 获取本地化文本, so an untranslated key is shown as the key itself.
    /// </summary>
    public string 获取显示名称文本()
    {
        string skinNameKey = 获取皮肤名称Key(效果类型);
        if (!string.IsNullOrWhiteSpace(skinNameKey))
        {
            return 获取本地化文本(skinNameKey);
        }

        return 获取本地化文本(物品名字);
    }

    public string 获取效果描述Key()
    {
        return 获取效果描述Key(效果类型);
    }

    /// <summary>
    /// Resolves the description in priority order: the special text from 获取领悟或其他效果描述, then the
    /// translated effect description key, then the inherited 主描述. It returns an empty string when
    /// all three are blank.
    /// </summary>
    public string 获取显示描述文本()
    {
        string effectDescription = 获取领悟或其他效果描述();
        if (!string.IsNullOrWhiteSpace(effectDescription))
        {
            return effectDescription;
        }

        string effectDescriptionKey = 获取效果描述Key();
        if (!string.IsNullOrWhiteSpace(effectDescriptionKey))
        {
            string localized = I2.Loc.LocalizationManager.GetTranslation(effectDescriptionKey, true, 0, true, false, null, null, true);
            // A translation equal to its own key counts as missing, so the code moves on to 主描述
            // instead of showing the raw key.
            if (!string.IsNullOrWhiteSpace(localized) && localized != effectDescriptionKey)
            {
                return localized;
            }
        }

        if (string.IsNullOrWhiteSpace(主描述))
        {
            return string.Empty;
        }

        return 获取本地化文本(主描述);
    }

    /// <summary>
    /// The localized 皮肤_后缀 string is used as a format pattern, with the job text as {0}. When the
    /// job text is blank, the job line is left out.
    /// </summary>
    public string 获取提示描述富文本(string 职业文本)
    {
        string jobLine = string.Empty;
        if (!string.IsNullOrWhiteSpace(职业文本))
        {
            jobLine = string.Format(获取本地化文本("皮肤_后缀"), 职业文本);
        }

        string description = 获取显示描述文本();
        string credit = 获取制作鸣谢文本();
        return 格式化提示描述富文本(jobLine, description, credit);
    }

    /// <summary>
    /// Each non-blank part becomes one tagged line, and the lines are joined with newlines. Blank
    /// inputs leave no empty line, and all-blank input returns an empty string.
    /// </summary>
    public static string 格式化提示描述富文本(string 职业行, string 描述, string 鸣谢)
    {
        List<string> parts = new List<string>();

        if (!string.IsNullOrWhiteSpace(职业行))
        {
            parts.Add("<size=92%><color=#8FC7FF>" + 职业行 + "</color></size>");
        }

        if (!string.IsNullOrWhiteSpace(描述))
        {
            string trimmed = 描述.Trim();
            int titleEndIndex = 获取效果标题结束位置(trimmed);

            // A title is split off only when a closing bracket follows the opening one. For
            // "[Title] body" the index is 6, so "[Title]" is shown in gold and "body" follows in
            // the lighter colour.
            if (titleEndIndex > 0)
            {
                string title = trimmed.Substring(0, titleEndIndex + 1);
                string content = trimmed.Substring(titleEndIndex + 1).Trim();
                string richDescription = "<color=#FFC85A>" + title + "</color>";

                if (!string.IsNullOrWhiteSpace(content))
                {
                    richDescription += " <color=#E7EAF2>" + content + "</color>";
                }

                parts.Add("<size=92%><line-height=88%>" + richDescription + "</line-height></size>");
            }
            else
            {
                // When there is no leading bracket, or no closing bracket (index -1), the whole
                // text is shown in the body colour.
                parts.Add("<size=92%><line-height=88%><color=#E7EAF2>" + trimmed + "</color></line-height></size>");
            }
        }

        if (!string.IsNullOrWhiteSpace(鸣谢))
        {
            parts.Add("<size=78%><color=#CFA96A>" + 鸣谢 + "</color></size>");
        }

        return string.Join("\n", parts);
    }

    /// <summary>
    /// Returns the index of the closing bracket that matches a leading ASCII or full-width opening
    /// bracket. Returns -1 when the text does not start with either bracket.
    /// </summary>
    private static int 获取效果标题结束位置(string 文本)
    {
        if (string.IsNullOrWhiteSpace(文本))
        {
            return -1;
        }

        if (文本.StartsWith("["))
        {
            return 文本.IndexOf(']');
        }

        if (文本.StartsWith("【"))
        {
            return 文本.IndexOf('】');
        }

        return -1;
    }

    /// <summary>
    /// Supplies text that outranks the plain effect description. A null result means nothing
    /// special, and 获取显示描述文本 continues its fallback.
    /// </summary>
    private string 获取领悟或其他效果描述()
    {
        switch (效果类型)
        {
            case 幻化效果类型.站桩施法:
            case 幻化效果类型.战争女神:
            case 幻化效果类型.雷电查克拉:
            case 幻化效果类型.剑来:
            case 幻化效果类型.X斩:
                // The helper's result is returned as is. If it is blank, 获取显示描述文本 goes on to its
                // normal lookups.
                return 幻化效果辅助.获取领悟效果描述(效果类型);

            // These two types try the translated effect description here. If that fails, the break
            // leads on to the skin description check.
            case 幻化效果类型.深海:
            case 幻化效果类型.X芯片:
            {
                string effectDescriptionKey = 获取效果描述Key();
                if (!string.IsNullOrWhiteSpace(effectDescriptionKey))
                {
                    string localized = I2.Loc.LocalizationManager.GetTranslation(effectDescriptionKey, true, 0, true, false, null, null, true);
                    if (!string.IsNullOrWhiteSpace(localized) && localized != effectDescriptionKey)
                    {
                        return localized;
                    }
                }
                break;
            }
        }

        // The first group of cases has already returned, so of the four skin types only 幻影转移
        // reaches this lookup.
        string skinDescriptionKey = 获取皮肤描述Key(效果类型);
        if (!string.IsNullOrWhiteSpace(skinDescriptionKey))
        {
            return 获取本地化文本(skinDescriptionKey);
        }

        return null;
    }

    /// <summary>
    /// Returns the translation when it is non-blank and differs from the key, otherwise the key
    /// itself. A blank key gives an empty string.
    /// </summary>
    private static string 获取本地化文本(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return string.Empty;
        }

        string localized = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrWhiteSpace(localized) && localized != key)
        {
            return localized;
        }

        return key;
    }

    /// <summary>
    /// Unlike 获取本地化文本, this accepts a translation equal to the key. The key is used only when the
    /// translation is blank.
    /// </summary>
    public string 获取制作鸣谢文本()
    {
        if (string.IsNullOrWhiteSpace(制作鸣谢Key))
        {
            return string.Empty;
        }

        string localized = I2.Loc.LocalizationManager.GetTranslation(制作鸣谢Key, true, 0, true, false, null, null, true);
        if (string.IsNullOrWhiteSpace(localized))
        {
            return 制作鸣谢Key;
        }

        return localized;
    }

    /// <summary>
    /// Returns an empty string when the character is null, is not using a transform, has no ID, the
    /// manager instance is missing, or the ID is not found.
    /// </summary>
    public static string 获取角色当前幻化制作鸣谢文本(character 角色)
    {
        if (角色 == null || !角色.使用幻化 || string.IsNullOrWhiteSpace(角色.当前幻化ID))
        {
            return string.Empty;
        }

        幻化base transformSkin = 幻化管理器.Instance != null ? 幻化管理器.Instance.查找幻化(角色.当前幻化ID) : null;
        if (transformSkin == null)
        {
            return string.Empty;
        }

        return transformSkin.获取制作鸣谢文本();
    }

    /// <summary>
    /// Shows the confirm panel, clears any selected skin and records this transform as the pending
    /// choice. It then sets the panel's first child text to the localized prompt.
    /// </summary>
    public override void 使用物品()
    {
        GamePlay.Instance.确认使用物品.SetActive(true);
        GamePlay.Instance.当前选择的皮肤 = null;
        GamePlay.Instance.当前选择的幻化 = this;
        ((TMPro.TMP_Text)GamePlay.Instance.确认使用物品.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>()).text = I2.Loc.LocalizationManager.GetTranslation("幻化_使用幻化", true, 0, true, false, null, null, true);
    }
}

/*
 * Drives one entry in the home build menu. OnEnable fills the entry's icons, cost texts and name
 * from inspector fields and localization, then calls 获取描述(1) to compose the function and benefit
 * texts. When the build button is pressed, 点击修建 checks the required material and gold and deducts
 * both. 创建建筑 then copies this entry's data onto the building slot chosen by 家园.选择建筑索引 and marks it
 * built. A failed check goes to 显示资源不足提示, which reports which cost is short in the shared 家园 info
 * panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 修建项:MonoBehaviour
{
    public 家园UI 家园;
    public enum 修建材料类型
    {
        树枝,
        松木,
        橡木,
        胡桃,
        银木
    }
    public 修建材料类型 修建需求材料;
    public int 修建需求数量 = 20;
    public int 修建金币数量 = 100;

    /// <summary>
    /// Upgrade costs are not used by this entry; 同步数据 only hands them on to the built 建筑项.
    /// </summary>
    public int 升级需求数量 = 20;
    public int 升级金币数量 = 100;
    public Sprite 贴图;
    public Image 建筑图标;
    public string 建筑名称;
    public string 建筑功能;
    public string 入住条件;
    public string 入住好处;
    /// <summary>
    /// Level-1 value of the output or bonus; 获取描述 adds the matching 升级_ value once per level above
    /// 1. A value above zero also makes a 增益 building show a flat bonus instead of a percentage.
    /// </summary>
    public int 整数增益or产出 = 0;
    public float 浮点数增益 = 0f;
    public int 升级_整数增益or产出 = 0;
    public float 升级_浮点数增益 = 0f;
    /// <summary>
    /// Shown as at least 1 in descriptions, and copied to both 产出间隔时间 and cdtime of the built
    /// building.
    /// </summary>
    public int 产出间隔时间 = 0;
    public 建筑项.产出类型 产出;
    public 建筑项.建筑类型 类型;
    public 建筑项.增益属性 增益;
    public Image 材料图标;
    public TextMeshProUGUI 建筑文本;
    public TextMeshProUGUI 需求数量文本;
    public TextMeshProUGUI 金币数量文本;
    public TextMeshProUGUI 修建材料名文本;

    /// <summary>从语言表加载，缺失时返回空字符串（避免显示键名）。</summary>
    private static string L(string key)
    {
        // A result that is empty or identical to the key itself counts as a miss.
        string t = I2.Loc.LocalizationManager.GetTranslation(key);
        return (!string.IsNullOrEmpty(t) && t != key) ? t : "";
    }

    /// <summary>
    /// Uses the same miss rule as L and returns an empty string on a miss.
    /// </summary>
    private static string LOr(string key, string fallback)
    {
        string t = I2.Loc.LocalizationManager.GetTranslation(key);
        return (!string.IsNullOrEmpty(t) && t != key) ? t : "";
    }

    /// <summary>尝试翻译，失败返回 null，成功返回翻译文本。</summary>
    private static string TOrNull(string key)
    {
        string t = I2.Loc.LocalizationManager.GetTranslation(key);
        return (!string.IsNullOrEmpty(t) && t != key) ? t : null;
    }

    /// <summary>
    /// 兼容两种写法：
    /// 1) 原样键
    /// 2) 补上 家园_ 前缀后的键
    /// </summary>
    private static string 文本或家园键(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return "";
        // The key is trimmed first, so " 描述 " is tried as "描述" and then as "家园_描述". Blank input
        // returns an empty string without any lookup.
        string k = raw.Trim();
        var r = TOrNull(k); if (r != null) return r;
        r = TOrNull("家园_" + k); if (r != null) return r;
        return "";
    }

    private static string 修建材料名(修建项.修建材料类型 类型)
    {
        // The key is the enum member name with a 资源_ prefix; for example, 松木 gives 资源_松木.
        string key = "资源_" + 类型.ToString();
        string t = I2.Loc.LocalizationManager.GetTranslation(key);
        return (!string.IsNullOrEmpty(t) && t != key) ? t : "";
    }

    private static string 产出名(建筑项.产出类型 类型)
    {
        string key;
        switch (类型)
        {
            case 建筑项.产出类型.金币: key = "通用_金币"; break;
            case 建筑项.产出类型.钻石: key = "通用_钻石"; break;
            case 建筑项.产出类型.简历: key = "物品_佣兵简历"; break;
            case 建筑项.产出类型.灵魂石: key = "材料_灵魂石"; break;
            case 建筑项.产出类型.遗迹钥匙: key = "材料_遗迹钥匙"; break;
            // Output types without a dedicated key fall back to the same 资源_ naming used for
            // building materials.
            default: key = "资源_" + 类型.ToString(); break;
        }
        string t = I2.Loc.LocalizationManager.GetTranslation(key);
        return (!string.IsNullOrEmpty(t) && t != key) ? t : "";
    }

    private static string 属性显示名(建筑项.增益属性 属性)
    {
        switch (属性)
        {
            case 建筑项.增益属性.魔法回复: return LOr("通用描述_魔法回复", "");
            case 建筑项.增益属性.生命回复: return LOr("通用描述_生命回复", "");
            case 建筑项.增益属性.黑暗掌握: return LOr("角色面板_黑暗掌握", "");
            case 建筑项.增益属性.宠物掌握: return LOr("角色面板_宠物掌握", "");
            case 建筑项.增益属性.宠物数量: return LOr("属性_宠物数量", "");
            case 建筑项.增益属性.情绪价值上限: return LOr("角色面板_情绪价值上限", "");
            // Unlisted attributes try the 角色面板_ key first, then the 属性_ key, and yield an empty
            // string if neither translates.
            default:
            {
                string key = "角色面板_" + 属性.ToString();
                string t = I2.Loc.LocalizationManager.GetTranslation(key);
                if (!string.IsNullOrEmpty(t) && t != key) return t;
                string key2 = "属性_" + 属性.ToString();
                string t2 = I2.Loc.LocalizationManager.GetTranslation(key2);
                if (!string.IsNullOrEmpty(t2) && t2 != key2) return t2;
                return "";
            }
        }
    }

    public void OnEnable()
    {
        // For a material outside the five listed cases, the default arm keeps whatever sprite the
        // icon already had.
        材料图标.sprite = 修建需求材料 switch
        {
            修建项.修建材料类型.树枝 => 家园.树枝图标,
            修建项.修建材料类型.松木 => 家园.松木图标,
            修建项.修建材料类型.橡木 => 家园.橡木图标,
            修建项.修建材料类型.胡桃 => 家园.胡桃图标,
            修建项.修建材料类型.银木 => 家园.银木图标,
            _ => 材料图标.sprite
        };
        建筑图标.sprite = 贴图;
        // Without a GamePlay instance, the raw integer is shown instead of the formatted text.
        需求数量文本.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(修建需求数量) : 修建需求数量.ToString();
        金币数量文本.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(修建金币数量) : 修建金币数量.ToString();
        建筑文本.text = LOr("家园_" + 建筑名称, 建筑名称);
        if (修建材料名文本 != null)
            修建材料名文本.text = 修建材料名(修建需求材料);
        // Descriptions are built for level 1 here, so 建筑功能 and 入住好处 are filled before 同步数据 or
        // click_信息 read them.
        获取描述(1);
    }

    public void 获取描述(int 等级)
    {
        // Output buildings get a second line holding the 家园_补充增益 text.
        建筑功能 = LOr("家园_" + 建筑名称, 建筑名称) + (类型 == 建筑项.建筑类型.产出 ? "\n" + LOr("家园_补充增益", "补充增益") : "");
        入住条件 = LOr("家园_无", "无");

        string 描述 = "";
        switch (类型)
        {
            case 建筑项.建筑类型.产出:
                // The value grows linearly with level: base 5 and step 2 at level 3 give 5 + 2 ×
                // (3 − 1) = 9.
                int 产出实际 = 整数增益or产出 + 升级_整数增益or产出 * (等级 - 1);
                // 每 N 分钟产出一次：描述直接使用 产出间隔时间（分钟）
                描述 = string.Format(LOr("家园_描述_产出数额", "每{0}分钟产出{1}{2}"), Mathf.Max(1, 产出间隔时间), 产出实际, 产出名(产出));
                break;
            case 建筑项.建筑类型.增益:
                string 属性名 = 属性显示名(增益);
                // The integer form is used whenever the base integer is positive; otherwise the
                // float pair is read as a fraction.
                if (整数增益or产出 > 0)
                {
                    int 增益实际 = 整数增益or产出 + 升级_整数增益or产出 * (等级 - 1);
                    描述 = 属性名 + "+" + 增益实际.ToString();
                }
                else
                {
                    // The fraction becomes a whole percent: base 0.05 and step 0.01 at level 3
                    // give (0.05 + 0.02) × 100 = 7, shown as "+7%".
                    float 浮点增益 = (浮点数增益 + 升级_浮点数增益 * (等级 - 1)) * 100f;
                    描述 = 属性名 + "+" + 浮点增益.ToString("0") + "%";
                }
                break;
            case 建筑项.建筑类型.其他:
                // Among 其他 buildings, only 英雄公寓 gets an output line; any other leaves 描述 empty.
                if (建筑名称 == "英雄公寓")
                {
                    int 产出实际2 = 整数增益or产出 + 升级_整数增益or产出 * (等级 - 1);
                    描述 = string.Format(LOr("家园_描述_产出数额", "每{0}分钟产出{1}{2}"), Mathf.Max(1, 产出间隔时间), 产出实际2, 产出名(产出));
                }
                break;
        }
        // The template comes from 文本或家园键, so a missing template makes the whole benefit text empty
        // even when 描述 is set.
        入住好处 = string.Format(文本或家园键("家园_描述_入驻佣兵"), 描述);
    }

    public void 点击修建()
    {
        var 资源ui =层级.Instance.资源UI.GetComponent<资源UI>();

        // A material value outside the five cases matches nothing, so no deduction, message or
        // sound follows.
        switch (修建需求材料)
        {
            case 修建项.修建材料类型.树枝:
                // The && short-circuits, so gold is checked only once the material is sufficient.
                // Costs are deducted only when both checks pass, material before gold, and only
                // then is the building created.
                if (资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.树枝) && GamePlay.Instance.检查金币余额(修建金币数量))
                {
                    资源ui.扣减资源(修建需求数量, 资源UI.资源类型.树枝);
                    GamePlay.Instance.减少金币(修建金币数量);
                    创建建筑();
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    // 显示明确的不足提示
                    显示资源不足提示();
                声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 修建项.修建材料类型.松木:
                if (资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.松木) && GamePlay.Instance.检查金币余额(修建金币数量))
                {
                    资源ui.扣减资源(修建需求数量, 资源UI.资源类型.松木);
                    GamePlay.Instance.减少金币(修建金币数量);

                    创建建筑();
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    显示资源不足提示();
                声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 修建项.修建材料类型.橡木:
                if (资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.橡木) && GamePlay.Instance.检查金币余额(修建金币数量))
                {
                    资源ui.扣减资源(修建需求数量, 资源UI.资源类型.橡木);
                    GamePlay.Instance.减少金币(修建金币数量);

                    创建建筑();
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    显示资源不足提示();
                声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 修建项.修建材料类型.胡桃:
                if (资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.胡桃) && GamePlay.Instance.检查金币余额(修建金币数量))
                {
                    资源ui.扣减资源(修建需求数量, 资源UI.资源类型.胡桃);
                    GamePlay.Instance.减少金币(修建金币数量);

                    创建建筑();
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    显示资源不足提示();
                声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 修建项.修建材料类型.银木:
                if (资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.银木) && GamePlay.Instance.检查金币余额(修建金币数量))
                {
                    资源ui.扣减资源(修建需求数量, 资源UI.资源类型.银木);
                    GamePlay.Instance.减少金币(修建金币数量);

                    创建建筑();
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    显示资源不足提示();
                声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
        }
    }
    /// <summary>
    /// 家园.选择建筑索引 must point at an existing child of 建筑容器 that holds a 建筑项. GetChild throws on an
    /// out-of-range index, before any data is copied.
    /// </summary>
    private void 创建建筑()
    {
        //从建筑容器第n个子物体中取出 Component<建筑项 >
        var 选择建筑 = 家园.建筑容器.GetChild(家园.选择建筑索引).GetComponent<建筑项>();

        // 复制所有关键属性到选择建筑
        同步数据(选择建筑);

        // 更新建筑状态
        选择建筑.状态 = 建筑项.建筑状态.已修建;
        选择建筑.显示已修建();

        // 触发教程：建造建筑
        if (新手引导管理器.Instance != null)
            新手引导管理器.Instance.修建建筑完成(选择建筑.建筑名称);

        // The panel closes only after the building is updated and the tutorial notified, so an
        // exception in those steps leaves it open.
        家园.修建UI.SetActive(false);
    }
    private void 显示资源不足提示()
    {
        var 资源ui = 层级.Instance.资源UI.GetComponent<资源UI>();
        // Each shortage is rechecked on its own, without short-circuiting, so both lines appear
        // when material and gold are both lacking. An unmapped material counts as sufficient.
        bool hasRes = true;
        switch (修建需求材料)
        {
            case 修建项.修建材料类型.树枝:
                hasRes = 资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.树枝);
                break;
            case 修建项.修建材料类型.松木:
                hasRes = 资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.松木);
                break;
            case 修建项.修建材料类型.橡木:
                hasRes = 资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.橡木);
                break;
            case 修建项.修建材料类型.胡桃:
                hasRes = 资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.胡桃);
                break;
            case 修建项.修建材料类型.银木:
                hasRes = 资源ui.判断是否有足够(修建需求数量, 资源UI.资源类型.银木);
                break;
        }

        bool hasGold = GamePlay.Instance.检查金币余额(修建金币数量);

        var parts = new List<string>();
        if (!hasRes)
        {
            string resName = 修建材料名(修建需求材料);
            parts.Add(string.Format(L("通用_数量不够"), resName));
        }
        if (!hasGold) parts.Add(L("通用_金币不够"));
        // If neither check fails at this point, the generic shortage line is still added so the
        // panel never shows empty text.
        if (parts.Count == 0) parts.Add(L("通用_数量不够"));

        // The message is shown only when the panel object and its text are both assigned.
        if (家园 != null && 家园.修建_信息框 != null && 家园.修建_信息文本 != null)
        {
            家园.修建_信息文本.text = string.Join("\n", parts);
            家园.修建_信息框.SetActive(true);
        }
    }
    /// <summary>
    /// Build costs and the build material stay on this entry. Only upgrade costs, bonus values,
    /// timing and type data move to the building.
    /// </summary>
    public void 同步数据(建筑项 建筑)
    {
        建筑.建筑名称 = 建筑名称;
        建筑.建筑功能 = 建筑功能;
        建筑.入住条件 = 入住条件;
        建筑.入住好处 = 入住好处;
        建筑.升级需求数量 = 升级需求数量;
        建筑.升级金币数量 = 升级金币数量;
        建筑.整数增益or产出 = 整数增益or产出;
        建筑.浮点数增益 = 浮点数增益;
        建筑.升级_整数增益or产出 = 升级_整数增益or产出;
        建筑.升级_浮点数增益 = 升级_浮点数增益;
        建筑.产出间隔时间 = 产出间隔时间;
        // The building's cooldown starts at the full output interval.
        建筑.cdtime = 产出间隔时间;
        建筑.产出 = 产出;
        建筑.类型 = 类型;
        建筑.增益 = 增益;
    }
    /// <summary>
    /// Shows 建筑功能 and 入住好处 as last written by 获取描述, and needs the info panel and its text to be
    /// assigned.
    /// </summary>
    public void click_信息()
    {
        声音.Instance.播放UI按钮();
        string 标题 = LOr("家园_" + 建筑名称, 建筑名称);
        string 功能 = 建筑功能;
        string 好处 = 入住好处;

        // TextMeshPro rich text: a bold title at 120% size, then the function and a bulleted
        // benefit line, each in its own color.
        string 详情 = "<b><size=120%>" + 标题 + "</size></b>\n"
                    + "<color=#FFC864>" + 功能 + "</color>\n"
                    + "<color=#9FE26A>• " + 好处 + "</color>";

        家园.修建_信息文本.text = 详情;
        家园.修建_信息框.SetActive(true);
    }
}

/*
 * Runs one home-base building slot. It localizes the slot's texts and switches its look between
 * three states: unreclaimed, unbuilt and built. It also sends clicks to the shared home UI and,
 * for built production buildings, runs a countdown that pays out resources. Update gathers frame
 * time and calls 时间统计 about once per second. 时间统计 shortens the interval by resident count and
 * forge affixes, advances cdkey, and calls 收入结算 when cdkey reaches cdtime. 收入结算 credits GamePlay
 * resources and shows a rising number. The translation helpers share one rule: a result counts
 * only when it is non-empty and differs from the key it was looked up with.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 家园建筑运行时控制器。
/// 负责文本本地化、状态显示、点击分发、时间统计与产出结算。
/// </summary>
public class 建筑项 : MonoBehaviour
{
    /// <summary>
    /// 建筑名称。
    /// </summary>
    public string 建筑名称;

    /// <summary>
    /// 槽位 id。
    /// </summary>
    public int 槽位ID;

    /// <summary>
    /// 描述文本。
    /// </summary>
    public string 建筑功能;

    /// <summary>
    /// 入住条件文本。
    /// 当前项目已经做 I2 本地化，这里的值会被展示到运行时 UI 上。
    /// </summary>
    public string 入住条件;

    /// <summary>
    /// 入住收益文本。
    /// </summary>
    public string 入住好处;

    /// <summary>
    /// 开垦价格显示文本。
    /// </summary>
    public TextMeshProUGUI 开坑价格;

    /// <summary>
    /// 建筑名显示文本。
    /// </summary>
    public TextMeshProUGUI 建筑名文本;

    /// <summary>
    /// 入住角色槽位1。
    /// </summary>
    public character 入住角色1;

    /// <summary>
    /// 入住角色槽位2。
    /// </summary>
    public character 入住角色2;

    /// <summary>
    /// 入住角色槽位3。
    /// </summary>
    public character 入住角色3;

    /// <summary>
    /// 入住角色槽位4。
    /// </summary>
    public character 入住角色4;

    /// <summary>
    /// 升级材料类型。
    /// </summary>
    public 升级材料类型 升级需求材料;

    /// <summary>
    /// 允许修建提示节点。
    /// </summary>
    public GameObject 允许修建提示;

    /// <summary>
    /// 建筑类型。
    /// </summary>
    public 建筑类型 类型;

    /// <summary>
    /// 整数增益或产出。
    /// </summary>
    public int 整数增益or产出;

    /// <summary>
    /// 浮点数增益。
    /// </summary>
    public float 浮点数增益;

    /// <summary>
    /// 升级时整数增益或产出增长。
    /// </summary>
    public int 升级_整数增益or产出;

    /// <summary>
    /// 升级时浮点数增益增长。
    /// </summary>
    public float 升级_浮点数增益;

    /// <summary>
    /// 产出间隔时间，单位分钟。
    /// </summary>
    public int 产出间隔时间;

    /// <summary>
    /// 产出类型。
    /// </summary>
    public 产出类型 产出;

    /// <summary>
    /// 增益属性类型。
    /// </summary>
    public 增益属性 增益;

    /// <summary>
    /// 当前已计时秒数。
    /// </summary>
    public float cdkey;

    /// <summary>
    /// 倒计时总时长，单位秒。
    /// </summary>
    public float cdtime;

    /// <summary>
    /// 工作倒计时文本。
    /// </summary>
    public TextMeshProUGUI 工作倒计时文本;

    /// <summary>
    /// 未开垦状态根节点。
    /// </summary>
    public GameObject 未开垦;

    /// <summary>
    /// 农田节点引用。
    /// 运行时会关闭农田表现。
    /// </summary>
    public Transform 农田;

    /// <summary>
    /// 当前建筑状态。
    /// </summary>
    public 建筑状态 状态;

    /// <summary>
    /// 家园管理器引用。
    /// </summary>
    public 家园UI 家园;

    /// <summary>
    /// 当前显示图标。
    /// </summary>
    public Sprite 图标;

    /// <summary>
    /// 远征场景槽位引用。
    /// </summary>
    public 远征选择项 远征场景;

    /// <summary>
    /// 建筑等级。
    /// </summary>
    public int 建筑等级 = 1;

    /// <summary>
    /// 升级所需材料数量。
    /// </summary>
    public int 升级需求数量 = 20;

    /// <summary>
    /// 升级所需金币数量。
    /// </summary>
    public int 升级金币数量 = 100;

    /// <summary>
    /// 英文建筑名到中文建筑名的映射，用于查找本地化键。
    /// </summary>
    private static readonly Dictionary<string, string> 英文建筑名映射 = new Dictionary<string, string>
    {
        { "Cactus", "仙人掌" },
        { "ADV's Guild", "冒险者公会" },
        { "Ice Tree", "冰之树" },
        { "Icicle", "冰锥" },
        { "Assassin Statue", "刺客之王像" },
        { "Blackstone", "黑石" },
        { "Demon Statue", "恶魔像" },
        { "Food Stall", "美食摊" },
        { "Phoenix Tree", "凤凰树" },
        { "Well", "水井" },
        { "Goddess Statue", "女神像" },
        { "Soulstone", "大灵魂石" },
        { "Lava", "熔岩" },
        { "Love Shack", "爱心小屋" },
        { "Minotaur Statue", "牛头人像" },
        { "Beast Hut", "驯兽小屋" },
        { "Farm", "农田" },
        { "Magic Tree", "魔法树" },
        { "Hero’s Apt", "英雄公寓" },
        { "Hero's Apt", "英雄公寓" },
        { "Expedition Tent", "远征营帐" },
        { "Forge", "锻造炉" },
        { "Windrock", "风岩" },
        { "Fish Pond", "鱼塘" },
        { "Succubus Club", "魅魔会所" },
        { "Lonely Snowman", "孤独雪人" }
    };

    /// <summary>
    /// 产出计时累加器。
    /// </summary>
    private float tk;

    /// <summary>
    /// Returns the translation, or an empty string when the lookup gives nothing or echoes the key
    /// back, which is treated as a missing entry.
    /// </summary>
    private static string L(string key)
    {
        string 译文 = LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(译文) && 译文 != key)
        {
            return 译文;
        }
        return string.Empty;
    }

    /// <summary>
    /// Shows the build hint only in the 未修建 state; a slot without a hint object is skipped.
    /// </summary>
    private void 刷新允许修建提示()
    {
        if (允许修建提示 != null)
        {
            允许修建提示.SetActive(状态 == 建筑状态.未修建);
        }
    }

    /// <summary>
    /// Re-syncs the hint on every enable, because 状态 may have changed while the object was
    /// inactive.
    /// </summary>
    private void OnEnable()
    {
        刷新允许修建提示();
    }

    /// <summary>
    /// Uses the same miss rule as L but returns the caller's fallback instead, so the text is only
    /// empty when the fallback is.
    /// </summary>
    private static string LOr(string key, string fallback)
    {
        string 译文 = LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(译文) && 译文 != key)
        {
            return 译文;
        }
        return fallback;
    }

    /// <summary>
    /// Returns null on a miss, so callers can try several keys in turn and test each with
    /// IsNullOrEmpty.
    /// </summary>
    private static string TOrNull(string key)
    {
        string 译文 = LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(译文) && 译文 != key)
        {
            return 译文;
        }
        return null;
    }

    /// <summary>
    /// Tries the trimmed text as a key, then the same text with the "家园_" prefix; for example " 农田
    /// " tries "农田" and then "家园_农田". Blank input or two misses give an empty string, not the raw
    /// text.
    /// </summary>
    private static string 文本或家园键(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return string.Empty;
        }
        string 键 = raw.Trim();
        string 直接译文 = TOrNull(键);
        if (!string.IsNullOrEmpty(直接译文))
        {
            return 直接译文;
        }
        string 家园译文 = TOrNull("家园_" + 键);
        if (!string.IsNullOrEmpty(家园译文))
        {
            return 家园译文;
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds the key from the enum member's name, so renaming a scene member changes which
    /// translation entry is read.
    /// </summary>
    private static string 远征描述键(战斗画面.场景 场景)
    {
        return string.Format("家园新版_远征营帐_描述_{0}", 场景);
    }

    /// <summary>
    /// Builds the text used when the per-scene key is missing. It takes the map name from
    /// "地图_"+scene (falling back to the bare enum name), then the interval, amount and output name.
    /// 场景项 must be non-null.
    /// </summary>
    private string 远征描述回退(远征选择项 场景项, int 间隔分钟, int 产出值)
    {
        string 地图名 = LOr("地图_" + 场景项.场景.ToString(), 场景项.场景.ToString());
        return string.Format("{0}：每{1}分钟产出{2}{3}", 地图名, 间隔分钟, 产出值, 获取产出名(场景项.产出));
    }

    /// <summary>
    /// Tries "家园_"+name first. If that misses and the name is an English key in the mapping, it
    /// retries with the mapped Chinese name: "Forge" tries "家园_Forge" and then "家园_锻造炉". Any other
    /// miss returns an empty string rather than the original name. The mapping lists Hero's Apt
    /// with both a curly and a straight apostrophe, so either spelling resolves.
    /// </summary>
    public static string 本地化建筑名(string 原名)
    {
        if (string.IsNullOrEmpty(原名))
        {
            return string.Empty;
        }
        string 译文 = TOrNull("家园_" + 原名);
        if (!string.IsNullOrEmpty(译文))
        {
            return 译文;
        }
        string 中文名;
        if (英文建筑名映射.TryGetValue(原名, out 中文名))
        {
            string 映射译文 = TOrNull("家园_" + 中文名);
            if (!string.IsNullOrEmpty(映射译文))
            {
                return 映射译文;
            }
            return string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// Every declared value except 无 has a fixed key; 无 reaches the default and looks up "资源_无". If
    /// the key misses, 无 shows the localized "无" and other types show their enum name.
    /// </summary>
    private string 获取产出名(产出类型 类型)
    {
        string 键;
        switch (类型)
        {
            case 产出类型.金币:
                键 = "通用_金币";
                break;
            case 产出类型.钻石:
                键 = "通用_钻石";
                break;
            case 产出类型.简历:
                键 = "物品_佣兵简历";
                break;
            case 产出类型.灵魂石:
                键 = "材料_灵魂石";
                break;
            case 产出类型.遗迹钥匙:
                键 = "材料_遗迹钥匙";
                break;
            case 产出类型.情绪价值:
                键 = "资源_情绪价值";
                break;
            case 产出类型.废料:
                键 = "资源_废料";
                break;
            case 产出类型.水:
                键 = "资源_水";
                break;
            case 产出类型.树枝:
                键 = "资源_树枝";
                break;
            case 产出类型.松木:
                键 = "资源_松木";
                break;
            case 产出类型.橡木:
                键 = "资源_橡木";
                break;
            case 产出类型.胡桃:
                键 = "资源_胡桃";
                break;
            case 产出类型.银木:
                键 = "资源_银木";
                break;
            default:
                键 = "资源_" + 类型.ToString();
                break;
        }
        return LOr(键, 类型 == 产出类型.无 ? LOr("家园_无", "无") : 类型.ToString());
    }

    /// <summary>
    /// Six attributes use fixed keys. The rest try "角色面板_"+name, then "属性_"+name, and finally the
    /// enum name, or the localized "无" for 无.
    /// </summary>
    private string 获取属性显示名(增益属性 属性)
    {
        string 回退名 = 属性 == 增益属性.无 ? LOr("家园_无", "无") : 属性.ToString();
        switch (属性)
        {
            case 增益属性.魔法回复:
                return LOr("通用描述_魔法回复", 回退名);
            case 增益属性.生命回复:
                return LOr("通用描述_生命回复", 回退名);
            case 增益属性.黑暗掌握:
                return LOr("角色面板_黑暗掌握", 回退名);
            case 增益属性.宠物掌握:
                return LOr("角色面板_宠物掌握", 回退名);
            case 增益属性.宠物数量:
                return LOr("属性_宠物数量", 回退名);
            case 增益属性.情绪价值上限:
                return LOr("角色面板_情绪价值上限", 回退名);
            default:
                string 面板名 = TOrNull("角色面板_" + 属性.ToString());
                if (!string.IsNullOrEmpty(面板名))
                {
                    return 面板名;
                }
                return LOr("属性_" + 属性.ToString(), 回退名);
        }
    }

    public void click_点击()
    {
        声音.Instance.播放UI按钮();
        // Each state has its own handler; any value outside the three states only plays the click
        // sound.
        switch (状态)
        {
            case 建筑状态.未开垦:
                开垦_点击();
                return;
            case 建筑状态.未修建:
                修建_点击();
                return;
            case 建筑状态.已修建:
                已修建_点击();
                return;
        }
    }

    public void 开垦_点击()
    {
        // Charges the current price only when the balance covers it; otherwise nothing changes.
        // The price is deducted before 计算开垦价格 recomputes it, so this slot pays the old price.
        if (GamePlay.Instance.检查金币余额(家园.当前开垦价格))
        {
            GamePlay.Instance.减少金币(家园.当前开垦价格);
            声音.Instance.播放SE(声音.Instance.金币音效);
            状态 = 建筑状态.未修建;
            家园.计算开垦价格();
            显示未修建();
        }
    }

    public void 修建_点击()
    {
        声音.Instance.播放UI按钮();
        // Records this slot by its position among its siblings, so the slot's order in its parent
        // decides which building the build panel acts on.
        家园.选择建筑索引 = transform.GetSiblingIndex();
        家园.修建UI.SetActive(true);
    }

    public void 已修建_点击()
    {
        声音.Instance.播放UI按钮();
        // Stores the slot index before opening and refreshing the info panel.
        家园.选择建筑索引 = transform.GetSiblingIndex();
        家园.建筑属性UI.SetActive(true);
        家园.建筑属性UI.GetComponent<建筑信息>().刷新建筑信息();
    }

    public void 显示未开垦()
    {
        // Unreclaimed look: opaque sign sprite, material 0, reclaim node shown, and the field and
        // name hidden.
        Image 图片 = GetComponent<Image>();
        图片.color = new Color(1f, 1f, 1f, 1f);
        图片.sprite = 家园.木牌;
        图片.material = 家园.建筑材质[0];
        未开垦.SetActive(true);
        农田.gameObject.SetActive(false);
        建筑名文本.gameObject.SetActive(false);
        刷新允许修建提示();
    }

    /// <summary>
    /// Fills the three display strings for the given level. Each leveled value is base + upgrade ×
    /// (level − 1); for example base 5, upgrade 2, level 3 gives 9. The interval shown is clamped
    /// to at least 1 minute, but only in the text.
    /// </summary>
    public void 获取描述(int 等级)
    {
        建筑功能 = 类型 == 建筑类型.产出
            ? LOr("家园_补充增益", "补充增益")
            : 类型 == 建筑类型.增益 ? LOr("家园_一个增益设施", "一个增益设施") : "";
        入住条件 = LOr("家园_无", "无");

        string 收益描述 = "";
        int 间隔分钟 = Mathf.Max(1, 产出间隔时间);
        // The expedition tent is recognized by name alone, whatever its 类型.
        if (建筑名称.Contains("远征营帐"))
        {
            if (远征场景 == null)
            {
                收益描述 = LOr("家园_远征副本获取不同的资源", "远征副本获取不同的资源");
            }
            else
            {
                int 远征产出 = 远征场景.产出值 + 远征场景.升级值 * (等级 - 1);
                // The localized template receives interval, amount and output name as {0}, {1} and
                // {2}. When the key is missing, the fallback is already filled in and has no
                // placeholders, so Format returns it unchanged.
                收益描述 = string.Format(
                    LOr(远征描述键(远征场景.场景), 远征描述回退(远征场景, 间隔分钟, 远征产出)),
                    间隔分钟, 远征产出, 获取产出名(远征场景.产出));
            }
        }
        else
        {
            switch (类型)
            {
                case 建筑类型.产出:
                {
                    int 产出数额 = 整数增益or产出 + 升级_整数增益or产出 * (等级 - 1);
                    收益描述 = string.Format(LOr("家园_描述_产出数额", "每{0}分钟产出{1}{2}"), 间隔分钟, 产出数额, 获取产出名(产出));
                    break;
                }
                case 建筑类型.增益:
                {
                    string 属性名 = 获取属性显示名(增益);
                    // A positive integer bonus takes priority. Otherwise the float bonus is shown
                    // as a rounded percent: 0.05 + 0.01 × (3 − 1) = 0.07 shows "+7%".
                    if (整数增益or产出 > 0)
                    {
                        int 整数值 = 整数增益or产出 + 升级_整数增益or产出 * (等级 - 1);
                        收益描述 = 属性名 + "+" + 整数值.ToString();
                    }
                    else
                    {
                        float 百分比 = (浮点数增益 + 升级_浮点数增益 * (等级 - 1)) * 100f;
                        收益描述 = 属性名 + "+" + 百分比.ToString("0") + "%";
                    }
                    break;
                }
                case 建筑类型.其他:
                    // Among 其他 buildings, only the exact name "英雄公寓" gets a production line; any
                    // other leaves the description empty, and the result falls back to "无".
                    if (建筑名称 == "英雄公寓")
                    {
                        int 产出数额 = 整数增益or产出 + 升级_整数增益or产出 * (等级 - 1);
                        收益描述 = string.Format(LOr("家园_描述_产出数额", "每{0}分钟产出{1}{2}"), 间隔分钟, 产出数额, 获取产出名(产出));
                    }
                    break;
            }
        }

        // If the "家园_描述_入驻佣兵" template is missing, 文本或家园键 returns an empty string, so Format also
        // yields an empty 入住好处.
        入住好处 = string.IsNullOrEmpty(收益描述)
            ? LOr("家园_无", "无")
            : string.Format(文本或家园键("家园_描述_入驻佣兵"), 收益描述);
    }

    public void 显示未修建()
    {
        // Unbuilt look: the placeholder sprite drawn at alpha 0.1, with the reclaim node, field
        // and name all hidden.
        Image 图片 = GetComponent<Image>();
        图片.sprite = 家园.未修建贴图;
        图片.color = new Color(1f, 1f, 1f, 0.1f);
        未开垦.SetActive(false);
        农田.gameObject.SetActive(false);
        建筑名文本.gameObject.SetActive(false);
        刷新允许修建提示();
    }

    public void 显示已修建()
    {
        GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        // Must run before the sprite assignment below, because it is what sets 图标.
        获取贴图();
        未开垦.SetActive(false);
        农田.gameObject.SetActive(false);
        建筑名文本.gameObject.SetActive(true);
        GetComponent<Image>().sprite = 图标;
        建筑名文本.text = 本地化建筑名(建筑名称);
        // Material is chosen by level, so 建筑材质 needs an entry at every reachable level; index 0
        // also serves the unreclaimed look.
        显示材质();
        // Seeds the duration in seconds while no progress is kept. A load restores cdkey first and
        // leaves the synced minutes in cdtime, which 时间统计 takes as unset, keeping the progress.
        // 时间统计 later rescales the duration by residents.
        if (cdkey <= 0f)
        {
            cdtime = 产出间隔时间 * 60;
        }
        刷新允许修建提示();
        应用建筑VFX();
    }

    private void 应用建筑VFX()
    {
    }

    public void 获取贴图()
    {
        // Takes the sprite of the first build entry with the same name; if none matches, 图标 keeps
        // its previous value.
        foreach (Transform 子项 in 家园.修建容器)
        {
            修建项 项 = 子项.GetComponent<修建项>();
            if (项.建筑名称 == 建筑名称)
            {
                图标 = 项.贴图;
                return;
            }
        }
    }

    public void 显示材质()
    {
        GetComponent<Image>().material = 家园.建筑材质[建筑等级];
    }

    private void Update()
    {
        // Buildings that are not built or not of type 产出 only hide the countdown text; they never
        // run the timer, so they never pay out through it.
        if (状态 != 建筑状态.已修建 || 类型 != 建筑类型.产出)
        {
            if (工作倒计时文本.gameObject.activeSelf)
            {
                工作倒计时文本.gameObject.SetActive(false);
            }
            return;
        }

        // tk is reset to zero rather than reduced by one, so the leftover fraction is dropped and
        // each tick takes at least a full second of frame time.
        tk += Time.deltaTime;
        if (tk >= 1f)
        {
            tk = 0f;
            时间统计();
        }
    }

    private int 入住人数()
    {
        // Counts filled resident slots, from 0 to 4.
        int 人数 = 0;
        if (入住角色1 != null) 人数++;
        if (入住角色2 != null) 人数++;
        if (入住角色3 != null) 人数++;
        if (入住角色4 != null) 人数++;
        return 人数;
    }

    public void 时间统计()
    {
        int 人数 = 入住人数();
        // With no residents the progress is discarded, not paused, and the countdown text is
        // hidden.
        if (人数 == 0)
        {
            if (工作倒计时文本.gameObject.activeSelf)
            {
                工作倒计时文本.gameObject.SetActive(false);
            }
            cdkey = 0f;
            return;
        }

        if (!工作倒计时文本.gameObject.activeSelf)
        {
            工作倒计时文本.gameObject.SetActive(true);
        }

        float 基础时长 = 产出间隔时间 * 60f;
        // Each resident cuts 10% of the time, with a floor of 10%. Four residents give 0.6, so a
        // 10-minute interval becomes 600 × 0.6 = 360 seconds.
        float 时长比例 = Mathf.Max(0.1f, 1f - 人数 * 0.1f);
        // For forges, found by name, affix reductions multiply the ratio further within 0.05 to 1.
        // With 0.6 and a 0.25 reduction, the ratio is 0.45 and the target is 270 seconds.
        if (建筑名称 != null && (建筑名称.Contains("锻造炉") || 建筑名称.Contains("熔炉") || 建筑名称.Contains("Forge")))
        {
            float 减时比例 = 计算熔炉词条减时比例();
            时长比例 = Mathf.Clamp(时长比例 * (1f - 减时比例), 0.05f, 1f);
        }
        float 目标时长 = 基础时长 * 时长比例;

        // Re-targets when cdtime is 100 or less, which counts as unset, or when it is more than
        // 0.1 s off the target. If progress already meets the target, it pays at once. Otherwise a
        // real old duration rescales progress in proportion: 300 of 600 becomes 180 of 360. A
        // target of 100 s or less re-enters this branch every tick, which only reassigns the same
        // value.
        if (cdtime <= 100f || Mathf.Abs(cdtime - 目标时长) > 0.1f)
        {
            if (cdkey >= 目标时长)
            {
                cdkey = 0f;
                收入结算();
                cdtime = 目标时长;
                return;
            }
            if (cdtime > 100f)
            {
                cdkey = 目标时长 * (cdkey / cdtime);
            }
            cdtime = 目标时长;
        }

        // Adds one second per call, whatever the exact time elapsed.
        cdkey++;
        if (cdkey >= cdtime)
        {
            cdkey = 0f;
            收入结算();
        }

        int 已过分钟 = Mathf.FloorToInt(cdkey / 60f);
        int 已过秒 = Mathf.FloorToInt(cdkey % 60f);
        int 总分钟 = Mathf.FloorToInt(cdtime / 60f);
        // Shows elapsed minutes.seconds over total minutes; cdkey 125 with cdtime 360 shows
        // "2.05/6".
        工作倒计时文本.text = 已过分钟.ToString() + "." + 已过秒.ToString("D2") + "/" + 总分钟.ToString();
    }

    private float 计算熔炉词条减时比例()
    {
        // Adds the reductions from all four residents' gear and clamps the total to 0–1, so enough
        // affixes can reach the 0.05 floor above.
        return Mathf.Clamp01(0f
            + 读取角色熔炉词条减时比例(入住角色1)
            + 读取角色熔炉词条减时比例(入住角色2)
            + 读取角色熔炉词条减时比例(入住角色3)
            + 读取角色熔炉词条减时比例(入住角色4));
    }

    private float 读取角色熔炉词条减时比例(character 角色)
    {
        if (角色 == null)
        {
            return 0f;
        }
        // Sums all eight equipment slots of one resident.
        return 读取装备熔炉词条减时比例(角色.武器)
            + 读取装备熔炉词条减时比例(角色.副手)
            + 读取装备熔炉词条减时比例(角色.头盔)
            + 读取装备熔炉词条减时比例(角色.手套)
            + 读取装备熔炉词条减时比例(角色.衣服)
            + 读取装备熔炉词条减时比例(角色.裤子)
            + 读取装备熔炉词条减时比例(角色.鞋子)
            + 读取装备熔炉词条减时比例(角色.饰品);
    }

    private float 读取装备熔炉词条减时比例(EquipBase 装备)
    {
        if (装备 == null || 装备.词条列表 == null || 装备.词条列表.Count == 0)
        {
            return 0f;
        }
        float 合计 = 0f;
        for (int i = 0; i < 装备.词条列表.Count; i++)
        {
            词条base 词条 = 装备.词条列表[i];
            if (词条 == null)
            {
                continue;
            }
            // Only these two affix names count. Each value is floored at zero and used directly as
            // a fraction of time removed, so 0.1 means 10%.
            if (词条.词条名称 == "词条_熔炉之心" || 词条.词条名称 == "词条_熔炉之主")
            {
                合计 += Mathf.Max(0f, 词条.属性增伤百分比);
            }
        }
        return 合计;
    }

    public void 收入结算()
    {
        产出类型 结算类型;
        int 基础产出;
        // A tent with a chosen scene pays the scene's output; otherwise the building's own. Both
        // use the current 建筑等级 with the same formula as 获取描述.
        if (建筑名称.Contains("远征营帐") && 远征场景 != null)
        {
            结算类型 = 远征场景.产出;
            基础产出 = 远征场景.产出值 + (建筑等级 - 1) * 远征场景.升级值;
        }
        else
        {
            结算类型 = 产出;
            基础产出 = 整数增益or产出 + (建筑等级 - 1) * 升级_整数增益or产出;
        }

        int 实际产出 = 基础产出;
        switch (结算类型)
        {
            case 产出类型.情绪价值:
                // Recomputes the cap before clamping, so the new total never exceeds the current
                // 情绪价值上限.
                GamePlay.Instance.资源.情绪价值 += 实际产出;
                家园.计算情绪价值上限();
                if (GamePlay.Instance.资源.情绪价值 > GamePlay.Instance.资源.情绪价值上限)
                {
                    GamePlay.Instance.资源.情绪价值 = GamePlay.Instance.资源.情绪价值上限;
                }
                break;
            case 产出类型.金币:
                GamePlay.Instance.增加金币(实际产出);
                break;
            case 产出类型.钻石:
                GamePlay.Instance.增加钻石(实际产出);
                break;
            case 产出类型.废料:
                GamePlay.Instance.资源.废料 += 实际产出;
                break;
            case 产出类型.灵魂石:
                GamePlay.Instance.资源.灵魂石 += 实际产出;
                break;
            case 产出类型.水:
                GamePlay.Instance.资源.水 += 实际产出;
                break;
            case 产出类型.树枝:
                GamePlay.Instance.资源.树枝 += 实际产出;
                break;
            case 产出类型.松木:
                GamePlay.Instance.资源.松木 += 实际产出;
                break;
            case 产出类型.橡木:
                GamePlay.Instance.资源.橡木 += 实际产出;
                break;
            case 产出类型.胡桃:
                GamePlay.Instance.资源.胡桃 += 实际产出;
                break;
            case 产出类型.银木:
                GamePlay.Instance.资源.银木 += 实际产出;
                break;
            case 产出类型.简历:
                GamePlay.Instance.资源.简历 += 实际产出;
                break;
            case 产出类型.遗迹钥匙:
                GamePlay.Instance.资源.遗迹钥匙 += 实际产出;
                break;
        }

        // Refreshes both the resource store and GamePlay so displays show the new totals.
        if (GamePlay.Instance != null)
        {
            if (GamePlay.Instance.资源 != null)
            {
                GamePlay.Instance.资源.刷新资源();
            }
            GamePlay.Instance.刷新资源();
        }

        // Visual feedback only plays while the home panel's anchored x is above -10; at other
        // positions resources are still paid, just without the number or the bounce.
        if (家园.GetComponent<RectTransform>().anchoredPosition.x > -10f)
        {
            显示收获飞字(实际产出, 结算类型);
            GamePlay.Instance.Q弹UI(transform);
        }
    }

    private void 显示收获飞字(int 数值, 产出类型 类型)
    {
        // Skips amounts of zero or less, and skips when there is no screen layer to draw on.
        if (数值 <= 0)
        {
            return;
        }
        if (层级.Instance == null || 层级.Instance.屏幕UI == null)
        {
            return;
        }
        RectTransform 屏幕 = 层级.Instance.屏幕UI.GetComponent<RectTransform>();
        if (屏幕 == null)
        {
            return;
        }

        GameObject 飞字 = new GameObject("家园收获飞字", typeof(RectTransform));
        RectTransform 飞字Rect = 飞字.GetComponent<RectTransform>();
        飞字Rect.SetParent(屏幕, false);
        飞字Rect.anchorMin = new Vector2(0.5f, 0.5f);
        飞字Rect.anchorMax = new Vector2(0.5f, 0.5f);
        飞字Rect.pivot = new Vector2(0.5f, 0.5f);

        TextMeshProUGUI 文本 = 飞字.AddComponent<TextMeshProUGUI>();
        文本.text = "+" + GamePlay.Instance.获取符号法显示文本(数值);
        文本.alignment = TextAlignmentOptions.Center;
        文本.fontSize = 34f;
        文本.raycastTarget = false;
        文本.color = 获取产出颜色(类型);

        Camera 相机 = null;
        Canvas 画布 = 屏幕.GetComponentInParent<Canvas>();
        if (画布 != null)
        {
            相机 = 画布.worldCamera;
        }
        // Projects the building onto the screen and then into the layer's local space, 10 units
        // higher; if the conversion fails, the text stays at the layer's center.
        Vector2 屏幕点 = RectTransformUtility.WorldToScreenPoint(相机, transform.position);
        Vector2 本地点;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(屏幕, 屏幕点, 相机, out 本地点))
        {
            飞字Rect.anchoredPosition = 本地点 + new Vector2(0f, 10f);
        }

        float 上升距离 = 90f;
        float 时长 = 0.8f;
        // Rises 90 units over 0.8 s while the color fades to transparent over the same time. Only
        // the movement's completion destroys the object.
        Tween 移动 = 飞字Rect.DOAnchorPos(飞字Rect.anchoredPosition + new Vector2(0f, 上升距离), 时长).SetEase(Ease.OutQuad);
        Color 起始色 = 文本.color;
        Color 透明色 = new Color(起始色.r, 起始色.g, 起始色.b, 0f);
        DOTween.To(() => 文本.color, c => 文本.color = c, 透明色, 时长).SetEase(Ease.InQuad);
        移动.onComplete += () => Destroy(飞字);
    }

    private Color 获取产出颜色(产出类型 类型)
    {
        // Types without a case, namely 无, 简历 and 遗迹钥匙, get white.
        switch (类型)
        {
            case 产出类型.情绪价值:
                return new Color(1f, 0.6f, 0.9f);
            case 产出类型.金币:
                return new Color(1f, 0.85f, 0f);
            case 产出类型.钻石:
                return new Color(0.3f, 0.8f, 1f);
            case 产出类型.废料:
                return new Color(0.7f, 0.7f, 0.7f);
            case 产出类型.灵魂石:
                return new Color(0.6f, 0.3f, 0.9f);
            case 产出类型.水:
                return new Color(0.3f, 0.9f, 0.9f);
            case 产出类型.树枝:
                return new Color(0.6f, 0.4f, 0.2f);
            case 产出类型.松木:
                return new Color(0.8f, 0.6f, 0.3f);
            case 产出类型.橡木:
                return new Color(0.7f, 0.5f, 0.25f);
            case 产出类型.胡桃:
                return new Color(0.5f, 0.3f, 0.15f);
            case 产出类型.银木:
                return new Color(0.85f, 0.85f, 0.9f);
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// 产出类型。
    /// </summary>
    public enum 产出类型
    {
        /// <summary>
        /// 无 matches no case in 收入结算, so a building with this output pays nothing.
        /// </summary>
        无 = 0,
        情绪价值 = 1,
        金币 = 2,
        钻石 = 3,
        废料 = 4,
        灵魂石 = 5,
        水 = 6,
        树枝 = 7,
        松木 = 8,
        橡木 = 9,
        胡桃 = 10,
        银木 = 11,
        简历 = 12,
        遗迹钥匙 = 13
    }

    /// <summary>
    /// 升级材料类型。
    /// </summary>
    public enum 升级材料类型
    {
        树枝 = 0,
        松木 = 1,
        橡木 = 2,
        胡桃 = 3,
        银木 = 4
    }

    /// <summary>
    /// 增益属性类型。
    /// </summary>
    public enum 增益属性
    {
        无 = 0,
        宠物数量 = 1,
        魔法回复 = 2,
        生命回复 = 3,
        黑暗掌握 = 4,
        宠物掌握 = 5,
        物理攻击 = 6,
        魔法攻击 = 7,
        防御 = 8,
        移动速度 = 9,
        暴击概率 = 10,
        暴击伤害 = 11,
        闪避率 = 12,
        火焰掌握 = 13,
        冰霜掌握 = 14,
        神圣掌握 = 15,
        雷电掌握 = 16,
        毒掌握 = 17,
        吸血 = 18,
        反弹伤害 = 19,
        hp = 20,
        mp = 21,
        冷却缩减 = 22,
        情绪价值上限 = 23
    }

    /// <summary>
    /// 建筑状态。
    /// </summary>
    public enum 建筑状态
    {
        /// <summary>
        /// 开垦_点击 moves a slot from 0 to 1; click_点击 and the three display methods are chosen by
        /// these values.
        /// </summary>
        未开垦 = 0,
        未修建 = 1,
        已修建 = 2
    }

    /// <summary>
    /// 建筑类型分类。
    /// - 增益：主展示增益数值
    /// - 产出：按间隔持续产出
    /// - 其他：自定义结果
    /// </summary>
    public enum 建筑类型
    {
        增益 = 0,
        /// <summary>
        /// Only this type is timed by Update, so any building meant to pay periodically, including
        /// the expedition tent, must use it.
        /// </summary>
        产出 = 1,
        其他 = 2
    }
}

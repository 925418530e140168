/*
 * Answers drop questions for the codex: which resources and equipment each scene can drop, and in
 * which scenes a given resource or equipment piece drops. Forward lookups ask 地图's per-scene
 * provider for the base pools, add suit drops from the config's 套装管理, then deduplicate. Reverse
 * lookups walk 场景顺序 and test every pool, or use 装备掉落索引 to compute the same answers once. Equipment
 * is matched by reference, then by normalized name-plus-type keys, then by normalized object name.
 * Display helpers turn scene lists and suit bosses into localized text through I2
 * LocalizationManager, falling back to raw keys or fixed separators when translations are missing.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

/// <summary>
/// 副本掉落信息服务。
/// 统一负责：
/// 1. 读取某个副本可掉落的资源
/// 2. 读取某个副本可掉落的装备
/// 3. 反查某个资源/装备分别来自哪些副本
/// 这样图鉴页面就不用再自己写一遍 scene → pool 的关系。
/// </summary>
public static class 掉落信息服务
{
    /// <summary>
    /// Fixed scan order for every reverse lookup and for the index; results come out in this order,
    /// and a scene missing from this array is never reported as a drop source.
    /// </summary>
    private static readonly 战斗画面.场景[] 场景顺序 = new 战斗画面.场景[]
    {
        战斗画面.场景.精灵之森, 战斗画面.场景.旧镇, 战斗画面.场景.女妖花园, 战斗画面.场景.黄昏庭院,
        战斗画面.场景.血族古堡, 战斗画面.场景.北涯雪山, 战斗画面.场景.荒蛮草原, 战斗画面.场景.永夜暗泽,
        战斗画面.场景.闹鬼农场, 战斗画面.场景.绿洲镇, 战斗画面.场景.孢子祖地, 战斗画面.场景.天神塔遗迹,
        战斗画面.场景.远古竞技场, 战斗画面.场景.创世塔, 战斗画面.场景.规则神殿, 战斗画面.场景.古神墓地,
        战斗画面.场景.镜世界, 战斗画面.场景.南天门, 战斗画面.场景.花果山, 战斗画面.场景.彩虹桥,
        战斗画面.场景.阿斯加德
    };

    /// <summary>
    /// Maps each suit to a boss localization key, and the key itself is shown when no translation
    /// exists. Suits absent here, and 无套装, give no boss name.
    /// </summary>
    private static readonly Dictionary<EquipBase.装备套装, string> 套装BOSS映射 = new Dictionary<EquipBase.装备套装, string>
    {
        { EquipBase.装备套装.龙王, "传奇BOSS_大肌霸龙" },
        { EquipBase.装备套装.小丑, "传奇BOSS_悲伤小丑" },
        { EquipBase.装备套装.酒仙, "传奇BOSS_毒蛛王" },
        { EquipBase.装备套装.符卡, "传奇BOSS_医生" },
        { EquipBase.装备套装.剑圣, "传奇BOSS_深红女爵" },
        { EquipBase.装备套装.愚者, "传奇BOSS_虚空之主" },
        { EquipBase.装备套装.恶魔, "传奇BOSS_巫女" },
        { EquipBase.装备套装.月亮, "传奇BOSS_恐怖小鹿" },
        { EquipBase.装备套装.法老, "古神BOSS_奈亚拉托提普" },
        { EquipBase.装备套装.欺诈者, "古神BOSS_犹格索托斯" },
        { EquipBase.装备套装.黑山羊, "古神BOSS_莎布尼古拉丝" }
    };

    public static List<资源UI.资源类型> 获取场景资源掉落列表(战斗画面.场景 场景, 装备掉率配置 配置 = null)
    {
        // The config comes through the fallback chain in 获取配置; the result is a fresh list with
        // duplicates removed in first-seen order.
        配置 = 获取配置(配置);
        return 复制并去重资源列表(获取场景资源池(配置, 场景));
    }

    public static List<EquipBase> 获取场景装备掉落列表(战斗画面.场景 场景, 装备掉率配置 配置 = null)
    {
        // The full pool includes suit drops and whatever 补齐副本剑与法杖 adds; entries are reduced to
        // EquipBase components and deduplicated by primary match key.
        配置 = 获取配置(配置);
        return 提取并去重装备列表(获取完整场景装备池(配置, 场景));
    }

    public static List<GameObject> 获取场景装备掉落预制体列表(战斗画面.场景 场景, 装备掉率配置 配置 = null)
    {
        List<GameObject> 结果 = new List<GameObject>();
        List<EquipBase> 装备列表 = 获取场景装备掉落列表(场景, 配置);
        foreach (EquipBase 装备 in 装备列表)
        {
            // Takes each EquipBase from the already deduplicated list, so prefabs sharing a
            // primary key collapse to the first one.
            结果.Add(装备.gameObject);
        }
        return 结果;
    }

    public static List<战斗画面.场景> 获取资源掉落场景(资源UI.资源类型 类型, 装备掉率配置 配置 = null)
    {
        配置 = 获取配置(配置);
        List<战斗画面.场景> 结果 = new List<战斗画面.场景>();
        // With no config found anywhere the result is empty, even though the resource pool itself
        // comes from the 地图 provider.
        if (配置 == null)
        {
            return 结果;
        }

        for (int i = 0; i < 场景顺序.Length; i++)
        {
            战斗画面.场景 当前场景 = 场景顺序[i];
            List<资源UI.资源类型> 资源池 = 获取场景资源池(配置, 当前场景);
            if (资源池 == null)
            {
                continue;
            }

            for (int j = 0; j < 资源池.Count; j++)
            {
                // break stops after the first hit so each scene is added at most once.
                if (资源池[j] == 类型)
                {
                    结果.Add(当前场景);
                    break;
                }
            }
        }
        return 结果;
    }

    public static List<战斗画面.场景> 获取装备掉落场景(EquipBase 装备, 装备掉率配置 配置 = null)
    {
        List<战斗画面.场景> 结果 = new List<战斗画面.场景>();
        if (装备 == null)
        {
            return 结果;
        }

        // Unlike the resource lookup there is no early exit on a null config; base pools are still
        // scanned and only the suit drops are skipped.
        配置 = 获取配置(配置);
        for (int i = 0; i < 场景顺序.Length; i++)
        {
            战斗画面.场景 当前场景 = 场景顺序[i];
            // Rebuilds the full pool for every scene on each call; for many lookups 构建装备掉落索引 does
            // the scan once.
            List<GameObject> 装备池 = 获取完整场景装备池(配置, 当前场景);
            if (装备池 == null)
            {
                continue;
            }

            for (int j = 0; j < 装备池.Count; j++)
            {
                if (是同一装备(装备池[j], 装备))
                {
                    结果.Add(当前场景);
                    break;
                }
            }
        }
        return 结果;
    }

    public static 装备掉落索引 构建装备掉落索引(装备掉率配置 配置 = null)
    {
        // Every scene pool is built once in the constructor; afterwards the index answers each
        // equipment query from its own tables.
        return new 装备掉落索引(获取配置(配置));
    }

    public static bool Try根据材料定位资源类型(材料base 材料, out 资源UI.资源类型 类型, 资源UI 资源组件 = null)
    {
        // The out value has to be assigned on every path; it only carries meaning when true is
        // returned.
        类型 = 资源UI.资源类型.主教_圣水;
        if (材料 == null)
        {
            return false;
        }

        资源UI 资源系统 = 获取资源系统(资源组件);
        if (资源系统 == null)
        {
            return false;
        }

        // Linear search over every enum value, returning the first type whose 材料base equals the
        // given one by ==; if several types map to the same material, the earliest in GetValues
        // order wins.
        System.Array 枚举列表 = System.Enum.GetValues(typeof(资源UI.资源类型));
        for (int i = 0; i < 枚举列表.Length; i++)
        {
            资源UI.资源类型 当前类型 = (资源UI.资源类型)枚举列表.GetValue(i);
            材料base 当前材料 = 资源系统.获取材料base(当前类型);
            if (当前材料 == 材料)
            {
                类型 = 当前类型;
                return true;
            }
        }
        return false;
    }

    public static string 获取场景显示名(战斗画面.场景 场景)
    {
        string key = 场景.ToString();
        // A null language becomes empty so the IndexOf checks below cannot throw.
        string 当前语言 = LocalizationManager.CurrentLanguage ?? string.Empty;
        bool 是中文 = 当前语言.IndexOf("Chinese", System.StringComparison.OrdinalIgnoreCase) >= 0
            || 当前语言.IndexOf("中文", System.StringComparison.OrdinalIgnoreCase) >= 0;

        foreach (string 候选key in 获取场景本地化候选key(key))
        {
            string 本地化 = LocalizationManager.GetTranslation(候选key, true, 0, true);
            // Normally a translation equal to its key means the entry is missing; in a Chinese
            // language it is accepted, because the enum names are themselves Chinese and can be
            // shown as they are.
            if (!string.IsNullOrEmpty(本地化) && (本地化 != 候选key || 是中文))
            {
                return 本地化;
            }
        }

        // Empty when no candidate yields text; 生成场景列表文本 then leaves that scene out.
        return string.Empty;
    }

    private static IEnumerable<string> 获取场景本地化候选key(string enum名)
    {
        // Candidates are tried in order: prefixed map key, bare enum name, then one extra alias
        // for 规则神殿.
        yield return "地图_" + enum名;
        yield return enum名;
        if (enum名 == "规则神殿")
        {
            yield return "法则神殿";
        }
    }

    /// <summary>
    /// 生成场景列表文本（如 "精灵之森, 旧镇, 女妖花园"），用于图鉴 Tips。
    /// 分隔符未指定时走本地化 key「图鉴_分隔符_场景列表」，仍无译文则回退「, 」。
    /// </summary>
    public static string 生成场景列表文本(IList<战斗画面.场景> 场景列表, string 分隔符 = null)
    {
        if (场景列表 == null || 场景列表.Count == 0)
        {
            return string.Empty;
        }

        // Precedence is the explicit argument, then the localized separator, then ", ".
        string 用分隔符 = 获取图鉴文本("图鉴_分隔符_场景列表");
        if (!string.IsNullOrEmpty(分隔符))
        {
            用分隔符 = 分隔符;
        }
        if (string.IsNullOrEmpty(用分隔符))
        {
            用分隔符 = ", ";
        }

        List<string> 显示名列表 = new List<string>(场景列表.Count);
        // Keeps first-occurrence order: [旧镇, 精灵之森, 旧镇] yields "旧镇, 精灵之森" with the default
        // separator, given both names resolve.
        HashSet<战斗画面.场景> 已处理 = new HashSet<战斗画面.场景>();
        for (int i = 0; i < 场景列表.Count; i++)
        {
            战斗画面.场景 场景 = 场景列表[i];
            // Scenes flagged by 外域管理.是诸神黄昏场景 never appear in the text even when they are in the
            // list.
            if (外域管理.是诸神黄昏场景(场景))
            {
                continue;
            }
            if (已处理.Contains(场景))
            {
                continue;
            }
            已处理.Add(场景);
            string 显示名 = 获取场景显示名(场景);
            if (!string.IsNullOrEmpty(显示名))
            {
                显示名列表.Add(显示名);
            }
        }

        if (显示名列表.Count == 0)
        {
            return string.Empty;
        }
        return string.Join(用分隔符, 显示名列表);
    }

    /// <summary>
    /// 产出副本展示行：用 <see cref="掉落信息服务.生成场景列表文本"/> 的结果填入本地化词条「图鉴_产出副本」的 {0}。
    /// 没有任何可显示的场景，或词条缺失/不含 {0} 时返回空串。
    /// </summary>
    /// <param name="场景列表">副本场景枚举列表（通常由 获取装备掉落场景 反查得到）</param>
    /// <param name="彩色场景名">传 true 时用 &lt;color=#FFD700&gt;…&lt;/color&gt; 包裹副本名</param>
    public static string 生成产出副本显示文本(IList<战斗画面.场景> 场景列表, bool 彩色场景名 = false)
    {
        string 场景文本 = 生成场景列表文本(场景列表, null);
        if (string.IsNullOrEmpty(场景文本))
        {
            return string.Empty;
        }
        if (彩色场景名)
        {
            // The color tag wraps the whole joined list once, separators included, not each name.
            场景文本 = "<color=#FFD700>" + 场景文本 + "</color>";
        }
        string 前缀 = 获取图鉴文本("图鉴_产出副本");
        // Requiring {0} guarantees string.Format has a slot for the scene text; a missing entry,
        // or one without the placeholder, hides the whole line.
        if (string.IsNullOrEmpty(前缀) || !前缀.Contains("{0}"))
        {
            return string.Empty;
        }
        return string.Format(前缀, 场景文本);
    }

    public static string 获取装备掉落出处文本(EquipBase 装备, string 分隔符 = null, 装备掉率配置 配置 = null)
    {
        if (装备 == null)
        {
            return string.Empty;
        }

        // Scans every scene on each call; pages showing many items can pass an index result to
        // 生成装备掉落出处文本 instead.
        List<战斗画面.场景> 场景列表 = 获取装备掉落场景(装备, 配置);
        return 生成装备掉落出处文本(装备, 场景列表, 分隔符);
    }

    /// <summary>
    /// 生成装备掉落出处文本，可直接传入预计算的副本场景列表，避免图鉴页面重复扫描。
    /// </summary>
    public static string 生成装备掉落出处文本(EquipBase 装备, IList<战斗画面.场景> 掉落场景列表, string 分隔符 = null)
    {
        if (装备 == null)
        {
            return string.Empty;
        }

        string 场景结果 = 生成场景列表文本(掉落场景列表, 分隔符);
        // The boss name depends only on the suit, so an item with no scene drops can still show
        // its boss.
        string boss = 获取BOSS掉落名称(装备);

        if (!string.IsNullOrEmpty(boss))
        {
            if (!string.IsNullOrEmpty(场景结果))
            {
                // The boss is joined with the caller's separator or a literal ", "; the localized
                // separator used inside 生成场景列表文本 does not apply here. Scenes "旧镇" with boss text B
                // and no separator give "旧镇, B".
                return 场景结果 + (string.IsNullOrEmpty(分隔符) ? ", " : 分隔符) + boss;
            }
            return boss;
        }

        return 场景结果;
    }

    public static string 获取BOSS掉落名称(EquipBase 装备)
    {
        if (装备 == null || 装备.套装 == EquipBase.装备套装.无套装)
        {
            return null;
        }
        // Delegates to the nullable-suit overload, which also handles suits absent from 套装BOSS映射.
        return 获取BOSS掉落名称(装备.套装);
    }

    public static string 获取BOSS掉落名称(System.Nullable<EquipBase.装备套装> 套装)
    {
        if (!套装.HasValue || 套装.Value == EquipBase.装备套装.无套装)
        {
            return null;
        }

        string bossKey;
        if (!套装BOSS映射.TryGetValue(套装.Value, out bossKey))
        {
            return null;
        }

        string 本地化 = LocalizationManager.GetTranslation(bossKey, true, 0, true);
        // Falls back to the raw key rather than empty, so a mapped suit always produces some boss
        // text.
        if (!string.IsNullOrEmpty(本地化) && 本地化 != bossKey)
        {
            return 本地化;
        }

        return bossKey;
    }

    private static string 获取图鉴文本(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }
        // Unlike the boss lookup, a missing translation yields empty here, letting callers apply
        // their own fallback.
        string 本地化 = LocalizationManager.GetTranslation(key, true);
        if (!string.IsNullOrEmpty(本地化) && 本地化 != key)
        {
            return 本地化;
        }
        return string.Empty;
    }
    private static 装备掉率配置 获取配置(装备掉率配置 配置)
    {
        // Fallback order: explicit argument, GamePlay's config, the codex UI's config, then any
        // instance found in the loaded scenes; the result can still be null.
        if (配置 != null)
        {
            return 配置;
        }
        if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
        {
            return GamePlay.Instance.掉率配置;
        }
        if (图鉴UI.instance != null && 图鉴UI.instance.掉率管理 != null)
        {
            return 图鉴UI.instance.掉率管理;
        }
        return Object.FindObjectOfType<装备掉率配置>();
    }

    private static 资源UI 获取资源系统(资源UI 资源组件)
    {
        // Same fallback pattern as 获取配置; the 层级 branch reads the component from its 资源UI object,
        // and null means no material can be resolved.
        if (资源组件 != null)
        {
            return 资源组件;
        }
        if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
        {
            return GamePlay.Instance.资源;
        }
        if (层级.Instance != null && 层级.Instance.资源UI != null)
        {
            return 层级.Instance.资源UI.GetComponent<资源UI>();
        }
        return null;
    }

    private static List<资源UI.资源类型> 获取场景资源池(装备掉率配置 配置, 战斗画面.场景 场景)
    {
        // 优先尝试通过场景掉落配置提供者（如 地图 的 场景掉落配置表）
        地图 提供者 = 地图.获取场景掉落配置提供者(场景);
        if (提供者 != null)
        {
            List<资源UI.资源类型> 结果 = 提供者.获取场景资源掉落表(场景);
            // A null table from the provider becomes an empty list, so callers never receive null
            // here.
            return 结果 ?? new List<资源UI.资源类型>();
        }

        // A scene without a provider logs a warning and contributes no resources instead of
        // failing the lookup.
        Debug.LogWarning(string.Format("[掉落信息服务] 未找到场景掉落真源配置，场景={0}。请在 地图.场景掉落配置表 中补全。", 场景));
        return new List<资源UI.资源类型>();
    }

    private static List<GameObject> 获取场景装备池(装备掉率配置 配置, 战斗画面.场景 场景)
    {
        // 优先尝试通过场景掉落配置提供者（如 地图 的 场景掉落配置表）
        地图 提供者 = 地图.获取场景掉落配置提供者(场景);
        if (提供者 != null)
        {
            List<GameObject> 结果 = 提供者.获取场景装备掉落表(场景);
            return 结果 ?? new List<GameObject>();
        }

        // As with resources, a missing provider means an empty base pool plus a warning; the
        // caller may still add suit drops.
        Debug.LogWarning(string.Format("[掉落信息服务] 未找到场景掉落真源配置，场景={0}。请在 地图.场景掉落配置表 中补全。", 场景));
        return new List<GameObject>();
    }

    private static List<GameObject> 获取完整场景装备池(装备掉率配置 配置, 战斗画面.场景 场景)
    {
        // The HashSet deduplicates by reference across the base pool and the suit list while the
        // list keeps insertion order.
        List<GameObject> 合并列表 = new List<GameObject>();
        HashSet<GameObject> 去重 = new HashSet<GameObject>();

        List<GameObject> 基础池 = 获取场景装备池(配置, 场景);
        合并装备池(合并列表, 去重, 基础池);

        // Without a provider, suit drops are allowed by default; with one, the provider decides
        // per scene.
        bool 可追加套装掉落 = true;
        地图 场景提供者 = 地图.获取场景掉落配置提供者(场景);
        if (场景提供者 != null)
        {
            可追加套装掉落 = 场景提供者.场景是否包含套装掉落(场景);
        }

        if (可追加套装掉落 && 配置 != null && 配置.套装管理 != null)
        {
            // Suit drops are keyed by numeric map ID, so a scene that 获取套装地图ID sends to 0 requests
            // ID 0.
            int 地图ID = 获取套装地图ID(场景);
            List<GameObject> 套装列表 = 配置.套装管理.获取副本套装掉落(地图ID);
            合并装备池(合并列表, 去重, 套装列表);
        }

        if (场景提供者 != null)
        {
            // Runs last on the merged list itself; anything it adds does not pass through the
            // HashSet above.
            场景提供者.补齐副本剑与法杖(场景, 合并列表);
        }

        return 合并列表;
    }

    /// <summary>
    /// Gives each scene in 场景顺序 the ID that 套装管理 expects; the sequence skips 17, and any other
    /// scene falls to 0.
    /// </summary>
    public static int 获取套装地图ID(战斗画面.场景 场景)
    {
        switch (场景)
        {
            case 战斗画面.场景.精灵之森: return 1;
            case 战斗画面.场景.旧镇: return 2;
            case 战斗画面.场景.女妖花园: return 3;
            case 战斗画面.场景.黄昏庭院: return 4;
            case 战斗画面.场景.血族古堡: return 5;
            case 战斗画面.场景.北涯雪山: return 6;
            case 战斗画面.场景.荒蛮草原: return 7;
            case 战斗画面.场景.永夜暗泽: return 8;
            case 战斗画面.场景.闹鬼农场: return 9;
            case 战斗画面.场景.绿洲镇: return 10;
            case 战斗画面.场景.孢子祖地: return 11;
            case 战斗画面.场景.天神塔遗迹: return 12;
            case 战斗画面.场景.远古竞技场: return 13;
            case 战斗画面.场景.创世塔: return 14;
            case 战斗画面.场景.规则神殿: return 15;
            case 战斗画面.场景.古神墓地: return 16;
            case 战斗画面.场景.镜世界: return 18;
            case 战斗画面.场景.南天门: return 19;
            case 战斗画面.场景.花果山: return 20;
            case 战斗画面.场景.彩虹桥: return 21;
            case 战斗画面.场景.阿斯加德: return 22;
            default: return 0;
        }
    }

    private static List<资源UI.资源类型> 复制并去重资源列表(List<资源UI.资源类型> 源)
    {
        // Keeps first-occurrence order; a null source gives an empty list.
        List<资源UI.资源类型> 结果 = new List<资源UI.资源类型>();
        if (源 == null)
        {
            return 结果;
        }

        HashSet<资源UI.资源类型> 去重 = new HashSet<资源UI.资源类型>();
        for (int i = 0; i < 源.Count; i++)
        {
            资源UI.资源类型 当前 = 源[i];
            if (!去重.Contains(当前))
            {
                去重.Add(当前);
                结果.Add(当前);
            }
        }
        return 结果;
    }

    private static List<EquipBase> 提取并去重装备列表(List<GameObject> 源)
    {
        List<EquipBase> 结果 = new List<EquipBase>();
        if (源 == null)
        {
            return 结果;
        }

        // Deduplicates by primary match key, not by reference, so distinct prefabs with the same
        // name and type keep only the first; items whose key is empty are always kept.
        HashSet<string> 已加入 = new HashSet<string>();
        for (int i = 0; i < 源.Count; i++)
        {
            GameObject 预制体 = 源[i];
            if (预制体 == null)
            {
                continue;
            }
            EquipBase 装备 = 预制体.GetComponent<EquipBase>();
            if (装备 == null)
            {
                continue;
            }

            string 主匹配键 = 获取装备主匹配键(装备);
            if (string.IsNullOrEmpty(主匹配键) || 已加入.Add(主匹配键))
            {
                结果.Add(装备);
            }
        }
        return 结果;
    }

    private static void 合并装备池(List<GameObject> 目标, HashSet<GameObject> 去重, List<GameObject> 来源)
    {
        // Null arguments make this a no-op, and null entries in the source are skipped.
        if (目标 == null || 去重 == null || 来源 == null)
        {
            return;
        }

        for (int i = 0; i < 来源.Count; i++)
        {
            GameObject 当前 = 来源[i];
            if (当前 == null)
            {
                continue;
            }
            if (去重.Add(当前))
            {
                目标.Add(当前);
            }
        }
    }

    private static bool 是同一装备(GameObject 候选预制体, EquipBase 目标装备)
    {
        if (候选预制体 == null || 目标装备 == null)
        {
            return false;
        }

        // Reference check first, then overlap of match-key sets, then equal normalized object
        // names, so "Fire Sword(Clone)" matches a prefab named "FireSword".
        if (候选预制体 == 目标装备.gameObject)
        {
            return true;
        }

        EquipBase 候选 = 候选预制体.GetComponent<EquipBase>();
        if (候选 == null)
        {
            return false;
        }

        HashSet<string> 候选键集合 = 获取装备匹配键集合(候选);
        HashSet<string> 目标键集合 = 获取装备匹配键集合(目标装备);
        foreach (string key in 候选键集合)
        {
            if (目标键集合.Contains(key))
            {
                return true;
            }
        }

        return 标准化对象名(候选预制体.name) == 标准化对象名(目标装备.gameObject.name);
    }

    private static string 获取装备主匹配键(EquipBase 装备)
    {
        if (装备 == null)
        {
            return string.Empty;
        }

        if (!string.IsNullOrEmpty(装备.装备名字))
        {
            // Here the display name is only trimmed, while match keys use the fully normalized
            // name: 装备名字 "Fire Sword" gives "Fire Sword#" plus the type here, but "firesword#"
            // plus the type as a match key.
            return 装备.装备名字.Trim() + "#" + 装备.类型.ToString();
        }

        // Without a display name the normalized object name is used; an empty result means the
        // item is never deduplicated.
        string objectName = 标准化对象名(装备.gameObject != null ? 装备.gameObject.name : string.Empty);
        if (string.IsNullOrEmpty(objectName))
        {
            return string.Empty;
        }
        return objectName + "#" + 装备.类型.ToString();
    }

    private static HashSet<string> 获取装备匹配键集合(EquipBase 装备)
    {
        HashSet<string> 结果 = new HashSet<string>();
        if (装备 == null)
        {
            return 结果;
        }

        // Up to three keys come from the display name and three from the object name, each
        // suffixed with the type.
        添加装备匹配键(结果, 装备.装备名字, 装备.类型);
        if (装备.gameObject != null)
        {
            添加装备匹配键(结果, 装备.gameObject.name, 装备.类型);
        }
        return 结果;
    }

    private static void 添加装备匹配键(HashSet<string> 结果, string 名称, EquipBase.装备类型 类型)
    {
        if (结果 == null || string.IsNullOrEmpty(名称))
        {
            return;
        }

        string 标准名 = 标准化对象名(名称);
        if (string.IsNullOrEmpty(标准名))
        {
            return;
        }

        // Example: name "Sword_Fire-2" with a type named Sword normalizes to "swordfire-2", giving
        // "swordfire-2#Sword", then "swordfire#Sword" and "fire-2#Sword" below.
        结果.Add(标准名 + "#" + 类型.ToString());

        // 兼容带「-」后缀或以类型名开头的命名差异。
        int repeatIndex = 标准名.IndexOf('-');
        // Cuts at the first dash only when that dash is neither the first nor the last character.
        if (repeatIndex > 0 && repeatIndex < 标准名.Length - 1)
        {
            结果.Add(标准名.Substring(0, repeatIndex) + "#" + 类型.ToString());
        }

        string 类型标准名 = 标准化对象名(类型.ToString());
        // The prefix check uses the normalized type name, but every key still ends with the
        // unnormalized type.ToString().
        if (!string.IsNullOrEmpty(类型标准名) && 标准名.StartsWith(类型标准名))
        {
            string 尾部 = 标准名.Substring(类型标准名.Length);
            if (!string.IsNullOrEmpty(尾部))
            {
                结果.Add(尾部 + "#" + 类型.ToString());
            }
        }
    }

    private static string 标准化对象名(string 名称)
    {
        if (string.IsNullOrEmpty(名称))
        {
            return string.Empty;
        }
        // Example: " Fire Sword_01(Clone) " becomes "firesword01"; the "(Clone)" search ignores
        // case and drops everything after it as well.
        string 结果 = 名称.Trim().Replace(" ", string.Empty).Replace("_", string.Empty);
        int cloneIndex = 结果.IndexOf("(Clone)", System.StringComparison.OrdinalIgnoreCase);
        if (cloneIndex >= 0)
        {
            结果 = 结果.Substring(0, cloneIndex);
        }
        return 结果.ToLowerInvariant();
    }

    public sealed class 装备掉落索引
    {
        /// <summary>
        /// Three lookup tables, one for each test in 是同一装备: match keys, normalized object names and
        /// prefab references.
        /// </summary>
        private readonly Dictionary<string, HashSet<战斗画面.场景>> 匹配键索引 = new Dictionary<string, HashSet<战斗画面.场景>>(System.StringComparer.Ordinal);
        private readonly Dictionary<string, HashSet<战斗画面.场景>> 对象名索引 = new Dictionary<string, HashSet<战斗画面.场景>>(System.StringComparer.Ordinal);
        private readonly Dictionary<GameObject, HashSet<战斗画面.场景>> 对象索引 = new Dictionary<GameObject, HashSet<战斗画面.场景>>();

        internal 装备掉落索引(装备掉率配置 配置)
        {
            // Key sets are cached per prefab so a prefab pooled in several scenes is keyed once.
            Dictionary<GameObject, HashSet<string>> 装备匹配键缓存 = new Dictionary<GameObject, HashSet<string>>();
            for (int i = 0; i < 场景顺序.Length; i++)
            {
                战斗画面.场景 当前场景 = 场景顺序[i];
                List<GameObject> 装备池 = 获取完整场景装备池(配置, 当前场景);
                for (int j = 0; j < 装备池.Count; j++)
                {
                    GameObject 预制体 = 装备池[j];
                    if (预制体 == null)
                    {
                        continue;
                    }

                    HashSet<string> 匹配键集合;
                    if (!装备匹配键缓存.TryGetValue(预制体, out 匹配键集合))
                    {
                        EquipBase 装备 = 预制体.GetComponent<EquipBase>();
                        匹配键集合 = 装备 != null ? 获取装备匹配键集合(装备) : new HashSet<string>();
                        装备匹配键缓存.Add(预制体, 匹配键集合);
                    }

                    // Every non-null prefab is recorded by reference, even one without EquipBase.
                    登记(对象索引, 预制体, 当前场景);
                    EquipBase 当前装备 = 预制体.GetComponent<EquipBase>();
                    if (当前装备 == null)
                    {
                        continue;
                    }
                    // 对象名索引与匹配键索引只收「装备」预制体。
                    登记(对象名索引, 标准化对象名(预制体.name), 当前场景);

                    foreach (string matchKey in 匹配键集合)
                    {
                        登记(匹配键索引, matchKey, 当前场景);
                    }
                }
            }
        }

        public List<战斗画面.场景> 获取装备掉落场景(EquipBase 装备)
        {
            List<战斗画面.场景> 结果 = new List<战斗画面.场景>();
            if (装备 == null)
            {
                return 结果;
            }

            HashSet<战斗画面.场景> 命中场景 = new HashSet<战斗画面.场景>();

            HashSet<战斗画面.场景> 对象场景;
            // Hits from all three tables are unioned, then emitted in 场景顺序 order, matching the
            // ordering of the scanning lookup.
            if (对象索引.TryGetValue(装备.gameObject, out 对象场景))
            {
                命中场景.UnionWith(对象场景);
            }

            HashSet<string> 匹配键集合 = 获取装备匹配键集合(装备);
            foreach (string matchKey in 匹配键集合)
            {
                HashSet<战斗画面.场景> 键场景;
                if (匹配键索引.TryGetValue(matchKey, out 键场景))
                {
                    命中场景.UnionWith(键场景);
                }
            }

            HashSet<战斗画面.场景> 名称场景;
            if (对象名索引.TryGetValue(标准化对象名(装备.gameObject.name), out 名称场景))
            {
                命中场景.UnionWith(名称场景);
            }

            for (int i = 0; i < 场景顺序.Length; i++)
            {
                if (命中场景.Contains(场景顺序[i]))
                {
                    结果.Add(场景顺序[i]);
                }
            }
            return 结果;
        }

        private static void 登记<T>(Dictionary<T, HashSet<战斗画面.场景>> 索引, T 键, 战斗画面.场景 场景)
        {
            HashSet<战斗画面.场景> 场景集合;
            // The set is created on first use of a key; registering the same scene twice has no
            // further effect.
            if (!索引.TryGetValue(键, out 场景集合))
            {
                场景集合 = new HashSet<战斗画面.场景>();
                索引.Add(键, 场景集合);
            }
            场景集合.Add(场景);
        }
    }
}

/*
 * Stores affix prefab lists per scene and globally, one list per category, and answers draw,
 * encyclopedia and membership queries over them. Draw methods merge one scene's lists with the
 * matching global lists through 追加去重. That helper keeps only valid prefabs, meaning a prefab with
 * a 词条base component, a non-blank name, and a name not in 非法词条键. It also keeps only the first
 * occurrence of each object. Encyclopedia methods merge one category across every scene plus the
 * global list, then remove disabled affixes. A merged list of all prefabs and a lowercase name
 * index are built lazily and held until 清空词条查询缓存 runs, so list edits made after the first lookup
 * stay invisible until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 词条池配置 - 定义游戏中所有可用的词条。
/// 采用分类词池：场景词条池内部区分 剑/斧/长柄/法杖/弓/通用/饰品/副手/负面，抽取时按需过滤；
/// 全局词条池作为跨场景的通用补充。
/// </summary>
[CreateAssetMenu(fileName = "词条池配置", menuName = "游戏配置/词条池配置")]
public class 词条池配置 : ScriptableObject
{
    /// <summary>词条分类枚举（供图鉴与填充器按分类取图）。</summary>
    public enum 词条分类
    {
        /// <summary>
        /// Used only as a result. 获取词条分类 returns it when nothing matches, 获取场景分类列表 maps it to null,
        /// and 获取图鉴词条列表 maps it to an empty list.
        /// </summary>
        未知,
        武器通用,
        武器剑,
        武器斧,
        武器长柄,
        武器法杖,
        武器弓,
        饰品,
        副手,
        负面
    }

    /// <summary>场景词条池 - 每个场景可以有自己专属的词条池</summary>
    [Serializable]
    public class 场景词条池
    {
        /// <summary>
        /// This is the key 获取场景词条池 matches on; if two pools share a scene, only the earlier one is
        /// ever found.
        /// </summary>
        public 战斗画面.场景 场景;

        /// <summary>武器专属词条池（抽取时按当前武器类型 + 通用词条池一起使用）</summary>
        public List<GameObject> 剑词条列表 = new List<GameObject>();

        public List<GameObject> 斧词条列表 = new List<GameObject>();

        public List<GameObject> 长柄词条列表 = new List<GameObject>();

        public List<GameObject> 法杖词条列表 = new List<GameObject>();

        public List<GameObject> 弓词条列表 = new List<GameObject>();

        /// <summary>无关武器类型的通用武器词条（本场景专属）</summary>
        public List<GameObject> 通用武器词条列表 = new List<GameObject>();

        /// <summary>饰品词条（本场景专属）</summary>
        public List<GameObject> 饰品词条列表 = new List<GameObject>();

        /// <summary>副手词条（本场景专属）</summary>
        public List<GameObject> 副手词条列表 = new List<GameObject>();

        /// <summary>负面词条（本场景专属）</summary>
        public List<GameObject> 负面词条列表 = new List<GameObject>();

    }

    /// <summary>全局词条池 - 跨场景通用的武器专属词条（按武器类型）</summary>
    public List<GameObject> 全局武器通用词条列表 = new List<GameObject>();

    public List<GameObject> 全局剑词条列表 = new List<GameObject>();

    public List<GameObject> 全局斧词条列表 = new List<GameObject>();

    public List<GameObject> 全局长柄词条列表 = new List<GameObject>();

    public List<GameObject> 全局法杖词条列表 = new List<GameObject>();

    public List<GameObject> 全局弓词条列表 = new List<GameObject>();

    public List<GameObject> 全局饰品词条列表 = new List<GameObject>();

    public List<GameObject> 全局副手词条列表 = new List<GameObject>();

    public List<GameObject> 全局负面词条列表 = new List<GameObject>();

    /// <summary>各场景的词条池。</summary>
    public List<场景词条池> 场景词条池列表 = new List<场景词条池>();

    /// <summary>获取指定场景的词条池</summary>
    public 场景词条池 获取场景词条池(战斗画面.场景 场景)
    {
        // Linear scan in list order; the first pool whose scene is equal is returned, and null is
        // returned when none matches.
        foreach (场景词条池 池 in 场景词条池列表)
        {
            if (池.场景 == 场景)
            {
                return 池;
            }
        }
        return null;
    }

    /// <summary>取场景内指定分类的原始列表引用（写操作请用，会自动创建空列表）；场景池为 null 返回 null。</summary>
    public List<GameObject> 获取场景分类列表(场景词条池 场景池, 词条分类 分类)
    {
        // A null pool yields null, so callers chaining from 获取场景词条池 with an unknown scene get null
        // here too.
        if (场景池 == null)
        {
            return null;
        }
        // Each branch creates and stores a missing list before returning it, so anything the
        // caller adds to the returned reference persists in the pool.
        switch (分类)
        {
            case 词条分类.武器通用:
                return 场景池.通用武器词条列表 ?? (场景池.通用武器词条列表 = new List<GameObject>());
            case 词条分类.武器剑:
                return 场景池.剑词条列表 ?? (场景池.剑词条列表 = new List<GameObject>());
            case 词条分类.武器斧:
                return 场景池.斧词条列表 ?? (场景池.斧词条列表 = new List<GameObject>());
            case 词条分类.武器长柄:
                return 场景池.长柄词条列表 ?? (场景池.长柄词条列表 = new List<GameObject>());
            case 词条分类.武器法杖:
                return 场景池.法杖词条列表 ?? (场景池.法杖词条列表 = new List<GameObject>());
            case 词条分类.武器弓:
                return 场景池.弓词条列表 ?? (场景池.弓词条列表 = new List<GameObject>());
            case 词条分类.饰品:
                return 场景池.饰品词条列表 ?? (场景池.饰品词条列表 = new List<GameObject>());
            case 词条分类.副手:
                return 场景池.副手词条列表 ?? (场景池.副手词条列表 = new List<GameObject>());
            case 词条分类.负面:
                return 场景池.负面词条列表 ?? (场景池.负面词条列表 = new List<GameObject>());
        }
        // Reached for 未知 and any value without a case.
        return null;
    }

    /// <summary>检查任一场景是否已引用指定词条名（用于跨场景去重，避免同名词条混用）。</summary>
    public bool 任意场景包含词条名(string 词条名称)
    {
        if (string.IsNullOrWhiteSpace(词条名称) || 场景词条池列表 == null)
        {
            return false;
        }
        // The name is trimmed, and 获取词条匹配键 trims the stored names, so surrounding spaces never
        // matter; the comparison is still case-sensitive.
        string 目标 = 词条名称.Trim();
        for (int i = 0; i < 场景词条池列表.Count; i++)
        {
            场景词条池 池 = 场景词条池列表[i];
            if (池 == null)
            {
                continue;
            }
            // All nine categories are checked here, including the negative list.
            if (列表包含词条名(池.通用武器词条列表, 目标) ||
                列表包含词条名(池.剑词条列表, 目标) ||
                列表包含词条名(池.斧词条列表, 目标) ||
                列表包含词条名(池.长柄词条列表, 目标) ||
                列表包含词条名(池.法杖词条列表, 目标) ||
                列表包含词条名(池.弓词条列表, 目标) ||
                列表包含词条名(池.饰品词条列表, 目标) ||
                列表包含词条名(池.副手词条列表, 目标) ||
                列表包含词条名(池.负面词条列表, 目标))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>取所有场景中指定分类有效词条总数最小的那条列表（选"最空"的那一份）。</summary>
    public List<GameObject> 获取最空场景分类列表(词条分类 分类)
    {
        // Returns null when no scene pools exist, and also when every pool is null (then 最佳 stays
        // null).
        if (场景词条池列表 == null || 场景词条池列表.Count == 0)
        {
            return null;
        }
        场景词条池 最佳 = null;
        int 最小数 = int.MaxValue;
        for (int i = 0; i < 场景词条池列表.Count; i++)
        {
            场景词条池 池 = 场景词条池列表[i];
            // This call creates any missing list in the pool as a side effect, so a scan can add
            // empty lists to pools.
            List<GameObject> 列表 = 获取场景分类列表(池, 分类);
            if (列表 == null)
            {
                continue;
            }
            // Only non-null slots count, so a list with three entries of which two are empty slots
            // counts as 1.
            int 计数 = 0;
            for (int j = 0; j < 列表.Count; j++)
            {
                if (列表[j] != null)
                {
                    计数++;
                }
            }
            // Strict less-than keeps the earliest scene on ties; counts 3, 1, 1 pick the second
            // scene.
            if (计数 < 最小数)
            {
                最小数 = 计数;
                最佳 = 池;
            }
        }
        // Fetched again through the same method so the caller receives the live list stored in the
        // pool, not a copy.
        return 获取场景分类列表(最佳, 分类);
    }

    /// <summary>列表中任一词条的匹配键是否与给定名一致。</summary>
    private static bool 列表包含词条名(List<GameObject> 列表, string 词条名称)
    {
        if (列表 == null || string.IsNullOrWhiteSpace(词条名称))
        {
            return false;
        }
        for (int i = 0; i < 列表.Count; i++)
        {
            GameObject 项 = 列表[i];
            if (项 == null)
            {
                continue;
            }
            // Exact, case-sensitive comparison of the trimmed key against the already-trimmed name
            // from 任意场景包含词条名.
            if (获取词条匹配键(项) == 词条名称)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>去重追加（按引用等价），跳过无效词条；来源为 null 直接忽略。</summary>
    private static void 追加去重(List<GameObject> 目标, List<GameObject> 来源)
    {
        // A null source is ignored, which lets callers pass lists obtained through ?. or the
        // switch helpers without checking them.
        if (来源 == null)
        {
            return;
        }
        for (int i = 0; i < 来源.Count; i++)
        {
            GameObject 项 = 来源[i];
            if (!是有效词条预制体(项))
            {
                continue;
            }
            // List.Contains compares objects, not names, so two distinct prefabs that share a 词条名称
            // are both kept; the first position of an object wins.
            if (!目标.Contains(项))
            {
                目标.Add(项);
            }
        }
    }

    /// <summary>
    /// A prefab is valid when it is non-null, carries 词条base, has a non-blank 词条名称, and that name
    /// is not in 非法词条键.
    /// </summary>
    private static bool 是有效词条预制体(GameObject 预制体)
    {
        if (预制体 == null)
        {
            return false;
        }
        词条base 词条 = 预制体.GetComponent<词条base>();
        if (词条 == null || string.IsNullOrWhiteSpace(词条.词条名称))
        {
            return false;
        }
        // The untrimmed name is compared exactly against the set.
        if (非法词条键.Contains(词条.词条名称))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Names in this set are dropped by 追加去重, so they never appear in any draw, encyclopedia or
    /// cached list; matching is exact and case-sensitive.
    /// </summary>
    private static readonly HashSet<string> 非法词条键 = new HashSet<string>
    {
        "武器词条_通用附加伤害",
        "武器词条_通用附加伤害附加伤害",
        "武器词条_通用吸血",
        "词条_勒索描述",
        "词条_绩效奖金描述",
        "词条_赔偿描述",
        "词条_保护费描述",
        "技能_返还"
    };


    /// <summary>按武器类型取该场景的专属词条池（场景为 null 时返回 null）。</summary>
    private List<GameObject> 获取武器专属列表(场景词条池 场景池, EquipBase.武器类型 武器类型)
    {
        // Returns the stored reference as is (possibly null) without creating it; weapon types
        // with no case give null, which 追加去重 ignores.
        if (场景池 == null)
        {
            return null;
        }
        switch (武器类型)
        {
            case EquipBase.武器类型.剑:
                return 场景池.剑词条列表;
            case EquipBase.武器类型.斧:
                return 场景池.斧词条列表;
            case EquipBase.武器类型.长柄:
                return 场景池.长柄词条列表;
            case EquipBase.武器类型.杖:
                return 场景池.法杖词条列表;
            case EquipBase.武器类型.弓:
                return 场景池.弓词条列表;
        }
        return null;
    }

    /// <summary>按武器类型取全局专属词条池。</summary>
    private List<GameObject> 获取全局武器专属列表(EquipBase.武器类型 武器类型)
    {
        // Same mapping as 获取武器专属列表, but against the global lists; unmatched types give null.
        switch (武器类型)
        {
            case EquipBase.武器类型.剑:
                return 全局剑词条列表;
            case EquipBase.武器类型.斧:
                return 全局斧词条列表;
            case EquipBase.武器类型.长柄:
                return 全局长柄词条列表;
            case EquipBase.武器类型.杖:
                return 全局法杖词条列表;
            case EquipBase.武器类型.弓:
                return 全局弓词条列表;
        }
        return null;
    }

    /// <summary>图鉴端：取聚合后的列表（各场景该分类 + 全局该分类），并剔除停用词条。</summary>
    private List<GameObject> 聚合图鉴列表(Func<场景词条池, List<GameObject>> 取场景列表, List<GameObject> 全局列表)
    {
        // Scene pools are added in list order and the global list is added last, so the first
        // occurrence of a shared prefab decides its position.
        List<GameObject> 结果 = new List<GameObject>();
        for (int i = 0; i < 场景词条池列表.Count; i++)
        {
            场景词条池 池 = 场景词条池列表[i];
            if (池 == null)
            {
                continue;
            }
            追加去重(结果, 取场景列表(池));
        }
        追加去重(结果, 全局列表);
        // Every kept item passed 是有效词条预制体, so GetComponent cannot return null here.
        结果.RemoveAll(x => 是停用词条(x.GetComponent<词条base>().词条名称));
        return 结果;
    }

    /// <summary>停用中的词条名，统一过滤来源。</summary>
    public static bool 是停用词条(string 名称)
    {
        // Exact string comparison. The callers are 聚合图鉴列表, 获取词条掉落场景 and 是全局词条.
        return 名称 == "词条_物理精通" || 名称 == "武器词条_雪女之魂";
    }

    // ============================= 抽取用（运行时查询）=============================

    /// <summary>抽武器词条：场景通用 + 场景专属 + 全局通用 + 全局专属 聚合去重。</summary>
    public List<GameObject> 获取武器词条列表(战斗画面.场景 场景, EquipBase.武器类型 武器类型)
    {
        // Order is scene general, scene weapon-specific, global general, then global
        // weapon-specific. An unknown scene makes 池 null, so only the global lists contribute.
        List<GameObject> 结果 = new List<GameObject>();
        场景词条池 池 = 获取场景词条池(场景);
        追加去重(结果, 池?.通用武器词条列表);
        追加去重(结果, 获取武器专属列表(池, 武器类型));
        追加去重(结果, 全局武器通用词条列表);
        追加去重(结果, 获取全局武器专属列表(武器类型));
        return 结果;
    }

    /// <summary>武器专属词条（不含通用）：本场景对应武器类型专属 + 全局该武器类型专属。</summary>
    public List<GameObject> 获取武器专属词条列表(战斗画面.场景 场景, EquipBase.武器类型 武器类型)
    {
        // Same as 获取武器词条列表 but without either general list; a weapon type with no case yields an
        // empty list.
        List<GameObject> 结果 = new List<GameObject>();
        场景词条池 池 = 获取场景词条池(场景);
        追加去重(结果, 获取武器专属列表(池, 武器类型));
        追加去重(结果, 获取全局武器专属列表(武器类型));
        return 结果;
    }

    /// <summary>饰品词条（不含武器）：场景饰品 + 全局饰品。</summary>
    public List<GameObject> 获取饰品词条列表(战斗画面.场景 场景)
    {
        // Scene entries come before global ones; an unknown scene leaves only the global accessory
        // entries.
        List<GameObject> 结果 = new List<GameObject>();
        场景词条池 池 = 获取场景词条池(场景);
        if (池 != null && 池.饰品词条列表 != null)
        {
            追加去重(结果, 池.饰品词条列表);
        }
        if (全局饰品词条列表 != null)
        {
            追加去重(结果, 全局饰品词条列表);
        }
        return 结果;
    }

    /// <summary>副手词条：场景副手 + 全局副手。</summary>
    public List<GameObject> 获取副手词条列表(战斗画面.场景 场景)
    {
        // Same scene-then-global order and unknown-scene behaviour as the accessory draw.
        List<GameObject> 结果 = new List<GameObject>();
        场景词条池 池 = 获取场景词条池(场景);
        if (池 != null && 池.副手词条列表 != null)
        {
            追加去重(结果, 池.副手词条列表);
        }
        if (全局副手词条列表 != null)
        {
            追加去重(结果, 全局副手词条列表);
        }
        return 结果;
    }

    /// <summary>负面词条：场景负面 + 全局负面。</summary>
    public List<GameObject> 获取负面词条列表(战斗画面.场景 场景)
    {
        // Same scene-then-global order and unknown-scene behaviour as the accessory draw.
        List<GameObject> 结果 = new List<GameObject>();
        场景词条池 池 = 获取场景词条池(场景);
        if (池 != null && 池.负面词条列表 != null)
        {
            追加去重(结果, 池.负面词条列表);
        }
        if (全局负面词条列表 != null)
        {
            追加去重(结果, 全局负面词条列表);
        }
        return 结果;
    }

    /// <summary>图鉴用：取指定分类聚合后的预制体列表（运行时按需聚合）。</summary>
    public List<GameObject> 获取图鉴词条列表(词条分类 分类)
    {
        // Each case pairs the scene-list selector with the global list of the same category; every
        // call builds a new list and nothing here is cached.
        switch (分类)
        {
            case 词条分类.武器通用:
                return 聚合图鉴列表(x => x.通用武器词条列表, 全局武器通用词条列表);
            case 词条分类.武器剑:
                return 聚合图鉴列表(x => x.剑词条列表, 全局剑词条列表);
            case 词条分类.武器斧:
                return 聚合图鉴列表(x => x.斧词条列表, 全局斧词条列表);
            case 词条分类.武器长柄:
                return 聚合图鉴列表(x => x.长柄词条列表, 全局长柄词条列表);
            case 词条分类.武器法杖:
                return 聚合图鉴列表(x => x.法杖词条列表, 全局法杖词条列表);
            case 词条分类.武器弓:
                return 聚合图鉴列表(x => x.弓词条列表, 全局弓词条列表);
            case 词条分类.饰品:
                return 聚合图鉴列表(x => x.饰品词条列表, 全局饰品词条列表);
            case 词条分类.副手:
                return 聚合图鉴列表(x => x.副手词条列表, 全局副手词条列表);
            case 词条分类.负面:
                return 聚合图鉴列表(x => x.负面词条列表, 全局负面词条列表);
            default:
                // 未知 and any value without a case return an empty list rather than null.
                return new List<GameObject>();
        }
    }

    // ============================= 查询缓存 =============================

    private void OnEnable()
    {
        // Unity runs this when the asset is enabled, so a freshly loaded asset rebuilds both
        // caches on its first query.
        清空词条查询缓存();
    }

    /// <summary>丢弃列表/名称索引缓存，配置变更或需要强制刷新时显式调用。</summary>
    public void 清空词条查询缓存()
    {
        // Call this after changing any list at runtime; otherwise 获取全部词条预制体 and 查找词条预制体 keep
        // answering from the old contents.
        _全部词条聚合缓存 = null;
        _词条名称索引缓存 = null;
    }

    /// <summary>
    /// Shared by 获取全部词条预制体 and 查找词条预制体; whichever method runs first builds it.
    /// </summary>
    private List<GameObject> _全部词条聚合缓存;

    /// <summary>
    /// Keys come from 规范化词条名, and on duplicate keys the first prefab in aggregation order is kept.
    /// </summary>
    private Dictionary<string, GameObject> _词条名称索引缓存;

    /// <summary>获取全部词条预制体（去重后的新列表，首次访问聚合后缓存）。</summary>
    public List<GameObject> 获取全部词条预制体()
    {
        if (_全部词条聚合缓存 == null)
        {
            _全部词条聚合缓存 = 聚合全部词条预制体();
        }
        // A copy is returned so callers can modify their list without altering the cache; the
        // prefab objects themselves are shared.
        return new List<GameObject>(_全部词条聚合缓存);
    }

    /// <summary>按词条名查预制体（规范化后相等，首匹配优先）；空串或未找到返回 null。</summary>
    public GameObject 查找词条预制体(string 存档侧名称)
    {
        if (string.IsNullOrWhiteSpace(存档侧名称))
        {
            return null;
        }
        if (_词条名称索引缓存 == null)
        {
            Dictionary<string, GameObject> 索引 = new Dictionary<string, GameObject>();
            // Reuses the aggregate cache, or fills it, so the index and 获取全部词条预制体 always agree on
            // the same snapshot.
            List<GameObject> 全部 = _全部词条聚合缓存 ?? (_全部词条聚合缓存 = 聚合全部词条预制体());
            for (int i = 0; i < 全部.Count; i++)
            {
                GameObject 项 = 全部[i];
                if (项 == null)
                {
                    continue;
                }
                词条base 词条 = 项.GetComponent<词条base>();
                string 键 = 规范化词条名(词条 != null ? 词条.词条名称 : null);
                // Empty keys are skipped, and later duplicates are ignored. If "Slash" sits in a
                // scene list and "slash " in a global list, the scene prefab wins because scene
                // pools are aggregated first.
                if (!string.IsNullOrEmpty(键) && !索引.ContainsKey(键))
                {
                    索引.Add(键, 项);
                }
            }
            _词条名称索引缓存 = 索引;
        }
        GameObject 结果;
        // The query goes through the same normalisation as the keys; TryGetValue leaves 结果 null
        // when nothing matches.
        _词条名称索引缓存.TryGetValue(规范化词条名(存档侧名称), out 结果);
        return 结果;
    }

    /// <summary>
    /// Lower-casing makes lookup case-insensitive: " Slash(Clone) " trims to "Slash(Clone)", loses
    /// the suffix to become "Slash", and is lower-cased to "slash".
    /// </summary>
    private static string 规范化词条名(string 名)
    {
        if (string.IsNullOrWhiteSpace(名))
        {
            return string.Empty;
        }
        string 规范 = 名.Trim();
        if (规范.EndsWith("(Clone)", StringComparison.Ordinal))
        {
            // Trimmed again so a name like "Slash (Clone)" also reduces to "Slash".
            规范 = 规范.Substring(0, 规范.Length - "(Clone)".Length).Trim();
        }
        return 规范.ToLowerInvariant();
    }

    /// <summary>聚合全部场景池与全局池的所有词条预制体（去重，顺序：全场景分类池 → 全局池）。</summary>
    private List<GameObject> 聚合全部词条预制体()
    {
        // This order decides which prefab wins name collisions in the index. Within each scene the
        // sword list comes first and the general list sixth, while among the global lists the
        // general list comes first.
        List<GameObject> 结果 = new List<GameObject>();
        for (int i = 0; i < 场景词条池列表.Count; i++)
        {
            场景词条池 池 = 场景词条池列表[i];
            if (池 == null)
            {
                continue;
            }
            追加去重(结果, 池.剑词条列表);
            追加去重(结果, 池.斧词条列表);
            追加去重(结果, 池.长柄词条列表);
            追加去重(结果, 池.法杖词条列表);
            追加去重(结果, 池.弓词条列表);
            追加去重(结果, 池.通用武器词条列表);
            追加去重(结果, 池.饰品词条列表);
            追加去重(结果, 池.副手词条列表);
            追加去重(结果, 池.负面词条列表);
        }
        追加去重(结果, 全局武器通用词条列表);
        追加去重(结果, 全局剑词条列表);
        追加去重(结果, 全局斧词条列表);
        追加去重(结果, 全局长柄词条列表);
        追加去重(结果, 全局法杖词条列表);
        追加去重(结果, 全局弓词条列表);
        追加去重(结果, 全局饰品词条列表);
        追加去重(结果, 全局副手词条列表);
        追加去重(结果, 全局负面词条列表);
        return 结果;
    }

    /// <summary>查询某词条预制体属于哪些场景池，不含全局池与负面池。</summary>
    public List<战斗画面.场景> 获取词条掉落场景(GameObject 词条预制体)
    {
        List<战斗画面.场景> 结果 = new List<战斗画面.场景>();
        // A disabled affix reports no scenes at all.
        if (词条预制体 == null || 是停用词条(获取词条匹配键(词条预制体)))
        {
            return 结果;
        }
        for (int i = 0; i < 场景词条池列表.Count; i++)
        {
            场景词条池 池 = 场景词条池列表[i];
            if (池 == null)
            {
                continue;
            }
            // Passing false leaves out negative lists, and global lists are never checked here;
            // each scene is added at most once, even if several pools share it.
            if (场景词条池包含词条(池, 词条预制体, false) && !结果.Contains(池.场景))
            {
                结果.Add(池.场景);
            }
        }
        return 结果;
    }

    /// <summary>是否全局词条（各全局池，不含全局负面池）。</summary>
    public bool 是全局词条(GameObject 词条预制体)
    {
        // Disabled affixes are never reported as global.
        if (词条预制体 == null || 是停用词条(获取词条匹配键(词条预制体)))
        {
            return false;
        }
        // The global negative list is not checked, so an affix found only there returns false.
        return 列表包含同一词条(全局武器通用词条列表, 词条预制体)
            || 列表包含同一词条(全局剑词条列表, 词条预制体)
            || 列表包含同一词条(全局斧词条列表, 词条预制体)
            || 列表包含同一词条(全局长柄词条列表, 词条预制体)
            || 列表包含同一词条(全局法杖词条列表, 词条预制体)
            || 列表包含同一词条(全局弓词条列表, 词条预制体)
            || 列表包含同一词条(全局饰品词条列表, 词条预制体)
            || 列表包含同一词条(全局副手词条列表, 词条预制体);
    }

    /// <summary>是否某场景词条（掉落筛选用）。</summary>
    public bool 是场景词条(战斗画面.场景 场景, GameObject 词条预制体)
    {
        // An unknown scene gives a null pool and so false; negative lists count here because 包含负面
        // defaults to true.
        return 场景词条池包含词条(获取场景词条池(场景), 词条预制体);
    }

    private static bool 场景词条池包含词条(场景词条池 场景池, GameObject 词条预制体, bool 包含负面 = true)
    {
        if (场景池 == null || 词条预制体 == null)
        {
            return false;
        }
        return 列表包含同一词条(场景池.通用武器词条列表, 词条预制体)
            || 列表包含同一词条(场景池.剑词条列表, 词条预制体)
            || 列表包含同一词条(场景池.斧词条列表, 词条预制体)
            || 列表包含同一词条(场景池.长柄词条列表, 词条预制体)
            || 列表包含同一词条(场景池.法杖词条列表, 词条预制体)
            || 列表包含同一词条(场景池.弓词条列表, 词条预制体)
            || 列表包含同一词条(场景池.饰品词条列表, 词条预制体)
            || 列表包含同一词条(场景池.副手词条列表, 词条预制体)
            || (包含负面 && 列表包含同一词条(场景池.负面词条列表, 词条预制体));
    }

    /// <summary>
    /// Matches either the same object or any item whose trimmed key equals the target's, so a
    /// different prefab with the same 词条名称 counts as contained.
    /// </summary>
    private static bool 列表包含同一词条(List<GameObject> 列表, GameObject 词条预制体)
    {
        if (列表 == null || 词条预制体 == null)
        {
            return false;
        }
        string 目标键 = 获取词条匹配键(词条预制体);
        for (int i = 0; i < 列表.Count; i++)
        {
            GameObject 项 = 列表[i];
            if (项 == null)
            {
                continue;
            }
            if (项 == 词条预制体)
            {
                return true;
            }
            string 项键 = 获取词条匹配键(项);
            // Empty item keys never match by name, which keeps nameless entries from matching one
            // another.
            if (!string.IsNullOrEmpty(项键) && 项键 == 目标键)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The key is the trimmed 词条名称, falling back to the trimmed GameObject name. It is not
    /// lower-cased, unlike 规范化词条名, so these membership checks are case-sensitive.
    /// </summary>
    private static string 获取词条匹配键(GameObject 词条预制体)
    {
        if (词条预制体 == null)
        {
            return string.Empty;
        }
        词条base 词条 = 词条预制体.GetComponent<词条base>();
        if (词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称))
        {
            return 词条.词条名称.Trim();
        }
        return 词条预制体.name == null ? string.Empty : 词条预制体.name.Trim();
    }

    /// <summary>查询词条预制体所属分类（图鉴预览使用）；找不到返回未知。</summary>
    public 词条分类 获取词条分类(GameObject 词条预制体)
    {
        // Categories are tried in a fixed order, and the first one containing the object wins:
        // accessory, off-hand, sword, staff, axe, polearm, bow, general, then negative.
        if (词条预制体 == null)
        {
            return 词条分类.未知;
        }
        // Each check rebuilds a full encyclopedia aggregation, so one call can aggregate up to
        // nine times. Containment is by object, so invalid or disabled prefabs fall through to 未知.
        if (获取图鉴词条列表(词条分类.饰品).Contains(词条预制体))
        {
            return 词条分类.饰品;
        }
        if (获取图鉴词条列表(词条分类.副手).Contains(词条预制体))
        {
            return 词条分类.副手;
        }
        if (获取图鉴词条列表(词条分类.武器剑).Contains(词条预制体))
        {
            return 词条分类.武器剑;
        }
        if (获取图鉴词条列表(词条分类.武器法杖).Contains(词条预制体))
        {
            return 词条分类.武器法杖;
        }
        if (获取图鉴词条列表(词条分类.武器斧).Contains(词条预制体))
        {
            return 词条分类.武器斧;
        }
        if (获取图鉴词条列表(词条分类.武器长柄).Contains(词条预制体))
        {
            return 词条分类.武器长柄;
        }
        if (获取图鉴词条列表(词条分类.武器弓).Contains(词条预制体))
        {
            return 词条分类.武器弓;
        }
        if (获取图鉴词条列表(词条分类.武器通用).Contains(词条预制体))
        {
            return 词条分类.武器通用;
        }
        if (获取图鉴词条列表(词条分类.负面).Contains(词条预制体))
        {
            return 词条分类.负面;
        }
        return 词条分类.未知;
    }
}

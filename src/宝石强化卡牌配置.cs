/*
 * Holds the configuration for a card-flip gem enhancement as a Unity asset. Each target quality
 * has a set of target cards, a draw pool, draw counts and per-card costs. The class turns these
 * into draw counts, costs, a theoretical success rate and localized display text. 确保默认配置 runs on
 * enable, on validate and before lookups. It rebuilds the card-sprite list in deck order, seeds
 * qualities 8–20 when the list is empty, and fills unset fields from built-in defaults. The outer
 * methods mostly delegate to the nested 品质需求配置, which works out its own effective target list and
 * pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "宝石强化卡牌配置", menuName = "锻造/宝石强化卡牌配置")]
public class 宝石强化卡牌配置 : ScriptableObject
{
    [Header("基础表现")]
    public GameObject 卡牌预制体;
    /// <summary>
    /// Global fallback for the base draw. Every reader clamps it to at least 1.
    /// </summary>
    public int 基础抽牌张数 = 2;
    public int 额外抽一组增加张数 = 2;
    public int 百倍模式次数 = 100;

    [Header("卡牌素材")]
    public List<卡牌素材配置> 卡牌素材列表 = new List<卡牌素材配置>();

    [Header("品质需求")]
    public List<品质需求配置> 品质需求列表 = new List<品质需求配置>();

    /// <summary>
    /// Running the defaults on both load and inspector edits keeps the sprite list at 54 entries
    /// and the requirement fields filled before any lookup.
    /// </summary>
    private void OnEnable()
    {
        确保默认配置();
    }

    private void OnValidate()
    {
        确保默认配置();
    }

    /// <summary>
    /// If several entries share a quality, the first one wins. Returns null when no entry matches.
    /// </summary>
    public 品质需求配置 获取品质需求(int 目标品质)
    {
        确保默认配置();
        return 品质需求列表.FirstOrDefault(x => x != null && x.目标品质 == 目标品质);
    }

    /// <summary>
    /// Returns null when no entry matches or the matching entry has no sprite assigned.
    /// </summary>
    public Sprite 获取卡牌素材(扑克牌数据 卡牌)
    {
        确保默认配置();
        return 卡牌素材列表.FirstOrDefault(x => x != null && x.花色 == 卡牌.花色 && x.点数 == 卡牌.点数)?.卡面;
    }

    /// <summary>
    /// Uses only the global settings. For example, base 2 and extra 2 give 4 with the extra group
    /// and 2 without; a base of 0 still gives 1.
    /// </summary>
    public int 获取本次抽牌数量(bool 额外抽一组)
    {
        return Mathf.Max(1, 基础抽牌张数) + (额外抽一组 ? Mathf.Max(0, 额外抽一组增加张数) : 0);
    }

    /// <summary>
    /// The base plus extra count is capped at the pool size. For example, 3 targets with 基础抽牌等于目标张数
    /// give base 3 and extra 2, so 5 from an 8-card pool, but only 4 from a 4-card pool.
    /// </summary>
    public int 获取本次抽牌数量(品质需求配置 需求, bool 额外抽一组)
    {
        if (需求 == null) return 0;

        var 可抽取卡牌 = 获取可抽取卡牌列表(需求);
        if (可抽取卡牌.Count <= 0) return 0;

        int 基础数量 = 需求.获取基础抽牌数量(Mathf.Max(1, 基础抽牌张数));
        int 额外数量 = 额外抽一组 ? 需求.获取额外抽牌数量(Mathf.Max(0, 额外抽一组增加张数)) : 0;
        return Mathf.Min(可抽取卡牌.Count, 基础数量 + 额外数量);
    }

    /// <summary>
    /// The base count is capped by the pool, and the extra count is capped by what the base leaves.
    /// For example, with a 4-card pool, base 3 and extra 2, the extra is cut to 1, so cost = 3 ×
    /// base unit cost + 1 × extra unit cost.
    /// </summary>
    public int 获取本次花费(品质需求配置 需求, bool 额外抽一组, bool 百倍模式)
    {
        if (需求 == null) return 0;

        var 可抽取卡牌 = 获取可抽取卡牌列表(需求);
        if (可抽取卡牌.Count <= 0) return 0;

        int 基础数量 = Mathf.Min(可抽取卡牌.Count, 需求.获取基础抽牌数量(Mathf.Max(1, 基础抽牌张数)));
        int 剩余数量 = Mathf.Max(0, 可抽取卡牌.Count - 基础数量);
        int 额外数量 = 额外抽一组 ? Mathf.Min(剩余数量, 需求.获取额外抽牌数量(Mathf.Max(0, 额外抽一组增加张数))) : 0;
        return 基础数量 * Mathf.Max(0, 需求.获取单张基础花费()) + 额外数量 * Mathf.Max(0, 需求.获取单张额外花费());
    }

    /// <summary>
    /// This is the probability that one draw of k cards without replacement contains every target
    /// kind. It uses inclusion–exclusion: the sum over target subsets S of (−1)^|S| · C(N − copies
    /// of S in pool, k), divided by C(N, k). For example, an 8-card pool of all 4s and 5s, with
    /// targets 红桃5 and 方片5 and k = 2, gives (28 − 21 − 21 + 15) / 28 = 1/28.
    /// </summary>
    public float 获取理论成功率(品质需求配置 需求, bool 额外抽一组)
    {
        if (需求 == null) return 0f;

        var 可抽取卡牌 = 获取可抽取卡牌列表(需求);
        int 牌池数量 = 可抽取卡牌.Count;
        int 抽取数量 = 获取本次抽牌数量(需求, 额外抽一组);
        var 目标卡牌 = 获取目标卡牌列表(需求);
        int 目标种类数量 = 目标卡牌.Count;

        // A draw smaller than the number of target kinds can never hold all of them.
        if (牌池数量 <= 0 || 目标种类数量 <= 0 || 抽取数量 < 目标种类数量)
            return 0f;

        double 总组合 = 组合数(牌池数量, 抽取数量);
        if (总组合 <= 0d) return 0f;

        var 牌池统计 = 可抽取卡牌;
        double 命中组合总和 = 0d;
        // Each bit of mask selects one target, so the loop visits all 2^n subsets. This cost
        // doubles with every added target.
        int 目标集合数量 = 1 << 目标卡牌.Count;

        for (int mask = 0; mask < 目标集合数量; mask++)
        {
            int 选中的牌总数 = 0;
            int 选中种类数量 = 0;

            for (int i = 0; i < 目标卡牌.Count; i++)
            {
                if ((mask & (1 << i)) == 0) continue;
                选中种类数量++;
                // Removes every pool copy of the selected target. A target missing from the pool
                // removes nothing, so the terms cancel and the rate comes out 0.
                选中的牌总数 += 牌池统计.Count(x => x.Equals(目标卡牌[i]));
            }

            int 可抽取剩余池数 = 牌池数量 - 选中的牌总数;
            // 组合数 returns 0 when fewer cards remain than are drawn, which is how larger subsets
            // drop out of the sum.
            double 当前组合 = 组合数(可抽取剩余池数, 抽取数量);
            命中组合总和 += (选中种类数量 % 2 == 0 ? 1 : -1) * 当前组合;
        }

        // The clamp absorbs floating-point drift from the alternating sum.
        return Mathf.Clamp01((float)(命中组合总和 / 总组合));
    }

    /// <summary>
    /// Jokers show only their rank text because the joker suit maps to an empty string. Other cards
    /// join suit and rank, for example 红桃 plus "4".
    /// </summary>
    public string 获取卡牌显示名(扑克牌数据 卡牌)
    {
        if (卡牌.花色 == 扑克牌花色.王) return 获取点数显示文本(卡牌.点数);
        return 获取花色显示文本(卡牌.花色) + 获取点数显示文本(卡牌.点数);
    }

    public string 获取目标牌显示名(品质需求配置 需求)
    {
        return 格式化卡牌列表(获取目标卡牌列表(需求));
    }

    /// <summary>
    /// An empty pool gives the "未配置" text. A whole-deck pool gives a fixed 54- or 52-card label
    /// depending on jokers. Otherwise the full list is shown up to 最多显示数量. Above that, only the
    /// first names appear, with the total; for example, 12 cards at the default 6 show six names
    /// and "等 12 张".
    /// </summary>
    public string 获取牌池摘要(品质需求配置 需求, int 最多显示数量 = 6)
    {
        var 可抽取卡牌 = 获取可抽取卡牌列表(需求);
        if (可抽取卡牌.Count == 0) return 获取本地化文本("宝石强化_未配置", "未配置");

        if (需求 != null && 需求.使用整副牌堆)
        {
            bool 含王 = 可抽取卡牌.Any(x => x.花色 == 扑克牌花色.王);
            return 含王
                ? 获取本地化文本("宝石强化_整副牌_含双王", "整副牌（54张，含双王）")
                : 获取本地化文本("宝石强化_整副牌_无王", "整副牌（52张）");
        }

        if (可抽取卡牌.Count <= 最多显示数量)
            return 格式化卡牌列表(可抽取卡牌);

        return 获取本地化格式(
            "宝石强化_牌池摘要_更多",
            "{0} 等 {1} 张",
            string.Join("、", 可抽取卡牌.Take(最多显示数量).Select(获取卡牌显示名)),
            可抽取卡牌.Count
        );
    }

    /// <summary>
    /// Invalid cards are skipped and the names are joined with "、". A null input, or no valid card,
    /// gives the "未配置" text.
    /// </summary>
    public string 格式化卡牌列表(IEnumerable<扑克牌数据> 卡牌列表)
    {
        if (卡牌列表 == null) return 获取本地化文本("宝石强化_未配置", "未配置");

        var 名称列表 = 卡牌列表.Where(是否有效卡牌)
                           .Select(获取卡牌显示名)
                           .ToList();

        return 名称列表.Count > 0 ? string.Join("、", 名称列表) : 获取本地化文本("宝石强化_未配置", "未配置");
    }

    /// <summary>
    /// Returns a new 54-card list on each call, so callers may shuffle or remove from it freely.
    /// </summary>
    public List<扑克牌数据> 生成完整牌堆()
    {
        return 获取完整牌组模板();
    }

    public List<扑克牌数据> 生成可抽牌堆(品质需求配置 需求)
    {
        if (需求 == null) return new List<扑克牌数据>();
        return 获取可抽取卡牌列表(需求);
    }

    public List<扑克牌数据> 获取目标卡牌列表(品质需求配置 需求)
    {
        if (需求 == null) return new List<扑克牌数据>();
        return 需求.获取目标卡牌列表();
    }

    public List<扑克牌数据> 获取可抽取卡牌列表(品质需求配置 需求)
    {
        if (需求 == null) return new List<扑克牌数据>();
        return 需求.获取可抽取卡牌列表();
    }

    /// <summary>
    /// A, J, Q and K show as letters and jokers are localized. Other ranks print their enum value,
    /// so 十 shows "10".
    /// </summary>
    public static string 获取点数显示文本(扑克牌点数 点数)
    {
        switch (点数)
        {
            case 扑克牌点数.A: return "A";
            case 扑克牌点数.J: return "J";
            case 扑克牌点数.Q: return "Q";
            case 扑克牌点数.K: return "K";
            case 扑克牌点数.小王: return 获取本地化文本("宝石强化_小王", "小王");
            case 扑克牌点数.大王: return 获取本地化文本("宝石强化_大王", "大王");
            default: return ((int)点数).ToString();
        }
    }

    /// <summary>
    /// The joker suit and any other value give an empty string.
    /// </summary>
    private static string 获取花色显示文本(扑克牌花色 花色)
    {
        switch (花色)
        {
            case 扑克牌花色.红桃:
                return 获取本地化文本("宝石强化_红桃", "红桃");
            case 扑克牌花色.方片:
                return 获取本地化文本("宝石强化_方片", "方片");
            case 扑克牌花色.梅花:
                return 获取本地化文本("宝石强化_梅花", "梅花");
            case 扑克牌花色.黑桃:
                return 获取本地化文本("宝石强化_黑桃", "黑桃");
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Translation is attempted only when I2 knows the term. A missing term or an empty translation
    /// returns the fallback, and a null fallback becomes an empty string.
    /// </summary>
    private static string 获取本地化文本(string 词条, string 回退)
    {
        if (string.IsNullOrWhiteSpace(词条))
            return 回退 ?? string.Empty;

        if (I2.Loc.LocalizationManager.GetTermData(词条) != null)
        {
            string 翻译 = I2.Loc.LocalizationManager.GetTranslation(
                词条,
                true,
                0,
                true,
                false,
                null,
                null,
                true
            );
            if (!string.IsNullOrEmpty(翻译))
                return 翻译;
        }

        return 回退 ?? string.Empty;
    }

    private static string 获取本地化格式(string 词条, string 回退, params object[] 参数)
    {
        string 模板 = 获取本地化文本(词条, 回退);
        // Without arguments the template is returned unformatted, so literal braces in it stay
        // intact.
        return (参数 != null && 参数.Length > 0) ? string.Format(模板, 参数) : 模板;
    }

    /// <summary>
    /// The sprite list is rebuilt from the 54-card template in deck order. The first entry for each
    /// suit/rank key is reused; duplicates, null entries and cards outside the template are
    /// dropped, and missing cards get a new entry without a sprite.
    /// </summary>
    private void 确保默认配置()
    {
        if (卡牌素材列表 == null) 卡牌素材列表 = new List<卡牌素材配置>();

        var 已有素材 = new Dictionary<string, 卡牌素材配置>();
        foreach (var 素材 in 卡牌素材列表)
        {
            if (素材 == null) continue;
            string key = 生成卡牌键(素材.花色, 素材.点数);
            if (!已有素材.ContainsKey(key))
                已有素材.Add(key, 素材);
        }

        var 新卡牌素材列表 = new List<卡牌素材配置>(54);
        foreach (var 卡牌 in 获取完整牌组模板())
        {
            string key = 生成卡牌键(卡牌.花色, 卡牌.点数);
            if (已有素材.TryGetValue(key, out var 旧素材))
            {
                新卡牌素材列表.Add(旧素材);
            }
            else
            {
                新卡牌素材列表.Add(new 卡牌素材配置
                {
                    花色 = 卡牌.花色,
                    点数 = 卡牌.点数
                });
            }
        }

        卡牌素材列表 = 新卡牌素材列表;

        if (品质需求列表 == null) 品质需求列表 = new List<品质需求配置>();

        // Seeding happens only when the list is empty, giving 13 entries for qualities 8 to 20. A
        // partly filled list is left as it is.
        if (品质需求列表.Count == 0)
        {
            品质需求列表 = new List<品质需求配置>();
            for (int i = 8; i <= 20; i++)
            {
                品质需求列表.Add(new 品质需求配置 { 目标品质 = i });
            }
        }

        foreach (var 需求 in 品质需求列表)
        {
            if (需求 == null) continue;

            int 默认基础抽牌数 = 获取默认基础抽牌数(需求.目标品质);
            // The default extra draw equals the default base draw for that quality.
            int 默认额外抽牌数 = 默认基础抽牌数;
            int 默认单张花费 = 获取默认单张翻牌花费(需求.目标品质);
            // The defaults are passed in every time, but 补齐旧版字段 only writes fields that are still
            // empty or non-positive.
            需求.补齐旧版字段(
                获取默认目标卡牌列表(需求.目标品质),
                获取默认可抽取卡牌列表(需求.目标品质),
                默认基础抽牌数,
                默认额外抽牌数,
                默认单张花费
            );
        }
    }

    /// <summary>
    /// A normal suit needs a rank of 1–13, and the joker suit needs a joker rank. So 红桃 with 小王, or
    /// 王 with A, are invalid.
    /// </summary>
    public static bool 是否有效卡牌(扑克牌数据 卡牌)
    {
        return (卡牌.花色 != 扑克牌花色.王 && (int)卡牌.点数 >= 1 && (int)卡牌.点数 <= 13) ||
               (卡牌.花色 == 扑克牌花色.王 && (卡牌.点数 == 扑克牌点数.小王 || 卡牌.点数 == 扑克牌点数.大王));
    }

    /// <summary>
    /// The order of these arrays fixes the deck order and therefore the order of the sprite list.
    /// </summary>
    private static readonly 扑克牌花色[] 标准花色 = { 扑克牌花色.红桃, 扑克牌花色.方片, 扑克牌花色.梅花, 扑克牌花色.黑桃 };
    private static readonly 扑克牌点数[] 标准点数 = { 扑克牌点数.A, 扑克牌点数.二, 扑克牌点数.三, 扑克牌点数.四, 扑克牌点数.五, 扑克牌点数.六, 扑克牌点数.七, 扑克牌点数.八, 扑克牌点数.九, 扑克牌点数.十, 扑克牌点数.J, 扑克牌点数.Q, 扑克牌点数.K };

    private static readonly 扑克牌数据 小王牌 = new 扑克牌数据(扑克牌花色.王, 扑克牌点数.小王);
    private static readonly 扑克牌数据 大王牌 = new 扑克牌数据(扑克牌花色.王, 扑克牌点数.大王);

    /// <summary>
    /// The 52 standard cards come first, suit by suit, and the two jokers are appended last.
    /// </summary>
    private static List<扑克牌数据> 获取完整牌组模板()
    {
        var 牌组 = new List<扑克牌数据>(54);
        for (int i = 0; i < 标准花色.Length; i++)
        {
            for (int j = 0; j < 标准点数.Length; j++)
            {
                牌组.Add(new 扑克牌数据(标准花色[i], 标准点数[j]));
            }
        }

        牌组.Add(小王牌);
        牌组.Add(大王牌);
        return 牌组;
    }

    private static List<扑克牌数据> 获取标准牌组模板()
    {
        var 牌组 = new List<扑克牌数据>(52);
        for (int i = 0; i < 标准花色.Length; i++)
        {
            for (int j = 0; j < 标准点数.Length; j++)
            {
                牌组.Add(new 扑克牌数据(标准花色[i], 标准点数[j]));
            }
        }

        return 牌组;
    }

    public static List<扑克牌数据> 获取整副牌堆(bool 包含王)
    {
        return 包含王 ? 获取完整牌组模板() : 获取标准牌组模板();
    }

    /// <summary>
    /// Default targets per quality. Qualities outside 8–20 get an empty list, so 补齐旧版字段 falls back
    /// to the legacy suit and rank.
    /// </summary>
    private static List<扑克牌数据> 获取默认目标卡牌列表(int 目标品质)
    {
        switch (目标品质)
        {
            case 8:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.四) };
            case 9:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.方片, 扑克牌点数.四) };
            case 10:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.五) };
            case 11:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.四), 创建卡牌(扑克牌花色.方片, 扑克牌点数.四) };
            case 12:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.五), 创建卡牌(扑克牌花色.方片, 扑克牌点数.五) };
            case 13:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.六), 创建卡牌(扑克牌花色.方片, 扑克牌点数.六) };
            case 14:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.六), 创建卡牌(扑克牌花色.方片, 扑克牌点数.六) };
            case 15:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.七), 创建卡牌(扑克牌花色.方片, 扑克牌点数.七) };
            case 16:
                return new List<扑克牌数据>
                {
                    创建卡牌(扑克牌花色.红桃, 扑克牌点数.六),
                    创建卡牌(扑克牌花色.方片, 扑克牌点数.六),
                    创建卡牌(扑克牌花色.梅花, 扑克牌点数.六)
                };
            case 17:
                return new List<扑克牌数据>
                {
                    创建卡牌(扑克牌花色.红桃, 扑克牌点数.七),
                    创建卡牌(扑克牌花色.方片, 扑克牌点数.七),
                    创建卡牌(扑克牌花色.梅花, 扑克牌点数.七)
                };
            case 18:
                return new List<扑克牌数据>
                {
                    创建卡牌(扑克牌花色.红桃, 扑克牌点数.八),
                    创建卡牌(扑克牌花色.方片, 扑克牌点数.八),
                    创建卡牌(扑克牌花色.梅花, 扑克牌点数.八)
                };
            case 19:
                return new List<扑克牌数据>
                {
                    创建卡牌(扑克牌花色.红桃, 扑克牌点数.九),
                    创建卡牌(扑克牌花色.方片, 扑克牌点数.九),
                    创建卡牌(扑克牌花色.梅花, 扑克牌点数.九)
                };
            case 20:
                return new List<扑克牌数据>
                {
                    小王牌,
                    大王牌
                };
            default:
                return new List<扑克牌数据>();
        }
    }

    /// <summary>
    /// These pools apply only when 使用整副牌堆 is off, because that flag defaults to true. With quality
    /// 8 the pool is just the target card, so one draw always succeeds. Unknown qualities get the
    /// full 54 cards.
    /// </summary>
    private static List<扑克牌数据> 获取默认可抽取卡牌列表(int 目标品质)
    {
        switch (目标品质)
        {
            case 8:
                return new List<扑克牌数据> { 创建卡牌(扑克牌花色.红桃, 扑克牌点数.四) };
            case 9:
                return 组合牌组(同点数全花色(扑克牌点数.四));
            case 10:
                return 组合牌组(同点数全花色(扑克牌点数.四), 同点数全花色(扑克牌点数.五));
            case 11:
                return 组合牌组(同点数全花色(扑克牌点数.四));
            case 12:
                return 组合牌组(同点数全花色(扑克牌点数.四), 同点数全花色(扑克牌点数.五));
            case 13:
                return 组合牌组(同点数全花色(扑克牌点数.五), 同点数全花色(扑克牌点数.六));
            case 14:
                return 组合牌组(同点数全花色(扑克牌点数.五), 同点数全花色(扑克牌点数.六), 同点数全花色(扑克牌点数.七));
            case 15:
                return 组合牌组(同点数全花色(扑克牌点数.六), 同点数全花色(扑克牌点数.七), 同点数全花色(扑克牌点数.八));
            case 16:
                return 组合牌组(同点数全花色(扑克牌点数.五), 同点数全花色(扑克牌点数.六), 同点数全花色(扑克牌点数.七));
            case 17:
                return 组合牌组(同点数全花色(扑克牌点数.六), 同点数全花色(扑克牌点数.七), 同点数全花色(扑克牌点数.八));
            case 18:
                return 组合牌组(同点数全花色(扑克牌点数.七), 同点数全花色(扑克牌点数.八), 同点数全花色(扑克牌点数.九));
            case 19:
                return 组合牌组(
                    同点数全花色(扑克牌点数.八),
                    同点数全花色(扑克牌点数.九),
                    同点数全花色(扑克牌点数.十),
                    new List<扑克牌数据> { 小王牌, 大王牌 }
                );
            case 20:
                return 组合牌组(
                    同点数全花色(扑克牌点数.十),
                    同点数全花色(扑克牌点数.J),
                    同点数全花色(扑克牌点数.Q),
                    new List<扑克牌数据> { 小王牌, 大王牌 }
                );
            default:
                return 获取完整牌组模板();
        }
    }

    /// <summary>
    /// Quality up to 10 gives 2, 11–15 gives 3, and higher gives 4.
    /// </summary>
    private static int 获取默认基础抽牌数(int 目标品质)
    {
        if (目标品质 <= 10) return 2;
        if (目标品质 <= 15) return 3;
        return 4;
    }

    /// <summary>
    /// Qualities outside 8–20 fall back to 5000.
    /// </summary>
    private static int 获取默认单张翻牌花费(int 目标品质)
    {
        switch (目标品质)
        {
            case 8: return 5000;
            case 9: return 7000;
            case 10: return 10000;
            case 11: return 15000;
            case 12: return 20000;
            case 13: return 28000;
            case 14: return 38000;
            case 15: return 52000;
            case 16: return 70000;
            case 17: return 95000;
            case 18: return 130000;
            case 19: return 180000;
            case 20: return 260000;
            default: return 5000;
        }
    }

    private static 扑克牌数据 创建卡牌(扑克牌花色 花色, 扑克牌点数 点数)
    {
        return new 扑克牌数据(花色, 点数);
    }

    private static List<扑克牌数据> 同点数全花色(扑克牌点数 点数)
    {
        var 卡牌列表 = new List<扑克牌数据>(4);
        for (int i = 0; i < 标准花色.Length; i++)
        {
            卡牌列表.Add(new 扑克牌数据(标准花色[i], 点数));
        }

        return 卡牌列表;
    }

    /// <summary>
    /// Concatenates the non-null lists, then drops invalid cards and later duplicates while keeping
    /// first-seen order.
    /// </summary>
    private static List<扑克牌数据> 组合牌组(params List<扑克牌数据>[] 牌组列表)
    {
        var 返回值 = new List<扑克牌数据>();
        for (int i = 0; i < 牌组列表.Length; i++)
        {
            if (牌组列表[i] != null)
            {
                返回值.AddRange(牌组列表[i]);
            }
        }

        return 返回值.Where(是否有效卡牌).Distinct().ToList();
    }

    /// <summary>
    /// Multiplies and divides step by step, so after step i the value equals C(n − k + i, i) and
    /// stays whole. For C(8, 2): 1 × 7 / 1 = 7, then 7 × 8 / 2 = 28. Symmetry shrinks k first.
    /// Out-of-range input gives 0.
    /// </summary>
    private static double 组合数(int n, int k)
    {
        if (n < 0 || k < 0 || k > n) return 0d;
        if (k == 0 || k == n) return 1d;

        k = Mathf.Min(k, n - k);
        double 结果 = 1d;
        for (int i = 1; i <= k; i++)
        {
            结果 *= n - (k - i);
            结果 /= i;
        }

        return 结果;
    }

    /// <summary>
    /// Builds a multiset count so that hit checks respect how many copies of a card are required.
    /// </summary>
    private static Dictionary<扑克牌数据, int> 统计卡牌数量(IEnumerable<扑克牌数据> 卡牌列表)
    {
        var 统计 = new Dictionary<扑克牌数据, int>();
        if (卡牌列表 == null) return 统计;

        foreach (var 卡牌 in 卡牌列表)
        {
            if (统计.TryGetValue(卡牌, out int 数量))
            {
                统计[卡牌] = 数量 + 1;
            }
            else
            {
                统计.Add(卡牌, 1);
            }
        }

        return 统计;
    }

    /// <summary>
    /// Builds the key from the integer values, for example 黑桃 (3) and 十 (10) give "3_10".
    /// </summary>
    private static string 生成卡牌键(扑克牌花色 花色, 扑克牌点数 点数)
    {
        return $"{(int)花色}_{(int)点数}";
    }

    /// <summary>
    /// Equality depends only on suit and rank, which lets Contains, Distinct and dictionary keys
    /// treat equal cards as one.
    /// </summary>
    [Serializable]
    public struct 扑克牌数据 : IEquatable<扑克牌数据>
    {
        public 扑克牌花色 花色;
        public 扑克牌点数 点数;

        public 扑克牌数据(扑克牌花色 花色, 扑克牌点数 点数)
        {
            this.花色 = 花色;
            this.点数 = 点数;
        }

        public bool Equals(扑克牌数据 other)
        {
            return 花色 == other.花色 && 点数 == other.点数;
        }

        public override bool Equals(object obj)
        {
            return obj is 扑克牌数据 其他 && Equals(其他);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (int)花色;
                hash = hash * 31 + (int)点数;
                return hash;
            }
        }
    }

    public enum 扑克牌花色
    {
        红桃,
        方片,
        梅花,
        黑桃,
        王
    }

    /// <summary>
    /// Starting at A = 1 makes ranks 1–13 equal their face value. The jokers follow as 14 and 15.
    /// </summary>
    public enum 扑克牌点数
    {
        A = 1,
        二,
        三,
        四,
        五,
        六,
        七,
        八,
        九,
        十,
        J,
        Q,
        K,
        小王,
        大王
    }

    [Serializable]
    public class 卡牌素材配置
    {
        public 扑克牌花色 花色;
        public 扑克牌点数 点数;
        public Sprite 卡面;
    }

    [Serializable]
    public class 品质需求配置
    {
        public int 目标品质 = 8;

        [Header("目标与牌池")]
        public bool 使用整副牌堆 = true;
        public List<扑克牌数据> 目标卡牌列表 = new List<扑克牌数据>();
        public List<扑克牌数据> 可抽取卡牌列表 = new List<扑克牌数据>();

        [Header("翻牌配置")]
        public bool 基础抽牌等于目标张数 = true;
        public int 基础抽牌张数;
        public int 单张翻牌花费;
        public int 额外抽牌张数 = 2;
        public int 额外抽牌单张花费;

        /// <summary>
        /// FormerlySerializedAs loads data saved under the old field names. These values then serve
        /// as fallbacks for the targets and costs.
        /// </summary>
        [HideInInspector, FormerlySerializedAs("需求花色")]
        public 扑克牌花色 旧版需求花色 = 扑克牌花色.红桃;
        [HideInInspector, FormerlySerializedAs("需求点数")]
        public 扑克牌点数 旧版需求点数 = 扑克牌点数.四;
        [HideInInspector, FormerlySerializedAs("单次花费")]
        public int 旧版单次花费 = 5000;
        [HideInInspector, FormerlySerializedAs("额外抽一组附加花费")]
        public int 旧版额外抽一组附加花费 = 5000;

        public bool 是否匹配(扑克牌数据 卡牌)
        {
            return 获取目标卡牌列表().Contains(卡牌);
        }

        /// <summary>
        /// Each target must appear in the draw at least as many times as it is listed. An empty
        /// draw or an empty target list counts as a miss.
        /// </summary>
        public bool 是否全部命中(IReadOnlyList<扑克牌数据> 抽到的卡牌)
        {
            if (抽到的卡牌 == null || 抽到的卡牌.Count == 0) return false;

            var 目标卡牌 = 获取目标卡牌列表();
            if (目标卡牌.Count == 0) return false;

            var 抽到统计 = 统计卡牌数量(抽到的卡牌);
            var 需求统计 = 统计卡牌数量(目标卡牌);
            foreach (var 需求 in 需求统计)
            {
                if (!抽到统计.TryGetValue(需求.Key, out int 数量) || 数量 < 需求.Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each drawn copy can satisfy only one target entry, so a duplicated target needs
        /// duplicated draws.
        /// </summary>
        public List<扑克牌数据> 获取命中的目标卡牌(IReadOnlyList<扑克牌数据> 抽到的卡牌)
        {
            if (抽到的卡牌 == null || 抽到的卡牌.Count == 0)
                return new List<扑克牌数据>();

            var 抽到统计 = 统计卡牌数量(抽到的卡牌);
            var 结果 = new List<扑克牌数据>();
            var 目标卡牌 = 获取目标卡牌列表();

            for (int i = 0; i < 目标卡牌.Count; i++)
            {
                if (抽到统计.TryGetValue(目标卡牌[i], out int 数量) && 数量 > 0)
                {
                    抽到统计[目标卡牌[i]] = 数量 - 1;
                    结果.Add(目标卡牌[i]);
                }
            }

            return 结果;
        }

        public List<扑克牌数据> 获取目标卡牌列表()
        {
            确保列表已初始化();
            return 目标卡牌列表.Where(是否有效卡牌).ToList();
        }

        /// <summary>
        /// Whole-deck mode adds the jokers if any target or configured pool card is a joker.
        /// Otherwise the valid configured cards are used, and an empty result falls back to the
        /// 52-card deck.
        /// </summary>
        public List<扑克牌数据> 获取可抽取卡牌列表()
        {
            确保列表已初始化();

            if (使用整副牌堆)
            {
                bool 含王 = 获取目标卡牌列表().Any(x => x.花色 == 扑克牌花色.王) ||
                            可抽取卡牌列表.Any(x => x.花色 == 扑克牌花色.王);
                return 获取整副牌堆(含王);
            }

            var 可抽卡牌 = 可抽取卡牌列表.Where(是否有效卡牌).ToList();
            return 可抽卡牌.Count > 0 ? 可抽卡牌 : 获取整副牌堆(false);
        }

        /// <summary>
        /// For example, 3 valid targets with the flag on give 3. With the flag off, the field wins
        /// if positive, then the global value, and the result is never below 1.
        /// </summary>
        public int 获取基础抽牌数量(int 全局默认抽牌数)
        {
            int 目标数量 = 获取目标卡牌列表().Count;
            if (基础抽牌等于目标张数 && 目标数量 > 0) return 目标数量;
            return Mathf.Max(1, 基础抽牌张数 > 0 ? 基础抽牌张数 : 全局默认抽牌数);
        }

        /// <summary>
        /// A positive configured count is used only when 基础抽牌等于目标张数 is off.
        /// </summary>
        public int 获取额外抽牌数量(int 全局默认额外抽牌数)
        {
            if (基础抽牌等于目标张数) return 2;
            if (额外抽牌张数 > 0) return 额外抽牌张数;
            if (全局默认额外抽牌数 > 0) return 全局默认额外抽牌数;
            return 2;
        }

        /// <summary>
        /// The configured cost is scaled by 0.65 and rounded, so 5000 becomes 3250. The result is
        /// at least 1.
        /// </summary>
        public int 获取单张基础花费()
        {
            int 原始花费 = 单张翻牌花费 > 0 ? 单张翻牌花费 : Mathf.Max(1, 旧版单次花费);
            return Mathf.Max(1, Mathf.RoundToInt(原始花费 * 0.65f));
        }

        /// <summary>
        /// Fallback order is the configured extra cost, then the legacy add-on cost, then the base
        /// cost, then the legacy single cost.
        /// </summary>
        public int 获取单张额外花费()
        {
            int 原始花费 = 额外抽牌单张花费 > 0
                ? 额外抽牌单张花费
                : (旧版额外抽一组附加花费 > 0 ? 旧版额外抽一组附加花费 : (单张翻牌花费 > 0 ? 单张翻牌花费 : Mathf.Max(1, 旧版单次花费)));
            return Mathf.Max(1, Mathf.RoundToInt(原始花费 * 0.65f));
        }

        /// <summary>
        /// Fills only empty lists and non-positive numbers, so values set in the inspector survive.
        /// The base cost is filled before the extra cost because the extra cost reads it. With
        /// quality 8 both come out at 5000.
        /// </summary>
        public void 补齐旧版字段(List<扑克牌数据> 默认目标卡牌, List<扑克牌数据> 默认可抽卡牌, int 默认基础抽牌数, int 默认额外抽牌数, int 默认单张花费)
        {
            确保列表已初始化();

            if (目标卡牌列表.Count == 0)
            {
                if (默认目标卡牌 != null && 默认目标卡牌.Count > 0)
                {
                    目标卡牌列表 = new List<扑克牌数据>(默认目标卡牌);
                }
                else
                {
                    目标卡牌列表.Add(new 扑克牌数据(旧版需求花色, 旧版需求点数));
                }
            }

            if (可抽取卡牌列表.Count == 0 && 默认可抽卡牌 != null && 默认可抽卡牌.Count > 0)
            {
                可抽取卡牌列表 = new List<扑克牌数据>(默认可抽卡牌);
            }

            if (基础抽牌张数 <= 0) 基础抽牌张数 = Mathf.Max(1, 默认基础抽牌数);
            if (额外抽牌张数 <= 0) 额外抽牌张数 = Mathf.Max(1, 默认额外抽牌数);
            if (单张翻牌花费 <= 0) 单张翻牌花费 = Mathf.Max(1, 默认单张花费, 旧版单次花费);
            if (额外抽牌单张花费 <= 0) 额外抽牌单张花费 = Mathf.Max(1, 单张翻牌花费, 旧版额外抽一组附加花费);
        }

        /// <summary>
        /// Guards against the lists being null before the methods that read them.
        /// </summary>
        private void 确保列表已初始化()
        {
            if (目标卡牌列表 == null) 目标卡牌列表 = new List<扑克牌数据>();
            if (可抽取卡牌列表 == null) 可抽取卡牌列表 = new List<扑克牌数据>();
        }
    }
}

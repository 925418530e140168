/*
 * A ScriptableObject table of per-affix settings, loaded from Resources and cached in a static
 * field. Lookups match names exactly, using an ordinal comparison. When a name is not in the
 * table, a few hardcoded fallback entries cover specific names, and any other name gets null.
 * 应用到词条 first runs 应用前置配置 to copy the description, unique flag, forging slot and optional quality
 * onto a 词条base, then rolls each enabled numeric range onto it. 是否唯一词条 keeps a per-name cache of
 * unique flags and clears it whenever the cached config object changes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 统一管理词条驱动参数的配置表。
/// 这些参数都会继续写进词条实例里，由对应玩法逻辑自己读取。
/// </summary>
[CreateAssetMenu(fileName = "词条数值范围配置", menuName = "游戏配置/词条数值范围配置")]
public class 词条数值范围配置 : ScriptableObject
{
    /// <summary>
    /// Unity serializes enum fields by their integer value, so inserting a member before existing
    /// ones would shift the pool stored in saved assets.
    /// </summary>
    public enum 词条池枚举
    {
        未分类 = 0,
        武器通用 = 1,
        武器剑,
        武器斧,
        武器长柄,
        武器法杖,
        武器弓,
        饰品,
        副手,
        负面,
        锻造物理池,
        锻造魔法池,
        锻造辅助池,
        锻造火焰池,
        锻造冰霜池,
        锻造雷电池,
        锻造黑暗池,
        锻造神圣池
    }

    /// <summary>
    /// Affixes named here never receive the table's 游戏描述, and 应用前置配置 sets their description to an
    /// empty string instead.
    /// </summary>
    private static readonly HashSet<string> 禁止写入统一游戏描述词条 = new HashSet<string>(System.StringComparer.Ordinal)
    {
        "武器词条_奎托斯之魂",
        "武器词条_梅林之魂",
        "武器词条_太阳之魂",
        "武器词条_雪女之魂",
        "武器词条_索尔之魂",
        "武器词条_天使之魂",
        "武器词条_堕天使之魂"
    };

    [System.Serializable]
    public class 词条范围项
    {
        public string 词条名称;

        [Tooltip("用于手工标记这条词条应该归属到哪个随机词条池，方便策划按描述进行分配。")]
        public 词条池枚举 词条池;

        [TextArea]
        public string 词条池备注;

        [TextArea]
        public string 游戏描述;
        public string 影响参数;
        public bool 唯一词条;

        [Tooltip("锻造词条部位限制：通用表示任意装备都可出现")]
        public 词条base.锻造词条部位 锻造部位;

        /// <summary>
        /// Each value below is applied only when its matching 覆盖 flag is set; otherwise the
        /// instance keeps the value it already has.
        /// </summary>
        public bool 覆盖品质;
        /// <summary>
        /// 应用前置配置 clamps this to 1..7, so 9 becomes 7 and 0 becomes 1.
        /// </summary>
        public int 品质值 = 1;
        public string 品质说明;

        public bool 覆盖属性增伤百分比;
        /// <summary>
        /// The x and y bounds may be entered in either order, because 随机浮点 takes their min and max.
        /// </summary>
        public Vector2 属性增伤百分比范围 = new Vector2(0.03f, 0.06f);
        public string 属性增伤百分比说明;

        public bool 覆盖吸血衰减率;
        public Vector2 吸血衰减率范围 = new Vector2(0.01f, 0.05f);
        public string 吸血衰减率说明;

        public bool 覆盖自定义浮点一;
        public Vector2 自定义浮点一范围 = new Vector2(0.03f, 0.06f);
        public string 自定义浮点一说明;

        public bool 覆盖自定义浮点二;
        public Vector2 自定义浮点二范围 = new Vector2(0.03f, 0.06f);
        public string 自定义浮点二说明;

        public bool 覆盖额外获得数量;
        /// <summary>
        /// This is an inclusive integer range, so (1,1) always yields 1 and (1,3) yields 1, 2 or 3.
        /// </summary>
        public Vector2Int 额外获得数量范围 = new Vector2Int(1, 1);
        public string 额外获得数量说明;
    }

    public const string 默认资源路径 = "词条数值范围配置";
    public const string 补充资源路径 = "词条数值范围配置_缺失补充";
    /// <summary>
    /// If every load returns null, this stays null and each later call to 获取配置 tries loading again.
    /// </summary>
    private static 词条数值范围配置 _缓存;
    private static readonly Dictionary<string, bool> _唯一词条结果缓存 = new Dictionary<string, bool>(System.StringComparer.Ordinal);
    private static 词条数值范围配置 _唯一词条缓存来源;

    public List<词条范围项> 词条范围列表 = new List<词条范围项>();

    /// <summary>
    /// Loading tries the default path, then the "配置/" subfolder, then the supplementary asset under
    /// both paths. The supplementary asset is used only when the main asset is missing, and its
    /// entries are not merged with it.
    /// </summary>
    public static 词条数值范围配置 获取配置()
    {
        if (_缓存 != null)
        {
            return _缓存;
        }

        词条数值范围配置 资源 = Resources.Load<词条数值范围配置>(默认资源路径);
        if (资源 == null)
        {
            资源 = Resources.Load<词条数值范围配置>("配置/词条数值范围配置");
        }

        if (资源 == null)
        {
            词条数值范围配置 补充资源 = Resources.Load<词条数值范围配置>(补充资源路径);
            if (补充资源 == null)
            {
                补充资源 = Resources.Load<词条数值范围配置>("配置/词条数值范围配置_缺失补充");
            }

            _缓存 = 补充资源;
            return _缓存;
        }

        _缓存 = 资源;
        return _缓存;
    }

    /// <summary>
    /// Returns the first entry whose name matches exactly, case-sensitive, so later duplicates are
    /// ignored and null or empty-named entries are skipped.
    /// </summary>
    public 词条范围项 获取词条范围项(string 词条名称)
    {
        if (string.IsNullOrEmpty(词条名称) || 词条范围列表 == null)
        {
            return null;
        }

        for (int i = 0; i < 词条范围列表.Count; i++)
        {
            var 范围 = 词条范围列表[i];
            if (范围 == null || string.IsNullOrEmpty(范围.词条名称))
            {
                continue;
            }

            if (string.Equals(范围.词条名称, 词条名称, System.StringComparison.Ordinal))
            {
                return 范围;
            }
        }

        // For unmatched names this builds a new fallback object on every call, or returns null, so
        // edits to the result are not kept between calls.
        return 创建兜底范围项(词条名称);
    }

    /// <summary>
    /// 根据词条名称直接读取词条配置表中的唯一词条标记。
    /// 这样代码不需要再额外连接一套唯一词条名单。
    /// </summary>
    public static bool 是否唯一词条(string 词条名称)
    {
        if (string.IsNullOrWhiteSpace(词条名称))
        {
            return false;
        }

        词条数值范围配置 当前配置 = 获取配置();
        if (当前配置 == null)
        {
            return false;
        }

        // A reference comparison spots a different asset and drops results computed from the old
        // one.
        if (!ReferenceEquals(_唯一词条缓存来源, 当前配置))
        {
            _唯一词条缓存来源 = 当前配置;
            _唯一词条结果缓存.Clear();
        }

        bool 结果;
        if (_唯一词条结果缓存.TryGetValue(词条名称, out 结果))
        {
            return 结果;
        }

        var 范围 = 当前配置.获取词条范围项(词条名称);
        结果 = 范围 != null && 范围.唯一词条;
        // Both true and false results are stored, including false for names with no entry, so each
        // name is looked up only once per config.
        _唯一词条结果缓存[词条名称] = 结果;
        return 结果;
    }

    /// <summary>
    /// 按随机词条池读取所有词条实例。
    /// </summary>
    public List<词条范围项> 获取指定词条池列表(词条池枚举 词条池)
    {
        // Returns a new list on each call, but it holds the table's own entry objects, so changing
        // an entry changes the config.
        List<词条范围项> 结果 = new List<词条范围项>();
        if (词条范围列表 == null)
        {
            return 结果;
        }

        for (int i = 0; i < 词条范围列表.Count; i++)
        {
            var 范围 = 词条范围列表[i];
            if (范围 == null || 范围.词条池 != 词条池)
            {
                continue;
            }

            结果.Add(范围);
        }

        return 结果;
    }

    /// <summary>
    /// 给策划看的词条池中文名，避免后续还要去翻枚举定义。
    /// </summary>
    public static string 获取词条池显示名(词条池枚举 词条池)
    {
        // 未分类 and any value not listed, including integers cast to the enum, fall through to
        // "未分类".
        switch (词条池)
        {
            case 词条池枚举.武器通用:
                return "武器通用池";
            case 词条池枚举.武器剑:
                return "武器-剑池";
            case 词条池枚举.武器斧:
                return "武器-斧池";
            case 词条池枚举.武器长柄:
                return "武器-长柄池";
            case 词条池枚举.武器法杖:
                return "武器-法杖池";
            case 词条池枚举.武器弓:
                return "武器-弓池";
            case 词条池枚举.饰品:
                return "饰品池";
            case 词条池枚举.副手:
                return "副手池";
            case 词条池枚举.负面:
                return "负面池";
            case 词条池枚举.锻造物理池:
                return "锻造-物理池";
            case 词条池枚举.锻造魔法池:
                return "锻造-魔法池";
            case 词条池枚举.锻造辅助池:
                return "锻造-辅助池";
            case 词条池枚举.锻造火焰池:
                return "锻造-火焰池";
            case 词条池枚举.锻造冰霜池:
                return "锻造-冰霜池";
            case 词条池枚举.锻造雷电池:
                return "锻造-雷电池";
            case 词条池枚举.锻造黑暗池:
                return "锻造-黑暗池";
            case 词条池枚举.锻造神圣池:
                return "锻造-神圣池";
            default:
                return "未分类";
        }
    }

    /// <summary>
    /// 在词条实例还未写字段之前就应用配置层的通用设置。
    /// 这样模板实例化的词条能约束描述、唯一标记、锻造部位，开启覆盖品质时还会固定品质。
    /// </summary>
    public void 应用前置配置(词条base 词条)
    {
        if (词条 == null)
        {
            return;
        }

        词条范围项 范围 = 获取词条范围项(词条.词条名称);
        if (范围 == null)
        {
            return;
        }

        // Three cases: a non-empty description for a name not in the blocked set overwrites the
        // text, a blocked name is always blanked even if the table has text, and otherwise the
        // existing description is left alone.
        if (!string.IsNullOrEmpty(范围.游戏描述) && !禁止写入统一游戏描述词条.Contains(词条.词条名称))
        {
            词条.词条描述 = 范围.游戏描述;
        }
        else if (禁止写入统一游戏描述词条.Contains(词条.词条名称))
        {
            词条.词条描述 = string.Empty;
        }

        // These two fields are always overwritten, even from fallback entries, which carry false
        // and the enum's default slot.
        词条.唯一词条 = 范围.唯一词条;
        词条.锻造部位 = 范围.锻造部位;
        if (范围.覆盖品质)
        {
            词条.品质 = Mathf.Clamp(范围.品质值, 1, 7);
        }
    }

    public void 应用到词条(词条base 词条)
    {
        if (词条 == null)
        {
            return;
        }

        词条范围项 范围 = 获取词条范围项(词条.词条名称);
        if (范围 == null)
        {
            return;
        }

        // Runs before the rolls; it repeats the lookup, and for fallback names that builds an
        // equal but separate entry.
        应用前置配置(词条);

        if (范围.覆盖属性增伤百分比)
        {
            词条.属性增伤百分比 = 随机浮点(范围.属性增伤百分比范围);
        }

        if (范围.覆盖吸血衰减率)
        {
            词条.吸血衰减率 = 随机浮点(范围.吸血衰减率范围);
        }

        if (范围.覆盖自定义浮点一)
        {
            词条.自定义浮点一 = 随机浮点(范围.自定义浮点一范围);
        }

        if (范围.覆盖自定义浮点二)
        {
            词条.自定义浮点二 = 随机浮点(范围.自定义浮点二范围);
        }

        if (范围.覆盖额外获得数量)
        {
            词条.额外获得数量 = 随机整数(范围.额外获得数量范围);
        }
    }

    private static float 随机浮点(Vector2 范围)
    {
        float 最小值 = Mathf.Min(范围.x, 范围.y);
        float 最大值 = Mathf.Max(范围.x, 范围.y);
        // Float Random.Range can return either bound. Equal bounds skip the roll, and (0.06, 0.03)
        // is rolled as 0.03..0.06.
        return Mathf.Approximately(最小值, 最大值) ? 最小值 : Random.Range(最小值, 最大值);
    }

    private static int 随机整数(Vector2Int 范围)
    {
        int 最小值 = Mathf.Min(范围.x, 范围.y);
        int 最大值 = Mathf.Max(范围.x, 范围.y);
        // Integer Random.Range excludes its upper bound, hence the +1: (1,3) calls Range(1,4) and
        // gets 1, 2 or 3.
        return 最小值 == 最大值 ? 最小值 : Random.Range(最小值, 最大值 + 1);
    }

    /// <summary>
    /// 兜底范围项只在配置表里找不到对应词条时补一套示例参数。
    /// 这样引用关联的词条仍然能直接运行，不会因为没有编辑器配置就报错。
    /// </summary>
    private static 词条范围项 创建兜底范围项(string 词条名称)
    {
        // Only these names have fallbacks. Fallback entries leave 游戏描述 empty, so descriptions stay
        // untouched except for the blocked names, which include the first three cases.
        switch (词条名称)
        {
            case "武器词条_太阳之魂":
            case "武器词条_天使之魂":
            case "武器词条_堕天使之魂":
                return new 词条范围项
                {
                    词条名称 = 词条名称,
                    覆盖属性增伤百分比 = true,
                    属性增伤百分比范围 = new Vector2(0.15f, 0.45f),
                    属性增伤百分比说明 = "唯一随机主数值"
                };
            case "武器词条_献祭仪式":
            case "武器词条_祷告仪式":
                return new 词条范围项
                {
                    词条名称 = 词条名称,
                    覆盖属性增伤百分比 = true,
                    属性增伤百分比范围 = new Vector2(0.1f, 0.3f),
                    属性增伤百分比说明 = "第一个随机百分比",
                    覆盖自定义浮点一 = true,
                    自定义浮点一范围 = new Vector2(0.1f, 0.3f),
                    自定义浮点一说明 = "第二个随机百分比",
                    覆盖自定义浮点二 = true,
                    自定义浮点二范围 = new Vector2(0.2f, 0.4f),
                    自定义浮点二说明 = "第三个随机百分比"
                };
            case "饰品_狂怒之戒":
                return new 词条范围项
                {
                    词条名称 = 词条名称,
                    覆盖属性增伤百分比 = true,
                    属性增伤百分比范围 = new Vector2(0.15f, 0.25f),
                    属性增伤百分比说明 = "低血加攻"
                };
            default:
                return null;
        }
    }
}

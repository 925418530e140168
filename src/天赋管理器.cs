/*
 * Builds, caches and queries per-career talent data: each career's TalentGraph nodes become
 * inactive child GameObjects carrying 天赋 components, and each node's first two stat mods are
 * mapped onto the talent's primary and extra bonus fields. Query methods get a career's list
 * through 获取职业最终天赋 and pair talent i with entry i of the character's 天赋 point list, clamping
 * points to the talent's maximum. Name-based query results are memoised in dictionaries that are
 * cleared on the first query of each new frame. A taunt path sums special-talent chances, rolls
 * once, and applies taunt to opposing characters within a radius.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class 天赋管理器 : MonoBehaviour
{
    // 单例
    private static 天赋管理器 _instance;
    /// <summary>
    /// The getter falls back to 获取或查找实例 while nothing is assigned; because _instance is a
    /// UnityEngine.Object, a destroyed instance also compares equal to null and triggers the lookup
    /// again.
    /// </summary>
    public static 天赋管理器 Instance
    {
        get
        {
            if (_instance == null) _instance = 获取或查找实例();
            return _instance;
        }
        set => _instance = value;
    }

    public 天赋UI 天赋UI;
    public Transform 天赋提示框;
    public GameObject 天赋项;
    public TalentGraph 当前天赋图;
    public List<Material> 图标材质 = new List<Material>();

    /// <summary>
    /// Holds the list last passed to 应用图形天赋; 获取职业最终天赋 uses it as a fallback when the career matches
    /// 当前天赋图.
    /// </summary>
    private List<天赋> 当前天赋列表 = new List<天赋>();
    /// <summary>
    /// Per-career list built from a graph. 应用图形天赋 replaces an entry, and 获取职业最终天赋 drops and
    /// rebuilds an entry when sampling finds destroyed talent objects.
    /// </summary>
    private Dictionary<character.职业, List<天赋>> 职业天赋缓存 = new Dictionary<character.职业, List<天赋>>();
    /// <summary>
    /// Keeps each career's hidden parent object so that a rebuild can destroy the previous talent
    /// objects before creating new ones.
    /// </summary>
    private Dictionary<character.职业, GameObject> 职业天赋容器缓存 = new Dictionary<character.职业, GameObject>();
    /// <summary>
    /// This cache is static, unlike the other caches, so node counts outlive a single manager
    /// instance. 获取职业天赋节点数 uses only positive counts from it.
    /// </summary>
    private static Dictionary<character.职业, int> 职业节点数缓存 = new Dictionary<character.职业, int>();

    // 每帧查询缓存
    private int _查询缓存帧 = -1;
    /// <summary>
    /// Each query cache is keyed by 构建查询缓存键 and stays valid only for the frame stored in _查询缓存帧.
    /// </summary>
    private readonly Dictionary<string, int> _天赋点数查询缓存 = new Dictionary<string, int>();
    private readonly Dictionary<string, float> _天赋浮点查询缓存 = new Dictionary<string, float>();
    private readonly Dictionary<string, int> _天赋整数查询缓存 = new Dictionary<string, int>();
    private readonly Dictionary<string, float> _天赋后缀浮点查询缓存 = new Dictionary<string, float>();
    private readonly Dictionary<string, bool> _技能特殊存在查询缓存 = new Dictionary<string, bool>();
    private readonly Dictionary<string, float> _技能特殊浮点查询缓存 = new Dictionary<string, float>();
    private readonly Dictionary<string, int> _技能特殊整数查询缓存 = new Dictionary<string, int>();

    /// <summary>
    /// 计算技能天赋加成 accumulates this struct. The ratio fields are fractions, so 0.1 means ten percent.
    /// </summary>
    public struct 技能天赋加成
    {
        public int 增加子弹数量;
        public float 消耗减少比例;
        public float 存在时间加成比例;
        public float 伤害加成比例;
        public int 穿透增加;
        public float 冷却减少比例;
    }

    private void Awake()
    {
        // Any instance that wakes assigns itself, so the last one to run Awake replaces an earlier
        // instance.
        Instance = this;
    }

    /// <summary>
    /// 每帧首次查询时清空查询缓存
    /// </summary>
    private void 刷新查询缓存()
    {
        int 当前帧 = Time.frameCount;
        // Repeat calls in the same frame return here and keep the caches, so a point change made
        // mid-frame shows only from the next frame on.
        if (_查询缓存帧 == 当前帧) return;
        _查询缓存帧 = 当前帧;
        _天赋点数查询缓存.Clear();
        _天赋浮点查询缓存.Clear();
        _天赋整数查询缓存.Clear();
        _天赋后缀浮点查询缓存.Clear();
        _技能特殊存在查询缓存.Clear();
        _技能特殊浮点查询缓存.Clear();
        _技能特殊整数查询缓存.Clear();
    }

    private static string 构建查询缓存键(character 角色, string 标识, string 查询类型)
    {
        // Every caller rejects a null character first, so this branch is not reached from them.
        if (角色 == null) return string.Empty;
        // The key has the form "type|instanceId|name", which keeps equal names apart across query
        // kinds and across characters.
        return string.Format("{0}|{1}|{2}", 查询类型, 角色.GetInstanceID(), 标识);
    }

    /// <summary>
    /// 查找场景中的实例（包括未激活对象）
    /// </summary>
    public static 天赋管理器 获取或查找实例()
    {
        if (_instance != null) return _instance;
        // FindObjectsOfTypeAll also returns inactive objects and assets such as prefabs. The
        // scene.IsValid check keeps only an instance that lives in a scene, and the method returns
        // null when none qualifies.
        天赋管理器[] 全部实例 = Resources.FindObjectsOfTypeAll<天赋管理器>();
        if (全部实例 == null || 全部实例.Length == 0) return null;
        for (int i = 0; i < 全部实例.Length; i++)
        {
            天赋管理器 实例 = 全部实例[i];
            if (实例 == null) continue;
            if (实例.gameObject.scene.IsValid())
            {
                _instance = 实例;
                break;
            }
        }
        return _instance;
    }

    /// <summary>
    /// A list built from the graph replaces the career's cache only if it has at least one entry.
    /// Building destroys that career's old container, so talents cached earlier for it become
    /// destroyed objects.
    /// </summary>
    public void 应用图形天赋(TalentGraph graph, List<天赋> 列表)
    {
        当前天赋图 = graph;
        当前天赋列表 = 列表 ?? new List<天赋>();
        if (graph != null)
        {
            List<天赋> 构建列表 = 从图构建天赋列表(graph);
            if (构建列表 != null && 构建列表.Count > 0)
            {
                职业天赋缓存[graph.career] = 构建列表;
                职业节点数缓存[graph.career] = 构建列表.Count;
            }
        }
    }

    public int 获取职业天赋节点数(character.职业 职业)
    {
        // Lookup order: cached count, then cached list size, then the current graph's node count,
        // then a loaded graph, else 0. Graph counts include null or id-less nodes, because
        // building turns those into null entries.
        if (职业节点数缓存.TryGetValue(职业, out int 节点数) && 节点数 > 0) return 节点数;

        if (职业天赋缓存.TryGetValue(职业, out List<天赋> 缓存列表) && 缓存列表 != null && 缓存列表.Count > 0)
        {
            职业节点数缓存[职业] = 缓存列表.Count;
            return 缓存列表.Count;
        }

        if (当前天赋图 != null && 当前天赋图.career == 职业 && 当前天赋图.nodes != null)
        {
            职业节点数缓存[职业] = 当前天赋图.nodes.Count;
            return 当前天赋图.nodes.Count;
        }

        TalentGraph 图 = TalentGraphRuntime.LoadGraphByCareer(职业);
        if (图 != null && 图.nodes != null)
        {
            职业节点数缓存[职业] = 图.nodes.Count;
            return 图.nodes.Count;
        }
        return 0;
    }

    public List<天赋> 获取职业最终天赋(character.职业 职业)
    {
        // Resolution order: a valid cached list, then the stored current list if its graph matches
        // the career, then a fresh build from the loaded graph, else the stored current list as it
        // is.
        if (职业天赋缓存.TryGetValue(职业, out List<天赋> 缓存列表) && 缓存列表 != null && 缓存列表.Count > 0)
        {
            if (缓存列表有效(缓存列表)) return 缓存列表;
            // Removing the stale entry lets the later branches rebuild it and store the new list
            // back into the cache.
            职业天赋缓存.Remove(职业);
            Debug.LogWarning($"[天赋管理器] 职业{职业}的天赋缓存已失效（对象被销毁），正在重建...");
        }

        if (当前天赋图 != null && 当前天赋图.career == 职业 && 当前天赋列表 != null && 当前天赋列表.Count > 0 && 缓存列表有效(当前天赋列表))
        {
            return 当前天赋列表;
        }

        TalentGraph 图 = TalentGraphRuntime.LoadGraphByCareer(职业);
        if (图 != null && 图.nodes != null && 图.nodes.Count > 0)
        {
            List<天赋> 构建列表 = 从图构建天赋列表(图);
            if (构建列表 != null && 构建列表.Count > 0)
            {
                职业天赋缓存[职业] = 构建列表;
                职业节点数缓存[职业] = 构建列表.Count;
                return 构建列表;
            }
        }
        return 当前天赋列表;
    }

    /// <summary>
    /// 抽样检查列表中的天赋对象是否已被销毁
    /// </summary>
    private bool 缓存列表有效(List<天赋> 列表)
    {
        if (列表 == null || 列表.Count == 0) return false;
        int 已销毁数 = 0;
        // Five samples are taken: first, quarter, half, three quarters and last. With Count 10
        // these are 0, 2, 5, 7 and 9; with Count 1 all five are 0.
        int[] 抽样索引 = { 0, 列表.Count / 4, 列表.Count / 2, 列表.Count * 3 / 4, 列表.Count - 1 };
        foreach (int 索引 in 抽样索引)
        {
            if (索引 < 0 || 索引 >= 列表.Count) continue;
            天赋 t = 列表[索引];
            // A reference that is not null but compares equal to null is a destroyed Unity object.
            // Real null entries, which are placeholders for invalid nodes, are not counted.
            if (!ReferenceEquals(t, null) && t == null) 已销毁数++;
        }
        return 已销毁数 == 0;
    }

    private List<天赋> 从图构建天赋列表(TalentGraph graph)
    {
        if (graph == null || graph.nodes == null) return null;

        // The result keeps node order one-to-one, so result index i is also the index into a
        // character's point list.
        List<天赋> 结果 = new List<天赋>();

        // 销毁旧容器
        if (职业天赋容器缓存.TryGetValue(graph.career, out GameObject 旧容器) && 旧容器 != null)
        {
            // Destroy is deferred to the end of the frame, so the old objects still exist during
            // the rest of this call.
            Destroy(旧容器);
            职业天赋容器缓存.Remove(graph.career);
        }

        GameObject 容器 = new GameObject($"_动态天赋容器_{graph.career}");
        容器.transform.SetParent(transform);
        // The container is inactive, so the 天赋 components on its children are not active in the
        // scene.
        容器.SetActive(false);
        职业天赋容器缓存[graph.career] = 容器;

        foreach (TalentNode 节点 in graph.nodes)
        {
            if (节点 == null || string.IsNullOrEmpty(节点.id))
            {
                // A null placeholder keeps later indexes aligned with the nodes.
                结果.Add(null);
                continue;
            }

            GameObject 节点对象 = new GameObject(节点.id);
            节点对象.transform.SetParent(容器.transform);
            天赋 t = 节点对象.AddComponent<天赋>();
            t.天赋名称 = 节点.id;
            t.当前点数 = 0;
            // A maxRank or cost below 1 is raised to 1. For example, maxRank 0 gives 最大点数 1.
            t.最大点数 = Mathf.Max(1, 节点.maxRank);
            t.要求天赋点数 = Mathf.Max(1, 节点.cost);
            t.环级 = 节点.tier;
            t.等级要求 = 0;
            t.对应技能名 = 节点.skillName;
            // A skill node without a skillName uses its title key as the skill name it targets.
            if (string.IsNullOrEmpty(t.对应技能名) && 节点.type == TalentNodeType.Skill)
            {
                t.对应技能名 = 节点.titleLocKey;
            }
            t.标题本地化Key = 节点.titleLocKey;
            t.天赋描述 = 节点.descLocKey;
            t.图标 = 节点.icon;
            // This type comes from the node, but the mod mapping below can overwrite it.
            t.类型 = 节点.type == TalentNodeType.Attribute ? 天赋.天赋类型.属性加成
                : 节点.type == TalentNodeType.Skill ? 天赋.天赋类型.技能加成
                : 天赋.天赋类型.其他;

            // Only mods[0] and mods[1] are read. The first fills the primary fields and the second
            // fills the 额外 fields.
            if (节点.mods != null && 节点.mods.Length != 0)
            {
                MapStatModToTalent(节点.mods[0], t);
                if (节点.mods.Length > 1)
                {
                    MapStatModToTalentExtra(节点.mods[1], t);
                }
            }
            结果.Add(t);
        }
        return 结果;
    }

    /// <summary>
    /// 除固定值属性外，其余属性一律按百分比处理
    /// </summary>
    private static bool 应强制按百分比(天赋.天赋加成属性 attr)
    {
        // Listed attributes keep flat values. Every other attribute is stored as a percentage even
        // when its mod is flat.
        switch (attr)
        {
            case 天赋.天赋加成属性.技能等级上限:
            case 天赋.天赋加成属性.防御:
            case 天赋.天赋加成属性.物理伤害:
            case 天赋.天赋加成属性.魔法伤害:
            case 天赋.天赋加成属性.火焰掌握:
            case 天赋.天赋加成属性.冰霜掌握:
            case 天赋.天赋加成属性.神圣掌握:
            case 天赋.天赋加成属性.黑暗掌握:
            case 天赋.天赋加成属性.雷电掌握:
            case 天赋.天赋加成属性.毒掌握:
            case 天赋.天赋加成属性.宠物掌握:
                return false;
            default:
                return true;
        }
    }

    private static float 固定值转百分比(天赋 t)
    {
        // When a flat mod is forced to a percentage, its value is dropped and replaced by 0.02 per
        // point for tier 1 or lower (or a null talent), or 0.01 above tier 1.
        if (t == null || t.环级 > 1) return 0.01f;
        return 0.02f;
    }

    /// <summary>
    /// 较小的固定值按倍率放大（防御300倍，伤害与掌握200倍）
    /// </summary>
    private static float 换算固定值(天赋.天赋加成属性 attr, float 数值, bool isPercent)
    {
        // Values that are percentages, not positive, or above 20 pass through unchanged. For
        // example, defense 2 becomes 600, physical damage 1.5 becomes 300, and defense 25 stays
        // 25.
        if (isPercent || 数值 <= 0f || 数值 > 20f) return 数值;
        switch (attr)
        {
            case 天赋.天赋加成属性.防御:
                return 数值 * 300f;
            case 天赋.天赋加成属性.物理伤害:
            case 天赋.天赋加成属性.魔法伤害:
            case 天赋.天赋加成属性.火焰掌握:
            case 天赋.天赋加成属性.冰霜掌握:
            case 天赋.天赋加成属性.神圣掌握:
            case 天赋.天赋加成属性.黑暗掌握:
            case 天赋.天赋加成属性.雷电掌握:
            case 天赋.天赋加成属性.毒掌握:
            case 天赋.天赋加成属性.宠物掌握:
                return 数值 * 200f;
            default:
                return 数值;
        }
    }

    private static bool 尝试映射属性(StatType stat, out 天赋.天赋加成属性 attr)
    {
        // Returns false and 无 for skill-related stats, which the callers then handle on their own.
        switch (stat)
        {
            case StatType.Hp: attr = 天赋.天赋加成属性.hp; return true;
            case StatType.Mp: attr = 天赋.天赋加成属性.mp; return true;
            case StatType.HpRegen: attr = 天赋.天赋加成属性.hp回复; return true;
            case StatType.MpRegen: attr = 天赋.天赋加成属性.mp回复; return true;
            case StatType.MoveSpeed: attr = 天赋.天赋加成属性.移动速度; return true;
            case StatType.Defense: attr = 天赋.天赋加成属性.防御; return true;
            case StatType.PhysicalDamage: attr = 天赋.天赋加成属性.物理伤害; return true;
            case StatType.MagicDamage: attr = 天赋.天赋加成属性.魔法伤害; return true;
            case StatType.CritChance: attr = 天赋.天赋加成属性.暴击概率; return true;
            case StatType.CritDamage: attr = 天赋.天赋加成属性.暴击伤害; return true;
            case StatType.Dodge: attr = 天赋.天赋加成属性.闪避率; return true;
            case StatType.Fire: attr = 天赋.天赋加成属性.火焰掌握; return true;
            case StatType.Ice: attr = 天赋.天赋加成属性.冰霜掌握; return true;
            case StatType.Holy: attr = 天赋.天赋加成属性.神圣掌握; return true;
            case StatType.Dark: attr = 天赋.天赋加成属性.黑暗掌握; return true;
            case StatType.Lightning: attr = 天赋.天赋加成属性.雷电掌握; return true;
            case StatType.Poison: attr = 天赋.天赋加成属性.毒掌握; return true;
            case StatType.Pet: attr = 天赋.天赋加成属性.宠物掌握; return true;
            case StatType.Lifesteal: attr = 天赋.天赋加成属性.吸血; return true;
            case StatType.Thorns: attr = 天赋.天赋加成属性.反弹伤害; return true;
            case StatType.SkillLevelCap: attr = 天赋.天赋加成属性.技能等级上限; return true;
            case StatType.CooldownReduction: attr = 天赋.天赋加成属性.冷却缩减; return true;
            default: attr = 天赋.天赋加成属性.无; return false;
        }
    }

    /// <summary>
    /// Fills the primary bonus fields and the talent's type from a single stat mod.
    /// </summary>
    private void MapStatModToTalent(StatMod mod, 天赋 talent)
    {
        if (talent == null || mod == null) return;

        float val = mod.value;
        bool isPercent = mod.scale == ModScale.Percent;

        void SetAttr(天赋.天赋加成属性 attr)
        {
            talent.加成属性 = attr;
            talent.类型 = 天赋.天赋类型.属性加成;
            // Example: a flat Hp mod of 50 on a tier-1 node is forced to a percentage, so 加成浮点值
            // becomes 0.02 and the 50 is dropped.
            bool 按百分比 = isPercent || 应强制按百分比(attr);
            talent.是百分比 = 按百分比;
            if (按百分比)
            {
                // A percentage mod of 10 is stored as 0.1.
                talent.加成浮点值 = isPercent ? val / 100f : 固定值转百分比(talent);
                talent.加成整数值 = 0;
                return;
            }
            float 数值 = 换算固定值(attr, val, isPercent);
            // Whole results go into the integer field and fractional ones into the float field.
            // Defense 1.5 gives 450, stored as an integer; magic damage 0.013 gives 2.6, stored as
            // a float.
            if (数值 % 1f == 0f)
            {
                talent.加成整数值 = Mathf.RoundToInt(数值);
                return;
            }
            talent.加成浮点值 = 数值;
        }

        void SetSkill(天赋.技能加成类型 type)
        {
            talent.类型 = 天赋.天赋类型.技能加成;
            talent.技能类型 = type;
            talent.是百分比 = isPercent;
            // Special values stay as floats, divided by 100 when the mod is a percentage.
            if (type == 天赋.技能加成类型.特殊)
            {
                talent.加成浮点值 = isPercent ? val / 100f : val;
                talent.加成整数值 = 0;
                return;
            }
            if (type == 天赋.技能加成类型.伤害加成 || type == 天赋.技能加成类型.存在时间 || type == 天赋.技能加成类型.消耗)
            {
                talent.加成浮点值 = isPercent ? val / 100f : val;
                return;
            }
            // Of the types passed by the switch below, only 数量 reaches this line. Its value is
            // rounded, so 1.6 becomes 2, whatever the scale.
            talent.加成整数值 = Mathf.RoundToInt(val);
        }

        if (尝试映射属性(mod.stat, out 天赋.天赋加成属性 属性))
        {
            SetAttr(属性);
            return;
        }

        switch (mod.stat)
        {
            case StatType.ProjectileCount:
                SetSkill(天赋.技能加成类型.数量);
                return;
            case StatType.SkillDamage:
                SetSkill(天赋.技能加成类型.伤害加成);
                return;
            case StatType.SkillCost:
                SetSkill(天赋.技能加成类型.消耗);
                return;
            case StatType.Special:
                SetSkill(天赋.技能加成类型.特殊);
                return;
            default:
                // An unhandled stat clears the attribute and leaves the node-derived type in
                // place.
                talent.加成属性 = 天赋.天赋加成属性.无;
                return;
        }
    }

    /// <summary>
    /// Mirrors the primary mapping but writes the 额外 fields and never changes 类型. Skill stats other
    /// than Special are not stored as extra bonuses.
    /// </summary>
    private void MapStatModToTalentExtra(StatMod mod, 天赋 talent)
    {
        if (talent == null || mod == null) return;

        float val = mod.value;
        bool isPercent = mod.scale == ModScale.Percent;

        void SetAttr(天赋.天赋加成属性 attr)
        {
            talent.额外加成属性 = attr;
            bool 按百分比 = isPercent || 应强制按百分比(attr);
            talent.额外是百分比 = 按百分比;
            if (按百分比)
            {
                // The tier-based fallback fraction is read from the talent being built, so tier
                // affects the extra bonus the same way it affects the primary one.
                talent.额外加成浮点值 = isPercent ? val / 100f : 固定值转百分比(talent);
                talent.额外加成整数值 = 0;
                return;
            }
            float 数值 = 换算固定值(attr, val, isPercent);
            if (数值 % 1f == 0f)
            {
                talent.额外加成整数值 = Mathf.RoundToInt(数值);
                return;
            }
            talent.额外加成浮点值 = 数值;
        }

        if (尝试映射属性(mod.stat, out 天赋.天赋加成属性 属性))
        {
            SetAttr(属性);
            return;
        }

        if (mod.stat == StatType.Special)
        {
            // Special stores only a value, with no attribute attached.
            talent.额外加成属性 = 天赋.天赋加成属性.无;
            talent.额外是百分比 = isPercent;
            talent.额外加成浮点值 = isPercent ? val / 100f : val;
            talent.额外加成整数值 = 0;
            return;
        }

        talent.额外加成属性 = 天赋.天赋加成属性.无;
    }

    /// <summary>
    /// 获取角色在该天赋上的有效点数
    /// </summary>
    private static int 获取有效点数(List<int> 点数列表, int 索引, 天赋 t)
    {
        // A missing point list or an index past its end gives 0. Otherwise points are clamped to
        // 0..最大点数, so a stored 7 with a maximum of 5 gives 5. The caller must pass a non-null
        // talent.
        return 点数列表 != null && 索引 < 点数列表.Count ? Mathf.Clamp(点数列表[索引], 0, t.最大点数) : 0;
    }

    private static float 浮点或整数百分比(天赋 t, int 点数)
    {
        // The float field wins when it is non-zero. Otherwise the integer is read as a percentage,
        // so an integer of 5 with 3 points gives 0.15.
        return t.加成浮点值 != 0f ? t.加成浮点值 * 点数 : t.加成整数值 / 100f * 点数;
    }

    private static int 整数或浮点取整(天赋 t, int 点数)
    {
        // The integer field wins when it is non-zero. Otherwise the float is floored, so 0.5 with
        // 3 points gives 1.
        return t.加成整数值 != 0 ? t.加成整数值 * 点数 : Mathf.FloorToInt(t.加成浮点值 * 点数);
    }

    /// <summary>
    /// Sums the skill-bonus talents that apply to one skill, reading points by list index.
    /// </summary>
    public 技能天赋加成 计算技能天赋加成(character 角色, string 技能名)
    {
        技能天赋加成 结果 = default(技能天赋加成);
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 结果;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0) return 结果;

        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (t == null || t.类型 != 天赋.天赋类型.技能加成) continue;
            // A talent with an empty 对应技能名 applies to every skill.
            if (!string.IsNullOrEmpty(t.对应技能名) && !string.Equals(t.对应技能名, 技能名, StringComparison.Ordinal)) continue;

            int 点数 = 获取有效点数(点数列表, i, t);
            if (点数 <= 0) continue;

            switch (t.技能类型)
            {
                case 天赋.技能加成类型.数量:
                    结果.增加子弹数量 += 整数或浮点取整(t, 点数);
                    break;
                case 天赋.技能加成类型.消耗:
                    结果.消耗减少比例 += 浮点或整数百分比(t, 点数);
                    break;
                case 天赋.技能加成类型.冷却:
                    // The absolute value makes a negative cooldown value count as a reduction too.
                    结果.冷却减少比例 += Mathf.Abs(浮点或整数百分比(t, 点数));
                    break;
                case 天赋.技能加成类型.存在时间:
                    结果.存在时间加成比例 += 浮点或整数百分比(t, 点数);
                    break;
                case 天赋.技能加成类型.伤害加成:
                    结果.伤害加成比例 += 浮点或整数百分比(t, 点数);
                    break;
                case 天赋.技能加成类型.穿透:
                    结果.穿透增加 += 整数或浮点取整(t, 点数);
                    break;
            }
        }
        // Only cooldown is clamped, to the range 0..0.7; the other totals are left unbounded.
        结果.冷却减少比例 = Mathf.Clamp(结果.冷却减少比例, 0f, 0.7f);
        return 结果;
    }

    public float 计算特殊天赋概率(character 角色, string 技能名, string 特殊天赋名称)
    {
        if (角色 == null) return 0f;

        float 概率 = 0f;
        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0) return 0f;

        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            // Only special skill talents whose id or title key equals the given special name are
            // counted.
            if (t == null || t.类型 != 天赋.天赋类型.技能加成 || t.技能类型 != 天赋.技能加成类型.特殊 || !名称匹配(t, 特殊天赋名称)) continue;
            if (!string.IsNullOrEmpty(t.对应技能名) && !string.Equals(t.对应技能名, 技能名, StringComparison.Ordinal)) continue;

            int 点数 = 获取有效点数(点数列表, i, t);
            if (点数 > 0)
            {
                // This uses a > 0 test, so a negative float falls through to the integer path.
                // Example: 0.05 with 3 points adds 0.15. The final total is clamped to 0..1.
                概率 += t.加成浮点值 > 0f ? t.加成浮点值 * 点数 : t.加成整数值 / 100f * 点数;
            }
        }
        return Mathf.Clamp01(概率);
    }

    public void 尝试触发嘲讽(character 角色, string 技能名, float 影响半径)
    {
        if (角色 == null) return;

        character.职业 职业 = 角色.角色职业;
        // Only these three careers can trigger taunt.
        if (职业 != character.职业.战士 && 职业 != character.职业.狂战士 && 职业 != character.职业.骑士) return;

        float 概率 = 计算特殊天赋概率(角色, 技能名, "嘲讽");
        if (概率 <= 0f) return;

        // Random.value is uniform in 0..1, so a chance of 0.15 succeeds about 15 percent of the
        // time.
        if (UnityEngine.Random.value < 概率)
        {
            施加嘲讽(角色, 技能名, 影响半径);
        }
    }

    private void 施加嘲讽(character 角色, string 技能名, float 影响半径)
    {
        // Players target the enemy layer and everyone else targets the player layer. Without a 层级
        // instance, nothing is taunted.
        Transform 目标层 = 层级.Instance != null
            ? (角色.角色队伍 == character.队伍.玩家 ? 层级.Instance.敌人层 : 层级.Instance.玩家层)
            : null;
        if (目标层 == null) return;

        // A radius of 0 or less falls back to twice the attack distance. Squared distances are
        // compared, which avoids a square root per target.
        float 半径 = 影响半径 > 0f ? 影响半径 : 角色.获取攻击距离() * 2f;
        float 半径平方 = 半径 * 半径;
        Vector3 中心 = 角色.transform.position;

        int 数量 = 目标层.childCount;
        for (int i = 0; i < 数量; i++)
        {
            character 目标 = 目标层.GetChild(i).GetComponent<character>();
            // Dead targets and targets with no remaining true_hp are skipped.
            if (目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0L) continue;
            if ((目标.transform.position - 中心).sqrMagnitude > 半径平方) continue;

            // The source string names the skill, or uses a fixed label when the skill name is
            // blank.
            string 来源 = string.IsNullOrWhiteSpace(技能名) ? "天赋_嘲讽|未知技能" : "天赋_嘲讽|" + 技能名;
            目标.尝试应用嘲讽(角色, 来源, true);
        }
    }

    /// <summary>
    /// Matches exactly, with ordinal comparison, on either the talent id or the title key.
    /// </summary>
    public bool 名称匹配(天赋 t, string 名称)
    {
        if (t == null || string.IsNullOrEmpty(名称)) return false;
        if (!string.IsNullOrEmpty(t.天赋名称) && string.Equals(t.天赋名称, 名称, StringComparison.Ordinal)) return true;
        if (!string.IsNullOrEmpty(t.标题本地化Key) && string.Equals(t.标题本地化Key, 名称, StringComparison.Ordinal)) return true;
        return false;
    }

    /// <summary>
    /// Returns the points of the first matching talent only; later duplicates are ignored. Zero
    /// results are cached too, so misses are also looked up only once per frame.
    /// </summary>
    public int 获取天赋点数(character 角色, string 天赋名称)
    {
        if (角色 == null || string.IsNullOrEmpty(天赋名称)) return 0;

        刷新查询缓存();
        string 键 = 构建查询缓存键(角色, 天赋名称, "点数");
        if (_天赋点数查询缓存.TryGetValue(键, out int 缓存值)) return 缓存值;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            _天赋点数查询缓存[键] = 0;
            return 0;
        }

        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (t == null || !名称匹配(t, 天赋名称)) continue;
            int 点数 = 获取有效点数(点数列表, i, t);
            _天赋点数查询缓存[键] = 点数;
            return 点数;
        }
        _天赋点数查询缓存[键] = 0;
        return 0;
    }

    /// <summary>
    /// Reads only 加成浮点值, so a talent whose value sits in the integer field yields 0 here.
    /// </summary>
    public float 获取天赋浮点加成(character 角色, string 天赋名称)
    {
        if (角色 == null || string.IsNullOrEmpty(天赋名称)) return 0f;

        刷新查询缓存();
        string 键 = 构建查询缓存键(角色, 天赋名称, "浮点");
        if (_天赋浮点查询缓存.TryGetValue(键, out float 缓存值)) return 缓存值;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            _天赋浮点查询缓存[键] = 0f;
            return 0f;
        }

        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (t == null || !名称匹配(t, 天赋名称)) continue;
            int 点数 = 获取有效点数(点数列表, i, t);
            if (点数 <= 0)
            {
                _天赋浮点查询缓存[键] = 0f;
                return 0f;
            }
            float 加成 = t.加成浮点值 * 点数;
            _天赋浮点查询缓存[键] = 加成;
            return 加成;
        }
        _天赋浮点查询缓存[键] = 0f;
        return 0f;
    }

    /// <summary>
    /// Reads only 加成整数值, so a talent whose value sits in the float field yields 0 here.
    /// </summary>
    public int 获取天赋整数加成(character 角色, string 天赋名称)
    {
        if (角色 == null || string.IsNullOrEmpty(天赋名称)) return 0;

        刷新查询缓存();
        string 键 = 构建查询缓存键(角色, 天赋名称, "整数");
        if (_天赋整数查询缓存.TryGetValue(键, out int 缓存值)) return 缓存值;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            _天赋整数查询缓存[键] = 0;
            return 0;
        }

        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (t == null || !名称匹配(t, 天赋名称)) continue;
            int 点数 = 获取有效点数(点数列表, i, t);
            if (点数 <= 0)
            {
                _天赋整数查询缓存[键] = 0;
                return 0;
            }
            int 加成 = t.加成整数值 * 点数;
            _天赋整数查询缓存[键] = 加成;
            return 加成;
        }
        _天赋整数查询缓存[键] = 0;
        return 0;
    }

    /// <summary>
    /// Despite the parameter name, the id may contain the text anywhere. All matches are summed,
    /// preferring the float value and otherwise reading the integer as a percentage.
    /// </summary>
    public float 获取天赋浮点加成ByIdSuffix(character 角色, string idSuffix)
    {
        if (角色 == null || string.IsNullOrEmpty(idSuffix)) return 0f;

        刷新查询缓存();
        string 键 = 构建查询缓存键(角色, idSuffix, "后缀浮点");
        if (_天赋后缀浮点查询缓存.TryGetValue(键, out float 缓存值)) return 缓存值;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            _天赋后缀浮点查询缓存[键] = 0f;
            return 0f;
        }

        List<int> 点数列表 = 角色.天赋;
        float 合计 = 0f;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (t == null || string.IsNullOrEmpty(t.天赋名称) || !t.天赋名称.Contains(idSuffix, StringComparison.Ordinal)) continue;
            int 点数 = 获取有效点数(点数列表, i, t);
            if (点数 <= 0) continue;
            if (t.加成浮点值 > 0f) 合计 += t.加成浮点值 * 点数;
            else if (t.加成整数值 > 0) 合计 += t.加成整数值 / 100f * 点数;
        }
        _天赋后缀浮点查询缓存[键] = 合计;
        return 合计;
    }

    /// <summary>
    /// 是否为技能特殊天赋且对应该技能
    /// </summary>
    private static bool 是技能特殊天赋(天赋 t, string 技能名)
    {
        // Needs an exact skill-name match, so unlike 计算技能天赋加成, a talent with an empty 对应技能名 does
        // not match a named skill.
        return t != null && t.类型 == 天赋.天赋类型.技能加成 && t.技能类型 == 天赋.技能加成类型.特殊
            && string.Equals(t.对应技能名, 技能名, StringComparison.Ordinal);
    }

    /// <summary>
    /// Becomes true as soon as one matching special talent has points.
    /// </summary>
    public bool 存在技能特殊天赋(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return false;

        刷新查询缓存();
        string 键 = 构建查询缓存键(角色, 技能名, "技能特殊存在");
        if (_技能特殊存在查询缓存.TryGetValue(键, out bool 缓存值)) return 缓存值;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            _技能特殊存在查询缓存[键] = false;
            return false;
        }

        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (!是技能特殊天赋(t, 技能名)) continue;
            if (获取有效点数(点数列表, i, t) > 0)
            {
                _技能特殊存在查询缓存[键] = true;
                return true;
            }
        }
        _技能特殊存在查询缓存[键] = false;
        return false;
    }

    /// <summary>
    /// Sums the float values of all matching talents with points, using integer/100 when the float
    /// is not positive. For example, an integer of 10 with 2 points adds 0.2.
    /// </summary>
    public float 获取技能特殊浮点加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;

        刷新查询缓存();
        string 键 = 构建查询缓存键(角色, 技能名, "技能特殊浮点");
        if (_技能特殊浮点查询缓存.TryGetValue(键, out float 缓存值)) return 缓存值;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            _技能特殊浮点查询缓存[键] = 0f;
            return 0f;
        }

        float 合计 = 0f;
        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (!是技能特殊天赋(t, 技能名)) continue;
            int 点数 = 获取有效点数(点数列表, i, t);
            if (点数 <= 0) continue;
            if (t.加成浮点值 > 0f) 合计 += t.加成浮点值 * 点数;
            else if (t.加成整数值 > 0) 合计 += t.加成整数值 / 100f * 点数;
        }
        _技能特殊浮点查询缓存[键] = 合计;
        return 合计;
    }

    /// <summary>
    /// The integer value is preferred; otherwise the float total is rounded. For example, 0.4 with
    /// 3 points adds 1.
    /// </summary>
    public int 获取技能特殊整数加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0;

        刷新查询缓存();
        string 键 = 构建查询缓存键(角色, 技能名, "技能特殊整数");
        if (_技能特殊整数查询缓存.TryGetValue(键, out int 缓存值)) return 缓存值;

        List<天赋> 天赋列表 = 获取职业最终天赋(角色.角色职业);
        if (天赋列表 == null || 天赋列表.Count == 0)
        {
            _技能特殊整数查询缓存[键] = 0;
            return 0;
        }

        int 合计 = 0;
        List<int> 点数列表 = 角色.天赋;
        for (int i = 0; i < 天赋列表.Count; i++)
        {
            天赋 t = 天赋列表[i];
            if (!是技能特殊天赋(t, 技能名)) continue;
            int 点数 = 获取有效点数(点数列表, i, t);
            if (点数 <= 0) continue;
            if (t.加成整数值 > 0) 合计 += t.加成整数值 * 点数;
            else if (t.加成浮点值 > 0f) 合计 += Mathf.RoundToInt(t.加成浮点值 * 点数);
        }
        _技能特殊整数查询缓存[键] = 合计;
        return 合计;
    }
}

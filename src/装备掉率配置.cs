/*
 * Decides what an enemy drops and builds that drop on screen. 掉落物品 first tries a first-weapon
 * guarantee, then rolls between an equipment item, a resource or scene item, and coins or
 * diamonds. Equipment comes from 当前掉落表, which 计算掉率 rebuilds per scene together with the quality
 * chances that 判断品质 reads. 获取随机掉落物 hands entries out without repeats until every entry has been
 * used. Each visible drop is a 掉落物 host under this object, whose equipment is parented to 掉落层, and
 * a repeating timer sells unlocked low-quality pieces. DLC references, affix pools and level
 * ranges are filled in from runtime assets and map tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// 掉率配置 - 管理游戏中的装备和物品掉落系统
/// 负责处理装备生成、掉落概率计算、自动出售低品质装备等功能
/// 根据冒险等级和品质概率随机生成不同品质的装备，并管理装备池
/// </summary>
public class 装备掉率配置 : MonoBehaviour
{
    /// <summary>
    /// Bow-only affix names. 获取运行时词条目标列表 and 获取运行时词条分类 test this set before the staff and sword
    /// sets, so a name listed in several sets goes to the first set that matches.
    /// </summary>
    private static readonly HashSet<string> 运行时弓专属词条 = new HashSet<string>
    {
        "词条_穿甲弹",
        "词条_自然共鸣箭"
    };

    /// <summary>
    /// Staff-only affix names. Both runtime routing methods test this set after the bow set and
    /// before the sword set.
    /// </summary>
    private static readonly HashSet<string> 运行时杖专属词条 = new HashSet<string>
    {
        "词条_球状闪电",
        "词条_雷霆链",
        "词条_元素炸弹",
        "词条_烈焰风暴",
        "词条_神圣裁决",
        "词条_天使之翼"
    };

    /// <summary>
    /// Sword-only affix names. This is the last named set tested before an affix falls back to the
    /// general weapon list and the 武器通用 category.
    /// </summary>
    private static readonly HashSet<string> 运行时剑专属词条 = new HashSet<string>
    {
        "词条_影分身之术",
        "词条_致命暗袭",
        "词条_亡者之握",
        "词条_灵魂裂变",
        "词条_血怒狂化",
        "词条_圣盾守护",
        "词条_万剑归宗",
        "词条_气海爆发"
    };

    /// <summary>
    /// Affix names that 运行时补全词条池 skips, so they are never added to any scene pool from the resource
    /// index asset.
    /// </summary>
    private static readonly HashSet<string> 专属装备词条_禁入全局池 = new HashSet<string>
    {
        "词条_镇压",
        "词条_定乾坤",
        "词条_八九玄功",
        "词条_超度",
        "词条_吐纳",
        "词条_毒法师",
        "词条_七分熟",
        "词条_神王",
        "词条_丰饶",
        "词条_触手",
        "词条_充电",
        "词条_盾反",
        "词条_破刃",
        "词条_震慑",
        "词条_挖矿",
        "词条_变形术",
        "词条_雷神之锤",
        "词条_宠物协同"
    };

    /// <summary>
    /// Set only after 运行时补全原始表 completes all three fill steps. If one step throws, the flag stays
    /// false and a later call runs every step again.
    /// </summary>
    private bool _已运行时补全原表;
    public bool 已运行时补全原表 => _已运行时补全原表;

    // UI引用
    public 装备管理 装备管理;  // 装备管理器引用
    public 套装管理 套装管理;  // 套装管理器引用

    // 掉落表
    public List<GameObject> 当前掉落表 = new List<GameObject>();            // 当前地图可掉落的装备列表
    /// <summary>
    /// Shuffle bag for 获取随机掉落物. It holds each distinct equipment prefab of 当前掉落表 not yet handed out
    /// in the current cycle, and draws are taken from its end.
    /// </summary>
    private readonly List<GameObject> 待抽装备 = new List<GameObject>();  // 分线抽装备时的未抽列表
    /// <summary>
    /// Copy of 当前掉落表 taken when the bag was last reset. Any later change in the table's content or
    /// order empties the bag on the next draw.
    /// </summary>
    private readonly List<GameObject> 抽样掉落表快照 = new List<GameObject>(); // 监控分线池是否需要重建
    /// <summary>
    /// Scene the bag belongs to. When the current scene differs from it, the bag is reset as well.
    /// </summary>
    private 战斗画面.场景 抽样场景;

    // 冒险等级和品质概率
    public int 冒险等级;       // 玩家冒险等级，影响掉落物品等级
    public int 等级上限;       // 掉落物品可达的最高等级

    // 各品质装备出现概率（0-100）
    [Range(0f, 100f), Tooltip("绿色品质装备")]
    public float 普通;        // 绿色品质装备出现概率

    /// <summary>
    /// 计算掉率 overwrites all seven chances from the adventure level, so any Inspector values last
    /// only until its first call.
    /// </summary>
    [Range(0f, 100f), Tooltip("浅绿色品质装备")]
    public float 优质;        // 浅绿色品质装备出现概率

    [Range(0f, 100f), Tooltip("蓝色品质装备")]
    public float 稀有;        // 蓝色品质装备出现概率

    [Range(0f, 100f), Tooltip("紫色品质装备")]
    public float 超凡;        // 紫色品质装备出现概率

    [Range(0f, 100f), Tooltip("橙色品质装备")]
    public float 史诗;        // 橙色品质装备出现概率

    [Range(0f, 100f), Tooltip("红色品质装备")]
    public float 传说;        // 红色品质装备出现概率

    [Range(0f, 100f), Tooltip("金色品质装备")]
    public float 神器;        // 金色品质装备出现概率

    // 各场景掉落表
    public List<GameObject> 精灵之森掉落表1;
    /// <summary>
    /// Per-scene equipment tables. Within this class only 查找全局职业可用武器 reads them, merging all
    /// thirteen when the current table has no weapon for the player's class.
    /// </summary>
    public List<GameObject> 旧镇掉落表2;
    public List<GameObject> 女妖花园掉落表3;
    public List<GameObject> 黄昏庭院掉落表4;
    public List<GameObject> 血族古堡掉落表5;
    public List<GameObject> 北涯雪山掉落表6;
    public List<GameObject> 荒蛮草原掉落表7;
    public List<GameObject> 永夜暗泽掉落表8;
    public List<GameObject> 闹鬼农场掉落表9;
    public List<GameObject> 绿洲镇掉落表10;
    public List<GameObject> 孢子祖地掉落表11;
    public List<GameObject> 天神塔遗迹掉落表12;
    public List<GameObject> 远古竞技场掉落表13;

    /// <summary>
    /// Host prefab. Every equipment, item and resource drop instantiates one of these under this
    /// object and reads its 掉落物 component, so the prefab must carry that component.
    /// </summary>
    public GameObject 掉落物预制体;    // 掉落物基础预制体

    // 武器预制体
    public GameObject 弓;              // 弓武器预制体
    /// <summary>
    /// Fallback weapon prefabs for the first-weapon guarantee. 获取职业备选武器 picks one by class when no
    /// table holds a usable weapon.
    /// </summary>
    public GameObject 剑;              // 剑武器预制体
    public GameObject 杖;              // 杖武器预制体

    // 首件保底相关字段
    [Header("调试信息")]
    public bool 已掉专属武器状态;  // 标记是否已掉落专属武器
    public float 武器保底;             // 武器掉落保底计数
    public float 装备保底;    // 装备掉落保底计数
    
    // 装备池
    public List<GameObject> 优质物品掉落表;        // 优质品质装备池
    /// <summary>
    /// Tier tables used by the 20% override in the scene-item branch of 掉落物品. If a tier table is
    /// empty, 获取场景掉落物 returns null and that drop is skipped.
    /// </summary>
    public List<GameObject> 稀有物品掉落表;        // 稀有品质装备池
    public List<GameObject> 史诗物品掉落表;        // 史诗品质装备池
    public List<GameObject> 传说物品掉落表;        // 传说品质装备池
    public List<GameObject> 神器物品掉落表;        // 神器品质装备池
    public List<资源UI.资源类型> 精灵之森掉落资源;
    public List<资源UI.资源类型> 旧镇掉落资源;
    public List<资源UI.资源类型> 女妖花园掉落资源;
    public List<资源UI.资源类型> 黄昏庭院掉落资源;
    public List<资源UI.资源类型> 血族古堡掉落资源;
    public List<资源UI.资源类型> 北涯雪山掉落资源;
    public List<资源UI.资源类型> 荒蛮草原掉落资源;
    public List<资源UI.资源类型> 永夜暗泽掉落资源;
    public List<资源UI.资源类型> 闹鬼农场掉落资源;
    public List<资源UI.资源类型> 绿洲镇掉落资源;
    public List<资源UI.资源类型> 孢子祖地掉落资源;
    public List<资源UI.资源类型> 天神塔遗迹掉落资源;
    public List<资源UI.资源类型> 远古竞技场掉落资源;
    /// <summary>
    /// When this is set, resource drops fly to its position; otherwise they fly to the anchor of
    /// the matching material.
    /// </summary>
    public RectTransform 资源UI;  // 资源UI的根节点
    /// <summary>
    /// Resource types for the current scene, refilled by 计算掉率. When it is empty, 掉落资源 falls back to
    /// the scene's map table.
    /// </summary>
    private readonly List<资源UI.资源类型> 当前资源掉落表 = new List<资源UI.资源类型>();
    
    // 自动出售设置
    [Header("装备管理设置")]
    [Tooltip("装备数量阈值1：超过此数量自动出售品质低于3级的装备")]
    public int 装备数量阈值1 = 50;
    
    /// <summary>
    /// 检查自动出售 checks this threshold before 装备数量阈值1. Above it, the cut-off is quality 5 and the
    /// lower threshold is not applied on the same pass; both comparisons are strict.
    /// </summary>
    [Tooltip("装备数量阈值2：超过此数量自动出售品质低于5级的装备")]
    public int 装备数量阈值2 = 100;
    
    [Tooltip("是否启用自动出售功能")]
    public bool 启用自动出售 = true;

    /// <summary>
    /// Maps a level config's 名称 to its scene. 获取关卡信息有效场景 prefers this lookup and uses the config's
    /// own 场景 only when the name is empty or not listed here.
    /// </summary>
    private static readonly Dictionary<string, 战斗画面.场景> 地图Key到场景 = new Dictionary<string, 战斗画面.场景>
    {
        { "地图_精灵之森", 战斗画面.场景.精灵之森 },
        { "地图_旧镇", 战斗画面.场景.旧镇 },
        { "地图_女妖花园", 战斗画面.场景.女妖花园 },
        { "地图_黄昏庭院", 战斗画面.场景.黄昏庭院 },
        { "地图_血族古堡", 战斗画面.场景.血族古堡 },
        { "地图_北涯雪山", 战斗画面.场景.北涯雪山 },
        { "地图_荒蛮草原", 战斗画面.场景.荒蛮草原 },
        { "地图_永夜暗泽", 战斗画面.场景.永夜暗泽 },
        { "地图_闹鬼农场", 战斗画面.场景.闹鬼农场 },
        { "地图_绿洲镇", 战斗画面.场景.绿洲镇 },
        { "地图_孢子祖地", 战斗画面.场景.孢子祖地 },
        { "地图_天神塔遗迹", 战斗画面.场景.天神塔遗迹 },
        { "地图_远古竞技场", 战斗画面.场景.远古竞技场 },
        { "创世塔", 战斗画面.场景.创世塔 },
        { "法则神殿", 战斗画面.场景.规则神殿 },
        { "古神墓地", 战斗画面.场景.古神墓地 }
    };

    /// <summary>
    /// Global and per-scene affix lists. Every 获取词条池_ accessor returns a new empty list when this
    /// is null.
    /// </summary>
    [Header("词条池配置")]
    public 词条池配置 词条池;

    [Header("锻造过滤")]
    public List<string> 专属禁锻造词条名列表 = new List<string>
    {
        "词条_神圣裁决",
        "词条_凝固",
        "词条_圣盾守护",
        "词条_满月之力",
        "词条_执行者",
        "词条_先手优势",
        "词条_亡者之握",
        "词条_狂暴打击",
        "词条_穿透之力",
        "词条_嗜血狂热",
        "词条_灵魂虹吸",
        "词条_致命暗袭",
        "词条_末日审判",
        "词条_元素亲和",
        "词条_闪避大师",
        "词条_寒冰穿刺",
        "词条_灵魂裂变",
        "词条_时间裂缝",
        "词条_元素炸弹",
        "词条_元素大师",
        "词条_暗影侵蚀",
        "词条_星辰引力",
        "词条_穿甲弹",
        "词条_雷霆链",
        "词条_宠物协同",
        "词条_自然共鸣箭",
        "词条_连击大师",
        "词条_毒素扩散",
        "词条_召唤增幅"
    };

    /// <summary>
    /// 运行时确保DLC奖励引用 fills these at Start when they are left empty in the Inspector.
    /// </summary>
    [Header("DLC奖励物品")]
    public GameObject DLC_探险者头盔;
    public GameObject DLC_探险者衣服;
    public GameObject DLC_探险者裤子;
    public GameObject DLC_探险者手套;
    public GameObject DLC_探险者鞋子;
    public GameObject DLC_旅者之剑;
    public GameObject DLC_命运骰子;

    /// <summary>
    /// 运行时确保 DLC 奖励引用可用。
    /// 先尝试从 Resources 目录加载，再尝试从装备管理系统中匹配。
    /// </summary>
    public void 运行时确保DLC奖励引用()
    {
        // 1) 从 Resources 加载（主路径，对象池 Clone 使用）
        尝试从Resources加载DLC装备(ref DLC_探险者头盔, "DLC_Equip/探险者头盔");
        // Each load runs only for a field that is still null, so an Inspector assignment wins. A
        // path that loads nothing leaves the field null for the backfill step below.
        尝试从Resources加载DLC装备(ref DLC_探险者衣服, "DLC_Equip/探险者衣服");
        尝试从Resources加载DLC装备(ref DLC_探险者裤子, "DLC_Equip/探险者裤子");
        尝试从Resources加载DLC装备(ref DLC_探险者手套, "DLC_Equip/探险者手套");
        尝试从Resources加载DLC装备(ref DLC_探险者鞋子, "DLC_Equip/探险者鞋子");
        尝试从Resources加载DLC装备(ref DLC_旅者之剑,   "DLC_Equip/旅者之剑");
        尝试从Resources加载DLC装备(ref DLC_命运骰子,   "DLC_Equip/命运骰子");

        // 2) 从 装备管理 匹配（兜底路径，深拷贝 Clone 后有同名字段）
        if (装备管理 != null)
        {
            // The backfill searches the equipment manager's slot lists and takes the first entry
            // whose 装备名字 or GameObject name matches. Each call adds 1 when it fills its field, so
            // the sum counts the fields filled here.
            int 回填 =
                尝试回填DLC装备(ref DLC_探险者头盔, 装备管理.头盔, "探险者头盔", "探险者_7") +
                尝试回填DLC装备(ref DLC_探险者衣服, 装备管理.衣服, "探险者衣服", "探险者") +
                尝试回填DLC装备(ref DLC_探险者裤子, 装备管理.裤子, "探险者裤子", "探险者") +
                尝试回填DLC装备(ref DLC_探险者手套, 装备管理.护手, "探险者手套", "探险者") +
                尝试回填DLC装备(ref DLC_探险者鞋子, 装备管理.靴子, "探险者鞋子", "探险者") +
                尝试回填DLC装备(ref DLC_旅者之剑,   装备管理.剑,   "旅者之剑",   "旅者之剑") +
                尝试回填DLC装备(ref DLC_命运骰子,   装备管理.饰品, "命运骰子",  "命运骰子");
        }
    }

    private void 尝试从Resources加载DLC装备(ref GameObject 目标字段, string 路径)
    {
        if (目标字段 != null) return;
        GameObject 加载结果 = Resources.Load<GameObject>(路径);
        if (加载结果 != null) 目标字段 = 加载结果;
    }

    /// <summary>
    /// An empty name argument disables that kind of match. For example, the helmet accepts 装备名字
    /// 探险者头盔 or a GameObject named 探险者_7. The clothes, trousers, gloves and boots all share the
    /// GameObject name 探险者, so each one depends on the first hit in its own slot list.
    /// </summary>
    private int 尝试回填DLC装备(ref GameObject 目标字段, List<EquipBase> 装备列表, string 装备名字, string 预制体名)
    {
        if (目标字段 != null || 装备列表 == null) return 0;

        for (int i = 0; i < 装备列表.Count; i++)
        {
            EquipBase 装备 = 装备列表[i];
            if (装备 == null) continue;

            bool 匹配装备名字 = !string.IsNullOrEmpty(装备名字) && 装备.装备名字 == 装备名字;
            bool 匹配预制体名 = !string.IsNullOrEmpty(预制体名) && 装备.gameObject != null && 装备.gameObject.name == 预制体名;
            if (!匹配装备名字 && !匹配预制体名) continue;

            目标字段 = 装备.gameObject;
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Extends the equipment table, the item table and then the affix pool, at most once per
    /// component lifetime; the flag is what prevents repeat runs.
    /// </summary>
    public void 运行时补全原始表()
    {
        if (_已运行时补全原表) return;

        装备管理?.运行时补全装备表();
        GamePlay.Instance?.物品管理?.运行时补全物品表();
        运行时补全词条池();

        _已运行时补全原表 = true;
    }

    private void 运行时补全词条池()
    {
        if (词条池 == null) return;

        // The affix prefabs come from the 读档资源索引 asset in Resources. Without that asset, or with
        // an empty list in it, nothing is added.
        读档资源索引资产 资产 = Resources.Load<读档资源索引资产>("读档资源索引");
        if (资产 == null || 资产.词条预制体列表 == null || 资产.词条预制体列表.Count == 0) return;

        // The global lists are created before routing because 获取运行时词条目标列表 returns them for the
        // duplicate check below.
        确保全局词条列表已初始化();

        int 新增数量 = 0;
        for (int i = 0; i < 资产.词条预制体列表.Count; i++)
        {
            GameObject 预制体 = 资产.词条预制体列表[i];
            if (预制体 == null) continue;

            词条base affix = 预制体.GetComponent<词条base>();
            if (affix == null || string.IsNullOrWhiteSpace(affix.词条名称)) continue;
            if (专属装备词条_禁入全局池.Contains(affix.词条名称)) continue;
            // An affix already placed in any scene is skipped, so each runtime addition lands in
            // at most one scene list.
            if (词条池.任意场景包含词条名(affix.词条名称)) continue;

            List<GameObject> 目标列表 = 获取运行时词条目标列表(affix);
            // The global list is consulted only to skip affixes already there by name. The prefab
            // itself is added to a scene list, not to the global list.
            if (目标列表 != null && 已存在同名词条(目标列表, affix.词条名称)) continue;

            词条池配置.词条分类 分类 = 获取运行时词条分类(affix);
            // 词条池 supplies the scene list for the category. If that list is null or already holds
            // an entry with the same name, the affix is skipped.
            List<GameObject> 场景列表 = 词条池.获取最空场景分类列表(分类);
            if (场景列表 == null || 已存在同名词条(场景列表, affix.词条名称)) continue;

            场景列表.Add(预制体);
            新增数量++;
        }

        if (新增数量 > 0)
        {
            // Cached lookups would otherwise miss the new entries. The cache is cleared only when
            // at least one affix was added.
            词条池.清空词条查询缓存();
        }
    }

    private void 确保全局词条列表已初始化()
    {
        if (词条池.全局武器通用词条列表 == null) 词条池.全局武器通用词条列表 = new List<GameObject>();
        if (词条池.全局剑词条列表 == null) 词条池.全局剑词条列表 = new List<GameObject>();
        if (词条池.全局斧词条列表 == null) 词条池.全局斧词条列表 = new List<GameObject>();
        if (词条池.全局长柄词条列表 == null) 词条池.全局长柄词条列表 = new List<GameObject>();
        if (词条池.全局法杖词条列表 == null) 词条池.全局法杖词条列表 = new List<GameObject>();
        if (词条池.全局弓词条列表 == null) 词条池.全局弓词条列表 = new List<GameObject>();
        if (词条池.全局饰品词条列表 == null) 词条池.全局饰品词条列表 = new List<GameObject>();
        if (词条池.全局副手词条列表 == null) 词条池.全局副手词条列表 = new List<GameObject>();
        if (词条池.全局负面词条列表 == null) 词条池.全局负面词条列表 = new List<GameObject>();
    }

    /// <summary>
    /// Routing order: negative affixes first, then off-hand and accessory by forge slot, then the
    /// bow, staff and sword name sets, then the general weapon list. 获取运行时词条分类 repeats this order,
    /// and the two must stay in step so the list checked for duplicates matches the category the
    /// affix is filed under.
    /// </summary>
    private List<GameObject> 获取运行时词条目标列表(词条base affix)
    {
        if (affix == null || 词条池 == null) return null;

        if (!affix.正面词条)
        {
            return 词条池.全局负面词条列表;
        }

        switch (affix.获取当前锻造部位())
        {
            case 词条base.锻造词条部位.副手:
                return 词条池.全局副手词条列表;
            case 词条base.锻造词条部位.饰品:
                return 词条池.全局饰品词条列表;
        }

        if (运行时弓专属词条.Contains(affix.词条名称))
        {
            return 词条池.全局弓词条列表;
        }

        if (运行时杖专属词条.Contains(affix.词条名称))
        {
            return 词条池.全局法杖词条列表;
        }

        if (运行时剑专属词条.Contains(affix.词条名称))
        {
            return 词条池.全局剑词条列表;
        }

        return 词条池.全局武器通用词条列表;
    }

    /// <summary>
    /// Returns 未知 only for a null affix. For example, a positive 词条_雷霆链 whose forge slot is neither
    /// off-hand nor accessory is classed 武器法杖.
    /// </summary>
    private 词条池配置.词条分类 获取运行时词条分类(词条base affix)
    {
        if (affix == null) return 词条池配置.词条分类.未知;
        if (!affix.正面词条) return 词条池配置.词条分类.负面;

        switch (affix.获取当前锻造部位())
        {
            case 词条base.锻造词条部位.副手:
                return 词条池配置.词条分类.副手;
            case 词条base.锻造词条部位.饰品:
                return 词条池配置.词条分类.饰品;
        }

        if (运行时弓专属词条.Contains(affix.词条名称)) return 词条池配置.词条分类.武器弓;
        if (运行时杖专属词条.Contains(affix.词条名称)) return 词条池配置.词条分类.武器法杖;
        if (运行时剑专属词条.Contains(affix.词条名称)) return 词条池配置.词条分类.武器剑;
        return 词条池配置.词条分类.武器通用;
    }

    /// <summary>
    /// Compares the 词条名称 on each entry's 词条base. Null entries and entries without the component are
    /// ignored, and a blank name never matches.
    /// </summary>
    private static bool 已存在同名词条(List<GameObject> 列表, string 词条名称)
    {
        if (列表 == null || string.IsNullOrWhiteSpace(词条名称)) return false;

        for (int i = 0; i < 列表.Count; i++)
        {
            GameObject go = 列表[i];
            if (go == null) continue;

            词条base affix = go.GetComponent<词条base>();
            if (affix != null && affix.词条名称 == 词条名称)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 获取掉落层和当前对象下的装备数量
    /// </summary>
    /// <returns>掉落层及当前装备掉落管理器下的装备总数。</returns>
    public int 获取掉落装备数量()
    {
        // Counts loose equipment under 掉落层, plus hosts under this object whose referenced object
        // has an EquipBase. 检查自动出售 compares the total with the two thresholds.
        int 装备数量 = 0;
        // 统计掉落层的装备数量
        Transform 掉落层 = 层级.Instance.掉落层;
        for (int i = 0; i < 掉落层.childCount; i++)
        {
            if (掉落层.GetChild(i).GetComponent<EquipBase>() != null)
            {
                装备数量 += 1;
            }
        }
        // 统计本体子对象下的装备数量
        for (int i = 0; i < transform.childCount; i++)
        {
            掉落物 其身掉落物 = transform.GetChild(i).GetComponent<掉落物>();
            if (其身掉落物 != null && 其身掉落物.装备 != null && 其身掉落物.装备.GetComponent<EquipBase>() != null)
            {
                装备数量 += 1;
            }
        }
        return 装备数量;
    }

    /// <summary>
    /// 自动出售品质低于指定阈值的装备
    /// </summary>
    /// <param name="最低品质阈值">将被自动出售的品质阈值（1-7）</param>
    public void 自动出售低品质装备(int 最低品质阈值)
    {
        if (!启用自动出售) return;

        // 确保 GamePlay 实例存在
        if (GamePlay.Instance == null) return;

        // All candidates are collected before anything is destroyed, so removals cannot shift the
        // child indices still being iterated.
        List<GameObject> 待出售装备 = new List<GameObject>();
        List<Transform> 待销毁宿主 = new List<Transform>();

        // 收集掉落层中的装备
        if (层级.Instance != null && 层级.Instance.掉落层 != null)
        {
            Transform 掉落层 = 层级.Instance.掉落层;
            for (int i = 0; i < 掉落层.childCount; i++)
            {
                Transform 物体 = 掉落层.GetChild(i);
                EquipBase 装备 = 物体.GetComponent<EquipBase>();
                // Chests under 掉落层 are skipped here even if they carry an EquipBase.
                if (物体.GetComponent<宝箱base>() != null) continue;
                // The comparison is strict: with threshold 3, qualities 1 and 2 are sold and
                // quality 3 is kept. Locked items are kept at any quality.
                if (装备 != null && !装备.锁定装备 && 装备.品质 < 最低品质阈值)
                {
                    待出售装备.Add(物体.gameObject);
                }
            }
        }

        // 收集本体子对象下的装备
        待销毁宿主 = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform 子 = transform.GetChild(i);
            掉落物 其身掉落物 = 子.GetComponent<掉落物>();

            if (其身掉落物 != null && 其身掉落物.装备 != null)
            {
                EquipBase 装备 = 其身掉落物.装备.GetComponent<EquipBase>();
                if (装备 != null && !装备.锁定装备 && 装备.品质 < 最低品质阈值)
                {
                    // 宿主的装备通常已在掉落层中收集过，不重复出售
                    if (!待出售装备.Contains(其身掉落物.装备)) 待出售装备.Add(其身掉落物.装备);
                    // A host is queued whenever its equipment qualifies, even if that equipment
                    // was already queued from 掉落层, so the host is removed together with its sold
                    // equipment.
                    待销毁宿主.Add(子);
                }
            }
        }

        // 出售装备并获取金币
        int 总价值 = 0;
        foreach (var 装备对象 in 待出售装备)
        {
            if (装备对象 != null)
            {
                EquipBase 装备 = 装备对象.GetComponent<EquipBase>();
                if (装备 != null)
                {
                    // The lock is read again at sale time. An item locked after collection is
                    // skipped and is not destroyed.
                    if (装备.锁定装备) continue;
                    总价值 += 装备.价值;
                    // Socketed gems go back to the forge tool bag before the object is returned
                    // through the pool helper.
                    装备.出售前退回全部镶嵌宝石到锻造工具小包();
                }
                装备对象池辅助.安全销毁装备(装备对象);
            }
        }

        foreach (Transform 宿主 in 待销毁宿主)
        {
            if (宿主 != null)
            {
                Destroy(宿主.gameObject);
            }
        }

        // Gold is credited once for the whole batch, and only when the summed value is positive.
        if (总价值 > 0)
        {
            GamePlay.Instance.增加金币(总价值);
        }
    }

    private bool 检查装备是否应立即出售(EquipBase 装备组件)
    {
        // An immediate sale needs the inventory's auto-sell switch on and its shared sell rule
        // (满足统一出售条件) to accept the object. If any piece is missing, the item is kept.
        if (装备组件 == null || GamePlay.Instance == null) return false;
        背包管理 背包 = GamePlay.Instance.库存管理;
        if (背包 == null) return false;
        if (!背包.自动出售装备) return false;

        return 背包.满足统一出售条件(装备组件.gameObject);
    }

    /// <summary>
    /// 检查掉落物中装备数量并执行自动出售
    /// </summary>
    public void 检查自动出售()
    {
        if (!启用自动出售) return;

        // With the default thresholds of 50 and 100: 75 items sells qualities below 3, 120 sells
        // below 5, and exactly 50 sells nothing.
        int 装备数量 = 获取掉落装备数量();
        
        if (装备数量 > 装备数量阈值2)
        {
            // 超过阈值2，自动出售品质低于5级的装备
            自动出售低品质装备(5);
        }
        else if (装备数量 > 装备数量阈值1)
        {
            // 超过阈值1，自动出售品质低于3级的装备
            自动出售低品质装备(3);
        }
    }

    /// <summary>
    /// 初始化所有掉落层级为9
    /// </summary>
    private void Start()
    {
        // The map config cache is cleared first, so level and pool lookups in this scene fetch the
        // provider again.
        失效掉落等级缓存();
        运行时确保DLC奖励引用();

        // 确保 Canvas 组件存在并设置排序层级
        Canvas canvas = gameObject.GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = gameObject.AddComponent<Canvas>();
        }
        // 设置排序层级为 9
        canvas.overrideSorting = true;
        // With overrideSorting on, the hosts under this Canvas draw at order 9 regardless of any
        // parent canvas. The raycaster lets its UI children receive clicks.
        canvas.sortingOrder = 9;
        
        // 确保有 GraphicRaycaster 组件以支持 UI 交互
        if (gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>() == null)
        {
            gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }

        // 初始化对象池
        初始化对象池();
        
        // 启动自动出售检查（每10秒检查一次）
        if (启用自动出售)
        {
            // The first check runs after 5 seconds, then every 10 seconds. It is scheduled only if
            // auto-sell is on when Start runs.
            InvokeRepeating(nameof(检查自动出售), 5f, 10f);
        }
    }
    
    /// <summary>
    /// 当对象禁用时停止自动出售检查
    /// </summary>
    private void OnDisable()
    {
        // Cancelling by method name stops the repeating check set up in Start.
        CancelInvoke(nameof(检查自动出售));
    }
    
    /// <summary>
    /// 当对象销毁时停止自动出售检查
    /// </summary>
    private void OnDestroy()
    {
        CancelInvoke(nameof(检查自动出售));
    }

    /// <summary>
    /// Both pool getters read the cached 地图 provider and never return null. A null table from the
    /// provider gives an empty list; a missing provider gives an empty list plus a warning.
    /// </summary>
    private List<资源UI.资源类型> 获取场景资源掉落池(战斗画面.场景 场景)
    {
        地图 地图配置 = 获取地图掉落等级配置提供者();
        if (地图配置 != null)
        {
            return 地图配置.获取场景资源掉落表(场景) ?? new List<资源UI.资源类型>();
        }

        Debug.LogWarning($"[掉率管理] 未找到场景资源真源配置，场景={场景}。请在 地图.场景掉落配置表 中补全。");
        return new List<资源UI.资源类型>();
    }

    private List<GameObject> 获取场景装备掉落池(战斗画面.场景 场景)
    {
        地图 地图配置 = 获取地图掉落等级配置提供者();
        if (地图配置 != null)
        {
            return 地图配置.获取场景装备掉落表(场景) ?? new List<GameObject>();
        }

        Debug.LogWarning($"[掉率管理] 未找到场景掉落真源配置，场景={场景}。请在 地图.场景掉落配置表 中补全。");
        return new List<GameObject>();
    }

    /// <summary>
    /// A null config falls back to 精灵之森.
    /// </summary>
    private static 战斗画面.场景 获取关卡信息有效场景(关卡信息 配置)
    {
        if (配置 == null) return 战斗画面.场景.精灵之森;

        if (!string.IsNullOrEmpty(配置.名称) 
            && 地图Key到场景.TryGetValue(配置.名称, out 战斗画面.场景 场景))
        {
            return 场景;
        }

        return 配置.场景;
    }

    /// <summary>
    /// The list is cleared first, so a scene without resources leaves it empty instead of keeping
    /// the previous scene's types.
    /// </summary>
    private void 初始化当前资源掉落表(战斗画面.场景 当前场景)
    {
        当前资源掉落表.Clear();

        List<资源UI.资源类型> 资源池 = 获取场景资源掉落池(当前场景);
        if (资源池 == null) return;

        当前资源掉落表.AddRange(资源池);
    }
    /// <summary>
    /// 计算玩家当前的掉率和装备等级
    /// 根据冒险等级更新各品质装备出现概率
    /// </summary>
    public void 计算掉率()
    {
        // 获取玩家冒险等级
        int 冒险等级值 = GamePlay.Instance.冒险等级;
        // 等级上限 is five per adventure level, so level 3 gives 15. The level is read from GamePlay,
        // not from the 冒险等级 field.
        等级上限 = 冒险等级值 * 5;

        // 计算各品质装备出现概率
        float 绿色比例 = 35 + Mathf.Min(冒险等级值 - 1, 2) * 3;
        // Worked example at level 3: 绿色 35+2×3=41, 蓝色 25+2×2=29, 紫色 15+2=17, 橙色 1+1=2, 红色
        // (0.05+0.04)×1.4=0.126, 金色 (0.03+0.01)×1.4=0.056, and the last one
        // (0.005+0.002)×1.4=0.0098. The caps below turn these into 普通 40, 优质 29, 稀有 17, 超凡 2, 史诗
        // 0.126, 传说 0.056 and 神器 0.0098.
        float 蓝色比例 = 25 + Mathf.Min(冒险等级值 - 1, 3) * 2;
        float 紫色比例 = 15 + Mathf.Min(冒险等级值 - 1, 5) * 1;
        float 橙色比例 = 1 + (冒险等级值 - 1) * 0.5f;
        float 红色比例 = (0.05f + (冒险等级值 - 1) * 0.02f) * 1.4f;
        float 金色比例 = (0.03f + (冒险等级值 - 1) * 0.005f) * 1.4f;
        float 电子货币 = (0.005f + (冒险等级值 - 1) * 0.001f) * 1.4f;

        // 上限限制
        普通 = Mathf.Min(绿色比例, 40f);
        // The first three values stop growing at levels 3, 4 and 6 because of their inner Min
        // terms. The others grow with level until they reach their cap.
        优质 = Mathf.Min(蓝色比例, 30f);
        稀有 = Mathf.Min(紫色比例, 20f);
        超凡 = Mathf.Min(橙色比例, 10f);
        史诗 = Mathf.Min(红色比例, 7f);
        传说 = Mathf.Min(金色比例, 4.2f);
        神器 = Mathf.Min(电子货币, 1.4f);

        // 刷新掉落池
        战斗画面.场景 当前场景 = 层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景;
        // Rebuilding 当前掉落表 changes the list that 获取随机掉落物 snapshots. If the contents differ, its
        // shuffle bag restarts on the next draw.
        当前掉落表.Clear();
        当前掉落表.AddRange(掉落信息服务.获取场景装备掉落预制体列表(当前场景, this));
        初始化当前资源掉落表(当前场景);
    }

    private void 添加当前副本套装掉落()
    {
        if (套装管理 == null) return;

        // Appends the current map's set pieces to 当前掉落表. A map ID of 0 adds nothing, and any
        // addition also makes the shuffle bag restart.
        int 地图ID = 获取当前场景地图ID();
        if (地图ID <= 0) return;

        List<GameObject> 副本套装 = 套装管理.获取副本套装掉落(地图ID);
        if (副本套装 == null || 副本套装.Count == 0) return;

        for (int i = 0; i < 副本套装.Count; i++)
        {
            GameObject 预制体 = 副本套装[i];
            if (预制体 != null) 当前掉落表.Add(预制体);
        }
    }

    public int 获取当前场景地图ID()
    {
        // IDs 1 to 22 follow the switch below. A missing hierarchy, a missing 战斗画面 or an unlisted
        // scene gives 0.
        if (层级.Instance == null || 层级.Instance.战斗画面 == null) return 0;

        战斗画面 战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        if (战斗 == null) return 0;

        switch (战斗.当前场景)
        {
            case 战斗画面.场景.精灵之森:     return 1;
            case 战斗画面.场景.旧镇:         return 2;
            case 战斗画面.场景.女妖花园:     return 3;
            case 战斗画面.场景.黄昏庭院:     return 4;
            case 战斗画面.场景.血族古堡:     return 5;
            case 战斗画面.场景.北涯雪山:     return 6;
            case 战斗画面.场景.荒蛮草原:     return 7;
            case 战斗画面.场景.永夜暗泽:     return 8;
            case 战斗画面.场景.闹鬼农场:     return 9;
            case 战斗画面.场景.绿洲镇:       return 10;
            case 战斗画面.场景.孢子祖地:     return 11;
            case 战斗画面.场景.天神塔遗迹:   return 12;
            case 战斗画面.场景.远古竞技场:   return 13;
            case 战斗画面.场景.创世塔:     return 14;
            case 战斗画面.场景.规则神殿:     return 15;
            case 战斗画面.场景.古神墓地:     return 16;
            case 战斗画面.场景.伊甸园:      return 17;
            case 战斗画面.场景.镜世界:      return 18;
            case 战斗画面.场景.南天门:          return 19;
            case 战斗画面.场景.花果山:          return 20;
            case 战斗画面.场景.彩虹桥:          return 21;
            case 战斗画面.场景.阿斯加德:        return 22;
            default:                     return 0;
        }
    }

    /// <summary>
    /// Falls back to 精灵之森 when the battle screen cannot be found, so the affix getters below still
    /// query a valid scene.
    /// </summary>
    private 战斗画面.场景 获取当前场景枚举()
    {
        if (层级.Instance == null || 层级.Instance.战斗画面 == null)
        {
            return 战斗画面.场景.精灵之森;
        }

        战斗画面 战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        if (战斗 == null)
        {
            return 战斗画面.场景.精灵之森;
        }

        return 战斗.当前场景;
    }

    /// <summary>
    /// Each 获取词条池_ getter returns a new empty list when 词条池 is null. Otherwise the list comes from
    /// 词条池 for the current scene.
    /// </summary>
    public List<GameObject> 获取词条池_武器(EquipBase.武器类型 武器类型)
    {
        if (词条池 == null) return new List<GameObject>();
        return 词条池.获取武器词条列表(获取当前场景枚举(), 武器类型);
    }

    public List<GameObject> 获取词条池_武器专属(EquipBase.武器类型 武器类型)
    {
        if (词条池 == null) return new List<GameObject>();
        return 词条池.获取武器专属词条列表(获取当前场景枚举(), 武器类型);
    }

    public List<GameObject> 获取词条池_饰品()
    {
        if (词条池 == null) return new List<GameObject>();
        return 词条池.获取饰品词条列表(获取当前场景枚举());
    }

    public List<GameObject> 获取词条池_副手()
    {
        if (词条池 == null) return new List<GameObject>();
        return 词条池.获取副手词条列表(获取当前场景枚举());
    }

    public List<GameObject> 获取词条池_负面()
    {
        if (词条池 == null) return new List<GameObject>();
        return 词条池.获取负面词条列表(获取当前场景枚举());
    }

    public List<GameObject> 获取全部词条预制体()
    {
        if (词条池 == null) return new List<GameObject>();
        return 词条池.获取全部词条预制体();
    }

    /// <summary>
    /// 从候选词条列表中抽取掉落词条
    /// 60%概率优先选择场景词条，找不到则随机选取
    /// </summary>
    /// <param name="候选">掉落词条候选列表</param>
    /// <returns>选中的词条预制体，找不到返回 null</returns>
    public GameObject 抽取掉落词条(List<GameObject> 候选)
    {
        if (候选 == null || 候选.Count == 0) return null;

        List<GameObject> 场景可用 = new List<GameObject>();
        List<GameObject> 全局可用 = new List<GameObject>();
        战斗画面.场景 当前场景 = 获取当前场景枚举();

        foreach (GameObject 预制体 in 候选)
        {
            if (预制体 == null) continue;
            if (词条池 != null && 词条池.是场景词条(当前场景, 预制体))
            {
                场景可用.Add(预制体);
            }
            else
            {
                全局可用.Add(预制体);
            }
        }

        // Scene affixes win when any exist and either no global affix exists or a 60% roll passes.
        // For example, 2 scene and 0 global always picks scene, and 0 scene always picks global.
        // Null candidates land in neither list, so all-null input returns null.
        List<GameObject> 最终 = 场景可用.Count > 0 && (全局可用.Count == 0 || UnityEngine.Random.value < 0.6f)
            ? 场景可用 : 全局可用;

        if (最终.Count <= 0) return null;
        return 最终[UnityEngine.Random.Range(0, 最终.Count)];
    }

    /// <summary>
    /// The class fallback gives 弓 to the first three classes listed and 杖 to the next nine; every
    /// other class gets 剑.
    /// </summary>
    private GameObject 获取职业备选武器(character.职业 职业)
    {
        switch (职业)
        {
            case character.职业.弓箭手:
            case character.职业.猎人:
            case character.职业.精灵游侠:
                return 弓;
            case character.职业.冰法师:
            case character.职业.火焰术士:
            case character.职业.法师:
            case character.职业.雷法师:
            case character.职业.炼金术士:
            case character.职业.死灵法师:
            case character.职业.牧师:
            case character.职业.主教:
            case character.职业.神眷者:
                return 杖;
            default:
                return 剑;
        }
    }

    private GameObject 查找职业可用武器(character.职业 职业)
    {
        if (当前掉落表 == null || 当前掉落表.Count == 0) return null;

        List<GameObject> 可用武器 = 当前掉落表.Where(go =>
        {
            if (go == null) return false;
            EquipBase equip = go.GetComponent<EquipBase>();
            if (equip == null) return false;
            if (equip.类型 != EquipBase.装备类型.武器) return false;
            // A null or empty 限制职业 means any class may use the weapon.
            if (equip.限制职业 != null && equip.限制职业.Count > 0 && !equip.限制职业.Contains(职业)) return false;
            return true;
        }).ToList();

        if (可用武器.Count == 0) return null;
        return 可用武器[UnityEngine.Random.Range(0, 可用武器.Count)];
    }

    /// <summary>
    /// Applies the same filter across all thirteen scene tables. A prefab listed in several tables
    /// appears several times in the merged pool, which raises its chance proportionally.
    /// </summary>
    private GameObject 查找全局职业可用武器(character.职业 职业)
    {
        List<List<GameObject>> 所有池 = new List<List<GameObject>>
        {
            精灵之森掉落表1, 旧镇掉落表2, 女妖花园掉落表3, 黄昏庭院掉落表4,
            血族古堡掉落表5, 北涯雪山掉落表6, 荒蛮草原掉落表7, 永夜暗泽掉落表8,
            闹鬼农场掉落表9, 绿洲镇掉落表10, 孢子祖地掉落表11,
            天神塔遗迹掉落表12, 远古竞技场掉落表13
        };

        List<GameObject> 全池 = new List<GameObject>();
        foreach (var 池 in 所有池)
        {
            if (池 == null || 池.Count == 0) continue;
            foreach (var go in 池)
            {
                if (go == null) continue;
                EquipBase equip = go.GetComponent<EquipBase>();
                if (equip == null || equip.类型 != EquipBase.装备类型.武器) continue;
                if (equip.限制职业 != null && equip.限制职业.Count > 0 && !equip.限制职业.Contains(职业)) continue;
                全池.Add(go);
            }
        }

        if (全池.Count == 0) return null;
        return 全池[UnityEngine.Random.Range(0, 全池.Count)];
    }

    private bool 尝试首件保底武器掉落(Vector3 掉落位置)
    {
        // Continues only while the current save has not yet received this weapon, the spawner (if
        // present) is at wave 1 or lower, and a player exists as the first child of 玩家层. Any
        // failed check returns false, and 掉落物品 then continues with a normal drop.
        存档 存档 = 层级.Instance != null ? 层级.Instance.存档 : null;
        if (存档 == null) return false;

        存档类 当前存档 = 存档.获取当前玩家存档类();
        if (当前存档 == null || 当前存档.已掉落首件保底武器) return false;

        刷怪管理 刷怪 = GamePlay.Instance != null ? GamePlay.Instance.刷怪 : null;
        if (刷怪 != null && 刷怪.当前波次 > 1) return false;

        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层 == null || 玩家层.childCount == 0) return false;

        character 玩家 = 玩家层.GetChild(0)?.GetComponent<character>();
        if (玩家 == null) return false;

        character.职业 职业 = 玩家.角色职业;
        // Preference order: a class-usable weapon from the current table, then one from any scene
        // table, then the class fallback prefab, which may itself be null.
        GameObject 优先武器预制体 = 查找职业可用武器(职业) ?? 查找全局职业可用武器(职业) ?? 获取职业备选武器(职业);
        if (优先武器预制体 == null) return false;

        GameObject 武器 = 装备对象池辅助.创建装备(优先武器预制体, Vector3.zero, 层级.Instance.掉落层);
        if (武器 == null)
        {
            // Plain instantiation is used when the pool helper returns null.
            武器 = Instantiate(优先武器预制体, 层级.Instance.掉落层);
        }
        if (武器 == null) return false;

        EquipBase 武器组件 = 武器.GetComponent<EquipBase>();
        if (武器组件 == null)
        {
            Destroy(武器);
            return false;
        }

        int 品质 = 判断品质();
        // Quality is rolled normally, then raised to at least 4. For example, a roll of 2 becomes
        // 4 and a roll of 6 stays 6.
        武器组件.品质 = Mathf.Max(4, 品质);
        武器组件.等级 = 获取等级();
        武器组件.生成随机装备数值(false);

        GameObject 掉落物对象 = Instantiate(掉落物预制体, transform);
        // Non-finite coordinates leave the host at its prefab position instead of moving it.
        if (!float.IsNaN(掉落位置.x) && !float.IsNaN(掉落位置.y) && !float.IsInfinity(掉落位置.x) && !float.IsInfinity(掉落位置.y))
        {
            掉落物对象.transform.position = 掉落位置;
        }

        掉落物 掉落 = 掉落物对象.GetComponent<掉落物>();
        掉落.装备 = 武器;
        掉落.初始化掉落物();
        // The weapon moves under 掉落层 only after the host has been initialised with it; the host
        // itself stays under this object.
        武器.transform.SetParent(层级.Instance.掉落层);

        if (GamePlay.Instance.库存管理 != null)
        {
            if (GamePlay.Instance.库存管理.自动拾取装备 || GamePlay.Instance.库存管理.自动出售装备)
            {
                GamePlay.Instance.库存管理.自动拾取装备方法(掉落);
            }
        }

        // The flags are set only after the drop is built. Exceptions from the save call are
        // swallowed, so a failed write still counts the weapon as dropped in memory.
        当前存档.已掉落首件保底武器 = true;
        已掉专属武器状态 = true;

        try { 存档.保存游戏(); } catch {}
        return true;
    }

    /// <summary>
    /// 处理物品掉落逻辑 - 根据概率决定掉落装备、金钱或资源
    /// </summary>
    /// <param name="掉落位置">掉落物的生成位置</param>
    /// <param name="额外概率">额外掉出金币的概率</param>
    /// <param name="总概率">金币和物品掉落的总体概率</param>
    public void 掉落物品(Vector3 掉落位置, float 额外概率, float 总概率)
    {
        // 安全钳制掉落位置，确保不会掉到屏幕外
        if (ScreenAdapter.Instance != null)
        {
            // When the screen adapter exists, the position is clamped with a 0.3 margin before any
            // branch uses it.
            掉落位置 = ScreenAdapter.Instance.钳制世界坐标(掉落位置, 0.3f);
        }

        // 首件固定保底优先于普通装备掉落，仅刷出职业武器。
        try
        {
            // Exceptions from the guarantee are logged and ignored, so normal drops still run. A
            // true result means the guaranteed weapon replaced this whole drop.
            if (尝试首件保底武器掉落(掉落位置))
            {
                return;
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[掉率管理] 首件保底武器逻辑异常: " + ex.Message);
        }

        // 判断物品掉落概率 - 物品掉落概率高于金钱概率
        if (总概率 * 1.4f > UnityEngine.Random.value)
        {
            // The item branch is taken with chance 总概率 × 1.4. For example, 0.5 gives 70%, and
            // values above about 0.715 make it certain.
            GameObject 掉落物 = 获取随机掉落物();
            if (掉落物 == null)
            {
                Debug.LogWarning("[掉率管理] 获取随机掉落物返回null，跳过本次掉落");
                return;
            }
            
            // 判断掉落物品的品质
            bool mustDrop = false;
            int 品质 = 0;

            // 全局掉落计数：积累到400必出红装（传说）
            GamePlay.掉落计数++;
            // The shared static counter advances on every item roll that got a prefab. On reaching
            // 400 it forces quality 7 and restarts from zero.
            if (GamePlay.掉落计数 >= 400)
            {
                mustDrop = true;
                品质 = 7;
                GamePlay.掉落计数 = 0;
            }

            GameObject 掉落装备 = 装备对象池辅助.创建装备(掉落物, Vector3.zero, 层级.Instance.掉落层);
            if (掉落装备 == null)
            {
                Debug.LogWarning("[掉率管理] 装备对象池创建失败，预制体=" + 掉落物?.name);
                return;
            }
            
            EquipBase 装备 = 掉落装备.GetComponent<EquipBase>();
            if (装备 == null)
            {
                Debug.LogError("[掉率管理] 创建的装备没有EquipBase组件，预制体=" + 掉落物?.name + "，对象=" + 掉落装备?.name);
                Destroy(掉落装备);
                return;
            }

            // 保底时强制品质，否则按概率判断品质
            if (mustDrop)
            {
                装备.品质 = 品质;
            }
            else
            {
                装备.品质 = 判断品质();
                // Normal rolls use 判断品质. When 总概率 exceeds 0.5, the result is raised to at least 3,
                // so rolls of 1 and 2 become 3.
                if (总概率 > 0.5f && 装备.品质 < 3) 装备.品质 = 3;
            }

            // 设置装备等级
            初始化普通副本掉落装备(装备, "");

            bool shouldSellImmediately = 检查装备是否应立即出售(装备);
            // Once this object has 100 or more children, every new piece is sold at once, which
            // caps the number of visible hosts.
            bool shouldSellOverflow = transform.childCount >= 100;

            if (shouldSellImmediately || shouldSellOverflow)
            {
                // On an immediate sale the value is credited, gems are returned and the object is
                // pooled back. No host is created and no auto-sell check runs.
                GamePlay.Instance.增加金币(装备.价值);
                // 出售前将镶嵌的宝石退回工具包
                装备.出售前退回全部镶嵌宝石到锻造工具小包();
                装备对象池辅助.安全销毁装备(掉落装备);
                return;
            }

            // The host goes under this object. The equipment is parented to 掉落层 only after 初始化掉落物
            // has run with it.
            GameObject 掉落物对象 = Instantiate(掉落物预制体, transform);
            if (!float.IsNaN(掉落位置.x) && !float.IsNaN(掉落位置.y) && 
                !float.IsInfinity(掉落位置.x) && !float.IsInfinity(掉落位置.y))
            {
                掉落物对象.transform.position = 掉落位置;
            }
            global::掉落物 掉落物脚本 = 掉落物对象.GetComponent<global::掉落物>();
            掉落物脚本.装备 = 掉落装备;
            掉落物脚本.初始化掉落物();
            // 设置掉落装备的父物体为掉落层
            掉落装备.transform.SetParent( 层级.Instance.掉落层);

            // 自动拾取
            if (GamePlay.Instance.库存管理 != null)
            {
                // Pickup runs when either auto-pickup or auto-sell is on; the inventory method
                // decides what happens to the host.
                if (GamePlay.Instance.库存管理.自动拾取装备 == true || GamePlay.Instance.库存管理.自动出售装备 == true)
                {
                    GamePlay.Instance.库存管理.自动拾取装备方法(掉落物脚本);
                }
            }
            
            // 检查是否需要自动出售
            检查自动出售();
        }
        else
        {
            // 资源掉落（10%概率）
            if (0.1 > UnityEngine.Random.value)
            {
                // 90%概率掉落资源，10%概率掉落物品
                if (0.9 > UnityEngine.Random.value)
                {
                    // Of all non-item rolls, 10% reach this branch and 90% of those drop a
                    // resource. The remaining 1% of non-item rolls pick a scene item.
                    掉落资源(掉落位置);
                }
                else
                {
                    // 获取当前场景
                    战斗画面.场景 当前场景 = 层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景;

                    // 根据当前场景获取对应的掉落表
                    GameObject 物品 = null;
                    // These scene tables belong to the 战斗画面 component. A scene not listed leaves
                    // 物品 null unless the override below picks something.
                    switch (当前场景)
                    {
                        case 战斗画面.场景.精灵之森:
                            // 从精灵之森掉落表中随机获取物品
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森掉落);
                            break;
                        case 战斗画面.场景.旧镇:
                            // 从旧镇掉落表中随机获取物品
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇掉落);
                            break;
                        case 战斗画面.场景.女妖花园:
                            // 从女妖花园掉落表中随机获取物品
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园掉落);
                            break;
                        case 战斗画面.场景.黄昏庭院:
                            // 从黄昏庭院掉落表中随机获取物品
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院掉落);
                            break;
                        case 战斗画面.场景.血族古堡:
                            // 从血族古堡掉落表中随机获取物品
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡掉落);
                            break;
                        case 战斗画面.场景.北涯雪山:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山掉落);
                            break;
                        case 战斗画面.场景.荒蛮草原:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原掉落);
                            break;
                        case 战斗画面.场景.永夜暗泽:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽掉落);
                            break;
                        case 战斗画面.场景.闹鬼农场:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场掉落);
                            break;
                        case 战斗画面.场景.绿洲镇:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇掉落);
                            break;
                        case 战斗画面.场景.孢子祖地:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地掉落);
                            break;
                        case 战斗画面.场景.天神塔遗迹:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹掉落);
                            break;
                        case 战斗画面.场景.远古竞技场:
                            物品 = 获取场景掉落物(层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场掉落);
                            break;
                    }

                    // 20%概率改为从稀有品质物品掉落表中获取
                    if (UnityEngine.Random.value < 0.2f)
                    {
                        float randomValue = UnityEngine.Random.value;
                        // A second roll picks the override tier: below 0.03 神器, 0.03 to 0.1 传说,
                        // 0.1 to 0.3 史诗, 0.3 to 0.6 稀有, otherwise 优质. Overall, 0.6% of these drops
                        // therefore come from 神器物品掉落表.
                        if (randomValue < 0.03f)
                        {
                            物品 = 获取场景掉落物(神器物品掉落表);
                        }
                        if (randomValue >= 0.03 && randomValue < 0.1)
                        {
                            物品 = 获取场景掉落物(传说物品掉落表);
                        }
                        if (randomValue >= 0.1 && randomValue < 0.3)
                        {
                            物品 = 获取场景掉落物(史诗物品掉落表);
                        }
                        if (randomValue >= 0.3 && randomValue < 0.6)
                        {
                            物品 = 获取场景掉落物(稀有物品掉落表);
                        }
                        if (randomValue >= 0.6)
                        {
                            物品 = 获取场景掉落物(优质物品掉落表);
                        }
                    }

                    // 掉落物品 - 已有同名物品则叠加数量
                    bool 是否已存在 = false;

                    // Stacking: if a host's object has a Goodsbase with the same 物品名字, its 数量 goes
                    // up by 1 and no new drop is made. If the chosen prefab has no Goodsbase, the
                    // drop ends here when hosts exist; with no hosts, the check is skipped and the
                    // drop is created.
                    if (transform.childCount > 0 && 物品 != null)
                    {
                        Goodsbase ItemScript = 物品.GetComponent<Goodsbase>();
                        if (ItemScript == null)
                        {
                            return;
                        }

                        for (int i = 0; i < transform.childCount; i++)
                        {
                            掉落物 其身掉落物 = transform.GetChild(i).GetComponent<掉落物>();
                            if (其身掉落物 != null && 其身掉落物.装备 != null)
                            {
                                Goodsbase goodsbase = 其身掉落物.装备.GetComponent<Goodsbase>();
                                if (goodsbase != null && goodsbase.物品名字 == ItemScript.物品名字)
                                {
                                    是否已存在 = true;
                                    goodsbase.数量 += 1;
                                    break;
                                }
                            }
                        }
                    }
                    if (!是否已存在 && 物品 != null)
                    { 
                        GameObject 掉落装备 = 装备对象池辅助.创建装备(物品, Vector3.zero, 层级.Instance.掉落层);

                        // 物品可能没有 EquipBase 组件，有则初始化等级
                        EquipBase 装备1 = 掉落装备 != null ? 掉落装备.GetComponent<EquipBase>() : null;
                        // The level setter returns at once for items without an EquipBase, so
                        // plain goods keep their prefab values.
                        初始化普通副本掉落装备(装备1, "");
                        GameObject 掉落物对象 = Instantiate(掉落物预制体, transform);
                        if (!float.IsNaN(掉落位置.x) && !float.IsNaN(掉落位置.y) && 
                            !float.IsInfinity(掉落位置.x) && !float.IsInfinity(掉落位置.y))
                        {
                            掉落物对象.transform.position = 掉落位置;
                        }
                        掉落物 掉落物脚本 = 掉落物对象.GetComponent<掉落物>();
                        掉落物脚本.装备 = 掉落装备;
                        掉落物脚本.初始化掉落物();
                        // 设置掉落装备的父物体为掉落层
                        掉落装备.transform.SetParent( 层级.Instance.掉落层);
                        
                        // 自动拾取
                        if (GamePlay.Instance.库存管理 != null)
                        {
                            if (GamePlay.Instance.库存管理.自动拾取装备 == true || GamePlay.Instance.库存管理.自动出售装备 == true)
                            {
                                GamePlay.Instance.库存管理.自动拾取装备方法(掉落物脚本);
                            }
                        }
                    }
                }
            }
            else
            {
                // 掉落金币
                float 金币概率 = UnityEngine.Random.value;
                int 数量;
                bool 为钻石 = false;
                int 黄金赐福 = 0;

                // The 骑士之王赐福 value is added to the gold base only; the diamond amounts ignore it.
                if (GamePlay.Instance.赐福 == GamePlay.全局赐福.骑士之王赐福)
                {
                    黄金赐福 = (int)GamePlay.Instance.赐福数值;
                }

                // 按概率决定掉落钻石或金币及其数量
                if (金币概率 < 0.01f)
                {
                    // Each tier is base × 1.3 × 2 × 4, which is base × 10.4, rounded. Diamonds: 31
                    // below 0.01, 21 below 0.03, 10 below 0.05. Gold: 31 below 0.25, 21 below 0.6,
                    // otherwise 10. With a blessing of 2, the top gold tier is (3+2) × 10.4 = 52.
                    数量 = Mathf.RoundToInt(3 * 1.3f * 2 * 4);
                    为钻石 = true;
                }
                else if (金币概率 < 0.03f)
                {
                    数量 = Mathf.RoundToInt(2 * 1.3f * 2 * 4);
                    为钻石 = true;
                }
                else if (金币概率 < 0.05f)
                {
                    数量 = Mathf.RoundToInt(1 * 1.3f * 2 * 4);
                    为钻石 = true;
                }
                else if (金币概率 < 0.25f)
                {
                    数量 = Mathf.RoundToInt((3 + 黄金赐福) * 1.3f * 2 * 4);
                }
                else if (金币概率 < 0.6f)
                {
                    数量 = Mathf.RoundToInt((2 + 黄金赐福) * 1.3f * 2 * 4);
                }
                else
                {
                    数量 = Mathf.RoundToInt((1 + 黄金赐福) * 1.3f * 2 * 4);
                }

                // 掉落金币或钻石
                if (为钻石)
                {
                    货币对象池辅助.掉落钻石(数量, 掉落位置, GamePlay.Instance);
                }
                else
                {
                    货币对象池辅助.掉落金币(数量, 掉落位置, GamePlay.Instance);
                }

                // 额外金币掉落
                if (额外概率 > UnityEngine.Random.value)
                {
                    // An independent roll against 额外概率 adds 21 gold (2 × 10.4, rounded) on top of
                    // either currency.
                    货币对象池辅助.掉落金币(Mathf.RoundToInt(2 * 1.3f * 2 * 4), 掉落位置, GamePlay.Instance);
                }
            }
        }
    
    }
    /// <summary>
    /// 处理资源掉落逻辑 - 从当前场景掉落表随机获取资源
    /// </summary>
    /// <param name="掉落位置">掉落物的生成位置</param>
    public void 掉落资源(Vector3 掉落位置)
    {
        // 获取当前场景
        战斗画面.场景 当前场景 = 层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景;

        // Uses the list built by 计算掉率 and falls back to the map config for the current scene when
        // it is empty, for example before 计算掉率 has run.
        List<资源UI.资源类型> 资源池 = 当前资源掉落表;
        if (资源池 == null || 资源池.Count == 0)
        {
            资源池 = 获取场景资源掉落池(当前场景);
        }

        if (资源池 == null || 资源池.Count == 0)
        {
            return;
        }

        int 随机索引 = UnityEngine.Random.Range(0, 资源池.Count);
        资源UI.资源类型 资源 = 资源池[随机索引];
        资源UI 资源服务 = GamePlay.Instance != null ? GamePlay.Instance.资源 : null;
        if (资源服务 == null)
        {
            Debug.LogWarning("[掉率管理] 资源UI未初始化，跳过资源掉落。");
            return;
        }
        // A resource is skipped with a warning unless the resource UI exists, has a material
        // anchor for the type and has an icon for that anchor. Each lookup needs the result of the
        // previous one.
        材料base 材料组件 = 资源服务.获取材料base(资源);
        if (材料组件 == null)
        {
            Debug.LogWarning($"[掉率管理] 资源{资源}缺少材料锚点，跳过此次掉落。");
            return;
        }
        Sprite 图标 = 资源服务.获取资源图标(材料组件);
        if (图标 == null)
        {
            Debug.LogWarning($"[掉率管理] 资源{资源}缺少图标，跳过此次掉落。");
            return;
        }
        创建资源掉落物(资源, 掉落位置, 图标);
    }

    /// <summary>
    /// 创建资源掉落物 - 生成并初始化一个资源掉落物
    /// </summary>
    /// <param name="资源">掉落的资源类型</param>
    /// <param name="创建位置">掉落物创建的位置</param>
    /// <param name="图标">资源的图标精灵</param>
    public void 创建资源掉落物(资源UI.资源类型 资源, Vector3 创建位置, Sprite 图标)
    {
        // 安全钳制世界坐标，确保不会掉到屏幕外
        if (ScreenAdapter.Instance != null)
        {
            // As with item drops, the position is clamped, and a non-finite one leaves the host at
            // its prefab position.
            创建位置 = ScreenAdapter.Instance.钳制世界坐标(创建位置, 0.3f);
        }
        GameObject 拾取物 = Instantiate(掉落物预制体, transform);
        if (!float.IsNaN(创建位置.x) && !float.IsNaN(创建位置.y) && 
            !float.IsInfinity(创建位置.x) && !float.IsInfinity(创建位置.y))
        {
            拾取物.transform.position = 创建位置;
        }
        掉落物 掉落脚本 = 拾取物.GetComponent<掉落物>();
        掉落脚本.资源类型 = 资源; // 保存资源名称
        // The host shows the icon with a count of 1, matching the single unit credited when it
        // arrives.
        掉落脚本.初始化资源掉落物(图标, 1);
        // The target is fixed now: the 资源UI field if set, else the matching material's anchor,
        // else the host's own position.
        资源UI 资源服务 = GamePlay.Instance.资源;
        // 计算目标位置：优先使用外部指定的资源UI.transform
        Vector3 目标位置 = this.资源UI != null
            ? this.资源UI.position
            : (资源服务.获取材料base(资源)?.transform?.GetComponent<RectTransform>()?.position ?? 拾取物.transform.position);

        // 使用DOTween移动到资源UI位置
        掉落脚本.移动到(目标位置, 1f, () =>
        {
            // 增加对应资源数量（基础掉落1点）
            增加资源(资源, 1);
            
            // 特殊处理情绪价值（需要调用专门的刷新方法）
            if (资源 == global::资源UI.资源类型.情绪价值)
            {
                // 情绪价值 has its own refresh. Every other type is redrawn from the value read back
                // through 获取资源当前值, and that redraw needs the anchor lookup to succeed.
                资源服务.刷新情绪价值();
            }
            else
            {
                材料base 材料脚本 = 资源服务.获取材料base(资源);
                if (材料脚本 != null)
                {
                    long 当前值 = 获取资源当前值(资源);
                    资源服务.刷新单个资源(当前值, 材料脚本);
                }
            }
            // 销毁掉落物
            if (拾取物 != null && 拾取物.activeInHierarchy)
            {
                // The completion callback destroys the host only if it is still active, so a host
                // already deactivated elsewhere is left alone.
                Destroy(拾取物);
            }
        });
    }
    
    /// <summary>
    /// 增加指定类型资源
    /// </summary>
    /// <param name="类型">资源类型</param>
    /// <param name="数量">增加的数量</param>
    private void 增加资源(资源UI.资源类型 类型, int 数量)
    {
        // Each resource type maps to one counter on 资源UI, and a type without a case adds nothing.
        // 获取资源当前值 mirrors this switch, so a new type needs a case in both methods.
        资源UI 资源服务 = GamePlay.Instance.资源;
        switch (类型)
        {
            case global::资源UI.资源类型.主教_圣水: 资源服务.主教_圣水 += 数量; break;
            case global::资源UI.资源类型.主教_曲奇: 资源服务.主教_曲奇 += 数量; break;
            case global::资源UI.资源类型.冰法师_冰晶蝴蝶: 资源服务.冰法师_冰晶蝴蝶 += 数量; break;
            case global::资源UI.资源类型.冰法师_魔镜: 资源服务.冰法师_魔镜 += 数量; break;
            case global::资源UI.资源类型.狂战士_汉堡: 资源服务.狂战士_汉堡 += 数量; break;
            case global::资源UI.资源类型.狂战士_麻绳: 资源服务.狂战士_麻绳 += 数量; break;
            case global::资源UI.资源类型.忍者_艾草: 资源服务.忍者_艾草 += 数量; break;
            case global::资源UI.资源类型.忍者_铁甲将军: 资源服务.忍者_铁甲将军 += 数量; break;
            case global::资源UI.资源类型.猎人_宠物摇铃: 资源服务.猎人_宠物摇铃 += 数量; break;
            case global::资源UI.资源类型.猎人_钓鱼竿: 资源服务.猎人_钓鱼竿 += 数量; break;
            case global::资源UI.资源类型.改名卡: 资源服务.改名卡 += 数量; break;
            case global::资源UI.资源类型.灵魂石: 资源服务.灵魂石 += 数量; break;
            case global::资源UI.资源类型.简历: 资源服务.简历 += 数量; break;
            case global::资源UI.资源类型.遗迹钥匙: 资源服务.遗迹钥匙 += 数量; break;
            case global::资源UI.资源类型.情绪价值: 资源服务.情绪价值 += 数量; break;
            case global::资源UI.资源类型.树枝: 资源服务.树枝 += 数量; break;
            case global::资源UI.资源类型.松木: 资源服务.松木 += 数量; break;
            case global::资源UI.资源类型.橡木: 资源服务.橡木 += 数量; break;
            case global::资源UI.资源类型.胡桃: 资源服务.胡桃 += 数量; break;
            case global::资源UI.资源类型.银木: 资源服务.银木 += 数量; break;
            case global::资源UI.资源类型.水: 资源服务.水 += 数量; break;
            case global::资源UI.资源类型.废料: 资源服务.废料 += 数量; break;
        }
    }
    
    /// <summary>
    /// 获取指定类型资源的当前值
    /// </summary>
    /// <param name="类型">资源类型</param>
    /// <returns>返回当前资源数量</returns>
    private long 获取资源当前值(资源UI.资源类型 类型)
    {
        // Types not listed here read as 0.
        资源UI 资源服务 = GamePlay.Instance.资源;
        switch (类型)
        {
            case global::资源UI.资源类型.主教_圣水: return 资源服务.主教_圣水;
            case global::资源UI.资源类型.主教_曲奇: return 资源服务.主教_曲奇;
            case global::资源UI.资源类型.冰法师_冰晶蝴蝶: return 资源服务.冰法师_冰晶蝴蝶;
            case global::资源UI.资源类型.冰法师_魔镜: return 资源服务.冰法师_魔镜;
            case global::资源UI.资源类型.狂战士_汉堡: return 资源服务.狂战士_汉堡;
            case global::资源UI.资源类型.狂战士_麻绳: return 资源服务.狂战士_麻绳;
            case global::资源UI.资源类型.忍者_艾草: return 资源服务.忍者_艾草;
            case global::资源UI.资源类型.忍者_铁甲将军: return 资源服务.忍者_铁甲将军;
            case global::资源UI.资源类型.猎人_宠物摇铃: return 资源服务.猎人_宠物摇铃;
            case global::资源UI.资源类型.猎人_钓鱼竿: return 资源服务.猎人_钓鱼竿;
            case global::资源UI.资源类型.改名卡: return 资源服务.改名卡;
            case global::资源UI.资源类型.灵魂石: return 资源服务.灵魂石;
            case global::资源UI.资源类型.简历: return 资源服务.简历;
            case global::资源UI.资源类型.遗迹钥匙: return 资源服务.遗迹钥匙;
            case global::资源UI.资源类型.情绪价值: return 资源服务.情绪价值;
            case global::资源UI.资源类型.树枝: return 资源服务.树枝;
            case global::资源UI.资源类型.松木: return 资源服务.松木;
            case global::资源UI.资源类型.橡木: return 资源服务.橡木;
            case global::资源UI.资源类型.胡桃: return 资源服务.胡桃;
            case global::资源UI.资源类型.银木: return 资源服务.银木;
            case global::资源UI.资源类型.水: return 资源服务.水;
            case global::资源UI.资源类型.废料: return 资源服务.废料;
            default: return 0;
        }
    }


    /// <summary>
    /// 掉落金币 - 转发到货币对象池辅助
    /// </summary>
    /// <param name="数量">掉落的金币数量</param>
    /// <param name="掉落位置">金币掉落的位置</param>
    public void 掉落金币(int 数量, Vector3 掉落位置)
    {
        // Wrappers that let callers holding only this component spawn currency through the shared
        // pool helper.
        货币对象池辅助.掉落金币(数量, 掉落位置, GamePlay.Instance);
    }

    /// <summary>
    /// 掉落钻石 - 转发到货币对象池辅助
    /// </summary>
    /// <param name="数量">掉落的钻石数量</param>
    /// <param name="掉落位置">钻石掉落的位置</param>
    public void 掉落钻石(int 数量, Vector3 掉落位置)
    {
        货币对象池辅助.掉落钻石(数量, 掉落位置, GamePlay.Instance);
    }


    /// <summary>
    /// 初始化装备掉落的对象池
    /// </summary>
    public void 初始化对象池()
    {
        // 装备掉落使用货币对象池辅助里的对象池管理器
        货币对象池辅助.对象池管理器可用();
    }

    /// <summary>
    /// 随机获取掉落物 - 从当前掉落表中随机选择一个物品，避免场景循环期内的重复
    /// </summary>
    /// <returns>返回随机选中的掉落物预制体</returns>
    public GameObject 获取随机掉落物()
    {
        // An empty or null table logs a warning and returns null, which 掉落物品 treats as no drop.
        if (当前掉落表 == null || 当前掉落表.Count == 0)
        {
            Debug.LogWarning("[掉率管理] 当前掉落表为空，无法获取随机掉落物");
            return null;
        }

        战斗画面.场景 场景 = 获取当前场景枚举();
        // Reset rule: a scene change, or any difference from the snapshot in content or order,
        // clears the bag and retakes the snapshot.
        if (抽样场景 != 场景 || !抽样掉落表快照.SequenceEqual(当前掉落表))
        {
            抽样场景 = 场景;
            抽样掉落表快照.Clear();
            抽样掉落表快照.AddRange(当前掉落表);
            待抽装备.Clear();
        }

        if (待抽装备.Count == 0)
        {
            foreach (GameObject 掉落项 in 当前掉落表)
            {
                // The refill takes each prefab with an EquipBase once, so duplicates in the table
                // do not raise its odds within a cycle. For example, [A,B,A,C] fills {A,B,C};
                // three draws hand out each once and the fourth draw refills.
                if (掉落项 != null && 掉落项.GetComponent<EquipBase>() != null && !待抽装备.Contains(掉落项))
                {
                    待抽装备.Add(掉落项);
                }
            }

            // Fisher–Yates shuffle; because Random.Range's integer upper bound is exclusive, j
            // covers 0 to i.
            for (int i = 待抽装备.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                GameObject temp = 待抽装备[i];
                待抽装备[i] = 待抽装备[j];
                待抽装备[j] = temp;
            }
        }

        // The bag is still empty only when no entry has an EquipBase, and then null is returned.
        if (待抽装备.Count == 0)
        {
            return null;
        }

        // Taking from the end avoids shifting the remaining elements.
        int 下一个索引 = 待抽装备.Count - 1;
        GameObject 下一个掉落项 = 待抽装备[下一个索引];
        待抽装备.RemoveAt(下一个索引);
        return 下一个掉落项;
    }

    /// <summary>
    /// 从场景掉落表中获取掉落物 - 获取场景特定掉落表中的随机物品
    /// </summary>
    /// <param name="表">场景掉落表</param>
    /// <returns>返回随机选中的掉落物预制体，空表则为null</returns>
    public GameObject 获取场景掉落物(List<GameObject> 表)
    {
        if (表 == null || 表.Count == 0)
        {
            Debug.LogWarning("[掉率配置] 尝试从空的场景/稀有物品掉落表中获取物品，已跳过本次掉落。");
            return null;
        }

        // Uniform pick with repeats allowed, unlike the shuffle bag. A null entry in the table can
        // be returned.
        int 索引 = UnityEngine.Random.Range(0, 表.Count);
        return 表[索引];
    }

    private void 失效掉落等级缓存()
    {
        地图掉落等级配置缓存 = null;
    }

    /// <summary>
    /// Lazy cache of the map provider. A null lookup is not cached, so each later call retries
    /// until a provider is found.
    /// </summary>
    private 地图 地图掉落等级配置缓存;

    private 地图 获取地图掉落等级配置提供者()
    {
        if (地图掉落等级配置缓存 != null) return 地图掉落等级配置缓存;

        地图掉落等级配置缓存 = 地图.获取掉落等级配置提供者();
        return 地图掉落等级配置缓存;
    }

    private bool 尝试通过表驱动计算掉落等级范围(战斗画面.场景 场景, int 难度, int 层数, out int 最低, out int 最高)
    {
        // Every branch of this method reports success. When the provider is missing or has no
        // entry, it logs an error and yields level range 1 to 1 instead of using another formula.
        最低 = 1;
        最高 = 1;

        地图 提供者 = 获取地图掉落等级配置提供者();
        if (提供者 == null)
        {
            Debug.LogError($"[掉率管理] 普通地图掉落等级缺少主场景配置提供者，已禁止使用其他公式。场景={场景} 难度={难度} 层数={层数}");
            return true;
        }

        if (提供者.尝试查询掉落等级范围(场景, 难度, 层数, out 最低, out 最高))
        {
            return true;
        }

        Debug.LogError($"[掉率管理] 普通地图掉落等级未命中正式掉落表，已禁止使用其他公式。场景={场景} 难度={难度} 层数={层数}");
        最低 = 1;
        最高 = 1;
        return true;
    }

    private void 计算新版掉落等级范围(战斗画面.场景 场景, int 难度, int 层数, out int 最低, out int 最高)
    {
        // Difficulty is clamped to 1 to 6 and layer to at least 1 before either lookup, so
        // difficulty 9 queries as 6 and layer 0 as 1. The outer-domain range takes precedence over
        // the map table when it answers.
        难度 = Mathf.Clamp(难度, 1, 6);
        层数 = Mathf.Max(1, 层数);

        if (外域管理.获取外域掉落等级范围(场景, 难度, 层数, out 最低, out 最高))
        {
            return;
        }

        if (尝试通过表驱动计算掉落等级范围(场景, 难度, 层数, out 最低, out 最高))
        {
            return;
        }
    }

    /// <summary>
    /// 获取装备等级 - 使用表驱动掉落等级计算策略（支持最低门槛校验）
    /// </summary>
    /// <returns>返回装备等级</returns>
    public int 获取等级()
    {
        // Without a battle screen the level is 1.
        战斗画面 战斗画面脚本 = (层级.Instance != null && 层级.Instance.战斗画面 != null)
            ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;

        if (战斗画面脚本 == null)
        {
            return 1;
        }

        int 表驱动等级下限;
        int 表驱动等级上限;
        查询掉落等级范围(战斗画面脚本.当前场景, 战斗画面脚本.当前场景难度, 战斗画面脚本.当前层数, out 表驱动等级下限, out 表驱动等级上限);
        // The +1 makes the integer Range include the upper bound. For example, range 10 to 12
        // yields 10, 11 or 12 before EquipData.限制装备等级 is applied.
        int 随机等级 = UnityEngine.Random.Range(表驱动等级下限, 表驱动等级上限 + 1);
        return EquipData.限制装备等级(随机等级);
    }

    private void 初始化普通副本掉落装备(EquipBase 装备, string 来源)
    {
        if (装备 == null) return;

        // The level is assigned before 生成随机装备数值 is called, and a null equipment is ignored.
        装备.等级 = 获取等级();
        装备.生成随机装备数值(false);
    }

    public void 查询掉落等级范围(战斗画面.场景 场景, int 难度, int 层数, out int 最低, out int 最高)
    {
        计算新版掉落等级范围(场景, 难度, 层数, out 最低, out 最高);
    }

    public void 查询掉落等级范围(战斗画面.场景 场景, int 难度, int 起始层, int 结束层, out int 最低, out int 最高)
    {
        // Both layers are clamped to at least 1 and swapped if reversed; the low bound comes from
        // the first layer and the high bound from the last. For example, layers 5 and 2 become 2
        // to 5, and with a layer-2 low of 10 and a layer-5 high of 30 the result is 10 to 30. 最高
        // never ends below 最低.
        起始层 = Mathf.Max(1, 起始层);
        结束层 = Mathf.Max(1, 结束层);
        if (结束层 < 起始层)
        {
            int 临时 = 起始层;
            起始层 = 结束层;
            结束层 = 临时;
        }

        int 当前下限;
        int 当前上限;
        int 目标下限;
        int 目标上限;
        查询掉落等级范围(场景, 难度, 起始层, out 当前下限, out 当前上限);
        查询掉落等级范围(场景, 难度, 结束层, out 目标下限, out 目标上限);

        最低 = Mathf.Max(1, 当前下限);
        最高 = Mathf.Max(最低, 目标上限);
    }

    /// <summary>
    /// 判断装备品质 - 根据各品质概率随机确定装备品质
    /// </summary>
    /// <returns>返回装备品质等级（1-7）</returns>
    public int 判断品质()
    {
        // 生成0-100的随机数
        float 随机值 = UnityEngine.Random.Range(0f, 100f);
        
        // 按照从高到低的顺序判断
        if (随机值 < 神器) return 7;               // 金色品质
        // Thresholds are cumulative and checked from the rarest down with a single roll. With
        // level-3 chances, a roll of 10 passes 神器, 传说, 史诗 and 超凡 and lands under 稀有 17, giving 3;
        // a roll of 25 gives 2 and 35 gives 1. Quality 3 therefore covers rolls from 2 to 17, 15%
        // in all.
        if (随机值 < 传说) return 6;               // 红色品质
        if (随机值 < 史诗) return 5;               // 橙色品质
        if (随机值 < 超凡) return 4;               // 紫色品质
        if (随机值 < 稀有) return 3;               // 蓝色品质
        if (随机值 < 优质) return 2;               // 浅绿色品质
        return 1;                                  // 绿色品质
    }
}

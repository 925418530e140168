/*
 * Holds state for the partial 存档 MonoBehaviour, a tracker for multi-stage load progress, and the
 * serializable classes that make up one save record. The 存档 part keeps lookup caches for
 * equipment, affix and appearance prefabs, sets of warehouse indices, save and backup timestamps,
 * and static performance readings that any script can read. 存档加载进度管理器 keeps one persistent
 * instance. A caller hands a stage list to 开始加载, reports progress through 更新阶段进度 or 完成阶段, each of
 * which recomputes a weighted total and raises On进度变化, then calls 结束加载. 存档类 is a flat record whose
 * field initializers set the values a fresh save starts with.
 */
using DG.Tweening;
using static GamePlay;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Points the character at a building and a slot index in that building; if either argument is
    /// null the method returns early and the character keeps its previous building and index.
    /// </summary>
    private void 同步角色入驻状态(character ch, 建筑项 建筑, int 序号)
    {
        if (ch == null || 建筑 == null)
        {
            return;
        }
        // Building and index are written together so the pair never mixes a new building with an
        // old slot number.
        ch.正在入驻 = 建筑;
        ch.入驻序号 = 序号;
    }

    // 标题态（未开局/新档）禁止进入战斗：只放行玩家点击“开始”按钮那一次入口
    private bool _标题态禁止进入战斗 = true;
    /// <summary>
    /// Starts as a non-empty reason string, matching the flag above, which starts true.
    /// </summary>
    private string _标题态禁止进入战斗原因 = "初始化";

    /// <summary>
    /// List&lt;T&gt; does not override Equals, so entries here are keyed by list reference: two
    /// different lists holding the same items get separate inner caches.
    /// </summary>
    private readonly Dictionary<List<EquipBase>, Dictionary<string, GameObject>> _装备预制体缓存 = new Dictionary<List<EquipBase>, Dictionary<string, GameObject>>();
    private readonly Dictionary<string, GameObject> _装备读档预制体缓存 = new Dictionary<string, GameObject>();
    private readonly List<GameObject> _全局装备读档候选列表 = new List<GameObject>();
    /// <summary>
    /// OrdinalIgnoreCase means keys differing only in letter case, such as "Sword" and "sword",
    /// resolve to the same prefab entry.
    /// </summary>
    private readonly Dictionary<string, GameObject> _全局装备读档索引 = new Dictionary<string, GameObject>(System.StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Also case-insensitive, like the global equipment index above.
    /// </summary>
    private readonly Dictionary<string, GameObject> _全局词条预制体缓存 = new Dictionary<string, GameObject>(System.StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, GameObject> _角色外观资源缓存 = new Dictionary<string, GameObject>();
    /// <summary>
    /// Warehouse indices are held in sets, so adding the same index twice leaves one entry.
    /// </summary>
    private readonly HashSet<int> _已加载读档仓库 = new HashSet<int>();
    private readonly HashSet<int> _读档中仓库 = new HashSet<int>();
    /// <summary>
    /// Starts at -999 so the recorded last-save time lies far before any real time value at
    /// startup.
    /// </summary>
    private float _上次保存时间 = -999f;
    // 自动备份上周期
    private DateTime 上次备份时间 = DateTime.MinValue;
    /// <summary>
    /// Static, so these exit flags are shared by every 存档 instance rather than held per object.
    /// </summary>
    private static bool _退出中 = false;
    private static bool _正在退出应用 = false;
    // 允许自动保存
    public bool 允许存档 = true;
    // ================== 性能监控（跨脚本状态 + 详情） ==================
    /// <summary>最近一次读档完成时间，用于 1 秒缓冲减少卡顿</summary>
    public static float 最近读档完成时间 = -999f;
    /// <summary>最近耗时阶段（开始 - 结束）</summary>
    public static string 最近性能阶段 = "空闲";
    /// <summary>最近耗时阶段详情：仓库名 / 物品预制体名 / ID 等</summary>
    public static string 最近性能详情 = string.Empty;
    /// <summary>最近阶段的开始时间（Time.unscaledTime）</summary>
    public static float 最近性能阶段开始时间 = -999f;
    /// <summary>最近阶段对应的背包仓库索引（-1 表示无）</summary>
    public static int 最近性能仓库索引 = -1;
    /// <summary>最近阶段累计处理的物品数量（读档场景）</summary>
    public static int 最近性能物品计数 = 0;
    /// <summary>最近阶段的物品预制体名（空表示无）</summary>
    public static string 最近性能物品名 = string.Empty;
    /// <summary>最近性能落点是否发生于背包打开瞬间之前（true=读档/打开前，false=打开后延迟）</summary>
    public static bool 最近性能阶段发生于背包打开 = false;
    /// <summary>最近性能阶段对应的背包会话序号（与面板进出配对）</summary>
    public static int 最近性能阶段背包会话序号 = -1;
    /// <summary>最近性能阶段背包打开后秒数（-1 表示非开背包缓冲期间）</summary>
    public static float 最近性能阶段背包打开后秒数 = -1f;
    /// <summary>上次保存耗时（毫秒）</summary>
    public static float 最近保存耗时毫秒 { get; private set; } = 0f;
    /// <summary>上次保存的内存增量（MB）</summary>
    public static int 最近保存内存增量MB { get; private set; } = 0;
    /// <summary>上次保存完成的时间</summary>
    public static float 最近保存完成时间 { get; private set; } = -999f;
    // ================================================================
    private static readonly object 保存锁 = new object();
    /// <summary>
    /// Static and declared next to 保存锁, so the "save in progress" state is shared across all
    /// instances.
    /// </summary>
    private static bool 正在执行保存 = false;

    /// <summary>
    /// Static queue of callbacks that each take an ES3File; it is shared by every instance and
    /// begins empty.
    /// </summary>
    private static readonly List<Action<ES3File>> _待保存操作 = new List<Action<ES3File>>();

    private static int _可获得判定池计数 = -1;
    private float _上次刷新存档时间 = -999f;

    /// <summary>
    /// Both slot arrays have fixed length 3, so only indices 0 to 2 are valid; any other index
    /// throws IndexOutOfRangeException.
    /// </summary>
    private readonly bool[] _存档槽已存在 = new bool[3];
    private readonly bool[] _存档槽状态已初始化 = new bool[3];

    /// <summary>
    /// With no explicit values, the members map to integers 0 for 简体中文 through 9 for 德语 in
    /// declaration order, so reordering them changes those integers.
    /// </summary>
    public enum 语言
    {
        简体中文,
        繁体中文,
        英文,
        日语,
        韩语,
        泰语,
        法语,
        西班牙语,
        葡萄牙语,
        德语
    }
}
/// <summary>
/// Tracks load progress as a weighted average over named stages and reports it through optional
/// UnityAction callbacks; the callbacks are plain fields, so assigning one replaces the previous
/// handler.
/// </summary>
public class 存档加载进度管理器 : MonoBehaviour
{
    // 单例模式（可选，方便全局访问）
    public static 存档加载进度管理器 Instance { get; private set; }

    // 当前总进度（0~1）
    private float _总进度 = 0f;
    /// <summary>
    /// Read-only view; only 计算总进度 and 结束加载 write the backing field.
    /// </summary>
    public float 总进度 => _总进度;

    // 是否正在存档加载
    private bool _正在加载 = false;
    public bool 正在加载 => _正在加载;

    // 加载阶段列表（名称 + 权重）
    [Serializable]
    public class 加载阶段
    {
        public string 名称;   // 如 "角色数据"
        public float 权重;   // 该阶段占总进度的比例（总和1）
        public float 当前进度; // 该阶段内部进度 0~1
        public bool 已完成;
    }
    /// <summary>
    /// Starts empty, so stage calls made before 开始加载 fail the range checks and do nothing.
    /// </summary>
    List<加载阶段> _加载阶段列表 = new List<加载阶段>();

    // 进度变化回调（可选）
    public UnityEngine.Events.UnityAction<float> On进度变化;
    // 阶段切换回调（可选）
    public UnityEngine.Events.UnityAction<string> On阶段变化;
    // 加载完成回调（可选）
    public UnityEngine.Events.UnityAction On加载完成;

    /// <summary>
    /// The first instance to wake becomes Instance and survives scene loads; any later copy
    /// destroys its whole GameObject, including other components on it.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 开始加载存档，传入阶段列表（每个阶段可指定名称和权重）
    /// </summary>
    public void 开始加载(List<加载阶段> 阶段列表)
    {
        // A null argument becomes an empty list. The caller's list is stored by reference, so the
        // loop below resets the caller's own stage objects.
        _加载阶段列表 = 阶段列表 ?? new List<加载阶段>();
        _正在加载 = true;
        // No progress callback is raised here; listeners first hear about progress on the next
        // stage update.
        _总进度 = 0f;
        foreach (var stage in _加载阶段列表)
        {
            stage.当前进度 = 0f;
            stage.已完成 = false;
        }
        Debug.Log($"[存档加载] 开始加载，共 {_加载阶段列表.Count} 个阶段");
    }

    /// <summary>
    /// 更新某个阶段的内部进度（0~1）
    /// </summary>
    public void 更新阶段进度(int 阶段索引, float 进度)
    {
        // An out-of-range index is ignored silently and no callback fires.
        if (阶段索引 < 0 || 阶段索引 >= _加载阶段列表.Count) return;
        // Clamping keeps stage progress in 0 to 1, so 1.3 becomes 1 and -0.2 becomes 0. This does
        // not set 已完成, so a stage at 1 is still reported by 获取当前阶段名称 until 完成阶段 is called.
        _加载阶段列表[阶段索引].当前进度 = Mathf.Clamp01(进度);
        计算总进度();
    }

    /// <summary>
    /// 标记某个阶段为完成（内部进度设为100%）
    /// </summary>
    public void 完成阶段(int 阶段索引)
    {
        if (阶段索引 < 0 || 阶段索引 >= _加载阶段列表.Count) return;
        _加载阶段列表[阶段索引].当前进度 = 1f;
        _加载阶段列表[阶段索引].已完成 = true;
        Debug.Log("[存档加载] 阶段完成: " + _加载阶段列表[阶段索引].名称);
        计算总进度();
    }

    /// <summary>
    /// 根据所有阶段的进度和权重计算总进度
    /// </summary>
    private void 计算总进度()
    {
        // Progress is divided by the summed weights, so weights need not add to 1. Example:
        // weights 0.3 and 0.7 at progress 1 and 0.5 give (0.3 + 0.35) / 1.0 = 0.65, and weights 1
        // and 3 at the same progress give (1 + 1.5) / 4 = 0.625. If all weights are zero the total
        // is 0.
        float 总权重 = 0f;
        float 总完成度 = 0f;
        foreach (var stage in _加载阶段列表)
        {
            总权重 += stage.权重;
            总完成度 += stage.当前进度 * stage.权重;
        }
        _总进度 = (总权重 > 0) ? (总完成度 / 总权重) : 0f;
        On进度变化?.Invoke(_总进度);
    }

    /// <summary>
    /// 结束加载（总进度设为100%）
    /// </summary>
    public void 结束加载()
    {
        // Forces the total to 1 whatever the stages say, but leaves their 已完成 flags untouched and
        // raises On加载完成 without also raising On进度变化.
        _正在加载 = false;
        _总进度 = 1f;
        On加载完成?.Invoke();
        Debug.Log($"[存档加载] 加载完成");
    }

    /// <summary>
    /// 获取当前阶段名称（用于UI显示）
    /// </summary>
    public string 获取当前阶段名称()
    {
        // Returns the first unfinished stage in list order, not the one furthest along; an empty
        // list or all stages finished yields "加载完成".
        foreach (var stage in _加载阶段列表)
        {
            if (!stage.已完成)
                return stage.名称;
        }
        return "加载完成";
    }
}

/// <summary>
/// 商店限购记录（最小集）：
/// 商品键 = 类型:索引，例如 GiftBox:0 / Crystal:2 / Card:1
/// </summary>

[Serializable]
public class 商店限购存档项
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a new record has a usable but empty key.
    /// </summary>
    public string 商品键 = "";        // 类型:索引
    public long 窗口起始时间戳;       // Unix 秒
    public int 已购次数;              // 窗口内已购次数
}

/// <summary>
/// Field initializers give the values a brand-new save starts with; lists are created empty so code
/// reading a fresh record need not check for null.
/// </summary>
[Serializable]
public class 存档类
{
    public List<角色存档> 玩家区 = new List<角色存档>();
    public List<角色存档> 待战区 = new List<角色存档>();

    public List<物品存档> 玩家库存1 = new List<物品存档>();
    public List<物品存档> 玩家库存2 = new List<物品存档>();
    public List<物品存档> 玩家库存3 = new List<物品存档>();
    public List<物品存档> 玩家库存4 = new List<物品存档>();
    public List<物品存档> 玩家库存5 = new List<物品存档>();
    public List<物品存档> 玩家库存6 = new List<物品存档>();
    public List<物品存档> 玩家库存7 = new List<物品存档>();
    public List<物品存档> 玩家库存8 = new List<物品存档>();
    public List<物品存档> 玩家库存9 = new List<物品存档>();
    public List<物品存档> 玩家藏品库存 = new List<物品存档>();

    public List<角色存档> 招募区 = new List<角色存档>();

    /// <summary>
    /// Stored as long, so these amounts can go past the int range on their own; the separate int
    /// fields below hold the part counted in billions.
    /// </summary>
    public long 金币 = 0;
    public long 钻石 = 0;

    // 货币超出 10 亿部分按 10 亿存档，避免长期挂机后超过 int 范围
    public int 金币十亿;
    public int 钻石十亿;

    public int 记录天 = 0;
    public int 记录时 = 2; // 当前地图默认为 2小时
    public int 记录分 = 0;
    public int 记录秒 = 0;
    public int 冒险等级 = 1;
    /// <summary>
    /// Zero converted to the enum, which is the enum's first member unless it assigns values
    /// explicitly.
    /// </summary>
    public 战斗画面.场景 当前场景 = 0;
    public int 当前层数 = 1;
    public int 当前波次 = 1;
    public int 当前场景难度 = 1; // 新增：玩家选择的难度(1~3)
    public bool 自动复活 = false;
    public bool 自动进入下一层 = true;
    public bool 自动晋级更高难度和新副本 = false;
    public int 当前战斗风格 = 0;
    public bool 团灭后回退5层 = true;
    public 资源存档类 资源数据 = new 资源存档类();
    public int 刷新次数;
    /// <summary>
    /// Default screen positions and scale of 1 used until the player moves or zooms the view.
    /// </summary>
    public Vector3 头像父级坐标 = new Vector3(-739, 0, 0);
    public Vector3 场景坐标 = new Vector3(0, 0, 0);
    public Vector3 控件坐标 = new Vector3(745, -152, 0);
    public float 场景缩放 = 1f;
    public float UI缩放 = 1f;
    public bool 已手动拖拽场景 = false;
    /// <summary>
    /// A fresh save starts with one warehouse unlocked, alongside the nine inventory lists and the
    /// collection list above.
    /// </summary>
    public int 已解锁仓库 = 1;
    //快速转职
    public bool 挑战1 = false;
    public bool 挑战2 = false;
    public bool 挑战3 = false;
    public bool 挑战4 = false;
    public string 挑战1_名称 = "";
    public string 挑战2_名称 = "";
    public string 挑战3_名称 = "";
    public string 挑战4_名称 = "";
    public int 挑战1_立绘序号 = 0;
    public int 挑战2_立绘序号 = 0;
    public int 挑战3_立绘序号 = 0;
    public int 挑战4_立绘序号 = 0;
    //主动出售
    public int 出售颜色 = 1;
    //自动领取
    public bool 奖励领取 = false;
    // 一次性补偿：已包含在读档前已完成的补偿 ID（读档时排除）
    public List<string> 补偿已领取ID = new List<string>();
    // 新建存档标记：为 true 时不触发并不补偿一次性补偿（仅用于新存档）
    public bool 新建存档不触发一次性补偿 = false;

    //限制等级
    public int 限制等级 = 100;

    //自动拾取
    public bool 自动拾取装备 = false;

    // 高级整理（新自动卖装备）
    public bool 自动出售装备 = false;
    public bool 收藏页允许拾取 = false;
    public bool 上锁后也允许单件出售 = false;
    public bool 出售条件开关已初始化 = false;
    public bool 出售条件_品质 = true;
    public bool 出售条件_等级 = true;
    public bool 出售条件使用或者 = false;
    public bool 仅品质7受等级限制 = false;

    // 自动出售藏品
    public List<int> 藏品页索引 = new List<int>();

    // 整理页面筛选条件
    public int 筛选_分类 = 0;              // 装备下标0武器1头盔2衣服3护腕4护腿5戒指，非装备下标0角色碎片1皮肤2果实3转职材料
    public int 筛选_品质 = 0;              // 0全部1白2绿3蓝4紫5粉6金7彩
    public int 筛选_等级模式 = 0;          // 0全部1以下2以上
    public bool 筛选_仅锁定 = false;
    public bool 筛选_仅可装备 = false;
    public string 筛选_关键词 = "";      // 预留搜索关键词
    public 设置UI.显示模式 显示设置;
    // 精灵之森难度解锁状态（每个元素对应 mainFrame.子级 的序号，值 0 = 未解锁，1 = 已解锁）
    public int 精灵之森难度解锁 = 1;
    public int 旧镇难度解锁 = 1;
    public int 女妖花园难度解锁 = 1;
    public int 黄昏庭院难度解锁 = 1;
    public int 血族古堡难度解锁 = 1;
    public int 北涯雪山难度解锁 = 1;
    public int 荒蛮草原难度解锁 = 1;
    public int 永夜暗泽难度解锁 = 1;
    public int 闹鬼农场难度解锁 = 1;
    public int 绿洲镇难度解锁 = 1;
    public int 孢子祖地难度解锁 = 1;
    public int 天神塔遗迹难度解锁 = 1;
    public int 远古竞技场难度解锁 = 1;
    public int 创世塔难度解锁 = 1;
    public int 法则神殿难度解锁 = 1;
    public int 镜世界难度解锁 = 1;
    public int 南天门难度解锁 = 1;
    public int 花果山难度解锁 = 1;
    public int 彩虹桥难度解锁 = 1;
    public int 阿斯加德难度解锁 = 1;
    /// <summary>
    /// 古神墓地 has a selection record here but no matching int unlock field; its unlocks live in the
    /// 古神难度解锁 list further down.
    /// </summary>
    public int 精灵之森难度选择记录 = 1;
    public int 旧镇难度选择记录 = 1;
    public int 女妖花园难度选择记录 = 1;
    public int 黄昏庭院难度选择记录 = 1;
    public int 血族古堡难度选择记录 = 1;
    public int 北涯雪山难度选择记录 = 1;
    public int 荒蛮草原难度选择记录 = 1;
    public int 永夜暗泽难度选择记录 = 1;
    public int 闹鬼农场难度选择记录 = 1;
    public int 绿洲镇难度选择记录 = 1;
    public int 孢子祖地难度选择记录 = 1;
    public int 天神塔遗迹难度选择记录 = 1;
    public int 远古竞技场难度选择记录 = 1;
    public int 创世塔难度选择记录 = 1;
    public int 法则神殿难度选择记录 = 1;
    public int 古神墓地难度选择记录 = 1;
    public int 镜世界难度选择记录 = 1;
    public int 南天门难度选择记录 = 1;
    public int 花果山难度选择记录 = 1;
    public int 彩虹桥难度选择记录 = 1;
    public int 阿斯加德难度选择记录 = 1;
    /// <summary>
    /// Each map has a paired floor list and wave list that start empty and have no preset length.
    /// </summary>
    public List<int> 精灵之森层数记录 = new List<int>();
    public List<int> 精灵之森波次记录 = new List<int>();
    public List<int> 旧镇层数记录 = new List<int>();
    public List<int> 旧镇波次记录 = new List<int>();
    public List<int> 女妖花园层数记录 = new List<int>();
    public List<int> 女妖花园波次记录 = new List<int>();
    public List<int> 黄昏庭院层数记录 = new List<int>();
    public List<int> 黄昏庭院波次记录 = new List<int>();
    public List<int> 血族古堡层数记录 = new List<int>();
    public List<int> 血族古堡波次记录 = new List<int>();
    public List<int> 北涯雪山层数记录 = new List<int>();
    public List<int> 北涯雪山波次记录 = new List<int>();
    public List<int> 荒蛮草原层数记录 = new List<int>();
    public List<int> 荒蛮草原波次记录 = new List<int>();
    public List<int> 永夜暗泽层数记录 = new List<int>();
    public List<int> 永夜暗泽波次记录 = new List<int>();
    public List<int> 闹鬼农场层数记录 = new List<int>();
    public List<int> 闹鬼农场波次记录 = new List<int>();
    public List<int> 绿洲镇层数记录 = new List<int>();
    public List<int> 绿洲镇波次记录 = new List<int>();
    public List<int> 孢子祖地层数记录 = new List<int>();
    public List<int> 孢子祖地波次记录 = new List<int>();
    public List<int> 天神塔遗迹层数记录 = new List<int>();
    public List<int> 天神塔遗迹波次记录 = new List<int>();
    public List<int> 远古竞技场层数记录 = new List<int>();
    public List<int> 远古竞技场波次记录 = new List<int>();
    public List<int> 创世塔层数记录 = new List<int>();
    public List<int> 创世塔波次记录 = new List<int>();
    public List<int> 规则神殿层数记录 = new List<int>();
    public List<int> 规则神殿波次记录 = new List<int>();
    public List<int> 古神墓地层数记录 = new List<int>();
    public List<int> 古神墓地波次记录 = new List<int>();
    public int 古神墓地当前Boss索引 = 0;
    public List<int> 伊甸园层数记录 = new List<int>();
    public List<int> 伊甸园波次记录 = new List<int>();
    public List<int> 镜世界层数记录 = new List<int>();
    public List<int> 镜世界波次记录 = new List<int>();
    public List<int> 南天门层数记录 = new List<int>();
    public List<int> 南天门波次记录 = new List<int>();
    public List<int> 花果山层数记录 = new List<int>();
    public List<int> 花果山波次记录 = new List<int>();
    public List<int> 彩虹桥层数记录 = new List<int>();
    public List<int> 彩虹桥波次记录 = new List<int>();
    public List<int> 阿斯加德层数记录 = new List<int>();
    public List<int> 阿斯加德波次记录 = new List<int>();
    // 精灵之森最高记录层数（每个难度对应一个最高层数）
    public List<int> 精灵之森最高层数 = new List<int>();
    public List<int> 旧镇最高层数 = new List<int>();
    public List<int> 女妖花园最高层数 = new List<int>();
    public List<int> 黄昏庭院最高层数 = new List<int>();
    public List<int> 血族古堡最高层数 = new List<int>();
    public List<int> 北涯雪山最高层数 = new List<int>();
    public List<int> 荒蛮草原最高层数 = new List<int>();
    public List<int> 永夜暗泽最高层数 = new List<int>();
    public List<int> 闹鬼农场最高层数 = new List<int>();
    public List<int> 绿洲镇最高层数 = new List<int>();
    public List<int> 孢子祖地最高层数 = new List<int>();
    public List<int> 天神塔遗迹最高层数 = new List<int>();
    public List<int> 远古竞技场最高层数 = new List<int>();
    public List<int> 创世塔最高层数 = new List<int>();
    public List<int> 规则神殿最高层数 = new List<int>();
    public List<int> 古神墓地最高层数 = new List<int>();
    public List<int> 伊甸园最高层数 = new List<int>();
    public List<int> 镜世界最高层数 = new List<int>();
    public List<int> 南天门最高层数 = new List<int>();
    public List<int> 花果山最高层数 = new List<int>();
    public List<int> 彩虹桥最高层数 = new List<int>();
    public List<int> 阿斯加德最高层数 = new List<int>();
    /// <summary>
    /// Unlike the other per-map lists, this one starts with three entries, all 1.
    /// </summary>
    public List<int> 古神难度解锁 = new List<int>() { 1, 1, 1 };
    // 全局赐福系统
    public 全局赐福 当前赐福;
    /// <summary>
    /// Blessing time and value start at zero on a new save.
    /// </summary>
    public float 赐福剩余时间 = 0f;
    public float 赐福数值 = 0f;
    public int 赐福品质;
    public bool 自动续费赐福 = false;
    public 赐福续费货币类型 赐福续费货币;
    public int 赐福续费价格;
    public int 赐福续费家园币价格;

    // 自动出售装备系统
    // 武器保底达成度：0～1，1 = 当前档已触发过保底；跨档继承残余
    public float 武器保底 = 0f;
    // 装备保底达成度（按品质分开累积，例如 7 = 仅当7品出现时才增加）
    public float 装备保底 = 0f;
    // 排序整理参数（从自动出售装备中剥离）
    public bool 品质优先;
    public bool 等级优先 = false;
    public bool 出售_装备 = true;
    public bool 出售_武器;
    public bool 出售_饰品;
    public bool 出售_消耗品;
    public bool 出售_转职材料;
    public bool 出售_皮肤;
    public bool 排序按种类 = true;
    public bool 排序按品质 = true;
    public bool 排序按等级;
    public bool 整理时固定锁定物品位置;

    // 保底时间戳（持久化，步骤20）
    public string 武器品质6保底时间戳 = "";
    public string 武器品质7保底时间戳 = "";
    public string 装备品质6保底时间戳 = "";
    public string 装备品质7保底时间戳 = "";
    public int 角色品质7保底计数;

    // 废料（存档凭证持久化）
    public int 废料 = 0;
    public List<物品存档> 锻造工具小包库存 = new List<物品存档>();
    // 关闭冒险窗口
    public bool 是否关闭冒险窗口 = false;
    // 建筑项库存替代建筑仓库
    public List<建筑项存档类> 建筑项库存 = new List<建筑项存档类>();
    public int 引导_当前任务序号;
    public int 引导_任务系统版本;
    public 资格证等级 引导_当前考核证级;
    public bool 引导_已发放镶嵌进度奖励;
    public List<int> 引导_已触发对话步骤 = new List<int>();
    public bool 引导_已发放证书奖励;
    public List<int> 引导_已发放步骤编号奖励 = new List<int>();
    public int 引导_十连抽任务进度;
    public int 引导_十连抽分类进度;
    public int 引导_高品质抽取进度;
    public int 引导_家园建筑任务进度;
    public int 引导_天赋节点任务进度;
    public int 引导_整理背包任务进度;
    public int 引导_添加词条任务进度;
    public int 引导_种植作物任务进度;
    public int 引导_转职任务进度;
    public int 引导_宝石合成任务进度;
    public int 引导_打开图鉴任务进度;
    public bool 已执行新版天赋重置;
    //八大传奇boss解锁状态
    public bool 传奇BOSS_悲伤小丑已解锁;
    public bool 传奇BOSS_毒蛛王已解锁;
    public bool 传奇BOSS_医生已解锁;
    public bool 传奇BOSS_深红女爵已解锁;
    public bool 传奇BOSS_虚空之主已解锁;
    public bool 传奇BOSS_巫女已解锁;
    public bool 传奇BOSS_恐怖小鹿已解锁;
    public bool 传奇BOSS_已执行旧版迁移;
    // 极境档位：0=未解锁 1=普通 2=法则 3=时空 4=世界 5=真理 6=神域 7=遗忘 8=虚无 9=永恒
    public int 极境最高通关档位 = 0;         // 八大传奇总最高（保留兼容，取各 Boss 最大）
    public int 极境最高通关档位_大肌霸龙 = 0;
    public int 极境最高通关档位_悲伤小丑 = 0;
    public int 极境最高通关档位_毒蛛王 = 0;
    public int 极境最高通关档位_医生 = 0;
    public int 极境最高通关档位_深红女爵 = 0;
    public int 极境最高通关档位_虚空之主 = 0;
    public int 极境最高通关档位_巫女 = 0;
    public int 极境最高通关档位_恐怖小鹿 = 0;
    public bool 已掉落首件保底武器 = false;
    // 成就系统持久化数据
    public List<int> 成就_已解锁编号 = new List<int>();
    public int 成就_累计镶嵌宝石数 = 0;
    public int 成就_累计添加词条数 = 0;
    public int 成就_远征完成次数 = 0;
    public int 成就_作物收获次数 = 0;
    public int 成就_传奇Boss击杀数 = 0;
    public int 成就_累计Boss击杀数 = 0;
    public int 成就_累计简历招募次数 = 0;
    public int 成就_累计十连抽次数 = 0;
    public int 成就_累计二阶转职次数 = 0;
    // 离线收益时间戳（Unix 秒）
    public double 离线收益上次时间戳 = 0;
    // 商店限购记录（最小集）
    public List<商店限购存档项> 商店限购记录 = new List<商店限购存档项>();
    // 年度支持者包：是否已领取
    public bool 已领取支持者包 = false;
    // 简历页：上次典藏/活动打开状态
    public bool 招募_上次在幸运集市 = false;
    public bool 招募_上次在活动面板 = false;
    public bool 招募_购买10倍已开启 = false;
    // 传奇BOSS：记忆上次选择
    public int 传奇BOSS_最近选择BOSS = 0;   // 对应 BOSS_Name 枚举值
    public int 传奇BOSS_最近选择难度 = 1;
    public bool 传奇BOSS_最近选择极境模式 = false;
    /// <summary>
    /// Selected tiers default to 1, the lowest playable tier in the mapping above, while the
    /// best-cleared tiers earlier in the class default to 0.
    /// </summary>
    public int 传奇BOSS_极境档位_大肌霸龙 = 1;
    public int 传奇BOSS_极境档位_悲伤小丑 = 1;
    public int 传奇BOSS_极境档位_毒蛛王 = 1;
    public int 传奇BOSS_极境档位_医生 = 1;
    public int 传奇BOSS_极境档位_深红女爵 = 1;
    public int 传奇BOSS_极境档位_虚空之主 = 1;
    public int 传奇BOSS_极境档位_巫女 = 1;
    public int 传奇BOSS_极境档位_恐怖小鹿 = 1;
}

/*
 * Runs the home area as a scene singleton. It loads one of three ES3 save slots, repairs and
 * migrates that data together with the inspector-supplied building, plant, fish, talent and sea
 * configs, and builds the building and planting slot objects from it. Start performs this in a
 * fixed order and only then honours a show request that arrived while it ran. Update advances
 * plant growth, shared water use and the UI once a second, and spends emotion every ten seconds to
 * speed up producing buildings. Save requests only set a flag, which Update turns into a throttled
 * game save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace 家园系统
{
    // ==================== 主管理器 ====================

    public class 家园管理器 : MonoBehaviour
    {
        /// <summary>
        /// These are checked at the start of Start. A missing one makes 验证必需引用 throw, which stops
        /// the rest of startup. 养殖容器 is the exception and may be left empty.
        /// </summary>
        [Header("容器引用")]
        public Transform 建筑容器;
        public Transform 种田容器;
        public Transform 海洋容器;
        public Transform 养殖容器;

        /// <summary>
        /// Sea background and foreground images. 确保海洋材质实例 replaces their materials with runtime
        /// copies, so per-sea colours never edit the shared material asset.
        /// </summary>
        public Image 海洋背景;
        public Image 海洋前景;
        /// <summary>
        /// Required. Its vertical position is reset one frame after every show, so the layout has
        /// been rebuilt first.
        /// </summary>
        public ScrollRect 滚动视图;

        /// <summary>
        /// Normalized ScrollRect position, where 0 is the bottom and 1 is the top. The value is
        /// clamped again when it is applied.
        /// </summary>
        [Header("滚动视图")]
        [Range(0f, 1f)]
        public float 家园默认滚动位置 = 0.45f;
        /// <summary>
        /// When set, 应用滚动控制模式 turns off horizontal scrolling and inertia, raises wheel sensitivity
        /// to at least 10, and adds 滚动拖拽拦截器 to the viewport and the content.
        /// </summary>
        [Tooltip("启用后仅可通过 Vertical Scrollbar + 鼠标滚轮控制滚动，拖拽内容区不会滚动")]
        public bool 仅滑条控制滚动 = true;

        /// <summary>
        /// Written into the GridLayoutGroup on 种田容器 every time 初始化槽位 runs, overriding that
        /// component's own values. 种植槽列数 becomes the grid's constraint count.
        /// </summary>
        [Header("种植槽布局")]
        public Vector2 种植槽格子大小 = new Vector2(64f, 64f);
        public Vector2 种植槽间距 = new Vector2(2f, 2f);
        [Range(1, 20)]
        public int 种植槽列数 = 9;

        /// <summary>
        /// Resource readouts. The text fields are refreshed by 刷新UI, which runs once a second while
        /// home is visible.
        /// </summary>
        [Header("UI引用")]
        public GameObject 资源面板;
        public TMPro.TextMeshProUGUI 情绪文本;
        public TMPro.TextMeshProUGUI 家园币文本;
        public TMPro.TextMeshProUGUI 成熟数文本;
        /// <summary>
        /// 刷新情绪UI hides this slider whenever it is active. Emotion is shown only through the text
        /// and the dispatch progress bar.
        /// </summary>
        public Slider 情绪条;
        public Image 情绪条填充;
        /// <summary>
        /// If either field is left empty, 初始化情绪分发进度条 first looks for a child named 情绪分发进度条 with a
        /// 填充 child, and otherwise builds the bar in code.
        /// </summary>
        [Header("情绪分发进度条（10秒一轮）")]
        public GameObject 情绪分发进度条容器;
        public Image 情绪分发进度条填充;
        /// <summary>
        /// 情绪图标 may be filled in at runtime by 尝试自动绑定情绪图标. Emotion dispatch particles fly toward
        /// it, or toward the emotion bar fill when no icon is found.
        /// </summary>
        [Header("资源图标（拖入对应Image组件后显示图标）")]
        public Image 情绪图标;
        public Image 家园币图标;
        public Image 成熟数图标;
        public Sprite 粪便图标;

        /// <summary>
        /// 尝试Esc关闭 closes these panels one per press in the order they are listed here. 关闭二级面板
        /// closes them all at once, except 旧版补偿面板, which it leaves alone.
        /// </summary>
        [Header("面板引用")]
        [Tooltip("家园主内容面板（用于显示/隐藏，管理器本身始终active）。留空则自动使用自身，通过 CanvasGroup 控制可见性。")]
        public GameObject 内容面板;
        public GameObject 兑换面板;
        public GameObject 建筑选择面板;
        public GameObject 建筑管理面板;
        public GameObject 植物选择面板;
        public GameObject 捕鱼天赋面板;
        public GameObject 海域选择面板;
        public GameObject 旧版补偿面板;

        /// <summary>
        /// Instantiated 建筑槽数量 and 种植槽数量 times. An instance whose root has no slot component stays
        /// in the container but is not tracked.
        /// </summary>
        [Header("预制体")]
        public GameObject 建筑槽预制体;
        public GameObject 种植槽预制体;
        public GameObject 鱼预制体;

        /// <summary>
        /// Building, fish, talent, sea and exchange lists are repaired in place at startup. 植物配置列表
        /// is replaced by a clone, taken from Resources/家园配置 when that asset has plants and from
        /// this list otherwise.
        /// </summary>
        [Header("配置")]
        public List<建筑配置> 建筑配置列表 = new List<建筑配置>();
        public List<植物配置> 植物配置列表 = new List<植物配置>();
        public List<鱼类配置> 鱼类配置列表 = new List<鱼类配置>();
        public List<捕鱼天赋配置> 天赋配置列表 = new List<捕鱼天赋配置>();
        public List<海域配置> 海域配置列表 = new List<海域配置>();
        public List<兑换商品配置> 兑换配置列表 = new List<兑换商品配置>();

        /// <summary>
        /// Normalised to exactly seven entries. Empty entries are filled from 家园等级材质资源路径 when first
        /// needed.
        /// </summary>
        [Header("材质配置")]
        public Material[] 家园材质数组 = new Material[7];

        /// <summary>
        /// The slot counts fix how many slot objects exist and the length of the reclaim price
        /// curve. The two 开放 flags lock planting and breeding whatever the adventure level.
        /// </summary>
        [Header("设置")]
        public int 建筑槽数量 = 33;
        public int 种植槽数量 = 45;
        public bool 当前版本开放种植功能 = false;
        public bool 当前版本开放养殖功能 = false;

        /// <summary>
        /// 离线效率 is passed to the breeding offline calculation. 最大离线时长 caps the elapsed difference
        /// between two 家园工具.当前时间戳 values.
        /// </summary>
        public float 离线效率 = 0.1f;
        public float 最大离线时长 = 28800f;
        public float 最低生产效率 = 0.3f;

        /// <summary>
        /// Inputs to 计算夸张开垦价格. The price rises from the start price to the last-plot price along a
        /// power curve. Each plot must also cost at least the previous price plus a percentage step
        /// and an absolute step that grows with progress.
        /// </summary>
        [Header("开垦价格曲线")]
        public int 建筑开垦起始价格 = 2000;
        public int 建筑开垦末格价格 = 2000000;
        public float 建筑开垦曲线指数 = 3.6f;
        [Range(0f, 1f)]
        public float 建筑开垦每次最小涨幅比例 = 0.01f;
        [Min(0)]
        public int 建筑开垦每次最小涨幅绝对值 = 2000;

        /// <summary>
        /// The planting plots use the same curve, but 尝试开垦种植槽 charges diamonds instead of gold.
        /// </summary>
        public int 种植开垦起始价格 = 200;
        public int 种植开垦末格价格 = 1000000;
        public float 种植开垦曲线指数 = 3.6f;
        [Range(0f, 1f)]
        public float 种植开垦每次最小涨幅比例 = 0.01f;
        [Min(0)]
        public int 种植开垦每次最小涨幅绝对值 = 2000;

        /// <summary>
        /// These levels are compared with GamePlay.Instance.冒险等级, which is read as at least 1. The
        /// two sea values feed 规范化海域解锁等级, which raises every sea after the first to a rising
        /// minimum.
        /// </summary>
        [Header("功能解锁等级")]
        public int 钓鱼解锁冒险等级 = 10;
        public int 种植解锁冒险等级 = 30;
        public int 养殖解锁冒险等级 = 60;
        public int 海域第二页解锁等级 = 50;
        public int 海域后续等级步进 = 10;
        [Min(1)]
        public int 当前版本开放海域数量 = 2;

        /// <summary>
        /// Shown by 一键铲除 and hidden again by both the confirm and the cancel handler.
        /// </summary>
        [Header("一键铲除")]
        [Tooltip("一键铲除确认弹窗，拖到场景中的确认弹窗预制体")]
        public GameObject 一键铲除确认弹窗;

        /// <summary>
        /// 更新植物生长 adds one second per call. With the default 30 and four growing plants, four water
        /// are taken once every 30 calls.
        /// </summary>
        [Header("水资源消耗")]
        [Tooltip("每个生长中的植物消耗1滴水所需的秒数")]
        public float 每滴水消耗间隔秒 = 30f;

        /// <summary>
        /// Stays -1 until a slot is loaded. The save-writing paths resolve it through 获取当前存档槽号 if
        /// it is still negative.
        /// </summary>
        private int _当前存档槽 = -1;

        /// <summary>
        /// Live slot components in slot-index order. 初始化槽位 rebuilds them from scratch, and
        /// 同步存档数据到内存 copies them back into 存档数据.
        /// </summary>
        private List<建筑槽> _建筑槽列表 = new List<建筑槽>();
        private List<种植槽> _种植槽列表 = new List<种植槽>();

        // 家园存档保存节流：防止每秒重复 Save
        private float _家园保存请求计时 = 999f;
        /// <summary>
        /// Set by 保存存档. Update submits only while this is set and the unscaled timer has reached
        /// 家园保存请求最小间隔秒. The timer starts at 999, so the first request after startup goes out on the
        /// next frame.
        /// </summary>
        private bool _家园保存待提交;
        [Header("保存节流")]
        [Min(5f)]
        public float 家园保存请求最小间隔秒 = 30f;

        // 成熟数呼吸闪烁缓存
        private Color _成熟数默认颜色 = Color.white;
        private Color _成熟图标默认颜色 = Color.white;
        /// <summary>
        /// The default colours are captured on the first 刷新成熟数UI call, so the pulse can restore
        /// them once nothing is ripe.
        /// </summary>
        private bool _成熟UI样式已初始化;

        /// <summary>
        /// Scaled-time accumulator for the once-per-second tick. It is reset to zero rather than
        /// reduced, so any fraction beyond one second is dropped.
        /// </summary>
        private float _更新计时;

        // 情绪分发：每 10 秒一轮，每点情绪为一个生产建筑增加 30 秒进度
        private float _情绪分发计时;
        /// <summary>
        /// The interval also drives the progress bar, whose fill is _情绪分发计时 divided by 10.
        /// </summary>
        private const float 情绪分发间隔 = 10f;
        private const float 情绪加速秒数 = 30f;
        /// <summary>
        /// Static, so it is created once from Texture2D.whiteTexture and shared by every progress
        /// bar image that lacks a sprite.
        /// </summary>
        private static Sprite _情绪进度默认Sprite;

        /// <summary>
        /// Kept so a new show can stop a scroll reset that is still pending before starting
        /// another.
        /// </summary>
        private Coroutine _延迟滚动协程;
        /// <summary>
        /// Becomes true once 计算离线收益 has read the previous timestamp. Pause, quit and 标记离线时间戳 write
        /// a new timestamp only after that, so an early pause cannot erase an offline span that has
        /// not been counted yet.
        /// </summary>
        private bool _离线收益已计算;
        /// <summary>
        /// Seconds accumulated toward the next water charge. It may sit at a full interval while
        /// water is short.
        /// </summary>
        private float _水消耗计时;

        /// <summary>
        /// Set by the first Awake; any later instance destroys its own GameObject. Only the
        /// registered instance clears it in OnDestroy.
        /// </summary>
        public static 家园管理器 Instance { get; private set; }

        // 家园音效门闸：仅当家园面板可见时启用，防止离屏音效叠加
        public static bool 允许播放家园音效 { get; private set; }

        /// <summary>
        /// Sound needs both the home visibility gate and the global 声音 switch.
        /// </summary>
        public static bool 可播放家园音效()
        {
            return 允许播放家园音效 && 声音.允许播放音效();
        }

        // 家园是否处于可见状态（面板打开），非可见时跳过视觉表现
        public static bool 可播放家园视觉表现()
        {
            return Instance != null && Instance.是否显示;
        }

        /// <summary>
        /// Replaced on every slot load or reset. Callers should not hold on to it across 切换到存档,
        /// 异步切换到存档 or 重置为新存档.
        /// </summary>
        public 家园存档数据 存档数据 { get; private set; }

        /// <summary>
        /// This is the parent's RectTransform when there is one, so the whole parent panel moves.
        /// Show uses the anchor origin, and hide uses the position Awake found.
        /// </summary>
        private RectTransform _容器Rect;
        private Vector2 _显示坐标;
        private Vector2 _隐藏坐标;
        private bool _已显示;

        // 启动初始化 + 请求排队：
        // _启动初始化完成  → Start 跑完后，显示家园()/隐藏家园() 走正常路径
        // _启动后请求显示 → 初始化未完成前收到的 显示家园() 请求，初始化完成后补做一次
        private bool _启动初始化完成;
        private bool _启动后请求显示;

        // 海洋材质运行时实例
        private Material _海洋背景材质实例;
        /// <summary>
        /// Compared with the Image's current material to tell whether the image still holds this
        /// manager's copy.
        /// </summary>
        private Material _海洋前景材质实例;

        // 养殖管理器引用
        private 养殖管理器 _养殖管理器;
        /// <summary>
        /// Found or added on this GameObject during Start. Until then, the bag paths fall back to
        /// the static 家园背包管理器.Instance.
        /// </summary>
        private 家园背包管理器 _家园背包管理器;

        /// <summary>
        /// Holds the loaded asset. Its plant list is cloned before use, so the in-place fixes in
        /// 修正植物产出配置 never write into the asset's objects.
        /// </summary>
        private 家园配置资产 _配置资产;

        // 异步加载状态
        private Coroutine _异步加载协程;
        /// <summary>
        /// While an async load runs, 同步存档数据到内存 and 写入ES3File do nothing, so a half-loaded slot is
        /// never written out. Progress and stage are only read through the public getters.
        /// </summary>
        private bool _异步加载中;
        private float _异步加载进度;
        private string _异步加载阶段 = "";
        /// <summary>
        /// Set when loading a slot that had data throws. 写入ES3File then refuses to save that slot,
        /// so the empty replacement data cannot overwrite the file that failed to load. Cleared by
        /// a successful load or a deliberate reset.
        /// </summary>
        private bool _当前槽写入保护中;
        private string _当前槽写入保护原因 = "";
        /// <summary>
        /// Entry i is the Resources path of the material for home level i+1.
        /// </summary>
        private static readonly string[] 家园等级材质资源路径 = new string[]
        {
            "家园材质/等级材质1",
            "家园材质/等级材质2",
            "家园材质/等级材质3",
            "家园材质/等级材质4",
            "家园材质/等级材质5",
            "家园材质/等级材质6",
            "家园材质/等级材质7"
        };

        // 终极安全标记：只有角色层完成读档后，才允许运行需要查询角色的逻辑（如清理无效入驻角色）
        // 防止读档时序竞态（家园先跑、角色后跑）导致入驻角色被误清
        private bool _角色层已完成读档 = false;

        /// <summary>
        /// 角色层即将开始读档时调用，标记为"角色层未完成"
        /// </summary>
        public void 标记角色读档开始()
        {
            _角色层已完成读档 = false;
        }

        /// <summary>
        /// 角色层读档完成时调用，标记为"角色层已完成"
        /// </summary>
        public void 标记角色读档完成()
        {
            _角色层已完成读档 = true;
        }

        /// <summary>
        /// Indexed by plant 等级 minus one. It is used only when the trimmed plant name is not in
        /// 植物名称果实映射; for example, level 3 maps to 玉米果, and levels past the end clamp to the last
        /// entry.
        /// </summary>
        private static readonly 果实类型[] 默认植物果实映射 = new 果实类型[]
        {
            果实类型.牧草果,
            果实类型.小麦果,
            果实类型.玉米果,
            果实类型.萝卜果,
            果实类型.卷心菜果,
            果实类型.芹菜果,
            果实类型.西兰花果,
            果实类型.西红柿果,
            果实类型.草莓果,
            果实类型.棉花果,
            果实类型.辣土豆果,
            果实类型.屁味果,
            果实类型.臭味葱果,
            果实类型.鼻涕菜果,
            果实类型.好吃树果
        };

        /// <summary>
        /// Ordinal lookup from trimmed plant name to fruit. In 获取默认植物果实索引 it takes priority over
        /// the level-based table.
        /// </summary>
        private static readonly Dictionary<string, 果实类型> 植物名称果实映射 = new Dictionary<string, 果实类型>(StringComparer.Ordinal)
        {
            { "牧草", 果实类型.牧草果 },
            { "小麦", 果实类型.小麦果 },
            { "玉米", 果实类型.玉米果 },
            { "萝卜", 果实类型.萝卜果 },
            { "卷心菜", 果实类型.卷心菜果 },
            { "土豆", 果实类型.土豆果 },
            { "芹菜", 果实类型.芹菜果 },
            { "西兰花", 果实类型.西兰花果 },
            { "西红柿", 果实类型.西红柿果 },
            { "草莓", 果实类型.草莓果 },
            { "棉花", 果实类型.棉花果 },
            { "好吃树", 果实类型.好吃树果 },
            { "辣土豆", 果实类型.辣土豆果 },
            { "屁味果", 果实类型.屁味果 },
            { "臭味葱", 果实类型.臭味葱果 },
            { "鼻涕菜", 果实类型.鼻涕菜果 }
        };

        /// <summary>
        /// A name's position in this array is its planting progress tier, which indexes every 植物进度
        /// table. A plant named 玉米 is tier 2 whatever 等级 it stores.
        /// </summary>
        private static readonly string[] 植物种植进度顺序 = new string[]
        {
            "牧草",
            "小麦",
            "玉米",
            "萝卜",
            "卷心菜",
            "芹菜",
            "西兰花",
            "西红柿",
            "草莓",
            "棉花",
            "辣土豆",
            "屁味果",
            "臭味葱",
            "鼻涕菜",
            "好吃树"
        };

        // 旧存档/旧种植槽植物等级 → 新收益档（从 1 开始）
        private static readonly int[] 旧配置等级到收益等级 = new int[]
        {
            0,  // 占位（无植物）
            1,
            2,
            4,
            6,
            8,
            3,
            5,
            10,
            9,
            7,
            11,
            14,
            12,
            15,
            13
        };

        // 种植进度表（15档，统一真源）
        private static readonly int[] 植物进度解锁熟练度 = new int[]
        {
            0, 10, 25, 45, 70, 100, 135, 175, 220, 270,
            360, 470, 590, 700, 800
        };

        /// <summary>
        /// Gold cost to plant, by tier. 修正植物产出配置 copies the tier's entry into 种植费用金币, so tier 0
        /// costs 167.
        /// </summary>
        private static readonly int[] 植物进度种植费用 = new int[]
        {
            167, 251, 376, 564, 846, 1269, 1904, 2857, 4286, 6431,
            12000, 16800, 22000, 27000, 32580
        };

        /// <summary>
        /// Seconds per growth stage, by tier. After copying, 修正植物产出配置 clamps the value to 120–2880,
        /// so tiers 0–3 become 120 and tiers from 4 (150) upward keep their listed value.
        /// </summary>
        private static readonly int[] 植物进度每阶段秒数 = new int[]
        {
            60, 80, 100, 120, 150, 180, 210, 240, 270, 300,
            330, 360, 390, 420, 450
        };

        /// <summary>
        /// Proficiency added to 存档数据.熟练度 per harvest, by tier, in both harvest paths.
        /// </summary>
        private static readonly int[] 植物进度熟练度奖励 = new int[]
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10,
            12, 14, 15, 16, 18
        };

        /// <summary>
        /// Fruit sale price by tier. It is read only through 获取植物进度果实售价, which clamps the tier.
        /// </summary>
        private static readonly int[] 植物进度果实售价 = new int[]
        {
            6, 8, 12, 16, 22, 30, 42, 58, 80, 110,
            260, 430, 700, 1100, 1800
        };

        // 晚期档（档11-15）显示收获范围，写入配置时乘 2
        private static readonly int[] 晚期显示最小收获 = new int[]
        {
            150, 125, 108, 92, 75
        };

        /// <summary>
        /// Paired with 晚期显示最小收获 by index, which is the tier minus 10. Tier 14 shows 75–125 before
        /// doubling.
        /// </summary>
        private static readonly int[] 晚期显示最大收获 = new int[]
        {
            200, 165, 140, 114, 125
        };

        /// <summary>
        /// Tiers 0 to this value use the linear harvest formula; higher tiers read the late tables.
        /// </summary>
        private const int 件数公式最后档 = 9; // 棉花

        /// <summary>
        /// 返回槽位当前种植进度档（0-based，0=牧草 ... 14=好吃树）。
        /// </summary>
        public static int 获取植物种植进度档(植物配置 cfg)
        {
            // Without a usable name, the tier falls back to 等级 minus one. A null cfg is treated as
            // level 1 and gives tier 0.
            if (cfg == null || string.IsNullOrEmpty(cfg.名称) || 植物种植进度顺序 == null)
            {
                return Mathf.Max(0, (cfg != null ? cfg.等级 : 1) - 1);
            }

            // The name is trimmed and compared ordinally, so '玉米 ' matches tier 2. Any other
            // spelling falls through to the level.
            string 名称 = cfg.名称.Trim();
            for (int i = 0; i < 植物种植进度顺序.Length; i++)
            {
                if (string.Equals(植物种植进度顺序[i], 名称, StringComparison.Ordinal))
                {
                    return i;
                }
            }

            // For an unknown name, 等级 5 gives tier 4, and 等级 0 or below gives tier 0.
            return Mathf.Max(0, cfg.等级 - 1);
        }

        /// <summary>
        /// 家园内部显示等级（1-based）= 种植档 + 1。
        /// 用于 UI / 日志 / 槽序列化等展示路径，避免与进度表 0-based 索引混淆。
        /// </summary>
        public static int 获取植物显示等级(植物配置 cfg)
        {
            return 获取植物种植进度档(cfg) + 1;
        }

        public static int 获取植物进度果实售价(int 档)
        {
            if (植物进度果实售价 == null || 植物进度果实售价.Length == 0)
            {
                return 1;
            }

            // The tier is clamped, so -1 reads 6 and 20 reads 1800. The result is never below 1.
            int 安全索引 = Mathf.Clamp(档, 0, 植物进度果实售价.Length - 1);
            return Mathf.Max(1, 植物进度果实售价[安全索引]);
        }

        private static void 应用种植进度收获与家园币(植物配置 cfg, int 进度档)
        {
            if (cfg == null)
            {
                return;
            }

            // Tier 3 gives 最小 (150+60)/2 = 105 and 最大 (250+105)/2 = 177. These are stored as
            // 210–354, with 家园币 4.
            int 档 = Mathf.Max(0, 进度档);
            int 最小;
            int 最大;

            // 前10档按公式计算显示范围
            if (档 <= 件数公式最后档)
            {
                最小 = Mathf.Max(1, (150 + 档 * 20) / 2);
                最大 = Mathf.Max(最小, (250 + 档 * 35) / 2);
            }
            else
            {
                // Late tiers index from 10. Tier 12 uses entry 2, so 108–140 becomes 216–280, with
                // 家园币 13.
                int 晚期索引 = 档 - 10;
                if (晚期显示最小收获 == null || 晚期显示最小收获.Length == 0)
                {
                    最小 = 75;
                    最大 = 125;
                }
                else
                {
                    晚期索引 = Mathf.Clamp(晚期索引, 0, 晚期显示最小收获.Length - 1);
                    最小 = Mathf.Max(1, 晚期显示最小收获[晚期索引]);
                    int 晚期最大 = 晚期显示最大收获 != null && 晚期索引 < 晚期显示最大收获.Length
                        ? 晚期显示最大收获[晚期索引]
                        : 最小;
                    最大 = Mathf.Max(最小, 晚期最大);
                }
            }

            // The doubling is applied here, after the displayed range is computed, and any fixed
            // 产出数量 is cleared.
            cfg.最小产出数量 = 最小 * 2;
            cfg.最大产出数量 = 最大 * 2;
            cfg.产出数量 = 0;
            cfg.家园币 = Mathf.Max(1, 档 + 1);
        }

        public static int 获取默认植物果实索引(int 植物等级)
        {
            // Returns a position among the 果实类型 values, or -1 only when the enum has none. Each
            // enum value is cast to int and clamped to the value count.
            int 槽位数量 = Enum.GetValues(typeof(果实类型)).Length;
            if (槽位数量 <= 0)
            {
                return -1;
            }

            if (默认植物果实映射 == null || 默认植物果实映射.Length == 0)
            {
                return Mathf.Clamp(Mathf.Max(0, 植物等级 - 1), 0, 槽位数量 - 1);
            }

            // Level 0 or below clamps to the first table entry, and level 20 clamps to the last.
            int 安全索引 = Mathf.Clamp(Mathf.Max(0, 植物等级 - 1), 0, 默认植物果实映射.Length - 1);
            return Mathf.Clamp((int)默认植物果实映射[安全索引], 0, 槽位数量 - 1);
        }

        public static int 获取默认植物果实索引(植物配置 cfg)
        {
            if (cfg == null)
            {
                return -1;
            }

            int 槽位数量 = Enum.GetValues(typeof(果实类型)).Length;
            if (槽位数量 <= 0)
            {
                return -1;
            }

            // A name match wins over the level, so two configs with the same level but different
            // names resolve to different fruits.
            string 植物名称 = cfg.名称?.Trim();
            if (!string.IsNullOrEmpty(植物名称) && 植物名称果实映射.TryGetValue(植物名称, out 果实类型 果实))
            {
                return Mathf.Clamp((int)果实, 0, 槽位数量 - 1);
            }

            return 获取默认植物果实索引(cfg.等级);
        }

        public int 获取植物果实索引(植物配置 cfg)
        {
            int 槽位数量 = Enum.GetValues(typeof(果实类型)).Length;
            if (槽位数量 <= 0)
            {
                return -1;
            }

            if (cfg == null)
            {
                return -1;
            }

            int 默认索引 = 获取默认植物果实索引(cfg);
            int 旧偏移索引 = Mathf.Clamp(Mathf.Max(0, cfg.等级 - 1), 0, 槽位数量 - 1);
            // A stored index equal to 等级-1 counts as left over from the old level-offset mapping
            // when the default disagrees with it, and the default is returned instead. Any other
            // in-range stored index is honoured as is.
            bool 偏离旧映射 = cfg.对应果实索引 == 旧偏移索引 && 默认索引 != 旧偏移索引;

            if (cfg.对应果实索引 >= 0 && cfg.对应果实索引 < 槽位数量 && !偏离旧映射)
            {
                return cfg.对应果实索引;
            }

            return 默认索引;
        }

        public 植物配置 获取果实对应植物配置(int 果实索引)
        {
            // Linear search that returns the first config whose resolved fruit index matches. It
            // returns null for a negative index or an empty list.
            if (果实索引 < 0 || 植物配置列表 == null || 植物配置列表.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < 植物配置列表.Count; i++)
            {
                植物配置 cfg = 植物配置列表[i];
                if (cfg != null && 获取植物果实索引(cfg) == 果实索引)
                {
                    return cfg;
                }
            }

            return null;
        }

        public string 获取植物果实名(植物配置 cfg)
        {
            // A negative index, from a null cfg or an empty enum, gives a generic localized 果实
            // label.
            int 果实索引 = 获取植物果实索引(cfg);
            if (果实索引 < 0)
            {
                return 家园本地化.取("家园新版_果实", "果实");
            }

            return 家园本地化.果实名称((果实类型)果实索引);
        }

        private void 验证必需引用()
        {
            // The sea panel may be found by child name before the check, so a panel that is
            // present but unassigned is not reported as missing.
            if (海域选择面板 == null)
            {
                初始化海域选择面板引用();
            }

            System.Text.StringBuilder 缺失项 = new System.Text.StringBuilder();
            System.Text.StringBuilder 可选缺失项 = new System.Text.StringBuilder();

            if (建筑容器 == null) 缺失项.AppendLine("建筑容器未挂载");
            if (种田容器 == null) 缺失项.AppendLine("种田容器未挂载");
            if (海洋容器 == null) 缺失项.AppendLine("海洋容器未挂载");
            if (海洋背景 == null) 缺失项.AppendLine("海洋背景未挂载");
            if (海洋前景 == null) 缺失项.AppendLine("海洋前景未挂载");
            if (滚动视图 == null) 缺失项.AppendLine("滚动视图未挂载");
            if (资源面板 == null) 缺失项.AppendLine("资源面板未挂载");
            if (情绪文本 == null) 缺失项.AppendLine("情绪文本未挂载");
            if (家园币文本 == null) 缺失项.AppendLine("家园币文本未挂载");
            if (成熟数文本 == null) 缺失项.AppendLine("成熟数文本未挂载");
            if (建筑管理面板 == null) 缺失项.AppendLine("建筑管理面板未挂载");
            if (兑换面板 == null) 缺失项.AppendLine("兑换面板未挂载");
            if (建筑选择面板 == null) 缺失项.AppendLine("建筑选择面板未挂载");
            if (植物选择面板 == null) 缺失项.AppendLine("植物选择面板未挂载");
            if (捕鱼天赋面板 == null) 缺失项.AppendLine("捕鱼天赋面板未挂载");
            if (海域选择面板 == null) 缺失项.AppendLine("海域选择面板未挂载");
            if (建筑槽预制体 == null) 缺失项.AppendLine("建筑槽预制体未挂载");
            if (种植槽预制体 == null) 缺失项.AppendLine("种植槽预制体未挂载");
            if (鱼预制体 == null) 缺失项.AppendLine("鱼预制体未挂载");
            if (养殖容器 == null) 可选缺失项.AppendLine("养殖容器未挂载（养殖功能将不可用）");

            // Throwing here aborts Start, so no save, slot or UI setup runs with missing
            // references.
            if (缺失项.Length > 0)
            {
                throw new Exception("家园管理器缺失必需引用:\n" + 缺失项.ToString());
            }
        }

        private void Awake()
        {
            // The first instance becomes the global one. A second instance removes its whole
            // GameObject and skips the rest of Awake.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            // 使用 parent 的 RectTransform 作为可见性容器
            _容器Rect = transform.parent != null
                ? transform.parent.GetComponent<RectTransform>()
                : GetComponent<RectTransform>();

            // Fallback: 如果 parent 无 RectTransform（如 Canvas 根节点），退到自身
            if (_容器Rect == null)
            {
                _容器Rect = GetComponent<RectTransform>();
            }

            // 隐藏坐标：保持提交时的位置，让面板自然滑出
            _隐藏坐标 = _容器Rect.anchoredPosition;
            // Showing puts the panel at the anchor origin; hiding returns it to the position
            // captured just above.
            _显示坐标 = Vector2.zero;
        }

        private void 设置默认滚动位置()
        {
            if (滚动视图 == null)
            {
                return;
            }

            // A pending reset is stopped first, so only the latest request applies.
            if (_延迟滚动协程 != null)
            {
                StopCoroutine(_延迟滚动协程);
            }
            _延迟滚动协程 = StartCoroutine(延迟设置滚动位置());
        }

        private System.Collections.IEnumerator 延迟设置滚动位置()
        {
            yield return null; // 等待一帧让Layout重建
            if (滚动视图 != null)
            {
                // Clamp01 keeps an out-of-range inspector value valid.
                滚动视图.verticalNormalizedPosition = Mathf.Clamp01(家园默认滚动位置);
            }
            _延迟滚动协程 = null;
        }

        private void 应用滚动控制模式()
        {
            if (滚动视图 == null)
            {
                return;
            }

            // When the flag is off, the ScrollRect keeps its inspector settings entirely.
            if (!仅滑条控制滚动)
            {
                return;
            }

            滚动视图.horizontal = false;
            滚动视图.vertical = true;
            滚动视图.inertia = false;
            // Wheel sensitivity is only ever raised, never lowered.
            滚动视图.scrollSensitivity = Mathf.Max(10f, 滚动视图.scrollSensitivity);

            // The GetComponent checks keep repeated calls from stacking more interceptors.
            if (滚动视图.viewport != null && 滚动视图.viewport.GetComponent<滚动拖拽拦截器>() == null)
            {
                滚动视图.viewport.gameObject.AddComponent<滚动拖拽拦截器>();
            }

            if (滚动视图.content != null && 滚动视图.content.GetComponent<滚动拖拽拦截器>() == null)
            {
                滚动视图.content.gameObject.AddComponent<滚动拖拽拦截器>();
            }

            Scrollbar 竖向滑条 = 滚动视图.verticalScrollbar;
            if (竖向滑条 != null)
            {
                // Removing before adding leaves exactly one subscription, however often this runs.
                竖向滑条.onValueChanged.RemoveListener(通过滑条设置竖向滚动);
                竖向滑条.onValueChanged.AddListener(通过滑条设置竖向滚动);
            }
        }

        /// <summary>
        /// Scrollbar movement sets the position directly, so scrolling still works when content
        /// dragging is blocked.
        /// </summary>
        private void 通过滑条设置竖向滚动(float value)
        {
            if (滚动视图 == null)
            {
                return;
            }

            滚动视图.verticalNormalizedPosition = Mathf.Clamp01(value);
        }

        private void _设置面板可见(bool 可见)
        {
            // Without a container nothing moves, and the audio gate keeps its previous value.
            if (_容器Rect == null) return;

            // Moving the panel instead of deactivating it keeps this component active, so Update
            // keeps advancing growth and dispatch while home is hidden.
            _容器Rect.anchoredPosition = 可见 ? _显示坐标 : _隐藏坐标;
            _已显示 = 可见;
            允许播放家园音效 = 可见;

            // Hiding also closes the bag, restores the breeding cursor, mutes fishing and removes
            // live emotion particles. Showing only unmutes fishing.
            if (!可见)
            {
                if (_家园背包管理器 != null)
                {
                    _家园背包管理器.关闭背包();
                }
                else
                {
                    // Falls back to the static bag instance when Start has not cached one yet.
                    var bagMgr = 家园背包管理器.Instance;
                    if (bagMgr != null) bagMgr.关闭背包();
                }
                _养殖管理器?.恢复默认光标外部调用();
                捕鱼管理器.Instance?.设置静音(true);
                清理情绪粒子层();
            }
            else
            {
                捕鱼管理器.Instance?.设置静音(false);
            }
        }

        // ESC快捷关闭接口
        public bool 是否显示
        {
            get { return _已显示; }
        }

        /// <summary>
        /// Reports whether it closed anything, so the Esc chain stops after one panel.
        /// </summary>
        private bool 若激活则关闭(GameObject 面板)
        {
            if (面板 != null && 面板.activeSelf)
            {
                面板.SetActive(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes one layer per press: breeding popups first, then the bag, then the first open
        /// panel in the listed order, and only then home itself. It returns false while home is
        /// hidden so that other handlers can take the key.
        /// </summary>
        public bool 尝试Esc关闭()
        {
            if (!_已显示) return false;

            // 先关闭养殖模块自己的子弹窗
            if (_养殖管理器 != null && _养殖管理器.尝试Esc关闭弹窗())
            {
                return true;
            }

            家园背包管理器 bagMgr = _家园背包管理器 != null ? _家园背包管理器 : 家园背包管理器.Instance;
            if (bagMgr != null && bagMgr.背包面板 != null && bagMgr.背包面板.activeSelf)
            {
                bagMgr.关闭背包();
                return true;
            }

            if (若激活则关闭(兑换面板) || 若激活则关闭(建筑选择面板) || 若激活则关闭(建筑管理面板)
                || 若激活则关闭(植物选择面板) || 若激活则关闭(捕鱼天赋面板) || 若激活则关闭(海域选择面板)
                || 若激活则关闭(旧版补偿面板))
            {
                return true;
            }

            隐藏家园();
            return true;
        }

        private void 关闭二级面板()
        {
            // 主面板 always active，只关二级面板 + 兜底关养殖独立弹窗
            if (兑换面板 != null) 兑换面板.SetActive(false);
            if (建筑选择面板 != null) 建筑选择面板.SetActive(false);
            if (建筑管理面板 != null) 建筑管理面板.SetActive(false);
            if (植物选择面板 != null) 植物选择面板.SetActive(false);
            if (捕鱼天赋面板 != null) 捕鱼天赋面板.SetActive(false);
            if (海域选择面板 != null) 海域选择面板.SetActive(false);
            _养殖管理器?.关闭所有弹窗();
        }

        /// <summary>
        /// Before Start finishes, the request is only remembered, and Start replays it once setup
        /// is done.
        /// </summary>
        public void 显示家园()
        {
            if (!_启动初始化完成)
            {
                _启动后请求显示 = true;
                return;
            }
            _设置面板可见(true);
            // Every show closes the secondary panels and resets the scroll, so reopening always
            // starts from the default view.
            关闭二级面板();
            设置默认滚动位置();
            刷新功能解锁遮罩显示();
        }

        public void 隐藏家园()
        {
            // Hiding also closes the secondary panels, so none stays open behind the panel that
            // moved out.
            _设置面板可见(false);
            关闭二级面板();
        }

        private void OnDisable()
        {
            // Particles are removed on disable as well as on destroy.
            清理情绪粒子层();

            // 异步加载协程依存于本 MonoBehaviour，禁用/销毁时必须复位状态，
            // 否则 IsLoading 会永久卡死，阻止下次"进入家园"的异步加载
            if (_异步加载中)
            {
                _异步加载中 = false;
                _异步加载协程 = null;
                _异步加载进度 = 0f;
                _异步加载阶段 = "已中断(OnDisable)";
            }
        }

        private void OnDestroy()
        {
            清理情绪粒子层();
            // Only the registered instance clears the static audio gate and Instance. Destroying a
            // duplicate therefore leaves the live manager untouched.
            if (Instance == this)
            {
                允许播放家园音效 = false;
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void 清理情绪粒子层()
        {
            // 先 Kill 情绪粒子容器及其子物体上的 Tween，再销毁容器
            Transform 层 = transform.Find("__情绪粒子层__");
            if (层 == null)
            {
                return;
            }
            // Tweens are killed by target without completing them, so their callbacks do not run
            // against objects that are being destroyed.
            DOTween.Kill(层, false);
            foreach (Transform 子 in 层)
            {
                if (子 != null)
                {
                    DOTween.Kill(子, false);
                }
            }
            Destroy(层.gameObject);
        }

        private void Start()
        {
            // Order matters here. The save must exist before configs are repaired. The plant asset
            // must be loaded before 确保运行时配置完整 normalises 植物配置列表. Seas must be sorted and levelled
            // before the current sea is corrected. Slots must exist before residents are cleaned
            // and prices are shown.
            初始化海域选择面板引用();
            验证必需引用();
            加载存档();
            加载植物配置资产();
            确保家园等级材质可用();
            确保运行时配置完整();
            确保海域配置完整();
            规范化海域解锁等级();
            校正当前海域到可用配置();
            初始化槽位();
            清理无效入驻角色();
            初始化全局Tooltip引用();
            初始化功能解锁遮罩();
            // The bag and breeding managers are obtained before offline income is computed,
            // because that step calls the breeding manager.
            确保家园背包管理器就绪();
            确保养殖管理器就绪();
            // 养殖数据已在存档系统初始化流程中加载，直接刷新动物面板 UI
            _养殖管理器?.直接刷新动物面板();
            // Uses the counts that 预判旧版补偿数据 filled in during the load.
            检查旧版补偿();
            计算离线收益();
            // Recomputes the emotion cap and the pet count from the buildings now built.
            应用建筑增益到资源();
            // 先创建海洋材质实例，再切换颜色
            确保海洋材质实例();
            // 应用当前海域颜色（必须在创建材质实例之后）
            应用海域颜色(存档数据.捕鱼数据.当前海域);
            刷新UI();
            修正资源面板标签();
            初始化情绪分发进度条();
            初始化资源图标Tooltip();
            应用新版静态文本本地化();
            检查新手引导();
            应用滚动控制模式();
            设置默认滚动位置();

            // 初始化完成：若此前收到过"显示家园"请求则补做一次，否则隐藏
            _启动初始化完成 = true;
            if (_启动后请求显示)
            {
                _启动后请求显示 = false;
                显示家园();
            }
            else
            {
                // Hiding also turns the audio gate off and mutes fishing, so home starts silent.
                隐藏家园();
            }

            // The fishing manager on the sea container is activated after the visibility decision.
            捕鱼管理器 渔场管理 = 海洋容器?.GetComponent<捕鱼管理器>();
            if (渔场管理 != null)
            {
                // 捕鱼管理器尚未登记 Instance 时在此兜底登记，保证全局入口可用
                if (捕鱼管理器.Instance == null)
                {
                    捕鱼管理器.Instance = 渔场管理;
                }
                渔场管理.确保运行时引用();
                渔场管理.激活();
            }
        }

        /// <summary>
        /// An existing component on this GameObject is reused before a new one is added, so a
        /// scene-placed instance keeps its inspector values.
        /// </summary>
        private void 确保养殖管理器就绪()
        {
            _养殖管理器 = GetComponent<养殖管理器>();
            if (_养殖管理器 == null)
            {
                _养殖管理器 = gameObject.AddComponent<养殖管理器>();
            }
        }

        private void 确保家园背包管理器就绪()
        {
            _家园背包管理器 = GetComponent<家园背包管理器>();
            if (_家园背包管理器 == null)
            {
                _家园背包管理器 = gameObject.AddComponent<家园背包管理器>();
            }
        }

        /// <summary>
        /// Fills every null collection in the save and the config lists, then runs the repair and
        /// migration passes. Each save migration checks its own flag, so repeat calls do not
        /// migrate twice.
        /// </summary>
        private void 确保运行时配置完整()
        {
            if (存档数据 == null)
            {
                存档数据 = new 家园存档数据();
            }

            if (存档数据.建筑列表 == null)
            {
                存档数据.建筑列表 = new List<建筑存档>();
            }

            if (存档数据.种植槽列表 == null)
            {
                存档数据.种植槽列表 = new List<种植槽存档>();
            }

            if (存档数据.捕鱼数据 == null)
            {
                存档数据.捕鱼数据 = new 捕鱼存档();
            }

            if (存档数据.捕鱼数据.已解锁天赋 == null)
            {
                存档数据.捕鱼数据.已解锁天赋 = new List<string>();
            }

            if (存档数据.捕鱼数据.天赋等级表 == null)
            {
                存档数据.捕鱼数据.天赋等级表 = new Dictionary<string, int>();
            }

            if (存档数据.背包数据 == null)
            {
                存档数据.背包数据 = new 家园背包存档();
            }
            // 始终确保果实/动物产物数组长度与枚举完全一致（防止枚举新增或存档损坏）
            确保背包存档结构完整();

            if (存档数据.养殖数据 == null)
            {
                存档数据.养殖数据 = new 养殖区存档();
            }

            if (存档数据.养殖数据.动物列表 == null)
            {
                存档数据.养殖数据.动物列表 = new List<动物存档>();
            }

            if (存档数据.养殖数据.投喂果实列表 == null)
            {
                存档数据.养殖数据.投喂果实列表 = new List<投喂果实存档>();
            }

            if (鱼类配置列表 == null)
            {
                鱼类配置列表 = new List<鱼类配置>();
            }

            if (天赋配置列表 == null)
            {
                天赋配置列表 = new List<捕鱼天赋配置>();
            }

            if (海域配置列表 == null)
            {
                海域配置列表 = new List<海域配置>();
            }

            if (兑换配置列表 == null)
            {
                兑换配置列表 = new List<兑换商品配置>();
            }

            // Repairs run in this order: buildings, fish, plants, the plant-level migrations, and
            // then talents.
            修正魅魔会所配置();
            修正增益建筑为百分比();
            清理并修复鱼类配置();
            补齐缺失稀有度鱼类();
            修正植物产出配置();
            // The flag is read before 迁移种植等级到收益顺序 sets it. A save that was already in income order
            // still gets the 好吃树 remap. A save migrated just now is only flagged, so it skips that
            // remap.
            bool 种植等级迁移前已按收益 = 存档数据 != null && 存档数据.种植等级已按收益重排;
            迁移种植等级到收益顺序();
            // 已按收益重排的旧存档需一次性补迁好吃树到末档：11-15 → 15,11,12,13,14
            if (种植等级迁移前已按收益)
            {
                迁移好吃树到末档进度();
            }
            else if (存档数据 != null)
            {
                存档数据.种植等级已将好吃树置于末档 = true;
            }
            清理并修复天赋配置();

            // Default talents are generated only when cleanup left the list empty.
            if (天赋配置列表.Count == 0)
            {
                生成默认捕鱼天赋配置();
            }

            // Every price is then forced to 5500 × (n+1)², where n is the ID's numeric suffix,
            // overriding inspector prices.
            同步天赋价格();

            清理存档中的无效天赋ID();
            迁移并校正捕鱼天赋等级存档();
        }

        /// <summary>
        /// On every fallback path the inspector list is still cloned, so later normalisation never
        /// writes into shared config objects.
        /// </summary>
        private void 加载植物配置资产()
        {
            _配置资产 = Resources.Load<家园配置资产>("家园配置");
            if (_配置资产 == null)
            {
                Debug.LogError("[家园] 未找到 Resources/家园配置.asset，改用场景内植物配置兜底。");
                植物配置列表 = 克隆植物配置列表(植物配置列表);
                return;
            }

            if (_配置资产.植物配置列表 == null || _配置资产.植物配置列表.Count == 0)
            {
                Debug.LogError("[家园] 家园配置资产中的植物配置为空，改用场景内植物配置兜底。");
                植物配置列表 = 克隆植物配置列表(植物配置列表);
                return;
            }

            // 统一使用 Resources/家园配置.asset 作为唯一真源；贴图引用缺失时仍加载数值配置，仅告警
            if (!植物配置列表含有效贴图(_配置资产.植物配置列表))
            {
                Debug.LogWarning("[家园] 家园配置资产中的植物贴图引用为空！植物图标可能无法正常显示，但数值配置仍会加载。请修复 Resources/家园配置.asset 中的植物图标与生长阶段图引用。");
            }
            植物配置列表 = 克隆植物配置列表(_配置资产.植物配置列表);
            Debug.Log($"[家园] 已从配置资产加载 {植物配置列表.Count} 个植物配置（统一真源：Resources/家园配置.asset）");
        }

        /// <summary>
        /// Returns true as soon as any plant has an icon or any non-null stage sprite.
        /// </summary>
        private bool 植物配置列表含有效贴图(List<植物配置> 列表)
        {
            if (列表 == null || 列表.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < 列表.Count; i++)
            {
                植物配置 cfg = 列表[i];
                if (cfg == null)
                {
                    continue;
                }
                if (cfg.图标 != null)
                {
                    return true;
                }
                if (cfg.生长阶段图 != null)
                {
                    for (int j = 0; j < cfg.生长阶段图.Length; j++)
                    {
                        if (cfg.生长阶段图[j] != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Field-by-field copy. The stage sprite array is cloned so that edits to the copy's array
        /// do not reach the source; the sprites themselves are shared.
        /// </summary>
        private List<植物配置> 克隆植物配置列表(List<植物配置> 来源列表)
        {
            List<植物配置> 结果 = new List<植物配置>();
            if (来源列表 == null)
            {
                return 结果;
            }

            for (int i = 0; i < 来源列表.Count; i++)
            {
                植物配置 cfg = 来源列表[i];
                if (cfg == null)
                {
                    continue;
                }

                结果.Add(new 植物配置
                {
                    等级 = cfg.等级,
                    名称 = cfg.名称,
                    图标 = cfg.图标,
                    生长阶段图 = cfg.生长阶段图 != null ? (Sprite[])cfg.生长阶段图.Clone() : null,
                    解锁熟练度 = cfg.解锁熟练度,
                    种植费用金币 = cfg.种植费用金币,
                    每阶段秒数 = cfg.每阶段秒数,
                    产出类型 = cfg.产出类型,
                    产出数量 = cfg.产出数量,
                    最小产出数量 = cfg.最小产出数量,
                    最大产出数量 = cfg.最大产出数量,
                    家园币 = cfg.家园币,
                    熟练度奖励 = cfg.熟练度奖励,
                    情绪产出 = cfg.情绪产出,
                    对应果实索引 = cfg.对应果实索引
                });
            }

            return 结果;
        }

        /// <summary>
        /// Sorts plants by tier. For each plant it then fills missing defaults, copies the tier's
        /// parameters from the 植物进度 tables, recomputes yield and 家园币, corrects the fruit index and
        /// sets 等级 to tier+1.
        /// </summary>
        private void 修正植物产出配置()
        {
            if (植物配置列表 == null)
            {
                植物配置列表 = new List<植物配置>();
            }

            // 按种植进度升序排序
            植物配置列表.Sort((a, b) =>
            {
                // Nulls sort last. Plants in the same tier are ordered by 等级.
                if (ReferenceEquals(a, b)) return 0;
                if (a == null) return 1;
                if (b == null) return -1;
                int 顺序A = 获取植物种植进度档(a);
                int 顺序B = 获取植物种植进度档(b);
                int 顺序比较 = 顺序A.CompareTo(顺序B);
                if (顺序比较 != 0)
                {
                    return 顺序比较;
                }
                return a.等级.CompareTo(b.等级);
            });

            int 果实总数 = Enum.GetValues(typeof(果实类型)).Length;

            for (int i = 0; i < 植物配置列表.Count; i++)
            {
                植物配置 cfg = 植物配置列表[i];
                if (cfg == null)
                {
                    continue;
                }

                // A missing level becomes the plant's position after sorting. It is overwritten
                // again below once the tier is known.
                if (cfg.等级 <= 0)
                {
                    cfg.等级 = i + 1;
                }

                if (string.IsNullOrEmpty(cfg.名称))
                {
                    cfg.名称 = $"作物{cfg.等级}";
                }

                if (cfg.产出类型 == 家园产出类型.无)
                {
                    cfg.产出类型 = 家园产出类型.金币;
                }

                if (cfg.最小产出数量 <= 0)
                {
                    cfg.最小产出数量 = Mathf.Max(1, cfg.产出数量);
                }

                if (cfg.最大产出数量 <= 0)
                {
                    cfg.最大产出数量 = Mathf.Max(cfg.最小产出数量, cfg.产出数量);
                }

                if (cfg.最大产出数量 < cfg.最小产出数量)
                {
                    int 临时 = cfg.最小产出数量;
                    cfg.最小产出数量 = cfg.最大产出数量;
                    cfg.最大产出数量 = 临时;
                }

                if (cfg.产出数量 > 0)
                {
                    bool 缺失范围 = cfg.最小产出数量 == 3 && cfg.最大产出数量 == 5;
                    bool 与基础值冲突 = cfg.产出数量 > cfg.最大产出数量;
                    if (缺失范围 || 与基础值冲突)
                    {
                        cfg.最小产出数量 = cfg.产出数量;
                        cfg.最大产出数量 = cfg.产出数量;
                    }
                }

                // 按种植进度表统一写入阶段参数
                int 种植进度档 = 获取植物种植进度档(cfg);
                if (种植进度档 >= 0 && 种植进度档 < 植物进度解锁熟练度.Length)
                {
                    cfg.解锁熟练度 = 植物进度解锁熟练度[种植进度档];
                }
                if (种植进度档 >= 0 && 种植进度档 < 植物进度种植费用.Length)
                {
                    cfg.种植费用金币 = 植物进度种植费用[种植进度档];
                }
                if (种植进度档 >= 0 && 种植进度档 < 植物进度每阶段秒数.Length)
                {
                    cfg.每阶段秒数 = 植物进度每阶段秒数[种植进度档];
                }
                if (种植进度档 >= 0 && 种植进度档 < 植物进度熟练度奖励.Length)
                {
                    cfg.熟练度奖励 = 植物进度熟练度奖励[种植进度档];
                }

                // 收获产量 / 家园币 稳定公式（按种植进度内部）
                应用种植进度收获与家园币(cfg, 种植进度档);

                if (果实总数 > 0)
                {
                    int 默认果实索引 = 获取默认植物果实索引(cfg);
                    int 旧偏移索引 = Mathf.Clamp(Mathf.Max(0, cfg.等级 - 1), 0, 果实总数 - 1);
                    // Applies the same old-offset rule as 获取植物果实索引, but writes the corrected index
                    // back into the config.
                    bool 偏离旧映射 = cfg.对应果实索引 == 旧偏移索引 && 默认果实索引 != 旧偏移索引;

                    if (cfg.对应果实索引 < 0 || cfg.对应果实索引 >= 果实总数 || 偏离旧映射)
                    {
                        cfg.对应果实索引 = 默认果实索引;
                    }
                    else
                    {
                        cfg.对应果实索引 = Mathf.Clamp(cfg.对应果实索引, 0, 果实总数 - 1);
                    }
                }

                // 种植等级 = 种植进度档 + 1
                if (种植进度档 >= 0)
                {
                    // From here on, 等级 equals tier+1. That is the value 获取植物配置 and the save's 植物等级
                    // are matched against.
                    cfg.等级 = 种植进度档 + 1;
                }

                // Level-one plants always unlock at zero proficiency.
                if (cfg.等级 <= 1)
                {
                    cfg.解锁熟练度 = 0;
                }
                else if (cfg.解锁熟练度 < 0)
                {
                    cfg.解锁熟练度 = 0;
                }

                cfg.种植费用金币 = Mathf.Max(1, cfg.种植费用金币);
                float 原始阶段秒数 = cfg.每阶段秒数;
                if (cfg.每阶段秒数 <= 0f)
                {
                    cfg.每阶段秒数 = 120f;
                }
                // For example, tier 2 copies 100 s, logs the warning below and stores 120 s.
                cfg.每阶段秒数 = Mathf.Clamp(cfg.每阶段秒数, 120f, 2880f);
                if (原始阶段秒数 < 120f)
                {
                    Debug.LogWarning($"[家园] 植物配置 '{cfg.名称}'(Lv.{cfg.等级}) 每阶段秒数过小({原始阶段秒数:F0}s)，已提升为 {120f:F0}s（总生长下限约10分钟）。");
                }
                if (原始阶段秒数 > 2880f)
                {
                    Debug.LogWarning($"[家园] 植物配置 '{cfg.名称}'(Lv.{cfg.等级}) 每阶段秒数过大({原始阶段秒数:F0}s)，已限制为 {2880f:F0}s（总生长上限约4小时）。");
                }
                cfg.家园币 = Mathf.Max(1, cfg.家园币);
                cfg.熟练度奖励 = Mathf.Max(1, cfg.熟练度奖励);
                cfg.情绪产出 = Mathf.Max(0, cfg.情绪产出);
            }
        }

        /// <summary>
        /// The argument is an index into the table, so old 3 becomes 4 and old 6 becomes 3. Zero,
        /// negative and out-of-table levels pass through unchanged.
        /// </summary>
        private static int 映射旧植物等级到收益等级(int 旧等级)
        {
            if (旧等级 <= 0)
            {
                return 旧等级;
            }

            if (旧等级 < 旧配置等级到收益等级.Length)
            {
                return 旧配置等级到收益等级[旧等级];
            }

            // 未知旧等级返回原值
            return 旧等级;
        }

        private void 迁移种植等级到收益顺序()
        {
            if (存档数据 == null)
            {
                return;
            }

            // Runs once per save. The flag is set even when no slot needed remapping.
            if (存档数据.种植等级已按收益重排)
            {
                return;
            }

            if (存档数据.种植槽列表 != null)
            {
                foreach (种植槽存档 slot in 存档数据.种植槽列表)
                {
                    if (slot == null)
                    {
                        continue;
                    }

                    if (slot.植物等级 > 0)
                    {
                        slot.植物等级 = 映射旧植物等级到收益等级(slot.植物等级);
                    }
                }
            }

            if (存档数据.解锁植物等级 > 0)
            {
                存档数据.解锁植物等级 = 映射旧植物等级到收益等级(存档数据.解锁植物等级);
            }

            存档数据.种植等级已按收益重排 = true;
        }
        /// <summary>
        /// 进度顺序版：将旧序线性档号(1-15)映射到新序线性档号。
        /// 新序：11=辣土豆,12=屁味果,13=臭味葱,14=鼻涕菜,15=好吃树
        /// </summary>
        private static int 映射进度顺序好吃树末档(int 等级)
        {
            switch (等级)
            {
                case 11: return 15;
                case 12: return 11;
                case 13: return 12;
                case 14: return 13;
                case 15: return 14;
                default: return 等级;
            }
        }

        private void 迁移好吃树到末档进度()
        {
            if (存档数据 == null)
            {
                return;
            }

            // Runs at most once per save, for the same reason as the income-order migration.
            if (存档数据.种植等级已将好吃树置于末档)
            {
                return;
            }

            if (存档数据.种植槽列表 != null)
            {
                foreach (种植槽存档 slot in 存档数据.种植槽列表)
                {
                    if (slot == null)
                    {
                        continue;
                    }

                    if (slot.植物等级 > 0)
                    {
                        slot.植物等级 = 映射进度顺序好吃树末档(slot.植物等级);
                    }
                }
            }

            if (存档数据.解锁植物等级 > 0)
            {
                存档数据.解锁植物等级 = 映射进度顺序好吃树末档(存档数据.解锁植物等级);
            }

            存档数据.种植等级已将好吃树置于末档 = true;
        }

        public Material 获取家园等级材质(int 等级)
        {
            // The level is clamped to 1–7, so 0 uses the first material and 9 uses the seventh.
            int 索引 = Mathf.Clamp(等级, 1, 7) - 1;
            if (家园材质数组 != null && 索引 >= 0 && 索引 < 家园材质数组.Length && 家园材质数组[索引] != null)
            {
                return 家园材质数组[索引];
            }

            // A missing entry triggers a Resources load attempt, and the entry may still be null
            // afterwards.
            确保家园等级材质可用();

            if (家园材质数组 != null && 索引 >= 0 && 索引 < 家园材质数组.Length)
            {
                return 家园材质数组[索引];
            }

            return null;
        }

        private void 确保家园等级材质可用()
        {
            // Resizes to seven while keeping the existing entries in order. A longer array loses
            // its extra entries.
            if (家园材质数组 == null || 家园材质数组.Length != 7)
            {
                Material[] 新数组 = new Material[7];
                if (家园材质数组 != null)
                {
                    int 复制数量 = Mathf.Min(家园材质数组.Length, 新数组.Length);
                    for (int i = 0; i < 复制数量; i++)
                    {
                        新数组[i] = 家园材质数组[i];
                    }
                }

                家园材质数组 = 新数组;
            }

            for (int i = 0; i < 家园材质数组.Length; i++)
            {
                if (家园材质数组[i] != null)
                {
                    continue;
                }

                Material 加载材质 = null;
                if (i < 家园等级材质资源路径.Length)
                {
                    加载材质 = Resources.Load<Material>(家园等级材质资源路径[i]);
                }

                if (加载材质 != null)
                {
                    家园材质数组[i] = 加载材质;
                }
            }
        }

        /// <summary>
        /// Fixes two buildings matched by name or by several ID spellings: 英雄公寓 loses its function
        /// text, and 魅魔会所 becomes an emotion producer. The loop returns at the first 魅魔会所 match, so
        /// later entries are not visited.
        /// </summary>
        private void 修正魅魔会所配置()
        {
            foreach (建筑配置 cfg in 建筑配置列表)
            {
                if (cfg == null)
                {
                    continue;
                }

                // 英雄公寓无任何业务功能
                if (cfg.名称 == "英雄公寓" || cfg.ID == "HeroApt" || cfg.ID == "Hero's Apt" || cfg.ID == "Hero’s Apt")
                {
                    cfg.建筑功能 = string.Empty;
                }

                if (cfg.名称 != "魅魔会所" && cfg.ID != "SuccubusClub" && cfg.ID != "Succubus Club")
                {
                    continue;
                }

                cfg.类型 = 建筑类型枚举.产出;
                cfg.产出类型 = 建筑产出类型.情绪价值;
                cfg.增益属性 = 增益属性枚举.无;

                // Output and interval are filled only when missing, giving at least 1 emotion per
                // 10.
                if (cfg.整数增益or产出 <= 0)
                {
                    cfg.整数增益or产出 = 1;
                }

                if (cfg.产出间隔时间 <= 0)
                {
                    cfg.产出间隔时间 = 10;
                }

                cfg.浮点数增益 = 0f;
                cfg.建筑功能 = "向着魔王进击";
                return;
            }
        }

        private void 修正增益建筑为百分比()
        {
            foreach (建筑配置 cfg in 建筑配置列表)
            {
                if (cfg == null)
                {
                    continue;
                }

                // Only buff buildings change. Every non-pet buff ends up with a flat 5% base and
                // 5% per upgrade, whatever the inspector holds.
                if (cfg.类型 != 建筑类型枚举.增益)
                {
                    continue;
                }

                // 宠物数量效果为整数(+1/+2)，不走%换算，保留原值
                if (cfg.增益属性 == 增益属性枚举.宠物数量)
                {
                    continue;
                }

                // 全部改为5%
                cfg.浮点数增益 = 0.05f;
                cfg.升级_浮点数增益 = 0.05f;

                // 确保整数增益字段不会干扰百分比增益
                cfg.整数增益or产出 = 0;
                cfg.升级_整数增益or产出 = 0;
            }
        }

        /// <summary>
        /// Drops null entries. A blank ID gets one built from rarity and index, such as
        /// fish_普通_007. IDs are deduplicated case-insensitively, and the first entry wins.
        /// </summary>
        private void 清理并修复鱼类配置()
        {
            List<鱼类配置> 清理后列表 = new List<鱼类配置>();
            HashSet<string> 已存在ID = new HashSet<string>();

            for (int i = 0; i < 鱼类配置列表.Count; i++)
            {
                鱼类配置 cfg = 鱼类配置列表[i];
                if (cfg == null)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(cfg.ID))
                {
                    cfg.ID = $"fish_{cfg.稀有度}_{i:000}";
                }

                cfg.ID = cfg.ID.Trim();
                string ID键 = cfg.ID.ToLowerInvariant();
                if (已存在ID.Contains(ID键))
                {
                    continue;
                }

                已存在ID.Add(ID键);
                if (string.IsNullOrWhiteSpace(cfg.名称))
                {
                    cfg.名称 = cfg.ID;
                }

                // Enforces floors: health at least 1, speed at least 0.35 and quality at least
                // 0.2. A missing 家园币 takes 默认家园币, and a missing 价值 takes 家园币.
                cfg.生命值 = Mathf.Max(1, cfg.生命值);
                cfg.速度 = Mathf.Max(0.35f, cfg.速度);
                cfg.品质系数 = Mathf.Max(0.2f, cfg.品质系数);
                if (cfg.家园币 <= 0)
                {
                    cfg.家园币 = cfg.默认家园币;
                }

                if (cfg.价值 <= 0)
                {
                    cfg.价值 = Mathf.Max(1, cfg.家园币);
                }

                清理后列表.Add(cfg);
            }

            鱼类配置列表 = 清理后列表;
        }

        /// <summary>
        /// Makes sure every rarity has at least one config by adding a fallback fish for each
        /// missing rarity.
        /// </summary>
        private void 补齐缺失稀有度鱼类()
        {
            bool 有普通 = false;
            bool 有稀有 = false;
            bool 有史诗 = false;
            bool 有传说 = false;
            bool 有BOSS = false;

            for (int i = 0; i < 鱼类配置列表.Count; i++)
            {
                鱼类配置 cfg = 鱼类配置列表[i];
                if (cfg == null)
                {
                    continue;
                }

                switch (cfg.稀有度)
                {
                    case 鱼类稀有度枚举.普通:
                        有普通 = true;
                        break;
                    case 鱼类稀有度枚举.稀有:
                        有稀有 = true;
                        break;
                    case 鱼类稀有度枚举.史诗:
                        有史诗 = true;
                        break;
                    case 鱼类稀有度枚举.传说:
                        有传说 = true;
                        break;
                    case 鱼类稀有度枚举.Boss:
                        有BOSS = true;
                        break;
                }
            }

            if (!有普通)
            {
                添加保底鱼("fish_fallback_common", "普通鱼", 鱼类稀有度枚举.普通, 1, 1f);
            }

            if (!有稀有)
            {
                添加保底鱼("fish_fallback_rare", "稀有鱼", 鱼类稀有度枚举.稀有, 2, 1.05f);
            }

            if (!有史诗)
            {
                添加保底鱼("fish_fallback_epic", "史诗鱼", 鱼类稀有度枚举.史诗, 5, 1.12f);
            }

            if (!有传说)
            {
                添加保底鱼("fish_fallback_legend", "传说鱼", 鱼类稀有度枚举.传说, 10, 1.2f);
            }

            if (!有BOSS)
            {
                添加保底鱼("fish_fallback_boss", "Boss鱼", 鱼类稀有度枚举.Boss, 50, 1.35f);
            }
        }

        /// <summary>
        /// Skips the add when the fallback ID is already present (case-insensitive), so repeated
        /// startup passes do not duplicate it.
        /// </summary>
        private void 添加保底鱼(string id, string 名称, 鱼类稀有度枚举 稀有度, int 家园币值, float 速度)
        {
            if (鱼类配置列表.Exists(x => x != null && string.Equals(x.ID, id, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            鱼类配置列表.Add(new 鱼类配置
            {
                ID = id,
                名称 = 名称,
                稀有度 = 稀有度,
                家园币 = 家园币值,
                价值 = 家园币值,
                生命值 = 1,
                速度 = speedClamp(速度),
                品质系数 = 1f,
                海域 = "any"
            });
        }

        private float speedClamp(float v)
        {
            return Mathf.Clamp(v, 0.35f, 3f);
        }

        /// <summary>
        /// Drops null and blank IDs and trims the rest. For exact duplicates the first is kept;
        /// this check is case-sensitive, unlike the fish check. A blank name or description is
        /// filled with the ID.
        /// </summary>
        private void 清理并修复天赋配置()
        {
            List<捕鱼天赋配置> _clean = new List<捕鱼天赋配置>();
            HashSet<string> _ids = new HashSet<string>();

            for (int i = 0; i < 天赋配置列表.Count; i++)
            {
                捕鱼天赋配置 cfg = 天赋配置列表[i];
                if (cfg == null || string.IsNullOrWhiteSpace(cfg.ID))
                {
                    continue;
                }

                cfg.ID = cfg.ID.Trim();
                if (_ids.Contains(cfg.ID))
                {
                    continue;
                }

                _ids.Add(cfg.ID);
                if (string.IsNullOrWhiteSpace(cfg.名称))
                {
                    cfg.名称 = cfg.ID;
                }

                if (string.IsNullOrWhiteSpace(cfg.描述))
                {
                    cfg.描述 = cfg.ID;
                }

                cfg.价格 = Mathf.Max(1, cfg.价格);
                if (cfg.前置天赋 == null)
                {
                    cfg.前置天赋 = new string[0];
                }

                _clean.Add(cfg);
            }

            天赋配置列表 = _clean;
        }

        private void 生成默认捕鱼天赋配置()
        {
            // 各系按列横向排列，每系节点纵向依次排布
            string[] 天赋ID列表 = new string[]
            {
                "D00","D01","D02","D03","D04","D05","D06","D07","D08",
                "E00","E01","E02","E03","E04","E05","E06","E07","E08","E09","E10",
                "G00","G01","G02","G03","G04","G05","G06","G07","G08","G09",
                "A00","A01","A02","A03","A04","A05","A06","A07",
                "R00","R01","R02","R03","R04","R05","R06","R07","R08",
                "S00","S01","S02","S03","S04","S05","S06","S07",
                "W00","W01","W02","W03","W04","W05","W06","W07",
                "M00","M01","M02","M03","M04","M05","M06","M07",
                "L00","L01","L02","L03","L04","L05","L06"
            };

            for (int i = 0; i < 天赋ID列表.Length; i++)
            {
                string ID = 天赋ID列表[i];
                if (天赋配置列表.Exists(x => x != null && x.ID == ID))
                {
                    continue;
                }

                // For E03: family E, number 3, prerequisite E02, X at -750, Y at -100 - 3×120 =
                // -460, price 5500×16 = 88000, node type 普通.
                char 系别 = ID[0];
                int num;
                // If parsing fails, num stays 0 and the node becomes a root with no prerequisite.
                int.TryParse(ID.Substring(1), out num);
                float 节点X;
                float 节点Y;
                string[] 前置 = num > 0 ? new string[] { $"{系别}{(num - 1):00}" } : new string[0];
                // Nodes 07 and up are 基石 nodes, nodes 02 and 05 are 显著, and all others
                // are normal.
                天赋节点类型 节点类型 = num >= 7 ? 天赋节点类型.基石 : (num % 3 == 2 ? 天赋节点类型.显著 : 天赋节点类型.普通);
                switch (系别)
                {
                    case 'D': 节点X = -1050f; break;
                    case 'E': 节点X = -750f; break;
                    case 'G': 节点X = -450f; break;
                    case 'A': 节点X = -150f; break;
                    case 'R': 节点X = 150f; break;
                    case 'S': 节点X = 450f; break;
                    case 'W': 节点X = 750f; break;
                    case 'M': 节点X = 1050f; break;
                    case 'L': 节点X = 1350f; break;
                    default: 节点X = 0f; break;
                }

                节点Y = -100f - num * 120f;

                天赋配置列表.Add(new 捕鱼天赋配置
                {
                    ID = ID,
                    名称 = ID,
                    描述 = ID,
                    前置天赋 = 前置,
                    价格 = 5500 * (num + 1) * (num + 1),
                    效果类型 = ID,
                    效果值 = 1f,
                    节点位置 = new Vector2(节点X, 节点Y),
                    节点类型 = 节点类型
                });
            }
        }

        /// <summary>
        /// The level is read from the characters after the first one. A non-numeric suffix parses
        /// as 0 and costs 5500; D03 costs 88000.
        /// </summary>
        private void 同步天赋价格()
        {
            foreach (捕鱼天赋配置 cfg in 天赋配置列表)
            {
                if (cfg == null || string.IsNullOrWhiteSpace(cfg.ID) || cfg.ID.Length < 2)
                {
                    continue;
                }

                int 等级 = 0;
                int.TryParse(cfg.ID.Substring(1), out 等级);
                int 标准价格 = 5500 * (等级 + 1) * (等级 + 1);
                if (cfg.价格 != 标准价格)
                {
                    cfg.价格 = 标准价格;
                }
            }
        }

        private void 清理存档中的无效天赋ID()
        {
            if (存档数据 == null || 存档数据.捕鱼数据 == null || 存档数据.捕鱼数据.已解锁天赋 == null)
            {
                return;
            }

            // Fewer than 10 talent configs is treated as an incomplete config load, and the
            // unlocked list is left alone. Otherwise only blank entries are removed.
            if (天赋配置列表 == null || 天赋配置列表.Count < 10)
            {
                Debug.LogWarning($"[家园] 天赋配置列表为空或不完整({天赋配置列表?.Count ?? 0}个)，跳过清理已解锁天赋，防止数据丢失");
                return;
            }

            HashSet<string> 有效ID = new HashSet<string>();
            foreach (捕鱼天赋配置 cfg in 天赋配置列表)
            {
                if (cfg == null || string.IsNullOrWhiteSpace(cfg.ID))
                {
                    continue;
                }

                有效ID.Add(cfg.ID);
            }

            存档数据.捕鱼数据.已解锁天赋.RemoveAll(id =>
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Works in two passes. First, every unlocked ID gets a level entry of at least 1. Second,
        /// level-table keys are trimmed (merging into the higher level), non-positive levels are
        /// removed, each level is clamped to its talent's maximum, and the unlocked list is rebuilt
        /// from the sorted keys. After this, the level table defines which talents are unlocked.
        /// </summary>
        private void 迁移并校正捕鱼天赋等级存档()
        {
            if (存档数据 == null || 存档数据.捕鱼数据 == null)
            {
                return;
            }

            捕鱼存档 捕鱼存档数据 = 存档数据.捕鱼数据;
            if (捕鱼存档数据.已解锁天赋 == null)
            {
                捕鱼存档数据.已解锁天赋 = new List<string>();
            }

            if (捕鱼存档数据.天赋等级表 == null)
            {
                捕鱼存档数据.天赋等级表 = new Dictionary<string, int>();
            }

            bool 数据已改变 = false;
            for (int i = 0; i < 捕鱼存档数据.已解锁天赋.Count; i++)
            {
                string 天赋ID = 捕鱼存档数据.已解锁天赋[i];
                if (string.IsNullOrWhiteSpace(天赋ID))
                {
                    continue;
                }

                天赋ID = 天赋ID.Trim();

                if (!捕鱼存档数据.天赋等级表.TryGetValue(天赋ID, out int 等级))
                {
                    捕鱼存档数据.天赋等级表[天赋ID] = 1;
                    数据已改变 = true;
                    continue;
                }

                if (等级 <= 0)
                {
                    捕鱼存档数据.天赋等级表[天赋ID] = 1;
                    数据已改变 = true;
                }
            }

            List<string> 待清理天赋ID = new List<string>(捕鱼存档数据.天赋等级表.Keys);
            List<string> 已清理且去重天赋列表 = new List<string>(待清理天赋ID.Count);
            HashSet<string> 已处理天赋ID = new HashSet<string>();

            for (int i = 0; i < 待清理天赋ID.Count; i++)
            {
                string 天赋ID = 待清理天赋ID[i];
                if (string.IsNullOrWhiteSpace(天赋ID))
                {
                    捕鱼存档数据.天赋等级表.Remove(天赋ID);
                    数据已改变 = true;
                    continue;
                }

                string 规范化ID = 天赋ID.Trim();
                if (!string.Equals(规范化ID, 天赋ID, StringComparison.Ordinal))
                {
                    // When both ' A01' and 'A01' exist, the higher level survives: levels 4 and 2
                    // leave A01 at 4.
                    int 旧等级 = 捕鱼存档数据.天赋等级表[天赋ID];
                    捕鱼存档数据.天赋等级表.Remove(天赋ID);
                    if (!捕鱼存档数据.天赋等级表.TryGetValue(规范化ID, out int 新等级) || 旧等级 > 新等级)
                    {
                        捕鱼存档数据.天赋等级表[规范化ID] = 旧等级;
                    }

                    天赋ID = 规范化ID;
                    数据已改变 = true;
                }

                int 当前等级 = 捕鱼存档数据.天赋等级表[天赋ID];
                if (当前等级 <= 0)
                {
                    捕鱼存档数据.天赋等级表.Remove(天赋ID);
                    数据已改变 = true;
                    continue;
                }

                捕鱼天赋配置 天赋配置 = 天赋配置列表.Find(t => t != null && string.Equals(t.ID, 天赋ID, StringComparison.Ordinal));
                int 最大等级 = 捕鱼管理器.计算捕鱼天赋最大等级(天赋配置);
                if (最大等级 <= 0)
                {
                    // 未知天赋按上限 10 兜底
                    最大等级 = 10;
                }

                // A stored 15 on a talent whose maximum is 10 becomes 10.
                int 安全等级 = Mathf.Clamp(当前等级, 1, 最大等级);
                if (安全等级 != 当前等级)
                {
                    捕鱼存档数据.天赋等级表[天赋ID] = 安全等级;
                    数据已改变 = true;
                }

                if (已处理天赋ID.Add(天赋ID))
                {
                    已清理且去重天赋列表.Add(天赋ID);
                }
            }

            // The list is sorted ordinally and replaced only when its length or an element
            // differs.
            已清理且去重天赋列表.Sort(StringComparer.Ordinal);
            if (捕鱼存档数据.已解锁天赋.Count != 已清理且去重天赋列表.Count)
            {
                捕鱼存档数据.已解锁天赋 = 已清理且去重天赋列表;
                数据已改变 = true;
            }
            else
            {
                for (int i = 0; i < 已清理且去重天赋列表.Count; i++)
                {
                    if (!string.Equals(捕鱼存档数据.已解锁天赋[i], 已清理且去重天赋列表[i], StringComparison.Ordinal))
                    {
                        捕鱼存档数据.已解锁天赋 = 已清理且去重天赋列表;
                        数据已改变 = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each image gets its own copy of its material, so 应用海域颜色 can set colours without changing
        /// other users of that material. A new copy is made only when the image no longer holds the
        /// stored one.
        /// </summary>
        private void 确保海洋材质实例()
        {
            if (海洋背景 != null && 海洋背景.material != null)
            {
                // 只有当材质实例需要更新时才重新创建
                if (_海洋背景材质实例 == null || 海洋背景.material != _海洋背景材质实例)
                {
                    _海洋背景材质实例 = new Material(海洋背景.material);
                    _海洋背景材质实例.name = "海洋背景材质(Runtime)";
                    海洋背景.material = _海洋背景材质实例;
                }
            }

            if (海洋前景 != null && 海洋前景.material != null)
            {
                // 只有当材质实例需要更新时才重新创建
                if (_海洋前景材质实例 == null || 海洋前景.material != _海洋前景材质实例)
                {
                    _海洋前景材质实例 = new Material(海洋前景.material);
                    _海洋前景材质实例.name = "海洋前景材质(Runtime)";
                    海洋前景.material = _海洋前景材质实例;
                }
            }
        }


        /// <summary>
        /// Deduplicates and normalises IDs, makes the colours distinct, then sorts by unlock level
        /// with nulls last. Later steps rely on this ascending order.
        /// </summary>
        private void 确保海域配置完整()
        {
            if (海域配置列表 == null)
            {
                海域配置列表 = new List<海域配置>();
            }

            去重并标准化海域配置();
            确保海域配色互不相同();
            海域配置列表.Sort((a, b) =>
            {
                if (a == null && b == null)
                {
                    return 0;
                }
                if (a == null)
                {
                    return 1;
                }
                if (b == null)
                {
                    return -1;
                }
                return a.解锁冒险等级.CompareTo(b.解锁冒险等级);
            });
        }

        /// <summary>
        /// Walks the seas in order and moves each main colour away from the colours already used.
        /// It then derives the four shade colours from the main colour's hue, saturation and value.
        /// An alpha of 0 or below counts as unset and gets the default shown; any other alpha is
        /// kept.
        /// </summary>
        private void 确保海域配色互不相同()
        {
            if (海域配置列表 == null || 海域配置列表.Count <= 1)
            {
                return;
            }

            List<Color> 已使用主色 = new List<Color>(海域配置列表.Count);
            for (int i = 0; i < 海域配置列表.Count; i++)
            {
                海域配置 cfg = 海域配置列表[i];
                if (cfg == null)
                {
                    continue;
                }

                cfg.背景主色 = 调整为唯一主色(cfg.背景主色, 已使用主色, i);
                已使用主色.Add(cfg.背景主色);

                float h;
                float s;
                float v;
                Color.RGBToHSV(cfg.背景主色, out h, out s, out v);

                float 深色透明度 = cfg.背景深色.a <= 0f ? 1.0f : cfg.背景深色.a;
                float 浅色透明度 = cfg.背景浅色.a <= 0f ? 1.0f : cfg.背景浅色.a;
                float 前景主色透明度 = cfg.前景主色.a <= 0f ? 0.32f : cfg.前景主色.a;
                float 前景深色透明度 = cfg.前景深色.a <= 0f ? 0.24f : cfg.前景深色.a;

                // The dark background scales value by 0.48; the light background raises it by 1.16
                // and clamps.
                Color 背景深色 = Color.HSVToRGB(h, Mathf.Clamp01(s * 0.82f + 0.08f), Mathf.Clamp01(v * 0.48f));
                Color 背景浅色 = Color.HSVToRGB(h, Mathf.Clamp01(s * 0.48f + 0.12f), Mathf.Clamp01(v * 1.16f));
                Color 前景主色 = Color.HSVToRGB(h, Mathf.Clamp01(s * 0.40f + 0.10f), Mathf.Clamp01(v * 1.08f));
                Color 前景深色 = Color.HSVToRGB(h, Mathf.Clamp01(s * 0.60f + 0.12f), Mathf.Clamp01(v * 0.76f));

                cfg.背景深色 = new Color(背景深色.r, 背景深色.g, 背景深色.b, 深色透明度);
                cfg.背景浅色 = new Color(背景浅色.r, 背景浅色.g, 背景浅色.b, 浅色透明度);
                cfg.前景主色 = new Color(前景主色.r, 前景主色.g, 前景主色.b, 前景主色透明度);
                cfg.前景深色 = new Color(前景深色.r, 前景深色.g, 前景深色.b, 前景深色透明度);
            }
        }

        /// <summary>
        /// Saturation and value are first clamped to 0.35–0.92 and 0.35–0.96. Each failed try turns
        /// the hue by 0.17 + 0.037×(序号+1), which is 0.207 for the first sea. After 24 tries, a
        /// golden-ratio hue offset is returned without a conflict check.
        /// </summary>
        private Color 调整为唯一主色(Color 原色, List<Color> 已使用主色, int 序号)
        {
            float h;
            float s;
            float v;
            Color.RGBToHSV(原色, out h, out s, out v);
            s = Mathf.Clamp(s, 0.35f, 0.92f);
            v = Mathf.Clamp(v, 0.35f, 0.96f);

            for (int 尝试 = 0; 尝试 < 24; 尝试++)
            {
                Color 候选 = Color.HSVToRGB(Mathf.Repeat(h, 1f), s, v);
                if (!主色冲突(候选, 已使用主色))
                {
                    return new Color(候选.r, 候选.g, 候选.b, 1f);
                }

                h = Mathf.Repeat(h + 0.17f + 0.037f * (序号 + 1), 1f);
            }

            Color 兜底 = Color.HSVToRGB(Mathf.Repeat(h + 0.6180339f * (序号 + 1), 1f), s, v);
            return new Color(兜底.r, 兜底.g, 兜底.b, 1f);
        }

        /// <summary>
        /// Two colours conflict if their RGB distance is under 0.28, or if their hues are within
        /// 0.08 and their values within 0.22. The hue difference wraps around, so 0.02 and 0.97 are
        /// 0.05 apart.
        /// </summary>
        private bool 主色冲突(Color 待检测, List<Color> 已使用主色)
        {
            for (int i = 0; i < 已使用主色.Count; i++)
            {
                Color 已用 = 已使用主色[i];
                float dr = 待检测.r - 已用.r;
                float dg = 待检测.g - 已用.g;
                float db = 待检测.b - 已用.b;
                float 距离 = Mathf.Sqrt(dr * dr + dg * dg + db * db);

                float aH;
                float aS;
                float aV;
                float bH;
                float bS;
                float bV;
                Color.RGBToHSV(待检测, out aH, out aS, out aV);
                Color.RGBToHSV(已用, out bH, out bS, out bV);
                float 色相差 = Mathf.Abs(aH - bH);
                色相差 = Mathf.Min(色相差, 1f - 色相差);

                if (距离 < 0.28f || (色相差 < 0.08f && Mathf.Abs(aV - bV) < 0.22f))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for the tooltip under two child paths. When it is found with its initializer, the
        /// tooltip is bound to static fields and hidden.
        /// </summary>
        private void 初始化全局Tooltip引用()
        {
            Transform tooltipTrans = transform.Find("种植槽Tooltip");
            if (tooltipTrans == null)
            {
                tooltipTrans = transform.Find("新版/种植槽Tooltip");
            }
            if (tooltipTrans == null) return;

            var 初始化器 = tooltipTrans.GetComponent<种植槽Tooltip初始化器>();
            if (初始化器 != null)
            {
                初始化器.绑定到静态字段();
                tooltipTrans.gameObject.SetActive(false);
            }
        }

        private void 初始化海域选择面板引用()
        {
            if (海域选择面板 != null)
            {
                return;
            }

            Transform 海域面板 = transform.Find("海域选择面板");
            if (海域面板 != null)
            {
                海域选择面板 = 海域面板.gameObject;
            }
        }

        /// <summary>
        /// Only attaches the masks. 刷新功能解锁遮罩显示 refreshes their state on each show.
        /// </summary>
        private void 初始化功能解锁遮罩()
        {
            尝试挂载迷雾遮罩(海洋容器, 钓鱼解锁冒险等级, "钓鱼迷雾遮罩");
            尝试挂载迷雾遮罩(种田容器, 种植解锁冒险等级, "种植迷雾遮罩");
            尝试挂载迷雾遮罩(养殖容器, 养殖解锁冒险等级, "养殖迷雾遮罩");
        }

        /// <summary>
        /// Fishing is gated only by level. Planting and breeding are forced to the locked look
        /// while their version flags are off.
        /// </summary>
        private void 刷新功能解锁遮罩显示()
        {
            int 冒险等级 = 获取当前冒险等级();

            var 钓鱼遮罩 = 海洋容器 != null ? 海洋容器.GetComponent<冒险等级迷雾遮罩>() : null;
            if (钓鱼遮罩 != null)
            {
                钓鱼遮罩.强制锁定显示 = false;
                钓鱼遮罩.刷新显示(冒险等级);
            }

            var 种植遮罩 = 种田容器 != null ? 种田容器.GetComponent<冒险等级迷雾遮罩>() : null;
            if (种植遮罩 != null)
            {
                种植遮罩.强制锁定显示 = !当前版本开放种植功能;
                种植遮罩.强制锁定文本Key = "测试_解锁";
                种植遮罩.刷新显示(冒险等级);
            }

            var 养殖遮罩 = 养殖容器 != null ? 养殖容器.GetComponent<冒险等级迷雾遮罩>() : null;
            if (养殖遮罩 != null)
            {
                养殖遮罩.强制锁定显示 = !当前版本开放养殖功能;
                养殖遮罩.强制锁定文本Key = "测试_解锁";
                养殖遮罩.刷新显示(冒险等级);
            }
        }

        /// <summary>
        /// The mask object is searched under this manager's Viewport/Content first and then under
        /// the target. Auto-creation is always turned off, so without a mask object the component
        /// stays attached but is never initialised.
        /// </summary>
        private void 尝试挂载迷雾遮罩(Transform 目标, int 解锁等级, string 遮罩名称)
        {
            if (目标 == null) return;
            RectTransform 视口Rect = 目标 as RectTransform;
            if (视口Rect == null) return;

            // 查找限制容器（内容容器）
            RectTransform 限制Rect = transform.Find("Viewport/Content") as RectTransform;

            var 遮罩脚本 = 目标.GetComponent<冒险等级迷雾遮罩>();
            if (遮罩脚本 == null)
            {
                遮罩脚本 = 目标.gameObject.AddComponent<冒险等级迷雾遮罩>();
            }

            // 查找遮罩子物体（可选：如果场景中已有遮罩对象）
            Transform 遮罩子物体 = null;
            if (限制Rect != null)
            {
                遮罩子物体 = 限制Rect.Find(遮罩名称);
            }
            if (遮罩子物体 == null)
            {
                遮罩子物体 = 目标.Find(遮罩名称);
            }

            if (遮罩子物体 != null)
            {
                遮罩脚本.遮罩根物体 = 遮罩子物体.gameObject;
            }
            // 始终禁用自动创建，避免生成多余的"锁定"文本
            遮罩脚本.自动创建默认遮罩 = false;
            if (遮罩脚本.遮罩根物体 == null)
            {
                // 未找到遮罩对象则直接跳过（不再自动生成）
                return;
            }
            遮罩脚本.强制锁定显示 = false;
            遮罩脚本.强制锁定文本Key = "测试_解锁";
            遮罩脚本.参考区域 = 视口Rect;
            if (限制Rect != null) 遮罩脚本.限制容器 = 限制Rect;
            遮罩脚本.跟随参考区域 = true;
            遮罩脚本.初始化(解锁等级);
        }

        /// <summary>
        /// Returns 1 when GamePlay has no instance, and never less than 1.
        /// </summary>
        public int 获取当前冒险等级()
        {
            if (GamePlay.Instance == null)
            {
                return 1;
            }

            return Mathf.Max(1, GamePlay.Instance.冒险等级);
        }

        /// <summary>
        /// Planting needs both the version flag and the adventure level.
        /// </summary>
        public bool 种植系统已解锁()
        {
            if (!当前版本开放种植功能)
            {
                return false;
            }

            return 获取当前冒险等级() >= Mathf.Max(1, 种植解锁冒险等级);
        }

        public string 获取种植未解锁提示文本()
        {
            if (!当前版本开放种植功能)
            {
                return 家园本地化.取("测试_解锁", "正式版解锁");
            }
            return 家园本地化.格式("家园新版_冒险等级解锁", "冒险等级{0}解锁", 种植解锁冒险等级);
        }

        public bool 钓鱼系统已解锁()
        {
            return 获取当前冒险等级() >= Mathf.Max(1, 钓鱼解锁冒险等级);
        }

        public bool 养殖系统已解锁()
        {
            if (!当前版本开放养殖功能)
            {
                return false;
            }

            return 获取当前冒险等级() >= Mathf.Max(1, 养殖解锁冒险等级);
        }

        public string 获取养殖未解锁提示文本()
        {
            if (!当前版本开放养殖功能)
            {
                return 家园本地化.取("测试_解锁", "正式版解锁");
            }
            return 家园本地化.格式("家园新版_冒险等级解锁", "冒险等级{0}解锁", 养殖解锁冒险等级);
        }

        private void Update()
        {
            // Nothing runs until a save has been loaded.
            if (存档数据 == null) return;

            bool 家园可见 = 可播放家园视觉表现();

            // The save throttle counts unscaled time, while the production tick counts scaled
            // time.
            _家园保存请求计时 += Time.unscaledDeltaTime;

            _更新计时 += Time.deltaTime;
            // Production and growth tick even while home is hidden; only the UI refresh waits for
            // visibility.
            if (_更新计时 >= 1f)
            {
                _更新计时 = 0f;
                更新建筑产出();
                更新植物生长();
                if (家园可见)
                {
                    刷新UI();
                }
            }

            // 情绪分发实时计时（每帧更新，实现进度条持续增长）
            _情绪分发计时 += Time.deltaTime;
            // Dispatch also runs while home is hidden; only the bar update below depends on
            // visibility.
            if (_情绪分发计时 >= 情绪分发间隔)
            {
                _情绪分发计时 = 0f;
                执行情绪分发();
            }

            if (家园可见)
            {
                更新情绪分发进度条UI();
            }

            if (_家园保存待提交 && _家园保存请求计时 >= 家园保存请求最小间隔秒)
            {
                提交家园保存请求();
            }
        }

        /// <summary>
        /// Only pausing stamps the time and requests a save, and that request still waits for the
        /// Update throttle.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                if (存档数据 != null && _离线收益已计算)
                {
                    存档数据.上次离线时间戳 = 家园工具.当前时间戳();
                    保存存档();
                }
            }
        }

        /// <summary>
        /// Stamps the time in memory without requesting a save.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (存档数据 != null && _离线收益已计算)
            {
                存档数据.上次离线时间戳 = 家园工具.当前时间戳();
            }
        }

        /// <summary>
        /// Keys are 家园存档_新版_0 to _2. The unsuffixed 家园存档_新版 key is the legacy shared key that gets
        /// migrated on load.
        /// </summary>
        private string 获取存档Key(int slot)
        {
            return "家园存档_新版_" + slot.ToString();
        }

        /// <summary>
        /// Prefers the live save object's index, clamped to 0–2. Otherwise it reads SelectSave from
        /// ES3, and any load error gives slot 0.
        /// </summary>
        private int 获取当前存档槽号()
        {
            存档 存档对象 = 层级.Instance != null ? 层级.Instance.存档 : null;
            if (存档对象 != null)
            {
                // 运行时写入限制在 0-2 存档槽，与读档范围一致
                return Mathf.Clamp(存档对象.序号, 0, 2);
            }

            try
            {
                return ES3.Load<int>("SelectSave", 0);
            }
            catch
            {
                return 0;
            }
        }

        private void 加载存档()
        {
            _当前存档槽 = 获取当前存档槽号();
            加载存档_指定槽(_当前存档槽);
        }

        /// <summary>
        /// Whichever case runs, 存档数据 ends up non-null. The block after the try then fills
        /// collections, folds legacy currency into 家园币 and precomputes compensation.
        /// </summary>
        private void 加载存档_指定槽(int slot)
        {
            _当前存档槽 = Mathf.Clamp(slot, 0, 2);
            string key = 获取存档Key(slot);

            bool 被标记删除 = false;
            bool HaveSave标记 = false;
            bool 家园键存在 = false;

            // Each flag read swallows its own error, so one unreadable key does not hide the
            // others.
            try { 被标记删除 = ES3.Load<bool>("DeletedSave" + slot.ToString(), false); } catch { }
            try { HaveSave标记 = ES3.Load<bool>("HaveSave" + slot.ToString(), false); } catch { }
            try { 家园键存在 = ES3.KeyExists(key); } catch { }

            try
            {
                // 情况1：删除标记覆盖一切，强制新开始
                if (被标记删除)
                {
                    try { if (ES3.KeyExists(key)) ES3.DeleteKey(key); } catch { }
                    try { if (ES3.KeyExists("家园存档_新版")) ES3.DeleteKey("家园存档_新版"); } catch { }
                    存档数据 = new 家园存档数据();
                    初始化默认存档();
                    清除当前槽写入保护();
                    return;
                }
                // 情况2：家园专属槽已存在 -> 直接加载
                else if (家园键存在)
                {
                    存档数据 = ES3.Load<家园存档数据>(key);
                }
                // 情况3：无家园专属存档，但带 HaveSave 标记 -> 读取旧键数据并迁移后清理旧键
                else
                {
                    string 旧键 = "家园存档_新版";
                    if (HaveSave标记 && ES3.KeyExists(旧键))
                    {
                        存档数据 = ES3.Load<家园存档数据>(旧键);
                        // 迁移完成后删除旧键，防止下次加载时再次命中
                        try { ES3.DeleteKey(旧键); } catch { }
                    }
                    else
                    {
                        存档数据 = new 家园存档数据();
                        初始化默认存档();
                    }
                }
                清除当前槽写入保护();

            }
            catch (Exception e)
            {
                Debug.LogError($"[家园] 加载存档槽{slot}失败(存档文件可能损坏): {e.Message}");
                // A failed load of a slot that had data blocks writes to that slot. A failure with
                // nothing behind it simply starts fresh.
                if (HaveSave标记 || 家园键存在)
                {
                    标记当前槽写入保护(
                        $"槽位{slot}家园存档加载失败，已阻止空数据覆盖原存档。异常: {e.Message}");
                }
                存档数据 = new 家园存档数据();
                初始化默认存档();
            }

            if (存档数据 != null)
            {
                if (存档数据.建筑列表 == null) 存档数据.建筑列表 = new List<建筑存档>();
                if (存档数据.种植槽列表 == null) 存档数据.种植槽列表 = new List<种植槽存档>();
                if (存档数据.捕鱼数据 == null) 存档数据.捕鱼数据 = new 捕鱼存档();
                if (存档数据.捕鱼数据.已解锁天赋 == null) 存档数据.捕鱼数据.已解锁天赋 = new List<string>();
                if (存档数据.捕鱼数据.天赋等级表 == null) 存档数据.捕鱼数据.天赋等级表 = new Dictionary<string, int>();
                if (存档数据.每日兑换次数 == null) 存档数据.每日兑换次数 = new Dictionary<string, int>();
                if (存档数据.背包数据 == null) 存档数据.背包数据 = new 家园背包存档();
                // 加载完成后也拉平页签数组，兼容旧档 / 新枚举扩容
                确保背包存档结构完整();

                // Folds legacy points and fishing coins into 家园币 and zeroes them. For example, 家园点
                // 100 and fishing 20 add 120. The zeroing makes this happen only once.
                long 迁移前家园点 = 存档数据.家园点;
                long 迁移前累计家园点 = 存档数据.累计家园点;
                long 迁移前捕鱼家园币 = 存档数据.捕鱼数据.家园币;
                if (迁移前家园点 != 0 || 迁移前累计家园点 != 0 || 迁移前捕鱼家园币 != 0)
                {
                    存档数据.家园币 += 迁移前家园点 + 迁移前捕鱼家园币;
                    存档数据.累计家园币 += 迁移前累计家园点 + 迁移前捕鱼家园币;
                    存档数据.家园点 = 0;
                    存档数据.累计家园点 = 0;
                    存档数据.捕鱼数据.家园币 = 0;
                }

                预判旧版补偿数据();
            }
        }

        private void 标记当前槽写入保护(string 原因)
        {
            _当前槽写入保护中 = true;
            _当前槽写入保护原因 = 原因 ?? "未知原因";
            Debug.LogError($"[家园] {_当前槽写入保护原因}");
        }

        private void 清除当前槽写入保护()
        {
            _当前槽写入保护中 = false;
            _当前槽写入保护原因 = "";
        }

        /// <summary>
        /// Counts the built buildings in the current main-save inventory and sums their levels,
        /// counting each level as at least 1. A save that has already claimed keeps zero.
        /// </summary>
        private void 预判旧版补偿数据()
        {
            if (存档数据 == null)
            {
                return;
            }

            if (存档数据.已领取旧版补偿)
            {
                存档数据.旧版补偿建筑数 = 0;
                存档数据.旧版补偿总建筑等级 = 0;
                return;
            }

            // 读取当前存档中的建筑项库存，预判旧版补偿（与领取逻辑保持一致）
            存档 存档对象 = 层级.Instance != null ? 层级.Instance.存档 : null;
            // Without a main save object the earlier counts stay as they were.
            if (存档对象 == null)
            {
                return;
            }

            存档类 当前存档 = null;
            switch (存档对象.序号)
            {
                case 0: 当前存档 = 存档对象.存档1; break;
                case 1: 当前存档 = 存档对象.存档2; break;
                case 2: 当前存档 = 存档对象.存档3; break;
            }

            List<建筑项存档类> 库存 = 当前存档 != null ? 当前存档.建筑项库存 : null;

            if (库存 == null || 库存.Count == 0)
            {
                存档数据.旧版补偿建筑数 = 0;
                存档数据.旧版补偿总建筑等级 = 0;
                return;
            }

            int 建筑数 = 0;
            int 总建筑等级 = 0;
            foreach (建筑项存档类 建筑 in 库存)
            {
                if (建筑 != null && 建筑.状态 == 建筑项.建筑状态.已修建)
                {
                    建筑数++;
                    总建筑等级 += Mathf.Max(1, 建筑.建筑等级);
                }
            }

            存档数据.旧版补偿建筑数 = 建筑数;
            存档数据.旧版补偿总建筑等级 = 总建筑等级;
        }

        /// <summary>
        /// Called only after 存档数据 has been replaced by a new object.
        /// </summary>
        private void 初始化默认存档()
        {
            存档数据.建筑列表 = new List<建筑存档>();
            存档数据.种植槽列表 = new List<种植槽存档>();
            存档数据.捕鱼数据 = new 捕鱼存档();
            存档数据.背包数据 = new 家园背包存档();
            确保背包存档结构完整();
            存档数据.养殖数据 = new 养殖区存档();
            // 全新存档直接按新档序写入，并标记已迁移，避免被迁移器误判为旧存档
            存档数据.种植等级已按收益重排 = true;
            存档数据.种植等级已将好吃树置于末档 = true;
        }

        private void 确保背包存档结构完整()
        {
            if (存档数据 == null)
            {
                return;
            }

            if (存档数据.背包数据 == null)
            {
                存档数据.背包数据 = new 家园背包存档();
            }

            // 始终用当前枚举长度拉平数组（处理旧档 / 新枚举 / 损坏数据）
            int 果实长度 = Enum.GetValues(typeof(果实类型)).Length;
            int 动物产物长度 = Enum.GetValues(typeof(动物产物类型)).Length;

            存档数据.背包数据.果实数量 = 调整数组长度(存档数据.背包数据.果实数量, 果实长度);
            存档数据.背包数据.动物产物数量 = 调整数组长度(存档数据.背包数据.动物产物数量, 动物产物长度);
        }

        /// <summary>
        /// Returns the same array when the length already fits, and otherwise copies the
        /// overlapping prefix. Length 10 to 16 keeps ten values plus six zeros; length 20 to 16
        /// drops the last four.
        /// </summary>
        private static int[] 调整数组长度(int[] 原数组, int 目标长度)
        {
            if (目标长度 < 0)
            {
                目标长度 = 0;
            }

            if (原数组 != null && 原数组.Length == 目标长度)
            {
                return 原数组;
            }

            int[] 新数组 = new int[目标长度];
            if (原数组 != null && 原数组.Length > 0 && 目标长度 > 0)
            {
                Array.Copy(原数组, 新数组, Mathf.Min(原数组.Length, 目标长度));
            }

            return 新数组;
        }

        /// <summary>
        /// Destroy waits until the end of the frame, so children are deactivated first. That takes
        /// them out of layout and view at once.
        /// </summary>
        private void 清空容器子物体(Transform 容器)
        {
            if (容器 == null)
            {
                return;
            }

            for (int i = 容器.childCount - 1; i >= 0; i--)
            {
                Transform child = 容器.GetChild(i);
                if (child == null)
                {
                    continue;
                }

                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds every slot object from 存档数据. A slot with a save entry of the same 槽位索引 loads
        /// it; every other slot initialises as new.
        /// </summary>
        private void 初始化槽位()
        {
            if (存档数据.建筑列表 == null)
            {
                存档数据.建筑列表 = new List<建筑存档>();
            }

            if (存档数据.种植槽列表 == null)
            {
                存档数据.种植槽列表 = new List<种植槽存档>();
            }

            // 清空旧的槽位列表，防止残留已销毁的引用
            _建筑槽列表.Clear();
            _种植槽列表.Clear();

            // 清空容器中旧的子物体，防止重新加载存档时重复生成
            清空容器子物体(建筑容器);
            清空容器子物体(种田容器);

            if (建筑容器 != null && 建筑槽预制体 != null)
            {
                for (int i = 0; i < 建筑槽数量; i++)
                {
                    GameObject 槽实例 = Instantiate(建筑槽预制体, 建筑容器);
                    建筑槽 槽 = 槽实例.GetComponent<建筑槽>();
                    if (槽 == null)
                    {
                        continue;
                    }

                    槽.槽位索引 = i;
                    // Entries are matched by index, not by list position, so sparse save lists
                    // work.
                    建筑存档 旧存档 = 存档数据.建筑列表.Find(x => x.槽位索引 == i);

                    if (旧存档 != null)
                    {
                        槽.从存档加载(旧存档);
                    }
                    else
                    {
                        槽.初始化();
                    }

                    _建筑槽列表.Add(槽);
                }
            }

            if (种田容器 != null)
            {
                GridLayoutGroup 种植网格 = 种田容器.GetComponent<GridLayoutGroup>();
                if (种植网格 != null)
                {
                    种植网格.cellSize = 种植槽格子大小;
                    种植网格.spacing = 种植槽间距;
                    种植网格.constraintCount = 种植槽列数;
                }
            }

            if (种田容器 != null && 种植槽预制体 != null)
            {
                for (int i = 0; i < 种植槽数量; i++)
                {
                    GameObject 槽实例 = Instantiate(种植槽预制体, 种田容器);
                    种植槽 槽 = 槽实例.GetComponent<种植槽>();
                    if (槽 == null)
                    {
                        continue;
                    }

                    槽.槽位索引 = i;
                    种植槽存档 旧存档 = 存档数据.种植槽列表.Find(x => x.槽位索引 == i);

                    if (旧存档 != null)
                    {
                        槽.从存档加载(旧存档);
                    }
                    else
                    {
                        槽.初始化();
                    }

                    _种植槽列表.Add(槽);
                }
            }

            // Unopened slots show the next reclaim price, so prices are refreshed once all slots
            // exist and their states are known.
            刷新建筑开垦价格显示();
            刷新种植开垦价格显示();
        }

        /// <summary>
        /// Clears building resident references that match no character ID and no object name in the
        /// player, revive or standby containers.
        /// </summary>
        private void 清理无效入驻角色()
        {
            if (_建筑槽列表 == null || _建筑槽列表.Count == 0)
            {
                return;
            }

            // 只有角色层完成读档后，才允许运行清理逻辑
            if (层级.Instance == null)
            {
                return;
            }

            if (!_角色层已完成读档)
            {
                Debug.LogWarning("[家园] 清理无效入驻角色：角色读档尚未完成，跳过清理以保护入驻数据");
                return;
            }

            HashSet<string> 当前角色ID集合 = new HashSet<string>();
            HashSet<string> 当前角色名称集合 = new HashSet<string>();

            Transform[] 角色容器 = new Transform[]
            {
                层级.Instance.玩家层,
                层级.Instance.复活区,
                层级.Instance.待战区
            };

            for (int c = 0; c < 角色容器.Length; c++)
            {
                Transform 容器 = 角色容器[c];
                if (容器 == null)
                {
                    continue;
                }

                for (int i = 0; i < 容器.childCount; i++)
                {
                    character 角色 = 容器.GetChild(i).GetComponent<character>();
                    if (角色 == null)
                    {
                        continue;
                    }

                    // Both IDs and object names are collected, because resident references may be
                    // either form.
                    if (角色.角色ID > 0)
                    {
                        当前角色ID集合.Add(角色.角色ID.ToString());
                    }

                    if (!string.IsNullOrEmpty(角色.name))
                    {
                        当前角色名称集合.Add(角色.name);
                    }
                }
            }

            // 只有在三个容器都为空时才跳过；部分容器为空是正常的
            if (当前角色ID集合.Count == 0 && 当前角色名称集合.Count == 0)
            {
                // 兜底安全保护：检查是否有实际入驻角色，如果有则不清理
                bool 有实际入驻 = false;
                foreach (建筑槽 槽 in _建筑槽列表)
                {
                    if (槽.入驻角色 != null)
                    {
                        for (int i = 0; i < 槽.入驻角色.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(槽.入驻角色[i]))
                            {
                                有实际入驻 = true;
                                break;
                            }
                        }
                        if (有实际入驻) break;
                    }
                }
                if (有实际入驻)
                {
                    Debug.LogWarning("[家园] 清理无效入驻角色：角色容器为空（兜底保护），跳过清理");
                    return;
                }
            }

            bool 已修改 = false;

            foreach (建筑槽 槽 in _建筑槽列表)
            {
                if (槽.入驻角色 == null)
                {
                    continue;
                }

                for (int i = 0; i < 槽.入驻角色.Length; i++)
                {
                    string 引用 = 槽.入驻角色[i];
                    if (string.IsNullOrEmpty(引用))
                    {
                        continue;
                    }

                    if (当前角色ID集合.Contains(引用) || 当前角色名称集合.Contains(引用))
                    {
                        continue;
                    }

                    // Stale references are cleared in place, and one save request covers all of
                    // them.
                    槽.入驻角色[i] = null;
                    已修改 = true;
                }
            }

            if (已修改)
            {
                保存存档();
            }
        }

        private void 检查旧版补偿()
        {
            if (旧版补偿面板 == null)
            {
                return;
            }

            // The panel shows only while compensation is unclaimed and both counts are positive.
            // SetActive is skipped when the panel is already in that state.
            bool 显示面板 = !存档数据.已领取旧版补偿 && 存档数据.旧版补偿建筑数 > 0 && 存档数据.旧版补偿总建筑等级 > 0;
            if (旧版补偿面板.activeSelf != 显示面板)
            {
                旧版补偿面板.SetActive(显示面板);
            }
        }

        /// <summary>
        /// Offline is marked as handled before any early return, so timestamps can be written from
        /// this point on, even for a new save.
        /// </summary>
        private void 计算离线收益()
        {
            _离线收益已计算 = true;

            if (存档数据 == null || 存档数据.上次离线时间戳 <= 0)
            {
                return;
            }

            double 当前时间 = 家园工具.当前时间戳();
            double 离线时长 = 当前时间 - 存档数据.上次离线时间戳;

            // Gaps of 300 or less are ignored, and longer gaps are capped at 最大离线时长.
            if (离线时长 <= 300)
            {
                return;
            }

            if (离线时长 > 最大离线时长)
            {
                离线时长 = 最大离线时长;
            }

            离线收益汇总数据 汇总 = new 离线收益汇总数据
            {
                离线时长秒 = (long)离线时长,
                离线效率 = 离线效率,
                植物生长进度秒 = 0,
                动物产出金币 = 0,
                消耗饲料数量 = 0
            };

            // 水资源为全局共享，不按槽位计算离线生长
            汇总.植物生长进度秒 = 0;

            if (_养殖管理器 != null)
            {
                _养殖管理器.计算养殖离线收益(离线时长, 离线效率, 汇总);
            }

            // The summary appears after half a second, and only if something was earned and the
            // object is active, because a coroutine cannot start on an inactive object.
            if (汇总.植物生长进度秒 > 0 || 汇总.动物产出金币 > 0 || 汇总.消耗饲料数量 > 0)
            {
                // 仅在对象激活时延迟显示离线收益
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(延迟显示离线收益(汇总));
                }
            }
        }

        private System.Collections.IEnumerator 延迟显示离线收益(离线收益汇总数据 汇总数据)
        {
            yield return new WaitForSeconds(0.5f);
            离线收益汇总UI.显示(汇总数据);
        }

        private void 检查新手引导()
        {
            if (存档数据.已完成新手引导)
            {
                return;
            }
        }

        /// <summary>
        /// Single-slot harvest. The fruit count and rewards are rolled from 家园工具 before the slot is
        /// marked harvested. Fruit, coins, proficiency and emotion are then credited, and the
        /// unlock check, sound and events follow.
        /// </summary>
        public void 收获植物(种植槽 slot)
        {
            if (slot == null)
            {
                return;
            }

            if (slot.当前状态 != 种植槽状态枚举.成熟)
            {
                return;
            }

            植物配置 cfg = 获取植物配置(slot.植物等级);
            if (cfg == null)
            {
                return;
            }

            int 随机件数 = 家园工具.随机植物收获数量(cfg);
            int 家园币收益 = 家园工具.获取植物家园币收益(cfg);
            int 情绪收益 = 家园工具.获取植物情绪收益(cfg);
            slot.收获完成(true, false);

            发放作物果实(cfg, 随机件数);

            if (家园币收益 > 0)
            {
                存档数据.家园币 += 家园币收益;
                存档数据.累计家园币 += 家园币收益;
            }

            存档数据.熟练度 += cfg.熟练度奖励;
            检查熟练度解锁();

            if (情绪收益 > 0)
            {
                if (GamePlay.Instance?.资源 != null)
                {
                    GamePlay.Instance.资源.情绪价值 += 情绪收益;
                }
            }

            // 播放收获音效
            if (可播放家园音效())
            {
                声音.Instance?.播放SE(声音.Instance?.收获音效);
            }

            // Achievements and listeners count at least one piece even when the roll gave zero.
            Steam成就管理器.记录作物收获(Mathf.Max(1, 随机件数));
            安全触发作物收获(随机件数);
            On家园币累计?.Invoke(存档数据.累计家园币);
        }

        private void 更新建筑产出()
        {
        }

        public List<建筑槽> 获取所有建筑槽()
        {
            return _建筑槽列表;
        }

        /// <summary>
        /// Scans built buff buildings that list this character as a resident and applies each such
        /// building's bonus once. Percentage stats multiply by 1 + 浮点值 and round, so a 0.05 buff on
        /// 200 attack gives 210. Speed and crit values add 浮点值 directly.
        /// </summary>
        public void 应用角色建筑加成(character 角色)
        {
            if (角色 == null)
            {
                return;
            }

            foreach (建筑槽 槽 in _建筑槽列表)
            {
                if (槽.当前状态 != 建筑状态枚举.已修建)
                {
                    continue;
                }

                建筑配置 cfg = 槽.获取配置();
                if (cfg == null || cfg.类型 != 建筑类型枚举.增益)
                {
                    continue;
                }

                if (槽.入驻角色 == null)
                {
                    continue;
                }

                bool 已入驻 = false;
                string 角色ID字符串 = 角色.角色ID.ToString();

                // 扫描入驻引用，并把旧格式的角色名称引用转化为角色ID（向后兼容）
                for (int i = 0; i < 槽.入驻角色.Length; i++)
                {
                    string 引用 = 槽.入驻角色[i];
                    if (string.IsNullOrEmpty(引用))
                    {
                        continue;
                    }

                    if (引用 == 角色ID字符串)
                    {
                        已入驻 = true;
                        break;
                    }

                    // 兼容旧格式：如果存档中存储的是角色名称，自动转化为角色ID
                    if (引用 == 角色.name)
                    {
                        // The converted ID is written only into the live slot. It reaches the save
                        // when the slots are next synced.
                        槽.入驻角色[i] = 角色ID字符串;
                        已入驻 = true;
                        break;
                    }
                }

                if (!已入驻)
                {
                    continue;
                }

                int 整数值 = 槽.获取整数值();
                float 浮点值 = 槽.获取浮点值();
                double 系数 = 1d + 浮点值;

                switch (cfg.增益属性)
                {
                    case 增益属性枚举.物理攻击:
                        角色.true_最大物理伤害 = character.安全四舍五入到Int(角色.true_最大物理伤害 * 系数);
                        角色.true_最小物理伤害 = character.安全四舍五入到Int(角色.true_最小物理伤害 * 系数);
                        break;
                    case 增益属性枚举.魔法攻击:
                        角色.true_最大魔法伤害 = character.安全四舍五入到Int(角色.true_最大魔法伤害 * 系数);
                        角色.true_最小魔法伤害 = character.安全四舍五入到Int(角色.true_最小魔法伤害 * 系数);
                        break;
                    case 增益属性枚举.防御:
                        角色.true_防御 = character.安全四舍五入到Int(角色.true_防御 * 系数);
                        break;
                    case 增益属性枚举.移动速度:
                        角色.true_移动速度 = 角色.true_移动速度 + 浮点值;
                        break;
                    case 增益属性枚举.暴击概率:
                        角色.true_暴击概率 = 角色.true_暴击概率 + 浮点值;
                        break;
                    case 增益属性枚举.暴击伤害:
                        角色.true_暴击伤害 = 角色.true_暴击伤害 + 浮点值;
                        break;
                    case 增益属性枚举.魔法回复:
                        角色.true_MP回复 = character.安全四舍五入到Int(角色.true_MP回复 * 系数);
                        break;
                    case 增益属性枚举.生命回复:
                        角色.true_HP回复 = character.安全四舍五入到Int(角色.true_HP回复 * 系数);
                        break;
                    case 增益属性枚举.火焰掌握:
                        角色.true_火焰掌握 = character.安全四舍五入到Int(角色.true_火焰掌握 * 系数);
                        break;
                    case 增益属性枚举.冰霜掌握:
                        角色.true_冰霜掌握 = character.安全四舍五入到Int(角色.true_冰霜掌握 * 系数);
                        break;
                    case 增益属性枚举.黑暗掌握:
                        角色.true_黑暗掌握 = character.安全四舍五入到Int(角色.true_黑暗掌握 * 系数);
                        break;
                    case 增益属性枚举.神圣掌握:
                        角色.true_神圣掌握 = character.安全四舍五入到Int(角色.true_神圣掌握 * 系数);
                        break;
                    case 增益属性枚举.宠物掌握:
                        角色.true_宠物掌握 = character.安全四舍五入到Int(角色.true_宠物掌握 * 系数);
                        break;
                }
            }
        }

        /// <summary>
        /// Exact ID match; returns null when no config has that ID.
        /// </summary>
        public 建筑配置 获取建筑配置(string id)
        {
            return 建筑配置列表.Find(x => x.ID == id);
        }

        /// <summary>
        /// The base price for plot k of n is 起始 × (末/起始)^((k/(n-1))^指数), which gives 2000 at k=0
        /// and 2000000 at k=n-1 with the building defaults. Every later plot must also beat the
        /// previous plot's price by the largest of +1, the percentage step and the growing absolute
        /// step.
        /// </summary>
        private int 计算夸张开垦价格(int 已开垦数量, int 总槽位数, int 起始价格, int 末格价格, float 曲线指数, float 每次最小涨幅比例, int 每次最小涨幅绝对值)
        {
            double 计算指定索引价格(int 索引)
            {
                float 比例 = Mathf.Pow(Mathf.Clamp(索引, 0, 总槽位数 - 1) / (float)(总槽位数 - 1), Mathf.Max(1f, 曲线指数));
                double 起始 = Mathf.Max(末格价格, 起始价格);
                double 基础价格 = 起始价格 * Math.Pow(起始 / Mathf.Max(1, 起始价格), 比例);
                return 基础价格;
            }

            // A single plot is priced at the larger of the two endpoint prices.
            if (总槽位数 <= 1)
            {
                return Mathf.Max(末格价格, 起始价格);
            }

            int 安全已开垦 = Mathf.Clamp(已开垦数量, 0, 总槽位数 - 1);
            double 当前基础价格 = 计算指定索引价格(安全已开垦);

            // With the building defaults and k=1: the base is about 2000.05, the previous price is
            // 2000, the percentage floor is 2020, and the absolute step is 2000 × (1 + 1.5/32 +
            // 4/1024) ≈ 2101.6. The price is therefore ceil(4101.6) = 4102.
            if (安全已开垦 > 0)
            {
                // Recurses once per earlier plot, so the work grows linearly with the opened
                // count. The opened count is clamped to n-1, so the price stops rising once every
                // plot is open.
                double 上一档价格 = 计算夸张开垦价格(安全已开垦 - 1, 总槽位数, 起始价格, 末格价格, 曲线指数, 每次最小涨幅比例, 每次最小涨幅绝对值);
                double 上限涨幅比 = (double)(1.0 + Math.Max(0.0, 每次最小涨幅比例));
                double 下限增量价格 = 上一档价格 * 上限涨幅比;
                double 进度 = (double)安全已开垦 / Math.Max(1, 总槽位数 - 1);
                // 越往后涨幅越夸张：使用平方增量，最后一格显著高于线性累加
                double 尾段增量 = Math.Max(0, 每次最小涨幅绝对值) * (1.0 + 1.5 * 进度 + 4.0 * 进度 * 进度);
                double 最小增量价格 = 上一档价格 + 尾段增量;
                当前基础价格 = Math.Max(当前基础价格, Math.Max(最小增量价格, Math.Max(上一档价格 + 1.0, 下限增量价格)));
            }

            // Capped below int.MaxValue before rounding up.
            当前基础价格 = Math.Min(当前基础价格, int.MaxValue - 1);
            return (int)Math.Ceiling(当前基础价格);
        }

        // 计算下一个建筑槽的开垦价格（随已开垦数量递增）
        public int 获取开垦价格()
        {
            int 未开垦数 = 0;
            foreach (建筑槽 槽 in _建筑槽列表)
            {
                if (槽.当前状态 == 建筑状态枚举.未开垦)
                {
                    未开垦数++;
                }
            }

            // The opened count comes from the unopened slots, so every state other than 未开垦 counts
            // as opened.
            int 已开垦数量 = Mathf.Max(0, 建筑槽数量 - 未开垦数);
            return 计算夸张开垦价格(已开垦数量, Mathf.Max(1, 建筑槽数量), 建筑开垦起始价格, 建筑开垦末格价格, 建筑开垦曲线指数, 建筑开垦每次最小涨幅比例, 建筑开垦每次最小涨幅绝对值);
        }

        private void 刷新建筑开垦价格显示()
        {
            foreach (建筑槽 槽 in _建筑槽列表)
            {
                if (槽 == null || 槽.当前状态 != 建筑状态枚举.未开垦)
                {
                    continue;
                }

                槽.刷新显示();
            }
        }

        /// <summary>
        /// Charges gold at the current price, opens the slot into 未修建, and refreshes the prices
        /// shown on the remaining unopened slots.
        /// </summary>
        public void 尝试开垦建筑(建筑槽 slot)
        {
            if (slot == null)
            {
                return;
            }

            int 价格 = 获取开垦价格();
            if (!家园工具.消耗金币(价格))
            {
                家园提示.显示(家园本地化.取("家园新版_金币不足", "金币不足"), 提示类型.失败);
                return;
            }

            slot.当前状态 = 建筑状态枚举.未修建;
            slot.刷新显示();
            刷新建筑开垦价格显示();
            家园提示.显示(家园本地化.格式("家园新版_建筑开垦成功", "建筑地块已开垦，消耗{0}金币", 家园工具.格式化数字(价格)), 提示类型.成功);
            保存存档();
        }

        public void 打开建筑选择(建筑槽 slot)
        {
            if (建筑选择面板 == null)
            {
                return;
            }

            建筑选择面板.SetActive(true);
            建筑选择UI UI = 建筑选择面板.GetComponent<建筑选择UI>();
            if (UI != null)
            {
                UI.设置目标槽位(slot);
            }
        }

        /// <summary>
        /// Prefers a 建筑信息 on or under the management panel, then any in the scene including
        /// inactive ones. Only when none exists does it fall back to 建筑管理UI.
        /// </summary>
        public void 打开建筑管理(建筑槽 slot)
        {
            if (slot == null)
            {
                return;
            }

            if (建筑管理面板 != null)
            {
                建筑管理面板.SetActive(true);
            }

            // 优先使用建筑管理面板上的 建筑信息 组件
            建筑信息 信息 = null;
            if (建筑管理面板 != null)
            {
                信息 = 建筑管理面板.GetComponent<建筑信息>();
                if (信息 == null) 信息 = 建筑管理面板.GetComponentInChildren<建筑信息>(true);
            }
            if (信息 == null)
            {
                信息 = UnityEngine.Object.FindFirstObjectByType<建筑信息>(FindObjectsInactive.Include);
            }

            if (信息 != null)
            {
                信息.gameObject.SetActive(true);
                信息.刷新建筑信息_新版(slot);
                return;
            }

            // 兜底：建筑信息缺失时退回旧 建筑管理UI
            if (建筑管理面板 != null)
            {
                建筑管理UI UI = 建筑管理面板.GetComponent<建筑管理UI>();
                if (UI != null) UI.设置目标建筑(slot);
            }
        }

        /// <summary>
        /// Gold is taken first and given back if wood is short, so a failed build costs nothing.
        /// </summary>
        public void 修建建筑(建筑槽 slot, 建筑配置 cfg)
        {
            if (slot == null || cfg == null)
            {
                return;
            }

            if (!家园工具.消耗金币(cfg.修建金币))
            {
                家园提示.显示(家园本地化.取("家园新版_金币不足", "金币不足"), 提示类型.失败);
                return;
            }

            if (!家园工具.消耗木材(cfg.修建木材类型, cfg.修建木材数量))
            {
                家园工具.增加金币(cfg.修建金币);
                家园提示.显示(家园本地化.取("家园新版_木材不足", "木材不足"), 提示类型.失败);
                return;
            }

            slot.修建(cfg.ID, cfg);

            // The save entry is found or created by slot index, and its state is set directly
            // here.
            建筑存档 存档项 = 存档数据.建筑列表.Find(x => x.槽位索引 == slot.槽位索引);
            if (存档项 == null)
            {
                存档项 = new 建筑存档
                {
                    槽位索引 = slot.槽位索引
                };
                存档数据.建筑列表.Add(存档项);
            }

            存档项.建筑ID = cfg.ID;
            存档项.等级 = 1;
            存档项.状态 = 建筑状态枚举.已修建;
            存档项.上次产出时间戳 = 家园工具.当前时间戳();

            // The emotion cap is recomputed after every build, upgrade and demolition.
            应用建筑增益到资源();
            保存存档();

            On建筑修建?.Invoke(cfg.名称);
        }

        public void 升级建筑(建筑槽 slot)
        {
            if (slot == null)
            {
                return;
            }

            建筑配置 cfg = slot.获取配置();
            if (cfg == null)
            {
                return;
            }

            if (!家园工具.消耗金币(cfg.升级金币))
            {
                家园提示.显示(家园本地化.取("家园新版_金币不足", "金币不足"), 提示类型.失败);
                return;
            }

            if (!家园工具.消耗木材(cfg.修建木材类型, cfg.升级木材数量))
            {
                家园工具.增加金币(cfg.升级金币);
                家园提示.显示(家园本地化.取("家园新版_木材不足", "木材不足"), 提示类型.失败);
                return;
            }

            slot.升级();

            建筑存档 存档项 = 存档数据.建筑列表.Find(x => x.槽位索引 == slot.槽位索引);
            if (存档项 != null)
            {
                存档项.等级 = slot.等级;
            }

            应用建筑增益到资源();
            保存存档();

            On建筑升级?.Invoke(家园本地化.建筑名称(cfg));
        }

        public void 拆除建筑(建筑槽 slot)
        {
            if (slot == null)
            {
                return;
            }

            // 记录拆除前的建筑配置以计算返还金额
            建筑配置 Cfg = slot.获取配置();
            if (Cfg != null && Cfg.修建金币 > 0)
            {
                // Refunds half of the build cost, rounded down by integer division (5001 becomes
                // 2500). It is credited back as gold through 家园工具.增加金币.
                int 返还金额 = Cfg.修建金币 / 2;
                家园工具.增加金币(返还金额);
                家园提示.显示(家园本地化.格式("家园新版_返还金币提示", "{0}: {1}{2}",
                    家园本地化.取("词_返还", "返还"),
                    家园工具.格式化数字(返还金额), 家园本地化.取("通用_金币", "金币")), 提示类型.信息);
            }

            slot.拆除();

            建筑存档 存档项 = 存档数据.建筑列表.Find(x => x.槽位索引 == slot.槽位索引);
            if (存档项 != null)
            {
                存档项.建筑ID = null;
                存档项.状态 = 建筑状态枚举.未修建;
            }

            应用建筑增益到资源();
            保存存档();
        }

        /// <summary>
        /// The emotion cap is (200 + integer bonuses) × (1 + percentage bonuses), summed over built
        /// 情绪价值上限 buildings; +50 and 10% give 275. The pet count is reset to its character-based
        /// base.
        /// </summary>
        public void 应用建筑增益到资源()
        {
            if (GamePlay.Instance == null || GamePlay.Instance.资源 == null) return;
            // 宠物数量与 GamePlay 初始化同算法；情绪价值上限：基础 200 + 情绪上限建筑的增益
            int 情绪上限加成 = 0;
            float 情绪上限倍率 = 0f;
            foreach (建筑槽 槽 in _建筑槽列表)
            {
                if (槽 == null || 槽.当前状态 != 建筑状态枚举.已修建) continue;
                建筑配置 cfg = 槽.获取配置();
                if (cfg == null || cfg.增益属性 != 增益属性枚举.情绪价值上限) continue;
                情绪上限加成 += Mathf.Max(0, 槽.获取增益整数());
                情绪上限倍率 += Mathf.Max(0f, 槽.获取增益浮点());
            }
            GamePlay.Instance.资源.情绪价值上限 = character.安全四舍五入到Int((200 + 情绪上限加成) * (1d + 情绪上限倍率));
            GamePlay.Instance.资源.宠物数量 = TalentEffectHelper.计算出战角色宠物基础上限();
        }

        /// <summary>
        /// False when there is no resource object as well as when water is zero.
        /// </summary>
        public bool 有足够水资源()
        {
            if (GamePlay.Instance?.资源 == null)
            {
                return false;
            }
            return GamePlay.Instance.资源.水 > 0;
        }

        /// <summary>
        /// Charges shared water for growing plants, advances every growing slot, then counts ripe
        /// slots for the pulse display.
        /// </summary>
        private void 更新植物生长()
        {
            double 当前时间 = 家园工具.当前时间戳();
            float 生长效率 = 1f;
            int 成熟数 = 0;

            // 水资源全局共享：每个生长中的植物每隔 每滴水消耗间隔秒 消耗 1 滴水
            int 生长中槽位数 = 0;
            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽.当前状态 == 种植槽状态枚举.生长中)
                {
                    生长中槽位数++;
                }
            }

            bool 浇水充足 = 有足够水资源();
            if (浇水充足 && 生长中槽位数 > 0 && GamePlay.Instance?.资源 != null)
            {
                // 本方法每秒调用一次
                _水消耗计时 += 1f;
                // One call can pay several intervals if the timer got ahead. When the stock is
                // below one drop per growing plant, the timer is left at a full interval so the
                // charge is retried next second, and this tick runs without the water bonus.
                while (_水消耗计时 >= 每滴水消耗间隔秒)
                {
                    if (GamePlay.Instance.资源.水 < 生长中槽位数)
                    {
                        _水消耗计时 = 每滴水消耗间隔秒;
                        浇水充足 = false;
                        break;
                    }

                    int 消耗 = 生长中槽位数;
                    GamePlay.Instance.资源.水 = Mathf.Max(0, GamePlay.Instance.资源.水 - 消耗);
                    _水消耗计时 -= 每滴水消耗间隔秒;
                }
            }

            // 再次检查确保水资源充足
            浇水充足 = 浇水充足 && 有足够水资源();

            // Watered plants grow at rate 1.05, and unwatered plants still grow at 1.0.
            if (浇水充足)
            {
                生长效率 += 0.05f;
            }

            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽.当前状态 == 种植槽状态枚举.生长中)
                {
                    槽.更新生长(当前时间, 生长效率, true);
                }

                if (槽.当前状态 == 种植槽状态枚举.成熟)
                {
                    成熟数++;
                }
            }

            刷新成熟数UI(成熟数);
        }

        private void 刷新成熟数UI(int 成熟数)
        {
            if (!_成熟UI样式已初始化)
            {
                if (成熟数文本 != null)
                {
                    _成熟数默认颜色 = 成熟数文本.color;
                }

                if (成熟数图标 != null)
                {
                    _成熟图标默认颜色 = 成熟数图标.color;
                }

                _成熟UI样式已初始化 = true;
            }

            if (成熟数文本 != null)
            {
                成熟数文本.text = 成熟数.ToString();
            }

            // 成熟数为0表示没有成熟的植物，显示默认样式
            // 成熟数>0表示有可收获的植物，显示闪烁样式
            if (成熟数 <= 0)
            {
                if (成熟数文本 != null)
                {
                    成熟数文本.color = _成熟数默认颜色;
                    成熟数文本.transform.localScale = Vector3.one;
                }

                if (成熟数图标 != null)
                {
                    成熟数图标.color = _成熟图标默认颜色;
                    成熟数图标.transform.localScale = Vector3.one;
                }
                return;
            }

            // 有成熟植物时显示闪烁效果
            float 呼吸值 = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6.5f);
            float 缩放值 = Mathf.Lerp(1f, 1.1f, 呼吸值);

            if (成熟数文本 != null)
            {
                成熟数文本.color = Color.Lerp(new Color(1f, 0.94f, 0.76f, 1f), new Color(1f, 0.79f, 0.32f, 1f), 呼吸值);
                成熟数文本.transform.localScale = Vector3.one * 缩放值;
            }

            if (成熟数图标 != null)
            {
                成熟数图标.color = Color.Lerp(_成熟图标默认颜色, new Color(1f, 0.9f, 0.45f, 1f), 呼吸值);
                成熟数图标.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.12f, 呼吸值);
            }
        }

        

        /// <summary>
        /// Matches on 等级, which after normalisation is tier+1. An empty list triggers one reload
        /// from the asset before the search.
        /// </summary>
        public 植物配置 获取植物配置(int 等级)
        {
            if (植物配置列表 == null || 植物配置列表.Count == 0)
            {
                Debug.LogWarning("[家园] 植物配置列表为空，尝试重新加载配置...");
                加载植物配置资产();
                if (植物配置列表 == null || 植物配置列表.Count == 0)
                {
                    Debug.LogError("[家园] 重新加载配置失败！植物配置列表仍然为空。这可能导致种植槽无法正常工作。请检查 Resources/家园配置.asset 是否存在且包含有效的植物配置。");
                }
            }

            植物配置 cfg = 植物配置列表.Find(x => x.等级 == 等级);
            if (cfg == null && 等级 > 0)
            {
                Debug.LogWarning($"[家园] 未找到等级 {等级} 的植物配置。可用的配置等级：{(植物配置列表 != null ? string.Join(", ", 植物配置列表.ConvertAll(x => x?.等级.ToString() ?? "null")) : "无")}");
            }
            return cfg;
        }

        /// <summary>
        /// Same curve as for buildings, using the planting inputs and the planting slot states.
        /// </summary>
        public int 获取种植开垦价格()
        {
            int 未开垦数 = 0;
            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽.当前状态 == 种植槽状态枚举.未开垦)
                {
                    未开垦数++;
                }
            }

            int 已开垦数量 = Mathf.Max(0, 种植槽数量 - 未开垦数);
            return 计算夸张开垦价格(已开垦数量, Mathf.Max(1, 种植槽数量), 种植开垦起始价格, 种植开垦末格价格, 种植开垦曲线指数, 种植开垦每次最小涨幅比例, 种植开垦每次最小涨幅绝对值);
        }

        private void 刷新种植开垦价格显示()
        {
            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽 == null || 槽.当前状态 != 种植槽状态枚举.未开垦)
                {
                    continue;
                }

                槽.刷新显示();
            }
        }

        public int 获取空闲种植槽数()
        {
            int 数量 = 0;
            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽.当前状态 == 种植槽状态枚举.空闲)
                {
                    数量++;
                }
            }

            return 数量;
        }

        /// <summary>
        /// Unlike building plots, planting plots are paid for in diamonds.
        /// </summary>
        public void 尝试开垦种植槽(种植槽 slot)
        {
            if (slot == null)
            {
                return;
            }

            int 价格 = 获取种植开垦价格();
            if (!家园工具.消耗钻石(价格))
            {
                家园提示.显示(家园本地化.取("家园新版_钻石不足", "钻石不足"), 提示类型.失败);
                return;
            }

            slot.当前状态 = 种植槽状态枚举.空闲;
            slot.刷新显示();

            刷新种植开垦价格显示();
            家园提示.显示(家园本地化.格式("家园新版_种植开垦成功", "种植地块已开垦，消耗{0}钻石", 家园工具.格式化数字(价格)), 提示类型.成功);
            保存存档();
        }

        /// <summary>
        /// The unlock check runs before the panel is touched, so a locked player sees only the
        /// hint.
        /// </summary>
        public void 打开植物选择(种植槽 slot)
        {
            if (!种植系统已解锁())
            {
                家园提示.显示(获取种植未解锁提示文本(), 提示类型.信息);
                return;
            }

            if (植物选择面板 == null)
            {
                return;
            }

            植物选择面板.SetActive(true);
            植物选择UI UI = 植物选择面板.GetComponent<植物选择UI>();
            if (UI != null)
            {
                UI.设置目标槽位(slot);
            }
        }

        /// <summary>
        /// Charges the plant's gold cost first; on success it plants and requests a save. Returns
        /// false for a null slot, an unknown level or too little gold.
        /// </summary>
        public bool 尝试种植到槽位(种植槽 slot, int 等级)
        {
            if (slot == null)
            {
                return false;
            }

            植物配置 cfg = 获取植物配置(等级);
            if (cfg == null)
            {
                return false;
            }

            if (!家园工具.消耗金币(cfg.种植费用金币))
            {
                家园提示.显示(家园本地化.取("家园新版_金币不足", "金币不足"), 提示类型.失败);
                return false;
            }

            slot.种植(等级, cfg);

            保存存档();
            return true;
        }

        public void 种植(种植槽 slot, int 等级)
        {
            尝试种植到槽位(slot, 等级);
        }

        /// <summary>
        /// Plants idle slots in list order until the gold runs out, then stops. With 5 idle slots
        /// and gold for 3, it reports 已种植3格，剩余2格.
        /// </summary>
        public int 尝试种植全部空格(int 等级)
        {
            植物配置 cfg = 获取植物配置(等级);
            if (cfg == null)
            {
                return 0;
            }

            int 空闲数 = 获取空闲种植槽数();
            if (空闲数 <= 0)
            {
                家园提示.显示(家园本地化.取("家园新版_无空闲种植槽", "暂无空闲种植槽"), 提示类型.信息);
                return 0;
            }

            int 成功数 = 0;

            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽.当前状态 != 种植槽状态枚举.空闲)
                {
                    continue;
                }

                if (!家园工具.消耗金币(cfg.种植费用金币))
                {
                    break;
                }

                槽.种植(等级, cfg);
                成功数++;
            }

            if (成功数 > 0)
            {
                保存存档();
            }

            if (成功数 <= 0)
            {
                家园提示.显示(家园本地化.格式("家园新版_批量种植失败", "金币不足，无法种植（每格需{0}金币）", 家园工具.格式化数字(cfg.种植费用金币)), 提示类型.失败);
                return 0;
            }

            if (成功数 < 空闲数)
            {
                int 失败数 = 空闲数 - 成功数;
                家园提示.显示(家园本地化.格式("家园新版_批量种植部分成功", "已种植{0}格，剩余{1}格金币不足", 成功数, 失败数), 提示类型.信息);
            }
            else
            {
                家园提示.显示(家园本地化.格式("家园新版_批量种植成功", "已种植{0}格", 成功数), 提示类型.成功);
            }

            return 成功数;
        }

        public void 种植全部空格(int 等级)
        {
            尝试种植全部空格(等级);
        }

        /// <summary>
        /// Batch form of 收获植物. Each slot is harvested with the other flag pair, while the bag
        /// refresh, unlock check and sound run once at the end.
        /// </summary>
        public int 尝试一键收获()
        {
            int 成功数 = 0;
            int 总收获 = 0;
            bool 需要刷新背包UI = false;

            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽 == null || 槽.当前状态 != 种植槽状态枚举.成熟)
                {
                    continue;
                }

                植物配置 cfg = 获取植物配置(槽.植物等级);
                if (cfg == null)
                {
                    continue;
                }

                int 随机件数 = 家园工具.随机植物收获数量(cfg);
                int 家园币收益 = 家园工具.获取植物家园币收益(cfg);
                int 情绪收益 = 家园工具.获取植物情绪收益(cfg);
                槽.收获完成(false, true);

                发放作物果实(cfg, 随机件数, 刷新背包UI: false);

                if (家园币收益 > 0)
                {
                    存档数据.家园币 += 家园币收益;
                    存档数据.累计家园币 += 家园币收益;
                }

                存档数据.熟练度 += cfg.熟练度奖励;

                if (情绪收益 > 0)
                {
                    if (GamePlay.Instance?.资源 != null)
                    {
                        GamePlay.Instance.资源.情绪价值 += 情绪收益;
                    }
                }

                // Each slot adds at least one piece to the achievement total.
                总收获 += Mathf.Max(1, 随机件数);
                需要刷新背包UI = true;
                成功数++;
            }

            if (成功数 <= 0)
            {
                家园提示.显示(家园本地化.取("家园新版_暂无可收获作物", "当前没有可收获的作物"), 提示类型.信息);
                return 0;
            }

            if (需要刷新背包UI)
            {
                家园背包管理器.Instance?.刷新UI();
            }

            检查熟练度解锁();

            // 播放一次收获音效
            if (可播放家园音效())
            {
                声音.Instance?.播放SE(声音.Instance?.收获音效);
            }

            Steam成就管理器.记录作物收获(总收获);
            安全触发作物收获(总收获);
            On家园币累计?.Invoke(存档数据.累计家园币);

            return 成功数;
        }

        public void 一键收获()
        {
            尝试一键收获();
        }

        public bool 有可铲除的植物()
        {
            if (_种植槽列表 == null || _种植槽列表.Count == 0)
            {
                return false;
            }

            foreach (种植槽 Slot in _种植槽列表)
            {
                if (Slot == null)
                {
                    continue;
                }

                if (Slot.当前状态 == 种植槽状态枚举.生长中 || Slot.当前状态 == 种植槽状态枚举.成熟)
                {
                    return true;
                }
            }

            return false;
        }

        public void 一键铲除()
        {
            if (!有可铲除的植物())
            {
                家园提示.显示(家园本地化.取("家园新版_暂无可铲除作物", "当前没有可铲除的作物"), 提示类型.信息);
                return;
            }

            // 显示确认弹窗
            if (一键铲除确认弹窗 != null)
            {
                一键铲除确认弹窗.SetActive(true);
            }
            else
            {
                // 弹窗未绑定时提示
                家园提示.显示(家园本地化.取("家园新版_一键铲除确认未绑定", "请先在场景中绑定一键铲除确认弹窗"), 提示类型.失败);
                Debug.LogWarning("[家园] 一键铲除确认弹窗未绑定，请在场景中手动拖拽绑定。");
            }
        }

        /// <summary>
        /// Clears growing and ripe slots, and also idle slots that still carry a plant level,
        /// counting those as repairs. Cleared slots return to 空闲 with level, stage and timestamps
        /// reset.
        /// </summary>
        public void 一键铲除_确认()
        {
            if (_种植槽列表 == null || _种植槽列表.Count == 0)
            {
                return;
            }

            int 成功数 = 0;
            int 修复数 = 0;
            foreach (种植槽 Slot in _种植槽列表)
            {
                if (Slot == null)
                {
                    continue;
                }

                bool 需要铲除 = false;

                // 正常情况：生长中或成熟状态
                if (Slot.当前状态 == 种植槽状态枚举.生长中 || Slot.当前状态 == 种植槽状态枚举.成熟)
                {
                    需要铲除 = true;
                }
                // 兜底：异常情况 - 空闲状态但有植物等级，或者生长中/成熟但没有植物等级
                else if ((Slot.当前状态 == 种植槽状态枚举.空闲 && Slot.植物等级 > 0)
                    || ((Slot.当前状态 == 种植槽状态枚举.生长中 || Slot.当前状态 == 种植槽状态枚举.成熟)
                    && Slot.植物等级 <= 0))
                {
                    需要铲除 = true;
                    修复数++;
                    Debug.LogWarning($"[家园] 一键铲除修复异常槽位：槽位索引={Slot.槽位索引}，状态={Slot.当前状态}，植物等级={Slot.植物等级}");
                }

                if (!需要铲除)
                {
                    continue;
                }

                Slot.当前状态 = 种植槽状态枚举.空闲;
                Slot.植物等级 = 0;
                Slot.当前阶段 = 0;
                Slot.种植时间戳 = 0;
                Slot.阶段开始时间戳 = 0;
                Slot.刷新显示();
                成功数++;
            }

            if (成功数 > 0)
            {
                string 提示文本 = 家园本地化.取("家园新版_一键铲除成功", "已成功铲除所有植物！");
                if (修复数 > 0)
                {
                    提示文本 += "\n" + 家园本地化.格式("家园新版_一键铲除异常修复补充", "(修复了{0}个异常槽位)", 修复数);
                }
                家园提示.显示(提示文本, 提示类型.成功);
                保存存档();
                Debug.Log($"[家园] 一键铲除完成，共铲除{成功数}个槽位，修复{修复数}个异常槽位");
            }
            else
            {
                家园提示.显示(家园本地化.取("家园新版_暂无可铲除作物", "当前没有可铲除的作物"), 提示类型.信息);
            }

            if (一键铲除确认弹窗 != null)
            {
                一键铲除确认弹窗.SetActive(false);
            }
        }

        public void 一键铲除_取消()
        {
            if (一键铲除确认弹窗 != null)
            {
                一键铲除确认弹窗.SetActive(false);
            }
        }

        /// <summary>
        /// Level 1, or a requirement of zero or below, is always unlocked; any other plant needs
        /// the current proficiency.
        /// </summary>
        public bool 植物已解锁(植物配置 cfg)
        {
            if (cfg == null || 存档数据 == null)
            {
                return false;
            }

            if (cfg.等级 <= 1 || cfg.解锁熟练度 <= 0)
            {
                return true;
            }

            return 存档数据.熟练度 >= cfg.解锁熟练度;
        }

        /// <summary>
        /// Returns the first locked plant in list order, which is tier order after normalisation.
        /// </summary>
        public 植物配置 获取下一未解锁植物()
        {
            if (植物配置列表 == null)
            {
                return null;
            }

            for (int i = 0; i < 植物配置列表.Count; i++)
            {
                植物配置 cfg = 植物配置列表[i];
                if (cfg == null)
                {
                    continue;
                }

                if (!植物已解锁(cfg))
                {
                    return cfg;
                }
            }

            return null;
        }

        /// <summary>
        /// Raises 解锁植物等级 to the highest level whose requirement is met; it never lowers it.
        /// </summary>
        private void 检查熟练度解锁()
        {
            if (存档数据 == null || 植物配置列表 == null)
            {
                return;
            }

            for (int i = 0; i < 植物配置列表.Count; i++)
            {
                植物配置 cfg = 植物配置列表[i];
                if (cfg == null)
                {
                    continue;
                }

                if (存档数据.熟练度 >= cfg.解锁熟练度 && cfg.等级 > 存档数据.解锁植物等级)
                {
                    存档数据.解锁植物等级 = cfg.等级;
                }
            }
        }

        private void 发放作物果实(植物配置 cfg, int 数量, bool 刷新背包UI = true)
        {
            if (cfg == null)
            {
                return;
            }

            // Runs first so the fruit array matches the enum before it is indexed.
            确保背包存档结构完整();
            if (存档数据?.背包数据?.果实数量 == null)
            {
                return;
            }

            int 槽位数量 = 存档数据.背包数据.果实数量.Length;
            if (槽位数量 <= 0)
            {
                return;
            }

            if (数量 <= 0)
            {
                return;
            }

            int 果实索引 = 获取植物果实索引(cfg);
            if (果实索引 < 0 || 果实索引 >= 槽位数量)
            {
                int 回退默认索引 = 获取默认植物果实索引(cfg);
                if (回退默认索引 >= 0 && 回退默认索引 < 槽位数量)
                {
                    Debug.LogWarning($"[家园] 植物果实索引异常，已回退默认映射：植物={cfg.名称}(Lv.{cfg.等级}) 异常索引={果实索引} 回退索引={回退默认索引}");
                    果实索引 = 回退默认索引;
                }
                else
                {
                    Debug.LogError($"[家园] 植物果实索引无效且无法回退：植物={cfg.名称}(Lv.{cfg.等级}) 异常索引={果实索引} 默认索引={回退默认索引} 槽位数={槽位数量}");
                    return;
                }
            }

            int 最小收获 = 家园工具.获取植物最小收获数量(cfg);
            int 最大收获 = 家园工具.获取植物最大收获数量(cfg);
            // The rolled count is clamped to the config's harvest range, so a roll below the
            // minimum is raised to it.
            int 发放数量 = Mathf.Clamp(数量, 最小收获, 最大收获);
            if (发放数量 <= 0)
            {
                return;
            }

            // Adds in long and saturates at int.MaxValue instead of wrapping.
            long 新数量 = (long)存档数据.背包数据.果实数量[果实索引] + 发放数量;
            存档数据.背包数据.果实数量[果实索引] = 新数量 > int.MaxValue ? int.MaxValue : (int)新数量;
            if (刷新背包UI)
            {
                家园背包管理器.Instance?.刷新UI();
            }
        }

        /// <summary>
        /// Spends one emotion per eligible producing building, up to the emotion available. With 3
        /// emotion and 5 eligible buildings, 3 are charged and the first 3 in slot order are sped
        /// up.
        /// </summary>
        private void 执行情绪分发()
        {
            if (GamePlay.Instance == null || GamePlay.Instance.资源 == null)
            {
                return;
            }

            int 当前情绪值 = GamePlay.Instance.资源.情绪价值;
            if (当前情绪值 <= 0)
            {
                return;
            }

            List<建筑槽> 可加速槽 = new List<建筑槽>();
            foreach (建筑槽 槽 in _建筑槽列表)
            {
                if (槽.是否正在生产() && 槽.获取实际产出类型() != 建筑产出类型.情绪价值)
                {
                    可加速槽.Add(槽);
                }
            }

            if (可加速槽.Count == 0)
            {
                return;
            }

            int 分发数量 = Mathf.Min(当前情绪值, 可加速槽.Count);
            GamePlay.Instance.资源.情绪价值 -= 分发数量;

            // 为每个被选中的建筑暂存加速进度，并在各自的粒子到达后再应用
            for (int i = 0; i < 分发数量; i++)
            {
                建筑槽 槽 = 可加速槽[i];
                // The boost is staged now and applied in the particle's arrival callback, so the
                // visible progress jump lines up with the particle.
                槽.暂存加速进度(情绪加速秒数);
                触发情绪分发粒子(槽, () =>
                {
                    if (槽 != null)
                    {
                        槽.应用暂存加速并反馈();
                    }
                });
            }

            // 情绪分发后立即刷新UI
            GamePlay.Instance.资源?.刷新情绪价值();
        }

        public RectTransform 获取情绪图标RT()
        {
            尝试自动绑定情绪图标();
            if (情绪图标 != null)
            {
                return 情绪图标.rectTransform;
            }

            if (情绪条填充 != null)
            {
                return 情绪条填充.rectTransform;
            }

            return null;
        }

        /// <summary>
        /// First searches the siblings of the emotion bar fill for names containing 情绪, Emotion, 图标
        /// or Icon. Then it searches this object's children for names containing 情绪图标 or equal to
        /// 情绪. The first match is stored and reused.
        /// </summary>
        private void 尝试自动绑定情绪图标()
        {
            if (情绪图标 != null)
            {
                return;
            }

            if (情绪条填充 != null)
            {
                Transform 父节点 = 情绪条填充.transform.parent;
                if (父节点 != null)
                {
                    foreach (Image 图 in 父节点.GetComponentsInChildren<Image>(true))
                    {
                        if (图 == null || 图 == 情绪条填充)
                        {
                            continue;
                        }

                        string 名称 = 图.name;
                        if (string.IsNullOrEmpty(名称))
                        {
                            continue;
                        }

                        if (名称.Contains("情绪") || 名称.Contains("Emotion") || 名称.Contains("图标") || 名称.Contains("Icon"))
                        {
                            情绪图标 = 图;
                            return;
                        }
                    }
                }
            }

            foreach (Image 图 in GetComponentsInChildren<Image>(true))
            {
                if (图 == null || 图 == 情绪条填充)
                {
                    continue;
                }

                string 名称 = 图.name;
                if (string.IsNullOrEmpty(名称))
                {
                    continue;
                }

                if (名称.Contains("情绪图标") || 名称.Equals("情绪", StringComparison.OrdinalIgnoreCase))
                {
                    情绪图标 = 图;
                    return;
                }
            }
        }

        /// <summary>
        /// The arrival callback is handed to the slot only when a target transform exists.
        /// </summary>
        private void 触发情绪分发粒子(建筑槽 slot, Action 到达回调)
        {
            if (slot == null)
            {
                return;
            }

            RectTransform 目标 = 获取情绪图标RT();
            if (目标 != null)
            {
                slot.播放情绪粒子飞入(目标, 到达回调);
            }
        }

        /// <summary>
        /// Non-positive amounts are ignored. Both current and lifetime coins grow, the events fire,
        /// the UI refreshes and a save is requested.
        /// </summary>
        public void 增加家园币(long 数量)
        {
            if (数量 <= 0)
            {
                return;
            }

            存档数据.家园币 += 数量;
            存档数据.累计家园币 += 数量;
            On家园币累计?.Invoke(存档数据.累计家园币);
            通知家园币增加(数量);
            刷新UI();
            保存存档();
        }

        /// <summary>
        /// A non-positive amount succeeds with no change, and a short balance fails with no change.
        /// Spending never lowers the lifetime total.
        /// </summary>
        public bool 消耗家园币(long 数量)
        {
            if (数量 <= 0)
            {
                return true;
            }

            if (存档数据.家园币 < 数量)
            {
                return false;
            }

            存档数据.家园币 -= 数量;
            刷新UI();
            保存存档();
            return true;
        }

        /// <summary>
        /// Points are spent as 家园币 through the same check.
        /// </summary>
        public bool 消耗家园点(long 数量)
        {
            return 消耗家园币(数量);
        }

        /// <summary>
        /// Only marks a save as pending; Update performs it once the throttle interval has passed.
        /// </summary>
        public void 保存存档()
        {
            _家园保存待提交 = true;
        }

        /// <summary>
        /// Saves the whole game through 层级's save object, not only home data.
        /// </summary>
        private void 提交家园保存请求()
        {
            _家园保存待提交 = false;
            _家园保存请求计时 = 0f;
            if (层级.Instance != null && 层级.Instance.存档 != null)
            {
                层级.Instance.存档.保存游戏();
            }
        }

        /// <summary>
        /// Picks one growing slot uniformly at random and passes 1800 to its 加速生长.
        /// </summary>
        public void 粪便加速随机种植槽()
        {
            if (_种植槽列表 == null || _种植槽列表.Count == 0)
            {
                return;
            }

            List<种植槽> 生长中槽 = new List<种植槽>();
            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽.当前状态 == 种植槽状态枚举.生长中)
                {
                    生长中槽.Add(槽);
                }
            }

            if (生长中槽.Count == 0)
            {
                return;
            }

            生长中槽[UnityEngine.Random.Range(0, 生长中槽.Count)].加速生长(1800);
        }

        /// <summary>
        /// Unlike 尝试一键收获, this leaves each ripe slot to its own 执行收获 routine.
        /// </summary>
        public void 一键收获所有成熟()
        {
            if (_种植槽列表 == null)
            {
                return;
            }

            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽 != null && 槽.当前状态 == 种植槽状态枚举.成熟)
                {
                    槽.执行收获();
                }
            }
        }

        public void 标记离线时间戳()
        {
            if (存档数据 != null && _离线收益已计算)
            {
                存档数据.上次离线时间戳 = 家园工具.当前时间戳();
            }
        }

        /// <summary>
        /// Rebuilds the save's building and plant lists from the live slots, leaving out unopened
        /// slots. It is skipped during an async load so a half-loaded state is never copied into
        /// the data.
        /// </summary>
        public void 同步存档数据到内存()
        {
            if (存档数据 == null)
            {
                return;
            }

            if (_异步加载中)
            {
                Debug.LogWarning("[家园] 异步加载中，跳过同步存档数据到内存，防止残留数据串档");
                return;
            }

            if (_当前存档槽 < 0)
            {
                _当前存档槽 = 获取当前存档槽号();
            }

            存档数据.建筑列表.Clear();
            foreach (建筑槽 槽 in _建筑槽列表)
            {
                if (槽 != null && 槽.当前状态 != 建筑状态枚举.未开垦)
                {
                    存档数据.建筑列表.Add(槽.生成存档());
                }
            }

            存档数据.种植槽列表.Clear();
            foreach (种植槽 槽 in _种植槽列表)
            {
                if (槽 != null && 槽.当前状态 != 种植槽状态枚举.未开垦)
                {
                    存档数据.种植槽列表.Add(槽.生成存档());
                }
            }
        }

        /// <summary>
        /// Writes under this slot's key into the given file, except during an async load or while
        /// the slot is write-protected.
        /// </summary>
        public void 写入ES3File(ES3File file)
        {
            if (存档数据 == null || file == null)
            {
                return;
            }

            if (_异步加载中)
            {
                Debug.LogWarning("[家园] 异步加载中，跳过家园写入ES3File，防止残留数据覆盖目标存档");
                return;
            }

            if (_当前存档槽 < 0)
            {
                _当前存档槽 = 获取当前存档槽号();
            }

            if (_当前槽写入保护中)
            {
                Debug.LogWarning($"[家园] 已跳过槽位{_当前存档槽}的家园写入，防止覆盖原存档。原因: {_当前槽写入保护原因}");
                return;
            }

            file.Save<家园存档数据>(获取存档Key(_当前存档槽), 存档数据);
        }

        /// <summary>
        /// Synchronous switch that loads and rebuilds within one frame.
        /// </summary>
        public void 切换到存档(int slot)
        {
            slot = Mathf.Clamp(slot, 0, 2);
            _当前存档槽 = slot;
            加载存档_指定槽(slot);
            重建运行时状态();
        }

        /// <summary>
        /// An inactive manager cannot run coroutines, so it reports completion at once without
        /// loading. A load that is already running is stopped and replaced.
        /// </summary>
        public void 异步切换到存档(int slot, Action<float> on进度变化 = null, Action on完成 = null)
        {
            if (!isActiveAndEnabled)
            {
                on完成?.Invoke();
                return;
            }

            if (_异步加载中)
            {
                Debug.LogWarning("[家园] 异步加载正在进行中，已取消旧请求并启动新的加载");
                if (_异步加载协程 != null)
                {
                    StopCoroutine(_异步加载协程);
                    _异步加载协程 = null;
                }
                _异步加载中 = false;
                _异步加载进度 = 0f;
                _异步加载阶段 = "已取消";
            }

            slot = Mathf.Clamp(slot, 0, 2);
            _异步加载协程 = StartCoroutine(异步加载存档协程(slot, on进度变化, on完成));
        }

        public void 取消异步加载(string 原因 = null)
        {
            if (_异步加载协程 != null)
            {
                StopCoroutine(_异步加载协程);
                _异步加载协程 = null;
            }

            _异步加载中 = false;
            _异步加载进度 = 0f;
            _异步加载阶段 = string.IsNullOrEmpty(原因) ? "已取消" : "已取消:" + 原因;
        }

        /// <summary>
        /// The steps are wrapped in 安全执行异步加载步骤 because C# forbids yield inside a try block that has
        /// a catch. This outer try has only a finally, which clears the flags and fires on完成
        /// whether the load completes or a step fails.
        /// </summary>
        private System.Collections.IEnumerator 异步加载存档协程(int slot, Action<float> on进度变化, Action on完成)
        {
            _异步加载中 = true;
            _异步加载进度 = 0f;
            _异步加载阶段 = "初始化";
            try
            {
                _异步加载阶段 = "加载存档数据";
                _异步加载进度 = 0.1f;
                on进度变化?.Invoke(_异步加载进度);
                // Each yield spreads the work across frames and gives the caller's progress
                // display a chance to update.
                yield return null;

                if (!安全执行异步加载步骤(() => 加载存档_指定槽(slot), "加载存档数据", slot))
                {
                    yield break;
                }
                _异步加载进度 = 0.4f;
                on进度变化?.Invoke(_异步加载进度);
                yield return null;

                _异步加载阶段 = "初始化配置";
                _异步加载进度 = 0.5f;
                on进度变化?.Invoke(_异步加载进度);
                yield return null;

                if (!安全执行异步加载步骤(() =>
                {
                    确保运行时配置完整();
                    确保海域配置完整();
                    规范化海域解锁等级();
                    校正当前海域到可用配置();
                }, "初始化配置", slot))
                {
                    yield break;
                }
                _异步加载进度 = 0.6f;
                on进度变化?.Invoke(_异步加载进度);
                yield return null;

                _异步加载阶段 = "初始化槽位";
                _异步加载进度 = 0.7f;
                on进度变化?.Invoke(_异步加载进度);
                yield return null;

                if (!安全执行异步加载步骤(() =>
                {
                    初始化槽位();
                    清理无效入驻角色();
                }, "初始化槽位", slot))
                {
                    yield break;
                }
                _异步加载进度 = 0.8f;
                on进度变化?.Invoke(_异步加载进度);
                yield return null;

                _异步加载阶段 = "计算离线收益";
                _异步加载进度 = 0.9f;
                on进度变化?.Invoke(_异步加载进度);
                yield return null;

                if (!安全执行异步加载步骤(() =>
                {
                    // Cleared so offline income is computed again for the newly loaded slot.
                    _离线收益已计算 = false;
                    计算离线收益();
                    应用建筑增益到资源();
                    if (存档数据 != null && 存档数据.捕鱼数据 != null)
                    {
                        应用海域颜色(存档数据.捕鱼数据.当前海域);
                    }
                }, "计算离线收益", slot))
                {
                    yield break;
                }
                _异步加载进度 = 0.95f;
                on进度变化?.Invoke(_异步加载进度);
                yield return null;

                _异步加载阶段 = "刷新UI";
                _异步加载进度 = 1f;
                on进度变化?.Invoke(_异步加载进度);

                if (!安全执行异步加载步骤(() =>
                {
                    刷新UI();
                    捕鱼管理器 渔场管理 = 海洋容器 != null ? 海洋容器.GetComponent<捕鱼管理器>() : null;
                    if (渔场管理 != null)
                    {
                        渔场管理.确保运行时引用();
                        渔场管理.激活();
                    }
                    _养殖管理器?.直接刷新动物面板();
                }, "刷新UI", slot))
                {
                    yield break;
                }

                _异步加载阶段 = "完成";
            }
            finally
            {
                _异步加载中 = false;
                _异步加载协程 = null;
                on完成?.Invoke();
            }
        }

        private bool 安全执行异步加载步骤(Action 步骤, string 阶段名, int 槽位)
        {
            try
            {
                步骤?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                _异步加载阶段 = "异常";
                Debug.LogError($"[家园] 异步加载存档槽 {槽位} 在阶段“{阶段名}”失败: {ex}");
                return false;
            }
        }

        public float 获取异步加载进度()
        {
            return _异步加载进度;
        }

        public string 获取异步加载阶段()
        {
            return _异步加载阶段;
        }

        public bool 正在异步加载()
        {
            return _异步加载中;
        }

        /// <summary>
        /// Write protection is cleared because a deliberate new save is allowed to overwrite the
        /// slot.
        /// </summary>
        public void 重置为新存档(int slot)
        {
            slot = Mathf.Clamp(slot, 0, 2);
            _当前存档槽 = slot;
            清除当前槽写入保护();
            存档数据 = new 家园存档数据();
            初始化默认存档();
            重建运行时状态();
        }

        /// <summary>
        /// Same config, slot, offline, buff, colour, UI, fishing and breeding steps that Start runs
        /// after a load, without reloading the plant asset or redoing one-time UI setup.
        /// </summary>
        private void 重建运行时状态()
        {
            确保运行时配置完整();
            确保海域配置完整();
            规范化海域解锁等级();
            校正当前海域到可用配置();
            初始化槽位();
            清理无效入驻角色();
            _离线收益已计算 = false;
            计算离线收益();
            应用建筑增益到资源();
            if (存档数据.捕鱼数据 != null)
            {
                应用海域颜色(存档数据.捕鱼数据.当前海域);
            }
            刷新UI();

            捕鱼管理器 渔场管理 = 海洋容器 != null ? 海洋容器.GetComponent<捕鱼管理器>() : null;
            if (渔场管理 != null)
            {
                渔场管理.确保运行时引用();
                渔场管理.激活();
            }

            _养殖管理器?.直接刷新动物面板();
        }

        /// <summary>
        /// Adds a GraphicRaycaster where the canvases lack one, so the icons receive pointer
        /// events. It then creates the shared tooltip panel and attaches tooltip text to the three
        /// icons.
        /// </summary>
        private void 初始化资源图标Tooltip()
        {
            void 挂载(Image 图标, string 名称Key, string 名称Fallback, string 描述Key, string 描述Fallback)
            {
                if (图标 == null)
                {
                    return;
                }

                Canvas 所在画布 = 图标.GetComponentInParent<Canvas>();
                if (所在画布 != null && 所在画布.GetComponent<GraphicRaycaster>() == null)
                {
                    所在画布.gameObject.AddComponent<GraphicRaycaster>();
                }

                家园资源Tooltip 提示 = 图标.gameObject.GetComponent<家园资源Tooltip>();
                if (提示 == null)
                {
                    提示 = 图标.gameObject.AddComponent<家园资源Tooltip>();
                }

                提示.资源名称Key = 名称Key;
                提示.资源名称Fallback = 名称Fallback;
                提示.资源描述Key = 描述Key;
                提示.资源描述Fallback = 描述Fallback;
                图标.raycastTarget = true;
            }

            Canvas 画布 = null;
            if (情绪图标 != null)
            {
                画布 = 情绪图标.GetComponentInParent<Canvas>();
            }
            if (画布 == null && 家园币图标 != null)
            {
                画布 = 家园币图标.GetComponentInParent<Canvas>();
            }
            if (画布 == null)
            {
                画布 = GetComponentInParent<Canvas>();
            }
            if (画布 == null)
            {
                画布 = UnityEngine.Object.FindFirstObjectByType<Canvas>();
            }
            if (画布 == null)
            {
                return;
            }

            if (画布.GetComponent<GraphicRaycaster>() == null)
            {
                画布.gameObject.AddComponent<GraphicRaycaster>();
            }

            家园资源Tooltip.确保Tooltip面板(画布);
            挂载(情绪图标, "资源_情绪价值", "情绪价值", "资源_情绪价值描述", 家园本地化.取("资源_情绪价值描述", "每10秒增加1个生产建筑30秒的生产进度并消耗1点情绪价值"));
            string 兑换文本 = 家园本地化.取("家园新版_底栏_兑换", "兑换");
            string 升级文本 = 家园本地化.取("家园新版_升级按钮", "升级");
            string 家园币描述 = 兑换文本 + " & " + 升级文本;
            挂载(家园币图标, "家园新版_家园币", "家园币", "", 家园币描述);
            挂载(成熟数图标, "家园新版_成熟数", "成熟植物", "家园新版_成熟数描述", 家园本地化.取("家园新版_成熟数描述", "当前已成熟可收获的植物数量"));
        }

        /// <summary>
        /// Hides the old points label and icon, and renames sibling labels that still mention 捕鱼 or
        /// 家园点.
        /// </summary>
        private void 修正资源面板标签()
        {
            if (资源面板 != null)
            {
                Transform 家园点文本 = 资源面板.transform.Find("家园点文本");
                if (家园点文本 != null && 家园点文本.parent != null)
                {
                    家园点文本.parent.gameObject.SetActive(false);
                }

                Transform 家园点图标 = 资源面板.transform.Find("家园点图标");
                if (家园点图标 != null)
                {
                    家园点图标.gameObject.SetActive(false);
                }
            }

            if (家园币文本 != null)
            {
                Transform 父节点 = 家园币文本.transform.parent;
                if (父节点 != null)
                {
                    foreach (TMPro.TextMeshProUGUI 文本 in 父节点.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true))
                    {
                        if (文本 == 家园币文本)
                        {
                            continue;
                        }

                        if (文本.text.Contains("捕鱼") || 文本.text.Contains("家园点"))
                        {
                            文本.text = 家园本地化.取("家园新版_家园币", "家园币");
                        }
                    }
                }
            }
        }

        private void 应用新版静态文本本地化()
        {
            Transform 文本节点 = transform.Find("Viewport/Content/Text (TMP)");
            TMPro.TextMeshProUGUI 文本 = 文本节点 != null ? 文本节点.GetComponent<TMPro.TextMeshProUGUI>() : null;
            if (文本 != null)
            {
                文本.text = 家园本地化.取("家园新版_更多玩法正式版解锁", "更多玩法正式版解锁");
            }
        }

        private void 刷新UI()
        {
            if (家园币文本 != null)
            {
                家园币文本.text = 家园工具.格式化数字(存档数据.家园币);
            }

            刷新情绪UI();
        }

        private void 刷新情绪UI()
        {
            if (GamePlay.Instance == null || GamePlay.Instance.资源 == null)
            {
                return;
            }

            int 情绪值 = GamePlay.Instance.资源.情绪价值;
            if (情绪文本 != null)
            {
                情绪文本.text = 情绪值.ToString();
            }

            if (情绪条 != null && 情绪条.gameObject.activeSelf)
            {
                情绪条.gameObject.SetActive(false);
            }

            更新情绪分发进度条UI();
        }

        /// <summary>
        /// Uses the assigned bar parts, or else finds 情绪分发进度条/填充 under this object, or else builds
        /// a 116×10 bar anchored at the parent's centre and 24 units down. The parent is the
        /// emotion text's parent, then the icon's parent, then this object.
        /// </summary>
        private void 初始化情绪分发进度条()
        {
            if (情绪分发进度条填充 != null && 情绪分发进度条容器 != null)
            {
                应用情绪进度条样式();
                return;
            }

            if (情绪分发进度条容器 == null)
            {
                Transform 已有容器 = transform.Find("情绪分发进度条");
                if (已有容器 != null)
                {
                    情绪分发进度条容器 = 已有容器.gameObject;
                }
            }

            if (情绪分发进度条填充 == null && 情绪分发进度条容器 != null)
            {
                Transform 已有填充 = 情绪分发进度条容器.transform.Find("填充");
                if (已有填充 != null)
                {
                    情绪分发进度条填充 = 已有填充.GetComponent<Image>();
                }
            }

            // When lookup found both parts it returns without styling them. 更新情绪分发进度条UI applies
            // the style later if the fill is not yet a filled image.
            if (情绪分发进度条填充 != null && 情绪分发进度条容器 != null)
            {
                return;
            }

            Transform 父节点 = 情绪文本 != null ? 情绪文本.transform.parent : (情绪图标 != null ? 情绪图标.transform.parent : transform);
            if (父节点 == null)
            {
                return;
            }

            GameObject 容器 = new GameObject("情绪分发进度条", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            容器.transform.SetParent(父节点, false);
            RectTransform 容器Rect = 容器.GetComponent<RectTransform>();
            容器Rect.anchorMin = new Vector2(0.5f, 0.5f);
            容器Rect.anchorMax = new Vector2(0.5f, 0.5f);
            容器Rect.pivot = new Vector2(0.5f, 0.5f);
            容器Rect.sizeDelta = new Vector2(116f, 10f);
            容器Rect.anchoredPosition = new Vector2(0f, -24f);

            Image 背景图 = 容器.GetComponent<Image>();
            if (背景图.sprite == null)
            {
                背景图.sprite = 获取情绪进度默认Sprite();
            }
            背景图.color = new Color(0f, 0f, 0f, 0.45f);
            背景图.raycastTarget = false;

            GameObject 填充物体 = new GameObject("填充", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            填充物体.transform.SetParent(容器.transform, false);
            RectTransform 填充Rect = 填充物体.GetComponent<RectTransform>();
            填充Rect.anchorMin = Vector2.zero;
            填充Rect.anchorMax = Vector2.one;
            填充Rect.offsetMin = new Vector2(1f, 1f);
            填充Rect.offsetMax = new Vector2(-1f, -1f);

            Image 填充图 = 填充物体.GetComponent<Image>();
            if (填充图.sprite == null)
            {
                填充图.sprite = 获取情绪进度默认Sprite();
            }
            填充图.color = new Color(1f, 0.42f, 0.2f, 0.95f);
            填充图.type = Image.Type.Filled;
            填充图.fillMethod = Image.FillMethod.Horizontal;
            填充图.fillOrigin = (int)Image.OriginHorizontal.Left;
            填充图.fillAmount = 0f;
            填充图.raycastTarget = false;

            情绪分发进度条容器 = 容器;
            情绪分发进度条填充 = 填充图;
            应用情绪进度条样式();
        }

        private void 应用情绪进度条样式()
        {
            if (情绪分发进度条容器 != null)
            {
                Image 背景图 = 情绪分发进度条容器.GetComponent<Image>();
                if (背景图 != null)
                {
                    if (背景图.sprite == null)
                    {
                        背景图.sprite = 获取情绪进度默认Sprite();
                    }
                    背景图.type = Image.Type.Simple;
                    背景图.raycastTarget = false;
                }
            }

            if (情绪分发进度条填充 != null)
            {
                if (情绪分发进度条填充.sprite == null)
                {
                    情绪分发进度条填充.sprite = 获取情绪进度默认Sprite();
                }
                情绪分发进度条填充.type = Image.Type.Filled;
                情绪分发进度条填充.fillMethod = Image.FillMethod.Horizontal;
                情绪分发进度条填充.fillOrigin = (int)Image.OriginHorizontal.Left;
                情绪分发进度条填充.raycastTarget = false;
            }
        }

        private Sprite 获取情绪进度默认Sprite()
        {
            if (_情绪进度默认Sprite != null)
            {
                return _情绪进度默认Sprite;
            }

            Texture2D 白图 = Texture2D.whiteTexture;
            _情绪进度默认Sprite = Sprite.Create(白图, new Rect(0f, 0f, 白图.width, 白图.height), new Vector2(0.5f, 0.5f), 100f);
            _情绪进度默认Sprite.name = "家园_情绪进度默认Sprite";
            return _情绪进度默认Sprite;
        }

        /// <summary>
        /// The bar is shown only while home is, and its fill follows the dispatch timer: 4 s into
        /// the cycle gives 0.4.
        /// </summary>
        private void 更新情绪分发进度条UI()
        {
            if (情绪分发进度条填充 == null || 情绪分发进度条容器 == null)
            {
                return;
            }

            if (情绪分发进度条填充.type != Image.Type.Filled)
            {
                应用情绪进度条样式();
            }

            bool 可见 = _已显示;
            if (情绪分发进度条容器.activeSelf != 可见)
            {
                情绪分发进度条容器.SetActive(可见);
            }

            情绪分发进度条填充.fillAmount = 可见 ? Mathf.Clamp01(_情绪分发计时 / 情绪分发间隔) : 0f;
        }

        /// <summary>
        /// Pays 30000 gold per total building level, once. Three buildings at levels 1, 2 and 4 pay
        /// 210000.
        /// </summary>
        public void 领取旧版补偿()
        {
            if (存档数据.已领取旧版补偿)
            {
                return;
            }

            if (存档数据.旧版补偿建筑数 <= 0 || 存档数据.旧版补偿总建筑等级 <= 0)
            {
                if (旧版补偿面板 != null)
                {
                    旧版补偿面板.SetActive(false);
                }
                return;
            }

            家园工具.增加金币(30000L * 存档数据.旧版补偿总建筑等级);
            存档数据.已领取旧版补偿 = true;
            存档数据.旧版补偿建筑数 = 0;
            存档数据.旧版补偿总建筑等级 = 0;
            if (旧版补偿面板 != null)
            {
                旧版补偿面板.SetActive(false);
            }
            保存存档();
        }

        /// <summary>
        /// Static events, so subscriptions are not tied to any one manager instance.
        /// </summary>
        public static event Action<string> On建筑修建;
        public static event Action<string> On建筑升级;
        public static event Action<int> On作物收获;
        public static event Action<long> On家园币增加;
        public static event Action<long> On家园币累计;
        public static event Action<string> On天赋解锁;
        public static event Action<string> On海域切换;

        // 逐个调用作物收获回调，单个回调异常不影响其他订阅者
        private static void 安全触发作物收获(int 收获数量)
        {
            Action<int> 事件 = On作物收获;
            if (事件 == null)
            {
                return;
            }

            foreach (Action<int> handler in 事件.GetInvocationList())
            {
                try
                {
                    handler(收获数量);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[家园] 作物收获回调执行失败: {ex}");
                }
            }
        }

        public static void 通知家园币增加(long 增加量)
        {
            On家园币增加?.Invoke(增加量);
        }

        public static void 通知天赋解锁(string 天赋ID)
        {
            On天赋解锁?.Invoke(天赋ID);
        }

        /// <summary>
        /// Trims, lowercases, and removes underscores, hyphens and spaces. sea followed by a number
        /// is padded to two digits, so ' Sea_3 ' becomes sea03 and SEA-12 becomes sea12; any other
        /// ID stays as the stripped key.
        /// </summary>
        public static string 标准化海域ID(string 海域ID)
        {
            if (string.IsNullOrWhiteSpace(海域ID))
            {
                return string.Empty;
            }

            string 键 = 海域ID.Trim().ToLowerInvariant().Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
            if (键.StartsWith("sea") && int.TryParse(键.Substring(3), out int 序号))
            {
                return $"sea{序号:00}";
            }

            return 键;
        }

        public static bool 海域ID相同(string a, string b)
        {
            return string.Equals(标准化海域ID(a), 标准化海域ID(b), StringComparison.Ordinal);
        }

        /// <summary>
        /// Keeps the first config for each normalised ID and rewrites its ID to that form; blank
        /// IDs are dropped. With one entry or none, nothing is touched.
        /// </summary>
        private void 去重并标准化海域配置()
        {
            if (海域配置列表 == null || 海域配置列表.Count <= 1)
            {
                return;
            }

            HashSet<string> 已使用ID = new HashSet<string>();
            List<海域配置> 去重列表 = new List<海域配置>(海域配置列表.Count);
            for (int i = 0; i < 海域配置列表.Count; i++)
            {
                海域配置 cfg = 海域配置列表[i];
                if (cfg == null || string.IsNullOrWhiteSpace(cfg.ID))
                {
                    continue;
                }

                string 规范化ID = 标准化海域ID(cfg.ID);
                if (string.IsNullOrEmpty(规范化ID) || 已使用ID.Contains(规范化ID))
                {
                    continue;
                }

                cfg.ID = 规范化ID;
                已使用ID.Add(规范化ID);
                去重列表.Add(cfg);
            }

            海域配置列表 = 去重列表;
        }

        public 海域配置 获取当前海域配置()
        {
            if (存档数据 == null)
            {
                return null;
            }

            string key = 标准化海域ID(存档数据.捕鱼数据.当前海域);
            return 海域配置列表.Find(x => x != null && 海域ID相同(x.ID, key));
        }

        public 海域配置 获取海域配置(string 海域ID)
        {
            string key = 标准化海域ID(海域ID);
            return 海域配置列表.Find(x => x != null && 海域ID相同(x.ID, key));
        }

        /// <summary>
        /// Needs a config, availability in this build and the required adventure level.
        /// </summary>
        public bool 海域已解锁(string 海域ID)
        {
            海域配置 cfg = 获取海域配置(海域ID);
            if (cfg == null)
            {
                return false;
            }

            if (!海域在当前版本可用(海域ID))
            {
                return false;
            }

            return 获取当前冒险等级() >= cfg.解锁冒险等级;
        }

        /// <summary>
        /// 当前版本下可用海域 = 海域配置列表中存在的海域。
        /// </summary>
        public bool 海域在当前版本可用(string 海域ID)
        {
            if (string.IsNullOrEmpty(海域ID))
            {
                return false;
            }

            if (海域配置列表 == null || 海域配置列表.Count == 0)
            {
                return false;
            }

            return 获取海域配置(海域ID) != null;
        }

        /// <summary>
        /// The first sea is left alone. Each later sea is raised to at least the expected level,
        /// and the next expectation is that sea's level plus the step. With defaults, levels 1, 20,
        /// 55, 60 become 1, 50, 60, 70.
        /// </summary>
        private void 规范化海域解锁等级()
        {
            if (海域配置列表 == null || 海域配置列表.Count <= 1)
            {
                return;
            }

            int 海域2解锁等级 = Mathf.Max(1, 海域第二页解锁等级);
            int 步进 = Mathf.Max(1, 海域后续等级步进);
            int 期望解锁等级 = 海域2解锁等级;

            for (int i = 1; i < 海域配置列表.Count; i++)
            {
                海域配置 cfg = 海域配置列表[i];
                if (cfg == null)
                {
                    continue;
                }

                cfg.解锁冒险等级 = Mathf.Max(cfg.解锁冒险等级, 期望解锁等级);
                期望解锁等级 = cfg.解锁冒险等级 + 步进;
            }
        }

        /// <summary>
        /// Keeps a current sea that is valid and unlocked, rewriting it to the config's normalised
        /// ID. Otherwise it picks the last unlocked sea in list order, which after sorting is the
        /// highest-level one. If none is unlocked, it falls back to the first available sea.
        /// </summary>
        private void 校正当前海域到可用配置()
        {
            if (存档数据 == null || 存档数据.捕鱼数据 == null)
            {
                return;
            }

            if (海域配置列表 == null || 海域配置列表.Count == 0)
            {
                return;
            }

            海域配置 当前 = 获取海域配置(存档数据.捕鱼数据.当前海域);
            if (当前 != null && 海域已解锁(当前.ID))
            {
                存档数据.捕鱼数据.当前海域 = 当前.ID;
                return;
            }

            int 等级 = 获取当前冒险等级();
            海域配置 候选 = null;
            foreach (海域配置 cfg in 海域配置列表)
            {
                if (cfg == null || !海域在当前版本可用(cfg.ID))
                {
                    continue;
                }
                if (cfg.解锁冒险等级 <= 等级)
                {
                    候选 = cfg;
                }
            }

            // 没有任何已解锁海域时，兜底使用当前版本可用的第一个海域
            if (候选 == null)
            {
                for (int i = 0; i < 海域配置列表.Count; i++)
                {
                    海域配置 cfg = 海域配置列表[i];
                    if (cfg == null || string.IsNullOrEmpty(cfg.ID) || !海域在当前版本可用(cfg.ID))
                    {
                        continue;
                    }
                    候选 = cfg;
                    break;
                }
            }

            if (候选 != null && !string.IsNullOrEmpty(候选.ID))
            {
                存档数据.捕鱼数据.当前海域 = 候选.ID;
            }
        }

        /// <summary>
        /// Toggles the panel and refreshes it only when opening. Returns false when fishing is
        /// locked or no panel exists.
        /// </summary>
        public bool 尝试打开海域选择面板()
        {
            if (!钓鱼系统已解锁())
            {
                家园提示.显示(家园本地化.格式("家园新版_冒险等级解锁", "冒险等级{0}解锁", 钓鱼解锁冒险等级), 提示类型.信息);
                return false;
            }

            if (海域选择面板 == null)
            {
                初始化海域选择面板引用();
            }

            if (海域选择面板 == null)
            {
                return false;
            }

            bool 显示面板 = !海域选择面板.activeSelf;
            海域选择面板.SetActive(显示面板);
            if (显示面板)
            {
                var 海域UI = 海域选择面板.GetComponent<海域选择UI>();
                if (海域UI != null)
                {
                    海域UI.显示并刷新();
                }
            }

            return true;
        }

        /// <summary>
        /// An open sea panel lets the switch through even if fishing reads as locked. The save, the
        /// sea colours, the fishing manager and the subscribers are all updated before a save is
        /// requested.
        /// </summary>
        public void 切换海域(string 海域ID)
        {
            bool 海域面板开启中 = 海域选择面板 != null && 海域选择面板.activeInHierarchy;
            if (!钓鱼系统已解锁() && !海域面板开启中)
            {
                家园提示.显示(家园本地化.格式("家园新版_冒险等级解锁", "冒险等级{0}解锁", 钓鱼解锁冒险等级), 提示类型.信息);
                return;
            }

            海域配置 cfg = 获取海域配置(海域ID);
            if (cfg == null)
            {
                家园提示.显示(家园本地化.取("家园新版_海域配置无效", "海域配置无效"), 提示类型.失败);
                return;
            }

            if (!海域已解锁(海域ID))
            {
                家园提示.显示(家园本地化.格式("家园新版_冒险等级解锁", "冒险等级{0}解锁", cfg.解锁冒险等级), 提示类型.信息);
                return;
            }

            存档数据.捕鱼数据.当前海域 = cfg.ID;
            应用海域颜色(cfg.ID);

            捕鱼管理器.Instance?.切换海域(cfg.ID);

            On海域切换?.Invoke(cfg.ID);
            保存存档();
        }

        /// <summary>
        /// Falls back from the requested sea to the current sea, then to the first available sea,
        /// which is also written back as current. With no config at all, the colours are left
        /// unchanged.
        /// </summary>
        public void 应用海域颜色(string 海域ID)
        {
            海域配置 cfg = 获取海域配置(海域ID);
            if (cfg == null)
            {
                cfg = 获取当前海域配置();
            }

            if (cfg == null && 海域配置列表 != null && 海域配置列表.Count > 0)
            {
                // 兜底：海域 ID 未命中时，按顺序使用首个可用海域
                for (int i = 0; i < 海域配置列表.Count; i++)
                {
                    海域配置 候选 = 海域配置列表[i];
                    if (候选 == null || string.IsNullOrEmpty(候选.ID) || !海域在当前版本可用(候选.ID))
                    {
                        continue;
                    }

                    cfg = 候选;
                    if (存档数据 != null && 存档数据.捕鱼数据 != null)
                    {
                        存档数据.捕鱼数据.当前海域 = 候选.ID;
                    }
                    break;
                }
            }

            if (cfg == null)
            {
                // 没有任何可用海域配置时直接不刷新颜色
                return;
            }

            确保海洋材质实例();

            // Colours go onto the runtime material copy. SetMaterialDirty and SetMaterial on the
            // canvas renderer push the change to the UI renderer straight away.
            if (海洋背景 != null && 海洋背景.material != null)
            {
                Material mat = 海洋背景.material;
                mat.SetColor("_Color", cfg.背景主色);
                mat.SetColor("_DeepColor", cfg.背景深色);
                mat.SetColor("_ShallowColor", cfg.背景浅色);
                // Optional shader properties are set only when the material has them, so shaders
                // without them still work.
                if (mat.HasProperty("_CausticColor"))
                {
                    mat.SetColor("_CausticColor", Color.Lerp(cfg.背景浅色, Color.white, 0.35f));
                }
                // 按海域主色调整背景着色
                Color 调整亮度 = Color.Lerp(Color.white, cfg.背景主色, 0.55f);
                海洋背景.color = new Color(调整亮度.r, 调整亮度.g, 调整亮度.b, 海洋背景.color.a);
                海洋背景.SetMaterialDirty();
                海洋背景.SetVerticesDirty();
                海洋背景.canvasRenderer.SetMaterial(mat, (Texture)null);
            }

            if (海洋前景 != null && 海洋前景.material != null)
            {
                Material mat = 海洋前景.material;
                mat.SetColor("_Color", cfg.前景主色);
                mat.SetColor("_DeepColor", cfg.前景深色);
                if (mat.HasProperty("_RayColor"))
                {
                    mat.SetColor("_RayColor", Color.Lerp(cfg.前景主色, Color.white, 0.2f));
                }
                if (mat.HasProperty("_FogColor"))
                {
                    mat.SetColor("_FogColor", Color.Lerp(cfg.前景深色, cfg.背景深色, 0.5f));
                }
                // 按海域主色调整前景着色
                Color 调整亮度 = Color.Lerp(Color.white, cfg.前景主色, 0.45f);
                海洋前景.color = new Color(调整亮度.r, 调整亮度.g, 调整亮度.b, 海洋前景.color.a);
                // 强制刷新渲染
                海洋前景.SetMaterialDirty();
                海洋前景.SetVerticesDirty();
                海洋前景.canvasRenderer.SetMaterial(mat, (Texture)null);
            }
        }


    }
}

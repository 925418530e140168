/*
 * Runs the homestead animal-farming panel as a scene singleton. It repairs the farming save,
 * spawns one 动物行为 view per saved animal under a runtime container, and each frame ticks mood,
 * growth, water, hunger, produce and breeding from wall-clock timestamps. Players roll three
 * random cards paid in 简历, place bag fruit on the ground by click or long press, and inspect or
 * sell animals through popups. Animal views call back in for wander targets, fruit reservations,
 * eating and avoidance offsets. The save's animal list, the instance dictionary keyed by animal ID
 * and the fruit dictionary must stay in step, and most state changes end with 家园管理器 saving the
 * whole save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

namespace 家园系统
{
    /// <summary>
    /// 养殖系统管理器
    /// 这是养殖系统的核心管理模块，负责管理动物的生成、产物、投喂、成长等所有功能
    /// 就像一个"动物园管理员"，统筹管理所有动物的日常运营
    /// </summary>
    public class 养殖管理器 : MonoBehaviour
    {
        // ==================== 可在Inspector面板调整的参数 ====================
        [Min(1)] public int 三连抽简历消耗 = 18;         // 刷新抽取候选时消耗的简历数量
        /// <summary>
        /// Checked before each placement; on rebuild, saved fruit beyond this cap is cut from the
        /// end of the list.
        /// </summary>
        [Min(1)] public int 场上果实上限 = 50;           // 地面上最多可以放置的果实数量
        /// <summary>
        /// Long-press repeats use unscaled time and treat this as at least 0.05 s.
        /// </summary>
        [Min(0.05f)] public float 长按放置间隔 = 0.3f;   // 长按连续放置果实的间隔时间
        /// <summary>
        /// May be rewritten at runtime with the cards found under the draw panel when the slots are
        /// empty or none of them is a real card.
        /// </summary>
        public Transform[] 抽取项节点 = new Transform[3];   // 抽取界面的三个候选项节点

        public Vector2 地面果实尺寸 = new Vector2(54f, 54f); // 地面果实的显示尺寸
        /// <summary>
        /// Multiplied by 100 against the 0–100 hunger scale, so 0.7 means foraging starts below 70.
        /// </summary>
        [Range(0.1f, 1f)] public float 觅食饥饿阈值 = 0.7f;  // 动物饥饿值低于此阈值时会主动寻找食物
        /// <summary>
        /// Treated as at least 0.2 s and measured on the homestead timestamp clock.
        /// </summary>
        [Min(0.2f)] public float 场上果实上限提示冷却秒 = 1.2f; // 提示"果实已满"的冷却时间
        /// <summary>
        /// Tracked per animal and treated as at least 0.5 s.
        /// </summary>
        [Min(0.5f)] public float 缺水警告冷却秒 = 10f;    // 缺少水时的警告冷却时间

        [Header("配置")]
        public 动物配置[] 动物配置列表 = new 动物配置[5];
        /// <summary>
        /// Held at exactly five entries indexed by 动物产物类型 and filled with defaults at startup.
        /// </summary>
        public 动物产物配置[] 动物产物配置列表 = new 动物产物配置[5];

        private const int 家园货币转钻石倍率 = 5; // 家园币需要除以5才是实际钻石数

        // ==================== 引用系统 ====================
        /// <summary>单例实例，方便其他脚本调用这个模块</summary>
        public static 养殖管理器 Instance { get; private set; }

        /// <summary>
        /// Both properties read through 家园管理器 on every access and are null until the homestead save
        /// is loaded, which is why nearly every method checks them first.
        /// </summary>
        private 养殖区存档 当前养殖存档 => 家园管理器.Instance?.存档数据?.养殖数据;
        private 家园背包存档 当前背包存档 => 家园管理器.Instance?.存档数据?.背包数据;

        [Header("基础引用")]
        public GameObject 养殖面板;                 // 整个养殖系统的父级面板，控制整体显示/隐藏
        public RectTransform 养殖区边界;            // 动物活动的区域限制框，动物不能跑出这个范围
        public Transform 动物容器;                  // 所有动物实例的父容器

        [Header("抽取流程")]
        public Button 购买入口按钮;                 // 打开抽取界面的按钮
        [Header("购买入口显示（手动拖拽）")]
        public Image 购买入口简历图标;
        public TextMeshProUGUI 购买入口简历数量文本;
        public GameObject 抽动物面板;               // 三选一抽取界面
        public Button 抽取面板取消按钮;             // 关闭抽取界面的按钮
        public Button 抽取面板刷新按钮;             // 刷新/重新随机抽取选项
        public TextMeshProUGUI 抽取面板刷新费用文本; // 显示刷新消耗简历数量

        [Header("抽取文本样式")]
        public TMP_FontAsset 抽取面板字体;                 // 养殖抽取界面使用的文字字体

        [Header("动物属性框")]
        public GameObject 动物属性框;              // 点击动物后弹出的详情框
        public TextMeshProUGUI 属性框名称文本;      // 动物名字
        public TextMeshProUGUI 属性框品质文本;      // 动物品质
        public TextMeshProUGUI 属性框描述文本;      // 动物描述
        public Transform 属性框立绘容器;            // 动物图片容器
        public Button 属性框出售按钮;               // 出售这只动物的按钮
        public Button 属性框取消按钮;               // 关闭详情框的按钮
        public GameObject 出售确认面板;             // Inspector 可手动直接拖动到此面板
        public TextMeshProUGUI 出售确认标题文本;
        public TextMeshProUGUI 出售确认描述文本;
        public Button 出售确认确认按钮;
        public Button 出售确认取消按钮;

        [Header("公共UI")]
        public TextMeshProUGUI 容量文本;            // 显示 当前数量/总容量
        public Button 扩容按钮;                     // 扩大动物栏的按钮
        public TextMeshProUGUI 扩容费用文本;        // 显示下一次扩容需要的钻石

        [Header("动物生成")]
        public GameObject 动物预制体;               // 通用动物预制体模板

        [Header("投喂系统")]
        public RectTransform 果实投喂层;            // 地面果实的显示层
        public GameObject 果实掉落预制体;           // 放在地面上的果实物体
        public GameObject 动物产物掉落预制体;       // 动物生产的产物掉落物（备用）
        public GameObject 粪便掉落预制体;           // 粪便掉落物（备用）

        [Header("特效")]
        public GameObject 粪便飞行预制体;           // 粪便飞向种植槽的特效
        public Transform 特效容器;                  // 特效和飘字的存放位置
        public AudioClip 动物抽取音效;              // 抽到动物时播放的音效
        public AudioClip 吃果实音效;                // 动物吃下果实时播放的音效
        public Sprite 水资源图标;                   // 水资源消耗飘字使用的图标

        // ==================== 品质描边颜色 ====================
        // 不同品质对应不同颜色，一看就知道稀有度
        public static readonly Color[] 品质描边色 = new Color[]
        {
            new Color(1f, 1f, 1f, 0.6f),    // 1级 白色
            new Color(0.4f, 0.9f, 0.4f, 1f), // 2级 绿色
            new Color(0.4f, 0.6f, 1f, 1f),   // 3级 蓝色
            new Color(0.7f, 0.4f, 1f, 1f),   // 4级 紫色
            new Color(1f, 0.6f, 0.2f, 1f),   // 5级 橙色
            new Color(1f, 0.3f, 0.3f, 1f),   // 6级 红色
            new Color(1f, 0.85f, 0.2f, 1f)   // 7级 金色
        };

        // ==================== 扩容 ====================
        private const long 扩容起始钻石费用 = 20000L;
        /// <summary>
        /// A capacity at or above this makes 获取扩容费用 return −1, which disables the expand button.
        /// </summary>
        private const int 扩容最大容量 = 50;

        // ==================== 词条系统（动物的特殊能力） ====================
        private const string 词条_普通 = "trait_normal";       // 普通，没有特殊能力
        private const string 词条_大胃王 = "trait_big_eater";    // 大胃王，饿得快但产币也多
        private const string 词条_多产 = "trait_prolific";      // 多产，产物间隔缩短
        private const string 词条_金闪闪 = "trait_golden";       // 金闪闪，目前预留
        private const string 词条_耐饿 = "trait_resilient";     // 耐饿，饥饿值下降更慢
        private const string 词条_亲人 = "trait_friendly";       // 亲人，和同类相处更容易涨心情
        /// <summary>
        /// Weighted pool for draws and breeding: 词条_普通 fills 3 of 8 slots, so a roll is Normal
        /// 37.5% of the time and each other trait 12.5%.
        /// </summary>
        private static readonly string[] 动物随机词条库 = new string[]
        {
            词条_普通, 词条_普通, 词条_普通, 词条_大胃王,
            词条_多产, 词条_金闪闪, 词条_耐饿, 词条_亲人
        };

        // 每个词条在抽卡界面显示的颜色
        public static readonly Dictionary<string, string> 词条颜色 = new Dictionary<string, string>
        {
            {词条_普通, "#91A6CA"},
            {词条_大胃王, "#FF7A59"},
            {词条_多产, "#59FF85"},
            {词条_金闪闪, "#FFD700"},
            {词条_耐饿, "#59CAFF"},
            {词条_亲人, "#FF59D3"}
        };

        // ==================== 运行时数据 ====================
        private readonly Dictionary<string, 动物行为> _动物实例 = new Dictionary<string, 动物行为>();  // 动物ID -> 动物行为
        /// <summary>
        /// Keyed by save ID and must mirror the save list, since placement, avoidance, sorting and
        /// breeding distance read live positions from these views.
        /// </summary>
        private readonly List<抽取候选数据> _当前候选 = new List<抽取候选数据>();                        // 抽卡界面显示的候选动物
        private readonly List<抽取项视图> _抽取项视图列表 = new List<抽取项视图>();                        // 抽卡界面的UI组件缓存
        /// <summary>
        /// Keyed by fruit ID and kept in step with the save's fruit list; eating removes from both.
        /// </summary>
        private readonly Dictionary<string, 投喂果实实例> _投喂果实实例字典 = new Dictionary<string, 投喂果实实例>(); // 果实ID -> 果实实例
        private readonly Dictionary<int, Texture2D> _果实光标缓存 = new Dictionary<int, Texture2D>();       // 果实光标纹理缓存
        private readonly List<动物行为> _动物层级排序缓存 = new List<动物行为>();                            // 用于排序的临时列表，避免频繁创建
        /// <summary>
        /// Reservations expire on the homestead timestamp clock; expired ones are pruned every
        /// frame and also on lookup.
        /// </summary>
        private readonly Dictionary<string, (string 动物ID, double 预约到期时间戳)> _投喂目标预约字典 = new Dictionary<string, (string, double)>(); // 果实被哪个动物预约了
        /// <summary>
        /// IDs whose position changed since the last write; the whole set is cleared when the batch
        /// save runs.
        /// </summary>
        private readonly HashSet<string> _动物位置脏集合 = new HashSet<string>();                           // 需要保存位置的动物ID
        private readonly Dictionary<string, double> _动物缺水提示时间戳 = new Dictionary<string, double>(); // 每只动物的缺水警告冷却时间
        private readonly List<RaycastResult> _指针射线结果缓存 = new List<RaycastResult>(24);           // 射线检测结果缓存，避免GC

        private const double 投喂目标预约时长秒 = 8d; // 果实被预约后8秒内其他动物不能吃
        private const float 动物位置批量保存间隔秒 = 30f; // 每30秒批量保存一次动物位置
        private const float 属性框刷新间隔秒 = 1f; // 属性框信息每1秒刷新一次
        /// <summary>
        /// Empty when no attribute box is open; the once-per-second refresh reads it to redraw the
        /// box.
        /// </summary>
        private string _当前详情动物ID = string.Empty; // 当前打开的属性框里的动物ID
        private string _待确认出售动物ID = string.Empty; // 等待玩家确认出售的动物ID
        private int _当前光标果实索引 = -1; // 当前选中的果实索引
        private bool _已修复动物位置; // 标记是否已经修复过一次动物位置（确保只修复一次）
        private float _动物位置批量保存计时; // 距离上次批量保存过去的时间
        /// <summary>
        /// Starting far in the past lets the first full-field tip show at once.
        /// </summary>
        private double _上次场上果实上限提示时间戳 = -9999d; // 上次显示"果实已满"提示的时间
        private float _下次长按放置时间; // 长按连续放置控制：到了这个时间才能放下一个果实
        private float _属性框刷新计时; // 距离上次刷新属性框过去的时间
        /// <summary>
        /// Fetched lazily from 养殖区边界 and cleared when clamping falls back to a different rect.
        /// </summary>
        private PolygonCollider2D _行动范围碰撞体; // 行动范围的多边形碰撞体
        private bool _当前启用果实光标; // 当前是否显示果实光标
        private Texture2D _当前光标纹理; // 当前使用的光标纹理
        /// <summary>
        /// Static, so all instances share one loaded placeholder sprite.
        /// </summary>
        private static Sprite _默认UI占位图标; // 没有图标时使用的占位图

        // ==================== 心情与繁衍系统 ====================
        private const float 心情自然衰减每分钟 = 2f; // 心情每分钟自然下降的数值
        /// <summary>
        /// Accumulates frame time and is reset to zero at each breeding check.
        /// </summary>
        private float _繁衍判定计时; // 距离上次繁衍判定过去的时间
        private const float 繁衍判定间隔秒 = 5f; // 每5秒检查一次是否满足繁衍条件

        // ==================== 本地化辅助方法 ====================
        private static string L(string key, string fallback)
        {
            // Thin wrapper passing a key and the literal fallback written beside it to 家园本地化.取.
            return 家园本地化.取(key, fallback);
        }

        private static string LF(string key, string fallback, params object[] args)
        {
            // Same as L but hands format arguments to 家园本地化.格式, so fallbacks such as "x{0}"
            // receive the values that follow them.
            return 家园本地化.格式(key, fallback, args);
        }

        private string 动物名(动物类型 type, string fallback)
        {
            // The key is built from the enum member's name, so renaming a 动物类型 member changes
            // which localization entry is looked up.
            return L($"家园_动物_{type}", fallback);
        }

        // ==================== 词条名称辅助方法 ====================
        /// <summary>把词条（包括旧存档中的中文写法）规范为统一的词条标识</summary>
        private string 规范化词条(string trait)
        {
            // Blank or null traits count as Normal. The stored identifiers and the older Chinese
            // spellings map to the same constants, and unknown text also becomes 词条_普通, so every
            // branch returns one of the six trait constants.
            if (string.IsNullOrWhiteSpace(trait))
            {
                return 词条_普通;
            }

            switch (trait.Trim())
            {
                case 词条_普通:
                case "普通":
                    return 词条_普通;
                case 词条_大胃王:
                case "大胃王":
                    return 词条_大胃王;
                case 词条_多产:
                case "多产的":
                    return 词条_多产;
                case 词条_金闪闪:
                case "金闪闪":
                    return 词条_金闪闪;
                case 词条_耐饿:
                case "耐饿的":
                    return 词条_耐饿;
                case 词条_亲人:
                case "亲人的":
                    return 词条_亲人;
                default:
                    return 词条_普通;
            }
        }

        /// <summary>获取词条的本地化名称</summary>
        private string 词条名(string trait)
        {
            // Normalizes first, so legacy spellings share the label of their canonical trait;
            // anything not listed, including 词条_普通, gets the Normal label.
            switch (规范化词条(trait))
            {
                case 词条_大胃王: return L("家园新版_养殖_词条_大胃王", "Big Eater");
                case 词条_多产: return L("家园新版_养殖_词条_多产的", "Prolific");
                case 词条_金闪闪: return L("家园新版_养殖_词条_金闪闪", "Golden");
                case 词条_耐饿: return L("家园新版_养殖_词条_耐饿的", "Resilient");
                case 词条_亲人: return L("家园新版_养殖_词条_亲人的", "Friendly");
                default: return L("家园新版_养殖_词条_普通", "Normal");
            }
        }

        /// <summary>清理并修复动物存档数据（防止数据损坏导致异常）</summary>
        private int 清理并修复动物存档()
        {
            // Returns the animal count after repair; callers use it for capacity checks and the
            // capacity label, so it runs before purchases, creation and UI refreshes.
            养殖区存档 存档 = 当前养殖存档;
            if (存档 == null)
            {
                return 0;
            }
            // A missing list is replaced with an empty one without saving, and zero is returned.
            if (存档.动物列表 == null)
            {
                存档.动物列表 = new List<动物存档>();
                return 0;
            }

            bool 是否改动 = false;
            HashSet<string> 已有ID = new HashSet<string>();
            // Walks backward so RemoveAt does not shift entries still waiting to be visited.
            for (int i = 存档.动物列表.Count - 1; i >= 0; i--)
            {
                动物存档 动物 = 存档.动物列表[i];
                if (动物 == null)
                {
                    存档.动物列表.RemoveAt(i);
                    是否改动 = true;
                    continue;
                }

                // A blank ID, or one already seen earlier in this pass, gets a fresh 32-character
                // hex GUID; because the walk starts at the end, the entry keeping the old ID is
                // the later one in the list.
                if (string.IsNullOrWhiteSpace(动物.唯一ID) || !已有ID.Add(动物.唯一ID))
                {
                    动物.唯一ID = Guid.NewGuid().ToString("N");
                    是否改动 = true;
                    已有ID.Add(动物.唯一ID);
                }

                // Quality at or below zero becomes 1; values above 7 are left as stored here and
                // clamped only where they are displayed.
                if (动物.品质 <= 0)
                {
                    动物.品质 = 1;
                    是否改动 = true;
                }

                // Traits are rewritten to their canonical constant so comparisons elsewhere can
                // use plain equality.
                string 修复后词条 = 规范化词条(动物.词条);
                if (!string.Equals(修复后词条, 动物.词条, StringComparison.Ordinal))
                {
                    动物.词条 = 修复后词条;
                    是否改动 = true;
                }
            }

            // A capacity below 1 is reset to 5.
            if (存档.动物栏容量 < 1)
            {
                存档.动物栏容量 = 5;
                是否改动 = true;
            }

            // Saves only when something changed, so a clean save costs just the scan.
            if (是否改动)
            {
                家园管理器.Instance?.保存存档();
            }

            return 存档.动物列表.Count;
        }

        // ==================== Unity生命周期方法 ====================

        // Awake：最早被调用的方法，用于初始化单例
        private void Awake()
        {
            // The first instance claims the static Instance; a later duplicate destroys only this
            // component, leaving its GameObject alive.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(this);
            }
        }

        // Start：游戏开始时调用，用于绑定UI按钮和初始化数据
        private void Start()
        {
            // Binding comes before defaults, and the save repair comes before rebuilding views, so
            // duplicate IDs are renamed before they become keys in the instance dictionary.
            自动绑定引用();
            初始化默认配置();
            清理并修复动物存档();
            绑定事件();
            关闭所有弹窗();

            // Views are built only when a save exists; 刷新UI runs either way and does nothing
            // without one.
            if (当前养殖存档 != null)
            {
                重建所有动物实例();
                重建投喂果实实例();
            }
            刷新UI();
        }

        // OnEnable：GameObject被激活时调用
        private void OnEnable()
        {
            // Unity calls OnEnable before Start on the first activation, so binding runs twice
            // then; 绑定事件 removes each listener before adding it, which keeps the second pass from
            // doubling clicks.
            自动绑定引用();
            初始化默认配置();
            清理并修复动物存档();
            绑定事件();
            // A draw panel left visible with no candidates would show empty or stale cards, so it
            // is hidden instead.
            if (抽动物面板 != null && 抽动物面板.activeSelf && _当前候选.Count == 0)
            {
                抽动物面板.SetActive(false);
            }
        }

        // Update：每帧调用，用于处理输入和更新动物状态
        private void Update()
        {
            // Nothing is ticked until the homestead save is loaded.
            if (当前养殖存档 == null)
            {
                return;
            }

            // When visuals are off, input and the fruit cursor stop and the cursor is reset, but
            // the simulation, reservation cleanup and batched saving still run every frame.
            bool 可播放视觉 = 家园管理器.可播放家园视觉表现();
            if (可播放视觉)
            {
                处理行动范围投喂输入();
                更新果实光标();
            }
            else
            {
                恢复默认光标();
            }

            更新动物金币积攒();
            清理过期投喂目标预约();
            if (可播放视觉)
            {
                更新投喂果实视觉();
            }
            批量保存动物位置();

            // Position repair runs once, on the first frame the action area reports a rect larger
            // than 10 by 10.
            if (!_已修复动物位置 && 行动范围有效())
            {
                修复动物位置到有效范围();
            }

            // 动物层级需要刷新时，按Y坐标重新排序
            if (可播放视觉 && _动物层级已脏)
            {
                // Re-sorting is throttled to once per 0.2 s of accumulated frame time while the
                // dirty flag is set.
                _层级排序计时 += Time.deltaTime;
                if (_层级排序计时 >= 0.2f)
                {
                    _层级排序计时 = 0f;
                    刷新动物显示层级();
                }
            }

            if (可播放视觉)
            {
                // Unscaled time keeps the popup, entry cost and refresh cost labels updating once
                // per second even when the time scale is zero.
                _属性框刷新计时 += Time.unscaledDeltaTime;
                if (_属性框刷新计时 >= 属性框刷新间隔秒)
                {
                    _属性框刷新计时 = 0f;
                    刷新购买入口简历提示();
                    刷新抽取面板刷新费用显示();
                    刷新当前打开动物属性框();
                }
            }
        }

        // OnDestroy：对象销毁时调用，清理资源
        private void OnDestroy()
        {
            // Pending dragged positions are written once on destruction, since the 30-second batch
            // timer stops with the component.
            恢复默认光标();
            if (_动物位置脏集合.Count > 0)
            {
                家园管理器.Instance?.保存存档();
            }
        }

        // ==================== 引用绑定方法 ====================
        /// <summary>自动绑定所有必要的组件引用（按路径或名称查找）</summary>
        private void 自动绑定引用()
        {
            // 绑定养殖面板（如果没设置，就用自己）
            if (养殖面板 == null)
            {
                养殖面板 = gameObject;
            }

            // 绑定养殖区边界（动物活动范围）
            if (养殖区边界 == null)
            {
                // Fixed paths are tried from most specific to least, then a recursive name search;
                // the first hit wins, so an outer 养殖范围 is used only when no 行动范围 is found on the
                // paths before it.
                养殖区边界 = 查找节点<RectTransform>("Viewport/Content/养殖范围/行动范围");
            }
            if (养殖区边界 == null)
            {
                养殖区边界 = 查找节点<RectTransform>("Viewport/Content/养殖范围");
            }
            if (养殖区边界 == null)
            {
                养殖区边界 = 查找节点<RectTransform>("养殖范围/行动范围");
            }
            if (养殖区边界 == null)
            {
                养殖区边界 = 查找节点<RectTransform>("养殖范围");
            }
            if (养殖区边界 == null)
            {
                var 行动范围 = 递归查找节点(transform, "行动范围", "养殖范围");
                if (行动范围 != null)
                {
                    养殖区边界 = 行动范围.GetComponent<RectTransform>();
                }
            }
            // 获取养殖区的碰撞体（用于判断动物是否在区域内）
            if (养殖区边界 != null && _行动范围碰撞体 == null)
            {
                // A polygon collider on the area gives the exact walkable shape; without one the
                // area's rect is used.
                _行动范围碰撞体 = 养殖区边界.GetComponent<PolygonCollider2D>();
            }

            // 绑定果实投喂层（地面果实显示区域）
            if (果实投喂层 == null)
            {
                果实投喂层 = 查找节点<RectTransform>("Viewport/Content/养殖范围/果实投喂层");
            }
            if (果实投喂层 == null)
            {
                var 果实层 = 递归查找节点(transform, "果实投喂层");
                if (果实层 != null)
                {
                    果实投喂层 = 果实层.GetComponent<RectTransform>();
                }
            }

            // 尝试加载掉落预制体
            尝试加载掉落预制体();

            // 绑定购买入口按钮
            if (购买入口按钮 == null)
            {
                var 购买按钮Tf = transform.Find("Viewport/Content/养殖范围/购买NPC/购买按钮");
                if (购买按钮Tf != null)
                {
                    // 获取或添加按钮 adds a Button when the node has none, so a plain image node still
                    // becomes clickable.
                    购买入口按钮 = 获取或添加按钮(购买按钮Tf.gameObject);
                }
            }
            if (购买入口按钮 == null)
            {
                // The recursive search also accepts any node whose name merely contains 购买 when no
                // exact name exists.
                var 购买按钮Search = 递归查找节点(transform, "购买按钮", "购买");
                if (购买按钮Search != null)
                {
                    购买入口按钮 = 获取或添加按钮(购买按钮Search.gameObject);
                }
            }

            // 绑定抽取面板
            if (抽动物面板 == null)
            {
                var 抽动物Tf = transform.Find("抽动物");
                if (抽动物Tf != null)
                {
                    抽动物面板 = 抽动物Tf.gameObject;
                }
            }
            if (抽动物面板 == null)
            {
                var 抽动物Search = 递归查找节点(transform, "抽动物");
                if (抽动物Search != null)
                {
                    抽动物面板 = 抽动物Search.gameObject;
                }
            }

            // 绑定抽取面板取消按钮
            if (抽取面板取消按钮 == null && 抽动物面板 != null)
            {
                // Searched only within the draw panel, so close buttons elsewhere are not picked
                // up.
                抽取面板取消按钮 = 查找命名按钮组件(抽动物面板.transform, "放弃", "取消", "关闭");
            }

            // 绑定刷新按钮
            自动绑定抽取刷新按钮();

            // 绑定属性框
            if (动物属性框 == null)
            {
                var 属性框Tf = transform.Find("动物属性框");
                if (属性框Tf != null)
                {
                    动物属性框 = 属性框Tf.gameObject;
                }
            }
            if (动物属性框 == null)
            {
                var 属性框Search = 递归查找节点(transform, "动物属性框");
                if (属性框Search != null)
                {
                    动物属性框 = 属性框Search.gameObject;
                }
            }

            // 绑定特效容器
            if (特效容器 == null)
            {
                // Effects default to the fruit layer so flying manure and floating text share its
                // space, or to this transform when that layer is missing.
                特效容器 = 果实投喂层 != null ? 果实投喂层 : transform;
            }

            // The remaining steps depend on the panels found above; the two label refreshes come
            // last so they can use the cost text just bound.
            准备运行时动物容器();
            自动绑定公共UI引用();
            初始化抽取项视图();
            初始化动物属性框引用();
            刷新购买入口简历提示();
            刷新抽取面板刷新费用显示();
        }

        /// <summary>更新购买入口上显示的简历数量</summary>
        private void 刷新购买入口简历提示()
        {
            // Returns early only when both entry widgets are unbound.
            if (购买入口简历图标 == null && 购买入口简历数量文本 == null)
            {
                return;
            }

            // The entry shows the refresh cost 三连抽简历消耗 (at least 1), tinted red when the player's
            // 简历 count is below it; a missing GamePlay or resource object counts as zero.
            int 购买消耗 = Mathf.Max(1, 三连抽简历消耗);
            int 当前简历 = Mathf.Max(0, GamePlay.Instance?.资源?.简历 ?? 0);

            // 图标被隐藏时重新显示
            if (购买入口简历图标 != null && !购买入口简历图标.gameObject.activeSelf)
            {
                购买入口简历图标.gameObject.SetActive(true);
            }
            if (购买入口简历数量文本 != null)
            {
                if (!购买入口简历数量文本.gameObject.activeSelf)
                {
                    购买入口简历数量文本.gameObject.SetActive(true);
                }

                购买入口简历数量文本.richText = true;
                string 颜色 = 当前简历 >= 购买消耗 ? "#FFFFFF" : "#FF8D8D";
                购买入口简历数量文本.text = $"<color={颜色}>{LF("家园新版_养殖_购买入口_简历数量", "x{0}", 购买消耗)}</color>";
            }
        }

        private void 尝试加载掉落预制体()
        {
        }

        /// <summary>根据路径查找指定类型的组件</summary>
        private T 查找节点<T>(string path) where T : Component
        {
            // Transform.Find resolves the path relative to this transform and does not search
            // deeper than the path says.
            var tf = transform.Find(path);
            return tf != null ? tf.GetComponent<T>() : null;
        }

        /// <summary>获取或添加按钮组件</summary>
        private Button 获取或添加按钮(GameObject go)
        {
            if (go == null)
            {
                return null;
            }

            var 按钮 = go.GetComponent<Button>();
            if (按钮 == null)
            {
                按钮 = go.AddComponent<Button>();
            }

            return 按钮;
        }

        /// <summary>递归查找名称匹配的节点（支持精确匹配和模糊匹配）</summary>
        private Transform 递归查找节点(Transform root, params string[] 名称列表)
        {
            // Two depth-first preorder passes: the first wants a case-insensitive exact name, the
            // second accepts any name containing a keyword, and the root itself is tested too.
            // Children are pushed in reverse so the first child is popped first; with root R and
            // children A then B, all of A's subtree is searched before B.
            if (root == null || 名称列表 == null || 名称列表.Length == 0)
            {
                return null;
            }

            // 第一轮：精确匹配
            var 栈 = new Stack<Transform>();
            栈.Push(root);
            while (栈.Count > 0)
            {
                var 当前 = 栈.Pop();
                if (当前 == null)
                {
                    continue;
                }
                string 当前名 = 当前.name ?? string.Empty;
                foreach (var 名称 in 名称列表)
                {
                    if (!string.IsNullOrEmpty(名称) && string.Equals(当前名, 名称, StringComparison.OrdinalIgnoreCase))
                    {
                        return 当前;
                    }
                }
                for (int i = 当前.childCount - 1; i >= 0; i--)
                {
                    栈.Push(当前.GetChild(i));
                }
            }

            // 第二轮：模糊匹配（名称包含关键词）
            栈.Push(root);
            while (栈.Count > 0)
            {
                var 当前 = 栈.Pop();
                if (当前 == null)
                {
                    continue;
                }
                string 当前名 = 当前.name ?? string.Empty;
                foreach (var 名称 in 名称列表)
                {
                    // Reached only after no exact match exists anywhere in the tree, so a loose
                    // match never wins over an exact one in another branch.
                    if (!string.IsNullOrEmpty(名称) && 当前名.IndexOf(名称, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return 当前;
                    }
                }
                for (int i = 当前.childCount - 1; i >= 0; i--)
                {
                    栈.Push(当前.GetChild(i));
                }
            }
            return null;
        }

        private Transform 查找子节点(Transform root, params string[] 名称列表)
        {
            // Tries direct path lookups under root in the order given; empty names are skipped and
            // null means none matched.
            if (root == null)
            {
                return null;
            }

            if (名称列表 != null)
            {
                foreach (var 名称 in 名称列表)
                {
                    if (string.IsNullOrEmpty(名称))
                    {
                        continue;
                    }
                    var 节点 = root.Find(名称);
                    if (节点 != null)
                    {
                        return 节点;
                    }
                }
            }

            return null;
        }

        private TextMeshProUGUI 查找文本组件(Transform root, params string[] 名称列表)
        {
            // Falls back to the first TextMeshProUGUI under root, including inactive ones and root
            // itself, when no named child carries one.
            var 节点 = 查找子节点(root, 名称列表);
            if (节点 != null)
            {
                var 文本 = 节点.GetComponent<TextMeshProUGUI>();
                if (文本 != null)
                {
                    return 文本;
                }
            }

            return root != null ? root.GetComponentInChildren<TextMeshProUGUI>(true) : null;
        }

        private Button 查找按钮组件(Transform root, params string[] 名称列表)
        {
            var 节点 = 查找子节点(root, 名称列表);
            return 节点 != null ? 获取或添加按钮(节点.gameObject) : null;
        }

        private Toggle 查找开关组件(Transform root, params string[] 名称列表)
        {
            var 节点 = 查找子节点(root, 名称列表);
            return 节点 != null ? 节点.GetComponent<Toggle>() : null;
        }

        private T 查找命名节点组件<T>(Transform root, params string[] 名称列表) where T : Component
        {
            var 节点 = 递归查找节点(root, 名称列表);
            return 节点 != null ? 节点.GetComponent<T>() : null;
        }

        private Button 查找命名按钮组件(Transform root, params string[] 名称列表)
        {
            var 节点 = 递归查找节点(root, 名称列表);
            return 节点 != null ? 获取或添加按钮(节点.gameObject) : null;
        }

        /// <summary>绑定养殖系统需要的公共UI引用（容量显示、扩容按钮、扩容费用）</summary>
        private void 自动绑定公共UI引用()
        {
            // Searches under the farming panel, which defaults to this GameObject; names run from
            // exact to generic because the recursive search also accepts substrings.
            Transform root = 养殖面板 != null ? 养殖面板.transform : transform;

            if (容量文本 == null)
            {
                容量文本 = 查找命名节点组件<TextMeshProUGUI>(root, "容量文本", "容量", "动物栏容量", "栏位容量");
            }

            if (扩容费用文本 == null)
            {
                扩容费用文本 = 查找命名节点组件<TextMeshProUGUI>(root, "扩容费用文本", "扩容费用", "升级费用");
            }

            if (扩容按钮 == null)
            {
                扩容按钮 = 查找命名按钮组件(root, "扩容按钮", "扩容", "升级按钮");
            }
        }

        private void 准备运行时动物容器()
        {
            // The container is created on demand as a child named __运行时动物容器__ and found again by
            // that name, so repeated calls reuse it.
            Transform 容器父节点 = 养殖区边界 != null ? 养殖区边界 : transform;
            if (动物容器 == null)
            {
                var 已存在 = 容器父节点.Find("__运行时动物容器__") as RectTransform;
                if (已存在 == null)
                {
                    var 运行时容器对象 = new GameObject("__运行时动物容器__", typeof(RectTransform));
                    已存在 = 运行时容器对象.GetComponent<RectTransform>();
                    已存在.SetParent(容器父节点, false);
                    已存在.anchorMin = Vector2.zero;
                    已存在.anchorMax = Vector2.one;
                    已存在.offsetMin = Vector2.zero;
                    已存在.offsetMax = Vector2.zero;
                }

                动物容器 = 已存在;
            }

            // The container is forced under the action area and stretched to fill it, so animals
            // live in the same rect that placement and clamping work against.
            if (养殖区边界 != null && 动物容器.parent != 养殖区边界)
            {
                动物容器.SetParent(养殖区边界, false);
            }

            if (动物容器 is RectTransform 动物容器Rect)
            {
                动物容器Rect.anchorMin = Vector2.zero;
                动物容器Rect.anchorMax = Vector2.one;
                动物容器Rect.offsetMin = Vector2.zero;
                动物容器Rect.offsetMax = Vector2.zero;
            }
        }

        private List<Transform> 收集抽取候选项节点()
        {
            List<Transform> 结果 = new List<Transform>();
            if (抽动物面板 == null)
            {
                return 结果;
            }

            // 遍历抽动物面板的直接子节点，收集候选项节点
            Transform 抽取面板 = 抽动物面板.transform;
            // Only direct children of the draw panel are considered as cards.
            for (int i = 0; i < 抽取面板.childCount; i++)
            {
                var 子节点 = 抽取面板.GetChild(i);
                if (是抽取候选项节点(子节点))
                {
                    结果.Add(子节点);
                }
            }

            return 结果;
        }

        private bool 是抽取候选项节点(Transform 节点)
        {
            if (节点 == null)
            {
                return false;
            }

            // Nodes whose name starts with 刷新 are excluded first, so the refresh button never
            // becomes a card even with a 名称 child; then a 购买 or 名称 child marks a card, and a 抽取项
            // name prefix is the last test.
            string 名称 = 节点.name;
            if (名称 == "刷新" || 名称.StartsWith("刷新"))
            {
                return false;
            }

            if (节点.Find("购买") != null || 节点.Find("名称") != null)
            {
                return true;
            }

            return 名称.StartsWith("抽取项");
        }

        private void 初始化抽取项视图()
        {
            // Inspector slots are kept when at least one is a real card, and slots that are not
            // cards are replaced by the card found at the same index among the panel's children;
            // when none qualify the whole array is rebuilt from the panel.
            _抽取项视图列表.Clear();
            if (抽动物面板 == null)
            {
                return;
            }

            bool 需要重建列表 = 抽取项节点 == null || 抽取项节点.Length == 0;
            if (!需要重建列表)
            {
                bool 全部不是候选项 = true;
                var 已检查节点数量 = 抽取项节点.Length;
                for (int i = 0; i < 已检查节点数量; i++)
                {
                    if (是抽取候选项节点(抽取项节点[i]))
                    {
                        全部不是候选项 = false;
                        break;
                    }
                }
                需要重建列表 = 全部不是候选项;
            }

            List<Transform> 收集到的候选节点 = 收集抽取候选项节点();
            if (需要重建列表)
            {
                抽取项节点 = 收集到的候选节点.ToArray();
            }
            else
            {
                // Inspector里配置的节点不是候选项时，尝试用查找到的替换
                var 已检查节点数量 = 抽取项节点.Length;
                for (int i = 0; i < 已检查节点数量; i++)
                {
                    var 节点 = 抽取项节点[i];
                    if (是抽取候选项节点(节点))
                    {
                        continue;
                    }

                    if (i < 收集到的候选节点.Count)
                    {
                        抽取项节点[i] = 收集到的候选节点[i];
                    }
                }
            }

            // Only slots passing the card test produce views, so view order follows the surviving
            // slots and view i shows candidate i.
            for (int 轮槽位 = 0; 轮槽位 < 抽取项节点.Length; 轮槽位++)
            {
                var 节点 = 抽取项节点[轮槽位];
                if (!是抽取候选项节点(节点))
                {
                    continue;
                }

                var 视图 = 创建抽取项视图(节点);
                if (视图 != null)
                {
                    _抽取项视图列表.Add(视图);
                }
            }
        }

        private 抽取项视图 创建抽取项视图(Transform 节点)
        {
            if (节点 == null)
            {
                return null;
            }

            // Fields come from direct child names; text lookups fall back to the first text under
            // the card, while missing buttons stay null.
            var 视图 = new 抽取项视图();
            视图.根节点 = 节点;
            视图.名称文本 = 查找文本组件(节点, "名称", "标题");
            视图.描述文本 = 查找文本组件(节点, "动物描述", "描述");
            视图.立绘容器 = 查找子节点(节点, "立绘容器", "立绘");
            视图.购买按钮 = 查找按钮组件(节点, "购买", "确认");
            视图.放弃按钮 = 查找按钮组件(节点, "放弃", "取消");
            return 视图;
        }

        private bool 确保抽取项视图已就绪()
        {
            // Returns true once any view exists; otherwise reinitializes, and as a last resort
            // builds views straight from the panel's card children and stores those as the slots.
            if (_抽取项视图列表.Count > 0)
            {
                return true;
            }

            if (抽动物面板 == null)
            {
                return false;
            }

            初始化抽取项视图();
            if (_抽取项视图列表.Count > 0)
            {
                return true;
            }

            var 候选节点 = 收集抽取候选项节点();
            var 已检查节点数量 = 候选节点.Count;
            for (int i = 0; i < 已检查节点数量; i++)
            {
                var 视图 = 创建抽取项视图(候选节点[i]);
                if (视图 != null)
                {
                    _抽取项视图列表.Add(视图);
                }
            }

            if (候选节点.Count > 0)
            {
                抽取项节点 = 候选节点.ToArray();
            }

            return _抽取项视图列表.Count > 0;
        }

        private void 初始化动物属性框引用()
        {
            // Fills only fields left empty in the Inspector, using direct child names under the
            // popup, then binds the sale confirmation panel.
            if (动物属性框 == null)
            {
                return;
            }

            if (属性框名称文本 == null)
            {
                属性框名称文本 = 动物属性框.transform.Find("名称")?.GetComponent<TextMeshProUGUI>();
            }

            if (属性框品质文本 == null)
            {
                属性框品质文本 = 动物属性框.transform.Find("品质")?.GetComponent<TextMeshProUGUI>();
            }

            if (属性框描述文本 == null)
            {
                属性框描述文本 = 动物属性框.transform.Find("动物描述")?.GetComponent<TextMeshProUGUI>();
            }

            if (属性框立绘容器 == null)
            {
                属性框立绘容器 = 动物属性框.transform.Find("立绘容器");
            }

            if (属性框出售按钮 == null)
            {
                属性框出售按钮 = 获取或添加按钮(动物属性框.transform.Find("出售")?.gameObject);
            }

            if (属性框取消按钮 == null)
            {
                属性框取消按钮 = 获取或添加按钮(动物属性框.transform.Find("取消")?.gameObject);
            }

            初始化出售确认引用();
        }

        private void 初始化出售确认引用()
        {
            if (出售确认面板 == null)
            {
                // Searched recursively from this transform, so the confirmation panel may sit
                // anywhere under the farming object.
                Transform 搜索结果 = 递归查找节点(transform, "出售确认面板", "出售确认", "确认出售", "二次确认");
                if (搜索结果 != null)
                {
                    出售确认面板 = 搜索结果.gameObject;
                }
            }

            if (出售确认面板 == null)
            {
                return;
            }

            if (出售确认标题文本 == null)
            {
                出售确认标题文本 = 查找命名节点组件<TextMeshProUGUI>(出售确认面板.transform, "标题", "标题文本", "出售确认标题");
            }

            if (出售确认描述文本 == null)
            {
                出售确认描述文本 = 查找命名节点组件<TextMeshProUGUI>(出售确认面板.transform, "描述", "描述文本", "出售确认描述");
            }

            if (出售确认确认按钮 == null)
            {
                出售确认确认按钮 = 查找命名按钮组件(出售确认面板.transform, "确认", "是", "出售");
            }

            if (出售确认取消按钮 == null)
            {
                出售确认取消按钮 = 查找命名按钮组件(出售确认面板.transform, "取消", "否", "关闭");
            }

            // The panel is reset to identity scale and rotation, stretched over its parent, and
            // pulled back to z = 0 when more than 1 unit off, so it lies flat over its container.
            if (出售确认面板.transform is RectTransform 二级面板)
            {
                二级面板.localScale = Vector3.one;
                二级面板.localRotation = Quaternion.identity;
                Vector3 二级局部位置 = 二级面板.localPosition;
                if (Mathf.Abs(二级局部位置.z) > 1f)
                {
                    二级局部位置.z = 0f;
                }
                二级面板.localPosition = 二级局部位置;
                二级面板.anchorMin = Vector2.zero;
                二级面板.anchorMax = Vector2.one;
                二级面板.offsetMin = Vector2.zero;
                二级面板.offsetMax = Vector2.zero;
            }

            if (出售确认标题文本 != null)
            {
                出售确认标题文本.color = new Color32(246, 231, 198, 255);
            }

            if (出售确认描述文本 != null)
            {
                出售确认描述文本.color = new Color32(213, 228, 255, 255);
                出售确认描述文本.enableWordWrapping = true;
            }

            // Binding also hides the panel, so it appears only through 打开出售二级确认框.
            if (出售确认面板.activeSelf)
            {
                出售确认面板.SetActive(false);
            }
        }

        private void 绑定事件()
        {
            // Each listener is removed before it is added; UnityEvent ignores removal of a
            // listener it does not hold, so this can run any number of times and each click still
            // fires once.
            if (购买入口按钮 != null)
            {
                购买入口按钮.onClick.RemoveListener(打开抽取面板);
                购买入口按钮.onClick.AddListener(打开抽取面板);
            }

            if (抽取面板取消按钮 != null)
            {
                抽取面板取消按钮.onClick.RemoveListener(关闭抽取面板);
                抽取面板取消按钮.onClick.AddListener(关闭抽取面板);
            }

            if (抽取面板刷新按钮 != null)
            {
                抽取面板刷新按钮.onClick.RemoveListener(点击抽取刷新按钮);
                抽取面板刷新按钮.onClick.AddListener(点击抽取刷新按钮);
            }

            if (扩容按钮 != null)
            {
                扩容按钮.onClick.RemoveListener(扩容动物栏);
                扩容按钮.onClick.AddListener(扩容动物栏);
            }

            if (属性框出售按钮 != null)
            {
                属性框出售按钮.onClick.RemoveListener(点击属性框出售按钮);
                属性框出售按钮.onClick.AddListener(点击属性框出售按钮);
            }

            if (属性框取消按钮 != null)
            {
                属性框取消按钮.onClick.RemoveListener(关闭动物属性框);
                属性框取消按钮.onClick.AddListener(关闭动物属性框);
            }

            if (出售确认确认按钮 != null)
            {
                出售确认确认按钮.onClick.RemoveListener(点击出售确认按钮);
                出售确认确认按钮.onClick.AddListener(点击出售确认按钮);
            }

            if (出售确认取消按钮 != null)
            {
                出售确认取消按钮.onClick.RemoveListener(关闭出售二级确认框);
                出售确认取消按钮.onClick.AddListener(关闭出售二级确认框);
            }
        }

        private void 初始化默认配置()
        {
            // Looks through every loaded TMP font asset for one named exactly heiti or heiti mb;
            // with none loaded, draw texts keep their own fonts.
            if (抽取面板字体 == null)
            {
                TMP_FontAsset[] 全部字体 = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                foreach (TMP_FontAsset 字体 in 全部字体)
                {
                    if (字体 == null)
                    {
                        continue;
                    }
                    string 字体名 = 字体.name;
                    if (字体名 == "heiti" || 字体名 == "heiti mb")
                    {
                        抽取面板字体 = 字体;
                        break;
                    }
                }
            }

            // The array is resized to the number of 动物类型 members, keeping entries by index,
            // because the enum value is used directly as the index.
            int 动物种类数 = Enum.GetValues(typeof(动物类型)).Length;
            if (动物配置列表 == null)
            {
                动物配置列表 = new 动物配置[动物种类数];
            }
            if (动物配置列表.Length != 动物种类数)
            {
                动物配置[] 新数组 = new 动物配置[动物种类数];
                int 复制数量 = Math.Min(动物种类数, 动物配置列表.Length);
                for (int i = 0; i < 复制数量; i++)
                {
                    新数组[i] = 动物配置列表[i];
                }
                动物配置列表 = 新数组;
            }

            // 默认抽取费用（金币）
            int[] 默认抽取费用 = { 80, 120, 180, 260, 360 };
            // 默认简历消耗
            int[] 默认简历费用 = { 4, 5, 7, 9, 12 };
            // 默认出售价格
            int[] 默认出售价格 = { 45, 70, 105, 155, 220 };
            // 默认产币速度（每分钟）
            int[] 默认产币速度 = { 2, 3, 4, 6, 8 };
            // 默认产币上限
            int[] 默认产币上限 = { 40, 60, 90, 135, 200 };
            // 默认饥饿下降速度（每分钟）
            float[] 默认饥饿下降速度 = { 0.7f, 0.8f, 0.95f, 1.1f, 1.25f };
            // 默认成长时间（秒）
            float[] 默认成长时间 = { 1800f, 2400f, 3000f, 3600f, 4500f };
            // 默认产物间隔（秒）
            float[] 默认产物间隔 = { 1500f, 1650f, 1800f, 2100f, 2400f };

            // Each entry is forced to match its slot, type i and product type i. The default
            // tables have five entries, and slots beyond them reuse the last entry through the
            // clamp.
            for (int i = 0; i < 动物种类数; i++)
            {
                if (动物配置列表[i] == null)
                {
                    动物配置列表[i] = new 动物配置();
                }

                动物配置 配置 = 动物配置列表[i];
                配置.类型 = (动物类型)i;
                配置.产物类型 = (动物产物类型)i;
                if (string.IsNullOrEmpty(配置.名称))
                {
                    配置.名称 = 配置.类型.ToString();
                }
                // Non-positive numbers count as unset and are replaced; slot 2 gets 抽取费用 180,
                // 抽取简历费用 7, 基础出售价格 105, 基础产币速度 4 and 产币上限 90.
                if (配置.抽取费用 <= 0)
                {
                    配置.抽取费用 = 默认抽取费用[Mathf.Clamp(i, 0, 默认抽取费用.Length - 1)];
                }
                if (配置.抽取简历费用 <= 0)
                {
                    配置.抽取简历费用 = 默认简历费用[Mathf.Clamp(i, 0, 默认简历费用.Length - 1)];
                }
                if (配置.基础出售价格 <= 0)
                {
                    配置.基础出售价格 = 默认出售价格[Mathf.Clamp(i, 0, 默认出售价格.Length - 1)];
                }
                if (配置.基础产币速度 <= 0)
                {
                    配置.基础产币速度 = 默认产币速度[Mathf.Clamp(i, 0, 默认产币速度.Length - 1)];
                }
                if (配置.产币上限 <= 0)
                {
                    配置.产币上限 = 默认产币上限[Mathf.Clamp(i, 0, 默认产币上限.Length - 1)];
                }
                if (配置.每分钟饥饿下降 <= 0f)
                {
                    配置.每分钟饥饿下降 = 默认饥饿下降速度[Mathf.Clamp(i, 0, 默认饥饿下降速度.Length - 1)];
                }
                if (配置.成长时间秒 <= 0f)
                {
                    配置.成长时间秒 = 默认成长时间[Mathf.Clamp(i, 0, 默认成长时间.Length - 1)];
                }
                // Out-of-range ratios and thresholds fall back: 幼体产币系数 and 低饱腹最低产币效率 must lie in
                // (0, 1] or become 0.35 and 0.2; 满效率饱腹阈值 must lie in (1, 100] or become 70.
                if (配置.幼体产币系数 <= 0f || 配置.幼体产币系数 > 1f)
                {
                    配置.幼体产币系数 = 0.35f;
                }
                if (配置.低饱腹最低产币效率 <= 0f || 配置.低饱腹最低产币效率 > 1f)
                {
                    配置.低饱腹最低产币效率 = 0.2f;
                }
                if (配置.满效率饱腹阈值 <= 1f || 配置.满效率饱腹阈值 > 100f)
                {
                    配置.满效率饱腹阈值 = 70f;
                }
                if (配置.成年产物间隔秒 <= 0f)
                {
                    配置.成年产物间隔秒 = 默认产物间隔[Mathf.Clamp(i, 0, 默认产物间隔.Length - 1)];
                }
                // 单次产物数量 is raised to at least 51 whether it was unset or merely small.
                if (配置.单次产物数量 <= 0)
                {
                    配置.单次产物数量 = 51;
                }
                else if (配置.单次产物数量 < 51)
                {
                    配置.单次产物数量 = 51;
                }
                // The minimum fullness for produce must lie in (0, 100] or becomes 55.
                if (配置.产物所需最低饱腹 <= 0f || 配置.产物所需最低饱腹 > 100f)
                {
                    配置.产物所需最低饱腹 = 55f;
                }
                // The sale return ratio defaults to 0.65 when unset and is kept within 0.3 to
                // 0.85.
                配置.出售返还系数 = Mathf.Clamp(配置.出售返还系数 <= 0f ? 0.65f : 配置.出售返还系数, 0.3f, 0.85f);

                // Missing icons are taken from the prefab's first child image or its 立绘 child.
                if (配置.幼体图标 == null && 配置.幼体预制体 != null)
                {
                    配置.幼体图标 = 从预制体提取立绘图标(配置.幼体预制体);
                }
                if (配置.成年体图标 == null && 配置.成年预制体 != null)
                {
                    配置.成年体图标 = 从预制体提取立绘图标(配置.成年预制体);
                }
            }

            初始化动物产物默认配置();

            养殖区存档 当前存档 = 当前养殖存档;
            // Ensures later code can add fruit without checking for a null list.
            if (当前存档 != null && 当前存档.投喂果实列表 == null)
            {
                当前存档.投喂果实列表 = new List<投喂果实存档>();
            }
        }

        private void 初始化动物产物默认配置()
        {
            // Product configs are held at exactly five slots; existing entries are kept by index.
            if (动物产物配置列表 == null || 动物产物配置列表.Length != 5)
            {
                动物产物配置[] 新数组 = new 动物产物配置[5];
                if (动物产物配置列表 != null)
                {
                    int 复制数量 = Math.Min(动物产物配置列表.Length, 新数组.Length);
                    for (int i = 0; i < 复制数量; i++)
                    {
                        新数组[i] = 动物产物配置列表[i];
                    }
                }
                动物产物配置列表 = 新数组;
            }

            // 名称 defaults to a localization key, while 描述 is translated at once through I2 and
            // becomes 暂无描述 when the translation comes back empty.
            string[] 默认产物名称 = { "家园_产物_鸡蛋", "家园_产物_鸭蛋", "家园_产物_猪蛋", "家园_产物_羊毛", "家园_产物_牛奶" };
            string[] 默认产物描述 = { "家园_产物描述_鸡蛋", "家园_产物描述_鸭蛋", "家园_产物描述_猪蛋", "家园_产物描述_羊毛", "家园_产物描述_牛奶" };
            int[] 默认售价 = { 200, 240, 280, 360, 300 };
            int[] 默认品质加成 = { 6, 6, 8, 9, 10 };

            for (int i = 0; i < 动物产物配置列表.Length; i++)
            {
                if (动物产物配置列表[i] == null)
                {
                    动物产物配置列表[i] = new 动物产物配置();
                }

                动物产物配置 配置 = 动物产物配置列表[i];
                配置.类型 = (动物产物类型)i;
                if (string.IsNullOrEmpty(配置.名称))
                {
                    配置.名称 = 默认产物名称[i];
                }
                if (string.IsNullOrEmpty(配置.描述))
                {
                    string 描述 = I2.Loc.LocalizationManager.GetTranslation(默认产物描述[i]);
                    配置.描述 = !string.IsNullOrEmpty(描述) ? 描述 : "暂无描述";
                }
                // Any sale price below 100, zero included, is replaced with its slot's default, so
                // prices under 100 do not survive this pass.
                if (配置.基础售卖价格 <= 0)
                {
                    配置.基础售卖价格 = 默认售价[i];
                }
                else if (配置.基础售卖价格 < 100)
                {
                    配置.基础售卖价格 = 默认售价[i];
                }
                if (配置.品质价格增幅 <= 0)
                {
                    配置.品质价格增幅 = 默认品质加成[i];
                }
            }
        }

        private string 获取默认动物产物预制体名(动物产物类型 类型)
        {
            // Maps each product to a prefab name equal to its enum label; unknown values give an
            // empty string.
            switch (类型)
            {
                case 动物产物类型.鸡蛋:
                    return "鸡蛋";
                case 动物产物类型.鸭蛋:
                    return "鸭蛋";
                case 动物产物类型.猪蛋:
                    return "猪蛋";
                case 动物产物类型.羊毛:
                    return "羊毛";
                case 动物产物类型.牛奶:
                    return "牛奶";
                default:
                    return string.Empty;
            }
        }

        private GameObject 自动查找动物阶段预制体(动物类型 类型, 动物阶段 阶段)
        {
            return null;
        }

        private Sprite 从预制体提取立绘图标(GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }

            // The portrait is read from the first child's Image, then from a child named 立绘; the
            // sprite reference is returned as is.
            Transform 立绘容器 = prefab.transform.childCount > 0 ? prefab.transform.GetChild(0) : null;
            Image 立绘图 = 立绘容器 != null ? 立绘容器.GetComponent<Image>() : null;
            if (立绘图 == null)
            {
                立绘图 = prefab.transform.Find("立绘")?.GetComponent<Image>();
            }

            return 立绘图 != null ? 立绘图.sprite : null;
        }

        public void 打开养殖面板()
        {
            // Opening rebuilds every animal and fruit view from the save, so the screen reflects
            // the save at this moment.
            if (养殖面板 != null)
            {
                养殖面板.SetActive(true);
            }

            自动绑定引用();
            清理并修复动物存档();
            重建所有动物实例();
            重建投喂果实实例();
            刷新UI();
        }

        public void 关闭养殖面板()
        {
            if (养殖面板 != null)
            {
                养殖面板.SetActive(false);
            }

            // Closing also dismisses every popup and drops the fruit cursor so it does not linger
            // over other screens.
            关闭所有弹窗();
            恢复默认光标();
        }

        public void 关闭所有弹窗()
        {
            关闭抽取面板();
            关闭动物属性框();
            关闭出售二级确认框();
        }

        public bool 尝试Esc关闭弹窗()
        {
            // Closes only the topmost popup, in the order sale confirmation, attribute box, draw
            // panel; false tells the caller nothing was closed.
            if (出售确认面板 != null && 出售确认面板.activeSelf)
            {
                关闭出售二级确认框();
                return true;
            }

            if (动物属性框 != null && 动物属性框.activeSelf)
            {
                关闭动物属性框();
                return true;
            }

            if (抽动物面板 != null && 抽动物面板.activeSelf)
            {
                关闭抽取面板();
                return true;
            }

            return false;
        }

        public void 打开抽取面板()
        {
            // Rebinds and reapplies defaults first so the panel works even when opened before
            // Start has run.
            自动绑定引用();
            初始化默认配置();
            绑定事件();

            家园管理器 管理器 = 家园管理器.Instance;
            养殖区存档 当前存档 = 当前养殖存档;
            if (管理器 == null || 当前存档 == null || 抽动物面板 == null)
            {
                return;
            }

            // A locked farming system shows the manager's own lock message and opens nothing.
            if (!管理器.养殖系统已解锁())
            {
                家园提示.显示(管理器.获取养殖未解锁提示文本(), 提示类型.失败);
                return;
            }

            // Capacity is checked against the repaired count before any card is shown.
            var 当前数量 = 清理并修复动物存档();
            if (当前数量 >= 当前存档.动物栏容量)
            {
                家园提示.显示(L("家园新版_养殖_动物栏已满请扩容", "动物栏已满，请先扩容或出售"), 提示类型.失败);
                return;
            }

            if (!确保抽取项视图已就绪())
            {
                家园提示.显示(L("家园新版_养殖_抽取项未就绪", "抽取界面未就绪，请稍后重试"), 提示类型.失败);
                return;
            }

            // Candidates survive only while the panel stays open; 关闭抽取面板 clears them, so reopening
            // rolls fresh cards without charge.
            if (_当前候选.Count == 0)
            {
                生成抽取候选();
            }

            刷新抽取候选UI();
            刷新抽取面板刷新费用显示();
            抽动物面板.SetActive(true);
        }

        private bool 尝试消耗购买简历(动物配置 cfg, int 品质)
        {
            // The purchase charge depends on the animal's config and quality, unlike the flat
            // refresh cost; on success it is deducted, the resource bar refreshed and the save
            // written before returning true.
            int 简历消耗 = 获取动物购买简历价格(cfg, 品质);
            资源UI 资源对象 = GamePlay.Instance?.资源;
            if (资源对象 == null)
            {
                家园提示.显示(L("家园新版_养殖_资源系统未就绪", "资源系统未就绪，无法购买动物"), 提示类型.失败);
                return false;
            }

            var 当前简历 = Mathf.Max(0, 资源对象.简历);
            if (当前简历 < 简历消耗)
            {
                家园提示.显示(LF("家园新版_养殖_简历不足", "{0}不足（需要{1}，当前{2}）", L("物品_佣兵简历", "简历"), 简历消耗, 当前简历), 提示类型.失败);
                return false;
            }

            资源对象.简历 -= 简历消耗;
            资源对象.刷新资源();
            家园管理器.Instance?.保存存档();
            刷新购买入口简历提示();
            刷新抽取面板刷新费用显示();
            return true;
        }

        private void 自动绑定抽取刷新按钮()
        {
            if (抽动物面板 == null)
            {
                return;
            }

            // The refresh button is any node under the draw panel whose name is or contains 刷新.
            if (抽取面板刷新按钮 == null)
            {
                抽取面板刷新按钮 = 查找命名按钮组件(抽动物面板.transform, "刷新");
            }

            if (抽取面板刷新按钮 == null)
            {
                return;
            }

            if (抽取面板刷新费用文本 == null)
            {
                // The cost label is guessed among the button's texts: a name containing (1), or
                // text starting with X or x; failing that, the last text when there are at least
                // two.
                var 文本数组 = 抽取面板刷新按钮.GetComponentsInChildren<TextMeshProUGUI>(true);
                if (文本数组 != null && 文本数组.Length > 0)
                {
                    for (int i = 0; i < 文本数组.Length; i++)
                    {
                        TextMeshProUGUI 文本 = 文本数组[i];
                        if (文本 == null)
                        {
                            continue;
                        }

                        string 名称 = 文本.gameObject.name ?? string.Empty;
                        string 文本内容 = 文本.text ?? string.Empty;
                        bool 是否是费用文本 = 名称.Contains("(1)") || 文本内容.StartsWith("X", StringComparison.OrdinalIgnoreCase) || 文本内容.StartsWith("x");
                        if (是否是费用文本)
                        {
                            抽取面板刷新费用文本 = 文本;
                            break;
                        }
                    }

                    if (抽取面板刷新费用文本 == null && 文本数组.Length > 1)
                    {
                        抽取面板刷新费用文本 = 文本数组[文本数组.Length - 1];
                    }
                }
            }

            // The title is the first text under the button and is relabeled only when it is not
            // the cost label.
            var 按钮标题文本 = 抽取面板刷新按钮.GetComponentInChildren<TextMeshProUGUI>(true);
            if (按钮标题文本 != null && 按钮标题文本 != 抽取面板刷新费用文本)
            {
                应用抽取文本样式(按钮标题文本, true);
                按钮标题文本.text = L("家园新版_养殖_刷新按钮", "刷新");
                按钮标题文本.fontSize = 30f;
            }

            强制应用抽取卡片字体(抽取面板刷新按钮.transform);
        }

        private void 刷新抽取面板刷新费用显示()
        {
            // Rebinding is retried whenever the button is missing, since this runs every second
            // from Update.
            if (抽取面板刷新按钮 == null && 抽动物面板 != null)
            {
                自动绑定抽取刷新按钮();
            }

            if (抽取面板刷新按钮 == null)
            {
                return;
            }

            int 简历消耗 = Mathf.Max(1, 三连抽简历消耗);
            int 当前简历 = Mathf.Max(0, GamePlay.Instance?.资源?.简历 ?? 0);

            if (抽取面板刷新费用文本 != null)
            {
                抽取面板刷新费用文本.richText = true;
                string 颜色 = 当前简历 >= 简历消耗 ? "#FFFFFF" : "#FF8D8D";
                抽取面板刷新费用文本.text = $"<color={颜色}>{LF("家园新版_养殖_刷新消耗", "X{0}", 简历消耗)}</color>";
            }
            // The button stays clickable even when 简历 is short; the shortage is reported on click.
            抽取面板刷新按钮.interactable = true;
        }

        private bool 尝试消耗刷新简历()
        {
            // A refresh always costs 三连抽简历消耗 (at least 1), whatever the cards show.
            int 简历消耗 = Mathf.Max(1, 三连抽简历消耗);
            资源UI 资源对象 = GamePlay.Instance?.资源;
            if (资源对象 == null)
            {
                家园提示.显示(L("家园新版_养殖_资源系统未就绪", "资源系统未就绪，无法购买动物"), 提示类型.失败);
                return false;
            }

            int 当前简历 = Mathf.Max(0, 资源对象.简历);
            if (当前简历 < 简历消耗)
            {
                家园提示.显示(LF("家园新版_养殖_简历不足", "{0}不足（需要{1}，当前{2}）", L("物品_佣兵简历", "简历"), 简历消耗, 当前简历), 提示类型.失败);
                return false;
            }

            资源对象.简历 -= 简历消耗;
            资源对象.刷新资源();
            家园管理器.Instance?.保存存档();
            刷新购买入口简历提示();
            刷新抽取面板刷新费用显示();
            return true;
        }

        public void 点击抽取刷新按钮()
        {
            // Rebinds first, then acts only while the draw panel is visible.
            自动绑定引用();
            绑定事件();
            if (抽动物面板 == null || !抽动物面板.activeSelf)
            {
                return;
            }

            if (!确保抽取项视图已就绪())
            {
                家园提示.显示(L("家园新版_养殖_抽取项未就绪", "抽取界面未就绪，请稍后重试"), 提示类型.失败);
                return;
            }

            // The new roll is made before charging: an empty roll restores the old cards, and a
            // failed charge restores and redraws them, so the player pays only when new cards
            // appear and keeps the old ones when short.
            var 旧候选 = new List<抽取候选数据>(_当前候选);
            生成抽取候选();
            if (_当前候选.Count == 0)
            {
                _当前候选.AddRange(旧候选);
                家园提示.显示(L("家园新版_养殖_抽取项未就绪", "抽取界面未就绪，请稍后重试"), 提示类型.失败);
                return;
            }
            if (!尝试消耗刷新简历())
            {
                _当前候选.Clear();
                _当前候选.AddRange(旧候选);
                刷新抽取候选UI();
                return;
            }

            刷新抽取候选UI();

            // The draw sound plays only after a paid reroll.
            if (家园管理器.可播放家园音效() && 动物抽取音效 != null && Camera.main != null)
            {
                声音.播放世界音效(动物抽取音效, Camera.main.transform.position, 0.8f, 1f);
            }
        }

        public void 关闭抽取面板()
        {
            if (抽动物面板 != null)
            {
                抽动物面板.SetActive(false);
            }
            // Closing discards the candidates, so the next open rolls new ones without charge.
            _当前候选.Clear();
        }

        private void 生成抽取候选()
        {
            _当前候选.Clear();

            // Only types with a config are eligible; if none have one, no candidates are made and
            // every card is hidden.
            List<动物类型> 动物种类池 = new List<动物类型>();
            var 动物类型数组 = Enum.GetValues(typeof(动物类型));
            for (int i = 0; i < 动物类型数组.Length; i++)
            {
                动物类型 类型 = (动物类型)动物类型数组.GetValue(i);
                if (获取动物配置(类型) == null)
                {
                    continue;
                }
                动物种类池.Add(类型);
            }

            if (动物种类池.Count == 0)
            {
                return;
            }

            // Fisher-Yates洗牌
            for (int i = 动物种类池.Count - 1; i > 0; i--)
            {
                int 随机索引 = UnityEngine.Random.Range(0, i + 1);
                动物类型 临时 = 动物种类池[i];
                动物种类池[i] = 动物种类池[随机索引];
                动物种类池[随机索引] = 临时;
            }

            // Three cards, distinct types while the shuffled pool lasts, then random repeats; with
            // two eligible types, the third card repeats one of them at random.
            int 生成数量 = 3;
            for (int i = 0; i < 生成数量; i++)
            {
                动物类型 类型 = i < 动物种类池.Count ? 动物种类池[i] : 动物种类池[UnityEngine.Random.Range(0, 动物种类池.Count)];
                // Quality comes from 计算动物品质 and the trait from the weighted trait pool.
                _当前候选.Add(new 抽取候选数据
                {
                    类型 = 类型,
                    品质 = 计算动物品质(),
                    词条 = 动物随机词条库[UnityEngine.Random.Range(0, 动物随机词条库.Length)]
                });
            }
        }

        private void 刷新抽取候选UI()
        {
            if (!确保抽取项视图已就绪())
            {
                return;
            }

            // Views past the candidate count are hidden; views failing the card test are skipped
            // and left as they are.
            var 已检查节点数量 = _抽取项视图列表.Count;
            for (int i = 0; i < 已检查节点数量; i++)
            {
                var 视图 = _抽取项视图列表[i];
                if (视图 == null || 视图.根节点 == null || !是抽取候选项节点(视图.根节点))
                {
                    continue;
                }

                if (i >= _当前候选.Count)
                {
                    视图.根节点.gameObject.SetActive(false);
                    continue;
                }

                视图.根节点.gameObject.SetActive(true);
                刷新单个候选项(视图, i, _当前候选[i]);
            }
        }

        private void 刷新单个候选项(抽取项视图 视图, int 索引, 抽取候选数据 候选)
        {
            动物配置 cfg = 获取动物配置(候选.类型);
            // Without a config the card still renders, using a config built here from constant
            // values.
            if (cfg == null)
            {
                cfg = new 动物配置
                {
                    类型 = 候选.类型,
                    名称 = 候选.类型.ToString(),
                    抽取费用 = 100,
                    抽取简历费用 = 6,
                    基础出售价格 = 70,
                    出售返还系数 = 0.65f,
                    基础产币速度 = 3,
                    产币上限 = 60,
                    每分钟饥饿下降 = 0.8f,
                    成长时间秒 = 2400f,
                    幼体产币系数 = 0.35f,
                    低饱腹最低产币效率 = 0.2f,
                    满效率饱腹阈值 = 70f,
                    成年产物间隔秒 = 1800f,
                    单次产物数量 = 51,
                    产物所需最低饱腹 = 55f
                };
            }

            同步抽取项文本引用(视图);
            强制应用抽取卡片字体(视图?.根节点);

            string 动物名称 = 动物名(候选.类型, cfg.名称);

            应用抽取文本样式(视图.名称文本, true);
            应用抽取文本样式(视图.描述文本, false);

            if (视图.名称文本 != null)
            {
                视图.名称文本.text = $"{动物名称}  {L("词_品质", "品质")} {候选.品质}";
            }

            // Young yield on the card: base rate × quality factor × young factor (clamped 0.1–1) ×
            // 1.3 for 大胃王, rounded, at least 1, then converted to diamonds. Base 2, quality 1,
            // factor 0.35 gives 0.7, rounded to 1, and 1/5 rounds to 0 before the conversion
            // raises it to 1.
            float 品质系数 = 获取品质系数(候选.品质);
            float 词条产币加成 = 规范化词条(候选.词条) == 词条_大胃王 ? 1.3f : 1f;
            int 幼体产币速度 = 家园币换算为钻石(
                Mathf.Max(1, Mathf.RoundToInt(cfg.基础产币速度 * 品质系数 * Mathf.Clamp(cfg.幼体产币系数, 0.1f, 1f) * 词条产币加成))
            );
            int 出售价格 = 计算出售价格(cfg, 候选.品质);

            if (视图.描述文本 != null)
            {
                string 入场消耗 = LF("家园新版_养殖_入场消耗", "消耗：{0} {1}", 获取动物购买简历价格(cfg, 候选.品质), L("物品_佣兵简历", "简历"));
                string 幼体产币文本 = 本地化家园货币文本(LF("家园新版_养殖_幼体产币", "幼体产币：{0}/{1}", 幼体产币速度, L("词_分钟", "分钟")));
                string 预计出售文本 = 本地化家园货币文本(LF("家园新版_养殖_预计出售", "预计出售：{0} {1}", 出售价格, L("通用_钻石", "钻石")));
                // Colors are looked up by the raw trait string with the Normal color as fallback;
                // candidates always carry canonical constants from the trait pool.
                string 词条颜色值 = 词条颜色.TryGetValue(候选.词条, out string 颜色值) ? 颜色值 : 词条颜色[词条_普通];
                var 词条文本 = 规范化词条(候选.词条) == 词条_普通
                    ? string.Empty
                    : $"<color={词条颜色值}>[{词条名(候选.词条)}]</color>";
                视图.描述文本.text = $"{词条文本}\n{入场消耗}\n{幼体产币文本}\n{预计出售文本}";
            }

            设置容器图标(视图.立绘容器, 获取动物图标(cfg, 动物阶段.幼体));

            if (视图.购买按钮 != null)
            {
                // Earlier bindings from previous refreshes are cleared and the button is bound to
                // this card's index.
                视图.购买按钮.onClick.RemoveAllListeners();
                int 捕获索引 = 索引;
                视图.购买按钮.onClick.AddListener(() => 确认购买候选(捕获索引));
                设置按钮文本(视图.购买按钮, L("家园新版_养殖_购买按钮", "购买"));
            }

            if (视图.放弃按钮 != null)
            {
                视图.放弃按钮.onClick.RemoveAllListeners();
                视图.放弃按钮.onClick.AddListener(关闭抽取面板);
            }
        }

        private void 确认购买候选(int 索引)
        {
            // The index refers to the current candidates, so a click buys whatever card sits in
            // that slot now.
            if (索引 < 0 || 索引 >= _当前候选.Count)
            {
                return;
            }

            抽取候选数据 候选 = _当前候选[索引];
            动物配置 cfg = 获取动物配置(候选.类型);
            // Payment comes before creation; if creation fails (full pen, missing save, config or
            // container) the same computed amount is refunded and saved.
            if (!尝试消耗购买简历(cfg, 候选.品质))
            {
                return;
            }

            bool 成功 = 创建新动物(候选.类型, 候选.品质, 候选.词条);
            if (成功)
            {
                _当前候选.Clear();
                关闭抽取面板();
            }
            else
            {
                资源UI 资源对象 = GamePlay.Instance?.资源;
                if (资源对象 != null)
                {
                    资源对象.简历 += 获取动物购买简历价格(cfg, 候选.品质);
                    资源对象.刷新资源();
                    家园管理器.Instance?.保存存档();
                    刷新购买入口简历提示();
                    刷新抽取面板刷新费用显示();
                }
            }
        }

        private void 设置按钮文本(Button 按钮, string 文本)
        {
            if (按钮 == null)
            {
                return;
            }

            // Only the first text under the button changes, restyled as a title at size 30.
            TextMeshProUGUI 文本组件 = 按钮.GetComponentInChildren<TextMeshProUGUI>(true);
            if (文本组件 != null)
            {
                应用抽取文本样式(文本组件, true);
                文本组件.text = 文本;
                文本组件.fontSize = 30f;
            }
        }

        private void 同步抽取项文本引用(抽取项视图 视图)
        {
            if (视图 == null || 视图.根节点 == null)
            {
                return;
            }

            // Fuzzy name matching comes first; then the first text in the card becomes the name
            // and the next different text the description.
            if (视图.名称文本 == null)
            {
                视图.名称文本 = 按名称模糊查找文本(视图.根节点, "名称", "标题", "name");
            }

            if (视图.描述文本 == null)
            {
                视图.描述文本 = 按名称模糊查找文本(视图.根节点, "动物描述", "描述", "说明", "desc");
            }

            // 如果按名称仍然没找到，就按子节点中的文本顺序补齐
            var 文本列表 = 视图.根节点.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (文本列表 == null || 文本列表.Length == 0)
            {
                return;
            }

            if (视图.名称文本 == null)
            {
                视图.名称文本 = 文本列表[0];
            }

            if (视图.描述文本 != null)
            {
                return;
            }

            for (int i = 0; i < 文本列表.Length; i++)
            {
                if (文本列表[i] == null || 文本列表[i] == 视图.名称文本)
                {
                    continue;
                }
                视图.描述文本 = 文本列表[i];
                break;
            }
        }

        private TextMeshProUGUI 按名称模糊查找文本(Transform root, params string[] 关键词列表)
        {
            if (root == null)
            {
                return null;
            }

            // Matches text components, inactive ones included, by case-insensitive substring of
            // their GameObject name; the first match in hierarchy order wins.
            var 文本列表 = root.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (文本列表 == null || 文本列表.Length == 0)
            {
                return null;
            }

            if (关键词列表 != null)
            {
                foreach (var 文本 in 文本列表)
                {
                    if (文本 == null)
                    {
                        continue;
                    }
                    string 名称 = 文本.transform.name;
                    if (string.IsNullOrEmpty(名称))
                    {
                        continue;
                    }
                    foreach (var 关键词 in 关键词列表)
                    {
                        if (!string.IsNullOrEmpty(关键词) && 名称.IndexOf(关键词, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return 文本;
                        }
                    }
                }
            }
            return null;
        }

        private void 强制应用抽取卡片字体(Transform 根节点)
        {
            // Does nothing when 初始化默认配置 found no draw font.
            if (根节点 == null || 抽取面板字体 == null)
            {
                return;
            }

            var 文本列表 = 根节点.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (文本列表 == null || 文本列表.Length == 0)
            {
                return;
            }

            foreach (var 文本 in 文本列表)
            {
                if (文本 == null)
                {
                    continue;
                }
                if (文本.font != 抽取面板字体)
                {
                    文本.font = 抽取面板字体;
                }
            }
        }

        private void 应用抽取文本样式(TextMeshProUGUI 文本, bool 标题样式)
        {
            if (文本 == null)
            {
                return;
            }

            if (抽取面板字体 != null)
            {
                文本.font = 抽取面板字体;
            }

            文本.richText = true;
            文本.enableWordWrapping = true;

            // Titles are centered with no extra line spacing; body text is top-left at a constant
            // size 22 with auto-sizing off, spacing 6 and margins 14, 10, 12, 8 for left, top,
            // right and bottom.
            if (标题样式)
            {
                文本.alignment = TextAlignmentOptions.Center;
                文本.lineSpacing = 0f;
            }
            else
            {
                文本.alignment = TextAlignmentOptions.TopLeft;
                文本.enableAutoSizing = false;
                文本.fontSize = 22;
                文本.lineSpacing = 6;
                文本.margin = new Vector4(14, 10, 12, 8);
            }
        }

        public void 打开动物属性框(string 动物ID)
        {
            if (string.IsNullOrEmpty(动物ID) || 动物属性框 == null)
            {
                return;
            }

            // Rebinds the confirmation panel lazily when any of its three references is missing.
            var 出售确认引用为空 = 出售确认面板 == null || 出售确认确认按钮 == null || 出售确认取消按钮 == null;
            if (出售确认引用为空)
            {
                初始化出售确认引用();
            }

            动物存档 目标 = 当前养殖存档?.动物列表.Find(a => a.唯一ID == 动物ID);
            if (目标 == null)
            {
                return;
            }

            动物配置 cfg = 获取动物配置(目标.类型);
            if (cfg == null)
            {
                return;
            }

            string 动物名称 = 动物名(目标.类型, cfg.名称);
            // Opening records this animal as the detail target and clears any pending sale, so a
            // later confirm acts on this animal.
            _当前详情动物ID = 动物ID;
            _待确认出售动物ID = string.Empty;
            填充动物属性框内容(目标, cfg, 动物名称);
            关闭出售二级确认框();
            动物属性框.SetActive(true);
        }

        public void 关闭动物属性框()
        {
            _当前详情动物ID = string.Empty;
            _待确认出售动物ID = string.Empty;
            关闭出售二级确认框();
            if (动物属性框 != null)
            {
                动物属性框.SetActive(false);
            }
        }

        private void 点击属性框出售按钮()
        {
            if (string.IsNullOrEmpty(_当前详情动物ID))
            {
                return;
            }

            var 出售确认引用为空 = 出售确认面板 == null || 出售确认确认按钮 == null || 出售确认取消按钮 == null;
            if (出售确认引用为空)
            {
                初始化出售确认引用();
            }

            // Checked again after the lazy bind: without the panel and both buttons a sale cannot
            // be confirmed, so a tip is shown instead.
            if (出售确认面板 == null || 出售确认确认按钮 == null || 出售确认取消按钮 == null)
            {
                家园提示.显示(L("家园新版_养殖_出售确认引用缺失", "请先绑定出售确认面板引用"), 提示类型.失败);
                return;
            }

            打开出售二级确认框();
        }

        private void 填充动物属性框内容(动物存档 动物, 动物配置 cfg, string 动物名称)
        {
            if (动物 == null || cfg == null)
            {
                return;
            }

            if (属性框名称文本 != null)
            {
                属性框名称文本.richText = true;
                属性框名称文本.color = new Color32(248, 237, 210, 255);
                属性框名称文本.text = $"<size=108%><b>{动物名称}</b></size>";
            }

            if (属性框品质文本 != null)
            {
                属性框品质文本.richText = true;
                // Quality is clamped to 1–7 for display; the number of ◆ equals the quality and
                // the color is 品质描边色 at quality − 1, so quality 4 shows four ◆ in the purple
                // entry.
                int 夹紧后品质 = Mathf.Clamp(动物.品质, 1, 7);
                var 品质数字 = 夹紧后品质.ToString();
                var 品质符号 = new string('◆', 夹紧后品质);
                string 颜色代码 = ColorUtility.ToHtmlStringRGB(品质描边色[Mathf.Clamp(夹紧后品质 - 1, 0, 品质描边色.Length - 1)]);
                属性框品质文本.text = $"{L("词_品质", "品质")}：<color=#{颜色代码}>{品质数字} {品质符号}</color>";
                属性框品质文本.color = new Color32(234, 240, 255, 255);
            }

            if (属性框描述文本 != null)
            {
                // Normalizes the trait on the live save object, so opening the box also
                // canonicalizes it.
                动物.词条 = 规范化词条(动物.词条);
                int 出售价格 = 获取出售价格(动物);
                float 词条产币加成 = 动物.词条 == 词条_大胃王 ? 1.3f : 1f;
                // The box's rate uses a flat 0.5 for the young stage, times quality factor and the
                // 1.3 大胃王 bonus, then the diamond conversion.
                int 产币速度 = 家园币换算为钻石(Mathf.Max(1, Mathf.RoundToInt(cfg.基础产币速度 * 获取品质系数(动物.品质) * (动物.阶段 == 动物阶段.幼体 ? 0.5f : 1f) * 词条产币加成)));
                float 成长剩余 = 0f;
                if (动物.阶段 == 动物阶段.幼体)
                {
                    // Time left to grow counts from the birth timestamp and is shown in whole
                    // minutes rounded up, so 61 seconds left reads as 2.
                    double 已成长 = 家园工具.当前时间戳() - 动物.出生时间戳;
                    成长剩余 = Mathf.Max(0f, cfg.成长时间秒 - (float)已成长);
                }

                string 阶段 = 动物.阶段 == 动物阶段.成年 ? L("家园_动物阶段_成年", "成年") : L("家园_动物阶段_幼体", "幼体");
                string 成长状态 = 动物.阶段 == 动物阶段.成年
                    ? L("家园新版_养殖_成长状态已成年", "成长状态：已成年")
                    : LF("家园新版_养殖_成长剩余", "成长剩余：{0} {1}", Mathf.CeilToInt(成长剩余 / 60f), L("词_分钟", "分钟"));

                string 阶段行 = LF("家园新版_养殖_属性_阶段", "阶段：{0}", 阶段);
                string 饥饿行 = LF("家园新版_养殖_属性_饥饿值", "饥饿值：{0}%", Mathf.RoundToInt(动物.饥饿值));
                string 产币行 = 本地化家园货币文本(LF("家园新版_养殖_属性_产币速度", "产币速度：{0}/{1}", 产币速度, L("词_分钟", "分钟")));
                string 售价行 = 本地化家园货币文本(LF("家园新版_养殖_属性_出售价格", "出售价格：{0} {1}", 出售价格, L("通用_钻石", "钻石")));
                // For 多产 animals the shown interval is 80% of the config value, so 1800 s reads as
                // 24 minutes.
                float 多产系数 = 动物.词条 == 词条_多产 ? 0.8f : 1f;
                string 觅食行 = LF("家园新版_养殖_属性_觅食说明", "饱腹低于70%时会主动觅食地面果实");
                string 产物行 = LF("家园新版_养殖_属性_产物说明", "成年后每{0}分钟产出{1}个产物", Mathf.Max(1, Mathf.RoundToInt(cfg.成年产物间隔秒 * 多产系数 / 60f)), Mathf.Max(1, cfg.单次产物数量));

                string 词条显示颜色 = 词条颜色.TryGetValue(动物.词条, out string 颜色值) ? 颜色值 : 词条颜色[词条_普通];
                string 词条显示 = 动物.词条 == 词条_普通 ? string.Empty : $"<color={词条显示颜色}>{LF("家园新版_养殖_属性_特性", "特性：[{0}]", 词条名(动物.词条))}</color>\n";
                string 心情显示 = $"<color=#FFB6C1>{LF("家园新版_养殖_属性_心情值", "心情值：{0}/100", Mathf.RoundToInt(动物.心情值))}</color>\n";

                属性框描述文本.richText = true;
                属性框描述文本.color = new Color32(230, 238, 255, 255);
                属性框描述文本.lineSpacing = 8f;
                属性框描述文本.text = $"{词条显示}{心情显示}<color=#F0D9A8>{产币行}</color>\n<color=#8AD7FF>{饥饿行}</color>\n<color=#FFA978>{售价行}</color>\n<color=#C4D5F5>{阶段行}</color>\n<color=#A6B9D7>{成长状态}</color>\n<size=84%><color=#91A6CA>{觅食行}</color></size>\n<size=84%><color=#91A6CA>{产物行}</color></size>";
            }

            设置容器图标(属性框立绘容器, 获取动物图标(cfg, 动物.阶段));

            设置按钮文本(属性框出售按钮, $"{L("背包_出售", "出售")} ({获取出售价格(动物)})");
        }

        private void 刷新当前打开动物属性框()
        {
            // Called every second; closes the box when its animal no longer exists, for example
            // after a sale.
            if (动物属性框 == null || !动物属性框.activeSelf || string.IsNullOrEmpty(_当前详情动物ID))
            {
                return;
            }

            动物存档 目标 = 当前养殖存档?.动物列表.Find(a => a.唯一ID == _当前详情动物ID);
            if (目标 == null)
            {
                关闭动物属性框();
                return;
            }

            动物配置 cfg = 获取动物配置(目标.类型);
            if (cfg == null)
            {
                return;
            }

            string 动物名称 = 动物名(目标.类型, cfg.名称);
            填充动物属性框内容(目标, cfg, 动物名称);
        }

        private void 打开出售二级确认框()
        {
            var 出售确认引用为空 = 出售确认面板 == null || 出售确认确认按钮 == null || 出售确认取消按钮 == null;
            if (出售确认引用为空)
            {
                初始化出售确认引用();
            }

            if (出售确认面板 == null || string.IsNullOrEmpty(_当前详情动物ID))
            {
                return;
            }

            动物存档 存档 = 当前养殖存档?.动物列表.Find(a => a.唯一ID == _当前详情动物ID);
            if (存档 == null)
            {
                return;
            }

            // The pending ID is captured when the confirmation opens, so later changes to the
            // detail target do not redirect it.
            _待确认出售动物ID = _当前详情动物ID;
            if (出售确认标题文本 != null)
            {
                出售确认标题文本.text = L("家园新版_养殖_出售确认_标题", "确认出售");
            }
            if (出售确认描述文本 != null)
            {
                // The description is emptied and hidden, leaving the title and the two buttons.
                出售确认描述文本.text = string.Empty;
                if (出售确认描述文本.gameObject.activeSelf)
                {
                    出售确认描述文本.gameObject.SetActive(false);
                }
            }
            设置按钮文本(出售确认确认按钮, L("通用_是", "确认"));
            设置按钮文本(出售确认取消按钮, L("背包_取消", "取消"));
            出售确认面板.transform.localScale = Vector3.one;
            出售确认面板.SetActive(true);
        }

        private void 关闭出售二级确认框()
        {
            if (出售确认面板 != null)
            {
                出售确认面板.SetActive(false);
            }
        }

        private void 点击出售确认按钮()
        {
            // Falls back to the detail animal when no pending ID is set; success closes the whole
            // attribute box, failure only the confirmation.
            string 确认出售动物 = string.IsNullOrEmpty(_待确认出售动物ID) ? _当前详情动物ID : _待确认出售动物ID;
            if (string.IsNullOrEmpty(确认出售动物))
            {
                关闭出售二级确认框();
                return;
            }

            bool 出售成功 = 出售动物(确认出售动物);
            if (出售成功)
            {
                关闭动物属性框();
            }
            else
            {
                关闭出售二级确认框();
            }
        }

        public void 计算养殖离线收益(double 离线秒数, float 离线效率, 离线收益汇总数据 汇总数据)
        {
            养殖区存档 当前存档 = 当前养殖存档;
            if (当前存档 == null || 当前存档.动物列表 == null)
            {
                return;
            }

            // Offline time is simulated in 30-second steps scaled by efficiency, one hunger point
            // per step; 3600 s at efficiency 0.5 gives 60 steps.
            int 计算步数 = (int)(离线秒数 * 离线效率 / 30);
            if (计算步数 <= 0)
            {
                return;
            }

            int 总消耗果实数 = 0;
            for (int i = 0; i < 当前存档.动物列表.Count; i++)
            {
                动物存档 动物 = 当前存档.动物列表[i];
                动物配置 配置 = 获取动物配置(动物.类型);
                if (配置 == null)
                {
                    continue;
                }

                int 实际步数 = 计算步数;
                // 耐饿 animals take half the steps, at least 1.
                if (动物.词条 == 词条_耐饿)
                {
                    实际步数 = Mathf.Max(1, 计算步数 / 2);
                }

                动物.饥饿值 = Mathf.Max(0f, 动物.饥饿值 - 实际步数);

                // Below 50 hunger, fruit is eaten from the front of the saved ground list: enough
                // 25-point fruits to reach 100, capped by what is available. Hunger 20 needs
                // ceil(80/25) = 4 fruits, raising hunger to 100 and mood by 40.
                if (动物.饥饿值 < 50f && 当前存档.投喂果实列表 != null && 当前存档.投喂果实列表.Count > 0)
                {
                    int 需要喂食数 = Mathf.CeilToInt((100f - Mathf.RoundToInt(动物.饥饿值)) / 25f);
                    int 可喂食数 = Mathf.Min(需要喂食数, 当前存档.投喂果实列表.Count);
                    if (可喂食数 > 0)
                    {
                        当前存档.投喂果实列表.RemoveRange(0, 可喂食数);
                        总消耗果实数 += 可喂食数;
                        动物.饥饿值 = Mathf.Min(100f, 动物.饥饿值 + 可喂食数 * 25);
                        动物.心情值 = Mathf.Min(100f, 动物.心情值 + 可喂食数 * 10);
                    }
                }

                // All timers move to now so the live update does not count the offline time a
                // second time.
                动物.上次心情更新时间戳 = 动物.上次水消耗时间戳 = 动物.上次饥饿更新时间戳 = 动物.上次产物时间戳 = 家园工具.当前时间戳();
            }

            if (总消耗果实数 > 0)
            {
                汇总数据.消耗饲料数量 += 总消耗果实数;
            }
        }

        public int 计算动物品质()
        {
            // Odds: 50% split evenly over 1–3 (the int upper bound of Random.Range is exclusive),
            // 30% quality 4, 15% quality 5, 4% quality 6 and 1% quality 7.
            float 随机 = UnityEngine.Random.value;
            if (随机 < 0.5f)
            {
                return UnityEngine.Random.Range(1, 4);
            }
            if (随机 < 0.8f)
            {
                return 4;
            }
            if (随机 < 0.95f)
            {
                return 5;
            }
            if (随机 < 0.99f)
            {
                return 6;
            }
            return 7;
        }

        public float 获取品质系数(int 品质)
        {
            // Each quality step adds 20%: quality 1 gives 1.0, quality 4 gives 1.6, quality 7
            // gives 2.2.
            return 1f + (品质 - 1) * 0.2f;
        }

        private int 获取动物购买简历价格(int 品质)
        {
            // Maps quality 1–7 linearly onto 6–18, so quality 4 gives 12; used as the base only
            // when a config has no 简历 cost.
            float 比例 = Mathf.InverseLerp(1f, 7f, Mathf.Clamp(品质, 1, 7));
            return Mathf.RoundToInt(Mathf.Lerp(6f, 18f, 比例));
        }

        private int 获取动物购买简历价格(动物配置 cfg, int 品质)
        {
            // The base is the config's 简历 cost, or 6 without one; a multiplier running from 1.0 at
            // quality 1 to 1.9 at quality 7 is applied, rounded and kept at least 1. Base 7 at
            // quality 4 gives ratio 0.5, multiplier 1.45 and 10.15, rounded to 10.
            int 基础简历 = cfg != null && cfg.抽取简历费用 > 0 ? cfg.抽取简历费用 : 获取动物购买简历价格(1);
            float 品质比例 = Mathf.InverseLerp(1f, 7f, Mathf.Clamp(品质, 1, 7));
            float 倍率 = Mathf.Lerp(1f, 1.9f, 品质比例);
            return Mathf.Max(1, Mathf.RoundToInt(基础简历 * 倍率));
        }

        private bool 创建新动物(动物类型 类型, int 品质, string 词条 = 词条_普通)
        {
            // Also called by breeding, so it rebinds and reapplies defaults itself.
            自动绑定引用();
            初始化默认配置();

            家园管理器 管理器 = 家园管理器.Instance;
            养殖区存档 当前存档 = 当前养殖存档;
            if (管理器 == null || 当前存档 == null)
            {
                return false;
            }

            动物配置 配置 = 获取动物配置(类型);
            if (配置 == null)
            {
                return false;
            }

            准备运行时动物容器();
            if (动物容器 == null)
            {
                return false;
            }

            // Capacity is checked again here, so purchases and breeding both stop at the pen size.
            var 当前数量 = 清理并修复动物存档();
            if (当前数量 >= 当前存档.动物栏容量)
            {
                家园提示.显示(L("家园新版_养殖_动物栏已满", "动物栏已满"), 提示类型.失败);
                return false;
            }

            Vector2 随机位置 = 获取随机养殖区位置();

            // New animals start young with full hunger and mood and every timer at now; the trait
            // is normalized and quality clamped to 1–7. The ID uses the hyphenated GUID format,
            // while the repair pass uses the 32-digit form.
            动物存档 新动物 = new 动物存档
            {
                唯一ID = Guid.NewGuid().ToString(),
                类型 = 类型,
                品质 = Mathf.Clamp(品质, 1, 7),
                阶段 = 动物阶段.幼体,
                出生时间戳 = 家园工具.当前时间戳(),
                上次产物时间戳 = 家园工具.当前时间戳(),
                上次饥饿更新时间戳 = 家园工具.当前时间戳(),
                上次水消耗时间戳 = 家园工具.当前时间戳(),
                饥饿值 = 100f,
                位置X = 随机位置.x,
                位置Y = 随机位置.y,
                词条 = 规范化词条(词条),
                心情值 = 100f,
                上次心情更新时间戳 = 家园工具.当前时间戳()
            };

            // The save entry is added before the view so 创建动物实例 can place the view and write its
            // position back.
            当前存档.动物列表.Add(新动物);
            创建动物实例(新动物);

            if (家园管理器.可播放家园音效() && 动物抽取音效 != null && Camera.main != null)
            {
                声音.播放世界音效(动物抽取音效, Camera.main.transform.position, 0.8f, 1f);
            }

            刷新UI();
            管理器.保存存档();
            return true;
        }

        private Vector2 获取随机养殖区位置()
        {
            return 获取带避让的随机养殖区位置(null, 60f);
        }

        private Vector2 获取带避让的随机养殖区位置(string 排除动物ID = null, float 边距 = 30f, float 最小间距 = 72f, int 尝试次数 = 24)
        {
            // Returns the origin when no usable area rect exists.
            if (!尝试获取行动范围Rect(out RectTransform root, out Rect rect))
            {
                return Vector2.zero;
            }

            bool 使用矩形碰撞体 = root == 养殖区边界 && 养殖区边界 != null && 养殖区边界.gameObject.activeInHierarchy;

            // The margin is capped at a quarter of each side, and the range widens to the full
            // rect if the inset inverts; a 100-wide area with margin 60 uses an inset of 25,
            // sampling x between xMin + 25 and xMax − 25.
            float 限位边距X = Mathf.Min(Mathf.Abs(rect.width) * 0.25f, Mathf.Max(0f, 边距));
            float 限位边距Y = Mathf.Min(Mathf.Abs(rect.height) * 0.25f, Mathf.Max(0f, 边距));
            float 最小X = rect.xMin + 限位边距X;
            float 最大X = rect.xMax - 限位边距X;
            float 最小Y = rect.yMin + 限位边距Y;
            float 最大Y = rect.yMax - 限位边距Y;
            if (最小X > 最大X)
            {
                最小X = rect.xMin;
                最大X = rect.xMax;
            }
            if (最小Y > 最大Y)
            {
                最小Y = rect.yMin;
                最大Y = rect.yMax;
            }

            Vector2 最佳候选点 = new Vector2((最小X + 最大X) * 0.5f, (最小Y + 最大Y) * 0.5f);
            float 最佳距离 = float.MinValue;
            bool 已找到可用候选点 = false;
            int 实际尝试次数 = Mathf.Max(8, 尝试次数);

            // Random samples outside the polygon are dropped when the rect comes from 养殖区边界. Each
            // sample scores its distance to the nearest other animal, plus 10000 when that
            // distance meets the minimum spacing, so any spaced point beats every crowded one and
            // the farthest spaced point wins.
            for (int i = 0; i < 实际尝试次数; i++)
            {
                Vector2 候选点 = new Vector2(UnityEngine.Random.Range(最小X, 最大X), UnityEngine.Random.Range(最小Y, 最大Y));

                if (使用矩形碰撞体 && 养殖区边界 != null && !点在行动范围内(候选点))
                {
                    continue;
                }

                float 最近距离 = 获取动物最近邻距离(候选点, 排除动物ID);
                // 与其他动物保持足够间距的候选点优先
                if (最近距离 >= 最小间距)
                {
                    最近距离 += 10000f;
                }
                if (!已找到可用候选点 || 最近距离 > 最佳距离)
                {
                    最佳距离 = 最近距离;
                    最佳候选点 = 候选点;
                    已找到可用候选点 = true;
                }
            }

            // When every sample fell outside the polygon, the rect center is clamped into the area
            // instead.
            if (!已找到可用候选点)
            {
                return 限制到行动范围内(最佳候选点, 边距);
            }

            return 最佳候选点;
        }

        public Vector2 获取行动范围随机点(float 边距 = 30f)
        {
            if (!尝试获取行动范围Rect(out RectTransform root, out Rect rect))
            {
                return Vector2.zero;
            }

            bool 使用矩形碰撞体 = root == 养殖区边界 && 养殖区边界 != null && 养殖区边界.gameObject.activeInHierarchy;

            float 限位边距X = Mathf.Min(Mathf.Abs(rect.width) * 0.25f, Mathf.Max(0f, 边距));
            float 限位边距Y = Mathf.Min(Mathf.Abs(rect.height) * 0.25f, Mathf.Max(0f, 边距));
            float 最小X = rect.xMin + 限位边距X;
            float 最大X = rect.xMax - 限位边距X;
            float 最小Y = rect.yMin + 限位边距Y;
            float 最大Y = rect.yMax - 限位边距Y;
            if (最小X > 最大X)
            {
                最小X = rect.xMin;
                最大X = rect.xMax;
            }
            if (最小Y > 最大Y)
            {
                最小Y = rect.yMin;
                最大Y = rect.yMax;
            }

            // Up to 40 random tries for a point inside the polygon, returning the first hit with
            // no spacing check; after that a last random point is clamped into the area.
            for (var 轮槽位 = 0; 轮槽位 < 40; 轮槽位++)
            {
                Vector2 候选点 = new Vector2(UnityEngine.Random.Range(最小X, 最大X), UnityEngine.Random.Range(最小Y, 最大Y));
                if (!使用矩形碰撞体 || 点在行动范围内(候选点))
                {
                    return 候选点;
                }
            }

            Vector2 兜底 = new Vector2(UnityEngine.Random.Range(最小X, 最大X), UnityEngine.Random.Range(最小Y, 最大Y));
            return 限制到行动范围内(兜底, 边距);
        }

        private float 获取动物最近邻距离(Vector2 位置, string 排除动物ID = null)
        {
            // Other views' positions come from their anchored or local position; 9999 is returned
            // when no other animal exists.
            float 最小距离 = float.MaxValue;
            foreach (var pair in _动物实例)
            {
                if (pair.Value == null || pair.Key == 排除动物ID)
                {
                    continue;
                }

                RectTransform 动物矩形 = pair.Value.GetComponent<RectTransform>();
                Vector2 其他动物位置 = 动物矩形 != null ? 动物矩形.anchoredPosition : (Vector2)pair.Value.transform.localPosition;
                float 距离 = Vector2.Distance(位置, 其他动物位置);
                if (距离 < 最小距离)
                {
                    最小距离 = 距离;
                }
            }

            return 最小距离 == float.MaxValue ? 9999f : 最小距离;
        }

        private bool 动物位置过于拥挤(string 动物ID, Vector2 位置, float 最小间距 = 72f)
        {
            // A spacing below 8 is raised to 8.
            return 获取动物最近邻距离(位置, 动物ID) < Mathf.Max(8f, 最小间距);
        }

        public bool 点在行动范围内(Vector2 本地点)
        {
            // With no usable area or no boundary every point counts as inside.
            if (!行动范围有效())
            {
                return true;
            }

            if (养殖区边界 == null)
            {
                return true;
            }

            if (_行动范围碰撞体 == null)
            {
                _行动范围碰撞体 = 养殖区边界.GetComponent<PolygonCollider2D>();
            }

            if (_行动范围碰撞体 == null)
            {
                return 养殖区边界.rect.Contains(本地点);
            }

            // The collider test runs in world space, so the local point goes through 养殖区边界 first.
            Vector3 世界点 = 养殖区边界.TransformPoint(new Vector3(本地点.x, 本地点.y, 0f));
            return _行动范围碰撞体.OverlapPoint(世界点);
        }

        public Vector2 限制到行动范围内(Vector2 本地点, float 矩形边距 = 20f)
        {
            if (!尝试获取行动范围Rect(out RectTransform root, out Rect rect))
            {
                return 本地点;
            }
            // When the rect came from a fallback root, the cached polygon is cleared so clamping
            // uses that rect alone; the other methods fetch the collider again lazily.
            bool 控制根就是养殖区边界 = root == 养殖区边界;

            if (控制根就是养殖区边界)
            {
                if (_行动范围碰撞体 == null)
                {
                    _行动范围碰撞体 = 养殖区边界.GetComponent<PolygonCollider2D>();
                }
            }
            else
            {
                _行动范围碰撞体 = null;
            }

            if (_行动范围碰撞体 == null)
            {
                // Rect clamping keeps the margin from every edge; with margin 20 and x running
                // from −300 to 300, x = 350 becomes 280.
                本地点.x = Mathf.Clamp(本地点.x, rect.xMin + 矩形边距, rect.xMax - 矩形边距);
                本地点.y = Mathf.Clamp(本地点.y, rect.yMin + 矩形边距, rect.yMax - 矩形边距);
                return 本地点;
            }

            if (点在行动范围内(本地点))
            {
                return 本地点;
            }

            // Outside the polygon, the nearest point on the collider is found in world space and
            // brought back to local space; if that edge point still fails the overlap test, it is
            // clamped to the rect with the margin.
            Vector3 世界点 = 养殖区边界.TransformPoint(new Vector3(本地点.x, 本地点.y, 0f));
            Vector2 最近世界点 = _行动范围碰撞体.ClosestPoint(世界点);
            Vector3 最近局部 = 养殖区边界.InverseTransformPoint(new Vector3(最近世界点.x, 最近世界点.y, 世界点.z));
            Vector2 最近本地点 = new Vector2(最近局部.x, 最近局部.y);

            if (点在行动范围内(最近本地点))
            {
                return 最近本地点;
            }

            最近本地点.x = Mathf.Clamp(最近本地点.x, rect.xMin + 矩形边距, rect.xMax - 矩形边距);
            最近本地点.y = Mathf.Clamp(最近本地点.y, rect.yMin + 矩形边距, rect.yMax - 矩形边距);
            return 最近本地点;
        }

        private bool 屏幕点在行动范围内(Vector2 屏幕点)
        {
            if (!行动范围有效())
            {
                return true;
            }

            if (养殖区边界 == null || !养殖区边界.gameObject.activeInHierarchy)
            {
                return true;
            }

            // Projects the screen point onto the area's plane with the canvas camera; a point that
            // cannot be projected counts as outside.
            if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(养殖区边界, 屏幕点, 获取UI相机(), out Vector3 世界点))
            {
                return false;
            }

            if (_行动范围碰撞体 == null)
            {
                _行动范围碰撞体 = 养殖区边界.GetComponent<PolygonCollider2D>();
            }

            if (_行动范围碰撞体 == null)
            {
                // Without a collider the plain rectangle test decides.
                return RectTransformUtility.RectangleContainsScreenPoint(养殖区边界, 屏幕点, 获取UI相机());
            }

            return _行动范围碰撞体.OverlapPoint(世界点);
        }

        private void 重建所有动物实例()
        {
            // Destroys every view and clears the water-warning cooldowns before creating views
            // again from the repaired save list.
            foreach (var pair in _动物实例)
            {
                if (pair.Value != null)
                {
                    Destroy(pair.Value.gameObject);
                }
            }
            _动物实例.Clear();
            _动物缺水提示时间戳.Clear();

            var 存档 = 当前养殖存档;
            if (存档 == null)
            {
                Debug.LogWarning("[养殖] 重建动物实例：存档为null");
                return;
            }

            清理并修复动物存档();

            foreach (动物存档 动物 in 存档.动物列表)
            {
                创建动物实例(动物);
            }

            标记动物层级已脏();
        }

        private void 创建动物实例(动物存档 动物数据)
        {
            if (动物数据 == null || 动物容器 == null)
            {
                return;
            }

            动物配置 配置 = 获取动物配置(动物数据.类型);
            // Prefab order: the stage prefab from config, then the generic animal prefab, then a
            // view built in code.
            GameObject 目标预制体 = 获取动物阶段预制体(配置, 动物数据.阶段);
            GameObject 实例 = 目标预制体 != null
                ? Instantiate(目标预制体, 动物容器)
                : (动物预制体 != null ? Instantiate(动物预制体, 动物容器) : 创建运行时动物对象(动物容器));

            动物行为 动物组件 = 实例.GetComponent<动物行为>();
            if (动物组件 == null)
            {
                动物组件 = 实例.AddComponent<动物行为>();
            }

            // Default references are bound before 初始化 so the behaviour has its child widgets when
            // it takes the save data.
            动物组件.自动绑定默认引用();
            动物组件.初始化(动物数据, this);

            RectTransform 动物矩形 = 实例.GetComponent<RectTransform>();
            if (动物矩形 != null)
            {
                Vector2 期望位置 = new Vector2(动物数据.位置X, 动物数据.位置Y);
                // Area limits apply only when the area rect is larger than 10 on both sides.
                bool 使用本地限制范围 = 养殖区边界 != null && Mathf.Abs(养殖区边界.rect.width) > 10f && Mathf.Abs(养殖区边界.rect.height) > 10f;
                // A saved position within 10 units of the origin (squared length 100 or less)
                // counts as unset, as does one outside the area; one closer than 72 to another
                // view counts as crowded. Either case picks a new spread-out point, which is
                // clamped with margin 30 and written back to the save.
                bool 位置无效 = 期望位置.sqrMagnitude <= 100f || (使用本地限制范围 && !点在行动范围内(期望位置));
                bool 位置拥挤 = 使用本地限制范围 && 动物位置过于拥挤(动物数据.唯一ID, 期望位置);
                if ((位置无效 || 位置拥挤) && 使用本地限制范围)
                {
                    期望位置 = 获取带避让的随机养殖区位置(动物数据.唯一ID, 60f);
                }

                动物矩形.anchoredPosition = 使用本地限制范围 ? 限制到行动范围内(期望位置, 30f) : 期望位置;
                if (使用本地限制范围)
                {
                    动物数据.位置X = 动物矩形.anchoredPosition.x;
                    动物数据.位置Y = 动物矩形.anchoredPosition.y;
                }
            }
            else
            {
                // Views without a RectTransform use local position and skip area clamping; only
                // unset or crowded positions are replaced.
                Vector3 局部位置 = new Vector3(动物数据.位置X, 动物数据.位置Y, 0f);
                bool 位置无效 = 局部位置.sqrMagnitude <= 100f;
                bool 位置拥挤 = 动物位置过于拥挤(动物数据.唯一ID, new Vector2(局部位置.x, 局部位置.y));
                if (位置无效 || 位置拥挤)
                {
                    Vector2 随机落点 = 获取带避让的随机养殖区位置(动物数据.唯一ID, 60f);
                    局部位置 = new Vector3(随机落点.x, 随机落点.y, 0f);
                    动物数据.位置X = 随机落点.x;
                    动物数据.位置Y = 随机落点.y;
                }
                实例.transform.localPosition = 局部位置;
            }

            // Registering by ID replaces any earlier view stored under the same ID.
            _动物实例[动物数据.唯一ID] = 动物组件;
            标记动物层级已脏();
        }

        /// <summary>
        /// Set whenever views are added or moved; Update re-sorts at most every 0.2 s while it is
        /// set.
        /// </summary>
        private bool _动物层级已脏;
        private float _层级排序计时;

        public void 标记动物层级已脏()
        {
            _动物层级已脏 = true;
        }

        private void 刷新动物显示层级()
        {
            // Live views are gathered into a reused list and sorted by Y descending, so views
            // lower on screen get higher sibling indexes and draw over those above them.
            _动物层级已脏 = false;

            // 使用预分配列表避免LINQ的GC Alloc
            _动物层级排序缓存.Clear();
            foreach (var kv in _动物实例)
            {
                if (kv.Value != null)
                {
                    _动物层级排序缓存.Add(kv.Value);
                }
            }

            // 按Y坐标降序排序：Y大的排在前面（先绘制，处于底层），Y小的排在后面（上层）
            _动物层级排序缓存.Sort((a, b) =>
            {
                RectTransform ar = a != null ? a.GetComponent<RectTransform>() : null;
                RectTransform br = b != null ? b.GetComponent<RectTransform>() : null;
                float ay = ar != null ? ar.anchoredPosition.y : a.transform.localPosition.y;
                float by = br != null ? br.anchoredPosition.y : b.transform.localPosition.y;
                return by.CompareTo(ay);
            });

            for (int i = 0; i < _动物层级排序缓存.Count; i++)
            {
                var item = _动物层级排序缓存[i];
                if (item != null)
                {
                    item.transform.SetSiblingIndex(i);
                }
            }
        }

        private GameObject 创建运行时动物对象(Transform parent)
        {
            // Builds a view in code: a faint 120×150 hit area, an 88×88 portrait with the built-in
            // UI sprite, a quality label below it and a 幼体 tag further down, then wires those into
            // the behaviour.
            var 对象 = new GameObject("动物实例", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(动物行为));
            var 矩形 = 对象.GetComponent<RectTransform>();
            矩形.SetParent(parent, false);
            矩形.anchorMin = new Vector2(0.5f, 0.5f);
            矩形.anchorMax = new Vector2(0.5f, 0.5f);
            矩形.pivot = new Vector2(0.5f, 0.5f);
            矩形.sizeDelta = new Vector2(120f, 150f);

            var 图标 = 对象.GetComponent<Image>();
            图标.color = new Color(1, 1, 1, 0.12f);
            图标.raycastTarget = true;

            var 立绘 = new GameObject("立绘", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            var 立绘矩形 = 立绘.GetComponent<RectTransform>();
            立绘矩形.SetParent(对象.transform, false);
            立绘矩形.anchorMin = new Vector2(0.5f, 0.5f);
            立绘矩形.anchorMax = new Vector2(0.5f, 0.5f);
            立绘矩形.pivot = new Vector2(0.5f, 0.5f);
            立绘矩形.sizeDelta = new Vector2(88f, 88f);
            立绘矩形.anchoredPosition = new Vector2(0f, 0f);
            Image 图标2 = 立绘.GetComponent<Image>();
            图标2.sprite = 获取默认UI占位图标();
            图标2.color = new Color(1, 1, 1, 0.85f);
            图标2.preserveAspect = true;

            var 品质文本对象 = new GameObject("品质", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            var 品质矩形 = 品质文本对象.GetComponent<RectTransform>();
            品质矩形.SetParent(对象.transform, false);
            品质矩形.anchorMin = new Vector2(0.5f, 0.5f);
            品质矩形.anchorMax = new Vector2(0.5f, 0.5f);
            品质矩形.pivot = new Vector2(0.5f, 0.5f);
            品质矩形.sizeDelta = new Vector2(100f, 24f);
            品质矩形.anchoredPosition = new Vector2(0f, -62f);
            var 品质文本 = 品质文本对象.GetComponent<TextMeshProUGUI>();
            品质文本.alignment = TextAlignmentOptions.Center;
            品质文本.fontSize = 18;
            品质文本.color = new Color(1f, 0.95f, 0.55f, 1f);
            品质文本.raycastTarget = false;

            var 幼体标文本对象 = new GameObject("幼体标记", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            var 幼体标矩形 = 幼体标文本对象.GetComponent<RectTransform>();
            幼体标矩形.SetParent(对象.transform, false);
            幼体标矩形.anchorMin = new Vector2(0.5f, 0.5f);
            幼体标矩形.anchorMax = new Vector2(0.5f, 0.5f);
            幼体标矩形.pivot = new Vector2(0.5f, 0.5f);
            幼体标矩形.sizeDelta = new Vector2(90f, 22f);
            幼体标矩形.anchoredPosition = new Vector2(0f, -82f);
            var 幼体标文本组件 = 幼体标文本对象.GetComponent<TextMeshProUGUI>();
            幼体标文本组件.alignment = TextAlignmentOptions.Center;
            幼体标文本组件.fontSize = 16;
            幼体标文本组件.color = new Color(0.7f, 1f, 1f, 1f);
            幼体标文本组件.text = L("家园_动物阶段_幼体", "幼体");
            幼体标文本组件.raycastTarget = false;

            var 行为 = 对象.GetComponent<动物行为>();
            行为.动物图标 = 图标2;
            行为.品质文本 = 品质文本;
            行为.幼体标记 = 幼体标文本对象;

            return 对象;
        }

        public 动物配置 获取动物配置(动物类型 类型)
        {
            if (动物配置列表 == null)
            {
                return null;
            }

            // The enum value is the array index; values outside the array give null.
            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 动物配置列表.Length)
            {
                return null;
            }

            return 动物配置列表[索引];
        }

        public 动物产物配置 获取动物产物配置(动物产物类型 类型)
        {
            if (动物产物配置列表 == null)
            {
                return null;
            }

            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 动物产物配置列表.Length)
            {
                return null;
            }

            return 动物产物配置列表[索引];
        }

        public 动物产物配置 获取动物的产物配置(动物类型 动物类型)
        {
            // Resolves the animal's config, then its product config; null when either step fails.
            动物配置 动物配置 = 获取动物配置(动物类型);
            return 动物配置 == null ? null : 获取动物产物配置(动物配置.产物类型);
        }

        private GameObject 获取动物阶段预制体(动物配置 配置, 动物阶段 阶段)
        {
            if (配置 != null)
            {
                // Adults without an adult prefab use the young prefab; with no stage prefab at all
                // the generic prefab is returned, which may be null.
                GameObject 目标 = 阶段 == 动物阶段.成年 ? 配置.成年预制体 : 配置.幼体预制体;
                if (目标 != null)
                {
                    return 目标;
                }

                if (阶段 == 动物阶段.成年 && 配置.幼体预制体 != null)
                {
                    return 配置.幼体预制体;
                }
            }

            return 动物预制体;
        }

        private Sprite 获取动物图标(动物配置 配置, 动物阶段 阶段)
        {
            if (配置 == null)
            {
                return null;
            }

            // Icon order: the adult icon for adults, otherwise the young icon, finally the adult
            // icon, so a young animal with only an adult icon shows that one.
            if (阶段 == 动物阶段.成年 && 配置.成年体图标 != null)
            {
                return 配置.成年体图标;
            }

            if (配置.幼体图标 != null)
            {
                return 配置.幼体图标;
            }

            if (阶段 == 动物阶段.成年 && 配置.幼体图标 != null)
            {
                return 配置.幼体图标;
            }

            return 配置.成年体图标;
        }

        private void 重建投喂果实实例()
        {
            // Views and reservations are dropped first, then rebuilt from the save.
            清空投喂果实实例();

            养殖区存档 当前存档 = 当前养殖存档;
            if (当前存档 == null)
            {
                return;
            }

            if (当前存档.投喂果实列表 == null)
            {
                当前存档.投喂果实列表 = new List<投喂果实存档>();
            }
            // A cap below 1 is raised to 1, and saved fruit past the cap is cut from the end of
            // the list, so the earliest entries stay.
            if (场上果实上限 < 1)
            {
                场上果实上限 = 1;
            }

            bool 是否裁剪 = false;
            if (当前存档.投喂果实列表.Count > 场上果实上限)
            {
                当前存档.投喂果实列表.RemoveRange(场上果实上限, 当前存档.投喂果实列表.Count - 场上果实上限);
                是否裁剪 = true;
            }

            foreach (投喂果实存档 果实 in 当前存档.投喂果实列表)
            {
                创建投喂果实实例(果实);
            }

            if (是否裁剪)
            {
                家园管理器.Instance?.保存存档();
            }
        }

        private void 清空投喂果实实例()
        {
            foreach (var pair in _投喂果实实例字典)
            {
                if (pair.Value?.根节点 != null)
                {
                    Destroy(pair.Value.根节点.gameObject);
                }
            }
            // Reservations go with the views because they point at fruit views that are about to
            // be rebuilt.
            _投喂果实实例字典.Clear();
            _投喂目标预约字典.Clear();
        }

        private void 处理行动范围投喂输入()
        {
            // Checks run in order: pen usable, pointer not over another control, pointer inside
            // the area, a placeable fruit selected, no animal under the pointer, so clicks on
            // animals reach them instead of dropping fruit.
            if (!养殖交互可用())
            {
                return;
            }

            if (指针命中阻断交互UI())
            {
                return;
            }

            if (!鼠标位于行动范围())
            {
                return;
            }

            if (!尝试获取当前可放置果实(out int 果实索引, out _))
            {
                return;
            }

            if (点击位置有动物(Input.mousePosition))
            {
                return;
            }

            // A press places at once and arms the repeat timer; holding places again each time it
            // expires, and a failed repeat retries after 0.08 s instead of the full interval.
            if (Input.GetMouseButtonDown(0))
            {
                if (尝试在鼠标位置放置果实(果实索引))
                {
                    _下次长按放置时间 = Time.unscaledTime + Mathf.Max(0.05f, 长按放置间隔);
                }
            }
            else
            {
                if (Input.GetMouseButton(0) && Time.unscaledTime >= _下次长按放置时间)
                {
                    if (尝试在鼠标位置放置果实(果实索引))
                    {
                        _下次长按放置时间 = Time.unscaledTime + Mathf.Max(0.05f, 长按放置间隔);
                    }
                    else
                    {
                        _下次长按放置时间 = Time.unscaledTime + 0.08f;
                    }
                }
            }
        }

        private bool 尝试在鼠标位置放置果实(int 果实索引)
        {
            养殖区存档 当前存档 = 当前养殖存档;
            if (当前存档 == null || 果实投喂层 == null)
            {
                return false;
            }

            if (当前存档.投喂果实列表 == null)
            {
                当前存档.投喂果实列表 = new List<投喂果实存档>();
            }

            // At the cap nothing is placed; the full-field tip shows at most once per cooldown.
            if (当前存档.投喂果实列表.Count >= 场上果实上限)
            {
                double 当前时间 = 家园工具.当前时间戳();
                float 实际冷却 = Mathf.Max(0.2f, 场上果实上限提示冷却秒);
                if (当前时间 - _上次场上果实上限提示时间戳 >= 实际冷却)
                {
                    家园提示.显示(LF("家园新版_养殖_场上果实上限", "场上果实已达上限({0})", 场上果实上限), 提示类型.信息);
                    _上次场上果实上限提示时间戳 = 当前时间;
                }
                return false;
            }

            // Converts the mouse into the fruit layer's local space; a failed conversion places
            // nothing.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(果实投喂层, Input.mousePosition, 获取UI相机(), out Vector2 局部坐标))
            {
                return false;
            }

            局部坐标 = 限制在投喂层内(局部坐标);
            // Fruit may not overlap: an existing fruit within 45% of the fruit width (at least 16)
            // blocks placement, which is 24.3 for the default width 54.
            float 放置半径 = Mathf.Max(16f, 地面果实尺寸.x * 0.45f);
            if (位置附近已有果实(局部坐标, 放置半径))
            {
                return false;
            }

            家园背包管理器 背包 = 家园背包管理器.Instance;
            if (背包 == null)
            {
                return false;
            }

            // The bag is charged only after every placement check has passed.
            if (!背包.消耗果实((果实类型)果实索引, 1))
            {
                return false;
            }

            投喂果实存档 新果实 = new 投喂果实存档
            {
                唯一ID = Guid.NewGuid().ToString("N"),
                果实索引 = 果实索引,
                位置X = 局部坐标.x,
                位置Y = 局部坐标.y
            };

            当前存档.投喂果实列表.Add(新果实);
            创建投喂果实实例(新果实);
            家园管理器.Instance?.保存存档();
            return true;
        }

        private bool 位置附近已有果实(Vector2 位置, float 最小距离)
        {
            // Compares squared distances so no square roots are needed.
            float 最小距离平方 = 最小距离 * 最小距离;
            foreach (var pair in _投喂果实实例字典)
            {
                RectTransform 实例矩形 = pair.Value?.根节点;
                if (实例矩形 == null)
                {
                    continue;
                }

                float 距离平方 = (实例矩形.anchoredPosition - 位置).sqrMagnitude;
                if (距离平方 <= 最小距离平方)
                {
                    return true;
                }
            }

            return false;
        }

        private void 创建投喂果实实例(投喂果实存档 数据)
        {
            if (数据 == null || 果实投喂层 == null)
            {
                return;
            }

            // Saved fruit without an ID gets one here; an ID that already has a view is skipped,
            // so a fruit gets at most one view.
            if (string.IsNullOrEmpty(数据.唯一ID))
            {
                数据.唯一ID = Guid.NewGuid().ToString("N");
            }

            if (_投喂果实实例字典.ContainsKey(数据.唯一ID))
            {
                return;
            }

            // Uses the drop prefab when set, otherwise a view built in code.
            GameObject 实例 = 果实掉落预制体 != null ? Instantiate(果实掉落预制体, 果实投喂层) : null;
            if (实例 == null)
            {
                实例 = 创建运行时掉落物(家园掉落物类型.果实);
            }
            if (实例 == null)
            {
                return;
            }

            实例.name = "投喂果实_" + 数据.唯一ID;

            RectTransform 矩形 = 实例.GetComponent<RectTransform>();
            if (矩形 == null)
            {
                矩形 = 实例.AddComponent<RectTransform>();
            }
            // Anchored at the layer's center with the configured size; the position is clamped
            // into the layer and the area, then written back to the save.
            矩形.SetParent(果实投喂层, false);
            矩形.anchorMin = new Vector2(0.5f, 0.5f);
            矩形.anchorMax = new Vector2(0.5f, 0.5f);
            矩形.pivot = new Vector2(0.5f, 0.5f);
            矩形.sizeDelta = 地面果实尺寸;
            矩形.anchoredPosition = 限制在投喂层内(new Vector2(数据.位置X, 数据.位置Y));

            家园掉落物 掉落物 = 实例.GetComponent<家园掉落物>();
            if (掉落物 == null)
            {
                掉落物 = 实例.AddComponent<家园掉落物>();
            }
            掉落物.掉落类型 = 家园掉落物类型.果实;
            掉落物.数据索引 = 数据.果实索引;
            掉落物.数据ID = 数据.唯一ID;
            掉落物.设置图标(获取果实图标(数据.果实索引));

            // The icon ignores raycasts so clicks over fruit still reach the area and animals.
            Image 图标 = 掉落物.图标 != null ? 掉落物.图标 : 实例.GetComponentInChildren<Image>(true);
            if (图标 != null)
            {
                图标.raycastTarget = false;
            }

            数据.位置X = 矩形.anchoredPosition.x;
            数据.位置Y = 矩形.anchoredPosition.y;

            _投喂果实实例字典[数据.唯一ID] = new 投喂果实实例
            {
                存档 = 数据,
                根节点 = 矩形,
                图标 = 图标,
                初始缩放 = 矩形.localScale
            };
        }

        private void 更新投喂果实视觉()
        {
            if (_投喂果实实例字典.Count == 0)
            {
                return;
            }

            float 当前时间 = Time.unscaledTime;
            foreach (var pair in _投喂果实实例字典)
            {
                投喂果实实例 实例 = pair.Value;
                if (实例?.根节点 == null)
                {
                    continue;
                }

                // Reserved fruit pulses by ±8% at 9 radians per second and is tinted toward pale
                // yellow; unreserved fruit returns to its base scale and white. A zero stored
                // scale counts as one.
                Vector3 缩放基准 = 实例.初始缩放 == Vector3.zero ? Vector3.one : 实例.初始缩放;
                bool 已被预约 = _投喂目标预约字典.ContainsKey(pair.Key);
                if (已被预约)
                {
                    float 缩放波动 = 1f + Mathf.Sin(当前时间 * 9f) * 0.08f;
                    实例.根节点.localScale = 缩放基准 * 缩放波动;
                    if (实例.图标 != null)
                    {
                        实例.图标.color = Color.Lerp(Color.white, new Color(1f, 0.95f, 0.62f, 1f), 0.6f);
                    }
                }
                else
                {
                    实例.根节点.localScale = 缩放基准;
                    if (实例.图标 != null)
                    {
                        实例.图标.color = Color.white;
                    }
                }
            }
        }

        private GameObject 创建运行时掉落物(家园掉落物类型 类型)
        {
            // Built with an image and 家园掉落物 at the ground fruit size; the caller parents and
            // positions it.
            GameObject 对象 = new GameObject("家园掉落物", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(家园掉落物));
            RectTransform 矩形 = 对象.GetComponent<RectTransform>();
            矩形.sizeDelta = 地面果实尺寸;

            Image 图标 = 对象.GetComponent<Image>();
            图标.color = new Color(1f, 1f, 1f, 1f);
            图标.raycastTarget = false;

            家园掉落物 掉落物 = 对象.GetComponent<家园掉落物>();
            掉落物.掉落类型 = 类型;
            掉落物.图标 = 图标;
            return 对象;
        }

        private Vector2 限制在投喂层内(Vector2 localPos)
        {
            if (果实投喂层 == null)
            {
                return 限制到行动范围内(localPos, 12f);
            }

            Rect rect = 果实投喂层.rect;
            // Keeps half the fruit size (at least 8) from the layer's edges, then applies the area
            // clamp with margin 12; size 54 gives an inset of 27.
            float 半宽 = Mathf.Max(8f, 地面果实尺寸.x * 0.5f);
            float 半高 = Mathf.Max(8f, 地面果实尺寸.y * 0.5f);
            localPos.x = Mathf.Clamp(localPos.x, rect.xMin + 半宽, rect.xMax - 半宽);
            localPos.y = Mathf.Clamp(localPos.y, rect.yMin + 半高, rect.yMax - 半高);
            return 限制到行动范围内(localPos, 12f);
        }

        private bool 尝试获取当前可放置果实(out int 果实索引, out Sprite 图标)
        {
            果实索引 = -1;
            图标 = null;

            家园背包管理器 背包 = 家园背包管理器.Instance;
            if (背包 == null)
            {
                return false;
            }

            return 背包.尝试获取当前选中可放置果实(out 果实索引, out 图标);
        }

        /// <summary>
        /// Prefers the bag's selected fruit, then any fruit the bag reports as feedable.
        /// </summary>
        public bool 尝试获取自动喂食果实(out 果实类型 果实)
        {
            // Only meaningful when true. 卷心菜果 is just the placeholder value.
            果实 = 果实类型.卷心菜果;
            家园背包管理器 背包 = 家园背包管理器.Instance;
            if (背包 == null)
            {
                return false;
            }

            // 优先用玩家选中的果实
            if (背包.尝试获取当前选中果实(out 果实))
            {
                return true;
            }

            // 没选中的话，找任意一种果实
            if (!背包.尝试获取可投喂果实索引(out int 果实索引))
            {
                return false;
            }

            果实 = (果实类型)果实索引;
            return true;
        }

        private bool 养殖交互可用()
        {
            // Interaction needs an active area; with no homestead manager present, unlocking is
            // not checked.
            if (养殖区边界 == null || !养殖区边界.gameObject.activeInHierarchy)
            {
                return false;
            }

            家园管理器 管理器 = 家园管理器.Instance;
            return 管理器 == null || 管理器.养殖系统已解锁();
        }

        private bool 鼠标位于行动范围()
        {
            return 屏幕点在行动范围内(Input.mousePosition);
        }

        private bool 指针命中阻断交互UI()
        {
            EventSystem 当前事件系统 = EventSystem.current;
            if (当前事件系统 == null)
            {
                return false;
            }

            // Raycasts every UI element under the mouse into a reused list and reads hits in
            // raycast order: the first hit inside the area lets input through, while a control met
            // before any such hit blocks it.
            _指针射线结果缓存.Clear();
            PointerEventData 点击请求 = new PointerEventData(当前事件系统)
            {
                position = Input.mousePosition
            };
            当前事件系统.RaycastAll(点击请求, _指针射线结果缓存);

            for (int i = 0; i < _指针射线结果缓存.Count; i++)
            {
                GameObject hitObj = _指针射线结果缓存[i].gameObject;
                if (hitObj == null || !hitObj.activeInHierarchy)
                {
                    continue;
                }

                Transform hitTransform = hitObj.transform;
                if (养殖区边界 != null && hitTransform.IsChildOf(养殖区边界))
                {
                    return false;
                }

                if (命中对象是阻断交互UI(hitTransform))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool 命中对象是阻断交互UI(Transform t)
        {
            if (t == null)
            {
                return false;
            }

            // Checks the hit object and all its parents, so an image inside a button also blocks.
            return t.GetComponentInParent<Button>() != null
                || t.GetComponentInParent<Toggle>() != null
                || t.GetComponentInParent<Slider>() != null
                || t.GetComponentInParent<Scrollbar>() != null
                || t.GetComponentInParent<TMP_InputField>() != null;
        }

        private bool 点击位置有动物(Vector2 screenPos)
        {
            Camera 相机 = 获取UI相机();
            foreach (var pair in _动物实例)
            {
                动物行为 动物 = pair.Value;
                if (动物 == null)
                {
                    continue;
                }

                RectTransform 矩形 = 动物.GetComponent<RectTransform>();
                if (矩形 == null || !矩形.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // Checks the whole view rect, then the portrait rect, which may extend past its
                // parent.
                if (RectTransformUtility.RectangleContainsScreenPoint(矩形, screenPos, 相机))
                {
                    return true;
                }

                RectTransform 图标矩形 = 动物.动物图标 != null ? 动物.动物图标.rectTransform : null;
                if (图标矩形 != null && 图标矩形.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(图标矩形, screenPos, 相机))
                {
                    return true;
                }
            }

            return false;
        }

        private Camera 获取UI相机()
        {
            // Screen-space overlay canvases need a null camera for RectTransformUtility; other
            // canvases use their own camera or Camera.main.
            RectTransform 根节点 = 养殖区边界 != null ? 养殖区边界 : transform as RectTransform;
            Canvas 画布 = 根节点 != null ? 根节点.GetComponentInParent<Canvas>() : null;
            if (画布 == null)
            {
                return Camera.main;
            }

            if (画布.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }

            return 画布.worldCamera != null ? 画布.worldCamera : Camera.main;
        }

        private void 更新果实光标()
        {
            if (!养殖交互可用() || !鼠标位于行动范围())
            {
                恢复默认光标();
                return;
            }

            if (!尝试获取当前可放置果实(out int 当前索引, out Sprite 当前图标))
            {
                恢复默认光标();
                return;
            }

            // The cursor is replaced only when it was off or the selected fruit changed, so
            // SetCursor is not called every frame.
            if (!_当前启用果实光标 || _当前光标果实索引 != 当前索引)
            {
                应用果实光标(当前索引, 当前图标);
            }
        }

        private void 应用果实光标(int 果实索引, Sprite 图标)
        {
            if (图标 == null)
            {
                恢复默认光标();
                return;
            }

            // Textures are cached per fruit index and reused; the hotspot is the texture's center.
            if (!_果实光标缓存.TryGetValue(果实索引, out Texture2D 目标纹理) || 目标纹理 == null)
            {
                目标纹理 = 构建果实光标纹理(图标);
                if (目标纹理 == null)
                {
                    恢复默认光标();
                    return;
                }
                _果实光标缓存[果实索引] = 目标纹理;
            }

            _当前光标纹理 = 目标纹理;
            _当前光标果实索引 = 果实索引;
            _当前启用果实光标 = true;
            Cursor.SetCursor(目标纹理, new Vector2(目标纹理.width * 0.5f, 目标纹理.height * 0.5f), CursorMode.Auto);
        }

        private Texture2D 构建果实光标纹理(Sprite 图标)
        {
            if (图标 == null || 图标.texture == null)
            {
                return null;
            }

            Texture2D source = 图标.texture;
            Rect rect = 图标.textureRect;
            // Copies the sprite's rect out of its texture at no less than 4×4; GetPixels throws on
            // a texture that is not CPU-readable, which sends the work to the GPU path.
            int w = Mathf.Max(4, Mathf.RoundToInt(rect.width));
            int h = Mathf.Max(4, Mathf.RoundToInt(rect.height));

            try
            {
                Color[] pixels = source.GetPixels(Mathf.RoundToInt(rect.x), Mathf.RoundToInt(rect.y), w, h);
                Texture2D result = new Texture2D(w, h, TextureFormat.RGBA32, false);
                result.filterMode = FilterMode.Bilinear;
                result.wrapMode = TextureWrapMode.Clamp;
                result.SetPixels(pixels);
                result.Apply();
                return result;
            }
            catch
            {
                return 构建果实光标纹理_安全解码(source, rect, w, h);
            }
        }

        private Texture2D 构建果实光标纹理_安全解码(Texture2D source, Rect rect, int w, int h)
        {
            // GPU copy: the whole source is blitted to a temporary target, the sprite's UV rect is
            // drawn as a quad into a w×h target, and ReadPixels pulls it back; the previous active
            // target is restored and the material destroyed in finally, and any failure returns
            // null.
            RenderTexture temp = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
            RenderTexture previous = RenderTexture.active;
            Material blitMaterial = null;

            try
            {
                RenderTexture copy = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(source, copy);

                RenderTexture.active = temp;
                GL.Clear(true, true, Color.clear);

                blitMaterial = new Material(Shader.Find("Sprites/Default"));
                blitMaterial.mainTexture = copy;

                // UVs are the rect divided by the source size; a 64-wide rect at x 128 in a
                // 512-wide texture spans u 0.25 to 0.375.
                float u0 = rect.x / source.width;
                float v0 = rect.y / source.height;
                float u1 = (rect.x + w) / source.width;
                float v1 = (rect.y + h) / source.height;

                GL.PushMatrix();
                GL.LoadOrtho();
                blitMaterial.SetPass(0);
                GL.Begin(GL.QUADS);
                GL.TexCoord2(u0, v0); GL.Vertex3(0, 0, 0);
                GL.TexCoord2(u1, v0); GL.Vertex3(1, 0, 0);
                GL.TexCoord2(u1, v1); GL.Vertex3(1, 1, 0);
                GL.TexCoord2(u0, v1); GL.Vertex3(0, 1, 0);
                GL.End();
                GL.PopMatrix();

                RenderTexture.ReleaseTemporary(copy);

                Texture2D result = new Texture2D(w, h, TextureFormat.RGBA32, false);
                result.filterMode = FilterMode.Bilinear;
                result.wrapMode = TextureWrapMode.Clamp;
                result.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                result.Apply();
                return result;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (blitMaterial != null)
                {
                    Destroy(blitMaterial);
                }

                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temp);
            }
        }

        private void 恢复默认光标()
        {
            // Resets only when this class applied a fruit cursor, leaving other cursors alone.
            if (_当前启用果实光标)
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                _当前启用果实光标 = false;
                _当前光标果实索引 = -1;
                _当前光标纹理 = null;
            }
        }

        public void 恢复默认光标外部调用()
        {
            // Forces the flag so the reset runs even when this class believes no fruit cursor is
            // shown.
            _当前启用果实光标 = true;
            恢复默认光标();
        }

        private Sprite 获取果实图标(int 果实索引)
        {
            家园背包管理器 背包 = 家园背包管理器.Instance;
            // Out-of-range indexes give no icon; otherwise the bag's fruit config icon wins over
            // the matching plant config's icon.
            int 果实数量 = Enum.GetValues(typeof(果实类型)).Length;
            if (果实索引 < 0 || 果实索引 >= 果实数量)
            {
                return null;
            }

            Sprite 背包配置图标 = 背包?.获取果实配置((果实类型)果实索引)?.图标;
            if (背包配置图标 != null)
            {
                return 背包配置图标;
            }

            var 植物配置 = 家园管理器.Instance?.获取果实对应植物配置(果实索引);
            if (植物配置 == null)
            {
                return null;
            }

            return 植物配置.图标;
        }

        public bool 动物需要觅食(动物存档 动物)
        {
            if (动物 == null)
            {
                return false;
            }

            // The threshold is clamped to 0–1 and scaled to 100, so 0.7 makes hunger below 70
            // count as hungry.
            float 饥饿阈值 = Mathf.Clamp01(觅食饥饿阈值) * 100f;
            return 动物.饥饿值 < 饥饿阈值;
        }

        public bool 尝试获取最近投喂果实(Vector2 当前位置, out 投喂目标 目标, string 动物ID = null)
        {
            目标 = default;
            if (_投喂果实实例字典.Count == 0)
            {
                return false;
            }

            // Finds the nearest fruit by squared distance among those this animal may take:
            // unreserved, expired or already reserved by it. With an animal ID the winner is
            // reserved for 8 s; without one nothing is reserved and fruit held by others is
            // skipped.
            bool 已找到 = false;
            float 最短距离 = float.MaxValue;
            double now = 家园工具.当前时间戳();
            foreach (var pair in _投喂果实实例字典)
            {
                投喂果实实例 实例 = pair.Value;
                if (实例?.根节点 == null || 实例.存档 == null)
                {
                    continue;
                }

                if (!投喂目标可被该动物占用(实例.存档.唯一ID, 动物ID, now))
                {
                    continue;
                }

                Vector2 pos = 实例.根节点.anchoredPosition;
                float dist = (当前位置 - pos).sqrMagnitude;
                if (dist >= 最短距离)
                {
                    continue;
                }

                最短距离 = dist;
                目标 = new 投喂目标
                {
                    唯一ID = 实例.存档.唯一ID,
                    果实索引 = 实例.存档.果实索引,
                    位置 = pos
                };
                已找到 = true;
            }

            if (已找到 && !string.IsNullOrEmpty(动物ID))
            {
                _投喂目标预约字典[目标.唯一ID] = (动物ID, now + 投喂目标预约时长秒);
            }

            return 已找到;
        }

        public bool 尝试让动物吃掉果实(string 动物ID, string 果实ID, Vector2 动物位置, float 到达距离 = 52f)
        {
            // Eating requires the animal to exist and still be hungry, the fruit to exist, the
            // reservation to allow it and the animal to be within reach (at least 8, default 52).
            if (string.IsNullOrEmpty(动物ID) || string.IsNullOrEmpty(果实ID))
            {
                return false;
            }

            养殖区存档 存档 = 当前养殖存档;
            动物存档 动物 = 存档?.动物列表.Find(a => a.唯一ID == 动物ID);
            if (动物 == null || !动物需要觅食(动物))
            {
                return false;
            }

            if (!_投喂果实实例字典.TryGetValue(果实ID, out var 果实实例) || 果实实例?.存档 == null)
            {
                return false;
            }
            double now = 家园工具.当前时间戳();
            if (!投喂目标可被该动物占用(果实ID, 动物ID, now))
            {
                return false;
            }

            Vector2 果实位置 = 果实实例.根节点 != null
                ? 果实实例.根节点.anchoredPosition
                : new Vector2(果实实例.存档.位置X, 果实实例.存档.位置Y);
            float 判定距离 = Mathf.Max(8f, 到达距离);
            // Out of reach releases this animal's reservation so others can target the fruit.
            if ((动物位置 - 果实位置).sqrMagnitude > 判定距离 * 判定距离)
            {
                释放投喂目标预约(果实ID, 动物ID);
                return false;
            }

            // Hunger rises by the fruit's nutrition, clamped to 5–60 or 25 without config, and is
            // capped at 100.
            int 恢复饥饿值 = 获取果实恢复饥饿值(果实实例.存档.果实索引);
            动物.饥饿值 = Mathf.Clamp(动物.饥饿值 + 恢复饥饿值, 0f, 100f);
            动物.上次饥饿更新时间戳 = 家园工具.当前时间戳();

            // The view, the reservation and the save entry are all removed so the three stores
            // stay in step.
            if (果实实例.根节点 != null)
            {
                Destroy(果实实例.根节点.gameObject);
            }
            _投喂果实实例字典.Remove(果实ID);
            _投喂目标预约字典.Remove(果实ID);
            存档.投喂果实列表.RemoveAll(x => x != null && x.唯一ID == 果实ID);

            // Each eaten fruit adds one 粪便 to the bag and starts the manure flight, which ends by
            // speeding up a random plot.
            if (当前背包存档 != null)
            {
                当前背包存档.粪便数量 += 1;
                家园背包管理器.Instance?.刷新UI();
            }

            StartCoroutine(粪便飞行动画协程(动物位置, null));
            家园管理器.Instance?.保存存档();
            return true;
        }

        public bool 尝试让动物吃掉果实(string 动物ID, 果实类型 果实类型, Vector2 动物位置)
        {
            if (string.IsNullOrEmpty(动物ID))
            {
                return false;
            }

            // Feeds straight from bag counts instead of ground fruit; this path also raises mood
            // by 30 and plays the eat sound.
            动物存档 动物 = 当前养殖存档?.动物列表.Find(a => a.唯一ID == 动物ID);
            if (动物 == null || !动物需要觅食(动物))
            {
                return false;
            }

            家园背包存档 背包 = 当前背包存档;
            if (背包?.果实数量 == null)
            {
                return false;
            }

            int 果实下标 = (int)果实类型;
            if (果实下标 < 0 || 果实下标 >= 背包.果实数量.Length)
            {
                return false;
            }

            if (背包.果实数量[果实下标] <= 0)
            {
                return false;
            }

            背包.果实数量[果实下标] -= 1;
            int 恢复饥饿值 = 获取果实恢复饥饿值(果实下标);
            动物.饥饿值 = Mathf.Clamp(动物.饥饿值 + 恢复饥饿值, 0f, 100f);
            动物.上次饥饿更新时间戳 = 家园工具.当前时间戳();

            动物.心情值 = Mathf.Clamp(动物.心情值 + 30f, 0f, 100f);
            动物.上次心情更新时间戳 = 家园工具.当前时间戳();

            if (背包 != null)
            {
                背包.粪便数量 += 1;
                家园背包管理器.Instance?.刷新UI();
            }

            if (家园管理器.可播放家园音效() && 吃果实音效 != null && Camera.main != null)
            {
                声音.播放世界音效(吃果实音效, 动物位置, 0.6f, 1f);
            }

            StartCoroutine(粪便飞行动画协程(动物位置, null));
            家园管理器.Instance?.保存存档();
            return true;
        }

        private void 显示水消耗飘字(Vector2 位置, int 消耗量)
        {
            // 创建飘字对象
            GameObject 飘字对象 = new GameObject("水消耗飘字");
            // Builds a floating −N with a water icon beside it under its own sorting canvas at
            // order 101, starting 40 units right of the given point, and hands it to the float
            // coroutine.
            飘字对象.transform.SetParent(特效容器 != null ? 特效容器 : transform, false);

            // 添加Canvas组件确保在最前显示
            var canvas = 飘字对象.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 101; // 比背景UI高

            // 文本和图标横向排列的内容容器
            GameObject 内容对象 = new GameObject("内容");
            内容对象.transform.SetParent(飘字对象.transform, false);
            内容对象.AddComponent<RectTransform>().sizeDelta = new Vector2(150, 50);
            var 布局 = 内容对象.AddComponent<HorizontalLayoutGroup>();
            布局.childAlignment = TextAnchor.MiddleCenter;
            布局.spacing = 5f;
            布局.childControlWidth = false;
            布局.childControlHeight = false;
            布局.childForceExpandWidth = false;
            布局.childForceExpandHeight = false;

            // 创建文本
            GameObject 文本对象 = new GameObject("文本");
            文本对象.transform.SetParent(内容对象.transform, false);
            var 文本组件 = 文本对象.AddComponent<TextMeshProUGUI>();
            文本组件.text = $"-{消耗量}";
            文本组件.fontSize = 28;
            文本组件.color = new Color(0.3f, 0.6f, 1f, 1f); // 蓝色
            文本组件.alignment = TextAlignmentOptions.Center;
            文本组件.fontStyle = FontStyles.Bold;
            文本组件.raycastTarget = false;

            // 添加黑色描边让文字更清晰
            var 描边 = 文本对象.AddComponent<Outline>();
            描边.effectColor = new Color(0f, 0f, 0f, 0.8f);
            描边.effectDistance = new Vector2(2, -2);

            RectTransform 文本矩形 = 文本对象.GetComponent<RectTransform>();
            文本矩形.sizeDelta = new Vector2(80, 50);

            // 创建水滴图标
            if (水资源图标 != null)
            {
                GameObject 图标对象 = new GameObject("图标");
                图标对象.transform.SetParent(内容对象.transform, false);
                var 图标组件 = 图标对象.AddComponent<Image>();
                图标组件.sprite = 水资源图标;
                图标组件.raycastTarget = false;
                图标对象.GetComponent<RectTransform>().sizeDelta = new Vector2(32, 32);
            }

            // 设置容器大小
            RectTransform 容器矩形 = 飘字对象.GetComponent<RectTransform>();
            容器矩形.sizeDelta = new Vector2(150, 50);

            // 设置初始位置
            容器矩形.position = 位置 + Vector2.right * 40;

            // 启动飘动动画
            StartCoroutine(飘字动画协程(容器矩形, 文本组件));
        }

        /// <summary>
        /// 显示缺水警告飘字（动物因缺水饥饿值下降时）
        /// </summary>
        private void 显示缺水警告飘字(Vector2 位置)
        {
            // The warning text is red with an outline, starts 60 units above the point and uses
            // the same float coroutine.
            GameObject 飘字对象 = new GameObject("缺水警告飘字");
            飘字对象.transform.SetParent(特效容器 != null ? 特效容器 : transform, false);

            var canvas = 飘字对象.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 101;

            // 红色警告文字
            var 文本组件 = 飘字对象.AddComponent<TextMeshProUGUI>();
            文本组件.text = L("家园新版_养殖_缺水警告", "缺水!");
            文本组件.fontSize = 32;
            文本组件.color = new Color(1f, 0.3f, 0.3f, 1f); // 红色
            文本组件.alignment = TextAlignmentOptions.Center;
            文本组件.fontStyle = FontStyles.Bold;
            文本组件.raycastTarget = false;

            var 描边 = 飘字对象.AddComponent<Outline>();
            描边.effectColor = new Color(0f, 0f, 0f, 0.8f);
            描边.effectDistance = new Vector2(2, -2);

            RectTransform 容器矩形 = 飘字对象.GetComponent<RectTransform>();
            容器矩形.sizeDelta = new Vector2(120, 50);
            容器矩形.position = 位置 + Vector2.up * 60;

            StartCoroutine(飘字动画协程(容器矩形, 文本组件));
        }

        private System.Collections.IEnumerator 飘字动画协程(RectTransform rt, TextMeshProUGUI text)
        {
            // Rises 80 units over 1.2 s of scaled time; opacity holds for the first 60% and then
            // fades linearly, so at t = 0.8 alpha is 0.5. The object is destroyed at the end.
            Vector3 起始位置 = rt.position;
            // 向上飘动80像素
            Vector3 目标位置 = 起始位置 + Vector3.up * 80;
            float 时长 = 1.2f;
            float t = 0f;
            Color 初始颜色 = text.color;

            while (t < 1f)
            {
                t += Time.deltaTime / 时长;
                rt.position = Vector3.Lerp(起始位置, 目标位置, t);
                // 透明度先保持不变，后期快速渐出
                if (t > 0.6f)
                {
                    float 透明度t = (t - 0.6f) / 0.4f;
                    text.color = new Color(初始颜色.r, 初始颜色.g, 初始颜色.b, 1f - 透明度t);
                }
                yield return null;
            }

            Destroy(rt.gameObject);
        }

        private void 尝试显示缺水警告(string 动物ID, Vector2 位置, double 当前时间)
        {
            // Without an ID the warning shows on every call; with one it shows at most once per
            // cooldown (at least 0.5 s), the first call always showing.
            if (string.IsNullOrEmpty(动物ID))
            {
                显示缺水警告飘字(位置);
                return;
            }

            float 冷却秒 = Mathf.Max(0.5f, 缺水警告冷却秒);
            if (!_动物缺水提示时间戳.TryGetValue(动物ID, out double 上次提示时间))
            {
                _动物缺水提示时间戳[动物ID] = 当前时间;
                显示缺水警告飘字(位置);
                return;
            }

            if (当前时间 - 上次提示时间 >= 冷却秒)
            {
                _动物缺水提示时间戳[动物ID] = 当前时间;
                显示缺水警告飘字(位置);
            }
        }

        public void 释放投喂目标预约(string 果实ID, string 动物ID = null)
        {
            // Removes the reservation only when no animal ID is given or the ID matches the
            // holder.
            if (string.IsNullOrEmpty(果实ID))
            {
                return;
            }

            if (!_投喂目标预约字典.TryGetValue(果实ID, out var 预约))
            {
                return;
            }

            if (!string.IsNullOrEmpty(动物ID) && 预约.动物ID != 动物ID)
            {
                return;
            }

            _投喂目标预约字典.Remove(果实ID);
        }

        private void 清理过期投喂目标预约()
        {
            if (_投喂目标预约字典 == null || _投喂目标预约字典.Count == 0)
            {
                return;
            }

            // Drops reservations whose fruit is gone or whose expiry has passed; keys are
            // collected first because a dictionary cannot change while it is enumerated.
            double now = 家园工具.当前时间戳();
            List<string> 删除列表 = new List<string>();
            foreach (var pair in _投喂目标预约字典)
            {
                if (!_投喂果实实例字典.ContainsKey(pair.Key) || pair.Value.预约到期时间戳 <= now)
                {
                    删除列表.Add(pair.Key);
                }
            }

            for (int i = 0; i < 删除列表.Count; i++)
            {
                _投喂目标预约字典.Remove(删除列表[i]);
            }
        }

        private bool 投喂目标可被该动物占用(string 果实ID, string 动物ID, double now)
        {
            // Empty fruit IDs are refused and expired reservations are removed here; a live
            // reservation belongs only to its holder, so a call without an animal ID is refused.
            if (string.IsNullOrEmpty(果实ID))
            {
                return false;
            }

            if (!_投喂目标预约字典.TryGetValue(果实ID, out var 预约))
            {
                return true;
            }

            if (预约.预约到期时间戳 <= now)
            {
                _投喂目标预约字典.Remove(果实ID);
                return true;
            }

            return !string.IsNullOrEmpty(动物ID) && 预约.动物ID == 动物ID;
        }

        private int 获取果实恢复饥饿值(int 果实索引)
        {
            家园背包管理器 背包 = 家园背包管理器.Instance;
            int 果实数量 = Enum.GetValues(typeof(果实类型)).Length;
            // Nutrition comes from the bag's fruit config clamped to 5–60; unknown fruit or
            // missing config gives 25.
            if (背包 != null && 果实索引 >= 0 && 果实索引 < 果实数量)
            {
                果实配置 配置 = 背包.获取果实配置((果实类型)果实索引);
                if (配置 != null && 配置.营养值 > 0)
                {
                    return Mathf.Clamp(配置.营养值, 5, 60);
                }
            }

            return 25;
        }

        private void 更新动物金币积攒()
        {
            养殖区存档 存档 = 当前养殖存档;
            if (存档 == null)
            {
                return;
            }

            // One frame of the live simulation, all driven by timestamps: mood first, then per
            // animal growth, water, hunger and produce, then a save when anything changed, and
            // breeding last.
            double 当前时间 = 家园工具.当前时间戳();
            bool 是否改动 = false;
            bool 是否产出 = false;
            bool 状态是否改动 = false;

            更新动物心情与羁绊(当前时间, 存档.动物列表);

            for (int g = 0; g < 存档.动物列表.Count; g++)
            {
                动物存档 动物 = 存档.动物列表[g];
                // Traits are normalized every frame so the trait comparisons below use plain
                // equality.
                动物.词条 = 规范化词条(动物.词条);

                // A zero timestamp means the field was never set; it is set to now, and an unset
                // hunger timer with zero hunger also refills hunger to 100.
                if (动物.上次饥饿更新时间戳 <= 0)
                {
                    动物.上次饥饿更新时间戳 = 当前时间;
                    状态是否改动 = true;
                    if (动物.饥饿值 <= 0)
                    {
                        动物.饥饿值 = 100f;
                    }
                }

                if (检查动物成长(动物, 当前时间))
                {
                    是否改动 = true;
                }

                动物配置 配置 = 获取动物配置(动物.类型);
                if (配置 == null)
                {
                    continue;
                }

                if (动物.上次产物时间戳 <= 0)
                {
                    动物.上次产物时间戳 = 当前时间;
                    状态是否改动 = true;
                }

                if (动物.上次水消耗时间戳 <= 0)
                {
                    动物.上次水消耗时间戳 = 当前时间;
                    状态是否改动 = true;
                }

                if (float.IsNaN(动物.饥饿值) || float.IsInfinity(动物.饥饿值))
                {
                    动物.饥饿值 = 100f;
                    状态是否改动 = true;
                }

                // 水资源消耗
                double 经过小时 = (当前时间 - 动物.上次水消耗时间戳) / 3600.0;
                if (经过小时 >= 0.1)
                {
                    float 总消耗 = (float)经过小时 * 配置.每小时水消耗;
                    if (总消耗 >= 1f)
                    {
                        if (GamePlay.Instance?.资源 != null)
                        {
                            // Takes at most what the player has; with zero water, hunger drops by
                            // half the accrued amount instead and a throttled warning appears.
                            int 消耗量 = Mathf.Min(GamePlay.Instance.资源.水, Mathf.FloorToInt(总消耗));
                            if (消耗量 > 0)
                            {
                                GamePlay.Instance.资源.水 -= 消耗量;
                                动物.上次水消耗时间戳 = 当前时间;

                                // 显示水消耗飘字
                                if (_动物实例.TryGetValue(动物.唯一ID, out 动物行为 动物行为))
                                {
                                    Vector2 飘字位置 = 动物行为.GetComponent<RectTransform>()?.anchoredPosition ?? Vector2.zero;
                                    显示水消耗飘字(飘字位置, 消耗量);
                                }
                            }
                            else
                            {
                                // 缺水惩罚：加速饥饿值下降
                                float 缺水惩罚 = (float)经过小时 * 配置.每小时水消耗 * 0.5f;
                                动物.饥饿值 = Mathf.Clamp(动物.饥饿值 - 缺水惩罚, 0f, 100f);
                                动物.上次水消耗时间戳 = 当前时间;

                                // 缺水警告飘字（带冷却，避免刷屏）
                                if (_动物实例.TryGetValue(动物.唯一ID, out 动物行为 动物行为缺水))
                                {
                                    Vector2 飘字位置 = 动物行为缺水.GetComponent<RectTransform>()?.anchoredPosition ?? Vector2.zero;
                                    尝试显示缺水警告(动物.唯一ID, 飘字位置, 当前时间);
                                }
                            }
                        }
                    }
                }

                // 饥饿值下降
                double 经过分钟 = (当前时间 - 动物.上次饥饿更新时间戳) / 60.0;
                if (经过分钟 >= 0.05)
                {
                    float 词条饥饿修正 = 动物.词条 == 词条_大胃王 ? 1.5f : (动物.词条 == 词条_耐饿 ? 0.6f : 1f);
                    float 饥饿损失 = (float)经过分钟 * 配置.每分钟饥饿下降 * 词条饥饿修正;
                    动物.饥饿值 = Mathf.Clamp(动物.饥饿值 - 饥饿损失, 0f, 100f);
                    动物.上次饥饿更新时间戳 = 当前时间;
                }

                // 产物产出
                if (尝试结算动物产物(动物, 配置, 当前时间))
                {
                    是否改动 = true;
                    是否产出 = true;
                }
            }

            if (是否产出)
            {
                家园背包管理器.Instance?.刷新UI();
            }

            if (是否改动 || 状态是否改动)
            {
                家园管理器.Instance?.保存存档();
            }

            处理繁衍逻辑(当前时间, 存档.动物列表);
        }

        private void 更新动物心情与羁绊(double 当前时间, List<动物存档> 动物列表)
        {
            // 1. 心情自然下降
            for (int i = 0; i < 动物列表.Count; i++)
            {
                // Mood loses 2 per minute, settled in steps once 6 s have passed; an unset timer
                // starts now and refills zero mood to 100.
                var 动物 = 动物列表[i];
                if (动物.上次心情更新时间戳 <= 0)
                {
                    动物.上次心情更新时间戳 = 当前时间;
                    if (动物.心情值 <= 0) 动物.心情值 = 100f;
                }

                double 经过分钟 = (当前时间 - 动物.上次心情更新时间戳) / 60.0;
                if (经过分钟 >= 0.1)
                {
                    float 心情衰减 = (float)经过分钟 * 心情自然衰减每分钟;
                    动物.心情值 = Mathf.Clamp(动物.心情值 - 心情衰减, 0f, 100f);
                    动物.上次心情更新时间戳 = 当前时间;
                }
            }

            // 2. 处理靠近同类获得心情
            for (int i = 0; i < 动物列表.Count; i++)
            {
                // Adults below full mood gain 3 per second (6 for 亲人) while any same-type animal
                // stands within 50 units; this gain is scaled by frame time every frame rather
                // than settled from timestamps.
                var 动物 = 动物列表[i];
                if (动物.阶段 != 动物阶段.成年 || 动物.心情值 >= 100f) continue;

                var 动物A矩形位置 = new Vector2(动物.位置X, 动物.位置Y);
                if (_动物实例.TryGetValue(动物.唯一ID, out var 实例A) && 实例A != null)
                {
                    var rt = 实例A.GetComponent<RectTransform>();
                    if (rt) 动物A矩形位置 = rt.anchoredPosition;
                }

                bool 靠近同类 = false;
                for (int j = 0; j < 动物列表.Count; j++)
                {
                    if (i == j) continue;
                    var targetAnimal = 动物列表[j];
                    if (动物.类型 != targetAnimal.类型) continue;

                    var 动物B矩形位置 = new Vector2(targetAnimal.位置X, targetAnimal.位置Y);
                    if (_动物实例.TryGetValue(targetAnimal.唯一ID, out var 实例B) && 实例B != null)
                    {
                        var rt = 实例B.GetComponent<RectTransform>();
                        if (rt) 动物B矩形位置 = rt.anchoredPosition;
                    }

                    // 靠近范围在 50 单位以内
                    if ((动物A矩形位置 - 动物B矩形位置).sqrMagnitude < 2500f)
                    {
                        靠近同类 = true;
                        break;
                    }
                }

                if (靠近同类)
                {
                    // 基础赋予：每秒恢复一定心情
                    float 亲人加成 = 动物.词条 == 词条_亲人 ? 2.0f : 1.0f;
                    动物.心情值 = Mathf.Clamp(动物.心情值 + 3f * Time.deltaTime * 亲人加成, 0f, 100f);
                }
            }
        }

        private void 处理繁衍逻辑(double 当前时间, List<动物存档> 动物列表)
        {
            // Breeding is checked every 5 s of frame time and only while the pen has room.
            _繁衍判定计时 += Time.deltaTime;
            if (_繁衍判定计时 < 繁衍判定间隔秒)
            {
                return;
            }
            _繁衍判定计时 = 0f;

            if (动物列表.Count >= 当前养殖存档.动物栏容量)
            {
                return; // 动物栏满了不能繁殖
            }

            // Parents must be adults with hunger and mood both at 90 or more; a pair must share
            // type and quality and stand within 60 units.
            List<动物存档> 符合条件的成年动物 = new List<动物存档>();
            for (int i = 0; i < 动物列表.Count; i++)
            {
                var 动物 = 动物列表[i];
                if (动物.阶段 == 动物阶段.成年 && 动物.饥饿值 >= 90f && 动物.心情值 >= 90f)
                {
                    符合条件的成年动物.Add(动物);
                }
            }

            if (符合条件的成年动物.Count >= 2)
            {
                for (int i = 0; i < 符合条件的成年动物.Count; i++)
                {
                    var dA = 符合条件的成年动物[i];
                    for (int j = i + 1; j < 符合条件的成年动物.Count; j++)
                    {
                        var dB = 符合条件的成年动物[j];
                        if (dA.类型 != dB.类型 || dA.品质 != dB.品质) continue;

                        var posA = new Vector2(dA.位置X, dA.位置Y);
                        if (_动物实例.TryGetValue(dA.唯一ID, out var iA) && iA != null)
                        {
                            var rt = iA.GetComponent<RectTransform>();
                            if (rt) posA = rt.anchoredPosition;
                        }

                        var posB = new Vector2(dB.位置X, dB.位置Y);
                        if (_动物实例.TryGetValue(dB.唯一ID, out var iB) && iB != null)
                        {
                            var rt = iB.GetComponent<RectTransform>();
                            if (rt) posB = rt.anchoredPosition;
                        }

                        // 双方距离较近时按概率触发繁殖（每5秒判定一次，5%概率）
                        if ((posA - posB).sqrMagnitude < 3600f && UnityEngine.Random.value < 0.05f)
                        {
                            // 双方饥饿值各减20
                            dA.饥饿值 = Mathf.Clamp(dA.饥饿值 - 20f, 0f, 100f);
                            dB.饥饿值 = Mathf.Clamp(dB.饥饿值 - 20f, 0f, 100f);
                            // 繁殖后心情下降30
                            dA.心情值 -= 30f;
                            // Mood is lowered without clamping; parents had at least 90, so it
                            // stays at 60 or above.
                            dB.心情值 -= 30f;

                            // 产生下一代
                            int 幼体品质 = dA.品质;
                            if (dA.品质 < 7 && UnityEngine.Random.value < 0.20f) // 20%概率品质+1
                            {
                                幼体品质 += 1;
                            }
                            // The child takes parent A's type and a random trait from the draw
                            // pool; 创建新动物 checks capacity again and writes the save.
                            string 随机词条 = 动物随机词条库[UnityEngine.Random.Range(0, 动物随机词条库.Length)];
                            创建新动物(dA.类型, 幼体品质, 随机词条);

                            if (特效容器 != null)
                            {
                                // 播放粉色爱心闪光特效
                                Vector2 重心 = (posA + posB) / 2f;
                                AffixVFXHelper.播放闪光核心特效(重心, new Color(1f, 0.4f, 0.6f), 0.5f, 0.5f);
                            }
                            return; // 本次繁衍已经触发，返回等下次判定
                        }
                    }
                }
            }
        }

        private bool 尝试结算动物产物(动物存档 动物, 动物配置 配置, double 当前时间)
        {
            // Settles produce only for adults fed at least to 产物所需最低饱腹 and adds it straight to the
            // bag's product counts.
            if (动物 == null || 配置 == null)
            {
                return false;
            }

            if (动物.阶段 != 动物阶段.成年)
            {
                return false;
            }

            if (动物.饥饿值 < Mathf.Clamp(配置.产物所需最低饱腹, 0f, 100f))
            {
                return false;
            }

            if (配置.成年产物间隔秒 <= 0f || 配置.单次产物数量 <= 0)
            {
                return false;
            }

            家园背包存档 背包 = 当前背包存档;
            if (背包 == null)
            {
                return false;
            }

            // The bag's product array is resized to the number of product types, keeping existing
            // counts.
            int 产物槽位数量 = Enum.GetValues(typeof(动物产物类型)).Length;
            if (背包.动物产物数量 == null || 背包.动物产物数量.Length != 产物槽位数量)
            {
                背包.动物产物数量 = 调整数组长度(背包.动物产物数量, 产物槽位数量);
            }

            if (背包.动物产物数量 == null || 背包.动物产物数量.Length == 0)
            {
                return false;
            }

            float 词条产物系数 = 动物.词条 == 词条_多产 ? 0.8f : 1f;
            float 实际产物间隔 = 配置.成年产物间隔秒 * 词条产物系数;

            // A timestamp more than 1 s in the future is pulled back to one interval before now,
            // so production can resume at once.
            if (动物.上次产物时间戳 > 当前时间 + 1.0)
            {
                Debug.LogWarning($"[养殖] 检测到动物上次产物时间戳异常(未来时间)，已矫正：动物={动物.唯一ID} 类型={动物.类型} 上次={动物.上次产物时间戳:F0} 当前={当前时间:F0}");
                动物.上次产物时间戳 = 当前时间 - 实际产物间隔;
            }

            double 经过秒数 = 当前时间 - 动物.上次产物时间戳;
            if (经过秒数 < 实际产物间隔)
            {
                return false;
            }

            // At most six rounds are paid per frame and the timestamp moves by whole rounds, so
            // the remainder carries over and a longer backlog is paid on later frames. A 1500 s
            // interval becomes 1200 for 多产; 4000 s elapsed pays 3 rounds of 51 items (153) and
            // leaves 400 s.
            int 可结算轮数 = Mathf.Clamp(Mathf.FloorToInt((float)(经过秒数 / 实际产物间隔)), 1, 6);
            int 产物索引 = (int)配置.产物类型;
            // When the product index does not fit the bag, the animal type index is used; if that
            // also fails nothing is paid.
            if (产物索引 < 0 || 产物索引 >= 背包.动物产物数量.Length)
            {
                int 回退索引 = (int)动物.类型;
                if (回退索引 < 0 || 回退索引 >= 背包.动物产物数量.Length)
                {
                    Debug.LogError($"[养殖] 动物产物索引无效且无法回退：动物={动物.唯一ID} 类型={动物.类型} 配置索引={产物索引} 槽位数={背包.动物产物数量.Length}");
                    return false;
                }

                Debug.LogWarning($"[养殖] 动物产物索引异常，已回退到动物类型索引：动物={动物.唯一ID} 类型={动物.类型} 配置索引={产物索引} 回退索引={回退索引}");
                产物索引 = 回退索引;
            }

            int 增加数量 = 可结算轮数 * Mathf.Max(1, 配置.单次产物数量);
            背包.动物产物数量[产物索引] += 增加数量;
            动物.上次产物时间戳 += 实际产物间隔 * 可结算轮数;
            return true;
        }

        private static int[] 调整数组长度(int[] 原数组, int 目标长度)
        {
            // Returns the same array when its length already matches; otherwise copies the
            // overlapping prefix into a new zero-filled array.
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

        private bool 检查动物成长(动物存档 动物, double 当前时间)
        {
            if (动物 == null || 动物.阶段 != 动物阶段.幼体)
            {
                return false;
            }

            动物配置 配置 = 获取动物配置(动物.类型);
            if (配置 == null)
            {
                return false;
            }

            // An animal becomes adult once its age reaches 成长时间秒, and its view is swapped for the
            // adult prefab with the growth effect.
            if (当前时间 - 动物.出生时间戳 < 配置.成长时间秒)
            {
                return false;
            }

            动物.阶段 = 动物阶段.成年;
            替换动物阶段实例(动物, true);
            return true;
        }

        private void 替换动物阶段实例(动物存档 动物, bool 播放成长特效)
        {
            if (动物 == null || 动物容器 == null)
            {
                return;
            }

            // The old view's live position is saved before it is destroyed so the new stage
            // appears in the same spot.
            if (_动物实例.TryGetValue(动物.唯一ID, out 动物行为 旧实例) && 旧实例 != null)
            {
                RectTransform 旧矩形 = 旧实例.GetComponent<RectTransform>();
                if (旧矩形 != null)
                {
                    动物.位置X = 旧矩形.anchoredPosition.x;
                    动物.位置Y = 旧矩形.anchoredPosition.y;
                }
                else
                {
                    动物.位置X = 旧实例.transform.localPosition.x;
                    动物.位置Y = 旧实例.transform.localPosition.y;
                }

                Destroy(旧实例.gameObject);
                _动物实例.Remove(动物.唯一ID);
            }

            创建动物实例(动物);
            if (播放成长特效 && _动物实例.TryGetValue(动物.唯一ID, out 动物行为 新实例))
            {
                新实例.播放成长特效();
            }
        }

        public void 抚摸动物(string 动物ID, bool 请求保存 = true)
        {
            家园管理器 管理器 = 家园管理器.Instance;
            养殖区存档 存档 = 当前养殖存档;
            if (管理器 == null || 存档 == null)
            {
                return;
            }

            动物存档 动物 = 存档.动物列表.Find(a => a.唯一ID == 动物ID);
            if (动物 == null)
            {
                return;
            }

            if (动物.心情值 < 100f)
            {
                // Petting adds 5 mood, or 15 for 亲人, only below 100, and plays a small heart flash
                // 50 units above the view.
                float 奖励 = 动物.词条 == 词条_亲人 ? 15f : 5f;
                动物.心情值 = Mathf.Clamp(动物.心情值 + 奖励, 0f, 100f);
                动物.上次心情更新时间戳 = 家园工具.当前时间戳();

                // 播放小爱心闪光特效
                _动物实例.TryGetValue(动物ID, out 动物行为 动物组件);
                if (动物组件 != null && 特效容器 != null)
                {
                    AffixVFXHelper.播放闪光核心特效(动物组件.transform.position + Vector3.up * 50f, new Color(1f, 0.4f, 0.6f), 0.3f, 0.3f);
                }
            }

            if (请求保存)
            {
                管理器.保存存档();
            }
        }

        public bool 出售动物(string 动物ID)
        {
            家园管理器 管理器 = 家园管理器.Instance;
            养殖区存档 存档 = 当前养殖存档;
            if (管理器 == null || 存档 == null)
            {
                return false;
            }

            动物存档 目标 = 存档.动物列表.Find(a => a.唯一ID == 动物ID);
            if (目标 == null)
            {
                return false;
            }

            // Pays diamonds first, then removes the save entry, the view, the water-warning
            // cooldown and any popup references to this ID before refreshing and saving.
            家园工具.增加钻石(获取出售价格(目标));
            GamePlay.Instance?.刷新资源();

            存档.动物列表.Remove(目标);
            if (_动物实例.TryGetValue(动物ID, out 动物行为 实例))
            {
                Destroy(实例.gameObject);
                _动物实例.Remove(动物ID);
            }
            _动物缺水提示时间戳.Remove(动物ID);
            if (_当前详情动物ID == 动物ID)
            {
                _当前详情动物ID = string.Empty;
            }
            if (_待确认出售动物ID == 动物ID)
            {
                _待确认出售动物ID = string.Empty;
            }
            刷新UI();
            管理器.保存存档();
            return true;
        }

        public int 获取出售价格(动物存档 动物)
        {
            if (动物 == null)
            {
                return 0;
            }

            动物配置 配置 = 获取动物配置(动物.类型);
            if (配置 == null)
            {
                return 0;
            }

            return 计算出售价格(配置, 动物.品质);
        }

        private int 计算出售价格(动物配置 配置, int 品质)
        {
            // Sale price is base × quality factor × return ratio (clamped 0.3–0.85), rounded, then
            // converted to diamonds. Base 45, quality 3, ratio 0.65: 45 × 1.4 × 0.65 = 40.95,
            // rounded to 41, and 41/5 = 8.2 rounds to 8.
            float 品质系数 = 获取品质系数(品质);
            float 返还率 = Mathf.Clamp(配置.出售返还系数, 0.3f, 0.85f);
            int 家园价格 = Mathf.RoundToInt(配置.基础出售价格 * 品质系数 * 返还率);
            return 家园币换算为钻石(家园价格);
        }

        private int 家园币换算为钻石(int 家园币数量)
        {
            // Non-positive input gives 0; positive input gives at least 1 after dividing by 5 and
            // rounding, so 2 coins become 1 diamond rather than 0.
            if (家园币数量 <= 0)
            {
                return 0;
            }

            return Mathf.Max(1, Mathf.RoundToInt(家园币数量 / (float)Mathf.Max(1, 家园货币转钻石倍率)));
        }

        private string 本地化家园货币文本(string 文案)
        {
            if (string.IsNullOrEmpty(文案))
            {
                return 文案;
            }

            // Rewrites currency words inside already localized strings so coin wording in each
            // language reads as the localized diamond word.
            string 本地化钻石 = L("通用_钻石", "钻石");
            return 文案
                .Replace("Homestead Coins", 本地化钻石)
                .Replace("家园币", 本地化钻石)
                .Replace("家園幣", 本地化钻石)
                .Replace("家園コイン", 本地化钻石)
                .Replace("가원 코인", 本地化钻石)
                .Replace("Coin Generation Rate", "Diamond Generation Rate")
                .Replace("Young coin yield", "Young diamond yield")
                .Replace("幼体产币", "幼体产钻")
                .Replace("产币速度", "产钻速度")
                .Replace("コイン生成", "ダイヤ生成")
                .Replace("코인 생산", "다이아 생산");
        }

        public IEnumerator 粪便飞行动画协程(Vector2 起点, Transform 目标种植槽)
        {
            // Without a manure prefab or effect container the plot boost happens at once, so
            // feeding still benefits a plot.
            if (粪便飞行预制体 == null || 特效容器 == null)
            {
                家园管理器.Instance?.粪便加速随机种植槽();
                yield break;
            }

            GameObject 粪便 = Instantiate(粪便飞行预制体, 特效容器);
            粪便.transform.localPosition = 起点;

            // Flies along a quadratic Bézier for 0.6 s from the start to the target, or 220 units
            // above the start, through a control point 120 above the midpoint, spinning 360° per
            // second; the boost fires when it lands.
            Vector3 终点 = 目标种植槽 != null ? 目标种植槽.position : (Vector3)起点 + Vector3.up * 220f;
            Vector3 控制点 = ((Vector3)起点 + 终点) / 2f + Vector3.up * 120f;
            float 时长 = 0.6f;
            float t = 0f;

            while (t < 1f)
            {
                t += Time.deltaTime / 时长;
                Vector3 a = 起点;
                Vector3 二点 = 控制点;
                Vector3 c = 终点;
                Vector3 pos = (1 - t) * (1 - t) * a + 2 * (1 - t) * t * 二点 + t * t * c;

                粪便.transform.position = pos;
                粪便.transform.Rotate(0, 0, 360 * Time.deltaTime);
                yield return null;
            }

            Destroy(粪便);
            家园管理器.Instance?.粪便加速随机种植槽();
        }

        /// <summary>
        /// 刷新养殖系统UI显示（容量、扩容费用、按钮状态）
        /// </summary>
        public void 刷新UI()
        {
            var 存档 = 当前养殖存档;
            if (存档 != null)
            {
                // The capacity label uses the count after repair.
                var clampedBefore = 清理并修复动物存档();
                if (容量文本 != null)
                {
                    容量文本.text = $"{clampedBefore}/{存档.动物栏容量}";
                }

                // A cost of −1 means no save or capacity at 50; the button is then disabled and
                // its target graphic cleared, so the Button applies no tint to it.
                long 费用 = 获取扩容费用();
                bool 可扩容 = 费用 >= 0;

                if (扩容费用文本 != null)
                {
                    扩容费用文本.text = 可扩容 ? (GamePlay.Instance?.获取符号法显示文本(费用) ?? 家园工具.格式化数字(费用)) : L("家园新版_养殖_已满", "已满");
                }

                if (扩容按钮 != null)
                {
                    if (可扩容)
                    {
                        if (扩容按钮.targetGraphic == null)
                        {
                            扩容按钮.targetGraphic = 扩容按钮.GetComponent<Image>();
                        }
                        扩容按钮.interactable = true;
                    }
                    else
                    {
                        扩容按钮.targetGraphic = null;
                        扩容按钮.interactable = false;
                    }
                }
                刷新购买入口简历提示();
                刷新抽取面板刷新费用显示();
                刷新当前打开动物属性框();
            }
        }

        public void 直接刷新动物面板()
        {
            // Rebuilds views and labels from the save without reopening the panel.
            初始化默认配置();
            重建所有动物实例();
            刷新UI();
        }

        public long 获取扩容费用()
        {
            var 存档 = 当前养殖存档;
            if (存档 == null)
            {
                return -1;
            }

            if (存档.动物栏容量 >= 扩容最大容量)
            {
                return -1;
            }

            // Cost doubles from 20000 for each of the first 17 expansions: after 3 it is 160000,
            // after 16 it is 1310720000. From 17 on it is (5n² − 155n + 1216) × 100000000, so n =
            // 17 gives 26 × 100000000 = 2600000000.
            int 计算基数 = Mathf.Max(0, 存档.已扩容次数);
            long 费用;
            if (计算基数 < 17)
            {
                费用 = (long)Math.Round(扩容起始钻石费用 * Math.Pow(2, 计算基数));
            }
            else
            {
                费用 = 5L * 计算基数 * 计算基数 - 155L * 计算基数 + 1216L;
                费用 = 费用 * 100000000L;
            }

            return 费用;
        }

        public void 扩容动物栏()
        {
            家园管理器 管理器 = 家园管理器.Instance;
            养殖区存档 存档 = 当前养殖存档;
            if (管理器 == null || 存档 == null)
            {
                return;
            }

            // Each paid expansion adds one slot and one counted expansion, then refreshes, saves
            // and plays the tweens.
            long 费用 = 获取扩容费用();
            if (费用 < 0)
            {
                家园提示.显示(L("家园新版_养殖_动物栏扩容到上限", "动物栏已扩容到上限"), 提示类型.信息);
                return;
            }

            if (!家园工具.消耗钻石(费用))
            {
                家园提示.显示(L("家园新版_钻石不足", "钻石不足"), 提示类型.失败);
                return;
            }

            存档.动物栏容量 += 1;
            存档.已扩容次数 += 1;
            刷新UI();
            管理器.保存存档();
            播放扩容成功特效();
        }

        private void 播放扩容成功特效()
        {
            if (扩容按钮 == null) return;

            // 按钮弹性缩放（弹跳 + 弹回原大）
            var btnTransform = 扩容按钮.transform;
            // Running tweens are killed and scale reset first so rapid clicks do not stack punches
            // on a drifted scale.
            btnTransform.DOKill(false);
            btnTransform.localScale = Vector3.one;
            btnTransform.DOPunchScale(Vector3.one * 0.2f, 0.5f, 8, 0.6f);

            // 按钮颜色闪烁（变亮高光再恢复）
            Image btnImg = 扩容按钮.GetComponent<Image>();
            if (btnImg != null)
            {
                // The color flashes to cyan and tweens back to the color captured before the
                // flash.
                Color 原色 = btnImg.color;
                btnImg.DOKill(false);
                btnImg.DOColor(new Color(0.3f, 1f, 0.9f, 原色.a), 0.15f).OnComplete(() =>
                {
                    btnImg.DOColor(原色, 0.5f);
                });
            }

            // 容量数字特效（弹跳放大缩小）
            if (容量文本 != null)
            {
                var txtTransform = 容量文本.transform;
                txtTransform.DOKill(false);
                txtTransform.localScale = Vector3.one;
                txtTransform.DOPunchScale(Vector3.one * 0.5f, 0.6f, 10, 0.5f).SetEase(Ease.OutBack);

                Color 原色 = 容量文本.color;
                容量文本.DOKill(false);
                容量文本.DOColor(new Color(0.3f, 1f, 0.8f), 0.15f).OnComplete(() =>
                {
                    容量文本.DOColor(原色, 0.4f).SetDelay(0.3f);
                });
            }

            // 费用数字特效
            if (扩容费用文本 != null)
            {
                var txtTransform = 扩容费用文本.transform;
                txtTransform.DOKill(false);
                txtTransform.localScale = Vector3.one;
                txtTransform.DOPunchScale(Vector3.one * 0.3f, 0.4f, 6, 0.7f);
            }
        }

        /// <summary>
        /// 保存动物位置（提交到内存，30秒批量写入磁盘）
        /// </summary>
        public void 保存动物位置(string 动物ID, Vector2 位置)
        {
            var 存档 = 当前养殖存档;
            if (存档 == null)
            {
                return;
            }

            // Dragged positions are clamped and written to the save in memory only; the ID is
            // marked dirty so the batch saver writes it later.
            var 动物 = 存档.动物列表.Find(a => a.唯一ID == 动物ID);
            if (动物 != null)
            {
                if (行动范围有效())
                {
                    位置 = 限制到行动范围内(位置, 20f);
                }
                动物.位置X = 位置.x;
                动物.位置Y = 位置.y;
                _动物位置脏集合.Add(动物ID);
            }
        }

        private void 批量保存动物位置()
        {
            // The timer advances only while positions are pending and restarts from zero after
            // each write, so a save follows 30 s after pending changes appear.
            if (_动物位置脏集合.Count == 0)
            {
                return;
            }

            _动物位置批量保存计时 += Time.deltaTime;
            if (_动物位置批量保存计时 >= 动物位置批量保存间隔秒)
            {
                _动物位置批量保存计时 = 0f;
                _动物位置脏集合.Clear();
                家园管理器.Instance?.保存存档();
            }
        }

        /// <summary>
        /// 获取动物的自然漫游目标点（倾向于走得更远、离其他动物更远的位置）
        /// </summary>
        public Vector2 获取自然漫游目标(string 动物ID, Vector2 当前位置, float 最小半径, float 最大半径)
        {
            // Radius bounds are sorted and floored: lower at least 12, upper at least lower + 2,
            // so inputs 5 and 10 give 12 and 14.
            float 半径下限 = Mathf.Max(12f, Mathf.Min(最小半径, 最大半径));
            float 半径上限 = Mathf.Max(半径下限 + 2f, Mathf.Max(最小半径, 最大半径));

            Vector2 近当前区域 = 行动范围有效() ? 限制到行动范围内(当前位置, 24f) : 当前位置;
            Vector2 最佳候选点 = 近当前区域;
            float 最佳评分 = float.MinValue;
            int 尝试次数 = 8;
            // Eight random directions and distances are clamped into the area and scored as moved
            // distance × 0.45 plus distance to the nearest other view, so open space counts for
            // more than travel; a point moving 100 with its nearest neighbour 80 away scores 125.
            for (int i = 0; i < 尝试次数; i++)
            {
                Vector2 方向 = UnityEngine.Random.insideUnitCircle.normalized;
                // Guards against a zero-length direction, which normalizing a near-zero vector can
                // produce.
                if (方向.sqrMagnitude < 0.01f)
                {
                    方向 = Vector2.right;
                }

                float 距离 = UnityEngine.Random.Range(半径下限, 半径上限);
                Vector2 候选点 = 行动范围有效()
                    ? 限制到行动范围内(当前位置 + 方向 * 距离, 24f)
                    : 当前位置 + 方向 * 距离;

                float 候选移动量 = (候选点 - 当前位置).magnitude;
                float 与其他动物距离 = 9999f;
                foreach (var pair in _动物实例)
                {
                    if (pair.Value == null || pair.Key == 动物ID)
                    {
                        continue;
                    }
                    var 其他矩形 = pair.Value.GetComponent<RectTransform>();
                    Vector2 其他位置 = 其他矩形 != null ? 其他矩形.anchoredPosition : (Vector2)pair.Value.transform.localPosition;
                    float d = (候选点 - 其他位置).magnitude;
                    if (d < 与其他动物距离)
                    {
                        与其他动物距离 = d;
                    }
                }

                float 评分 = 候选移动量 * 0.45f + 与其他动物距离;
                if (评分 <= 最佳评分)
                {
                    continue;
                }
                最佳评分 = 评分;
                最佳候选点 = 候选点;
            }

            return 最佳候选点;
        }

        private bool 尝试获取行动范围Rect(out RectTransform root, out Rect rect)
        {
            root = null;
            rect = default;

            if (养殖区边界 != null && 养殖区边界.gameObject.activeInHierarchy)
            {
                Rect directRect = 养殖区边界.rect;
                if (Mathf.Abs(directRect.width) > 10f && Mathf.Abs(directRect.height) > 10f)
                {
                    root = 养殖区边界;
                    rect = directRect;
                    return true;
                }
            }

            RectTransform fallbackRoot = null;
            if (动物容器 is RectTransform 动物容器矩形)
            {
                fallbackRoot = 动物容器矩形;
            }

            if (fallbackRoot == null && 养殖面板 != null)
            {
                fallbackRoot = 养殖面板.GetComponent<RectTransform>();
            }

            if (fallbackRoot == null)
            {
                fallbackRoot = GetComponent<RectTransform>();
            }

            if (fallbackRoot != null)
            {
                Rect fallbackRect = fallbackRoot.rect;
                if (Mathf.Abs(fallbackRect.width) > 10f && Mathf.Abs(fallbackRect.height) > 10f)
                {
                    root = fallbackRoot;
                    rect = fallbackRect;
                    return true;
                }
            }

            return false;
        }

        private bool 行动范围有效()
        {
            return 尝试获取行动范围Rect(out _, out _);
        }

        private void 修复动物位置到有效范围()
        {
            // The flag is set first so this pass runs once per component even when it moves
            // nothing.
            _已修复动物位置 = true;
            if (!行动范围有效())
            {
                return;
            }

            bool 已经修改 = false;
            foreach (var kv in _动物实例)
            {
                动物行为 实例 = kv.Value;
                if (实例 == null)
                {
                    continue;
                }

                RectTransform 矩形 = 实例.GetComponent<RectTransform>();
                Vector2 期望位置 = 矩形 != null ? 矩形.anchoredPosition : (Vector2)实例.transform.localPosition;
                // Same tests as at spawn: near the origin or outside the area counts as invalid,
                // closer than 72 to another view as crowded.
                bool 位置无效 = 期望位置.sqrMagnitude <= 100f || !点在行动范围内(期望位置);
                bool 位置拥挤 = 动物位置过于拥挤(kv.Key, 期望位置);
                if (!(位置无效 || 位置拥挤))
                {
                    continue;
                }

                Vector2 修复位置 = 获取带避让的随机养殖区位置(kv.Key, 60f);
                if (矩形 != null)
                {
                    矩形.anchoredPosition = 修复位置;
                }
                else
                {
                    实例.transform.localPosition = new Vector3(修复位置.x, 修复位置.y, 0f);
                }

                动物存档 存档 = 当前养殖存档?.动物列表.Find(a => a.唯一ID == kv.Key);
                if (存档 != null)
                {
                    存档.位置X = 修复位置.x;
                    存档.位置Y = 修复位置.y;
                }
                已经修改 = true;
            }

            if (已经修改)
            {
                家园管理器.Instance?.保存存档();
            }
        }

        /// <summary>
        /// 获取动物兴趣点探索目标（有概率走向地面果实附近）
        /// </summary>
        public Vector2 获取兴趣点目标(string 动物ID, Vector2 当前位置, float 探索半径)
        {
            // The radius is at least 60. With fruit on the ground, 72% of calls head for a random
            // spot 18–56 units from the nearest untaken fruit without reserving it; otherwise the
            // animal wanders 35% to 100% of the radius.
            float 真实半径 = Mathf.Max(60f, 探索半径);
            if (_投喂果实实例字典.Count > 0 && UnityEngine.Random.value < 0.72f)
            {
                if (尝试获取最近投喂果实(当前位置, out 投喂目标 目标))
                {
                    Vector2 方向偏移 = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(18f, 56f);
                    return 限制到行动范围内(目标.位置 + 方向偏移, 16f);
                }
            }

            return 获取自然漫游目标(动物ID, 当前位置, 真实半径 * 0.35f, 真实半径);
        }
        /// <summary>
        /// 计算动物局部避让向量，避免动物扎堆。
        /// </summary>
        public Vector2 计算动物局部避让偏移(string 当前动物ID, Vector2 当前位置, float 作用半径 = 72f, float 最大偏移 = 2f)
        {
            // Each neighbour inside the radius pushes along the direction away from it, weighted
            // from 1 at contact to 0 at the radius, and exact overlaps are skipped. The sum is
            // scaled by the max offset and clamped to it: one neighbour 36 away with radius 72
            // gives weight 0.5 and, with max 2, an offset of length 1.
            if (_动物实例.Count <= 1)
            {
                return Vector2.zero;
            }

            float 实际半径 = Mathf.Max(8f, 作用半径);
            float 实际最大偏移 = Mathf.Max(0.1f, 最大偏移);
            float 半径平方 = 实际半径 * 实际半径;
            Vector2 分离力总和 = Vector2.zero;

            foreach (var kv in _动物实例)
            {
                if (kv.Key == 当前动物ID || kv.Value == null)
                {
                    continue;
                }

                RectTransform 其他矩形 = kv.Value.GetComponent<RectTransform>();
                Vector2 其他位置 = 其他矩形 != null ? 其他矩形.anchoredPosition : (Vector2)kv.Value.transform.localPosition;
                Vector2 差值 = 当前位置 - 其他位置;
                float 距离平方 = 差值.sqrMagnitude;
                if (距离平方 <= 0.0001f || 距离平方 >= 半径平方)
                {
                    continue;
                }

                float 距离 = Mathf.Sqrt(距离平方);
                float 远离权重 = 1f - (距离 / 实际半径);
                分离力总和 += (差值 / 距离) * 远离权重;
            }

            if (分离力总和 == Vector2.zero)
            {
                return Vector2.zero;
            }

            return Vector2.ClampMagnitude(分离力总和 * 实际最大偏移, 实际最大偏移);
        }

        private void 设置容器图标(Transform 容器, Sprite 图标)
        {
            if (容器 == null)
            {
                return;
            }

            // The icon lives in a child named __runtime_icon__, created once per container and
            // reused; a null sprite shows the built-in placeholder at 60% alpha.
            var 运行时节点 = 容器.Find("__runtime_icon__") as RectTransform;
            if (运行时节点 == null)
            {
                var 运行时图标对象 = new GameObject("__runtime_icon__", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                运行时节点 = 运行时图标对象.GetComponent<RectTransform>();
                运行时节点.SetParent(容器, false);
                运行时节点.anchorMin = new Vector2(0.5f, 0.5f);
                运行时节点.anchorMax = new Vector2(0.5f, 0.5f);
                运行时节点.pivot = new Vector2(0.5f, 0.5f);
                运行时节点.sizeDelta = new Vector2(100f, 100f);
                运行时节点.anchoredPosition = Vector2.zero;
            }

            Image 运行时图标 = 运行时节点.GetComponent<Image>();
            运行时图标.sprite = 图标 != null ? 图标 : 获取默认UI占位图标();
            运行时图标.color = 图标 != null ? Color.white : new Color(1f, 1f, 1f, 0.6f);
            运行时图标.enabled = 运行时图标.sprite != null;
            运行时图标.preserveAspect = true;
        }

        private Sprite 获取默认UI占位图标()
        {
            // The built-in UI sprite is loaded once and kept in the static field.
            if (_默认UI占位图标 == null)
            {
                _默认UI占位图标 = Resources.GetBuiltinResource<Sprite>("UI/Skin/UISprite.psd");
            }
            return _默认UI占位图标;
        }

        // ==================== 内部数据类型 ====================
        [Serializable]
        private class 抽取候选数据
        {
            /// <summary>
            /// One card's roll: animal type, quality 1–7 and a canonical trait.
            /// </summary>
            public 动物类型 类型;
            public int 品质;
            public string 词条;
        }

        private class 抽取项视图
        {
            /// <summary>
            /// Cached widgets of one draw card; text and button fields may be null when the card
            /// lacks them.
            /// </summary>
            public Transform 根节点;
            public TextMeshProUGUI 名称文本;
            public TextMeshProUGUI 描述文本;
            public Transform 立绘容器;
            public Button 购买按钮;
            public Button 放弃按钮;
        }

        private class 投喂果实实例
        {
            /// <summary>
            /// Links a saved ground fruit to its view; 初始缩放 is the base scale the reservation pulse
            /// returns to.
            /// </summary>
            public 投喂果实存档 存档;
            public RectTransform 根节点;
            public Image 图标;
            public Vector3 初始缩放;
        }

        /// <summary>
        /// Snapshot handed to animals: fruit ID, fruit index and the fruit's anchored position in
        /// the fruit layer at lookup time.
        /// </summary>
        public struct 投喂目标
        {
            public string 唯一ID;
            public int 果实索引;
            public Vector2 位置;
        }
    }
}

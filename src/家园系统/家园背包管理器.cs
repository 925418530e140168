/*
 * Keeps the homestead bag: counts of fruits, animal products and manure stored in the save data
 * reached through 家园管理器, shown as a grid of slot views, and sold from the selected slot for
 * diamonds (fruits, products) or gold (manure). One flat slot index covers every item: fruit slots
 * first, then product slots, then one manure slot. Selection, counts, icons and prices are all
 * resolved from that index. Counts are read only after 确保存档结构完整 has sized the save arrays to the
 * enums. Inventory changes end in 刷新UI, which redraws the slots and then the sale panel and its
 * quantity slider.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace 家园系统
{
    /// <summary>
    /// Scene-wide singleton component. Awake registers the first instance, and any later duplicate
    /// removes its own component.
    /// </summary>
    public class 家园背包管理器 : MonoBehaviour
    {
        #region 单例

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null before the first Awake and after
        /// the owner is destroyed; null-check it before use.
        /// </summary>
        public static 家园背包管理器 Instance { get; private set; }

        #endregion

        #region 常量

        /// <summary>
        /// The flat slot index is laid out from the enum sizes: fruits take 0 to 果实槽位总数-1, products
        /// follow, and manure takes the single index after them. For example, with 3 fruit types
        /// and 2 product types, fruits are 0-2, products 3-4 and manure 5, and 物品槽位总数 is 6. Slot
        /// and product indices are cast straight to the enums, so slot i stands for enum value i.
        /// </summary>
        private static readonly int 果实槽位总数 = Enum.GetValues(typeof(果实类型)).Length;
        private static readonly int 动物产物槽位总数 = Enum.GetValues(typeof(动物产物类型)).Length;
        private static readonly int 动物产物槽位起始 = 果实槽位总数;
        private static readonly int 粪便槽位索引 = 动物产物槽位起始 + 动物产物槽位总数;
        private static readonly int 物品槽位总数 = 粪便槽位索引 + 1;

        private const int 出售价格倍率 = 1;
        /// <summary>
        /// Divisor applied to the product base price in 获取动物产物出售单价, where Mathf.Max(1, …) keeps a
        /// zero from dividing by zero. With 1, the base price is used unchanged.
        /// </summary>
        private const int 动物产物价格缩减倍数 = 1;
        /// <summary>
        /// Gold paid per unit of manure. Manure has no config entry, so this constant is its whole
        /// price.
        /// </summary>
        private const int 粪便出售单价 = 10;
        /// <summary>
        /// Full hierarchy path tried first by 自动绑定引用. It is compared both with GameObject.Find and
        /// with the paths built by 获取层级路径.
        /// </summary>
        private const string 默认背包路径 = "战斗画面/UI/高层UI/家园背包";
        /// <summary>
        /// Path relative to the panel, used with Transform.Find before falling back to a recursive
        /// search for any node named Content.
        /// </summary>
        private const string 默认内容路径 = "Scroll View/Viewport/Content";
        private const string 默认关闭按钮路径 = "关闭";
        /// <summary>
        /// Resources path, so the prefab has to sit under a Resources folder. When it fails to
        /// load, slots are built in code by 创建运行时物品项.
        /// </summary>
        private const string 默认物品项预制体资源路径 = "家园/家园物品项";
        private const string 默认背包字体路径 = "Assets/素材/可视化桌面素材包/字体/heiti.asset";

        #endregion

        #region 配置

        /// <summary>
        /// Inspector references. Any left empty are looked up by name at runtime, and a filled one
        /// is never replaced.
        /// </summary>
        [Header("新版UI引用")]
        public GameObject 背包面板;
        public Transform 背包内容容器;
        public Button 背包关闭按钮;
        public GameObject 家园物品项预制体;

        /// <summary>
        /// Sale panel references, filled by name by 自动绑定出售区引用 and 绑定出售数量滑条 while empty. The two
        /// value texts show the price for the slider amount and for the whole selected stack.
        /// </summary>
        [Header("出售区UI引用")]
        public GameObject 出售操作区;
        public Button 出售当前按钮;
        public Button 全部出售按钮;
        public TextMeshProUGUI 出售信息文本;
        public Slider 出售数量滑条;
        public TextMeshProUGUI 出售数量文本;
        public TextMeshProUGUI 出售当前数量文本;
        public TextMeshProUGUI 出售最大数量文本;
        public TextMeshProUGUI 出售当前价值文本;
        public TextMeshProUGUI 出售全部价值文本;

        [Header("显示配置")]
        public bool 显示空槽位 = false;
        /// <summary>
        /// Index into the flat slot layout, not into either config array. Product and manure
        /// selections are told apart from fruits only by range checks on this value.
        /// </summary>
        public int 当前选中索引 = 0;

        /// <summary>
        /// Second choice for the manure icon. It is used after the icon on 家园管理器 and before the
        /// image in the breeding manager's drop prefab.
        /// </summary>
        public Sprite 粪便图标;
        [Header("图标配置")]
        public 果实配置[] 果实配置列表 = new 果实配置[果实槽位总数];
        public 动物产物配置[] 动物产物配置列表 = new 动物产物配置[动物产物槽位总数];

        #endregion

        #region 内部字段

        /// <summary>
        /// One view per slot, in slot order, so a view's list position equals its 槽位索引. The list
        /// only grows, up to 物品槽位总数.
        /// </summary>
        private readonly List<家园物品项视图> _物品项视图列表 = new List<家园背包管理器.家园物品项视图>();
        /// <summary>
        /// Filled on demand by 确保背包字体 from the loaded font assets when it is not assigned.
        /// </summary>
        public TMP_FontAsset 背包字体;
        /// <summary>
        /// True only while 刷新出售数量滑条 changes the slider range, so value-change callbacks raised
        /// during that change do not start another refresh.
        /// </summary>
        private bool _正在刷新出售数量滑条;

        /// <summary>
        /// Reads through the 家园管理器 singleton each time. It is null whenever 家园管理器 or its save data
        /// is missing, which is why 确保存档结构完整 guards every access.
        /// </summary>
        private 家园背包存档 存档
        {
            get { return 家园管理器.Instance?.存档数据?.背包数据; }
        }

        #endregion

        #region 生命周期

        /// <summary>
        /// Keeps the first instance. A later duplicate destroys only this component, leaving its
        /// GameObject alive, and returns before anything else runs.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(this);
                return;
            }
        }

        /// <summary>
        /// Binds references and listeners, then hides the panel before the first refresh, so the
        /// bag starts closed with its counts already filled.
        /// </summary>
        private void Start()
        {
            自动绑定引用();
            尝试加载物品预制体();
            初始化默认果实配置();
            初始化默认动物产物配置();
            确保出售操作区();
            绑定关闭按钮();
            绑定出售按钮();
            绑定出售数量滑条();

            if (背包面板 != null)
            {
                背包面板.SetActive(false);
            }

            刷新UI();
        }

        /// <summary>
        /// Clears the singleton only if it points here, so a destroyed duplicate does not unset the
        /// live instance.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        #endregion

        #region 对外方法

        /// <summary>
        /// Repeats the lookup and binding steps because the panel or sale nodes may not have
        /// existed at Start. The remove-then-add pattern in the bind methods keeps repeated calls
        /// from stacking handlers. The selection jumps to the first slot with stock. The slider is
        /// reset to 1 after 刷新UI because that refresh only resets it when 保证选中索引有效 moved the
        /// selection.
        /// </summary>
        public void 打开背包()
        {
            自动绑定引用();
            尝试加载物品预制体();
            初始化默认果实配置();
            初始化默认动物产物配置();
            确保出售操作区();
            绑定关闭按钮();
            绑定出售按钮();
            绑定出售数量滑条();

            if (背包面板 != null)
            {
                背包面板.SetActive(true);
            }

            当前选中索引 = 计算打开背包默认选中索引();
            刷新UI();
            刷新出售数量滑条(true);
            刷新出售UI();
        }

        /// <summary>
        /// Retries the lookup only when the panel is unknown. It always asks the breeding manager,
        /// if present, to restore its cursor, even when no panel is found.
        /// </summary>
        public void 关闭背包()
        {
            if (背包面板 == null)
            {
                自动绑定引用();
            }

            if (背包面板 != null)
            {
                背包面板.SetActive(false);
            }

            养殖管理器.Instance?.恢复默认光标外部调用();
        }

        /// <summary>
        /// Out-of-range indices are ignored. Only the highlight and the sale panel are refreshed,
        /// not slot visibility, and the slider goes back to 1 for the new item.
        /// </summary>
        public void 设置选中索引(int 索引)
        {
            if (索引 < 0 || 索引 >= 物品槽位总数)
            {
                return;
            }

            当前选中索引 = 索引;
            刷新选中显示();
            刷新出售数量滑条(true);
            刷新出售UI();
        }

        /// <summary>
        /// On false the out value is 卷心菜果, which callers must not read as a selection. It returns
        /// true only when a fruit slot is selected and has stock; product and manure selections
        /// give false.
        /// </summary>
        public bool 尝试获取当前选中果实(out 果实类型 类型)
        {
            类型 = 果实类型.卷心菜果;
            if (!确保存档结构完整())
            {
                return false;
            }

            if (当前选中索引 < 0 || 当前选中索引 >= 果实槽位总数)
            {
                return false;
            }

            if (当前选中索引 >= this.存档.果实数量.Length)
            {
                return false;
            }

            if (this.存档.果实数量[当前选中索引] <= 0)
            {
                return false;
            }

            类型 = (果实类型)当前选中索引;
            return true;
        }

        /// <summary>
        /// Rebuilds the per-fruit stats on every call, and 确保存档结构完整 calls it each time the save is
        /// checked. Nutrition, price and feed seconds are always overwritten, so inspector values
        /// for them do not survive. The name is overwritten only when a plant is found, and the
        /// icon is only filled when empty.
        /// </summary>
        private void 初始化默认果实配置()
        {
            if (this.果实配置列表 == null || this.果实配置列表.Length != 果实槽位总数)
            {
                果实配置[] 新列表 = new 果实配置[果实槽位总数];
                if (this.果实配置列表 != null)
                {
                    for (int i = 0; i < Mathf.Min(this.果实配置列表.Length, 新列表.Length); i++)
                    {
                        新列表[i] = this.果实配置列表[i];
                    }
                }

                this.果实配置列表 = 新列表;
            }

            // fruitNutrition and fruitFeed (15 entries each) are keyed by the plant's progress
            // tier. The fallback tables and fruitPrice (16 entries each) are keyed by the slot
            // index clamped to 0-15.
            int[] fruitNutrition =
            {
                18, 20, 24, 28, 32, 38, 44, 52, 62, 74, 90, 93, 96, 99, 102
            };

            int[] fruitFallbackNutrition =
            {
                18, 20, 22, 24, 26, 28, 30, 34, 42, 55, 62, 68, 74, 80, 88, 96
            };

            int[] fruitPrice =
            {
                6, 8, 10, 12, 25, 50, 80, 120,
                180, 250, 350, 500, 700, 1000, 1500, 1800
            };

            int[] fruitFallbackPrice =
            {
                15, 18, 20, 22, 24, 26, 28, 32, 40, 60, 72, 84, 96, 108, 120, 135
            };

            int[] fruitFeed =
            {
                15, 18, 20, 22, 26, 30, 36, 44, 54, 66, 80, 83, 86, 89, 92
            };

            for (int i = 0; i < this.果实配置列表.Length; i++)
            {
                if (this.果实配置列表[i] == null)
                {
                    this.果实配置列表[i] = new 果实配置();
                }

                果实配置 配置 = this.果实配置列表[i];
                配置.类型 = (果实类型)i;
                // Clamped to the fallback table's length, so slot 20 reads entry 15 of every
                // slot-indexed table.
                int fallbackIndex = Mathf.Clamp(i, 0, fruitFallbackNutrition.Length - 1);

                // The tier is -1 when 家园管理器 or the matching plant is missing, which selects the
                // slot-indexed fallbacks below.
                植物配置 progressPlant = 家园管理器.Instance?.获取果实对应植物配置(i);
                int progressIndex = progressPlant != null ? 家园管理器.获取植物种植进度档(progressPlant) : -1;
                bool hasProgress = progressIndex >= 0;

                // For example, tier 3 gives nutrition 28. Tier 15 is past fruitNutrition's 15
                // entries, so slot 2 would take fruitFallbackNutrition[2] = 22 instead.
                配置.营养值 = hasProgress && progressIndex < fruitNutrition.Length
                    ? fruitNutrition[progressIndex]
                    : fruitFallbackNutrition[fallbackIndex];

                // With a tier, the price comes from 家园管理器 for any tier value, with no length check
                // here. Without one, slot 0 gets fruitPrice[0] = 6 and slot 15 gets 1800.
                配置.售卖价格 = hasProgress
                    ? 家园管理器.获取植物进度果实售价(progressIndex)
                    : fruitPrice[fallbackIndex];

                配置.喂鱼加速秒 = hasProgress && progressIndex < fruitFeed.Length
                    ? fruitFeed[progressIndex]
                    : fruitFallbackPrice[fallbackIndex];

                if (progressPlant != null)
                {
                    // A localization key built from the plant's display level; for example, level
                    // 4 gives 家园新版_植物名称_Lv4.
                    配置.名称 = $"家园新版_植物名称_Lv{家园管理器.获取植物显示等级(progressPlant)}";
                }

                if (配置.图标 == null && progressPlant != null)
                {
                    配置.图标 = progressPlant.图标;
                }
            }
        }

        /// <summary>
        /// Unlike the fruit configs, product configs keep their inspector values. Empty fields are
        /// filled from the breeding manager's list at the same index, and a still missing icon is
        /// taken from the product prefab's 家园物品.
        /// </summary>
        private void 初始化默认动物产物配置()
        {
            if (this.动物产物配置列表 == null || this.动物产物配置列表.Length != 动物产物槽位总数)
            {
                动物产物配置[] 新列表 = new 动物产物配置[动物产物槽位总数];
                if (this.动物产物配置列表 != null)
                {
                    for (int i = 0; i < Mathf.Min(this.动物产物配置列表.Length, 新列表.Length); i++)
                    {
                        新列表[i] = this.动物产物配置列表[i];
                    }
                }

                this.动物产物配置列表 = 新列表;
            }

            养殖管理器 养殖系统 = 养殖管理器.Instance;
            for (int i = 0; i < this.动物产物配置列表.Length; i++)
            {
                if (this.动物产物配置列表[i] == null)
                {
                    this.动物产物配置列表[i] = new 动物产物配置();
                }

                动物产物配置 配置 = this.动物产物配置列表[i];
                配置.类型 = (动物产物类型)i;

                if (string.IsNullOrEmpty(配置.名称))
                {
                    配置.名称 = 获取动物产物物品名(配置.类型);
                }

                // A field counts as empty when it is null, blank, or a price not above zero. Only
                // those fields are copied from the source entry, which may itself be null.
                if (养殖系统 != null && 养殖系统.动物产物配置列表 != null && i < 养殖系统.动物产物配置列表.Length)
                {
                    动物产物配置 源配置 = 养殖系统.动物产物配置列表[i];
                    if (string.IsNullOrEmpty(配置.名称))
                    {
                        配置.名称 = 源配置 != null ? 源配置.名称 : null;
                    }

                    if (配置.图标 == null)
                    {
                        配置.图标 = 源配置 != null ? 源配置.图标 : null;
                    }

                    if (配置.基础售卖价格 <= 0)
                    {
                        配置.基础售卖价格 = 源配置 != null ? 源配置.基础售卖价格 : 0;
                    }

                    if (配置.品质价格增幅 <= 0)
                    {
                        配置.品质价格增幅 = 源配置 != null ? 源配置.品质价格增幅 : 0;
                    }

                    if (配置.产物预制体 == null)
                    {
                        配置.产物预制体 = 源配置 != null ? 源配置.产物预制体 : null;
                    }

                    if (string.IsNullOrEmpty(配置.描述))
                    {
                        配置.描述 = 源配置 != null ? 源配置.描述 : null;
                    }
                }

                // Last icon fallback, used whether the prefab came from the inspector or from the
                // breeding manager.
                if (配置.图标 == null && 配置.产物预制体 != null)
                {
                    家园物品 物品脚本 = 配置.产物预制体.GetComponent<家园物品>();
                    if (物品脚本 != null && 物品脚本.图标 != null)
                    {
                        配置.图标 = 物品脚本.图标;
                    }
                }

            }
        }

        /// <summary>
        /// Like 尝试获取当前选中果实, but it also requires the panel to be active (activeSelf, not
        /// activeInHierarchy) and returns the slot icon, so a fruit can be placed only while the
        /// bag is open.
        /// </summary>
        public bool 尝试获取当前选中可放置果实(out int 果实索引, out Sprite 图标)
        {
            果实索引 = -1;
            图标 = null;

            if (背包面板 == null || !背包面板.activeSelf)
            {
                return false;
            }

            if (!确保存档结构完整() || this.存档.果实数量 == null)
            {
                return false;
            }

            if (当前选中索引 < 0 || 当前选中索引 >= 果实槽位总数)
            {
                return false;
            }

            if (当前选中索引 >= this.存档.果实数量.Length)
            {
                return false;
            }

            if (this.存档.果实数量[当前选中索引] <= 0)
            {
                return false;
            }

            果实索引 = 当前选中索引;
            图标 = 获取槽位图标(当前选中索引);
            return true;
        }

        /// <summary>
        /// Prefers the selected slot if it is a fruit in stock, else the lowest fruit index with
        /// stock. Products and manure are never returned. For example, with a product slot selected
        /// and fruits 0 and 4 stocked, the result is 0.
        /// </summary>
        public bool 尝试获取可投喂果实索引(out int 索引)
        {
            索引 = -1;
            if (!确保存档结构完整() || this.存档.果实数量 == null)
            {
                return false;
            }

            if (当前选中索引 >= 0 && 当前选中索引 < 果实槽位总数 && 当前选中索引 < this.存档.果实数量.Length && this.存档.果实数量[当前选中索引] > 0)
            {
                索引 = 当前选中索引;
                return true;
            }

            for (int i = 0; i < this.存档.果实数量.Length && i < 果实槽位总数; i++)
            {
                if (this.存档.果实数量[i] > 0)
                {
                    索引 = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing while the save data is missing. Otherwise it ensures references, font, sale
        /// area and slot views exist, corrects the selection, and sets each slot's visibility, icon
        /// and count text. It then refreshes the highlight and the sale panel.
        /// </summary>
        public void 刷新UI()
        {
            if (!确保存档结构完整())
            {
                return;
            }

            自动绑定引用();
            尝试加载物品预制体();
            确保背包字体();
            确保出售操作区();
            确保物品槽位实例();
            // The slider is reset to 1 only when 保证选中索引有效 moved the selection. Otherwise the
            // chosen amount is kept and reclamped to the new stock.
            int 刷新前选中索引 = 当前选中索引;
            保证选中索引有效();
            bool 选中物品已变化 = 刷新前选中索引 != 当前选中索引;

            for (int i = 0; i < this._物品项视图列表.Count; i++)
            {
                家园背包管理器.家园物品项视图 槽位视图 = this._物品项视图列表[i];
                if (槽位视图 == null || 槽位视图.根节点 == null)
                {
                    continue;
                }

                int 槽位数量 = 获取槽位数量(i);
                Sprite 图标 = 获取槽位图标(i);
                // The selected slot stays visible even at zero stock so its highlight has
                // somewhere to show.
                bool 应显示 = 显示空槽位 || 槽位数量 > 0 || i == 当前选中索引;
                if (槽位视图.根节点.activeSelf != 应显示)
                {
                    槽位视图.根节点.SetActive(应显示);
                }

                if (槽位视图.图标 != null)
                {
                    槽位视图.图标.sprite = 图标;
                    // When no icon is found, the image is disabled instead of showing a blank
                    // white sprite.
                    槽位视图.图标.enabled = 图标 != null;
                    槽位视图.图标.preserveAspect = true;
                }

                if (槽位视图.数量文本 != null)
                {
                    应用背包文本样式(槽位视图.数量文本);
                    // Zero shows as an empty label rather than 0.
                    槽位视图.数量文本.text = 槽位数量 > 0 ? 家园工具.格式化数字(槽位数量) : string.Empty;
                }
            }

            刷新选中显示();
            刷新出售数量滑条(选中物品已变化);
            刷新出售UI();
        }

        /// <summary>
        /// Rejects non-positive amounts and indices outside either the enum range or the save
        /// array. On success it refreshes the whole bag.
        /// </summary>
        public bool 添加果实(果实类型 类型, int 数量)
        {
            if (!确保存档结构完整() || 数量 <= 0)
            {
                return false;
            }

            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 果实槽位总数 || 索引 >= this.存档.果实数量.Length)
            {
                return false;
            }

            this.存档.果实数量[索引] += 数量;
            刷新UI();
            return true;
        }

        /// <summary>
        /// All or nothing: if the stock is below the amount, nothing is removed and false is
        /// returned.
        /// </summary>
        public bool 消耗果实(果实类型 类型, int 数量)
        {
            if (!确保存档结构完整() || 数量 <= 0)
            {
                return false;
            }

            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 果实槽位总数 || 索引 >= this.存档.果实数量.Length)
            {
                return false;
            }

            if (this.存档.果实数量[索引] < 数量)
            {
                return false;
            }

            this.存档.果实数量[索引] -= 数量;
            刷新UI();
            return true;
        }

        /// <summary>
        /// Returns 0 both for a real zero and when the save data or the index is unavailable.
        /// </summary>
        public int 获取果实数量(果实类型 类型)
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 果实槽位总数 || 索引 >= this.存档.果实数量.Length)
            {
                return 0;
            }

            return this.存档.果实数量[索引];
        }

        /// <summary>
        /// Returns the stored entry as soon as any stat or its icon is set; only an entry with none
        /// of them is filled from the plant config. It returns null for an index outside the list,
        /// and also when the entry is null and no plant is found.
        /// </summary>
        public 果实配置 获取果实配置(果实类型 类型)
        {
            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= this.果实配置列表.Length)
            {
                return null;
            }

            果实配置 配置 = this.果实配置列表[索引];
            if (配置 != null && (配置.图标 != null || 配置.售卖价格 > 0 || 配置.营养值 > 0 || 配置.喂鱼加速秒 > 0))
            {
                return 配置;
            }

            植物配置 植物 = 家园管理器.Instance?.获取果实对应植物配置(索引);
            if (植物 != null)
            {
                if (配置 == null)
                {
                    配置 = new 果实配置();
                    this.果实配置列表[索引] = 配置;
                }

                配置.类型 = 类型;
                配置.名称 = $"家园新版_植物名称_Lv{家园管理器.获取植物显示等级(植物)}";
                if (配置.图标 == null)
                {
                    配置.图标 = 植物.图标;
                }
            }

            return 配置;
        }

        /// <summary>
        /// Sums the fruit slots only; products and manure are not included.
        /// </summary>
        public int 获取总果实数量()
        {
            if (!确保存档结构完整() || this.存档.果实数量 == null)
            {
                return 0;
            }

            int 总数 = 0;
            for (int i = 0; i < this.存档.果实数量.Length && i < 果实槽位总数; i++)
            {
                总数 += this.存档.果实数量[i];
            }

            return 总数;
        }

        /// <summary>
        /// Same checks as 添加果实, applied to the product array.
        /// </summary>
        public bool 添加动物产物(动物产物类型 类型, int 数量)
        {
            if (!确保存档结构完整() || 数量 <= 0)
            {
                return false;
            }

            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 动物产物槽位总数 || 索引 >= this.存档.动物产物数量.Length)
            {
                return false;
            }

            this.存档.动物产物数量[索引] += 数量;
            刷新UI();
            return true;
        }

        /// <summary>
        /// Same all-or-nothing rule as 消耗果实, applied to the product array.
        /// </summary>
        public bool 消耗动物产物(动物产物类型 类型, int 数量)
        {
            if (!确保存档结构完整() || 数量 <= 0)
            {
                return false;
            }

            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 动物产物槽位总数 || 索引 >= this.存档.动物产物数量.Length)
            {
                return false;
            }

            if (this.存档.动物产物数量[索引] < 数量)
            {
                return false;
            }

            this.存档.动物产物数量[索引] -= 数量;
            刷新UI();
            return true;
        }

        public int 获取动物产物数量(动物产物类型 类型)
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= 动物产物槽位总数 || 索引 >= this.存档.动物产物数量.Length)
            {
                return 0;
            }

            return this.存档.动物产物数量[索引];
        }

        /// <summary>
        /// Returns the entry as it is once it has an icon, a price, a price step or a prefab.
        /// Otherwise it copies empty fields from the breeding manager's entry at the same index. It
        /// may return null when the entry is null and the source has none.
        /// </summary>
        public 动物产物配置 获取动物产物配置(动物产物类型 类型)
        {
            int 索引 = (int)类型;
            if (索引 < 0 || 索引 >= this.动物产物配置列表.Length)
            {
                return null;
            }

            动物产物配置 配置 = this.动物产物配置列表[索引];
            if (配置 != null && (配置.图标 != null || 配置.基础售卖价格 > 0 || 配置.品质价格增幅 > 0 || 配置.产物预制体 != null))
            {
                return 配置;
            }

            养殖管理器 养殖系统 = 养殖管理器.Instance;
            if (养殖系统 != null && 养殖系统.动物产物配置列表 != null && 索引 < 养殖系统.动物产物配置列表.Length)
            {
                动物产物配置 源配置 = 养殖系统.动物产物配置列表[索引];
                if (源配置 != null)
                {
                    if (配置 == null)
                    {
                        配置 = new 动物产物配置();
                        this.动物产物配置列表[索引] = 配置;
                    }

                    配置.类型 = 类型;
                    if (string.IsNullOrEmpty(配置.名称))
                    {
                        配置.名称 = 源配置.名称;
                    }

                    if (string.IsNullOrEmpty(配置.描述))
                    {
                        配置.描述 = 源配置.描述;
                    }

                    if (配置.图标 == null)
                    {
                        配置.图标 = 源配置.图标;
                    }

                    if (配置.基础售卖价格 <= 0)
                    {
                        配置.基础售卖价格 = 源配置.基础售卖价格;
                    }

                    if (配置.品质价格增幅 <= 0)
                    {
                        配置.品质价格增幅 = 源配置.品质价格增幅;
                    }

                    if (配置.产物预制体 == null)
                    {
                        配置.产物预制体 = 源配置.产物预制体;
                    }
                }
            }

            return 配置;
        }

        /// <summary>
        /// The product is computed in long and capped at int.MaxValue. For example, 1800 ×
        /// 2,000,000 = 3,600,000,000 would overflow int, so 2,147,483,647 is returned. Non-positive
        /// amounts give 0.
        /// </summary>
        public int 获取果实出售总价(果实类型 类型, int 数量)
        {
            if (数量 <= 0)
            {
                return 0;
            }

            long 总价 = (long)获取果实出售单价(类型) * 数量;
            return 总价 <= int.MaxValue ? (int)总价 : int.MaxValue;
        }

        /// <summary>
        /// A negative configured price reads as 0, as does a missing config.
        /// </summary>
        public int 获取果实出售单价(果实类型 类型)
        {
            果实配置 配置 = 获取果实配置(类型);
            long 单价 = Mathf.Max(0, 配置 != null ? 配置.售卖价格 : 0);
            return 单价 <= int.MaxValue ? (int)单价 : int.MaxValue;
        }

        /// <summary>
        /// Uses integer division by the reduction divisor, so a base of 25 with a divisor of 2
        /// would give 12. With the current divisor of 1, the base price is used unchanged.
        /// </summary>
        public int 获取动物产物出售单价(动物产物类型 类型)
        {
            动物产物配置 配置 = 获取动物产物配置(类型);
            long 单价 = (long)Mathf.Max(0, 配置 != null ? 配置.基础售卖价格 : 0) / Mathf.Max(1, 动物产物价格缩减倍数);
            return 单价 <= int.MaxValue ? (int)单价 : int.MaxValue;
        }

        public int 获取动物产物出售总价(动物产物类型 类型, int 数量)
        {
            if (数量 <= 0)
            {
                return 0;
            }

            long 总价 = (long)获取动物产物出售单价(类型) * 数量;
            return 总价 <= int.MaxValue ? (int)总价 : int.MaxValue;
        }

        /// <summary>
        /// Sells the amount currently on the slider, or 1 when no slider is bound.
        /// </summary>
        public int 出售当前选中物品()
        {
            return 出售当前选中物品(获取当前出售数量());
        }

        /// <summary>
        /// Dispatches on the selected slot's range. The amount is clamped to the stock, so asking
        /// for 20 with 7 in stock sells 7. Fruits and products pay diamonds through 增加钻石. Manure
        /// pays gold at 粪便出售单价 and returns from its own branch. The result is the currency earned,
        /// or 0 when nothing was paid.
        /// </summary>
        public int 出售当前选中物品(int 数量)
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            if (数量 <= 0)
            {
                return 0;
            }

            int 总金币 = 0;

            if (当前选中索引 >= 0 && 当前选中索引 < 果实槽位总数)
            {
                int 库存 = 当前选中索引 < this.存档.果实数量.Length ? this.存档.果实数量[当前选中索引] : 0;
                if (库存 <= 0)
                {
                    return 0;
                }

                数量 = Mathf.Clamp(数量, 1, 库存);
                总金币 = 获取果实出售总价((果实类型)当前选中索引, 数量);
                this.存档.果实数量[当前选中索引] = Mathf.Max(0, 库存 - 数量);
            }
            else if (当前选中索引 == 粪便槽位索引)
            {
                int 库存 = this.存档.粪便数量;
                if (库存 <= 0)
                {
                    return 0;
                }

                数量 = Mathf.Clamp(数量, 1, 库存);
                总金币 = 粪便出售单价 * 数量;
                this.存档.粪便数量 = Mathf.Max(0, 库存 - 数量);

                // Manure has its own payout block because it pays gold and its message names gold
                // instead of diamonds; 7 units pay 70.
                if (总金币 > 0)
                {
                    家园工具.增加金币(总金币);
                    GamePlay.Instance?.刷新资源();
                    刷新UI();
                    string 金币文案 = 家园本地化.取("通用_金币", "金币");
                    家园提示.显示(家园本地化.格式("家园新版_背包出售成功", "获得 {0} {1}", 家园工具.格式化数字(总金币), 金币文案), 提示类型.成功);
                }

                return 总金币;
            }
            else
            {
                // Slots past the products, other than the manure slot, are not sellable and return
                // 0.
                int 动物产物索引 = 当前选中索引 - 动物产物槽位起始;
                if (动物产物索引 < 0 || 动物产物索引 >= 动物产物槽位总数)
                {
                    return 0;
                }

                if (动物产物索引 >= this.存档.动物产物数量.Length)
                {
                    return 0;
                }

                int 库存 = this.存档.动物产物数量[动物产物索引];
                if (库存 <= 0)
                {
                    return 0;
                }

                数量 = Mathf.Clamp(数量, 1, 库存);
                总金币 = 获取动物产物出售总价((动物产物类型)动物产物索引, 数量);
                this.存档.动物产物数量[动物产物索引] = Mathf.Max(0, 库存 - 数量);
            }

            // The refresh runs after paying, so the counts, slider and sale texts show the reduced
            // stock.
            if (总金币 > 0)
            {
                家园工具.增加钻石(总金币);
                GamePlay.Instance?.刷新资源();
                刷新UI();
                string 钻石文案 = 家园本地化.取("通用_钻石", "钻石");
                家园提示.显示(家园本地化.格式("家园新版_背包出售成功", "获得 {0} {1}", 家园工具.格式化数字(总金币), 钻石文案), 提示类型.成功);
            }

            return 总金币;
        }

        /// <summary>
        /// Sells only the whole stack of the selected slot, the same as 出售当前选中整组物品.
        /// </summary>
        public int 出售全部可售物品()
        {
            return 出售当前选中整组物品();
        }

        /// <summary>
        /// Reads the selected stock and sells all of it, so the slider amount is ignored.
        /// </summary>
        public int 出售当前选中整组物品()
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            int 可出售总量 = 获取当前选中物品数量();
            if (可出售总量 <= 0)
            {
                return 0;
            }

            return 出售当前选中物品(可出售总量);
        }

        #endregion

        #region 基础方法

        /// <summary>
        /// Returns false only when the save is missing. Otherwise it rebuilds the fruit stats and
        /// resizes both count arrays to the enum sizes, keeping the existing counts. Manure is a
        /// single field and needs no resizing.
        /// </summary>
        private bool 确保存档结构完整()
        {
            if (this.存档 == null)
            {
                return false;
            }

            // 启动时背包脚本可能先于存档初始化执行，这里确保默认售价表已经建立。
            初始化默认果实配置();

            if (this.存档.果实数量 == null || this.存档.果实数量.Length != 果实槽位总数)
            {
                this.存档.果实数量 = 调整数组长度(this.存档.果实数量, 果实槽位总数);
            }

            if (this.存档.动物产物数量 == null || this.存档.动物产物数量.Length != 动物产物槽位总数)
            {
                this.存档.动物产物数量 = 调整数组长度(this.存档.动物产物数量, 动物产物槽位总数);
            }

            return true;
        }

        /// <summary>
        /// Returns the same array when the length already matches; otherwise it copies the
        /// overlapping prefix into a new array. For example, [5, 2, 9] resized to 5 gives [5, 2, 9,
        /// 0, 0], and resized to 2 gives [5, 2]. Null yields an all-zero array.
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
        /// Only empty references are searched for, so inspector assignments always win. The panel
        /// is looked up by full path, then by bare name. The content container and close button are
        /// searched under the panel, first by relative path and then by name anywhere below it.
        /// </summary>
        private void 自动绑定引用()
        {
            if (背包面板 == null)
            {
                Transform 面板节点 = 查找场景节点(默认背包路径);

                if (面板节点 == null)
                {
                    面板节点 = 查找场景节点("家园背包");
                }

                if (面板节点 != null)
                {
                    背包面板 = 面板节点.gameObject;
                }
            }

            if (背包内容容器 == null && 背包面板 != null)
            {
                背包内容容器 = 背包面板.transform.Find(默认内容路径);
                if (背包内容容器 == null)
                {
                    背包内容容器 = 递归查找(背包面板.transform, "Content");
                }
            }

            if (背包关闭按钮 == null && 背包面板 != null)
            {
                Transform 关闭按钮 = 背包面板.transform.Find(默认关闭按钮路径);
                if (关闭按钮 == null)
                {
                    关闭按钮 = 递归查找(背包面板.transform, 默认关闭按钮路径);
                }

                if (关闭按钮 != null)
                {
                    背包关闭按钮 = 关闭按钮.GetComponent<Button>();
                }
            }

            自动绑定出售区引用();
        }

        /// <summary>
        /// Only looks the sale panel up. When the bag panel exists but no sale panel is under it,
        /// it logs a warning that points to an editor menu for generating one.
        /// </summary>
        private void 确保出售操作区()
        {
            自动绑定出售区引用();

            if (出售操作区 == null && 背包面板 != null)
            {
                UnityEngine.Debug.LogWarning("[家园背包] 未在场景中找到出售面板，请使用 Editor 菜单 Tools/家园/生成出售面板到家园背包 生成。");
            }
        }

        /// <summary>
        /// Removing before adding keeps one handler per button, even though this runs at Start and
        /// on every open.
        /// </summary>
        private void 绑定出售按钮()
        {
            自动绑定出售区引用();

            if (出售当前按钮 != null)
            {
                出售当前按钮.onClick.RemoveListener(点击出售当前);
                出售当前按钮.onClick.AddListener(点击出售当前);
            }

            if (全部出售按钮 != null)
            {
                全部出售按钮.onClick.RemoveListener(点击全部出售);
                全部出售按钮.onClick.AddListener(点击全部出售);
            }
        }

        /// <summary>
        /// Finds the slider and the quantity texts by several alternative names, then falls back to
        /// the first Slider anywhere under the sale panel, inactive ones included. The slider is
        /// forced to whole numbers so its value maps straight to an item count.
        /// </summary>
        private void 绑定出售数量滑条()
        {
            自动绑定出售区引用();

            if (出售操作区 == null)
            {
                return;
            }

            if (出售数量滑条 == null)
            {
                Transform 滑条节点 = 出售操作区.transform.Find("出售数量滑条")
                    ?? 递归查找(出售操作区.transform, "出售数量滑条")
                    ?? 递归查找(出售操作区.transform, "数量滑条")
                    ?? 递归查找(出售操作区.transform, "数量Slider");

                if (滑条节点 != null)
                {
                    出售数量滑条 = 滑条节点.GetComponent<Slider>();
                }
            }

            if (出售数量滑条 == null)
            {
                Slider[] 滑条列表 = 出售操作区.GetComponentsInChildren<Slider>(true);
                if (滑条列表 != null && 滑条列表.Length > 0)
                {
                    出售数量滑条 = 滑条列表[0];
                }
            }

            if (出售数量文本 == null)
            {
                Transform 数量文本节点 = 出售操作区.transform.Find("出售数量文本")
                    ?? 递归查找(出售操作区.transform, "出售数量文本")
                    ?? 递归查找(出售操作区.transform, "数量文本")
                    ?? 递归查找(出售操作区.transform, "数量1");

                if (数量文本节点 != null)
                {
                    出售数量文本 = 数量文本节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售当前数量文本 == null)
            {
                Transform 当前数量节点 = 出售操作区.transform.Find("当前数量") ?? 递归查找(出售操作区.transform, "当前数量");
                if (当前数量节点 != null)
                {
                    出售当前数量文本 = 当前数量节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售最大数量文本 == null)
            {
                Transform 最大数量节点 = 出售操作区.transform.Find("最大数量") ?? 递归查找(出售操作区.transform, "最大数量");
                if (最大数量节点 != null)
                {
                    出售最大数量文本 = 最大数量节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售当前价值文本 == null)
            {
                // Price text under the sell button. It tries a relative path first, then the
                // button found anywhere with its child, then any node named 价格文本.
                Transform 当前价值节点 = 出售操作区.transform.Find("出售/价格文本")
                    ?? 递归查找(出售操作区.transform, "出售")?.Find("价格文本")
                    ?? 递归查找(出售操作区.transform, "价格文本");

                if (当前价值节点 != null)
                {
                    出售当前价值文本 = 当前价值节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售全部价值文本 == null)
            {
                Transform 全部价值节点 = 出售操作区.transform.Find("出售全部/价格文本")
                    ?? 递归查找(出售操作区.transform, "出售全部")?.Find("价格文本");

                if (全部价值节点 != null)
                {
                    出售全部价值文本 = 全部价值节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售数量滑条 != null)
            {
                出售数量滑条.wholeNumbers = true;
                出售数量滑条.onValueChanged.RemoveListener(出售数量滑条值变化);
                出售数量滑条.onValueChanged.AddListener(出售数量滑条值变化);
            }
        }

        /// <summary>
        /// Ignores changes made by 刷新出售数量滑条. A user drag updates the amount labels and the prices.
        /// </summary>
        private void 出售数量滑条值变化(float 数值)
        {
            if (_正在刷新出售数量滑条)
            {
                return;
            }

            更新出售数量文本();
            刷新出售UI();
        }

        /// <summary>
        /// With no stock, the slider is pinned to 0..0 and disabled; otherwise its range is
        /// 1..stock. On reset it goes to 1. Without reset, the old value is kept and clamped, so 8
        /// with a stock of 5 becomes 5, and 0 becomes 1.
        /// </summary>
        private void 刷新出售数量滑条(bool 重置为默认)
        {
            int 当前数量 = 获取当前选中物品数量();

            if (出售数量滑条 == null)
            {
                更新出售数量文本();
                return;
            }

            _正在刷新出售数量滑条 = true;

            if (当前数量 <= 0)
            {
                出售数量滑条.minValue = 0f;
                出售数量滑条.maxValue = 0f;
                出售数量滑条.interactable = false;
                出售数量滑条.SetValueWithoutNotify(0f);
            }
            else
            {
                出售数量滑条.wholeNumbers = true;
                出售数量滑条.minValue = 1f;
                出售数量滑条.maxValue = 当前数量;
                出售数量滑条.interactable = true;

                int 当前值 = Mathf.RoundToInt(出售数量滑条.value);
                int 目标值 = 重置为默认 ? 1 : Mathf.Clamp(当前值 <= 0 ? 1 : 当前值, 1, 当前数量);
                出售数量滑条.SetValueWithoutNotify(目标值);
            }

            _正在刷新出售数量滑条 = false;
            更新出售数量文本();
        }

        /// <summary>
        /// Amount to sell: 0 with no stock, 1 when there is no slider, else the rounded slider
        /// value clamped to 1..stock; for example, 3.6 reads as 4.
        /// </summary>
        private int 获取当前出售数量()
        {
            int 当前数量 = 获取当前选中物品数量();
            if (当前数量 <= 0)
            {
                return 0;
            }

            if (出售数量滑条 == null)
            {
                return 1;
            }

            int 数值 = Mathf.RoundToInt(出售数量滑条.value);
            return Mathf.Clamp(数值 <= 0 ? 1 : 数值, 1, 当前数量);
        }

        /// <summary>
        /// Returns early when none of the three labels is bound. The combined label reads as
        /// amount/stock, for example 3/12.
        /// </summary>
        private void 更新出售数量文本()
        {
            if (出售数量文本 == null && 出售当前数量文本 == null && 出售最大数量文本 == null)
            {
                return;
            }

            int 当前数量 = 获取当前选中物品数量();
            int 出售数量 = 获取当前出售数量();

            if (当前数量 <= 0)
            {
                if (出售数量文本 != null)
                {
                    出售数量文本.text = 家园本地化.格式("家园新版_背包出售数量", "数量: {0}", 0);
                }

                if (出售当前数量文本 != null)
                {
                    出售当前数量文本.text = "0";
                }

                if (出售最大数量文本 != null)
                {
                    出售最大数量文本.text = "0";
                }

                return;
            }

            if (出售数量文本 != null)
            {
                出售数量文本.text = 家园本地化.格式("家园新版_背包出售数量", "数量: {0}", $"{出售数量}/{当前数量}");
            }

            if (出售当前数量文本 != null)
            {
                出售当前数量文本.text = 出售数量.ToString();
            }

            if (出售最大数量文本 != null)
            {
                出售最大数量文本.text = 当前数量.ToString();
            }
        }

        /// <summary>
        /// Shows the nothing-to-sell message whenever the sale returns 0, including when the save
        /// is missing.
        /// </summary>
        private void 点击出售当前()
        {
            int 数量 = 出售当前选中物品();
            if (数量 <= 0)
            {
                家园提示.显示(家园本地化.取("家园新版_背包无可售物", "当前没有可出售的物品"), 提示类型.信息);
            }
        }

        private void 点击全部出售()
        {
            int 数量 = 出售当前选中整组物品();
            if (数量 <= 0)
            {
                家园提示.显示(家园本地化.取("家园新版_背包无可售物", "当前没有可出售的物品"), 提示类型.信息);
            }
        }

        /// <summary>
        /// Panel visibility uses the stock of every slot, so the panel stays shown while anything
        /// in the bag can be sold, even if the selected slot is empty. The buttons are then enabled
        /// only from the selected slot's prices.
        /// </summary>
        private void 刷新出售UI()
        {
            自动绑定出售区引用();

            int 当前选中总数 = 获取可出售物品总数量();
            bool 可出售 = 当前选中总数 > 0;

            if (出售操作区 != null && 出售操作区.activeSelf != 可出售)
            {
                出售操作区.SetActive(可出售);
            }

            if (!可出售)
            {
                if (出售当前按钮 != null)
                {
                    出售当前按钮.interactable = false;
                }

                if (全部出售按钮 != null)
                {
                    全部出售按钮.interactable = false;
                }

                if (出售当前价值文本 != null)
                {
                    出售当前价值文本.text = "0";
                }

                if (出售全部价值文本 != null)
                {
                    出售全部价值文本.text = "0";
                }

                if (出售信息文本 != null)
                {
                    出售信息文本.text = 家园本地化.取("家园新版_背包无可售物", "当前没有可出售的物品");
                }

                return;
            }

            int 当前数量 = 获取当前选中物品数量();
            int 当前出售数量 = 获取当前出售数量();
            int 当前选中总价 = 获取当前选中可售总价(当前出售数量);
            int 当前整组总价 = 获取当前选中整组可售总价();

            bool 可出售当前 = 当前选中总价 > 0;
            bool 可出售全部 = 当前整组总价 > 0;

            if (出售当前按钮 != null)
            {
                出售当前按钮.interactable = 可出售当前;
                设置按钮文本(出售当前按钮, 家园本地化.取("家园新版_背包出售当前", "出售"));
            }

            if (全部出售按钮 != null)
            {
                全部出售按钮.interactable = 可出售全部;
                设置按钮文本(全部出售按钮, 家园本地化.取("家园新版_背包全部出售", "全部出售"));
            }

            if (出售信息文本 != null)
            {
                出售信息文本.text = 获取当前选中物品详细介绍(当前数量, 当前出售数量, 当前选中总价, 当前整组总价);
            }

            if (出售当前价值文本 != null)
            {
                出售当前价值文本.text = 家园工具.格式化数字(Mathf.Max(0, 当前选中总价));
            }

            if (出售全部价值文本 != null)
            {
                出售全部价值文本.text = 家园工具.格式化数字(Mathf.Max(0, 当前整组总价));
            }
        }

        /// <summary>
        /// Sums the fruit slots, the product slots and the manure slot, treating negative counts as
        /// 0.
        /// </summary>
        private int 获取可出售物品总数量()
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            int 总数 = 0;
            for (int i = 0; i < 果实槽位总数; i++)
            {
                总数 += Mathf.Max(0, 获取槽位数量(i));
            }

            for (int i = 动物产物槽位起始; i < 粪便槽位索引; i++)
            {
                总数 += Mathf.Max(0, 获取槽位数量(i));
            }

            总数 += Mathf.Max(0, 获取槽位数量(粪便槽位索引));
            return 总数;
        }

        /// <summary>
        /// First slot with stock in layout order, so fruits come before products and manure.
        /// Returns 0 when the bag is empty or the save is missing.
        /// </summary>
        private int 计算打开背包默认选中索引()
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            for (int i = 0; i < 物品槽位总数; i++)
            {
                if (获取槽位数量(i) > 0)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Prices the given amount for the selected slot by its range; for example, 7 manure gives
        /// 7 × 10 = 70. Indices outside every range give 0.
        /// </summary>
        private int 获取当前选中可售总价(int 数量)
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            if (数量 <= 0)
            {
                return 0;
            }

            if (当前选中索引 >= 0 && 当前选中索引 < 果实槽位总数)
            {
                return 获取果实出售总价((果实类型)当前选中索引, 数量);
            }

            int 动物产物索引 = 当前选中索引 - 动物产物槽位起始;
            if (动物产物索引 >= 0 && 动物产物索引 < 动物产物槽位总数)
            {
                return 获取动物产物出售总价((动物产物类型)动物产物索引, 数量);
            }

            if (当前选中索引 == 粪便槽位索引)
            {
                return 粪便出售单价 * 数量;
            }

            return 0;
        }

        private int 获取当前选中整组可售总价()
        {
            return 获取当前选中可售总价(获取当前选中物品数量());
        }

        private int 获取当前选中物品数量()
        {
            return 获取槽位数量(当前选中索引);
        }

        /// <summary>
        /// Products use the localized name of the prefab's 家园物品, then the config name, then the
        /// enum name. Manure and out-of-range selections give an empty string, since manure's name
        /// is set in its detail text.
        /// </summary>
        private string 获取当前选中物品名称()
        {
            if (当前选中索引 >= 0 && 当前选中索引 < 果实槽位总数)
            {
                return 家园本地化.果实名称((果实类型)当前选中索引);
            }

            int 动物产物索引 = 当前选中索引 - 动物产物槽位起始;
            if (动物产物索引 >= 0 && 动物产物索引 < 动物产物槽位总数)
            {
                家园物品 动物产物预制体物品 = 获取动物产物家园物品(动物产物索引);
                if (动物产物预制体物品 != null && !string.IsNullOrEmpty(动物产物预制体物品.物品名字))
                {
                    return 本地化文本(动物产物预制体物品.物品名字, 动物产物预制体物品.物品名字);
                }

                动物产物配置 动物产物配置 = 获取动物产物配置((动物产物类型)动物产物索引);
                if (动物产物配置 != null && !string.IsNullOrEmpty(动物产物配置.名称))
                {
                    return 家园本地化.取(动物产物配置.名称, 动物产物配置.名称);
                }

                return ((动物产物类型)动物产物索引).ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the rich-text detail for the selected slot. In the manure and product templates,
        /// the stock argument {2} is reused as the sell-all count. The fruit and product texts pass
        /// through 替换货币文案为钻石 so coin wording in a translation names diamonds, while the manure text
        /// keeps gold, matching its payout.
        /// </summary>
        private string 获取当前选中物品详细介绍(int 当前库存, int 当前出售数, int 当前收益, int 全部收益)
        {
            if (当前选中索引 == 粪便槽位索引)
            {
                string 粪便名称 = 本地化文本("家园_粪便", "粪便");
                return 家园本地化.格式(
                    "家园新版_背包粪便详情",
                    "{0}\n<size=85%><color=#BFBFBF>单价</color> {1} 金币    <color=#BFBFBF>库存</color> {2}</size>\n\n<size=90%><color=#BFBFBF>本次出售</color> {3} 个  <color=#F6C24E>+{4}</color></size>\n<size=90%><color=#BFBFBF>全部出售</color> {2} 个  <color=#F6C24E>+{5}</color></size>",
                    粪便名称,
                    粪便出售单价,
                    当前库存,
                    当前出售数,
                    家园工具.格式化数字(当前收益),
                    家园工具.格式化数字(全部收益));
            }

            if (当前选中索引 >= 0 && 当前选中索引 < 果实槽位总数)
            {
                果实配置 配置 = 获取果实配置((果实类型)当前选中索引);
                string 名称 = 获取当前选中物品名称();
                int 单价 = 获取果实出售单价((果实类型)当前选中索引);
                int 营养值 = Mathf.Max(0, 配置 != null ? 配置.营养值 : 0);
                string 详情 = 家园本地化.格式(
                    "家园新版_背包果实详情",
                    "{0}\n营养值: {1}\n单价: {2} 钻石\n库存: {3}",
                    名称,
                    营养值,
                    单价,
                    当前库存);
                return 替换货币文案为钻石(详情);
            }

            int 动物产物索引 = 当前选中索引 - 动物产物槽位起始;
            if (动物产物索引 >= 0 && 动物产物索引 < 动物产物槽位总数)
            {
                动物产物配置 配置 = 获取动物产物配置((动物产物类型)动物产物索引);
                string 名称 = 获取当前选中物品名称();
                int 单价 = 获取动物产物出售单价((动物产物类型)动物产物索引);
                string 详情 = 家园本地化.格式(
                    "家园新版_背包动物产物详情",
                    "{0}\n<size=85%><color=#BFBFBF>单价</color> {1} 家园币    <color=#BFBFBF>库存</color> {2}</size>\n\n<size=90%><color=#BFBFBF>本次出售</color> {3} 个  <color=#F6C24E>+{4}</color></size>\n<size=90%><color=#BFBFBF>全部出售</color> {2} 个  <color=#F6C24E>+{5}</color></size>",
                    名称,
                    单价,
                    当前库存,
                    当前出售数,
                    家园工具.格式化数字(当前收益),
                    家园工具.格式化数字(全部收益));
                return 替换货币文案为钻石(详情);
            }

            // Shown for any selection outside the three ranges.
            return 家园本地化.取("家园新版_背包出售说明", "可将果实与动物产物回收");
        }

        /// <summary>
        /// Plain substring replacement over the finished text. The homestead-coin term in the
        /// listed languages becomes the localized diamond word, and the coin-production phrases
        /// become diamond ones.
        /// </summary>
        private string 替换货币文案为钻石(string 文案)
        {
            if (string.IsNullOrEmpty(文案))
            {
                return 文案;
            }

            string 钻石文案 = 家园本地化.取("通用_钻石", "钻石");
            return 文案
                .Replace("Homestead Coins", 钻石文案)
                .Replace("家园币", 钻石文案)
                .Replace("家園幣", 钻石文案)
                .Replace("家園コイン", 钻石文案)
                .Replace("가원 코인", 钻石文案)
                .Replace("Coin Generation Rate", "Diamond Generation Rate")
                .Replace("Young coin yield", "Young diamond yield")
                .Replace("幼体产币", "幼体产钻")
                .Replace("产币速度", "产钻速度")
                .Replace("コイン生成", "ダイヤ生成")
                .Replace("코인 생산", "다이아 생산");
        }

        /// <summary>
        /// Writes to the first TextMeshProUGUI under the button, inactive ones included. A button
        /// without one is left unchanged.
        /// </summary>
        private void 设置按钮文本(Button 按钮, string 文本)
        {
            if (按钮 == null)
            {
                return;
            }

            TextMeshProUGUI 按钮文本 = 按钮.GetComponentInChildren<TextMeshProUGUI>(true);
            if (按钮文本 != null)
            {
                按钮文本.text = 文本;
            }
        }

        /// <summary>
        /// Scans every loaded TMP_FontAsset for one named heiti or heiti mb. If none is loaded yet,
        /// the field stays null and the next call scans again.
        /// </summary>
        private void 确保背包字体()
        {
            if (背包字体 != null)
            {
                return;
            }

            TMP_FontAsset[] 字体资源 = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            for (int i = 0; i < 字体资源.Length; i++)
            {
                TMP_FontAsset 字体 = 字体资源[i];
                if (字体 == null)
                {
                    continue;
                }

                string 字体名称 = 字体.name;
                if (字体名称 == "heiti" || 字体名称 == "heiti mb")
                {
                    背包字体 = 字体;
                    return;
                }
            }
        }

        /// <summary>
        /// Switches the text to the bag font and its material when one is found, and disables
        /// wrapping so counts stay on one line. UpdateMeshPadding runs last so the padding is
        /// recomputed for the new material.
        /// </summary>
        private void 应用背包文本样式(TextMeshProUGUI 文本)
        {
            if (文本 == null)
            {
                return;
            }

            确保背包字体();
            if (背包字体 != null)
            {
                文本.font = 背包字体;
                if (背包字体.material != null)
                {
                    文本.fontSharedMaterial = 背包字体.material;
                }
            }

            文本.enableWordWrapping = false;
            文本.richText = true;
            文本.UpdateMeshPadding();
        }

        /// <summary>
        /// Loads once. A failed load leaves the field null, and the load is retried on each later
        /// call.
        /// </summary>
        private void 尝试加载物品预制体()
        {
            if (家园物品项预制体 != null)
            {
                return;
            }

            家园物品项预制体 = Resources.Load<GameObject>(默认物品项预制体资源路径);
        }

        /// <summary>
        /// Remove-then-add keeps a single close handler across repeated binding.
        /// </summary>
        private void 绑定关闭按钮()
        {
            if (背包关闭按钮 == null)
            {
                return;
            }

            背包关闭按钮.onClick.RemoveListener(关闭背包);
            背包关闭按钮.onClick.AddListener(关闭背包);
        }

        /// <summary>
        /// Creates missing views in slot order and stops at the first failed creation, so view
        /// indices never skip. It does nothing until the content container is known.
        /// </summary>
        private void 确保物品槽位实例()
        {
            if (背包内容容器 == null)
            {
                return;
            }

            while (this._物品项视图列表.Count < 物品槽位总数)
            {
                int 槽位索引 = this._物品项视图列表.Count;
                家园背包管理器.家园物品项视图 槽位视图 = 创建物品项视图(槽位索引);
                if (槽位视图 != null)
                {
                    this._物品项视图列表.Add(槽位视图);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one slot from the prefab or, without one, from 创建运行时物品项, and names it with a
        /// two-digit index such as 家园物品项_07. The icon falls back to the root Image when there is no
        /// icon child, and a Button is added if the slot lacks one.
        /// </summary>
        private 家园背包管理器.家园物品项视图 创建物品项视图(int 槽位索引)
        {
            确保背包字体();

            GameObject 槽位对象;
            if (家园物品项预制体 != null)
            {
                槽位对象 = Instantiate(家园物品项预制体, 背包内容容器);
            }
            else
            {
                槽位对象 = 创建运行时物品项(背包内容容器);
            }

            if (槽位对象 == null)
            {
                return null;
            }

            槽位对象.name = $"家园物品项_{槽位索引:00}";

            Image 外框图像 = 槽位对象.GetComponent<Image>();
            Image 图标 = 槽位对象.transform.Find("icon")?.GetComponent<Image>();
            if (图标 == null)
            {
                图标 = 外框图像;
            }

            Transform 选中节点 = 槽位对象.transform.Find("选中");
            Button 按钮 = 槽位对象.GetComponent<Button>();
            if (按钮 == null)
            {
                按钮 = 槽位对象.AddComponent<Button>();
            }

            TextMeshProUGUI 数量文本 = 获取或创建数量文本(槽位对象.transform);
            应用背包文本样式(数量文本);

            // Styles the count text and then every other text in the slot, inactive ones included,
            // so all labels use the bag font.
            TextMeshProUGUI[] 文本组件列表 = 槽位对象.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < 文本组件列表.Length; i++)
            {
                应用背包文本样式(文本组件列表[i]);
            }

            家园背包管理器.家园物品项视图 视图 = new 家园背包管理器.家园物品项视图
            {
                根节点 = 槽位对象,
                图标 = 图标,
                选中节点 = 选中节点 != null ? 选中节点.gameObject : null,
                按钮 = 按钮,
                数量文本 = 数量文本,
                槽位索引 = 槽位索引
            };

            // RemoveAllListeners clears script-added listeners before the single select handler is
            // attached. The lambda reads 槽位索引 from its own view, so each button selects its own
            // slot.
            按钮.onClick.RemoveAllListeners();
            按钮.onClick.AddListener(() => 设置选中索引(视图.槽位索引));
            return 视图;
        }

        /// <summary>
        /// Keeps the selection when it is in range and either empty slots are shown or it has
        /// stock. Otherwise it moves to a fruit in stock, then to any slot in stock, and finally to
        /// 0.
        /// </summary>
        private void 保证选中索引有效()
        {
            if (当前选中索引 >= 0 && 当前选中索引 < 物品槽位总数)
            {
                if (显示空槽位 || 获取槽位数量(当前选中索引) > 0)
                {
                    return;
                }
            }

            if (尝试获取可投喂果实索引(out int 可投喂果实索引))
            {
                当前选中索引 = 可投喂果实索引;
                return;
            }

            for (int i = 0; i < 物品槽位总数; i++)
            {
                if (获取槽位数量(i) > 0)
                {
                    当前选中索引 = i;
                    return;
                }
            }

            当前选中索引 = 0;
        }

        /// <summary>
        /// Highlights only the selected slot, and only when its root is active, so a hidden slot
        /// never carries a visible highlight.
        /// </summary>
        private void 刷新选中显示()
        {
            for (int i = 0; i < this._物品项视图列表.Count; i++)
            {
                家园背包管理器.家园物品项视图 槽位视图 = this._物品项视图列表[i];
                if (槽位视图?.选中节点 == null)
                {
                    continue;
                }

                bool 选中当前槽位 = i == 当前选中索引 && 槽位视图.根节点 != null && 槽位视图.根节点.activeSelf;
                if (槽位视图.选中节点.activeSelf != 选中当前槽位)
                {
                    槽位视图.选中节点.SetActive(选中当前槽位);
                }
            }
        }

        /// <summary>
        /// Returns the count for a flat slot index. Manure is checked first because its index lies
        /// after both ranges. Any index outside the layout, or a missing save, gives 0.
        /// </summary>
        private int 获取槽位数量(int 槽位索引)
        {
            if (!确保存档结构完整())
            {
                return 0;
            }

            if (槽位索引 == 粪便槽位索引)
            {
                return this.存档.粪便数量;
            }
            if (槽位索引 >= 0 && 槽位索引 < 果实槽位总数)
            {
                if (this.存档.果实数量 == null || 槽位索引 >= this.存档.果实数量.Length)
                {
                    return 0;
                }

                return this.存档.果实数量[槽位索引];
            }

            int 动物产物索引 = 槽位索引 - 动物产物槽位起始;
            if (动物产物索引 >= 0 && 动物产物索引 < 动物产物槽位总数)
            {
                if (this.存档.动物产物数量 == null || 动物产物索引 >= this.存档.动物产物数量.Length)
                {
                    return 0;
                }

                return this.存档.动物产物数量[动物产物索引];
            }

            return 0;
        }

        /// <summary>
        /// Lookup order for icons. Manure uses 家园管理器's icon, then this component's 粪便图标, then the
        /// breeding manager's drop prefab. Fruits use the config, then the plant config, then the
        /// item table. Products use the config, then the breeding manager's config, then the
        /// product item. Returns null when every step fails.
        /// </summary>
        private Sprite 获取槽位图标(int 槽位索引)
        {
            if (槽位索引 == 粪便槽位索引)
            {
                家园管理器 家园 = 家园管理器.Instance;
                if (家园 != null && 家园.粪便图标 != null)
                {
                    return 家园.粪便图标;
                }

                if (粪便图标 != null)
                {
                    return 粪便图标;
                }

                Sprite 预制体粪便图标 = 获取粪便预制体图标();
                return 预制体粪便图标;
            }

            if (槽位索引 >= 0 && 槽位索引 < 果实槽位总数)
            {
                果实配置 配置 = 槽位索引 < this.果实配置列表.Length ? this.果实配置列表[槽位索引] : null;
                if (配置 != null && 配置.图标 != null)
                {
                    return 配置.图标;
                }

                植物配置 植物 = 家园管理器.Instance?.获取果实对应植物配置(槽位索引);
                if (植物 != null && 植物.图标 != null)
                {
                    return 植物.图标;
                }

                Sprite 预制体图标 = 获取果实预制体图标(槽位索引);
                if (预制体图标 != null)
                {
                    return 预制体图标;
                }

                return null;
            }

            int 动物产物索引 = 槽位索引 - 动物产物槽位起始;
            if (动物产物索引 >= 0 && 动物产物索引 < 动物产物槽位总数)
            {
                动物产物配置 配置 = 动物产物索引 < this.动物产物配置列表.Length ? this.动物产物配置列表[动物产物索引] : null;
                if (配置 != null && 配置.图标 != null)
                {
                    return 配置.图标;
                }

                养殖管理器 养殖系统 = 养殖管理器.Instance;
                if (养殖系统 != null && 养殖系统.动物产物配置列表 != null && 动物产物索引 < 养殖系统.动物产物配置列表.Length)
                {
                    Sprite 备份图标 = 养殖系统.动物产物配置列表[动物产物索引]?.图标;
                    if (备份图标 != null)
                    {
                        return 备份图标;
                    }
                }

                Sprite 预制体图标 = 获取动物产物预制体图标(动物产物索引);
                if (预制体图标 != null)
                {
                    return 预制体图标;
                }
            }

            return null;
        }

        private Sprite 获取果实预制体图标(int 果实索引)
        {
            家园物品 物品 = 获取果实家园物品(果实索引);
            if (物品 != null && 物品.图标 != null)
            {
                return 物品.图标;
            }
            return null;
        }

        private Sprite 获取动物产物预制体图标(int 动物产物索引)
        {
            家园物品 物品 = 获取动物产物家园物品(动物产物索引);
            if (物品 != null && 物品.图标 != null)
            {
                return 物品.图标;
            }
            return null;
        }

        /// <summary>
        /// Takes the sprite of the first Image found in the drop prefab, inactive children
        /// included.
        /// </summary>
        private Sprite 获取粪便预制体图标()
        {
            养殖管理器 养殖系统 = 养殖管理器.Instance;
            if (养殖系统 != null && 养殖系统.粪便掉落预制体 != null)
            {
                Image 粪便图像 = 养殖系统.粪便掉落预制体.GetComponentInChildren<Image>(true);
                if (粪便图像 != null && 粪便图像.sprite != null)
                {
                    return 粪便图像.sprite;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search over the game's item table for a 家园物品 whose GameObject name or 物品名字 equals
        /// the given name. The first match wins; returns null when the table is missing or empty.
        /// </summary>
        private 家园物品 从物品表查找家园物品(string 物品名)
        {
            if (string.IsNullOrEmpty(物品名))
            {
                return null;
            }

            List<Goodsbase> 物品表 = GamePlay.Instance?.物品管理?.物品表;
            if (物品表 == null || 物品表.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < 物品表.Count; i++)
            {
                家园物品 家园物品 = 物品表[i] as 家园物品;
                if (家园物品 == null || 家园物品.gameObject == null)
                {
                    continue;
                }

                if (家园物品.gameObject.name == 物品名 || 家园物品.物品名字 == 物品名)
                {
                    return 家园物品;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries the fruit's enum name first, then the same name with the 家园_产物_ prefix.
        /// </summary>
        private 家园物品 获取果实家园物品(int 果实索引)
        {
            string 果实名称 = ((果实类型)果实索引).ToString();
            家园物品 物品 = 从物品表查找家园物品(果实名称);
            if (物品 != null)
            {
                return 物品;
            }

            return 从物品表查找家园物品("家园_产物_" + 果实名称);
        }

        /// <summary>
        /// Uses the 家园物品 on the configured product prefab first, then an item-table entry named by
        /// 获取动物产物物品名.
        /// </summary>
        private 家园物品 获取动物产物家园物品(int 动物产物索引)
        {
            动物产物类型 类型 = (动物产物类型)动物产物索引;

            动物产物配置 动物产物配置 = 获取动物产物配置(类型);
            家园物品 物品 = 动物产物配置 != null && 动物产物配置.产物预制体 != null ? 动物产物配置.产物预制体.GetComponent<家园物品>() : null;
            if (物品 != null)
            {
                return 物品;
            }

            string 物品名 = 获取动物产物物品名(类型);
            return 从物品表查找家园物品(物品名);
        }

        /// <summary>
        /// Uses the I2 translation unless it is empty or just returns the key, in which case
        /// 家园本地化.取 supplies the text or the fallback. An empty key gives an empty string.
        /// </summary>
        private static string 本地化文本(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            string text = LocalizationManager.GetTranslation(key);
            if (string.IsNullOrEmpty(text) || text == key)
            {
                text = 家园本地化.取(key, fallback);
            }

            return text;
        }

        /// <summary>
        /// Item-table names for the listed product types; any other value uses its enum name.
        /// </summary>
        private static string 获取动物产物物品名(动物产物类型 类型)
        {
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
                    return 类型.ToString();
            }
        }

        /// <summary>
        /// Returns early without a panel. It searches under the panel for the sale panel by several
        /// names, then for its buttons and texts by name. Each lookup runs only while its field is
        /// still empty.
        /// </summary>
        private void 自动绑定出售区引用()
        {
            if (背包面板 == null)
            {
                return;
            }

            确保背包字体();

            if (出售操作区 == null)
            {
                Transform 出售区 = 背包面板.transform.Find("出售面板")
                    ?? 递归查找(背包面板.transform, "出售面板")
                    ?? 递归查找(背包面板.transform, "出售区")
                    ?? 递归查找(背包面板.transform, "出售操作区");

                if (出售区 != null)
                {
                    出售操作区 = 出售区.gameObject;
                }
            }

            if (出售操作区 == null)
            {
                return;
            }

            if (出售当前按钮 == null)
            {
                Transform 节点 = 出售操作区.transform.Find("出售") ?? 递归查找(出售操作区.transform, "出售");
                if (节点 != null)
                {
                    出售当前按钮 = 节点.GetComponent<Button>();
                }
            }

            if (全部出售按钮 == null)
            {
                Transform 节点 = 出售操作区.transform.Find("出售全部") ?? 递归查找(出售操作区.transform, "出售全部") ?? 递归查找(出售操作区.transform, "全部出售");
                if (节点 != null)
                {
                    全部出售按钮 = 节点.GetComponent<Button>();
                }
            }

            if (出售信息文本 == null)
            {
                Transform 节点 = 出售操作区.transform.Find("出售信息文本") ?? 递归查找(出售操作区.transform, "出售信息文本") ?? 递归查找(出售操作区.transform, "信息文本");
                if (节点 != null)
                {
                    出售信息文本 = 节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售当前数量文本 == null)
            {
                Transform 节点 = 出售操作区.transform.Find("当前数量") ?? 递归查找(出售操作区.transform, "当前数量") ?? 递归查找(出售操作区.transform, "数量1");
                if (节点 != null)
                {
                    出售当前数量文本 = 节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售最大数量文本 == null)
            {
                Transform 节点 = 出售操作区.transform.Find("最大数量") ?? 递归查找(出售操作区.transform, "最大数量");
                if (节点 != null)
                {
                    出售最大数量文本 = 节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售当前价值文本 == null)
            {
                Transform 节点 = 出售操作区.transform.Find("出售/价格文本")
                    ?? 递归查找(出售操作区.transform, "出售")?.Find("价格文本")
                    ?? 递归查找(出售操作区.transform, "价格文本");

                if (节点 != null)
                {
                    出售当前价值文本 = 节点.GetComponent<TextMeshProUGUI>();
                }
            }

            if (出售全部价值文本 == null)
            {
                Transform 节点 = 出售操作区.transform.Find("出售全部/价格文本")
                    ?? 递归查找(出售操作区.transform, "出售全部")?.Find("价格文本")
                    ?? 递归查找(出售操作区.transform, "全部出售")?.Find("价格文本");

                if (节点 != null)
                {
                    出售全部价值文本 = 节点.GetComponent<TextMeshProUGUI>();
                }
            }
        }

        /// <summary>
        /// GameObject.Find only returns active objects, so when it fails every Transform is
        /// scanned, which also reaches inactive ones. Entries whose scene is invalid, such as
        /// assets, are skipped, as are hidden objects. A node matches by its own name or by its
        /// full hierarchy path.
        /// </summary>
        private Transform 查找场景节点(string 路径或名称)
        {
            if (string.IsNullOrEmpty(路径或名称))
            {
                return null;
            }

            GameObject 直接查找 = GameObject.Find(路径或名称);
            if (直接查找 != null)
            {
                return 直接查找.transform;
            }

            Transform[] 全部节点 = Resources.FindObjectsOfTypeAll<Transform>();
            for (int i = 0; i < 全部节点.Length; i++)
            {
                Transform 节点 = 全部节点[i];
                if (节点 == null || 节点.gameObject.scene.IsValid() == false)
                {
                    continue;
                }

                if (节点.hideFlags != HideFlags.None)
                {
                    continue;
                }

                if (节点.name == 路径或名称)
                {
                    return 节点;
                }

                string 层级路径 = 获取层级路径(节点);
                if (层级路径 == 路径或名称)
                {
                    return 节点;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first in pre-order: each child is checked and then searched before the next
        /// sibling. A match deep under an earlier child therefore wins over a later direct child
        /// with the same name.
        /// </summary>
        private Transform 递归查找(Transform 根节点, string 名称)
        {
            if (根节点 == null || string.IsNullOrEmpty(名称))
            {
                return null;
            }

            for (int i = 0; i < 根节点.childCount; i++)
            {
                Transform 子节点 = 根节点.GetChild(i);
                if (子节点.name == 名称)
                {
                    return 子节点;
                }

                Transform 结果 = 递归查找(子节点, 名称);
                if (结果 != null)
                {
                    return 结果;
                }
            }

            return null;
        }

        /// <summary>
        /// Joins names from the root down with '/'. For example, a node 家园背包 under 高层UI under UI
        /// under 战斗画面 gives 战斗画面/UI/高层UI/家园背包.
        /// </summary>
        private static string 获取层级路径(Transform t)
        {
            if (t == null)
            {
                return string.Empty;
            }

            string 路径 = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                路径 = t.name + "/" + 路径;
            }

            return 路径;
        }

        /// <summary>
        /// Reuses a direct child named 数量 when it has a TextMeshProUGUI. Otherwise it creates one
        /// anchored to the bottom-right corner, 6 px in and 4 px up, sized 48×24. raycastTarget is
        /// off so clicks reach the slot's button.
        /// </summary>
        private static TextMeshProUGUI 获取或创建数量文本(Transform 根节点)
        {
            if (根节点 == null)
            {
                return null;
            }

            Transform 已存在 = 根节点.Find("数量");
            TextMeshProUGUI 已存在文本 = 已存在 != null ? 已存在.GetComponent<TextMeshProUGUI>() : null;
            if (已存在文本 != null)
            {
                return 已存在文本;
            }

            GameObject 数量对象 = new GameObject("数量", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            RectTransform 数量矩形 = 数量对象.GetComponent<RectTransform>();
            数量矩形.SetParent(根节点, false);
            数量矩形.anchorMin = new Vector2(1f, 0f);
            数量矩形.anchorMax = new Vector2(1f, 0f);
            数量矩形.pivot = new Vector2(1f, 0f);
            数量矩形.anchoredPosition = new Vector2(-6f, 4f);
            数量矩形.sizeDelta = new Vector2(48f, 24f);

            TextMeshProUGUI 文本 = 数量对象.GetComponent<TextMeshProUGUI>();
            文本.alignment = TextAlignmentOptions.BottomRight;
            文本.fontSize = 22f;
            文本.color = Color.white;
            文本.raycastTarget = false;
            文本.text = String.Empty;
            return 文本;
        }

        /// <summary>
        /// Fallback slot built in code: a 96×96 translucent frame with a centered 72×72 child named
        /// icon and a hidden, full-size yellow child named 选中. These are the names 创建物品项视图 looks
        /// up.
        /// </summary>
        private static GameObject 创建运行时物品项(Transform parent)
        {
            GameObject 槽位对象 = new GameObject("家园物品项", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform 槽位矩形 = 槽位对象.GetComponent<RectTransform>();
            槽位矩形.SetParent(parent, false);
            槽位矩形.sizeDelta = new Vector2(96f, 96f);

            Image 外框图像 = 槽位对象.GetComponent<Image>();
            外框图像.color = new Color(1f, 1f, 1f, 0.2f);

            GameObject 图标对象 = new GameObject("icon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform 图标矩形 = 图标对象.GetComponent<RectTransform>();
            图标矩形.SetParent(槽位对象.transform, false);
            图标矩形.anchorMin = new Vector2(0.5f, 0.5f);
            图标矩形.anchorMax = new Vector2(0.5f, 0.5f);
            图标矩形.pivot = new Vector2(0.5f, 0.5f);
            图标矩形.sizeDelta = new Vector2(72f, 72f);

            GameObject 选中对象 = new GameObject("选中", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform 选中矩形 = 选中对象.GetComponent<RectTransform>();
            选中矩形.SetParent(槽位对象.transform, false);
            选中矩形.anchorMin = Vector2.zero;
            选中矩形.anchorMax = Vector2.one;
            选中矩形.offsetMin = Vector2.zero;
            选中矩形.offsetMax = Vector2.zero;

            Image 选中图像 = 选中对象.GetComponent<Image>();
            选中图像.color = new Color(1f, 0.88f, 0.15f, 0.65f);
            选中对象.SetActive(false);

            return 槽位对象;
        }

        #endregion

        /// <summary>
        /// Per-slot references collected in 创建物品项视图. 选中节点 may be null when the slot has no 选中
        /// child, and 槽位索引 equals the view's list position.
        /// </summary>
        private class 家园物品项视图
        {
            public GameObject 根节点;
            public Image 图标;
            public GameObject 选中节点;
            public TextMeshProUGUI 数量文本;
            public Button 按钮;
            public int 槽位索引;
        }
    }
}

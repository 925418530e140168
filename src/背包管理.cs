/*
 * Drives the inventory panel. On enable it clears the silent-pickup buffers, wires the level-limit
 * input, the filter UI and localization events, refreshes the icon sprites and the UI, and closes
 * the forge kit. OnDisable removes those listeners again. Pickups made in silent mode do not
 * refresh slots one by one: changed slots are queued and flushed once when the outermost batch
 * ends, or, while filtering is on, shown as temporary entries appended to the filtered list. Each
 * toggle handler flips a bool and then calls 更新所有图标状态 to re-sync the sprites. Type-tab labels are
 * fitted by inserting zero-width spaces so that long text without spaces can wrap.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;

public partial class 背包管理 : MonoBehaviour
{
    /// <summary>
    /// Gates every 记录背包性能日志 call, and is copied into 仓库格子.启用性能日志 on each enable.
    /// </summary>
    [SerializeField]
    private bool 启用背包性能日志 = false;
    public Transform 角色属性栏;
    public Image 拖拽替身;
    public Transform 背包容器;
    public Transform 收藏页库存;
    public Transform 解锁层;
    public Sprite 已解锁;
    public Sprite 未解锁;
    public Sprite 选中;
    public GameObject 拖拽物品;
    public 仓库格子 拖拽格子;
    public 仓库格子 鼠标当前格子;
    public 点击容器 鼠标进入容器;

    public GameObject 出售颜色UI;
    public Transform 出售设置容器;
    public TextMeshProUGUI 限制等级文本;
    public TMP_InputField 限制等级输入框;
    public bool 自动拾取装备 = false;
    public bool 自动出售装备 = false;
    public bool 收藏页允许拾取 = false;
    public bool 上锁物品允许Shift出售 = false;
    public bool 正在拖拽 = false; // 标记是否正在拖拽物品
    Coroutine 不可拖拽提示关闭协程 = null;


    //出售条件 true或，false并
    public bool 出售条件使用或者 = false;
    //如果为true，仅品质7受限制
    public bool 仅品质7受等级限制 = false;
    public 筛选分类 当前筛选分类 = 筛选分类.全部;
    public bool 筛选功能开启 = false;
    /// <summary>
    /// When true, the filtered list may grow past the real slot count by using temporary extension
    /// slots. When false, appending stops once every real slot is filled.
    /// </summary>
    public bool 筛选范围全部仓库 = false;
    public TMP_InputField 筛选输入框;
    Transform 筛选根;
    bool 真实仓库格子缓存已初始化;

    public bool 出售_武器 = false;// 出售武器 true 开启false 关闭
        public bool 出售_饰品 = false;// 出售饰品 true 开启false 关闭
        public bool 出售_消耗品 = false;// 出售消耗品 true 开启false 关闭
        public bool 出售_转职材料 = false;// 出售转职材料 true 开启false 关闭
        public bool 出售_皮肤 = false;// 出售皮肤 true 开启false 关闭
    public bool 排序按等级 = false;// 装备排序 true 开启false 关闭

    // 图标
    public Sprite 选中材质;                  // 选择时图标材质
    public Sprite 未选中材质;                // 未选择时图标材质
    public Image 出售_装备图标;
        public Image 出售_武器图标;
        public Image 出售_饰品图标;
        public Image 出售_消耗品图标;
        public Image 出售_转职材料图标;
        public Image 出售_皮肤图标;
    public Image 排序按种类图标;
    public Image 排序按品质图标;
    public Image 排序按等级图标;
    public Image 出售条件_并且图标;
    public Image 出售条件_或者图标;
    public GameObject 自动拾取装备_勾;
    public GameObject 拾取后直接出售_勾;
    public GameObject 收藏页允许拾取_勾;
    public GameObject 上锁物品允许Shift出售_勾;
    public GameObject 锁定时固定位置_勾;
    public bool 整理时影响锁定物品位置 = true;

    public GameObject 使用物品菜单;
    public 仓库格子 使用选中格子; // 当前操作的仓库格子
    public GameObject 选中物品;
    public GameObject 佣兵简历;
    public GameObject 锻造小包UI;
    RectTransform 背包RectTransform;
    /// <summary>
    /// Recorded once by 缓存锻造小包背包位置. It is the position the panel tweens back to when the forge kit
    /// closes.
    /// </summary>
    Vector2 锻造小包关闭时背包位置;
    bool 已缓存锻造小包背包位置;
    public bool 背包界面打开中 = false;
    bool _拾取静默中 = false;
    /// <summary>
    /// Nesting depth of batch pickups. _拾取静默中 is cleared only when this count returns to 0.
    /// </summary>
    int _拾取静默嵌套 = 0;
    bool _筛选重建中 = false;
    Coroutine _筛选重建协程;
    /// <summary>
    /// Holds a single pending append. A later silent pickup while filtering overwrites the earlier
    /// one.
    /// </summary>
    GameObject _静默拾取待追加物品;
    仓库格子 _静默拾取待追加格子;

    public bool 正在重建筛选显示 => _筛选重建中;

    public static float 获取背包打开追踪已持续秒数()
    {
        return -1f;
    }

    public static void 调试记录仓库格子刷新(bool 有物品) { }

    public static void 调试标记背包阶段开始(string 方法名) { }

    public static void 调试标记背包阶段结束(string 方法名) { }

    private void 记录背包性能日志(string message)
    {
        if (启用背包性能日志)
        {
            UnityEngine.Debug.Log(message);
        }
    }

    /// <summary>
    /// Silent buffers are cleared first, so slots queued in a previous open are never flushed into
    /// this one. The stopwatches feed only the optional performance log.
    /// </summary>
    void OnEnable()
    {
        背包界面打开中 = true;
        清空静默拾取状态();
        真实仓库格子缓存已初始化 = false;
        var 背包启用总表 = Stopwatch.StartNew();
        记录背包性能日志($"[背包性能] ===== OnEnable 开始 ===== 真实格子数={获取真实仓库格子数量()} 仓库={GamePlay.Instance?.当前选择仓库}");
        仓库格子.启用性能日志 = 启用背包性能日志;
        绑定限制等级输入框事件();
        // 本地化切换后重新适配类型页签文本
        LocalizationManager.OnLocalizeEvent -= 本地化后适配类型页签;
        LocalizationManager.OnLocalizeEvent += 本地化后适配类型页签;
        
        绑定筛选UI事件();
        在读档恢复时清空筛选输入();
        清空筛选输入框显示();
        
        同步限制等级显示();
        刷新筛选按钮显示();
        var 阶段计时 = Stopwatch.StartNew();
        if (出售颜色UI != null)
            出售颜色UI.SetActive(true);
        记录背包性能日志($"[背包性能]   1.保持背包设置显示: {阶段计时.ElapsedMilliseconds}ms");

        阶段计时.Restart();
        刷新自动图标();
        记录背包性能日志($"[背包性能]   2.刷新自动图标: {阶段计时.ElapsedMilliseconds}ms");

        阶段计时.Restart();
        刷新UI显示();
        // Stores the frame number on which the enable-time UI refresh finished.
        _OnEnable刷新完成帧 = Time.frameCount;
        记录背包性能日志($"[背包性能]   3.刷新UI显示: {阶段计时.ElapsedMilliseconds}ms");

        阶段计时.Restart();
        关闭已打开的锻造小包();
        记录背包性能日志($"[背包性能]   4.关闭锻造小包: {阶段计时.ElapsedMilliseconds}ms");

        阶段计时.Restart();
        更新所有图标状态();
        记录背包性能日志($"[背包性能]   5.更新所有图标状态: {阶段计时.ElapsedMilliseconds}ms");
        背包启用总表.Stop();
        记录背包性能日志($"[背包性能] ===== OnEnable 完成 ===== 总耗时={背包启用总表.ElapsedMilliseconds}ms 当前内存={Profiler.GetMonoUsedSizeLong() / 1024 / 1024}MB");
    }

    void OnDisable()
    {
        // Undoes the subscriptions made in OnEnable and drops any buffered pickup state, so a
        // closed panel holds no slot references.
        LocalizationManager.OnLocalizeEvent -= 本地化后适配类型页签;
        背包界面打开中 = false;
        清空静默拾取状态();
        if (限制等级输入框 != null)
        {
            限制等级输入框.onEndEdit.RemoveListener(On限制等级输入结束);
        }
        if (筛选输入框 != null)
        {
            筛选输入框.onValueChanged.RemoveListener(On筛选输入变化);
        }
    }

    /// <summary>
    /// Chooses show or close from the kit's current activeSelf state.
    /// </summary>
    public void click_锻造小包按钮()
    {
        声音.Instance.播放UI按钮();
        if (锻造小包UI.activeSelf)
        {
            关闭锻造小包();
        }
        else
        {
            显示锻造小包();
        }
    }

    //显示锻造小包
    public void 显示锻造小包()
    {
        // The closed position is cached before the panel moves, so it records where the panel sat
        // before the kit first opened.
        缓存锻造小包背包位置();
        if (锻造小包UI != null)
        {
            锻造小包UI.SetActive(true);
            var 工具包位置 = 锻造小包UI.GetComponent<RectTransform>();
            if (工具包位置 != null)
            {
                工具包位置.anchoredPosition = new Vector2(工具包位置.anchoredPosition.x, 锻造小包打开时工具包Y);
            }
            锻造小包UI.GetComponent<锻造工具包>()?.刷新工具包();
        }
        if (背包RectTransform != null)
        {
            // Keeps the current x and tweens only y, over 0.2 seconds.
            背包RectTransform.DOAnchorPos(new Vector2(背包RectTransform.anchoredPosition.x, 锻造小包打开时背包Y), 0.2f);
        }
    }

    //关闭锻造小包
    public void 关闭锻造小包()
    {
        缓存锻造小包背包位置();
        if (锻造小包UI != null)
        {
            锻造小包UI.SetActive(false);
        }
        if (背包RectTransform != null)
        {
            背包RectTransform.DOAnchorPos(锻造小包关闭时背包位置, 0.2f);
        }
    }

    void 关闭已打开的锻造小包()
    {
        if (锻造小包UI != null && 锻造小包UI.activeSelf)
        {
            关闭锻造小包();
        }
    }

    /// <summary>
    /// Fetches the RectTransform lazily. Only the first successful call records the position, so
    /// later calls made while the kit is open cannot overwrite it with the shifted one. For
    /// example, if the panel is at (0,-50) on the first call, closing later always returns it to
    /// (0,-50).
    /// </summary>
    void 缓存锻造小包背包位置()
    {
        if (背包RectTransform == null)
        {
            背包RectTransform = GetComponent<RectTransform>();
        }
        if (背包RectTransform == null)
        {
            return;
        }
        if (!已缓存锻造小包背包位置)
        {
            锻造小包关闭时背包位置 = 背包RectTransform.anchoredPosition;
            已缓存锻造小包背包位置 = true;
        }
    }

    public void 清理格子选中()
    {
        foreach (var item in 枚举真实仓库格子())
        {
            if (item != null && item.选中框 != null)
            {
                item.选中框.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Reads the item and its source warehouse index from the selected slot before using it. The
    /// menu is hidden in every case, including when there is no item or the use is refused.
    /// </summary>
    public void click_使用物品()
    {
        声音.Instance.播放UI按钮();
        var 使用物品 = 使用选中格子 != null ? 使用选中格子.获取当前操作物品() : null;
        使用物品来源仓库索引 = 使用选中格子 != null ? 使用选中格子.获取当前操作仓库索引() : -1;
        if (使用物品 != null)
        {
            var 物品组件 = 使用物品.GetComponent<Goodsbase>();
            if (物品组件 != null)
            {
                // 只执行具体类型重写了使用物品的消耗品，避免 Goodsbase 默认空实现误报。
                var 允许使用物品属性 = 物品组件.允许使用物品;
                // If 允许使用物品 is false, reflection decides instead. Use is allowed only when the
                // runtime type's 使用物品 is declared by a subclass rather than by Goodsbase itself.
                if (!允许使用物品属性)
                {
                    var 使用物品方法 = 物品组件.GetType().GetMethod(
                        "使用物品",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy
                    );
                    允许使用物品属性 =
                        使用物品方法 != null
                        && 使用物品方法.DeclaringType != typeof(Goodsbase);
                }
                if (允许使用物品属性)
                {
                    物品组件.使用物品();
                }
            }
        }
        使用物品菜单.SetActive(false);
    }

    public void click_取消使用物品()
    {
        声音.Instance.播放UI按钮();
        使用物品菜单.SetActive(false);
    }

    //自动拾取装备
    public void 自动拾取装备方法(掉落物 掉落物组件)
    {
        if (自动拾取装备)
        {
            尝试拾取并按统一条件出售(掉落物组件);
        }
    }

    /// <summary>
    /// 开始批量拾取静默，可嵌套。
    /// </summary>
    public void 开始批量拾取静默()
    {
        _拾取静默嵌套++;
        _拾取静默中 = true;
    }

    /// <summary>
    /// 结束批量拾取；最后一次结束时同步缓冲期间的格子显示并执行收尾。
    /// </summary>
    public void 结束批量拾取静默(bool 刷新界面 = true)
    {
        // The depth is clamped at 0, so extra end calls cannot drive it negative. For example, two
        // starts then one end leaves depth 1 and returns early; a second end reaches 0 and does
        // the work below.
        _拾取静默嵌套 = Mathf.Max(0, _拾取静默嵌套 - 1);
        if (_拾取静默嵌套 > 0)
        {
            return;
        }
        // The queued slots are flushed while the flag is still set. The wrap-up then refreshes the
        // interface only if this was requested and the panel is open.
        立即同步所有静默格子显示();
        _拾取静默中 = false;
        执行库存变更收尾("批量拾取结束", 刷新界面 && 背包界面打开中, false, false);
    }

    /// <summary>
    /// 静默拾取一件道具：入库 → 统一条件出售。
    /// </summary>
    public bool 拾取物品入库并按条件出售(GameObject 物品)
    {
        if (物品 == null)
        {
            return false;
        }
        bool 原静默状态 = _拾取静默中;
        _拾取静默中 = true;
        try
        {
            bool 已入库 = 尝试存放拾取掉落物(物品);
            if (已入库 && !尝试按统一条件出售(物品) && !原静默状态)
            {
                追加待定静默物品到筛选显示();
                立即同步所有静默格子显示();
            }
            return 已入库;
        }
        finally
        {
            清除待定静默追加();
            // Restores the flag only when this call set it, which keeps an enclosing batch silent.
            if (!原静默状态)
            {
                _拾取静默中 = false;
            }
        }
    }

    // 清空缓冲：同步缓存的格子、新增物品列表和待定静默追加信息，防止下一局被旧引用污染
    void 清空静默拾取状态()
    {
        _静默拾取待同步格子.Clear();
        _静默拾取新增物品.Clear();
        _静默拾取待追加物品 = null;
        _静默拾取待追加格子 = null;
        _静默拾取待追加仓库索引 = -1;
    }

    /// <summary>
    /// 记录静默拾取新增物品：背包打开时登记；筛选开启时记为待追加，
    /// 否则当前仓库的格子等待同步显示；背包没打开则跳过。
    /// </summary>
    void 记录静默拾取新增物品(仓库格子 格子, int 仓库索引, GameObject 物品)
    {
        if (!背包界面打开中 || 物品 == null || 格子 == null)
        {
            return;
        }
        _静默拾取新增物品.Add(物品);
        if (筛选功能开启)
        {
            _静默拾取待追加物品 = 物品;
            _静默拾取待追加格子 = 格子;
            _静默拾取待追加仓库索引 = 仓库索引;
            return;
        }
        if (GamePlay.Instance != null
            && 仓库索引 == GamePlay.Instance.当前选择仓库
            && !格子.正在显示筛选临时物品)
        {
            _静默拾取待同步格子.Add(格子);
        }
    }

    /// <summary>
    /// 筛选开着或该格子正在显示临时物品时返回 false。
    /// </summary>
    public bool 尝试同步静默格子显示(仓库格子 格子)
    {
        if (格子 == null || _静默拾取待同步格子.Count == 0) return false;
        if (筛选功能开启 || 格子.正在显示筛选临时物品) return false;
        // Removing the slot before refreshing means each queued slot is refreshed at most once.
        // The method returns true only when this call did the refresh.
        if (!_静默拾取待同步格子.Remove(格子)) return false;
        格子.刷新物品();
        return true;
    }

    // 批量拾取里只在最后面批量同步，避免刷十次筛选/UI
    void 立即同步所有静默格子显示()
    {
        if (!背包界面打开中 || 筛选功能开启 || _静默拾取待同步格子.Count == 0)
        {
            return;
        }
        // Snapshots and clears the queue before refreshing, so the loop walks a fixed copy even if
        // 刷新物品 changes the queue.
        仓库格子[] 副本 = new 仓库格子[_静默拾取待同步格子.Count];
        _静默拾取待同步格子.CopyTo(副本);
        _静默拾取待同步格子.Clear();
        for (int i = 0; i < 副本.Length; i++)
        {
            var 格子 = 副本[i];
            if (格子 != null && !格子.正在显示筛选临时物品)
            {
                格子.刷新物品();
            }
        }
    }

    /// <summary>
    /// Copies and then clears the pending fields before appending, so they are reset even when the
    /// append exits early.
    /// </summary>
    void 追加待定静默物品到筛选显示()
    {
        GameObject 物品 = _静默拾取待追加物品;
        仓库格子 格子 = _静默拾取待追加格子;
        int 仓库索引 = _静默拾取待追加仓库索引;
        清除待定静默追加();
        if (物品 == null || 格子 == null)
        {
            return;
        }
        追加静默物品到筛选显示末尾(格子, 仓库索引, 物品);
    }

    void 清除待定静默追加()
    {
        _静默拾取待追加物品 = null;
        _静默拾取待追加格子 = null;
        _静默拾取待追加仓库索引 = -1;
    }

    /// <summary>
    /// 筛选开着时拾到新装备：在筛选显示末尾追加一个临时显示，不动真实背包。
    /// </summary>
    void 追加静默物品到筛选显示末尾(仓库格子 真实格子, int 仓库索引, GameObject 物品)
    {
        if (物品 == null || 真实格子 == null || GamePlay.Instance == null || 背包容器 == null)
        {
            return;
        }
        bool 在筛选仓库 = false;
        foreach (int 索引 in 获取筛选仓库索引列表())
        {
            if (索引 == 仓库索引)
            {
                在筛选仓库 = true;
                break;
            }
        }
        if (!在筛选仓库 || !匹配筛选条件(物品))
        {
            return;
        }
        int 真实数量 = 获取真实仓库格子数量();
        if (真实数量 <= 0)
        {
            return;
        }
        清理无效筛选临时扩展格子引用();
        float 原滚动偏移 = 获取背包滚动偏移();
        int 筛选显示数量 = 获取筛选显示物品数量(真实数量);
        // When the list already fills every real slot, current-warehouse scope stops here.
        // All-warehouse scope grows the extensions instead: with 40 real slots and 40 shown, it
        // ensures 1 extension, writes to display index 40 and lays out max(40, 41) = 41 entries.
        if (筛选显示数量 >= 真实数量 && !筛选范围全部仓库)
        {
            return;
        }
        if (筛选显示数量 >= 真实数量)
        {
            确保筛选临时扩展格子数量(筛选显示数量 - 真实数量 + 1);
        }
        仓库格子 目标格子 = 获取筛选显示格子(筛选显示数量, 真实数量);
        if (目标格子 == null)
        {
            return;
        }
        目标格子.显示筛选临时物品(物品, 仓库索引, 获取真实仓库格子索引(真实格子));
        刷新背包滚动布局(筛选范围全部仓库 ? Mathf.Max(真实数量, 筛选显示数量 + 1) : 真实数量, 原滚动偏移);
    }

    // 数一数当前拼出来的列表里有几件东西
    int 获取筛选显示物品数量(int 真实数量)
    {
        int 数量 = 0;
        for (int i = 0; i < 真实数量; i++)
        {
            仓库格子 格子 = 获取真实仓库格子(i);
            if (格子 == null || !格子.正在显示筛选临时物品 || 格子.筛选临时物品 == null)
            {
                return 数量;
            }
            数量++;
        }
        for (int i = 0; i < 筛选临时扩展格子列表.Count; i++)
        {
            GameObject 格子对象 = 筛选临时扩展格子列表[i];
            if (格子对象 == null)
            {
                continue;
            }
            仓库格子 格子 = 格子对象.GetComponent<仓库格子>();
            if (格子 == null || !格子.正在显示筛选临时物品 || 格子.筛选临时物品 == null)
            {
                return 数量;
            }
            数量++;
        }
        return 数量;
    }

    // 找到正在显示该临时物品的格子并重新显示它
    void 刷新筛选显示中的物品(GameObject 物品)
    {
        if (物品 == null || 背包容器 == null)
        {
            return;
        }
        int 真实数量 = 获取真实仓库格子数量();
        for (int i = 0; i < 真实数量; i++)
        {
            仓库格子 格子 = 获取真实仓库格子(i);
            if (格子 != null && 格子.正在显示筛选临时物品 && 格子.筛选临时物品 == 物品)
            {
                格子.显示指定物品(物品);
                return;
            }
        }
        for (int i = 0; i < 筛选临时扩展格子列表.Count; i++)
        {
            GameObject 格子对象 = 筛选临时扩展格子列表[i];
            if (格子对象 == null)
            {
                continue;
            }
            仓库格子 格子 = 格子对象.GetComponent<仓库格子>();
            if (格子 != null && 格子.正在显示筛选临时物品 && 格子.筛选临时物品 == 物品)
            {
                格子.显示指定物品(物品);
                return;
            }
        }
    }

    /// <summary>
    /// Only the currently selected warehouse changes the display: each slot is either refreshed or
    /// shown empty. For any other index the loop only runs the existence checks. An exception is
    /// logged with its message and not rethrown.
    /// </summary>
    void 刷新仓库格子显示(int 仓库索引)
    {
        使用物品菜单.SetActive(false);
        try
        {
            foreach (var item in 枚举真实仓库格子())
            {
                if (item != null)
                {
                    if (item.检测对应物品存在(仓库索引))
                    {
                        if (仓库索引 == GamePlay.Instance.当前选择仓库)
                        {
                            item.刷新物品();
                        }
                    }
                    else
                    {
                        if (仓库索引 == GamePlay.Instance.当前选择仓库)
                        {
                            item.显示空();
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError($"[刷新仓库格子显示] 仓库索引{仓库索引}刷新时发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// Locked gear is skipped unless 上锁物品允许Shift出售 is set. The order is: credit the value, return
    /// socketed gems, clear references in all unlocked warehouses, clear selection and drag state,
    /// detach from the hierarchy, then destroy. Under silent pickup the wrap-up is left to the
    /// batch end.
    /// </summary>
    void 出售指定装备(GameObject 装备)
    {
        if (装备 == null)
        {
            return;
        }
        var 装备组件 = 装备.GetComponent<EquipBase>();
        if (装备组件 == null)
        {
            return;
        }
        if (装备组件.锁定装备 && !上锁物品允许Shift出售)
        {
            return;
        }
        GamePlay.Instance.增加金币(装备组件.价值);
        装备组件.出售前退回全部镶嵌宝石到锻造工具小包();
        清空物品在所有仓库的引用(
            装备,
            GamePlay.Instance.已解锁仓库,
            GamePlay.Instance.当前选择仓库
        );
        清理单件出售后的选中状态(装备);
        清理出售物品的拖拽状态(装备);
        出售前移出仓库层级(装备);
        安全销毁物品(装备);
        if (!_拾取静默中)
        {
            执行库存变更收尾(
                "出售指定装备",
                刷新界面: true
            );
        }
    }

    /// <summary>
    /// The three sort toggles each flip one flag independently and then redraw all icons.
    /// </summary>
    public void 点击品质优先()
    {
        排序按品质 = !排序按品质;
        更新所有图标状态();
    }

    public void 点击等级优先()
    {
        排序按等级 = !排序按等级;
        更新所有图标状态();
    }

    public void 点击种类优先()
    {
        排序按种类 = !排序按种类;
        更新所有图标状态();
    }

    public void Click_自动拾取图标()
    {
        自动拾取装备 = !自动拾取装备;
        刷新自动图标();
        更新所有图标状态();
        if (自动拾取装备)
        {
            // The tutorial notification is wrapped in try/catch so that any exception it throws
            // cannot undo or interrupt the toggle. It fires only when the setting turns on.
            try
            {
                新手引导管理器.Instance?.开启自动拾取完成();
            }
            catch { }
        }
    }

    public void Click_自动出售图标()
    {
        自动出售装备 = !自动出售装备;
        刷新自动图标();
        更新所有图标状态();
        if (自动出售装备)
        {
            try
            {
                新手引导管理器.Instance?.开启自动出售完成();
            }
            catch { }
        }
    }

    public void Click_收藏页允许拾取()
    {
        收藏页允许拾取 = !收藏页允许拾取;
        刷新自动图标();
        更新所有图标状态();
    }

    public void Click_上锁物品允许Shift出售()
    {
        上锁物品允许Shift出售 = !上锁物品允许Shift出售;
        刷新自动图标();
        更新所有图标状态();
    }

    /// <summary>
    /// Same action as Click_上锁物品允许Shift出售.
    /// </summary>
    public void Click_上锁后也允许单件出售()
    {
        Click_上锁物品允许Shift出售();
    }

    /// <summary>
    /// Delegates straight to the full icon update.
    /// </summary>
    public void 刷新自动图标()
    {
        更新所有图标状态();
    }

    /// <summary>
    /// 背包菜单多选开关图标
    /// </summary>
    public void 更新所有图标状态()
    {
        // 出售类型筛选
        if (出售_装备图标 != null)
        {
            出售_装备图标.sprite = 出售_装备 ? 选中材质 : 未选中材质;
        }
        if (出售_武器图标 != null)
        {
            出售_武器图标.sprite = 出售_武器 ? 选中材质 : 未选中材质;
        }
        if (出售_饰品图标 != null)
        {
            出售_饰品图标.sprite = 出售_饰品 ? 选中材质 : 未选中材质;
        }
        if (出售_消耗品图标 != null)
        {
            出售_消耗品图标.sprite = 出售_消耗品 ? 选中材质 : 未选中材质;
        }
        if (出售_转职材料图标 != null)
        {
            出售_转职材料图标.sprite = 出售_转职材料 ? 选中材质 : 未选中材质;
        }
        if (出售_皮肤图标 != null)
        {
            出售_皮肤图标.sprite = 出售_皮肤 ? 选中材质 : 未选中材质;
        }
        //优先度
        if (排序按种类图标 != null)
        {
            排序按种类图标.sprite = 排序按种类 ? 选中材质 : 未选中材质;
        }
        if (排序按品质图标 != null)
        {
            排序按品质图标.sprite = 排序按品质 ? 选中材质 : 未选中材质;
        }
        if (排序按等级图标 != null)
        {
            排序按等级图标.sprite = 排序按等级 ? 选中材质 : 未选中材质;
        }
        //出售条件
        if (出售条件_并且图标 != null)
        {
            // The AND and OR icons are driven by the one bool 出售条件使用或者, so exactly one of them
            // shows the selected sprite.
            出售条件_并且图标.sprite = 出售条件使用或者 ? 未选中材质 : 选中材质;
        }
        if (出售条件_或者图标 != null)
        {
            出售条件_或者图标.sprite = 出售条件使用或者 ? 选中材质 : 未选中材质;
        }
        // 自动拾取
        if (自动拾取装备_勾 != null)
            自动拾取装备_勾.SetActive(自动拾取装备);
        // 拾取后直接按统一条件出售
        if (拾取后直接出售_勾 != null)
            拾取后直接出售_勾.SetActive(自动出售装备);
        // 收藏页允许拾取
        if (收藏页允许拾取_勾 != null)
            收藏页允许拾取_勾.SetActive(收藏页允许拾取);
        // 上锁物品允许 Shift 一键出售
        if (上锁物品允许Shift出售_勾 != null)
            上锁物品允许Shift出售_勾.SetActive(上锁物品允许Shift出售);
        // 打钩代表整理时锁定物品保持原格子位置
        if (锁定时固定位置_勾 != null)
            锁定时固定位置_勾.SetActive(!整理时影响锁定物品位置);
    }

    /// <summary>
    /// Finds the filter root and its input box by child path the first time. The listener is
    /// removed before it is added, so repeated enables leave one subscription. Tab text is fitted
    /// at once and again one frame later, and the delayed pass needs an active object because it
    /// runs as a coroutine.
    /// </summary>
    void 绑定筛选UI事件()
    {
        绑定收藏页按钮事件();
        if (筛选根 == null && transform != null)
        {
            筛选根 = transform.Find("筛选");
        }
        if (筛选根 == null)
        {
            return;
        }

        if (筛选输入框 == null)
        {
            var 输入框 = 筛选根.Find("输入框");
            if (输入框 != null)
            {
                筛选输入框 = 输入框.GetComponent<TMP_InputField>();
            }
        }
        if (筛选输入框 != null)
        {
            筛选输入框.onValueChanged.RemoveListener(On筛选输入变化);
            筛选输入框.onValueChanged.AddListener(On筛选输入变化);
        }

        绑定筛选按钮(筛选根.Find("筛选当前"), Click_筛选当前);
        绑定筛选按钮(筛选根.Find("筛选全部"), Click_筛选全部);
        绑定筛选按钮(筛选根.Find("开启筛选"), Click_开启筛选);
        绑定筛选按钮(筛选根.Find("类型/全部"), Click_筛选类型_全部);
        绑定筛选按钮(筛选根.Find("类型/装备"), Click_筛选类型_装备);
        绑定筛选按钮(筛选根.Find("类型/武器"), Click_筛选类型_武器);
        绑定筛选按钮(筛选根.Find("类型/饰品"), Click_筛选类型_饰品);
        绑定筛选按钮(筛选根.Find("类型/皮肤"), Click_筛选类型_皮肤);
        绑定筛选按钮(筛选根.Find("类型/其他"), Click_筛选类型_其他);

        适配类型页签文本();
        if (isActiveAndEnabled)
        {
            StartCoroutine(延迟适配类型页签文本());
        }
    }

    // 本地化完成后延迟一帧重排类型页签文本
    void 本地化后适配类型页签()
    {
        if (isActiveAndEnabled)
        {
            StartCoroutine(延迟适配类型页签文本());
        }
    }

    /// <summary>
    /// Puts off the refit by one frame after the localize event or the binding.
    /// </summary>
    IEnumerator 延迟适配类型页签文本()
    {
        yield return null;
        适配类型页签文本();
    }

    // 类型页签：自动换行两行 + 超出自动缩字号，居中显示
    void 适配类型页签文本()
    {
        if (筛选根 == null)
        {
            return;
        }
        var 类型根 = 筛选根.Find("类型");
        if (类型根 == null)
        {
            return;
        }
        for (int i = 0; i < 类型根.childCount; i++)
        {
            var 文本 = 类型根.GetChild(i).GetComponentInChildren<TextMeshProUGUI>(true);
            if (文本 == null)
            {
                continue;
            }
            文本.enableWordWrapping = true;
            文本.overflowMode = TextOverflowModes.Ellipsis;
            文本.maxVisibleLines = 2;
            文本.enableAutoSizing = true;
            文本.fontSizeMin = 12;
            文本.fontSizeMax = 16;
            文本.alignment = TextAlignmentOptions.Center;
            文本.lineSpacing = -10;
            // 无空格的长文本插入零宽空格，使其能够换行
            文本.text = 插入页签可换行标记(文本.text);
            var 文本方位 = 文本.rectTransform;
            文本方位.anchorMin = Vector2.zero;
            文本方位.anchorMax = Vector2.one;
            文本方位.offsetMin = new Vector2(3, 1);
            文本方位.offsetMax = new Vector2(-3, -1);
        }
    }

    // 泰文组合符（元音/声调/调号）不能作为换行点，否则会被零宽空格劈开，其余长文本才在字符间强制换行
    static bool 是泰文组合符(char c)
    {
        return (c == 0x0E31)                        // 上方元音
            || (c >= 0x0E34 && c <= 0x0E3A)         // 上下方元音
            || (c >= 0x0E47 && c <= 0x0E4E);        // 声调/调号
    }

    /// <summary>
    /// No break is inserted after a leading vowel, because it is written before the consonant it
    /// belongs to.
    /// </summary>
    static bool 是泰文前引元音(char c)
    {
        return c >= 0x0E40 && c <= 0x0E44;          // 前置元音
    }

    /// <summary>
    /// Returns the text unchanged when it has 6 or fewer characters, or contains a space, a
    /// newline, a zero-width space, a CJK ideograph, kana or a Hangul syllable. Otherwise it puts a
    /// zero-width space after every character except the last, skipping positions before Thai
    /// combining marks and after leading vowels. The buffer is twice the length, enough for n
    /// characters plus n−1 breaks: "Accessory" (9 characters) becomes 17.
    /// </summary>
    static string 插入页签可换行标记(string s)
    {
        if (string.IsNullOrEmpty(s) || s.Length <= 6)
        {
            return s;
        }
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == ' ' || c == '\n' || c == 0x200B)
            {
                return s;
            }
            bool 非拉丁CJK = (c >= 0x4E00 && c <= 0x9FFF) || (c >= 0x3040 && c <= 0x30FF) || (c >= 0xAC00 && c <= 0xD7AF);
            if (非拉丁CJK)
            {
                return s;
            }
        }
        int 插入数 = 0;
        char[] 结果 = new char[s.Length * 2];
        for (int i = 0; i < s.Length; i++)
        {
            结果[插入数++] = s[i];
            if (i < s.Length - 1 && !是泰文组合符(s[i + 1]) && !是泰文前引元音(s[i]))
            {
                结果[插入数++] = '\u200B';
            }
        }
        return new string(结果, 0, 插入数);
    }
}

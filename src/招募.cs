/*
 * Runs a recruitment screen with three pages: a 佣兵市场 page offering three randomly rolled hire
 * candidates, a 幸运集市 page that spends 灵魂石 on forge materials and gems and diamonds on skins, and
 * an 活动 page with up to three DLC-gated skin pools. Draw handlers check resources and bag space,
 * roll results, store them through GamePlay.Instance.库存管理 and save, then reveal reward cards one
 * by one in 奖励容器 with DOTween pops. Draws of 50 switch the grid to compact 10×5 cards, using
 * layout defaults cached in Awake. OnEnable restores the 10x toggle and reopens the last page
 * stored in the save.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using System.Collections;
using DG.Tweening;

public class 招募 : MonoBehaviour
{
   

    /// <summary>
    /// The three candidate slots hold the character instances spawned into 容器 children 0, 1 and 2.
    /// 创建随机角色项 and 创建默认角色项 reassign them, and 刷新页面 reads them back to redraw the cards.
    /// </summary>
    public GameObject 新角色0;
    public GameObject 新角色1;
    public GameObject 新角色2;
    /// <summary>
    /// 容器 needs at least three children, all built with the fixed child indices used by 刷新单个选项 and
    /// 创建随机角色项: 1 portrait area, 2 name, 3 stats, 4 skill icons, 6 buy button, 7 class text, 8
    /// class icon, 9 new-class badge, 10 level.
    /// </summary>
    public Transform 容器;
    public TextMeshProUGUI 人员文本;
    public TextMeshProUGUI 刷新文本;
    public GameObject 角色容器;
    /// <summary>
    /// Number of paid rerolls. The reroll price is 200 + 200 × this value, so 0 gives 200 and 3
    /// gives 800. 紧急恢复招募系统 resets it to 0.
    /// </summary>
    public int 当前刷新次数;
    public TextMeshProUGUI 消耗文本;
    public Animator ani;
    /// <summary>
    /// Tooltip box for the roster cap: 进入人数 fills and shows it, and 离开人数 hides it.
    /// </summary>
    public GameObject 提示框;
    public TextMeshProUGUI 提示文本;
    /// <summary>
    /// One of these two sprites is placed on a candidate's buy button, depending on whether its
    /// price fits the current 金币.
    /// </summary>
    public Sprite 允许购买;
    public Sprite 不允许购买;
    /// <summary>
    /// 提示猎头没材料 also serves as the general recruit tip box. 显示招募提示 writes into its TextMeshProUGUI,
    /// on the object itself or a child, whenever the activity tip box is not preferred or is
    /// missing.
    /// </summary>
    public GameObject 提示猎头没材料;
    public GameObject 提示没钻石1;
    public GameObject 提示没钻石2;
    /// <summary>
    /// Serializable settings for one activity skin pool. Each draw first rolls against 旧皮肤池概率 to
    /// choose between the regular skin tiers and this pool's exclusive skins, which are the union
    /// of three lists gated in different ways. The pool's panel and buttons show only when 需要DLC is
    /// false or the DLC check for DLCAppID passes, keyed by DLC关联标识, or by 池名称 when that is blank.
    /// </summary>
    [System.Serializable]
    private class 活动皮肤池配置
    {
        /// <summary>
        /// Any UI reference left null in the Inspector is looked up by name under 活动面板UI in
        /// 自动绑定活动UI引用.
        /// </summary>
        public GameObject 根面板;
        public Button 十连按钮;
        public Button 五十连按钮;
        public TextMeshProUGUI 概率说明文本;
        public bool 需要DLC;
        public uint DLCAppID;
        public string DLC关联标识;
        public string 池名称 = "活动卡池";
        /// <summary>
        /// Chance, clamped to 0–1, that one draw comes from the regular skin tiers; the rest goes
        /// to exclusive skins. With 0.955, a draw is exclusive about 4.5% of the time, provided at
        /// least one owned exclusive skin exists.
        /// </summary>
        [Range(0f, 1f)] public float 旧皮肤池概率 = 0.955f;
        /// <summary>
        /// Diamond prices for this pool's 10- and 50-draw buttons. They are passed unchanged to
        /// 检查皮肤抽取前置条件 and GamePlay.Instance.减少钻石.
        /// </summary>
        public int 十连消耗 = 880000;
        public int 五十连消耗 = 3980000;
        // 专属皮肤池按判定对象分两组：
        // 1) 专属皮肤池：皮肤prefab自带DLC标记，按皮肤DLC_AppID过滤
        // 2) 支持者包皮肤池：背包里的支持者包皮肤没有DLC标记，整组按“支持者包DLC”判定归属
        public List<GameObject> 专属皮肤池 = new List<GameObject>();
        [Tooltip("支持者包专属皮肤（皮肤prefab无DLC标记，整组按支持者包DLC判定归属）")]
        public List<GameObject> 支持者包皮肤池 = new List<GameObject>();
        /// <summary>
        /// Gates only the support-pack group. 过滤支持者包专属皮肤池 accepts or rejects the whole list at once
        /// against this AppID.
        /// </summary>
        public uint 支持者包DLCAppID = 4463340;
        [Tooltip("东方神话包专属皮肤（皮肤prefab自带DLC标记，按皮肤DLC过滤）")]
        public List<GameObject> 东方神话皮肤池 = new List<GameObject>();
        public uint 东方神话DLCAppID = 4539660;
    }
    /// <summary>
    /// Which recruit page was last open. The save stores it as the two flags 招募_上次在幸运集市 and
    /// 招募_上次在活动面板; 佣兵市场 means both flags are false.
    /// </summary>
    private enum 招募页面类型
    {
        佣兵市场,
        幸运集市,
        活动
    }
    /// <summary>
    /// Three independent activity pools with falling regular-pool odds. Before any Inspector
    /// override, pool 1 gives exclusive skins on 4.5% of draws, pool 2 on 7.5% and pool 3 on 10%.
    /// </summary>
    [SerializeField] private 活动皮肤池配置 活动皮肤池1 = new 活动皮肤池配置
    {
        池名称 = "活动卡池1",
        旧皮肤池概率 = 0.955f
    };
    [SerializeField] private 活动皮肤池配置 活动皮肤池2 = new 活动皮肤池配置
    {
        池名称 = "活动卡池2",
        旧皮肤池概率 = 0.925f
    };
    [SerializeField] private 活动皮肤池配置 活动皮肤池3 = new 活动皮肤池配置
    {
        池名称 = "活动卡池3",
        旧皮肤池概率 = 0.90f
    };

    /// <summary>
    /// Regular skin tiers chosen by 获取旧皮肤池候选列表: 皮肤池3 50%, 皮肤池4 20%, 皮肤池5 15%, 皮肤池6 10%, 皮肤池7 5%.
    /// Each tier is filtered by DLC ownership before use.
    /// </summary>
    public List<GameObject> 皮肤池3;
    public List<GameObject> 皮肤池4;
    public List<GameObject> 皮肤池5;
    public List<GameObject> 皮肤池6;
    public List<GameObject> 皮肤池7;
    public List<GameObject> 锻造材料池; // 锻造材料的生成池
    public List<GameObject> 宝石池; // 宝石的生成池
    /// <summary>
    /// Card prefab instantiated under 奖励容器 for every revealed reward. It needs 抽取奖励项 so the icon,
    /// colour and texts can be filled in.
    /// </summary>
    public GameObject 奖励项;
    public GameObject 奖励UI;
    public Transform 奖励容器;
    /// <summary>
    /// The three page roots. Every 打开…ui method activates one page and deactivates the other two.
    /// </summary>
    public GameObject 佣兵市场UI;
    public GameObject 幸运集市UI;
    /// <summary>
    /// Activity references. Any left empty are found by name in 自动绑定活动UI引用 during Awake.
    /// </summary>
    [Header("活动招募")]
    [SerializeField] private GameObject 活动面板UI;
    [SerializeField] private Button 活动按钮;
    [SerializeField] private GameObject 活动提示框;
    [SerializeField] private TextMeshProUGUI 活动提示文本;
    /// <summary>
    /// Checkmark shown while 10x purchase mode is on; 刷新购买10倍UI keeps it in sync.
    /// </summary>
    public GameObject 幸运集市_购买10倍_勾;
    [SerializeField] private GridLayoutGroup 奖励容器布局;
    /// <summary>
    /// When true, forge draws cost ten times more and every drawn stack has its 数量 multiplied by
    /// 10. OnEnable loads it from the save and click_购买10倍 writes it back.
    /// </summary>
    private bool _购买10倍已开启 = false;
    /// <summary>
    /// Handle of the single running tip-hide timer. It is cleared when the timer ends, so 显示招募提示
    /// knows whether there is one to stop.
    /// </summary>
    private Coroutine _活动提示协程;
    /// <summary>
    /// Target scale for the pop animation. Every assignment in this class sets it to 1, so cards
    /// end at their natural size.
    /// </summary>
    private float 当前奖励项缩放 = 1f;
    /// <summary>
    /// Card size used outside compact mode. Awake replaces it with the 奖励项 prefab's sizeDelta when
    /// the prefab has a RectTransform.
    /// </summary>
    private Vector2 奖励项基准尺寸 = new Vector2(250f, 300f);
    /// <summary>
    /// Grid settings captured once from 奖励容器布局, so 应用奖励布局 can restore them after a 50-draw has
    /// switched the grid to 10 fixed columns.
    /// </summary>
    private Vector2 默认奖励格子大小;
    private Vector2 默认奖励间距;
    private RectOffset 默认奖励内边距;
    private GridLayoutGroup.Constraint 默认奖励约束;
    private int 默认奖励约束数量;
    private bool 已缓存奖励布局;
    /// <summary>
    /// Cell size chosen by the last 应用奖励布局 call. In compact mode cards take this size directly
    /// instead of 奖励项基准尺寸.
    /// </summary>
    private Vector2 当前奖励格子尺寸;
    /// <summary>
    /// True after a layout for 50 or more draws. It controls whether cards hide their texts and
    /// expose a hover tooltip instead.
    /// </summary>
    private bool 当前紧凑展示;

    /// <summary>
    /// Soul-stone prices for normal forge draws. In 10x mode the handlers use 10000, 88000 and
    /// 398000 instead.
    /// </summary>
    private const int 锻造单抽消耗 = 1000;
    private const int 锻造十连消耗 = 8800;
    private const int 锻造五十连消耗 = 39800;
    /// <summary>
    /// Diamond prices for the regular 10- and 50-skin draws. The single skin draw uses a literal
    /// 10000.
    /// </summary>
    private const int 皮肤十连消耗 = 88000;
    private const int 皮肤五十连消耗 = 398000;
    /// <summary>
    /// Stack size written onto every skin copy handed out by 发放皮肤组到背包.
    /// </summary>
    private const int DLC皮肤发放数量 = 10;

    /// <summary>
    /// Order matters. Auto-binding must find the activity buttons before 绑定抽取按钮 attaches listeners
    /// to them. Layout defaults are cached here before any draw can overwrite the grid. The
    /// probability texts are filled last because they depend on the auto-bound text references.
    /// </summary>
    private void Awake()
    {
        // Falls back to a GridLayoutGroup on 奖励容器 itself when none was assigned. With neither,
        // every layout change is skipped.
        if (奖励容器布局 == null && 奖励容器 != null)
        {
            奖励容器布局 = 奖励容器.GetComponent<GridLayoutGroup>();
        }
        自动绑定活动UI引用();
        初始化奖励项基准尺寸();
        缓存奖励布局参数();
        绑定抽取按钮();
        刷新活动概率说明文本();
    }

    /// <summary>
    /// Uses the prefab's authored size as the normal card size. The 250×300 default stays when the
    /// prefab is missing or has no RectTransform.
    /// </summary>
    private void 初始化奖励项基准尺寸()
    {
        if (奖励项 == null)
        {
            return;
        }
        RectTransform rt = 奖励项.GetComponent<RectTransform>();
        if (rt != null)
        {
            奖励项基准尺寸 = rt.sizeDelta;
        }
    }

    private void 缓存奖励布局参数()
    {
        // Runs once. The flag stops a later call from recording compact 50-draw values as the
        // defaults.
        if (已缓存奖励布局 || 奖励容器布局 == null)
        {
            return;
        }
        默认奖励格子大小 = 奖励容器布局.cellSize;
        默认奖励间距 = 奖励容器布局.spacing;
        // Stores a separate RectOffset rather than the grid's own padding object, so the cached
        // values stay independent of later padding changes.
        默认奖励内边距 = new RectOffset(
            奖励容器布局.padding.left,
            奖励容器布局.padding.right,
            奖励容器布局.padding.top,
            奖励容器布局.padding.bottom);
        默认奖励约束 = 奖励容器布局.constraint;
        默认奖励约束数量 = 奖励容器布局.constraintCount;
        已缓存奖励布局 = true;
    }

    /// <summary>
    /// Switches the reward grid between the cached default layout and a compact square grid. A
    /// count of 50 or more takes the compact branch; 1 and 10 restore the defaults.
    /// </summary>
    private void 应用奖励布局(int 抽取数量)
    {
        if (奖励容器布局 == null)
        {
            return;
        }
        // Makes sure defaults exist even if the grid was not available when Awake ran.
        缓存奖励布局参数();
        if (抽取数量 >= 50)
        {
            // 10列 x 5行：尽量放大单格，铺满奖励容器
            当前紧凑展示 = true;
            const int columns = 10;
            const int rows = 5;
            const float spacingX = 1f;
            const float spacingY = 1f;
            const int paddingGap = 1;
            RectTransform container = (RectTransform)奖励容器;
            Rect containerRect = container.rect;
            // Worked example: a 1010×505 container gives availableW = 1010 − 2 − 9 = 999 and
            // availableH = 505 − 2 − 4 = 499. The cell is then floor(min(99.9, 99.8)) = 99, a
            // 99×99 square.
            float availableW = containerRect.width - paddingGap * 2f - spacingX * (columns - 1);
            float availableH = containerRect.height - paddingGap * 2f - spacingY * (rows - 1);
            float cellSize = Mathf.Floor(Mathf.Min(availableW / columns, availableH / rows));

            // A fixed column count of 10 makes 50 cards wrap into exactly 5 rows.
            奖励容器布局.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            奖励容器布局.constraintCount = columns;
            奖励容器布局.spacing = new Vector2(spacingX, spacingY);
            奖励容器布局.padding = new RectOffset(paddingGap, paddingGap, paddingGap, paddingGap);
            当前奖励格子尺寸 = new Vector2(cellSize, cellSize);
            奖励容器布局.cellSize = 当前奖励格子尺寸;
            当前奖励项缩放 = 1f;
        }
        else
        {
            当前紧凑展示 = false;
            奖励容器布局.cellSize = 默认奖励格子大小;
            奖励容器布局.spacing = 默认奖励间距;
            // The default padding is copied again so the grid never holds the cached object
            // itself.
            if (默认奖励内边距 != null)
            {
                奖励容器布局.padding = new RectOffset(
                    默认奖励内边距.left,
                    默认奖励内边距.right,
                    默认奖励内边距.top,
                    默认奖励内边距.bottom);
            }
            奖励容器布局.constraint = 默认奖励约束;
            奖励容器布局.constraintCount = 默认奖励约束数量;
            当前奖励项缩放 = 1f;
            当前奖励格子尺寸 = 默认奖励格子大小;
        }
    }

    /// <summary>
    /// Resets any earlier scale to one and sizes a fresh card: compact mode uses the computed
    /// square cell, otherwise the prefab's base size.
    /// </summary>
    private void 应用奖励项缩放(GameObject 奖励项对象)
    {
        if (奖励项对象 == null)
        {
            return;
        }
        RectTransform rt = 奖励项对象.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.localScale = Vector3.one;
            rt.sizeDelta = 当前紧凑展示 ? 当前奖励格子尺寸 : 奖励项基准尺寸;
        }
    }

    /// <summary>
    /// Switches one card between two presentations. Compact mode hides the name and description and
    /// centres the background and the '背景' / '颜色' children at 70% of the card's smaller side. It
    /// insets the icon, turns child raycasts off and leaves the card root as the hit target for the
    /// 抽取奖励项提示 tooltip. Normal mode shows the texts again, re-enables child raycasts, makes the
    /// root non-blocking, and closes and disables the tooltip.
    /// </summary>
    private void 配置奖励项显示(抽取奖励项 奖励项组件)
    {
        if (奖励项组件 == null)
        {
            return;
        }

        if (当前紧凑展示)
        {
            if (奖励项组件.奖励名 != null)
            {
                奖励项组件.奖励名.gameObject.SetActive(false);
            }
            if (奖励项组件.奖励内容 != null)
            {
                奖励项组件.奖励内容.gameObject.SetActive(false);
            }
            if (奖励项组件.背景颜色 != null)
            {
                RectTransform bgRect = 奖励项组件.背景颜色.rectTransform;
                Vector2 bgSize = 计算紧凑背景尺寸(奖励项组件);
                设置RectTransform居中尺寸(bgRect, bgSize);
                奖励项组件.背景颜色.preserveAspect = false;
                奖励项组件.背景颜色.raycastTarget = false;
            }
            if (奖励项组件.奖励图标 != null)
            {
                RectTransform iconRect = 奖励项组件.奖励图标.rectTransform;
                // Anchors at 6% and 94% with a zero sizeDelta stretch the icon to 88% of the card
                // in both directions. preserveAspect keeps non-square sprites undistorted.
                iconRect.anchorMin = new Vector2(0.06f, 0.06f);
                iconRect.anchorMax = new Vector2(0.94f, 0.94f);
                iconRect.sizeDelta = Vector2.zero;
                iconRect.anchoredPosition = Vector2.zero;
                奖励项组件.奖励图标.preserveAspect = true;
                奖励项组件.奖励图标.raycastTarget = false;
            }
            // Transform.Find with a plain name searches direct children only, by exact name, so
            // these optional layers must sit directly under the card and be named exactly '背景' and
            // '颜色'.
            Transform bgChild = 奖励项组件.transform.Find("背景");
            if (bgChild != null)
            {
                RectTransform bgChildRect = bgChild as RectTransform;
                if (bgChildRect != null)
                {
                    Vector2 bgSize = 计算紧凑背景尺寸(奖励项组件);
                    设置RectTransform居中尺寸(bgChildRect, bgSize);
                    Image bgImage = bgChildRect.GetComponent<Image>();
                    if (bgImage != null)
                    {
                        bgImage.enabled = true;
                        bgImage.raycastTarget = false;
                    }
                }
            }
            Transform colorChild = 奖励项组件.transform.Find("颜色");
            if (colorChild != null)
            {
                RectTransform colorChildRect = colorChild as RectTransform;
                if (colorChildRect != null)
                {
                    Vector2 bgSize = 计算紧凑背景尺寸(奖励项组件);
                    设置RectTransform居中尺寸(colorChildRect, bgSize);
                    Image colorImage = colorChildRect.GetComponent<Image>();
                    if (colorImage != null)
                    {
                        colorImage.enabled = true;
                        colorImage.raycastTarget = false;
                    }
                }
            }
            // 容器本体保留光线，避免盖住区域外空白影响滑动。
            设置奖励项光线阻挡(奖励项组件.gameObject, true);
            抽取奖励项提示 tooltip = 奖励项组件.gameObject.GetComponent<抽取奖励项提示>();
            if (tooltip != null)
            {
                tooltip.enabled = true;
            }
            return;
        }

        if (奖励项组件.奖励名 != null)
        {
            奖励项组件.奖励名.gameObject.SetActive(true);
        }
        if (奖励项组件.奖励内容 != null)
        {
            奖励项组件.奖励内容.gameObject.SetActive(true);
        }
        if (奖励项组件.奖励图标 != null)
        {
            奖励项组件.奖励图标.preserveAspect = false;
            奖励项组件.奖励图标.raycastTarget = true;
        }
        if (奖励项组件.背景颜色 != null)
        {
            奖励项组件.背景颜色.raycastTarget = true;
        }
        Transform bgChildDefault = 奖励项组件.transform.Find("背景");
        if (bgChildDefault != null)
        {
            Image bgImageDefault = bgChildDefault.GetComponent<Image>();
            if (bgImageDefault != null)
            {
                bgImageDefault.raycastTarget = true;
            }
        }
        Transform colorChildDefault = 奖励项组件.transform.Find("颜色");
        if (colorChildDefault != null)
        {
            Image colorImageDefault = colorChildDefault.GetComponent<Image>();
            if (colorImageDefault != null)
            {
                colorImageDefault.raycastTarget = true;
            }
        }
        设置奖励项光线阻挡(奖励项组件.gameObject, false);
        // Closing the tooltip before disabling it stops an open popup from lingering when a card
        // leaves compact mode.
        抽取奖励项提示 关闭紧凑Tooltip = 奖励项组件.gameObject.GetComponent<抽取奖励项提示>();
        if (关闭紧凑Tooltip != null)
        {
            关闭紧凑Tooltip.关闭提示();
            关闭紧凑Tooltip.enabled = false;
        }
    }

    /// <summary>
    /// Adds the tooltip component on first use and gives it the same title, description and quality
    /// shown on the card. It is enabled only in compact mode, where the card's texts are hidden and
    /// the tooltip is the only place those details appear.
    /// </summary>
    private void 初始化奖励项提示(抽取奖励项 奖励项组件, GameObject 物品对象, Sprite 图标, string 标题, string 描述, int 品质)
    {
        if (奖励项组件 == null)
        {
            return;
        }
        抽取奖励项提示 道具提示 = 奖励项组件.gameObject.GetComponent<抽取奖励项提示>();
        if (道具提示 == null)
        {
            道具提示 = 奖励项组件.gameObject.AddComponent<抽取奖励项提示>();
        }
        道具提示.初始化(物品对象, 图标, 标题, 描述, 品质);
        道具提示.enabled = 当前紧凑展示;
    }

    /// <summary>
    /// Stretches a RectTransform to fill its parent, with zero offsets and a centred pivot.
    /// </summary>
    private void 设置RectTransform满铺(RectTransform rt)
    {
        if (rt == null)
        {
            return;
        }
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Pins a RectTransform to its parent's centre at an explicit size. Each side is clamped to at
    /// least 1, so a zero measurement never gives a degenerate rect. Scale left over from an
    /// animation is reset.
    /// </summary>
    private void 设置RectTransform居中尺寸(RectTransform rt, Vector2 size)
    {
        if (rt == null)
        {
            return;
        }
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        size.x = Mathf.Max(1f, size.x);
        size.y = Mathf.Max(1f, size.y);
        rt.sizeDelta = size;
        rt.localScale = Vector3.one;
    }

    /// <summary>
    /// Controls whether the card root catches pointer events. The root Image stays enabled either
    /// way. Its raycastTarget and a CanvasGroup, added on first use, both follow the flag.
    /// </summary>
    private void 设置奖励项光线阻挡(GameObject 奖励项对象, bool 阻挡)
    {
        if (奖励项对象 == null)
        {
            return;
        }
        Image backImage = 奖励项对象.GetComponent<Image>();
        if (backImage != null)
        {
            backImage.enabled = true;
            backImage.raycastTarget = 阻挡;
        }
        CanvasGroup canvasGroup = 奖励项对象.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = 奖励项对象.AddComponent<CanvasGroup>();
        }
        canvasGroup.blocksRaycasts = 阻挡;
        canvasGroup.interactable = 阻挡;
    }

    /// <summary>
    /// Takes the square size for compact backgrounds from the first usable measurement: the card's
    /// own rect, then the grid cell, then the last computed cell, then a tenth by a fifth of the
    /// container, and only when the container is missing, the base card size. The chosen side is
    /// scaled by 0.7 and floored at 1; a 99×99 card gives 69.3×69.3. If the container exists but no
    /// measurement exceeds 1, the diameter stays 0 and the result is 1×1.
    /// </summary>
    private Vector2 计算紧凑背景尺寸(抽取奖励项 奖励项组件)
    {
        float diameter = 0f;
        RectTransform rootRect = 奖励项组件 != null ? 奖励项组件.GetComponent<RectTransform>() : null;
        // Sizes of 1 or less count as unmeasured and fall through to the next source.
        if (rootRect != null && rootRect.rect.width > 1f && rootRect.rect.height > 1f)
        {
            diameter = Mathf.Min(rootRect.rect.width, rootRect.rect.height);
        }
        else if (奖励容器布局 != null && 奖励容器布局.cellSize.sqrMagnitude > 1f)
        {
            diameter = Mathf.Min(奖励容器布局.cellSize.x, 奖励容器布局.cellSize.y);
        }
        else if (当前奖励格子尺寸.sqrMagnitude > 1f)
        {
            diameter = Mathf.Min(当前奖励格子尺寸.x, 当前奖励格子尺寸.y);
        }
        else if (奖励容器 != null)
        {
            RectTransform containerRect = 奖励容器 as RectTransform;
            if (containerRect != null && containerRect.rect.width > 1f && containerRect.rect.height > 1f)
            {
                // 10列x5行下的理论最大格子边长
                diameter = Mathf.Min(containerRect.rect.width / 10f, containerRect.rect.height / 5f);
            }
        }
        else
        {
            diameter = Mathf.Min(奖励项基准尺寸.x, 奖励项基准尺寸.y);
        }
        diameter = Mathf.Max(1f, diameter * 0.7f);
        return new Vector2(diameter, diameter);
    }
    

    /// <summary>
    /// Wires the lucky-market buttons by hierarchy path and the activity buttons from their
    /// configs. A path that does not resolve is skipped silently, so renaming a node in the prefab
    /// leaves that button without a handler.
    /// </summary>
    private void 绑定抽取按钮()
    {

        绑定按钮("幸运市集/黑石矿场/灵魂矿场", click_抽取锻造材料);
        绑定按钮("幸运市集/黑石矿场/十连抽", click_十连抽取锻造);
        绑定五十连按钮("幸运市集/英雄残影/五十连抽", click_五十连抽皮肤);
        绑定五十连按钮("幸运市集/黑石矿场/五十连抽", click_五十连抽取锻造);
        绑定按钮("幸运市集/英雄残影/抽取皮肤", click_抽取皮肤);
        绑定按钮("幸运市集/英雄残影/十连抽", click_十连抽皮肤);
        // 活动按钮 opens the activity page. 刷新活动入口与卡池显示 also shows or hides it.
        if (活动按钮 != null)
        {
            活动按钮.onClick = new Button.ButtonClickedEvent();
            活动按钮.onClick.AddListener(click_活动);
        }
        绑定活动卡池按钮(活动皮肤池1, click_活动池1十连, click_活动池1五十连);
        绑定活动卡池按钮(活动皮肤池2, click_活动池2十连, click_活动池2五十连);
        绑定活动卡池按钮(活动皮肤池3, click_活动池3十连, click_活动池3五十连);
    }
    
    /// <summary>
    /// Replaces the button's onClick with a fresh event before adding the callback. This drops any
    /// listeners assigned in the Inspector, and binding the same button again does not stack
    /// handlers.
    /// </summary>
    private void 绑定按钮(string 相对路径, UnityEngine.Events.UnityAction 回调)
    {
        Transform 按钮节点 = base.transform.Find(相对路径);
        if (按钮节点 == null)
        {
            return;
        }
        Button 按钮 = 按钮节点.GetComponent<Button>();
        if (按钮 == null)
        {
            return;
        }
        按钮.onClick = new Button.ButtonClickedEvent();
        按钮.onClick.AddListener(回调);
    }

    private void 绑定五十连按钮(string 相对路径, UnityEngine.Events.UnityAction 回调)
    {
        Transform 按钮节点 = base.transform.Find(相对路径);
        if (按钮节点 == null)
        {
            return;
        }
        Button 按钮 = 按钮节点.GetComponent<Button>();
        if (按钮 == null)
        {
            return;
        }
        按钮.onClick = new Button.ButtonClickedEvent();
        按钮.onClick.AddListener(回调);
    }

    /// <summary>
    /// Binds a pool's 10- and 50-draw buttons, replacing each one's onClick. A missing button is
    /// skipped.
    /// </summary>
    private void 绑定活动卡池按钮(活动皮肤池配置 配置, UnityEngine.Events.UnityAction 十连回调, UnityEngine.Events.UnityAction 五十连回调)
    {
        if (配置 == null)
        {
            return;
        }
        if (配置.十连按钮 != null)
        {
            配置.十连按钮.onClick = new Button.ButtonClickedEvent();
            配置.十连按钮.onClick.AddListener(十连回调);
        }
        if (配置.五十连按钮 != null)
        {
            配置.五十连按钮.onClick = new Button.ButtonClickedEvent();
            配置.五十连按钮.onClick.AddListener(五十连回调);
        }
    }

    /// <summary>
    /// Fills activity references left empty in the Inspector by searching object names. The panel
    /// is resolved first because the per-pool and tip-box lookups search inside it; if no panel is
    /// found, those lookups do nothing. Keyword fallbacks widen the match: a node whose name
    /// contains '活动' is accepted when none contains '活动面板'.
    /// </summary>
    private void 自动绑定活动UI引用()
    {
        if (活动面板UI == null)
        {
            活动面板UI = 查找名称包含的对象(transform, "活动面板");
            if (活动面板UI == null)
            {
                活动面板UI = 查找名称包含的对象(transform, "活动");
            }
        }
        if (活动按钮 == null)
        {
            活动按钮 = 查找名称包含的按钮(transform, "活动按钮");
            if (活动按钮 == null)
            {
                活动按钮 = 查找名称包含的按钮(transform, "活动");
            }
        }
        // Each pool gets several alternative keywords. The first one that matches a node under the
        // panel decides its root, and the same keyword list is reused to recognise that pool's
        // buttons and text.
        自动绑定活动卡池引用(活动皮肤池1, "活动池1", "卡池1", "活动一", "池1");
        自动绑定活动卡池引用(活动皮肤池2, "活动池2", "卡池2", "活动二", "池2");
        自动绑定活动卡池引用(活动皮肤池3, "活动池3", "卡池3", "活动三", "池3");
        if (活动提示框 == null && 活动面板UI != null)
        {
            活动提示框 = 查找名称包含的对象(活动面板UI.transform, "提示框");
            if (活动提示框 == null)
            {
                活动提示框 = 查找名称包含的对象(活动面板UI.transform, "提示");
            }
        }
        if (活动提示文本 == null && 活动提示框 != null)
        {
            // Takes the first TextMeshProUGUI under the tip box, inactive ones included, since the
            // box is normally hidden.
            活动提示文本 = 活动提示框.GetComponentInChildren<TextMeshProUGUI>(true);
        }
    }

    /// <summary>
    /// Resolves one pool's root panel, then looks for its buttons and probability text under that
    /// root, or under the whole activity panel when no root matched. A 50-draw button may be named
    /// with '五十连' or '50', and the text with '说明' or '概率'. Fields that are already set are never
    /// overwritten.
    /// </summary>
    private void 自动绑定活动卡池引用(活动皮肤池配置 配置, params string[] 关键词)
    {
        if (配置 == null || 活动面板UI == null || 关键词 == null || 关键词.Length == 0)
        {
            return;
        }
        if (配置.根面板 == null)
        {
            // Keywords are tried in order, and the loop stops at the first hit.
            for (int i = 0; i < 关键词.Length; i++)
            {
                if (配置.根面板 != null)
                {
                    break;
                }
                配置.根面板 = 查找名称包含的对象(活动面板UI.transform, 关键词[i]);
            }
        }
        Transform 搜索根 = 配置.根面板 != null ? 配置.根面板.transform : 活动面板UI.transform;
        if (配置.十连按钮 == null)
        {
            配置.十连按钮 = 查找名称同时包含的按钮(搜索根, 关键词, "十连");
        }
        if (配置.五十连按钮 == null)
        {
            配置.五十连按钮 = 查找名称同时包含的按钮(搜索根, 关键词, "五十连");
            if (配置.五十连按钮 == null)
            {
                配置.五十连按钮 = 查找名称同时包含的按钮(搜索根, 关键词, "50");
            }
        }
        if (配置.概率说明文本 == null)
        {
            配置.概率说明文本 = 查找名称同时包含的文本(搜索根, 关键词, "说明");
            if (配置.概率说明文本 == null)
            {
                配置.概率说明文本 = 查找名称同时包含的文本(搜索根, 关键词, "概率");
            }
        }
    }

    /// <summary>
    /// Returns the first node, in GetComponentsInChildren order, whose name contains the keyword
    /// case-insensitively. Inactive nodes and the root itself are included. A null root or a blank
    /// keyword gives null.
    /// </summary>
    private static GameObject 查找名称包含的对象(Transform 根节点, string 关键词)
    {
        if (根节点 == null || string.IsNullOrWhiteSpace(关键词))
        {
            return null;
        }
        Transform[] 节点列表 = 根节点.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < 节点列表.Length; i++)
        {
            Transform 节点 = 节点列表[i];
            if (节点 == null)
            {
                continue;
            }
            if (节点.name.IndexOf(关键词, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 节点.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Applies the same case-insensitive substring rule to Button components only.
    /// </summary>
    private static Button 查找名称包含的按钮(Transform 根节点, string 关键词)
    {
        if (根节点 == null || string.IsNullOrWhiteSpace(关键词))
        {
            return null;
        }
        Button[] 按钮列表 = 根节点.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < 按钮列表.Length; i++)
        {
            Button 按钮 = 按钮列表[i];
            if (按钮 == null)
            {
                continue;
            }
            if (按钮.name.IndexOf(关键词, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 按钮;
            }
        }
        return null;
    }

    /// <summary>
    /// A button matches when its name contains the secondary keyword and at least one non-blank
    /// primary keyword, both checked case-insensitively. For example, with primaries {'活动池2',
    /// '卡池2'} and secondary '十连', a button named '卡池2_十连' is returned.
    /// </summary>
    private static Button 查找名称同时包含的按钮(Transform 根节点, string[] 主关键词, string 次关键词)
    {
        if (根节点 == null || 主关键词 == null || 主关键词.Length == 0 || string.IsNullOrWhiteSpace(次关键词))
        {
            return null;
        }
        Button[] 按钮列表 = 根节点.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < 按钮列表.Length; i++)
        {
            Button 按钮 = 按钮列表[i];
            if (按钮 == null)
            {
                continue;
            }
            string 名称 = 按钮.name;
            if (名称.IndexOf(次关键词, StringComparison.OrdinalIgnoreCase) < 0)
            {
                continue;
            }
            for (int j = 0; j < 主关键词.Length; j++)
            {
                if (string.IsNullOrWhiteSpace(主关键词[j]))
                {
                    continue;
                }
                if (名称.IndexOf(主关键词[j], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return 按钮;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Text counterpart of 查找名称同时包含的按钮, using the same two-keyword rule on TextMeshProUGUI
    /// components.
    /// </summary>
    private static TextMeshProUGUI 查找名称同时包含的文本(Transform 根节点, string[] 主关键词, string 次关键词)
    {
        if (根节点 == null || 主关键词 == null || 主关键词.Length == 0 || string.IsNullOrWhiteSpace(次关键词))
        {
            return null;
        }
        TextMeshProUGUI[] 文本列表 = 根节点.GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < 文本列表.Length; i++)
        {
            TextMeshProUGUI 文本 = 文本列表[i];
            if (文本 == null)
            {
                continue;
            }
            string 名称 = 文本.name;
            if (名称.IndexOf(次关键词, StringComparison.OrdinalIgnoreCase) < 0)
            {
                continue;
            }
            for (int j = 0; j < 主关键词.Length; j++)
            {
                if (string.IsNullOrWhiteSpace(主关键词[j]))
                {
                    continue;
                }
                if (名称.IndexOf(主关键词[j], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return 文本;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Updates pool visibility first, then rewrites each pool's probability text, so the visible
    /// panels show the current odds.
    /// </summary>
    private void 刷新活动概率说明文本()
    {
        刷新活动入口与卡池显示();
        刷新活动池说明文本(活动皮肤池1);
        刷新活动池说明文本(活动皮肤池2);
        刷新活动池说明文本(活动皮肤池3);
    }

    /// <summary>
    /// A pool counts as available when the DLC rule allows its panel. The activity entry button
    /// shows only if at least one of the three is available, and an open activity panel is closed
    /// when none is.
    /// </summary>
    private void 刷新活动入口与卡池显示()
    {
        bool 显示池1 = 刷新活动池显示(活动皮肤池1);
        bool 显示池2 = 刷新活动池显示(活动皮肤池2);
        bool 显示池3 = 刷新活动池显示(活动皮肤池3);
        bool 活动可用 = 显示池1 || 显示池2 || 显示池3;
        if (活动按钮 != null)
        {
            活动按钮.gameObject.SetActive(活动可用);
        }
        if (!活动可用 && 活动面板UI != null && 活动面板UI.activeSelf)
        {
            活动面板UI.SetActive(false);
        }
    }

    /// <summary>
    /// Applies the visibility rule to the pool's root panel when one is bound, and returns the
    /// rule's result either way, so a pool without a panel still counts toward availability.
    /// </summary>
    private bool 刷新活动池显示(活动皮肤池配置 配置)
    {
        bool 显示 = 活动皮肤池应显示(配置);
        if (配置 != null && 配置.根面板 != null)
        {
            配置.根面板.SetActive(显示);
        }
        return 显示;
    }

    /// <summary>
    /// Pools not flagged 需要DLC are always visible. A flagged pool needs the DLC detector instance
    /// and a positive loose ownership check for DLCAppID, keyed by DLC关联标识 or, when that is blank,
    /// 池名称. Without a detector the pool is hidden.
    /// </summary>
    private bool 活动皮肤池应显示(活动皮肤池配置 配置)
    {
        if (配置 == null)
        {
            return false;
        }
        // 不需要DLC：活动池永久显示
        if (!配置.需要DLC)
        {
            return true;
        }

        增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.Instance;
        string 标识 = string.IsNullOrWhiteSpace(配置.DLC关联标识) ? 配置.池名称 : 配置.DLC关联标识;
        return 检测器 != null && 检测器.宽松检测DLC是否已购买(配置.DLCAppID, 标识);
    }

    /// <summary>
    /// Writes the old/exclusive split as percentages with one decimal; 旧皮肤池概率 0.925 gives '92.5'
    /// and '7.5'. If the localisation key is missing, meaning the lookup returns blank or the key
    /// itself, a built-in format string is used. Otherwise the translated template receives the two
    /// preformatted numbers as {0} and {1}.
    /// </summary>
    private void 刷新活动池说明文本(活动皮肤池配置 配置)
    {
        if (配置 == null || 配置.概率说明文本 == null)
        {
            return;
        }
        float 旧概率 = Mathf.Clamp01(配置.旧皮肤池概率) * 100f;
        float 新概率 = (1f - Mathf.Clamp01(配置.旧皮肤池概率)) * 100f;
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("招募_活动皮肤池说明");
        if (string.IsNullOrWhiteSpace(模板) || 模板 == "招募_活动皮肤池说明")
        {
            配置.概率说明文本.text = string.Format("旧皮肤池 {0:0.0}% / 专属皮肤 {1:0.0}%", 旧概率, 新概率);
        }
        else
        {
            配置.概率说明文本.text = string.Format(模板, 旧概率.ToString("0.0"), 新概率.ToString("0.0"));
        }
    }

    /// <summary>
    /// Shows a localised tip for 2.2 seconds. The argument is first tried as a localisation key and
    /// shown as-is when no translation exists. The activity tip box is used when requested and
    /// present; otherwise 提示猎头没材料, then the activity box as a last resort. Nothing happens when
    /// neither box exists.
    /// </summary>
    private void 显示招募提示(string 文本Key或原文, bool 优先使用活动提示 = false)
    {
        string 显示文本 = I2.Loc.LocalizationManager.GetTranslation(文本Key或原文);
        if (string.IsNullOrWhiteSpace(显示文本) || 显示文本 == 文本Key或原文)
        {
            显示文本 = 文本Key或原文;
        }

        GameObject 使用提示框 = null;
        TextMeshProUGUI 使用提示文本 = null;
        if (优先使用活动提示 && 活动提示框 != null)
        {
            使用提示框 = 活动提示框;
            使用提示文本 = 活动提示文本;
        }
        else if (提示猎头没材料 != null)
        {
            使用提示框 = 提示猎头没材料;
            使用提示文本 = 提示猎头没材料.GetComponent<TextMeshProUGUI>();
            if (使用提示文本 == null)
            {
                使用提示文本 = 提示猎头没材料.GetComponentInChildren<TextMeshProUGUI>(true);
            }
        }
        else if (活动提示框 != null)
        {
            使用提示框 = 活动提示框;
            使用提示文本 = 活动提示文本;
        }

        if (使用提示框 == null)
        {
            return;
        }
        if (使用提示文本 != null)
        {
            使用提示文本.text = 显示文本;
        }
        使用提示框.SetActive(true);
        // Only one hide timer runs at a time: a new tip cancels the previous timer before starting
        // its own.
        if (_活动提示协程 != null)
        {
            StopCoroutine(_活动提示协程);
        }
        _活动提示协程 = StartCoroutine(延迟隐藏招募提示(使用提示框, 2.2f));
    }

    //检查前置条件
    private bool 检查皮肤抽取前置条件(int 次数, int 消耗, bool 优先使用活动提示, 活动皮肤池配置 活动配置 = null)
    {
        // Gate shared by every skin draw. It requires the inventory manager, a drawable pool and
        // enough diamonds for 消耗, and plays the error sound on any failure. With an activity
        // config, the pool check is 活动皮肤池可用, which shows its own tips. Otherwise a regular
        // candidate list is requested; thanks to its fallback, that list is non-empty whenever any
        // of 皮肤池3–7 holds an owned skin. Diamonds are only checked here; the caller deducts them.
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
            显示招募提示("", 优先使用活动提示);
            return false;
        }

        if (活动配置 != null)
        {
            if (!活动皮肤池可用(活动配置))
            {
                声音.Instance.播放SE(声音.Instance.错误UI);
                return false;
            }
        }
        else
        {
            List<GameObject> 候选皮肤池 = 获取旧皮肤池候选列表();
            if (候选皮肤池 == null || 候选皮肤池.Count == 0)
            {
                声音.Instance.播放SE(声音.Instance.错误UI);
                显示招募提示("", 优先使用活动提示);
                return false;
            }
        }

        if (!GamePlay.Instance.检查钻石余额(消耗))
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
            显示招募提示("", 优先使用活动提示);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hides the given box after the delay unless it was destroyed meanwhile, then clears the
    /// shared handle.
    /// </summary>
    private IEnumerator 延迟隐藏招募提示(GameObject 目标提示框, float 延迟)
    {
        yield return new WaitForSeconds(延迟);
        if (目标提示框 != null)
        {
            目标提示框.SetActive(false);
        }
        _活动提示协程 = null;
    }
    /// <summary>
    /// Single forge draw paid in 灵魂石: 1000 normally, 10000 in 10x mode. The cost is deducted and
    /// resources refreshed before anything is rolled. The grid gets the default layout, since both
    /// 1 and 10 are below 50. Normal mode rolls one item, shows it at once, stores it in the 锻造工具包
    /// and saves. 10x mode hands a one-item run to 依次显示锻造奖励, which multiplies the stack by 10. Too
    /// few stones only plays the error sound.
    /// </summary>
    public void click_抽取锻造材料()
    {
        int 当前锻造单抽消耗 = _购买10倍已开启 ? 10000 : 锻造单抽消耗;
        资源UI 资源 = GamePlay.Instance != null ? GamePlay.Instance.资源 : null;
        if (资源 != null && 资源.判断是否有足够(当前锻造单抽消耗, 资源UI.资源类型.灵魂石))
        {
            资源.扣减资源(当前锻造单抽消耗, 资源UI.资源类型.灵魂石);
            资源.刷新资源();
            声音.Instance.播放UI按钮();
            奖励UI.SetActive(true);

            //清空容器
            应用奖励布局(_购买10倍已开启 ? 10 : 1);
            if (奖励容器.childCount > 0)
            {
                // Destroy runs at the end of the frame, so destroying children while iterating the
                // container is allowed. New cards are appended after the old ones, which are gone
                // before the frame renders.
                foreach (Transform 子物体 in 奖励容器)
                {
                    Destroy(子物体.gameObject);
                }
            }

            if (_购买10倍已开启)
            {
                // 10倍模式：生成1个材料（数量乘10）并显示
                StartCoroutine(依次显示锻造奖励(1));
                // 成就：十连抽锻造材料（10倍模式）-> 记为十连抽1次
                try { Steam成就管理器.记录十连抽(1); } catch { }
            }
            else
            {
                GameObject 抽取结果 = 抽取单次锻造材料();
                标记任意抽取任务进度();
                if (抽取结果 != null)
                {
                    显示锻造奖励项带动画(抽取结果);
                    GamePlay.Instance.库存管理.锻造小包UI.GetComponent<锻造工具包>().存放锻造材料(抽取结果);
                    层级.Instance.存档.保存游戏();
                }
            }
            标记任意抽取任务进度();
        }
        else
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
        }
    }

    /// <summary>
    /// Ten forge draws for 8800 灵魂石, or 88000 in 10x mode, where each of the ten stacks is
    /// multiplied by 10. The coroutine reveals one card every 0.5 s. The achievement counter
    /// records one ten-draw, and its exceptions are swallowed so they cannot interrupt the draw.
    /// </summary>
    public void click_十连抽取锻造()
    {
        int 十连消耗 = _购买10倍已开启 ? 88000 : 锻造十连消耗;
        资源UI 资源 = GamePlay.Instance != null ? GamePlay.Instance.资源 : null;
        if (资源 != null && 资源.判断是否有足够(十连消耗, 资源UI.资源类型.灵魂石))
        {
            资源.扣减资源(十连消耗, 资源UI.资源类型.灵魂石);
            资源.刷新资源();
            声音.Instance.播放UI按钮();
            奖励UI.SetActive(true);

            //清空容器
            应用奖励布局(10);
            if (奖励容器.childCount > 0)
            {
                foreach (Transform 子物体 in 奖励容器)
                {
                    Destroy(子物体.gameObject);
                }
            }

            StartCoroutine(依次显示锻造奖励(10));
            标记任意抽取任务进度();
            // 成就：十连抽锻造材料 -> 记为十连抽1次
            try { Steam成就管理器.记录十连抽(1); } catch { }
        }
        else
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
        }
    }

    /// <summary>
    /// Fifty forge draws for 39800, or 398000 in 10x mode. A count of 50 switches the grid to
    /// compact 10×5 cards revealed every 0.12 s, and the draw counts as five ten-draws for the
    /// achievement. When stones are short, 提示没钻石2 is shown along with the error sound.
    /// </summary>
    public void click_五十连抽取锻造()
    {
        int 五十连消耗 = _购买10倍已开启 ? 398000 : 锻造五十连消耗;
        资源UI 资源 = GamePlay.Instance != null ? GamePlay.Instance.资源 : null;
        if (资源 != null && 资源.判断是否有足够(五十连消耗, 资源UI.资源类型.灵魂石))
        {
            资源.扣减资源(五十连消耗, 资源UI.资源类型.灵魂石);
            资源.刷新资源();
            声音.Instance.播放UI按钮();
            奖励UI.SetActive(true);

            //清空容器
            应用奖励布局(50);
            if (奖励容器.childCount > 0)
            {
                foreach (Transform 子物体 in 奖励容器)
                {
                    Destroy(子物体.gameObject);
                }
            }

            StartCoroutine(依次显示锻造奖励(50));
            标记任意抽取任务进度();
            // 成就：十连抽锻造材料 (x5) -> 记为十连抽5次
            try { Steam成就管理器.记录十连抽(5); } catch { }
        }
        else
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
            if (提示没钻石2 != null)
            {
                提示没钻石2.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Rolls all 次数 items up front, applying the 10x multiplier, storing each one in the 锻造工具包 and
    /// pre-building its hidden card, then saves once. Items are stored and saved before any card
    /// appears, so the reveal that follows is purely visual: cards are activated one by one, 0.12 s
    /// apart for 50 or more, 0.5 s otherwise. A null roll from an empty pool produces neither an
    /// item nor a card.
    /// </summary>
    private IEnumerator 依次显示锻造奖励(int 次数)
    {
        List<GameObject> 预创建UI列表 = new List<GameObject>();

        锻造工具包 锻造工具 = GamePlay.Instance.库存管理.锻造小包UI.GetComponent<锻造工具包>();

        for (int i = 0; i < 次数; i++)
        {
            GameObject 抽取结果 = 抽取单次锻造材料();
            if (抽取结果 != null)
            {
                if (_购买10倍已开启)
                {
                    Goodsbase 物品组件 = 抽取结果.GetComponent<Goodsbase>();
                    if (物品组件 != null)
                    {
                        // The multiplier is applied to the fresh instance, for example 3 → 30,
                        // before storing, so the tool bag receives the enlarged stack.
                        物品组件.数量 *= 10;
                    }
                }

                锻造工具.存放锻造材料(抽取结果);
                // 预创建UI对象（但不激活）
                GameObject 预创建UI = 预创建锻造奖励UI(抽取结果);
                预创建UI列表.Add(预创建UI);
            }
        }

        // 保存所有抽取结果
        层级.Instance.存档.保存游戏();

        // 延迟统一显示奖励项
        float 展示间隔 = (次数 >= 50) ? 0.12f : 0.5f;
        foreach (GameObject 预创建UI in 预创建UI列表)
        {
            激活并播放锻造奖励UI动画(预创建UI);
            yield return new WaitForSeconds(展示间隔);
        }
    }

    /// <summary>
    /// Reports progress for the tutorial's draw-anything task. When a 新手引导管理器 exists, it delegates
    /// and returns. Otherwise it raises 引导_十连抽任务进度 and 引导_十连抽分类进度 to at least 1 directly in the
    /// save and saves. Every exception is swallowed, so tutorial bookkeeping cannot break a draw.
    /// </summary>
    private void 标记任意抽取任务进度()
    {
        try
        {
            新手引导管理器 引导 = 新手引导管理器.Instance;
            if (引导 != null)
            {
                引导.任意抽取完成();
                return;
            }

            存档 存档 = 层级.Instance?.存档;
            存档类 当前存档 = 存档 != null ? 存档.获取当前玩家存档类() : null;
            if (当前存档 != null && 当前存档.引导_十连抽任务进度 < 1)
            {
                当前存档.引导_十连抽任务进度 = 1;
                if (当前存档.引导_十连抽分类进度 <= 0)
                {
                    当前存档.引导_十连抽分类进度 = 1;
                }
                try { 存档.保存游戏(); } catch { }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// 抽取单次锻造材料或宝石
    /// 50%概率选择材料池，50%概率选择宝石
    /// </summary>
    /// <returns>抽取到的物品GameObject</returns>
    public GameObject 抽取单次锻造材料()
    {
        // 50%概率选择材料池
        if (UnityEngine.Random.value < 0.5f)
        {
            // Either branch can return null when its pool is empty; the other pool is not tried.
            return 从材料池抽取();
        }
        else
        {
            return 从宝石池抽取();
        }
    }

    /// <summary>
    /// 从锻造材料池抽取物品
    /// </summary>
    private GameObject 从材料池抽取()
    {
        // Material draw. A quality is rolled, materials are grouped by Goodsbase.品质, and one
        // prefab from that group is instantiated. If the rolled quality has no materials, quality
        // 1 is used; with no quality-1 material either, the result is null. For example, rolling 6
        // when only qualities 1–4 exist gives a random quality-1 material.
        if (锻造材料池 == null || 锻造材料池.Count == 0)
        {
            return null;
        }

        // 使用品质概率系统选择品质
        int 选中的品质 = 计算品质概率();
        
        // 按品质分类材料池
        Dictionary<int, List<GameObject>> 按品质分类 = 按品质分类材料池();
        
        // 如果没有对应品质的材料，回退到品质1的材料
        if (!按品质分类.ContainsKey(选中的品质) || 按品质分类[选中的品质].Count == 0)
        {
            if (按品质分类.ContainsKey(1) && 按品质分类[1].Count > 0)
            {
                List<GameObject> 可用材料 = 按品质分类[1];
                int 随机索引 = UnityEngine.Random.Range(0, 可用材料.Count);
                return Instantiate(可用材料[随机索引]);
            }
            return null;
        }

        // 从对应品质的材料池随机选择
        List<GameObject> 品质材料池 = 按品质分类[选中的品质];
        int 索引 = UnityEngine.Random.Range(0, 品质材料池.Count);
        return Instantiate(品质材料池[索引]);
    }

    /// <summary>
    /// 从宝石池抽取宝石
    /// </summary>
    private GameObject 从宝石池抽取()
    {
        // Gem draw. Any gem prefab is picked uniformly, then an independently rolled quality is
        // written to its 镶嵌材料, and 根据品质匹配属性 derives its stats from that quality. Gems without 镶嵌材料
        // keep their prefab values.
        if (宝石池 == null || 宝石池.Count == 0)
        {
            return null;
        }

        // 随机选择任意宝石（不再判定品质）
        int 随机索引 = UnityEngine.Random.Range(0, 宝石池.Count);
        var 选中的宝石原型 = 宝石池[随机索引];

        var 生成结果 = Instantiate(选中的宝石原型);

        int 选中的品质 = 计算品质概率();
        var 镶嵌材料脚本 = 生成结果.GetComponent<镶嵌材料>();
        if (镶嵌材料脚本 != null)
        {
            镶嵌材料脚本.品质 = 选中的品质;
            镶嵌材料脚本.根据品质匹配属性();
        }

        return 生成结果;
    }

    /// <summary>
    /// 按品质分类材料池
    /// </summary>
    private Dictionary<int, List<GameObject>> 按品质分类材料池()
    {
        // Null entries and entries without Goodsbase are left out of every group, so they can
        // never be drawn. The groups are rebuilt on each draw.
        Dictionary<int, List<GameObject>> 分类 = new Dictionary<int, List<GameObject>>();

        foreach (GameObject 材料 in 锻造材料池)
        {
            if (材料 == null) continue;
            
            Goodsbase 物品组件 = 材料.GetComponent<Goodsbase>();
            if (物品组件 == null) continue;

            int 品质 = 物品组件.品质;
            if (!分类.ContainsKey(品质))
            {
                分类[品质] = new List<GameObject>();
            }
            分类[品质].Add(材料);
        }

        return 分类;
    }

    /// <summary>
    /// 计算品质概率
    /// 0-0.5为品质1~3随机，0.5-0.8为品质4，0.8-0.95为品质5，0.95-0.99为品质6，其余为品质7
    /// </summary>
    private int 计算品质概率()
    {
        // Resulting odds: qualities 1, 2 and 3 about 16.7% each, because int Random.Range excludes
        // 4; quality 4 30%, 5 15%, 6 4%, 7 1%. For example, a roll of 0.96 gives 6.
        float 随机值 = UnityEngine.Random.value;
        
        if (随机值 < 0.5f)
        {
            return UnityEngine.Random.Range(1, 4);
        }
        else if (随机值 < 0.8f)
        {
            return 4;
        }
        else if (随机值 < 0.95f)
        {
            return 5;
        }
        else if (随机值 < 0.99f)
        {
            return 6;
        }
        else
        {
            return 7;
        }
    }

    /// <summary>
    /// 预创建锻造奖励UI对象（但不激活）
    /// </summary>
    /// <param name="物品对象">锻造材料物品对象</param>
    /// <returns>预创建的UI对象</returns>
    private GameObject 预创建锻造奖励UI(GameObject 物品对象)
    {
        // Builds a hidden card for a forge reward so that all cards exist before the timed reveal.
        // In 10x mode the name gets '*10' for gems and for items with 锻造材料base. Forge materials
        // show their base effect text; other items show the generic description. 品质 is stored on
        // the card because the reveal picks its sound from it.
        GameObject 预创建UI = Instantiate(奖励项, 奖励容器);
        应用奖励项缩放(预创建UI);
        抽取奖励项 抽取奖励组件 = 预创建UI.GetComponent<抽取奖励项>();

        if (抽取奖励组件 != null)
        {
            // The prefab's 抽取奖励项 needs all four references set (icon, background colour, name,
            // content), since they are used here without null checks.
            MaterialDisplayInfo 显示信息 = 锻造提示工具.获取材料显示信息(物品对象);
            抽取奖励组件.奖励图标.sprite = 显示信息.图标;

            // 设置品质背景颜色
            抽取奖励组件.背景颜色.color = 锻造提示工具.获取品质背景颜色(显示信息.品质);

            // 设置材料名称：镶嵌材料使用完整名称，其他材料使用基础名称
            if (物品对象.GetComponent<镶嵌材料>())
            {
                抽取奖励组件.奖励名.text = 显示信息.完整名称 + (_购买10倍已开启 ? "*10" : "");
            }
            else
            {
                string 显示名称 = 显示信息.基础名称;
                if (_购买10倍已开启 && 物品对象.GetComponent<锻造材料base>() != null)
                {
                    显示名称 += "*10";
                }
                抽取奖励组件.奖励名.text = 显示名称;
            }

            // 设置材料基础效果描述
            if (物品对象.GetComponent<锻造材料base>() != null)
            {
                抽取奖励组件.奖励内容.text = 锻造提示工具.获取材料基础效果描述(物品对象);
            }
            else
            {
                抽取奖励组件.奖励内容.text = 显示信息.描述;
            }
            
            // 设置品质（用于动画播放）
            抽取奖励组件.品质 = 显示信息.品质;
            初始化奖励项提示(抽取奖励组件, 物品对象, 显示信息.图标, 抽取奖励组件.奖励名.text, 抽取奖励组件.奖励内容.text, 显示信息.品质);
            配置奖励项显示(抽取奖励组件);
        }

        // 保持UI对象不激活状态
        预创建UI.SetActive(false);
        return 预创建UI;
    }

    /// <summary>
    /// 激活预创建的UI对象并播放动画
    /// </summary>
    /// <param name="预创建UI">预创建的UI对象</param>
    private void 激活并播放锻造奖励UI动画(GameObject 预创建UI)
    {
        // Makes a pre-built card visible, plays the quality-7 sound or the normal one, and starts
        // the pop animation. A card without 抽取奖励项 is shown with no sound or animation.
        if (预创建UI == null)
        {
            return;
        }

        // 激活UI对象
        预创建UI.SetActive(true);

        // 获取UI组件并检查品质
        抽取奖励项 抽取奖励组件 = 预创建UI.GetComponent<抽取奖励项>();
        if (抽取奖励组件 != null)
        {
            // 根据品质播放音效
            if (抽取奖励组件.品质 == 7)
            {
                声音.Instance.播放SE(声音.Instance.SSR);
            }
            else
            {
                声音.Instance.播放SE(声音.Instance.普通音效);
            }

            // 播放Q弹动画效果
            添加Q弹动画效果(预创建UI);
        }
    }

    /// <summary>
    /// Immediate variant used by the normal single forge draw: builds, fills, sounds and animates
    /// one card in a single call instead of pre-building it hidden.
    /// </summary>
    private void 显示锻造奖励项带动画(GameObject 物品对象)
    {
        GameObject 奖励项 = Instantiate(this.奖励项, 奖励容器);
        应用奖励项缩放(奖励项);
        抽取奖励项 抽取奖励组件 = 奖励项.GetComponent<抽取奖励项>();

        if (抽取奖励组件 != null)
        {
            MaterialDisplayInfo 显示信息 = 锻造提示工具.获取材料显示信息(物品对象);
            抽取奖励组件.奖励图标.sprite = 显示信息.图标;

            // 设置品质背景颜色
            抽取奖励组件.背景颜色.color = 锻造提示工具.获取品质背景颜色(显示信息.品质);

            // 设置材料名称：镶嵌材料使用完整名称，其他材料使用基础名称
            if (物品对象.GetComponent<镶嵌材料>())
            {
                抽取奖励组件.奖励名.text = 显示信息.完整名称 + (_购买10倍已开启 ? "*10" : "");
            }
            else
            {
                string 显示名称 = 显示信息.基础名称;
                if (_购买10倍已开启 && 物品对象.GetComponent<锻造材料base>() != null)
                {
                    显示名称 += "*10";
                }
                抽取奖励组件.奖励名.text = 显示名称;
            }

            // 设置材料基础效果描述
            if (物品对象.GetComponent<锻造材料base>() != null)
            {
                抽取奖励组件.奖励内容.text = 锻造提示工具.获取材料基础效果描述(物品对象);
            }
            else
            {
                抽取奖励组件.奖励内容.text = 显示信息.描述;
            }

            // 播放对应音效
            if (显示信息.品质 == 7)
            {
                声音.Instance.播放SE(声音.Instance.SSR);
            }
            else
            {
                声音.Instance.播放SE(声音.Instance.普通音效);
            }
            初始化奖励项提示(抽取奖励组件, 物品对象, 显示信息.图标, 抽取奖励组件.奖励名.text, 抽取奖励组件.奖励内容.text, 显示信息.品质);
            配置奖励项显示(抽取奖励组件);
            // 播放Q弹动画效果
            添加Q弹动画效果(奖励项);
        }
    }

    /// <summary>
    /// Builds a skin card's description. Classes come from 皮肤base, or from 幻化base when there is no
    /// 皮肤base. Each is translated through a '职业_' key with the enum name as fallback, and they are
    /// joined by '/'. An empty or missing list gives the translated or literal generic label.
    /// 幻化base items wrap that class text in their own rich text; others use the '皮肤_后缀' template
    /// when translated, or the bare class text.
    /// </summary>
    private string 获取皮肤奖励描述(Goodsbase 物品组件)
    {
        if (物品组件 == null)
        {
            return string.Empty;
        }

        List<character.职业> 适配职业 = null;
        皮肤base 皮肤组件 = 物品组件.GetComponent<皮肤base>();
        if (皮肤组件 != null)
        {
            适配职业 = 皮肤组件.适配职业;
        }
        else
        {
            幻化base 幻化组件 = 物品组件.GetComponent<幻化base>();
            if (幻化组件 != null)
            {
                适配职业 = 幻化组件.适配职业;
            }
        }

        string 职业文本;
        if (适配职业 != null && 适配职业.Count > 0)
        {
            List<string> 职业名称列表 = new List<string>();
            for (int i = 0; i < 适配职业.Count; i++)
            {
                string 键 = "职业_" + 适配职业[i].ToString();
                string 翻译 = I2.Loc.LocalizationManager.GetTranslation(键);
                职业名称列表.Add(string.IsNullOrWhiteSpace(翻译) || 翻译 == 键 ? 适配职业[i].ToString() : 翻译);
            }
            职业文本 = string.Join("/", 职业名称列表);
        }
        else
        {
            string 通用文本 = I2.Loc.LocalizationManager.GetTranslation("职业_通用");
            职业文本 = string.IsNullOrWhiteSpace(通用文本) || 通用文本 == "职业_通用" ? "通用" : 通用文本;
        }

        幻化base 幻化 = 物品组件.GetComponent<幻化base>();
        if (幻化 != null)
        {
            return 幻化.获取提示描述富文本(职业文本);
        }

        string 后缀 = I2.Loc.LocalizationManager.GetTranslation("皮肤_后缀");
        if (string.IsNullOrWhiteSpace(后缀) || 后缀 == "皮肤_后缀")
        {
            return 职业文本;
        }
        return string.Format(后缀, 职业文本);
    }

    /// <summary>
    /// Name shown on a skin card: 幻化base supplies its own display text, and anything else
    /// translates 物品名字.
    /// </summary>
    private string 获取皮肤奖励名称(Goodsbase 物品组件)
    {
        if (物品组件 == null)
        {
            return string.Empty;
        }

        幻化base 幻化组件 = 物品组件.GetComponent<幻化base>();
        if (幻化组件 != null)
        {
            return 幻化组件.获取显示名称文本();
        }
        return I2.Loc.LocalizationManager.GetTranslation(物品组件.物品名字);
    }

    /// <summary>
    /// Hidden-card builder for skins, mirroring 预创建锻造奖励UI: icon, quality colour, name, class
    /// description, stored 品质 and tooltip. If the source lacks Goodsbase, the card stays blank but
    /// is still returned.
    /// </summary>
    private GameObject 预创建皮肤奖励UI(GameObject 皮肤对象)
    {
        GameObject 预创建UI = Instantiate(奖励项, 奖励容器);
        应用奖励项缩放(预创建UI);
        抽取奖励项 抽取奖励组件 = 预创建UI.GetComponent<抽取奖励项>();
        if (抽取奖励组件 != null)
        {
            Goodsbase 物品组件 = 皮肤对象.GetComponent<Goodsbase>();
            if (物品组件 != null)
            {
                抽取奖励组件.奖励图标.sprite = 物品组件.图标;
                抽取奖励组件.背景颜色.color = 锻造提示工具.获取品质背景颜色(物品组件.品质);
                抽取奖励组件.奖励名.text = 获取皮肤奖励名称(物品组件);
                抽取奖励组件.奖励内容.text = 获取皮肤奖励描述(物品组件);
                预创建UI.GetComponent<抽取奖励项>().品质 = 物品组件.品质;
                初始化奖励项提示(抽取奖励组件, 皮肤对象, 物品组件.图标, 抽取奖励组件.奖励名.text, 抽取奖励组件.奖励内容.text, 物品组件.品质);
                配置奖励项显示(抽取奖励组件);
            }
        }
        预创建UI.SetActive(false);
        return 预创建UI;
    }

    /// <summary>
    /// Reveals a pre-built skin card. Unlike the forge version, it runs the pop animation even when
    /// the card has no 抽取奖励项.
    /// </summary>
    private void 激活并播放皮肤奖励UI动画(GameObject 预创建UI)
    {
        if (预创建UI == null)
        {
            return;
        }

        // 激活UI对象
        预创建UI.SetActive(true);

        // 获取UI组件并检查品质
        抽取奖励项 抽取奖励组件 = 预创建UI.GetComponent<抽取奖励项>();
        if (抽取奖励组件 != null)
        {
            // 根据品质播放音效
            if (抽取奖励组件.品质 == 7)
            {
                声音.Instance.播放SE(声音.Instance.SSR);
            }
            else
            {
                声音.Instance.播放SE(声音.Instance.普通音效);
            }
        }

        // 播放Q弹动画效果
        添加Q弹动画效果(预创建UI);
    }

    /// <summary>
    /// Immediate variant for the single skin draw. Everything, including sound and animation, is
    /// skipped when the card or the skin lacks its component.
    /// </summary>
    private void 显示皮肤奖励项带动画(GameObject 皮肤对象)
    {
        GameObject 奖励项 = Instantiate(this.奖励项, 奖励容器);
        应用奖励项缩放(奖励项);
        抽取奖励项 抽取奖励组件 = 奖励项.GetComponent<抽取奖励项>();

        if (抽取奖励组件 != null)
        {
            Goodsbase 物品组件 = 皮肤对象.GetComponent<Goodsbase>();
            if (物品组件 != null)
            {
                抽取奖励组件.奖励图标.sprite = 物品组件.图标;

                // 设置品质背景颜色
                抽取奖励组件.背景颜色.color = 锻造提示工具.获取品质背景颜色(物品组件.品质);

                抽取奖励组件.奖励名.text = 获取皮肤奖励名称(物品组件);
                抽取奖励组件.奖励内容.text = 获取皮肤奖励描述(物品组件);
                初始化奖励项提示(抽取奖励组件, 皮肤对象, 物品组件.图标, 抽取奖励组件.奖励名.text, 抽取奖励组件.奖励内容.text, 物品组件.品质);
                配置奖励项显示(抽取奖励组件);

                // 根据品质播放音效
                if (物品组件.品质 == 7)
                {
                    声音.Instance.播放SE(声音.Instance.SSR);
                }
                else
                {
                    声音.Instance.播放SE(声音.Instance.普通音效);
                }
                // 播放Q弹动画效果
                添加Q弹动画效果(奖励项);
            }
        }
    }

    /// <summary>
    /// 为奖励项添加Q弹动画效果
    /// </summary>
    private void 添加Q弹动画效果(GameObject 奖励项对象)
    {
        // Pops a card in with DOTween. Scale goes from 0 to 1.2× over 0.15 s with OutBack, then
        // settles to 1× over 0.1 s while a joined rotation tilts it 5°. When the tilt ends, a
        // separate 0.15 s tween turns it back to 0°.
        if (奖励项对象 == null)
        {
            return;
        }

        RectTransform rectTransform = 奖励项对象.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }

        // 初始化动画状态
        rectTransform.localScale = Vector3.zero;

        // 创建Q弹动画序列
        var 动画序列 = DG.Tweening.DOTween.Sequence();

        // 第一阶段：从0放大到1.2
        float 目标缩放 = 当前奖励项缩放;
        动画序列.Append(rectTransform.DOScale(目标缩放 * 1.2f, 0.15f)
            .SetEase(DG.Tweening.Ease.OutBack));

        // 第二阶段：从1.2缩小回1
        动画序列.Append(rectTransform.DOScale(目标缩放, 0.1f)
            .SetEase(DG.Tweening.Ease.InBack));

        // 添加旋转效果增强Q弹感
        动画序列.Join(rectTransform.DORotate(new Vector3(0, 0, 5f), 0.1f)
            .SetEase(DG.Tweening.Ease.OutQuad)
            .OnComplete(() =>
            {
                // 旋转回到原位
                rectTransform.DORotate(Vector3.zero, 0.15f)
                    .SetEase(DG.Tweening.Ease.InOutQuad);
            }));

        // 播放动画
        动画序列.Play();
    }

    /// <summary>
    /// Single skin draw for 10000 diamonds. Unlike the multi-draws, the skin is rolled and stored
    /// first, and diamonds are deducted only when 尝试合并或存放物品 succeeds. On failure the instance is
    /// destroyed, no diamonds are taken and a tip appears. Tutorial progress is marked whether or
    /// not a skin was produced.
    /// </summary>
    public void click_抽取皮肤()
    {
        if (!检查皮肤抽取前置条件(1, 10000, false))
        {
            return;
        }

        声音.Instance.播放UI按钮();
        奖励UI.SetActive(true);
        应用奖励布局(1);

        //清空容器
        if (奖励容器.childCount > 0)
        {
            foreach (Transform 子物体 in 奖励容器)
            {
                Destroy(子物体.gameObject);
            }
        }

        GameObject 抽取结果 = 抽取单次皮肤();
        标记任意抽取任务进度();
        if (抽取结果 != null)
        {
            if (GamePlay.Instance.库存管理.尝试合并或存放物品(抽取结果))
            {
                GamePlay.Instance.减少钻石(10000);
                显示皮肤奖励项带动画(抽取结果);
                层级.Instance.存档.保存游戏();
            }
            else
            {
                Destroy(抽取结果);
                显示招募提示("", false);
            }
        }
    }

    /// <summary>
    /// Fills a card directly from 皮肤base, with no tooltip setup or animation. Items without 皮肤base
    /// leave the card unfilled.
    /// </summary>
    private void 显示奖励项(GameObject 皮肤对象)
    {
        GameObject 奖励项 = Instantiate(this.奖励项, 奖励容器);
        应用奖励项缩放(奖励项);
        抽取奖励项 抽取奖励组件 = 奖励项.GetComponent<抽取奖励项>();
        皮肤base 皮肤组件 = 皮肤对象.GetComponent<皮肤base>();
        if (抽取奖励组件 != null && 皮肤组件 != null)
        {
            抽取奖励组件.奖励图标.sprite = 皮肤组件.图标;

            // 设置品质背景颜色
            抽取奖励组件.背景颜色.color = 锻造提示工具.获取品质背景颜色(皮肤组件.品质);

            抽取奖励组件.奖励名.text = 获取皮肤奖励名称(皮肤组件);
            抽取奖励组件.奖励内容.text = 获取皮肤奖励描述(皮肤组件);
            抽取奖励组件.品质 = 皮肤组件.品质;
            配置奖励项显示(抽取奖励组件);
        }
    }

    /// <summary>
    /// 从旧皮肤池候选中随机抽取单个皮肤物品
    /// </summary>
    /// <returns>抽取到的皮肤物品GameObject，没有可用池时返回null</returns>
    public GameObject 抽取单次皮肤()
    {
        // Returns null only when every regular tier is empty after DLC filtering.
        List<GameObject> 选中池 = 获取旧皮肤池候选列表();
        if (选中池 == null || 选中池.Count == 0)
        {
            return null;
        }
        return 从预制体池创建实例(选中池);
    }

    /// <summary>
    /// Picks a regular tier with one roll (0.6 gives 皮肤池4, 0.97 gives 皮肤池7) and DLC-filters it. If
    /// the filtered tier is empty, tiers 3 to 7 are scanned in order and the first non-empty one is
    /// used, so an empty tier's share moves to the lowest tier that has owned skins. The result is
    /// a newly filtered list, or null.
    /// </summary>
    private List<GameObject> 获取旧皮肤池候选列表()
    {
        float 随机值 = UnityEngine.Random.value;
        List<GameObject> 选中池 = null;
        if (随机值 < 0.5f)
        {
            选中池 = 皮肤池3;
        }
        else if (随机值 < 0.7f)
        {
            选中池 = 皮肤池4;
        }
        else if (随机值 < 0.85f)
        {
            选中池 = 皮肤池5;
        }
        else if (随机值 < 0.95f)
        {
            选中池 = 皮肤池6;
        }
        else
        {
            选中池 = 皮肤池7;
        }

        // 先过滤当前概率命中的池，避免池为空后被误判为主池未开放。
        选中池 = 过滤DLC皮肤池(选中池);
        if (选中池 != null && 选中池.Count > 0)
        {
            return 选中池;
        }

        // 当前池为空（或被DLC过滤为空）时，回退到其他有效池，确保至少可抽到已拥有DLC皮肤。
        List<GameObject>[] 回退池列表 =
        {
            皮肤池3,
            皮肤池4,
            皮肤池5,
            皮肤池6,
            皮肤池7,
        };
        for (int i = 0; i < 回退池列表.Length; i++)
        {
            List<GameObject> 过滤后池 = 过滤DLC皮肤池(回退池列表[i]);
            if (过滤后池 != null && 过滤后池.Count > 0)
            {
                return 过滤后池;
            }
        }
        return null;
    }

    /// <summary>
    /// Regular-pool candidates for activity draws. It uses the usual tier roll and fallback, with
    /// every exclusive skin of all three activity pools removed, so an exclusive skin that also
    /// sits in a regular tier can only come from the exclusive share.
    /// </summary>
    private List<GameObject> 获取活动抽取旧皮肤池候选列表()
    {
        // 活动池里的旧皮肤池：先排除活动专属皮肤，再参与概率回退。
        HashSet<GameObject> 活动专属集合 = 收集活动专属皮肤集合();

        List<GameObject> 主候选池 = 获取旧皮肤池候选列表();
        List<GameObject> 主过滤后 = 过滤活动专属后的旧皮肤池(主候选池, 活动专属集合);
        if (主过滤后 != null && 主过滤后.Count > 0)
        {
            return 主过滤后;
        }

        List<GameObject>[] 回退池列表 =
        {
            皮肤池3,
            皮肤池4,
            皮肤池5,
            皮肤池6,
            皮肤池7,
        };
        for (int i = 0; i < 回退池列表.Length; i++)
        {
            List<GameObject> 原始池 = 过滤DLC皮肤池(回退池列表[i]);
            List<GameObject> 过滤后 = 过滤活动专属后的旧皮肤池(原始池, 活动专属集合);
            if (过滤后 != null && 过滤后.Count > 0)
            {
                return 过滤后;
            }
        }
        return null;
    }

    /// <summary>
    /// Union of every non-null exclusive, support-pack and 东方神话 entry across the three pools, with
    /// no ownership filtering.
    /// </summary>
    private HashSet<GameObject> 收集活动专属皮肤集合()
    {
        HashSet<GameObject> 结果 = new HashSet<GameObject>();
        收集活动专属皮肤(结果, 活动皮肤池1);
        收集活动专属皮肤(结果, 活动皮肤池2);
        收集活动专属皮肤(结果, 活动皮肤池3);
        return 结果;
    }

    private static void 收集活动专属皮肤(HashSet<GameObject> 结果, 活动皮肤池配置 配置)
    {
        if (结果 == null || 配置 == null)
        {
            return;
        }
        收集皮肤池到集合(结果, 配置.专属皮肤池);
        收集皮肤池到集合(结果, 配置.支持者包皮肤池);
        收集皮肤池到集合(结果, 配置.东方神话皮肤池);
    }

    private static void 收集皮肤池到集合(HashSet<GameObject> 结果, List<GameObject> 皮肤池)
    {
        if (结果 == null || 皮肤池 == null)
        {
            return;
        }
        for (int i = 0; i < 皮肤池.Count; i++)
        {
            GameObject 皮肤 = 皮肤池[i];
            if (皮肤 == null)
            {
                continue;
            }
            结果.Add(皮肤);
        }
    }

    /// <summary>
    /// Returns the input list itself when it is null, empty or there is nothing to exclude.
    /// Otherwise it returns a new list without nulls and without excluded prefabs.
    /// </summary>
    private static List<GameObject> 过滤活动专属后的旧皮肤池(List<GameObject> 原池, HashSet<GameObject> 活动专属集合)
    {
        if (原池 == null || 原池.Count == 0)
        {
            return 原池;
        }
        if (活动专属集合 == null || 活动专属集合.Count == 0)
        {
            return 原池;
        }

        List<GameObject> 结果 = new List<GameObject>(原池.Count);
        for (int i = 0; i < 原池.Count; i++)
        {
            GameObject 皮肤 = 原池[i];
            if (皮肤 == null)
            {
                continue;
            }
            if (活动专属集合.Contains(皮肤))
            {
                continue;
            }
            结果.Add(皮肤);
        }
        return 结果;
    }

    /// <summary>
    /// Instantiates a uniformly chosen prefab. A null entry at the chosen index gives null; no
    /// retry is made.
    /// </summary>
    private static GameObject 从预制体池创建实例(List<GameObject> pool)
    {
        if (pool == null || pool.Count == 0)
        {
            return null;
        }
        int 索引 = UnityEngine.Random.Range(0, pool.Count);
        var 原型 = pool[索引];
        if (原型 == null)
        {
            return null;
        }
        return Instantiate(原型);
    }

    /// <summary>
    /// 过滤DLC物品（根据本地SteamDLC配置判断用户是否拥有）
    /// </summary>
    private static List<GameObject> 过滤DLC皮肤池(List<GameObject> 原池)
    {
        // Null input passes through as null; otherwise a new list is always built.
        if (原池 == null)
        {
            return null;
        }

        List<GameObject> 结果 = new List<GameObject>(原池.Count);

        // 获取SteamDLC检测器实例并进行实时检测
        增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.Instance;
        for (int i = 0; i < 原池.Count; i++)
        {
            GameObject 物品 = 原池[i];
            if (物品 == null)
            {
                continue;
            }

            // Items without 幻化base, or not flagged 需要DLC, are always kept. Flagged items are kept
            // only when the detector exists and reports their AppID as owned, using '幻化ID|prefab
            // name' as the lookup key.
            幻化base 幻化组件 = 物品.GetComponent<幻化base>();
            if (幻化组件 != null && 幻化组件.需要DLC)
            {
                // 本地配置里可能只配置了部分AppID，这里使用宽松检测避免误过滤已拥有DLC的皮肤。
                if (检测器 == null || !检测器.宽松检测DLC是否已购买(幻化组件.DLC_AppID, 幻化组件.幻化ID + "|" + 物品.name))
                {
                    continue;
                }
            }

            结果.Add(物品);
        }

        return 结果;
    }

    /// <summary>
    /// 过滤支持者包专属皮肤：本地DLC资料不完整时先临时放行，Steam启动检测完成后再收敛。
    /// </summary>
    private List<GameObject> 过滤支持者包专属皮肤池(活动皮肤池配置 配置)
    {
        // All or nothing: the support-pack list is usable only when the detector confirms
        // 支持者包DLCAppID for the key '支持者包|' + 池名称. Entries carrying their own DLC flag are dropped
        // here, so this group contributes only unflagged skins.
        List<GameObject> 结果 = new List<GameObject>();
        if (配置 == null || 配置.支持者包皮肤池 == null || 配置.支持者包皮肤池.Count == 0)
        {
            return 结果;
        }

        增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.Instance;
        if (检测器 == null)
        {
            return 结果;
        }

        string 支持者包标识 = "支持者包|" + 配置.池名称;
        bool 可展示支持者包 = 检测器.宽松检测DLC是否已购买(配置.支持者包DLCAppID, 支持者包标识);
        if (!可展示支持者包)
        {
            return 结果;
        }

        for (int i = 0; i < 配置.支持者包皮肤池.Count; i++)
        {
            GameObject 皮肤 = 配置.支持者包皮肤池[i];
            if (皮肤 == null)
            {
                continue;
            }
            // 已补齐的支持者包皮肤会自带DLC标记，交由 过滤DLC皮肤池 统一按AppID判定。
            幻化base 幻化组件 = 皮肤.GetComponent<幻化base>();
            if (幻化组件 != null && 幻化组件.需要DLC)
            {
                continue;
            }
            // 仅将无DLC标记的支持者包皮肤视为本组合法物品。
            结果.Add(皮肤);
        }
        return 结果;
    }
    /// <summary>
    /// One activity draw. The roll against the clamped old-pool chance picks the preferred source.
    /// A preferred exclusive draw falls back to regular skins when no exclusive skin is owned, and
    /// a regular draw falls back to exclusives when no regular candidate remains. With chance 0.925
    /// and roll 0.95, an owned exclusive is taken if any exists. The result is null only when both
    /// sources are empty.
    /// </summary>
    private GameObject 抽取活动单次皮肤(活动皮肤池配置 配置)
    {
        if (配置 == null)
        {
            return null;
        }
        float 旧池概率 = Mathf.Clamp01(配置.旧皮肤池概率);
        bool 使用旧皮肤池 = UnityEngine.Random.value < 旧池概率;
        // Built before the branch because both the exclusive path and the last fallback use it.
        List<GameObject> 专属皮肤池 = 收集活动可用专属皮肤(配置);

        if (!使用旧皮肤池 && 专属皮肤池 != null && 专属皮肤池.Count > 0)
        {
            return 从预制体池创建实例(专属皮肤池);
        }

        List<GameObject> 候选旧池 = 获取活动抽取旧皮肤池候选列表();
        if (候选旧池 != null && 候选旧池.Count > 0)
        {
            return 从预制体池创建实例(候选旧池);
        }

        if (专属皮肤池 != null && 专属皮肤池.Count > 0)
        {
            return 从预制体池创建实例(专属皮肤池);
        }
        return null;
    }

    /// <summary>
    /// Merges three groups of owned exclusives: 专属皮肤池, filtered per skin by its own DLC flag; the
    /// support-pack group, gated as a whole; and 东方神话皮肤池, limited to skins flagged with one
    /// specific AppID. A prefab listed in two groups appears twice and so gets double weight.
    /// </summary>
    private List<GameObject> 收集活动可用专属皮肤(活动皮肤池配置 配置)
    {
        List<GameObject> 结果 = new List<GameObject>();
        if (配置 == null)
        {
            return 结果;
        }

        List<GameObject> 英灵包候选 = 过滤DLC皮肤池(配置.专属皮肤池);
        if (英灵包候选 != null && 英灵包候选.Count > 0)
        {
            结果.AddRange(英灵包候选);
        }

        List<GameObject> 支持者包候选 = 过滤支持者包专属皮肤池(配置);
        if (支持者包候选 != null && 支持者包候选.Count > 0)
        {
            结果.AddRange(支持者包候选);
        }

        List<GameObject> 东方神话候选 = 过滤指定DLC皮肤池(配置.东方神话皮肤池, 4539660);
        if (东方神话候选 != null && 东方神话候选.Count > 0)
        {
            结果.AddRange(东方神话候选);
        }

        return 结果;
    }

    /// <summary>
    /// Strict filter. It keeps only non-null skins whose 幻化base is flagged 需要DLC with exactly
    /// 期望DLCAppID and is reported owned. Unlike 过滤DLC皮肤池, it drops unflagged skins, and a missing
    /// detector empties the result.
    /// </summary>
    private static List<GameObject> 过滤指定DLC皮肤池(List<GameObject> 原池, uint 期望DLCAppID)
    {
        List<GameObject> 结果 = new List<GameObject>();
        if (原池 == null || 原池.Count == 0)
        {
            return 结果;
        }
        增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.Instance;
        if (检测器 == null)
        {
            return 结果;
        }

        for (int i = 0; i < 原池.Count; i++)
        {
            GameObject 物品 = 原池[i];
            if (物品 == null)
            {
                continue;
            }
            幻化base 幻化组件 = 物品.GetComponent<幻化base>();
            if (幻化组件 == null || !幻化组件.需要DLC || 幻化组件.DLC_AppID != 期望DLCAppID)
            {
                continue;
            }
            if (!检测器.宽松检测DLC是否已购买(幻化组件.DLC_AppID, 幻化组件.幻化ID + "|" + 物品.name))
            {
                continue;
            }
            结果.Add(物品);
        }
        return 结果;
    }
    /// <summary>
    /// 十连抽皮肤 - 抽取10个皮肤并显示在奖励UI中，消耗88000钻石
    /// </summary>
    public void click_十连抽皮肤()
    {
        // Order: validate, pre-roll all ten, check bag space for them, and only then take
        // diamonds. When the space check fails, the pre-rolled instances are destroyed and nothing
        // is spent.
        if (!检查皮肤抽取前置条件(10, 皮肤十连消耗, false))
        {
            return;
        }

        List<GameObject> 预抽取结果 = 预抽取普通皮肤奖励(10);
        if (!检查预抽奖励可存放(预抽取结果, false))
        {
            清理预抽奖励实例(预抽取结果);
            return;
        }

        GamePlay.Instance.减少钻石(皮肤十连消耗);

        声音.Instance.播放UI按钮();
        奖励UI.SetActive(true);
        应用奖励布局(10);

        //清空容器
        if (奖励容器.childCount > 0)
        {
            foreach (Transform 子物体 in 奖励容器)
            {
                Destroy(子物体.gameObject);
            }
        }

        StartCoroutine(依次显示皮肤奖励(预抽取结果));
        标记任意抽取任务进度();
        // 成就：十连抽
        try { Steam成就管理器.记录十连抽(1); } catch { }
    }

    /// <summary>
    /// Same flow as the ten-draw, with 50 skins, 398000 diamonds, the compact grid and five
    /// ten-draws recorded for the achievement.
    /// </summary>
    public void click_五十连抽皮肤()
    {
        if (!检查皮肤抽取前置条件(50, 皮肤五十连消耗, false))
        {
            return;
        }

        List<GameObject> 预抽取结果 = 预抽取普通皮肤奖励(50);
        if (!检查预抽奖励可存放(预抽取结果, false))
        {
            清理预抽奖励实例(预抽取结果);
            return;
        }

        GamePlay.Instance.减少钻石(皮肤五十连消耗);

        声音.Instance.播放UI按钮();
        奖励UI.SetActive(true);
        应用奖励布局(50);

        //清空容器
        if (奖励容器.childCount > 0)
        {
            foreach (Transform 子物体 in 奖励容器)
            {
                Destroy(子物体.gameObject);
            }
        }

        StartCoroutine(依次显示皮肤奖励(预抽取结果));
        标记任意抽取任务进度();
        // 成就：十连抽(x5) -> 记为十连抽5次
        try { Steam成就管理器.记录十连抽(5); } catch { }
    }

    /// <summary>
    /// 依次显示皮肤奖励（预创建UI，延迟显示动画）
    /// </summary>
    /// <param name="抽取结果列表">预抽取的皮肤列表</param>
    private IEnumerator 依次显示皮肤奖励(List<GameObject> 抽取结果列表)
    {
        // Stores each pre-rolled skin. Stored skins get hidden cards; skins that cannot be stored
        // are destroyed and noted, so one tip appears after the reveal. The game saves once,
        // before the first card appears.
        List<GameObject> 预创建UI列表 = new List<GameObject>();
        bool 有存放失败 = false;
        int 目标数量 = 抽取结果列表 != null ? 抽取结果列表.Count : 0;

        for (int i = 0; i < 目标数量; i++)
        {
            GameObject 抽取结果 = 抽取结果列表[i];
            if (抽取结果 != null)
            {
                if (GamePlay.Instance.库存管理.尝试合并或存放物品(抽取结果))
                {
                    // 预创建UI对象（但不激活）
                    GameObject 预创建UI = 预创建皮肤奖励UI(抽取结果);
                    if (预创建UI != null)
                    {
                        预创建UI列表.Add(预创建UI);
                    }
                }
                else
                {
                    有存放失败 = true;
                    Destroy(抽取结果);
                }
            }
        }

        // 保存所有抽取结果
        层级.Instance.存档.保存游戏();

        // The interval follows the pre-rolled count, which can be below the requested count when
        // some rolls returned null.
        float 展示间隔 = (目标数量 >= 50) ? 0.12f : 0.5f;
        foreach (GameObject 预创建UI in 预创建UI列表)
        {
            if (预创建UI != null)
            {
                激活并播放皮肤奖励UI动画(预创建UI);
                yield return new WaitForSeconds(展示间隔);
            }
        }

        if (有存放失败)
        {
            显示招募提示("", false);
        }
    }

    /// <summary>
    /// Only closes the reward panel. Cards stay in 奖励容器 until the next draw clears them.
    /// </summary>
    public void click_领取()
    {
        声音.Instance.播放UI按钮();
        奖励UI.SetActive(false);
    }
    
    public void click_活动()
    {
        声音.Instance.播放UI按钮();
        打开活动ui();
    }

    /// <summary>
    /// Each activity button passes its own pool and that pool's configured price.
    /// </summary>
    public void click_活动池1十连()
    {
        执行活动皮肤抽取(活动皮肤池1, 10, 活动皮肤池1.十连消耗);
    }

    public void click_活动池1五十连()
    {
        执行活动皮肤抽取(活动皮肤池1, 50, 活动皮肤池1.五十连消耗);
    }

    public void click_活动池2十连()
    {
        执行活动皮肤抽取(活动皮肤池2, 10, 活动皮肤池2.十连消耗);
    }

    public void click_活动池2五十连()
    {
        执行活动皮肤抽取(活动皮肤池2, 50, 活动皮肤池2.五十连消耗);
    }

    public void click_活动池3十连()
    {
        执行活动皮肤抽取(活动皮肤池3, 10, 活动皮肤池3.十连消耗);
    }

    public void click_活动池3五十连()
    {
        执行活动皮肤抽取(活动皮肤池3, 50, 活动皮肤池3.五十连消耗);
    }

    /// <summary>
    /// 发放英灵包DLC对应皮肤（活动池1专属皮肤池）到背包。
    /// 用于DLC刚购买、启动识别中的兜底补发。
    /// </summary>
    public bool 发放英灵包皮肤到背包()
    {
        // Grants one stack of each owned skin in pool 1's 专属皮肤池 that is flagged with the given
        // AppID, and returns whether anything was granted.
        return 发放皮肤组到背包(活动皮肤池1 != null ? 活动皮肤池1.专属皮肤池 : null, 4539650u);
    }

    /// <summary>
    /// Same grant for pool 1's 东方神话皮肤池 with its AppID.
    /// </summary>
    public bool 发放东方神话皮肤到背包()
    {
        return 发放皮肤组到背包(活动皮肤池1 != null ? 活动皮肤池1.东方神话皮肤池 : null, 4539660u);
    }

    /// <summary>
    /// Grants every owned skin in the group once, as a stack of 10. Entries sharing 物品名字, or the
    /// prefab name when that is blank, are collapsed, so five entries with three distinct names
    /// grant three stacks. The grant is refused up front unless free slots cover the distinct
    /// count. After that, each store is attempted on its own; failures are destroyed and logged,
    /// and the result is true if at least one stack went in.
    /// </summary>
    private bool 发放皮肤组到背包(List<GameObject> 原池, uint 期望DLCAppID)
    {
        if (原池 == null || 原池.Count == 0)
        {
            return false;
        }
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            return false;
        }

        List<GameObject> 候选池 = 过滤指定DLC皮肤池(原池, 期望DLCAppID);
        if (候选池 == null || 候选池.Count == 0)
        {
            return false;
        }

        List<GameObject> 可发放皮肤列表 = new List<GameObject>();
        HashSet<string> 已加入皮肤键 = new HashSet<string>();
        for (int i = 0; i < 候选池.Count; i++)
        {
            GameObject 皮肤 = 候选池[i];
            if (皮肤 == null)
            {
                continue;
            }

            string 唯一键 = 皮肤.name;
            Goodsbase 物品组件 = 皮肤.GetComponent<Goodsbase>();
            if (物品组件 != null && !string.IsNullOrWhiteSpace(物品组件.物品名字))
            {
                唯一键 = 物品组件.物品名字;
            }

            if (已加入皮肤键.Add(唯一键))
            {
                可发放皮肤列表.Add(皮肤);
            }
        }

        if (可发放皮肤列表.Count == 0)
        {
            return false;
        }

        if (GamePlay.Instance.库存管理.获取空闲仓库格子数量() < 可发放皮肤列表.Count)
        {
            Debug.LogWarning($"[招募] DLC皮肤发放失败：仓库空间不足，至少需要 {可发放皮肤列表.Count} 个空位。");
            return false;
        }

        int 成功数量 = 0;
        for (int i = 0; i < 可发放皮肤列表.Count; i++)
        {
            GameObject 原型 = 可发放皮肤列表[i];
            GameObject 副本 = Instantiate(原型);
            Goodsbase 副本物品组件 = 副本 != null ? 副本.GetComponent<Goodsbase>() : null;
            if (副本物品组件 != null)
            {
                // DLC补发每种皮肤固定10个，避免单个皮肤因堆叠容量不足只发放一半。
                副本物品组件.数量 = DLC皮肤发放数量;
            }
            if (副本 != null && GamePlay.Instance.库存管理.尝试合并或存放物品(副本))
            {
                成功数量 += 1;
            }
            else
            {
                if (副本 != null)
                {
                    Destroy(副本);
                }
                Debug.LogWarning($"[招募] DLC皮肤发放失败：皮肤 {原型.name} 无法放入背包。");
            }
        }

        if (成功数量 <= 0)
        {
            return false;
        }
        if (成功数量 < 可发放皮肤列表.Count)
        {
            Debug.LogWarning($"[招募] DLC皮肤发放不完整，成功 {成功数量}/{可发放皮肤列表.Count}，已发放部分不回收。");
        }
        return true;
    }

    /// <summary>
    /// Activity draw flow: validate the pool and diamonds, pre-roll 次数 skins, check bag space, then
    /// deduct, clear the grid, reveal, and record 次数 / 10 ten-draws (10 → 1, 50 → 5). Tips go to
    /// the activity tip box.
    /// </summary>
    private void 执行活动皮肤抽取(活动皮肤池配置 配置, int 次数, int 消耗)
    {
        if (!检查皮肤抽取前置条件(次数, 消耗, true, 配置))
        {
            return;
        }

        List<GameObject> 预抽取结果 = 预抽取活动皮肤奖励(配置, 次数);
        if (!检查预抽奖励可存放(预抽取结果, true))
        {
            清理预抽奖励实例(预抽取结果);
            return;
        }

        GamePlay.Instance.减少钻石(消耗);
        声音.Instance.播放UI按钮();
        奖励UI.SetActive(true);
        应用奖励布局(次数);
        清空奖励容器();
        StartCoroutine(依次显示活动皮肤奖励(预抽取结果));
        标记任意抽取任务进度();
        try
        {
            Steam成就管理器.记录十连抽(次数 / 10);
        }
        catch
        {
        }
    }

    /// <summary>
    /// A pool is drawable when it exists, passes its DLC check when 需要DLC is set, and has at least
    /// one regular or owned exclusive candidate. Each failure shows a tip in the activity box
    /// before returning false.
    /// </summary>
    private bool 活动皮肤池可用(活动皮肤池配置 配置)
    {
        if (配置 == null)
        {
            显示招募提示("", true);
            return false;
        }
        if (配置.需要DLC)
        {
            增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.Instance;
            string 标识 = string.IsNullOrWhiteSpace(配置.DLC关联标识) ? 配置.池名称 : 配置.DLC关联标识;
            if (检测器 == null || !检测器.宽松检测DLC是否已购买(配置.DLCAppID, 标识))
            {
                显示招募提示("", true);
                return false;
            }
        }
        List<GameObject> 旧皮肤候选 = 获取活动抽取旧皮肤池候选列表();
        List<GameObject> 专属皮肤候选 = 收集活动可用专属皮肤(配置);
        bool 有旧池可用 = 旧皮肤候选 != null && 旧皮肤候选.Count > 0;
        bool 有专属可用 = 专属皮肤候选 != null && 专属皮肤候选.Count > 0;
        if (!有旧池可用 && !有专属可用)
        {
            显示招募提示("", true);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 依次显示活动皮肤奖励（预创建UI，延迟显示动画）
    /// </summary>
    private IEnumerator 依次显示活动皮肤奖励(List<GameObject> 抽取结果列表)
    {
        // Activity counterpart of 依次显示皮肤奖励; its storage-failure tip goes to the activity box.
        List<GameObject> 预创建UI列表 = new List<GameObject>();
        bool 有存放失败 = false;
        int 目标数量 = 抽取结果列表 != null ? 抽取结果列表.Count : 0;

        for (int i = 0; i < 目标数量; i++)
        {
            GameObject 抽取结果 = 抽取结果列表[i];
            if (抽取结果 == null)
            {
                continue;
            }
            if (GamePlay.Instance.库存管理.尝试合并或存放物品(抽取结果))
            {
                // 预创建UI对象（但不激活）
                GameObject 预创建UI = 预创建皮肤奖励UI(抽取结果);
                if (预创建UI != null)
                {
                    预创建UI列表.Add(预创建UI);
                }
            }
            else
            {
                有存放失败 = true;
                Destroy(抽取结果);
            }
        }

        // 保存所有抽取结果
        层级.Instance.存档.保存游戏();

        float 展示间隔 = (目标数量 >= 50) ? 0.12f : 0.5f;
        foreach (GameObject 预创建UI in 预创建UI列表)
        {
            if (预创建UI != null)
            {
                激活并播放皮肤奖励UI动画(预创建UI);
                yield return new WaitForSeconds(展示间隔);
            }
        }

        if (有存放失败)
        {
            显示招募提示("", true);
        }
    }

    /// <summary>
    /// 预抽取皮肤奖励（不创建UI）
    /// 用于在确认能放入背包前先获取抽取结果
    /// </summary>
    /// <param name="次数">抽取次数</param>
    /// <returns>抽取到的皮肤列表</returns>
    private List<GameObject> 预抽取普通皮肤奖励(int 次数)
    {
        // Null rolls are dropped, so the list can be shorter than 次数. Mathf.Max only guards the
        // capacity against a negative count.
        List<GameObject> 结果列表 = new List<GameObject>(Mathf.Max(0, 次数));
        for (int i = 0; i < 次数; i++)
        {
            GameObject 抽取结果 = 抽取单次皮肤();
            if (抽取结果 != null)
            {
                结果列表.Add(抽取结果);
            }
        }
        return 结果列表;
    }

    private List<GameObject> 预抽取活动皮肤奖励(活动皮肤池配置 配置, int 次数)
    {
        List<GameObject> 结果列表 = new List<GameObject>(Mathf.Max(0, 次数));
        for (int i = 0; i < 次数; i++)
        {
            GameObject 抽取结果 = 抽取活动单次皮肤(配置);
            if (抽取结果 != null)
            {
                结果列表.Add(抽取结果);
            }
        }
        return 结果列表;
    }

    /// <summary>
    /// 检查抽取结果是否能放入背包（先计算需要的新格子，再对比空闲格子）
    /// </summary>
    private bool 检查预抽奖励可存放(List<GameObject> 奖励列表, bool 优先使用活动提示)
    {
        // Estimates how many new bag slots the rewards need and compares that with the free slots.
        // Each item without Goodsbase needs its own slot; other items need one slot per distinct
        // merge key not already in the bag. For example, ten skins where three match existing
        // stacks and the other seven share four keys need four free slots. An empty list always
        // passes.
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            声音.Instance?.播放SE(声音.Instance.错误UI);
            显示招募提示("", 优先使用活动提示);
            return false;
        }

        if (奖励列表 == null || 奖励列表.Count == 0)
        {
            return true;
        }

        HashSet<string> 背包已有合并键 = 收集背包现有合并键();
        HashSet<string> 预计新增合并键 = new HashSet<string>();
        int 预计新增仓格数 = 0;

        for (int i = 0; i < 奖励列表.Count; i++)
        {
            Goodsbase 物品组件 = 奖励列表[i] != null ? 奖励列表[i].GetComponent<Goodsbase>() : null;
            if (物品组件 == null)
            {
                预计新增仓格数 += 1;
                continue;
            }

            // The bag contents go through the same key function, so the comparison is consistent.
            string 合并键 = 背包管理.获取物品合并键(物品组件);
            bool 可堆叠已有库存 = 背包已有合并键.Contains(合并键);
            if (!可堆叠已有库存 && 预计新增合并键.Add(合并键))
            {
                预计新增仓格数 += 1;
            }
        }

        if (GamePlay.Instance.库存管理.获取空闲仓库格子数量() < 预计新增仓格数)
        {
            声音.Instance?.播放SE(声音.Instance.错误UI);
            显示招募提示("", 优先使用活动提示);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Collects the merge key of every item in each unlocked warehouse, scanning at least warehouse
    /// 1. Each real slot is queried once per warehouse index, so one slot can contribute keys from
    /// several warehouses.
    /// </summary>
    private HashSet<string> 收集背包现有合并键()
    {
        HashSet<string> 结果 = new HashSet<string>();
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null || GamePlay.Instance.库存管理.背包容器 == null)
        {
            return 结果;
        }

        int 已解锁仓库 = Mathf.Max(1, GamePlay.Instance.已解锁仓库);
        for (int 当前仓库 = 1; 当前仓库 <= 已解锁仓库; 当前仓库++)
        {
            foreach (仓库格子 格子 in GamePlay.Instance.库存管理.枚举真实仓库格子())
            {
                if (格子 == null || !格子.检测对应物品存在(当前仓库))
                {
                    continue;
                }
                GameObject 已有物品 = 格子.获取对应物品(当前仓库);
                Goodsbase 已有物品组件 = 已有物品 != null ? 已有物品.GetComponent<Goodsbase>() : null;
                if (已有物品组件 == null)
                {
                    continue;
                }
                结果.Add(背包管理.获取物品合并键(已有物品组件));
            }
        }
        return 结果;
    }

    /// <summary>
    /// 清理预抽取的奖励列表（销毁未使用的实例）
    /// </summary>
    private void 清理预抽奖励实例(List<GameObject> 奖励列表)
    {
        // Destroys pre-rolled instances that were never stored; null entries are skipped.
        if (奖励列表 == null)
        {
            return;
        }
        for (int i = 0; i < 奖励列表.Count; i++)
        {
            if (奖励列表[i] != null)
            {
                Destroy(奖励列表[i]);
            }
        }
    }
    /// <summary>
    /// Clears the grid with the same end-of-frame Destroy used by the inline loops in the other
    /// draw handlers.
    /// </summary>
    private void 清空奖励容器()
    {
        if (奖励容器 == null || 奖励容器.childCount <= 0)
        {
            return;
        }
        foreach (Transform 子物体 in 奖励容器)
        {
            Destroy(子物体.gameObject);
        }
    }

    /// <summary>
    /// Shows the lucky market, hides the other pages and every tip box, stores the page choice and
    /// reports the tutorial step, swallowing any error from it.
    /// </summary>
    public void 打开幸运集市ui()
    {
        if (幸运集市UI != null)
        {
            幸运集市UI.SetActive(true);
        }
        if (活动面板UI != null)
        {
            活动面板UI.SetActive(false);
        }
        if (提示猎头没材料 != null)
        {
            提示猎头没材料.SetActive(false);
        }
        if (提示没钻石1 != null)
        {
            提示没钻石1.SetActive(false);
        }
        if (提示没钻石2 != null)
        {
            提示没钻石2.SetActive(false);
        }
        if (活动提示框 != null)
        {
            活动提示框.SetActive(false);
        }
        if (佣兵市场UI != null)
        {
            佣兵市场UI.SetActive(false);
        }
        保存招募页面状态(招募页面类型.幸运集市);
        try { 新手引导管理器.Instance?.打开招募幸运市集完成(); } catch { }
    }

    /// <summary>
    /// Refreshes pool visibility first, so the check below matches what is shown. With no pool
    /// available it delegates to 打开幸运集市ui, which also records that page. With no panel at all, it
    /// only shows a tip.
    /// </summary>
    public void 打开活动ui()
    {
        刷新活动入口与卡池显示();
        if (活动面板UI == null)
        {
            显示招募提示("", true);
            return;
        }
        bool 池1可用 = 活动皮肤池应显示(活动皮肤池1);
        bool 池2可用 = 活动皮肤池应显示(活动皮肤池2);
        bool 池3可用 = 活动皮肤池应显示(活动皮肤池3);
        if (!池1可用 && !池2可用 && !池3可用)
        {
            // 活动池均不可用时，回退到幸运集市。
            打开幸运集市ui();
            return;
        }
        活动面板UI.SetActive(true);
        if (幸运集市UI != null)
        {
            幸运集市UI.SetActive(false);
        }
        if (佣兵市场UI != null)
        {
            佣兵市场UI.SetActive(false);
        }
        if (提示猎头没材料 != null)
        {
            提示猎头没材料.SetActive(false);
        }
        if (提示没钻石1 != null)
        {
            提示没钻石1.SetActive(false);
        }
        if (提示没钻石2 != null)
        {
            提示没钻石2.SetActive(false);
        }
        if (活动提示框 != null)
        {
            活动提示框.SetActive(false);
        }
        刷新活动概率说明文本();
        保存招募页面状态(招募页面类型.活动);
    }

    public void click_幸运集市()
    {
        声音.Instance.播放UI按钮();
        打开幸运集市ui();
    }

    /// <summary>
    /// Toggles 10x mode and saves it at once, so the setting survives leaving the screen. The flag
    /// is read only by the forge draw methods.
    /// </summary>
    public void click_购买10倍()
    {
        声音.Instance.播放UI按钮();
        _购买10倍已开启 = !_购买10倍已开启;
        var 当前存档 = 层级.Instance?.存档?.获取当前玩家存档类();
        if (当前存档 != null)
        {
            当前存档.招募_购买10倍已开启 = _购买10倍已开启;
            层级.Instance.存档.保存游戏();
        }
        刷新购买10倍UI();
    }

    private void 刷新购买10倍UI()
    {
        if (幸运集市_购买10倍_勾 != null)
        {
            幸运集市_购买10倍_勾.SetActive(_购买10倍已开启);
        }
    }

    public void click_佣兵市场()
    {
        声音.Instance.播放UI按钮();
        打开佣兵市场ui();
    }

    /// <summary>
    /// Single résumé hire, refused while a hire frame or the loading frame is open. The roster
    /// count (玩家层 + 复活区 + 待战区 children) must be below the cap from the 招募 component on
    /// 层级.Instance.招募UI, and 5 简历 must be available. Only after they are deducted is the tutorial
    /// told and the loading frame started in single mode.
    /// </summary>
    public void 点击简历招募()
    {
        if (层级.Instance.招募角色框.activeSelf || 层级.Instance.招募读条框.activeSelf)
        {
            return;
        }
        声音.Instance.播放UI按钮();
        招募 角色刷新 = 层级.Instance.招募UI.GetComponent<招募>();

        // 检查空位
        int 总人数上限 = 角色刷新.获取总人数();
        if (层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount + 层级.Instance.待战区.childCount >= 总人数上限)
        {
            提示猎头没材料.SetActive(true);
            TextMeshProUGUI tmp = 提示猎头没材料.GetComponent<TextMeshProUGUI>();
            tmp.text = I2.Loc.LocalizationManager.GetTranslation("招募_人数已满");
            return;
        }

        // 简历校验并扣除成功后，才标记“完成高品质佣兵抽取”（便于触发下一任务）
        资源UI 资源 = GamePlay.Instance != null ? GamePlay.Instance.资源 : null;
        if (资源 == null || 资源.判断是否有足够(5, 资源UI.资源类型.简历) == false)
        {
            提示猎头没材料.SetActive(true);
            TextMeshProUGUI tmp = 提示猎头没材料.GetComponent<TextMeshProUGUI>();
            tmp.text = I2.Loc.LocalizationManager.GetTranslation("招募_简历不足");
            return;
        }
        资源.扣减资源(5, 资源UI.资源类型.简历);
        资源.刷新资源();

        try { 新手引导管理器.Instance?.抽取高品质佣兵完成(); } catch { }

        层级.Instance.招募三连简历模式 = false;
        层级.Instance.招募读条框.SetActive(true);
    }

    /// <summary>
    /// Triple hire. It is also refused while the second or third hire frame is open. It costs 15
    /// 简历, reports three high-quality hires to the tutorial and starts the loading frame in triple
    /// mode.
    /// </summary>
    public void 点击简历三连招募()
    {
        if (层级.Instance.招募角色框.activeSelf || 层级.Instance.招募角色框2.activeSelf || 层级.Instance.招募角色框3.activeSelf || 层级.Instance.招募读条框.activeSelf)
        {
            return;
        }
        声音.Instance.播放UI按钮();
        招募 角色刷新 = 层级.Instance.招募UI.GetComponent<招募>();

        // 检查空位
        int 总人数上限 = 角色刷新.获取总人数();
        if (层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount + 层级.Instance.待战区.childCount >= 总人数上限)
        {
            提示猎头没材料.SetActive(true);
            TextMeshProUGUI tmp = 提示猎头没材料.GetComponent<TextMeshProUGUI>();
            tmp.text = I2.Loc.LocalizationManager.GetTranslation("招募_人数已满");
            return;
        }

        // 三连简历校验并扣除成功后，才标记3次高品质佣兵抽取
        资源UI 资源 = GamePlay.Instance != null ? GamePlay.Instance.资源 : null;
        if (资源 == null || 资源.判断是否有足够(15, 资源UI.资源类型.简历) == false)
        {
            提示猎头没材料.SetActive(true);
            TextMeshProUGUI tmp = 提示猎头没材料.GetComponent<TextMeshProUGUI>();
            tmp.text = I2.Loc.LocalizationManager.GetTranslation("招募_简历不足");
            return;
        }
        资源.扣减资源(15, 资源UI.资源类型.简历);
        资源.刷新资源();

        try
        {
            var mgr = 新手引导管理器.Instance;
            if (mgr != null)
            {
                // 三连简历=3次高品质佣兵抽取
                mgr.抽取高品质佣兵完成();
                mgr.抽取高品质佣兵完成();
                mgr.抽取高品质佣兵完成();
            }
        }
        catch { }

        层级.Instance.招募三连简历模式 = true;
        层级.Instance.招募读条框.SetActive(true);
    }

    /// <summary>
    /// The header count here adds only 玩家层 and 待战区 children: 4 active and 1 waiting against a cap
    /// of 7 shows '5/7'. The candidate cards are then refreshed.
    /// </summary>
    public void 打开佣兵市场ui()
    {
        if (佣兵市场UI != null)
        {
            佣兵市场UI.SetActive(true);
        }
        if (幸运集市UI != null)
        {
            幸运集市UI.SetActive(false);
        }
        if (活动面板UI != null)
        {
            活动面板UI.SetActive(false);
        }
        保存招募页面状态(招募页面类型.佣兵市场);
        int 总人数上限 = 获取总人数();
        int 当前人数 = 0;
        if (层级.Instance?.玩家层 != null)
        {
            当前人数 += 层级.Instance.玩家层.childCount;
        }
        if (层级.Instance?.待战区 != null)
        {
            当前人数 += 层级.Instance.待战区.childCount;
        }
        if (人员文本 != null)
        {
            人员文本.text = 当前人数.ToString() + "/" + 总人数上限.ToString();
        }
        刷新页面();
    }

    /// <summary>
    /// Whenever the screen is enabled, 10x mode is reloaded from the save (off when there is no
    /// save) and the last page is reopened: activity first, then lucky market, else the mercenary
    /// market. Opening the activity page may itself fall back to the lucky market.
    /// </summary>
    public void OnEnable()
    {
        var 当前存档 = 层级.Instance?.存档?.获取当前玩家存档类();
        _购买10倍已开启 = 当前存档 != null ? 当前存档.招募_购买10倍已开启 : false;
        刷新购买10倍UI();
        刷新活动概率说明文本();
        if (当前存档 != null && 当前存档.招募_上次在活动面板)
        {
            打开活动ui();
        }
        else if (当前存档 != null && 当前存档.招募_上次在幸运集市)
        {
            打开幸运集市ui();
        }
        else
        {
            // 默认进入佣兵市场并初始化数据
            打开佣兵市场ui();
        }
    }

    /// <summary>
    /// Writes the two page flags and saves only when they differ from the stored values, so
    /// reopening the same page does not save.
    /// </summary>
    private void 保存招募页面状态(招募页面类型 页面类型)
    {
        var 当前存档对象 = 层级.Instance?.存档?.获取当前玩家存档类();
        if (当前存档对象 != null)
        {
            bool 幸运成立 = 页面类型 == 招募页面类型.幸运集市;
            bool 活动成立 = 页面类型 == 招募页面类型.活动;
            if (当前存档对象.招募_上次在幸运集市 != 幸运成立 || 当前存档对象.招募_上次在活动面板 != 活动成立)
            {
                当前存档对象.招募_上次在幸运集市 = 幸运成立;
                当前存档对象.招募_上次在活动面板 = 活动成立;
                层级.Instance.存档.保存游戏();
            }
        }
    }

    /// <summary>
    /// Reroll for 200 + 200 × 当前刷新次数 gold. After paying, the animator is put into '闲置' and
    /// triggered with '摇一摇', three new candidates are rolled, the counter rises and the displayed
    /// next price updates, from 200 to 400 after the first reroll. Without enough gold nothing
    /// happens.
    /// </summary>
    public void Click_骰子()
    {
        int 刷新消耗 = 当前刷新次数 * 200 + 200;
        var gamePlay = GamePlay.Instance;
        if (gamePlay.检查金币余额(刷新消耗))
        {
            gamePlay.减少金币(刷新消耗);
            ani.Play("闲置");
            ani.SetTrigger("摇一摇");
            刷新初始角色();
            当前刷新次数++;
            刷新消耗 = 当前刷新次数 * 200 + 200;
            消耗文本.text = 刷新消耗.ToString();
            刷新页面();
        }
    }

    /// <summary>
    /// Hover tip for the roster cap. It shows the next adventure-level milestone from 获取下一个冒险等级
    /// with a '+1' line, and shows nothing once that milestone would be 100.
    /// </summary>
    public void 进入人数()
    {
        int 下一个等级 = 获取下一个冒险等级();
        if (下一个等级 < 100)
        {
            提示框.SetActive(true);
            提示文本.text = I2.Loc.LocalizationManager.GetTranslation("技能提示_下一次提升") + "\n " + 
                          I2.Loc.LocalizationManager.GetTranslation("通用_冒险等级") + 下一个等级.ToString() + "\n " + 
                          I2.Loc.LocalizationManager.GetTranslation("雇佣_佣兵总数") + "+1";
        }
    }
    public void 离开人数()
    {
        提示框.SetActive(false);
    }
    /// <summary>
    /// Redraws the three candidate cards from 新角色0–2. Each slot has its own try/catch, so a broken
    /// candidate is logged while the other slots still refresh. Slot i needs 容器 to have more than i
    /// children.
    /// </summary>
    public void 刷新页面()
    {
        // 安全检查
        try
        {
            
            // 刷新第一个角色选项
            if (新角色0 != null && 容器 != null && 容器.childCount > 0)
            {
                try
                {
                    character 角色0 = 新角色0.GetComponent<character>();
                    if (角色0 != null)
                    {
                        刷新单个选项(容器.GetChild(0), 角色0);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[招募] 刷新角色0失败: {e.Message}");
                
                }
            }
            
            // 刷新第二个角色选项
            if (新角色1 != null && 容器 != null && 容器.childCount > 1)
            {
                try
                {
                    character 角色1 = 新角色1.GetComponent<character>();
                    if (角色1 != null)
                    {
                        刷新单个选项(容器.GetChild(1), 角色1);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[招募] 刷新角色1失败: {e.Message}");
                }
            }
            
            // 刷新第三个角色选项
            if (新角色2 != null && 容器 != null && 容器.childCount > 2)
            {
                try
                {
                    character 角色2 = 新角色2.GetComponent<character>();
                    if (角色2 != null)
                    {
                        刷新单个选项(容器.GetChild(2), 角色2);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[招募] 刷新角色2失败: {e.Message}");
                }
            }

            // 更新消耗文本
            try
            {
                int 刷新消耗 = 当前刷新次数 * 200 + 200;
                if (消耗文本 != null)
                {
                    消耗文本.text = 刷新消耗.ToString();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[招募] 更新消耗文本失败: {e.Message}");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[招募] 刷新页面严重失败: {e.Message}");
        }
    }
    /// <summary>
    /// Fills one candidate card from a character, using fixed child indices. The name gets a
    /// rich-text colour tag for quality 1–7, and unknown qualities share quality 7's tag. Skill
    /// icons are rebuilt from 普攻 plus any 战技, 终结技 and 被动技能. The price is recomputed for the current
    /// roster. In non-正式 versions, 炼金术士, 武僧 and 守墓人 cards are locked, with the price hidden and the
    /// '测试_解锁' text shown.
    /// </summary>
    public void 刷新单个选项(Transform 列表项, character 角色)
    {
        角色.GetComponent<CapsuleCollider2D>().isTrigger = true;
        列表项.GetChild(2).GetComponent<TextMeshProUGUI>().text = 角色.Cname;
        TextMeshProUGUI 角色名字 = 列表项.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
        switch (角色.品质)
        {
            case 1:
                角色名字.text = "<color=#FFFFFF>" + 角色.Cname + "</color>";
                break;
            case 2:
                角色名字.text = "<color=#ADF354>" + 角色.Cname + "</color>";
                break;
            case 3:
                角色名字.text = "<color=#A0E2FF>" + 角色.Cname + "</color>";
                break;
            case 4:
                角色名字.text = "<color=#EEC9F9>" + 角色.Cname + "</color>";
                break;
            case 5:
                角色名字.text = "<color=#F5C24D>" + 角色.Cname + "</color>";
                break;
            case 6:
                角色名字.text = "<color=#FF6266>" + 角色.Cname + "</color>";
                break;
            case 7:
                角色名字.text = "<color=#FF00CF>" + 角色.Cname + "</color>";
                break;
            default:
                角色名字.text = "<color=#FF00CF>" + 角色.Cname + "</color>";
                break;
        }
        列表项.GetComponent<创建角色预制体>().角色 = 角色.gameObject;
        GamePlay.Instance.显示角色属性(列表项.transform.GetChild(3).GetChild(1), 角色);
        列表项.transform.GetChild(3).GetChild(3).GetComponent<TextMeshProUGUI>().text = 角色.maxhp.ToString();
        列表项.transform.GetChild(3).GetChild(4).GetComponent<TextMeshProUGUI>().text = 角色.maxmp.ToString();
        if (列表项.transform.GetChild(4).childCount > 0)
        {
            foreach (Transform 子物体 in 列表项.transform.GetChild(4))
            {
                Destroy(子物体.gameObject);
            }
        }
        创建技能图标(列表项.transform.GetChild(4), 角色.普攻.gameObject);
        if (角色.战技)
        {
            创建技能图标(列表项.transform.GetChild(4), 角色.战技.gameObject);
        }
        if (角色.终结技)
        {
            创建技能图标(列表项.transform.GetChild(4), 角色.终结技.gameObject);
        }
        if (角色.被动技能)
        {
            创建技能图标(列表项.transform.GetChild(4), 角色.被动技能.gameObject);
        }
        列表项.GetComponent<创建角色预制体>().价格 = 获取价格(角色);
        列表项.GetComponent<创建角色预制体>().价格文本.text = GamePlay.Instance.获取符号法显示文本(列表项.GetComponent<创建角色预制体>().价格);
        string 翻译的职业名称 = I2.Loc.LocalizationManager.GetTranslation("职业_" + 角色.角色职业.ToString());
        列表项.GetChild(7).GetComponent<TextMeshProUGUI>().text = 翻译的职业名称;
        列表项.GetChild(7).GetComponent<职业文本>().职业 = 角色.角色职业;
        列表项.GetChild(8).GetComponent<Image>().sprite = 层级.Instance.获取图标(角色.角色职业);
        // 新职业解锁标识
        列表项.GetChild(9).gameObject.SetActive(false);
        列表项.GetChild(10).GetChild(0).GetComponent<TextMeshProUGUI>().text = 角色.level.ToString();

        列表项.transform.GetChild(6).GetChild(0).gameObject.SetActive(true);
        列表项.transform.GetChild(6).GetChild(1).gameObject.SetActive(true);   // 价格
        列表项.transform.GetChild(6).GetChild(2).gameObject.SetActive(false);

        // Compares against the price just stored on 创建角色预制体, so the sprite matches the price
        // shown.
        if (列表项.GetComponent<创建角色预制体>().价格 <= GamePlay.Instance.金币)
        {
            列表项.transform.GetChild(6).GetComponent<Image>().sprite = 允许购买;
        }
        else
        {
            列表项.transform.GetChild(6).GetComponent<Image>().sprite = 不允许购买;
        }

        // 只在非正式版本时显示新职业解锁文本
        if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式)
        {
            var 职业 = 角色.角色职业;
            bool 是新职业 = (职业 == character.职业.炼金术士 || 职业 == character.职业.武僧 || 职业 == character.职业.守墓人);
            if (是新职业)
            {
                列表项.transform.GetChild(9).gameObject.SetActive(true);
                // 不可购买底
                列表项.transform.GetChild(6).GetComponent<Image>().sprite = 不允许购买;
                // 隐藏价格与资源
                列表项.transform.GetChild(6).GetChild(0).gameObject.SetActive(false);
                列表项.transform.GetChild(6).GetChild(1).gameObject.SetActive(false);
                列表项.transform.GetChild(6).GetChild(2).gameObject.SetActive(true);
                var tmp = 列表项.transform.GetChild(6).GetChild(2).GetComponent<TextMeshProUGUI>();
                tmp.text = I2.Loc.LocalizationManager.GetTranslation("测试_解锁");
            }
        }
    }
    /// <summary>
    /// Adds a skill icon to the container. An object with SkillBase supplies its icon and 技能名; any
    /// other object must carry 被动技能, which supplies its icon and 技能名字.
    /// </summary>
    public void 创建技能图标(Transform 容器, GameObject 技能)
    {
        GameObject 图标 = Instantiate(层级.Instance.新角色UI技能图标, 容器);
        技能图标UI 技能图标UI组件 = 图标.GetComponent<技能图标UI>();
        技能图标UI组件.对应技能 = 技能;
        if (技能.GetComponent<SkillBase>())
        {
            图标.transform.GetChild(0).GetComponent<Image>().sprite = 技能.GetComponent<SkillBase>().icon;
            string 翻译的文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<SkillBase>().技能名);
            图标.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 翻译的文本;
        }
        else
        {
            图标.transform.GetChild(0).GetComponent<Image>().sprite = 技能.GetComponent<被动技能>().icon;
            string 翻译的文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<被动技能>().技能名字);
            图标.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 翻译的文本;
        }
    }

    /// <summary>
    /// 刷新初始角色
    /// </summary>
    public void 刷新初始角色()
    {
        // Rerolls all three candidates. Each slot falls back to a default warrior when it fails on
        // its own. If something outside those guards fails, 紧急恢复招募系统 resets the reroll counter and
        // rebuilds all three defaults.
        try
        {
            安全创建随机角色项(0);
            安全创建随机角色项(1);
            安全创建随机角色项(2);
            
            // 更新显示
            try
            {
                刷新页面();
            }
            catch (Exception e)
            {
                Debug.LogError($"[招募] 刷新页面失败: {e.Message}");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[招募] 刷新初始角色失败: {e.Message}");
            
            // 备用方案：创建一个默认的角色，至少不会让商店看起来是空的
            try
            {
                紧急恢复招募系统();
            }
            catch (Exception innerEx)
            {
                Debug.LogError($"[招募] 紧急恢复也失败: {innerEx.Message}");
            }
        }
    }

    /// <summary>
    /// 安全创建角色项 - 包含错误处理
    /// </summary>
    private void 安全创建随机角色项(int 序号)
    {
        try
        {
            创建随机角色项(序号);
        }
        catch (Exception e)
        {
            Debug.LogError($"[招募] 创建角色项 {序号} 失败: {e.Message}");
            
            // 创建一个基础的占位符，避免UI显示为空
            try
            {
                创建默认角色项(序号);
            }
            catch (Exception innerEx)
            {
                Debug.LogError($"[招募] 创建默认角色项 {序号} 也失败: {innerEx.Message}");
            }
        }
    }

    /// <summary>
    /// 创建默认角色项 - 作为备用方案
    /// </summary>
    private void 创建默认角色项(int 序号)
    {
        // Fallback candidate: clears the slot's portrait area and spawns the first 战士 portrait at
        // level 1. The slot field is reassigned only when the portrait has a character component.
        Debug.Log($"[招募] 创建默认角色项 {序号}");
        
        // Slot indices beyond 容器's children are skipped with an error log.
        if (容器 == null || 序号 >= 容器.childCount)
        {
            Debug.LogError($"[招募] 容器无效或序号超出范围: {序号}");
            return;
        }

        try
        {
            // 清理立绘区域
            Transform 立绘区 = 容器.GetChild(序号).GetChild(1);
            if (立绘区.childCount > 0)
            {
                foreach (Transform 子物体 in 立绘区)
                {
                    if (子物体 != null)
                    {
                        Destroy(子物体.gameObject);
                    }
                }
            }

            // 创建简单的战士作为默认角色
            if (层级.Instance?.角色表?.战士立绘表 != null && 层级.Instance.角色表.战士立绘表.Count > 0)
            {
                GameObject 战士立绘 = Instantiate(层级.Instance.角色表.战士立绘表[0], 立绘区);
                战士立绘.transform.localPosition = Vector3.zero;
                战士立绘.transform.localScale = Vector3.one;

                character 战士角色 = 战士立绘.GetComponent<character>();
                if (战士角色 != null)
                {
                    战士角色.角色职业 = character.职业.战士;
                    战士角色.初始化属性();
                    战士角色.level = 1;
                    战士角色.根据等级计算属性();

                    // 根据序号分配到对应的角色引用
                    switch (序号)
                    {
                        case 0: 新角色0 = 战士立绘; break;
                        case 1: 新角色1 = 战士立绘; break;
                        case 2: 新角色2 = 战士立绘; break;
                    }
                }

                Debug.Log($"[招募] 默认角色项 {序号} 创建成功");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[招募] 创建默认角色项 {序号} 异常: {e.Message}");
        }
    }

    /// <summary>
    /// 紧急恢复招募系统
    /// </summary>
    private void 紧急恢复招募系统()
    {
        // Resets the reroll price to its base, then fills all three slots with default warriors,
        // each slot guarded on its own.
        Debug.Log("[招募] 执行紧急恢复");
        
        try
        {
            // 重置状态
            当前刷新次数 = 0;
            当前刷新次数 = 0;
            
            // 为每个位置创建默认角色
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    创建默认角色项(i);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[招募] 紧急恢复创建角色 {i} 失败: {e.Message}");
                }
            }
            
            Debug.Log("[招募] 紧急恢复完成");
        }
        catch (Exception e)
        {
            Debug.LogError($"[招募] 紧急恢复异常: {e.Message}");
        }
    }

    /// <summary>
    /// The countdown text is rebuilt every frame from GamePlay's current day, hour, minute and
    /// second.
    /// </summary>
    private void Update()
    {
        刷新时间();
    }

    /// <summary>
    /// Next adventure level that the roster-cap tip announces: 5, 10, 15, 20, 25, 35, 45, 55, 70,
    /// 90, then 100. For example, level 27 returns 35.
    /// </summary>
    public int 获取下一个冒险等级()
    {
        int 当前等级 = GamePlay.Instance.冒险等级;
        
        if (当前等级 < 5) return 5;
        if (当前等级 >= 5 && 当前等级 < 10) return 10;
        if (当前等级 >= 10 && 当前等级 < 15) return 15;
        if (当前等级 >= 15 && 当前等级 < 20) return 20;
        if (当前等级 >= 20 && 当前等级 < 25) return 25;
        if (当前等级 >= 25 && 当前等级 < 35) return 35;
        if (当前等级 >= 35 && 当前等级 < 45) return 45;
        if (当前等级 >= 45 && 当前等级 < 55) return 55;
        if (当前等级 >= 55 && 当前等级 < 70) return 70;
        if (当前等级 >= 70 && 当前等级 < 90) return 90;
        return 100;
    }

    /// <summary>
    /// Roster cap: 3 plus half the adventure level rounded down, capped at 100. Level 9 gives 3 + 4
    /// = 7; the cap of 100 is reached from level 194.
    /// </summary>
    public int 获取总人数()
    {
        int 等级 = GamePlay.Instance.冒险等级;
        int 总数 = 3 + (等级 / 2);
        return Mathf.Min(总数, 100);
    }

    public void 刷新时间()
    {
        刷新文本.text = 
            I2.Loc.LocalizationManager.GetTranslation("雇佣_剩余时间") + "：" +
            GamePlay.Instance.当前天.ToString() +
            I2.Loc.LocalizationManager.GetTranslation("雇佣_天") +
            " / " +
            GamePlay.Instance.当前时.ToString() +
            I2.Loc.LocalizationManager.GetTranslation("雇佣_时") +
            " / " +
            GamePlay.Instance.当前分.ToString() +
            I2.Loc.LocalizationManager.GetTranslation("雇佣_分") +
            " / " +
            GamePlay.Instance.当前秒.ToString() +
            I2.Loc.LocalizationManager.GetTranslation("雇佣_秒");
    }

    /// <summary>
    /// Rolls one candidate into slot 序号. Old portrait and skill icons are cleared, and a portrait
    /// is picked from the first 获取立绘最大值 entries of the class's table, with a kinematic body and
    /// zero gravity. The character then gets a new ID, class, portrait index, quality, level 1 and
    /// stats. It always gets a basic attack, and either one 战技 or one 被动, each with a one-in-three
    /// chance.
    /// </summary>
    public void 创建随机角色项(int 序号)
    {
        var 角色预制 = 容器.GetChild(序号).GetComponent<创建角色预制体>();
        角色预制.普攻 = null;
        角色预制.战技 = null;
        角色预制.被动 = null;
        // Int Random.Range excludes the upper bound: 0–7 here, and 0–4 in other versions, which
        // leaves out 守墓人, 炼金术士 and 武僧.
        int 职业索引 = UnityEngine.Random.Range(0, 8);
        if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式)
        {
            职业索引 = UnityEngine.Random.Range(0, 5);
        }
        List<GameObject> 使用的立绘表 = new List<GameObject>();
        character.职业 选择的职业 = character.职业.刺客;
        switch (职业索引)
        {
            case 0:
                使用的立绘表 = 层级.Instance.角色表.弓箭手立绘表;
                选择的职业 = character.职业.弓箭手;
                break;
            case 1:
                使用的立绘表 = 层级.Instance.角色表.法师立绘表;
                选择的职业 = character.职业.法师;
                break;
            case 2:
                使用的立绘表 = 层级.Instance.角色表.战士立绘表;
                选择的职业 = character.职业.战士;
                break;
            case 3:
                使用的立绘表 = 层级.Instance.角色表.牧师立绘表;
                选择的职业 = character.职业.牧师;
                break;
            case 4:
                使用的立绘表 = 层级.Instance.角色表.刺客立绘表;
                选择的职业 = character.职业.刺客;
                break;
            case 5:
                使用的立绘表 = 层级.Instance.角色表.守墓人立绘表;
                选择的职业 = character.职业.守墓人;
                break;
            case 6:
                使用的立绘表 = 层级.Instance.角色表.炼金术士立绘表;
                选择的职业 = character.职业.炼金术士;
                break;
            case 7:
                使用的立绘表 = 层级.Instance.角色表.武僧立绘表;
                选择的职业 = character.职业.武僧;
                break;
        }
        if (容器.GetChild(序号).GetChild(1).childCount > 0)
        {
            foreach (Transform 子物体 in 容器.GetChild(序号).GetChild(1))
            {
                Destroy(子物体.gameObject);
            }
        }
        if (容器.GetChild(序号).GetChild(4).childCount > 0)
        {

            foreach (Transform 子物体 in 容器.GetChild(序号).GetChild(4))
            {
                Destroy(子物体.gameObject);
            }
        }

        int 最大值 = 获取立绘最大值(选择的职业);
        // Limits the roll to the first 最大值 portraits; with 刺客默认最大值 = 4, only indices 0–3 of a
        // longer table are used.
        int 正数 = UnityEngine.Random.Range(0, 最大值);
        GameObject 角色图 = 角色预制.角色 = Instantiate(使用的立绘表[正数], 容器.GetChild(序号).GetChild(1));
        角色图.transform.localPosition = new UnityEngine.Vector3(0, 0, 0);
        角色图.transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        Rigidbody2D 角色刚体 = 角色图.GetComponent<Rigidbody2D>();
        角色刚体.gravityScale = 0f;
        角色刚体.bodyType = RigidbodyType2D.Kinematic;
        switch (序号)
        {
            case 0: 新角色0 = 角色图; break;
            case 1: 新角色1 = 角色图; break;
            case 2: 新角色2 = 角色图; break;
        }
        character 当前角色 = 角色图.GetComponent<character>();
        // ID generation failures are ignored, and the character keeps its existing ID.
        try { 当前角色.角色ID = 层级.Instance.存档.生成角色ID(); } catch { }
        当前角色.角色职业 = 选择的职业;
        // 绑定立绘所属类型，保证刷新状态快照时可按字典归类
        当前角色.立绘索引 = 正数;
        当前角色.立绘职业 = 选择的职业;
        当前角色.立绘职业已设置 = true;
        // 90% quality 1 and 10% quality 2; a rolled candidate never starts higher.
        if (UnityEngine.Random.Range(0f, 100f) < 90f)
        {
            当前角色.品质 = 1;
        }
        else
        {
            当前角色.品质 = 2;
        }
        当前角色.level = 1;
        当前角色.初始化属性();
        
        GamePlay.Instance.显示角色属性(容器.GetChild(序号).transform.GetChild(3).GetChild(1), 当前角色);
        TextMeshProUGUI 角色名字 = 容器.GetChild(序号).transform.GetChild(2).GetComponent<TextMeshProUGUI>();
        switch (当前角色.品质)
        {
            case 1:
                角色名字.text = "<color=#FFFFFF>" + 当前角色.Cname + "</color>";
                break;
            case 2:
                角色名字.text = "<color=#ADF354>" + 当前角色.Cname + "</color>";
                break;
            case 3:
                角色名字.text = "<color=#A0E2FF>" + 当前角色.Cname + "</color>";
                break;
            case 4:
                角色名字.text = "<color=#EEC9F9>" + 当前角色.Cname + "</color>";
                break;
            case 5:
                角色名字.text = "<color=#F5C24D>" + 当前角色.Cname + "</color>";
                break;
            case 6:
                角色名字.text = "<color=#FF6266>" + 当前角色.Cname + "</color>";
                break;
            case 7:
                角色名字.text = "<color=#FF00CF>" + 当前角色.Cname + "</color>";
                break;
            default:
                角色名字.text = "<color=#FF00CF>" + 当前角色.Cname + "</color>";
                break;
        }
        // 0 adds nothing extra, 1 adds a 战技 and 2 adds a 被动, each with probability 1/3.
        int 技能选择 = UnityEngine.Random.Range(0, 3);
        List<GameObject> 普攻技能列表 = 层级.Instance.技能管理器.获得技能表(选择的职业, "普通攻击");
        List<GameObject> 战技技能列表 = 层级.Instance.技能管理器.获得技能表(选择的职业, "战技");
        List<GameObject> 被动技能列表 = 层级.Instance.技能管理器.获得技能表(选择的职业, "被动技能");
        int 随机技能索引 = UnityEngine.Random.Range(0, 普攻技能列表.Count);
        GameObject 普攻技能 = 普攻技能列表[随机技能索引];
        GameObject 技能图标 = Instantiate(层级.Instance.新角色UI技能图标, 容器.GetChild(序号).GetChild(4));
        技能图标.transform.GetChild(0).GetComponent<Image>().sprite = 普攻技能.GetComponent<SkillBase>().icon;
        string 翻译的文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 普攻技能.GetComponent<SkillBase>().技能名);
        技能图标.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 翻译的文本;
        技能图标.GetComponent<技能图标UI>().对应技能 = 普攻技能;
        // The skill object taken from the manager's list gets this character as 释放者 and is
        // assigned directly; it is not instantiated.
        普攻技能.GetComponent<SkillBase>().释放者 = 当前角色;
        角色预制.普攻 = 普攻技能;
        当前角色.普攻 = 普攻技能.GetComponent<SkillBase>();
        if (技能选择 == 1)
        {
            int 战技随机索引 = UnityEngine.Random.Range(0, 战技技能列表.Count);
            GameObject 战技技能 = 战技技能列表[战技随机索引];
            GameObject 战技图标 = Instantiate(层级.Instance.新角色UI技能图标, 容器.GetChild(序号).GetChild(4));
            战技图标.transform.GetChild(0).GetComponent<Image>().sprite = 战技技能.GetComponent<SkillBase>().icon;
            string 战技翻译文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 战技技能.GetComponent<SkillBase>().技能名);
            战技图标.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 战技翻译文本;
            战技图标.GetComponent<技能图标UI>().对应技能 = 战技技能;
            角色预制.战技 = 战技技能;
            战技技能.GetComponent<SkillBase>().释放者 = 当前角色;
            当前角色.战技 = 战技技能.GetComponent<SkillBase>();
        }
        if (技能选择 == 2)
        {
            int 被动随机索引 = UnityEngine.Random.Range(0, 被动技能列表.Count);
            GameObject 被动技能对象 = 被动技能列表[被动随机索引];
            GameObject 被动图标 = Instantiate(层级.Instance.新角色UI技能图标, 容器.GetChild(序号).GetChild(4));
            被动图标.transform.GetChild(0).GetComponent<Image>().sprite = 被动技能对象.GetComponent<被动技能>().icon;
            string 被动翻译文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 被动技能对象.GetComponent<被动技能>().技能名字);
            被动图标.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 被动翻译文本;
            被动图标.GetComponent<技能图标UI>().对应技能 = 被动技能对象;
            角色预制.被动 = 被动技能对象;
            当前角色.被动技能 = 被动技能对象.GetComponent<被动技能>();
        }
        string 翻译的职业名称 = I2.Loc.LocalizationManager.GetTranslation("职业_" + 选择的职业.ToString());
        容器.GetChild(序号).GetChild(7).GetComponent<TextMeshProUGUI>().text = 翻译的职业名称;
        容器.GetChild(序号).GetChild(7).GetComponent<职业文本>().职业 = 选择的职业;
        容器.GetChild(序号).GetChild(8).GetComponent<Image>().sprite = 层级.Instance.获取图标(选择的职业);
        // 新职业解锁标识
        容器.GetChild(序号).GetChild(9).gameObject.SetActive(false);
        // 非正式版时，按新职业切换解锁标识
        if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式)
        {
            bool 是新职业 = (选择的职业 == character.职业.炼金术士 || 选择的职业 == character.职业.武僧 || 选择的职业 == character.职业.守墓人);
            if (是新职业)
            {
                var 解锁标记 = 容器.GetChild(序号).transform.GetChild(9);
                解锁标记.gameObject.SetActive(true);
                容器.GetChild(序号).transform.GetChild(6).GetComponent<Image>().sprite = 容器.GetChild(序号).GetComponent<创建角色预制体>().不可以购买材质;
            }
            else
            {
                var 解锁标记 = 容器.GetChild(序号).transform.GetChild(9);
                解锁标记.gameObject.SetActive(false);
                容器.GetChild(序号).transform.GetChild(6).GetComponent<Image>().sprite = 容器.GetChild(序号).GetComponent<创建角色预制体>().不可以购买材质;
            }
        }
        // The price is fixed at roll time from the current roster; 刷新单个选项 recomputes it whenever
        // the page refreshes.
        角色预制.价格 = 获取价格(当前角色);
        角色预制.价格文本.text = GamePlay.Instance.获取符号法显示文本(角色预制.价格);
        角色预制.等级.text = 当前角色.level.ToString();
        // HP and MP start full, using the maxima set by 初始化属性.
        当前角色.true_hp = 当前角色.true_maxHP;
        当前角色.true_mp = 当前角色.true_maxMP;
    }
    /// <summary>
    /// Hire price from roster size (玩家层 + 待战区 + 复活区): 200 up to 1; 500 + 300 per member above 1 up
    /// to 3; 1500 + 500 above 3 up to 6; 3000 + 1000 above 6 up to 10; 7000 + 1500 above 10 up to
    /// 15; 14500 + 3000 above 15 below 20; 30000 from 20. Quality 2 or higher and each listed class
    /// multiply by 1.1. Example: 5 members, quality 2, 骑士 → 2500 × 1.1 × 1.1 = 3025. The result is
    /// clamped to 100–30000 and rounded.
    /// </summary>
    public int 获取价格(character 角色)
    {
        int 佣兵数量 = 层级.Instance.玩家层.childCount + 层级.Instance.待战区.childCount + 层级.Instance.复活区.childCount;
        float 基础价格;
        if (佣兵数量 <= 1) 基础价格 = 200f;
        else if (佣兵数量 <= 3) 基础价格 = 500f + (佣兵数量 - 1) * 300f;
        else if (佣兵数量 <= 6) 基础价格 = 1500f + (佣兵数量 - 3) * 500f;
        else if (佣兵数量 <= 10) 基础价格 = 3000f + (佣兵数量 - 6) * 1000f;
        else if (佣兵数量 <= 15) 基础价格 = 7000f + (佣兵数量 - 10) * 1500f;
        else if (佣兵数量 < 20) 基础价格 = 14500f + (佣兵数量 - 15) * 3000f;
        else 基础价格 = 30000f;
        float 品质系数 = 角色.品质 >= 2 ? 1.1f : 1f;
        float 职业倍率 = 1f;
        switch (角色.角色职业)
        {
            case character.职业.忍者:
            case character.职业.暗影猎手:
            case character.职业.死亡骑士:
            case character.职业.死灵法师:
            case character.职业.猎人:
            case character.职业.精灵游侠:
            case character.职业.狂战士:
            case character.职业.骑士:
            case character.职业.剑宗:
            case character.职业.气宗:
            case character.职业.冰法师:
            case character.职业.雷法师:
            case character.职业.发明家:
            case character.职业.火焰术士:
            case character.职业.主教:
            case character.职业.神眷者:
                职业倍率 = 1.1f;
                break;
        }
        float 计算值 = 基础价格 * 品质系数 * 职业倍率;
        return Mathf.RoundToInt(Mathf.Clamp(计算值, 100f, 30000f));
    }
    /// <summary>
    /// Portrait limit per class: the table's 默认最大值 when non-zero, otherwise the whole table.
    /// Classes not listed return 0.
    /// </summary>
    private int 获取立绘最大值(character.职业 职业)
    {
        int 最大值 = 0;
        switch (职业)
        {
            case character.职业.刺客:
                最大值 = 层级.Instance.角色表.刺客默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.刺客立绘表.Count;
                break;
            case character.职业.守墓人:
                最大值 = 层级.Instance.角色表.守墓人默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.守墓人立绘表.Count;
                break;
            case character.职业.弓箭手:
                最大值 = 层级.Instance.角色表.弓箭手默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.弓箭手立绘表.Count;
                break;
            case character.职业.战士:
                最大值 = 层级.Instance.角色表.战士默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.战士立绘表.Count;
                break;
            case character.职业.武僧:
                最大值 = 层级.Instance.角色表.武僧默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.武僧立绘表.Count;
                break;
            case character.职业.法师:
                最大值 = 层级.Instance.角色表.法师默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.法师立绘表.Count;
                break;
            case character.职业.炼金术士:
                最大值 = 层级.Instance.角色表.炼金术士默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.炼金术士立绘表.Count;
                break;
            case character.职业.牧师:
                最大值 = 层级.Instance.角色表.牧师默认最大值;
                if (最大值 == 0) 最大值 = 层级.Instance.角色表.牧师立绘表.Count;
                break;

        }
        return 最大值;
    }
}

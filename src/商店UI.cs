/*
 * Builds the shop's goods, blessing and skin tabs at runtime and switches between them. OnEnable
 * binds the auto-renew toggle once, then rebuilds whichever tab was last open. 切换Tab picks one of
 * two blessing modes. When the draw panel is absent or not in draw mode, the blessing tab shows
 * direct-sale cells inside the goods panel. Otherwise it shows 赐福面板. Goods, direct-sale and skin
 * cells are instantiated from prefabs and filtered by DLC ownership. All of them are placed by
 * hand in 布局网格. Direct-sale mode enlarges the scroll rect and the shop rect and turns off
 * scrolling, snapshotting the original values first. 恢复赐福容器 puts those values back when leaving
 * that mode or when the shop is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// 商店UI，包含商品Tab、赐福Tab（直售/抽卡） 和 皮肤Tab。
/// </summary>
public class 商店UI : MonoBehaviour
{
    // ===== Tab按钮 =====
    [Header("Tab按钮")]
    public UnityEngine.UI.Button Tab商品按钮;
    public UnityEngine.UI.Button Tab赐福按钮;
    public UnityEngine.UI.Button Tab皮肤按钮;

    public UnityEngine.UI.Image Tab商品高亮;
    public UnityEngine.UI.Image Tab赐福高亮;
    public UnityEngine.UI.Image Tab皮肤高亮;

    // ===== Tab内容容器 =====
    [Header("Tab面板")]
    public GameObject 商品面板;
    public GameObject 赐福面板;
    public GameObject 皮肤面板;

    // ===== 商品Tab =====
    [Header("商品Tab")]
    public Transform 商品容器;

    public GameObject 商品格预制体;

    public List<商店商品配置> 商品列表;

    // 商品格整体缩放倍率，1.5 = 放大 50%
    [Header("商品格布局")]
    [Tooltip("商品格整体缩放倍率，1.5=放大50%")]
    public float 商品格缩放 = 1.95f;

    /// <summary>
    /// The scale set here is multiplied by 0.9 in 初始化赐福商品Tab and again by 0.65 in layout. For
    /// example, 2.55 × 0.9 × 0.65 ≈ 1.49 is the final cell scale.
    /// </summary>
    [Tooltip("赐福直售格子缩放。<=0 时沿用商品格缩放")]
    public float 赐福格缩放 = 2.55f;

    /// <summary>
    /// Layout clamps this to at least 1, so 0 or a negative value gives a single column.
    /// </summary>
    [Tooltip("每行列数")]
    public int 每行列数   = 4;
    [Tooltip("格子间距")]
    public float 格间距X  = 18f;
    public float 格间距Y  = 18f;

    [Header("商品滚动")]
    public ScrollRect 商品滚动视图;
    public Scrollbar 商品滚动条;

    // ===== 赐福Tab =====
    [Header("赐福Tab")]
    public 赐福抽卡面板 抽卡面板;

    [Tooltip("直售模式下显示在赐福Tab的自动续费Toggle（挂在商品面板区域内）")]
    public UnityEngine.UI.Toggle 赐福直售_自动续费勾;

    [Tooltip("直售模式下的自动续费文本标签")]
    public TMPro.TextMeshProUGUI 赐福直售_自动续费文本;

    [Tooltip("直售模式下的续费价格文本")]
    public TMPro.TextMeshProUGUI 赐福直售_续费价格文本;

    /// <summary>
    /// Guards against adding a second listener each time OnEnable runs.
    /// </summary>
    private bool _续费勾事件已绑定 = false;

    // ===== 皮肤Tab =====
    [Header("皮肤Tab")]
    public Transform 皮肤容器;

    public GameObject 皮肤格预制体;

    public List<商店商品配置> 皮肤列表;

    [Header("皮肤滚动")]
    public ScrollRect 皮肤滚动视图;
    public Scrollbar 皮肤滚动条;

    // ===== 标题 =====
    [Header("标题文本")]
    public TMPro.TextMeshProUGUI 标题文本;

    /// <summary>
    /// Kept across disable, so reopening the shop returns to the last tab. Starts on 赐福.
    /// </summary>
    private 商店Tab _当前Tab = 商店Tab.赐福;

    /// <summary>
    /// Holds the 商店商品格 cells of the goods and direct-sale views. Skin cells are never added.
    /// </summary>
    private readonly List<商店商品格> _商品格列表 = new List<商店商品格>();
    /// <summary>
    /// Shared by all three tabs and cleared at the start of each rebuild. It is the item list
    /// handed to 布局网格.
    /// </summary>
    private readonly List<RectTransform> _当前布局项 = new List<RectTransform>();
    /// <summary>
    /// Reused buffer returned by 获取赐福商品列表. Each call clears it, so a previously returned list
    /// changes too.
    /// </summary>
    private readonly List<商店商品配置> _赐福商品缓存 = new List<商店商品配置>();
    /// <summary>
    /// True while the direct-sale enlargement is applied. The originals below are captured only
    /// when this is false, so repeated applies never overwrite them with enlarged values.
    /// </summary>
    private bool _赐福容器已改 = false;
    private Vector2 _赐福滚动原尺寸;
    private Vector2 _赐福滚动原位置;
    private Vector2 _赐福商店原尺寸;
    private bool _赐福滚动条原显示 = false;
    private bool _赐福遮罩原启用 = false;
    private ScrollRect _赐福滚动 = null;
    private Mask _赐福遮罩 = null;
    private Scrollbar _赐福滚动条 = null;

    public enum 商店Tab { 商品, 赐福, 皮肤 }

    void OnEnable()
    {
        // Binding happens before the tab rebuild, so the toggle shown by 刷新续费UI already has its
        // listener.
        绑定续费勾事件();
        // 每次打开商店都重新检测 DLC 并初始化，确保新购入的 DLC 内容可见
        切换Tab(_当前Tab);
    }

    /// <summary>
    /// The listener writes the new state to GamePlay and to the current save, then saves. Any
    /// exception from the save path is swallowed, so the in-memory value still changes.
    /// </summary>
    private void 绑定续费勾事件()
    {
        if (_续费勾事件已绑定 || 赐福直售_自动续费勾 == null) return;
        _续费勾事件已绑定 = true;

        赐福直售_自动续费勾.onValueChanged.AddListener((isOn) =>
        {
            if (GamePlay.Instance != null) GamePlay.Instance.自动续费赐福 = isOn;

            // 持久化到存档
            try
            {
                var sd = 层级.Instance?.存档?.获取当前玩家存档类();
                if (sd != null) sd.自动续费赐福 = isOn;
                层级.Instance?.存档?.保存游戏();
            }
            catch { }
        });
    }

    // ===== Tab按钮 =====
    public void click_切换商品Tab()  { 声音.Instance?.播放UI按钮(); 切换Tab(商店Tab.商品); }
    public void click_切换赐福Tab()  { 声音.Instance?.播放UI按钮(); 切换Tab(商店Tab.赐福); }
    public void click_切换皮肤Tab()  { 声音.Instance?.播放UI按钮(); 切换Tab(商店Tab.皮肤); }

    /// <summary>
    /// Each tab switch destroys and recreates that tab's cells; nothing is cached between switches.
    /// </summary>
    private void 切换Tab(商店Tab tab)
    {
        _当前Tab = tab;

        bool 显示赐福直售 = tab == 商店Tab.赐福
            && (抽卡面板 == null || !抽卡面板.启用抽卡模式);

        // Restoring first means the goods and skin tabs lay out against the original scroll rect
        // and shop sizes, not the enlarged ones.
        if (!显示赐福直售) 恢复赐福容器();
        设置续费组件显示(显示赐福直售);
        // The goods panel owns 商品容器, so it stays visible both for the goods tab and for blessing
        // direct-sale.
        if (商品面板 != null) 商品面板.SetActive(tab == 商店Tab.商品 || 显示赐福直售);
        if (赐福面板 != null) 赐福面板.SetActive(tab == 商店Tab.赐福 && !显示赐福直售);
        if (皮肤面板 != null) 皮肤面板.SetActive(tab == 商店Tab.皮肤);
        刷新Tab高亮();

        switch (tab)
        {
            case 商店Tab.商品: 初始化商品Tab(); break;
            // In draw mode nothing is rebuilt here; only 赐福面板 is shown.
            case 商店Tab.赐福: if (显示赐福直售) 初始化赐福商品Tab(); break;
            case 商店Tab.皮肤: 初始化皮肤Tab(); break;
        }
    }

    /// <summary>
    /// The active tab's highlight is tinted warm yellow and the others light grey.
    /// </summary>
    private void 刷新Tab高亮()
    {
        Color 亮 = new Color(1f, 0.9f, 0.4f);
        Color 暗 = new Color(0.8f, 0.8f, 0.8f);

        if (Tab商品高亮 != null) Tab商品高亮.color = (_当前Tab == 商店Tab.商品) ? 亮 : 暗;
        if (Tab赐福高亮 != null) Tab赐福高亮.color = (_当前Tab == 商店Tab.赐福) ? 亮 : 暗;
        if (Tab皮肤高亮 != null) Tab皮肤高亮.color = (_当前Tab == 商店Tab.皮肤) ? 亮 : 暗;
    }

    // ===== 商品Tab =====
    private void 初始化商品Tab()
    {
        if (商品容器 == null || 商品格预制体 == null) return;

        清空容器(商品容器);
        _商品格列表.Clear();
        _当前布局项.Clear();
        if (商品列表 == null) return;

        foreach (var cfg in 商品列表)
        {
            if (cfg == null) continue;
            if (!通过DLC检测(cfg)) continue;
            // Items with 解锁冒险等级 of 0 or less are always listed. Others stay hidden until the
            // player's 冒险等级 reaches that value.
            if (cfg.解锁冒险等级 > 0 && GamePlay.Instance.冒险等级 < cfg.解锁冒险等级) continue;

            var go  = Instantiate(商品格预制体, 商品容器);
            var cell = go.GetComponent<商店商品格>();
            if (cell != null) { cell.初始化(cfg, this); _商品格列表.Add(cell); }

            // A prefab without 商店商品格 is still added to the layout, just not initialised.
            _当前布局项.Add(go.GetComponent<RectTransform>());
        }

        布局网格(商品容器, _当前布局项);
        刷新滚动组件(商品容器 as RectTransform, ref 商品滚动视图, ref 商品滚动条);
    }

    private void 初始化赐福商品Tab()
    {
        if (商品容器 == null || 商品格预制体 == null) return;

        清空容器(商品容器);
        _商品格列表.Clear();
        _当前布局项.Clear();
        // Inspector entries come first, then Resources entries, sorted by asset name.
        var 赐福列表 = 获取赐福商品列表();
        if (赐福列表 == null || 赐福列表.Count == 0) return;

        foreach (var cfg in 赐福列表)
        {
            if (cfg == null) continue;
            if (!通过DLC检测(cfg)) continue;
            if (cfg.解锁冒险等级 > 0 && GamePlay.Instance.冒险等级 < cfg.解锁冒险等级) continue;
            var go = Instantiate(商品格预制体, 商品容器);
            var cell = go.GetComponent<商店商品格>();
            if (cell != null) { cell.初始化(cfg, this); _商品格列表.Add(cell); }
            _当前布局项.Add(go.GetComponent<RectTransform>());
        }

        // With the defaults this is 2.55 × 0.9 = 2.295. When 赐福格缩放 is 0 or less it becomes 1.95 ×
        // 0.9 = 1.755.
        float 格缩放 = (赐福格缩放 > 0f ? 赐福格缩放 : 商品格缩放) * 0.9f;
        // Example with a 148×180 cell, scale 2.295 × 0.65 ≈ 1.492, 4 columns and 6 items. Cells
        // are ≈220.8×268.5 in 2 rows, width ≈ 4×220.8+3×18 ≈ 937.1, height ≈ 2×268.5+18+36 ≈
        // 591.0.
        Vector2 网格尺寸 = 计算网格尺寸(_当前布局项.Count, 格缩放);
        // Runs before the width read below, so the container rect already reflects the enlarged
        // scroll rect.
        应用赐福无滚动容器(网格尺寸);

        var container = 商品容器 as RectTransform;
        float 可视宽度 = container != null ? container.rect.width : 网格尺寸.x;
        // Width never drops below the grid width, so startX in 布局网格 stays non-negative and the
        // first column is not clipped on the left.
        if (可视宽度 < 网格尺寸.x) 可视宽度 = 网格尺寸.x;
        布局网格(商品容器, _当前布局项, 格缩放, 可视宽度);
        刷新续费UI();
    }

    private void OnDisable()
    {
        // 商店关闭后必须恢复原容器，否则下一次打开会继续拿 ScrollRect 的 sizeDelta 计算布局。
        恢复赐福容器();
    }

    /// <summary>
    /// Re-evaluates visibility with the same rule as 切换Tab. SetIsOnWithoutNotify syncs the toggle
    /// without firing the save listener.
    /// </summary>
    private void 刷新续费UI()
    {
        设置续费组件显示(_当前Tab == 商店Tab.赐福
            && (抽卡面板 == null || !抽卡面板.启用抽卡模式));
        if (赐福直售_自动续费勾 == null) return;

        if (GamePlay.Instance != null)
            赐福直售_自动续费勾.SetIsOnWithoutNotify(GamePlay.Instance.自动续费赐福);

        if (赐福直售_自动续费文本 != null)
            赐福直售_自动续费文本.text = I2.Loc.LocalizationManager.GetTranslation("商店_自动续费赐福");

        if (赐福直售_续费价格文本 != null && GamePlay.Instance != null)
        {
            if (GamePlay.Instance.赐福 != GamePlay.全局赐福.无赐福)
            {
                // The price is looked up by casting the current blessing quality to 赐福抽卡面板.卡牌品质.
                // With no blessing the text is cleared.
                int 价格 = 赐福抽卡面板.获取续费价格(
                    (赐福抽卡面板.卡牌品质)GamePlay.Instance.赐福品质);
                赐福直售_续费价格文本.text = 家园系统.家园工具.格式化数字(价格);
            }
            else
            {
                赐福直售_续费价格文本.text = "";
            }
        }
    }

    private void 设置续费组件显示(bool 显示)
    {
        if (赐福直售_自动续费勾 != null)
            赐福直售_自动续费勾.gameObject.SetActive(显示);
        if (赐福直售_自动续费文本 != null)
            赐福直售_自动续费文本.gameObject.SetActive(显示);
        if (赐福直售_续费价格文本 != null)
            赐福直售_续费价格文本.gameObject.SetActive(显示);
    }

    /// <summary>
    /// Inspector entries are added without a duplicate check, while Resources entries are skipped
    /// when already present. The ordinal sort by asset name makes the final order independent of
    /// where entries came from.
    /// </summary>
    private List<商店商品配置> 获取赐福商品列表()
    {
        _赐福商品缓存.Clear();

        if (商品列表 != null)
        {
            foreach (var cfg in 商品列表)
            {
                if (是赐福商品配置(cfg)) _赐福商品缓存.Add(cfg);
            }
        }

        var resCfgs = Resources.LoadAll<商店商品配置>("商店/赐福商品配置");
        if (resCfgs != null)
        {
            foreach (var cfg in resCfgs)
            {
                if (cfg != null && 是赐福商品配置(cfg) && !_赐福商品缓存.Contains(cfg)) _赐福商品缓存.Add(cfg);
            }
        }

        _赐福商品缓存.Sort((a, b) => string.Compare(
            a != null ? a.name : "",
            b != null ? b.name : "",
            System.StringComparison.Ordinal));

        return _赐福商品缓存;
    }

    /// <summary>
    /// An entry counts as a blessing in any of three cases: its flag is set, it has a 赐福预制体, or its
    /// item prefab carries a 赐福base component.
    /// </summary>
    private static bool 是赐福商品配置(商店商品配置 cfg)
    {
        if (cfg == null) return false;
        if (cfg.是赐福商品 || cfg.赐福预制体 != null) return true;
        return cfg.物品预制体 != null && cfg.物品预制体.GetComponent<赐福base>() != null;
    }

    /// <summary>
    /// Non-DLC entries always pass. DLC entries fail when no detector instance exists. An empty or
    /// unparsable DLC_ID文本 leaves the id at 0. The name, key strings and prefab name are joined
    /// with "|" as the alias for the loose check.
    /// </summary>
    private static bool 通过DLC检测(商店商品配置 cfg)
    {
        if (cfg == null) return false;
        if (!cfg.是否是DLC商品) return true;

        var det = 增强SteamDLC检测器.确保实例();
        if (det == null) return false;

        uint dlcId = 0;
        if (!string.IsNullOrWhiteSpace(cfg.DLC_ID文本))
            uint.TryParse(cfg.DLC_ID文本, out dlcId);

        string alias = cfg.name + "|" + cfg.显示名Key + "|" + cfg.描述Key;
        if (cfg.物品预制体 != null)
            alias += "|" + cfg.物品预制体.name;

        return det.宽松检测DLC是否已购买(dlcId, alias);
    }

    // ===== 皮肤Tab =====
    private void 初始化皮肤Tab()
    {
        // Skin cells are laid out with the goods cell prefab's size and the shared column
        // settings.
        if (皮肤容器 == null || 皮肤格预制体 == null) return;

        清空容器(皮肤容器);
        _当前布局项.Clear();
        if (皮肤列表 == null) return;

        foreach (var cfg in 皮肤列表)
        {
            if (cfg == null) continue;
            if (!通过DLC检测(cfg)) continue;

            var go  = Instantiate(皮肤格预制体, 皮肤容器);
            var cell = go.GetComponent<商店商品格>();
            if (cell != null) cell.初始化(cfg, this);

            _当前布局项.Add(go.GetComponent<RectTransform>());
        }

        布局网格(皮肤容器, _当前布局项);
        刷新滚动组件(皮肤容器 as RectTransform, ref 皮肤滚动视图, ref 皮肤滚动条);
    }

    // ===== 容器滚动组件 =====
    private void 刷新滚动组件(RectTransform 内容, ref ScrollRect 滚动视图, ref Scrollbar 滚动条)
    {
        if (内容 == null) return;

        if (滚动视图 == null)
        {
            var scrolls = 内容.GetComponentsInParent<ScrollRect>(true);
            foreach (var scroll in scrolls)
            {
                if (scroll != null && scroll.content == 内容)
                {
                    滚动视图 = scroll;
                    break;
                }
            }

            if (滚动视图 == null && scrolls.Length > 0)
                滚动视图 = scrolls[0];
        }

        if (滚动视图 == null) return;

        if (滚动视图.content != 内容)
            滚动视图.content = 内容;

        if (滚动视图.viewport == null)
            滚动视图.viewport = 滚动视图.transform as RectTransform;

        // Forces vertical-only, clamped scrolling. A sensitivity of 0 or less becomes 30 when
        // zero, or its absolute value when negative.
        滚动视图.vertical = true;
        滚动视图.horizontal = false;
        滚动视图.movementType = ScrollRect.MovementType.Clamped;
        if (滚动视图.scrollSensitivity <= 0f)
            滚动视图.scrollSensitivity = 30f;
        else
            滚动视图.scrollSensitivity = Mathf.Abs(滚动视图.scrollSensitivity);

        if (滚动条 == null)
            滚动条 = 查找最佳垂直滚动条(滚动视图, 内容);

        if (滚动条 != null && 滚动视图.verticalScrollbar != 滚动条)
            滚动视图.verticalScrollbar = 滚动条;

        if (滚动条 != null && 滚动条.direction != Scrollbar.Direction.BottomToTop)
            滚动条.direction = Scrollbar.Direction.BottomToTop;

        // When the ScrollRect is its own viewport the scrollbar only auto-hides. Expanding the
        // viewport is reserved for a separate viewport rect.
        bool 使用自身视口 = 滚动视图.viewport == (滚动视图.transform as RectTransform);
        滚动视图.verticalScrollbarVisibility = 使用自身视口
            ? ScrollRect.ScrollbarVisibility.AutoHide
            : ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

        if (滚动视图.viewport != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(滚动视图.viewport);

        // A value of 1 scrolls to the top after each rebuild.
        滚动视图.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Search order is the assigned vertical scrollbar, then descendants, then the whole root
    /// hierarchy. Within each set a BottomToTop bar wins immediately; otherwise the first vertical
    /// bar found is returned.
    /// </summary>
    private static Scrollbar 查找最佳垂直滚动条(ScrollRect 滚动视图, RectTransform 内容)
    {
        if (滚动视图 == null) return null;

        if (滚动视图.verticalScrollbar != null)
            return 滚动视图.verticalScrollbar;

        Scrollbar fallback = null;
        foreach (var bar in 滚动视图.GetComponentsInChildren<Scrollbar>(true))
        {
            if (!是垂直滚动条(bar)) continue;
            if (bar.direction == Scrollbar.Direction.BottomToTop)
                return bar;
            if (fallback == null) fallback = bar;
        }

        if (fallback != null) return fallback;

        Transform root = 内容 != null ? 内容.root : 滚动视图.transform.root;
        if (root == null) return null;

        foreach (var bar in root.GetComponentsInChildren<Scrollbar>(true))
        {
            if (!是垂直滚动条(bar)) continue;
            if (bar.direction == Scrollbar.Direction.BottomToTop)
                return bar;
            if (fallback == null) fallback = bar;
        }

        return fallback;
    }

    private static bool 是垂直滚动条(Scrollbar 滚动条)
    {
        if (滚动条 == null) return false;
        return 滚动条.direction == Scrollbar.Direction.BottomToTop
            || 滚动条.direction == Scrollbar.Direction.TopToBottom;
    }

    /// <summary>
    /// Children are gathered first so the hierarchy is not altered mid-iteration. Destroy completes
    /// at frame end, which is why layout uses _当前布局项 rather than the container's children.
    /// </summary>
    private void 清空容器(Transform container)
    {
        var toDestroy = new List<GameObject>();
        foreach (Transform child in container)
            toDestroy.Add(child.gameObject);
        foreach (var go in toDestroy)
            Destroy(go);
    }

    /// <summary>
    /// Mirrors 布局网格's math, including one row gap of padding at top and bottom. Both must change
    /// together or the enlarged container will not match the placed cells.
    /// </summary>
    private Vector2 计算网格尺寸(int 数量, float 缩放覆盖)
    {
        if (数量 <= 0) return Vector2.zero;

        float 有效缩放 = (缩放覆盖 > 0f ? 缩放覆盖 : 商品格缩放) * 0.65f;
        Vector2 格尺寸 = 读取商品格原生尺寸();
        float 格W = 格尺寸.x * 有效缩放;
        float 格H = 格尺寸.y * 有效缩放;
        int 列数 = Mathf.Max(1, 每行列数);
        int 行数 = (数量 + 列数 - 1) / 列数;
        float 总宽 = 列数 * 格W + (列数 - 1) * 格间距X;
        float 总高 = 行数 * 格H + (行数 - 1) * 格间距Y + 格间距Y * 2f;
        return new Vector2(总宽, 总高);
    }

    /// <summary>
    /// Falls back to 148×180 when no prefab is set. sizeDelta matches the real size only when the
    /// prefab's anchors are not stretched.
    /// </summary>
    private Vector2 读取商品格原生尺寸()
    {
        Vector2 格尺寸 = new Vector2(148f, 180f);
        if (商品格预制体 != null)
        {
            var 格子Rt = 商品格预制体.GetComponent<RectTransform>();
            if (格子Rt != null) 格尺寸 = 格子Rt.sizeDelta;
        }
        return 格尺寸;
    }

    /// <summary>
    /// The originals are captured only once per enlargement, so 恢复赐福容器 can always return to the
    /// pre-direct-sale state.
    /// </summary>
    private void 应用赐福无滚动容器(Vector2 网格尺寸)
    {
        var content = 商品容器 as RectTransform;
        if (content == null) return;

        var scroll = 查找容器滚动(content);
        if (scroll == null) return;

        var scrollRt = scroll.GetComponent<RectTransform>();
        var shopRt = transform as RectTransform;
        if (!_赐福容器已改)
        {
            _赐福滚动原尺寸 = scrollRt.sizeDelta;
            _赐福滚动原位置 = scrollRt.anchoredPosition;
            _赐福商店原尺寸 = shopRt != null ? shopRt.sizeDelta : Vector2.zero;
            _赐福滚动 = scroll;
            _赐福遮罩 = scroll.viewport != null ? scroll.viewport.GetComponent<Mask>() : null;
            _赐福遮罩原启用 = _赐福遮罩 != null && _赐福遮罩.enabled;
            _赐福滚动条 = scroll.verticalScrollbar != null ? scroll.verticalScrollbar : 查找最佳垂直滚动条(scroll, content);
            _赐福滚动条原显示 = _赐福滚动条 != null && _赐福滚动条.gameObject.activeSelf;
            _赐福容器已改 = true;
        }

        scroll.vertical = false;
        scroll.horizontal = false;
        scroll.inertia = false;
        scroll.velocity = Vector2.zero;
        if (_赐福滚动条 != null) _赐福滚动条.gameObject.SetActive(false);

        // Example with an original scroll rect of 800×500 and the 937.1×591.0 grid: width =
        // max(864, 985.1) = 985.1 and height = max(540, 639.0) = 639.0.
        float 新宽 = Mathf.Max(_赐福滚动原尺寸.x * 1.08f, 网格尺寸.x + 48f);
        float 新高 = Mathf.Max(_赐福滚动原尺寸.y * 1.08f, 网格尺寸.y + 48f);
        scrollRt.sizeDelta = new Vector2(新宽, 新高);

        // The shop rect grows by the same delta as the scroll rect, e.g. +185.1×139.0 in the
        // example above.
        if (shopRt != null)
            shopRt.sizeDelta = _赐福商店原尺寸 + new Vector2(新宽 - _赐福滚动原尺寸.x, 新高 - _赐福滚动原尺寸.y);

        content.anchoredPosition = Vector2.zero;
        content.sizeDelta = new Vector2(content.sizeDelta.x, 新高);
        // Flushes layout so the container width read immediately afterwards is current.
        Canvas.ForceUpdateCanvases();
    }

    private void 恢复赐福容器()
    {
        if (!_赐福容器已改) return;

        if (_赐福滚动 != null)
        {
            var scrollRt = _赐福滚动.GetComponent<RectTransform>();
            if (scrollRt != null)
            {
                scrollRt.sizeDelta = _赐福滚动原尺寸;
                scrollRt.anchoredPosition = _赐福滚动原位置;
            }
            _赐福滚动.vertical = true;
            _赐福滚动.horizontal = false;
        }

        if (_赐福遮罩 != null) _赐福遮罩.enabled = _赐福遮罩原启用;
        if (_赐福滚动条 != null) _赐福滚动条.gameObject.SetActive(_赐福滚动条原显示);

        var shopRt = transform as RectTransform;
        if (shopRt != null) shopRt.sizeDelta = _赐福商店原尺寸;
        // Clearing the flag lets the next enlargement snapshot fresh originals.
        _赐福容器已改 = false;
    }

    /// <summary>
    /// The inspector scroll views are matched first, by content or by container identity. After
    /// that, an ancestor whose content is this rect is used, then the nearest ancestor, and finally
    /// 商品滚动视图 when the rect is null.
    /// </summary>
    private ScrollRect 查找容器滚动(RectTransform 内容)
    {
        if (内容 != null)
        {
            if (皮肤滚动视图 != null && (皮肤滚动视图.content == 内容 || 内容 == 皮肤容器))
                return 皮肤滚动视图;

            if (商品滚动视图 != null && (商品滚动视图.content == 内容 || 内容 == 商品容器))
                return 商品滚动视图;

            var scrolls = 内容.GetComponentsInParent<ScrollRect>(true);
            for (int i = 0; i < scrolls.Length; i++)
            {
                if (scrolls[i] != null && scrolls[i].content == 内容) return scrolls[i];
            }

            if (scrolls.Length == 0) return null;
            return scrolls[0];
        }

        return 商品滚动视图;
    }

    /// <summary>
    /// 创建后立刻对格子设置localScale（缩放），再用代码算间距写anchoredPosition。
    /// 不使用 HorizontalLayoutGroup / VerticalLayoutGroup。
    /// 返回布局后的可视宽度和内容高度。
    /// </summary>
    private Vector2 布局网格(Transform container, List<RectTransform> items, float 缩放覆盖 = -1f, float 容器宽度 = -1f)
    {
        if (items == null || items.Count == 0)
            return Vector2.zero;

        // 读格子预制体原生尺寸 × 缩放倍率
        // 整体再额外缩小 35%，方便商店整体信息显示
        float 有效缩放 = (缩放覆盖 > 0f ? 缩放覆盖 : 商品格缩放) * 0.65f;
        Vector2 格尺寸 = 读取商品格原生尺寸();
        float 格W = 格尺寸.x * 有效缩放;   // 格子在容器坐标系中的有效宽
        float 格H = 格尺寸.y * 有效缩放;   // 格子在容器坐标系中的有效高

        int  列数      = Mathf.Max(1, 每行列数);
        float 列间距   = 格间距X;
        float 行间距   = 格间距Y;

        // 读取容器可视宽度；父Canvas被拉伸时，绝不能使用Canvas坐标系。
        var rt = container.GetComponent<RectTransform>();
        // Resetting the container scale keeps item positions in unscaled local units.
        rt.localScale = Vector3.one;
        float 可视宽度 = 容器宽度 > 0f ? 容器宽度 : 读取布局可视宽度(rt);
        // 1070 is used when the width is not known yet, for example a zero-width rect before the
        // first layout pass.
        if (可视宽度 < 1f) 可视宽度 = 1070f;

        float totalW   = 列数 * 格W + (列数 - 1) * 列间距;
        // Centres the grid horizontally. With width 1070 and scale 1.95 × 0.65 = 1.2675, cells are
        // ≈187.6×228.2 and totalW ≈ 804.4. That gives startX ≈ 132.8 + 93.8 = 226.6 and startY ≈
        // −132.1.
        float startX   = (可视宽度 - totalW) * 0.5f + 格W * 0.5f;
        float startY   = -(格H * 0.5f + 行间距);   // 从顶部继续留一点位置

        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item == null) continue;

            // 1. 先缩放格子（此后 sizeDelta 表示缩放前原始尺寸）
            item.sizeDelta = 格尺寸;
            item.localScale = Vector3.one * 有效缩放;

            // 2. anchor 设为顶部左侧，方便用 anchoredPosition 定位
            item.anchorMin = new Vector2(0f, 1f);
            item.anchorMax = new Vector2(0f, 1f);
            item.pivot     = new Vector2(0.5f, 0.5f);

            // 3. 计算格子中心位置
            int col = i % 列数;
            int row = i / 列数;
            float cx = startX + col * (格W + 列间距);
            float cy = startY - row * (格H + 行间距);

            item.anchoredPosition = new Vector2(cx, cy);
        }

        // 计算总行数，扩展容器高度使 ScrollRect 能滚动
        int totalRows = (items.Count + 列数 - 1) / 列数;
        // For 6 items in 4 columns this is 2×228.2 + 18 + 36 ≈ 510.3. The container width is left
        // unchanged.
        float contentH = totalRows * 格H + (totalRows - 1) * 行间距 + 行间距 * 2f;
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, contentH);
        return new Vector2(可视宽度, contentH);
    }

    /// <summary>
    /// Flushes canvases first, then prefers the owning scroll view's viewport width when it is
    /// above 1. Otherwise it uses the content's own width.
    /// </summary>
    private float 读取布局可视宽度(RectTransform content)
    {
        if (content == null) return 0f;

        Canvas.ForceUpdateCanvases();

        var scroll = 查找容器滚动(content);
        if (scroll != null)
        {
            var viewport = scroll.viewport != null
                ? scroll.viewport
                : scroll.GetComponent<RectTransform>();
            if (viewport != null)
            {
                float viewportW = viewport.rect.width;
                if (viewportW > 1f) return viewportW;
            }
        }

        return content.rect.width;
    }

    /// <summary>
    /// Shrinks to 0.9 over 0.15 s, then deactivates, which fires OnDisable and the container
    /// restore. The scale is reset to 1 so the next open starts full size.
    /// </summary>
    public void click_关闭商店()
    {
        声音.Instance?.播放UI按钮();
        transform.DOScale(0.9f, 0.15f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            transform.localScale = Vector3.one;
        });
    }
}

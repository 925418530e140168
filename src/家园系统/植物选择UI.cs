/*
 * Builds and runs a plant-picking panel for one planting slot. 设置目标槽位 stores the slot and calls
 * 刷新列表, which clones 植物项模板 once per entry of 家园管理器.植物配置列表 into either the unlocked or the locked
 * column. Clicking an unlocked card sets _选中配置, enlarges that card and slides in the detail panel.
 * The two plant buttons then ask 家园管理器 to plant into the target slot or into every empty slot, and
 * close the panel when that succeeds. References left empty in the Inspector are found later by
 * child name: 确保绑定 does this once, on the first OnEnable, and 自动绑定关键引用 does it again on every
 * rebuild. When 启用运行时布局修复 is on, layout components are added or overwritten at runtime.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace 家园系统
{
    /// <summary>选择植物 UI —— 左列已解锁，右列未解锁；选中后显示详细信息，点种植</summary>
    public class 植物选择UI : MonoBehaviour
    {
        /// <summary>
        /// Each use of these references below is guarded, so a null one only skips its own step.
        /// The containers, the template and the three buttons can also be found by name at runtime.
        /// </summary>
        [Header("UI引用")]
        public TextMeshProUGUI 熟练度文本;
        /// <summary>
        /// Shows 熟练度 divided by the next unlock threshold; for example 30 of 120 gives 0.25. It is
        /// left unchanged when there is no next plant or the threshold is 0.
        /// </summary>
        public Slider 熟练度条;
        /// <summary>
        /// Cards are instantiated directly under this column, and 修复容器布局 gives it a
        /// GridLayoutGroup, a ContentSizeFitter and a LayoutElement.
        /// </summary>
        public Transform 已解锁容器;        // 左列：已解锁（submu/ScrollView/列表）
        public Transform 未解锁容器;        // 右列：未解锁（submu2/ScrollView/列表）
        /// <summary>
        /// Each config gets a clone that is then activated, so the template itself may stay
        /// inactive.
        /// </summary>
        public GameObject 植物项模板;
        /// <summary>
        /// Its interactable state is set only in 刷新选中信息, from whether a plant is selected.
        /// </summary>
        public Button 种植按钮;
        public Button 种植全部按钮;
        public Button 关闭按钮;

        [Header("选中信息面板")]
        public GameObject 选中信息面板;     // 整块：点选植物时弹出并显示详细信息
        /// <summary>
        /// Looked up by child name under 选中信息面板; when it is null, 刷新选中信息 puts the title at the top
        /// of _信息文本 instead.
        /// </summary>
        private TextMeshProUGUI _标题文本;  // 选中信息面板/标题文本
        private TextMeshProUGUI _信息文本;  // 选中信息面板/信息文本

        [Header("费用图标")]
        public Sprite 金币图标;             // Inspector 指向 Res/UI/UI/金币.png（否则运行时按名称自动查找兜底）

        [Header("运行时修复")]
        public bool 启用运行时布局修复 = true;
        /// <summary>
        /// When the column is a RectTransform, the width is replaced by a fitted width and the
        /// height is clamped to 118–150; for example, the default 128 stays 128.
        /// </summary>
        public Vector2 植物项尺寸 = new Vector2(280f, 128f);
        public Vector2 植物项间距 = new Vector2(12f, 10f);
        /// <summary>
        /// Clamped to 1–2 in 修复容器布局, and lowered to 1 when two cards per row would each be narrower
        /// than 200.
        /// </summary>
        public int 每行数量 = 2;
        public int 最大显示行数 = 4;

        /// <summary>
        /// Set only by 设置目标槽位; 种植当前 does nothing while it is null.
        /// </summary>
        private 种植槽 _目标槽位;
        private 植物配置 _选中配置;
        /// <summary>
        /// The selected card is scaled to 1.06 and set back to 1 when another card is chosen. A
        /// card already destroyed by a rebuild compares equal to null in Unity, so it is skipped.
        /// </summary>
        private GameObject _选中项GO;       // 当前选中项，用于高亮
        private static readonly Color 植物卡片锁定色 = new Color(0.2f, 0.2f, 0.2f, 0.85f);
        /// <summary>
        /// Makes the lookups and listener wiring run once per component, even though OnEnable runs
        /// on every show.
        /// </summary>
        private bool _已绑定;
        /// <summary>
        /// Holds every card 刷新列表 created; they are destroyed at the start of the next rebuild.
        /// </summary>
        private List<GameObject> _生成的项 = new List<GameObject>();
        /// <summary>
        /// Kept so a new selection or a deselect can stop the running slide before restarting it or
        /// hiding the panel.
        /// </summary>
        private Coroutine _信息面板动画;

        void OnDestroy()
        {
            // Ends both the pop-in and the slide-in coroutines; the handle below is then cleared
            // so it refers to nothing.
            StopAllCoroutines();
            if (_信息面板动画 != null) { _信息面板动画 = null; }
        }

        private static void 设置按钮文本(Button btn, string key, string fallback)
        {
            if (btn == null) return;
            // Searches inactive children too. A TextMeshProUGUI takes precedence; only if none
            // exists is the first legacy Text used.
            var label = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null) { label.text = 家园本地化.取(key, fallback); return; }
            var uiText = btn.GetComponentInChildren<UnityEngine.UI.Text>(true);
            if (uiText != null) uiText.text = 家园本地化.取(key, fallback);
        }

        private void 确保绑定()
        {
            if (_已绑定) return;
            _已绑定 = true;

            // Container and template lookup runs first. Then the info panel lookup runs, which can
            // also supply the plant buttons, so they exist before listeners are attached below.
            自动绑定关键引用();
            绑定信息面板引用();

            // 关闭按钮兜底搜索（Inspector 未绑定时自动查找）
            if (关闭按钮 == null)
            {
                // Takes the first child button, inactive ones included, whose name contains 关闭 or
                // Close or is exactly X, in GetComponentsInChildren order.
                var allButtons = GetComponentsInChildren<Button>(true);
                foreach (var btn in allButtons)
                {
                    if (btn == null) continue;
                    if (btn.name.Contains("关闭") || btn.name.Contains("Close") || btn.name == "X")
                    {
                        关闭按钮 = btn;
                        break;
                    }
                }
            }

            if (关闭按钮 == null)
                Debug.LogWarning("[植物选择UI] 未找到关闭按钮，请在场景/预制体中添加", this);

            if (关闭按钮 != null)
            {
                // RemoveAllListeners clears listeners added from script (not ones set in the
                // Inspector), so each button gets exactly one handler from this code.
                关闭按钮.onClick.RemoveAllListeners();
                关闭按钮.onClick.AddListener(关闭);
            }

            if (种植按钮 != null)
            {
                种植按钮.onClick.RemoveAllListeners();
                种植按钮.onClick.AddListener(种植当前);
            }
            if (种植全部按钮 != null)
            {
                种植全部按钮.onClick.RemoveAllListeners();
                种植全部按钮.onClick.AddListener(种植全部空格);
            }

            // 静态文案：界面显示用本地化键，不再复用报错/计数 key
            设置按钮文本(种植按钮, "家园新版_种植按钮", "种植");
            // Button labels are written from localization keys, with the given text used when a
            // key is missing.
            设置按钮文本(关闭按钮, "通用_关闭", "关闭");
        }

        private void 绑定信息面板引用()
        {
            if (选中信息面板 == null)
                选中信息面板 = transform.Find("选中信息面板")?.gameObject;

            if (选中信息面板 == null) return;

            Transform panel = 选中信息面板.transform;
            _标题文本 = panel.Find("标题文本")?.GetComponent<TextMeshProUGUI>();
            _信息文本 = panel.Find("信息文本")?.GetComponent<TextMeshProUGUI>();
            配置标题文本排版(_标题文本);
            配置详情文本排版(_信息文本);

            // Only buttons still missing are taken from 按钮区域; values set in the Inspector are
            // kept.
            if (种植按钮 == null || 种植全部按钮 == null)
            {
                Transform btnArea = panel.Find("按钮区域");
                if (btnArea != null)
                {
                    if (种植按钮 == null)
                    {
                        Transform t = btnArea.Find("种植按钮");
                        if (t != null) 种植按钮 = t.GetComponent<Button>();
                    }
                    if (种植全部按钮 == null)
                    {
                        Transform t = btnArea.Find("种植全部按钮");
                        if (t != null) 种植全部按钮 = t.GetComponent<Button>();
                    }
                }
            }
        }

        void OnEnable()
        {
            // Setup runs only the first time. The static texts and layout are reapplied on every
            // show, before the pop-in starts.
            确保绑定();
            绑定静态文本本地化();
            修复植物列表布局();

            var rt = GetComponent<RectTransform>();
            // Unity stops a component's coroutines when its GameObject is deactivated, so each
            // show starts a fresh pop-in from 0.75 scale.
            if (rt != null) StartCoroutine(面板弹入动画(rt));
        }

        private void 绑定静态文本本地化()
        {
            Transform root = transform;
            // 标题 is a direct child, while the column titles are looked up by the full path under
            // ScrollView/Viewport/Content.
            var title = root.Find("标题")?.GetComponent<TextMeshProUGUI>();
            if (title != null) title.text = 家园本地化.取("家园新版_选择植物", "选择植物");

            var ownedTitle = root.Find("ScrollView/Viewport/Content/已解锁标题")?.GetComponent<TextMeshProUGUI>();
            if (ownedTitle != null) ownedTitle.text = 家园本地化.取("家园新版_已解锁标题", "已解锁");

            var lockedTitle = root.Find("ScrollView/Viewport/Content/未解锁标题")?.GetComponent<TextMeshProUGUI>();
            if (lockedTitle != null) lockedTitle.text = 家园本地化.取("家园新版_未解锁标题", "未解锁");

            // Resets the title to a placeholder on each show; 刷新选中信息 overwrites it once a plant is
            // selected.
            if (_标题文本 != null)
                _标题文本.text = 家园本地化.取("家园新版_选中植物默认", "<b>选中植物</b>");

            var bulkTexts = 种植全部按钮?.GetComponentInChildren<TextMeshProUGUI>(true);
            if (bulkTexts != null)
                bulkTexts.text = 家园本地化.格式("家园新版_种植全部按钮", "全部种植 {0}\n<size=80%>{1}金</size>", 0, "0");
        }

        private static void 配置单行文本排版(TextMeshProUGUI 文本, float 最小字号, float 最大字号)
        {
            if (文本 == null) return;
            文本.enableAutoSizing = true;
            文本.fontSizeMin = 最小字号;
            文本.fontSizeMax = 最大字号;
            // No wrapping; text that still does not fit at the minimum size ends with an ellipsis.
            文本.enableWordWrapping = false;
            文本.overflowMode = TextOverflowModes.Ellipsis;
        }

        private static void 配置多行文本排版(TextMeshProUGUI 文本, float 最小字号, float 最大字号, int 最大行数 = 2)
        {
            if (文本 == null) return;
            文本.enableAutoSizing = true;
            文本.fontSizeMin = 最小字号;
            文本.fontSizeMax = 最大字号;
            文本.enableWordWrapping = true;
            文本.overflowMode = TextOverflowModes.Truncate;
            // Max keeps at least one line, so 0 or a negative count becomes 1.
            文本.maxVisibleLines = Mathf.Max(1, 最大行数);
        }

        private static void 配置标题文本排版(TextMeshProUGUI 文本)
        {
            if (文本 == null) return;
            文本.enableAutoSizing = true;
            文本.fontSizeMin = 18f;
            文本.fontSizeMax = 32f;
            文本.enableWordWrapping = false;
            文本.overflowMode = TextOverflowModes.Ellipsis;
        }

        private static void 配置详情文本排版(TextMeshProUGUI 文本)
        {
            if (文本 == null) return;
            文本.enableAutoSizing = true;
            文本.fontSizeMin = 13f;
            文本.fontSizeMax = 20f;
            文本.enableWordWrapping = true;
            文本.overflowMode = TextOverflowModes.Truncate;
            // Top-left, up to 4 lines, with slightly tighter line spacing so the two detail rows
            // fit.
            文本.lineSpacing = -2f;
            文本.alignment = TextAlignmentOptions.TopLeft;
            文本.maxVisibleLines = 4;
        }

        private System.Collections.IEnumerator 面板弹入动画(RectTransform rt)
        {
            // Scales from 0.75 to 1 over 0.28 s along an OutBack curve. At t = 0 the curve is 1 −
            // 2.70158 + 1.70158 = 0, giving 0.75.
            rt.localScale = Vector3.one * 0.75f;
            float duration = 0.28f;
            float elapsed  = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                // OutBack 缓动
                float overShoot = 1.70158f;
                float scale = 1f + (overShoot + 1f) * Mathf.Pow(t - 1f, 3f) + overShoot * Mathf.Pow(t - 1f, 2f);
                // Mathf.Lerp clamps its t to 0–1, so curve values above 1 give scale 1. For
                // example, at t = 0.5 the curve is about 1.088 and the scale is 1.
                rt.localScale = Vector3.one * Mathf.Lerp(0.75f, 1f, Mathf.Max(0f, scale));
                yield return null;
            }
            // The last frame's elapsed time can pass the duration, so the scale is snapped to
            // exactly 1.
            rt.localScale = Vector3.one;
        }

        private System.Collections.IEnumerator 信息面板滑入动画()
        {
            if (选中信息面板 == null) yield break;

            var cg = 选中信息面板.GetComponent<CanvasGroup>();
            // A CanvasGroup is added if missing, so alpha fades the whole panel with its children.
            if (cg == null) cg = 选中信息面板.AddComponent<CanvasGroup>();

            var infoRT = 选中信息面板.GetComponent<RectTransform>();
            if (infoRT == null) yield break;

            // The panel is activated first, then fades in and slides from 40 units right of its
            // current anchored position back to that position over 0.22 s.
            选中信息面板.SetActive(true);
            cg.alpha = 0f;
            Vector2 目标位置 = infoRT.anchoredPosition;
            infoRT.anchoredPosition = 目标位置 + new Vector2(40f, 0f);

            float duration = 0.22f;
            float elapsed  = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // Clamp01 keeps ease at or below 1 on the overshooting last frame. With OutCubic,
                // t = 0.5 gives ease 0.875.
                float t = Mathf.Clamp01(elapsed / duration);
                float ease = 1f - Mathf.Pow(1f - t, 3f);  // OutCubic
                cg.alpha = ease;
                infoRT.anchoredPosition = Vector2.Lerp(目标位置 + new Vector2(40f, 0f), 目标位置, ease);
                yield return null;
            }
            cg.alpha = 1f;
            infoRT.anchoredPosition = 目标位置;
        }

        public void 设置目标槽位(种植槽 槽位)
        {
            // Public entry point: store the slot, then rebuild. Only 种植当前 reads the slot.
            _目标槽位 = 槽位;
            刷新列表();
        }

        /// <summary>
        /// Destroys the old cards, resolves references and layout again, reads the save data,
        /// spawns one card per config, then clears the selection.
        /// </summary>
        private void 刷新列表()
        {
            foreach (var 项 in _生成的项)
            {
                if (项 != null)
                {
                    // Destroy only takes effect at the end of the frame. Unparenting first removes
                    // the card from its column now, so the layout rebuild below counts only the
                    // new cards.
                    项.transform.SetParent(null);
                    Destroy(项);
                }
            }
            _生成的项.Clear();

            自动绑定关键引用();
            修复植物列表布局();

            var 管理器 = 家园管理器.Instance;
            // Without a manager or save data this returns after emptying the columns and before
            // the selection is cleared.
            if (管理器 == null || 管理器.存档数据 == null)
                return;

            if (熟练度文本 != null)
                熟练度文本.text = 家园本地化.格式("家园新版_熟练度", "熟练度: {0}", 管理器.存档数据.熟练度);

            var 下一未解锁_印 = 管理器.获取下一未解锁植物();
            // The threshold must be above 0, which avoids dividing by zero; Slider clamps any
            // ratio above its maximum.
            if (熟练度条 != null && 下一未解锁_印 != null && 下一未解锁_印.解锁熟练度 > 0)
                熟练度条.value = (float)管理器.存档数据.熟练度 / 下一未解锁_印.解锁熟练度;

            // ═══ 遍历全部植物配置，按是否已解锁分流到左右两列容器 ═══
            foreach (var config in 管理器.植物配置列表)
            {
                bool 已解锁 = 管理器.植物已解锁(config);
                Transform 目标容器 = 已解锁 ? 已解锁容器 : 未解锁容器;
                // A config is skipped when its column or the template is missing.
                if (目标容器 == null || 植物项模板 == null) continue;

                var item = Instantiate(植物项模板, 目标容器);
                item.SetActive(true);
                _生成的项.Add(item);

                var image = item.GetComponent<Image>();
                // Only locked cards get the dark tint; unlocked cards keep the template's color.
                if (image != null && !已解锁) image.color = 植物卡片锁定色;

                // Looks for the direct child "Icon" first, then "图标".
                var iconImg = item.transform.Find("Icon")?.GetComponent<Image>()
                           ?? item.transform.Find("图标")?.GetComponent<Image>();
                if (iconImg != null)
                {
                    // The sprite is cleared when the config has none, so the clone does not keep
                    // the template's picture.
                    if (config.图标 != null) iconImg.sprite = config.图标;
                    else iconImg.sprite = null;
                    规范化植物项图标(iconImg);
                }
                else
                {
                    Debug.LogWarning($"[植物选择UI] 模板缺少图标节点(Icon/图标): {item.name}", item);
                }

                if (已解锁)
                {
                    填充植物项文本(item, config, true);
                    var button = item.GetComponent<Button>();
                    if (button == null)
                    {
                        Debug.LogWarning($"[植物选择UI] 项模板缺少Button: {item.name}", item);
                        continue;
                    }
                    // Copied into locals so each lambda is bound to its own card's config and
                    // GameObject.
                    var captured = config;
                    var capturedGO = item;
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => 选中植物(captured, capturedGO));
                }
                else
                {
                    填充植物项文本(item, config, false);
                    {
                        // 未解锁：禁用按钮（纯展示）
                        var lockedBtn = item.GetComponent<Button>();
                        // Locked cards are shown but cannot be clicked, and no listener is
                        // attached to them.
                        if (lockedBtn != null) lockedBtn.interactable = false;
                    }
                }
            }

            // 强制刷新左列 Content 的自动布局
            if (已解锁容器 != null)
            {
                // Rebuilds the parent of the unlocked column, the scroll content in the expected
                // hierarchy, so its size reflects the new cards this frame.
                var content = 已解锁容器.parent?.GetComponent<RectTransform>();
                if (content != null)
                    UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            }

            // Every rebuild drops the selection, and 刷新选中信息 then hides the info panel.
            _选中配置 = null;
            刷新选中信息();
        }

        // 自动绑定 ScrollView 下的列容器（submu/submu2），避免优化后脚本引用失效
        private void 自动绑定关键引用()
        {
            Transform content = null;
            ScrollRect sr = GetComponentInChildren<ScrollRect>(true);
            if (sr != null && sr.content != null)
                content = sr.content;

            if (已解锁容器 == null && content != null)
                已解锁容器 = content.Find("已解锁容器") ?? content.Find("已解锁列表");
            if (未解锁容器 == null && content != null)
                未解锁容器 = content.Find("未解锁容器") ?? content.Find("未解锁列表");

            if (已解锁容器 == null)
                已解锁容器 = transform.Find("已解锁容器") ?? transform.Find("已解锁列表");
            if (未解锁容器 == null)
                未解锁容器 = transform.Find("未解锁容器") ?? transform.Find("未解锁列表");

            // 兼容旧结构：未在 Inspector 赋值时，按名称查找面板根下的"植物项模板"
            if (植物项模板 == null)
            {
                Transform tpl = transform.Find("植物项模板");
                if (tpl != null)
                    植物项模板 = tpl.gameObject;
            }

            if (植物项模板 == null)
            {
                Debug.LogWarning("[植物选择UI] 未绑定植物项模板。请在面板根下放置名为'植物项模板'的静态模板，或在Inspector手动赋值。", this);
            }
        }


        private void 修复植物列表布局()
        {
            if (!启用运行时布局修复) return;

            ScrollRect scrollRect = GetComponentInChildren<ScrollRect>(true);
            if (scrollRect != null)
            {
                // Forces vertical-only scrolling with clamped movement.
                scrollRect.vertical = true;
                scrollRect.horizontal = false;
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
                scrollRect.scrollSensitivity = 20f;

                if (scrollRect.viewport != null)
                {
                    // A Mask clips only through a Graphic on the same object, so an Image is
                    // ensured. Alpha 0.01 and showMaskGraphic false let it clip without being
                    // seen.
                    Mask mask = scrollRect.viewport.GetComponent<Mask>();
                    if (mask == null)
                        mask = scrollRect.viewport.gameObject.AddComponent<Mask>();
                    mask.showMaskGraphic = false;

                    Image image = scrollRect.viewport.GetComponent<Image>();
                    if (image == null)
                        image = scrollRect.viewport.gameObject.AddComponent<Image>();
                    image.color = new Color(1f, 1f, 1f, 0.01f);
                }

                if (scrollRect.content != null)
                {
                    RectTransform content = scrollRect.content;
                    VerticalLayoutGroup contentLayout = content.GetComponent<VerticalLayoutGroup>();
                    if (contentLayout == null)
                        contentLayout = content.gameObject.AddComponent<VerticalLayoutGroup>();
                    contentLayout.spacing = 8f;
                    contentLayout.padding = new RectOffset(8, 8, 8, 8);
                    // The content sets each child's width to the full row, but leaves heights to
                    // the children's own ContentSizeFitter.
                    contentLayout.childControlWidth = true;
                    contentLayout.childForceExpandWidth = true;
                    contentLayout.childControlHeight = false;
                    contentLayout.childForceExpandHeight = false;

                    ContentSizeFitter contentFitter = content.GetComponent<ContentSizeFitter>();
                    if (contentFitter == null)
                        contentFitter = content.gameObject.AddComponent<ContentSizeFitter>();
                    contentFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                    // PreferredSize makes the content grow with its columns, which lets the
                    // ScrollRect scroll through them.
                    contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                    contentFitter.enabled = true;

                    // 兜底：从content层级绑定列容器
                    if (已解锁容器 == null)
                        已解锁容器 = content.Find("已解锁容器");
                    if (未解锁容器 == null)
                        未解锁容器 = content.Find("未解锁容器");
                }
            }

            // Both columns get their grid even when no ScrollRect was found.
            修复容器布局(已解锁容器);
            修复容器布局(未解锁容器);
        }

        /// <summary>
        /// Sizes one column's grid. With a parent 616 wide: 616 − 16 = 600, (600 − 12) / 2 = 294,
        /// so two 294×128 cards per row. With 400: 384, (384 − 12) / 2 = 186 &lt; 200, so one card
        /// 384 wide. With 900: 436 is clamped to 420.
        /// </summary>
        private void 修复容器布局(Transform 容器)
        {
            try
            {
                if (容器 == null) return;

                GridLayoutGroup grid = 容器.GetComponent<GridLayoutGroup>();
                if (grid == null)
                    grid = 容器.gameObject.AddComponent<GridLayoutGroup>();

                // 每个容器独立占满可用宽度，避免两列共用 2 列网格导致左侧被挤窄
                int 每行 = Mathf.Clamp(每行数量, 1, 2);
                Vector2 株卡尺寸 = 植物项尺寸;

                RectTransform containerRT = 容器 as RectTransform;
                if (containerRT != null)
                {
                    RectTransform parentRT = containerRT.parent as RectTransform;
                    // 500 is used when the parent is not a RectTransform. The 16 subtracted
                    // matches the content's 8-unit padding on each side.
                    float parentWidth = parentRT != null ? parentRT.rect.width : 500f;
                    parentWidth -= 16f; // padding
                    float spacingX = Mathf.Max(0f, 植物项间距.x);
                    float fitWidth = (parentWidth - spacingX * (每行 - 1)) / 每行;
                    if (fitWidth < 200f && 每行 > 1)
                    {
                        每行 = 1;
                        fitWidth = parentWidth;
                    }

                    株卡尺寸 = new Vector2(
                        Mathf.Clamp(fitWidth, 200f, 420f),
                        Mathf.Clamp(植物项尺寸.y, 118f, 150f)
                    );
                }

                grid.cellSize = 株卡尺寸;
                grid.spacing = 植物项间距;
                grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                grid.constraintCount = Mathf.Max(1, 每行);
                grid.childAlignment = TextAnchor.UpperCenter;
                grid.startAxis = GridLayoutGroup.Axis.Horizontal;
                grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
                grid.padding = new RectOffset(0, 0, 0, 0);

                // The fitter grows the column's height to its rows of cards.
                ContentSizeFitter fitter = 容器.GetComponent<ContentSizeFitter>();
                if (fitter == null)
                    fitter = 容器.gameObject.AddComponent<ContentSizeFitter>();
                fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

                LayoutElement element = 容器.GetComponent<LayoutElement>();
                if (element == null)
                    element = 容器.gameObject.AddComponent<LayoutElement>();

                // In Unity layout, −1 means "not set". flexibleWidth 1 lets the parent
                // VerticalLayoutGroup stretch the column.
                element.minWidth = -1f;
                element.preferredWidth = -1f;
                element.flexibleWidth = 1f;
                element.minHeight = -1f;
                element.preferredHeight = -1f;
            }
            catch (System.Exception ex)
            {
                // A layout exception is logged with the container name and not rethrown, so the
                // other column and the rebuild still go ahead.
                Debug.LogError($"[植物选择UI] 修复容器布局 异常 [{容器?.name}]: {ex.Message}");
            }
        }

        /// <summary>
        /// Fits the icon inside its current box while keeping the sprite's aspect. The box is the
        /// rect size, else sizeDelta, else 72. Each card is a fresh clone, so the box starts at the
        /// template's size.
        /// </summary>
        private void 规范化植物项图标(Image iconImg)
        {
            if (iconImg == null) return;

            RectTransform iconRect = iconImg.rectTransform;
            float cellW = iconRect.rect.width > 1f ? iconRect.rect.width : (iconRect.sizeDelta.x > 1f ? iconRect.sizeDelta.x : 72f);
            float cellH = iconRect.rect.height > 1f ? iconRect.rect.height : (iconRect.sizeDelta.y > 1f ? iconRect.sizeDelta.y : 72f);

            // 选中植物详情跟随此图标；用 Simple+preserveAspect+原始比例尺寸，
            // 避免 Filled/拉伸导致新草等非方形图显示比例失真或缩略图变形。
            iconImg.type = Image.Type.Simple;
            iconImg.preserveAspect = true;

            if (iconImg.sprite != null)
            {
                Rect spriteRect = iconImg.sprite.rect;
                if (spriteRect.width > 0f && spriteRect.height > 0f)
                {
                    // Example: a 72×72 box and a 100×200 sprite give contain = min(0.72, 0.36) =
                    // 0.36, so the icon becomes 36×72.
                    float contain = Mathf.Min(cellW / spriteRect.width, cellH / spriteRect.height);
                    float targetWidth = spriteRect.width * contain;
                    float targetHeight = spriteRect.height * contain;
                    iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
                    iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetHeight);
                    return;
                }

                // A sprite with a zero-size rect, or no sprite at all, just fills the box.
                iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellW);
                iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellH);
                return;
            }

            iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellW);
            iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellH);
        }

        /// <summary>动态给植物卡填充：植物名 + 等级 + 产出 + 费用；未解锁整体显示为灰色</summary>
        private void 填充植物项文本(
            GameObject cardGO,
            植物配置 config,
            bool 已解锁)
        {
            // Roles are picked by child node name, taking the first match for each in traversal
            // order; one node can match several roles, for example "NameText" matches both name
            // and content. Placeholder texts such as "..." are emptied.
            if (cardGO == null || config == null) return;

            TextMeshProUGUI[] allTexts = cardGO.GetComponentsInChildren<TextMeshProUGUI>(true);
            TextMeshProUGUI 名称Text = null;
            TextMeshProUGUI 等级Text = null;
            TextMeshProUGUI 内容Text = null;

            foreach (var textComp in allTexts)
            {
                if (textComp == null) continue;

                string nodeName = textComp.name ?? string.Empty;
                string lowerName = nodeName.ToLowerInvariant();

                if (名称Text == null)
                {
                    if (nodeName.Contains("名称") || nodeName.Contains("标题") || lowerName.Contains("name") || lowerName.Contains("title"))
                        名称Text = textComp;
                }

                if (等级Text == null)
                {
                    if (nodeName.Contains("等级") || lowerName.Contains("level") || lowerName.Contains("lv"))
                        等级Text = textComp;
                }

                if (内容Text == null)
                {
                    if (nodeName.Contains("内容") || nodeName.Contains("文本") || nodeName.Contains("描述") ||
                        lowerName.Contains("content") || lowerName.Contains("desc") || lowerName.Contains("text"))
                        内容Text = textComp;
                }

                string trimmed = (textComp.text ?? string.Empty).Trim();
                if (trimmed == "..." || trimmed == "……" || trimmed == "。。。")
                {
                    textComp.text = string.Empty;
                }
            }

            // The card shows "lv." while the detail panel uses "Lv.".
            string 等级值 = $"lv.{家园管理器.获取植物显示等级(config)}";
            string 本地植物名 = 家园本地化.植物名称(config);
            string 产出 = 家园工具.植物收获范围文本(config);
            string 费用 = 家园工具.格式化数字(config.种植费用金币);
            string 行1 = 家园本地化.格式("家园新版_植物项产出", "<color=#7FFF7F>产出</color>  {0}", 产出);
            string 行2 = 家园本地化.格式("家园新版_植物项费用", "<color=#FFD873>费用</color>  {0}金", 费用);
            string 卡片文本 = 家园本地化.格式("家园新版_植物项卡片", "<b>{0}</b>  <color=#FFD873>{1}</color>\n{2}\n{3}", 本地植物名, 等级值, 行1, 行2);

            // The locked variant greys out the whole card and drops the colored labels.
            if (!已解锁)
            {
                家园工具.格式化数字(config.解锁熟练度);
                string 锁定行1 = 家园本地化.格式("家园新版_植物项产出", "产出  {0}", 产出);
                string 锁定行2 = 家园本地化.格式("家园新版_植物项费用", "费用  {0}金", 费用);
                卡片文本 = 家园本地化.格式("家园新版_植物项卡片锁定", "<color=#B0B0B0><b>{0}</b>  {1}\n{2}\n{3}</color>", 本地植物名, 等级值, 锁定行1, 锁定行2);
            }

            // Sets the autosize range for each role on every fill.
            配置单行文本排版(名称Text, 12f, 22f);
            配置单行文本排版(等级Text, 11f, 18f);
            配置多行文本排版(内容Text, 12f, 20f, 3);

            if (名称Text != null)
                名称Text.text = 已解锁 ? $"<b>{本地植物名}</b>" : $"<color=#B0B0B0><b>{本地植物名}</b></color>";
            if (等级Text != null)
                等级Text.text = 已解锁 ? $"<color=#FFD873>{等级值}</color>" : $"<color=#B0B0B0>{等级值}</color>";

            if (内容Text != null)
            {
                // With separate name and content nodes, the content shows only level, output and
                // cost. Otherwise, for example with a single node called "Text", it shows the full
                // card text including the name.
                if (名称Text != null && 内容Text != 名称Text)
                {
                    内容Text.text = 已解锁
                        ? $"<color=#FFD873>{等级值}</color>\n{行1}\n{行2}"
                        : $"<color=#B0B0B0>{等级值}\n{行1}\n{行2}</color>";
                }
                else
                {
                    内容Text.text = 卡片文本;
                }
            }

            // ========== 费用组件 ==========
            创建植物费用行(cardGO.transform, config);
        }

        /// <summary>
        /// Fills the prefab's Cost node. If the cost is 0 or less, or there is no Cost child, the
        /// card keeps whatever the template shows.
        /// </summary>
        private void 创建植物费用行(Transform cardRoot, 植物配置 config)
        {
            if (config.种植费用金币 <= 0) return;

            // 策划完整版 写死的 Cost 节点：GoldIcon(Image) + GoldCnt(TMP) —— 不再运行时 new Text 塞图
            Transform 费用节点 = cardRoot.Find("Cost");
            if (费用节点 == null) return;

            Image 图标Img = 费用节点.Find("GoldIcon")?.GetComponent<Image>();
            TextMeshProUGUI 数字Tmp = 费用节点.Find("GoldCnt")?.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI 费用Tmp = 费用节点.GetComponent<TextMeshProUGUI>(); // Cost 节点自己也可能带着"金币 N"文本

            Sprite 图标 = 金币图标 ?? 建筑选择UI._自动找金币Sprite();
            if (图标Img != null)
            {
                // GoldIcon is hidden when no coin sprite could be found.
                图标Img.gameObject.SetActive(图标 != null);
                if (图标 != null) 图标Img.sprite = 图标;
            }
            if (数字Tmp != null)
            {
                数字Tmp.text = 家园本地化.取("词_数量", "数量") + " " + 家园工具.格式化数字(config.种植费用金币);
            }
            // 兜底：如果预制体没有 GoldIcon/GoldCnt，就把"金币 N"写到 Cost 自身（不再运行时造 Text 节点）
            if (费用Tmp != null)
            {
                // The Cost node's own text is enabled only when there is no GoldCnt, so the amount
                // is not shown twice.
                bool 用自身 = 数字Tmp == null;
                费用Tmp.enabled = 用自身;
                if (用自身)
                    费用Tmp.text = 家园本地化.格式("家园新版_植物金币费用", "金币 {0}", 家园工具.格式化数字(config.种植费用金币));
            }
        }

        /// <summary>
        /// Only unlocked cards are wired to call this.
        /// </summary>
        private void 选中植物(植物配置 config, GameObject itemGO = null)
        {
            // 取消上一个高亮
            if (_选中项GO != null)
                _选中项GO.transform.localScale = Vector3.one;

            _选中配置 = config;
            _选中项GO = itemGO;

            // 高亮当前选中项（放大）
            if (_选中项GO != null)
            {
                // The 1.06 scale marks the selection, and it is undone when another card is
                // chosen.
                _选中项GO.transform.localScale = Vector3.one * 1.06f;
            }

            刷新选中信息();
        }

        /// <summary>
        /// Brings panel visibility, the title and detail texts, the button states and the
        /// bulk-button text in line with _选中配置.
        /// </summary>
        private void 刷新选中信息()
        {
            bool 有选中 = _选中配置 != null;

            if (选中信息面板 != null)
            {
                // The slide-in runs only while the panel is hidden. Picking another plant while it
                // is shown only updates the text.
                if (有选中 && !选中信息面板.activeSelf)
                {
                    if (_信息面板动画 != null) StopCoroutine(_信息面板动画);
                    _信息面板动画 = StartCoroutine(信息面板滑入动画());
                }
                else if (!有选中)
                {
                    // A running slide is stopped before the panel is hidden.
                    if (_信息面板动画 != null) StopCoroutine(_信息面板动画);
                    选中信息面板.SetActive(false);
                }
            }

            if (!有选中) return;

            string 本地名 = 家园本地化.植物名称(_选中配置);
            string 等级显示 = $"Lv.{家园管理器.获取植物显示等级(_选中配置)}";
            string 标题 = $"<b>{本地名}</b>  <color=#FFD873>{等级显示}</color>";

            if (_标题文本 != null)
                _标题文本.text = 标题;

            if (_信息文本 != null)
            {
                // Divides 总生长时间 by 60 and rounds. Mathf.RoundToInt rounds .5 to even, so 150 gives
                // 2.5, then 2, and 90 gives 1.5, then 2.
                int 生长分钟 = Mathf.RoundToInt(_选中配置.总生长时间 / 60f);
                // Falls back to a localized generic word when there is no manager.
                string 果实名 = 家园管理器.Instance != null ? 家园管理器.Instance.获取植物果实名(_选中配置) : 家园本地化.取("家园新版_果实", "果实");
                int 家园币产出 = 家园工具.获取植物家园币收益(_选中配置);
                // 情绪每秒 = 等级 × 0.1
                float 情绪PerSec = 0.1f * 家园管理器.获取植物显示等级(_选中配置);

                string 详情 = 家园本地化.格式("家园新版_植物选中详情横版",
                    "<color=#FFD873>费用</color>  {0}金     <color=#7FD4FF>时间</color>  {1}分钟     <color=#D4A0FF>熟练</color>  +{2}\n"
                    + "<color=#7FFF7F>产出</color>  {3} {4}  +{5}家园币     <color=#FF9999>情绪</color>  {6:0.#}/秒",
                    家园工具.格式化数字(_选中配置.种植费用金币),
                    生长分钟,
                    _选中配置.熟练度奖励,
                    家园工具.植物收获范围文本(_选中配置),
                    果实名,
                    家园币产出,
                    情绪PerSec);
                // Emoji are stripped after formatting, so ones coming from localized strings or
                // names are removed too.
                详情 = 家园本地化.移除Emoji(详情);

                // Without a title node, the title is placed above the details in the same text.
                _信息文本.text = (_标题文本 == null) ? $"{标题}\n{详情}" : 详情;
            }

            if (种植按钮 != null)
                种植按钮.interactable = 有选中;

            if (种植全部按钮 != null)
                种植全部按钮.interactable = 有选中;

            // 同步"全部种植"按钮文案：含可种格子数与合计费用（费用=每株费×空闲格子数）
            var 全部种植文本 = 种植全部按钮?.GetComponentInChildren<TextMeshProUGUI>();
            if (全部种植文本 != null)
            {
                // 0 when there is no manager.
                int 空闲格子数 = 家园管理器.Instance?.获取空闲种植槽数() ?? 0;
                // The long cast keeps the product from overflowing int; for example, 200 gold × 5
                // free slots = 1000.
                long 合计 = (long)_选中配置.种植费用金币 * 空闲格子数;
                全部种植文本.text = 家园本地化.格式("家园新版_种植全部按钮", "全部种植 {0}\n<size=80%>{1}金</size>", 空闲格子数, 家园工具.格式化数字(合计));
            }
        }

        /// <summary>
        /// Plants the selected config's 等级 into the target slot. The panel closes only when the
        /// manager reports success; otherwise it stays open.
        /// </summary>
        private void 种植当前()
        {
            if (_目标槽位 == null || _选中配置 == null) return;

            var 管理器 = 家园管理器.Instance;
            if (管理器 == null) return;

            bool 成功 = 管理器.尝试种植到槽位(_目标槽位, _选中配置.等级);
            if (成功)
                关闭();
        }

        private void 种植全部空格()
        {
            if (_选中配置 == null) return;

            var 管理器 = 家园管理器.Instance;
            if (管理器 == null) return;

            // Closes once at least one slot was planted.
            int 成功数 = 管理器.尝试种植全部空格(_选中配置.等级);
            if (成功数 > 0)
                关闭();
        }

        private void 关闭()
        {
            // The info panel is hidden too, so the next selection after reopening plays the
            // slide-in again.
            if (选中信息面板 != null)
                选中信息面板.SetActive(false);

            gameObject.SetActive(false);
        }
    }
}

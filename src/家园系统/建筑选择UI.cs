/*
 * Shows every building config from the home manager as a card, sorted into output, buff and
 * special containers inside a scroll view, and builds the chosen one in a target slot. OnEnable
 * binds the confirm and close buttons once, relocalizes the static labels, finds and lays out the
 * scroll content and category grids, then plays a pop-in animation. An outside caller passes the
 * slot through 设置目标槽位, which rebuilds the cards. Clicking a card highlights it and enables
 * confirm, and confirming hands the slot and config to 家园管理器.修建建筑 and hides the panel. Category
 * containers left empty in the inspector are only found by name during OnEnable, so a refresh
 * before the first enable can find no container and skip every card.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace 家园系统
{
    /// <summary>
    /// 建筑选择面板（新版V6）
    /// UI层级：panel子集，Content(VerticalLayoutGroup) > [产出建筑, 增益建筑, 特殊建筑(Grid 2列)]
    /// 关闭按钮已移至预制体/场景中组装，本脚本不再动态创建关闭按钮。
    /// </summary>
    public class 建筑选择UI : MonoBehaviour
    {
        /// <summary>
        /// Category containers that are empty here are looked up by child name under the scroll
        /// content. The template is cloned once per config and each clone is activated, so the
        /// template itself can stay inactive.
        /// </summary>
        [Header("UI引用")]
        public Transform 增益建筑容器;
        public Transform 产出建筑容器;
        public Transform 特殊建筑容器;
        /// <summary>
        /// Each clone needs an Image on its root for the card colour, a Button for selection, and
        /// children named Icon/图标 and Content/内容 that the refresh fills in.
        /// </summary>
        public GameObject 建筑项模板;
        public Button 确认按钮;
        public Button 关闭按钮;

        /// <summary>
        /// Used first by 创建建筑费用行. When it is empty, that method falls back to the sprite found in
        /// the scene.
        /// </summary>
        [Header("费用图标")]
        public Sprite 金币图标;

        /// <summary>
        /// The default colour is applied to each new card and restored on the previously selected
        /// card. The selected colour marks the current choice.
        /// </summary>
        static readonly Color 卡片默认色 = new Color(0.2f, 0.17f, 0.12f, 0.95f);
        static readonly Color 卡片选中色 = new Color(0.37f, 0.29f, 0.15f, 1f);
        static readonly Color 卡片悬停色 = new Color(0.300f, 0.240f, 0.160f, 0.980f);

        // ── 私有数据 ──
        private 建筑槽 _目标槽位;
        /// <summary>
        /// Stays null until a card is clicked, and is reset to null at the end of every successful
        /// refresh so that confirm starts out disabled.
        /// </summary>
        private 建筑配置 _选中配置;
        /// <summary>
        /// The card currently drawn in the selected colour. After a refresh destroys it, Unity's
        /// null comparison treats it as null, so the stale reference is skipped.
        /// </summary>
        private GameObject _选中项GO;
        /// <summary>
        /// Makes 确保绑定 run only once per component, even though OnEnable calls it on every
        /// activation.
        /// </summary>
        private bool _已绑定;
        /// <summary>
        /// The scroll content. It is also the fallback parent in 获取容器 when a category container is
        /// missing.
        /// </summary>
        private Transform _内容容器;
        /// <summary>
        /// Cards made by the last refresh. They are destroyed at the start of the next one.
        /// </summary>
        private List<GameObject> _生成的项 = new List<GameObject>();

        /// <summary>
        /// A non-null GamePlay answer is final, even when it is false. I2's CurrentLanguage is only
        /// checked when GamePlay is missing or throws.
        /// </summary>
        private static bool 当前是中文语言()
        {
            try
            {
                if (GamePlay.Instance != null)
                {
                    return GamePlay.Instance.是否为中文语言();
                }
            }
            catch { }

            string 语言 = I2.Loc.LocalizationManager.CurrentLanguage;
            // Matches any language name containing "Chinese" in any case, e.g. "Chinese
            // (Simplified)" gives true. An empty name gives false.
            return !string.IsNullOrEmpty(语言) && 语言.IndexOf("Chinese", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Writes the same localized string into every TextMeshPro and legacy Text under the
        /// button, inactive children included. A null button is ignored.
        /// </summary>
        private static void 设置按钮文本(Button btn, string key, string fallback)
        {
            if (btn == null) return;
            string text = 家园本地化.取(key, fallback);
            TextMeshProUGUI[] tmpTexts = btn.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (tmpTexts != null && tmpTexts.Length > 0)
            {
                foreach (TextMeshProUGUI t in tmpTexts)
                {
                    if (t != null) t.text = text;
                }
            }
            Text[] legacyTexts = btn.GetComponentsInChildren<Text>(true);
            foreach (Text t in legacyTexts)
            {
                if (t != null) t.text = text;
            }
        }

        /// <summary>
        /// Runs only on the first enable, so button texts and listeners are not refreshed on later
        /// activations.
        /// </summary>
        private void 确保绑定()
        {
            if (_已绑定) return;
            _已绑定 = true;

            // 尝试自动查找关闭按钮
            if (关闭按钮 == null)
            {
                Button[] allBtns = GetComponentsInChildren<Button>(true);
                foreach (Button b in allBtns)
                {
                    // Takes the first button in hierarchy order whose name contains 关闭 or Close,
                    // or is exactly "X".
                    if (b != null && (b.name.Contains("关闭") || b.name.Contains("Close") || b.name == "X"))
                    {
                        关闭按钮 = b;
                        break;
                    }
                }
            }

            if (关闭按钮 == null)
            {
                Debug.LogWarning("[建筑选择UI] 未找到关闭按钮，请在场景/预制体中添加", this);
            }

            if (关闭按钮 != null)
            {
                // Listeners are cleared before adding, so close and confirm each call one handler
                // from this script.
                关闭按钮.onClick.RemoveAllListeners();
                关闭按钮.onClick.AddListener(关闭);
            }

            if (确认按钮 != null)
            {
                确认按钮.onClick.RemoveAllListeners();
                确认按钮.onClick.AddListener(确认修建);
            }

            // Labels come from 家园本地化 with Chinese fallbacks. They do not follow the language check
            // used for the title.
            设置按钮文本(确认按钮, "家园新版_确认修建", "确认修建");
            设置按钮文本(关闭按钮, "通用_关闭", "关闭");
        }

        /// <summary>
        /// 查找场景中已有的 ScrollView > Viewport > Content，或者自动配置容器引用
        /// </summary>
        private void 查找并配置内容容器()
        {
            // 1. 查找 panel 下的 ScrollView
            Transform scrollView = transform.Find("ScrollView");
            // The fixed path ScrollView/Viewport/Content is searched first, and only directly
            // under this panel.
            if (scrollView != null)
            {
                Transform viewport = scrollView.Find("Viewport");
                if (viewport != null)
                {
                    _内容容器 = viewport.Find("Content");
                }
            }

            // 2. 备用：在所有子节点中查找
            if (_内容容器 == null)
            {
                // As a fallback, any ScrollRect in the hierarchy is used, including inactive ones.
                ScrollRect sr = GetComponentInChildren<ScrollRect>(true);
                if (sr != null && sr.content != null)
                {
                    _内容容器 = sr.content;
                }
            }

            // Without a content node, nothing else is configured and the category containers keep
            // only their inspector values.
            if (_内容容器 == null)
            {
                return;
            }

            // 4. 配置 ScrollRect
            ScrollRect scrollRect = GetComponentInChildren<ScrollRect>(true);
            // Vertical-only clamped scrolling. These values are set again on every enable.
            if (scrollRect != null)
            {
                scrollRect.vertical = true;
                scrollRect.horizontal = false;
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
                scrollRect.scrollSensitivity = 20;
                if (scrollRect.viewport != null)
                {
                    // A Mask needs a Graphic on the same object to clip, so an Image is added when
                    // one is missing. The mask graphic itself is not drawn.
                    Mask mask = scrollRect.viewport.GetComponent<Mask>();
                    if (mask == null) mask = scrollRect.viewport.gameObject.AddComponent<Mask>();
                    mask.showMaskGraphic = false;
                    Image vpImg = scrollRect.viewport.GetComponent<Image>();
                    if (vpImg == null) vpImg = scrollRect.viewport.gameObject.AddComponent<Image>();
                    vpImg.color = new Color(1f, 1f, 1f, 0.01f);
                }
            }

            // 5. 配置 Content 节点（VerticalLayoutGroup + ContentSizeFitter）
            VerticalLayoutGroup vlg = _内容容器.GetComponent<VerticalLayoutGroup>();
            // Width is controlled and expanded so each category container spans the content width.
            // Height is left alone so each container's own ContentSizeFitter sets it.
            if (vlg == null) vlg = _内容容器.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = 8f;
            vlg.padding = new RectOffset(8, 8, 8, 8);
            vlg.childControlWidth = true;
            vlg.childForceExpandWidth = true;
            vlg.childControlHeight = false;
            vlg.childForceExpandHeight = false;

            ContentSizeFitter csf = _内容容器.GetComponent<ContentSizeFitter>();
            if (csf == null) csf = _内容容器.gameObject.AddComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // The content grows to its preferred height, so the scroll range follows the total
            // height of all category grids.
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.enabled = true;

            // 6. 确保分类容器子节点存在
            if (增益建筑容器 == null) 增益建筑容器 = _内容容器.Find("增益建筑");
            // Each container is only filled in when the inspector left it empty, using a direct
            // child of the content with that exact name.
            if (产出建筑容器 == null) 产出建筑容器 = _内容容器.Find("产出建筑");
            if (特殊建筑容器 == null) 特殊建筑容器 = _内容容器.Find("特殊建筑");

            // Reordering runs before the grids are sized. Sizing reads the parent width, which
            // this step does not change.
            调整分类显示顺序();

            // 7. 分类容器 GridLayoutGroup 配置：卡片 2 列，减少竖向堆叠
            配置分类GridLayout(增益建筑容器);
            // A null container returns early inside the call, so missing categories are skipped.
            配置分类GridLayout(产出建筑容器);
            配置分类GridLayout(特殊建筑容器);
        }

        /// <summary>
        /// Moves output, buff and special to the top of the content in that order, each with the
        /// title just before it. A previous sibling counts as a title if it is a TextMeshPro, or if
        /// it has no Graphic but holds one. Sibling indices are read before any move. Example: [T1,
        /// 增益, T2, 产出, T3, 特殊] collects [T2, 产出, T1, 增益, T3, 特殊], which then get indices 0 to 5.
        /// </summary>
        private void 调整分类显示顺序()
        {
            if (_内容容器 == null) return;

            List<Transform> 排列对 = new List<Transform>();
            void 收集对(Transform 容器)
            {
                // Containers that are not direct children of the content are left where they are.
                if (容器 == null || 容器.parent != _内容容器) return;
                int idx = 容器.GetSiblingIndex();
                if (idx > 0)
                {
                    Transform 前子 = _内容容器.GetChild(idx - 1);
                    if (前子 != null && 前子.GetComponent<Graphic>() == null && 前子.GetComponentInChildren<TextMeshProUGUI>(true) != null)
                    {
                        // 前一个子是标题文本（自身没有Graphic），视为标题配对
                        排列对.Add(前子);
                    }
                    else if (前子 != null && 前子.GetComponent<TextMeshProUGUI>() != null)
                    {
                        排列对.Add(前子);
                    }
                }
                排列对.Add(容器);
            }

            收集对(产出建筑容器);
            收集对(增益建筑容器);
            收集对(特殊建筑容器);

            for (int i = 0; i < 排列对.Count; i++)
            {
                if (排列对[i] != null)
                {
                    排列对[i].SetSiblingIndex(i);
                }
            }
        }

        /// <summary>
        /// Cell width is the parent (content) width minus 16 for padding, then minus 10 spacing,
        /// split over 2 columns. Examples: 620 gives 604, so two cells of 297. 380 gives 364 and
        /// 177, which is under 200, so one column of 364. 1200 gives 587, clamped to 500. A zero
        /// width before layout gives -16, so one column, clamped up to 200.
        /// </summary>
        private void 配置分类GridLayout(Transform 容器)
        {
            try
            {
                if (容器 == null) return;

                GridLayoutGroup glg = 容器.GetComponent<GridLayoutGroup>();
                if (glg == null) glg = 容器.gameObject.AddComponent<GridLayoutGroup>();

                RectTransform parentRt = 容器 is RectTransform rt ? rt.parent as RectTransform : null;
                // A container whose parent is not a RectTransform assumes 500 width, which gives
                // 484 and cells of 237.
                float 可用宽度 = parentRt != null ? parentRt.rect.width : 500f;
                // 扣除 Content VerticalLayoutGroup 的左右 padding (8+8=16)
                可用宽度 = 可用宽度 - 16f;
                int 列数 = 2;
                float cellW = (可用宽度 - 10f) / 列数;
                if (cellW < 200f) { 列数 = 1; cellW = 可用宽度; } // 宽度极窄时退化为单列
                cellW = Mathf.Clamp(cellW, 200f, 500f);
                // Card height is fixed at 120 whatever the width.
                glg.cellSize = new Vector2(cellW, 120f);
                glg.spacing = new Vector2(10f, 10f);
                glg.padding = new RectOffset(0, 0, 0, 0);
                glg.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                glg.constraintCount = 列数;
                glg.childAlignment = TextAnchor.UpperCenter;
                glg.startCorner = GridLayoutGroup.Corner.UpperLeft;
                glg.startAxis = GridLayoutGroup.Axis.Horizontal;

                ContentSizeFitter csf = 容器.GetComponent<ContentSizeFitter>();
                if (csf == null) csf = 容器.gameObject.AddComponent<ContentSizeFitter>();
                csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

                // 让子容器 LayoutElement 横向允许扩展，避免窄列挤压卡片
                LayoutElement le = 容器.GetComponent<LayoutElement>();
                if (le == null) le = 容器.gameObject.AddComponent<LayoutElement>();
                // -1 leaves min and preferred sizes unset. flexibleWidth 1 lets the parent
                // VerticalLayoutGroup stretch the container.
                le.minWidth = -1f;
                le.preferredWidth = -1f;
                le.flexibleWidth = 1f;
                le.minHeight = -1f;
                le.preferredHeight = -1f;
            }
            catch (System.Exception e)
            {
                // Layout errors are logged with the container name and not rethrown, so the other
                // containers still get configured.
                Debug.LogError("[建筑选择UI] 配置分类GridLayout 异常 [" + (容器?.name) + "]: " + e.Message);
            }
        }

        private void OnEnable()
        {
            // Runs on every activation: binding (once), then labels, then layout. The layout runs
            // after the labels, so the title text is already set when the container is looked for.
            确保绑定();
            绑定静态文本本地化();
            查找并配置内容容器();

            RectTransform rt = GetComponent<RectTransform>();
            if (rt != null)
            {
                // Skipped when the panel has no RectTransform.
                StartCoroutine(面板弹入动画(rt));
            }
        }

        private void 绑定静态文本本地化()
        {
            bool 中文 = 当前是中文语言();
            // The title is found by the child name 标题 or Title directly under the panel. It gets
            // an I2 term so it follows later language changes.
            TextMeshProUGUI 标题 = transform.Find("标题")?.GetComponent<TextMeshProUGUI>() ?? transform.Find("Title")?.GetComponent<TextMeshProUGUI>();
            if (标题 != null)
            {
                应用I2词条(标题, "家园新版_选择建筑", 中文 ? "选择建筑" : "Select Building");
            }

            // Scans all TextMeshPro texts by their current content, inactive ones included. The
            // first matching rule wins, so a text with several keywords only gets the first.
            TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (TextMeshProUGUI t in texts)
            {
                if (t == null) continue;
                string raw = t.text?.Trim() ?? string.Empty;
                if (string.IsNullOrEmpty(raw)) continue;

                if (raw == "选择建筑" || string.Equals(raw, "Select Building", System.StringComparison.OrdinalIgnoreCase))
                {
                    应用I2词条(t, "家园新版_选择建筑", 中文 ? "选择建筑" : "Select Building");
                    continue;
                }

                if (raw.Contains("产出建筑") || raw.IndexOf("Output", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string label = 家园本地化.取("家园新版_建筑类型名_产出", 中文 ? "产出建筑" : "Output Buildings");
                    // The rewritten label still contains the keyword, so the next enable matches
                    // it again and rewrites it for the current language.
                    t.text = "─ " + label + " ─";
                    continue;
                }

                if (raw.Contains("增益建筑") || raw.IndexOf("Buff", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string label = 家园本地化.取("家园新版_建筑类型名_增益", 中文 ? "增益建筑" : "Buff Buildings");
                    t.text = "─ " + label + " ─";
                    continue;
                }

                if (raw.Contains("特殊建筑") || raw.Contains("其他建筑") || raw.IndexOf("Special", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string label = 家园本地化.取("家园新版_建筑类型名_特殊", 中文 ? "特殊建筑" : "Special Buildings");
                    t.text = "─ " + label + " ─";
                }
            }
        }

        /// <summary>
        /// Reuses or adds an I2 Localize component, sets its term, writes the 家园本地化 text, then
        /// forces an immediate relocalize. A null text or a blank term does nothing.
        /// </summary>
        private static void 应用I2词条(TextMeshProUGUI 文本, string 词条, string 回退)
        {
            if (文本 == null || string.IsNullOrWhiteSpace(词条)) return;
            I2.Loc.Localize loc = 文本.GetComponent<I2.Loc.Localize>();
            if (loc == null) loc = 文本.gameObject.AddComponent<I2.Loc.Localize>();
            loc.Term = 词条;
            loc.enabled = true;
            文本.text = 家园本地化.取(词条, 回退);
            loc.OnLocalize(true);
        }

        private static string 远征描述键(战斗画面.场景 场景)
        {
            // The key ends with the scene enum's name, so each scene has its own description term.
            return "家园新版_远征营帐_描述_" + 场景;
        }

        /// <summary>
        /// Builds the Chinese fallback sentence. Example: interval 30 and value 5 give the scene
        /// name, then "：每30分钟产出5", then the output type name.
        /// </summary>
        private static string 远征描述回退(远征选择项 场景项, int 间隔分钟, int 产出值)
        {
            string 场景名 = 家园本地化.取("地图_" + 场景项.场景, 场景项.场景.ToString());
            string 类型名 = 家园本地化.产出类型名((建筑产出类型)场景项.产出);
            return 场景名 + "：每" + 间隔分钟 + "分钟产出" + 产出值 + 类型名;
        }

        /// <summary>
        /// Scales from 0.75 to 1 over 0.28 s with OutBack easing. Mathf.Lerp clamps its t to 0..1,
        /// so the overshoot is cut off. Eased first reaches 1 at p = 1 - s/c ≈ 0.37, about 0.10 s
        /// in, and the panel holds full size from then on.
        /// </summary>
        private IEnumerator 面板弹入动画(RectTransform rt)
        {
            // If the panel is deactivated mid-animation, the coroutine stops, and this line resets
            // the scale on the next enable.
            rt.localScale = Vector3.one * 0.75f;
            float t = 0f;
            float 总时长 = 0.28f;
            while (t < 总时长)
            {
                t += Time.deltaTime;
                float p = t / 总时长;
                // OutBack
                float s = 1.70158f;
                float c = s + 1f;
                // At p=0 this gives 1 - 2.70158 + 1.70158 = 0. At p=1 it gives 1.
                float eased = 1f + c * Mathf.Pow(p - 1f, 3f) + s * Mathf.Pow(p - 1f, 2f);
                rt.localScale = Vector3.one * Mathf.Lerp(0.75f, 1f, eased > 0f ? eased : 0f);
                yield return null;
            }
            // The last frame can push t past the duration, so the final scale is set exactly.
            rt.localScale = Vector3.one;
        }

        /// <summary>
        /// The only public entry point. The slot is used by the expedition description during the
        /// refresh and later by confirm.
        /// </summary>
        public void 设置目标槽位(建筑槽 槽位)
        {
            _目标槽位 = 槽位;
            刷新列表();
        }

        /// <summary>
        /// Types with no container, or outside the three handled cases, go to the scroll content.
        /// The result can be null when no content was found.
        /// </summary>
        private Transform 获取容器(建筑类型枚举 类型)
        {
            switch (类型)
            {
                case 建筑类型枚举.增益:
                    if (增益建筑容器 != null) return 增益建筑容器;
                    break;
                case 建筑类型枚举.产出:
                    if (产出建筑容器 != null) return 产出建筑容器;
                    break;
                case 建筑类型枚举.其他:
                    if (特殊建筑容器 != null) return 特殊建筑容器;
                    break;
            }
            return _内容容器;
        }

        /// <summary>
        /// Destroy is deferred, so old cards are still present until the frame ends. When the
        /// manager or its save data is missing, the old cards are cleared and no new ones are made.
        /// </summary>
        private void 刷新列表()
        {
            // 清理旧项
            foreach (GameObject go in _生成的项)
            {
                Destroy(go);
            }
            _生成的项.Clear();

            家园管理器 管理 = 家园管理器.Instance;
            if (管理 == null || 管理.存档数据 == null) return;

            // 遍历所有建筑配置
            foreach (建筑配置 config in 管理.建筑配置列表)
            {
                // Configs with no container or no template are skipped, so they get no card.
                Transform 容器 = 获取容器(config.类型);
                if (容器 == null) continue;
                if (建筑项模板 == null) continue;

                GameObject item = Object.Instantiate(建筑项模板, 容器);
                item.SetActive(true);
                _生成的项.Add(item);
                Image cardBg = item.GetComponent<Image>();
                if (cardBg != null)
                    cardBg.color = 卡片默认色;

                // ── 建筑图标 ──
                Image icon = item.transform.Find("Icon")?.GetComponent<Image>() ?? item.transform.Find("图标")?.GetComponent<Image>();
                if (icon != null)
                {
                    if (config.图标 != null)
                    {
                        icon.sprite = config.图标;
                    }
                    icon.preserveAspect = true;
                    RectTransform iconRt = icon.rectTransform;
                    if (iconRt != null)
                    {
                        // The icon is anchored at the left and centred vertically, 38 px in with a
                        // size of 56. It covers x 10 to 66, which is why the description starts at
                        // 72.
                        iconRt.anchorMin = new Vector2(0f, 0.5f);
                        iconRt.anchorMax = new Vector2(0f, 0.5f);
                        iconRt.pivot = new Vector2(0.5f, 0.5f);
                        iconRt.anchoredPosition = new Vector2(38f, 0f);
                        iconRt.sizeDelta = new Vector2(56f, 56f);
                    }
                }

                // ── 类型标签 ──
                bool 中文 = 当前是中文语言();
                // Any type other than buff or output is tagged as special with the purple colour.
                string 类型标签 = config.类型 == 建筑类型枚举.增益
                    ? "<color=#7FD4FF>" + 家园本地化.取("词_增益", "增益") + "</color>"
                    : config.类型 == 建筑类型枚举.产出
                        ? "<color=#FFD873>" + 家园本地化.取("词_产出", "产出") + "</color>"
                    : "<color=#D4A0FF>" + 家园本地化.取("词_特殊", "特殊") + "</color>";

                // ── 描述内容 ──
                TextMeshProUGUI desc = item.transform.Find("Content")?.GetComponent<TextMeshProUGUI>() ?? item.transform.Find("内容")?.GetComponent<TextMeshProUGUI>();
                if (desc != null)
                {
                    RectTransform descRt = desc.rectTransform;
                    if (descRt != null)
                    {
                        // The description stretches over the whole card except 72 px on the left
                        // for the icon, 8 on the right and 6 at top and bottom. Auto-sizing
                        // shrinks the font from 18 down to 11 before text is truncated.
                        descRt.anchorMin = new Vector2(0f, 0f);
                        descRt.anchorMax = new Vector2(1f, 1f);
                        descRt.offsetMin = new Vector2(72f, 6f);
                        descRt.offsetMax = new Vector2(-8f, -6f);
                        descRt.pivot = new Vector2(0f, 1f);
                    }
                    desc.enableWordWrapping = true;
                    desc.overflowMode = TextOverflowModes.Truncate;
                    desc.enableAutoSizing = true;
                    desc.fontSizeMin = 11f;
                    desc.fontSizeMax = 18f;
                    desc.alignment = TextAlignmentOptions.TopLeft;
                    desc.margin = new Vector4(0f, 0f, 0f, 0f);

                    // 增益/产出显示效果，特殊显示功能
                    string enhance;
                    if (config.类型 == 建筑类型枚举.增益)
                    {
                        // A positive float gain is shown as a rounded percentage, e.g. 0.15 shows
                        // "+15%". Otherwise the integer value is shown as a flat bonus.
                        if (config.浮点数增益 > 0f)
                        {
                            enhance = 家园本地化.增益属性名(config.增益属性) + " +" + (config.浮点数增益 * 100).ToString("0") + "%";
                        }
                        else
                        {
                            enhance = 家园本地化.增益属性名(config.增益属性) + " +" + config.整数增益or产出.ToString();
                        }
                    }
                    else if (config.类型 == 建筑类型枚举.产出)
                    {
                        // Expedition camps are recognized by a substring of the config name, not
                        // by a type field.
                        if (config.名称 != null && config.名称.Contains("远征营帐"))
                        {
                            // 详细按照当前建筑等级和选择的场景匹配产出
                            远征选择项 场景项 = (_目标槽位 != null && _目标槽位.获取配置() == config) ? _目标槽位.远征场景 : null;
                            int 显示产出 = 0;
                            if (场景项 != null) {
                                // Output grows by the upgrade value for each level above 1.
                                // Example: base 10, upgrade 4, level 3 gives 18. Level 0 or 1
                                // gives the base value.
                                显示产出 = 场景项.产出值 + 场景项.升级值 * Mathf.Max(0, _目标槽位.等级 - 1);
                            }

                            // 若当前没有选择具体场景，尝试从预制中抓取第一个作为示例
                            建筑信息 信息 = Object.FindObjectOfType<建筑信息>();
                            // With no scene chosen, the first 远征选择项 under the first found 建筑信息's
                            // container is used as an example, showing only its base value.
                            if (场景项 == null && 信息 != null && 信息.远征容器 != null) {
                                for (int i = 0; i < 信息.远征容器.childCount; i++) {
                                    远征选择项 候选 = 信息.远征容器.GetChild(i).GetComponent<远征选择项>();
                                    if (候选 != null) {
                                        场景项 = 候选;
                                        显示产出 = 候选.产出值;
                                        break;
                                    }
                                }
                            }

                            if (场景项 != null)
                            {
                                // Interval and value are raised to at least 1 before formatting,
                                // so a zero config never shows "0".
                                enhance = 家园本地化.格式(
                                    远征描述键(场景项.场景),
                                    远征描述回退(场景项, Mathf.Max(1, config.产出间隔时间), Mathf.Max(1, 显示产出)),
                                    Mathf.Max(1, config.产出间隔时间),
                                    家园工具.格式化数字(Mathf.Max(1, 显示产出)),
                                    家园本地化.产出类型名((建筑产出类型)场景项.产出));
                            }
                            else
                            {
                                enhance = 家园本地化.格式("家园_描述_产出数额", "每{0}分钟产出{1}{2}",
                                    Mathf.Max(1, config.产出间隔时间),
                                    家园工具.格式化数字(Mathf.Max(1, config.整数增益or产出)),
                                    家园本地化.产出类型名(config.产出类型));
                            }
                        }
                        else
                        {
                            enhance = 家园本地化.格式("家园_描述_产出数额", "每{0}分钟产出{1}{2}",
                                Mathf.Max(1, config.产出间隔时间),
                                家园工具.格式化数字(Mathf.Max(1, config.整数增益or产出)),
                                家园本地化.产出类型名(config.产出类型));
                        }
                    }
                    else
                    {
                        // Special buildings show a function description instead of an output or
                        // bonus line.
                        enhance = 家园本地化.建筑功能(config);
                    }

                    // 费用显示
                    string 数量文字 = 家园本地化.取("词_数量", "数量");
                    string 金币文字 = 家园本地化.取("通用_金币", "金币");
                    // The cost text is the wood name, quantity and count, then two spaces, the
                    // gold label and the formatted gold cost.
                    string costText = $"{家园本地化.木材名(config.修建木材类型)} {数量文字} {config.修建木材数量}  {金币文字} {家园工具.格式化数字(config.修建金币)}";
                    string costLine = 家园本地化.格式("家园新版_费用", "费用：{0}", costText);

                    // The bonus line is left out when the text is empty. The name and cost lines
                    // are always present.
                    desc.text =
                        $"<b>{家园本地化.建筑名称(config)}</b> <size=78%>{类型标签}</size>" +
                        (string.IsNullOrEmpty(enhance) ? "" : $"\n<size=74%><color=#F3E5C8>{enhance}</color></size>") +
                        $"\n<size=74%><color=#FFD873>{costLine}</color></size>";
                }
                else
                {
                    Debug.LogWarning($"[建筑选择UI] 模板缺少内容节点(Content/内容): {item.name}", item);
                }

                // 绑定点击事件
                Button itemBtn = item.GetComponent<Button>();
                if (itemBtn == null)
                {
                    Debug.LogWarning($"[建筑选择UI] 项模板缺少Button: {item.name}", item);
                }
                else
                {
                    // The handler is bound to this card's config and object, so a click selects
                    // exactly the card that was clicked.
                    建筑配置 captured = config;
                    GameObject capturedGO = item;
                    itemBtn.onClick.RemoveAllListeners();
                    itemBtn.onClick.AddListener(() => 选中建筑(captured, capturedGO));
                }
            }

            // Any earlier selection belongs to destroyed cards, so the choice is cleared and
            // confirm is disabled until a new click.
            _选中配置 = null;
            if (确认按钮 != null) 确认按钮.interactable = false;
        }

        /// <summary>
        /// Shared by all instances. It is only filled with a non-null sprite and is never cleared.
        /// </summary>
        internal static Sprite _金币SpriteCache = null;

        // 按材料名返回对应 Sprite（树枝/松木/橡木/胡桃/银木）
        private static Sprite 获取材料类型Sprite(string 材料名)
        {
            // Maps five wood names to their material, then asks the resource UI for its icon. An
            // unknown name, a missing resource UI, a missing material or any exception gives null.
            try
            {
                var 资源ui = GamePlay.Instance?.资源;
                if (资源ui == null) return null;
                材料base mat = null;
                switch (材料名)
                {
                    case "树枝":  mat = 资源ui.树枝_材料;  break;
                    case "松木":  mat = 资源ui.松木_材料;  break;
                    case "橡木":  mat = 资源ui.橡木_材料;  break;
                    case "胡桃":  mat = 资源ui.胡桃_材料;  break;
                    case "银木":  mat = 资源ui.银木_材料;  break;
                    default:      return null;
                }
                return mat != null ? 资源ui.获取资源图标(mat) : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// GameObject.Find only sees active objects, so the 货币/金币 sprite is found only while that
        /// object is active. A miss is not cached and is retried on the next call.
        /// </summary>
        internal static Sprite _自动找金币Sprite()
        {
            if (_金币SpriteCache != null) return _金币SpriteCache;
            try
            {
                GameObject 货币 = GameObject.Find("货币");
                if (货币 != null)
                {
                    Image 金币 = 货币.transform.Find("金币")?.GetComponent<Image>();
                    if (金币 != null && 金币.sprite != null)
                    { _金币SpriteCache = 金币.sprite; return _金币SpriteCache; }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Makes a square image child whose LayoutElement fixes its min and preferred size to the
        /// given value.
        /// </summary>
        internal static void _费用行添加图标(Transform parent, string name, Sprite spr, float size)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.LayoutElement));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>(); rt.sizeDelta = new Vector2(size, size);
            var img = go.GetComponent<UnityEngine.UI.Image>(); img.sprite = spr; img.preserveAspect = true;
            var le = go.GetComponent<UnityEngine.UI.LayoutElement>(); le.minWidth = size; le.preferredWidth = size; le.minHeight = size; le.preferredHeight = size;
        }

        /// <summary>
        /// Makes a fixed-width, 20 px high text child. Overflow mode lets longer text draw past
        /// that width.
        /// </summary>
        internal static void _费用行添加文字(Transform parent, string name, string text, UnityEngine.Color color, float fs, float w)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(UnityEngine.UI.LayoutElement));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>(); rt.sizeDelta = new Vector2(w, 20f);
            var tmp = go.GetComponent<TextMeshProUGUI>();
            tmp.text = text; tmp.color = color; tmp.fontSize = fs;
            tmp.alignment = TextAlignmentOptions.TopLeft; tmp.overflowMode = TextOverflowModes.Overflow;
            var le = go.GetComponent<UnityEngine.UI.LayoutElement>(); le.minWidth = w; le.preferredWidth = w; le.minHeight = 20f; le.preferredHeight = 20f;
        }

        /// <summary>
        /// Makes an empty 1 px high spacer with a fixed width for horizontal rows.
        /// </summary>
        internal static void _费用行添加间隔(Transform parent, float w)
        {
            var go = new GameObject("_sp", typeof(RectTransform), typeof(UnityEngine.UI.LayoutElement));
            go.transform.SetParent(parent, false);
            var le = go.GetComponent<UnityEngine.UI.LayoutElement>(); le.minWidth = w; le.preferredWidth = w; le.minHeight = 1f; le.preferredHeight = 1f;
        }

        /// <summary>
        /// Fills the optional MatIcon, MatCnt, GoldIcon and GoldCnt children of a Cost row. A card
        /// without a Cost child is left unchanged.
        /// </summary>
        private void 创建建筑费用行(Transform cardRoot, 建筑配置 config)
        {
            Transform row = cardRoot.Find("Cost");
            if (row == null) return;

            Image matIcon = row.Find("MatIcon")?.GetComponent<Image>();
            TextMeshProUGUI matCnt = row.Find("MatCnt")?.GetComponent<TextMeshProUGUI>();
            Image goldIcon = row.Find("GoldIcon")?.GetComponent<Image>();
            TextMeshProUGUI goldCnt = row.Find("GoldCnt")?.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI summary = row.GetComponent<TextMeshProUGUI>();

            Sprite matSpr = 获取材料类型Sprite(config.修建木材类型);
            if (matIcon != null)
            {
                // The icon is hidden when no sprite is found, so no empty image box is drawn.
                matIcon.gameObject.SetActive(matSpr != null);
                if (matSpr != null) matIcon.sprite = matSpr;
            }
            if (matCnt != null) matCnt.text = $"{家园本地化.取("词_数量", "数量")} {config.修建木材数量}";

            // The inspector sprite takes priority. The scene lookup is used only when it is empty.
            Sprite goldSpr = 金币图标 ?? _自动找金币Sprite();
            if (goldIcon != null)
            {
                goldIcon.gameObject.SetActive(goldSpr != null);
                if (goldSpr != null) goldIcon.sprite = goldSpr;
            }
            if (goldCnt != null) goldCnt.text = 家园工具.格式化数字(config.修建金币);

            // The summary text on the row itself is enabled only when both count texts are
            // missing, so the cost is never shown twice.
            bool fallback = matCnt == null && goldCnt == null;
            if (summary != null)
            {
                summary.enabled = fallback;
                if (fallback) summary.text = $"{家园本地化.木材名(config.修建木材类型)} {家园本地化.取("词_数量","数量")} {config.修建木材数量}  {家园本地化.取("通用_金币", "金币")} {家园工具.格式化数字(config.修建金币)}";
            }
        }

        // ══════════════════════════════════════════════════════════
        //  选中建筑
        // ══════════════════════════════════════════════════════════
        private void 选中建筑(建筑配置 config, GameObject itemGO = null)
        {
            // 取消上次高亮
            if (_选中项GO != null)
            {
                // The previous card goes back to the default colour before the new one is marked.
                Image oldBg = _选中项GO.GetComponent<Image>();
                if (oldBg != null) oldBg.color = 卡片默认色;
            }
            // itemGO is optional. Passing a null config clears the choice and disables confirm.
            _选中配置 = config;
            _选中项GO = itemGO;
            // 高亮当前选中
            if (_选中项GO != null)
            {
                Image bg = _选中项GO.GetComponent<Image>();
                if (bg != null) bg.color = 卡片选中色;
            }

            if (确认按钮 != null)
            {
                确认按钮.interactable = _选中配置 != null;
            }
        }

        private void 确认修建()
        {
            // Does nothing until both a slot and a building are chosen, or when save data is
            // missing.
            if (_目标槽位 == null || _选中配置 == null) return;

            家园管理器 管理 = 家园管理器.Instance;
            if (管理 == null || 管理.存档数据 == null) return;

            // The panel closes right after handing over, whatever the build call does.
            管理.修建建筑(_目标槽位, _选中配置);
            关闭();
        }

        private void 关闭()
        {
            // Hiding the panel means the next activation runs OnEnable again, relocalizing the
            // labels and replaying the animation. The button bindings are not repeated.
            gameObject.SetActive(false);
        }
    }
}

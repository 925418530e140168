/*
 * Shows one shared tooltip panel for every resource icon. 确保Tooltip面板 builds the panel once under
 * the root canvas, with a name line above a description line, and keeps it hidden in static fields
 * that all instances share. When the pointer enters an icon, that icon fills both lines from its
 * own key/fallback pair through L, moves the panel above itself and shows it. Pointer exit or
 * disabling the icon hides it again. 确保Tooltip面板 must run before any hover, because until then
 * OnPointerEnter returns without doing anything.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;

namespace 家园系统
{
    /// <summary>
    /// 挂在资源图标上，悬浮时显示名称 + 描述的 tooltip。
    /// 通过 I2 Localization 获取文本。
    /// </summary>
    public class 家园资源Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Keys are looked up through L; the matching fallback is shown when a key is empty or has
        /// no real translation.
        /// </summary>
        public string 资源名称Key;
        public string 资源描述Key;

        public string 资源名称Fallback;
        public string 资源描述Fallback;

        /// <summary>
        /// These statics belong to the class, not to an icon, so one panel and its two text
        /// components serve every 家园资源Tooltip instance.
        /// </summary>
        private static GameObject _tooltip面板;
        private static TextMeshProUGUI _tooltip名称;
        private static TextMeshProUGUI _tooltip描述;
        private static Canvas _根Canvas;

        /// <summary>
        /// Returns the fallback text for an empty key. A translation that comes back empty, or equal
        /// to the key itself, is treated as untranslated and gives the fallback text too.
        /// </summary>
        private static string L(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key)) return fallback ?? string.Empty;
            string v = LocalizationManager.GetTranslation(key);
            if (!string.IsNullOrEmpty(v) && v != key) return v;
            return fallback ?? string.Empty;
        }

        public static void 确保Tooltip面板(Canvas canvas)
        {
            // Runs only once: later calls return here even with a different canvas, so the panel
            // stays on the first canvas it was built for.
            if (_tooltip面板 != null) return;
            // The panel is parented to this canvas, and OnPointerEnter converts icon positions
            // into its local space, so both use the same coordinates.
            _根Canvas = canvas.rootCanvas != null ? canvas.rootCanvas : canvas;

            // 确保场景里有 EventSystem，否则 OnPointerEnter/Exit 不会触发
            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                var esObj = new GameObject("EventSystem",
                    typeof(UnityEngine.EventSystems.EventSystem),
                    typeof(UnityEngine.EventSystems.StandaloneInputModule));
                // Keeps the EventSystem created here alive through scene loads.
                DontDestroyOnLoad(esObj);
            }
            // Canvas 也需要 GraphicRaycaster 才能接收指针事件
            if (_根Canvas.GetComponent<GraphicRaycaster>() == null)
                _根Canvas.gameObject.AddComponent<GraphicRaycaster>();

            var panel = new GameObject("家园资源Tooltip",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            panel.transform.SetParent(_根Canvas.transform, false);
            var img = panel.GetComponent<Image>();
            img.color = new Color(0.08f, 0.08f, 0.12f, 0.92f);
            // The panel takes no raycasts, so it never catches the pointer away from the icon
            // under it.
            img.raycastTarget = false;
            var panelRT = panel.GetComponent<RectTransform>();
            // Fixed 260x70 box. The pivot is set below so that anchoredPosition places the panel's
            // bottom edge.
            panelRT.sizeDelta = new Vector2(260f, 70f);
            panelRT.pivot = new Vector2(0.5f, 0f); // 面板底部居中，方便从下方定位

            var nameGo = new GameObject("名称",
                typeof(RectTransform), typeof(TextMeshProUGUI));
            nameGo.transform.SetParent(panel.transform, false);
            var nameRT = nameGo.GetComponent<RectTransform>();
            // Name fills the band from 55% of the height to the top, inset 10 px at the sides and
            // 5 px at the top. With a 70 px panel that is 38.5–65 px, about 26 px tall.
            nameRT.anchorMin = new Vector2(0f, 0.55f);
            nameRT.anchorMax = new Vector2(1f, 1f);
            nameRT.offsetMin = new Vector2(10f, 0f);
            nameRT.offsetMax = new Vector2(-10f, -5f);
            _tooltip名称 = nameGo.GetComponent<TextMeshProUGUI>();
            _tooltip名称.fontSize = 16f;
            _tooltip名称.fontStyle = FontStyles.Bold;
            _tooltip名称.color = new Color(1f, 0.9f, 0.5f, 1f);
            _tooltip名称.alignment = TextAlignmentOptions.Left;
            _tooltip名称.enableAutoSizing = false;
            _tooltip名称.overflowMode = TextOverflowModes.Ellipsis;
            _tooltip名称.raycastTarget = false;

            var descGo = new GameObject("描述",
                typeof(RectTransform), typeof(TextMeshProUGUI));
            descGo.transform.SetParent(panel.transform, false);
            var descRT = descGo.GetComponent<RectTransform>();
            // Description fills the lower 55% (0–38.5 px at 70 px height), inset 5 px at the
            // bottom, directly under the name band.
            descRT.anchorMin = new Vector2(0f, 0f);
            descRT.anchorMax = new Vector2(1f, 0.55f);
            descRT.offsetMin = new Vector2(10f, 5f);
            descRT.offsetMax = new Vector2(-10f, 0f);
            _tooltip描述 = descGo.GetComponent<TextMeshProUGUI>();
            _tooltip描述.fontSize = 13f;
            _tooltip描述.color = new Color(0.85f, 0.85f, 0.85f, 1f);
            _tooltip描述.alignment = TextAlignmentOptions.TopLeft;
            // Auto-sizing between 9 and 13 pt lets a long description shrink to fit before it
            // spills past the box.
            _tooltip描述.enableAutoSizing = true;
            _tooltip描述.fontSizeMin = 9f;
            _tooltip描述.fontSizeMax = 13f;
            _tooltip描述.enableWordWrapping = true;
            _tooltip描述.overflowMode = TextOverflowModes.Overflow;
            _tooltip描述.raycastTarget = false;

            // Borrows the font of the first TextMeshPro text under the passed canvas, inactive
            // ones included, so the tooltip matches the UI. If none is found, TMP's default font
            // stays.
            var sourceTmp = canvas.GetComponentInChildren<TextMeshProUGUI>(true);
            if (sourceTmp != null && sourceTmp.font != null)
            {
                _tooltip名称.font = sourceTmp.font;
                _tooltip描述.font = sourceTmp.font;
            }

            // Assigned last because a non-null _tooltip面板 is the "already built" guard here and
            // the "ready" guard in OnPointerEnter.
            _tooltip面板 = panel;
            panel.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_tooltip面板 == null) return;
            // Texts are rewritten on every enter because the single panel is reused by every icon.
            _tooltip名称.text = L(资源名称Key, 资源名称Fallback);
            _tooltip描述.text = L(资源描述Key, 资源描述Fallback);

            // 将 tooltip 放到该图标上方
            var rt = GetComponent<RectTransform>();
            if (rt != null && _根Canvas != null)
            {
                var panelRT = _tooltip面板.GetComponent<RectTransform>();
                // 将图标世界坐标转换为 Canvas 局部坐标
                var iconWorldPos = rt.TransformPoint(rt.rect.center);
                var localPos = (Vector2)_根Canvas.transform.InverseTransformPoint(iconWorldPos);
                float iconHeight = rt.rect.height * rt.lossyScale.y;
                panelRT.anchoredPosition = localPos + Vector2.up * (iconHeight + 8f);
            }

            _tooltip面板.SetActive(true);
            // Moving it to last sibling draws it over the other children of the root canvas.
            _tooltip面板.transform.SetAsLastSibling();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_tooltip面板 != null)
                _tooltip面板.SetActive(false);
        }

        /// <summary>
        /// An icon disabled while hovered would otherwise leave the shared panel showing. Disabling
        /// any icon hides it.
        /// </summary>
        private void OnDisable()
        {
            if (_tooltip面板 != null)
                _tooltip面板.SetActive(false);
        }
    }
}

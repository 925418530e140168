/*
 * Shows a hover tooltip for a forging material. 显示材料信息 hides the other tooltip panels, builds rich
 * text from the item's quality colour, its localized quality and name, and the detail text from
 * 锻造提示工具, then activates the panel. The panel's width is fixed by 应用固定宽度布局. It uses either the
 * wide 词条池宽度 or the width captured in Awake, chosen by 当前加宽, which each show call sets. The height
 * is set one frame later by a coroutine, once TextMeshPro has laid out the new text at that width.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 锻造材料提示框 : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static 锻造材料提示框 instance;
    public TextMeshProUGUI 内容文本;
    private RectTransform rectTransform;
    private RectTransform 内容文本Rect;
    private ContentSizeFitter 提示框SizeFitter;
    private ContentSizeFitter 文本SizeFitter;
    private bool 当前加宽;

    private const float 最小高度 = 150f;
    private const float 水平内边距 = 30f;
    private const float 垂直内边距 = 28f;
    private const float 词条池宽度 = 500f;
    /// <summary>
    /// -1 means no width has been captured; 应用固定宽度布局 falls back to 411 while it is not positive.
    /// </summary>
    private float 默认宽度 = -1f;

    private float 最大高度
    {
        // Example: at a screen height of 1080, 1080 × 0.85 = 918, which beats 800; at 720, 612
        // loses to the floor of 800.
        get { return Mathf.Max(800f, Screen.height * 0.85f); }
    }

    private void Awake()
    {
        instance = this;
        rectTransform = GetComponent<RectTransform>();
        内容文本Rect = 内容文本 != null ? 内容文本.GetComponent<RectTransform>() : null;
        提示框SizeFitter = GetComponent<ContentSizeFitter>();
        文本SizeFitter = 内容文本 != null ? 内容文本.GetComponent<ContentSizeFitter>() : null;
        if (rectTransform != null)
        {
            // rect.width is preferred; sizeDelta.x is used only when layout has not yet produced a
            // positive width.
            默认宽度 = rectTransform.rect.width > 0f ? rectTransform.rect.width : rectTransform.sizeDelta.x;
        }

        跟随鼠标移动 follow = GetComponent<跟随鼠标移动>();
        if (follow != null)
        {
            follow.额外偏移 = new Vector2(40f, 24f);
        }

        // 当前加宽 is still false here, so the panel starts at the default width.
        应用固定宽度布局();
    }

    private void Start()
    {
        gameObject.SetActive(false);
    }

    public void 显示材料信息(Goodsbase 物品, 锻造材料base 材料)
    {
        // Any missing input hides the panel instead of leaving old text on screen.
        if (物品 == null || 材料 == null || 内容文本 == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (层级.Instance != null)
        {
            if (层级.Instance.物品提示 != null)
            {
                层级.Instance.物品提示.gameObject.SetActive(false);
            }
            if (层级.Instance.装备提示框 != null)
            {
                层级.Instance.装备提示框.gameObject.SetActive(false);
            }
        }

        string detail;
        bool shouldWiden;
        // shouldWiden comes from the description generator and later chooses the 500-wide layout.
        detail = 锻造提示工具.生成锻造材料描述(材料, 物品, out shouldWiden);

        string color = 获取品质颜色(物品.品质);
        string rawKey = 物品.物品名字;
        string displayName = I2.Loc.LocalizationManager.GetTranslation(rawKey, true);
        // The name is looked up in three tiers: the raw name, then "物品_" plus the name, then the
        // raw name itself. A tier fails when the translation is empty or just echoes its key.
        if (string.IsNullOrEmpty(displayName) || displayName == rawKey)
        {
            string itemKey = "物品_" + 物品.物品名字;
            displayName = I2.Loc.LocalizationManager.GetTranslation(itemKey, true);
            if (string.IsNullOrEmpty(displayName) || displayName == itemKey)
            {
                displayName = 物品.物品名字;
            }
        }
        string quality = 锻造提示工具.获取品质本地化文本(物品.品质);
        内容文本.text = $"<size=120%><color={color}><b>{quality} {displayName}</b></color></size>\n\n{detail}";

        gameObject.SetActive(true);
        // This is set before the layout call so the new width applies at once.
        当前加宽 = shouldWiden;
        应用固定宽度布局();
        // Cancels any height pass still pending from an earlier call, so only the newest text gets
        // measured.
        StopAllCoroutines();
        StartCoroutine(延迟调整高度());
    }

    private IEnumerator 延迟调整高度()
    {
        // Waiting one frame lets the new text and width settle before measuring.
        yield return null;
        调整提示框高度();
    }

    private void 调整提示框高度()
    {
        if (内容文本 == null || rectTransform == null)
        {
            return;
        }

        // Width and padding are reapplied so preferredHeight is measured at the final width.
        应用固定宽度布局();

        if (内容文本Rect == null)
        {
            return;
        }

        Canvas.ForceUpdateCanvases();
        内容文本.ForceMeshUpdate(true, true);
        float preferredHeight = 内容文本.preferredHeight;
        // When preferredHeight is unusable, the height is estimated as line count × fontSize ×
        // lineSpacing, or 94 when there are no lines.
        if (preferredHeight <= 0f || float.IsNaN(preferredHeight) || float.IsInfinity(preferredHeight))
        {
            TMP_TextInfo textInfo = 内容文本.textInfo;
            if (textInfo != null && textInfo.lineCount > 0)
            {
                preferredHeight = textInfo.lineCount * 内容文本.fontSize * 内容文本.lineSpacing;
            }
            else
            {
                preferredHeight = 94f;
            }
        }

        // Example: preferred 300 gives 300 + 56 = 356, which is kept; preferred 50 gives 106,
        // which is raised to the 150 minimum.
        float totalHeight = preferredHeight + 垂直内边距 * 2f;
        totalHeight = Mathf.Clamp(totalHeight, 最小高度, 最大高度);

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
        Canvas.ForceUpdateCanvases();
    }

    private void 应用固定宽度布局()
    {
        // Horizontal fitting is released so the explicit width below is not overridden; vertical
        // fitting is left as configured.
        if (提示框SizeFitter != null)
        {
            提示框SizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        }

        if (内容文本 != null)
        {
            内容文本.enableAutoSizing = false;
            内容文本.fontSize = 20f;
            内容文本.enableWordWrapping = true;
            内容文本.overflowMode = TextOverflowModes.Overflow;
        }

        if (文本SizeFitter != null)
        {
            文本SizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        }

        // Width is 500 when widened, else the captured default width, else 411.
        float targetWidth = 当前加宽 ? 词条池宽度 : (默认宽度 > 0f ? 默认宽度 : 411f);
        if (rectTransform != null)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
        }

        if (内容文本Rect != null)
        {
            // The text stretches to fill the panel, inset 30 on each side and 28 top and bottom,
            // matching the doubled 垂直内边距 in the height sum.
            内容文本Rect.anchorMin = Vector2.zero;
            内容文本Rect.anchorMax = Vector2.one;
            内容文本Rect.pivot = new Vector2(0.5f, 0.5f);
            内容文本Rect.offsetMin = new Vector2(水平内边距, 垂直内边距);
            内容文本Rect.offsetMax = new Vector2(-水平内边距, -垂直内边距);
        }
    }

    private string 获取品质颜色(int 品质)
    {
        // Qualities 1–7 each get their own colour; any other value gets the same colour as 1.
        switch (品质)
        {
            case 1: return "#FFFFFF";
            case 2: return "#00FF00";
            case 3: return "#0080FF";
            case 4: return "#8000FF";
            case 5: return "#FF8000";
            case 6: return "#FF0000";
            case 7: return "#FFD700";
            default: return "#FFFFFF";
        }
    }
}

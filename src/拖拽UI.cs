/*
 * Lets a UI panel be dragged with the right mouse button inside its parent RectTransform. The
 * begin handler stores where the pointer sits on the panel. Each drag event turns the pointer into
 * a parent-local position, subtracts that offset and clamps the panel inside the parent's visible
 * area, then records the position. A per-instance flag and a static counter track whether any
 * panel is being right-dragged. The flag is cleared by OnEndDrag, by Update once the button is
 * released, and by OnDisable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class 拖拽UI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private RectTransform rectTransform;
    private Canvas canvas;
    private CanvasScaler canvasScaler;
    private Vector2 pointerOffset;
    /// <summary>
    /// Last anchoredPosition written by a drag; it stays Vector2.zero until the first successful
    /// drag.
    /// </summary>
    public Vector2 最近锚点位置 { get; private set; } = Vector2.zero;
    /// <summary>
    /// 窗口是否已被用户手动拖拽过。首次设置时为 false，此后被设为 true，
    /// 可用于防止按钮回调自动弹窗覆盖用户已调整过的位置。
    /// </summary>
    public bool 已拖拽过 { get; private set; }
    /// <summary>
    /// Keeps this instance from adding to or removing from the shared counter more than once per
    /// drag.
    /// </summary>
    private bool 本组件正在右键拖拽;
    /// <summary>
    /// Shared by all instances; it counts panels currently marked as right-dragging.
    /// </summary>
    private static int 全局右键拖拽计数;

    /// <summary>
    /// 是否有任意拖拽UI正在响应右键拖拽。
    /// 窗口左右键点击穿透会读取这个状态，避免右键拖动窗口时误点底下的UI。
    /// </summary>
    public static bool 正在右键拖拽任意UI
    {
        get { return 全局右键拖拽计数 > 0; }
    }

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        // If the parent Canvas is missing, this stays null. Awake then disables the component
        // right after.
        canvasScaler = canvas?.GetComponent<CanvasScaler>();
        if (rectTransform == null || canvas == null)
        {
            Debug.LogWarning("[拖拽UI] 缺少RectTransform或父级Canvas，已禁用该组件以避免错误。");
            enabled = false;
            return;
        }

        // 关闭透明网格剔除：确保UI元素即使alpha=0也会正确接收输入事件
        var canvasRenderer = GetComponent<CanvasRenderer>();
        if (canvasRenderer != null)
        {
            canvasRenderer.cullTransparentMesh = false;
        }

        // 确保背景Image保留最小alpha
        var backgroundImage = GetComponent<Image>();
        // Raises a fully transparent background to a tiny non-zero alpha, keeping the image
        // hit-testable without making it visibly opaque.
        if (backgroundImage != null && backgroundImage.color.a < 0.003921569f)
        {
            backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, 0.003921569f);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Right)
        {
            return;
        }

        if (!enabled || rectTransform == null || canvas == null)
        {
            return;
        }

        // Marked at drag begin so 正在右键拖拽任意UI is already true before the first OnDrag.
        标记右键拖拽开始();

        // The stored offset is the pointer position relative to the panel's pivot, so the panel
        // keeps its grip point while it moves.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rectTransform, eventData.position, eventData.pressEventCamera, out pointerOffset))
        {
            // 如果初始偏移量无效，设为零
            if (float.IsNaN(pointerOffset.x) || float.IsNaN(pointerOffset.y) ||
                float.IsInfinity(pointerOffset.x) || float.IsInfinity(pointerOffset.y))
            {
                pointerOffset = Vector2.zero;
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Right)
        {
            return;
        }

        if (!enabled || rectTransform == null || canvas == null)
        {
            return;
        }

        // Calling this again is harmless because of the per-instance flag, and it still marks a
        // drag whose begin event did not run.
        标记右键拖拽开始();
        隐藏拖拽期间提示();

        Vector2 localPointerPosition;
        // Bounds come from the direct parent. A parent without a RectTransform makes every drag
        // event do nothing.
        RectTransform canvasRectTransform = rectTransform.parent as RectTransform;
        if (canvasRectTransform == null)
        {
            return;
        }

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRectTransform, eventData.position, eventData.pressEventCamera, out localPointerPosition))
        {
            Vector2 拖拽目标位置 = localPointerPosition - pointerOffset;

            // 检查输入值
            if (float.IsNaN(localPointerPosition.x) || float.IsNaN(localPointerPosition.y) ||
                float.IsInfinity(localPointerPosition.x) || float.IsInfinity(localPointerPosition.y) ||
                float.IsNaN(拖拽目标位置.x) || float.IsNaN(拖拽目标位置.y) ||
                float.IsInfinity(拖拽目标位置.x) || float.IsInfinity(拖拽目标位置.y))
            {
                return;
            }

            // 获取RectTransform和画布尺寸
            Vector2 panelSize = rectTransform.rect.size;
            Vector2 canvasSize = canvasRectTransform.rect.size;

            // 确保尺寸有效
            if (float.IsNaN(panelSize.x) || float.IsNaN(panelSize.y) ||
                float.IsInfinity(panelSize.x) || float.IsInfinity(panelSize.y) ||
                float.IsNaN(canvasSize.x) || float.IsNaN(canvasSize.y) ||
                float.IsInfinity(canvasSize.x) || float.IsInfinity(canvasSize.y))
            {
                return;
            }

            Vector2 变换后的画布尺寸 = canvasSize;

            // CanvasScaler 适配：在 ScaleWithScreenSize 模式下，
            // 将参考分辨率限制到与当前宽高比匹配的可见矩形。
            if (canvasScaler != null && canvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
            {
                Vector2 refRes = canvasScaler.referenceResolution;
                float screenAspect = (float)Screen.width / Screen.height;
                float refAspect = refRes.x / refRes.y;
                if (screenAspect > refAspect)
                {
                    float 实际可见宽度 = refRes.x / screenAspect;
                    变换后的画布尺寸.y = Mathf.Min(canvasSize.y, 实际可见宽度);
                }
                else if (screenAspect < refAspect)
                {
                    float 实际可见高度 = refRes.y * screenAspect;
                    变换后的画布尺寸.x = Mathf.Min(canvasSize.x, 实际可见高度);
                }
            }

            // 获取父级的缩放值
            float 主画布X缩放 = canvasRectTransform.localScale.x;
            float 主画布Y缩放 = canvasRectTransform.localScale.y;

            // 如果父画布有缩放，除以缩放值获取局部空间的实际尺寸
            if (主画布X缩放 > 0.01f && 主画布X缩放 != 1f)
            {
                变换后的画布尺寸.x /= 主画布X缩放;
            }
            if (主画布Y缩放 > 0.01f && 主画布Y缩放 != 1f)
            {
                变换后的画布尺寸.y /= 主画布Y缩放;
            }

            Vector2 pivot = rectTransform.pivot;
            Vector2 anchorMin = rectTransform.anchorMin;
            Vector2 anchorMax = rectTransform.anchorMax;
            Vector2 锚点中心 = (anchorMin + anchorMax) / 2f;

            // 计算边界
            float 左侧边界 = -锚点中心.x * 变换后的画布尺寸.x + panelSize.x * pivot.x;
            float 右侧边界 = (1 - 锚点中心.x) * 变换后的画布尺寸.x - panelSize.x * (1 - pivot.x);
            float 底部边界 = -锚点中心.y * 变换后的画布尺寸.y + panelSize.y * pivot.y;
            float 顶部边界 = (1 - 锚点中心.y) * 变换后的画布尺寸.y - panelSize.y * (1 - pivot.y);

            // 确保边界值有效
            if (左侧边界 > 右侧边界)
            {
                左侧边界 = 拖拽目标位置.x;
                右侧边界 = 拖拽目标位置.x;
            }

            if (底部边界 > 顶部边界)
            {
                底部边界 = 拖拽目标位置.y;
                顶部边界 = 拖拽目标位置.y;
            }

            拖拽目标位置.x = Mathf.Clamp(拖拽目标位置.x, 左侧边界, 右侧边界);
            拖拽目标位置.y = Mathf.Clamp(拖拽目标位置.y, 底部边界, 顶部边界);

            // 最终检查，确保设置到rectTransform的值有效
            if (float.IsNaN(拖拽目标位置.x) || float.IsNaN(拖拽目标位置.y) ||
                float.IsInfinity(拖拽目标位置.x) || float.IsInfinity(拖拽目标位置.y))
            {
                return;
            }

            rectTransform.anchoredPosition = 拖拽目标位置;
            // Set only when a position is actually written. Drags that hit an early return leave
            // it unchanged.
            已拖拽过 = true;
            最近锚点位置 = rectTransform.anchoredPosition;
            // 新手引导：通知窗口已被移动
            try { 新手引导管理器.Instance?.移动窗口完成(); } catch { }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Right)
        {
            return;
        }

        标记右键拖拽结束();
    }

    void Update()
    {
        // Clears the drag state when the right button is up but OnEndDrag never arrived. Without
        // this, the shared counter could stay above zero.
        if (本组件正在右键拖拽 && !Input.GetMouseButton(1))
        {
            标记右键拖拽结束();
        }
    }

    void OnDisable()
    {
        // A panel disabled mid-drag also releases its share of the shared counter.
        标记右键拖拽结束();
    }

    private void 标记右键拖拽开始()
    {
        if (本组件正在右键拖拽)
        {
            return;
        }

        本组件正在右键拖拽 = true;
        全局右键拖拽计数++;
        // Guards against a negative counter, for example after a wraparound, by resetting it to 0.
        if (全局右键拖拽计数 < 0)
        {
            全局右键拖拽计数 = 0;
        }
    }

    private void 标记右键拖拽结束()
    {
        if (!本组件正在右键拖拽)
        {
            return;
        }

        本组件正在右键拖拽 = false;
        // Never goes below zero, even if the counter was reset elsewhere.
        全局右键拖拽计数 = Mathf.Max(0, 全局右键拖拽计数 - 1);
    }

    /// <summary>
    /// 拖拽窗口时暂时关闭悬停提示，避免提示框层级或位置覆盖拖拽中的窗口视觉。
    /// 这些提示框由各自的悬停系统按新鼠标状态重新打开，不改变原有显示规则。
    /// </summary>
    private void 隐藏拖拽期间提示()
    {
        // Hides every tooltip object that 层级 exposes, skipping any that are null. It runs on each
        // drag event, so tooltips stay hidden for the whole drag.
        if (层级.Instance == null)
        {
            return;
        }

        if (层级.Instance.装备提示框 != null)
        {
            层级.Instance.装备提示框.SetActive(false);
        }

        if (层级.Instance.技能对比提示框 != null)
        {
            层级.Instance.技能对比提示框.SetActive(false);
        }

        if (层级.Instance.介绍提示框 != null)
        {
            层级.Instance.介绍提示框.SetActive(false);
        }

        if (层级.Instance.小提示框 != null)
        {
            层级.Instance.小提示框.SetActive(false);
        }

        if (层级.Instance.资源提示框 != null)
        {
            层级.Instance.资源提示框.SetActive(false);
        }

        if (层级.Instance.物品提示 != null)
        {
            层级.Instance.物品提示.gameObject.SetActive(false);
        }
    }

    // 检查两个RectTransform是否相交
    bool RectTransformIntersects(RectTransform a, RectTransform b)
    {
        if (a == null || b == null)
        {
            return false;
        }

        // Both rects are built the same way, so Overlaps compares them in one shared space.
        Rect aRect = RectTransformToScreenSpace(a);
        Rect bRect = RectTransformToScreenSpace(b);

        return aRect.Overlaps(bRect);
    }

    // 将RectTransform转换为屏幕空间的矩形
    Rect RectTransformToScreenSpace(RectTransform transform)
    {
        if (transform == null)
        {
            return new Rect(Vector2.zero, Vector2.zero);
        }

        // lossyScale turns the local rect size into world units, including any scaling from
        // parents.
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);

        // 检查size是否有效
        if (float.IsNaN(size.x) || float.IsNaN(size.y) ||
            float.IsInfinity(size.x) || float.IsInfinity(size.y))
        {
            return new Rect(Vector2.zero, Vector2.zero);
        }

        Vector3 轴心偏移 = rectTransform.pivot;
        轴心偏移.x -= 0.5f;
        轴心偏移.y -= 0.5f;
        // Moves the transform's position by the pivot's distance from the centre, scaled by size,
        // to reach the rect's centre. The return line then steps back half the size to reach the
        // corner.
        Vector2 position = (Vector2)transform.position - (Vector2)轴心偏移 * size;

        // 检查position是否有效
        if (float.IsNaN(position.x) || float.IsNaN(position.y) ||
            float.IsInfinity(position.x) || float.IsInfinity(position.y))
        {
            return new Rect(Vector2.zero, Vector2.zero);
        }

        return new Rect(position - size * 0.5f, size);
    }
}

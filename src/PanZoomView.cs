/*
 * Pans and zooms a UI RectTransform from pointer events: dragging moves its anchored position, and
 * scrolling sets a clamped uniform scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 可拖动平移、滚轮缩放的视图：拖动移动内容，滚轮在 minScale 与 maxScale 之间缩放。
/// </summary>
public class PanZoomView : MonoBehaviour, IScrollHandler, IDragHandler, IBeginDragHandler
{
    public RectTransform target; // 图标容器（内容）
    public float zoomSpeed = 0.1f;
    public float minScale = 1f;
    public float maxScale = 2.5f;
    public float dragSpeed = 1f;

    private Vector2 lastPos;

    void Awake()
    {
        if (target == null) target = GetComponent<RectTransform>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        lastPos = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (target == null) return;
        // OnBeginDrag seeds lastPos, so the first drag frame moves by the pointer's movement since
        // the press rather than from a stale position.
        Vector2 delta = (eventData.position - lastPos) * dragSpeed;
        lastPos = eventData.position;
        target.anchoredPosition += delta;
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (target == null) return;
        // Reads only the x scale; for example, 1.0 plus a scroll of 1 times 0.1 gives 1.1, then
        // clamped to the range.
        float newScale = Mathf.Clamp(target.localScale.x + eventData.scrollDelta.y * zoomSpeed,
                                     minScale, maxScale);
        target.localScale = new Vector3(newScale, newScale, 1f);
    }
}

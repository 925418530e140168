/*
 * Hands a scroll-wheel event received by this UI element to the nearest ScrollRect on this object
 * or its ancestors, then marks the event used.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace 新功能.通用
{
    /// <summary>
    /// 将滚轮事件转发给父级 ScrollRect。
    /// 适用于放在可滚动列表中的文本或其他子控件，避免滚轮悬停在子控件时无法滚动。
    /// </summary>
    public class ForwardScrollToParent : MonoBehaviour, IScrollHandler
    {
        public void OnScroll(PointerEventData eventData)
        {
            // 使用 GetComponentInParent 递归向上查找父级 ScrollRect（即使在嵌套层级中也能正确找到最近的ScrollRect）
            ScrollRect parentScrollRect = GetComponentInParent<ScrollRect>(true);
            // GetComponentInParent checks this GameObject first, and passing true includes
            // inactive objects. If no ScrollRect is found, the event is left unused.
            if (parentScrollRect != null)
            {
                parentScrollRect.OnScroll(eventData);
                eventData.Use();
            }
        }
    }
}

/*
 * Handles every drag stage, from potential drag through end drag, on this panel and marks each
 * event as used, so dragging here does not scroll the enclosing ScrollRect. A null event is
 * skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace 家园系统
{
    /// <summary>
    /// 挂在 ScrollRect 内部需要阻止拖拽滚动的 Panel 上。
    /// 作用：
    ///   把指针拖拽事件标记为 Use，拖拽不再带动外层滚动。
    /// </summary>
    public class 滚动拖拽拦截器 : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData?.Use();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            eventData?.Use();
        }

        public void OnDrag(PointerEventData eventData)
        {
            eventData?.Use();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            eventData?.Use();
        }
    }
}

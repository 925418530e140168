/*
 * Each frame there is wheel input, this raycasts the UI under the mouse and walks the hits in
 * order. Hits that already have a scroll handler on themselves or a parent are skipped. The scroll
 * goes to the first usable ScrollRect found, either through the hit's parents or through a
 * Scrollbar's parents. At most one ScrollRect is scrolled per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace 新功能.通用
{
    /// <summary>
    /// 全局滚轮路由器：
    /// 系统级兜底方案，确保滚轮始终能滚动到 ScrollRect。
    /// 
    /// 工作原理：
    ///   1. 每帧检测是否有鼠标滚轮输入
    ///   2. 使用射线检测 EventSystem.RaycastAll 获取指针下方的所有 UI 元素
    ///   3. 找到第一个自身及父级都没有 IScrollHandler、但可找到可用 ScrollRect 的元素
    ///   4. 将滚动转发给该 ScrollRect
    /// </summary>
    public class GlobalScrollRouter : MonoBehaviour
    {
        /// <summary>
        /// Reused across frames and cleared before each raycast, so no new list is allocated per
        /// frame.
        /// </summary>
        private readonly List<RaycastResult> hits = new List<RaycastResult>();

        private void Update()
        {
            // 仅当有滚轮输入时处理
            if (EventSystem.current == null) return;

            Vector2 scrollDelta = Input.mouseScrollDelta;
            // Returns early when both axes are near zero, so frames without wheel input do no
            // raycasting.
            if (Mathf.Approximately(scrollDelta.x, 0f) && Mathf.Approximately(scrollDelta.y, 0f))
                return;

            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.position = Input.mousePosition;
            ped.scrollDelta = scrollDelta;

            hits.Clear();
            // RaycastAll returns hits sorted by the EventSystem, so the loop reaches the topmost
            // elements first.
            EventSystem.current.RaycastAll(ped, hits);

            if (hits.Count == 0) return;

            // 按命中顺序查找第一个可滚动的 ScrollRect
            for (int i = 0; i < hits.Count; i++)
            {
                GameObject go = hits[i].gameObject;

                // 该元素或其父级已有滚轮处理器，交由标准事件系统处理，跳过
                if (ExecuteEvents.GetEventHandler<IScrollHandler>(go) != null)
                {
                    continue;
                }

                // 查找该元素及其父级链上的 ScrollRect
                ScrollRect scrollRect = FindUsableScrollRect(go);
                if (scrollRect != null)
                {
                    // 手动模拟 ScrollRect 默认滚动行为
                    scrollRect.OnScroll(ped);
                    // Stops after the first ScrollRect that takes the scroll, so overlapping rects
                    // are not scrolled twice.
                    break;
                }
            }
        }

        /// <summary>
        /// 沿父级链向上查找可使用的 ScrollRect。
        /// </summary>
        private static ScrollRect FindUsableScrollRect(GameObject go)
        {
            if (go == null) return null;

            // 先检查当前对象及其父链
            ScrollRect sr = go.GetComponentInParent<ScrollRect>(true);
            // Only the nearest ScrollRect in the parent chain is tried first; if it is unusable,
            // the Scrollbar route is tried.
            if (IsUsable(sr)) return sr;

            // 如果有 Scroll 条，其关联 ScrollRect 可能不在直接父链上
            Scrollbar bar = go.GetComponentInParent<Scrollbar>(true);
            if (bar != null)
            {
                // GetComponentsInParent starts at the scrollbar's own object and walks upward, so
                // the nearest usable rect wins.
                var rects = bar.GetComponentsInParent<ScrollRect>(true);
                for (int i = 0; i < rects.Length; i++)
                {
                    if (IsUsable(rects[i])) return rects[i];
                }
            }

            return null;
        }

        private static bool IsUsable(ScrollRect sr)
        {
            // A rect counts as usable only if it is active, enabled, vertical and has content set,
            // so horizontal-only rects are never chosen.
            return sr != null
                && sr.isActiveAndEnabled
                && sr.vertical
                && sr.content != null;
        }
    }
}

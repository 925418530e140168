/*
 * Shows short toast messages one after another. Callers queue a text and a kind through the static
 * entry point, and a single coroutine drains the queue, spawning a copy of a template under a
 * container for each message. Each toast is coloured by kind and sized to its text. It slides in,
 * holds, then fades out and is destroyed before the next one starts. Every call uses the instance
 * registered in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace 家园系统
{
    /// <summary>
    /// 家园提示管理器，负责显示动态的 Toast 消息
    /// </summary>
    public class 家园提示 : MonoBehaviour
    {
        public static 家园提示 Instance { get; private set; }

        [Header("场景引用")]
        public Transform 提示容器;
        public GameObject 提示项模板;

        // 提示队列
        private readonly Queue<(string 内容, 提示类型 类型)> _队列 
            = new Queue<(string, 提示类型)>();
        /// <summary>
        /// True while the draining coroutine runs; it stops 显示 from starting a second one, which
        /// would show toasts on top of each other.
        /// </summary>
        private bool _正在显示;

        // 颜色配置
        private static readonly Color 成功色 = new Color(0.2f, 0.75f, 0.3f, 0.95f);
        private static readonly Color 失败色 = new Color(0.85f, 0.2f, 0.2f, 0.95f);
        private static readonly Color 信息色 = new Color(0.95f, 0.78f, 0.25f, 0.95f);

        // 提示框动态宽度配置
        private const float 提示最小宽度 = 320f;
        private const float 提示最大宽度 = 680f;
        private const float 提示最小高度 = 72f;
        private const float 文本左右边距 = 26f;
        private const float 文本上下边距 = 12f;

        private void Awake() => Instance = this;

        /// <summary>
        /// 显示提示
        /// </summary>
        public static void 显示(string 内容, 提示类型 类型 = 提示类型.信息)
        {
            // Messages sent before any instance has run Awake are dropped.
            if (Instance == null) return;
            Instance._队列.Enqueue((内容, 类型));
            if (!Instance._正在显示)
                Instance.StartCoroutine(Instance.显示队列());
        }

        private IEnumerator 显示队列()
        {
            // StartCoroutine runs this up to the first yield before returning. So the flag is
            // already set when 显示 returns, and a second call in the same frame only enqueues.
            _正在显示 = true;
            while (_队列.Count > 0)
            {
                var (内容, 类型) = _队列.Dequeue();
                // Waiting on the nested coroutine keeps toasts one at a time, in order of arrival.
                yield return StartCoroutine(显示单条(内容, 类型));
            }
            _正在显示 = false;
        }

        private IEnumerator 显示单条(string 内容, 提示类型 类型)
        {
            // Without a template or container the message is skipped and the queue moves on.
            if (提示项模板 == null || 提示容器 == null) yield break;

            GameObject go = Instantiate(提示项模板, 提示容器);
            go.SetActive(true);

            // 设置背景色
            var bgImage = go.GetComponent<Image>();
            if (bgImage != null)
                bgImage.color = 类型 switch
                {
                    提示类型.成功 => 成功色,
                    提示类型.失败 => 失败色,
                    _ => 信息色
                };

            // 设置文字
            var txt = go.GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null) txt.text = 内容;

            RectTransform rt = go.GetComponent<RectTransform>();
            // The added CanvasGroup carries the fade for the whole toast, background and text
            // together.
            CanvasGroup cg = go.AddComponent<CanvasGroup>();

            // 初始大小自适应：文字根据内容动态撑开，不足最小宽度时保持美观
            if (rt != null && txt != null)
            {
                var txtRect = txt.rectTransform;
                txt.enableWordWrapping = true;
                txt.overflowMode = TextOverflowModes.Overflow;
                txt.enableAutoSizing = true;
                if (txt.fontSizeMax <= 0) txt.fontSizeMax = txt.fontSize;
                txt.fontSizeMax = Mathf.Min(txt.fontSizeMax, txt.fontSize);
                // Auto-sizing may shrink the text from its set size down to 68% of it, but never
                // below 18.
                txt.fontSizeMin = Mathf.Max(18f, txt.fontSizeMax * 0.68f);

                txtRect.anchorMin = Vector2.zero;
                txtRect.anchorMax = Vector2.one;
                txtRect.pivot = new Vector2(0.5f, 0.5f);
                txtRect.offsetMin = new Vector2(文本左右边距, 文本上下边距);
                txtRect.offsetMax = new Vector2(-文本左右边距, -文本上下边距);

                float 测量宽度 = Mathf.Max(120f, 提示最大宽度 - 文本左右边距 * 2f);
                Vector2 首选尺寸 = txt.GetPreferredValues(内容, 测量宽度, 1000f);
                // Text is measured against 628 units, which is 680 minus both side margins. For
                // example, a preferred width of 200 plus 52 of margin is raised to the 320
                // minimum. The height never drops below 72.
                float 提示宽度 = Mathf.Clamp(首选尺寸.x + 文本左右边距 * 2f, 提示最小宽度, 提示最大宽度);
                float 提示高度 = Mathf.Max(提示最小高度, 首选尺寸.y + 文本上下边距 * 2f);

                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 提示宽度);
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 提示高度);
            }

            // 动画参数
            float duration = 0.25f;
            float startY = -30f;
            float endY = 0f;
            float t = 0f;

            // 1. 滑入 + 淡入 (ease-out)
            while (t < duration)
            {
                float p = t / duration;
                // Cubic ease-out: position and alpha change quickly at first and settle at the
                // end. The lines after the loop snap to the exact end values that the last frame
                // misses.
                float ease = 1f - Mathf.Pow(1f - p, 3f);
                rt.anchoredPosition = new Vector2(0, Mathf.Lerp(startY, endY, ease));
                cg.alpha = ease;
                yield return null;
                t += Time.deltaTime;
            }
            rt.anchoredPosition = new Vector2(0, endY);
            cg.alpha = 1f;

            // 2. 停留
            yield return new WaitForSeconds(1.2f);

            // 3. 淡出 + 向上滑出
            float fadeTime = 0.4f;
            // Fades out over 0.4 s while rising 20 units, then the toast is destroyed. The 1.2 s
            // hold and both loops use scaled time, so a toast stalls while Time.timeScale is 0.
            t = 0f;
            while (t < fadeTime)
            {
                float p = t / fadeTime;
                cg.alpha = 1f - p;
                rt.anchoredPosition = new Vector2(0, endY + p * 20f);
                yield return null;
                t += Time.deltaTime;
            }

            Destroy(go);
        }
    }
}

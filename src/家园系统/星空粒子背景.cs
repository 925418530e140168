/*
 * Fills its own RectTransform with a configurable number of small UI Image stars at random
 * positions. Each star drifts in a fixed random direction and pulses in alpha. Stars are built
 * only on the first enable; later enables and disables just toggle them, so changing 粒子数量
 * afterwards has no effect. Update moves the stars every other frame, wraps them across the rect's
 * edges, and skips all work while the home manager reports that visuals should not play.
 */
using UnityEngine;
using System.Collections.Generic;

namespace 家园系统
{
    /// <summary>
    /// 星空粒子背景效果（数量可配）
    /// 挂到 UI 节点上即可：
    ///   - 自动在自身 RectTransform 范围内生成指定数量的星星 Image
    ///   - 每颗星持续漂移 + 呼吸闪烁，形成"星星在飘"的感觉
    ///   - 完全是纯 UI 渲染，不跑粒子系统
    /// </summary>
    public class 星空粒子背景 : MonoBehaviour
    {
        [Header("粒子设置")]
        public int 粒子数量 = 120;
        public float 最小尺寸 = 2f;
        public float 最大尺寸 = 6f;
        public float 最小速度 = 6f;
        public float 最大速度 = 20f;
        public float 最小亮度 = 0.65f;
        public float 最大亮度 = 1f;
        public float 闪烁速度 = 0.6f;

        [Header("颜色")]
        public Color 星星颜色A = new Color(1f, 0.97f, 0.76f, 1f);
        public Color 星星颜色B = new Color(0.72f, 0.86f, 1f, 1f);

        private readonly List<星星数据> _星星列表 = new List<星星数据>();
        private RectTransform _rt;
        private int _帧计数;

        /// <summary>
        /// Per-star state: velocity in pixels per second, plus a random phase, period and base
        /// brightness for the pulse.
        /// </summary>
        private class 星星数据
        {
            public RectTransform rt;
            public UnityEngine.UI.Image img;
            public Vector2 速度;
            public float 相位;
            public float 闪烁周期;
            public float 基础亮度;
        }

        private void Awake()
        {
            _rt = GetComponent<RectTransform>();
            if (_rt == null) _rt = gameObject.AddComponent<RectTransform>();
        }

        private void OnEnable()
        {
            if (_星星列表.Count == 0)
                生成星星();
            else
            {
                foreach (var s in _星星列表)
                    if (s.rt != null) s.rt.gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            foreach (var s in _星星列表)
                if (s.rt != null) s.rt.gameObject.SetActive(false);
        }

        private void 生成星星()
        {
            // The rect size is read when the stars are created. If the rect is zero-sized at the
            // first enable, every star starts at the corner.
            for (int 计数 = 0; 计数 < 粒子数量; 计数++)
            {
                var go = new GameObject("★", typeof(RectTransform), typeof(CanvasRenderer), typeof(UnityEngine.UI.Image));
                go.transform.SetParent(transform, false);

                var rt = go.GetComponent<RectTransform>();
                float 宽 = _rt.rect.width;
                float 高 = _rt.rect.height;

                // With both anchors at the bottom-left corner, anchoredPosition values in 0..宽 and
                // 0..高 cover the whole rect.
                rt.anchorMin = rt.anchorMax = Vector2.zero;
                rt.sizeDelta = Vector2.one * Random.Range(最小尺寸, 最大尺寸);
                rt.anchoredPosition = new Vector2(Random.Range(0f, 宽), Random.Range(0f, 高));

                var img = go.GetComponent<UnityEngine.UI.Image>();
                img.color = Color.Lerp(星星颜色A, 星星颜色B, Random.value);
                // Stars do not take raycasts, so they never block clicks on UI behind or above
                // them.
                img.raycastTarget = false;

                float 随机角度 = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                float 随机速度 = Random.Range(最小速度, 最大速度);

                // The velocity is a unit vector at a random angle scaled by a random speed. The
                // pulse period is always between 1.5 and 4.
                var data = new 星星数据
                {
                    rt = rt,
                    img = img,
                    速度 = new Vector2(Mathf.Cos(随机角度), Mathf.Sin(随机角度)) * 随机速度,
                    相位 = Random.Range(0f, Mathf.PI * 2f),
                    闪烁周期 = Random.Range(1.5f, 4f),
                    基础亮度 = Random.Range(最小亮度, 最大亮度)
                };
                _星星列表.Add(data);
            }
        }

        private void Update()
        {
            if (!家园管理器.可播放家园视觉表现())
            {
                return;
            }

            if (_rt == null) return;
            float 宽 = _rt.rect.width;
            float 高 = _rt.rect.height;
            float 时间 = Time.time;

            // Masking with int.MaxValue clears the sign bit after overflow, so the counter stays
            // non-negative and % 2 stays 0 or 1.
            _帧计数 = (_帧计数 + 1) & int.MaxValue;
            if ((_帧计数 % 2) != 0) return; // 隔帧更新，星星看起来仍然在动，但 CPU 减半
            foreach (var s in _星星列表)
            {
                if (s.rt == null) continue;
                Vector2 pos = s.rt.anchoredPosition + s.速度 * (Time.deltaTime * 2f); // 乘 2 补偿隔帧更新，视觉速度不变

                // Each axis wraps once to the opposite edge, keeping stars inside the current rect
                // even after it is resized.
                if (pos.x < 0) pos.x += 宽;
                if (pos.x > 宽) pos.x -= 宽;
                if (pos.y < 0) pos.y += 高;
                if (pos.y > 高) pos.y -= 高;

                s.rt.anchoredPosition = pos;
                // The factor runs from 0.5 to 1 of the base brightness. For example, base 0.8
                // pulses between 0.4 and 0.8. With 闪烁速度 0.6 and period 2, the sine advances 0.3
                // radians per second.
                float 亮度 = s.基础亮度 * (0.75f + 0.25f * Mathf.Sin(时间 * 闪烁速度 / s.闪烁周期 + s.相位));
                // Only alpha changes, so each star keeps the colour mixed for it at creation.
                var c = s.img.color;
                c.a = Mathf.Clamp01(亮度);
                s.img.color = c;
            }
        }
    }
}

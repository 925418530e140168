/*
 * Replaces the system cursor with a procedurally drawn 32×32 crosshair while the pointer is over
 * this object, and restores the default cursor on exit, disable or destroy. The texture and the
 * changed flag are static, so every instance shares one texture and one flag, and any instance's
 * disable or destroy restores a cursor that another instance changed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace 家园系统
{
    /// <summary>
    /// 按钮上用的指针光标效果：
    ///   - 鼠标移入按钮区域：替换系统光标为自定义十字准星纹理
    ///   - 鼠标移出：立即还原系统默认光标
    /// 额外保护：脚本销毁/禁用时也会还原光标
    /// </summary>
    public class 海洋光标 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Built once by the first instance to wake, then reused by all of them.
        /// </summary>
        private static Texture2D _瞄准光标;
        private static bool _光标已改;

        private void Awake()
        {
            if (_瞄准光标 == null)
                _瞄准光标 = 生成瞄准光标(32);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_瞄准光标 != null)
            {
                // The hotspot (16,16) is the centre of the 32-pixel texture; it does not follow
                // the size passed to 生成瞄准光标.
                Cursor.SetCursor(_瞄准光标, new Vector2(16f, 16f), CursorMode.Auto);
                _光标已改 = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            恢复光标();
        }

        private void OnDisable()
        {
            if (_光标已改) 恢复光标();
        }

        private void OnDestroy()
        {
            if (_光标已改) 恢复光标();
        }

        private static void 恢复光标()
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            _光标已改 = false;
        }

        /// <summary>
        /// Layers are drawn in order (ring, red centre dot, white arms), and later layers overwrite
        /// earlier ones. For size 32: centre 16, outer radius 15, inner radius 13.
        /// </summary>
        private static Texture2D 生成瞄准光标(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[size * size];
            float center = size / 2f;
            float outerR = size / 2f - 1f;
            float innerR = outerR - 2f;
            float gapHalf = 2.5f;
            float armLen = 5f;
            float armW = 1f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The +0.5 measures from pixel centres, so the geometric centre falls between
                    // pixels 15 and 16.
                    float dx = x - center + 0.5f;
                    float dy = y - center + 0.5f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);

                    Color c = Color.clear;

                    // Ring alpha peaks at 0.9 at distance 14 and falls to 0 at 13 and 15.
                    if (dist >= innerR && dist <= outerR)
                    {
                        float a = 1f - Mathf.Abs(dist - (innerR + outerR) * 0.5f) / ((outerR - innerR) * 0.5f);
                        c = new Color(1f, 1f, 1f, a * 0.9f);
                    }

                    if (dist <= gapHalf)
                    {
                        float a = 1f - dist / gapHalf;
                        c = new Color(1f, 0.3f, 0.2f, a);
                    }

                    float ax = Mathf.Abs(dx);
                    float ay = Mathf.Abs(dy);
                    // Arms are under 1 pixel from an axis and run from 3.5 to 8.5 pixels out,
                    // leaving a gap around the dot.
                    if ((ax < armW && ay > gapHalf + 1f && ay < gapHalf + 1f + armLen) ||
                        (ay < armW && ax > gapHalf + 1f && ax < gapHalf + 1f + armLen))
                    {
                        c = new Color(1f, 1f, 1f, 0.8f);
                    }

                    pixels[y * size + x] = c;
                }
            }

            // Apply uploads the pixel array to the GPU; without it, SetPixels changes only the CPU
            // copy.
            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }
    }
}

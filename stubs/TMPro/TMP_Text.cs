// Stand-in for TextMesh Pro's text (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_TextInfo,
// VertexGradient and the text enums): a text component holds what code sets; nothing is drawn.
// Its measures (textInfo.lineCount, preferredHeight, GetPreferredValues) come from a plain model
// with no font: rich-text tags take no room, a CJK or full-width character is fontSize wide and any
// other character half that, lines wrap at the rect's width less the margins when wrapping is on,
// and a line is 1.2 fontSize high plus lineSpacing hundredths of fontSize.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1
    }

    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0;
            topRight = color1;
            bottomLeft = color2;
            bottomRight = color3;
        }
    }

    public class TMP_TextInfo
    {
        public int lineCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tag = new Regex("<[^<>]*>");

        private string m_Text = "";
        private TMP_FontAsset m_Font;
        private Material m_SharedMaterial;
        private readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public TMP_FontAsset font
        {
            get => m_Font;
            set => m_Font = value;
        }

        // The font's material unless code set another.
        public virtual Material fontSharedMaterial
        {
            get => m_SharedMaterial != null ? m_SharedMaterial : m_Font != null ? m_Font.material : null;
            set => m_SharedMaterial = value;
        }

        public TMP_SpriteAsset spriteAsset { get; set; }

        public float alpha
        {
            get => color.a;
            set { Color c = color; c.a = value; color = c; }
        }

        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);

        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);

        public float outlineWidth { get; set; }

        public bool enableVertexGradient { get; set; }

        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white, Color.white, Color.white, Color.white);

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        /// <summary>
        /// Only stored here: the measures always use fontSize, unlike TextMesh Pro, where
        /// auto-sizing picks a size between fontSizeMin and fontSizeMax that fits the rect.
        /// </summary>
        public bool enableAutoSizing { get; set; }

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public bool enableWordWrapping
        {
            get => textWrappingMode != TextWrappingModes.NoWrap;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        public bool richText { get; set; } = true;

        public float lineSpacing { get; set; }

        public float lineSpacingAdjustment { get; set; }

        public float paragraphSpacing { get; set; }

        // left, top, right, bottom
        public Vector4 margin { get; set; }

        public int maxVisibleLines { get; set; } = 99999;

        /// <summary>
        /// Each read recounts lines from the current text and rect, unlike TextMesh Pro, where
        /// textInfo keeps what the last mesh generation found until the next update.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                m_TextInfo.lineCount = Measure(m_Text, WrapWidth()).lines;
                return m_TextInfo;
            }
        }

        public float preferredHeight => Measure(m_Text, WrapWidth()).height;

        /// <summary>
        /// The height argument is ignored in this stub; only width, less the left and right
        /// margins, sets where lines wrap.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var m = Measure(text, width - margin.x - margin.z);
            return new Vector2(m.width, m.height);
        }

        /// <summary>
        /// Both arguments are ignored and only textInfo.lineCount is refreshed, unlike TextMesh
        /// Pro, which regenerates the text mesh and the whole textInfo.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_TextInfo.lineCount = Measure(m_Text, WrapWidth()).lines;
        }

        /// <summary>
        /// Empty in this stub, unlike TextMesh Pro, which recomputes the mesh padding from the
        /// material.
        /// </summary>
        public void UpdateMeshPadding()
        {
        }

        private float WrapWidth()
        {
            RectTransform rt = rectTransform;
            return rt != null ? rt.rect.width - margin.x - margin.z : 0f;
        }

        private static float CharWidth(char c, float size)
        {
            return c >= '\u2E80' ? size : size * 0.5f;
        }

        // Lines, widest line and height of a text laid out at the given width (no wrap when the
        // width is not positive or wrapping is off), margins included.
        private (int lines, float width, float height) Measure(string source, float wrapWidth)
        {
            string plain = source ?? "";
            if (richText)
                plain = s_Tag.Replace(plain, "");
            if (plain.Length == 0)
                return (0, 0f, 0f);
            bool wrap = enableWordWrapping && wrapWidth > 0f;
            string[] paragraphs = plain.Replace("\r", "").Split('\n');
            int lines = 0;
            float widest = 0f;
            foreach (string p in paragraphs)
            {
                float lineWidth = 0f;
                lines++;
                foreach (char c in p)
                {
                    float w = CharWidth(c, fontSize);
                    if (wrap && lineWidth > 0f && lineWidth + w > wrapWidth)
                    {
                        lines++;
                        widest = Mathf.Max(widest, lineWidth);
                        lineWidth = 0f;
                    }
                    lineWidth += w;
                }
                widest = Mathf.Max(widest, lineWidth);
            }
            float lineHeight = fontSize * 1.2f + lineSpacing * 0.01f * fontSize;
            float height = lines * lineHeight + (paragraphs.Length - 1) * paragraphSpacing * 0.01f * fontSize;
            return (lines, widest + margin.x + margin.z, height + margin.y + margin.w);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}

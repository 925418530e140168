// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField, TMP_Dropdown,
// the font and sprite assets, the text enums): text components hold what code sets; nothing is
// drawn.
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
    }

    public class TMP_TextInfo
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
    }

    public class TMP_SpriteGlyph
    {
    }

    public class TMP_SpriteCharacter
    {
    }

    public class TMP_InputField : Selectable
    {
    }

    public class TMP_Dropdown : Selectable
    {
    }
}

// Stand-in for the TextMeshPro text API (TMPro): text properties kept as plain data, nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles
    {
        Bold = 1
    }

    public enum TextAlignmentOptions
    {
        Center = 514
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_Settings : ScriptableObject
    {
        /// <summary>No font assets exist in the stand-in, so this is null.</summary>
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>Stored verbatim, rich-text tags included.</summary>
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}

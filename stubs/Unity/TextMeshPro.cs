// Stand-in for TextMeshPro (TMPro): a text component keeping the text and style the plug-in sets.
// Nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal, Bold }

    public enum TextAlignmentOptions { Left, Center }

    public enum TextWrappingModes { Normal, NoWrap }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public Color32 outlineColor;
        public float outlineWidth;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

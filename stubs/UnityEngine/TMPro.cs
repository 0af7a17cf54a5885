// Stand-in for TextMeshPro: TMP_Text/TextMeshProUGUI labels with their text settings, TMP_FontAsset and the text enums.
namespace TMPro
{
    /// <summary>
    /// Each enum holds only a few of TextMeshPro's members, and their numbers need not match the
    /// real ones.
    /// </summary>
    public enum TextOverflowModes { Overflow }
    public enum TextAlignmentOptions { Center, Right }
    public enum FontStyles { Bold = 1 }

    public class TMP_FontAsset : UnityEngine.Object { }

    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public float lineSpacing { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

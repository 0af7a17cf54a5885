// SKELETON
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic { }
}
namespace TMPro
{
    public enum TextOverflowModes { }
    public enum TextAlignmentOptions { }
    public enum FontStyles { }
}

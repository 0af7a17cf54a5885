// Stand-in for Unity's uGUI: RectTransform, Canvas, UI.Image/Text/Button, EventSystems and UnityEvents.
namespace UnityEngine
{
    public class RectTransform : Transform { }
}
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic { }
    public class Text : MaskableGraphic { }
}
namespace UnityEngine.UI
{
    public class MaskableGraphic : Graphic { }
}
namespace UnityEngine.UI
{
    public class Graphic : UnityEngine.EventSystems.UIBehaviour { }
}
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic { }
    public class Button : Selectable { }
    public class InputField : Selectable { }
}
namespace UnityEngine
{
    public class Canvas : Behaviour { }
    public enum RenderMode { }
    public static class RectTransformUtility { }
    public class CanvasGroup : Behaviour { }
}
namespace UnityEngine.UI
{
    public class Selectable : UnityEngine.EventSystems.UIBehaviour { }
}

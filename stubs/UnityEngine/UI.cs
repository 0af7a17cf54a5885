// Stand-in for Unity's uGUI: RectTransform, Canvas, UI.Image/Text/Button, EventSystems and UnityEvents.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 anchoredPositionValue;
        private Vector2 placedAt;

        public Vector2 anchorMin { get { Pull(); return anchorMinValue; } set { Pull(); anchorMinValue = value; Push(); } }
        public Vector2 anchorMax { get { Pull(); return anchorMaxValue; } set { Pull(); anchorMaxValue = value; Push(); } }
        public Vector2 pivot { get { Pull(); return pivotValue; } set { Pull(); pivotValue = value; Push(); } }
        public Vector2 sizeDelta { get { Pull(); return sizeDeltaValue; } set { Pull(); sizeDeltaValue = value; Push(); } }
        public Vector2 anchoredPosition { get { Pull(); return anchoredPositionValue; } set { Pull(); anchoredPositionValue = value; Push(); } }

        public Vector2 offsetMin
        {
            get { Pull(); return anchoredPositionValue - sizeDeltaValue * pivotValue; }
            set
            {
                Pull();
                Vector2 shift = value - (anchoredPositionValue - sizeDeltaValue * pivotValue);
                sizeDeltaValue -= shift;
                anchoredPositionValue += shift * (Vector2.one - pivotValue);
                Push();
            }
        }

        public Vector2 offsetMax
        {
            get { Pull(); return anchoredPositionValue + sizeDeltaValue * (Vector2.one - pivotValue); }
            set
            {
                Pull();
                Vector2 shift = value - (anchoredPositionValue + sizeDeltaValue * (Vector2.one - pivotValue));
                sizeDeltaValue += shift;
                anchoredPositionValue += shift * pivotValue;
                Push();
            }
        }

        // Local rect around the pivot: the parent rect's share between the anchors plus sizeDelta.
        public Rect rect
        {
            get
            {
                Pull();
                Vector2 size = ParentRect().size * (anchorMaxValue - anchorMinValue) + sizeDeltaValue;
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            var chain = new List<RectTransform>();
            for (Transform t = this; t != null; t = t.parent) if (t is RectTransform r) chain.Add(r);
            for (int i = chain.Count - 1; i >= 0; i--) { chain[i].Pull(); chain[i].Push(); }
            Rect local = rect;
            Matrix4x4 m = localToWorldMatrix;
            corners[0] = m.MultiplyPoint3x4(new Vector3(local.xMin, local.yMin, 0f));
            corners[1] = m.MultiplyPoint3x4(new Vector3(local.xMin, local.yMax, 0f));
            corners[2] = m.MultiplyPoint3x4(new Vector3(local.xMax, local.yMax, 0f));
            corners[3] = m.MultiplyPoint3x4(new Vector3(local.xMax, local.yMin, 0f));
        }

        private Rect ParentRect() => parent is RectTransform p ? p.rect : Rect.zero;

        private Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            Vector2 anchor = anchorMinValue + (anchorMaxValue - anchorMinValue) * pivotValue;
            return pr.position + pr.size * anchor;
        }

        // Adopts a move made through the Transform (localPosition, position, SetParent keeping world position).
        private void Pull()
        {
            if (DriveRootCanvas()) return;
            Vector3 lp = localPosition;
            if (lp.x == placedAt.x && lp.y == placedAt.y) return;
            anchoredPositionValue = new Vector2(lp.x, lp.y) - AnchorReference();
            placedAt = new Vector2(lp.x, lp.y);
        }

        private void Push()
        {
            if (DriveRootCanvas()) return;
            Vector2 p = AnchorReference() + anchoredPositionValue;
            localPosition = new Vector3(p.x, p.y, localPosition.z);
            placedAt = p;
        }

        // A root canvas covers the screen: its world units are screen pixels, scaled by the canvas scale factor.
        private bool DriveRootCanvas()
        {
            Canvas canvas = gameObject != null ? gameObject.GetComponent<Canvas>() : null;
            if (canvas == null || !canvas.IsRoot) return false;
            float sf = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            anchorMinValue = Vector2.zero;
            anchorMaxValue = Vector2.zero;
            pivotValue = new Vector2(0.5f, 0.5f);
            sizeDeltaValue = new Vector2(Screen.width / sf, Screen.height / sf);
            anchoredPositionValue = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            localScale = new Vector3(sf, sf, sf);
            position = new Vector3(anchoredPositionValue.x, anchoredPositionValue.y, 0f);
            Vector3 lp = localPosition;
            placedAt = new Vector2(lp.x, lp.y);
            return true;
        }
    }

    public class Sprite : Object { }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        private float scale = 1f;

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get => scale; set => scale = value > 0f ? value : scale; }

        internal bool IsRoot
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        internal override void OnAttached() => gameObject.AddComponent(typeof(RectTransform));
    }

    /// <summary>
    /// CanvasGroup here keeps only alpha, whereas Unity's also has interactable, blocksRaycasts and
    /// ignoreParentGroups.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
    }

    public static class RectTransformUtility
    {
        // Without a camera (screen-space overlay) world units are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}

// The plug-in's files import this namespace; they call none of its members.
namespace UnityEngine.Events
{
    /// <summary>
    /// Empty in this stub, whereas Unity's UnityEvent offers AddListener, RemoveListener and
    /// Invoke.
    /// </summary>
    public class UnityEvent
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : UnityEngine.EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        internal override void OnAttached() => gameObject.AddComponent(typeof(RectTransform));
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>
    /// Text carries only its string and rich-text flag here, while Unity's UI Text also has font,
    /// fontSize, alignment and other layout settings.
    /// </summary>
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public bool supportRichText { get; set; } = true;
    }

    public class Selectable : UnityEngine.EventSystems.UIBehaviour
    {
        internal override void OnAttached() => gameObject.AddComponent(typeof(RectTransform));
    }

    /// <summary>
    /// Button here has no onClick event and, like Selectable, no interactable flag, both of which
    /// Unity's Button exposes.
    /// </summary>
    public class Button : Selectable
    {
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// No shown code assigns focused, so isFocused is always false in this stub; Unity's
        /// InputField reports true while the field has keyboard focus and also offers text,
        /// onValueChanged and onEndEdit.
        /// </summary>
        private bool focused;

        public bool isFocused => focused && isActiveAndEnabled;
    }
}

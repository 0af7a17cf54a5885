// Stand-in for Unity's immediate-mode GUI (IMGUI): GUI, GUILayout, GUIStyle, Event; it records what each OnGUI pass draws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>One thing drawn in the last Repaint pass: its kind (Label, Button, Texture, TextField), text and rect in screen pixels (y down).</summary>
    public sealed class GUIDrawItem
    {
        public GUIDrawItem(string kind, string text, Rect rect)
        {
            Kind = kind;
            Text = text ?? "";
            Rect = rect;
        }

        public string Kind { get; }
        public string Text { get; }
        public Rect Rect { get; }
        public override string ToString() => $"{Kind} [{Rect.x:0},{Rect.y:0} {Rect.width:0}x{Rect.height:0}] {Text}";
    }

    /// <summary>The host's handle on IMGUI: what the last Repaint pass drew, and clicks to deliver.</summary>
    public static class GUIRecorder
    {
        private static readonly Queue<Vector2> clicks = new Queue<Vector2>();

        public static IReadOnlyList<GUIDrawItem> Items { get; private set; } = new GUIDrawItem[0];

        /// <summary>Queues a left click at (x, y) in GUI coordinates (pixels, y down); one queued click is delivered per frame.</summary>
        public static void QueueClick(float x, float y) => clicks.Enqueue(new Vector2(x, y));

        internal static bool TryTakeClick(out Vector2 point)
        {
            point = default;
            if (clicks.Count == 0) return false;
            point = clicks.Dequeue();
            return true;
        }

        internal static void Publish(List<GUIDrawItem> items)
        {
            Items = items;
        }
    }

    internal static class GUIFrame
    {
        private struct Scope
        {
            public Vector2 Offset;
            public Rect Clip;
        }

        private static readonly Stack<Scope> scopes = new Stack<Scope>();
        private static readonly Dictionary<int, int> depths = new Dictionary<int, int>();
        private static Vector2 offset;
        private static Rect clip;
        private static int controlCounter;
        private static int targetId;
        private static List<GUIDrawItem> recording;

        /// <summary>One frame of OnGUI: a Layout pass, one pass per input event (front scripts first), then a Repaint pass.</summary>
        internal static void Run(List<MonoBehaviour> targets, Action<MonoBehaviour> call)
        {
            var events = new List<Event> { new Event(EventType.Layout, Input.MouseGuiPosition) };
            events.AddRange(InputEvents());
            events.Add(new Event(EventType.Repaint, Input.MouseGuiPosition));
            foreach (Event e in events)
            {
                bool input = e.type != EventType.Layout && e.type != EventType.Repaint;
                if (e.type == EventType.MouseDown) GUIUtility.keyboardControl = 0;
                recording = e.type == EventType.Repaint ? new List<GUIDrawItem>() : null;
                var order = input ? targets.OrderBy(DepthOf).ToList() : targets.OrderByDescending(DepthOf).ToList();
                foreach (MonoBehaviour target in order)
                {
                    if (e.type == EventType.Used) break;
                    if (target == null) continue;
                    BeginCall(target.GetInstanceID());
                    Event.current = e;
                    try
                    {
                        call(target);
                    }
                    finally
                    {
                        depths[targetId] = GUI.depth;
                    }
                }
                Event.current = null;
                if (recording != null) GUIRecorder.Publish(recording);
                recording = null;
            }
            BeginCall(0);
        }

        private static int DepthOf(MonoBehaviour b) => depths.TryGetValue(b.GetInstanceID(), out int d) ? d : 0;

        private static IEnumerable<Event> InputEvents()
        {
            if (GUIRecorder.TryTakeClick(out Vector2 click))
            {
                Input.SetMouseGuiPosition(click);
                yield return new Event(EventType.MouseDown, click) { button = 0 };
                yield return new Event(EventType.MouseUp, click) { button = 0 };
            }
            Vector2 mouse = Input.MouseGuiPosition;
            for (int b = 0; b < 3; b++)
                if (Input.GetMouseButtonDownInternal(b)) yield return new Event(EventType.MouseDown, mouse) { button = b };
            if (Input.MouseDelta != Vector2.zero)
            {
                for (int b = 0; b < 3; b++)
                {
                    if (!Input.GetMouseButtonInternal(b) || Input.GetMouseButtonDownInternal(b)) continue;
                    yield return new Event(EventType.MouseDrag, mouse) { button = b, delta = new Vector2(Input.MouseDelta.x, -Input.MouseDelta.y) };
                    break;
                }
            }
            for (int b = 0; b < 3; b++)
                if (Input.GetMouseButtonUpInternal(b)) yield return new Event(EventType.MouseUp, mouse) { button = b };
            if (Input.ScrollNotches != 0f)
                yield return new Event(EventType.ScrollWheel, mouse) { delta = new Vector2(0f, -3f * Input.ScrollNotches) };
            foreach (KeyCode k in Input.KeysDown)
            {
                if (Input.IsMouseKey(k)) continue;
                yield return new Event(EventType.KeyDown, mouse) { keyCode = k, character = Input.CharacterOf(k) };
            }
        }

        private static void BeginCall(int id)
        {
            targetId = id;
            controlCounter = 0;
            scopes.Clear();
            offset = Vector2.zero;
            clip = new Rect(0f, 0f, Screen.width, Screen.height);
            GUI.color = Color.white;
            GUI.enabled = true;
            GUI.depth = 0;
            GUI.matrix = Matrix4x4.identity;
        }

        internal static int NextControlID()
        {
            controlCounter++;
            int id = HashCode.Combine(targetId, controlCounter);
            return id == 0 ? 1 : id;
        }

        internal static Vector2 ToLocal(Vector2 screenPoint)
        {
            Vector2 p = GUI.matrix.inverse.MultiplyPoint(screenPoint);
            return p - offset;
        }

        internal static Vector2 Unclip(Vector2 local) => local + offset;
        internal static Vector2 ToGuiSpace(Vector2 local) => GUI.matrix.MultiplyPoint(local + offset);

        internal static Rect ToScreen(Rect r)
        {
            Vector2 a = ToGuiSpace(new Vector2(r.xMin, r.yMin)), b = ToGuiSpace(new Vector2(r.xMax, r.yMin));
            Vector2 c = ToGuiSpace(new Vector2(r.xMin, r.yMax)), d = ToGuiSpace(new Vector2(r.xMax, r.yMax));
            return Rect.MinMaxRect(Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)),
                Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x)), Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y)));
        }

        /// <summary>True when the current event's mouse point lies inside the visible clip and inside the control's rect.</summary>
        internal static bool Hit(Rect r)
        {
            Event e = Event.current;
            if (e == null) return false;
            return clip.Contains(e.screenMouse) && r.Contains(ToLocal(e.screenMouse));
        }

        internal static void Record(string kind, string text, Rect r)
        {
            if (recording == null) return;
            Rect s = ToScreen(r);
            if (!s.Overlaps(clip)) return;
            recording.Add(new GUIDrawItem(kind, text, s));
        }

        internal static void PushScope(Rect position, Vector2 contentOffset)
        {
            scopes.Push(new Scope { Offset = offset, Clip = clip });
            Rect s = ToScreen(position);
            clip = Rect.MinMaxRect(Math.Max(clip.xMin, s.xMin), Math.Max(clip.yMin, s.yMin), Math.Min(clip.xMax, s.xMax), Math.Min(clip.yMax, s.yMax));
            if (clip.width < 0f || clip.height < 0f) clip = new Rect(clip.x, clip.y, 0f, 0f);
            offset += contentOffset;
        }

        internal static void PopScope()
        {
            if (scopes.Count == 0) return;
            Scope s = scopes.Pop();
            offset = s.Offset;
            clip = s.Clip;
        }
    }

    public static class GUI
    {
        private static GUISkin currentSkin;

        /// <summary>
        /// Reset to white before each script's call and applied to nothing that is recorded; Unity
        /// tints drawn controls with it.
        /// </summary>
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        /// <summary>Scripts with a lower depth draw on top and get input events first.</summary>
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin => currentSkin ??= new GUISkin();

        private static bool IsRepaint => Event.current != null && Event.current.type == EventType.Repaint;

        /// <summary>
        /// The style is ignored and nothing is drawn; the label is only recorded during Repaint.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (IsRepaint) GUIFrame.Record("Label", text, position);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            GUIUtility.GetControlID(FocusType.Passive, position);
            Event e = Event.current;
            if (e == null) return false;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && e.button == 0 && GUIFrame.Hit(position)) e.Use();
                    break;
                case EventType.MouseUp:
                    // Fires on any left release over the rect, even when the press began
                    // elsewhere; Unity fires only for the control that took the press as
                    // hotControl.
                    if (enabled && e.button == 0 && GUIFrame.Hit(position))
                    {
                        e.Use();
                        return true;
                    }
                    break;
                case EventType.Repaint:
                    GUIFrame.Record("Button", content?.text, position);
                    break;
            }
            return false;
        }

        public static string TextField(Rect position, string text)
        {
            int id = GUIUtility.GetControlID(FocusType.Keyboard, position);
            text = text ?? "";
            Event e = Event.current;
            if (e == null) return text;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && GUIFrame.Hit(position))
                    {
                        GUIUtility.keyboardControl = id;
                        e.Use();
                    }
                    break;
                case EventType.KeyDown:
                    if (GUIUtility.keyboardControl != id) break;
                    // Edits only at the end of the text: Backspace drops the last character and
                    // typing appends, while Unity edits at a cursor that clicks and arrow keys
                    // move.
                    if (e.keyCode == KeyCode.Backspace)
                    {
                        if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    }
                    else if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.Escape) GUIUtility.keyboardControl = 0;
                    else if (e.character != '\0') text += e.character;
                    else break;
                    e.Use();
                    break;
                case EventType.Repaint:
                    GUIFrame.Record("TextField", text, position);
                    break;
            }
            return text;
        }

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(position, image, scaleMode, alphaBlend, 0f);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
        {
            if (IsRepaint && !(image is null)) GUIFrame.Record("Texture", image.name, position);
        }

        /// <summary>
        /// Color, border width and border radius are dropped, unlike Unity, which tints and rounds
        /// the drawn texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) =>
            DrawTexture(position, image, scaleMode, alphaBlend, imageAspect);

        /// <summary>
        /// The texture coordinates are ignored, so the whole texture is recorded as drawn.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) =>
            DrawTexture(position, image, ScaleMode.StretchToFill, alphaBlend, 0f);

        public static void BeginGroup(Rect position) => GUIFrame.PushScope(position, position.position);
        public static void EndGroup() => GUIFrame.PopScope();

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) =>
            BeginScrollView(position, scrollPosition, viewRect, false, false);

        /// <summary>Clips to position and shifts content by the scroll position; the mouse wheel over it scrolls 10 px per unit of delta.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            // No scrollbars are drawn or dragged and the two always-show flags are ignored; only
            // the wheel scrolls, unlike Unity's visible, draggable bars.
            GUIUtility.GetControlID(FocusType.Passive, position);
            Event e = Event.current;
            if (e != null && e.type == EventType.ScrollWheel && GUIFrame.Hit(position))
            {
                scrollPosition += e.delta * 10f;
                e.Use();
            }
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height));
            GUIFrame.PushScope(position, position.position - viewRect.position - scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView() => GUIFrame.PopScope();
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Only stored: no control here takes or releases it, whereas Unity's buttons claim it on a
        /// press.
        /// </summary>
        public static int hotControl { get; set; }
        internal static int keyboardControl { get; set; }

        /// <summary>IDs follow the call order within one script's OnGUI, so they match between the passes and frames that run the same code.</summary>
        public static int GetControlID(FocusType focus, Rect position) => GUIFrame.NextControlID();

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) =>
            AroundPivot(Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, angle), Vector3.one), pivotPoint);

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) =>
            AroundPivot(Matrix4x4.Scale(new Vector3(scale.x, scale.y, 1f)), pivotPoint);

        private static void AroundPivot(Matrix4x4 m, Vector2 pivot)
        {
            Vector3 p = GUIFrame.Unclip(pivot);
            GUI.matrix = GUI.matrix * Matrix4x4.Translate(p) * m * Matrix4x4.Translate(-p);
        }
    }

    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Layout, Used }
    public enum FocusType { Passive, Keyboard }

    public class Event
    {
        internal Vector2 screenMouse;

        internal Event(EventType type, Vector2 screenMouse)
        {
            this.type = type;
            this.screenMouse = screenMouse;
        }

        /// <summary>The event of the OnGUI pass that is running; null outside OnGUI.</summary>
        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 delta { get; set; }

        /// <summary>The mouse in the coordinates of the current GUI.matrix, group and scroll view.</summary>
        public Vector2 mousePosition
        {
            get => GUIFrame.ToLocal(screenMouse);
            set => screenMouse = GUIFrame.ToGuiSpace(value);
        }

        public void Use()
        {
            // Repaint and Layout events are left unchanged without a word; Unity also leaves them
            // but logs an error.
            if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 with no way to change them from outside, unlike Unity, which
        /// reports the real window size.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
    }

    public static class Cursor
    {
        /// <summary>
        /// Only stored; nothing here locks or hides the pointer as Unity does.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
    }
}

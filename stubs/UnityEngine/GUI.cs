// Stand-in for Unity's immediate-mode GUI (IMGUI): GUI, GUILayout, GUIStyle, Event; it records what each OnGUI pass draws.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class GUIFrame
    {
        internal static void Run(List<MonoBehaviour> targets, Action<MonoBehaviour> call) { foreach (var t in targets) call(t); }
    }
}
namespace UnityEngine
{
    public class Font : Object { }
    public class GUIStyle { }
}
namespace UnityEngine
{
    public class RectOffset { }
    public class GUIContent { }
    public enum EventType { }
    public static class GUI { }
    public class Event { }
    public enum FontStyle { }
    public enum ScaleMode { }
    public enum TextAnchor { }
    public enum CursorLockMode { }
    public static class Screen { }
    public static class Cursor { }
    public static class GUIUtility { }
}
namespace UnityEngine
{
    public enum FocusType { }
}

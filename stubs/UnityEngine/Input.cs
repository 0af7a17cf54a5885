// Stand-in for Unity's input: UnityEngine.Input and the Input System's Keyboard and Mouse, driven by the host.
namespace UnityEngine
{
    public static class Input
    {
        internal static void BeginFrame() { }
        internal static void EndFrame() { }
    }
}
namespace UnityEngine.InputSystem
{
    public enum Key { }
}
namespace UnityEngine
{
    public enum KeyCode { }
}
namespace UnityEngine.InputSystem
{
    public class Keyboard { }
    public class Mouse { }
}

// Stand-in for BepInEx: plug-in base class, attributes, logging, paths and the chainloader.
namespace BepInEx
{
    public class BepInPlugin : System.Attribute { public BepInPlugin(string guid, string name, string version) { } }
    public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
}
namespace BepInEx
{
    public static class Paths { }
}

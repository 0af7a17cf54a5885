// Stand-in for FishNet: server and local client in one process.
namespace FishNet.Transporting
{
    public enum Channel { }
}
namespace FishNet.Broadcast
{
    public interface IBroadcast { }
}
namespace FishNet.Connection
{
    public class NetworkConnection { }
}
namespace FishNet.Object
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour { }
}
namespace FishNet.Object
{
    public class NetworkObject : UnityEngine.MonoBehaviour { }
}
namespace FishNet
{
    public static class InstanceFinder { }
}
namespace FishNet.Serializing
{
    public static class GenericWriter<T> { }
    public static class GenericReader<T> { }
}

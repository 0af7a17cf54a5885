// Stand-in for Unity's physics: colliders, rigidbodies, queries over live colliders and trigger/collision messages.
namespace UnityEngine
{
    internal static class PhysicsWorld { internal static void Step(float dt) { } }
    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }
}
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour { }
}
namespace UnityEngine
{
    public struct RaycastHit { }
    public class TerrainData : Object { }
    public class Collision { }
    public class Rigidbody : Component { }
}
namespace UnityEngine
{
    public enum ForceMode { }
    public static class Physics { }
    public enum QueryTriggerInteraction { }
    public class TerrainCollider : Collider { }
    public enum CollisionDetectionMode { }
    public class Terrain : Behaviour { }
}

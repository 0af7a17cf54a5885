// Stand-in for Unity's physics: colliders, rigidbodies, queries over live colliders and trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Queries and the fixed step both read colliders from PhysicsWorld.LiveColliders on every
    /// call, so they always see current transforms. Step moves dynamic bodies and pushes
    /// overlapping solid pairs apart. It then compares this step's touching pairs with the last
    /// step's to send Enter, Stay and Exit messages.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { ContinuousDynamic }

    public struct RaycastHit
    {
        private Collider hitCollider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            hitCollider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => hitCollider;
        public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;
    }

    /// <summary>
    /// Carries only the other collider; Unity's Collision also reports contact points, impulse and
    /// relative velocity.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        public Collider collider { get; }
    }

    public class Rigidbody : Component
    {
        private Vector3 linear;
        private float bodyMass = 1f;

        public Vector3 velocity { get => linear; set => linear = value; }
        public Vector3 linearVelocity { get => linear; set => linear = value; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get => bodyMass; set => bodyMass = Math.Max(1e-7f, value); }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        /// <summary>
        /// CollisionDetectionMode has only one member, so the default here is ContinuousDynamic,
        /// while Unity defaults to Discrete. The mode also has no effect on Step.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        // The change of velocity that an amount of the given mode makes over one physics step.
        private Vector3 Change(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return amount * (Time.fixedDeltaTime / bodyMass);
                case ForceMode.Acceleration: return amount * Time.fixedDeltaTime;
                case ForceMode.Impulse: return amount / bodyMass;
                default: return amount;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            linear += Change(force, mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            linear += Change(force, mode);
            angularVelocity += Change(Vector3.Cross(position - transform.position, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 at = transform.position;
            float dist = Vector3.Distance(at, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            AddForce((at - from).normalized * (explosionForce * falloff), mode);
        }

        internal void Integrate(float dt)
        {
            if (useGravity) linear += Physics.gravity * dt;
            linear *= Math.Max(0f, 1f - dt * linearDamping);
            Vector3 spin = angularVelocity * Math.Max(0f, 1f - dt * angularDamping);
            angularVelocity = spin;
            transform.position += linear * dt;
            float rate = spin.magnitude;
            if (rate > 1e-6f) transform.rotation = Quaternion.AngleAxis(rate * dt * Mathf.Rad2Deg, spin / rate) * transform.rotation;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Live colliders that a query with this mask and trigger rule may hit.
        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            // UseGlobal always counts as Collide here, whereas Unity follows the global
            // Physics.queriesHitTriggers setting.
            bool hitTriggers = triggers != QueryTriggerInteraction.Ignore;
            var list = new List<Collider>();
            foreach (Collider c in PhysicsWorld.LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                list.Add(c);
            }
            return list;
        }

        // Every hit of a swept shape, nearest first; keepOverlaps keeps the colliders it starts inside (distance 0).
        private static List<RaycastHit> Cast(PhysicsShape query, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction triggers, bool keepOverlaps)
        {
            var hits = new List<RaycastHit>();
            if (maxDistance < 0f || direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask, triggers))
            {
                if (!PhysicsGeometry.Sweep(query, dir, maxDistance, c.WorldShape(), out float d, out Vector3 p, out Vector3 n, out bool inside)) continue;
                if (inside && !keepOverlaps) continue;
                hits.Add(inside ? new RaycastHit(c, Vector3.zero, -dir, 0f) : new RaycastHit(c, p, n, d));
            }
            // Results come back nearest first, so RaycastAll and the cast-all methods return
            // sorted arrays, and RaycastNonAlloc keeps the nearest hits when results is too short.
            // Unity returns these in no defined order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static Collider[] Overlap(PhysicsShape shape, int layerMask, QueryTriggerInteraction triggers) =>
            Candidates(layerMask, triggers).Where(c => PhysicsGeometry.Overlaps(shape, c.WorldShape())).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(PhysicsShape.Sphere(origin, 0f), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(PhysicsShape.Sphere(origin, 0f), direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(PhysicsShape.Sphere(origin, 0f), direction, maxDistance, layerMask, queryTriggerInteraction, false);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(PhysicsShape.Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(PhysicsShape.Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Sphere(position, radius), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Cuboid(center, orientation, PhysicsShape.Abs(halfExtents)), layerMask, queryTriggerInteraction);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            var key = PhysicsWorld.PairKey(collider1, collider2);
            if (ignore) PhysicsWorld.Ignored.Add(key); else PhysicsWorld.Ignored.Remove(key);
        }

        // Transforms are read live by every query, so there is nothing to push.
        public static void SyncTransforms() { }
    }

    // The simulation the player loop steps once per fixed update.
    internal static class PhysicsWorld
    {
        internal static readonly HashSet<(int, int)> Ignored = new HashSet<(int, int)>();
        private static Dictionary<(int, int), Touch> touching = new Dictionary<(int, int), Touch>();

        private sealed class Touch
        {
            public Collider A, B;
            public bool Trigger;
        }

        internal static (int, int) PairKey(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        internal static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in PlayerLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy || !go.scene.IsValid()) continue;
                foreach (Component c in go.ComponentsInternal)
                    if (c is Collider col && col.IsLive) list.Add(col);
            }
            return list;
        }

        private static List<Rigidbody> LiveBodies()
        {
            var list = new List<Rigidbody>();
            foreach (GameObject go in PlayerLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy || !go.scene.IsValid()) continue;
                foreach (Component c in go.ComponentsInternal)
                    if (c is Rigidbody rb && !rb.destroyed) list.Add(rb);
            }
            return list;
        }

        private static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in LiveBodies())
                if (!rb.isKinematic) rb.Integrate(dt);

            List<Collider> colliders = LiveColliders();
            var bodies = colliders.Select(c => c.attachedRigidbody).ToList();
            var now = new Dictionary<(int, int), Touch>();
            for (int i = 0; i < colliders.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < colliders.Count; j++)
                {
                    if (i == j || ReferenceEquals(bodies[i], bodies[j])) continue;
                    if (bodies[j] != null && j < i) continue;
                    Collider a = colliders[i], b = colliders[j];
                    var key = PairKey(a, b);
                    if (Ignored.Contains(key)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !Dynamic(bodies[i]) && !Dynamic(bodies[j])) continue;
                    if (!PhysicsGeometry.Contact(a.WorldShape(), b.WorldShape(), out Vector3 normal, out float depth, out _)) continue;
                    now[key] = new Touch { A = a, B = b, Trigger = trigger };
                    if (!trigger) Separate(bodies[i], bodies[j], normal, depth);
                }
            }

            Dictionary<(int, int), Touch> before = touching;
            touching = now;
            foreach (var pair in now)
            {
                string phase = before.TryGetValue(pair.Key, out Touch old) && old.Trigger == pair.Value.Trigger ? "Stay" : "Enter";
                Send(pair.Value, phase);
            }
            foreach (var pair in before)
            {
                if (now.ContainsKey(pair.Key)) continue;
                if (pair.Value.A.IsLive && pair.Value.B.IsLive) Send(pair.Value, "Exit");
            }
        }

        // Pushes dynamic bodies apart along normal (which points from b's collider to a's) and stops their approach.
        private static void Separate(Rigidbody a, Rigidbody b, Vector3 normal, float depth)
        {
            // Only the approaching part of the velocity is removed, with no bounce or friction,
            // unlike Unity, where the colliders' physic materials apply both.
            bool moveA = Dynamic(a), moveB = Dynamic(b);
            float shareA = moveA && moveB ? 0.5f : moveA ? 1f : 0f, shareB = moveB ? 1f - shareA : 0f;
            Vector3 rel = (moveA ? a.linearVelocity : Vector3.zero) - (moveB ? b.linearVelocity : Vector3.zero);
            float approach = Vector3.Dot(rel, normal);
            if (moveA)
            {
                a.transform.position += normal * (depth * shareA);
                if (approach < 0f) a.linearVelocity -= normal * (approach * shareA);
            }
            if (moveB)
            {
                b.transform.position -= normal * (depth * shareB);
                if (approach < 0f) b.linearVelocity += normal * (approach * shareB);
            }
        }

        private static void Send(Touch t, string phase)
        {
            if (t.Trigger)
            {
                Deliver(t.A, "OnTrigger" + phase, t.B);
                Deliver(t.B, "OnTrigger" + phase, t.A);
            }
            else
            {
                Deliver(t.A, "OnCollision" + phase, new Collision(t.B));
                Deliver(t.B, "OnCollision" + phase, new Collision(t.A));
            }
        }

        // To the behaviours on the collider's object and on its rigidbody's object.
        private static void Deliver(Collider to, string message, object arg)
        {
            if (to.destroyed || to.gameObject == null) return;
            GameObject own = to.gameObject;
            Rigidbody rb = to.attachedRigidbody;
            foreach (MonoBehaviour mb in own.GetComponents<MonoBehaviour>()) PlayerLoop.Invoke(mb, message, arg);
            if (rb != null && rb.gameObject != own)
                foreach (MonoBehaviour mb in rb.gameObject.GetComponents<MonoBehaviour>()) PlayerLoop.Invoke(mb, message, arg);
        }
    }
}

// Stand-in for Unity's collider components: each gives its solid in world space from its transform.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>
        /// Bounds come from the shape even when the collider or its object is disabled, whereas
        /// Unity gives an empty box then.
        /// </summary>
        public Bounds bounds => WorldShape().Bounds;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // Enabled, on an active object of a loaded scene.
        internal bool IsLive => !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy && gameObject.scene.IsValid();

        internal virtual PhysicsShape WorldShape() => PhysicsShape.Cuboid(transform.position, transform.rotation, Vector3.zero);

        public Vector3 ClosestPoint(Vector3 position) => WorldShape().ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IsLive || maxDistance < 0f || ray.direction.sqrMagnitude < 1e-12f) return false;
            if (!PhysicsGeometry.Sweep(PhysicsShape.Sphere(ray.origin, 0f), ray.direction, maxDistance, WorldShape(),
                out float d, out Vector3 p, out Vector3 n, out bool inside) || inside) return false;
            hitInfo = new RaycastHit(this, p, n, d);
            return true;
        }

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override PhysicsShape WorldShape() =>
            PhysicsShape.Cuboid(transform.TransformPoint(center), transform.rotation,
                PhysicsShape.Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override PhysicsShape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            return PhysicsShape.Sphere(transform.TransformPoint(center), Math.Abs(radius) * MaxAbs(MaxAbs(s.x, s.y), s.z));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override PhysicsShape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            int axis = Mathf.Clamp(direction, 0, 2);
            float axisScale = Math.Abs(s[axis]);
            float radiusScale = MaxAbs(s[(axis + 1) % 3], s[(axis + 2) % 3]);
            float r = Math.Abs(radius) * radiusScale;
            float halfLine = Math.Max(0f, Math.Abs(height) * axisScale * 0.5f - r);
            Vector3 unit = Vector3.zero;
            unit[axis] = 1f;
            Vector3 along = transform.rotation * unit * halfLine;
            Vector3 c = transform.TransformPoint(center);
            return PhysicsShape.Capsule(c - along, c + along, r);
        }
    }

    // Tested by the bounds of its mesh.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        /// <summary>
        /// The convex flag is ignored: convex and concave meshes alike are tested as this one
        /// oriented box, while Unity tests the mesh's triangles or its convex hull.
        /// </summary>
        internal override PhysicsShape WorldShape()
        {
            if (sharedMesh == null) return base.WorldShape();
            Bounds b = sharedMesh.bounds;
            return PhysicsShape.Cuboid(transform.TransformPoint(b.center), transform.rotation,
                PhysicsShape.Abs(Vector3.Scale(b.extents, transform.lossyScale)));
        }
    }

    // Tested by the box its terrain spans.
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }

        internal override PhysicsShape WorldShape()
        {
            TerrainData data = terrainData;
            if (data == null) data = GetComponent<Terrain>()?.terrainData;
            if (data == null) return base.WorldShape();
            Vector3 half = PhysicsShape.Abs(data.size) * 0.5f;
            return PhysicsShape.Cuboid(transform.position + half, Quaternion.identity, half);
        }
    }
}

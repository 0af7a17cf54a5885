// Stand-in for Unity's renderers (mesh, skinned mesh, line, trail) and TextMesh: they keep their material, geometry and settings, report world bounds and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material shared;
        private bool ownsMaterial;

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get => shared; set { shared = value; ownsMaterial = false; } }

        // The first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (shared is null || shared.destroyed) return null;
                if (!ownsMaterial)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return shared;
            }
            set { shared = value; ownsMaterial = true; }
        }

        public Bounds bounds
        {
            get
            {
                if (!TryLocalBounds(out Bounds local, out bool world)) return new Bounds(transform.position, Vector3.zero);
                if (world) return local;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = local.center, e = local.extents;
                var b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(m.MultiplyPoint3x4(c + corner));
                }
                return b;
            }
        }

        // The geometry's bounds, in local space unless world is set.
        internal virtual bool TryLocalBounds(out Bounds b, out bool world)
        {
            b = default;
            world = false;
            return false;
        }

        internal override void OnCloned() { ownsMaterial = false; }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryLocalBounds(out Bounds b, out bool world)
        {
            world = false;
            MeshFilter mf = GetComponent<MeshFilter>();
            Mesh m = mf != null ? mf.sharedMesh : null;
            b = m != null ? m.bounds : default;
            return m != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Transform[] boneList = new Transform[0];

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get => (Transform[])boneList.Clone(); set => boneList = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        public bool updateWhenOffscreen { get; set; }

        // The stand-in mesh carries no bone weights, so the baked pose is the mesh's own.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
        }

        internal override bool TryLocalBounds(out Bounds b, out bool world)
        {
            world = false;
            b = sharedMesh != null ? sharedMesh.bounds : default;
            return sharedMesh != null;
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }

        public int positionCount
        {
            get => points.Length;
            set
            {
                var next = new Vector3[System.Math.Max(0, value)];
                System.Array.Copy(points, next, System.Math.Min(points.Length, next.Length));
                points = next;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("SetPosition index out of bounds!"); return; }
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("GetPosition index out of bounds!"); return Vector3.zero; }
            return points[index];
        }

        public void SetPositions(Vector3[] positions) => System.Array.Copy(positions, points, System.Math.Min(positions.Length, points.Length));

        internal override bool TryLocalBounds(out Bounds b, out bool world)
        {
            world = useWorldSpace;
            b = default;
            if (points.Length == 0) return false;
            // The bounds enclose only the points themselves, with no margin for line width,
            // whereas Unity's LineRenderer bounds take the drawn width into account.
            b = new Bounds(points[0], Vector3.zero);
            foreach (Vector3 p in points) b.Encapsulate(p);
            return true;
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            points = (Vector3[])points.Clone();
        }
    }

    /// <summary>
    /// With no TryLocalBounds override, bounds here is always a zero-size box at the transform's
    /// position; Unity's TrailRenderer reports bounds around the trail it has emitted.
    /// </summary>
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public bool emitting { get; set; } = true;
    }

    /// <summary>
    /// TextMesh has no members in this stub, unlike Unity's, which carries text, font, fontSize,
    /// anchor and color settings.
    /// </summary>
    public class TextMesh : Component { }
}

// Stand-in for Unity's Mesh and MeshFilter: a mesh keeps its vertex, index, normal, uv and colour arrays and computes normals and bounds; built-in primitives are real meshes.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();

        // Arrays are never changed in place, so copies made by Instantiate can share them.
        private Vector3[] verts = new Vector3[0];
        private Vector3[] norms = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];
        private Color[] cols = new Color[0];
        private int[][] subMeshes = { new int[0] };
        private Bounds meshBounds;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = value == null ? new Color[0] : (Color[])value.Clone(); }
        public int vertexCount => verts.Length;
        public Bounds bounds { get => meshBounds; set => meshBounds = value; }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                int[] indices = value ?? new int[0];
                if (!ValidIndices(indices)) return;
                subMeshes = new[] { indices };
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        public void SetUVs(int channel, List<Vector2> inUvs)
        {
            // Any channel other than 0 throws here. Unity's Mesh keeps several UV channels,
            // starting from 0, and accepts them in SetUVs.
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel), "Only uv channel 0 is kept.");
            uv = inUvs.ToArray();
        }

        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            if (submesh < 0) throw new ArgumentOutOfRangeException(nameof(submesh));
            int[] indices = inTriangles.ToArray();
            if (!ValidIndices(indices)) return;
            // A submesh index past the end grows the list with empty submeshes. Unity instead logs
            // that the submesh index is out of bounds unless subMeshCount was raised first.
            int[][] next = new int[Math.Max(subMeshes.Length, submesh + 1)][];
            for (int i = 0; i < next.Length; i++) next[i] = i < subMeshes.Length ? subMeshes[i] : new int[0];
            next[submesh] = indices;
            subMeshes = next;
            RecalculateBounds();
        }

        // Like the engine, a bad index list is reported and left unset.
        private bool ValidIndices(int[] indices)
        {
            string problem = null;
            if (indices.Length % 3 != 0) problem = "the number of indices is not a multiple of 3";
            else if (indexFormat == IndexFormat.UInt16 && verts.Length > 65536) problem = "16-bit indices cannot address more than 65536 vertices";
            else foreach (int i in indices) if (i < 0 || i >= verts.Length) { problem = "some indices reference out of bounds vertices"; break; }
            if (problem != null) Debug.LogError("Failed setting triangles: " + problem + ".");
            return problem == null;
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { meshBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 mn = verts[0], mx = verts[0];
            foreach (Vector3 v in verts) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            var b = new Bounds();
            b.SetMinMax(mn, mx);
            meshBounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (int[] s in subMeshes)
            {
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 face = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += face; n[s[i + 1]] += face; n[s[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        internal Mesh Copy()
        {
            var m = (Mesh)MemberwiseCloneObject();
            m.name = name;
            return m;
        }

        internal void CopyFrom(Mesh src)
        {
            verts = src.verts; norms = src.norms; uvs = src.uvs; cols = src.cols;
            subMeshes = src.subMeshes; meshBounds = src.meshBounds; indexFormat = src.indexFormat;
        }

        // The shared built-in mesh for a primitive, in Unity's sizes.
        internal static Mesh Primitive(PrimitiveType type)
        {
            lock (primitives)
            {
                if (primitives.TryGetValue(type, out Mesh m) && !m.destroyed) return m;
                var b = new PrimitiveBuilder();
                switch (type)
                {
                    case PrimitiveType.Cube: b.Cube(); break;
                    case PrimitiveType.Sphere: b.Round(0.5f, 0f); break;
                    case PrimitiveType.Capsule: b.Round(0.5f, 0.5f); break;
                    case PrimitiveType.Cylinder: b.Cylinder(); break;
                    case PrimitiveType.Plane: b.Grid(10f, 10); break;
                    default: b.Quad(); break;
                }
                m = b.ToMesh(type.ToString());
                primitives[type] = m;
                return m;
            }
        }

        private sealed class PrimitiveBuilder
        {
            private readonly List<Vector3> v = new List<Vector3>();
            private readonly List<Vector3> n = new List<Vector3>();
            private readonly List<Vector2> t = new List<Vector2>();
            private readonly List<int> tri = new List<int>();

            private int Add(Vector3 pos, Vector3 normal, Vector2 uv) { v.Add(pos); n.Add(normal.normalized); t.Add(uv); return v.Count - 1; }

            // Unity's front faces wind clockwise: Cross(b - a, c - a) points out of the face.
            private void Tri(int a, int b, int c, Vector3 outward)
            {
                Vector3 face = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                if (Vector3.Dot(face, outward) < 0f) { int s = b; b = c; c = s; }
                tri.Add(a); tri.Add(b); tri.Add(c);
            }

            private void Face(int a, int b, int c, int d, Vector3 outward) { Tri(a, b, c, outward); Tri(a, c, d, outward); }

            internal void Cube()
            {
                Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
                foreach (Vector3 f in axes)
                {
                    Vector3 u = Mathf.Abs(f.y) > 0.5f ? Vector3.right : Vector3.up;
                    Vector3 r = Vector3.Cross(u, f);
                    Vector3 c = f * 0.5f;
                    int i0 = Add(c - r * 0.5f - u * 0.5f, f, new Vector2(0f, 0f));
                    int i1 = Add(c + r * 0.5f - u * 0.5f, f, new Vector2(1f, 0f));
                    int i2 = Add(c + r * 0.5f + u * 0.5f, f, new Vector2(1f, 1f));
                    int i3 = Add(c - r * 0.5f + u * 0.5f, f, new Vector2(0f, 1f));
                    Face(i0, i1, i2, i3, f);
                }
            }

            // A sphere of the given radius; a capsule when the hemispheres sit halfHeight above and below the centre.
            internal void Round(float radius, float halfHeight)
            {
                // These ring and segment counts differ from Unity's built-in sphere and capsule,
                // so vertex and triangle counts here do not match Unity's. Only the overall sizes
                // match.
                const int seg = 24, rings = 16;
                int start = v.Count;
                for (int i = 0; i <= rings; i++)
                {
                    float lat = Mathf.PI * i / rings;
                    float y = Mathf.Cos(lat), r = Mathf.Sin(lat);
                    float offset = i < rings / 2 ? halfHeight : i > rings / 2 ? -halfHeight : 0f;
                    // The equator ring is doubled on a capsule to make the straight part.
                    int copies = halfHeight > 0f && i == rings / 2 ? 2 : 1;
                    for (int k = 0; k < copies; k++)
                    {
                        float off = copies == 2 ? (k == 0 ? halfHeight : -halfHeight) : offset;
                        for (int j = 0; j <= seg; j++)
                        {
                            float lon = 2f * Mathf.PI * j / seg;
                            var dir = new Vector3(r * Mathf.Cos(lon), y, r * Mathf.Sin(lon));
                            Add(dir * radius + Vector3.up * off, dir, new Vector2((float)j / seg, 1f - (float)i / rings));
                        }
                    }
                }
                int ringCount = (v.Count - start) / (seg + 1);
                for (int i = 0; i < ringCount - 1; i++)
                {
                    for (int j = 0; j < seg; j++)
                    {
                        int a = start + i * (seg + 1) + j, b = a + 1, c = a + seg + 2, d = a + seg + 1;
                        Vector3 mid = (v[a] + v[b] + v[c] + v[d]) * 0.25f;
                        Vector3 outward = new Vector3(mid.x, 0f, mid.z) + Vector3.up * (n[a].y + n[c].y) * 0.5f;
                        if (i == 0) Tri(a, c, d, outward);
                        else if (i == ringCount - 2) Tri(a, b, c, outward);
                        else Face(a, b, c, d, outward);
                    }
                }
            }

            internal void Cylinder()
            {
                const int seg = 24;
                int start = v.Count;
                for (int j = 0; j <= seg; j++)
                {
                    float lon = 2f * Mathf.PI * j / seg;
                    var dir = new Vector3(Mathf.Cos(lon), 0f, Mathf.Sin(lon));
                    Add(dir * 0.5f + Vector3.up, dir, new Vector2((float)j / seg, 1f));
                    Add(dir * 0.5f + Vector3.down, dir, new Vector2((float)j / seg, 0f));
                }
                for (int j = 0; j < seg; j++)
                {
                    int a = start + j * 2;
                    Vector3 outward = (n[a] + n[a + 2]) * 0.5f;
                    Face(a, a + 2, a + 3, a + 1, outward);
                }
                foreach (float y in new[] { 1f, -1f })
                {
                    Vector3 up = Vector3.up * y;
                    int centre = Add(up, up, new Vector2(0.5f, 0.5f));
                    int ring = v.Count;
                    for (int j = 0; j <= seg; j++)
                    {
                        float lon = 2f * Mathf.PI * j / seg;
                        float cx = Mathf.Cos(lon), cz = Mathf.Sin(lon);
                        Add(new Vector3(cx * 0.5f, y, cz * 0.5f), up, new Vector2(0.5f + cx * 0.5f, 0.5f + cz * 0.5f));
                    }
                    for (int j = 0; j < seg; j++) Tri(centre, ring + j, ring + j + 1, up);
                }
            }

            internal void Grid(float size, int cells)
            {
                int start = v.Count;
                for (int z = 0; z <= cells; z++)
                    for (int x = 0; x <= cells; x++)
                        Add(new Vector3((float)x / cells * size - size / 2f, 0f, (float)z / cells * size - size / 2f), Vector3.up, new Vector2(1f - (float)x / cells, 1f - (float)z / cells));
                for (int z = 0; z < cells; z++)
                {
                    for (int x = 0; x < cells; x++)
                    {
                        int a = start + z * (cells + 1) + x;
                        Face(a, a + 1, a + cells + 2, a + cells + 1, Vector3.up);
                    }
                }
            }

            internal void Quad()
            {
                int a = Add(new Vector3(-0.5f, -0.5f, 0f), Vector3.back, new Vector2(0f, 0f));
                int b = Add(new Vector3(0.5f, -0.5f, 0f), Vector3.back, new Vector2(1f, 0f));
                int c = Add(new Vector3(0.5f, 0.5f, 0f), Vector3.back, new Vector2(1f, 1f));
                int d = Add(new Vector3(-0.5f, 0.5f, 0f), Vector3.back, new Vector2(0f, 1f));
                Face(a, b, c, d, Vector3.back);
            }

            internal Mesh ToMesh(string name)
            {
                var m = new Mesh { name = name };
                m.SetVertices(v);
                m.normals = n.ToArray();
                m.uv = t.ToArray();
                m.SetTriangles(tri, 0);
                return m;
            }
        }
    }

    public class MeshFilter : Component
    {
        private Mesh shared;
        private bool ownsMesh;

        public Mesh sharedMesh { get => shared; set { shared = value; ownsMesh = false; } }

        // The first read gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                // With no shared mesh this returns null. Unity's MeshFilter.mesh instead creates a
                // new empty mesh and assigns it.
                if (shared is null || shared.destroyed) return null;
                if (!ownsMesh)
                {
                    shared = shared.Copy();
                    shared.name += " Instance";
                    ownsMesh = true;
                }
                return shared;
            }
            set { shared = value; ownsMesh = true; }
        }

        internal override void OnCloned() { ownsMesh = false; }
    }
}

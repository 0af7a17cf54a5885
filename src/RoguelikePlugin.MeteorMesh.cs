/*
 * Builds procedural Unity meshes for a fixed set of kind strings and caches each one in the static
 * meteorHighPolyMeshes dictionary, so every later call with the same kind returns the same Mesh
 * instance. GetMeteorHighPolyMesh first checks the cache. On a miss, exactly one branch, chosen by
 * the kind string, fills shared vertex, triangle and color lists; any unknown kind falls through
 * to a tapered tube whose alpha fades toward the top. Branches that need their own UV layout
 * upload the mesh, recalculate normals and bounds, store it and return early. The rest reach a
 * common tail that unshares vertices for the three leviathan kinds, projects planar UVs from
 * positions, sets colors only when there is one per vertex, recalculates normals and bounds, and
 * stores the result.
 */
using BepInEx;
using FishNet.Serializing;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        /// <summary>
        /// Returns the cached mesh for kind when one exists; otherwise builds it from hard-coded
        /// profiles and parametric curves in local units, stores it under kind and returns it.
        /// Callers share the returned Mesh, so changing it in place changes it for every user of
        /// that kind. Each branch starts from empty lists, so every start index taken at the top of
        /// a branch is 0; several branches rely on this when they index the first ring directly.
        /// </summary>
        private static Mesh GetMeteorHighPolyMesh(string kind)
        {
            Mesh cached;
            // The null test uses Unity's overloaded equality, so an entry whose mesh has been
            // destroyed counts as a miss and is rebuilt and overwritten at the end.
            if (meteorHighPolyMeshes.TryGetValue(kind, out cached) && cached != null)
            {
                return cached;
            }

            // The mesh keeps Unity's default 16-bit index format, so every branch must stay within
            // 65,535 vertices. The largest here, energy_sword_blade_hp, reaches 2 × 320 × 8 × 2 ×
            // 3 = 30,720 because it gives every triangle its own vertices.
            Mesh mesh = new Mesh();
            mesh.name = "MeteorHP_" + kind;
            // verts collects positions and tris collects indices into verts, three per triangle;
            // the order of each triple sets which side of the triangle faces outward.
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            // Only the fallback branch adds colors; the tail uploads them only when their count
            // equals the vertex count.
            List<Color> colors = new List<Color>();

            // ore_clump: a latitude-longitude sphere of radius 0.5 whose radius is scaled per
            // vertex by a sum of three sine terms of the unit-sphere coordinates, then squashed to
            // 78% in Y. The bump factor stays between 0.59 and 1.41, so every vertex stays on its
            // own side of the centre.
            if (kind == "ore_clump")
            {
                int segments = 32;
                int rings = 22;
                float r = 0.5f;
                // Rows run from the top pole (a = 0, ca = 1) to the bottom pole (a = π). At both
                // poles sa is 0 and bump depends only on ca, so all 33 vertices of the row
                // coincide and the degenerate triangles there close the sphere without separate
                // caps.
                for (int yy = 0; yy <= rings; yy++)
                {
                    float ty = yy / (float)rings;
                    float a = ty * Mathf.PI;
                    float sa = Mathf.Sin(a);
                    float ca = Mathf.Cos(a);
                    // s runs to segments inclusive, so the last column repeats the first position
                    // at b = 2π; the grid has 33 × 23 = 759 vertices.
                    for (int s = 0; s <= segments; s++)
                    {
                        float ts = s / (float)segments;
                        float b = ts * Mathf.PI * 2f;
                        float sx = Mathf.Cos(b) * sa;
                        float sz = Mathf.Sin(b) * sa;
                        float bump = 1f +
                            0.18f * Mathf.Sin(sx * 5.2f + ca * 3.1f) +
                            0.14f * Mathf.Cos(sz * 6.4f - sx * 2.7f) +
                            0.09f * Mathf.Sin((ca + sz) * 9f);
                        // Example at the top pole: bump = 1 + 0.18·sin(3.1) + 0.14 + 0.09·sin(9) ≈
                        // 1.185, so the pole sits at y = 0.5 × 1.185 × 0.78 ≈ 0.462.
                        verts.Add(new Vector3(sx * r * bump, ca * r * bump * 0.78f, sz * r * bump));
                    }
                }
                // ring is the row stride: the vertex at row yy, column s is yy · ring + s, and d
                // is the vertex directly below it in the next row.
                int ring = segments + 1;
                for (int yy = 0; yy < rings; yy++)
                {
                    for (int s = 0; s < segments; s++)
                    {
                        int a = yy * ring + s;
                        int d = a + ring;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
            }
            else if (kind == "void_shard")
            {
                // void_shard: a six-sided crystal made of a bottom point, a lower hexagon of
                // radius 0.24, an upper hexagon of radius 0.28 and an off-centre peak, 16 vertices
                // in all. Each of the six sides gets four triangles: a bottom fan triangle, two
                // side-wall triangles and a top fan triangle.
                int segments = 6;
                float r1 = 0.24f;
                float r2 = 0.28f;
                float upperH = 0.35f;
                float peak = 0.95f;
                int bottomCenter = verts.Count;
                verts.Add(new Vector3(0f, -0.15f, 0f));
                int lowerStart = verts.Count;
                for (int s = 0; s <= segments; s++)
                {
                    float a = s / (float)segments * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(a) * r1, -0.08f, Mathf.Sin(a) * r1));
                }
                int midStart = verts.Count;
                for (int s = 0; s <= segments; s++)
                {
                    // The upper ring is turned 0.08 rad relative to the lower one, so the side
                    // walls twist slightly instead of standing as upright rectangles.
                    float a = s / (float)segments * Mathf.PI * 2f + 0.08f;
                    verts.Add(new Vector3(Mathf.Cos(a) * r2, upperH, Mathf.Sin(a) * r2));
                }
                int topCenter = verts.Count;
                // The peak is nudged off the axis to (0.02, 0.95, -0.01), which tilts the shard's
                // top point.
                verts.Add(new Vector3(0.02f, peak, -0.01f));
                for (int s = 0; s < segments; s++)
                {
                    tris.Add(bottomCenter); tris.Add(lowerStart + s); tris.Add(lowerStart + s + 1);
                    int a = lowerStart + s, b = lowerStart + s + 1, c = midStart + s, d = midStart + s + 1;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                    tris.Add(c); tris.Add(topCenter); tris.Add(d);
                }
            }
            else if (kind == "ash_mound")
            {
                // ash_mound: a conical heap of 15 rings, rising from radius 0.55 at y = -0.08 to a
                // single point, with a wavy rim and a dip near the top, closed underneath by a
                // flat fan.
                int segments = 36;
                int rings = 14;
                int start = verts.Count;
                for (int y = 0; y <= rings; y++)
                {
                    float t = y / (float)rings;
                    float radius = Mathf.Lerp(0.55f, 0f, t);
                    // Height rises as t^1.35 × 0.36 from -0.08, so the slope is gentler at the
                    // base than near the top; t = 1 gives 0.28 before the sink is applied.
                    float yy = Mathf.Pow(t, 1.35f) * 0.36f - 0.08f;
                    for (int s = 0; s <= segments; s++)
                    {
                        float ang = s / (float)segments * Mathf.PI * 2f;
                        // At s = segments the angle is 2π, where sin(5·2π + 4t) and cos(9·2π)
                        // equal their s = 0 values, so the seam column matches the first column
                        // and the mound closes.
                        float bump = 1f + 0.1f * Mathf.Sin(ang * 5f + t * 4f) + 0.06f * Mathf.Cos(ang * 9f);
                        // Above t = 0.72 each ring is lowered linearly, forming a shallow crater.
                        // At t = 1 the sink is -0.06 × 0.28 × 3.5 = -0.0588, so the summit ends at
                        // about 0.221.
                        float sink = t > 0.72f ? -0.06f * (t - 0.72f) * 3.5f : 0f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * radius * bump, yy + sink, Mathf.Sin(ang) * radius * bump));
                    }
                }
                int ring = segments + 1;
                for (int y = 0; y < rings; y++)
                {
                    for (int s = 0; s < segments; s++)
                    {
                        int a = start + y * ring + s, d = a + ring;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
                }
                // The base fan uses s and s + 1 directly as indices into the first ring, which is
                // valid because start is 0 in this branch.
                int center = verts.Count;
                verts.Add(new Vector3(0f, -0.08f, 0f));
                for (int s = 0; s < segments; s++)
                {
                    tris.Add(center); tris.Add(s); tris.Add(s + 1);
                }
            }
            else if (kind == "star_crystal")
            {
                // star_crystal: a ten-point star in the XZ plane whose ring alternates between
                // radius 0.45 (even i) and 0.18 (odd i), closed above and below by apexes at
                // ±0.22. i = points is even like i = 0, so the last ring vertex repeats the first
                // tip and the 20 fan triangles close the outline.
                int points = 10;
                int top = verts.Count; verts.Add(new Vector3(0f, 0.22f, 0f));
                int bottom = verts.Count; verts.Add(new Vector3(0f, -0.22f, 0f));
                int ringStart = verts.Count;
                for (int i = 0; i <= points; i++)
                {
                    float a = i / (float)points * Mathf.PI * 2f;
                    float r = (i % 2 == 0) ? 0.45f : 0.18f;
                    verts.Add(new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r));
                }
                for (int i = 0; i < points; i++)
                {
                    // The top and bottom fans list the ring in opposite orders, so both halves
                    // face away from the star's plane.
                    tris.Add(top); tris.Add(ringStart + i + 1); tris.Add(ringStart + i);
                    tris.Add(bottom); tris.Add(ringStart + i); tris.Add(ringStart + i + 1);
                }
            }
            else if (kind == "beveled_box")
            {
                // beveled_box: a unit cube whose six faces are each a 7 × 7 vertex grid (n = 6
                // cells per side), with every grid point pulled 22% of the way toward a sphere of
                // radius 0.58 to round the edges and corners. Each face keeps its own edge
                // vertices, so recalculated normals are averaged within a face only.
                int n = 6;
                Vector3[] normals = new Vector3[] {
                    Vector3.forward, Vector3.back, Vector3.right, Vector3.left, Vector3.up, Vector3.down
                };
                // Each face's reference up vector must not be parallel to its normal. Forward and
                // back are used for the up and down faces because Vector3.up would make the cross
                // product zero there.
                Vector3[] ups = new Vector3[] {
                    Vector3.up, Vector3.up, Vector3.up, Vector3.up, Vector3.forward, Vector3.back
                };
                for (int side = 0; side < 6; side++)
                {
                    Vector3 normal = normals[side];
                    // right = ups × normal and up = normal × right form an orthonormal basis on
                    // the face, so the grid spans -0.5 to 0.5 in both in-plane directions.
                    Vector3 right = Vector3.Cross(ups[side], normal).normalized;
                    Vector3 up = Vector3.Cross(normal, right).normalized;
                    int start = verts.Count;
                    for (int y = 0; y <= n; y++)
                    {
                        float yy = y / (float)n - 0.5f;
                        for (int x = 0; x <= n; x++)
                        {
                            float xx = x / (float)n - 0.5f;
                            Vector3 p = normal * 0.5f + right * xx + up * yy;
                            Vector3 sphere = p.normalized * 0.58f;
                            // Example: the face centre (0, 0, 0.5) moves out to z = 0.5 + 0.22 ×
                            // (0.58 - 0.5) = 0.5176. A corner (0.5, 0.5, 0.5) has length 0.866, so
                            // its sphere point is about 0.335 per axis, and it ends near 0.464 per
                            // axis. Corners are pulled in while face centres are pushed out.
                            verts.Add(Vector3.Lerp(p, sphere, 0.22f));
                        }
                    }
                    // row is the per-face stride; a = start + y·row + x, and d is the vertex one
                    // row up in the same face.
                    int row = n + 1;
                    for (int y = 0; y < n; y++)
                        for (int x = 0; x < n; x++)
                        {
                            int a = start + y * row + x, d = a + row;
                            tris.Add(a); tris.Add(a + 1); tris.Add(d);
                            tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                        }
                }
            }
            else if (kind == "raygun_barrel")
            {
                // raygun_barrel: a lathe that revolves the (radius, z) points around the Z axis,
                // making 11 profile rows of 33 vertices. The first and last points have radius 0,
                // so both ends close to a point without separate caps.
                int segments = 32;
                // Consecutive points with equal z, such as the pair at 0.34, form flat annular
                // steps; consecutive points with equal radius, such as the 0.056 pair, form
                // straight cylinder bands.
                Vector2[] points = new Vector2[] {
                    new Vector2(0f, -0.18f), new Vector2(0.085f, -0.18f), new Vector2(0.082f, -0.06f),
                    new Vector2(0.068f, 0.04f), new Vector2(0.058f, 0.14f), new Vector2(0.048f, 0.24f),
                    new Vector2(0.042f, 0.30f), new Vector2(0.056f, 0.32f), new Vector2(0.056f, 0.34f),
                    new Vector2(0.025f, 0.34f), new Vector2(0f, 0.31f)
                };
                int start = verts.Count;
                foreach (Vector2 p in points)
                    for (int s = 0; s <= segments; s++)
                    {
                        float a = s / (float)segments * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(a) * p.x, Mathf.Sin(a) * p.x, p.y));
                    }
                int row = segments + 1;
                // Only points.Length - 1 bands are stitched, because each band joins profile row r
                // to row r + 1.
                for (int r = 0; r < points.Length - 1; r++)
                    for (int s = 0; s < segments; s++)
                    {
                        int a = start + r * row + s, d = a + row;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
            }
            else if (kind == "fett_helmet")
            {
                // fett_helmet: a lathe around Y whose 16-point profile runs outward and down from
                // a crown point at y = 0.28 to the rim at y = -0.22. It then climbs back on a
                // smaller inner radius to a second crown point at 0.25, so the shell has an outer
                // and an inner skin joined at the rim.
                int segments = 36;
                Vector2[] profile = new Vector2[] {
                    new Vector2(0f, 0.28f), new Vector2(0.11f, 0.26f), new Vector2(0.19f, 0.21f),
                    new Vector2(0.23f, 0.14f), new Vector2(0.24f, 0.06f), new Vector2(0.245f, -0.04f),
                    new Vector2(0.255f, -0.14f), new Vector2(0.265f, -0.22f), new Vector2(0.225f, -0.22f),
                    new Vector2(0.215f, -0.14f), new Vector2(0.205f, -0.04f), new Vector2(0.20f, 0.06f),
                    new Vector2(0.19f, 0.14f), new Vector2(0.155f, 0.20f), new Vector2(0.085f, 0.24f),
                    new Vector2(0f, 0.25f)
                };
                int start = verts.Count;
                foreach (Vector2 p in profile)
                    for (int s = 0; s <= segments; s++)
                    {
                        float a = s / (float)segments * Mathf.PI * 2f;
                        // Vertices on the +Z side (sin > 0) below y = 0.08 are stretched 10% in Z
                        // and all others 4%, so the lower +Z part of the shell bulges outward.
                        float z = Mathf.Sin(a) > 0f && p.y < 0.08f ? 1.10f : 1.04f;
                        verts.Add(new Vector3(Mathf.Cos(a) * p.x, p.y, Mathf.Sin(a) * p.x * z));
                    }
                int row = segments + 1;
                for (int r = 0; r < profile.Length - 1; r++)
                    for (int s = 0; s < segments; s++)
                    {
                        int a = start + r * row + s, d = a + row;
                        // Profile rows are stitched in order, including the two rim rows at y =
                        // -0.22, whose flat band forms the bottom edge between the skins.
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
            }
            else if (kind == "needler_shroud_hp")
            {
                // needler_shroud_hp: two nested arched skins, an outer one and an inner one at 78%
                // size, each 29 rows along Z by 23 arc points. The arc spans -0.18 to π + 0.18
                // rad, slightly more than half a circle. The skins are then joined along both long
                // edges and across both ends to make a closed shell.
                int segments = 28;
                int radialCount = 22;
                for (int radialPass = 0; radialPass < 2; radialPass++)
                {
                    // The inner pass reuses the same rows scaled by 0.78 with reversed winding
                    // below, so its faces point toward the axis, opposite to the outer skin.
                    float thickness = radialPass == 0 ? 1f : 0.78f;
                    int start = verts.Count;
                    for (int ring = 0; ring <= segments; ring++)
                    {
                        float t = ring / (float)segments;
                        float y = Mathf.Lerp(-0.27f, 0.23f, t);
                        // sink lifts the row centre along an arch that peaks at mid-length: t =
                        // 0.5 gives 0.085 + 0.02 = 0.105, and the ends get 0.01 and 0.03.
                        float sink = Mathf.Sin(t * Mathf.PI) * 0.085f + Mathf.Lerp(0.01f, 0.03f, t);
                        // The X half-width narrows from 0.068 to 0.036 with t² and gains a
                        // mid-length bulge of up to 0.036; at t = 0.5 that is 0.06 + 0.036 = 0.096
                        // before the thickness scale. The Y half-height follows the same pattern
                        // with its own values.
                        float smallX = (Mathf.Lerp(0.068f, 0.036f, t * t) + Mathf.Sin(t * Mathf.PI) * 0.036f) * thickness;
                        float smallY = (Mathf.Lerp(0.052f, 0.024f, t) + Mathf.Sin(t * Mathf.PI) * 0.032f) * thickness;
                        for (int seg = 0; seg <= radialCount; seg++)
                        {
                            float ang = Mathf.Lerp(-0.18f, Mathf.PI + 0.18f, seg / (float)radialCount);
                            verts.Add(new Vector3(Mathf.Cos(ang) * smallX, sink + Mathf.Sin(ang) * smallY, y));
                        }
                    }
                    int ringVerts = radialCount + 1;
                    for (int ring = 0; ring < segments; ring++)
                    {
                        for (int seg = 0; seg < radialCount; seg++)
                        {
                            int a = start + ring * ringVerts + seg;
                            int d = a + ringVerts;
                            if (radialPass == 0)
                            {
                                tris.Add(a); tris.Add(d); tris.Add(a + 1);
                                tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                            }
                            else
                            {
                                tris.Add(a); tris.Add(a + 1); tris.Add(d);
                                tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                            }
                        }
                    }
                }
                int ringPoints = radialCount + 1;
                // backOffset = 29 × 23 = 667 is the first vertex of the inner pass. The bare
                // indices below assume the outer pass starts at 0, which holds because verts was
                // empty.
                int backOffset = (segments + 1) * ringPoints;
                for (int ring = 0; ring < segments; ring++)
                {
                    // First long edge: the seg = 0 column of the outer skin is joined to the same
                    // column of the inner skin, row by row.
                    int aFront = ring * ringPoints;
                    int dFront = (ring + 1) * ringPoints;
                    int aBack = backOffset + ring * ringPoints;
                    int dBack = backOffset + (ring + 1) * ringPoints;
                    tris.Add(aFront); tris.Add(aBack); tris.Add(dFront);
                    tris.Add(aBack); tris.Add(dBack); tris.Add(dFront);
                    // Second long edge: the same joining along the seg = radialCount column at the
                    // other end of the arc.
                    int lSrc = ring * ringPoints + radialCount;
                    int lDst = (ring + 1) * ringPoints + radialCount;
                    int lSrcB = backOffset + ring * ringPoints + radialCount;
                    int lDstB = backOffset + (ring + 1) * ringPoints + radialCount;
                    tris.Add(lSrc); tris.Add(lDst); tris.Add(lSrcB);
                    tris.Add(lSrcB); tris.Add(lDst); tris.Add(lDstB);
                }
                // End caps: ring 0 and ring segments of both skins are bridged across the arc,
                // closing the shell's two ends.
                for (int x = 0; x < radialCount; x++)
                {
                    int a = x, d = x + 1;
                    int ab = backOffset + x, db = backOffset + x + 1;
                    tris.Add(a); tris.Add(ab); tris.Add(d);
                    tris.Add(ab); tris.Add(db); tris.Add(d);
                    int la = segments * ringPoints + x, ld = segments * ringPoints + x + 1;
                    int lab = backOffset + segments * ringPoints + x, ldb = backOffset + segments * ringPoints + x + 1;
                    tris.Add(la); tris.Add(ld); tris.Add(lab);
                    tris.Add(lab); tris.Add(ld); tris.Add(ldb);
                }
            }
            else if (kind == "needler_jaw_hp")
            {
                // needler_jaw_hp: an elliptical tube from z = 0 to 0.24, 19 rings of 17 vertices,
                // narrowing toward the tip and arcing up and then down in Y, with a fan cap at
                // each end.
                int segments = 18;
                int radialCount = 16;
                int start = verts.Count;
                for (int ring = 0; ring <= segments; ring++)
                {
                    float t = ring / (float)segments;
                    float z = Mathf.Lerp(0f, 0.24f, t);
                    // At the tip (t = 1) the offset is sin(0.85π) × 0.032 - 0.025 ≈ 0.0145 - 0.025
                    // = -0.0105, which is where the tip vertex at y = -0.01 sits.
                    float yOffset = Mathf.Sin(t * Mathf.PI * 0.85f) * 0.032f - t * t * 0.025f;
                    // The X radius shrinks with t² and the Y radius linearly; at t = 0.5 they are
                    // 0.052 - 0.04 × 0.25 = 0.042 and 0.02.
                    float rx = Mathf.Lerp(0.052f, 0.012f, t * t);
                    float ry = Mathf.Lerp(0.032f, 0.008f, t);
                    for (int seg = 0; seg <= radialCount; seg++)
                    {
                        float ang = seg / (float)radialCount * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * rx, yOffset + Mathf.Sin(ang) * ry, z));
                    }
                }
                int ringPoints = radialCount + 1;
                for (int ring = 0; ring < segments; ring++)
                {
                    for (int seg = 0; seg < radialCount; seg++)
                    {
                        int a = start + ring * ringPoints + seg;
                        int d = a + ringPoints;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
                // ringV is placed at the origin, the centre of ring 0, where yOffset is 0. In the
                // loop below, ring counts positions around the circle, and the bare ring indices
                // address ring 0 because start is 0.
                int ringV = verts.Count;
                verts.Add(Vector3.zero);
                int tipV = verts.Count;
                verts.Add(new Vector3(0f, -0.01f, 0.24f));
                for (int ring = 0; ring < radialCount; ring++)
                {
                    // The two fans list their rings in opposite orders, so each cap faces away
                    // from the tube.
                    tris.Add(ringV); tris.Add(ring); tris.Add(ring + 1);
                    int lip = segments * ringPoints + ring;
                    tris.Add(tipV); tris.Add(lip + 1); tris.Add(lip);
                }
            }
            else if (kind == "needler_guard_hp")
            {
                // needler_guard_hp: a tube along Z from -0.32 to 0.20 that sags downward and is
                // thickest at mid-length, closed by a point at each end.
                int segments = 26;
                int radialCount = 16;
                int start = verts.Count;
                for (int ring = 0; ring <= segments; ring++)
                {
                    float t = ring / (float)segments;
                    float z = Mathf.Lerp(-0.32f, 0.20f, t);
                    // yOffset is -0.04 at both ends, where sin 0 and sin π are 0, and -0.115 at
                    // mid-length, so the end points at y = -0.04 sit on the tube's axis.
                    float yOffset = -Mathf.Sin(t * Mathf.PI) * 0.075f - 0.04f;
                    // Radii grow from 0.016 × 0.014 at the ends to 0.036 × 0.028 in the middle.
                    // The Y radius uses 0.9π, so it ends near 0.018 rather than returning to
                    // 0.014.
                    float rx = Mathf.Lerp(0.016f, 0.036f, Mathf.Sin(t * Mathf.PI));
                    float ry = Mathf.Lerp(0.014f, 0.028f, Mathf.Sin(t * Mathf.PI * 0.9f));
                    for (int seg = 0; seg <= radialCount; seg++)
                    {
                        float ang = seg / (float)radialCount * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * rx, yOffset + Mathf.Sin(ang) * ry, z));
                    }
                }
                int ringPoints = radialCount + 1;
                for (int ring = 0; ring < segments; ring++)
                {
                    for (int seg = 0; seg < radialCount; seg++)
                    {
                        int a = start + ring * ringPoints + seg;
                        int d = a + ringPoints;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
                int frontNub = verts.Count;
                verts.Add(new Vector3(0f, -0.04f, -0.32f));
                int backNub = verts.Count;
                verts.Add(new Vector3(0f, -0.04f, 0.20f));
                for (int seg = 0; seg < radialCount; seg++)
                {
                    tris.Add(frontNub); tris.Add(seg); tris.Add(seg + 1);
                    int lip = segments * ringPoints + seg;
                    tris.Add(backNub); tris.Add(lip + 1); tris.Add(lip);
                }
            }
            else if (kind == "needler_needle_hp")
            {
                // needler_needle_hp: a unit-height spike along Y whose radius grows from 0.55 at
                // the base to 1.0 at a quarter of the height and then tapers to 0.04. It is closed
                // by a flat base fan and an apex at y = 1.04.
                int segments = 12;
                int rings = 6;
                for (int yLevel = 0; yLevel <= rings; yLevel++)
                {
                    float yRatio = yLevel / (float)rings;
                    float y = Mathf.Lerp(0f, 1.00f, yRatio);
                    // Example: yRatio = 0.5 falls in the taper, (0.5 - 0.25) / 0.75 = 0.333, so r
                    // = lerp(1.0, 0.04, 0.333) = 0.68.
                    float r = yRatio < 0.25f ? Mathf.Lerp(0.55f, 1.0f, yRatio / 0.25f) : Mathf.Lerp(1.0f, 0.04f, (yRatio - 0.25f) / 0.75f);
                    for (int seg = 0; seg <= segments; seg++)
                    {
                        float ang = seg / (float)segments * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * r, y, Mathf.Sin(ang) * r));
                    }
                }
                int ring = segments + 1;
                for (int y = 0; y < rings; y++)
                {
                    for (int s = 0; s < segments; s++)
                    {
                        int a = y * ring + s;
                        int d = a + ring;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
                }
                int bottomV = verts.Count;
                verts.Add(Vector3.zero);
                int topV = verts.Count;
                // The apex sits 0.04 above the last ring, so the top closes as a short point over
                // the 0.04-radius ring.
                verts.Add(new Vector3(0f, 1.04f, 0f));
                for (int seg = 0; seg < segments; seg++)
                {
                    // The base fan uses seg directly as an index into ring 0, which relies on the
                    // grid starting at vertex 0.
                    tris.Add(bottomV); tris.Add(seg + 1); tris.Add(seg);
                    int last = rings * ring + seg;
                    tris.Add(topV); tris.Add(last); tris.Add(last + 1);
                }
            }
            else if (kind == "dragon_scimitar_blade_hp")
            {
                // dragon_scimitar_blade_hp: a faceted blade lofted through nine cross sections
                // stacked along Y, one per row of path. Every triangle gets three private
                // vertices, so recalculated normals are per face.
                float[][] path = new float[][] {
                    // along, topHalf, botHalf, botMirrorAcross, outerMaxSpan
                    new float[] {-0.010f,-0.016f, 0.000f, 0.016f, 0.013f},
                    new float[] { 0.080f,-0.024f, 0.004f, 0.032f, 0.015f},
                    new float[] { 0.180f,-0.012f, 0.025f, 0.068f, 0.016f},
                    new float[] { 0.280f, 0.015f, 0.058f, 0.118f, 0.015f},
                    new float[] { 0.360f, 0.048f, 0.095f, 0.168f, 0.013f},
                    new float[] { 0.410f, 0.072f, 0.122f, 0.198f, 0.012f},
                    new float[] { 0.425f, 0.082f, 0.118f, 0.165f, 0.011f},
                    new float[] { 0.490f, 0.120f, 0.148f, 0.182f, 0.008f},
                    new float[] { 0.560f, 0.168f, 0.170f, 0.172f, 0.002f},
                };
                // Each section adds six points forming a closed loop at height path[i][0]: (0, z =
                // col 3), then (x = col 4, z = col 2) and (x = 0.45·col 4, z = col 1) on +X, their
                // mirrors on -X, and the first point again. Column 4 is the only column used as X.
                List<Vector3> secs = new List<Vector3>();
                for (int i = 0; i < path.Length; i++)
                {
                    float len = path[i][0];
                    float topY = path[i][1];
                    float botY = path[i][2];
                    float botZ = path[i][3];
                    float outerZ = path[i][4];
                    secs.Add(new Vector3(0f, len, botZ));
                    secs.Add(new Vector3(outerZ, len, botY));
                    secs.Add(new Vector3(outerZ * 0.45f, len, topY));
                    secs.Add(new Vector3(-outerZ * 0.45f, len, topY));
                    secs.Add(new Vector3(-outerZ, len, botY));
                    secs.Add(new Vector3(0f, len, botZ));
                }
                // addTri appends three fresh vertices on every call instead of reusing section
                // points, which is what makes the shading flat.
                System.Action<Vector3, Vector3, Vector3> addTri = delegate(Vector3 p0, Vector3 p1, Vector3 p2)
                {
                    int b = verts.Count;
                    verts.Add(p0); verts.Add(p1); verts.Add(p2);
                    tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                };
                // w = 6 is the section stride in secs; the inner loop stitches the five edges
                // between the six loop points of section i to section i + 1, giving 8 × 5 × 2 = 80
                // triangles.
                int w = 6;
                for (int i = 0; i < path.Length - 1; i++)
                {
                    for (int ww = 0; ww < w - 1; ww++)
                    {
                        int a = i * w + ww;
                        int d = a + w;
                        addTri(secs[a], secs[d], secs[a + 1]);
                        addTri(secs[d], secs[d + 1], secs[a + 1]);
                    }
                }
                // The bottom section is closed by a three-triangle fan from its first point over
                // points 1 to 4; point 5 repeats point 0 and needs no triangle.
                addTri(secs[0], secs[1], secs[2]);
                addTri(secs[0], secs[2], secs[3]);
                addTri(secs[0], secs[3], secs[4]);
            }
            else if (kind == "energy_sword_blade_hp")
            {
                // energy_sword_blade_hp: two mirrored prongs, one above and one below Y = 0, each
                // lofted through 321 cross sections from z = 0.86 to -0.14. Each section's inner
                // and outer Y edges come from the 41-entry hs and ewScale tables by Catmull-Rom
                // interpolation. The branch sets its own UVs and returns early, so it skips the
                // tail's planar UVs.
                int segments = 320;
                List<Vector2> esUvs = new List<Vector2>();
                System.Action<Vector3, Vector2, Vector3, Vector2, Vector3, Vector2> addTri = delegate(Vector3 p0, Vector2 uv0, Vector3 p1, Vector2 uv1, Vector3 p2, Vector2 uv2)
                {
                    int b = verts.Count;
                    verts.Add(p0); verts.Add(p1); verts.Add(p2);
                    esUvs.Add(uv0); esUvs.Add(uv1); esUvs.Add(uv2);
                    tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                };
                // hs gives the inner edge's distance from Y = 0 and ewScale the outer edge's,
                // sampled at 41 evenly spaced positions along the blade; entry 0 lies at z = 0.86
                // and entry 40 at z = -0.14.
                float[] hs = new float[] {
                    0.0100f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,
                    0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,0.0090f,
                    0.0090f,0.0090f,0.0090f,0.0100f,0.0150f,0.0220f,0.0260f,0.0260f,0.0260f,0.0260f,
                    0.0280f,0.0420f,0.0720f,0.0960f,0.1100f,0.1140f,0.1150f,0.1150f,0.1150f,0.1180f,0.1250f
                };
                float[] ewScale = new float[] {
                    0.0140f,0.0240f,0.0300f,0.0350f,0.0400f,0.0440f,0.0470f,0.0500f,0.0530f,0.0560f,
                    0.0590f,0.0620f,0.0650f,0.0670f,0.0700f,0.0720f,0.0740f,0.0770f,0.0790f,0.0820f,
                    0.0840f,0.0860f,0.0890f,0.0930f,0.0990f,0.1060f,0.1140f,0.1230f,0.1320f,0.1410f,
                    0.1500f,0.1590f,0.1700f,0.1840f,0.1990f,0.2000f,0.1940f,0.1810f,0.1660f,0.1490f,
                    0.1290f
                };
                // sgn selects the prong: -1 mirrors every Y coordinate below the axis and +1 keeps
                // it above.
                for (int sgn = -1; sgn <= 1; sgn += 2)
                {
                    List<Vector3> pts = new List<Vector3>();
                    List<Vector2> ptUvs = new List<Vector2>();
                    for (int i = 0; i <= segments; i++)
                    {
                        float t2 = i / (float)segments;
                        float z = Mathf.Lerp(0.86f, -0.14f, t2);
                        // interpolate
                        float t = t2 * 40;
                        // t = t2 × 40 maps the section onto the tables. i0 is clamped to 39, so
                        // the last section (t = 40) uses the 39-40 span with lt = 1 instead of
                        // reading past the end. i1 and i3 are clamped too, so the end spans reuse
                        // an endpoint as their outer control point.
                        int i0 = Mathf.Clamp((int)t, 0, 39);
                        int i1 = Mathf.Max(0, i0 - 1);
                        int i2 = Mathf.Min(40, i0 + 1);
                        int i3 = Mathf.Min(40, i0 + 2);
                        float lt = t - i0;
                        float lt2 = lt*lt;
                        float lt3 = lt2*lt;
                        // Uniform Catmull-Rom: lt = 0 returns hs[i0] and lt = 1 returns hs[i2], so
                        // the curve passes through every table value with a continuous slope; e
                        // applies the same weights to ewScale.
                        float h = 0.5f * (2*hs[i0] + (-hs[i1]+hs[i2])*lt + (2*hs[i1]-5*hs[i0]+4*hs[i2]-hs[i3])*lt2 + (-hs[i1]+3*hs[i0]-3*hs[i2]+hs[i3])*lt3);
                        float e = 0.5f * (2*ewScale[i0] + (-ewScale[i1]+ewScale[i2])*lt + (2*ewScale[i1]-5*ewScale[i0]+4*ewScale[i2]-ewScale[i3])*lt2 + (-ewScale[i1]+3*ewScale[i0]-3*ewScale[i2]+ewScale[i3])*lt3);
                        // These floors keep the section open: h is at least 0.005 and e at least
                        // 0.002 beyond h, so spline overshoot cannot collapse or invert the loop.
                        h = Mathf.Max(0.005f, h);
                        e = Mathf.Max(h+0.002f, e);
                        // mid, feh and feh2 place loop points at 1/2, 1/4 and 3/4 of the way from
                        // the inner edge h to the outer edge e.
                        float mid = (h+e)*0.5f;
                        float feh = Mathf.Lerp(h, e, 0.25f);
                        float feh2 = Mathf.Lerp(h, e, 0.75f);
                        // gutter is the X offset of the widest points: a sine bulge along the
                        // blade plus 0.002. It ramps up from zero over the first 5% and is cut by
                        // up to 88% over the last 8%; at t2 = 1 it is (0.015 × sin(0.85π) + 0.002)
                        // × 0.12 ≈ 0.00106.
                        float gutter = 0.015f * Mathf.Sin(Mathf.Clamp01(t2 / 0.95f) * Mathf.PI * 0.85f) + 0.002f;
                        if (t2 < 0.05f) { gutter *= t2/0.05f; }
                        if (t2 > 0.92f) { gutter *= 1f-(t2-0.92f)/0.08f*0.88f; }
                        // shoulder, at 62% of gutter, rounds the section between the thin edges
                        // and the widest point.
                        float shoulder = gutter * 0.62f;
                        // The nine points per section run outer edge → +X side → inner edge → -X
                        // side → outer edge again, so point 8 repeats point 0 and the loop closes.
                        // UV v runs from 1 at the outer edge to 0 at the inner edge on both sides,
                        // and u is t2 along the blade.
                        pts.Add(new Vector3(0, e*sgn, z));
                        ptUvs.Add(new Vector2(t2, 1.00f));
                        pts.Add(new Vector3(shoulder, feh2*sgn, z));
                        ptUvs.Add(new Vector2(t2, 0.75f));
                        pts.Add(new Vector3(gutter, mid*sgn, z));
                        ptUvs.Add(new Vector2(t2, 0.50f));
                        pts.Add(new Vector3(shoulder, feh*sgn, z));
                        ptUvs.Add(new Vector2(t2, 0.25f));
                        pts.Add(new Vector3(0, h*sgn, z));
                        ptUvs.Add(new Vector2(t2, 0.00f));
                        pts.Add(new Vector3(-shoulder, feh*sgn, z));
                        ptUvs.Add(new Vector2(t2, 0.25f));
                        pts.Add(new Vector3(-gutter, mid*sgn, z));
                        ptUvs.Add(new Vector2(t2, 0.50f));
                        pts.Add(new Vector3(-shoulder, feh2*sgn, z));
                        ptUvs.Add(new Vector2(t2, 0.75f));
                        pts.Add(new Vector3(0, e*sgn, z));
                        ptUvs.Add(new Vector2(t2, 1.00f));
                    }
                    for (int i = 0; i < segments; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            int a = i * 9 + j;
                            int d = a + 9;
                            // The lower prong reverses the triangle order because mirroring Y
                            // flips the winding; without this, that prong's faces would point
                            // inward.
                            if (sgn > 0) {
                                addTri(pts[a], ptUvs[a], pts[d], ptUvs[d], pts[a+1], ptUvs[a+1]);
                                addTri(pts[d], ptUvs[d], pts[d+1], ptUvs[d+1], pts[a+1], ptUvs[a+1]);
                            } else {
                                addTri(pts[a], ptUvs[a], pts[a+1], ptUvs[a+1], pts[d], ptUvs[d]);
                                addTri(pts[d], ptUvs[d], pts[a+1], ptUvs[a+1], pts[d+1], ptUvs[d+1]);
                            }
                        }
                    }
                }
                // This branch uploads its own UV list and returns here.
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                mesh.SetUVs(0, esUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "energy_sword_hilt_hp")
            {
                // energy_sword_hilt_hp: a lathe around Y from -0.114 to 0.114, 129 rows of 49
                // vertices, whose radius depends only on |y|, so the two halves mirror each other.
                // The sections are oval, and the +Z side bulges near the middle.
                int segments = 128;
                int radial = 48;

                for (int yi = 0; yi <= segments; yi++)
                {
                    float t = yi / (float)segments;
                    float y = Mathf.Lerp(-0.114f, 0.114f, t);
                    float a = Mathf.Abs(y);

                    float rax, raz;
                    // Radius by |y|: a collar narrowing from 0.023 to 0.017 up to 0.028, a ridged
                    // grip up to 0.076, a flare out to 0.030 by 0.092, then a rounded end over the
                    // last 0.022.
                    if (a < 0.028f) {
                        float wt = a/0.028f;
                        float w = Mathf.Lerp(0.023f, 0.017f, Mathf.SmoothStep(0f, 1f, wt));
                        rax = w; raz = w;
                    } else if (a < 0.076f) {
                        // grip with subtle raised ridges
                        float ridge = Mathf.Sin((a - 0.028f) * 380f) * 0.001f;
                        float base_w = 0.017f + ridge;
                        rax = base_w; raz = base_w;
                    } else if (a < 0.092f) {
                        // counter-grip width transition
                        float wt = (a-0.076f)/0.016f;
                        float rxz = Mathf.Lerp(0.017f, 0.030f, Mathf.Sin(wt * Mathf.PI*0.5f));
                        rax = rxz; raz = rxz;
                    } else {
                        // rounded end cap
                        float at = Mathf.Clamp01((a-0.092f)/0.022f);
                        // The end follows a circular profile: at = 0 gives 0.030 and at = 1 gives
                        // 0.030 × sqrt(0.0001) = 0.0003, a nearly closed tip. The floor inside
                        // Sqrt keeps its argument positive.
                        float r0 = 0.030f * Mathf.Sqrt(Mathf.Max(0.0001f, 1f - at*at));
                        rax = r0; raz = r0;
                    }

                    // Gaussian falloff of the emitter widening away from the hilt centre
                    float gauss = Mathf.Exp(-Mathf.Pow(a/0.014f, 4f));

                    for (int j = 0; j <= radial; j++)
                    {
                        float theta = j / (float)radial * Mathf.PI * 2f;
                        float cosf = Mathf.Cos(theta);
                        float sinf = Mathf.Sin(theta);

                        // Only directions with cos θ > 0.35 bulge, easing in to full strength at
                        // cos θ ≥ 0.8; at the centre row, facing +Z, the surface moves out by
                        // 0.034.
                        float emitZ = cosf > 0.35f ? gauss * Mathf.SmoothStep(0f,1f, (cosf - 0.35f)/0.45f) * 0.034f : 0f;
                        // X is scaled by 0.88 and Z by 1.04, so on the 0.017 grip the section is
                        // about 0.015 by 0.0177.
                        float x = sinf * rax * 0.88f;
                        float z = cosf * raz * 1.04f + emitZ;
                        verts.Add(new Vector3(x, y, z));
                    }
                }

                // columns is the row stride. The seam column j = radial repeats j = 0, and both
                // ends are rows of near-zero radius rather than caps.
                int columns = radial + 1;
                for (int yi = 0; yi < segments; yi++)
                {
                    for (int j = 0; j < radial; j++)
                    {
                        int a = yi * columns + j;
                        int b = a + columns;
                        tris.Add(a); tris.Add(a + 1); tris.Add(b);
                        tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                    }
                }
            }
            else if (kind == "portal_gun_shell_hp")
            {
                // portal_gun_shell_hp: an egg-shaped tube along Z from -0.24 to 0.07, 31 rings of
                // 29 vertices, slightly flatter in Y (0.082) than in X (0.088), and open at both
                // ends.
                int segments = 30; // along Z (length)
                int radial = 28;   // around

                for (int s = 0; s <= segments; s++)
                {
                    float t = s / (float)segments;
                    float z = Mathf.Lerp(-0.24f, 0.07f, t);
                    // The sine argument runs from 0.12 to about 3.01 rad, so shoulderT peaks at 1
                    // near t = 0.5 and falls to about 0.12 at t = 0 and 0.13 at t = 1. The square
                    // root keeps the ends wide: t = 0 gives r ≈ 0.088 × 0.346 ≈ 0.030.
                    float shoulderT = Mathf.Max(0.02f, Mathf.Sin(t * Mathf.PI * 0.92f + 0.12f));
                    float r = 0.088f * Mathf.Sqrt(shoulderT);
                    float ry = 0.082f * Mathf.Sqrt(shoulderT);

                    for (int i = 0; i <= radial; i++)
                    {
                        float a = (float)i / radial * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * ry, z));
                    }
                }

                int ringV = radial + 1;
                for (int s = 0; s < segments; s++)
                {
                    for (int i = 0; i < radial; i++)
                    {
                        int a = s * ringV + i, d = a + ringV;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
            }
            else if (kind == "hookshot_spearhead_hp")
            {
                // hookshot_spearhead_hp: a spear tip along Z from 0 to 0.235, 27 rings with a
                // four-lobed section (4 sides × 12 steps = 48 around). It flares over the first
                // 14%, then tapers to a point, and has a separate base cap. It writes its own UVs
                // and returns early.
                int seg = 26;
                int sides = 4;
                int radial = 12;
                int ringV = sides * radial;
                List<Vector2> hsUvs = new List<Vector2>();
                int start = verts.Count;
                for (int ring = 0; ring <= seg; ring++)
                {
                    float t = (float)ring / seg;
                    float z = t * 0.235f;
                    // radius goes from 0.62 to 1.08 while t < 0.14, then falls as (remaining
                    // fraction)^0.78 × 1.08 and reaches 0 at t = 1; Max keeps the base of Pow
                    // non-negative.
                    float radius = t < 0.14f ? Mathf.Lerp(0.62f, 1.08f, t / 0.14f) : Mathf.Pow(Mathf.Max(0f, 1f - (t - 0.14f) / 0.86f), 0.78f) * 1.08f;
                    for (int i = 0; i <= ringV; i++)
                    {
                        float a = (float)i / ringV * Mathf.PI * 2f;
                        // Within each 12-step side, square is 0 at the side's first vertex and 1
                        // at its middle, so corner_flat ranges from 0.48 to 1: i = 0 gives 0.48, i
                        // = 3 gives 0.48 + 0.52 × 0.5^0.7 ≈ 0.80, and i = 6 gives 1.0. The radius
                        // dips at i = 0, 12, 24 and 36, leaving four lobes between them.
                        float corner = (float)(i % radial) / radial;
                        float square = 1f - Mathf.Abs(corner * 2f - 1f);
                        float corner_flat = 0.48f + 0.52f * Mathf.Pow(square, 0.7f); // subtle faceting per side
                        float r = 0.084f * radius * corner_flat;
                        verts.Add(new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z));
                        hsUvs.Add(new Vector2((float)i / ringV, t));
                    }
                }
                int columns = ringV + 1;
                for (int ring = 0; ring < seg; ring++)
                {
                    for (int i = 0; i < ringV; i++)
                    {
                        int a = start + ring * columns + i, d = a + columns;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
                // capCenter and capCenterIdx hold the same index. The centre sits 0.004 ahead of
                // ring 0 at z = 0, so the base is a very shallow cone pointing into the spear.
                int capCenter = verts.Count;
                int capCenterIdx = capCenter;
                verts.Add(new Vector3(0f, 0f, 0.004f));
                hsUvs.Add(new Vector2(0.5f, 0.0f));
                // duplicate cap ring UVs
                for (int i = 0; i <= ringV; i++)
                {
                    // Ring 0 is copied rather than reused, so the cap gets its own UVs (v = 0) and
                    // its own normals, keeping a hard edge where the base meets the side wall.
                    verts.Add(verts[start + i]);
                    hsUvs.Add(new Vector2(i/(float)ringV, 0.0f));
                }
                for (int i = 0; i < ringV; i++)
                {
                    // capCenter + 1 + i is the copy of ring vertex i, so the fan covers all 48
                    // steps.
                    tris.Add(capCenterIdx); tris.Add(capCenter + 1 + i + 1); tris.Add(capCenter + 1 + i);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                // UVs: u 0..1 across circumference, v per ring (0 at root to 1 at tip)
                mesh.SetUVs(0, hsUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }

else if (kind == "hookshot_sleeve_hp")
            {
                // hookshot_sleeve_hp: a tube along Z from -0.132 to 0.028, 33 rings of 73
                // vertices, narrowing from radius 0.082 to 0.066, with a four-lobed wavy back edge
                // and a back cap. It writes its own UVs and returns early.
                int seg = 32;
                int radial = 72;
                List<Vector2> hsUvs = new List<Vector2>();
                int start = verts.Count;
                for (int ring = 0; ring <= seg; ring++)
                {
                    float t = (float)ring / seg;
                    for (int i = 0; i <= radial; i++)
                    {
                        float a = (float)i / radial * Mathf.PI * 2f;
                        // flatWave is strongest at the back (t = 0) and fades to 0 at the front.
                        // At t = 0, a = 0 gives 0.012, so z = -0.144 and r = 0.082 + 0.00264; a =
                        // π/4 gives -0.012, so z = -0.120 and r stays 0.082. The back rim
                        // therefore has four tongues reaching back and slightly out.
                        float flatWave = Mathf.Cos(a * 4f) * 0.012f * Mathf.Pow(1f - t, 1.35f);
                        float z = Mathf.Lerp(-0.132f, 0.028f, t) - flatWave;
                        float r = Mathf.Lerp(0.082f, 0.066f, Mathf.Pow(t, 0.75f)) + Mathf.Max(0f, flatWave) * 0.22f;
                        verts.Add(new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z));
                        hsUvs.Add(new Vector2((float)i / radial, t));
                    }
                }
                int ringV = radial + 1;
                for (int ring = 0; ring < seg; ring++)
                {
                    for (int i = 0; i < radial; i++)
                    {
                        int a = start + ring * ringV + i, d = a + ringV;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
                // backCenter sits at z = -0.128, between the rim's extremes of -0.144 and -0.120,
                // and is fanned to a copy of ring 0, so the cap has its own UVs and normals.
                int backCenter = verts.Count;
                int backCenterIdx = backCenter;
                verts.Add(new Vector3(0f, 0f, -0.128f));
                hsUvs.Add(new Vector2(0.5f, 0f));
                for (int i = 0; i <= radial; i++)
                {
                    verts.Add(verts[start + i]);
                    hsUvs.Add(new Vector2(i/(float)radial, 0f));
                }
                for (int i = 0; i < radial; i++)
                {
                    tris.Add(backCenter); tris.Add(backCenterIdx + 1 + i + 1); tris.Add(backCenterIdx + 1 + i);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                // UVs u along circumference, v along length (sleeve outer face)
                mesh.SetUVs(0, hsUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hookshot_cuff_hp")
            {
                // hookshot_cuff_hp: a closed torus of 97 × 19 vertices whose centre line matches
                // the sleeve's back rim. The same flatWave term with t = 0 gives the same z =
                // -0.132 - flatWave and the same radius 0.082 + max(0, flatWave) × 0.22. The tube
                // section measures 0.008 radially and 0.0108 along Z.
                int segments = 96; // around the circumference
                int rings = 18;    // around the tube cross-section
                int start = verts.Count;
                for (int ring = 0; ring <= segments; ring++)
                {
                    float t = (float)ring / segments;
                    float ang = t * Mathf.PI * 2f;
                    float cosa = Mathf.Cos(ang);
                    float sina = Mathf.Sin(ang);
                    float baseZ = -0.132f;
                    float flatWave = Mathf.Cos(ang * 4f) * 0.012f;
                    Vector3 center = new Vector3(cosa * (0.082f + Mathf.Max(0f, flatWave) * 0.22f), sina * (0.082f + Mathf.Max(0f, flatWave) * 0.22f), baseZ - flatWave);
                    Vector3 radialDir = new Vector3(cosa, sina, 0f);
                    for (int tr = 0; tr <= rings; tr++)
                    {
                        float u = (float)tr / rings * Mathf.PI * 2f;
                        float thick = 0.008f;
                        // Each tube ring lies in the plane of the radial direction and Z, which is
                        // roughly perpendicular to the rim because the rim runs mostly around the
                        // circle. Both loops close because their last samples repeat the first.
                        verts.Add(center + radialDir * (Mathf.Cos(u) * thick) + Vector3.forward * (Mathf.Sin(u) * thick * 1.35f));
                    }
                }
                int row = rings + 1;
                for (int ring = 0; ring < segments; ring++)
                    for (int tr = 0; tr < rings; tr++)
                    {
                        int a = start + ring * row + tr, d = a + row;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
            }
else if (kind == "hookshot_collar_hp")
            {
                // hookshot_collar_hp: nine coaxial rings stitched into a stepped tube, with
                // upShift supplying each ring's radius and widthBias its Z. Pairs sharing a Z
                // value form flat annular steps (z = 0.158 steps the radius from 0.072 to 0.058).
                // Pairs sharing a radius form straight bands, and the last two pairs taper as
                // cones from 0.060 to 0.045. Both ends are open.
                float[] widthBias = new float[] { 0.146f, 0.158f,0.158f, 0.172f,0.172f, 0.186f,0.186f, 0.200f, 0.214f };
                float[] upShift = new float[] { 0.072f, 0.072f,0.058f, 0.058f,0.066f, 0.066f,0.060f, 0.056f, 0.045f };
                int segments = 64;
                int start = verts.Count;
                for (int ring = 0; ring < widthBias.Length; ring++)
                {
                    for (int seg = 0; seg <= segments; seg++)
                    {
                        float ang = (float)seg / segments * Mathf.PI * 2f;
                        float r = upShift[ring];
                        verts.Add(new Vector3(Mathf.Cos(ang) * r, Mathf.Sin(ang) * r, widthBias[ring]));
                    }
                }
                int row = segments + 1;
                for (int ring = 0; ring < widthBias.Length - 1; ring++)
                    for (int seg = 0; seg < segments; seg++)
                    {
                        int a = start + ring * row + seg, d = a + row;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
            }
            else if (kind == "hookshot_cage_zig_hp")
            {
                // Zigzag wire ring: a tube swept along a circle whose Z oscillates between two depths.
                int zigs = 8;
                // hookshot_cage_zig_hp: the centre path circles at radius 0.073 while Z swings
                // eight times between 0.046 and 0.132; a tube of radius 0.0095, 19 vertices per
                // ring, is swept along its 257 samples.
                int samples = 256;
                int tubeRadial = 18;
                float tubeR = 0.0095f;
                float radius = 0.073f;
                List<Vector3> path = new List<Vector3>();
                for (int i = 0; i <= samples; i++)
                {
                    float t = (float)i / samples;
                    float ang = t * Mathf.PI * 2f;
                    // wave goes 1 → 0 → 1 eight times per loop; t = 0 and t = 1 both give z =
                    // 0.132, so the path ends where it starts.
                    float wave = 0.5f + 0.5f * Mathf.Cos(t * zigs * Mathf.PI * 2f);
                    float z = Mathf.Lerp(0.046f, 0.132f, wave);
                    path.Add(new Vector3(Mathf.Cos(ang) * radius, Mathf.Sin(ang) * radius, z));
                }
                int start = verts.Count;
                for (int i = 0; i < path.Count; i++)
                {
                    Vector3 p = path[i];
                    // Neighbours wrap around the list. Because sample 256 repeats sample 0, the
                    // first and last samples see their own position as one neighbour, so their
                    // tangent is one-sided.
                    Vector3 prev = path[(i - 1 + path.Count) % path.Count];
                    Vector3 next = path[(i + 1) % path.Count];
                    // The frame starts from the outward radial direction and builds the binormal
                    // across it. normal is then recomputed as binormal × tangent, so all three
                    // stay orthogonal where the path climbs or dips.
                    Vector3 tangent = (next - prev).normalized;
                    Vector3 normal = new Vector3(p.x, p.y, 0f).normalized;
                    Vector3 binormal = Vector3.Cross(tangent, normal).normalized;
                    normal = Vector3.Cross(binormal, tangent).normalized;
                    for (int j = 0; j <= tubeRadial; j++)
                    {
                        float a = (float)j / tubeRadial * Mathf.PI * 2f;
                        verts.Add(p + (normal * Mathf.Cos(a) + binormal * Mathf.Sin(a)) * tubeR);
                    }
                }
                int row = tubeRadial + 1;
                // Only path.Count - 1 = 256 segments are stitched; the loop closes through the
                // duplicated end sample.
                for (int i = 0; i < path.Count - 1; i++)
                    for (int j = 0; j < tubeRadial; j++)
                    {
                        int a = start + i * row + j, d = a + row;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
            }
            else if (kind == "hookshot_helix_hp")
            {
                // Thin coil: 7 turns, each sample swept with a small tube.
                int turns = 7;
                // hookshot_helix_hp: a coil of radius 0.028 about an axis raised by 0.010,
                // advancing from z = 0.06 to 0.24 over 7 turns of 18 samples (126 segments), swept
                // with a tube of radius 0.0055.
                int helixSegs = 18;
                int tubeRadial = 8;
                int samples = turns * helixSegs;
                for (int sample = 0; sample <= samples; sample++)
                {
                    float stamp = (float)sample / samples;
                    float ang = stamp * turns * Mathf.PI * 2f;
                    // The pitch is 0.18 / 7 ≈ 0.0257 per turn, larger than the tube diameter of
                    // 0.011, so neighbouring turns do not touch.
                    Vector3 center = new Vector3(
                        Mathf.Cos(ang) * 0.028f,
                        Mathf.Sin(ang) * 0.028f + 0.010f,
                        Mathf.Lerp(0.06f, 0.24f, stamp));
                    Vector3 radialDir = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f);
                    // Tube rings are built in the plane of the radial direction and Z, not exactly
                    // perpendicular to the coil. With this pitch the coil climbs about 0.146 along
                    // Z per unit travelled around, so the plane is close to perpendicular. Both
                    // ends are left open.
                    for (int t = 0; t <= tubeRadial; t++)
                    {
                        float u = (float)t / tubeRadial * Mathf.PI * 2f;
                        float r = 0.0055f;
                        verts.Add(center + radialDir * (Mathf.Cos(u) * r) + Vector3.forward * (Mathf.Sin(u) * r));
                    }
                }
                int row = tubeRadial + 1;
                for (int sample = 0; sample < samples; sample++)
                    for (int t = 0; t < tubeRadial; t++)
                    {
                        int a = sample * row + t, d = a + row;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
            }
            else if (kind == "hj_henry_stock_hp")
            {
                // Tapered stock from the butt end (z=-0.374) to the grip plate (z=-0.084), capped at both ends.
                int segs = 48;
                // hj_henry_stock_hp: 49 rings along Z (counted by segs) of 49 vertices around
                // (counted by rings). Each section is a rounded oval with flattened sides, running
                // between topY and botY with half-width halfH. It writes its own UVs and returns
                // early.
                int rings = 48;
                List<Vector2> stUvs = new List<Vector2>();
                int start = verts.Count;
                for (int ring = 0; ring <= segs; ring++)
                {
                    float t = (float)ring / segs;
                    float z = Mathf.Lerp(-0.374f, -0.084f, t);
                    // tEase is smoothstep, so the top line rises from 0.006 to 0.022 with zero
                    // slope at both ends, plus a 0.002 hump at mid-length.
                    float tEase = t * t * (3f - 2f * t);
                    float topY = Mathf.Lerp(0.006f, 0.022f, tEase) + Mathf.Sin(t * Mathf.PI) * 0.002f;
                    float botY = Mathf.Lerp(-0.116f, -0.020f, Mathf.Pow(t, 0.92f));
                    float halfH = Mathf.Lerp(0.0215f, 0.0175f, Mathf.Pow(t, 1.3f));
                    float oy = (topY + botY) * 0.5f;
                    float hy = (topY - botY) * 0.5f;
                    for (int seg = 0; seg <= rings; seg++)
                    {
                        float ang = (float)seg / rings * Mathf.PI * 2f;
                        // cosv holds sin(ang) and drives X, while sinv holds cos(ang) and drives
                        // Y, so ang = 0 is the top of the section.
                        float cosv = Mathf.Sin(ang);
                        float sinv = Mathf.Cos(ang);
                        // Raising |sin| to 0.72 pushes the sides outward into flatter walls: at
                        // ang = π/4, 0.707^0.72 ≈ 0.78 instead of 0.707.
                        float plip = Mathf.Sign(cosv) * Mathf.Pow(Mathf.Abs(cosv), 0.72f) * halfH;
                        float y = oy + sinv * hy;
                        verts.Add(new Vector3(plip, y, z));
                        // u maps z from -0.38..-0.08 onto 0..1, and v maps y from -0.12..0.03 onto
                        // 0..1.
                        stUvs.Add(new Vector2((z + 0.38f) / 0.30f, (y + 0.12f) / 0.15f));
                    }
                }
                int col = rings + 1;
                for (int ring = 0; ring < segs; ring++)
                    for (int seg = 0; seg < rings; seg++)
                    {
                        int a = start + ring * col + seg, d = a + col;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
                // buttStart indexes the last ring (z = -0.084), which plateCenter fans;
                // buttNormCenter at z = -0.374 fans ring 0. Both centres match the section
                // centres: oy = (0.006 - 0.116) / 2 = -0.055 at t = 0 and (0.022 - 0.020) / 2 =
                // 0.001 at t = 1.
                int buttStart = start + segs * col;
                int buttNormCenter = verts.Count;
                verts.Add(new Vector3(0f, -0.055f, -0.374f));
                stUvs.Add(new Vector2(0f, 0.5f));
                int plateCenter = verts.Count;
                verts.Add(new Vector3(0f, 0.001f, -0.084f));
                stUvs.Add(new Vector2(1f, 0.5f));
                // Each cap is emitted in both windings, so it renders from either side whatever
                // the culling mode; the two caps add 4 × 48 triangles.
                for (int seg = 0; seg < rings; seg++)
                {
                    tris.Add(buttNormCenter); tris.Add(start + seg + 1); tris.Add(start + seg);
                    tris.Add(buttNormCenter); tris.Add(start + seg); tris.Add(start + seg + 1);
                    tris.Add(plateCenter); tris.Add(buttStart + seg); tris.Add(buttStart + seg + 1);
                    tris.Add(plateCenter); tris.Add(buttStart + seg + 1); tris.Add(buttStart + seg);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                mesh.SetUVs(0, stUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hj_henry_buttplate_hp")
            {
                // Butt plate: a flattened tube swept along a Catmull-Rom path through 7 control points.
                int segs = 64;
                // hj_henry_buttplate_hp: a flattened tube swept along a Catmull-Rom curve through
                // seven points in the X = 0 plane, 65 sections of 33 vertices, capped at both
                // ends. It writes its own UVs and returns early.
                int rings = 32;
                List<Vector2> bpUvs = new List<Vector2>();
                Vector3[] cross = new Vector3[] {
                    new Vector3(0f, 0.006f, -0.338f),
                    new Vector3(0f, 0.007f, -0.374f),
                    new Vector3(0f, -0.024f, -0.374f),
                    new Vector3(0f, -0.056f, -0.372f),
                    new Vector3(0f, -0.088f, -0.374f),
                    new Vector3(0f, -0.116f, -0.374f),
                    new Vector3(0f, -0.111f, -0.344f),
                };
                int start = verts.Count;
                for (int ring = 0; ring <= segs; ring++)
                {
                    // t spans 0..6 across the seven points. i0 is clamped to 5, so the final
                    // section uses the last span with lt = 1, and pm and p2 clamp so the end spans
                    // reuse their end points.
                    float t = (float)ring / segs * (cross.Length - 1);
                    int i0 = Mathf.Clamp(Mathf.FloorToInt(t), 0, cross.Length - 2);
                    int pm = Mathf.Max(0, i0 - 1);
                    int p1 = i0 + 1;
                    int p2 = Mathf.Min(cross.Length - 1, i0 + 2);
                    float lt = t - i0;
                    float lt2 = lt * lt;
                    float lt3 = lt2 * lt;
                    // centerPoint is the Catmull-Rom position and localDir its derivative with
                    // respect to lt, which is the curve's direction at this section.
                    Vector3 centerPoint = 0.5f * (2f * cross[i0] + (-cross[pm] + cross[p1]) * lt + (2f * cross[pm] - 5f * cross[i0] + 4f * cross[p1] - cross[p2]) * lt2 + (-cross[pm] + 3f * cross[i0] - 3f * cross[p1] + cross[p2]) * lt3);
                    Vector3 localDir = 0.5f * (-cross[pm] + cross[p1] + 2f * (2f * cross[pm] - 5f * cross[i0] + 4f * cross[p1] - cross[p2]) * lt + 3f * (-cross[pm] + 3f * cross[i0] - 3f * cross[p1] + cross[p2]) * lt2);
                    // If the derivative vanishes, Vector3.down is used so the frame below stays
                    // defined.
                    if (localDir.sqrMagnitude < 0.000001f) { localDir = Vector3.down; }
                    localDir = localDir.normalized;
                    // binormal = right × direction lies in the YZ plane across the curve, so each
                    // section, built from X for width and binormal for thickness, is perpendicular
                    // to the path.
                    Vector3 binormal = Vector3.Cross(Vector3.right, localDir).normalized;
                    // The width shrinks by at most 1% toward the ends: ring 0 gives 0.0226 × (1 -
                    // 0.04 × 0.25) = 0.02237.
                    float arc = 0.0226f * (1f - 0.04f * Mathf.Pow((float)ring / segs - 0.5f, 2f));
                    float y = 0.0105f;
                    for (int seg = 0; seg <= rings; seg++)
                    {
                        float ang = (float)seg / rings * Mathf.PI * 2f;
                        float cosv = Mathf.Sin(ang);
                        float sinv = Mathf.Cos(ang);
                        // Exponent 0.65 on |sin| flattens the sides of the section into
                        // near-straight walls.
                        float plip = Mathf.Sign(cosv) * Mathf.Pow(Mathf.Abs(cosv), 0.65f) * arc;
                        float dip = sinv * y;
                        verts.Add(centerPoint + Vector3.right * plip + binormal * dip);
                        bpUvs.Add(new Vector2((float)seg / rings, (float)ring / segs));
                    }
                }
                int ringV = rings + 1;
                for (int ring = 0; ring < segs; ring++)
                    for (int seg = 0; seg < rings; seg++)
                    {
                        int a = start + ring * ringV + seg, d = a + ringV;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                // buttNormCenter is the first vertex of the last section, not a separate centre
                // point. Each cap fans from the first vertex of its end ring over seg = 1 to rings
                // - 2. Vertex rings repeats vertex 0, so the omitted final triangle would be
                // degenerate. Both windings are emitted.
                int buttNormCenter = start + segs * ringV;
                for (int seg = 1; seg < rings - 1; seg++)
                {
                    tris.Add(start); tris.Add(start + seg + 1); tris.Add(start + seg);
                    tris.Add(start); tris.Add(start + seg); tris.Add(start + seg + 1);
                    tris.Add(buttNormCenter); tris.Add(buttNormCenter + seg); tris.Add(buttNormCenter + seg + 1);
                    tris.Add(buttNormCenter); tris.Add(buttNormCenter + seg + 1); tris.Add(buttNormCenter + seg);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                mesh.SetUVs(0, bpUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hj_henry_receiver_hp")
            {
                // Receiver body lofted through 9 cross sections, capped at both ends.
                float[,] cross = new float[,] {
                    {-0.096f, 0.021f, -0.018f, 0.0172f},
                    {-0.086f, 0.028f, -0.016f, 0.0195f},
                    {-0.076f, 0.039f, -0.013f, 0.0218f},
                    {-0.068f, 0.041f, -0.013f, 0.0220f},
                    {-0.020f, 0.041f, -0.013f, 0.0220f},
                    { 0.040f, 0.041f, -0.013f, 0.0220f},
                    { 0.068f, 0.041f, -0.013f, 0.0220f},
                    { 0.082f, 0.040f, -0.002f, 0.0200f},
                    { 0.088f, 0.039f, 0.004f, 0.0180f},
                };
                // hj_henry_receiver_hp: 33 sections interpolated between the nine rows of cross
                // (Z, oy, hy, halfH), 41 vertices each, with fan caps at both ends. Z is
                // interpolated linearly and the other columns with smoothstep, so the shape eases
                // between rows.
                int crossN = cross.GetLength(0);
                int rings = 32;
                int segs = 40;
                List<Vector2> rvUvs = new List<Vector2>();
                int start = verts.Count;
                for (int ring = 0; ring <= rings; ring++)
                {
                    float ru = (float)ring / rings * (crossN - 1);
                    int i0 = Mathf.Clamp(Mathf.FloorToInt(ru), 0, crossN - 2);
                    float lt = ru - i0;
                    // lt2 is smoothstep(lt) and is used for oy, hy and halfH, giving them zero
                    // slope at each row.
                    float lt2 = lt * lt * (3f - 2f * lt);
                    float z = Mathf.Lerp(cross[i0, 0], cross[i0 + 1, 0], lt);
                    float oy = Mathf.Lerp(cross[i0, 1], cross[i0 + 1, 1], lt2);
                    float hy = Mathf.Lerp(cross[i0, 2], cross[i0 + 1, 2], lt2);
                    float halfH = Mathf.Lerp(cross[i0, 3], cross[i0 + 1, 3], lt2);
                    // topY becomes the section's centre height and botY its vertical half-extent,
                    // so the section spans from hy up to oy. For rows 3 to 6, topY = (0.041 -
                    // 0.013) / 2 = 0.014 and botY = 0.027, so Y runs from -0.013 to 0.041 and X
                    // spans ±0.022.
                    float topY = (oy + hy) * 0.5f;
                    float botY = (oy - hy) * 0.5f;
                    for (int seg = 0; seg <= segs; seg++)
                    {
                        float ang = (float)seg / segs * Mathf.PI * 2f;
                        float cosv = Mathf.Sin(ang);
                        float sinv = Mathf.Cos(ang);
                        // Exponents 0.45 on X and 0.55 on Y square off the oval into a box-like
                        // section with rounded corners.
                        float plip = Mathf.Sign(cosv) * Mathf.Pow(Mathf.Abs(cosv), 0.45f) * halfH;
                        float y = topY + Mathf.Sign(sinv) * Mathf.Pow(Mathf.Abs(sinv), 0.55f) * botY;
                        verts.Add(new Vector3(plip, y, z));
                        // The UVs are planar: u = (z + 0.12) × 4.5 along the body, and v comes
                        // from height plus a term in |x|, so the two sides do not map onto one
                        // strip.
                        rvUvs.Add(new Vector2((z + 0.12f) * 4.5f, (y + 0.02f) * 8f + Mathf.Abs(plip) * 4f));
                    }
                }
                int col = segs + 1;
                for (int ring = 0; ring < rings; ring++)
                    for (int seg = 0; seg < segs; seg++)
                    {
                        int a = start + ring * col + seg, d = a + col;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
                // Cap centres sit inside the end sections, at (0, 0.002, -0.096) for the back and
                // (0, 0.021, 0.088) for the grip. col × rings is the first vertex of the last
                // section because start is 0, and both windings are emitted.
                int backCenter = verts.Count;
                verts.Add(new Vector3(0f, 0.002f, cross[0, 0]));
                rvUvs.Add(new Vector2(0.5f, 0.5f));
                int gripCenter = verts.Count;
                verts.Add(new Vector3(0f, 0.021f, cross[crossN - 1, 0]));
                rvUvs.Add(new Vector2(0.5f, 0.5f));
                for (int seg = 0; seg < segs; seg++)
                {
                    tris.Add(backCenter); tris.Add(start + seg + 1); tris.Add(start + seg);
                    tris.Add(backCenter); tris.Add(start + seg); tris.Add(start + seg + 1);
                    tris.Add(gripCenter); tris.Add(col * rings + seg); tris.Add(col * rings + seg + 1);
                    tris.Add(gripCenter); tris.Add(col * rings + seg + 1); tris.Add(col * rings + seg);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                mesh.SetUVs(0, rvUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hj_henry_barrel_hp")
            {
                // Octagonal barrel built from 8 flat side strips, each with an end cap triangle.
                float s0 = 0.085f;
                // hj_henry_barrel_hp: an octagonal barrel of radius 0.0145 around an axis at y =
                // 0.032, running from z = 0.085 to 0.696. Each of the eight faces is its own strip
                // of 16 quads with unshared vertices, so faces stay flat and edges hard. Only the
                // far end is capped. It writes its own UVs and returns early.
                float s1 = 0.696f;
                float holdBotY = 0.032f;
                float h = 0.0145f;
                int flareRings = 16;
                List<Vector2> bvUvs = new List<Vector2>();
                for (int k = 0; k < 8; k++)
                {
                    // Corners sit at half steps (22.5°, 67.5°, …), so flat faces, not corners,
                    // face straight up, down and to the sides.
                    float a0 = ((float)k + 0.5f) / 8f * Mathf.PI * 2f;
                    float a1 = ((float)k + 1.5f) / 8f * Mathf.PI * 2f;
                    Vector3 p0 = new Vector3(Mathf.Cos(a0) * h, holdBotY + Mathf.Sin(a0) * h, 0f);
                    Vector3 p1 = new Vector3(Mathf.Cos(a1) * h, holdBotY + Mathf.Sin(a1) * h, 0f);
                    for (int fl = 0; fl < flareRings; fl++)
                    {
                        float fr0 = Mathf.Lerp(s0, s1, (float)fl / flareRings);
                        float fr1 = Mathf.Lerp(s0, s1, (float)(fl + 1) / flareRings);
                        int b = verts.Count;
                        // v repeats four times along the barrel (0 to 4 over 16 quads), so the
                        // texture tiles along its length; u spans 0 to 1 across each face.
                        verts.Add(p0 + new Vector3(0f, 0f, fr0)); bvUvs.Add(new Vector2(0f, (float)fl / flareRings * 4.0f));
                        verts.Add(p1 + new Vector3(0f, 0f, fr0)); bvUvs.Add(new Vector2(1f, (float)fl / flareRings * 4.0f));
                        verts.Add(p1 + new Vector3(0f, 0f, fr1)); bvUvs.Add(new Vector2(1f, (float)(fl + 1) / flareRings * 4.0f));
                        verts.Add(p0 + new Vector3(0f, 0f, fr1)); bvUvs.Add(new Vector2(0f, (float)(fl + 1) / flareRings * 4.0f));
                        tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                        tris.Add(b); tris.Add(b + 2); tris.Add(b + 3);
                    }
                    // cap
                    int cap = verts.Count;
                    // Each face adds its own cap triangle with a private centre at (0, 0.032,
                    // 0.696), so the far end is eight separate triangles meeting at the axis.
                    verts.Add(new Vector3(0f, holdBotY, s1)); bvUvs.Add(new Vector2(0.5f, 0.5f));
                    verts.Add(p0 + new Vector3(0f, 0f, s1)); bvUvs.Add(new Vector2(0f, 0f));
                    verts.Add(p1 + new Vector3(0f, 0f, s1)); bvUvs.Add(new Vector2(1f, 0f));
                    tris.Add(cap); tris.Add(cap + 1); tris.Add(cap + 2);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                // barrel UVs: u across each side, v along length
                mesh.SetUVs(0, bvUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hj_henry_magtube_hp")
            {
                // Magazine tube: 48x8 cylinder with capped ends.
                int segs = 48;
                // The tube runs from z = 0.085 to 0.687 in 9 rings of 49 vertices. X uses sin and
                // Y uses cos, so angle 0 is at the top of the section. It writes its own UVs and
                // returns early.
                int rings = 8;
                float z0 = 0.085f;
                float z1 = 0.687f;
                float r0 = 0.010f; // vertical offset of the tube axis
                float r1 = 0.0105f; // tube radius
                List<Vector2> mtUvs = new List<Vector2>();
                int start = verts.Count;
                for (int ring = 0; ring <= rings; ring++)
                {
                    float z = Mathf.Lerp(z0, z1, (float)ring / rings);
                    for (int seg = 0; seg <= segs; seg++)
                    {
                        float ang = (float)seg / segs * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Sin(ang) * r1, r0 + Mathf.Cos(ang) * r1, z));
                        mtUvs.Add(new Vector2((float)seg / segs, (float)ring / rings * 4.0f));
                    }
                }
                int col = segs + 1;
                for (int ring = 0; ring < rings; ring++)
                    for (int seg = 0; seg < segs; seg++)
                    {
                        int a = start + ring * col + seg, d = a + col;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
                int buttEnd = start + rings * col;
                // Both caps fan from the first vertex of their end ring, one winding each, in
                // opposite orders so they face away from each other.
                for (int seg = 1; seg < segs - 1; seg++)
                {
                    tris.Add(start); tris.Add(start + seg); tris.Add(start + seg + 1);
                    tris.Add(buttEnd); tris.Add(buttEnd + seg + 1); tris.Add(buttEnd + seg);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                // Magtube UVs: u=segment (around), v=ring (along length)
                mesh.SetUVs(0, mtUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hj_henry_hammer_hp")
            {
                // Hammer: an elliptical section swept along a short curved spine.
                float[,] cross = new float[,] {
                    {0f,      0f,    0.0055f},
                    {0.011f, -0.006f,  0.0052f},
                    {0.021f, -0.012f,  0.0048f},
                    {0.028f, -0.021f,  0.0045f},
                    {0.030f, -0.030f,  0.0052f}
                };
                // There are 5 spine rows. Column 0 gives the section's Y, column 1 its Z and
                // column 2 its X half-width, all smoothstepped between rows across 17 sections of
                // 29 vertices.
                int crossN = cross.GetLength(0);
                int rings = 16;
                int segs = 28;
                List<Vector2> hmUvs = new List<Vector2>();
                int start = verts.Count;
                for (int ring = 0; ring <= rings; ring++)
                {
                    float ru = (float)ring / rings * (crossN - 1);
                    int i0 = Mathf.Clamp(Mathf.FloorToInt(ru), 0, crossN - 2);
                    float lt = ru - i0;
                    float lt2 = lt * lt * (3f - 2f * lt);
                    Vector3 center = new Vector3(0f, Mathf.Lerp(cross[i0, 0], cross[i0 + 1, 0], lt2), Mathf.Lerp(cross[i0, 1], cross[i0 + 1, 1], lt2));
                    float zw = Mathf.Lerp(cross[i0, 2], cross[i0 + 1, 2], lt2);
                    float halfH = 0.007f;
                    for (int seg = 0; seg <= segs; seg++)
                    {
                        float ang = (float)seg / segs * Mathf.PI * 2f;
                        // The section is an ellipse with half-width zw along X; its other axis
                        // points along (0, 0.5, 1) × halfH, tilting it within the YZ plane. halfH
                        // is fixed at 0.007 for every section.
                        verts.Add(center + new Vector3(Mathf.Sin(ang) * zw, Mathf.Cos(ang) * halfH * 0.5f, Mathf.Cos(ang) * halfH));
                        hmUvs.Add(new Vector2((float)seg / segs, (float)ring / rings));
                    }
                }
                int col = segs + 1;
                for (int ring = 0; ring < rings; ring++)
                    for (int seg = 0; seg < segs; seg++)
                    {
                        int a = start + ring * col + seg, d = a + col;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                int foreEnd = start + rings * col;
                // Caps fan from each end ring's first vertex, in opposite orders so they face
                // opposite ways. It writes its own UVs and returns early.
                for (int seg = 1; seg < segs - 1; seg++)
                {
                    tris.Add(start); tris.Add(start + seg + 1); tris.Add(start + seg);
                    tris.Add(foreEnd); tris.Add(foreEnd + seg); tris.Add(foreEnd + seg + 1);
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                // Hammer UVs: u=segment (around), v=ring (along hammer)
                mesh.SetUVs(0, hmUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hj_henry_lever_hp")
            {
                // Loop lever: a thin tube swept around an elliptical loop.
                int segL = 72;
                // hj_henry_lever_hp: a closed loop with no caps. It has 73 centre points on an
                // ellipse in the YZ plane around trunnion (0.062 along Z, 0.020 along Y), each
                // with a 25-vertex ring of tube radius 0.0052.
                int loopRings = 24;
                List<Vector2> lvUvs = new List<Vector2>();
                Vector3 trunnion = new Vector3(0f, -0.02f, -0.078f);
                float majorR = 0.062f;
                float minorR = 0.020f;
                float minorLoop = 0.0052f;
                int start = verts.Count;
                for (int seg = 0; seg <= segL; seg++)
                {
                    float ang = (float)seg / segL * Mathf.PI * 2f;
                    Vector3 c = trunnion + new Vector3(0f, Mathf.Sin(ang) * minorR, Mathf.Cos(ang) * majorR);
                    // normal is the derivative of the centre position with respect to ang, so it
                    // points along the loop. Crossing it with right gives biter, which lies in the
                    // YZ plane across the loop, so rings built from right and biter are
                    // perpendicular to the path.
                    Vector3 normal = new Vector3(0f, Mathf.Cos(ang) * minorR, -Mathf.Sin(ang) * majorR).normalized;
                    Vector3 biter = Vector3.Cross(Vector3.right, normal).normalized;
                    for (int ring = 0; ring <= loopRings; ring++)
                    {
                        float ru = (float)ring / loopRings * Mathf.PI * 2f;
                        verts.Add(c + Vector3.right * (Mathf.Sin(ru) * minorLoop) + biter * (Mathf.Cos(ru) * minorLoop));
                        // v runs from 0 to 3 around the loop, so the texture repeats three times;
                        // the last section repeats the first position, which closes the loop.
                        lvUvs.Add(new Vector2((float)ring / loopRings, (float)seg / segL * 3f));
                    }
                }
                int col = loopRings + 1;
                for (int seg = 0; seg < segL; seg++)
                    for (int ring = 0; ring < loopRings; ring++)
                    {
                        int a = start + seg * col + ring, d = a + col;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                // Lever UVs: u=ring (around tube), v=seg (along loop) up to 3
                mesh.SetUVs(0, lvUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "hj_henry_sling_hp")
            {
                // Sling: a flat elliptical tube sagging between two end points.
                int segSling = 128;
                // hj_henry_sling_hp: an open strap of 129 sections that hangs below the straight
                // line from slTop to slBot. Its flat elliptical section is 0.0024 wide in X and
                // 0.0085 tall in Y. It writes its own UVs and returns early.
                int ringSling = 16;
                List<Vector2> slUvs = new List<Vector2>();
                float slMajorR = 0.0085f;
                float slMinorR = 0.0024f;
                Vector3 slTop = new Vector3(0f, -0.002f, 0.34f);
                Vector3 slBot = new Vector3(-0.023f, -0.042f, -0.30f);
                int start = verts.Count;
                for (int seg = 0; seg <= segSling; seg++)
                {
                    float stv = (float)seg / segSling;
                    Vector3 center = Vector3.Lerp(slTop, slBot, stv);
                    // The sag is largest at mid-length: stv = 0.5 starts from the midpoint
                    // (-0.0115, -0.022, 0.02) and ends at (-0.0195, -0.157, 0.02).
                    center.y -= Mathf.Sin(stv * Mathf.PI) * 0.135f;
                    center.x -= Mathf.Sin(stv * Mathf.PI) * 0.008f;
                    for (int ring = 0; ring <= ringSling; ring++)
                    {
                        float ru = (float)ring / ringSling * Mathf.PI * 2f;
                        // Sections always lie in the XY plane and do not turn with the sag.
                        verts.Add(center + new Vector3(Mathf.Sin(ru) * slMinorR, Mathf.Cos(ru) * slMajorR, 0f));
                        slUvs.Add(new Vector2((float)ring / ringSling, stv * 4.0f));
                    }
                }
                int col = ringSling + 1;
                for (int seg = 0; seg < segSling; seg++)
                    for (int ring = 0; ring < ringSling; ring++)
                    {
                        int a = start + seg * col + ring, d = a + col;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                // sling UV (u=ring around the tube; v=seg along the sling)
                mesh.SetUVs(0, slUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "awp_chassis_hp")
            {
                // awp_chassis_hp: four separate extruded solids (front, headStart, headDrop,
                // header), each a run of 8-point sections along Z with flat end caps. Each row
                // gives (z, top y, bottom y), and the section is a chamfered box 0.052 wide. It
                // writes its own clamped planar UVs and returns early.
                List<Vector2> agp_chassis_slUvs = new List<Vector2>();
                // sideSwell moves each section point inward from the top or bottom line, by 0.004
                // at x = ±0.022 or 0.001 at x = ±0.026, which chamfers the corners.
                float[] sideSwell = { 0.004f, 0.001f, 0.001f, 0.004f, 0.004f, 0.001f, 0.001f, 0.004f };
                float[,] front = {
                    {-0.355f, 0.022f, -0.095f},
                    {-0.320f, 0.022f, -0.092f},
                    {-0.305f, 0.022f, -0.072f},
                    {-0.235f, 0.022f, -0.072f},
                    {-0.220f, 0.022f, -0.094f},
                    {-0.185f, 0.022f, -0.096f},
                    {-0.174f, 0.024f, -0.092f}
                };
                float[,] headStart = {
                    {-0.174f, 0.024f, -0.008f},
                    {-0.146f, 0.024f, 0.004f},
                    {-0.118f, 0.024f, 0.002f},
                    {-0.098f, 0.024f, -0.012f}
                };
                float[,] headDrop = {
                    {-0.174f, -0.068f, -0.094f},
                    {-0.154f, -0.068f, -0.098f},
                    {-0.134f, -0.046f, -0.100f},
                    {-0.114f, -0.014f, -0.094f},
                    {-0.098f, -0.008f, -0.056f}
                };
                float[,] header = {
                    {-0.098f, 0.024f, -0.044f},
                    {-0.045f, 0.024f, -0.044f},
                    { 0.045f, 0.024f, -0.044f},
                    { 0.085f, 0.024f, -0.042f},
                    { 0.125f, 0.024f, -0.028f},
                    { 0.240f, 0.024f, -0.024f},
                    { 0.360f, 0.024f, -0.022f}
                };
                float[][,] profiles = { front, headStart, headDrop, header };
                for (int pi = 0; pi < profiles.Length; pi++)
                {
                    float[,] prof = profiles[pi];
                    int pn = prof.GetLength(0);
                    int seg = 8;
                    int start = verts.Count;
                    for (int i = 0; i < pn; i++)
                    {
                        float pz = prof[i, 0];
                        float cy = prof[i, 1];
                        float hz = prof[i, 2];
                        // Points 0, 1, 6 and 7 hang from the top line cy, and points 2 to 5 rise
                        // from the bottom line hz. In front row 0, the points at x = ±0.026 span
                        // -0.094 to 0.021 and the corner points at ±0.022 span -0.091 to 0.018.
                        float[] sideOff = new float[] { cy - sideSwell[0], cy - sideSwell[1], hz + sideSwell[2],
                            hz + sideSwell[3], hz + sideSwell[4], hz + sideSwell[5], cy - sideSwell[6], cy - sideSwell[7] };
                        float[] halfY = new float[] { -0.022f, -0.026f, -0.026f, -0.022f, 0.022f, 0.026f, 0.026f, 0.022f };
                        for (int j = 0; j <= seg; j++)
                        {
                            // ji wraps j = seg back to point 0, so each section closes with a
                            // duplicated seam vertex (9 per section).
                            int ji = j % seg;
                            float xx = halfY[ji];
                            float yy2 = sideOff[ji];
                            verts.Add(new Vector3(xx, yy2, pz));
                            // The UVs are clamped planar coordinates: u maps z from -0.36..0.36
                            // and v maps y from -0.11..0.03.
                            agp_chassis_slUvs.Add(new Vector2(Mathf.Clamp01((pz + 0.36f) / 0.72f), Mathf.Clamp01((yy2 + 0.11f) / 0.14f)));
                        }
                    }
                    int row = seg + 1;
                    for (int i = 0; i < pn - 1; i++)
                    {
                        for (int j = 0; j < seg; j++)
                        {
                            int a = start + i * row + j, d = a + row;
                            tris.Add(a); tris.Add(a + 1); tris.Add(d);
                            tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                        }
                    }
                    // Caps fan from the first vertex of each solid's first and last section over j
                    // = 1 to seg - 2, which covers all eight points. start is taken per profile,
                    // so indices stay local to that solid.
                    int bEnd = start + (pn - 1) * row;
                    for (int j = 1; j < seg - 1; j++)
                    {
                        tris.Add(start); tris.Add(start + j + 1); tris.Add(start + j);
                        tris.Add(bEnd); tris.Add(bEnd + j); tris.Add(bEnd + j + 1);
                    }
                }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                mesh.SetUVs(0, agp_chassis_slUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "awp_scope_hp")
            {
                // awp_scope_hp: a lathe around Z through 13 (z, radius) pairs, 65 vertices per
                // ring. The repeated z values -0.158 and 0.198 make flat annular steps near the
                // ends, and both ends are open. v is the profile index fraction, not distance
                // along Z.
                float[] prZ = {-0.125f,-0.158f,-0.158f,-0.148f,-0.116f,-0.082f,-0.064f, 0.068f, 0.098f, 0.156f, 0.198f, 0.198f, 0.178f };
                float[] prR = { 0.024f, 0.027f ,0.0315f,0.0315f,0.0305f,0.0215f,0.0195f,0.0195f, 0.0255f, 0.0345f, 0.0345f, 0.031f , 0.0285f };
                int seg = 64;
                List<Vector2> asp_scope_slUvs = new List<Vector2>();
                int start = verts.Count;
                for (int i = 0; i < prZ.Length; i++)
                {
                    float bis = (float)i / (prZ.Length - 1);
                    for (int j = 0; j <= seg; j++)
                    {
                        float ang = (float)j / seg * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * prR[i], Mathf.Sin(ang) * prR[i], prZ[i]));
                        asp_scope_slUvs.Add(new Vector2((float)j / seg, bis));
                    }
                }
                int row = seg + 1;
                for (int i = 0; i < prZ.Length - 1; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int a = start + i * row + j, d = a + row;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                mesh.SetUVs(0, asp_scope_slUvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meteorHighPolyMeshes[kind] = mesh;
                return mesh;
            }
            else if (kind == "awp_stock_hp")
            {
                // awp_stock_hp: 27 boxy sections along Z from -0.34 to 0.32, 17 vertices each,
                // open at both ends, falling through to the tail for planar UVs.
                int lenSteps = 26, segmentsS = 16;
                int start = verts.Count;
                for (int i = 0; i <= lenSteps; i++)
                {
                    float tz = (float)i / lenSteps, tr = Mathf.Lerp(-0.34f, 0.32f, tz);
                    // The section centre rises from -0.032 to -0.012 over the first 38% and then
                    // stays level.
                    float yOff = tz < 0.38f ? Mathf.Lerp(-0.032f, -0.012f, tz / 0.38f) : -0.012f;
                    float rx = Mathf.Lerp(0.024f, 0.034f, Mathf.Sin(tz * Mathf.PI * 0.7f));
                    // bulge is the vertical half-height and changes in steps: 0.052, then 0.042
                    // from tz = 0.25, then 0.036 from tz = 0.48, so neighbouring sections at these
                    // points differ abruptly.
                    float bulge = tz < 0.25f ? 0.052f : (tz < 0.48f ? 0.042f : 0.036f);
                    for (int j = 0; j <= segmentsS; j++)
                    {
                        float ang = (float)j / segmentsS * Mathf.PI * 2f;
                        float s = Mathf.Cos(ang), c = Mathf.Sin(ang);
                        // s holds cos and c holds sin; raising them to 0.55 squares the section,
                        // so at 45° a point reaches 0.707^0.55 ≈ 0.83 of each half-extent.
                        float plipX = Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), 0.55f) * rx;
                        float plipY = Mathf.Sign(c) * Mathf.Pow(Mathf.Abs(c), 0.55f) * bulge;
                        verts.Add(new Vector3(plipX, yOff + plipY, tr));
                    }
                }
                int row = segmentsS + 1;
                for (int i = 0; i < lenSteps; i++)
                    for (int j = 0; j < segmentsS; j++)
                    {
                        int a = start + i * row + j, d = a + row;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
            }
            else if (kind == "keyblade_grip_hp")
            {
                // keyblade_grip_hp: a cylinder along Y from -0.062 to 0.062 (angle holds the Y
                // value), 81 rows of 33 vertices, with a rippled surface and open ends.
                int segs = 80, rings = 32;
                int start = verts.Count;
                for (int ring = 0; ring <= segs; ring++)
                {
                    float t = (float)ring / segs;
                    float angle = Mathf.Lerp(-0.062f, 0.062f, t);
                    // sin(14πt) gives seven ripples along the grip, and the sin(πt) envelope fades
                    // them to zero at both ends. The radius is exactly 0.0175 at the ends and
                    // reaches about 0.0189 near t = 0.46.
                    float swell = 0.0175f + 0.0014f * Mathf.Sin(t * Mathf.PI * 14f) * Mathf.Sin(t * Mathf.PI);
                    for (int seg = 0; seg <= rings; seg++)
                    {
                        float ang = (float)seg / rings * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Sin(ang) * swell, angle, Mathf.Cos(ang) * swell));
                    }
                }
                int row = rings + 1;
                for (int ring = 0; ring < segs; ring++)
                    for (int seg = 0; seg < rings; seg++)
                    {
                        int a = start + ring * row + seg, d = a + row;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
            }
            else if (kind == "keyblade_guard_hp")
            {
                // keyblade_guard_hp: a closed tube around a trapezoid with rounded corners in the
                // YZ plane, with 192 centre points and 33 vertices per ring in a squarish section
                // 0.014 by 0.013.
                int seg = 32;
                // gs holds the trapezoid corners as (z, y): wide at the bottom (±0.094 at y =
                // -0.092) and narrow at the top (±0.05 at y = 0.09).
                Vector2[] gs = { new Vector2(-0.094f, -0.092f), new Vector2(-0.05f, 0.09f), new Vector2(0.05f, 0.09f), new Vector2(0.094f, -0.092f) };
                float rx = 0.014f, ry = 0.013f, sw = 0.020f;
                List<Vector3> centers = new List<Vector3>();
                for (int i = 0; i < 4; i++)
                {
                    Vector2 a = gs[(i + 3) % 4], b = gs[i], c = gs[(i + 1) % 4];
                    Vector2 d0 = (a - b).normalized, d1 = (c - b).normalized;
                    // ang is half the interior angle at corner b, with the dot product clamped so
                    // Acos stays defined. off = sw / tan(ang) sets how far from the corner the
                    // rounding starts; Tan is floored at 0.15, which caps off at about 0.133. At
                    // gs[1] the interior angle is about 1.81 rad, tan(0.904) ≈ 1.26, so off ≈
                    // 0.0159.
                    float ang = Mathf.Acos(Mathf.Clamp(Vector2.Dot(d0, d1), -0.99f, 0.99f)) * 0.5f;
                    float off = sw / Mathf.Max(0.15f, Mathf.Tan(ang));
                    Vector2 e0 = b + d0 * off, e1 = b + d1 * off;
                    int arc = 20;
                    for (int k = 0; k < arc; k++)
                    {
                        float t = (float)k / arc, u = 1f - t;
                        // A quadratic Bezier from e0 to e1, with the corner as its control point,
                        // rounds the corner in 20 samples; k stops before 20, so e1 is emitted as
                        // the first point of the straight run instead.
                        Vector2 qp = u * u * e0 + 2f * u * t * b + t * t * e1;
                        centers.Add(new Vector3(0f, qp.y, qp.x));
                    }
                    // f0, f1 and off2 repeat, at corner c, the calculation the next iteration
                    // makes for its own corner, so g0 equals the next e0 and each straight run
                    // ends exactly where the next arc begins.
                    Vector2 f0 = (b - c).normalized, f1 = (gs[(i + 2) % 4] - c).normalized;
                    float ang2 = Mathf.Acos(Mathf.Clamp(Vector2.Dot(f0, f1), -0.99f, 0.99f)) * 0.5f;
                    float off2 = sw / Mathf.Max(0.15f, Mathf.Tan(ang2));
                    Vector2 g0 = c + f0 * off2;
                    int straight = 28;
                    for (int k = 0; k < straight; k++)
                    {
                        Vector2 hp = Vector2.Lerp(e1, g0, (float)k / straight);
                        centers.Add(new Vector3(0f, hp.y, hp.x));
                    }
                }
                // The ring loop runs to ringV inclusive and wraps with i = ring % ringV, so the
                // last ring repeats the first and the tube closes.
                int ringV = centers.Count;
                for (int ring = 0; ring <= ringV; ring++)
                {
                    int i = ring % ringV;
                    Vector3 prev = centers[(i - 1 + ringV) % ringV];
                    Vector3 next = centers[(i + 1) % ringV];
                    Vector3 t = (next - prev).normalized;
                    // Centres lie in the X = 0 plane, so tangent × right stays in that plane and
                    // points across the path; each ring uses right for width and b for the
                    // in-plane thickness.
                    Vector3 b = Vector3.Cross(t, Vector3.right).normalized;
                    for (int j = 0; j <= seg; j++)
                    {
                        float a = (float)j / seg * Mathf.PI * 2f;
                        float c = Mathf.Cos(a), s = Mathf.Sin(a);
                        // Exponent 0.36 pushes the section close to a rectangle with softened
                        // corners.
                        float xx = Mathf.Sign(c) * Mathf.Pow(Mathf.Abs(c), 0.36f) * rx;
                        float yy = Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), 0.36f) * ry;
                        verts.Add(centers[i] + Vector3.right * xx + b * yy);
                    }
                }
                int row = seg + 1;
                for (int ring = 0; ring < ringV; ring++)
                    for (int j = 0; j < seg; j++)
                    {
                        int a = ring * row + j, d = a + row;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
            }
            else if (kind == "keyblade_lug_hp")
            {
                // keyblade_lug_hp: a ring with a hole, built from eight coaxial circles around X.
                // On each side the profile runs from an outer rim (radius 0.022 at |x| = 0.0138)
                // out to the face (0.0195 at |x| = 0.0168), across the face to 0.0105, and back to
                // an inner rim (0.0085 at 0.0138). This bevels the edges, and the rims are then
                // joined across the width.
                int seg = 48;
                float wr = 0.022f, wd = 0.0195f, sha = 0.0105f, shd = 0.0085f;
                float cX = 0.0168f;
                float rimX = 0.0138f;
                int a0 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(rimX, Mathf.Sin(ang) * wr, Mathf.Cos(ang) * wr));
                }
                int b0 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(cX, Mathf.Sin(ang) * wd, Mathf.Cos(ang) * wd));
                }
                int c0 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(cX, Mathf.Sin(ang) * sha, Mathf.Cos(ang) * sha));
                }
                int d0 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(rimX, Mathf.Sin(ang) * shd, Mathf.Cos(ang) * shd));
                }
                int a1 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(-rimX, Mathf.Sin(ang) * wr, Mathf.Cos(ang) * wr));
                }
                int b1 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(-cX, Mathf.Sin(ang) * wd, Mathf.Cos(ang) * wd));
                }
                int c1 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(-cX, Mathf.Sin(ang) * sha, Mathf.Cos(ang) * sha));
                }
                int d1 = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(-rimX, Mathf.Sin(ang) * shd, Mathf.Cos(ang) * shd));
                }
                // quadRings stitches two 49-vertex circles into 48 quads. Argument order sets the
                // winding, so the -X side passes its rings in reverse order to face the other way.
                System.Action<int, int> quadRings = delegate(int rA, int rB)
                {
                    for (int i = 0; i < seg; i++)
                    {
                        tris.Add(rA + i); tris.Add(rA + i + 1); tris.Add(rB + i);
                        tris.Add(rB + i); tris.Add(rA + i + 1); tris.Add(rB + i + 1);
                    }
                };
                quadRings(a0, b0);
                quadRings(b0, c0);
                quadRings(c0, d0);
                quadRings(d1, c1);
                quadRings(c1, b1);
                quadRings(b1, a1);
                // These two strips join the outer rims (a0 to a1) and the inner rims (d1 to d0)
                // across the thickness, closing the outer wall and the hole; the eight strips make
                // 8 × 96 = 768 triangles.
                quadRings(a0, a1);
                quadRings(d1, d0);
            }
            else if (kind == "keyblade_shaft_hp")
            {
                // keyblade_shaft_hp: a cylinder along Y from 0.144 to 0.76, 129 rows of 49
                // vertices, with a rippled collar at the base, a plain middle and a short taper at
                // the tip closed by a flat disc; the base end is open.
                int len = 128, seg = 48;
                for (int i = 0; i <= len; i++)
                {
                    float t = (float)i / len;
                    float along = Mathf.Lerp(0.144f, 0.76f, t);
                    float @base;
                    // The collar ripple spans along = 0.144 to 0.175 with 1.5 sine periods of
                    // amplitude 0.0012. At 0.175 the ripple is back at 0, and the radius then
                    // steps from 0.0225 to 0.0205.
                    if (along < 0.175f)
                        @base = 0.0225f + 0.0012f * Mathf.Sin((along - 0.144f) / 0.031f * Mathf.PI * 3f);
                    else if (along < 0.742f)
                        @base = 0.0205f;
                    else
                    {
                        // The taper covers the last 0.018 with a quadratic ease: along = 0.751
                        // gives tp = 0.5 and a radius of 0.0205 - 0.012 × 0.25 = 0.0175.
                        float tp = Mathf.Clamp01((along - 0.742f) / 0.018f);
                        @base = Mathf.Lerp(0.0205f, 0.0085f, tp * tp);
                    }
                    for (int j = 0; j <= seg; j++)
                    {
                        float ang = (float)j / seg * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Sin(ang) * @base, along, Mathf.Cos(ang) * @base));
                    }
                }
                int ring = seg + 1;
                for (int i = 0; i < len; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int a = i * ring + j, d = a + ring;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                // topV is at the tip height 0.76, the same as the last row, so the top cap is a
                // flat disc over the 0.0085-radius end.
                int topV = verts.Count;
                verts.Add(new Vector3(0f, 0.76f, 0f));
                int call = len * ring;
                for (int j = 0; j < seg; j++)
                {
                    tris.Add(topV);
                    tris.Add(call + j + 1);
                    tris.Add(call + j);
                }
            }
            else if (kind == "keyblade_bit_hp")
            {
                // addBeveledConvex extrudes a convex outline given as (z, y) into a plate of
                // half-thickness hx along X, using 4n + 2 vertices: an inset front face, a
                // full-size ring bevDepth behind it, a matching ring in front of the back, and an
                // inset back face. Each face is fanned from the vertex average, so the outline
                // must be convex with its points in order around it.
                System.Action<Vector2[], float, float, float> addBeveledConvex = delegate(Vector2[] pts2d, float hx, float inset, float bevDepth)
                {
                    int n = pts2d.Length;
                    Vector2 ctrd = Vector2.zero;
                    for (int i = 0; i < n; i++) ctrd += pts2d[i];
                    ctrd /= n;
                    int facetStart = verts.Count;
                    for (int i = 0; i < n; i++)
                    {
                        // inset moves each face point that fraction of the way toward the
                        // centroid. With inset 0.12, the first outline's corner (-0.016, 0.088)
                        // moves toward the centroid (0.013, 0) and becomes about (-0.0125,
                        // 0.0774).
                        Vector2 p0 = Vector2.Lerp(pts2d[i], ctrd, inset);
                        verts.Add(new Vector3(hx, p0.y, p0.x));
                    }
                    int outerCenter = verts.Count;
                    verts.Add(new Vector3(hx, ctrd.y, ctrd.x));
                    int frontBevelStart = verts.Count;
                    for (int i = 0; i < n; i++) verts.Add(new Vector3(hx - bevDepth, pts2d[i].y, pts2d[i].x));
                    int backBevelStart = verts.Count;
                    for (int i = 0; i < n; i++) verts.Add(new Vector3(-hx + bevDepth, pts2d[i].y, pts2d[i].x));
                    int outerStart = verts.Count;
                    for (int i = 0; i < n; i++)
                    {
                        Vector2 p0 = Vector2.Lerp(pts2d[i], ctrd, inset);
                        verts.Add(new Vector3(-hx, p0.y, p0.x));
                    }
                    int outerCenter2 = verts.Count;
                    verts.Add(new Vector3(-hx, ctrd.y, ctrd.x));
                    // Per edge: two face-fan triangles, a front bevel quad, a side quad across the
                    // thickness and a back bevel quad; ip wraps the last edge back to point 0.
                    for (int i = 0; i < n; i++)
                    {
                        int ip = (i + 1) % n;
                        tris.Add(outerCenter); tris.Add(facetStart + i); tris.Add(facetStart + ip);
                        tris.Add(outerCenter2); tris.Add(outerStart + ip); tris.Add(outerStart + i);
                        tris.Add(facetStart + i); tris.Add(frontBevelStart + i); tris.Add(facetStart + ip);
                        tris.Add(frontBevelStart + i); tris.Add(frontBevelStart + ip); tris.Add(facetStart + ip);
                        tris.Add(frontBevelStart + i); tris.Add(backBevelStart + i); tris.Add(frontBevelStart + ip);
                        tris.Add(backBevelStart + i); tris.Add(backBevelStart + ip); tris.Add(frontBevelStart + ip);
                        tris.Add(backBevelStart + i); tris.Add(outerStart + i); tris.Add(backBevelStart + ip);
                        tris.Add(outerStart + i); tris.Add(outerStart + ip); tris.Add(backBevelStart + ip);
                    }
                };
                // The four plates share thickness 0.0115 and bevel depth 0.0028; the triangular
                // plate uses a larger inset of 0.14.
                float thick = 0.0115f;
                addBeveledConvex(new Vector2[] { new Vector2(-0.016f, 0.088f), new Vector2(0.042f, 0.082f), new Vector2(0.042f, -0.082f), new Vector2(-0.016f, -0.088f) }, thick, 0.12f, 0.0028f);
                addBeveledConvex(new Vector2[] { new Vector2(0.024f, 0.083f), new Vector2(0.148f, 0.070f), new Vector2(0.148f, 0.042f), new Vector2(0.024f, 0.046f) }, thick, 0.12f, 0.0028f);
                addBeveledConvex(new Vector2[] { new Vector2(0.024f, -0.046f), new Vector2(0.148f, -0.042f), new Vector2(0.148f, -0.070f), new Vector2(0.024f, -0.083f) }, thick, 0.12f, 0.0028f);
                addBeveledConvex(new Vector2[] { new Vector2(0.024f, 0.040f), new Vector2(0.106f, 0f), new Vector2(0.024f, -0.040f) }, thick, 0.14f, 0.0028f);
                // addCircle approximates a disc with a 48-point outline and extrudes it at
                // half-thickness 0.0125, so the two discs at (0.072, ±0.028) stand 0.001 beyond
                // the plate faces on each side.
                System.Action<float, float, float> addCircle = delegate(float cz, float cy, float rad)
                {
                    int seg = 48;
                    Vector2[] ring = new Vector2[seg];
                    for (int i = 0; i < seg; i++)
                    {
                        float ang = (float)i / seg * Mathf.PI * 2f;
                        ring[i] = new Vector2(cz + Mathf.Sin(ang) * rad, cy + Mathf.Cos(ang) * rad);
                    }
                    addBeveledConvex(ring, 0.0125f, 0.18f, 0.003f);
                };
                addCircle(0.072f, 0.028f, 0.018f);
                addCircle(0.072f, -0.028f, 0.018f);
            }
            else if (kind == "dragon_scimitar_bow_hp")
            {
                // addTriFlat gives every triangle three private vertices, so recalculated normals
                // are flat per face.
                System.Action<Vector3, Vector3, Vector3> addTriFlat = delegate(Vector3 p0, Vector3 p1, Vector3 p2)
                {
                    int b = verts.Count;
                    verts.Add(p0); verts.Add(p1); verts.Add(p2);
                    tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                };
                // addTube sweeps a hexagonal ring (seg = 6, 7 vertices with the seam repeated)
                // through the given points with a per-point radius, squeezing X to 85%, and closes
                // both ends with fans to the end points; each tube makes 60 triangles.
                System.Action<Vector3[], float[]> addTube = delegate(Vector3[] pts, float[] rads)
                {
                    int seg = 6;
                    List<Vector3> circles = new List<Vector3>();
                    for (int st = 0; st < pts.Length; st++)
                    {
                        float rad = rads[st];
                        // The direction uses the next point, or the previous one at the last
                        // point, so every path needs at least two points.
                        Vector3 start = st < pts.Length - 1 ? (pts[st + 1] - pts[st]).normalized : (pts[st] - pts[st - 1]).normalized;
                        Vector3 dirFw = start;
                        Vector3 dirUp = Vector3.Cross(Vector3.right, dirFw).normalized;
                        // The fallback matters only when a segment runs along X; all the points
                        // passed below lie at X = 0.
                        if (dirUp.sqrMagnitude < 0.01f) dirUp = Vector3.forward;
                        for (int j = 0; j <= seg; j++)
                        {
                            float a = (float)j / seg * Mathf.PI * 2f;
                            circles.Add(pts[st] + Vector3.right * (Mathf.Cos(a) * rad * 0.85f) + dirUp * (Mathf.Sin(a) * rad));
                        }
                    }
                    int ring = seg + 1;
                    for (int st = 0; st < pts.Length - 1; st++)
                    {
                        for (int j = 0; j < seg; j++)
                        {
                            int a = st * ring + j, d = a + ring;
                            addTriFlat(circles[a], circles[d], circles[a + 1]);
                            addTriFlat(circles[d], circles[d + 1], circles[a + 1]);
                        }
                    }
                    for (int j = 0; j < seg; j++)
                    {
                        addTriFlat(pts[0], circles[j], circles[j + 1]);
                        int lest = (pts.Length - 1) * ring + j;
                        addTriFlat(pts[pts.Length - 1], circles[lest + 1], circles[lest]);
                    }
                };
                // The first tube descends in (y, z) from (0.048, -0.062) to (-0.030, 0.078) and is
                // thickest (0.020) in the middle; the second hangs from near the origin down to y
                // = -0.142 and narrows to 0.008.
                addTube(new Vector3[] {
                    new Vector3(0f, 0.048f, -0.062f),
                    new Vector3(0f, 0.016f, -0.036f),
                    new Vector3(0f, 0.002f, 0.000f),
                    new Vector3(0f, -0.014f, 0.044f),
                    new Vector3(0f, -0.030f, 0.078f)
                }, new float[] { 0.011f, 0.015f, 0.020f, 0.014f, 0.005f });
                addTube(new Vector3[] {
                    new Vector3(0f, 0.004f, 0.000f),
                    new Vector3(0f, -0.032f, 0.018f),
                    new Vector3(0f, -0.072f, 0.016f),
                    new Vector3(0f, -0.112f, -0.014f),
                    new Vector3(0f, -0.142f, -0.004f)
                }, new float[] { 0.017f, 0.015f, 0.014f, 0.015f, 0.008f });
            }
            else if (kind == "dragon_defender_body_hp")
            {
                // dragon_defender_body_hp: faceted diamond-section prisms: a blade rising from y =
                // 0.010 to 0.258, a shorter spike down to -0.178, and two curved arms mirrored in
                // X. Each ends at a 0.001 section, so it tapers to a near point.
                System.Action<Vector3, Vector3, Vector3> addTriFlat = delegate(Vector3 p0, Vector3 p1, Vector3 p2)
                {
                    int b = verts.Count;
                    verts.Add(p0); verts.Add(p1); verts.Add(p2);
                    tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                };
                // addPrism builds a four-point section at each point, ±hz along Z and ±hx across
                // the path in the XY plane, with the first point repeated (5 entries per point).
                // It stitches neighbouring sections with flat triangles and does not cap the ends.
                System.Action<Vector3[], float[], float[]> addPrism = delegate(Vector3[] pts, float[] hxs, float[] hzs)
                {
                    List<Vector3> ps = new List<Vector3>();
                    for (int st = 0; st < pts.Length; st++)
                    {
                        Vector3 dirFw = st < pts.Length - 1 ? (pts[st + 1] - pts[st]).normalized : (pts[st] - pts[st - 1]).normalized;
                        // perpRt = direction × forward is perpendicular to the path within the XY
                        // plane; it degenerates only if a segment runs along Z.
                        Vector3 perpRt = Vector3.Cross(dirFw, Vector3.forward).normalized;
                        if (perpRt.sqrMagnitude < 0.01f) perpRt = Vector3.right;
                        float hx = hxs[st], hz = hzs[st];
                        ps.Add(pts[st] + Vector3.forward * hz);
                        ps.Add(pts[st] + perpRt * hx);
                        ps.Add(pts[st] - Vector3.forward * hz);
                        ps.Add(pts[st] - perpRt * hx);
                        ps.Add(pts[st] + Vector3.forward * hz);
                    }
                    for (int st = 0; st < pts.Length - 1; st++)
                    {
                        int start = st * 5;
                        for (int j = 0; j < 4; j++)
                        {
                            int a = start + j, d = a + 5;
                            addTriFlat(ps[a], ps[d], ps[a + 1]);
                            addTriFlat(ps[d], ps[d + 1], ps[a + 1]);
                        }
                    }
                };
                addPrism(new Vector3[] {
                    new Vector3(0f, 0.010f, 0.000f),
                    new Vector3(0f, 0.165f, 0.000f),
                    new Vector3(0f, 0.258f, 0.000f)
                }, new float[] { 0.024f, 0.022f, 0.001f }, new float[] { 0.015f, 0.013f, 0.001f });
                addPrism(new Vector3[] {
                    new Vector3(0f, -0.100f, 0.000f),
                    new Vector3(0f, -0.178f, 0.000f)
                }, new float[] { 0.026f, 0.001f }, new float[] { 0.016f, 0.001f });
                // sd = -1 and +1 build mirror-image arms whose points run outward from the centre
                // and then upward.
                for (int sd = -1; sd <= 1; sd += 2)
                {
                    addPrism(new Vector3[] {
                        new Vector3(0f, 0.004f, 0.000f),
                        new Vector3(sd * 0.056f, 0.008f, 0.000f),
                        new Vector3(sd * 0.086f, 0.036f, 0.000f),
                        new Vector3(sd * 0.080f, 0.098f, 0.000f)
                    }, new float[] { 0.024f, 0.014f, 0.011f, 0.001f }, new float[] { 0.020f, 0.012f, 0.009f, 0.001f });
                }
            }
            else if (kind == "dragon_defender_guard_hp")
            {
                // dragon_defender_guard_hp: a central prism hanging from y = -0.012 to -0.104,
                // plus two mirrored side prongs that run out and then down to a near point. This
                // branch declares its own copies of the same helpers.
                System.Action<Vector3, Vector3, Vector3> addTriFlat = delegate(Vector3 p0, Vector3 p1, Vector3 p2)
                {
                    int b = verts.Count;
                    verts.Add(p0); verts.Add(p1); verts.Add(p2);
                    tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                };
                System.Action<Vector3[], float[], float[]> addPrism = delegate(Vector3[] pts, float[] hxs, float[] hzs)
                {
                    List<Vector3> ps = new List<Vector3>();
                    for (int st = 0; st < pts.Length; st++)
                    {
                        Vector3 dirFw = st < pts.Length - 1 ? (pts[st + 1] - pts[st]).normalized : (pts[st] - pts[st - 1]).normalized;
                        Vector3 perpRt = Vector3.Cross(dirFw, Vector3.forward).normalized;
                        if (perpRt.sqrMagnitude < 0.01f) perpRt = Vector3.right;
                        float hx = hxs[st], hz = hzs[st];
                        ps.Add(pts[st] + Vector3.forward * hz);
                        ps.Add(pts[st] + perpRt * hx);
                        ps.Add(pts[st] - Vector3.forward * hz);
                        ps.Add(pts[st] - perpRt * hx);
                        ps.Add(pts[st] + Vector3.forward * hz);
                    }
                    for (int st = 0; st < pts.Length - 1; st++)
                    {
                        int start = st * 5;
                        for (int j = 0; j < 4; j++)
                        {
                            int a = start + j, d = a + 5;
                            addTriFlat(ps[a], ps[d], ps[a + 1]);
                            addTriFlat(ps[d], ps[d + 1], ps[a + 1]);
                        }
                    }
                };
                addPrism(new Vector3[] {
                    new Vector3(0f, -0.012f, 0.000f),
                    new Vector3(0f, -0.058f, 0.000f),
                    new Vector3(0f, -0.104f, 0.000f)
                }, new float[] { 0.021f, 0.018f, 0.026f }, new float[] { 0.016f, 0.014f, 0.017f });
                for (int sd = -1; sd <= 1; sd += 2)
                {
                    addPrism(new Vector3[] {
                        new Vector3(sd * 0.052f, 0.002f, 0.000f),
                        new Vector3(sd * 0.092f, 0.022f, 0.000f),
                        new Vector3(sd * 0.098f, -0.054f, 0.000f)
                    }, new float[] { 0.012f, 0.013f, 0.001f }, new float[] { 0.011f, 0.012f, 0.001f });
                }
            }
            else if (kind == "lancer_receiver_hp")
            {
                // lancer_receiver_hp: a box-like body along Z from -0.34 to 0.34, 49 sections of
                // 21 vertices, whose top line w, bottom line hy and half-width hh each vary
                // piecewise in z; each end is closed by a point cap.
                int len = 48, seg = 20;
                for (int i = 0; i <= len; i++)
                {
                    float t = (float)i / len;
                    float a = Mathf.Lerp(-0.34f, 0.34f, t);
                    float w;
                    // w, the section's top edge, rises from 0.030 at z = -0.34 to 0.066 at z =
                    // -0.04, then falls to 0.056 by z = 0.06 and to 0.048 at z = 0.34.
                    if (a < -0.18f)
                        w = Mathf.Lerp(0.030f, 0.046f, (a + 0.34f) / 0.16f);
                    else if (a < -0.04f)
                        w = Mathf.Lerp(0.046f, 0.066f, (a + 0.18f) / 0.14f);
                    else if (a < 0.06f)
                        w = Mathf.Lerp(0.066f, 0.056f, (a + 0.04f) / 0.10f);
                    else
                        w = Mathf.Lerp(0.056f, 0.048f, Mathf.Clamp01((a - 0.06f) / 0.28f));
                    // hy, the bottom edge, climbs from -0.058 to -0.026 over the first 0.16 on an
                    // ease-in curve, holds there, and jumps to 0.008 at z = 0.08.
                    float hy = a < -0.18f ? Mathf.Lerp(-0.058f, -0.026f, Mathf.Pow((a + 0.34f) / 0.16f, 1.8f)) : (a < 0.08f ? -0.026f : 0.008f);
                    float hh = a < -0.18f ? Mathf.Lerp(0.032f, 0.040f, (a + 0.34f) / 0.16f) : (a < 0.08f ? 0.042f : Mathf.Lerp(0.040f, 0.033f, (a - 0.08f) / 0.26f));
                    // top and bot turn the two edges into a centre and a half-height, with top +
                    // bot = w and top - bot = hy. At z = 0, w = lerp(0.066, 0.056, 0.4) = 0.062
                    // and hy = -0.026, so top = 0.018, bot = 0.044, and the section spans -0.026
                    // to 0.062.
                    float top = (w + hy) * 0.5f, bot = (w - hy) * 0.5f;
                    for (int j = 0; j <= seg; j++)
                    {
                        float ang = (float)j / seg * Mathf.PI * 2f;
                        float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
                        float xx = Mathf.Sign(c) * Mathf.Pow(Mathf.Abs(c), 0.45f) * hh;
                        float yy = Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), 0.45f) * bot;
                        if (yy > 0f) // narrow the upper half toward the top
                            xx *= Mathf.Lerp(1.0f, 0.84f, yy / Mathf.Max(0.001f, bot));
                        verts.Add(new Vector3(xx, top + yy, a));
                    }
                }
                int row = seg + 1;
                for (int i = 0; i < len; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int v = i * row + j, d = v + row;
                        tris.Add(v); tris.Add(v + 1); tris.Add(d);
                        tris.Add(d); tris.Add(v + 1); tris.Add(d + 1);
                    }
                // The cap points sit at the end sections' centres: at z = -0.34, w = 0.030 and hy
                // = -0.058 give -0.014; at z = 0.34, w = 0.048 and hy = 0.008 give 0.028.
                int fav = verts.Count;
                verts.Add(new Vector3(0f, -0.014f, -0.34f));
                int bav = verts.Count;
                verts.Add(new Vector3(0f, 0.028f, 0.34f));
                int blr = len * row;
                for (int j = 0; j < seg; j++)
                {
                    tris.Add(fav); tris.Add(j); tris.Add(j + 1);
                    tris.Add(bav); tris.Add(blr + j + 1); tris.Add(blr + j);
                }
            }
            else if (kind == "lancer_grip_hp")
            {
                // lancer_grip_hp: a grip hanging from y = 0 to -0.145, 25 sections of 21 vertices,
                // whose centre curves back in Z. The sections lie in the XZ plane, and the flared
                // bottom is closed by a point while the top stays open.
                int len = 24, seg = 20;
                for (int i = 0; i <= len; i++)
                {
                    float t = (float)i / len;
                    float a = Mathf.Lerp(0f, -0.145f, t);
                    // bz starts at -0.138 and moves back along a sine bow plus a linear 0.018. At
                    // t = 1 it is -0.138 - 0.034 × sin(0.72π) - 0.018 ≈ -0.182, where the bottom
                    // cap vertex sits.
                    float bz = -0.138f - 0.034f * Mathf.Sin(t * Mathf.PI * 0.72f) - 0.018f * t;
                    // fl ramps from 0 to 1 over the last 22% with exponent 1.4, widening the
                    // section by up to 0.006 in X and 0.009 in Z.
                    float fl = t > 0.78f ? Mathf.Pow((t - 0.78f) / 0.22f, 1.4f) : 0f;
                    float rx = 0.019f + fl * 0.006f, ry = 0.025f + fl * 0.009f;
                    for (int j = 0; j <= seg; j++)
                    {
                        float ang = (float)j / seg * Mathf.PI * 2f;
                        float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
                        float xx = Mathf.Sign(c) * Mathf.Pow(Mathf.Abs(c), 0.65f) * rx;
                        float yy = Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), 0.65f) * ry;
                        // The section's second axis is added to Z, not Y, so each section lies
                        // horizontal.
                        verts.Add(new Vector3(xx, a, bz + yy));
                    }
                }
                int row = seg + 1;
                for (int i = 0; i < len; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int v = i * row + j, d = v + row;
                        tris.Add(v); tris.Add(d); tris.Add(v + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(v + 1);
                    }
                int pv = verts.Count;
                verts.Add(new Vector3(0f, -0.145f, -0.182f));
                int lR = len * row;
                for (int j = 0; j < seg; j++)
                {
                    tris.Add(pv); tris.Add(lR + j + 1); tris.Add(lR + j);
                }
            }
            else if (kind == "lancer_saw_guide_hp")
            {
                // lancer_saw_guide_hp: a rail swept along a 37-sample path. It runs straight along
                // Z at y = -0.095 for the first 34%, then bends up around a circle of radius 0.14
                // centred at (y 0.045, z 0.25) and ends about 1.42 rad (≈81°) round. Both ends get
                // point caps.
                int seg = 36, ring = 12;
                List<Vector3> cs = new List<Vector3>();
                List<Vector3> nr = new List<Vector3>();
                for (int j = 0; j <= seg; j++)
                {
                    float f = (float)j / seg;
                    if (f <= 0.34f)
                    {
                        float t = f / 0.34f;
                        cs.Add(new Vector3(0f, -0.095f, Mathf.Lerp(0.09f, 0.25f, t)));
                        nr.Add(Vector3.up);
                    }
                    else
                    {
                        // At yaw = 0 the arc starts at y = 0.045 - 0.14 = -0.095 and z = 0.25,
                        // exactly where the straight part ends, so the path is continuous.
                        float t = (f - 0.34f) / 0.66f, yaw = t * 1.42f, sag = 0.14f;
                        cs.Add(new Vector3(0f, 0.045f - Mathf.Cos(yaw) * sag, 0.25f + Mathf.Sin(yaw) * sag));
                        // nr points from the path toward the arc centre, which is straight up at
                        // the join, matching Vector3.up on the straight part, so the section turns
                        // smoothly through the bend.
                        nr.Add(new Vector3(0f, Mathf.Cos(yaw), -Mathf.Sin(yaw)).normalized);
                    }
                }
                // The section's half-sizes are 0.010 along X and 0.016 along nr, with exponent 0.5
                // squaring it.
                float rx = 0.010f, ry = 0.016f;
                for (int j = 0; j < cs.Count; j++)
                {
                    Vector3 c = cs[j], @out = nr[j];
                    for (int i = 0; i <= ring; i++)
                    {
                        float a = (float)i / ring * Mathf.PI * 2f;
                        float ci = Mathf.Cos(a), si = Mathf.Sin(a);
                        float xx = Mathf.Sign(ci) * Mathf.Pow(Mathf.Abs(ci), 0.5f) * rx;
                        float yy = Mathf.Sign(si) * Mathf.Pow(Mathf.Abs(si), 0.5f) * ry;
                        verts.Add(c + Vector3.right * xx + @out * yy);
                    }
                }
                int r = ring + 1;
                for (int j = 0; j < cs.Count - 1; j++)
                    for (int i = 0; i < ring; i++)
                    {
                        int v = j * r + i, d = v + r;
                        tris.Add(v); tris.Add(v + 1); tris.Add(d);
                        tris.Add(d); tris.Add(v + 1); tris.Add(d + 1);
                    }
                // The cap vertices are the path end points, which are the section centres, so each
                // end closes as a flat fan.
                int fv = verts.Count;
                verts.Add(cs[0]);
                int bv = verts.Count;
                verts.Add(cs[cs.Count - 1]);
                int bL = (cs.Count - 1) * r;
                for (int i = 0; i < ring; i++)
                {
                    tris.Add(fv); tris.Add(i); tris.Add(i + 1);
                    tris.Add(bv); tris.Add(bL + i + 1); tris.Add(bL + i);
                }
            }
            else if (kind == "lancer_saw_blade_hp")
            {
                // lancer_saw_blade_hp: a thin band that follows the saw guide. c0s repeats the
                // guide's path (y = -0.094 on the straight, radius 0.14 on the arc), and c1s is a
                // rail 0.026 higher on the straight and at a radius between 0.114 and 0.082 on the
                // arc. Four rails at different X make a wedge section, and every quad is drawn
                // double-sided.
                int seg = 28;
                List<Vector2> c0s = new List<Vector2>();
                List<Vector2> c1s = new List<Vector2>();
                for (int j = 0; j <= seg; j++)
                {
                    float f = (float)j / seg;
                    if (f <= 0.34f)
                    {
                        float t = f / 0.34f;
                        float z = Mathf.Lerp(0.09f, 0.25f, t);
                        c0s.Add(new Vector2(z, -0.094f));
                        c1s.Add(new Vector2(z, -0.068f));
                    }
                    else
                    {
                        // The arc here sweeps 1.46 rad, slightly further than the guide's 1.42.
                        float t = (f - 0.34f) / 0.66f, yaw = t * 1.46f; float sag = 0.14f;
                        float w = Mathf.Lerp(0.114f, 0.082f, Mathf.Sin(t * Mathf.PI * 0.75f));
                        c0s.Add(new Vector2(0.25f + Mathf.Sin(yaw) * sag, 0.045f - Mathf.Cos(yaw) * sag));
                        c1s.Add(new Vector2(0.25f + Mathf.Sin(yaw) * w, 0.045f - Mathf.Cos(yaw) * w));
                    }
                }
                // Rails at x = ±0.007 carry c0s and rails at x = ±0.011 carry c1s, so the band is
                // 0.022 thick along c1s and narrows to 0.014 along c0s, giving a bevelled edge.
                float s0 = 0.011f, s1 = 0.004f;
                // Each call adds four triangles: the quad a-b-c-d split along a-c, once in each
                // winding.
                System.Action<int, int, int, int> quad = delegate(int a, int b, int c, int d)
                {
                    // Emit both faces for each quad so it is visible from either side.
                    tris.Add(a); tris.Add(b); tris.Add(c);
                    tris.Add(a); tris.Add(c); tris.Add(d);
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(a); tris.Add(d); tris.Add(c);
                };
                int l0 = verts.Count;
                for (int j = 0; j <= seg; j++)
                    verts.Add(new Vector3(s0 - s1, c0s[j].y, c0s[j].x));
                int l1 = verts.Count;
                for (int j = 0; j <= seg; j++)
                    verts.Add(new Vector3(s0, c1s[j].y, c1s[j].x));
                int r0 = verts.Count;
                for (int j = 0; j <= seg; j++)
                    verts.Add(new Vector3(-s0, c1s[j].y, c1s[j].x));
                int r1 = verts.Count;
                for (int j = 0; j <= seg; j++)
                    verts.Add(new Vector3(-s0 + s1, c0s[j].y, c0s[j].x));
                // For each step, the four quads cover the +X face, the c1s edge, the -X face and
                // the c0s edge, closing the section loop l0 → l1 → r0 → r1 → l0.
                for (int j = 0; j < seg; j++)
                {
                    quad(l0 + j, l1 + j, l1 + j + 1, l0 + j + 1);
                    quad(l1 + j, r0 + j, r0 + j + 1, l1 + j + 1);
                    quad(r0 + j, r1 + j, r1 + j + 1, r0 + j + 1);
                    quad(r1 + j, l0 + j, l0 + j + 1, r1 + j + 1);
                }
                quad(l0, r1, r0, l1); // root end cap
                quad(l0 + seg, l1 + seg, r0 + seg, r1 + seg); // tip end cap
            }
            else if (kind == "lancer_tooth_hp")
            {
                // Flat tooth: a 6-point profile extruded along X and capped on both sides.
                Vector2[] p = new Vector2[] {
                    new Vector2(-0.011f, 0.003f),
                    new Vector2(0.012f, 0.003f),
                    new Vector2(0.016f, -0.009f),
                    new Vector2(0.022f, -0.025f),
                    new Vector2(0.003f, -0.015f),
                    new Vector2(-0.009f, -0.008f)
                };
                // w is the half-thickness along X, and the profile points are (z, y). The tooth
                // has 14 vertices and 24 triangles: a fan on each side from a centre at (z 0.002,
                // y -0.006) and two triangles per outline edge across the thickness.
                float w = 0.0068f;
                int n = p.Length;
                int a0 = verts.Count;
                for (int i = 0; i < n; i++)
                    verts.Add(new Vector3(w, p[i].y, p[i].x));
                int a1 = verts.Count;
                for (int i = 0; i < n; i++)
                    verts.Add(new Vector3(-w, p[i].y, p[i].x));
                int c0 = verts.Count;
                verts.Add(new Vector3(w, -0.006f, 0.002f));
                int c1 = verts.Count;
                verts.Add(new Vector3(-w, -0.006f, 0.002f));
                for (int i = 0; i < n; i++)
                {
                    int id = (i + 1) % n;
                    tris.Add(c0); tris.Add(a0 + i); tris.Add(a0 + id);
                    tris.Add(c1); tris.Add(a1 + id); tris.Add(a1 + i);
                    tris.Add(a0 + i); tris.Add(a1 + i); tris.Add(a0 + id);
                    tris.Add(a1 + i); tris.Add(a1 + id); tris.Add(a0 + id);
                }
            }
            else if (kind == "lancer_sight_ring_hp")
            {
                // lancer_sight_ring_hp: a thick washer with outer radius 0.5, inner radius 0.34
                // and depth ±0.5 along Z, built from four 24-vertex circles without seam
                // duplicates; indices wrap with (i + 1) % seg.
                int seg = 24;
                float rxy = 0.500f, r1 = 0.340f, z1 = 0.500f;
                int v0 = verts.Count;
                for (int i = 0; i < seg; i++)
                {
                    float a = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(a) * rxy, Mathf.Sin(a) * rxy, z1));
                }
                int v1 = verts.Count;
                for (int i = 0; i < seg; i++)
                {
                    float a = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(a) * rxy, Mathf.Sin(a) * rxy, -z1));
                }
                int w0 = verts.Count;
                for (int i = 0; i < seg; i++)
                {
                    float a = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(a) * r1, Mathf.Sin(a) * r1, z1));
                }
                int w1 = verts.Count;
                for (int i = 0; i < seg; i++)
                {
                    float a = (float)i / seg * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(a) * r1, Mathf.Sin(a) * r1, -z1));
                }
                for (int i = 0; i < seg; i++)
                {
                    int n = (i + 1) % seg;
                    // Per step: the front annulus (w0 to v0 at z = 0.5), the back annulus (v1 to
                    // w1 at z = -0.5), the outer wall (v1 to v0) and the inner wall (w0 to w1),
                    // two triangles each, 192 triangles in all.
                    tris.Add(w0 + i); tris.Add(v0 + i); tris.Add(v0 + n);
                    tris.Add(w0 + i); tris.Add(v0 + n); tris.Add(w0 + n);
                    tris.Add(v1 + i); tris.Add(w1 + i); tris.Add(w1 + n);
                    tris.Add(v1 + i); tris.Add(w1 + n); tris.Add(v1 + n);
                    tris.Add(v1 + i); tris.Add(v0 + i); tris.Add(v0 + n);
                    tris.Add(v1 + i); tris.Add(v0 + n); tris.Add(v1 + n);
                    tris.Add(w0 + i); tris.Add(w1 + i); tris.Add(w1 + n);
                    tris.Add(w0 + i); tris.Add(w1 + n); tris.Add(w0 + n);
                }
            }
            else if (kind == "chest_lid_arch")
            {
                // chest_lid_arch: a half-pipe lid spanning x = ±0.43, with an outer arch of radius
                // 0.27 and an inner arch of radius 0.21 around an axis along X at y = 0, z = 0.27.
                // Both arches are double-sided, their bottom edges are bridged, and each end gets
                // a half-disc, for 230 vertices in all.
                int segments = 18;
                float halfW = 0.43f;
                float topR = 0.27f;
                float botR = 0.21f;
                float origZ = 0.27f;
                for (int j = 0; j <= 4; j++)
                {
                    float w = Mathf.Lerp(-halfW, halfW, (float)j / 4f);
                    for (int i = 0; i <= segments; i++)
                    {
                        float theta = Mathf.Lerp(0f, Mathf.PI, (float)i / segments);
                        // theta runs from 0 to π, so each arch starts at z = origZ - r, passes
                        // over the top at y = r and ends at z = origZ + r; for the outer arch that
                        // is z = 0 to 0.54.
                        verts.Add(new Vector3(w, Mathf.Sin(theta) * topR, origZ - Mathf.Cos(theta) * topR));
                    }
                }
                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < segments; i++)
                    {
                        int a = j * (segments + 1) + i;
                        // Each quad is added in both windings, so the arch is visible from inside
                        // and outside.
                        tris.Add(a); tris.Add(a + 1); tris.Add(a + segments + 1);
                        tris.Add(a + segments + 1); tris.Add(a + 1); tris.Add(a + segments + 2);
                        tris.Add(a); tris.Add(a + segments + 1); tris.Add(a + 1);
                        tris.Add(a + segments + 1); tris.Add(a + segments + 2); tris.Add(a + 1);
                    }
                }
                int botStart = verts.Count;
                for (int j = 0; j <= 4; j++)
                {
                    float w = Mathf.Lerp(-halfW, halfW, (float)j / 4f);
                    for (int i = 0; i <= segments; i++)
                    {
                        float theta = Mathf.Lerp(0f, Mathf.PI, (float)i / segments);
                        verts.Add(new Vector3(w, Mathf.Sin(theta) * botR, origZ - Mathf.Cos(theta) * botR));
                    }
                }
                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < segments; i++)
                    {
                        int a = botStart + j * (segments + 1) + i;
                        tris.Add(a); tris.Add(a + segments + 1); tris.Add(a + 1);
                        tris.Add(a + segments + 1); tris.Add(a + segments + 2); tris.Add(a + 1);
                        tris.Add(a); tris.Add(a + 1); tris.Add(a + segments + 1);
                        tris.Add(a + segments + 1); tris.Add(a + 1); tris.Add(a + segments + 2);
                    }
                }
                // The arches meet the floor at i = 0 and i = segments; these strips bridge outer
                // to inner along both edges, each in both windings, forming the lid's bottom rims.
                for (int j = 0; j < 4; j++)
                {
                    int aRow = j * (segments + 1);
                    int bRow = (j + 1) * (segments + 1);
                    int hiRow = botStart + j * (segments + 1);
                    int lo2 = botStart + (j + 1) * (segments + 1);
                    // bridge outer and inner arcs along the first edge (both faces)
                    tris.Add(aRow); tris.Add(bRow); tris.Add(hiRow);
                    tris.Add(hiRow); tris.Add(bRow); tris.Add(lo2);
                    tris.Add(aRow); tris.Add(hiRow); tris.Add(bRow);
                    tris.Add(hiRow); tris.Add(lo2); tris.Add(bRow);
                    // bridge outer and inner arcs along the last edge (both faces)
                    int last = segments;
                    tris.Add(aRow + last); tris.Add(hiRow + last); tris.Add(bRow + last);
                    tris.Add(hiRow + last); tris.Add(lo2 + last); tris.Add(bRow + last);
                    tris.Add(aRow + last); tris.Add(bRow + last); tris.Add(hiRow + last);
                    tris.Add(hiRow + last); tris.Add(bRow + last); tris.Add(lo2 + last);
                }
                // Each end is closed by a half-disc fanned from (w, 0, origZ) to a fresh copy of
                // the outer arc, in both windings, so it covers the whole semicircle, including
                // the gap between the arches.
                for (int gyN = 0; gyN < 2; gyN++)
                {
                    float w = gyN == 0 ? -halfW : halfW;
                    int outerCenter = verts.Count;
                    verts.Add(new Vector3(w, 0f, origZ));
                    int ringStart = verts.Count;
                    for (int i = 0; i <= segments; i++)
                    {
                        float theta = Mathf.Lerp(0f, Mathf.PI, (float)i / segments);
                        verts.Add(new Vector3(w, Mathf.Sin(theta) * topR, origZ - Mathf.Cos(theta) * topR));
                    }
                    for (int i = 0; i < segments; i++)
                    {
                        tris.Add(outerCenter); tris.Add(ringStart + i + 1); tris.Add(ringStart + i);
                        tris.Add(outerCenter); tris.Add(ringStart + i); tris.Add(ringStart + i + 1);
                    }
                }
            }
            else if (kind == "deagle_slide_hp")
            {
                // deagle_slide_hp: a box-like profile with chamfered top corners (x ±0.023, y
                // -0.025 to 0.029) extruded along Z from -0.088 to 0.158 in 15 sections. It tapers
                // over the last 15% and is closed by a point fan at each end.
                int segments = 14;
                float[][] prof = new float[][] {
                    new float[] {-0.023f, -0.025f},
                    new float[] {-0.023f, 0.015f},
                    new float[] {-0.014f, 0.029f},
                    new float[] {0.014f, 0.029f},
                    new float[] {0.023f, 0.015f},
                    new float[] {0.023f, -0.025f}
                };
                int P = prof.Length;
                for (int i = 0; i <= segments; i++)
                {
                    float t = (float)i / segments;
                    float z = Mathf.Lerp(-0.088f, 0.158f, t);
                    // Over the last 15%, X shrinks to 84% and the upper part of Y (only where
                    // pc[1] > 0) to 88%. At t = 1 the sides sit at ±0.0193 and the top at 0.0255,
                    // while the bottom stays at -0.025.
                    float taperScale = t > 0.85f ? Mathf.Lerp(1f, 0.84f, (t - 0.85f) / 0.15f) : 1f;
                    float vertScale = t > 0.85f ? Mathf.Lerp(1f, 0.88f, (t - 0.85f) / 0.15f) : 1f;
                    for (int j = 0; j <= P; j++)
                    {
                        // j runs to P inclusive and j % P repeats the first point, closing each
                        // section with a seam vertex (7 per section).
                        float[] pc = prof[j % P];
                        verts.Add(new Vector3(pc[0] * taperScale, pc[1] * (pc[1] > 0f ? vertScale : 1f), z));
                    }
                }
                int row = P + 1;
                for (int i = 0; i < segments; i++)
                {
                    for (int j = 0; j < P; j++)
                    {
                        int a = i * row + j, d = a + row;
                        tris.Add(a); tris.Add(d); tris.Add(a + 1);
                        tris.Add(d); tris.Add(d + 1); tris.Add(a + 1);
                    }
                }
                // The caps fan from (0, 0, z) at each end, a point inside the section, so both
                // ends close flat.
                int cStart = verts.Count;
                verts.Add(new Vector3(0f, 0f, -0.088f));
                int oStart = verts.Count;
                verts.Add(new Vector3(0f, 0f, 0.158f));
                for (int j = 0; j < P; j++)
                {
                    tris.Add(cStart); tris.Add(j); tris.Add(j + 1);
                    int last = segments * row + j;
                    tris.Add(oStart); tris.Add(last + 1); tris.Add(last);
                }
            }
            else if (kind == "rpg_venturi_hp")
            {
                // rpg_venturi_hp: a flared cone along Z from the wide end at -0.085 to the narrow
                // end at 0.065, 13 rings of 33 vertices, closed by flat fans at both ends.
                int segments = 12; // along the cone
                int radial = 32; // around the circumference
                for (int s = 0; s <= segments; s++)
                {
                    float t = s / (float)segments; // 0 = wide end at -0.085, 1 = narrow end at +0.065
                    float z = Mathf.Lerp(-0.085f, 0.065f, t);
                    // The radius narrows from 0.082 to 0.044 with exponent 0.72, so most of the
                    // narrowing happens early.
                    float r = Mathf.Lerp(0.082f, 0.044f, Mathf.Pow(t, 0.72f));
                    // Over the first 12%, a quarter-sine adds up to 0.010 to form a lip: t = 0
                    // gives r = 0.092, and the extra fades to nothing at t = 0.12.
                    if (t < 0.12f) { r += Mathf.Sin((1f - t / 0.12f) * Mathf.PI * 0.5f) * 0.010f; }
                    for (int j = 0; j <= radial; j++)
                    {
                        float ang = (float)j / radial * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * r, Mathf.Sin(ang) * r, z));
                    }
                }
                int vR = radial + 1;
                for (int s = 0; s < segments; s++)
                {
                    for (int j = 0; j < radial; j++)
                    {
                        int a = s * vR + j, d = a + vR;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
                int noseCone = verts.Count;
                verts.Add(new Vector3(0f, 0f, -0.085f));
                int baseEnd = verts.Count;
                verts.Add(new Vector3(0f, 0f, 0.065f));
                for (int j = 0; j < radial; j++)
                {
                    tris.Add(noseCone); tris.Add(j + 1); tris.Add(j);
                    int lest = segments * vR + j;
                    tris.Add(baseEnd); tris.Add(lest); tris.Add(lest + 1);
                }
            }
            else if (kind == "rpg_warhead_hp")
            {
                // rpg_warhead_hp: a nose cone along Z from -0.020 to 0.24 whose radius grows from
                // 0.036 to 0.072 over the first 35%, then falls to 0.004 with exponent 1.45. It is
                // closed by a flat back fan and a tip vertex at 0.242, just beyond the last ring.
                int segments = 16, radial = 32;
                for (int s = 0; s <= segments; s++)
                {
                    float t = s / (float)segments;
                    float z = Mathf.Lerp(-0.020f, 0.24f, t);
                    float r = t < 0.35f ? Mathf.Lerp(0.036f, 0.072f, t / 0.35f) : Mathf.Lerp(0.072f, 0.004f, Mathf.Pow((t - 0.35f) / 0.65f, 1.45f));
                    for (int j = 0; j <= radial; j++)
                    {
                        float ang = (float)j / radial * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * r, Mathf.Sin(ang) * r, z));
                    }
                }
                int row = radial + 1;
                for (int s = 0; s < segments; s++)
                {
                    for (int j = 0; j < radial; j++)
                    {
                        int a = s * row + j, d = a + row;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
                int n0 = verts.Count;
                verts.Add(new Vector3(0f, 0f, -0.020f));
                int n1 = verts.Count;
                verts.Add(new Vector3(0f, 0f, 0.242f));
                for (int j = 0; j < radial; j++)
                {
                    tris.Add(n0); tris.Add(j + 1); tris.Add(j);
                    int lRing = segments * row + j;
                    tris.Add(n1); tris.Add(lRing); tris.Add(lRing + 1);
                }
            }
            else if (kind == "handgun_palm_hp")
            {
                // handgun_palm_hp: a rounded lump along Z from -0.088 to 0.056, 19 rings of 33
                // vertices, whose X and Y radii follow three-part curves. Its centre rises from y
                // = -0.020 to 0.002 with smoothstep, and both ends are point-capped.
                int segments = 18; // along the long axis
                int radial = 32; // around
                for (int s = 0; s <= segments; s++)
                {
                    float t = s / (float)segments;
                    float zz = Mathf.Lerp(-0.088f, 0.056f, t);
                    // rx grows from 0.024 to 0.036 over the first 28%, eases to 0.043 by 80% along
                    // a quarter sine, then drops to 0.028. ry runs 0.020 → 0.038 → 0.046 → 0.030,
                    // with breaks at 28% and 82%.
                    float rx = t < 0.28f ? Mathf.Lerp(0.024f, 0.036f, t / 0.28f) : (t < 0.80f ? Mathf.Lerp(0.036f, 0.043f, Mathf.Sin((t - 0.28f) / 0.52f * Mathf.PI * 0.5f)) : Mathf.Lerp(0.043f, 0.028f, (t - 0.80f) / 0.20f));
                    float ry = t < 0.28f ? Mathf.Lerp(0.020f, 0.038f, t / 0.28f) : (t < 0.82f ? Mathf.Lerp(0.038f, 0.046f, (t - 0.28f) / 0.54f) : Mathf.Lerp(0.046f, 0.030f, (t - 0.82f) / 0.18f));
                    float off = Mathf.Lerp(-0.020f, 0.002f, Mathf.SmoothStep(0f, 1f, t));
                    for (int j = 0; j <= radial; j++)
                    {
                        float ang = (float)j / radial * Mathf.PI * 2f;
                        float cosv = Mathf.Cos(ang), sinv = Mathf.Sin(ang);
                        // Exponent 0.82 makes the section only slightly squarer than an ellipse.
                        float pX = Mathf.Sign(cosv) * Mathf.Pow(Mathf.Abs(cosv), 0.82f) * rx;
                        float pY = Mathf.Sign(sinv) * Mathf.Pow(Mathf.Abs(sinv), 0.82f) * ry;
                        verts.Add(new Vector3(pX, off + pY, zz));
                    }
                }
                int rStride = radial + 1;
                for (int s = 0; s < segments; s++)
                {
                    for (int j = 0; j < radial; j++)
                    {
                        int a = s * rStride + j, d = a + rStride;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
                }
                // The cap points equal off at t = 0 and t = 1, so each cap lies at its end
                // section's centre.
                int bV = verts.Count;
                verts.Add(new Vector3(0f, -0.020f, -0.088f));
                int tV = verts.Count;
                verts.Add(new Vector3(0f, 0.002f, 0.056f));
                for (int j = 0; j < radial; j++)
                {
                    tris.Add(bV); tris.Add(j + 1); tris.Add(j);
                    int lRugby = segments * rStride + j;
                    tris.Add(tV); tris.Add(lRugby); tris.Add(lRugby + 1);
                }
            }
            else if (kind == "rupee_gem")
            {
                // rupee_gem: a six-sided gem with its outer rim in the Z = 0 plane (pointed top
                // and bottom at ±0.14), two smaller copies at Z = ±w as the front and back faces,
                // and bevels joining them to the rim; 20 vertices and 36 triangles.
                Vector3[] outer = new Vector3[] {
                    new Vector3(0f, 0.14f, 0f), new Vector3(0.065f, 0.065f, 0f),
                    new Vector3(0.065f, -0.065f, 0f), new Vector3(0f, -0.14f, 0f),
                    new Vector3(-0.065f, -0.065f, 0f), new Vector3(-0.065f, 0.065f, 0f)
                };
                float w = 0.032f; // half-thickness of the inner faces along Z
                float z0 = 0.58f; // inner faces are scaled to 58% of the outer rim
                int F = verts.Count; verts.Add(new Vector3(0f, 0f, w));
                int baR = verts.Count; verts.Add(new Vector3(0f, 0f, -w));
                int ar = verts.Count;
                // Front-face corners are the rim scaled by z0, so the top point becomes (0,
                // 0.0812, 0.032).
                for (int i = 0; i < 6; i++) verts.Add(new Vector3(outer[i].x * z0, outer[i].y * z0, w));
                int ab = verts.Count;
                for (int i = 0; i < 6; i++) verts.Add(new Vector3(outer[i].x * z0, outer[i].y * z0, -w));
                int ao = verts.Count;
                for (int i = 0; i < 6; i++) verts.Add(outer[i]);
                for (int i = 0; i < 6; i++)
                {
                    int n = (i + 1) % 6;
                    tris.Add(F); tris.Add(ar + n); tris.Add(ar + i); // front face (+Z)
                    tris.Add(baR); tris.Add(ab + i); tris.Add(ab + n); // back face (-Z)
                    // bevels from the inner faces out to the rim
                    tris.Add(ar + i); tris.Add(ar + n); tris.Add(ao + i);
                    tris.Add(ar + n); tris.Add(ao + n); tris.Add(ao + i);
                    tris.Add(ab + n); tris.Add(ab + i); tris.Add(ao + i);
                    tris.Add(ab + n); tris.Add(ao + i); tris.Add(ao + n);
                }
            }
            else if (kind == "clam_shell_hp")
            {
                // clam_shell_hp: a fan-shaped, double-sided surface of 11 rows by 25 columns,
                // opening over ±78° in the XZ plane from radius 0.08 to 0.96. Its Y comes from a
                // dip along the radius plus ribs across the fan.
                int P = 24;  // perimeter
                int n = 10;  // outward bulge along axis
                for (int j = 0; j <= n; j++)
                {
                    float t = j / (float)n;
                    float r = Mathf.Lerp(0.08f, 0.96f, t);
                    for (int i = 0; i <= P; i++)
                    {
                        float u = i / (float)P;
                        float ang = Mathf.Lerp(-78f, 78f, u) * Mathf.Deg2Rad;
                        // ripple has five full waves across the fan and grows with t.
                        float ripple = Mathf.Sin(u * Mathf.PI * 10f) * 0.055f * t;
                        // axisBias sinks the shell below its narrow end: -sin(0.85πt) × 0.26
                        // reaches -0.26 near t = 0.59 and is -0.118 at the rim. At t = 1 and u =
                        // 0.05, the ripple is 0.055 × 0.75 ≈ 0.041, so y ≈ -0.077.
                        float axisBias = -Mathf.Sin(t * Mathf.PI * 0.85f) * 0.26f;
                        float px = Mathf.Sin(ang) * r;
                        float pz = Mathf.Cos(ang) * r;
                        float pz2 = axisBias + ripple * (1f - t * 0.25f);
                        verts.Add(new Vector3(px, pz2, pz));
                    }
                }
                int stride = P + 1;
                for (int j = 0; j < n; j++)
                {
                    for (int i = 0; i < P; i++)
                    {
                        int a = j * stride + i, b = a + 1, c = a + stride, d = c + 1;
                        // Each quad is emitted in both windings, so the shell renders from above
                        // and below.
                        tris.Add(a); tris.Add(c); tris.Add(b);
                        tris.Add(b); tris.Add(c); tris.Add(d);
                        tris.Add(a); tris.Add(b); tris.Add(c);
                        tris.Add(b); tris.Add(d); tris.Add(c);
                    }
                }
            }
            else if (kind == "leviathan_head_hp")
            {
                // leviathan_head_hp: a coarse 12-sided body along Z from -1.10 to 1.42, 13 rings
                // of 13 vertices, widest at 35% and tapering toward z = 1.42. Alternating ring and
                // vertex scales make it jagged. It falls through to the tail, which unshares its
                // vertices for flat facets.
                int bank = 12, rings = 12;
                for (int r = 0; r <= rings; r++)
                {
                    float t = r / (float)rings;
                    float z = Mathf.Lerp(-1.10f, 1.42f, t);
                    // zr and zy scale X and Y: both reach their peak (1.24 and 1.08) at t = 0.35,
                    // then shrink to 0.24 and 0.20 at t = 1.
                    float zr = t < 0.35f ? Mathf.Lerp(0.86f, 1.24f, t / 0.35f) : Mathf.Lerp(1.24f, 0.24f, (t - 0.35f) / 0.65f);
                    float zy = t < 0.35f ? Mathf.Lerp(0.82f, 1.08f, t / 0.35f) : Mathf.Lerp(1.08f, 0.20f, (t - 0.35f) / 0.65f);
                    float flutter = r % 2 == 1 ? 1.07f : 0.96f; // subtle fluting between rings
                    for (int i = 0; i <= bank; i++)
                    {
                        float ang = i / (float)bank * Mathf.PI * 2f;
                        // dorsal raises upper vertices (sin > 0.15) by up to 0.22 between t = 0.25
                        // and 0.65; fluteBump widens side vertices (|cos| > 0.58) by 0.2 while t <
                        // 0.48.
                        float dorsal = t > 0.25f && t < 0.65f && Mathf.Sin(ang) > 0.15f ? 0.22f * Mathf.Abs(Mathf.Cos(ang * 2f)) : 0f;
                        float fluteBump = t < 0.48f && Mathf.Abs(Mathf.Cos(ang)) > 0.58f ? 0.2f : 0f;
                        // angPhase alternates 1.05 and 0.94 around the ring and multiplies with
                        // the ring's flutter; i = bank is even like i = 0, so the seam vertex
                        // matches the first.
                        float angPhase = (i % 2 == 0 ? 1.05f : 0.94f) * flutter;
                        float px = Mathf.Cos(ang) * (0.72f * zr + fluteBump) * angPhase;
                        float py = (Mathf.Sin(ang) * (0.58f * zy) + dorsal) * angPhase;
                        if (Mathf.Sin(ang) < -0.15f) { py *= 0.52f; } // flattened belly
                        verts.Add(new Vector3(px, py, z));
                    }
                }
                int rs = bank + 1;
                for (int r = 0; r < rings; r++)
                {
                    for (int i = 0; i < bank; i++)
                    {
                        int a = r * rs + i, d = a + 1, b = a + rs, e = b + 1;
                        tris.Add(a); tris.Add(d); tris.Add(b);
                        tris.Add(d); tris.Add(e); tris.Add(b);
                    }
                }
                // The end caps are fans from points on the axis at the first and last rings' Z.
                int fc = verts.Count;
                verts.Add(new Vector3(0f, 0f, -1.10f));
                int bc2 = verts.Count;
                verts.Add(new Vector3(0f, 0f, 1.42f));
                for (int i = 0; i < bank; i++)
                {
                    tris.Add(fc); tris.Add(i + 1); tris.Add(i);
                    int la = rings * rs + i;
                    tris.Add(bc2); tris.Add(la); tris.Add(la + 1);
                }
            }
            else if (kind == "leviathan_jaw_hp")
            {
                // leviathan_jaw_hp: a flattened 10-sided body along Z from -0.35 to 1.24, 10 rings
                // of 11 vertices, tapering in width from 0.76 to 0.20 and in height from 0.32 to
                // 0.11. It is closed by point fans and flat-shaded by the tail.
                int bank = 10, vert = 9;
                for (int r = 0; r <= vert; r++)
                {
                    float t = r / (float)vert;
                    float z = Mathf.Lerp(-0.35f, 1.24f, t);
                    float wr = Mathf.Lerp(0.76f, 0.20f, Mathf.Pow(t, 0.85f));
                    float hr = Mathf.Lerp(0.32f, 0.11f, t);
                    float flutter = r % 2 == 1 ? 1.05f : 0.96f;
                    for (int i = 0; i <= bank; i++)
                    {
                        float ang = i / (float)bank * Mathf.PI * 2f;
                        float px = Mathf.Cos(ang) * wr * flutter, py = Mathf.Sin(ang) * hr * flutter;
                        // The upper half is squashed to 28% and the lower half stretched by 1.15,
                        // giving a shallow top over a deeper underside.
                        if (py > 0f) { py *= 0.28f; } else { py *= 1.15f; }
                        verts.Add(new Vector3(px, py, z));
                    }
                }
                int rs = bank + 1;
                for (int r = 0; r < vert; r++)
                {
                    for (int i = 0; i < bank; i++)
                    {
                        int a = r * rs + i, d = a + 1, b = a + rs, e = b + 1;
                        tris.Add(a); tris.Add(d); tris.Add(b);
                        tris.Add(d); tris.Add(e); tris.Add(b);
                    }
                }
                int fav2 = verts.Count;
                verts.Add(new Vector3(0f, 0f, -0.35f));
                int bav2 = verts.Count;
                verts.Add(new Vector3(0f, 0f, 1.24f));
                for (int i = 0; i < bank; i++)
                {
                    tris.Add(fav2); tris.Add(i + 1); tris.Add(i);
                    int la = vert * rs + i;
                    tris.Add(bav2); tris.Add(la); tris.Add(la + 1);
                }
            }
            else if (kind == "leviathan_seg_hp")
            {
                // leviathan_seg_hp: a body segment along Z from -0.92 to 0.92, 9 rings of 13
                // vertices, with alternating vertex and ring scales, a dorsal crest, side fins and
                // a flatter belly; it is point-capped and flat-shaded by the tail.
                int rz = 12, ring = 8;
                for (int r = 0; r <= ring; r++)
                {
                    float t = r / (float)ring;
                    float z = Mathf.Lerp(-0.92f, 0.92f, t);
                    // sr drifts from 1.06 to 0.94 and adds one full sine wave of ±0.08 along the
                    // length.
                    float sr = Mathf.Lerp(1.06f, 0.94f, t) + 0.08f * Mathf.Sin(t * Mathf.PI * 2f);
                    float flutter = r % 2 == 0 ? 1.05f : 0.96f; // alternating ring bands
                    for (int i = 0; i <= rz; i++)
                    {
                        float ang = i / (float)rz * Mathf.PI * 2f;
                        float teethO = i % 2 == 0 ? 1.06f : 0.94f;
                        // With 30° steps, dorsal lifts the vertices with sin > 0.72 (i = 2, 3 and
                        // 4) by 0.18, and lateral pushes those with |cos| > 0.82 (i = 0, 1, 5, 6,
                        // 7, 11 and 12) 0.1 further out along X.
                        float dorsal = Mathf.Sin(ang) > 0.72f ? 0.18f : 0f;
                        float lateral = Mathf.Abs(Mathf.Cos(ang)) > 0.82f ? 0.1f : 0f;
                        float px = Mathf.Cos(ang) * 0.68f * sr * flutter * teethO + Mathf.Sign(Mathf.Cos(ang)) * lateral;
                        float py = Mathf.Sin(ang) * 0.58f * sr * flutter * teethO + dorsal;
                        if (Mathf.Sin(ang) < -0.3f) { py *= 0.78f; } // flatter belly
                        verts.Add(new Vector3(px, py, z));
                    }
                }
                int rss = rz + 1;
                for (int r = 0; r < ring; r++)
                {
                    for (int i = 0; i < rz; i++)
                    {
                        int a = r * rss + i, d = a + 1, b = a + rss, e = b + 1;
                        tris.Add(a); tris.Add(d); tris.Add(b);
                        tris.Add(d); tris.Add(e); tris.Add(b);
                    }
                }
                int fmc = verts.Count;
                verts.Add(new Vector3(0f, 0f, -0.92f));
                int bmc = verts.Count;
                verts.Add(new Vector3(0f, 0f, 0.92f));
                for (int i = 0; i < rz; i++)
                {
                    tris.Add(fmc); tris.Add(i + 1); tris.Add(i);
                    int la = ring * rss + i;
                    tris.Add(bmc); tris.Add(la); tris.Add(la + 1);
                }
            }
            else
            {
                // Fallback for any other kind: an open tube rising along Y from 0 to 4.2, 7 rings
                // of 25 vertices, narrowing from radius 0.5 to 0.275. Its white vertex colors have
                // an alpha that fades as (1 - t)^1.8; this is the only branch that fills colors.
                int n2 = 24;
                for (int i = 0; i <= 6; i++)
                {
                    float t = i / 6f;
                    float z = t * 4.2f;
                    // Example: t = 0.5 gives an alpha of 0.5^1.8 ≈ 0.29, and the top ring has
                    // alpha 0.
                    float fade = Mathf.Pow(1f - t, 1.8f);
                    Color c = new Color(1f, 1f, 1f, fade);
                    for (int j = 0; j <= n2; j++)
                    {
                        float ang = j / (float)n2 * Mathf.PI * 2f;
                        verts.Add(new Vector3(Mathf.Cos(ang) * 0.5f * Mathf.Lerp(1f, 0.55f, t), z, Mathf.Sin(ang) * 0.5f * Mathf.Lerp(1f, 0.55f, t)));
                        colors.Add(c);
                    }
                }
                int stride = n2 + 1;
                for (int i = 0; i < 6; i++)
                    for (int j = 0; j < n2; j++)
                    {
                        int a = i * stride + j, d = a + stride;
                        tris.Add(a); tris.Add(a + 1); tris.Add(d);
                        tris.Add(d); tris.Add(a + 1); tris.Add(d + 1);
                    }
            }

            // Only branches that did not return early reach this tail.
            if (kind == "leviathan_head_hp" || kind == "leviathan_jaw_hp" || kind == "leviathan_seg_hp")
            {
                // Unshare vertices so every triangle gets its own flat-shaded normals.
                List<Vector3> verticesCopy = new List<Vector3>(tris.Count);
                // Each triangle corner becomes its own vertex and tris becomes 0, 1, 2, …, so
                // verts grows to tris.Count. The head, with 12 × 12 × 2 + 24 = 312 triangles, ends
                // with 936 vertices.
                List<int> tempTris = new List<int>(tris.Count);
                for (int pp = 0; pp < tris.Count; pp++)
                {
                    verticesCopy.Add(verts[tris[pp]]);
                    tempTris.Add(pp);
                }
                verts = verticesCopy;
                tris = tempTris;
                // colors is emptied so the count check below cannot match the new vertex count.
                colors.Clear();
            }
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            // Planar UVs are taken from position: u = 2.2(x + z) and v = 2.2y + 1.1z, so a vertex
            // at (0.1, 0.2, 0.3) gets (0.88, 0.77).
            List<Vector2> uVs = new List<Vector2>(verts.Count);
            for (int uvIndex = 0; uvIndex < verts.Count; uvIndex++)
            {
                Vector3 emitterVertex = verts[uvIndex];
                uVs.Add(new Vector2(
                    emitterVertex.x * 2.2f + emitterVertex.z * 2.2f,
                    emitterVertex.y * 2.2f + emitterVertex.z * 1.1f));
            }
            mesh.SetUVs(0, uVs);
            // Only the fallback branch fills colors, with exactly one per vertex; every other
            // branch arrives with an empty list, and no colors are set.
            if (colors.Count == verts.Count)
                mesh.SetColors(colors);
            // Normals are recalculated after the triangles are set and are averaged over shared
            // vertices, so seams built from duplicated vertices shade separately.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            // Stores the mesh under kind, replacing any destroyed entry found by the check at the
            // top.
            meteorHighPolyMeshes[kind] = mesh;
            return mesh;
        }
    }
}

/*
 * Builds meshes and textures for custom weapon models, and assembles a handgun rig from copies of
 * the local player's hand meshes. Each of the three texture getters computes its pixels from
 * closed-form math and a fixed-seed random generator on the first call, stores the texture in a
 * static field and returns that field on later calls. The two mesh builders fill vertex and
 * triangle lists and let Unity recompute normals and bounds. TryBuildVanillaClonedHandgun reads
 * private hand fields of PlayerHands by reflection, clones and poses the bones, and bakes the
 * skinned mesh into a static mesh scaled to a fixed size. It then writes muzzle, aim and reload
 * data into the rig it is given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Connection;
using FishNet.Transporting;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // ==========================================
        // CUSTOM 3D MODELS
        // ==========================================
        public static partial class CustomWeaponModels
        {
            /// <summary>
            /// Builds a torus lying in the XZ plane around the Y axis, with majSeg steps around the
            /// main circle and minSeg steps around the tube. It makes (majSeg+1)*(minSeg+1)
            /// vertices and majSeg*minSeg*2 triangles; for example, majSeg 4 and minSeg 3 give 20
            /// vertices and 24 triangles. A zero segment count divides zero by zero, which gives
            /// NaN angles and emits no triangles.
            /// </summary>
            public static Mesh BuildTorusMesh(float majorR, float minorR, int majSeg, int minSeg)
            {
                Mesh mesh = new Mesh();
                List<Vector3> verts = new List<Vector3>();
                List<int> tris = new List<int>();
                for (int i = 0; i <= majSeg; i++)
                {
                    // When i equals majSeg, theta is 2π, so the last ring repeats the first ring's
                    // positions. These seam vertices are duplicated so the index math below never
                    // has to wrap around.
                    float theta = ((float)i / majSeg) * Mathf.PI * 2f;
                    float cosT = Mathf.Cos(theta);
                    float sinT = Mathf.Sin(theta);
                    for (int j = 0; j <= minSeg; j++)
                    {
                        float phi = ((float)j / minSeg) * Mathf.PI * 2f;
                        // r is the distance from the Y axis. phi 0 gives the outer equator at
                        // majorR+minorR and phi π the inner one at majorR-minorR; with majorR 1
                        // and minorR 0.2, r runs from 0.8 to 1.2.
                        float r = majorR + minorR * Mathf.Cos(phi);
                        verts.Add(new Vector3(r * cosT, minorR * Mathf.Sin(phi), r * sinT));
                    }
                }
                // Each ring holds minSeg+1 vertices, so ring i starts at index i*ringLen.
                int ringLen = minSeg + 1;
                for (int i = 0; i < majSeg; i++)
                {
                    for (int j = 0; j < minSeg; j++)
                    {
                        // p0 and p3 lie on ring i and p1 and p2 on ring i+1. The two triangles
                        // split this quad along the p1–p3 diagonal, and their winding decides
                        // which side faces outward.
                        int p0 = i * ringLen + j;
                        int p1 = (i + 1) * ringLen + j;
                        int p2 = (i + 1) * ringLen + (j + 1);
                        int p3 = i * ringLen + (j + 1);
                        tris.Add(p0); tris.Add(p1); tris.Add(p3);
                        tris.Add(p1); tris.Add(p2); tris.Add(p3);
                    }
                }
                mesh.vertices = verts.ToArray();
                mesh.triangles = tris.ToArray();
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            }

            /// <summary>
            /// Lazily creates a 256x256 plasma texture: a cyan-to-white gradient overlaid with a
            /// cellular pattern whose cell borders glow, and with a rectangular cut-out. The
            /// texture is kept in energySwordPlasmaTex and reused by later calls.
            /// </summary>
            public static Texture2D GetEnergySwordPlasmaTex()
            {
                if (energySwordPlasmaTex != null) return energySwordPlasmaTex;
                int w = 256, h = 256;
                Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                // Clamp stops bilinear sampling from blending opposite edges when UVs reach 0 or
                // 1.
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                // The fixed seed places the 56 points the same way on every run, so the pattern
                // never changes.
                System.Random rng = new System.Random(1173);
                int starCount = 56;
                Vector2[] stars = new Vector2[starCount];
                for (int k = 0; k < starCount; k++)
                    stars[k] = new Vector2((float)rng.NextDouble(), (float)rng.NextDouble());
                Color hotWhite = new Color(0.95f, 1.00f, 1.00f);
                Color cyanGlow = new Color(0.32f, 0.85f, 1.00f, 0.92f);
                Color purpleVein = new Color(0.78f, 0.30f, 0.88f, 0.94f);
                Color magentaHot = new Color(1.00f, 0.66f, 0.98f, 0.98f);
                Color[] pixels = new Color[w * h];
                for (int y = 0; y < h; y++)
                {
                    // v runs from 0 to 1 over the rows. centerFade is 1 on the middle row and 0 at
                    // the top and bottom, while cVert rises steeply toward the edges. At v 0.25,
                    // for example, centerFade is 0.5 and cVert is 0.5^4.5 ≈ 0.044.
                    float v = (float)y / (h - 1);
                    float centerFade = 1f - Mathf.Abs(v - 0.5f) * 2f;
                    float cVert = Mathf.Pow(Mathf.Abs(v - 0.5f) * 2f, 4.5f);
                    for (int x = 0; x < w; x++)
                    {
                        float u = (float)x / (w - 1);
                        Color col = Color.Lerp(cyanGlow, hotWhite, Mathf.Pow(centerFade, 1.6f));
                        float d1 = 99f, d2 = 99f;
                        // Both the pixel and the points are stretched by 4.5 in u and 1.4 in v, so
                        // distances are measured in the same stretched space and cells come out
                        // wider than tall.
                        Vector2 uv = new Vector2(u * 4.5f, v * 1.4f);
                        for (int k = 0; k < starCount; k++)
                        {
                            float d = Vector2.Distance(uv, new Vector2(stars[k].x * 4.5f, stars[k].y * 1.4f));
                            // Keeps the nearest distance in d1 and the second nearest in d2,
                            // because the border glow needs their difference.
                            if (d < d1) { d2 = d1; d1 = d; }
                            else if (d < d2) d2 = d;
                        }
                        // d2-d1 is near zero on the border between two cells, so starVal is 1
                        // there and falls to 0 once the gap reaches 0.05; a gap of 0.02 gives 0.6.
                        float starVal = Mathf.Clamp01(1f - (d2 - d1) * 20f);
                        // The vein weight ramps from 0 at u 0.36 to 1 at u 0.78 and is scaled down
                        // toward v 1, where the second factor is 0.38.
                        float vein = Mathf.Clamp01((u - 0.36f) / 0.42f) * Mathf.Clamp01(1f - v * 0.62f);
                        Color mixStar = Color.Lerp(purpleVein, magentaHot, starVal);
                        Color mixed = Color.Lerp(col, mixStar, vein * 0.78f);
                        mixed = Color.Lerp(mixed, hotWhite, starVal * 0.65f);
                        // Alpha is 0.95 through the middle of the blade and drops to 0.35 on the
                        // top and bottom rows, following cVert.
                        mixed.a = Mathf.Lerp(0.95f, 0.35f, cVert);
                        // Carve a transparent cut-out with a magenta rim into the plasma texture.
                        float dxTw = (u - 0.69f) / 0.055f;
                        // The offsets are normalised by the box half-sizes 0.055 and 0.090 around
                        // (0.69, 0.28), so that dTw, the larger of the two, is 1 on the box edge.
                        float dyTw = (v - 0.28f) / 0.090f;
                        float dTw = Mathf.Max(Mathf.Abs(dxTw), Mathf.Abs(dyTw));
                        // Inside 0.92 the pixel becomes fully transparent. Between 0.92 and 1.22
                        // it keeps its alpha and is tinted toward magenta.
                        if (dTw < 1.22f)
                        {
                            if (dTw < 0.92f) mixed.a = 0f;
                            else
                            {
                                // ringT peaks at dTw 1.05 and reaches zero 0.18 away. At 0.92 it
                                // is about 0.28 and at 1.22 about 0.06, so the tint is strongest
                                // just outside the hole.
                                float ringT = Mathf.Clamp01(1f - Mathf.Abs(dTw - 1.05f) / 0.18f);
                                mixed = Color.Lerp(mixed, magentaHot, ringT * 0.75f);
                            }
                        }
                        // Row-major index y*w+x matches the order SetPixels expects, with row 0 at
                        // the bottom of the texture.
                        pixels[y * w + x] = mixed;
                    }
                }
                tex.SetPixels(pixels);
                // Apply uploads the pixel array to the GPU; without it the texture would not show
                // the computed pixels.
                tex.Apply();
                energySwordPlasmaTex = tex;
                return energySwordPlasmaTex;
            }

            /// <summary>
            /// Lazily creates a 256x128 repeating texture with two soft wavy bands, one cyan and
            /// one pink, meant for scrolling. It is cached in energySwordArcScrollTex.
            /// </summary>
            public static Texture2D GetEnergySwordArcScrollTex()
            {
                if (energySwordArcScrollTex != null) return energySwordArcScrollTex;
                int w = 256, h = 128;
                Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Repeat;
                tex.filterMode = FilterMode.Bilinear;
                Color[] pixels = new Color[w * h];
                // Everything starts fully transparent, and only pixels above the alpha threshold
                // below are overwritten.
                for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(0f, 0f, 0f, 0f);
                for (int x = 0; x < w; x++)
                {
                    // Dividing by w rather than w-1, with whole-number wave frequencies (2, 5, 3
                    // and 7), makes column w line up with column 0. The bands therefore tile
                    // without a seam under Repeat.
                    float tx = (float)x / w;
                    float ang = tx * Mathf.PI * 2f;
                    float yPos1 = 0.54f + 0.18f * Mathf.Sin(ang * 2f) + 0.05f * Mathf.Sin(ang * 5f + 0.8f);
                    float yPos2 = 0.58f - 0.16f * Mathf.Cos(ang * 3f + 1.1f) + 0.04f * Mathf.Sin(ang * 7f);
                    for (int y = 0; y < h; y++)
                    {
                        float ty = (float)y / (h - 1);
                        float d1 = Mathf.Abs(ty - yPos1);
                        float d2 = Mathf.Abs(ty - yPos2);
                        // The divisors are 0.055² and 0.048², so each band falls to about 37% of
                        // its peak (0.52 or 0.44) at that distance from its centre line.
                        float core1 = Mathf.Exp(-(d1 * d1) / 0.003025f) * 0.52f;
                        float core2 = Mathf.Exp(-(d2 * d2) / 0.002304f) * 0.44f;
                        // Fade toward hilt
                        float hiltFade = ty < 0.4f ? Mathf.SmoothStep(0f, 1f, (ty - 0.18f) / 0.22f) : 1f;
                        // Mathf.SmoothStep clamps its input, so hiltFade is 0 below ty 0.18 and
                        // reaches 1 at 0.40; at ty 0.29 it is 0.5.
                        float alpha = Mathf.Clamp01((core1 + core2) * hiltFade);
                        // Faint tails under 0.02 stay fully transparent instead of leaving a haze
                        // across the texture.
                        if (alpha > 0.02f)
                        {
                            // Colour shifts toward pink where the second band is strong, and
                            // reaches full pink once core2 reaches 0.625. The final alpha is
                            // capped at 62% of the band strength.
                            Color col = Color.Lerp(new Color(0.32f, 0.86f, 1.0f, alpha), new Color(0.95f, 0.72f, 1.00f, alpha), Mathf.Clamp01(core2 * 1.6f));
                            col.a = alpha * 0.62f;
                            pixels[y * w + x] = col;
                        }
                    }
                }
                tex.SetPixels(pixels);
                tex.Apply();
                energySwordArcScrollTex = tex;
                return energySwordArcScrollTex;
            }

            // Purple vein pulse texture.
            public static Texture2D GetEnergySwordPurplePulseTex()
            {
                // Lazily creates a 256x64 repeating texture with a narrow vertical magenta stripe
                // at the horizontal centre, plus random bright flicker near it. It is cached in
                // energySwordPurplePulseTex.
                if (energySwordPurplePulseTex != null) return energySwordPurplePulseTex;
                int w = 256, h = 64;
                Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Repeat;
                tex.filterMode = FilterMode.Bilinear;
                // The generator is drawn once or twice per pixel in row order, so changing the
                // loop order or the threshold changes the whole flicker pattern.
                System.Random rng = new System.Random(1179);
                Color[] cols = new Color[w * h];
                for (int y = 0; y < h; y++)
                {
                    float tyCenter = (float)y / (h - 1);
                    // centerWeight is 1 on the middle row and eases down to 0.55 on the top and
                    // bottom rows.
                    float centerWeight = 1f - Mathf.Pow(Mathf.Abs(tyCenter - 0.5f) * 2f, 3f) * 0.45f;
                    for (int x = 0; x < w; x++)
                    {
                        float tx = (float)x / w;
                        float dx = Mathf.Abs(tx - 0.5f);
                        // The divisor is about 0.032², so the stripe is a Gaussian in x roughly
                        // 0.03 of the width on each side of centre.
                        float vein = Mathf.Exp(-(dx * dx) / 0.0010240001f);
                        // About 16% of pixels get a random flicker strength. The wider Gaussian on
                        // the next line limits flashes to the area around the stripe.
                        float flicker = rng.NextDouble() > 0.84 ? (float)rng.NextDouble() : 0f;
                        float flashWeight = Mathf.Exp(-(dx * dx) / 0.009025f) * flicker * 0.95f;
                        float combined = Mathf.Clamp01((vein * 0.92f + flashWeight) * centerWeight);
                        // The lerp supplies the colour only, since the alpha is overwritten on the
                        // next line with 88% of the combined weight.
                        Color col = Color.Lerp(new Color(1.0f, 0.22f, 0.88f, 0f), new Color(1.0f, 0.82f, 1.0f, 0.95f), combined);
                        col.a = combined * 0.88f;
                        cols[y * w + x] = col;
                    }
                }
                tex.SetPixels(cols);
                tex.Apply();
                energySwordPurplePulseTex = tex;
                return energySwordPurplePulseTex;
            }

            // Materials + geometry for the clone-based handgun rig.
            private static Material GetVanillaHandMaterial()
            {
                // Each call creates a new material. It uses the Standard shader when
                // GetColoredShader returns null.
                Shader coloredSh = GetColoredShader();
                Material vMat;
                if (coloredSh != null)
                    vMat = new Material(coloredSh);
                else
                {
                    vMat = new Material(Shader.Find("Standard"));
                }
                Color c = new Color(0.95f, 0.96f, 0.99f);
                vMat.color = c;
                // The colour is written under both _BaseColor and _Color, the usual names in
                // scriptable-pipeline and built-in shaders, so it takes effect with either shader.
                if (vMat.HasProperty("_BaseColor")) vMat.SetColor("_BaseColor", c);
                if (vMat.HasProperty("_Color")) vMat.SetColor("_Color", c);
                // Zero metallic and 0.08 smoothness, set under both property names in use, give a
                // matte finish.
                if (vMat.HasProperty("_Metallic")) vMat.SetFloat("_Metallic", 0f);
                if (vMat.HasProperty("_Smoothness")) vMat.SetFloat("_Smoothness", 0.08f);
                if (vMat.HasProperty("_Glossiness")) vMat.SetFloat("_Glossiness", 0.08f);
                return vMat;
            }

            /// <summary>
            /// Builds a capped prism or frustum along Z from -length/2 to +length/2, with
            /// elliptical cross sections whose radii can differ at each end. Each triangle gets its
            /// own three vertices, so recomputed normals are flat and every face looks faceted. It
            /// produces 12*sides vertices; 6 sides give 72 vertices and 24 triangles.
            /// </summary>
            private static Mesh BuildFacetedSegmentMesh(float rBotX, float rBotY, float rTopX, float rTopY, float length, int sides)
            {
                List<Vector3> verts = new List<Vector3>();
                List<int> tris = new List<int>();
                float halfLen = length * 0.5f;
                Vector3[] bottomPts = new Vector3[sides];
                Vector3[] topPts = new Vector3[sides];
                for (int i = 0; i < sides; i++)
                {
                    // The half-step offset π/sides rotates the polygon so a flat edge, not a
                    // corner, sits on each axis when sides is 4.
                    float angle = ((float)i / sides) * Mathf.PI * 2f + (Mathf.PI / sides);
                    float cosA = Mathf.Cos(angle);
                    float sinA = Mathf.Sin(angle);
                    bottomPts[i] = new Vector3(cosA * rBotX, sinA * rBotY, -halfLen);
                    topPts[i] = new Vector3(cosA * rTopX, sinA * rTopY, halfLen);
                }
                System.Action<Vector3, Vector3, Vector3> addTri = (a, b, c) => {
                    int idx = verts.Count;
                    verts.Add(a); verts.Add(b); verts.Add(c);
                    tris.Add(idx); tris.Add(idx + 1); tris.Add(idx + 2);
                };
                Vector3 centerBot = new Vector3(0f, 0f, -halfLen);
                Vector3 centerTop = new Vector3(0f, 0f, halfLen);
                for (int i = 0; i < sides; i++)
                {
                    // Wraps the last side back to point 0 to close the ring.
                    int next = (i + 1) % sides;
                    // The first two triangles form one side quad. The other two are cap triangles
                    // fanning out from the bottom and top centres.
                    addTri(bottomPts[i], topPts[next], topPts[i]);
                    addTri(bottomPts[i], bottomPts[next], topPts[next]);
                    addTri(centerBot, bottomPts[next], bottomPts[i]);
                    addTri(centerTop, topPts[i], topPts[next]);
                }
                Mesh m = new Mesh();
                m.vertices = verts.ToArray();
                m.triangles = tris.ToArray();
                m.RecalculateNormals();
                m.RecalculateBounds();
                return m;
            }

            /// <summary>
            /// Creates a named child object with the given local position and Euler rotation,
            /// showing the mesh with the material and without shadows. It assigns the shared mesh
            /// and material, so all parts built from the same mesh and material share them.
            /// </summary>
            private static GameObject AddFacetedPart(string name, Transform parent, Vector3 pos, Vector3 rot, Mesh mesh, Material mat)
            {
                GameObject go = new GameObject("ReelboundHandgun_" + name);
                go.layer = 0;
                // Passing false keeps the values local, so pos and rot are relative to the parent.
                go.transform.SetParent(parent, false);
                go.transform.localPosition = pos;
                go.transform.localRotation = Quaternion.Euler(rot);
                MeshFilter mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = mesh;
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = mat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                return go;
            }

            // Clone-based handgun rig: clone the player's hand skinned meshes (right + left) with their bone
            // hierarchy, pose the right hand into a pistol grip, bake it into a static mesh and place a muzzle.
            // Returns true on success; returns false if anything is missing or the clone has no renderers.
            private static bool TryBuildVanillaClonedHandgun(Transform root, CustomWeaponRig rig)
            {
                // Any exception, such as a renamed private field making GetField return null, ends
                // in the catch and returns false.
                try
                {
                    if (Player.LocalPlayer == null) return false;
                    PlayerHands hands = Player.LocalPlayer.GetComponentInChildren<PlayerHands>(true);
                    if (hands == null) return false;
                    // The four hand renderers and bones are private fields of PlayerHands, read by
                    // name through reflection.
                    BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    Renderer handModelRight = typeof(PlayerHands).GetField("_handModelRight", bf).GetValue(hands) as Renderer;
                    Transform handBoneRight = typeof(PlayerHands).GetField("_handBoneRight", bf).GetValue(hands) as Transform;
                    Renderer handModelLeft = typeof(PlayerHands).GetField("_handModelLeft", bf).GetValue(hands) as Renderer;
                    Transform handBoneLeft = typeof(PlayerHands).GetField("_handBoneLeft", bf).GetValue(hands) as Transform;
                    // Only the right hand is required; the left hand is used later only if both of
                    // its fields are set.
                    if (handModelRight == null || handBoneRight == null) return false;
                    // Clones one hand's bones and renderer under a temporary root, optionally
                    // bends the fingers into a grip, and bakes the result into a static mesh under
                    // a new object named cloneName attached to parentTr. That new object is
                    // returned.
                    Func<Renderer, Transform, Transform, string, bool, GameObject> cloneHandForGun = (srcRend, srcBone, parentTr, cloneName, poseGun) => {
                        GameObject tempBake = new GameObject("TempBake");
                        // The temporary root sits at the world origin with identity rotation and
                        // unit scale, so the baked vertices are not offset by the player's
                        // position.
                        tempBake.transform.position = Vector3.zero;
                        tempBake.transform.rotation = Quaternion.identity;
                        tempBake.transform.localScale = Vector3.one;
                        // The bone copy gets the source's world scale, so the baked mesh keeps the
                        // hand's on-screen size before the auto-scale.
                        GameObject boneClone = UnityEngine.Object.Instantiate(srcBone.gameObject, tempBake.transform, false);
                        boneClone.transform.localPosition = Vector3.zero;
                        boneClone.transform.localRotation = Quaternion.identity;
                        boneClone.transform.localScale = srcBone.lossyScale;
                        // Maps bone names to the cloned transforms. When names repeat, the first
                        // transform found wins and later ones are ignored.
                        Dictionary<string, Transform> cloneBoneMap = new Dictionary<string, Transform>();
                        Transform[] cTransforms = boneClone.GetComponentsInChildren<Transform>(true);
                        for (int i = 0; i < cTransforms.Length; i++)
                            if (cTransforms[i] != null && !cloneBoneMap.ContainsKey(cTransforms[i].name))
                                cloneBoneMap[cTransforms[i].name] = cTransforms[i];
                        // Optionally fold the fingers into a pistol grip.
                        if (poseGun)
                        {
                            // Names are matched in lower case by substring. Index and middle
                            // joints are straightened, ring, pinky and little joints are curled
                            // 88° about X, and thumb joints are collected for aiming.
                            List<Transform> thumbTransforms = new List<Transform>();
                            for (int i = 0; i < cTransforms.Length; i++)
                            {
                                Transform ct = cTransforms[i];
                                if (ct == null) continue;
                                string nm = ct.name.ToLower();
                                if (nm.Contains("index") || nm.Contains("middle"))
                                    ct.localRotation = Quaternion.identity;
                                else if (nm.Contains("thumb"))
                                {
                                    thumbTransforms.Add(ct);
                                }
                                else if (nm.Contains("ring") || nm.Contains("pinky") || nm.Contains("little"))
                                    ct.localRotation = Quaternion.Euler(-88f, 0f, 0f);
                            }
                            if (thumbTransforms.Count > 0)
                            {
                                // Point the thumbs along the palm direction of the grip pose.
                                Quaternion gunPoseWorld = Quaternion.Euler(6f, 68f, 82f);
                                Vector3 palmForward = new Vector3(0f, 0.98f, 0.2f).normalized;
                                Vector3 palmLocal = (Quaternion.Inverse(gunPoseWorld) * palmForward).normalized;
                                for (int tIdx = 0; tIdx < thumbTransforms.Count; tIdx++)
                                {
                                    Transform thumbT = thumbTransforms[tIdx];
                                    // Rotates each thumb joint in world space so the line to its
                                    // first child follows the palm direction. Joints are handled
                                    // in hierarchy order, so a later joint is measured after its
                                    // parent has moved, and zero-length directions are skipped.
                                    if (thumbT.childCount > 0)
                                    {
                                        Vector3 dir = (thumbT.GetChild(0).position - thumbT.position).normalized;
                                        if (dir.sqrMagnitude > 0.0001f)
                                            thumbT.rotation = Quaternion.FromToRotation(dir, palmLocal) * thumbT.rotation;
                                    }
                                    else
                                    {
                                        thumbT.localRotation = Quaternion.identity;
                                    }
                                }
                            }
                        }
                        // The renderer copy goes under the same temporary root as the posed bones
                        // so the two can be linked by name.
                        GameObject cloneInstance = UnityEngine.Object.Instantiate(srcRend.gameObject, tempBake.transform, false);
                        cloneInstance.transform.localPosition = Vector3.zero;
                        cloneInstance.transform.localRotation = Quaternion.identity;
                        cloneInstance.transform.localScale = Vector3.one;
                        // The output object is attached to parentTr rather than the temporary
                        // root, so it survives when the temporary root is destroyed below.
                        GameObject parentObj = new GameObject(cloneName);
                        parentObj.layer = 0;
                        parentObj.transform.SetParent(parentTr, false);
                        parentObj.transform.localPosition = Vector3.zero;
                        parentObj.transform.localRotation = Quaternion.identity;
                        SkinnedMeshRenderer srcSkin = cloneInstance.GetComponentInChildren<SkinnedMeshRenderer>(true);
                        if (srcSkin != null)
                        {
                            // Root bone and bone slots are redirected by name to the posed copies.
                            // Any bone with no match is bound to the copy's root, so the bake
                            // reads the posed copy and not the live player's bones.
                            if (srcSkin.rootBone != null && cloneBoneMap.ContainsKey(srcSkin.rootBone.name))
                                srcSkin.rootBone = cloneBoneMap[srcSkin.rootBone.name];
                            Transform[] origBones = srcSkin.bones;
                            if (origBones != null && origBones.Length > 0)
                            {
                                Transform[] newBones = new Transform[origBones.Length];
                                for (int bIdx = 0; bIdx < origBones.Length; bIdx++)
                                {
                                    if (origBones[bIdx] != null && cloneBoneMap.ContainsKey(origBones[bIdx].name))
                                        newBones[bIdx] = cloneBoneMap[origBones[bIdx].name];
                                    else
                                        newBones[bIdx] = boneClone.transform;
                                }
                                srcSkin.bones = newBones;
                            }
                            // Bake pose into a frozen mesh so the weapon keeps the bent gun-grip shape.
                            Mesh baked = new Mesh();
                            // BakeMesh writes the current posed vertex positions into an ordinary
                            // mesh, so the grip shape no longer depends on any bones.
                            srcSkin.BakeMesh(baked);
                            baked.RecalculateBounds();
                            Bounds mb = baked.bounds;
                            // The largest side is floored at 0.001 to avoid dividing by zero, then
                            // scaled to 0.24. A 0.12 hand gets scale 2, and the -center offset
                            // puts the mesh centre at the parent's origin.
                            float maxDim = Mathf.Max(0.001f, Mathf.Max(mb.size.x, Mathf.Max(mb.size.y, mb.size.z)));
                            float targetSize = 0.24f;
                            float autoScale = targetSize / maxDim;
                            GameObject meshObj = new GameObject(cloneName + "_Mesh");
                            meshObj.layer = 0;
                            meshObj.transform.SetParent(parentObj.transform, false);
                            meshObj.transform.localScale = Vector3.one * autoScale;
                            meshObj.transform.localPosition = -mb.center * autoScale;
                            MeshFilter mf = meshObj.AddComponent<MeshFilter>();
                            mf.sharedMesh = baked;
                            MeshRenderer mr = meshObj.AddComponent<MeshRenderer>();
                            mr.sharedMaterial = srcSkin.sharedMaterial;
                            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        }
                        else
                        {
                            // Without a skinned renderer, the clone's mesh is shown as it is, with
                            // the same centring and scaling but without the finger pose.
                            MeshFilter mFilter = cloneInstance.GetComponentInChildren<MeshFilter>(true);
                            if (mFilter != null && mFilter.sharedMesh != null)
                            {
                                Bounds mb = mFilter.sharedMesh.bounds;
                                float maxDim = Mathf.Max(0.001f, Mathf.Max(mb.size.x, Mathf.Max(mb.size.y, mb.size.z)));
                                float targetSize = 0.24f;
                                float autoScale = targetSize / maxDim;
                                GameObject meshObj = new GameObject(cloneName + "_Mesh");
                                meshObj.layer = 0;
                                meshObj.transform.SetParent(parentObj.transform, false);
                                meshObj.transform.localScale = Vector3.one * autoScale;
                                meshObj.transform.localPosition = -mb.center * autoScale;
                                MeshFilter mf = meshObj.AddComponent<MeshFilter>();
                                mf.sharedMesh = mFilter.sharedMesh;
                                MeshRenderer mr = meshObj.AddComponent<MeshRenderer>();
                                mr.sharedMaterial = srcRend.sharedMaterial;
                                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            }
                        }
                        // Destroy takes effect at the end of the frame and removes the temporary
                        // root with the bone and renderer copies. The returned object keeps only
                        // the baked or shared mesh.
                        UnityEngine.Object.Destroy(tempBake);
                        return parentObj;
                    };
                    GameObject handgunParentRight = cloneHandForGun(handModelRight, handBoneRight, root, "ReelboundHandgun_Right", true);
                    // A result with no MeshRenderer means neither branch found a mesh. It is
                    // removed and the whole build reports failure.
                    if (handgunParentRight.GetComponentsInChildren<MeshRenderer>(true).Length == 0)
                    {
                        UnityEngine.Object.Destroy(handgunParentRight);
                        return false;
                    }
                    // Grip pose: palm slightly angled away from the body, index pointing forward.
                    handgunParentRight.transform.localRotation = Quaternion.Euler(6f, 68f, 82f);
                    // Default muzzle position, used if the built hand has no mesh or no vertex
                    // passes the height test below.
                    Vector3 muzzleLocal = new Vector3(-0.04f, 0.01f, 0.14f);
                    MeshFilter rightMf = handgunParentRight.GetComponentInChildren<MeshFilter>(true);
                    if (rightMf != null && rightMf.sharedMesh != null)
                    {
                        Vector3[] pistolVerts = rightMf.sharedMesh.vertices;
                        // Combines mesh-to-world and world-to-root so each vertex lands in the
                        // root's space, with the grip rotation set just above already included.
                        Matrix4x4 m = root.worldToLocalMatrix * rightMf.transform.localToWorldMatrix;
                        float bestZ = float.MinValue;
                        for (int v = 0; v < pistolVerts.Length; v++)
                        {
                            Vector3 p = m.MultiplyPoint3x4(pistolVerts[v]);
                            // Among vertices below 0.06 in root height, the one farthest forward
                            // in z becomes the muzzle, which should be the tip of the extended
                            // index finger.
                            if (p.y < 0.06f && p.z > bestZ)
                            {
                                bestZ = p.z;
                                muzzleLocal = p;
                            }
                        }
                    }
                    GameObject muzzle = new GameObject("HandgunMuzzle");
                    muzzle.transform.SetParent(root, false);
                    // Places the muzzle slightly above and ahead of the chosen vertex and stores
                    // it on the rig as the flash point.
                    muzzle.transform.localPosition = muzzleLocal + new Vector3(0, 0.004f, 0.015f);
                    rig.MuzzleFlash = muzzle.transform;
                    // Fixed local position and rotation for aiming down sights with this weapon.
                    rig.AdsLocalPos = new Vector3(0.105f, -0.13f, 0.42f);
                    rig.AdsLocalRot = new Vector3(-2f, 5f, 4f);
                    if (handModelLeft != null && handBoneLeft != null)
                    {
                        // The left hand is cloned without the finger pose, placed beside the gun,
                        // hidden, and stored as the reload part along with its starting position.
                        GameObject leftParent = cloneHandForGun(handModelLeft, handBoneLeft, root, "ReelboundHandgun_LeftRub", false);
                        leftParent.transform.localPosition = new Vector3(-0.14f, -0.02f, 0.03f);
                        leftParent.transform.localRotation = Quaternion.Euler(0f, -90f, -90f);
                        leftParent.SetActive(false);
                        rig.ReloadPart = leftParent.transform;
                        rig.ReloadPartOrigPos = leftParent.transform.localPosition;
                    }
                    return true;
                }
                catch
                {
                    // Any failure during the build reports false rather than throwing to the
                    // caller.
                    return false;
                }
            }
        }
    }
}

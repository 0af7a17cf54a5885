/*
 * Builds procedural textures for weapon parts and assembles weapon pieces from high-poly meshes.
 * GetWeaponDetailTex turns a style string into a generated texture and caches it per style in a
 * static dictionary, and the enchant glint texture has its own single cached field. AddHpPart
 * creates a child object with a cached high-poly mesh and a fresh material tinted by a colour,
 * optionally textured through GetWeaponDetailTex. ApplyAwpHyperBeastUVs rewrites a part's UVs from
 * where its vertices sit relative to a rig root, so every part samples one wrap texture
 * continuously. BuildFlyingRocket calls AddHpPart repeatedly under one root. Textures are built on
 * first request, and nothing here evicts them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using FishNet;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class CustomWeaponModels
        {
            /// <summary>
            /// Keyed by style name after null or empty has been mapped to "gunmetal", so each
            /// distinct style string gets exactly one entry, including unknown styles that fall
            /// through to the generic pattern.
            /// </summary>
            private static Dictionary<string, Texture2D> weaponTexCache = new Dictionary<string, Texture2D>();
            private static Texture2D cachedEnchantGlintTex = null;

            /// <summary>
            /// Picks a generator by exact string match. The two lancer styles make a 256x256
            /// grayscale texture, the hookshot style a 256x256 coloured one, and the two hyperbeast
            /// styles a 256x128 or 128x128 coloured one. Any other style, known or not, goes to the
            /// 128x128 grayscale loop at the end. Each path stores its result under the style key
            /// before returning.
            /// </summary>
            private static Texture2D GetWeaponDetailTex(string style)
            {
                if (string.IsNullOrEmpty(style)) style = "gunmetal";
                // The extra null check makes a texture that Unity has destroyed compare equal to
                // null, so that texture is rebuilt instead of being returned as a dead object.
                if (weaponTexCache.TryGetValue(style, out Texture2D cachedTex) && cachedTex != null) return cachedTex;

                // This size, texture and array are used only by the generic loop at the end,
                // because every special branch below allocates its own and returns early.
                int texSize = 128;
                Texture2D tex = new Texture2D(texSize, texSize, TextureFormat.RGBA32, true);
                tex.wrapMode = TextureWrapMode.Repeat;
                tex.filterMode = FilterMode.Bilinear;
                Color[] pixels = new Color[texSize * texSize];

                if (style == "lancer_steel" || style == "lancer_saw_steel")
                {
                    texSize = 256;
                    tex = new Texture2D(texSize, texSize, TextureFormat.RGBA32, true);
                    tex.wrapMode = TextureWrapMode.Repeat;
                    tex.filterMode = FilterMode.Bilinear;
                    pixels = new Color[texSize * texSize];

                    // The dark variant starts brighter, adds no fine grain term and skips the
                    // panel seams below.
                    bool dark = style == "lancer_saw_steel";
                    for (int y = 0; y < texSize; y++)
                    {
                        // Dividing by texSize rather than texSize-1 keeps v below 1, so the last
                        // row does not duplicate the first when the Repeat wrap tiles the texture.
                        float v = (float)y / texSize;
                        for (int x = 0; x < texSize; x++)
                        {
                            float u = (float)x / texSize;
                            float broad = Mathf.PerlinNoise(u * 10.0f + 2.3f, v * 10.0f + 5.7f);
                            float grain = Mathf.PerlinNoise(u * 38.0f + 7.1f, v * 38.0f + 1.9f);
                            float brushed = Mathf.PerlinNoise(u * 70.0f, v * 8.0f);
                            float scratch = Mathf.PerlinNoise(u * 34.0f + v * 26.0f, v * 6.0f);
                            float wearLine = Mathf.PerlinNoise(u * 18.0f - v * 24.0f + 12.0f, u * 5.0f);
                            // With every noise term at its midpoint of 0.5, the light variant
                            // gives 0.50 + 0.10 = 0.60 and the dark variant gives 0.72 + 0.12 =
                            // 0.84.
                            float val = dark ? 0.72f + brushed * 0.24f + (broad - 0.5f) * 0.18f : 0.50f + brushed * 0.20f + (broad - 0.5f) * 0.24f + (grain - 0.5f) * 0.16f;

                            // (u*2)%1 - 0.5 reaches zero at u = 0.25 and 0.75, so seams run along
                            // those quarter lines rather than at the tile edges. For example, u =
                            // 0.25 gives |0.5 - 0.5| = 0, a dark groove.
                            float panelU = Mathf.Abs((u * 2.0f) % 1.0f - 0.5f);
                            float panelV = Mathf.Abs((v * 2.0f) % 1.0f - 0.5f);
                            if (!dark)
                            {
                                // The groove is darkened to 45%, and the strip just beside it,
                                // between 0.015 and 0.035, is brightened to form a raised rim.
                                if (panelU < 0.015f || panelV < 0.015f) val *= 0.45f;
                                else if (panelU < 0.035f || panelV < 0.035f) val += 0.28f;
                            }
                            // Only the high tails of these noise fields pass the thresholds, so
                            // scratches and wear lines show up as sparse bright streaks, while low
                            // broad noise darkens patches.
                            if (scratch > 0.78f) val += 0.26f;
                            if (wearLine > 0.81f) val += 0.22f;
                            if (broad < 0.34f) val *= 0.74f;

                            // Keep this as subtle mesh detail. The metal color itself is tinted by the material/renderer.
                            val = Mathf.Clamp(val, 0.24f, 1.18f);
                            // The light variant tints blue slightly up and the dark variant
                            // slightly down. Red and green stay equal, so the material colour does
                            // most of the tinting.
                            pixels[y * texSize + x] = new Color(val, val, val * (dark ? 0.98f : 1.03f), 1.0f);
                        }
                    }
                    tex.SetPixels(pixels);
                    tex.Apply();
                    weaponTexCache[style] = tex;
                    return tex;
                }
                else if (style == "ww_hookshot_sleeve")
                {
                    // 256x256 light-blue base with glowing grid bands, a glowing ring symbol and two stripes near the top.
                    int hsSize = 256;
                    tex = new Texture2D(hsSize, hsSize, TextureFormat.RGBA32, true);
                    tex.wrapMode = TextureWrapMode.Repeat;
                    tex.filterMode = FilterMode.Bilinear;
                    pixels = new Color[hsSize * hsSize];

                    Color bright = new Color(0.36f, 0.50f, 0.88f, 1f);   // #5b7fe0
                    Color dim    = new Color(0.46f, 0.60f, 0.94f, 1f);
                    Color lineTx = new Color(0.22f, 0.31f, 0.62f, 1f);   // #39509e
                    Color glow   = new Color(0.86f, 0.90f, 0.97f, 1f);   // #dbe6f7

                    for (int y = 0; y < hsSize; y++)
                    {
                        // v is divided by hsSize-1 so the top row reaches exactly 1, while u
                        // divides by hsSize so it stays below 1 and the four cells across u tile
                        // without a doubled column.
                        float v = (float)y / (float)(hsSize - 1);
                        for (int x = 0; x < hsSize; x++)
                        {
                            float u = (float)x / (float)hsSize;
                            // soft noise variation over the base light blue
                            float nz = Mathf.PerlinNoise(u * 12f + 1.5f, v * 12f + 3.1f) * 0.06f;
                            // The lerp factor rises with height and is at most 0.7 + 0.06 = 0.76,
                            // so the colour never fully reaches dim.
                            Color c = Color.Lerp(bright, dim, v * 0.7f + nz);

                            // four repeating cells across u; band distance crosses at v = 0.64
                            float fu = (u * 4f) % 1f - 0.5f;
                            // The distance is weighted more steeply in v than in u. At a cell
                            // centre (u = 0.125, so fu = 0) on v = 0.64 the band is 0, which
                            // counts as glow. At fu = 0.1 on the same row it is 0.145, which falls
                            // in the outer glow band of 0.10 to 0.18.
                            float band = Mathf.Abs(fu) * 1.45f + Mathf.Abs(v - 0.64f) * 1.8f;

                            // spiral ring centred in each cell at v = 0.34
                            float du = fu * 2.4f;
                            float dv = (v - 0.34f) * 3.2f;
                            float rr = Mathf.Sqrt(du * du + dv * dv);
                            float ang = Mathf.Atan2(dv, du);
                            // The target radius grows from 0.08 to 0.125 as the angle sweeps once
                            // around the centre, so the ring is a single spiral turn. ring is each
                            // pixel's distance from that radius.
                            float ring = Mathf.Abs(rr - (0.08f + 0.045f * ((ang + Mathf.PI) / (2f * Mathf.PI))));

                            // Glow takes priority. The lineTx colour is only drawn as a thin
                            // outline just beyond the glow, for band 0.18 to 0.21 or a looser ring
                            // tolerance of 0.048 within radius 0.31.
                            bool gridTx = (band > 0.10f && band < 0.18f) || band < 0.055f;
                            bool symbol = rr < 0.28f && ring < 0.032f;
                            bool stripes = Mathf.Abs(v - 0.93f) < 0.022f || Mathf.Abs(v - 0.85f) < 0.012f;

                            if (gridTx || symbol || stripes) c = glow;
                            else if ((band >= 0.18f && band < 0.21f) || (rr < 0.31f && ring < 0.048f)) c = lineTx;

                            pixels[y * hsSize + x] = c;
                        }
                    }
                    tex.SetPixels(pixels);
                    tex.Apply();
                    weaponTexCache[style] = tex;
                    return tex;
                }
                else if (style == "awp_hyperbeast" || style == "awp_hyperbeast_scope")
                {
                    // The body wrap is twice as wide as it is tall, and the scope variant is
                    // square.
                    int hbW = style == "awp_hyperbeast" ? 256 : 128;
                    int hbH = 128;
                    tex = new Texture2D(hbW, hbH, TextureFormat.RGBA32, true);
                    tex.wrapMode = TextureWrapMode.Clamp;  // v changes along the cone's length, so clamp rather than repeat
                    tex.filterMode = FilterMode.Bilinear;
                    pixels = new Color[hbW * hbH];

                    Color orange = new Color(0.98f, 0.78f, 0.16f, 1f);
                    Color red    = new Color(0.98f, 0.36f, 0.14f, 1f);
                    Color pink   = new Color(0.92f, 0.16f, 0.56f, 1f);
                    Color purple = new Color(0.32f, 0.14f, 0.76f, 1f);
                    Color @base  = new Color(0.14f, 0.15f, 0.32f, 1f);

                    for (int y = 0; y < hbH; y++)
                    {
                        // Both u and v divide by size minus one, so the last row and column land
                        // exactly on 1, matching the clamped wrap.
                        float v = (float)y / (float)(hbH - 1);
                        for (int x = 0; x < hbW; x++)
                        {
                            float u = (float)x / (float)(hbW - 1);

                            // The scope variant only bands along v. Rows with v from 0.13 up to
                            // 0.14 match neither of the first two tests, so they fall to the noisy
                            // panel.
                            if (style == "awp_hyperbeast_scope")
                            {
                                // dark band at v<0.13, bright ring at v in [0.14,0.22], then a noisy dark panel
                                if (v < 0.13f)
                                {
                                    pixels[y * hbW + x] = new Color(0.05f, 0.05f, 0.06f, 1f);
                                }
                                else if (v >= 0.14f && v <= 0.22f)
                                {
                                    // The sine completes one cycle across u, so the ring swings
                                    // from an even mix at u = 0 to full orange at u = 0.25 and to
                                    // full pink at u = 0.75.
                                    pixels[y * hbW + x] = Color.Lerp(pink, orange, 0.5f + 0.5f * Mathf.Sin(u * Mathf.PI * 2f));
                                }
                                else
                                {
                                    float nz = Mathf.PerlinNoise(u * 6f, v * 36f) * 0.05f;
                                    Color b2 = Color.Lerp(new Color(0.14f,0.13f,0.22f,1f), new Color(0.20f,0.15f,0.26f,1f), v);
                                    pixels[y * hbW + x] = new Color(b2.r + nz, b2.g + nz, b2.b + nz, 1f);
                                }
                            }
                            else
                            {
                                // gradient orange -> red -> pink -> purple -> base, mostly along u with a slight diagonal
                                float axis = Mathf.Clamp01(u * 0.88f + v * 0.12f);
                                Color g;
                                if (axis < 0.28f) g = Color.Lerp(orange, red, axis / 0.28f);
                                else if (axis < 0.56f) g = Color.Lerp(red, pink, (axis - 0.28f) / 0.28f);
                                else if (axis < 0.82f) g = Color.Lerp(pink, purple, (axis - 0.56f) / 0.26f);
                                else g = Color.Lerp(purple, @base, (axis - 0.82f) / 0.18f);

                                // faint noise grain, magnitude ~0.04
                                float nz = (Mathf.PerlinNoise(u * 48f, v * 16f) - 0.5f) * 0.045f;
                                // Clamping keeps the noise from pushing a channel below 0 or above
                                // 1 at the orange and base ends.
                                pixels[y * hbW + x] = new Color(Mathf.Clamp01(g.r + nz), Mathf.Clamp01(g.g + nz), Mathf.Clamp01(g.b + nz), 1f);
                            }
                        }
                    }
                    tex.SetPixels(pixels);
                    tex.Apply();
                    weaponTexCache[style] = tex;
                    return tex;
                }

                // Only reached by styles that no branch above matched, so texSize is still 128
                // here and the output is grayscale, leaving the colour to the material.
                for (int y = 0; y < texSize; y++)
                {
                    float v = (float)y / texSize;
                    for (int x = 0; x < texSize; x++)
                    {
                        float u = (float)x / texSize;
                        float noise = Mathf.PerlinNoise(u * 14f + 1.7f, v * 14f + 3.1f);
                        float val = 1.0f;
                        if (style == "gunmetal")
                        {
                            // Brushed metal: wavy streaks
                            float streaks = Mathf.PerlinNoise(u * 4.0f, v * 52f);
                            // Streaks are stretched along u and dense along v. The value spans
                            // roughly 0.76 to 1.04 before the shared clamp.
                            val = 0.8f + (streaks * 0.20f) + ((noise - 0.5f) * 0.08f);
                        }
                        else if (style == "gold_engraved")
                        {
                            // Gold engraving: wavy raised and sunken grooves over fine noise
                            float fine = Mathf.PerlinNoise(u * 44f, v * 6f);
                            // The sine makes three ridges across u, bent by a sine over v. Only
                            // the upper tail above 0.72 is raised by 0.14 and the lower tail below
                            // -0.78 is sunk by 0.10, so most of the surface stays flat.
                            float groove = Mathf.Sin(((u * 6.283f * 3f) + Mathf.Sin(v * 6.283f * 2f) * 1.4f));
                            val = 0.84f + fine * 0.14f + (groove > 0.72f ? 0.14f : (groove < -0.78f ? -0.10f : 0f));
                        }
                        else if (style == "wood_grain")
                        {
                            // Walnut with dark sweeping bands instead of a tiled noise pattern.
                            float bands = Mathf.Sin((v * 22f + Mathf.PerlinNoise(u * 5f, v * 12f) * 3.5f) * Mathf.PI);
                            val = 0.78f + bands * 0.18f + ((noise - 0.5f) * 0.10f);
                        }
                        else if (style == "olive_steel")
                        {
                            float blobs = Mathf.PerlinNoise(u * 24.0f + 9f, v * 24.0f + 4f);
                            val = 0.82f + (blobs - 0.5f) * 0.24f;
                        }
                        else if (style == "grip_knurl")
                        {
                            // Diamond pattern from two crossing diagonal line sets.
                            float a = Mathf.Abs(((u * 16.0f + v * 16.0f) % 1.0f) - 0.5f);
                            float b = Mathf.Abs(((u * 16.0f - v * 16.0f + 16.0f) % 1.0f) - 0.5f);
                            // Pixels near the middle of either diagonal's repeat become the dark
                            // 0.62 lines, and the rest stay at 0.98.
                            val = (a < 0.16f || b < 0.16f) ? 0.62f : 0.98f;
                        }
                        else
                        {
                            // Fallback for any unrecognised style, such as "skin_hand" used by the
                            // rocket flame below, which gives a near-flat 0.87 to 0.97 speckle.
                            float dots = Mathf.PerlinNoise(u * 20f, v * 20f);
                            val = 0.92f + (dots - 0.5f) * 0.10f;
                        }
                        // This shared clamp is narrower than the lancer one, so generic styles
                        // never go darker than 0.45.
                        val = Mathf.Clamp(val, 0.45f, 1.15f);
                        pixels[y * texSize + x] = new Color(val, val, val, 1.0f);
                    }
                }
                tex.SetPixels(pixels);
                tex.Apply();
                weaponTexCache[style] = tex;
                return tex;
            }

            public static Texture2D GetMinecraftEnchantGlintTex()
            {
                // Built once and then shared by every caller. A destroyed texture compares equal
                // to null and is regenerated.
                if (cachedEnchantGlintTex != null) return cachedEnchantGlintTex;

                int texW = 64, texH = 64;
                // Unlike the detail textures, this one has no mipmaps.
                Texture2D glintTex = new Texture2D(texW, texH, TextureFormat.RGBA32, false);
                glintTex.filterMode = FilterMode.Bilinear;
                glintTex.wrapMode = TextureWrapMode.Repeat;

                Color[] gPixels = new Color[texW * texH];
                for (int y = 0; y < texH; y++)
                {
                    for (int x = 0; x < texW; x++)
                    {
                        float u = (float)x / texW;
                        float v = (float)y / texH;

                        // Diagonal white/purple wisps without a generated alpha grid.
                        float angle = 0.5f + 0.5f * Mathf.Sin((u * 1.0f + v * 1.0f) * Mathf.PI * 2.0f);
                        // angle repeats once along the u+v diagonal, and angle2 repeats twice
                        // along u and once against v. The powers of 4.5 and 5 sharpen each sine
                        // into narrow bright streaks.
                        float angle2 = 0.5f + 0.5f * Mathf.Sin((u * 2.0f - v * 1.0f + 0.35f) * Mathf.PI * 2.0f);
                        float intensity = Mathf.Pow(angle, 4.5f) * 0.78f + Mathf.Pow(angle2, 5.0f) * 0.22f;
                        // Alpha never drops below 0.03. A pixel with angle = 1 and angle2 = 0 has
                        // an intensity of 0.78, which gives an alpha of about 0.62.
                        float alpha = Mathf.Clamp01(0.03f + intensity * 0.76f);

                        // Blue stays at 1, and red and green rise with intensity, so faint areas
                        // are purple and streak peaks are near white.
                        gPixels[y * texW + x] = new Color(
                            Mathf.Lerp(0.76f, 1f, intensity),
                            Mathf.Lerp(0.30f, 0.62f, intensity),
                            1f,
                            alpha
                        );
                    }
                }

                glintTex.SetPixels(gPixels);
                glintTex.Apply();
                cachedEnchantGlintTex = glintTex;
                return cachedEnchantGlintTex;
            }

            // --- Heavy-Poly weapon parts ---
            // AddHpPart attaches a high-poly part to a weapon rig, complemented by a tiling
            // procedural detail texture to break polygon monotony.
            public static GameObject AddHpPart(string name, string hpKind, Transform parent,
                Vector3 localPos, Vector3 localRot, Vector3 localScale,
                Color color, string texStyle, float metallic, float smoothness, Shader gameShader)
            {
                GameObject go = new GameObject(name);
                // worldPositionStays is false, so localPos, localRot and localScale are taken
                // relative to parent.
                go.transform.SetParent(parent, false);
                go.transform.localPosition = localPos;
                go.transform.localRotation = Quaternion.Euler(localRot);
                go.transform.localScale = localScale;
                MeshFilter mf = go.AddComponent<MeshFilter>();

                // The primitive kinds come from GetPirateHighPolyMesh; every other kind
                // comes from GetMeteorHighPolyMesh.
                if (hpKind == "sphere" || hpKind == "capsule" || hpKind == "cylinder" || hpKind == "box")
                {
                    mf.sharedMesh = GetPirateHighPolyMesh(hpKind);
                }
                else
                {
                    mf.sharedMesh = GetMeteorHighPolyMesh(hpKind);
                }

                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                // Prefer the colored shader; gameShader is only the fallback.
                Shader partShader = GetColoredShader() ?? gameShader;
                // Each part gets its own material instance, so tinting or texturing one part never
                // changes another, even when they share a mesh.
                Material mat = new Material(partShader);
                mat.color = color;
                // The colour is written under both common property names, but only when the chosen
                // shader actually has them.
                if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
                if (mat.HasProperty("_Color")) mat.SetColor("_Color", color);
                // An empty style leaves the part untextured. Without this guard GetWeaponDetailTex
                // would turn it into "gunmetal".
                if (!string.IsNullOrEmpty(texStyle))
                {
                    Texture2D tex = GetWeaponDetailTex(texStyle);
                    if (tex != null)
                    {
                        mat.mainTexture = tex;
                        if (mat.HasProperty("_BaseMap"))
                            mat.SetTexture("_BaseMap", tex);
                    }
                }
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", metallic);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smoothness);
                // The same smoothness value is written to both property names, so shaders using
                // either one get it.
                if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smoothness);
                mr.material = mat;
                // Weapon parts do not cast their own shadow.
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                return go;
            }

            // Remaps a part's UVs from its position in rigRoot space so every part samples
            // the same wrap texture continuously: U from z across -0.36..+0.34,
            // V from y across -0.11..+0.04, both clamped to 0..1.
            private static void ApplyAwpHyperBeastUVs(GameObject part, Transform rigRoot)
            {
                // Missing inputs or a part without a mesh make this a silent no-op.
                if (part == null || rigRoot == null) return;
                MeshFilter mf = part.GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return;
                // Work on a clone -- never mutate the shared cached mesh.
                Mesh m = UnityEngine.Object.Instantiate(mf.sharedMesh);
                Vector3[] verts = m.vertices;
                Vector2[] uvs = new Vector2[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                {
                    // Vertex's position in rigRoot local space = where it actually sits on the weapon.
                    Vector3 p = rigRoot.InverseTransformPoint(part.transform.TransformPoint(verts[i]));
                    // U maps z from -0.36 to 0.34 over a span of 0.70, so z = -0.01 gives 0.35 /
                    // 0.70 = 0.5. V maps y from -0.11 over a span of 0.15, so y = -0.035 gives
                    // 0.5.
                    float wu = Mathf.Clamp01((p.z + 0.36f) / (0.34f - -0.36f));
                    float wv = Mathf.Clamp01((p.y - -0.110f) / 0.15f);
                    uvs[i] = new Vector2(wu, wv);
                }
                m.uv = uvs;
                // The part now holds its own mesh instance, and other parts still using the cached
                // mesh keep their original UVs.
                mf.sharedMesh = m;
            }

            // A rocket built from high-poly parts: a dark steel shaft, an olive-steel warhead with a
            // red nose, dark fins, and a small burning tail. tex styles pull from the GetWeaponDetailTex bank.
            public static GameObject BuildFlyingRocket(Vector3 startPos, Vector3 forwardDir)
            {
                // LookRotation aligns the root's local +z with forwardDir, so the parts below are
                // laid out along z, from the nose at +0.38 to the flame at -0.32.
                GameObject root = new GameObject("ReelboundCustomRocket");
                root.transform.position = startPos;
                root.transform.rotation = Quaternion.LookRotation(forwardDir);

                // Every part below passes a null fallback shader, so each relies on
                // GetColoredShader for its material.
                Color bodyColor = new Color(0.24f, 0.34f, 0.18f);   // olive green
                Color pointColor = new Color(0.88f, 0.16f, 0.14f); // red warhead
                Color metalColor = new Color(0.26f, 0.28f, 0.32f); // dark steel tail
                Color burnColor = new Color(1.0f, 0.62f, 0.12f);   // bright orange plume

                // Main body: a cylinder tipped onto the flight axis.
                AddHpPart("RocketShaft", "cylinder", root.transform, Vector3.zero, new Vector3(90f, 0f, 0f), new Vector3(0.09f, 0.26f, 0.09f), metalColor, "gunmetal", 0.75f, 0.55f, null);

                // Warhead body in front of the shaft.
                AddHpPart("WarheadBody", "rpg_warhead_hp", root.transform, new Vector3(0f, 0f, 0.18f), Vector3.zero, new Vector3(1.10f, 1.10f, 1.10f), bodyColor, "olive_steel", 0.48f, 0.42f, null);

                // The sphere is stretched along z, 0.19 against 0.115, to give a pointed nose.
                AddHpPart("WarheadNose", "sphere", root.transform, new Vector3(0f, 0f, 0.38f), Vector3.zero, new Vector3(0.115f, 0.115f, 0.19f), pointColor, "olive_steel", 0.4f, 0.55f, null);

                // Stabilizing fins: two dark HP plates at the back
                AddHpPart("FinH", "beveled_box", root.transform, new Vector3(0f, 0f, -0.22f), Vector3.zero, new Vector3(0.22f, 0.015f, 0.12f), metalColor, "gunmetal", 0.78f, 0.55f, null);
                // FinV is FinH with its x and y scales swapped, so the two plates cross at the
                // same z.
                AddHpPart("FinV", "beveled_box", root.transform, new Vector3(0f, 0f, -0.22f), Vector3.zero, new Vector3(0.015f, 0.22f, 0.12f), metalColor, "gunmetal", 0.78f, 0.55f, null);

                // Burning exhaust at the very back
                AddHpPart("ThrusterFlame", "sphere", root.transform, new Vector3(0f, 0f, -0.32f), Vector3.zero, new Vector3(0.11f, 0.11f, 0.24f), burnColor, "skin_hand", 0f, 0.9f, null);

                // The parts are children of root, so moving or destroying the returned object
                // carries all of them with it.
                return root;
            }
        }
    }
}

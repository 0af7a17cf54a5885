/*
 * Builds the HUD's textures pixel by pixel: a heart-curve badge, two scope reticles, a capsule, a
 * bullet, a star, crossed swords and a skull. Each is built on the first request and cached in a
 * static field, so later calls return the same Texture2D. The instance draw helpers use Unity's
 * immediate-mode GUI, which Unity only accepts inside OnGUI. They tint Texture2D.whiteTexture or a
 * cached texture through GUI.color to draw scope overlays, panels, inset boxes and pills. Two OS
 * fonts are also loaded lazily and cached; if loading fails, null is returned.
 */
using BepInEx;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using System.Reflection.Emit;
using System.Linq;
using UnityEngine;
using TMPro;
using BepInEx.Bootstrap;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using System.Net.Sockets;
using UnityEngine.InputSystem.Controls;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Texture and font caches shared by every plugin instance: each starts null and is filled
        /// by its getter on first call, so the pixel loops run once per field.
        /// </summary>
        private static Texture2D yellowStarTex;
        private static Texture2D bulletTokenTex;
        private static Texture2D whitePillTex;
        /// <summary>
        /// Shown as the number in the AWP overlay's zoom caption; nothing in this file changes it.
        /// </summary>
        private static int awpScopeZoom;
        private static Texture2D heartsteelHudTex;
        private static Texture2D rpgScopeTex;
        private static Texture2D awpScopeTex;
        private static Font hudCartoonFont;
        private static Font cardBodyFont;
        private static Texture2D killSwordTex;
        private static Texture2D deathSkullTex;

        private static Texture2D GetHeartsteelHudTex()
        {
            if (heartsteelHudTex != null) return heartsteelHudTex;
            // Maps the 64x64 grid onto fx in [-1.2, 1.2] and fy in [-1.15, 1.25] so the implicit
            // curve below fits with a small margin.
            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
            Color[] pixels = new Color[size * size];
            Color skullBone = new Color(0.18f, 0.2f, 0.25f, 1f);
            Color skullOutline = new Color(0.58f, 0.64f, 0.72f, 1f);
            Color colorClock = new Color(0.96f, 0.76f, 0.24f, 1f);
            Color colorTop = new Color(1.0f, 0.24f, 0.18f, 1f);
            Color colorBottom = new Color(1.0f, 0.62f, 0.26f, 1f);
            for (int y = 0; y < size; y++)
            {
                float fy = ((float)y / (float)(size - 1)) * 2.4f - 1.15f;
                for (int x = 0; x < size; x++)
                {
                    float fx = ((float)x / (float)(size - 1)) * 2.4f - 1.2f;
                    // Heart-curve equation (x²+y²−r)³ − k·x²y³, scaled by 0.85 and 1.15. It is ≤ 0
                    // inside the shape, and its value sets the layer. Corner pixel (0,0): fx=-1.2,
                    // fy=-1.15 gives about 6.99 + 2.52 = 9.5, which is above 0.14, so it stays
                    // clear.
                    float skullEq = Mathf.Pow(fx * fx + fy * fy - 0.85f, 3f) - fx * fx * (fy * fy * fy) * 1.15f;
                    Color col = Color.clear;
                    // Bands by equation value, tested outside-in: (0.04, 0.14] outline, (-0.1,
                    // 0.04] dark band, (-0.18, -0.1] gold band, anything lower is gradient fill.
                    // The order of the else-ifs matters because each test only sets a lower bound.
                    if (skullEq <= 0.14f)
                    {
                        if (skullEq > 0.04f) col = skullOutline;
                        else if (skullEq > -0.1f) col = skullBone;
                        else if (skullEq > -0.18f) col = colorClock;
                        else
                        {
                            // Gradient runs from colorBottom at (0, 0.05) to colorTop at distance
                            // 0.625 and beyond. The centre pixel (32,32) has fx≈0.019, fy≈0.069,
                            // equation ≈ -0.60 and gradPos ≈ 0.027, so its colour is almost
                            // exactly colorBottom.
                            float gradPos = Mathf.Sqrt(fx * fx + (fy - 0.05f) * (fy - 0.05f));
                            col = Color.Lerp(colorBottom, colorTop, Mathf.Clamp01(gradPos * 1.6f));
                        }
                    }
                    // SetPixels reads rows bottom-up, so larger y ends up higher on screen, where
                    // the curve's two lobes sit.
                    pixels[y * size + x] = col;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            heartsteelHudTex = tex;
            return heartsteelHudTex;
        }

        private static Texture2D GetRpgScopeTex()
        {
            if (rpgScopeTex != null) return rpgScopeTex;
            int size = 256;
            Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
            Color[] pixels = new Color[size * size];
            // For 256 px: centre 128, outer radius 117.76, inner radius 104.96. Pixel centres are
            // offset by 0.5 so the pattern is symmetric about the middle.
            float center = size * 0.5f;
            float outerRadius = size * 0.46f;
            float innerRadius = size * 0.41f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = (x + 0.5f) - center;
                    float dy = (y + 0.5f) - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    Color col = Color.clear;
                    if (dist >= outerRadius)
                    {
                        col = new Color(0.02f, 0.03f, 0.05f, 0.92f);
                    }
                    else if (dist >= innerRadius)
                    {
                        col = new Color(0.06f, 0.08f, 0.12f, 0.96f);
                    }
                    else
                    {
                        // Lens tint alpha grows with the square of the normalised radius: 0.08 at
                        // the centre, 0.22 at the inner rim.
                        float lensFade = Mathf.Clamp01(dist / innerRadius);
                        col = new Color(0.18f, 0.65f, 0.85f, 0.08f + 0.14f * lensFade * lensFade);
                        // Crosshair arms are about 2.2 px thick and stop about 75.6 px (0.72 ×
                        // inner radius) from the centre, leaving a gap before the rim.
                        bool isCrosshairX = Mathf.Abs(dx) < 1.1f && Mathf.Abs(dy) < innerRadius * 0.72f;
                        bool isCrosshairY = Mathf.Abs(dy) < 1.1f && Mathf.Abs(dx) < innerRadius * 0.72f;
                        // Three 20 px wide ticks at 18, 34 and 50 px on the negative-dy side.
                        // Because rows are stored bottom-up, that places them below the centre on
                        // screen.
                        bool isBDCHash = Mathf.Abs(dx) < 10f &&
                                         (Mathf.Abs(dy + 18f) < 1f || Mathf.Abs(dy + 34f) < 1f || Mathf.Abs(dy + 50f) < 1f);
                        if (isCrosshairX || isCrosshairY || isBDCHash)
                        {
                            col = new Color(0.1f, 0.12f, 0.15f, 0.88f);
                        }
                        // Checked last so the red centre dot, of radius 3.5 px, paints over the
                        // crosshair pixels it overlaps.
                        if (dist < 3.5f)
                        {
                            col = new Color(1.0f, 0.25f, 0.15f, 0.95f);
                        }
                    }
                    pixels[y * size + x] = col;
                }
            }
            tex.filterMode = FilterMode.Bilinear;
            // Clamp keeps bilinear sampling at one edge from blending in texels from the opposite
            // edge.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(pixels);
            tex.Apply();
            rpgScopeTex = tex;
            return tex;
        }

        private void DrawRpgScopeOverlay(float alpha)
        {
            // The scope square is 72% of the shorter UI side, centred. At 1920x1080: scopeSize
            // 777.6, sx0 571.2, sy0 151.2.
            float scopeSize = Mathf.Min(UiWidth, UiHeight) * 0.72f;
            float sx0 = (UiWidth - scopeSize) * 0.5f;
            float sy0 = (UiHeight - scopeSize) * 0.5f;
            Color prevGuiColor = GUI.color;

            // Four bars (top, bottom, left, right) darken everything outside the square. Each is
            // skipped when its gap is zero, as happens on the short axis when the UI is square.
            // alpha scales their opacity.
            GUI.color = new Color(0.02f, 0.03f, 0.05f, 0.94f * alpha);
            if (sy0 > 0f) GUI.DrawTexture(new Rect(0f, 0f, UiWidth, sy0), Texture2D.whiteTexture);
            if (sy0 + scopeSize < UiHeight) GUI.DrawTexture(new Rect(0f, sy0 + scopeSize, UiWidth, UiHeight - (sy0 + scopeSize)), Texture2D.whiteTexture);
            if (sx0 > 0f) GUI.DrawTexture(new Rect(0f, sy0, sx0, scopeSize), Texture2D.whiteTexture);
            if (sx0 + scopeSize < UiWidth) GUI.DrawTexture(new Rect(sx0 + scopeSize, sy0, UiWidth - (sx0 + scopeSize), scopeSize), Texture2D.whiteTexture);

            // White tint with alpha lets the cached texture's own colours show while fading the
            // whole overlay.
            GUI.color = new Color(1f, 1f, 1f, alpha);
            Texture2D scopeTex = GetRpgScopeTex();
            if (scopeTex != null)
            {
                GUI.DrawTexture(new Rect(sx0, sy0, scopeSize, scopeSize), scopeTex, ScaleMode.StretchToFill, true);
            }

            // Restores the caller's GUI.color instead of forcing white, so surrounding GUI code
            // keeps its tint.
            GUI.color = prevGuiColor;
        }

        private static Texture2D GetAwpScopeTex()
        {
            // Same layout as the RPG reticle at 512 px: centre 256, outer radius about 248.8,
            // inner radius about 231.4.
            if (awpScopeTex != null) return awpScopeTex;
            int size = 512;
            Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
            Color[] pixels = new Color[size * size];
            float center = size * 0.5f;
            float outerRadius = size * 0.486f;
            float innerRadius = size * 0.452f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = (x + 0.5f) - center;
                    float dy = (y + 0.5f) - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    Color col = Color.clear;
                    if (dist >= outerRadius)
                    {
                        col = new Color(0f, 0f, 0f, 0.99f);
                    }
                    else if (dist >= innerRadius)
                    {
                        // SmoothStep feathers the rim from alpha 0.18 at the inner radius to 0.99
                        // at the outer one, matching the solid black corners beyond it.
                        float edge = Mathf.SmoothStep(0f, 1f, (dist - innerRadius) / (outerRadius - innerRadius));
                        col = new Color(0f, 0f, 0f, Mathf.Lerp(0.18f, 0.99f, edge));
                    }
                    else
                    {
                        float r = Mathf.Clamp01(dist / innerRadius);
                        // The lens stays nearly clear in the middle (alpha 0.03) and darkens
                        // steeply (power 3.2) toward the rim, reaching 0.19.
                        float rim = 0.03f + 0.16f * Mathf.Pow(r, 3.2f);
                        col = new Color(0f, 0.02f, 0.03f, rim);
                        // Thin crosshair lines about 1.7 px wide span the whole lens. The thicker
                        // 5.2 px segments only begin past 0.42 × inner radius, about 97 px.
                        bool isCrosshairX = Mathf.Abs(dy) < 0.85f;
                        bool isCrosshairY = Mathf.Abs(dx) < 0.85f;
                        bool isFineSegX = Mathf.Abs(dy) < 2.6f && Mathf.Abs(dx) > innerRadius * 0.42f;
                        bool isFineSegY = Mathf.Abs(dx) < 2.6f && Mathf.Abs(dy) > innerRadius * 0.42f;
                        bool isMildot = false;
                        // Mil-dot ticks lie within 4.5 px of an axis, between 16 px and about 92.6
                        // px from the centre. They mark where the distance is within 1.2 px of a
                        // multiple of 28, which gives 28, 56 and 84. For example, |dy|=56.5 gives
                        // m=0.5, so it is marked.
                        if (Mathf.Abs(dx) < 4.5f && Mathf.Abs(dy) < innerRadius * 0.4f && Mathf.Abs(dy) > 16f)
                        {
                            float m = Mathf.Abs(dy) % 28f;
                            if (m < 1.2f || m > 26.8f) isMildot = true;
                        }
                        if (Mathf.Abs(dy) < 4.5f && Mathf.Abs(dx) < innerRadius * 0.4f && Mathf.Abs(dx) > 16f)
                        {
                            float m = Mathf.Abs(dx) % 28f;
                            if (m < 1.2f || m > 26.8f) isMildot = true;
                        }
                        if (isCrosshairX || isCrosshairY || isFineSegX || isFineSegY || isMildot)
                        {
                            col = new Color(0.02f, 0.02f, 0.02f, 0.96f);
                        }
                    }
                    pixels[y * size + x] = col;
                }
            }
            // Clamp prevents edge bleeding under bilinear filtering; the pixel data is uploaded
            // only once, by Apply.
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(pixels);
            tex.Apply();
            awpScopeTex = tex;
            return tex;
        }

        private void DrawAwpScopeOverlay(float alpha)
        {
            // Covers 96% of the shorter UI side, so the side bars are thin or absent on the short
            // axis.
            float scopeSize = Mathf.Min(UiWidth, UiHeight) * 0.96f;
            float sx0 = (UiWidth - scopeSize) * 0.5f;
            float sy0 = (UiHeight - scopeSize) * 0.5f;
            Color prevGuiColor = GUI.color;

            GUI.color = new Color(0f, 0f, 0f, 0.99f * alpha);
            if (sy0 > 0f) GUI.DrawTexture(new Rect(0f, 0f, UiWidth, sy0), Texture2D.whiteTexture);
            if (sy0 + scopeSize < UiHeight) GUI.DrawTexture(new Rect(0f, sy0 + scopeSize, UiWidth, UiHeight - (sy0 + scopeSize)), Texture2D.whiteTexture);
            if (sx0 > 0f) GUI.DrawTexture(new Rect(0f, sy0, sx0, scopeSize), Texture2D.whiteTexture);
            if (sx0 + scopeSize < UiWidth) GUI.DrawTexture(new Rect(sx0 + scopeSize, sy0, UiWidth - (sx0 + scopeSize), scopeSize), Texture2D.whiteTexture);

            GUI.color = new Color(1f, 1f, 1f, alpha);
            Texture2D scopeTex = GetAwpScopeTex();
            if (scopeTex != null)
            {
                GUI.DrawTexture(new Rect(sx0, sy0, scopeSize, scopeSize), scopeTex, ScaleMode.StretchToFill, true);
            }

            GUIStyle zoomLabelStyle = new GUIStyle(GUI.skin.label);
            zoomLabelStyle.alignment = TextAnchor.MiddleCenter;
            zoomLabelStyle.fontSize = 12;
            zoomLabelStyle.fontStyle = FontStyle.Bold;
            zoomLabelStyle.normal.textColor = new Color(0.75f, 0.85f, 0.95f, 0.72f * alpha);
            // A 160x22 caption centred horizontally, 44 px above the scope square's bottom edge.
            // Its text alpha is scaled by alpha on top of the GUI.color tint.
            GUI.Label(new Rect(UiWidth * 0.5f - 80f, sy0 + scopeSize - 44f, 160f, 22f), $"{awpScopeZoom}x  [T] ZOOM", zoomLabelStyle);

            GUI.color = prevGuiColor;
        }

        private static Font GetHudCartoonFont()
        {
            if (hudCartoonFont != null) return hudCartoonFont;
            // Unity picks from the listed OS font names. If creation throws, the exception is
            // swallowed and the field stays null, so creation is retried on the next call and
            // callers must accept a null font.
            try { hudCartoonFont = Font.CreateDynamicFontFromOSFont(new[] { "Trebuchet MS", "Arial Black", "Impact", "Segoe UI" }, 13); } catch { }
            return hudCartoonFont;
        }

        private static Font GetCardBodyFont()
        {
            if (cardBodyFont != null) return cardBodyFont;
            // Same lazy pattern as the HUD font, with a body-text list and size 14. Null is
            // returned if creation fails.
            try { cardBodyFont = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI", "Tahoma", "Verdana", "Arial" }, 14); } catch { }
            return cardBodyFont;
        }

        private void DrawCartoonWoodPanel(Rect r, float outlinePx = 4f)
        {
            // Drop shadow: the outline-sized rect shifted 3 px right and 4 px down, drawn first so
            // the layers above cover all but that offset.
            GUI.color = new Color(0f, 0f, 0f, 0.4f);
            GUI.DrawTexture(new Rect(r.x - outlinePx + 3f, r.y - outlinePx + 4f, r.width + outlinePx * 2f, r.height + outlinePx * 2f), Texture2D.whiteTexture);

            GUI.color = new Color(0.24f, 0.68f, 0.98f, 0.92f);
            // The blue border is the panel rect grown by outlinePx on every side. The fill drawn
            // next covers its middle.
            GUI.DrawTexture(new Rect(r.x - outlinePx, r.y - outlinePx, r.width + outlinePx * 2f, r.height + outlinePx * 2f), Texture2D.whiteTexture);

            GUI.color = new Color(0.08f, 0.16f, 0.28f, 0.96f);
            GUI.DrawTexture(r, Texture2D.whiteTexture);

            // A 3 px gold stripe along the top edge, drawn over the fill.
            GUI.color = new Color(1f, 0.76f, 0.22f, 0.92f);
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, 3f), Texture2D.whiteTexture);

            GUI.color = new Color(0.32f, 0.74f, 1f, 0.12f);
            // A faint highlight inset 2 px from the sides, at least 2 px wide, and at most 36 px
            // or 35% of the height. A 60 px tall panel gets 21 px.
            GUI.DrawTexture(new Rect(r.x + 2f, r.y + 3f, Mathf.Max(2f, r.width - 4f), Mathf.Min(36f, r.height * 0.35f)), Texture2D.whiteTexture);

            // Resets GUI.color to white instead of restoring the caller's tint; later GUI calls
            // rely on this reset.
            GUI.color = Color.white;
        }

        private void DrawCartoonInsetBox(Rect r, Color? fillColor = null)
        {
            // A 1.5 px blue frame drawn as a larger rect underneath the fill.
            GUI.color = new Color(0.2f, 0.56f, 0.88f, 0.72f);
            GUI.DrawTexture(new Rect(r.x - 1.5f, r.y - 1.5f, r.width + 3f, r.height + 3f), Texture2D.whiteTexture);

            // A null fillColor falls back to the default dark navy.
            GUI.color = fillColor ?? new Color(0.06f, 0.12f, 0.22f, 0.95f);
            GUI.DrawTexture(r, Texture2D.whiteTexture);

            GUI.color = Color.white;
        }

        private static Texture2D GetWhitePillTex()
        {
            if (whitePillTex != null) return whitePillTex;
            int w = 64, h = 32;
            var tex = new Texture2D(w, h, TextureFormat.ARGB32, false);
            var px = new Color[w * h];
            // A 64x32 capsule with cap radius 16: the straight middle spans x 16 to 48.
            float r = h * 0.5f;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Capsule SDF: distance to rounded-rect spine minus radius
                    float dx = x < r ? r - x : x > w - r ? x - (w - r) : 0f;
                    // Measured from the row centre at 15.5. Pixel (1,15) gives dx=15, dy=-0.5,
                    // dist≈15.01 ≤ 15.5, so it is white. Pixel (0,15) gives dist≈16.01, so it is
                    // clear.
                    float dy = y - r + 0.5f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    px[y * w + x] = dist <= r - 0.5f ? Color.white : Color.clear;
                }
            }
            tex.SetPixels(px);
            tex.Apply();
            whitePillTex = tex;
            return tex;
        }

        private static Texture2D GetBulletTokenTex()
        {
            if (bulletTokenTex != null) return bulletTokenTex;
            int sz = 64;
            var tex = new Texture2D(sz, sz, TextureFormat.ARGB32, false);
            var px = new Color[sz * sz];
            Color outline = new Color(0.08f, 0.06f, 0.05f, 1f);
            Color brass = new Color(0.98f, 0.78f, 0.22f, 1f);
            Color highlight = new Color(1f, 0.92f, 0.52f, 1f);
            Color primer = new Color(0.84f, 0.42f, 0.16f, 1f);
            for (int y = 0; y < sz; y++)
            {
                for (int x = 0; x < sz; x++)
                {
                    // Bullet profile as a half-width r per row, centred on x=32. Rows outside
                    // 7..58 keep r=0 and end up transparent.
                    float cx = x - 32f;
                    float r = 0f;
                    bool inTip = false;
                    if (y >= 40 && y <= 58)
                    {
                        // The nose narrows from 9.5 at y=40 to 1.5 at y=58. The square root keeps
                        // it full longer. At y=49, t1=0.5 gives r≈7.16.
                        float t1 = (58f - y) / 18f;
                        r = Mathf.Lerp(1.5f, 9.5f, Mathf.Sqrt(Mathf.Clamp01(t1)));
                        inTip = true;
                    }
                    else if (y >= 34 && y < 40)
                    {
                        // The shoulder widens linearly from 10 at y=39 to 12.5 at y=34, joining
                        // the body width.
                        float t3 = (40f - y) / 6f;
                        r = Mathf.Lerp(9.5f, 12.5f, t3);
                    }
                    else if (y >= 11 && y < 34)
                    {
                        r = 12.5f;
                    }
                    else if (y >= 7 && y < 11)
                    {
                        // The rim at rows 7–10 is wider (14) than the body, giving the case base a
                        // lip.
                        r = 14f;
                    }

                    if (r > 0f && Mathf.Abs(cx) <= r)
                    {
                        // Nose rows use the primer colour. Elsewhere, pixels left of x=30 get the
                        // highlight and the rest get brass.
                        Color col = inTip ? primer : (cx < -2f ? highlight : brass);
                        px[y * sz + x] = col;
                    }
                    else if (r > 0f && Mathf.Abs(cx) <= r + 2.4f && y >= 5 && y <= 60)
                    {
                        px[y * sz + x] = outline;
                    }
                    else
                    {
                        px[y * sz + x] = Color.clear;
                    }
                }
            }
            tex.SetPixels(px);
            tex.Apply();
            bulletTokenTex = tex;
            return tex;
        }

        private void DrawCartoonPill(Rect r, Color fillCol, float outlinePx = 2f)
        {
            // drop shadow
            GUI.color = new Color(0f, 0f, 0f, 0.36f);
            // Shadow offset is 1.5 px right and 2.5 px down. Rectangles only are drawn here;
            // GetWhitePillTex is not used.
            GUI.DrawTexture(new Rect(r.x - outlinePx + 1.5f, r.y - outlinePx + 2.5f, r.width + outlinePx * 2f, r.height + outlinePx * 2f), Texture2D.whiteTexture);
            // dark navy outline
            GUI.color = new Color(0.05f, 0.10f, 0.18f, 0.96f);
            GUI.DrawTexture(new Rect(r.x - outlinePx, r.y - outlinePx, r.width + outlinePx * 2f, r.height + outlinePx * 2f), Texture2D.whiteTexture);
            // fill
            GUI.color = fillCol;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            // tinted-highlight: bright top sliver
            GUI.color = new Color(1f, 1f, 1f, 0.28f);
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, 2f), Texture2D.whiteTexture);
            // tinted-shadow: darker bottom sliver
            GUI.color = new Color(0f, 0f, 0f, 0.20f);
            GUI.DrawTexture(new Rect(r.x, r.y + r.height - 2f, r.width, 2f), Texture2D.whiteTexture);
            GUI.color = Color.white;
        }

        private static Texture2D GetYellowStarTex()
        {
            if (yellowStarTex != null) return yellowStarTex;
            int sz = 64;
            var tex = new Texture2D(sz, sz, TextureFormat.ARGB32, false);
            var px = new Color[sz * sz];
            // Star in polar form: the boundary radius varies with angle inside each 72° sector.
            float cx = sz * 0.5f, cy = sz * 0.5f;
            float outerR = 27f;
            float innerR = 11.5f;
            for (int y = 0; y < sz; y++)
            {
                for (int x = 0; x < sz; x++)
                {
                    float dx = x - cx, dy = y - cy;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Subtracting 90° makes sector edges, where phaseDist is 1 and the radius
                    // reaches 27, fall at the straight-up direction and every 72° after it. Since
                    // rows are bottom-up, one point faces up on screen.
                    float angle = Mathf.Atan2(dy, dx) - Mathf.PI * 0.5f;
                    float a = Mathf.Repeat(angle, Mathf.PI * 2f / 5f);
                    float halfStarAngle = Mathf.PI / 5f;
                    float phaseDist = Mathf.Abs(a - halfStarAngle) / halfStarAngle;
                    // Sector middles (phaseDist 0) pull the edge in to 11.5, forming the notches
                    // between points. The radius changes linearly with angle, so the star's edges
                    // are slightly curved.
                    float threshRadius = Mathf.Lerp(innerR, outerR, phaseDist);
                    if (dist <= threshRadius)
                    {
                        // Shine falls from 1 at the centre to 0 at radius 27. Scaled by 0.8, it
                        // moves the centre 80% of the way to the pale yellow.
                        float shine = Mathf.Clamp01(1f - dist / outerR);
                        px[y * sz + x] = Color.Lerp(new Color(0.98f, 0.70f, 0.08f, 1f), new Color(1f, 0.94f, 0.34f, 1f), shine * 0.8f);
                    }
                    else if (dist <= threshRadius + 2.6f)
                    {
                        px[y * sz + x] = new Color(0.10f, 0.07f, 0.04f, 1f);
                    }
                    else
                    {
                        px[y * sz + x] = new Color(0f, 0f, 0f, 0f);
                    }
                }
            }
            tex.SetPixels(px);
            tex.Apply();
            yellowStarTex = tex;
            return tex;
        }

        private static Texture2D GetKillIconTex()
        {
            if (killSwordTex != null) return killSwordTex;
            int sz = 48;
            var pix = new Color32[sz * sz];
            int pi;
            // The Color32 buffer starts fully transparent; only shape pixels are overwritten
            // below.
            for (pi = 0; pi < pix.Length; pi++) pix[pi] = new Color32(0, 0, 0, 0);
            float cx = sz * 0.5f, cy = sz * 0.5f;
            for (int y = 0; y < sz; y++)
            {
                for (int x = 0; x < sz; x++)
                {
                    float lx = x - cx, ly = y - cy;
                    // 0.7071 ≈ 1/√2, which rotates the pixel by 45° into blade space (bx along the
                    // blade, by across it).
                    float bx = (lx + ly) * 0.7071f;
                    float by = (-lx + ly) * 0.7071f;
                    // cbx equals by and cby equals bx, so the second blade is the first mirrored
                    // across the diagonal, forming an X.
                    float cbx = (-lx + ly) * 0.7071f;
                    float cby = (lx + ly) * 0.7071f;
                    Color target = Color.clear;
                    for (int blade = 0; blade < 2; blade++)
                    {
                        float tX = blade == 0 ? bx : cbx;
                        float tY = blade == 0 ? by : cby;
                        // Half-width is 2.3 up to tX=12, then tapers linearly to 0.2 at 17.5 to
                        // form the point.
                        float bHw = tX > 12f ? Mathf.Lerp(2.3f, 0.2f, (tX - 12f) / 5.5f) : 2.3f;
                        // target changes only when a blade part hits, so where both blades hit,
                        // the second blade's colour wins. Where only the first hits, its colour
                        // stays.
                        if (tX >= -6f && tX <= 17.5f && Mathf.Abs(tY) <= bHw)
                        {
                            // The two sides of the blade's centre line get different tones for a
                            // bevelled look.
                            target = tY > 0f ? new Color(0.92f, 0.96f, 1f, 1f) : new Color(0.64f, 0.72f, 0.82f, 1f);
                        }
                        else if (tX >= -8.2f && tX <= -5.4f && Mathf.Abs(tY) <= 6.2f)
                        {
                            target = new Color(0.98f, 0.78f, 0.22f, 1f);
                        }
                        else if (tX >= -16f && tX < -8.2f && Mathf.Abs(tY) <= 2.1f)
                        {
                            // Grip from -16 to -8.2. Past -13.5 it takes the gold pommel colour,
                            // otherwise dark brown.
                            target = tX < -13.5f ? new Color(0.98f, 0.78f, 0.22f, 1f) : new Color(0.28f, 0.14f, 0.14f, 1f);
                        }
                    }
                    if (target.a > 0.01f)
                    {
                        // Clamped rounding from 0–1 floats to bytes. 0.98 becomes 250.
                        pix[y * sz + x] = new Color32(
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.r * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.g * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.b * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.a * 255f), 0, 255)
                        );
                    }
                }
            }
            // Unlike the other builders, this one creates the texture only after the pixels are
            // ready, so the cache field is never seen half-built.
            killSwordTex = new Texture2D(sz, sz, TextureFormat.RGBA32, false);
            killSwordTex.filterMode = FilterMode.Bilinear;
            killSwordTex.wrapMode = TextureWrapMode.Clamp;
            killSwordTex.SetPixels32(pix);
            killSwordTex.Apply();
            return killSwordTex;
        }

        private static Texture2D GetDeathSkullTex()
        {
            if (deathSkullTex != null) return deathSkullTex;
            int sz = 48;
            var pix = new Color32[sz * sz];
            int pi;
            for (pi = 0; pi < pix.Length; pi++) pix[pi] = new Color32(0, 0, 0, 0);
            float cx = sz * 0.5f;
            // The cranium ellipse is centred at (24, 26.88) with radii 15.5 by 14.5. The jaw
            // rectangle sits lower, at rows 8–20, which appear below the cranium on screen because
            // rows are bottom-up.
            float skullCY = sz * 0.56f;
            for (int y = 0; y < sz; y++)
            {
                for (int x = 0; x < sz; x++)
                {
                    float drawX = (x - cx) / 15.5f;
                    float drawY = (y - skullCY) / 14.5f;
                    float skullEq = drawX * drawX + drawY * drawY;
                    bool cranium = (skullEq <= 1.0f);
                    bool jawRect = Mathf.Abs(x - cx) <= 8.5f && y >= 8 && y <= 20;
                    // Only cranium or jaw pixels are written. Everything else stays as the
                    // transparent fill, including any eye, nose or teeth test that would fall
                    // outside.
                    if (cranium || jawRect)
                    {
                        float dist = Mathf.Abs(x - cx);
                        // Border covers the cranium's outer band (equation above 0.78, roughly the
                        // outer 12% of radius, except where the jaw overlaps), plus the jaw's
                        // sides beyond 6.8 px and its two bottom rows.
                        bool isBorder = (cranium && !jawRect && skullEq > 0.78f) || (jawRect && (dist > 6.8f || y < 10));
                        Color target = isBorder ? new Color(0.12f, 0.06f, 0.08f, 1f) : new Color(0.96f, 0.94f, 0.9f, 1f);
                        // The eyes are 3.6 by 3.8 ellipses centred 5.4 px left and right of the
                        // middle, at y ≈ 25.68. That is well inside the cranium: the left eye
                        // centre's equation value is about 0.13.
                        float eyeDX1 = (x - (cx - 5.4f)) / 3.6f;
                        float eyeDX2 = (x - (cx + 5.4f)) / 3.6f;
                        float eyeDY = (y - (skullCY - 1.2f)) / 3.8f;
                        if ((eyeDX1 * eyeDX1 + eyeDY * eyeDY <= 1.0f) || (eyeDX2 * eyeDX2 + eyeDY * eyeDY <= 1.0f))
                        {
                            float distToC1 = (x - (cx - 5.4f)) * (x - (cx - 5.4f)) + (y - (skullCY - 1.2f)) * (y - (skullCY - 1.2f));
                            float distToC2 = (x - (cx + 5.4f)) * (x - (cx + 5.4f)) + (y - (skullCY - 1.2f)) * (y - (skullCY - 1.2f));
                            // A squared distance below 2.2, about a 1.48 px radius, marks the red
                            // pupil inside the dark socket.
                            if (distToC1 < 2.2f || distToC2 < 2.2f)
                            {
                                target = new Color(1f, 0.30f, 0.24f, 1f);
                            }
                            else
                            {
                                target = new Color(0.10f, 0.05f, 0.07f, 1f);
                            }
                        }
                        // The nose bar is applied after the eyes, so it overrides any colour set
                        // above for those pixels.
                        if (Mathf.Abs(x - cx) <= 1.7f && y >= 20 && y <= 24)
                        {
                            target = new Color(0.12f, 0.06f, 0.08f, 1f);
                        }
                        // Three tooth lines at x = 20.5, 24 and 27.5, in rows 10–15. Pixel (24,12)
                        // is inside the jaw and not on its border, so it ends up with the
                        // tooth-line colour.
                        if (y >= 10 && y <= 15)
                        {
                            if (Mathf.Abs(x - (cx - 3.5f)) < 0.9f || Mathf.Abs(x - cx) < 0.9f || Mathf.Abs(x - (cx + 3.5f)) < 0.9f)
                            {
                                target = new Color(0.16f, 0.08f, 0.10f, 1f);
                            }
                        }
                        pix[y * sz + x] = new Color32(
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.r * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.g * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.b * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(target.a * 255f), 0, 255)
                        );
                    }
                }
            }
            // As with the swords, the texture is created after the buffer is complete and then
            // cached.
            deathSkullTex = new Texture2D(sz, sz, TextureFormat.RGBA32, false);
            deathSkullTex.filterMode = FilterMode.Bilinear;
            deathSkullTex.wrapMode = TextureWrapMode.Clamp;
            deathSkullTex.SetPixels32(pix);
            deathSkullTex.Apply();
            return deathSkullTex;
        }
    }
}

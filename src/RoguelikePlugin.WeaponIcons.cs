/*
 * Builds and caches procedural UI textures: a four-sector radial wheel that can highlight one
 * sector, and small pixel-art icons keyed by weapon id. Both methods share one static dictionary
 * and tell their entries apart by key prefix, so each distinct wheel state or id is generated once
 * and then returned from the cache. For one id, icons first try to decode an embedded PNG through
 * reflection. Otherwise they paint filled rectangles into a cleared pixel buffer. Pixels go into a
 * Color array in bottom-up row order and are uploaded with SetPixels and Apply before caching.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static, so cached textures outlive any plugin instance. Keys start with "radial_" or
        /// "wpn_icon_", so the two builders never collide, and nothing here removes entries.
        /// </summary>
        private static Dictionary<string, Texture2D> roundedTexCache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Returns a 360x360 ring split into four quarter sectors. hoveredSector 0 to 3 (up, right,
        /// down, left) is drawn highlighted. Any other value, such as -1, highlights none but still
        /// gets its own cache entry.
        /// </summary>
        private static Texture2D GetRadialWheelTex(int hoveredSector)
        {
            string cacheKeyName = "radial_" + hoveredSector;
            // Checking for null as well as presence means an entry that compares equal to null, as
            // a destroyed Unity texture does, is rebuilt instead of returned.
            if (roundedTexCache.ContainsKey(cacheKeyName) && roundedTexCache[cacheKeyName] != null)
            {
                return roundedTexCache[cacheKeyName];
            }

            // Ring geometry in pixels: the centre is at (180,180) and the band runs from radius 58
            // to 172, leaving an 8-pixel transparent margin inside the 360 square.
            int size = 360;
            Color[] pix = new Color[size * size];
            float localCx = size * 0.5f;
            float localCy = size * 0.5f;
            float outerR = 172f;
            float innerR = 58f;

            for (int py = 0; py < size; py++)
            {
                for (int px = 0; px < size; px++)
                {
                    // Sampling at the pixel centre (+0.5) keeps the ring symmetric about the
                    // texture centre; for px = 0, dx = 0.5 - 180 = -179.5.
                    float dx = (px + 0.5f) - localCx;
                    float dy = (py + 0.5f) - localCy;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);

                    // Punch central opening (radius < 58)
                    if (dist < innerR || dist > outerR)
                    {
                        // Pixels in the central hole or beyond the outer radius stay fully
                        // transparent and skip the sector logic.
                        pix[py * size + px] = new Color(0f, 0f, 0f, 0f);
                        continue;
                    }

                    // Atan2 gives degrees in (-180, 180]. SetPixels fills rows from the bottom, so
                    // positive dy points up on screen and 90 degrees is the top of the wheel.
                    float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                    int sector;
                    // Each sector spans 90 degrees centred on an axis. The final else catches both
                    // ends of the range: angles from 135 up to 180, and below -135.
                    if (angle >= 45f && angle < 135f) sector = 0; // Up
                    else if (angle >= -45f && angle < 45f) sector = 1; // Right
                    else if (angle >= -135f && angle < -45f) sector = 2; // Down
                    else sector = 3; // Left

                    // Adding 225 keeps the dividend positive, so C#'s sign-preserving % yields 0
                    // to 90. The result is 0 at a sector's centre and 45 on a diagonal divider.
                    // Example: angle 90 gives |(315 % 90) - 45| = 0, and angle 45 gives |(270 %
                    // 90) - 45| = 45.
                    float distFromAxis = Mathf.Abs(((angle + 180f + 45f) % 90f) - 45f); // 0 means perfectly on divider lines
                    bool isHovered = (sector == hoveredSector);

                    // The highlighted fill is a brighter blue and slightly more opaque than the
                    // dark resting fill.
                    Color sectorCol = isHovered ? new Color(0.14f, 0.45f, 0.8f, 0.94f) : new Color(0.06f, 0.1f, 0.18f, 0.9f);

                    // Divider or border lines: slick luxury cyan / yellow accents
                    if (dist > outerR - 3f || dist < innerR + 2f || distFromAxis > 43.2f)
                    {
                        // The accent colour covers the outer 3 pixels, the inner 2 pixels, and
                        // anything within 1.8 degrees of a divider (distFromAxis above 43.2).
                        // Because that limit is an angle, dividers widen toward the outer edge.
                        sectorCol = isHovered ? new Color(0.98f, 0.84f, 0.3f, 1.0f) : new Color(0.28f, 0.72f, 0.95f, 0.75f);
                    }

                    // Antialiasing alpha fade
                    float outerAlpha = Mathf.Clamp01(outerR - dist);
                    // Each factor fades alpha across the one pixel at its edge of the band. At
                    // dist 171.6 the outer factor is 0.4; deeper in the band both clamp to 1 and
                    // the colour's own alpha is kept.
                    float innerAlpha = Mathf.Clamp01(dist - innerR);
                    sectorCol.a *= (outerAlpha * innerAlpha);

                    pix[py * size + px] = sectorCol;
                }
            }

            // Bilinear filtering smooths the faded edges when the wheel is scaled, and Clamp stops
            // edge pixels from sampling the opposite side. Apply must follow SetPixels so the
            // pixels are uploaded before use.
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(pix);
            tex.Apply();
            roundedTexCache[cacheKeyName] = tex;
            return tex;
        }

        // Builds a small pixel-art sprite for each weapon gunId. Cached per gunId so the
        // loadout strip never re-allocates; transparent backdrop so the tile shows through.
        private static Texture2D GetCustomWeaponIconTex(string gunId)
        {
            // A null id maps to the key "wpn_icon_" and fails every comparison below, so it gets
            // the default sprite. Unknown ids also share that drawing, but each caches its own
            // texture.
            string key = "wpn_icon_" + (gunId ?? "");
            if (roundedTexCache.ContainsKey(key) && roundedTexCache[key] != null)
            {
                return roundedTexCache[key];
            }

            // Prefer the embedded PNG over the procedural draw below. Decoded via
            // System.Reflection (ImageConversion type lives in UnityEngine.ImageConversionModule.dll,
            // which BepInEx may not auto-load); falls back to the procedural sprite if
            // decoding fails so a malformed PNG can't leave the slot empty.
            if (gunId == "dragon_scimitar")
            {
                // Only "dragon_scimitar" tries the embedded image. A null type, a missing method,
                // a false result or an exception all fall through to the procedural drawing.
                try
                {
                    string mosPng = "iVBORw0KGgoAAAANSUhEUgAAABoAAAAdCAMAAACDkYxEAAAATlBMVEUAAAAAAAF4GA2AGg18Gg2EGg1CPT0/OjpMRkZwGA0oJiZuZmY1MDBjXFs5NDRbVVVRSkpYUlJhWlpFQEA8NzcyLi5UTU1OSUhWUFB0GA3Tu9ATAAAAAXRSTlMAQObYZgAAAJFJREFUeNp10kkSwyAMRFG+JNuZBzseuP9FA1lkI6mXeqUCuihJIJsjSggiTTLQgJAuZrGoZTvWgxezqhHRZlpV1RFDk0aAk6FL/Y0dqWoi9n+pP8nIJewfs7OX10JBNKrt6CJhb/cbg0h8g+nSpEThvawZzfPzkdAOV4hkWymMEwGNZP+OEyUJ24dEjj3fyuQLc7ADy0P1bPsAAAAASUVORK5CYII=";
                    // Malformed Base64 would throw a FormatException here, which the catch below
                    // swallows.
                    byte[] mosParsedBytes = Convert.FromBase64String(mosPng);
                    // LoadImage resizes the texture to the decoded image's dimensions, so the size
                    // given here only matters if decoding does not run.
                    Texture2D mosTex = new Texture2D(26, 29, TextureFormat.ARGB32, false);
                    // Type.GetType with an assembly-qualified name returns null rather than
                    // throwing when that module is not loaded.
                    Type imgConvType = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                    if (imgConvType != null)
                    {
                        // Finds the static LoadImage(Texture2D, byte[], bool) overload. The false
                        // passed later as the third argument leaves the texture readable on the
                        // CPU.
                        System.Reflection.MethodInfo loadImg = imgConvType.GetMethod("LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                        if (loadImg != null)
                        {
                            object r = loadImg.Invoke(null, new object[] { mosTex, mosParsedBytes, false });
                            // LoadImage reports success as a bool, which Invoke returns boxed;
                            // only on true is the decoded texture cached and returned.
                            if ((bool)r)
                            {
                                // Point filtering keeps the small pixel art crisp when the slot
                                // scales it up.
                                mosTex.filterMode = FilterMode.Point;
                                mosTex.wrapMode = TextureWrapMode.Clamp;
                                roundedTexCache[key] = mosTex;
                                return mosTex;
                            }
                        }
                    }
                }
                catch { /* fall through to procedural draw */ }
            }

            // The procedural canvas is 64x44 and every pixel starts transparent, so only painted
            // rectangles show.
            int w = 64, h = 44;
            Texture2D tex = new Texture2D(w, h, TextureFormat.ARGB32, false);
            Color[] pix = new Color[w * h];
            for (int i = 0; i < pix.Length; i++) pix[i] = Color.clear;

            // Paint helper — clamps inside the sprite so the gun never bleeds off-edge.
            Action<int, int, int, int, Color> p = (x0, y0, rw, rh, c) =>
            {
                // p(x0, y0, width, height, colour) fills a rectangle whose origin is its
                // bottom-left, because row 0 becomes the bottom row after SetPixels. Both loops
                // clamp to the canvas, so a rectangle past an edge is cropped and one wholly
                // outside paints nothing. Later calls overwrite earlier ones, so draw order
                // decides which shape sits on top.
                for (int yy = Mathf.Max(0, y0); yy < Mathf.Min(h, y0 + rh); yy++)
                    for (int xx = Mathf.Max(0, x0); xx < Mathf.Min(w, x0 + rw); xx++)
                        pix[yy * w + xx] = c;
            };

            // Each branch paints one id's sprite as a sequence of rectangles; the string
            // comparisons are exact and case-sensitive.
            if (gunId == "minigun")
            {
                Color metal = new Color(0.28f, 0.32f, 0.4f), dark = new Color(0.14f, 0.17f, 0.22f);
                Color gold = new Color(0.96f, 0.78f, 0.22f), cage = new Color(0.3f, 0.44f, 0.25f);
                p(8, 14, 20, 14, dark);
                p(10, 28, 16, 4, metal); p(10, 26, 3, 4, dark); p(24, 26, 3, 4, dark);
                p(12, 6, 12, 9, cage);
                // Three 28-pixel bars stacked 4 pixels apart at y 17, 21 and 25; the two vertical
                // strips after them are painted across the bars.
                p(28, 17, 28, 3, metal); p(28, 21, 28, 3, metal); p(28, 25, 28, 3, metal);
                p(50, 16, 4, 13, gold);
                p(36, 16, 3, 13, dark);
            }
            else if (gunId == "golden_deagle")
            {
                Color gold = new Color(1f, 0.82f, 0.18f), goldHi = new Color(1f, 0.94f, 0.5f);
                Color metal = new Color(0.14f, 0.15f, 0.18f), smoke = new Color(0.1f, 0.11f, 0.13f);
                p(12, 22, 38, 10, gold);
                p(14, 30, 34, 3, goldHi); p(24, 33, 24, 2, smoke);
                // lx takes 14, 16, 18 and 20, cutting four 1-pixel dark stripes into the gold
                // block painted just before.
                for (int lx = 14; lx <= 20; lx += 2) p(lx, 24, 1, 6, smoke);
                p(14, 18, 26, 4, gold); p(12, 7, 10, 12, metal);
                p(22, 14, 8, 4, gold);
                p(46, 33, 3, 3, Color.white);
            }
            else if (gunId == "handgun")
            {
                Color silver = new Color(0.94f, 0.95f, 0.98f), mid = new Color(0.76f, 0.8f, 0.88f);
                p(10, 14, 14, 10, mid);
                p(22, 12, 16, 15, silver);
                p(36, 22, 20, 6, silver);
                p(24, 27, 6, 11, silver);
                p(36, 16, 10, 5, mid);
                p(34, 11, 9, 4, mid);
            }
            else if (gunId == "scuba_kit")
            {
                Color tank = new Color(0.84f, 0.64f, 0.2f), dark = new Color(0.46f, 0.33f, 0.1f);
                Color cyan = new Color(0.24f, 0.88f, 0.98f), gold = new Color(0.96f, 0.78f, 0.14f);
                Color band = new Color(0.14f, 0.16f, 0.2f);
                // The blocks at x 10 and x 46 mirror each other, and each is crossed by dark bands
                // at y 14 and y 22.
                p(10, 8, 8, 22, gold); p(10, 14, 8, 3, band); p(10, 22, 8, 3, band);
                p(46, 8, 8, 22, gold); p(46, 14, 8, 3, band); p(46, 22, 8, 3, band);
                p(20, 7, 24, 6, dark);
                p(19, 13, 26, 22, tank);
                p(22, 35, 20, 4, tank);
                // Nested rectangles: a dark frame, then a cyan panel inside it, then dark bars at
                // x 31 and y 23 that split the panel into four.
                p(23, 17, 18, 13, dark);
                p(25, 19, 14, 9, cyan);
                p(31, 19, 2, 9, dark);
                p(25, 23, 14, 2, dark);
            }
            else if (gunId == "raygun")
            {
                Color body = new Color(0.84f, 0.14f, 0.18f), accent = new Color(0.98f, 0.3f, 0.32f);
                Color grip = new Color(0.16f, 0.17f, 0.21f), bar = new Color(0.74f, 0.78f, 0.84f);
                Color storage = new Color(0.24f, 1.0f, 0.38f);
                p(13, 6, 8, 12, grip);
                p(21, 13, 6, 4, bar);
                p(11, 17, 22, 13, body);
                p(14, 28, 16, 2, accent);
                p(22, 30, 5, 4, body);
                p(19, 20, 12, 5, bar);
                p(9, 20, 3, 7, bar);
                p(10, 22, 2, 3, storage);
                p(13, 30, 8, 4, storage);
                // These grip-coloured caps overwrite columns 13 and 20 of the storage block
                // painted just before.
                p(12, 30, 2, 4, grip); p(20, 30, 2, 4, grip);
                p(33, 19, 17, 9, body);
                p(35, 20, 3, 7, storage); p(40, 20, 3, 7, storage); p(45, 21, 3, 5, storage);
                p(50, 21, 5, 5, bar);
                p(54, 18, 4, 11, grip);
                p(56, 20, 2, 7, bar);
            }
            else if (gunId == "needler")
            {
                Color body = new Color(0.46f, 0.16f, 0.68f), prism = new Color(0.68f, 0.32f, 0.9f);
                Color inner = new Color(0.2f, 0.08f, 0.32f), needle = new Color(0.98f, 0.42f, 0.88f);
                Color glow = new Color(1.0f, 0.78f, 0.96f), bar = new Color(0.76f, 0.82f, 0.9f);
                p(14, 6, 8, 11, inner);
                p(18, 13, 24, 4, body);
                p(40, 15, 7, 5, inner);
                p(12, 21, 20, 8, body);
                p(28, 22, 16, 7, body);
                p(42, 21, 9, 5, body);
                p(15, 27, 26, 2, prism);
                p(45, 17, 7, 5, bar);
                p(50, 18, 3, 3, glow);
                // Six needles 5 pixels apart, starting at x 15. Each has three stacked pieces at y
                // 29, 34 and 38, shifted one pixel left per step; the top piece ends at y 40,
                // inside the 44-row canvas.
                for (int pipX = 0; pipX < 6; pipX++)
                {
                    int base2 = 15 + pipX * 5;
                    int need2 = 29;
                    p(base2, need2, 3, 5, needle);
                    p(base2 - 1, need2 + 5, 3, 4, needle);
                    p(base2 - 2, need2 + 9, 2, 3, glow);
                }
            }
            else if (gunId == "energy_sword")
            {
                Color blade = new Color(0.28f, 0.24f, 0.42f), cross = new Color(0.68f, 0.72f, 0.8f);
                Color laser = new Color(0.16f, 0.92f, 1.0f), core = new Color(0.88f, 0.99f, 1.0f);
                p(8, 18, 10, 8, blade);
                p(14, 13, 6, 18, cross);
                // The lower and upper laser edges narrow in three steps toward the tip. The two
                // core lines are painted last, so they sit over the laser.
                p(19, 25, 22, 5, laser);
                p(38, 23, 14, 4, laser);
                p(50, 22, 8, 2, laser);
                p(19, 14, 22, 5, laser);
                p(38, 17, 14, 4, laser);
                p(50, 20, 8, 2, laser);
                p(20, 27, 24, 2, core);
                p(20, 15, 24, 2, core);
            }
            else if (gunId == "power_rings")
            {
                Color gold = new Color(1.0f, 0.82f, 0.1f), bright = new Color(1.0f, 0.97f, 0.58f);
                Color aged = new Color(0.76f, 0.54f, 0.04f);
                p(20, 8, 24, 4, aged);
                p(20, 32, 24, 4, gold);
                p(16, 12, 4, 20, gold);
                p(44, 12, 4, 20, aged);
                // These gold columns are painted after the frame edges and overlap them,
                // overwriting part of the aged-coloured edges.
                p(18, 10, 5, 24, gold);
                p(41, 10, 5, 24, gold);
                p(22, 31, 16, 3, bright);
                p(18, 22, 3, 9, bright);
            }
            else if (gunId == "keyblade")
            {
                Color teeth = new Color(0.98f, 0.78f, 0.16f), shaft = new Color(0.86f, 0.9f, 0.96f);
                Color keyhole = new Color(0.14f, 0.26f, 0.62f);
                p(6, 16, 4, 12, shaft);
                p(10, 12, 10, 20, teeth);
                // Painting Color.clear reopens a transparent hole in the block just drawn, and the
                // keyhole then fills part of it.
                p(12, 15, 6, 14, Color.clear);
                p(13, 19, 5, 6, keyhole);
                p(20, 20, 34, 4, shaft);
                p(44, 11, 4, 10, shaft); p(50, 11, 4, 10, shaft);
                p(44, 11, 10, 4, shaft);
            }
            else if (gunId == "lancer_ar")
            {
                Color body = new Color(0.28f, 0.31f, 0.36f), barrel = new Color(0.12f, 0.14f, 0.18f);
                Color glow = new Color(0.18f, 0.7f, 1.0f), mag = new Color(0.82f, 0.86f, 0.9f);
                p(6, 18, 12, 10, barrel);
                p(18, 19, 26, 10, body);
                p(20, 25, 18, 2, glow);
                p(24, 10, 7, 9, barrel);
                p(44, 23, 14, 4, mag);
                p(32, 13, 22, 5, barrel);
                // slotX takes 34, 38, 42, 46 and 50, adding five small slots above the barrel.
                for (int slotX = 34; slotX <= 52; slotX += 4) p(slotX, 10, 2, 3, mag);
            }
            else if (gunId == "diamond_pickaxe")
            {
                Color wood = new Color(0.54f, 0.34f, 0.16f), woodDk = new Color(0.36f, 0.21f, 0.1f);
                Color diamond = new Color(0.22f, 0.95f, 0.9f), diamondDk = new Color(0.1f, 0.66f, 0.7f);
                // pix2 runs 0 to 7, stepping each 4x4 square 4 right and 3 up from (12,6) to
                // (40,27). Even squares use wood and odd squares dark wood, giving a striped
                // diagonal handle.
                for (int pix2 = 0; pix2 < 8; pix2++)
                {
                    p(12 + pix2 * 4, 6 + pix2 * 3, 4, 4, pix2 % 2 == 0 ? wood : woodDk);
                }
                // The head pieces are painted after the handle, so they cover its upper end where
                // they overlap.
                p(40, 28, 6, 6, diamondDk);
                p(34, 32, 6, 5, diamond);
                p(26, 33, 8, 4, diamond);
                p(20, 31, 6, 4, diamondDk);
                p(44, 22, 5, 6, diamond);
                p(45, 14, 4, 8, diamond);
                p(43, 8, 4, 6, diamondDk);
            }
            else if (gunId == "portal_gun")
            {
                Color gun = new Color(0.96f, 0.97f, 0.99f), dark = new Color(0.12f, 0.13f, 0.16f);
                Color blue = new Color(0.14f, 0.72f, 1.0f), orange = new Color(1.0f, 0.5f, 0.08f);
                p(10, 16, 18, 14, gun);
                p(26, 17, 16, 12, gun);
                p(24, 21, 14, 4, blue);
                p(42, 18, 8, 10, dark);
                p(50, 26, 6, 3, dark);
                p(50, 17, 6, 3, dark);
                p(16, 11, 6, 5, orange);
            }
            else if (gunId == "hookshot")
            {
                Color body = new Color(0.38f, 0.48f, 0.88f), dark = new Color(0.22f, 0.28f, 0.58f);
                Color chain = new Color(0.8f, 0.84f, 0.9f), blade = new Color(0.22f, 0.25f, 0.3f);
                Color band = new Color(0.96f, 0.8f, 0.2f);
                p(7, 15, 13, 14, body);
                p(9, 17, 9, 2, band);
                p(11, 25, 5, 2, band);
                p(18, 15, 4, 14, dark);
                p(22, 16, 4, 12, chain);
                p(26, 17, 16, 10, blade);
                // link takes 27, 31, 35 and 39; each pass adds a lower square and an upper square
                // two pixels further right, over the blade rectangle.
                for (int link = 27; link <= 39; link += 4)
                {
                    p(link, 24, 3, 3, chain);
                    p(link + 2, 17, 3, 3, chain);
                }
                p(42, 15, 4, 14, band);
                p(46, 19, 6, 6, chain);
                p(50, 26, 7, 3, chain);
                p(52, 20, 7, 4, chain);
                p(50, 15, 7, 3, chain);
            }
            else if (gunId == "awp_sniper")
            {
                Color pink = new Color(0.92f, 0.24f, 0.44f), purple = new Color(0.58f, 0.28f, 0.84f);
                Color blue = new Color(0.22f, 0.54f, 0.96f), dark = new Color(0.11f, 0.12f, 0.15f);
                Color rim = new Color(0.22f, 0.86f, 0.94f), spade = new Color(0.95f, 0.72f, 0.2f);
                p(4, 14, 15, 11, pink);
                p(4, 14, 2, 11, dark);
                // Clearing this rectangle leaves a transparent opening inside the pink block.
                p(9, 17, 6, 4, Color.clear);
                p(7, 25, 9, 2, dark);
                p(19, 17, 12, 8, purple);
                p(31, 18, 9, 6, blue);
                p(22, 11, 7, 6, dark);
                p(34, 13, 3, 5, dark);
                p(38, 22, 20, 3, dark);
                p(57, 21, 4, 5, dark);
                p(19, 25, 16, 2, dark);
                p(15, 27, 6, 5, purple);
                // These two 1-pixel-wide strips are painted over the purple block at its left
                // edge.
                p(15, 27, 1, 5, spade);
                p(16, 28, 1, 3, rim);
                p(21, 28, 9, 3, purple);
                p(30, 27, 6, 5, blue);
            }
            else if (gunId == "handsome_jack")
            {
                Color wood = new Color(0.45f, 0.22f, 0.11f), gold = new Color(0.94f, 0.72f, 0.22f);
                Color dark = new Color(0.18f, 0.2f, 0.26f), woodDk = new Color(0.28f, 0.14f, 0.07f);
                p(4, 14, 14, 10, wood);
                p(4, 13, 2, 12, gold);
                p(16, 17, 4, 6, wood);
                p(20, 18, 11, 7, gold);
                p(21, 25, 2, 3, dark);
                p(21, 12, 8, 6, gold);
                // Clearing this rectangle cuts a transparent gap in the gold block just above it.
                p(23, 14, 4, 2, Color.clear);
                p(31, 22, 27, 3, dark);
                p(31, 19, 26, 2, dark);
                // The dark-wood segments run above the body, and each later segment overwrites any
                // overlap with the shapes before it.
                p(10, 11, 3, 4, woodDk); p(13, 8, 12, 3, woodDk);
                p(25, 9, 14, 3, woodDk); p(39, 12, 5, 7, woodDk);
            }
            else if (gunId == "master_sword")
            {
                Color dark = new Color(0.24f, 0.36f, 0.82f), gold = new Color(0.98f, 0.82f, 0.24f);
                Color jewel = new Color(0.14f, 0.46f, 0.26f), steel = new Color(0.86f, 0.93f, 1.0f);
                Color blizzard = new Color(0.55f, 0.82f, 1.0f);
                p(6, 18, 4, 8, dark);
                p(10, 19, 10, 6, jewel);
                p(20, 10, 4, 24, dark);
                p(18, 8, 4, 6, dark);
                p(18, 30, 4, 6, dark);
                p(21, 20, 3, 4, gold);
                p(24, 18, 32, 8, steel);
                p(24, 21, 30, 2, blizzard);
                p(56, 20, 4, 4, steel);
            }
            else if (gunId == "harpoon_fish")
            {
                Color skin = new Color(0.75f, 0.84f, 0.94f), bar = new Color(0.2f, 0.32f, 0.52f);
                Color arrow = new Color(0.96f, 0.24f, 0.32f), tail = new Color(0.96f, 0.74f, 0.22f);
                p(8, 15, 6, 14, tail);
                p(14, 16, 24, 12, skin);
                p(16, 23, 20, 5, bar);
                p(22, 28, 8, 6, arrow);
                p(38, 20, 20, 4, arrow);
                p(32, 23, 3, 3, tail);
            }
            else
            {
                // Default sprite for null, the empty string and any id not matched above.
                Color stock = new Color(0.32f, 0.44f, 0.24f), wood = new Color(0.56f, 0.32f, 0.16f);
                Color dark = new Color(0.16f, 0.18f, 0.22f), red = new Color(0.92f, 0.22f, 0.18f);
                p(8, 19, 38, 8, stock);
                p(4, 17, 6, 12, dark);
                p(18, 18, 14, 10, wood);
                p(20, 11, 4, 7, dark);
                p(32, 12, 4, 6, wood);
                p(46, 17, 8, 12, stock);
                p(52, 19, 8, 8, red);
            }

            // Uses the same filtering as the PNG path so both kinds of icon render alike. Caching
            // here makes later calls for this id return this same texture.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(pix);
            tex.Apply();
            roundedTexCache[key] = tex;
            return tex;
        }
    }
}

/*
 * Procedurally paints a card illustration into a flat color buffer and turns it into a texture, so
 * a card needs only an id, title, archetype and rarity color to get art. Painting runs in layers,
 * each drawn over the last: an archetype-tinted background, a faceted grid pattern, light rays and
 * stars, one keyword-chosen central motif, then a frame and a rounded-corner mask. Every drawing
 * helper receives the same pixel array together with the shared W and H, so all layers write into
 * one buffer. The pattern is derived from a hash of the lowercase card id, so a given id produces
 * the same layout within a process.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using FishNet;
using FishNet.Managing;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class CardArtGenerator
        {
            /// <summary>
            /// Builds the whole image for one card and returns a new Texture2D each call; since
            /// Unity objects are not freed by the garbage collector, the texture lives until
            /// something destroys it.
            /// </summary>
            private static Texture2D GenerateArtForCard(CardDefinition card)
            {
                // One Color per pixel, indexed row by row as y * W + x, which is the flattened
                // layout Texture2D.SetPixels expects at the end.
                Color[] pixels = new Color[W * H];
                // The rarity color tints the grid shading, rays, star glows, frame and many
                // motifs, so cards of equal rarity share a palette.
                Color accent = card.RarityColor;

                // Null id or title becomes an empty string, so the Contains checks below simply
                // fail rather than throwing.
                string idLower = (card.Id ?? "").ToLower();
                string titleLower = (card.Title ?? "").ToLower();
                // Motif keywords are matched against id and title joined together, so a word in
                // either one selects a motif.
                string key = idLower + titleLower;

                // Default gradient pair; every branch of the archetype chain below assigns both
                // colors again.
                Color topArchetype = new Color(0.03f, 0.08f, 0.18f);
                Color btmArchetype = new Color(0.06f, 0.22f, 0.38f);

                // Archetype is compared with exact, case-sensitive equality; any other value, null
                // included, falls to the final else and gets its own teal pair.
                if (card.Archetype == "Combat") { topArchetype = new Color(0.09f, 0.04f, 0.06f); btmArchetype = new Color(0.24f, 0.07f, 0.10f); }
                else if (card.Archetype == "Angler") { topArchetype = new Color(0.03f, 0.08f, 0.18f); btmArchetype = new Color(0.06f, 0.22f, 0.38f); }
                else if (card.Archetype == "Economy") { topArchetype = new Color(0.11f, 0.08f, 0.03f); btmArchetype = new Color(0.28f, 0.19f, 0.05f); }
                else if (card.Archetype == "Cursed") { topArchetype = new Color(0.10f, 0.02f, 0.04f); btmArchetype = new Color(0.26f, 0.03f, 0.07f); }
                else if (card.Archetype == "Mystic") { topArchetype = new Color(0.09f, 0.04f, 0.18f); btmArchetype = new Color(0.22f, 0.10f, 0.38f); }
                else { topArchetype = new Color(0.04f, 0.11f, 0.18f); btmArchetype = new Color(0.09f, 0.24f, 0.34f); }

                // The background must be filled first because the grid pass below reads each
                // existing pixel and shifts it rather than overwriting it.
                FillAtmosphericBg(pixels, btmArchetype, topArchetype, accent);

                // Hash of the lowercase id only, so the title affects the motif but not the grid,
                // ray or star layout.
                int seed = Mathf.Abs((idLower).GetHashCode());
                // Cell size is 24, 30 or 36 pixels; for example seed % 3 == 2 gives 24 + 12 = 36.
                int gridSize = 24 + (seed % 3) * 6;
                for (int y = 0; y < H; y++)
                {
                    for (int x = 0; x < W; x++)
                    {
                        int cellX = x / gridSize;
                        int cellY = y / gridSize;
                        // Splits each square cell into two triangles along a diagonal: on cells
                        // where cellX + cellY + seed is even, the split runs along the
                        // anti-diagonal (local x + local y < gridSize); on odd cells it runs along
                        // the main diagonal (local x > local y). This alternation gives the
                        // faceted look.
                        bool primary = ((cellX + cellY + seed) % 2 == 0) ? ((x % gridSize) + (y % gridSize) < gridSize) : ((x % gridSize) > (y % gridSize));
                        // Mixes cell coordinates, triangle half and seed into a bucket from 0 to
                        // 12, so neighbouring facets usually get different shades.
                        int waveIdx = Mathf.Abs((cellX * 41 + cellY * 97 + (primary ? 19 : 61) + seed) % 13);
                        // Maps the bucket to a brightness shift from -0.096 (bucket 0) to +0.096
                        // (bucket 12); bucket 6 leaves the pixel unchanged.
                        float mod = (waveIdx - 6) * 0.016f;
                        // Same row-major index the buffer was sized for, so x and y must stay
                        // below W and H.
                        int i = y * W + x;
                        Color c = pixels[i];
                        // Each channel moves by mod scaled by 0.6 to 1.2 depending on the accent
                        // channel, then is clamped to 0..1; with accent.r = 1 and bucket 12, red
                        // rises by 0.096 * 1.2 = 0.1152. Alpha is forced to 1, so the grid pass
                        // leaves the image fully opaque.
                        pixels[i] = new Color(
                            Mathf.Clamp01(c.r + mod * (0.6f + accent.r * 0.6f)),
                            Mathf.Clamp01(c.g + mod * (0.6f + accent.g * 0.6f)),
                            Mathf.Clamp01(c.b + mod * (0.6f + accent.b * 0.6f)),
                            1f);
                    }
                }

                // Two to four rays, chosen by the same seed as the grid size.
                int rayCount = 2 + (seed % 3);
                for (int i = 0; i < rayCount; i++)
                {
                    // Each ray gets its own horizontal position from the seed times a per-ray
                    // factor, offset from 28 with a modulo-200 spread.
                    float baseX = 28f + (seed * (i + 2) * 43) % 200;
                    // The apex sits at y = H and the two base points at y = 0, so each ray is a
                    // thin triangle spanning the full height and widening toward row 0.
                    Vector2 p0 = new Vector2(baseX, H);
                    // The base widens with the ray index: ray 0 spans from baseX - 28 to baseX +
                    // 18 (46 px), ray 2 from baseX - 40 to baseX + 26 (66 px).
                    Vector2 p1 = new Vector2(baseX - 28f - (i * 6f), 0f);
                    Vector2 p2 = new Vector2(baseX + 18f + (i * 4f), 0f);
                    // Low alpha 0.14 keeps the rays faint over the grid.
                    DrawTriangle(pixels, W, H, p0, p1, p2, new Color(accent.r, accent.g, accent.b, 0.14f));
                }

                // Twelve stars at seed-derived positions inside fixed margins.
                for (int i = 0; i < 12; i++)
                {
                    float starX = 18f + (seed * (i + 3) * 37) % 220;
                    float starY = 14f + (seed * (i + 7) * 53) % 116;
                    // Radius cycles with i % 3 through 1.6, 2.5 and 3.4.
                    float r = 1.6f + (i % 3) * 0.9f;
                    // The glow is 3.8 times the core radius, for example 1.6 * 3.8 = 6.08, and is
                    // drawn before the core so the white dot stays on top.
                    DrawGlowCircle(pixels, W, H, starX, starY, r * 3.8f, new Color(accent.r, accent.g, accent.b, 0.25f));
                    DrawCircle(pixels, W, H, starX, starY, r, new Color(1f, 1f, 1f, 0.78f));
                }

                // Motif center is the middle of the buffer; every motif below is placed by fixed
                // offsets from here.
                float cx = (float)W / 2f;
                float cy = (float)H / 2f;

                // Motif selection is an if/else chain over the key, so only the first matching
                // branch draws; a card whose key holds both "frost" and "fire" gets the frost
                // motif. Keywords are plain substrings, so a short one such as "box" or "ward"
                // also matches inside longer words.
                if (key.Contains("cryo") || key.Contains("frost"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 58f, new Color(0.25f, 0.85f, 1f, 0.34f));
                    // Six spokes 60 degrees apart (PI / 3 each).
                    for (int s = 0; s < 6; s++)
                    {
                        float a = s * Mathf.PI / 3f;
                        // Each spoke runs 44 px from the center.
                        float ex = cx + Mathf.Cos(a) * 44f;
                        float ey = cy + Mathf.Sin(a) * 44f;
                        DrawLine(pixels, W, H, cx, cy, ex, ey, 4f, new Color(0.75f, 0.96f, 1f, 1f));
                        // Side branches start 26 px out along the spoke and leave it at plus and
                        // minus 0.6 radians, each 14 px long.
                        float bx = cx + Mathf.Cos(a) * 26f;
                        float by = cy + Mathf.Sin(a) * 26f;
                        DrawLine(pixels, W, H, bx, by, bx + Mathf.Cos(a + 0.6f) * 14f, by + Mathf.Sin(a + 0.6f) * 14f, 2.5f, new Color(0.55f, 0.9f, 1f));
                        DrawLine(pixels, W, H, bx, by, bx + Mathf.Cos(a - 0.6f) * 14f, by + Mathf.Sin(a - 0.6f) * 14f, 2.5f, new Color(0.55f, 0.9f, 1f));
                    }
                    // A small white star drawn last covers the point where all spokes meet.
                    DrawStar(pixels, W, H, cx, cy, 14f, 6f, 6, Color.white);
                }
                else if (key.Contains("tesla") || key.Contains("chain_arc"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 60f, new Color(0.35f, 0.78f, 1f, 0.36f));
                    // Three connected segments form a zigzag through (-28,+36), (+6,+6), (-12,-4)
                    // and (+28,-38) relative to center; the middle segment is white.
                    DrawLine(pixels, W, H, cx - 28f, cy + 36f, cx + 6f, cy + 6f, 6f, new Color(0.45f, 0.92f, 1f));
                    DrawLine(pixels, W, H, cx + 6f, cy + 6f, cx - 12f, cy - 4f, 6f, Color.white);
                    DrawLine(pixels, W, H, cx - 12f, cy - 4f, cx + 28f, cy - 38f, 6f, new Color(0.45f, 0.92f, 1f));
                    // Circles of radius 7 cap both free ends of the zigzag.
                    DrawCircle(pixels, W, H, cx - 28f, cy + 36f, 7f, new Color(0.75f, 0.96f, 1f));
                    DrawCircle(pixels, W, H, cx + 28f, cy - 38f, 7f, new Color(0.75f, 0.96f, 1f));
                }
                else if (key.Contains("vampiric_fang") || key.Contains("sanguine"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 56f, new Color(0.9f, 0.1f, 0.2f, 0.34f));
                    // Two mirrored tall triangles, each 16 px wide at their base and meeting a
                    // point 54 px away.
                    DrawTriangle(pixels, W, H, new Vector2(cx - 24f, cy + 28f), new Vector2(cx - 8f, cy + 28f), new Vector2(cx - 16f, cy - 26f), Color.white);
                    DrawTriangle(pixels, W, H, new Vector2(cx + 8f, cy + 28f), new Vector2(cx + 24f, cy + 28f), new Vector2(cx + 16f, cy - 26f), Color.white);
                    // Red drops sit just beyond the triangle tips at cy - 34, 8 px past the tips
                    // at cy - 26.
                    DrawCircle(pixels, W, H, cx - 16f, cy - 34f, 6f, new Color(0.95f, 0.14f, 0.22f));
                    DrawCircle(pixels, W, H, cx + 16f, cy - 34f, 6f, new Color(0.95f, 0.14f, 0.22f));
                }
                else if (key.Contains("chronos") || key.Contains("anchor"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 62f, new Color(0.85f, 0.65f, 1f, 0.34f));
                    // The gold disk of radius 34 is overdrawn by a dark disk of radius 27, leaving
                    // a 7 px rim, so the order of these two calls matters.
                    DrawCircle(pixels, W, H, cx, cy, 34f, new Color(0.95f, 0.8f, 0.28f));
                    DrawCircle(pixels, W, H, cx, cy, 27f, new Color(0.14f, 0.08f, 0.26f));
                    // Two hands of different length and width start at the exact center.
                    DrawLine(pixels, W, H, cx, cy, cx, cy + 20f, 3.5f, Color.white);
                    DrawLine(pixels, W, H, cx, cy, cx + 16f, cy - 8f, 3f, new Color(0.45f, 0.92f, 1f));
                    DrawLine(pixels, W, H, cx - 18f, cy - 36f, cx + 18f, cy - 36f, 4f, new Color(0.95f, 0.8f, 0.28f));
                }
                else if (key.Contains("volatile") || key.Contains("detonator"))
                {
                    // The larger orange star is drawn first and the smaller yellow one over it,
                    // then a white core, giving nested layers.
                    DrawGlowCircle(pixels, W, H, cx, cy, 64f, new Color(1f, 0.45f, 0.1f, 0.40f));
                    DrawStar(pixels, W, H, cx, cy, 42f, 18f, 8, new Color(1f, 0.38f, 0.08f));
                    DrawStar(pixels, W, H, cx, cy, 26f, 11f, 8, new Color(1f, 0.88f, 0.25f));
                    DrawCircle(pixels, W, H, cx, cy, 10f, Color.white);
                }
                else if (key.Contains("vortex") || key.Contains("tidal_pull"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 62f, new Color(0.28f, 0.50f, 1f, 0.35f));
                    // Eighteen segments approximate a spiral: radius shrinks linearly from 44 to 8
                    // while the angle advances to 3.5 * PI (1.75 turns). Segment 0 runs from
                    // radius 44 at angle 0 to radius 42 at about 0.611 radians.
                    for (int i = 0; i < 18; i++)
                    {
                        float t0 = (float)i / 18f;
                        float r0 = Mathf.Lerp(44f, 8f, t0);
                        float r1 = Mathf.Lerp(44f, 8f, (float)(i + 1) / 18f);
                        float a0 = t0 * Mathf.PI * 3.5f;
                        float a1 = ((float)(i + 1) / 18f) * Mathf.PI * 3.5f;
                        DrawLine(pixels, W, H,
                            cx + Mathf.Cos(a0) * r0,
                            cy + Mathf.Sin(a0) * r0,
                            cx + Mathf.Cos(a1) * r1,
                            cy + Mathf.Sin(a1) * r1,
                            4f, new Color(0.45f, 0.85f, 1f));
                    }
                    // The dark disk of radius 8 covers the inner end of the spiral, which finishes
                    // at exactly radius 8.
                    DrawCircle(pixels, W, H, cx, cy, 8f, new Color(0.08f, 0.04f, 0.18f));
                }
                else if (key.Contains("aegis") || key.Contains("shield") || key.Contains("ward") || key.Contains("carapace") ||
                         key.Contains("bastion") || key.Contains("exoskeleton") || key.Contains("deflector") ||
                         key.Contains("thorn") || key.Contains("urchin"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 62f, new Color(accent.r, accent.g, accent.b, 0.28f));
                    // The four wing lines are drawn before the shield so the shield body covers
                    // their inner ends.
                    DrawLine(pixels, W, H, cx - 26f, cy + 8f, cx - 72f, cy + 26f, 5f, new Color(0.95f, 0.96f, 1f, 0.85f));
                    DrawLine(pixels, W, H, cx - 28f, cy - 2f, cx - 64f, cy + 8f, 4f, new Color(0.85f, 0.90f, 0.98f, 0.65f));
                    DrawLine(pixels, W, H, cx + 26f, cy + 8f, cx + 72f, cy + 26f, 5f, new Color(0.95f, 0.96f, 1f, 0.85f));
                    DrawLine(pixels, W, H, cx + 28f, cy - 2f, cx + 64f, cy + 8f, 4f, new Color(0.85f, 0.90f, 0.98f, 0.65f));
                    // Outer dark triangle then a smaller, lighter triangle inset inside it form
                    // the shield face.
                    DrawTriangle(pixels, W, H, new Vector2(cx - 32f, cy + 32f), new Vector2(cx + 32f, cy + 32f), new Vector2(cx, cy - 42f), new Color(0.16f, 0.22f, 0.34f));
                    DrawTriangle(pixels, W, H, new Vector2(cx - 26f, cy + 26f), new Vector2(cx + 26f, cy + 26f), new Vector2(cx, cy - 34f), new Color(0.24f, 0.34f, 0.50f));
                    // Accent outlines trace the three edges of the outer triangle, reusing its
                    // exact vertices.
                    DrawLine(pixels, W, H, cx - 32f, cy + 32f, cx + 32f, cy + 32f, 4f, accent);
                    DrawLine(pixels, W, H, cx - 32f, cy + 32f, cx, cy - 42f, 4f, accent);
                    DrawLine(pixels, W, H, cx + 32f, cy + 32f, cx, cy - 42f, 4f, accent);
                    // The star and dot are placed 4 px off center, inside the shield face.
                    DrawStar(pixels, W, H, cx, cy + 4f, 14f, 6f, 4, Color.white);
                    DrawCircle(pixels, W, H, cx, cy + 4f, 6f, accent);
                }
                else if (key.Contains("wick") || key.Contains("pistol") || key.Contains("gunslinger") || 
                         key.Contains("quickdraw") || key.Contains("trigger") || key.Contains("cadence") || key.Contains("deft"))
                {
                    // This glow is offset right to (+44, +10), around where the star drawn below
                    // sits at (+40, +12).
                    DrawGlowCircle(pixels, W, H, cx + 44f, cy + 10f, 34f, new Color(1f, 0.72f, 0.20f, 0.35f));
                    // Shapes are layered back to front: grip, barrel, highlight, ring, then the
                    // star and streak.
                    DrawLine(pixels, W, H, cx - 38f, cy + 4f, cx - 48f, cy - 34f, 14f, new Color(0.18f, 0.20f, 0.26f));
                    DrawLine(pixels, W, H, cx - 42f, cy + 12f, cx + 30f, cy + 12f, 15f, new Color(0.75f, 0.80f, 0.88f));
                    DrawLine(pixels, W, H, cx - 40f, cy + 17f, cx + 28f, cy + 17f, 4f, Color.white);
                    DrawRing(pixels, W, H, cx - 22f, cy - 6f, 8f, 3f, new Color(0.60f, 0.65f, 0.75f));
                    DrawStar(pixels, W, H, cx + 40f, cy + 12f, 18f, 5f, 6, new Color(1f, 0.88f, 0.35f));
                    // The streak starts 12 px past the star center and ends in a small white dot
                    // at cx + 82.
                    DrawLine(pixels, W, H, cx + 52f, cy + 12f, cx + 82f, cy + 12f, 5f, accent);
                    DrawCircle(pixels, W, H, cx + 82f, cy + 12f, 3f, Color.white);
                }
                else if (key.Contains("sniper") || key.Contains("deadeye") || key.Contains("scope") || 
                         key.Contains("hollowpoint") || key.Contains("chamber") || key.Contains("bulletstorm"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 52f, new Color(accent.r, accent.g, accent.b, 0.24f));
                    // Two concentric rings of radius 42 and 24 in differing colors and widths.
                    DrawRing(pixels, W, H, cx, cy, 42f, 3f, accent);
                    DrawRing(pixels, W, H, cx, cy, 24f, 1.5f, new Color(0.85f, 0.92f, 1f, 0.8f));
                    // Four crosshair lines each stop 12 px short of the center, leaving a gap
                    // around the red dot of radius 5.
                    DrawLine(pixels, W, H, cx - 56f, cy, cx - 12f, cy, 2.5f, Color.white);
                    DrawLine(pixels, W, H, cx + 12f, cy, cx + 56f, cy, 2.5f, Color.white);
                    DrawLine(pixels, W, H, cx, cy - 54f, cx, cy - 12f, 2.5f, Color.white);
                    DrawLine(pixels, W, H, cx, cy + 12f, cx, cy + 54f, 2.5f, Color.white);
                    DrawCircle(pixels, W, H, cx, cy, 5f, new Color(1f, 0.25f, 0.25f));
                }
                else if (key.Contains("dragon") || key.Contains("fire") || key.Contains("flame"))
                {
                    // Glow is shifted 4 px down from center to sit behind the flame body.
                    DrawGlowCircle(pixels, W, H, cx, cy - 4f, 58f, new Color(1f, 0.45f, 0.10f, 0.35f));
                    // The main triangle, two side tongues and a yellow inner triangle are painted
                    // from largest to smallest so each lighter layer stays visible.
                    DrawTriangle(pixels, W, H, new Vector2(cx - 28f, cy - 28f), new Vector2(cx + 28f, cy - 28f), new Vector2(cx, cy + 46f), new Color(0.95f, 0.25f, 0.10f));
                    DrawTriangle(pixels, W, H, new Vector2(cx - 34f, cy - 12f), new Vector2(cx - 6f, cy - 28f), new Vector2(cx - 22f, cy + 28f), new Color(1f, 0.45f, 0.10f));
                    DrawTriangle(pixels, W, H, new Vector2(cx + 6f, cy - 28f), new Vector2(cx + 34f, cy - 12f), new Vector2(cx + 22f, cy + 28f), new Color(1f, 0.45f, 0.10f));
                    DrawTriangle(pixels, W, H, new Vector2(cx - 16f, cy - 24f), new Vector2(cx + 16f, cy - 24f), new Vector2(cx, cy + 24f), new Color(1f, 0.85f, 0.25f));
                    DrawCircle(pixels, W, H, cx, cy - 14f, 12f, new Color(1f, 0.96f, 0.75f));
                }
                else if (key.Contains("thunder") || key.Contains("surge") || key.Contains("caffeine") || 
                         key.Contains("adrenaline") || key.Contains("reflex"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 56f, new Color(accent.r, accent.g, accent.b, 0.32f));
                    // Thick accent zigzag in three segments; the white path below follows slightly
                    // inset points over it as a highlight.
                    DrawLine(pixels, W, H, cx + 16f, cy + 44f, cx - 18f, cy + 2f, 10f, accent);
                    DrawLine(pixels, W, H, cx - 18f, cy + 2f, cx + 14f, cy + 2f, 10f, accent);
                    DrawLine(pixels, W, H, cx + 14f, cy + 2f, cx - 16f, cy - 44f, 10f, accent);
                    DrawLine(pixels, W, H, cx + 14f, cy + 40f, cx - 14f, cy + 4f, 4f, Color.white);
                    DrawLine(pixels, W, H, cx - 14f, cy + 4f, cx + 10f, cy + 4f, 4f, Color.white);
                    DrawLine(pixels, W, H, cx + 10f, cy + 4f, cx - 14f, cy - 40f, 4f, Color.white);
                }
                else if (key.Contains("blade") || key.Contains("cleaver") || key.Contains("sword") || 
                         key.Contains("melee") || key.Contains("gladiator") || key.Contains("jab") || key.Contains("avatar"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 54f, new Color(accent.r, accent.g, accent.b, 0.26f));
                    // Arc drawn first so the blade passes over it.
                    DrawArc(pixels, W, H, cx, cy, 46f, -35f, 115f, 5f, accent);
                    // Blade is a 9 px diagonal with a 3 px white highlight laid along it.
                    DrawLine(pixels, W, H, cx - 36f, cy - 36f, cx + 44f, cy + 44f, 9f, new Color(0.86f, 0.92f, 0.98f));
                    DrawLine(pixels, W, H, cx - 34f, cy - 34f, cx + 44f, cy + 44f, 3f, Color.white);
                    // The crossguard runs perpendicular to the blade across the point (-26,-26);
                    // the handle continues the blade diagonal to (-48,-48), where the pommel
                    // circle sits.
                    DrawLine(pixels, W, H, cx - 38f, cy - 14f, cx - 14f, cy - 38f, 6f, new Color(0.96f, 0.78f, 0.24f));
                    DrawLine(pixels, W, H, cx - 32f, cy - 32f, cx - 48f, cy - 48f, 6f, new Color(0.35f, 0.22f, 0.14f));
                    DrawCircle(pixels, W, H, cx - 49f, cy - 49f, 5f, new Color(0.96f, 0.78f, 0.24f));
                }
                else if (key.Contains("viking") || key.Contains("berserker") || key.Contains("brawler") || 
                         key.Contains("knuckle") || key.Contains("trench") || key.Contains("harpoon"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 54f, new Color(accent.r, accent.g, accent.b, 0.28f));
                    // Haft line first, then two blade triangles over its upper end, then an accent
                    // arc centered near the blades.
                    DrawLine(pixels, W, H, cx - 40f, cy - 42f, cx + 28f, cy + 36f, 7f, new Color(0.55f, 0.36f, 0.20f));
                    DrawTriangle(pixels, W, H, new Vector2(cx + 6f, cy + 16f), new Vector2(cx + 46f, cy + 38f), new Vector2(cx + 38f, cy - 10f), new Color(0.82f, 0.88f, 0.95f));
                    DrawTriangle(pixels, W, H, new Vector2(cx + 12f, cy + 20f), new Vector2(cx - 26f, cy + 42f), new Vector2(cx - 16f, cy - 4f), new Color(0.70f, 0.76f, 0.85f));
                    DrawArc(pixels, W, H, cx + 22f, cy + 16f, 32f, -45f, 65f, 3.5f, accent);
                }
                else if (key.Contains("faustian") || key.Contains("cursed") || key.Contains("skull") || 
                         key.Contains("blood") || key.Contains("vampiric"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 56f, new Color(0.95f, 0.12f, 0.18f, 0.32f));
                    // Cranium is built from four overlapping bone-colored circles; eye sockets,
                    // red pupils and the nose are painted afterwards so they show on top.
                    DrawCircle(pixels, W, H, cx, cy + 8f, 28f, new Color(0.88f, 0.86f, 0.82f));
                    DrawCircle(pixels, W, H, cx - 10f, cy - 18f, 10f, new Color(0.88f, 0.86f, 0.82f));
                    DrawCircle(pixels, W, H, cx + 10f, cy - 18f, 10f, new Color(0.88f, 0.86f, 0.82f));
                    DrawCircle(pixels, W, H, cx, cy - 20f, 12f, new Color(0.88f, 0.86f, 0.82f));
                    DrawCircle(pixels, W, H, cx - 11f, cy + 8f, 7f, new Color(0.08f, 0.02f, 0.04f));
                    DrawCircle(pixels, W, H, cx + 11f, cy + 8f, 7f, new Color(0.08f, 0.02f, 0.04f));
                    DrawCircle(pixels, W, H, cx - 11f, cy + 8f, 3.5f, new Color(1f, 0.2f, 0.25f));
                    DrawCircle(pixels, W, H, cx + 11f, cy + 8f, 3.5f, new Color(1f, 0.2f, 0.25f));
                    DrawTriangle(pixels, W, H, new Vector2(cx - 4f, cy - 6f), new Vector2(cx + 4f, cy - 6f), new Vector2(cx, cy + 2f), new Color(0.08f, 0.02f, 0.04f));
                }
                else if (key.Contains("pandora") || key.Contains("box") || key.Contains("chest"))
                {
                    // Glow sits 12 px toward larger y from center, behind the two light beams.
                    DrawGlowCircle(pixels, W, H, cx, cy + 12f, 64f, new Color(accent.r, accent.g, accent.b, 0.38f));
                    // Two translucent (alpha 0.35) triangles share a base from cx - 18 to cx + 18
                    // and fan outward; the box drawn next covers their narrow end.
                    DrawTriangle(pixels, W, H, new Vector2(cx - 18f, cy + 4f), new Vector2(cx + 18f, cy + 4f), new Vector2(cx - 46f, cy + 62f), new Color(1f, 0.92f, 0.45f, 0.35f));
                    DrawTriangle(pixels, W, H, new Vector2(cx - 18f, cy + 4f), new Vector2(cx + 18f, cy + 4f), new Vector2(cx + 46f, cy + 62f), new Color(1f, 0.92f, 0.45f, 0.35f));
                    // Body rectangle starts at cx - 34 with width 68, so it is centered on cx; the
                    // border uses identical bounds and radius to outline it.
                    DrawRoundedRect(pixels, W, H, cx - 34f, cy - 32f, 68f, 36f, 6f, new Color(0.45f, 0.24f, 0.12f));
                    DrawRoundedRectBorder(pixels, W, H, cx - 34f, cy - 32f, 68f, 36f, 6f, 3f, new Color(0.96f, 0.78f, 0.22f));
                    // A 72 px band, 4 px wider than the body on each side, is drawn at cy + 4
                    // across the body's edge.
                    DrawRoundedRect(pixels, W, H, cx - 36f, cy + 4f, 72f, 14f, 4f, new Color(0.96f, 0.78f, 0.22f));
                    DrawCircle(pixels, W, H, cx, cy - 2f, 6f, Color.white);
                }
                else if (key.Contains("astral") || key.Contains("shard") || key.Contains("alchemist") || key.Contains("spark"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 58f, new Color(accent.r, accent.g, accent.b, 0.38f));
                    // Two triangles share a 48 px base on the center line and point 50 px in
                    // opposite directions.
                    DrawTriangle(pixels, W, H, new Vector2(cx - 24f, cy), new Vector2(cx + 24f, cy), new Vector2(cx, cy + 50f), accent);
                    // Color.Lerp toward black by 0.35 keeps 65% of each accent channel; an accent
                    // of (1, 0.5, 0) becomes (0.65, 0.325, 0).
                    DrawTriangle(pixels, W, H, new Vector2(cx - 24f, cy), new Vector2(cx + 24f, cy), new Vector2(cx, cy - 50f), Color.Lerp(accent, Color.black, 0.35f));
                    // A narrow white triangle inside the accent half acts as a highlight.
                    DrawTriangle(pixels, W, H, new Vector2(cx - 10f, cy), new Vector2(cx + 10f, cy), new Vector2(cx, cy + 44f), Color.white);
                    DrawStar(pixels, W, H, cx + 30f, cy + 28f, 10f, 4f, 4, Color.white);
                    DrawStar(pixels, W, H, cx - 32f, cy - 22f, 8f, 3f, 4, Color.white);
                }
                else if (key.Contains("sovereign") || key.Contains("king") || key.Contains("tycoon") || key.Contains("trophy"))
                {
                    // Local gold replaces the accent for this motif, so it looks the same at every
                    // rarity.
                    Color gold = new Color(1f, 0.82f, 0.22f);
                    DrawGlowCircle(pixels, W, H, cx, cy, 58f, new Color(gold.r, gold.g, gold.b, 0.32f));
                    // Three triangles hang from the band line at cy - 22; their far tips at
                    // (-46,+28), (0,+38) and (+46,+28) get the white circles below.
                    DrawTriangle(pixels, W, H, new Vector2(cx - 42f, cy - 22f), new Vector2(cx - 10f, cy - 22f), new Vector2(cx - 46f, cy + 28f), gold);
                    DrawTriangle(pixels, W, H, new Vector2(cx + 10f, cy - 22f), new Vector2(cx + 42f, cy - 22f), new Vector2(cx + 46f, cy + 28f), gold);
                    DrawTriangle(pixels, W, H, new Vector2(cx - 24f, cy - 22f), new Vector2(cx + 24f, cy - 22f), new Vector2(cx, cy + 38f), new Color(1f, 0.9f, 0.42f));
                    // Band rectangle starts at cx - 42 with width 84, so it is centered on cx.
                    DrawRoundedRect(pixels, W, H, cx - 42f, cy - 30f, 84f, 16f, 4f, gold);
                    DrawCircle(pixels, W, H, cx, cy - 22f, 5f, new Color(0.95f, 0.2f, 0.25f));
                    DrawCircle(pixels, W, H, cx - 46f, cy + 28f, 5f, Color.white);
                    DrawCircle(pixels, W, H, cx, cy + 38f, 6f, Color.white);
                    DrawCircle(pixels, W, H, cx + 46f, cy + 28f, 5f, Color.white);
                }
                else if (card.Archetype == "Economy" || key.Contains("coin") || key.Contains("midas") || 
                         key.Contains("bounty") || key.Contains("gilded") || key.Contains("scavenger") || key.Contains("lint"))
                {
                    Color gold = new Color(1f, 0.82f, 0.20f);
                    DrawGlowCircle(pixels, W, H, cx, cy, 54f, new Color(1f, 0.82f, 0.2f, 0.28f));
                    // Back coin is darker and offset; the front coin overlaps it, each outlined by
                    // a ring with the same center and radius.
                    DrawCircle(pixels, W, H, cx - 18f, cy - 6f, 26f, new Color(0.8f, 0.58f, 0.12f));
                    DrawRing(pixels, W, H, cx - 18f, cy - 6f, 26f, 2.5f, new Color(0.3f, 0.2f, 0.05f));
                    DrawCircle(pixels, W, H, cx + 14f, cy + 6f, 28f, gold);
                    DrawRing(pixels, W, H, cx + 14f, cy + 6f, 28f, 2.5f, new Color(0.3f, 0.2f, 0.05f));
                    // Inner disk of radius 20 on the front coin leaves an 8 px outer band visible.
                    DrawCircle(pixels, W, H, cx + 14f, cy + 6f, 20f, new Color(1f, 0.92f, 0.48f));
                    DrawLine(pixels, W, H, cx + 14f, cy - 10f, cx + 14f, cy + 22f, 4.5f, new Color(0.42f, 0.28f, 0.06f));
                    DrawStar(pixels, W, H, cx + 38f, cy + 28f, 10f, 3.5f, 4, Color.white);
                }
                else if (key.Contains("stride") || key.Contains("zephyr") || key.Contains("spring") || key.Contains("slick") || key.Contains("ghost"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy, 52f, new Color(accent.r, accent.g, accent.b, 0.28f));
                    // Three horizontal streaks trail to the left, alternating translucent white
                    // and accent, then three diagonal lines and two rounded rectangles are painted
                    // to the right of them.
                    DrawLine(pixels, W, H, cx - 68f, cy + 16f, cx - 26f, cy + 16f, 3f, new Color(1f, 1f, 1f, 0.65f));
                    DrawLine(pixels, W, H, cx - 76f, cy, cx - 30f, cy, 3f, accent);
                    DrawLine(pixels, W, H, cx - 64f, cy - 16f, cx - 24f, cy - 16f, 3f, new Color(1f, 1f, 1f, 0.65f));
                    DrawLine(pixels, W, H, cx - 6f, cy + 6f, cx + 44f, cy + 32f, 6f, Color.white);
                    DrawLine(pixels, W, H, cx - 6f, cy - 4f, cx + 36f, cy + 14f, 5f, accent);
                    DrawLine(pixels, W, H, cx - 6f, cy - 14f, cx + 26f, cy - 4f, 4f, new Color(0.8f, 0.9f, 1f));
                    DrawRoundedRect(pixels, W, H, cx - 18f, cy - 26f, 22f, 42f, 5f, accent);
                    DrawRoundedRect(pixels, W, H, cx - 18f, cy - 30f, 40f, 14f, 5f, Color.white);
                }
                else if (key.Contains("heart") || key.Contains("vigor") || key.Contains("ribs") || key.Contains("wind") || key.Contains("lunch") || key.Contains("broth") || key.Contains("fleece"))
                {
                    Color red = new Color(0.96f, 0.24f, 0.36f);
                    DrawGlowCircle(pixels, W, H, cx, cy, 54f, new Color(0.96f, 0.24f, 0.36f, 0.30f));
                    // Two circles and a downward triangle form the heart; their shared red keeps
                    // the seams invisible.
                    DrawCircle(pixels, W, H, cx - 15f, cy + 10f, 18f, red);
                    DrawCircle(pixels, W, H, cx + 15f, cy + 10f, 18f, red);
                    DrawTriangle(pixels, W, H, new Vector2(cx - 32f, cy + 4f), new Vector2(cx + 32f, cy + 4f), new Vector2(cx, cy - 36f), red);
                    // Five white segments join end to end into a pulse line running from cx - 28
                    // to cx + 28.
                    DrawLine(pixels, W, H, cx - 28f, cy, cx - 12f, cy, 3f, Color.white);
                    DrawLine(pixels, W, H, cx - 12f, cy, cx - 4f, cy + 16f, 3f, Color.white);
                    DrawLine(pixels, W, H, cx - 4f, cy + 16f, cx + 6f, cy - 14f, 3f, Color.white);
                    DrawLine(pixels, W, H, cx + 6f, cy - 14f, cx + 14f, cy, 3f, Color.white);
                    DrawLine(pixels, W, H, cx + 14f, cy, cx + 28f, cy, 3f, Color.white);
                }
                else if (key.Contains("lantern"))
                {
                    DrawGlowCircle(pixels, W, H, cx, cy - 4f, 60f, new Color(1f, 0.85f, 0.30f, 0.38f));
                    // Handle line first, then the dark body over its lower end, then two
                    // concentric light disks inside the body.
                    DrawLine(pixels, W, H, cx, cy + 48f, cx, cy + 22f, 3f, new Color(0.7f, 0.78f, 0.88f));
                    DrawRoundedRect(pixels, W, H, cx - 18f, cy - 26f, 36f, 44f, 6f, new Color(0.18f, 0.24f, 0.34f));
                    DrawCircle(pixels, W, H, cx, cy - 4f, 14f, new Color(1f, 0.92f, 0.45f));
                    DrawCircle(pixels, W, H, cx, cy - 4f, 7f, Color.white);
                }
                else
                {
                    // Fallback motif for any key matching no branch above.
                    DrawGlowCircle(pixels, W, H, cx, cy, 56f, new Color(accent.r, accent.g, accent.b, 0.25f));
                    // Loop values 20, 38 and 56 give three rings; the next value, 74, exceeds 56
                    // and ends the loop.
                    for (int i = 20; i <= 56; i += 18)
                    {
                        DrawRing(pixels, W, H, cx, cy, i, 1.8f, new Color(0.35f, 0.82f, 1f, 0.35f));
                    }
                    // The arc's left endpoint meets the top of the vertical line at (cx - 20, cy -
                    // 6), and the arc's right end at cx + 28 carries a small star.
                    DrawArc(pixels, W, H, cx + 4f, cy - 6f, 24f, 180f, 360f, 5.5f, accent);
                    DrawLine(pixels, W, H, cx - 20f, cy - 6f, cx - 20f, cy + 36f, 5.5f, accent);
                    DrawLine(pixels, W, H, cx + 28f, cy - 6f, cx + 20f, cy + 6f, 4.5f, Color.white);
                    DrawCircle(pixels, W, H, cx - 20f, cy + 38f, 5f, Color.white);
                    DrawStar(pixels, W, H, cx + 28f, cy - 6f, 8f, 3f, 4, Color.white);
                }

                // Outer accent frame uses a 10 px corner radius, matching the mask radius below,
                // drawn over fixed 256 by 144 bounds.
                DrawRoundedRectBorder(pixels, W, H, 0f, 0f, 256f, 144f, 10f, 2.5f, new Color(accent.r, accent.g, accent.b, 0.90f));
                // Inner dark frame is inset by the outer frame's 2.5 px width on each side (256 -
                // 5 = 251, 144 - 5 = 139) with a smaller 8 px radius.
                DrawRoundedRectBorder(pixels, W, H, 2.5f, 2.5f, 251f, 139f, 8f, 1.2f, new Color(0f, 0f, 0f, 0.70f));

                // The mask runs after every drawing step so the corners are cut from all layers,
                // frame included.
                ApplyRoundedMask(pixels, W, H, 10f);

                // RGBA32 with mipmaps off; clamp wrapping keeps bilinear sampling at the edges
                // from blending in the opposite side.
                Texture2D t = new Texture2D(W, H, TextureFormat.RGBA32, false);
                t.filterMode = FilterMode.Bilinear;
                t.wrapMode = TextureWrapMode.Clamp;
                // SetPixels only fills the CPU-side copy; Apply uploads it, and without that call
                // the texture would not show the painted pixels.
                t.SetPixels(pixels);
                t.Apply();
                return t;
            }
        }
    }
}

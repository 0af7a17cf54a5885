/*
 * Draws card artwork, builds cached procedural textures for the UI, spawns short-lived visual
 * effects, and runs a temporary cobblestone block building tool, plus a few tier and mana helpers.
 * Card art comes from a per-card base64 image when one exists, otherwise from a shared sheet on
 * which the index map places each card in a 3×3 grid. Every decoded or generated texture is cached
 * in a static field, so the work happens once per texture. Both the translucent preview cube and
 * real placement go through TryGetCobbleBuildCell, so they always agree on the target cell.
 * SpawnCobblestoneBlockAt plays audio, resets the place timer and may broadcast only when its
 * broadcast flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Connection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // ── Card sheet art: index map (card id → sheet file + position) ──
        static void EnsureCardArtIndexMap()
        {
            // The map is built on the first call and reused after that.
            if (cardArtIndexMap != null)
                return;
            // Each value is a position across all sheets; DrawCustomCardArtwork splits it by 9
            // into a sheet and a cell. For example, muramasa_katana at 80 falls on sheet 8, cell
            // 8. A card id that is not in this map gets no sheet art.
            cardArtIndexMap = new Dictionary<string, int>
            {
                ["swift_stride"] = 0, ["patience_angler"] = 1, ["sturdy_grip"] = 2, ["scavengers_eye"] = 3,
                ["novice_brawler"] = 4, ["gunslingers_cadence"] = 5, ["slick_coating"] = 6, ["warm_broth"] = 7,
                ["copper_sinker"] = 8, ["pocket_lint_charm"] = 9, ["thick_fleece"] = 10, ["tension_wire"] = 11,
                ["point_blank_jab"] = 12, ["steady_breath"] = 13, ["quick_reflexes"] = 14, ["fishermans_lunch"] = 15,
                ["rusty_cleaver"] = 16, ["bait_hoarder"] = 17, ["glinting_coin"] = 18, ["alchemists_spark"] = 19,
                ["titans_spool"] = 20, ["sirens_lure"] = 21, ["springloaded_soles"] = 22, ["gluttonous_fisher"] = 23,
                ["kings_bounty"] = 24, ["brawlers_heavy_knuckle"] = 25, ["hair_trigger"] = 26, ["iron_ribs"] = 27,
                ["adrenaline_rush"] = 28, ["barbed_gaff"] = 29, ["high_pressure_chamber"] = 30, ["deep_sea_lantern"] = 31,
                ["gilded_netting"] = 32, ["second_wind"] = 33, ["trench_raider"] = 34, ["lead_spool"] = 35,
                ["deft_hands"] = 36, ["vigor_tonic"] = 37, ["bounty_hunters_badge"] = 38, ["astral_shard"] = 39,
                ["melee_warrior"] = 40, ["gunslinger_quickdraw"] = 41, ["titanium_deflector"] = 42, ["ironscale_ward"] = 43,
                ["blade_dancer"] = 44, ["bloodpact_harpoon"] = 45, ["vampiric_hook"] = 46, ["berserkers_drag"] = 47,
                ["high_caliber_hollowpoints"] = 48, ["rampart_shield"] = 49, ["mantis_reflexes"] = 50, ["trophy_hunters_scope"] = 51,
                ["abyssal_magnet"] = 52, ["golden_touch"] = 53, ["zephyr_strider"] = 54, ["gladiators_resolve"] = 55,
                ["faustian_bargain"] = 56, ["pandoras_mystery_box"] = 57, ["deadeye_sniper"] = 58, ["viking_berserker"] = 59,
                ["berserker_brawler"] = 60, ["bulletstorm_overclock"] = 61, ["juggernaut_carapace"] = 62, ["ghost_angler"] = 63,
                ["caffeine_overdrive"] = 64, ["colossal_lure"] = 65, ["dragons_breath_shotgun"] = 66, ["thunderstrike_hammer"] = 67,
                ["poseidons_surge"] = 68, ["diamondback_exoskeleton"] = 69, ["aegis_soulbound"] = 70, ["john_wick_pistol"] = 71,
                ["abyssal_sovereign"] = 72, ["trophy_tycoon"] = 73, ["avatar_of_war"] = 74, ["quickdraw_holster"] = 75,
                ["sleight_of_hand"] = 76, ["whirlwind_edge"] = 77, ["tempest_bladework"] = 78, ["glass_cannon"] = 79,
                ["muramasa_katana"] = 80
            };
        }
        /// <summary>
        /// Returns true only when something was drawn. False means nothing was drawn, because the
        /// card was null, had no art entry, or its image failed to load.
        /// </summary>
        static bool DrawCustomCardArtwork(Rect artRect, CardDefinition card)
        {
            if (card == null)
                return false;
            // A per-card image takes priority over the shared sheet.
            if (singleCardArtB64.TryGetValue(card.Id, out string b64))
            {
                // Decodes only when there is no cached texture or the cached one has been
                // destroyed, which Unity reports as null.
                if (!singleCardArtTex.TryGetValue(card.Id, out Texture2D stex) || stex == null)
                {
                    try
                    {
                        byte[] raw = Convert.FromBase64String(b64);
                        // The 2×2 size is only a starting size; LoadImage resizes the texture to
                        // the decoded image.
                        stex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        stex.filterMode = FilterMode.Bilinear;
                        stex.wrapMode = TextureWrapMode.Clamp;
                        // ImageConversion is found by reflection and LoadImage is invoked with
                        // markNonReadable set to false. The texture is cached only when that call
                        // returns true.
                        Type ict = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                        if (ict != null)
                        {
                            MethodInfo loadM = ict.GetMethod("LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                            if (loadM != null && (bool)loadM.Invoke(null, new object[] { stex, raw, false }))
                                singleCardArtTex[card.Id] = stex;
                        }
                        // A texture that never made it into the cache is destroyed so it does not
                        // linger. Because nothing is cached after a failed decode, the decode is
                        // tried again on each later call. Execution then falls through to the
                        // sheet art.
                        if (!singleCardArtTex.TryGetValue(card.Id, out Texture2D loaded) || loaded != stex)
                        {
                            UnityEngine.Object.Destroy(stex);
                            stex = null;
                        }
                    }
                    catch { stex = null; }
                }
                if (stex != null)
                {
                    GUI.DrawTexture(artRect, stex, ScaleMode.ScaleAndCrop, true);
                    return true;
                }
            }
            // This is the fallback path to the shared sheets.
            EnsureCardArtIndexMap();
            if (!cardArtIndexMap.TryGetValue(card.Id, out int idx))
                return false;
            // Each sheet holds 9 cells, so the quotient picks the sheet and the remainder picks
            // the cell within it.
            int sheetIdx = idx / 9;
            int localIdx = idx % 9;
            // Guards against an index that points past the available sheet strings.
            if (sheetIdx < 0 || sheetIdx >= CARD_ART_SHEET_B64.Length)
                return false;
            // Each sheet is decoded once. A failed load leaves the slot null, so the load is
            // retried on the next call. An exception returns false straight away.
            if (cardArtSheets[sheetIdx] == null)
            {
                try
                {
                    byte[] raw = Convert.FromBase64String(CARD_ART_SHEET_B64[sheetIdx]);
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    tex.filterMode = FilterMode.Bilinear;
                    tex.wrapMode = TextureWrapMode.Clamp;
                    Type ict = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                    if (ict != null)
                    {
                        MethodInfo loadM = ict.GetMethod("LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                        if (loadM != null && (bool)loadM.Invoke(null, new object[] { tex, raw, false }))
                            cardArtSheets[sheetIdx] = tex;
                    }
                    // Destroys the temporary texture whenever it was not stored in the slot.
                    if (cardArtSheets[sheetIdx] != tex) UnityEngine.Object.Destroy(tex);
                }
                catch { return false; }
            }
            Texture2D sheet = cardArtSheets[sheetIdx];
            if (sheet == null)
                return false;
            // The cell is laid out row by row in a 3×3 grid. For example, localIdx 5 gives col 2
            // and row 1.
            int col = localIdx % 3;
            int row = localIdx / 3;
            float cellW = 1f / 3f;
            // Trims 0.012 of UV space from each horizontal edge of the cell so that sampling stays
            // inside the cell.
            float inset = 0.012f;
            float tileCellW = cellW - 2f * inset;
            float artAspect = artRect.width / Mathf.Max(1f, artRect.height);
            float texU = col * cellW + inset;
            // Height is width divided by the target aspect, so the UV slice has the same shape as
            // artRect. It is capped at the cell's inset height, and the aspect is floored at 0.5.
            // For example, a 200×100 rect gives aspect 2 and a height of 0.3093/2 ≈ 0.155. A tall
            // rect with aspect 0.5 would give 0.619, which is capped to 0.3093.
            float texHeight = Mathf.Min(cellW - 0.024f, tileCellW / Mathf.Max(0.5f, artAspect));
            // UV space starts at the bottom, so row 0, the top row of the grid, begins at v = 2/3.
            float cellBottomV = (2 - row) * cellW;
            // Centres the slice vertically in its cell. For row 0 with a height of 0.155, v =
            // 0.667 + (0.333 − 0.155) × 0.5 ≈ 0.756.
            float texV = cellBottomV + (cellW - texHeight) * 0.5f;
            Rect uvRect = new Rect(texU, texV, tileCellW, texHeight);
            GUI.DrawTextureWithTexCoords(artRect, sheet, uvRect, true);
            return true;
        }
        /// <summary>
        /// The logo is decoded once and cached. On failure the method returns null and caches
        /// nothing, so the next call tries again.
        /// </summary>
        static Texture2D GetReelboundLogoBannerTex()
        {
            if (reelboundLogoBannerTex != null)
                return reelboundLogoBannerTex;
            try
            {
                byte[] raw = Convert.FromBase64String(REELBOUND_LOGO_B64);
                Texture2D logoTex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                Type converter = null;
                // Searches every loaded assembly for ImageConversion instead of naming the module
                // assembly.
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    converter = asm.GetType("UnityEngine.ImageConversion");
                    if (converter != null)
                        break;
                }
                if (converter != null)
                {
                    var loadMethod = converter.GetMethod("LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                    // markNonReadable is true here, so Unity releases the CPU-side copy of the
                    // pixels after upload.
                    if (loadMethod != null && (bool)loadMethod.Invoke(null, new object[] { logoTex, raw, true }))
                    {
                        logoTex.filterMode = FilterMode.Bilinear;
                        logoTex.wrapMode = TextureWrapMode.Clamp;
                        reelboundLogoBannerTex = logoTex;
                        return logoTex;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Paints a 64×64 emblem pixel by pixel on the first call and caches the result.
        /// </summary>
        static Texture2D GetReelboundEmblemTex()
        {
            if (reelboundEmblemTex != null)
                return reelboundEmblemTex;

            int s = 64;
            Texture2D tex2d = new Texture2D(s, s, TextureFormat.RGBA32, false);
            Color[] pixN = new Color[s * s];
            for (int i = 0; i < pixN.Length; i++)
                pixN[i] = Color.clear;

            // The centre is at 32, and each pixel is measured from its own centre, hence the +0.5.
            float cx = s * 0.5f;
            for (int py = 0; py < s; py++)
            {
                for (int px = 0; px < s; px++)
                {
                    float dx = px + 0.5f - cx;
                    float dy = py + 0.5f - cx;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Pixels beyond radius 29 stay transparent. A dark ring covers 25.5–29, a gold
                    // ring covers 22.5–25.5, and the disc inside is filled.
                    if (dist > 29f)
                        continue;
                    if (dist >= 25.5f)
                        pixN[py * s + px] = new Color(0.08f, 0.06f, 0.05f, 1f);
                    else if (dist >= 22.5f)
                        pixN[py * s + px] = new Color(0.98f, 0.76f, 0.16f, 1f);
                    else
                    {
                        // A sine curve around dy ≈ −2 splits the disc into two regions, and each
                        // region gets its own pair of blues. The band test alternates shades on an
                        // 8-pixel checker pattern.
                        bool waterLower = dy < (Mathf.Sin((px - 10) * 0.22f) * 5f - 2f);
                        bool band = ((px / 8) + (py / 8)) % 2 == 0;
                        Color bc = waterLower
                            ? (band ? new Color(0.14f, 0.58f, 0.94f, 1f) : new Color(0.10f, 0.46f, 0.82f, 1f))
                            : (band ? new Color(0.62f, 0.90f, 1f, 1f) : new Color(0.42f, 0.80f, 0.98f, 1f));
                        pixN[py * s + px] = bc;
                    }
                }
            }

            // Stamps 43 dots of 5×5 pixels along an arc from 190° to 358° in 4° steps. The arc has
            // radius 9 around a point 4 pixels below the centre. Each dot has a light core where
            // ox²+oy² ≤ 2 and a dark edge. The bounds check keeps stamps inside the texture.
            for (int ang = 190; ang <= 360; ang += 4)
            {
                float rad = ang * Mathf.Deg2Rad;
                int fx0 = Mathf.RoundToInt(cx + Mathf.Cos(rad) * 9f);
                int fy0 = Mathf.RoundToInt(cx - 4f + Mathf.Sin(rad) * 9f);
                for (int oy = -2; oy <= 2; oy++)
                {
                    for (int ox = -2; ox <= 2; ox++)
                    {
                        int x = fx0 + ox;
                        int y = fy0 + oy;
                        if (x >= 0 && x < s && y >= 0 && y < s)
                        {
                            bool core = ox * ox + oy * oy <= 2;
                            pixN[y * s + x] = core ? new Color(1f, 0.92f, 0.45f, 1f) : new Color(0.10f, 0.08f, 0.06f, 1f);
                        }
                    }
                }
            }

            // Draws a vertical bar 5 pixels wide at x = 41, from y = 28 to y = 46, with a 3-pixel
            // light core. Because it is drawn after the arc, it overwrites any pixels they share.
            for (int vy = (int)cx - 4; vy <= (int)cx + 14; vy++)
            {
                int vx = (int)cx + 9;
                for (int ox = -2; ox <= 2; ox++)
                {
                    int x = vx + ox;
                    if (vy >= 0 && vy < s && x >= 0 && x < s)
                        pixN[vy * s + x] = Mathf.Abs(ox) <= 1 ? new Color(1f, 0.92f, 0.45f, 1f) : new Color(0.10f, 0.08f, 0.06f, 1f);
                }
            }

            tex2d.filterMode = FilterMode.Bilinear;
            tex2d.wrapMode = TextureWrapMode.Clamp;
            // Apply uploads the pixel array to the GPU; without it, SetPixels would have no
            // visible effect.
            tex2d.SetPixels(pixN);
            tex2d.Apply();
            reelboundEmblemTex = tex2d;
            return tex2d;
        }
        /// <summary>
        /// Builds a 32×32 white texture whose alpha falls off with distance from the centre. Alpha
        /// is (1−d)², scaled by 0.88 outside d = 0.35. For example, d = 0.5 gives 0.25 × 0.88 =
        /// 0.22, and anything past the inscribed circle is fully transparent.
        /// </summary>
        static Texture2D GetParticleGlowTex()
        {
            if (particleGlowTex != null)
                return particleGlowTex;
            int sz = 32;
            Texture2D tex = new Texture2D(sz, sz, TextureFormat.ARGB32, false);
            Color[] pixels = new Color[sz * sz];
            float cx = sz * 0.5f;
            for (int y = 0; y < sz; y++)
            {
                for (int x = 0; x < sz; x++)
                {
                    float nx = (x + 0.5f - cx) / cx;
                    float ny = (y + 0.5f - cx) / cx;
                    float d = Mathf.Sqrt(nx * nx + ny * ny);
                    float a = Mathf.Clamp01(1f - d);
                    a = a * a * (d < 0.35f ? 1f : 0.88f);
                    pixels[y * sz + x] = new Color(1f, 1f, 1f, a);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            particleGlowTex = tex;
            return tex;
        }

        /// <summary>
        /// Adds count particles to targetList, or to borderParticles when targetList is null. Each
        /// particle starts on a random edge of r and moves outward from it. No particles are added
        /// once the list holds more than 360, but a call made just under that limit still adds all
        /// of its count.
        /// </summary>
        static void SpawnCardBorderParticles(Rect r, CardRarity rarity, Color col, int count, List<CardBorderParticle> targetList = null)
        {
            var list = targetList ?? borderParticles;
            if (list.Count > 360)
                return;
            for (int i = 0; i < count; i++)
            {
                // Side 0 is the y-min edge, side 1 the y-max edge, side 2 the x-min edge and side
                // 3 the x-max edge. Outward speed is applied along the edge normal, while sideways
                // drift stays within ±28.
                int side = UnityEngine.Random.Range(0, 4);
                float px = r.x;
                float py = r.y;
                float vx = 0f;
                float vy = 0f;
                // Legendary cards emit faster particles and, below, larger ones.
                float speedMin = rarity == CardRarity.Legendary ? 45f : 32f;
                float speedMax = rarity == CardRarity.Legendary ? 105f : 78f;
                if (side == 0)
                {
                    px = UnityEngine.Random.Range(r.x, r.xMax);
                    py = r.y;
                    vx = UnityEngine.Random.Range(-28f, 28f);
                    vy = -UnityEngine.Random.Range(speedMin, speedMax);
                }
                else if (side == 1)
                {
                    px = UnityEngine.Random.Range(r.x, r.xMax);
                    py = r.yMax;
                    vx = UnityEngine.Random.Range(-28f, 28f);
                    vy = UnityEngine.Random.Range(speedMin, speedMax);
                }
                else if (side == 2)
                {
                    px = r.x;
                    py = UnityEngine.Random.Range(r.y, r.yMax);
                    vx = -UnityEngine.Random.Range(speedMin, speedMax);
                    vy = UnityEngine.Random.Range(-28f, 28f);
                }
                else
                {
                    px = r.xMax;
                    py = UnityEngine.Random.Range(r.y, r.yMax);
                    vx = UnityEngine.Random.Range(speedMin, speedMax);
                    vy = UnityEngine.Random.Range(-28f, 28f);
                }
                // About 55% of particles, those where value exceeds 0.45, are tinted 55% of the
                // way toward white; the rest keep the rarity colour.
                Color particleTint = UnityEngine.Random.value > 0.45f ? Color.Lerp(col, Color.white, 0.55f) : col;
                list.Add(new CardBorderParticle
                {
                    X = px,
                    Y = py,
                    VX = vx,
                    VY = vy,
                    Life = 0f,
                    MaxLife = UnityEngine.Random.Range(0.55f, 0.95f),
                    Size = rarity == CardRarity.Legendary ? UnityEngine.Random.Range(16f, 28f) : UnityEngine.Random.Range(13f, 23f),
                    Col = particleTint
                });
            }
        }

        /// <summary>
        /// Creates a small translucent sphere and hands its motion and lifetime to a
        /// MinigunSmokeWisp component. Any exception is swallowed, so a failed puff never
        /// interrupts the caller.
        /// </summary>
        static void SpawnMinigunSmokeWisp(Vector3 worldPos)
        {
            try
            {
                GameObject puff = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                puff.name = "Reelbound_MinigunSmoke";
                // Removing the collider keeps the puff out of physics queries and collisions.
                var puffCol = puff.GetComponent<Collider>();
                if (puffCol != null)
                    UnityEngine.Object.Destroy(puffCol);
                // Jitters the spawn point by up to 0.03 units so repeated puffs do not stack
                // exactly.
                puff.transform.position = worldPos + UnityEngine.Random.insideUnitSphere * 0.030f;
                puff.transform.localScale = Vector3.one * 0.035f;
                Renderer pr = puff.GetComponent<Renderer>();
                if (pr != null)
                {
                    Shader sh = Shader.Find("Sprites/Default");
                    if (sh != null)
                    {
                        Material m = new Material(sh);
                        m.color = new Color(0.82f, 0.84f, 0.88f, 0.26f);
                        pr.material = m;
                    }
                    pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    pr.receiveShadows = false;
                }
                MinigunSmokeWisp ms = puff.AddComponent<MinigunSmokeWisp>();
                // Drift is mostly upward, at 0.28–0.52 on y, with a small sideways spread of
                // ±0.14.
                ms.DriftVel = new Vector3(
                    UnityEngine.Random.Range(-0.14f, 0.14f),
                    UnityEngine.Random.Range(0.28f, 0.52f),
                    UnityEngine.Random.Range(-0.14f, 0.14f));
                ms.MaxAge = UnityEngine.Random.Range(0.55f, 0.85f);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tier 1 or any lower value needs 10 fish, and each further tier adds 2. For example, tier
        /// 4 needs 10 + 3 × 2 = 16.
        /// </summary>
        public static int GetFishRequiredForTier(int tier)
        {
            return 10 + UnityEngine.Mathf.Max(0, tier - 1) * 2;
        }

        public static int CurrentTierTargetFish => GetFishRequiredForTier(CurrentUnlockTier);

        /// <summary>
        /// Builds a 16×16 stone texture once. Point filtering keeps hard pixel edges, and Repeat
        /// wrap lets the texture tile.
        /// </summary>
        public static Texture2D GetCobblestoneTex()
        {
            if (cachedCobblestoneTex != null)
                return cachedCobblestoneTex;
            int s = 16;
            cachedCobblestoneTex = new Texture2D(s, s, TextureFormat.RGBA32, false);
            cachedCobblestoneTex.filterMode = FilterMode.Point;
            cachedCobblestoneTex.wrapMode = TextureWrapMode.Repeat;
            // Each digit selects one of the six tones below.
            string[] rows = new[]
            {
                "2113431225432112", "4322321013432211", "5431000012321343", "4312343210112454",
                "0124543213431232", "1234432102342100", "1232101234321234", "4543212345421345",
                "3443210134310234", "2332102343211012", "1011234321023432", "2343101232134543",
                "4542123431023432", "2331023421232101", "1210134310234312", "2123432123432123"
            };
            Color[] tones = new[]
            {
                new Color(0.30f, 0.30f, 0.31f),
                new Color(0.42f, 0.42f, 0.43f),
                new Color(0.52f, 0.52f, 0.53f),
                new Color(0.64f, 0.64f, 0.65f),
                new Color(0.75f, 0.75f, 0.76f),
                new Color(0.87f, 0.87f, 0.88f)
            };
            Color[] pix = new Color[s * s];
            for (int y = 0; y < s; y++)
            {
                // Rows are written top row first, but texture row y = 0 is the bottom, so they are
                // read in reverse.
                string row = rows[s - 1 - y];
                for (int x = 0; x < s; x++)
                {
                    // Converts a digit character to a tone index. The clamp keeps any character
                    // outside 0–5 from indexing past the tones array.
                    int ti = row[x] - '0';
                    pix[y * s + x] = tones[UnityEngine.Mathf.Clamp(ti, 0, 5)];
                }
            }
            cachedCobblestoneTex.SetPixels(pix);
            cachedCobblestoneTex.Apply();
            return cachedCobblestoneTex;
        }

        /// <summary>
        /// Rounds to whole units, so cells are unit cubes centred on integer coordinates, which
        /// matches the block's scale of 1.
        /// </summary>
        static Vector3 SnapToCobbleGrid(Vector3 p)
        {
            return new Vector3(
                Mathf.Round(p.x),
                Mathf.Round(p.y),
                Mathf.Round(p.z));
        }

        /// <summary>
        /// Finds the cell the camera is aiming at and returns false if building there is not
        /// allowed. cellPos is zero whenever the method returns false.
        /// </summary>
        static bool TryGetCobbleBuildCell(Camera cam, out Vector3 cellPos)
        {
            cellPos = Vector3.zero;
            if (cam == null)
                return false;
            // Casts up to 6.2 units against all layers, ignoring triggers. RaycastAll results are
            // unordered, so the nearest usable hit is picked by hand below.
            RaycastHit[] hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, 6.2f, ~0, QueryTriggerInteraction.Ignore);
            RaycastHit hit = default(RaycastHit);
            float bestDist = float.MaxValue;
            for (int i = 0; i < hits.Length; i++)
            {
                Collider c = hits[i].collider;
                if (c == null)
                    continue;
                // Skips the player's own colliders and anything under the preview cube, so neither
                // can become the build surface.
                if (c.GetComponentInParent<Player>() != null)
                    continue;
                if (cobblePreviewObj != null && c.transform.IsChildOf(cobblePreviewObj.transform))
                    continue;
                if (hits[i].distance < bestDist)
                {
                    bestDist = hits[i].distance;
                    hit = hits[i];
                }
            }
            // No usable hit means there is no cell to build in.
            if (bestDist >= float.MaxValue)
                return false;
            if (hit.collider != null)
            {
                // Refuses any cell aimed at the boat or its trigger, or at anything parented under
                // BoatManager.Boat.
                if (hit.collider.GetComponentInParent<Boat>() != null ||
                    hit.collider.GetComponentInParent<BoatTrigger>() != null ||
                    (BoatManager.Boat != null && hit.collider.transform.IsChildOf(BoatManager.Boat.transform)))
                    return false;
            }
            // Stepping half a unit along the surface normal moves into the neighbouring cell
            // before snapping. For example, a hit on a top face at y = 0.5 moves to 1.0, giving
            // cell y = 1, which spans 0.5–1.5.
            cellPos = SnapToCobbleGrid(hit.point + hit.normal * 0.5f);
            Player buildLp = Player.LocalPlayer;
            if (buildLp != null)
            {
                // Uses the movement feet position when one is set, and falls back to the transform
                // when that position is near zero.
                Vector3 feetW = buildLp.Movement != null && buildLp.Movement.CurFeetWorldPos.sqrMagnitude > 0.001f
                    ? buildLp.Movement.CurFeetWorldPos
                    : buildLp.transform.position;
                bool overlapX = Mathf.Abs(cellPos.x - feetW.x) < 0.92f;
                bool overlapZ = Mathf.Abs(cellPos.z - feetW.z) < 0.92f;
                // Rejects a cell that overlaps the player's body column, which reaches 0.92 out
                // horizontally and from 0.08 to 1.92 above the feet. With feet at y = 0, cells at
                // y = 0 and y = 1 are refused when horizontally close, while y = −1, spanning −1.5
                // to −0.5, is allowed.
                bool overlapYStack = cellPos.y + 0.5f > feetW.y + 0.08f && cellPos.y - 0.5f < feetW.y + 1.92f;
                if (overlapX && overlapZ && overlapYStack)
                    return false;
            }
            // The 0.8-wide box only reaches into the cell itself, so neighbouring blocks do not
            // count. Only an existing cobblestone block rejects the cell; other colliders do not.
            Collider[] boundsHits = Physics.OverlapBox(cellPos, Vector3.one * 0.4f, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < boundsHits.Length; i++)
            {
                if (boundsHits[i] != null && boundsHits[i].GetComponent<CobblestoneTempBlock>() != null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Hides the preview when show is false, the camera is null, or no valid cell exists.
        /// Otherwise it creates the cube on first use, shows it, and moves it to the cell.
        /// </summary>
        static void UpdateCobblestoneGridPreview(bool show, Camera cam)
        {
            if (!show || cam == null)
            {
                if (cobblePreviewObj != null && cobblePreviewObj.activeSelf)
                    cobblePreviewObj.SetActive(false);
                return;
            }
            Vector3 cell;
            if (!TryGetCobbleBuildCell(cam, out cell))
            {
                if (cobblePreviewObj != null && cobblePreviewObj.activeSelf)
                    cobblePreviewObj.SetActive(false);
                return;
            }
            if (cobblePreviewObj == null)
            {
                cobblePreviewObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cobblePreviewObj.name = "ReelboundCobblePreview";
                // The collider is removed so the preview never blocks raycasts or the player.
                Collider col = cobblePreviewObj.GetComponent<Collider>();
                if (col != null)
                    UnityEngine.Object.Destroy(col);
                Renderer r = cobblePreviewObj.GetComponent<Renderer>();
                if (r != null)
                {
                    // Sprites/Default is tried first so the translucent tint shows; the shared
                    // coloured shader is the fallback.
                    Shader sh = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();
                    if (sh != null)
                        r.material = new Material(sh);
                    Color pv = new Color(0.28f, 0.92f, 0.96f, 0.28f);
                    r.material.color = pv;
                    // Shaders that read _BaseColor ignore material.color, so the tint is set on
                    // both.
                    if (r.material.HasProperty("_BaseColor"))
                        r.material.SetColor("_BaseColor", pv);
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
                // Scaled slightly above 1 so its faces sit just outside any surfaces at the same
                // cell.
                cobblePreviewObj.transform.localScale = Vector3.one * 1.015f;
            }
            if (!cobblePreviewObj.activeSelf)
                cobblePreviewObj.SetActive(true);
            cobblePreviewObj.transform.position = cell;
        }

        /// <summary>
        /// Uses the same cell check as the preview, so a block is placed only where the preview
        /// would appear.
        /// </summary>
        static void TryPlaceCobblestoneBlock()
        {
            Camera cam = GetPlayerCamera();
            Vector3 cell;
            if (!TryGetCobbleBuildCell(cam, out cell))
                return;
            SpawnCobblestoneBlockAt(cell, true);
        }

        /// <summary>
        /// Creates a unit stone cube at cellPos. The broadcast flag controls whether the local
        /// effects run and whether other players are told about the block.
        /// </summary>
        static void SpawnCobblestoneBlockAt(Vector3 cellPos, bool broadcast)
        {
            GameObject block = GameObject.CreatePrimitive(PrimitiveType.Cube);
            block.name = "ReelboundCobblestoneBlock";
            block.transform.position = cellPos;
            block.transform.localScale = Vector3.one;
            // Takes the layer of the object the local player is standing on; otherwise the cube
            // keeps its default layer.
            if (Player.LocalPlayer != null && Player.LocalPlayer.Movement != null && Player.LocalPlayer.Movement.CurGroundTransform != null)
                block.layer = Player.LocalPlayer.Movement.CurGroundTransform.gameObject.layer;
            Renderer renderer = block.GetComponent<Renderer>();
            if (renderer != null)
            {
                Shader standard = CustomWeaponModels.GetColoredShader();
                // Without the coloured shader, the renderer's existing material is edited instead.
                Material mat = standard != null ? new Material(standard) : renderer.material;
                Texture2D tex = GetCobblestoneTex();
                if (tex != null)
                {
                    mat.mainTexture = tex;
                    // Shaders that read _BaseMap would not pick up mainTexture, so the texture is
                    // set under both names.
                    if (mat.HasProperty("_BaseMap"))
                        mat.SetTexture("_BaseMap", tex);
                }
                Color tone = new Color(0.88f, 0.88f, 0.88f);
                mat.color = tone;
                if (mat.HasProperty("_BaseColor"))
                    mat.SetColor("_BaseColor", tone);
                if (mat.HasProperty("_Metallic"))
                    mat.SetFloat("_Metallic", 0f);
                if (mat.HasProperty("_Smoothness"))
                    mat.SetFloat("_Smoothness", 0.05f);
                renderer.material = mat;
            }
            // This marker is the component TryGetCobbleBuildCell looks for when rejecting occupied
            // cells.
            CobblestoneTempBlock marker = block.AddComponent<CobblestoneTempBlock>();
            marker.Lifetime = 4f;
            if (broadcast)
            {
                // The timer reset and the sound run only for a broadcast placement.
                cobblePlaceTimer = 0f;
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCobblePlaceClip(), 0.8f);
                // The cell is sent to other players only when a multiplayer session is connected.
                if (IsMultiplayerConnected())
                    BroadcastWorldEventState(23, cellPos, 1);
            }
        }

        /// <summary>
        /// Card deltas can lower the maximum, but never below 25.
        /// </summary>
        static float GetEffectiveMaxMana()
        {
            return Mathf.Max(25f, playerMaxMana + TotalMaxManaDelta);
        }

        /// <summary>
        /// Regeneration is the base rate scaled by 1 + delta, floored at 0.5. For example, a base
        /// of 5 with a delta of −0.95 gives 0.25, which is raised to 0.5.
        /// </summary>
        static float GetEffectiveManaRegen()
        {
            return Mathf.Max(0.5f, playerManaRegenPerSec * (1f + TotalManaRegenDelta));
        }

        /// <summary>
        /// Only these three weapon ids draw from the mana bar.
        /// </summary>
        static bool UsesManaBar(string gunId)
        {
            return gunId == "keyblade" || gunId == "energy_sword" || gunId == "portal_gun";
        }

        /// <summary>
        /// Any gun not listed costs 0 mana.
        /// </summary>
        static float GetSpellManaCost(string gunId)
        {
            if (gunId == "keyblade")
                return 25f;
            if (gunId == "energy_sword")
                return 15f;
            if (gunId == "portal_gun")
                return 10f;
            return 0f;
        }

        /// <summary>
        /// Returns true as soon as one unlocked gun uses mana; an empty list returns false.
        /// </summary>
        static bool HasAnySpellWeaponUnlocked()
        {
            for (int i = 0; i < UnlockedCustomGuns.Count; i++)
            {
                if (UsesManaBar(UnlockedCustomGuns[i]))
                    return true;
            }
            return false;
        }
    }
}

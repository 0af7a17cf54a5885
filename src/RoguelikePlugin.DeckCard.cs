/*
 * Draws one deck card with Unity's immediate-mode GUI by stacking textures from back to front:
 * glow, frame rings, body, art plate, tagline, title, artwork, buff and risk panels, footer and a
 * sweeping highlight. The card's rectangle is first moved by hover lift and idle sway, and every
 * later layer and the click area are placed relative to it. Border particles are spawned only
 * during Repaint events. SpawnPrestigeSparkles fills a static particle list, either as a radial
 * burst or as upward drift inside an area.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static, so all plugin instances share one list; SpawnPrestigeSparkles refuses to add
        /// once it holds more than 240 entries.
        /// </summary>
        private static readonly List<CardBorderParticle> prestigeParticles = new List<CardBorderParticle>();


        /// <summary>
        /// Returns true when the invisible button over the moved rect r is clicked, so the hit area
        /// follows the lifted, swaying card. hoverAnim is clamped to 0..1 and eased by a cubic
        /// ease-out (0.5 becomes 1 − 0.5³ = 0.875), while the raw value is kept for the
        /// particle-count test. particleList is handed on unchanged to SpawnCardBorderParticles.
        /// </summary>
        private bool DrawFullVisualDeckCard(
            CardDefinition card, Rect baseRect,
            float hoverAnim, bool isHeirloomLocked, bool isSelected,
            string footerLabel, Color footerFillCol,
            int animSeed, bool enableIdleSway = true, List<CardBorderParticle> particleList = null)
        {
            // Cubic ease-out interpolation for a smooth springy hover
            float smoothedHover = 1f - Mathf.Pow(1f - Mathf.Clamp01(hoverAnim), 3f);

            // Soft, satisfying floating idle sway animation (under 2.0 px)
            float time = (float)animStopwatch.Elapsed.TotalSeconds;
            // Amplitude is 1.8 px at rest and shrinks to 0.9 px at full hover; animSeed shifts the
            // phase so cards drawn side by side do not bob in step.
            float idleSwayY = enableIdleSway ? (Mathf.Sin(time * 2.2f + animSeed * 1.3f) * 1.8f * (1f - smoothedHover * 0.5f)) : 0f;

            // Lift the card up while hovered
            float floatOffsetY = -8f * smoothedHover + idleSwayY;

            // Everything below, including the click button, uses this shifted rect rather than
            // baseRect.
            Rect r = new Rect(baseRect.x, baseRect.y + floatOffsetY, baseRect.width, baseRect.height);

            float x = r.x;
            float y = r.y;
            float w = r.width;
            float h = r.height;

            // ---------------------
            // 0. CARD BORDER PARTICLES
            // ---------------------
            Color rarityColDraw = card.RarityColor;
            // OnGUI runs once per event (Layout, Repaint, input), so spawning outside Repaint
            // would add a batch of particles for every event in a frame.
            if (Event.current.type == EventType.Repaint)
            {
                // High rarity, heirloom and selected cards produce border sparkles
                if (card.Rarity >= CardRarity.Epic || isHeirloomLocked || isSelected)
                {
                    // Heirloom cards tint their rays 45% of the way from the rarity color toward
                    // gold.
                    Color rayCol = isHeirloomLocked ? Color.Lerp(rarityColDraw, new Color(1f, 0.88f, 0.32f, 1f), 0.45f) : rarityColDraw;
                    // Only Legendary or heirloom cards use the Legendary tier. Every other
                    // qualifying card uses Epic.
                    CardRarity rayTier = (card.Rarity == CardRarity.Legendary || isHeirloomLocked) ? CardRarity.Legendary : CardRarity.Epic;
                    int rayCount = (rayTier == CardRarity.Legendary) ? 4 : 2;
                    // The hover test uses the raw hoverAnim, not the eased value. For example, a
                    // hovered Legendary spawns 8 and an idle Epic spawns 2.
                    int finalRayCount = (hoverAnim > 0.3f || isSelected) ? rayCount * 2 : rayCount;
                    SpawnCardBorderParticles(r, rayTier, rayCol, finalRayCount, particleList);
                }
            }

            // ---------------------
            // 0b. COLORED CARD GLOW / STROBE (matched rarity color)
            // ---------------------
            Texture2D glowTex = GetCardGlowTex(card.Rarity, rarityColDraw);
            if (glowTex != null)
            {
                // The glow extends past the card by 16 px at rest, 26 px fully hovered and 32 px
                // when also selected, and is nudged 2 px down.
                float glowPulse = 16f + smoothedHover * 10f + (isSelected ? 6f : 0f);
                // The sum can reach 1.10, so it is clamped; at rest alpha swings between 0.72 and
                // 0.92.
                float glowStrength = Mathf.Clamp01(0.82f + 0.18f * smoothedHover + 0.10f * Mathf.Sin(time * 4.5f + animSeed));
                // GUI.color is global state; saving and restoring it keeps the glow tint from
                // leaking into the frame drawn next.
                Color oldC = GUI.color;
                GUI.color = isSelected
                    ? new Color(1f, 0.94f, 0.55f, glowStrength)
                    : new Color(1f, 1f, 1f, glowStrength);
                GUI.DrawTexture(
                    new Rect(x - glowPulse, y - glowPulse + 2f, w + glowPulse * 2f, h + glowPulse * 2f),
                    glowTex);
                GUI.color = oldC;
            }
            // ---------------------
            // 1. HEIRLOOM / SELECTED GLOW FRAME
            // ---------------------
            GUI.color = isSelected ? new Color(1f, 0.9f, 0.34f, 1f) : Color.white;
            // Three shrinking rounded rects (5, 3.5, 2 px outset) leave visible rings: gold or
            // white outermost, then a dark gap, then a gold or rarity-colored edge. Each falls
            // back to cardBgTex when roundedPillTex is null.
            GUI.DrawTexture(new Rect(x - 5, y - 5, w + 10, h + 10), roundedPillTex != null ? roundedPillTex : cardBgTex);

            GUI.color = new Color(0.08f, 0.06f, 0.05f, 1f);
            GUI.DrawTexture(new Rect(x - 3.5f, y - 3.5f, w + 7, h + 7), roundedPillTex != null ? roundedPillTex : cardBgTex);

            GUI.color = isSelected ? new Color(1f, 0.86f, 0.25f, 1f) : rarityColDraw;
            GUI.DrawTexture(new Rect(x - 2, y - 2, w + 4, h + 4), roundedPillTex != null ? roundedPillTex : cardBgTex);

            // ---------------------
            // 2. TIERED CARD BODY & COLORED BORDER
            // ---------------------
            GUI.color = Color.white;
            // Uses the rarity-specific frame when one is available, otherwise the plain card
            // background.
            Texture2D frameTex = GetCardFrameTex(card.Rarity, rarityColDraw);
            if (frameTex != null)
            {
                GUI.DrawTexture(r, frameTex); // Full color vibrant border!
            }
            else
            {
                GUI.DrawTexture(r, cardBgTex); // Fallback
            }

            // ---------------------
            // 3. INNER ARTWORK BACKGROUND PLATE
            // ---------------------
            Rect innerArtPlate = new Rect(x + 7, y + 6, w - 14, 58);
            // A dark plate 1.5 px larger is drawn first so it shows as an outline around the
            // colored plate.
            GUI.color = new Color(0.08f, 0.06f, 0.05f, 0.98f);
            GUI.DrawTexture(new Rect(innerArtPlate.x - 1.5f, innerArtPlate.y - 1.5f, innerArtPlate.width + 3, innerArtPlate.height + 3), roundedPillTex != null ? roundedPillTex : hudBgTex);

            // Heirloom cards get a purple plate, all others a brown one.
            GUI.color = isHeirloomLocked ? new Color(0.42f, 0.2f, 0.56f, 0.96f) : new Color(0.38f, 0.22f, 0.12f, 0.96f);
            GUI.DrawTexture(innerArtPlate, roundedPillTex != null ? roundedPillTex : hudBgTex);
            GUI.color = Color.white;

            // --- BRIGHT INNER GLOW RIBBON BORDER (Smooth pulsing rim) ---
            Texture2D rimTex = GetCardBrightRimTex(card.Rarity, rarityColDraw);
            if (rimTex != null)
            {
                // At rest the rim alpha swings between 0.43 and 0.67; at full hover it reaches 1.0
                // and the clamp holds it there through the pulse.
                float rimStrength = Mathf.Clamp01(0.55f + 0.45f * smoothedHover + 0.12f * Mathf.Sin(time * 5.0f + animSeed));
                Color oldColor = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, rimStrength);
                GUI.DrawTexture(r, rimTex);
                GUI.color = oldColor;
            }

            // ---------------------
            // 4. CARD TAGLINE
            // ---------------------
            Rect tierPill = new Rect(x + 12, y + 8, w - 24, 17);
            GUI.color = new Color(0.05f, 0.08f, 0.14f, 0.94f);
            GUI.DrawTexture(tierPill, roundedPillTex != null ? roundedPillTex : hudBgTex);

            DrawBorder(tierPill, 1, new Color(rarityColDraw.r, rarityColDraw.g, rarityColDraw.b, 0.75f));
            GUI.color = Color.white;

            Font hudFont = GetHudCartoonFont();
            Font bodyFont = GetCardBodyFont();

            // --- MATCHING ROUNDED CARTOONY TAGLINE TEXT ---
            GUIStyle tStyle = new GUIStyle(GUI.skin.label);
            // Each style falls back to the skin's default label font when the custom font is
            // unavailable.
            if (hudFont != null)
            {
                tStyle.font = hudFont;
            }
            tStyle.alignment = TextAnchor.MiddleCenter;
            tStyle.fontSize = 10;
            tStyle.fontStyle = FontStyle.Bold;
            tStyle.normal.textColor = isHeirloomLocked ? new Color(1.0f, 0.9f, 0.36f) : rarityColDraw;
            // Heirloom cards show the heirloom marker plus rarity; other cards show rarity and
            // archetype, both upper-cased.
            string tierText = isHeirloomLocked ? $"* 2x HEIRLOOM • {card.RarityLabel.ToUpper()}" : $"{card.RarityLabel.ToUpper()} • {card.Archetype.ToUpper()}";
            DrawShadowLabel(tierPill, tierText, tStyle);

            // ---------------------
            // 5. CARD TITLE & SUBTITLE
            // ---------------------
            GUIStyle titleStyle = new GUIStyle(GUI.skin.label);
            if (hudFont != null)
            {
                titleStyle.font = hudFont;
            }
            titleStyle.alignment = TextAnchor.MiddleCenter;
            titleStyle.fontSize = 13;
            titleStyle.fontStyle = FontStyle.Bold;
            titleStyle.normal.textColor = Color.white;
            DrawShadowLabel(new Rect(x + 8, y + 26, w - 16, 19), card.Title, titleStyle);

            GUIStyle subStyle = new GUIStyle(GUI.skin.label);
            if (bodyFont != null)
            {
                subStyle.font = bodyFont;
            }
            subStyle.alignment = TextAnchor.MiddleCenter;
            subStyle.fontSize = 10;
            subStyle.fontStyle = FontStyle.Italic;
            subStyle.normal.textColor = new Color(0.84f, 0.93f, 1f);
            // The subtitle uses a plain label, so unlike the tagline and title it has no shadow.
            GUI.Label(new Rect(x + 8, y + 45, w - 16, 16), card.Subtitle, subStyle);

            // ---------------------
            // 6. CARD ARTWORK
            // ---------------------
            Rect artRect = new Rect(x + 14, y + 67, w - 28, 88);

            // Dark border for artwork
            GUI.color = new Color(0.04f, 0.05f, 0.09f, 1f);
            // whiteTexture takes the current GUI.color, giving a solid dark box 2 px wider on each
            // side than the art.
            GUI.DrawTexture(new Rect(artRect.x - 2, artRect.y - 2, artRect.width + 4, artRect.height + 4), Texture2D.whiteTexture);
            GUI.color = Color.white;

            // Try to draw custom artwork. If unavailable, fall back to the procedural CardArtGenerator.
            if (!DrawCustomCardArtwork(artRect, card))
            {
                // When both artwork sources fail, only the dark box and the border remain visible.
                Texture2D artTex = CardArtGenerator.GetCardArt(card);
                if (artTex != null)
                {
                    GUI.DrawTexture(artRect, artTex);
                }
            }

            // Stylized border around artwork
            DrawBorder(artRect, 1, new Color(rarityColDraw.r, rarityColDraw.g, rarityColDraw.b, 0.65f));

            // ---------------------
            // 7. CARD EFFECTS LAYOUT (Full Width Buff Panel & Stacked Risk)
            // ---------------------
            float posY = y + 161f;
            // The two layouts share a bottom edge: with a debuff the 60 px buff panel ends at
            // y+221 and the risk panel runs y+225 to y+273; without one the 112 px buff panel
            // alone runs y+161 to y+273.
            bool hasDebuff = card.HasDebuff;

            // --- FULL WIDTH CARTOON BUFF DETAILS PANEL ---
            Rect buffRect = new Rect(x + 12, posY, w - 24, hasDebuff ? 60 : 112);
            // The panel texture differs depending on whether a risk panel follows below it.
            GUI.DrawTexture(buffRect, hasDebuff ? roundedBuffTex : roundedPureBuffTex);

            GUIStyle buffHeaderStyle = new GUIStyle(GUI.skin.label);
            if (hudFont != null)
            {
                buffHeaderStyle.font = hudFont;
            }
            buffHeaderStyle.fontSize = 10;
            buffHeaderStyle.fontStyle = FontStyle.Bold;
            buffHeaderStyle.normal.textColor = hasDebuff ? new Color(0.36f, 0.96f, 0.68f) : rarityColDraw;
            GUI.Label(new Rect(buffRect.x + 8, buffRect.y + 3, buffRect.width - 16, 14), hasDebuff ? "POSITIVE BUFF" : "PURE BUILD (NO RISK)", buffHeaderStyle);

            GUIStyle posStyle = new GUIStyle(GUI.skin.label);
            if (bodyFont != null)
            {
                posStyle.font = bodyFont;
            }
            posStyle.wordWrap = true;
            posStyle.fontSize = 11;
            posStyle.fontStyle = FontStyle.Bold;
            posStyle.normal.textColor = new Color(0.98f, 0.99f, 1f);
            // The text area starts 17 px into the panel, below the header, and is 19 px shorter
            // than the panel so wrapped text stays inside it.
            GUI.Label(new Rect(buffRect.x + 8, buffRect.y + 17, buffRect.width - 16, buffRect.height - 19), card.PositiveText, posStyle);

            // --- TRADE-OFF / DEBUFF (Stacked below buff details) ---
            if (card.HasDebuff)
            {
                // Placed from y directly rather than from posY, leaving a 4 px gap under the 60 px
                // buff panel.
                Rect debuffRect = new Rect(x + 12, y + 225, w - 24, 48);
                GUI.DrawTexture(debuffRect, roundedDebuffTex);

                // This header sets no font, so it uses the skin's default font rather than the HUD
                // font.
                GUIStyle debHeader = new GUIStyle(GUI.skin.label);
                debHeader.fontSize = 9;
                debHeader.fontStyle = FontStyle.Bold;
                debHeader.normal.textColor = new Color(1f, 0.56f, 0.56f);
                GUI.Label(new Rect(debuffRect.x + 8, debuffRect.y + 2, debuffRect.width - 16, 13), "RISK / TRADE-OFF", debHeader);

                // Copying posStyle carries over word wrap, bold and the body font; only the size
                // is reduced.
                GUIStyle debMain = new GUIStyle(posStyle);
                debMain.fontSize = 9;
                GUI.Label(new Rect(debuffRect.x + 8, debuffRect.y + 15, debuffRect.width - 16, debuffRect.height - 16), card.NegativeText, debMain);
            }

            // ---------------------
            // 8. CARTOONY SMOOTH FOOTER BUTTON
            // ---------------------
            float ft = y + h - 33f;
            // The footer top is y + h − 33 and it is 25 px tall, ending 8 px above the card
            // bottom; since the panels end at y+273, a card shorter than 306 px makes the footer
            // overlap them.
            Rect footerRect = new Rect(x + 14, ft, w - 28, 25);

            DrawCartoonPill(footerRect, footerFillCol, 1.5f);

            GUIStyle footerS = new GUIStyle(GUI.skin.label);
            footerS.alignment = TextAnchor.MiddleCenter;
            footerS.fontSize = 9;
            footerS.fontStyle = FontStyle.Bold;
            // Selected non-heirloom cards get dark text on the footer, heirloom cards gold text,
            // and all others white.
            footerS.normal.textColor = isSelected && !isHeirloomLocked ? new Color(0.14f, 0.08f, 0.02f) : isHeirloomLocked ? new Color(1f, 0.92f, 0.42f) : Color.white;
            DrawShadowLabel(footerRect, footerLabel, footerS);

            // ---------------------
            // 9. SWEEPING SPECULAR LIGHTING FOR RARER CARDS
            // ---------------------
            if (card.Rarity >= CardRarity.Rare || isHeirloomLocked)
            {
                // Periodic sweeping beam every few seconds
                float sweepCycle = Mathf.Repeat(time * 0.48f + animSeed * 0.37f, 2.4f);
                // The cycle lasts 2.4 units at 0.48 units per second, so each 5-second period
                // shows the beam for about 2.1 s and leaves it hidden for the rest; animSeed
                // staggers the timing between cards.
                if (sweepCycle < 1.0f)
                {
                    // The 20 px beam travels from x+8 until its right edge reaches x+w−8, keeping
                    // it inside the frame.
                    float sweepX = Mathf.Lerp(x + 8f, x + w - 28f, sweepCycle);
                    Color oldC = GUI.color;
                    // Alpha follows a half sine, peaking at 0.18 halfway across and fading to 0 at
                    // both ends.
                    GUI.color = new Color(rarityColDraw.r, rarityColDraw.g, rarityColDraw.b, 0.18f * Mathf.Sin(sweepCycle * Mathf.PI));
                    GUI.DrawTexture(new Rect(sweepX, y + 8f, 20f, h - 16f), Texture2D.whiteTexture);
                    GUI.color = oldC;
                }
            }

            // ---------------------
            // CLICK AREA
            // ---------------------
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        /// <summary>
        /// The limit is checked once before the loop, so a call made while the list holds 240 or
        /// fewer still adds all count particles.
        /// </summary>
        private static void SpawnPrestigeSparkles(Rect area, Color baseCol, int count, bool burstFromCenter)
        {
            if (prestigeParticles.Count > 240) return;

            for (int i = 0; i < count; i++)
            {
                float spawnX, spawnY, spawnVX, spawnVY, spawnLife, spawnSize;

                // Burst mode starts each particle 8–42 px from the center along a random angle and
                // sends it outward at 65–260 px/s along that angle; subtracting 24 from VY biases
                // it upward, since GUI y grows downward.
                if (burstFromCenter)
                {
                    float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    float speed = UnityEngine.Random.Range(65f, 260f);
                    spawnX = area.center.x + Mathf.Cos(angle) * UnityEngine.Random.Range(8f, 42f);
                    spawnY = area.center.y + Mathf.Sin(angle) * UnityEngine.Random.Range(8f, 42f);
                    spawnVX = Mathf.Cos(angle) * speed;
                    spawnVY = Mathf.Sin(angle) * speed - 24f;
                    spawnSize = UnityEngine.Random.Range(16f, 34f);
                    spawnLife = UnityEngine.Random.Range(0.65f, 1.35f);
                }
                else
                {
                    // Drift mode spawns inside the area inset by 16 px horizontally and 18 px
                    // vertically, with a small sideways velocity and an upward one of 18–52 px/s.
                    spawnX = UnityEngine.Random.Range(area.x + 16f, area.xMax - 16f);
                    spawnY = UnityEngine.Random.Range(area.y + 18f, area.yMax - 18f);
                    spawnVX = UnityEngine.Random.Range(-18f, 18f);
                    spawnVY = -UnityEngine.Random.Range(18f, 52f);
                    spawnSize = UnityEngine.Random.Range(10f, 22f);
                    spawnLife = UnityEngine.Random.Range(0.75f, 1.45f);
                }

                // Vibrant color blending (mix with gold or violet)
                Color pCol = UnityEngine.Random.value > 0.4f 
                             ? Color.Lerp(baseCol, new Color(1f, 0.92f, 0.42f, 1f), UnityEngine.Random.Range(0.35f, 0.85f)) 
                             : Color.Lerp(baseCol, new Color(0.76f, 0.44f, 1f, 1f), 0.5f);

                // Life starts at 0, and MaxLife holds the lifetime sampled for the chosen mode.
                prestigeParticles.Add(new CardBorderParticle
                {
                    X = spawnX,
                    Y = spawnY,
                    VX = spawnVX,
                    VY = spawnVY,
                    Life = 0f,
                    MaxLife = spawnLife,
                    Size = spawnSize,
                    Col = pCol
                });
            }
        }

    }
}

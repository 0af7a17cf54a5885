/*
 * Draws the prestige ceremony modal with immediate-mode GUI, and also holds a few weapon helpers
 * and the static table of custom guns. The modal has two phases, chosen by prestigeAnimatingCard.
 * While it is null, the player picks an unlocked card from ActivePerks and the right pane previews
 * it. Once the ascend button sets it, the modal shows only a 3.6 second animation. When that
 * animation ends, the card id is stored in PermanentPrestigeCardIds, PrestigeCount goes up, the
 * run is reset, four perk points are granted and the profile is saved. The other helpers are a
 * stat-line formatter, a rectangle border drawer, a rocket spawner with an optional target lock,
 * and StartVendingRoll, which spends a token, picks a gun id and starts the vending spin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FishNet;
using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // =====================================================================
        // 🔱 PRESTIGE CEREMONY & SANCTUM STATE
        // =====================================================================

        private static Vector2 prestigeScrollPos = Vector2.zero;

        /// <summary>
        /// Null means the modal is in the selection phase. Non-null means the ascend animation is
        /// playing for this card. The ascend button sets it, and it is cleared when the animation
        /// timer reaches its total duration.
        /// </summary>
        private static CardDefinition prestigeAnimatingCard = null;
        /// <summary>
        /// Set to 1 each time a prestige completes.
        /// </summary>
        private static float prestigeShieldPulseTimer = 0f;
        /// <summary>
        /// Built on first use by DrawPrestigeCeremonyModal and kept in static fields, so every
        /// later draw reuses the same texture instead of building a new one.
        /// </summary>
        private static Texture2D prestigeModalPanelTex = null;
        /// <summary>
        /// Background for an unselected card cell. It is built lazily, like the modal panel
        /// texture.
        /// </summary>
        private static Texture2D prestigeCardCellTex = null;
        /// <summary>
        /// Background for a selected card cell. It is also drawn behind the whole right-hand
        /// spotlight pane.
        /// </summary>
        private static Texture2D prestigeCardCellSelTex = null;

        // =====================================================================
        // 🔫 WEAPONS VENDING MACHINE STATE
        // =====================================================================
        private bool vendingSpinning = false;
        /// <summary>
        /// Reset to 0 by StartVendingRoll at the same moment vendingSpinning is set to true. While
        /// vendingSpinning is true, a new roll is refused.
        /// </summary>
        private float vendingSpinTimer = 0f;

        /// <summary>
        /// Called once per GUI event. Each call advances the open animation, draws the backdrop,
        /// panel and particles, and then either runs the ascend animation or draws the selection
        /// grid and the spotlight pane. Clicking BACK or ascending returns early, so the rest of
        /// the modal is skipped for that event.
        /// </summary>
        private void DrawPrestigeCeremonyModal(Rect parentRect, Font cartFont)
        {
            // Uses unscaled time so the animations still run when the game's time scale is
            // changed. The delta is capped at 0.05 s, so one long frame cannot jump the fade or
            // the particles far ahead.
            float dt = Mathf.Min(0.05f, Time.unscaledDeltaTime);
            // Moves at 4.5 units per second, so a full open or close takes about 1/4.5 ≈ 0.22 s.
            // It moves toward 0 whenever isPrestigeModalOpen is false.
            prestigeModalOpenAnim = Mathf.MoveTowards(prestigeModalOpenAnim, isPrestigeModalOpen ? 1f : 0f, dt * 4.5f);
            // Cubic ease-out of the open progress. For example, raw progress 0.5 gives 1 − 0.5³ =
            // 0.875, so the modal appears quickly and then settles.
            float st = 1f - Mathf.Pow(1f - prestigeModalOpenAnim, 3f);

            // The three panel textures are created only when their static field is still null, so
            // each is built once.
            if (prestigeModalPanelTex == null)
            {
                prestigeModalPanelTex = MakeRoundedPanelTex(
                    320, 220, 18f,
                    new Color(0.11f, 0.08f, 0.22f, 0.98f),
                    new Color(0.05f, 0.04f, 0.12f, 0.99f),
                    new Color(1f, 0.84f, 0.28f, 0.95f),
                    2.5f,
                    new Color(0.68f, 0.32f, 0.98f, 0.24f)
                );
            }

            if (prestigeCardCellTex == null)
            {
                prestigeCardCellTex = MakeRoundedPanelTex(
                    200, 120, 12f,
                    new Color(0.12f, 0.15f, 0.26f, 0.96f),
                    new Color(0.07f, 0.09f, 0.17f, 0.98f),
                    new Color(0.42f, 0.56f, 0.84f, 0.55f),
                    1.6f,
                    new Color(0.55f, 0.78f, 1f, 0.10f)
                );
            }

            if (prestigeCardCellSelTex == null)
            {
                prestigeCardCellSelTex = MakeRoundedPanelTex(
                    200, 120, 12f,
                    new Color(0.24f, 0.16f, 0.42f, 0.98f),
                    new Color(0.13f, 0.08f, 0.26f, 0.99f),
                    new Color(1f, 0.86f, 0.30f, 1f),
                    2.4f,
                    new Color(1f, 0.86f, 0.32f, 0.24f)
                );
            }

            // Dims the whole parent rect behind the modal. Its alpha follows the eased open value,
            // so the dimming fades in together with the panel.
            GUI.color = new Color(0.02f, 0.01f, 0.05f, 0.92f * st);
            GUI.DrawTexture(parentRect, Texture2D.whiteTexture);
            GUI.color = Color.white;

            // The modal is inset 18 px on each side and 16 px top and bottom from the parent.
            float modalW = parentRect.width - 36f;
            float modalH = parentRect.height - 32f;
            // The modal grows from 92 % to 100 % size while opening. For example, a 1000×700
            // parent gives a 964×668 modal. At st = 0 it is drawn at 886.9×614.6, centred, and 18
            // px lower than its final spot.
            float openScale = Mathf.Lerp(0.92f, 1f, st);
            float drawW = modalW * openScale;
            float drawH = modalH * openScale;
            float drawX = parentRect.center.x - (drawW * 0.5f);
            float drawY = parentRect.center.y - (drawH * 0.5f) + (1f - st) * 18f;
            Rect mod = new Rect(drawX, drawY, drawW, drawH);

            // The legendary glow texture is drawn 18 px beyond every edge of the modal, and before
            // the panel so that it sits behind it.
            Texture2D prestigeGlow = GetCardGlowTex(CardRarity.Legendary, new Color(0.96f, 0.72f, 0.22f, 1f));
            if (prestigeGlow != null)
            {
                GUI.color = new Color(1f, 1f, 1f, 0.65f * st);
                GUI.DrawTexture(new Rect(mod.x - 18f, mod.y - 18f, mod.width + 36f, mod.height + 36f), prestigeGlow);
                GUI.color = Color.white;
            }

            // Only this panel draw scales its alpha by st. Later text and cards are drawn at full
            // opacity.
            GUI.color = new Color(1f, 1f, 1f, st);
            GUI.DrawTexture(mod, prestigeModalPanelTex);
            GUI.color = Color.white;

            // Particle simulation only runs on Repaint events. Layout and input events reach OnGUI
            // in the same frame, and updating on them too would age and move the particles several
            // times per frame.
            if (Event.current.type == EventType.Repaint)
            {
                // Walks the list backwards so that RemoveAt does not skip the element after a
                // removed one. Each particle is read, changed and written back by index, which is
                // required if the particle type is a struct.
                for (int pi = prestigeParticles.Count - 1; pi >= 0; pi--)
                {
                    var pr = prestigeParticles[pi];
                    pr.Life += dt;
                    if (pr.Life >= pr.MaxLife) { prestigeParticles.RemoveAt(pi); continue; }
                    pr.X += pr.VX * dt;
                    pr.Y += pr.VY * dt;
                    prestigeParticles[pi] = pr;
                }

                // While the modal is open, about 65 % of repaint frames add two gold sparkles
                // inside the modal rect.
                if (isPrestigeModalOpen && UnityEngine.Random.value < 0.65f)
                {
                    SpawnPrestigeSparkles(mod, new Color(1f, 0.84f, 0.28f, 1f), 2, false);
                }
            }

            Texture2D pTex = GetParticleGlowTex();
            // Draws every live particle as a coloured glow with a smaller white core. The glow
            // texture is used when available, otherwise a plain white square.
            for (int pi = 0; pi < prestigeParticles.Count; pi++)
            {
                var pr = prestigeParticles[pi];
                // The alpha follows half a sine wave over the particle's life. It is 0 at birth,
                // peaks at mid-life (scaled by st), and returns to 0 at death.
                float lifeFrac = Mathf.Clamp01(pr.Life / pr.MaxLife);
                float alpha = Mathf.Sin(lifeFrac * Mathf.PI) * st;
                // The size grows from 0.5× the particle size at alpha 0 to 1.1× at alpha 1.
                float sz = pr.Size * (0.5f + 0.6f * alpha);

                GUI.color = new Color(pr.Col.r, pr.Col.g, pr.Col.b, alpha * 0.85f);
                GUI.DrawTexture(new Rect(pr.X - sz * 0.5f, pr.Y - sz * 0.5f, sz, sz), pTex != null ? pTex : Texture2D.whiteTexture);

                // The core is 38 % of the current glow size and slightly more opaque, which gives
                // a bright centre.
                float cSz = sz * 0.38f;
                GUI.color = new Color(1f, 1f, 1f, alpha * 0.92f);
                GUI.DrawTexture(new Rect(pr.X - cSz * 0.5f, pr.Y - cSz * 0.5f, cSz, cSz), pTex != null ? pTex : Texture2D.whiteTexture);
            }
            GUI.color = Color.white;

            // This phase value repeats from 0 to 1 every 1/0.45 ≈ 2.2 s and is used to choose the
            // shield texture frame.
            float shieldPulse = Mathf.Repeat(Time.unscaledTime * 0.45f, 1f);
            Texture2D shieldTex = GetPrestigeShieldTex(shieldPulse);
            if (shieldTex != null)
            {
                Rect shieldRect = new Rect(mod.x + 22f, mod.y + 12f, 40f, 42f);
                GUI.DrawTexture(shieldRect, shieldTex, ScaleMode.ScaleToFit, true);

                GUIStyle levelStyle = new GUIStyle(GUI.skin.label);
                if (cartFont != null) levelStyle.font = cartFont;
                levelStyle.alignment = TextAnchor.MiddleCenter;
                levelStyle.fontSize = 13;
                levelStyle.fontStyle = FontStyle.Bold;
                levelStyle.normal.textColor = new Color(1f, 0.94f, 0.46f);
                // The number on the shield is the level about to be reached, PrestigeCount + 1,
                // not the current level.
                DrawShadowLabel(shieldRect, (PrestigeCount + 1).ToString(), levelStyle);
            }

            GUIStyle headerStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) headerStyle.font = cartFont;
            headerStyle.alignment = TextAnchor.MiddleCenter;
            headerStyle.fontSize = 18;
            headerStyle.fontStyle = FontStyle.Bold;
            headerStyle.normal.textColor = new Color(1f, 0.90f, 0.36f);
            // The header starts 70 px in, leaving room for the shield, and is 190 px narrower than
            // the modal so it does not overlap the BACK button.
            DrawShadowLabel(new Rect(mod.x + 70f, mod.y + 10f, mod.width - 190f, 26f), string.Format("* ROYAL PRESTIGE SANCTUM • PRESTIGE {0} ➜ {1} *", PrestigeCount, PrestigeCount + 1), headerStyle);

            GUIStyle subStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) subStyle.font = cartFont;
            subStyle.alignment = TextAnchor.MiddleCenter;
            subStyle.fontSize = 11;
            subStyle.normal.textColor = new Color(0.86f, 0.82f, 0.98f);
            GUI.Label(new Rect(mod.x + 70f, mod.y + 35f, mod.width - 190f, 20f), "Choose 1 card from your active run to enshrine as a 2x Permanent Heirloom (DOUBLES card effects!). Your deck & tiers will reset to Tier 1!", subStyle);

            // BACK only appears in the selection phase, so the ascend animation cannot be
            // cancelled once it starts.
            if (prestigeAnimatingCard == null)
            {
                Rect closeBtn = new Rect(mod.xMax - 114f, mod.y + 15f, 96f, 28f);
                bool hovClose = closeBtn.Contains(Event.current.mousePosition);
                DrawCartoonPill(closeBtn, hovClose ? new Color(0.92f, 0.32f, 0.28f, 1f) : new Color(0.24f, 0.16f, 0.32f, 0.98f), 2f);
                
                GUIStyle closeStyle = new GUIStyle(subStyle);
                closeStyle.fontStyle = FontStyle.Bold;
                closeStyle.normal.textColor = Color.white;
                DrawShadowLabel(closeBtn, "BACK", closeStyle);

                // An invisible button over the drawn pill handles the click. It closes the modal
                // and returns at once, so nothing else is drawn for that event.
                if (GUI.Button(closeBtn, GUIContent.none, GUIStyle.none)) { isPrestigeModalOpen = false; return; }
            }

            if (prestigeAnimatingCard != null)
            {
                // The timer advances only on Repaint, once per frame, for the same reason as the
                // particle update.
                if (Event.current.type == EventType.Repaint) prestigeAnimTimer += dt;
                // There are three progress values: u spans the full 3.6 s, riseU reaches 1 at 1.35
                // s, and fadeOutU falls linearly from 1 to 0 over the last 18 % of u. For example,
                // at 3.276 s u = 0.91, so fadeOutU = 1 − 0.09/0.18 = 0.5.
                float totalDur = 3.6f;
                float u = Mathf.Clamp01(prestigeAnimTimer / totalDur);
                float riseU = Mathf.Clamp01(prestigeAnimTimer / 1.35f);
                float easeRise = 1f - Mathf.Pow(1f - riseU, 3f);
                float fadeOutU = (u > 0.82f) ? Mathf.Clamp01(1f - (u - 0.82f) / 0.18f) : 1f;

                // Sparkles in the card's rarity colour spawn on about 85 % of frames until u
                // reaches 0.86, about 3.1 s, so they die out before the fade ends.
                if (Event.current.type == EventType.Repaint && u < 0.86f && UnityEngine.Random.value < 0.85f)
                {
                    SpawnPrestigeSparkles(mod, prestigeAnimatingCard.RarityColor, 4, true);
                }

                // In the first 45 % of the rise, the scale climbs from 0.84 to 1.12 along a
                // quarter sine. It then settles linearly to 1.04. At riseU = 1 the card is
                // 264×1.04 ≈ 274.6 px wide.
                float popScale = (riseU < 0.45f)
                    ? Mathf.Lerp(0.84f, 1.12f, Mathf.Sin(riseU / 0.45f * Mathf.PI * 0.5f))
                    : Mathf.Lerp(1.12f, 1.04f, (riseU - 0.45f) / 0.55f);

                float cardW = 264f * popScale;
                float cardH = 356f * popScale;
                // The card is centred horizontally. It slides up 32 px with the eased rise, and a
                // ±3.5 px sine bob is scaled by riseU, so the bob only builds up once the card has
                // risen.
                float cardX = mod.x + (mod.width - cardW) * 0.5f;
                float cardY = mod.y + 72f + (1f - easeRise) * 32f + Mathf.Sin(prestigeAnimTimer * 3.2f) * 3.5f * riseU;
                Rect animCard = new Rect(cardX, cardY, cardW, cardH);

                // The glow margin grows from 18 px to 113 px over the animation. Its alpha shrinks
                // from 0.72 toward 0.18 and then reaches 0 through fadeOutU.
                float expPulse = 18f + u * 95f;
                float expAlpha = (1f - u * 0.75f) * 0.72f * fadeOutU;
                if (prestigeGlow != null)
                {
                    GUI.color = new Color(1f, 0.88f, 0.32f, expAlpha);
                    GUI.DrawTexture(new Rect(animCard.x - expPulse, animCard.y - expPulse, animCard.width + expPulse * 2f, animCard.height + expPulse * 2f), prestigeGlow);
                    GUI.color = Color.white;
                }

                // GUI.color is saved here because every card element below is tinted by fadeOutU.
                // It is restored after the enshrined pill.
                Color oldGui = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, fadeOutU);

                // Uses the rarity frame texture when there is one. Otherwise a wood panel is drawn
                // as the card body.
                Texture2D frameTex = GetCardFrameTex(prestigeAnimatingCard.Rarity, prestigeAnimatingCard.RarityColor);
                if (frameTex != null) GUI.DrawTexture(animCard, frameTex);
                else DrawCartoonWoodPanel(animCard, 3f);

                Rect aArt = new Rect(animCard.x + 18f, animCard.y + 54f, animCard.width - 36f, 132f);
                // Custom artwork is tried first. The generated card art is drawn only when
                // DrawCustomCardArtwork reports that nothing was drawn.
                if (!DrawCustomCardArtwork(aArt, prestigeAnimatingCard))
                {
                    Texture2D art = CardArtGenerator.GetCardArt(prestigeAnimatingCard);
                    if (art != null) GUI.DrawTexture(aArt, art);
                }
                DrawBorder(aArt, 2, prestigeAnimatingCard.RarityColor);

                GUIStyle awhStyle = new GUIStyle(headerStyle);
                awhStyle.fontSize = 16;
                awhStyle.normal.textColor = Color.white;
                DrawShadowLabel(new Rect(animCard.x + 10f, animCard.y + 16f, animCard.width - 20f, 26f), prestigeAnimatingCard.Title, awhStyle);

                GUIStyle aposStyle = new GUIStyle(subStyle);
                aposStyle.fontSize = 11;
                aposStyle.wordWrap = true;
                aposStyle.normal.textColor = new Color(0.75f, 1f, 0.86f);
                GUI.Label(new Rect(animCard.x + 18f, animCard.y + 196f, animCard.width - 36f, 88f), prestigeAnimatingCard.PositiveText, aposStyle);

                // The scan bar sweeps across the card three times during the 3.6 s animation,
                // because the position repeats on u × 3. Its brightness peaks halfway through.
                float scanX = Mathf.Lerp(animCard.x + 10f, animCard.xMax - 36f, Mathf.Repeat(u * 3f, 1f));
                GUI.color = new Color(1f, 0.97f, 0.82f, 0.28f * Mathf.Sin(u * Mathf.PI) * fadeOutU);
                GUI.DrawTexture(new Rect(scanX, animCard.y + 10f, 26f, animCard.height - 20f), Texture2D.whiteTexture);
                GUI.color = new Color(1f, 1f, 1f, fadeOutU);

                GUIStyle msgStyle = new GUIStyle(headerStyle);
                msgStyle.fontSize = 12;
                msgStyle.normal.textColor = new Color(1f, 0.94f, 0.42f);
                Rect pillRect = new Rect(animCard.x + 14f, animCard.yMax - 48f, animCard.width - 28f, 32f);
                DrawCartoonPill(pillRect, new Color(0.52f, 0.18f, 0.84f, 0.98f * fadeOutU), 2f);
                DrawShadowLabel(pillRect, "* 2x PERMANENT HEIRLOOM ENSHRINED! *", msgStyle);

                GUI.color = oldGui;

                // This block runs once, on the event where the timer reaches 3.6 s. It commits the
                // prestige and returns the modal to its idle state.
                if (prestigeAnimTimer >= totalDur)
                {
                    // The id and title are copied before prestigeAnimatingCard is cleared. The
                    // title is still needed for the notification after the reset.
                    string enshrinedId = prestigeAnimatingCard.Id;
                    string enshrinedTitle = prestigeAnimatingCard.Title;

                    // The Contains check keeps each card id in the heirloom list at most once.
                    if (!PermanentPrestigeCardIds.Contains(enshrinedId)) PermanentPrestigeCardIds.Add(enshrinedId);
                    PrestigeCount++;
                    // The animation and selection state is cleared and the modal is marked closed
                    // before the run is reset. prestigeAnimTimer is set to -1, not 0.
                    prestigeShieldPulseTimer = 1.0f;

                    prestigeAnimatingCard = null;
                    prestigeSelectedCandidate = null;
                    prestigeAnimTimer = -1f;
                    isPrestigeModalOpen = false;

                    // The four picks, the new draft roll and the save all come after ResetRun, so
                    // they apply to the fresh run whatever the reset clears.
                    ResetRun();

                    PerkPoints += 4;
                    RollDraftCards();
                    // The save happens after the heirloom id, the prestige count and the perk
                    // points have all been updated, so the stored profile has the full result.
                    SaveCurrentProfile();
                    ShowNotification(string.Format("* PRESTIGE {0} ACHIEVED! [{1}] is now a 2x Permanent Heirloom + 4 Card Picks Awarded! *", PrestigeCount, enshrinedTitle));

                    // When there is a local player, a chest spawns 2.5 units in front of them and
                    // 0.5 units up. The second argument is passed as true.
                    var lockPlayer = Player.LocalPlayer;
                    if (lockPlayer != null)
                    {
                        SpawnKingdomChestAt(lockPlayer.transform.position + lockPlayer.transform.forward * 2.5f + Vector3.up * 0.5f, true);
                    }
                }
                // Returns on every animation-phase call, including the one that completes the
                // prestige, so the selection grid is never drawn while animating.
                return;
            }

            // A new default is chosen when there is no selection, when the selected card has left
            // ActivePerks, or when it has already become an heirloom.
            if (prestigeSelectedCandidate == null || !ActivePerks.Contains(prestigeSelectedCandidate) || PermanentPrestigeCardIds.Contains(prestigeSelectedCandidate.Id))
            {
                CardDefinition betterCand = null;
                for (int i = 0; i < ActivePerks.Count; i++)
                {
                    var c = ActivePerks[i];
                    if (c == null) continue;
                    // These two ids are skipped here and are also locked in the grid below, so the
                    // default choice can never be a card the player is unable to click.
                    if (c.Id == "praise_the_gods" || c.Id == "spartan_protocol") continue;
                    if (PermanentPrestigeCardIds.Contains(c.Id)) continue;
                    // Keeps the highest rarity by the enum's order. The comparison is strict, so
                    // among equal rarities the first card in ActivePerks wins. If every card is
                    // skipped, the candidate stays null and the right pane shows the all-heirlooms
                    // message.
                    if (betterCand == null || c.Rarity > betterCand.Rarity) betterCand = c;
                }
                prestigeSelectedCandidate = betterCand;
            }

            // The right pane has a fixed width of 290 px. The left pane takes what remains after
            // subtracting the 18 px left margin, the 12 px gap and the 18 px right margin.
            float topOffset = mod.y + 64f;
            float cntH = mod.height - 78f;
            float rightW = 290f;
            float leftW = (mod.width - rightW - 48f);

            Rect leftPane = new Rect(mod.x + 18f, topOffset, leftW, cntH);
            Rect rightPane = new Rect(leftPane.xMax + 12f, topOffset, rightW, cntH);

            // Two columns. For example, a 600 px left pane gives (600 − 24 − 14) / 2 = 281 px per
            // card.
            int columns = 2;
            float gapX = 14f;
            float cardWidth = (leftPane.width - 24f - gapX) / columns;
            float pCardH = 304f;
            // Rows are rounded up, so 5 cards need 3 rows. The content height is then max(pane
            // height, 3 × (304 + 14) + 8 = 962), which makes the view scroll only when the grid is
            // taller than the pane.
            int rows = Mathf.CeilToInt((float)ActivePerks.Count / columns);
            Rect gridV = new Rect(0, 0, leftPane.width - 18f, Mathf.Max(leftPane.height, (rows * (pCardH + gapX)) + 8f));

            // Inside the scroll view, rects and the mouse position are relative to the content,
            // which is why card rects start near 0 and not at the pane's position.
            prestigeScrollPos = GUI.BeginScrollView(leftPane, prestigeScrollPos, gridV);
            for (int cardIdx = 0; cardIdx < ActivePerks.Count; cardIdx++)
            {
                // Null entries are skipped, but their index still counts, so they leave an empty
                // slot in the grid.
                CardDefinition card = ActivePerks[cardIdx];
                if (card == null) continue;
                int col = cardIdx % columns;
                int row = cardIdx / columns;
                Rect cr = new Rect(col * (cardWidth + gapX) + 4f, row * (pCardH + gapX) + 4f, cardWidth, pCardH);

                // Locked cards are those already in the heirloom list plus the two excluded ids,
                // which is the same set the default picker skips.
                bool isLocked = PermanentPrestigeCardIds.Contains(card.Id) || card.Id == "spartan_protocol" || card.Id == "praise_the_gods";
                bool isSelected = prestigeSelectedCandidate == card;
                // Locked cards never report hover, so they do not raise.
                bool hov = !isLocked && cr.Contains(Event.current.mousePosition);

                // The key joins the id with the index, so two copies of the same card in the deck
                // keep separate hover animations.
                string hKey = card.Id + "_" + cardIdx;
                float hAnim = prestigeCardHoverAnims.ContainsKey(hKey) ? prestigeCardHoverAnims[hKey] : 0f;
                // The raise animation moves at 7.5 per second, about 0.13 s for a full change. It
                // stays fully raised while the card is selected, even without hover.
                hAnim = Mathf.MoveTowards(hAnim, hov || isSelected ? 1f : 0f, dt * 7.5f);
                prestigeCardHoverAnims[hKey] = hAnim;

                Color tint = isLocked ? new Color(0.22f, 0.18f, 0.28f, 0.92f) : (isSelected ? new Color(0.96f, 0.68f, 0.12f, 1f) : new Color(0.38f, 0.2f, 0.64f, 0.92f));
                string badgeNote = isLocked ? "* ALREADY HEIRLOOM" : (isSelected ? "SELECTED FOR PRESTIGE" : "CLICK TO SELECT");
                bool clicked = DrawFullVisualDeckCard(card, cr, hAnim, isLocked, isSelected, badgeNote, tint, cardIdx + 100);

                // Clicks on locked cards do nothing. A click on an unlocked card makes it the
                // candidate, plays the select chime and bursts 10 sparkles over that cell.
                if (!isLocked)
                {
                    if (clicked)
                    {
                        prestigeSelectedCandidate = card;
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPrestigeSelectChimeClip(), 0.85f);
                        SpawnPrestigeSparkles(cr, card.RarityColor, 10, true);
                    }
                }
            }
            RenderActiveBorderParticles(null);
            GUI.EndScrollView();

            // The selected-cell texture is used as the background of the whole right pane, whether
            // or not a candidate exists.
            GUI.DrawTexture(rightPane, prestigeCardCellSelTex);

            if (prestigeSelectedCandidate != null)
            {
                // The candidate is re-read into a local variable, so this pane describes the card
                // as it is after the grid's click handling in this same event.
                var hc = prestigeSelectedCandidate;

                GUIStyle focusLabelStyle = new GUIStyle(headerStyle);
                focusLabelStyle.fontSize = 11;
                focusLabelStyle.normal.textColor = new Color(1f, 0.86f, 0.34f);
                DrawShadowLabel(new Rect(rightPane.x + 10f, rightPane.y + 8f, rightPane.width - 20f, 18f), "* HEIRLOOM SPOTLIGHT *", focusLabelStyle);

                Rect bigArt = new Rect(rightPane.x + 22f, rightPane.y + 30f, rightPane.width - 44f, 146f);
                if (!DrawCustomCardArtwork(bigArt, hc))
                {
                    Texture2D hcArt = CardArtGenerator.GetCardArt(hc);
                    if (hcArt != null) GUI.DrawTexture(bigArt, hcArt);
                }
                DrawBorder(bigArt, 2, hc.RarityColor);

                // The phase runs from 0 to 1.8 at 0.55 per second, a cycle of about 3.3 s. The bar
                // shows only while the phase is below 1, about 1.8 s, and then pauses for the rest
                // of the cycle.
                float scanY = Mathf.Repeat(Time.unscaledTime * 0.55f, 1.8f);
                if (scanY < 1f)
                {
                    float scanX = Mathf.Lerp(bigArt.x + 4f, bigArt.xMax - 22f, scanY);
                    GUI.color = new Color(1f, 0.96f, 0.8f, 0.22f * Mathf.Sin(scanY * Mathf.PI));
                    GUI.DrawTexture(new Rect(scanX, bigArt.y + 2f, 18f, bigArt.height - 4f), Texture2D.whiteTexture);
                    GUI.color = Color.white;
                }

                GUIStyle focusTitleStyle = new GUIStyle(headerStyle);
                focusTitleStyle.fontSize = 15;
                focusTitleStyle.normal.textColor = hc.RarityColor;
                DrawShadowLabel(new Rect(rightPane.x + 12f, rightPane.y + 182f, rightPane.width - 24f, 22f), hc.Title, focusTitleStyle);

                GUIStyle focusArchStyle = new GUIStyle(subStyle);
                focusArchStyle.fontSize = 10;
                focusArchStyle.fontStyle = FontStyle.Bold;
                focusArchStyle.normal.textColor = new Color(0.84f, 0.9f, 1f);
                // Shows the rarity label and the archetype in upper case, separated by a bullet.
                GUI.Label(new Rect(rightPane.x + 12f, rightPane.y + 202f, rightPane.width - 24f, 16f), string.Format("[{0}] • {1}", hc.RarityLabel.ToUpper(), hc.Archetype.ToUpper()), focusArchStyle);

                // The text box starts 222 px down. Its height leaves 284 px of the pane for the
                // header, the art, the title lines and the ascend button below.
                Rect advBox = new Rect(rightPane.x + 14f, rightPane.y + 222f, rightPane.width - 28f, rightPane.height - 284f);
                DrawCartoonInsetBox(advBox, new Color(0.05f, 0.08f, 0.15f, 0.92f));

                GUIStyle focusFlavStyle = new GUIStyle(subStyle);
                focusFlavStyle.fontSize = 10;
                focusFlavStyle.alignment = TextAnchor.UpperLeft;
                focusFlavStyle.wordWrap = true;
                focusFlavStyle.normal.textColor = new Color(0.8f, 1f, 0.88f);
                // The positive effect is prefixed with ^. The negative effect is added on its own
                // line, prefixed with v, only when the card has a debuff.
                string fulld = "^ " + hc.PositiveText;
                if (hc.HasDebuff) fulld += "\nv " + hc.NegativeText;
                GUI.Label(new Rect(advBox.x + 8f, advBox.y + 6f, advBox.width - 16f, advBox.height - 12f), fulld, focusFlavStyle);

                Rect pbtn = new Rect(rightPane.x + 14f, rightPane.yMax - 50f, rightPane.width - 28f, 38f);
                bool hovPbtn = pbtn.Contains(Event.current.mousePosition);
                // The idle button colour swings between purple and gold with a period of about
                // 2π/7 ≈ 0.9 s. Hovering replaces it with a fixed gold and switches the text to
                // dark.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 7f);
                Color btnBase = hovPbtn ? new Color(1f, 0.86f, 0.26f, 1f) : Color.Lerp(new Color(0.64f, 0.22f, 0.92f, 1f), new Color(0.94f, 0.64f, 0.14f, 1f), pulse);

                DrawCartoonPill(pbtn, btnBase, 2.5f);

                GUIStyle focusBtnStyle = new GUIStyle(headerStyle);
                focusBtnStyle.fontSize = 12;
                focusBtnStyle.normal.textColor = hovPbtn ? new Color(0.14f, 0.08f, 0.02f) : Color.white;
                DrawShadowLabel(pbtn, "* ASCEND & PRESTIGE (+4 PICKS) *", focusBtnStyle);

                // Ascending only starts the animation: it sets the animating card, resets the
                // timer, plays the fanfare and bursts 45 sparkles. The prestige itself is
                // committed when the animation branch above reaches 3.6 s.
                if (GUI.Button(pbtn, GUIContent.none, GUIStyle.none))
                {
                    prestigeAnimatingCard = hc;
                    prestigeAnimTimer = 0f;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPrestigeAscendFanfareClip(), 0.98f);
                    SpawnPrestigeSparkles(mod, hc.RarityColor, 45, true);
                    // Returns right away, so the new phase begins on the next call without the
                    // rest of this pane being drawn.
                    return;
                }
            }
            else
            {
                // This branch is reached when no unlocked card exists, because the deck is empty
                // or every card is locked.
                GUIStyle alreadyStyle = new GUIStyle(subStyle);
                alreadyStyle.fontSize = 12;
                alreadyStyle.wordWrap = true;
                GUI.Label(new Rect(rightPane.x + 16f, rightPane.y + 40f, rightPane.width - 32f, rightPane.height - 80f), "All cards in your current deck are already Permanent Heirlooms!\n\nDraft a new card before prestiging.", alreadyStyle);
            }
        }

        /// <summary>
        /// Turns a fractional change into a signed percentage line and adds it to buffs or to
        /// debuffs. A change counts as a buff when its sign matches higherIsBuff. For example,
        /// −0.15 with higherIsBuff false becomes "-15% label" in buffs.
        /// </summary>
        private static void CollectStatLine(string label, float delta, bool higherIsBuff, List<string> buffs, List<string> debuffs)
        {
            // Changes smaller than 0.001 in magnitude are dropped. A change such as 0.003 still
            // passes, rounds to 0 and prints as "+0%", because the format has no zero section and
            // falls back to the positive one.
            if (Mathf.Abs(delta) < 0.001f) return;
            int pct = Mathf.RoundToInt(delta * 100f);
            string line = string.Format("{0:+0;-0}% {1}", pct, label);
            if ((delta > 0f) == higherIsBuff) buffs.Add(line);
            else debuffs.Add(line);
        }

        /// <summary>
        /// Draws four solid strips inside the edges of r, so the border grows inward and never goes
        /// outside the rect. GUI.color is restored afterwards.
        /// </summary>
        private void DrawBorder(Rect r, int thickness, Color col)
        {
            Color oldGui = GUI.color;
            GUI.color = col;
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, thickness), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(r.x, r.y + r.height - thickness, r.width, thickness), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(r.x, r.y, thickness, r.height), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(r.x + r.width - thickness, r.y, thickness, r.height), Texture2D.whiteTexture);
            GUI.color = oldGui;
        }

        // =====================================================================
        // 🚀 VISIBLE RPG ROCKET & CARD MACHINE SPIN METHODS
        // =====================================================================
        private static void SpawnVisibleRpgRocket(Player p)
        {
            // Any exception thrown while building or aiming the rocket is caught and ignored, so
            // the shot simply produces no rocket.
            try
            {
                // The spawn point and direction come from the player camera. Without a camera, no
                // rocket is created.
                Camera cam = GetPlayerCamera();
                if (cam == null) return;
                // Slightly forward & down from the barrel/muzzle so it appears to "fire out of" the weapon rather than from eye level!
                Vector3 rocketPos = cam.transform.position + cam.transform.forward * 1.15f + cam.transform.right * 0.22f - cam.transform.up * 0.12f;
                // The rocket object comes from CustomWeaponModels. A RocketProjectile is then
                // added and given 84 units per second along the camera's forward direction.
                GameObject rGo = CustomWeaponModels.BuildFlyingRocket(rocketPos, cam.transform.forward);
                RocketProjectile rProj = rGo.AddComponent<RocketProjectile>();
                rProj.Velocity = cam.transform.forward * 84f;

                // Lock-on is only tried when the "rpg" id is in UpgradedCustomGuns and aiming down
                // sights is more than 35 % complete.
                if (UpgradedCustomGuns.Contains("rpg") && adsProgress > 0.35f)
                {
                    // Smart lock-on: if player is aiming their crosshair directly at a target, lock onto it instantly!
                    Transform locked = null;
                    RaycastHit hitInfo;
                    // A sphere of radius 2.5 is cast up to 260 units along the view. Hits on
                    // anything with a Player parent are ignored. A live Creature is preferred, and
                    // a ReelboundTargetable is used only when no live Creature was hit.
                    if (Physics.SphereCast(cam.transform.position, 2.5f, cam.transform.forward, out hitInfo, 260f))
                    {
                        if (hitInfo.collider != null && hitInfo.collider.GetComponentInParent<Player>() == null)
                        {
                            Creature hc = hitInfo.collider.GetComponentInParent<Creature>();
                            if (hc != null && !hc.IsDead) locked = hc.transform;
                            else
                            {
                                ReelboundTargetable ht = hitInfo.collider.GetComponentInParent<ReelboundTargetable>();
                                if (ht != null) locked = ht.transform;
                            }
                        }
                    }

                    if (locked == null)
                    {
                        // When the direct cast finds nothing, FindBestHomingTarget is asked for a
                        // target with range 280 and a second limit of 38.
                        locked = FindBestHomingTarget(cam.transform.position, cam.transform.forward, 280f, 38f, false);
                    }

                    rProj.IsHeatSeeker = true; // Always flagged, even without a target.
                    if (locked != null)
                    {
                        rProj.HomingTarget = locked;
                        // The lock-on beep plays only when a target was actually assigned.
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLockOnBeepClip(), 0.9f);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Refuses to run without a token or while a spin is already in progress. Otherwise it
        /// spends one token before the result is picked.
        /// </summary>
        private void StartVendingRoll()
        {
            if (GunTokens <= 0 || vendingSpinning) return;
            GunTokens--;

            List<string> candidates = new List<string>();
            List<string> eligible = new List<string>();
            // eligible holds every gun except meteor-only guns and four named ids. candidates is
            // the part of eligible that is neither unlocked nor death-locked.
            for (int i = 0; i < CustomGuns.Length; i++)
            {
                if (IsMeteorOnlyGun(CustomGuns[i].Id)) continue;
                if (CustomGuns[i].Id == "energy_sword" || CustomGuns[i].Id == "lancer_ar" || CustomGuns[i].Id == "master_sword" || CustomGuns[i].Id == "harpoon_fish") continue;
                eligible.Add(CustomGuns[i].Id);

                if (!UnlockedCustomGuns.Contains(CustomGuns[i].Id) && !DeathLockedCustomGuns.Contains(CustomGuns[i].Id))
                {
                    candidates.Add(CustomGuns[i].Id);
                }
            }

            if (candidates.Count > 0)
            {
                // Random.Range with integer bounds excludes the upper bound, so each candidate has
                // the same chance. The weights in the gun table are not used here.
                vendingWonGunId = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            }
            else
            {
                // When every eligible gun is already unlocked or death-locked, the roll picks
                // uniformly from all eligible guns, so it can return a gun the player already has.
                vendingWonGunId = eligible[UnityEngine.Random.Range(0, eligible.Count)];
            }

            // The winning id is already stored before the spin starts. The spin flag and timer
            // only track the animation of the roll.
            vendingSpinning = true;
            vendingSpinTimer = 0f;
        }

        /// <summary>
        /// Static table of custom guns, looked up by Id in the vending and rocket code above. The
        /// array reference cannot be reassigned. Entries that set only some fields keep
        /// CustomGunDef's defaults for the rest.
        /// </summary>
        public static readonly CustomGunDef[] CustomGuns = new CustomGunDef[]
        {
            new CustomGunDef {
                // SpawnVisibleRpgRocket checks for this id in UpgradedCustomGuns to decide whether
                // rockets get lock-on.
                Id = "rpg", Name = "Basic RPG Launcher",
                Description = "Launches high-speed explosive rockets that obliterate groups. Upgrades to HEAT-SEEKING!",
                Damage = 220f, FireRate = 0.06f, Pellets = 1, Spread = 0.0f,
                MuzzleColor = new Color(1f, 0.26f, 0.06f, 1f), ProjectileColor = new Color(1f, 0.36f, 0.10f, 1f),
                LootWeight = 100, SfxType = 0
            },
            new CustomGunDef {
                Id = "deagle", Name = "Desert Eagle",
                Description = "High velocity, heavy recoil, pierces through bodies. Upgrade: Golden + Ricochet.",
                Damage = 24f, FireRate = 0.42f, Pellets = 1, Spread = 0.002f,
                MuzzleColor = new Color(1f, 0.82f, 0.32f, 1f), ProjectileColor = new Color(0.98f, 0.76f, 0.26f, 1f),
                LootWeight = 85, SfxType = 1
            },
            new CustomGunDef {
                Id = "ray_gun", Name = "Alien Ray Gun",
                Description = "Fires ultra-bright glowing neon beams that paralyze and stun targets. Upgrade: Vivid Emerald + Shock.",
                Damage = 18f, FireRate = 0.15f, Pellets = 1, Spread = 0.0f,
                MuzzleColor = new Color(0.48f, 0.12f, 0.96f, 1f), ProjectileColor = new Color(0.62f, 0.22f, 1f, 1f),
                LootWeight = 90, SfxType = 2
            },
            new CustomGunDef {
                Id = "shotgun", Name = "Classic Shotgun",
                Description = "Tight spread; hits fish and raiders. Upgrade: Brushed Black + Multishot.",
                Damage = 10f, FireRate = 0.50f, Pellets = 5, Spread = 0.055f,
                MuzzleColor = new Color(1f, 0.90f, 0.48f, 1f), ProjectileColor = new Color(1f, 0.78f, 0.12f, 1f),
                LootWeight = 95, SfxType = 3
            },
            new CustomGunDef {
                Id = "pico_carry", Name = "Pico Carry II",
                Description = "Ultra-compact ICS SMG; high fire rate & clean aim. Upgrade: Advanced Carbide + Stabilised.",
                Damage = 13.8f, FireRate = 0.07f, Pellets = 1, Spread = 0.011f,
                MuzzleColor = new Color(0.82f, 0.18f, 0.12f, 1f), ProjectileColor = new Color(0.72f, 0.24f, 0.26f, 1f),
                LootWeight = 92, SfxType = 5
            },
            new CustomGunDef {
                Id = "wattson", Name = "Wattson RC",
                Description = "R-99 styled precision SMG with thick stabilised reload timing. Upgrade: Anodised + Muzzle.",
                Damage = 13.8f, FireRate = 0.07f, Pellets = 1, Spread = 0.0045f,
                MuzzleColor = new Color(0.22f, 0.72f, 0.96f, 1f), ProjectileColor = new Color(0.16f, 0.86f, 0.98f, 1f),
                LootWeight = 92, SfxType = 5
            },
            new CustomGunDef {
                Id = "crypto", Name = "Crypto SOS",
                Description = "Holoscreen tactical SMG with experimental targeting HUD. Upgrade: Titanium + Scope.",
                Damage = 13.8f, FireRate = 0.07f, Pellets = 1, Spread = 0.009f,
                MuzzleColor = new Color(0.86f, 0.12f, 0.20f, 1f), ProjectileColor = new Color(0.98f, 0.18f, 0.36f, 1f),
                LootWeight = 92, SfxType = 5
            },
            new CustomGunDef {
                Id = "volt", Name = "Volt Enhanced II",
                Description = "Reactive energy SMG brimming with energy charge cycles. Upgrade: Repeater + Barrel.",
                Damage = 13.8f, FireRate = 0.07f, Pellets = 1, Spread = 0.0038f,
                MuzzleColor = new Color(0.96f, 0.81f, 0.12f, 1f), ProjectileColor = new Color(1f, 0.82f, 0.12f, 1f),
                LootWeight = 92, SfxType = 5
            },
            new CustomGunDef {
                Id = "sentinel", Name = "Sentinel TAC-14",
                Description = "Slow-firing tactical DMR; massive range, high impact, extra bull zoom. Upgrade: High Caliber + Barrel.",
                Damage = 82f, FireRate = 0.22f, Pellets = 1, Spread = 0.0012f,
                MuzzleColor = new Color(0.26f, 0.82f, 0.48f, 1f), ProjectileColor = new Color(0.18f, 0.96f, 0.42f, 1f),
                LootWeight = 86, SfxType = 6
            },
            new CustomGunDef {
                Id = "father", Name = "Sentinel TAC-20",
                Description = "Single-shot AMR boasting 0.6% precision & 3.8x magnification zoom. Upgrade: High Caliber + Barrel.",
                Damage = 165f, FireRate = 0.36f, Pellets = 1, Spread = 0.0004f,
                MuzzleColor = new Color(0.96f, 0.15f, 0.28f, 1f), ProjectileColor = new Color(1f, 0.82f, 0.16f, 1f),
                LootWeight = 82, SfxType = 9
            },
            new CustomGunDef {
                Id = "shoqman", Name = "Shoqman 2",
                Description = "Multi-pump shotgun featuring red dot holographic reticle sights. Upgrade: Extended ammo + Slug fire.",
                Damage = 10f, FireRate = 0.50f, Pellets = 5, Spread = 0.055f,
                MuzzleColor = new Color(0.44f, 0.44f, 0.44f, 1f), ProjectileColor = new Color(0.26f, 0.26f, 0.26f, 1f),
                LootWeight = 94, SfxType = 7
            },
            new CustomGunDef {
                Id = "stax", Name = "Stax Zero Mag",
                Description = "Magnum high-velocity handgun equipped with a brushed gun reticle. Upgrade: Crimson + Ricochet.",
                Damage = 24f, FireRate = 0.42f, Pellets = 1, Spread = 0.0065f,
                MuzzleColor = new Color(0.68f, 0.15f, 0.18f, 1f), ProjectileColor = new Color(0.48f, 0.12f, 0.16f, 1f),
                LootWeight = 88, SfxType = 1
            },
            new CustomGunDef {
                Id = "electro", Name = "Electro Spark-60",
                Description = "Electric/Arc shotgun which shocks enemies. Upgrade: Rare Arc + Fast draw.",
                Damage = 13f, FireRate = 0.40f, Pellets = 5, Spread = 0.050f,
                MuzzleColor = new Color(0.12f, 0.44f, 0.96f, 1f), ProjectileColor = new Color(0.10f, 0.38f, 0.88f, 1f),
                LootWeight = 89, SfxType = 7
            },
            new CustomGunDef {
                Id = "gatling", Name = "Gatling Minigun",
                Description = "High armored support LMG featuring clean digital scope. Upgrade: Armored + Armored core.",
                Damage = 12f, FireRate = 0.055f, Pellets = 1, Spread = 0.016f,
                MuzzleColor = new Color(0.30f, 0.30f, 0.30f, 1f), ProjectileColor = new Color(0.22f, 0.22f, 0.22f, 1f),
                LootWeight = 91, SfxType = 0
            },
            // ⚔️ THE 5 MINECRAFT MELEE WEAPON TIERS
            new CustomGunDef {
                Id = "wooden_sword", Name = "Wooden Sword", IsMelee = true,
                Description = "Basic starter timber sword. Very weak, but great melee fallback.",
                Damage = 18f, FireRate = 0.28f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(0.65f, 0.48f, 0.28f), ProjectileColor = new Color(0.55f, 0.42f, 0.25f),
                LootWeight = 95, SfxType = 3
            },
            new CustomGunDef {
                Id = "stone_sword", Name = "Stone Sword", IsMelee = true,
                Description = "Sturdy cobblestone sword. Decent early-game melee punch.",
                Damage = 38f, FireRate = 0.28f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(0.52f, 0.52f, 0.55f), ProjectileColor = new Color(0.45f, 0.45f, 0.48f),
                LootWeight = 85, SfxType = 3
            },
            new CustomGunDef {
                Id = "gold_sword", Name = "Golden Sword", IsMelee = true,
                Description = "Shining enchanted gold sword. Extremely fast swing speed & magic crit.",
                Damage = 54f, FireRate = 0.20f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(0.92f, 0.78f, 0.18f), ProjectileColor = new Color(0.95f, 0.82f, 0.22f),
                LootWeight = 80, SfxType = 3
            },
            new CustomGunDef {
                Id = "diamond_sword", Name = "Diamond Sword", IsMelee = true,
                Description = "Razor sharp enchanted diamond blade. High damage, fast sweep radius.",
                Damage = 98f, FireRate = 0.23f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(0.18f, 0.92f, 0.88f), ProjectileColor = new Color(0.26f, 0.96f, 0.92f),
                LootWeight = 76, SfxType = 7
            },
            new CustomGunDef {
                Id = "master_sword", Name = "Master Sword", IsMelee = true,
                Description = "LEGENDARY EVIL-SLAYING BLADE! Devastating magic power & blinding radiance.",
                Damage = 145f, FireRate = 0.18f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(0.28f, 0.92f, 0.52f), ProjectileColor = new Color(0.18f, 0.85f, 0.48f),
                LootWeight = 60, SfxType = 7
            },
            new CustomGunDef {
                Id = "harpoon_fish", Name = "Pierogi Harpoon Launcher", IsMelee = true,
                Description = "TWO-HANDED ELECTRIFIED POIROT PIEROGI LAUNCHER! Right-click fires huge homing electric pierogis that fly straight and hover through walls for 10 seconds!",
                Damage = 65f, FireRate = 0.85f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(0.98f, 0.82f, 0.52f), ProjectileColor = new Color(0.98f, 0.82f, 0.52f),
                LootWeight = 72, SfxType = 9
            },
            new CustomGunDef {
                Id = "win_classic", Name = "The Watchful Eye", IsMelee = true,
                Description = "LEGENDARY UNIQUE GOLDEN BOOMERANG BLADE! Double-click right-click to throw. Catches everything in a 20m radius, whips back with pull suction gravity, and explodes for massive AoE!",
                Damage = 0f, FireRate = 0.75f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(1f, 0.82f, 0.18f), ProjectileColor = new Color(1f, 0.82f, 0.18f),
                LootWeight = 50, SfxType = 7
            },
            // 🕰️ THE SERENE DAWN OF THE WAR-BOND (CATGIRL TORMENT) (CUTEST QUEST MELEE SCYTHE EVER!)
            new CustomGunDef {
                Id = "energy_sword", Name = "The Serene Dawn of the War-Bond (Catgirl Torment)", IsMelee = true,
                Description = "🐈 LEGENDARY UNIQUE CATGIRL SCYTHE SWORD! Looks like a tiny harmless adorable catgirl torment scythe full of happy catgirls with akemi homura dark green hair! Actually a massive Dimensional Void Cleaver that slashes foes in a 44m wide sweep arc, yanks them into the void with pull, and releases a massive reality-debt explosion!",
                Damage = 142f, FireRate = 0.12f, Pellets = 1, Spread = 0f,
                MuzzleColor = new Color(0.18f, 0.82f, 0.42f), ProjectileColor = new Color(0.17f, 0.16f, 0.18f),
                LootWeight = 48, SfxType = 7
            },
            // 🐕 THE IMPERIAL WAR DOG JAW-LANCER (120 ROUND REPEATER TORMENTED WEREWOLF MOSIN!)
            new CustomGunDef {
                Id = "lancer_ar", Name = "Imperial War Dog Jaw-Lancer (Torment AR)", IsMelee = false,
                Description = "[TAP R] 🐕 LEGENDARY UNIQUE SNARLING DOG MOSIN! [L-CLICK SLASH] Picking up Imperial Dog Willow unlocks a pack of 3: 1. War Dog Nibbles 🍗: a massive roast meat drumstick yum RESTORING YOUR HP! 2. Auto Rifle Secondary Weapon. 3. Jaw-Lancer Torment Melee Weapon. L-click slash! [TAP R] Tap R converts main weapon into this basic Mosin (80 dmg). [HOLD R] Upgrade to 120-round orange cute blue cat torment werewolf repeater (120 dmg)! Foldable bayonet! ✨ BEWARE! ✨ 💡 The upper gunstock floats like levitated filled with your ammo reserve in a translucent cute 3D blue hue, showing ammo directly without any HUD!",
                Damage = 120f, FireRate = 0.055f, Pellets = 1, Spread = 0.002f,
                MuzzleColor = new Color(0.18f, 0.82f, 0.42f), ProjectileColor = new Color(0.85f, 0.14f, 0.48f),
                LootWeight = 45, SfxType = 2
            },
             new CustomGunDef {
                Id = "rocket_launcher", Name = "Rocket Launcher", Description = "Heavy anti-armor explosive launcher firing guided ordnance.", MuzzleColor = new Color(0.1f, 0.1f, 0.1f)
            },
            new CustomGunDef
            {
                Id = "raygun",
                Name = "Ray Gun",
                Description = "Sci-fi superweapon unique to comet drops.",
                BaseCost = 150,
                DamageBase = 50,
                DamageGrowthFactor = 1.35f,
                CooldownBase = 2.2f,
                AsigyPartStringOverride = "gun_raygun"
            },
            new CustomGunDef
            {
                Id = "needler",
                Name = "Needler",
                Description = "tiny diamond shards.",
                BaseCost = 160,
                DamageBase = 12,
                DamageGrowthFactor = 1.25f,
                CooldownBase = 0.15f,
                AsigyPartStringOverride = "gun_needler"
            },
            new CustomGunDef
            {
                Id = "scuba_kit",
                Name = "Scuba Diving Kit",
                Description = "Air tanks, dive helmet and headlamp. Breathe under water for 45s with no drowning while the air lasts. Upgrade: 60s Air + Flippers.",
                MuzzleColor = new Color(0.24f, 0.88f, 0.98f)
            },
            new CustomGunDef
            {
                Id = "hookshot",
                Name = "Hookshot",
                Description = "Chained grappling claw with a 48m reach. Latch onto a wall to pull yourself across, or hook a creature for 45 damage and yank it in.",
                Damage = 45f,
                FireRate = 1.2f,
                MuzzleColor = new Color(0.38f, 0.48f, 0.88f)
            },
            new CustomGunDef
            {
                Id = "portal_gun",
                Name = "Portal Gun",
                Description = "Places a blue portal (LMB) and an orange portal (RMB) on flat surfaces, 10 mana each. Kills shot through a portal earn an Interdimensional Bonus.",
                FireRate = 0.35f,
                MuzzleColor = new Color(0.14f, 0.72f, 1f)
            },
            new CustomGunDef
            {
                Id = "diamond_pickaxe",
                Name = "Diamond Pickaxe",
                IsMelee = true,
                Description = "The Bedrock-Biter. Mines Hardened Meteor Cores for double pay and safely disarms sea mines. Upgrade: +65% Damage + Cobblestone Building.",
                Damage = 40f,
                FireRate = 0.30f,
                MuzzleColor = new Color(0.22f, 0.95f, 0.90f)
            },
            new CustomGunDef
            {
                Id = "keyblade",
                Name = "Keyblade",
                IsMelee = true,
                Description = "Royal key-shaped blade. Slash up close, or cast fire and frost orbs with RMB for 25 mana. Opens kingdom chests faster.",
                Damage = 60f,
                FireRate = 0.25f,
                MuzzleColor = new Color(0.98f, 0.78f, 0.16f)
            },
            new CustomGunDef
            {
                Id = "awp_sniper",
                Name = "AWP Sniper Rifle",
                Description = "Bolt-action sniper rifle with a zoom scope and a 10-round magazine. Headshots deal 2.5x damage.",
                Damage = 165f,
                FireRate = 1.0f,
                Spread = 0.0004f,
                MuzzleColor = new Color(0.92f, 0.24f, 0.44f)
            },
            new CustomGunDef
            {
                Id = "minigun",
                Name = "M134 Minigun",
                Description = "Rotary machine gun with a 200-round drum. Hold to fire. Upgrade: +100 Clip + Laser Sight.",
                Damage = 12f,
                FireRate = 0.055f,
                Spread = 0.016f,
                MuzzleColor = new Color(0.96f, 0.78f, 0.22f)
            },
            new CustomGunDef
            {
                Id = "golden_deagle",
                Name = "Golden Deagle",
                Description = "Gold-plated Desert Eagle with a 7-round magazine. Upgrade: Dual Wield + Laser Sight.",
                Damage = 24f,
                FireRate = 0.42f,
                Spread = 0.002f,
                MuzzleColor = new Color(1f, 0.82f, 0.18f)
            },
            new CustomGunDef
            {
                Id = "handsome_jack",
                Name = "The Handsome Jack",
                Description = "Walnut and brass lever-action rifle with an 8-round tube. Headshots deal 2.5x damage. Upgrade: Quick-Lever + 10-Round Tube.",
                Damage = 60f,
                FireRate = 0.55f,
                Spread = 0.002f,
                MuzzleColor = new Color(0.94f, 0.72f, 0.22f)
            },
            new CustomGunDef
            {
                Id = "handgun",
                Name = "The Handgun",
                Description = "Plain silver pistol with a 10-round magazine. A dependable sidearm. Upgrade: Double Bang + Laser Sight.",
                Damage = 25f,
                FireRate = 0.25f,
                Spread = 0.01f,
                MuzzleColor = new Color(0.94f, 0.95f, 0.98f)
            },
            new CustomGunDef
            {
                Id = "dragon_scimitar",
                Name = "Dragon Scimitar",
                IsMelee = true,
                Description = "Curved dragon-metal blade with quick slashes. Upgrade: 2x Damage + Dragon Defender + Special Attack.",
                Damage = 38f,
                FireRate = 0.28f,
                MuzzleColor = new Color(0.76f, 0.11f, 0.09f)
            }
        };

        /// <summary>
        /// Ids in this list are left out of the vending candidates. They can still be rolled
        /// through the eligible fallback once no candidates remain.
        /// </summary>
        public static List<string> DeathLockedCustomGuns = new List<string>();

        /// <summary>
        /// StartVendingRoll does not use this. SpawnVisibleRpgRocket compares it with 0.35 to
        /// decide whether an upgraded rocket tries to lock on.
        /// </summary>
        private static float adsProgress = 0f;
    }
}

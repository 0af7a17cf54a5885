/*
 * Draws one perk-draft card per call with Unity's immediate-mode GUI, choosing between a locked
 * card back, a face-down card waiting to be revealed, and a face-up perk card. The per-slot arrays
 * hold animation state for each card index: entry, spin, pre-flip and hover timers, plus the spin
 * start angle. DrawSleekCard reads those timers and turns them into easing curves, offsets and
 * scale factors. It combines them into a single GUI.matrix that scales and rotates the card about
 * its centre, draws every layer inside that transform, and restores the previous matrix at the
 * end. Clicks on either visible side go to HandleCardClick with the slot index.
 */
using BepInEx;
using FishNet.Connection;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// One reveal flag per draft slot, so the index passed to DrawSleekCard must be 0 to 2
        /// here. When a slot's flag is true the flip animates toward 0 degrees and the front can
        /// show; when it is false the flip heads to 180 degrees and only the back is drawn.
        /// </summary>
        public static bool[] CardRevealed = new bool[3];

        private Texture2D progressBarBg;
        private Texture2D progressBarFill;
        /// <summary>
        /// Per-slot flip timing. Elapsed time divided by duration gives the flip progress t. The
        /// start angle is where the lerp toward the target angle begins, so a card can turn from
        /// whichever angle it was last given.
        /// </summary>
        private static float[] cardSpinTimer;
        private static float[] cardSpinDuration;
        private static float[] cardStartDegrees;
        /// <summary>
        /// Pre-flip shake timer for each slot. A negative value means no shake is running. A value
        /// of zero or more is measured against the shared duration to build up the shake strength.
        /// </summary>
        private static float[] cardPreFlipTimer;
        private static float cardPreFlipDuration;
        /// <summary>
        /// Hover state per slot. DrawSleekCard writes the hovered flags each call but only reads
        /// the hover animation value, which runs from 0 (idle) to 1 (fully hovered).
        /// </summary>
        private static float[] cardHoverAnim;
        private static bool[] cardHoveredFlags;
        /// <summary>
        /// Per-slot entry timer with one shared duration. Their ratio drives the slide-up and
        /// grow-in easing at the top of DrawSleekCard.
        /// </summary>
        private static float[] cardEntryTimer;
        private static float cardEntryDuration;
        /// <summary>
        /// Rounded backgrounds: the button texture for idle and hovered states, and separate effect
        /// panels for cards that have a debuff, pure-buff cards, and the risk block.
        /// </summary>
        private Texture2D roundedBtnTex;
        private Texture2D roundedBtnHoverTex;
        private Texture2D roundedBuffTex;
        private Texture2D roundedPureBuffTex;
        private Texture2D roundedDebuffTex;

        /// <summary>
        /// Lays out the card in fixed pixel offsets from baseRect, with rows at y+76, y+204, y+288
        /// and y+372, so content only fits a card tall enough for that column (at least about 410
        /// pixels).
        /// </summary>
        private void DrawSleekCard(int index, CardDefinition card, Rect baseRect, bool hasPoints)
        {
            // Entry slide mapping (spawns slightly below, glides up)
            float entryT = Mathf.Clamp01(cardEntryTimer[index] / cardEntryDuration);
            // Ease-out cubic: fast at the start, slow at the end. At entryT 0.5, invT is 0.5, so
            // entryEase = 1 - 0.125 = 0.875. That leaves entryY at 0.125 * 34 = 4.25 px below its
            // resting place and entryScale at about 0.989.
            float invT = 1f - entryT;
            float entryEase = 1f - (invT * invT * invT);
            float entryY = (1f - entryEase) * 34f;
            float entryScale = Mathf.Lerp(0.910f, 1.000f, entryEase);

            // If no point available, draw locked card back
            if (!hasPoints)
            {
                // The locked card only slides in. It gets no matrix transform, scale, hover or
                // flip, and it returns before GUI.matrix is changed, so nothing needs restoring on
                // this path.
                Rect lockedRect = new Rect(baseRect.x, baseRect.y + entryY, baseRect.width, baseRect.height);

                // Zoomed out glow behind card
                Texture2D glowTex = GetCardBackGlowTex();
                if (glowTex != null)
                {
                    // The glow is drawn 16 px larger on every side so it shows as a halo around
                    // the card back.
                    GUI.DrawTexture(new Rect(lockedRect.x - 16f, lockedRect.y - 16f, lockedRect.width + 32f, lockedRect.height + 32f), glowTex);
                }

                Texture2D lockedBack = RoguelikePlugin.CardArtGenerator.GetCardBackTex();
                if (lockedBack != null)
                {
                    GUI.DrawTexture(lockedRect, lockedBack);
                }
                else
                {
                    GUI.DrawTexture(lockedRect, cardBgTex);
                }

                GUIStyle pillStyle = new GUIStyle(GUI.skin.label);
                pillStyle.alignment = TextAnchor.MiddleCenter;
                pillStyle.fontSize = 14;
                pillStyle.fontStyle = FontStyle.Bold;
                pillStyle.normal.textColor = new Color(0.98f, 0.86f, 0.25f);

                float w = lockedRect.width - 44f;
                float pillH = 112f; 
                // Centres the 112 px pill vertically, then raises it 16 px so it clears the footer
                // pill near the card's bottom.
                Rect pillRect = new Rect(lockedRect.x + 22f, lockedRect.y + (lockedRect.height - pillH) / 2f - 16f, w, pillH);
                GUI.DrawTexture(pillRect, roundedPillTex != null ? roundedPillTex : hudBgTex);

                DrawShadowLabel(new Rect(pillRect.x, pillRect.y + 12f, pillRect.width, 22f), "TIER UNLOCK REQUIRED", pillStyle);

                // Draw tier progress bar inside locked card
                float barW = w - 32f;
                float barH = 10f;
                float barX = pillRect.x + 16f;
                float barY = pillRect.y + 42f;

                Rect barBgRect = new Rect(barX, barY, barW, barH);
                GUI.DrawTexture(barBgRect, progressBarBg);

                // Share of the current tier already caught. For example, 3 of 10 fish fills 30% of
                // the bar. Clamp01 keeps the fill inside the bar even if the count passes the
                // target.
                float fillRatio = Mathf.Clamp01((float)FishTowardCurrentTier / (float)CurrentTierTargetFish);
                if (fillRatio > 0.001f)
                {
                    // The fill is inset 1 px on each side so the background shows as a thin frame.
                    // Ratios of 0.001 or less are skipped rather than drawn as a sliver.
                    GUI.DrawTexture(new Rect(barX + 1f, barY + 1f, (barW - 2f) * fillRatio, barH - 2f), progressBarFill);
                }

                GUIStyle barLabelStyle = new GUIStyle(GUI.skin.label);
                barLabelStyle.alignment = TextAnchor.MiddleCenter;
                barLabelStyle.fontSize = 11; 
                barLabelStyle.normal.textColor = new Color(0.88f, 0.94f, 1f);

                // Mathf.Max keeps the hint at 1 or more. At 3 of 10 it reads 7 more fish, and once
                // the count reaches or passes the target it still says 1.
                int needed = Mathf.Max(1, CurrentTierTargetFish - FishTowardCurrentTier);
                GUI.Label(new Rect(pillRect.x + 6f, pillRect.y + 58f, pillRect.width - 12f, 44f),
                    $"Tier {CurrentUnlockTier}: {FishTowardCurrentTier}/{CurrentTierTargetFish} Fish Caught\n({needed} more fish to earn 1 Perk Point)", barLabelStyle);

                // Lowered LOCKED (0/1 POINTS) text
                Rect lockLabelRect = new Rect(lockedRect.x + 20f, lockedRect.y + lockedRect.height - 54f, lockedRect.width - 40f, 38f);
                GUI.DrawTexture(lockLabelRect, roundedPillTex != null ? roundedPillTex : hudBgTex);

                GUIStyle footerStyle = new GUIStyle(GUI.skin.label);
                footerStyle.alignment = TextAnchor.MiddleCenter;
                footerStyle.fontSize = 12;
                footerStyle.fontStyle = FontStyle.Bold;
                footerStyle.normal.textColor = new Color(0.55f, 0.6f, 0.7f);
                GUI.Label(lockLabelRect, "LOCKED (0/1 POINTS)", footerStyle);
                return;
            }

            // Revealed state
            bool showBack = CardRevealed[index];

            // Idle hover state
            bool hovered = baseRect.Contains(Event.current.mousePosition);
            // The hover flag comes from the untransformed baseRect, not from the lifted and scaled
            // rectangle drawn below.
            cardHoveredFlags[index] = hovered;
            float hoverAnim = cardHoverAnim[index];
            // Eases the raw hover value. At hoverAnim 0.5 the result is 1 - 0.5³ = 0.875, so most
            // of the hover lift and scale appears early.
            float hoverEased = 1f - Mathf.Pow(1f - hoverAnim, 3f); // EaseOutCubic

            // Flip progress from 0 to 1. The ease-in-out below maps t 0.25 to 0.0625 and t 0.75 to
            // 0.9375, giving a slow start and end with a fast middle.
            float t = Mathf.Clamp01(cardSpinTimer[index] / cardSpinDuration[index]);
            // Smooth cubic ease-in-out for flip timing
            float easedT = t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            // Client just simulates visual rotation (0=Front, 180=Back), no RNG
            float targetDegrees = CardRevealed[index] ? 0f : 180f;
            // For example, a card revealed from a start of 180 degrees sits at 90 degrees halfway
            // through the eased flip. That is edge-on, where the displayed face switches.
            float currentDegrees = Mathf.Lerp(cardStartDegrees[index], targetDegrees, easedT);

            float time = (float)animStopwatch.Elapsed.TotalSeconds;

            // Gentle idle bob once the flip has finished
            float idleBob = t >= 1f ? Mathf.Sin(time * 2.2f + index * 1.4f) * 2.5f * (1f - hoverEased * 0.6f) : 0f;
            // Rarity is compared by enum order, so this is true for Epic and every rarity declared
            // after it.
            bool isEpicOrBetter = card.Rarity >= CardRarity.Epic;
            float flipLiftY = idleBob;
            float flipScale = 1f;
            float shakeX = 0f;
            float tilt = 0f;

            // The pre-flip shake takes priority over the flip motion and hides the idle bob, since
            // it replaces flipLiftY's role with a horizontal shake and tilt.
            if (cardPreFlipTimer[index] >= 0f)
            {
                // Pre-flip shake that builds up before the reveal
                float preT = Mathf.Clamp01(cardPreFlipTimer[index] / cardPreFlipDuration);
                // At preT 0.5 the horizontal shake reaches ±9 px, the tilt ±4.75 degrees and the
                // scale 1.025. All three grow linearly as the timer approaches its duration.
                float shakeAmp = 4f + 10f * preT;
                shakeX = Mathf.Sin(time * 68f + index) * shakeAmp;
                tilt = Mathf.Cos(time * 54f + index) * (2.5f + 4.5f * preT);
                flipScale = 1f + 0.05f * preT;
            }
            else if (t < 1f)
            {
                // These branches run only while the flip is in progress; once t reaches 1 the card
                // keeps the idle bob and a scale of 1.
                if (isEpicOrBetter)
                {
                    // High cards jump up, then drop back with a small squash
                    if (t < 0.58f)
                    {
                        // Rise phase covering the first 58% of the flip. At t 0.29, rise =
                        // sin(π/4) ≈ 0.707, which lifts the card about 24 px and scales it to
                        // about 1.127.
                        float rise = Mathf.Sin(t / 0.58f * Mathf.PI * 0.5f);
                        flipLiftY = -34f * rise;
                        flipScale = 1f + 0.18f * rise;
                    }
                    else
                    {
                        // Fall phase over the remaining 42%. Squared easing speeds up the drop,
                        // and scale lerps 1.18 to 0.93 until fall 0.72, then springs back to 1. At
                        // t 0.79, fall is 0.5, so the lift is -25.5 px and the scale is about
                        // 1.006.
                        float fall = (t - 0.58f) / 0.42f;
                        float fallEased = fall * fall;
                        flipLiftY = Mathf.Lerp(-34f, 0f, fallEased);
                        flipScale = fall < 0.72f
                            ? Mathf.Lerp(1.18f, 0.93f, fall / 0.72f)
                            : Mathf.Lerp(0.93f, 1f, (fall - 0.72f) / 0.28f);
                    }
                }
                else
                {
                    // Lower-rarity cards make a single arc that peaks at t 0.5, with a 16 px lift
                    // and 1.08 scale.
                    flipLiftY = -Mathf.Sin(t * Mathf.PI) * 16f;
                    flipScale = 1f + Mathf.Sin(t * Mathf.PI) * 0.08f;
                }
            }

            // Micro hover animation modifiers
            float extraLiftY = -12f * hoverEased;
            float extraScale = 1.000f + 0.038f * hoverEased;
            // All scale sources multiply. For example, a settled, fully hovered card is 1 × 1 ×
            // 1.038.
            float finalScale = entryScale * flipScale * extraScale;

            Rect cardRect = new Rect(baseRect.x + shakeX, baseRect.y + entryY + flipLiftY + extraLiftY, baseRect.width, baseRect.height);
            float radians = currentDegrees * Mathf.Deg2Rad;
            float absCos = Mathf.Abs(Mathf.Cos(radians));
            float sinRad = Mathf.Sin(radians);
            // Horizontal scale follows |cos| of the flip angle so the card narrows to a sliver
            // when edge-on. The 0.03 floor keeps it from collapsing to zero width at 90 degrees.
            float scaleX = Mathf.Max(0.030f, absCos) * finalScale;
            float scaleY = finalScale;
            // The back shows while the angle is past 90 degrees, where cos is negative, or
            // whenever the slot is not revealed. As a result an unrevealed card never shows its
            // front, even mid-spin.
            bool isBackVisible = Mathf.Cos(radians) < 0f || !showBack;
            // Adds a small wobble during the flip that fades as t approaches 1. At t 0.5 and 90
            // degrees it is 4.5 × 0.5 = 2.25 degrees on top of any pre-flip tilt.
            float rotation = tilt + (t < 1f ? sinRad * 4.5f * (1f - t) : 0f);

            Matrix4x4 oldMatrix = GUI.matrix;
            Vector3 pivot = new Vector3(cardRect.center.x, cardRect.center.y, 0f);
            // Moves the card centre to the origin, applies rotation and scale, then moves it back,
            // so the card shrinks and turns about its own centre instead of the screen corner.
            // Multiplying onto oldMatrix keeps any outer GUI transform.
            GUI.matrix = oldMatrix
                * Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, rotation), new Vector3(scaleX, scaleY, 1f))
                * Matrix4x4.Translate(-pivot);

            // Rarity glow behind the card
            Color rarityColor = card.RarityColor;

            // Back side -> simple card back glow
            // Front side -> glow tinted by rarity
            Texture2D customGlowTex = isBackVisible ? GetCardBackGlowTex() : GetCardGlowTex(card.Rarity, rarityColor);
            if (customGlowTex != null)
            {
                float glowSize = 22f + hoverEased * 12f;
                // Glow alpha pulses around 0.84, rising with hover. When fully hovered it peaks at
                // 1.1 and is clamped to 1.
                float alpha = Mathf.Clamp01(0.84f + 0.16f * hoverEased + 0.10f * Mathf.Sin(time * 4.5f + index));
                Color oldColor = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, alpha);
                GUI.DrawTexture(new Rect(
                    cardRect.x - glowSize,
                    cardRect.y - glowSize + 2f,
                    cardRect.width + glowSize * 2f,
                    cardRect.height + glowSize * 2f
                ), customGlowTex);
                // Restores the caller's GUI.color so the tint does not leak into the layers drawn
                // next.
                GUI.color = oldColor;
            }

            // Back casing
            if (isBackVisible)
            {
                GUI.color = Color.white;
                // Two stacked rounded layers, white at 4 px out and dark at 2 px out, leave a 2 px
                // white rim around a 2 px dark band.
                GUI.DrawTexture(new Rect(cardRect.x - 4f, cardRect.y - 4f, cardRect.width + 8f, cardRect.height + 8f), roundedPillTex != null ? roundedPillTex : cardBgTex);
                GUI.color = new Color(0.08f, 0.06f, 0.05f, 1f);
                GUI.DrawTexture(new Rect(cardRect.x - 2f, cardRect.y - 2f, cardRect.width + 4f, cardRect.height + 4f), roundedPillTex != null ? roundedPillTex : cardBgTex);
                GUI.color = Color.white;

                Texture2D backTex = RoguelikePlugin.CardArtGenerator.GetCardBackTex();
                if (backTex != null)
                {
                    GUI.DrawTexture(cardRect, backTex);
                }
                else
                {
                    GUI.DrawTexture(cardRect, cardBgTex);
                }

                Texture2D logoBannerTex = GetReelboundLogoBannerTex();
                if (logoBannerTex != null)
                {
                    float bannerW = cardRect.width - 28f;
                    // The banner height is 35% of its width, and ScaleToFit keeps the logo's own
                    // aspect ratio inside that box.
                    float bannerH = bannerW * 0.35f;
                    float bx = cardRect.x + 14f;
                    float by = cardRect.y + 68f;
                    GUI.DrawTexture(new Rect(bx, by, bannerW, bannerH), logoBannerTex, ScaleMode.ScaleToFit, true);
                }

                float btnW = cardRect.width - 48f;
                float btnH = 84f;
                Rect btnRect = new Rect(cardRect.x + 24f, cardRect.y + (cardRect.height - btnH) / 2f + 78f, btnW, btnH);
                // Switches on the raw hover value, not the eased one, so the hover texture appears
                // once hoverAnim passes 0.35.
                GUI.DrawTexture(btnRect, hoverAnim > 0.35f ? roundedBtnHoverTex : roundedPillTex);

                GUIStyle btnStyle = new GUIStyle(GUI.skin.label);
                Font hudFont = GetHudCartoonFont();
                Font bodyFont = GetCardBodyFont();
                if (hudFont != null) btnStyle.font = hudFont;
                btnStyle.alignment = TextAnchor.MiddleCenter;
                btnStyle.fontSize = 16;
                btnStyle.fontStyle = FontStyle.Bold;
                btnStyle.normal.textColor = Color.Lerp(new Color(0.99f, 0.87f, 0.36f), Color.white, hoverAnim);
                DrawShadowLabel(new Rect(btnRect.x, btnRect.y + 10f, btnRect.width, 24f), "CLICK TO REVEAL", btnStyle);

                GUIStyle slotStyle = new GUIStyle(GUI.skin.label);
                if (bodyFont != null) slotStyle.font = bodyFont;
                slotStyle.alignment = TextAnchor.MiddleCenter;
                slotStyle.fontSize = 13;
                slotStyle.normal.textColor = new Color(0.88f, 0.94f, 1f);
                GUI.Label(new Rect(btnRect.x, btnRect.y + 36f, btnRect.width, 40f), $"Slot #{index + 1} [F{index + 1}]\nInspect before drafting", slotStyle);

                // An invisible button covering the whole card makes the back clickable anywhere,
                // not only on the drawn reveal button.
                if (GUI.Button(cardRect, GUIContent.none, GUIStyle.none))
                {
                    HandleCardClick(index);
                }
            }
            else
            {
                float x = cardRect.x;
                float y = cardRect.y;
                float width = cardRect.width;
                float height = cardRect.height;

                // Border particles for epic and legendary cards
                if (Event.current.type == EventType.Repaint && card.Rarity >= CardRarity.Epic)
                {
                    // OnGUI runs several event passes per frame, so particles spawn only on
                    // Repaint, once per frame. That is 5 for Legendary and 3 for other
                    // Epic-or-better cards, doubled while hovered.
                    int count = card.Rarity == CardRarity.Legendary ? 5 : 3;
                    int modCount = hovered ? count * 2 : count;
                    SpawnCardBorderParticles(cardRect, card.Rarity, rarityColor, modCount, null);
                }

                // Custom card border (colored card border based on rarity)
                GUI.color = Color.white;
                // Three stacked rounded layers at 6, 4 and 2 px out produce concentric 2 px bands:
                // white, then dark, then the rarity colour.
                GUI.DrawTexture(new Rect(x - 6f, y - 6f, width + 12f, height + 12f), roundedPillTex != null ? roundedPillTex : cardBgTex);
                GUI.color = new Color(0.08f, 0.06f, 0.05f, 1f);
                GUI.DrawTexture(new Rect(x - 4f, y - 4f, width + 8f, height + 8f), roundedPillTex != null ? roundedPillTex : cardBgTex);
                GUI.color = rarityColor;
                GUI.DrawTexture(new Rect(x - 2f, y - 2f, width + 4f, height + 4f), roundedPillTex != null ? roundedPillTex : cardBgTex);
                GUI.color = Color.white;

                // Main card casing (front)
                Texture2D frontTex = GetCardFrameTex(card.Rarity, rarityColor);
                if (frontTex != null)
                {
                    GUI.DrawTexture(cardRect, frontTex);
                }
                else
                {
                    GUI.DrawTexture(cardRect, cardBgTex);
                }

                // Header fill dashboard
                Rect headerPanelRect = new Rect(x + 8f, y + 7f, width - 16f, 66f);
                
                // High contrast separate floating header backdrop plate
                GUI.color = new Color(0.08f, 0.06f, 0.05f, 0.98f); // Ultra-dark carved edge
                // The dark plate is 2 px larger than the walnut inset drawn next, giving the
                // header a thin dark edge.
                GUI.DrawTexture(new Rect(headerPanelRect.x - 2f, headerPanelRect.y - 2f, headerPanelRect.width + 4f, headerPanelRect.height + 4f), roundedPillTex != null ? roundedPillTex : hudBgTex);
                
                GUI.color = new Color(0.38f, 0.22f, 0.12f, 0.96f); // Rich deep walnut inset
                GUI.DrawTexture(headerPanelRect, roundedPillTex != null ? roundedPillTex : hudBgTex);
                GUI.color = Color.white;

                // Pulsing bright rim overlay
                Texture2D brightRimTex = GetCardBrightRimTex(card.Rarity, rarityColor);
                if (brightRimTex != null)
                {
                    // The rim overlay runs from about 0.55 alpha when idle to full with hover,
                    // with a ±0.12 pulse whose phase is offset by slot index.
                    float overlayAlpha = Mathf.Clamp01(0.55f + 0.45f * hoverEased + 0.12f * Mathf.Sin(time * 5f + index));
                    Color oldOverlayColor = GUI.color;
                    GUI.color = new Color(1f, 1f, 1f, overlayAlpha);
                    GUI.DrawTexture(cardRect, brightRimTex);
                    GUI.color = oldOverlayColor;
                }

                // Draw rarity label cleanly INSIDE the header block, centered horizontally
                Rect rarityPillRect = new Rect(x + 16f, y + 10f, width - 32f, 22f);
                GUI.color = new Color(0.05f, 0.08f, 0.14f, 0.94f);
                GUI.DrawTexture(rarityPillRect, roundedPillTex != null ? roundedPillTex : hudBgTex);
                // Outlines the rarity pill in the rarity colour at 75% alpha so it reads against
                // the dark fill.
                DrawBorder(rarityPillRect, 1, new Color(rarityColor.r, rarityColor.g, rarityColor.b, 0.75f));
                GUI.color = Color.white;

                Font hudFont = GetHudCartoonFont();
                Font bodyFont = GetCardBodyFont();

                GUIStyle rarityStyle = new GUIStyle(GUI.skin.label);
                if (hudFont != null) rarityStyle.font = hudFont;
                rarityStyle.alignment = TextAnchor.MiddleCenter;
                rarityStyle.fontSize = 12;
                rarityStyle.fontStyle = FontStyle.Bold;
                rarityStyle.normal.textColor = rarityColor;
                DrawShadowLabel(rarityPillRect, $"{card.RarityLabel.ToUpper()} • {card.Archetype.ToUpper()}", rarityStyle);

                // Bold card title centered under the rarity pill
                GUIStyle titleStyle = new GUIStyle(GUI.skin.label);
                if (hudFont != null) titleStyle.font = hudFont;
                titleStyle.alignment = TextAnchor.MiddleCenter;
                titleStyle.fontSize = 17;
                titleStyle.fontStyle = FontStyle.Bold;
                titleStyle.normal.textColor = Color.white;
                DrawShadowLabel(new Rect(x + 10f, y + 31f, width - 20f, 23f), card.Title, titleStyle);

                // Elegant centered subtitle
                GUIStyle subStyle = new GUIStyle(GUI.skin.label);
                if (bodyFont != null) subStyle.font = bodyFont;
                subStyle.alignment = TextAnchor.MiddleCenter;
                subStyle.fontSize = 11;
                subStyle.fontStyle = FontStyle.Italic;
                subStyle.normal.textColor = new Color(0.84f, 0.93f, 1f); // Bright frost white-blue
                GUI.Label(new Rect(x + 10f, y + 54f, width - 20f, 17f), card.Subtitle, subStyle);

                // Card artwork backdrop
                Rect artRect = new Rect(x + 18f, y + 76f, width - 36f, 122f);
                GUI.color = new Color(0.04f, 0.05f, 0.09f, 1f);
                // The backdrop extends 2 px past the art area, framing the art. If neither custom
                // nor generated art is drawn, only this dark block shows.
                GUI.DrawTexture(new Rect(artRect.x - 2f, artRect.y - 2f, artRect.width + 4f, artRect.height + 4f), Texture2D.whiteTexture);
                GUI.color = Color.white;
                
                // Custom artwork is tried first. The generated card art is drawn only when
                // DrawCustomCardArtwork returns false.
                if (!DrawCustomCardArtwork(artRect, card))
                {
                    Texture2D artTex = RoguelikePlugin.CardArtGenerator.GetCardArt(card);
                    if (artTex != null)
                    {
                        GUI.DrawTexture(artRect, artTex);
                    }
                }
                DrawBorder(artRect, 1, new Color(rarityColor.r, rarityColor.g, rarityColor.b, 0.55f));

                // Effect block
                float effectBlockY = y + 204f;
                // With a debuff the buff panel spans y+204 to y+284, leaving room for the risk
                // block at y+288 to y+366. Without one it stretches 162 px to end at the same
                // y+366, just above the select button at y+372.
                float effectBlockH = card.HasDebuff ? 80f : 162f;
                Rect effectPanel = new Rect(x + 16f, effectBlockY, width - 32f, effectBlockH);
                GUI.DrawTexture(effectPanel, card.HasDebuff ? roundedBuffTex : roundedPureBuffTex);

                GUIStyle effHeaderStyle = new GUIStyle(GUI.skin.label);
                if (hudFont != null) effHeaderStyle.font = hudFont;
                effHeaderStyle.fontSize = 12;
                effHeaderStyle.fontStyle = FontStyle.Bold;
                effHeaderStyle.normal.textColor = card.HasDebuff ? new Color(0.36f, 0.96f, 0.68f) : rarityColor;
                GUI.Label(new Rect(effectPanel.x + 10f, effectPanel.y + 4f, effectPanel.width - 20f, 17f), card.HasDebuff ? "POSITIVE BUFF" : "PURE BUILD (NO RISK)", effHeaderStyle);

                GUIStyle effBodyStyle = new GUIStyle(GUI.skin.label);
                if (bodyFont != null) effBodyStyle.font = bodyFont;
                effBodyStyle.wordWrap = true;
                effBodyStyle.fontSize = 13;
                effBodyStyle.fontStyle = FontStyle.Bold;
                effBodyStyle.normal.textColor = new Color(0.97f, 0.99f, 1f);
                GUI.Label(new Rect(effectPanel.x + 10f, effectPanel.y + 22f, effectPanel.width - 20f, effectPanel.height - 25f), card.PositiveText, effBodyStyle);

                if (card.HasDebuff)
                {
                    Rect negBlockRect = new Rect(x + 16f, y + 288f, width - 32f, 78f);
                    GUI.DrawTexture(negBlockRect, roundedDebuffTex);

                    GUIStyle negHeaderStyle = new GUIStyle(GUI.skin.label);
                    if (hudFont != null) negHeaderStyle.font = hudFont;
                    negHeaderStyle.fontSize = 12;
                    negHeaderStyle.fontStyle = FontStyle.Bold;
                    negHeaderStyle.normal.textColor = new Color(1f, 0.56f, 0.56f);
                    GUI.Label(new Rect(negBlockRect.x + 10f, negBlockRect.y + 4f, negBlockRect.width - 20f, 17f), "RISK / TRADE-OFF", negHeaderStyle);

                    // Reuses the buff body style, so both effect texts share the same font, size
                    // and wrapping.
                    GUI.Label(new Rect(negBlockRect.x + 10f, negBlockRect.y + 22f, negBlockRect.width - 20f, negBlockRect.height - 25f), card.NegativeText, effBodyStyle);
                }

                // Sleek glowing rounded action button
                Rect selectBtnRect = new Rect(x + 18f, y + 372f, width - 36f, 38f);
                // The button highlights when the pointer is over either the button itself or
                // anywhere on the card.
                bool btnHovered = selectBtnRect.Contains(Event.current.mousePosition) || hovered;
                GUI.DrawTexture(selectBtnRect, btnHovered ? roundedBtnHoverTex : roundedBtnTex);

                GUIStyle actionStyle = new GUIStyle(GUI.skin.label);
                if (hudFont != null) actionStyle.font = hudFont;
                actionStyle.alignment = TextAnchor.MiddleCenter;
                actionStyle.fontSize = 14;
                actionStyle.fontStyle = FontStyle.Bold;
                actionStyle.normal.textColor = Color.white;
                DrawShadowLabel(selectBtnRect, $"SELECT PERK [F{index + 1}]", actionStyle);

                // As on the back, the click area is the whole card, so the select button drawing
                // is a visual cue only.
                if (GUI.Button(cardRect, GUIContent.none, GUIStyle.none))
                {
                    HandleCardClick(index);
                }

                // White shimmer sheen that sweeps across the face while the flip finishes
                if (t < 0.98f)
                {
                    // The sheen position follows the flip angle's sine, so it slides across the
                    // face as the card turns. Its alpha, 0.3 × (1 - t), fades to nothing near the
                    // end of the flip.
                    float sheenProgress = sinRad * 0.5f + 0.5f;
                    float sheenX = x + sheenProgress * (width - 32f);
                    Color oldSheenColor = GUI.color;
                    GUI.color = new Color(1f, 0.97f, 0.85f, 0.30f * (1f - t));
                    GUI.DrawTexture(new Rect(sheenX, y + 8f, 28f, cardRect.height - 16f), Texture2D.whiteTexture);
                    GUI.color = oldSheenColor;
                }
                else if (card.Rarity >= CardRarity.Rare)
                {
                    // Periodic reflection beam tinted by rarity
                    float loopT = (float)Mathf.Repeat(time * 0.45f + index * 0.33f, 2.5f);
                    if (loopT < 1f)
                    {
                        float beamX = Mathf.Lerp(x + 8f, x + width - 34f, loopT);
                        Color oldBeamColor = GUI.color;
                        // Beam alpha follows a half sine, peaking at 0.16 in the middle of the
                        // sweep and fading at both edges.
                        float beamAlpha = 0.16f * Mathf.Sin(loopT * Mathf.PI);
                        GUI.color = new Color(rarityColor.r, rarityColor.g, rarityColor.b, beamAlpha);
                        GUI.DrawTexture(new Rect(beamX, y + 10f, 26f, cardRect.height - 20f), Texture2D.whiteTexture);
                        GUI.color = oldBeamColor;
                    }
                }
            }

            // Restores the caller's matrix. Without this, the card's scale and rotation would
            // apply to everything drawn after this card.
            GUI.matrix = oldMatrix;
        }
    }
}

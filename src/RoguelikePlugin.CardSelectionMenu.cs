/*
 * Draws the plugin's IMGUI overlays. A pulsing prompt box shows either a meteor-ammo guide or one
 * of six tutorial steps. A top panel slides down with the three-card draft, a reroll control,
 * developer-only buttons, a party status strip and fading sparkle particles. The panel raises the
 * shared activeMenuBottomY to its bottom edge, and the prompt box reads that value to place itself
 * just below it. For the prompt to follow the panel in the same frame, the panel must be drawn
 * first. Text shadows come from DrawShadowLabel, which briefly recolours the style it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BepInEx;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Object;
using FishNet.Serializing;
using FishNet.Managing.Server;
using FishNet.Managing.Client;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    // ==========================================
    // BEPINEX PLUGIN & UI STRUCTURES
    // ==========================================
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Fish progress counters; FishTowardCurrentTier is compared with CurrentTierTargetFish to
        /// build the header's "x/y FISH" and the "catch N more fish" line.
        /// </summary>
        public static int TotalFishCaught = 0;
        public static int CurrentUnlockTier = 1;
        public static int FishTowardCurrentTier = 0;
        /// <summary>
        /// The reroll button is active only while this is above zero and perk points are banked; at
        /// zero its label reads "REROLL USED (0 LEFT)".
        /// </summary>
        public static int RerollsRemaining = 0;


        /// <summary>
        /// The menu reads indexes 0, 1 and 2 without a length check, so this needs at least three
        /// slots when the panel draws; null slots are skipped.
        /// </summary>
        public static CardDefinition[] CurrentDraft = null;


        /// <summary>
        /// Sparkles drawn over the panel every frame; each one's opacity and size come from its
        /// Life over MaxLife ratio.
        /// </summary>
        private static List<CardBorderParticle> borderParticles = new List<CardBorderParticle>();

        /// <summary>
        /// Runs from 0 to 1 and drives the panel's slide; at 0 the panel sits a full panel height
        /// above the screen top.
        /// </summary>
        private float menuSlideProgress = 0f;



        // ==========================================
        // TUTORIAL PROMPT STATE
        // ==========================================
        private static bool isTutorialActive = false;
        /// <summary>
        /// Clamped to 0..5 when drawn and used to index the six tutorial headers and bodies.
        /// </summary>
        private static int tutorialStep = 0;

        // METEOR AMMO GUIDE POPUP STATE
        private static int meteorAmmoGuideStep = 0;
        /// <summary>
        /// When empty, the guide text shows "WONDER WEAPON" instead.
        /// </summary>
        private static string meteorAmmoGuideGunName = "";

        // ==========================================
        // BOTTOM-LEFT PLAYER HUD OVERLAY (Left-Middle Pill)
        // ==========================================
        private Texture2D roundedPillTex;

        // ==========================================
        // PROMPT ANCHORING
        // ==========================================
        private static float activeMenuBottomY = 0f;

        /// <summary>
        /// Vertical position used by the prompt boxes when activeMenuBottomY is zero or negative,
        /// meaning no panel has claimed space.
        /// </summary>
        private static float tutorialDefaultY = 0f;

        /// <summary>
        /// Draws at most one box per call: the meteor guide when the tutorial is inactive,
        /// otherwise the current tutorial step.
        /// </summary>
        private void DrawTutorialPromptBox()
        {
            // True when the cursor is unlocked but none of the listed menus is open; the prompt
            // boxes stay hidden in that state.
            bool cursorOpenForMenus = Cursor.lockState != CursorLockMode.Locked && !IsTopMenuOpen && !IsVendingOpen && !IsBuffsOverlayOpen && !IsRadialMenuOpen;

            // HIGH-IMPACT TEMPORARY METEOR AMMO GUIDE POPUP BOX (DEMANDS SHOOT / CLOSE)
            if (!isTutorialActive)
            {
                // The guide appears only at step 1 and is hidden when the cursor is freed or the
                // debug or vending menu is open.
                bool canShowMeteorGuide = meteorAmmoGuideStep == 1 && !cursorOpenForMenus && !IsDebugMenuOpen && !IsVendingOpen;

                if (canShowMeteorGuide)
                {
                    // Alpha swings between 0.35 and 1.0; the absolute value of sin at 6.5 rad/s
                    // repeats every pi/6.5, about 0.48 seconds.
                    float pulseAlpha = 0.35f + 0.65f * Mathf.Abs(Mathf.Sin(Time.time * 6.5f));
                    float boxW = 500f;
                    float boxH = 102f;

                    // Sits 10px under the active panel but never closer than 12px to the screen
                    // bottom; e.g. bottom 644, UiHeight 1080, height 102 gives min(654, 966) =
                    // 654.
                    float boxY = (activeMenuBottomY > 0f) ? Mathf.Min(activeMenuBottomY + 10f, UiHeight - boxH - 12f) : tutorialDefaultY;
                    // While a notification is showing, the box is pushed down to at least y = 160.
                    if (notificationTimer > 0f && !string.IsNullOrEmpty(notificationMessage)) boxY = Mathf.Max(boxY, 160f);

                    // Centred horizontally, e.g. UiWidth 1280 and width 500 give x = 390.
                    Rect boxRect = new Rect((UiWidth - boxW) * 0.5f, boxY, boxW, boxH);
                    DrawCartoonWoodPanel(boxRect, 2.5f);
                    // The border is inflated by 4px on every side, and its gold alpha follows the
                    // pulse.
                    DrawBorder(new Rect(boxRect.x - 4f, boxRect.y - 4f, boxRect.width + 8f, boxRect.height + 8f), 3, new Color(1.0f, 0.86f, 0.22f, pulseAlpha));

                    GUIStyle promptStyle = new GUIStyle(GUI.skin.label);
                    promptStyle.fontSize = 15;
                    promptStyle.fontStyle = FontStyle.Bold;
                    promptStyle.alignment = TextAnchor.MiddleCenter;
                    promptStyle.normal.textColor = new Color(1f, 0.86f, 0.28f);

                    GUIStyle subStyle = new GUIStyle(GUI.skin.label);
                    subStyle.fontSize = 14;
                    subStyle.fontStyle = FontStyle.Bold;
                    subStyle.wordWrap = true;
                    subStyle.alignment = TextAnchor.UpperCenter;
                    subStyle.normal.textColor = new Color(0.96f, 0.98f, 1f);

                    string gunDisplay = string.IsNullOrEmpty(meteorAmmoGuideGunName) ? "WONDER WEAPON" : meteorAmmoGuideGunName;
                    DrawShadowLabel(new Rect(boxRect.x + 12f, boxRect.y + 10f, boxW - 24f, 22f), $"{gunDisplay} UNLOCKED • 1 CLIP ONLY!", promptStyle);
                    GUI.Label(new Rect(boxRect.x + 14f, boxRect.y + 36f, boxW - 28f, boxH - 44f),
                        $"Your {gunDisplay} only starts with 1 clip (20 rounds)! Press [F7] to open the Armory (highlighted above) to buy extra ammo!", subStyle);
                }
                // Returns whether or not the guide drew, so the tutorial box below is reached only
                // while the tutorial is active.
                return;
            }

            // The tutorial stays hidden while the cursor is freed for other UI or the debug menu
            // is open.
            if (cursorOpenForMenus || IsDebugMenuOpen) return;

            float p = 0.35f + 0.65f * Mathf.Abs(Mathf.Sin(Time.time * 6.5f));

            // The clamp keeps headers[step] and bodies[step] inside the six-entry arrays.
            int step = Mathf.Clamp(tutorialStep, 0, 5);
            // Step 5 carries the long prestige text and gets a 560x148 box; step 4 gets a height
            // of 114; the rest use 500x102.
            float boxWidth = (step == 5) ? 560f : 500f;
            float boxHeight = 102f;
            if (step == 5) boxHeight = 148f;
            else if (step == 4) boxHeight = 114f;

            // DYNAMIC MENU-ANCHORING: Keeps text box directly below whichever active menu panel or timer ceiling is open
            float boxYTut = (activeMenuBottomY > 0f) ? Mathf.Min(activeMenuBottomY + 10f, UiHeight - boxHeight - 12f) : tutorialDefaultY;
            // Same notification clearance rule as the meteor guide.
            if (notificationTimer > 0f && !string.IsNullOrEmpty(notificationMessage)) boxYTut = Mathf.Max(boxYTut, 160f);

            Rect boxRectTut = new Rect((UiWidth - boxWidth) * 0.5f, boxYTut, boxWidth, boxHeight);
            DrawCartoonWoodPanel(boxRectTut, 2.5f);
            
            DrawBorder(new Rect(boxRectTut.x - 4f, boxRectTut.y - 4f, boxRectTut.width + 8f, boxRectTut.height + 8f), 3, new Color(1.0f, 0.86f, 0.22f, p));

            GUIStyle headerStyle = new GUIStyle(GUI.skin.label);
            headerStyle.fontSize = 15;
            headerStyle.fontStyle = FontStyle.Bold;
            headerStyle.alignment = TextAnchor.MiddleCenter;
            headerStyle.normal.textColor = new Color(1.0f, 0.86f, 0.28f);

            GUIStyle bodyStyle = new GUIStyle(GUI.skin.label);
            bodyStyle.fontSize = 14;
            bodyStyle.fontStyle = FontStyle.Bold;
            bodyStyle.wordWrap = true;
            bodyStyle.alignment = TextAnchor.UpperCenter;
            bodyStyle.normal.textColor = new Color(0.96f, 0.98f, 1f);

            // Headers and bodies are parallel arrays of six; adding a step means adding to both
            // and raising the clamp bound.
            string[] headers = new string[]
            {
                "TUTORIAL (1/6) • OPEN YOUR DECK [F5]",
                "TUTORIAL (2/6) • OPEN THE ARMORY [F7]",
                "TUTORIAL (3/6) • TOGGLE GUNS HOTBAR [X]",
                "TUTORIAL (4/6) • WATCH THE EVENT TIMER!",
                "TUTORIAL (5/6) • KILL LOG [K] & DEATH LOG [L]",
                "TUTORIAL (6/6) • BUFFS & PRESTIGE SYSTEM [F6]"
            };

            string[] bodies = new string[]
            {
                "Press [F5] to open and close your Roguelike Card Deck (highlighted in gold above)!",
                "Press [F7] to open and close the Armory Case where you unlock, buy tokens ($2,500), & upgrade 3D weapons!",
                "Press [X] to toggle your Custom Guns Hotbar (highlighted above)!",
                "World Events trigger every 10:00 on the glowing timer above — watch for Blooms, Meteors & Storms!",
                "Press [K] for Kill Log or [L] for Death Log (highlighted above) to inspect your targets, causes of death, and live multiplayer server player stats!",
                "Press [F6] to open the Buffs & Prestige UI (highlighted above): it displays all active card stats, debuffs, live damage/heal counters, and Permanent Heirlooms.\n• PRESTIGE (Tier 10): Resets your current run back to Tier 1, locks 1 chosen card FOREVER with 2x DOUBLED EFFECTS across all runs, and grants +4 Card Picks!"
            };

            // The header sits in a 22px strip at the top; the body fills the rest, which is
            // boxHeight minus 44px of header and padding.
            DrawShadowLabel(new Rect(boxRectTut.x + 12f, boxRectTut.y + 10f, boxWidth - 24f, 22f), headers[step], headerStyle);
            GUI.Label(new Rect(boxRectTut.x + 14f, boxRectTut.y + 36f, boxWidth - 28f, boxHeight - 44f), bodies[step], bodyStyle);
        }

        // ==========================================
        // SLEEK ROUNDED PREMIUM UI (TIER / F6 / SANDBOX TOP ALIGNED)
        // ==========================================
        private void DrawSleekTopCardSelectionMenu()
        {
            // Width is capped at 1120 with 12px margins on narrow screens; e.g. UiWidth 1000 gives
            // 976, and 1920 gives 1120.
            float panelWidth = Mathf.Min(1120f, UiWidth - 24f);
            float panelHeight = 540f;
            float px = (UiWidth - panelWidth) / 2f;
            
            // Ease-out cubic: progress 0.5 gives 1 - 0.125 = 0.875, so py = -540 + 644 * 0.875 =
            // 23.5; at progress 1 the panel rests at y = 104.
            float easeOutCubic = 1f - Mathf.Pow(1f - menuSlideProgress, 3f);
            float py = Mathf.Lerp(-panelHeight, 104f, easeOutCubic);
            // Max keeps any lower bottom already recorded this frame; a fully slid panel reports
            // 104 + 540 = 644.
            activeMenuBottomY = Mathf.Max(activeMenuBottomY, py + panelHeight);

            Font cf = GetHudCartoonFont();

            Rect panelRect = new Rect(px, py, panelWidth, panelHeight);
            DrawCartoonWoodPanel(panelRect, 4f);

            // SANDBOX BUTTON [F11] — DEVELOPER ONLY (TOP LEFT)
            GUIStyle smallActionStyle = new GUIStyle(GUI.skin.label);
            if (cf != null) smallActionStyle.font = cf;
            smallActionStyle.alignment = TextAnchor.MiddleCenter;
            smallActionStyle.fontSize = 11;
            smallActionStyle.fontStyle = FontStyle.Bold;
            smallActionStyle.normal.textColor = new Color(0.55f, 0.9f, 1f);

            // Sandbox button is drawn only for developer accounts.
            if (IsDeveloperAccount())
            {
                Rect debugBtn = new Rect(px + 16f, py + 13f, 138f, 28f);
                bool hovDebug = debugBtn.Contains(Event.current.mousePosition);
                DrawCartoonPill(debugBtn, hovDebug ? new Color(0.24f, 0.68f, 0.98f, 1f) : new Color(0.22f, 0.15f, 0.1f, 0.98f), 2f);
                DrawShadowLabel(debugBtn, "SANDBOX [F11]", smallActionStyle);
                if (GUI.Button(debugBtn, GUIContent.none, GUIStyle.none))
                {
                    // Clicking swaps the top menu for the debug menu instead of layering them.
                    IsTopMenuOpen = false;
                    IsDebugMenuOpen = true;
                }
            }

            // REELBOUND LOGO
            Texture2D logoTex = GetReelboundLogoBannerTex();
            if (logoTex != null)
            {
                GUI.DrawTexture(new Rect(px + 162f, py + 6f, 114f, 42f), logoTex, ScaleMode.ScaleToFit, true);
            }

            // TIER DEBUG UNLOCK BUTTON [F9] — DEVELOPER ONLY (TOP RIGHT)
            if (IsDeveloperAccount())
            {
                // Sits to the left of the reroll button: this one spans panelWidth-344 to -198,
                // and reroll spans -190 to -16.
                Rect tierDebugBtn = new Rect(px + panelWidth - 344f, py + 13f, 146f, 28f);
                bool hovTier = tierDebugBtn.Contains(Event.current.mousePosition);
                DrawCartoonPill(tierDebugBtn, hovTier ? new Color(0.24f, 0.68f, 0.98f, 1f) : new Color(0.22f, 0.15f, 0.1f, 0.98f), 2f);
                GUIStyle tActionStyle = new GUIStyle(smallActionStyle);
                tActionStyle.normal.textColor = new Color(1f, 0.88f, 0.36f);
                DrawShadowLabel(tierDebugBtn, "TIER +1 [F9]", tActionStyle);
                if (GUI.Button(tierDebugBtn, GUIContent.none, GUIStyle.none))
                {
                    TriggerDebugTierUnlock();
                    // Reads CurrentUnlockTier after TriggerDebugTierUnlock, so the message shows
                    // the tier just reached.
                    ShowNotification($"DEBUG: Unlocked Tier {CurrentUnlockTier}! (+1 Perk Point — {PerkPoints} Total Banked)");
                }
            }

            // With banked perk points the cards can be drafted; otherwise they are drawn in their
            // non-draft mode via the flag passed to DrawSleekCard.
            bool isDraftMode = PerkPoints > 0;

            // REROLL BUTTON
            Rect rerollBtn = new Rect(px + panelWidth - 190f, py + 13f, 174f, 28f);
            bool isRerollActive = isDraftMode && RerollsRemaining > 0;
            // Hover highlight applies only when a reroll is actually allowed.
            bool hoverReroll = rerollBtn.Contains(Event.current.mousePosition) && isRerollActive;
            DrawCartoonPill(rerollBtn, isRerollActive ? (hoverReroll ? new Color(0.32f, 0.78f, 1f, 1f) : new Color(0.14f, 0.56f, 0.88f, 1f)) : new Color(0.2f, 0.14f, 0.1f, 0.96f), 2f);
            
            GUIStyle rerollStyle = new GUIStyle(smallActionStyle);
            rerollStyle.normal.textColor = isRerollActive ? Color.white : new Color(0.7f, 0.65f, 0.58f);
            // Three label cases: rerolls left in draft mode show the count, rerolls left outside
            // draft show LOCKED, and zero shows USED.
            string rerollText = RerollsRemaining > 0 ? (isDraftMode ? $"REROLL ({RerollsRemaining} LEFT)" : "REROLL (LOCKED)") : "REROLL USED (0 LEFT)";
            DrawShadowLabel(rerollBtn, rerollText, rerollStyle);
            // The invisible button is always placed so it takes the click, but a reroll runs only
            // when isRerollActive.
            if (GUI.Button(rerollBtn, GUIContent.none, GUIStyle.none))
            {
                if (isRerollActive) { ExecuteReroll(); ShowNotification("Cards Rerolled!"); }
            }

            float headerCenterX = px + 280f;
            // Header space lies between the 280px logo area and the 352px right-hand button area,
            // with a floor of 200; panelWidth 1120 gives 488.
            float headerWidthAvailable = Mathf.Max(200f, panelWidth - 280f - 352f);
            GUIStyle headerStyle = new GUIStyle(GUI.skin.label);
            if (cf != null) headerStyle.font = cf;
            headerStyle.alignment = TextAnchor.MiddleCenter;
            headerStyle.fontSize = 16;
            headerStyle.fontStyle = FontStyle.Bold;
            headerStyle.normal.textColor = new Color(1.0f, 0.88f, 0.34f);

            string headerTierTitle = isDraftMode ? $"TIER {CurrentUnlockTier} DRAFT • {PerkPoints} PERK POINT(S) BANKED" : $"ROGUELIKE DECK • TIER {CurrentUnlockTier} ({FishTowardCurrentTier}/{CurrentTierTargetFish} FISH)";
            DrawShadowLabel(new Rect(headerCenterX, py + 9f, headerWidthAvailable, 24f), headerTierTitle, headerStyle);

            GUIStyle subStyle = new GUIStyle(GUI.skin.label);
            if (cf != null) subStyle.font = cf;
            subStyle.alignment = TextAnchor.MiddleCenter;
            subStyle.fontSize = 10;
            subStyle.normal.textColor = new Color(0.92f, 0.88f, 0.8f);
            // Outside draft mode, remaining fish is target minus progress, e.g. 10 - 7 shows
            // "Catch 3 more fish".
            string draftSub = isDraftMode ? "Click a card to flip & inspect -> Click again to draft • [F5 / ESC] Close" : $"Catch {CurrentTierTargetFish - FishTowardCurrentTier} more fish for Tier {CurrentUnlockTier} (+1 Perk Point). Total Fish: {TotalFishCaught} • [F5 / ESC] Close";
            GUI.Label(new Rect(px + 16f, py + 36f, panelWidth - 32f, 18f), draftSub, subStyle);

            // CARD RENDERING CANVAS
            float cardWidth = 330f;
            float cardHeight = 424f;
            float gap = 28f;

            // Three 330px cards plus two 28px gaps is 1046px, centred in the panel; at width 1120
            // the first card starts 37px in.
            float totalCardsWidth = (cardWidth * 3f) + (gap * 2f);
            float startX = px + (panelWidth - totalCardsWidth) * 0.5f;
            float startY = py + 62f;

            // Exactly three card slots are laid out, each offset by card width plus gap.
            for (int i = 0; i < 3; i++)
            {
                CardDefinition card = CurrentDraft[i];
                if (card == null) continue;
                float cx = startX + i * (cardWidth + gap);
                DrawSleekCard(i, card, new Rect(cx, startY, cardWidth, cardHeight), isDraftMode);
            }

            // Party strip runs along the panel's bottom edge, 24px inset from each side.
            DrawMultiplayerPartyStrip(new Rect(px + 24f, py + panelHeight - 32f, panelWidth - 48f, 24f));

            // Draw floating sparkles/confetti
            Texture2D pTex = GetParticleGlowTex();
            for (int i = 0; i < borderParticles.Count; i++)
            {
                CardBorderParticle p = borderParticles[i];
                // Opacity fades from 1 to 0 as Life reaches MaxLife; size scales from 1.10x (0.45
                // + 0.65) down to 0.45x.
                float alpha = 1f - Mathf.Clamp01(p.Life / p.MaxLife);
                float currentSize = p.Size * (0.45f + 0.65f * alpha);

                GUI.color = new Color(p.Col.r, p.Col.g, p.Col.b, alpha);
                GUI.DrawTexture(new Rect(p.X - currentSize * 0.5f, p.Y - currentSize * 0.5f, currentSize, currentSize), pTex != null ? pTex : Texture2D.whiteTexture);

                // A white core at 42% of the size, drawn over the tinted sprite, gives each
                // sparkle a bright centre.
                float coreSize = currentSize * 0.42f;
                GUI.color = new Color(1f, 1f, 1f, alpha * 0.9f);
                GUI.DrawTexture(new Rect(p.X - coreSize * 0.5f, p.Y - coreSize * 0.5f, coreSize, coreSize), pTex != null ? pTex : Texture2D.whiteTexture);
            }
            // Resets the global tint so later GUI draws are not faded by the last particle's
            // colour.
            GUI.color = Color.white;
        }

        /// <summary>
        /// Draws a 72% black copy offset by 1px right and 1.5px down, then the real text. It
        /// restores the caller's colour between the two, so the style is changed only during the
        /// call.
        /// </summary>
        private void DrawShadowLabel(Rect r, string text, GUIStyle style)
        {
            Color origCol = style.normal.textColor;
            style.normal.textColor = new Color(0f, 0f, 0f, 0.72f);
            GUI.Label(new Rect(r.x + 1f, r.y + 1.5f, r.width, r.height), text, style);
            style.normal.textColor = origCol;
            GUI.Label(r, text, style);
        }

        // ==========================================
        // MULTIPLAYER PARTY STRIP (Rounded Pill)
        // ==========================================
        private void DrawMultiplayerPartyStrip(Rect r)
        {
            // Falls back to hudBgTex when the rounded pill texture has not been built.
            GUI.DrawTexture(r, roundedPillTex != null ? roundedPillTex : hudBgTex);

            // Solo summary, kept unless a non-empty player list is found below.
            string statusText = $"Solo Run • Banked Points: {PerkPoints} • Active Perks: {ActivePerks.Count} • Total Cards in Pool: {allCards.Count}";

            // Any exception while reading the player list leaves the solo summary in place.
            try
            {
                if (PlayerManager.Players != null && PlayerManager.Players.Count > 0)
                {
                    List<string> names = new List<string>();
                    for (int i = 0; i < PlayerManager.Players.Count; i++)
                    {
                        Player p = PlayerManager.Players[i];
                        if (p == null) continue;
                        string n = p.SteamName;
                        // Players without a name are labelled by list position, e.g. index 0
                        // becomes "Player 1".
                        if (string.IsNullOrEmpty(n)) n = $"Player {i + 1}";
                        if (p == Player.LocalPlayer) n += "(You)";
                        if (p.IsHostInitialized) n += "[Host]";
                        names.Add(n);
                    }
                    // The connected count uses the full list size, including any null entries
                    // skipped from the name list.
                    statusText = $"Party ({PlayerManager.Players.Count} Connected): {string.Join("• ", names.ToArray())} | Banked Points: {PerkPoints} | Total Perks: {ActivePerks.Count}";
                }
            }
            catch { }

            GUIStyle pStyle = new GUIStyle(GUI.skin.label);
            pStyle.alignment = TextAnchor.MiddleCenter;
            pStyle.fontSize = 11;
            pStyle.normal.textColor = new Color(0.85f, 0.92f, 1f);
            GUI.Label(r, statusText, pStyle);
        }
    }
}

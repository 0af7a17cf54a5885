/*
 * Draws the mod's whole in-game HUD with Unity's immediate-mode GUI on every GUI pass. OnGUI
 * builds missing textures, then outside gameplay draws only the menu donate button and changelog,
 * unless FindTestFilePath returns a path. World-space orange dots are drawn unscaled. Every later
 * element is drawn under a GUI matrix scaled by GetHudUiScale(), and that matrix is restored in a
 * finally block. Panels draw while open or while their slide progress is above 0.01. The weapon,
 * mana, heat, special-attack and heart widgets read static combat state such as heat, overheat
 * timers, spec energy and blocking flags.
 */
using BepInEx;
using UnityEngine;
using FishNet.Object;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    // =========================================================================
    // 0. THE MAIN MOD PLUGIN
    // =========================================================================
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Slide-in amount for the vending panel; the panel keeps drawing while this is above 0.01,
        /// so its closing animation can finish after IsVendingOpen turns false.
        /// </summary>
        private float vendingSlideProgress;
        /// <summary>
        /// Slide-in amount for the debug sandbox menu; forced back to zero on every pass for
        /// accounts that are not developer accounts.
        /// </summary>
        private float debugSlideProgress;
        /// <summary>
        /// Dragon scimitar special energy on a 0–100 scale: the bar divides it by 100, labels show
        /// it floored, and 50 is the threshold that turns the bar green and offers the sever
        /// attack.
        /// </summary>
        private static float dragonSpecEnergy;
        /// <summary>
        /// Minigun barrel heat read as a 0–1 fraction: the HUD clamps it to 0–1 for the fill and
        /// multiplies by 100 for the percent label.
        /// </summary>
        private static float minigunHeat;
        /// <summary>
        /// Seconds of minigun overheat left; any positive value switches the heat bar to the
        /// pulsing OVERHEATED display.
        /// </summary>
        private static float minigunOverheatTimer;
        /// <summary>
        /// Lancer saw heat on the same 0–1 scale as the minigun heat, shown as "SAW HEAT".
        /// </summary>
        private static float lancerChainsawHeat;
        /// <summary>
        /// Seconds of lancer overheat left; any positive value shows the OVERHEATED countdown
        /// instead of the percent.
        /// </summary>
        private static float lancerOverheatTimer;
        /// <summary>
        /// Amount shown in the "-N" popup above the heart counter; the popup is skipped unless this
        /// is above zero.
        /// </summary>
        private static int steelHeartLastLost;
        /// <summary>
        /// Countdown for the heart-loss popup; alpha is this divided by 1.2, so the popup stays
        /// fully opaque until the timer drops below 1.2 seconds.
        /// </summary>
        private static float steelHeartLossTimer;
        /// <summary>
        /// HUD textures are created lazily; if any one of the checked textures is null,
        /// CreateTextures runs again.
        /// </summary>
        private Texture2D hudBgTex;
        private Texture2D cardBgTex;
        private Texture2D goldBadgeTex;
        /// <summary>
        /// While true, the master sword hint reads as active blocking at -50% instead of the
        /// right-click prompt.
        /// </summary>
        private static bool isHylianShieldBlocking;
        /// <summary>
        /// Chooses the keyblade's next right-click orb: frost when true, pyre when false, and the
        /// hint colour changes with it.
        /// </summary>
        private static bool keybladeNextBlizzaga;

        /// <summary>
        /// Unity can call OnGUI several times a frame, once per GUI event, so every style and rect
        /// here is rebuilt on each call and the method must not change game state beyond the menu
        /// resets below.
        /// </summary>
        void OnGUI()
        {
            // overlayTex is part of this check too, so losing any of the four textures rebuilds
            // them all before anything draws.
            if (cardBgTex == null || overlayTex == null || hudBgTex == null || goldBadgeTex == null) CreateTextures();

            // A lower GUI.depth draws on top, so -1000 puts this HUD above GUI scripts with higher
            // depth.
            GUI.depth = -1000;

            // isGameplayScene stays false on the menu even when the test file lets drawing
            // continue, so the gameplay-only widgets below remain skipped there.
            bool isGameplayScene = IsInGameplayScene();
            if (!isGameplayScene)
            {
                // Main menu keeps the rest of HUD hidden except lightweight overlays.
                DrawMainMenuDonateButton();
                DrawMainMenuChangelogUI();
                // With no test file the method returns here, before the matrix is changed, so the
                // finally block below is not needed on this path.
                if (FindTestFilePath() == null)
                    return;
            }

            // World-space UI must be drawn in raw screen-pixel space. All GIMME/OSRS
            // popup math converts pixels through GetHudUiScale(), and applying the
            // GUI matrix too makes popups/rain look larger and drift off target.
            DrawCustomItemOrangeDots();

            // The existing matrix is multiplied rather than replaced, which keeps any transform
            // already set. All coordinates below are in unscaled UI units: with uiScale 1.5, a
            // rect at x=100 lands at 150 screen pixels.
            float uiScale = GetHudUiScale();
            Matrix4x4 previousGuiMatrix = GUI.matrix;
            GUI.matrix = previousGuiMatrix * Matrix4x4.Scale(new Vector3(uiScale, uiScale, 1f));
            // The try/finally ensures that an exception in any drawer cannot leave GUI.matrix
            // scaled for the next GUI pass.
            try
            {
            // Reset to -1 at the start of each pass, before any menu panel draws.
            activeMenuBottomY = -1f;
            // Gameplay HUD. Standalone custom weapons show in the bottom-right instead of the fishing rod cast HUD.
            if (showHUD || IsTopMenuOpen || IsBuffsOverlayOpen || IsDeathsOverlayOpen || IsVendingOpen || IsRadialMenuOpen || IsDebugMenuOpen)
                DrawSleekTopMenuBar();

            // Each overlay draws while open or while its slide progress is still above 0.01, so it
            // can animate out after being closed.
            if (IsTopMenuOpen || menuSlideProgress > 0.01f)
                DrawSleekTopCardSelectionMenu();

            if (IsBuffsOverlayOpen || buffsSlideProgress > 0.01f)
                DrawActiveBuffsAndDebuffsPanel();

            if (IsDeathsOverlayOpen || deathsSlideProgress > 0.01f)
                DrawDeathHistoryPanel();

            if (IsKillsOverlayOpen || killsSlideProgress > 0.01f)
                DrawKillHistoryPanel();

            if (IsVendingOpen || vendingSlideProgress > 0.01f)
                DrawGunVendingMachineUI();

            if (isGameplayScene) DrawKrakenHudAndEffects();
            if (IsRadialMenuOpen || radialScaleProgress > 0.01f) DrawRadialWeaponWheelUI();

            DrawTutorialPromptBox();

            // ─── DEBUG SANDBOX CUSTOM MENU ─────────
            if (!IsDeveloperAccount())
            {
                // For non-developer accounts the debug menu is closed and its slide and
                // third-person mode are cleared on every pass, so the menu stays closed whatever
                // set the flag.
                IsDebugMenuOpen = false;
                debugSlideProgress = 0f;
                debugThirdPersonMode = false;
            }
            else if (IsDebugMenuOpen || debugSlideProgress > 0.01f)
                DrawDebugSandboxMenu();

            if (isGameplayScene && sunUnlockAnimTimer > 0f)
                DrawSunUnlockCeremonyOverlay();

            // Custom standalone weapon hotbar HUD
            bool drawWeaponHUD = Player.LocalPlayer != null && !IsPlayerDead(Player.LocalPlayer);
            bool thinkingBubbleOpen = false;
            // Any exception from reading PlayerThinking counts as not thinking. The bubble is also
            // ignored while a mod menu was open, so a mod menu does not count as the thinking
            // bubble.
            try { thinkingBubbleOpen = PlayerThinking.IsThinking && !wasAnyModMenuOpen; } catch { }
            // The hotbar draws only in gameplay, with a living local player, at least one unlocked
            // custom gun, a locked cursor, no thinking bubble, and none of the listed menus or the
            // prestige modal open.
            if (isGameplayScene && drawWeaponHUD && UnlockedCustomGuns.Count > 0 && Cursor.lockState == CursorLockMode.Locked && !thinkingBubbleOpen &&
                !IsTopMenuOpen && !IsBuffsOverlayOpen && !IsVendingOpen && !IsRadialMenuOpen && !IsDebugMenuOpen && !isPrestigeModalOpen)
            {
                DrawDualCustomHotbarHUD();
            }

            // Custom notification banner
            if (!string.IsNullOrEmpty(notificationMessage) && !IsTopMenuOpen && !IsBuffsOverlayOpen && !IsVendingOpen && !IsDebugMenuOpen && sunUnlockAnimTimer <= 0f)
            {
                GUI.color = Color.white;
                Font notifFont = GetHudCartoonFont();
                GUIStyle notifStyle = new GUIStyle(GUI.skin.label);
                if (notifFont != null) notifStyle.font = notifFont;
                notifStyle.alignment = TextAnchor.MiddleCenter;
                notifStyle.fontSize = 14;
                notifStyle.fontStyle = FontStyle.Bold;
                notifStyle.normal.textColor = new Color(1f, 0.88f, 0.34f);
                float msgW = 640f;
                float msgH = 42f;
                // Centred horizontally at a fixed y of 108: with UiWidth 1920 the 640-wide banner
                // starts at x=640.
                Rect msgRect = new Rect((UiWidth - msgW) / 2f, 108f, msgW, msgH);
                DrawCartoonWoodPanel(msgRect, 3f);
                DrawShadowLabel(msgRect, notificationMessage, notifStyle);
            }

            // RPG Scope Overlay
            if (isGameplayScene && drawWeaponHUD && EquippedCustomGunId == "rpg" && adsProgress > 0.65f && !IsTopMenuOpen && !IsBuffsOverlayOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                // Maps ADS progress 0.65–1.0 onto scope strength 0–1; for example, adsProgress
                // 0.825 gives 0.5. Below 0.65 no scope is drawn.
                DrawRpgScopeOverlay(Mathf.Clamp01((adsProgress - 0.65f) / 0.35f));
            }

            // The weapon panel is skipped when no custom gun is equipped and for the scuba kit,
            // and it uses the same cursor and menu gates as the hotbar.
            if (isGameplayScene && drawWeaponHUD && !string.IsNullOrEmpty(EquippedCustomGunId) && EquippedCustomGunId != "scuba_kit" && Cursor.lockState == CursorLockMode.Locked && !IsTopMenuOpen && !IsBuffsOverlayOpen && !IsVendingOpen && !IsRadialMenuOpen && !IsDebugMenuOpen && !thinkingBubbleOpen)
            {
                CustomGunDef def = GetCustomGunDef(EquippedCustomGunId);

                // When no definition is found, the raw id in upper case is shown with a default
                // gold accent, so the panel still draws.
                string displayWeaponName = def != null ? def.Name.ToUpper() : EquippedCustomGunId.ToUpper();
                Color accent = def != null ? def.AccentColor : new Color(0.98f, 0.85f, 0.25f);

                Font hudFont = GetHudCartoonFont();

                float boxW = 304f;
                float boxH = 70f;
                // The box is anchored to the bottom-right corner, 26 units from the right and 24
                // from the bottom of the scaled UI area.
                float boxX = UiWidth - boxW - 26f;
                float boxY = UiHeight - boxH - 24f;
                Rect weaponRect = new Rect(boxX, boxY, boxW, boxH);

                // Draw mana panel right above ammo when a spell weapon is unlocked
                if (HasAnySpellWeaponUnlocked() && UsesManaBar(EquippedCustomGunId))
                {
                    float manaH = 26f;
                    float manaY = boxY - manaH - 6f;
                    Rect manaRect = new Rect(boxX, manaY, boxW, manaH);
                    DrawCartoonWoodPanel(manaRect, 2f);

                    Rect manaTrack = new Rect(boxX + 6f, manaY + 5f, boxW - 12f, manaH - 10f);
                    GUI.color = new Color(0.05f, 0.09f, 0.16f, 0.94f);
                    GUI.DrawTexture(manaTrack, Texture2D.whiteTexture);

                    float eMax = GetEffectiveMaxMana();
                    // The fill is clamped to 0–1 so mana above the effective maximum cannot
                    // overdraw the track. For example, 45 of 60 mana gives 0.75, which is 219 of
                    // the 292-unit track.
                    float pct = Mathf.Clamp01(playerMana / eMax);
                    if (pct > 0.005f)
                    {
                        Rect manaFill = new Rect(manaTrack.x, manaTrack.y, manaTrack.width * pct, manaTrack.height);
                        GUI.color = new Color(0.16f, 0.56f, 0.98f, 0.96f);
                        GUI.DrawTexture(manaFill, Texture2D.whiteTexture);
                        GUI.color = new Color(0.42f, 0.86f, 1f, 0.45f);
                        // The lighter strip covers the top 36% of the fill, but is never thinner
                        // than 2 units.
                        GUI.DrawTexture(new Rect(manaFill.x, manaFill.y, manaFill.width, Mathf.Max(2f, manaFill.height * 0.36f)), Texture2D.whiteTexture);
                    }

                    GUI.color = Color.white;
                    GUIStyle manaStyle = new GUIStyle(GUI.skin.label);
                    if (hudFont != null) manaStyle.font = hudFont;
                    manaStyle.fontSize = 11;
                    manaStyle.fontStyle = FontStyle.Bold;
                    manaStyle.alignment = TextAnchor.MiddleCenter;
                    // The mana text turns red when current mana is below the cost of one cast of
                    // the equipped spell.
                    manaStyle.normal.textColor = playerMana >= GetSpellManaCost(EquippedCustomGunId) ? new Color(0.86f, 0.96f, 1f) : new Color(1f, 0.46f, 0.42f);
                    DrawShadowLabel(manaRect, string.Format("MANA  {0:0} / {1:0}", playerMana, eMax), manaStyle);
                }

                DrawCartoonWoodPanel(weaponRect, 3f);

                GUI.color = accent;
                GUI.DrawTexture(new Rect(boxX + 8f, boxY + 9f, 5f, boxH - 18f), Texture2D.whiteTexture);
                GUI.color = Color.white;

                GUIStyle nameStyle = new GUIStyle(GUI.skin.label);
                if (hudFont != null) nameStyle.font = hudFont;
                nameStyle.fontSize = 13;
                nameStyle.fontStyle = FontStyle.Bold;
                nameStyle.wordWrap = false;
                nameStyle.alignment = TextAnchor.MiddleLeft;
                nameStyle.normal.textColor = accent;
                DrawShadowLabel(new Rect(boxX + 20f, boxY + 8f, boxW - 30f, 20f), displayWeaponName, nameStyle);

                // Missing dictionary entries fall back to 0 rounds, a maximum of 1 and 0
                // magazines, so an untracked gun reads "0 / 1" in red.
                int curr = standaloneAmmo.ContainsKey(EquippedCustomGunId) ? standaloneAmmo[EquippedCustomGunId] : 0;
                int max = standaloneMaxAmmo.ContainsKey(EquippedCustomGunId) ? standaloneMaxAmmo[EquippedCustomGunId] : 1;
                int mags = standaloneReserveMags.ContainsKey(EquippedCustomGunId) ? standaloneReserveMags[EquippedCustomGunId] : 0;

                GUIStyle ammoStyle = new GUIStyle(GUI.skin.label);
                if (hudFont != null) ammoStyle.font = hudFont;
                ammoStyle.fontSize = 18;
                ammoStyle.fontStyle = FontStyle.Bold;
                ammoStyle.wordWrap = false;
                ammoStyle.alignment = TextAnchor.MiddleLeft;
                bool meleeWep = EquippedCustomGunId == "dragon_scimitar" || EquippedCustomGunId == "energy_sword" || EquippedCustomGunId == "keyblade" || EquippedCustomGunId == "diamond_pickaxe" || EquippedCustomGunId == "master_sword";
                bool utilityWep = EquippedCustomGunId == "hookshot" || EquippedCustomGunId == "portal_gun";
                // Only a ranged gun with an empty magazine gets red ammo text; melee and utility
                // weapons always read white.
                bool isMelee = meleeWep || utilityWep || curr > 0;
                ammoStyle.normal.textColor = isMelee ? Color.white : new Color(1f, 0.38f, 0.35f);
                // Melee weapons show MELEE, the hookshot GRAPPLE and the portal gun PORTALS; every
                // other gun shows current / max rounds.
                string ammoLabel = meleeWep ? "MELEE" : EquippedCustomGunId == "hookshot" ? "GRAPPLE" : EquippedCustomGunId == "portal_gun" ? "PORTALS" : string.Format("{0} / {1}", curr, max);
                DrawShadowLabel(new Rect(boxX + 18f, boxY + 30f, 148f, 28f), ammoLabel, ammoStyle);

                GUIStyle subStyle = new GUIStyle(GUI.skin.label);
                if (hudFont != null) subStyle.font = hudFont;
                subStyle.fontSize = 11;
                subStyle.fontStyle = FontStyle.Bold;
                subStyle.wordWrap = false;
                subStyle.alignment = TextAnchor.MiddleRight;
                Color hintCol = new Color(0.92f, 0.9f, 0.82f);

                string hintText;
                // Order matters: weapon-specific hints are checked first, then reload, then empty,
                // then a partial magazine. A reload therefore overrides the empty warning, and the
                // [R] prompt needs both missing rounds and a spare magazine.
                if (EquippedCustomGunId == "dragon_scimitar")
                {
                    // At tier 4 or above the hint shows floored spec energy; below that it shows
                    // tier progress out of 4.
                    hintText = GetGunTier("dragon_scimitar") >= 4 ? string.Format("SPEC: {0}% | RMB", Mathf.FloorToInt(dragonSpecEnergy)) : string.Format("TIER {0}/4 | SLASH", GetGunTier("dragon_scimitar"));
                    hintCol = new Color(0.96f, 0.8f, 0.28f);
                }
                else if (EquippedCustomGunId == "energy_sword")
                {
                    hintText = "RMB UPPERCUT | [F]";
                    hintCol = new Color(0.76f, 0.9f, 1f);
                }
                else if (EquippedCustomGunId == "keyblade")
                {
                    hintText = keybladeNextBlizzaga ? "RMB: FROST ORB" : "RMB: PYRE ORB";
                    hintCol = keybladeNextBlizzaga ? new Color(0.55f, 0.92f, 1f) : new Color(1f, 0.56f, 0.2f);
                }
                else if (EquippedCustomGunId == "diamond_pickaxe")
                {
                    hintText = "METEOR BREAKER";
                    hintCol = new Color(0.45f, 0.95f, 1f);
                }
                else if (EquippedCustomGunId == "master_sword")
                {
                    hintText = isHylianShieldBlocking ? "SHIELD BLOCKING (-50%)" : "RMB: HYLIAN SHIELD";
                    hintCol = isHylianShieldBlocking ? new Color(0.35f, 0.85f, 1f) : new Color(0.55f, 0.82f, 1f);
                }
                else if (EquippedCustomGunId == "hookshot")
                {
                    // Cooldowns of 0.05 s or less already count as ready, so the label never
                    // flickers at a near-zero value.
                    hintText = standaloneFireCooldown > 0.05f ? string.Format("COOLDOWN {0:0.0}s", standaloneFireCooldown) : "48m | READY";
                    hintCol = standaloneFireCooldown > 0.05f ? new Color(1f, 0.8f, 0.28f) : new Color(0.45f, 0.98f, 0.56f);
                }
                else if (EquippedCustomGunId == "portal_gun")
                {
                    hintText = "10 MANA | [H] CLEAR";
                    hintCol = new Color(0.55f, 0.9f, 1f);
                }
                else if (customReloadTimer >= 0f)
                {
                    hintText = string.Format("MAGS: {0} | RELOAD...", mags);
                    hintCol = new Color(1f, 0.85f, 0.25f);
                }
                else if (mags <= 0 && curr <= 0)
                {
                    hintText = "MAGS: 0 | EMPTY";
                    hintCol = new Color(1f, 0.42f, 0.35f);
                }
                else if (curr < max && mags > 0)
                {
                    hintText = string.Format("MAGS: {0} | [R]", mags);
                }
                else
                {
                    hintText = string.Format("MAGS: {0} | RMB ADS", mags);
                }

                subStyle.normal.textColor = hintCol;
                DrawShadowLabel(new Rect(boxX + 136f, boxY + 31f, boxW - 150f, 24f), hintText, subStyle);
            }

            // Dragon Scimitar Special Energy Bar HUD
            if (isGameplayScene && IsUsingStandaloneCustomGun() && EquippedCustomGunId == "dragon_scimitar" && GetGunTier("dragon_scimitar") >= 4 && !IsTopMenuOpen && !IsBuffsOverlayOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                int tier = GetGunTier("dragon_scimitar");
                float barW = 360f;
                float barH = 28f;
                float bx = (UiWidth - barW) * 0.5f;
                // Placed 195 units above the bottom, but never lower than 82% of the height. With
                // UiHeight 1080, min(885, 885.6) gives y=885.
                float by = Mathf.Min(UiHeight - 195f, UiHeight * 0.82f);

                Rect barRect = new Rect(bx, by, barW, barH);
                DrawCartoonInsetBox(barRect, new Color(0.08f, 0.06f, 0.05f, 0.94f));
                // The gold border signals that at least 50 energy is stored, which is enough for
                // the special.
                DrawBorder(barRect, 2, tier >= 4 && dragonSpecEnergy >= 50f ? new Color(0.92f, 0.72f, 0.18f, 1f) : new Color(0.45f, 0.18f, 0.16f, 0.9f));

                Rect stripRect = new Rect(bx + 4f, by + 4f, barW - 8f, barH - 8f);
                float pct = Mathf.Clamp01(dragonSpecEnergy / 100f);
                if (tier >= 4 && pct > 0.005f)
                {
                    Color barColor = dragonSpecEnergy >= 50f ? new Color(0.1f, 0.8f, 0.52f, 0.95f) : new Color(0.68f, 0.16f, 0.16f, 0.9f);
                    GUI.color = barColor;
                    GUI.DrawTexture(new Rect(stripRect.x, stripRect.y, stripRect.width * pct, stripRect.height), Texture2D.whiteTexture);
                    GUI.color = new Color(1f, 1f, 1f, 0.22f);
                    GUI.DrawTexture(new Rect(stripRect.x, stripRect.y, stripRect.width * pct, stripRect.height * 0.4f), Texture2D.whiteTexture);
                    GUI.color = Color.white;
                }

                GUI.color = new Color(1f, 1f, 1f, 0.55f);
                // The thin line at half the strip width marks the 50-energy threshold.
                GUI.DrawTexture(new Rect(stripRect.x + stripRect.width * 0.5f - 1f, stripRect.y, 2f, stripRect.height), Texture2D.whiteTexture);
                GUI.color = Color.white;

                Font specFont = GetHudCartoonFont();
                GUIStyle specStyle = new GUIStyle(GUI.skin.label);
                if (specFont != null) specStyle.font = specFont;
                specStyle.fontSize = 11;
                specStyle.fontStyle = FontStyle.Bold;
                specStyle.alignment = TextAnchor.MiddleCenter;
                specStyle.normal.textColor = tier >= 4 ? Color.white : new Color(0.75f, 0.68f, 0.62f);
                string specLabel = tier >= 4 ? string.Format("SPECIAL ATTACK: {0}%  {1}", Mathf.FloorToInt(dragonSpecEnergy), dragonSpecEnergy >= 50f ? "[RMB: SEVER]" : "(CHARGING...)") : "SPECIAL ATTACK: UNLOCK AT TIER 4";
                DrawShadowLabel(barRect, specLabel, specStyle);
            }

            // AWP Scope overlay
            if (isGameplayScene && EquippedCustomGunId == "awp_sniper" && adsProgress > 0.65f && !IsTopMenuOpen && !IsVendingOpen)
            {
                // The AWP scope uses the same 0.65–1.0 mapping as the RPG scope, but only the card
                // and vending menus suppress it.
                DrawAwpScopeOverlay(Mathf.Clamp01((adsProgress - 0.65f) / 0.35f));
            }

            // The heat panel appears once heat passes 0.02 or while an overheat timer runs, so it
            // stays hidden when the barrel is cool.
            bool lancerChainsawHeatActive = (EquippedCustomGunId == "lancer_ar" && (lancerChainsawHeat > 0.02f || lancerOverheatTimer > 0f)) || (EquippedCustomGunId == "minigun" && (minigunHeat > 0.02f || minigunOverheatTimer > 0f));
            if (isGameplayScene && drawWeaponHUD && lancerChainsawHeatActive && Cursor.lockState == CursorLockMode.Locked && !IsTopMenuOpen && !IsBuffsOverlayOpen && !IsVendingOpen && !IsRadialMenuOpen && !IsDebugMenuOpen && !thinkingBubbleOpen)
            {
                float heatHudValue = EquippedCustomGunId == "minigun" ? minigunHeat : lancerChainsawHeat;
                float heatHudOverheat = EquippedCustomGunId == "minigun" ? minigunOverheatTimer : lancerOverheatTimer;
                Font heatFont = GetHudCartoonFont();
                float heatBoxW = 304f;
                float heatBoxH = 26f;
                float heatBoxX = UiWidth - heatBoxW - 26f;
                // It sits above the 70-unit weapon box and its 24-unit margin with a 6-unit gap,
                // the same offset the mana panel uses.
                float heatBoxY = UiHeight - 70f - 24f - heatBoxH - 6f;
                Rect heatRect = new Rect(heatBoxX, heatBoxY, heatBoxW, heatBoxH);
                DrawCartoonWoodPanel(heatRect, 2f);

                Color oldHeatColor = GUI.color;
                Rect heatTrack = new Rect(heatBoxX + 6f, heatBoxY + 5f, heatBoxW - 12f, heatBoxH - 10f);
                GUI.color = new Color(0.05f, 0.08f, 0.14f, 0.94f);
                GUI.DrawTexture(heatTrack, Texture2D.whiteTexture);
                // While overheated, the colour pulses between red and orange with sin(time·12),
                // about 1.9 cycles a second. Otherwise it blends from yellow to red as heat rises
                // from 0 to 1.
                Color barColor = heatHudOverheat > 0f
                    ? Color.Lerp(new Color(1f, 0.18f, 0.10f), new Color(1f, 0.55f, 0.12f), 0.5f + 0.5f * Mathf.Sin(Time.time * 12f))
                    : Color.Lerp(new Color(1f, 0.78f, 0.18f), new Color(1f, 0.20f, 0.08f), heatHudValue);
                GUI.color = barColor;
                float heatFill = Mathf.Max(0f, heatTrack.width * Mathf.Clamp01(heatHudValue));
                // Fills narrower than half a unit are skipped, so a near-zero heat value draws no
                // sliver.
                if (heatFill > 0.5f)
                {
                    GUI.DrawTexture(new Rect(heatTrack.x, heatTrack.y, heatFill, heatTrack.height), Texture2D.whiteTexture);
                    GUI.color = new Color(1f, 0.96f, 0.72f, 0.35f);
                    GUI.DrawTexture(new Rect(heatTrack.x, heatTrack.y, heatFill, Mathf.Max(2f, heatTrack.height * 0.34f)), Texture2D.whiteTexture);
                }
                GUI.color = oldHeatColor;

                GUIStyle heatLabelStyle = new GUIStyle(GUI.skin.label);
                if (heatFont != null) heatLabelStyle.font = heatFont;
                heatLabelStyle.fontSize = 10;
                heatLabelStyle.fontStyle = FontStyle.Bold;
                heatLabelStyle.alignment = TextAnchor.MiddleCenter;
                heatLabelStyle.normal.textColor = heatHudOverheat > 0f ? new Color(1f, 0.92f, 0.88f) : Color.white;
                // The percent is rounded: heat 0.456 reads 46%.
                string heatLabel = heatHudOverheat > 0f ? string.Format("OVERHEATED ({0:0.0}s)", heatHudOverheat) : string.Format("{0}  {1}%", EquippedCustomGunId == "minigun" ? "BARREL HEAT" : "SAW HEAT", Mathf.RoundToInt(Mathf.Clamp01(heatHudValue) * 100f));
                DrawShadowLabel(heatRect, heatLabel, heatLabelStyle);
            }

            // ─── HITMARKER CROSS OVERLAY ──────────
            if (isGameplayScene && hitmarkerTimer > 0f)
            {
                // The hitmarker is centred on the UI area and fades linearly over its last 0.24 s.
                float mx = UiWidth * 0.5f;
                float my = UiHeight * 0.5f;
                float alpha = Mathf.Clamp01(hitmarkerTimer / 0.24f);
                Color hitCol = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, alpha);

                // Draw a sleek X cross
                for (int i = 4; i <= 16; i += 2)
                {
                    GUI.DrawTexture(new Rect(mx - i - 2f, my - i - 2f, 4f, 4f), Texture2D.whiteTexture);
                    GUI.DrawTexture(new Rect(mx + i - 2f, my - i - 2f, 4f, 4f), Texture2D.whiteTexture);
                    GUI.DrawTexture(new Rect(mx - i - 2f, my + i - 2f, 4f, 4f), Texture2D.whiteTexture);
                    GUI.DrawTexture(new Rect(mx + i - 2f, my + i - 2f, 4f, 4f), Texture2D.whiteTexture);
                }
                GUI.color = hitCol;
            }

            // ==================== OSRS-STYLE DAMAGE HITSPLATS ====================
            // Drawn over the target as a popup that fades out near the end of its life.
            if (isGameplayScene && activeOsrsHitsplats.Count > 0)
            {
            // Without a player camera, no hitsplats are drawn this pass.
            Camera cam = GetPlayerCamera();
            if (cam != null)
            {
                Color oldHitsplatColor = GUI.color;
                for (int i = 0; i < activeOsrsHitsplats.Count; i++)
                {
                    OsrsHitsplatEntry splat = activeOsrsHitsplats[i];
                    Vector3 worldPos = splat.WorldPos;
                    Vector3 sp = cam.WorldToScreenPoint(worldPos);
                    // Points behind the camera or almost on its plane get a non-positive or tiny z
                    // and are skipped.
                    if (sp.z <= 0.1f) continue;

                    // Each splat is fully opaque until its last 0.22 s, then fades to zero at
                    // MaxAge.
                    float alpha = splat.Age > splat.MaxAge - 0.22f ? Mathf.Clamp01((splat.MaxAge - splat.Age) / 0.22f) : 1f;
                    // The splat grows from 82% to full size with a smoothstep over its first 0.06
                    // s.
                    float pop = Mathf.Lerp(0.82f, 1f, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(splat.Age / 0.06f)));
                    float hitW = (splat.IsSpecial ? 98f : 84f) * pop;
                    string hitDmgStr = splat.Damage.ToString();
                    // Damage of four or more digits widens the splat by 12% to fit the numbers.
                    if (hitDmgStr.Length >= 4) hitW *= 1.12f;
                    float hitH = hitW;

                    float invUiScale = 1f / GetHudUiScale();
                    float screenX = sp.x * invUiScale + splat.Jitter.x;
                    // WorldToScreenPoint measures y from the bottom, so it is flipped against
                    // Screen.height for GUI's top-left origin. Both axes are then divided by the
                    // UI scale to cancel the scaled GUI.matrix: at scale 2, pixel x 800 becomes
                    // 400 units and is drawn back at 800.
                    float screenYGUI = (Screen.height - sp.y) * invUiScale + splat.Jitter.y;

                    Rect rect = new Rect(screenX - hitW * 0.5f, screenYGUI - hitH * 0.5f, hitW, hitH);
                    // Rainbow splats cycle hue with time, and each index adds a 0.15 hue offset so
                    // neighbouring splats differ; the colour is then multiplied by the fade alpha.
                    GUI.color = splat.IsRainbow ? Color.HSVToRGB((Time.time * 2.4f + i * 0.15f) % 1f, 0.9f, 1f) * new Color(1, 1, 1, alpha) : new Color(1f, 1f, 1f, alpha);
                    Texture2D hitsplatTex = GetOsrsHitsplatTex(splat.IsSpecial, splat.IsRainbow);
                    if (hitsplatTex != null)
                        GUI.DrawTexture(rect, hitsplatTex, ScaleMode.StretchToFill, true);

                    // Pixel-map digits on top of the splat (OSRS hitsplat font).
                    float digitScaleOvr = hitW / 30f * (hitDmgStr.Length >= 4 ? 0.85f : (hitDmgStr.Length == 3 ? 0.9f : 1f));
                    DrawOsrsPixelDigits(screenX, screenYGUI, hitDmgStr, digitScaleOvr, hitW * 0.5f, alpha);
                }
                GUI.color = oldHitsplatColor;
            }
            }

            // ─── STEEL YOUR HYLIAN HEART PERMANENT COUNTER ──────────
            if (isGameplayScene && HasSteelYourHeart && !IsTopMenuOpen && !IsBuffsOverlayOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                Font heartFont = GetHudCartoonFont();
                // Stack above bounty panel (which sits at y=UiHeight-66, UiWidth-286..-26)
                float hpW = 92f;
                float hpH = 66f;
                // Works out to UiWidth - 414: left of the 260-wide bounty panel, with a 10-unit
                // gap.
                float hpX = UiWidth - 286f - 26f - hpW - 10f;
                float hpY = UiHeight - 66f - 116f;
                Rect hpRect = new Rect(hpX, hpY, hpW, hpH);
                DrawCartoonWoodPanel(hpRect, 3f);

                // Crimson accent stripe
                GUI.color = new Color(0.92f, 0.24f, 0.18f, 1f);
                GUI.DrawTexture(new Rect(hpX + 7f, hpY + 9f, 4f, hpH - 18f), Texture2D.whiteTexture);
                GUI.color = Color.white;

                Texture2D hudHeartex = GetHeartsteelHudTex();
                if (hudHeartex != null)
                    GUI.DrawTexture(new Rect(hpX + 14f, hpY + 15f, 34f, 34f), hudHeartex, ScaleMode.ScaleToFit, true);

                GUIStyle hpCountStyle = new GUIStyle(GUI.skin.label);
                if (heartFont != null) hpCountStyle.font = heartFont;
                hpCountStyle.fontSize = 18;
                hpCountStyle.fontStyle = FontStyle.Bold;
                hpCountStyle.wordWrap = false;
                hpCountStyle.alignment = TextAnchor.MiddleCenter;
                hpCountStyle.normal.textColor = new Color(1f, 0.86f, 0.36f);
                DrawShadowLabel(new Rect(hpX + 48f, hpY + 10f, 38f, 28f), SteelHeartStacks.ToString(), hpCountStyle);

                GUIStyle hpBonusStyle = new GUIStyle(GUI.skin.label);
                if (heartFont != null) hpBonusStyle.font = heartFont;
                hpBonusStyle.fontSize = 10;
                hpBonusStyle.fontStyle = FontStyle.Bold;
                hpBonusStyle.wordWrap = false;
                hpBonusStyle.alignment = TextAnchor.MiddleCenter;
                hpBonusStyle.normal.textColor = new Color(0.95f, 0.42f, 0.36f);
                // Each stack is shown as 2 bonus HP: 7 stacks read "+14HP".
                DrawShadowLabel(new Rect(hpX + 48f, hpY + 38f, 38f, 16f), string.Format("+{0}HP", SteelHeartStacks * 2), hpBonusStyle);

                // Damage popup when losing a heart
                if (steelHeartLossTimer > 0f && steelHeartLastLost > 0)
                {
                    float popAlpha = Mathf.Clamp01(steelHeartLossTimer / 1.2f);
                    // The bounce uses unscaled time, so the popup keeps moving ±2.5 units even
                    // when the game's time scale is zero.
                    float popBounce = Mathf.Sin(Time.unscaledTime * 8f) * 2.5f;

                    GUIStyle popStyle = new GUIStyle(GUI.skin.label);
                    if (heartFont != null) popStyle.font = heartFont;
                    popStyle.fontSize = 16;
                    popStyle.fontStyle = FontStyle.Bold;
                    popStyle.wordWrap = false;
                    popStyle.alignment = TextAnchor.MiddleCenter;
                    Color oldPopColor = GUI.color;
                    GUI.color = new Color(1f, 1f, 1f, popAlpha);
                    popStyle.normal.textColor = new Color(1f, 0.24f, 0.22f, popAlpha);
                    DrawShadowLabel(new Rect(hpX, hpY - 24f + popBounce, hpW, 22f), "-" + steelHeartLastLost.ToString(), popStyle);
                    GUI.color = oldPopColor;
                }
            }
            }
            finally
            {
                // Restores the matrix captured before scaling, even if a drawer above threw, so
                // later GUI code is not affected by the HUD scale.
                GUI.matrix = previousGuiMatrix;
            }
        }
    }
}

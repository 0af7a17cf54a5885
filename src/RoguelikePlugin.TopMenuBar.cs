/*
 * Draws the in-game heads-up display for one GUI pass and handles its clicks in the same call. The
 * top wooden bar holds the armory, guns, deaths and kills pills on the left, then the centred logo
 * flanked by gun tokens, perk points and a prestige badge, a fish-tier progress bar, and the buffs
 * and deck buttons on the right; a strip below shows the run clock and world-event state. Clicking
 * a pill toggles its overlay flag, and opening one overlay clears the others. After the bar come
 * situational layers: carry prompts, time-freeze frame, tutorial and meteor-guide highlights,
 * respawn protection, pirate and boss health, vitals, bloodlust and reticles. Later draws cover
 * earlier ones, and GUI.color and GUI.matrix are put back after each tinted or rotated draw so the
 * tint or rotation does not reach the next element.
 */
using System;
using System.Linq;
using BepInEx;
using FishNet;
using FishNet.Object;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Must run during an IMGUI event because it reads Event.current and calls GUI.Button;
        /// besides drawing, it writes overlay flags, tutorial and guide state, the prestige pulse
        /// timer and, when the tutorial ends, PerkPoints and the saved profile.
        /// </summary>
        private void DrawSleekTopMenuBar()
        {
            // The bar is at most 1240 px wide and keeps 10 px on each side otherwise; for example,
            // UiWidth 1000 gives barWidth 980 and barX 10, so it stays centred.
            float barWidth = Mathf.Min(1240f, UiWidth - 20f);
            float barHeight = 52f;
            float barX = (UiWidth - barWidth) / 2f;
            float barY = 10f;

            Font hudFont = GetHudCartoonFont();
            DrawCartoonWoodPanel(new Rect(barX, barY, barWidth, barHeight), 3f);

            // Any unspent perk point switches the deck button into its orange "DRAFT" form further
            // down.
            bool hasDraft = PerkPoints > 0;

            // Base label style shared by the bar; every other style here is built as a copy of it,
            // so changing it changes nearly all bar text. The font is only replaced when the HUD
            // font loaded.
            GUIStyle countsFontStyle = new GUIStyle(GUI.skin.label);
            if (hudFont != null) countsFontStyle.font = hudFont;
            countsFontStyle.alignment = TextAnchor.MiddleCenter;
            countsFontStyle.fontSize = 11;
            countsFontStyle.fontStyle = FontStyle.Bold;
            countsFontStyle.wordWrap = false;
            countsFontStyle.normal.textColor = Color.white;

            Rect vendButtonRect = new Rect(barX + 14f, barY + 11f, 126f, 30f);
            // Hover is tested against the mouse position of the event being processed; the colour
            // stays highlighted while the armory is open even when the mouse is away.
            bool isVendHovered = vendButtonRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(vendButtonRect, isVendHovered || IsVendingOpen ? new Color(0.24f, 0.72f, 0.98f, 1f) : new Color(0.95f, 0.62f, 0.12f, 1f), 2f);
            GUIStyle vendTextStyle = new GUIStyle(countsFontStyle);
            vendTextStyle.normal.textColor = (isVendHovered || IsVendingOpen) ? Color.white : new Color(0.12f, 0.08f, 0.03f);
            GUI.Label(vendButtonRect, "ARMORY [F7]", vendTextStyle);

            // An empty GUI.Button with GUIStyle.none draws nothing and only catches the click over
            // the pill drawn above it.
            if (GUI.Button(vendButtonRect, GUIContent.none, GUIStyle.none))
            {
                IsVendingOpen = !IsVendingOpen;
                // Opening the armory clears every other overlay flag, including the card menu and
                // prestige modal; closing it leaves the other flags untouched.
                if (IsVendingOpen)
                {
                    IsTopMenuOpen = false;
                    IsBuffsOverlayOpen = false;
                    IsDeathsOverlayOpen = false;
                    IsKillsOverlayOpen = false;
                    IsRadialMenuOpen = false;
                    IsDebugMenuOpen = false;
                    isPrestigeModalOpen = false;
                }
            }

            Rect gunCountRect = new Rect(barX + 148f, barY + 11f, 128f, 30f);
            // The guns pill has no click handler; it is only a counter, drawn lighter while the
            // custom hotbar is active.
            DrawCartoonPill(gunCountRect, customHotbarActive ? new Color(0.18f, 0.72f, 0.98f, 1f) : new Color(0.10f, 0.54f, 0.86f, 1f), 2f);
            // "harpoon_fish" is left out of the unlocked count, and the total is the gun array
            // length minus one, never below 1; for example, 4 unlocked entries including the
            // harpoon and 10 guns show "GUNS: 3/9".
            int unlockedWeaponsCount = UnlockedCustomGuns.Contains("harpoon_fish") ? Mathf.Max(0, UnlockedCustomGuns.Count - 1) : UnlockedCustomGuns.Count;
            int totalWeaponsCount = Mathf.Max(1, CustomGuns.Length - 1);
            DrawShadowLabel(gunCountRect, $"GUNS: {unlockedWeaponsCount}/{totalWeaponsCount} [X]", countsFontStyle);

            // ☠ ANIMATED DEATHS COUNTER PILL ☠
            float deathPulseIntensity = deathCounterAnimTimer > 0f ? deathCounterAnimTimer / 1.4f : 0f;
            // The pulse intensity is the death timer over 1.4, so a timer of 0.7 gives 0.5 and
            // sin(0.5π) makes the pill 14% larger; at intensity 0 or 1 the scale is back to 1.
            float deathScale = 1.0f + Mathf.Sin(deathPulseIntensity * Mathf.PI) * 0.14f;
            // Idle breathing wave in 0..1 on unscaled time, so it keeps moving while the game time
            // scale is zero.
            float deathGlowWave = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2.6f);
            // Horizontal jitter of up to 2.5 px, scaled by the pulse and absent when the timer is
            // zero.
            float deathShakeAmount = deathPulseIntensity > 0f ? Mathf.Sin(Time.unscaledTime * 48f) * 2.5f * deathPulseIntensity : 0f;
            
            // The shake is applied to the base rect, and the kills pill is anchored to this rect's
            // right edge, so the kills pill shakes along with the deaths pill.
            Rect deathCounterBaseRect = new Rect(gunCountRect.xMax + 8f + deathShakeAmount, barY + 11f, 94f, 30f);
            // Grows the rect around its own centre; the hover test and click area below use this
            // scaled rect, so the clickable area follows the animation.
            Rect scaledDeathsRect = new Rect(
                deathCounterBaseRect.center.x - deathCounterBaseRect.width * deathScale * 0.5f,
                deathCounterBaseRect.center.y - deathCounterBaseRect.height * deathScale * 0.5f,
                deathCounterBaseRect.width * deathScale,
                deathCounterBaseRect.height * deathScale
            );
            
            bool isDeathsHovered = scaledDeathsRect.Contains(Event.current.mousePosition);
            // Outside hover or open state the colour blends from dark to bright red by the larger
            // of the pulse and the idle wave times 0.18, so at rest it never passes 18% of the
            // way.
            Color deathsColor = isDeathsHovered || IsDeathsOverlayOpen 
                ? new Color(0.95f, 0.28f, 0.28f, 1f) 
                : Color.Lerp(new Color(0.56f, 0.14f, 0.18f, 1f), new Color(0.92f, 0.24f, 0.24f, 1f), Mathf.Max(deathPulseIntensity, deathGlowWave * 0.18f));
            
            DrawCartoonPill(scaledDeathsRect, deathsColor, 2f);
            // A null texture skips only the icon; the number and hotkey still draw.
            Texture2D deathSkullTex = GetDeathSkullTex();
            if (deathSkullTex != null)
            {
                float skullSize = 19f * deathScale;
                float bobY = Mathf.Sin(Time.unscaledTime * 3.2f) * 0.9f;
                // During a pulse the skull wobbles fast by up to 14 degrees scaled by intensity;
                // otherwise it rocks slowly by ±4 degrees.
                float skullTiltDeg = deathPulseIntensity > 0f ? Mathf.Sin(Time.unscaledTime * 32f) * 14f * deathPulseIntensity : Mathf.Sin(Time.unscaledTime * 2.1f) * 4f;
                
                Rect skullIconRect = new Rect(scaledDeathsRect.x + 7f, scaledDeathsRect.center.y - skullSize * 0.5f + bobY, skullSize, skullSize);
                // RotateAroundPivot changes GUI.matrix, so the matrix is saved first and restored
                // right after the draw; without this everything drawn later would be rotated.
                Matrix4x4 backupMatrix = GUI.matrix;
                GUIUtility.RotateAroundPivot(skullTiltDeg, skullIconRect.center);
                GUI.DrawTexture(skullIconRect, deathSkullTex, ScaleMode.ScaleToFit, true);
                GUI.matrix = backupMatrix;
            }
            
            GUIStyle dTextStyle = new GUIStyle(countsFontStyle);
            dTextStyle.fontSize = 12;
            dTextStyle.alignment = TextAnchor.MiddleCenter;
            // The count turns gold while the pulse intensity is above 0.1, which is the early part
            // of a pulse when the timer counts toward zero.
            dTextStyle.normal.textColor = deathPulseIntensity > 0.1f ? new Color(1f, 0.88f, 0.36f) : Color.white;
            // The number sits in the middle band: 26 px left for the skull and 26 px right for the
            // hotkey, hence width minus 52.
            DrawShadowLabel(new Rect(scaledDeathsRect.x + 26f, scaledDeathsRect.y, scaledDeathsRect.width - 52f, scaledDeathsRect.height), DeathCount.ToString(), dTextStyle);
            
            GUIStyle dHotkeyStyle = new GUIStyle(countsFontStyle);
            dHotkeyStyle.fontSize = 9;
            dHotkeyStyle.alignment = TextAnchor.MiddleRight;
            dHotkeyStyle.normal.textColor = new Color(1f, 0.92f, 0.72f, 0.88f);
            // The hotkey hint occupies 21 px ending 6 px inside the pill's right edge; the kills
            // pill reuses this style.
            DrawShadowLabel(new Rect(scaledDeathsRect.xMax - 27f, scaledDeathsRect.y, 21f, scaledDeathsRect.height), "[L]", dHotkeyStyle);
            
            // Same pattern as the armory: toggle the deaths overlay, and on opening clear all
            // other overlays.
            if (GUI.Button(scaledDeathsRect, GUIContent.none, GUIStyle.none))
            {
                IsDeathsOverlayOpen = !IsDeathsOverlayOpen;
                if (IsDeathsOverlayOpen)
                {
                    IsTopMenuOpen = false;
                    IsBuffsOverlayOpen = false;
                    IsKillsOverlayOpen = false;
                    IsVendingOpen = false;
                    IsRadialMenuOpen = false;
                    IsDebugMenuOpen = false;
                    isPrestigeModalOpen = false;
                }
            }

            // ⚔ ANIMATED KILLS COUNTER PILL ⚔
            float killPulseIntensity = killCounterAnimTimer > 0f ? killCounterAnimTimer / 1.25f : 0f;
            // Kills use a 1.25 timer divisor and 15% growth; the idle wave has a 1.2 rad phase
            // offset so it does not breathe in step with the deaths pill.
            float killScale = 1.0f + Mathf.Sin(killPulseIntensity * Mathf.PI) * 0.15f;
            float killGlowWave = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2.8f + 1.2f);
            // Negative y lifts the pill; |sin(2π·intensity)| gives two 3 px hops over one pulse.
            float killBounceY = killPulseIntensity > 0f ? -Mathf.Abs(Mathf.Sin(killPulseIntensity * Mathf.PI * 2f)) * 3f : 0f;
            
            // Placed 6 px after the deaths base rect, whose x already includes the death shake.
            Rect killsBaseRect = new Rect(deathCounterBaseRect.xMax + 6f, barY + 11f + killBounceY, 94f, 30f);
            Rect scaledKillsRect = new Rect(
                killsBaseRect.center.x - killsBaseRect.width * killScale * 0.5f,
                killsBaseRect.center.y - killsBaseRect.height * killScale * 0.5f,
                killsBaseRect.width * killScale,
                killsBaseRect.height * killScale
            );
            
            bool isKillsHovered = scaledKillsRect.Contains(Event.current.mousePosition);
            // Kills colour uses the same rule as deaths but in greens, with the idle glow capped
            // at 16%.
            Color killsColor = isKillsHovered || IsKillsOverlayOpen 
                ? new Color(0.20f, 0.80f, 0.46f, 1f) 
                : Color.Lerp(new Color(0.12f, 0.44f, 0.30f, 1f), new Color(0.20f, 0.78f, 0.44f, 1f), Mathf.Max(killPulseIntensity, killGlowWave * 0.16f));
            
            DrawCartoonPill(scaledKillsRect, killsColor, 2f);
            Texture2D killIconTex = GetKillIconTex();
            if (killIconTex != null)
            {
                float swordSize = 19f * killScale;
                // Fast wobble up to 16 degrees while pulsing, slow ±3.5 degree rock otherwise; the
                // matrix is again saved and restored around the draw.
                float swordTiltDeg = killPulseIntensity > 0f ? Mathf.Sin(Time.unscaledTime * 28f) * 16f * killPulseIntensity : Mathf.Sin(Time.unscaledTime * 2.2f) * 3.5f;
                
                Rect swordIconRect = new Rect(scaledKillsRect.x + 7f, scaledKillsRect.center.y - swordSize * 0.5f, swordSize, swordSize);
                Matrix4x4 backupMatrix = GUI.matrix;
                GUIUtility.RotateAroundPivot(swordTiltDeg, swordIconRect.center);
                GUI.DrawTexture(swordIconRect, killIconTex, ScaleMode.ScaleToFit, true);
                GUI.matrix = backupMatrix;
            }
            
            GUIStyle kNumberStyle = new GUIStyle(countsFontStyle);
            kNumberStyle.fontSize = 12;
            kNumberStyle.alignment = TextAnchor.MiddleCenter;
            // The kill number turns gold while the kill pulse is above 0.1, like the death number.
            kNumberStyle.normal.textColor = killPulseIntensity > 0.1f ? new Color(1f, 0.9f, 0.34f) : Color.white;
            DrawShadowLabel(new Rect(scaledKillsRect.x + 26f, scaledKillsRect.y, scaledKillsRect.width - 52f, scaledKillsRect.height), KillCount.ToString(), kNumberStyle);
            DrawShadowLabel(new Rect(scaledKillsRect.xMax - 27f, scaledKillsRect.y, 21f, scaledKillsRect.height), "[K]", dHotkeyStyle);
            
            // Toggles the kills overlay; opening it closes every other overlay.
            if (GUI.Button(scaledKillsRect, GUIContent.none, GUIStyle.none))
            {
                IsKillsOverlayOpen = !IsKillsOverlayOpen;
                if (IsKillsOverlayOpen)
                {
                    IsTopMenuOpen = false;
                    IsBuffsOverlayOpen = false;
                    IsDeathsOverlayOpen = false;
                    IsVendingOpen = false;
                    IsRadialMenuOpen = false;
                    IsDebugMenuOpen = false;
                    isPrestigeModalOpen = false;
                }
            }

            // The right side is laid out from the bar's right edge inward: deck button flush right
            // with 14 px padding, buffs button 7 px to its left.
            float barRight = barX + barWidth - 14f;
            float deckWidth = 122f;
            float buffsWidth = 114f;
            float counterWidth = 136f;
            float rupeeWidth = 46f;
            float btnGap = 7f;
            
            Rect deckButtonRect = new Rect(barRight - deckWidth, barY + 11f, deckWidth, 30f);
            Rect buffsButtonRect = new Rect(deckButtonRect.x - btnGap - buffsWidth, barY + 11f, buffsWidth, 30f);
            
            float masterLogoWidth = 168f;
            float masterLogoHeight = 62f;
            // The prestige badge only reserves width when there is at least one prestige.
            float prestigePillWidth = PrestigeCount > 0 ? 45f : 0f;
            // Preferred logo x centres the logo on the bar, nudged left by 35% of the badge width;
            // with prestige 0 on a 1240 bar at barX 340 that is 340 + 536 = 876.
            float currentWavePointX = barX + (barWidth - masterLogoWidth) * 0.5f - (prestigePillWidth * 0.35f);
            // The logo must start at least 52 px past the kills pill, leaving room for the gun
            // token icon drawn 48 px left of it.
            float safeLogoMinX = killsBaseRect.xMax + 52f;
            // The right limit subtracts everything that must fit between the logo and the buffs
            // button: star panel, prestige badge, progress counter, the 7 px gap and 14 px slack.
            float maxSafeLogoX = buffsButtonRect.x - btnGap - counterWidth - masterLogoWidth - rupeeWidth - prestigePillWidth - 14f;
            
            // Max keeps the upper bound from falling below the lower one, so on narrow bars the
            // left limit wins and the clamp never inverts.
            float clampedWaveX = Mathf.Clamp(currentWavePointX, safeLogoMinX, Mathf.Max(safeLogoMinX, maxSafeLogoX));
            
            // While bulletJumpTimer is positive the token icon hops up to 11 px, two hops per unit
            // of timer.
            float bankShiftPx = bulletJumpTimer > 0f ? -Mathf.Abs(Mathf.Sin(bulletJumpTimer * Mathf.PI * 2f)) * 11f : 0f;
            Rect bulletIconRect = new Rect(clampedWaveX - 48f, barY + 4f + bankShiftPx, 44f, 44f);
            // The perk star panel sits 6 px right of the logo; the prestige badge and progress
            // counter are positioned from its right edge.
            Rect countPanelWaveRect = new Rect(clampedWaveX + masterLogoWidth + 6f, barY + 3f, rupeeWidth, 46f);
            
            Texture2D bulletTokenArtTex = GetBulletTokenTex();
            if (bulletTokenArtTex != null)
            {
                GUI.DrawTexture(bulletIconRect, bulletTokenArtTex, ScaleMode.ScaleToFit, true);
                // The token count is drawn in dark brown over the icon, pushed down 7 px.
                GUIStyle gTokenCount = new GUIStyle(countsFontStyle) { fontSize = 12, normal = { textColor = new Color(0.12f, 0.08f, 0.02f) } };
                GUI.Label(new Rect(bulletIconRect.x, bulletIconRect.y + 7f, bulletIconRect.width, bulletIconRect.height - 7f), GunTokens.ToString(), gTokenCount);
            }
            
            Texture2D starTex = GetYellowStarTex();
            if (starTex != null)
            {
                // The star swells up to 28% with starPulseTimer; the sweep repeats every 1/0.22 ≈
                // 4.5 s and brightens only during the first 22% of each cycle, peaking at 0.45.
                float starPulseScale = Mathf.Sin(starPulseTimer * Mathf.PI) * 0.28f;
                // Time.time stops when the time scale is zero, so this sweep freezes while the
                // unscaled animations keep running.
                float sweepLoop = Mathf.Repeat(Time.time * 0.22f, 1f);
                float sweepPulse = sweepLoop < 0.22f ? Mathf.Sin((sweepLoop / 0.22f) * Mathf.PI) * 0.45f : 0f;
                
                float scaleBase = 1f + starPulseScale;
                float scaledW = countPanelWaveRect.width * scaleBase;
                float scaledH = countPanelWaveRect.height * scaleBase;
                // Scaled around the panel centre so the star grows in place.
                Rect scaledStarRect = new Rect(countPanelWaveRect.center.x - scaledW * 0.5f, countPanelWaveRect.center.y - scaledH * 0.5f, scaledW, scaledH);
                
                Matrix4x4 backupMatrix = GUI.matrix;
                if (starSpinTimer > 0f)
                {
                    // Progress runs from 0 to 1 as starSpinTimer goes from 1.15 to 0, turning the
                    // star through 720 degrees; at a timer of 0.575 it has turned 360.
                    float spinNorm = 1f - Mathf.Clamp01(starSpinTimer / 1.15f);
                    GUIUtility.RotateAroundPivot(spinNorm * 720f, scaledStarRect.center);
                }
                
                // Blends toward an over-bright warm tint by the sweep plus 60% of the pulse timer,
                // clamped to 1.
                GUI.color = Color.Lerp(Color.white, new Color(1.4f, 1.35f, 1.0f, 1f), Mathf.Clamp01(sweepPulse + starPulseTimer * 0.6f));
                GUI.DrawTexture(scaledStarRect, starTex, ScaleMode.ScaleToFit, true);
                GUI.color = Color.white;
                // Colour and matrix are reset before the label, so the perk number stays upright
                // while the star spins.
                GUI.matrix = backupMatrix;
                
                GUIStyle sPointsStyle = new GUIStyle(countsFontStyle) { fontSize = 13, normal = { textColor = new Color(0.14f, 0.08f, 0.02f) } };
                GUI.Label(scaledStarRect, PerkPoints.ToString(), sPointsStyle);
            }
            
            // ✺ SHINY CRYSTAL SHIELD BADGE NEXT TO HUB LOGO ✺
            if (PrestigeCount > 0)
            {
                if (prestigeShieldPulseTimer > 0f)
                {
                    // The pulse timer is decremented here on each call, by 1.4 per unscaled
                    // second, and is clamped at zero.
                    prestigeShieldPulseTimer = Mathf.Max(0f, prestigeShieldPulseTimer - Time.unscaledDeltaTime * 1.4f);
                }
                
                // Badge shine loop with a period of about 2.8 s.
                float prestigeAnimLoop = Mathf.Repeat(Time.unscaledTime * 0.36f, 1f);
                // During the first 34% of the loop this yields 0..1 progress of the diamond wipe;
                // outside it, -1 marks "no wipe" for the texture lookup and the checks below.
                float prestigeDiamondWipe = prestigeAnimLoop < 0.34f ? (prestigeAnimLoop / 0.34f) : -1f;
                
                // Scale is 1 plus up to 26% from the pop pulse plus up to 4.5% during the wipe;
                // with no pulse and no wipe it stays 1.
                float shieldPopScale = 1f + Mathf.Sin(prestigeShieldPulseTimer * Mathf.PI) * 0.26f + (prestigeDiamondWipe >= 0f ? Mathf.Sin(prestigeDiamondWipe * Mathf.PI) * 0.045f : 0f);
                float baseShieldWidth = 42f;
                float baseShieldHeight = 44f;
                
                // The badge takes 3 px gap plus 42 px width, which is why the progress counter
                // below starts 45 px after the star panel when prestige is shown.
                Rect shieldStaticRect = new Rect(countPanelWaveRect.xMax + 3f, barY + 4f, baseShieldWidth, baseShieldHeight);
                float scaledShieldW = baseShieldWidth * shieldPopScale;
                float scaledShieldH = baseShieldHeight * shieldPopScale;
                Rect scaledShieldRect = new Rect(shieldStaticRect.center.x - scaledShieldW * 0.5f, shieldStaticRect.center.y - scaledShieldH * 0.5f, scaledShieldW, scaledShieldH);
                
                Texture2D baseShieldTex = GetPrestigeShieldTex(prestigeDiamondWipe);
                if (baseShieldTex != null)
                {
                    // Brightening of up to 30%, present only during the wipe.
                    float diamondPulseGlow = prestigeDiamondWipe >= 0f ? Mathf.Sin(prestigeDiamondWipe * Mathf.PI) * 0.30f : 0f;
                    GUI.color = Color.Lerp(Color.white, new Color(1.3f, 1.24f, 1.05f, 1f), diamondPulseGlow);
                    GUI.DrawTexture(scaledShieldRect, baseShieldTex, ScaleMode.ScaleToFit, true);
                    GUI.color = Color.white;
                    
                    // Padding, margin and offset are zeroed so the count centres exactly on the
                    // scaled badge.
                    GUIStyle pointsStyle = new GUIStyle(countsFontStyle)
                    {
                        fontSize = 13,
                        fontStyle = FontStyle.Bold,
                        alignment = TextAnchor.MiddleCenter,
                        padding = new RectOffset(0,0,0,0),
                        margin = new RectOffset(0,0,0,0),
                        contentOffset = Vector2.zero,
                        normal = { textColor = new Color(1f, 0.94f, 0.46f) }
                    };
                    // Drawn 1 px higher than the badge rect.
                    DrawShadowLabel(new Rect(scaledShieldRect.x, scaledShieldRect.y - 1f, scaledShieldRect.width, scaledShieldRect.height), PrestigeCount.ToString(), pointsStyle);
                }
            }
            
            // The counter region starts after the prestige badge when one is shown, otherwise 4 px
            // after the star panel.
            float counterStartX = PrestigeCount > 0 ? (countPanelWaveRect.xMax + 45f) : (countPanelWaveRect.xMax + 4f);
            // The counter is centred in the free space up to the buffs button; Max keeps it from
            // moving left of its start when the space is too narrow.
            float counterCenterX = counterStartX + Mathf.Max(0f, (buffsButtonRect.x - counterStartX - counterWidth) * 0.5f);
            
            float barTrackWidth = counterWidth - 8f;
            float barHeightPx = 12f;
            // Fraction of the current tier, clamped to 0..1; for example, 7 of 20 fish gives 0.35
            // and the label "7/20 FISH (35%)".
            float progressPercent = Mathf.Clamp01((float)FishTowardCurrentTier / (float)CurrentTierTargetFish);
            
            GUIStyle progressTextStyle = new GUIStyle(countsFontStyle) { fontSize = 10, normal = { textColor = new Color(1f, 0.86f, 0.34f) } };
            string progressString = $"{FishTowardCurrentTier}/{CurrentTierTargetFish} FISH ({Mathf.RoundToInt(progressPercent * 100f)}%)";
            DrawShadowLabel(new Rect(counterCenterX, barY + 5f, counterWidth, 16f), progressString, progressTextStyle);
            
            Rect progressBarTrack = new Rect(counterCenterX + 4f, barY + 27f, barTrackWidth, barHeightPx);
            DrawCartoonPill(progressBarTrack, new Color(0.18f, 0.12f, 0.08f, 0.98f), 2f);
            // The fill is skipped below 0.1%; otherwise it is at least 4 px wide, and it turns
            // gold from 85% on.
            if (progressPercent > 0.001f)
            {
                GUI.color = progressPercent >= 0.85f ? new Color(1f, 0.78f, 0.16f) : new Color(0.32f, 0.82f, 1.0f);
                GUI.DrawTexture(new Rect(counterCenterX + 5f, barY + 28f, Mathf.Max(4f, (barTrackWidth - 2f) * progressPercent), barHeightPx - 2f), Texture2D.whiteTexture);
            }
            // GUI.color is reset even when no fill was drawn.
            GUI.color = Color.white;

            bool isBuffsHovered = buffsButtonRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(buffsButtonRect, isBuffsHovered || IsBuffsOverlayOpen ? new Color(0.18f, 0.78f, 0.54f, 1f) : new Color(0.10f, 0.62f, 0.40f, 1f), 2f);
            // The label shows how many entries ActivePerks holds.
            DrawShadowLabel(buffsButtonRect, $"BUFFS ({ActivePerks.Count}) [F6]", countsFontStyle);
            
            // While sceneLoadGraceTimer is positive the && stops before GUI.Button, so no button
            // exists and the click is not caught.
            if (sceneLoadGraceTimer <= 0f && GUI.Button(buffsButtonRect, GUIContent.none, GUIStyle.none))
            {
                // borderParticles is cleared on every click, whether the overlay opens or closes.
                borderParticles.Clear();
                IsBuffsOverlayOpen = !IsBuffsOverlayOpen;
                if (IsBuffsOverlayOpen)
                {
                    IsTopMenuOpen = false;
                    IsDeathsOverlayOpen = false;
                    IsKillsOverlayOpen = false;
                    IsVendingOpen = false;
                    IsRadialMenuOpen = false;
                    IsDebugMenuOpen = false;
                    isPrestigeModalOpen = false;
                }
            }

            bool isDeckHovered = deckButtonRect.Contains(Event.current.mousePosition);
            // Hover shows blue, an unspent draft shows orange, otherwise a darker blue.
            DrawCartoonPill(deckButtonRect, isDeckHovered ? new Color(0.24f, 0.72f, 0.98f, 1f) : (hasDraft ? new Color(0.96f, 0.60f, 0.10f, 1f) : new Color(0.10f, 0.54f, 0.86f, 1f)), 2f);
            // The arrow shows whether the card menu is open.
            string arrow = IsTopMenuOpen ? "^" : "v";
            string deckLabelText = hasDraft ? $"DRAFT [F5] ({PerkPoints})" : "DECK [F5]";
            // The label leaves the rightmost 16 px for the arrow.
            Rect deckLabelRect = new Rect(deckButtonRect.x, deckButtonRect.y, deckButtonRect.width - 16f, deckButtonRect.height);
            DrawShadowLabel(deckLabelRect, deckLabelText, countsFontStyle);
            Rect arrowRect = new Rect(deckButtonRect.xMax - 20f, deckButtonRect.y, 16f, deckButtonRect.height);
            DrawShadowLabel(arrowRect, arrow, countsFontStyle);

            // The deck click always closes every other overlay first, then delegates the card menu
            // itself to ToggleTopCardMenu rather than setting IsTopMenuOpen here.
            if (sceneLoadGraceTimer <= 0f && GUI.Button(deckButtonRect, GUIContent.none, GUIStyle.none))
            {
                borderParticles.Clear();
                IsBuffsOverlayOpen = false;
                IsDeathsOverlayOpen = false;
                IsKillsOverlayOpen = false;
                IsVendingOpen = false;
                IsRadialMenuOpen = false;
                IsDebugMenuOpen = false;
                isPrestigeModalOpen = false;
                ToggleTopCardMenu();
            }

            // REAL-TIME IN-GAME SESSION CLOCK
            int runMinutes = Mathf.FloorToInt(inGameRunTime / 60f);
            // Splits the run time into minutes and seconds; 125.7 s gives "TIME 02:05", and past
            // 99 minutes the minute field just widens.
            int runSeconds = Mathf.FloorToInt(inGameRunTime % 60f);
            string timeDisplayString = $"TIME {runMinutes:00}:{runSeconds:00}";
            
            // Only the first active event in this chain is shown: bloom, swarm, frenzy, pirate
            // party, storm, meteor, nest, then the next-event countdown or the disabled notice.
            string eventDisplayStatus;
            Color eventStatusColor;
            if (isBioluminescentBloomActive)
            {
                int bldMins = Mathf.FloorToInt(activeWorldEventTimer / 60f);
                int bldSecs = Mathf.FloorToInt(activeWorldEventTimer % 60f);
                // Bloom shows its remaining time and how many of 3 drip fish were caught.
                eventDisplayStatus = $"BLOOM {bldMins:00}:{bldSecs:00} ({bloomDripFishCaught}/3 DRIP)";
                eventStatusColor = new Color(0.22f, 0.98f, 0.9f);
            }
            else if (isSeagullSwarmActive)
            {
                int sgMins = Mathf.FloorToInt(activeWorldEventTimer / 60f);
                int sgSecs = Mathf.FloorToInt(activeWorldEventTimer % 60f);
                eventDisplayStatus = $"SEAGULL SWARM {sgMins:00}:{sgSecs:00}";
                eventStatusColor = new Color(1f, 0.78f, 0.28f);
            }
            else if (isFishFrenzyActive)
            {
                int frnMins = Mathf.FloorToInt(activeWorldEventTimer / 60f);
                int frnSecs = Mathf.FloorToInt(activeWorldEventTimer % 60f);
                // Remaining frenzy fish counts both spawned fish in the list and spawns still
                // pending.
                eventDisplayStatus = $"FISH FRENZY {frnMins:00}:{frnSecs:00} ({frenzyFishList.Count + frenzyPendingSpawns} LEFT)";
                eventStatusColor = new Color(1f, 0.42f, 0.32f);
            }
            else if (isPiratePartyActive)
            {
                // The pirate timer is clamped so a negative value shows 00:00.
                int prtMins = Mathf.Max(0, Mathf.FloorToInt(piratePartyTimer / 60f));
                int prtSecs = Mathf.Max(0, Mathf.FloorToInt(piratePartyTimer % 60f));
                eventDisplayStatus = $"PIRATE PARTY! ({pirateAliveCount}/5 LEFT - {prtMins:00}:{prtSecs:00})";
                eventStatusColor = new Color(1f, 0.56f, 0.18f);
            }
            else if (isStormyNightActive)
            {
                if (!stormFloodActive)
                {
                    // Before the flood starts, the warning countdown is rounded up, so 0.2 s left
                    // still shows "1s".
                    eventDisplayStatus = $"FLOOD IN {Mathf.CeilToInt(stormWarningTimer)}s";
                    eventStatusColor = new Color(1f, 0.28f, 0.22f);
                }
                else
                {
                    int stormMins = Mathf.FloorToInt(activeWorldEventTimer / 60f);
                    int stormSecs = Mathf.FloorToInt(activeWorldEventTimer % 60f);
                    // Once flooding, the event timer and the safe countdown are shown; the safe
                    // countdown is clamped at zero and rounded up.
                    eventDisplayStatus = $"STORMY NIGHT {stormMins:00}:{stormSecs:00} • SAFE {Mathf.CeilToInt(Mathf.Max(0f, stormSafeTimer))}s";
                    eventStatusColor = new Color(0.45f, 0.78f, 1f);
                }
            }
            else if (isMeteorShowerActive)
            {
                if (!meteorHasImpacted)
                {
                    // Holds whole seconds until impact, rounded up and never negative.
                    int mtsMins = Mathf.Max(0, Mathf.CeilToInt(meteorImpactDelay - meteorShowerElapsed));
                    eventDisplayStatus = $"METEOR SHOWER! IMPACT IN {mtsMins}s";
                    eventStatusColor = new Color(1f, 0.48f, 0.16f);
                }
                else
                {
                    // After impact the text stays fixed for the rest of the shower.
                    eventDisplayStatus = "METEOR SHOWER — CRASH SITE!";
                    eventStatusColor = new Color(0.95f, 0.35f, 0.85f);
                }
            }
            else if (isLeviathanNestActive)
            {
                int nstMins = Mathf.FloorToInt(activeWorldEventTimer / 60f);
                int nstSecs = Mathf.FloorToInt(activeWorldEventTimer % 60f);
                // Nest shows its timer and pearls collected out of 5.
                eventDisplayStatus = $"LEVIATHAN'S NEST {nstMins:00}:{nstSecs:00} ({leviathanPearlsCollected}/5 PEARLS)";
                eventStatusColor = new Color(0.26f, 0.96f, 1f);
            }
            else if (worldEventsEnabled)
            {
                int upMins = Mathf.FloorToInt(nextWorldEventCountdown / 60f);
                int upSecs = Mathf.FloorToInt(nextWorldEventCountdown % 60f);
                eventDisplayStatus = $"NEXT EVENT {upMins:00}:{upSecs:00}";
                eventStatusColor = new Color(1f, 0.88f, 0.36f);
            }
            else
            {
                eventDisplayStatus = "WORLD EVENTS OFF";
                eventStatusColor = new Color(0.74f, 0.68f, 0.6f); // Muted beige
            }

            // Only the bloom, swarm and frenzy timers are used here; in every other state the
            // next-event countdown is used when events are enabled, and -1 turns the urgency
            // effect off.
            float activeCountdown = isBioluminescentBloomActive ? activeWorldEventTimer :
                                    isSeagullSwarmActive ? activeWorldEventTimer :
                                    isFishFrenzyActive ? activeWorldEventTimer :
                                    (worldEventsEnabled ? nextWorldEventCountdown : -1f);
            // Urgency applies in the last 10.2 s, with the countdown above zero.
            bool isEventCloseToStart = activeCountdown > 0f && activeCountdown <= 10.2f;
            // The strip throbs between 100% and 105.5% size using |sin|, on scaled time.
            float urgencyScaleFactor = isEventCloseToStart ? 1.0f + 0.055f * Mathf.Abs(Mathf.Sin(Time.time * 7.5f)) : 1.0f;
            float urgencyAlarmWave = isEventCloseToStart ? 0.5f + 0.5f * Mathf.Sin(Time.time * 12f) : 0f;
            
            if (isEventCloseToStart)
            {
                // Flashes the status colour toward red, reaching at most 85% red at the peak of
                // the alarm wave.
                eventStatusColor = Color.Lerp(eventStatusColor, new Color(1f, 0.25f, 0.2f), urgencyAlarmWave * 0.85f);
            }
            
            float runTextGlassWidth = 430f * urgencyScaleFactor;
            float runTextGlassHeight = 30f * urgencyScaleFactor;
            // The strip is centred on the screen rather than the bar, and the y offset subtracts
            // half the growth so it grows around its vertical centre; at scale 1.055 the height is
            // 31.65 and y moves up 0.825 px.
            Rect mainTimeStatusPanel = new Rect((UiWidth - runTextGlassWidth) * 0.5f, barY + barHeight + 5f - (runTextGlassHeight - 30f)*0.5f, runTextGlassWidth, runTextGlassHeight);
            DrawCartoonWoodPanel(mainTimeStatusPanel, 2f);
            GUIStyle textStyle = new GUIStyle(countsFontStyle) { fontSize = 12, normal = { textColor = eventStatusColor } };
            // Clock and event text share one label and one colour.
            DrawShadowLabel(mainTimeStatusPanel, timeDisplayString + "• " + eventDisplayStatus, textStyle);

            // The logo is drawn after the tokens, star and strip, so it sits on top of them where
            // they overlap.
            Texture2D logoBannerTex = GetReelboundLogoBannerTex();
            if (logoBannerTex != null)
            {
                // Same sweep as the star, but with a 4 s period and a peak brightening of 45%.
                float bannerSweepLoop = Mathf.Repeat(Time.time * 0.25f, 1f);
                float bannerSweepPulse = bannerSweepLoop < 0.22f ? Mathf.Sin((bannerSweepLoop / 0.22f) * Mathf.PI) * 0.45f : 0f;
                // At barY 10 the banner starts at y 6 and is 62 px tall, so it overhangs the 52 px
                // bar above and below.
                float floatingOffsetY = barY - 4f;
                GUI.color = Color.Lerp(Color.white, new Color(1.38f, 1.32f, 1.15f, 1f), bannerSweepPulse);
                GUI.DrawTexture(new Rect(clampedWaveX, floatingOffsetY, masterLogoWidth, masterLogoHeight), logoBannerTex, ScaleMode.ScaleToFit, true);
                GUI.color = Color.white;
            }

            if (isStormyNightActive && !stormFloodActive)
            {
                // Large flashing warning shown only while a storm is in its pre-flood phase.
                GUIStyle floodAlert = new GUIStyle(countsFontStyle) { fontSize = 42, alignment = TextAnchor.MiddleCenter };
                float floodGlow = 0.5f + 0.5f * Mathf.Sin(Time.time * 10f);
                floodAlert.normal.textColor = Color.Lerp(new Color(1f, 0.85f, 0.25f), new Color(1f, 0.22f, 0.18f), floodGlow);
                // Spans the full width, 22% down the screen; the colour swings between yellow and
                // red five times a second.
                DrawShadowLabel(new Rect(0f, UiHeight * 0.22f, UiWidth, 70f), $"FLOOD INCOMING: {Mathf.CeilToInt(stormWarningTimer)}", floodAlert);
            }

            // The panel appears if anything is carried or in pickup range; the if-chain inside
            // decides which text wins: carried chest, carried meteor item, nearby chest, nearby
            // pearl, then nearby meteor item.
            if (PirateRupeeChest.CurrentlyCarried != null || PirateRupeeChest.NearbyPickupPrompt != null ||
                MeteorLootItem.CurrentlyCarried != null || MeteorLootItem.NearbyPickupPrompt != null ||
                leviathanNearbyPearlIdx >= 0)
            {
                GUIStyle carryPromptStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 14,
                    fontStyle = FontStyle.Bold,
                    wordWrap = false,
                    normal = { textColor = new Color(0.45f, 1f, 0.58f) }
                };
                // The prompt is a 560 px box centred horizontally at 78% of screen height, with a
                // dark fill and 1.5 px green lines along its top and bottom.
                Rect promptRect = new Rect(UiWidth * 0.5f - 280f, UiHeight * 0.78f, 560f, 34f);
                GUI.color = new Color(0.04f, 0.10f, 0.07f, 0.88f);
                GUI.DrawTexture(promptRect, Texture2D.whiteTexture);
                GUI.color = new Color(0.32f, 0.9f, 0.48f, 0.80f);
                GUI.DrawTexture(new Rect(promptRect.x, promptRect.y, promptRect.width, 1.5f), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(promptRect.x, promptRect.yMax - 1.5f, promptRect.width, 1.5f), Texture2D.whiteTexture);
                GUI.color = Color.white;
                
                string promptStr = "";
                if (PirateRupeeChest.CurrentlyCarried != null)
                {
                    // The "$" before the brace is a literal dollar sign printed before the sell
                    // value.
                    promptStr = $"Pirate Rupee Chest (${PirateRupeeChest.CurrentlyCarried.SellValue})  •  [F] Inspect  •  [Q] Throw to Shop NPC";
                }
                else if (MeteorLootItem.CurrentlyCarried != null)
                {
                    promptStr = $"{MeteorLootItem.CurrentlyCarried.DisplayName} (${MeteorLootItem.CurrentlyCarried.SellValue})  •  [F] Inspect  •  [Q] Throw to Shop NPC";
                }
                else if (PirateRupeeChest.NearbyPickupPrompt != null)
                {
                    promptStr = $"Pirate Rupee Chest (${PirateRupeeChest.NearbyPickupPrompt.SellValue})  •  [E] Pick Up  •  [F] Inspect";
                }
                else if (leviathanNearbyPearlIdx >= 0)
                {
                    promptStr = $"Abyssal Pearl ({leviathanPearlsCollected}/5)  •  [E] Collect";
                }
                else if (MeteorLootItem.NearbyPickupPrompt != null)
                {
                    // A meteor item with a gun id is offered as a weapon to unlock and equip, with
                    // no price shown; otherwise it shows its sell value.
                    if (!string.IsNullOrEmpty(MeteorLootItem.NearbyPickupPrompt.UnlockGunId))
                    {
                        promptStr = $"{MeteorLootItem.NearbyPickupPrompt.DisplayName} (Fixed Weapon!)  •  [E] Unlock & Equip  •  [F] Inspect";
                    }
                    else
                    {
                        promptStr = $"{MeteorLootItem.NearbyPickupPrompt.DisplayName} (${MeteorLootItem.NearbyPickupPrompt.SellValue})  •  [E] Pick Up  •  [F] Inspect";
                    }
                }
                DrawShadowLabel(promptRect, promptStr, carryPromptStyle);
            }

            if (isTimeFrozen)
            {
                // A translucent 6 px cyan frame is drawn along all four screen edges while time is
                // frozen.
                GUI.color = new Color(0.25f, 0.8f, 1.0f, 0.35f);
                GUI.DrawTexture(new Rect(0, 0, UiWidth, 6), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(0, UiHeight - 6, UiWidth, 6), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(0, 0, 6, UiHeight), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(UiWidth - 6, 0, 6, UiHeight), Texture2D.whiteTexture);
                GUI.color = Color.white;
                
                GUIStyle freezeHeader = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 16, fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.55f, 0.92f, 1f) } };
                // The 380 px banner is centred at y 52.
                Rect freezePanel = new Rect(UiWidth * 0.5f - 190f, 52f, 380f, 30f);
                GUI.color = new Color(0.04f, 0.1f, 0.18f, 0.85f);
                GUI.DrawTexture(freezePanel, Texture2D.whiteTexture);
                GUI.color = Color.white;
                
                DrawShadowLabel(freezePanel, "[II] TIME FROZEN — PRESS [P] TO RESUME", freezeHeader);
            }

            // STEP-BY-STEP TUTORIAL HIGHLIGHT BORDERS
            if (isTutorialActive && Time.timeScale > 0.01f && !IsDebugMenuOpen)
            {
                // Tutorial state machine; the else-if chain advances at most one step per call.
                // Steps 0, 1, 4 and 5 first record that the player opened the relevant UI, then
                // advance once it is closed and the step timer has reached 0.35 s; this timer is
                // not advanced here.
                if (tutorialStep == 0 && IsTopMenuOpen)
                {
                    tutSawStep0 = true;
                }
                else if (tutorialStep == 0 && tutSawStep0 && !IsTopMenuOpen && tutorialStepTimer >= 0.35f)
                {
                    tutorialStep = 1;
                    tutorialStepTimer = 0f;
                    // Each step advance plays the reload clack at 0.7 volume.
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                }
                else if (tutorialStep == 1 && IsVendingOpen)
                {
                    tutSawStep1 = true;
                }
                else if (tutorialStep == 1 && tutSawStep1 && !IsVendingOpen && tutorialStepTimer >= 0.35f)
                {
                    tutorialStep = 2;
                    // Records the hotbar state when step 2 starts, so step 2 can detect that the
                    // player toggled it.
                    tutStep2StartHotbarState = customHotbarActive;
                    tutorialStepTimer = 0f;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                }
                else if (tutorialStep == 2 && tutorialStepTimer >= 0.45f && 
                         (customHotbarActive != tutStep2StartHotbarState || CheckKeyDown(Key.X, KeyCode.X)))
                {
                    tutorialStep = 3;
                    tutorialStepTimer = 0f;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                }
                else if (tutorialStep == 3 && tutorialStepTimer >= 4.2f)
                {
                    tutorialStep = 4;
                    tutorialStepTimer = 0f;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                }
                else if (tutorialStep == 4 && (IsKillsOverlayOpen || IsDeathsOverlayOpen))
                {
                    tutSawStep4 = true;
                }
                else if (tutorialStep == 4 && !IsKillsOverlayOpen && !IsDeathsOverlayOpen && 
                         ((tutSawStep4 && tutorialStepTimer >= 0.35f) || tutorialStepTimer >= 12f))
                {
                    tutorialStep = 5;
                    tutorialStepTimer = 0f;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                }
                else if (tutorialStep == 5 && IsBuffsOverlayOpen)
                {
                    tutSawStep5 = true;
                }
                else if (tutorialStep == 5 && !IsBuffsOverlayOpen && ((tutSawStep5 && tutorialStepTimer >= 0.35f) || tutorialStepTimer >= 18f))
                {
                    isTutorialActive = false;
                    tutorialCompleted = true;
                    PerkPoints++;
                    SaveCurrentProfile();
                    ShowNotification("TUTORIAL COMPLETE! +1 Card Pack Awarded — Press [F5] to Draft!");
                }

                // True only when the cursor is free and none of the listed overlays is open; the
                // highlight is hidden in that case and shown whenever the cursor is locked or an
                // overlay is up.
                bool cursorUnlockedTut = Cursor.lockState != CursorLockMode.Locked && !IsTopMenuOpen && !IsVendingOpen && !IsBuffsOverlayOpen && !IsKillsOverlayOpen && !IsDeathsOverlayOpen && !IsRadialMenuOpen;
                // isTutorialActive is checked again because the final step above may have just
                // ended the tutorial in this same call.
                if (isTutorialActive && !cursorUnlockedTut)
                {
                    float pulseAlpha = 0.35f + 0.65f * Mathf.Abs(Mathf.Sin(Time.time * 6.5f));
                    // These two rects repeat the armory and guns pill rects from the top of the
                    // method; they must be kept in step with them.
                    Rect vendRectHL = new Rect(barX + 14f, barY + 11f, 126f, 30f);
                    Rect gunsRectHL = new Rect(barX + 148f, barY + 11f, 128f, 30f);
                    // One box spans both the deaths and kills pills, using their unscaled base
                    // rects.
                    Rect deathsRectHL = new Rect(deathCounterBaseRect.x, deathCounterBaseRect.y, killsBaseRect.xMax - deathCounterBaseRect.x, deathCounterBaseRect.height);
                    Rect buffsRectHL = buffsButtonRect;
                    // Any step of 5 or higher highlights the buffs button.
                    Rect activeHighlightRect = tutorialStep == 0 ? deckButtonRect :
                                              tutorialStep == 1 ? vendRectHL :
                                              tutorialStep == 2 ? gunsRectHL :
                                              tutorialStep == 3 ? mainTimeStatusPanel :
                                              tutorialStep == 4 ? deathsRectHL : buffsRectHL;
                    // The border sits 4 px outside the target, 3 px thick, with an alpha pulsing
                    // between 0.35 and 1.
                    DrawBorder(new Rect(activeHighlightRect.x - 4f, activeHighlightRect.y - 4f, activeHighlightRect.width + 8f, activeHighlightRect.height + 8f), 3, new Color(1f, 0.86f, 0.22f, pulseAlpha));
                    
                    // With barY 10 and barHeight 52 this sets 116, just below the bar.
                    tutorialDefaultY = barY + barHeight + 54f;
                }
            }

            // Meteor-ammo guide: step 1 waits for the armory to open, step 2 ends after it closes
            // with at least 0.45 s on the timer, and any step ends once the timer reaches 10 s. It
            // pauses while the time scale is near zero or the debug menu is open.
            if (meteorAmmoGuideStep > 0 && Time.timeScale > 0.01f && !IsDebugMenuOpen)
            {
                if (meteorAmmoGuideStep == 1 && IsVendingOpen)
                {
                    meteorAmmoGuideStep = 2;
                    meteorAmmoGuideTimer = 0f;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                }
                else if (meteorAmmoGuideStep == 2 && !IsVendingOpen && meteorAmmoGuideTimer >= 0.45f)
                {
                    meteorAmmoGuideStep = 0;
                }
                else if (meteorAmmoGuideTimer >= 10f)
                {
                    meteorAmmoGuideStep = 0;
                }

                // Unlike the tutorial check, this one does not consider the kills and deaths
                // overlays.
                bool cursorUnlockedRecap = Cursor.lockState != CursorLockMode.Locked && !IsTopMenuOpen && !IsVendingOpen && !IsBuffsOverlayOpen && !IsRadialMenuOpen;
                // The guide's armory highlight is never drawn while the tutorial is running, so
                // the two highlights do not overlap.
                if (!isTutorialActive && meteorAmmoGuideStep == 1 && !cursorUnlockedRecap)
                {
                    float pulseAlpha = 0.35f + 0.65f * Mathf.Abs(Mathf.Sin(Time.time * 6.5f));
                    Rect vendRectHL = new Rect(barX + 14f, barY + 11f, 126f, 30f);
                    DrawBorder(new Rect(vendRectHL.x - 4f, vendRectHL.y - 4f, vendRectHL.width + 8f, vendRectHL.height + 8f), 3, new Color(1f, 0.86f, 0.22f, pulseAlpha));
                    
                    tutorialDefaultY = barY + barHeight + 54f;
                }
            }

            // Respawn protection bar, shown only in gameplay scenes and hidden behind the card
            // menu, armory and debug menu.
            if (respawnProtectionTimer > 0f && IsInGameplayScene() && !IsTopMenuOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                float protectionW = 264f;
                float protectionH = 24f;
                // Full at 5 s or more; 2.5 s left gives 0.5, a fill of (264 − 6) × 0.5 = 129 px.
                float protectionT = Mathf.Clamp01(respawnProtectionTimer / 5f);
                Rect protectionPanel = new Rect((UiWidth - protectionW) * 0.5f, UiHeight - 175f, protectionW, protectionH);
                DrawCartoonInsetBox(protectionPanel, new Color(0.05f, 0.09f, 0.16f, 0.9f));

                float fillInset = 3f;
                float fillW = Mathf.Max(0f, (protectionW - fillInset * 2f) * protectionT);
                // Fills of 1 px or less are skipped.
                if (fillW > 1f)
                {
                    Rect fillRect = new Rect(protectionPanel.x + fillInset, protectionPanel.y + fillInset, fillW, protectionH - fillInset * 2f);
                    // In the last 1.5 s the fill alpha flickers between 0.44 and 1.
                    float pulseAlpha = respawnProtectionTimer < 1.5f ? 0.72f + 0.28f * Mathf.Sin(Time.unscaledTime * 16f) : 1f;
                    Color oldColor = GUI.color;
                    GUI.color = new Color(0.16f, 0.72f, 0.98f, 0.94f * pulseAlpha);
                    GUI.DrawTexture(fillRect, Texture2D.whiteTexture);
                    GUI.color = new Color(0.75f, 0.96f, 1f, 0.36f * pulseAlpha);
                    // The lighter band over the top 38% of the fill gives it a sheen.
                    GUI.DrawTexture(new Rect(fillRect.x, fillRect.y, fillRect.width, fillRect.height * 0.38f), Texture2D.whiteTexture);
                    GUI.color = oldColor;
                }

                DrawBorder(protectionPanel, 1, new Color(0.45f, 0.88f, 1f, 0.85f));
                GUIStyle protectionStyle = new GUIStyle(countsFontStyle)
                {
                    fontSize = 11,
                    alignment = TextAnchor.MiddleCenter,
                    normal = { textColor = Color.white }
                };
                // Remaining time is shown with one decimal place.
                DrawShadowLabel(protectionPanel, $"RESPAWN PROTECTION • {respawnProtectionTimer:0.0}s", protectionStyle);
            }

            // Pirate crew HP bars are only for Pirate Party encounters.
            if (isPiratePartyActive && !IsTopMenuOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                Camera pirateHudCam = GetPlayerCamera();
                if (pirateHudCam != null)
                {
                    // Each living, active pirate gets a health bar floating above it; null, dead
                    // or inactive entries are skipped.
                    for (int phi = 0; phi < pirateCrewList.Count; phi++)
                    {
                        var crew = pirateCrewList[phi];
                        if (crew == null || crew.IsDead || !crew.gameObject.activeInHierarchy) continue;

                        // The bar is anchored 2.45 units above the pirate's pivot.
                        Vector3 pirateBarWorldPos = crew.transform.position + Vector3.up * 2.45f;
                        Vector3 pirateBarScreenPos = pirateHudCam.WorldToScreenPoint(pirateBarWorldPos);
                        // Points behind the camera, nearer than 0.5 or farther than 130 units are
                        // skipped.
                        if (pirateBarScreenPos.z <= 0.5f || pirateBarScreenPos.z > 130f) continue;

                        // Screen y runs upward while GUI y runs downward, so y is flipped, then
                        // both axes are divided by the HUD scale; at scale 1.5 and 1080 px height,
                        // screen y 900 becomes (1080 − 900) / 1.5 = 120.
                        float pirateInvUiScale = 1f / GetHudUiScale();
                        float pirateScreenX = pirateBarScreenPos.x * pirateInvUiScale;
                        float pirateScreenY = (Screen.height - pirateBarScreenPos.y) * pirateInvUiScale;
                        float pirateBarW = 72f;
                        float pirateBarH = 8f;
                        Rect pirateBgBar = new Rect(pirateScreenX - pirateBarW * 0.5f, pirateScreenY, pirateBarW, pirateBarH);
                        GUI.color = new Color(0.08f, 0.08f, 0.1f, 0.85f);
                        GUI.DrawTexture(pirateBgBar, Texture2D.whiteTexture);

                        // Max with 1 guards against a zero maximum; the fraction is clamped to
                        // 0..1.
                        float pirateHpPct = Mathf.Clamp01((float)crew.Hp / (float)Mathf.Max(1, crew.MaxHp));
                        // The WildAK47 role gets an orange bar, every other role red.
                        GUI.color = crew.Role == PirateRole.WildAK47
                            ? new Color(1f, 0.42f, 0.16f, 0.96f)
                            : new Color(0.95f, 0.22f, 0.22f, 0.96f);
                        GUI.DrawTexture(new Rect(pirateBgBar.x + 1f, pirateBgBar.y + 1f, (pirateBarW - 2f) * pirateHpPct, pirateBarH - 2f), Texture2D.whiteTexture);
                        GUI.color = Color.white;
                    }
                }
            }

            // Local-player vitals: health + hunger are normal; O2 is added only when wearing the Scuba Kit.
            if (!IsTopMenuOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                // Max with 1 avoids dividing by a zero or tiny maximum; for example, 30 of 60
                // oxygen gives 0.5.
                float maxOxygenDraw = GetScubaMaxOxygen();
                float o2ProgressDraw = Mathf.Clamp01(scubaOxygen / Mathf.Max(1f, maxOxygenDraw));
                bool o2LowDraw = scubaOxygen <= 5f;
                // At 5 or less oxygen the circle blinks; a threshold of -0.15 keeps it lit for
                // slightly more than half of each cycle.
                bool o2VitalsBlinkActive = o2LowDraw && Mathf.Sin(Time.time * 15f) > -0.15f;

                // The low-oxygen flag is passed on to the layout helper, which fills all three
                // circle rects.
                GetVitalsCircleRects(o2LowDraw, out Rect healthVitalRect, out Rect waterVitalRect, out Rect o2VitalRect);

                Player localVitalsPlayer = Player.LocalPlayer;
                // Health and fullness numbers are only drawn for a living local player with
                // vitals.
                if (localVitalsPlayer != null && localVitalsPlayer.Vitals != null && !IsPlayerDead(localVitalsPlayer))
                {
                    GUIStyle vitalsValueStyle = new GUIStyle(GUI.skin.label);
                    Font vitalsFont = GetHudCartoonFont();
                    if (vitalsFont != null)
                        vitalsValueStyle.font = vitalsFont;
                    vitalsValueStyle.fontSize = 11;
                    vitalsValueStyle.fontStyle = FontStyle.Bold;
                    vitalsValueStyle.alignment = TextAnchor.MiddleCenter;
                    // Health text turns red below 40% health.
                    vitalsValueStyle.normal.textColor = localVitalsPlayer.Vitals.HealthPercent < 0.40f
                        ? new Color(1f, 0.35f, 0.35f)
                        : Color.white;
                    // The number sits just below its circle, widened by 8 px each side so longer
                    // values fit.
                    DrawShadowLabel(new Rect(healthVitalRect.x - 8f, healthVitalRect.yMax + 1f, healthVitalRect.width + 16f, 16f), localVitalsPlayer.Vitals.Health.ToString(), vitalsValueStyle);

                    vitalsValueStyle.normal.textColor = new Color(1f, 0.9f, 0.65f); // Hunger/food tint
                    // The rect named for water carries the fullness value, shown in the food tint.
                    DrawShadowLabel(new Rect(waterVitalRect.x - 8f, waterVitalRect.yMax + 1f, waterVitalRect.width + 16f, 16f), localVitalsPlayer.Vitals.Fullness.ToString(), vitalsValueStyle);
                }

                // Oxygen shows only while the scuba kit is worn, whether or not the health labels
                // were drawn.
                if (IsWearingScubaKit())
                {
                    Texture2D lungVitalsCircleTextRaw = GetScubaLungsVitalsCircleTex(o2ProgressDraw, o2VitalsBlinkActive);
                    if (lungVitalsCircleTextRaw != null)
                    {
                        GUI.color = Color.white;
                        GUI.DrawTexture(o2VitalRect, lungVitalsCircleTextRaw, ScaleMode.ScaleToFit, true);
                    }
                    GUIStyle oxyNumStyle = new GUIStyle(GUI.skin.label);
                    Font oxyFont = GetHudCartoonFont();
                    if (oxyFont != null)
                        oxyNumStyle.font = oxyFont;
                    oxyNumStyle.fontSize = 11;
                    oxyNumStyle.fontStyle = FontStyle.Bold;
                    oxyNumStyle.alignment = TextAnchor.MiddleCenter;
                    oxyNumStyle.normal.textColor = o2LowDraw ? new Color(1f, 0.35f, 0.35f) : new Color(0.55f, 0.95f, 1f);
                    // Oxygen is shown in whole units with an "s" suffix.
                    DrawShadowLabel(new Rect(o2VitalRect.x - 8f, o2VitalRect.yMax + 1f, o2VitalRect.width + 16f, 16f), $"{scubaOxygen:0}s", oxyNumStyle);
                }
            }

            if (isBloodlustActive && !IsTopMenuOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                Texture2D bloodyVignetteTex = GetBloodyVignetteTex();
                if (bloodyVignetteTex != null)
                {
                    // Blood vignette alpha oscillates between 0.12 and 0.20.
                    float vignettePulse = 0.16f + 0.04f * Mathf.Sin(Time.unscaledTime * 8.5f);
                    GUI.color = new Color(1f, 1f, 1f, vignettePulse);
                    GUI.DrawTexture(new Rect(0, 0, UiWidth, UiHeight), bloodyVignetteTex, ScaleMode.StretchToFill, true);
                    GUI.color = Color.white;
                }

                // Bloodlust lasts 15 s; after 6 s active, 9 s remain and the circle's fraction is
                // 0.6.
                float bloodTimeLeft = Mathf.Max(0f, 15f - bloodlustActiveTimer);
                float bloodNorm = Mathf.Clamp01(bloodTimeLeft / 15f);
                bool bloodyTickPulse = Mathf.Sin(Time.unscaledTime * 10f) > 0f;
                Texture2D bloodCircleTex = GetBloodlustCircleTex(bloodNorm, bloodyTickPulse);
                
                float topHudWidth = Mathf.Min(1240f, UiWidth - 20f);
                // (UiWidth + barWidth) / 2 equals barX + barWidth, the right edge of the top bar.
                float topHudCenterX = (UiWidth + topHudWidth) * 0.5f;
                
                float bloodCircleSize = 44f;
                // The circle goes right of the bar when it fits: at UiWidth 1920, 1580 + 56 ≤
                // 1912, so it is placed at (1596, 20). At UiWidth 1260, 1306 > 1252, so it drops
                // to y 74 beside the status strip at x 861.
                Rect bloodVitalRect = (topHudCenterX + 12f + bloodCircleSize <= UiWidth - 8f)
                                      ? new Rect(topHudCenterX + 16f, 20f, bloodCircleSize, bloodCircleSize)
                                      : new Rect((UiWidth + 430f) * 0.5f + 16f, 74f, bloodCircleSize, bloodCircleSize);
                
                GUIStyle bloodLabelStyle = new GUIStyle(GUI.skin.label);
                Font bloodFont = GetHudCartoonFont();
                if (bloodFont != null)
                    bloodLabelStyle.font = bloodFont;
                bloodLabelStyle.fontSize = 9;
                bloodLabelStyle.fontStyle = FontStyle.Bold;
                bloodLabelStyle.alignment = TextAnchor.MiddleCenter;
                bloodLabelStyle.normal.textColor = new Color(1f, 0.44f, 0.44f);
                // Title sits 14 px above the circle, widened 18 px each side.
                DrawShadowLabel(new Rect(bloodVitalRect.x - 18f, bloodVitalRect.y - 14f, bloodVitalRect.width + 36f, 14f), "BLOODLUST", bloodLabelStyle);
                
                if (bloodCircleTex != null)
                {
                    GUI.color = Color.white;
                    GUI.DrawTexture(bloodVitalRect, bloodCircleTex, ScaleMode.ScaleToFit, true);
                }
                
                GUIStyle bloodNumberStyle = new GUIStyle(GUI.skin.label);
                if (bloodFont != null)
                    bloodNumberStyle.font = bloodFont;
                bloodNumberStyle.fontSize = 11;
                bloodNumberStyle.fontStyle = FontStyle.Bold;
                bloodNumberStyle.alignment = TextAnchor.MiddleCenter;
                bloodNumberStyle.normal.textColor = new Color(1f, 0.34f, 0.34f);
                // Remaining time with one decimal place, below the circle.
                DrawShadowLabel(new Rect(bloodVitalRect.x - 10f, bloodVitalRect.yMax + 1f, bloodVitalRect.width + 20f, 16f), $"{bloodTimeLeft:0.0}s", bloodNumberStyle);
            }

            // ☠ TWIN TITANS DOUBLE BOSS BAR ☠
            if (IsTwinBossFightActive() && !IsTopMenuOpen && !IsVendingOpen && !IsDebugMenuOpen)
            {
                // Twin-boss panel is at most 740 px or 64% of the screen width, centred at y 86
                // below the status strip.
                float twinBarW = UiWidth;
                float twinHudW = Mathf.Min(740f, twinBarW * 0.64f);
                float twinHudH = 72f;
                float twinHudX = (twinBarW - twinHudW) * 0.5f;
                float twinHudY = 86f;
                
                Rect twinPanelRect = new Rect(twinHudX, twinHudY, twinHudW, twinHudH);
                DrawCartoonWoodPanel(twinPanelRect, 2f);
                DrawBorder(twinPanelRect, 2, new Color(0.88f, 0.32f, 0.96f, 0.85f));
                
                float timeLeftSeconds = 0f;
                // Time left comes from network ticks: the ticks until the boss leaves multiplied
                // by the tick length. The > check keeps the unsigned subtraction from wrapping,
                // and any exception leaves the value at 0.
                try {
                    if (BossManager.BossTotalTimeInTicks > 0 && InstanceFinder.TimeManager != null)
                    {
                        uint currentTick = InstanceFinder.TimeManager.Tick;
                        if (BossManager.BossLeavesTick > currentTick)
                        {
                            timeLeftSeconds = (float)((BossManager.BossLeavesTick - currentTick) * InstanceFinder.TimeManager.TickDelta);
                        }
                    }
                } catch { }
                
                // If the tick value gives no usable time, a local 180 s window counted from
                // twinBossFightStartTime is used; 45 s after the start that shows 02:15.
                if (timeLeftSeconds <= 0.1f && twinBossFightStartTime > 0f)
                {
                    timeLeftSeconds = Mathf.Max(0f, 180f - (Time.time - twinBossFightStartTime));
                }
                int tMins = Mathf.FloorToInt(timeLeftSeconds / 60f);
                int tSecs = Mathf.FloorToInt(timeLeftSeconds % 60f);
                
                GUIStyle bannerStyle = new GUIStyle(countsFontStyle) { fontSize = 11, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(1f, 0.84f, 0.36f) } };
                string bannerText = $"TWIN TITANS DOUBLE BOSS FIGHT • TIME LEFT {tMins:00}:{tSecs:00} • +1 GUN TOKEN PER BOSS";
                
                DrawShadowLabel(new Rect(twinHudX + 10f, twinHudY + 4f, twinHudW - 20f, 18f), bannerText, bannerStyle);
                
                // Two bars share the width after 14 px margins and a 14 px gap; a 740 px panel
                // gives (740 − 42) / 2 = 349 px each.
                float twinHpWidth = (twinHudW - 28f - 14f) * 0.5f;
                float twinHpY = twinHudY + 26f;
                
                // Slot 0 is the boss held by BossManager and slot 1 is the twin; names and colours
                // are matched by index.
                Creature[] twinBosses = new Creature[] { BossManager.Boss, activeTwinBoss };
                string[] twinNames = new string[] { "BOSS I", "BOSS II (TWIN TITAN)" };
                Color[] twinColors = new Color[] { new Color(0.92f, 0.2f, 0.22f), new Color(0.76f, 0.24f, 0.96f) };
                
                for (int tb = 0; tb < 2; tb++)
                {
                    // The second bar starts one bar width plus the 14 px gap to the right of the
                    // first.
                    float hpBarX = twinHudX + 14f + tb * (twinHpWidth + 14f);
                    Creature boss = twinBosses[tb];
                    
                    // A missing, dead or inactive boss counts as defeated, and its bar shows 0.
                    bool isDefeated = boss == null || boss.IsDead || !boss.gameObject.activeInHierarchy;
                    ReadCreatureHp(boss, out int hp, out int maxHp);
                    float pct = isDefeated ? 0f : Mathf.Clamp01((float)hp / (float)Mathf.Max(1, maxHp));
                    
                    GUIStyle nameStyle = new GUIStyle(countsFontStyle) { fontSize = 10, alignment = TextAnchor.MiddleCenter, normal = { textColor = isDefeated ? new Color(0.45f, 1f, 0.62f) : Color.white } };
                    // Defeated bosses show a green "DEFEATED" label in place of the HP numbers.
                    string labelStr = isDefeated ? $"{twinNames[tb]}• DEFEATED (+1 TOKEN)" : $"{twinNames[tb]} • {hp} / {maxHp} HP";
                    DrawShadowLabel(new Rect(hpBarX, twinHpY, twinHpWidth, 15f), labelStr, nameStyle);
                    
                    Rect hpBg = new Rect(hpBarX, twinHpY + 18f, twinHpWidth, 14f);
                    GUI.color = new Color(0.08f, 0.05f, 0.08f, 0.96f);
                    GUI.DrawTexture(hpBg, Texture2D.whiteTexture);
                    
                    if (!isDefeated && pct > 0f)
                    {
                        GUI.color = twinColors[tb];
                        GUI.DrawTexture(new Rect(hpBg.x + 1f, hpBg.y + 1f, (hpBg.width - 2f) * pct, hpBg.height - 2f), Texture2D.whiteTexture);
                    }
                    GUI.color = Color.white;
                    
                    // The border turns green when the boss is defeated.
                    DrawBorder(hpBg, 1, isDefeated ? new Color(0.4f, 0.95f, 0.55f, 0.75f) : new Color(1f, 0.76f, 0.45f, 0.65f));
                }
            }

            // ✛ SILKEN TARGET RETICLE OVERLAY: STRICTLY ANCHORS TO CENTER SCREEN CROSSHAIR ✛
            bool isActiveCustomGunHook = IsUsingStandaloneCustomGun() && EquippedCustomGunId == "hookshot" && Cursor.lockState == CursorLockMode.Locked;
            // Hookshot reticle, shown only with the hookshot equipped, the cursor locked and no
            // menu open.
            if (isActiveCustomGunHook && !IsTopMenuOpen && !IsVendingOpen && !IsBuffsOverlayOpen && !IsRadialMenuOpen && !IsDebugMenuOpen)
            {
                float cxCenter = UiWidth * 0.5f;
                float cyCenter = UiHeight * 0.5f;
                Texture2D crispDotCrosshairTexture = GetCrispDotTex();
                // The dot turns red when the hookshot has no surface in reach to grab.
                bool canGrabHook = RoguelikePlugin.HookshotClawProjectile.CanAimHitSurface();

                // A dark dot is drawn first and a slightly smaller coloured dot on top, giving an
                // outline; plain white squares stand in when the dot texture is missing.
                GUI.color = new Color(0f, 0f, 0f, 0.78f);
                if (crispDotCrosshairTexture != null)
                {
                    GUI.DrawTexture(new Rect(cxCenter - 5.5f, cyCenter - 5.5f, 11f, 11f), crispDotCrosshairTexture);
                }
                else
                {
                    GUI.DrawTexture(new Rect(cxCenter - 4.5f, cyCenter - 4.5f, 9f, 9f), Texture2D.whiteTexture);
                }

                GUI.color = canGrabHook ? new Color(1f, 1f, 1f, 0.98f) : new Color(1f, 0.20f, 0.20f, 0.98f);
                if (crispDotCrosshairTexture != null)
                {
                    GUI.DrawTexture(new Rect(cxCenter - 4f, cyCenter - 4f, 8f, 8f), crispDotCrosshairTexture);
                }
                else
                {
                    GUI.DrawTexture(new Rect(cxCenter - 3f, cyCenter - 3f, 6f, 6f), Texture2D.whiteTexture);
                }
                GUI.color = Color.white;
            }

            // ✛ PRECISION MARKSMAN RECTILINEAR RETICLE: STRICTLY ANCHORS TO CENTER SCREEN CROSSHAIR ✛
            bool isActiveCustomGunMarksman = IsUsingStandaloneCustomGun() && EquippedCustomGunId != "scuba_kit" && EquippedCustomGunId != "hookshot" && GetGunTier(EquippedCustomGunId) >= 4 && adsProgress < 0.25f && Cursor.lockState == CursorLockMode.Locked;
            // Marksman cross for tier 4 and higher custom guns other than the scuba kit and
            // hookshot, hidden once aim-down-sights progress reaches 0.25.
            if (isActiveCustomGunMarksman && !IsTopMenuOpen && !IsVendingOpen && !IsBuffsOverlayOpen && !IsRadialMenuOpen && !IsDebugMenuOpen)
            {
                float cxCenter = UiWidth * 0.5f;
                float cyCenter = UiHeight * 0.5f;
                // The ticks spread with recoil: their inner ends sit 6 px from centre plus 12 px
                // per unit of kick, so a kick of 0.5 gives a 12 px gap.
                float arcKick = 6f + gunRecoilKick * 12f;
                float arcLength = 9f;
                float arcThick = 2f;
                
                // A 4 px dark square under a 3 px green one outlines the centre dot.
                GUI.color = new Color(0f, 0f, 0f, 0.75f);
                GUI.DrawTexture(new Rect(cxCenter - 2f, cyCenter - 2f, 4f, 4f), Texture2D.whiteTexture);
                
                GUI.color = new Color(0.25f, 1f, 0.45f, 0.95f);
                GUI.DrawTexture(new Rect(cxCenter - 1.5f, cyCenter - 1.5f, 3f, 3f), Texture2D.whiteTexture);
                
                // Draws the top, bottom, left and right ticks, each 9 px long and 2 px thick.
                GUI.DrawTexture(new Rect(cxCenter - arcThick * 0.5f, cyCenter - arcKick - arcLength, arcThick, arcLength), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(cxCenter - arcThick * 0.5f, cyCenter + arcKick, arcThick, arcLength), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(cxCenter - arcKick - arcLength, cyCenter - arcThick * 0.5f, arcLength, arcThick), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(cxCenter + arcKick, cyCenter - arcThick * 0.5f, arcLength, arcThick), Texture2D.whiteTexture);
                GUI.color = Color.white;
            }

            GUIStyle versionLabelStyle = new GUIStyle(countsFontStyle);
            versionLabelStyle.fontSize = 11;
            versionLabelStyle.alignment = TextAnchor.UpperRight;
            versionLabelStyle.normal.textColor = new Color(0.96f, 0.92f, 0.8f, 0.92f);
            // Build label pinned to the top-right corner, drawn last in this method.
            DrawShadowLabel(new Rect(UiWidth - 84f, 4f, 76f, 20f), "v0.9.52", versionLabelStyle);
        }
    }
}

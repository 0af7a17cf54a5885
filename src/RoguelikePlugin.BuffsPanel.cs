/*
 * Draws a sliding immediate-mode GUI overlay that sums up the player's card run. It has three text
 * areas on the left (net stat buffs, net debuffs, and live damage and heal counters for owned
 * cards) and a two-column grid of drafted cards on the right, with kept heirloom cards listed
 * first. Nearly all figures come from static totals and flags that other code updates; this panel
 * only reads them. The panel itself keeps only scroll positions, card hover animation values and
 * the prestige-modal toggle state. While the prestige modal is open or its animation value is
 * above 0.01, the ceremony modal is drawn in place of the normal contents.
 * RenderActiveBorderParticles draws the glowing border particles after the cards, inside the same
 * scroll view.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // =====================================================================
        // PERMANENT PRESTIGE SYSTEM: 10th Card MODAL CEREMONY + HEIRLOOM CARDS
        // =====================================================================
        /// <summary>
        /// The reference is readonly, but ids are still added and removed elsewhere. A card counts
        /// as a kept heirloom whenever its Id is in this list.
        /// </summary>
        public static readonly List<string> PermanentPrestigeCardIds = new List<string>();
        /// <summary>
        /// Set back to null each time the prestige button toggles the modal, so a reopened ceremony
        /// starts with no card chosen.
        /// </summary>
        private static CardDefinition prestigeSelectedCandidate = null;
        /// <summary>
        /// Reset to -1 on every toggle of the prestige button, together with the selection fields.
        /// </summary>
        private static float prestigeAnimTimer = 0f;
        /// <summary>
        /// Set to 0 when the modal opens. While it stays above 0.01, the ceremony modal replaces
        /// the panel contents even if isPrestigeModalOpen is false.
        /// </summary>
        private static float prestigeModalOpenAnim = 0f;
        /// <summary>
        /// Hover easing values from 0 to 1, keyed by "deck_" + card Id + "_" + grid index. This
        /// panel adds and updates entries but never removes them.
        /// </summary>
        private static readonly Dictionary<string, float> prestigeCardHoverAnims = new Dictionary<string, float>();

        // =====================================================================
        // NET CARD BUFF / DEBUFF VIEWER
        // =====================================================================

        private static List<CardBorderParticle> buffsBorderParticles = new List<CardBorderParticle>();
        /// <summary>
        /// These flags only decide which descriptive lines appear in the buff and live-counter
        /// lists below; this panel never changes them.
        /// </summary>
        public static bool HasFaustianBargain;
        public static bool HasSoulboundAegis;
        public static bool HasUsedSoulboundRevive;
        /// <summary>
        /// Float deltas are fractions where this file formats them itself. For example, a
        /// TotalGunSpreadDelta of 0.15 is shown as 15%.
        /// </summary>
        public static float TotalReelSpeedDelta;
        public static float TotalMoveSpeedDelta;
        public static float TotalSprintSpeedDelta;
        public static float TotalJumpForceDelta;
        public static float TotalBiteRateDelta;
        /// <summary>
        /// A flat point delta, shown as is with its sign, unlike the percentage field
        /// TotalMaxHealthPctDelta.
        /// </summary>
        public static int TotalMaxHealthDelta;
        public static float TotalHungerDrainDelta;
        /// <summary>
        /// Heal and gold per catch are listed only when positive; zero or negative values add no
        /// line.
        /// </summary>
        public static int TotalHealOnCatch;
        public static int TotalGoldOnCatch;
        public static float TotalFishWeightDelta;
        public static float TotalMeleeRangeDelta;
        public static float TotalMeleeReturnSpeedDelta;
        public static float TotalGunFireRateDelta;
        public static float TotalGunProjSpeedDelta;
        /// <summary>
        /// The signs are inverted for display: a positive spread or recoil delta is a reduction and
        /// counts as a buff.
        /// </summary>
        public static float TotalGunRecoilDelta;
        public static float TotalGunSpreadDelta;
        public static float TotalWeaponSprintDelta;
        public static float TotalDrawSpeedDelta;
        public static float TotalMeleeHasteDelta;
        public static float TotalMaxHealthPctDelta;
        public static float TotalManaRegenDelta;
        public static float TotalMaxManaDelta;
        public static bool HasCryoRounds;
        public static bool HasChainArc;
        public static bool HasSanguineFang;
        public static bool HasDoubleJump;
        public static bool HasPhantomMag;
        public static bool HasBossSlayer;
        public static bool HasBerserkHeart;
        public static bool HasHpRegen;
        public static bool HasMidasKill;
        public static bool HasDetonatorCrits;
        public static bool HasLongshotScope;
        public static bool HasTidalVortex;
        /// <summary>
        /// Shown only as the ACTIVE or Ready suffix on the Bloodlust counter line.
        /// </summary>
        private static bool isBloodlustActive;
        /// <summary>
        /// Running damage totals, each shown only while its card's flag is set. For example, the
        /// Leviathan Bane total appears only when HasBossSlayer is true.
        /// </summary>
        public static int LeviathanBaneBonusDmgTotal;
        public static int VolatilePowderBonusDmgTotal;
        public static int TeslaArcBonusDmgTotal;
        public static int HorizonLongshotBonusDmgTotal;
        public static int AbyssalVortexBonusDmgTotal;
        public static int DragonsBreathBonusDmgTotal;
        public static int PhantomMagBonusDmgTotal;
        /// <summary>
        /// Running heal totals, shown next to the damage totals in the live counters area.
        /// </summary>
        public static int TidalRegenHealedTotal;
        public static int SanguineFangHealedTotal;
        public static int BloodlustHealedTotal;
        public static int HealOnCatchTotal;
        public static int SoulboundReviveHealedTotal;
        public static bool HasGlassCannon;
        /// <summary>
        /// Slide-in progress from 0 to 1. Per instance, unlike the static fields, and not advanced
        /// in this file.
        /// </summary>
        private float buffsSlideProgress = 0f;
        /// <summary>
        /// IMGUI scroll views return the new position on each call, so these are stored across
        /// frames to keep each list where the user left it.
        /// </summary>
        private static Vector2 netBuffsScrollPos = Vector2.zero;
        private static Vector2 netDebuffsScrollPos = Vector2.zero;
        private static Vector2 liveCountersScrollPos = Vector2.zero;

        /// <summary>
        /// Rebuilds and draws the whole panel on every GUI call. The buff and debuff lists are
        /// recomputed from the totals each time, so nothing here needs invalidating when a card
        /// changes a stat.
        /// </summary>
        private void DrawActiveBuffsAndDebuffsPanel()
        {
            // Caps the panel at 1080 by 560 but shrinks it on small screens, keeping margins of 28
            // horizontally and 126 vertically.
            float panelWidth = Mathf.Min(1080f, UiWidth - 28f);
            float panelHeight = Mathf.Min(560f, UiHeight - 126f);
            float panelX = (UiWidth - panelWidth) / 2f;

            // Ease-out cubic: a progress of 0.5 gives 1 - 0.5³ = 0.875, so the panel covers most
            // of its path early and settles slowly.
            float easeT = 1f - Mathf.Pow(1f - buffsSlideProgress, 3f);
            // Moves from fully above the screen (-panelHeight) down to y = 104. At progress 0 the
            // panel is hidden; at 1 its top sits at 104.
            float slideY = Mathf.Lerp(-panelHeight, 104f, easeT);
            // Only raises activeMenuBottomY, never lowers it, so it keeps the lowest bottom edge
            // of any menu drawn so far.
            activeMenuBottomY = Mathf.Max(activeMenuBottomY, slideY + panelHeight);

            Font cartoonFont = GetHudCartoonFont();

            Rect panelRect = new Rect(panelX, slideY, panelWidth, panelHeight);
            DrawCartoonWoodPanel(panelRect, 4f);

            // DRAW MODAL CEREMONY OVERLAY INSTEAD OF NORMAL GRID IF ACTIVE
            if (isPrestigeModalOpen || prestigeModalOpenAnim > 0.01f)
            {
                // Returns early so that no header, button or grid is drawn or clickable under the
                // ceremony. This also applies while the modal animation value is still above 0.01.
                DrawPrestigeCeremonyModal(panelRect, cartoonFont);
                return;
            }

            GUIStyle headStyle = new GUIStyle(GUI.skin.label);
            if (cartoonFont != null) headStyle.font = cartoonFont;
            headStyle.alignment = TextAnchor.MiddleCenter;
            headStyle.fontSize = 18;
            headStyle.fontStyle = FontStyle.Bold;
            headStyle.normal.textColor = new Color(1f, 0.88f, 0.34f);
            // Stays empty until the first prestige, so the header then shows only the card count.
            string prestigeIndicator = PrestigeCount > 0 ? $"• * PRESTIGE {PrestigeCount}" : "";
            DrawShadowLabel(new Rect(panelX + 180, slideY + 10, panelWidth - 360, 26f), $"ACTIVE DECK & MODIFIERS • {ActivePerks.Count} CARD(S){prestigeIndicator}", headStyle);

            GUIStyle subStyle = new GUIStyle(GUI.skin.label);
            if (cartoonFont != null) subStyle.font = cartoonFont;
            subStyle.alignment = TextAnchor.MiddleCenter;
            subStyle.fontSize = 11;
            subStyle.normal.textColor = new Color(0.92f, 0.88f, 0.8f);
            // CurrentUnlockTier is shown against 10 because the prestige button below becomes
            // active at that tier.
            GUI.Label(new Rect(panelX, slideY + 36, panelWidth, 18), $"Card Tier {CurrentUnlockTier}/10 for Prestige • Total Fish Caught: {TotalFishCaught} • Permanent Heirlooms: {PermanentPrestigeCardIds.Count} • Press [F6] or [ESC] to Close", subStyle);

            // LEFT TOP: PRESTIGE BUTTON
            bool canPrestige = (CurrentUnlockTier >= 10 && ActivePerks.Count > 0);
            // Both conditions must hold: tier at least 10 and at least one active card. With an
            // empty deck there would be nothing to keep.
            Rect legBtnRect = new Rect(panelX + 18, slideY + 12, 210, 28);
            // Hover is checked only when prestige is possible, so a disabled button never shows
            // the hover colour.
            bool legBtnHover = (canPrestige && legBtnRect.Contains(Event.current.mousePosition));
            // Oscillates between 0 and 1 at 6 radians per second of unscaled time, so it keeps
            // pulsing while the game is paused.
            float legPulse = canPrestige ? 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f) : 0f;
            Color legBtnCol = canPrestige 
                ? (legBtnHover ? new Color(1f, 0.78f, 0.22f, 1f) : Color.Lerp(new Color(0.68f, 0.24f, 0.88f, 1f), new Color(0.92f, 0.62f, 0.14f, 1f), legPulse))
                : new Color(0.20f, 0.15f, 0.12f, 0.95f);
            // The pill is purple-gold blended by the pulse when enabled, and a dark static colour
            // when disabled.
            DrawCartoonPill(legBtnRect, legBtnCol, 2f);
            GUIStyle legBtnStyle = new GUIStyle(GUI.skin.label);
            if (cartoonFont != null) legBtnStyle.font = cartoonFont;
            legBtnStyle.alignment = TextAnchor.MiddleCenter;
            legBtnStyle.fontSize = 10;
            legBtnStyle.fontStyle = FontStyle.Bold;
            legBtnStyle.normal.textColor = canPrestige ? Color.white : new Color(0.84f, 0.88f, 0.94f);
            string legBtnText = canPrestige ? "* PRESTIGE & KEEP 1 CARD *" : $"PRESTIGE (TIER {CurrentUnlockTier}/10)";
            DrawShadowLabel(legBtnRect, legBtnText, legBtnStyle);
            // An invisible button drawn over the pill: GUIStyle.none gives a click area without
            // any default button look.
            if (GUI.Button(legBtnRect, GUIContent.none, GUIStyle.none))
            {
                if (canPrestige)
                {
                    // The same button toggles the modal open or shut, and every click clears the
                    // chosen card and any card being animated.
                    isPrestigeModalOpen = !isPrestigeModalOpen;
                    prestigeAnimatingCard = null;
                    prestigeSelectedCandidate = null;
                    prestigeAnimTimer = -1f;
                    if (isPrestigeModalOpen)
                    {
                        // Closes the other menus so only the ceremony takes input while it is
                        // open.
                        IsTopMenuOpen = false;
                        IsVendingOpen = false;
                        IsDebugMenuOpen = false;
                        IsRadialMenuOpen = false;
                        prestigeModalOpenAnim = 0f;
                        // Clears ceremony particles so none left from an earlier opening show
                        // again.
                        prestigeParticles.Clear();
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPrestigeCeremonyOpenClip(), 0.9f);
                    }
                }
                else
                {
                    // A click below tier 10 only shows a notification. A deck with no cards at
                    // tier 10 gets the same tier message.
                    ShowNotification($"Reach Card Tier 10 to Prestige! (Currently Tier {CurrentUnlockTier}/10)");
                }
            }

            // RIGHT TOP: CLOSE BUTTON
            Rect clBtnRect = new Rect(panelX + panelWidth - 118, slideY + 12, 102, 28);
            // Unlike the prestige button, the close button always reacts to hover.
            bool clBtnHover = clBtnRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(clBtnRect, clBtnHover ? new Color(0.92f, 0.32f, 0.28f, 1f) : new Color(0.24f, 0.16f, 0.11f, 0.98f), 2f);
            GUIStyle clBtnStyle = new GUIStyle(GUI.skin.label);
            if (cartoonFont != null) clBtnStyle.font = cartoonFont;
            clBtnStyle.alignment = TextAnchor.MiddleCenter;
            clBtnStyle.fontSize = 11;
            clBtnStyle.fontStyle = FontStyle.Bold;
            clBtnStyle.normal.textColor = Color.white;
            DrawShadowLabel(clBtnRect, "CLOSE [ESC]", clBtnStyle);
            if (GUI.Button(clBtnRect, GUIContent.none, GUIStyle.none))
            {
                // Only clears the open flag here; the slide progress is not touched in this
                // method.
                IsBuffsOverlayOpen = false;
            }

            // 1. LEFT PANEL: LIVE STATS & CARD DEBUFFS/LOSSES
            float colGap = 18f;
            // Content starts 66 below the panel top, under the header rows, and leaves 18 at the
            // bottom (84 - 66).
            float leftColWidth = 360f;
            float contentY = slideY + 66f;
            float contentHeight = panelHeight - 84f;

            // The left column has a fixed width of 360; the right column takes the rest of the
            // panel width.
            Rect leftColRect = new Rect(panelX + 18f, contentY, leftColWidth, contentHeight);
            DrawCartoonInsetBox(leftColRect);

            // LEFT TOP: NET BUFFS SCROLL AREA
            GUIStyle leftHeaderStyle = new GUIStyle(GUI.skin.label);
            leftHeaderStyle.fontSize = 13;
            leftHeaderStyle.fontStyle = FontStyle.Bold;
            leftHeaderStyle.normal.textColor = new Color(0.36f, 0.96f, 0.68f);
            DrawShadowLabel(new Rect(leftColRect.x + 14f, leftColRect.y + 10f, leftColWidth - 28f, 22f), "^ NET ACTIVE BUFFS", leftHeaderStyle);

            // Both lists are built fresh on every GUI call from the current totals.
            List<string> buffsList = new List<string>();
            List<string> debuffsList = new List<string>();

            CollectStatLine("Move Speed", TotalMoveSpeedDelta, true, buffsList, debuffsList);
            CollectStatLine("Sprint Speed", TotalSprintSpeedDelta, true, buffsList, debuffsList);
            CollectStatLine("Jump Force", TotalJumpForceDelta, true, buffsList, debuffsList);
            CollectStatLine("Reel Speed", TotalReelSpeedDelta, true, buffsList, debuffsList);
            CollectStatLine("Fish Bite Rate", TotalBiteRateDelta, true, buffsList, debuffsList);
            CollectStatLine("Fish Trophy Weight", TotalFishWeightDelta, true, buffsList, debuffsList);

            // Zero adds no line at all, in either list.
            if (TotalMaxHealthDelta > 0) buffsList.Add($"+{TotalMaxHealthDelta} Max Health");
            else if (TotalMaxHealthDelta < 0) debuffsList.Add($"{TotalMaxHealthDelta} Max Health");

            // IMPORTANT: DamageTakenDelta is math percentage (e.g. -0.65f = 65% less damage)
            if (TotalDamageTakenDelta < -0.001f) buffsList.Add($"{Mathf.RoundToInt(TotalDamageTakenDelta * 100f):+0;-0}% Damage Taken (Reduction)");
            else if (TotalDamageTakenDelta > 0.001f) debuffsList.Add($"+{Mathf.RoundToInt(TotalDamageTakenDelta * 100f)}% Damage Taken");

            // IMPORTANT: HungerDrainDelta is math percentage (e.g. -0.35f = 35% slower drain)
            if (TotalHungerDrainDelta < -0.001f) buffsList.Add($"{Mathf.RoundToInt(-TotalHungerDrainDelta * 100f)}% Slower Hunger Drain");
            else if (TotalHungerDrainDelta > 0.001f) debuffsList.Add($"+{Mathf.RoundToInt(TotalHungerDrainDelta * 100f)}% Faster Hunger Drain");

            // Gold is formatted with a literal dollar sign before the number, so 20 shows as
            // "+$20".
            if (TotalGoldOnCatch > 0) buffsList.Add($"+${TotalGoldOnCatch} Bonus Cash / Catch");
            if (TotalHealOnCatch > 0) buffsList.Add($"+{TotalHealOnCatch} HP Heal / Catch");

            CollectStatLine("Melee Force", TotalMeleeForceDelta, true, buffsList, debuffsList);
            CollectStatLine("Melee Range", TotalMeleeRangeDelta, true, buffsList, debuffsList);
            CollectStatLine("Melee Hit Radius", TotalMeleeHitRadiusDelta, true, buffsList, debuffsList);
            CollectStatLine("Melee Haste", TotalMeleeHasteDelta, true, buffsList, debuffsList);
            CollectStatLine("Melee Recovery", TotalMeleeReturnSpeedDelta, true, buffsList, debuffsList);
            CollectStatLine("Weapon Draw Speed", TotalDrawSpeedDelta, true, buffsList, debuffsList);
            CollectStatLine("Weapon Sprint Speed", TotalWeaponSprintDelta, true, buffsList, debuffsList);
            CollectStatLine("Sell Value Bonus", TotalSellValueDelta, true, buffsList, debuffsList);

            CollectStatLine("Gun Damage", TotalGunDamageDelta, true, buffsList, debuffsList);
            CollectStatLine("Gun Fire Rate", TotalGunFireRateDelta, true, buffsList, debuffsList);
            CollectStatLine("Bullet Velocity", TotalGunProjSpeedDelta, true, buffsList, debuffsList);
            // Mana lines appear only when a spell weapon is unlocked, so mana deltas stay hidden
            // otherwise.
            bool spw = HasAnySpellWeaponUnlocked();
            if (spw)
            {
                CollectStatLine("Mana Regen", TotalManaRegenDelta, true, buffsList, debuffsList);
                // A ±0.5 threshold rather than 0.001 means any value that would round to 0 adds no
                // line. For example, 0.4 is hidden.
                if (TotalMaxManaDelta > 0.5f) buffsList.Add($"+{Mathf.RoundToInt(TotalMaxManaDelta)} Max Mana");
                else if (TotalMaxManaDelta < -0.5f) debuffsList.Add($"{Mathf.RoundToInt(TotalMaxManaDelta)} Max Mana");
            }

            // A percentage max-health loss is labelled "Forever"; a gain gets no such label.
            if (TotalMaxHealthPctDelta < -0.001f) debuffsList.Add($"{Mathf.RoundToInt(TotalMaxHealthPctDelta * 100f)}% Max Health Forever");
            else if (TotalMaxHealthPctDelta > 0.001f) buffsList.Add($"+{Mathf.RoundToInt(TotalMaxHealthPctDelta * 100f)}% Max Health");

            // Example: 0.2 shows "-20% Bullet Spread" as a buff, and -0.2 shows "+20% Bullet
            // Spread" as a debuff.
            if (TotalGunSpreadDelta > 0.001f) buffsList.Add($"-{Mathf.RoundToInt(TotalGunSpreadDelta * 100f)}% Bullet Spread");
            else if (TotalGunSpreadDelta < -0.001f) debuffsList.Add($"+{Mathf.RoundToInt(-TotalGunSpreadDelta * 100f)}% Bullet Spread");

            // Only a positive recoil delta adds a line; a negative one shows nowhere.
            if (TotalGunRecoilDelta > 0.001f) buffsList.Add($"-{Mathf.RoundToInt(TotalGunRecoilDelta * 100f)}% Gun Recoil");

            // Shows whether the one revive has been used, taken from HasUsedSoulboundRevive.
            if (HasSoulboundAegis) buffsList.Add(HasUsedSoulboundRevive ? "Aegis of the Soulbound (Revive Used)" : "Aegis of the Soulbound (Revive READY)");
            if (HasFaustianBargain) buffsList.Add("Faustian Pact (+400% Legendary Rate: 5%)");
            if (HasGlassCannon) buffsList.Add("Glass Cannon (Fires FULL Clip in 1 Shot)");
            if (HasKatanaTransformation) buffsList.Add("Muramasa Katana (Knife Transformed into Flaming Katana)");
            if (HasDragonsBreathFire) buffsList.Add("Dragon's Breath (Shoots Blazing Fire & Ignites Enemies)");
            if (HasPraiseTheGods) buffsList.Add("Praise the Gods (Solar Flame Trail While Running)");
            if (HasThunderstrikeCore) buffsList.Add("Thunderstrike Core (Electric Shockwave on Melee Hit)");
            if (HasCryoRounds) buffsList.Add("Cryo-Tipped Rounds (33% Freeze 5s + 50% Slow After)");
            if (HasChainArc) buffsList.Add("Tesla Arc Coil (Degrading Chain Lightning 2-6 Targets)");
            if (HasDoubleJump) buffsList.Add("Skyhopper Fins (Mid-Air Double Jump)");
            if (HasMidasKill) buffsList.Add("Midas Killstreak (+$85 Local Cash / Kill)");
            // Each stack adds 2 max HP and 1% size. For example, 3 stacks read "+6 Max HP, +3%
            // Size • 3 Stacks".
            if (HasSteelYourHeart) buffsList.Add($"Steel Your Heart (+{SteelHeartStacks * 2} Max HP, +{SteelHeartStacks}% Size • {SteelHeartStacks} Stacks)");

            // Counter lines only appear for cards the player owns. The catch-heal line is gated on
            // TotalHealOnCatch > 0 rather than on a flag.
            List<string> liveCountersList = new List<string>();
            if (HasDragonsBreathFire) liveCountersList.Add($"Dragon's Breath Burn DMG: +{DragonsBreathBonusDmgTotal}");
            if (HasThunderstrikeCore) liveCountersList.Add($"Thunderstrike Shockwave DMG: +{ThunderstrikeBonusDmgTotal}");
            if (HasBossSlayer) liveCountersList.Add($"Leviathan Bane Boss DMG: +{LeviathanBaneBonusDmgTotal}");
            if (HasDetonatorCrits) liveCountersList.Add($"Volatile Powder Explosion DMG: +{VolatilePowderBonusDmgTotal}");
            if (HasChainArc) liveCountersList.Add($"Tesla Arc Coil Shock DMG: +{TeslaArcBonusDmgTotal}");
            if (HasLongshotScope) liveCountersList.Add($"Horizon Scope Longshot DMG: +{HorizonLongshotBonusDmgTotal}");
            if (HasTidalVortex) liveCountersList.Add($"Abyssal Vortex Crush DMG: +{AbyssalVortexBonusDmgTotal}");
            if (HasThornsShell) liveCountersList.Add($"Urchin Spine Coat Reflected DMG: +{UrchinThornsBonusDmgTotal}");
            if (HasPhantomMag) liveCountersList.Add($"Phantom Mag Bonus Shot DMG: +{PhantomMagBonusDmgTotal}");
            if (HasSanguineFang) liveCountersList.Add($"Sanguine Fang Orb HP Healed: +{SanguineFangHealedTotal}");
            // Adds the current Bloodlust state to the healed total.
            if (HasBerserkHeart) liveCountersList.Add($"Bloodlust Pulse HP Restored: +{BloodlustHealedTotal} ({(isBloodlustActive ? "ACTIVE" : "Ready")})");
            if (HasHpRegen) liveCountersList.Add($"Tidal Regen HP Healed: +{TidalRegenHealedTotal}");
            if (TotalHealOnCatch > 0) liveCountersList.Add($"Catch-Heal HP Restored: +{HealOnCatchTotal}");
            if (HasSoulboundAegis) liveCountersList.Add($"Soulbound Aegis Revive HP: +{SoulboundReviveHealedTotal}");

            // Word wrap must be on for CalcHeight below to measure how many lines each list really
            // takes.
            GUIStyle bulletStyle = new GUIStyle(GUI.skin.label);
            bulletStyle.fontSize = 10;
            bulletStyle.wordWrap = true;
            bulletStyle.normal.textColor = new Color(0.90f, 0.98f, 0.94f);

            // 360 - 28 = 332 for the box and 314 for the text, leaving room for a vertical
            // scrollbar.
            float innerW = leftColWidth - 28f;
            float innerTextWidth = innerW - 18f;
            // Bullets are joined with newlines. An empty list shows a placeholder instead of an
            // empty box.
            string buffsText = buffsList.Count > 0 ? "• " + string.Join("\n• ", buffsList.ToArray()) : "No active stat buffs yet.";
            Rect buffsRect = new Rect(leftColRect.x + 14f, leftColRect.y + 32f, innerW, 146f);
            // The content is at least as tall as the visible box, so a scrollbar appears only when
            // the text overflows 146.
            float buffsHeight = Mathf.Max(buffsRect.height, bulletStyle.CalcHeight(new GUIContent(buffsText), innerTextWidth) + 6f);
            // Saving the returned position back to the static field is what keeps scrolling
            // between frames.
            netBuffsScrollPos = GUI.BeginScrollView(buffsRect, netBuffsScrollPos, new Rect(0, 0, innerTextWidth, buffsHeight));
            GUI.Label(new Rect(0, 0, innerTextWidth, buffsHeight), buffsText, bulletStyle);
            GUI.EndScrollView();

            // LEFT MIDDLE: NET DEBUFFS SCROLL AREA
            leftHeaderStyle.normal.textColor = new Color(1f, 0.56f, 0.56f);
            // The debuff section reuses the left header style with only its colour changed, so its
            // header sits at y + 184, just under the 146-high buff box.
            DrawShadowLabel(new Rect(leftColRect.x + 14f, leftColRect.y + 184f, innerW, 20f), "v NET ACTIVE DEBUFFS / RISKS", leftHeaderStyle);

            // Copies bulletStyle so the debuff colour change does not affect the buff text.
            GUIStyle debuffStyle = new GUIStyle(bulletStyle);
            debuffStyle.normal.textColor = new Color(1f, 0.85f, 0.85f);
            string debuffsText = debuffsList.Count > 0 ? "• " + string.Join("\n• ", debuffsList.ToArray()) : "None! (Pure Buffs / Clean Run)";
            // A fixed 92-high box; longer debuff lists scroll the same way as the buffs.
            Rect debuffsRect = new Rect(leftColRect.x + 14f, leftColRect.y + 206f, innerW, 92f);
            float debuffsHeight = Mathf.Max(debuffsRect.height, debuffStyle.CalcHeight(new GUIContent(debuffsText), innerTextWidth) + 6f);
            netDebuffsScrollPos = GUI.BeginScrollView(debuffsRect, netDebuffsScrollPos, new Rect(0, 0, innerTextWidth, debuffsHeight));
            GUI.Label(new Rect(0, 0, innerTextWidth, debuffsHeight), debuffsText, debuffStyle);
            GUI.EndScrollView();

            // LEFT BOTTOM: LIVE CARD COUNTERS SCROLL AREA
            float liveTitleY = leftColRect.y + 306f;
            // GUI.color is a global tint, so it is set back to white right after the divider.
            // Otherwise all later drawing would be faded gold.
            GUI.color = new Color(1f, 0.84f, 0.34f, 0.35f);
            GUI.DrawTexture(new Rect(leftColRect.x + 12f, liveTitleY - 4f, leftColWidth - 24f, 1.5f), Texture2D.whiteTexture);
            GUI.color = Color.white;

            GUIStyle orangeHeaderStyle = new GUIStyle(GUI.skin.label);
            orangeHeaderStyle.fontSize = 13;
            orangeHeaderStyle.fontStyle = FontStyle.Bold;
            orangeHeaderStyle.normal.textColor = new Color(1f, 0.84f, 0.34f);
            DrawShadowLabel(new Rect(leftColRect.x + 14f, liveTitleY, innerW, 20f), "LIVE CARD COUNTERS (DMG & HEAL)", orangeHeaderStyle);

            GUIStyle liveStyle = new GUIStyle(bulletStyle);
            liveStyle.normal.textColor = new Color(1f, 0.94f, 0.72f);
            string liveText = liveCountersList.Count > 0 ? "• " + string.Join("\n• ", liveCountersList.ToArray()) : "Draft Damage or Healing cards to track live totals!";
            float liveScrollY = liveTitleY + 22f;
            // Fills the rest of the column but never goes below 80. With panelHeight 560,
            // contentHeight is 476 and the box gets 476 - 328 - 10 = 138.
            float liveScrollH = Mathf.Max(80f, (leftColRect.yMax - liveScrollY - 10f));
            Rect liveRect = new Rect(leftColRect.x + 14f, liveScrollY, innerW, liveScrollH);
            float liveHeight = Mathf.Max(liveRect.height, liveStyle.CalcHeight(new GUIContent(liveText), innerTextWidth) + 6f);
            liveCountersScrollPos = GUI.BeginScrollView(liveRect, liveCountersScrollPos, new Rect(0, 0, innerTextWidth, liveHeight));
            GUI.Label(new Rect(0, 0, innerTextWidth, liveHeight), liveText, liveStyle);
            GUI.EndScrollView();

            // 2. RIGHT COLUMN: DRAFTED & LOCKED 2x HEIRLOOM CARDS AREA
            float rightColX = leftColRect.x + leftColWidth + colGap;
            // Takes what remains after the left column, the gap and both outer margins. With a
            // 1080 panel: 1080 - 360 - 18 - 36 = 666.
            float rightColWidth = panelWidth - leftColWidth - colGap - 36f;
            Rect rightColRect = new Rect(rightColX, contentY, rightColWidth, contentHeight);
            DrawCartoonInsetBox(rightColRect);

            GUIStyle deckHeaderStyle = new GUIStyle(GUI.skin.label);
            deckHeaderStyle.fontSize = 13;
            deckHeaderStyle.fontStyle = FontStyle.Bold;
            deckHeaderStyle.normal.textColor = new Color(0.45f, 0.84f, 1f);
            DrawShadowLabel(new Rect(rightColRect.x + 14f, rightColRect.y + 10f, rightColWidth - 28f, 22f), $"DRAFTED & LOCKED HEIRLOOM CARDS ({ActivePerks.Count} ACTIVE • {PermanentPrestigeCardIds.Count} LOCKED)", deckHeaderStyle);

            // The grid fills the right column below its header, leaving 10 on each side.
            Rect gridScrollRect = new Rect(rightColRect.x + 10f, rightColRect.y + 36f, rightColWidth - 20f, contentHeight - 46f);

            if (ActivePerks.Count == 0)
            {
                GUIStyle emptyDeckStyle = new GUIStyle(GUI.skin.label);
                emptyDeckStyle.alignment = TextAnchor.MiddleCenter;
                emptyDeckStyle.fontSize = 13;
                emptyDeckStyle.normal.textColor = new Color(0.65f, 0.74f, 0.86f);
                GUI.Label(gridScrollRect, "No cards drafted yet.\nCatch fish to unlock Card Tiers and draft your deck!", emptyDeckStyle);
            }
            else
            {
                // Two passes keep heirlooms before other cards while keeping deck order within
                // each group. Null entries are dropped in both passes.
                List<CardDefinition> sortedCards = new List<CardDefinition>();
                for (int c = 0; c < ActivePerks.Count; c++)
                {
                    if (ActivePerks[c] != null && PermanentPrestigeCardIds.Contains(ActivePerks[c].Id)) sortedCards.Add(ActivePerks[c]);
                }
                for (int c = 0; c < ActivePerks.Count; c++)
                {
                    if (ActivePerks[c] != null && !PermanentPrestigeCardIds.Contains(ActivePerks[c].Id)) sortedCards.Add(ActivePerks[c]);
                }

                int cols = 2;
                float hGap = 24f;
                float vGap = 24f;
                float padX = 16f;
                float padY = 14f;
                // With a 646-wide scroll rect: (646 - 24 - 32 - 24) / 2 = 283 per card. The 24
                // keeps room for the scrollbar.
                float cardW = (gridScrollRect.width - 24f - (padX * 2) - hGap) / cols;
                float cardH = 314f;
                // Rounds up so an odd last card gets its own row. For example, 3 cards give 2 rows
                // and virtualH = 28 + 628 + 24 = 680.
                int rows = Mathf.CeilToInt((float)sortedCards.Count / cols);
                float virtualH = (padY * 2) + (rows * cardH) + (Mathf.Max(0, rows - 1) * vGap);

                // The view is never shorter than the visible area, so short decks do not scroll.
                Rect viewRect = new Rect(0, 0, gridScrollRect.width - 20f, Mathf.Max(gridScrollRect.height, virtualH));
                // The grid scroll position is stored in a field not declared in this file, apart
                // from the three list scroll positions.
                buffsScrollPos = GUI.BeginScrollView(gridScrollRect, buffsScrollPos, viewRect);

                // Capping the frame step at 0.05 stops a long frame from jumping hover animations
                // straight to their end.
                float dt = Mathf.Min(0.05f, Time.unscaledDeltaTime);
                for (int i = 0; i < sortedCards.Count; i++)
                {
                    CardDefinition card = sortedCards[i];
                    // A guard only; nulls were already dropped while building sortedCards.
                    if (card == null) continue;

                    int col = i % cols;
                    int row = i / cols;

                    Rect cardRect = new Rect(padX + col * (cardW + hGap), padY + row * (cardH + vGap), cardW, cardH);
                    bool isHeirloom = PermanentPrestigeCardIds.Contains(card.Id);
                    bool isHovered = cardRect.Contains(Event.current.mousePosition);

                    // Adding the index gives repeated copies of one card Id their own hover
                    // values.
                    string hoverKey = "deck_" + card.Id + "_" + i;
                    float hoverVal = prestigeCardHoverAnims.ContainsKey(hoverKey) ? prestigeCardHoverAnims[hoverKey] : 0f;
                    // At 7.5 per second a card moves from 0 to fully hovered in about 0.13
                    // seconds.
                    hoverVal = Mathf.MoveTowards(hoverVal, isHovered ? 1f : 0f, dt * 7.5f);
                    prestigeCardHoverAnims[hoverKey] = hoverVal;

                    // Non-heirloom cards are numbered from 1 by their position in the sorted grid,
                    // which counts the heirlooms placed before them.
                    string heirloomTagText = isHeirloom ? "* 2x LOCKED HEIRLOOM *" : $"ACTIVE IN DECK (#{i + 1})";
                    Color tagColor = isHeirloom ? new Color(0.62f, 0.22f, 0.90f, 0.98f) : new Color(0.10f, 0.44f, 0.72f, 0.94f);

                    // The shared panel particle list is passed so that cards can add border
                    // particles, which are drawn in one pass afterwards.
                    DrawFullVisualDeckCard(card, cardRect, hoverVal, isHeirloom, false, heirloomTagText, tagColor, i, true, buffsBorderParticles);
                }
                // Drawn after all cards and before EndScrollView, so the particles sit on top of
                // the cards and scroll with them.
                RenderActiveBorderParticles(buffsBorderParticles);
                GUI.EndScrollView();
            }

            if (isPrestigeModalOpen || prestigeModalOpenAnim > 0.01f)
            {
                // Runs only when the button above opened the modal during this same call. Any
                // other open state already returned early, so the modal shows on the frame of the
                // click.
                DrawPrestigeCeremonyModal(panelRect, cartoonFont);
            }
        }

        /// <summary>
        /// With no list given, falls back to the shared borderParticles list.
        /// </summary>
        private void RenderActiveBorderParticles(List<CardBorderParticle> targetList = null)
        {
            List<CardBorderParticle> pList = targetList ?? borderParticles;
            Texture2D pGlow = GetParticleGlowTex();
            for (int i = 0; i < pList.Count; i++)
            {
                CardBorderParticle p = pList[i];
                // Fade is 1 at Life 0 and drops to 0 once Life reaches MaxLife, and is clamped
                // beyond that.
                float fadeStrength = 1f - Mathf.Clamp01(p.Life / p.MaxLife);
                // A particle starts at 1.1 times its size (0.45 + 0.65) and shrinks to 0.45 times
                // as it fades.
                float currentPSize = p.Size * (0.45f + 0.65f * fadeStrength);
                GUI.color = new Color(p.Col.r, p.Col.g, p.Col.b, fadeStrength);
                // Centres the glow on the particle position and falls back to a plain white
                // texture when no glow texture is available.
                GUI.DrawTexture(new Rect(p.X - currentPSize * 0.5f, p.Y - currentPSize * 0.5f, currentPSize, currentPSize), pGlow != null ? pGlow : Texture2D.whiteTexture);
                // A smaller white core, 42% of the glow size, drawn over each glow at 90% of its
                // fade.
                float coreS = currentPSize * 0.42f;
                GUI.color = new Color(1f, 1f, 1f, fadeStrength * 0.9f);
                GUI.DrawTexture(new Rect(p.X - coreS * 0.5f, p.Y - coreS * 0.5f, coreS, coreS), pGlow != null ? pGlow : Texture2D.whiteTexture);
            }
            // Resets the global tint so the last particle's colour does not carry into later GUI
            // drawing.
            GUI.color = Color.white;
        }
    }
}

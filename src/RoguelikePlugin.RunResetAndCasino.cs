/*
 * Resets and rebuilds the roguelike run state, and patches the game's healing and casino logic
 * through Harmony hooks. RecomputeDeltas adds up stat deltas and card flags from ActivePerks.
 * ResetRun clears per-run state, re-adds the cards that persist, and then calls RecomputeDeltas.
 * FullResetRunAndPrestige also clears prestige-level state before it calls ResetRun and saves the
 * profile. The casino hooks find MeteorLootItem and PirateRupeeChest objects lying inside
 * CasinoBox colliders, add their sell value into the casino's total worth, and destroy them after
 * a roulette result. Reflection handles are cached in shared static fields the first time they are
 * looked up successfully.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BepInEx;
using HarmonyLib;
using UnityEngine.SceneManagement;
using FishNet.Transporting;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using FishNet.Object;
using FishNet.Object.Synchronizing;

using System.Runtime.CompilerServices;
using FishNet.Connection;
using System.Security.Cryptography;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Permanent prestige cards count double and every other card counts once. For example, a
        /// card with a MoveSpeedDelta of 0.1 adds 0.2 if its id is in PermanentPrestigeCardIds.
        /// </summary>
        private static int GetCardEffectMult(string cardId)
        {
            return PermanentPrestigeCardIds.Contains(cardId) ? 2 : 1;
        }

        /// <summary>
        /// Rebuilds the Total*Delta sums and most Has* flags from scratch, so it must run after any
        /// change to ActivePerks, heldPowerRingsCount or SteelHeartStacks. Every total is zeroed
        /// first, so repeated calls never accumulate.
        /// </summary>
        private static void RecomputeDeltas()
        {
            TotalReelSpeedDelta = 0f;
            TotalMoveSpeedDelta = 0f;
            TotalSprintSpeedDelta = 0f;
            // HasPowerRings comes from IsCardAlreadyOwned rather than from the perk loop below.
            // The rings bonus is added to move and sprint speed before the loop, so the perk
            // deltas add on top of it instead of replacing it.
            HasPowerRings = IsCardAlreadyOwned("power_rings");
            if (HasPowerRings && heldPowerRingsCount > 0)
            {
                // Each held ring gives 0.015 move and sprint speed, capped at 0.45. For example,
                // 10 rings give 0.15, and 30 or more rings give the full 0.45.
                float gainedSpeed = Mathf.Min(0.45f, heldPowerRingsCount * 0.015f);
                TotalMoveSpeedDelta += gainedSpeed;
                TotalSprintSpeedDelta += gainedSpeed;
            }
            TotalJumpForceDelta = 0f;
            TotalBiteRateDelta = 0f;
            TotalMaxHealthDelta = 0;
            TotalDamageTakenDelta = 0f;
            TotalHungerDrainDelta = 0f;
            TotalHealOnCatch = 0;
            TotalGoldOnCatch = 0;
            TotalFishWeightDelta = 0f;
            TotalMeleeForceDelta = 0f;
            TotalMeleeRangeDelta = 0f;
            TotalMeleeHitRadiusDelta = 0f;
            TotalMeleeReturnSpeedDelta = 0f;
            TotalGunDamageDelta = 0f;
            TotalGunFireRateDelta = 0f;
            TotalGunProjSpeedDelta = 0f;
            TotalGunRecoilDelta = 0f;
            TotalGunSpreadDelta = 0f;
            TotalWeaponSprintDelta = 0f;
            TotalDrawSpeedDelta = 0f;
            TotalMeleeHasteDelta = 0f;
            TotalMaxHealthPctDelta = 0f;
            TotalReloadSpeedDelta = 0f;
            TotalScubaOxygenDelta = 0f;
            TotalSellValueDelta = 0f;
            TotalManaRegenDelta = 0f;
            TotalMaxManaDelta = 0f;
            
            // Each flag cleared here is set again below only if a card with the matching id is in
            // ActivePerks.
            HasFaustianBargain = false;
            HasSoulboundAegis = false;
            HasGlassCannon = false;
            HasKatanaTransformation = false;
            HasDragonsBreathFire = false;
            HasThunderstrikeCore = false;
            HasPraiseTheGods = false;
            HasCryoRounds = false;
            HasChainArc = false;
            HasSanguineFang = false;
            HasDoubleCatch = false;
            HasDoubleJump = false;
            HasThornsShell = false;
            HasPhantomMag = false;
            HasBossSlayer = false;
            HasBerserkHeart = false;
            HasHpRegen = false;
            HasMidasKill = false;
            HasSteelYourHeart = false;
            HasDetonatorCrits = false;
            HasLongshotScope = false;
            HasTreasureMagnet = false;
            HasTidalVortex = false;
            // This is a count, not a flag: each chronos_anchor entry in ActivePerks adds one bonus
            // reroll.
            BonusRerollsPerDraft = 0;

            for (int i = 0; i < ActivePerks.Count; i++)
            {
                CardDefinition def = ActivePerks[i];
                // Null entries in ActivePerks are skipped rather than aborting the whole
                // recompute.
                if (def != null)
                {
                    // Every delta of this card, negative ones included, is scaled by the same
                    // multiplier. A prestige card therefore doubles all of its effects.
                    int mult = GetCardEffectMult(def.Id);
                    TotalReelSpeedDelta += def.ReelSpeedDelta * mult;
                    TotalMoveSpeedDelta += def.MoveSpeedDelta * mult;
                    TotalSprintSpeedDelta += def.SprintSpeedDelta * mult;
                    TotalJumpForceDelta += def.JumpForceDelta * mult;
                    TotalBiteRateDelta += def.BiteRateDelta * mult;
                    TotalMaxHealthDelta += def.MaxHealthDelta * mult;
                    TotalDamageTakenDelta += def.DamageTakenDelta * mult;
                    TotalHungerDrainDelta += def.HungerDrainDelta * mult;
                    // Heal and gold on catch, like max health, are integer sums, while the other
                    // totals are floats.
                    TotalHealOnCatch += def.HealOnCatch * mult;
                    TotalGoldOnCatch += def.GoldOnCatch * mult;
                    TotalFishWeightDelta += def.FishWeightDelta * mult;
                    TotalMeleeForceDelta += def.MeleeForceDelta * mult;
                    TotalMeleeRangeDelta += def.MeleeRangeDelta * mult;
                    TotalMeleeHitRadiusDelta += def.MeleeHitRadiusDelta * mult;
                    TotalMeleeReturnSpeedDelta += def.MeleeReturnSpeedDelta * mult;
                    TotalMeleeHasteDelta += def.MeleeHasteDelta * mult;
                    TotalGunDamageDelta += def.GunDamageDelta * mult;
                    TotalGunFireRateDelta += def.GunFireRateDelta * mult;
                    TotalGunProjSpeedDelta += def.GunProjSpeedDelta * mult;
                    TotalGunRecoilDelta += def.GunRecoilDelta * mult;
                    TotalGunSpreadDelta += def.GunSpreadDelta * mult;
                    TotalWeaponSprintDelta += def.WeaponSprintDelta * mult;
                    TotalDrawSpeedDelta += def.DrawSpeedDelta * mult;
                    TotalMaxHealthPctDelta += def.MaxHealthPctDelta * mult;
                    TotalReloadSpeedDelta += def.ReloadSpeedDelta * mult;
                    TotalScubaOxygenDelta += def.ScubaOxygenDelta * mult;
                    TotalSellValueDelta += def.SellValueDelta * mult;
                    TotalManaRegenDelta += def.ManaRegenDelta * mult;
                    TotalMaxManaDelta += def.MaxManaDelta * mult;

                    // Flags match exact card ids. A second copy of a card sets its flag again with
                    // no extra effect, while its stat deltas above add once per copy.
                    if (def.Id == "faustian_bargain") HasFaustianBargain = true;
                    if (def.Id == "aegis_soulbound") HasSoulboundAegis = true;
                    if (def.Id == "glass_cannon") HasGlassCannon = true;
                    if (def.Id == "muramasa_katana") HasKatanaTransformation = true;
                    if (def.Id == "dragons_breath_shotgun") HasDragonsBreathFire = true;
                    if (def.Id == "thunderstrike_hammer") HasThunderstrikeCore = true;
                    if (def.Id == "praise_the_gods") HasPraiseTheGods = true;
                    if (def.Id == "cryo_rounds") HasCryoRounds = true;
                    if (def.Id == "chain_arc") HasChainArc = true;
                    if (def.Id == "vampiric_fang") HasSanguineFang = true;
                    if (def.Id == "twin_cast") HasDoubleCatch = true;
                    if (def.Id == "air_stepper") HasDoubleJump = true;
                    if (def.Id == "thorn_shell") HasThornsShell = true;
                    if (def.Id == "phantom_mag") HasPhantomMag = true;
                    if (def.Id == "giant_slayer") HasBossSlayer = true;
                    if (def.Id == "berserk_heart") HasBerserkHeart = true;
                    if (def.Id == "sea_breeze_regen") HasHpRegen = true;
                    if (def.Id == "midas_harpoon") HasMidasKill = true;
                    if (def.Id == "steel_your_heart") HasSteelYourHeart = true;
                    if (def.Id == "detonator_crits") HasDetonatorCrits = true;
                    if (def.Id == "eagle_eye") HasLongshotScope = true;
                    // This is the only card check that counts copies: two chronos_anchor entries
                    // give two bonus rerolls per draft.
                    if (def.Id == "chronos_anchor") BonusRerollsPerDraft++;
                    if (def.Id == "treasure_magnet") HasTreasureMagnet = true;
                    if (def.Id == "tidal_pull") HasTidalVortex = true;
                }
            }

            // Each Steel Heart stack adds 2 max health, but only while the steel_your_heart card
            // is active. For example, 3 stacks give +6 on top of the card sums. The stacks live
            // outside ActivePerks, so a recompute keeps them.
            if (HasSteelYourHeart && SteelHeartStacks > 0)
            {
                TotalMaxHealthDelta += (SteelHeartStacks * 2);
            }
        }

        /// <summary>
        /// Destroys every spawned katana model and the first-person rig, resets the katana swing
        /// state, and makes the local player's held melee weapon render again. The whole body sits
        /// in a try with an empty catch, so a failure partway through silently skips the remaining
        /// steps.
        /// </summary>
        private static void CleanupSpawnedKatanaModels()
        {
            try
            {
                foreach (var kvp in spawnedKatanaModels)
                {
                    if (kvp.Value != null)
                    {
                        UnityEngine.Object.Destroy(kvp.Value);
                    }
                }
                
                // Both collections are cleared together so the transformed-id set stays in step
                // with the model map.
                spawnedKatanaModels.Clear(); katanaTransformedIds.Clear();
                if (fpKatanaRig != null) { UnityEngine.Object.Destroy(fpKatanaRig); fpKatanaRig = null; }
                // The combo step and its reset timer go back to 0, so a later katana swing does
                // not continue the old combo.
                katanaSwingAnimTimer = -1f; katanaComboStep = 0; katanaComboResetTimer = 0f;

                // Un-hide the renderers of the melee weapon the local player is holding
                Player player = Player.LocalPlayer;
                if (player != null && player.Holding != null && player.Holding.HeldItem != null)
                {
                    Melee m = player.Holding.HeldItem as Melee;
                    if (m != null)
                    {
                        // Passing true includes renderers on inactive children. Both
                        // forceRenderingOff and enabled are reset because either one alone keeps a
                        // renderer hidden.
                        Renderer[] renderers = m.GetComponentsInChildren<Renderer>(true);
                        foreach (Renderer r in renderers)
                        {
                            if (r != null)
                            {
                                r.forceRenderingOff = false;
                                r.enabled = true;
                            }
                        }
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Returns per-run counters, perks, weapons and world-event timing to their starting
        /// values. It keeps prestige-level data such as PermanentPrestigeCardIds, PrestigeCount and
        /// hasPlayerShotSun. The order of steps matters: ActivePerks is rebuilt before
        /// RecomputeDeltas runs, and the sword check reads UnlockedCustomGuns before that set is
        /// cleared.
        /// </summary>
        public static void ResetRun()
        {
            TotalFishCaught = 0;
            CurrentUnlockTier = 1;
            FishTowardCurrentTier = 0;
            PerkPoints = 0;
            BonusRerollsPerDraft = 0;
            // Rerolls start at 1. Chronos Anchor bonus rerolls come back only when RecomputeDeltas
            // recounts BonusRerollsPerDraft below.
            RerollsRemaining = 1;
            LeviathanBaneBonusDmgTotal = 0;
            VolatilePowderBonusDmgTotal = 0;
            TeslaArcBonusDmgTotal = 0;
            HorizonLongshotBonusDmgTotal = 0;
            AbyssalVortexBonusDmgTotal = 0;
            UrchinThornsBonusDmgTotal = 0;
            ThunderstrikeBonusDmgTotal = 0;
            DragonsBreathBonusDmgTotal = 0;
            PhantomMagBonusDmgTotal = 0;
            TidalRegenHealedTotal = 0;
            SanguineFangHealedTotal = 0;
            BloodlustHealedTotal = 0;
            HealOnCatchTotal = 0;
            SoulboundReviveHealedTotal = 0;
            bloodlustActiveTimer = 0f;
            isBloodlustActive = false;
            
            // Destroy urchin root wearable
            if (wearableUrchinRoot != null)
            {
                UnityEngine.Object.Destroy(wearableUrchinRoot);
                wearableUrchinRoot = null;
            }

            // Clear card-driven state flags
            HasFaustianBargain = false;
            HasSoulboundAegis = false;
            // The revive-used flag is cleared so a new run gets its revive back, even when
            // aegis_soulbound is kept as a prestige card.
            HasUsedSoulboundRevive = false;
            SteelHeartStacks = 0;
            HasGlassCannon = false;
            HasKatanaTransformation = false;
            HasDragonsBreathFire = false;
            HasThunderstrikeCore = false;
            HasPraiseTheGods = false;

            // The solar flame trail, the per-weapon ammo caches and the katana models all hold
            // state tied to the previous run's objects, so they are dropped here.
            ClearSolarFlameTrail();
            glassCannonBaseProjCount.Clear();
            glassCannonLastAmmo.Clear(); dragonsBreathLastAmmo.Clear();
            CleanupSpawnedKatanaModels();

            ActivePerks.Clear();
            // The card pool is built on demand here because the FindCardById lookups below need
            // card definitions to exist.
            if (allCards.Count == 0) InitializeCardPool();

            // Restore permanent prestige cards
            for (int i = 0; i < PermanentPrestigeCardIds.Count; i++)
            {
                // An id with no matching definition is skipped. The Contains check keeps a
                // duplicate id in PermanentPrestigeCardIds from adding the card twice.
                CardDefinition def = FindCardById(PermanentPrestigeCardIds[i]);
                if (def != null && !ActivePerks.Contains(def))
                {
                    ActivePerks.Add(def);
                    // These flags are recalculated by RecomputeDeltas below anyway. The aegis
                    // branch also clears the revive-used flag and the Steel Heart stacks.
                    if (def.Id == "faustian_bargain") HasFaustianBargain = true;
                    else if (def.Id == "aegis_soulbound") { HasSoulboundAegis = true; HasUsedSoulboundRevive = false; SteelHeartStacks = 0; }
                    else if (def.Id == "glass_cannon") HasGlassCannon = true;
                    else if (def.Id == "muramasa_katana") HasKatanaTransformation = true;
                    else if (def.Id == "dragons_breath_shotgun") HasDragonsBreathFire = true;
                    else if (def.Id == "thunderstrike_hammer") HasThunderstrikeCore = true;
                    else if (def.Id == "praise_the_gods") HasPraiseTheGods = true;
                }
            }

            // Keep the praise_the_gods card once the player has shot the sun
            if (hasPlayerShotSun)
            {
                // hasPlayerShotSun is cleared only by FullResetRunAndPrestige, so praise_the_gods
                // comes back in every run after the sun has been shot. The Contains check avoids a
                // second copy when it is also a prestige card.
                CardDefinition ptg = FindCardById("praise_the_gods");
                if (ptg != null && !ActivePerks.Contains(ptg))
                {
                    ActivePerks.Add(ptg);
                }
                HasPraiseTheGods = true;
            }

            // Return Energy Sword unlock if player has prestiged once
            bool swordRetained = (PrestigeCount > 0) && UnlockedCustomGuns.Contains("energy_sword");
            if (swordRetained)
            {
                // Retain SPARTAN_Protocol perk for prestige players owning a sword
                CardDefinition spartanDef = FindCardById("spartan_protocol");
                if (spartanDef != null && !ActivePerks.Contains(spartanDef)) ActivePerks.Add(spartanDef);
            }

            // This must run after ActivePerks is final, so the totals and flags reflect exactly
            // the retained cards.
            RecomputeDeltas();

            IsTopMenuOpen = false;
            // All three card slots in the draft are hidden again.
            CardRevealed[0] = false;
            CardRevealed[1] = false;
            CardRevealed[2] = false;

            UpgradedCustomGuns.Clear();
            CustomGunUpgrades.Clear();
            UnlockedCustomGuns.Clear();
            DeathLockedCustomGuns.Clear();

            // The sword unlock is restored only after the clear, using the value read before it.
            if (swordRetained)
            {
                UnlockedCustomGuns.Add("energy_sword");
            }

            EnsurePlayerHasWeaponAndEquip("");
            lastSelectedCustomGunId = "";
            
            // Reset standalone weapons' max ammo
            standaloneMaxAmmo["minigun"] = 200;
            // Each standalone weapon's max ammo goes back to a fixed starting value, overwriting
            // whatever the previous run left.
            standaloneMaxAmmo["golden_deagle"] = 7;
            standaloneMaxAmmo["raygun"] = 20;
            standaloneMaxAmmo["needler"] = 20;
            standaloneMaxAmmo["lancer_ar"] = 50;
            standaloneMaxAmmo["awp_sniper"] = 10;
            standaloneMaxAmmo["handsome_jack"] = 8;
            standaloneMaxAmmo["energy_sword"] = 100;
            standaloneMaxAmmo["portal_gun"] = 100;
            standaloneMaxAmmo["hookshot"] = 100;
            
            // Reset Power Rings tracker
            HasPowerRings = false;
            // HasPowerRings is set false here after RecomputeDeltas has already read it, and the
            // ring count restarts at 0.
            heldPowerRingsCount = 0;

            inGameRunTime = 0f;
            // The first world event comes after 180 on a profile that has never triggered one, and
            // after 600 otherwise. hasTriggeredFirstWorldEvent survives ResetRun.
            nextWorldEventCountdown = hasTriggeredFirstWorldEvent ? 600f : 180f;
            // Any world event still running from the previous run is ended.
            EndWorldEvent();
            
            // Any leftover placement preview object is destroyed, and the placement timer is set
            // to -1.
            if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
            cobblePlaceTimer = -1f;
            Debug.Log("[HowToFishRoguelike] Roguelike Run reset to starting values.");
        }

        /// <summary>
        /// Wipes prestige-level progress as well: counters, histories, permanent cards, overlay
        /// flags, world-event flags and cached world items. It then runs ResetRun and saves. The
        /// prestige fields are cleared first so ResetRun restores no prestige cards, no praise card
        /// and, with PrestigeCount at 0, no energy sword.
        /// </summary>
        public static void FullResetRunAndPrestige()
        {
            PrestigeCount = 0;
            DeathCount = 0;
            deathCounterAnimTimer = 0f;
            DeathHistory.Clear();
            KillHistory.Clear();
            IsDeathsOverlayOpen = false;
            IsKillsOverlayOpen = false;
            KillCount = 0;
            killCounterAnimTimer = 0f;
            countedKilledCreatureIds.Clear();
            PermanentPrestigeCardIds.Clear();
            IsTopMenuOpen = false;
            IsBuffsOverlayOpen = false;
            IsDeathsOverlayOpen = false;
            IsKillsOverlayOpen = false;
            IsVendingOpen = false;
            IsRadialMenuOpen = false;
            IsDebugMenuOpen = false;
            borderParticles.Clear();
            prestigeParticles.Clear();
            isPrestigeModalOpen = false;
            prestigeAnimatingCard = null;
            prestigeSelectedCandidate = null;
            prestigeAnimTimer = -1f;
            LobbyTwinTitansUnlocked = false;
            CustomBulletLevels.Clear();

            hasTriggeredFirstWorldEvent = false;
            hasTriggeredSecondWorldEvent = false;
            hasPlayerShotSun = false;
            cachedWorldItemsData.Clear();

            // Clearing these before ResetRun means its sword check finds nothing to retain.
            UnlockedCustomGuns.Clear();
            DeathLockedCustomGuns.Clear();

            ResetRun();
            // Saving happens last, so the profile stores both the cleared prestige data and the
            // fresh run values.
            SaveCurrentProfile();
        }

        /// <summary>
        /// Writes newHp into three places: the Value of the synced health variable, the field held
        /// in f_health, and _prevHealth. p_syncVarIntValue is shared with
        /// CasinoManagerCalculateWorthPrefix, and whichever runs first caches the Value property of
        /// its own sync-var type. Any exception is swallowed and the remaining writes are skipped.
        /// </summary>
        private static void SetVitalsCurrentHealth(PlayerVitals v, int newHp)
        {
            if (v == null) return;
            try
            {
                // Each lookup is retried on later calls until it succeeds, then cached in its
                // static field.
                if (f_vitalsSyncedHealth == null) f_vitalsSyncedHealth = Refl.GetField(typeof(PlayerVitals), "_syncedHealth");
                if (f_vitalsPrevHealth == null) f_vitalsPrevHealth = Refl.GetField(typeof(PlayerVitals), "_prevHealth");
                if (f_vitalsSyncedHealth != null)
                {
                    object syncVar = f_vitalsSyncedHealth.GetValue(v);
                    if (syncVar != null)
                    {
                        if (p_syncVarIntValue == null) p_syncVarIntValue = syncVar.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                        if (p_syncVarIntValue != null) p_syncVarIntValue.SetValue(syncVar, newHp, null);
                    }
                }
                // f_health is not looked up here; it is written only if it was set elsewhere.
                if (f_health != null) Refl.SetInt(v, f_health, newHp);
                if (f_vitalsPrevHealth != null) Refl.SetInt(v, f_vitalsPrevHealth, newHp);
            }
            catch { }
        }

        /// <summary>
        /// Harmony prefix on the heal method. Returning false skips the original and applies the
        /// heal here, clamped to the plug-in's max HP; returning true lets the game heal as usual.
        /// It takes over only for the local player's own vitals, only when that player's max HP is
        /// not 100, and only on a server-initialized instance.
        /// </summary>
        public static bool PlayerVitalsHealPrefix(PlayerVitals __instance, int amount)
        {
            try
            {
                Player local = Player.LocalPlayer;
                if (local == null || __instance == null || __instance != local.Vitals) return true;
                int localMaxHp = GetPlayerMaxHp(__instance);
                // With a max of exactly 100 the game's own heal is left to run.
                if (localMaxHp == 100) return true;
                if (!__instance.IsServerInitialized) return true;
                // Mathf.Abs makes a negative amount heal as well. For example, with Health 80,
                // amount 30 and max 150 the result is 110; from Health 140 it clamps to 150.
                int newHp = Mathf.Clamp(__instance.Health + Mathf.Abs(amount), 0, localMaxHp);
                SetVitalsCurrentHealth(__instance, newHp);
                return false;
            }
            catch { return true; }
        }

        /// <summary>
        /// Harmony postfix that replaces the local player's health percent with Health divided by
        /// GetPlayerMaxHp, clamped to 0..1. For example, 75 of 150 gives 0.5. A max below 1 is
        /// treated as 1, so it never divides by zero.
        /// </summary>
        public static void PlayerVitalsHealthPercentPostfix(PlayerVitals __instance, ref float __result)
        {
            try
            {
                Player local = Player.LocalPlayer;
                if (local == null || __instance == null || __instance != local.Vitals) return;
                int localMaxHp = GetPlayerMaxHp(__instance);
                __result = Mathf.Clamp01((float)__instance.Health / Mathf.Max(1f, (float)localMaxHp));
            }
            catch { }
        }

        // ====================================================================
        // CASINO WORTH HOOKS
        // ====================================================================
        private static void InvokeCasinoCalculateWorth(CasinoManager cm, bool won)
        {
            if (cm == null) return;
            // If the method is not found, the lookup repeats on each call and nothing is invoked.
            if (m_casinoCalculateWorth == null) m_casinoCalculateWorth = typeof(CasinoManager).GetMethod("CalculateWorth", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (m_casinoCalculateWorth != null) m_casinoCalculateWorth.Invoke(cm, new object[] { won });
        }

        /// <summary>
        /// Transforms worldPos into the collider's local space, so the transform's position,
        /// rotation and scale are all taken into account. pad is in world units and is divided by
        /// each axis scale to get local units. For example, with size.x 1, scale.x 2 and pad 0.4,
        /// half is 0.5 and padX is 0.2, so local x up to 0.7 (1.4 world units from the centre)
        /// passes. The 0.01 floor avoids dividing by zero on a zero scale.
        /// </summary>
        private static bool IsPointInBoxCollider(BoxCollider bc, Vector3 worldPos, float pad)
        {
            if (bc == null) return false;
            Transform t = bc.transform;
            Vector3 local = t.InverseTransformPoint(worldPos) - bc.center;
            Vector3 half = bc.size * 0.5f;
            Vector3 scale = t.lossyScale;
            float padX = pad / Mathf.Max(0.01f, Mathf.Abs(scale.x));
            float padY = pad / Mathf.Max(0.01f, Mathf.Abs(scale.y));
            float padZ = pad / Mathf.Max(0.01f, Mathf.Abs(scale.z));
            return Mathf.Abs(local.x) <= half.x + padX &&
                   Mathf.Abs(local.y) <= half.y + padY &&
                   Mathf.Abs(local.z) <= half.z + padZ;
        }

        /// <summary>
        /// Returns true if pos lies within 0.4 of any active CasinoBox collider. The private _col
        /// field is read when found, and GetComponent&lt;BoxCollider&gt; is the fallback. Every
        /// call scans the scene with FindObjectsOfType. Any exception yields false.
        /// </summary>
        private static bool IsPositionOnCasinoTable(Vector3 pos)
        {
            try
            {
                if (f_casinoBoxCol == null) f_casinoBoxCol = Refl.GetField(typeof(CasinoBox), "_col");
                CasinoBox[] boxes = UnityEngine.Object.FindObjectsOfType<CasinoBox>();
                for (int b = 0; b < boxes.Length; b++)
                {
                    if (boxes[b] == null || !boxes[b].gameObject.activeInHierarchy) continue;
                    BoxCollider bc = f_casinoBoxCol != null ? f_casinoBoxCol.GetValue(boxes[b]) as BoxCollider : boxes[b].GetComponent<BoxCollider>();
                    if (IsPointInBoxCollider(bc, pos, 0.4f)) return true;
                }
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Collects the uncarried, active MeteorLootItem and PirateRupeeChest objects whose
        /// position is within 0.35 of any active table collider, and adds up their SellValue,
        /// counting negative values as 0. The out lists are created before anything can fail, so
        /// callers always get non-null lists, empty on early return or exception.
        /// </summary>
        private static void GetCustomItemsOnCasinoTable(out List<MeteorLootItem> loots, out List<PirateRupeeChest> chests, out int customWorth)
        {
            loots = new List<MeteorLootItem>();
            chests = new List<PirateRupeeChest>();
            customWorth = 0;
            try
            {
                if (f_casinoBoxCol == null) f_casinoBoxCol = Refl.GetField(typeof(CasinoBox), "_col");
                CasinoBox[] boxes = UnityEngine.Object.FindObjectsOfType<CasinoBox>();
                if (boxes == null || boxes.Length == 0) return;
                List<BoxCollider> tableBoxes = new List<BoxCollider>();
                for (int b = 0; b < boxes.Length; b++)
                {
                    if (boxes[b] == null || !boxes[b].gameObject.activeInHierarchy) continue;
                    BoxCollider bc = f_casinoBoxCol != null ? f_casinoBoxCol.GetValue(boxes[b]) as BoxCollider : boxes[b].GetComponent<BoxCollider>();
                    if (bc != null) tableBoxes.Add(bc);
                }
                // With no usable table collider nothing can be on a table, so the empty results
                // are returned.
                if (tableBoxes.Count == 0) return;

                MeteorLootItem[] allLoots = UnityEngine.Object.FindObjectsOfType<MeteorLootItem>();
                for (int l = 0; l < allLoots.Length; l++)
                {
                    MeteorLootItem item = allLoots[l];
                    // Items being carried are left out even when held over the table.
                    if (item == null || item.IsCarried || !item.gameObject.activeInHierarchy) continue;
                    Vector3 p = item.transform.position;
                    for (int b = 0; b < tableBoxes.Count; b++)
                    {
                        if (IsPointInBoxCollider(tableBoxes[b], p, 0.35f))
                        {
                            loots.Add(item);
                            customWorth += Mathf.Max(0, item.SellValue);
                            // break stops an item over two overlapping tables from being counted
                            // twice.
                            break;
                        }
                    }
                }

                PirateRupeeChest[] allChests = UnityEngine.Object.FindObjectsOfType<PirateRupeeChest>();
                for (int c = 0; c < allChests.Length; c++)
                {
                    PirateRupeeChest chest = allChests[c];
                    if (chest == null || chest.IsCarried || !chest.gameObject.activeInHierarchy) continue;
                    Vector3 p = chest.transform.position;
                    for (int b = 0; b < tableBoxes.Count; b++)
                    {
                        if (IsPointInBoxCollider(tableBoxes[b], p, 0.35f))
                        {
                            chests.Add(chest);
                            customWorth += Mathf.Max(0, chest.SellValue);
                            break;
                        }
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Harmony postfix on CasinoBox's FixedUpdate. Each physics step it rescans the table and
        /// recalculates the worth only when the items on it change. Nothing is recalculated while
        /// betting is in progress, so the worth stays fixed during a spin.
        /// </summary>
        public static void CasinoBoxFixedUpdatePostfix(CasinoBox __instance)
        {
            try
            {
                CasinoManager cm = CasinoManager.Instance;
                if (cm == null || CasinoManager.IsBetting) return;
                
                List<MeteorLootItem> loots;
                List<PirateRupeeChest> chests;
                int customWorth;
                GetCustomItemsOnCasinoTable(out loots, out chests, out customWorth);
                // Combines the counts and worth into one number compared against
                // lastCustomCasinoSig. For example, 2 loots, 1 chest and a worth of 350 give
                // 300350. Each CasinoBox runs this with the same scene-wide scan, so after a
                // change only the first box to run in a step triggers the recalculation.
                int signature = loots.Count * 100000 + chests.Count * 100000 + customWorth;
                
                if (signature != lastCustomCasinoSig)
                {
                    lastCustomCasinoSig = signature;
                    // This calls the prefix below directly, with won false, instead of going
                    // through the game's CalculateWorth.
                    CasinoManagerCalculateWorthPrefix(false);
                }
            }
            catch {}
        }

        public static void CasinoManagerSetBetItemsPostfix()
        {
            if (CasinoManager.Instance == null || CasinoManager.IsBetting) return;
            // Once the game changes its bet items, the worth is recalculated so the plug-in's
            // items stay included.
            CasinoManagerCalculateWorthPrefix(false);
        }

        /// <summary>
        /// Harmony prefix that replaces the game's worth calculation. It sums the TotalWorth of the
        /// game's _itemsToBet plus the plug-in's table items, writes that into the _totalWorth sync
        /// variable, and refreshes the display through UpdateTotalWorth and LocalCasino. Returning
        /// false skips the original; it returns true, letting the original run, when there is no
        /// CasinoManager instance or on an exception.
        /// </summary>
        public static bool CasinoManagerCalculateWorthPrefix(bool won)
        {
            try
            {
                CasinoManager cm = CasinoManager.Instance;
                if (cm == null) return true;
                if (f_casinoItemsToBet == null) f_casinoItemsToBet = Refl.GetStaticField(typeof(CasinoManager), "_itemsToBet");
                if (f_casinoTotalWorth == null) f_casinoTotalWorth = Refl.GetField(typeof(CasinoManager), "_totalWorth");
                if (m_casinoUpdateTotalWorth == null) m_casinoUpdateTotalWorth = typeof(CasinoManager).GetMethod("UpdateTotalWorth", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                int items = 0;
                // _itemsToBet is a static field, so it is read with a null target.
                List<Item> bettingItems = f_casinoItemsToBet != null ? f_casinoItemsToBet.GetValue(null) as List<Item> : null;
                if (bettingItems != null)
                {
                    for (int i = 0; i < bettingItems.Count; i++)
                    {
                        if (bettingItems[i] != null) items += bettingItems[i].TotalWorth;
                    }
                }

                List<MeteorLootItem> customLoots;
                List<PirateRupeeChest> customChests;
                int customWorth;
                GetCustomItemsOnCasinoTable(out customLoots, out customChests, out customWorth);
                items += customWorth;

                // targetWorth holds the stored value before the write. It stays -1 when
                // unreadable, which forces a display update below for any item total other than
                // -1.
                int targetWorth = -1;
                if (f_casinoTotalWorth != null)
                {
                    object curVar = f_casinoTotalWorth.GetValue(cm);
                    if (curVar != null)
                    {
                        try
                        {
                            if (p_syncVarIntValue == null) p_syncVarIntValue = curVar.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                            if (p_syncVarIntValue != null) { object curVal = p_syncVarIntValue.GetValue(curVar, null); if (curVal is int) targetWorth = (int)curVal; }
                            // The set_Value method is preferred, and the property setter is the
                            // fallback.
                            MethodInfo mSetVal = curVar.GetType().GetMethod("set_Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                            if (mSetVal != null) mSetVal.Invoke(curVar, new object[] { items });
                            else if (p_syncVarIntValue != null) p_syncVarIntValue.SetValue(curVar, items, null);
                        }
                        catch (Exception exSet) { Debug.LogWarning("[HowToFishRoguelike] Casino _totalWorth set err: " + exSet); }
                    }
                }

                // The display is updated when the stored value was different, when it differs from
                // the last value shown, or on a win. For example, with stored 500, new total 500,
                // last shown 500 and no win, nothing is redrawn.
                if (items != targetWorth || items != lastDisplayedCasinoWorth || won)
                {
                    lastDisplayedCasinoWorth = items;
                    if (m_casinoUpdateTotalWorth != null) m_casinoUpdateTotalWorth.Invoke(cm, new object[] { items, won });
                    if (LocalCasino.Instance != null) LocalCasino.Instance.SetTotalWorthText(items, won);
                }
                return false;
            }
            catch (Exception exCalc){ Debug.LogWarning("[HowToFishRoguelike] CasinoCalc ERR: " + exCalc); return true; }
        }

        /// <summary>
        /// Harmony prefix that sets __state to whether the static _curBetColor equals winColor;
        /// Harmony hands __state to the matching postfix. __state stays false if the field is
        /// missing or anything fails.
        /// </summary>
        public static void CasinoManagerServerRouletteResultPrefix(CasinoManager __instance, BetColor winColor, out bool __state)
        {
            __state = false;
            try
            {
                if (__instance == null) return;
                if (f_casinoCurBetColor == null) f_casinoCurBetColor = Refl.GetStaticField(typeof(CasinoManager), "_curBetColor");
                if (f_casinoCurBetColor != null)
                {
                    object w = f_casinoCurBetColor.GetValue(null);
                    if (w is BetColor) __state = ((BetColor)w == winColor);
                }
            }
            catch { }
        }

        /// <summary>
        /// Settles the plug-in's items on the table as the game settles its own bet items: won
        /// (__state) or lost, they are taken, on every peer. A win has already paid their worth
        /// with the table's, since CalculateWorth counted them into _totalWorth.
        /// </summary>
        public static void CasinoManagerServerRouletteResultPostfix(bool __state)
        {
            List<MeteorLootItem> loots;
            List<PirateRupeeChest> chests;
            int customWorth;
            GetCustomItemsOnCasinoTable(out loots, out chests, out customWorth);
            // The low 15 bits of the local player's ObjectId are shifted into the upper half of
            // the payload, with the loot kind in the low 16 bits. For example, ObjectId 5 and
            // LootKind 3 give (5 << 16) | 3 = 327683. Chests send 99 in the low bits instead of a
            // loot kind.
            int actorId = Player.LocalPlayer != null ? Player.LocalPlayer.ObjectId & 0x7FFF : 0;
            // Each item's position is read for the broadcast before Destroy is called on its
            // object.
            for (int l = 0; l < loots.Count; l++) { BroadcastWorldEventState(15, loots[l].transform.position, (loots[l].LootKind & 0xFFFF) | (actorId << 16)); Destroy(loots[l].gameObject); }
            for (int c = 0; c < chests.Count; c++) { BroadcastWorldEventState(15, chests[c].transform.position, 99 | (actorId << 16)); Destroy(chests[c].gameObject); }
        }
    }
}

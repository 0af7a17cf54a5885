/*
 * Runs the shop upgrades for custom guns and tears down timed world events. The bullet and
 * sharpness stations are taken over by prefix and postfix hooks on the game's purchasable classes.
 * Each hover hook shares its price and text with the matching interact hook through a Compute
 * helper. When a hook does not apply, or throws, it returns true so the game's own purchase logic
 * runs. EndWorldEvent clears the state and objects of every event kind in one pass, and it sets
 * the storm restore fields that the environment code reads afterwards. The last two helpers
 * snapshot the scene's original lighting and water once and pick a dry landing spot for a meteor.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using FishNet.Object;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using System.Reflection.Emit;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin {
        /// <summary>
        /// Both dictionaries are keyed by custom gun id. CustomBulletLevels holds the single
        /// upgrade counter that both the bullet and sharpness stations raise. standaloneReserveMags
        /// holds spare magazines, and each bullet purchase adds two; a missing key counts as zero.
        /// </summary>
        private static Dictionary<string, int> standaloneReserveMags = new Dictionary<string, int>(); private static Dictionary<string, int> CustomBulletLevels = new Dictionary<string, int>();
        /// <summary>
        /// Price is 250 times the next level, so level 0 costs 250 and level 4 costs 1250. The cap
        /// is level 5, which is +125% at 25% per level. canBuy is false at the cap even with enough
        /// money. The hover prefix uses this for the prompt and colour, and the start-hover prefix
        /// uses it for the description.
        /// </summary>
        private static void ComputeCustomBulletHoverStrings(out string gId, out CustomGunDef cg, out int curBLvl, out int cost, out bool canBuy, out string prompt, out string desc)
        { gId = EquippedCustomGunId; cg = GetCustomGunDef(gId); string gName = cg != null ? cg.Name : gId; curBLvl = GetBulletLevel(gId); cost = 250 * (curBLvl + 1); canBuy = curBLvl < 5 && MoneyManager.Money >= cost;
          if (curBLvl >= 5) { prompt = $"Upgrade Bullets ({gName})\n(MAX Lv.5)"; desc = "Custom Gun Bullets Maxed (+125% DMG)"; } else { prompt = $"Upgrade Bullets ({gName})\n${cost}"; desc = $"Custom Gun Bullets (Lv.{curBLvl} -> Lv.{curBLvl + 1}): +{curBLvl * 25}% -> +{(curBLvl + 1) * 25}% DMG (+2 Mags)"; } }

        /// <summary>
        /// Guns that pass this test keep the vanilla ammo station, because the bullet prefixes
        /// return true for them. In the kill-score postfix, kills of the local player are recorded
        /// first, before the null check on the result list. A kill within 0.45 s of the last
        /// portal-shot hit gets a 3-point "Interdimensional Bonus". For example, a hit at t=10.0
        /// and a kill at t=10.4 qualify, but a kill at t=10.5 does not. The bonus is added at most
        /// once, and errors are swallowed so scoring is never interrupted.
        /// </summary>
        private static bool IsNonBulletToolOrGear(string gId) => IsMeleeOrToolCustomGun(gId) || gId == "scuba_kit" || gId == "portal_gun" || gId == "hookshot"; public static void KillScoreCalculatorBonusesPostfix(ref List<Bonus> __result, Creature __0, Player __1) { try { if (__0 != null && __1 != null && __1 == Player.LocalPlayer) RegisterLocalKill(__0.GetInstanceID(), __0.transform.position, CleanKillTargetName(__0.name)); if (__result == null) return; if (Time.unscaledTime - PortalSurface.lastPortalShotHitTime <= 0.45f) { bool hasPortalBonus = false; for (int i = 0; i < __result.Count; i++) { if (__result[i].Name == "Interdimensional Bonus") { hasPortalBonus = true; break; } } if (!hasPortalBonus)__result.Add(new Bonus("Interdimensional Bonus", 3f)); } } catch { } }

        /// <summary>
        /// While a custom item is carried, false suppresses the hover start entirely. Otherwise
        /// only the description field is replaced, and true lets the original hover start run with
        /// the custom text. Arrow stations, non-standalone guns and tool or gear guns are left
        /// untouched.
        /// </summary>
        public static bool BulletPurchasableOnStartHoverPrefix(BulletPurchasable __instance) { try { if (IsCarryingCustomItem()) return false; if (__instance == null || !IsUsingStandaloneCustomGun() || IsNonBulletToolOrGear(EquippedCustomGunId)) return true; var fFA = typeof(BulletPurchasable).GetField("_forArrows", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); bool isArrow = fFA != null && fFA.GetValue(__instance) is bool v && v; if (isArrow) return true; ComputeCustomBulletHoverStrings(out _, out _, out _, out _, out _, out string prompt, out string desc); var fDesc = typeof(BulletPurchasable).GetField("_fullDescription", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); if (fDesc != null) fDesc.SetValue(__instance, desc); return true; } catch { return true; } }
        /// <summary>
        /// This fully replaces the per-hover update with the custom price, affordability,
        /// description and prompt, written through reflection into the base Purchasable fields.
        /// SetLookAtText is called only when not already hovering or when the prompt text changed,
        /// such as after a purchase raised the price. Skipping repeat calls avoids resetting the
        /// look-at text while it is unchanged. The colour is red when the item can't be bought,
        /// including at max level. Any exception falls back to the vanilla hover.
        /// </summary>
        public static bool BulletPurchasableHoverPrefix(BulletPurchasable __instance) { try { if (IsCarryingCustomItem()) return false; if (__instance == null || !IsUsingStandaloneCustomGun() || IsNonBulletToolOrGear(EquippedCustomGunId)) return true; var fFA = typeof(BulletPurchasable).GetField("_forArrows", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); bool isArrow = fFA != null && fFA.GetValue(__instance) is bool v && v; if (isArrow) return true; ComputeCustomBulletHoverStrings(out _, out _, out _, out _, out bool canBuy, out string prompt, out string desc); var fC = typeof(Purchasable).GetField("_customCanBuy", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fSC = typeof(Purchasable).GetField("_customCost", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fH = typeof(Purchasable).GetField("_hoverString", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fF = typeof(Purchasable).GetField("_finalHoverString", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fIH = typeof(Purchasable).GetField("_isHovering", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fD = typeof(BulletPurchasable).GetField("_fullDescription", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); if (fC != null) fC.SetValue(__instance, canBuy); if (fSC != null) fSC.SetValue(__instance, 250 * (GetBulletLevel(EquippedCustomGunId) + 1)); if (fD != null) fD.SetValue(__instance, desc); if (fH != null) fH.SetValue(__instance, prompt); bool iH = fIH != null && fIH.GetValue(__instance) is bool v2 && v2; string fH_val = fF != null ? fF.GetValue(__instance) as string : null; if (!iH || fH_val != prompt) { if (fIH != null) fIH.SetValue(__instance, true); if (fF != null) fF.SetValue(__instance, prompt); try { PlayerUI.SetLookAtText(prompt, __instance.TextTarget, Vector3.zero, false); } catch { } } try { PlayerUI.SetLookAtColor(canBuy ? Color.white : GameInfo.RedColor); } catch { } return false; } catch { return true; } }
        /// <summary>
        /// This runs for both station types because their hover prefixes draw the look-at text and
        /// inspect info themselves.
        /// </summary>
        public static void PurchasableUnHoverPostfix(Purchasable __instance) { try { if (__instance is BulletPurchasable || __instance is SharpnessPurchasable) { PlayerUI.ForceHideLookAtText(); PlayerUI.HideInspectInfo(__instance); } } catch { } }

        /// <summary>
        /// This runs the same guards as the hover prefix, so arrow and tool or gear stations still
        /// buy vanilla ammo. On success it takes the money, raises the shared level and adds two
        /// reserve mags, saves the profile, then calls the hover prefix so the prompt shows the
        /// next price right away. Every handled path returns false so the vanilla ammo purchase
        /// never also happens.
        /// </summary>
        public static bool BulletPurchasableInteractPrefix(BulletPurchasable __instance, Player player) { try { if (IsCarryingCustomItem()) return false; if (__instance == null || !IsUsingStandaloneCustomGun() || IsNonBulletToolOrGear(EquippedCustomGunId)) return true; var fFA = typeof(BulletPurchasable).GetField("_forArrows", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); bool isArrow = fFA != null && fFA.GetValue(__instance) is bool v && v; if (isArrow) return true; string gId = EquippedCustomGunId; CustomGunDef cg = GetCustomGunDef(gId); int curBLvl = GetBulletLevel(gId); int cost = 250 * (curBLvl + 1); int resMags = standaloneReserveMags.ContainsKey(gId) ? standaloneReserveMags[gId] : 0;
          // The max-level check comes first, so a level-5 gun never charges money even when the
          // player could afford 1500.
          if (curBLvl >= 5) ShowNotification($"CUSTOM BULLETS MAXED (Lv.5)!");
          else if (MoneyManager.Money >= cost) { DeductPlayerMoney(cost); CustomBulletLevels[gId] = curBLvl + 1; standaloneReserveMags[gId] = resMags + 2; SaveCurrentProfile(); ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.85f); ShowNotification($"BULLETS UPGRADED! {(cg != null ? cg.Name : gId)} Bullet Lv.{curBLvl + 1} (+{(curBLvl + 1) * 25}% DMG, +2 Mags)!"); BulletPurchasableHoverPrefix(__instance); }
          else ShowNotification($"Need ${cost} to upgrade {(cg != null ? cg.Name : gId)} bullets!"); return false; } catch { return true; } }

        /// <summary>
        /// The level is read with GetBulletLevel, so sharpening and bullet upgrades advance the
        /// same counter and share one price ladder and one +125% cap.
        /// </summary>
        private static void ComputeCustomSharpnessStrings(out string gId, out CustomGunDef cg, out int curLvl, out int cost, out bool canBuy, out string prompt, out string desc)
        { gId = EquippedCustomGunId; cg = GetCustomGunDef(gId); string name = cg != null ? cg.Name : gId; curLvl = GetBulletLevel(gId); cost = 250 * (curLvl + 1); canBuy = curLvl < 5 && MoneyManager.Money >= cost; if (curLvl >= 5) { prompt = $"Sharpen ({name})\n(MAX Lv.5)"; desc = $"{name} Sharpness Maxed (+125% DMG)"; } else { prompt = $"Sharpen ({name})\n${cost}"; desc = $"Sharpen {name} (Lv.{curLvl} -> Lv.{curLvl + 1}): +{curLvl * 25}% -> +{(curLvl + 1) * 25}% DMG"; } }
        /// <summary>
        /// This mirrors the bullet start-hover but applies only to melee or tool custom guns. All
        /// other guns keep the vanilla sharpness station.
        /// </summary>
        public static bool SharpnessPurchasableOnStartHoverPrefix(SharpnessPurchasable __instance) { try { if (IsCarryingCustomItem()) return false; if (__instance == null || !IsUsingStandaloneCustomGun() || !IsMeleeOrToolCustomGun(EquippedCustomGunId)) return true; ComputeCustomSharpnessStrings(out _, out _, out _, out _, out _, out string prompt, out string desc); var fAD = typeof(SharpnessPurchasable).GetField("_attachmentDescription", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); if (fAD != null) fAD.SetValue(__instance, desc); return true; } catch { return true; } }
        /// <summary>
        /// This has the same logic as the bullet hover prefix, except that the description is
        /// written to _attachmentDescription. The stored cost is recomputed from GetBulletLevel
        /// rather than taken from the Compute helper, but the two values match.
        /// </summary>
        public static bool SharpnessPurchasableHoverPrefix(SharpnessPurchasable __instance) { try { if (IsCarryingCustomItem()) return false; if (__instance == null || !IsUsingStandaloneCustomGun() || !IsMeleeOrToolCustomGun(EquippedCustomGunId)) return true; ComputeCustomSharpnessStrings(out _, out _, out _, out _, out bool canBuy, out string prompt, out string desc); var fC = typeof(Purchasable).GetField("_customCanBuy", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fSC = typeof(Purchasable).GetField("_customCost", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fH = typeof(Purchasable).GetField("_hoverString", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fF = typeof(Purchasable).GetField("_finalHoverString", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fIH = typeof(Purchasable).GetField("_isHovering", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); var fAD = typeof(SharpnessPurchasable).GetField("_attachmentDescription", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); if (fC != null) fC.SetValue(__instance, canBuy); if (fSC != null) fSC.SetValue(__instance, 250 * (GetBulletLevel(EquippedCustomGunId) + 1)); if (fAD != null) fAD.SetValue(__instance, desc); if (fH != null) fH.SetValue(__instance, prompt); bool iH = fIH != null && fIH.GetValue(__instance) is bool v && v; string fH_val = fF != null ? fF.GetValue(__instance) as string : null; if (!iH || fH_val != prompt) { if (fIH != null) fIH.SetValue(__instance, true); if (fF != null) fF.SetValue(__instance, prompt); try { PlayerUI.SetLookAtText(prompt, __instance.TextTarget, Vector3.zero, false); } catch { } } try { PlayerUI.SetLookAtColor(canBuy ? Color.white : GameInfo.RedColor); } catch { } return false; } catch { return true; } }
        /// <summary>
        /// A successful purchase does the same as a bullet purchase except that no reserve
        /// magazines are added. It then refreshes the hover so the new price and colour appear
        /// without moving the look.
        /// </summary>
        public static bool SharpnessPurchasableInteractPrefix(SharpnessPurchasable __instance, Player player) { try { if (IsCarryingCustomItem()) return false; if (__instance == null || !IsUsingStandaloneCustomGun() || !IsMeleeOrToolCustomGun(EquippedCustomGunId)) return true; string gId = EquippedCustomGunId; CustomGunDef cg = GetCustomGunDef(gId); string gName = cg != null ? cg.Name : gId; int curLvl = GetBulletLevel(gId); int cost = 250 * (curLvl + 1); if (curLvl >= 5) ShowNotification($"{gName.ToUpper()} SHARPNESS MAXED (Lv.5)!"); else if (MoneyManager.Money >= cost) { DeductPlayerMoney(cost); CustomBulletLevels[gId] = curLvl + 1; SaveCurrentProfile(); ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.85f); ShowNotification($"WEAPON SHARPENED! {gName} Lv.{curLvl + 1} (+{(curLvl + 1) * 25}% DMG)!"); SharpnessPurchasableHoverPrefix(__instance); } else ShowNotification($"Need ${cost} to sharpen {gName}!"); return false; } catch { return true; } }


        /// <summary>
        /// These are the objects spawned for the leviathan event. EndWorldEvent destroys every
        /// non-null entry and then clears each list.
        /// </summary>
        private static readonly List<GameObject> leviathanPearlObjs = new List<GameObject>(); private static readonly List<GameObject> leviathanVentObjs = new List<GameObject>(); private static readonly List<Transform> leviathanSpineSegs = new List<Transform>();
        private static readonly List<GameObject> leviathanSceneryObjs = new List<GameObject>();
        /// <summary>
        /// This is the meteor shower state. meteorPostImpactTimer decides at teardown whether the
        /// scene is restored at once or faded back.
        /// </summary>
        private static float meteorShowerElapsed; private static bool meteorHasImpacted; private static float meteorPostImpactTimer; private static GameObject meteorShadowObj; private static GameObject meteorImpactCometObj; private static readonly List<GameObject> activeAestheticComets = new List<GameObject>();
        /// <summary>
        /// EndWorldEvent removes the pirate music source from this list when it stops that source.
        /// </summary>
        private static readonly List<AudioSource> pausedForScimitarMusic = new List<AudioSource>();
        private static Renderer bloomBeamRenderer;
        /// <summary>
        /// Every event flag is reset on each call regardless of which event is running, so it is
        /// safe to call when no event is active. Lists are cleared only after their objects are
        /// destroyed, which keeps null or stale entries from being revisited.
        /// </summary>
        private static void EndWorldEvent()
        {
            DimVanillaSceneClouds(false);
            // This runs before the storm block below clears isStormyNightActive and
            // stormFloodActive; if it ran later, those flags would already be false here.
            if (isStormyNightActive || stormFloodActive || stormUnderwaterForcedOn || lastEnforcedCamUnder) EnforceStormUnderwaterVisuals(true);
            // FindObjectsOfType is used to catch any LeviathanBossTarget outside the tracked
            // lists. It is wrapped so a scene lookup failure can't stop the rest of the teardown.
            isBioluminescentBloomActive = false; isSeagullSwarmActive = false; isFishFrenzyActive = false; isPiratePartyActive = false; isLeviathanNestActive = false; leviathanPearlsCollected = 0; leviathanNearbyPearlIdx = -1; for (int i = 0; i < leviathanPearlObjs.Count; i++) if (leviathanPearlObjs[i] != null) UnityEngine.Object.Destroy(leviathanPearlObjs[i]); leviathanPearlObjs.Clear(); for (int i = 0; i < leviathanVentObjs.Count; i++) if (leviathanVentObjs[i] != null) UnityEngine.Object.Destroy(leviathanVentObjs[i]); leviathanVentObjs.Clear(); if (leviathanBossRoot != null) { UnityEngine.Object.Destroy(leviathanBossRoot); leviathanBossRoot = null; } for (int i = 0; i < leviathanSpineSegs.Count; i++) if (leviathanSpineSegs[i] != null) UnityEngine.Object.Destroy(leviathanSpineSegs[i].gameObject); leviathanSpineSegs.Clear(); try { LeviathanBossTarget[] tgts = UnityEngine.Object.FindObjectsOfType<LeviathanBossTarget>(); for (int i = 0; i < tgts.Length; i++) if (tgts[i] != null && tgts[i].gameObject != null) UnityEngine.Object.Destroy(tgts[i].gameObject); } catch { } leviathanArmL = null; leviathanArmR = null; leviathanJawLower = null; leviathanState = 0; for (int i = 0; i < leviathanMineObjs.Count; i++) if (leviathanMineObjs[i] != null) UnityEngine.Object.Destroy(leviathanMineObjs[i]); leviathanMineObjs.Clear(); for (int i = 0; i < leviathanSceneryObjs.Count; i++) if (leviathanSceneryObjs[i] != null) UnityEngine.Object.Destroy(leviathanSceneryObjs[i]); leviathanSceneryObjs.Clear();
            // Pirates tracked in the list are destroyed first, then any crew or ship components
            // still in the scene are swept up.
            pirateAliveCount = 0; for (int i = 0; i < pirateCrewList.Count; i++) if (pirateCrewList[i] != null && pirateCrewList[i].gameObject != null) UnityEngine.Object.Destroy(pirateCrewList[i].gameObject); pirateCrewList.Clear(); try { PirateCrewMember[] crews = UnityEngine.Object.FindObjectsOfType<PirateCrewMember>(); for (int i = 0; i < crews.Length; i++) if (crews[i] != null) UnityEngine.Object.Destroy(crews[i].gameObject); PirateShipController[] ships = UnityEngine.Object.FindObjectsOfType<PirateShipController>(); for (int i = 0; i < ships.Length; i++) if (ships[i] != null) UnityEngine.Object.Destroy(ships[i].gameObject); } catch { } if (pirateShipRoot != null) { UnityEngine.Object.Destroy(pirateShipRoot); pirateShipRoot = null; } if (pirateMusicSource != null) { pirateMusicSource.Stop(); pausedForScimitarMusic.Remove(pirateMusicSource); }
            // A flooded storm, or one whose restore fade is still above 0.01, sets
            // stormRestoreLerp to at least 1.0 for a full fade back. A storm that never flooded
            // gets 0.25. stormRestoreHadWater is set true here, so the storm case includes water
            // in the restore.
            if (isStormyNightActive) { bool wasFlooded = stormFloodActive || stormRestoreLerp > 0.01f; isStormyNightActive = false; stormFloodActive = false; stormWarningTimer = 0f; stormSubmergedTimer = 0f; stormLightningFlash = 0f; stormRestoreHadWater = true; if (wasFlooded) stormRestoreLerp = Mathf.Max(stormRestoreLerp, 1.0f); else stormRestoreLerp = 0.25f; }
            // If the impact happened at least 11.5 s ago, the environment snaps back at once with
            // ApplyStormEnvironment(0, 0). Otherwise stormRestoreLerp is raised to at least 0.9
            // for a fade. Meteor restores set stormRestoreHadWater to false, unlike storms.
            if (isMeteorShowerActive) { bool shouldRestore = meteorHasImpacted && meteorPostImpactTimer >= 11.5f; isMeteorShowerActive = false; meteorHasImpacted = false; meteorShowerElapsed = 0f; meteorPostImpactTimer = 0f; if (meteorShadowObj != null) { UnityEngine.Object.Destroy(meteorShadowObj); meteorShadowObj = null; } if (meteorImpactCometObj != null) { UnityEngine.Object.Destroy(meteorImpactCometObj); meteorImpactCometObj = null; } for (int i = 0; i < activeAestheticComets.Count; i++) if (activeAestheticComets[i] != null) { UnityEngine.Object.Destroy(activeAestheticComets[i]); } activeAestheticComets.Clear(); stormRestoreHadWater = false; if (shouldRestore) { stormRestoreLerp = 0f; ApplyStormEnvironment(0f, 0f); } else stormRestoreLerp = Mathf.Max(stormRestoreLerp, 0.9f); }
            // The boss track is stopped by name, and any looping source is also stopped if its
            // clip name contains "boss" in any letter case.
            try { MusicManager.StopMusic("BossFight1", ""); MusicManager mm = UnityEngine.Object.FindObjectOfType<MusicManager>(); if (mm != null) { var fLoop = typeof(MusicManager).GetField("_musicSourceLooping", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); AudioSource src = fLoop != null ? fLoop.GetValue(mm) as AudioSource : null; if (src != null && src.isPlaying && src.clip != null && src.clip.name.ToLower().Contains("boss")) src.Stop(); } } catch { }
            if (stormCloudRoot != null) { UnityEngine.Object.Destroy(stormCloudRoot); stormCloudRoot = null; }
            // bloomOrbs is only cleared here and not destroyed one by one; the line below destroys
            // bloomVisualRoot.
            activeWorldEventTimer = 0f; bloomDripFishCaught = 0; bloomBaitInPool = false; lastBloomHookedFish = null; bloomOrbs.Clear(); bloomRingRenderer = null; bloomBeamRenderer = null; bloomRingLine = null; bloomBeamLine = null;
            if (bloomVisualRoot != null) { UnityEngine.Object.Destroy(bloomVisualRoot); bloomVisualRoot = null; }
            // A fish carried by a gull is despawned unless it is a drip carry, in which case it is
            // left as is. Frenzy fish that are already dead are skipped, and all frenzy counters
            // and the spawn pool are reset.
            for (int i = 0; i < swarmGulls.Count; i++) { if (swarmGulls[i] != null) { if (swarmGulls[i].CarriedFish != null && !swarmGulls[i].IsDripCarry) SafeDespawnItem(swarmGulls[i].CarriedFish); if (swarmGulls[i].RootObj != null) UnityEngine.Object.Destroy(swarmGulls[i].RootObj); } } swarmGulls.Clear(); for (int i = 0; i < frenzyFishList.Count; i++) { if (frenzyFishList[i] != null && !frenzyFishList[i].IsDead) SafeDespawnItem(frenzyFishList[i]); } frenzyFishList.Clear(); frenzyFishKilledCount = 0; frenzyPendingSpawns = 0; frenzySpawnPool.Clear();
        }

        /// <summary>
        /// EndWorldEvent checks this flag together with the storm flags to decide whether to force
        /// the underwater visuals off.
        /// </summary>
        private static bool lastEnforcedCamUnder = false;
        /// <summary>
        /// The original scene settings are captured only once, guarded by stormHasSavedEnv. A null
        /// skybox is stored as cleanDaytimeSkybox, and the sun is the first directional light
        /// found. Water fields are read through reflection whether they are static or instance. The
        /// flag is set even if the water read throws, so a partial snapshot is never retried.
        /// </summary>
        private static void EnsureSavedEnvironment() { if (stormHasSavedEnv) return; stormOrigAmbient = RenderSettings.ambientLight; stormOrigFogCol = RenderSettings.fogColor; stormOrigFogDensity = RenderSettings.fogDensity; stormOrigSkybox = RenderSettings.skybox ?? cleanDaytimeSkybox; Camera cam = GetPlayerCamera(); if (cam != null) { stormOrigCamFlags = cam.clearFlags; stormOrigCamBg = cam.backgroundColor; } foreach (var l in UnityEngine.Object.FindObjectsOfType<Light>()) if (l != null && l.type == LightType.Directional) { stormSunLight = l; stormOrigSunInt = l.intensity; stormOrigSunCol = l.color; break; } try { WaterManager wm = UnityEngine.Object.FindObjectOfType<WaterManager>(); if (wm != null) { BindingFlags bfAll = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static; FieldInfo fWaterLevel = typeof(WaterManager).GetField("_waterLevel", bfAll); FieldInfo fWave1 = typeof(WaterManager).GetField("_waveHeight1", bfAll); FieldInfo fWave2 = typeof(WaterManager).GetField("_waveHeight2", bfAll); FieldInfo fWaterHolder = typeof(WaterManager).GetField("_waterHolder", bfAll); FieldInfo fMainWater = typeof(WaterManager).GetField("_mainWater", bfAll); if (fWaterLevel != null) stormOrigWaterLevel = (float) fWaterLevel.GetValue(fWaterLevel.IsStatic ? null : wm); if (fWave1 != null) stormOrigWave1 = (float) fWave1.GetValue(fWave1.IsStatic ? null : wm); if (fWave2 != null) stormOrigWave2 = (float) fWave2.GetValue(fWave2.IsStatic ? null : wm); Transform mTr = fMainWater != null ? fMainWater.GetValue(fMainWater.IsStatic ? null : wm) as Transform : null; Transform hTr = fWaterHolder != null ? fWaterHolder.GetValue(fWaterHolder.IsStatic ? null : wm) as Transform : null; if (mTr != null) stormOrigMainWaterY = mTr.position.y; if (hTr != null) stormOrigWaterHolderY = hTr.position.y; } } catch { } stormHasSavedEnv = true; }

        /// <summary>
        /// This picks a landing point on dry ground near the player, or falls back to a point ahead
        /// of the player.
        /// </summary>
        private static Vector3 FindMeteorImpactTarget()
        {
            Vector3 playerPos = GetTruePlayerWorldPos();
            // Each of up to 18 tries picks a random point 5 to 18 m away in any direction. It
            // casts down 90 m from 45 m above the player, so ground down to 45 m below the player
            // can be hit, and triggers are ignored.
            for (int attempt = 0; attempt < 18; attempt++)
            {
                float randAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                float dist = UnityEngine.Random.Range(5f, 18f);
                Vector3 scanTop = new Vector3(playerPos.x + Mathf.Cos(randAngle) * dist, playerPos.y + 45f, playerPos.z + Mathf.Sin(randAngle) * dist);
                RaycastHit hit;
                if (Physics.Raycast(scanTop, Vector3.down, out hit, 90f, ~0, QueryTriggerInteraction.Ignore))
                {
                    float waterH = 0f; try { waterH = WaterManager.GetWaterHeight(hit.point); } catch { waterH = 0f; }
                    // The hit must be more than 0.35 m above the local water height. With water at
                    // 0, a hit at 0.2 is rejected and one at 0.5 is accepted. If the water lookup
                    // throws, the height is taken as 0.
                    if (hit.point.y > waterH + 0.35f) return hit.point;
                }
            }
            // The fallback goes 12 m along the player's forward and uses the first surface hit
            // there, whether or not it is above water. If nothing is hit, the point's height is
            // set to the water height.
            Vector3 fMeteor = playerPos + GetTruePlayerForward() * 12f;
            RaycastHit fhit;
            if (Physics.Raycast(fMeteor + Vector3.up * 30f, Vector3.down, out fhit, 80f, ~0, QueryTriggerInteraction.Ignore)) return fhit.point;
            try { fMeteor.y = WaterManager.GetWaterHeight(fMeteor); } catch { }
            return fMeteor;
        }
    }
}

using BepInEx;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Wire codes of ReelboundWorldEventSync.EventType that the code sends by name. They match
        /// the numbers OnClientWorldEventSync tests: 0 ends the event, 4 starts the stormy night
        /// and 25 restarts the storm's no-damage timer on the other peers.
        /// </summary>
        public enum WorldEventType
        {
            WORLD_EVENT_NONE = 0,
            StormyNight = 4,
            WORLD_EVENT_ATMOSPHERIC_RESET = 25
        }

        private static void BroadcastWorldEventState(WorldEventType eventType, Vector3 pos, int sharedCount = 0)
        {
            BroadcastWorldEventState((int)eventType, pos, sharedCount);
        }

        // ---- Save profile ----
        private static string activeSaveKey = "";
        private static readonly List<string> cachedWorldItemsData = new List<string>();
        private static int lastKnownTier = 1;
        private static int lastKnownPerkPoints = 0;
        private static bool wasInGameplayLastFrame = false;
        /// <summary>
        /// Instance ids whose kill was already counted, so two hooks reporting the same death add
        /// one kill. Id 0 is never stored.
        /// </summary>
        private static readonly HashSet<int> countedKilledCreatureIds = new HashSet<int>();

        // ---- Tutorial ----
        private static bool tutorialCompleted = false;
        private static float tutorialStepTimer = 0f;
        private static bool tutSawStep0 = false;
        private static bool tutSawStep1 = false;
        private static bool tutSawStep2 = false;
        private static bool tutSawStep4 = false;
        private static bool tutSawStep5 = false;
        private static bool tutStep2StartHotbarState = false;
        private static float meteorAmmoGuideTimer = 0f;

        // ---- HUD animation timers (seconds left, counted down by UpdateHudTimers) ----
        private static float killCounterAnimTimer = 0f;
        private static float deathCounterAnimTimer = 0f;
        private static float starPulseTimer = 0f;
        private static float starSpinTimer = 0f;
        private static float bulletJumpTimer = 0f;

        // ---- Card effect flags and totals (set by RecomputeDeltas) ----
        public static float TotalReloadSpeedDelta;
        public static bool HasDoubleCatch;
        public static bool HasTreasureMagnet;
        public static int BonusRerollsPerDraft;
        private static float bloodlustActiveTimer = 0f;
        private static bool debugBloodlustOverride = false;
        private static float berserkBonusDelta = 0f;
        private static readonly HashSet<int> katanaTransformedIds = new HashSet<int>();
        private static readonly Dictionary<int, int> glassCannonBaseProjCount = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> glassCannonLastAmmo = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> dragonsBreathLastAmmo = new Dictionary<int, int>();

        // ---- Mana ----
        private static float playerMaxMana = 100f;
        private static float playerManaRegenPerSec = 2f;

        // ---- Baselines captured by ApplyRoguelikeModifiers ----
        private static bool capturedMovementBase = false;
        private static int lastCapturedMovementId = 0;
        private static float baseWalkSpeed = 4.5f;
        private static float baseSprintSpeed = 7.5f;
        private static float baseJumpForce = 6f;
        private static int lastCapturedHoldingId = 0;
        private static float baseItemDrawSpeed = 0f;
        private static uint baseLoseFullnessTickInterval = 0;
        private static readonly Dictionary<int, float> origRodReelSpeed = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origBaitCatchTime = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origWeaponDelay = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origWeaponSpeed = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origWeaponSpread = new Dictionary<int, float>();
        private static readonly Dictionary<int, int> origWeaponRecoil = new Dictionary<int, int>();
        private static readonly Dictionary<int, float> origWeaponSprintSpeed = new Dictionary<int, float>();
        private static readonly Dictionary<int, bool> origWeaponAuto = new Dictionary<int, bool>();
        private static readonly Dictionary<int, int> origWeaponShotDmg = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> origWeaponProjDmg = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> origDefaultMag = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> origExtendedMag = new Dictionary<int, int>();
        private static readonly Dictionary<int, string> appliedModelGunId = new Dictionary<int, string>();
        private static readonly Dictionary<int, float> origMeleeRange = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origMeleeForce = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origMeleeHitRadius = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origMeleeReturnSpeed = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> origMeleeMoveFwd = new Dictionary<int, float>();
        private static readonly Dictionary<int, int[]> origMeleeSharpnessDamages = new Dictionary<int, int[]>();

        // ---- Steel Your Heart stride tracking ----
        private static bool steelHeartWasGrounded = true;
        private static bool steelHeartHasStepPos = false;
        private static Vector3 steelHeartLastStepPos = Vector3.zero;
        private static float steelHeartStepAccum = 0f;

        // ---- Reflection handles, looked up lazily where they are used ----
        private static FieldInfo f_vitalsSyncedHealth;
        private static FieldInfo f_vitalsPrevHealth;
        private static PropertyInfo p_syncVarIntValue;
        private static FieldInfo f_casinoBoxCol;
        private static FieldInfo f_casinoCurBetColor;
        private static FieldInfo f_casinoItemsToBet;
        private static FieldInfo f_casinoTotalWorth;
        private static MethodInfo m_casinoCalculateWorth;
        private static MethodInfo m_casinoUpdateTotalWorth;
        private static int lastCustomCasinoSig = -1;
        private static int lastDisplayedCasinoWorth = -1;

        // ---- Chat ----
        private static ChatManager cachedChatMgr = null;
        private static string lastPatchedChatText = "";

        // ---- Kraken, leviathan, burning ----
        private static float krakenBeamAngle = -35f;
        private static float krakenInkBlurTimer = 0f;
        private static string krakenNearbyPrompt = "";
        private static float krakenSkyLightTimer = 0f;
        private static float krakenSkyMeteorTimer = 0f;
        private static Item lastKrakenRedHookedFish = null;
        private static int leviathanMaxHp = 600;
        private static readonly Dictionary<int, float> burningPlayerTimers = new Dictionary<int, float>();
        private static readonly Dictionary<int, GameObject> burningPlayerFireFx = new Dictionary<int, GameObject>();

        // ---- Portal gun and hookshot ----
        private static float gunRecoilKick = 0f;
        private static float hookshotPullTimer = 0f;
        private static Vector3 hookshotPullTarget = Vector3.zero;

        // ---- Armory ----
        private static int armorySelectedGunIdx = 0;
        private static Vector2 armoryListScroll = Vector2.zero;
        private static int lastCaseReelSlot = -1;

        // ---- Debug menu ----
        private static float suppressKillRewardsTimer = 0f;
        private static bool debugShowCoords = false;
        private static List<Item> cachedWeaponPrefabs = null;
        private static List<Fish> cachedBossPrefabs = null;
        private static List<Fish> cachedDeadFishPrefabs = null;
        private static readonly List<DebugTpTarget> debugTpTargets = new List<DebugTpTarget>();
        /// <summary>
        /// Entry 0 is the pirate chest; entry i is meteor loot kind i - 1 (see BuildMeteorLootItem).
        /// </summary>
        private static readonly string[] debugSellableNames = new string[]
        {
            "Pirate Rupee Chest", "Metal Clump", "Stardust", "Void Glass", "Cosmic Ash",
            "Broken Raygun", "Flux Capacitor", "Fallen Soldier's Helmet", "Broken Meddler"
        };
        private static bool debugWeaponDropdownOpen = false;
        private static bool debugBossDropdownOpen = false;
        private static bool debugSellDropdownOpen = false;
        private static bool debugNpcDropdownOpen = false;
        private static bool debugDeadFishDropdownOpen = false;
        private static int debugSelectedWeaponIdx = 0;
        private static int debugSelectedBossIdx = 0;
        private static int debugSelectedSellIdx = 0;
        private static int debugSelectedNpcIdx = 0;
        private static int debugSelectedDeadFishIdx = 0;
        private static Vector2 debugWeaponListScroll = Vector2.zero;
        private static Vector2 debugWeaponDropScroll = Vector2.zero;
        private static Vector2 debugNpcDropScroll = Vector2.zero;
        private static Vector2 debugDeadFishDropScroll = Vector2.zero;
        private static Rect lastNpcDropListRect = Rect.zero;
        private static float debugSliderCountdown = 90f;

        public partial class PortalSurface
        {
            private static PortalSurface activeBluePortal = null;
            private static PortalSurface activeOrangePortal = null;
            private static bool lastPortalWasOrange = false;
        }

        public partial class HookshotClawProjectile
        {
            private static HookshotClawProjectile activeHookshotClaw = null;
        }

        /// <summary>
        /// Counts one kill by the local player. A nonzero id is counted once only, so several hooks
        /// reporting the same death add a single kill; id 0 always counts.
        /// </summary>
        private static void RegisterLocalKill(int targetId, Vector3 pos, string targetName)
        {
            if (targetId != 0 && !countedKilledCreatureIds.Add(targetId)) return;
            KillCount++;
            string detail = "";
            Player lp = Player.LocalPlayer;
            if (lp != null)
            {
                detail = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0} m away", Vector3.Distance(GetTruePlayerWorldPos(), pos));
            }
            KillHistory.Add(new DeathRecord
            {
                Number = KillCount,
                Cause = string.IsNullOrEmpty(targetName) ? "Sea Creature" : targetName,
                Detail = detail,
                Timestamp = DateTime.Now.ToString("HH:mm:ss")
            });
            killCounterAnimTimer = 1.25f;
            PayMidasKill(pos);
        }

        /// <summary>
        /// Turns an object name into a kill-log label: "(Clone)" and the "Reelbound_" prefix go,
        /// underscores become spaces and CamelCase is split, so "Reelbound_SwarmSeagull" reads
        /// "Swarm Seagull".
        /// </summary>
        private static string CleanKillTargetName(string rawName)
        {
            if (string.IsNullOrEmpty(rawName)) return "Sea Creature";
            string s = rawName.Replace("(Clone)", "");
            if (s.StartsWith("Reelbound_")) s = s.Substring("Reelbound_".Length);
            s = s.Replace('_', ' ');
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length + 8);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (i > 0 && char.IsUpper(c) && char.IsLower(s[i - 1])) sb.Append(' ');
                if (c == ' ' && sb.Length > 0 && sb[sb.Length - 1] == ' ') continue;
                sb.Append(c);
            }
            string result = sb.ToString().Trim();
            return result.Length > 0 ? result : "Sea Creature";
        }

        /// <summary>
        /// The vitals' current maximum health, which ApplyRoguelikeModifiers raises or lowers with
        /// the perks. 100 when it cannot be read.
        /// </summary>
        private static int GetPlayerMaxHp(PlayerVitals v)
        {
            if (v == null) return 100;
            if (f_maxHealth == null) f_maxHealth = Refl.GetField(typeof(PlayerVitals), "_maxHealth") ?? Refl.GetField(typeof(PlayerVitals), "_startHealth");
            return Mathf.Max(1, Refl.GetInt(v, f_maxHealth, 100));
        }

        /// <summary>
        /// Heals through the game's own Heal, which PlayerVitalsHealPrefix extends up to the raised
        /// maximum for the local player. Dead players and non-positive amounts are ignored.
        /// </summary>
        private static void HealPlayerVitals(Player p, int amount)
        {
            if (p == null || p.Vitals == null || amount <= 0 || IsPlayerDead(p)) return;
            try { p.Vitals.Heal(amount); } catch { }
        }

        /// <summary>
        /// Identifies the world being played: its scene, and whether this machine hosts it (or plays
        /// alone) or joined someone else's. A joined world keeps a profile apart from one's own.
        /// </summary>
        private static string GetCurrentSaveKey()
        {
            string world;
            try { world = SceneManager.GetActiveScene().name; } catch { world = ""; }
            if (string.IsNullOrEmpty(world)) world = "World";
            return (IsMultiplayerClientOnly() ? "Client_" : "Host_") + world;
        }

        /// <summary>
        /// The profile file of a save key, in the BepInEx config folder. Characters that a file
        /// name cannot hold become '_'.
        /// </summary>
        private static string GetSaveFilePath(string saveKey)
        {
            string key = string.IsNullOrEmpty(saveKey) ? "Default" : saveKey;
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            System.Text.StringBuilder sb = new System.Text.StringBuilder(key.Length);
            for (int i = 0; i < key.Length; i++)
            {
                sb.Append(Array.IndexOf(invalid, key[i]) >= 0 ? '_' : key[i]);
            }
            string dir = Paths.ConfigPath;
            if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, "Roguelike.Profile." + sb + ".txt");
        }

        /// <summary>
        /// Rebuilds the WorldItems entries from the loose meteor loot and rupee chests in the scene,
        /// as tag:kind:x:y:z with invariant-culture coordinates (tag "C" for a chest, "M" for meteor
        /// loot). Carried items are left out. A pure client only spawns what the host sends, so it
        /// keeps the entries it loaded; outside gameplay the scene's objects are gone, so the last
        /// snapshot taken in the world is kept.
        /// </summary>
        private static void RefreshCachedWorldItems()
        {
            if (IsMultiplayerClientOnly() || !IsInGameplayScene()) return;
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            cachedWorldItemsData.Clear();
            PirateRupeeChest[] chests = UnityEngine.Object.FindObjectsOfType<PirateRupeeChest>();
            for (int i = 0; i < chests.Length; i++)
            {
                if (chests[i] == null || chests[i].IsCarried) continue;
                Vector3 p = chests[i].transform.position;
                cachedWorldItemsData.Add(string.Format(inv, "C:99:{0:0.###}:{1:0.###}:{2:0.###}", p.x, p.y, p.z));
            }
            MeteorLootItem[] loots = UnityEngine.Object.FindObjectsOfType<MeteorLootItem>();
            for (int i = 0; i < loots.Length; i++)
            {
                if (loots[i] == null || loots[i].IsCarried) continue;
                Vector3 p = loots[i].transform.position;
                cachedWorldItemsData.Add(string.Format(inv, "M:{0}:{1:0.###}:{2:0.###}:{3:0.###}", loots[i].LootKind, p.x, p.y, p.z));
            }
        }

        /// <summary>
        /// True while a boss is dead or dying, or the game has it in a phase change (its
        /// _isChangingPhase flag), when the game keeps it immortal on purpose.
        /// </summary>
        private static bool IsCreatureCurrentlyAnimatingPhaseOrDeath(Creature c)
        {
            if (c == null) return false;
            if (c.IsDead) return true;
            FieldInfo localDead = Refl.GetField(typeof(Creature), "_localIsDead");
            if (localDead != null && localDead.GetValue(c) is bool dead && dead) return true;
            FieldInfo changingPhase = Refl.GetField(typeof(Creature), "_isChangingPhase");
            return changingPhase != null && changingPhase.GetValue(c) is bool changing && changing;
        }

        /// <summary>
        /// Clears the game's boss immortality: BossManager's static _bossImmortal flag and the
        /// _isImmortal flag of the given boss, or of every living boss (main and twin) when null.
        /// </summary>
        private static void ForceClearGlobalBossImmortal(Creature boss)
        {
            try
            {
                FieldInfo globalFlag = Refl.GetStaticField(typeof(BossManager), "_bossImmortal");
                if (globalFlag != null && globalFlag.FieldType == typeof(bool)) globalFlag.SetValue(null, false);
                FieldInfo immortal = Refl.GetField(typeof(Creature), "_isImmortal");
                if (immortal == null || immortal.FieldType != typeof(bool)) return;
                if (boss != null)
                {
                    immortal.SetValue(boss, false);
                    return;
                }
                if (BossManager.Boss != null && !BossManager.Boss.IsDead) immortal.SetValue(BossManager.Boss, false);
                if (activeTwinBoss != null && !activeTwinBoss.IsDead) immortal.SetValue(activeTwinBoss, false);
            }
            catch { }
        }
    }
}

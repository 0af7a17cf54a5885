/*
 * Runs a self-contained Kraken boss fight on an island built around a fixed world origin.
 * EnterKrakenArena saves the scene's render settings, builds the environment, spawns the body and
 * three tentacles, and teleports the local player in. ExitKrakenArena tears it all down, restores
 * the settings and moves the player back to safety. Damage goes through DamageKrakenTarget into
 * SeverKrakenTentacle, which drives SetKrakenPhase: a sever moves to phase 2, and the third moves
 * to phase 3, where a red pool appears and three harpoon hits registered by
 * RegisterKrakenHarpoonHit win the fight. All state is static and shared across the partial class,
 * and local actions broadcast numbered world events while calls flagged as remote skip
 * rebroadcasting.
 */
using BepInEx;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {


        /// <summary>
        /// Swing state for the Master Sword beam: TryFireMasterSwordBeam restarts the timer at 0
        /// with a 0.3 s duration and marks the swing as special.
        /// </summary>
        private static float scimitarSwingTimer    = 0f;
        private static float scimitarSwingDur      = 0f;
        private static bool  scimitarSwingIsSpec   = false;
        /// <summary>
        /// Set to 0.55 s after a beam or a harpoon throw, and to 0.4 s when a beam is refused for
        /// low HP.
        /// </summary>
        private static float standaloneFireCooldown = 0f;
        /// <summary>
        /// When it has a MuzzleFlash, the sword beam spawns at that point instead of 0.9 units in
        /// front of the camera.
        /// </summary>
        private static CustomWeaponRig standaloneRig = null;

        /// <summary>
        /// World-space centre of the fight; every arena, boss, tentacle, spawn and pool position is
        /// an offset from it, so changing it moves the whole encounter.
        /// </summary>
        private static readonly Vector3 KRAKEN_ARENA_ORIGIN = new Vector3(8493f, 322f, 3130f);

        // Position captured before teleporting into the arena.
        private static Vector3 krakenReturnPos;
        /// <summary>
        /// Set to 1 on every entry into the arena.
        /// </summary>
        private static float krakenFlashAlpha;

        /// <summary>
        /// The arena root owns the island, rocks, walls and clouds, but the boss body and each
        /// tentacle are separate root objects, so teardown has to destroy all of them on its own.
        /// </summary>
        private static GameObject krakenArenaRoot;
        private static GameObject krakenBossRoot;
        /// <summary>
        /// The four tentacle arrays are indexed by KrakenTarget.TentacleIndex 0..2; each spawn
        /// resets every slot to 450 of 450 HP and not severed.
        /// </summary>
        private static Transform[] krakenTentacleRoots = new Transform[3];
        private static float[] krakenTentacleHp = new float[3];
        private static float[] krakenTentacleMaxHp = new float[3];
        private static bool[] krakenTentacleSevered = new bool[3];

        /// <summary>
        /// Phase 1 sets this to the lowest-index tentacle not yet severed.
        /// </summary>
        private static int krakenActiveTentacle;          // 0..2
        /// <summary>
        /// Each sever adds one, and SeverKrakenTentacle ignores repeats, so this reaches 3 only
        /// when all three are gone, which starts phase 3.
        /// </summary>
        private static int krakenTentaclesSevered;        // count severed
        private static int krakenPhase;                   // 1..3
        /// <summary>
        /// Both timers are zeroed or reset on each phase change; the attack timer starts at 2.0 s
        /// after a spawn and at 1.8 s after a phase change.
        /// </summary>
        private static float krakenPhaseTimer;
        private static float krakenAttackTimer;
        /// <summary>
        /// Set to 1.6 s per harpoon hit and to 2.5 s per sever.
        /// </summary>
        private static float krakenPainTimer;
        private static float krakenVulnTimer;             // Tentacles take 1.5x damage while > 0

        /// <summary>
        /// -1 means nobody is held; a sever, an exit, a respawn or 60 damage dealt during the grab
        /// puts it back to -1.
        /// </summary>
        private static int krakenGrabbedPlayerId = -1;    // Tentacle grabbing player
        /// <summary>
        /// Adds up the damage dealt since the grab began; reaching 60 frees the player and resets
        /// this to 0.
        /// </summary>
        private static float krakenGrabReleaseDmg;
        /// <summary>
        /// Counted on this client for its own hits and for relayed ones alike; the third hit ends
        /// the fight as a victory.
        /// </summary>
        private static int krakenHarpoonHits;             // Phase 3 successful Harpoon Fish hits (0/3)
        /// <summary>
        /// Each catch adds one and each throw spends one; at 0 the harpoon_fish unlock is removed,
        /// and exiting the arena clears any that are left.
        /// </summary>
        private static int harpoonFishCount;              // Harpoon Fish held by the local player
        /// <summary>
        /// Set by SpawnKrakenRedPool when phase 3 starts; cleared on every spawn and on exit.
        /// </summary>
        private static bool krakenRedPoolActive;
        private static Vector3 krakenRedPoolPos;
        private static GameObject krakenRedPoolObj;

        // Telegraphed sky attacks (Phase 2)
        private static Material krakenOrigSkybox;
        /// <summary>
        /// Captured only when entering while the arena is not already active, so a second entry
        /// can't overwrite the real scene values with the arena's red fog; ExitKrakenArena writes
        /// them back.
        /// </summary>
        private static Color krakenOrigFogColor;
        private static float krakenOrigFogDensity;
        private static bool krakenOrigFogEnabled;
        private static Color krakenOrigAmbient;
        /// <summary>
        /// ExitKrakenArena destroys each entry's objects and then empties both lists.
        /// </summary>
        private static readonly List<KrakenSkyMeteor> krakenSkyMeteors = new List<KrakenSkyMeteor>();
        private static readonly List<KrakenHazard> krakenHazards = new List<KrakenHazard>();

        /// <summary>
        /// The beam line is hidden on every phase change and destroyed on exit; both beam timers go
        /// back to 0 with each phase.
        /// </summary>
        private static GameObject krakenBeamLineObj;
        private static LineRenderer krakenBeamLine;
        private static float krakenBeamChargeTimer;
        private static float krakenBeamFireTimer;

        private static void BuildKrakenArenaEnvironment()
        {
            // Re-entry replaces an existing arena instead of stacking a second copy on top of it.
            if (krakenArenaRoot != null) Destroy(krakenArenaRoot);
            krakenArenaRoot = new GameObject("Kraken_IsolatedArena");
            krakenArenaRoot.transform.position = KRAKEN_ARENA_ORIGIN;

            Material greyGround = CreateKrakenUrpMat(new Color(0.24f, 0.25f, 0.28f), default, 0.12f);
            Material greyRock   = CreateKrakenUrpMat(new Color(0.18f, 0.19f, 0.22f), default, 0.10f);
            Material krakenSea  = CreateKrakenUrpMat(new Color(0.42f, 0.03f, 0.05f),
                                                    new Color(0.14f, 0.01f, 0.02f), 0.72f, 0f);

            // Red ocean plane under the island
            GameObject redSea = GameObject.CreatePrimitive(PrimitiveType.Plane);
            redSea.name = "Kraken_RedOcean";
            redSea.transform.SetParent(krakenArenaRoot.transform, false);
            // A plane primitive spans 10 units, so scale 36 gives a 360-unit red sea just under
            // the island, reaching far past the wall ring.
            redSea.transform.localPosition = new Vector3(0f, -0.25f, 0f);
            redSea.transform.localScale = new Vector3(36f, 1f, 36f);
            redSea.GetComponent<Renderer>().material = krakenSea;

            // Island
            GameObject platform = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            platform.name = "Kraken_GreyIsland";
            platform.transform.SetParent(krakenArenaRoot.transform, false);
            // A unit cylinder is 1 wide and 2 tall: scaled to 44 by 1.1 it becomes a disc of
            // radius 22 and height 2.2, centred 0.4 below the origin so its top sits at 0.7.
            platform.transform.localPosition = new Vector3(0f, -0.4f, 0f);
            platform.transform.localScale = new Vector3(44f, 1.1f, 44f);
            platform.GetComponent<Renderer>().material = greyGround;
            // The primitive's capsule collider would round this flat disc into a ball of radius
            // 22; a mesh collider keeps the disc's shape. The slab below gets the same.
            DestroyImmediate(platform.GetComponent<Collider>());
            platform.AddComponent<MeshCollider>().sharedMesh = platform.GetComponent<MeshFilter>().sharedMesh;

            // An off-centre raised slab 24 by 22 across and 1.6 tall, centred at 0.7, so its top
            // at 1.5 rises 0.8 above the island surface.
            GameObject slab = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            slab.transform.SetParent(krakenArenaRoot.transform, false);
            slab.transform.localPosition = new Vector3(-4f, 0.7f, -4f);
            slab.transform.localScale = new Vector3(24f, 0.8f, 22f);
            slab.GetComponent<Renderer>().material = greyGround;
            DestroyImmediate(slab.GetComponent<Collider>());
            slab.AddComponent<MeshCollider>().sharedMesh = slab.GetComponent<MeshFilter>().sharedMesh;

            // The six rock cubes keep their default box colliders, so they block movement and
            // shots.
            Vector3[] rockPos = {
                new Vector3(-11f, 1.1f, -9f), new Vector3( 10f, 0.8f, -12f),
                new Vector3(-13f, 0.7f,  8f), new Vector3( 12f, 0.9f,   7f),
                new Vector3(  8f, 1.0f, -12f), new Vector3( -6f, 1.3f,  -2f)
            };
            for (int i = 0; i < rockPos.Length; i++)
            {
                GameObject rock = GameObject.CreatePrimitive(PrimitiveType.Cube);
                rock.transform.SetParent(krakenArenaRoot.transform, false);
                rock.transform.localPosition = rockPos[i];
                // Rotation and size come from the index rather than from random values, so the
                // layout is the same on every build; for example, rock 4 gets Euler(44, 148, 28)
                // and a size of 3.7 by 2.2 by 2.5.
                rock.transform.localRotation = Quaternion.Euler(i * 11f, i * 37f, i * 7f);
                rock.transform.localScale = new Vector3(2.8f + (i % 3) * 0.9f, 2.2f + (i % 2) * 1.1f, 2.5f);
                rock.GetComponent<Renderer>().material = greyRock;
            }

            // Invisible wall ring around the island
            int wallCount = 24;
            // There are 24 collider-only boxes on a circle of radius 27, 5 units past the island
            // edge; at 15 degrees apart the centres are about 7.07 apart along the arc, so each
            // 8.5-long box overlaps its neighbours and leaves no gap.
            for (int w = 0; w < wallCount; w++)
            {
                float angle = (w / (float)wallCount) * Mathf.PI * 2f;
                GameObject wall = new GameObject("Kraken_PerimeterWall");
                wall.transform.SetParent(krakenArenaRoot.transform, false);
                wall.transform.localPosition = new Vector3(Mathf.Cos(angle) * 27f, 6f, Mathf.Sin(angle) * 27f);
                // Rotating by minus the angle points each box's 1.5-thick local X axis outward
                // along the radius, so its 8.5-unit length runs along the circle.
                wall.transform.localRotation = Quaternion.Euler(0f, -angle * Mathf.Rad2Deg, 0f);
                BoxCollider bc = wall.AddComponent<BoxCollider>();
                // At 16 tall and centred at height 6, each wall spans from -2 to 14 relative to
                // the origin.
                bc.size = new Vector3(1.5f, 16f, 8.5f);
            }

            // Dark storm clouds overhead (no colliders)
            Material cloudMat = CreateKrakenUrpMat(new Color(0.08f, 0.06f, 0.1f), default, 0.05f, 0f);
            // The 14 clouds cycle through three radii (18, 36, 54) and three heights (42, 46, 50);
            // for example, cloud 5 has 5 % 3 = 2, so it sits at radius 54 and height 50.
            for (int c = 0; c < 14; c++)
            {
                float angle = (c / 14f) * Mathf.PI * 2f;
                float dist = 18f + (c % 3) * 18f;
                GameObject cloud = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                cloud.transform.SetParent(krakenArenaRoot.transform, false);
                cloud.transform.localPosition = new Vector3(Mathf.Cos(angle) * dist, 42f + (c % 3) * 4f, Mathf.Sin(angle) * dist);
                cloud.transform.localScale = new Vector3(28f, 7f, 24f);
                Destroy(cloud.GetComponent<Collider>());
                cloud.GetComponent<Renderer>().material = cloudMat;
            }
        }

        private static void SpawnKrakenBossAndTentacles()
        {
            // The tentacles aren't children of the body, so each one is destroyed separately
            // before respawning.
            if (krakenBossRoot != null) Destroy(krakenBossRoot);
            for (int t = 0; t < 3; t++)
                if (krakenTentacleRoots[t] != null) Destroy(krakenTentacleRoots[t].gameObject);
            krakenBossRoot = new GameObject("Kraken_BossBody");
            // At z 38 the body sits beyond the wall ring of radius 27, while the tentacles at z 13
            // to 14 stand inside it.
            krakenBossRoot.transform.position = KRAKEN_ARENA_ORIGIN + new Vector3(0f, -1.5f, 38f);

            KrakenTarget bodyTarget = krakenBossRoot.AddComponent<KrakenTarget>();
            // The index -1 marks the body; DamageKrakenTarget treats any negative index as immune.
            bodyTarget.TentacleIndex = -1;

            Material krakenBodyMat = CreateKrakenUrpMat(new Color(0.11f, 0.24f, 0.22f), default, 0.55f, 0.1f);
            Material eyeMat = CreateKrakenUrpMat(new Color(1f, 0.18f, 0.12f), new Color(1f, 0.22f, 0.1f) * 2.2f, 0.9f);

            GameObject mantle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            mantle.transform.SetParent(krakenBossRoot.transform, false);
            mantle.transform.localPosition = new Vector3(0f, 8.5f, 0f);
            mantle.transform.localScale = new Vector3(13f, 16f, 12f);
            mantle.GetComponent<Renderer>().material = krakenBodyMat;

            GameObject beak = GameObject.CreatePrimitive(PrimitiveType.Cube);
            beak.transform.SetParent(krakenBossRoot.transform, false);
            beak.transform.localPosition = new Vector3(0f, 10.5f, -5.2f);
            beak.transform.localScale = new Vector3(11f, 2.2f, 3.2f);
            beak.GetComponent<Renderer>().material = krakenBodyMat;

            for (int e = -1; e <= 1; e += 2)
            {
                GameObject eye = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                eye.transform.SetParent(krakenBossRoot.transform, false);
                // With e at -1 and then 1, the two eyes are mirrored at x = -3.1 and 3.1.
                eye.transform.localPosition = new Vector3(e * 3.1f, 8.8f, -5.4f);
                eye.transform.localScale = new Vector3(1.9f, 1.4f, 1.4f);
                eye.GetComponent<Renderer>().material = eyeMat;
            }

            Vector3[] tentaclePositions = {
                new Vector3(-9f, 0f, 13f), new Vector3(0f, 0f, 14f), new Vector3(9f, 0f, 13f)
            };

            Material tentacleMat = CreateKrakenUrpMat(new Color(0.16f, 0.34f, 0.3f), default, 0.45f, 0.1f);
            for (int t = 0; t < 3; t++)
            {
                GameObject tentacle = new GameObject("Kraken_Tentacle_" + t);
                // Each tentacle is placed in world space and carries its own KrakenTarget with its
                // slot index, so a hit on any child collider resolves to it through
                // GetComponentInParent.
                tentacle.transform.position = KRAKEN_ARENA_ORIGIN + tentaclePositions[t];
                KrakenTarget tt = tentacle.AddComponent<KrakenTarget>();
                tt.TentacleIndex = t;

                GameObject bodySeg = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                bodySeg.transform.SetParent(tentacle.transform, false);
                bodySeg.transform.localPosition = new Vector3(0f, 3.8f, 0f);
                bodySeg.transform.localScale = new Vector3(2.2f, 4.2f, 2.2f);
                bodySeg.GetComponent<Renderer>().material = tentacleMat;

                GameObject head = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                head.transform.SetParent(tentacle.transform, false);
                head.transform.localPosition = new Vector3(0f, 8f, 0f);
                head.transform.localScale = new Vector3(1.9f, 2.6f, 1.9f);
                head.GetComponent<Renderer>().material = tentacleMat;

                krakenTentacleRoots[t] = tentacle.transform;
                krakenTentacleHp[t] = 450f;
                krakenTentacleMaxHp[t] = 450f;
                krakenTentacleSevered[t] = false;
                // Only tentacle 0 starts active; SetKrakenPhase(1) activates the next unsevered
                // one later.
                tentacle.SetActive(t == 0);
            }

            // Resets every piece of fight state, so a respawned boss starts fresh at phase 1 even
            // after an earlier fight.
            krakenActiveTentacle = 0;
            krakenTentaclesSevered = 0;
            krakenPhase = 1;
            krakenPhaseTimer = 0f;
            krakenAttackTimer = 2.0f;
            krakenPainTimer = 0f;
            krakenVulnTimer = 0f;
            krakenGrabbedPlayerId = -1;
            krakenGrabReleaseDmg = 0f;
            krakenHarpoonHits = 0;
            krakenRedPoolActive = false;
            if (krakenRedPoolObj != null) { Destroy(krakenRedPoolObj); krakenRedPoolObj = null; }
        }

        private static void EnterKrakenArena(bool broadcastToLobby)
        {
            Player local = Player.LocalPlayer;
            if (local != null) krakenReturnPos = GetTruePlayerWorldPos();

            if (!isKrakenArenaActive)
            {
                krakenOrigSkybox = RenderSettings.skybox;
                krakenOrigFogEnabled = RenderSettings.fog;
                krakenOrigFogColor = RenderSettings.fogColor;
                krakenOrigFogDensity = RenderSettings.fogDensity;
                krakenOrigAmbient = RenderSettings.ambientLight;
            }

            BuildKrakenArenaEnvironment();
            SpawnKrakenBossAndTentacles();

            // Set only after building, so the capture check above sees false on a first entry.
            isKrakenArenaActive = true;
            krakenFlashAlpha = 1.0f;

            // These overrides come after the capture above, which is what lets ExitKrakenArena
            // restore the saved values.
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogColor = new Color(0.14f, 0.04f, 0.05f);
            RenderSettings.fogDensity = 0.014f;
            RenderSettings.ambientLight = new Color(0.28f, 0.22f, 0.24f);

            if (local != null && local.Movement != null)
            {
                // The spawn point is 12 units toward -z from the centre, on the side opposite the
                // tentacles and body; teleport errors are swallowed so the fight still starts.
                try { local.Movement.Teleport(KRAKEN_ARENA_ORIGIN + new Vector3(0f, 1.8f, -12f), true); } catch { }
                try
                {
                    Rigidbody rb = local.GetComponent<Rigidbody>();
                    // Zeroing the velocity stops any momentum from before the teleport from
                    // carrying the player across the arena.
                    if (rb != null) { rb.linearVelocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
                }
                catch { }
            }

            // Sends event 26 with value 1 only when asked to and connected; when called with
            // false, the entry happens on this client alone.
            if (broadcastToLobby && IsMultiplayerConnected())
                BroadcastWorldEventState(26, KRAKEN_ARENA_ORIGIN, 1);

            ShowNotification("THE KRAKEN AWAKENS! Sever all 3 Tentacles — Body is IMMUNE!");
        }

        private static void ExitKrakenArena(bool victory)
        {
            // Cleared first, so any later DamageKrakenTarget or RegisterKrakenHarpoonHit call
            // returns at its guard.
            isKrakenArenaActive = false;
            isMasterSwordCutscene = false;
            krakenGrabbedPlayerId = -1;
            krakenRedPoolActive = false;
            if (krakenRedPoolObj != null) { Destroy(krakenRedPoolObj); krakenRedPoolObj = null; }

            if (krakenBeamLineObj != null) { Destroy(krakenBeamLineObj); krakenBeamLineObj = null; krakenBeamLine = null; }

            // Clean skybox meteors
            for (int m = 0; m < krakenSkyMeteors.Count; m++)
            {
                if (krakenSkyMeteors[m].Obj != null) Destroy(krakenSkyMeteors[m].Obj);
            }
            krakenSkyMeteors.Clear();

            // Clean spawned hazards
            for (int h = 0; h < krakenHazards.Count; h++)
            {
                if (krakenHazards[h].Obj != null) Destroy(krakenHazards[h].Obj);
                if (krakenHazards[h].Ring != null) Destroy(krakenHazards[h].Ring);
            }
            krakenHazards.Clear();

            // The body, the tentacles and the arena root are destroyed separately because none of
            // them is a child of another.
            if (krakenBossRoot != null) { Destroy(krakenBossRoot); krakenBossRoot = null; }
            for (int t = 0; t < 3; t++)
            {
                if (krakenTentacleRoots[t] != null) Destroy(krakenTentacleRoots[t].gameObject);
                krakenTentacleRoots[t] = null;
            }
            if (krakenArenaRoot != null) { Destroy(krakenArenaRoot); krakenArenaRoot = null; }

            // Show the sword back on the pedestal
            if (krakenPedestalSwordObj != null)
                krakenPedestalSwordObj.SetActive(true);

            RenderSettings.skybox = krakenOrigSkybox;
            RenderSettings.fog = krakenOrigFogEnabled;
            RenderSettings.fogColor = krakenOrigFogColor;
            RenderSettings.fogDensity = krakenOrigFogDensity;
            RenderSettings.ambientLight = krakenOrigAmbient;

            Player local = Player.LocalPlayer;
            // Lands 1.5 up and 3.5 toward -z from the pedestal when it exists, otherwise 2.5 above
            // the starter island's safe spot.
            Vector3 safe = krakenPedestalRoot != null
                ? krakenPedestalRoot.transform.position + new Vector3(0f, 1.5f, -3.5f)
                : GetStarterIslandSafePos() + Vector3.up * 2.5f;
            // Max keeps any longer protection that is already running and guarantees at least 5 s
            // after landing.
            respawnProtectionTimer = Mathf.Max(respawnProtectionTimer, 5f);
            if (local != null && local.Movement != null)
                try { local.Movement.Teleport(safe, true); } catch { }

            // Don't let old harpoons survive after the fight.
            if (harpoonFishCount > 0)
            {
                harpoonFishCount = 0;
                UnlockedCustomGuns.Remove("harpoon_fish");
                // If the harpoon was in hand, the player switches to the Master Sword when it is
                // unlocked, and otherwise an empty id is passed.
                if (EquippedCustomGunId == "harpoon_fish")
                    EnsurePlayerHasWeaponAndEquip(UnlockedCustomGuns.Contains("master_sword") ? "master_sword" : "");
            }

            if (victory)
            {
                // Rewards are given only on victory; any other exit still tears down and returns
                // the player. Money errors are swallowed so the profile is still saved.
                GunTokens += 3;
                PerkPoints += 2;
                try { MoneyManager.AddMoney(50000, Player.LocalPlayer); } catch { }
                SaveCurrentProfile();
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.95f);
                ShowNotification("KRAKEN SLAIN! +3 Gun Tokens, +2 Card Packs & +$50,000!");
            }
        }

        private static void SetKrakenPhase(int newPhase)
        {
            // Every phase change zeroes the phase timer and both beam timers, hides the beam, and
            // leaves 1.8 s before the next attack.
            krakenPhase = newPhase;
            krakenPhaseTimer = 0f;
            krakenAttackTimer = 1.8f;
            krakenBeamChargeTimer = 0f;
            krakenBeamFireTimer = 0f;
            if (krakenBeamLine != null) krakenBeamLine.enabled = false;

            if (newPhase == 1)
            {
                // Scans in index order for the first unsevered tentacle; for example, with
                // tentacle 0 severed it picks 1 and announces Tentacle #2. If all three are
                // severed, nothing is activated and the index stays as it was.
                for (int t = 0; t < 3; t++)
                {
                    if (!krakenTentacleSevered[t])
                    {
                        krakenActiveTentacle = t;
                        if (krakenTentacleRoots[t] != null) krakenTentacleRoots[t].gameObject.SetActive(true);
                        break;
                    }
                }
                if (krakenBossRoot != null) krakenBossRoot.transform.position = KRAKEN_ARENA_ORIGIN + new Vector3(0f, -1.5f, 38f);
                ShowNotification("KRAKEN PHASE 1: Tentacle #" + (krakenActiveTentacle + 1) + " surfaces!");
            }
            else if (newPhase == 2)
            {
                // Phase 2 sinks the body to 4 below the origin and pushes it back to z 40.
                if (krakenBossRoot != null) krakenBossRoot.transform.position = KRAKEN_ARENA_ORIGIN + new Vector3(0f, -4f, 40f);
                ShowNotification("KRAKEN PHASE 2: Watch out for hurled boulders, rocks & driftwood!");
            }
            else if (newPhase == 3)
            {
                // Moving the body to z 24 puts the front of its mantle (half-depth 6) near z 18,
                // inside the wall ring of radius 27, so the harpoon's sphere cast can reach it
                // without first striking an invisible wall.
                if (krakenBossRoot != null) krakenBossRoot.transform.position = KRAKEN_ARENA_ORIGIN + new Vector3(0f, -2.5f, 24f);
                SpawnKrakenRedPool();
                ShowNotification("KRAKEN PHASE 3: DEATH BEAM! Fish Harpoon Fish from the RED POOL & [RMB] throw (0/3)!");
            }
        }

        private static void SpawnKrakenRedPool()
        {
            // Any existing pool object is replaced, so calling this again still leaves a single
            // pool.
            krakenRedPoolActive = true;
            krakenRedPoolPos = KRAKEN_ARENA_ORIGIN + new Vector3(0f, -0.15f, 15.5f);
            if (krakenRedPoolObj != null) Destroy(krakenRedPoolObj);
            krakenRedPoolObj = new GameObject("Kraken_RedBiolumPool");
            krakenRedPoolObj.transform.position = krakenRedPoolPos;

            Material poolMat = CreateKrakenUrpMat(new Color(1f, 0.14f, 0.22f), new Color(1f, 0.18f, 0.26f) * 2.2f, 0.9f);
            GameObject pool = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            pool.transform.SetParent(krakenRedPoolObj.transform, false);
            // The collider is removed, so this 6.5-wide, 0.16-tall disc never blocks movement or
            // the harpoon's sphere cast.
            pool.transform.localScale = new Vector3(6.5f, 0.08f, 6.5f);
            Destroy(pool.GetComponent<Collider>());
            pool.GetComponent<Renderer>().material = poolMat;

            // A red point light with a range of 12 marks the pool.
            Light pLight = krakenRedPoolObj.AddComponent<Light>();
            pLight.type = LightType.Point;
            pLight.color = new Color(1f, 0.16f, 0.25f);
            pLight.range = 12f;
            pLight.intensity = 3.2f;
        }

        private static void GrantHarpoonFish()
        {
            // Each catch adds one throw; the unlock id is added only once, so repeated catches
            // don't duplicate it.
            harpoonFishCount++;
            if (!UnlockedCustomGuns.Contains("harpoon_fish"))
                UnlockedCustomGuns.Add("harpoon_fish");

            // Equip it right away.
            EnsurePlayerHasWeaponAndEquip("harpoon_fish");

            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.75f);
            ShowNotification("CAUGHT HARPOON FISH! (" + harpoonFishCount + " held) — Press [RMB] to fire at the Kraken!");
        }

        private static void TryFireMasterSwordBeam()
        {
            Player p = Player.LocalPlayer;
            // The HP rule below needs the local player's vitals, so without them nothing happens.
            if (p == null || p.Vitals == null) return;

            // Full HP only.
            if (p.Vitals.HealthPercent < 0.99f)
            {
                // Anything under 99% counts as not full; a refused press still sets a 0.4 s
                // cooldown, plays a dry click and shows the reason.
                standaloneFireCooldown = 0.4f;
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLowAmmoClickClip(), 0.6f);
                ShowNotification("MASTER SWORD: Sword Beam requires Full HP!");
                return;
            }

            standaloneFireCooldown = 0.55f;
            // The special swing lasts 0.3 s, less than the 0.55 s cooldown before the next shot.
            scimitarSwingTimer = 0f; scimitarSwingDur = 0.3f; scimitarSwingIsSpec = true;

            Camera cam = GetPlayerCamera();
            if (cam != null)
            {
                // Prefers the rig's muzzle point so the beam leaves from the sword; otherwise it
                // spawns 0.9 units ahead of the camera.
                Vector3 spawnPos = standaloneRig != null && standaloneRig.MuzzleFlash != null
                    ? standaloneRig.MuzzleFlash.position
                    : cam.transform.position + cam.transform.forward * 0.9f;

                KeybladeMagicOrbProjectile.Spawn(
                    spawnPos,
                    cam.transform.forward,
                    true,
                    78);

                ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetEnergySwordSlashClip(), 0.65f);
            }
        }

        private static void TryThrowHarpoonFish()
        {
            // With none left, only the reminder is shown and no cooldown is set.
            if (harpoonFishCount <= 0)
            {
                ShowNotification("No Harpoon Fish left! Fish in the Red Bioluminescent Pool!");
                return;
            }

            // The fish is spent before the camera check and before aiming, so a miss or a throw
            // outside phase 3 still uses it up.
            standaloneFireCooldown = 0.55f;
            harpoonFishCount--;

            Camera cam = GetPlayerCamera();
            if (cam != null)
            {
                ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetHookshotFireClip(), 0.75f);
                Vector3 start = cam.transform.position + cam.transform.forward * 0.8f;
                // The red cube is only the visible harpoon; whether it hits is decided by the
                // sphere cast below, not by this object.
                Spawn3DFxPart(PrimitiveType.Cube,
                              start, cam.transform.rotation,
                              new Vector3(0.18f, 0.18f, 0.75f),
                              new Color(1f, 0.25f, 0.32f), 0.75f,
                              cam.transform.forward * 48f);

                // Direct hit check; a hit only counts while Phase 3 is active.
                RaycastHit hit;
                // Sweeps a sphere of radius 1.4 out to 85 units over every layer, triggers
                // included; only the first collider struck is checked, and any part under a
                // KrakenTarget, body or tentacle, qualifies.
                if (Physics.SphereCast(cam.transform.position, 1.4f, cam.transform.forward, out hit, 85f,
                                       ~0, QueryTriggerInteraction.Collide))
                {
                    KrakenTarget kt = hit.collider.GetComponentInParent<KrakenTarget>();
                    if (kt != null && isKrakenArenaActive && krakenPhase == 3)
                        RegisterKrakenHarpoonHit(hit.point, false);
                }
            }

            // When the last fish is thrown, the harpoon unlock is removed.
            if (harpoonFishCount <= 0)
            {
                UnlockedCustomGuns.Remove("harpoon_fish");
                // Fall back to the Master Sword if it is unlocked.
                if (UnlockedCustomGuns.Contains("master_sword"))
                    EnsurePlayerHasWeaponAndEquip("master_sword");
            }
        }

        private static void RegisterKrakenHarpoonHit(Vector3 hitPos, bool fromRemote)
        {
            // Hits that arrive late or are relayed outside phase 3 are ignored.
            if (!isKrakenArenaActive || krakenPhase != 3) return;
            krakenHarpoonHits++;
            krakenPainTimer = 1.6f;

            // Event 29 carries the running hit count; relayed hits are not sent back out.
            if (!fromRemote && IsMultiplayerConnected())
                BroadcastWorldEventState(29, hitPos, krakenHarpoonHits);

            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLeviathanRoarClip(), 0.45f);
            // 999 is only a display value; the body has no HP, and progress is measured by the hit
            // count.
            try { PlayerUI.AddDamageNumber(hitPos, 999, true); } catch { }

            // Hits 1 and 2 show a progress notice; the third sends event 30 to other clients
            // before this client exits with victory.
            if (krakenHarpoonHits >= 3)
            {
                if (!fromRemote && IsMultiplayerConnected())
                    BroadcastWorldEventState(30, Vector3.zero, 1);
                ExitKrakenArena(true);
            }
            else
                ShowNotification("DIRECT HARPOON HIT! (" + krakenHarpoonHits + "/3 Harpoon Fish)");
        }

        private static void DamageKrakenTarget(KrakenTarget kt, int dmg, Vector3 hitPos, bool fromRemote = false)
        {
            if (!isKrakenArenaActive || kt == null) return;

            // Body = IMMUNE (no HP bar effect)
            if (kt.TentacleIndex < 0)
            {
                try { PlayerUI.AddDamageNumber(hitPos, 0, false); } catch { }
                // The immunity hint changes with the phase: harpoons in phase 3, the sword
                // otherwise.
                ShowNotification(krakenPhase == 3
                    ? "IMMUNE! Throw [RMB] Harpoon Fish from the Red Pool!"
                    : "KRAKEN BODY IMMUNE! Sever Tentacles with the Master Sword!");
                return;
            }

            int ti = kt.TentacleIndex;
            // A hit with an out-of-range index or on an already-severed tentacle is ignored.
            if (ti < 0 || ti >= 3 || krakenTentacleSevered[ti]) return;
            if (krakenPhase != 1) return; // only vulnerable in phase 1

            // Only the Master Sword damages tentacles (remote hits skip this check).
            if (!fromRemote)
            {
                if (EquippedCustomGunId != "master_sword")
                {
                    try { PlayerUI.AddDamageNumber(hitPos, 0, false); } catch { }
                    ShowNotification("TENTACLE IMMUNE! Only the Master Sword can damage Tentacles!");
                    return;
                }
            }

            // Vulnerability multiplies the damage by 1.5 and rounds it: 30 becomes 45, so a 450-HP
            // tentacle falls in 10 boosted hits instead of 15; HP is clamped at 0.
            int dealt = krakenVulnTimer > 0f ? Mathf.RoundToInt(dmg * 1.5f) : dmg;
            krakenTentacleHp[ti] = Mathf.Max(0f, krakenTentacleHp[ti] - dealt);
            try { PlayerUI.AddDamageNumber(hitPos, dealt, krakenVulnTimer > 0f); } catch { }

            // Being grabbed: tentacle releases after 60 damage is dealt
            if (krakenGrabbedPlayerId >= 0)
            {
                // Counts the amount after the boost; two 40-damage hits reach 80 and release the
                // player, while one 40 under vulnerability becomes 60 and releases at once.
                krakenGrabReleaseDmg += dealt;
                if (krakenGrabReleaseDmg >= 60f)
                {
                    krakenGrabbedPlayerId = -1;
                    krakenGrabReleaseDmg = 0f;
                    ShowNotification("TENTACLE RELEASED THE GRABBED PLAYER!");
                }
            }

            // Reaching 0 HP severs the tentacle, and the guard in SeverKrakenTentacle stops it
            // from counting twice.
            if (krakenTentacleHp[ti] <= 0f)
                SeverKrakenTentacle(ti, false);
        }

        private static void SeverKrakenTentacle(int ti, bool fromRemote)
        {
            // This guard makes severing happen once per tentacle, so a local kill and a relayed
            // event 28 for the same tentacle count only once.
            if (ti < 0 || ti >= 3 || krakenTentacleSevered[ti]) return;
            krakenTentacleSevered[ti] = true;
            krakenTentaclesSevered++;
            krakenPainTimer = 2.5f;
            // A sever always frees any grabbed player.
            krakenGrabbedPlayerId = -1;

            if (krakenTentacleRoots[ti] != null) krakenTentacleRoots[ti].gameObject.SetActive(false);
            // Event 28 carries the severed tentacle's index as its value.
            if (!fromRemote && IsMultiplayerConnected())
                BroadcastWorldEventState(28, Vector3.zero, ti);

            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLeviathanRoarClip(), 0.55f);
            ShowNotification("TENTACLE SEVERED! (" + krakenTentaclesSevered + "/3)");

            // Every sever ends phase 1: the first and second go to phase 2, and the third goes to
            // phase 3 with the red pool.
            if (krakenTentaclesSevered >= 3) SetKrakenPhase(3);
            else SetKrakenPhase(2);
        }
    }
}

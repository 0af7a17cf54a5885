/*
 * Runs the per-frame scuba kit logic, a world time-freeze toggle and a noclip gate for the local
 * player's movement, plus helpers that clamp the drivable boat's physics, restore above-water fog
 * and build cached low-poly seabed meshes. UpdateScubaKit is the hub: it hides a cached menu label
 * during gameplay, manages fog, attaches or hides the wearable scuba model, and rewrites private
 * PlayerMovement fields by reflection for water damage and vertical swimming. It then either
 * resets all scuba state and returns, or applies underwater fog, a headlamp, breathing audio,
 * health holding and oxygen drain. Fog values captured on the first underwater frame are shared
 * with RestoreCleanAboveWaterFog, which reads them on surfacing or unequipping. ToggleTimeFreeze
 * records what it freezes in static lists so the resume branch can put each object back as
 * recorded.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using BepInEx;
using FishNet.Object;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;
using UnityEngine.AI;
using System.Net.Sockets;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        /// <summary>
        /// When true, NoclipSkipPlayerMovementPrefix gates the local player's movement, and the
        /// scuba swim controls in UpdateScubaKit are not applied.
        /// </summary>
        public static bool debugNoclipMode = false;


        // Scuba kit — oxygen only drains while the player is submerged.
        private static readonly List<FrozenRbState> frozenRbs = new List<FrozenRbState>();
        /// <summary>
        /// frozenAnims and frozenAnimSpeeds are parallel lists: index i of one belongs to index i
        /// of the other, so they are always added to and cleared together.
        /// </summary>
        private static readonly List<Animator> frozenAnims = new List<Animator>();
        private static readonly List<float> frozenAnimSpeeds = new List<float>();
        /// <summary>
        /// Holds only systems that were playing when frozen, so resuming never starts one that was
        /// already stopped.
        /// </summary>
        private static readonly List<ParticleSystem> frozenParticles = new List<ParticleSystem>();
        /// <summary>
        /// Holds only agents that were moving when frozen, so resuming never restarts an agent that
        /// was already stopped.
        /// </summary>
        private static readonly List<NavMeshAgent> frozenAgents = new List<NavMeshAgent>();

        /// <summary>
        /// First positive water damage value read from PlayerMovement; -1 means none has been
        /// captured yet.
        /// </summary>
        private static int scubaSavedWaterDmg = -1;
        /// <summary>
        /// Counts down while breathing underwater; a breath sound plays each time it reaches zero.
        /// </summary>
        private static float scubaBreathTimer = 0f;

        /// <summary>
        /// Counted as part of the player by IsPlayerHierarchy, so time freeze leaves it running.
        /// </summary>
        private static GameObject fpKatanaRig = null;
        /// <summary>
        /// Wearable model parented to the player's movement transform; it is destroyed and rebuilt
        /// only when the flipper state changes, and is otherwise just hidden or shown.
        /// </summary>
        private static GameObject wearableScubaRoot = null;
        private static bool wearableScubaHasFlippers = false;
        /// <summary>
        /// Last in-water state seen while flippers were worn; each change triggers
        /// ApplyRoguelikeModifiers once.
        /// </summary>
        private static bool lastFlipperInWater = false;
        /// <summary>
        /// Set fully transparent when underwater effects are disabled for debugging.
        /// </summary>
        private static UnityEngine.UI.RawImage scubaUnderwaterWashImg = null;

        /// <summary>
        /// Instance ID of the last boat whose fields were clamped; 0 before any boat is seen. Only
        /// a different ID triggers the reflection work again.
        /// </summary>
        private static int lastStabilizedBoatId = 0;
        /// <summary>
        /// Ceiling for the boat's bounciness field: higher values are lowered to this.
        /// </summary>
        private const float RoguelikeDrivableBoatBouncinessCap = 0.08f;
        /// <summary>
        /// Used as a floor: above-water linear damping below this value is raised to it.
        /// </summary>
        private const float RoguelikeDrivableBoatLinearDampAboveWaterCap = 1.25f;

        /// <summary>
        /// The seabed material and meshes are built lazily on first use and then shared.
        /// </summary>
        private static Material cachedSeabedVertexColorMat = null;
        private static Mesh cachedLowPolyCubeMesh = null;
        private static Mesh cachedLowPolyPrismMesh = null;
        private static Mesh cachedLowPolyRockMesh = null;
        private static Mesh cachedLowPolyShellMesh = null;


        /// <summary>
        /// True while the fog settings from before the current dive are held; cleared once they are
        /// written back.
        /// </summary>
        private static bool leviathanSavedFog = false;
        /// <summary>
        /// Only updated when the current mode is not Linear, so it never records the Linear mode
        /// set for underwater.
        /// </summary>
        private static FogMode leviathanOrigFogMode;
        private static float leviathanOrigFogStart;
        private static float leviathanOrigFogEnd;
        private static float leviathanOrigFogDensity;

        /// <summary>
        /// Spot light parented to the player camera, created on the first underwater frame and
        /// enabled only while underwater.
        /// </summary>
        private static Light scubaHeadlampLight = null;

        /// <summary>
        /// When true, UpdateScubaKit switches off fog, the game's underwater image and the wash
        /// overlay every frame.
        /// </summary>
        private static bool debugDisableUnderwaterFx = false;

        /// <summary>
        /// Disabled once a gameplay scene is active.
        /// </summary>
        private static TextMeshProUGUI cachedMainMenuVersionTmp = null;

        /// <summary>
        /// Returns false only when noclip is on and the instance is the local player's movement
        /// component; with noclip off, no local player, or any other PlayerMovement it returns
        /// true.
        /// </summary>
        public static bool NoclipSkipPlayerMovementPrefix(PlayerMovement __instance) {
            if (!debugNoclipMode) return true;
            Player lp = Player.LocalPlayer;
            if (lp != null && __instance == lp.Movement) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false while time is frozen and true otherwise.
        /// </summary>
        public static bool TimeFreezeSkipPrefix() {
            return !isTimeFrozen;
        }

        /// <summary>
        /// Reports whether t is, or is nested under, the local player root, its movement object,
        /// the player camera or the first-person katana rig; a null transform gives false. Time
        /// freeze uses this to skip everything belonging to the player.
        /// </summary>
        private static bool IsPlayerHierarchy(Transform t) {
            if (t == null) return false;
            Player lp = Player.LocalPlayer;
            if (lp != null) {
                if (t == lp.transform || t.IsChildOf(lp.transform)) return true;
                if (lp.Movement != null) {
                    if (t == lp.Movement.transform || t.IsChildOf(lp.Movement.transform)) return true;
                }
            }
            Camera cam = GetPlayerCamera();
            if (cam != null) {
                if (t == cam.transform || t.IsChildOf(cam.transform)) return true;
            }
            if (fpKatanaRig != null) {
                if (t == fpKatanaRig.transform || t.IsChildOf(fpKatanaRig.transform)) return true;
            }
            return false;
        }

        /// <summary>
        /// Flips isTimeFrozen and then freezes or restores. Freezing clears every record list
        /// first, so entries from an earlier freeze are never restored again.
        /// </summary>
        public static void ToggleTimeFreeze()
        {
            isTimeFrozen = !isTimeFrozen;
            if (isTimeFrozen) {
                frozenRbs.Clear();
                frozenAnims.Clear();
                frozenAnimSpeeds.Clear();
                frozenParticles.Clear();
                frozenAgents.Clear();
                // Every active rigidbody outside the player hierarchy is recorded, including
                // already kinematic ones, but only dynamic ones are changed. Example: a crate
                // falling at (0,-4,0) is stored with wasKin false and that velocity, then stopped
                // and made kinematic.
                foreach (Rigidbody rb in UnityEngine.Object.FindObjectsOfType<Rigidbody>()) {
                    if (rb == null || !rb.gameObject.activeInHierarchy || IsPlayerHierarchy(rb.transform)) continue;
                    frozenRbs.Add(new FrozenRbState { rb = rb, wasKin = rb.isKinematic, vel = rb.linearVelocity, angVel = rb.angularVelocity });
                    // Velocities are zeroed while the body is still dynamic, then isKinematic
                    // stops physics from moving it.
                    if (!rb.isKinematic) {
                        rb.linearVelocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                        rb.isKinematic = true;
                    }
                }
                // The speed is stored before being set to 0, so an animator running at 1.5 gets
                // 1.5 back rather than a default.
                foreach (Animator anim in UnityEngine.Object.FindObjectsOfType<Animator>()) {
                    if (anim == null || !anim.gameObject.activeInHierarchy || IsPlayerHierarchy(anim.transform)) continue;
                    frozenAnims.Add(anim);
                    frozenAnimSpeeds.Add(anim.speed);
                    anim.speed = 0f;
                }
                foreach (ParticleSystem ps in UnityEngine.Object.FindObjectsOfType<ParticleSystem>()) {
                    if (ps == null || !ps.gameObject.activeInHierarchy || IsPlayerHierarchy(ps.transform)) continue;
                    // Pause(true) also pauses child systems; only systems that were playing are
                    // recorded.
                    if (ps.isPlaying) {
                        ps.Pause(true);
                        frozenParticles.Add(ps);
                    }
                }
                foreach (NavMeshAgent agent in UnityEngine.Object.FindObjectsOfType<NavMeshAgent>()) {
                    // isStopped is only touched on agents that are on a navmesh, both here and
                    // when resuming.
                    if (agent == null || !agent.gameObject.activeInHierarchy || !agent.isOnNavMesh || IsPlayerHierarchy(agent.transform)) continue;
                    if (!agent.isStopped) {
                        agent.isStopped = true;
                        frozenAgents.Add(agent);
                    }
                }
                ShowNotification("[II] TIME FROZEN — Everything frozen except you! (Press [P] to Resume)");
            } else {
                // On resume the kinematic flag is restored first; velocities are written back only
                // to bodies that were dynamic before the freeze, since kinematic ones were left
                // untouched. Destroyed objects compare equal to null and are skipped.
                for (int i = 0; i < frozenRbs.Count; i++) {
                    FrozenRbState st = frozenRbs[i];
                    if (st.rb != null) {
                        st.rb.isKinematic = st.wasKin;
                        if (!st.wasKin) {
                            st.rb.linearVelocity = st.vel;
                            st.rb.angularVelocity = st.angVel;
                        }
                    }
                }
                frozenRbs.Clear();
                for (int i = 0; i < frozenAnims.Count; i++) {
                    // The same index i reads the matching saved speed from the parallel list.
                    if (frozenAnims[i] != null) frozenAnims[i].speed = frozenAnimSpeeds[i];
                }
                frozenAnims.Clear();
                frozenAnimSpeeds.Clear();
                for (int i = 0; i < frozenParticles.Count; i++) {
                    if (frozenParticles[i] != null) frozenParticles[i].Play(true);
                }
                frozenParticles.Clear();
                for (int i = 0; i < frozenAgents.Count; i++) {
                    // An agent that left the navmesh during the freeze stays stopped.
                    if (frozenAgents[i] != null && frozenAgents[i].isOnNavMesh) frozenAgents[i].isStopped = false;
                }
                frozenAgents.Clear();
                ShowNotification("[>] TIME RESUMED!");
            }
        }

        /// <summary>
        /// Clamps two private Boat fields by reflection, once per boat instance: bounciness is
        /// lowered to at most 0.08 and above-water linear damping is raised to at least 1.25. Since
        /// the check is keyed on instance ID, a different boat object is clamped again, but later
        /// changes to the same boat are not repeated. Any exception is swallowed.
        /// </summary>
        private static void StabilizeDrivableBoat(float dt) {
            try {
                Boat pb = BoatManager.Boat;
                if (pb == null || !pb.gameObject.activeInHierarchy) return;
                int bid = pb.GetInstanceID();
                if (bid != lastStabilizedBoatId) {
                    lastStabilizedBoatId = bid;
                    FieldInfo fBoun = typeof(Boat).GetField("_boatBounciness", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // The float pattern skips the write if the field holds another type. Example:
                    // 0.3 becomes 0.08, while 0.05 is kept.
                    if (fBoun != null && fBoun.GetValue(pb) is float cb) {
                        if (cb > RoguelikeDrivableBoatBouncinessCap) fBoun.SetValue(pb, RoguelikeDrivableBoatBouncinessCap);
                    }

                    FieldInfo fLin = typeof(Boat).GetField("_linearDampAboveWater", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // Example: 0.5 becomes 1.25, while 2.0 is kept.
                    if (fLin != null && fLin.GetValue(pb) is float clin) {
                        if (clin < RoguelikeDrivableBoatLinearDampAboveWaterCap) fLin.SetValue(pb, RoguelikeDrivableBoatLinearDampAboveWaterCap);
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Writes the fog captured before diving back into RenderSettings with fallbacks, then
        /// clears the game's fog and underwater state, but only when no storm or meteor shower is
        /// active, the storm restore lerp is at most 0.01 and the camera is above water. Each step
        /// has its own try, so one failure does not stop the rest.
        /// </summary>
        private static void RestoreCleanAboveWaterFog() {
            try {
                // Linear is the underwater mode, so a captured Linear value is replaced by
                // ExponentialSquared.
                RenderSettings.fogMode = leviathanOrigFogMode != FogMode.Linear ? leviathanOrigFogMode : FogMode.ExponentialSquared;
                // A start of 0 or below becomes 0, and an end of 100 or less becomes 300. Example:
                // a captured end of 60 gives 300, while 500 stays 500.
                RenderSettings.fogStartDistance = leviathanOrigFogStart > 0f ? leviathanOrigFogStart : 0f;
                RenderSettings.fogEndDistance = leviathanOrigFogEnd > 100f ? leviathanOrigFogEnd : 300f;

                if (!isStormyNightActive && !isMeteorShowerActive && stormRestoreLerp <= 0.01f && !IsPlayerCameraUnderwater()) {
                    try { ShaderManager.SetFog(FogState.NoFog); } catch { }
                    try {
                        FieldInfo ffd = typeof(ShaderManager).GetField("_defaultFogDensity", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        // The game's default density is applied only when it lies in [0, 0.05);
                        // otherwise fogDensity keeps its current value.
                        if (ffd != null && ffd.GetValue(null) is float fdens && fdens >= 0f && fdens < 0.05f) RenderSettings.fogDensity = fdens;
                    } catch { }
                    try { CanvasManager.ToggleUnderwaterImage(false); } catch { }
                    try {
                        WaterManager wmgr = UnityEngine.Object.FindObjectOfType<WaterManager>();
                        if (wmgr != null) {
                            // The method is looked up by name and called with false for each
                            // parameter when it has one or two, on the instance or statically as
                            // it requires; any other parameter count is ignored.
                            MethodInfo mTp = typeof(WaterManager).GetMethod("TogglePlayerUnderwater", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                            if (mTp != null) {
                                var ps = mTp.GetParameters();
                                if (ps.Length == 2) mTp.Invoke(mTp.IsStatic ? null : wmgr, new object[] { false, false });
                                else if (ps.Length == 1) mTp.Invoke(mTp.IsStatic ? null : wmgr, new object[] { false });
                            }
                        }
                    } catch { }
                }
            } catch { }
        }

        /// <summary>
        /// Runs each frame with the current player, which may be null, and the frame delta. The
        /// water damage restore runs for any player with movement, kit or not, before the early
        /// return; only after the !scuba return does the code rely on pCur being non-null.
        /// </summary>
        private static void UpdateScubaKit(Player pCur, float dt) {
            if (cachedMainMenuVersionTmp != null && cachedMainMenuVersionTmp.enabled && IsInGameplayScene()) {
                cachedMainMenuVersionTmp.enabled = false;
            }

            if (debugDisableUnderwaterFx) {
                RenderSettings.fog = false;
                try { ShaderManager.SetFog(FogState.NoFog); } catch { }
                try { CanvasManager.ToggleUnderwaterImage(false); } catch { }
                if (scubaUnderwaterWashImg != null) scubaUnderwaterWashImg.color = Color.clear;
            } else if (!IsPlayerCameraUnderwater()) {
                // Above water, clean fog is forced when a Linear mode is left over from diving, or
                // when respawn protection is above 4.5 with no storm or meteor shower.
                // RestoreCleanAboveWaterFog still applies its own checks.
                if (RenderSettings.fogMode == FogMode.Linear || (respawnProtectionTimer > 4.5f && !isStormyNightActive && !isMeteorShowerActive)) {
                    RestoreCleanAboveWaterFog();
                }
            }

            if (pCur != null) {
                // The ambient underwater ecosystem updates for any non-null player, whether or not
                // the kit is worn.
                UpdateAmbientUnderwaterEcosystem(GetTruePlayerWorldPos(), IsPlayerCameraUnderwater());
            }

            bool kitEquipped = IsWearingScubaKit();
            // Kit worn, player present and not dead; every later kit behaviour depends on this
            // flag.
            bool scuba = kitEquipped && pCur != null && !IsPlayerDead(pCur);
            float maxO2 = GetScubaMaxOxygen();

            // Prefers the movement component's transform, falls back to the player root, and is
            // null without a player.
            Transform pmove = pCur != null && pCur.Movement != null ? pCur.Movement.transform : (pCur != null ? pCur.transform : null);

            if (scuba && pmove != null) {
                // Tier 3 or higher of scuba_kit adds flippers; a change in that state destroys the
                // model so the next block rebuilds it with or without them.
                bool flippersNow = GetGunTier("scuba_kit") >= 3;
                if (wearableScubaRoot != null && wearableScubaHasFlippers != flippersNow) {
                    UnityEngine.Object.Destroy(wearableScubaRoot);
                    wearableScubaRoot = null;
                }
                if (wearableScubaRoot == null) {
                    wearableScubaHasFlippers = flippersNow;
                    wearableScubaRoot = CustomWeaponModels.BuildWearableScubaModel(pmove, false, flippersNow);
                    if (wearableScubaRoot != null) {
                        // Places the model about 1.48 units up and slightly behind the movement
                        // transform's origin.
                        wearableScubaRoot.transform.localPosition = new Vector3(0f, 1.48f, -0.04f);
                        wearableScubaRoot.transform.localRotation = Quaternion.identity;
                    }
                } else if (wearableScubaRoot.transform.parent != pmove) {
                    wearableScubaRoot.transform.SetParent(pmove, false);
                    wearableScubaRoot.transform.localPosition = new Vector3(0f, 1.48f, -0.04f);
                    wearableScubaRoot.transform.localRotation = Quaternion.identity;
                }
                if (wearableScubaRoot != null) {
                    if (!wearableScubaRoot.activeSelf) wearableScubaRoot.SetActive(true);
                    Transform helmTf = wearableScubaRoot.transform.Find("Reelbound_ScubaHelmet");
                    // The helmet child is shown only in third-person mode, and is toggled only
                    // when its state differs.
                    if (helmTf != null && helmTf.gameObject.activeSelf != debugThirdPersonMode) helmTf.gameObject.SetActive(debugThirdPersonMode);
                }
            } else if (wearableScubaRoot != null && wearableScubaRoot.activeSelf) {
                wearableScubaRoot.SetActive(false);
            }

            // Every field is looked up by its private name. A missing field makes its step a
            // no-op, and any exception silently ends the whole block.
            try {
                if (pCur != null && pCur.Movement != null) {
                    PlayerMovement mov = pCur.Movement;
                    BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    FieldInfo fDmgW = typeof(PlayerMovement).GetField("_damageFromWater", bf);
                    FieldInfo fTimeUW = typeof(PlayerMovement).GetField("_timeWentUnderWater", bf);
                    FieldInfo fTimeDmg = typeof(PlayerMovement).GetField("_timeOfLastDamage", bf);
                    FieldInfo fJumpInWater = typeof(PlayerMovement).GetField("_swimJumpCount", bf);
                    FieldInfo fRig = typeof(PlayerMovement).GetField("_rig", bf);
                    FieldInfo fCurVel = typeof(PlayerMovement).GetField("_curVel", bf);

                    if (fDmgW != null) {
                        // Keeps water damage from staying at zero: the first positive value is
                        // remembered, and any value of 0 or below is reset to it, or to 10 if none
                        // was seen. Example: 15 is captured, a later 0 becomes 15 again.
                        int curDmg = (int)fDmgW.GetValue(mov);
                        if (scubaSavedWaterDmg < 0 && curDmg > 0) scubaSavedWaterDmg = curDmg;
                        if (curDmg <= 0) fDmgW.SetValue(mov, scubaSavedWaterDmg > 0 ? scubaSavedWaterDmg : 10);
                    }

                    if (scuba) {
                        // The swim jump count is reset to 0 every frame while the kit is worn.
                        if (fJumpInWater != null) fJumpInWater.SetValue(mov, 0);
                        // While oxygen remains, the underwater start time and last damage time are
                        // stamped with now every frame, so any interval measured from them stays
                        // near zero.
                        if (scubaOxygen > 0f) {
                            if (fTimeUW != null) fTimeUW.SetValue(mov, Time.time);
                            if (fTimeDmg != null) fTimeDmg.SetValue(mov, Time.time);
                        }

                        // Counts as underwater when the camera is under, or a point 0.25 above the
                        // movement position is under water.
                        bool playerUnderwaterNow = IsPlayerCameraUnderwater() || WaterManager.IsUnderWater(mov.transform.position + Vector3.up * 0.25f);
                        // Swim control is skipped while the top, vending, buffs or debug menu is
                        // open, or noclip is on.
                        if (playerUnderwaterNow && !IsTopMenuOpen && !IsVendingOpen && !IsBuffsOverlayOpen && !IsDebugMenuOpen && !debugNoclipMode) {
                            // Both the Input System keyboard and the legacy Input API are read,
                            // and either one can report the key.
                            bool upPressed = (Keyboard.current != null && Keyboard.current.spaceKey.isPressed) || Input.GetKey(KeyCode.Space);
                            bool downPressed = (Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed)) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                            // Uses the rigidbody held in the private _rig field, or the component
                            // on the movement object if that is null.
                            Rigidbody prig = fRig != null ? (fRig.GetValue(mov) as Rigidbody) : null;
                            if (prig == null) prig = mov.GetComponent<Rigidbody>();
                            if (prig != null) {
                                float waterY = 0f;
                                // If the height lookup throws, waterY stays 0.
                                try { waterY = WaterManager.GetWaterHeight(mov.transform.position); } catch { }
                                // Example: the base speed is 5.4; with tier 3 flippers it is 5.4 ×
                                // 1.4 = 7.56.
                                float swimSpeed = 5.4f * (GetGunTier("scuba_kit") >= 3 ? 1.4f : 1f);
                                Vector3 vel = prig.linearVelocity;
                                bool changed = false;
                                // Space alone rises only while more than 0.1 below the surface, so
                                // it stops short of it. Shift alone sinks. Both or neither, with
                                // the camera underwater, eases vertical speed towards 0: at 60
                                // fps, 12 × 0.0167 ≈ 0.2 removes about a fifth of it per frame,
                                // and at a delta of 1/12 s or more Lerp snaps it to 0.
                                if (upPressed && !downPressed) {
                                    if (mov.transform.position.y < waterY - 0.1f) {
                                        vel.y = swimSpeed;
                                        changed = true;
                                    }
                                } else if (downPressed && !upPressed) {
                                    vel.y = -swimSpeed;
                                    changed = true;
                                } else if (IsPlayerCameraUnderwater()) {
                                    vel.y = Mathf.Lerp(vel.y, 0f, 12.0f * dt);
                                    changed = true;
                                }
                                if (changed) {
                                    prig.linearVelocity = vel;
                                    // The y of the private _curVel is set to the same value,
                                    // keeping it in step with the rigidbody.
                                    if (fCurVel != null) {
                                        Vector3 cv = (Vector3)fCurVel.GetValue(mov);
                                        cv.y = vel.y;
                                        fCurVel.SetValue(mov, cv);
                                    }
                                }
                            }
                        }
                    }
                }
            } catch { }

            // Oxygen is clamped to [0, maxO2], so a lowered maximum also cuts current oxygen.
            scubaOxygen = Mathf.Clamp(scubaOxygen, 0f, maxO2);
            // Screen effects need the kit, first-person view and no top, vending or debug menu.
            bool scubaScreenFxEligible = scuba && !debugThirdPersonMode && !IsTopMenuOpen && !IsVendingOpen && !IsDebugMenuOpen;

            // Without the kit, every piece of scuba state is reset so the next dive starts fresh:
            // no safe HP baseline, no pending breath, helmet overlay off, pre-dive fog written
            // back if held, headlamp off, and modifiers rerun once if flippers had been in water.
            if (!scuba) {
                scubaIsUnderwater = false;
                scubaLastSafeHp = -1;
                scubaBreathTimer = 0f;
                UpdateScubaHelmetBackgroundOverlay(false, false);
                if (leviathanSavedFog) {
                    leviathanSavedFog = false;
                    RestoreCleanAboveWaterFog();
                }
                if (scubaHeadlampLight != null) scubaHeadlampLight.enabled = false;

                if (lastFlipperInWater) {
                    lastFlipperInWater = false;
                    if (mpInstance != null) mpInstance.ApplyRoguelikeModifiers();
                }

                return;
            }

            scubaIsUnderwater = IsPlayerCameraUnderwater();
            // This check uses the player root position, while the swim code uses the movement
            // transform.
            bool isPhysicallyInWaterForFlipper = scubaIsUnderwater || WaterManager.IsUnderWater(pCur.transform.position + Vector3.up * 0.25f);
            // Modifiers are reapplied only on an in-water or out-of-water change, and only at tier
            // 3 or higher.
            if (GetGunTier("scuba_kit") >= 3 && isPhysicallyInWaterForFlipper != lastFlipperInWater) {
                lastFlipperInWater = isPhysicallyInWaterForFlipper;
                if (mpInstance != null) mpInstance.ApplyRoguelikeModifiers();
            }

            if (scubaIsUnderwater) {
                // The original fog is captured once per dive; the flag stays set until surfacing,
                // so later frames never record the underwater values.
                if (!leviathanSavedFog) {
                    if (RenderSettings.fogMode != FogMode.Linear) leviathanOrigFogMode = RenderSettings.fogMode;
                    leviathanOrigFogStart = RenderSettings.fogStartDistance;
                    leviathanOrigFogEnd = RenderSettings.fogEndDistance;
                    leviathanOrigFogDensity = RenderSettings.fogDensity;
                    leviathanSavedFog = true;
                }
                // Linear fog begins at 24 units and is full at 88; linear mode does not use the
                // density set alongside.
                RenderSettings.fogMode = FogMode.Linear;
                RenderSettings.fogStartDistance = 24f;
                RenderSettings.fogEndDistance = 88f;
                RenderSettings.fogDensity = 0.008f;

                Camera pcamH = GetPlayerCamera();
                if (pcamH != null) {
                    // The headlamp is created once, 0.12 above and 0.25 in front of the camera, as
                    // a wide pale blue spot light.
                    if (scubaHeadlampLight == null) {
                        GameObject hlGameObj = new GameObject("Reelbound_ScubaHeadlamp");
                        hlGameObj.transform.SetParent(pcamH.transform, false);
                        hlGameObj.transform.localPosition = new Vector3(0f, 0.12f, 0.25f);
                        hlGameObj.transform.localRotation = Quaternion.identity;
                        scubaHeadlampLight = hlGameObj.AddComponent<Light>();
                        scubaHeadlampLight.type = LightType.Spot;
                        scubaHeadlampLight.color = new Color(0.78f, 0.96f, 1f);
                        scubaHeadlampLight.range = 65f;
                        scubaHeadlampLight.spotAngle = 88f;
                        scubaHeadlampLight.intensity = 3.2f;
                    }
                    // If the camera was replaced, the existing lamp is moved under the new one.
                    if (scubaHeadlampLight.transform.parent != pcamH.transform) {
                        scubaHeadlampLight.transform.SetParent(pcamH.transform, false);
                        scubaHeadlampLight.transform.localPosition = new Vector3(0f, 0.12f, 0.25f);
                        scubaHeadlampLight.transform.localRotation = Quaternion.identity;
                    }
                    scubaHeadlampLight.enabled = true;
                }
            } else {
                if (leviathanSavedFog) {
                    leviathanSavedFog = false;
                    RestoreCleanAboveWaterFog();
                }
                if (scubaHeadlampLight != null) scubaHeadlampLight.enabled = false;
            }

            if (scubaIsUnderwater) {
                if (scubaOxygen > 0f) {
                    scubaBreathTimer -= dt;
                    if (scubaBreathTimer <= 0f) {
                        // Plays every 3.35 seconds while oxygen lasts; because the timer starts at
                        // 0, the first breath plays on the first underwater frame.
                        scubaBreathTimer = 3.35f;
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetScubaBreathClip(), 0.56f);
                    }

                    try {
                        // While oxygen remains, health is held at its recent high: the first
                        // reading sets the baseline, a drop is written back to it, and a rise
                        // becomes the new baseline. Example: with baseline 80, a hit to 65 is
                        // reset to 80, and a heal to 90 makes 90 the baseline.
                        if (pCur.Vitals != null && f_health != null) {
                            int curHp = Refl.GetInt(pCur.Vitals, f_health, 100);
                            if (scubaLastSafeHp < 0) scubaLastSafeHp = curHp;
                            else if (curHp < scubaLastSafeHp) Refl.SetInt(pCur.Vitals, f_health, scubaLastSafeHp);
                            else scubaLastSafeHp = curHp;
                        }
                    } catch { }
                }

                // Oxygen drains by the frame delta, one unit per second underwater, and stays at 0
                // once empty. The storm submerged timer is zeroed every underwater frame.
                scubaOxygen = Mathf.Max(0f, scubaOxygen - dt);
                stormSubmergedTimer = 0f;
            } else {
                // Above water the breath timer resets so the next dive breathes at once, and the
                // safe HP follows current health so a new dive starts from it.
                scubaBreathTimer = 0f;
                try {
                    if (pCur.Vitals != null && f_health != null)
                        scubaLastSafeHp = Refl.GetInt(pCur.Vitals, f_health, 100);
                } catch { }
            }

            UpdateScubaHelmetBackgroundOverlay(scubaScreenFxEligible, scubaIsUnderwater);
        }

        /// <summary>
        /// The material is built once from Sprites/Default, or from the colored shader if that is
        /// not found, and reused afterwards.
        /// </summary>
        private static Material GetSeabedVertexColorMaterial()
        {
            if (cachedSeabedVertexColorMat != null) return cachedSeabedVertexColorMat;
            Shader sh = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();
            cachedSeabedVertexColorMat = new Material(sh);
            cachedSeabedVertexColorMat.color = Color.white;
            return cachedSeabedVertexColorMat;
        }

        /// <summary>
        /// Builds each of the four shared meshes only while its cache is null, so repeated calls do
        /// no work.
        /// </summary>
        private static void EnsureLowPolySeabedMeshes()
        {
            if (cachedLowPolyCubeMesh == null) {
                // The built-in cube mesh is kept; destroying the temporary primitive removes only
                // the object, not the shared mesh asset.
                GameObject tmp = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cachedLowPolyCubeMesh = tmp.GetComponent<MeshFilter>().sharedMesh;
                UnityEngine.Object.Destroy(tmp);
            }
            // A tapered hexagonal column: a bottom ring of radius 0.5 at y -0.5, a top ring of
            // 0.38 at y 0.5 and a tip at 0.55. With i running to 6 inclusive, each ring has 7
            // vertices, the last repeating the first to close it, giving 15 vertices.
            if (cachedLowPolyPrismMesh == null) {
                Mesh m = new Mesh();
                List<Vector3> verts = new List<Vector3>();
                List<int> tris = new List<int>();
                int segments = 6;
                for (int i = 0; i <= segments; i++) {
                    float a = ((float)i / segments) * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(a) * 0.5f, -0.5f, Mathf.Sin(a) * 0.5f));
                }
                for (int i = 0; i <= segments; i++) {
                    float a = ((float)i / segments) * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(a) * 0.38f, 0.5f, Mathf.Sin(a) * 0.38f));
                }
                int tipIndex = verts.Count;
                verts.Add(new Vector3(0f, 0.55f, 0f));
                int second = segments + 1;
                // Each of the 6 segments adds a side quad as two triangles plus one fan triangle
                // to the tip, 18 triangles in all; the bottom is left open.
                for (int i = 0; i < segments; i++) {
                    int a0 = i, a1 = i + 1, b0 = second + i, b1 = second + i + 1;
                    tris.Add(a0); tris.Add(b0); tris.Add(a1);
                    tris.Add(a1); tris.Add(b0); tris.Add(b1);
                    tris.Add(tipIndex); tris.Add(b1); tris.Add(b0);
                }
                m.SetVertices(verts);
                m.SetTriangles(tris, 0);
                m.RecalculateNormals();
                cachedLowPolyPrismMesh = m;
            }
            // A UV sphere with 9 × 5 = 45 vertices, flattened to 0.42 vertically and 0.5
            // horizontally; each point is scaled by 1 + 0.16·sin(4.5x + 3.5z), so between 0.84 and
            // 1.16, giving lumps.
            if (cachedLowPolyRockMesh == null) {
                Mesh m = new Mesh();
                List<Vector3> verts = new List<Vector3>();
                List<int> tris = new List<int>();
                int uSeg = 8;
                int vSeg = 4;
                for (int v = 0; v <= vSeg; v++) {
                    float phi = ((float)v / vSeg) * Mathf.PI;
                    float sp = Mathf.Sin(phi);
                    float cp = Mathf.Cos(phi);
                    for (int u = 0; u <= uSeg; u++) {
                        float theta = ((float)u / uSeg) * Mathf.PI * 2f;
                        float sx = Mathf.Cos(theta) * sp;
                        float sy = cp;
                        float sz = Mathf.Sin(theta) * sp;
                        float bump = 1f + 0.16f * Mathf.Sin((sx * 4.5f) + (sz * 3.5f));
                        verts.Add(new Vector3(sx * 0.5f * bump, sy * 0.42f * bump, sz * 0.5f * bump));
                    }
                }
                // Each of the 8 × 4 grid cells makes two triangles, 64 in all; the pole rows hold
                // coincident vertices.
                int row = uSeg + 1;
                for (int v = 0; v < vSeg; v++) {
                    for (int u = 0; u < uSeg; u++) {
                        int i0 = v * row + u;
                        int i1 = i0 + row;
                        tris.Add(i0); tris.Add(i0 + 1); tris.Add(i1);
                        tris.Add(i1); tris.Add(i0 + 1); tris.Add(i1 + 1);
                    }
                }
                m.SetVertices(verts);
                m.SetTriangles(tris, 0);
                m.RecalculateNormals();
                cachedLowPolyRockMesh = m;
            }
            // A fan of 4 rows by 9 columns: the radius grows from 0.1 to 0.95 across rows, the
            // angle spans -75° to 75°, alternate columns shift by ±0.045 scaled by row for ridges,
            // and the curve dips to about -0.22 near the middle rows and -0.1 at the rim.
            if (cachedLowPolyShellMesh == null) {
                Mesh m = new Mesh();
                List<Vector3> verts = new List<Vector3>();
                List<int> tris = new List<int>();
                int segU = 8;
                int segV = 3;
                for (int v = 0; v <= segV; v++) {
                    float vv = (float)v / segV;
                    float r = Mathf.Lerp(0.1f, 0.95f, vv);
                    for (int u = 0; u <= segU; u++) {
                        float uu = (float)u / segU;
                        float theta = Mathf.Lerp(-75f, 75f, uu) * Mathf.Deg2Rad;
                        float wave = ((u % 2) == 0 ? 0.045f : -0.045f) * vv;
                        float y = -Mathf.Sin(vv * Mathf.PI * 0.85f) * 0.22f;
                        verts.Add(new Vector3(Mathf.Sin(theta) * r, y + wave, Mathf.Cos(theta) * r));
                    }
                }
                int row = segU + 1;
                for (int v = 0; v < segV; v++) {
                    for (int u = 0; u < segU; u++) {
                        int i0 = (v * row) + u;
                        int i1 = i0 + 1;
                        int i2 = i0 + row;
                        int i3 = i2 + 1;
                        // Each cell is emitted twice with opposite winding so both sides face
                        // outward, 8 × 3 × 4 = 96 triangles.
                        tris.Add(i0); tris.Add(i2); tris.Add(i1);
                        tris.Add(i1); tris.Add(i2); tris.Add(i3);
                        tris.Add(i0); tris.Add(i1); tris.Add(i2);
                        tris.Add(i1); tris.Add(i3); tris.Add(i2);
                    }
                }
                m.SetVertices(verts);
                m.SetTriangles(tris, 0);
                m.RecalculateNormals();
                cachedLowPolyShellMesh = m;
            }
        }
    }
}

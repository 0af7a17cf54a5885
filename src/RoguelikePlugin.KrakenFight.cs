/*
 * Runs the Kraken boss encounter for the local player each frame and draws its on-screen overlays.
 * UpdateKrakenSystem handles the pedestal prompt, the sword-drawing cutscene that leads into the
 * arena, the sky effects, the moving hazards and a three-phase attack loop. It writes shared
 * fields that DrawKrakenHudAndEffects reads later in the GUI pass: the prompt text, the flash and
 * ink alphas, the phase and the tentacle and harpoon counters. Separate static helpers keep
 * per-player burn timers and fire visuals in two dictionaries keyed by player object id, and apply
 * burn damage to the local player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FishNet.Object;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Per-frame driver for the encounter. The two screen-effect timers decay before any early
        /// return, so overlays still fade when there is no local player or no active arena. The
        /// order then is: pedestal prompt, then the cutscene (which returns early), then the
        /// arena-only blocks. Damage is only ever applied to the local player, using its position
        /// from GetTruePlayerWorldPos.
        /// </summary>
        private void UpdateKrakenSystem(float dt)
        {
            // The flash fades at 1.6 alpha per second, so a lightning flash set to 0.25 is gone
            // after about 0.16 seconds.
            krakenFlashAlpha = Mathf.Max(0f, krakenFlashAlpha - dt * 1.6f);
            krakenInkBlurTimer = Mathf.Max(0f, krakenInkBlurTimer - dt);

            Player localPlayer = Player.LocalPlayer;
            if (localPlayer == null) return;

            // One position is read per frame and reused by every distance check below, so all
            // hazards in a frame test the same point.
            Vector3 truePos = GetTruePlayerWorldPos();

            // 1. Pedestal Interaction
            if (IsInGameplayScene() && !isKrakenArenaActive)
            {
                // The pedestal is only offered in a gameplay scene while no arena is running; the
                // prompt string is cleared on every other path, so the HUD shows it only while the
                // player stands within 3.4 units.
                EnsureKrakenPedestal();
                float d = Vector3.Distance(truePos, krakenPedestalPos);
                if (d <= 3.4f && !isMasterSwordCutscene)
                {
                    // The prompt and its price depend on whether "master_sword" is already
                    // unlocked; TryActivateMasterSwordPedestal is called on E either way.
                    bool hasSword = UnlockedCustomGuns.Contains("master_sword");
                    krakenNearbyPrompt = hasSword ? "[E] Challenge Kraken ($5,000)" : "[E] Pull Master Sword ($100,000)";
                    if (CheckKeyDown(Key.E, KeyCode.E))
                    {
                        TryActivateMasterSwordPedestal();
                    }
                }
                else
                {
                    krakenNearbyPrompt = "";
                }
            }
            else
            {
                krakenNearbyPrompt = "";
            }

            // 2. Cutscene Cinematic
            if (isMasterSwordCutscene)
            {
                // While the cutscene runs, the sword is re-equipped every frame until the timer
                // runs out, then the thunder sound plays and the arena is entered.
                krakenCutsceneTimer -= dt;
                EnsurePlayerHasWeaponAndEquip("master_sword");
                if (krakenCutsceneTimer <= 0f)
                {
                    isMasterSwordCutscene = false;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetThunderClip(), 0.9f);
                    EnterKrakenArena(true);
                }
                // The early return keeps hazard, phase and death handling from running during the
                // cutscene, even once the arena is already active.
                return;
            }

            if (!isKrakenArenaActive) return;

            // A dead local player leaves the arena with false and skips the rest of the frame, so
            // no hazard from that frame can hit the player again.
            if (IsPlayerDead(localPlayer))
            {
                ExitKrakenArena(false);
                ShowNotification("DEFEATED BY THE KRAKEN! Returned to Starter Island.");
                return;
            }

            // 3. Sky Visual Effects
            krakenSkyMeteorTimer -= dt;
            if (krakenSkyMeteorTimer <= 0f)
            {
                // A new meteor is spawned every 0.45 to 1.1 seconds and lives 2.6 seconds, so
                // roughly two to six exist at once; each is purely visual, with its collider
                // removed.
                krakenSkyMeteorTimer = UnityEngine.Random.Range(0.45f, 1.1f);
                GameObject meteor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                UnityEngine.Object.Destroy(meteor.GetComponent<Collider>());
                // Spawn points are offset from KRAKEN_ARENA_ORIGIN: 110 units left or right, 55 to
                // 85 up, and 80 behind to 110 ahead.
                Vector3 startPos = KRAKEN_ARENA_ORIGIN + new Vector3(UnityEngine.Random.Range(-110f, 110f), UnityEngine.Random.Range(55f, 85f), UnityEngine.Random.Range(-80f, 110f));
                meteor.transform.position = startPos;
                meteor.transform.localScale = new Vector3(1.2f, 1.2f, 4.5f);
                Material mMat = CreateKrakenUrpMat(new Color(1f, 0.45f, 0.15f), new Color(1f, 0.35f, 0.1f) * 2.5f, 0.8f, 0f);
                meteor.GetComponent<Renderer>().material = mMat;
                Vector3 vel = new Vector3(UnityEngine.Random.Range(-35f, 35f), UnityEngine.Random.Range(-6f, 2f), UnityEngine.Random.Range(-35f, 35f));
                meteor.transform.rotation = Quaternion.LookRotation(vel.normalized);
                // Each meteor keeps the velocity it was spawned with and is stretched to 4.5 on
                // its local z, which LookRotation aligns with that velocity to give a streak.
                krakenSkyMeteors.Add(new KrakenSkyMeteor { Obj = meteor, Vel = vel, Life = 2.6f });
            }
            // Walking backwards lets RemoveAt drop expired meteors without skipping the next
            // entry.
            for (int i = krakenSkyMeteors.Count - 1; i >= 0; i--)
            {
                krakenSkyMeteors[i].Life -= dt;
                if (krakenSkyMeteors[i].Obj != null) krakenSkyMeteors[i].Obj.transform.position += krakenSkyMeteors[i].Vel * dt;
                if (krakenSkyMeteors[i].Life <= 0f)
                {
                    if (krakenSkyMeteors[i].Obj != null) UnityEngine.Object.Destroy(krakenSkyMeteors[i].Obj);
                    krakenSkyMeteors.RemoveAt(i);
                }
            }

            krakenSkyLightTimer -= dt;
            if (krakenSkyLightTimer <= 0f)
            {
                // Lightning recurs every 3.5 to 7.5 seconds by setting the flash alpha that the
                // GUI overlay reads.
                krakenSkyLightTimer = UnityEngine.Random.Range(3.5f, 7.5f);
                krakenFlashAlpha = 0.25f;
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetThunderClip(), 0.45f);
            }

            // Animations
            if (krakenBossRoot != null)
            {
                // While krakenPainTimer is running the boss shakes fast (sine at 28 rad/s, up to
                // 14 degrees of yaw); otherwise it sways slowly.
                if (krakenPainTimer > 0f)
                {
                    krakenPainTimer -= dt;
                    float wince = Mathf.Sin(Time.time * 28f) * 14f;
                    krakenBossRoot.transform.localRotation = Quaternion.Euler((wince * 0.5f), wince, wince * 0.4f);
                }
                else
                {
                    krakenBossRoot.transform.localRotation = Quaternion.Euler(Mathf.Sin(Time.time * 1.4f) * 3f, Mathf.Sin(Time.time * 0.8f) * 6f, 0f);
                }
            }

            // Grabbing & Dragging
            if (krakenGrabbedPlayerId == localPlayer.ObjectId && localPlayer.Movement != null)
            {
                // While the local player is the grabbed one, it is teleported 4.5 units above the
                // active tentacle every frame, which pins it there. An index outside 0 to 2 skips
                // the teleport.
                Transform actTent = krakenActiveTentacle >= 0 && krakenActiveTentacle < 3 ? krakenTentacleRoots[krakenActiveTentacle] : null;
                if (actTent != null)
                {
                    try { localPlayer.Movement.Teleport(actTent.position + Vector3.up * 4.5f, true); } catch { }
                }
            }

            // Process Hazards
            for (int hi = krakenHazards.Count - 1; hi >= 0; hi--)
            {
                KrakenHazard haz = krakenHazards[hi];
                haz.Elapsed += dt;
                // t runs from 0 to 1 over the hazard's duration; the 0.1 floor avoids dividing by
                // zero for a hazard with no duration.
                float t = Mathf.Clamp01(haz.Elapsed / Mathf.Max(0.1f, haz.Duration));
                
                if (haz.IsDebris)
                {
                    if (haz.Obj != null)
                    {
                        Vector3 p = Vector3.Lerp(haz.StartPos, haz.TargetPos, t);
                        // Debris follows a straight line from start to target, plus a sine bump
                        // that peaks 14 units up at t = 0.5 and is zero at both ends.
                        p.y += Mathf.Sin(t * Mathf.PI) * 14f;
                        haz.Obj.transform.position = p;
                        haz.Obj.transform.Rotate(90f * dt, 120f * dt, 0f);
                    }
                    if (t >= 1f)
                    {
                        // Damage is only checked on the landing frame, within 3.2 units of the
                        // target, which roughly matches the warning ring's 6.2 diameter.
                        if (Vector3.Distance(truePos, haz.TargetPos) <= 3.2f && localPlayer.Vitals != null && respawnProtectionTimer <= 0f)
                        {
                            int finalDmg = haz.Damage;
                            if (isHylianShieldBlocking && EquippedCustomGunId == "master_sword")
                            {
                                // Blocking with the shield while "master_sword" is equipped halves
                                // the damage but never below 1: 22 becomes 11, and 1 becomes 1,
                                // because RoundToInt(0.5) gives 0 and the Max brings it back.
                                finalDmg = Mathf.Max(1, Mathf.RoundToInt(finalDmg * 0.5f));
                                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetHitmarkerClip(), 0.7f);
                                ShowNotification($"HYLIAN SHIELD BLOCKED! (-50% Damage: {finalDmg})");
                            }
                            SetPendingDeathCause("Kraken", "Crushed by Kraken boulder/driftwood");
                            try { localPlayer.Vitals.TakeDamage(finalDmg, haz.TargetPos, Vector3.up, false); } catch { }
                        }
                        if (haz.Obj != null) UnityEngine.Object.Destroy(haz.Obj);
                        if (haz.Ring != null) UnityEngine.Object.Destroy(haz.Ring);
                        krakenHazards.RemoveAt(hi);
                    }
                }
                else
                {
                    // Ink does no damage; standing within 4 units keeps resetting the blur to 0.6
                    // seconds, so the overlay lasts until the player leaves and then fades.
                    if (Vector3.Distance(truePos, haz.TargetPos) <= 4f) krakenInkBlurTimer = 0.6f;
                    if (t >= 1f)
                    {
                        if (haz.Obj != null) UnityEngine.Object.Destroy(haz.Obj);
                        krakenHazards.RemoveAt(hi);
                    }
                }
            }

            // Phase Logic
            krakenPhaseTimer += dt;
            // The vulnerability window only counts down; it is opened by the Slam attack below.
            krakenVulnTimer = Mathf.Max(0f, krakenVulnTimer - dt);
            krakenAttackTimer -= dt;

            if (krakenPhase == 1)
            {
                Transform activeTentacle = krakenActiveTentacle >= 0 && krakenActiveTentacle < 3 ? krakenTentacleRoots[krakenActiveTentacle] : null;
                if (activeTentacle != null && krakenVulnTimer <= 0f)
                {
                    activeTentacle.localRotation = Quaternion.Euler(Mathf.Sin(Time.time * 2.2f) * 10f, 0f, Mathf.Cos(Time.time * 1.8f) * 12f);
                }
                
                // Phase 1 attacks are chosen only when this instance is not a multiplayer client,
                // so on a client none of them happen.
                if (krakenAttackTimer <= 0f && !IsMultiplayerClientOnly())
                {
                    krakenAttackTimer = 4.8f;
                    // Range with int arguments excludes the upper bound, so each of the four
                    // attacks (0 to 3) has an equal chance every 4.8 seconds.
                    int atkType = UnityEngine.Random.Range(0, 4);
                    if (atkType == 0) // Slam
                    {
                        // The slam opens a 4 second vulnerable window, which also stops the idle
                        // sway above from overwriting the slam pose.
                        krakenVulnTimer = 4.0f;
                        if (activeTentacle != null) activeTentacle.localRotation = Quaternion.Euler(-55f, 0f, 0f);
                        ShowNotification("TENTACLE SLAMMED! Strike it now (1.5x CRIT)!");
                    }
                    else if (atkType == 1) // Sweep
                    {
                        // The sweep only hits players more than 10 units from the arena origin, so
                        // standing near the centre avoids it.
                        if (Vector3.Distance(truePos, KRAKEN_ARENA_ORIGIN) > 10f && localPlayer.Vitals != null && respawnProtectionTimer <= 0f)
                        {
                            SetPendingDeathCause("Kraken", "Swept by Kraken Tentacle");
                            try { localPlayer.Vitals.TakeDamage(20, truePos, Vector3.up, false); } catch { }
                        }
                    }
                    else if (atkType == 2) // Ink
                    {
                        GameObject ink = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        UnityEngine.Object.Destroy(ink.GetComponent<Collider>());
                        // Ink lands at a random spot within 4 units of the player, 1.2 units up,
                        // as a 7-unit sphere that lasts 6 seconds.
                        Vector3 iPos = truePos + new Vector3(UnityEngine.Random.Range(-4f, 4f), 1.2f, UnityEngine.Random.Range(-4f, 4f));
                        ink.transform.position = iPos;
                        ink.transform.localScale = Vector3.one * 7f;
                        Material iMat = CreateKrakenUrpMat(new Color(0.05f, 0.04f, 0.08f), default, 0.1f, 0f);
                        ink.GetComponent<Renderer>().material = iMat;
                        krakenHazards.Add(new KrakenHazard { Obj = ink, TargetPos = iPos, Elapsed = 0f, Duration = 6.0f, IsDebris = false });
                    }
                    else // Grab
                    {
                        Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();
                        int realP = 0;
                        // Counts living players in the scene, the local one included, so realP > 1
                        // means at least one other living player.
                        for (int p = 0; p < players.Length; p++) if (players[p] != null && !IsPlayerDead(players[p])) realP++;
                        if (realP > 1)
                        {
                            // The grab always targets the local player, and the release damage
                            // counter starts at zero for this grab.
                            krakenGrabbedPlayerId = localPlayer.ObjectId;
                            krakenGrabReleaseDmg = 0f;
                            ShowNotification("GRABBED BY KRAKEN TENTACLE! Teammates must shoot the tentacle!");
                        }
                        else
                        {
                            if (localPlayer.Vitals != null && respawnProtectionTimer <= 0f)
                            {
                                SetPendingDeathCause("Kraken", "Crushing Tentacle Slap");
                                try { localPlayer.Vitals.TakeDamage(28, truePos, Vector3.up, false); } catch { }
                                ShowNotification("CRUSHING TENTACLE SLAP!");
                            }
                        }
                    }
                }
            }
            else if (krakenPhase == 2)
            {
                if (krakenAttackTimer <= 0f)
                {
                    // Phase 2 throws debris every 1.6 seconds. Unlike phase 1 this is not limited
                    // to non-clients, so every instance spawns its own debris aimed at its own
                    // player.
                    krakenAttackTimer = 1.6f;
                    // Shape and scale are drawn separately, so a sphere can get the flat plank
                    // scale and a cube can get the round one.
                    GameObject db = GameObject.CreatePrimitive(UnityEngine.Random.value < 0.4f ? PrimitiveType.Cube : PrimitiveType.Sphere);
                    UnityEngine.Object.Destroy(db.GetComponent<Collider>());
                    db.transform.localScale = UnityEngine.Random.value < 0.4f ? new Vector3(2.4f, 0.8f, 1f) : Vector3.one * 1.9f;
                    Material dMat = CreateKrakenUrpMat(new Color(0.28f, 0.24f, 0.22f), default, 0.1f, 0f);
                    db.GetComponent<Renderer>().material = dMat;

                    GameObject ring = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    UnityEngine.Object.Destroy(ring.GetComponent<Collider>());
                    // The target is within 3 units of the player on x and z, with the ring laid
                    // just above the arena floor height.
                    Vector3 targetP = new Vector3(truePos.x + UnityEngine.Random.Range(-3f, 3f), KRAKEN_ARENA_ORIGIN.y + 0.18f, truePos.z + UnityEngine.Random.Range(-3f, 3f));
                    ring.transform.position = targetP;
                    ring.transform.localScale = new Vector3(6.2f, 0.05f, 6.2f);
                    Material ringMat = CreateKrakenUrpMat(new Color(0.95f, 0.18f, 0.18f), new Color(0.8f, 0.1f, 0.1f), 0.5f, 0f);
                    ring.GetComponent<Renderer>().material = ringMat;

                    // Debris starts 8 units above the boss root, or at a fixed point 10 up and 35
                    // ahead of the origin if there is no boss root, and lands after 1.85 seconds
                    // for 22 damage.
                    krakenHazards.Add(new KrakenHazard { Obj = db, Ring = ring, StartPos = (krakenBossRoot != null ? krakenBossRoot.transform.position + Vector3.up * 8f : KRAKEN_ARENA_ORIGIN + new Vector3(0, 10, 35)), TargetPos = targetP, Elapsed = 0f, Duration = 1.85f, IsDebris = true, Damage = 22 });
                }
                // After 16 seconds of phase 2 the non-client instance switches back to phase 1.
                if (krakenPhaseTimer >= 16.0f && !IsMultiplayerClientOnly())
                {
                    SetKrakenPhase(1);
                }
            }
            else if (krakenPhase == 3)
            {
                // Phase 3 works as a small state machine checked in order: a firing beam comes
                // first, then a charging beam, then the attack timer that starts the next charge.
                if (krakenBeamFireTimer > 0f)
                {
                    krakenBeamFireTimer -= dt;
                    // The beam turns 24 degrees per second for its 3.2 seconds, sweeping from -35
                    // to about 41.8 degrees.
                    krakenBeamAngle += 24f * dt;
                    if (krakenBeamLine != null && krakenBossRoot != null)
                    {
                        krakenBeamLine.enabled = true;
                        Vector3 origin = krakenBossRoot.transform.position + Vector3.up * 7.5f;
                        // At an angle of 0 the beam points along world -Z from 7.5 units above the
                        // boss, and its end is pinned 0.8 units above the arena floor, 55 units
                        // out.
                        Vector3 dir = (Quaternion.Euler(0f, krakenBeamAngle, 0f) * Vector3.back);
                        Vector3 endP = origin + dir * 55f;
                        endP.y = KRAKEN_ARENA_ORIGIN.y + 0.8f;
                        krakenBeamLine.SetPosition(0, origin);
                        krakenBeamLine.SetPosition(1, endP);

                        Vector3 toPlayer = truePos - origin;
                        Vector3 beamDir = endP - origin;
                        // Projects the player onto the beam segment; the clamp keeps the nearest
                        // point between origin and end, and the 0.01 floor avoids dividing by
                        // zero. A hit means being within 2.4 units of the segment, for 15 damage
                        // on every frame the player stays there.
                        float tProj = Mathf.Clamp01(Vector3.Dot(toPlayer, beamDir) / Mathf.Max(0.01f, beamDir.sqrMagnitude));
                        Vector3 closestP = origin + beamDir * tProj;
                        if (Vector3.Distance(truePos, closestP) <= 2.4f && localPlayer.Vitals != null && respawnProtectionTimer <= 0f)
                        {
                            SetPendingDeathCause("Kraken", "Vaporized by Kraken Death Beam");
                            try { localPlayer.Vitals.TakeDamage(15, truePos, Vector3.up, false); } catch { }
                        }
                    }
                    if (krakenBeamFireTimer <= 0f && krakenBeamLine != null) krakenBeamLine.enabled = false;
                }
                else if (krakenBeamChargeTimer > 0f)
                {
                    krakenBeamChargeTimer -= dt;
                    if (krakenBeamChargeTimer <= 0f)
                    {
                        // When the charge ends, firing starts from the same angle every time; the
                        // LineRenderer is built once and reused for later beams.
                        krakenBeamFireTimer = 3.2f;
                        krakenBeamAngle = -35f;
                        if (krakenBeamLine == null)
                        {
                            krakenBeamLineObj = new GameObject("Kraken_DeathBeam");
                            krakenBeamLine = krakenBeamLineObj.AddComponent<LineRenderer>();
                            krakenBeamLine.positionCount = 2;
                            krakenBeamLine.startWidth = 1.6f;
                            krakenBeamLine.endWidth = 2.4f;
                            // The beam uses a Sprites/Default material tinted red and mostly
                            // opaque, so it does not depend on scene lighting.
                            Material beamMat = new Material(Shader.Find("Sprites/Default"));
                            beamMat.color = new Color(1f, 0.16f, 0.25f, 0.92f);
                            krakenBeamLine.material = beamMat;
                        }
                    }
                }
                else if (krakenAttackTimer <= 0f)
                {
                    // The attack timer keeps running during the 2 second charge and the 3.2 second
                    // fire, so a new charge starts 7.5 seconds after the last one began, leaving
                    // about 2.3 seconds between beams.
                    krakenAttackTimer = 7.5f;
                    krakenBeamChargeTimer = 2.0f;
                    ShowNotification("KRAKEN CHARGING DEATH BEAM! Take cover!");
                }

                // A harpoon hit is counted in two steps: a fish is remembered when it is on the
                // bait near the red pool, and GrantHarpoonFish runs once that fish leaves the bait
                // or the rod or bait is gone. Any exception here is swallowed so the rest of the
                // frame is not stopped.
                if (krakenRedPoolActive)
                {
                    // Check harpoon hit on red pool
                    try
                    {
                        FishingRod rod = (localPlayer.Holding != null) ? localPlayer.Holding.HeldItem as FishingRod : null;
                        if (rod != null && rod.Bait != null)
                        {
                            Vector3 bPos = rod.Bait.transform.position;
                            // Squared horizontal distance, ignoring height; a limit of 42 is a
                            // radius of about 6.5 units around the pool.
                            float distToRed = (bPos.x - krakenRedPoolPos.x) * (bPos.x - krakenRedPoolPos.x) + (bPos.z - krakenRedPoolPos.z) * (bPos.z - krakenRedPoolPos.z);
                            Item bItem = (rod.Bait.ItemOnBait != null) ? rod.Bait.ItemOnBait : rod.Bait.ServerItemOnBait;
                            if (distToRed <= 42f && bItem is Fish)
                            {
                                // Re-storing the same fish each frame does nothing, so only one
                                // grant can follow a single hooked fish.
                                if (lastKrakenRedHookedFish != bItem)
                                {
                                    lastKrakenRedHookedFish = bItem;
                                }
                            }
                            else if (lastKrakenRedHookedFish != null && bItem == null)
                            {
                                // The remembered fish is cleared before the grant so the next
                                // frame cannot grant it again.
                                lastKrakenRedHookedFish = null;
                                GrantHarpoonFish();
                            }
                        }
                        else if (lastKrakenRedHookedFish != null)
                        {
                            // Putting the rod away or losing the bait while a fish is remembered
                            // also counts as a hit.
                            lastKrakenRedHookedFish = null;
                            GrantHarpoonFish();
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Draws the overlays in the order debug panel, ink, flash, prompt, cutscene banner and
        /// boss bar, so each later one is drawn on top. It uses IMGUI calls, so it must run inside
        /// the GUI pass.
        /// </summary>
        private void DrawKrakenHudAndEffects()
        {
            if (debugShowCoords)
            {
                Vector3 truePos = GetTruePlayerWorldPos();
                Camera cam = GetPlayerCamera();
                float yaw = (cam != null) ? cam.transform.eulerAngles.y : 0f;
                Rect box = new Rect(16f, 76f, 380f, 48f);
                DrawCartoonWoodPanel(box, 2f);

                GUIStyle s = new GUIStyle(GUI.skin.label);
                s.fontSize = 11;
                s.fontStyle = FontStyle.Bold;
                s.normal.textColor = new Color(0.75f, 0.96f, 1f);
                string pedInfo = krakenPedestalRoot != null ? $"PEDESTAL: ({krakenPedestalPos.x:0.0}, {krakenPedestalPos.y:0.0}, {krakenPedestalPos.z:0.0})" : "PEDESTAL: NOT SPAWNED";
                DrawShadowLabel(new Rect(box.x + 10f, box.y + 6f, box.width - 20f, 18f), $"XYZ: ({truePos.x:0.0}, {truePos.y:0.0}, {truePos.z:0.0}) | YAW: {yaw:0}°", s);
                DrawShadowLabel(new Rect(box.x + 10f, box.y + 24f, box.width - 20f, 18f), pedInfo, s);
            }

            // Ink darkens the whole screen with up to 72% opacity: a fresh 0.6 second blur starts
            // at 0.6 × 0.72 ≈ 0.43 alpha. GUI.color is restored afterwards so later draws are not
            // tinted.
            if (krakenInkBlurTimer > 0f)
            {
                Color old = GUI.color;
                GUI.color = new Color(0.03f, 0.02f, 0.05f, Mathf.Clamp01(krakenInkBlurTimer) * 0.72f);
                GUI.DrawTexture(new Rect(0f, 0f, UiWidth, UiHeight), Texture2D.whiteTexture);
                GUI.color = old;
            }

            // The flash is skipped below 0.01 alpha so a nearly faded flash does not draw a
            // full-screen texture.
            if (krakenFlashAlpha > 0.01f)
            {
                Color old = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, Mathf.Clamp01(krakenFlashAlpha));
                GUI.DrawTexture(new Rect(0f, 0f, UiWidth, UiHeight), Texture2D.whiteTexture);
                GUI.color = old;
            }

            // The prompt box is centred horizontally, 165 pixels above the bottom, and shown only
            // while UpdateKrakenSystem leaves a non-empty prompt.
            if (!string.IsNullOrEmpty(krakenNearbyPrompt))
            {
                Rect pBox = new Rect((UiWidth - 360f) * 0.5f, UiHeight - 165f, 360f, 36f);
                DrawCartoonWoodPanel(pBox, 2f);
                GUIStyle pS = new GUIStyle(GUI.skin.label);
                pS.alignment = TextAnchor.MiddleCenter;
                pS.fontSize = 14;
                pS.fontStyle = FontStyle.Bold;
                pS.normal.textColor = new Color(0.55f, 0.9f, 1f);
                DrawShadowLabel(pBox, krakenNearbyPrompt, pS);
            }

            if (isMasterSwordCutscene)
            {
                Rect cb = new Rect((UiWidth - 420f) * 0.5f, UiHeight - 120f, 420f, 34f);
                DrawCartoonWoodPanel(cb, 2f);
                GUIStyle cS = new GUIStyle(GUI.skin.label);
                cS.alignment = TextAnchor.MiddleCenter;
                cS.fontSize = 14;
                cS.fontStyle = FontStyle.Bold;
                cS.normal.textColor = new Color(1f, 0.88f, 0.3f);
                DrawShadowLabel(cb, "DRAWING THE MASTER SWORD...", cS);
            }

            // The title and bar depend on the phase. The bar shows the active tentacle's health in
            // phase 1, stays full in phase 2 and shows the hits still needed in phase 3.
            if (isKrakenArenaActive)
            {
                float hw = 460f;
                float hx = (UiWidth - hw) * 0.5f;
                float hy = 102f;
                Rect hb = new Rect(hx, hy, hw, 46f);
                DrawCartoonWoodPanel(hb, 2f);

                string bossName = krakenPhase == 1 ? $"KRAKEN — PHASE 1: TENTACLE #{krakenActiveTentacle + 1} ({krakenTentaclesSevered}/3 SEVERED){(krakenVulnTimer > 0f ? " [VULNERABLE!]" : "")}" :
                                  krakenPhase == 2 ? $"KRAKEN — PHASE 2: BOULDER BARRAGE ({krakenTentaclesSevered}/3 SEVERED)" :
                                  $"KRAKEN — PHASE 3: DEATH BEAM! HARPOON FISH ({krakenHarpoonHits}/3 HITS)";

                GUIStyle hS = new GUIStyle(GUI.skin.label);
                hS.alignment = TextAnchor.MiddleCenter;
                hS.fontSize = 12;
                hS.fontStyle = FontStyle.Bold;
                hS.normal.textColor = new Color(1f, 0.86f, 0.82f);
                DrawShadowLabel(new Rect(hx + 8f, hy + 3f, hw - 16f, 20f), bossName, hS);

                // Examples: a tentacle at 50 of 200 HP gives 0.25; in phase 3, one harpoon hit
                // gives (3 − 1) / 3 ≈ 0.67. The max-HP floor of 1 prevents dividing by zero.
                float barPct = krakenPhase == 1 && krakenActiveTentacle >= 0 && krakenActiveTentacle < 3 ? Mathf.Clamp01(krakenTentacleHp[krakenActiveTentacle] / Mathf.Max(1f, krakenTentacleMaxHp[krakenActiveTentacle])) :
                               krakenPhase == 3 ? Mathf.Clamp01((3f - krakenHarpoonHits) / 3f) : 1.0f;
                Rect bb = new Rect(hx + 14f, hy + 24f, hw - 28f, 14f);
                Color oCol = GUI.color;
                GUI.color = new Color(0.10f, 0.06f, 0.08f, 0.95f);
                GUI.DrawTexture(bb, Texture2D.whiteTexture);
                GUI.color = (krakenPhase == 3) ? new Color(0.96f, 0.18f, 0.28f, 1f) : new Color(0.22f, 0.84f, 0.72f, 1f);
                GUI.DrawTexture(new Rect(bb.x + 1f, bb.y + 1f, (bb.width - 2f) * barPct, bb.height - 2f), Texture2D.whiteTexture);
                GUI.color = oCol;
            }
        }

        /// <summary>
        /// Marks a player as burning and hangs a point light on it. The timer is stored even when
        /// no matching player is found, so the countdown runs without any visual.
        /// </summary>
        private static void AttachFireToPlayerById(int playerObjectId, float duration)
        {
            burningPlayerTimers[playerObjectId] = duration;
            Player targetP = null;
            Player[] ps = UnityEngine.Object.FindObjectsOfType<Player>();
            for (int i = 0; i < ps.Length; i++)
            {
                if (ps[i] == null) continue;
                // An id of 0 also matches the local player, besides any player whose ObjectId is
                // 0.
                if (ps[i].ObjectId == playerObjectId || (playerObjectId == 0 && ps[i] == Player.LocalPlayer))
                {
                    targetP = ps[i];
                    break;
                }
            }
            if (targetP == null) return;

            GameObject oldFx;
            // Any earlier light for this id is destroyed first, so burning again replaces the
            // effect and restarts its duration.
            if (burningPlayerFireFx.TryGetValue(playerObjectId, out oldFx) && oldFx != null) UnityEngine.Object.Destroy(oldFx);

            GameObject burnRoot = new GameObject("Reelbound_PlayerBurnFire");
            burnRoot.transform.SetParent(targetP.transform, false);
            burnRoot.transform.localPosition = new Vector3(0f, 1.0f, 0f);

            Light burnLight = burnRoot.AddComponent<Light>();
            burnLight.type = LightType.Point;
            burnLight.color = new Color(1f, 0.45f, 0.08f);
            burnLight.range = 5.5f;
            burnLight.intensity = 2.6f;

            // The object is stored by id so UpdatePlayerBurnAndFireFx can add sparks to it and
            // destroy it when the timer runs out.
            burningPlayerFireFx[playerObjectId] = burnRoot;
        }

        /// <summary>
        /// Handles two separate things: burn damage to the local player, driven by playerBurnTimer,
        /// and the visual timers for every id in burningPlayerTimers.
        /// </summary>
        private static void UpdatePlayerBurnAndFireFx(float dt)
        {
            if (playerBurnTimer > 0f)
            {
                playerBurnTimer -= dt;
                playerBurnTickTimer -= dt;
                if (playerBurnTickTimer <= 0f)
                {
                    // Adding 1.0 instead of resetting keeps a steady one-per-second beat even when
                    // a frame overshoots; at 3 per tick, a 5 second burn deals about 15 damage.
                    playerBurnTickTimer += 1.0f;
                    try
                    {
                        Player p = Player.LocalPlayer;
                        if (p != null && p.Vitals != null)
                        {
                            SetPendingDeathCause("Fire / Burning", "Scorched to death");
                            p.Vitals.TakeDamage(3, GetTruePlayerWorldPos(), Vector3.up, false);
                        }
                    }
                    catch { }
                }
            }

            if (burningPlayerTimers.Count > 0)
            {
                // The keys are copied first because writing to or removing from the dictionary
                // while looping over it directly would throw.
                List<int> keys = new List<int>(burningPlayerTimers.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    int pid = keys[i];
                    burningPlayerTimers[pid] -= dt;
                    GameObject fx;
                    burningPlayerFireFx.TryGetValue(pid, out fx);
                    if (burningPlayerTimers[pid] <= 0f)
                    {
                        burningPlayerTimers.Remove(pid);
                        if (fx != null) UnityEngine.Object.Destroy(fx);
                        burningPlayerFireFx.Remove(pid);
                    }
                    else if (fx != null && UnityEngine.Random.value < 0.55f)
                    {
                        // Each burning player has a 55% chance per frame of emitting a small
                        // rising cube, mostly orange and sometimes yellow, scattered within about
                        // 0.35 units of the light.
                        Vector3 sPos = fx.transform.position + new Vector3(UnityEngine.Random.Range(-0.35f, 0.35f), UnityEngine.Random.Range(-0.4f, 0.5f), UnityEngine.Random.Range(-0.35f, 0.35f));
                        Color sCol = UnityEngine.Random.value > 0.35f ? new Color(1f, 0.42f, 0.06f) : new Color(1f, 0.85f, 0.18f);
                        Spawn3DFxPart(PrimitiveType.Cube, sPos, UnityEngine.Random.rotation, Vector3.one * UnityEngine.Random.Range(0.14f, 0.26f), sCol, 0.42f, Vector3.up * UnityEngine.Random.Range(1.8f, 3.6f), false);
                    }
                }
            }
        }
    }
}

/*
 * Drives enemy pirate crew and two carry helpers. Each frame, Update either poses a driver at the
 * ship's wheel, or moves a combat member around an island (world space) or its ship's deck
 * (ship-local space). It then turns the member toward the player, animates its limbs and fires by
 * role once a raycast shows a clear line of sight. FirePirateShot settles each shot by a random
 * roll plus a blocking raycast, spawns effects and damages only Player.LocalPlayer.
 * CustomCarryThrowHelper turns Q/E key state into drop or throw codes. PirateRupeeChest floats on
 * water while not carried and, when destroyed, clears the shared carry, prompt and inspect state
 * that points at it.
 */
using BepInEx;
using FishNet.Object;
using FishNet.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.AI;
using UnityEngine.Rendering;
using FishNet;
using FishNet.Managing.Client;
using FishNet.Managing.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using FishNet.Managing;
using FishNet.Managing.Server;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>Individually controlled articulated pirate crew member.</summary>
        public partial class PirateCrewMember : MonoBehaviour
        {
            /// <summary>
            /// Starting hit points; both values begin at 33.
            /// </summary>
            public int Hp = 33;
            public int MaxHp = 33;

            /// <summary>
            /// Counts down every frame with or without sight, so the first shot or burst comes at
            /// least 1.5 s after the member starts updating.
            /// </summary>
            private float fireCooldown = 1.5f;
            /// <summary>
            /// Either -1 or +1; picks which side the ±40° and ±85° detours are tried on first when
            /// island movement is blocked, and is re-rolled with every new island goal.
            /// </summary>
            private float islandStrafeSign = 1f;

            /// <summary>
            /// Parallel to origColors: the flash-restore loop indexes both lists with the same i,
            /// so they must be kept the same length and order or origColors[i] throws.
            /// </summary>
            private readonly System.Collections.Generic.List<Renderer> crewRends = new System.Collections.Generic.List<Renderer>();
            private readonly System.Collections.Generic.List<Color> origColors = new System.Collections.Generic.List<Color>();

            /// <summary>
            /// Runs once per frame in this order: hit flash, then driver pose (which returns
            /// early), then movement, leg swing, facing, upper-body pose and finally firing. Every
            /// timer lives in this method, so when it stops running, all movement, animation and
            /// fire timing stop with it.
            /// </summary>
            private void Update()
            {
                // Returning before wildTime and the timers advance pauses animation phase,
                // cooldowns and bursts, and they resume from the same values afterwards.
                if (IsDead || isTimeFrozen) return;
                float dtW = Time.deltaTime;
                wildTime += dtW;

                // Fading red hit flash
                if (hitFlashTimer > 0f)
                {
                    hitFlashTimer -= dtW;
                    // Colors are restored only on the frame the timer crosses zero; later frames
                    // with a negative timer do nothing until a new flash sets it again.
                    if (hitFlashTimer <= 0f)
                    {
                        for (int i = 0; i < crewRends.Count; i++)
                        {
                            if (crewRends[i] != null && crewRends[i].material != null)
                                crewRends[i].material.color = origColors[i];
                        }
                    }
                }

                // Looked up every frame. When null, a driver only animates its arms, and a member
                // that is not on an island stands still but can still aim and fire.
                PirateShipController pirateCtrl = GetComponentInParent<PirateShipController>();

                // --- DRIVER ROLE ---
                if (Role == PirateRole.Driver)
                {
                    if (pirateCtrl != null)
                    {
                        // The driver is pinned to DriverLocalPos each frame and turned toward the
                        // wheel in the horizontal plane; the 0.001 check keeps LookRotation off a
                        // zero vector when the two points coincide.
                        transform.localPosition = pirateCtrl.DriverLocalPos;
                        Vector3 driveDir = pirateCtrl.WheelLocalPos - transform.localPosition;
                        driveDir.y = 0;
                        if (driveDir.sqrMagnitude > 0.001f)
                        {
                            transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.LookRotation(driveDir), dtW * 8f);
                        }
                    }
                    // wheelTurn swings ±14°, and the arms take ±9.8° of it in opposite directions.
                    // The return below means drivers never walk, aim or fire.
                    float wheelTurn = Mathf.Sin(wildTime * 3.2f) * 14f;
                    if (TorsoPivot != null)
                    {
                        TorsoPivot.localRotation = Quaternion.Euler(10f + Mathf.Sin(wildTime * 2.5f) * 3f, wheelTurn * 0.2f, 0f);
                    }
                    if (RightArmPivot != null)
                    {
                        RightArmPivot.localRotation = Quaternion.Euler(-82f + wheelTurn * 0.7f, -14f, 0f);
                    }
                    if (LeftArmPivot != null)
                    {
                        LeftArmPivot.localRotation = Quaternion.Euler(-82f - wheelTurn * 0.7f, 14f, 0f);
                    }
                    return;
                }

                // --- COMBAT CREW ROLE: ISLAND PATROL ---
                bool isMoving = false;
                Vector3 moveVector = Vector3.zero;

                // The island branch works in world space with SampleDryLandY heights, while the
                // ship branch works in the ship's local space with deck clamps.
                if (IsOnIsland)
                {
                    Vector3 playerNow = GetTruePlayerWorldPos();
                    islandGoalTimer -= dtW;
                    // During a pause the member neither moves nor picks a goal, but
                    // islandGoalTimer keeps draining, so the goal usually expires during the
                    // pause.
                    if (islandPauseTimer > 0f)
                    {
                        islandPauseTimer -= dtW;
                    }
                    else
                    {
                        Vector3 toGoal = islandGoalPos - transform.position; toGoal.y = 0;
                        // A new goal is chosen when none exists, when the 1.8–3.6 s goal timer
                        // runs out, or when the member is within 1.1 horizontal units of the goal.
                        if (!hasIslandGoal || islandGoalTimer <= 0f || toGoal.magnitude < 1.1f)
                        {
                            // The pause roll needs an existing goal, so the first goal after
                            // spawning or after a blocked fallback is taken without pausing.
                            if (hasIslandGoal && UnityEngine.Random.value < 0.35f)
                                islandPauseTimer = UnityEngine.Random.Range(0.6f, 1.35f);

                            islandGoalTimer = UnityEngine.Random.Range(1.8f, 3.6f);
                            islandStrafeSign = UnityEngine.Random.value < 0.5f ? -1f : 1f;

                            bool foundGoal = false;
                            // Tries up to 18 points. The first 10 circle the player (4.5–10.5
                            // units out) when the player is within 22 of IslandCenter; the rest
                            // circle the centre (2–12.5 out). CrewIndex*90° puts each member in
                            // its own quadrant, ±75° adds jitter, and +37° per attempt rotates the
                            // search. For example, CrewIndex 1 on attempt 2 with zero jitter aims
                            // at 164°. Only points where SampleDryLandY finds dry land are
                            // accepted, and they take that height.
                            for (int attempt = 0; attempt < 18; attempt++)
                            {
                                bool nearPlayer = attempt < 10 && Vector3.Distance(playerNow, IslandCenter) < 22f;
                                Vector3 anchor = nearPlayer ? playerNow : IslandCenter;
                                float angle = (CrewIndex * 90f + UnityEngine.Random.Range(-75f, 75f) + attempt * 37f) * Mathf.Deg2Rad;
                                float radius = nearPlayer ? UnityEngine.Random.Range(4.5f, 10.5f) : UnityEngine.Random.Range(2f, 12.5f);
                                Vector3 candidate = anchor + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
                                if (PirateShipController.SampleDryLandY(candidate, out float dryY))
                                {
                                    islandGoalPos = new Vector3(candidate.x, dryY, candidate.z);
                                    hasIslandGoal = true;
                                    foundGoal = true;
                                    break;
                                }
                            }
                            // If all 18 samples fail, the goal falls back to IslandCenter with its
                            // own y and no dry-land check.
                            if (!foundGoal)
                            {
                                islandGoalPos = IslandCenter;
                                hasIslandGoal = true;
                            }
                        }

                        Vector3 toGoalN = islandGoalPos - transform.position; toGoalN.y = 0;
                        // The member stops once within 0.45 horizontal units, which is inside the
                        // 1.1 re-goal distance, so a new goal is picked before it fully arrives.
                        if (toGoalN.magnitude > 0.45f)
                        {
                            toGoalN.Normalize();
                            Vector3 separation = Vector3.zero;
                            // Each living member within 1.55 units pushes with strength (1.55 - d)
                            // * 1.8. At d = 0.55 that is 1.8, stronger than the unit goal
                            // direction, so a close neighbour can override the goal. This loop
                            // also counts members that are on ships.
                            for (int i = 0; i < pirateCrewList.Count; i++)
                            {
                                PirateCrewMember other = pirateCrewList[i];
                                if (other == null || other == this || other.IsDead) continue;
                                Vector3 away = transform.position - other.transform.position; away.y = 0;
                                float d = away.magnitude;
                                if (d > 0.01f && d < 1.55f)
                                    separation += (away / d) * (1.55f - d) * 1.8f;
                            }

                            Vector3 desired = (toGoalN + separation).normalized;
                            // Tries the straight heading first, then ±40° and ±85° with the strafe
                            // side first. A step covers 3.4 units per second and is taken only if
                            // the ground is dry, the height change is under 1.8 and
                            // IsBlockedForward finds nothing within 0.72. y is eased toward the
                            // ground at dtW*14.
                            float[] deflections = { 0f, 40f * islandStrafeSign, -40f * islandStrafeSign, 85f * islandStrafeSign, -85f * islandStrafeSign };
                            for (int d = 0; d < deflections.Length; d++)
                            {
                                Vector3 moveDir = Quaternion.Euler(0f, deflections[d], 0f) * desired;
                                Vector3 candidatePos = transform.position + moveDir * 3.4f * dtW;
                                if (PirateShipController.SampleDryLandY(candidatePos, out float dryY) &&
                                    Mathf.Abs(dryY - transform.position.y) < 1.8f &&
                                    !PirateShipController.IsBlockedForward(transform.position, moveDir, 0.72f, this))
                                {
                                    candidatePos.y = Mathf.Lerp(transform.position.y, dryY, dtW * 14f);
                                    transform.position = candidatePos;
                                    moveVector = new Vector3(moveDir.x, 0f, moveDir.z);
                                    isMoving = true;
                                    walkPhase += dtW * 11f;
                                    break;
                                }
                            }

                            // When all five headings fail, the goal is dropped so a new one is
                            // picked next frame. Meanwhile the member creeps toward IslandCenter
                            // at 3 units/s, if it is farther than about 0.45 (sqrMagnitude 0.2)
                            // and that step lands on dry land. This fallback makes no
                            // height-change or obstacle check.
                            if (!isMoving)
                            {
                                hasIslandGoal = false;
                                Vector3 toCenter = new Vector3(IslandCenter.x - transform.position.x, 0f, IslandCenter.z - transform.position.z);
                                if (toCenter.sqrMagnitude > 0.2f)
                                {
                                    Vector3 centerDir = toCenter.normalized;
                                    Vector3 centerPos = transform.position + centerDir * 3f * dtW;
                                    if (PirateShipController.SampleDryLandY(centerPos, out float dryY))
                                    {
                                        centerPos.y = Mathf.Lerp(transform.position.y, dryY, dtW * 14f);
                                        transform.position = centerPos;
                                        moveVector = new Vector3(centerDir.x, 0f, centerDir.z);
                                        isMoving = true;
                                        walkPhase += dtW * 11f;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (pirateCtrl != null)
                {
                    // On-ship combat position wandering
                    Vector3 toTarget = patrolTargetLocal - transform.localPosition; toTarget.y = 0;

                    // Deck separation uses a 1.25 radius and a gain of 2.4, and skips members on
                    // islands because their local positions are not in this ship's space.
                    Vector3 separation = Vector3.zero;
                    for (int i = 0; i < pirateCrewList.Count; i++)
                    {
                        PirateCrewMember other = pirateCrewList[i];
                        if (other == null || other == this || other.IsDead) continue;
                        if (other.IsOnIsland)
                            continue;

                        Vector3 away = transform.localPosition - other.transform.localPosition; away.y = 0;
                        float d = away.magnitude;
                        if (d > 0.005f && d < 1.25f)
                        {
                            separation += (away / d) * (1.25f - d) * 2.4f;
                        }
                    }

                    // Keep clear of the box near the deck center
                    Vector3 fromBox = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z - 0.15f);
                    // Pushes away from the point (0, 0.15) on the deck's x/z plane whenever closer
                    // than 0.7, with strength (0.7 - dist) * 2.8.
                    float boxDist = fromBox.magnitude;
                    if (boxDist > 0.005f && boxDist < 0.7f)
                    {
                        separation += (fromBox / boxDist) * (0.7f - boxDist) * 2.8f;
                    }

                    // The member seeks its target at 1.85 units/s unless within 0.12 of it;
                    // separation is added on top, so the actual speed can exceed 1.85.
                    Vector3 moveDesired = (toTarget.magnitude > 0.12f ? toTarget.normalized * 1.85f : Vector3.zero) + separation;

                    // The 0.05 threshold keeps small leftover pushes from making the member jitter
                    // and play its walk cycle.
                    if (moveDesired.magnitude > 0.05f)
                    {
                        isMoving = true;
                        Vector3 step = moveDesired * dtW;
                        // x is limited to 85% of the half width and z to -72%..+92% of the half
                        // length, so the deck's +z end gets more room than the -z end.
                        float nx = Mathf.Clamp(transform.localPosition.x + step.x, -pirateCtrl.DeckHalfWidth * 0.85f, pirateCtrl.DeckHalfWidth * 0.85f);
                        float nz = Mathf.Clamp(transform.localPosition.z + step.z, -pirateCtrl.DeckHalfLength * 0.72f, pirateCtrl.DeckHalfLength * 0.92f);

                        // normForwardLocal runs from 0 at -DeckHalfLength to 1 at +DeckHalfLength.
                        // Beyond 0.65 the allowed width narrows from 0.85 toward 0.38 of the half
                        // width. At the +92% z clamp, norm = 0.96, t ≈ 0.886 and the taper ≈
                        // 0.434.
                        float normForwardLocal = Mathf.Clamp01((nz + pirateCtrl.DeckHalfLength) / (pirateCtrl.DeckHalfLength * 2f));
                        float forwardTaper = normForwardLocal > 0.65f ? Mathf.Lerp(0.85f, 0.38f, (normForwardLocal - 0.65f) / 0.35f) : 0.85f;
                        float maxAllowedHalfWidthLocal = pirateCtrl.DeckHalfWidth * forwardTaper;
                        nx = Mathf.Clamp(nx, -maxAllowedHalfWidthLocal, maxAllowedHalfWidthLocal);

                        // Height comes from GetDeckYAt at the clamped x/z, with DeckY passed in,
                        // so members follow the deck surface rather than keeping their old y.
                        float dy = pirateCtrl.GetDeckYAt(nx, nz, pirateCtrl.DeckY);
                        transform.localPosition = new Vector3(nx, dy, nz);

                        // The local step is turned into world space because the facing code below
                        // sets transform.rotation in world space.
                        moveVector = transform.parent != null ? transform.parent.TransformDirection(new Vector3(moveDesired.x, 0f, moveDesired.z)) : new Vector3(moveDesired.x, 0f, moveDesired.z);
                        walkPhase += dtW * 11f;
                    }

                    // A new target is picked only after standing within 0.22 of the current one
                    // and letting patrolWaitTimer run out; afterwards the wait is re-rolled to
                    // 0.25–0.75 s.
                    if (toTarget.magnitude <= 0.22f)
                    {
                        patrolWaitTimer -= dtW;
                        if (patrolWaitTimer <= 0f)
                        {
                            patrolWaitTimer = UnityEngine.Random.Range(0.25f, 0.75f);
                            for (int attempt = 0; attempt < 18; attempt++)
                            {
                                // Targets use z from -68% to +92% and a 0.35 taper, slightly
                                // narrower than the 0.38 movement clamp, so a chosen target stays
                                // reachable within the clamps.
                                float pz = UnityEngine.Random.Range(-pirateCtrl.DeckHalfLength * 0.68f, pirateCtrl.DeckHalfLength * 0.92f);
                                float normFwd = Mathf.Clamp01((pz + pirateCtrl.DeckHalfLength) / (pirateCtrl.DeckHalfLength * 2f));
                                float tpr = normFwd > 0.65f ? Mathf.Lerp(0.85f, 0.35f, (normFwd - 0.65f) / 0.35f) : 0.85f;
                                float halfAt = pirateCtrl.DeckHalfWidth * tpr;
                                float px = UnityEngine.Random.Range(-halfAt, halfAt);

                                // The 0.75 exclusion is larger than the 0.7 push radius, so a
                                // target is never placed where the box push would keep the member
                                // from reaching it.
                                if (Mathf.Sqrt(px * px + (pz - 0.15f) * (pz - 0.15f)) < 0.75f) continue; // respect box exclusion

                                bool tooCrowded = false;
                                // Rejects spots within 1.25 of any other living member's local
                                // position, including members on islands. If all 18 attempts fail,
                                // the old target stays and the search repeats after the next wait.
                                for (int i = 0; i < pirateCrewList.Count; i++)
                                {
                                    PirateCrewMember other = pirateCrewList[i];
                                    if (other == null || other == this || other.IsDead) continue;
                                    Vector2 op = new Vector2(px - other.transform.localPosition.x, pz - other.transform.localPosition.z);
                                    if (op.magnitude < 1.25f)
                                    {
                                        tooCrowded = true;
                                        break;
                                    }
                                }
                                if (!tooCrowded)
                                {
                                    patrolTargetLocal = new Vector3(px, pirateCtrl.GetDeckYAt(px, pz, pirateCtrl.DeckY), pz);
                                    break;
                                }
                            }
                        }
                    }
                }

                // The legs swing ±26° in opposite phase. walkPhase advances 11 rad/s only while
                // moving, and when standing the Slerp eases both legs back to straight.
                float swingAngle = isMoving ? Mathf.Sin(walkPhase) * 26f : 0f;
                if (LeftLegPivot != null) LeftLegPivot.localRotation = Quaternion.Slerp(LeftLegPivot.localRotation, Quaternion.Euler(swingAngle, 0f, 0f), dtW * 12f);
                if (RightLegPivot != null) RightLegPivot.localRotation = Quaternion.Slerp(RightLegPivot.localRotation, Quaternion.Euler(-swingAngle, 0f, 0f), dtW * 12f);

                // --- SEEK, FACE & ARM MATH ---
                Vector3 playerPos = GetTruePlayerWorldPos() + Vector3.up * 1.15f;
                // Aims 1.15 above the player's position, so both the sight check and the shots
                // target the body rather than the feet.
                Vector3 toPlayer = playerPos - transform.position;
                Vector3 lookVector = new Vector3(toPlayer.x, 0, toPlayer.z);

                Player localP = Player.LocalPlayer;
                Vector3 crewCenterPos = transform.position + Vector3.up * 1.45f;
                // Sight needs a living local player within 110 units, then a raycast from 1.45
                // above the member's feet.
                bool canSeePlayer = localP != null && !IsPlayerDead(localP) && toPlayer.magnitude <= 110f;
                bool hasClearSight = canSeePlayer && HasLineOfSightToPlayer(crewCenterPos, playerPos);

                // Facing priority: toward a visible player, else along the movement, else an idle
                // look-around at CrewIndex*78° with a ±55° sway.
                if (hasClearSight && lookVector.sqrMagnitude > 0.1f)
                {
                    Quaternion targetRot = Quaternion.LookRotation(lookVector);
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, dtW * 7f);
                }
                else if (isMoving && moveVector.sqrMagnitude > 0.01f)
                {
                    Quaternion moveRot = Quaternion.LookRotation(new Vector3(moveVector.x, 0f, moveVector.z));
                    transform.rotation = Quaternion.Slerp(transform.rotation, moveRot, dtW * 6f);
                }
                else
                {
                    float restYaw = CrewIndex * 78f + Mathf.Sin(wildTime * 0.85f + CrewIndex) * 55f;
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, restYaw, 0f), dtW * 3f);
                }

                // recoilKick is set to 1 by each shot and decays to 0 in about 1/6 s, driving the
                // torso, arm and gun kick below.
                recoilKick = Mathf.Max(0f, recoilKick - dtW * 6f);

                // WildAK47 members shake with several high-frequency sines; every other role holds
                // a steady aim that only the recoil disturbs.
                if (Role == PirateRole.WildAK47)
                {
                    float wildShockX = Mathf.Sin(wildTime * 22f) * 32f + recoilKick * 28f;
                    float wildShockY = Mathf.Cos(wildTime * 17f) * 38f;
                    float wildShockZ = Mathf.Sin(wildTime * 13f) * 22f;

                    if (TorsoPivot != null)
                    {
                        TorsoPivot.localRotation = Quaternion.Euler(-18f + Mathf.Sin(wildTime * 19f) * 16f, wildShockY * 0.45f, wildShockZ);
                    }
                    if (RightArmPivot != null)
                    {
                        RightArmPivot.localRotation = Quaternion.Euler(-55f + wildShockX, wildShockY, Mathf.Sin(wildTime * 25f) * 28f);
                    }
                    if (LeftArmPivot != null)
                    {
                        LeftArmPivot.localRotation = Quaternion.Euler(-65f - wildShockX * 0.7f, -wildShockY * 0.6f, Mathf.Cos(wildTime * 21f) * 25f);
                    }
                    if (GunPivot != null)
                    {
                        GunPivot.localRotation = Quaternion.Euler(
                            Mathf.Sin(wildTime * 31f) * 35f,
                            Mathf.Cos(wildTime * 27f) * 40f,
                            Mathf.Sin(wildTime * 23f) * 25f);
                    }
                }
                else
                {
                    float idleSway = Mathf.Sin(wildTime * 3.5f) * 4f;
                    if (TorsoPivot != null)
                    {
                        TorsoPivot.localRotation = Quaternion.Euler(idleSway - recoilKick * 8f, 0f, 0f);
                    }
                    if (RightArmPivot != null)
                    {
                        RightArmPivot.localRotation = Quaternion.Euler(-78f - recoilKick * 24f, 0f, 0f);
                    }
                    if (LeftArmPivot != null)
                    {
                        // The default role raises the left arm to support the gun, with recoil;
                        // any other role here (e.g. Pistol) leaves it low at -20°.
                        LeftArmPivot.localRotation = Quaternion.Euler(Role == default(PirateRole) ? -72f - recoilKick * 18f : -20f, 0f, 0f);
                    }
                    if (GunPivot != null)
                    {
                        GunPivot.localRotation = Quaternion.Euler(-recoilKick * 18f, 0f, 0f);
                    }
                }

                // Global Line-of-Sight Firing Lock
                if (!hasClearSight)
                {
                    // Losing sight cancels the rest of a burst, and the cooldown drains to zero
                    // but no lower. On regaining sight the default role starts a new burst at
                    // once, and other roles fire immediately.
                    burstRemaining = 0;
                    fireCooldown = Mathf.Max(0f, fireCooldown - dtW);
                    return;
                }

                // BURST FIRE + MACHINE GUN FIRING
                if (Role == default(PirateRole))
                {
                    // The default role fires 3 shots 0.13 s apart (spread 0.08, 5 damage).
                    // burstGap is set to 0, so the first shot comes on the next frame. The 2.1–2.9
                    // s cooldown only counts while no burst is running.
                    if (burstRemaining > 0)
                    {
                        burstGap -= dtW;
                        if (burstGap <= 0f)
                        {
                            burstGap = 0.13f;
                            burstRemaining--;
                            FirePirateShot(playerPos, 0.08f, 5, false);
                        }
                    }
                    else
                    {
                        fireCooldown -= dtW;
                        if (fireCooldown <= 0f)
                        {
                            fireCooldown = UnityEngine.Random.Range(2.1f, 2.9f);
                            burstRemaining = 3;
                            burstGap = 0f;
                        }
                    }
                }
                else if (Role == PirateRole.Pistol)
                {
                    // Pistol fires single 6-damage shots with spread 0.07 every 1.25–1.75 s.
                    fireCooldown -= dtW;
                    if (fireCooldown <= 0f)
                    {
                        fireCooldown = UnityEngine.Random.Range(1.25f, 1.75f);
                        FirePirateShot(playerPos, 0.07f, 6, false);
                    }
                }
                else
                {
                    // Every remaining role, WildAK47 included, fires every 0.11 s in the 1%
                    // accuracy mode for 4 damage. At most one shot per frame, so low frame rates
                    // lower the rate.
                    fireCooldown -= dtW;
                    if (fireCooldown <= 0f)
                    {
                        fireCooldown = 0.11f;
                        FirePirateShot(playerPos, 0.55f, 4, true);
                    }
                }
            }

            /// <summary>
            /// Returns true when origin and target are under 0.5 apart. Otherwise any hit on the
            /// ray blocks sight unless it belongs to a crew member, pirate ship, chest, Boat or
            /// Player, or its lowercased name contains water, ocean, leaf or foliage. The ray ends
            /// at the target, so things behind the player never block, and trigger colliders are
            /// ignored on all layers.
            /// </summary>
            private bool HasLineOfSightToPlayer(Vector3 origin, Vector3 targetPos)
            {
                Vector3 diff = targetPos - origin;
                float dist = diff.magnitude;
                if (dist < 0.5f) return true;

                RaycastHit[] hits = Physics.RaycastAll(origin, diff / dist, dist, ~0, QueryTriggerInteraction.Ignore);
                for (int h = 0; h < hits.Length; h++)
                {
                    Collider c = hits[h].collider;
                    if (c == null) continue;
                    if (c.GetComponentInParent<PirateCrewMember>() != null) continue;
                    if (c.GetComponentInParent<PirateShipController>() != null) continue;
                    if (c.GetComponentInParent<PirateRupeeChest>() != null) continue;
                    if (c.GetComponentInParent<Boat>() != null) continue;
                    if (c.GetComponentInParent<Player>() != null) continue;
                    string nm = c.gameObject.name.ToLower();
                    if (nm.Contains("water") || nm.Contains("ocean") || nm.Contains("leaf") || nm.Contains("foliage")) continue;
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Sets the recoil and decides on the hit before raycasting. It then shortens the shot
            /// to the nearest solid hit, spawns tracer, flash and sound, and applies damage only if
            /// the hit survived. Without a MuzzlePoint the muzzle is 1.35 up and 0.5 forward of the
            /// member's origin.
            /// </summary>
            private void FirePirateShot(Vector3 targetPos, float spread, int dmg, bool onePercentAccuracy = false)
            {
                recoilKick = 1.0f;
                Vector3 muzzlePos = MuzzlePoint != null ? MuzzlePoint.position : (transform.position + Vector3.up * 1.35f + transform.forward * 0.5f);

                Vector3 diff = targetPos - muzzlePos;
                Vector3 dir = diff.normalized;

                bool didHitPlayer = false;
                // 1% of shots hit outright. The rest get a random offset biased upward
                // (-0.18..0.85 in y), and any that land within 6° of the target are pushed up and
                // to the right. Damage is already ruled out on this path, so the push only changes
                // the raycast and the tracer.
                if (onePercentAccuracy)
                {
                    if (UnityEngine.Random.value < 0.01f)
                    {
                        // True perfect strike on torso
                        didHitPlayer = true;
                    }
                    else
                    {
                        // Wild unguided unaimed bullets volleying in random directions
                        Vector3 wildRandom = new Vector3(
                            UnityEngine.Random.Range(-0.75f, 0.75f),
                            UnityEngine.Random.Range(-0.18f, 0.85f),
                            UnityEngine.Random.Range(-0.75f, 0.75f));
                        Vector3 offTarget = dir + wildRandom;
                        dir = offTarget.normalized;

                        // Push any spread that lands within 6 degrees of the target off to a miss
                        if (Vector3.Angle(dir, diff.normalized) < 6f)
                        {
                            Vector3 forcedMiss = dir + Vector3.up * 0.45f + Vector3.right * 0.35f;
                            dir = forcedMiss.normalized;
                        }
                    }
                }
                else
                {
                    // The aim is jittered inside a sphere of radius spread, and a hit needs the
                    // result within 4.5° plus a 55% roll. The largest deviation is asin(spread):
                    // asin(0.07) ≈ 4.0°, so Pistol shots always pass the angle test and hit 55% of
                    // the time; asin(0.08) ≈ 4.6°, so default-role shots very rarely fail it.
                    Vector3 randomCone = dir + UnityEngine.Random.insideUnitSphere * spread;
                    dir = randomCone.normalized;
                    didHitPlayer = Vector3.Angle(diff.normalized, dir) < 4.5f && UnityEngine.Random.value < 0.55f;
                }

                // A hit casts only as far as the target, so objects behind the player cannot block
                // it; a miss casts and draws 65 units along dir.
                float actualMaxDist = didHitPlayer ? Vector3.Distance(muzzlePos, targetPos) : 65f;
                Vector3 bulletEndPos = didHitPlayer ? targetPos : (muzzlePos + dir * 65f);

                RaycastHit[] hits = Physics.RaycastAll(muzzlePos, dir, actualMaxDist, ~0, QueryTriggerInteraction.Ignore);
                float closest = float.MaxValue;
                Vector3 hitPoint = Vector3.zero;
                bool hitSolid = false;

                // The nearest non-ignored hit is tracked because RaycastAll returns hits in no
                // guaranteed order.
                for (int h = 0; h < hits.Length; h++)
                {
                    Collider c = hits[h].collider;
                    if (c == null) continue;
                    if (c.GetComponentInParent<PirateCrewMember>() != null) continue;
                    if (c.GetComponentInParent<PirateShipController>() != null) continue;
                    if (c.GetComponentInParent<PirateRupeeChest>() != null) continue;
                    if (c.GetComponentInParent<Boat>() != null) continue;
                    if (c.GetComponentInParent<Player>() != null) continue;
                    string nm = c.gameObject.name.ToLower();
                    if (nm.Contains("water") || nm.Contains("ocean") || nm.Contains("leaf") || nm.Contains("foliage")) continue;

                    if (hits[h].distance < closest)
                    {
                        closest = hits[h].distance;
                        hitPoint = hits[h].point;
                        hitSolid = true;
                    }
                }

                // Any solid hit before the end of the ray cancels the damage, cuts the tracer at
                // the impact and spawns a small spark cube there.
                if (hitSolid)
                {
                    bulletEndPos = hitPoint;
                    didHitPlayer = false;
                    Spawn3DFxPart(PrimitiveType.Cube, hitPoint, UnityEngine.Random.rotation, Vector3.one * 0.12f, new Color(1f, 0.84f, 0.38f, 0.90f), 0.22f, UnityEngine.Random.onUnitSphere * 3f, true);
                }

                SpawnBulletTracer(muzzlePos, bulletEndPos);
                Spawn3DFxPart(PrimitiveType.Sphere, muzzlePos, Quaternion.identity, Vector3.one * 0.18f, new Color(1f, 0.78f, 0.22f, 0.95f), 0.07f, default, false);
                // Pistol uses the Deagle clip and every other role the minigun clip; WildAK47
                // plays quieter (0.24 against 0.34) because it fires far more often.
                ProceduralGunAudio.PlayOneShot(Role == PirateRole.Pistol ? ProceduralGunAudio.GetDeagleShotClip() : ProceduralGunAudio.GetMinigunShotClip(), Role == PirateRole.WildAK47 ? 0.24f : 0.34f);

                if (didHitPlayer)
                {
                    Player localP = Player.LocalPlayer;
                    // Damage needs a local player with Vitals who is alive and whose respawn
                    // protection has run out; it is skipped when debugInfiniteVitals is on for a
                    // developer account. The death cause is recorded before TakeDamage, and any
                    // exception from TakeDamage is swallowed.
                    if (localP != null && localP.Vitals != null && !IsPlayerDead(localP) && respawnProtectionTimer <= 0f)
                    {
                        if (!debugInfiniteVitals || !IsDeveloperAccount())
                        {
                            SetPendingDeathCause("Pirate Crew", "Pirate Party gunshot");
                            try { localP.Vitals.TakeDamage(dmg, targetPos, dir, false); } catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hold-to-charge throw input for carried items: tap to drop, hold and release to throw.
        /// </summary>
        public class CustomCarryThrowHelper
        {
            /// <summary>
            /// Compared against curDropForce, a 0..1 charge fraction, not against seconds: at
            /// 1/0.85 per second, a charge of 0.14 takes about 0.12 s of holding.
            /// </summary>
            private const float StartDelay = 0.14f;
            private const float ChargeDuration = 0.85f;
            private bool isHoldingDrop;
            private bool startedDropUI;
            private float curDropForce;

            /// <summary>Visual pullback distance back towards the body during Q charge.</summary>
            public float PullbackOffset => isHoldingDrop ? (curDropForce * 0.28f) : 0f;

            /// <summary>
            /// Stops the drop UI only if this helper started it, then clears all charge state.
            /// Called on cancel, on E and on every release.
            /// </summary>
            public void Reset()
            {
                if (startedDropUI)
                {
                    try { PlayerUI.StopDropUI(); } catch { }
                }
                isHoldingDrop = false;
                startedDropUI = false;
                curDropForce = 0f;
            }

            /// <summary>
            /// Call once per frame. It returns 0 for nothing, 1 for drop and 2 for throw, with
            /// throwForce01 in 0..1 set only on a throw. It uses the Input System keyboard when
            /// present and the legacy Input class otherwise.
            /// </summary>
            public int UpdateInput(float dt, out float throwForce01)
            {
                throwForce01 = 0f;

                // If the camera is unlocked, cancel any charge in progress
                if (Cursor.lockState != CursorLockMode.Locked)
                {
                    // Unlocking the cursor cancels any charge in progress and reports nothing.
                    Reset();
                    return 0;
                }

                bool qDown = Keyboard.current != null ? Keyboard.current.qKey.isPressed : Input.GetKey(KeyCode.Q);
                bool qPressed = Keyboard.current != null ? Keyboard.current.qKey.wasPressedThisFrame : Input.GetKeyDown(KeyCode.Q);
                bool qReleased = Keyboard.current != null ? Keyboard.current.qKey.wasReleasedThisFrame : Input.GetKeyUp(KeyCode.Q);
                bool ePressed = Keyboard.current != null ? Keyboard.current.eKey.wasPressedThisFrame : Input.GetKeyDown(KeyCode.E);

                // E drops at once and discards any Q charge in progress.
                if (ePressed)
                {
                    Reset();
                    return 1; // Drop item
                }

                // Q that is already held while no charge is active also starts one. This covers a
                // press missed while the cursor was unlocked, or Q still held after an E reset.
                bool justPressed = qPressed || (qDown && !isHoldingDrop);

                if (justPressed)
                {
                    isHoldingDrop = true;
                    startedDropUI = false;
                    curDropForce = 0f;
                }

                if (isHoldingDrop && qDown)
                {
                    // The charge reaches 1 after 0.85 s of holding. The drop UI is started once,
                    // when the charge passes StartDelay.
                    curDropForce = Mathf.Min(1f, curDropForce + dt / ChargeDuration);
                    if (curDropForce > StartDelay && !startedDropUI)
                    {
                        startedDropUI = true;
                        try { PlayerUI.StartDropUI(0.731f); } catch { }
                    }
                }

                // finishedForce is saved before Reset zeroes curDropForce. Below StartDelay, the
                // tap counts as a drop; above it, the force is rescaled to 0..1. A 0.5 s hold
                // gives 0.588, which becomes (0.588 - 0.14) / 0.86 ≈ 0.52, and a full charge gives
                // 1.
                if (isHoldingDrop && (qReleased || !qDown))
                {
                    float finishedForce = curDropForce;
                    Reset();

                    if (finishedForce < StartDelay)
                    {
                        return 1; // Drop item
                    }

                    throwForce01 = Mathf.Clamp01((finishedForce - StartDelay) / (1f - StartDelay));
                    return 2; // Throw item
                }

                return 0;
            }
        }
        /// <summary>Floating rupee treasure chest that can be carried.</summary>
        public partial class PirateRupeeChest : MonoBehaviour
        {
            /// <summary>
            /// While true, FixedUpdate applies no buoyancy.
            /// </summary>
            public bool IsCarried;
            public GameObject BeamRoot;

            private Rigidbody rb;
            private BoxCollider boxCol;
            private float sellCheckTimer;
            private float bobPhase;
            private bool sold;
            private bool wasLookedAt;

            private void Awake()
            {
                rb = GetComponent<Rigidbody>();
                boxCol = GetComponent<BoxCollider>();
            }

            /// <summary>
            /// Buoyancy runs only for an unsold, uncarried chest with a non-kinematic Rigidbody.
            /// Water height falls back to 0 if WaterManager throws.
            /// </summary>
            private void FixedUpdate()
            {
                if (sold || IsCarried || rb == null || rb.isKinematic) return;

                float surfaceY = 0f;
                try { surfaceY = WaterManager.GetWaterHeight(transform.position); } catch { surfaceY = 0f; }

                // Below the surface + 0.14 line, the chest gets an upward acceleration of 14.5
                // plus 32 per unit of depth; 0.25 deep gives 22.5. The vertical velocity is scaled
                // by 0.86 and the horizontal by 0.94 each physics step, so the damping depends on
                // the fixed timestep.
                if (transform.position.y < surfaceY + 0.14f) // chest hull floats slightly above surface
                {
                    float drown = (surfaceY + 0.14f) - transform.position.y;
                    rb.AddForce(Vector3.up * (14.5f + drown * 32f), ForceMode.Acceleration);
                    Vector3 v = rb.linearVelocity;
                    v.y *= 0.86f;
                    v.x *= 0.94f;
                    v.z *= 0.94f;
                    rb.linearVelocity = v;
                }
            }

            /// <summary>
            /// Clears the shared carried and pickup-prompt references only if they point at this
            /// chest, and hides the look-at text only if this chest set it. IsInspectingChest is
            /// cleared whichever chest was being inspected.
            /// </summary>
            private void OnDestroy()
            {
                if (CurrentlyCarried == this) CurrentlyCarried = null;
                if (NearbyPickupPrompt == this) NearbyPickupPrompt = null;
                if (wasLookedAt)
                {
                    try { PlayerUI.ForceHideLookAtText(); } catch { }
                }
                IsInspectingChest = false;
            }
        }
    }
}

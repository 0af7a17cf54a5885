/*
 * Runs the Leviathan's Nest world event each frame and builds the Kraken Master Sword pedestal on
 * the starter island. UpdateLeviathansNest counts down the event and vent timers. While a boss
 * root exists, it moves the boss through a four-state machine (orbit, rise and track, scratch,
 * retreat), keeps it under the water surface and away from shallow seabed, and drags its spine
 * segments behind it. It then handles sea mines, thermal vents and pearls against the player's
 * position. Five pearls lead to CompleteLeviathansNest, which pays rewards and ends the event; if
 * the timer runs out first, the event ends without rewards. EnsureKrakenPedestal builds the
 * pedestal once, and TryActivateMasterSwordPedestal charges money and sets the cutscene flags that
 * block it from being used again.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using FishNet;
using FishNet.Transporting;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        // --- CURRENCY, TOKENS, & KRAKEN PEDESTAL ---
        private static int localPlayerBonusMoney = 0;


        /// <summary>
        /// Set back to zero when the Master Sword is drawn.
        /// </summary>
        private static float customInspectTimer = 0f;

        // Scuba Diving Oxygen System
        private static bool scubaIsUnderwater = false;

        // --- WORLD EVENT 1: THE LEVIATHAN'S NEST ---
        private static int leviathanPearlsCollected = 0;
        /// <summary>
        /// Appended to each completion's reward id, so every clear gets its own key even on the
        /// same island.
        /// </summary>
        private static int leviathanCompletionCounter = 0;
        /// <summary>
        /// Centre of the boss's 28 m orbit, and the point it steers toward horizontally when the
        /// seabed ahead is too shallow.
        /// </summary>
        private static Vector3 leviathanNestCenter;

        // Leviathan Boss State Machine
        private static int leviathanState = 0; // 0=Orbit, 1=Rise&Track, 2=Scratch, 3=Retreat
        /// <summary>
        /// Starts at 6.2 s. The orbiting boss can only begin an ambush once this reaches zero; each
        /// retreat reloads it with 7.5 s or a random 7.5–11.5 s.
        /// </summary>
        private static float leviathanAttackCooldown = 6.2f;
        /// <summary>
        /// Seconds into the current scratch. The whole animation lasts 0.55 s, after which the boss
        /// switches to retreat.
        /// </summary>
        private static float leviathanScratchTimer = 0f;
        /// <summary>
        /// Radians, advanced at 0.55 rad/s, so one lap of the nest takes about 2π / 0.55 ≈ 11.4 s.
        /// </summary>
        private static float leviathanOrbitAngle = 0f;
        /// <summary>
        /// Latch that keeps each scratch to a single hit. It is cleared on entering the scratch
        /// state and set when the hit frame is reached.
        /// </summary>
        private static bool leviathanDidDealScratchDmg = false;
        /// <summary>
        /// One cooldown per thermal vent. The vent loop reads only indices 0 and 1, so a third vent
        /// object would never be used.
        /// </summary>
        private static readonly float[] leviathanVentCooldowns = new float[2] { 0f, 0f };
        /// <summary>
        /// Index into leviathanPearlObjs of the nearest pearl in reach this frame, or -1 when none
        /// is in reach. It is recomputed every frame.
        /// </summary>
        private static int leviathanNearbyPearlIdx = -1;

        // --- TIMED WORLD EVENT ---

        // --- OPTIONAL KRAKEN BOSS + MASTER SWORD PEDESTAL ---
        private static GameObject krakenPedestalRoot;
        /// <summary>
        /// The sword model parented to the pedestal root; it is hidden once the sword is drawn.
        /// </summary>
        private static GameObject krakenPedestalSwordObj;
        /// <summary>
        /// The highest ground point found above sea level under the pedestal spot, or a fixed 2.2 m
        /// fallback height.
        /// </summary>
        private static Vector3 krakenPedestalPos;

        /// <summary>
        /// Either this flag or isKrakenArenaActive makes TryActivateMasterSwordPedestal return at
        /// once, so the sword can't be bought twice during one cutscene or fight.
        /// </summary>
        private static bool isMasterSwordCutscene = false;
        /// <summary>
        /// Set to 3.2 s when the sword is drawn.
        /// </summary>
        private static float krakenCutsceneTimer = 0f;
        private static bool isKrakenArenaActive = false;

        /// <summary>
        /// Blows up one sea mine and applies its effects. It is called locally by the proximity
        /// check with fromRemote false, and for a broadcast detonation with fromRemote true. mPos
        /// is only a fallback: when the mine still exists, its own position is used.
        /// </summary>
        private static void DetonateSeaMine(int mineIndex, Vector3 mPos, bool fromRemote = false)
        {
            // The slot is set to null instead of removed, so the other mines keep their indices.
            // This matters because the index is what gets broadcast. A mine that is already gone
            // skips this step, and the blast still plays at mPos.
            if (mineIndex >= 0 && mineIndex < leviathanMineObjs.Count && leviathanMineObjs[mineIndex] != null)
            {
                mPos = leviathanMineObjs[mineIndex].transform.position;
                Object.Destroy(leviathanMineObjs[mineIndex]);
                leviathanMineObjs[mineIndex] = null;
            }

            // Only a local detonation is broadcast, so a detonation received from another player
            // is not sent back out again.
            if (!fromRemote && IsMultiplayerConnected())
            {
                // Keeps the low 15 bits of the local player's ObjectId; the value is 0 when there
                // is no local player.
                int ownerBits = (Player.LocalPlayer != null)
                    ? (int)(Player.LocalPlayer.ObjectId & 0x7FFF)
                    : 0;

                // Event code 16. The payload packs the mine index into bits 0–15 and the owner
                // bits into bits 16–30, which keeps the int positive. For example, mine 3 with
                // ObjectId 42 gives 3 | (42 << 16) = 2752515.
                BroadcastWorldEventState(16, mPos, (mineIndex & 0xFFFF) | (ownerBits << 16));
            }

            try
            {
                // Real dynamite is spawned only when IsMultiplayerClientOnly() is false and an
                // ItemManager exists. Any exception in this block is swallowed, so the effects
                // below still run.
                if (!IsMultiplayerClientOnly() && ItemManager.Instance != null)
                {
                    // FindObjectsOfTypeAll also returns loaded assets. An Explosive whose scene is
                    // invalid is not a placed instance, and the first such one is used as the
                    // template to spawn.
                    Explosive[] allExplosives = Resources.FindObjectsOfTypeAll<Explosive>();
                    Explosive protoDynamite = null;
                    for (int i = 0; i < allExplosives.Length; i++)
                    {
                        if (allExplosives[i] != null && !allExplosives[i].gameObject.scene.IsValid())
                        {
                            protoDynamite = allExplosives[i];
                            break;
                        }
                    }

                    if (protoDynamite != null)
                    {
                        // The spawned item is used only if it really is an Explosive; otherwise
                        // this path ends quietly.
                        Item dynItem = ItemManager.Instance.SpawnNewItem(protoDynamite, mPos, Quaternion.identity);
                        Explosive dynamiteInst = dynItem as Explosive;

                        if (dynamiteInst != null)
                        {
                            // Every renderer, including inactive children, is hidden so only the
                            // blast is seen and no dynamite model appears at the mine.
                            Renderer[] dRends = dynamiteInst.GetComponentsInChildren<Renderer>(true);
                            for (int i = 0; i < dRends.Length; i++)
                            {
                                if (dRends[i] != null)
                                {
                                    dRends[i].enabled = false;
                                }
                            }

                            try
                            {
                                // The explosion is credited to the local player. A failure here is
                                // ignored, and the watchdog is still attached afterwards.
                                dynamiteInst.ForceExplode(Player.LocalPlayer, true);
                            }
                            catch { }

                            // The watchdog gets both the explosive and its owner player set on it.
                            RpgDynamiteWatchdog dogWatchdog =
                                dynamiteInst.gameObject.AddComponent<RpgDynamiteWatchdog>();
                            dogWatchdog.TargetExplosive = dynamiteInst;
                            dogWatchdog.OwnerPlayer = Player.LocalPlayer;
                        }
                    }
                }
            }
            catch { }

            try
            {
                // Each effect below has its own try, so a missing particle or clip does not stop
                // the next one.
                ParticleManager.Play("Explosion", mPos);
            }
            catch { }

            try
            {
                AudioSource.PlayClipAtPoint(
                    ProceduralGunAudio.GetExplosionClip(),
                    mPos,
                    1f
                );
            }
            catch { }

            // A second, non-positional copy of the explosion sound at 0.85 volume, outside any
            // try.
            ProceduralGunAudio.PlayOneShot(
                ProceduralGunAudio.GetExplosionClip(),
                0.85f
            );

            // A separate object at the blast point that carries the RPGExplosionAnim.
            GameObject animObj = new GameObject("Reelbound_SeaMineDynamiteVFX");
            animObj.transform.position = mPos;

            RPGExplosionAnim anim =
                animObj.AddComponent<RPGExplosionAnim>();

            anim.Init(mPos);

            // Twenty cube shards flung outward at speed 8.5, alternating orange on even i and dark
            // grey on odd i.
            for (int i = 0; i < 20; i++)
            {
                Spawn3DFxPart(
                    PrimitiveType.Cube,
                    mPos,
                    Random.rotation,
                    Vector3.one * 0.26f,
                    (i % 2 == 0)
                        ? new Color(1.0f, 0.42f, 0.10f)
                        : new Color(0.20f, 0.22f, 0.25f),
                    0.85f,
                    Random.onUnitSphere * 8.5f,
                    true
                );
            }

            // A mine set off locally always hurts the local player. A remote one hurts the player
            // only within 4.5 m.
            Vector3 truePos = GetTruePlayerWorldPos();

            if (!fromRemote ||
                Vector3.Distance(mPos, truePos) <= 4.5f)
            {
                Vector3 dirS = truePos - mPos;

                // If the player is on top of the mine (under 0.1 m), the push direction falls back
                // to straight up so it is not a zero vector.
                if (dirS.sqrMagnitude < 0.01f)
                {
                    dirS = Vector3.up;
                }
                else
                {
                    dirS.Normalize();
                }

                // Fixed 80 damage, pushed from the mine toward the player.
                ApplyUnderwaterHazardDamageToLocalPlayer(
                    80,
                    mPos,
                    dirS
                );

                try
                {
                    Player lpMine = Player.LocalPlayer;

                    if (
                        lpMine != null &&
                        lpMine.Movement != null
                    )
                    {
                        // The movement rigidbody is read from the private field "_rig" by
                        // reflection. If that field is missing or null, the component on the
                        // movement object is used instead.
                        FieldInfo mrFieldC =
                            typeof(PlayerMovement).GetField(
                                "_rig",
                                BindingFlags.NonPublic |
                                BindingFlags.Public |
                                BindingFlags.Instance
                            );

                        Rigidbody mineRb =
                            (mrFieldC != null)
                                ? (mrFieldC.GetValue(lpMine.Movement)
                                    as Rigidbody)
                                : null;

                        if (mineRb == null)
                        {
                            mineRb =
                                lpMine.Movement.GetComponent<Rigidbody>();
                        }

                        if (mineRb != null)
                        {
                            // VelocityChange ignores mass, so the player gains 14 m/s away from
                            // the mine plus 5 m/s up, whatever their weight.
                            mineRb.AddForce(
                                dirS * 14f +
                                Vector3.up * 5f,
                                ForceMode.VelocityChange
                            );
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Pays out and ends the nest. It is called with false when the local player collects the
        /// fifth pearl, and with true when a completion comes from another player.
        /// </summary>
        private static void CompleteLeviathansNest(bool fromRemote)
        {
            // If the event is not active, nothing happens: no rewards, no jingle and no teardown.
            if (!isLeviathanNestActive)
            {
                return;
            }

            // A local completion always pays. A remote one pays only while suppressKillRewards is
            // false.
            if (!fromRemote || !suppressKillRewards)
            {
                PerkPoints++;

                // The counter is incremented before the id is built, so the second clear on one
                // island yields "leviathan_<key>_2".
                leviathanCompletionCounter++;
                string levItId =
                    "leviathan_" +
                    GetCurrentIslandKey() +
                    "_" +
                    leviathanCompletionCounter;

                // The gun token is granted only for an id not seen before, so a repeated id does
                // not pay twice.
                if (!IslandsAwardedGunToken.Contains(levItId))
                {
                    IslandsAwardedGunToken.Add(levItId);
                    GunTokens++;
                }

                // Paid once: through MoneyManager for a solo host, else kept as this player's local bonus.
                AddLocalPlayerOnlyMoney(500);

                // Only the player who finished the event broadcasts the token id to the lobby.
                if (!fromRemote)
                {
                    BroadcastLobbyGunTokenReward(levItId);
                }
            }
            // The jingle, message and teardown run even when the reward branch was skipped.
            ProceduralGunAudio.PlayOneShot(
                ProceduralGunAudio.GetGunUnlockJingleClip(),
                0.92f
            );

            ShowNotification(
                "LEVIATHAN'S NEST CLEARED! +1 Gun Token (Lobby), +1 Card Pack & +$500!"
            );

            // The same teardown as the timeout path: end the event, destroy any cobble preview,
            // and set the cobble timer to -1.
            EndWorldEvent();

            if (cobblePreviewObj != null)
            {
                Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }

            cobblePlaceTimer = -1f;
        }

        /// <summary>
        /// Per-frame tick of the nest event, given the frame time dt. The boss logic runs only
        /// while leviathanBossRoot exists. The mine, vent and pearl checks run every call, and the
        /// timeout check runs last unless five pearls ended the event earlier.
        /// </summary>
        private void UpdateLeviathansNest(float dt)
        {
            // The event timer is checked only at the end, so the pearl collected on the last frame
            // still counts.
            activeWorldEventTimer -= dt;

            // Each vent cooldown falls toward zero and is clamped there; a vent is ready again
            // when its value reads 0.
            for (int vc = 0; vc < leviathanVentCooldowns.Length; vc++)
            {
                if (leviathanVentCooldowns[vc] > 0f)
                {
                    leviathanVentCooldowns[vc] = Mathf.Max(
                        0f,
                        leviathanVentCooldowns[vc] - dt
                    );
                }
            }

            Vector3 truePos = GetTruePlayerWorldPos();
            Camera pCam = GetPlayerCamera();
            // With no camera, the head is taken to be 1.4 m above the player's feet. This head
            // point is used for pearl reach and scratch effects.
            Vector3 headPos = (pCam != null) ? pCam.transform.position : (truePos + Vector3.up * 1.4f);

            if (leviathanBossRoot != null)
            {
                if (leviathanAttackCooldown > 0f)
                {
                    leviathanAttackCooldown = Mathf.Max(0f, leviathanAttackCooldown - dt);
                }

                Vector3 bossPos = leviathanBossRoot.transform.position;
                // If the water query throws, 0 is used as the surface height.
                float waterLevel = 0f;

                try
                {
                    waterLevel = WaterManager.GetWaterHeight(bossPos);
                }
                catch { }

                Vector3 toPlayerVec = truePos - bossPos;
                float distToPlayer = toPlayerVec.magnitude;

                Vector3 targetPos = bossPos;
                float moveSpeed = 12f;

                 // The player counts as underwater if any one of three tests passes: the scuba
                 // flag, the camera being underwater, or the feet being more than 0.65 m below the
                 // surface at the boss's position.
                 bool playerIsUnderwater =
                    scubaIsUnderwater ||
                     IsPlayerCameraUnderwater() ||
                     truePos.y < (waterLevel - 0.65f);

                // State 0: Orbiting Nest (submerged depth)
                if (leviathanState == 0)
                {
                    // Circles the nest at 28 m radius, 3.8 m below the surface, bobbing ±0.8 m at
                    // 1.4 rad/s.
                    leviathanOrbitAngle += dt * 0.55f;
                     Vector3 orbitTarget = new Vector3(
                        leviathanNestCenter.x + Mathf.Cos(leviathanOrbitAngle) * 28f,
                        waterLevel - 3.8f +
Mathf.Sin(Time.time * 1.4f) * 0.8f,
                        leviathanNestCenter.z + Mathf.Sin(leviathanOrbitAngle) * 28f
                    );

                    targetPos = orbitTarget;
                    moveSpeed = 12f;

                    if (leviathanAttackCooldown <= 0f)
                    {
                        // An ambush starts only when the cooldown is over and the player is
                        // underwater within 42 m.
                        if (playerIsUnderwater && distToPlayer < 42f)
                        {
                            leviathanState = 1;
                            // The roar gets quieter with distance. At 24 m: 1 − 24/48 = 0.5, times
                            // 0.2 = 0.1. At 41 m the factor is about 0.15, giving about 0.03. The
                            // clamp keeps the volume at no less than 0.016.
                            float levRLvl = Mathf.Clamp(1f - (distToPlayer / 48f), 0.08f, 1f) * 0.2f;
                            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLeviathanRoarClip(), levRLvl);
                        }
                    }
                }
                // State 1: Ambush & Rise (targets player depth)
                else if (leviathanState == 1)
                {
                    // Player exited water — retreat
                    if (!playerIsUnderwater)
                    {
                        // The boss gives up the ambush and retreats as soon as the player is out
                        // of the water.
                        leviathanState = 3;
                        leviathanAttackCooldown = 7.5f;
                    }
                    else
                    {
                        // Follows the player's x and z but never rises above 1.45 m under the
                        // surface, so a player near the top is chased from below.
                        targetPos = new Vector3(
                            truePos.x,
                            Mathf.Min(truePos.y + 0.4f, waterLevel - 1.45f),
                            truePos.z
                        );

                        moveSpeed = 17f;

                        // Closing within 3.6 m starts a scratch. Beyond 46 m the boss returns to
                        // orbiting. The gap from the 42 m trigger means a player near 42 m does
                        // not flip the state back and forth.
                        if (distToPlayer <= 3.6f)
                        {
                            leviathanState = 2;
                            leviathanScratchTimer = 0f;
                            leviathanDidDealScratchDmg = false;
                        }
                        else if (distToPlayer > 46f)
                        {
                            leviathanState = 0;
                            leviathanAttackCooldown = 7.5f;
                        }
                    }
                }
                // State 2: Clawed Scratch Attack Animation
                else if (leviathanState == 2)
                {
                    // During the scratch the boss drifts slowly at 4 m/s toward a point 0.5 m
                    // above the player.
                    leviathanScratchTimer += dt;
                    targetPos = truePos + Vector3.up * 0.5f;
                    moveSpeed = 4f;

                    // animC runs from 0 to 1 over 0.55 s. Its sine, windUp, rises to 1 at the
                    // midpoint and falls back, so the arms and jaw open and close once.
                    float animC = Mathf.Clamp01(leviathanScratchTimer / 0.55f);
                    float windUp = Mathf.Sin(animC * Mathf.PI);

                    // The two arms use the same pitch with mirrored yaw and roll, so they swing in
                    // toward each other.
                    if (leviathanArmL != null)
                    {
                        leviathanArmL.localRotation =
                            Quaternion.Euler(
                                -45f * windUp,
                                38f * windUp,
                                -25f * windUp
                            );
                    }

                    if (leviathanArmR != null)
                    {
                        leviathanArmR.localRotation =
                            Quaternion.Euler(
                                -45f * windUp,
                                -38f * windUp,
                                25f * windUp
                            );
                    }

                    if (leviathanJawLower != null)
                    {
                        leviathanJawLower.localRotation =
                            Quaternion.Euler(
                                28f * windUp,
                                0f,
                                0f
                            );
                    }

                    // The hit lands once, at 42% of the animation, about 0.23 s in.
                    if (!leviathanDidDealScratchDmg && animC >= 0.42f)
                    {
                        leviathanDidDealScratchDmg = true;

                        ProceduralGunAudio.PlayOneShot(
                            ProceduralGunAudio
                                .GetLeviathanScratchClip(),
                            0.25f
                        );

                        // Ten thin red slivers appear 1.1 m in front of the camera, or one unit
                        // along world forward when there is no camera.
                        for (int scp = 0; scp < 10; scp++)
                        {
                            Spawn3DFxPart(
                                PrimitiveType.Cube,
                                headPos +
                                (
                                    (pCam != null)
                                        ? (pCam.transform.forward * 1.1f)
                                        : Vector3.forward
                                ),
                                Random.rotation,
                                new Vector3(
                                    0.06f,
                                    0.48f,
                                    0.06f
                                ),
                                new Color(
                                    1.0f,
                                    0.14f,
                                    0.14f
                                ),
                                0.35f,
                                Random.onUnitSphere * 3.5f,
                                false
                            );
                        }

                        // Damage needs 4.4 m, a bit more than the 3.6 m that started the scratch,
                        // so a small drift during the wind-up still hits.
                        if (distToPlayer <= 4.4f)
                        {
                            Vector3 scrDir =
                                (truePos - bossPos).normalized;

                            ApplyUnderwaterHazardDamageToLocalPlayer(
                                18,
                                bossPos,
                                scrDir
                            );
                        }
                    }

                    // At the end of the animation the arms and jaw are snapped back to rest before
                    // retreating, so no half-open pose is left.
                    if (leviathanScratchTimer >= 0.55f)
                    {
                        if (leviathanArmL != null)
                        {
                            leviathanArmL.localRotation =
                                Quaternion.identity;
                        }

                        if (leviathanArmR != null)
                        {
                            leviathanArmR.localRotation =
                                Quaternion.identity;
                        }

                        if (leviathanJawLower != null)
                        {
                            leviathanJawLower.localRotation =
                                Quaternion.identity;
                        }

                        leviathanState = 3;
                        leviathanAttackCooldown =
                            Random.Range(7.5f, 11.5f);
                    }
                }
                // State 3: Retreat
                else if (leviathanState == 3)
                {
                    // The boss flees horizontally away from the player, toward a point 34 m beyond
                    // them at 4.2 m depth. If the boss sits almost on the player, it flees along
                    // world forward.
                    Vector3 toAway = (bossPos - truePos);
                    toAway.y = 0f;

                    if (toAway.sqrMagnitude < 0.1f)
                    {
                        toAway = Vector3.forward;
                    }

                    toAway.Normalize();

                    targetPos =
                        truePos + toAway * 34f;

                    targetPos.y =
                        waterLevel - 4.2f;

                    moveSpeed = 15.5f;

                    // At 29 m it goes back to orbiting. The cooldown is left as it is, so it keeps
                    // counting down.
                    if (distToPlayer >= 29f)
                    {
                        leviathanState = 0;
                    }
                }

                Vector3 moveDir = targetPos - bossPos;

                // Movement is skipped within about 0.22 m of the target (sqrt 0.05), which avoids
                // jitter and a zero-length normalize.
                if (moveDir.sqrMagnitude > 0.05f)
                {
                    Vector3 moveNorm =
                        moveDir.normalized;

                    // A fixed-speed step. For example, at 17 m/s and dt 0.016 the boss moves about
                    // 0.27 m.
                    Vector3 nextPos =
                        bossPos +
                        moveNorm * moveSpeed * dt;

                    // The surface is sampled again at the next position, because the water height
                    // can differ there from the height at the boss.
                    float dynWaterLvl =
                        waterLevel;

                    try
                    {
                        dynWaterLvl =
                            WaterManager.GetWaterHeight(
                                nextPos
                            );
                    }
                    catch { }

                    // The boss is never closer than 1.4 m to the surface.
                    nextPos.y =
                        Mathf.Min(
                            nextPos.y,
                            dynWaterLvl - 1.4f
                        );

                    RaycastHit levMHit;

                    // The ray starts 3 m above the surface and runs down 30 m, skipping Unity's
                    // built-in Ignore Raycast (2) and Water (4) layers and all triggers.
                    if (Physics.Raycast(
                        new Vector3(
                            nextPos.x,
                            dynWaterLvl + 3f,
                            nextPos.z
                        ),
                        Vector3.down,
                        out levMHit,
                        30f,
                        ~((1 << 2) | (1 << 4)),
                        QueryTriggerInteraction.Ignore
                    ))
                    {
                        // Ground higher than 2.1 m below the surface counts as too shallow. The
                        // step is redirected horizontally toward the nest centre, and the boss is
                        // held at least 2.2 m deep.
                        if (
                            levMHit.point.y >
                            (dynWaterLvl - 2.1f)
                        )
                        {
                            Vector3 avoidDir =
                                (leviathanNestCenter -
                                 nextPos);

                            avoidDir.y = 0f;

                            if (
                                avoidDir.sqrMagnitude >
                                0.1f
                            )
                            {
                                moveNorm =
                                    avoidDir.normalized;

                                nextPos =
                                    bossPos +
                                    moveNorm *
                                    moveSpeed * dt;
                            }

                            nextPos.y =
                                Mathf.Min(
                                    nextPos.y,
                                    dynWaterLvl - 2.2f
                                );

                            // Hitting shallows during an ambush cancels it, so the boss does not
                            // chase a player onto a reef.
                            if (leviathanState == 1)
                            {
                                leviathanState = 3;
                                leviathanAttackCooldown = 7.5f;
                            }
                        }
                        else
                        {
                            // Over deep enough water the boss keeps 1.05 m above the seabed. The
                            // surface cap is applied after that, so it wins when the two conflict.
                            nextPos.y =
                                Mathf.Max(
                                    nextPos.y,
                                    levMHit.point.y +
                                    1.05f
                                );

                            nextPos.y =
                                Mathf.Min(
                                    nextPos.y,
                                    dynWaterLvl -
                                    1.4f
                                );
                        }
                    }

                    leviathanBossRoot.transform.position =
                        nextPos;

                    // Turns toward the direction of travel at a rate of 6.5 × dt per frame instead
                    // of snapping.
                    leviathanBossRoot.transform.rotation =
                        Quaternion.Slerp(
                            leviathanBossRoot.transform.rotation,
                            Quaternion.LookRotation(
                                moveNorm
                            ),
                            6.5f * dt
                        );
                }

                // The chain anchor starts 0.18 m behind the root. Each spine segment is then
                // pulled to 0.5 m from the one before it, so the body trails the head.
                Vector3 headPosVec =
                    leviathanBossRoot.transform.position -
                    (leviathanBossRoot.transform.forward * 0.18f);

                for (
                    int sgIdx = 0;
                    sgIdx < leviathanSpineSegs.Count;
                    sgIdx++
                )
                {
                    Transform sg =
                        leviathanSpineSegs[sgIdx];

                    if (sg == null)
                    {
                        continue;
                    }

                    Vector3 sgVec =
                        sg.position - headPosVec;

                    // A segment sitting on its anchor is left where it is and becomes the next
                    // anchor, which avoids normalizing a zero vector.
                    if (sgVec.sqrMagnitude <=
                        0.001f)
                    {
                        headPosVec = sg.position;
                        continue;
                    }

                    Vector3 sgDir =
                        sgVec.normalized;

                    // A sideways sine wave of amplitude 0.08, delayed 0.55 rad per segment, so the
                    // ripple travels down the body.
                    float wavePh =
                        Mathf.Sin(
                            Time.time * 7.5f -
                            (sgIdx * 0.55f)
                        ) * 0.08f;

                    Vector3 perp =
                        Vector3.Cross(
                            Vector3.up,
                            sgDir
                        ).normalized;

                    Vector3 snPos =
                        headPosVec +
                        (
                            sgDir +
                            perp * wavePh
                        ).normalized *
                        0.5f;

                    // Segments stay at least 1.3 m under the surface measured at the boss, so the
                    // tail never pokes out of the water.
                    snPos.y =
                        Mathf.Min(
                            snPos.y,
                            waterLevel - 1.3f
                        );

                    sg.position = snPos;

                    // Each segment faces the link it follows.
                    sg.rotation =
                        Quaternion.LookRotation(
                            (
                                headPosVec - sg.position
                            ).normalized
                        );

                    headPosVec = sg.position;
                }
            }

            // Null slots are left by mines that already blew up and are skipped. A live mine spins
            // at 18°/s and goes off when the player's feet come within 2.85 m.
            for (
                int mIdx = 0;
                mIdx < leviathanMineObjs.Count;
                mIdx++
            )
            {
                GameObject mObj =
                    leviathanMineObjs[mIdx];

                if (mObj == null)
                {
                    continue;
                }

                mObj.transform.Rotate(
                    0f,
                    18f * dt,
                    0f
                );

                float dToP =
                    Vector3.Distance(
                        mObj.transform.position,
                        truePos
                    );

                if (dToP <= 2.85f)
                {
                    DetonateSeaMine(
                        mIdx,
                        mObj.transform.position
                    );
                }
            }

            // At most two vents are used, matching the two cooldown slots. Each vent needs a scuba
            // kit and the player within 2.8 m.
            for (
                int vIdx = 0;
                vIdx < leviathanVentObjs.Count && vIdx < 2;
                vIdx++
            )
            {
                GameObject vObj =
                    leviathanVentObjs[vIdx];

                if (vObj == null)
                {
                    continue;
                }

                if (leviathanVentCooldowns[vIdx] > 0f)
                {
                    continue;
                }

                if (!IsWearingScubaKit())
                {
                    continue;
                }

                float dV =
                    Vector3.Distance(
                        truePos,
                        vObj.transform.position
                    );

                if (dV <= 2.8f)
                {
                    float curOMax =
                        GetScubaMaxOxygen();

                    // A vent only fires when the tank is more than 0.5 s short of full, so
                    // standing on it with a full tank does not use up its cooldown.
                    if (scubaOxygen <
                        (curOMax - 0.5f))
                    {
                        leviathanVentCooldowns[vIdx] = 8f;

                        // Adds 12 s, capped at the maximum. For example, with a 60 s maximum and
                        // 55 s left, the tank becomes 60.
                        scubaOxygen =
                            Mathf.Min(
                                curOMax,
                                scubaOxygen +
                                12f
                            );

                        ProceduralGunAudio.PlayOneShot(
                            ProceduralGunAudio.GetScubaBreathClip(),
                            0.72f
                        );

                        ShowNotification(
                            "THERMAL VENT: +12s Scuba Oxygen!"
                        );
                    }
                }
            }

            // The nearest-pearl search starts fresh each frame. leviathanPearlRange starts as the
            // 3.4 m reach and shrinks to each better match, so the loop ends with the closest
            // pearl.
            leviathanNearbyPearlIdx = -1;

            float leviathanPearlRange = 3.4f;

            for (
                int pIdx = 0;
                pIdx < leviathanPearlObjs.Count;
                pIdx++
            )
            {
                GameObject pObj =
                    leviathanPearlObjs[pIdx];

                if (pObj == null)
                {
                    continue;
                }

                pObj.transform.Rotate(
                    0f,
                    55f * dt,
                    0f
                );

                float dP =
                    Vector3.Distance(
                        truePos,
                        pObj.transform.position
                    );

                float dHeadP =
                    Vector3.Distance(
                        headPos,
                        pObj.transform.position
                    );

                // The player's feet and head are both tried, so a pearl at face height or by the
                // ankles counts alike.
                float bestPDist =
                    Mathf.Min(dP, dHeadP);

                if (bestPDist <
                    leviathanPearlRange)
                {
                    leviathanPearlRange =
                        bestPDist;

                    leviathanNearbyPearlIdx =
                        pIdx;
                }
            }

                    // A pearl within 1.55 m is picked up automatically. Anything else within reach
                    // needs E.
                    if (
                leviathanNearbyPearlIdx >= 0
            )
            {
                if (
                    (
                        leviathanPearlRange <=
                        1.55f
                    ) ||
                    CheckKeyDown(
                        Key.E,
                        KeyCode.E
                    )
                )
                {
                    int collectedPearlIdx =
                        leviathanNearbyPearlIdx;

                    GameObject collectedPearlObj =
                        leviathanPearlObjs[collectedPearlIdx];

                    Vector3 pPos =
                        collectedPearlObj != null
                            ? collectedPearlObj.transform.position
                            : truePos;

                    if (
                        collectedPearlObj != null
                    )
                    {
                        Object.Destroy(
                            collectedPearlObj
                        );
                    }

                    // The slot is set to null rather than removed, keeping other pearls' indices
                    // stable for the broadcast index.
                    leviathanPearlObjs[
                        collectedPearlIdx
                    ] = null;

                    leviathanNearbyPearlIdx = -1;

                    leviathanPearlsCollected++;

                    for (int vPar = 0; vPar < 14; vPar++)
                    {
                        Spawn3DFxPart(
                            PrimitiveType.Cube,
                            pPos,
                            Random.rotation,
                            Vector3.one *
                            0.14f,
                            new Color(
                                0.28f,
                                0.96f,
                                1.0f
                            ),
                            0.7f,
                            Random.onUnitSphere * 4.5f,
                            false
                        );
                    }

                    ProceduralGunAudio.PlayOneShot(
                        ProceduralGunAudio
                            .GetReloadClackClip(),
                        0.85f
                    );

                    // Event code 12. The low 4 bits hold the pearl index and the next 4 bits the
                    // running count. For example, pearl 2 as the third one gives 2 | (3 << 4) =
                    // 50. An index above 15 wraps under the mask.
                    if (IsMultiplayerConnected())
                    {
                        BroadcastWorldEventState(
                            12,
                            pPos,
                            (collectedPearlIdx & 0xF) |
                            ((leviathanPearlsCollected & 0xF) << 4)
                        );
                    }

                    // The fifth pearl completes the event and returns, so this frame shows no
                    // pearl message and runs no timeout check.
                    if (
                        leviathanPearlsCollected >= 5
                    )
                    {
                        CompleteLeviathansNest(false);
                        return;
                    }

                    ShowNotification(
                        string.Format(
                            "ABYSSAL PEARL COLLECTED! ({0}/5)",
                            leviathanPearlsCollected
                        )
                    );
                }
            }

            // The count is read before EndWorldEvent, so the message shows how many pearls were
            // held when time ran out.
            if (activeWorldEventTimer <= 0f)
            {
                int pearlsAtEnd = leviathanPearlsCollected;
                EndWorldEvent();

                if (cobblePreviewObj != null)
                {
                    Object.Destroy(cobblePreviewObj);
                    cobblePreviewObj = null;
                }

                cobblePlaceTimer = -1f;

                ShowNotification(
                    string.Format(
                        "WORLD EVENT ENDED: The Leviathan's Nest sank into the abyss ({0}/5 Pearls).",
                        pearlsAtEnd
                    )
                );
            }
        }

        /// <summary>
        /// Finds a standing point on island 0. First it tries the private "_spawnPosition" object
        /// read by reflection, then the island position raised 2 m. A point within 1 m of the
        /// origin counts as unset. If both fail, or anything throws, it returns a fixed fallback
        /// point.
        /// </summary>
        private static Vector3 GetStarterIslandSafePos()
        {
            try
            {
                IslandInfo stInfo = IslandManager.GetIslandInfo(0);

                if (stInfo != null)
                {
                    FieldInfo spFld = typeof(IslandInfo)
                        .GetField(
                            "_spawnPosition",
                            BindingFlags.NonPublic | BindingFlags.Public |
                            BindingFlags.Instance
                        );

                    if (spFld != null)
                    {
                        GameObject spObj = spFld.GetValue(stInfo) as GameObject;

                        if (spObj != null && spObj.transform.position.sqrMagnitude > 1f)
                        {
                            return spObj.transform.position;
                        }
                    }

                    if (stInfo.IslandPosition.sqrMagnitude > 1f)
                    {
                        return stInfo.IslandPosition + Vector3.up * 2.0f;
                    }
                }
            }
            catch { }

            return new Vector3(-199.3f, 2.7f, 600.7f);
        }

        /// <summary>
        /// Builds a coloured material. The colour is set both through .color and through _BaseColor
        /// when the shader has it, and smoothness and metallic are applied only where those
        /// properties exist. Emission is turned on only if a channel is above 0.001, so the default
        /// all-zero emit leaves it off.
        /// </summary>
        private static Material CreateKrakenUrpMat(
            Color col,
            Color emit = default(Color),
            float smoothness = 0.35f,
            float metallic = 0.10f
        )
        {
            // The shader comes from CustomWeaponModels.GetColoredShader. Each call makes a new
            // Material instance.
            Shader colSh = CustomWeaponModels.GetColoredShader();
            Material m = new Material(colSh);

            m.color = col;

            if (m.HasProperty("_BaseColor"))
            {
                m.SetColor("_BaseColor", col);
            }

            if (m.HasProperty("_Smoothness"))
            {
                m.SetFloat("_Smoothness", smoothness);
            }

            if (m.HasProperty("_Metallic"))
            {
                m.SetFloat("_Metallic", metallic);
            }

            if (
                emit.r > 0.001f ||
                emit.g > 0.001f ||
                emit.b > 0.001f
            )
            {
                m.EnableKeyword("_EMISSION");

                if (m.HasProperty("_EmissionColor"))
                {
                    m.SetColor("_EmissionColor", emit);
                }
            }

            return m;
        }

        /// <summary>
        /// Builds the stone pedestal, sword, light and beam once. Later calls return at once while
        /// the root still exists.
        /// </summary>
        private static void EnsureKrakenPedestal()
        {
            if (krakenPedestalRoot != null)
            {
                return;
            }

            // The same fallback point GetStarterIslandSafePos uses, in case the island lookup
            // fails.
            Vector3 islandZero =
                new Vector3(
                    -199.3f,
                    2.7f,
                    600.7f
                );

            try
            {
                IslandInfo iZero =
                    IslandManager.GetIslandInfo(0);

                if (
                    iZero != null &&
                    iZero.IslandPosition.sqrMagnitude > 1f
                )
                {
                    // Shifted 0.7 m on x and z from the island position.
                    islandZero =
                        new Vector3(
                            iZero
                                .IslandPosition
                                .x + 0.7f,
                            iZero
                                .IslandPosition
                                .y,
                            iZero
                                .IslandPosition
                                .z + 0.7f
                        );
                }
            }
            catch { }

            // If the water query fails, the sea level is taken as -0.2.
            float seaLevel = -0.2f;

            try
            {
                seaLevel =
                    WaterManager
                        .GetWaterHeight(
                            islandZero
                        );
            }
            catch { }

            Vector3 foundPos = Vector3.zero;
            float maxSurfaceY = float.MinValue;

            // Casts from 45 m above down 85 m, so it reaches 40 m below the point. RaycastAll
            // returns hits in no fixed order, so the loop keeps the highest one itself.
            RaycastHit[] allHits =
                Physics.RaycastAll(
                    islandZero +
                    (Vector3.up * 45f),
                    Vector3.down,
                    85f,
                    ~((1 << 2) | (1 << 4)),
                    QueryTriggerInteraction.Ignore
                );

            for (
                int hIdx = 0;
                hIdx < allHits.Length;
                hIdx++
            )
            {
                if (
                    allHits[hIdx].collider == null
                )
                {
                    continue;
                }

                // Only hits more than 0.5 m above sea level count, so the pedestal lands on dry
                // ground rather than the seabed.
                if (
                    allHits[hIdx]
                        .point
                        .y >
                    (seaLevel + 0.5f) &&
                    allHits[hIdx]
                        .point
                        .y >
                    maxSurfaceY
                )
                {
                    maxSurfaceY =
                        allHits[hIdx]
                            .point
                            .y;

                    foundPos =
                        allHits[hIdx]
                            .point;
                }
            }

            // With no usable hit, the pedestal is placed at a fixed height of 2.2 m.
            if (
                maxSurfaceY ==
                float.MinValue
            )
            {
                foundPos =
                    new Vector3(
                        islandZero.x,
                        2.2f,
                        islandZero.z
                    );
            }

            krakenPedestalPos =
                foundPos;

            Vector3 basePos =
                krakenPedestalPos;

            krakenPedestalRoot =
                new GameObject(
                    "Kraken_MasterSwordPedestal"
                );

            krakenPedestalRoot.transform
                .position = basePos;

            // One grey stone material is shared by all four pedestal blocks.
            Material pedMat =
                CreateKrakenUrpMat(
                    new Color(
                        0.46f,
                        0.48f,
                        0.54f
                    ),
                    default(Color),
                    0.25f,
                    0.05f
                );

            // 3 round stone tiers
            GameObject tierBottom =
                GameObject.CreatePrimitive(
                    PrimitiveType
                        .Cylinder
                );

            // A Unity cylinder is 2 units tall, so scale 0.60 makes this tier 1.2 m tall. Centred
            // at -0.66, it spans -1.26 to -0.06 and sinks into the ground below the hit point.
            tierBottom.transform
                .SetParent(
                    krakenPedestalRoot
                        .transform,
                    false
                );

            tierBottom
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    -0.66f,
                    0f
                );

            tierBottom
                .transform
                .localScale =
                new Vector3(
                    2.6f,
                    0.60f,
                    2.6f
                );

            tierBottom
                .GetComponent<Renderer>()
                .material =
                pedMat;

            GameObject tierMid =
                GameObject.CreatePrimitive(
                    PrimitiveType
                        .Cylinder
                );

            tierMid
                .transform
                .SetParent(
                    krakenPedestalRoot
                        .transform,
                    false
                );

            // Scale 0.12 gives 0.24 m of height, spanning -0.10 to 0.14. It overlaps the bottom
            // tier, so there is no gap between them.
            tierMid
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    0.02f,
                    0f
                );

            tierMid
                .transform
                .localScale =
                new Vector3(
                    2.7f,
                    0.12f,
                    2.7f
                );

            tierMid
                .GetComponent<Renderer>()
                .material =
                pedMat;

            GameObject tierTop =
                GameObject.CreatePrimitive(
                    PrimitiveType
                        .Cylinder
                );

            tierTop
                .transform
                .SetParent(
                    krakenPedestalRoot
                        .transform,
                    false
                );

            // The top tier spans 0.10 to 0.34 and is narrower, at 1.95, which forms a step.
            tierTop
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    0.22f,
                    0f
                );

            tierTop
                .transform
                .localScale =
                new Vector3(
                    1.95f,
                    0.12f,
                    1.95f
                );

            tierTop
                .GetComponent<Renderer>()
                .material =
                pedMat;

            GameObject pedHilt =
                GameObject.CreatePrimitive(
                    PrimitiveType
                        .Cube
                );

            pedHilt
                .transform
                .SetParent(
                    krakenPedestalRoot
                        .transform,
                    false
                );

            // The cube block spans 0.29 to 0.71 and holds the sword.
            pedHilt
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    0.50f,
                    0f
                );

            pedHilt
                .transform
                .localScale =
                new Vector3(
                    1.00f,
                    0.42f,
                    1.00f
                );

            pedHilt
                .GetComponent<Renderer>()
                .material =
                pedMat;

            krakenPedestalSwordObj =
                new GameObject(
                    "Pedestal_MasterSword"
                );

            krakenPedestalSwordObj
                .transform
                .SetParent(
                    krakenPedestalRoot
                        .transform,
                    false
                );

            // The sword root sits 0.98 m above the base. Its blade spans 0.61 to 1.31, so the
            // lower 0.1 m is buried in the block top at 0.71.
            krakenPedestalSwordObj
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    0.98f,
                    0f
                );

            Material swBlade =
                CreateKrakenUrpMat(
                    new Color(
                        0.24f,
                        0.34f,
                        0.85f
                    ),
                    default(Color),
                    0.75f,
                    0.80f
                );

            Material swHilt =
                CreateKrakenUrpMat(
                    new Color(
                        0.98f,
                        0.82f,
                        0.22f
                    ),
                    default(Color),
                    0.85f,
                    0.90f
                );

            // The emissive material, despite its name. It is pale blue with blue glow and is used
            // for the blade.
            Material swRed =
                CreateKrakenUrpMat(
                    new Color(
                        0.86f,
                        0.94f,
                        1.0f
                    ),
                    new Color(
                        0.22f,
                        0.55f,
                        1.0f
                    ),
                    0.90f,
                    0.90f
                );

            GameObject sBlade =
                GameObject.CreatePrimitive(
                    PrimitiveType
                        .Cube
                );

            sBlade
                .transform
                .SetParent(
                    krakenPedestalSwordObj
                        .transform,
                    false
                );

            sBlade
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    -0.02f,
                    0f
                );

            sBlade
                .transform
                .localScale =
                new Vector3(
                    0.09f,
                    0.70f,
                    0.028f
                );

            // The blade gets the glowing material, the guard gets swBlade and the grip gets
            // swHilt.
            sBlade
                .GetComponent<Renderer>()
                .material =
                swRed;

            GameObject sGuard =
                GameObject.CreatePrimitive(
                    PrimitiveType
                        .Cube
                );

            sGuard
                .transform
                .SetParent(
                    krakenPedestalSwordObj
                        .transform,
                    false
                );

            sGuard
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    0.34f,
                    0f
                );

            sGuard
                .transform
                .localScale =
                new Vector3(
                    0.44f,
                    0.06f,
                    0.07f
                );

            sGuard
                .GetComponent<Renderer>()
                .material =
                swBlade;

            GameObject sHilt =
                GameObject.CreatePrimitive(
                    PrimitiveType
                        .Cylinder
                );

            sHilt
                .transform
                .SetParent(
                    krakenPedestalSwordObj
                        .transform,
                    false
                );

            // The 0.28 m grip sits at 1.34 to 1.62 in world height above the base, just under
            // where the beam starts.
            sHilt
                .transform
                .localPosition =
                new Vector3(
                    0f,
                    0.50f,
                    0f
                );

            sHilt
                .transform
                .localScale =
                new Vector3(
                    0.055f,
                    0.14f,
                    0.055f
                );

            sHilt
                .GetComponent<Renderer>()
                .material =
                swHilt;

            // A blue point light on the root, with 9 m range.
            Light pLight =
                krakenPedestalRoot
                    .AddComponent<Light>();

            pLight.type =
                LightType.Point;

            pLight.color =
                new Color(
                    0.35f,
                    0.75f,
                    1.0f
                );

            pLight.range =
                9f;

            pLight.intensity =
                2.6f;

            LineRenderer pBeam =
                krakenPedestalRoot
                    .AddComponent<LineRenderer>();

            pBeam.positionCount =
                2;

            pBeam.startWidth =
                0.09f;

            pBeam.endWidth =
                0.02f;

            // LineRenderer works in world space by default, so its points are given as world
            // positions. The beam starts at 1.65 m, just above the grip top, and rises to 7.5 m.
            pBeam.SetPosition(
                0,
                basePos +
                (Vector3.up * 1.65f)
            );

            pBeam.SetPosition(
                1,
                basePos +
                (Vector3.up * 7.5f)
            );

            // The glow colour is doubled, so emission goes above 1 and the beam looks brighter
            // than the sword's glow.
            pBeam.material =
                CreateKrakenUrpMat(
                    new Color(
                        0.25f,
                        0.85f,
                        1.0f
                    ),
                    new Color(
                        0.25f,
                        0.85f,
                        1.0f
                    ) *
                    2.0f,
                    0.90f,
                    0.0f
                );
        }

        /// <summary>
        /// Called to use the pedestal. The first draw costs 100,000 and unlocks "master_sword";
        /// once it is owned, each later use costs 5,000 to summon the Kraken again. Both cases
        /// equip the sword, hide the pedestal sword and start a 3.2 s cutscene timer.
        /// </summary>
        private static void TryActivateMasterSwordPedestal()
        {
            if (
                isMasterSwordCutscene ||
                isKrakenArenaActive
            )
            {
                return;
            }

            bool swHave =
                UnlockedCustomGuns.Contains(
                    "master_sword"
                );

            int swCost =
                swHave
                    ? 5000
                    : 100000;

            // Money is checked against the cost before anything changes. A shortfall only plays a
            // click and shows the price formatted with thousands separators.
            if (
                MoneyManager.Money <
                swCost
            )
            {
                ProceduralGunAudio.PlayOneShot(
                    ProceduralGunAudio
                        .GetLowAmmoClickClip(),
                    0.7f
                );

                ShowNotification(
                    string.Format(
                        "Need ${0:N0} to {1}!",
                        swCost,
                        swHave
                            ? "resummon the Kraken"
                            : "pull the Master Sword"
                    )
                );

                return;
            }

            // Money is taken before the unlock, so the first-time purchase is paid for before it
            // is saved.
            DeductPlayerMoney(swCost);

            // The profile is saved only on the first unlock. A later use changes nothing that
            // needs saving here.
            if (!swHave)
            {
                UnlockedCustomGuns.Add(
                    "master_sword"
                );

                SaveCurrentProfile();
            }

            EnsurePlayerHasWeaponAndEquip(
                "master_sword"
            );

            if (
                krakenPedestalSwordObj !=
                null
            )
            {
                // Only the sword model is hidden; the pedestal, light and beam stay.
                krakenPedestalSwordObj
                    .SetActive(
                        false
                    );
            }

            // Setting this flag blocks any further call until it is cleared.
            isMasterSwordCutscene =
                true;

            krakenCutsceneTimer =
                3.2f;

            customInspectTimer =
                0f;

            ProceduralGunAudio
                .PlayOneShot(
                    ProceduralGunAudio
                        .GetGunUnlockJingleClip(),
                    0.95f
                );

            ShowNotification(
                "MASTER SWORD DRAWN! Brace yourself..."
            );
        }

    }
}

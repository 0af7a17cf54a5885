/*
 * Runs the meteor-shower world event for this plugin. TriggerMeteorShower ends any running event,
 * picks an impact delay and point, paints a ground shadow and broadcasts the start. Per-frame
 * calls to UpdateMeteorShowerEvent then drive the storm look and spawn decorative comets. It also
 * grows the shadow and, for the last 4.5 s, flies one impact comet down, calling OnMeteorImpact
 * once elapsed time reaches the delay. OnMeteorImpact hurts and burns a nearby local player; on
 * host or solo it spawns loot whose kinds are packed into one int, and SpawnPackedMeteorLoot
 * unpacks that same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FishNet;
using FishNet.Connection;
using BepInEx;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Seconds from trigger to impact: the host-synced value when one is given, otherwise a
        /// local roll of 10–30 s.
        /// </summary>
        private static float meteorImpactDelay;
        /// <summary>
        /// World point of the strike; the shadow, the impact comet's path, the debris, the blast
        /// distance and the loot drops are all placed from it.
        /// </summary>
        private static Vector3 meteorImpactPos;
        /// <summary>
        /// Countdown to the next decorative comet; reset after each expiry to a random interval
        /// that depends on whether impact has happened.
        /// </summary>
        private static float aestheticCometSpawnTimer;
        /// <summary>
        /// Seconds of burning left, set to 4.05 when the local player is inside the blast radius.
        /// </summary>
        private static float playerBurnTimer;
        /// <summary>
        /// Burn tick countdown, set to 1 s together with playerBurnTimer on a hit.
        /// </summary>
        private static float playerBurnTickTimer;

        // Solo + any client: one live storm / meteor / meat rain only.
        private void TriggerMeteorShower(float syncedDelay = -1f)
        {
            // Called first so the previous event is ended before any meteor field is set; the
            // resets below clear cobble and storm-restore leftovers as well.
            EndWorldEvent();
            if (cobblePreviewObj != null)
            {
                UnityEngine.Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            cobblePlaceTimer = -1f;
            stormRestoreLerp = 0f;
            stormRestoreHadWater = false;
            stormUnderwaterForcedOn = false;
            lastEnforcedCamUnder = false;
            lastWorldEventType = 5;
            isMeteorShowerActive = true;
            meteorShowerElapsed = 0f;
            meteorHasImpacted = false;
            meteorPostImpactTimer = 0f;
            // Any positive syncedDelay is used unchanged; the default of -1 makes each machine
            // roll its own delay.
            meteorImpactDelay = syncedDelay > 0f ? syncedDelay : UnityEngine.Random.Range(10f, 30f);
            // Strike coordinates come from the synced event position when present,
            // so host and clients see the same spot.
            meteorImpactPos = mpSyncedEventPos.HasValue ? mpSyncedEventPos.Value : FindMeteorImpactTarget();

            // Runs before the clouds are dimmed here and before ApplyStormEnvironment is first
            // called in the update.
            EnsureSavedEnvironment();
            DimVanillaSceneClouds(true);
            // The delay goes out in hundredths of a second, rounded: a 17.234 s delay is sent as
            // 1723.
            BroadcastWorldEventState(8, meteorImpactPos, Mathf.RoundToInt(meteorImpactDelay * 100f));

            // Round shadow painted on the ground: a dark outer disc and a red inner core.
            meteorShadowObj = new GameObject("Reelbound_MeteorShadow");
            // Start height only; each update moves the shadow to 0.14 above the higher of ground
            // and water.
            meteorShadowObj.transform.position = meteorImpactPos + Vector3.up * 0.08f;

            // Falls back to the colored shader if Sprites/Default is missing; if both are null the
            // discs keep their default material.
            Shader s = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();

            GameObject bg = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            bg.name = "OuterShadow";
            // Colliders are removed so the discs are visual only and block nothing at the strike
            // point.
            UnityEngine.Object.Destroy(bg.GetComponent<Collider>());
            bg.transform.SetParent(meteorShadowObj.transform, false);
            // Starting size only; the update rewrites both discs' scale every frame before impact.
            bg.transform.localScale = new Vector3(2.4f, 0.02f, 2.4f);
            Renderer bgr = bg.GetComponent<Renderer>();
            if (bgr != null && s != null)
            {
                Material mBg = new Material(s);
                mBg.color = new Color(0.03f, 0.01f, 0.02f, 0.62f);
                bgr.material = mBg;
            }

            GameObject core = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            core.name = "InnerCoreShadow";
            UnityEngine.Object.Destroy(core.GetComponent<Collider>());
            core.transform.SetParent(meteorShadowObj.transform, false);
            // Lifted 0.015 above the outer disc so the red core draws over it.
            core.transform.localPosition = new Vector3(0f, 0.015f, 0f);
            core.transform.localScale = new Vector3(1.1f, 0.02f, 1.1f);
            Renderer cr = core.GetComponent<Renderer>();
            if (cr != null && s != null)
            {
                Material mC = new Material(s);
                mC.color = new Color(0.35f, 0.04f, 0.02f, 0.55f);
                cr.material = mC;
            }

            aestheticCometSpawnTimer = 0.25f;
            ShowNotification("WORLD EVENT: METEOR SHOWER! Watch the ground shadow — a meteor will strike!");
        }

        /// <summary>
        /// Places a comet on a random ring 55–130 units from the player, 48–98 units up, and aims
        /// it back across the player's side. The direction is the inward ray plus up to ±0.45
        /// sideways jitter and a small downward tilt. For example, angle 0 starts it on the
        /// player's +x side heading roughly along -x while sinking.
        /// </summary>
        private static void SpawnAestheticComet()
        {
            Vector3 plyPos = GetTruePlayerWorldPos();

            float baseAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            float radialDist = UnityEngine.Random.Range(55f, 130f);

            Vector3 startPos = new Vector3(
                plyPos.x + (Mathf.Cos(baseAngle) * radialDist),
                UnityEngine.Random.Range(48f, 98f),
                plyPos.z + (Mathf.Sin(baseAngle) * radialDist));

            Vector3 dir = new Vector3(
                -Mathf.Cos(baseAngle) + UnityEngine.Random.Range(-0.45f, 0.45f),
                UnityEngine.Random.Range(-0.28f, -0.08f),
                -Mathf.Sin(baseAngle) + UnityEngine.Random.Range(-0.45f, 0.45f)).normalized;

            float speed = UnityEngine.Random.Range(38f, 88f);
            float scale = UnityEngine.Random.Range(0.45f, 1.85f);

            GameObject comet = new GameObject("Reelbound_AestheticComet");
            comet.transform.position = startPos;

            GameObject core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Removed at once rather than at frame end, so the sphere never collides.
            UnityEngine.Object.DestroyImmediate(core.GetComponent<Collider>());
            core.transform.SetParent(comet.transform, false);
            // The sphere is stretched along local z, so comets read as elongated streaks.
            core.transform.localScale = new Vector3(scale, scale * 0.85f, scale * 1.25f);
            Renderer rend = core.GetComponent<Renderer>();
            Shader s = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");
            if (rend != null && s != null)
            {
                Material mat = new Material(s);
                // Random blend between deep orange and pale yellow per comet.
                mat.color = Color.Lerp(new Color(1f, 0.45f, 0.08f), new Color(1f, 0.85f, 0.35f), UnityEngine.Random.value);
                rend.material = mat;
            }

            TrailRenderer tr = comet.AddComponent<TrailRenderer>();
            tr.time = UnityEngine.Random.Range(0.55f, 1.05f);
            tr.startWidth = scale * 0.95f;
            tr.endWidth = 0.04f;
            Material trailMat = new Material(Shader.Find("Sprites/Default"));
            tr.material = trailMat;
            tr.startColor = new Color(1f, 0.65f, 0.14f, 0.92f);
            tr.endColor = new Color(0.95f, 0.18f, 0.04f, 0f);

            // Motion and lifetime are handed to MeteorCometMover: velocity is the unit direction
            // times 38–88.
            MeteorCometMover mover = comet.AddComponent<MeteorCometMover>();
            mover.Velocity = dir * speed;
            mover.Lifetime = UnityEngine.Random.Range(3.2f, 4.8f);
            mover.CometScale = scale;

            // Destroyed comets show as null through Unity's overloaded equality; the update prunes
            // them before checking the 28-comet cap.
            activeAestheticComets.Add(comet);
        }

        private void UpdateMeteorShowerEvent(float dt)
        {
            meteorShowerElapsed += dt;
            // Before impact strength ramps 0→1 over the first 2.5 s; after impact it fades 1→0
            // over 12 s. At 1.25 s it is 0.5, so 0.46 after the 0.92 factor.
            float stormStrength = meteorHasImpacted
                ? Mathf.Clamp01(1f - (meteorPostImpactTimer / 12f))
                : Mathf.Clamp01(meteorShowerElapsed / 2.5f);

            ApplyStormEnvironment(stormStrength * 0.92f, 0f);
            aestheticCometSpawnTimer -= dt;
            if (aestheticCometSpawnTimer <= 0f)
            {
                // Comets come every 0.18–0.42 s before impact and thin out to every 0.45–0.85 s
                // after; at most one spawns per expiry.
                aestheticCometSpawnTimer = meteorHasImpacted ? UnityEngine.Random.Range(0.45f, 0.85f) : UnityEngine.Random.Range(0.18f, 0.42f);
                // Walked backwards so RemoveAt does not skip the entry after a removed one.
                for (int i = activeAestheticComets.Count - 1; i >= 0; --i)
                {
                    if (activeAestheticComets[i] == null) activeAestheticComets.RemoveAt(i);
                }

                if (activeAestheticComets.Count < 28)
                {
                    SpawnAestheticComet();
                }
            }

            if (!meteorHasImpacted)
            {
                // The floor of 1 s guards the division; progress runs 0 at trigger to 1 at impact.
                float impactProgress = Mathf.Clamp01(meteorShowerElapsed / Mathf.Max(1f, meteorImpactDelay));

                // Growing shadow: pulses and expands as the impact gets closer.
                if (meteorShadowObj != null)
                {
                    float goundH = meteorImpactPos.y;
                    // The shadow floats on water when water is higher than the strike point; a
                    // failed water lookup just keeps the strike height.
                    try { goundH = Mathf.Max(goundH, WaterManager.GetWaterHeight(meteorImpactPos)); } catch { }
                    meteorShadowObj.transform.position = new Vector3(meteorImpactPos.x, goundH + 0.14f, meteorImpactPos.z);

                    // ±8% pulse whose angular speed rises from 4 to 16 as impact approaches.
                    float shadowPulse = 1f + 0.08f * Mathf.Sin(Time.time * (4f + impactProgress * 12f));
                    // Squared progress keeps early growth slow: at progress 0.5 the outer disc is
                    // 2.2 + 7 × 0.25 = 3.95 wide, at 1 it is 9.2; the core is always 42% of that.
                    float dynDimension = Mathf.Lerp(2.2f, 9.2f, impactProgress * impactProgress) * shadowPulse;

                    Transform outer = meteorShadowObj.transform.Find("OuterShadow");
                    Transform inner = meteorShadowObj.transform.Find("InnerCoreShadow");
                    if (outer != null) outer.localScale = new Vector3(dynDimension, 0.02f, dynDimension);
                    if (inner != null) inner.localScale = new Vector3(dynDimension * 0.42f, 0.02f, dynDimension * 0.42f);
                }

                // Only spawn the falling orb close to impact
                float timeLeft = meteorImpactDelay - meteorShowerElapsed;
                // The impact comet is built lazily on the first frame inside the last 4.5 s and
                // then reused every frame.
                if (timeLeft <= 4.5f)
                {
                    Vector3 comehStartPos = meteorImpactPos + new Vector3(45f, 120f, -32f);

                    if (meteorImpactCometObj == null)
                    {
                        meteorImpactCometObj = new GameObject("Reelbound_ImpactComet");
                        meteorImpactCometObj.transform.position = comehStartPos;
                        GameObject core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        UnityEngine.Object.Destroy(core.GetComponent<Collider>());
                        core.transform.SetParent(meteorImpactCometObj.transform, false);
                        core.transform.localScale = new Vector3(3.6f, 3.2f, 4.0f);
                        Renderer rend = core.GetComponent<Renderer>();
                        Shader s = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");
                        if (rend != null && s != null)
                        {
                            Material mat = new Material(s);
                            mat.color = new Color(1f, 0.42f, 0.08f);
                            rend.material = mat;
                        }

                        Light glow = meteorImpactCometObj.AddComponent<Light>();
                        glow.type = LightType.Point;
                        glow.color = new Color(1f, 0.52f, 0.14f);
                        glow.range = 28f;
                        glow.intensity = 4.2f;

                        TrailRenderer tr = meteorImpactCometObj.AddComponent<TrailRenderer>();
                        tr.time = 1.4f;
                        tr.startWidth = 2.6f;
                        tr.endWidth = 0.15f;
                        tr.material = new Material(Shader.Find("Sprites/Default"));
                        tr.startColor = new Color(1f, 0.72f, 0.18f, 0.96f);
                        tr.endColor = new Color(0.95f, 0.14f, 0.02f, 0f);
                    }

                    // flyProgress is 0 with 4.5 s left and 1 at impact. The curve eases in: at 0.5
                    // it gives 0.25 × 0.675 + 0.25 × 0.15 = 0.206, so most of the fall happens
                    // near the end.
                    float flyProgress = Mathf.Clamp01(1f - (timeLeft / 4.5f));
                    float curvedProgress = (flyProgress * flyProgress) * (0.35f + 0.65f * flyProgress) + flyProgress * (1f - flyProgress) * 0.15f;
                    meteorImpactCometObj.transform.position = Vector3.Lerp(comehStartPos, meteorImpactPos, curvedProgress);
                    meteorImpactCometObj.transform.Rotate(new Vector3(140f, 220f, 95f) * dt);

                    // Embers spawn on roughly 45% of frames, so their rate follows frame rate.
                    if (UnityEngine.Random.value < 0.45f)
                    {
                        Spawn3DFxPart(PrimitiveType.Cube,
                            meteorImpactCometObj.transform.position,
                            UnityEngine.Random.rotation,
                            Vector3.one * 0.42f,
                            new Color(1f, 0.52f, 0.1f),
                            0.55f,
                            UnityEngine.Random.onUnitSphere * 4.5f,
                            false);
                    }
                }

                // meteorHasImpacted turns true inside OnMeteorImpact, so this runs exactly once
                // per shower.
                if (meteorShowerElapsed >= meteorImpactDelay)
                {
                    OnMeteorImpact();
                }
            }
            else
            {
                meteorPostImpactTimer += dt;
                // Ends at 12 s after impact, the same moment the storm strength fade reaches 0.
                if (meteorPostImpactTimer >= 12f)
                {
                    // Safe cleanup of component overrides and states during post-impact
                    EndWorldEvent();
                    if (cobblePreviewObj != null)
                    {
                        UnityEngine.Object.Destroy(cobblePreviewObj);
                        cobblePreviewObj = null;
                    }
                    cobblePlaceTimer = -1f;
                    ShowNotification("METEOR SHOWER ENDED! Search the crash site for rare space loot!");
                }
            }
        }

        /// <summary>
        /// Swaps the warning visuals for the blast: clears the shadow and falling comet, then plays
        /// two sounds and throws debris. It applies damage and fire only to the local player, then
        /// lets the host or solo game roll and spawn loot.
        /// </summary>
        private void OnMeteorImpact()
        {
            meteorHasImpacted = true;
            meteorPostImpactTimer = 0f;

            if (meteorShadowObj != null)
            {
                UnityEngine.Object.Destroy(meteorShadowObj);
                meteorShadowObj = null;
            }

            if (meteorImpactCometObj != null)
            {
                UnityEngine.Object.Destroy(meteorImpactCometObj);
                meteorImpactCometObj = null;
            }

            // Impact sounds and debris burst
            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 0.95f);
            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetThunderClip(), 0.85f);

            for (int i = 0; i < 36; i++)
            {
                // i % 3 cycles yellow, orange and grey, giving 12 cubes of each of the 36.
                Color burstCol = (i % 3 == 0) ? new Color(1f, 0.82f, 0.2f) : (i % 3 == 1 ? new Color(1f, 0.34f, 0.06f) : new Color(0.26f, 0.22f, 0.24f));
                Spawn3DFxPart(PrimitiveType.Cube,
                    meteorImpactPos + Vector3.up * 0.4f,
                    UnityEngine.Random.rotation,
                    Vector3.one * UnityEngine.Random.Range(0.24f, 0.62f),
                    burstCol,
                    UnityEngine.Random.Range(0.6f, 1.35f),
                    (UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(6f, 16f)) + (Vector3.up * UnityEngine.Random.Range(4f, 12f)),
                    true);
            }

            // The empty catch means a failure here skips only the player damage and messages; loot
            // spawning below still runs.
            try
            {
                Player ply = Player.LocalPlayer;
                if (ply != null && ply.Vitals != null)
                {
                    Vector3 plyPos = GetTruePlayerWorldPos();
                    float distToImpact = Vector3.Distance(plyPos, meteorImpactPos);

                    // 1) Damage worth 60 percent of max health within the blast radius
                    if (distToImpact <= 14f)
                    {
                        // Max health is read by reflection with 100 as fallback and floored at 1,
                        // so damage is at least 1: 150 max HP gives 90, 1 max HP gives 1.
                        int maxHP = f_health != null ? Mathf.Max(1, (int)RoguelikePlugin.Refl.GetInt(ply.Vitals, f_health, 100)) : 100;
                        int explosionDamage = Mathf.Max(1, Mathf.RoundToInt(maxHP * 0.6f));
                        Vector3 awayFromBlast = plyPos - meteorImpactPos;
                        // Knockback is horizontal away from the blast with a fixed upward 0.35
                        // before normalizing; standing exactly on the strike point gives a
                        // straight-up push.
                        awayFromBlast.y = 0.35f;
                        SetPendingDeathCause("Meteor Strike", "Meteor Shower impact");
                        ply.Vitals.TakeDamage(explosionDamage, meteorImpactPos, awayFromBlast.normalized, true);

                        // 2) Set the player on fire and sync the flames
                        playerBurnTimer = 4.05f;
                        playerBurnTickTimer = 1.0f;
                        int plyId = ply.ObjectId;
                        // Fire is attached locally by object id, then the same id is broadcast
                        // with code 9 so other machines can attach it to this player.
                        AttachFireToPlayerById(plyId, 4.2f);
                        BroadcastWorldEventState(9, plyPos, plyId);
                        ShowNotification($"METEOR IMPACT! -{explosionDamage} HP (60%) & BURNING!");
                    }
                    else
                    {
                        ShowNotification("METEOR CRASHED ON THE ISLAND! Find the loot at the impact site!");
                    }
                }
            }
            catch { }

            // Host (or solo): spawn shared meteor loot + one hardened core.
            if (!IsMultiplayerClientOnly())
            {
                // Player count prefers the server's client list, then Player objects in the scene;
                // any failure leaves it at 1.
                int meteorPlayerCount = 1;
                try
                {
                    if (InstanceFinder.ServerManager != null &&
                        InstanceFinder.ServerManager.Clients != null &&
                        InstanceFinder.ServerManager.Clients.Count > 0)
                    {
                        meteorPlayerCount = InstanceFinder.ServerManager.Clients.Count;
                    }
                    else
                    {
                        Player[] roster = UnityEngine.Object.FindObjectsOfType<Player>();
                        if (roster != null && roster.Length > 0)
                            meteorPlayerCount = roster.Length;
                    }
                }
                catch { }

                // Guaranteed boosters scale with player count, plus 1–2 extra weighted rolls per crash.
                // The guaranteed slots hold weapon unlocks until both guns are owned.
                int guaranteedBoosters = meteorPlayerCount >= 6 ? 3 : (meteorPlayerCount >= 4 ? 2 : 1);
                // Integer Random.Range excludes the max, so this is 1 or 2 and totals stay at most
                // 5.
                int boosterExtrasThisCrash = UnityEngine.Random.Range(1, 3);
                int totalMeteorLoot = Mathf.Clamp(guaranteedBoosters + boosterExtrasThisCrash, guaranteedBoosters, 6);

                bool hasRaygun = UnlockedCustomGuns.Contains("raygun");
                bool hasNeedler = UnlockedCustomGuns.Contains("needler");

                // Both guns owned gives 5; neither gives a coin flip of 8 or 9; one owned gives 8
                // if raygun is missing, else 9.
                int unlockGunKind;
                if (hasRaygun && hasNeedler)
                    unlockGunKind = 5;
                else if (!hasRaygun && !hasNeedler)
                    unlockGunKind = UnityEngine.Random.value < 0.5f ? 8 : 9;
                else
                    unlockGunKind = !hasRaygun ? 8 : 9;

                // Layout: item count in bits 24–27, kind i in the 4-bit nibble at bit i × 4. Kinds
                // 8, 9, 2 pack as (3 << 24) | 0x298; six items use bits 0–23 and never reach the
                // count.
                int packedLoot = ((totalMeteorLoot & 0xF) << 24);
                for (int i = 0; i < totalMeteorLoot; i++)
                {
                    int lootKind;
                    if (i < guaranteedBoosters)
                    {
                        // Slot 0 gets unlockGunKind, slot 1 the other of 8 and 9, slot 2 a coin
                        // flip; every guaranteed slot is 5 once both guns are owned.
                        lootKind = hasRaygun && hasNeedler
                            ? 5
                            : (i == 0
                                ? unlockGunKind
                                : (i == 1 ? (unlockGunKind == 8 ? 9 : 8) : (UnityEngine.Random.value < 0.5f ? 8 : 9)));
                    }
                    else
                    {
                        lootKind = RollWeightedMeteorLootKind(allowUnlock: false);
                    }

                    packedLoot |= ((lootKind & 0xF) << (i * 4));
                    Vector3 dropPos = meteorImpactPos + new Vector3(
                        UnityEngine.Random.Range(-1.4f, 1.4f),
                        0.7f,
                        UnityEngine.Random.Range(-1.4f, 1.4f));

                    GameObject lootDrop = BuildMeteorLootItem(lootKind, dropPos);
                    Rigidbody dropRb = lootDrop != null ? lootDrop.GetComponent<Rigidbody>() : null;
                    if (dropRb != null)
                    {
                        dropRb.linearVelocity = new Vector3(
                            UnityEngine.Random.Range(-3.2f, 3.2f),
                            UnityEngine.Random.Range(3.5f, 5.8f),
                            UnityEngine.Random.Range(-3.2f, 3.2f));
                    }
                }

                if (IsMultiplayerConnected())
                {
                    // Only the kinds travel; SpawnPackedMeteorLoot decodes this same layout with
                    // fresh local positions and velocities.
                    BroadcastWorldEventState(10, meteorImpactPos, packedLoot);
                }

                // The hardened core spawns after the loot, 1.8 units along x from the strike
                // point.
                SpawnHardenedMeteorCoreAt(meteorImpactPos + new Vector3(1.8f, 0.3f, 0f), true);
            }
        }

        /// <summary>
        /// Bands on a 0–100 roll: 0 and 1 at 28% each, 2 and 3 at 13%, then four 4.5% bands. The
        /// first gives 8 one time in four or else 4, the last 9 one time in four or else 7. With
        /// allowUnlock false those bands give 5 and 6 instead, so 5 and 6 reach 9% each and 4, 7, 8
        /// and 9 never come back.
        /// </summary>
        private static int RollWeightedMeteorLootKind(bool allowUnlock = true)
        {
            float roll = UnityEngine.Random.Range(0f, 100f);
            if (roll < 28f) return 0;
            if (roll < 56f) return 1;
            if (roll < 69f) return 2;
            if (roll < 82f) return 3;
            if (roll < 86.5f)
            {
                if (!allowUnlock) return 5;
                return UnityEngine.Random.value < 0.25f ? 8 : 4;
            }
            if (roll < 91f) return 5;
            if (roll < 95.5f) return 6;
            if (!allowUnlock) return 6;
            return UnityEngine.Random.value < 0.25f ? 9 : 7;
        }

        private static void SpawnPackedMeteorLoot(Vector3 impactPos, int packed)
        {
            // A zero count nibble still yields one item, and larger counts are capped at 6.
            int count = Mathf.Clamp((packed >> 24) & 0xF, 1, 6);
            for (int i = 0; i < count; i++)
            {
                // Nibble values 10–15 are clamped to 9.
                int lootKind = Mathf.Clamp((packed >> (i * 4)) & 0xF, 0, 9);
                // The drop spread is ±1.2 here against ±1.4 on the host, and all offsets are
                // rolled locally.
                Vector3 dropPos = impactPos + new Vector3(
                    UnityEngine.Random.Range(-1.2f, 1.2f),
                    0.7f,
                    UnityEngine.Random.Range(-1.2f, 1.2f));

                GameObject lootDrop = BuildMeteorLootItem(lootKind, dropPos);
                Rigidbody dropRb = lootDrop != null ? lootDrop.GetComponent<Rigidbody>() : null;
                if (dropRb != null)
                {
                    dropRb.linearVelocity = new Vector3(
                        UnityEngine.Random.Range(-2.5f, 2.5f),
                        UnityEngine.Random.Range(3.2f, 5.2f),
                        UnityEngine.Random.Range(-2.5f, 2.5f));
                }
            }
        }
    }
}

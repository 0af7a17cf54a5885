using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using FishNet.Managing;
using System.Collections.Concurrent;
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Serializing;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin
    {
        // === STORMY NIGHT: flood + lightning hazard (host-authoritative) ===
        private static float respawnProtectionTimer = 0f;
        private static GameObject cobblePreviewObj = null;
        private static float cobblePlaceTimer = -1f; // Negative: inactive

        private static FieldInfo f_maxHealth = null;

        private static bool isStormyNightActive = false;
        private static float stormSafeTimer = 30f;
        private static float stormResetBroadcastCooldown = 0f;
        private static int stormLastKnownHp = -1;
        private static float stormWarningTimer = 0f;
        private static bool stormFloodActive = false;
        private static bool stormWashPending = false;
        private static float stormWashDelayTimer = 0f;
        private static bool stormWashNotificationShown = false;
        private static float stormDrownCooldown = 0f;
        private static float stormRestoreLerp = 0f;
        private static float stormOrigWaterLevel = 0f;
        private static GameObject stormCloudRoot = null;
        private static float stormSubmergedTimer = 0f;
        private static float scubaOxygen = 0f;
        private static int scubaLastSafeHp = -1;
        private static bool allowLightningInstakillDamage = false;
        private static float stormLightningTimer = 0f;
        private static float stormLightningFlash = 0f;

        private static float activeWorldEventTimer = 0f;
        private static float vanillaSeagullWatchdogTimer = 0f;
        private static bool stormUnderwaterForcedOn = false;
        private static readonly Dictionary<Renderer, bool> dimmedVanillaClouds = new Dictionary<Renderer, bool>();
        /// <summary>Atmosphere bolt near the player.</summary>
        private static void SpawnStormLightningBolt() {
            try {
                Player lp = Player.LocalPlayer;
                Vector3 origin = GetTruePlayerWorldPos();
                Vector3 forward = GetTruePlayerForward();
                Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;

                bool safeForLethalBolt = lp != null && !IsPlayerDead(lp);
                // A bolt aims at the player about 6.5% of the time, and only when the player
                // exists, is alive and respawn protection has run out.
                bool directLethalIntentFromAtmosphere = safeForLethalBolt && respawnProtectionTimer <= 0f && UnityEngine.Random.value < 0.065f;
                
                Vector3 target;
                if (directLethalIntentFromAtmosphere) {
                    target = origin + Vector3.up * 0.4f;
                } else {
                    // Non-lethal bolts land 18–76 ahead of the player and up to 36 to either side.
                    float distForward = UnityEngine.Random.Range(18f, 76f);
                    float distSide = UnityEngine.Random.Range(-36f, 36f);
                    Vector3 sampled = origin + forward * distForward + right * distSide;
                    // The floor follows the eased flood: original level plus 3.4 at full rise,
                    // e.g. plus 1.7 at half.
                    float floor = stormOrigWaterLevel + 3.4f * stormRestoreLerp;
                    try {
                        // The sampled water height wins when it is higher.
                        floor = Mathf.Max(floor, WaterManager.GetWaterHeight(sampled));
                    } catch { }
                    // The ray starts 85 above the player and reaches 55 below, so lower ground
                    // falls back to the water floor.
                    if (Physics.Raycast(new Vector3(sampled.x, origin.y + 85f, sampled.z), Vector3.down, out RaycastHit hitRay, 140f)) {
                        target = new Vector3(sampled.x, Mathf.Max(floor, hitRay.point.y), sampled.z);
                    } else {
                        target = new Vector3(sampled.x, floor, sampled.z);
                    }
                }

                // High above
                Vector3 sky = target + new Vector3(
                    UnityEngine.Random.Range(-14f, 14f),
                    96f,
                    UnityEngine.Random.Range(-14f, 14f));

                GameObject ltngObj = new GameObject("Reelbound_StormLightningBolt");
                ltngObj.transform.position = target;
                
                StormLightningBoltEffect bolt = ltngObj.AddComponent<StormLightningBoltEffect>();

                Shader sh = Shader.Find("Sprites/Default");
                Material mat = sh != null ? new Material(sh) : null;

                int points = 20;
                Vector3[] pos = new Vector3[points];
                pos[0] = sky;
                pos[points - 1] = target;
                for (int i = 1; i < points - 1; i++) {
                    // The sine factor is 0 at both ends and 1 in the middle, so the sideways
                    // jitter is widest mid-bolt and the ends stay near sky and target.
                    float t = i / (float)(points - 1);
                    float sine = Mathf.Sin(t * Mathf.PI);
                    Vector3 basePos = Vector3.Lerp(sky, target, t);
                    Vector3 offset = new Vector3(
                        UnityEngine.Random.Range(-4.2f, 4.2f) * sine,
                        UnityEngine.Random.Range(-1.2f, 1.2f),
                        UnityEngine.Random.Range(-4.2f, 4.2f) * sine);
                    pos[i] = basePos + offset;
                }

                // Main bolt line
                LineRenderer lrMain = ltngObj.AddComponent<LineRenderer>();
                lrMain.positionCount = points;
                lrMain.SetPositions(pos);
                lrMain.startWidth = 0.95f;
                lrMain.endWidth = 0.42f;
                if (mat != null) lrMain.material = mat;
                lrMain.startColor = new Color(0.9f, 0.97f, 1f, 1f);
                lrMain.endColor = new Color(0.8f, 0.95f, 1f, 1f);
                lrMain.shadowCastingMode = ShadowCastingMode.Off;
                bolt.Lines.Add(lrMain);

                // Branches
                int[] branchIndices = new int[] { 5, 9, 13 };
                for (int b = 0; b < branchIndices.Length; b++) {
                    int idx = branchIndices[b];
                    // With 20 points every listed index is below 18, so this skip only applies if
                    // the point count is lowered.
                    if (idx >= points - 2) continue;
                    GameObject branchObj = new GameObject("LightningBranch_" + b);
                    branchObj.transform.SetParent(ltngObj.transform, false);
                    LineRenderer lrBranch = branchObj.AddComponent<LineRenderer>();
                    int branchPoints = 7;
                    Vector3 start = pos[idx];
                    Vector3 end = start + new Vector3(UnityEngine.Random.Range(-18f, 18f), -UnityEngine.Random.Range(14f, 28f), UnityEngine.Random.Range(-18f, 18f));
                    lrBranch.positionCount = branchPoints;
                    for (int j = 0; j < branchPoints; j++) {
                        float bt = j / (float)(branchPoints - 1);
                        Vector3 basePoint = Vector3.Lerp(start, end, bt);
                        if (j > 0 && j < branchPoints - 1) {
                            basePoint += new Vector3(UnityEngine.Random.Range(-2.2f, 2.2f), UnityEngine.Random.Range(-0.8f, 0.8f), UnityEngine.Random.Range(-2.2f, 2.2f));
                        }
                        lrBranch.SetPosition(j, basePoint);
                    }
                    lrBranch.startWidth = 0.42f;
                    lrBranch.endWidth = 0.06f;
                    // Each branch gets its own copy of the material.
                    if (mat != null) lrBranch.material = new Material(mat);
                    lrBranch.startColor = new Color(0.65f, 0.88f, 1f, 0.92f);
                    lrBranch.endColor = new Color(0.45f, 0.78f, 1f, 0.35f);
                    lrBranch.shadowCastingMode = ShadowCastingMode.Off;
                    bolt.Lines.Add(lrBranch);
                }

                // Large flash light
                GameObject flashObj = new GameObject("LightningImpactLight");
                flashObj.transform.SetParent(ltngObj.transform, false);
                // The flash sits 2.2 above the impact point.
                flashObj.transform.position = target + Vector3.up * 2.2f;
                Light flashLight = flashObj.AddComponent<Light>();
                flashLight.type = LightType.Point;
                flashLight.color = new Color(0.75f, 0.92f, 1f);
                flashLight.range = 68f;
                flashLight.intensity = 9.5f;
                bolt.FlashLight = flashLight;

                // Tiny shell casings ejected from impact point
                for (int c = 0; c < 10; c++) {
                    GameObject shell = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    var cl = shell.GetComponent<Collider>();
                    // The cube's primitive collider is removed; the cubes are destroyed after 0.42
                    // s.
                    if (cl != null) UnityEngine.Object.Destroy(cl);
                    shell.transform.position = target + Vector3.up * 0.25f + UnityEngine.Random.insideUnitSphere * 0.6f;
                    shell.transform.rotation = UnityEngine.Random.rotation;
                    shell.transform.localScale = new Vector3(0.12f, 0.75f, 0.12f);

                    Renderer shellRend = shell.GetComponent<Renderer>();
                    if (shellRend != null && mat != null) {
                        Material shellMat = new Material(mat);
                        shellMat.color = (c % 2 == 0) ? new Color(0.85f, 0.96f, 1f, 1f) : new Color(1f, 0.92f, 0.45f, 1f);
                        shellRend.material = shellMat;
                        shellRend.shadowCastingMode = ShadowCastingMode.Off;
                    }

                    ShellCasing sc = shell.AddComponent<ShellCasing>();
                    sc.Velocity = new Vector3(
                        UnityEngine.Random.Range(-9f, 9f),
                        UnityEngine.Random.Range(5f, 13f),
                        UnityEngine.Random.Range(-9f, 9f));
                    sc.SpinVel = UnityEngine.Random.insideUnitSphere * 540f;

                    UnityEngine.Object.Destroy(shell, 0.42f);
                }

                // Damage gulls, pirates and fish near the impact point.
                try {
                    Collider[] hitCols = Physics.OverlapSphere(target, 8f);
                    // A creature or pirate with several colliders in range is hit only once.
                    HashSet<Creature> affected = new HashSet<Creature>();
                    HashSet<PirateCrewMember> hitPirates = new HashSet<PirateCrewMember>();
                    for (int h = 0; h < hitCols.Length; h++) {
                        var col = hitCols[h];
                        if (col == null) continue;
                        // Mod seagulls are handed to the gull handler and skip the pirate and
                        // creature checks.
                        if (col.gameObject.name.StartsWith("Reelbound_SwarmSeagull") || col.gameObject.name == "Reelbound_RainbowSeagull") {
                            HandleSwarmGullShot(col.gameObject);
                            continue;
                        }
                        var pirate = col.GetComponentInParent<PirateCrewMember>();
                        if (pirate != null && !pirate.IsDead) {
                            // Pirates take 75 damage instead of the creature hit.
                            if (hitPirates.Add(pirate)) DamagePirateCrew(pirate, 75, pirate.transform.position + Vector3.up, false);
                            continue;
                        }
                        var cr = col.GetComponentInParent<Creature>();
                        if (cr == null || cr.IsDead || affected.Contains(cr)) continue;
                        affected.Add(cr);
                        // Only fish and birds, by component or name, take the lethal hit; other
                        // creatures in range are left untouched.
                        bool isFish = cr.Fish != null || cr.GetComponent<Bird>() != null || col.gameObject.name.ToLower().Contains("fish") || col.gameObject.name.ToLower().Contains("gull") || col.gameObject.name.ToLower().Contains("bird");
                        if (isFish) {
                            // The 99999 hit is attributed to the local player.
                            cr.LocalHit(col.transform, cr.transform.position, Vector3.down, lp, 99999, true, Vector3.down * 10f, false, false, false);
                        }
                    }
                } catch { }

                // Local player lethal bolt path (reserved for the intentional strike branch).
                if (directLethalIntentFromAtmosphere && lp != null && lp.Vitals != null) {
                    ShowNotification("STRUCK BY LIGHTNING! (-90% HP!) ");
                    // 90% of max health, read via the cached reflection field.
                    allowLightningInstakillDamage = true;
                    try {
                        // Max HP is floored at 10 and falls back to 100 when the field is not
                        // cached; damage is 90% rounded, at least 1, e.g. 100 gives 90 and 10
                        // gives 9.
                        int hitBoltMaxHp = f_maxHealth != null ? Mathf.Max(10, Refl.GetInt(lp.Vitals, f_maxHealth, 100)) : 100;
                        int hitBoltDamage = Mathf.Max(1, Mathf.RoundToInt(hitBoltMaxHp * 0.9f));
                        scubaLastSafeHp = -1; // intentional player hit
                        SetPendingDeathCause("Lightning Strike", "Stormy Night bolt");
                        lp.Vitals.TakeDamage(hitBoltDamage, target, Vector3.down, true);
                    } finally { allowLightningInstakillDamage = false; }
                }
            } catch { }
        }

        private void UpdateStormyNightEvent(float dt) {
            // Keep storm clouds above player
            if (stormCloudRoot != null) {
                Vector3 ppos = GetTruePlayerWorldPos();
                // Only x and z follow the player; the cloud root stays at height 0.
                stormCloudRoot.transform.position = new Vector3(ppos.x, 0f, ppos.z);
                stormCloudRoot.transform.Rotate(0f, 1.8f * dt, 0f);
            }

            // Lightning flash decay — always runs regardless of multiplayer/host state
            stormLightningFlash = Mathf.Max(0f, stormLightningFlash - dt * 4.5f);

            // Lightning timing
            stormLightningTimer -= dt;
            if (stormLightningTimer <= 0f) {
                // Gaps between bolts: 32% short (0.45–1.45 s), 48% medium (2.2–8.5 s), 20% long
                // (9.5–15.5 s).
                float r = UnityEngine.Random.value;
                if (r < 0.32f) stormLightningTimer = UnityEngine.Random.Range(0.45f, 1.45f);
                else if (r < 0.80f) stormLightningTimer = UnityEngine.Random.Range(2.2f, 8.5f);
                else stormLightningTimer = UnityEngine.Random.Range(9.5f, 15.5f);

                stormLightningFlash = UnityEngine.Random.Range(0.75f, 1.15f);

                // Thunder clap
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetThunderClip(), UnityEngine.Random.Range(0.58f, 0.82f));

                // --- SPAWN VISUAL LIGHTNING BOLT! ---
                SpawnStormLightningBolt();
            }

            // Warning phase, then flood
            if (!stormFloodActive) {
                stormWarningTimer -= dt;
                // Ramps from 0 at 10 s remaining to 1 at 4 s remaining, so the sky is fully stormy
                // before the flood starts.
                float phase1Progress = Mathf.Clamp01((10f - stormWarningTimer) / 6f);
                ApplyStormEnvironment(phase1Progress, 0f);

                if (stormWarningTimer <= 0f) {
                    stormFloodActive = true;
                    stormWarningTimer = 0f;
                    ShowNotification("THE FLOOD HAS ARRIVED! Get to high ground!");
                }
                // Returning here means nothing below runs during the warning phase, so damage
                // tracking, the 30-second survival timer and both end conditions only start once
                // the flood is active.
                return;
            } else {
                activeWorldEventTimer -= dt;
                // The flood rises over the first 7s of the event.
                float restoreProg = Mathf.Clamp01((180f - activeWorldEventTimer) / 7f);
                stormRestoreLerp = restoreProg;
                ApplyStormEnvironment(1f, restoreProg);

                // Washing begins once the flood reaches 30%, about 2.1 s into the rise.
                if (restoreProg >= 0.3f) {
                    stormWashDelayTimer -= dt;
                    // A pending request forces a wash at once, without waiting for the delay.
                    if (stormWashPending || stormWashDelayTimer <= 0f) {
                        stormWashPending = false;
                        stormWashDelayTimer = 2f; // repeat a wash every 2s
                        // The wash ceiling sits 2.2 above the current flood; at full flood it is
                        // the original level plus 5.6.
                        int washed = WashFloodDebrisAndCorpses(stormOrigWaterLevel + 3.4f * restoreProg + 2.2f);
                        if (washed > 0 && !stormWashNotificationShown) {
                            stormWashNotificationShown = true;
                            ShowNotification("The rising flood washed away loose items and dead creatures!");
                        }
                    }
                }

                // Drown when the head stays under the floodwater.
                stormDrownCooldown = Mathf.Max(0f, stormDrownCooldown - dt);
                try {
                    Player lp = Player.LocalPlayer;
                    Camera cam = GetPlayerCamera();
                    if (lp != null && lp.Vitals != null && cam != null) {
                        Vector3 headPos = cam.transform.position;
                        float curWaterLevel = stormOrigWaterLevel + 3.4f * restoreProg;
                        try {
                            curWaterLevel = Mathf.Max(curWaterLevel, WaterManager.GetWaterHeight(headPos));
                        } catch { }

                        // The head must be more than 0.15 below the surface to count as under
                        // water.
                        bool underwater = headPos.y < curWaterLevel - 0.15f;
                        bool protectedByScuba = IsWearingScubaKit() && scubaOxygen > 0f;
                        if (underwater && !protectedByScuba) {
                            // Death cause is tagged as flood drowning; damage is not recoverable.
                            stormSubmergedTimer += dt;
                            // The first 2.2 s under water are a grace period; after that damage is
                            // 7 per second. Surfacing or having scuba oxygen resets the grace.
                            if (stormSubmergedTimer >= 2.2f) {
                                if (stormDrownCooldown <= 0f) {
                                    stormDrownCooldown = 1f; // damage once per second while underwater
                                    SetPendingDeathCause("Flood Drowning", "Stormy Night floodwaters");
                                    lp.Vitals.TakeDamage(7, headPos, Vector3.up, false);
                                }
                            }
                        } else {
                            stormSubmergedTimer = 0f;
                        }
                    }
                } catch { }
            }

            // Death or damage resets the 30-second storm survival timer; the reset is broadcast in multiplayer.
            try {
                if (stormResetBroadcastCooldown > 0f)
                    stormResetBroadcastCooldown = Mathf.Max(0f, stormResetBroadcastCooldown - dt);
                Player lp = Player.LocalPlayer;
                // A missing or dead player resets the baseline HP to -1, so the first live frame
                // after respawn only records HP and is not read as damage.
                if (lp == null || IsPlayerDead(lp) || lp.Vitals == null) {
                    stormSafeTimer = 30f;
                    stormLastKnownHp = -1;
                    // Reset broadcasts are throttled to one every 0.5 s.
                    if (lp != null && IsPlayerDead(lp) && IsMultiplayerConnected() && stormResetBroadcastCooldown <= 0f) {
                        stormResetBroadcastCooldown = 0.5f;
                        BroadcastWorldEventState(WorldEventType.WORLD_EVENT_ATMOSPHERIC_RESET, Vector3.zero, 0);
                    }
                } else {
                    int currentHp = lp.Vitals.Health;
                    // Only a drop from the previous frame's HP counts; healing leaves the timer
                    // running, and a baseline of -1 means no comparison is made yet.
                    if (stormLastKnownHp >= 0 && currentHp < stormLastKnownHp) {
                        stormSafeTimer = 30f; // damage resets the timer
                        if (IsMultiplayerConnected() && stormResetBroadcastCooldown <= 0f) {
                            stormResetBroadcastCooldown = 0.5f;
                            BroadcastWorldEventState(WorldEventType.WORLD_EVENT_ATMOSPHERIC_RESET, Vector3.zero, 0);
                        }
                    } else {
                        stormSafeTimer = Mathf.Max(0f, stormSafeTimer - dt);
                    }
                    stormLastKnownHp = currentHp;
                }
            } catch {}

            // Only the host or a single player ends the event; pure clients keep running until the
            // broadcast arrives. Victory is checked before the timeout, so on a frame where both
            // hold, the victory message wins.
            if (stormSafeTimer <= 0f && !IsMultiplayerClientOnly()) {
                // Victory! Restore world instantly and end event
                EndWorldEvent();
                if (IsMultiplayerConnected()) BroadcastWorldEventState(WorldEventType.WORLD_EVENT_NONE, Vector3.zero, 0);
                if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
                cobblePlaceTimer = -1f;
                ShowNotification(IsMultiplayerConnected()
                    ? "STORMY NIGHT CLEARED! All players survived 30s without taking damage!"
                    : "STORMY NIGHT CLEARED! Survived 30s without taking damage!");
            } else if (activeWorldEventTimer <= 0f && !IsMultiplayerClientOnly()) {
                EndWorldEvent();
                if (IsMultiplayerConnected()) BroadcastWorldEventState(WorldEventType.WORLD_EVENT_NONE, Vector3.zero, 0);
                if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
                cobblePlaceTimer = -1f;
                ShowNotification("WORLD EVENT ENDED: The storm clears and the sea calms.");
            }
        }

        private static void PruneDestroyedItemManagerRefs() {
            try {
                var fBird = typeof(ItemManager).GetField("_itemsForBirds", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
                if (fBird != null) {
                    // Static fields are read with a null target and instance fields from
                    // ItemManager.Instance; a missing field or a different type leaves nothing to
                    // prune.
                    var set = fBird.GetValue(fBird.IsStatic ? null : ItemManager.Instance) as System.Collections.Generic.HashSet<Item>;
                    // Unity's overloaded null check also matches destroyed items, so this drops
                    // stale entries.
                    set?.RemoveWhere(x => x == null);
                }
                var fUw = typeof(ItemManager).GetField("_itemsUnderwater", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
                if (fUw != null) {
                    var set = fUw.GetValue(fUw.IsStatic ? null : ItemManager.Instance) as System.Collections.Generic.HashSet<Item>;
                    set?.RemoveWhere(x => x == null);
                }
            } catch { }
        }

        /// <summary>MP clients cannot Destroy network-owned pickups (FishNet warns "non-spawned"); use ItemManager.Remove, Despawn on server.</summary>
        private static void SafeDespawnItem(Item it) {
            if (it == null) return;
            try {
                // On a pure client, spawned network items are left alone; only the server despawns
                // them.
                if (IsMultiplayerClientOnly() && it.NetworkObject != null && it.NetworkObject.IsSpawned)
                    return;
                var colBind = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                var fPick = typeof(Item).GetField("_pickUpCollider", colBind);
                var fWorld = typeof(Item).GetField("_worldColliders", colBind);
                var pickCol = fPick != null ? fPick.GetValue(it) as Collider : null;
                var worldCols = fWorld != null ? fWorld.GetValue(it) as Collider[] : null;
                // The item is removed from ItemManager before its object is despawned or
                // destroyed.
                try { ItemManager.Remove(it, pickCol, worldCols); } catch { }
                if (ItemManager.Instance != null && it.NetworkObject != null && it.NetworkObject.IsSpawned)
                    ItemManager.Instance.Despawn(it.NetworkObject, null);
                else
                    UnityEngine.Object.Destroy(it.gameObject);
                // Drop destroyed entries from ItemManager's item sets.
                PruneDestroyedItemManagerRefs();
            } catch { }
        }

        /// <summary>Resets the drop force when the drop-hold flag is still set with no item held and Q released.</summary>
        private static void EnsureHoldingNotStuck(Player pCur) {
            if (pCur == null || pCur.Holding == null) return;
            try {
                Item held = pCur.Holding.HeldItem;
                if (held == null) {
                    object hd = Refl.GetFieldValue(pCur.Holding, "_isHoldingDrop");
                    // A missing field yields null, which counts as not holding drop.
                    bool holdDropOn = hd is bool && (bool)hd;
                    // Falls back to the legacy input API when no Input System keyboard is present.
                    bool keyQHeld = Keyboard.current != null ? Keyboard.current[Key.Q].isPressed : Input.GetKey(KeyCode.Q);
                    if (holdDropOn && !keyQHeld) {
                        var rfs = typeof(PlayerHolding).GetMethod("ResetDropForce", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (rfs != null) rfs.Invoke(pCur.Holding, null);
                    }
                }
            } catch { }
        }

        /// <summary>
        /// An object counts as in a boat if it has a Boat parent or lies within 4.5 units
        /// horizontally and between 0.8 below and 3.8 above an active boat's origin; dx = 3, dz = 3
        /// gives 18 &lt; 20.25, so it counts.
        /// </summary>
        private static bool IsTransformInAnyBoat(Transform tr, Boat[] boats) {
            if (tr == null) return false;
            if (tr.GetComponentInParent<Boat>() != null) return true;
            if (boats == null) return false;
            Vector3 ip = tr.position;
            for (int bi = 0; bi < boats.Length; bi++) {
                var bo = boats[bi];
                if (bo == null || !bo.gameObject.activeInHierarchy) continue;
                Vector3 bp = bo.transform.position;
                float dx = ip.x - bp.x;
                float dz = ip.z - bp.z;
                if (dx * dx + dz * dz > 4.5f * 4.5f) continue;
                if (ip.y < bp.y - 0.8f || ip.y > bp.y + 3.8f) continue;
                return true;
            }
            return false;
        }

        private static int WashFloodDebrisAndCorpses(float floodCeilingY) {
            int n = 0;
            try {
                // Boats are gathered once and reused for every in-boat check in this pass.
                Boat[] boats = UnityEngine.Object.FindObjectsOfType<Boat>();
                // Clear decals left in the floodwater.
                try { DecalManager.ClearDecals(); } catch { }
                foreach (var cr in UnityEngine.Object.FindObjectsOfType<Creature>()) {
                    if (cr == null) continue;
                    object ld = Refl.GetFieldValue(cr, "_localIsDead");
                    bool localDead = ld is bool && (bool)ld;
                    // Both the networked and the local dead flags are checked, so a creature that
                    // is dead only locally is still washed.
                    if (!cr.IsDead && !localDead) continue;
                    // Dead creatures are washed at any height; only held, rod-attached, bird-held
                    // or in-boat corpses stay.
                    if (cr.Holder != null || cr.AttachedRod != null || cr.BirdHolder != null) continue;
                    if (IsTransformInAnyBoat(cr.transform, boats)) continue;
                    try {
                        SafeDespawnItem(cr);
                        n++;
                    } catch { }
                }
                foreach (var it in UnityEngine.Object.FindObjectsOfType<Item>()) {
                    if (it == null || it.Holder != null || it.AttachedRod != null || it.BirdHolder != null) continue;
                    if (it is Creature) {
                        var creature = it as Creature;
                        // Among creatures only dead ones are washed; a living bird or fish is kept
                        // even below the flood.
                        if (!creature.IsDead) continue;
                    }
                    // Shop stock stays.
                    if (it.GetComponentInParent<Purchasable>() != null) continue;
                    if (IsTransformInAnyBoat(it.transform, boats)) continue;
                    // Written as a negated less-than so a NaN height is also skipped.
                    if (!(it.transform.position.y < floodCeilingY)) continue;
                    try {
                        SafeDespawnItem(it);
                        n++;
                    } catch { }
                }
                // Chests and meteor loot are destroyed directly rather than through
                // SafeDespawnItem.
                foreach (var px in UnityEngine.Object.FindObjectsOfType<PirateRupeeChest>()) {
                    if (px == null || px.IsCarried) continue;
                    if (IsTransformInAnyBoat(px.transform, boats)) continue;
                    if (!(px.transform.position.y < floodCeilingY)) continue;
                    UnityEngine.Object.Destroy(px.gameObject);
                    n++;
                }
                foreach (var ml in UnityEngine.Object.FindObjectsOfType<MeteorLootItem>()) {
                    if (ml == null || ml.IsCarried) continue;
                    if (IsTransformInAnyBoat(ml.transform, boats)) continue;
                    if (!(ml.transform.position.y < floodCeilingY)) continue;
                    UnityEngine.Object.Destroy(ml.gameObject);
                    n++;
                }
            } catch { }
            return n;
        }

        /// <summary>Forces underwater visuals while the camera is below the eased flood level.</summary>
        private static void EnforceStormUnderwaterVisuals(bool forceOff) {
            try {
                Camera cam = GetPlayerCamera();
                WaterManager wm = UnityEngine.Object.FindObjectOfType<WaterManager>();
                bool wantedCamUnder = false;
                if (!forceOff) {
                    // This stays active while the eased flood level is above 0.01 even after the
                    // flood flag clears.
                    bool active = (isStormyNightActive && stormFloodActive) || stormRestoreLerp > 0.01f;
                    if (active && cam != null) {
                        float wLvl = stormOrigWaterLevel + 3.4f * stormRestoreLerp;
                        try { wLvl = Mathf.Max(wLvl, WaterManager.GetWaterHeight(cam.transform.position)); } catch { }
                        wantedCamUnder = cam.transform.position.y < wLvl;
                    }
                }
                // When the camera is above water and nothing was forced on, this block changes
                // nothing.
                if (wantedCamUnder || stormUnderwaterForcedOn || forceOff) {
                    // The underwater toggle is invoked only when the wanted state changes, or on
                    // forceOff if it was previously on, so it is not re-sent every frame.
                    bool needTogg = wantedCamUnder != lastEnforcedCamUnder || (forceOff && (lastEnforcedCamUnder || stormUnderwaterForcedOn));
                    if (wm != null) {
                        if (needTogg) {
                            try {
                                var tt = typeof(WaterManager).GetMethod("TogglePlayerUnderwater", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                if (tt != null) tt.Invoke(wm, new object[] { wantedCamUnder, false });
                            } catch { }
                        }
                    }
                    // The underwater screen overlay is suppressed while a scuba kit is worn.
                    try { CanvasManager.ToggleUnderwaterImage(wantedCamUnder && !IsWearingScubaKit()); } catch { }
                    try { ShaderManager.SetFog(wantedCamUnder ? FogState.Underwater : FogState.Default); } catch { }
                    // Underwater sounds follow the camera state.
                    try {
                        var lp = Player.LocalPlayer;
                        if (lp != null && lp.Underwater != null)
                            lp.Underwater.SetSoundsPlaying(wantedCamUnder);
                    } catch { }
                    // Underwater fog and camera backdrop while submerged.
                    if (wantedCamUnder) {
                        UnityEngine.RenderSettings.fog = true;
                        UnityEngine.RenderSettings.fogMode = FogMode.Exponential;
                        // Density is raised to 0.16 only when it is below 0.14; denser fog is
                        // kept.
                        if (UnityEngine.RenderSettings.fogDensity < 0.14f) UnityEngine.RenderSettings.fogDensity = 0.16f;
                        UnityEngine.RenderSettings.fogColor = new UnityEngine.Color(0.04f, 0.22f, 0.38f, 1f);
                        UnityEngine.RenderSettings.ambientLight = new UnityEngine.Color(0.05f, 0.2f, 0.34f);
                        if (cam != null) {
                            cam.clearFlags = CameraClearFlags.SolidColor;
                            cam.backgroundColor = new UnityEngine.Color(0.04f, 0.22f, 0.38f, 1f);
                        }
                    }
                    lastEnforcedCamUnder = wantedCamUnder;
                    // Both flags are updated together, so the next call compares against what was
                    // applied here.
                    stormUnderwaterForcedOn = wantedCamUnder;
                }
            } catch { }
        }

        /// <summary>Prunes destroyed items from ItemManager's sets every 2s.</summary>
        private static void MaintainVanillaSeagulls(float dt) {
            vanillaSeagullWatchdogTimer -= dt;
            if (vanillaSeagullWatchdogTimer > 0f) return;
            vanillaSeagullWatchdogTimer = 2f;
            PruneDestroyedItemManagerRefs();
        }

        /// <summary>
        /// A renderer's original enabled state is stored only the first time it is dimmed, so
        /// repeated dim calls never overwrite it with false; restore then clears the cache.
        /// </summary>
        private static void DimVanillaSceneClouds(bool dim) {
            try {
                if (!dim) {
                    // Restore cached originals
                    foreach (var kvp in dimmedVanillaClouds) {
                        // Renderers destroyed since dimming are skipped.
                        if (kvp.Key != null) kvp.Key.enabled = kvp.Value;
                    }
                    dimmedVanillaClouds.Clear();
                    return;
                }

                // Hide all scene cloud renderers except mod-owned stormCloudRoot.
                Renderer[] allRends = UnityEngine.Object.FindObjectsOfType<Renderer>();
                foreach (var rend in allRends) {
                    if (rend == null || rend.gameObject == null) continue;
                    if (stormCloudRoot != null && rend.transform.IsChildOf(stormCloudRoot.transform)) continue;
                    string nm = rend.gameObject.name.ToLower();
                    string parentName = rend.transform.parent != null ? rend.transform.parent.name.ToLower() : "";
                    if (nm.Contains("cloud") || parentName.Contains("cloud")) {
                        if (!dimmedVanillaClouds.ContainsKey(rend)) {
                            dimmedVanillaClouds[rend] = rend.enabled;
                        }
                        rend.enabled = false;
                    }
                }
            } catch { }
        }
    }
}

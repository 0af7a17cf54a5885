/*
 * Gives the player a carriable treasure chest. The player picks it up by aiming at it and pressing
 * E, inspects it with F, and drops or throws it through CustomCarryThrowHelper; it is sold for
 * money once it comes to rest near, or touches, a sell box or an NPC. Update handles proximity,
 * input and physics each frame, and LateUpdate glues the carried chest to the camera. Static
 * fields are shared with MeteorLootItem: a chest can only be picked up while neither class has a
 * carried item. The file also holds a flickering lightning effect, a self-destroying comet mover
 * with a spark trail, Kraken data records, and water buoyancy for meteor loot.
 */
using BepInEx;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class PirateRupeeChest : UnityEngine.MonoBehaviour {
            /// <summary>
            /// Base price before upgrades. SellChest multiplies it by 1 + TotalSellValueDelta, with
            /// negative deltas floored at 0. For example, 500 with a delta of 0.2 gives 600, and
            /// with -0.3 it stays 500.
            /// </summary>
            public int SellValue = 500;
            /// <summary>
            /// One helper per chest. Update reads its action code each carried frame, LateUpdate
            /// subtracts its PullbackOffset, and ThrowChest resets it.
            /// </summary>
            private CustomCarryThrowHelper throwHelper = new CustomCarryThrowHelper();
            /// <summary>
            /// Set by PickUpChest and cleared by DropChest, ThrowChest and SellChest. While it is
            /// non-null, no chest answers the look-and-press-E pickup.
            /// </summary>
            public static PirateRupeeChest CurrentlyCarried = null;

            /// <summary>
            /// Shared by every chest so that only one scene search runs per refresh. Starting
            /// lastCacheTime at -99 forces a search on the first Update.
            /// </summary>
            private static SellBox[] cachedSellBoxes = null;
            private static NPC[] cachedNPCs = null;
            private static float lastCacheTime = -99f;

            /// <summary>
            /// The chest the player is currently aiming at. If several qualify in one frame, the
            /// last one to run Update holds it.
            /// </summary>
            public static PirateRupeeChest NearbyPickupPrompt = null;
            /// <summary>
            /// Static, so one F toggle state covers whichever chest is carried or aimed at.
            /// LateUpdate reads it to hold the chest closer and larger.
            /// </summary>
            public static bool IsInspectingChest = false;

            /// <summary>
            /// The proximity scan runs first, every frame, so that the world branch can sell on the
            /// same frame. After that the carried branch or the world branch runs, never both.
            /// </summary>
            private void Update()
            {
                if (this.sold) return;
                float dt = Time.deltaTime;
                // The phase grows by 3.2 radians per second and drives the beam pulse and the
                // carry bob.
                this.bobPhase += dt * 3.2f;

                Player lp = Player.LocalPlayer;
                Camera playerCam = RoguelikePlugin.GetPlayerCamera();
                // Without a local player or camera nothing below runs, so there is no selling,
                // floating or pickup.
                if (lp == null || playerCam == null) return;

                // 1. CACHE SELL BOXES AND NPCs TO PREVENT LARGE SCENE FINDOBJECTSOFTYPE OVERHEAD
                if (Time.time - lastCacheTime > 3.0f || cachedSellBoxes == null || cachedNPCs == null) {
                    // Sell boxes or NPCs spawned between refreshes stay unseen for up to 3
                    // seconds. Destroyed entries are skipped by the null checks below.
                    lastCacheTime = Time.time;
                    cachedSellBoxes = UnityEngine.Object.FindObjectsOfType<SellBox>();
                    cachedNPCs = UnityEngine.Object.FindObjectsOfType<NPC>();
                }

                // Proximity check for sell box
                bool withinSellBoxProximity = false;
                NPC buyerNpc = null;
                // A chest resting on a casino table never counts as being near a buyer.
                if (!RoguelikePlugin.IsPositionOnCasinoTable(this.transform.position)) {
                    if (cachedSellBoxes != null) {
                        for (int i = 0; i < cachedSellBoxes.Length; i++) {
                            if (cachedSellBoxes[i] != null && cachedSellBoxes[i].gameObject.activeInHierarchy) {
                                // The first active sell box within 1.45 m ends the scan.
                                if (Vector3.Distance(this.transform.position, cachedSellBoxes[i].transform.position) <= 1.45f) {
                                    withinSellBoxProximity = true;
                                    break;
                                }
                            }
                        }
                    }
                    // NPCs are scanned only when no sell box matched. A sale through a sell box
                    // therefore passes a null buyer.
                    if (!withinSellBoxProximity && cachedNPCs != null) {
                        for (int j = 0; j < cachedNPCs.Length; j++) {
                            if (cachedNPCs[j] != null && cachedNPCs[j].gameObject.activeInHierarchy) {
                                // NPCs without a mouth point are measured from their root
                                // transform instead.
                                Vector3 mouthPos = cachedNPCs[j].MouthPosForItems != null ? cachedNPCs[j].MouthPosForItems.position : cachedNPCs[j].transform.position;
                                // Either the mouth or the body being within 1.45 m counts as a
                                // match.
                                if (Vector3.Distance(this.transform.position, mouthPos) <= 1.45f || Vector3.Distance(this.transform.position, cachedNPCs[j].transform.position) <= 1.45f) {
                                    withinSellBoxProximity = true;
                                    buyerNpc = cachedNPCs[j];
                                    break;
                                }
                            }
                        }
                    }
                }

                // 3. SNAP TO PLAYER CAMERA IF CARRIED
                if (this.IsCarried) {
                    if (this.BeamRoot != null && this.BeamRoot.activeSelf) {
                        this.BeamRoot.SetActive(false);
                    }
                    // Clears the look-at prompt once, on the first carried frame after a pickup.
                    if (this.wasLookedAt) {
                        this.wasLookedAt = false;
                        try { PlayerUI.ForceHideLookAtText(); } catch { }
                    }

                    // The key is read only while the cursor is locked, so pressing F in menus does
                    // nothing.
                    bool fPressed = Cursor.lockState == CursorLockMode.Locked && Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame;
                    if (fPressed) {
                        IsInspectingChest = !IsInspectingChest;
                        try {
                            if (IsInspectingChest) {
                                PlayerUI.ShowInspectInfo(null, "Pirate Rupee Chest", "A heavy pirate treasure chest overflowing with sparkling Rupees.\nValue: $500 — Throw [Q] into a Sell Box!");
                            } else {
                                PlayerUI.HideInspectInfo(null);
                            }
                        } catch { }
                    }

                    float yawOffsetNorm;
                    // Code 2 throws, passing yawOffsetNorm as the throw charge, and code 1 drops;
                    // any other value keeps carrying. Both paths return so the world branch cannot
                    // act on the same frame.
                    int throwAction = this.throwHelper.UpdateInput(dt, out yawOffsetNorm);
                    if (throwAction == 2) {
                        IsInspectingChest = false;
                        try { PlayerUI.HideInspectInfo(null); } catch { }
                        this.ThrowChest(playerCam.transform.forward, yawOffsetNorm);
                        return;
                    } else if (throwAction == 1) {
                        IsInspectingChest = false;
                        try { PlayerUI.HideInspectInfo(null); } catch { }
                        this.DropChest(playerCam.transform.forward);
                        return;
                    }
                } else {
                    // Eases the scale back to 1 from the carried size of 0.72 or 0.92 after a drop
                    // or throw.
                    this.transform.localScale = Vector3.Lerp(this.transform.localScale, Vector3.one, dt * 14f);
                    if (this.BeamRoot != null) {
                        if (!this.BeamRoot.activeSelf) {
                            this.BeamRoot.SetActive(true);
                        }
                        // World identity rotation keeps the beam upright however the chest
                        // tumbles.
                        this.BeamRoot.transform.rotation = Quaternion.identity;
                        // The sine term spans ±1, so the x and z scales pulse between 0.86 and
                        // 1.14 while the height stays 1.
                        float beamPulse = 1.0f + Mathf.Sin(this.bobPhase * 1.6f) * 0.14f;
                        this.BeamRoot.transform.localScale = new Vector3(beamPulse, 1f, beamPulse);
                    }

                    // 4. FLOAT ON WATER SURFACE RESTORE IF UNDERWATER
                    float waterY = 0f;
                    // A failed water query treats the surface as height 0.
                    try { waterY = WaterManager.GetWaterHeight(this.transform.position); } catch { waterY = 0f; }
                    // Lift acts only while the chest is dynamic and below the surface plus 0.12.
                    // For example, 0.5 m under water gives (0.5+0.18)·18 = 12.24 m/s² of upward
                    // speed change, about 0.24 m/s at dt 0.02, and the vertical speed is clamped
                    // to -2..3.5. Horizontal speed is damped by 1-2.2·dt, which is 0.956 at dt
                    // 0.02.
                    if (this.rb != null && !this.rb.isKinematic && this.transform.position.y < waterY + 0.12f) {
                        Vector3 vel = this.rb.linearVelocity;
                        vel.y = Mathf.Clamp(vel.y + ((waterY + 0.18f - this.transform.position.y) * 18f * dt), -2.0f, 3.5f);
                        vel.x = vel.x * Mathf.Max(0f, 1f - 2.2f * dt);
                        vel.z = vel.z * Mathf.Max(0f, 1f - 2.2f * dt);
                        this.rb.linearVelocity = vel;
                    }

                    // Check sell proximity in Update loop
                    this.sellCheckTimer -= dt;
                    // The proximity sale fires at most every 0.15 s. Since the timer starts at 0,
                    // the first world frame already checks.
                    if (this.sellCheckTimer <= 0f) {
                        this.sellCheckTimer = 0.15f;
                        if (withinSellBoxProximity) {
                            this.SellChest(buyerNpc);
                            return;
                        }
                    }

                    // Handle kinematic states based on casino table betting state
                    bool isBetting = CasinoManager.IsBetting && RoguelikePlugin.IsPositionOnCasinoTable(this.transform.position);
                    if (this.rb != null) {
                        if (isBetting && !this.rb.isKinematic) {
                            this.rb.isKinematic = true;
                        } else if (!isBetting && this.rb.isKinematic) {
                            this.rb.isKinematic = false;
                        }
                    }

                    // Proximity pickup raycast check!
                    float distToPickup = Vector3.Distance(playerCam.transform.position, this.transform.position);
                    bool lookHit = false;
                    // Pickup needs no open bet, no carried chest or meteor loot, and the camera
                    // within 3.4 m.
                    if (!isBetting && PirateRupeeChest.CurrentlyCarried == null && RoguelikePlugin.MeteorLootItem.CurrentlyCarried == null && distToPickup <= 3.4f) {
                        RaycastHit hit;
                        // The ray stops at the first collider, so anything in between blocks the
                        // pickup. Matching against this chest's component also accepts hits on its
                        // child colliders.
                        if (Physics.Raycast(playerCam.transform.position, playerCam.transform.forward, out hit, 3.2f) && hit.collider != null && hit.collider.GetComponentInParent<RoguelikePlugin.PirateRupeeChest>() == this) {
                            lookHit = true;
                        }
                        // Close-range fallback: within 1.6 m, aiming within about 20 degrees of
                        // the chest (cos 0.94) is enough even if the ray missed.
                        if (!lookHit && distToPickup <= 1.6f) {
                            Vector3 dirToChest = (this.transform.position - playerCam.transform.position).normalized;
                            if (Vector3.Dot(playerCam.transform.forward, dirToChest) > 0.94f) {
                                lookHit = true;
                            }
                        }
                    }

                    if (lookHit) {
                        this.wasLookedAt = true;
                        PirateRupeeChest.NearbyPickupPrompt = this;

                        // When E and F land in the same frame, E wins and the chest is picked up.
                        bool ePressed = Cursor.lockState == CursorLockMode.Locked && Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame;
                        bool fPressed = Cursor.lockState == CursorLockMode.Locked && Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame;

                        if (ePressed) {
                            IsInspectingChest = false;
                            try {
                                PlayerUI.ForceHideLookAtText();
                                PlayerUI.HideInspectInfo(null);
                            } catch { }
                            this.PickUpChest();
                            return;
                        } else if (fPressed) {
                            IsInspectingChest = !IsInspectingChest;
                            try {
                                if (IsInspectingChest) {
                                    PlayerUI.ShowInspectInfo(null, "Pirate Rupee Chest", "A heavy pirate treasure chest overflowing with sparkling Rupees.\nValue: $500 — Throw [Q] into a Sell Box!");
                                } else {
                                    PlayerUI.HideInspectInfo(null);
                                }
                            } catch { }
                        }
                    } else {
                        // Looking away also closes the inspect panel, but only for the chest that
                        // last had the player's attention.
                        if (this.wasLookedAt) {
                            this.wasLookedAt = false;
                            IsInspectingChest = false;
                            try {
                                PlayerUI.ForceHideLookAtText();
                                PlayerUI.HideInspectInfo(null);
                            } catch { }
                        }
                        if (PirateRupeeChest.NearbyPickupPrompt == this) {
                            PirateRupeeChest.NearbyPickupPrompt = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Runs after every Update of the frame, positioning the carried chest from the
            /// camera's final pose.
            /// </summary>
            private void LateUpdate()
            {
                if (!IsCarried || this.sold) return;
                Camera playerCam = RoguelikePlugin.GetPlayerCamera();
                if (playerCam == null) return;

                float dt = Time.deltaTime;
                // Inspecting holds the chest 0.92 m ahead and 0.1 m down. Otherwise it sits 1.45 m
                // ahead and 0.56 m down, bobbing ±0.016 m.
                Vector3 targetPos = IsInspectingChest
                    ? playerCam.transform.position + (playerCam.transform.forward * 0.92f) - (playerCam.transform.up * 0.1f)
                    : playerCam.transform.position + (playerCam.transform.forward * 1.45f) - (playerCam.transform.up * 0.56f) + (playerCam.transform.up * (Mathf.Sin(this.bobPhase * 1.8f) * 0.016f));
                // The helper's pullback moves the chest toward the camera along the view
                // direction.
                targetPos -= playerCam.transform.forward * this.throwHelper.PullbackOffset;

                // Only the view's yaw orients the chest, so looking up or down does not tilt it.
                // Looking straight up or down leaves a near-zero vector, which is replaced by
                // world forward so LookRotation still has a direction.
                Vector3 horizontalFwd = new Vector3(playerCam.transform.forward.x, 0f, playerCam.transform.forward.z);
                if (horizontalFwd.sqrMagnitude < 0.001f) horizontalFwd = Vector3.forward;

                // Both poses add a 180 degree yaw to the view direction. Inspecting adds a 14
                // degree pitch and a slow ±28 degree sway.
                Quaternion targetRot = IsInspectingChest
                    ? Quaternion.LookRotation(horizontalFwd.normalized) * Quaternion.Euler(14f, 180f + (Mathf.Sin(this.bobPhase * 0.7f) * 28f), 0f)
                    : Quaternion.LookRotation(horizontalFwd.normalized) * Quaternion.Euler(6f, 180f, 0f);

                // The position is set outright so the chest never lags the camera. Only rotation
                // and scale are smoothed, at a rate of 16·dt.
                this.transform.position = targetPos;
                this.transform.rotation = Quaternion.Slerp(this.transform.rotation, targetRot, dt * 16f);
                this.transform.localScale = Vector3.Lerp(this.transform.localScale, IsInspectingChest ? Vector3.one * 0.92f : Vector3.one * 0.72f, dt * 16f);
            }

            /// <summary>
            /// Refused while already carried, sold, or while meteor loot is held. This check covers
            /// direct callers that skip Update's gating.
            /// </summary>
            public void PickUpChest() {
                if (this.IsCarried || this.sold || RoguelikePlugin.MeteorLootItem.CurrentlyCarried != null) return;
                this.IsCarried = true;
                CurrentlyCarried = this;
                if (PirateRupeeChest.NearbyPickupPrompt == this) PirateRupeeChest.NearbyPickupPrompt = null;
                // The inventory slot is cleared through a reflected LocalTrySelectSlot(-1). If the
                // method is missing or throws, pickup continues.
                RoguelikePlugin.customHotbarActive = false;
                try {
                    Player lp = Player.LocalPlayer;
                    if (lp != null && lp.Inventory != null) {
                        MethodInfo method = typeof(PlayerInventory).GetMethod("LocalTrySelectSlot", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (method != null) {
                            method.Invoke(lp.Inventory, new object[] { -1 });
                        }
                    }
                } catch { }

                // Zeroing velocity and going kinematic stops physics from fighting LateUpdate's
                // placement. Disabling the collider keeps the carried chest from pushing the
                // player.
                if (this.rb != null) {
                    this.rb.linearVelocity = Vector3.zero;
                    this.rb.angularVelocity = Vector3.zero;
                    this.rb.isKinematic = true;
                }
                if (this.boxCol != null) {
                    this.boxCol.enabled = false;
                }
                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetReloadClackClip(), 0.65f);
            }

            /// <summary>
            /// Every collider under every Player present at call time, including inactive ones,
            /// stops colliding with the item. Players spawned later are not covered.
            /// </summary>
            public static void IgnoreLootPlayerCollisions(UnityEngine.Collider itemCol) {
                if (itemCol == null) return;
                try {
                    Player[] allP = UnityEngine.Object.FindObjectsOfType<Player>();
                    for (int p = 0; p < allP.Length; p++) {
                        if (allP[p] == null) continue;
                        UnityEngine.Collider[] ccs = allP[p].GetComponentsInChildren<UnityEngine.Collider>(true);
                        for (int c = 0; c < ccs.Length; c++) {
                            if (ccs[c] != null && ccs[c] != itemCol) {
                                UnityEngine.Physics.IgnoreCollision(itemCol, ccs[c], true);
                            }
                        }
                    }
                } catch { }
            }

            /// <summary>
            /// Pulls a drop point back out of walls along the camera-to-point line, then lifts it
            /// onto the floor below. Without a camera it starts from 1.25 m above the player's
            /// position. Any exception returns whatever point was reached so far.
            /// </summary>
            public static UnityEngine.Vector3 ClampSafeWorldDropPos(UnityEngine.Vector3 desiredPos) {
                UnityEngine.Vector3 safePos = desiredPos;
                try {
                    UnityEngine.Camera lpCam = RoguelikePlugin.GetPlayerCamera();
                    UnityEngine.Vector3 camPos = lpCam != null ? lpCam.transform.position : (RoguelikePlugin.GetTruePlayerWorldPos() + UnityEngine.Vector3.up * 1.25f);

                    // 1. Sphere cast forward from camera to catch walls
                    UnityEngine.Vector3 travel = desiredPos - camPos;
                    float travelDist = travel.magnitude;
                    // Moves under 0.05 m skip the wall sweep.
                    if (travelDist > 0.05f) {
                        UnityEngine.Vector3 travelDir = travel / travelDist;
                        // Sweeps a 0.22 m sphere over all layers, ignoring triggers.
                        UnityEngine.RaycastHit[] hsSphere = UnityEngine.Physics.SphereCastAll(camPos, 0.22f, travelDir, travelDist, -1, UnityEngine.QueryTriggerInteraction.Ignore);
                        float minDist = travelDist;
                        for (int k = 0; k < hsSphere.Length; k++) {
                            UnityEngine.Collider hitCol = hsSphere[k].collider;
                            if (hitCol == null) continue;
                            if (hitCol.GetComponentInParent<Player>() != null) continue;
                            // A collider already overlapping the sphere at the start reports no usable point.
                            if (hsSphere[k].distance <= 0f && hsSphere[k].point == UnityEngine.Vector3.zero) continue;
                            // The nearest non-player hit wins, and the point is backed 0.28 m off
                            // that surface. For example, a wall hit 1.0 m along a 1.45 m move
                            // places the chest 0.28 m in front of the wall.
                            if (hsSphere[k].distance < minDist) {
                                minDist = hsSphere[k].distance;
                                safePos = hsSphere[k].point + hsSphere[k].normal * 0.28f;
                            }
                        }
                    }

                    // 2. Downward raycast from safePos+1.6f to find exact floor top surface
                    UnityEngine.RaycastHit[] hsDown = UnityEngine.Physics.RaycastAll(
                        new UnityEngine.Vector3(safePos.x, safePos.y + 1.6f, safePos.z),
                        UnityEngine.Vector3.down,
                        3.2f,
                        -1,
                        UnityEngine.QueryTriggerInteraction.Ignore);
                    // -9999 marks that no floor was found. The ray covers 1.6 m above to 1.6 m
                    // below the point.
                    float floorY = -9999f;
                    for (int k = 0; k < hsDown.Length; k++) {
                        UnityEngine.Collider hitCol = hsDown[k].collider;
                        if (hitCol == null) continue;
                        if (hitCol.GetComponentInParent<Player>() != null) continue;
                        // The highest hit no more than 0.5 m above the camera is kept, which
                        // rejects ceilings. With the camera at 2.0 and hits at 0.0 and 3.0, the
                        // floor is 0.0.
                        if (hsDown[k].point.y > floorY && hsDown[k].point.y <= camPos.y + 0.5f) {
                            floorY = hsDown[k].point.y;
                        }
                    }

                    // The point is only raised, never lowered, to floor + 0.28.
                    if (floorY > -9000f) {
                        if (safePos.y < floorY + 0.28f) {
                            safePos.y = floorY + 0.28f;
                        }
                    }
                } catch { }
                return safePos;
            }

            /// <summary>
            /// A gentle release at 3.5 m/s forward and 1.8 m/s up, starting from the clamped carry
            /// spot.
            /// </summary>
            public void DropChest(Vector3 forwardDir) {
                if (!this.IsCarried) return;
                this.IsCarried = false;
                if (CurrentlyCarried == this) CurrentlyCarried = null;
                this.transform.position = ClampSafeWorldDropPos(this.transform.position);
                this.transform.localScale = Vector3.one;

                if (this.boxCol != null) {
                    this.boxCol.enabled = true;
                    // The collider is turned back on and player collisions are re-ignored before
                    // physics resumes, so the chest does not knock the player.
                    IgnoreLootPlayerCollisions(this.boxCol);
                }
                if (this.rb != null) {
                    this.rb.isKinematic = false;
                    // Continuous detection lowers the chance of a fast chest passing through thin
                    // colliders.
                    this.rb.collisionDetectionMode = UnityEngine.CollisionDetectionMode.ContinuousDynamic;
                    this.rb.linearVelocity = (forwardDir.normalized * 3.5f) + (UnityEngine.Vector3.up * 1.8f);
                }
                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetReloadClackClip(), 0.5f);
            }

            /// <summary>
            /// Charge is clamped to 0..1 and sets speed by interpolation. At the default of 0.45
            /// the chest leaves at 11.55 m/s forward and 3.21 m/s up; at full charge, 16.5 and 4.2.
            /// </summary>
            public void ThrowChest(UnityEngine.Vector3 forwardDir, float charge01 = 0.45f) {
                if (!this.IsCarried) return;
                throwHelper.Reset();
                this.IsCarried = false;
                if (CurrentlyCarried == this) CurrentlyCarried = null;
                this.transform.position = ClampSafeWorldDropPos(this.transform.position);
                this.transform.localScale = Vector3.one;

                if (this.boxCol != null) {
                    this.boxCol.enabled = true;
                    IgnoreLootPlayerCollisions(this.boxCol);
                }
                if (this.rb != null) {
                    this.rb.isKinematic = false;
                    this.rb.collisionDetectionMode = UnityEngine.CollisionDetectionMode.ContinuousDynamic;
                    float t = UnityEngine.Mathf.Clamp01(charge01);
                    float forwardSpeed = UnityEngine.Mathf.Lerp(7.5f, 16.5f, t);
                    float upSpeed = UnityEngine.Mathf.Lerp(2.4f, 4.2f, t);
                    this.rb.linearVelocity = (forwardDir.normalized * forwardSpeed) + (UnityEngine.Vector3.up * upSpeed);
                }
                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetReloadClackClip(), 0.65f);
            }

            /// <summary>
            /// Touching an NPC, an NPCInteractable or a SellBox sells at once. The buyer is null
            /// unless an NPC component was found.
            /// </summary>
            private void OnTriggerEnter(UnityEngine.Collider other) {
                if (this.IsCarried || this.sold || other == null) return;
                NPC npc = other.GetComponentInParent<NPC>();
                if (npc != null || other.GetComponentInParent<NPCInteractable>() != null || other.GetComponentInParent<SellBox>() != null) {
                    this.SellChest(npc);
                }
            }

            /// <summary>
            /// Same rule as the trigger path, for solid contacts.
            /// </summary>
            private void OnCollisionEnter(UnityEngine.Collision col) {
                if (this.IsCarried || this.sold || col == null || col.collider == null) return;
                NPC npc = col.collider.GetComponentInParent<NPC>();
                if (npc != null || col.collider.GetComponentInParent<NPCInteractable>() != null || col.collider.GetComponentInParent<SellBox>() != null) {
                    this.SellChest(npc);
                }
            }

            /// <summary>
            /// The sold flag is set first, so trigger, collision and proximity calls arriving
            /// together sell only once. The static prompt and carry references are released before
            /// the object is destroyed.
            /// </summary>
            public void SellChest(NPC buyerNpc = null) {
                if (this.sold) return;
                this.sold = true;
                if (CurrentlyCarried == this) CurrentlyCarried = null;
                if (PirateRupeeChest.NearbyPickupPrompt == this) PirateRupeeChest.NearbyPickupPrompt = null;

                if (buyerNpc != null) {
                    try {
                        // The NPC's eat effects are played through reflection. A missing method or
                        // an exception skips them without stopping the sale.
                        MethodInfo startEatEffectsMethod = typeof(NPC).GetMethod("StartEatEffects", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (startEatEffectsMethod != null) {
                            startEatEffectsMethod.Invoke(buyerNpc, null);
                        }
                    } catch { }
                }

                // For example, 500 with a delta of 0.37 gives RoundToInt(685) = 685.
                int totalEarnings = Mathf.RoundToInt(this.SellValue * (1f + Mathf.Max(0f, RoguelikePlugin.TotalSellValueDelta)));
                RoguelikePlugin.AddLocalPlayerOnlyMoney(totalEarnings);
                if (RoguelikePlugin.IsMultiplayerConnected()) {
                    // The low 16 bits carry 99 and the bits from 16 up carry the actor id masked
                    // to 15 bits. For example, ObjectId 5 packs to 99 | 327680 = 327779.
                    int actorId = Player.LocalPlayer != null ? Player.LocalPlayer.ObjectId & 0x7FFF : 0;
                    RoguelikePlugin.BroadcastWorldEventState(15, this.transform.position, 99 | (actorId << 16));
                }

                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetCardSlamBoomClip(), 0.72f);
                // 14 shards cycle green, gold and blue by i % 3 and burst outward and upward.
                for (int i = 0; i < 14; i++) {
                    UnityEngine.Color cold = (i % 3 == 0) ? new UnityEngine.Color(0.15f, 0.92f, 0.35f) : ((i % 3 == 1) ? new UnityEngine.Color(0.98f, 0.82f, 0.16f) : new UnityEngine.Color(0.18f, 0.58f, 0.98f));
                    RoguelikePlugin.Spawn3DFxPart(UnityEngine.PrimitiveType.Cube, this.transform.position + (UnityEngine.Vector3.up * 0.3f), UnityEngine.Random.rotation, new UnityEngine.Vector3(0.1f, 0.16f, 0.06f), cold, 0.85f, UnityEngine.Random.onUnitSphere * 4.5f + (UnityEngine.Vector3.up * 3.5f), true);
                }
                RoguelikePlugin.ShowNotification(string.Format("SOLD PIRATE RUPEE CHEST FOR ${0}!", totalEarnings));
                // Destroying the object ends Update; the sold flag covers the rest of this frame.
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }
        /// <summary>
        /// Fades a lightning bolt's lines and light over 0.44 s, then destroys the object.
        /// </summary>
        public class StormLightningBoltEffect : UnityEngine.MonoBehaviour
        {
            public List<UnityEngine.LineRenderer> Lines = new List<UnityEngine.LineRenderer>();
            public UnityEngine.Light FlashLight;
            private const float duration = 0.44f;
            private float timer;

            private void Update()
            {
                this.timer += UnityEngine.Time.deltaTime;
                if (this.timer >= duration)
                {
                    UnityEngine.Object.Destroy(base.gameObject);
                    return;
                }

                float life = this.timer / duration;
                // The envelope is full for the first 25%, dips to 0.22 until 42%, re-flashes at
                // 0.92 until 62%, then fades linearly to 0. For example, life 0.81 gives 1 -
                // 0.19/0.38 = 0.5.
                float brightness = life < 0.25f ? 1f : (life < 0.42f ? 0.22f : (life < 0.62f ? 0.92f : UnityEngine.Mathf.Clamp01(1f - ((life - 0.62f) / 0.38f))));
                UnityEngine.Color coreColor = new UnityEngine.Color(0.88f, 0.96f, 1f, brightness);
                UnityEngine.Color haloColor = new UnityEngine.Color(0.55f, 0.85f, 1f, brightness * 0.82f);

                for (int i = 0; i < this.Lines.Count; i++)
                {
                    UnityEngine.LineRenderer line = this.Lines[i];
                    if (line == null) continue;
                    UnityEngine.Color c = i == 0 ? coreColor : haloColor;
                    line.startColor = c;
                    line.endColor = c;
                }

                if (this.FlashLight != null)
                {
                    // The light intensity follows the same envelope, peaking at 9.5.
                    this.FlashLight.intensity = 9.5f * brightness;
                }
            }
        }

        /// <summary>
        /// Moves at a constant velocity, spins, leaves spark cubes and destroys itself after
        /// Lifetime seconds. While time is frozen it does nothing, and its age does not advance.
        /// </summary>
        public class MeteorCometMover : UnityEngine.MonoBehaviour
        {
            public UnityEngine.Vector3 Velocity;
            public float Lifetime = 4.0f;
            public bool UseLocalSpace;
            public float CometScale = 1f;
            private float age;
            private float fxTimer;

            private void Update()
            {
                if (RoguelikePlugin.isTimeFrozen) return;
                float dt = UnityEngine.Time.deltaTime;
                this.age += dt;
                // With UseLocalSpace the velocity is applied relative to the parent, so the comet
                // follows a moving parent.
                if (this.UseLocalSpace) this.transform.localPosition += this.Velocity * dt;
                else this.transform.position += this.Velocity * dt;
                // Spins 180 degrees per second about each axis.
                this.transform.Rotate(UnityEngine.Vector3.one * 180f * dt);

                this.fxTimer -= dt;
                if (this.fxTimer <= 0f) {
                    // A spark every 0.08 s, sized by CometScale and about 60% orange and 40% gold.
                    this.fxTimer = 0.08f;
                    RoguelikePlugin.Spawn3DFxPart(UnityEngine.PrimitiveType.Cube, this.transform.position, UnityEngine.Random.rotation, UnityEngine.Vector3.one * (0.18f * this.CometScale), (UnityEngine.Random.value > 0.4f) ? new UnityEngine.Color(1f, 0.48f, 0.08f) : new UnityEngine.Color(1f, 0.82f, 0.22f), 0.45f, UnityEngine.Random.onUnitSphere * 2.5f, false);
                }
                if (this.age >= this.Lifetime) UnityEngine.Object.Destroy(this.gameObject);
            }
        }

        public class KrakenTarget : UnityEngine.MonoBehaviour
        {
            /// <summary>
            /// -1 is the starting value before an index is assigned.
            /// </summary>
            public int TentacleIndex = -1;
        }

        private class KrakenSkyMeteor
        {
            public UnityEngine.GameObject Obj;
            public UnityEngine.Vector3 Vel;
            public float Life;
        }

        /// <summary>
        /// Holds state only; it has no behaviour of its own.
        /// </summary>
        private class KrakenHazard
        {
            public UnityEngine.GameObject Obj;
            public UnityEngine.GameObject Ring;
            public UnityEngine.Vector3 StartPos;
            public UnityEngine.Vector3 TargetPos;
            public float Elapsed;
            public float Duration;
            public bool IsDebris;
            public int Damage;
        }

        public partial class MeteorLootItem : UnityEngine.MonoBehaviour
        {
            public int LootKind = 0;
            public static MeteorLootItem CurrentlyCarried = null;
            public bool IsCarried = false;
            public static MeteorLootItem NearbyPickupPrompt = null;
            public bool IsInspectingItem = false;
            public UnityEngine.GameObject BeamRoot;
            public UnityEngine.Light CarryGlowLight;
            public bool HasLightPhysics = false;
            public bool HasSteamFx = false;
            public bool GlowsGreenOnPickup = false;
            /// <summary>
            /// Both are looked up in Start; either may stay null, and FixedUpdate then skips
            /// physics.
            /// </summary>
            private UnityEngine.Rigidbody rb;
            private UnityEngine.BoxCollider boxCol;
            private float bobPhase;
            private bool sold;
            private bool wasLookedAt;
            private float sellCheckTimer;
            private float fxTimer;

            // Start, not Awake: BuildMeteorLootItem adds the Rigidbody and BoxCollider after this component.
            private void Start() {
                this.rb = base.GetComponent<UnityEngine.Rigidbody>();
                this.boxCol = base.GetComponent<UnityEngine.BoxCollider>();
                // Each item gets a random starting phase in [0, 2π).
                this.bobPhase = UnityEngine.Random.Range(0f, 6.28f);
            }

            /// <summary>
            /// Applies forces only while the item lies free in the world, and not while it is sold,
            /// carried or kinematic.
            /// </summary>
            private void FixedUpdate()
            {
                if (this.sold || this.IsCarried || this.rb == null || this.rb.isKinematic) return;

                if (this.HasLightPhysics) {
                    // Light items get a constant 5.2 m/s² of upward acceleration on top of any
                    // buoyancy.
                    this.rb.AddForce(UnityEngine.Vector3.up * 5.2f, UnityEngine.ForceMode.Acceleration);
                }

                float waterY = 0f;
                try { waterY = WaterManager.GetWaterHeight(this.transform.position); } catch { waterY = 0f; }
                if (this.transform.position.y < waterY + 0.14f) {
                    // Lift grows with depth: 0.3 m below the threshold gives 14.5 + 9.6 = 24.1
                    // m/s².
                    float sub = (waterY + 0.14f) - this.transform.position.y;
                    this.rb.AddForce(UnityEngine.Vector3.up * (14.5f + sub * 32f), UnityEngine.ForceMode.Acceleration);
                    UnityEngine.Vector3 vel = this.rb.linearVelocity;
                    // The damping is applied per physics step, so vertical speed loses 14% and
                    // horizontal speed 6% each step while submerged.
                    vel.y *= 0.86f;
                    vel.x *= 0.94f;
                    vel.z *= 0.94f;
                    this.rb.linearVelocity = vel;
                }
            }
        }
    }
}

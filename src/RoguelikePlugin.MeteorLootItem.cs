/*
 * Drives a collectible loot object through its life in the world: lying loose, carried in front of
 * the player camera, thrown or dropped back into physics, then sold or consumed. Update runs the
 * per-kind visual effects every frame, and then either handles carry input or handles the
 * world-side logic: the beam, buoyancy, sell detection and the look-at pickup prompt. LateUpdate
 * positions the item only while IsCarried is set, and IsCarried is set by PickUpItem and cleared
 * by DropItem or ThrowItem. The static CurrentlyCarried and NearbyPickupPrompt slots are shared by
 * every instance, so each path that ends carrying or selling clears them. SellItem and the
 * gun-unlock branch of PickUpItem set sold before destroying the object, so every later callback
 * returns early.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using System.Reflection;
using BepInEx;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Transporting;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class MeteorLootItem : MonoBehaviour
        {
            /// <summary>
            /// When non-empty, PickUpItem treats the item as a gun unlock: it registers and equips
            /// this id and destroys the item instead of carrying it.
            /// </summary>
            public string UnlockGunId = "";
            /// <summary>
            /// Shown upper-cased in the unlock and sale notifications, and as the title of the
            /// inspect panel.
            /// </summary>
            public string DisplayName = "Meteor Loot";
            public string InspectDesc = "";
            /// <summary>
            /// Base sale price before the global sell bonus is applied in SellItem; it also appears
            /// in the inspect text.
            /// </summary>
            public int SellValue = 50;
            /// <summary>
            /// Recoloured every frame by the kind 5 and kind 7 branches of Update; null entries and
            /// entries without a material are skipped.
            /// </summary>
            public List<Renderer> ShineRenderers = new List<Renderer>();
            /// <summary>
            /// Only the first three arcs are animated, because the tip offset table in Update has
            /// three entries.
            /// </summary>
            public List<LineRenderer> ElectricArcs = new List<LineRenderer>();

            /// <summary>
            /// Supplies the throw/drop decision from UpdateInput and the PullbackOffset that
            /// LateUpdate subtracts from the carry position.
            /// </summary>
            private CustomCarryThrowHelper throwHelper = new CustomCarryThrowHelper();

            void Update()
            {
                // sold is set before Destroy, and the object survives until the end of the frame,
                // so this guard stops any further effects or selling in between.
                if (sold) return;
            
                float dt = Time.deltaTime;
                // bobPhase is the shared clock for every sine-based pulse, flicker and sway below,
                // and for the carry bob in LateUpdate.
                bobPhase += dt;
                
                Camera cam = RoguelikePlugin.GetPlayerCamera();
                // Without a player camera nothing runs, including effects, selling and buoyancy.
                if (cam == null) return;

                // Items with steam fx emit a glowing trail of sparks
                if (HasSteamFx)
                {
                    // fxTimer is shared by every effect branch in this method. When several
                    // branches apply to one item, each one decrements it in the same frame, and
                    // whichever branch first sees it at or below zero sets the next interval.
                    fxTimer -= dt;
                    if (fxTimer <= 0f)
                    {
                        fxTimer = 0.16f;
                        // About 30% of sparks are small bright orange ones (scale 0.03–0.055); the
                        // rest are larger grey ones (0.055–0.095), all rising at 0.75–1.45 units
                        // per second.
                        bool fieryOrange = (UnityEngine.Random.value < 0.30f);
                        Color sparkCol = fieryOrange ? new Color(1f, 0.48f, 0.1f, 1f) : new Color(0.48f, 0.46f, 0.5f, 1f);
                        float sparkScale = fieryOrange ? UnityEngine.Random.Range(0.03f, 0.055f) : UnityEngine.Random.Range(0.055f, 0.095f);
                        Spawn3DFxPart(PrimitiveType.Sphere,
                            transform.position + new Vector3(UnityEngine.Random.Range(-0.14f, 0.14f), 0.16f, UnityEngine.Random.Range(-0.14f, 0.14f)),
                            Quaternion.identity, Vector3.one * sparkScale, sparkCol, 0.75f, Vector3.up * UnityEngine.Random.Range(0.75f, 1.45f));
                    }
                }

                // Kinds 4 and 7 are the blade kinds, which LateUpdate also turns 90 degrees when
                // carried. They puff grey smoke at a random interval of 0.22–0.42 s.
                if (LootKind == 4 || LootKind == 7)
                {
                    fxTimer -= dt;
                    if (fxTimer <= 0f)
                    {
                        fxTimer = UnityEngine.Random.Range(0.22f, 0.42f);
                        // The smoke origin goes through TransformDirection, so it follows the
                        // item's rotation instead of staying fixed in world axes.
                        Vector3 weaponSmokePos = transform.position + transform.TransformDirection(new Vector3(
                            UnityEngine.Random.Range(-0.08f, 0.08f), 0.08f, UnityEngine.Random.Range(-0.05f, 0.18f)));
                        float smokeScale = UnityEngine.Random.Range(0.055f, 0.095f);
                        float v = UnityEngine.Random.Range(0.26f, 0.44f);
                        Spawn3DFxPart(PrimitiveType.Sphere, weaponSmokePos, Quaternion.identity,
                            Vector3.one * smokeScale, new Color(v, v, v + 0.02f, 0.72f), 0.65f, Vector3.up * UnityEngine.Random.Range(0.55f, 1.05f));
                        // Roughly 48% of smoke puffs also throw one or two tiny cubes. Kind 4
                        // picks green or yellow, and kind 7 picks magenta or cyan.
                        if (UnityEngine.Random.value < 0.48f)
                        {
                            Color popCol = LootKind == 4
                                ? (UnityEngine.Random.value < 0.5f ? new Color(0.35f, 1f, 0.45f, 1f) : new Color(1f, 0.85f, 0.25f, 1f))
                                : (UnityEngine.Random.value < 0.5f ? new Color(0.95f, 0.4f, 1f, 1f) : new Color(0.45f, 0.9f, 1f, 1f));
                            // The int overload of Random.Range excludes the upper bound, so this
                            // yields 1 or 2.
                            int popCount = UnityEngine.Random.Range(1, 3);
                            for (int p = 0; p < popCount; p++)
                            {
                                Vector3 popVel = new Vector3(UnityEngine.Random.Range(-1.6f, 1.6f), UnityEngine.Random.Range(1.2f, 2.8f), UnityEngine.Random.Range(-1.6f, 1.6f));
                                Spawn3DFxPart(PrimitiveType.Cube, weaponSmokePos, UnityEngine.Random.rotation, Vector3.one * UnityEngine.Random.Range(0.022f, 0.038f), popCol, 0.24f, popVel, true);
                            }
                        }
                    }
                }

                // Loot kind 1 emits golden and cyan wisps while lying in the world
                if (LootKind == 1 && !IsCarried)
                {
                    fxTimer -= dt;
                    if (fxTimer <= 0f)
                    {
                        fxTimer = 0.18f;
                        Spawn3DFxPart(PrimitiveType.Cube, transform.position + UnityEngine.Random.onUnitSphere * 0.25f,
                            UnityEngine.Random.rotation, Vector3.one * 0.06f,
                            UnityEngine.Random.value > 0.5f ? new Color(1f, 0.94f, 0.45f) : new Color(0.45f, 0.95f, 1f), 0.55f, Vector3.up * 0.65f);
                    }
                }

                // Loot kind 5: flickering golden shine + crackling electric arcs
                if (LootKind == 5 && ShineRenderers.Count > 0)
                {
                    // The sine term keeps flicker between 0.3 and 1.0, so the colour never reaches
                    // the darker gold end of the lerp.
                    float flicker = 0.65f + 0.35f * Mathf.Sin(bobPhase * 8.5f);
                    Color gold = Color.Lerp(new Color(0.98f, 0.76f, 0.14f), new Color(1f, 0.98f, 0.72f), flicker);
                    for (int s = 0; s < ShineRenderers.Count; s++)
                    {
                        if (ShineRenderers[s] != null && ShineRenderers[s].material != null)
                            ShineRenderers[s].material.color = gold;
                    }
                    if (ElectricArcs.Count > 0)
                    {
                        fxTimer -= dt;
                        if (fxTimer <= 0f)
                        {
                            // The arcs are rebuilt every 0.055 s, which gives about 18 new jagged
                            // shapes per second.
                            fxTimer = 0.055f;
                            Vector3[] tipOffsets = new Vector3[]
                            {
                                new Vector3(-0.08f, 0.1f, 0.085f),
                                new Vector3(0.08f, 0.1f, 0.085f),
                                new Vector3(0f, -0.11f, 0.085f)
                            };
                            for (int a = 0; a < ElectricArcs.Count && a < tipOffsets.Length; a++)
                            {
                                LineRenderer lr = ElectricArcs[a];
                                if (lr == null) continue;
                                // Five points give t = 0, 0.25, 0.5, 0.75 and 1 along the line
                                // from jb to the tip. Only the three interior points get jitter,
                                // so both ends stay attached.
                                int segs = 5;
                                lr.positionCount = segs;
                                Vector3 jb = new Vector3(0f, 0.005f, 0.085f);
                                Vector3 tipW = tipOffsets[a];
                                for (int j = 0; j < segs; j++)
                                {
                                    float t = j / (float)(segs - 1);
                                    Vector3 p = Vector3.Lerp(jb, tipW, t);
                                    // Jitter is up to ±0.022 across the arc but only ±0.006 along
                                    // its depth axis, so the bolt wobbles sideways without
                                    // stretching forward or back.
                                    if (j > 0 && j < segs - 1)
                                        p += new Vector3(UnityEngine.Random.Range(-0.022f, 0.022f), UnityEngine.Random.Range(-0.022f, 0.022f), UnityEngine.Random.Range(-0.006f, 0.006f));
                                    lr.SetPosition(j, p);
                                }
                            }
                        }
                    }
                }
                else if (LootKind == 7 && ShineRenderers.Count > 0)
                {
                    // pulse runs from 0.1 to 1.0, which drives both the solid pink and the flame
                    // alpha of 0.2–0.42.
                    float pulse = 0.55f + 0.45f * Mathf.Sin(bobPhase * 6.0f);
                    Color pink = Color.Lerp(new Color(0.86f, 0.24f, 0.96f, 1f), new Color(1f, 0.72f, 1f, 1f), pulse);
                    Color pinkFlame = new Color(0.88f, 0.22f, 1f, Mathf.Lerp(0.2f, 0.42f, pulse));
                    for (int s = 0; s < ShineRenderers.Count; s++)
                    {
                        if (ShineRenderers[s] != null && ShineRenderers[s].material != null)
                        {
                            Color c = ShineRenderers[s].material.color;
                            // A renderer whose current alpha is below 0.9 is treated as a flame
                            // and gets the translucent colour. Because pinkFlame's alpha never
                            // exceeds 0.42, that classification holds from frame to frame.
                            ShineRenderers[s].material.color = c.a < 0.9f ? pinkFlame : pink;
                        }
                    }
                }

                // CARRY GLOW LIGHT transitions
                if (CarryGlowLight != null)
                {
                    // Green-glow items keep the light on, dimming it from 0.25 on the ground to
                    // 0.14 in hand. Kinds 1 and 5 instead pulse between 0.65 and 1.75.
                    if (GlowsGreenOnPickup)
                    {
                        CarryGlowLight.enabled = true;
                        CarryGlowLight.intensity = IsCarried ? 0.14f : 0.25f;
                    }
                    else if (LootKind == 1 || LootKind == 5)
                    {
                        CarryGlowLight.intensity = 1.2f + 0.55f * Mathf.Sin(bobPhase * 5.2f);
                    }
                }

                // While carried, none of the world logic below runs: no buoyancy, sell scan,
                // casino freeze or pickup prompt.
                if (IsCarried)
                {
                    // Hide container beam when held
                    if (BeamRoot != null && BeamRoot.activeSelf)
                        BeamRoot.SetActive(false);
                    
                    // Hide the look-at help text when carried
                    if (wasLookedAt)
                    {
                        // Cleared here so the world branch will not try to hide the text a second
                        // time after the item is released.
                        wasLookedAt = false;
                        try { PlayerUI.ForceHideLookAtText(); } catch { }
                    }

                    // Toggle Inspect Mode when carrying loot
                    bool fPressed = (Cursor.lockState == CursorLockMode.Locked && Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame);
                    if (fPressed)
                    {
                        IsInspectingItem = !IsInspectingItem;
                        try
                        {
                            if (IsInspectingItem)
                                PlayerUI.ShowInspectInfo(null, DisplayName, InspectDesc + "\nValue: $" + SellValue + " — Throw [Q] into a Sell Box!");
                            else
                                PlayerUI.HideInspectInfo(null);
                        }
                        catch { }
                    }

                    float carryChargeT;
                    // A return of 2 means throw with the reported charge and 1 means drop; any
                    // other value keeps the item in hand. Both exits close the inspect panel
                    // first.
                    int throwState = throwHelper.UpdateInput(dt, out carryChargeT);

                    if (throwState == 2)
                    {
                        IsInspectingItem = false;
                        try { PlayerUI.HideInspectInfo(null); } catch { }
                        ThrowItem(cam.transform.forward, carryChargeT);
                    }
                    else if (throwState == 1)
                    {
                        IsInspectingItem = false;
                        try { PlayerUI.HideInspectInfo(null); } catch { }
                        DropItem(cam.transform.forward);
                    }
                }
                else
                {
                    // This eases the scale back to 1 after the 0.78–0.95 carry scale set in
                    // LateUpdate, at roughly 14 times per second.
                    transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, dt * 14f);

                    if (BeamRoot != null)
                    {
                        if (!BeamRoot.activeSelf)
                            BeamRoot.SetActive(true);
                        // The beam's world rotation is reset each frame so it stays upright
                        // however the loot tumbles; its width pulses between 0.86 and 1.14.
                        BeamRoot.transform.rotation = Quaternion.identity;
                        float pulse = 1f + Mathf.Sin(bobPhase * 1.6f) * 0.14f;
                        BeamRoot.transform.localScale = new Vector3(pulse, 1f, pulse);
                    }
                    
                    // WATER BUOYANCY PHYSICS: keep loot afloat
                    float wh = -999f;
                    // -999 is a sentinel for a failed lookup. The > -500 test below then skips
                    // buoyancy, so an exception from the water query leaves the item to normal
                    // physics.
                    try { wh = WaterManager.GetWaterHeight(transform.position); } catch { wh = -999f; }
                    // Only acts when the item sits more than 0.04 below the surface and is not
                    // kinematic, which excludes carried or casino-frozen items.
                    if (rb != null && !rb.isKinematic && wh > -500f && transform.position.y < wh - 0.04f)
                    {
                        Vector3 vel = rb.linearVelocity;
                        // The upward push is proportional to depth below a point 0.14 above the
                        // surface. Example: water at 0, item at y = -0.2, dt = 0.02 gives +0.34 ×
                        // 18 × 0.02 ≈ 0.122 added to vel.y, clamped to the -2..3.5 range.
                        vel.y = Mathf.Clamp(vel.y + (wh + 0.14f - transform.position.y) * 18f * dt, -2f, 3.5f);
                        // Horizontal drift is damped by 2.2 per second, about 4.4% per 50 Hz
                        // frame. Max keeps the factor from turning negative on a long frame.
                        vel.x *= Mathf.Max(0f, 1f - 2.2f * dt);
                        vel.z *= Mathf.Max(0f, 1f - 2.2f * dt);
                        rb.linearVelocity = vel;
                    }

                    // Automatic sell detection at Sell Boxes / Buyers
                    sellCheckTimer -= dt;
                    if (sellCheckTimer <= 0f)
                    {
                        // Scanning every 0.15 s instead of every frame limits how often
                        // FindObjectsOfType is called. Sell boxes are checked first; NPCs are
                        // scanned only when no box is within 1.45 units.
                        sellCheckTimer = 0.15f;
                        NPC buyerNpc = null;
                        bool nearBuyer = false;
                        try
                        {
                            // Items resting on a casino table are never sold by proximity, so loot
                            // placed there as a bet stays put.
                            if (!RoguelikePlugin.IsPositionOnCasinoTable(transform.position))
                            {
                                SellBox[] boxes = UnityEngine.Object.FindObjectsOfType<SellBox>();
                                for (int i = 0; i < boxes.Length; i++)
                                {
                                    if (boxes[i] != null && Vector3.Distance(transform.position, boxes[i].transform.position) < 1.45f)
                                    {
                                        nearBuyer = true;
                                        break;
                                    }
                                }
                                if (!nearBuyer)
                                {
                                    NPC[] npcs = UnityEngine.Object.FindObjectsOfType<NPC>();
                                    for (int i = 0; i < npcs.Length; i++)
                                    {
                                        if (npcs[i] != null && Vector3.Distance(transform.position, npcs[i].transform.position) < 1.45f)
                                        {
                                            nearBuyer = true;
                                            buyerNpc = npcs[i];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                        
                        if (nearBuyer)
                        {
                            SellItem(buyerNpc);
                            // SellItem destroys the object, so the rest of the frame's world logic
                            // is skipped.
                            return;
                        }
                    }

                    // KINEMATIC SWITCH: Freeze while betting with the loot on a casino table
                    bool insideCasinoBetting = CasinoManager.IsBetting
                        && RoguelikePlugin.IsPositionOnCasinoTable(transform.position);
                    if (rb != null)
                    {
                        // The body becomes kinematic while a bet is active on a table and dynamic
                        // again otherwise. Only changes are written, so no other code's setting is
                        // overwritten every frame.
                        if (insideCasinoBetting && !rb.isKinematic)
                            rb.isKinematic = true;
                        else if (!insideCasinoBetting && rb.isKinematic)
                            rb.isKinematic = false;
                    }

                    // Detect look-at prompt: ray hit on the loot, or direct-look 1.6m fallback
                    float dist = Vector3.Distance(cam.transform.position, transform.position);
                    bool lookingAtLoot = false;
                    bool centerPreciseHit = false;
                    // The prompt is offered only when the player carries neither loot nor a chest,
                    // the item is within 3.4 units and no bet freezes it.
                    if (!insideCasinoBetting
                        && MeteorLootItem.CurrentlyCarried == null
                        && RoguelikePlugin.PirateRupeeChest.CurrentlyCarried == null
                        && dist <= 3.4f)
                    {
                        RaycastHit hit;
                        // The ray accepts hits on any child collider, via GetComponentInParent, as
                        // long as the hit belongs to this item.
                        if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 3.2f)
                            && hit.collider != null
                            && hit.collider.GetComponentInParent<MeteorLootItem>() == this)
                        {
                            lookingAtLoot = true;
                            centerPreciseHit = true;
                        }
                        if (!lookingAtLoot && dist <= 1.6f)
                        {
                            Vector3 toLoot = (transform.position - cam.transform.position).normalized;
                            // Within 1.6 units, a dot product above 0.94 means looking within
                            // about 20 degrees of the item's centre. This catches small items the
                            // ray misses.
                            if (Vector3.Dot(cam.transform.forward, toLoot) > 0.94f)
                                lookingAtLoot = true;
                        }
                    }

                    if (lookingAtLoot)
                    {
                        wasLookedAt = true;
                        // A direct ray hit (or the first candidate) owns the prompt
                        if (MeteorLootItem.NearbyPickupPrompt == null || centerPreciseHit)
                            MeteorLootItem.NearbyPickupPrompt = this;
                        if (MeteorLootItem.NearbyPickupPrompt == this
                            && Cursor.lockState == CursorLockMode.Locked)
                        {
                            if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
                            {
                                IsInspectingItem = false;
                                try
                                {
                                    PlayerUI.ForceHideLookAtText(); // Hide look-at text on pickup
                                    PlayerUI.HideInspectInfo(null);
                                }
                                catch { }
                                PickUpItem();
                                // After pickup the item is carried, so the F toggle and release
                                // logic for this frame are skipped.
                                return;
                            }
                            
                            // Toggle Inspect Mode via F key while looking at loot
                            if (Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame)
                            {
                                IsInspectingItem = !IsInspectingItem;
                                try
                                {
                                    if (IsInspectingItem)
                                        PlayerUI.ShowInspectInfo(null, DisplayName, InspectDesc + "\nValue: $" + SellValue + " — Throw [Q] into a Sell Box!");
                                    else
                                        PlayerUI.HideInspectInfo(null);
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        // When the gaze leaves the item, the item that showed the prompt hides it
                        // and ends inspection. It also frees the shared slot so another item can
                        // claim it.
                        if (wasLookedAt)
                        {
                            wasLookedAt = false;
                            IsInspectingItem = false;
                            try
                            {
                                PlayerUI.ForceHideLookAtText();
                                PlayerUI.HideInspectInfo(null);
                            }
                            catch { }
                        }
                        if (MeteorLootItem.NearbyPickupPrompt == this)
                            MeteorLootItem.NearbyPickupPrompt = null;
                    }
                }
            }

            void LateUpdate()
            {
                // Positioning runs after other updates so the item sits on the camera's final pose
                // for the frame.
                if (!IsCarried || sold) return;
                
                Camera cam = RoguelikePlugin.GetPlayerCamera();
                if (cam == null) return;

                float dt = Time.deltaTime;
                // The resting hold point is 1.42 ahead and 0.54 below the camera, with a vertical
                // bob of ±0.016.
                Vector3 basePos = cam.transform.position + cam.transform.forward * 1.42f
                    - cam.transform.up * 0.54f + cam.transform.up * (Mathf.Sin(bobPhase * 1.8f) * 0.016f);

                // Inspect mode: hold closer and sway slowly so the item reads from more sides
                Vector3 carryPos = IsInspectingItem
                    ? cam.transform.position + cam.transform.forward * 0.92f - cam.transform.up * 0.10f
                    : basePos;
                float animEntryOffset = throwHelper.PullbackOffset;
                // The throw helper's pullback offset moves the item toward the camera, which shows
                // a wind-up before a throw.
                carryPos -= cam.transform.forward * animEntryOffset;

                Vector3 auraForward = new Vector3(cam.transform.forward.x, 0f, cam.transform.forward.z);
                // Flattening the forward vector keeps the item level. When the camera points
                // straight up or down, the flattened vector is near zero, so world forward is used
                // instead.
                if (auraForward.sqrMagnitude < 0.001f) auraForward = Vector3.forward;
                bool carriedBlade = (LootKind == 4 || LootKind == 7);
                // Blade kinds are yawed 90 degrees and other kinds 180. In inspect mode the yaw
                // sways ±18 or ±28 degrees around that value.
                float blade90 = carriedBlade ? 90f : 180f;
                Quaternion carryRot = IsInspectingItem
                    ? Quaternion.LookRotation(auraForward.normalized) * Quaternion.Euler(carriedBlade ? 6f : 14f, blade90 + Mathf.Sin(bobPhase * 0.7f) * (carriedBlade ? 18f : 28f), 0f)
                    : Quaternion.LookRotation(auraForward.normalized) * Quaternion.Euler(6f, blade90, 0f);
                
                // Position snaps to the camera every frame, while rotation and scale ease in at a
                // factor of dt × 16. The camera can then move freely without the item trailing
                // behind.
                transform.position = carryPos;
                transform.rotation = Quaternion.Slerp(transform.rotation, carryRot, dt * 16f);
                transform.localScale = Vector3.Lerp(transform.localScale,
                    IsInspectingItem ? Vector3.one * 0.95f : Vector3.one * 0.78f, dt * 16f);
            }

            public void PickUpItem()
            {
                if (sold) return;
                
                // Gun unlock items are consumed on pickup
                if (!string.IsNullOrEmpty(UnlockGunId))
                {
                    // sold is set first so that Update, the triggers and SellItem all ignore the
                    // item until Destroy completes.
                    sold = true;
                    if (MeteorLootItem.NearbyPickupPrompt == this) MeteorLootItem.NearbyPickupPrompt = null;
                    
                    // Register the unlock
                    bool wasUnlocked = RoguelikePlugin.UnlockedCustomGuns.Contains(UnlockGunId);
                    // wasUnlocked records whether the gun was already owned. It decides below
                    // whether ammo is refilled and whether the ammo guide starts.
                    if (!wasUnlocked) RoguelikePlugin.UnlockedCustomGuns.Add(UnlockGunId);
                    
                    // Ensure ammo stats initialize on first unlock
                    if (!RoguelikePlugin.standaloneMaxAmmo.ContainsKey(UnlockGunId)) RoguelikePlugin.standaloneMaxAmmo[UnlockGunId] = 20;
                    // Max ammo defaults to 20 only when absent. A first unlock fills the magazine
                    // to max and zeroes the reserve magazines; a repeat pickup leaves existing
                    // counts alone unless an entry is missing.
                    if (wasUnlocked == false || !RoguelikePlugin.standaloneAmmo.ContainsKey(UnlockGunId))
                        RoguelikePlugin.standaloneAmmo[UnlockGunId] = RoguelikePlugin.standaloneMaxAmmo[UnlockGunId];
                    if (wasUnlocked == false || !RoguelikePlugin.standaloneReserveMags.ContainsKey(UnlockGunId)) RoguelikePlugin.standaloneReserveMags[UnlockGunId] = 0;
                    
                    // Equip right away
                    RoguelikePlugin.EnsurePlayerHasWeaponAndEquip(UnlockGunId);

                    // Reapply modifiers after the equip
                    if (RoguelikePlugin.mpInstance != null) RoguelikePlugin.mpInstance.ApplyRoguelikeModifiers();
                    
                    RoguelikePlugin.SaveCurrentProfile();

                    if (!wasUnlocked)
                    {
                        RoguelikePlugin.meteorAmmoGuideStep = 1;
                        RoguelikePlugin.meteorAmmoGuideTimer = 0f;
                        RoguelikePlugin.meteorAmmoGuideGunName = DisplayName.ToUpper();
                    }
                    
                    // Broadcast pickup to all remote players to keep host & peers in sync
                    if (RoguelikePlugin.IsMultiplayerConnected())
                    {
                        // Masking to 15 bits keeps the shifted id below the int sign bit. Example:
                        // LootKind 5 and ObjectId 40 pack to 5 | (40 << 16) = 2621445, with the
                        // kind in the low 16 bits.
                        int localIdLow = (Player.LocalPlayer != null) ? (Player.LocalPlayer.ObjectId & 0x7FFF) : 0;
                        int packedPickupData = (LootKind & 0xFFFF) | (localIdLow << 16);
                        RoguelikePlugin.BroadcastWorldEventState(15, transform.position, packedPickupData); // 15 = pickup item sync
                    }
                    
                    // Unlock jingle
                    RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetGunUnlockJingleClip(), 0.90f);
                    RoguelikePlugin.ShowNotification("UNLOCKED & EQUIPPED: " + DisplayName.ToUpper() + "!");
                    Destroy(gameObject);
                    return;
                }

                // Only one carried object is allowed: a second loot pickup, or a pickup while a
                // chest is held, is refused.
                if (IsCarried || RoguelikePlugin.PirateRupeeChest.CurrentlyCarried != null) return;
                
                IsCarried = true;
                MeteorLootItem.CurrentlyCarried = this;
                if (MeteorLootItem.NearbyPickupPrompt == this) MeteorLootItem.NearbyPickupPrompt = null;
                // Turning off the custom hotbar, and selecting slot -1 through reflection, empties
                // the hands while the item is held. The reflective call is skipped if the method
                // is not found, and exceptions are swallowed.
                RoguelikePlugin.customHotbarActive = false;

                // Hide backpack weapons while carrying
                try
                {
                    Player p = Player.LocalPlayer;
                    if (p != null && p.Inventory != null)
                    {
                        MethodInfo selMeth = typeof(PlayerInventory).GetMethod("LocalTrySelectSlot", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        if (selMeth != null) selMeth.Invoke(p.Inventory, new object[] { -1 });
                    }
                }
                catch { }

                if (rb != null) 
                { 
                    rb.linearVelocity = Vector3.zero; 
                    rb.angularVelocity = Vector3.zero; 
                    // Kinematic with its collider off, the item no longer collides and is moved
                    // only by LateUpdate's transform writes.
                    rb.isKinematic = true; 
                }
                if (boxCol != null) boxCol.enabled = false;
                
                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetReloadClackClip(), 0.65f);
            }

            public void DropItem(Vector3 forwardDir)
            {
                if (!IsCarried) return;
            
                IsCarried = false;
                if (MeteorLootItem.CurrentlyCarried == this) MeteorLootItem.CurrentlyCarried = null;
            
                // The release point is passed through ClampSafeWorldDropPos, and the scale is
                // reset from the carry scale.
                transform.position = RoguelikePlugin.PirateRupeeChest.ClampSafeWorldDropPos(transform.position);
                transform.localScale = Vector3.one;
            
                if (boxCol != null) 
                { 
                    boxCol.enabled = true; 
                    // The collider is re-enabled, with collisions against the player ignored, so
                    // the released item does not push into the carrier.
                    RoguelikePlugin.PirateRupeeChest.IgnoreLootPlayerCollisions(boxCol);
                }
                if (rb != null)
                {
                    rb.isKinematic = false;
                    // Continuous dynamic detection reduces the chance that a fast-moving released
                    // item passes through thin colliders.
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    // A drop is a gentle toss: 3.5 along the view direction plus 1.8 upward,
                    // whatever the charge.
                    rb.linearVelocity = forwardDir.normalized * 3.5f + Vector3.up * 1.8f;
                }

                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetReloadClackClip(), 0.5f);
            }

            public void ThrowItem(Vector3 forwardDir, float charge01 = 0.45f)
            {
                if (!IsCarried) return;
            
                throwHelper.Reset();
                IsCarried = false;
                if (MeteorLootItem.CurrentlyCarried == this) MeteorLootItem.CurrentlyCarried = null;
            
                transform.position = RoguelikePlugin.PirateRupeeChest.ClampSafeWorldDropPos(transform.position);
                transform.localScale = Vector3.one;
            
                if (boxCol != null) 
                { 
                    boxCol.enabled = true; 
                    RoguelikePlugin.PirateRupeeChest.IgnoreLootPlayerCollisions(boxCol);
                }
                if (rb != null)
                {
                    rb.isKinematic = false;
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    // Charge is clamped to 0–1. Example: the default 0.45 gives speed 7.5 + 9 ×
                    // 0.45 = 11.55 and lift 2.4 + 1.8 × 0.45 = 3.21.
                    float speed = Mathf.Lerp(7.5f, 16.5f, Mathf.Clamp01(charge01));
                    float arc = Mathf.Lerp(2.4f, 4.2f, Mathf.Clamp01(charge01));
                    rb.linearVelocity = forwardDir.normalized * speed + Vector3.up * arc;
                }

                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetReloadClackClip(), 0.65f);
            }

            private void OnTriggerEnter(Collider other)
            {
                // This is the collision-based counterpart to the timed proximity scan in Update;
                // unlike that scan, it has no casino-table check.
                if (IsCarried || sold || other == null) return;
                NPC buyerNpc = other.GetComponentInParent<NPC>();
                // Touching an NPC, an NPC interactable or a sell box sells the item. The NPC
                // reference is passed only when the object hit has an NPC component.
                if (buyerNpc != null || other.GetComponentInParent<NPCInteractable>() != null || other.GetComponentInParent<SellBox>() != null)
                {
                    SellItem(buyerNpc);
                }
            }

            private void OnCollisionEnter(Collision col)
            {
                // Same rule as the trigger path, for solid colliders.
                if (IsCarried || sold || col == null || col.collider == null) return;
                NPC buyerNpc = col.collider.GetComponentInParent<NPC>();
                if (buyerNpc != null || col.collider.GetComponentInParent<NPCInteractable>() != null || col.collider.GetComponentInParent<SellBox>() != null)
                {
                    SellItem(buyerNpc);
                }
            }

            public void SellItem(NPC buyerNpc = null)
            {
                if (sold) return;
                // Setting sold before any other step makes a repeat call in the same frame, for
                // example from a trigger and a collision together, return at the guard above.
                sold = true;

                if (MeteorLootItem.CurrentlyCarried == this) MeteorLootItem.CurrentlyCarried = null;
                if (MeteorLootItem.NearbyPickupPrompt == this) MeteorLootItem.NearbyPickupPrompt = null;

                // Play eating effects on the NPC buyer when the item is turned in
                if (buyerNpc != null)
                {
                    try
                    {
                        MethodInfo startEatMeth = typeof(NPC).GetMethod("StartEatEffects", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        // The buyer's eating effect is started through reflection and is skipped
                        // if the method is missing.
                        if (startEatMeth != null) startEatMeth.Invoke(buyerNpc, null);
                    }
                    catch { }
                }

                // SELLING ONLY ADDS MONEY, NEVER ADDS AMMO!
                int finalValue = Mathf.RoundToInt(SellValue * (1f + Mathf.Max(0f, RoguelikePlugin.TotalSellValueDelta)));
                RoguelikePlugin.AddLocalPlayerOnlyMoney(finalValue); 
                if (RoguelikePlugin.IsMultiplayerConnected())
                {
                    int localIdLow = (Player.LocalPlayer != null) ? (Player.LocalPlayer.ObjectId & 0x7FFF) : 0;
                    int packedPickupData = (LootKind & 0xFFFF) | (localIdLow << 16);
                    // The sale sends the same event code 15 and packing as the gun-unlock pickup,
                    // so peers receive both in the same form.
                    RoguelikePlugin.BroadcastWorldEventState(15, transform.position, packedPickupData); // 15 = pickup item sync
                }
                
                // CARD SLAM + BOOM JINGLE
                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetCardSlamBoomClip(), 0.72f);

                // Cash sparks explosion on sell
                for (int i = 0; i < 10; i++)
                {
                    Spawn3DFxPart(PrimitiveType.Cube, transform.position + Vector3.up * 0.25f,
                        UnityEngine.Random.rotation, Vector3.one * 0.11f, new Color(0.98f, 0.82f, 0.18f), 0.75f, UnityEngine.Random.onUnitSphere * 4f + Vector3.up * 3f, true);
                }

                RoguelikePlugin.ShowNotification("SOLD " + DisplayName.ToUpper() + " FOR $" + finalValue + "!");
                Destroy(gameObject);
            }
        }

        public partial class DragonScimitarSlashArc : MonoBehaviour
        {
            /// <summary>
            /// Per-instance state of the slash arc: elapsed time starting at zero, a direction, a
            /// line renderer, and a start and end colour.
            /// </summary>
            float age = 0f;
            Vector3 fwd;
            LineRenderer lr;
            Color startCol;
            Color endCol;
        }
    }
}

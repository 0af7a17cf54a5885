/*
 * Gives the local player's knife-type melee item a flaming katana look: a first-person rig
 * parented to the camera, hotbar icons drawn in code, and a restore of renderers when a skin is
 * applied. Every frame UpdateFirstPersonKatanaRig uses IsHoldingFlamingKatana to decide whether to
 * show the rig, then poses it from three sources that shut each other out: a combo swing, an F-key
 * inspect, or an idle bob. SyncKatanaHotbarIcon swaps the icon of each knife slot for the katana
 * texture, saves the old one, and puts it back when the transformation ends. The swing, inspect
 * and combo timers are static fields shared with the rest of the partial class, and a value of -1
 * marks a timer as idle.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Transporting;
using FishNet.Object.Synchronizing;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Picks the swing choreography: 0 to 3 each have their own keyframes, and any other value
        /// falls through to the four-phase finisher branch.
        /// </summary>
        private static int katanaComboStep;
        /// <summary>
        /// Seconds into the current swing, or a negative value when no swing is playing; the rig
        /// update advances it and sets it back to -1 once it reaches katanaSwingDuration.
        /// </summary>
        private static float katanaSwingAnimTimer;
        /// <summary>
        /// Swing length in seconds; the pose code floors it at 0.12 only when turning elapsed time
        /// into progress.
        /// </summary>
        private static float katanaSwingDuration;
        /// <summary>
        /// Only counts down in this file, by dt each frame, and stops at zero, even while the rig
        /// is hidden.
        /// </summary>
        private static float katanaComboResetTimer;



        /// <summary>
        /// Seconds into the inspect animation, or -1 when idle; a swing forces it back to -1.
        /// </summary>
        private static float katanaInspectTimer;
        /// <summary>
        /// Keyed by the melee component's instance ID rather than the object itself.
        /// </summary>
        private static readonly Dictionary<int, GameObject> spawnedKatanaModels = new Dictionary<int, GameObject>();

        /// <summary>
        /// Skips all work while a standalone custom gun or custom item is in use. If the skinned
        /// item is the local player's held item, it turns back on every one of its child renderers
        /// (inactive ones included) that was listed in hiddenByCustomGunRenderers and removes each
        /// from that set. Any exception is swallowed.
        /// </summary>
        public static void ItemApplySkinPostfix(Item __instance)
        {
            try
            {
                if (__instance == null) return;
                if (!IsUsingStandaloneCustomGun() && !IsCarryingCustomItem())
                {
                    Player lp = Player.LocalPlayer;
                    if (lp != null && lp.Holding != null && lp.Holding.HeldItem == __instance)
                    {
                        Renderer[] rs = __instance.GetComponentsInChildren<Renderer>(true);
                        for (int i = 0; i < rs.Length; i++)
                        {
                            // Remove returns true only for renderers that were in the set, so
                            // renderers this code never hid are left as they are.
                            if (rs[i] != null && hiddenByCustomGunRenderers.Remove(rs[i]))
                            { rs[i].forceRenderingOff = false; rs[i].enabled = true; }
                        }
                    }
                    if (__instance is Melee && HasKatanaTransformation)
                    {
                        SyncFlamingKatanaModel((Melee)__instance);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Destroys and forgets the model tracked for this melee, if one exists and has not already
        /// been destroyed. Exceptions are swallowed.
        /// </summary>
        private static void SyncFlamingKatanaModel(Melee melee)
        {
            if (melee == null) return;
            try
            {
                int id = melee.GetInstanceID();
                GameObject existing;
                if (spawnedKatanaModels.TryGetValue(id, out existing) && existing != null)
                {
                    UnityEngine.Object.Destroy(existing);
                    spawnedKatanaModels.Remove(id);
                }
            }
            catch { }
        }

        /// <summary>
        /// Treats a Melee as a knife if its GameObject name contains "knife" or "dagger", or its
        /// private _hoverString contains "knife", compared in lowercase. A non-Melee or null item
        /// returns false, and a missing field or failed reflection read counts as an empty hover
        /// string.
        /// </summary>
        private static bool IsKnifeMelee(Item it)
        {
            Melee melee = it as Melee;
            if (melee == null) return false;
            string objName = (melee.gameObject.name ?? "").ToLower();
            string hover = "";
            try
            {
                System.Reflection.FieldInfo fHover = typeof(Item).GetField("_hoverString", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (fHover != null) hover = (fHover.GetValue(melee) as string ?? "").ToLower();
            }
            catch { }
            return (objName.Contains("knife") || hover.Contains("knife") || objName.Contains("dagger"));
        }

        private static Texture2D katanaHudIconTex;

        /// <summary>
        /// Draws a 128x128 diagonal katana icon once and caches it. Each pixel is mapped to
        /// "along", running from -0.5 at (0,0) to 0.5 at (127,127), and "across", the signed
        /// distance from that diagonal. Layers are painted in order, each overwriting the last:
        /// flame glow, handle, guard, then blade core. For example, the centre pixel (64,64) gives
        /// nx≈0.504 and along≈0.004, which falls in the glow and blade ranges.
        /// </summary>
        private static Texture2D GetKatanaHudIconTex()
        {
            if (katanaHudIconTex != null) return katanaHudIconTex;
            int size = 128;
            Color32[] px = new Color32[size * size];
            for (int p = 0; p < px.Length; p++) px[p] = new Color32(0, 0, 0, 0);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float nx = (float)x / (size - 1);
                    float ny = (float)y / (size - 1);
                    float along = (nx + ny) * 0.5f - 0.5f;
                    float across = (ny - nx) * 0.7071f;
                    // guardT goes from 0 at along=-0.14, just past the guard, to 1 at along=0.40.
                    // It drives both the blade's upward curve and its taper.
                    float guardT = Mathf.Clamp01((along + 0.14f) / 0.54f);
                    // The rise grows with the square of guardT, so the blade is straight near the
                    // guard and bends most toward the tip, up to 0.055 at guardT=1.
                    float bladeRise = along > -0.14f ? guardT * guardT * 0.055f : 0f;
                    float delta = across - bladeRise;
                    Color c = Color.clear;
                    if (along >= -0.15f && along <= 0.45f)
                    {
                        // Two sine waves of different frequency make the flame glow wobble around
                        // the blade line instead of forming a straight band.
                        float curve = Mathf.Sin(along * 42f) * 0.018f + Mathf.Cos(along * 75f) * 0.01f;
                        float bd = Mathf.Abs(delta - 0.025f - curve);
                        if (bd < 0.085f)
                        {
                            float blade = Mathf.Clamp01(1f - bd / 0.085f);
                            // The falloff is squared, then dimmed by up to 35% at guardT=0 or 1,
                            // so the glow is brightest midway along the blade.
                            blade *= blade * (1f - Mathf.Pow(Mathf.Abs(guardT - 0.5f) * 1.9f, 2f) * 0.35f);
                            c = new Color(1f, 0.38f + blade * 0.42f, 0.05f, blade * 0.82f);
                        }
                    }
                    if (along >= -0.40f && along <= -0.16f && Mathf.Abs(delta) <= 0.032f)
                    {
                        bool rimg = along < -0.37f || along > -0.185f;
                        // Splits the handle into bands 1/48 wide along its length and alternates
                        // two wrap colours; the rim flag overrides both at the two ends.
                        bool patgr = ((int)((along + 0.40f) * 48f)) % 2 == 0;
                        c = rimg ? new Color(0.96f, 0.78f, 0.22f, 1f) : (patgr ? new Color(0.84f, 0.12f, 0.16f, 1f) : new Color(0.12f, 0.13f, 0.16f, 1f));
                    }
                    if (along >= -0.16f && along <= -0.125f && Mathf.Abs(delta) <= 0.088f)
                    {
                        // A guard pixel more than 0.055 from the centre line gets the gold edge
                        // colour; pixels nearer the line get the dark colour.
                        c = Mathf.Abs(delta) > 0.055f ? new Color(0.98f, 0.80f, 0.24f, 1f) : new Color(0.32f, 0.24f, 0.14f, 1f);
                    }
                    if (along > -0.125f && along <= 0.42f)
                    {
                        // The half-width tapers from 0.036 at the guard to 0.010 at the tip. At
                        // along=0.40, guardT=1 and halfW=0.010.
                        float halfW = Mathf.Lerp(0.036f, 0.010f, Mathf.Pow(guardT, 1.3f));
                        if (Mathf.Abs(delta) <= halfW)
                        {
                            // Splits the blade into three stripes by signed offset: a gold back, a
                            // pale centre within ±15% of halfW, and a dark red edge.
                            if (delta > halfW * 0.15f) c = new Color(1f, 0.76f, 0.18f, 1f);
                            else if (delta > -halfW * 0.15f) c = new Color(1f, 0.95f, 0.72f, 1f);
                            else c = new Color(0.62f, 0.18f, 0.22f, 1f);
                        }
                    }
                    // Pixels with alpha 0.01 or below keep the transparent fill, so faint glow
                    // edges don't leave near-invisible specks.
                    if (c.a > 0.01f)
                        px[y * size + x] = new Color32((byte)Mathf.Clamp(Mathf.RoundToInt(c.r * 255f), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(c.g * 255f), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(c.b * 255f), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(c.a * 255f), 0, 255));
                }
            }
            katanaHudIconTex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            katanaHudIconTex.filterMode = FilterMode.Bilinear;
            katanaHudIconTex.wrapMode = TextureWrapMode.Clamp;
            katanaHudIconTex.SetPixels32(px);
            katanaHudIconTex.Apply();
            return katanaHudIconTex;
        }

        private static void EnsureJournalFishRendered()
        {
        }

        private static Texture2D knifeHudIconTex;

        /// <summary>
        /// Draws a 64x64 knife icon once and caches it. Coordinates are centred so x and y run from
        /// -1 to 1, then rotated 45° into along and across. The blade covers along -0.05 to 0.78,
        /// the guard -0.10 to -0.03, and the banded handle -0.62 to -0.10. Later layers overwrite
        /// earlier ones.
        /// </summary>
        private static Texture2D GetKnifeHudIconTex()
        {
            if (knifeHudIconTex != null) return knifeHudIconTex;
            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color[] px = new Color[size * size];
            for (int p = 0; p < px.Length; p++) px[p] = Color.clear;
            for (int py = 0; py < size; py++)
            {
                for (int px2 = 0; px2 < size; px2++)
                {
                    float x = (px2 - size / 2f) / (size / 2f);
                    float y = (py - size / 2f) / (size / 2f);
                    float along = (x + y) * 0.7071f;
                    float across = (-x + y) * 0.7071f;
                    if (along >= -0.05f && along <= 0.78f)
                    {
                        // The blade stays full width up to along=0.45, then narrows linearly to a
                        // point at 0.78. At along=0.615, t=0.5 and halfW=0.055.
                        float t = along > 0.45f ? Mathf.Clamp01((0.78f - along) / 0.33f) : 1f;
                        float halfW = 0.11f * t;
                        if (Mathf.Abs(across) <= halfW)
                        {
                            // Pixels flagged as edge (on one side near the tip) or as notches
                            // (alternating 1/40 steps along the back) stay transparent and cut the
                            // blade's outline. Highlight pixels on the other side get the lighter
                            // colour.
                            bool isEdge = (along > 0.45f && across > halfW * 0.45f);
                            bool isHighlight = (across < -halfW * 0.25f);
                            bool isDull = (along > 0.02f && along < 0.32f && across > halfW * 0.55f && ((int)(along * 40f)) % 2 == 0);
                            if (!isEdge && !isDull)
                            {
                                Color c = isHighlight ? new Color(0.88f, 0.91f, 0.96f, 1f) : new Color(0.56f, 0.6f, 0.66f, 1f);
                                px[py * size + px2] = c;
                            }
                        }
                    }
                    if (along >= -0.10f && along <= -0.03f && Mathf.Abs(across) <= 0.22f)
                    {
                        px[py * size + px2] = new Color(0.24f, 0.26f, 0.30f, 1f);
                    }
                    if (along >= -0.62f && along < -0.10f && Mathf.Abs(across) <= 0.095f)
                    {
                        // Handle bands are 1/28 wide. Because along is negative here, the
                        // truncated index is zero or negative, and C# % returns 0 for even values,
                        // so the colours still alternate.
                        bool light = ((int)(along * 28f)) % 2 == 0;
                        px[py * size + px2] = light ? new Color(0.18f, 0.19f, 0.22f, 1f) : new Color(0.28f, 0.29f, 0.33f, 1f);
                    }
                }
            }
            tex.SetPixels(px);
            tex.Apply();
            knifeHudIconTex = tex;
            return tex;
        }

        /// <summary>
        /// Holds each slot's original texture and UV rect while the katana icon replaces them, so
        /// they can be put back later; entries are removed on restore.
        /// </summary>
        private static readonly Dictionary<InventorySlot, Texture> savedKnifeSlotTex = new Dictionary<InventorySlot, Texture>();
        private static readonly Dictionary<InventorySlot, Rect> savedKnifeSlotUv = new Dictionary<InventorySlot, Rect>();
        /// <summary>
        /// The held item and transformation state at the last sync; a change in either triggers one
        /// call to mUpdateInventoryCamera.
        /// </summary>
        private static Item lastIconSyncHeldItem;
        private static bool lastIconSyncHadKatana;
        /// <summary>
        /// Invoked only when non-null; it is never assigned in this file.
        /// </summary>
        private static MethodInfo mUpdateInventoryCamera;



        /// <summary>
        /// Reads the inventory's private _itemSlots list and each slot's private _itemImage
        /// RawImage through reflection, and returns quietly if either field is missing. While the
        /// katana transformation is active, every knife slot shows the katana texture with a full
        /// UV rect. Otherwise, any slot with saved data gets its original texture and UV back.
        /// Meant to run repeatedly: the writes happen only when values differ.
        /// </summary>
        private static void SyncKatanaHotbarIcon(Player pCur)
        {
            if (pCur == null || pCur.Inventory == null) return;
            try
            {
                BindingFlags bfVis = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
                var fItemSlots = typeof(PlayerInventory).GetField("_itemSlots", bfVis);
                var itemSlots = fItemSlots != null ? fItemSlots.GetValue(pCur.Inventory) as System.Collections.Generic.List<InventorySlot> : null;
                if (itemSlots == null) return;

                var fItemImage = typeof(InventorySlot).GetField("_itemImage", bfVis);
                if (fItemImage == null) return;

                Item held = pCur.Holding != null ? pCur.Holding.HeldItem : null;
                if (held != lastIconSyncHeldItem || HasKatanaTransformation != lastIconSyncHadKatana)
                {
                    lastIconSyncHeldItem = held;
                    lastIconSyncHadKatana = HasKatanaTransformation;
                    try
                    {
                        if (mUpdateInventoryCamera != null)
                            mUpdateInventoryCamera.Invoke(pCur.Inventory, null);
                    }
                    catch { }
                }

                Texture2D katTex = HasKatanaTransformation ? GetKatanaHudIconTex() : null;

                for (int i = 0; i < itemSlots.Count; i++)
                {
                    InventorySlot slot = itemSlots[i];
                    if (slot == null) continue;
                    RawImage slotImg = fItemImage.GetValue(slot) as RawImage;
                    if (slotImg == null) continue;

                    bool isMeleeSlot = (slot.Item != null && IsKnifeMelee(slot.Item));

                    if (HasKatanaTransformation && isMeleeSlot)
                    {
                        // The original is saved only once per slot, and never when the slot
                        // already shows the katana texture, so the generated icon is never saved
                        // as the "original".
                        if (!savedKnifeSlotTex.ContainsKey(slot))
                        {
                            if (slotImg.texture != katTex)
                            {
                                savedKnifeSlotTex[slot] = slotImg.texture;
                                savedKnifeSlotUv[slot] = slotImg.uvRect;
                            }
                        }
                        if (slotImg.texture != (Texture)katTex)
                        {
                            slotImg.texture = katTex;
                        }
                        if (slotImg.uvRect != new Rect(0, 0, 1, 1))
                        {
                            slotImg.uvRect = new Rect(0, 0, 1, 1);
                        }
                    }
                    else
                    {
                        if (savedKnifeSlotTex.ContainsKey(slot))
                        {
                            // Compared with the cached field rather than katTex, because katTex is
                            // null once the transformation is off. The restore is skipped if
                            // something else has since replaced the image, but the saved entries
                            // are dropped either way.
                            if (slotImg.texture == katanaHudIconTex)
                            {
                                slotImg.texture = savedKnifeSlotTex[slot];
                                if (savedKnifeSlotUv.ContainsKey(slot)) slotImg.uvRect = savedKnifeSlotUv[slot];
                            }
                            savedKnifeSlotTex.Remove(slot);
                            savedKnifeSlotUv.Remove(slot);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// True only when the transformation is active, the scene is gameplay, the player exists
        /// and is alive, no custom gun is equipped through the custom hotbar, and the held item
        /// passes IsKnifeMelee.
        /// </summary>
        private static bool IsHoldingFlamingKatana(Player pCur)
        {
            if (!HasKatanaTransformation || !IsInGameplayScene() || pCur == null || IsPlayerDead(pCur)) return false;
            if (customHotbarActive && !string.IsNullOrEmpty(EquippedCustomGunId)) return false;
            if (pCur.Holding == null) return false;
            return IsKnifeMelee(pCur.Holding.HeldItem);
        }

        /// <summary>
        /// Runs once per frame with frame time dt. It hides the rig and returns early when it
        /// shouldn't show. Otherwise it builds the rig or re-parents it under the camera, then
        /// writes the local pose. An active swing sets the pose exactly from keyframes. Otherwise
        /// the pose eases toward the inspect pose (while inspecting) or the idle rest pose.
        /// </summary>
        private static void UpdateFirstPersonKatanaRig(Player pCur, float dt)
        {
            bool shouldShow = IsHoldingFlamingKatana(pCur) && !debugThirdPersonMode;
            Camera cam = GetPlayerCamera();

            if (!shouldShow || cam == null)
            {
                if (fpKatanaRig != null && fpKatanaRig.activeSelf) fpKatanaRig.SetActive(false);
                if (katanaComboResetTimer > 0f) katanaComboResetTimer = Mathf.Max(0f, katanaComboResetTimer - dt);
                return;
            }

            // worldPositionStays is false, so the rig keeps its local offset and sits relative to
            // the new camera rather than where the old one was.
            if (fpKatanaRig == null)
                fpKatanaRig = CustomWeaponModels.BuildFirstPersonKatanaRig(cam.transform);
            else if (fpKatanaRig.transform.parent != cam.transform)
                fpKatanaRig.transform.SetParent(cam.transform, false);

            if (fpKatanaRig != null && !fpKatanaRig.activeSelf) fpKatanaRig.SetActive(true);

            if (katanaComboResetTimer > 0f) katanaComboResetTimer = Mathf.Max(0f, katanaComboResetTimer - dt);

            // Idle bob: the vertical term swings ±0.008 at 2.4 rad/s, the sideways term ±0.005 at
            // 1.6 rad/s, and pitch follows the vertical bob by ±1.2°.
            float bobY = Mathf.Sin(Time.time * 2.4f);
            Vector3 restPos = new Vector3(
                0.16f + Mathf.Cos(Time.time * 1.6f) * 0.005f,
                -0.24f + bobY * 0.008f,
                0.50f
            );
            Vector3 restRot = new Vector3(
                -22f + bobY * 1.2f,
                -14f,
                16f
            );

            if (katanaSwingAnimTimer >= 0f)
            {
                // A swing cancels any inspect in progress, so the two never blend.
                katanaInspectTimer = -1f;
                katanaSwingAnimTimer += dt;
                // Progress t runs from 0 to 1. The divisor is at least 0.12, which avoids dividing
                // by zero for a zero duration. For example, with duration 0.4 and 0.1 s elapsed,
                // t=0.25.
                float t = Mathf.Clamp01(katanaSwingAnimTimer / Mathf.Max(0.12f, katanaSwingDuration));

                Vector3 swingPosDelta = Vector3.zero;
                Vector3 swingRotDelta = Vector3.zero;

                // Every combo step moves through SmoothStep-eased keyframes (wind-up, strike,
                // recovery) that start and end at a zero offset, so each swing leaves the rig back
                // at rest. The phase boundaries, such as 0.22 and 0.58 here, divide t, and each
                // phase's progress is rescaled to 0–1 before easing.
                if (katanaComboStep == 0)
                {
                    if (t < 0.22f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, t / 0.22f);
                        swingPosDelta = Vector3.Lerp(Vector3.zero, new Vector3(0.24f, 0.16f, -0.04f), k);
                        swingRotDelta = Vector3.Lerp(Vector3.zero, new Vector3(-28f, 22f, -38f), k);
                    }
                    else if (t < 0.58f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.22f) / 0.36f);
                        swingPosDelta = Vector3.Lerp(new Vector3(0.24f, 0.16f, -0.04f), new Vector3(-0.42f, -0.18f, 0.16f), k);
                        swingRotDelta = Vector3.Lerp(new Vector3(-28f, 22f, -38f), new Vector3(72f, -58f, 54f), k);
                    }
                    else
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.58f) / 0.42f);
                        swingPosDelta = Vector3.Lerp(new Vector3(-0.42f, -0.18f, 0.16f), Vector3.zero, k);
                        swingRotDelta = Vector3.Lerp(new Vector3(72f, -58f, 54f), Vector3.zero, k);
                    }
                }
                else if (katanaComboStep == 1)
                {
                    if (t < 0.2f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, t / 0.2f);
                        swingPosDelta = Vector3.Lerp(Vector3.zero, new Vector3(-0.34f, -0.20f, -0.02f), k);
                        swingRotDelta = Vector3.Lerp(Vector3.zero, new Vector3(45f, -48f, 68f), k);
                    }
                    else if (t < 0.56f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.2f) / 0.36f);
                        swingPosDelta = Vector3.Lerp(new Vector3(-0.34f, -0.20f, -0.02f), new Vector3(0.32f, 0.22f, 0.18f), k);
                        swingRotDelta = Vector3.Lerp(new Vector3(45f, -48f, 68f), new Vector3(-42f, 44f, -56f), k);
                    }
                    else
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.56f) / 0.44f);
                        swingPosDelta = Vector3.Lerp(new Vector3(0.32f, 0.22f, 0.18f), Vector3.zero, k);
                        swingRotDelta = Vector3.Lerp(new Vector3(-42f, 44f, -56f), Vector3.zero, k);
                    }
                }
                else if (katanaComboStep == 2)
                {
                    if (t < 0.2f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, t / 0.2f);
                        swingPosDelta = Vector3.Lerp(Vector3.zero, new Vector3(0.32f, -0.02f, -0.04f), k);
                        swingRotDelta = Vector3.Lerp(Vector3.zero, new Vector3(14f, 48f, -82f), k);
                    }
                    else if (t < 0.55f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.2f) / 0.35f);
                        swingPosDelta = Vector3.Lerp(new Vector3(0.32f, -0.02f, -0.04f), new Vector3(-0.48f, -0.04f, 0.20f), k);
                        swingRotDelta = Vector3.Lerp(new Vector3(14f, 48f, -82f), new Vector3(18f, -72f, 88f), k);
                    }
                    else
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.55f) / 0.45f);
                        swingPosDelta = Vector3.Lerp(new Vector3(-0.48f, -0.04f, 0.20f), Vector3.zero, k);
                        swingRotDelta = Vector3.Lerp(new Vector3(18f, -72f, 88f), Vector3.zero, k);
                    }
                }
                else if (katanaComboStep == 3)
                {
                    if (t < 0.24f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, t / 0.24f);
                        swingPosDelta = Vector3.Lerp(Vector3.zero, new Vector3(-0.14f, 0.30f, -0.08f), k);
                        swingRotDelta = Vector3.Lerp(Vector3.zero, new Vector3(-62f, 10f, -16f), k);
                    }
                    else if (t < 0.58f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.24f) / 0.34f);
                        swingPosDelta = Vector3.Lerp(new Vector3(-0.14f, 0.30f, -0.08f), new Vector3(-0.14f, -0.24f, 0.24f), k);
                        swingRotDelta = Vector3.Lerp(new Vector3(-62f, 10f, -16f), new Vector3(96f, 12f, -14f), k);
                    }
                    else
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.58f) / 0.42f);
                        swingPosDelta = Vector3.Lerp(new Vector3(-0.14f, -0.24f, 0.24f), Vector3.zero, k);
                        swingRotDelta = Vector3.Lerp(new Vector3(96f, 12f, -14f), Vector3.zero, k);
                    }
                }
                else
                {
                    // The finisher has four phases instead of three: a pull-back, a forward thrust
                    // to z=0.38, a sideways cut, and the recovery.
                    if (t < 0.22f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, t / 0.22f);
                        swingPosDelta = Vector3.Lerp(Vector3.zero, new Vector3(-0.18f, -0.10f, -0.14f), k);
                        swingRotDelta = Vector3.Lerp(Vector3.zero, new Vector3(54f, 14f, -20f), k);
                    }
                    else if (t < 0.48f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.22f) / 0.26f);
                        swingPosDelta = Vector3.Lerp(new Vector3(-0.18f, -0.10f, -0.14f), new Vector3(-0.12f, 0.04f, 0.38f), k);
                        swingRotDelta = Vector3.Lerp(new Vector3(54f, 14f, -20f), new Vector3(58f, 14f, 40f), k);
                    }
                    else if (t < 0.72f)
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.48f) / 0.24f);
                        swingPosDelta = Vector3.Lerp(new Vector3(-0.12f, 0.04f, 0.38f), new Vector3(0.36f, -0.12f, 0.16f), k);
                        swingRotDelta = Vector3.Lerp(new Vector3(58f, 14f, 40f), new Vector3(24f, 68f, -92f), k);
                    }
                    else
                    {
                        float k = Mathf.SmoothStep(0f, 1f, (t - 0.72f) / 0.28f);
                        swingPosDelta = Vector3.Lerp(new Vector3(0.36f, -0.12f, 0.16f), Vector3.zero, k);
                        swingRotDelta = Vector3.Lerp(new Vector3(24f, 68f, -92f), Vector3.zero, k);
                    }
                }

                // Swing offsets are added to the live rest pose, so the idle bob keeps going under
                // the swing.
                fpKatanaRig.transform.localPosition = restPos + swingPosDelta;
                fpKatanaRig.transform.localRotation = Quaternion.Euler(restRot + swingRotDelta);

                if (katanaSwingAnimTimer >= katanaSwingDuration)
                {
                    katanaSwingAnimTimer = -1f;
                }
            }
            else
            {
                // These checks gate only the start of an inspect; an inspect already running plays
                // out even if a menu opens. The null check on mpInstance comes before
                // IsPlayerTypingInChat, so the chat call is never made on null, and the key check
                // below runs only after canInspect has checked mpInstance.
                bool canInspect = !IsTopMenuOpen && !IsBuffsOverlayOpen
                               && !IsVendingOpen && !IsRadialMenuOpen && !IsDebugMenuOpen
                               && mpInstance != null && !mpInstance.IsPlayerTypingInChat()
                               && Cursor.lockState == CursorLockMode.Locked
                               && MeteorLootItem.CurrentlyCarried == null;

                if (katanaInspectTimer < 0f)
                {
                    if (canInspect && mpInstance.CheckKeyDown(Key.F, KeyCode.F))
                    {
                        katanaInspectTimer = 0f;
                    }
                }

                if (katanaInspectTimer >= 0f)
                {
                    katanaInspectTimer += dt;
                    float dur = 2.2f;
                    float t = Mathf.Clamp01(katanaInspectTimer / dur);
                    // sinX rises from 0 to 1 at the midpoint (1.1 s of the 2.2 s) and falls back
                    // to 0. The spin term completes one full sine, adding up to ±18° of roll.
                    float sinX = Mathf.Sin(t * Mathf.PI);
                    float spin = Mathf.Sin(t * Mathf.PI * 2f) * 18f;
                    Vector3 inspectPos = restPos + new Vector3(-0.20f * sinX, 0.06f * sinX, 0.06f * sinX);
                    Vector3 inspectRot = restRot + new Vector3(14f * sinX, -58f * sinX, 68f * sinX + spin);

                    // 1 - exp(-k·dt) makes the easing independent of frame rate. At 60 fps with
                    // k=14, about 21% of the remaining gap closes each frame.
                    fpKatanaRig.transform.localPosition = Vector3.Lerp(fpKatanaRig.transform.localPosition, inspectPos, 1f - Mathf.Exp(-14f * dt));
                    fpKatanaRig.transform.localRotation = Quaternion.Slerp(fpKatanaRig.transform.localRotation, Quaternion.Euler(inspectRot), 1f - Mathf.Exp(-14f * dt));

                    if (katanaInspectTimer >= dur)
                    {
                        katanaInspectTimer = -1f;
                    }
                }
                else
                {
                    // The return to rest uses the slightly faster k=16, about 23% of the gap per
                    // frame at 60 fps, so the rig settles after a swing or inspect instead of
                    // snapping.
                    fpKatanaRig.transform.localPosition = Vector3.Lerp(fpKatanaRig.transform.localPosition, restPos, 1f - Mathf.Exp(-16f * dt));
                    fpKatanaRig.transform.localRotation = Quaternion.Slerp(fpKatanaRig.transform.localRotation, Quaternion.Euler(restRot), 1f - Mathf.Exp(-16f * dt));
                }
            }
        }



        /// <summary>
        /// When true, the first-person rig stays hidden even while the katana is held.
        /// </summary>
        private static bool debugThirdPersonMode = false;
        /// <summary>
        /// Renderers listed here are turned back on and removed when a skin is applied to the local
        /// player's held item outside custom-gun or custom-item use.
        /// </summary>
        private static readonly HashSet<Renderer> hiddenByCustomGunRenderers = new HashSet<Renderer>();
    }
}

/*
 * Tracks which mod menus are open, custom items carried, and the custom weapon hotbar, and sits in
 * front of the game's own Escape, pickup, interact, primary-fire and slot-scroll handling. The
 * bool-returning hooks return false to make the game skip its own handling for that input, and
 * some set a result value alongside. Menu flags, carried items and equipped custom gun state are
 * all static and shared by every hook. Escape closes every mod menu at once, and the time it did
 * so is stamped so the pause menu ignores Escape for a short while after. InitializeReflection
 * fills the FieldInfo handles that stat code reads and writes, and IsWeaponUnlockedForPlayer tries
 * several sources in turn to decide whether weapons are available.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Random = System.Random;
using UnityEngine.UI;
using BepInEx.Bootstrap;
using System.Linq;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Private, but still counted by IsAnyReelboundMenuOpen and cleared by
        /// CloseAllReelboundMenus like the public flags.
        /// </summary>
        private static bool isPrestigeModalOpen = false;
        public static bool IsTopMenuOpen = false;
        /// <summary>
        /// List order is the order the mouse wheel cycles through, and EquippedCustomGunId is
        /// looked up in it by IndexOf.
        /// </summary>
        public static List<string> UnlockedCustomGuns = new List<string>();
        public static string EquippedCustomGunId = "";
        public static bool IsVendingOpen = false;
        public static bool IsRadialMenuOpen = false;
        public static bool IsDebugMenuOpen = false;
        /// <summary>
        /// Filled only by InitializeReflection; any handle it never reaches keeps its default of
        /// null.
        /// </summary>
        private static FieldInfo f_fullAuto;
        private static FieldInfo f_extendedAmmoPerMag;
        public static bool IsBuffsOverlayOpen = false;
        public static bool IsDeathsOverlayOpen = false;
        public static bool IsKillsOverlayOpen = false;
        /// <summary>
        /// When true, BlockSlotInputWhenCustomHotbar blocks vanilla slot input and the wheel cycles
        /// custom guns instead.
        /// </summary>
        private static bool customHotbarActive = false;
        /// <summary>
        /// Reset to 2.5 seconds on each custom-hotbar scroll.
        /// </summary>
        private static float customHotbarIdleTimer = 0f;
        private static FieldInfo f_isThinking;
        private static FieldInfo f_walkSpeed;
        private static FieldInfo f_sprintSpeed;
        private static FieldInfo f_jumpForce;
        private static FieldInfo f_itemDrawSpeed;
        private static FieldInfo f_health;
        private static FieldInfo f_hunger;
        private static FieldInfo f_maxHunger;
        private static FieldInfo f_creatureLocalIsDead;
        private static FieldInfo f_creatureLocalHp;
        private static FieldInfo f_holdReelSpeed;
        private static FieldInfo f_baitCatchTime;
        private static FieldInfo f_fishWeight;
        private static FieldInfo f_timeBetweenShots;
        private static FieldInfo f_projSpeed;
        private static FieldInfo f_spread;
        private static FieldInfo f_recoilKnockback;
        private static FieldInfo f_weaponSprintSpeed;
        private static FieldInfo f_shotDamage;
        private static FieldInfo f_projDamage;
        private static FieldInfo f_projCountPerShot;
        private static FieldInfo f_meleeRange;
        private static FieldInfo f_meleeForce;
        private static FieldInfo f_meleeHitRadius;
        private static FieldInfo f_meleeReturnSpeed;
        private static FieldInfo f_meleeMoveForwardSpeed;
        /// <summary>
        /// Set to 0.2 seconds each time the wheel switches custom gun.
        /// </summary>
        private static float justSwitchedCustomGunTimer;
        /// <summary>
        /// Unscaled time of the last CloseAllReelboundMenus call, read by PauseManagerEscapePrefix.
        /// </summary>
        private static float lastEscapeCloseModUiTime;
        /// <summary>
        /// While above zero, ScrollSlotInputPrefix swallows all scroll input; set to 0.07 seconds
        /// per switch.
        /// </summary>
        private static float hotbarScrollCooldown;

        public static bool IsCarryingCustomItem()
        {
            return PirateRupeeChest.CurrentlyCarried != null || MeteorLootItem.CurrentlyCarried != null;
        }

        public static bool IsAnyReelboundMenuOpen()
        {
            return IsTopMenuOpen || IsBuffsOverlayOpen || IsDeathsOverlayOpen || IsKillsOverlayOpen || IsVendingOpen || IsRadialMenuOpen || IsDebugMenuOpen || isPrestigeModalOpen;
        }

        /// <summary>
        /// Clears all eight flags counted by IsAnyReelboundMenuOpen and stamps the close time for
        /// the Escape grace window.
        /// </summary>
        public static void CloseAllReelboundMenus()
        {
            IsTopMenuOpen = false;
            IsBuffsOverlayOpen = false;
            IsDeathsOverlayOpen = false;
            IsKillsOverlayOpen = false;
            IsVendingOpen = false;
            IsRadialMenuOpen = false;
            IsDebugMenuOpen = false;
            isPrestigeModalOpen = false;
            lastEscapeCloseModUiTime = Time.unscaledTime;
        }

        /// <summary>
        /// False when a mod overlay was closed on Escape this frame — skip native PauseManager Escape so SettingManager
        /// cannot open/close settings in the same input cycle.
        /// </summary>
        public static bool PauseManagerEscapePrefix()
        {
            // Example: with an overlay open, Escape closes it at 10.00 and returns false; a second
            // Escape at 10.05 gives 0.05 < 0.12 and is also skipped, while one at 10.20 reaches
            // the pause menu.
            if (IsAnyReelboundMenuOpen())
            {
                CloseAllReelboundMenus();
                return false;
            }
            if (Time.unscaledTime - lastEscapeCloseModUiTime < 0.12f)
                return false;
            return true;
        }

        /// <summary>
        /// The chest wins if both are set, and only one item is sold per call; buyerNpc is passed
        /// through even when null.
        /// </summary>
        public static bool TrySellCarriedCustomItem(NPC buyerNpc = null)
        {
            if (PirateRupeeChest.CurrentlyCarried != null)
            {
                PirateRupeeChest.CurrentlyCarried.SellChest(buyerNpc);
                return true;
            }
            if (MeteorLootItem.CurrentlyCarried != null)
            {
                MeteorLootItem.CurrentlyCarried.SellItem(buyerNpc);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Priority applies while carrying or while either item type is offering a pickup prompt.
        /// </summary>
        private static bool HasCustomItemPriority()
        {
            return IsCarryingCustomItem()
                || PirateRupeeChest.NearbyPickupPrompt != null
                || MeteorLootItem.NearbyPickupPrompt != null;
        }

        public static bool BlockPickupWhenCarryingCustomPrefix()
        {
            // Returning false cancels the vanilla pickup entirely.
            if (HasCustomItemPriority())
                return false;
            // Before a vanilla pickup runs, a standalone custom gun other than the scuba kit is
            // swapped out by equipping with an empty id and hiding the player's hands.
            if (IsUsingStandaloneCustomGun() && EquippedCustomGunId != "scuba_kit")
            {
                EnsurePlayerHasWeaponAndEquip("");
                if (Player.LocalPlayer != null)
                    SyncPlayerHandsVisibility(Player.LocalPlayer, false);
            }
            return true;
        }

        public static bool BlockCanPickUpWhenCarryingCustomPrefix(ref bool __result)
        {
            if (HasCustomItemPriority())
            {
                // Reports "cannot pick up" to the caller and skips the vanilla check.
                __result = false;
                return false;
            }
            return true;
        }

        /// <summary>Carrying chest/scrap: interact is vend only.</summary>
        public static bool BlockInteractWhenCarryingCustomPrefix(Interactable __instance)
        {
            // While carrying, every interaction is blocked; only a vend target turns it into a
            // sale.
            if (IsCarryingCustomItem())
            {
                if (__instance != null)
                {
                    var npc = __instance.GetComponentInParent<NPC>();
                    // A target counts as a vendor when it is an NPCInteractable or has an NPC or
                    // SellBox among its parents; for a SellBox, npc may be null.
                    bool isVendTarget = __instance is NPCInteractable || npc != null || __instance.GetComponentInParent<SellBox>() != null;
                    if (isVendTarget)
                    {
                        TrySellCarriedCustomItem(npc);
                        return false;
                    }
                }
                return false;
            }
            // A nearby custom pickup prompt claims the interact key, so nothing else can be
            // interacted with.
            if (PirateRupeeChest.NearbyPickupPrompt != null || MeteorLootItem.NearbyPickupPrompt != null)
                return false;
            // Buying bullets or sharpness leaves the custom gun equipped; any other interaction
            // swaps it out first.
            if (IsUsingStandaloneCustomGun() && EquippedCustomGunId != "scuba_kit" && __instance != null
                && !(__instance is BulletPurchasable) && !(__instance is SharpnessPurchasable))
            {
                EnsurePlayerHasWeaponAndEquip("");
                if (Player.LocalPlayer != null)
                    SyncPlayerHandsVisibility(Player.LocalPlayer, false);
            }
            return true;
        }

        public static bool BlockPrimaryInputWhenCustomGun()
        {
            // Vanilla primary input runs only when no standalone custom gun is in use and nothing
            // custom is carried.
            return !IsUsingStandaloneCustomGun() && !IsCarryingCustomItem();
        }

        private static float ReadMouseScrollY()
        {
            float s = 0f;
            // The Input System mouse is read first, and any exception leaves the value at zero.
            try
            {
                if (Mouse.current != null)
                    s = Mouse.current.scroll.ReadValue().y;
            }
            catch { }
            // The legacy axis is used as a fallback only when the first reading is under 0.01 in
            // magnitude; the two sources use different scales, so callers rely only on sign and
            // that threshold.
            if (Mathf.Abs(s) < 0.01f)
            {
                try { s = Input.GetAxis("Mouse ScrollWheel"); } catch { }
            }
            return s;
        }

        /// <summary>
        /// Returns 8 when the inventory is null, when GetTotalSlots is not found, or when the call
        /// throws; otherwise the count is clamped to at least 1.
        /// </summary>
        private static int GetVanillaInventorySlotCount(PlayerInventory inv)
        {
            if (inv == null)
                return 8;
            try
            {
                var m = typeof(PlayerInventory).GetMethod("GetTotalSlots",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (m != null)
                    return Mathf.Max(1, (int)m.Invoke(inv, null));
            }
            catch { }
            return 8;
        }

        private static void SelectVanillaHotbarSlot(int slotIdx)
        {
            try
            {
                var lp = Player.LocalPlayer;
                if (lp == null || lp.Inventory == null)
                    return;
                int total = GetVanillaInventorySlotCount(lp.Inventory);
                if (total <= 0)
                    return;
                // Wraps both ways: slotIdx -1 with 8 slots gives (-1 + 8) % 8 = 7, and 9 gives 1.
                int idx = ((slotIdx % total) + total) % total;
                var mt = typeof(PlayerInventory).GetMethod("LocalTrySelectSlot",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (mt != null)
                    mt.Invoke(lp.Inventory, new object[] { idx });
            }
            catch { }
        }

        /// <summary>Vanilla slot/backpack scroll while custom hotbar is not replacing slot input.</summary>
        public static bool BlockSlotInputWhenCustomHotbar()
        {
            return !customHotbarActive;
        }

        /// <summary>
        /// While the Reelbound hotbar is active, mouse wheel switches custom weapons without touching slot 0 / held item.
        /// </summary>
        public static bool ScrollSlotInputPrefix(PlayerInventory __instance)
        {
            // Each early exit returns !customHotbarActive, so vanilla scroll still runs only when
            // the custom hotbar is off.
            if (UnlockedCustomGuns.Count == 0 || IsPlayerDrivingBoat())
                return !customHotbarActive;
            // This list omits the deaths and kills overlays that IsAnyReelboundMenuOpen counts.
            if (IsTopMenuOpen || IsBuffsOverlayOpen || IsVendingOpen || IsRadialMenuOpen || IsDebugMenuOpen || isPrestigeModalOpen)
                return !customHotbarActive;
            // No switching while the cursor is free or the game is effectively paused (timeScale
            // at or below 0.01).
            if (Cursor.lockState != CursorLockMode.Locked || Time.timeScale <= 0.01f)
                return !customHotbarActive;
            try
            {
                if (PlayerThinking.IsThinking)
                    return !customHotbarActive;
            }
            catch { }
            // Returns false even if the custom hotbar is off, so vanilla scroll is also dropped
            // during the cooldown.
            if (hotbarScrollCooldown > 0f)
                return false;

            float scroll = ReadMouseScrollY();
            if (Mathf.Abs(scroll) < 0.01f)
                return !customHotbarActive;

            // Scrolling down (negative) steps forward through the list, scrolling up steps back.
            int dir = scroll < 0f ? 1 : -1;
            try
            {
                if (customHotbarActive)
                {
                    customHotbarIdleTimer = 2.5f;
                    hotbarScrollCooldown = 0.07f;
                    justSwitchedCustomGunTimer = 0.2f;
                    int count = UnlockedCustomGuns.Count;
                    int idx = UnlockedCustomGuns.IndexOf(EquippedCustomGunId);
                    // An equipped id missing from the list, such as the empty id, is treated as
                    // index 0.
                    if (idx < 0)
                        idx = 0;
                    // Example: 3 guns, idx 0, dir -1 gives ((0 - 1) % 3 + 3) % 3 = 2, the last
                    // gun.
                    int next = ((idx + dir) % count + count) % count;
                    EnsurePlayerHasWeaponAndEquip(UnlockedCustomGuns[next]);
                    return false;
                }
            }
            catch { }

            // Reached when the custom hotbar is inactive or the switch threw, letting vanilla
            // scroll run.
            return true;
        }

        // Lock to at least 60 FPS.
        private static void EnsureMinimum60Fps()
        {
            // Caps vSync at one sync per refresh.
            if (QualitySettings.vSyncCount > 1)
                QualitySettings.vSyncCount = 1;

            // A frame cap between 1 and 59 is raised to 120, and an uncapped rate with vSync off
            // also gets 120; uncapped with vSync on is left alone.
            if (Application.targetFrameRate > 0 && Application.targetFrameRate < 60)
            {
                Application.targetFrameRate = 120;
            }
            else if (Application.targetFrameRate <= 0 && QualitySettings.vSyncCount == 0)
            {
                Application.targetFrameRate = 120;
            }
        }

        private static void InitializeReflection()
        {
            // All lookups share one try, so an exception in any of them stops every later lookup
            // and is only logged as a warning.
            try
            {
                f_creatureLocalIsDead = Refl.GetField(typeof(Creature), "_localIsDead");
                f_creatureLocalHp = Refl.GetField(typeof(Creature), "_localHp");
                
                Type tThinking = typeof(PlayerThinking);
                if (tThinking != null) f_isThinking = Refl.GetStaticField(tThinking, "<IsThinking>k__BackingField");

                Type tPMove = typeof(PlayerMovement);
                f_walkSpeed = Refl.GetField(tPMove, "_walkSpeed");
                f_sprintSpeed = Refl.GetField(tPMove, "_sprintSpeed");
                f_jumpForce = Refl.GetField(tPMove, "_jumpForce");

                Type tPHold = typeof(PlayerHolding);
                if (tPHold != null) f_itemDrawSpeed = Refl.GetField(tPHold, "_itemDrawSpeed");

                Type tPVit = typeof(PlayerVitals);
                f_health = Refl.GetField(tPVit, "_localHp");
                // Falls back to _startHealth when the _maxHealth lookup yields null.
                f_maxHealth = Refl.GetField(tPVit, "_maxHealth") ?? Refl.GetField(tPVit, "_startHealth");
                f_hunger = Refl.GetField(tPVit, "_startFullness");
                f_maxHunger = Refl.GetField(tPVit, "_startFullness");

                Type tFRod = typeof(FishingRod);
                f_holdReelSpeed = Refl.GetField(tFRod, "_holdReelSpeed");

                Type tBait = typeof(Bait);
                f_baitCatchTime = Refl.GetField(tBait, "<RandomizedCatchTime>k__BackingField");

                Type tCreature = typeof(Creature);
                f_fishWeight = Refl.GetField(tCreature, "_weight");

                Type tWeapon = typeof(Weapon);
                if (tWeapon != null)
                {
                    f_timeBetweenShots = Refl.GetField(tWeapon, "_timeBetweenShots");
                    f_projSpeed = Refl.GetField(tWeapon, "_projSpeed");
                    f_spread = Refl.GetField(tWeapon, "_spread");
                    f_recoilKnockback = Refl.GetField(tWeapon, "_recoilKnockback");
                    f_weaponSprintSpeed = Refl.GetField(tWeapon, "_sprintSpeed");
                    f_projCountPerShot = Refl.GetField(tWeapon, "_projectileCountPerShot");
                    f_weaponAmmo = Refl.GetField(tWeapon, "<Ammo>k__BackingField");
                    f_fullAuto = Refl.GetField(tWeapon, "_fullAuto");
                }

                Type tWInfo = typeof(WeaponInfo);
                if (tWInfo != null)
                {
                    f_shotDamage = Refl.GetField(tWInfo, "<ShotDamage>k__BackingField");
                    f_projDamage = Refl.GetField(tWInfo, "<ProjectileDamage>k__BackingField");
                }

                Type tAttach = typeof(Attachments);
                if (tAttach != null)
                {
                    f_defaultAmmoPerMag = Refl.GetField(tAttach, "_defaultAmmoPerMag");
                    f_extendedAmmoPerMag = Refl.GetField(tAttach, "_extendedAmmoPerMag");
                }

                Type tMelee = typeof(Melee);
                if (tMelee != null)
                {
                    f_meleeRange = Refl.GetField(tMelee, "_range");
                    f_meleeForce = Refl.GetField(tMelee, "_force");
                    f_meleeHitRadius = Refl.GetField(tMelee, "_hitRadius");
                    f_meleeReturnSpeed = Refl.GetField(tMelee, "_returnSpeed");
                    f_meleeMoveForwardSpeed = Refl.GetField(tMelee, "_moveForwardSpeed");
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[HowToFishRoguelike] Reflection init warning: " + ex.Message);
            }
        }
        /// <summary>
        /// Sources are checked in order, each in its own try so a failure falls through to the
        /// next: guns bought on the server, the held item, inventory slots, then objects in the
        /// scene.
        /// </summary>
        public static bool IsWeaponUnlockedForPlayer()
        {
            try
            {
                if (Server.Instance != null && Server.Instance.GunsBought > 0)
                    return true;
            }
            catch { }

            try
            {
                Player p = Player.LocalPlayer;
                if (p != null && p.Holding != null && p.Holding.HeldItem != null)
                {
                    if (p.Holding.HeldItem is Weapon || p.Holding.HeldItem is Melee)
                    {
                        return true;
                    }
                }
            }
            catch { }

            try
            {
                Player p = Player.LocalPlayer;
                if (p != null && p.Inventory != null)
                {
                    // Slots are read by reflection, and each slot's item is taken from the _item
                    // field first, then from Item.
                    var items = Refl.GetFieldValue(p.Inventory, "_itemSlots") as System.Collections.IEnumerable;
                    if (items != null)
                    {
                        foreach (var slot in items)
                        {
                            if (slot != null)
                            {
                                var item = Refl.GetFieldValue(slot, "_item") as Item ?? Refl.GetFieldValue(slot, "Item") as Item;
                                if (item != null && (item is Weapon || item is Melee))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            try
            {
                // FindObjectOfType only finds active objects, so a vendor or weapon present
                // anywhere active in the scene counts as unlocked.
                if (UnityEngine.Object.FindObjectOfType<BulletPurchasable>() != null)
                {
                    return true;
                }
                if (UnityEngine.Object.FindObjectOfType<Weapon>() != null)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }
    }
}

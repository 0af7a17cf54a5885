/*
 * Starts the mod when Unity wakes the plug-in component. It records this instance, resets the
 * animation state of the three draft slots, starts a stopwatch and runs the other set-up steps,
 * then hooks game methods with Harmony. Each hook is a static method of this partial class, looked
 * up by name and attached as a prefix (runs before the game method) or a postfix (runs after it).
 * The game method is found by name and exact parameter types. Patching happens at most once per
 * process, and a missing target or a failing patch only logs a warning.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static, so it outlives any one plug-in instance. Once it is set, ApplyHarmonyPatches
        /// returns at once, so a second Awake cannot attach every prefix and postfix a second time.
        /// </summary>
        private static Harmony harmony;

        /// <summary>
        /// The closing log line reads allCards.Count, so it must follow InitializeCardPool. The
        /// patches go in last, after every other step has set its state.
        /// </summary>
        private void Awake()
        {
            mpInstance = this;
            InitializeDraftSlots();
            animStopwatch.Start();
            InitializeCardPool();
            InitializeReflection();
            EnsureMinimum60Fps();
            ApplyHarmonyPatches();
            Logger.LogInfo($"Roguelike mod {MOD_VERSION} loaded: {allCards.Count} cards, {CustomGuns.Length} custom guns.");
        }

        /// <summary>
        /// The draft always has three slots; each card starts face down with its flip finished
        /// and no charge-up running.
        /// </summary>
        private static void InitializeDraftSlots()
        {
            // Each per-slot array here has length 3 and is indexed by draft slot, so a different
            // slot count means changing every array together.
            CurrentDraft = new CardDefinition[3];
            cardSpinTimer = new float[] { 1f, 1f, 1f };
            cardSpinDuration = new float[] { 0.52f, 0.52f, 0.52f };
            cardStartDegrees = new float[] { 180f, 180f, 180f };
            cardPreFlipTimer = new float[] { -1f, -1f, -1f };
            cardPreFlipDuration = 0.6f;
            cardHoverAnim = new float[3];
            cardHoveredFlags = new bool[3];
            cardEntryDuration = 0.35f;
            // This reads cardEntryDuration into all three timers, so the line above must run
            // first. With the two lines swapped, the timers would take whatever the field held
            // before instead of 0.35.
            cardEntryTimer = new float[] { cardEntryDuration, cardEntryDuration, cardEntryDuration };
        }

        /// <summary>
        /// Puts every prefix and postfix of this class in front of or behind the game method it
        /// names. A target that cannot be found is logged and skipped, so one renamed game method
        /// does not stop the others.
        /// </summary>
        private void ApplyHarmonyPatches()
        {
            // harmony is assigned before any patch is tried, so even if every target fails, a
            // later call does not retry them.
            if (harmony != null) return;
            // Info is filled in by the BaseUnityPlugin constructor, so the plug-in's GUID is ready
            // here and serves as the Harmony id.
            harmony = new Harmony(Info.Metadata.GUID);

            Patch(typeof(PauseManager), "Escape", Type.EmptyTypes, "PauseManagerEscapePrefix", null);
            Patch(typeof(PlayerHolding), "PickUp", new[] { typeof(Item) }, "BlockPickupWhenCarryingCustomPrefix", null);
            Patch(typeof(Item), "CanPickUp", Type.EmptyTypes, "BlockCanPickUpWhenCarryingCustomPrefix", null);
            Patch(typeof(Interactable), "TryInteract", new[] { typeof(Player) }, "BlockInteractWhenCarryingCustomPrefix", null);
            Patch(typeof(PlayerHolding), "PrimaryInput", Type.EmptyTypes, "BlockPrimaryInputWhenCustomGun", null);
            Patch(typeof(PlayerInventory), "SlotInput", Type.EmptyTypes, "BlockSlotInputWhenCustomHotbar", null);
            Patch(typeof(PlayerInventory), "ScrollSlotInput", Type.EmptyTypes, "ScrollSlotInputPrefix", null);
            Patch(typeof(PlayerVitals), "Heal", new[] { typeof(int) }, "PlayerVitalsHealPrefix", null);
            // A property getter has no method name to join with its type, so its MethodBase goes
            // straight to the second overload with the name for the warning written out.
            Patch(AccessTools.PropertyGetter(typeof(PlayerVitals), "HealthPercent"), "PlayerVitals.HealthPercent", null, "PlayerVitalsHealthPercentPostfix");
            Patch(typeof(PlayerVitals), "ObserversHit", new[] { typeof(int), typeof(Vector3), typeof(Vector3) }, "BlockObserverHitWhenProtected", null);
            Patch(typeof(CasinoBox), "FixedUpdate", Type.EmptyTypes, null, "CasinoBoxFixedUpdatePostfix");
            Patch(typeof(CasinoManager), "SetBetItems", new[] { typeof(List<Item>) }, null, "CasinoManagerSetBetItemsPostfix");
            Patch(typeof(CasinoManager), "ServerRouletteResult", new[] { typeof(BetColor) }, "CasinoManagerServerRouletteResultPrefix", "CasinoManagerServerRouletteResultPostfix");
            Patch(typeof(CasinoManager), "CalculateWorth", new[] { typeof(bool) }, "CasinoManagerCalculateWorthPrefix", null);
            Patch(typeof(KillScoreCalculator), "Bonuses", new[] { typeof(Creature), typeof(Player), typeof(bool) }, null, "KillScoreCalculatorBonusesPostfix");
            Patch(typeof(BulletPurchasable), "OnStartHover", Type.EmptyTypes, "BulletPurchasableOnStartHoverPrefix", null);
            Patch(typeof(BulletPurchasable), "Hover", Type.EmptyTypes, "BulletPurchasableHoverPrefix", null);
            Patch(typeof(BulletPurchasable), "Interact", new[] { typeof(Player) }, "BulletPurchasableInteractPrefix", null);
            Patch(typeof(SharpnessPurchasable), "OnStartHover", Type.EmptyTypes, "SharpnessPurchasableOnStartHoverPrefix", null);
            Patch(typeof(SharpnessPurchasable), "Hover", Type.EmptyTypes, "SharpnessPurchasableHoverPrefix", null);
            Patch(typeof(SharpnessPurchasable), "Interact", new[] { typeof(Player) }, "SharpnessPurchasableInteractPrefix", null);
            Patch(typeof(Purchasable), "UnHover", Type.EmptyTypes, null, "PurchasableUnHoverPostfix");
            Patch(typeof(Item), "ApplySkin", new[] { typeof(Material) }, null, "ItemApplySkinPostfix");
            Patch(typeof(PlayerHands), "LateUpdate", Type.EmptyTypes, null, "PlayerHandsLateUpdatePostfix");
            Patch(typeof(PlayerMovement), "WaterDamage", Type.EmptyTypes, "BlockPlayerMovementWaterDamagePrefix", null);
            Patch(typeof(PlayerMovement), "Move", Type.EmptyTypes, "NoclipSkipPlayerMovementPrefix", null);
            Patch(typeof(PlayerMovement), "GroundCheck", Type.EmptyTypes, null, "PlayerMovementGroundCheckPostfix");
            Patch(typeof(PlayerMovement), "CanJump", Type.EmptyTypes, null, "PlayerMovementCanJumpPostfix");
            Patch(typeof(PlayerCamera), "SetCamPosRot", Type.EmptyTypes, null, "PlayerCameraSetCamPosRotPostfix");
            // One prefix serves the FixedUpdate of both fish types; each Patch call attaches it to
            // its own target.
            Patch(typeof(AttackingFish), "FixedUpdate", Type.EmptyTypes, "TimeFreezeSkipPrefix", null);
            Patch(typeof(RunningFish), "FixedUpdate", Type.EmptyTypes, "TimeFreezeSkipPrefix", null);
            Patch(typeof(MoneyManager), "OnMoneyChange", new[] { typeof(int), typeof(int), typeof(bool) }, "MoneyOnChangePrefix", null);
            Patch(typeof(MoneyManager), "SellItem", new[] { typeof(Item), typeof(Player) }, "MoneySellItemPrefix", "MoneySellItemPostfix");
            Patch(typeof(NPC), "EatItem", new[] { typeof(Player), typeof(Vector3), typeof(Item) }, "NpcEatItemPrefix", null);
            Patch(typeof(PlayerEating), "FinishEating", Type.EmptyTypes, "PlayerFinishEatingPrefix", null);
            Patch(typeof(Melee), "StartAttacking", Type.EmptyTypes, null, "MeleeStartAttackingPostfix");
            Patch(typeof(Melee), "HitTarget", new[] { typeof(int) }, null, "MeleeHitTargetPostfix");
            Patch(typeof(PlayerUI), "CaughtFishUI", new[] { typeof(Item), typeof(Vector3), typeof(bool) }, "CaughtFishUIPrefix", null);
            Patch(typeof(Bait), "AddItem", new[] { typeof(Item), typeof(bool) }, null, "BaitAddItemPostfix");
            Patch(typeof(PlayerUI), "AddDamageNumber", new[] { typeof(Vector3), typeof(int), typeof(bool) }, "AddDamageNumberPrefix", null);
        }

        /// <summary>
        /// AccessTools.Method matches the exact parameter types, so a game method whose signature
        /// changes yields null, and the overload below reports it. The name passed on is
        /// Type.Method, for example PlayerVitals.Heal.
        /// </summary>
        private void Patch(Type type, string method, Type[] args, string prefix, string postfix) =>
            Patch(AccessTools.Method(type, method, args), type.Name + "." + method, prefix, postfix);

        private void Patch(MethodBase original, string targetName, string prefix, string postfix)
        {
            if (original == null)
            {
                // When both hooks are given, prefix ?? postfix names only the prefix. A missing
                // CasinoManager.ServerRouletteResult is reported as
                // CasinoManagerServerRouletteResultPrefix not applied, with no word about its
                // postfix.
                Logger.LogWarning("Harmony: target " + targetName + " not found; " + (prefix ?? postfix) + " is not applied.");
                return;
            }
            try
            {
                // Prefix and postfix are found by name among this class's methods; a null name
                // leaves that side unpatched.
                harmony.Patch(original,
                    prefix: prefix != null ? new HarmonyMethod(AccessTools.Method(typeof(RoguelikePlugin), prefix)) : null,
                    postfix: postfix != null ? new HarmonyMethod(AccessTools.Method(typeof(RoguelikePlugin), postfix)) : null);
            }
            catch (Exception ex)
            {
                // An exception while building or applying one patch is logged and swallowed, so
                // the remaining Patch calls in ApplyHarmonyPatches still run.
                Logger.LogWarning("Harmony: patching " + targetName + " failed: " + ex.Message);
            }
        }
    }
}

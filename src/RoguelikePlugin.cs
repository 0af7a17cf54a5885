/*
 * Holds the run-side hooks of the roguelike plugin. It guesses a cause of death when none was
 * recorded recently, keeps a per-player money bonus apart from the shared wallet, and lets
 * temporary cobblestone blocks count as ground for standing and jumping. It unlocks secret cards
 * and a custom gun when radios are sold or eaten, or when a needlefish is eaten aboard. It also
 * applies and broadcasts Sea Leviathan damage, picks homing targets and builds cached fire
 * textures. localPlayerBonusMoney is raised by AddLocalPlayerOnlyMoney, spent first by
 * DeductPlayerMoney and added onto wallet change values by MoneyOnChangePrefix.
 * preSellMoneySnapshot links MoneySellItemPrefix to MoneySellItemPostfix, so the prefix must run
 * before the postfix.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using TMPro;
using FishNet;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Last recorded cause label. Together with the detail and timestamp below, it lets
        /// InferVanillaDeathCauseIfStale tell a fresh hook-supplied cause from an old one.
        /// </summary>
        private static string pendingDeathCause;
        private static string pendingDeathDetail;
        /// <summary>
        /// Stored in unscaled time, so a paused or slowed timeScale does not make a cause look
        /// older or newer than it is.
        /// </summary>
        private static float pendingDeathCauseTime;

        /// <summary>
        /// A null cause becomes "Unknown Cause" and a null detail becomes empty. An explicit empty
        /// cause is stored as is, and the freshness check in InferVanillaDeathCauseIfStale then
        /// treats it as missing.
        /// </summary>
        private static void SetPendingDeathCause(string cause, string detail = "")
        {
            pendingDeathCause = cause ?? "Unknown Cause";
            pendingDeathDetail = detail ?? "";
            pendingDeathCauseTime = UnityEngine.Time.unscaledTime;
        }

        /// <summary>
        /// Keeps a cause set within the last 0.75 seconds. Otherwise it guesses one, trying in
        /// order: drowning, the nearest living creature, starvation, and a final environmental
        /// fallback. Example: a cause set at t=10.0 survives a call at t=10.5 but is replaced at
        /// t=10.9.
        /// </summary>
        private static void InferVanillaDeathCauseIfStale()
        {
            // Both conditions must hold. A recent but empty cause still falls through to
            // inference.
            if (UnityEngine.Time.unscaledTime - pendingDeathCauseTime <= 0.75f && !string.IsNullOrEmpty(pendingDeathCause))
            {
                // Reuse the last hook context.
                return;
            }

            // Any exception in the probes drops to the fallback after the catch, so every call
            // ends with some cause set.
            try
            {
                Player lp = Player.LocalPlayer;
                // The water test samples a quarter unit above this position, as well as the
                // camera. lp may be null here, and only the starvation test checks it.
                Vector3 pPos = GetTruePlayerWorldPos();

                // 1) drowning: under water
                if (IsPlayerCameraUnderwater() || WaterManager.IsUnderWater(pPos + UnityEngine.Vector3.up * 0.25f))
                {
                    SetPendingDeathCause("Drowning", "Submerged underwater");
                    return;
                }

                // 2) nearest living creature within close range (combat)
                Creature[] cList = UnityEngine.Object.FindObjectsOfType<Creature>();
                Creature nearC = null;
                // Starts at 14, so only creatures strictly closer than 14 units qualify. The loop
                // narrows it to the closest one found.
                float minDistC = 14f;
                for (int i = 0; i < cList.Length; i++)
                {
                    // Destroyed or dead creatures are skipped, so a corpse lying next to the
                    // player cannot be blamed.
                    if (cList[i] == null || cList[i].IsDead)
                    {
                        continue;
                    }
                    float dist = UnityEngine.Vector3.Distance(pPos, cList[i].transform.position);
                    if (dist < minDistC)
                    {
                        minDistC = dist;
                        nearC = cList[i];
                    }
                }

                if (nearC != null)
                {
                    // Cleans the scene object name for display. For example "Reef_Eel(Clone)"
                    // becomes "Reef Eel".
                    string nm = nearC.gameObject.name.Replace("(Clone)", "").Replace("_", " ").Trim();
                    if (string.IsNullOrEmpty(nm))
                    {
                        nm = "Sea Creature";
                    }
                    // Any non-None boss type gets a "Boss: " prefix, giving labels like "Boss:
                    // Reef Eel".
                    if (nearC.BossType != BossType.None)
                    {
                        nm = "Boss: " + nm;
                    }
                    SetPendingDeathCause(nm, "Slain in combat");
                    return;
                }

                // 3) starvation
                if (lp != null && lp.Vitals != null && lp.Vitals.Fullness <= 0.01f)
                {
                    // Fullness at or below 0.01 counts as starved. This is only reached when no
                    // creature was nearby, so a nearby creature takes precedence over hunger.
                    SetPendingDeathCause("Starvation", "Ran out of hunger");
                    return;
                }
            }
            catch
            {
            }

            // Reached both when no probe matched and when a probe threw.
            SetPendingDeathCause("Environmental / Fall", "Fatal impact or hazard");
        }

        // Local simulator money: host AddMoney / host sell paths can still mirror MoneyManager.Money on every client.
        private static int preSellMoneySnapshot = -1;
        /// <summary>
        /// SteamID64 values compared against the local account by IsDeveloperAccount.
        /// </summary>
        private static readonly ulong[] DEV_STEAM_IDS = new ulong[] { 76561190000000001UL, 76561190000000002UL };
        /// <summary>
        /// Set once a Steam ID was read. After that IsDeveloperAccount returns the cached
        /// devAllowed without looking again.
        /// </summary>
        private static bool devCheckResolved = false;
        private static bool devAllowed = false;
        /// <summary>
        /// Unscaled time before which IsDeveloperAccount will not retry a failed Steam ID lookup.
        /// </summary>
        private static float devCheckRetryTime = 0f;

        /// <summary>
        /// Grants a reward that stays with this player in multiplayer. A non-positive amount is
        /// ignored. A solo host goes through MoneyManager. Otherwise the amount is added to
        /// localPlayerBonusMoney, and the displayed wallet is set to current plus bonus through the
        /// reflected static setter. Example: wallet 500 and bonus 50 give localPlayerBonusMoney
        /// +50, Money 550, and the UI showing 550 with +50.
        /// </summary>
        private static void AddLocalPlayerOnlyMoney(int bonusAmount)
        {
            if (bonusAmount <= 0)
            {
                return;
            }

            try
            {
                // Estimates the number of players. A running server uses its real client count,
                // and a client-only session assumes 2 so it takes the local path. With neither
                // running the estimate stays 1.
                int connectedClientCount = 1;
                try
                {
                    if (InstanceFinder.ServerManager != null && InstanceFinder.IsServerStarted)
                    {
                        connectedClientCount = InstanceFinder.ServerManager.Clients.Count;
                    }
                    else if (InstanceFinder.ClientManager != null && InstanceFinder.IsClientStarted)
                    {
                        connectedClientCount = 2;
                    }
                }
                catch
                {
                }

                // Counts as solo only when at most one client is known and this process is not a
                // pure client. A host alone (count 1) gets vanilla money; a joined client (count
                // 2) does not.
                if (connectedClientCount <= 1 && (!InstanceFinder.IsClientStarted || InstanceFinder.IsServerStarted))
                {
                    // Solo host: normal vanilla money
                    MoneyManager.AddMoney(bonusAmount, Player.LocalPlayer, Currency.Money);
                    return;
                }

                // Multiplayer: keep the reward local instead of mirroring it to the shared wallet.
                localPlayerBonusMoney = localPlayerBonusMoney + bonusAmount;
                // Clamped at zero, so a negative result cannot be written to the wallet.
                int localMoneyDisplay = UnityEngine.Mathf.Max(0, MoneyManager.Money + bonusAmount);
                // Looks up the static Money setter, including non-public ones, on every call. If
                // none exists, Money is left unchanged, but the UI is still updated below.
                System.Reflection.MethodInfo setMoneyMethod = typeof(MoneyManager).GetMethod(
                    "set_Money",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic
                );
                if (setMoneyMethod != null)
                {
                    setMoneyMethod.Invoke(null, new object[] { localMoneyDisplay });
                }

                // A UI failure is swallowed so the bonus already counted above is kept.
                try
                {
                    PlayerUI.SetMoney(localMoneyDisplay, bonusAmount, true, Currency.Money);
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pays a cost from the local bonus first, then from the wallet. On a server the remainder
        /// goes through MoneyManager.RemoveMoney. Otherwise the displayed Money is reduced by the
        /// full cost. Example: bonus 30 and cost 100 leave bonus 0 and remainder 70, and a server
        /// removes 70.
        /// </summary>
        private static void DeductPlayerMoney(int cost)
        {
            if (cost <= 0)
            {
                return;
            }

            try
            {
                int remainingCost = cost;

                // Spends as much bonus as possible. With bonus 50 and cost 20 the bonus drops to
                // 30 and the remainder becomes 0.
                if (localPlayerBonusMoney > 0)
                {
                    int deduct = UnityEngine.Mathf.Min(localPlayerBonusMoney, remainingCost);
                    localPlayerBonusMoney = localPlayerBonusMoney - deduct;
                    remainingCost = remainingCost - deduct;
                }

                // A zero remainder also lands in the else branch, which then lowers the displayed
                // Money by the whole cost.
                if (remainingCost > 0 && InstanceFinder.IsServerStarted)
                {
                    MoneyManager.RemoveMoney(remainingCost, Player.LocalPlayer, Currency.Money);
                }
                else
                {
                    // Uses the full cost, not remainingCost, and clamps at zero. Example: Money 40
                    // and cost 100 display 0.
                    int localMoneyDisplay = UnityEngine.Mathf.Max(0, MoneyManager.Money - cost);
                    System.Reflection.MethodInfo setMoneyMethod = typeof(MoneyManager).GetMethod(
                        "set_Money",
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic
                    );
                    if (setMoneyMethod != null)
                    {
                        setMoneyMethod.Invoke(null, new object[] { localMoneyDisplay });
                    }

                    try
                    {
                        PlayerUI.SetMoney(localMoneyDisplay, cost, false, Currency.Money);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shifts both sides of a wallet change by the local bonus, so listeners see totals that
        /// include it. Example: bonus 40, prev 100 and next 150 become 140 and 190. Nothing changes
        /// while the bonus is zero or less.
        /// </summary>
        public static void MoneyOnChangePrefix(ref int prev, ref int next, bool asServer)
        {
            if (localPlayerBonusMoney <= 0)
            {
                return;
            }

            prev = UnityEngine.Mathf.Max(0, prev + localPlayerBonusMoney);
            next = UnityEngine.Mathf.Max(0, next + localPlayerBonusMoney);
        }

        /// <summary>
        /// Snapshots Money before a sale for MoneySellItemPostfix to diff against. Selling a radio
        /// also unlocks the power_rings card. If anything throws, the snapshot is reset to -1 so
        /// the postfix grants nothing.
        /// </summary>
        public static void MoneySellItemPrefix(Item __0)
        {
            try
            {
                preSellMoneySnapshot = MoneyManager.Money;
                if (IsRadioItem(__0))
                {
                    TriggerSecretCardUnlock("power_rings");
                }
            }
            catch
            {
                preSellMoneySnapshot = -1;
            }
        }

        // ── Cobblestone footing ──
        // When the vanilla ground check misses a temporary cobblestone block under the
        // feet, mark the player as grounded on it so standing and jumping work.
        public static void PlayerMovementGroundCheckPostfix(PlayerMovement __instance)
        {
            try
            {
                if (__instance == null)
                {
                    return;
                }

                // Leaves the vanilla result alone when it already found ground. Only misses are
                // re-checked against cobblestone.
                bool grounded = __instance.Grounded;
                if (grounded)
                {
                    return;
                }

                // A feet position within about 0.03 units of the world origin is treated as unset,
                // and the transform position is used instead.
                Vector3 feetPos = __instance.CurFeetWorldPos;
                if (feetPos.sqrMagnitude < 0.001f)
                {
                    feetPos = __instance.transform.position;
                }

                // Casts a 0.26-radius sphere from 0.30 above the feet, 0.55 downward, on all
                // layers and ignoring triggers. The sphere centre therefore reaches 0.25 below the
                // feet, and its bottom about 0.51 below.
                Vector3 origin = feetPos + UnityEngine.Vector3.up * 0.30f;
                RaycastHit[] hits = Physics.SphereCastAll(origin, 0.26f, UnityEngine.Vector3.down, 0.55f, -1, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < hits.Length; i++)
                {
                    Collider col = hits[i].collider;
                    if (col == null)
                    {
                        continue;
                    }

                    // Only a collider whose own object carries CobblestoneTempBlock counts. The
                    // first such hit is used, and the loop then breaks.
                    CobblestoneTempBlock cb = col.GetComponent<CobblestoneTempBlock>();
                    if (cb == null)
                    {
                        continue;
                    }

                    // Writes the Grounded property's backing field directly by name, so renaming
                    // that property would silently stop this.
                    Refl.SetBool(__instance, "<Grounded>k__BackingField", true);

                    // Making the block the current ground transform is what
                    // PlayerMovementCanJumpPostfix checks to allow a jump.
                    FieldInfo curGroundField = typeof(PlayerMovement).GetField(
                        "<CurGroundTransform>k__BackingField",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    );
                    if (curGroundField != null)
                    {
                        curGroundField.SetValue(__instance, col.transform);
                    }

                    FieldInfo timeField = typeof(PlayerMovement).GetField(
                        "_timeOfLastGrounded",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    );
                    if (timeField != null)
                    {
                        // Refreshes the last-grounded time to now. The angle is then zeroed so the
                        // block counts as flat ground.
                        timeField.SetValue(__instance, UnityEngine.Time.time);
                    }

                    FieldInfo groundAngleField = typeof(PlayerMovement).GetField(
                        "_groundAngle",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    );
                    if (groundAngleField != null)
                    {
                        groundAngleField.SetValue(__instance, 0f);
                    }

                    UnityEngine.Rigidbody rb = __instance.GetComponent<Rigidbody>();
                    // Clears the jumped flag only when the body is not rising faster than 0.5
                    // units per second, so an active jump is not reset mid-ascent.
                    if (rb == null || rb.linearVelocity.y <= 0.5f)
                    {
                        Refl.SetBool(__instance, "_hasJumped", false);
                    }
                    break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only turns a false result into true, never the reverse. It allows a jump when the ground
        /// transform set by the ground-check postfix carries CobblestoneTempBlock.
        /// </summary>
        public static void PlayerMovementCanJumpPostfix(PlayerMovement __instance, ref bool __result)
        {
            try
            {
                if (__result || __instance == null)
                {
                    return;
                }

                if (__instance.CurGroundTransform != null)
                {
                    CobblestoneTempBlock cb = __instance.CurGroundTransform.GetComponent<CobblestoneTempBlock>();
                    if (cb != null)
                    {
                        __result = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the third argument of the hooked call as the eaten item. A radio unlocks
        /// power_rings in the same way as selling one does.
        /// </summary>
        public static void NpcEatItemPrefix(Item __2)
        {
            try
            {
                if (IsRadioItem(__2))
                {
                    TriggerSecretCardUnlock("power_rings");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlocks lancer_ar once, when the local player finishes eating a needlefish while aboard.
        /// The eater and the food are read from private fields by reflection. Any of three signals
        /// counts as aboard: movement flagged on a boat, driving locally, or being the boat's local
        /// passenger.
        /// </summary>
        public static void PlayerFinishEatingPrefix(PlayerEating __instance)
        {
            try
            {
                // Returns right away once the gun is owned, so the reflection below is skipped on
                // later meals.
                if (__instance == null || UnlockedCustomGuns.Contains("lancer_ar"))
                {
                    return;
                }

                FieldInfo playerField = typeof(PlayerEating).GetField("_player", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Player eater = playerField != null ? playerField.GetValue(__instance) as Player : null;
                if (eater == null || eater != Player.LocalPlayer)
                {
                    return;
                }

                FieldInfo foodField = typeof(PlayerEating).GetField("_curFood", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Creature food = foodField != null ? foodField.GetValue(__instance) as Creature : null;
                if (!IsNeedlefishCreature(food))
                {
                    return;
                }

                bool aboard = (eater.Movement != null && eater.Movement.OnBoat)
                    || Boat.IsDrivingLocally
                    || (BoatManager.Boat != null && BoatManager.Boat.LocalPlayerOnBoat == eater);
                if (aboard)
                {
                    UnlockCustomGunAndNotify("lancer_ar", "NEEDLEFISH FEAST ABOARD! The Gristle-Mower Unlocked in Armory!");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matches "needle" case-insensitively in the object name, then in Info.Name read by
        /// reflection, then in the object name of the private _item. The first hit returns true.
        /// Exceptions and a null creature give false.
        /// </summary>
        private static bool IsNeedlefishCreature(Creature cr)
        {
            if (cr == null) return false;
            try
            {
                string obj = cr.gameObject != null ? cr.gameObject.name.ToLowerInvariant() : "";
                if (obj.Contains("needle")) return true;
                PropertyInfo infoProp = cr.GetType().GetProperty("Info", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object info = infoProp != null ? infoProp.GetValue(cr, null) : null;
                if (info != null)
                {
                    PropertyInfo nameProp = info.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    string nm = nameProp != null ? nameProp.GetValue(info, null) as string : null;
                    if (!string.IsNullOrEmpty(nm) && nm.ToLowerInvariant().Contains("needle")) return true;
                }
                FieldInfo itField = cr.GetType().GetField("_item", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Item it = itField != null ? itField.GetValue(cr) as Item : null;
                if (it != null && it.gameObject != null && it.gameObject.name.ToLowerInvariant().Contains("needle")) return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Same approach as IsNeedlefishCreature but for "radio", checking only the object name and
        /// Info.Name. It lowercases with the current culture rather than the invariant one.
        /// </summary>
        private static bool IsRadioItem(Item it)
        {
            if (it == null) return false;
            try
            {
                string gameObj = it.gameObject != null ? it.gameObject.name.ToLower() : "";
                if (gameObj.Contains("radio"))
                {
                    return true;
                }

                PropertyInfo infoProp = it.GetType().GetProperty("Info", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object info = infoProp != null ? infoProp.GetValue(it, null) : null;
                if (info != null)
                {
                    PropertyInfo nameProp = info.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    string itNameValue = nameProp != null ? nameProp.GetValue(info, null) as string : null;
                    if (!string.IsNullOrEmpty(itNameValue) && itNameValue.ToLower().Contains("radio"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Grants a secret card once. It returns silently for an empty id, an owned card or an id
        /// missing from the pool. Flags and deltas are updated before modifiers are reapplied, so
        /// the modifiers use the new totals. The profile is then saved, and the animation, sounds
        /// and notification follow.
        /// </summary>
        public static void TriggerSecretCardUnlock(string cardId)
        {
            if (string.IsNullOrEmpty(cardId) || IsCardAlreadyOwned(cardId))
            {
                return;
            }

            CardDefinition secretCard = FindCardById(cardId);
            if (secretCard == null)
            {
                return;
            }

            ActivePerks.Add(secretCard);

            if (cardId == "praise_the_gods")
            {
                HasPraiseTheGods = true;
            }
            else if (cardId == "power_rings")
            {
                HasPowerRings = true;
                // Raises the ring count to at least 10 without lowering it. A count of 3 becomes
                // 10, and 14 stays 14.
                heldPowerRingsCount = UnityEngine.Mathf.Max(10, heldPowerRingsCount);
            }

            RecomputeDeltas();

            // Re-apply modifiers instantly
            if (mpInstance != null)
            {
                mpInstance.ApplyRoguelikeModifiers();
            }

            // Saved before the visual effects so the unlock persists even if the effects throw.
            SaveCurrentProfile();

            // Card id and a 3.8-second timer for the unlock animation state.
            secretUnlockCardId = cardId;
            sunUnlockAnimTimer = 3.8f;

            // Slam sound + legendary flip
            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 0.9f);
            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLegendaryFlipClip(), 0.95f);
            if (cardId == "power_rings")
            {
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPowerRingChimeClip(), 0.9f);
            }

            ShowNotification(string.Format("* SECRET CARD UNLOCKED: {0}! *", secretCard.Title.ToUpper()));
        }

        /// <summary>
        /// Adds a bonus on top of what the sale paid: max(1, round(diff × TotalSellValueDelta)).
        /// Example: snapshot 200, Money 300 after the sale and delta 0.25 give a diff of 100 and a
        /// bonus of 25. A delta of 0.001 or less, or no gain, gives nothing. finally resets the
        /// snapshot so a postfix without a matching prefix does nothing.
        /// </summary>
        public static void MoneySellItemPostfix()
        {
            try
            {
                if (preSellMoneySnapshot >= 0 && TotalSellValueDelta > 0.001f)
                {
                    int diff = MoneyManager.Money - preSellMoneySnapshot;
                    if (diff > 0)
                    {
                        int bonus = Mathf.Max(1, Mathf.RoundToInt(diff * TotalSellValueDelta));
                        AddLocalPlayerOnlyMoney(bonus);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                preSellMoneySnapshot = -1;
            }
        }

        /// <summary>
        /// Fills the card pool lazily on first use. It then returns the first non-null card with a
        /// matching id, or null.
        /// </summary>
        private static CardDefinition FindCardById(string cardId)
        {
            if (string.IsNullOrEmpty(cardId))
            {
                return null;
            }

            if (allCards.Count == 0)
            {
                InitializeCardPool();
            }

            for (int i = 0; i < allCards.Count; i++)
            {
                if (allCards[i] != null && allCards[i].Id == cardId)
                {
                    return allCards[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a loaded type named Steamworks.SteamUser that has a public static GetSteamID,
        /// calls it and reads the public m_SteamID field. It returns 0 when the type, the ID or the
        /// field is missing, or when any step throws.
        /// </summary>
        private static ulong GetLocalSteamId64()
        {
            try
            {
                Type steamUserType = null;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    steamUserType = asm.GetType("Steamworks.SteamUser");
                    if (steamUserType != null && steamUserType.GetMethod("GetSteamID", BindingFlags.Public | BindingFlags.Static) != null)
                    {
                        break;
                    }
                    steamUserType = null;
                }

                if (steamUserType == null)
                {
                    return 0UL;
                }

                MethodInfo getSteamIdMethod = steamUserType.GetMethod("GetSteamID", BindingFlags.Public | BindingFlags.Static);
                object steamIdObj = getSteamIdMethod.Invoke(null, null);
                if (steamIdObj == null)
                {
                    return 0UL;
                }

                FieldInfo steamIdField = steamIdObj.GetType().GetField("m_SteamID", BindingFlags.Public | BindingFlags.Instance);
                if (steamIdField != null)
                {
                    return Convert.ToUInt64(steamIdField.GetValue(steamIdObj));
                }
            }
            catch
            {
            }

            return 0UL;
        }

        /// <summary>
        /// Resolves the developer check once per session. While the Steam ID reads as 0 it returns
        /// false and waits at least 2 seconds before trying again. Example: a failure at t=1 blocks
        /// retries until t=3. After a successful read the result is fixed and logged.
        /// </summary>
        public static bool IsDeveloperAccount()
        {
            if (devCheckResolved)
            {
                return devAllowed;
            }

            if (UnityEngine.Time.unscaledTime < devCheckRetryTime)
            {
                return false;
            }

            ulong sid = GetLocalSteamId64();
            if (sid == 0UL)
            {
                devCheckRetryTime = UnityEngine.Time.unscaledTime + 2.0f;
                return false;
            }

            int idx = System.Array.IndexOf(DEV_STEAM_IDS, sid);
            devAllowed = (idx >= 0);
            devCheckResolved = true;
            UnityEngine.Debug.Log("[HowToFishRoguelike] Developer access check: SteamID=" + sid + "allowed=" + devAllowed.ToString());
            return devAllowed;
        }


        /// <summary>
        /// Exactly these two gun ids count as meteor-only.
        /// </summary>
        public static bool IsMeteorOnlyGun(string id)
        {
            return id == "raygun" || id == "needler";
        }

        /// <summary>
        /// Linear search over CustomGuns that returns the first matching id, or null.
        /// </summary>
        public static CustomGunDef GetCustomGunDef(string id)
        {
            for (int i = 0; i < CustomGuns.Length; i++)
            {
                if (CustomGuns[i].Id == id)
                {
                    return CustomGuns[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Cache filled on the first GetHighResFireFrames call and reused afterwards.
        /// </summary>
        static Texture2D[] highResFireFrames = null;
        /// <summary>
        /// Applies damage while the nest is active, the root exists and HP is above zero. A local
        /// hit on the head is scaled by 1.5 and rounded. A remote hit applies the value as
        /// received, because the sender broadcasts its already-scaled damage. Examples: a local
        /// head hit of 10 deals 15, and a remote 15 deals 15. Both are at least 1.
        /// </summary>
        private static void DamageLeviathan(int dmg, Vector3 hitPos, bool isHead = false, bool fromRemote = false)
        {
            if (!isLeviathanNestActive || leviathanBossRoot == null || leviathanHp <= 0)
            {
                return;
            }

            int appliedDmg = fromRemote
                ? UnityEngine.Mathf.Max(1, dmg)
                : UnityEngine.Mathf.Max(1, isHead ? UnityEngine.Mathf.RoundToInt(dmg * 1.5f) : dmg);
            // HP is floored at zero, so the kill test and the early-return guard both see exactly
            // 0.
            leviathanHp = UnityEngine.Mathf.Max(0, leviathanHp - appliedDmg);
            bool killedLeviathan = (leviathanHp <= 0);

            // Only local hits are broadcast, so a received hit is not echoed back. Payload bits
            // 0–15 carry the damage clamped to 1..65535, bit 16 the kill flag, and bits 17 up the
            // shooter id masked to 15 bits. Example: damage 15, no kill and id 3 give 15 | (3 <<
            // 17) = 393231.
            if (!fromRemote && IsMultiplayerConnected())
            {
                int shooterObjId = Player.LocalPlayer != null ? (Player.LocalPlayer.ObjectId & 0x7FFF) : 0;
                int levPayload = (UnityEngine.Mathf.Clamp(appliedDmg, 1, 0xFFFF) & 0xFFFF)
                               | (killedLeviathan ? (1 << 16) : 0)
                               | (shooterObjId << 17);
                BroadcastWorldEventState(13, hitPos, levPayload);
            }

            // Damage numbers are shown only for local hits, and a head hit or a killing blow uses
            // the emphasised style.
            if (!fromRemote && !SuppressNormalHitsplats)
            {
                try
                {
                    PlayerUI.AddDamageNumber(hitPos + UnityEngine.Vector3.up * 0.4f, appliedDmg, isHead || killedLeviathan);
                }
                catch
                {
                }
            }

            // Six small red cubes burst from the hit point on every hit, whether local or remote.
            for (int hSp = 0; hSp < 6; hSp++)
            {
                Spawn3DFxPart(
                    UnityEngine.PrimitiveType.Cube,
                    hitPos,
                    UnityEngine.Random.rotation,
                    UnityEngine.Vector3.one * 0.14f,
                    new UnityEngine.Color(0.95f, 0.16f, 0.22f),
                    0.45f,
                    UnityEngine.Random.onUnitSphere * 4.5f,
                    false
                );
            }

            // Only the local hit registers the kill. The sound, debris, cleanup and the reward
            // below run for remote kills too.
            if (leviathanHp <= 0)
            {
                UnityEngine.Vector3 popPos = leviathanBossRoot.transform.position;
                if (!fromRemote)
                {
                    RegisterLocalKill(0, popPos, "Sea Leviathan");
                }

                // Whale death sound
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLeviathanRoarClip(), 0.25f);

                // 28 larger cubes whose colour alternates with the index parity.
                for (int bPop = 0; bPop < 28; bPop++)
                {
                    Spawn3DFxPart(
                        UnityEngine.PrimitiveType.Cube,
                        popPos,
                        UnityEngine.Random.rotation,
                        UnityEngine.Vector3.one * 0.34f,
                        bPop % 2 == 0 ? new UnityEngine.Color(0.22f, 0.92f, 1f) : new UnityEngine.Color(0.95f, 0.18f, 0.28f),
                        0.95f,
                        UnityEngine.Random.onUnitSphere * 9.5f,
                        false
                    );
                }

                // With the root destroyed and null, and HP at 0, later calls return at the guard
                // at the top.
                UnityEngine.Object.Destroy(leviathanBossRoot);
                leviathanBossRoot = null;

                // Clean up the spine link GameObjects
                for (int si = 0; si < leviathanSpineSegs.Count; si++)
                {
                    if (leviathanSpineSegs[si] != null)
                    {
                        UnityEngine.Object.Destroy(leviathanSpineSegs[si].gameObject);
                    }
                }
                // Destroys each segment's object, then empties the list and drops the arm and jaw
                // references so nothing keeps pointing at destroyed objects.
                leviathanSpineSegs.Clear();
                leviathanArmL = null;
                leviathanArmR = null;
                leviathanJawLower = null;

                // Kill reward
                GunTokens++;
                // Each client that runs the local kill path gets this reward once: through
                // MoneyManager for a solo host, else as this player's local bonus.
                AddLocalPlayerOnlyMoney(350);

                // Persists the token and money right after they are granted.
                SaveCurrentProfile();
                ShowNotification("SEA LEVIATHAN SLAIN! (+1 Gun Token & +$350 Bonus!)");
            }
        }

        // ── HOMING TARGETING ──
        public static Transform FindBestHomingTarget(Vector3 origin, Vector3 forward, float maxRange, float maxAngle, bool scoreByDistance = false)
        {
            // Scans live creatures, then registered world props, with the same filters: a distance
            // from 0.75 to maxRange and an angle strictly below maxAngle. The score is the angle,
            // or the distance when scoreByDistance is true, and the lowest strictly wins, so an
            // earlier candidate keeps ties. Example: creatures at 10° and 5° give the 5° one.
            // Returns null when none qualifies.
            Transform bestTarg = null;
            // In angle mode the start value equals the angle limit. In distance mode, 99999 means
            // nothing farther can win.
            float bestScore = scoreByDistance ? 99999f : maxAngle;

            // 1. Scan Physical Creatures
            Creature[] creatures = UnityEngine.Object.FindObjectsOfType<Creature>();
            for (int i = 0; i < creatures.Length; i++)
            {
                Creature cr = creatures[i];
                if (cr == null || cr.IsDead || !cr.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Vector3 targetCenter = GetHomingAimCenter(cr.transform);
                Vector3 toTarg = targetCenter - origin;
                float dist = toTarg.magnitude;
                if (dist < 0.75f || dist > maxRange)
                {
                    continue;
                }

                float angle = UnityEngine.Vector3.Angle(forward, toTarg.normalized);
                if (angle >= maxAngle)
                {
                    continue;
                }

                float score = scoreByDistance ? dist : angle;
                if (score < bestScore)
                {
                    bestScore = score;
                    bestTarg = cr.transform;
                }
            }

            // 2. Scan Trophy & Blueprint World Props (Safely Iterate in Reverse to Clean up Destroyed Refs)
            for (int k = RoguelikePlugin.ReelboundTargetable.ActiveTargets.Count - 1; k >= 0; k--)
            {
                // Walking the list backwards lets RemoveAt drop destroyed entries without skipping
                // the next one.
                Transform item = RoguelikePlugin.ReelboundTargetable.ActiveTargets[k];
                if (item == null)
                {
                    RoguelikePlugin.ReelboundTargetable.ActiveTargets.RemoveAt(k);
                    continue;
                }

                if (!item.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Vector3 targetCenter = GetHomingAimCenter(item);
                Vector3 toTarg = targetCenter - origin;
                float dist = toTarg.magnitude;
                if (dist < 0.75f || dist > maxRange)
                {
                    continue;
                }

                float angle = UnityEngine.Vector3.Angle(forward, toTarg.normalized);
                if (angle >= maxAngle)
                {
                    continue;
                }

                float score = scoreByDistance ? dist : angle;
                if (score < bestScore)
                {
                    bestScore = score;
                    bestTarg = item;
                }
            }

            return bestTarg;
        }

        /// <summary>
        /// Aims at the centre of an enabled collider found on the target or, if it has none, on a
        /// child. A disabled collider on the target itself stops the child search. Without a usable
        /// collider, creatures get 0.35 units of lift and other targets their pivot. A null target
        /// yields the origin.
        /// </summary>
        public static Vector3 GetHomingAimCenter(Transform target)
        {
            if (target == null)
            {
                return UnityEngine.Vector3.zero;
            }

            Collider ownCol = target.GetComponent<Collider>();
            if (ownCol == null)
            {
                ownCol = target.GetComponentInChildren<Collider>();
            }

            if (ownCol != null && ownCol.enabled)
            {
                return ownCol.bounds.center;
            }

            Creature cr = target.GetComponent<Creature>();
            if (cr != null)
            {
                return target.position + UnityEngine.Vector3.up * 0.35f;
            }

            return target.position;
        }

        /// <summary>
        /// Builds 8 fire frames of 128×128 RGBA once and caches them. Each frame shifts the
        /// vertical phase by 1/8 of a cycle, so frame 8 would equal frame 0 and the sequence loops.
        /// </summary>
        private static Texture2D[] GetHighResFireFrames()
        {
            if (highResFireFrames != null)
            {
                return highResFireFrames;
            }

            int frameCount = 8;
            int w0 = 128;
            int h0 = 128;

            highResFireFrames = new Texture2D[frameCount];
            for (int f = 0; f < frameCount; f++)
            {
                float frameOffset = (float)f / (float)frameCount;
                UnityEngine.Color32[] pixels = new UnityEngine.Color32[w0 * h0];

                for (int h = 0; h < h0; h++)
                {
                    // Runs from 0 on the first row to 1 on the last. SetPixels32 starts at the
                    // bottom row, so the flames rise toward the top.
                    float vT = (float)h / (float)(h0 - 1);

                    // Vertical noise phase, rolled per frame
                    float noiseYPhase = (vT - frameOffset) * UnityEngine.Mathf.PI * 2.0f;
                    // Samples the noise on a circle of radius 1.15 centred at 5. Phase steps of a
                    // whole cycle return to the same point, which keeps the animation seamless.
                    float eCY = UnityEngine.Mathf.Cos(noiseYPhase) * 1.15f + 5.0f;
                    float eSY = UnityEngine.Mathf.Sin(noiseYPhase) * 1.15f + 5.0f;

                    for (int wl = 0; wl < w0; wl++)
                    {
                        float uT = (float)wl / (float)(w0 - 1);

                        // Radial horizontal noise sine/cosine path to keep seamless wrap side-by-side
                        float noiseXPhase = uT * UnityEngine.Mathf.PI * 2.0f;
                        float eCX = UnityEngine.Mathf.Cos(noiseXPhase) * 1.35f + 4.0f;
                        float eSX = UnityEngine.Mathf.Sin(noiseXPhase) * 1.35f + 4.0f;

                        // Layered Perlin noise with domain warping
                        float nX = UnityEngine.Mathf.PerlinNoise((eCX * 1.5f) + (eSY * 0.45f), (eCY * 1.5f) + (vT * 2.2f));
                        float nX2 = UnityEngine.Mathf.PerlinNoise((eSX * 3.1f) + 11.3f, (eSY * 3.1f) + (vT * 4.5f) + 2.1f);
                        float nX4 = UnityEngine.Mathf.PerlinNoise((eCX * 6.4f) + 23.7f, (eCY * 6.4f) + (vT * 8.2f) + 5.4f);

                        // The weights add up to 1.0, so the combined noise stays within the 0..1
                        // range that Perlin noise returns.
                        float combinedT = (nX * 0.52f) + (nX2 * 0.32f) + (nX4 * 0.16f);

                        // Dynamic flame cut-off envelope: wide center columns punching upwards
                        float distFromCenterU = UnityEngine.Mathf.Clamp01(uT);
                        // sin(πu) is 0 at both edges and 1 at the centre, and the 0.3 power widens
                        // the middle. Example: u=0.1 gives sin 0.309, raised to about 0.70.
                        float arcEnvelope = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(distFromCenterU * UnityEngine.Mathf.PI), 0.3f);

                        // Fades with height. With noise at 0.44, the value is 1.12 at the bottom,
                        // 0.5 halfway and about 0.004 at vT 0.9.
                        float structuralTerm = UnityEngine.Mathf.Clamp01(1.12f - (vT * 1.24f) + ((combinedT - 0.44f) * 1.05f));
                        float alphaCrush = UnityEngine.Mathf.Clamp01(structuralTerm * arcEnvelope * 1.55f);
                        // Alpha is 0 below 0.16, 1 above 0.74, and eases smoothly in between.
                        float alphaSmooth = UnityEngine.Mathf.SmoothStep(0.16f, 0.74f, alphaCrush);

                        // Color ramp (deep red -> molten orange -> golden yellow -> white)
                        float temperature = UnityEngine.Mathf.Clamp01((alphaCrush * (1.18f - (vT * 0.58f))) + (nX2 - 0.5f) * 0.26f);
                        UnityEngine.Color colorPixel;
                        if (temperature > 0.76f)
                        {
                            colorPixel = UnityEngine.Color.Lerp(new UnityEngine.Color(1.0f, 0.90f, 0.30f, 1.0f), new UnityEngine.Color(1.0f, 0.99f, 0.88f, 1.0f), (temperature - 0.76f) / 0.24f);
                        }
                        else if (temperature > 0.44f)
                        {
                            colorPixel = UnityEngine.Color.Lerp(new UnityEngine.Color(1.0f, 0.34f, 0.02f, 1.0f), new UnityEngine.Color(1.0f, 0.88f, 0.24f, 1.0f), (temperature - 0.44f) / 0.32f);
                        }
                        else
                        {
                            colorPixel = UnityEngine.Color.Lerp(new UnityEngine.Color(0.58f, 0.04f, 0.01f, 1.0f), new UnityEngine.Color(1.0f, 0.34f, 0.02f, 1.0f), temperature / 0.44f);
                        }

                        // Row-major index: row h starts at h × 128.
                        pixels[(h * w0) + wl] = new UnityEngine.Color32(
                            (byte)UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(colorPixel.r * 255f), 0, 255),
                            (byte)UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(colorPixel.g * 255f), 0, 255),
                            (byte)UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(colorPixel.b * 255f), 0, 255),
                            (byte)UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(alphaSmooth * 255f), 0, 255)
                        );
                    }
                }

                // No mipmaps, bilinear filtering and clamped edges, so the texture does not repeat
                // when sampled near its borders.
                Texture2D tex = new Texture2D(w0, h0, UnityEngine.TextureFormat.RGBA32, false);
                tex.filterMode = UnityEngine.FilterMode.Bilinear;
                tex.wrapMode = UnityEngine.TextureWrapMode.Clamp;
                tex.SetPixels32(pixels);
                tex.Apply();
                highResFireFrames[f] = tex;
            }

            return highResFireFrames;
        }


        // ── DATA MODELS ──
        private static List<CardDefinition> allCards = new List<CardDefinition>();
        /// <summary>
        /// Alias that reports the top menu's open state.
        /// </summary>
        public static bool IsDraftOpen { get { return IsTopMenuOpen; } }

        // Purchased custom guns

        // Cumulative card deltas
        public static float TotalSellValueDelta = 0f;

        // ── SECRET UNLOCK VISUAL STATE ──
        private static float sunUnlockAnimTimer = 0.0f;
        // ── MULTIPLAYER BOSSES & WORLD EVENT CORE ──

        // ── SEA LEVIATHAN BOSS ──
        private static Transform leviathanArmL = null;
        /// <summary>
        /// Right arm, next to the left arm above. Both are cleared when the Leviathan dies.
        /// </summary>
        private static Transform leviathanArmR = null;
        /// <summary>
        /// Lower jaw transform, cleared on the Leviathan's death together with the arms.
        /// </summary>
        private static Transform leviathanJawLower = null;
        /// <summary>
        /// Raised to at least 10 when power_rings is unlocked.
        /// </summary>
        private static int heldPowerRingsCount = 0;

    }
}

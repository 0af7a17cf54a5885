/*
 * Runs a roguelite perk draft on top of fishing. TrackFishingActivity and RegisterFishCatch count
 * catches toward tiers, each tier grants a perk point, and a point is spent by picking one of
 * three cards that RollDraftCards writes into CurrentDraft. Static state links the steps:
 * CurrentDraft, CardRevealed, the per-slot animation arrays, PerkPoints, RerollsRemaining and
 * ActivePerks. HandleCardClick reveals a hidden card (Epic and above start a pre-flip timer
 * instead) and selects a revealed one. The same code colors rarity tags in chat text, reads key
 * presses from either input system and builds cached UI textures.
 */
using UnityEngine;
using BepInEx;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using FishNet.Connection;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Reads the ChatManager's non-public _messageText by reflection and wraps each bracketed
        /// rarity tag in a TMP color tag. The result is kept in lastPatchedChatText, so an
        /// unchanged text is not scanned again on the next call. Any exception is swallowed and
        /// leaves the text as it was.
        /// </summary>
        private static void PatchChatTierColors()
        {
            try
            {
                // FindObjectOfType searches the whole scene, so the manager is looked up only
                // while the cache is empty.
                if (cachedChatMgr == null)
                {
                    cachedChatMgr = UnityEngine.Object.FindObjectOfType<ChatManager>();
                }

                ChatManager chatMgr = cachedChatMgr;
                if (chatMgr == null) return;

                FieldInfo fTxtField = typeof(ChatManager).GetField("_messageText", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (fTxtField == null) return;

                TextMeshProUGUI msgText = fTxtField.GetValue(chatMgr) as TextMeshProUGUI;
                if (msgText == null) return;

                string currentText = msgText.text;
                // The text is compared with what this method wrote last time. An unchanged chat
                // box costs one string compare.
                if (string.IsNullOrEmpty(currentText) || currentText == lastPatchedChatText) return;

                // tags and hexColors are parallel arrays indexed by t, so their order and length
                // must match: [RARE] is third in both and gets #2EADFA.
                string[] tags = new string[] { "[COMMON]", "[UNCOMMON]", "[RARE]", "[EPIC]", "[LEGENDARY]" };
                string[] hexColors = new string[] { "#B8C2D1", "#3DD66B", "#2EADFA", "#C761FA", "#FFC729" };

                // Inside a noparse span TMP would print the color tag literally. The replacement
                // therefore closes the span before the colored tag and reopens it after.
                bool isNameFiltered = currentText.Contains("<noparse>");
                string newText = currentText;

                for (int t = 0; t < tags.Length; t++)
                {
                    string tag = tags[t];
                    string hex = hexColors[t];
                    string replacement = isNameFiltered
                        ? "</noparse><color=" + hex + ">" + tag + "</color><noparse>"
                        : "<color=" + hex + ">" + tag + "</color>";

                    int searchIdx = 0;
                    while ((searchIdx = newText.IndexOf(tag, searchIdx, StringComparison.Ordinal)) >= 0)
                    {
                        // A tag directly after '>' counts as already colored and is skipped. For
                        // example, "<color=#3DD66B>[UNCOMMON]" is left as is, while "x [UNCOMMON]"
                        // gets wrapped.
                        bool alreadyColored = (searchIdx > 0 && newText[searchIdx - 1] == '>');
                        if (alreadyColored)
                        {
                            searchIdx += tag.Length;
                            continue;
                        }
                        newText = newText.Substring(0, searchIdx) + replacement + newText.Substring(searchIdx + tag.Length);
                        // Searching resumes after the inserted text, so the tag inside the
                        // replacement is not found and wrapped again.
                        searchIdx += replacement.Length;
                    }
                }

                if (newText != currentText)
                {
                    msgText.text = newText;
                }
                // Stores the text as read back from the component after the write, which is what
                // the next call will compare against.
                lastPatchedChatText = msgText.text;
            }
            catch { }
        }

        /// <summary>
        /// Reports whether the first legacy InputField found in the scene has focus. Fields of
        /// other types are not checked. A missing field or any exception gives false.
        /// </summary>
        private bool IsPlayerTypingInChat()
        {
            try
            {
                InputField active = UnityEngine.Object.FindObjectOfType<InputField>();
                if (active != null && active.isFocused)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A key counts as pressed if either the new Input System or the legacy Input class reports
        /// it this frame. Each backend has its own try block, so a throwing backend does not stop
        /// the other from being checked.
        /// </summary>
        private bool CheckKeyDown(Key newKey, KeyCode legacyKey)
        {
            try
            {
                if (Keyboard.current != null)
                {
                    var btn = Keyboard.current[newKey];
                    if (btn != null && btn.wasPressedThisFrame) return true;
                }
            }
            catch { }

            try
            {
                return Input.GetKeyDown(legacyKey);
            }
            catch { return false; }
        }

        // ==========================================
        // --- ROGUELITE DRAFT DECK ---
        // ==========================================
        public static void ToggleTopCardMenu()
        {
            // Particles are cleared on both open and close. Cards are rolled only when slot 0 is
            // empty, so closing and reopening shows the same draft.
            borderParticles.Clear();
            IsTopMenuOpen = !IsTopMenuOpen;
            // Slot 0 being null means no draft yet. It is also null when the pool had no eligible
            // card, and then every open tries a roll again.
            if (IsTopMenuOpen && CurrentDraft[0] == null)
            {
                RollDraftCards();
            }
        }

        /// <summary>
        /// Unlike the toggle, this only opens the menu and leaves borderParticles alone.
        /// </summary>
        public static void OpenCardDraft()
        {
            IsTopMenuOpen = true;
            if (CurrentDraft[0] == null)
            {
                RollDraftCards();
            }
        }

        /// <summary>
        /// Grants a tier and a point by hand. It discards any partial fish progress and always
        /// replaces the current draft with a fresh roll.
        /// </summary>
        public static void TriggerDebugTierUnlock()
        {
            FishTowardCurrentTier = 0;
            CurrentUnlockTier++;
            PerkPoints++;
            RollDraftCards();
            IsTopMenuOpen = true;
        }

        public static void ExecuteReroll()
        {
            // The reroll is spent from this draft's count, which is put back after RollDraftCards
            // so its top-up to the per-draft floor applies only to a new draft.
            if (RerollsRemaining <= 0) return;
            int rerollsLeft = RerollsRemaining - 1;
            RollDraftCards();
            RerollsRemaining = rerollsLeft;
        }

        /// <summary>
        /// Picks a rarity from a roll in 0 to 100 against cumulative thresholds. Normally that is
        /// Legendary 1%, Epic 5%, Rare 12%, Uncommon 30% and Common 52%. With HasFaustianBargain
        /// the odds become 5%, 5%, 14%, 28% and 48%.
        /// </summary>
        private static CardRarity RollWeightedRarity()
        {
            float roll = UnityEngine.Random.Range(0f, 100f);
            float legendaryThreshold = HasFaustianBargain ? 5.0f : 1.0f;
            float epicThreshold = HasFaustianBargain ? 10.0f : 6.0f;
            float rareThreshold = HasFaustianBargain ? 24.0f : 18.0f;
            float uncommonThreshold = HasFaustianBargain ? 52.0f : 48.0f;

            if (roll < legendaryThreshold) return CardRarity.Legendary;
            else if (roll < epicThreshold) return CardRarity.Epic;
            else if (roll < rareThreshold) return CardRarity.Rare;
            else if (roll < uncommonThreshold) return CardRarity.Uncommon;
            else return CardRarity.Common;
        }

        /// <summary>
        /// A card counts as owned if it is a permanent prestige id or is in ActivePerks. Stackable
        /// cards never count as owned, and an empty id never does.
        /// </summary>
        private static bool IsCardAlreadyOwned(string cardId)
        {
            if (string.IsNullOrEmpty(cardId)) return false;

            // If FindCardById returns null, the card is treated as non-stackable and the ownership
            // checks still apply.
            CardDefinition cardDef = FindCardById(cardId);
            if (cardDef != null && cardDef.IsStackable)
            {
                return false; // Always allow rolling stackable cards repeatedly
            }

            if (PermanentPrestigeCardIds.Contains(cardId)) return true;
            for (int i = 0; i < ActivePerks.Count; i++)
            {
                if (ActivePerks[i] != null && ActivePerks[i].Id == cardId) return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the list of eligible cards of the target rarity and picks one at random. If none
        /// are eligible, it widens to every eligible card of any rarity, picked evenly, so the
        /// rarity with the most cards is the most likely. Returns null only when nothing at all
        /// qualifies.
        /// </summary>
        private static CardDefinition GetCardByRarity(CardRarity targetRarity, bool weaponUnlocked, List<string> excludedIds)
        {
            List<CardDefinition> pool = new List<CardDefinition>();
            for (int i = 0; i < allCards.Count; i++)
            {
                CardDefinition c = allCards[i];
                if (c == null || c.Rarity != targetRarity) continue;
                // These two ids are never offered by the draft at any rarity.
                if (c.Id == "praise_the_gods" || c.Id == "power_rings") continue;
                if (c.RequiresWeapon && !weaponUnlocked) continue;
                // Mana cards need at least one spell weapon unlocked. This is checked for each
                // candidate card, not once per call.
                if (c.RequiresMana && !HasAnySpellWeaponUnlocked()) continue;
                if (IsCardAlreadyOwned(c.Id)) continue;
                if (excludedIds != null && excludedIds.Contains(c.Id)) continue;
                pool.Add(c);
            }

            // Fallback if no cards left at this rarity, pick ANY eligible card
            if (pool.Count == 0)
            {
                for (int i = 0; i < allCards.Count; i++)
                {
                    CardDefinition c = allCards[i];
                    if (c == null) continue;
                    if (c.Id == "praise_the_gods" || c.Id == "power_rings") continue;
                    if (c.RequiresWeapon && !weaponUnlocked) continue;
                    if (c.RequiresMana && !HasAnySpellWeaponUnlocked()) continue;
                    if (IsCardAlreadyOwned(c.Id)) continue;
                    if (excludedIds != null && excludedIds.Contains(c.Id)) continue;
                    pool.Add(c);
                }
            }
            // A null return leaves an empty draft slot that clicks ignore.
            if (pool.Count == 0) return null;
            return pool[UnityEngine.Random.Range(0, pool.Count)];
        }

        /// <summary>
        /// Rolls three cards that must differ from one another and from owned non-stackable perks,
        /// then resets each slot's flip and entry animation state. It also raises RerollsRemaining
        /// to the per-draft floor of 1 + BonusRerollsPerDraft.
        /// </summary>
        public static void RollDraftCards()
        {
            if (allCards.Count == 0) InitializeCardPool();
            // A new draft starts with at least the per-draft floor and the count is never lowered,
            // so extra rerolls granted by cards carry over. ExecuteReroll puts its count back after.
            if (RerollsRemaining < (1 + BonusRerollsPerDraft)) { RerollsRemaining = 1 + BonusRerollsPerDraft; }

            bool weaponUnlocked = IsWeaponUnlockedForPlayer();
            List<string> draftedIds = new List<string>();

            // Once Twin Titans is unlocked for the lobby, it is kept out of every draft.
            if (LobbyTwinTitansUnlocked) draftedIds.Add("twin_titans");
            for (int i = 0; i < ActivePerks.Count; i++)
            {
                if (ActivePerks[i] != null && !ActivePerks[i].IsStackable) draftedIds.Add(ActivePerks[i].Id);
            }

            for (int i = 0; i < 3; i++)
            {
                CardRarity rarity = RollWeightedRarity();
                CardDefinition pick = GetCardByRarity(rarity, weaponUnlocked, draftedIds);
                CurrentDraft[i] = pick;
                // Each pick joins the exclusion list, stackable ones included, so the same card
                // cannot fill two slots of one draft.
                if (pick != null) draftedIds.Add(pick.Id);

                // Each slot starts hidden and face-down at 180 degrees. Its entry timer is 0.075
                // lower than the slot before it: 0, -0.075, -0.15.
                CardRevealed[i] = false;
                cardStartDegrees[i] = 180f;
                cardSpinTimer[i] = 1.0f;
                cardSpinDuration[i] = 0.52f;
                cardHoverAnim[i] = 0f;
                cardEntryTimer[i] = -i * 0.075f;
            }
        }

        /// <summary>
        /// Requires a perk point even to reveal a card. A hidden card is flipped or charged, and a
        /// revealed card is selected. Indexes outside 0 to 2 and empty slots are ignored.
        /// </summary>
        public static void HandleCardClick(int index)
        {
            if (index < 0 || index >= 3) return;
            if (CurrentDraft[index] == null) return;
            if (PerkPoints <= 0)
            {
                ShowNotification("No Perk Points! Catch fish to earn a draft!");
                return;
            }
            if (!CardRevealed[index])
            {
                // Two-phase card flip: if Epic or Legendary, trigger charge-up hold
                if (cardPreFlipTimer[index] < 0f)
                {
                    // No charge active, trigger it
                    if (CurrentDraft[index].Rarity >= CardRarity.Epic)
                    {
                        // A negative cardPreFlipTimer means no charge is running. Setting it to 0
                        // starts one, and clicks during the charge do nothing here.
                        cardPreFlipTimer[index] = 0f;
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardChargeClip(), 0.85f);
                    }
                    else
                    {
                        // Common to Rare cards skip the charge and flip at once.
                        RevealCard(index);
                    }
                }
            }
            else
            {
                SelectCard(index);
            }
        }

        /// <summary>
        /// Flipping is one-way: a second call on a revealed slot returns early. The reset spin
        /// timer starts the flip animation from 180 degrees.
        /// </summary>
        public static void RevealCard(int index)
        {
            if (index < 0 || index >= 3) return;
            if (CardRevealed[index]) return;
            CardRevealed[index] = true;
            cardStartDegrees[index] = 180f;
            cardSpinTimer[index] = 0f;
            if (CurrentDraft[index] != null && CurrentDraft[index].Rarity == CardRarity.Legendary)
            {
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLegendaryFlipClip(), 0.92f);
            }
        }

        /// <summary>
        /// Spends one perk point to add the chosen card to ActivePerks and runs that card's one-off
        /// effect. It then recomputes the totals, saves, announces the pick in chat and either
        /// rolls the next draft or closes the menu.
        /// </summary>
        public static void SelectCard(int index)
        {
            if (index < 0 || index >= 3) return;
            CardDefinition pick = CurrentDraft[index];
            if (pick == null) return;
            if (PerkPoints <= 0) return;
            // If the card became owned after the roll, for example as a bonus from another card,
            // the draft is rerolled and no point is spent.
            if (IsCardAlreadyOwned(pick.Id))
            {
                RollDraftCards();
                return;
            }

            // -- APPLY UNIQUE PERK MECHANICS --
            ActivePerks.Add(pick); // Unified add as instances (including stacks!)

            // Spartan Protocol card: instantly unlock on draft
            if (pick.Id == "spartan_protocol" && !UnlockedCustomGuns.Contains("energy_sword"))
            {
                // The sword is unlocked only if it is not already in UnlockedCustomGuns, so
                // picking the card a second time does nothing here.
                UnlockCustomGunAndNotify("energy_sword", "SPARTAN PROTOCOL: Valkyrie Fang Unlocked in Armory!");
            }

            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetBuffUnlockJingleClip(), 0.72f);

            // Special post-purchase mechanics
            if (pick.Id == "chronos_anchor")
            {
                // Raises the per-draft floor for all later drafts and adds one reroll to the
                // current count.
                BonusRerollsPerDraft++;
                RerollsRemaining++; // Give immediate reroll
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.85f);
                ShowNotification("⏳ CHRONOS ANCHOR: +1 Reroll Granted (Now " + RerollsRemaining + " Left)!");
            }
            if (pick.Id == "faustian_bargain")
            {
                // This flag switches RollWeightedRarity to its boosted thresholds for the rest of
                // the run.
                HasFaustianBargain = true;
                RerollsRemaining += 2;
                Player pf = Player.LocalPlayer;
                if (pf != null) SpawnShockwaveRing3D(pf.transform.position + Vector3.up * 0.2f, new Color(0.88f, 0.10f, 0.22f, 0.85f), 3.6f, 0.45f);
                UnityEngine.Debug.Log("[HowToFishRoguelike] Faustian Bargain activated! Legendary drop rate permanently boosted to 5%!");
            }
            else if (pick.Id == "twin_titans")
            {
                BroadcastLobbyTwinTitansUnlock();
                ShowNotification("TWIN TITANS UNLOCKED LOBBY-WIDE! Bosses now spawn in PAIRS (+1 Gun Token per Boss Kill)!");
            }
            else if (pick.Id == "aegis_soulbound")
            {
                // Resetting HasUsedSoulboundRevive makes the revive available again, even if an
                // earlier copy used it.
                HasSoulboundAegis = true;
                HasUsedSoulboundRevive = false;
                UnityEngine.Debug.Log("[HowToFishRoguelike] Aegis of the Soulbound activated! Gear preserved on death!");
            }
            else if (pick.Id == "alchemists_spark")
            {
                // The bonus lookup passes an empty exclusion list, so it may grant a card shown in
                // the current draft. Contains compares definitions by reference, so a stackable
                // card already held is not added a second time.
                CardRarity targetRarity = UnityEngine.Random.value > 0.5f ? CardRarity.Uncommon : CardRarity.Rare;
                CardDefinition bonus = GetCardByRarity(targetRarity, IsWeaponUnlockedForPlayer(), new List<string>());
                if (bonus != null && !ActivePerks.Contains(bonus))
                {
                    ActivePerks.Add(bonus);
                    UnityEngine.Debug.Log("[HowToFishRoguelike] Alchemist's Spark Transmuted: Received bonus " + bonus.Title + "!");
                }
            }
            else if (pick.Id == "astral_shard")
            {
                CardRarity targetRarity = UnityEngine.Random.value > 0.5f ? CardRarity.Rare : CardRarity.Epic;
                CardDefinition bonus = GetCardByRarity(targetRarity, IsWeaponUnlockedForPlayer(), new List<string>());
                if (bonus != null && !ActivePerks.Contains(bonus))
                {
                    ActivePerks.Add(bonus);
                    UnityEngine.Debug.Log("[HowToFishRoguelike] Astral Shard Ascended: Received bonus " + bonus.Title + "!");
                }
            }
            else if (pick.Id == "pandoras_mystery_box")
            {
                // About a 20% chance to target Legendary, otherwise Epic. GetCardByRarity's
                // fallback can still return another rarity.
                CardRarity targetRarity = UnityEngine.Random.value > 0.80f ? CardRarity.Legendary : CardRarity.Epic;
                CardDefinition bonus = GetCardByRarity(targetRarity, IsWeaponUnlockedForPlayer(), new List<string>());
                if (bonus != null && !ActivePerks.Contains(bonus))
                {
                    ActivePerks.Add(bonus);
                    UnityEngine.Debug.Log("[HowToFishRoguelike] Pandora's Box Opened: Received bonus " + bonus.Title + "!");
                }
                Player pandPlayer = Player.LocalPlayer;
                if (pandPlayer != null && pandPlayer.Vitals != null && f_health != null)
                {
                    // Lowers the Vitals value behind f_health by 30, never below 5, and reads 100
                    // if the value cannot be read. For example, 100 becomes 70 and 20 becomes 5.
                    int currentMax = Refl.GetInt(pandPlayer.Vitals, f_health, 100);
                    Refl.SetInt(pandPlayer.Vitals, f_health, Mathf.Max(5, currentMax - 30));
                }
            }

            // Totals are recomputed after every perk addition, bonus cards included, and before
            // the save.
            RecomputeDeltas();
            PerkPoints--;
            SaveCurrentProfile();

            UnityEngine.Debug.Log("[HowToFishRoguelike] Selected Perk: " + pick.Title + " (" + pick.RarityLabel + ")! Remaining Points: " + PerkPoints);

            // Broadcast card pick to lobby chat silently
            try
            {
                // The rarity label is sent in brackets, which PatchChatTierColors later colors
                // when the label matches one of its tags.
                if (Server.Instance != null && Player.LocalPlayer != null)
                {
                    string localName = Player.LocalPlayer.SteamName;
                    // Used when the player's Steam name is empty.
                    if (string.IsNullOrEmpty(localName)) localName = "Local Angler";
                    string draftMsg = string.Format("{0} drafted [{1}] {2}!", localName, pick.RarityLabel, pick.Title);
                    Server.Instance.SendChatMessage(draftMsg, (NetworkConnection)null);
                }
            }
            catch { }

            // Closing leaves CurrentDraft filled, so reopening shows the same cards rather than a
            // fresh roll. The next point's draft still starts with the per-draft floor of rerolls.
            if (PerkPoints > 0) RollDraftCards();
            else IsTopMenuOpen = false;
            // Example with a floor of 2: if one reroll was spent and the last point was used, the
            // count of 1 goes back up to 2 before the next draft.
            if (RerollsRemaining < (1 + BonusRerollsPerDraft)) { RerollsRemaining = 1 + BonusRerollsPerDraft; }
        }

        // --- FISHING TRACKING ---
        private void TrackFishingActivity()
        {
            // Counts a fish when it shows up as the held item or as the creature attached to the
            // held rod's bait. The two checks share countedFishObjectIds, so each GameObject
            // instance is counted once, however many calls see it.
            Player player = Player.LocalPlayer;
            if (player == null) return;

            try
            {
                // Check held item swim tracking
                if (player.Holding != null && player.Holding.HeldItem != null)
                {
                    Item held = player.Holding.HeldItem;
                    Creature creature = held as Creature;
                    if (creature != null)
                    {
                        int creatureId = creature.gameObject.GetInstanceID();
                        if (!countedFishObjectIds.Contains(creatureId))
                        {
                            countedFishObjectIds.Add(creatureId);
                            RegisterFishCatch(creature);
                        }
                    }
                }

                // Check reeled-in bobber bait tracking
                FishingRod rod = null;
                // A held creature is never also a rod, so at most one of the two checks finds a
                // fish on a given call.
                if (player.Holding != null && player.Holding.HeldItem != null)
                    rod = player.Holding.HeldItem as FishingRod;
                if (rod != null && rod.Bait != null)
                {
                    // The attached creature is read from a non-public field by reflection.
                    Creature reeledFish = Refl.GetFieldValue(rod.Bait, "_attachedCreature") as Creature;
                    if (reeledFish != null)
                    {
                        int reeledId = reeledFish.gameObject.GetInstanceID();
                        if (!countedFishObjectIds.Contains(reeledId))
                        {
                            countedFishObjectIds.Add(reeledId);
                            RegisterFishCatch(reeledFish);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds one catch, then rolls the hookshot unlock and applies each perk bonus. Money from
        /// all bonuses is collected in bonusMoney and paid once. After that it converts progress
        /// into tiers and perk points and saves.
        /// </summary>
        private void RegisterFishCatch(Creature fish)
        {
            TotalFishCaught++;
            FishTowardCurrentTier++;

            // Sunken Treasure Chest (Weakest Weapon Reward) - Roll chance on Deep Sea (off main island) catch
            if (!UnlockedCustomGuns.Contains("hookshot"))
            {
                Player pPlayer = Player.LocalPlayer;
                if (pPlayer != null)
                {
                    float seaLevel = 0f;
                    float distFromCenter = Vector3.Distance(pPlayer.transform.position, (Island.CurIsland != null ? Island.CurIsland.transform.position : Vector3.zero));
                    // A catch counts as deep sea if the player is more than 28 units from the
                    // island's position, or from the world origin when there is no island, or is
                    // below a height of 2.5.
                    if (distFromCenter > 28f || pPlayer.transform.position.y < seaLevel + 2.5f)
                    {
                        // The roll repeats on every qualifying catch until the hookshot is
                        // unlocked.
                        if (UnityEngine.Random.value < 0.22f) // 22% roll chance per deep sea catch
                        {
                            UnlockCustomGunAndNotify("hookshot", "SUNKEN TREASURE CHEST! Hookshot Unlocked in Armory!");
                        }
                    }
                }
            }

            UnityEngine.Debug.Log("[HowToFishRoguelike] Fish Caught! Run Total: " + TotalFishCaught + " | Tier " + CurrentUnlockTier + " Progress: " + FishTowardCurrentTier + "/" + CurrentTierTargetFish);

            Player player = Player.LocalPlayer;
            int bonusMoney = 0;

            // Shiny Hunter (FishWeight)
            if (fish != null && TotalFishWeightDelta > 0)
            {
                try
                {
                    if (f_fishWeight != null)
                    {
                        // The fish's weight is scaled by 1 + TotalFishWeightDelta, and 5 is used
                        // if the read fails. With a delta of 0.25, a weight of 4 becomes 5, and a
                        // fish worth 10 is valued at the floor of 15, giving 15 × 0.25 = 3.75,
                        // rounded to $4.
                        float massValue = Refl.GetFloat(fish, f_fishWeight, 5f);
                        Refl.SetFloat(fish, f_fishWeight, massValue * (1.0f + TotalFishWeightDelta));
                    }
                    int baseVal = Mathf.Max(15, fish.DefaultWorth);
                    bonusMoney += Mathf.RoundToInt((float)baseVal * TotalFishWeightDelta);
                }
                catch { }
            }

            // Lifesteal On Catch
            if (player != null && player.Vitals != null && TotalHealOnCatch > 0)
            {
                int currentHp = player.Vitals.Health;
                int maxHp = GetPlayerMaxHp(player.Vitals);
                // Only the part of the heal that fits under max HP is added to HealOnCatchTotal.
                // With a heal of 10 at 95 of 100 HP, 5 is recorded, but the full 10 is passed to
                // HealPlayerVitals.
                int healAmtReal = Mathf.Min(TotalHealOnCatch, Mathf.Max(0, maxHp - currentHp));
                HealOnCatchTotal += healAmtReal;
                HealPlayerVitals(player, TotalHealOnCatch);
                for (int h = 0; h < 4; h++)
                {
                    Vector3 healPos = player.transform.position + Vector3.up * 0.8f + UnityEngine.Random.insideUnitSphere * 0.5f;
                    // Four green spheres rise from around the player's chest as a heal effect.
                    Spawn3DFxPart(PrimitiveType.Sphere, healPos, Quaternion.identity, Vector3.one * 0.16f, new Color(0.22f, 0.98f, 0.52f, 0.9f), 0.55f, Vector3.up * UnityEngine.Random.Range(2.5f, 4.5f), false);
                }
            }

            // Literal Sparkling Gold Coins for all hit rewards
            if (TotalGoldOnCatch > 0)
            {
                bonusMoney += TotalGoldOnCatch;
                if (player != null)
                {
                    // Coins appear 1.1 units in front of and 1 unit above the player, and are
                    // skipped when there is no player.
                    Vector3 coinPos = player.transform.position + player.transform.forward * 1.1f + Vector3.up * 1.0f;
                    for (int c = 0; c < 3; c++)
                    {
                        Spawn3DFxPart(PrimitiveType.Cylinder, coinPos, Quaternion.Euler(90f, c * 45f, 0f), new Vector3(0.2f, 0.035f, 0.2f), new Color(1f, 0.84f, 0.18f), 0.55f, new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(3.5f, 5.5f), UnityEngine.Random.Range(-1.5f, 1.5f)), true);
                    }
                }
            }

            // Double Hook Chance (Bonus Fish)
            if (HasDoubleCatch && UnityEngine.Random.value < (0.35f * (float)GetCardEffectMult("twin_cast")))
            {
                int bonusAmt = GetCardEffectMult("twin_cast");
                TotalFishCaught += bonusAmt;
                FishTowardCurrentTier += bonusAmt;
                bonusMoney += 20 * bonusAmt;
                if (player != null)
                {
                    Vector3 fxPos = player.transform.position + player.transform.forward * 1.4f + Vector3.up * 1.2f;
                    Spawn3DFxPart(PrimitiveType.Cube, fxPos, Quaternion.Euler(0f, 0f, 90f), new Vector3(0.18f, 0.36f, 0.14f), new Color(1f, 0.84f, 0.16f), 0.75f, Vector3.up * 5.5f + player.transform.forward * 1.5f, true);
                }
                ShowNotification("DOUBLE HOOK! +" + bonusAmt + " Bonus Fish Progress & +$" + (20 * bonusAmt) + "!");
            }
            // Treasure Magnet (Bonus Money)
            if (HasTreasureMagnet && UnityEngine.Random.value < (0.25f * (float)GetCardEffectMult("treasure_magnet")))
            {
                // The chance is 25% per point of the treasure_magnet multiplier, and the payout is
                // $12 per point.
                int gold = 12 * GetCardEffectMult("treasure_magnet");
                bonusMoney += gold;
                UnityEngine.Camera tCam = GetPlayerCamera();
                Vector3 fxCenter = (tCam != null)
                    ? (tCam.transform.position + tCam.transform.forward * 1.9f - tCam.transform.up * 0.2f)
                    : ((player != null)
                        ? (player.transform.position + player.transform.forward * 1.6f + Vector3.up * 1.3f)
                        : Vector3.zero);
                // A center at the world origin means neither a camera nor a player was found, so
                // the effects and sound are skipped. The money is still added.
                if (fxCenter.sqrMagnitude > 0.1f)
                {
                    for (int c = 0; c < 8; c++)
                    {
                        Spawn3DFxPart(PrimitiveType.Cylinder, fxCenter + UnityEngine.Random.insideUnitSphere * 0.25f, Quaternion.Euler(90f, c * 45f, 0f), new Vector3(0.32f, 0.055f, 0.32f), new Color(1f, 0.88f, 0.22f), 0.95f, new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), UnityEngine.Random.Range(4.5f, 7.5f), UnityEngine.Random.Range(-2.5f, 2.5f)), true);
                    }
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.55f);
                }
                ShowNotification("SUNKEN DOUBLOON! +$" + gold + " Salvage Treasure!");
            }
            // Bonus money is paid only when the local player exists.
            if (bonusMoney > 0 && player != null) AddLocalPlayerOnlyMoney(bonusMoney);

            // Check Tier Up
            while (FishTowardCurrentTier >= CurrentTierTargetFish)
            {
                FishTowardCurrentTier -= CurrentTierTargetFish;
                CurrentUnlockTier++;
                PerkPoints++;
                ShowNotification("* TIER " + CurrentUnlockTier + " UNLOCKED! (+1 Perk Point — " + PerkPoints + " Banked) [F5] *");
            }

            // Every catch is saved, whether or not a tier was reached.
            SaveCurrentProfile();
        }

        private void CreateTextures()
        {
            // Flat 16×16 fills for backgrounds, buttons, badges and progress bars. Each hover
            // texture is a brighter version of its base color.
            hudBgTex = MakeTex(16, 16, new Color(0.06f, 0.09f, 0.15f, 0.94f));
            cardBgTex = MakeTex(16, 16, new Color(0.08f, 0.11f, 0.18f, 0.96f));
            overlayTex = MakeTex(16, 16, new Color(0.04f, 0.06f, 0.10f, 0.96f));
            btnTex = MakeTex(16, 16, new Color(0.12f, 0.42f, 0.75f, 0.92f));
            btnHoverTex = MakeTex(16, 16, new Color(0.18f, 0.58f, 0.95f, 0.98f));
            buffBgTex = MakeTex(16, 16, new Color(0.05f, 0.22f, 0.14f, 0.85f));
            debuffBgTex = MakeTex(16, 16, new Color(0.28f, 0.08f, 0.08f, 0.85f));
            pureBuffBgTex = MakeTex(16, 16, new Color(0.08f, 0.22f, 0.32f, 0.85f));
            goldBadgeTex = MakeTex(16, 16, new Color(0.95f, 0.78f, 0.22f, 0.95f));
            pillTagTex = MakeTex(16, 16, new Color(0.14f, 0.18f, 0.28f, 0.90f));
            progressBarBg = MakeTex(16, 16, new Color(0.10f, 0.14f, 0.22f, 0.90f));
            progressBarFill = MakeTex(16, 16, new Color(0.22f, 0.75f, 0.95f, 0.95f));

            // Modern rounded corners, borders, and inner reflection highlights
            overlayRoundedTex = MakeRoundedPanelTex(256, 160, 18f, new Color(0.06f, 0.09f, 0.16f, 0.97f), new Color(0.03f, 0.05f, 0.09f, 0.98f), new Color(0.25f, 0.76f, 0.98f, 0.55f), 2.0f, new Color(0.18f, 0.52f, 0.88f, 0.16f));
            roundedBtnTex = MakeRoundedPanelTex(160, 44, 10f, new Color(0.14f, 0.44f, 0.78f, 0.95f), new Color(0.08f, 0.28f, 0.54f, 0.95f), new Color(0.45f, 0.82f, 1.0f, 0.65f), 1.5f, new Color(1f, 1f, 1f, 0.12f));
            roundedBtnHoverTex = MakeRoundedPanelTex(160, 44, 10f, new Color(0.22f, 0.60f, 0.98f, 0.98f), new Color(0.12f, 0.38f, 0.72f, 0.98f), new Color(0.85f, 0.96f, 1.0f, 0.95f), 1.5f, new Color(1f, 1f, 1f, 0.22f));

            roundedPillTex = MakeRoundedPanelTex(160, 28, 12f, new Color(0.12f, 0.17f, 0.28f, 0.92f), new Color(0.08f, 0.11f, 0.19f, 0.95f), new Color(0.4f, 0.52f, 0.72f, 0.45f), 1.2f, new Color(1f, 1f, 1f, 0.06f));

            roundedBuffTex = MakeRoundedPanelTex(160, 84, 10f, new Color(0.06f, 0.24f, 0.16f, 0.88f), new Color(0.04f, 0.15f, 0.10f, 0.92f), new Color(0.20f, 0.85f, 0.58f, 0.75f), 1.4f, new Color(0.30f, 0.95f, 0.65f, 0.10f));
            roundedPureBuffTex = MakeRoundedPanelTex(160, 128, 10f, new Color(0.07f, 0.22f, 0.34f, 0.90f), new Color(0.04f, 0.13f, 0.22f, 0.94f), new Color(0.35f, 0.82f, 0.98f, 0.80f), 1.4f, new Color(0.50f, 0.90f, 1.0f, 0.12f));
            roundedDebuffTex = MakeRoundedPanelTex(160, 84, 10f, new Color(0.28f, 0.08f, 0.10f, 0.88f), new Color(0.18f, 0.04f, 0.06f, 0.92f), new Color(0.96f, 0.38f, 0.40f, 0.78f), 1.4f, new Color(1f, 0.45f, 0.45f, 0.10f));
        }

        /// <summary>
        /// Builds each card frame once per rarity and caches it. The color passed in matters only
        /// on the first build, because later calls with any color get the cached texture. The
        /// border is the rarity color moved 32% toward white and made opaque.
        /// </summary>
        private static Texture2D GetCardFrameTex(CardRarity rarity, Color rCol)
        {
            string key = "frame_" + rarity.ToString();
            // Unity compares a destroyed texture as null, so a destroyed cache entry is rebuilt
            // instead of returned.
            if (roundedTexCache.ContainsKey(key) && roundedTexCache[key] != null) return roundedTexCache[key];
            Color borderCol = Color.Lerp(rCol, Color.white, 0.32f);
            borderCol.a = 1.0f;
            Texture2D tex = MakeRoundedPanelTex(240, 336, 16f, new Color(0.09f, 0.13f, 0.22f, 0.98f), new Color(0.05f, 0.07f, 0.13f, 0.99f), borderCol, 3.2f, new Color(rCol.r, rCol.g, rCol.b, 0.40f));
            roundedTexCache[key] = tex;
            return tex;
        }

        /// <summary>
        /// Cached per rarity like the frame. The glow color is the rarity color moved 18% toward
        /// white.
        /// </summary>
        private static Texture2D GetCardGlowTex(CardRarity rarity, Color rCol)
        {
            string key = "glow_" + rarity.ToString();
            if (roundedTexCache.ContainsKey(key) && roundedTexCache[key] != null) return roundedTexCache[key];
            Color glowCol = Color.Lerp(rCol, Color.white, 0.18f);
            Texture2D tex = MakeOuterGlowTex(200, 270, 28f, glowCol);
            roundedTexCache[key] = tex;
            return tex;
        }

        /// <summary>
        /// The card-back glow does not depend on rarity, so a single fixed-key entry serves every
        /// slot.
        /// </summary>
        private static Texture2D GetCardBackGlowTex()
        {
            string key = "glow_back";
            if (roundedTexCache.ContainsKey(key) && roundedTexCache[key] != null) return roundedTexCache[key];
            Texture2D tex = MakeOuterGlowTex(200, 270, 28f, new Color(0.32f, 0.84f, 1.0f, 1.0f));
            roundedTexCache[key] = tex;
            return tex;
        }

        /// <summary>
        /// Cached per rarity. The rim color is the rarity color moved 45% toward white, brighter
        /// than the frame border's 32%.
        /// </summary>
        private static Texture2D GetCardBrightRimTex(CardRarity rarity, Color rCol)
        {
            string key = "rim_" + rarity.ToString();
            if (roundedTexCache.ContainsKey(key) && roundedTexCache[key] != null) return roundedTexCache[key];
            Color brightRim = Color.Lerp(rCol, Color.white, 0.45f);
            Texture2D tex = MakeNeonRimTex(240, 336, 16f, brightRim);
            roundedTexCache[key] = tex;
            return tex;
        }
    }
}

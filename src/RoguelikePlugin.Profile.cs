/*
 * Saves and restores per-save roguelike progress as a text file of "Key=Value" lines, and keeps
 * seagull-swarm shots and picked-up custom loot in step between players. SyncPerSaveState runs
 * with a flag for whether gameplay is active. When gameplay ends, it tears down the session's
 * objects once, then saves and clears activeSaveKey. When a different save key appears, it saves
 * the old profile, resets every field, and then parses the new file through SaveCurrentProfile's
 * format. A local gull hit goes through HandleSwarmGullShot, which broadcasts event 14 with a
 * packed index, drip flag and shooter id. SyncRemoteSwarmGullShot decodes that on other machines,
 * and both paths use SpawnDroppedSwarmGullFish and KillFishForCarry to drop a fish.
 */
namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BepInEx.BaseUnityPlugin
    {
        /// <summary>
        /// Writes every persisted field to the file for activeSaveKey, one "Key=Value" per line, in
        /// the layout the loader in SyncPerSaveState parses.
        /// </summary>
        private static void SaveCurrentProfile()
        {
            // With no active key there is no file to target, for example after SyncPerSaveState
            // has cleared the key on leaving gameplay.
            if (string.IsNullOrEmpty(activeSaveKey)) return;
            // Any exception here is swallowed, so a failed write is silent and the game carries
            // on.
            try
            {
                // Brings cachedWorldItemsData up to date so the WorldItems line below reflects the
                // current world.
                RefreshCachedWorldItems();
                System.Collections.Generic.List<string> data = new System.Collections.Generic.List<string>();
                data.Add("TotalFish=" + TotalFishCaught);
                data.Add("Tier=" + CurrentUnlockTier);
                data.Add("TierFish=" + FishTowardCurrentTier);
                data.Add("PerkPoints=" + PerkPoints);
                data.Add("GunTokens=" + GunTokens);
                // Oxygen is stored with one decimal place; on load it is clamped to the range 0 to
                // GetScubaMaxOxygen().
                data.Add("ScubaOxygen=" + scubaOxygen.ToString("0.0"));
                data.Add("LocalBonusMoney=" + localPlayerBonusMoney);
                data.Add("PrestigeCount=" + PrestigeCount);
                data.Add("Deaths=" + DeathCount);

                System.Collections.Generic.List<string> deathEntries = new System.Collections.Generic.List<string>();
                // Each death is encoded as number|cause|detail|timestamp, and entries are joined
                // with ';'. Null records are skipped.
                for (int i = 0; i < DeathHistory.Count; i++)
                {
                    DeathRecord dr = DeathHistory[i];
                    if (dr == null)
                    {
                        continue;
                    }
                    // Swapping '|' for '/' and ';' for ',' keeps free text from splitting into
                    // extra fields or entries when the loader splits on those characters.
                    string cause = (dr.Cause ?? string.Empty).Replace("|", "/").Replace(";", ",");
                    string detail = (dr.Detail ?? string.Empty).Replace("|", "/").Replace(";", ",");
                    string stamp = (dr.Timestamp ?? string.Empty).Replace("|", "/").Replace(";", ",");
                    deathEntries.Add(dr.Number + "|" + cause + "|" + detail + "|" + stamp);
                }
                // Example: two deaths become "DeathLog=1|a|b|c;2|d|e|f". With no deaths this
                // writes "DeathLog=", which the loader reads as an empty history.
                data.Add("DeathLog=" + string.Join(";", deathEntries.ToArray()));
                data.Add("Kills=" + KillCount);

                data.Add("PrestigeCards=" + string.Join(",", PermanentPrestigeCardIds.ToArray()));
                // When no gun is equipped, the last selected gun is stored instead. The loader
                // only puts it back into lastSelectedCustomGunId, and only if the id still has a
                // gun definition.
                data.Add("EquippedGun=" + (string.IsNullOrEmpty(EquippedCustomGunId) ? lastSelectedCustomGunId : EquippedCustomGunId));
                // The Guns line is written before DeathLockedGuns. Loading applies lines in file
                // order, so owned guns are already known when the loader decides which red locks
                // to restore.
                data.Add("Guns=" + string.Join(",", UnlockedCustomGuns.ToArray()));
                data.Add("DeathLockedGuns=" + string.Join(",", DeathLockedCustomGuns.ToArray()));
                
                System.Collections.Generic.List<string> upgraded = new System.Collections.Generic.List<string>();
                // Only upgrade levels of 2 or more are stored as id:level. The loader clamps each
                // level to 2..4 and treats an entry without a colon as level 2.
                foreach (System.Collections.Generic.KeyValuePair<string, int> pair in CustomGunUpgrades)
                    if (pair.Value >= 2) upgraded.Add(pair.Key + ":" + pair.Value);
                data.Add("Upgrades=" + string.Join(",", upgraded.ToArray()));

                System.Collections.Generic.List<string> bulletEntries = new System.Collections.Generic.List<string>();
                // Bullet levels of 0 are omitted. The loader keeps only positive levels and clamps
                // them to 1..5.
                foreach (System.Collections.Generic.KeyValuePair<string, int> pair in CustomBulletLevels)
                    if (pair.Value > 0) bulletEntries.Add(pair.Key + ":" + pair.Value);
                data.Add("Bullets=" + string.Join(",", bulletEntries.ToArray()));

                // The island ids are copied into a list so they can be joined with commas.
                System.Collections.Generic.List<string> islands = new System.Collections.Generic.List<string>(IslandsAwardedGunToken);
                data.Add("Islands=" + string.Join(",", islands.ToArray()));

                System.Collections.Generic.List<string> perkTitles = new System.Collections.Generic.List<string>();
                // Perks are stored by Title and joined with '|'. On load, each title is matched
                // against allCards, so a title with no matching card is dropped.
                for(int i=0; i<ActivePerks.Count; i++) {
                    if (ActivePerks[i] != null) perkTitles.Add(ActivePerks[i].Title);
                }
                data.Add("Perks=" + string.Join("|", perkTitles.ToArray()));

                // Flags are written as "1" or "0". The loader treats any value other than "1" as
                // false.
                data.Add("TutorialDone=" + (tutorialCompleted ? "1" : "0"));
                data.Add("FirstWorldEventDone=" + (hasTriggeredFirstWorldEvent ? "1" : "0"));
                data.Add("SecondWorldEventDone=" + (hasTriggeredSecondWorldEvent ? "1" : "0"));
                data.Add("SunSecretDone=" + (hasPlayerShotSun ? "1" : "0"));

                data.Add("SteelHeartStacks=" + SteelHeartStacks);

                // World items are joined with '|'. The loader reads each entry as colon-separated
                // fields: a marker ("C" for a chest), a kind, then x, y and z.
                data.Add("WorldItems=" + string.Join("|", cachedWorldItemsData.ToArray()));

                // The whole file is rewritten from the list, so keys not produced above do not
                // survive a save.
                System.IO.File.WriteAllLines(GetSaveFilePath(activeSaveKey), data.ToArray());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Drives the profile lifecycle every time it is called: teardown and save when gameplay
        /// ends, and a full reset and load when the save key changes.
        /// </summary>
        private void SyncPerSaveState(bool inGameplay)
        {
            // Outside gameplay, teardown happens only on the first call after gameplay ends,
            // because wasInGameplayLastFrame is cleared right away.
            if (!inGameplay)
            {
                if (wasInGameplayLastFrame)
                {
                    wasInGameplayLastFrame = false;
                    // Each cleanup sits in its own try, so a failure in one does not skip the
                    // others.
                    try { EndWorldEvent(); } catch { }
                    try { CleanupTitleScreenDiorama(); } catch { }
                    try { CleanupSpawnedKatanaModels(); } catch { }
                    try { RoguelikePlugin.PortalSurface.DespawnAllPortals(); } catch { }
                    if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
                    // The weapon rigs are destroyed through their Root objects and set to null, so
                    // later code has to build them again.
                    if (standaloneRig != null && standaloneRig.Root != null) { UnityEngine.Object.Destroy(standaloneRig.Root); standaloneRig = null; }
                    if (dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null) { UnityEngine.Object.Destroy(dualDeagleLeftRig.Root); dualDeagleLeftRig = null; }
                    activeOsrsHitsplats.Clear();
                    borderParticles.Clear();
                    dimmedVanillaClouds.Clear();
                    // Clearing the equipped gun before the save below means the EquippedGun line
                    // falls back to lastSelectedCustomGunId.
                    EquippedCustomGunId = "";
                    customHotbarActive = false;
                    adsProgress = 0f;
                    customReloadTimer = -1f;
                    customInspectTimer = -1f;
                    IsTopMenuOpen = false;
                    IsBuffsOverlayOpen = false;
                    IsDeathsOverlayOpen = false;
                    IsKillsOverlayOpen = false;
                    IsVendingOpen = false;
                    IsRadialMenuOpen = false;
                    IsDebugMenuOpen = false;
                }
                // The key is cleared after saving. If the player re-enters the same save, it no
                // longer matches activeSaveKey, so the profile is reset and loaded fresh.
                if (!string.IsNullOrEmpty(activeSaveKey))
                {
                    SaveCurrentProfile();
                    activeSaveKey = "";
                }
                return;
            }

            // Arms the one-time teardown for when gameplay next ends.
            wasInGameplayLastFrame = true;
            // The save key is only resolved once a local player exists; until then this call does
            // nothing.
            if (Player.LocalPlayer == null)
            {
                return;
            }
            string newKey = GetCurrentSaveKey();
            // When the key has not changed, the profile is already loaded, which makes this the
            // usual early exit on every call.
            if (newKey == activeSaveKey)
            {
                return;
            }
            // The outgoing profile is flushed first, while activeSaveKey still names its file;
            // after the resets below it would save empty data.
            if (!string.IsNullOrEmpty(activeSaveKey))
            {
                SaveCurrentProfile();
            }

            // 1. Global Variable Cleanup before ResetRun
            hasTriggeredFirstWorldEvent = false;
            // These flags and the world item cache are cleared so nothing from the previous
            // profile carries into the new one if its file lacks these keys.
            hasTriggeredSecondWorldEvent = false;
            hasPlayerShotSun = false;
            cachedWorldItemsData.Clear();

            // 2. Clear Localized Containers before ResetRun
            UnlockedCustomGuns.Clear();
            // These lists are cleared again in step 5; both clears happen before any loading.
            DeathLockedCustomGuns.Clear();
            
            // 3. Reset the run before loading the profile
            ResetRun();

            // 4. Tutorial State & Timers (Tutorial must reset!)
            tutorialCompleted = false;
            // The tutorial starts from step 0 with every step marked unseen. Whether it actually
            // runs is decided after loading.
            isTutorialActive = false;
            tutorialStep = 0;
            tutorialStepTimer = 0f;
            tutSawStep0 = false;
            tutSawStep1 = false;
            tutSawStep2 = false;
            tutSawStep4 = false;
            tutSawStep5 = false;
            sceneLoadGraceTimer = 2.5f;

            // 5. Reset Currencies & Custom Guns & Islands BEFORE LOADING
            GunTokens = 0;
            // Gun, upgrade, bullet, island and money state are all emptied, so the file only adds
            // to a blank slate.
            UnlockedCustomGuns.Clear();
            DeathLockedCustomGuns.Clear();
            UpgradedCustomGuns.Clear();
            CustomGunUpgrades.Clear();
            UnlockedCustomGuns.Clear();
            DeathLockedCustomGuns.Clear();
            EnsurePlayerHasWeaponAndEquip("");
            lastSelectedCustomGunId = "";
            CustomBulletLevels.Clear();
            IslandsAwardedGunToken.Clear();
            localPlayerBonusMoney = 0;
            
            // 6. Reset Counters, Tracked History & Kills IDs
            PrestigeCount = 0;
            // Death and kill counters, histories, counted creature ids and permanent prestige
            // cards all start empty for the incoming profile.
            DeathCount = 0;
            deathCounterAnimTimer = 0f;
            DeathHistory.Clear();
            KillHistory.Clear();
            IsDeathsOverlayOpen = false;
            IsKillsOverlayOpen = false;
            KillCount = 0;
            killCounterAnimTimer = 0f;
            countedKilledCreatureIds.Clear();
            PermanentPrestigeCardIds.Clear();

            // 7. Reset UI & Kit States
            IsTopMenuOpen = false;
            // Every overlay and menu is closed so none stays open across a profile switch.
            IsBuffsOverlayOpen = false;
            IsDeathsOverlayOpen = false;
            IsKillsOverlayOpen = false;
            IsVendingOpen = false;
            IsRadialMenuOpen = false;
            IsDebugMenuOpen = false;

            // Clear dynamic UI containers
            borderParticles.Clear();
            prestigeParticles.Clear();

            isPrestigeModalOpen = false;
            prestigeAnimatingCard = null;
            prestigeAnimTimer = -1f;
            // 45 is the starting oxygen for a profile; a saved ScubaOxygen value replaces it
            // during loading.
            scubaOxygen = 45f;
            UpdateScubaHelmetBackgroundOverlay(false, false);

            LobbyTwinTitansUnlocked = false;
            lastDoubledBossId = -1;
            activeTwinBoss = null;
            lastDeadTwinBossId = -1;
            EquippedCustomGunId = "";
            lastSelectedCustomGunId = "";
            customHotbarActive = false;
            // The weapon rig is synced after the equipped gun is cleared, so it matches the empty
            // selection.
            SyncStandaloneWeaponRig();

            // 8. Finalize Key
            activeSaveKey = newKey;

            // The key is set before loading, so every later save goes to the new profile's file.
            string path = GetSaveFilePath(activeSaveKey);
            // With no file, this is a new profile: nothing is parsed and the tutorial is switched
            // on.
            if (!System.IO.File.Exists(path))
            {
                // A fresh profile records the current tier and perk points as the baseline, and
                // starts the tutorial.
                lastKnownTier = CurrentUnlockTier;
                lastKnownPerkPoints = PerkPoints;
                isTutorialActive = true;
                return;
            }

            // 9. Prevent world events from triggering immediately upon loading an existing profile
            hasTriggeredFirstWorldEvent = true;
            // Both world events are marked done before parsing. A file missing those keys
            // therefore never fires them at once, and keys that are present override this. The
            // next event is delayed by a 600 countdown.
            hasTriggeredSecondWorldEvent = true;
            nextWorldEventCountdown = 600f;

            // 10. Execute Robust Parsing Loop
            try
            {
                // The outer try guards the file read; if reading fails, the resets above still
                // stand.
                string[] lines = System.IO.File.ReadAllLines(path);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Each line is parsed inside its own try, so one bad line is skipped and the
                    // rest still load.
                    try
                    {
                    int separatorIndex = lines[i].IndexOf('=');
                    // Lines with no '=' or with an empty key are ignored.
                    if (separatorIndex <= 0)
                    {
                        continue;
                    }
                    // The split is at the first '=', so a value may itself contain '='.
                    string key = lines[i].Substring(0, separatorIndex);
                    string val = lines[i].Substring(separatorIndex + 1);

                    // Keys are matched exactly, and unknown keys are ignored. A failed
                    // int.TryParse writes 0 into its field. Lines apply in file order, so the
                    // EquippedGun check and the DeathLockedGuns red-lock check both run against
                    // data set by earlier lines.
                    if (key == "TotalFish") int.TryParse(val, out TotalFishCaught);
                    else if (key == "Tier") int.TryParse(val, out CurrentUnlockTier);
                    else if (key == "TierFish") int.TryParse(val, out FishTowardCurrentTier);
                    else if (key == "PerkPoints") int.TryParse(val, out PerkPoints);
                    else if (key == "GunTokens") int.TryParse(val, out GunTokens);
                    else if (key == "ScubaOxygen")
                    {
                        // Oxygen is only overwritten on a successful parse, and it is clamped. For
                        // example, if the maximum were 45, a saved 50.0 would load as 45.
                        float so;
                        if (float.TryParse(val, out so))
                        {
                            scubaOxygen = UnityEngine.Mathf.Clamp(so, 0f, GetScubaMaxOxygen());
                        }
                    }
                    else if (key == "LocalBonusMoney") int.TryParse(val, out localPlayerBonusMoney);
                    else if (key == "PrestigeCount") int.TryParse(val, out PrestigeCount);
                    else if (key == "Deaths") int.TryParse(val, out DeathCount);
                    else if (key == "DeathLog")
                    {
                        // Format: number|cause|detail|timestamp separated by ';'
                        DeathHistory.Clear();
                        // Both histories are emptied, but only deaths are rebuilt from the file,
                        // so kill history starts empty after a load.
                        KillHistory.Clear();
                        if (!string.IsNullOrEmpty(val))
                        {
                            string[] deathEntries = val.Split(';');
                            for (int de = 0; de < deathEntries.Length; de++)
                            {
                                // An entry needs at least number and cause; detail and timestamp
                                // are optional.
                                string[] parts = deathEntries[de].Split('|');
                                if (parts.Length >= 2)
                                {
                                    int num = 0;
                                    int.TryParse(parts[0], out num);
                                    // A missing or non-positive number falls back to the entry's
                                    // position. For example, "0|a" as the third valid entry gets
                                    // Number 3.
                                    DeathHistory.Add(new DeathRecord
                                    {
                                        Number = num > 0 ? num : DeathHistory.Count + 1,
                                        Cause = parts[1],
                                        Detail = parts.Length >= 3 ? parts[2] : "",
                                        Timestamp = parts.Length >= 4 ? parts[3] : ""
                                    });
                                }
                            }
                        }
                    }
                    else if (key == "Kills") int.TryParse(val, out KillCount);
                    else if (key == "PrestigeCards")
                    {
                        // Card ids are trimmed and deduplicated. Each id also adds its card to
                        // ActivePerks if the card exists and is not already active.
                        PermanentPrestigeCardIds.Clear();
                        if (!string.IsNullOrEmpty(val))
                        {
                            string[] ids = val.Split(',');
                            for (int pc = 0; pc < ids.Length; pc++)
                            {
                                string cardId = ids[pc].Trim();
                                if (string.IsNullOrEmpty(cardId) || PermanentPrestigeCardIds.Contains(cardId))
                                    continue;
                                PermanentPrestigeCardIds.Add(cardId);
                                // An id with no card is still kept in PermanentPrestigeCardIds, so
                                // it is written back on the next save.
                                CardDefinition permanentCard = FindCardById(cardId);
                                if (permanentCard != null && !ActivePerks.Contains(permanentCard))
                                    ActivePerks.Add(permanentCard);
                            }
                        }
                    }
                    else if (key == "EquippedGun")
                        lastSelectedCustomGunId = GetCustomGunDef(val) != null ? val : "";
                    else if (key == "DeathLockedGuns")
                    {
                        // Ids without a gun definition are dropped. An owned gun never gets a red
                        // lock, which relies on Guns having been read first.
                        DeathLockedCustomGuns.Clear();
                        if (!string.IsNullOrEmpty(val))
                        {
                            string[] dlIds = val.Split(',');
                            for (int dl = 0; dl < dlIds.Length; dl++)
                            {
                                string dlId = dlIds[dl].Trim();
                                if (string.IsNullOrEmpty(dlId) || GetCustomGunDef(dlId) == null) continue;
                                // Only restore the red lock if the player doesn't own the gun.
                                if (!UnlockedCustomGuns.Contains(dlId) && !DeathLockedCustomGuns.Contains(dlId))
                                    DeathLockedCustomGuns.Add(dlId);
                            }
                        }
                    }
                    else if (key == "TutorialDone") tutorialCompleted = (val == "1");
                    else if (key == "FirstWorldEventDone") hasTriggeredFirstWorldEvent = val == "1";
                    else if (key == "SecondWorldEventDone") hasTriggeredSecondWorldEvent = val == "1";
                    else if (key == "SunSecretDone")
                    {
                        // Only a value of "1" restores the sun secret. It then makes sure the card
                        // pool exists before looking up and activating the praise_the_gods card.
                        hasPlayerShotSun = val == "1";
                        if (hasPlayerShotSun)
                        {
                            // Re-activate Praise The Gods card and flags locally on load
                            if (allCards.Count == 0) InitializeCardPool();
                            CardDefinition ptg = FindCardById("praise_the_gods");
                            if (ptg != null && !ActivePerks.Contains(ptg)) ActivePerks.Add(ptg);
                            HasPraiseTheGods = true;
                        }
                    }
                    else if (key == "SteelHeartStacks")
                    {
                        // Negative or unparsable stack counts leave SteelHeartStacks unchanged.
                        int sh = 0;
                        if (int.TryParse(val, out sh) && sh >= 0)
                            SteelHeartStacks = sh;
                    }
                    else if (key == "WorldItems" && !string.IsNullOrEmpty(val))
                    {
                        // An empty value leaves the cache as it is, which is already empty after
                        // the reset above.
                        cachedWorldItemsData.Clear();
                        string[] items = val.Split('|');
                        for (int w = 0; w < items.Length; w++)
                        {
                            string entry = items[w].Trim();
                            if (string.IsNullOrEmpty(entry)) continue;
                            cachedWorldItemsData.Add(entry);
                            // A client-only session keeps each entry so it is saved again, but
                            // does not spawn the item into the world.
                            if (IsMultiplayerClientOnly()) continue;
                            string[] p = entry.Split(':');
                            // Entries with fewer than five colon-separated fields are cached but
                            // not spawned.
                            if (p.Length >= 5)
                            {
                                int kind;
                                float x, y, z;
                                // A kind that fails to parse becomes 0.
                                int.TryParse(p[1], out kind);
                                // Coordinates use the invariant culture, so a decimal point parses
                                // the same under any system locale. Any coordinate that fails to
                                // parse skips the spawn.
                                if (float.TryParse(p[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x) &&
                                    float.TryParse(p[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y) &&
                                    float.TryParse(p[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z))
                                {
                                    UnityEngine.Vector3 pos = new UnityEngine.Vector3(x, y, z);
                                    // A "C" marker rebuilds a rupee chest. Anything else becomes
                                    // meteor loot, with kind clamped to 0..9.
                                    UnityEngine.GameObject spawned = p[0] == "C"
                                        ? BuildPirateRupeeChest(pos)
                                        : BuildMeteorLootItem(UnityEngine.Mathf.Clamp(kind, 0, 9), pos);
                                    UnityEngine.Rigidbody rb = spawned != null ? spawned.GetComponent<UnityEngine.Rigidbody>() : null;
                                    if (rb != null)
                                    {
                                        // Velocity is zeroed so a restored item starts at rest.
                                        rb.linearVelocity = UnityEngine.Vector3.zero;
                                    }
                                }
                            }
                        }
                    }
                    else if (key == "Guns" && !string.IsNullOrEmpty(val))
                    {
                        string[] guns = val.Split(',');
                        // A gun is added only if its id has a definition and is not already owned.
                        for (int j = 0; j < guns.Length; j++)
                            if (!string.IsNullOrEmpty(guns[j]) && GetCustomGunDef(guns[j]) != null && !UnlockedCustomGuns.Contains(guns[j]))
                            {
                                // Unlocking a gun here gives it a default magazine size only if it
                                // has none yet, so an earlier value is kept.
                                UnlockedCustomGuns.Add(guns[j]);
                                // A loaded gun gets its magazine size the way an unlock gives it.
                                if (!standaloneMaxAmmo.ContainsKey(guns[j])) standaloneMaxAmmo[guns[j]] = GetDefaultMaxAmmo(guns[j]);
                            }
                        // Owning energy_sword also activates the spartan_protocol perk,
                        // initializing the card pool first if it is empty.
                        if (UnlockedCustomGuns.Contains("energy_sword")) {
                            if (allCards.Count == 0) InitializeCardPool();
                            CardDefinition spartan = FindCardById("spartan_protocol");
                            if (spartan != null && !ActivePerks.Contains(spartan)) ActivePerks.Add(spartan);
                        }
                    }
                    else if (key == "Upgrades" && !string.IsNullOrEmpty(val))
                    {
                        string[] upg = val.Split(',');
                        for (int j = 0; j < upg.Length; j++)
                        {
                            if (!string.IsNullOrEmpty(upg[j]))
                            {
                                // Each entry is id:tier. Without a colon the tier stays 2.
                                string[] p = upg[j].Split(':');
                                string gunId = p[0];
                                int tier = 2;
                                if (p.Length > 1) int.TryParse(p[1], out tier);
                                // The tier passed to SetGunTier is clamped to 2..4.
                                SetGunTier(gunId, UnityEngine.Mathf.Clamp(tier, 2, 4));
                                // The magazine overrides check the parsed tier before clamping.
                                // For example, "minigun:3" sets tier 3 and a 300-round magazine.
                                if (gunId == "minigun" && tier >= 2) standaloneMaxAmmo["minigun"] = 300;
                                if (gunId == "golden_deagle" && tier >= 2) standaloneMaxAmmo["golden_deagle"] = 14;
                                if (gunId == "raygun" && tier >= 2) standaloneMaxAmmo["raygun"] = 40;
                                if (gunId == "needler" && tier >= 2) standaloneMaxAmmo["needler"] = 30;
                            }
                        }
                    }
                    else if (key == "Bullets" && !string.IsNullOrEmpty(val))
                    {
                        string[] bul = val.Split(',');
                        for (int j = 0; j < bul.Length; j++)
                        {
                            if (!string.IsNullOrEmpty(bul[j]))
                            {
                                string[] p = bul[j].Split(':');
                                string bulletId = p[0];
                                int lvl = 0;
                                // Bullet levels are clamped to 1..5. For example, "x:7" stores 5,
                                // while "x:0" or a non-numeric level stores nothing.
                                if (p.Length > 1) int.TryParse(p[1], out lvl);
                                if (lvl > 0)
                                    CustomBulletLevels[bulletId] = UnityEngine.Mathf.Clamp(lvl, 1, 5);
                            }
                        }
                    }
                    else if (key == "Islands" && !string.IsNullOrEmpty(val))
                    {
                        string[] isl = val.Split(',');
                        // Empty ids from stray commas are skipped.
                        for (int j = 0; j < isl.Length; j++)
                            if (!string.IsNullOrEmpty(isl[j])) IslandsAwardedGunToken.Add(isl[j]);
                    }
                    else if (key == "Perks" && !string.IsNullOrEmpty(val))
                    {
                        string[] perks = val.Split('|');
                        for (int p = 0; p < perks.Length; p++)
                        {
                            // Each title is matched against allCards, stopping at the first card
                            // with that Title. A card that is already active is not added twice.
                            for (int j = 0; j < allCards.Count; j++)
                            {
                                if (allCards[j] != null && allCards[j].Title == perks[p])
                                {
                                    if (!ActivePerks.Contains(allCards[j])) ActivePerks.Add(allCards[j]);
                                    break;
                                }
                            }
                        }
                    }
                    }
                    catch
                    {
                    }
                }
                // Baselines are taken after the whole file is applied, so loaded tier and perk
                // values count as the starting point. A profile without TutorialDone=1 starts the
                // tutorial.
                RecomputeDeltas();
                // The tutorial runs only if the file did not record TutorialDone=1.
                isTutorialActive = !tutorialCompleted;
                // The baselines are taken from the loaded values, so loading itself does not count
                // as tier or perk-point progress.
                lastKnownTier = CurrentUnlockTier;
                lastKnownPerkPoints = PerkPoints;
                // The rig is only rebuilt when an equipped gun is set by this point.
                if (!string.IsNullOrEmpty(EquippedCustomGunId))
                {
                    SyncStandaloneWeaponRig();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Spawns a random cheap, non-boss fish at the drop point, kills it, and then turns its
        /// physics and pickup back on so it falls as loot.
        /// </summary>
        private static void SpawnDroppedSwarmGullFish(UnityEngine.Vector3 dropPos, bool isDrip)
        {
            // Only the host or a single-player session spawns the fish, and only once ItemManager
            // exists.
            if (IsMultiplayerClientOnly() || ItemManager.Instance == null)
            {
                return;
            }
            try
            {
                // FindObjectsOfTypeAll also returns loaded assets. A fish whose scene is not valid
                // is a prefab rather than a live instance, so only prefabs, excluding bosses, make
                // up the pool.
                Fish[] cols = UnityEngine.Resources.FindObjectsOfTypeAll<Fish>();
                System.Collections.Generic.List<Fish> pool = new System.Collections.Generic.List<Fish>();
                for (int i = 0; i < cols.Length; i++)
                {
                    Fish f = cols[i];
                    if (f != null && !((UnityEngine.Component)f).gameObject.scene.IsValid() && f.BossType == BossType.None)
                        pool.Add(f);
                }
                if (pool.Count == 0)
                {
                    return;
                }
                // The pool is sorted by ascending Cost, so the random pick below comes from the
                // cheap end.
                pool.Sort(delegate (Fish a, Fish b)
                {
                    return ((Item)a).Cost.CompareTo(((Item)b).Cost);
                });
                // Roughly the cheapest 55 percent of the pool, at least 3, are eligible. For
                // example, 10 prefabs give ceil(5.5) = 6, so indices 0..5 can be picked.
                int take = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.CeilToInt(pool.Count * 0.55f), 3, pool.Count);
                int pick = UnityEngine.Random.Range(0, take);
                Item dropped = ItemManager.Instance.SpawnNewItem(pool[pick], dropPos, UnityEngine.Quaternion.identity);
                if (dropped != null)
                {
                    // KillFishForCarry makes the body kinematic. The lines after it switch physics
                    // and gravity back on so the fish drops.
                    KillFishForCarry(dropped);
                    UnityEngine.Rigidbody rb = ((UnityEngine.Component)dropped).GetComponent<UnityEngine.Rigidbody>();
                    if (rb != null)
                    {
                        rb.isKinematic = false;
                        rb.useGravity = true;
                    }
                    // Colliders are collected including inactive children, and each one is
                    // enabled.
                    UnityEngine.Collider[] cols2 = ((UnityEngine.Component)dropped).GetComponentsInChildren<UnityEngine.Collider>(true);
                    for (int ci = 0; ci < cols2.Length; ci++)
                    {
                        if (cols2[ci] != null)
                        {
                            cols2[ci].enabled = true;
                        }
                    }
                    // The pickup flag is set by reflection so the dropped fish can be collected.
                    Refl.SetBool(dropped, "_canPickUp", true);
                    if (isDrip)
                    {
                        Fish fd = dropped as Fish;
                        if (fd != null)
                        {
                            ForceMakeDripFish(fd);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies another player's gull shot: it removes the matching gull, drops its fish, and
        /// ends the event when the drip gull falls.
        /// </summary>
        private static void SyncRemoteSwarmGullShot(UnityEngine.Vector3 dropPos, int packed)
        {
            if (!isSeagullSwarmActive)
                return;
            // The packed value holds the shooter id in bits 17 and up, the drip flag in bit 16,
            // and the gull index in the low 16 bits. It is the layout HandleSwarmGullShot builds.
            int shooterId = (packed >> 17) & 32767;
            int localId = Player.LocalPlayer != null ? (Player.LocalPlayer.ObjectId & 32767) : -1;
            bool isDrip = (packed & 65536) != 0;
            int swarmIndex = packed & 65535;
            // The host spawns the fish for a remote shooter unless the gull already carries one.
            // The shooter's own shot was handled locally in HandleSwarmGullShot.
            bool spawnOnHost = !IsMultiplayerClientOnly() && shooterId != localId;
            // The shooter's own broadcast is ignored here, because HandleSwarmGullShot already
            // applied it locally.
            if (shooterId == localId)
                return;
            int pick = -1;
            // A drip shot targets whichever gull carries the drip fish, whatever index was sent.
            if (isDrip)
            {
                for (int i = 0; i < swarmGulls.Count; i++)
                {
                    if (swarmGulls[i] != null && swarmGulls[i].IsDripCarry)
                    {
                        pick = i;
                        break;
                    }
                }
            }
            // The index comes from the shooter's list, so it is only used if it is in range and
            // occupied here.
            if (pick < 0 && swarmIndex >= 0 && swarmIndex < swarmGulls.Count && swarmGulls[swarmIndex] != null)
                pick = swarmIndex;
            if (pick < 0)
            {
                // As a last resort, the gull nearest the drop point is chosen, within 999 units.
                float best = 999f;
                for (int i = 0; i < swarmGulls.Count; i++)
                {
                    if (swarmGulls[i] != null && swarmGulls[i].RootObj != null)
                    {
                        float d = UnityEngine.Vector3.Distance(swarmGulls[i].RootObj.transform.position, dropPos);
                        if (d < best)
                        {
                            best = d;
                            pick = i;
                        }
                    }
                }
            }
            if (pick >= 0 && pick < swarmGulls.Count)
            {
                SwarmGullEntry entry = swarmGulls[pick];
                if (entry != null)
                {
                    // A carried fish is unparented and made physical so it falls, and the host
                    // then skips spawning a second one.
                    if (entry.CarriedFish != null)
                    {
                        ((UnityEngine.Component)entry.CarriedFish).transform.SetParent(null, true);
                        UnityEngine.Rigidbody rb = ((UnityEngine.Component)entry.CarriedFish).GetComponent<UnityEngine.Rigidbody>();
                        if (rb != null)
                        {
                            rb.isKinematic = false;
                        }
                        entry.CarriedFish = null;
                        spawnOnHost = false;
                    }
                    if (entry.RootObj != null)
                    {
                        UnityEngine.Object.Destroy(entry.RootObj);
                    }
                }
                // The chosen slot is removed even if its entry was null.
                swarmGulls.RemoveAt(pick);
            }
            if (spawnOnHost)
            {
                SpawnDroppedSwarmGullFish(dropPos, isDrip);
            }
            // swarmDripFishDropped makes sure the completion message and event end run only once,
            // whether the local path or the remote path sees the drip shot first.
            if (isDrip && !swarmDripFishDropped)
            {
                swarmDripFishDropped = true;
                ShowNotification("RAINBOW SEAGULL SHOT! DRIP FISH DROPPED! Event Complete!");
                EndWorldEvent();
                if (cobblePreviewObj != null)
                {
                    UnityEngine.Object.Destroy(cobblePreviewObj);
                    cobblePreviewObj = null;
                }
                cobblePlaceTimer = -1f;
            }
        }

        /// <summary>
        /// Removes the loot another player picked up from this world, matching it by kind and
        /// distance to the reported position.
        /// </summary>
        private static void SyncRemoteCustomLootConsumed(UnityEngine.Vector3 pos, int packed)
        {
            // The picker id is in bits 16 and up and the loot kind in the low 16 bits. Reports
            // from the local player are ignored.
            int pickerId = (packed >> 16) & 32767;
            int localId = Player.LocalPlayer != null ? (Player.LocalPlayer.ObjectId & 32767) : -1;
            if (pickerId == localId)
                return;
            int kind = packed & 65535;
            // Kind 99 stands for a rupee chest; any other kind is matched against
            // MeteorLootItem.LootKind.
            if (kind == 99)
            {
                PirateRupeeChest[] chests = UnityEngine.Object.FindObjectsOfType<PirateRupeeChest>();
                PirateRupeeChest bestChest = null;
                // Only chests that are not being carried and lie within 12 units are candidates,
                // and the closest one is destroyed.
                float chestBestDist = 12f;
                for (int i = 0; i < chests.Length; i++)
                {
                    if (chests[i] == null || chests[i].IsCarried) continue;
                    float d = UnityEngine.Vector3.Distance(chests[i].transform.position, pos);
                    if (d < chestBestDist)
                    {
                        chestBestDist = d;
                        bestChest = chests[i];
                    }
                }
                if (bestChest != null)
                {
                    UnityEngine.Object.Destroy(bestChest.gameObject);
                    return;
                }
            }
            else
            {
                MeteorLootItem[] items = UnityEngine.Object.FindObjectsOfType<MeteorLootItem>();
                MeteorLootItem best = null;
                float bestDist = 12f;
                for (int i = 0; i < items.Length; i++)
                {
                    // Carried items and items of another kind are skipped, and the closest match
                    // within 12 units is destroyed.
                    if (items[i] == null || items[i].IsCarried || items[i].LootKind != kind)
                        continue;
                    float d = UnityEngine.Vector3.Distance(items[i].transform.position, pos);
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = items[i];
                    }
                }
                if (best != null)
                {
                    UnityEngine.Object.Destroy(best.gameObject);
                }
            }
        }

        /// <summary>
        /// Handles the local player shooting a swarm gull: it records the kill, tells other
        /// players, drops a fish, and removes the gull.
        /// </summary>
        private static void HandleSwarmGullShot(UnityEngine.GameObject gullGo)
        {
            if (gullGo == null)
                return;
            // Walking backwards keeps the indices valid across RemoveAt. The method returns after
            // the first gull that matches.
            for (int i = swarmGulls.Count - 1; i >= 0; i--)
            {
                SwarmGullEntry entry = swarmGulls[i];
                if (entry != null && entry.RootObj == gullGo)
                {
                    // The fish drops 0.4 units below the gull.
                    UnityEngine.Vector3 dropPos = gullGo.transform.position + UnityEngine.Vector3.down * 0.4f;
                    RegisterLocalKill(gullGo.GetInstanceID(), gullGo.transform.position, "Swarm Seagull");
                    bool isDrip = entry.IsDripCarry;
                    if (IsMultiplayerConnected())
                    {
                        int localId = Player.LocalPlayer != null ? (Player.LocalPlayer.ObjectId & 32767) : 0;
                        // Example: index 3, drip, local id 5 packs to 3 | 65536 | (5 << 17) =
                        // 720899, which SyncRemoteSwarmGullShot decodes back to 3, drip and 5.
                        int packed = (i & 65535) | (isDrip ? 65536 : 0) | (localId << 17);
                        BroadcastWorldEventState(14, dropPos, packed);
                    }
                    // A gull already carrying a fish releases it. Otherwise the host or a
                    // single-player session spawns a new one; a client waits for the host's spawn.
                    if (entry.CarriedFish != null)
                    {
                        ((UnityEngine.Component)entry.CarriedFish).transform.SetParent(null, true);
                        UnityEngine.Rigidbody rb = ((UnityEngine.Component)entry.CarriedFish).GetComponent<UnityEngine.Rigidbody>();
                        if (rb != null)
                        {
                            rb.isKinematic = false;
                        }
                        entry.CarriedFish = null;
                    }
                    else if (!IsMultiplayerClientOnly())
                    {
                        SpawnDroppedSwarmGullFish(dropPos, isDrip);
                    }
                    // Shooting the drip gull completes the event, and it also clears the
                    // cobblestone preview and its placement timer.
                    if (isDrip && !swarmDripFishDropped)
                    {
                        swarmDripFishDropped = true;
                        UnityEngine.Object.Destroy(entry.RootObj);
                        swarmGulls.RemoveAt(i);
                        ShowNotification("RAINBOW SEAGULL SHOT! DRIP FISH DROPPED! Event Complete!");
                        EndWorldEvent();
                        if (cobblePreviewObj != null)
                        {
                            UnityEngine.Object.Destroy(cobblePreviewObj);
                            cobblePreviewObj = null;
                        }
                        cobblePlaceTimer = -1f;
                        return;
                    }
                    UnityEngine.Object.Destroy(entry.RootObj);
                    swarmGulls.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Marks a spawned fish creature as dead on every path the shown code touches, then makes
        /// its body kinematic so it can be held or positioned.
        /// </summary>
        private static void KillFishForCarry(Item fishItem)
        {
            if (fishItem == null) return;
            try
            {
                Creature creature = fishItem as Creature;
                if (creature != null)
                {
                    // After the server-side kill, the local dead flag and hit points are also set
                    // by reflection so local state agrees. A 999999-damage local hit then finishes
                    // the creature.
                    creature.ServerKillOnSpawn();
                    Refl.SetBool(creature, "_localIsDead", true);
                    System.Reflection.FieldInfo fkHp = Refl.GetField(typeof(Creature), "_localHp");
                    if (fkHp != null) Refl.SetInt(creature, fkHp, 0);
                    creature.LocalHit(creature.transform, creature.transform.position, UnityEngine.Vector3.down,
                        Player.LocalPlayer, 999999, true, UnityEngine.Vector3.zero, false, false, false);
                }
                // This also applies to items that are not creatures. Callers that want the item to
                // fall must turn physics back on afterwards.
                UnityEngine.Rigidbody rb = fishItem.GetComponent<UnityEngine.Rigidbody>();
                if (rb != null) rb.isKinematic = true;
            }
            catch { }
        }
    }
}

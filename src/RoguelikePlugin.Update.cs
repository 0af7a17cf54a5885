using BepInEx;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // Full slide of a HUD panel in about a seventh of a second of real time.
        private const float MenuSlideSpeed = 7f;

        private void Update()
        {
            float dt = Time.deltaTime;
            float udt = Time.unscaledDeltaTime;
            bool inGameplay = IsInGameplayScene();

            SyncPerSaveState(inGameplay);
            UpdateHudTimers(dt, udt);
            UpdateModMenuCursor();
            CheckPatchAutopilot();
            UpdateTelemetryHeartbeat(udt);
            UpdateTitleScreenDiorama(dt);

            if (!inGameplay)
            {
                HideVanillaGameUI();
                return;
            }

            Player lp = Player.LocalPlayer;
            bool deadNow = lp != null && IsPlayerDead(lp);
            // The Aegis of the Soulbound's one revive a run takes the place of the death.
            if (deadNow && !localPlayerWasDead && HasSoulboundAegis && !HasUsedSoulboundRevive) deadNow = !ReviveWithSoulboundAegis(lp);
            if (deadNow && !localPlayerWasDead) RecordLocalDeath();
            localPlayerWasDead = deadNow;
            EnsureThirdPersonCameraHooks();
            TrackFishingActivity();
            ApplyRoguelikeModifiers();
            UpdateWorldEvents(dt);
            UpdateKrakenSystem(dt);
            UpdateMultiplayerSync(lp, dt);
            UpdateScubaKit(lp, dt);
            UpdateCardVitals(lp, dt);
            MovePlayerByWeapon(lp, dt);
            UpdateFirstPersonKatanaRig(lp, dt);
            SyncKatanaHotbarIcon(lp);
            UpdatePraiseTheGodsFlameTrail(dt);
            UpdateDragonScimitarMusic();
            CheckBossHookAndDeath();
            PatchChatTierColors();
            UpdateVanillaDuplicateTwinBossBar(dt);
            EnsureHoldingNotStuck(lp);
            MaintainVanillaSeagulls(dt);
            StabilizeDrivableBoat(dt);
            UpdateCobblestoneGridPreview(IsUsingStandaloneCustomGun() && EquippedCustomGunId == "diamond_pickaxe"
                && GetGunTier("diamond_pickaxe") >= 3 && !cobbleBuildHidden && !IsAnyReelboundMenuOpen(), GetPlayerCamera());

            if (IsPlayerTypingInChat()) return;
            HandleHudKeys();
            HandleSkyhopperDoubleJump(lp);
            HandleCustomGunInput(lp);
        }

        private static bool localPlayerWasDead;

        // The sniper scope's zoom levels, which T steps through while scoped.
        private static readonly int[] AwpScopeZoomLevels = { 2, 4, 8 };
        // The camera's field of view before the scope narrowed it; 0 while the scope is closed.
        private static float awpUnscopedFov;

        /// <summary>
        /// While the sniper is scoped (its overlay shows from adsProgress 0.65) the player camera's
        /// field of view narrows by awpScopeZoom, which opens at the first level and steps to the
        /// next with T; the field of view is restored when the scope closes.
        /// </summary>
        private static void UpdateAwpScopeZoom(bool stepZoom)
        {
            Camera cam = GetPlayerCamera();
            if (cam == null) return;
            if (EquippedCustomGunId != "awp_sniper" || adsProgress <= 0.65f)
            {
                if (awpUnscopedFov > 0f) cam.fieldOfView = awpUnscopedFov;
                awpUnscopedFov = 0f;
                return;
            }
            if (awpUnscopedFov <= 0f)
            {
                awpUnscopedFov = cam.fieldOfView;
                awpScopeZoom = AwpScopeZoomLevels[0];
            }
            else if (stepZoom) awpScopeZoom = AwpScopeZoomLevels[(System.Array.IndexOf(AwpScopeZoomLevels, awpScopeZoom) + 1) % AwpScopeZoomLevels.Length];
            cam.fieldOfView = awpUnscopedFov / awpScopeZoom;
        }

        // The latched hookshot's pull: about 1.6 s across its 48 m reach, inside the pull's 1.85 s.
        private const float HookshotPullSpeed = 30f;

        /// <summary>
        /// While their timers run, a latched hookshot pulls the local player toward its target and
        /// the energy sword's lunge carries the player by its velocity.
        /// </summary>
        private static void MovePlayerByWeapon(Player lp, float dt)
        {
            if (lp == null || lp.Movement == null || (hookshotPullTimer <= 0f && energySwordLungeTimer <= 0f)) return;
            Vector3 pos = lp.Movement.transform.position;
            if (hookshotPullTimer > 0f) pos = Vector3.MoveTowards(pos, hookshotPullTarget, HookshotPullSpeed * dt);
            if (energySwordLungeTimer > 0f) pos += energySwordLungeVel * dt;
            lp.Movement.Teleport(pos, true);
        }

        /// <summary>
        /// Adds the local player's death to the death log, with the cause a damage hook set (or
        /// the one inferred from the surroundings), and pulses the HUD's death counter.
        /// </summary>
        private static void RecordLocalDeath()
        {
            InferVanillaDeathCauseIfStale();
            DeathCount++;
            DeathHistory.Add(new DeathRecord
            {
                Number = DeathCount,
                Cause = string.IsNullOrEmpty(pendingDeathCause) ? "Unknown Cause" : pendingDeathCause,
                Detail = pendingDeathDetail ?? "",
                Timestamp = DateTime.Now.ToString("HH:mm:ss")
            });
            pendingDeathCause = null;
            deathCounterAnimTimer = 1.4f;
            if (HasSoulboundAegis) return;
            // Without the Aegis of the Soulbound a death impounds the guns, to be bought back in the
            // armory. Kept: the two the armory never lists, and the sword a prestige keeps.
            List<string> taken = UnlockedCustomGuns.FindAll(g => g != "harpoon_fish" && g != "master_sword" && !(g == "energy_sword" && PrestigeCount > 0));
            if (taken.Count == 0) return;
            UnlockedCustomGuns.RemoveAll(taken.Contains);
            DeathLockedCustomGuns.AddRange(taken.FindAll(g => !DeathLockedCustomGuns.Contains(g)));
            if (taken.Contains(EquippedCustomGunId)) EnsurePlayerHasWeaponAndEquip("");
            SaveCurrentProfile();
        }

        /// <summary>
        /// Counts down the HUD's timers, pulses and cooldowns, counts up the tutorial and Bloodlust
        /// clocks, and slides each panel toward open or closed. Panels use unscaled time so they
        /// still move while time is frozen or paused.
        /// </summary>
        private void UpdateHudTimers(float dt, float udt)
        {
            killCounterAnimTimer = Mathf.Max(0f, killCounterAnimTimer - dt);
            deathCounterAnimTimer = Mathf.Max(0f, deathCounterAnimTimer - dt);
            starPulseTimer = Mathf.Max(0f, starPulseTimer - dt);
            starSpinTimer = Mathf.Max(0f, starSpinTimer - dt);
            bulletJumpTimer = Mathf.Max(0f, bulletJumpTimer - dt);
            hookshotPullTimer = Mathf.Max(0f, hookshotPullTimer - dt);
            energySwordLungeTimer = Mathf.Max(0f, energySwordLungeTimer - dt);
            gunRecoilKick = Mathf.MoveTowards(gunRecoilKick, 0f, dt * 3f);

            if (suppressKillRewardsTimer > 0f)
            {
                suppressKillRewardsTimer -= dt;
                if (suppressKillRewardsTimer <= 0f)
                {
                    suppressKillRewardsTimer = 0f;
                    suppressKillRewards = false;
                }
            }

            if (isTutorialActive && !IsDebugMenuOpen) tutorialStepTimer += dt;
            if (meteorAmmoGuideStep > 0 && !IsDebugMenuOpen) meteorAmmoGuideTimer += dt;

            if (isBloodlustActive)
            {
                bloodlustActiveTimer += dt;
                if (bloodlustActiveTimer >= 15f)
                {
                    isBloodlustActive = false;
                    debugBloodlustOverride = false;
                    bloodlustActiveTimer = 0f;
                    HealAfterBloodlust();
                }
            }

            if (!string.IsNullOrEmpty(activeSaveKey))
            {
                if (PerkPoints > lastKnownPerkPoints)
                {
                    starPulseTimer = 1f;
                    starSpinTimer = 1.15f;
                }
                lastKnownPerkPoints = PerkPoints;
                lastKnownTier = CurrentUnlockTier;
            }

            menuSlideProgress = Mathf.MoveTowards(menuSlideProgress, IsTopMenuOpen ? 1f : 0f, udt * MenuSlideSpeed);
            buffsSlideProgress = Mathf.MoveTowards(buffsSlideProgress, IsBuffsOverlayOpen ? 1f : 0f, udt * MenuSlideSpeed);
            deathsSlideProgress = Mathf.MoveTowards(deathsSlideProgress, IsDeathsOverlayOpen ? 1f : 0f, udt * MenuSlideSpeed);
            killsSlideProgress = Mathf.MoveTowards(killsSlideProgress, IsKillsOverlayOpen ? 1f : 0f, udt * MenuSlideSpeed);
            vendingSlideProgress = Mathf.MoveTowards(vendingSlideProgress, IsVendingOpen ? 1f : 0f, udt * MenuSlideSpeed);
            debugSlideProgress = Mathf.MoveTowards(debugSlideProgress, IsDebugMenuOpen ? 1f : 0f, udt * MenuSlideSpeed);
            radialScaleProgress = Mathf.MoveTowards(radialScaleProgress, IsRadialMenuOpen ? 1f : 0f, udt * MenuSlideSpeed);
            customHotbarAnim = Mathf.MoveTowards(customHotbarAnim, customHotbarActive && customHotbarIdleTimer > 0f ? 1f : 0f, udt * MenuSlideSpeed);

            if (notificationTimer > 0f)
            {
                notificationTimer -= udt;
                if (notificationTimer <= 0f) notificationMessage = "";
            }
            sceneLoadGraceTimer = Mathf.Max(0f, sceneLoadGraceTimer - udt);
            hotbarScrollCooldown = Mathf.Max(0f, hotbarScrollCooldown - udt);
            customHotbarIdleTimer = Mathf.Max(0f, customHotbarIdleTimer - udt);
            justSwitchedCustomGunTimer = Mathf.Max(0f, justSwitchedCustomGunTimer - dt);
            hitmarkerTimer = Mathf.Max(0f, hitmarkerTimer - dt);
            respawnProtectionTimer = Mathf.Max(0f, respawnProtectionTimer - dt);
            // A barrel cools only while no shot is pending; the overheat lock runs out either way.
            if (standaloneFireCooldown <= 0f)
            {
                minigunHeat = Mathf.Max(0f, minigunHeat - GunHeatCoolRate * dt);
                lancerChainsawHeat = Mathf.Max(0f, lancerChainsawHeat - GunHeatCoolRate * dt);
            }
            minigunOverheatTimer = Mathf.Max(0f, minigunOverheatTimer - dt);
            lancerOverheatTimer = Mathf.Max(0f, lancerOverheatTimer - dt);
            standaloneFireCooldown = Mathf.Max(0f, standaloneFireCooldown - dt);
            powerRingScatterCooldown = Mathf.Max(0f, powerRingScatterCooldown - dt);
            playerMana = Mathf.Min(GetEffectiveMaxMana(), playerMana + GetEffectiveManaRegen() * dt);
            // The special attack recharges to full in 20 s; a special spends 50.
            dragonSpecEnergy = Mathf.Min(100f, dragonSpecEnergy + 5f * dt);

            for (int i = 0; i < 3; i++)
            {
                cardSpinTimer[i] += udt;
                cardEntryTimer[i] = Mathf.Min(cardEntryDuration, cardEntryTimer[i] + udt);
                cardHoverAnim[i] = Mathf.MoveTowards(cardHoverAnim[i], cardHoveredFlags[i] ? 1f : 0f, udt * MenuSlideSpeed);
                // A charge-up that has run its course flips the card.
                if (cardPreFlipTimer[i] >= 0f)
                {
                    cardPreFlipTimer[i] += udt;
                    if (cardPreFlipTimer[i] >= cardPreFlipDuration)
                    {
                        cardPreFlipTimer[i] = -1f;
                        RevealCard(i);
                    }
                }
            }

            if (vendingSpinning)
            {
                vendingSpinTimer += udt;
                if (vendingSpinTimer >= vendingSpinDuration) FinishVendingRoll();
            }

            if (customReloadTimer >= 0f)
            {
                customReloadTimer += dt * Mathf.Max(0.25f, 1f + TotalReloadSpeedDelta);
                if (customReloadTimer >= CustomReloadDuration) FinishCustomReload();
            }
        }

        /// <summary>
        /// Frees the cursor while a mod menu is open, so its buttons can be clicked, and locks it
        /// again once the last one closes.
        /// </summary>
        private static void UpdateModMenuCursor()
        {
            bool anyOpen = IsAnyReelboundMenuOpen();
            if (anyOpen && !wasAnyModMenuOpen) Cursor.lockState = CursorLockMode.None;
            else if (!anyOpen && wasAnyModMenuOpen && IsInGameplayScene()) Cursor.lockState = CursorLockMode.Locked;
            wasAnyModMenuOpen = anyOpen;
        }

        /// <summary>
        /// The keys the HUD's labels name. Each does what its HUD button does.
        /// </summary>
        private void HandleHudKeys()
        {
            if (CheckKeyDown(Key.Escape, KeyCode.Escape) && IsAnyReelboundMenuOpen())
            {
                CloseAllReelboundMenus();
                return;
            }
            if (CheckKeyDown(Key.F5, KeyCode.F5))
            {
                // DECK / DRAFT
                CloseAllMenusBut(ref IsTopMenuOpen);
                ToggleTopCardMenu();
            }
            if (IsTopMenuOpen)
            {
                // Slot #1 [F1] .. Slot #3 [F3]: as a click on that card.
                if (CheckKeyDown(Key.F1, KeyCode.F1)) HandleCardClick(0);
                if (CheckKeyDown(Key.F2, KeyCode.F2)) HandleCardClick(1);
                if (CheckKeyDown(Key.F3, KeyCode.F3)) HandleCardClick(2);
            }
            if (CheckKeyDown(Key.F6, KeyCode.F6))
            {
                // BUFFS
                borderParticles.Clear();
                IsBuffsOverlayOpen = !IsBuffsOverlayOpen;
                if (IsBuffsOverlayOpen) CloseAllMenusBut(ref IsBuffsOverlayOpen);
            }
            if (CheckKeyDown(Key.F7, KeyCode.F7))
            {
                // ARMORY
                IsVendingOpen = !IsVendingOpen;
                if (IsVendingOpen) CloseAllMenusBut(ref IsVendingOpen);
            }
            if (CheckKeyDown(Key.K, KeyCode.K))
            {
                IsKillsOverlayOpen = !IsKillsOverlayOpen;
                if (IsKillsOverlayOpen) CloseAllMenusBut(ref IsKillsOverlayOpen);
            }
            if (CheckKeyDown(Key.L, KeyCode.L))
            {
                IsDeathsOverlayOpen = !IsDeathsOverlayOpen;
                if (IsDeathsOverlayOpen) CloseAllMenusBut(ref IsDeathsOverlayOpen);
            }
            if (CheckKeyDown(Key.C, KeyCode.C) && UnlockedCustomGuns.Count > 0)
            {
                // WEAPON WHEEL [C] Close
                IsRadialMenuOpen = !IsRadialMenuOpen;
                if (IsRadialMenuOpen) CloseAllMenusBut(ref IsRadialMenuOpen);
            }
            if (CheckKeyDown(Key.X, KeyCode.X) && UnlockedCustomGuns.Count > 0 && !IsAnyReelboundMenuOpen())
            {
                // [X] STANDARD / [X] ARMORY
                string gunId = "";
                if (!customHotbarActive)
                    gunId = UnlockedCustomGuns.Contains(lastSelectedCustomGunId) ? lastSelectedCustomGunId : UnlockedCustomGuns[0];
                EnsurePlayerHasWeaponAndEquip(gunId);
            }
            if (CheckKeyDown(Key.P, KeyCode.P)) ToggleTimeFreeze();
            if (CheckKeyDown(Key.H, KeyCode.H) && customHotbarActive)
            {
                if (EquippedCustomGunId == "diamond_pickaxe" && GetGunTier("diamond_pickaxe") >= 3) cobbleBuildHidden = !cobbleBuildHidden;
                else if (EquippedCustomGunId == "portal_gun") PortalSurface.DespawnAllPortals();
            }

            // Developer-only, as their buttons are.
            if (!IsDeveloperAccount()) return;
            if (CheckKeyDown(Key.F9, KeyCode.F9))
            {
                TriggerDebugTierUnlock();
                ShowNotification($"DEBUG: Unlocked Tier {CurrentUnlockTier}! (+1 Perk Point — {PerkPoints} Total Banked)");
            }
            if (CheckKeyDown(Key.F10, KeyCode.F10))
            {
                FullResetRunAndPrestige();
                ShowNotification("Roguelike Run & Prestige Reset (All Cards Removed)!");
            }
            if (CheckKeyDown(Key.F11, KeyCode.F11))
            {
                IsTopMenuOpen = false;
                IsDebugMenuOpen = true;
            }
        }

        /// <summary>
        /// Opening one overlay closes the others, as the HUD buttons do. The flag passed in stays
        /// as it is.
        /// </summary>
        private static void CloseAllMenusBut(ref bool keep)
        {
            bool k = keep;
            CloseAllReelboundMenus();
            keep = k;
        }

        private void FinishVendingRoll()
        {
            vendingSpinning = false;
            CustomGunDef won = GetCustomGunDef(vendingWonGunId);
            if (won == null) return;
            UnlockCustomGunAndNotify(won.Id, $"ARMORY: {won.Name.ToUpper()} UNLOCKED!");
        }

        // Seconds a full reload takes at no reload-speed bonus.
        private const float CustomReloadDuration = 1.4f;

        private static void StartCustomReload()
        {
            string id = EquippedCustomGunId;
            int mags = standaloneReserveMags.ContainsKey(id) ? standaloneReserveMags[id] : 0;
            int curr = standaloneAmmo.ContainsKey(id) ? standaloneAmmo[id] : 0;
            int max = standaloneMaxAmmo.ContainsKey(id) ? standaloneMaxAmmo[id] : GetDefaultMaxAmmo(id);
            if (customReloadTimer >= 0f || mags <= 0 || curr >= max) return;
            customReloadTimer = 0f;
            adsProgress = 0f;
            ProceduralGunAudio.PlayWeaponOneShot(GetGunReloadClip(id), 0.7f);
        }

        private static void FinishCustomReload()
        {
            customReloadTimer = -1f;
            string id = EquippedCustomGunId;
            if (string.IsNullOrEmpty(id) || !standaloneReserveMags.ContainsKey(id) || standaloneReserveMags[id] <= 0) return;
            standaloneReserveMags[id]--;
            standaloneAmmo[id] = standaloneMaxAmmo.ContainsKey(id) ? standaloneMaxAmmo[id] : GetDefaultMaxAmmo(id);
            ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetReloadFinishClip(), 0.6f);
        }

        /// <summary>
        /// Fire, aim and reload for the equipped custom weapon: left mouse fires or swings, right
        /// mouse aims down sights or does the weapon's own right-click action its HUD hint names,
        /// and R reloads from the reserve mags.
        /// </summary>
        private void HandleCustomGunInput(Player lp)
        {
            isHylianShieldBlocking = false;
            Mouse mouse = Mouse.current;
            bool usable = mouse != null && IsUsingStandaloneCustomGun() && EquippedCustomGunId != "scuba_kit"
                && Cursor.lockState == CursorLockMode.Locked && !IsAnyReelboundMenuOpen() && !IsCarryingCustomItem();
            string id = EquippedCustomGunId;
            bool ranged = usable && !IsMeleeOrToolCustomGun(id) && id != "portal_gun" && id != "hookshot";
            adsProgress = Mathf.MoveTowards(adsProgress, usable && canAds && mouse.rightButton.isPressed ? 1f : 0f, Time.deltaTime * 5f);
            UpdateAwpScopeZoom(usable && CheckKeyDown(Key.T, KeyCode.T));
            if (!usable) return;

            if (ranged && CheckKeyDown(Key.R, KeyCode.R)) StartCustomReload();

            CustomGunDef def = GetCustomGunDef(id);
            bool fullAuto = def != null && (def.FullAuto || def.FireRate < 0.1f);
            bool fire = fullAuto ? mouse.leftButton.isPressed : mouse.leftButton.wasPressedThisFrame;
            if (fire && standaloneFireCooldown <= 0f)
            {
                if (ranged) FireCustomGun(lp, id, def);
                else SwingCustomWeapon(id, def);
            }
            if (mouse.rightButton.wasPressedThisFrame) CustomWeaponRightClick(id);
            if (id == "master_sword" && mouse.rightButton.isPressed) isHylianShieldBlocking = true;
        }

        // Heat: a minigun or lancer shot adds 1/40, so 40 shots (2.2 s held at 0.055 s a shot, within
        // the minigun's 200 drum and the lancer's 50 magazine) fill it; an idle barrel cools from
        // full in 2.5 s; full heat stops the gun for 2.5 s.
        private const float GunHeatPerShot = 0.025f;
        private const float GunHeatCoolRate = 0.4f;
        private const float GunOverheatDuration = 2.5f;

        private static void FireCustomGun(Player lp, string id, CustomGunDef def)
        {
            if (customReloadTimer >= 0f || (id == "minigun" && minigunOverheatTimer > 0f) || (id == "lancer_ar" && lancerOverheatTimer > 0f)) return;
            int curr = standaloneAmmo.ContainsKey(id) ? standaloneAmmo[id] : 0;
            bool infinite = debugInfiniteAmmo && IsDeveloperAccount();
            if (curr <= 0 && !infinite)
            {
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLowAmmoClickClip(), 0.6f);
                standaloneFireCooldown = 0.25f;
                StartCustomReload();
                return;
            }
            // Phantom Magazine saves the round 35% of the time.
            if (!infinite && !(HasPhantomMag && UnityEngine.Random.value < 0.35f)) standaloneAmmo[id] = curr - 1;
            standaloneFireCooldown = def != null ? Mathf.Max(0.04f, def.FireRate) : 0.25f;

            // As for the melee weapons: +30% per tier above 1, +25% per bullet level, then the
            // card delta. FireStandaloneHitscan adds the bullet level and the delta itself, so a
            // hitscan shot carries the tiered base only.
            float tierScale = 1f + 0.3f * (Mathf.Max(1, GetGunTier(id)) - 1);
            float baseDmg = def != null ? def.Damage : 25f;
            int dmg = Mathf.Max(1, Mathf.RoundToInt(baseDmg * tierScale * (1f + 0.25f * GetBulletLevel(id)) * (1f + TotalGunDamageDelta)));
            int hitscanDmg = Mathf.Max(1, Mathf.RoundToInt(baseDmg * tierScale));
            Camera cam = GetPlayerCamera();
            Vector3 muzzle = cam != null ? cam.transform.position + cam.transform.forward * 0.9f : Vector3.zero;
            Vector3 dir = cam != null ? cam.transform.forward : Vector3.forward;
            if (standaloneRig != null && standaloneRig.MuzzleFlash != null) muzzle = standaloneRig.MuzzleFlash.position;

            if (id == "rpg") SpawnVisibleRpgRocket(lp);
            else if (id == "raygun") RaygunPlasmaProjectile.Spawn(muzzle, dir, GetGunTier(id) >= 2, dmg);
            else if (id == "needler") NeedlerNeedleProjectile.Spawn(muzzle, dir, GetGunTier(id) >= 2, dmg);
            else
            {
                int pellets = def != null ? Mathf.Max(1, def.Pellets) : 1;
                float spreadDeg = (def != null ? def.Spread : 0.01f) * Mathf.Rad2Deg * (1f - 0.6f * adsProgress);
                // Volatile Powder: every 5th shot explodes where it lands. Phantom Magazine: 25% of
                // shots fire once more for free.
                volatileShotPending = HasDetonatorCrits && ++volatileShotCount % 5 == 0;
                for (int i = 0; i < pellets; i++) FireStandaloneHitscan(hitscanDmg, spreadDeg, 6f, true);
                if (id == "golden_deagle" && dualDeagleLeftRig != null) FireStandaloneHitscan(hitscanDmg, spreadDeg, 6f, true, true);
                volatileShotPending = false;
                if (HasPhantomMag && UnityEngine.Random.value < 0.25f)
                {
                    firingPhantomBonusShot = true;
                    for (int i = 0; i < pellets; i++) FireStandaloneHitscan(hitscanDmg, spreadDeg, 6f, true);
                    firingPhantomBonusShot = false;
                }
                if (id == "minigun")
                {
                    SpawnMinigunShellCasing();
                    SpawnMinigunSmokeWisp(muzzle);
                }
            }
            gunRecoilKick = 1f;
            ProceduralGunAudio.PlayWeaponOneShot(GetCustomGunShotClip(id));
            if (id == "minigun") AddGunHeat(ref minigunHeat, ref minigunOverheatTimer);
            else if (id == "lancer_ar") AddGunHeat(ref lancerChainsawHeat, ref lancerOverheatTimer);
        }

        /// <summary>
        /// One shot's heat; at full heat the gun overheats and vents.
        /// </summary>
        private static void AddGunHeat(ref float heat, ref float overheatTimer)
        {
            heat = Mathf.Min(1f, heat + GunHeatPerShot);
            if (heat < 0.999f) return;
            overheatTimer = GunOverheatDuration;
            ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetLancerOverheatClip());
        }

        private static AudioClip GetCustomGunShotClip(string id)
        {
            switch (id)
            {
                case "raygun": return ProceduralGunAudio.GetRaygunShotClip();
                case "needler": return ProceduralGunAudio.GetNeedlerShotClip();
                case "minigun": return ProceduralGunAudio.GetMinigunShotClip();
                case "awp_sniper": return ProceduralGunAudio.GetAwpShotClip();
                case "handsome_jack": return ProceduralGunAudio.GetHandsomeJackShotClip();
                case "lancer_ar": return ProceduralGunAudio.GetLancerShotClip();
                case "rpg": return ProceduralGunAudio.GetRpgLaunchClip();
                default: return ProceduralGunAudio.GetDeagleShotClip();
            }
        }

        private static void SwingCustomWeapon(string id, CustomGunDef def)
        {
            standaloneFireCooldown = def != null ? Mathf.Max(0.12f, def.FireRate) : 0.35f;
            if (id == "portal_gun") { PortalSurface.TryFirePortal(false); return; }
            if (id == "hookshot")
            {
                Camera cam = GetPlayerCamera();
                if (cam != null) HookshotClawProjectile.Spawn(cam.transform.position + cam.transform.forward * 0.9f, cam.transform.forward);
                standaloneFireCooldown = 1.2f;
                return;
            }
            if (id == "harpoon_fish") return;
            if (id == "dragon_scimitar")
            {
                PerformDragonScimitarMeleeHit(false);
                ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetScimitarSlashClip());
                return;
            }
            // The beam decides on full HP itself; the sword swings either way.
            if (id == "master_sword") TryFireMasterSwordBeam();
            PerformIconicMeleeHit(id, def != null && def.Damage > 0f ? def.Damage : 40f, 3.6f, 0.2f, false, false, false);
            if (id == "keyblade") ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetKeybladeSlashClip());
            else if (id == "diamond_pickaxe") ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetPickaxeChopClip());
            else ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetEnergySwordSlashClip());
        }

        /// <summary>
        /// The right-click action each weapon's HUD hint or notice names; plain guns aim instead.
        /// </summary>
        private static void CustomWeaponRightClick(string id)
        {
            switch (id)
            {
                case "portal_gun":
                    PortalSurface.TryFirePortal(true);
                    break;
                case "harpoon_fish":
                    TryThrowHarpoonFish();
                    break;
                case "energy_sword":
                    TryEnergySwordDashLunge();
                    break;
                case "diamond_pickaxe":
                    if (GetGunTier("diamond_pickaxe") >= 3 && !cobbleBuildHidden) TryPlaceCobblestoneBlock();
                    break;
                case "dragon_scimitar":
                    if (GetGunTier("dragon_scimitar") >= 4 && dragonSpecEnergy >= 50f)
                    {
                        dragonSpecEnergy -= 50f;
                        PerformDragonScimitarMeleeHit(true);
                        ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetScimitarSpecClip());
                    }
                    break;
                case "keyblade":
                    float cost = GetSpellManaCost("keyblade");
                    if (playerMana < cost && !(debugInfiniteAmmo && IsDeveloperAccount()))
                    {
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLowAmmoClickClip(), 0.72f);
                        ShowNotification("NOT ENOUGH MANA!");
                        break;
                    }
                    playerMana = Mathf.Max(0f, playerMana - cost);
                    Camera cam = GetPlayerCamera();
                    if (cam != null)
                        KeybladeMagicOrbProjectile.Spawn(cam.transform.position + cam.transform.forward * 0.9f, cam.transform.forward, keybladeNextBlizzaga, 60);
                    ProceduralGunAudio.PlayWeaponOneShot(keybladeNextBlizzaga ? ProceduralGunAudio.GetKeybladeIceCastClip() : ProceduralGunAudio.GetKeybladeFireCastClip());
                    keybladeNextBlizzaga = !keybladeNextBlizzaga;
                    break;
                case "awp_sniper":
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetAwpScopeClip(), 0.6f);
                    break;
            }
        }
    }
}

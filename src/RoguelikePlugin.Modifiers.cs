/*
 * Recomputes the local player's gameplay stats from the aggregated perk deltas and writes them
 * back into movement, vitals, held rod, gun and melee fields through reflection. Each stat is
 * rebuilt as a captured baseline times a multiplier, usually (1 + delta) floored at 0.25, so
 * repeated calls never compound. Baselines live in fields and dictionaries keyed by Unity instance
 * ID and are captured the first time each component is seen. The same pass animates the Steel Your
 * Heart body and leg scale and its stomp feedback. The renderer helpers hide non-protected
 * renderers and record them in hiddenByCustomGunRenderers so that only those can be restored
 * later.
 */
using UnityEngine;
using UnityEngine.UI;
using BepInEx;
using System;
using System.Linq;
using System.Reflection;
using FishNet.Object;
using FishNet.Connection;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Returns at once when there is no local player. The movement, vitals, draw-speed and
        /// held-item sections each check their own references, so any of them can be skipped on its
        /// own. Stats whose baseline was never captured, or whose reflected field is null, are left
        /// untouched.
        /// </summary>
        private void ApplyRoguelikeModifiers() { Player lp = Player.LocalPlayer; if (lp == null) return; if (lp.Movement != null && f_walkSpeed != null && f_sprintSpeed != null && f_jumpForce != null) { // Re-read base values whenever the PlayerMovement instance
                // changes (e.g. a new character/elf is spawned).
                int mGetID = lp.Movement.GetInstanceID();
                // Baselines are captured only here, from the live fields, because every later call
                // overwrites those fields with base times multiplier; re-reading them would
                // compound the bonus. A non-positive read falls back to 4.5, 7.5 or 6.
                if (!capturedMovementBase || lastCapturedMovementId != mGetID) { float cw = RoguelikePlugin.Refl.GetFloat(lp.Movement, f_walkSpeed, 4.5f); float cs = RoguelikePlugin.Refl.GetFloat(lp.Movement, f_sprintSpeed, 7.5f); float cj = RoguelikePlugin.Refl.GetFloat(lp.Movement, f_jumpForce, 6f); baseWalkSpeed = (cw > 0) ? cw : 4.5f; baseSprintSpeed = (cs > 0) ? cs : 7.5f; baseJumpForce = (cj > 0) ? cj : 6f; capturedMovementBase = true; lastCapturedMovementId = mGetID; }
                // Bloodlust: +100% movement speed while active. All deltas are
                // clamped to a 25% floor.
                float blBonus = isBloodlustActive ? 2f : 1f;
                // A tier-3 Scuba Kit slows movement on land but speeds it up in
                // water. Check the actual submerged state too because the
                // water trigger can lag natural land->water movement by a frame.
                float scubaSpeedMul = 1f;
                // Only a scuba kit at tier 3 or above changes the multiplier; otherwise
                // scubaSpeedMul stays 1.
                if (IsWearingScubaKit() && GetGunTier("scuba_kit") >= 3)
                {
                    // Any one of the three checks is enough to count as in water; the last samples
                    // a point 0.25 units above the player's position.
                    bool inWaterNow = scubaIsUnderwater ||
                        IsPlayerCameraUnderwater() ||
                        WaterManager.IsUnderWater(lp.transform.position + UnityEngine.Vector3.up * 0.25f);
                    lastFlipperInWater = inWaterNow;
                    // For example, base walk 4.5 with no other deltas gives 6.3 in water and 0.9
                    // on land.
                    scubaSpeedMul = inWaterNow ? 1.40f : 0.20f;
                }

                // Worked example: base 4.5, TotalMoveSpeedDelta 0.2 and Bloodlust give 4.5 × 1.2 ×
                // 2 = 10.8. The absolute floor is 1, or 0.35 while the land penalty (multiplier
                // below 0.5) applies, so that the 0.2 slowdown is not cancelled by the normal
                // floor.
                RoguelikePlugin.Refl.SetFloat(lp.Movement, f_walkSpeed, Mathf.Max(scubaSpeedMul < 0.5f ? 0.35f : 1f, baseWalkSpeed * Mathf.Max(0.25f, 1f + TotalMoveSpeedDelta) * blBonus * scubaSpeedMul));
                // Same formula as walking, with floors of 1.5 normally and 0.5 under the land
                // penalty.
                RoguelikePlugin.Refl.SetFloat(lp.Movement, f_sprintSpeed, Mathf.Max(scubaSpeedMul < 0.5f ? 0.5f : 1.5f, baseSprintSpeed * Mathf.Max(0.25f, 1f + TotalSprintSpeedDelta) * blBonus * scubaSpeedMul));
                // Jump ignores Bloodlust and scuba and never drops below 2.
                RoguelikePlugin.Refl.SetFloat(lp.Movement, f_jumpForce, Mathf.Max(2f, baseJumpForce * Mathf.Max(0.25f, 1f + TotalJumpForceDelta)));
            } if (lp.Vitals != null && f_maxHealth != null) {
                // The health target is always built from a fixed 100, never from the current
                // field, so the flat and percent deltas do not stack on top of earlier writes.
                int baseMaxHealth = 100;
                // Example: TotalMaxHealthDelta 20 and TotalMaxHealthPctDelta 0.1 give round(120 ×
                // 1.1) = 132, with a floor of 15.
                float hpMult = Mathf.Max(0.25f, 1f + TotalMaxHealthPctDelta); int desiredMax = Mathf.Max(15, Mathf.RoundToInt((baseMaxHealth + TotalMaxHealthDelta) * hpMult));
                int curMax = RoguelikePlugin.Refl.GetInt(lp.Vitals, f_maxHealth, 100);
                // Writes only when the target changes. _startHealth is kept equal to the new
                // maximum when that field exists. A raise also adds the gained amount to current
                // health (100 to 132 with 80 HP gives 112). A drop only clamps health that is now
                // above the new maximum.
                if (curMax != desiredMax) { RoguelikePlugin.Refl.SetInt(lp.Vitals, f_maxHealth, desiredMax); System.Reflection.FieldInfo startHealthField = typeof(PlayerVitals).GetField("_startHealth", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); if (startHealthField != null) RoguelikePlugin.Refl.SetInt(lp.Vitals, startHealthField, desiredMax); int prevHealth = lp.Vitals.Health; if (desiredMax > curMax) { int bonusHP = desiredMax - curMax; SetVitalsCurrentHealth(lp.Vitals, Mathf.Clamp(prevHealth + bonusHP, 0, desiredMax)); } else if (prevHealth > desiredMax) { SetVitalsCurrentHealth(lp.Vitals, desiredMax); } } // --- STEEL YOUR HEART VISUAL ---
                // Body and legs grow 1% per stack, capped at 4x.
                float targetVisualScale = (HasSteelYourHeart && SteelHeartStacks > 0)
                    ? Mathf.Min(4.0f, 1.0f + (SteelHeartStacks * 0.01f))
                    : 1.0f;

                // The frame delta is clamped to 0.001–0.05 s, so a hitch cannot make the smoothing
                // or the thump decay jump in one step.
                float dt = Mathf.Clamp(Time.deltaTime, 0.001f, 0.05f);
                // Exponential smoothing toward the stack-based target, which snaps once within
                // 0.0005. Example: 50 stacks target 1.5, and at dt 0.016 each call closes about
                // 12% of the remaining gap. This scaling sits inside the vitals branch, so it runs
                // only when Vitals and f_maxHealth are present.
                if (Mathf.Abs(steelHeartVisualScale - targetVisualScale) < 0.0005f)
                    steelHeartVisualScale = targetVisualScale;
                else
                    steelHeartVisualScale = Mathf.Lerp(steelHeartVisualScale, targetVisualScale, 1f - Mathf.Exp(-8f * dt));

                // Keep the movement root at unit scale; only body and legs are scaled.
                Transform playerRoot = lp.Movement != null ? lp.Movement.transform : null;
                // Any scale on the movement root is reset to one, so the giant effect comes only
                // from the child transforms below.
                if (playerRoot != null)
                {
                    Vector3 desiredLocalScale = Vector3.one;
                    if ((playerRoot.localScale - desiredLocalScale).sqrMagnitude > 0.00001f)
                        playerRoot.localScale = desiredLocalScale;
                }

                // Body and legs are scaled only when they are separate from both the movement root
                // and the player transform, which would otherwise undo the reset above. The
                // sqrMagnitude test avoids rewriting an unchanged scale.
                if (lp.Body != null && lp.Body.transform != null && lp.Body.transform != playerRoot && lp.Body.transform != lp.transform)
                {
                    Vector3 desiredBodyScale = Vector3.one * steelHeartVisualScale;
                    if ((lp.Body.transform.localScale - desiredBodyScale).sqrMagnitude > 0.00001f)
                        lp.Body.transform.localScale = desiredBodyScale;
                }
                if (lp.Legs != null && lp.Legs.transform != null && lp.Legs.transform != playerRoot && lp.Legs.transform != lp.transform)
                {
                    Vector3 desiredLegScale = Vector3.one * steelHeartVisualScale;
                    if ((lp.Legs.transform.localScale - desiredLegScale).sqrMagnitude > 0.00001f)
                        lp.Legs.transform.localScale = desiredLegScale;
                }

                // Landing / movement feedback so the giant visibly lands instead of just
                // standing around. Every unit of horizontal distance travelled while
                // grounded adds to an accumulator; a low-frequency thump fires whenever
                // it crosses a stride threshold.
                steelHeartCamThump = Mathf.MoveTowards(steelHeartCamThump, 0f, dt * 1.8f);
                // Stomp feedback needs a scale of at least 1.1. Below that, the else branch resets
                // the grounded flag, step position and accumulator, so no stale distance carries
                // over when the effect starts again.
                if (lp.Movement != null && steelHeartVisualScale >= 1.1f)
                {
                    bool grounded = lp.Movement.Grounded;
                    // This fires only on the frame the player goes from airborne to grounded.
                    if (!steelHeartWasGrounded && grounded)
                    {
                        // Landing thump — heavier the taller you are.
                        float heightT = Mathf.Clamp01((steelHeartVisualScale - 1f) / 1.5f);
                        // Example: at scale 1.5, heightT is 0.5 / 1.5 ≈ 0.33, which gives a camera
                        // thump of about 0.19 and a stomp volume of about 0.43. heightT saturates
                        // at scale 2.5, so the thump is capped at 0.4 (under the 0.45 limit) and
                        // the volume at 0.82.
                        steelHeartCamThump = Mathf.Min(0.45f, 0.08f + heightT * 0.32f);
                        RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetColossusStompClip(), Mathf.Lerp(0.24f, 0.82f, heightT));
                        if (steelHeartVisualScale >= 1.25f)
                        {
                            // The shockwave ring spawns only from scale 1.25 upward, just above
                            // the feet, with a radius that grows with scale.
                            SpawnShockwaveRing3D(lp.Movement.CurFeetWorldPos + Vector3.up * 0.08f, new Color(0.92f, 0.68f, 0.32f, 0.65f), 2.2f * steelHeartVisualScale, 0.32f);
                        }
                    }
                    steelHeartWasGrounded = grounded;

                    // Per-stride stomps while walking on ground.
                    Vector3 feet = lp.Movement.CurFeetWorldPos;
                    // Only horizontal XZ distance is counted, and only while grounded and after at
                    // least one position has been recorded.
                    if (steelHeartHasStepPos && grounded)
                    {
                        float dist = new UnityEngine.Vector2(feet.x - steelHeartLastStepPos.x, feet.z - steelHeartLastStepPos.z).magnitude;
                        // A single-frame move of 4 units or more is not added, so teleports do not
                        // trigger stomps.
                        if (dist < 4f) steelHeartStepAccum += dist; // ignore teleport-sized jumps
                        // Scaled stride: bigger giants stomp less often per metre covered.
                        float stride = 2.15f * Mathf.Sqrt(steelHeartVisualScale);
                        // Example: at scale 1.5 the stride is 2.15 × √1.5 ≈ 2.63 units.
                        // Subtracting the stride, rather than zeroing, keeps the leftover distance
                        // for the next step.
                        if (steelHeartStepAccum >= stride)
                        {
                            steelHeartStepAccum -= stride;
                            // Walking stomps use a different range than landing: heightT reaches 1
                            // at scale 3, and the volume runs from 0.10 to 0.36.
                            float heightT = Mathf.Clamp01((steelHeartVisualScale - 1f) / (3f - 1f));
                            RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetColossusStompClip(), Mathf.Lerp(0.10f, 0.36f, heightT));
                        }
                    }
                    // The position is recorded every frame, even while airborne, so the first
                    // grounded frame after a jump measures from the last airborne position.
                    steelHeartLastStepPos = feet;
                    steelHeartHasStepPos = true;
                }
                else
                {
                    // When there is no movement component, the flag defaults to grounded, so a
                    // landing thump cannot fire spuriously when the effect resumes.
                    steelHeartWasGrounded = lp.Movement != null ? lp.Movement.Grounded : true;
                    steelHeartHasStepPos = false;
                    steelHeartStepAccum = 0f;
                }

                // The hunger tick interval is captured once, from the first positive value, and
                // then divided by the clamped multiplier into the range 5–10000. With a base of
                // 100, a delta of 0.25 gives 80 (faster drain) and −0.5 gives 200. The developer
                // branch refills health to the computed maximum, and fullness to _maxFullness or
                // 100. Any exception skips the rest of the block silently.
                try { var lifeDrainField = typeof(PlayerVitals).GetField("_loseFullnessTickInterval", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); if (lifeDrainField != null) { object lifeVal = lifeDrainField.GetValue(lp.Vitals); if (lifeVal is uint currentLife) { if (baseLoseFullnessTickInterval == 0 && currentLife > 0) { baseLoseFullnessTickInterval = currentLife; } if (baseLoseFullnessTickInterval > 0) { float lifeMul = Mathf.Max(0.25f, 1f + TotalHungerDrainDelta); uint desiredLife = (uint)Mathf.Clamp(Mathf.RoundToInt((float)baseLoseFullnessTickInterval / lifeMul), 5, 10000); if (currentLife != desiredLife) { lifeDrainField.SetValue(lp.Vitals, desiredLife); } } } } if (debugInfiniteVitals && IsDeveloperAccount()) { if (lp.Vitals.Health < desiredMax) { if (f_health != null) { RoguelikePlugin.Refl.SetInt(lp.Vitals, f_health, desiredMax); } try { lp.Vitals.Heal(desiredMax); } catch { } } System.Reflection.FieldInfo maxFullnessField = typeof(PlayerVitals).GetField("_maxFullness", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); int maxFullness = (maxFullnessField != null && maxFullnessField.GetValue(lp.Vitals) is int mfv) ? mfv : 100; if (lp.Vitals.Fullness < maxFullness) { try { lp.Vitals.RestoreFullness(maxFullness); } catch { } } } } catch { } }
        // ---------------------------------------------------------------
        // Stat re-application — gun fire-rate / ammo / reload + rod reel/bite +
        // melee range + draw speed. Each multiplier is unconditional (so the
        // value snaps back to base when its perk goes away).
        // ---------------------------------------------------------------
        if (lp.Holding != null && f_itemDrawSpeed != null) { // Re-capture base on PlayerHolding instance change
            // The draw-speed baseline is re-captured whenever the PlayerHolding instance changes,
            // or while no positive base has been stored yet.
            int phGetID = lp.Holding.GetInstanceID();
            if (baseItemDrawSpeed <= 0f || lastCapturedHoldingId != phGetID) { float bds = RoguelikePlugin.Refl.GetFloat(lp.Holding, f_itemDrawSpeed, 10f); baseItemDrawSpeed = (bds > 0) ? bds : 10f; lastCapturedHoldingId = phGetID; }
            RoguelikePlugin.Refl.SetFloat(lp.Holding, f_itemDrawSpeed, baseItemDrawSpeed * Mathf.Max(0.25f, 1f + TotalDrawSpeedDelta));
        }
        // A held item can match more than one of the rod, weapon and melee casts below; each
        // section applies independently.
        if (lp.Holding != null && lp.Holding.HeldItem != null) { Item held = lp.Holding.HeldItem; // FishingRod — reel speed + bite rate.
            // The rod's reel baseline is stored per rod instance on first sight, with 2 as the
            // fallback when the read is not positive.
            FishingRod rod = held as FishingRod; if (rod != null && f_holdReelSpeed != null) { int instID = rod.GetInstanceID(); if (!origRodReelSpeed.ContainsKey(instID)) { float r = RoguelikePlugin.Refl.GetFloat(rod, f_holdReelSpeed, 2f); origRodReelSpeed[instID] = (r > 0) ? r : 2f; } // Reel speed perks apply ONLY while the bait holds an item.
                // Without an item on the bait, the multiplier is 1, which writes the original reel
                // speed back and removes the perk.
                bool hasBaitAttachedReel = rod.Bait != null && (rod.Bait.ItemOnBait != null || rod.Bait.ServerItemOnBait != null);
                // The reel speed never goes below 0.5. The bait's current catch time is read each
                // call, so the catch-time block below can run for a bait that was not seen before.
                float reelMul = hasBaitAttachedReel ? Mathf.Max(0.25f, 1f + TotalReelSpeedDelta) : 1f; RoguelikePlugin.Refl.SetFloat(rod, f_holdReelSpeed, Mathf.Max(0.5f, origRodReelSpeed[instID] * reelMul)); if (rod.Bait != null && f_baitCatchTime != null) { int baitID = rod.Bait.GetInstanceID(); float baseBk = RoguelikePlugin.Refl.GetFloat(rod.Bait, f_baitCatchTime, 0f); // Avoid touching baits that have (almost) no wait.
                    // Catch time is divided by the bite multiplier, for example 10 s with a delta
                    // of 1 becomes 5 s, floored at 0.5. Changes under 0.02 are not written. A bait
                    // whose current value is at or below 0.05 is skipped and its baseline is never
                    // recorded.
                    if (baseBk > 0.05f) { if (!origBaitCatchTime.ContainsKey(baitID)) origBaitCatchTime[baitID] = baseBk; float mult = Mathf.Max(0.25f, 1f + TotalBiteRateDelta); float targetBk = Mathf.Max(0.5f, origBaitCatchTime[baitID] / mult); if (Mathf.Abs(baseBk - targetBk) > 0.02f) { RoguelikePlugin.Refl.SetFloat(rod.Bait, f_baitCatchTime, targetBk); } } }
                }
                // Weapon — fire-rate + ammo-per-mag + reload speed
                Weapon w = held as Weapon;
                // _weaponInfo holds the damage values; it may be null, in which case the damage
                // baselines and damage writes are skipped.
                if (w != null) { int wID = w.GetInstanceID(); WeaponInfo wi = RoguelikePlugin.Refl.GetFieldValue(w, "_weaponInfo") as WeaponInfo;
                    // All weapon baselines are captured together on the first sight of a weapon
                    // instance. Each uses a fixed fallback when its field handle is null. The
                    // damage and magazine baselines are stored only when WeaponInfo and
                    // Attachments exist.
                    if (!origWeaponDelay.ContainsKey(wID)) { origWeaponDelay[wID] = (f_timeBetweenShots != null) ? RoguelikePlugin.Refl.GetFloat(w, f_timeBetweenShots, 0.25f) : 0.25f; origWeaponSpeed[wID] = (f_projSpeed != null) ? RoguelikePlugin.Refl.GetFloat(w, f_projSpeed, 40f) : 40f; origWeaponSpread[wID] = (f_spread != null) ? RoguelikePlugin.Refl.GetFloat(w, f_spread, 1f) : 1f; origWeaponRecoil[wID] = (f_recoilKnockback != null) ? RoguelikePlugin.Refl.GetInt(w, f_recoilKnockback, 10) : 10; origWeaponSprintSpeed[wID] = (f_weaponSprintSpeed != null) ? RoguelikePlugin.Refl.GetFloat(w, f_weaponSprintSpeed, 7.5f) : 7.5f; var fAuto = RoguelikePlugin.Refl.GetFieldValue(w, "_fullAuto"); origWeaponAuto[wID] = (fAuto is bool ab) ? ab : false; if (wi != null) { origWeaponShotDmg[wID] = (f_shotDamage != null) ? RoguelikePlugin.Refl.GetInt(wi, f_shotDamage, 25) : 25; origWeaponProjDmg[wID] = (f_projDamage != null) ? RoguelikePlugin.Refl.GetInt(wi, f_projDamage, 25) : 25; } if (w.Attachments != null) { origDefaultMag[wID] = (f_defaultAmmoPerMag != null) ? RoguelikePlugin.Refl.GetInt(w.Attachments, f_defaultAmmoPerMag, 12) : 12; origExtendedMag[wID] = (f_extendedAmmoPerMag != null) ? RoguelikePlugin.Refl.GetInt(w.Attachments, f_extendedAmmoPerMag, 18) : 18; } }
                    // Custom-model gun stat overrides. The equipped custom gun picks a
                    // profile (fire-rate, spread, recoil, etc.) from the def table.
                    // Vanilla guns use their captured baselines.
                    CustomGunDef customGun = GetCustomGunDef(EquippedCustomGunId);
                    // An equipped custom gun replaces the captured baselines entirely. Its values
                    // come from the definition rather than from the weapon instance.
                    float oDelay = customGun != null ? customGun.FireDelay : origWeaponDelay[wID];
                    float oSpeed = customGun != null ? customGun.ProjSpeed : origWeaponSpeed[wID];
                    float oSpread = customGun != null ? customGun.Spread : origWeaponSpread[wID];
                    int oRecoil = customGun != null ? customGun.Recoil : origWeaponRecoil[wID];
                    bool oAuto = customGun != null ? customGun.FullAuto : origWeaponAuto[wID];
                    // Shot damage falls back to 25 when no damage baseline was captured.
                    int oShotDmg = customGun != null ? customGun.ShotDamage : (origWeaponShotDmg.ContainsKey(wID) ? origWeaponShotDmg[wID] : 25);

                    // The minigun forces 200-round and the RPG 1-round magazines. Other guns get
                    // their captured sizes back. Ammo is topped up to 200, or cut down to 1, only
                    // when appliedModelGunId does not already map this weapon to that gun, so
                    // shots fired later are not refilled each call.
                    if (w.Attachments != null && f_defaultAmmoPerMag != null && f_extendedAmmoPerMag != null) { if (EquippedCustomGunId == "minigun") { RoguelikePlugin.Refl.SetInt(w.Attachments, f_defaultAmmoPerMag, 200); RoguelikePlugin.Refl.SetInt(w.Attachments, f_extendedAmmoPerMag, 200); // Top-up a freshly-equipped minigun to its mag's ammo pool — but only
                            // on equip (we tag with appliedModelGunId so we don't undo legit
                            // shots through SetInt every frame).
                            if (w.Ammo < 200 && (!appliedModelGunId.ContainsKey(wID) || appliedModelGunId[wID] != "minigun") && f_weaponAmmo != null) { RoguelikePlugin.Refl.SetInt(w, f_weaponAmmo, 200); } } else if (EquippedCustomGunId == "rpg") { RoguelikePlugin.Refl.SetInt(w.Attachments, f_defaultAmmoPerMag, 1); RoguelikePlugin.Refl.SetInt(w.Attachments, f_extendedAmmoPerMag, 1); if (w.Ammo > 1 && (!appliedModelGunId.ContainsKey(wID) || appliedModelGunId[wID] != "rpg") && f_weaponAmmo != null) { RoguelikePlugin.Refl.SetInt(w, f_weaponAmmo, 1); } } else if (origDefaultMag.ContainsKey(wID)) { RoguelikePlugin.Refl.SetInt(w.Attachments, f_defaultAmmoPerMag, origDefaultMag[wID]); RoguelikePlugin.Refl.SetInt(w.Attachments, f_extendedAmmoPerMag, origExtendedMag[wID]); } } // No bullet multiplication: one projectile per shot (RPG uses 0),
                    // unless Glass Cannon is held.
                    if (f_projCountPerShot != null && !HasGlassCannon)
                    {
                        // When Glass Cannon is held, the projectile count is not written here at
                        // all.
                        RoguelikePlugin.Refl.SetInt(w, f_projCountPerShot, EquippedCustomGunId == "rpg" ? 0 : 1);
                    }
                    // For the minigun and RPG, the weapon's two fire-audio sequence fields are
                    // nulled on each call; reflection failures are ignored.
                    if (EquippedCustomGunId == "minigun" || EquippedCustomGunId == "rpg")
                    {
                        try
                        {
                            FieldInfo afSeqF = RoguelikePlugin.Refl.GetField(typeof(Weapon), "_fireAudioSeq");
                            if (afSeqF != null) afSeqF.SetValue(w, null);
                            FieldInfo afLastSeqF = RoguelikePlugin.Refl.GetField(typeof(Weapon), "_fireLastAudioSeq");
                            if (afLastSeqF != null) afLastSeqF.SetValue(w, null);
                        }
                        catch { }
                    } RoguelikePlugin.Refl.SetBool(w, "_fullAuto", oAuto || isBloodlustActive);
                    // Example: a delay of 0.25, a fire-rate delta of 0.5 and Bloodlust give 0.25 /
                    // 1.5 × 0.55 ≈ 0.092 s, with a floor of 0.03 s. Full auto is also forced on
                    // while Bloodlust is active.
                    float bl = isBloodlustActive ? 0.55f : 1f; if (f_timeBetweenShots != null) RoguelikePlugin.Refl.SetFloat(w, f_timeBetweenShots, Mathf.Max(0.03f, oDelay / Mathf.Max(0.25f, 1f + TotalGunFireRateDelta + berserkBonusDelta) * bl)); // Reload speed — multiply the reload AnimationState speeds at
                    // runtime.
                    try
                    {
                        // Reload speed changes only while _isReloading is true. It applies to
                        // every animation state whose name contains "reload" in any case.
                        UnityEngine.Animation anim = RoguelikePlugin.Refl.GetFieldValue(w, "_anim") as UnityEngine.Animation;
                        object reloadingObj = RoguelikePlugin.Refl.GetFieldValue(w, "_isReloading"); if (anim != null && reloadingObj is bool b && b)
                        {
                            // Each state's speed is set directly rather than multiplied, so the
                            // value does not compound across calls.
                            float sp = Mathf.Max(0.25f, 1f + TotalReloadSpeedDelta);
                            foreach (AnimationState state in anim)
                            {
                                if (state != null && state.name != null && state.name.ToLower().Contains("reload")) state.speed = sp;
                            }
                        }
                    }
                    catch { }
                    // Stats are a constant aggregate, so the reapplication of vanilla base here acts as complete self-healing.
                    if (f_projSpeed != null) RoguelikePlugin.Refl.SetFloat(w, f_projSpeed, oSpeed * Mathf.Max(0.25f, 1f + TotalGunProjSpeedDelta));
                    // Hip-fire spread and recoil shrink with their deltas, floored at 15%.
                    if (f_spread != null) RoguelikePlugin.Refl.SetFloat(w, f_spread, Mathf.Max(0.01f, oSpread * Mathf.Max(0.15f, 1f - TotalGunSpreadDelta)));
                    // Spread and recoil use 1 − delta, so a positive delta shrinks them. For
                    // example, a spread of 1 with a delta of 0.3 becomes 0.7. Absolute floors of
                    // 0.01 spread and 1 recoil apply.
                    if (f_recoilKnockback != null) RoguelikePlugin.Refl.SetInt(w, f_recoilKnockback, Mathf.Max(1, Mathf.RoundToInt(oRecoil * Mathf.Max(0.15f, 1f - TotalGunRecoilDelta))));
                    // Weapon sprint speed is written only when a sprint baseline was captured for
                    // this instance.
                    if (f_weaponSprintSpeed != null && origWeaponSprintSpeed.ContainsKey(wID)) RoguelikePlugin.Refl.SetFloat(w, f_weaponSprintSpeed, origWeaponSprintSpeed[wID] * Mathf.Max(0.25f, 1f + TotalWeaponSprintDelta));
                    // Per-shot damage multiplier — the RPG custom model deals no per-shot damage here.
                    if (wi != null)
                    {
                        // Example: base 25 with a damage delta of 0.2 gives 30, never below 1. The
                        // same value is written to both shot and projectile damage.
                        int dmgMul_i = EquippedCustomGunId == "rpg"
                            ? 0
                            : Mathf.Max(1, Mathf.RoundToInt(oShotDmg * Mathf.Max(0.25f, 1f + TotalGunDamageDelta)));
                        if (f_shotDamage != null) RoguelikePlugin.Refl.SetInt(wi, f_shotDamage, dmgMul_i);
                        if (f_projDamage != null) RoguelikePlugin.Refl.SetInt(wi, f_projDamage, dmgMul_i);
                    }

                    // Continuously re-enforce the custom gun model.
                    SyncCustomWeaponModel(w);
                } // Melee — range + force + hit radius.
                // Range, force and hit radius each get a baseline per melee instance, using
                // fallbacks of 2, 15 and 0.5, and are then rescaled from that baseline.
                Melee md = held as Melee; if (md != null) { int mID = md.GetInstanceID(); if (f_meleeRange != null) { if (!origMeleeRange.ContainsKey(mID)) origMeleeRange[mID] = RoguelikePlugin.Refl.GetFloat(md, f_meleeRange, 2f); RoguelikePlugin.Refl.SetFloat(md, f_meleeRange, origMeleeRange[mID] * Mathf.Max(0.25f, 1f + TotalMeleeRangeDelta)); } if (f_meleeForce != null) { if (!origMeleeForce.ContainsKey(mID)) origMeleeForce[mID] = RoguelikePlugin.Refl.GetFloat(md, f_meleeForce, 15f); RoguelikePlugin.Refl.SetFloat(md, f_meleeForce, origMeleeForce[mID] * Mathf.Max(0.25f, 1f + TotalMeleeForceDelta)); } if (f_meleeHitRadius != null) { if (!origMeleeHitRadius.ContainsKey(mID)) origMeleeHitRadius[mID] = RoguelikePlugin.Refl.GetFloat(md, f_meleeHitRadius, 0.5f); RoguelikePlugin.Refl.SetFloat(md, f_meleeHitRadius, origMeleeHitRadius[mID] * Mathf.Max(0.25f, 1f + TotalMeleeHitRadiusDelta)); }

                    // Melee Swing Speed Multipliers (Greased Hilt, Lead Melee, Burden etc.)
                    if (f_meleeReturnSpeed != null) { if (!origMeleeReturnSpeed.ContainsKey(mID)) origMeleeReturnSpeed[mID] = RoguelikePlugin.Refl.GetFloat(md, f_meleeReturnSpeed, 2f); RoguelikePlugin.Refl.SetFloat(md, f_meleeReturnSpeed, origMeleeReturnSpeed[mID] * Mathf.Max(0.25f, 1f + TotalMeleeReturnSpeedDelta + TotalMeleeHasteDelta + berserkBonusDelta)); }
                    // The return and forward-move speeds both add the haste and berserk deltas.
                    // The forward-move baseline falls back to 4 when it reads as non-positive.
                    if (f_meleeMoveForwardSpeed != null) { if (!origMeleeMoveFwd.ContainsKey(mID)) { float mmf = RoguelikePlugin.Refl.GetFloat(md, f_meleeMoveForwardSpeed, 4f); origMeleeMoveFwd[mID] = mmf > 0 ? mmf : 4f; } RoguelikePlugin.Refl.SetFloat(md, f_meleeMoveForwardSpeed, origMeleeMoveFwd[mID] * Mathf.Max(0.25f, 1f + TotalMeleeHasteDelta + berserkBonusDelta)); }


                    // Live raw Sharpness damage scaling so stats boosters follow any sharpness upgrade automatically
                    try { int mID_real = md.GetInstanceID(); FieldInfo shF = typeof(Melee).GetField("_sharpnessUpgrades", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); Array shArr = shF != null ? shF.GetValue(md) as Array : null;
                        // The damage of every sharpness tier is cached once per weapon (25 when an
                        // entry is null), then rewritten as cached × (1 + TotalMeleeForceDelta)
                        // with a floor of 5. Because of this, the force perks also scale damage,
                        // and any exception leaves the tiers as they are.
                        if (shArr != null && shArr.Length > 0) { FieldInfo dmgField = shArr.GetValue(0)?.GetType().GetField("_damage", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance); if (dmgField != null) { if (!origMeleeSharpnessDamages.ContainsKey(mID_real)) { int[] arr = new int[shArr.Length]; for (int i = 0; i < shArr.Length; i++) { object item = shArr.GetValue(i); arr[i] = (item != null) ? (int)dmgField.GetValue(item) : 25; } origMeleeSharpnessDamages[mID_real] = arr; } int[] cachedArr = origMeleeSharpnessDamages[mID_real]; float dmgMul2 = Mathf.Max(0.25f, 1f + TotalMeleeForceDelta); for (int i = 0; i < shArr.Length && i < cachedArr.Length; i++) { object item = shArr.GetValue(i); if (item != null) { dmgField.SetValue(item, Mathf.Max(5, Mathf.RoundToInt(cachedArr[i] * dmgMul2))); } } } }
                    } catch {} // Keep the Flaming Katana model in sync with the held melee weapon.
                    // This runs on every call for any held melee weapon, after its stats have been
                    // applied.
                    SyncFlamingKatanaModel(md);
                } }
        }

        /// <summary>
        /// This check decides which renderers HideRendererTracked must never touch: names starting
        /// with "Reelbound", the standalone, left dual-Deagle and first-person katana rigs, and
        /// anything under an inventory or journal slot. A null renderer also counts as protected,
        /// so callers return before dereferencing it.
        /// </summary>
        private static bool IsProtectedModRenderer(Renderer r)
        {
            if (r == null) return true;
            if (r.gameObject.name.StartsWith("Reelbound")) return true;
            if (standaloneRig != null && standaloneRig.Root != null && r.transform.IsChildOf(standaloneRig.Root.transform)) return true;
            if (dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null && r.transform.IsChildOf(dualDeagleLeftRig.Root.transform)) return true;
            if (fpKatanaRig != null && r.transform.IsChildOf(fpKatanaRig.transform)) return true;
            if (r.GetComponentInParent<InventorySlot>() != null) return true;
            if (r.GetComponentInParent<JournalSlot>() != null) return true;
            return false;
        }

        private static void HideRendererTracked(Renderer r)
        {
            if (IsProtectedModRenderer(r)) return;
            // A renderer is recorded only when this call actually turns it off. Ones that were
            // already hidden are not tracked, so a later restore does not re-enable them.
            if (r.enabled && !r.forceRenderingOff)
            {
                r.enabled = false;
                r.forceRenderingOff = true;
                hiddenByCustomGunRenderers.Add(r);
            }
        }

        /// <summary>
        /// Every renderer this code hid is re-enabled, skipping ones that have been destroyed, and
        /// the tracking set is emptied.
        /// </summary>
        private static void RestoreAllTrackedRenderers()
        {
            foreach (Renderer r in hiddenByCustomGunRenderers)
            {
                if (r != null)
                {
                    r.forceRenderingOff = false;
                    r.enabled = true;
                }
            }
            hiddenByCustomGunRenderers.Clear();

            // After re-enabling, the katana model is synced again when a melee weapon is held and
            // HasKatanaTransformation is set. Any error in this step is swallowed.
            try
            {
                Player lp = Player.LocalPlayer;
                if (lp != null && lp.Holding != null && lp.Holding.HeldItem != null)
                {
                    Item held = lp.Holding.HeldItem;
                    if (held is Melee && HasKatanaTransformation)
                    {
                        SyncFlamingKatanaModel((Melee)held);
                    }
                }
            }
            catch { }
        }
    }

}

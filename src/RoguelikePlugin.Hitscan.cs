/*
 * Resolves a player's standalone hitscan gun shot and runs the per-frame boss bookkeeping for the
 * roguelike mode. A shot casts from the camera, can pass through up to four linked portals, draws
 * tracers from a visual muzzle point, and sends scaled damage to whatever kind of target it lands
 * on. The boss check subscribes to the boss manager's death and despawn events once and may spawn
 * a "twin" copy of the current boss. It also awards gun tokens once per island key and can point
 * the boss manager at the twin when the primary boss is gone. The shared static fields hold the
 * last-seen boss instance IDs and the active twin, which is what keeps spawning and rewards from
 * repeating across frames.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using System.Linq;
using FishNet.Broadcast;
using UnityEngine.SceneManagement;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        
        
        /// <summary>
        /// Set the first time CheckBossHookAndDeath subscribes to the boss events, so later calls
        /// never add the same handlers again.
        /// </summary>
        private static bool hookedBossDeath = false;
        /// <summary>
        /// Instance ID of the primary boss whose death was last rewarded; -1 means none yet. The
        /// twin despawn test also compares it with lastDoubledBossId.
        /// </summary>
        private static int lastDeadBossId = -1;

        /// <summary>
        /// Fires one hitscan bullet: spread, the visual origin, the portal hops, the closest-hit
        /// search, and then per-target damage, effects and unlock checks. Most damage paths scale
        /// damage by 1 + 0.25 × bullet level and by (1 + TotalGunDamageDelta), with that second
        /// factor floored at 0.25.
        /// </summary>
        private static void FireStandaloneHitscan(int damage, float spreadDeg, float forceAmount, bool allowHeadshotCrit, bool fromLeftHand = false)
        {
            // Any exception anywhere in the shot is swallowed, so a failure partway through simply
            // ends that shot with no error.
            try
            {
                // ADS is reported as active once aim-down-sights progress passes 0.25.
                SyncCustomGunAdsToPlayerSkills(adsProgress > 0.25f);
                Camera cam = GetPlayerCamera();
                if (cam == null) return;

                Vector3 baseDir = cam.transform.forward;
                // Below 0.01 degrees the ray stays exactly on the crosshair. With spreadDeg 3,
                // pitch and yaw are each drawn uniformly from -3 to 3 degrees and roll stays at 0.
                if (spreadDeg > 0.01f)
                {
                    baseDir = Quaternion.Euler(
                        UnityEngine.Random.Range(-spreadDeg, spreadDeg),
                        UnityEngine.Random.Range(-spreadDeg, spreadDeg),
                        0f) * baseDir;
                }

                // The default muzzle point is 0.24 to the right (or left for the left hand), 0.16
                // down and 0.72 forward of the camera. It is used only for the VFX and the first
                // tracer, never for the hit test.
                Vector3 visualOrigin = cam.transform.position + cam.transform.right * (fromLeftHand ? -0.24f : 0.24f) - cam.transform.up * 0.16f + cam.transform.forward * 0.72f;
                // The left-hand rig takes precedence. Otherwise the standalone rig is checked in
                // this order: scoped AWP (ADS above 0.65) near screen centre, the golden deagle's
                // fixed local point, the rig's muzzle flash, then the handgun's local point. If
                // none apply, the default point stays.
                if (fromLeftHand && dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null)
                {
                    visualOrigin = dualDeagleLeftRig.Root.transform.TransformPoint(new Vector3(0f, 0.046f, 0.245f));
                }
                else if (standaloneRig != null && standaloneRig.Root != null)
                {
                    if (EquippedCustomGunId == "awp_sniper" && adsProgress > 0.65f)
                    {
                        visualOrigin = cam.transform.position - cam.transform.up * 0.08f + cam.transform.forward * 0.7f;
                    }
                    else if (EquippedCustomGunId == "golden_deagle")
                    {
                        visualOrigin = standaloneRig.Root.transform.TransformPoint(new Vector3(0f, 0.046f, 0.245f));
                    }
                    else if (standaloneRig.MuzzleFlash != null)
                    {
                        visualOrigin = standaloneRig.MuzzleFlash.position;
                    }
                    else if (EquippedCustomGunId == "handgun")
                    {
                        visualOrigin = standaloneRig.Root.transform.TransformPoint(new Vector3(-0.04f, 0.01f, 0.14f));
                    }
                }
                // A failing muzzle VFX is ignored so the bullet still resolves.
                try
                {
                    ParticleManager.Play(GetVanillaSmgShootVfx(), visualOrigin, baseDir);
                }
                catch { }

                // Hit detection starts at the camera so the bullet lands on the crosshair.
                // currentFxOrigin tracks where the next tracer segment is drawn from.
                Vector3 checkOrigin = cam.transform.position;
                Vector3 checkDir = baseDir;
                Vector3 currentFxOrigin = visualOrigin;

                // Holds the linked portal of the one just entered, and is passed to
                // TryIntersectRay on the next hop.
                PortalSurface lastEntrance = null;
                // Becomes true once the bullet has passed through any portal. Later it stamps the
                // portal hit time and can trigger the bonus notification.
                bool hasHitType = false;
                bool tracerShown = false;
                RaycastHit closestHit = new RaycastHit();
                float closestDist = float.MaxValue;

                // Each hop finds the nearest valid hit on the current ray, then checks for a
                // portal in front of it. If all four hops enter portals, tracerShown ends false
                // and the shot is handled as a miss along the last exit direction.
                for (int hop = 0; hop < 4; hop++)
                {
                    tracerShown = false;
                    closestDist = float.MaxValue;

                    // Casts on all layers, including triggers, out to 550 units. RaycastAll
                    // results are not ordered, so the nearest hit is picked by hand below.
                    RaycastHit[] allHits = Physics.RaycastAll(checkOrigin, checkDir, 550.0f, -1, QueryTriggerInteraction.Collide);
                    for (int i = 0; i < allHits.Length; i++)
                    {
                        Collider c = allHits[i].collider;
                        if (c == null) continue;
                        // Player colliders and portal surfaces never stop the bullet.
                        if (c.GetComponentInParent<Player>() != null) continue;
                        if (c.GetComponentInParent<PortalSurface>() != null) continue;

                        // Solid colliders always count. Trigger colliders count only when they
                        // belong to a Creature or a ReelboundTargetable.
                        if (!c.isTrigger || c.GetComponentInParent<Creature>() != null || c.GetComponentInParent<ReelboundTargetable>() != null)
                        {
                            if (allHits[i].distance < closestDist)
                            {
                                closestDist = allHits[i].distance;
                                closestHit = allHits[i];
                                tracerShown = true;
                            }
                        }
                    }

                    PortalSurface intersectedPortal;
                    Vector3 intersectPoint;
                    Vector3 exitPoint;
                    Vector3 exitDir;
                    float distance;
                    // The portal search stops 0.14 units past the nearest hit, so a portal behind
                    // a wall is not used. With no hit, the full 550 range is searched.
                    float maxSegDist = tracerShown ? (closestDist + 0.14f) : 550.0f;

                    // With no portal before the hit, the loop ends and closestHit from this
                    // segment is the final result.
                    if (!PortalSurface.TryIntersectRay(checkOrigin, checkDir, maxSegDist, lastEntrance, out intersectedPortal, out intersectPoint, out exitPoint, out exitDir, out distance))
                    {
                        break;
                    }

                    // Draws the tracer only up to the portal entry. The next segment starts at the
                    // exit point.
                    SpawnBulletTracer(currentFxOrigin, intersectPoint);
                    // Any solid hit on this segment lies past the portal, so the bullet never
                    // reached it.
                    tracerShown = false;
                    hasHitType = true;

                    lastEntrance = intersectedPortal.LinkedPortal;
                    checkOrigin = exitPoint;
                    checkDir = exitDir;
                    currentFxOrigin = exitPoint;
                }

                // Later knockback, hit direction and LocalHit use the final segment's direction,
                // so a redirected shot pushes targets the way it left the last portal.
                baseDir = checkDir;

                // True only when the last segment found a valid hit before any portal.
                if (tracerShown)
                {
                    SpawnBulletTracer(currentFxOrigin, closestHit.point);

                    // Sniper guns show a 0.24-second hitmarker and sound on any valid hit,
                    // including scenery.
                    if (IsSniperCustomGun(EquippedCustomGunId))
                    {
                        hitmarkerTimer = 0.24f;
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetHitmarkerClip(), 0.9f);
                    }

                    if (closestHit.collider != null && closestHit.collider.GetComponentInParent<Player>() == null)
                    {
                        Creature hitCr = closestHit.collider.GetComponentInParent<Creature>();
                        PirateCrewMember hitCrew = closestHit.collider.GetComponentInParent<PirateCrewMember>();
                        bool isHeadshot = false;
                        // Headshot test for creatures and crew: the collider name contains a
                        // head-like keyword, or the hit is high enough. For crew that means 1.35
                        // above the root. Otherwise it means the top 28% of the collider bounds,
                        // e.g. bounds 0 to 2 gives a threshold of 1.44.
                        if (allowHeadshotCrit && (hitCr != null || hitCrew != null))
                        {
                            string hitName = closestHit.collider.gameObject.name.ToLower();
                            Bounds hitBounds = closestHit.collider.bounds;
                            bool headInHeight = hitCrew != null
                                ? closestHit.point.y >= hitCrew.transform.position.y + 1.35f
                                : hitBounds.size.y > 0.05f && closestHit.point.y >= hitBounds.max.y - hitBounds.size.y * 0.28f;
                            if (hitName.Contains("head") || hitName.Contains("skull") || hitName.Contains("eye") || hitName.Contains("face") || hitName.Contains("weak") || headInHeight)
                            {
                                isHeadshot = true;
                            }
                        }

                        // Spawns four small cubes as impact sparks, with colliders removed so they
                        // hit nothing. Headshot sparks are larger, redder and live 0.13 s instead
                        // of 0.08 s.
                        for (int i = 0; i < 4; i++)
                        {
                            GameObject particle = GameObject.CreatePrimitive(PrimitiveType.Cube);
                            Collider pCol = particle.GetComponent<Collider>();
                            if (pCol != null) UnityEngine.Object.DestroyImmediate(pCol);

                            particle.transform.position = closestHit.point + closestHit.normal * 0.03f;
                            particle.transform.rotation = Quaternion.LookRotation(closestHit.normal) * Quaternion.Euler(UnityEngine.Random.Range(-45f, 45f), UnityEngine.Random.Range(-45f, 45f), i * 45f);
                            particle.transform.localScale = isHeadshot ? new Vector3(0.035f, 0.24f, 0.035f) : new Vector3(0.02f, 0.14f, 0.02f);

                            Renderer pRend = particle.GetComponent<Renderer>();
                            if (pRend != null)
                            {
                                Shader unlit = UnityEngine.Shader.Find("Sprites/Default");
                                Material pMat = unlit != null ? new Material(unlit) : pRend.material;
                                pMat.color = isHeadshot ? new Color(1f, 0.24f, 0.12f) : new Color(1f, 0.82f, 0.28f);
                                pRend.material = pMat;
                                pRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            }
                            
                            UnityEngine.Object.Destroy(particle, isHeadshot ? 0.13f : 0.08f);
                        }

                        // Rigidbodies get an impulse of 28% of forceAmount along the final ray
                        // direction.
                        if (closestHit.rigidbody != null)
                        {
                            closestHit.rigidbody.AddForceAtPosition(baseDir * (forceAmount * 0.28f), closestHit.point, ForceMode.Impulse);
                        }

                        string hName = closestHit.collider.gameObject.name;
                        // Seagulls matching these names count as kills immediately, keyed by the
                        // collider object's instance ID and named from its root.
                        if (hName.StartsWith("Reelbound_SwarmSeagull") || hName == "Reelbound_RainbowSeagull")
                        {
                            int hitId = closestHit.collider.gameObject.GetInstanceID();
                            string hitKillName = CleanKillTargetName(
                                closestHit.collider.transform.root != null ? closestHit.collider.transform.root.name : closestHit.collider.gameObject.name);

                            RegisterLocalKill(hitId, closestHit.point, hitKillName);

                            HandleSwarmGullShot(closestHit.collider.gameObject);
                        }

                        // Pirate crew uses its own headshot test: the name contains "head" or the
                        // hit is 1.35 above the root. A headshot doubles damage. Example: damage
                        // 40, headshot, level 2, delta -0.9 gives 40 × 2 × 1.5 × 0.25 = 30.
                        PirateCrewMember hitPirate = closestHit.collider.GetComponentInParent<PirateCrewMember>();
                        if (hitPirate != null && !hitPirate.IsDead)
                        {
                            string hitName = closestHit.collider.gameObject.name.ToLower();
                            bool headshot = hitName.Contains("head") || closestHit.point.y >= hitPirate.transform.position.y + 1.35f;
                            float mult = headshot ? 2.0f : 1.0f;
                            float lvlMult2 = 1.0f + (0.25f * GetBulletLevel(EquippedCustomGunId));
                            int dmgPirate = Mathf.RoundToInt(damage * mult * lvlMult2 * Mathf.Max(0.25f, 1f + TotalGunDamageDelta));
                            DamagePirateCrew(hitPirate, dmgPirate, closestHit.point, headshot);
                        }

                        // No headshot multiplier is applied here; whether the head part was hit is
                        // passed on through IsHead.
                        LeviathanBossTarget leviathan = closestHit.collider.GetComponentInParent<LeviathanBossTarget>();
                        if (leviathan != null)
                        {
                            float lvlMultL = 1.0f + (0.25f * GetBulletLevel(EquippedCustomGunId));
                            int dmgLeviathan = Mathf.RoundToInt(damage * lvlMultL * Mathf.Max(0.25f, 1f + TotalGunDamageDelta));
                            DamageLeviathan(dmgLeviathan, closestHit.point, leviathan.IsHead, false);
                        }
                        
                        // Kraken parts take damage only while the kraken arena is active.
                        KrakenTarget krakenTarget = closestHit.collider.GetComponentInParent<KrakenTarget>();
                        if (krakenTarget != null && isKrakenArenaActive)
                        {
                            float lvlMultK = 1.0f + (0.25f * GetBulletLevel(EquippedCustomGunId));
                            int dmgKraken = Mathf.RoundToInt(damage * lvlMultK * Mathf.Max(0.25f, 1f + TotalGunDamageDelta));
                            DamageKrakenTarget(krakenTarget, dmgKraken, closestHit.point, false);
                        }

                        // Scarecrow headshots trigger on "head" in the name or 1.54 above its
                        // root. Dragon's Breath ignites it for at least 8.
                        ScarecrowTestDummy scarecrowHit = closestHit.collider.GetComponentInParent<ScarecrowTestDummy>();
                        if (scarecrowHit != null)
                        {
                            string hitName = closestHit.collider.gameObject.name.ToLower();
                            bool headshot = hitName.Contains("head") || closestHit.point.y >= scarecrowHit.transform.position.y + 1.54f;
                            float mult = headshot ? 2.0f : 1.0f;
                            float lvlMult2 = 1.0f + (0.25f * GetBulletLevel(EquippedCustomGunId));
                            int dmg = Mathf.RoundToInt(damage * mult * lvlMult2 * Mathf.Max(0.25f, 1f + TotalGunDamageDelta));
                            scarecrowHit.TakeHit(dmg, closestHit.point, headshot, baseDir);
                            if (HasDragonsBreathFire)
                            {
                                scarecrowHit.Ignite(Mathf.Max(8, Mathf.RoundToInt(dmg * GetCardEffectMult("dragons_breath_shotgun") * 0.22f)));
                            }

                            if (headshot)
                            {
                                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                            }
                        }

                        // Creature headshots deal 2.5× with the AWP or handsome_jack and 2.0× with
                        // other guns. Card bonus damage is added afterwards and uses closestDist,
                        // which is the length of the final segment only.
                        Creature hitCreature = hitCr;
                        if (hitCreature != null)
                        {
                            float headshotBase = 1.0f;
                            if (isHeadshot) headshotBase = (EquippedCustomGunId == "awp_sniper" || EquippedCustomGunId == "handsome_jack") ? 2.5f : 2.0f;
                            float lvlMult2 = 1.0f + (0.25f * GetBulletLevel(EquippedCustomGunId));
                            int dmgCreature = Mathf.RoundToInt(damage * headshotBase * lvlMult2 * Mathf.Max(0.25f, 1f + TotalGunDamageDelta));
                            dmgCreature += GetCardBonusDamage(hitCreature, dmgCreature, closestDist);
                            // Damage counts toward the phantom bonus total only while the creature
                            // was still alive before this hit.
                            if (firingPhantomBonusShot && !hitCreature.IsDead) PhantomMagBonusDmgTotal += dmgCreature;
                            // A headshot on a creature 50 or more units away on the final segment
                            // unlocks the AWP if it is not owned yet.
                            if (closestDist >= 50.0f)
                            {
                                if (isHeadshot && !UnlockedCustomGuns.Contains("awp_sniper"))
                                {
                                    UnlockCustomGunAndNotify("awp_sniper", "50m+ LONGSHOT CRIT! AWP Sniper Rifle Unlocked!");
                                }
                            }

                            if (hasHitType)
                            {
                                PortalSurface.lastPortalShotHitTime = Time.unscaledTime;
                            }

                            // Alive-state is captured before LocalHit, so the kill is registered
                            // and card hit effects apply only when this shot is what changed the
                            // state.
                            bool wasAlive = !hitCreature.IsDead;
                            hitCreature.LocalHit(closestHit.collider.transform, closestHit.point, baseDir, Player.LocalPlayer, dmgCreature, true, baseDir * forceAmount, false, false, false);
                            if (wasAlive && hitCreature.IsDead) RegisterLocalKill(hitCreature.GetInstanceID(), closestHit.point, CleanKillTargetName(hitCreature.name));
                            if (wasAlive) ApplyCardHitEffects(hitCreature, closestHit.point, dmgCreature, true);
                            if (hasHitType && hitCreature.IsDead)
                            {
                                ShowNotification("INTERDIMENSIONAL BONUS! 3x");
                            }

                            if (HasDragonsBreathFire)
                            {
                                IgniteTargetWithDragonsBreath(hitCreature, closestHit.point, dmgCreature * GetCardEffectMult("dragons_breath_shotgun"));
                            }

                            if (isHeadshot)
                            {
                                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.7f);
                            }
                        }
                        else if (HasDragonsBreathFire)
                        {
                            IgniteTargetWithDragonsBreath(null, closestHit.point, damage * GetCardEffectMult("dragons_breath_shotgun"));
                        }
                    }

                    // A pending volatile shot is consumed only by a hit. On a miss it stays
                    // pending for a later shot.
                    if (volatileShotPending)
                    {
                        volatileShotPending = false;
                        TriggerVolatileExplosion(closestHit.point, Player.LocalPlayer);
                    }
                }
                else
                {
                    // A miss draws a tracer 450 units along the last ray from the last exit point,
                    // then checks the sun-shot unlock.
                    SpawnBulletTracer(currentFxOrigin, checkOrigin + checkDir * 450.0f);
                    CheckSunShotUnlock(cam);
                }
            }
            catch { }
        }


        /// <summary>
        /// Text set by ShowNotification, plus the seconds it has left to show.
        /// </summary>
        private static string notificationMessage = "";
        private static float notificationTimer = 0f;

        /// <summary>
        /// Scans the loaded scenes from last to first and returns the first whose name contains
        /// "island" (case-insensitive). Otherwise it returns the active scene's name, and on an
        /// exception the fixed key. The result keys the once-per-island token awards.
        /// </summary>
        private static string GetCurrentIslandKey()
        {
            try
            {
                int count = SceneManager.sceneCount;
                for (int i = count - 1; i >= 0; i--)
                {
                    Scene s = SceneManager.GetSceneAt(i);
                    if (s.isLoaded && !string.IsNullOrEmpty(s.name))
                    {
                        if (s.name.ToLower().Contains("island"))
                            return s.name;
                    }
                }
                return SceneManager.GetActiveScene().name;
            }
            catch { return "default_island"; }
        }

        /// <summary>
        /// Runs both from the boss death event and from the polling in CheckBossHookAndDeath. The
        /// per-island key set means only the first call per island grants a token, which is then
        /// saved and broadcast to the lobby.
        /// </summary>
        private void TryAwardBossGunToken()
        {
            if (suppressKillRewards) return;

            string key = GetCurrentIslandKey();
            if (IslandsAwardedGunToken.Contains(key)) return;

            IslandsAwardedGunToken.Add(key);
            GunTokens++;

            SaveCurrentProfile();
            ShowNotification("ISLAND BOSS DEFEATED! +1 GUN TOKEN! Press [F7] to Roll Armory Case!");
            BroadcastLobbyGunTokenReward(key);
        }

        /// <summary>
        /// Despawns the twin only if it is still alive. The reference is cleared either way, even
        /// when the despawn throws.
        /// </summary>
        private static void DespawnActiveTwinBoss()
        {
            if (activeTwinBoss != null)
            {
                try
                {
                    if (!activeTwinBoss.IsDead)
                    {
                        SafeDespawnItem(activeTwinBoss);
                    }
                }
                catch { }
                activeTwinBoss = null;
            }
        }
        
        /// <summary>
        /// Instance ID of the boss a twin was last spawned for, so each boss gets at most one twin.
        /// It is also set to the twin's own ID once the twin is promoted.
        /// </summary>
        private static int lastDoubledBossId = -1;

        private static Creature activeTwinBoss = null;
        /// <summary>
        /// Instance ID of the twin whose death was last rewarded.
        /// </summary>
        private static int lastDeadTwinBossId = -1;

        /// <summary>
        /// Returns true only when players exist and every non-null one is dead. An empty search or
        /// an error returns false, which keeps the twin alive.
        /// </summary>
        private static bool AreAllLobbyPlayersDead()
        {
            try
            {
                Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();
                if (players == null || players.Length == 0)
                {
                    return false;
                }

                for (int i = 0; i < players.Length; i++)
                {
                    if (players[i] != null && !IsPlayerDead(players[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void ShowNotification(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                // Strips the listed symbol prefixes before display. A null or empty message is
                // stored unchanged.
                msg = msg.Replace("☠ ", "").Replace("☠", "")
                         .Replace("⏳ ", "").Replace("❤ ", "").Replace("✨ ", "");
            }
            // Each call replaces any current notification and restarts its 3.8-second display
            // time.
            notificationMessage = msg; notificationTimer = 3.8f;
        }

        /// <summary>
        /// Polled boss logic, in this order: hook the events once, despawn a stale twin, spawn a
        /// twin for a new boss, reward a dead primary boss, manage immortality and promotion of the
        /// twin, then reward a dead twin. Exceptions are swallowed.
        /// </summary>
        private void CheckBossHookAndDeath()
        {
            try
            {
                if (!hookedBossDeath)
                {
                    hookedBossDeath = true;
                    // Bound to this plugin instance, since TryAwardBossGunToken is not static.
                    BossManager.OnGlobalBossDeath += new Action(this.TryAwardBossGunToken);
                    BossManager.OnGlobalBossDespawn += new Action(DespawnActiveTwinBoss);
                }

                if (activeTwinBoss != null && !activeTwinBoss.IsDead)
                {
                    // The twin is removed when the whole lobby is dead. It is also removed when
                    // the primary boss has been gone for over 2.5 s since the twin fight started,
                    // as long as the recorded dead boss is not the one that was doubled.
                    if (AreAllLobbyPlayersDead() || (BossManager.Boss == null && twinBossFightStartTime > 0f && (Time.time - twinBossFightStartTime > 2.5f) && lastDeadBossId != lastDoubledBossId))
                    {
                        DespawnActiveTwinBoss();
                    }
                }

                // Twins spawn only when unlocked, not on a client-only peer, and while a living
                // primary boss exists.
                if (LobbyTwinTitansUnlocked && !IsMultiplayerClientOnly() && BossManager.Boss != null && !BossManager.Boss.IsDead)
                {
                    if (ItemManager.Instance != null)
                    {
                        int currBossId = BossManager.Boss.GetInstanceID();
                        if (currBossId != lastDoubledBossId)
                        {
                            lastDoubledBossId = currBossId;
                            try
                            {
                                Creature boss = BossManager.Boss;
                                Fish template = null;
                                // Finds a loaded prefab-like Fish (not in any valid scene) with
                                // the same boss type, skipping names containing "dead".
                                foreach (Fish f in Resources.FindObjectsOfTypeAll<Fish>())
                                {
                                    if (f != null && !f.gameObject.scene.IsValid() && f.BossType == boss.BossType && !f.name.ToLower().Contains("dead"))
                                    {
                                        template = f;
                                        break;
                                    }
                                }
                                if (template != null)
                                {
                                    // The twin appears 7.5 units to the boss's right and 0.5 up,
                                    // facing the same way.
                                    Vector3 offsetPos = boss.transform.position + (boss.transform.right * 7.5f) + Vector3.up * 0.5f;
                                    Item spawned = ItemManager.Instance.SpawnNewItem(template, offsetPos, boss.transform.rotation);
                                    if (spawned is Creature cr)
                                    {
                                        cr.name = template.name + "_TwinTitan";

                                        // Twin HP is the boss manager's max HP when positive,
                                        // otherwise the creature's own MaxHp, and never below 100.
                                        int maxHp = Mathf.Max(100, BossManager.BossMaxHp > 0 ? BossManager.BossMaxHp : cr.MaxHp);
                                        // HP is set three ways: heal, the Hp setter found by
                                        // reflection, then the private fields. Each step's failure
                                        // is ignored, so whichever works takes effect.
                                        try { cr.HealBoss(maxHp); } catch { }

                                        try
                                        {
                                            var setHpMethod = typeof(Creature).GetMethod("set_Hp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                            if (setHpMethod != null)
                                            {
                                                setHpMethod.Invoke(cr, new object[] { maxHp });
                                            }
                                        }
                                        catch { }

                                        Refl.SetBool(cr, "_localIsDead", false);
                                        FieldInfo hpField = Refl.GetField(typeof(Creature), "_localHp");
                                        if (hpField != null)
                                        {
                                            Refl.SetInt(cr, hpField, maxHp);
                                        }

                                        activeTwinBoss = cr;
                                        ShowNotification("TWIN TITANS! A SECOND BOSS HAS SPAWNED! (+1 Gun Token per Boss Kill!)");
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                // Polling backup for the death event: each dead primary boss object is rewarded at
                // most once, by instance ID.
                if (BossManager.Boss != null && BossManager.Boss.IsDead)
                {
                    int currId = BossManager.Boss.GetInstanceID();
                    if (currId != lastDeadBossId)
                    {
                        lastDeadBossId = currId;
                        TryAwardBossGunToken();
                    }
                }

                Creature c1 = BossManager.Boss;
                Creature c2 = activeTwinBoss;
                
                // A boss counts as valid only when it is alive and active in the hierarchy.
                bool c1Valid = (c1 != null && !c1.IsDead && c1.gameObject.activeInHierarchy);
                bool c2Valid = (c2 != null && !c2.IsDead && c2.gameObject.activeInHierarchy);

                if (LobbyTwinTitansUnlocked)
                {
                    // Global boss immortality is cleared while any valid boss is not in a phase or
                    // death animation.
                    if ((c1Valid && !IsCreatureCurrentlyAnimatingPhaseOrDeath(c1)) || 
                        (c2Valid && !IsCreatureCurrentlyAnimatingPhaseOrDeath(c2)))
                    {
                        ForceClearGlobalBossImmortal(null);
                    }

                    // When the primary is invalid but the twin lives, the twin is written into the
                    // boss manager's Boss backing field. Its ID goes into lastDoubledBossId so the
                    // spawn block never doubles the twin itself.
                    if (!c1Valid)
                    {
                        if (c2Valid && BossManager.Boss != c2)
                        {
                            lastDoubledBossId = c2.GetInstanceID();
                            try
                            {
                                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static;
                                FieldInfo bossField = typeof(BossManager).GetField("<Boss>k__BackingField", flags);
                                if (bossField != null)
                                {
                                    bossField.SetValue(null, c2);
                                }
                            }
                            catch { }
                        }
                    }
                }

                // A twin death is rewarded once per twin instance, under the island key plus
                // "_twin", so each island can give one twin token besides the primary one.
                if (activeTwinBoss != null && activeTwinBoss.IsDead)
                {
                    int twId = activeTwinBoss.GetInstanceID();
                    if (twId != lastDeadTwinBossId)
                    {
                        lastDeadTwinBossId = twId;
                        if (!suppressKillRewards)
                        {
                            string sceneKey = GetCurrentIslandKey() + "_twin";
                            if (!IslandsAwardedGunToken.Contains(sceneKey))
                            {
                                IslandsAwardedGunToken.Add(sceneKey);
                                GunTokens++;
                                ShowNotification("TWIN BOSS DEFEATED! +1 GUN TOKEN! Press [F7] to Roll Armory Case!");
                                BroadcastLobbyGunTokenReward(sceneKey);
                            }
                        }
                    }
                }


            }
            catch { }
        }

        /// <summary>
        /// Set to 0.24 when a sniper shot hits.
        /// </summary>
        private static float hitmarkerTimer = 0f;
    }
}

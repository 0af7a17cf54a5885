/*
 * Holds custom-weapon state shared across the plugin class: per-gun ammo and caps, mana, damage
 * bonuses and the camera-parented weapon models. The melee routine scans a sphere in front of the
 * camera, keeps colliders within reach and the aim cone and not behind a cobblestone block, then
 * sends damage to whichever target kinds it finds. The Energy Sword lunge picks a target, sets the
 * lunge velocity and timer, spends mana and then runs that melee hit. Other helpers scatter power
 * rings when damage is intercepted, unlock guns with full ammo, spawn meteor cores and chests with
 * optional multiplayer broadcast, rebuild the main and off-hand view models, and resolve player
 * death, position and facing.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using BepInEx;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Transporting;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // Debug / Developer Test state for Infinite Ammo
        public static bool debugInfiniteAmmo = false;
        // Custom weapons unlocking + ammo state
        private static Dictionary<string, int> standaloneAmmo = new Dictionary<string, int>();
        /// <summary>
        /// Ammo cap per gun id. UnlockCustomGunAndNotify fills it from GetDefaultMaxAmmo only the
        /// first time a gun is seen, and it resets standaloneAmmo to this cap on every unlock.
        /// </summary>
        private static Dictionary<string, int> standaloneMaxAmmo = new Dictionary<string, int>();
        /// <summary>
        /// Gun id the current view model was built for. It starts null, so the first sync never
        /// matches even the empty id "" and always runs one rebuild.
        /// </summary>
        private static string standaloneRigGunId = null;
        /// <summary>
        /// Added to 1 to form a damage multiplier in the melee hit, so 0.2 gives ×1.2.
        /// </summary>
        public static float TotalGunDamageDelta = 0f;
        public static bool HasDragonsBreathFire = false;
        public static bool HasPowerRings = false;
        /// <summary>
        /// Starts at 100 and is clamped at 0. The lunge spends GetSpellManaCost, and each Energy
        /// Sword swing that lands spends 4 more.
        /// </summary>
        private static float playerMana = 100f;
        /// <summary>
        /// Holding "golden_deagle" in this set is what makes the rig sync build a mirrored second
        /// pistol.
        /// </summary>
        private static HashSet<string> UpgradedCustomGuns = new HashSet<string>();
        /// <summary>
        /// Off-hand model for every dual case, not only the pistol: it can also be the defender,
        /// the cobblestone off-hand or the shield.
        /// </summary>
        private static CustomWeaponRig dualDeagleLeftRig = null;
        /// <summary>
        /// Disarmed mines have their slot set to null rather than removed, so every other mine
        /// keeps its index for the broadcast that sends that index.
        /// </summary>
        private static readonly List<GameObject> leviathanMineObjs = new List<GameObject>();
        /// <summary>
        /// Set to 1.25 when rings scatter. TryInterceptDamageWithPowerRings refuses to run while it
        /// is above zero.
        /// </summary>
        private static float powerRingScatterCooldown;

        // HELPER: Raycast wall blocking filter (explicitly ignores character bodies)
        private static bool IsBlockedByCobblestoneWall(Vector3 origin, Vector3 targetPos, Collider targetCol)
        {
            // Builds the ray from the attacker to the target point and ends it exactly at the
            // target, so anything behind the target is ignored.
            Vector3 toTarget = targetPos - origin;
            float distToTarget = toTarget.magnitude;
            // A target closer than 0.05 counts as unblocked, which also avoids dividing by a
            // near-zero length.
            if (distToTarget < 0.05f) return false;
            Vector3 dir = toTarget / distToTarget;

            // Checks every layer and ignores triggers. The hits come back unordered, so the loop
            // only asks whether any hit before the target is a cobblestone block.
            RaycastHit[] hits = Physics.RaycastAll(origin, dir, distToTarget, -1, QueryTriggerInteraction.Ignore);
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == null) continue;
                // The target's own collider never blocks itself.
                if (hit.collider == targetCol) continue;
                // Only cobblestone temp blocks count as walls; other geometry and character bodies
                // let the hit through.
                if (hit.collider.GetComponent<CobblestoneTempBlock>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        // HELPER: Reusable cone / close-range AOE hit detection for melee weapons
        private static void PerformIconicMeleeHit(string gunId, float baseDmg, float reach, float minDot,
            bool isSpecial, bool shatterArmor, bool isFinisher)
        {
            // Everything is measured from the camera, so with no camera the swing does nothing.
            Camera cam = GetPlayerCamera();
            if (cam == null) return;

            Vector3 origin = cam.transform.position;
            Vector3 forward = cam.transform.forward;

            // Tier is clamped to at least 1, so an untiered gun scales like tier 1.
            int specTier = Mathf.Max(1, GetGunTier(gunId));

            // DIAMOND PICKAXE DAMAGE SCALING: (T4: x2.5, T2-T3: x1.65, T1: 1.0)
            float tierScale = 1.0f;
            if (gunId == "diamond_pickaxe")
            {
                if (specTier >= 4) tierScale = 2.5f;
                else if (specTier >= 2) tierScale = 1.65f;
                else tierScale = 1.0f;
            }
            else
            {
                // Every other weapon gains 30% per tier above 1; tier 3 gives 1 + 0.3 × 2 = 1.6.
                tierScale = 1.0f + 0.3f * ((float)(specTier - 1));
            }

            // Tier, bullet level and the global delta multiply together. For base 125, tier 1,
            // bullet level 2 and delta 0.1: 125 × 1 × 1.5 × 1.1 = 206.25, which rounds to 206.
            float dmg = baseDmg * tierScale * (1f + 0.25f * GetBulletLevel(gunId)) * (1f + TotalGunDamageDelta);

            // Rounded damage never drops below 1.
            int finalDmg = Mathf.Max(1, Mathf.RoundToInt(dmg));

            // The sphere sits 0.52 × reach ahead with radius 0.65 × reach, so it spans from 0.13 ×
            // reach behind the camera to 1.17 × reach ahead. The distance test below trims this to
            // the real reach.
            Vector3 center = origin + forward * (reach * 0.52f);

            // Trigger colliders are included here, unlike in the wall raycast.
            Collider[] cols = Physics.OverlapSphere(center, reach * 0.65f, -1, QueryTriggerInteraction.Collide);

            bool anyHit = false;
            HashSet<PirateCrewMember> hitPirates = new HashSet<PirateCrewMember>();
            HashSet<ScarecrowTestDummy> hitDummies = new HashSet<ScarecrowTestDummy>();
            HashSet<Creature> hitCreatures = new HashSet<Creature>();
            bool hitLeviathanThisSwing = false;

            foreach (var col in cols)
            {
                if (col == null) continue;
                // Any collider under a Player is skipped so the swing never hits players.
                if (col.GetComponentInParent<Player>() != null) continue;

                // Distance uses the nearest point on the collider, not its centre. When the camera
                // is inside the collider this point is the camera itself, which gives distance 0.
                Vector3 closest = col.ClosestPoint(origin);
                Vector3 delta = closest - origin;
                float dist = delta.magnitude;

                if (dist > reach) continue;

                // Anything within 0.35 skips the cone test, which also avoids the division by a
                // zero distance below.
                bool isClose = dist <= 0.35f;
                if (!isClose)
                {
                    Vector3 dirFromOrigin = delta / dist;
                    float dot = Vector3.Dot(forward, dirFromOrigin);
                    // minDot is a cosine. With 0, anything within 90° of forward passes; with 0.5,
                    // only within 60°.
                    if (dot < minDot) continue;
                }

                // Cobblestone blocks are exempt from the wall check, so they can still be struck
                // themselves.
                if (col.GetComponent<CobblestoneTempBlock>() == null && IsBlockedByCobblestoneWall(origin, closest, col))
                {
                    continue;
                }

                // 1. Hardened Meteor Cores (shattered for 3x mining yield)
                HardenedMeteorCore core = col.GetComponentInParent<HardenedMeteorCore>();
                // A meteor core uses up the whole collider: after mining it, the continue skips
                // every other target check.
                if (core != null)
                {
                    bool isDiamondPick = (gunId == "diamond_pickaxe");
                    // Shatter-armor swings mine with triple damage.
                    int mineDmg = shatterArmor ? finalDmg * 3 : finalDmg;
                    core.MineHit(mineDmg, isDiamondPick, closest);
                    anyHit = true;
                    continue;
                }

                // 2. Naval Mines (Diamond Pickaxe flawless disarmament & 150 coin payout bonus)
                if (gunId == "diamond_pickaxe" && col.gameObject.name.Contains("SeaMine"))
                {
                    GameObject mineRoot = col.transform.root != null ? col.transform.root.gameObject : col.gameObject;

                    // A mine that is being tracked gets its slot cleared and its index broadcast.
                    // An untracked mine is still destroyed and still pays out.
                    int foundIdx = leviathanMineObjs.IndexOf(mineRoot);
                    if (foundIdx >= 0)
                    {
                        leviathanMineObjs[foundIdx] = null;
                        if (IsMultiplayerConnected())
                        {
                            BroadcastWorldEventState(24, mineRoot.transform.position, foundIdx);
                        }
                    }

                    UnityEngine.Object.Destroy(mineRoot);

                    // An exception from the payout is discarded, so the mine is still gone and the
                    // notification still shows.
                    try
                    {
                        MoneyManager.AddMoney(150, Player.LocalPlayer);
                    }
                    catch { }

                    ShowNotification("DIAMOND PICKAXE: Disarmed & Salvaged Naval Sea Mine (+$150)!");
                    anyHit = true;
                    continue;
                }

                // No continue after the gull, so the same collider still goes through the checks
                // for other target kinds.
                if (col.gameObject.name.StartsWith("Reelbound_SwarmSeagull") || col.gameObject.name == "Reelbound_RainbowSeagull")
                {
                    HandleSwarmGullShot(col.gameObject);
                    anyHit = true;
                }

                PirateCrewMember pirate = col.GetComponentInParent<PirateCrewMember>();
                // The hash sets make a pirate, dummy or creature with several colliders take
                // damage once per swing.
                if (pirate != null && !pirate.IsDead && !hitPirates.Contains(pirate))
                {
                    hitPirates.Add(pirate);
                    int pDmg = shatterArmor ? Mathf.RoundToInt(finalDmg * 2.2f) : finalDmg;
                    DamagePirateCrew(pirate, pDmg, closest, false);
                    anyHit = true;
                }

                LeviathanBossTarget lTarget = col.GetComponentInParent<LeviathanBossTarget>();
                // The Leviathan is limited by one bool per swing. It takes damage only while the
                // nest is active, the boss root exists and its HP is above 0.
                if (lTarget != null && !hitLeviathanThisSwing && isLeviathanNestActive && leviathanBossRoot != null && leviathanHp > 0)
                {
                    hitLeviathanThisSwing = true;
                    // Shatter-armor swings deal triple damage to the Leviathan and 2.2 times
                    // damage to pirates.
                    int lDmg = shatterArmor ? Mathf.RoundToInt(finalDmg * 3.0f) : finalDmg;
                    DamageLeviathan(lDmg, closest, lTarget.IsHead, false);
                    anyHit = true;
                }

                KrakenTarget kTarget = col.GetComponentInParent<KrakenTarget>();
                // Kraken hits have no per-swing set, so each collider of a kraken target inside
                // the sphere deals damage.
                if (kTarget != null && isKrakenArenaActive)
                {
                    DamageKrakenTarget(kTarget, finalDmg, closest, false);
                    anyHit = true;
                }

                ScarecrowTestDummy dummy = col.GetComponentInParent<ScarecrowTestDummy>();
                if (dummy != null && !hitDummies.Contains(dummy))
                {
                    hitDummies.Add(dummy);
                    // A finisher always passes true for the special flag; otherwise isSpecial is
                    // passed through.
                    dummy.TakeHit(finalDmg, closest, isFinisher ? true : isSpecial, forward);
                    anyHit = true;
                }

                Creature enemy = col.GetComponentInParent<Creature>();
                if (enemy != null && !enemy.IsDead && !hitCreatures.Contains(enemy))
                {
                    hitCreatures.Add(enemy);
                    Vector3 dirFromPlayer = (enemy.transform.position - origin).normalized;
                    // Card bonus damage is added on top of finalDmg. Knockback is 11 along the
                    // player-to-enemy direction for finishers and 5.5 otherwise, plus 2.5 upward.
                    enemy.LocalHit(col.transform, closest, dirFromPlayer, Player.LocalPlayer,
                        finalDmg + GetCardBonusDamage(enemy, finalDmg, 0f), true,
                        dirFromPlayer * (isFinisher ? 11.0f : 5.5f) + Vector3.up * 2.5f,
                        false, false, false);
                    // Death is checked right after the hit so the kill is registered in the same
                    // swing.
                    if (enemy.IsDead) RegisterLocalKill(enemy.GetInstanceID(), closest, CleanKillTargetName(enemy.name));
                    ApplyCardHitEffects(enemy, closest, finalDmg, false);

                    if (HasDragonsBreathFire)
                    {
                        IgniteTargetWithDragonsBreath(enemy, closest, finalDmg);
                    }

                    anyHit = true;
                }
            }

            // Every creature struck this swing is pulled together in one call after the loop.
            if (HasTidalVortex && hitCreatures.Count > 0) PullWithAbyssalVortex(hitCreatures, finalDmg);

            // Mana cost and hit particles apply only when something was struck; a missed swing
            // costs nothing here.
            if (anyHit)
            {
                if (gunId == "energy_sword")
                {
                    // The developer infinite-ammo mode skips the mana cost, as it does in the
                    // lunge.
                    if (!(debugInfiniteAmmo && IsDeveloperAccount()))
                    {
                        // Each landed Energy Sword swing costs 4 mana
                        playerMana = Mathf.Max(0f, playerMana - 4.0f);
                    }
                }
                else if (gunId == "keyblade")
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Spawn3DFxPart(PrimitiveType.Sphere, origin + forward * 1.4f + UnityEngine.Random.insideUnitSphere * 0.5f,
                            UnityEngine.Random.rotation, Vector3.one * 0.12f, new Color(1f, 0.92f, 0.25f), 0.35f,
                            UnityEngine.Random.onUnitSphere * 5f, false);
                    }
                }
                else if (gunId == "diamond_pickaxe")
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Spawn3DFxPart(PrimitiveType.Sphere, origin + forward * 1.5f + UnityEngine.Random.insideUnitSphere * 0.3f,
                            UnityEngine.Random.rotation, Vector3.one * 0.14f, new Color(0.20f, 0.92f, 0.88f), 0.4f,
                            UnityEngine.Random.onUnitSphere * 6f + Vector3.up * 2.5f, true);
                    }
                }
            }
        }

        // ENERGY SWORD DASH-LUNGE STATE & METHODS
        private static float energySwordLungeTimer = 0f;
        /// <summary>
        /// Set only by the lunge in this file: 24 units per second for 0.22 s, about 5.3 units if
        /// the velocity stays constant.
        /// </summary>
        private static Vector3 energySwordLungeVel = Vector3.zero;

        private static void TryEnergySwordDashLunge()
        {
            Camera cam = GetPlayerCamera();
            Player p = Player.LocalPlayer;
            if (cam == null || p == null) return;

            // The lunge cost is looked up; the landed swing at the end adds its own 4 mana.
            float cost = GetSpellManaCost("energy_sword");
            // Without enough mana and outside developer infinite ammo, the lunge only plays a
            // click and shows a warning.
            if (playerMana < cost && !(debugInfiniteAmmo && IsDeveloperAccount()))
            {
                RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetLowAmmoClickClip(), 0.72f);
                ShowNotification("NOT ENOUGH MANA!");
                return;
            }

            Vector3 origin = cam.transform.position;
            Vector3 forward = cam.transform.forward;

            // Candidate sphere is centred 7 ahead with radius 8.5, covering from 1.5 behind the
            // camera to 15.5 ahead.
            Collider[] cols = Physics.OverlapSphere(origin + forward * 7.0f, 8.5f, -1, QueryTriggerInteraction.Collide);
            Transform bestTarget = null;
            // Starting at 0.55 means only targets within about 57° of the aim can be chosen; the
            // most centred one wins.
            float bestDot = 0.55f;

            foreach (var col in cols)
            {
                if (col == null) continue;
                if (col.GetComponentInParent<Player>() != null) continue;

                Creature c = col.GetComponentInParent<Creature>();
                PirateCrewMember pc = col.GetComponentInParent<PirateCrewMember>();
                LeviathanBossTarget lt = col.GetComponentInParent<LeviathanBossTarget>();
                ScarecrowTestDummy sd = col.GetComponentInParent<ScarecrowTestDummy>();

                // Only colliders belonging to a damageable kind can be a lunge target.
                if (c == null && pc == null && lt == null && sd == null) continue;

                Bounds b = col.bounds;
                Vector3 delta = b.center - origin;
                // Aim is scored toward the collider's bounds centre, which suits large colliders
                // better than their pivot.
                Vector3 dirToTarget = delta.normalized;
                float dot = Vector3.Dot(forward, dirToTarget);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    bestTarget = col.transform;
                }
            }

            Vector3 lungeDir;
            if (bestTarget != null)
            {
                // The lunge heads from the player body toward the chosen collider's transform, not
                // from the camera. With no target it follows the camera's forward, pitch included.
                lungeDir = (bestTarget.position - p.transform.position).normalized;
            }
            else
            {
                lungeDir = forward;
            }

            energySwordLungeVel = lungeDir * 24.0f;
            energySwordLungeTimer = 0.22f;

            // Mana is spent before the hit. For example, 100 mana with cost 20 leaves 80, and 76
            // if the swing lands.
            if (!(debugInfiniteAmmo && IsDeveloperAccount()))
            {
                playerMana = Mathf.Max(0f, playerMana - cost);
            }

            RoguelikePlugin.ProceduralGunAudio.PlayWeaponOneShot(RoguelikePlugin.ProceduralGunAudio.GetEnergySwordSlashClip(), 0.55f);

            // The lunge ends in an immediate finisher swing: base 125, reach 5.2, a 90° half-cone,
            // special, no armor shatter.
            PerformIconicMeleeHit("energy_sword", 125.0f, 5.2f, 0.0f, true, false, true);
        }

        private static bool TryInterceptDamageWithPowerRings(Vector3 hitOrigin)
        {
            // Needs at least one held ring and an expired scatter cooldown.
            if (heldPowerRingsCount <= 0 || powerRingScatterCooldown > 0f) return false;

            // At most 12 rings scatter; the held count is zeroed, so any rings beyond 12 are lost.
            int rings = Mathf.Min(12, heldPowerRingsCount);
            HasPowerRings = false;
            heldPowerRingsCount = 0;
            powerRingScatterCooldown = 1.25f; // Prevents infinitely burning through multi-projectile single-frame bursts

            // Play unique custom soundbite for scattering rings
            RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetPowerRingScatterClip(), 0.92f);

            SpawnScatteredPowerRings(hitOrigin + Vector3.up * 0.8f, rings);
            // Peers receive the same spawn point and ring count as the local scatter.
            BroadcastWorldEventState(18, hitOrigin + Vector3.up * 0.8f, rings);

            ShowNotification($"VELOCITY SPARKS SAVED YOU! Pick up your {rings} scattered rings within 5s!");
            // True means the rings were spent on this damage.
            return true;
        }

        private static void SpawnScatteredPowerRings(Vector3 origin, int count)
        {
            // One torus mesh is built per scatter and shared by every ring; each ring gets its own
            // material.
            Mesh torusMesh = RoguelikePlugin.CustomWeaponModels.BuildTorusMesh(0.24f, 0.06f, 16, 8);
            // The plain sprite shader is the fallback when no colored shader is available.
            Shader sh = RoguelikePlugin.CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");

            for (int i = 0; i < count; i++)
            {
                // Rings spread evenly around a circle; with 4 rings the angles are 0°, 90°, 180°
                // and 270°.
                float ang = ((float)i / Mathf.Max(1, count)) * Mathf.PI * 2f;
                GameObject ringGo = new GameObject("Reelbound_ScatteredPowerRing_" + i);
                ringGo.transform.position = origin;

                MeshFilter mf = ringGo.AddComponent<MeshFilter>();
                mf.sharedMesh = torusMesh;

                MeshRenderer mr = ringGo.AddComponent<MeshRenderer>();
                Material m = new Material(sh);
                m.color = new Color(1f, 0.85f, 0.12f);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0.85f);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.9f);
                mr.material = m;

                SphereCollider sc = ringGo.AddComponent<SphereCollider>();
                // The pickup trigger radius of 0.75 is much larger than the 0.24 ring, making
                // pickup forgiving.
                sc.isTrigger = true;
                sc.radius = 0.75f;

                ScatteredPowerRing spr = ringGo.AddComponent<ScatteredPowerRing>();
                
                // Each ring flies outward at 6.5 horizontally and 5.5–8.5 upward.
                float hVel = 6.5f;
                spr.Velocity = new Vector3(
                    Mathf.Cos(ang) * hVel,
                    UnityEngine.Random.Range(5.5f, 8.5f),
                    Mathf.Sin(ang) * hVel
                );
            }
        }

        private static void UnlockCustomGunAndNotify(string gunId, string msg)
        {
            // The guard keeps duplicate ids out of the unlocked list.
            if (!UnlockedCustomGuns.Contains(gunId))
            {
                UnlockedCustomGuns.Add(gunId);
            }
            // An existing cap is kept, so a gun whose cap was raised keeps that cap when unlocked
            // again.
            if (!standaloneMaxAmmo.ContainsKey(gunId))
            {
                standaloneMaxAmmo[gunId] = GetDefaultMaxAmmo(gunId);
            }
            // Ammo is refilled to the cap even when the gun was already unlocked.
            standaloneAmmo[gunId] = standaloneMaxAmmo[gunId];
            // The profile is saved before the jingle and notice.
            SaveCurrentProfile();
            
            // Play custom unlock jingle!
            RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetGunUnlockJingleClip(), 0.95f);
            
            ShowNotification(msg);
        }

        private static int GetDefaultMaxAmmo(string gunId)
        {
            // Any gun id not listed gets 10 rounds.
            if (gunId == "minigun") return 200;
            if (gunId == "golden_deagle") return 7;
            if (gunId == "raygun") return 20;
            if (gunId == "needler") return 20;
            if (gunId == "lancer_ar") return 50;
            if (gunId == "awp_sniper") return 10;
            if (gunId == "handsome_jack") return 8;
            if (gunId == "portal_gun" || gunId == "hookshot" || gunId == "energy_sword") return 100;
            return 10;
        }

        private static void SpawnHardenedMeteorCoreAt(Vector3 pos, bool broadcast)
        {
            RaycastHit hit;
            // Snaps the core to the ground by casting from 8 above down 24 units, so ground from 8
            // above to 16 below is found. If nothing is hit, the given position is kept.
            if (Physics.Raycast(pos + Vector3.up * 8f, Vector3.down, out hit, 24f, -21, QueryTriggerInteraction.Ignore))
            {
                // Sets the core 0.35 above the hit point.
                pos = hit.point + Vector3.up * 0.35f;
            }

            GameObject root = new GameObject("Reelbound_HardenedMeteorCore");
            root.transform.position = pos;

            // The melee sphere finds the core through this root collider; swings locate the core
            // with GetComponentInParent.
            SphereCollider sc = root.AddComponent<SphereCollider>();
            sc.radius = 0.72f;

            Shader sh = RoguelikePlugin.CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");
            Material darkRock = new Material(sh);
            darkRock.color = new Color(0.16f, 0.14f, 0.18f);
            Material cyanCrystal = new Material(sh);
            cyanCrystal.color = new Color(0.18f, 0.82f, 0.92f);

            GameObject core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Colliders on the visual primitives are removed so only the root sphere can be hit.
            UnityEngine.Object.Destroy(core.GetComponent<Collider>());
            core.transform.SetParent(root.transform, false);
            core.transform.localScale = new Vector3(1.05f, 0.85f, 1.05f);
            core.transform.localRotation = Quaternion.Euler(18f, 24f, 12f);
            core.GetComponent<Renderer>().material = darkRock;

            GameObject core2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            UnityEngine.Object.Destroy(core2.GetComponent<Collider>());
            core2.transform.SetParent(root.transform, false);
            core2.transform.localScale = new Vector3(0.95f, 0.9f, 0.95f);
            core2.transform.localRotation = Quaternion.Euler(-28f, 62f, 35f);
            core2.GetComponent<Renderer>().material = darkRock;

            Vector3[] spikes = new Vector3[]
            {
                new Vector3(0.35f, 0.42f, 0.18f),
                new Vector3(-0.38f, 0.34f, -0.22f),
                new Vector3(0.15f, 0.48f, -0.34f),
                new Vector3(-0.18f, 0.28f, 0.42f)
            };
            for (int i = 0; i < spikes.Length; i++)
            {
                GameObject spike = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                UnityEngine.Object.Destroy(spike.GetComponent<Collider>());
                spike.transform.SetParent(root.transform, false);
                // Crystal spikes sit at 0.68 of their offset and point outward along that offset.
                spike.transform.localPosition = spikes[i] * 0.68f;
                spike.transform.localScale = new Vector3(0.20f, 0.46f, 0.20f);
                spike.transform.up = spikes[i].normalized;
                spike.GetComponent<Renderer>().material = cyanCrystal;
            }

            Light glowL = root.AddComponent<Light>();
            glowL.type = LightType.Point;
            glowL.color = new Color(0.22f, 0.85f, 1.0f);
            glowL.range = 4.5f;
            glowL.intensity = 1.6f;

            HardenedMeteorCore mc = root.AddComponent<HardenedMeteorCore>();

            if (broadcast && IsMultiplayerConnected())
            {
                // Only broadcasts when asked to and connected, with event code 22.
                BroadcastWorldEventState(22, pos, 1);
            }
        }

        private static void SpawnKingdomChestAt(Vector3 pos, bool broadcast)
        {
            GameObject root = new GameObject("Reelbound_KingdomChest");
            root.transform.position = pos;
            Shader sh = RoguelikePlugin.CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");

            // Unlike the meteor core, the chest's primitives keep their default box colliders.
            GameObject chestBody = GameObject.CreatePrimitive(PrimitiveType.Cube);
            chestBody.transform.SetParent(root.transform, false);
            chestBody.transform.localScale = new Vector3(1.1f, 0.75f, 0.75f);
            Renderer bodyRen = chestBody.GetComponent<Renderer>();
            if (bodyRen != null)
            {
                Material m = new Material(sh);
                m.color = new Color(0.14f, 0.24f, 0.62f);
                bodyRen.material = m;
            }

            GameObject chestLid = GameObject.CreatePrimitive(PrimitiveType.Cube);
            chestLid.transform.SetParent(root.transform, false);
            chestLid.transform.localPosition = new Vector3(0f, 0.32f, 0f);
            chestLid.transform.localScale = new Vector3(1.15f, 0.16f, 0.8f);
            Renderer lidRen = chestLid.GetComponent<Renderer>();
            if (lidRen != null)
            {
                Material m = new Material(sh);
                m.color = new Color(0.98f, 0.82f, 0.16f);
                lidRen.material = m;
            }

            KingdomLootChest kc = root.AddComponent<KingdomLootChest>();

            if (broadcast && IsMultiplayerConnected())
            {
                // Only broadcasts when asked to and connected, with event code 21.
                BroadcastWorldEventState(21, pos, 1);
            }
        }

        private static void SyncStandaloneWeaponRig()
        {
            // No equipped gun is treated as the empty id.
            string id = EquippedCustomGunId ?? "";
            bool needsDeagleDual = (id == "golden_deagle" && UpgradedCustomGuns.Contains("golden_deagle"));
            // The Needler, Dragon Scimitar and Diamond Pickaxe get a second model from tier 3; the
            // pistol needs its upgrade flag; the Master Sword always has one.
            bool needsNeedlerDual = (id == "needler" && GetGunTier("needler") >= 3); // DUAL CRYSTALLIZERS AT T3!
            bool needsDragonDual = (id == "dragon_scimitar" && GetGunTier("dragon_scimitar") >= 3);
            bool needsPickDual = (id == "diamond_pickaxe" && GetGunTier("diamond_pickaxe") >= 3); // Off-hand T3
            bool needsMasterSwordFullMelee = (id == "master_sword");
            bool needsDual = (needsDeagleDual || needsNeedlerDual || needsDragonDual || needsPickDual || needsMasterSwordFullMelee);
            Camera cam = GetPlayerCamera();
            // The main model is current when the id matches, and either no gun is equipped or the
            // model exists under the camera; with no camera the parent is not checked.
            bool liveMatch = (standaloneRigGunId == id && (string.IsNullOrEmpty(id) || (standaloneRig != null && standaloneRig.Root != null && (cam == null || standaloneRig.Root.transform.parent == cam.transform))));
            // The off-hand is current when it is absent and not needed, or present and under the
            // camera when needed.
            bool liveDualMatch = (!needsDual ? (dualDeagleLeftRig == null) : (dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null && (cam == null || dualDeagleLeftRig.Root.transform.parent == cam.transform)));

            // Rebuilds only on a mismatch, so calling this every frame is cheap.
            if (liveMatch && liveDualMatch)
            {
                return;
            }

            // Both models are torn down together, even if only one was out of date.
            if (standaloneRig != null && standaloneRig.Root != null)
            {
                UnityEngine.Object.Destroy(standaloneRig.Root);
            }
            standaloneRig = null;

            if (dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null)
            {
                UnityEngine.Object.Destroy(dualDeagleLeftRig.Root);
            }
            dualDeagleLeftRig = null;

            // The id is recorded even if no model is built. Since liveMatch then needs a non-null
            // rig, a failed or camera-less build is retried on the next call.
            standaloneRigGunId = id;
            if (!string.IsNullOrEmpty(id) && cam != null)
            {
                try
                {
                    // A failed build leaves no main model and no off-hand.
                    standaloneRig = RoguelikePlugin.CustomWeaponModels.BuildModel(id, null, cam.transform);
                }
                catch
                {
                    standaloneRig = null;
                }

                // The scuba kit model is built but hidden.
                if (id == "scuba_kit" && standaloneRig != null && standaloneRig.Root != null)
                {
                    standaloneRig.Root.SetActive(false);
                }

                // The off-hand is built only after the main model succeeds.
                if (needsDual && standaloneRig != null)
                {
                    // The order decides which off-hand is used: defender, then cobblestone
                    // off-hand, then shield. The pistol and Needler fall through to a mirrored
                    // copy of the main gun.
                    if (needsDragonDual)
                    {
                        dualDeagleLeftRig = RoguelikePlugin.CustomWeaponModels.BuildModel("dragon_defender", null, cam.transform);
                    }
                    else if (needsPickDual)
                    {
                        dualDeagleLeftRig = RoguelikePlugin.CustomWeaponModels.BuildModel("cobblestone_offhand", null, cam.transform);
                    }
                    else if (needsMasterSwordFullMelee)
                    {
                        dualDeagleLeftRig = RoguelikePlugin.CustomWeaponModels.BuildModel("hylian_shield", null, cam.transform);
                    }
                    else
                    {
                        // In dual aim the main gun sits 0.13 to the right and the copy 0.13 to the
                        // left, both level.
                        standaloneRig.AdsLocalPos = new Vector3(0.13f, -0.07f, 0.36f);
                        standaloneRig.AdsLocalRot = Vector3.zero;

                        dualDeagleLeftRig = RoguelikePlugin.CustomWeaponModels.BuildModel(id, null, cam.transform);
                        if (dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null)
                        {
                            // Mirrors the copy across the view: x is forced negative, and the y
                            // and z Euler angles are negated.
                            dualDeagleLeftRig.BaseLocalPos = new Vector3(
                                -Mathf.Abs(dualDeagleLeftRig.BaseLocalPos.x),
                                dualDeagleLeftRig.BaseLocalPos.y,
                                dualDeagleLeftRig.BaseLocalPos.z
                            );
                            dualDeagleLeftRig.AdsLocalPos = new Vector3(-0.13f, -0.07f, 0.36f);

                            dualDeagleLeftRig.BaseLocalRot = new Vector3(
                                dualDeagleLeftRig.BaseLocalRot.x,
                                -dualDeagleLeftRig.BaseLocalRot.y,
                                -dualDeagleLeftRig.BaseLocalRot.z
                            );
                            dualDeagleLeftRig.AdsLocalRot = Vector3.zero;

                            // The mirrored pose is applied now so the copy shows on the left
                            // before anything else moves it.
                            dualDeagleLeftRig.Root.transform.localPosition = dualDeagleLeftRig.BaseLocalPos;
                            dualDeagleLeftRig.Root.transform.localRotation = Quaternion.Euler(dualDeagleLeftRig.BaseLocalRot);
                        }
                    }
                }
            }
        }

        private static bool CheckDeadFlag(object obj, string name)
        {
            // A null object never counts as dead.
            if (obj == null) return false;

            // A field is tried first, then a public or non-public instance property with the same
            // name; only a value of true counts.
            object val = RoguelikePlugin.Refl.GetFieldValue(obj, name);
            if (val is bool && ((bool)val))
            {
                return true;
            }

            System.Reflection.PropertyInfo pi = obj.GetType().GetProperty(name,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (pi != null)
            {
                object pVal = pi.GetValue(obj, null);
                if (pVal is bool && ((bool)pVal)) return true;
            }
            return false;
        }

        private static bool IsPlayerDead(Player p)
        {
            // A missing or inactive player counts as dead.
            if (p == null || !p.gameObject.activeInHierarchy) return true;

            try
            {
                // Checks several possible flag names on the player, then on its vitals.
                if (CheckDeadFlag(p, "IsDead") || CheckDeadFlag(p, "_isDead") || CheckDeadFlag(p, "_localIsDead"))
                {
                    return true;
                }

                if (p.Vitals != null)
                {
                    if (CheckDeadFlag(p.Vitals, "_localIsDead") || CheckDeadFlag(p.Vitals, "IsDead") || CheckDeadFlag(p.Vitals, "_isDead"))
                    {
                        return true;
                    }
                    // Health at or below 0, or a health fraction at or below 0.001, also counts as
                    // dead.
                    if (p.Vitals.Health <= 0 || p.Vitals.HealthPercent <= 0.001f)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        private static Vector3 GetTruePlayerWorldPos()
        {
            // Each candidate is used only if it lies more than 1 unit from the world origin, so a
            // position left at zero is passed over. The order is driver seat, boat, movement body,
            // camera, then player transform.
            if (IsPlayerDrivingBoat() && BoatManager.Boat != null)
            {
                if (BoatManager.Boat.DriverPos != null)
                {
                    Vector3 driverPos = BoatManager.Boat.DriverPos.position;
                    if (driverPos.sqrMagnitude > 1.0f)
                    {
                        return BoatManager.Boat.DriverPos.position;
                    }
                }
                Vector3 boatPos = BoatManager.Boat.transform.position;
                if (boatPos.sqrMagnitude > 1.0f)
                {
                    return BoatManager.Boat.transform.position;
                }
            }

            Camera cam = GetPlayerCamera();
            Player p = Player.LocalPlayer;

            if (p != null && p.Movement != null)
            {
                Vector3 movePos = p.Movement.transform.position;
                if (movePos.sqrMagnitude > 1.0f)
                {
                    return p.Movement.transform.position;
                }
            }

            if (cam != null)
            {
                if (cam.transform.position.sqrMagnitude > 1.0f)
                {
                    return cam.transform.position;
                }
            }

            // This last fallback applies no origin test and gives Vector3.zero with no player.
            return p != null ? p.transform.position : Vector3.zero;
        }

        private static Vector3 GetTruePlayerForward()
        {
            Camera cam = GetPlayerCamera();
            if (cam != null)
            {
                // Flattens the camera's forward to the ground plane.
                Vector3 horFwd = cam.transform.forward;
                horFwd.y = 0f;
                // Looking almost straight up or down leaves a tiny flat vector; below 0.01 squared
                // length it falls through to the player's facing, then to world forward.
                if (horFwd.sqrMagnitude > 0.01f)
                {
                    return horFwd.normalized;
                }
            }
            Player p = Player.LocalPlayer;
            if (p != null)
            {
                Vector3 playerFwd = p.transform.forward;
                playerFwd.y = 0f;
                if (playerFwd.sqrMagnitude > 0.01f)
                {
                    return playerFwd.normalized;
                }
            }
            return Vector3.forward;
        }
    }
}

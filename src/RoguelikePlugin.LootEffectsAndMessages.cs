/*
 * Holds the in-world behaviours for loot, effects and networking. A hookshot claw flies forward
 * each frame and either yanks a struck creature, pirate or prop back to the hand or latches onto a
 * surface to pull the player. A meteor core pays out money once mined down, and a proximity chest
 * unlocks a weapon or pays a reward. A burn effect spawns short-lived ember particles and ticks
 * damage on creatures, and a primitive-built scarecrow dummy flashes, wobbles and burns when hit.
 * Plain data holders and FishNet broadcast structs follow. The behaviours share plugin-wide state
 * such as unlocked guns, gun tokens, the equipped gun id and the time-freeze flag.
 */
using BepInEx;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using FishNet.Connection;
using FishNet.Broadcast;
using TMPro;
using System.Linq;
using UnityEngine.AI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class HookshotClawProjectile : MonoBehaviour
        {
            /// <summary>
            /// Straight-line distance from startPos at which an unhit claw turns back toward the
            /// hand.
            /// </summary>
            public float MaxRange = 48f;
            public float Speed = 78f;

            /// <summary>
            /// Runs one of three phases per frame: latched (wait for the pull to end), outbound
            /// (sweep forward and test hits), or returning (fly back, dragging any yanked target).
            /// </summary>
            private void Update()
            {
                Player player = Player.LocalPlayer;
                // Without a local player there is no hand to anchor to, so the claw removes
                // itself.
                if (player == null) { Destroy(base.gameObject); return; }
                Vector3 handPos = GetChainAnchorPos(player);
                // The chain is refreshed before any early return, so it keeps following the hand
                // during the latched phase too.
                if (chainLr != null) { chainLr.SetPosition(0, handPos); chainLr.SetPosition(1, base.transform.position); }

                float dt = Time.deltaTime;
                // While latched, the claw stays at the wall point and only waits for
                // hookshotPullTimer to run down to zero.
                if (latchedPulling)
                {
                    if (hookshotPullTimer <= 0f) Destroy(base.gameObject);
                    return;
                }

                if (!returning)
                {
                    Vector3 nextPos = base.transform.position + Dir * Speed * dt;
                    // The ray covers this frame's step plus a 0.15 margin so thin colliders are
                    // not skipped. At Speed 78 and dt 0.016 the step is 1.248, giving a 1.398 ray.
                    // It checks all layers and includes triggers.
                    RaycastHit[] hits = Physics.RaycastAll(base.transform.position, Dir, (nextPos - base.transform.position).magnitude + 0.15f, ~0, QueryTriggerInteraction.Collide);
                    if (hits != null && hits.Length > 0)
                    {
                        // RaycastAll returns hits in no set order, so they are sorted
                        // nearest-first and the closest valid collider decides the outcome.
                        System.Array.Sort(hits, (a,b) => a.distance.CompareTo(b.distance));
                        for (int h = 0; h < hits.Length; h++)
                        {
                            Collider hitCol = hits[h].collider;
                            Creature targetC; PirateCrewMember targetP; LeviathanBossTarget targetL; bool props;
                            // Colliders that fail the validity check are skipped, and the loop
                            // moves on to the next farther hit.
                            if (IsValidHookshotCollider(hitCol, out targetC, out targetP, out targetL, out props))
                            {
                                // A creature, pirate, leviathan or prop starts the return phase;
                                // any other valid collider counts as a surface to latch onto.
                                if (targetC != null || targetP != null || props || targetL != null)
                                {
                                    if (targetC != null)
                                    {
                                        // Creatures take 45 damage with a knockback of six units
                                        // back along -Dir; exceptions from the hit are swallowed
                                        // so the claw still returns.
                                        try { ((Item)targetC).LocalHit(hitCol.transform, hits[h].point, Dir, player, 45, true, -Dir * 6f, false, false, false); } catch { }
                                        yankedTarget = targetC.transform;
                                    }
                                    else if (targetP != null)
                                    {
                                        try { DamagePirateCrew(targetP, 45, hits[h].point, false); } catch { }
                                        yankedTarget = targetP.transform;
                                    }
                                    else if (props)
                                    {
                                        yankedTarget = hitCol.transform;
                                    }
                                    else if (targetL != null)
                                    {
                                        // No yanked target is assigned in this branch, so the
                                        // leviathan only takes damage and is not dragged.
                                        try { DamageLeviathan(45, hits[h].point, targetL.IsHead, false); } catch { }
                                    }

                                    // The rigidbody is cached so the return phase can pin the
                                    // physics body as well as the transform.
                                    yankedRb = yankedTarget != null ? yankedTarget.GetComponent<Rigidbody>() : null;
                                    returning = true;
                                    ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetHookshotLatchClip(), 0.48f);
                                    return;
                                }
                                else
                                {
                                    base.transform.position = hits[h].point;
                                    // The pull end point sits 1.15 units back along the flight
                                    // direction and 0.45 up from the hit, so the pulled player
                                    // stops short of the surface and slightly above it.
                                    hookshotPullTarget = hits[h].point - Dir * 1.15f + Vector3.up * 0.45f;
                                    hookshotPullTimer = 1.85f; latchedPulling = true;
                                    ProceduralGunAudio.PlayWeaponOneShot(ProceduralGunAudio.GetHookshotLatchClip(), 0.48f);
                                    return;
                                }
                            }
                        }
                    }
                    // No valid hit this frame, so the claw advances the full step.
                    base.transform.position = nextPos;
                    if (Vector3.Distance(startPos, base.transform.position) >= MaxRange) returning = true;
                }
                else
                {
                    // The return target is recomputed every frame from the live hand position, so
                    // the claw homes in on a moving player.
                    Vector3 returnDir = handPos - base.transform.position;
                    float rMagn = returnDir.magnitude;
                    // Within 2.2 units of the hand the claw is done; yanked targets are released
                    // at that point.
                    if (rMagn < 2.2f) { Destroy(base.gameObject); return; }
                    // The return speed is 1.15 times outbound, so 78 becomes 89.7 units per
                    // second.
                    base.transform.position += (returnDir / rMagn) * Speed * 1.15f * dt;
                    if (yankedTarget != null)
                    {
                        yankedTarget.position = base.transform.position;
                        // Velocity is zeroed so physics does not fight the per-frame position
                        // override while the target is dragged.
                        if (yankedRb != null) { yankedRb.position = base.transform.position; yankedRb.velocity = Vector3.zero; }
                    }
                }
            }
        }

        /// <summary>
        /// Mineable object with 180 health that pays out and unlocks a weapon when reduced to zero.
        /// </summary>
        public class HardenedMeteorCore : MonoBehaviour
        {
            public int Hp = 180;
            /// <summary>
            /// Each call subtracts dmg. For example, three pickaxe hits of 60 take 180 to 0, and
            /// the third hit pays out.
            /// </summary>
            public void MineHit(int dmg, bool isPickaxe, Vector3 hitPos)
            {
                Hp -= dmg;
                if (Hp > 0)
                {
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetHitmarkerClip(), 0.55f);
                    // The scale is set to a fixed 0.92, not multiplied, so repeated hits do not
                    // keep shrinking it.
                    base.transform.localScale = Vector3.one * 0.92f;
                }
                else if (Hp <= 0)
                {
                    // Mining with the pickaxe pays double: 600 against 300.
                    int mineReward = isPickaxe ? 600 : 300;
                    try { MoneyManager.AddMoney(mineReward, Player.LocalPlayer, (Currency)0); } catch { }
                    if (isPickaxe)
                    {
                        // The unlock happens only the first time; later pickaxe kills fall through
                        // to the token roll or the money message.
                        if (!UnlockedCustomGuns.Contains("diamond_pickaxe")) UnlockCustomGunAndNotify("diamond_pickaxe", "DIAMOND PICKAXE UNLOCKED from Hardened Meteor Core!");
                        // There is a 25% chance of an extra gun token on a pickaxe kill.
                        if (UnityEngine.Random.value < 0.25f) { GunTokens++; ShowNotification("DIAMOND PICKAXE BONUS! +1 Gun Token & +$600!"); }
                        else ShowNotification("METEOR CORE MINED! +$600!");
                    }
                    else
                    {
                        ShowNotification("METEOR CORE SHATTERED! +$300 (Mine with Bedrock-Biter for $600 + Token chance!)");
                    }
                    // The event is shared with other players, with type code 22, before the core
                    // is destroyed locally.
                    if (IsMultiplayerConnected()) BroadcastWorldEventState(22, base.transform.position, 0);
                    Destroy(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Chest that opens after the local player stands near it long enough, then destroys
        /// itself.
        /// </summary>
        public class KingdomLootChest : MonoBehaviour
        {
            /// <summary>
            /// Accumulated open time in seconds. It is not reset when the player walks away, so
            /// progress carries over between visits.
            /// </summary>
            private float openProgress = 0f;
            private void Update()
            {
                Player localP = Player.LocalPlayer;
                if (localP == null) return;
                if (Vector3.Distance(localP.transform.position, base.transform.position) < 3.2f)
                {
                    // Having the keyblade equipped or unlocked speeds opening by half. The 0.4
                    // threshold then takes about 0.27 s instead of 0.4 s.
                    float openSpeed = (EquippedCustomGunId == "keyblade" || UnlockedCustomGuns.Contains("keyblade")) ? 1.5f : 1f;
                    openProgress += Time.deltaTime * openSpeed;
                    if (openProgress >= 0.4f)
                    {
                        // The first chest unlocks the keyblade; every later chest gives one token
                        // and $500 instead.
                        if (!UnlockedCustomGuns.Contains("keyblade")) UnlockCustomGunAndNotify("keyblade", "KINGDOM CHEST OPENED! Keyblade Unlocked!");
                        else { GunTokens++; try { MoneyManager.AddMoney(500, Player.LocalPlayer, (Currency)0); } catch { } ShowNotification("KINGDOM CHEST! +1 Gun Token & +$500!"); }
                        if (IsMultiplayerConnected()) BroadcastWorldEventState(21, base.transform.position, 0);
                        Destroy(base.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Single ember particle that drifts upward, shrinks and fades from yellow through orange
        /// to transparent dark red before removing itself.
        /// </summary>
        public class FireProjectileEmber : MonoBehaviour
        {
            public Vector3 Velocity;
            public float Age;
            public float MaxAge = 0.36f;
            public float StartScale = 0.14f;
            private Renderer rend;

            private void Start()
            {
                rend = base.GetComponent<Renderer>();
            }

            private void Update()
            {
                // Embers pause completely, including their age, while time is frozen.
                if (RoguelikePlugin.isTimeFrozen) return;
                float dt = Time.deltaTime;
                Age += dt;
                if (Age >= MaxAge) { Destroy(base.gameObject); return; }
                float life01 = Age / MaxAge;
                base.transform.position += Velocity * dt;
                // A constant 3.2 units/s² upward acceleration makes embers rise like heated air.
                Velocity += new Vector3(0f, 3.2f, 0f) * dt;
                // Shrinks to 15% of the start size by the end of life; at the default 0.14 it ends
                // near 0.021.
                float scale = Mathf.Lerp(StartScale, StartScale * 0.15f, life01);
                base.transform.localScale = Vector3.one * scale;
                if (rend != null && rend.material != null)
                {
                    // In the first 35% of life the colour goes from pale yellow to orange. The
                    // remaining 65% goes from orange-red to a dark red whose alpha reaches zero,
                    // so the ember fades out just before it is destroyed.
                    Color c = life01 < 0.35f ? Color.Lerp(new Color(1f, 0.96f, 0.45f, 0.95f), new Color(1f, 0.48f, 0.08f, 0.92f), life01 / 0.35f) : Color.Lerp(new Color(1f, 0.42f, 0.06f, 0.88f), new Color(0.55f, 0.1f, 0.04f, 0f), (life01 - 0.35f) / 0.65f);
                    rend.material.color = c;
                    // Shaders that read _BaseColor rather than the main colour get the same tint.
                    if (rend.material.HasProperty("_BaseColor")) rend.material.SetColor("_BaseColor", c);
                }
            }
        }

        /// <summary>
        /// Damage-over-time component attached to a creature that spawns embers around it and deals
        /// periodic hits until the timer runs out.
        /// </summary>
        public class BurningCreatureEffect : MonoBehaviour
        {
            public Creature TargetCreature;
            public float BurnRemaining = 4.2f;
            public int TickDamage = 12;
            /// <summary>
            /// The first tick lands after 0.55 s and later ticks every 0.6 s, so a 4.2 s burn deals
            /// about seven ticks.
            /// </summary>
            private float tickTimer = 0.55f;
            private float flameSpawnTimer = 0f;
            
            private void Update()
            {
                if (TargetCreature == null || TargetCreature.IsDead || !TargetCreature.gameObject.activeInHierarchy)
                {
                    // Only this component is destroyed, never the creature's GameObject.
                    Destroy(this);
                    return;
                }
                float dt = Time.deltaTime;
                BurnRemaining -= dt;
                if (BurnRemaining <= 0f) { Destroy(this); return; }

                flameSpawnTimer -= dt;
                if (flameSpawnTimer <= 0f)
                {
                    // Embers spawn about every 0.055 s, roughly 18 per second, at random points
                    // within 0.55 of a spot slightly above the creature.
                    flameSpawnTimer = 0.055f;
                    Vector3 hpos = TargetCreature.transform.position + Vector3.up * 0.35f + UnityEngine.Random.insideUnitSphere * 0.55f;
                    RoguelikePlugin.SpawnFireEmberParticle(hpos, new Vector3(UnityEngine.Random.Range(-0.9f, 0.9f), UnityEngine.Random.Range(1.6f, 3.4f), UnityEngine.Random.Range(-0.9f, 0.9f)), UnityEngine.Random.Range(0.18f, 0.34f), UnityEngine.Random.Range(0.28f, 0.48f));
                }

                tickTimer -= dt;
                if (tickTimer <= 0f)
                {
                    tickTimer = 0.6f;
                    // Each tick deals at least 5 damage, credited to the local player, with no
                    // knockback.
                    try { ((Item)TargetCreature).LocalHit(TargetCreature.transform, TargetCreature.transform.position + Vector3.up * 0.3f, Vector3.up, Player.LocalPlayer, Mathf.Max(5, TickDamage), false, Vector3.zero, false, false, false); } catch { }
                }
            }
        }

        /// <summary>
        /// State for one flame spot with lifetime, scale and damage timer. The tongue arrays are
        /// parallel, indexed per flame tongue.
        /// </summary>
        private class SolarFlameNode
        {
            public GameObject Go;
            public Vector3 Pos;
            public float Life, MaxLife, BaseScale, DamageTimer;
            public bool VisualOnly;
            public Transform[] Tongues;
            public Vector3[] TongueBaseScales;
            public float[] TonguePhases;
        }

        /// <summary>
        /// One version heading and its bullet lines. Bullets starts as an empty list, never null.
        /// </summary>
        private class ChangelogVersionEntry
        {
            public string Version;
            public List<string> Bullets = new List<string>();
        }

        /// <summary>
        /// Target dummy that shows damage numbers, flashes, wobbles on a damped spring and can
        /// burn. It is built entirely from primitives by Spawn.
        /// </summary>
        public class ScarecrowTestDummy : MonoBehaviour
        {
            private float hitFlashTimer = 0f;
            private List<Renderer> rends = new List<Renderer>();
            private List<Color> origCols = new List<Color>();
            private float wobbleAngle = 0f;
            private float wobbleVel = 0f;
            private Vector3 wobbleAxis = Vector3.right;
            private float burnRemaining = 0f;
            private float burnTickTimer = 0f;
            private int burnTickDmg = 10;

            /// <summary>
            /// Builds the dummy at groundPos, facing lookDir flattened onto the ground. A
            /// near-vertical or zero lookDir falls back to world forward.
            /// </summary>
            public static ScarecrowTestDummy Spawn(Vector3 groundPos, Vector3 lookDir)
            {
                GameObject go = new GameObject("Reelbound_ScarecrowDummy");
                go.transform.position = groundPos;
                Vector3 flat = new Vector3(lookDir.x, 0f, lookDir.z);
                if (flat.sqrMagnitude < 0.01f) flat = Vector3.forward;
                go.transform.rotation = Quaternion.LookRotation(flat.normalized);

                Shader sh = CustomWeaponModels.GetColoredShader();
                // Helper that makes a coloured primitive child. Its default collider is removed so
                // only the Body box and Head sphere receive hits, and each part gets its own
                // material so flashes can recolour it.
                Func<string, Transform, PrimitiveType, Vector3, Vector3, Vector3, Color, GameObject> V = (n, p, t, lp, lr, ls, col) =>
                {
                    GameObject x = GameObject.CreatePrimitive(t);
                    x.name = n; x.transform.SetParent(p, false); x.transform.localPosition = lp; x.transform.localRotation = Quaternion.Euler(lr); x.transform.localScale = ls;
                    Collider c = x.GetComponent<Collider>(); if (c != null) UnityEngine.Object.Destroy(c);
                    Renderer r = x.GetComponent<Renderer>();
                    if (r != null) { Material m = new Material(sh); m.color = col; r.material = m; }
                    return x;
                };

                Color tan = new Color(0.42f, 0.26f, 0.14f);
                Color straw = new Color(0.76f, 0.62f, 0.4f);
                Color rust = new Color(0.56f, 0.24f, 0.16f);
                Color gold = new Color(0.92f, 0.78f, 0.28f);
                Color brick = new Color(0.78f, 0.16f, 0.14f);
                Color darkBrown = new Color(0.12f, 0.1f, 0.09f);
                Color eyeCol = new Color(1f, 0.74f, 0.18f);

                V("Post", go.transform, PrimitiveType.Cube, new Vector3(0, 1.02f, 0), Vector3.zero, new Vector3(0.11f, 2.04f, 0.11f), tan);
                V("Crossbar", go.transform, PrimitiveType.Cube, new Vector3(0, 1.44f, 0), Vector3.zero, new Vector3(1.48f, 0.09f, 0.09f), tan);

                // Body and Head are empty pivots carrying the hit colliders. Parts parented under
                // them tilt together when Update rotates the pivots, while Post and Crossbar stay
                // upright.
                GameObject body = new GameObject("Body");
                body.transform.SetParent(go.transform, false); body.transform.localPosition = new Vector3(0, 1.24f, 0);
                BoxCollider bodyCol = body.AddComponent<BoxCollider>();
                bodyCol.size = new Vector3(0.58f, 0.72f, 0.34f);

                V("TorsoCoat", body.transform, PrimitiveType.Cube, Vector3.zero, Vector3.zero, new Vector3(0.52f, 0.68f, 0.3f), rust);
                V("Belt", body.transform, PrimitiveType.Cube, new Vector3(0, -0.18f, 0), Vector3.zero, new Vector3(0.55f, 0.08f, 0.33f), darkBrown);
                V("ArmL", body.transform, PrimitiveType.Cube, new Vector3(-0.46f, 0.18f, 0), new Vector3(0, 0, 8f), new Vector3(0.46f, 0.18f, 0.18f), rust);
                V("ArmR", body.transform, PrimitiveType.Cube, new Vector3(0.46f, 0.18f, 0), new Vector3(0, 0, -8f), new Vector3(0.46f, 0.18f, 0.18f), rust);
                V("StrawL", body.transform, PrimitiveType.Cube, new Vector3(-0.74f, 0.14f, 0), new Vector3(0, 0, 14f), new Vector3(0.16f, 0.12f, 0.12f), gold);
                V("StrawR", body.transform, PrimitiveType.Cube, new Vector3(0.74f, 0.14f, 0), new Vector3(0, 0, -14f), new Vector3(0.16f, 0.12f, 0.12f), gold);
                V("StrawHem", body.transform, PrimitiveType.Cube, new Vector3(0, -0.37f, 0), Vector3.zero, new Vector3(0.48f, 0.12f, 0.26f), gold);

                GameObject head = new GameObject("Head");
                head.transform.SetParent(go.transform, false); head.transform.localPosition = new Vector3(0, 1.78f, 0);
                SphereCollider headCol = head.AddComponent<SphereCollider>();
                headCol.radius = 0.25f;

                V("HeadSack", head.transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0, 4f, -4f), new Vector3(0.38f, 0.38f, 0.36f), straw);
                V("EyeL", head.transform, PrimitiveType.Cube, new Vector3(-0.09f, 0.05f, 0.19f), new Vector3(0, 0, 12f), new Vector3(0.06f, 0.06f, 0.03f), eyeCol);
                V("EyeR", head.transform, PrimitiveType.Cube, new Vector3(0.09f, 0.05f, 0.19f), new Vector3(0, 0, -12f), new Vector3(0.06f, 0.06f, 0.03f), eyeCol);
                V("Mouth", head.transform, PrimitiveType.Cube, new Vector3(0, -0.07f, 0.19f), Vector3.zero, new Vector3(0.18f, 0.04f, 0.03f), darkBrown);
                V("HatBrim", head.transform, PrimitiveType.Cube, new Vector3(0, 0.20f, 0), new Vector3(-6f, 0, 4f), new Vector3(0.68f, 0.04f, 0.68f), gold);
                V("HatBand", head.transform, PrimitiveType.Cube, new Vector3(0, 0.25f, 0), new Vector3(-6f, 0, 4f), new Vector3(0.42f, 0.06f, 0.42f), brick);
                V("HatCrown", head.transform, PrimitiveType.Cube, new Vector3(0, 0.35f, 0), new Vector3(-6f, 0, 4f), new Vector3(0.38f, 0.18f, 0.38f), gold);

                ScarecrowTestDummy dm = go.AddComponent<ScarecrowTestDummy>();
                return dm;
            }

            /// <summary>
            /// Records each renderer and its starting colour in two parallel lists, so the hit
            /// flash can restore by matching index. TextMesh renderers are skipped.
            /// </summary>
            private void Start()
            {
                Renderer[] all = base.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < all.Length; i++)
                {
                    if (all[i] != null && all[i].material != null && all[i].GetComponent<TextMesh>() == null)
                    {
                        rends.Add(all[i]);
                        origCols.Add(all[i].material.color);
                    }
                }
            }

            /// <summary>
            /// Shows feedback, tints all parts, and kicks the wobble. Zero or negative damage is
            /// ignored entirely.
            /// </summary>
            public void TakeHit(int dmg, Vector3 hitPoint, bool isCrit, Vector3 pushDir)
            {
                if (dmg <= 0) return;
                // UI failures are swallowed so the flash and wobble still run.
                try
                {
                    if (!RoguelikePlugin.SuppressNormalHitsplats)
                    {
                        PlayerUI.AddDamageNumber(hitPoint, dmg, isCrit);
                    }
                    PlayerUI.AddHitMarker(hitPoint, isCrit);
                    if (HitmarkerManager.Instance != null) HitmarkerManager.Instance.AddHitMarker(hitPoint, isCrit);
                }
                catch { }

                hitFlashTimer = 0.1f;
                for (int i = 0; i < rends.Count; i++) { if (rends[i] != null && rends[i].material != null) { rends[i].material.color = isCrit ? new Color(1f, 0.85f, 0.25f) : new Color(1f, 0.35f, 0.25f); } }
                
                Vector3 flatPush = new Vector3(pushDir.x, 0f, pushDir.z);
                // The wobble axis is horizontal and perpendicular to the push, so the dummy tips
                // toward the push direction. A vertical push such as a burn tick leaves the
                // previous axis unchanged.
                if (flatPush.sqrMagnitude > 0.01f) wobbleAxis = Vector3.Cross(Vector3.up, flatPush.normalized).normalized;
                // Crits add 190 and normal hits 115 degrees per second of wobble speed; repeated
                // hits stack.
                wobbleVel += (isCrit ? 190f : 115f);
            }

            /// <summary>
            /// Relighting resets the burn to 4.2 s rather than adding time, and tick damage never
            /// goes below 8.
            /// </summary>
            public void Ignite(int tickDmg)
            {
                burnRemaining = 4.2f;
                burnTickDmg = Mathf.Max(8, tickDmg);
            }

            private void Update()
            {
                float dt = Time.deltaTime;
                // When the flash timer crosses zero, every part gets its recorded original colour
                // back.
                if (hitFlashTimer > 0f) { hitFlashTimer -= dt; if (hitFlashTimer <= 0f) { for (int i = 0; i < rends.Count; i++) { if (rends[i] != null && rends[i].material != null && i < origCols.Count) rends[i].material.color = origCols[i]; } } }
                if (Mathf.Abs(wobbleAngle) > 0.05f || Mathf.Abs(wobbleVel) > 0.05f)
                {
                    // A damped spring with stiffness 140 and damping 11 pulls the angle back to
                    // zero. The angle is clamped to ±22°, and integration stops once both angle
                    // and speed fall below 0.05.
                    float accel = -wobbleAngle * 140f - wobbleVel * 11f; wobbleVel += accel * dt; wobbleAngle = Mathf.Clamp(wobbleAngle + wobbleVel * dt, -22f, 22f);
                    for (int c = 0; c < base.transform.childCount; c++)
                    {
                        Transform ch = base.transform.GetChild(c);
                        if (ch.name == "Body" || ch.name == "Head") ch.localRotation = Quaternion.AngleAxis(wobbleAngle, wobbleAxis);
                    }
                }

                if (burnRemaining > 0f)
                {
                    burnRemaining -= dt;
                    burnTickTimer -= dt;
                    // The tick timer starts at zero, so the first burn tick lands on the next
                    // frame after igniting. Ticks then repeat every 0.45 s, about ten over a full
                    // burn.
                    if (burnTickTimer <= 0f)
                    {
                        burnTickTimer = 0.45f;
                        Vector3 burnPos = base.transform.position + Vector3.up * 1.25f;
                        // Burn ticks go through TakeHit, so they also show numbers, flash and
                        // nudge the wobble.
                        TakeHit(burnTickDmg, burnPos, false, Vector3.up);
                        RoguelikePlugin.SpawnFireEmberParticle(burnPos + UnityEngine.Random.insideUnitSphere * 0.25f, Vector3.up * 2.2f, 0.16f, 0.35f);
                    }
                }
            }
        }

        /// <summary>
        /// Screen-space particle for card border effects, with position, velocity, lifetime, size
        /// and colour.
        /// </summary>
        private struct CardBorderParticle
        {
            public float X, Y, VX, VY, Life, MaxLife, Size;
            public Color Col;
        }
        /// <summary>
        /// Ordered from lowest to highest rarity.
        /// </summary>
        public enum CardRarity { Common, Uncommon, Rare, Epic, Legendary }

        private struct DebugTpTarget { public string Label; public Vector3 Pos; public int IslandIdx; }
        /// <summary>
        /// Snapshot of a rigidbody's kinematic flag and velocities, kept so they can be put back
        /// after a freeze.
        /// </summary>
        private struct FrozenRbState { public Rigidbody rb; public bool wasKin; public Vector3 vel; public Vector3 angVel; }
        public enum PirateRole { BurstRifle, Pistol, WildAK47, Driver }

        /// <summary>
        /// Implementing IBroadcast lets FishNet send these structs as network broadcasts. Positions
        /// are stored as separate floats, a start point and an end point.
        /// </summary>
        public struct ReelboundFxSync : IBroadcast
        {
            public int SenderObjectId;
            public byte FxType;
            public int TargetObjectId;
            public float PosX, PosY, PosZ;
            public float EndX, EndY, EndZ;
        }

        /// <summary>
        /// Pairs a player's network object id with a gear id string.
        /// </summary>
        public struct ReelboundGearSync : IBroadcast
        {
            public int PlayerObjectId;
            public string GearId;
        }

        /// <summary>
        /// Lobby reward message carrying a numeric type and a string key.
        /// </summary>
        public struct ReelboundLobbyRewardSync : IBroadcast
        {
            public int RewardType;
            public string RewardKey;
        }

        /// <summary>
        /// Per-player scoreboard entry with kill, death and prestige counts and the last kill and
        /// death text.
        /// </summary>
        public struct ReelboundPlayerStatsSync : IBroadcast
        {
            public int PlayerObjectId;
            public string PlayerName;
            public int Kills;
            public int Deaths;
            public int Prestige;
            public string LastKill;
            public string LastDeath;
        }

        /// <summary>
        /// World event message carrying a numeric type, a position, a shared count and the sender's
        /// object id.
        /// </summary>
        public struct ReelboundWorldEventSync : IBroadcast
        {
            public int EventType;
            public float PosX, PosY, PosZ;
            public int SharedCount;
            public int SenderObjectId;
        }
    }
}

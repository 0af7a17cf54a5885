/*
 * Spawns and drives short-lived combat effects and pickups, and clears foliage around a portal. A
 * slash arc is a fading 15-point line that Spawn lays out once and Update slides forward. Power
 * rings fall, bounce, and are collected when the local player comes close, which raises a capped
 * shared counter and reapplies modifiers. Keyblade orbs are built by Spawn from primitives, a
 * trail and particles; each Update then spins the orb, steps it through portals, casts ahead and
 * calls Detonate for area damage. PortalSurface zeroes terrain detail cells and hides small
 * renderers nearby, saving what it changed so RestoreClearedFoliage can undo it once.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using System.Runtime.CompilerServices;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin
    {
        /// <summary>Short-lived slash arc that drifts forward and fades from its start to end colour.</summary>
        public partial class DragonScimitarSlashArc : MonoBehaviour
        {
            /// <summary>
            /// These defaults only matter for an arc added without Spawn, because Spawn always
            /// overwrites both: 0.2 s and 8 units/s for a normal swing, 0.34 s and 13 units/s for a
            /// special one.
            /// </summary>
            float maxAge = 0.26f;
            float speed = 11f;

            /// <summary>
            /// Builds the whole arc in one call: a new object at origin, this component with its
            /// timing and colours, and a LineRenderer whose 15 points are placed once here. Update
            /// later moves those points and never recomputes the shape. fwd is stored normalized,
            /// so the drift speed does not depend on the length of the vector passed in.
            /// </summary>
            public static void Spawn(Vector3 origin, Vector3 forward, Vector3 right, Vector3 up, bool isSpec)
            {
                GameObject go = new GameObject("Reelbound_DScimSlash");
                go.transform.position = origin;
                DragonScimitarSlashArc comp = go.AddComponent<DragonScimitarSlashArc>();
                comp.fwd = forward.normalized;
                comp.maxAge = isSpec ? 0.34f : 0.2f;
                comp.speed = isSpec ? 13f : 8f;
                comp.startCol = isSpec ? new Color(1f, 0.22f, 0.14f, 1f) : new Color(0.95f, 0.26f, 0.22f, 0.9f);
                comp.endCol = isSpec ? new Color(1f, 0.84f, 0.22f, 0.95f) : new Color(0.85f, 0.08f, 0.08f, 0.7f);

                // World-space points let Update move the arc by adding an offset to each stored
                // position. positionCount must match the 15 iterations of the loop below.
                LineRenderer lr = go.AddComponent<LineRenderer>();
                lr.useWorldSpace = true;
                lr.positionCount = 15;
                lr.startWidth = isSpec ? 0.14f : 0.07f;
                lr.endWidth = isSpec ? 0.04f : 0.02f;
                lr.numCornerVertices = 2;
                lr.numCapVertices = 2;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                // If the shader is not found, the renderer keeps whatever material it already has
                // and only the colours below are set.
                Shader spriteShader = Shader.Find("Sprites/Default");
                if (spriteShader != null) lr.material = new Material(spriteShader);
                lr.startColor = comp.startCol;
                lr.endColor = comp.endCol;
                comp.lr = lr;

                // Picks the plane of the arc. A special swing uses the plain right axis plus an
                // axis that is mostly forward, giving a wide sweep ahead of the origin. A normal
                // swing tilts right downward and mixes forward with up, giving a narrower diagonal
                // cut.
                float arcScale = isSpec ? 2.15f : 1.25f;
                Vector3 right2 = isSpec ? right : (right * 0.78f - up * 0.62f).normalized;
                Vector3 up2 = isSpec ? (up * 0.2f + forward * 0.98f).normalized : (forward * 0.85f + up * 0.52f).normalized;
                float fanAngle = isSpec ? 140f : 95f;
                for (int i = 0; i < 15; i++)
                {
                    // t runs from 0 to 1, so the angle spans minus half to plus half of fanAngle.
                    // For a special swing, i=0 gives -70°; sin(-70°)·2.15 places that end about
                    // 2.02 units along -right2.
                    float t = i / 14f;
                    float angleDeg = (t - 0.5f) * fanAngle;
                    float angleRad = angleDeg * Mathf.Deg2Rad;
                    // The cosine term minus 0.65 lifts the middle and drops the ends. At the
                    // centre (angle 0) with a special swing, (1-0.65)·2.15·0.72 ≈ 0.54 units along
                    // up2. At ±70°, (0.342-0.65)·2.15·0.72 ≈ -0.48.
                    Vector3 p = origin + right2 * (Mathf.Sin(angleRad) * arcScale) + up2 * ((Mathf.Cos(angleRad) - 0.65f) * arcScale * 0.72f);
                    lr.SetPosition(i, p);
                }
            }

            void Update()
            {
                // The object is destroyed on the first frame age reaches maxAge, so t below stays
                // under 1 and the fade never goes negative.
                age += Time.deltaTime;
                if (age >= maxAge)
                {
                    Destroy(gameObject);
                    return;
                }
                float t = age / maxAge;
                float fade = 1f - t;
                if (lr != null)
                {
                    // The same offset is added to every point, so the arc keeps its shape while
                    // drifting speed units per second along fwd.
                    Vector3 shift = fwd * (speed * Time.deltaTime);
                    for (int i = 0; i < lr.positionCount; i++)
                        lr.SetPosition(i, lr.GetPosition(i) + shift);
                    // Alpha is scaled linearly by the remaining life. With maxAge 0.2 and age 0.1,
                    // fade is 0.5, so a normal arc's start alpha of 0.9 becomes 0.45. RGB stays
                    // fixed.
                    lr.startColor = new Color(startCol.r, startCol.g, startCol.b, startCol.a * fade);
                    lr.endColor = new Color(endCol.r, endCol.g, endCol.b, endCol.a * fade);
                }
            }
        }

        /// <summary>
        /// Plain mutable record with a world position, damage amount, two style flags, an age pair
        /// and a 2D offset. It has no behaviour, so Age only changes when whatever holds the entry
        /// advances it.
        /// </summary>
        private class OsrsHitsplatEntry
        {
            public Vector3 WorldPos;
            public int Damage;
            public bool IsSpecial;
            public bool IsRainbow;
            public float Age;
            public float MaxAge;
            public Vector2 Jitter;
        }


        /// <summary>
        /// Collectible ring. Non-shoreline rings fall under their own gravity and bounce on a flat
        /// floor. Both kinds spin and are picked up by proximity to the local player every frame.
        /// </summary>
        public class ScatteredPowerRing : MonoBehaviour
        {
            /// <summary>
            /// Set by the spawner as the launch velocity. It is read and integrated only when
            /// IsPermanentShoreline is false, so shoreline rings stay where they were placed.
            /// </summary>
            public Vector3 Velocity;
            public bool IsPermanentShoreline = false;
            private float age = 0f;
            void Update()
            {
                float dt = Time.deltaTime;
                age += dt;
                // Non-shoreline rings expire after 5 seconds; shoreline rings stay permanently.
                if (!IsPermanentShoreline && age >= 5f) { Destroy(gameObject); return; }
                // Spins 240 degrees per second around world Y, independent of any tilt the ring
                // has.
                transform.Rotate(0f, 240f * dt, 0f, Space.World);
                if (!IsPermanentShoreline)
                {
                    // Gravity of 16 units/s² is applied before the position step (semi-implicit
                    // Euler), so a ring dropped from rest moves on its first frame.
                    Velocity += Vector3.down * 16f * dt;
                    transform.position += Velocity * dt;
                    // The floor is the fixed plane y = 0, and rings are held 0.35 above it.
                    // Terrain height is not consulted.
                    float groundLimit = 0f;
                    if (transform.position.y < groundLimit + 0.35f)
                    {
                        Vector3 n = transform.position;
                        n.y = groundLimit + 0.35f;
                        transform.position = n;
                        // Bounce: downward speed is flipped and scaled by 0.55, and horizontal
                        // speed loses 15%. A ring landing at -10 units/s leaves at 5.5, then at
                        // about 3.0 on the next bounce.
                        Velocity.y = Mathf.Abs(Velocity.y) * 0.55f;
                        Velocity.x *= 0.85f;
                        Velocity.z *= 0.85f;
                    }
                }
                // The player's position is raised 0.8 units, so the 2.2-unit pickup radius is
                // measured from roughly body height rather than the feet.
                Player local = Player.LocalPlayer;
                if (local != null && Vector3.Distance(local.transform.position + Vector3.up * 0.8f, transform.position) < 2.2f)
                {
                    // The shared counter is capped at 30; extra pickups still consume the ring and
                    // play the chime. RecomputeDeltas runs before the multiplayer modifiers are
                    // reapplied, so they are applied from the updated values.
                    heldPowerRingsCount = Mathf.Min(30, heldPowerRingsCount + 1);
                    RecomputeDeltas();
                    if (mpInstance != null) mpInstance.ApplyRoguelikeModifiers();
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPowerRingChimeClip(), 0.75f);
                    Destroy(gameObject);
                }
            }
        }

        // =====================================================================
        // KEYBLADE MAGIC SPARK VFX
        // =====================================================================
        public class KeybladeMagicOrbProjectile : MonoBehaviour
        {
            /// <summary>
            /// Kept normalized by Spawn and replaced by the portal's exit direction after a
            /// pass-through. Movement, knockback and portal rays all read it.
            /// </summary>
            public Vector3 Dir;
            /// <summary>
            /// Speed and Damage defaults are always overwritten by Spawn: 54 for Blizzaga, 44 for
            /// Firaga, and the passed damage.
            /// </summary>
            public float Speed = 46f;
            public bool IsBlizzaga;
            public int Damage = 75;
            private float age;
            /// <summary>
            /// The transform that Update spins: the ice shard cluster for Blizzaga, or the whole
            /// orb root for Firaga.
            /// </summary>
            private Transform spinCluster;
            /// <summary>
            /// The portal the orb last came out of. It is passed to the portal ray test so the orb
            /// does not immediately re-enter the surface it just exited.
            /// </summary>
            private PortalSurface lastExitPortal;
            /// <summary>
            /// Set once the orb has crossed any portal. Detonate reads it to stamp the shared
            /// portal-hit time.
            /// </summary>
            private bool passedThroughPortal;

            /// <summary>
            /// Assembles the orb from primitives, attaches this component with its tuning, and adds
            /// a trail and spark particles to the root. Blizzaga gets three rotated cube shards
            /// under a child cluster; Firaga gets an opaque core sphere inside a translucent shell.
            /// </summary>
            public static void Spawn(Vector3 pos, Vector3 dir, bool isBlizzaga, int dmg)
            {
                GameObject orbGo = new GameObject(isBlizzaga ? "Reelbound_KeybladeBlizzaga" : "Reelbound_KeybladeFiraga");
                orbGo.transform.position = pos;

                // Falls back to the weapon models' coloured shader only when the sprite shader
                // cannot be found.
                Shader coloredShader = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();

                if (isBlizzaga)
                {
                    GameObject clusterParent = new GameObject("IceCluster");
                    clusterParent.transform.SetParent(orbGo.transform, false);

                    var iceColors = new Color[] { new Color(0.55f, 0.94f, 1.0f, 0.95f), new Color(0.86f, 0.98f, 1.0f, 0.92f) };
                    var rots = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(45f, 35f, 20f), new Vector3(-35f, 55f, -30f) };
                    var sizes = new Vector3[] { new Vector3(0.24f, 0.24f, 0.48f), new Vector3(0.18f, 0.36f, 0.18f), new Vector3(0.32f, 0.16f, 0.16f) };

                    for (int i = 0; i < 3; i++)
                    {
                        GameObject shard = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        // Primitive colliders are removed so the visuals do not register in the
                        // orb's own Linecast and OverlapSphere checks.
                        Destroy(shard.GetComponent<Collider>());
                        shard.transform.SetParent(clusterParent.transform, false);
                        shard.transform.localRotation = Quaternion.Euler(rots[i]);
                        shard.transform.localScale = sizes[i];

                        Renderer r = shard.GetComponent<Renderer>();
                        if (r != null)
                        {
                            Material mat = new Material(coloredShader);
                            // The first shard takes the deeper cyan; the other two share the paler
                            // tint.
                            Color c = i == 0 ? iceColors[0] : iceColors[1];
                            mat.color = c;
                            // Shaders that expose _BaseColor ignore mat.color, so the tint is
                            // written there as well.
                            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
                            r.material = mat;
                        }
                    }

                    KeybladeMagicOrbProjectile oc = orbGo.AddComponent<KeybladeMagicOrbProjectile>();
                    oc.Dir = dir.normalized;
                    oc.Speed = 54f;
                    oc.IsBlizzaga = true;
                    oc.Damage = dmg;
                    oc.spinCluster = clusterParent.transform;
                }
                else
                {
                    // The inner sphere (0.34) sits inside a larger translucent sphere (0.5),
                    // giving a bright core with an orange glow around it.
                    GameObject core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    Destroy(core.GetComponent<Collider>());
                    core.transform.SetParent(orbGo.transform, false);
                    core.transform.localScale = Vector3.one * 0.34f;
                    Renderer rc = core.GetComponent<Renderer>();
                    if (rc != null)
                    {
                        Material mat = new Material(coloredShader);
                        mat.color = new Color(1.0f, 0.88f, 0.28f, 1.0f);
                        rc.material = mat;
                    }

                    GameObject outer = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    Destroy(outer.GetComponent<Collider>());
                    outer.transform.SetParent(orbGo.transform, false);
                    outer.transform.localScale = Vector3.one * 0.5f;
                    Renderer ro = outer.GetComponent<Renderer>();
                    if (ro != null)
                    {
                        Material mat = new Material(coloredShader);
                        mat.color = new Color(1.0f, 0.38f, 0.08f, 0.62f);
                        // Queues just above the standard transparent queue of 3000: the shell
                        // draws after ordinary transparent geometry, and the trail at 3003 draws
                        // after the shell.
                        mat.renderQueue = 3002;
                        ro.material = mat;
                    }

                    KeybladeMagicOrbProjectile oc = orbGo.AddComponent<KeybladeMagicOrbProjectile>();
                    oc.Dir = dir.normalized;
                    oc.Speed = 44f;
                    oc.IsBlizzaga = false;
                    oc.Damage = dmg;
                    // Firaga has no separate cluster, so the whole root spins. That root also
                    // carries the trail and particle system.
                    oc.spinCluster = orbGo.transform;
                }

                // Add trail renderer
                TrailRenderer tr = orbGo.AddComponent<TrailRenderer>();
                // The trail lasts 0.28 s and tapers to 0.02 wide. Its end colours have zero alpha,
                // so the tail fades out.
                tr.time = 0.28f;
                tr.startWidth = isBlizzaga ? 0.3f : 0.36f;
                tr.endWidth = 0.02f;
                tr.numCapVertices = 3;
                Material trailMat = new Material(coloredShader);
                trailMat.color = isBlizzaga ? new Color(0.45f, 0.92f, 1.0f, 0.85f) : new Color(1.0f, 0.45f, 0.1f, 0.88f);
                trailMat.renderQueue = 3003;
                tr.material = trailMat;
                tr.startColor = isBlizzaga ? new Color(0.75f, 0.98f, 1.0f, 0.95f) : new Color(1.0f, 0.84f, 0.25f, 0.95f);
                tr.endColor = isBlizzaga ? new Color(0.18f, 0.68f, 1.0f, 0.0f) : new Color(0.95f, 0.18f, 0.02f, 0.0f);
                tr.shadowCastingMode = ShadowCastingMode.Off;

                // Add tiny spark particles
                ParticleSystem ps = orbGo.AddComponent<ParticleSystem>();
                var mainPs = ps.main;
                // Particles are simulated in world space, so emitted sparks stay behind as the orb
                // moves. At 55 per second with lifetimes up to 0.38 s, about 21 are alive at once,
                // well under the cap of 80.
                mainPs.simulationSpace = ParticleSystemSimulationSpace.World;
                mainPs.startLifetime = new ParticleSystem.MinMaxCurve(0.18f, 0.38f);
                mainPs.startSpeed = new ParticleSystem.MinMaxCurve(0.8f, 2.8f);
                mainPs.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.1f);
                mainPs.startColor = isBlizzaga ? new ParticleSystem.MinMaxGradient(new Color(0.82f, 0.98f, 1f, 1f), new Color(0.28f, 0.82f, 1f, 0.9f)) : new ParticleSystem.MinMaxGradient(new Color(1f, 0.86f, 0.26f, 1f), new Color(1f, 0.28f, 0.04f, 0.9f));
                mainPs.maxParticles = 80;
                var emissionPs = ps.emission;
                emissionPs.rateOverTime = 55f;
                var shapePs = ps.shape;
                shapePs.shapeType = ParticleSystemShapeType.Sphere;
                shapePs.radius = 0.16f;

                // The material is white so the per-particle start colours show through unchanged.
                ParticleSystemRenderer psr = orbGo.GetComponent<ParticleSystemRenderer>();
                if (psr != null)
                {
                    Material pMat = new Material(coloredShader);
                    pMat.color = Color.white;
                    psr.material = pMat;
                    psr.shadowCastingMode = ShadowCastingMode.Off;
                }
            }

            /// <summary>
            /// Applies splash damage once per target around hitPos, rolls an elemental status,
            /// spawns debris, plays the impact sound and destroys the orb. Each Update path returns
            /// right after calling it.
            /// </summary>
            private void Detonate(Vector3 hitPos)
            {
                // Stamps the shared portal-hit time only for orbs that actually crossed a portal.
                if (passedThroughPortal)
                    PortalSurface.lastPortalShotHitTime = Time.unscaledTime;
                float radius = IsBlizzaga ? 3.8f : 3.4f;
                // Splash damage is a fraction of the direct damage, never below 1. With Damage 75,
                // Blizzaga splash is 60 and Firaga splash is round(56.25) = 56.
                int aoeDmg = Mathf.Max(1, Mathf.RoundToInt(Damage * (IsBlizzaga ? 0.80f : 0.75f)));

                // The query covers all layers and includes triggers, so trigger-only hitboxes
                // inside the radius are found too.
                Collider[] cols = Physics.OverlapSphere(hitPos, radius, ~0, QueryTriggerInteraction.Collide);
                // Targets often have several colliders. These sets, and the leviathan flag, ensure
                // each target takes damage and a status roll only once per detonation.
                HashSet<Creature> hitCreatures = new HashSet<Creature>();
                HashSet<PirateCrewMember> hitPirates = new HashSet<PirateCrewMember>();
                HashSet<ScarecrowTestDummy> hitDummies = new HashSet<ScarecrowTestDummy>();
                bool leviathanHit = false;

                for (int i = 0; i < cols.Length; i++)
                {
                    Collider col = cols[i];
                    if (col == null) continue;
                    // Colliders under any Player are skipped, so the blast never damages players.
                    if (col.GetComponentInParent<Player>() != null) continue;

                    float dSq = (col.ClosestPoint(hitPos) - hitPos).sqrMagnitude;
                    // A collider counts as a direct hit when its closest point is within √1.6 ≈
                    // 1.26 units of the impact, and then takes full Damage instead of the splash
                    // value.
                    bool direct = dSq < 1.6f;
                    int dealt = direct ? Damage : aoeDmg;

                    Creature c = col.GetComponentInParent<Creature>();
                    if (c != null && !c.IsDead && !hitCreatures.Contains(c))
                    {
                        hitCreatures.Add(c);
                        // Knockback is Dir scaled by 6, so targets are pushed along the orb's
                        // travel direction, including after a portal redirect.
                        c.LocalHit(col.transform, hitPos, Dir, Player.LocalPlayer, dealt, true, Dir * 6f, false, false, false);

                        if (IsBlizzaga)
                        {
                            // Blizzaga: 25% chance to add a freeze effect, skipped when the
                            // creature already has one so effects never stack.
                            if (UnityEngine.Random.value < 0.25f && c.GetComponent<CryoFreezeEffect>() == null)
                            {
                                c.gameObject.AddComponent<CryoFreezeEffect>();
                            }
                        }
                        else
                        {
                            // 25% chance to ignite the target
                            if (UnityEngine.Random.value < 0.25f)
                            {
                                // Burn damage per second is 1 scaled by a card multiplier and
                                // rounded, with a minimum of 1.
                                int burnDmgPerSec = Mathf.Max(1, Mathf.RoundToInt(1f * RoguelikePlugin.GetCardEffectMult("praise_the_gods")));
                                RoguelikePlugin.IgniteTargetWithDragonsBreath(c, hitPos, burnDmgPerSec);
                            }
                        }
                    }

                    PirateCrewMember pc = col.GetComponentInParent<PirateCrewMember>();
                    if (pc != null && !pc.IsDead && !hitPirates.Contains(pc))
                    {
                        hitPirates.Add(pc);
                        RoguelikePlugin.DamagePirateCrew(pc, dealt, hitPos, false);
                    }

                    LeviathanBossTarget lt = col.GetComponentInParent<LeviathanBossTarget>();
                    // The leviathan is damaged once per blast, and whether it counts as a head hit
                    // comes from the first of its colliders encountered in the overlap array.
                    if (lt != null && !leviathanHit)
                    {
                        leviathanHit = true;
                        RoguelikePlugin.DamageLeviathan(dealt, hitPos, lt.IsHead, false);
                    }

                    ScarecrowTestDummy sd = col.GetComponentInParent<ScarecrowTestDummy>();
                    if (sd != null && !hitDummies.Contains(sd))
                    {
                        hitDummies.Add(sd);
                        sd.TakeHit(dealt, hitPos, true, Dir);
                    }
                }

                // Burst of sparks on impact
                int burstCount = IsBlizzaga ? 18 : 16;
                for (int b = 0; b < burstCount; b++)
                {
                    // Each chunk flies in a random direction at 4.5 to 10.5 units/s plus a fixed
                    // upward push of 2.5, so the burst tends to rise.
                    Vector3 burstDir = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(4.5f, 10.5f) + Vector3.up * 2.5f;
                    // Ice alternates two tints on even and odd indices. Fire makes every third
                    // chunk yellow and the rest orange.
                    Color burstColor = IsBlizzaga
                        ? (b % 2 == 0 ? new Color(0.55f, 0.94f, 1.0f) : new Color(0.9f, 0.99f, 1.0f))
                        : (b % 3 == 0 ? new Color(1.0f, 0.88f, 0.24f) : new Color(1.0f, 0.34f, 0.06f));
                    Vector3 burstScale = IsBlizzaga
                        ? new Vector3(0.1f, 0.22f, 0.1f)
                        : Vector3.one * UnityEngine.Random.Range(0.14f, 0.26f);
                    RoguelikePlugin.Spawn3DFxPart(PrimitiveType.Cube, hitPos + UnityEngine.Random.insideUnitSphere * 0.25f, UnityEngine.Random.rotation, burstScale, burstColor, 0.45f, burstDir, IsBlizzaga);
                }

                // PROCEDURAL AUDIO: Magic impact element-specific chime
                ProceduralGunAudio.PlayOneShot(IsBlizzaga ? ProceduralGunAudio.GetKeybladeIceCastClip() : ProceduralGunAudio.GetKeybladeFireCastClip(), 0.85f);
                
                // Destroy runs last, so all damage and effects above use this orb's state first.
                Destroy(gameObject);
            }

            /// <summary>
            /// Per frame, in order: lifetime, spin, portal test, forward linecast, move, then a
            /// proximity check. A portal crossing or detonation ends the frame early.
            /// </summary>
            void Update()
            {
                float dt = Time.deltaTime;
                age += dt;
                // Hard lifetime of 3.5 s. At 54 units/s, a Blizzaga that never hits anything
                // covers about 189 units.
                if (age > 3.5f)
                {
                    Destroy(gameObject);
                    return;
                }

                if (spinCluster != null)
                {
                    spinCluster.Rotate((IsBlizzaga ? new Vector3(420f, 540f, 360f) : new Vector3(240f, 320f, 180f)) * dt, Space.Self);
                }

                // The intended position after this frame's step.
                Vector3 next = transform.position + Dir * Speed * dt;

                // Portal pass-through for keyblade spells (Firaga/Blizzaga).
                PortalSurface hitPortal;
                Vector3 exitPos, exitDir;
                float hitDist;
                // The portal ray reaches 0.35 units beyond this frame's travel, so a portal
                // slightly ahead is caught before the orb could skip past it.
                if (Dir.sqrMagnitude > 0.01f && PortalSurface.TryIntersectRay(
                        transform.position, Dir.normalized, Speed * dt + 0.35f, lastExitPortal,
                        out hitPortal, out _, out exitPos, out exitDir, out hitDist))
                {
                    lastExitPortal = hitPortal.LinkedPortal;
                    passedThroughPortal = true;
                    transform.position = exitPos;
                    Dir = exitDir;
                    // After teleporting, the frame ends without a linecast or proximity check;
                    // those run from the exit position next frame.
                    return;
                }

                RaycastHit hit;
                // The mask excludes layers 2 and 4, Unity's built-in Ignore Raycast and Water
                // layers, and triggers are ignored, so only solid geometry stops the orb here.
                if (Physics.Linecast(transform.position, next, out hit, ~((1 << 2) | (1 << 4)), QueryTriggerInteraction.Ignore))
                {
                    // A hit on a player does not detonate the orb; it continues to the next
                    // position this frame.
                    if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
                    {
                        Detonate(hit.point);
                        return;
                    }
                }
                transform.position = next;

                // A 1.05-unit proximity check that includes triggers lets the orb explode next to
                // enemies it would otherwise fly past. Colliders without one of the four target
                // types never set it off.
                Collider[] cols = Physics.OverlapSphere(transform.position, 1.05f, ~0, QueryTriggerInteraction.Collide);
                for (int i = 0; i < cols.Length; i++)
                {
                    if (cols[i] == null) continue;
                    if (cols[i].GetComponentInParent<Player>() != null) continue;
                    if (cols[i].GetComponentInParent<Creature>() != null || cols[i].GetComponentInParent<PirateCrewMember>() != null || cols[i].GetComponentInParent<LeviathanBossTarget>() != null || cols[i].GetComponentInParent<ScarecrowTestDummy>() != null)
                    {
                        Detonate(transform.position);
                        return;
                    }
                }
            }
        }

        // =====================================================================
        // PORTAL SURFACE
        // =====================================================================
        public partial class PortalSurface : MonoBehaviour
        {
            /// <summary>
            /// LinkedPortal is the exit used when something enters this surface. The orb reads it
            /// to remember which portal it came out of.
            /// </summary>
            public bool IsOrange = false;
            public PortalSurface LinkedPortal;

            MeshRenderer screenRend;
            Material screenMat;
            Mesh screenMesh;
            Vector3[] screenBaseVerts;
            Vector2[] screenUvs;

            Camera portalCam;
            RenderTexture portalRT;
            int rtW, rtH;

            /// <summary>
            /// Cleared at the start of each clearing pass and set by the first restore, so restore
            /// runs only once per clear.
            /// </summary>
            bool foliageRestored = false;

            /// <summary>
            /// Two independent passes, each inside its own try so a failure in one does not stop
            /// the other. The first zeroes terrain detail (grass) cells within 1.35 units
            /// horizontally of the portal and saves the original patches. The second disables small
            /// or foliage-named renderers near the portal and records them.
            /// </summary>
            void ClearFoliageAroundPortal()
            {
                foliageRestored = false;
                Vector3 center = transform.position;
                float radius = 1.35f;
                try
                {
                    foreach (Terrain terr in Terrain.activeTerrains)
                    {
                        if (terr == null || terr.terrainData == null) continue;
                        TerrainData td = terr.terrainData;
                        Vector3 origin = terr.transform.position;
                        Vector3 size = td.size;
                        // Skips terrains with a near-zero size, which would make the normalised
                        // coordinates below divide by almost nothing.
                        if (size.x <= 0.1f || size.z <= 0.1f) continue;

                        float nx = (center.x - origin.x) / size.x;
                        float nz = (center.z - origin.z) / size.z;
                        // The portal's position is normalised to 0..1 across the terrain, with a
                        // 5% margin so a portal just past an edge still clears cells on that edge.
                        if (nx < -0.05f || nx > 1.05f || nz < -0.05f || nz > 1.05f) continue;

                        int dw = td.detailWidth;
                        int dh = td.detailHeight;
                        if (dw <= 0 || dh <= 0 || td.detailPrototypes == null || td.detailPrototypes.Length == 0) continue;

                        // Converts to detail-map cells. For a 1000-unit terrain with a 1024-cell
                        // detail map, the radius is ceil(1.35/1000·1024)+1 = 3 cells, so the patch
                        // is at most 7×7.
                        int cx = Mathf.RoundToInt(nx * dw);
                        int cz = Mathf.RoundToInt(nz * dh);

                        int rx = Mathf.CeilToInt((radius / size.x) * dw) + 1;
                        int rz = Mathf.CeilToInt((radius / size.z) * dh) + 1;

                        // Clamping keeps the patch inside the map; near an edge the patch shrinks
                        // rather than failing.
                        int xMin = Mathf.Clamp(cx - rx, 0, dw - 1);
                        int xMax = Mathf.Clamp(cx + rx, 0, dw - 1);
                        int yMin = Mathf.Clamp(cz - rz, 0, dh - 1);
                        int yMax = Mathf.Clamp(cz + rz, 0, dh - 1);

                        int patchW = xMax - xMin + 1;
                        int patchH = yMax - yMin + 1;
                        if (patchW <= 0 || patchH <= 0) continue;

                        for (int layer = 0; layer < td.detailPrototypes.Length; layer++)
                        {
                            // The untouched read is kept as the undo copy, and only the clone is
                            // edited.
                            int[,] origData = td.GetDetailLayer(xMin, yMin, patchW, patchH, layer);
                            int[,] newData = (int[,])origData.Clone();
                            bool modified = false;

                            for (int y = 0; y < patchH; y++)
                            {
                                for (int x = 0; x < patchW; x++)
                                {
                                    // Each cell is tested at its centre (+0.5), and only cells
                                    // inside the true circle are zeroed, not the whole square
                                    // patch.
                                    float worldX = origin.x + ((xMin + x + 0.5f) / dw) * size.x;
                                    float worldZ = origin.z + ((yMin + y + 0.5f) / dh) * size.z;

                                    float dx = worldX - center.x;
                                    float dz = worldZ - center.z;
                                    if (dx * dx + dz * dz <= radius * radius)
                                    {
                                        if (newData[y, x] != 0)
                                        {
                                            newData[y, x] = 0;
                                            modified = true;
                                        }
                                    }
                                }
                            }

                            // A layer is saved and written back only if at least one non-zero cell
                            // changed, so untouched layers cost no restore work.
                            if (modified)
                            {
                                SavedTerrainPatch stp = new SavedTerrainPatch
                                {
                                    Data = td,
                                    Layer = layer,
                                    XBase = xMin,
                                    YBase = yMin,
                                    Orig = origData
                                };
                                savedDetailPatches.Add(stp);
                                td.SetDetailLayer(xMin, yMin, layer, newData);
                            }
                        }
                    }
                }
                catch { }

                try
                {
                    // A 2.8-unit cube centred on the portal reaches 1.4 units each way, close to
                    // the terrain radius.
                    Bounds localBounds = new Bounds(center, new Vector3(2.8f, 2.8f, 2.8f));
                    // Scans every Renderer in the scene on each call.
                    Renderer[] allRends = UnityEngine.Object.FindObjectsOfType<Renderer>();
                    foreach (Renderer r in allRends)
                    {
                        if (r == null || !r.enabled) continue;
                        // Excludes the portal's own visuals, players, other portals, boats, NPCs,
                        // creatures and items, so only scenery can be hidden.
                        if (r.transform.IsChildOf(transform)) continue;
                        if (r.GetComponentInParent<Player>() != null) continue;
                        if (r.GetComponentInParent<PortalSurface>() != null) continue;
                        if (r.GetComponentInParent<Boat>() != null) continue;
                        if (r.GetComponentInParent<NPCInteractable>() != null) continue;
                        if (r.GetComponentInParent<Creature>() != null) continue;
                        if (r.GetComponentInParent<Item>() != null) continue;

                        Bounds b = r.bounds;
                        if (b.Intersects(localBounds))
                        {
                            string gName = r.gameObject.name.ToLowerInvariant();
                            string pName = r.transform.parent != null ? r.transform.parent.name.ToLowerInvariant() : "";
                            // Matches foliage by case-insensitive substrings of the object's name
                            // or, for a shorter list of words, its parent's name.
                            bool isFoliage =
                                gName.Contains("grass") || gName.Contains("fern") || gName.Contains("flower") ||
                                gName.Contains("bush") || gName.Contains("weed") || gName.Contains("foliage") ||
                                gName.Contains("shrub") || gName.Contains("reed") || gName.Contains("plant") ||
                                gName.Contains("moss") || gName.Contains("leaf") || gName.Contains("leaves") ||
                                pName.Contains("grass") || pName.Contains("fern") || pName.Contains("flower") ||
                                pName.Contains("bush") || pName.Contains("weed") || pName.Contains("foliage");

                            // Anything with no collider on the same object and a bounds diagonal
                            // under 3.5 units is also treated as removable decoration.
                            bool isSmallDecoration = r.GetComponent<Collider>() == null && r.bounds.size.magnitude < 3.5f;

                            if (isFoliage || isSmallDecoration)
                            {
                                r.enabled = false;
                                hiddenFoliageRends.Add(r);
                            }
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Writes back each saved terrain patch, then re-enables each hidden renderer, and
            /// clears both lists so later clears start empty.
            /// </summary>
            public void RestoreClearedFoliage()
            {
                // Repeated calls after the first do nothing until ClearFoliageAroundPortal runs
                // again.
                if (foliageRestored) return;
                foliageRestored = true;
                try
                {
                    for (int i = 0; i < savedDetailPatches.Count; i++)
                    {
                        SavedTerrainPatch p = savedDetailPatches[i];
                        if (p.Data != null && p.Orig != null)
                        {
                            // Restores the unmodified original arrays captured before zeroing,
                            // putting back the exact previous grass density.
                            p.Data.SetDetailLayer(p.XBase, p.YBase, p.Layer, p.Orig);
                        }
                    }
                    savedDetailPatches.Clear();
                }
                catch { }

                try
                {
                    for (int i = 0; i < hiddenFoliageRends.Count; i++)
                    {
                        // Renderers destroyed since they were hidden compare equal to null and are
                        // skipped.
                        if (hiddenFoliageRends[i] != null)
                        {
                            hiddenFoliageRends[i].enabled = true;
                        }
                    }
                    hiddenFoliageRends.Clear();
                }
                catch { }
            }
        }
    }
}

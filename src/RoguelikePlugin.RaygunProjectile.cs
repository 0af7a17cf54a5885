/*
 * Simulates two kinds of weapon projectile as self-moving scene objects, plus a short-lived
 * expanding splash effect. Each static Spawn builds a GameObject with visual children and a
 * LineRenderer tail, then attaches the projectile component with its starting speed and damage.
 * Each frame, Update advances the projectile in a fixed order: portal test first, then a sphere
 * cast for impacts, then plain movement. The plasma bolt can ricochet once off a surface or the
 * water, then detonates with area damage; an upgraded needle shard steers toward a target. Portal
 * passage is stored in lastExitPortal and passedThroughPortal, and a detonation after portal
 * travel updates PortalSurface.lastPortalShotHitTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FishNet;
using FishNet.Managing;
using FishNet.Transporting;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Serializing;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using TMPro;
using Type = System.Type;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class PlasmaSplashVFX : MonoBehaviour
        {
            /// <summary>
            /// Default lifetime in seconds and peak size of the splash; the drawn radius only ever
            /// reaches 65% of maxRadius.
            /// </summary>
            float maxAge = 0.38f;
            float maxRadius = 4.2f;
            /// <summary>
            /// Drives the splash from age alone: it grows with an ease-out curve, fades both
            /// materials linearly, and destroys itself once age reaches maxAge.
            /// </summary>
            void Update()
            {
                age += Time.deltaTime;
                float t = Mathf.Clamp01(age / maxAge);
                if (t >= 1f) { Destroy(gameObject); return; }
                // Ease-out growth, with the default maxRadius of 4.2: at t = 0.5 the eased value
                // is 1 - 0.25 = 0.75, so r = 0.3 + 0.75 × (2.73 - 0.3) ≈ 2.12.
                float r = Mathf.Lerp(0.3f, maxRadius * 0.65f, 1f - Mathf.Pow(1f - t, 2f));
                if (sphere != null) sphere.transform.localScale = Vector3.one * r;
                if (ring != null) ring.transform.localScale = new Vector3(r * 1.6f, 0.025f, r * 1.6f);
                // The sphere fades from 0.65 alpha and the flatter ring from 0.85 alpha, both
                // reaching 0 at t = 1; at t = 0.5 these are 0.325 and 0.425.
                if (sMat != null) sMat.color = new Color(col.r, col.g, col.b, (1f - t) * 0.65f);
                if (rMat != null) rMat.color = new Color(col.r, col.g, col.b, (1f - t) * 0.85f);
            }
        }

        /// <summary>
        /// A plasma bolt that flies in a straight line at a fixed speed. It has one ricochet shared
        /// between solid surfaces and the water surface. It explodes on a targetable hit, a second
        /// surface contact, water contact without a ricochet left, or when its lifetime runs out.
        /// </summary>
        public class RaygunPlasmaProjectile : MonoBehaviour
        {
            public Vector3 Velocity;
            public float LifeTime = 4.5f;
            public bool IsUpgraded;
            public int Damage = 40;
            /// <summary>
            /// Holds the linked portal of the last portal passed, and is handed back to
            /// TryIntersectRay on every later test.
            /// </summary>
            private PortalSurface lastExitPortal;
            private bool passedThroughPortal;
            /// <summary>
            /// A single bounce budget used by both the surface ricochet and the water skip, so a
            /// bolt that has already bounced explodes on its next contact of either kind.
            /// </summary>
            private int bouncesRemaining = 1;
            private bool detonated;
            private Transform[] rings = new Transform[2];
            private float ringPhase;
            private float age;
            private LineRenderer tailLr;

            /// <summary>
            /// Builds the bolt: an offset root, a stretched sphere core, two rings and a tail. It
            /// then attaches the component with speed 115 when upgraded or 98 otherwise. dir does
            /// not need to be normalized, but it must be non-zero for LookRotation.
            /// </summary>
            public static void Spawn(Vector3 startPos, Vector3 dir, bool upgraded, int dmg)
            {
                GameObject go = new GameObject("Reelbound_RaygunPlasma");
                // Starts 0.38 units ahead of startPos along dir, so the bolt appears in front of
                // the muzzle point.
                go.transform.position = startPos + dir.normalized * 0.38f;
                go.transform.rotation = Quaternion.LookRotation(dir);
                Color color = upgraded ? new Color(1f, 0.22f, 0.34f) : new Color(0.22f, 1f, 0.36f);
                Shader sh = CustomWeaponModels.GetColoredShader();
                GameObject core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                core.transform.SetParent(go.transform, false);
                core.transform.localScale = new Vector3(0.14f, 0.14f, 0.72f);
                Collider cc = core.GetComponent<Collider>();
                // The primitive's collider is removed at once so the bolt's own sphere cast and
                // overlap tests never hit its visuals.
                if (cc != null) DestroyImmediate(cc);
                Material cm = new Material(Shader.Find("Sprites/Default") ?? sh);
                cm.color = color;
                core.GetComponent<Renderer>().material = cm;
                RaygunPlasmaProjectile proj = go.AddComponent<RaygunPlasmaProjectile>();
                // Speed is fixed here; every later velocity change (portal exit, ricochet) keeps
                // this magnitude, except the water skip, which scales only the vertical part.
                proj.Velocity = dir.normalized * (upgraded ? 115f : 98f);
                proj.IsUpgraded = upgraded;
                proj.Damage = dmg;
                // The rings sit 0.08 and 0.16 units behind the core. Update overwrites their scale
                // with its pulse.
                for (int i = 0; i < 2; i++)
                {
                    GameObject ring = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    ring.transform.SetParent(go.transform, false);
                    ring.transform.localPosition = new Vector3(0f, 0f, -0.08f * (i + 1));
                    ring.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                    ring.transform.localScale = new Vector3(0.3f + i * 0.1f, 0.014f, 0.3f + i * 0.1f);
                    Collider rc = ring.GetComponent<Collider>();
                    if (rc != null) DestroyImmediate(rc);
                    Material rm = new Material(Shader.Find("Sprites/Default") ?? sh);
                    rm.color = new Color(color.r, color.g, color.b, 0.85f);
                    ring.GetComponent<Renderer>().material = rm;
                    proj.rings[i] = ring.transform;
                }
                // Comet tail
                LineRenderer lr = go.AddComponent<LineRenderer>();
                lr.useWorldSpace = false;
                lr.positionCount = 2;
                lr.SetPosition(0, new Vector3(0f, 0f, 0.22f));
                lr.SetPosition(1, new Vector3(0f, 0f, -0.15f));
                lr.startWidth = 0.14f;
                lr.endWidth = 0.02f;
                Material lrm = new Material(Shader.Find("Sprites/Default") ?? sh);
                lrm.color = new Color(color.r, color.g, color.b, 0.75f);
                lr.material = lrm;
                proj.tailLr = lr;
            }

            /// <summary>
            /// Order matters here. Expiry comes first, then the cosmetic updates. The portal test
            /// runs before the impact cast, so a bolt entering a portal is teleported instead of
            /// hitting the portal's surface. Movement and the water check run last, only when
            /// nothing was hit this frame.
            /// </summary>
            void Update()
            {
                // Once detonated, the object waits for Destroy, so no further motion or damage
                // happens. While isTimeFrozen is set, the bolt stays in place and its lifetime
                // does not drain.
                if (detonated || isTimeFrozen) return;
                float dt = Time.deltaTime;
                age += dt;
                LifeTime -= dt;
                // Lifetime expiry explodes in place with no direct collider, so every target in
                // range takes falloff damage.
                if (LifeTime <= 0f) { Detonate(transform.position, null); return; }

                // Animated comet tail grows as the round ages
                if (tailLr != null)
                {
                    // The tail reaches its 1.75 cap almost at once: at speed 98 it takes (1.75 -
                    // 0.15) / 98 ≈ 0.016 s, about one frame.
                    float tailLen = Mathf.Min(1.75f, 0.15f + age * Velocity.magnitude);
                    tailLr.SetPosition(1, new Vector3(0f, 0f, -tailLen));
                }
                // Pulsing plasma rings
                ringPhase += dt * 14f;
                for (int i = 0; i < 2; i++)
                {
                    if (rings[i] == null) continue;
                    // Ring 0 pulses between 0.26 and 0.38 and ring 1 between 0.38 and 0.50. The
                    // phase advances 14 rad/s, a period of about 0.45 s, and ring 1 is offset by
                    // 1.5 rad.
                    float s = 0.32f + i * 0.12f + Mathf.Sin(ringPhase + i * 1.5f) * 0.06f;
                    rings[i].localScale = new Vector3(s, 0.014f, s);
                }

                Vector3 step = Velocity * dt;
                PortalSurface exitPortal;
                Vector3 exitPos;
                Vector3 exitForward;
                Vector3 exitVelocityDir;
                float exitTime;
                // The portal probe reaches 1.15 units past this frame's step; at speed 98 and 60
                // fps that is 1.63 + 1.15 ≈ 2.78 units.
                if (Velocity.sqrMagnitude > 0.01f &&
                    PortalSurface.TryIntersectRay(transform.position, Velocity.normalized, step.magnitude + 1.15f, lastExitPortal,
                        out exitPortal, out exitForward, out exitPos, out exitVelocityDir, out exitTime))
                {
                    // The exit keeps the current speed but takes the exit direction. Returning
                    // skips the collision and movement for this frame.
                    lastExitPortal = exitPortal.LinkedPortal;
                    passedThroughPortal = true;
                    transform.position = exitPos;
                    Velocity = exitVelocityDir * Velocity.magnitude;
                    transform.rotation = Quaternion.LookRotation(exitVelocityDir);
                    return;
                }

                // The cast covers every layer (~0) and ignores triggers, and reaches 0.35 units
                // beyond the step. A hit on any player collider is treated as no hit, so the bolt
                // keeps moving.
                if (Physics.SphereCast(transform.position, 0.22f, Velocity.normalized, out RaycastHit cast, step.magnitude + 0.35f, ~0, QueryTriggerInteraction.Ignore)
                    && cast.collider != null && cast.collider.GetComponentInParent<Player>() == null)
                {
                    // A hit counts as a target if it carries any of these components or uses one
                    // of the seagull object names. Anything else is treated as a surface.
                    bool targetable = cast.collider.GetComponentInParent<Creature>() != null ||
                                      cast.collider.GetComponentInParent<PirateCrewMember>() != null ||
                                      cast.collider.GetComponentInParent<ScarecrowTestDummy>() != null ||
                                      cast.collider.GetComponentInParent<ReelboundTargetable>() != null ||
                                      cast.collider.gameObject.name.StartsWith("Reelbound_SwarmSeagull") ||
                                      cast.collider.gameObject.name == "Reelbound_RainbowSeagull";
                    // A surface hit with the bounce still available reflects the bolt. A
                    // targetable hit, or a second surface hit, falls through to Detonate at the
                    // contact point.
                    if (!targetable && bouncesRemaining > 0)
                    {
                        bouncesRemaining--;
                        // plasma bolts ricochet/deflect off solid surfaces instead of dying on contact
                        Velocity = Vector3.Reflect(Velocity, cast.normal);
                        // Pushing the bolt 0.28 units out along the normal, more than the 0.22
                        // cast radius, keeps the next frame's cast from starting inside the same
                        // surface.
                        transform.position = cast.point + cast.normal * 0.28f;
                        if (Velocity.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(Velocity.normalized);
                        Color boltColor = IsUpgraded ? new Color(1f, 0.22f, 0.34f) : new Color(0.22f, 1f, 0.36f);
                        GameObject bounceVfx = new GameObject("RaygunBounceVFX");
                        PlasmaSplashVFX bounceSplash = bounceVfx.AddComponent<PlasmaSplashVFX>();
                        bounceSplash.Init(cast.point, boltColor, 0.95f);
                        return;
                    }
                    Detonate(cast.point, cast.collider);
                    return;
                }

                transform.position += step;
                // Falls back to -0.15 if the water height query throws.
                float waterSurfaceY = -0.15f;
                try { waterSurfaceY = WaterManager.GetWaterHeight(transform.position); } catch { }
                // Contact is counted 0.05 units above the water height, tested after this frame's
                // movement.
                if (transform.position.y <= waterSurfaceY + 0.05f)
                {
                    // Only a bolt moving downward can skip off the water. One moving up or level
                    // at the surface, or one with no bounce left, explodes.
                    if (bouncesRemaining > 0 && Velocity.y < 0f)
                    {
                        bouncesRemaining--;
                        // Flips and damps the vertical speed only: a Velocity.y of -20 becomes 17,
                        // while the horizontal speed is kept.
                        Velocity.y = Mathf.Abs(Velocity.y) * 0.85f;
                        transform.position = new Vector3(transform.position.x, waterSurfaceY + 0.12f, transform.position.z);
                        if (Velocity.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(Velocity.normalized);
                        Color boltColor = IsUpgraded ? new Color(1f, 0.22f, 0.34f) : new Color(0.22f, 1f, 0.36f);
                        GameObject bounceVfx = new GameObject("RaygunBounceVFX");
                        PlasmaSplashVFX bounceSplash = bounceVfx.AddComponent<PlasmaSplashVFX>();
                        bounceSplash.Init(transform.position, boltColor, 0.95f);
                    }
                    else
                    {
                        Detonate(transform.position, null);
                    }
                }
            }

            /// <summary>
            /// Runs at most once. It spawns the splash effect, applies area damage to every
            /// collider within the splash radius, then destroys the bolt. Any exception during
            /// damage is swallowed, so Destroy still runs.
            /// </summary>
            private void Detonate(Vector3 hitPos, Collider directCol)
            {
                if (detonated) return;
                detonated = true;
                // Records the hit time only for bolts that travelled through a portal.
                if (passedThroughPortal) PortalSurface.lastPortalShotHitTime = Time.unscaledTime;

                Color coreColor = IsUpgraded ? new Color(1f, 0.22f, 0.34f) : new Color(0.22f, 1f, 0.36f);
                // The upgraded bolt uses a 5.8 radius instead of 3.2, for both the visual splash
                // and the damage overlap.
                float splashRadius = IsUpgraded ? 5.8f : 3.2f;

                // Plasma splash burst
                GameObject flash = new GameObject("RaygunSplashVFX");
                PlasmaSplashVFX splash = flash.AddComponent<PlasmaSplashVFX>();
                splash.Init(hitPos, coreColor, splashRadius);

                // AOE plasma damage (splash falloff; direct hit takes full damage)
                try
                {
                    // Each collider in range is visited, and each target is deduplicated by its
                    // own set. A target with several colliders is therefore damaged once, at the
                    // falloff of whichever collider comes first in this array. That may not be the
                    // directly hit collider.
                    Collider[] cols = Physics.OverlapSphere(hitPos, splashRadius);
                    HashSet<Creature> hitCreatures = new HashSet<Creature>();
                    HashSet<ScarecrowTestDummy> hitDummies = new HashSet<ScarecrowTestDummy>();
                    HashSet<PirateCrewMember> hitPirates = new HashSet<PirateCrewMember>();
                    bool leviathanHit = false;
                    for (int i = 0; i < cols.Length; i++)
                    {
                        if (cols[i] == null) continue;
                        // Colliders under a Player are skipped entirely, so the shooter takes no
                        // splash damage.
                        if (cols[i].GetComponentInParent<Player>() != null) continue;

                        // Seagulls are matched by name and handled for every matching collider.
                        // There is no deduplication set for them.
                        if (cols[i].gameObject.name.StartsWith("Reelbound_SwarmSeagull") ||
                            cols[i].gameObject.name == "Reelbound_RainbowSeagull")
                        {
                            HandleSwarmGullShot(cols[i].gameObject);
                        }

                        // Only the exact collider from the sphere cast counts as direct. Timeout
                        // and water explosions pass null, so no collider is direct.
                        bool direct = (directCol != null && cols[i] == directCol);
                        float d = Vector3.Distance(hitPos, cols[i].ClosestPoint(hitPos));
                        // Splash damage falls from 85% at the point to 35% at the radius edge. For
                        // example, Damage 40, radius 5.8 and distance 2.9 give a falloff of 0.6,
                        // so 24 damage; the result is never below 1.
                        float falloff = direct ? 1f : Mathf.Lerp(0.85f, 0.35f, Mathf.Clamp01(d / splashRadius));
                        int dmg = Mathf.Max(1, Mathf.RoundToInt(Damage * falloff));

                        PirateCrewMember pirate = cols[i].GetComponentInParent<PirateCrewMember>();
                        // HashSet.Add returns false on a repeat, so each living pirate is damaged
                        // once per explosion.
                        if (pirate != null && !pirate.IsDead && hitPirates.Add(pirate)) DamagePirateCrew(pirate, dmg, hitPos, false);

                        LeviathanBossTarget lev = cols[i].GetComponentInParent<LeviathanBossTarget>();
                        // The leviathan is damaged at most once per explosion, whichever of its
                        // parts is found first, and that part decides the IsHead flag.
                        if (lev != null && !leviathanHit) { leviathanHit = true; DamageLeviathan(dmg, hitPos, lev.IsHead, false); }

                        ScarecrowTestDummy dummy = cols[i].GetComponentInParent<ScarecrowTestDummy>();
                        if (dummy != null && !hitDummies.Contains(dummy))
                        {
                            hitDummies.Add(dummy);
                            dummy.TakeHit(dmg, hitPos, direct, (dummy.transform.position - hitPos).normalized);
                            // Burning scales with the hit but is at least 8: a 24-damage hit gives
                            // max(8, 5) = 8.
                            if (HasDragonsBreathFire) dummy.Ignite(Mathf.Max(8, Mathf.RoundToInt(dmg * 0.22f)));
                        }

                        Creature c = cols[i].GetComponentInParent<Creature>();
                        if (c != null && !c.IsDead && !hitCreatures.Contains(c))
                        {
                            hitCreatures.Add(c);
                            Vector3 wdir = (c.transform.position - hitPos).normalized;
                            // The knockback points away from the blast at 4.5 plus 2 upward. The
                            // hit is reported as coming from the local player.
                            c.LocalHit(cols[i].transform, hitPos, wdir, Player.LocalPlayer, dmg, true,
                                       wdir * 4.5f + Vector3.up * 2f, false, false, false);
                            if (HasDragonsBreathFire) IgniteTargetWithDragonsBreath(c, hitPos, dmg);
                        }
                    }
                }
                catch { }

                // Destroy takes effect at the end of the frame; the detonated flag blocks any
                // Update call before then.
                Destroy(gameObject);
            }
        }
        public partial class NeedlerNeedleProjectile : MonoBehaviour
        {
            public Vector3 Velocity;
            public bool IsUpgraded;
            public Transform HomingTarget;
            private PortalSurface lastExitPortal;
            /// <summary>
            /// Set once the shard has hit something, which stops all further updates.
            /// </summary>
            private bool impacted;
            private bool passedThroughPortal;
            private Transform lastTrackedTarget;

            /// <summary>
            /// Rejects a target that is null, inactive, or under a dead creature or pirate. Objects
            /// carrying neither component pass as long as they are active.
            /// </summary>
            static bool IsHomingTargetValid(Transform t)
            {
                if (t == null || !t.gameObject.activeInHierarchy) return false;
                Creature cr = t.GetComponentInParent<Creature>();
                if (cr != null && cr.IsDead) return false;
                PirateCrewMember pcr = t.GetComponentInParent<PirateCrewMember>();
                if (pcr != null && pcr.IsDead) return false;
                return true;
            }

            /// <summary>
            /// Builds a needle from two copies of the same mesh: a wider dark outline and a thinner
            /// bright core. It adds a fading tail and sets speed 66 when upgraded or 54 otherwise.
            /// Only upgraded shards pick a homing target at launch.
            /// </summary>
            public static void Spawn(Vector3 startPos, Vector3 dir, bool upgraded, int dmg)
            {
                GameObject go = new GameObject("Reelbound_NeedlerShard");
                go.transform.position = startPos;
                go.transform.rotation = Quaternion.LookRotation(dir);
                Shader coloredShader = CustomWeaponModels.GetColoredShader();
                Shader spriteShader = Shader.Find("Sprites/Default") ?? coloredShader;

                Color mainColor = upgraded ? new Color(1.0f, 0.24f, 0.82f) : new Color(0.98f, 0.34f, 0.92f);
                Color outlineColor = upgraded ? new Color(0.32f, 0.04f, 0.56f, 0.96f) : new Color(0.38f, 0.06f, 0.64f, 0.95f);
                // Outer dark rim (pen&ink read from across the pond)
                GameObject out_ = new GameObject("NeedleOutline");
                out_.transform.SetParent(go.transform, false);
                out_.transform.localPosition = new Vector3(0f, 0f, -0.22f);
                out_.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                // The outline is wider than the core (0.058 against 0.036) and sits 0.02 units
                // further back, so it shows as a rim around the core.
                out_.transform.localScale = new Vector3(0.058f, 0.46f, 0.058f);
                MeshFilter oMf = out_.AddComponent<MeshFilter>();
                oMf.sharedMesh = GetMeteorHighPolyMesh("needler_needle_hp");
                MeshRenderer oMr = out_.AddComponent<MeshRenderer>();
                Material oMat = new Material(spriteShader);
                oMat.color = outlineColor;
                // Render queues 2998 and 3002 fall on either side of the transparent queue 3000,
                // so the bright core draws after the dark outline.
                oMat.renderQueue = 2998;
                oMr.material = oMat;

                // Inner glowing core (slightly smaller so it reads as a lit shard, not a flat blob)
                GameObject core = new GameObject("NeedleCore");
                core.transform.SetParent(go.transform, false);
                core.transform.localPosition = new Vector3(0f, 0f, -0.2f);
                core.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                core.transform.localScale = new Vector3(0.036f, 0.44f, 0.036f);
                MeshFilter cMf = core.AddComponent<MeshFilter>();
                cMf.sharedMesh = GetMeteorHighPolyMesh("needler_needle_hp");
                MeshRenderer cMr = core.AddComponent<MeshRenderer>();
                Material cMat = new Material(spriteShader);
                cMat.color = mainColor;
                cMat.renderQueue = 3002;
                cMr.material = cMat;

                LineRenderer tail = go.AddComponent<LineRenderer>();
                tail.useWorldSpace = false;
                tail.positionCount = 2;
                tail.SetPosition(0, Vector3.zero);
                tail.SetPosition(1, new Vector3(0f, 0f, -0.34f));
                tail.startWidth = 0.064f;
                tail.endWidth = 0.012f;
                Material tailMat = new Material(spriteShader);
                tailMat.color = new Color(0.52f, 0.08f, 0.85f, 0.82f);
                tail.material = tailMat;

                NeedlerNeedleProjectile proj = go.AddComponent<NeedlerNeedleProjectile>();
                // Velocity, damage and the upgrade flag are set after AddComponent, so the first
                // Update always sees them.
                proj.Velocity = dir.normalized * (upgraded ? 66f : 54f);
                proj.IsUpgraded = upgraded;
                proj.Damage = dmg;
                if (upgraded)
                {
                    // The first search follows the camera's view, so the shard locks onto what the
                    // player is looking at. It falls back to the muzzle position and shot
                    // direction if no camera is found.
                    Camera cam = GetPlayerCamera();
                    Vector3 beamOrigin = cam != null ? cam.transform.position : startPos;
                    Vector3 beamDir = cam != null ? cam.transform.forward : dir.normalized;
                    proj.HomingTarget = FindBestHomingTarget(beamOrigin, beamDir, 130f, 36f);
                    // If the camera search finds nothing, a second search runs from the muzzle
                    // with the arguments 110 and 42 instead of 130 and 36.
                    if (proj.HomingTarget == null)
                        proj.HomingTarget = FindBestHomingTarget(startPos, dir.normalized, 110f, 42f);
                    if (proj.HomingTarget != null)
                    {
                        proj.lastTrackedTarget = proj.HomingTarget;
                        proj.lastTargetCenter = RoguelikePlugin.GetHomingAimCenter(proj.HomingTarget);
                    }
                }
            }

            /// <summary>
            /// Homing steering runs first and can end the frame with a direct hit. Otherwise the
            /// shard faces its velocity, then follows the same portal, cast and move order as the
            /// plasma bolt, without ricochet or water handling.
            /// </summary>
            void Update()
            {
                if (impacted || isTimeFrozen) return;
                float dt = Time.deltaTime;
                LifeTime -= dt;
                // Running out of lifetime removes the shard silently, with no hit.
                if (LifeTime <= 0f) { Destroy(gameObject); return; }
                // A lost or dead target is replaced by a search from the shard's current position
                // and heading. Switching targets resets the velocity estimate so the old target's
                // motion is not carried over.
                if (IsUpgraded && !IsHomingTargetValid(HomingTarget))
                {
                    HomingTarget = FindBestHomingTarget(transform.position, Velocity.normalized, 140f, 75f);
                    if (HomingTarget != null)
                    {
                        lastTrackedTarget = HomingTarget;
                        lastTargetCenter = RoguelikePlugin.GetHomingAimCenter(HomingTarget);
                        estimatedTargetVel = Vector3.zero;
                    }
                }
                if (IsUpgraded && IsHomingTargetValid(HomingTarget))
                {
                    Vector3 tNow = RoguelikePlugin.GetHomingAimCenter(HomingTarget);
                    // The target's velocity is estimated from how far its aim center moved since
                    // the last frame. Samples over 120 units/s are dropped as jumps. The rest are
                    // blended in with weight dt × 24, which is 0.4 at 60 fps.
                    if (lastTrackedTarget == HomingTarget && dt > 0.0001f)
                    {
                        Vector3 estTargetVel = (tNow - lastTargetCenter) / dt;
                        if (estTargetVel.sqrMagnitude < 120f * 120f)
                            estimatedTargetVel = Vector3.Lerp(estimatedTargetVel, estTargetVel, Mathf.Clamp01(dt * 24f));
                    }
                    else
                    {
                        lastTrackedTarget = HomingTarget;
                        estimatedTargetVel = Vector3.zero;
                    }
                    lastTargetCenter = tNow;

                    // The speed never drops below the launch speed.
                    float shardSpeed = Mathf.Max(IsUpgraded ? 66f : 54f, Velocity.magnitude);
                    Vector3 dist = tNow - transform.position;
                    float distMag = dist.magnitude;
                    // The lead time is the time to reach the target, capped at 0.55 s. At 33 units
                    // and speed 66 it is 0.5 s, so the shard aims at the target's estimated
                    // position 0.46 s ahead.
                    float leadTime = Mathf.Clamp(distMag / Mathf.Max(20f, shardSpeed), 0f, 0.55f);
                    Vector3 predictedAim = tNow + estimatedTargetVel * (leadTime * 0.92f);
                    Vector3 desiredDir = (predictedAim - transform.position).normalized;

                    float turnRate = IsUpgraded ? 16f : 12f;
                    // Within 12 units the turn rate gains up to 24 rad/s. At 6 units the total is
                    // 16 + 12 = 28 rad/s, about 0.47 rad per frame at 60 fps. RotateTowards keeps
                    // the length at 1.
                    float closeBoost = distMag < 12f ? Mathf.Lerp(24f, 0f, distMag / 12f) : 0f;
                    Vector3 newDir = Vector3.RotateTowards(Velocity.normalized, desiredDir, (turnRate + closeBoost) * dt, 0f);
                    Velocity = newDir * shardSpeed;

                    // The hit distance is at least 0.95, or 1.15 frames of travel: 66 / 60 × 1.15
                    // ≈ 1.27. A fast shard cannot skip past the target between frames.
                    float hitStep = Mathf.Max(0.95f, shardSpeed * dt * 1.15f);
                    if (distMag <= hitStep)
                    {
                        // The collider is looked up on the target, then its children, then its
                        // parents. If none is found, the shard carries on with normal movement and
                        // the cast.
                        Collider hitCol = HomingTarget.GetComponent<Collider>();
                        if (hitCol == null) hitCol = HomingTarget.GetComponentInChildren<Collider>();
                        if (hitCol == null) hitCol = HomingTarget.GetComponentInParent<Collider>();
                        if (hitCol != null)
                        {
                            OnHit(hitCol.ClosestPoint(transform.position), hitCol);
                            return;
                        }
                    }
                }

                // The shard is turned before the portal test, so homing turns show even on frames
                // that end early.
                if (Velocity.sqrMagnitude > 0.01f)
                    transform.rotation = Quaternion.LookRotation(Velocity.normalized);
                Vector3 step = Velocity * dt;
                PortalSurface exitPortal;
                Vector3 exitPos;
                Vector3 exitForward;
                Vector3 exitVelocityDir;
                float exitTime;
                // The probe reaches 0.75 units past the step, shorter than the plasma bolt's 1.15.
                if (Velocity.sqrMagnitude > 0.01f &&
                    PortalSurface.TryIntersectRay(transform.position, Velocity.normalized, step.magnitude + 0.75f, lastExitPortal,
                        out exitPortal, out exitForward, out exitPos, out exitVelocityDir, out exitTime))
                {
                    lastExitPortal = exitPortal.LinkedPortal;
                    passedThroughPortal = true;
                    transform.position = exitPos;
                    Velocity = exitVelocityDir * Velocity.magnitude;
                    transform.rotation = Quaternion.LookRotation(exitVelocityDir);
                    return;
                }

                // A larger cast radius while homing makes near-misses on the tracked target count
                // as hits. This overload uses Unity's default raycast layers and global trigger
                // setting, unlike the bolt's all-layer, trigger-ignoring cast.
                float castRadius = IsHomingTargetValid(HomingTarget) ? 0.36f : 0.22f;
                if (Physics.SphereCast(transform.position, castRadius, Velocity.normalized, out RaycastHit cast, step.magnitude + 0.35f)
                    && cast.collider != null && cast.collider.GetComponentInParent<Player>() == null)
                {
                    // Any non-player hit ends the shard through OnHit. Needles have no bounce.
                    OnHit(cast.point, cast.collider);
                    return;
                }

                transform.position += step;
            }
        }
    }
}

/*
 * Handles Needler needles that hit something: each one damages the creature, test dummy, pirate or
 * Leviathan it struck, then leaves a glowing pin on it. Each pin's fuse counts down and then pops
 * for a small area hit. Pins are also counted per target in one static table shared by every
 * needle; enough pins landing close together in time remove them all and set off a large
 * supercombine blast. A short RPG explosion animation grows, fades and destroys itself. Static
 * helpers pick a lit shader, with fallbacks, and build colored, collider-free primitive parts for
 * weapon models.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;
using System.Linq;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Quaternion = UnityEngine.Quaternion;
using Space = UnityEngine.Space;
using Color = UnityEngine.Color;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;
using Time = UnityEngine.Time;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class NeedlerNeedleProjectile : MonoBehaviour
        {
            public float LifeTime = 3.6f;
            public int Damage = 12;

            private Vector3 lastTargetCenter = Vector3.zero;
            private Vector3 estimatedTargetVel = Vector3.zero;

            /// <summary>
            /// Keyed by the instance ID of the hit target's transform, so needles from different
            /// projectiles add to the same target's count. In this code an entry is removed when it
            /// supercombines, and replaced when its target is hit after the entry has expired.
            /// </summary>
            private static readonly System.Collections.Generic.Dictionary<int, NeedleStackEntry> needleStacks = new System.Collections.Generic.Dictionary<int, NeedleStackEntry>();

            /// <summary>
            /// Stack state for one target: the number of needles counted, the Time.time after which
            /// the stack is stale, and the pins to destroy when it resets or detonates.
            /// </summary>
            private class NeedleStackEntry
            {
                public int Count;
                public float Expiry;
                public System.Collections.Generic.List<GameObject> StuckVisuals = new System.Collections.Generic.List<GameObject>();
            }

            /// <summary>
            /// Runs at most once per projectile because of the impacted flag. It damages the first
            /// matching target kind in a fixed order: creature, dummy, pirate, then Leviathan. It
            /// then plants a pin, updates the target's stack and always ends by destroying the
            /// projectile, even when something inside the try throws.
            /// </summary>
            private void OnHit(Vector3 hitPos, Collider col)
            {
                if (impacted) return;
                impacted = true;
                if (passedThroughPortal)
                {
                    // Stores the unscaled time at which a shot that had gone through a portal
                    // landed.
                    RoguelikePlugin.PortalSurface.lastPortalShotHitTime = Time.unscaledTime;
                }
                try
                {
                    // Swarm and rainbow seagulls go to their own handler. The needle is destroyed
                    // at once, with no pin and no stack.
                    if (col.gameObject.name.StartsWith("Reelbound_SwarmSeagull") || col.gameObject.name == "Reelbound_RainbowSeagull")
                    {
                        RoguelikePlugin.HandleSwarmGullShot(col.gameObject);
                        Destroy(gameObject);
                        return;
                    }
                    // t stays null when the collider belongs to none of the damageable kinds. The
                    // pin is then attached to the collider itself and no stack is counted.
                    Transform t = null;
                    var c = col.GetComponentInParent<Creature>();
                    var dummy = col.GetComponentInParent<RoguelikePlugin.ScarecrowTestDummy>();
                    var pirate = col.GetComponentInParent<RoguelikePlugin.PirateCrewMember>();
                    if (c != null && !c.IsDead)
                    {
                        t = c.transform;
                        Vector3 dir = Velocity.normalized;
                        // Passes the travel direction and that direction scaled by 1.5 along with
                        // the needle's Damage.
                        c.LocalHit(col.transform, hitPos, dir, Player.LocalPlayer, Damage, false, dir * 1.5f);
                        // --- DRAGON'S BREATH ---
                        if (RoguelikePlugin.HasDragonsBreathFire)
                            RoguelikePlugin.IgniteTargetWithDragonsBreath(c, hitPos, Damage);
                    }
                    else if (dummy != null)
                    {
                        t = dummy.transform;
                        dummy.TakeHit(Damage, hitPos, false, Velocity.normalized);
                        // The burn amount has a floor of 6. With the default Damage of 12, 12 ×
                        // 0.22 = 2.64 rounds to 3, so Max gives 6.
                        if (RoguelikePlugin.HasDragonsBreathFire) dummy.Ignite(Mathf.Max(6, Mathf.RoundToInt(Damage * 0.22f)));
                    }
                    else if (pirate != null && !pirate.IsDead)
                    {
                        t = pirate.transform;
                        RoguelikePlugin.DamagePirateCrew(pirate, Damage, hitPos, false);
                    }
                    else
                    {
                    var lt = col.GetComponentInParent<RoguelikePlugin.LeviathanBossTarget>();
                    if (lt != null)
                    {
                        t = lt.transform;
                        RoguelikePlugin.DamageLeviathan(Damage, hitPos, lt.IsHead);
                    }
                    }
                    GameObject pin = new GameObject("Reelbound_StuckNeedle");
                    // Moves the pin 0.08 back along the flight path from the hit point so part of
                    // it stays outside the surface.
                    pin.transform.position = hitPos - Velocity.normalized*0.08f;
                    // Euler(-90,0,0) turns the pin's local Y axis, which the scale stretches to
                    // 0.45, onto the projectile's backward Z axis, so the needle lies along its
                    // flight line.
                    pin.transform.rotation = (base.transform.rotation * Quaternion.Euler(-90,0,0));
                    pin.transform.localScale = new Vector3(0.04f, 0.45f, 0.04f);
                    var mf = pin.AddComponent<MeshFilter>();
                    mf.sharedMesh = RoguelikePlugin.GetMeteorHighPolyMesh("needler_needle_hp");
                    var mr = pin.AddComponent<MeshRenderer>();
                    Shader shader = Shader.Find("Sprites/Default") ?? RoguelikePlugin.CustomWeaponModels.GetColoredShader();
                    Material m = new Material(shader); m.color = new UnityEngine.Color(1f, 0.32f, 0.94f);
                    // The core uses queue 3002 and the outline shell uses 2998, so the shell
                    // renders first and the core draws over it.
                    m.renderQueue = 3002; // Draw on top of targets
                    mr.material = m;

                    // Magenta/purple contrasting outline shell
                    GameObject outline = new GameObject("StuckNeedleOutline");
                    outline.transform.SetParent(pin.transform, false);
                    outline.transform.localPosition = new Vector3(0f, -0.02f, 0f);
                    outline.transform.localRotation = UnityEngine.Quaternion.identity;
                    // The shell is 1.45 times wider and 1.05 times longer than the core, so it
                    // shows as a dark rim around it.
                    outline.transform.localScale = new Vector3(1.45f, 1.05f, 1.45f);
                    var outlineMf = outline.AddComponent<MeshFilter>();
                    outlineMf.sharedMesh = RoguelikePlugin.GetMeteorHighPolyMesh("needler_needle_hp");
                    var outlineMr = outline.AddComponent<MeshRenderer>();
                    Material outlineM = new Material(shader);
                    outlineM.color = new UnityEngine.Color(0.32f, 0.04f, 0.56f, 0.96f);
                    outlineM.renderQueue = 2998; // Draw directly under the needle core
                    outlineMr.material = outlineM;


                    if (t != null)
                    {
                        // worldPositionStays is true, so the pin keeps its hit-point pose while
                        // following the target from then on.
                        pin.transform.SetParent(t, true);
                    }
                    else if (col != null && col.transform != null)
                    {
                        pin.transform.SetParent(col.transform, true);
                    }

                    var fuse = pin.AddComponent<RoguelikePlugin.NeedlerNeedleProjectile.StuckNeedlerPin>();
                    // These values replace the component defaults, so a stuck pin pops for 3
                    // damage, not 5. MaterialRef is the core material, so only the core pulses and
                    // the outline keeps its color.
                    fuse.FuseTimer = 1.25f; fuse.PopDamage = 3; fuse.MaterialRef = m;

                    // Track supercombine stacks
                    if (t != null)
                    {
                        int tid = t.GetInstanceID();
                        RoguelikePlugin.NeedlerNeedleProjectile.NeedleStackEntry entry;
                        // A missing entry or an expired one starts a new stack. Pins from an
                        // expired stack are destroyed first, so stale needles do not stay on the
                        // target.
                        if (!needleStacks.TryGetValue(tid, out entry) || Time.time > entry.Expiry)
                        {
                            if (entry != null)
                            {
                                for (int j = 0; j < entry.StuckVisuals.Count; j++)
                                {
                                    // Pins that have already popped destroyed themselves, and
                                    // Unity's null check skips them here.
                                    if (entry.StuckVisuals[j] != null) Destroy(entry.StuckVisuals[j]);
                                }
                            }
                            entry = new RoguelikePlugin.NeedlerNeedleProjectile.NeedleStackEntry();
                            needleStacks[tid] = entry;
                        }
                        entry.Count++;
                        // Every hit pushes the expiry 2.2 s forward, so the stack survives as long
                        // as each needle lands within 2.2 s of the one before.
                        entry.Expiry = Time.time + 2.2f;
                        entry.StuckVisuals.Add(pin);

                        // For example, without the upgrade the 10th needle on one target within
                        // the window triggers the blast. The stuck pins are destroyed before they
                        // can pop, and the entry is removed so counting starts again at zero.
                        int required = IsUpgraded ? 8 : 10;
                        if (entry.Count >= required)
                        {
                            for (int k = 0; k < entry.StuckVisuals.Count; k++)
                            {
                                if (entry.StuckVisuals[k] != null) Destroy(entry.StuckVisuals[k]);
                            }
                            needleStacks.Remove(tid);
                            TriggerSupercombine(hitPos);
                        }
                    }
                }
                catch {}
                Destroy(gameObject);
            }

            /// <summary>
            /// Plays the supercombine sound, spawns a plasma splash and deals one radial burst of
            /// damage around the needle that completed the stack. The sound call sits in its own
            /// try so an audio failure cannot stop the blast.
            /// </summary>
            private void TriggerSupercombine(Vector3 pos)
            {
                try { AudioSource.PlayClipAtPoint(RoguelikePlugin.ProceduralGunAudio.GetNeedlerSupercombineClip(), pos, 0.95f); } catch {}
                float radius = IsUpgraded ? 5.2f : 4.2f;
                GameObject vfx = new GameObject("NeedlerSupercombineVFX");
                var plasma = vfx.AddComponent<PlasmaSplashVFX>();
                plasma.Init(pos, new UnityEngine.Color(1f, 0.22f, 0.86f), radius);
                float level = 1f + 0.25f * RoguelikePlugin.GetBulletLevel("needler");
                // With bullet level 2 and a TotalGunDamageDelta of 0.1, the non-upgraded damage is
                // 120 × 1.5 × 1.1 = 198. The upgraded version uses 165 as its base and 5.2 as its
                // radius instead of 4.2.
                int damage = Mathf.RoundToInt((IsUpgraded ? 165f : 120f) * level * (1f + RoguelikePlugin.TotalGunDamageDelta));
                Collider[] hits = Physics.OverlapSphere(pos, radius);
                // A target with several colliders appears once per collider in the overlap
                // results. These sets make sure each creature, dummy, pirate and the Leviathan are
                // damaged only once per blast.
                HashSet<Creature> hit = new HashSet<Creature>();
                HashSet<RoguelikePlugin.ScarecrowTestDummy> hd = new HashSet<RoguelikePlugin.ScarecrowTestDummy>();
                HashSet<RoguelikePlugin.PirateCrewMember> hitPirates = new HashSet<RoguelikePlugin.PirateCrewMember>();
                bool leviathanHit = false;
                for (int i = 0; i < hits.Length; i++)
                {
                    if (hits[i] == null) continue;
                    // Skips any collider under a Player, so the blast never damages the shooter's
                    // own colliders.
                    if (hits[i].GetComponentInParent<Player>() != null) continue;
                    if (hits[i].gameObject.name.StartsWith("Reelbound_SwarmSeagull")) { RoguelikePlugin.HandleSwarmGullShot(hits[i].gameObject); continue; }
                    if (hits[i].gameObject.name == "Reelbound_RainbowSeagull") { RoguelikePlugin.HandleSwarmGullShot(hits[i].gameObject); continue; }
                    var leviathanTarget = hits[i].GetComponentInParent<RoguelikePlugin.LeviathanBossTarget>();
                    // The Leviathan is counted as a single target, so only the first collider
                    // belonging to it deals damage. IsHead comes from that first collider's
                    // target.
                    if (leviathanTarget != null && !leviathanHit) { leviathanHit = true; RoguelikePlugin.DamageLeviathan(damage, pos, leviathanTarget.IsHead); }
                    var dummyT = hits[i].GetComponentInParent<RoguelikePlugin.ScarecrowTestDummy>();
                    if (dummyT != null && !hd.Contains(dummyT)) { hd.Add(dummyT); dummyT.TakeHit(damage, pos, true, (dummyT.transform.position - pos).normalized); }
                    var pirate = hits[i].GetComponentInParent<RoguelikePlugin.PirateCrewMember>();
                    // HashSet.Add returns false for a pirate already hit, which both tests and
                    // records it in one step.
                    if (pirate != null && !pirate.IsDead && hitPirates.Add(pirate)) RoguelikePlugin.DamagePirateCrew(pirate, damage, pos, false);
                    var c = hits[i].GetComponentInParent<Creature>();
                    if (c != null && !c.IsDead && !hit.Contains(c))
                    {
                        hit.Add(c);
                        // Knockback points away from the blast centre with an upward lift of 2.5.
                        // The true flag is passed here, while the single-needle hit passes false.
                        Vector3 d = (c.transform.position - pos).normalized; c.LocalHit(hits[i].transform, pos, d, Player.LocalPlayer, damage, true, d*5f + Vector3.up * 2.5f);
                    }
                }
            }

            /// <summary>
            /// Pulses the stuck needle's color while its fuse burns down. When the fuse reaches
            /// zero it does one small area hit, then destroys its own GameObject, which includes
            /// the outline child.
            /// </summary>
            public class StuckNeedlerPin : MonoBehaviour
            {
                public float FuseTimer = 1.25f;
                public int PopDamage = 5;
                public Material MaterialRef;
                private bool popped = false;

                /// <summary>
                /// The fuse is paused while isTimeFrozen is set, and does nothing once the pin has
                /// popped.
                /// </summary>
                private void Update()
                {
                    if (popped || RoguelikePlugin.isTimeFrozen) return;
                    FuseTimer -= Time.deltaTime;
                    if (MaterialRef != null)
                    {
                        // For the last 0.45 s the sine speed jumps from 10 to 32 rad/s, so the
                        // color flickers faster just before the pop.
                        float pulse = FuseTimer < 0.45f ? (0.5f + 0.5f * Mathf.Sin(Time.time * 32f)) : (0.5f + 0.5f * Mathf.Sin(Time.time * 10f));
                        MaterialRef.color = Color.Lerp(new Color(0.75f, 0.16f, 0.96f), new Color(1f, 0.58f, 1f), pulse);
                    }
                    if (FuseTimer <= 0f)
                    {
                        // popped is set before anything else, so the pop cannot run twice even
                        // though Destroy only takes effect at the end of the frame.
                        popped = true;
                        Vector3 pos = transform.position;
                        try
                        {
                            GameObject vfx = new GameObject("NeedlerMiniPopVFX");
                            var plasma = vfx.AddComponent<PlasmaSplashVFX>();
                            plasma.Init(pos, new UnityEngine.Color(0.84f, 0.22f, 1f), 1.55f);
                            try { AudioSource.PlayClipAtPoint(RoguelikePlugin.ProceduralGunAudio.GetNeedlerShotClip(), pos, 0.42f); } catch {}
                            // Uses the same filtering and once-per-target rules as the
                            // supercombine, but with a 1.55 radius, PopDamage, the false flag and
                            // a smaller push of d × 1.2 with no upward lift.
                            Collider[] hits = Physics.OverlapSphere(pos, 1.55f);
                            HashSet<Creature> hit = new HashSet<Creature>();
                            HashSet<RoguelikePlugin.ScarecrowTestDummy> hd = new HashSet<RoguelikePlugin.ScarecrowTestDummy>();
                            HashSet<RoguelikePlugin.PirateCrewMember> hitPirates = new HashSet<RoguelikePlugin.PirateCrewMember>();
                            bool leviathanHit = false;
                            for (int i = 0; i < hits.Length; i++)
                            {
                                if (hits[i] == null) continue;
                                if (hits[i].GetComponentInParent<Player>() != null) continue;
                                if (hits[i].gameObject.name.StartsWith("Reelbound_SwarmSeagull")) { RoguelikePlugin.HandleSwarmGullShot(hits[i].gameObject); continue; }
                                if (hits[i].gameObject.name == "Reelbound_RainbowSeagull") { RoguelikePlugin.HandleSwarmGullShot(hits[i].gameObject); continue; }
                                var leviathanTarget = hits[i].GetComponentInParent<RoguelikePlugin.LeviathanBossTarget>();
                                if (leviathanTarget != null && !leviathanHit) { leviathanHit = true; RoguelikePlugin.DamageLeviathan(PopDamage, pos, leviathanTarget.IsHead); }
                                var dummyT = hits[i].GetComponentInParent<RoguelikePlugin.ScarecrowTestDummy>();
                                if (dummyT != null && !hd.Contains(dummyT)) { hd.Add(dummyT); dummyT.TakeHit(PopDamage, pos, false, (dummyT.transform.position - pos).normalized); }
                                var pirate = hits[i].GetComponentInParent<RoguelikePlugin.PirateCrewMember>();
                                if (pirate != null && !pirate.IsDead && hitPirates.Add(pirate)) RoguelikePlugin.DamagePirateCrew(pirate, PopDamage, pos, false);
                                var c = hits[i].GetComponentInParent<Creature>();
                                if (c != null && !c.IsDead && !hit.Contains(c))
                                {
                                    hit.Add(c);
                                    Vector3 d = (c.transform.position - pos).normalized; c.LocalHit(hits[i].transform, pos, d, Player.LocalPlayer, PopDamage, false, d*1.2f);
                                }
                            }
                        }
                        catch {}
                        // This sits outside the try, so the pin is removed even if the pop throws.
                        Destroy(gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Short explosion effect that lasts 0.48 s. A core sphere, an outer sphere and a flat
        /// shock ring grow and fade while eight shards fly outward, and then the object destroys
        /// itself.
        /// </summary>
        public class RPGExplosionAnim : MonoBehaviour
        {
            private float timer = 0f;
            private float dur = 0.48f;
            private GameObject coreSphere;
            private GameObject outerSphere;
            private GameObject shockRing;
            private System.Collections.Generic.List<GameObject> shards = new System.Collections.Generic.List<GameObject>();
            private System.Collections.Generic.List<Vector3> shardDirs = new System.Collections.Generic.List<Vector3>();

            /// <summary>
            /// Builds every part as a child at this object's own position. Update assumes Init has
            /// already run, because it animates the parts that Init stored.
            /// </summary>
            public void Init(Vector3 pos)
            {
                Shader shader = Shader.Find("Sprites/Default");

                coreSphere = MakePart(PrimitiveType.Sphere, new UnityEngine.Color(1f, 0.95f, 0.55f, 0.95f), shader);
                outerSphere = MakePart(PrimitiveType.Sphere, new UnityEngine.Color(1f, 0.42f, 0.08f, 0.78f), shader);
                shockRing = MakePart(PrimitiveType.Cylinder, new UnityEngine.Color(1f, 0.68f, 0.22f, 0.65f), shader);
                shockRing.transform.localScale = new Vector3(1f, 0.06f, 1f);

                for (int i = 0; i < 8; i++)
                {
                    UnityEngine.Color shardColor = (i % 2 == 0)
                        ? new UnityEngine.Color(1f, 0.52f, 0.1f, 0.9f)
                        : new UnityEngine.Color(0.24f, 0.22f, 0.2f, 0.85f);
                    GameObject shard = MakePart(PrimitiveType.Cube, shardColor, shader);
                    shard.transform.localScale = UnityEngine.Vector3.one * UnityEngine.Random.Range(0.35f, 0.75f);
                    shards.Add(shard);
                    // Adding half of world up before normalizing tilts the random directions
                    // upward. Each shard's speed is between 9 and 18 units per second.
                    shardDirs.Add((UnityEngine.Random.onUnitSphere + UnityEngine.Vector3.up * 0.5f).normalized * UnityEngine.Random.Range(9f, 18f));
                }
            }

            /// <summary>
            /// Creates a primitive child, removes its collider so it cannot block physics, and
            /// colors it. If no shader was found, it recolors the primitive's own default material.
            /// </summary>
            private GameObject MakePart(PrimitiveType pt, UnityEngine.Color col, Shader sh)
            {
                var go = GameObject.CreatePrimitive(pt);
                go.transform.SetParent(transform, false);
                var c = go.GetComponent<Collider>();
                if (c != null) Destroy(c);
                var r = go.GetComponent<Renderer>();
                if (r != null)
                {
                    if (sh != null) r.material = new Material(sh);
                    r.material.color = col;
                    r.shadowCastingMode = ShadowCastingMode.Off;
                }
                return go;
            }

            /// <summary>
            /// t runs from 0 to 1 over dur. ease = 1 − (1 − t)² grows quickly at first and then
            /// slows, and every alpha fades linearly to zero.
            /// </summary>
            private void Update()
            {
                float dt = Time.deltaTime;
                timer += dt;
                float t = Mathf.Clamp01(timer / dur);
                float ease = 1f - (1f - t) * (1f - t);
                float fade = 1f - t;

                if (coreSphere != null)
                {
                    // At t = 0.5, ease is 0.75, so the core's scale is 1.2 + 3.6 × 0.75 = 3.9 and
                    // its alpha is 0.5 × 0.95.
                    float scale = Mathf.Lerp(1.2f, 4.8f, ease);
                    coreSphere.transform.localScale = UnityEngine.Vector3.one * scale;
                    var r = coreSphere.GetComponent<Renderer>();
                    if (r != null) r.material.color = new UnityEngine.Color(1f, 0.95f, 0.55f, fade * 0.95f);
                }

                if (outerSphere != null)
                {
                    float scale = Mathf.Lerp(1.6f, 7.6f, ease);
                    outerSphere.transform.localScale = UnityEngine.Vector3.one * scale;
                    var r = outerSphere.GetComponent<Renderer>();
                    if (r != null) r.material.color = new UnityEngine.Color(1f, 0.4f, 0.08f, fade * 0.75f);
                }

                if (shockRing != null)
                {
                    float diameter = Mathf.Lerp(1.5f, 11.5f, ease);
                    shockRing.transform.localScale = new UnityEngine.Vector3(diameter, 0.05f, diameter);
                    var r = shockRing.GetComponent<Renderer>();
                    if (r != null) r.material.color = new UnityEngine.Color(1f, 0.68f, 0.22f, fade * 0.65f);
                }

                for (int i = 0; i < shards.Count; i++)
                {
                    if (shards[i] != null)
                    {
                        shards[i].transform.localPosition += shardDirs[i] * dt;
                        shards[i].transform.Rotate(180f * dt, 240f * dt, 0f);
                        // Scale shrinks by 1.4 × dt of its value each frame, so shards get smaller
                        // as they travel.
                        shards[i].transform.localScale *= (1f - dt * 1.4f);
                    }
                }

                if (timer >= dur) Destroy(gameObject);
            }
        }

    public static partial class CustomWeaponModels
    {
        /// <summary>
        /// Holds the first shader GetColoredShader found. If none was found it stays null, and the
        /// search runs again on the next call.
        /// </summary>
        private static Shader cachedLitShader = null;
        private static Texture2D energySwordPlasmaTex = null;
        private static Texture2D energySwordArcScrollTex = null;
        private static Texture2D energySwordPurplePulseTex = null;
        private static System.Func<int, Texture2D> textureProvider;
        private static System.Func<Renderer, Transform, Transform, string, bool, GameObject> partCloner;


        /// <summary>
        /// Tries URP Lit, then URP Simple Lit, then Standard, then Sprites/Default, and keeps the
        /// first one that exists.
        /// </summary>
        public static Shader GetColoredShader()
        {
            if (cachedLitShader != null) return cachedLitShader;
            cachedLitShader = Shader.Find("Universal Render Pipeline/Lit");
            if (cachedLitShader == null) cachedLitShader = Shader.Find("Universal Render Pipeline/Simple Lit");
            if (cachedLitShader == null) cachedLitShader = Shader.Find("Standard");
            if (cachedLitShader == null) cachedLitShader = Shader.Find("Sprites/Default");
            return cachedLitShader;
        }

        /// <summary>
        /// Creates a named primitive without a collider, sets its local transform under parent, and
        /// colors it twice: once through vertex colors and once through a new material. gameShader
        /// is used only when GetColoredShader returns null.
        /// </summary>
        public static GameObject AddPart(string name, PrimitiveType pType, Transform parent,
            Vector3 localPos, Vector3 localRot, Vector3 localScale, UnityEngine.Color color, Shader gameShader)
        {
            GameObject go = GameObject.CreatePrimitive(pType);
            go.name = name;
            var col = go.GetComponent<Collider>();
            if (col != null) Destroy(col);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = Quaternion.Euler(localRot);
            go.transform.localScale = localScale;

            var mf = go.GetComponent<MeshFilter>();
            // MeshFilter.mesh gives this object its own copy of the mesh, so writing vertex colors
            // does not change the shared primitive mesh.
            if (mf != null && mf.mesh != null)
            {
                int vCount = mf.mesh.vertexCount;
                var colors = new UnityEngine.Color[vCount];
                for (int i = 0; i < vCount; i++) colors[i] = color;
                mf.mesh.colors = colors;
            }

            var r = go.GetComponent<Renderer>();
            if (r != null)
            {
                Shader customShader = GetColoredShader() ?? gameShader;
                Material m = new Material(customShader);
                m.color = color;
                // Sets the color under both property names, because URP shaders read _BaseColor
                // and the Standard and Sprites shaders read _Color.
                if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", color);
                if (m.HasProperty("_Color")) m.SetColor("_Color", color);
                r.material = m;
                r.shadowCastingMode = ShadowCastingMode.Off;
            }
            return go;
        }

        /// <summary>
        /// Sets metallic and smoothness only on properties the material has. It returns the same
        /// object so calls can be chained, and returns null unchanged.
        /// </summary>
        public static GameObject SetMetallic(GameObject go, float metallic, float smoothness)
        {
            if (go == null) return go;
            var r = go.GetComponent<Renderer>();
            if (r != null && r.material != null)
            {
                if (r.material.HasProperty("_Metallic")) r.material.SetFloat("_Metallic", metallic);
                if (r.material.HasProperty("_Smoothness")) r.material.SetFloat("_Smoothness", smoothness);
                // Standard uses _Glossiness for the smoothness value that URP calls _Smoothness,
                // so whichever of the two exists receives it.
                if (r.material.HasProperty("_Glossiness")) r.material.SetFloat("_Glossiness", smoothness);
            }
            return go;
        }
    }
    }
}

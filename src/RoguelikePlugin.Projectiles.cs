/*
 * Builds procedural weapon sound clips once and caches them, and defines small runtime components
 * for weapon effects and projectiles. Each clip getter fills a float buffer sample by sample from
 * decaying sines, seeded noise and time-gated transients, then stores the clip in a static field
 * for reuse. RocketProjectile moves itself each frame, optionally homing, passing through portals,
 * and detonating on hit, water or timeout. Detonation spawns a hidden Explosive and attaches
 * RpgDynamiteWatchdog, which retries and then despawns it, and also applies area damage directly.
 * Several Update methods pause while the shared isTimeFrozen flag is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using FishNet;
using FishNet.Managing;
using FishNet.Managing.Timing;
using FishNet.Connection;
using FishNet.Managing.Server;
using FishNet.Transporting;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Broadcast;
using TMPro;
using UnityEngine.UI;
using System.Reflection;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class ProceduralGunAudio
        {
            /// <summary>
            /// Returns the cached clip after the first call. The first call builds 1.12 s of mono
            /// audio at 44100 Hz, which is (int)(44100*1.12) = 49392 samples. The fixed seed 4747
            /// makes the noise identical every time the clip is built.
            /// </summary>
            public static AudioClip GetAwpShotClip()
            {
                if (awpShotClip != null) return awpShotClip;
                int sampleRate = 44100;
                int samples = (int)(sampleRate * 1.12f);
                float[] data = new float[samples];
                System.Random rng = new System.Random(4747);
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    // Frequency sweeps from 211 Hz at t=0 (46+165) down toward 46 Hz as the
                    // exp(-24t) term fades, while amplitude decays at rate 5.2 per second.
                    float muzzleBlast = Mathf.Sin(2f * Mathf.PI * (46f + 165f * Mathf.Exp(-t * 24f)) * t) * Mathf.Exp(-t * 5.2f) * 1.25f;
                    // Two noise layers: a sharp crack that is almost gone after 0.1 s (rate 42),
                    // and a slower tail (rate 3.8).
                    float whip = ((float)(rng.NextDouble() * 2 - 1)) * Mathf.Exp(-t * 42f) * 1.05f;
                    float concussion = ((float)(rng.NextDouble() * 2 - 1)) * Mathf.Exp(-t * 3.8f) * 0.44f;
                    // The bolt sounds are gated to windows at 0.36, 0.48 and 0.68 s and use time
                    // since window start, so each decay restarts at its window. The rng is drawn
                    // only inside windows, so reordering these lines changes the noise sequence.
                    float bolt1 = (t >= 0.36f && t < 0.42f) ? (Mathf.Sin(2f * Mathf.PI * 1720f * (t - 0.36f)) + ((float)(rng.NextDouble() * 2 - 1)) * 0.35f) * Mathf.Exp(-(t - 0.36f) * 75f) * 0.42f : 0f;
                    float bolt2 = (t >= 0.48f && t < 0.58f) ? (((float)(rng.NextDouble() * 2 - 1)) * 0.35f + Mathf.Sin(2f * Mathf.PI * 2950f * (t - 0.48f)) * 0.32f) * Mathf.Exp(-(t - 0.48f) * 42f) * 0.38f : 0f;
                    float bolt3 = (t >= 0.68f && t < 0.76f) ? (Mathf.Sin(2f * Mathf.PI * 1520f * (t - 0.68f)) * 0.65f + Mathf.Sin(2f * Mathf.PI * 2380f * (t - 0.68f)) * 0.35f) * Mathf.Exp(-(t - 0.68f) * 65f) * 0.48f : 0f;
                    // tanh soft-saturates the blast, whip and concussion after a 1.65 gain, and
                    // the 0.92 scale keeps that part under 0.92. The bolts are added after
                    // saturation so they stay crisp. The final clamp bounds the sum to the valid
                    // sample range.
                    data[i] = Mathf.Clamp((float)Math.Tanh((muzzleBlast + whip + concussion) * 1.65f) * 0.92f + bolt1 + bolt2 + bolt3, -1f, 1f);
                }
                // Mono, non-streamed clip. SetData writes the whole buffer from offset 0.
                awpShotClip = AudioClip.Create("RB_AwpShot", samples, 1, sampleRate, false);
                awpShotClip.SetData(data, 0);
                return awpShotClip;
            }

            /// <summary>
            /// Builds a 0.11 s clip (4851 samples) of two damped clicks, the second starting 25 ms
            /// after the first and at a higher pitch. No randomness is used, so no seed is needed.
            /// </summary>
            public static AudioClip GetAwpScopeClip()
            {
                if (awpScopeClip != null) return awpScopeClip;
                int sampleRate = 44100;
                int samples = (int)(sampleRate * 0.11f);
                float[] data = new float[samples];
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float click1 = Mathf.Sin(2f * Mathf.PI * 2400f * t) * Mathf.Exp(-t * 95f) * 0.42f;
                    float click2 = (t >= 0.025f) ? Mathf.Sin(2f * Mathf.PI * 3350f * (t - 0.025f)) * Mathf.Exp(-(t - 0.025f) * 110f) * 0.38f : 0f;
                    data[i] = Mathf.Clamp(click1 + click2, -1f, 1f);
                }
                awpScopeClip = AudioClip.Create("RB_AwpScope", samples, 1, sampleRate, false);
                awpScopeClip.SetData(data, 0);
                return awpScopeClip;
            }

            /// <summary>
            /// Builds 2.45 s of audio (108045 samples) with four gated events starting at 0.22,
            /// 1.08, 1.76 and 2.08 s. Samples outside those windows stay at 0, so most of the clip
            /// is silence between events.
            /// </summary>
            public static AudioClip GetAwpReloadClip()
            {
                if (awpReloadClip != null) return awpReloadClip;
                int sampleRate = 44100;
                int samples = (int)(sampleRate * 2.45f);
                float[] data = new float[samples];
                System.Random rng = new System.Random(3380);
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float release = (t >= 0.22f && t < 0.36f) ? (Mathf.Sin(2f * Mathf.PI * 1680f * (t - 0.22f)) + ((float)(rng.NextDouble() * 2 - 1)) * 0.45f) * Mathf.Exp(-(t - 0.22f) * 45f) * 0.5f : 0f;
                    // Mixes a 145 Hz low tone with a 1420 Hz tone to give this event a heavier
                    // body than the others.
                    float clunk = (t >= 1.08f && t < 1.24f) ? (Mathf.Sin(2f * Mathf.PI * 145f * (t - 1.08f)) * 0.55f + Mathf.Sin(2f * Mathf.PI * 1420f * (t - 1.08f)) * 0.45f) * Mathf.Exp(-(t - 1.08f) * 42f) * 0.72f : 0f;
                    float insert = (t >= 1.76f && t < 1.92f) ? (((float)(rng.NextDouble() * 2 - 1)) * 0.38f + Mathf.Sin(2f * Mathf.PI * 1840f * (t - 1.76f)) * 0.45f) * Mathf.Exp(-(t - 1.76f) * 38f) * 0.52f : 0f;
                    float spring = (t >= 2.08f && t < 2.22f) ? (Mathf.Sin(2f * Mathf.PI * 1560f * (t - 2.08f)) * 0.65f + Mathf.Sin(2f * Mathf.PI * 2420f * (t - 2.08f)) * 0.35f) * Mathf.Exp(-(t - 2.08f) * 55f) * 0.65f : 0f;
                    data[i] = Mathf.Clamp(release + clunk + insert + spring, -1f, 1f);
                }
                awpReloadClip = AudioClip.Create("RB_AwpReload", samples, 1, sampleRate, false);
                awpReloadClip.SetData(data, 0);
                return awpReloadClip;
            }

            /// <summary>
            /// Same structure as the AWP shot but shorter: 0.68 s (29988 samples). The body sweeps
            /// from 292 Hz toward 72 Hz and decays faster (rate 8.5), with two gated transients at
            /// 0.24 and 0.40 s.
            /// </summary>
            public static AudioClip GetHandsomeJackShotClip()
            {
                if (handsomeJackShotClip != null) return handsomeJackShotClip;
                int sampleRate = 44100;
                int samples = (int)(sampleRate * 0.68f);
                float[] data = new float[samples];
                System.Random rng = new System.Random(1873);
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float body = Mathf.Sin(2f * Mathf.PI * (72f + 220f * Mathf.Exp(-t * 30f)) * t) * Mathf.Exp(-t * 8.5f) * 1.15f;
                    float whip = ((float)(rng.NextDouble() * 2 - 1)) * Mathf.Exp(-t * 32f) * 0.96f;
                    float concussion = ((float)(rng.NextDouble() * 2 - 1)) * Mathf.Exp(-t * 6.5f) * 0.3f;
                    float bolt1 = (t >= 0.24f && t < 0.31f) ? (Mathf.Sin(2f * Mathf.PI * 1780f * (t - 0.24f)) + ((float)(rng.NextDouble() * 2 - 1)) * 0.25f) * Mathf.Exp(-(t - 0.24f) * 70f) * 0.46f : 0f;
                    float bolt2 = (t >= 0.4f && t < 0.48f) ? (Mathf.Sin(2f * Mathf.PI * 2350f * (t - 0.4f)) * 0.7f + Mathf.Sin(2f * Mathf.PI * 3100f * (t - 0.4f)) * 0.3f) * Mathf.Exp(-(t - 0.4f) * 75f) * 0.52f : 0f;
                    // Saturation gain is 1.55 and output scale 0.9 here, against 1.65 and 0.92 for
                    // the AWP shot.
                    data[i] = Mathf.Clamp((float)Math.Tanh((body + whip + concussion) * 1.55f) * 0.9f + bolt1 + bolt2, -1f, 1f);
                }
                handsomeJackShotClip = AudioClip.Create("RB_HandsomeJackShot", samples, 1, sampleRate, false);
                handsomeJackShotClip.SetData(data, 0);
                return handsomeJackShotClip;
            }

            /// <summary>
            /// Builds 1.65 s of audio: three equal-decay clicks at 0.24, 0.44 and 0.64 s rising in
            /// pitch, a sustained hum from 0.88 to 1.38 s, then a noisy burst at 1.38 s.
            /// </summary>
            public static AudioClip GetHandsomeJackReloadClip()
            {
                if (handsomeJackReloadClip != null) return handsomeJackReloadClip;
                int sampleRate = 44100;
                int samples = (int)(sampleRate * 1.65f);
                float[] data = new float[samples];
                System.Random rng = new System.Random(1894);
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float tumble = (t >= 0.24f && t < 0.31f) ? Mathf.Sin(2f * Mathf.PI * 2250f * (t - 0.24f)) * Mathf.Exp(-(t - 0.24f) * 80f) * 0.42f : 0f;
                    float insert = (t >= 0.44f && t < 0.51f) ? Mathf.Sin(2f * Mathf.PI * 2420f * (t - 0.44f)) * Mathf.Exp(-(t - 0.44f) * 80f) * 0.44f : 0f;
                    float latch = (t >= 0.64f && t < 0.71f) ? Mathf.Sin(2f * Mathf.PI * 2600f * (t - 0.64f)) * Mathf.Exp(-(t - 0.64f) * 80f) * 0.48f : 0f;
                    // Unlike the other events, this hum has no decay envelope, and its frequency
                    // wobbles between 130 and 510 Hz (320±190). The wobble is multiplied by
                    // absolute t rather than time since window start.
                    float glow = (t >= 0.88f && t < 1.38f) ? Mathf.Sin(2f * Mathf.PI * (320f + 190f * Mathf.Sin(t * 15f)) * t) * 0.11f : 0f;
                    float thrum = (t >= 1.38f && t < 1.48f) ? (Mathf.Sin(2f * Mathf.PI * 1650f * (t - 1.38f)) * 0.65f + ((float)(rng.NextDouble() * 2 - 1)) * 0.35f) * Mathf.Exp(-(t - 1.38f) * 58f) * 0.65f : 0f;
                    data[i] = Mathf.Clamp(tumble + insert + latch + glow + thrum, -1f, 1f);
                }
                handsomeJackReloadClip = AudioClip.Create("RB_HandsomeJackReload", samples, 1, sampleRate, false);
                handsomeJackReloadClip.SetData(data, 0);
                return handsomeJackReloadClip;
            }
            
            /// <summary>
            /// Uses half the sample rate of the other clips: 22050 Hz for 0.08 s gives 1764
            /// samples. A 2600 Hz tone is mixed with noise, and both fade at rate 65.
            /// </summary>
            public static AudioClip GetHitmarkerClip()
            {
                if (hitmarkerClip != null) return hitmarkerClip;
                int sampleRate = 22050;
                int samples = (int)(sampleRate * 0.08f);
                float[] data = new float[samples];
                System.Random rng = new System.Random(360);
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float env = Mathf.Exp(-t * 65f);
                    float tone = Mathf.Sin(2f * Mathf.PI * 2600f * t) * 0.55f + ((float)(rng.NextDouble() * 2 - 1)) * 0.45f;
                    data[i] = Mathf.Clamp(tone * env, -1f, 1f);
                }
                hitmarkerClip = AudioClip.Create("RB_Hitmarker", samples, 1, sampleRate, false);
                hitmarkerClip.SetData(data, 0);
                return hitmarkerClip;
            }

            static readonly HashSet<int> normalizedWeaponClips = new HashSet<int>();
            static AudioClip scimitarSlashClip = null;
            static AudioClip scimitarSpecClip = null;
            static AudioClip scimitarHitClip = null;
            /// <summary>
            /// Five fixed slots, each null until assigned.
            /// </summary>
            static AudioClip[] katanaComboClips = new AudioClip[5];
        }

        /// <summary>
        /// Plain holder of references to parts of a built weapon model, plus base and
        /// aim-down-sights local poses. It has no behaviour. ReloadPartOrigRot defaults to
        /// identity, while the Vector3 fields default to zero.
        /// </summary>
        public class CustomWeaponRig {
            public GameObject Root; public Transform BarrelCluster, BarrelBreakPivot, GaugeNeedle, TopJaw, BotJaw, CrystalCluster; public List<Renderer> RaygunBatBars = new List<Renderer>(); public List<Transform> NeedlerCrystals = new List<Transform>(); public List<LineRenderer> NeedlerArcs = new List<LineRenderer>();
            public Transform ReloadPart; public Vector3 ReloadPartOrigPos; public Quaternion ReloadPartOrigRot = Quaternion.identity;
            public Transform SlideTransform; public Vector3 SlideOrigPos;
            public Transform EjectPort; public Transform MuzzleFlash;
            public Transform SecondaryPivot; public List<Renderer> HeatRenderers = new List<Renderer>();
            public List<Transform> ExtraAnimParts = new List<Transform>();
            public List<Renderer> ExtraGlowRenderers = new List<Renderer>();
            public Vector3 BaseLocalPos, BaseLocalRot, AdsLocalPos, AdsLocalRot;
        }

        /// <summary>
        /// Falls under 14 units/s² of gravity for 1.15 s, then destroys itself. Velocity is updated
        /// before position is integrated, and spin is applied in local space. Nothing checks for
        /// collisions, so casings pass through geometry.
        /// </summary>
        public class ShellCasing : MonoBehaviour {
            public Vector3 Velocity, SpinVel;
            float life = 1.15f;
            void Update() { float dt = Time.deltaTime; life -= dt; if (life <= 0) { Destroy(gameObject); return; } Velocity += Vector3.down * 14f * dt; transform.position += Velocity * dt; transform.Rotate(SpinVel * dt, Space.Self); }
        }

        /// <summary>
        /// Moves Speed*dt per frame along Dir, which is used as given and not normalized here. The
        /// frame whose step uses up RemainingDist destroys the bolt without moving it. At the
        /// defaults, 100/240 gives about 0.42 s of flight.
        /// </summary>
        public class BulletTracerBolt : MonoBehaviour {
            public Vector3 Dir; public float Speed = 240f, RemainingDist = 100f;
            void Update() { float step = Speed * Time.deltaTime; RemainingDist -= step; if (RemainingDist <= 0f) { Destroy(gameObject); return; } transform.position += Dir * step; }
        }

        /// <summary>
        /// Temporary block that darkens over Lifetime seconds, shakes during its last 0.85 s, then
        /// breaks into debris. BreakNow is public, so it can also be broken early.
        /// </summary>
        public class CobblestoneTempBlock : MonoBehaviour {
            public float Lifetime = 4f;
            float age = 0f; Vector3 basePos;
            Renderer rend;
            /// <summary>
            /// basePos is captured once. Shaking rewrites position relative to it, and debris
            /// spawns around it, so moving the block after Start is overridden during the shake.
            /// </summary>
            void Start() { basePos = transform.position; rend = GetComponent<Renderer>(); }
            public void BreakNow() { SpawnBreakDebris(); Destroy(gameObject); }
            void SpawnBreakDebris() {
                try {
                    // Spawns eight small cubes in two alternating grey shades, offset up to 0.35
                    // on each axis, with upward speed 1.5 to 4.2. Any exception is swallowed, so
                    // BreakNow still destroys the block.
                    for (int k = 0; k < 8; k++) {
                        Vector3 p = basePos + new Vector3(UnityEngine.Random.Range(-0.35f,0.35f), UnityEngine.Random.Range(-0.35f,0.35f), UnityEngine.Random.Range(-0.35f,0.35f));
                        Color stone = (k % 2 == 0) ? new Color(0.46f, 0.46f, 0.48f) : new Color(0.32f, 0.32f, 0.34f);
                        Spawn3DFxPart(PrimitiveType.Cube, p, UnityEngine.Random.rotation, Vector3.one * 0.16f, stone, 0.55f, new Vector3(UnityEngine.Random.Range(-2.5f,2.5f), UnityEngine.Random.Range(1.5f,4.2f), UnityEngine.Random.Range(-2.5f,2.5f)), true);
                    }
                } catch { }
            }
            void Update() {
                age += Time.deltaTime;
                float lifeLeft = Lifetime - age;
                if (lifeLeft <= 0f) { BreakNow(); return; }

                // Reading rend.material gives this renderer its own material instance, so tinting
                // one block does not affect others.
                if (rend != null && rend.material != null) {
                    // Squaring t keeps the colour change slow at first. For example, at half of
                    // Lifetime t=0.5, so the blend is only 25% toward the dark tone.
                    float t = Mathf.Clamp01(age / Lifetime);
                    Color c = Color.Lerp(new Color(0.88f, 0.88f, 0.88f), new Color(0.42f, 0.36f, 0.36f), t * t);
                    rend.material.color = c;
                    // Also sets _BaseColor for shaders that read that property instead of the main
                    // colour.
                    if (rend.material.HasProperty("_BaseColor")) rend.material.SetColor("_BaseColor", c);
                }
                // Shake grows as the block becomes unstable near the end.
                if (lifeLeft < 0.85f) {
                    // Amplitude grows linearly from 0 to 0.85*0.022 ≈ 0.019 at break time. The
                    // offset is applied on x and z only, at two different frequencies.
                    float shake = (0.85f - lifeLeft) * 0.022f;
                    transform.position = basePos + new Vector3(Mathf.Sin(Time.time * 52f) * shake, 0f, Mathf.Cos(Time.time * 47f) * shake);
                }
            }
        }

        /// <summary>
        /// Marker component with a head flag and no behaviour.
        /// </summary>
        public class LeviathanBossTarget : MonoBehaviour { public bool IsHead = false; }

        /// <summary>
        /// Maintains a static list of the transforms of every enabled instance. OnEnable skips
        /// duplicates, and removal happens on both disable and destroy. Because the list is static,
        /// it persists across scenes and is cleaned only by these callbacks.
        /// </summary>
        public class ReelboundTargetable : MonoBehaviour
        {
            public static readonly List<Transform> ActiveTargets = new List<Transform>();
            void OnEnable() { if (!ActiveTargets.Contains(transform)) ActiveTargets.Add(transform); }
            void OnDisable() { ActiveTargets.Remove(transform); }
            void OnDestroy() { ActiveTargets.Remove(transform); }
        }

        /// <summary>
        /// Drives a spawned Explosive until it has exploded, then despawns it. It reads the
        /// non-public _hasExploded field by reflection each frame and retries the explosion up to
        /// three times. Age does not advance while time is frozen.
        /// </summary>
        public class RpgDynamiteWatchdog : MonoBehaviour {
            public Explosive TargetExplosive; public Player OwnerPlayer;
            float age = 0f; int retryCount = 0;
            void Update() {
                if (isTimeFrozen) return;
                age += Time.deltaTime;
                // Only this component is removed when the target is gone. There is nothing left to
                // despawn.
                if (TargetExplosive == null) { Destroy(this); return; }
                try {
                    BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                    FieldInfo hasExplodedField = typeof(Explosive).GetField("_hasExploded", flags);
                    // If the field cannot be found, hasExploded stays false, so all three retries
                    // run.
                    bool hasExploded = hasExplodedField != null && hasExplodedField.GetValue(TargetExplosive) is bool b2 && b2;
                    // The retry thresholds are staggered: retry 1 at age ≥ 0.04 s, retry 2 at ≥
                    // 0.08 s, retry 3 at ≥ 0.12 s. No further attempts follow.
                    if (!hasExploded && retryCount < 3 && age >= (0.04f * (retryCount + 1))) {
                        retryCount++;
                        try { TargetExplosive.ForceExplode(OwnerPlayer ?? Player.LocalPlayer, true); } catch { }
                        // On a server, ServerExplode is also invoked by reflection, in addition to
                        // ForceExplode.
                        if (InstanceFinder.IsServerStarted) {
                            try { MethodInfo serverExplode = typeof(Explosive).GetMethod("ServerExplode", flags); if (serverExplode != null) serverExplode.Invoke(TargetExplosive, null); } catch { }
                        }
                    }
                    // At 0.85 s the item is despawned whether or not it exploded. If reflection
                    // throws, the catch below only removes the component and does not despawn.
                    if (age >= 0.85f) { SafeDespawnItem(TargetExplosive); Destroy(this); }
                } catch { if (age >= 0.85f) Destroy(this); }
            }
        }

        /// <summary>
        /// Each frame runs in this order: lifetime, then steering or gravity, then facing, then
        /// portal traversal, then a sphere-cast hit test, then the move, then a water check. Any of
        /// these can trigger Detonate, which runs at most once.
        /// </summary>
        public class RocketProjectile : MonoBehaviour
        {
            public Vector3 Velocity; public bool IsHeatSeeker = false; public Transform HomingTarget; public float LifeTime = 6f;
            private bool exploded = false; private PortalSurface lastExitPortal; private bool passedThroughPortal;

            void Update()
            {
                if (exploded || isTimeFrozen) return;
                float dt = Time.deltaTime; LifeTime -= dt;
                if (LifeTime <= 0f) { Detonate(); return; }

                if (IsHeatSeeker)
                {
                    // Reacquires a target when the current one is missing or inactive, passing the
                    // current position, the heading, and the fixed values 220 and 55.
                    if (HomingTarget == null || !HomingTarget.gameObject.activeInHierarchy) HomingTarget = FindBestHomingTarget(transform.position, Velocity.normalized, 220f, 55f, true);
                    if (HomingTarget != null && HomingTarget.gameObject.activeInHierarchy) {
                        // Speed is kept at no less than 52. The heading turns at most 8.5 radians
                        // per second toward a point 0.5 above the target's pivot, and a magnitude
                        // delta of 0 keeps the direction at unit length.
                        float speed = Mathf.Max(52f, Velocity.magnitude);
                        Vector3 targetDir = ((HomingTarget.position + Vector3.up * 0.5f) - transform.position).normalized;
                        Vector3 newDir = Vector3.RotateTowards(Velocity.normalized, targetDir, 8.5f * dt, 0f);
                        Velocity = newDir * speed;
                    }
                }
                else Velocity += Vector3.down * 1.8f * dt;
                // Skips LookRotation when velocity is near zero, where the direction would be
                // undefined.
                if (Velocity.sqrMagnitude > 0.1f) transform.rotation = Quaternion.LookRotation(Velocity.normalized);

                Vector3 delta = Velocity * dt;
                PortalSurface travelEntry; Vector3 travelEntryPos, travelExitPos, travelExitDir; float travelDist;
                // Looks ahead the frame's travel plus 1.15. On entry, the rocket jumps to the exit
                // point and keeps its speed in the exit direction, and the frame returns before
                // any hit test or move. lastExitPortal becomes the entered portal's link and is
                // passed on every later check.
                if (Velocity.sqrMagnitude > 0.01f && PortalSurface.TryIntersectRay(transform.position, Velocity.normalized, delta.magnitude + 1.15f, lastExitPortal, out travelEntry, out travelEntryPos, out travelExitPos, out travelExitDir, out travelDist))
                {
                    lastExitPortal = travelEntry.LinkedPortal;
                    passedThroughPortal = true;
                    transform.position = travelExitPos;
                    Velocity = travelExitDir * Velocity.magnitude;
                    transform.rotation = Quaternion.LookRotation(travelExitDir);
                    return;
                }

                // The cast uses radius 0.35 and looks ahead travel plus 0.65. It reports only the
                // first hit, so when that hit is part of a player hierarchy, the rocket simply
                // moves on this frame.
                if (Physics.SphereCast(transform.position, 0.35f, Velocity.normalized, out RaycastHit hit, delta.magnitude + 0.65f))
                {
                    if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null) { transform.position = hit.point; Detonate(); return; }
                }
                transform.position += delta;
                // Falls back to a water height of -0.15 if the lookup throws. The rocket detonates
                // within 0.1 above the surface.
                float waterY = -0.15f; try { waterY = WaterManager.GetWaterHeight(transform.position); } catch { }
                if (transform.position.y <= waterY + 0.1f) Detonate();
            }

            private void Detonate()
            {
                // The flag makes repeated calls return at once and also stops Update from running
                // afterwards.
                if (exploded) return; exploded = true;
                // Records the time on a static field only if this rocket went through a portal.
                if (passedThroughPortal) PortalSurface.lastPortalShotHitTime = Time.unscaledTime;
                try {
                    // Skipped on client-only multiplayer. The template chosen is the first
                    // Explosive whose scene is invalid, meaning it is an asset not placed in a
                    // loaded scene. The spawned copy has its renderers hidden, is forced to
                    // explode, and is handed to the watchdog.
                    if (!IsMultiplayerClientOnly() && ItemManager.Instance != null) {
                        Explosive[] templates = Resources.FindObjectsOfTypeAll<Explosive>(); Explosive dummyT = null;
                        for (int t = 0; t < templates.Length; t++) if (templates[t] != null && !templates[t].gameObject.scene.IsValid()) { dummyT = templates[t]; break; }
                        if (dummyT != null) {
                            Item baseObj = ItemManager.Instance.SpawnNewItem(dummyT, transform.position, Quaternion.identity);
                            Explosive e = baseObj as Explosive;
                            if (e != null) {
                                foreach (Renderer r in e.GetComponentsInChildren<Renderer>(true)) if (r != null) r.enabled = false;
                                try { e.ForceExplode(Player.LocalPlayer, true); } catch { }
                                var watchdog = e.gameObject.AddComponent<RpgDynamiteWatchdog>(); watchdog.TargetExplosive = e; watchdog.OwnerPlayer = Player.LocalPlayer;
                            }
                        }
                    }
                } catch { }
                // Particles, sound and VFX are each guarded separately, so one failing does not
                // stop the others.
                try { ParticleManager.Play("Explosion", transform.position); } catch { }
                try { AudioSource.PlayClipAtPoint(ProceduralGunAudio.GetExplosionClip(), transform.position, 0.95f); } catch { }

                // The effect lives on its own object, so it survives the rocket's Destroy below.
                GameObject explosionVfx = new GameObject("RPGExplosionVFX");
                explosionVfx.transform.position = transform.position;
                RPGExplosionAnim anim = explosionVfx.AddComponent<RPGExplosionAnim>();
                anim.Init(transform.position);

                try
                {
                    Collider[] cols = Physics.OverlapSphere(transform.position, 9.0f);
                    HashSet<Creature> hitCreatures = new HashSet<Creature>();
                    HashSet<PirateCrewMember> hitCrew = new HashSet<PirateCrewMember>();
                    HashSet<ScarecrowTestDummy> hitDummies = new HashSet<ScarecrowTestDummy>();
                    HashSet<Rigidbody> hitBodies = new HashSet<Rigidbody>();
                    // Worked example: bullet level 2 gives sizeBonus 1.5, and a damage delta of
                    // 0.2 gives round(220*1.5*1.2) = 396.
                    float sizeBonus = 1f + (0.25f * GetBulletLevel("rpg"));
                    int finalRpgDamage = Mathf.RoundToInt(220f * sizeBonus * (1f + TotalGunDamageDelta));
                    // Colliders within 9 units are scanned. Colliders under a player are skipped
                    // entirely, and the sets make each body, crew member, dummy and creature take
                    // effect once, even when it has several colliders.
                    for (int k = 0; k < cols.Length; k++)
                    {
                        if (cols[k] == null || cols[k].GetComponentInParent<Player>() != null) continue;
                        Rigidbody rb = cols[k].attachedRigidbody;
                        if (rb != null && !hitBodies.Contains(rb))
                        {
                            hitBodies.Add(rb);
                            // Force 420 with an upward modifier of 0.8, applied to each rigidbody
                            // once.
                            rb.AddExplosionForce(420f, transform.position, 9.0f, 0.8f);
                        }
                        if (cols[k].gameObject.name.StartsWith("Reelbound_SwarmSeagull") || cols[k].gameObject.name == "Reelbound_RainbowSeagull") HandleSwarmGullShot(cols[k].gameObject);
                        PirateCrewMember crew = cols[k].GetComponentInParent<PirateCrewMember>();
                        if (crew != null && !crew.IsDead && hitCrew.Add(crew)) DamagePirateCrew(crew, finalRpgDamage, transform.position, false);
                        ScarecrowTestDummy dummy = cols[k].GetComponentInParent<ScarecrowTestDummy>();
                        // Ignition strength is the larger of 8 and 22% of damage, so 396 damage
                        // gives round(87.12) = 87.
                        if (dummy != null && hitDummies.Add(dummy)) { dummy.TakeHit(finalRpgDamage, cols[k].ClosestPoint(transform.position), false, (dummy.transform.position - transform.position).normalized); if (HasDragonsBreathFire) dummy.Ignite(Mathf.Max(8, Mathf.RoundToInt(finalRpgDamage * 0.22f))); }
                        Creature c = cols[k].GetComponentInParent<Creature>();
                        if (c != null && !c.IsDead && !hitCreatures.Contains(c)) {
                            hitCreatures.Add(c);
                            Vector3 dir = (c.transform.position - transform.position).normalized;
                            // Knockback is 6 along the direction away from the blast plus 3
                            // upward.
                            c.LocalHit(cols[k].transform, transform.position, dir, Player.LocalPlayer, finalRpgDamage, true, dir * 6f + Vector3.up * 3f);
                            if (HasDragonsBreathFire) IgniteTargetWithDragonsBreath(c, c.transform.position, finalRpgDamage);
                        }
                    }
                }
                catch { }
                // Runs even if the damage loop threw part way through, since that exception is
                // caught above.
                Destroy(gameObject);
            }
        }

        public partial class PlasmaSplashVFX : MonoBehaviour {
            float age = 0f; GameObject sphere, ring; Material sMat, rMat; Color col;
            /// <summary>
            /// Places the effect and builds two child primitives, a sphere and a flat disc scaled
            /// 0.4 by 0.03. Their colliders are removed so they do not block physics. Each gets its
            /// own material in the given colour, with alpha 0.72 and 0.85, using Sprites/Default
            /// or, if that shader is not found, the coloured shader.
            /// </summary>
            public void Init(Vector3 pos, Color c, float radius) {
                transform.position = pos; col = c; maxRadius = radius;
                Shader colSh = CustomWeaponModels.GetColoredShader();
                sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere); sphere.transform.SetParent(transform, false);
                Collider sCol = sphere.GetComponent<Collider>(); if (sCol != null) Destroy(sCol);
                sMat = new Material(Shader.Find("Sprites/Default") ?? colSh); sMat.color = new Color(c.r, c.g, c.b, 0.72f);
                sphere.GetComponent<Renderer>().material = sMat;
                ring = GameObject.CreatePrimitive(PrimitiveType.Cylinder); ring.transform.SetParent(transform, false);
                ring.transform.localScale = new Vector3(0.4f, 0.03f, 0.4f);
                Collider rCol = ring.GetComponent<Collider>(); if (rCol != null) Destroy(rCol);
                rMat = new Material(Shader.Find("Sprites/Default") ?? colSh); rMat.color = new Color(c.r, c.g, c.b, 0.85f);
                ring.GetComponent<Renderer>().material = rMat;
            }
        }
    }
}

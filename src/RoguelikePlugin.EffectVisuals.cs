/*
 * Builds and animates short-lived procedural visual effects out of primitives, generated meshes
 * and line renderers, plus one homing pickup that can heal a player. Each effect component creates
 * its child objects in Start, changes their positions, scales, colors and alphas from elapsed time
 * in Update, and destroys them once a fixed duration runs out. BossPulseEffect and
 * AbyssalVortexEffect stop advancing while isTimeFrozen is set. BloodOrbHoming and the Tesla aura
 * read only their own fields and the player they track. PirateShipController here adds only state
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using UnityEngine;
using FishNet;
using FishNet.Serializing;
using FishNet.Broadcast;
using FishNet.Transporting;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.AI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class TeslaShockWrapEffect : MonoBehaviour
        {
            /// <summary>
            /// Seconds left before the aura removes its objects and then this component; Update
            /// counts it down.
            /// </summary>
            public float Duration = 4.0f;
            private readonly List<LineRenderer> arcLines = new List<LineRenderer>();
            private readonly List<GameObject> arcObjects = new List<GameObject>();
            /// <summary>
            /// Aura center in this transform's local space and its radius; Start replaces both when
            /// it finds renderers to measure, otherwise these defaults stay.
            /// </summary>
            private Vector3 auraCenterOffset = new Vector3(0f, 0.45f, 0f);
            private float auraRadius = 0.75f;

            private void Start()
            {
                // Fallback box, used only when no renderer qualifies; the loop overwrites it with
                // the first qualifying renderer's bounds.
                Bounds bounds = new Bounds(transform.position + Vector3.up * 0.4f, Vector3.one * 1.1f);
                bool boundSet = false;
                Renderer[] rs = GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < rs.Length; i++)
                {
                    if (rs[i] == null) continue;
                    // Skips objects named with the "Reelbound" prefix that these effects give
                    // their own parts, so existing effect geometry does not enlarge the measured
                    // bounds.
                    if (rs[i].gameObject.name.StartsWith("Reelbound")) continue;
                    if (!boundSet)
                    {
                        bounds = rs[i].bounds;
                        boundSet = true;
                    }
                    else
                    {
                        bounds.Encapsulate(rs[i].bounds);
                    }
                }
                if (boundSet)
                {
                    auraCenterOffset = transform.InverseTransformPoint(bounds.center);
                    // Example: combined extents of (0.5, 1, 0.5) have magnitude about 1.22, giving
                    // a radius near 0.88; a huge model with magnitude 6 would give 4.32 and is
                    // clamped to 3.6.
                    auraRadius = Mathf.Clamp(bounds.extents.magnitude * 0.72f, 0.55f, 3.6f);
                }

                // The same shader fallback feeds the shell and every arc material; if both lookups
                // return null, parts are created without a custom material.
                Shader fx = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();
                glowCore = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                glowCore.name = "Reelbound_TeslaAuraShell";
                Collider sc0 = glowCore.GetComponent<Collider>();
                // The primitive comes with a collider; removing it keeps the visual shell out of
                // physics.
                if (sc0 != null) Destroy(sc0);
                glowCore.transform.SetParent(transform, false);
                glowCore.transform.localPosition = auraCenterOffset;
                // A unit primitive sphere has diameter 1, so scaling by 2.05 times the radius
                // makes the shell slightly larger than the aura radius.
                glowCore.transform.localScale = Vector3.one * (auraRadius * 2.05f);
                Renderer coreRend = glowCore.GetComponent<Renderer>();
                if (coreRend != null && fx != null)
                {
                    glowMat = new Material(fx);
                    glowMat.color = new Color(0.22f, 0.85f, 1f, 0.14f);
                    coreRend.material = glowMat;
                    coreRend.shadowCastingMode = ShadowCastingMode.Off;
                    coreRend.receiveShadows = false;
                }
                // The shell is tracked with the arc objects so Cleanup destroys it too.
                arcObjects.Add(glowCore);

                for (int i = 0; i < 5; i++)
                {
                    GameObject lineGo = new GameObject("Reelbound_TeslaCoilLine_" + i);
                    lineGo.transform.SetParent(transform, false);
                    var lr = lineGo.AddComponent<LineRenderer>();
                    lr.useWorldSpace = false;
                    // Indices 0 to 2 become closed rings of 18 points that tumble around the
                    // center; indices 3 and 4 become open bolts of 10 points crossing the aura.
                    // UpdateArcVertices relies on this split.
                    lr.loop = i < 3;
                    lr.positionCount = (i < 3) ? 18 : 10;
                    lr.startWidth = (i < 3) ? 0.045f : 0.06f;
                    lr.endWidth = (i < 3) ? 0.035f : 0.02f;
                    lr.numCornerVertices = 2;
                    lr.numCapVertices = 2;
                    lr.shadowCastingMode = ShadowCastingMode.Off;
                    lr.receiveShadows = false;
                    if (fx != null)
                    {
                        var m = new Material(fx);
                        m.color = (i % 2 == 0) ? new Color(0.55f, 0.96f, 1f, 0.96f) : new Color(0.92f, 0.99f, 1f, 0.98f);
                        lr.material = m;
                    }
                    lr.startColor = new Color(0.85f, 0.99f, 1f, 1f);
                    lr.endColor = new Color(0.2f, 0.78f, 1f, 0.92f);
                    arcLines.Add(lr);
                    arcObjects.Add(lineGo);
                }
                // Positions the arcs right away so they are not drawn with default vertices before
                // the first jitter tick in Update.
                UpdateArcVertices(Time.time);
            }

            /// <summary>
            /// Rewrites every arc vertex with fresh random noise, in local space around
            /// auraCenterOffset, so each call yields a new flicker frame.
            /// </summary>
            private void UpdateArcVertices(float t)
            {
                for (int a = 0; a < 3 && a < arcLines.Count; a++)
                {
                    LineRenderer lr = arcLines[a];
                    if (lr == null) continue;
                    int count = lr.positionCount;
                    // Each ring gets its own time-driven rotation; at a = 2 this is pitch 139 +
                    // 95t, yaw 10t and roll 120 degrees, so the three rings never line up.
                    Quaternion rot = Quaternion.Euler(35f + a * 52f + t * (45f + a * 25f), t * (90f - a * 40f), a * 60f);
                    for (int j = 0; j < count; j++)
                    {
                        // Divides by count rather than count - 1 because the ring has loop set,
                        // which closes the last point back to the first.
                        float th = ((float)j / count) * Mathf.PI * 2f;
                        // Per-vertex radius from 0.86 to 1.18 times the aura radius, plus a small
                        // vertical offset, gives the ring its jagged look.
                        float radD = auraRadius * UnityEngine.Random.Range(0.86f, 1.18f);
                        Vector3 flat = new Vector3(Mathf.Cos(th) * radD, UnityEngine.Random.Range(-0.14f, 0.14f) * auraRadius, Mathf.Sin(th) * radD);
                        lr.SetPosition(j, auraCenterOffset + (rot * flat));
                    }
                }
                for (int a = 3; a < arcLines.Count; a++)
                {
                    LineRenderer lr = arcLines[a];
                    if (lr == null) continue;
                    int count = lr.positionCount;
                    // A bolt starts on a sphere at 0.92 of the radius and ends roughly on the
                    // opposite side, pulled up to 0.45 of the radius off center.
                    Vector3 s = UnityEngine.Random.onUnitSphere * (auraRadius * 0.92f);
                    Vector3 e = -s + UnityEngine.Random.insideUnitSphere * (auraRadius * 0.45f);
                    for (int j = 0; j < count; j++)
                    {
                        // With 10 points u steps by 1/9, so the first point is exactly s and the
                        // last exactly e.
                        float u = (float)j / (count - 1);
                        Vector3 p = Vector3.Lerp(s, e, u);
                        // Only interior points are displaced, which keeps the bolt pinned to its
                        // two endpoints.
                        if (j > 0 && j < count - 1)
                        {
                            p += UnityEngine.Random.insideUnitSphere * (auraRadius * 0.24f);
                        }
                        lr.SetPosition(j, auraCenterOffset + p);
                    }
                }
            }

            private void Update()
            {
                // Once the countdown ends, Cleanup destroys the child objects and only this
                // component is removed, leaving the host object in place; OnDestroy then calls
                // Cleanup again on the already empty lists.
                Duration -= Time.deltaTime;
                if (Duration <= 0f)
                {
                    Cleanup();
                    Destroy(this);
                    return;
                }
                float t = Time.time;

                if (glowMat != null)
                {
                    // Shell alpha pulses between 0.08 and 0.17; |sin(18t)| repeats every π/18,
                    // about 0.175 seconds.
                    float k = 0.08f + 0.09f * Mathf.Abs(Mathf.Sin(t * 18f));
                    glowMat.color = new Color(0.24f, 0.88f, 1f, k);
                }

                jitterTimer -= Time.deltaTime;
                if (jitterTimer <= 0f)
                {
                    // Re-randomizes arcs roughly 24 times a second no matter the frame rate,
                    // instead of every frame.
                    jitterTimer = 0.042f;
                    UpdateArcVertices(t);
                }

                sparkTimer -= Time.deltaTime;
                if (sparkTimer <= 0f)
                {
                    // Every 0.14 seconds one thin capsule is placed on the aura shell at a random
                    // direction, oriented along that direction; the same direction scaled to
                    // 2.5–5.5 is passed to Spawn3DFxPart as well.
                    sparkTimer = 0.14f;
                    Vector3 wc = transform.TransformPoint(auraCenterOffset);
                    Vector3 dir = UnityEngine.Random.onUnitSphere;
                    Spawn3DFxPart(PrimitiveType.Capsule, wc + dir * (auraRadius * 0.85f),
                        Quaternion.LookRotation(dir), new Vector3(0.03f, 0.03f, 0.28f),
                        UnityEngine.Random.value < 0.5f ? new Color(0.45f, 0.95f, 1f) : Color.white, 0.16f, dir * UnityEngine.Random.Range(2.5f, 5.5f));
                }
            }

            private void Cleanup()
            {
                // Null checks cover children that were already destroyed along with the parent.
                for (int i = 0; i < arcObjects.Count; i++)
                {
                    if (arcObjects[i] != null) Destroy(arcObjects[i]);
                }
                arcObjects.Clear();
                // Emptying arcLines makes any later UpdateArcVertices call do nothing.
                arcLines.Clear();
            }

            private void OnDestroy()
            {
                Cleanup();
            }
        }

        // ====================================================================
        // RED ORB HOMING TRANSLATION COMPONENT
        // ====================================================================
        public class BloodOrbHoming : MonoBehaviour
        {
            /// <summary>
            /// Set by the spawner before the first frame; a null target destroys the orb on its
            /// next Update without healing.
            /// </summary>
            public Player TargetPlayer;
            public int HealAmount = 10;
            /// <summary>
            /// When true the orb flies and disappears the same way but applies no heal, counter
            /// increment or sound.
            /// </summary>
            public bool VisualOnly = false;
            private float age = 0f;
            private Vector3 startVel;

            private void Start()
            {
                // Give it a dramatic upward kick for an arc parabola up and over the boat head
                startVel = new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), UnityEngine.Random.Range(4.0f, 6.0f), UnityEngine.Random.Range(-2.5f, 2.5f));
            }

            private void Update()
            {
                float dt = Time.deltaTime;
                age += dt;
                
                // A lifetime cap of 5.5 seconds removes orbs that never reach their target.
                if (age > 5.5f || TargetPlayer == null)
                {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
                
                Vector3 targetPos;
                if (TargetPlayer.Movement != null)
                {
                    // Aims one unit above the player's movement object when present; otherwise the
                    // local player is aimed 0.35 below the camera and anyone else one unit above
                    // their own transform.
                    targetPos = TargetPlayer.Movement.transform.position + Vector3.up * 1.0f;
                }
                else
                {
                    Camera cam = TargetPlayer == Player.LocalPlayer ? GetPlayerCamera() : null;
                    targetPos = cam != null ? cam.transform.position - Vector3.up * 0.35f : TargetPlayer.transform.position + Vector3.up * 1.0f;
                }
                
                // Phase 1: Natural burst curve path (0.22 seconds)
                if (age < 0.22f)
                {
                    // The kick is applied with no gravity, so for 0.22 seconds the orb travels in
                    // a straight line along startVel.
                    transform.position += startVel * dt;
                }
                else
                {
                    // Phase 2: Smooth exponential acceleration directly into center of mass
                    float speed = 18.0f + (age * 22.0f);
                    // Speed grows linearly with age: 29 units per second at age 0.5 and 62 at age
                    // 2, so it closes on a moving target quickly.
                    transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * dt);
                }
                
                // Premium visual 3D tumble flip
                transform.Rotate(0, 360 * dt, 180 * dt);
                    
                // Container sucking impact in range of the boat
                if (Vector3.Distance(transform.position, targetPos) <= 1.1f)
                {
                    // Arrival is checked against the same target point the orb moves toward,
                    // within 1.1 units.
                    if (!VisualOnly)
                    {
                        HealPlayerVitals(TargetPlayer, HealAmount);
                        // The running total rises by the configured amount, not by what
                        // HealPlayerVitals actually restores.
                        SanguineFangHealedTotal += HealAmount;
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.45f);
                    }
                    UnityEngine.Object.Destroy(gameObject);
                }
            }
        }

        public class BossPulseEffect : MonoBehaviour
        {
            /// <summary>
            /// Lifetime of one pulse in seconds.
            /// </summary>
            private const float Dur = 0.28f;
            private float age = 0f;
            private Material mat;
            private void Start()
            {
                var r = GetComponent<Renderer>();
                // Renderer.material returns a per-object material copy, so the fade below changes
                // only this pulse.
                if (r != null) mat = r.material;
            }
            private void Update()
            {
                // While time is frozen age stops, so the pulse holds its current size and alpha.
                if (isTimeFrozen) return;
                age += Time.deltaTime;
                float p = Mathf.Clamp01(age / Dur);
                // Scale and alpha follow the same progress; at age 0.14, p is 0.5, scale 1.9 and
                // alpha 0.325. Any scale the spawner set is overwritten from the first frame.
                float targetScale = Mathf.Lerp(1f, 2.8f, p);
                transform.localScale = new Vector3(targetScale, targetScale, targetScale);
                if (mat != null)
                {
                    mat.color = new Color(1f, 0.86f, 0.22f, (1f - p) * 0.65f);
                }
                if (age >= Dur) Destroy(gameObject);
            }
        }
        public class AbyssalVortexEffect : MonoBehaviour
        {
            /// <summary>
            /// Total length of the strike in seconds; the first 17 percent (about 0.16 seconds) is
            /// the lock phase and the rest the crush phase.
            /// </summary>
            private const float Dur = 0.92f;
            private float age = 0f;

            // Twin high-poly helix coils
            private readonly List<LineRenderer> helixCoils = new List<LineRenderer>();

            // Smooth tapering energy beam pieces
            private Transform beamCore, beamMid, beamOuter;
            /// <summary>
            /// Materials kept so Update can fade each beam layer separately.
            /// </summary>
            private Material beamCoreMat, beamMidMat, beamOuterMat;

            // Converging void shards and downward impact shockwaves
            private readonly List<Transform> crushShards = new List<Transform>();
            /// <summary>
            /// Kept index-aligned with crushShards; both lists are filled in the same loop in
            /// Start.
            /// </summary>
            private readonly List<Material> shardMats = new List<Material>();
            private Transform impactDome;
            private Material impactDomeMat;
            private Light smiteLight;
            /// <summary>
            /// targetRing sits at ground level around the target, while the two shock rings expand
            /// outward after impact.
            /// </summary>
            private LineRenderer targetRing, shockRing, shockRing2;

            // Rift & streaming portal vortex rings
            private LineRenderer portalRing, portalRingInner;
            /// <summary>
            /// Guards the one-time spark burst at the start of the crush phase.
            /// </summary>
            private bool impactTriggered = false;

            /// <summary>
            /// Creates a child with a shared mesh from either the meteor or the pirate mesh source,
            /// chosen by the flag, and gives it its own colored material when a shader is
            /// available.
            /// </summary>
            private GameObject CreateHpMeshPart(string name, string meshKind, bool isMeteorMesh, Color col, Shader sh)
            {
                var go = new GameObject(name);
                go.transform.SetParent(transform, false);
                MeshFilter mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = isMeteorMesh ? GetMeteorHighPolyMesh(meshKind) : GetPirateHighPolyMesh(meshKind);
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                if (sh != null)
                {
                    Material m = new Material(sh);
                    m.color = col;
                    mr.material = m;
                }
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                return go;
            }

            private void Start()
            {
                Shader fx = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();

                // 1. Smooth Tapering Plasma Energy Beam (3 overlapping nested meshes for premium buttery glow!)
                GameObject bc = CreateHpMeshPart("Reelbound_AbyssalBeamCore", "cylinder", false, new Color(0.88f, 0.99f, 1f, 0.96f), fx);
                // Three nested beams use the same mesh; Update scales them at 0.44, 1.02 and 1.90
                // times a common width, so the outer layers wrap the core.
                beamCore = bc.transform; beamCoreMat = bc.GetComponent<Renderer>().material;

                GameObject bm = CreateHpMeshPart("Reelbound_AbyssalBeamMid", "cylinder", false, new Color(0.24f, 0.88f, 1f, 0.68f), fx);
                beamMid = bm.transform; beamMidMat = bm.GetComponent<Renderer>().material;

                GameObject bo = CreateHpMeshPart("Reelbound_AbyssalBeamOuter", "cylinder", false, new Color(0.42f, 0.16f, 0.98f, 0.42f), fx);
                beamOuter = bo.transform; beamOuterMat = bo.GetComponent<Renderer>().material;

                // 2. Cinematic Widening Impact Dome / Shockwave Dome
                GameObject idome = CreateHpMeshPart("Reelbound_AbyssalImpactDome", "sphere", false, new Color(0.55f, 0.96f, 1f, 0f), fx);
                // The dome starts at zero scale and stays hidden until the crush phase.
                idome.transform.localScale = Vector3.zero;
                impactDome = idome.transform; impactDomeMat = idome.GetComponent<Renderer>().material;

                // 3. Tactical Mobile Optical Smite Light
                GameObject slGo = new GameObject("Reelbound_AbyssalSmiteLight");
                slGo.transform.SetParent(transform, false);
                // The light stays at a fixed height above the strike point; only its intensity is
                // animated.
                slGo.transform.localPosition = new Vector3(0f, 1.8f, 0f);
                smiteLight = slGo.AddComponent<Light>();
                smiteLight.type = LightType.Point;
                smiteLight.color = new Color(0.38f, 0.92f, 1f);
                smiteLight.range = 14.0f;
                smiteLight.intensity = 2.0f;

                // Evolving tactical target lockon ring
                targetRing = CreateRingLine("Reelbound_AbyssalTargetRing", 56, 0.09f, new Color(0.42f, 0.94f, 1f, 0.95f), fx);
                // Rotating interior rift portal rings
                portalRing = CreateRingLine("Reelbound_AbyssalPortalRing", 64, 0.14f, new Color(0.58f, 0.26f, 1f, 0.92f), fx);
                // Both portal rings are placed at the top of the beam by Update, with the inner
                // one 0.3 lower and spinning the opposite way.
                portalRingInner = CreateRingLine("Reelbound_AbyssalPortalInner", 48, 0.09f, new Color(0.4f, 0.95f, 1f, 0.92f), fx);
                // Powerful nested blast shockwaves
                shockRing = CreateRingLine("Reelbound_AbyssalShockRing", 64, 0.22f, new Color(0.55f, 0.98f, 1f, 0.98f), fx);
                shockRing2 = CreateRingLine("Reelbound_AbyssalShockRing2", 64, 0.14f, new Color(0.56f, 0.24f, 1f, 0.92f), fx);

                // 4. Spiraling High-Poly Void Snake Energy Coils
                for (int i = 0; i < 4; i++)
                {
                    var hGo = new GameObject("Reelbound_AbyssalHelix_" + i);
                    hGo.transform.SetParent(transform, false);
                    LineRenderer lr = hGo.AddComponent<LineRenderer>();
                    lr.useWorldSpace = false;
                    // 34 points run from the beam top to its bottom; Update rewrites all of them
                    // every frame.
                    lr.positionCount = 34;
                    lr.startWidth = 0.15f; lr.endWidth = 0.03f;
                    lr.numCornerVertices = 3;
                    lr.shadowCastingMode = ShadowCastingMode.Off;
                    lr.receiveShadows = false;
                    if (fx != null)
                    {
                        Material m = new Material(fx);
                        m.color = (i % 2 == 0) ? new Color(0.32f, 0.92f, 1f, 0.94f) : new Color(0.62f, 0.26f, 1f, 0.92f);
                        lr.material = m;
                    }
                    helixCoils.Add(lr);
                }

                // 5. High-Poly Void Crystalline Rubble (converging jagged spear shards)
                for (int i = 0; i < 10; i++)
                {
                    Color shardCol = (i % 2 == 0) ? new Color(0.24f, 0.78f, 1f, 0.92f) : new Color(0.52f, 0.22f, 0.98f, 0.9f);
                    GameObject ssGo = CreateHpMeshPart("Reelbound_AbyssalCrushShard_" + i, "void_shard", true, shardCol, fx);
                    // This scale is replaced on the first Update, which sets shard scale from
                    // phase progress.
                    ssGo.transform.localScale = new Vector3(0.45f, 0.95f, 0.45f);
                    shardMats.Add(ssGo.GetComponent<Renderer>().material);
                    crushShards.Add(ssGo.transform);
                }
            }

            /// <summary>
            /// Closed local-space loop, so rings move with this transform; point positions are left
            /// for SetRingCircle.
            /// </summary>
            private LineRenderer CreateRingLine(string name, int pts, float width, Color col, Shader sh)
            {
                var go = new GameObject(name);
                go.transform.SetParent(transform, false);
                var lr = go.AddComponent<LineRenderer>();
                lr.useWorldSpace = false;
                lr.loop = true;
                lr.positionCount = pts;
                lr.startWidth = width; lr.endWidth = width;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                if (sh != null)
                {
                    Material m = new Material(sh);
                    m.color = col;
                    lr.material = m;
                }
                return lr;
            }

            /// <summary>
            /// Lays the line's points on a horizontal circle at height yOff; twist rotates the
            /// starting angle, which spins the ring when it grows with time.
            /// </summary>
            private static void SetRingCircle(LineRenderer lr, float yOff, float radius, float twist = 0f, bool starWarp = false)
            {
                if (lr == null) return;
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    float ang = ((float)i / n) * Mathf.PI * 2f + twist;
                    // The star warp adds 8 lobes: with 64 points, i = 0 gets 1.14 times the radius
                    // and i = 4 gets 0.86.
                    float r = starWarp ? radius * (1.0f + 0.14f * Mathf.Cos((float)i / n * Mathf.PI * 16f)) : radius;
                    lr.SetPosition(i, new Vector3(Mathf.Cos(ang) * r, yOff, Mathf.Sin(ang) * r));
                }
            }

            private void Update()
            {
                if (isTimeFrozen) return;
                age += Time.deltaTime;
                // Normalized progress from 0 to 1; every curve below is driven by t so the whole
                // strike scales with Dur.
                float t = Mathf.Clamp01(age / Dur);

                // SMOOTH ACCELERATION SIDEREAL EASING: Monotonic curve screaming down, instantly filling screen vertically from space!
                float pLock = Mathf.Clamp01(t / 0.17f);
                float pCrush = Mathf.Clamp01((t - 0.17f) / (1f - 0.17f));
                // Cubing makes the beam's lower end fall slowly at first, then fast: at half of
                // the lock phase it has descended only 12.5 percent.
                float pLockCubed = pLock * pLock * pLock;

                float topY = 22.0f;
                float bottomY = Mathf.Lerp(topY, 0.0f, pLockCubed);
                // Example at pLock 0.5: bottomY is 19.25, the beam length is 2.75 and its middle
                // sits at 20.625; the 0.35 minimum keeps the beam from shrinking to nothing at the
                // start.
                float beamLen = Mathf.Max(0.35f, topY - bottomY);
                float midY = (topY + bottomY) * 0.5f;

                // Everything stays fully opaque until t = 0.42 and then fades linearly, for
                // instance to 0.5 at t = 0.71 and to 0 at t = 1.
                float globalAlpha = (t < 0.42f) ? 1.0f : Mathf.Clamp01(1.0f - ((t - 0.42f) / 0.58f));

                // Burst of impact sparks from the center once the crush phase starts
                if (t >= 0.17f && !impactTriggered)
                {
                    impactTriggered = true;
                    for (int p = 0; p < 18; p++)
                    {
                        // 18 sparks spaced 20 degrees apart, each tilted upward by a random amount
                        // before normalizing and launched at 8 to 15.
                        float th = p * (Mathf.PI * 2.0f / 18f);
                        Vector3 outward = new Vector3(Mathf.Cos(th), UnityEngine.Random.Range(0.1f, 0.42f), Mathf.Sin(th)).normalized;
                        Spawn3DFxPart(PrimitiveType.Capsule, transform.position + Vector3.up * 0.2f,
                            Quaternion.LookRotation(outward), new Vector3(0.08f, 0.08f, 0.56f),
                            (p % 2 == 0) ? new Color(0.45f, 0.96f, 1.0f) : new Color(0.58f, 0.24f, 1.0f), 0.40f, outward * UnityEngine.Random.Range(8.0f, 15.0f));
                    }
                }

                // Update tapered concentric plasma beam columns (anchored at transform.position exactly beneath target boat!)
                float coreWidth = (t < 0.17f) ? Mathf.Lerp(0.42f, 1.15f, pLock) : Mathf.Lerp(1.95f, 0.04f, Mathf.Pow(pCrush, 0.65f));
                // The width jumps from 1.15 to 1.95 at impact, then shrinks toward 0.04; the 0.65
                // power makes most of that shrink happen early in the crush phase.
                if (beamCore != null) { beamCore.localPosition = new Vector3(0, midY, 0); beamCore.localScale = new Vector3(0.44f * coreWidth, beamLen * 0.5f, 0.44f * coreWidth); }
                if (beamMid != null) { beamMid.localPosition = new Vector3(0, midY, 0); beamMid.localScale = new Vector3(1.02f * coreWidth, beamLen * 0.5f, 1.02f * coreWidth); }
                if (beamOuter != null) { beamOuter.localPosition = new Vector3(0, midY, 0); beamOuter.localScale = new Vector3(1.90f * coreWidth, beamLen * 0.5f, 1.90f * coreWidth); }

                if (beamCoreMat != null) beamCoreMat.color = new Color(0.9f, 0.99f, 1f, 0.96f * globalAlpha);
                if (beamMidMat != null) beamMidMat.color = new Color(0.24f, 0.88f, 1f, 0.68f * globalAlpha);
                if (beamOuterMat != null) beamOuterMat.color = new Color(0.42f, 0.16f, 0.98f, 0.42f * globalAlpha);

                // Impact Dome
                if (impactDome != null)
                {
                    // The dome grows from 1.2 to 4.6 while its height is kept at 0.48 of its
                    // width, so it reads as a flattened dome, and it fades from 0.52 alpha to
                    // zero.
                    float domeScale = (t < 0.17f) ? 0.01f : Mathf.Lerp(1.2f, 4.6f, Mathf.Pow(pCrush, 0.55f));
                    impactDome.localScale = new Vector3(domeScale, domeScale * 0.48f, domeScale);
                    if (impactDomeMat != null)
                    {
                        float alphaDome = (t < 0.17f) ? 0f : (1f - pCrush) * 0.52f;
                        impactDomeMat.color = new Color(0.48f, 0.95f, 1f, alphaDome);
                    }
                }

                if (smiteLight != null)
                {
                    // Brightness builds to 4.5 during lock, jumps to 6.2 at impact and falls to
                    // zero by the end.
                    smiteLight.intensity = (t < 0.17f) ? Mathf.Lerp(1.5f, 4.5f, pLock) : Mathf.Lerp(6.2f, 0f, pCrush);
                }

                // Tactical targeting rings
                float tgtScale = (t < 0.17f) ? Mathf.Lerp(3.6f, 1.0f, pLock) : Mathf.Lerp(1.0f, 0.15f, pCrush);
                // The targeting ring closes from radius 3.6 to 1 while the beam descends, then
                // collapses to 0.15, spinning at 2.5 radians per second.
                SetRingCircle(targetRing, 0.08f, tgtScale, age * 2.50f, false);
                if (targetRing != null) targetRing.startColor = targetRing.endColor = new Color(0.42f, 0.94f, 1f, globalAlpha);

                // The portal opens on a sine ease that reaches full size at t = 0.625; multiplying
                // by globalAlpha makes it shrink as the effect fades.
                float pStream = Mathf.Sin(Mathf.Clamp01(t * 1.6f) * Mathf.PI * 0.5f) * globalAlpha;
                SetRingCircle(portalRing, topY, 2.8f * pStream, age * 3.0f, true);
                SetRingCircle(portalRingInner, topY - 0.3f, 1.7f * pStream, -age * 4.5f, false);
                if (portalRing != null) portalRing.startColor = portalRing.endColor = new Color(0.58f, 0.26f, 1f, 0.90f * globalAlpha);
                if (portalRingInner != null) portalRingInner.startColor = portalRingInner.endColor = new Color(0.4f, 0.95f, 1f, 0.95f * globalAlpha);

                // Expanding shockwaves
                if (shockRing != null)
                {
                    // Hidden at radius 0.1 with zero alpha before impact, then expands from 0.7 to
                    // 5.4 while thinning from 0.32 to 0.03.
                    float rSize = (t < 0.17f) ? 0.1f : Mathf.Lerp(0.7f, 5.4f, Mathf.Pow(pCrush, 0.65f));
                    SetRingCircle(shockRing, 0.14f, rSize, 0f, false);
                    float rAlpha = (t < 0.17f) ? 0f : (1.0f - pCrush);
                    shockRing.startColor = shockRing.endColor = new Color(0.55f, 0.98f, 1f, rAlpha);
                    shockRing.startWidth = shockRing.endWidth = Mathf.Lerp(0.32f, 0.03f, pCrush);
                }

                if (shockRing2 != null)
                {
                    // The second ring starts at t = 0.21, a little after impact, and uses its own
                    // progress over the remaining 0.79 for size and alpha, while its width still
                    // follows pCrush.
                    float rSize2 = (t < 0.21f) ? 0.1f : Mathf.Lerp(0.5f, 4.2f, Mathf.Clamp01((t - 0.21f) / 0.79f));
                    SetRingCircle(shockRing2, 0.22f, rSize2, 0f, false);
                    float pShock2 = Mathf.Clamp01((t - 0.21f) / 0.79f);
                    float rAlpha2 = (t < 0.21f) ? 0f : (1.0f - pShock2) * 0.85f;
                    shockRing2.startColor = shockRing2.endColor = new Color(0.56f, 0.24f, 1f, rAlpha2);
                    shockRing2.startWidth = shockRing2.endWidth = Mathf.Lerp(0.22f, 0.02f, pCrush);
                }

                // Spiraling high-poly void snakes
                float helixRot = age * 18.0f;
                for (int c = 0; c < helixCoils.Count; c++)
                {
                    var coilLr = helixCoils[c];
                    if (coilLr == null) continue;
                    int pts = coilLr.positionCount;
                    // Four coils offset by 90 degrees, all spinning at 18 radians per second.
                    float coilPhase = c * (Mathf.PI * 0.5f);
                    for (int i = 0; i < pts; i++)
                    {
                        float u = (float)i / (pts - 1);
                        float hY = Mathf.Lerp(topY, bottomY, u);
                        // u runs from 0 at the top to 1 at the bottom, so the radius goes from
                        // 1.25 to 0.7 times the beam width, never below 0.35 times.
                        float hRad = (0.7f + 0.55f * (1.0f - u)) * Mathf.Max(0.35f, coreWidth);
                        // 5.5π radians across the length gives each coil 2.75 turns.
                        float hAng = helixRot + coilPhase + u * Mathf.PI * 5.5f;
                        coilLr.SetPosition(i, new Vector3(Mathf.Cos(hAng) * hRad, hY, Mathf.Sin(hAng) * hRad));
                    }
                    coilLr.startColor = new Color(0.35f, 0.95f, 1f, 0.92f * globalAlpha);
                    coilLr.endColor = new Color(0.62f, 0.24f, 1f, 0.88f * globalAlpha);
                }

                // Falling void shards converging
                for (int i = 0; i < crushShards.Count; i++)
                {
                    if (crushShards[i] == null) continue;
                    // Ten shards 36 degrees apart; they circle at 5 radians per second during
                    // lock, then keep a fixed 0.85 offset. The 10f divisor matches the ten shards
                    // made in Start.
                    float shAng = i * (Mathf.PI * 2.0f / 10f) + (t < 0.17f ? age * 5.0f : 0.85f);
                    float shRad = (t < 0.17f) ? Mathf.Lerp(2.8f, 1.1f, pLock) : Mathf.Lerp(1.1f, 2.2f, Mathf.Pow(pCrush, 0.6f));
                    float shY = (t < 0.17f) ? Mathf.Lerp(9.5f, 0.45f, pLock * pLock * pLock) : Mathf.Lerp(0.45f, 0.05f, pCrush);
                    crushShards[i].localPosition = new Vector3(Mathf.Cos(shAng) * shRad, shY, Mathf.Sin(shAng) * shRad);
                    // Shards point straight down while falling, then tilt outward and upward as
                    // they are pushed out from 1.1 to 2.2 and shrink.
                    Vector3 rot = (t < 0.17f) ? new Vector3(0, -1, 0) : new Vector3(Mathf.Cos(shAng) * 0.55f, 0.85f, Mathf.Sin(shAng) * 0.55f);
                    crushShards[i].localRotation = Quaternion.FromToRotation(Vector3.up, rot.normalized);
                    float shScale = (t < 0.17f) ? Mathf.Lerp(0.65f, 1.15f, pLock) : Mathf.Lerp(1.15f, 0.15f, pCrush);
                    crushShards[i].localScale = new Vector3(0.44f * shScale, 1.15f * shScale, 0.44f * shScale);
                }

                // Restore individual shard alphas
                for (int i = 0; i < shardMats.Count; i++)
                {
                    if (shardMats[i] != null)
                    {
                        Color sCurr = shardMats[i].color;
                        // Only alpha is replaced, so each shard keeps its own tint from Start
                        // while everything fades together.
                        shardMats[i].color = new Color(sCurr.r, sCurr.g, sCurr.b, 0.90f * globalAlpha);
                    }
                }

                // Destroying the GameObject also removes every child built in Start.
                if (age >= Dur) Destroy(gameObject);
            }
        }


        public partial class PirateShipController : MonoBehaviour
        {
            /// <summary>
            /// Public fields are exposed in the Unity inspector and can be assigned by other code;
            /// IsCrashing starts false and the three private timers start at zero.
            /// </summary>
            public Vector3 IslandCenter;
            public float OrbitAngle = 0f;
            public Collider[] HullColliders;
            public Transform HelmWheel;
            public bool IsCrashing = false;
            private float crashTimer = 0f;
            private float crashSmokeTimer = 0f;
            private float wakeTimer = 0f;
        }
    }
}

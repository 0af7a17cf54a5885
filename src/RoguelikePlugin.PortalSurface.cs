/*
 * Places, validates, draws and removes a pair of linked portals, one blue and one orange, fired
 * from the player camera. TryFirePortal casts a ray from the camera and checks mana. It screens
 * the first collider that is not the local player with IsInvalidPortalSurface and
 * TryFitPortalOnSurface, and shows a splash effect instead of a portal when a check fails. On
 * success, SpawnOrMove replaces the portal of that color with a freshly built object, stores it in
 * the shared activeBluePortal/activeOrangePortal slots and links the two once both exist.
 * TryIntersectRay reads those slots to turn a ray entering one portal into a ray leaving its
 * partner. DespawnAllPortals and OnDestroy empty the slots and restore foliage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using FishNet.Managing;
using FishNet.Connection;
using FishNet;
using BepInEx;
using BepInEx.Bootstrap;
namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class PortalSurface : MonoBehaviour
        {
            /// <summary>
            /// Returns true to reject a collider: null, anything under boat, character, creature,
            /// NPC, item or interactable components, some objects matched by name, and
            /// non-kinematic rigidbodies. Static geometry with no rigidbody, or with a kinematic
            /// one, passes.
            /// </summary>
            private static bool IsInvalidPortalSurface(Collider col)
            {
                if (col == null) return true;
                if (col.GetComponentInParent<Boat>() != null || col.GetComponentInParent<BoatTrigger>() != null || col.GetComponentInParent<BoatInteractable>() != null || col.GetComponentInParent<SelfDrivingBoat>() != null) return true;
                // Catches colliders parented under the current boat even when they carry none of
                // the boat components above.
                if (BoatManager.Boat != null && col.transform.IsChildOf(BoatManager.Boat.transform)) return true;
                if (col.GetComponentInParent<Player>() != null || col.GetComponentInParent<Creature>() != null || col.GetComponentInParent<PirateCrewMember>() != null || col.GetComponentInParent<LeviathanBossTarget>() != null || col.GetComponentInParent<ScarecrowTestDummy>() != null || col.GetComponentInParent<NPCInteractable>() != null) return true;
                if (col.GetComponentInParent<Item>() != null || col.GetComponentInParent<Purchasable>() != null || col.GetComponentInParent<Interactable>() != null || col.GetComponentInParent<MeteorLootItem>() != null || col.GetComponentInParent<CobblestoneTempBlock>() != null || col.GetComponentInParent<HardenedMeteorCore>() != null) return true;
                string name = col.gameObject.name;
                if (name.StartsWith("Reelbound_SwarmSeagull") || name == "Reelbound_RainbowSeagull" || name.Contains("SeaMine")) return true;
                // The portal root is never parented to the collider, so a portal on a body that
                // physics moves would be left floating in place.
                if (col.attachedRigidbody != null && !col.attachedRigidbody.isKinematic) return true;
                return false;
            }

            /// <summary>
            /// Gives feedback for a failed placement: a one-shot burst of 22 particles in the
            /// portal's color, a small recoil, a click sound and the reason text when one is given.
            /// </summary>
            private static void SpawnPortalSplashEffect(Vector3 pos, Vector3 normal, bool isOrange, string reason)
            {
                // A near-zero normal falls back to world up so that LookRotation and the offset
                // below stay defined.
                Vector3 n = (normal.sqrMagnitude > 0.001f) ? normal.normalized : Vector3.up;
                Color portalColor = isOrange ? new Color(1f, 0.5f, 0.08f, 0.95f) : new Color(0.14f, 0.74f, 1f, 0.95f);

                GameObject go = new GameObject("Reelbound_PortalSplash");
                go.transform.position = pos + n * 0.06f;
                // LookRotation points the cone's axis (local z) along the normal, so the burst
                // sprays out of the surface.
                go.transform.rotation = Quaternion.LookRotation(n);

                var ps = go.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.duration = 0.42f;
                main.loop = false;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.2f, 0.42f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(3.5f, 7.5f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.16f);
                main.startColor = portalColor;
                main.gravityModifier = 0.55f;
                main.simulationSpace = ParticleSystemSimulationSpace.World;

                var emission = ps.emission;
                // With no continuous emission and one burst at time 0, each particle is gone by
                // the longest lifetime, 0.42 s, well before the 0.75 s destroy.
                emission.rateOverTime = 0f;
                emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 22) });

                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = 52f;
                shape.radius = 0.14f;

                var col = ps.colorOverLifetime;
                col.enabled = true;
                Gradient grad = new Gradient();
                // Each particle flashes toward white at 40% of its life, then returns to the
                // portal color while its alpha fades from 1 to 0.
                grad.SetKeys(new GradientColorKey[] { new GradientColorKey(portalColor, 0f), new GradientColorKey(Color.white, 0.4f), new GradientColorKey(portalColor, 1f) }, new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                col.color = grad;

                var psr = go.GetComponent<ParticleSystemRenderer>();
                if (psr != null)
                {
                    // Shader.Find returns null when the shader is absent, so the ?? falls back to
                    // the plugin's own colored shader.
                    Shader sh = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();
                    var mat = new Material(sh);
                    mat.color = portalColor;
                    psr.material = mat;
                }

                ps.Play();
                UnityEngine.Object.Destroy(go, 0.75f);

                // Failure recoil is 0.45, lighter than the 0.8 of a successful shot.
                gunRecoilKick = 0.45f;
                lastPortalWasOrange = isOrange;
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLowAmmoClickClip(), 0.78f);
                if (!string.IsNullOrEmpty(reason)) ShowNotification(reason);
            }

            /// <summary>
            /// Tests whether an ellipse-sized portal fits flat on the surface at pos facing nrm. It
            /// may raise pos on steep walls as a side effect, so callers must use the updated pos.
            /// </summary>
            private static bool TryFitPortalOnSurface(ref Vector3 pos, Vector3 nrm)
            {
                Vector3 upAxis = Vector3.up;
                // Within about 23° of a floor or ceiling, world up is nearly parallel to the
                // normal, so the camera's flattened forward becomes the portal's up. SpawnOrMove
                // repeats this rule, and the two must stay identical so the tested and spawned
                // orientations match.
                if (Mathf.Abs(Vector3.Dot(nrm, Vector3.up)) > 0.92f)
                {
                    Camera c = GetPlayerCamera();
                    Vector3 flat = (c != null) ? new Vector3(c.transform.forward.x, 0f, c.transform.forward.z) : Vector3.forward;
                    upAxis = (flat.sqrMagnitude > 0.01f) ? flat.normalized : Vector3.forward;
                }
                Quaternion rot = Quaternion.LookRotation(nrm, upAxis);
                Vector3 rightAxis = rot * Vector3.right;
                Vector3 upAxis2 = rot * Vector3.up;

                // Lift wall portals whose lower edge would sit too close to the ground below.
                if (Mathf.Abs(Vector3.Dot(nrm, Vector3.up)) < 0.85f)
                {
                    RaycastHit tHit;
                    // Looks for ground up to 1.3 units below a point 0.25 in front of the wall.
                    if (Physics.Raycast(pos + nrm * 0.25f, Vector3.down, out tHit, 1.3f, ~0, QueryTriggerInteraction.Ignore))
                    {
                        float requiredFloor = tHit.point.y + 1.24f;
                        if (pos.y < requiredFloor)
                        {
                            float deltaY = requiredFloor - pos.y;
                            // Example: floor at y 0 gives requiredFloor 1.24. With pos.y 0.8,
                            // deltaY is 0.44. A vertical wall has upAxis2.y 1, so pos moves 0.44.
                            // A wall whose up has y 0.5 needs 0.88 along its slope to gain the
                            // same height. The 0.25 floor caps the move at four times deltaY.
                            float safeUp = Mathf.Max(0.25f, upAxis2.y);
                            pos = pos + upAxis2 * (deltaY / safeUp);
                        }
                    }
                }

                // Right, left, top and bottom edge samples in the portal plane: ±0.58 across and
                // ±0.92 up, just inside the 0.72 by 1.12 screen ellipse.
                Vector2[] points = new Vector2[] 
                {
                    new Vector2(0.58f, 0f),
                    new Vector2(-0.58f, 0f),
                    new Vector2(0f, 0.92f),
                    new Vector2(0f, -0.92f)
                };

                for (int i = 0; i < points.Length; i++)
                {
                    Vector3 testBase = pos + rightAxis * points[i].x + upAxis2 * points[i].y;
                    RaycastHit clipHit;
                    if (Physics.Linecast(pos + nrm * 0.22f, testBase + nrm * 0.22f, out clipHit, ~0, QueryTriggerInteraction.Ignore))
                    {
                        if (clipHit.collider != null && clipHit.collider.GetComponentInParent<Player>() == null && clipHit.collider.GetComponentInParent<PortalSurface>() == null) return false;
                    }
                    RaycastHit checkHit;
                    // From 0.35 in front of each sample, a ray of 0.7 must find a valid collider
                    // back along the normal.
                    if (!Physics.Raycast(testBase + nrm * 0.35f, -nrm, out checkHit, 0.7f, ~0, QueryTriggerInteraction.Ignore)) return false;
                    if (checkHit.collider == null || IsInvalidPortalSurface(checkHit.collider)) return false;
                    // The surface normal at each sample must be within about 44° of the portal
                    // normal (cosine 0.72).
                    if (Vector3.Dot(checkHit.normal, nrm) < 0.72f) return false;
                    // Hit distances from 0.14 to 0.6 mean the surface at that sample lies between
                    // 0.21 in front of and 0.25 behind the centre's plane, which rejects deep
                    // steps or gaps.
                    if (checkHit.distance < 0.14f || checkHit.distance > 0.6f) return false;
                }
                return true;
            }

            public static bool HasAnyActivePortal() { return activeBluePortal != null || activeOrangePortal != null; }
            /// <summary>
            /// Restores foliage before destroying each portal and clears both slots directly. The
            /// launch state is reset even when nothing existed, but the sound and notice play only
            /// if a portal was removed.
            /// </summary>
            public static void DespawnAllPortals()
            {
                bool despawned = false;
                if (activeBluePortal != null) { activeBluePortal.RestoreClearedFoliage(); Destroy(activeBluePortal.gameObject); activeBluePortal = null; despawned = true; }
                if (activeOrangePortal != null) { activeOrangePortal.RestoreClearedFoliage(); Destroy(activeOrangePortal.gameObject); activeOrangePortal = null; despawned = true; }
                mustLeavePortal = null; portalLaunchTimer = 0f;
                if (despawned) { ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLowAmmoClickClip(), 0.8f); ShowNotification("PORTALS DESPAWNED!"); }
            }

            /// <summary>
            /// Treats each linked portal as an ellipse in its local XY plane, 0.74 by 1.14,
            /// slightly larger than the drawn screen. Returns the nearest hit on a front face and
            /// maps it through to the partner portal. ignorePortal lets a ray that has just left
            /// one portal skip it.
            /// </summary>
            public static bool TryIntersectRay(Vector3 origin, Vector3 dir, float maxDist, PortalSurface ignorePortal, out PortalSurface hitPortal, out Vector3 hitPoint, out Vector3 exitOrigin, out Vector3 exitDir, out float hitDist)
            {
                // On a miss, exitDir keeps the input dir and hitDist stays at MaxValue.
                hitPortal = null; hitPoint = Vector3.zero; exitOrigin = Vector3.zero; exitDir = dir; hitDist = float.MaxValue;
                PortalSurface[] all = new PortalSurface[] { activeBluePortal, activeOrangePortal };
                foreach (var p in all)
                {
                    if (p == null || p == ignorePortal || p.LinkedPortal == null) continue;
                    Vector3 pFwd = p.transform.forward;
                    float dDotF = Vector3.Dot(dir, pFwd);
                    // Only rays travelling into the front face count. Parallel rays and rays from
                    // behind are skipped.
                    if (dDotF >= -0.001f) continue;
                    // Ray-plane parameter t; it equals the distance along the ray only when dir
                    // has unit length.
                    float t = Vector3.Dot(p.transform.position - origin, pFwd) / dDotF;
                    // Accepts t down to -0.25, so an origin just past the plane still registers a
                    // hit.
                    if (t < -0.25f || t > maxDist) continue;
                    if (t >= hitDist) continue;
                    Vector3 impact = origin + dir * t;
                    Vector3 localHit = p.transform.InverseTransformPoint(impact);
                    // Example: local hit (0.37, 0.57) gives nx 0.5 and ny 0.5, so the metric is
                    // 0.5 and the point lies inside the ellipse.
                    float nx = localHit.x / 0.74f, ny = localHit.y / 1.14f, distMetric = (nx * nx) + (ny * ny);
                    if (distMetric <= 1.0f)
                    {
                        hitPortal = p; hitPoint = impact; hitDist = t;
                        // A half turn about local up maps the entry face onto the partner's exit
                        // face, so x is mirrored. The exit point is put 0.38 in front of the
                        // partner so the continued ray starts clear of it.
                        Vector3 exitPos = new Vector3(-localHit.x, localHit.y, 0.38f);
                        exitOrigin = p.LinkedPortal.transform.TransformPoint(exitPos);
                        Vector3 localDir = p.transform.InverseTransformDirection(dir);
                        // The same half turn flips x and z. A direction heading into this portal
                        // (negative local z) leaves the partner through its front.
                        Vector3 transDir = new Vector3(-localDir.x, localDir.y, -localDir.z);
                        exitDir = p.LinkedPortal.transform.TransformDirection(transDir).normalized;
                    }
                }
                return hitPortal != null;
            }

            /// <summary>
            /// Fires one portal of the given color. Every path after the mana check stops at the
            /// first camera-ray hit that is not the local player, either placing a portal or
            /// showing a splash.
            /// </summary>
            public static void TryFirePortal(bool isOrange)
            {
                customInspectTimer = -1f;
                float cost = GetSpellManaCost("portal_gun");
                // Mana is ignored only when the debug flag is set and the account is a developer
                // account.
                bool bypassInfinite = (debugInfiniteAmmo && IsDeveloperAccount());
                if (!bypassInfinite && playerMana < cost)
                {
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetLowAmmoClickClip(), 0.72f);
                    ShowNotification("NOT ENOUGH MANA! (Need 10)");
                    return;
                }
                Camera cam = GetPlayerCamera(); if (cam == null) return;
                // RaycastAll returns hits in no set order, so they are sorted nearest first before
                // the loop.
                RaycastHit[] hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, 90f, ~0, QueryTriggerInteraction.Ignore);
                if (hits == null || hits.Length == 0) return;
                Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                for (int i = 0; i < hits.Length; i++)
                {
                    Collider col = hits[i].collider; if (col == null) continue;
                    if (col.GetComponentInParent<Player>() == Player.LocalPlayer) continue;
                    if (col.GetComponentInParent<PortalSurface>() != null) { SpawnPortalSplashEffect(hits[i].point, hits[i].normal, isOrange, "Cannot place portal on another portal!"); return; }
                    if (IsInvalidPortalSurface(col)) { SpawnPortalSplashEffect(hits[i].point, hits[i].normal, isOrange, "Cannot cast portal on this surface!"); return; }
                    Vector3 pos = hits[i].point; Vector3 nrm = hits[i].normal.sqrMagnitude > 0.001f ? hits[i].normal.normalized : Vector3.up;
                    if (!TryFitPortalOnSurface(ref pos, nrm)) { SpawnPortalSplashEffect(hits[i].point, hits[i].normal, isOrange, "Surface too uneven or narrow for a portal!"); return; }
                    // Looks up the portal of the other color. A new base within 2.25 units of it
                    // is refused so the two ellipses cannot overlap.
                    PortalSurface targetActivePortalOfSameColor = isOrange ? activeBluePortal : activeOrangePortal;
                    // Uses the same 0.08 normal offset as the root position set in SpawnOrMove.
                    Vector3 newBase = pos + nrm * 0.08f;
                    if (targetActivePortalOfSameColor != null && Vector3.Distance(newBase, targetActivePortalOfSameColor.transform.position) < 2.25f) { SpawnPortalSplashEffect(hits[i].point, hits[i].normal, isOrange, "Portals cannot clip into each other!"); return; }
                    // Mana is spent only after all checks pass and is clamped at zero.
                    if (!bypassInfinite) playerMana = Mathf.Max(0f, playerMana - cost);
                    SpawnOrMove(isOrange, pos, nrm, true);
                    lastPortalWasOrange = isOrange;
                    gunRecoilKick = 0.8f;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPortalShotClip(), 0.85f);
                    return;
                }
            }

            /// <summary>
            /// Always builds a new portal object and destroys any existing one of that color, even
            /// when broadcast is false. The normal is packed and sent only when broadcast is true.
            /// </summary>
            public static PortalSurface SpawnOrMove(bool isOrange, Vector3 pos, Vector3 normal, bool broadcast = true)
            {
                PortalSurface existing = isOrange ? activeOrangePortal : activeBluePortal;
                // Destroy is deferred, and the slot is reassigned further down before the old
                // object's OnDestroy runs. That OnDestroy therefore finds the slot holding the new
                // portal and leaves it alone.
                if (existing != null) { existing.RestoreClearedFoliage(); Destroy(existing.gameObject); }
                Vector3 nrm = (normal.sqrMagnitude > 0.001f) ? normal.normalized : Vector3.up;
                Vector3 upAxis = Vector3.up;
                if (Mathf.Abs(Vector3.Dot(nrm, Vector3.up)) > 0.92f)
                {
                    Camera c = GetPlayerCamera();
                    Vector3 flat = (c != null) ? new Vector3(c.transform.forward.x, 0f, c.transform.forward.z) : Vector3.forward;
                    upAxis = (flat.sqrMagnitude > 0.01f) ? flat.normalized : Vector3.forward;
                }

                GameObject root = new GameObject(isOrange ? "Reelbound_OrangePortal" : "Reelbound_BluePortal");
                root.transform.position = pos + nrm * 0.08f;
                root.transform.rotation = Quaternion.LookRotation(nrm, upAxis);

                // Tries two shaders by name before the plugin's own fallback. The _BaseColor sets
                // below cover shaders that read that property instead of the main color.
                Shader sh = Shader.Find("Sprites/Default") ?? Shader.Find("Universal Render Pipeline/Unlit") ?? CustomWeaponModels.GetColoredShader();
                Color rimColor = isOrange ? new Color(1.0f, 0.48f, 0.06f, 1.0f) : new Color(0.10f, 0.72f, 1.0f, 1.0f);
                Color glowColor = isOrange ? new Color(1.0f, 0.42f, 0.04f, 0.36f) : new Color(0.08f, 0.65f, 1.0f, 0.36f);

                // 32 segments. The rim runs from the inner ellipse, 0.72 by 1.12, to the outer
                // one, 0.83 by 1.23.
                int steps = 32;
                float inW = 0.72f, inH = 1.12f;
                float outW = 0.83f, outH = 1.23f;

                Mesh rimMesh = new Mesh();
                // The steps+1 vertex pairs repeat angle 0 at 2π to close the loop. Even indices
                // are inner vertices and odd indices are outer ones.
                Vector3[] rimVerts = new Vector3[(steps + 1) * 2];
                int[] rimTris = new int[steps * 6];
                for (int i = 0; i <= steps; i++)
                {
                    float a = (float)i / (float)steps * Mathf.PI * 2f;
                    float cosA = Mathf.Cos(a), sinA = Mathf.Sin(a);
                    rimVerts[i * 2] = new Vector3(cosA * inW, sinA * inH, 0.01f);
                    rimVerts[i * 2 + 1] = new Vector3(cosA * outW, sinA * outH, 0.01f);
                    if (i < steps)
                    {
                        int tri = i * 6; int v = i * 2;
                        // Two triangles join the inner/outer pair of segment i to the pair of
                        // segment i+1.
                        rimTris[tri] = v; rimTris[tri + 1] = v + 1; rimTris[tri + 2] = v + 3;
                        rimTris[tri + 3] = v; rimTris[tri + 4] = v + 3; rimTris[tri + 5] = v + 2;
                    }
                }
                rimMesh.vertices = rimVerts; rimMesh.triangles = rimTris; rimMesh.RecalculateNormals();

                GameObject rimGo = new GameObject("PortalRim");
                rimGo.transform.SetParent(root.transform, false);
                rimGo.AddComponent<MeshFilter>().sharedMesh = rimMesh;
                MeshRenderer rimRend = rimGo.AddComponent<MeshRenderer>();
                rimRend.shadowCastingMode = ShadowCastingMode.Off;
                Material rimMat = new Material(sh); rimMat.color = rimColor;
                if (rimMat.HasProperty("_BaseColor")) rimMat.SetColor("_BaseColor", rimColor);
                rimRend.sharedMaterial = rimMat;

                Mesh haloMesh = new Mesh();
                Vector3[] haloVerts = new Vector3[(steps + 1) * 2];
                int[] haloTris = new int[steps * 6];
                // The halo reaches 0.03 inside the rim and 0.14 beyond it. Layers sit at local z
                // 0.005 (screen), 0.008 (halo) and 0.01 (rim), so each one is drawn over the one
                // beneath it.
                float hInW = inW - 0.03f, hInH = inH - 0.03f, hOutW = outW + 0.14f, hOutH = outH + 0.14f;
                for (int i = 0; i <= steps; i++)
                {
                    float a = (float)i / (float)steps * Mathf.PI * 2f;
                    float cosA = Mathf.Cos(a), sinA = Mathf.Sin(a);
                    haloVerts[i * 2] = new Vector3(cosA * hInW, sinA * hInH, 0.008f);
                    haloVerts[i * 2 + 1] = new Vector3(cosA * hOutW, sinA * hOutH, 0.008f);
                    if (i < steps)
                    {
                        int tri = i * 6; int v = i * 2;
                        haloTris[tri] = v; haloTris[tri + 1] = v + 1; haloTris[tri + 2] = v + 3;
                        haloTris[tri + 3] = v; haloTris[tri + 4] = v + 3; haloTris[tri + 5] = v + 2;
                    }
                }
                haloMesh.vertices = haloVerts; haloMesh.triangles = haloTris; haloMesh.RecalculateNormals();

                GameObject haloGo = new GameObject("PortalGlowHalo");
                haloGo.transform.SetParent(root.transform, false);
                haloGo.AddComponent<MeshFilter>().sharedMesh = haloMesh;
                MeshRenderer haloRend = haloGo.AddComponent<MeshRenderer>();
                haloRend.shadowCastingMode = ShadowCastingMode.Off;
                Material haloMat = new Material(sh); haloMat.color = glowColor;
                if (haloMat.HasProperty("_BaseColor")) haloMat.SetColor("_BaseColor", glowColor);
                haloRend.sharedMaterial = haloMat;

                GameObject lightGo = new GameObject("PortalGlowLight");
                lightGo.transform.SetParent(root.transform, false);
                // The light sits 0.35 in front of the portal face, so it lights the area in front
                // of the portal.
                lightGo.transform.localPosition = new Vector3(0f, 0f, 0.35f);
                Light ptLight = lightGo.AddComponent<Light>();
                ptLight.type = LightType.Point;
                ptLight.color = rimColor;
                ptLight.range = 5.5f;
                ptLight.intensity = 2.2f;

                Mesh scrMesh = new Mesh();
                // A triangle fan: vertex 0 is the centre and vertices 1..steps lie on the inner
                // ellipse. The modulo wraps the last triangle back to vertex 1 without a duplicate
                // vertex.
                Vector3[] scrVerts = new Vector3[steps + 1];
                Vector2[] scrUvs = new Vector2[steps + 1];
                int[] scrTris = new int[steps * 3];
                scrVerts[0] = new Vector3(0, 0, 0.005f);
                scrUvs[0] = new Vector2(0.5f, 0.5f);
                for (int i = 0; i < steps; i++)
                {
                    float a = (float)i / (float)steps * Mathf.PI * 2f;
                    float cosA = Mathf.Cos(a), sinA = Mathf.Sin(a);
                    scrVerts[i + 1] = new Vector3(cosA * inW, sinA * inH, 0.005f);
                    // UVs map the ellipse onto the circle inscribed in the 0..1 texture square.
                    scrUvs[i + 1] = new Vector2(0.5f + cosA * 0.5f, 0.5f + sinA * 0.5f);
                    int next = (i + 1) % steps;
                    scrTris[i * 3] = 0; scrTris[i * 3 + 1] = i + 1; scrTris[i * 3 + 2] = next + 1;
                }
                scrMesh.vertices = scrVerts; scrMesh.uv = scrUvs; scrMesh.triangles = scrTris; scrMesh.RecalculateNormals();

                GameObject scrGo = new GameObject("PortalScreen");
                scrGo.transform.SetParent(root.transform, false);
                scrGo.AddComponent<MeshFilter>().sharedMesh = scrMesh;
                MeshRenderer scrRend = scrGo.AddComponent<MeshRenderer>();
                scrRend.shadowCastingMode = ShadowCastingMode.Off;
                Material scrMat = new Material(sh);
                Color scrColor = isOrange ? new Color(1.0f, 0.48f, 0.06f, 0.82f) : new Color(0.12f, 0.68f, 1.0f, 0.82f);
                scrMat.color = scrColor;
                if (scrMat.HasProperty("_BaseColor")) scrMat.SetColor("_BaseColor", scrColor);
                scrRend.sharedMaterial = scrMat;

                GameObject camGo = new GameObject("PortalViewCam");
                camGo.transform.SetParent(root.transform, false);
                Camera pc = camGo.AddComponent<Camera>();
                // The camera stays disabled, so Unity never renders it on its own.
                pc.enabled = false;
                pc.allowMSAA = false;

                PortalSurface ps = root.AddComponent<PortalSurface>();
                ps.IsOrange = isOrange;
                ps.screenRend = scrRend;
                ps.screenMat = scrMat;
                ps.screenMesh = scrMesh;
                ps.screenBaseVerts = scrVerts;
                // The UV buffer is allocated to match the screen vertex count but is left empty
                // here.
                ps.screenUvs = new Vector2[scrVerts.Length];
                ps.portalCam = pc;

                // Foliage near the portal is cleared now and restored through
                // RestoreClearedFoliage when the portal is replaced, despawned or destroyed.
                ps.ClearFoliageAroundPortal();

                if (isOrange) activeOrangePortal = ps; else activeBluePortal = ps;
                // Each new portal is linked to the other slot. Until both exist, LinkedPortal
                // stays null and TryIntersectRay skips the portal.
                if (activeBluePortal != null && activeOrangePortal != null) { activeBluePortal.LinkedPortal = activeOrangePortal; activeOrangePortal.LinkedPortal = activeBluePortal; }
                if (broadcast)
                {
                    Vector3 nn = (nrm.sqrMagnitude > 0.01f) ? nrm.normalized : Vector3.up;
                    // Packs the normal into 30 bits. Each component goes from -1..1 to 0..1022
                    // through (c+1)*511, at bit offsets 0, 10 and 20. Example: up (0,1,0) gives
                    // 511 | 1022<<10 | 511<<20.
                    int pkt = Mathf.Clamp(Mathf.RoundToInt((nn.x + 1f) * 511f), 0, 1022) | (Mathf.Clamp(Mathf.RoundToInt((nn.y + 1f) * 511f), 0, 1022) << 10) | (Mathf.Clamp(Mathf.RoundToInt((nn.z + 1f) * 511f), 0, 1022) << 20);
                    BroadcastWorldEventState(isOrange ? 20 : 19, pos, pkt);
                }
                return ps;
            }

            /// <summary>
            /// Frees the render texture and clears a shared slot only if it still points at this
            /// instance, so a replacement portal already in the slot is kept.
            /// </summary>
            private void OnDestroy()
            {
                RestoreClearedFoliage();
                if (portalRT != null) { portalRT.Release(); UnityEngine.Object.Destroy(portalRT); portalRT = null; }
                if (activeBluePortal == this) activeBluePortal = null;
                if (activeOrangePortal == this) activeOrangePortal = null;
            }
        }
    }
}

/*
 * Runs a pirate ship that circles an island on the water surface and, once its driver dies, rams
 * toward the island and puts its surviving crew ashore; it also handles the crew members' damage
 * and death. Each frame, Update either moves the ship along its orbit or runs the crash sequence
 * that TriggerIslandCrash starts. The orbit radius grows whenever solid ground rises under the
 * path. The crash ends on an obstacle, near the island or after a time limit; each living
 * non-driver is then unparented and placed by FindDryIslandLanding, which probes spots with
 * SampleDryLandY and shares one list of taken spots across the crew. A crew member's Die hides it,
 * broadcasts local kills, and starts the crash when the driver falls.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        public partial class PirateShipController : MonoBehaviour
        {
            /// <summary>
            /// Starting distance from IslandCenter; Update raises it by 28 units per second while
            /// land lies under the orbit point, capped at 95, and no shown code lowers it again.
            /// </summary>
            public float OrbitRadius = 29f;
            /// <summary>
            /// Radians per second added to OrbitAngle, so at 0.1 one full lap takes about 62.8
            /// seconds.
            /// </summary>
            public float OrbitSpeed = 0.1f;
            public float DeckY = -0.68f;
            public float DeckHalfWidth = 0.68f;
            public float DeckHalfLength = 1.65f;
            public Vector3 DriverLocalPos = new Vector3(0f, -0.72f, -1.95f);
            public Vector3 WheelLocalPos = new Vector3(0f, -0.1f, -1.45f);

            /// <summary>
            /// Casts a ray down the ship's own -up axis, starting at local height 2.2 over the
            /// local point (lx, lz) and reaching 4 units, against each enabled hull collider. It
            /// keeps the highest hit whose local y lies strictly between 0.2 and 1.8. For example,
            /// hits at local 0.9 and 0.3 return 0.9, while a lone hit at 1.9 returns fallbackY.
            /// </summary>
            public float GetDeckYAt(float lx, float lz, float fallbackY)
            {
                // With no hull colliders there is nothing to hit, so the caller's own height is
                // used.
                if (HullColliders == null || HullColliders.Length == 0) return fallbackY;
                Vector3 origin = transform.TransformPoint(new Vector3(lx, 2.2f, lz));
                Vector3 down = -transform.up;
                Ray ray = new Ray(origin, down);
                float best = float.MinValue;
                bool hit = false;
                for (int i = 0; i < HullColliders.Length; i++)
                {
                    var c = HullColliders[i];
                    if (c == null || !c.enabled) continue;
                    RaycastHit info;
                    if (c.Raycast(ray, out info, 4f))
                    {
                        // Converted to ship-local space so the accepted band moves with the ship's
                        // bob and tilt.
                        float ly = transform.InverseTransformPoint(info.point).y;
                        if (ly > 0.2f && ly < 1.8f && ly > best)
                        {
                            best = ly;
                            hit = true;
                        }
                    }
                }
                return hit ? best : fallbackY;
            }

            /// <summary>
            /// Finds standable ground at an XZ point: the lowest hit between 0.16 and 6 units above
            /// the water, with nothing solid overhead and room for a body. It returns false,
            /// leaving groundY at 0, when any of the three checks fails.
            /// </summary>
            public static bool SampleDryLandY(Vector3 xzPos, out float groundY)
            {
                groundY = 0f;
                float waterY = 0f;
                // If the water query throws, sea level is taken as 0.
                try { waterY = WaterManager.GetWaterHeight(xzPos); } catch { waterY = 0f; }

                // Looks from y 25 down to y -20, so ground outside that band is never found;
                // trigger colliders are ignored.
                RaycastHit[] hits = Physics.RaycastAll(
                    new Vector3(xzPos.x, 25f, xzPos.z), Vector3.down, 45f,
                    ~0, QueryTriggerInteraction.Ignore);
                float bestY = float.MaxValue;
                bool found = false;
                for (int i = 0; i < hits.Length; i++)
                {
                    Collider c = hits[i].collider;
                    if (c == null) continue;
                    // The ship, crew, chests and players must not count as ground.
                    if (c.GetComponentInParent<PirateShipController>() != null ||
                        c.GetComponentInParent<PirateCrewMember>() != null ||
                        c.GetComponentInParent<PirateRupeeChest>() != null ||
                        c.GetComponentInParent<Player>() != null) continue;
                    // Names of both the object and its parent are checked, in lower case, so a
                    // child collider under a tree or building parent is also rejected.
                    string lowName = c.gameObject.name.ToLower();
                    string parentName = c.transform.parent != null ? c.transform.parent.name.ToLower() : "";
                    string hay = lowName + " " + parentName;
                    if (hay.Contains("water") || hay.Contains("ocean") || hay.Contains("tree") ||
                        hay.Contains("leaf") || hay.Contains("pine") || hay.Contains("foliage") ||
                        hay.Contains("roof") || hay.Contains("house") || hay.Contains("cabin") ||
                        hay.Contains("building") || hay.Contains("shed") || hay.Contains("shack") ||
                        hay.Contains("wall") || hay.Contains("door") || hay.Contains("shop") ||
                        hay.Contains("npc") || hay.Contains("dock")) continue;
                    float y = hits[i].point.y;
                    // Keeps the lowest qualifying hit. With water at 0, hits at 0.1, 2.0 and 4.5
                    // give 2.0, since 0.1 is under the 0.16 margin.
                    if (y > waterY + 0.16f && y < waterY + 6f && y < bestY)
                    {
                        bestY = y;
                        found = true;
                    }
                }
                if (!found) return false;

                // Any collider from 0.6 to 6.1 above the ground, other than crew, players or
                // foliage, means the spot is covered and is refused.
                RaycastHit[] above = Physics.RaycastAll(
                    new Vector3(xzPos.x, bestY + 0.6f, xzPos.z), Vector3.up, 5.5f,
                    ~0, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < above.Length; i++)
                {
                    Collider c = above[i].collider;
                    if (c == null) continue;
                    if (c.GetComponentInParent<PirateCrewMember>() != null || c.GetComponentInParent<Player>() != null) continue;
                    string lowName = c.gameObject.name.ToLower();
                    string parentName = c.transform.parent != null ? c.transform.parent.name.ToLower() : "";
                    string hay = lowName + " " + parentName;
                    if (hay.Contains("tree") || hay.Contains("leaf") || hay.Contains("pine") || hay.Contains("foliage"))
                        continue;
                    return false;
                }

                // A 0.36-radius capsule from 0.55 to 1.7 above the ground must touch only crew,
                // players, chests or terrain; anything else, the ship included, fills the space.
                Collider[] overlaps = Physics.OverlapCapsule(
                    new Vector3(xzPos.x, bestY + 0.55f, xzPos.z),
                    new Vector3(xzPos.x, bestY + 1.7f, xzPos.z),
                    0.36f, ~0, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < overlaps.Length; i++)
                {
                    Collider c = overlaps[i];
                    if (c == null) continue;
                    if (c.GetComponentInParent<PirateCrewMember>() != null ||
                        c.GetComponentInParent<Player>() != null ||
                        c.GetComponentInParent<PirateRupeeChest>() != null ||
                        c is TerrainCollider) continue;
                    return false;
                }

                groundY = bestY;
                return true;
            }

            /// <summary>
            /// Sweeps a body-sized capsule (0.45 to 1.65 up, radius 0.38) from pos along dir for
            /// dist and reports whether anything solid is in the way. Only the caller itself,
            /// players and chests are skipped, so other crew members count as blockers.
            /// </summary>
            public static bool IsBlockedForward(Vector3 pos, Vector3 dir, float dist, PirateCrewMember self)
            {
                RaycastHit[] hits = Physics.CapsuleCastAll(
                    pos + Vector3.up * 0.45f, pos + Vector3.up * 1.65f, 0.38f,
                    dir, dist, ~0, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < hits.Length; i++)
                {
                    Collider c = hits[i].collider;
                    if (c == null) continue;
                    if (self != null && c.GetComponentInParent<PirateCrewMember>() == self) continue;
                    if (c.GetComponentInParent<Player>() != null) continue;
                    if (c.GetComponentInParent<PirateRupeeChest>() != null) continue;
                    string hay = (c.gameObject.name + " " + (c.transform.parent != null ? c.transform.parent.name : "")).ToLower();
                    bool structural = hay.Contains("house") || hay.Contains("cabin") || hay.Contains("building") ||
                                      hay.Contains("shed") || hay.Contains("shack") || hay.Contains("wall") || hay.Contains("door");
                    // A non-structural surface whose normal has y above 0.72 (slopes under about
                    // 44 degrees) counts as walkable floor, not a wall; names such as house or
                    // wall always block whatever their slope.
                    if (!structural && hits[i].normal.y > 0.72f) continue;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Picks a dry, uncrowded landing spot between the crash point and the island for crew
            /// slot idx, and records it in usedSpots, which the caller shares across the whole crew
            /// so later members keep at least 1.5 units apart.
            /// </summary>
            public static Vector3 FindDryIslandLanding(Vector3 crashPos, Vector3 islandCenter, int idx, List<Vector3> usedSpots)
            {
                for (int attempt = 0; attempt < 36; attempt++)
                {
                    // The first 12 tries step t from 0.35 to 0.90 along the crash-to-center line
                    // with a fixed radius; the other 24 use random t and radius to cover more of
                    // the island.
                    float t = attempt < 12 ? (0.35f + attempt * 0.05f) : UnityEngine.Random.Range(0.25f, 0.95f);
                    // Each slot starts 77 degrees apart, and each try turns a further 43 degrees.
                    // For idx 0, try 0 is 35% of the way to the center, offset 1.8 along +x.
                    float ang = (attempt * 43f + idx * 77f) * Mathf.Deg2Rad;
                    float rad = attempt < 12 ? (1.8f + idx * 1.1f) : UnityEngine.Random.Range(1.5f, 7f);
                    Vector3 guess = Vector3.Lerp(crashPos, islandCenter, Mathf.Clamp01(t)) +
                                    new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * rad;
                    float gy;
                    if (!SampleDryLandY(guess, out gy)) continue;
                    Vector3 cand = new Vector3(guess.x, gy, guess.z);
                    bool crowded = false;
                    for (int u = 0; u < usedSpots.Count; u++)
                    {
                        if (Vector3.Distance(cand, usedSpots[u]) < 1.5f) { crowded = true; break; }
                    }
                    if (crowded) continue;
                    usedSpots.Add(cand);
                    return cand;
                }

                // After 36 failures it tries the island center, spreading slots 1.4 apart on x:
                // idx 0 goes to -2.1, idx 3 to +2.1. This spot is not checked for crowding.
                float fy;
                if (SampleDryLandY(islandCenter, out fy))
                {
                    Vector3 fallback = new Vector3(islandCenter.x + (idx - 1.5f) * 1.4f, fy, islandCenter.z);
                    usedSpots.Add(fallback);
                    return fallback;
                }

                // If even the center is not dry land, a fixed height of 1.20 is used and the spot
                // is not added to usedSpots.
                return new Vector3(islandCenter.x + (idx - 1.5f) * 1.4f, 1.20f, islandCenter.z);
            }

            /// <summary>
            /// Starts the crash only once; further calls while crashing keep the running timer.
            /// </summary>
            public void TriggerIslandCrash()
            {
                if (IsCrashing) return;
                IsCrashing = true;
                crashTimer = 0f;
            }

            private void Update()
            {
                // While time is frozen, neither the orbit nor the crash advances.
                if (isTimeFrozen) return;
                float dt = Time.deltaTime;

                // Crash phase: the ship heads horizontally for IslandCenter at 16.5 units per
                // second, riding the water with a fast 0.22 bob. It does not move while something
                // blocks it.
                if (IsCrashing)
                {
                    crashTimer += dt;
                    Vector3 dirToIsland = IslandCenter - transform.position;
                    dirToIsland.y = 0f;
                    // Distance to the island before this frame's move, later compared with 11.5 to
                    // end the crash.
                    float toward = dirToIsland.magnitude;
                    Vector3 fwd = toward > 0.01f ? dirToIsland / toward : transform.forward;
                    Vector3 np = transform.position + fwd * 16.5f * dt;
                    float wy = 0f;
                    try { wy = WaterManager.GetWaterHeight(np); } catch { wy = 0f; }
                    np.y = wy + 0.05f + Mathf.Sin(Time.time * 6.5f) * 0.22f;
                    bool blocked = false;
                    try
                    {
                        // A vertical probe 4.5 units ahead finds anything other than water, ship,
                        // crew or players whose top is at least 0.15 above the water, such as a
                        // rising shore.
                        Vector3 checkPt = np + fwd * 4.5f;
                        RaycastHit[] hits = Physics.RaycastAll(
                            new Vector3(checkPt.x, 70f, checkPt.z), Vector3.down, 72f,
                            ~0, QueryTriggerInteraction.Ignore);
                        for (int i = 0; i < hits.Length; i++)
                        {
                            Collider c = hits[i].collider;
                            if (c == null) continue;
                            if (c.GetComponentInParent<PirateShipController>() != null ||
                                c.GetComponentInParent<PirateCrewMember>() != null ||
                                c.GetComponentInParent<Player>() != null) continue;
                            string low = c.gameObject.name.ToLower();
                            if (low.Contains("water") || low.Contains("ocean") || low.Contains("bloom") ||
                                low.Contains("seagull")) continue;
                            if (hits[i].point.y < wy + 0.15f) continue;
                            blocked = true;
                            break;
                        }
                        // If the ground probe found nothing, a level ray at deck height (2.2 up)
                        // looks 4.8 units ahead for walls or rocks.
                        if (!blocked)
                        {
                            RaycastHit[] fwdRay = Physics.RaycastAll(
                                transform.position + Vector3.up * 2.2f, fwd, 4.8f,
                                ~0, QueryTriggerInteraction.Ignore);
                            for (int i = 0; i < fwdRay.Length; i++)
                            {
                                Collider c = fwdRay[i].collider;
                                if (c == null) continue;
                                if (c.GetComponentInParent<PirateShipController>() != null ||
                                    c.GetComponentInParent<PirateCrewMember>() != null ||
                                    c.GetComponentInParent<Player>() != null) continue;
                                string low = c.gameObject.name.ToLower();
                                if (low.Contains("water") || low.Contains("ocean") || low.Contains("bloom") ||
                                    low.Contains("seagull")) continue;
                                blocked = true;
                                break;
                            }
                        }
                    }
                    catch { }
                    if (!blocked) transform.position = np;
                    float roll = Mathf.Sin(Time.time * 11f) * 14f;
                    float pitch = Mathf.Cos(Time.time * 8f) * 7f;
                    if (fwd.sqrMagnitude > 0.001f)
                    {
                        // The wobble adds up to 7 degrees of pitch and 14 of roll to the heading;
                        // the slerp at 6 times dt smooths it so the ship shakes without snapping.
                        Quaternion wobble = Quaternion.LookRotation(fwd) * Quaternion.Euler(pitch, 0f, roll);
                        transform.rotation = Quaternion.Slerp(transform.rotation, wobble, dt * 6f);
                    }
                    crashSmokeTimer -= dt;
                    // Puffs smoke every 0.09 seconds, about 35% of them orange flame and the rest
                    // dark smoke, drifting up and behind the ship.
                    if (crashSmokeTimer <= 0f)
                    {
                        crashSmokeTimer = 0.09f;
                        Color smok = UnityEngine.Random.value < 0.35f ? new Color(1f, 0.45f, 0.1f) : new Color(0.22f, 0.22f, 0.24f, 0.85f);
                        Spawn3DFxPart(PrimitiveType.Sphere, transform.position + Vector3.up * 0.6f + UnityEngine.Random.insideUnitSphere * 0.6f,
                            UnityEngine.Random.rotation, Vector3.one * 0.42f, smok, 0.7f, Vector3.up * 3.5f - fwd * 2f, false);
                    }
                    // The crash ends on an obstacle, within 11.5 units of the center, or after 4.5
                    // seconds, which at 16.5 units per second caps the run at about 74 units.
                    if (blocked || toward <= 11.5f || crashTimer >= 4.5f)
                    {
                        IsCrashing = false;
                        int landedCount = 0;
                        var usedSpots = new List<Vector3>();
                        for (int ci = 0; ci < pirateCrewList.Count; ci++)
                        {
                            PirateCrewMember cm = pirateCrewList[ci];
                            if (cm == null || cm.IsDead) continue;
                            // The driver is removed with Die(true), so no remote kill event is
                            // sent for it.
                            if (cm.Role == PirateRole.Driver) { cm.Die(true); continue; }
                            // Survivors get slots 0, 1, 2 in order, skipping dead members and the
                            // driver, so the spacing pattern in FindDryIslandLanding stays dense.
                            landedCount++;
                            // The world position is kept when unparenting so the crew no longer
                            // follow the ship's transform.
                            cm.transform.SetParent(null, true);
                            Vector3 landPos = FindDryIslandLanding(transform.position, IslandCenter, landedCount - 1, usedSpots);
                            cm.transform.position = landPos;
                            cm.transform.rotation = Quaternion.LookRotation(new Vector3(fwd.x, 0f, fwd.z));
                            cm.IsOnIsland = true;
                            cm.IslandCenter = IslandCenter;
                        }
                        // The flag tells the explosion whether any crew reached the island.
                        TriggerPirateBoatDynamiteExplosion(landedCount > 0);
                        return;
                    }
                    return;
                }

                // Orbit phase: the angle grows counter-clockwise and the position is rebuilt from
                // IslandCenter, OrbitRadius and OrbitAngle each frame instead of being integrated.
                OrbitAngle += OrbitSpeed * dt;
                if (HelmWheel != null)
                {
                    // The helm wheel swings 28 degrees each way while the ship sails.
                    float helm = Mathf.Sin(Time.time * 3.2f) * 28f;
                    HelmWheel.localRotation = Quaternion.Euler(0f, 0f, helm);
                }
                float bob = Mathf.Sin(Time.time * 2.1f) * 0.16f;
                float roll2 = Mathf.Sin(Time.time * 1.7f) * 3.2f;
                float pitch2 = Mathf.Cos(Time.time * 2.4f) * 2f;
                float wakeHeight = 0f;
                float x = IslandCenter.x + Mathf.Cos(OrbitAngle) * OrbitRadius;
                float z = IslandCenter.z + Mathf.Sin(OrbitAngle) * OrbitRadius;
                try { wakeHeight = WaterManager.GetWaterHeight(new Vector3(x, 0f, z)); } catch { wakeHeight = 0f; }
                try
                {
                    // The same downward probe as the crash uses, taken at the orbit point; ground
                    // within 0.5 under the water surface or higher pushes the orbit outward.
                    RaycastHit[] hits = Physics.RaycastAll(
                        new Vector3(x, 70f, z), Vector3.down, 72f,
                        ~0, QueryTriggerInteraction.Ignore);
                    bool blocked = false;
                    for (int i = 0; i < hits.Length; i++)
                    {
                        Collider c = hits[i].collider;
                        if (c == null) continue;
                        if (c.GetComponentInParent<PirateShipController>() != null ||
                            c.GetComponentInParent<PirateCrewMember>() != null ||
                            c.GetComponentInParent<Player>() != null) continue;
                        string low = c.gameObject.name.ToLower();
                        if (low.Contains("water") || low.Contains("ocean") || low.Contains("bloom") ||
                            low.Contains("seagull")) continue;
                        if (hits[i].point.y < wakeHeight - 0.5f) continue;
                        blocked = true;
                        break;
                    }
                    if (blocked && OrbitRadius < 95f)
                    {
                        // At 28 units per second the radius goes from 29 to the 95 cap in about
                        // 2.4 seconds of steady blocking; x and z are then recomputed on the wider
                        // circle.
                        OrbitRadius = Mathf.Min(95f, OrbitRadius + 28f * dt);
                        x = IslandCenter.x + Mathf.Cos(OrbitAngle) * OrbitRadius;
                        z = IslandCenter.z + Mathf.Sin(OrbitAngle) * OrbitRadius;
                    }
                }
                catch { }
                // The water height is the one sampled before any radius change, plus a 0.14 lift
                // and a 0.16 bob.
                Vector3 pos = new Vector3(x, wakeHeight + 0.14f + bob, z);
                transform.position = pos;
                // (-sin, cos) is the derivative of the orbit circle, so the bow points along the
                // direction of travel.
                Vector3 tangent = new Vector3(-Mathf.Sin(OrbitAngle), 0f, Mathf.Cos(OrbitAngle));
                if (tangent.sqrMagnitude > 0.001f)
                {
                    transform.rotation = Quaternion.LookRotation(tangent) * Quaternion.Euler(pitch2, 0f, roll2);
                }

                wakeTimer -= dt;
                // Every 0.16 seconds a flat foam puff is left 4.4 units behind the bow, scattered
                // 1.1 to each side and drifting backward.
                if (wakeTimer <= 0f)
                {
                    wakeTimer = 0.16f;
                    Vector3 wp = pos - tangent * 4.4f + Vector3.up * 0.05f + transform.right * UnityEngine.Random.Range(-1.1f, 1.1f);
                    Spawn3DFxPart(PrimitiveType.Sphere, wp, Quaternion.identity, new Vector3(0.45f, 0.08f, 0.45f), new Color(0.88f, 0.96f, 1f, 0.72f), 0.75f, -tangent * 1.5f + Vector3.up * 0.25f, false);
                }
            }
        }
        public partial class PirateCrewMember : MonoBehaviour
        {
            /// <summary>
            /// Spreads out the timers set in Start and is sent with the kill broadcast to identify
            /// this crew member.
            /// </summary>
            public int CrewIndex;
            public PirateRole Role;
            public bool IsDead;
            public bool IsOnIsland;
            public Vector3 IslandCenter;

            public Transform TorsoPivot, RightArmPivot, LeftArmPivot,
                             RightLegPivot, LeftLegPivot, GunPivot, MuzzlePoint;

            private int burstRemaining;
            private float burstGap;
            private float hitFlashTimer;
            private float recoilKick;
            private float wildTime;

            private Vector3 patrolTargetLocal;
            private float patrolWaitTimer;
            private float walkPhase;
            private float islandStrafeTimer;
            private Vector3 islandGoalPos;
            private float islandGoalTimer;
            private float islandPauseTimer;
            private bool hasIslandGoal;

            /// <summary>
            /// Staggers each member's timers by CrewIndex or at random so the crew do not fire or
            /// move in step. Odd and even indices strafe in opposite directions.
            /// </summary>
            private void Start()
            {
                fireCooldown = UnityEngine.Random.Range(0.9f, 2.1f);
                wildTime = CrewIndex * 1.7f;
                islandStrafeSign = (CrewIndex % 2 == 0) ? 1f : -1f;
                islandStrafeTimer = UnityEngine.Random.Range(0.4f, 2.2f);
                islandGoalTimer = 0.1f + CrewIndex * 0.25f;
                patrolTargetLocal = transform.localPosition;
                patrolWaitTimer = UnityEngine.Random.Range(0.2f, 1.1f);
                // Inactive renderers are included. Each renderer and its starting color are added
                // together, so crewRends and origColors stay index-aligned.
                Renderer[] rs = GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < rs.Length; i++)
                {
                    if (rs[i] != null && rs[i].material != null)
                    {
                        crewRends.Add(rs[i]);
                        origColors.Add(rs[i].material.color);
                    }
                }
            }

            /// <summary>
            /// Ignores hits on the dead and hits of zero or less. Hp is clamped at 0, so Hp 5 hit
            /// for 8 becomes 0, is flagged as a kill and goes to Die(false).
            /// </summary>
            public void TakeDamage(int dmg, Vector3 hitPoint)
            {
                if (IsDead || dmg <= 0) return;
                Hp = Mathf.Max(0, Hp - dmg);
                bool killed = Hp <= 0;
                // UI calls are wrapped so that a failure there cannot stop the damage, flash or
                // death below.
                try
                {
                    if (!SuppressNormalHitsplats) PlayerUI.AddDamageNumber(hitPoint, dmg, killed);
                    PlayerUI.AddHitMarker(hitPoint, killed);
                    if (HitmarkerManager.Instance != null) HitmarkerManager.Instance.AddHitMarker(hitPoint, killed);
                }
                catch { }
                // Tints every cached renderer red; hitFlashTimer is set to 0.12 alongside.
                hitFlashTimer = 0.12f;
                for (int i = 0; i < crewRends.Count; i++)
                    if (crewRends[i] != null && crewRends[i].material != null)
                        crewRends[i].material.color = new Color(1f, 0.28f, 0.28f, 1f);
                Spawn3DFxPart(PrimitiveType.Sphere, hitPoint, UnityEngine.Random.rotation, Vector3.one * 0.16f,
                    new Color(0.95f, 0.18f, 0.18f), 0.35f, UnityEngine.Random.onUnitSphere * 4.5f, true);
                if (Hp <= 0) Die(false);
            }

            /// <summary>
            /// Idempotent through IsDead. fromRemoteSync is true for deaths already known
            /// elsewhere, so they are not broadcast again.
            /// </summary>
            public void Die(bool fromRemoteSync)
            {
                if (IsDead) return;
                IsDead = true;
                Hp = 0;
                Collider col = GetComponent<Collider>();
                // The collider and the targetable are turned off so the body takes no more hits or
                // aim.
                if (col != null) col.enabled = false;
                ReelboundTargetable tg = GetComponent<ReelboundTargetable>();
                if (tg != null) tg.enabled = false;
                for (int i = 0; i < 8; i++)
                {
                    Spawn3DFxPart(PrimitiveType.Sphere, transform.position + Vector3.up * 0.9f, UnityEngine.Random.rotation,
                        Vector3.one * 0.18f, i % 2 == 0 ? new Color(1f, 0.45f, 0.1f) : new Color(0.28f, 0.85f, 0.32f),
                        0.65f, UnityEngine.Random.onUnitSphere * 5.5f + Vector3.up * 3f, true);
                }
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 0.48f);
                // The object is deactivated only after the burst has been spawned from its
                // position; the code below still reads its transform.
                gameObject.SetActive(false);
                // Event 7 carries the position and CrewIndex so other clients can apply the same
                // death.
                if (!fromRemoteSync && IsMultiplayerConnected())
                    BroadcastWorldEventState(7, transform.position, CrewIndex);
                if (Role == PirateRole.Driver)
                {
                    // includeInactive, as this driver was deactivated above.
                    PirateShipController ship = GetComponentInParent<PirateShipController>(true);
                    // The crash starts only if not already running, so the notification shows once
                    // per crash.
                    if (ship != null && !ship.IsCrashing)
                    {
                        ship.TriggerIslandCrash();
                        ShowNotification("☠ PIRATE DRIVER DOWN! The boat is crashing into the island!");
                    }
                }
                // Reached for every death that passes the first check, both local and remote.
                OnPirateCrewKilled();
            }
        }
    }
}

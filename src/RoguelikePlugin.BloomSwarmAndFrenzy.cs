/*
 * Runs three timed world events: a glowing bloom zone, an orbiting seagull swarm and a fish
 * frenzy. Each trigger first ends any current event and clears the cobblestone placement preview,
 * then sets the active flag and its timer. For the bloom and frenzy it probes downward with
 * raycasts to find open water near the player, and it broadcasts the chosen position and a packed
 * integer to remote peers. When mpSyncedEventPos or mpSyncedEventSharedCount hold host values,
 * those replace the locally chosen position and counts. The frenzy trigger fills a shared spawn
 * pool and open-water anchor that SpawnOneFrenzyFish later reads to place and aggro each fish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using BepInEx;
using BepInEx.Logging;
using TMPro;
using FishNet.Managing;
using FishNet.Managing.Object;
using FishNet.Connection;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // Cobblestone Placement Parameters

        // MP Multiplayer World Events & Cobblestone Sync Caches
        private static Vector3? mpSyncedEventPos = null;
        /// <summary>
        /// Packs the swarm size in the low byte and the drip-gull index in the next byte; 0 means
        /// no host value, so local slider and random choices are used.
        /// </summary>
        private static int mpSyncedEventSharedCount = 0;

        // World Event & Run Age Timers
        private static float inGameRunTime = 0.0f;
        
        // World Event State

        // Bioluminescent Bloom State
        private static int bloomDripFishCaught = 0;
        /// <summary>
        /// Bloom centre in world space, including the water-surface height used for the visuals.
        /// </summary>
        private static Vector3 bloomSpotPos = Vector3.zero;
        /// <summary>
        /// Overwritten from debugSliderBloomRadius on each bloom; it sizes the ring, disc, particle
        /// circle and the open-water probe pattern.
        /// </summary>
        private static float bloomRadius = 10.5f;


        // Fish Frenzy State
        private static List<Fish> frenzySpawnPool = new List<Fish>();
        /// <summary>
        /// Player position captured when the frenzy starts; spawns are placed relative to it and
        /// face back toward it.
        /// </summary>
        private static Vector3 frenzySpawnCenter = Vector3.zero;
        /// <summary>
        /// Yaw in radians from Atan2(z, x), so Cos gives the x offset and Sin gives the z offset.
        /// </summary>
        private static float frenzyOpenWaterYaw = 0f;
        private static float frenzyOpenWaterDist = 0f;
        private static float frenzyWaterY = 0f;
        /// <summary>
        /// Reused by RaycastNonAlloc so each spawn probe allocates nothing; only the first 32 hits
        /// are looked at.
        /// </summary>
        private static RaycastHit[] frenzyRaycastBuf = new RaycastHit[32];

        // Debug Slider Values
        private static float debugSliderBloomRadius = 10.5f;
        /// <summary>
        /// Clamped to 15–45 when a swarm starts.
        /// </summary>
        private static float debugSliderSwarmCount = 30f;
        /// <summary>
        /// Only used when above 8, then clamped to 8–40; otherwise the run-time-based count
        /// applies.
        /// </summary>
        private static float debugSliderFrenzyCount = 30f;

        private void TriggerBioluminescentBloom()
        {
            // Tears down whatever event is running before this one's state and visuals replace it.
            EndWorldEvent();

            // Clear preview
            if (cobblePreviewObj != null)
            {
                UnityEngine.Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            // Placement preview and its timer are reset so cobblestone placement does not carry on
            // during the event.
            cobblePlaceTimer = -1f;

            lastWorldEventType = 0;
            Vector3 truePlayerPos = GetTruePlayerWorldPos();
            Vector3 trueForward = GetTruePlayerForward();
            float waterY = 0f;
            // If WaterManager throws, the probes fall back to a water height of 0.
            try { waterY = WaterManager.WaterHeight; } catch {}

            // Use the slider value for radius
            bloomRadius = debugSliderBloomRadius;

            Vector3 playerForwardDir = new Vector3(trueForward.x, 0f, trueForward.z);
            // Looking straight up or down leaves no horizontal heading, so world forward is used.
            if (playerForwardDir.sqrMagnitude < 0.001f) playerForwardDir = Vector3.forward;
            playerForwardDir.Normalize();

            // Fallback spot 24 m ahead, kept if no open water is found below.
            Vector3 bloomSpawnPos = truePlayerPos + (playerForwardDir * 24f);
            bloomSpawnPos.y = waterY + 0.35f;

            // Search for the nearest valid open-water spot up to 68m away
            bool foundOpenWater = false;
            // With the default radius 10.5 the outer probe ring sits at 12.3 m and the inner ring
            // at 5.775 m, so land just outside the glow also rejects a spot.
            float checkDist = bloomRadius + 1.8f;
            float centerInset = bloomRadius * 0.55f;
            // Distances 12, 16.5, … 66 m (13 steps); the first clear candidate stops both loops.
            for (float r = 12f; r <= 68f && !foundOpenWater; r += 4.5f)
            {
                for (int a = 0; a < 16 && !foundOpenWater; a++)
                {
                    // Fans out from straight ahead: a=0 gives 0°, a=1 +22.5°, a=2 −22.5°, a=3
                    // +45°, up to a=15 at +180°.
                    float angleOffset = (a == 0) ? 0f : ((a % 2 == 1) ? 1f : -1f) * ((a + 1) / 2) * 22.5f;
                    Vector3 testDir = Quaternion.Euler(0, angleOffset, 0) * playerForwardDir;
                    Vector3 candidatePos = new Vector3(truePlayerPos.x + testDir.x * r, waterY, truePlayerPos.z + testDir.z * r);

                    bool hasTerrain = false;
                    // Sample center and several points around the circle edge
                    for (int p = 0; p < 19; p++)
                    {
                        Vector3 checkP = candidatePos;
                        // Probe 0 is the centre, probes 1–6 sit on the inner ring every 60°,
                        // probes 7–18 on the outer ring every 30°.
                        if (p >= 1 && p <= 6)
                        {
                            float ang = (p - 1) * (Mathf.PI * 2f / 6f);
                            checkP += new Vector3(Mathf.Cos(ang) * centerInset, 0f, Mathf.Sin(ang) * centerInset);
                        }
                        else if (p >= 7)
                        {
                            float ang = (p - 7) * (Mathf.PI * 2f / 12f);
                            checkP += new Vector3(Mathf.Cos(ang) * checkDist, 0f, Mathf.Sin(ang) * checkDist);
                        }

                        // Starts 45 m above the water and reaches 0.8 m below it, so only objects
                        // near or above the surface can be hit.
                        RaycastHit[] hits = Physics.RaycastAll(new Vector3(checkP.x, waterY + 45f, checkP.z), Vector3.down, 45.8f, ~0, QueryTriggerInteraction.Ignore);
                        foreach (var h in hits)
                        {
                            var col = h.collider;
                            if (col == null) continue;
                            // The player, boat, water surfaces, earlier bloom objects and seagulls
                            // are ignored so they do not count as land.
                            if (col.GetComponentInParent<Player>() != null || col.GetComponentInParent<Boat>() != null) continue;
                            string n = col.gameObject.name.ToLower();
                            if (n.Contains("water") || n.Contains("ocean") || n.Contains("bloom") || n.Contains("seagull")) continue;
                            // A hit no lower than 0.65 m under the surface counts as terrain and
                            // rejects this candidate.
                            if (h.point.y >= waterY - 0.65f)
                            {
                                hasTerrain = true;
                                break;
                            }
                        }
                        if (hasTerrain) break;
                    }

                    if (!hasTerrain)
                    {
                        bloomSpawnPos = new Vector3(candidatePos.x, waterY + 0.35f, candidatePos.z);
                        foundOpenWater = true;
                    }
                }
            }

            // Re-reads the local wave height at the chosen spot; on failure the earlier waterY +
            // 0.35 stays.
            try { bloomSpawnPos.y = WaterManager.GetWaterHeight(bloomSpawnPos) + 0.35f; } catch {}

            // Override bloom location with the synced host coordinates if applicable
            if (mpSyncedEventPos.HasValue) bloomSpawnPos = mpSyncedEventPos.Value;

            bloomSpotPos = bloomSpawnPos;

            // Broadcast the synced event to remote client peers
            BroadcastWorldEventState(1, bloomSpotPos, 0);

            bloomDripFishCaught = 0;
            isBioluminescentBloomActive = true;
            activeWorldEventTimer = 120f; // 2 minutes duration

            // Spawn Visual Root
            bloomVisualRoot = new GameObject("Reelbound_BioluminescentBloom");
            bloomVisualRoot.transform.position = bloomSpotPos;

            // Create line-based round shape repeating a clean and visible spectral neon-green outline around its boundary radius
            Shader spriteShader = Shader.Find("Sprites/Default");
            // One base material; each renderer below gets its own copy so the colour set on one
            // does not change the others.
            Material baseLineMat = spriteShader != null ? new Material(spriteShader) : null;

            GameObject lineObj = new GameObject("BloomRingLine");
            lineObj.transform.SetParent(bloomVisualRoot.transform, false);
            bloomRingLine = lineObj.AddComponent<LineRenderer>();
            // Local-space points keep the ring centred on the root wherever it sits.
            bloomRingLine.useWorldSpace = false;
            bloomRingLine.loop = true;
            bloomRingLine.positionCount = 48;
            bloomRingLine.widthMultiplier = 0.55f;
            if (baseLineMat != null) bloomRingLine.material = new Material(baseLineMat);

            for (int pt = 0; pt < 48; pt++)
            {
                float theta = ((float)pt / 48f) * Mathf.PI * 2f;
                // 48 points around a circle of bloomRadius, 0.18 m above the root so it shows over
                // the disc.
                bloomRingLine.SetPosition(pt, new Vector3(Mathf.Cos(theta) * bloomRadius, 0.18f, Mathf.Sin(theta) * bloomRadius));
            }

            // Line beam shooting up special light into the air to mark the location from a distance!
            GameObject beamObj = new GameObject("BloomSkyBeamLine");
            beamObj.transform.SetParent(bloomVisualRoot.transform, false);
            bloomBeamLine = beamObj.AddComponent<LineRenderer>();
            bloomBeamLine.useWorldSpace = false;
            bloomBeamLine.positionCount = 2;
            bloomBeamLine.startWidth = 1.8f;
            bloomBeamLine.endWidth = 0.6f;
            if (baseLineMat != null) bloomBeamLine.material = new Material(baseLineMat);
            bloomBeamLine.SetPosition(0, Vector3.zero);
            // A 180 m vertical line from the centre, tapering from 1.8 to 0.6 wide.
            bloomBeamLine.SetPosition(1, new Vector3(0f, 180f, 0f));

            // Lower-opacity soft glowing green circular water disc
            GameObject glowCircle = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            glowCircle.transform.SetParent(bloomVisualRoot.transform, false);
            glowCircle.transform.localPosition = new Vector3(0f, 0.02f, 0f);
            // The cylinder primitive is one unit across at scale 1, so scaling x and z by twice
            // the radius matches the ring; the 0.01 y scale flattens it into a disc.
            glowCircle.transform.localScale = new Vector3(bloomRadius * 2f, 0.01f, bloomRadius * 2f);
            UnityEngine.Object.Destroy(glowCircle.GetComponent<Collider>());
            bloomRingRenderer = glowCircle.GetComponent<Renderer>();
            if (bloomRingRenderer != null && baseLineMat != null)
            {
                Material mat = new Material(baseLineMat);
                mat.color = new Color(0.42f, 1f, 0.25f, 0.10f);
                bloomRingRenderer.material = mat;
                bloomRingRenderer.shadowCastingMode = ShadowCastingMode.Off;
            }

            // Bioluminescent particle swirl contained within bloomRadius
            GameObject pSystemObj = new GameObject("BloomParticles");
            pSystemObj.transform.SetParent(bloomVisualRoot.transform, false);
            pSystemObj.transform.localPosition = new Vector3(0f, 0.1f, 0f);
            ParticleSystem ps = pSystemObj.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule m = ps.main;
            m.startLifetime = 2.2f;
            m.startSpeed = 0.65f;
            m.startSize = 0.22f;
            m.startColor = new Color(0.45f, 1f, 0.28f, 0.72f);
            // At 28 per second and 2.2 s lifetime about 62 particles live at once, under the 90
            // cap.
            m.maxParticles = 90;
            ParticleSystem.EmissionModule e = ps.emission;
            e.rateOverTime = 28f;
            ParticleSystem.ShapeModule sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Circle;
            sh.radius = bloomRadius;
            ParticleSystemRenderer psr = pSystemObj.GetComponent<ParticleSystemRenderer>();
            if (psr != null && baseLineMat != null) psr.material = new Material(baseLineMat);

            // Point Light for night-time beacon
            GameObject lightObj = new GameObject("BloomLight");
            lightObj.transform.SetParent(bloomVisualRoot.transform, false);
            lightObj.transform.localPosition = new Vector3(0f, 3f, 0f);
            Light pLight = lightObj.AddComponent<Light>();
            pLight.type = LightType.Point;
            pLight.color = new Color(0.45f, 1f, 0.28f);
            pLight.range = 32f;
            pLight.intensity = 5.5f;

            // Create dynamic floating orbs if visible
            bloomOrbs.Clear();
            // Fourteen orbs created at the root origin with random size 0.28–0.52; even-indexed
            // orbs get the deeper green, odd ones the paler one.
            for (int o = 0; o < 14; o++)
            {
                GameObject orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                orb.transform.SetParent(bloomVisualRoot.transform, false);
                orb.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.28f, 0.52f);
                UnityEngine.Object.Destroy(orb.GetComponent<Collider>());
                Renderer orR = orb.GetComponent<Renderer>();
                if (orR != null && baseLineMat != null)
                {
                    Material orbMat = new Material(baseLineMat);
                    orbMat.color = (o % 2 == 0) ? new Color(0.42f, 1f, 0.25f, 0.62f) : new Color(0.62f, 1f, 0.35f, 0.55f);
                    orR.material = orbMat;
                    orR.shadowCastingMode = ShadowCastingMode.Off;
                }
                // Kept in bloomOrbs so they can be reached after creation.
                bloomOrbs.Add(orb);
            }

            ShowNotification("BIOLUMINESCENT BLOOM! Cast into the lime glow for 3 guaranteed Drip Fish (2:00)!");
        }

        // Helper: Programmatically build a fully visible low-poly seagull from cubes/wings, optionally carrying a dead fish
        private static GameObject BuildProceduralSwarmGull(Vector3 pos, bool isRainbow, bool hasDeadFish)
        {
            // The name depends on the rainbow flag; the rainbow bird is also scaled 1.35 and
            // recoloured pink and cyan.
            GameObject gull = new GameObject(isRainbow ? "Reelbound_RainbowSeagull" : "Reelbound_SwarmSeagull");
            gull.transform.position = pos;
            // Each gull carries a ReelboundTargetable component.
            gull.AddComponent<ReelboundTargetable>();
            float scale = isRainbow ? 1.35f : 1.0f;
            gull.transform.localScale = Vector3.one * scale;

            Color bodyCol = isRainbow ? new Color(1f, 0.35f, 0.85f) : new Color(0.95f, 0.96f, 0.98f);
            Color wingCol = isRainbow ? new Color(0.35f, 0.95f, 1f) : new Color(0.82f, 0.86f, 0.92f);
            Color beakCol = new Color(1f, 0.68f, 0.12f);

            Shader spriteShader = Shader.Find("Sprites/Default");
            // Builds one child primitive in the gull's local space, removes its own collider and
            // gives it a fresh material in the given colour.
            Action<string, PrimitiveType, Vector3, Vector3, Vector3, Color> createPart = (nm, pt, lp, lr, ls, c) => {
                GameObject p = GameObject.CreatePrimitive(pt);
                p.name = nm;
                p.transform.SetParent(gull.transform, false);
                p.transform.localPosition = lp;
                p.transform.localRotation = Quaternion.Euler(lr);
                p.transform.localScale = ls;
                Collider c2 = p.GetComponent<Collider>();
                if (c2 != null) UnityEngine.Object.Destroy(c2);
                Renderer r = p.GetComponent<Renderer>();
                if (r != null)
                {
                    if (spriteShader != null)
                        r.material = new Material(spriteShader);
                    // When the sprite shader is missing, the renderer keeps its default material
                    // and only its colour is set.
                    r.material.color = c;
                }
            };

            // Plump midsection/body
            createPart("GullBody", PrimitiveType.Cube, Vector3.zero, Vector3.zero, new Vector3(0.45f, 0.35f, 0.95f), bodyCol);
            // Head and beak
            createPart("GullHead", PrimitiveType.Cube, new Vector3(0f, 0.14f, 0.50f), Vector3.zero, new Vector3(0.30f, 0.28f, 0.34f), bodyCol);
            // Tilted 12° about x so the beak points slightly down.
            createPart("GullBeak", PrimitiveType.Cube, new Vector3(0f, 0.10f, 0.74f), new Vector3(12f, 0f, 0f), new Vector3(0.10f, 0.08f, 0.24f), beakCol);
            // Wings (spread out left and right)
            createPart("GullWingL", PrimitiveType.Cube, new Vector3(-0.75f, 0.08f, 0.05f), new Vector3(0f, 0f, -12f), new Vector3(1.15f, 0.07f, 0.42f), wingCol);
            // Wings mirror each other at ±0.75 m with an opposite 12° roll.
            createPart("GullWingR", PrimitiveType.Cube, new Vector3(0.75f, 0.08f, 0.05f), new Vector3(0f, 0f, 12f), new Vector3(1.15f, 0.07f, 0.42f), wingCol);
            // Tail
            createPart("GullTail", PrimitiveType.Cube, new Vector3(0f, 0.06f, -0.58f), new Vector3(10f, 0f, 0f), new Vector3(0.36f, 0.06f, 0.32f), wingCol);

            // If carrying a dead fish, programmatically build a clearly visible dead fish carried underneath
            if (hasDeadFish)
            {
                // The carried fish is cyan on a rainbow gull and blue-grey otherwise.
                Color fishBodyCol = isRainbow ? new Color(0.15f, 1f, 0.9f) : new Color(0.48f, 0.68f, 0.85f);
                // Fish belly/torso hanging below the gull claws
                createPart("CarriedDeadFish", PrimitiveType.Cube, new Vector3(0f, -0.34f, 0.08f), new Vector3(0f, 0f, 90f), new Vector3(0.16f, 0.52f, 0.24f), fishBodyCol);
                // Fish tail/fin flapping vertically
                createPart("CarriedFishTail", PrimitiveType.Cube, new Vector3(0f, -0.34f, -0.24f), new Vector3(0f, 0f, 90f), new Vector3(0.10f, 0.20f, 0.22f), fishBodyCol * 0.85f);
            }

            // One box on the root replaces the removed part colliders; it is in local units, so a
            // rainbow gull's box is 1.35 times larger.
            BoxCollider gCol = gull.AddComponent<BoxCollider>();
            gCol.size = new Vector3(1.8f, 0.9f, 1.4f);

            return gull;
        }

        private void TriggerSeagullSwarm()
        {
            EndWorldEvent();

            // Clear placement preview
            if (cobblePreviewObj != null)
            {
                UnityEngine.Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            // Placement preview and its timer are reset as in the bloom trigger.
            cobblePlaceTimer = -1f;

            lastWorldEventType = 1;
            isSeagullSwarmActive = true;
            swarmDripFishDropped = false;
            activeWorldEventTimer = 180f; // 3 minutes duration

            // Centres the swarm on the host position when one is synced, else on the local player.
            Vector3 truePlayerPos = mpSyncedEventPos.HasValue ? mpSyncedEventPos.Value : GetTruePlayerWorldPos();

            // Use the slider value for count (capped at 45), minimum 15 seagulls in a swarm
            int swarmCount = (mpSyncedEventSharedCount > 0) ? Mathf.Clamp(mpSyncedEventSharedCount & 0xFF, 15, 45) : Mathf.Clamp(Mathf.RoundToInt(debugSliderSwarmCount), 15, 45);
            // Decodes the packed count: 1822 gives 1822 & 0xFF = 30 gulls and (1822 >> 8) & 0xFF =
            // 7 as the drip-gull index, clamped to 0–29.
            int dripGullIndex = (mpSyncedEventSharedCount > 0) ? Mathf.Clamp((mpSyncedEventSharedCount >> 8) & 0xFF, 0, swarmCount - 1) : UnityEngine.Random.Range(0, swarmCount);

            // Broadcast synced event
            BroadcastWorldEventState(2, truePlayerPos, (swarmCount & 0xFF) | ((dripGullIndex & 0xFF) << 8));

            // Gulls are spread evenly around the circle; radius and height vary by index.
            for (int i = 0; i < swarmCount; i++)
            {
                float baseOrbitAngle = ((float)i / (float)swarmCount) * Mathf.PI * 2f;
                // Radius 9.5–19.5 m and height 8.5–14.5 m; for i = 3: 9.5 + 21 % 11 = 19.5 m
                // radius and 8.5 + 15 % 7 = 9.5 m height.
                float orbitRadius = 9.5f + ((i * 7) % 11);
                float orbitHeight = 8.5f + ((i * 5) % 7);
                bool isDripGull = (i == dripGullIndex);
                Vector3 startPos = new Vector3(
                    truePlayerPos.x + Mathf.Cos(baseOrbitAngle) * orbitRadius,
                    truePlayerPos.y + orbitHeight,
                    truePlayerPos.z + Mathf.Sin(baseOrbitAngle) * orbitRadius
                );

                Bird bComp = null;
                // The drip gull is built as the rainbow gull, and every gull carries a fish model.
                GameObject birdObj = BuildProceduralSwarmGull(startPos, isDripGull, true);
                if (isDripGull)
                {
                    // Overrides the 1.35 rainbow scale, so the drip gull ends up smaller than the
                    // others.
                    birdObj.transform.localScale = Vector3.one * 0.72f;
                }

                // Speed 0.58–0.94 with alternating direction; i = 3 gives 0.58 + 4 × 0.09 = 0.94,
                // negated because i is odd.
                float orbitSpeed = (0.58f + ((i * 3) % 5) * 0.09f) * (i % 2 == 0 ? 1f : -1f);
                bool entryIsDripCarry = isDripGull;
                if (entryIsDripCarry) orbitSpeed *= 3f; // drip gull swoops faster

                // Orbit angle, radius, speed and height are stored per gull; nothing in this
                // method moves the birds.
                swarmGulls.Add(new SwarmGullEntry
                {
                    BirdComp = bComp,
                    RootObj = birdObj,
                    CarriedFish = null,
                    IsDripCarry = entryIsDripCarry,
                    OrbitAngle = baseOrbitAngle,
                    OrbitRadius = orbitRadius,
                    OrbitSpeed = orbitSpeed,
                    FlyHeight = orbitHeight,
                    FlyingAway = false
                });
            }

            // The count shown is the clamped swarm size.
            ShowNotification(string.Format("SEAGULL SWARM! ({0} Seagulls + 3x Rainbow Drip-Gull overhead — 3:00!)", swarmCount));
        }

        private void TriggerFishFrenzy()
        {
            EndWorldEvent();

            if (cobblePreviewObj != null)
            {
                UnityEngine.Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            // Placement preview and its timer are reset as in the other triggers.
            cobblePlaceTimer = -1f;

            lastWorldEventType = 2;
            isFishFrenzyActive = true;
            activeWorldEventTimer = 150f;

            Vector3 truePlayerPos = mpSyncedEventPos.HasValue ? mpSyncedEventPos.Value : GetTruePlayerWorldPos();

            // Broadcast synced event
            BroadcastWorldEventState(3, truePlayerPos, 0);

            // Resets kill count, pending spawns and the spawn pool so a new frenzy starts from an
            // empty wave.
            frenzyFishList.Clear();
            frenzyFishKilledCount = 0;
            frenzyPendingSpawns = 0;
            frenzySpawnPool.Clear();

            Vector3 trueForward = GetTruePlayerForward();
            trueForward.y = 0f;
            if (trueForward.sqrMagnitude < 0.01f) trueForward = Vector3.forward;
            trueForward.Normalize();
            // Heading in radians from Atan2(z, x), matching how SpawnOneFrenzyFish turns yaw back
            // into x and z with Cos and Sin.
            float pickYaw = Mathf.Atan2(trueForward.z, trueForward.x);

            // Grows one fish per 45 s of run time from 8, capped at 24; 300 s gives 8 + 6 = 14.
            int fishCount = Mathf.Clamp(8 + Mathf.FloorToInt(inGameRunTime / 45f), 8, 24);
            // The default slider value of 30 is above 8, so the wave is 30 unless the slider is
            // lowered to 8 or less.
            int waveTotal = (debugSliderFrenzyCount > 8f)
                ? Mathf.Clamp(Mathf.RoundToInt(debugSliderFrenzyCount), 8, 40)
                : fishCount;

            // Candidates are gathered in falling order of preference and each later pass runs only
            // if the earlier ones found none.
            List<Fish> candidates = new List<Fish>();
            try
            {
                // Attacking fish prefabs that are not placed in any scene
                foreach (AttackingFish af in Resources.FindObjectsOfTypeAll<AttackingFish>())
                {
                    if (af == null) continue;
                    Scene s = af.gameObject.scene;
                    // A valid scene means a live instance, so only prefab or asset copies are
                    // kept.
                    if (s.IsValid()) continue; // skip instances already living in a scene
                    if (af.BossType != BossType.None) continue;
                    if (!candidates.Contains(af)) candidates.Add(af);
                }

                if (candidates.Count == 0)
                {
                    Fishable[] fishables = UnityEngine.Object.FindObjectsOfType<Fishable>();
                    // Reads the private item each fishing spot would spawn, keeping non-boss fish
                    // worth 1–60.
                    FieldInfo fi = typeof(Fishable).GetField("_itemToSpawn", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    for (int i = 0; i < fishables.Length; i++)
                    {
                        Item it = (fi != null) ? fi.GetValue(fishables[i]) as Item : null;
                        Fish f = it as Fish;
                        if (f != null && f.BossType == BossType.None && f.DefaultWorth > 0 && f.DefaultWorth <= 60 && !candidates.Contains(f))
                            candidates.Add(f);
                    }
                }
            }
            catch { }

            if (candidates.Count == 0)
            {
                foreach (Fish f in Resources.FindObjectsOfTypeAll<Fish>())
                {
                    if (f == null) continue;
                    Scene s = f.gameObject.scene;
                    if (s.IsValid()) continue;
                    if (f.BossType != BossType.None) continue;
                    if (f.DefaultWorth <= 0 || f.DefaultWorth > 60) continue;
                    candidates.Add(f);
                }
            }

            // Last pass drops the worth limit and keeps any non-boss fish asset outside a scene.
            if (candidates.Count == 0)
            {
                foreach (Fish f in Resources.FindObjectsOfTypeAll<Fish>())
                {
                    if (f == null) continue;
                    Scene s = f.gameObject.scene;
                    if (!s.IsValid() && f.BossType == BossType.None)
                        candidates.Add(f);
                }
            }

            // Cheapest fish first.
            candidates.Sort(delegate(Fish a, Fish b) { return a.DefaultWorth.CompareTo(b.DefaultWorth); });

            // This always works out to the candidate count, with a floor of 1, so the pool loop
            // below copies every candidate.
            int poolSize = Mathf.Max(1, Mathf.Min(candidates.Count, Mathf.Max(4, candidates.Count)));

            frenzyWaterY = 0f;
            try { frenzyWaterY = WaterManager.WaterHeight; } catch { }

            float openWaterYaw = pickYaw;
            float openWaterDist = 18f;
            // Distances 14, 20, … 56 m; if none is clear, the spot defaults to 18 m along the
            // player's heading.
            for (float dist = 14f; dist <= 56f; dist += 6f)
            {
                bool found = false;
                for (int attempt = 0; attempt < 16; attempt++)
                {
                    // 0.3926991 rad is 22.5°, giving the same alternating fan as the bloom search:
                    // 0, +22.5°, −22.5°, +45° … up to +180°.
                    float yaw = pickYaw + ((attempt % 2 == 1) ? 1f : -1f) * ((attempt + 1) / 2) * 0.3926991f;
                    Vector3 dir = new Vector3(Mathf.Cos(yaw), 0f, Mathf.Sin(yaw));
                    Vector3 candidate = truePlayerPos + dir * dist;
                    candidate.y = frenzyWaterY;

                    bool hasTerrain = false;
                    // Probes only the candidate point, from 40 m above the water down to 0.8 m
                    // below it.
                    RaycastHit[] hits = Physics.RaycastAll(
                        new Vector3(candidate.x, frenzyWaterY + 40f, candidate.z),
                        Vector3.down, 40.8f, ~0, QueryTriggerInteraction.Ignore);
                    for (int hi = 0; hi < hits.Length; hi++)
                    {
                        Collider col = hits[hi].collider;
                        if (col == null) continue;
                        if (col.GetComponentInParent<Player>() != null || col.GetComponentInParent<Boat>() != null) continue;
                        string n = col.gameObject.name.ToLower();
                        if (n.Contains("water") || n.Contains("ocean") || n.Contains("bloom") || n.Contains("seagull")) continue;
                        // Land counts when a hit sits no more than 0.5 m under the surface.
                        if (hits[hi].point.y >= frenzyWaterY - 0.5f)
                        {
                            hasTerrain = true;
                            break;
                        }
                    }
                    if (!hasTerrain)
                    {
                        openWaterYaw = yaw;
                        openWaterDist = dist;
                        found = true;
                        break;
                    }
                }
                if (found) break;
            }

            frenzySpawnCenter = truePlayerPos;
            frenzyOpenWaterYaw = openWaterYaw;
            frenzyOpenWaterDist = openWaterDist;
            frenzySpawnPool.Clear();
            for (int i = 0; i < poolSize && i < candidates.Count; i++)
                frenzySpawnPool.Add(candidates[i]);

            // Stock the open water so players see the swarm gathering before charging
            if (!IsMultiplayerClientOnly() && ItemManager.Instance != null && frenzySpawnPool.Count > 0)
            {
                // Up to four fish appear at once; the rest of the wave is stored as pending with a
                // 0.08 s timer.
                int opening = Mathf.Min(4, waveTotal);
                for (int i = 0; i < opening; i++)
                    SpawnOneFrenzyFish();

                frenzyPendingSpawns = Mathf.Max(0, waveTotal - opening);
                frenzySpawnTimer = 0.08f;
            }
            else
            {
                frenzyPendingSpawns = 0;
            }

            ShowNotification(string.Format("WORLD EVENT: FISH FRENZY! ({0} Fish charging — Kill all for a Card Pack!)", waveTotal));
        }

        private void SpawnOneFrenzyFish()
        {
            // Does nothing without an item manager or a filled pool, so it must run after
            // TriggerFishFrenzy has set the pool and anchor.
            if (ItemManager.Instance == null || frenzySpawnPool.Count == 0) return;

            Fish baseFish = frenzySpawnPool[UnityEngine.Random.Range(0, frenzySpawnPool.Count)];
            // Default spot is the open-water anchor, used when all five probes find land.
            Vector3 wideSpawn = new Vector3(
                frenzySpawnCenter.x + Mathf.Cos(frenzyOpenWaterYaw) * frenzyOpenWaterDist,
                frenzyWaterY + 0.25f,
                frenzySpawnCenter.z + Mathf.Sin(frenzyOpenWaterYaw) * frenzyOpenWaterDist);
            // Each retry widens the range by 2.5 m; yaw varies within ±0.85 rad and distance from
            // −2 to +14 m of the anchor.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                float yaw = frenzyOpenWaterYaw + UnityEngine.Random.Range(-0.85f, 0.85f);
                float dist = frenzyOpenWaterDist + UnityEngine.Random.Range(-2f, 14f) + attempt * 2.5f;
                Vector3 candidate = new Vector3(
                    frenzySpawnCenter.x + Mathf.Cos(yaw) * dist,
                    frenzyWaterY,
                    frenzySpawnCenter.z + Mathf.Sin(yaw) * dist);
                bool hasTerrain = false;
                // Same downward probe as the trigger's search, using the shared buffer.
                int hc = Physics.RaycastNonAlloc(
                    new Vector3(candidate.x, frenzyWaterY + 40f, candidate.z),
                    Vector3.down, frenzyRaycastBuf, 40.8f, ~0, QueryTriggerInteraction.Ignore);
                for (int hi = 0; hi < hc; hi++)
                {
                    Collider col = frenzyRaycastBuf[hi].collider;
                    if (col == null) continue;
                    if (col.GetComponentInParent<Player>() != null || col.GetComponentInParent<Boat>() != null) continue;
                    string n = col.gameObject.name.ToLower();
                    if (n.Contains("water") || n.Contains("ocean") || n.Contains("bloom") || n.Contains("seagull")) continue;
                    if (frenzyRaycastBuf[hi].point.y >= frenzyWaterY - 0.5f)
                    {
                        hasTerrain = true;
                        break;
                    }
                }
                if (!hasTerrain)
                {
                    wideSpawn = candidate;
                    break;
                }
            }

            try
            {
                // Snaps to the local wave height, falling back to the flat level if WaterManager
                // throws.
                wideSpawn.y = WaterManager.GetWaterHeight(wideSpawn) + 0.25f;
            }
            catch
            {
                wideSpawn.y = frenzyWaterY + 0.25f;
            }

            try
            {
                Item spawned = ItemManager.Instance.SpawnNewItem(
                    baseFish, wideSpawn,
                    Quaternion.LookRotation((frenzySpawnCenter - wideSpawn).normalized));
                if (spawned != null)
                {
                    RunningFish rf = spawned.GetComponent<RunningFish>();
                    // RunningFish is turned off on the spawned fish.
                    if (rf != null) rf.enabled = false;
                }

                // Fish spawned programmatically do not register in Player "nearby fish/creatures"
                // huntable lists until something triggers CreaturesManager — force combat readiness.
                Creature seeker = spawned as Creature;
                if (seeker != null)
                {
                    try
                    {
                        // Health drops to a third of max, at least 10: MaxHp 100 gives 33, MaxHp
                        // 20 gives round(6.6) = 7, raised to 10.
                        int aggroHp = Mathf.Max(15, seeker.MaxHp);
                        int woundedHp = Mathf.Max(10, Mathf.RoundToInt(aggroHp * 0.33f));
                        // Hp is written through its property setter and the _localHp field, so
                        // both copies hold the lowered value.
                        MethodInfo setHp = typeof(Creature).GetMethod("set_Hp", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (setHp != null)
                            setHp.Invoke(seeker, new object[] { woundedHp });

                        // Marks the fish alive and not pick-up-able before it is added as a live
                        // creature.
                        Refl.SetBool(seeker, "_localIsDead", false);
                        Refl.SetBool(seeker, "_canPickUp", false);

                        FieldInfo localHp = Refl.GetField(typeof(Creature), "_localHp");
                        if (localHp != null)
                            Refl.SetInt(seeker, localHp, woundedHp);

                        if (CreatureManager.Instance != null)
                            CreatureManager.Instance.AddAliveCreature(seeker);
                    }
                    catch { }

                    // Full aggro: they chase immediately, close to 33% HP, one lucky hit is fatal
                    AttackingFish af = seeker as AttackingFish;
                    if (af != null && Player.LocalPlayer != null)
                    {
                        // Points the fish straight at the local player.
                        FieldInfo targetField = typeof(AttackingFish).GetField("_target",
                            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (targetField != null)
                            targetField.SetValue(af, Player.LocalPlayer);
                    }

                    // Only spawned items that are Creatures are tracked for the kill count; a
                    // thrown exception leaves nothing added.
                    frenzyFishList.Add(seeker);
                }
            }
            catch
            {
            }
        }
    }
}

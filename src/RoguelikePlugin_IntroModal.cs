/*
 * Builds and animates a title-screen scene with a pirate ship, bullet tracers and two kinds of
 * comets, and parses the embedded changelog for the intro modal. UpdateTitleScreenDiorama takes a
 * time step and keeps every spawned object, timer and cached value in the static fields below, so
 * each call continues what the previous call left. When the gameplay scene is active it hands over
 * to CleanupTitleScreenDiorama and returns. Otherwise it finds a perspective camera and a nearby
 * boat, keeps the ship beside that boat firing tracers (or sweeps it in front of the camera), and
 * spawns camera-parented comets. GetParsedChangelogEntries reads the markdown resource once,
 * passing each bullet through FormatChangelogRichText to produce TMP rich text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BepInEx.BaseUnityPlugin
    {
    /// <summary>
    /// The spawned ship, null until the first spawn succeeds; while it exists, later calls only
    /// move it.
    /// </summary>
    private static GameObject titlePirateShip;
    /// <summary>
    /// Transform of the chosen boat; the renderer scan runs only while this is null.
    /// </summary>
    private static Transform titleBoatTr;
    /// <summary>
    /// Boat position from the previous call, used to derive per-call movement; it is meaningful
    /// only once titleHasBoatPos is true.
    /// </summary>
    private static Vector3 titleBoatLastPos;
    /// <summary>
    /// Smoothed horizontal heading of the boat, which the ship copies for its placement and
    /// rotation.
    /// </summary>
    private static Vector3 titleBoatMoveDir;
    private static bool titleHasBoatPos;
    /// <summary>
    /// Countdown in seconds to the next tracer shot.
    /// </summary>
    private static float titlePirateShootTimer;
    /// <summary>
    /// Estimated water height, taken as the bottom of the boat's bounds plus 0.15; it stays 0 if no
    /// boat is ever found.
    /// </summary>
    private static float titleBoatOceanY;
    /// <summary>
    /// Phase in radians of the sideways sweep used when no boat is known; it grows by 0.22 per
    /// second.
    /// </summary>
    private static float titleShipAngle;
    /// <summary>
    /// Countdown in seconds to the next small comet spawn attempt.
    /// </summary>
    private static float titleCometTimer;
    /// <summary>
    /// Seconds into the current 5.5 second hero comet pass.
    /// </summary>
    private static float titleHeroElapsed;
    private static GameObject titleHeroComet;
    /// <summary>
    /// Roots of live small comets; Unity reports destroyed objects as null, and those entries are
    /// pruned before the 16-comet cap is checked.
    /// </summary>
    private static readonly List<GameObject> titleComets = new List<GameObject>();
    /// <summary>
    /// One-shot flag shared by the spawn log and the pirate-ship error log, so only the first of
    /// either message is ever written.
    /// </summary>
    private static bool titleDioramaLogged;
    /// <summary>
    /// Makes the environment changes run only once, on the first call that has a usable camera
    /// outside gameplay.
    /// </summary>
    private static bool titleEnvApplied;
    /// <summary>
    /// Single material shared by every tracer through sharedMaterial, created on the first shot.
    /// </summary>
    private static Material titleTracerMat;
    /// <summary>
    /// Parsed changelog cache; null until the first GetParsedChangelogEntries call.
    /// </summary>
    private static List<ChangelogVersionEntry> parsedChangelogEntries;

    /// <summary>
    /// Advances the diorama by dt seconds. The ship and comet sections each have their own try, so
    /// a failure in one does not stop the other, and an outer empty catch swallows anything else,
    /// including errors from the environment calls.
    /// </summary>
    private static void UpdateTitleScreenDiorama(float dt)
    {
        try {
            // Refresh title menu button positions to fit narrower sidebar
            RefreshTitleMenuAnchors();

            // A perspective camera is needed: if Camera.main is missing or orthographic, the first
            // active, enabled, non-orthographic camera in allCameras is used instead.
            Camera cam = Camera.main;
            if (cam == null || cam.orthographic)
            {
                cam = null;
                foreach (Camera c in UnityEngine.Camera.allCameras) {
                    if (c != null && c.isActiveAndEnabled && !c.orthographic) { cam = c; break; }
                }
            }

            // The gameplay check runs before the camera check, so cleanup still happens on frames
            // where no perspective camera exists.
            bool inGameplay = IsInGameplayScene();

            if (inGameplay)
            {
                CleanupTitleScreenDiorama();
                return;
            }

            // Without a perspective camera nothing else is built or moved this call.
            if (cam == null) return;

            if (!titleEnvApplied)
            {
                // The flag is set before the three calls, so if one of them throws, the
                // environment setup is not tried again.
                titleEnvApplied = true;
                EnsureSavedEnvironment();
                DimVanillaSceneClouds(true);
                ApplyStormEnvironment(0.88f, 0.00f);
            }

            // Camera forward flattened onto the ground plane; when the camera looks almost
            // straight up or down the length is near zero, so world forward is used. Cross(up,
            // forward) gives the right-hand direction, e.g. forward (0,0,1) gives right (1,0,0).
            Vector3 camFwd = new Vector3(cam.transform.forward.x, 0f, cam.transform.forward.z);
            if (camFwd.sqrMagnitude < 0.001f) camFwd = Vector3.forward;
            camFwd.Normalize();
            Vector3 camRight = Vector3.Cross(Vector3.up, camFwd).normalized;

            try
            {
                // Boat search: every active MeshRenderer not named with "Reelbound" is a candidate
                // if its name contains "boat" or "hull", or if its bounds fit a boat-sized box; of
                // those, the nearest one between 3 and 80 units away and in front of the camera
                // wins.
                if (titleBoatTr == null)
                {
                    MeshRenderer[] allM = UnityEngine.Object.FindObjectsOfType<MeshRenderer>();
                    float bestDist = float.MaxValue;
                    for (int i = 0; i < allM.Length; i++)
                    {
                        MeshRenderer r = allM[i];
                        if (r == null || !r.gameObject.activeInHierarchy) continue;
                        string n = r.gameObject.name;
                        if (n.Contains("Reelbound")) continue;

                        string ln = n.ToLower();
                        Vector3 sz = r.bounds.size;
                        // Size rule example: bounds of 4 x 2 x 6 pass (x and z between 1.5 and 18,
                        // y under 10); a 20 x 1 x 20 slab does not.
                        bool isBoat = ln.Contains("boat") || ln.Contains("hull") || (sz.x > 1.5f && sz.x < 18f && sz.z > 1.5f && sz.z < 18f && sz.y < 10f);
                        if (!isBoat) continue;

                        float d = Vector3.Distance(cam.transform.position, r.bounds.center);
                        if (d <= 3f || d >= 80f) continue;

                        // Require the boat to be in front of the camera (in the player's view).
                        if (Vector3.Dot(cam.transform.forward, (r.bounds.center - cam.transform.position).normalized) <= 0.25f) continue;

                        // The dot product threshold of 0.25 keeps only targets within about 75
                        // degrees of the camera's view direction.
                        if (d < bestDist)
                        {
                            bestDist = d;
                            titleBoatTr = r.transform;
                            // The water height is fixed from whichever renderer is chosen, so it
                            // is not updated if the boat later rises or sinks.
                            titleBoatOceanY = r.bounds.min.y + 0.15f;
                        }
                    }
                }

                // Spawn happens once; if it throws partway, the outer catch logs it and the next
                // call retries only if titlePirateShip is still null.
                if (titlePirateShip == null)
                {
                    Vector3 spawnPos;
                    if (titleBoatTr != null)
                    {
                        // Start position is 7.5 units behind and 6.5 to the right on the boat's
                        // own axes, at water height; without a boat it is 24 ahead and 8 to the
                        // right of the camera at y = 0.
                        Vector3 startBackOff = titleBoatTr.forward * 7.5f;
                        Vector3 startRightOff = titleBoatTr.right * 6.5f;
                        spawnPos = titleBoatTr.position - startBackOff + startRightOff;
                        spawnPos.y = titleBoatOceanY;
                    }
                    else
                    {
                        spawnPos = cam.transform.position + camFwd * 24f + camRight * 8f;
                        spawnPos.y = 0f;
                    }

                    titlePirateShip = BuildPirateShip(spawnPos);
                    titlePirateShip.transform.localScale = Vector3.one * 1.15f;

                    // The ship takes the boat's layer so a camera whose culling mask shows the
                    // boat also shows the ship; layer 0 is used when no boat was found.
                    int targetLayer = titleBoatTr != null ? titleBoatTr.gameObject.layer : 0;
                    SetLayerRecursive(titlePirateShip, targetLayer);

                    // The ship's controller and all of its colliders are destroyed so nothing
                    // drives the ship except the placement code below.
                    PirateShipController psc = titlePirateShip.GetComponent<PirateShipController>();
                    if (psc != null)
                    {
                        UnityEngine.Object.Destroy(psc);
                    }

                    Collider[] psCols = titlePirateShip.GetComponentsInChildren<Collider>(true);
                    for (int i = 0; i < psCols.Length; i++)
                    {
                        if (psCols[i] != null) UnityEngine.Object.Destroy(psCols[i]);
                    }

                    // Roles and offsets are paired by index; the loop below runs exactly five
                    // times, so both arrays must keep five entries.
                    PirateRole[] roles = new PirateRole[]
                    {
                        PirateRole.BurstRifle,
                        PirateRole.BurstRifle,
                        PirateRole.Pistol,
                        PirateRole.WildAK47,
                        PirateRole.Driver
                    };
                    Vector3[] posOffsets = new Vector3[]
                    {
                        new Vector3(-0.78f, 0.56f, 1.85f),
                        new Vector3(0.78f, 0.56f, 1.05f),
                        new Vector3(-0.78f, 0.56f, -0.35f),
                        new Vector3(0.78f, 0.56f, -1.05f),
                        new Vector3(0f, 0.96f, -3.15f)
                    };

                    // Each crew model is built as a child of the ship and placed at its deck
                    // offset, then its colliders, its ReelboundTargetable and the PirateCrewMember
                    // component itself are destroyed, leaving only the visible model.
                    for (int ci = 0; ci < 5; ci++)
                    {
                        PirateCrewMember newMem;
                        BuildPirateCrewMemberModel(titlePirateShip.transform, roles[ci], ci, out newMem);
                        newMem.transform.localPosition = posOffsets[ci];

                        Collider[] mCols = newMem.GetComponentsInChildren<Collider>(true);
                        for (int j = 0; j < mCols.Length; j++)
                        {
                            if (mCols[j] != null) UnityEngine.Object.Destroy(mCols[j]);
                        }

                        ReelboundTargetable mTargetable = newMem.GetComponent<ReelboundTargetable>();
                        if (mTargetable != null) UnityEngine.Object.Destroy(mTargetable);

                        UnityEngine.Object.Destroy(newMem);
                    }

                    if (!titleDioramaLogged)
                    {
                        titleDioramaLogged = true;
                        // Writes a single diagnostic line with camera, boat and spawn details,
                        // guarded by titleDioramaLogged.
                        if (mpInstance != null)
                            mpInstance.Logger.LogInfo("[TitleDiorama] Spawned! cam=" + cam.name + " fov=" + cam.fieldOfView + " far=" + cam.farClipPlane + " mask=" + cam.cullingMask + " boat=" + (titleBoatTr != null ? titleBoatTr.name : "null") + " layer=" + (titleBoatTr != null ? titleBoatTr.gameObject.layer : -1) + " shipPos=" + spawnPos);
                    }
                }

                if (titlePirateShip != null)
                {
                    // Follow mode: the boat is sampled live on every call, and the ship is placed
                    // relative to the current boat position rather than to a recorded path.
                    if (titleBoatTr != null)
                    {
                        // LIVE FOLLOWING: No history recording or delay! 
                        // We calculate velocity directly from the real-time boat transform every frame for perfect synchronization.
                        Vector3 rawBoatPos = titleBoatTr.position;
                        if (titleHasBoatPos)
                        {
                            // Movement is measured per call and only counts if it exceeds 0.02
                            // units horizontally (0.0004 squared). The heading then turns toward
                            // it by dt * 6, e.g. dt = 0.016 turns it about 9.6 percent of the way.
                            Vector3 rawVelocity = rawBoatPos - titleBoatLastPos;
                            rawVelocity.y = 0f;
                            if (rawVelocity.sqrMagnitude > 0.0004f)
                            {
                                Vector3 currentMoveDir = rawVelocity.normalized;
                                if (titleBoatMoveDir.sqrMagnitude > 0.01f)
                                    titleBoatMoveDir = Vector3.Slerp(titleBoatMoveDir, currentMoveDir, Mathf.Clamp01(dt * 6f));
                                else
                                    titleBoatMoveDir = currentMoveDir;
                            }
                        }
                        else
                        {
                            // The first sample has no previous position, so the heading is seeded
                            // with the flat camera forward.
                            titleHasBoatPos = true;
                            titleBoatMoveDir = camFwd;
                        }
                        titleBoatLastPos = rawBoatPos;

                        Vector3 forward = titleBoatMoveDir.sqrMagnitude > 0.01f ? titleBoatMoveDir.normalized : camFwd;
                        // Placement: 4.5 units behind along the heading and 4.8 units along camera
                        // right (not the boat's right), with height at water level + 1.35, bobbing
                        // by ±0.1.
                        Vector3 pirateOff = titleBoatTr.position;
                        
                        // Gently cruising alongside the boat on its stern quarter (just -4.5m back, 4.8m right)
                        Vector3 backOff = -forward * 4.5f;
                        Vector3 rightOff = camRight * 4.8f;
                        pirateOff += backOff + rightOff;
                        pirateOff.y = titleBoatOceanY + 1.35f + Mathf.Sin(Time.time * 2f) * 0.1f; // Gentle bob, raised above the ocean surface

                        titlePirateShip.transform.position = pirateOff;
                        
                        // Swaying / bobbing animation on the sea
                        float swayZ = Mathf.Sin(Time.time * 2.1f) * 3.5f; // Rocking left-right
                        float dipX = Mathf.Cos(Time.time * 1.6f) * 2.0f;  // Slight nose/stern dip
                        // The ship faces the heading, then gets a pitch of up to ±2 degrees and a
                        // roll of up to ±3.5 degrees from two sine waves of different periods.
                        titlePirateShip.transform.rotation = Quaternion.LookRotation(forward, Vector3.up) * Quaternion.Euler(dipX, 0f, swayZ);

                        // Pirate Shooting animation (Bullet Tracers only)
                        titlePirateShootTimer -= dt;
                        // Each shot resets the timer to 0.28 to 0.65 s, picks a muzzle point at
                        // random height and forward offset on the ship, and picks a target in a
                        // random box around the boat's current position.
                        if (titlePirateShootTimer <= 0f)
                        {
                            // Fire rapid-fire bullets!
                            titlePirateShootTimer = UnityEngine.Random.Range(0.28f, 0.65f);

                            Vector3 muzzlePos = pirateOff + UnityEngine.Vector3.up * UnityEngine.Random.Range(1.4f, 1.9f) + forward * UnityEngine.Random.Range(-1.2f, 1.8f); // Random crew position on the deck
                            
                            // Aim TOWARDS the boat (in the vicinity of the hull, deck, or fishing depot)
                            Vector3 impactPos = rawBoatPos + UnityEngine.Vector3.up * UnityEngine.Random.Range(2.2f, 5.5f) 
                                                          + camRight * UnityEngine.Random.Range(-4.5f, 4.5f) 
                                                          + forward * UnityEngine.Random.Range(-3.5f, 5.5f);
                            
                            Vector3 bulletDir = (impactPos - muzzlePos).normalized;
                            
                            // Spawn a tiny intense glowing custom-colored tracer bolt (2.2 units long, 5.0 cm thick)!
                            GameObject tracer = UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Cube);
                            Collider tracerCol = tracer.GetComponent<Collider>();
                            // The cube's collider is removed so the tracer cannot collide with
                            // anything.
                            if (tracerCol != null) UnityEngine.Object.Destroy(tracerCol);
                            
                            // The tracer starts 1.2 units along its direction from the muzzle and
                            // is stretched to 2.2 units along that direction.
                            tracer.transform.position = muzzlePos + bulletDir * 1.2f;
                            tracer.transform.rotation = Quaternion.LookRotation(bulletDir);
                            tracer.transform.localScale = new UnityEngine.Vector3(0.05f, 0.05f, 2.2f); // Tiny and elongated (5cm wide, 2.2m long)
                            
                            Renderer trRenderer = tracer.GetComponent<Renderer>();
                            if (trRenderer != null)
                            {
                                // If neither the colored shader nor Sprites/Default is available,
                                // the material stays null and the cube keeps its default material.
                                if (titleTracerMat == null)
                                {
                                    Shader trS = RoguelikePlugin.CustomWeaponModels.GetColoredShader() ?? UnityEngine.Shader.Find("Sprites/Default");
                                    if (trS != null)
                                    {
                                        titleTracerMat = new UnityEngine.Material(trS);
                                        Color titleTracerCol = new UnityEngine.Color(1f, 0.86f, 0.3f);
                                        titleTracerMat.color = titleTracerCol;
                                        // The color is set under both _BaseColor and _Color,
                                        // whichever the chosen shader has.
                                        if (titleTracerMat.HasProperty("_BaseColor")) titleTracerMat.SetColor("_BaseColor", titleTracerCol);
                                        if (titleTracerMat.HasProperty("_Color")) titleTracerMat.SetColor("_Color", titleTracerCol);
                                    }
                                }

                                if (titleTracerMat != null)
                                {
                                    trRenderer.sharedMaterial = titleTracerMat;
                                }
                                trRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            }
                            
                            // Assign visibility layer so it renders!
                            SetLayerRecursive(tracer, titleBoatTr.gameObject.layer);

                            // Flight is left to BulletTracerBolt. The Destroy call ends the object
                            // after 0.65 s whatever the bolt does; at 58 units per second that is
                            // about 37.7 units of travel.
                            BulletTracerBolt bolt = tracer.AddComponent<BulletTracerBolt>();
                            bolt.Dir = bulletDir;
                            bolt.Speed = 58f; // High velocity fast projectile
                            bolt.RemainingDist = 32f;

                            UnityEngine.Object.Destroy(tracer, 0.65f);
                        }
                    }
                    else
                    {
                        // Sweep mode with no boat: the ship stays 24 units ahead of the camera and
                        // swings up to 6 units to each side. At 0.22 radians per second, one full
                        // swing takes about 28.6 seconds.
                        titleShipAngle += 0.22f * dt; // Slower, more poised orbit parade
                        Vector3 sweep = cam.transform.position + camFwd * 24f + camRight * (Mathf.Sin(titleShipAngle) * 6f);
                        // Height uses titleBoatOceanY, which is still 0 unless a boat was found on
                        // an earlier call.
                        sweep.y = titleBoatOceanY + Mathf.Sin(Time.time * 1.9f) * 0.14f;
                        titlePirateShip.transform.position = sweep;
                        titlePirateShip.transform.rotation = Quaternion.LookRotation(camFwd, Vector3.up);
                    }
                }
            }
            catch (System.Exception pEx)
            {
                // Only the first error (or the spawn log, if that came first) is logged, so
                // repeated failures stay silent.
                if (!titleDioramaLogged) {
                    titleDioramaLogged = true;
                    if (mpInstance != null) mpInstance.Logger.LogWarning("[TitleDiorama] PirateShip error: " + pEx);
                }
            }

            // Fiery meteor storm: comets spawn every 0.22-0.45s, max 16 active
            try
            {
                // The loop walks backwards so RemoveAt does not skip the entry after a removed
                // one.
                for (int i = titleComets.Count - 1; i >= 0; i--)
                {
                    if (titleComets[i] == null) titleComets.RemoveAt(i);
                }

                titleCometTimer -= dt;
                // When the interval elapses the timer is reset even if the cap of 16 blocks the
                // spawn, so the next attempt waits a full new interval.
                if (titleCometTimer <= 0f)
                {
                    titleCometTimer = UnityEngine.Random.Range(0.22f, 0.45f);
                    if (titleComets.Count < 16)
                    {
                        // Depth in camera space is farClipPlane * 0.55 clamped to 12..24, plus
                        // jitter; e.g. a far plane of 1000 gives 24, then 22.5 to 26 after jitter.
                        float cometDist = Mathf.Clamp(cam.farClipPlane * 0.55f, 12f, 24f) + UnityEngine.Random.Range(-1.5f, 2f);
                        // Coordinates are local to the camera, because the root is parented to it
                        // below.
                        Vector3 spawnPos = new UnityEngine.Vector3(
                            UnityEngine.Random.Range(-4f, 18f), // X: ranges from left (-4) to right (18) for erratic gale-force streaks
                            UnityEngine.Random.Range(6.2f, 9.6f), // Y: heights ranging between 6.2m and 9.6m (higher up)
                            cometDist                             // Z: distance from the camera
                        );

                        // Direction in camera space points left and slightly down, with no depth
                        // component, so each streak crosses the view at a fixed depth.
                        Vector3 locDir = new UnityEngine.Vector3(
                            -UnityEngine.Random.Range(0.82f, 1f), // Always fly left
                            -UnityEngine.Random.Range(0.1f, 0.22f),
                            0f                                    // Locked to camera-local forward plane
                        );
                        locDir = locDir.normalized;

                        // Small comet size (0.24f to 0.42f)
                        float cometSize = UnityEngine.Random.Range(0.24f, 0.42f);

                        GameObject cometRoot = new UnityEngine.GameObject("Reelbound_TitleComet");
                        // With worldPositionStays false, the local position and rotation below are
                        // relative to the camera, and the comet moves with it.
                        cometRoot.transform.SetParent(cam.transform, false);
                        cometRoot.transform.localPosition = spawnPos;
                        cometRoot.transform.localRotation = UnityEngine.Quaternion.LookRotation(locDir);

                        Shader cometS = RoguelikePlugin.CustomWeaponModels.GetColoredShader() ?? UnityEngine.Shader.Find("Sprites/Default");
                        
                        // 1. Glowing Fireball Head (Orange + Glowing Yellow/Gold)
                        GameObject head = UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        // The collider is removed from the sphere head, the same way as for the
                        // tracers.
                        UnityEngine.Object.Destroy(head.GetComponent<Collider>());
                        head.transform.SetParent(cometRoot.transform, false);
                        head.transform.localScale = new UnityEngine.Vector3(cometSize, cometSize * 0.85f, cometSize * 1.25f);
                        Renderer headR = head.GetComponent<Renderer>();
                        if (headR != null && cometS != null)
                        {
                            UnityEngine.Material mHead = new UnityEngine.Material(cometS);
                            // Pick a random blend between Orange and Glowing Yellow/Gold
                            UnityEngine.Color headCol = UnityEngine.Color.Lerp(new UnityEngine.Color(1f, 0.45f, 0.08f), new UnityEngine.Color(1f, 0.85f, 0.35f), UnityEngine.Random.value);
                            mHead.color = headCol;
                            if (mHead.HasProperty("_BaseColor")) mHead.SetColor("_BaseColor", headCol);
                            if (mHead.HasProperty("_Color")) mHead.SetColor("_Color", headCol);
                            // Each comet gets its own material instance here, unlike the shared
                            // tracer material.
                            headR.material = mHead;
                            headR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        }
                        
                        // 2. Vibrant Fiery Trail Line (Orange -> Gold -> Red fading to transparent)
                        LineRenderer trailLr = cometRoot.AddComponent<LineRenderer>();
                        trailLr.useWorldSpace = false;
                        trailLr.positionCount = 2;
                        trailLr.SetPosition(0, UnityEngine.Vector3.zero);
                        trailLr.SetPosition(1, new UnityEngine.Vector3(0f, 0f, -cometSize * 11f));
                        trailLr.startWidth = cometSize * 0.9f;
                        trailLr.endWidth = 0.02f;
                        trailLr.material = new UnityEngine.Material(UnityEngine.Shader.Find("Sprites/Default"));
                        trailLr.startColor = new UnityEngine.Color(1f, 0.65f, 0.14f, 0.94f); // Bright orange-gold
                        trailLr.endColor = new UnityEngine.Color(0.95f, 0.18f, 0.04f, 0f);    // Fading deep red
                        trailLr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                        // Comets use the boat's layer when one is known, otherwise layer 0, so
                        // they match the ship's visibility.
                        int targetLayer = titleBoatTr != null ? titleBoatTr.gameObject.layer : 0;
                        SetLayerRecursive(cometRoot, targetLayer);

                        // MeteorCometMover moves the root along locDir in camera space at 22 to 34
                        // units per second for a lifetime of 1.05.
                        MeteorCometMover mover = cometRoot.AddComponent<MeteorCometMover>();
                        mover.UseLocalSpace = true;
                        mover.Velocity = locDir * UnityEngine.Random.Range(22f, 34f); // Fast enough to sweep streaks across the title text/menu region
                        mover.Lifetime = 1.05f; // Short lifetime for fast streaks
                        mover.CometScale = cometSize;

                        titleComets.Add(cometRoot);
                    }
                }

                // A bigger hero meteor crosses the sky every 5.5 seconds
                titleHeroElapsed += dt;
                // When a 5.5 s pass completes, the timer resets and the old hero comet is
                // destroyed; the null check below rebuilds it in the same call.
                if (titleHeroElapsed >= 5.5f)
                {
                    titleHeroElapsed = 0f;
                    if (titleHeroComet != null)
                    {
                        UnityEngine.Object.Destroy(titleHeroComet);
                        titleHeroComet = null;
                    }
                }

                // Same depth rule as the small comets but with no jitter, so the hero comet
                // crosses at a steady distance.
                float heroDist = Mathf.Clamp(cam.farClipPlane * 0.55f, 12f, 24f);
                // Normalized (-32, -3.2, 0): mostly leftward with a shallow drop; the root is
                // rotated to face it so the trail points back along the path.
                Vector3 heroLocDir = new UnityEngine.Vector3(-32f, -3.2f, 0f).normalized; // Shallow descent angle

                if (titleHeroComet == null)
                {
                    // Built like a small comet but larger: a fixed 0.62 x 0.55 x 0.8 head and a
                    // 6.5 unit trail.
                    titleHeroComet = new UnityEngine.GameObject("Reelbound_TitleHeroComet");
                    titleHeroComet.transform.SetParent(cam.transform, false);
                    titleHeroComet.transform.localRotation = UnityEngine.Quaternion.LookRotation(heroLocDir);

                    Shader heroS = RoguelikePlugin.CustomWeaponModels.GetColoredShader() ?? UnityEngine.Shader.Find("Sprites/Default");
                    GameObject hHead = UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    UnityEngine.Object.Destroy(hHead.GetComponent<Collider>());
                    hHead.transform.SetParent(titleHeroComet.transform, false);
                    hHead.transform.localScale = new UnityEngine.Vector3(0.62f, 0.55f, 0.8f);
                    Renderer hHeadR = hHead.GetComponent<Renderer>();
                    if (hHeadR != null && heroS != null) {
                        UnityEngine.Material mh = new UnityEngine.Material(heroS);
                        UnityEngine.Color hCol = new UnityEngine.Color(1f, 0.52f, 0.12f, 1f);
                        mh.color = hCol;
                        if (mh.HasProperty("_BaseColor")) mh.SetColor("_BaseColor", hCol);
                        if (mh.HasProperty("_Color")) mh.SetColor("_Color", hCol);
                        hHeadR.material = mh;
                        hHeadR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                    
                    // Bigger, blazing glowing fiery trail
                    LineRenderer trailLrH = titleHeroComet.AddComponent<LineRenderer>();
                    trailLrH.useWorldSpace = false;
                    trailLrH.positionCount = 2;
                    trailLrH.SetPosition(0, UnityEngine.Vector3.zero);
                    trailLrH.SetPosition(1, new UnityEngine.Vector3(0f, 0f, -6.5f));
                    trailLrH.startWidth = 0.72f;
                    trailLrH.endWidth = 0.03f;
                    trailLrH.material = new UnityEngine.Material(UnityEngine.Shader.Find("Sprites/Default"));
                    trailLrH.startColor = new UnityEngine.Color(1f, 0.72f, 0.18f, 0.96f);
                    trailLrH.endColor = new UnityEngine.Color(0.95f, 0.14f, 0.02f, 0f);
                    trailLrH.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                    int targetLayer = titleBoatTr != null ? titleBoatTr.gameObject.layer : 0;
                    SetLayerRecursive(titleHeroComet, targetLayer);
                }

                // Scrolling left: start right (X = +16) moving left (X = -16) up close
                float progress = Mathf.Clamp01(titleHeroElapsed / 5.5f);
                // Position is interpolated over the pass, e.g. elapsed 2.75 s gives progress 0.5
                // and a local position of (0, 7.5, heroDist), halfway from (16, 8.8) to (-16,
                // 6.2).
                Vector3 startLocal = new UnityEngine.Vector3(16f, 8.8f, heroDist);
                Vector3 endLocal = new UnityEngine.Vector3(-16f, 6.2f, heroDist);
                titleHeroComet.transform.localPosition = Vector3.Lerp(startLocal, endLocal, progress);
            }
            catch (System.Exception cometEx)
            {
                // Unlike the ship errors, comet errors are logged on every failing call.
                UnityEngine.Debug.LogWarning("[Reelbound] Title Meteor error: " + cometEx);
            }

        } catch { }
    }

        // Converts **bold** runs to bold gold <color> highlights, and `code` spans to sky-blue <color>. Output is TMP rich text.
        private static string FormatChangelogRichText(string raw)
            {
                // Null or empty input gives an empty string; otherwise the text is scanned left to
                // right, character by character.
                if (string.IsNullOrEmpty(raw)) return "";
                StringBuilder sb = new StringBuilder(raw.Length + 32);
                int i = 0;
                while (i < raw.Length)
                {
                    // A bold span needs a closing ** with at least one character between the
                    // markers; e.g. "a **b** c" becomes "a <b><color=#FFE074>b</color></b> c".
                    // "****" or an unclosed ** is copied literally, one character per step.
                    if (i + 1 < raw.Length && raw[i] == '*' && raw[i + 1] == '*')
                    {
                        int end = raw.IndexOf("**", i + 2, StringComparison.Ordinal);
                        if (end > i + 2)
                        {
                            sb.Append("<b><color=#FFE074>");
                            // The inner text is copied verbatim, so backticks inside a bold span
                            // are not converted.
                            sb.Append(raw.Substring(i + 2, end - (i + 2)));
                            sb.Append("</color></b>");
                            i = end + 2;
                            continue;
                        }
                    }
                    // A code span needs a closing backtick with at least one character inside; an
                    // empty pair or a lone backtick falls through and is copied as is.
                    if (raw[i] == '`')
                    {
                        int end = raw.IndexOf('`', i + 1);
                        if (end > i + 1)
                        {
                            sb.Append("<color=#8EE6FF>");
                            sb.Append(raw.Substring(i + 1, end - (i + 1)));
                            sb.Append("</color>");
                            i = end + 1;
                            continue;
                        }
                    }
                    // Every character that does not start a matched span is appended unchanged.
                    sb.Append(raw[i]);
                    i++;
                }
                return sb.ToString();
            }

        // Lazily parses the embedded RB_Changelog.md into structured entries for the intro modal; yields an empty list
        // if the resource can't be read.
        private static List<ChangelogVersionEntry> GetParsedChangelogEntries()
            {
                // The cache is assigned before reading, so if the resource is missing or reading
                // fails, an empty or partly filled list is cached and reading is never tried
                // again.
                if (parsedChangelogEntries != null) return parsedChangelogEntries;
                parsedChangelogEntries = new List<ChangelogVersionEntry>();
                try
                {
                    // The resource is looked up under the exact name RB_Changelog.md; a null
                    // stream leaves the list empty.
                    using (System.IO.Stream st = typeof(RoguelikePlugin).Assembly.GetManifestResourceStream("RB_Changelog.md"))
                    {
                        if (st != null)
                        {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(st, Encoding.UTF8))
                            {
                                ChangelogVersionEntry current = null;
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    // Lines are trimmed before matching, so indented headings and
                                    // bullets are still recognized, and blank lines are skipped.
                                    string t = line.Trim();
                                    if (t.Length == 0) continue;
                                    // A "## " line starts a new entry whose version is the rest of
                                    // the line, e.g. "## 1.2" gives a version of "1.2".
                                    if (t.StartsWith("## "))
                                    {
                                        current = new ChangelogVersionEntry { Version = t.Substring(3).Trim() };
                                        parsedChangelogEntries.Add(current);
                                        continue;
                                    }
                                    // A "- " line adds a formatted bullet to the current entry;
                                    // bullets that come before any heading are dropped.
                                    if (t.StartsWith("- ") && current != null)
                                    {
                                        current.Bullets.Add(FormatChangelogRichText(t.Substring(2).Trim()));
                                        continue;
                                    }
                                    // Any other line continues the last bullet after a space, e.g.
                                    // "- Fixed" followed by "crash" gives "Fixed crash". Lines
                                    // before a version's first bullet, including any "#" title,
                                    // are ignored.
                                    if (current != null && current.Bullets.Count > 0)
                                        current.Bullets[current.Bullets.Count - 1] += " " + FormatChangelogRichText(t);
                                }
                            }
                        }
                    }
                }
                catch { }
                // Returns the same cached list instance on every call.
                return parsedChangelogEntries;
            }
    }
}

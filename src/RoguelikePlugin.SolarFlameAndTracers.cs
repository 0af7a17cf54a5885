/*
 * Leaves a short-lived trail of damaging flame nodes behind the local player while they move fast
 * with the praise-the-gods card, and also builds one-off gun visuals: bullet tracers and ejected
 * shell casings. It also mirrors the custom gun's aim state into PlayerSkills by reflection and
 * looks up a muzzle-flash VFX name once. UpdatePraiseTheGodsFlameTrail samples the player's
 * position and raycasts for ground. Through SpawnSolarFlameNodeAt and CreateSolarFlameVisual it
 * adds nodes to the shared solarFlameNodes list. It then animates, ages and removes those nodes,
 * and lets non-visual ones burn nearby targets. A per-target hit-time table shared by all nodes
 * limits how often any one target is hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using FishNet.Object;
using TMPro;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {


        /// <summary>
        /// Last hit time in Time.time seconds, keyed by Unity instance ID. Creatures, crew and
        /// dummies share this one table, and all nodes share it too, so a target standing inside
        /// several nodes is still hit at most once per 0.38 seconds.
        /// </summary>
        private static readonly Dictionary<int, float> solarFlameLastHitTime = new Dictionary<int, float>();
        /// <summary>
        /// Seconds left before another trail node may spawn. Each spawn resets it to 0.065, which
        /// allows at most about 15 nodes per second (1 / 0.065 ≈ 15.4).
        /// </summary>
        private static float solarFlameSpawnCooldown = 0f;
        /// <summary>
        /// Player position from the previous trail update, in use only once solarFlameHasLastPos is
        /// true.
        /// </summary>
        private static Vector3 solarFlameLastPos;

        /// <summary>
        /// Builds one flame node visual: a flattened ember pool and core on the ground,
        /// plus five flame tongues using the solar flame mesh.
        /// </summary>
        private static GameObject CreateSolarFlameVisual(Vector3 groundPos, out Transform[] outTongues, out Vector3[] outScales, out float[] outPhases)
        {
            // The root sits at the ground point, and every child below is placed in its local
            // space, so scaling the root later shrinks or grows the whole node around that point.
            GameObject root = new GameObject("SolarFlameTrailNode");
            root.transform.position = groundPos;

            // Falls back to the colored shader when Sprites/Default cannot be found.
            Shader colorShader = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();
            Mesh flameRectMesh = GetSolarFlameMesh();

            // Pool: flattened sphere on the ground for spread
            GameObject pool = new GameObject("SolarEmberPool");
            pool.transform.SetParent(root.transform, false);
            pool.transform.localPosition = new Vector3(0f, 0.02f, 0f);
            pool.transform.localScale = new Vector3(0.42f, 0.04f, 0.42f);
            MeshFilter poolMf = pool.AddComponent<MeshFilter>();
            poolMf.sharedMesh = GetPirateHighPolyMesh("sphere");
            Renderer poolR = pool.AddComponent<MeshRenderer>();
            // Each renderer gets its own new Material rather than a shared one, so colors can
            // differ per part.
            Material poolM = new Material(colorShader);
            poolM.color = new Color(0.96f, 0.24f, 0.03f, 0.82f);
            poolR.material = poolM;
            poolR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // Center core: smaller sphere, flattened near ground
            GameObject core = new GameObject("SolarEmberCore");
            core.transform.SetParent(root.transform, false);
            core.transform.localPosition = new Vector3(0f, 0.03f, 0f);
            core.transform.localScale = new Vector3(0.22f, 0.04f, 0.22f);
            MeshFilter coreMf = core.AddComponent<MeshFilter>();
            coreMf.sharedMesh = GetPirateHighPolyMesh("sphere");
            Renderer coreR = core.AddComponent<MeshRenderer>();
            Material coreM = new Material(colorShader);
            coreM.color = new Color(1.0f, 0.72f, 0.14f, 0.92f);
            coreR.material = coreM;
            coreR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            Color[] tongueColors = new Color[]
            {
                new Color(0.98f, 0.22f, 0.03f, 0.9f),
                new Color(1.0f, 0.34f, 0.05f, 0.92f),
                new Color(1.0f, 0.54f, 0.08f, 0.94f),
                new Color(1.0f, 0.72f, 0.14f, 0.95f),
                new Color(1.0f, 0.94f, 0.45f, 0.98f)
            };
            Vector3[] tongueOffsets = new Vector3[]
            {
                new Vector3(-0.09f, 0.02f, -0.06f),
                new Vector3(0.09f, 0.02f, 0.05f),
                new Vector3(-0.04f, 0.02f, 0.08f),
                new Vector3(0.06f, 0.02f, -0.07f),
                new Vector3(0f, 0.03f, 0f)
            };
            // Base scale of each flame tongue.
            Vector3[] tongueScales = new Vector3[]
            {
                new Vector3(0.24f, 0.54f, 0.24f),
                new Vector3(0.22f, 0.62f, 0.22f),
                new Vector3(0.2f, 0.56f, 0.2f),
                new Vector3(0.18f, 0.66f, 0.18f),
                new Vector3(0.15f, 0.48f, 0.15f)
            };

            // These arrays are created fresh on every call, so no two nodes share their scale or
            // phase data.
            outTongues = new Transform[5];
            outScales = tongueScales;
            outPhases = new float[5];

            for (int i = 0; i < 5; i++)
            {
                GameObject tongue = new GameObject("SolarFlameTongue_" + i);
                tongue.transform.SetParent(root.transform, false);
                tongue.transform.localPosition = tongueOffsets[i];
                // This random tilt and yaw is only the starting pose: the trail update rewrites
                // each tongue's localRotation and localScale while the node lives.
                tongue.transform.localRotation = Quaternion.Euler(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-10f, 10f));
                tongue.transform.localScale = tongueScales[i];

                MeshFilter mf = tongue.AddComponent<MeshFilter>();
                mf.sharedMesh = flameRectMesh;

                Renderer r = tongue.AddComponent<MeshRenderer>();
                Material mat = new Material(colorShader);
                mat.color = tongueColors[i];
                r.material = mat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                outTongues[i] = tongue.transform;
                // A random phase in 0..2π for each tongue keeps the tongues of one node, and of
                // different nodes, from flickering in step.
                outPhases[i] = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            }

            return root;
        }

        /// <summary>
        /// Builds the visual and registers it as a node with a 1-second life and a random overall
        /// size of 0.88 to 1.18, then throws two upward embers. A visualOnly node is animated and
        /// aged like any other but never deals damage.
        /// </summary>
        private static void SpawnSolarFlameNodeAt(Vector3 groundPos, bool visualOnly)
        {
            Transform[] tongues;
            Vector3[] tongueScales;
            float[] tonguePhases;

            GameObject nodeObj = CreateSolarFlameVisual(groundPos, out tongues, out tongueScales, out tonguePhases);

            SolarFlameNode node = new SolarFlameNode
            {
                Go = nodeObj,
                Pos = groundPos,
                Life = 1.0f,
                MaxLife = 1.0f,
                BaseScale = UnityEngine.Random.Range(0.88f, 1.18f),
                DamageTimer = 0f,
                VisualOnly = visualOnly,
                Tongues = tongues,
                TongueBaseScales = tongueScales,
                TonguePhases = tonguePhases
            };
            solarFlameNodes.Add(node);

            SpawnFireEmberParticle(groundPos + Vector3.up * 0.14f, new Vector3(UnityEngine.Random.Range(-0.8f, 0.8f), UnityEngine.Random.Range(1.0f, 2.2f), UnityEngine.Random.Range(-0.8f, 0.8f)), 0.09f, 0.42f);
            SpawnFireEmberParticle(groundPos + Vector3.up * 0.1f, new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(1.2f, 2.5f), UnityEngine.Random.Range(-0.6f, 0.6f)), 0.07f, 0.36f);
        }

        /// <summary>
        /// Runs one step of the flame trail for elapsed time dt: it may spawn a node behind the
        /// player, then updates every node in solarFlameNodes. The whole body is inside a try with
        /// an empty catch, so an exception stops this step, including the rest of the node loop.
        /// </summary>
        private void UpdatePraiseTheGodsFlameTrail(float dt)
        {
            if (sunUnlockAnimTimer > 0f)
            {
                // Counts the timer down and clamps it so it never goes below zero.
                sunUnlockAnimTimer = Mathf.Max(0f, sunUnlockAnimTimer - dt);
            }

            try
            {
                if (HasPraiseTheGods && Player.LocalPlayer != null && !IsPlayerDead(Player.LocalPlayer))
                {
                    Vector3 playerPos = GetTruePlayerWorldPos();

                    // On the first sample, the last position is set to the current one so the
                    // first speed reads 0, instead of a jump from a default position.
                    if (!solarFlameHasLastPos)
                    {
                        solarFlameLastPos = playerPos;
                        solarFlameHasLastPos = true;
                    }

                    Vector3 moveDelta = playerPos - solarFlameLastPos;
                    moveDelta.y = 0f;
                    // Horizontal speed only, since the y difference was zeroed. Example: moving
                    // 0.05 units in a dt of 0.016 gives 3.125 units per second, which is above the
                    // 2.2 threshold. The 0.001 floor avoids dividing by zero when dt is 0.
                    float speed = moveDelta.magnitude / Mathf.Max(0.001f, dt);
                    solarFlameLastPos = playerPos;

                    if (solarFlameSpawnCooldown > 0f)
                    {
                        solarFlameSpawnCooldown -= dt;
                    }

                    // Spawn footprint flames while moving fast enough.
                    if (speed > 2.2f && solarFlameSpawnCooldown <= 0f)
                    {
                        solarFlameSpawnCooldown = 0.065f;

                        Vector3 footDir = new Vector3(moveDelta.x, 0f, moveDelta.z);
                        Vector3 forward = footDir.normalized;
                        Vector3 right = new Vector3(-forward.z, 0f, forward.x);
                        // The foot point is 0.35 units behind the player along the movement
                        // direction, shifted sideways by up to 0.16. The right vector is forward
                        // turned 90° in the XZ plane.
                        Vector3 footPos = playerPos - forward * 0.35f + right * UnityEngine.Random.Range(-0.16f, 0.16f);
                        Vector3 rayOrigin = new Vector3(footPos.x, playerPos.y + 1.0f, footPos.z);
                        Vector3 selectedGroundPos = new Vector3(footPos.x, playerPos.y, footPos.z);

                        // Casts from 1 unit above the player's height down 4 units, so it covers
                        // roughly player y+1 to y−3, ignoring trigger colliders.
                        RaycastHit[] hits = Physics.RaycastAll(rayOrigin, Vector3.down, 4.0f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                        float nearestGroundY = -9999f;
                        for (int h = 0; h < hits.Length; h++)
                        {
                            Collider c = hits[h].collider;
                            if (c == null) continue;
                            // Skips surfaces steeper than about 63°, because the normal's y is
                            // below 0.45. It also skips characters and any collider whose name
                            // matches the listed words, so flames don't land on people, foliage,
                            // other flame nodes or boundary walls.
                            if (hits[h].normal.y < 0.45f) continue;
                            if (c.GetComponentInParent<Player>() != null) continue;
                            if (c.GetComponentInParent<Creature>() != null) continue;
                            if (c.GetComponentInParent<PirateCrewMember>() != null) continue;

                            string objName = c.gameObject.name.ToLower();
                            if (objName.Contains("solarflame") || objName.Contains("grass") || objName.Contains("flower") || objName.Contains("barrier") || objName.Contains("boundary")) continue;

                            float y = hits[h].point.y;
                            // Only hits from 0.35 above to 2.4 below the player's height count,
                            // and the highest of them wins. This picks the floor just under the
                            // feet, not a lower level further down.
                            if (y <= selectedGroundPos.y + 0.35f && y >= selectedGroundPos.y - 2.4f)
                            {
                                if (y > nearestGroundY) nearestGroundY = y;
                            }
                        }

                        // nearestGroundY keeps its −9999 sentinel when no hit qualified, and in
                        // that case no node is spawned.
                        if (nearestGroundY > -9000f)
                        {
                            // Lifts the node 0.04 above the surface. The same ground point is then
                            // sent through BroadcastCardFx with a zero vector.
                            selectedGroundPos.y = nearestGroundY + 0.04f;
                            SpawnSolarFlameNodeAt(selectedGroundPos, false);
                            BroadcastCardFx((byte)8, 0, selectedGroundPos, Vector3.zero);
                        }
                    }
                }

                // With no live nodes, the target searches below are skipped entirely.
                if (solarFlameNodes.Count == 0) return;

                // Filled lazily on the first damage tick of this update and then reused by every
                // later node in the same update.
                Creature[] allCreatures = null;
                PirateCrewMember[] crewMembers = null;
                float t = Time.time;
                // Scales a base of 1 by the card multiplier, rounds it, and keeps it at least 1.
                // For example, 2.6 gives 3, and 0.3 rounds to 0 and is raised to 1.
                int igniteAmount = Mathf.Max(1, Mathf.RoundToInt(1 * GetCardEffectMult("praise_the_gods")));

                // Walks the list backwards so RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = solarFlameNodes.Count - 1; i >= 0; i--)
                {
                    SolarFlameNode node = solarFlameNodes[i];
                    if (node == null || node.Go == null)
                    {
                        solarFlameNodes.RemoveAt(i);
                        continue;
                    }

                    node.Life -= dt;
                    if (node.Life <= 0f)
                    {
                        UnityEngine.Object.Destroy(node.Go);
                        solarFlameNodes.RemoveAt(i);
                        continue;
                    }

                    // Grows in over the first 0.08 s and shrinks out over the last 0.28 s, with a
                    // pulse between 0.78 and 1.06. Example: Life 0.14 gives fadeOut 0.5; with
                    // fadeIn 1, BaseScale 1.0 and pulse 0.92 the root scale is 0.46. The pulse
                    // offset uses the list index, which shifts when earlier nodes are removed.
                    float age = node.MaxLife - node.Life;
                    float fadeIn = Mathf.Clamp01(age / 0.08f);
                    float fadeOut = node.Life < 0.28f ? (node.Life / 0.28f) : 1.0f;
                    float pulse = 0.92f + 0.14f * Mathf.Sin(t * 22f + i * 1.7f);
                    node.Go.transform.localScale = Vector3.one * (node.BaseScale * fadeIn * fadeOut * pulse);

                    if (node.Tongues != null)
                    {
                        for (int j = 0; j < node.Tongues.Length; j++)
                        {
                            Transform tongue = node.Tongues[j];
                            if (tongue == null) continue;

                            // Falls back to a phase of j·1.3 and a base scale of 0.2 when the
                            // stored arrays are missing or shorter than Tongues.
                            float phase = node.TonguePhases != null && j < node.TonguePhases.Length ? node.TonguePhases[j] : j * 1.3f;
                            Vector3 baseScale = node.TongueBaseScales != null && j < node.TongueBaseScales.Length ? node.TongueBaseScales[j] : Vector3.one * 0.2f;

                            // Flattened slab: mostly horizontal streak + thin brim (not a tall pillar).
                            float streakX = 0.82f + 0.30f * Mathf.Sin(t * 15.0f + phase * 1.2f);
                            // X and Z swing between 0.52 and 1.12 of the base while Y stays
                            // between 0.50 and 0.60, so each tongue reads as a low, wide streak.
                            float streakZ = 0.82f + 0.30f * Mathf.Cos(t * 14.0f + phase * 1.35f);
                            float thinY = 0.55f + 0.05f * Mathf.Sin(t * 11.0f + phase);
                            tongue.localScale = new Vector3(baseScale.x * streakX, baseScale.y * thinY, baseScale.z * streakZ);

                            // Yaw starts at the tongue's phase, converted to degrees, and turns
                            // 75° per second. Pitch and roll wobble by up to 14° and 12°.
                            tongue.localRotation = Quaternion.Euler(
                                Mathf.Sin(t * 12.0f + phase) * 14f,
                                phase * Mathf.Rad2Deg + t * 75f,
                                Mathf.Cos(t * 10.0f + phase) * 12f
                            );
                        }
                    }

                    if (node.VisualOnly) continue;

                    // Each node checks for damage every 0.20 s. DamageTimer starts at 0, so a new
                    // node checks on its first update.
                    node.DamageTimer -= dt;
                    if (node.DamageTimer <= 0f)
                    {
                        node.DamageTimer = 0.20f;

                        if (allCreatures == null) allCreatures = UnityEngine.Object.FindObjectsOfType<Creature>();
                        for (int j = 0; j < allCreatures.Length; j++)
                        {
                            Creature cr = allCreatures[j];
                            if (cr == null || cr.IsDead) continue;
                            // Uses the 3D distance to the node's stored ground position, with a
                            // 2.1-unit radius.
                            if (Vector3.Distance(cr.transform.position, node.Pos) <= 2.1f)
                            {
                                int crID = cr.GetInstanceID();
                                float prev = -99f;
                                // When the ID is not in the table, TryGetValue writes 0 into prev,
                                // replacing −99, so the check compares against time zero.
                                solarFlameLastHitTime.TryGetValue(crID, out prev);
                                if (t - prev >= 0.38f)
                                {
                                    solarFlameLastHitTime[crID] = t;
                                    ((Item)cr).LocalHit(cr.transform, cr.transform.position, Vector3.up, Player.LocalPlayer, igniteAmount, true, Vector3.up * 1.5f, false, false, false);
                                    // A hit creature takes LocalHit from the local player and is
                                    // also ignited, both using igniteAmount.
                                    IgniteTargetWithDragonsBreath(cr, cr.transform.position, igniteAmount);
                                }
                            }
                        }

                        // Crew are found once per update and shared by the remaining nodes, like
                        // the creature array.
                        if (crewMembers == null) crewMembers = UnityEngine.Object.FindObjectsOfType<PirateCrewMember>();
                        for (int j = 0; j < crewMembers.Length; j++)
                        {
                            PirateCrewMember pc = crewMembers[j];
                            if (pc == null || pc.IsDead) continue;
                            if (Vector3.Distance(pc.transform.position, node.Pos) <= 2.1f)
                            {
                                int pcID = pc.GetInstanceID();
                                float prev = -99f;
                                solarFlameLastHitTime.TryGetValue(pcID, out prev);
                                if (t - prev >= 0.38f)
                                {
                                    solarFlameLastHitTime[pcID] = t;
                                    DamagePirateCrew(pc, igniteAmount, pc.transform.position, false);
                                }
                            }
                        }

                        // Unlike the creatures and crew, dummies are searched again on every
                        // damage tick of every node.
                        ScarecrowTestDummy[] dummies = UnityEngine.Object.FindObjectsOfType<ScarecrowTestDummy>();
                        for (int j = 0; j < dummies.Length; j++)
                        {
                            ScarecrowTestDummy d = dummies[j];
                            if (d == null) continue;
                            if (Vector3.Distance(d.transform.position, node.Pos) <= 2.1f)
                            {
                                int dID = d.GetInstanceID();
                                float prev = -99f;
                                solarFlameLastHitTime.TryGetValue(dID, out prev);
                                if (t - prev >= 0.38f)
                                {
                                    solarFlameLastHitTime[dID] = t;
                                    d.TakeHit(igniteAmount, d.transform.position + Vector3.up * 1.1f, false, Vector3.up);
                                    // Ignites for half the hit amount but never less than 8. For
                                    // example, igniteAmount 3 gives round(1.5) = 2, which is
                                    // raised to 8, and 20 gives 10.
                                    d.Ignite(Mathf.Max(8, Mathf.RoundToInt(igniteAmount * 0.5f)));
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Draws one shot from start to end as a stretched cube in one of three styles. Dragon's
        /// breath gives a thick orange beam. The AWP, used only when dragon's breath is off, gives
        /// a thin pale beam. Otherwise a short bolt flies along the path. Shots shorter than 0.25
        /// units draw nothing, and any exception is swallowed.
        /// </summary>
        private static void SpawnBulletTracer(Vector3 startPos, Vector3 endPos)
        {
            try
            {
                Vector3 fullDelta = endPos - startPos;
                float fullDist = fullDelta.magnitude;
                if (fullDist < 0.25f) return;

                Vector3 dir = fullDelta.normalized;
                bool isAwpSniper = !HasDragonsBreathFire && EquippedCustomGunId == "awp_sniper";

                // Standard: short bolt. Dragon's Flame and AWP: long beam starting at the muzzle.
                float tracerLen = HasDragonsBreathFire || isAwpSniper
                    ? Mathf.Min(fullDist, 95f)
                    : Mathf.Min(fullDist, 3.6f);
                // A cube is one unit long and centred on its position, so placing it half the
                // length ahead makes the beam start at the muzzle. The standard bolt is pushed a
                // further 0.06 forward.
                Vector3 spawnPoint = HasDragonsBreathFire || isAwpSniper
                    ? startPos + dir * (tracerLen * 0.5f)
                    : startPos + dir * (tracerLen * 0.5f + 0.06f);

                GameObject tracer = GameObject.CreatePrimitive(PrimitiveType.Cube);
                tracer.name = "ReelboundTracer";
                var tracerCol = tracer.GetComponent<Collider>();
                // The primitive's collider is removed so the tracer has no physics presence.
                if (tracerCol != null) UnityEngine.Object.Destroy(tracerCol);

                tracer.transform.position = spawnPoint;
                tracer.transform.rotation = Quaternion.LookRotation(dir);
                tracer.transform.localScale = HasDragonsBreathFire
                    ? new Vector3(0.068f, 0.068f, tracerLen)
                    : isAwpSniper
                        ? new Vector3(0.013f, 0.013f, tracerLen)
                        : new Vector3(0.015f, 0.015f, tracerLen);

                Renderer tr = tracer.GetComponent<Renderer>();
                if (tr != null)
                {
                    // Dragon's Flame and AWP: unlit Sprites/Default for a bright beam; standard bolt uses the colored shader.
                    Shader tShader = HasDragonsBreathFire || isAwpSniper
                        ? Shader.Find("Sprites/Default")
                        : CustomWeaponModels.GetColoredShader();
                    // Uses the renderer's existing material when the shader lookup fails.
                    Material mat = tShader != null ? new Material(tShader) : tr.material;
                    Color tracerCol2 = HasDragonsBreathFire
                        ? new Color(1f, 0.38f, 0.05f, 0.96f)
                        : isAwpSniper
                            ? new Color(1f, 0.94f, 0.72f, 0.9f)
                            : new Color(1f, 0.86f, 0.3f);
                    mat.color = tracerCol2;
                    // The color is set through .color and also through _BaseColor and _Color, so
                    // it shows whichever of those property names the shader uses.
                    if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", tracerCol2);
                    if (mat.HasProperty("_Color")) mat.SetColor("_Color", tracerCol2);
                    tr.material = mat;
                    tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }

                if (!HasDragonsBreathFire && !isAwpSniper)
                {
                    BulletTracerBolt tb = tracer.AddComponent<BulletTracerBolt>();
                    tb.Dir = dir;
                    tb.Speed = 240f;
                    // The bolt's travel distance is what remains past its centre, with a floor of
                    // 0.5. Example: fullDist 20 and length 3.6 give 20 − 1.8 = 18.2.
                    tb.RemainingDist = Mathf.Max(0.5f, fullDist - tracerLen * 0.5f);
                    UnityEngine.Object.Destroy(tracer, 0.45f);
                }
                else
                {
                    // Beams are not animated. They just vanish after 0.11 s for the AWP or 0.085 s
                    // for dragon's breath.
                    UnityEngine.Object.Destroy(tracer, isAwpSniper ? 0.11f : 0.085f);
                }

                // Dragon's Flame: add solar glow along the tracer path
                if (HasDragonsBreathFire)
                {
                    // Four embers bunch at the muzzle, at 0.15, 0.29, 0.43 and 0.57 units along
                    // the shot, and fly forward fast.
                    for (int k = 0; k < 4; k++)
                    {
                        Vector3 sp = startPos + dir * (0.15f + k * 0.14f) + UnityEngine.Random.insideUnitSphere * 0.05f;
                        Vector3 v = dir * UnityEngine.Random.Range(14f, 26f) + UnityEngine.Random.insideUnitSphere * 1.6f;
                        SpawnFireEmberParticle(sp, v, UnityEngine.Random.Range(0.11f, 0.2f), UnityEngine.Random.Range(0.16f, 0.28f));
                    }

                    // One mote per 3.2 units of beam, clamped to between 3 and 14. For example, 95
                    // units gives 29.7, which is clamped to 14, and 10 units gives 3.
                    int motes = Mathf.Clamp(Mathf.RoundToInt(tracerLen / 3.2f), 3, 14);
                    for (int k = 0; k < motes; k++)
                    {
                        // Each mote lands at a random point inside its own equal slice of the
                        // beam, so the motes spread along the length without clumping.
                        float u = (k + UnityEngine.Random.Range(0.1f, 0.9f)) / motes;
                        Vector3 p = startPos + dir * (tracerLen * u) + UnityEngine.Random.insideUnitSphere * 0.08f;
                        Vector3 v = dir * UnityEngine.Random.Range(8f, 18f) + new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f), UnityEngine.Random.Range(1.2f, 2.8f), UnityEngine.Random.Range(-1.2f, 1.2f));
                        SpawnFireEmberParticle(p, v, UnityEngine.Random.Range(0.13f, 0.25f), UnityEngine.Random.Range(0.2f, 0.36f));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates one brass casing near the gun and hands its starting velocity and spin to a
        /// ShellCasing component. It returns without doing anything when there is no player camera.
        /// </summary>
        private static void SpawnMinigunShellCasing()
        {
            try
            {
                Camera cam = GetPlayerCamera();
                if (cam == null) return;

                // Eject from the rig's port when present, otherwise right of the camera.
                Vector3 spawnPos = standaloneRig != null && standaloneRig.EjectPort != null
                    ? standaloneRig.EjectPort.position
                    : cam.transform.position
                      + cam.transform.right * 0.34f
                      - cam.transform.up * 0.22f
                      + cam.transform.forward * 0.48f;

                // The collider is removed so the casing cannot collide with anything.
                GameObject casing = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                casing.name = "ReelboundShellCasing";
                var col = casing.GetComponent<Collider>();
                if (col != null) UnityEngine.Object.Destroy(col);

                casing.transform.position = spawnPos;
                // Tilting the camera rotation 90° about X lays the cylinder's long axis along the
                // camera's forward direction.
                casing.transform.rotation = cam.transform.rotation * Quaternion.Euler(90f, 0f, 0f);
                casing.transform.localScale = new Vector3(0.016f, 0.032f, 0.016f);

                Renderer rend = casing.GetComponent<Renderer>();
                if (rend != null)
                {
                    Shader s = CustomWeaponModels.GetColoredShader();
                    Material m = s != null ? new Material(s) : rend.material;
                    Color shellCol = new Color(0.95f, 0.76f, 0.2f);
                    m.color = shellCol;
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", shellCol);
                    if (m.HasProperty("_Color")) m.SetColor("_Color", shellCol);
                    if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0.9f);
                    if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.78f);
                    rend.material = m;
                    rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }

                ShellCasing sc = casing.AddComponent<ShellCasing>();
                Vector3 right = cam.transform.right;
                Vector3 up = cam.transform.up;
                Vector3 back = cam.transform.forward;
                // The casing is thrown 2.4 to 3.6 to the right, 1.6 to 2.7 up, and 0.2 to 0.9 back
                // toward the camera, because the forward vector is subtracted. It spins at up to
                // 720° per second on each axis.
                sc.Velocity = right * UnityEngine.Random.Range(2.4f, 3.6f)
                            + up * UnityEngine.Random.Range(1.6f, 2.7f)
                            - back * UnityEngine.Random.Range(0.2f, 0.9f);
                sc.SpinVel = new Vector3(
                    UnityEngine.Random.Range(-720f, 720f),
                    UnityEngine.Random.Range(-720f, 720f),
                    UnityEngine.Random.Range(-720f, 720f)
                );
            }
            catch { }
        }

        // Drive the game's ADS handling (zoom, aiming state) for the custom gun
        // by syncing PlayerSkills' aiming fields via reflection.
        private static bool lastSyncedCustomGunAds = false;

        /// <summary>
        /// Finds the PlayerSkills object through its static _instance field, or by searching the
        /// scene when that is null. If neither finds one, it returns before lastSyncedCustomGunAds
        /// is updated. OnADSChange is called only when the aim state differs from the last synced
        /// value. _isAiming is written on every call.
        /// </summary>
        private static void SyncCustomGunAdsToPlayerSkills(bool isAds)
        {
            try
            {
                var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
                var instanceField = typeof(PlayerSkills).GetField("_instance", flags);
                object skillsObj = instanceField != null ? instanceField.GetValue(null) : null;
                if (skillsObj == null) skillsObj = UnityEngine.Object.FindObjectOfType<PlayerSkills>();
                if (skillsObj == null) return;

                if (isAds != lastSyncedCustomGunAds)
                {
                    lastSyncedCustomGunAds = isAds;
                    var onAdsMethod = typeof(PlayerSkills).GetMethod("OnADSChange", flags);
                    if (onAdsMethod != null) onAdsMethod.Invoke(skillsObj, new object[] { isAds });
                }

                var isAimingField = typeof(PlayerSkills).GetField("_isAiming", flags);
                if (isAimingField != null) isAimingField.SetValue(skillsObj, isAds);

                if (isAds)
                {
                    var timeStopAdsField = typeof(PlayerSkills).GetField("_timeOfStopAds", flags);
                    // While aiming, the stop-aim time is pushed far into the past.
                    if (timeStopAdsField != null) timeStopAdsField.SetValue(skillsObj, -999f);
                }
            }
            catch { }
        }

        /// <summary>
        /// Cached result of GetVanillaSmgShootVfx. While it is null or empty, the lookup runs again
        /// on the next call.
        /// </summary>
        private static string cachedSmgShootVfx = null;

        /// <summary>
        /// Scans every loaded Weapon, including inactive ones and assets, reading its private
        /// _weaponInfo field. It returns the ShootVFX of the first weapon whose name contains
        /// "smg", "submachine" or "mp". Failing that, it uses the first weapon that has any
        /// ShootVFX, and then "MuzzleFlash". If the _weaponInfo field is not found, every weapon is
        /// skipped and the result is "MuzzleFlash".
        /// </summary>
        private static string GetVanillaSmgShootVfx()
        {
            if (!string.IsNullOrEmpty(cachedSmgShootVfx)) return cachedSmgShootVfx;
            try
            {
                Weapon[] allWeapons = Resources.FindObjectsOfTypeAll<Weapon>();
                var weaponInfoField = typeof(Weapon).GetField("_weaponInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                string fallback = null;
                for (int i = 0; i < allWeapons.Length; i++)
                {
                    if (allWeapons[i] == null) continue;
                    if (weaponInfoField == null) continue;
                    WeaponInfo wi = weaponInfoField.GetValue(allWeapons[i]) as WeaponInfo;
                    if (wi != null && !string.IsNullOrEmpty(wi.ShootVFX))
                    {
                        string n = allWeapons[i].gameObject.name.ToLower();
                        if (n.Contains("smg") || n.Contains("submachine") || n.Contains("mp"))
                        {
                            cachedSmgShootVfx = wi.ShootVFX;
                            return cachedSmgShootVfx;
                        }
                        else if (fallback == null)
                        {
                            fallback = wi.ShootVFX;
                        }
                    }
                }
                // Once stored here the value is never empty, so later calls return it straight
                // from the cache.
                cachedSmgShootVfx = fallback ?? "MuzzleFlash";
            }
            catch { cachedSmgShootVfx = "MuzzleFlash"; }
            return cachedSmgShootVfx;
        }
    }
}

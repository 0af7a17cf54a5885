/*
 * Starts the Leviathan's Nest world event. It ends the current event and clears any cobble
 * placement preview, then picks a seabed center: a synced position if one is set, otherwise the
 * best-scoring point from a search around the player. It resets the boss, pearl and vent state,
 * then builds five pearl clams, two air vents, a segmented sea boss and three sea mines, and
 * stores them in the plugin's lists and fields. Each placement asks WaterManager for the water
 * height and raycasts down for the floor, with fixed depths used when either fails. Last, it
 * broadcasts the event unless a remote one is being applied, plays a roar and shows a
 * notification.
 */
using System;
using BepInEx;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Serializing;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Builds every object for the event in one call, so the cost grows with the part counts
        /// below: 18 horns of three primitives each on every mine, and 14 spine segments each
        /// carrying several meshes. Pearl, vent and mine objects are only appended to their lists
        /// here, and only leviathanSpineSegs is cleared first.
        /// </summary>
        private void TriggerLeviathansNest()
        {
            // Runs before any state is set, so the fields assigned below are not changed by ending
            // the previous event.
            EndWorldEvent();

            // The field is nulled after Destroy so this check and any later one see the preview as
            // gone, because Unity's Destroy takes effect only at the end of the frame.
            if (cobblePreviewObj != null)
            {
                UnityEngine.Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            cobblePlaceTimer = -1f;
            
            lastWorldEventType = 6;

            // Global water height, used whenever a per-position WaterManager query throws; it
            // stays 0 if the global read throws as well.
            float xawp = 0f;
            try { xawp = WaterManager.WaterHeight; } catch { }

            // Determine the nest center near the player
            Vector3 center = Vector3.zero;
            // A synced position is used unchanged, including its y, and the seabed search below is
            // skipped completely.
            if (mpSyncedEventPos.HasValue)
            {
                center = mpSyncedEventPos.Value;
            }
            else
            {
                Vector3 truePos = GetTruePlayerWorldPos();
                Vector3 forward = GetTruePlayerForward();
                // Flattening the forward vector makes the direction bonus ignore camera pitch; if
                // the player looks almost straight up or down, the flattened vector is near zero,
                // so world forward is used instead.
                Vector3 horizFwd = new Vector3(forward.x, 0f, forward.z);
                if (horizFwd.sqrMagnitude < 0.001f) horizFwd = Vector3.forward;
                horizFwd.Normalize();

                bool found = false;
                float bestScore = float.MinValue;
                // Samples 16 compass directions 22.5 degrees apart at 32, 42 and 52 units, 48
                // candidates in all, and keeps the one with the highest score.
                for (int i = 0; i < 16; i++)
                {
                    float angleDeg = i * 22.5f;
                    float angRad = angleDeg * Mathf.Deg2Rad;
                    Vector3 dir = new Vector3(Mathf.Cos(angRad), 0f, Mathf.Sin(angRad));

                    for (int d = 0; d < 3; d++)
                    {
                        float dist = 32f + d * 10f;
                        Vector3 candidate = truePos + dir * dist;

                        float wh = xawp;
                        try { wh = WaterManager.GetWaterHeight(candidate); } catch { }
                        // If the raycast below misses, the floor is assumed to be 7.5 units under
                        // the surface.
                        float floorY = wh - 7.5f;

                        RaycastHit hit;
                        // The ray starts 2 units above the water and travels 28, so it only finds
                        // floors down to 26 below the surface. The mask ~20 clears bits 2 and 4
                        // and hits every other layer, and trigger colliders are ignored.
                        if (Physics.Raycast(new Vector3(candidate.x, wh + 2f, candidate.z), Vector3.down, out hit, 28f, ~20, QueryTriggerInteraction.Ignore))
                        {
                            floorY = hit.point.y;
                        }
                        // A miss yields a depth of exactly 7.5, which lies inside the 4 to 15
                        // window, so any candidate whose ray hits nothing is always eligible.
                        float depth = wh - floorY;

                        if (depth >= 4f && depth <= 15f)
                        {
                            float align = Vector3.Dot(dir, horizFwd);
                            // Depth matters more than facing, because the alignment term only
                            // ranges from -2.5 to +2.5. Example: depth 9 straight ahead scores
                            // 11.5, while depth 12 straight behind scores 9.5, so the forward
                            // point wins; depth 14 behind would score 11.5 and tie, and the first
                            // candidate found keeps a tie because the comparison is strict.
                            float score = depth + align * 2.5f;
                            if (score > bestScore)
                            {
                                bestScore = score;
                                // The center is placed on the sampled floor, not at the water
                                // surface.
                                center = new Vector3(candidate.x, floorY, candidate.z);
                                found = true;
                            }
                        }
                    }
                }
                // Reached only when every candidate's ray hit a floor outside the 4 to 15 depth
                // window. The center then falls back to 36 units straight ahead, 7.5 below that
                // point's water height, and no floor check is made.
                if (!found)
                {
                    Vector3 fallback = truePos + horizFwd * 36f;
                    float fwh = xawp;
                    try { fwh = WaterManager.GetWaterHeight(fallback); } catch { }
                    center = new Vector3(fallback.x, fwh - 7.5f, fallback.z);
                }
            }

            // Event state is reset before any object is built, so the pearl counter, boss health
            // of 600 and the 110-second timer start fresh on every trigger.
            leviathanNestCenter = center;
            isLeviathanNestActive = true;
            activeWorldEventTimer = 110f;
            leviathanPearlsCollected = 0;
            leviathanNearbyPearlIdx = -1;
            
            leviathanVentCooldowns[0] = 0f;
            leviathanVentCooldowns[1] = 0f;
            
            leviathanState = 0;
            leviathanHp = 600;
            leviathanMaxHp = 600;
            leviathanAttackCooldown = 7.5f;
            leviathanScratchTimer = 0f;
            leviathanOrbitAngle = 0f;
            leviathanDidDealScratchDmg = false;
            
            // Uses the custom colored shader when available, otherwise Sprites/Default. transSh
            // may be null, which is why later materials use transSh ?? sh.
            Shader sh = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");
            Shader transSh = Shader.Find("Sprites/Default");

            // --- Pearl clam bed ---
            Color clamBrown = new Color(0.26f, 0.14f, 0.38f);
            Color pearlPink = new Color(0.95f, 0.78f, 0.88f);
            Color goldRing = new Color(0.94f, 0.74f, 0.22f);
            Color teal = new Color(0.9f, 0.99f, 1f);
            // Five clams at 18, 90, 162, 234 and 306 degrees around the center. The radius
            // alternates 34, 23, 34, 23, 34, so neighbouring clams sit at different distances.
            for (int p = 0; p < 5; p++)
            {
                float angR = (p * 72f + 18f) * Mathf.Deg2Rad;
                float radC = (p % 2 == 0) ? 34f : 23f;
                Vector3 pPos = new Vector3(center.x + Mathf.Cos(angR) * radC, center.y, center.z + Mathf.Sin(angR) * radC);

                float wh = xawp;
                try { wh = WaterManager.GetWaterHeight(pPos); } catch { }
                RaycastHit hit;
                if (Physics.Raycast(new Vector3(pPos.x, wh + 2f, pPos.z), Vector3.down, out hit, 28f, ~20, QueryTriggerInteraction.Ignore))
                {
                    // Sits the clam 0.45 above the hit, but never higher than 2.4 below the
                    // surface. Example: water 0 and a hit at -1 give min(-2.4, -0.55) = -2.4, so a
                    // shallow rock still leaves the clam submerged.
                    pPos.y = Mathf.Min(wh - 2.4f, hit.point.y + 0.45f);
                }
                else
                {
                    pPos.y = wh - 7.5f;
                }

                GameObject pearlRoot = new GameObject("Reelbound_AbyssalPearl_" + p);
                pearlRoot.transform.position = pPos;
                // Each clam faces a different yaw, in 72-degree steps matching its slot.
                pearlRoot.transform.rotation = Quaternion.Euler(0f, p * 72f, 0f);

                // Both shell halves share the clam_shell_hp mesh. The top half is mirrored by the
                // negative x scale, flipped 180 about z and tilted -52 about x, which leaves the
                // shell open around the pearl.
                GameObject bottomClam = new GameObject("ClamBottomHP");
                MeshFilter bottomMf = bottomClam.AddComponent<MeshFilter>();
                bottomMf.sharedMesh = GetMeteorHighPolyMesh("clam_shell_hp");
                MeshRenderer bottomMr = bottomClam.AddComponent<MeshRenderer>();
                bottomClam.transform.SetParent(pearlRoot.transform, false);
                bottomClam.transform.localPosition = new Vector3(0f, -0.08f, -0.42f);
                bottomClam.transform.localScale = new Vector3(1.15f, 1.15f, 1.15f);
                // Each part gets its own new Material, so tinting one clam never changes another.
                Material bottomMat = new Material(sh); bottomMat.color = clamBrown;
                bottomMr.material = bottomMat;

                GameObject topClam = new GameObject("ClamTopHP");
                MeshFilter topMf = topClam.AddComponent<MeshFilter>();
                topMf.sharedMesh = GetMeteorHighPolyMesh("clam_shell_hp");
                MeshRenderer topMr = topClam.AddComponent<MeshRenderer>();
                topClam.transform.SetParent(pearlRoot.transform, false);
                topClam.transform.localPosition = new Vector3(0f, -0.05f, -0.42f);
                topClam.transform.localRotation = Quaternion.Euler(-52f, 0f, 180f);
                topClam.transform.localScale = new Vector3(-1.15f, 1.15f, 1.15f);
                Material topMat = new Material(sh); topMat.color = pearlPink;
                topMr.material = topMat;

                // Clam hinge
                GameObject hinge = new GameObject("ClamHinge");
                MeshFilter hingeMf = hinge.AddComponent<MeshFilter>();
                hingeMf.sharedMesh = GetPirateHighPolyMesh("cylinder");
                MeshRenderer hingeMr = hinge.AddComponent<MeshRenderer>();
                hinge.transform.SetParent(pearlRoot.transform, false);
                hinge.transform.localPosition = new Vector3(0f, -0.08f, -0.4f);
                hinge.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                hinge.transform.localScale = new Vector3(0.16f, 0.28f, 0.16f);
                Material hingeMat = new Material(sh); hingeMat.color = goldRing;
                hingeMr.material = hingeMat;

                // Glowing translucent interior pearl.
                GameObject pearl = new GameObject("PearlOrbHP");
                MeshFilter pearlMf = pearl.AddComponent<MeshFilter>();
                pearlMf.sharedMesh = GetPirateHighPolyMesh("sphere");
                MeshRenderer pearlMr = pearl.AddComponent<MeshRenderer>();
                pearl.transform.SetParent(pearlRoot.transform, false);
                pearl.transform.localPosition = new Vector3(0f, 0.14f, 0.12f);
                pearl.transform.localScale = Vector3.one * 0.54f;
                // The pearl, halo, beam and vent glow pieces use the Sprites/Default shader when
                // it exists, so the halo's 0.34 alpha and the beam's 0.5 alpha can show through.
                Material pearlMat = new Material(transSh ?? sh); pearlMat.color = teal;
                pearlMr.material = pearlMat;

                GameObject pearlHalo = new GameObject("PearlHaloHP");
                MeshFilter haloMf = pearlHalo.AddComponent<MeshFilter>();
                haloMf.sharedMesh = GetPirateHighPolyMesh("sphere");
                MeshRenderer haloMr = pearlHalo.AddComponent<MeshRenderer>();
                pearlHalo.transform.SetParent(pearlRoot.transform, false);
                pearlHalo.transform.localPosition = new Vector3(0f, 0.14f, 0.12f);
                pearlHalo.transform.localScale = Vector3.one * 0.82f;
                Material haloMat = new Material(transSh ?? sh); haloMat.color = new Color(0.28f, 0.96f, 1f, 0.34f);
                haloMr.material = haloMat;

                // Vertical luminous beam
                GameObject beam = new GameObject("PearlBeam");
                MeshFilter beamMf = beam.AddComponent<MeshFilter>();
                beamMf.sharedMesh = GetMeteorHighPolyMesh("subtle_beam");
                MeshRenderer beamMr = beam.AddComponent<MeshRenderer>();
                beam.transform.SetParent(pearlRoot.transform, false);
                // The beam is stretched to the clam's depth plus 12, divided by 4.2, with a floor
                // of 4.2. Example: a clam 10 below the water gives 22 / 4.2 ≈ 5.24; a clam 2.4
                // below gives about 3.43, which is raised to 4.2.
                float beamHeight = Mathf.Max(4.2f, ((wh - pPos.y) + 12f) / 4.2f);
                beam.transform.localPosition = Vector3.zero;
                beam.transform.localScale = new Vector3(0.46f, beamHeight, 0.46f);
                Material beamMat = new Material(transSh ?? sh); beamMat.color = new Color(1f, 0.22f, 0.78f, 0.5f);
                beamMr.material = beamMat;
                // Shadows are disabled on the beam only; all other parts keep the renderer
                // default.
                beamMr.shadowCastingMode = ShadowCastingMode.Off;

                // The light sits on the root, so it follows the clam and is removed together with
                // it.
                Light pLight = pearlRoot.AddComponent<Light>();
                pLight.type = LightType.Point;
                pLight.color = new Color(0.35f, 0.98f, 1f);
                pLight.range = 10.5f;
                pLight.intensity = 3.2f;

                // List order matches the loop index p, which is also the suffix in the root
                // object's name.
                leviathanPearlObjs.Add(pearlRoot);
            }

            // --- Air Vents ---
            for (int v = 0; v < 2; v++)
            {
                // Two vents on opposite sides of the center, each about 15.7 units away
                // (sqrt(13.5² + 8²)). This equals the number of vent cooldown slots zeroed above.
                Vector3 vPos = center + new Vector3(v == 0 ? -13.5f : 13.5f, 0f, v == 0 ? 8f : -8f);
                float wh = xawp;
                try { wh = WaterManager.GetWaterHeight(vPos); } catch { }
                RaycastHit hit;
                if (Physics.Raycast(new Vector3(vPos.x, wh + 2f, vPos.z), Vector3.down, out hit, 28f, ~20, QueryTriggerInteraction.Ignore))
                {
                    // Vents rest 0.15 above the hit floor. On a miss they go to 7.4 below the
                    // surface, just above the 7.5 default used for the nest floor.
                    vPos.y = hit.point.y + 0.15f;
                }
                else
                {
                    vPos.y = wh - 7.4f;
                }

                GameObject ventRoot = new GameObject("Reelbound_AirVent_" + v);
                ventRoot.transform.position = vPos;

                // Vent rim
                for (int r = 0; r < 5; r++)
                {
                    float rotR = r * 72f * Mathf.Deg2Rad;
                    GameObject rock = new GameObject("VentRock_" + r);
                    MeshFilter rockMf = rock.AddComponent<MeshFilter>();
                    rockMf.sharedMesh = GetMeteorHighPolyMesh("ore_clump");
                    MeshRenderer rockMr = rock.AddComponent<MeshRenderer>();
                    rock.transform.SetParent(ventRoot.transform, false);
                    rock.transform.localPosition = new Vector3(Mathf.Cos(rotR) * 0.62f, 0.2f, Mathf.Sin(rotR) * 0.62f);
                    rock.transform.localRotation = Quaternion.Euler(15f * r, r * 65f, 0f);
                    rock.transform.localScale = new Vector3(0.85f, 0.72f, 0.85f);
                    Material rockMat = new Material(sh); rockMat.color = new Color(0.14f, 0.16f, 0.2f);
                    rockMr.material = rockMat;
                }

                // Central vent cap
                GameObject cap = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // CreatePrimitive adds a collider by default. It is destroyed so decorative
                // spheres cannot block movement or raycasts.
                UnityEngine.Object.Destroy(cap.GetComponent<Collider>());
                cap.transform.SetParent(ventRoot.transform, false);
                cap.transform.localPosition = new Vector3(0f, 0.22f, 0f);
                cap.transform.localScale = new Vector3(0.65f, 0.3f, 0.65f);
                Renderer capRend = cap.GetComponent<Renderer>();
                if (capRend != null)
                {
                    Material capMat = new Material(transSh ?? sh); capMat.color = new Color(0.22f, 0.98f, 1f);
                    capRend.material = capMat;
                }

                // Constant steam plumes rising from the hole
                for (int s = 0; s < 5; s++)
                {
                    GameObject plume = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    UnityEngine.Object.Destroy(plume.GetComponent<Collider>());
                    plume.transform.SetParent(ventRoot.transform, false);
                    float h = 0.6f + s * 0.75f;
                    plume.transform.localPosition = new Vector3(Mathf.Sin(s * 1.9f) * 0.18f, h, Mathf.Cos(s * 2.1f) * 0.18f);
                    plume.transform.localScale = Vector3.one * (0.24f - s * 0.025f);
                    Renderer plumeRend = plume.GetComponent<Renderer>();
                    if (plumeRend != null)
                    {
                        Material plumeMat = new Material(transSh ?? sh); plumeMat.color = new Color(0.7f, 0.98f, 1f, 0.55f);
                        plumeRend.material = plumeMat;
                    }
                }

                Light ventLight = ventRoot.AddComponent<Light>();
                ventLight.type = LightType.Point;
                ventLight.color = new Color(0.22f, 0.96f, 1f);
                ventLight.range = 6f;
                ventLight.intensity = 2f;

                leviathanVentObjs.Add(ventRoot);
            }

            // --- Sea Leviathan Boss ---
            Color bossDark = new Color(0.08f, 0.16f, 0.25f);
            Color teal2 = new Color(0.18f, 0.42f, 0.52f);
            Color darkRed = new Color(0.58f, 0.1f, 0.22f);
            Color brightRed = new Color(1f, 0.06f, 0.06f);
            Color blackRed = new Color(0.1f, 0.01f, 0.01f);
            Color toothWhite = new Color(0.92f, 0.88f, 0.78f);

            // The boss starts 28 units along +x from the center and 3.8 below the water there. If
            // the height query throws, the global water height is used instead.
            Vector3 bossSpawn = center + new Vector3(28f, 0f, 0f);
            try { bossSpawn.y = WaterManager.GetWaterHeight(bossSpawn) - 3.8f; } catch { bossSpawn.y = xawp - 3.8f; }

            // Head parent
            leviathanBossRoot = new GameObject("Reelbound_SeaLeviathan");
            leviathanBossRoot.transform.position = bossSpawn;
            // The head root carries the targeting components and a trigger sphere of radius 1.4.
            // Being a trigger, it reports overlaps without physically blocking anything.
            leviathanBossRoot.AddComponent<ReelboundTargetable>();
            leviathanBossRoot.AddComponent<LeviathanBossTarget>().IsHead = true;
            SphereCollider headHit = leviathanBossRoot.AddComponent<SphereCollider>();
            headHit.radius = 1.4f;
            headHit.isTrigger = true;

            // Helper that builds one boss part. The six listed keys load meshes from
            // GetMeteorHighPolyMesh and every other key loads from GetPirateHighPolyMesh.
            // Parenting with worldPositionStays false makes position, euler rotation and scale
            // local to the parent. The unlit flag picks the translucent shader when one exists.
            Action<string, string, Transform, Vector3, Vector3, Vector3, Color, bool> leviMesh =
                delegate(string nm, string mk, Transform par, Vector3 lp, Vector3 lr, Vector3 ls, Color col, bool unlit)
                {
                    GameObject go = new GameObject(nm);
                    MeshFilter mf = go.AddComponent<MeshFilter>();
                    if (mk == "leviathan_head_hp" || mk == "leviathan_jaw_hp" || mk == "leviathan_seg_hp" || mk == "beveled_box" || mk == "void_shard" || mk == "ore_clump")
                    {
                        mf.sharedMesh = GetMeteorHighPolyMesh(mk);
                    }
                    else
                    {
                        mf.sharedMesh = GetPirateHighPolyMesh(mk);
                    }
                    MeshRenderer mr = go.AddComponent<MeshRenderer>();
                    go.transform.SetParent(par, false);
                    go.transform.localPosition = lp;
                    go.transform.localRotation = Quaternion.Euler(lr);
                    go.transform.localScale = ls;
                    Material mat = new Material(unlit ? (transSh ?? sh) : sh);
                    mat.color = col;
                    mr.material = mat;
                };

            // Head: snout, horns, gill plates, brows
            Color headColor = new Color(0.05f, 0.11f, 0.18f);
            Color bioBlue = new Color(0.18f, 0.92f, 0.96f);
            leviMesh("LevHeadHP", "leviathan_head_hp", leviathanBossRoot.transform, new Vector3(0f, 0.08f, 0.25f), Vector3.zero, new Vector3(1.15f, 1.08f, 1.18f), bossDark, false);
            leviMesh("LevNeckCollar", "leviathan_seg_hp", leviathanBossRoot.transform, new Vector3(0f, 0.03f, -0.78f), Vector3.zero, new Vector3(1.28f, 1.12f, 0.85f), headColor, false);

            // Four nasal spikes run up the snout. Each step lies 0.32 further forward, 0.07 lower
            // and a bit smaller, so the row tapers toward the tip.
            for (int n = 0; n < 4; n++)
            {
                leviMesh("LevNasalSpike_" + n, "void_shard", leviathanBossRoot.transform,
                    new Vector3(0f,
                        0.42f - n * 0.07f,
                        0.15f + n * 0.32f),
                    new Vector3(-35f, 0f, 0f),
                    new Vector3(0.28f - n * 0.04f, 0.45f - n * 0.06f, 0.35f), darkRed, false);
            }

            // Three horn rows per side. Each row moves 0.15 further out and 0.24 back, and gets
            // 0.18 shorter. The right horn mirrors the left by negating x and the y and z
            // rotations.
            for (int c = 0; c < 3; c++)
            {
                float rowX = 0.34f + c * 0.15f;
                float rowLen = 1.05f - c * 0.18f;
                leviMesh("LevHornL_" + c, "void_shard", leviathanBossRoot.transform,
                    new Vector3(-rowX, 0.48f - c * 0.10f, 0.05f - c * 0.24f),
                    new Vector3(-54f - c * 8f, -24f - c * 6f, 22f),
                    new Vector3(0.38f - c * 0.04f, rowLen, 0.38f - c * 0.04f), darkRed, false);
                leviMesh("LevHornR_" + c, "void_shard", leviathanBossRoot.transform,
                    new Vector3(rowX, 0.48f - c * 0.10f, 0.05f - c * 0.24f),
                    new Vector3(-54f - c * 8f, 24f + c * 6f, -22f),
                    new Vector3(0.38f - c * 0.04f, rowLen, 0.38f - c * 0.04f), darkRed, false);
            }

            // Raised gill/fin plates
            for (int g = 0; g < 2; g++)
            {
                leviMesh("LevGillL_" + g, "void_shard", leviathanBossRoot.transform,
                    new Vector3(-0.78f, 0.05f - g * 0.18f, -0.15f - g * 0.28f),
                    new Vector3(-58f, -45f, 38f), new Vector3(0.32f, 0.82f, 0.48f), teal2, false);
                leviMesh("LevGillR_" + g, "void_shard", leviathanBossRoot.transform,
                    new Vector3(0.78f, 0.05f - g * 0.18f, -0.15f - g * 0.28f),
                    new Vector3(-58f, 45f, -38f), new Vector3(0.32f, 0.82f, 0.48f), teal2, false);
            }

            leviMesh("LevBrowL", "void_shard", leviathanBossRoot.transform, new Vector3(-0.56f, 0.4f, 0.76f), new Vector3(72f, -25f, 45f), new Vector3(0.28f, 0.52f, 0.26f), headColor, false);
            leviMesh("LevBrowR", "void_shard", leviathanBossRoot.transform, new Vector3(0.56f, 0.4f, 0.76f), new Vector3(72f, 25f, -45f), new Vector3(0.28f, 0.52f, 0.26f), headColor, false);

            // Eyes
            leviMesh("LevEyeL", "sphere", leviathanBossRoot.transform, new Vector3(-0.56f, 0.26f, 0.78f), Vector3.zero, new Vector3(0.26f, 0.22f, 0.26f), brightRed, true);
            leviMesh("LevEyeR", "sphere", leviathanBossRoot.transform, new Vector3(0.56f, 0.26f, 0.78f), Vector3.zero, new Vector3(0.26f, 0.22f, 0.26f), brightRed, true);
            leviMesh("LevPupilL", "beveled_box", leviathanBossRoot.transform, new Vector3(-0.63f, 0.26f, 0.85f), Vector3.zero, new Vector3(0.06f, 0.17f, 0.08f), blackRed, true);
            leviMesh("LevPupilR", "beveled_box", leviathanBossRoot.transform, new Vector3(0.63f, 0.26f, 0.85f), Vector3.zero, new Vector3(0.06f, 0.17f, 0.08f), blackRed, true);

            // Upper jaw fangs
            for (int f = -4; f <= 4; f++)
            {
                float y = 1.38f - Mathf.Abs(f) * 0.18f;
                float x = f * 0.11f;
                leviMesh("LevUpperFang_" + f, "void_shard", leviathanBossRoot.transform, new Vector3(x, -0.1f, y), new Vector3(175f, 0f, 0f), new Vector3(0.14f, 0.24f, 0.14f), toothWhite, false);
            }

            Light bossLight = leviathanBossRoot.AddComponent<Light>();
            bossLight.type = LightType.Point;
            bossLight.color = brightRed;
            bossLight.range = 16f;
            bossLight.intensity = 4f;

            // Jaw pivot
            GameObject jawPiv = new GameObject("LevJawPivot");
            jawPiv.transform.SetParent(leviathanBossRoot.transform, false);
            jawPiv.transform.localPosition = new Vector3(0f, -0.16f, 0.22f);
            leviathanJawLower = jawPiv.transform;

            leviMesh("LevLowerJaw", "leviathan_jaw_hp", jawPiv.transform, new Vector3(0f, -0.04f, 0.1f), Vector3.zero, new Vector3(1.02f, 0.95f, 1.05f), teal2, false);
            leviMesh("LevChinBeardSpike", "void_shard", jawPiv.transform, new Vector3(0f, -0.22f, 0.85f), new Vector3(145f, 0f, 0f), new Vector3(0.24f, 0.42f, 0.24f), darkRed, false);
            // Lower fangs follow the same arc as the upper row but are tighter: 0.095 apart,
            // reaching from 1.18 at the center to 0.54 at the ends. They point up with an 8-degree
            // tilt.
            for (int f = -4; f <= 4; f++)
            {
                float y = 1.18f - Mathf.Abs(f) * 0.16f;
                float x = f * 0.095f;
                leviMesh("LevFang_" + f, "void_shard", jawPiv.transform, new Vector3(x, 0.02f, y), new Vector3(8f, 0f, 0f), new Vector3(0.13f, 0.22f, 0.13f), toothWhite, false);
            }

            // Segmented arms (shoulder/upper/elbow/fore/palm/claws)
            for (int side = -1; side <= 1; side += 2)
            {
                GameObject armPiv = new GameObject(side < 0 ? "LevArmL" : "LevArmR");
                armPiv.transform.SetParent(leviathanBossRoot.transform, false);
                armPiv.transform.localPosition = new Vector3(side * 0.56f, -0.22f, -0.32f);
                leviMesh("ShoulderPauldron", "leviathan_seg_hp", armPiv.transform, new Vector3(side * 0.08f, 0.04f, 0f), new Vector3(0f, side * 42f, -side * 25f), new Vector3(0.55f, 0.48f, 0.48f), headColor, false);
                leviMesh("ShoulderSpike", "void_shard", armPiv.transform, new Vector3(side * 0.24f, 0.14f, -0.1f), new Vector3(-45f, side * 55f, -side * 35f), new Vector3(0.28f, 0.55f, 0.28f), darkRed, false);
                leviMesh("UpperArm", "leviathan_seg_hp", armPiv.transform, new Vector3(side * 0.30f, -0.11f, 0.18f), new Vector3(22f, side * 58f, 0f), new Vector3(0.38f, 0.34f, 0.52f), bossDark, false);
                leviMesh("ElbowJoint", "ore_clump", armPiv.transform, new Vector3(side * 0.58f, -0.22f, 0.34f), Vector3.zero, new Vector3(0.42f, 0.38f, 0.42f), headColor, false);
                leviMesh("ElbowFinSpur", "void_shard", armPiv.transform, new Vector3(side * 0.72f, -0.22f, 0.14f), new Vector3(-68f, side * 35f, 0f), new Vector3(0.24f, 0.58f, 0.36f), darkRed, false);
                leviMesh("ForeArm", "leviathan_seg_hp", armPiv.transform, new Vector3(side * 0.72f, -0.28f, 0.66f), new Vector3(14f, side * 24f, 0f), new Vector3(0.34f, 0.30f, 0.52f), teal2, false);
                leviMesh("HandPalm", "leviathan_seg_hp", armPiv.transform, new Vector3(side * 0.88f, -0.34f, 1.02f), new Vector3(10f, side * 10f, 0f), new Vector3(0.42f, 0.22f, 0.34f), bossDark, false);
                for (int fng = -1; fng <= 1; fng++)
                {
                    leviMesh("Claw_" + fng, "void_shard", armPiv.transform, new Vector3(side * 0.88f + fng * 0.13f, -0.35f, 1.14f), new Vector3(82f, fng * 10f, 0f), new Vector3(0.18f, 0.58f, 0.18f), toothWhite, false);
                }
                if (side < 0) leviathanArmL = armPiv.transform;
                else leviathanArmR = armPiv.transform;
            }

            // 14 Body segments
            leviathanSpineSegs.Clear();
            // Fourteen segments with progress running from 0 to 1 as i goes from 0 to 13. They are
            // created as separate root objects, not children of the head. Each starts 0.52 further
            // along -z from the boss spawn, with its own non-head target marker and a trigger
            // collider of radius 0.95.
            for (int i = 0; i < 14; i++)
            {
                float progress = i / 13f;
                GameObject spine = new GameObject("LevSpine_" + i);
                spine.transform.position = bossSpawn - Vector3.forward * (i * 0.52f);
                spine.AddComponent<LeviathanBossTarget>().IsHead = false;
                SphereCollider segHit = spine.AddComponent<SphereCollider>();
                segHit.radius = 0.95f;
                segHit.isTrigger = true;

                // Size tapers linearly toward the tail. Example: i = 6 gives progress ≈ 0.46,
                // width ≈ 1.34 - 0.98 × 0.46 ≈ 0.89 and height ≈ 0.76; i = 13 gives 0.36 by 0.32.
                float segW = Mathf.Lerp(1.34f, 0.36f, progress);
                float segH = Mathf.Lerp(1.16f, 0.32f, progress);
                // Even segments use the dark body color and odd ones a 45 percent blend toward
                // teal, which gives a banded pattern.
                Color segColor = (i % 2 == 0) ? bossDark : Color.Lerp(bossDark, teal2, 0.45f);

                leviMesh("SegBodyHP", "leviathan_seg_hp", spine.transform, Vector3.zero, Vector3.zero, new Vector3(segW, segH, 1.68f), segColor, false);
                leviMesh("SegCarapace", "leviathan_seg_hp", spine.transform, new Vector3(0, segH * 0.22f, -0.06f), Vector3.zero, new Vector3(segW * 0.88f, segH * 0.65f, 1.35f), headColor, false);

                // Side spikes shrink from 0.55 to 0.2 along the body and are placed just outside
                // the segment's half-width.
                float latSpikeLen = Mathf.Lerp(0.55f, 0.2f, progress);
                leviMesh("SegLatSpikeL", "void_shard", spine.transform, new Vector3(-segW * 0.58f, 0f, 0f), new Vector3(-55f, -65f, 45f), new Vector3(latSpikeLen * 0.5f, latSpikeLen, latSpikeLen * 0.7f), teal2, false);
                leviMesh("SegLatSpikeR", "void_shard", spine.transform, new Vector3(segW * 0.58f, 0f, 0f), new Vector3(-55f, 65f, -45f), new Vector3(latSpikeLen * 0.5f, latSpikeLen, latSpikeLen * 0.7f), teal2, false);

                // Glowing side marks go only on even segments below 12, that is 0, 2, 4, 6, 8 and
                // 10.
                if (i % 2 == 0 && i < 12)
                {
                    leviMesh("SegBiolumL", "void_shard", spine.transform, new Vector3(-segW * 0.63f, 0.14f, 0.1f), new Vector3(0f, 0f, 90f), new Vector3(0.14f, 0.18f, 0.28f), bioBlue, true);
                    leviMesh("SegBiolumR", "void_shard", spine.transform, new Vector3(segW * 0.63f, 0.14f, 0.1f), new Vector3(0f, 0f, -90f), new Vector3(0.14f, 0.18f, 0.28f), bioBlue, true);
                }

                // Every segment except the last gets two dorsal spikes. The last segment gets tail
                // flukes instead.
                if (i < 13)
                {
                    float spineScale = Mathf.Lerp(1.05f, 0.36f, progress);
                    leviMesh("SegDorsalMain", "void_shard", spine.transform, new Vector3(0f, segH * 0.48f, 0.08f), new Vector3(-38f, 0f, 0f), new Vector3(0.26f, spineScale, 0.62f), darkRed, false);
                    leviMesh("SegDorsalRear", "void_shard", spine.transform, new Vector3(0f, segH * 0.42f, -0.32f), new Vector3(-48f, 0f, 0f), new Vector3(0.2f, spineScale * 0.75f, 0.48f), darkRed, false);
                }

                // Ventral fins
                if (i == 5 || i == 10)
                {
                    float limbScale = i == 5 ? 0.95f : 0.65f;
                    leviMesh("VentralFinL", "void_shard", spine.transform, new Vector3(-segW * 0.55f, -segH * 0.32f, -0.15f), new Vector3(-62f, -48f, 52f), new Vector3(0.32f * limbScale, 1.15f * limbScale, 0.65f * limbScale), darkRed, false);
                    leviMesh("VentralFinR", "void_shard", spine.transform, new Vector3(segW * 0.55f, -segH * 0.32f, -0.15f), new Vector3(-62f, 48f, -52f), new Vector3(0.32f * limbScale, 1.15f * limbScale, 0.65f * limbScale), darkRed, false);
                }

                // Tail flukes
                if (i == 13)
                {
                    leviMesh("TailFlukeL", "void_shard", spine.transform, new Vector3(-0.35f, 0.08f, -0.35f), new Vector3(-72f, -38f, 25f), new Vector3(0.45f, 1.65f, 0.85f), darkRed, false);
                    leviMesh("TailFlukeR", "void_shard", spine.transform, new Vector3(0.35f, 0.08f, -0.35f), new Vector3(-72f, 38f, -25f), new Vector3(0.45f, 1.65f, 0.85f), darkRed, false);
                    leviMesh("TailFlukeCenter", "void_shard", spine.transform, new Vector3(0f, 0.04f, -0.45f), new Vector3(-86f, 0f, 0f), new Vector3(0.3f, 1.45f, 0.65f), headColor, false);
                }

                leviathanSpineSegs.Add(spine.transform);
            }

            UpdateAmbientUnderwaterEcosystem(center, true);

            // --- Mechanical Sea Mines (extra threat layer) ---
            Color mineShell = new Color(0.14f, 0.16f, 0.2f);
            Color mineRing = new Color(0.24f, 0.27f, 0.32f);
            Color mineGlow = new Color(1f, 0.16f, 0.14f);
            // Eighteen horn directions per mine: the six axes, the eight cube diagonals and the
            // four horizontal diagonals, all normalized so the horns sit at the same distance from
            // the core.
            Vector3[] mineDirs =
            {
                Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back,
                new Vector3(1f, 1f, 1f).normalized, new Vector3(-1f, 1f, 1f).normalized, new Vector3(1f, 1f, -1f).normalized, new Vector3(-1f, 1f, -1f).normalized,
                new Vector3(1f, -1f, 1f).normalized, new Vector3(-1f, -1f, 1f).normalized, new Vector3(1f, -1f, -1f).normalized, new Vector3(-1f, -1f, -1f).normalized,
                new Vector3(1f, 0f, 1f).normalized, new Vector3(-1f, 0f, 1f).normalized, new Vector3(1f, 0f, -1f).normalized, new Vector3(-1f, 0f, -1f).normalized
            };

            // Three mines 120 degrees apart, starting at 55 degrees, on a 24-unit ring around the
            // center.
            for (int mi = 0; mi < 3; mi++)
            {
                float angm = (mi * 120f + 55f) * Mathf.Deg2Rad;
                Vector3 mPos = center + new Vector3(Mathf.Cos(angm) * 24f, 0f, Mathf.Sin(angm) * 24f);
                float wh = xawp;
                try { wh = WaterManager.GetWaterHeight(mPos); } catch { }
                float fY = wh - 8f;
                RaycastHit hit;
                // This ray starts 3 above the water and reaches 32 down. Without a hit, the floor
                // stays 8 below the surface.
                if (Physics.Raycast(new Vector3(mPos.x, wh + 3f, mPos.z), Vector3.down, out hit, 32f, ~20, QueryTriggerInteraction.Ignore))
                    fY = hit.point.y;
                // When water is shallower than 3.8 at that spot, the mine moves 55 percent of the
                // way toward the center (from 24 to 10.8 units out) and the water and floor are
                // sampled again.
                if (wh - fY < 3.8f)
                {
                    mPos = Vector3.Lerp(mPos, center, 0.55f);
                    try { wh = WaterManager.GetWaterHeight(mPos); } catch { }
                    if (Physics.Raycast(new Vector3(mPos.x, wh + 3f, mPos.z), Vector3.down, out hit, 32f, ~20, QueryTriggerInteraction.Ignore))
                        fY = hit.point.y;
                }
                // Mine height is 54 percent of the way from floor to surface, at least 2.4 above
                // the floor and at most 1.65 below the surface. The surface limit is applied last,
                // so it wins when they conflict. Example: floor -10, water 0 gives -4.6. Floor -3,
                // water 0 first gives -1.38, is raised to -0.6, then capped at -1.65.
                float mineY = Mathf.Lerp(fY, wh, 0.54f);
                mineY = Mathf.Max(fY + 2.4f, mineY);
                mineY = Mathf.Min(wh - 1.65f, mineY);
                mPos.y = mineY;

                GameObject mine = new GameObject("Reelbound_SeaMine_" + mi);
                mine.transform.position = mPos;

                GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                UnityEngine.Object.Destroy(sphere.GetComponent<Collider>());
                sphere.transform.SetParent(mine.transform, false);
                sphere.transform.localScale = Vector3.one * 1.85f;
                Renderer sr = sphere.GetComponent<Renderer>();
                if (sr != null) { Material m = new Material(sh); m.color = mineShell; sr.material = m; }

                GameObject ringG = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                UnityEngine.Object.Destroy(ringG.GetComponent<Collider>());
                ringG.transform.SetParent(mine.transform, false);
                ringG.transform.localScale = new Vector3(1.94f, 0.08f, 1.94f);
                Renderer rr = ringG.GetComponent<Renderer>();
                if (rr != null) { Material m = new Material(sh); m.color = mineRing; rr.material = m; }

                for (int d = 0; d < mineDirs.Length; d++)
                {
                    Vector3 dDir = mineDirs[d];
                    // FromToRotation turns each cylinder's up axis onto its horn direction. Base,
                    // spike and glowing cap sit at 0.9, 1.15 and 1.48 along that direction.
                    Quaternion qRot = Quaternion.FromToRotation(Vector3.up, dDir);

                    GameObject fBase = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    UnityEngine.Object.Destroy(fBase.GetComponent<Collider>());
                    fBase.transform.SetParent(mine.transform, false);
                    fBase.transform.localPosition = dDir * 0.9f;
                    fBase.transform.localRotation = qRot;
                    fBase.transform.localScale = new Vector3(0.32f, 0.08f, 0.32f);
                    Renderer fbR = fBase.GetComponent<Renderer>();
                    if (fbR != null) { Material m = new Material(sh); m.color = mineRing; fbR.material = m; }

                    GameObject fSpike = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    UnityEngine.Object.Destroy(fSpike.GetComponent<Collider>());
                    fSpike.transform.SetParent(mine.transform, false);
                    fSpike.transform.localPosition = dDir * 1.15f;
                    fSpike.transform.localRotation = qRot;
                    fSpike.transform.localScale = new Vector3(0.18f, 0.34f, 0.18f);
                    Renderer fsR = fSpike.GetComponent<Renderer>();
                    if (fsR != null) { Material m = new Material(sh); m.color = mineShell; fsR.material = m; }

                    GameObject lCap = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    UnityEngine.Object.Destroy(lCap.GetComponent<Collider>());
                    lCap.transform.SetParent(mine.transform, false);
                    lCap.transform.localPosition = dDir * 1.48f;
                    lCap.transform.localScale = Vector3.one * 0.21f;
                    Renderer lcR = lCap.GetComponent<Renderer>();
                    if (lcR != null) { Material m = new Material(transSh ?? sh); m.color = mineGlow; lcR.material = m; }
                }

                // The tether runs from the bottom of the shell, 0.95 below the mine center, down
                // to the floor, with a minimum of 0.5. A Unity cylinder primitive is 2 units tall,
                // so the y scale is half the length and the stem is centered halfway down.
                // Example: mine at -4.6 and floor at -10 give length 4.45, scale 2.225 and local y
                // -3.175, which spans world -5.55 to -10.
                float centStemLen = Mathf.Max(0.5f, mPos.y - 0.95f - fY);
                GameObject stem = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                UnityEngine.Object.Destroy(stem.GetComponent<Collider>());
                stem.transform.SetParent(mine.transform, false);
                stem.transform.localPosition = new Vector3(0f, -0.95f - centStemLen * 0.5f, 0f);
                stem.transform.localScale = new Vector3(0.12f, centStemLen * 0.5f, 0.12f);
                Renderer stR = stem.GetComponent<Renderer>();
                if (stR != null) { Material m = new Material(sh); m.color = mineRing; stR.material = m; }

                Light mLight = mine.AddComponent<Light>();
                mLight.type = LightType.Point;
                mLight.color = mineGlow;
                mLight.range = 6.5f;
                mLight.intensity = 2.2f;

                leviathanMineObjs.Add(mine);
            }

            // The nest center is sent out only when this call does not run while
            // mpApplyingRemoteEvent is set.
            if (!mpApplyingRemoteEvent)
            {
                BroadcastWorldEventState(11, leviathanNestCenter, 0);
            }

            RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetLeviathanRoarClip(), 0.24f);
            ShowNotification("WORLD EVENT: LEVIATHAN'S NEST! Beware of the Sea Leviathan & Mines — collect 5 Giant Clam Pearls!");
        }
    }
}

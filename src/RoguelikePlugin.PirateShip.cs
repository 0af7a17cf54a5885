/*
 * Builds a pirate ship from Unity primitives and two procedurally lofted meshes, and tracks how
 * the pirate crew dies. BuildPirateShip creates a kinematic root object and parents every part to
 * it in ship-local coordinates: the hull, the deck, rails, cannons, a helm wheel under its own
 * pivot, then the mast and sail. Walkable colliders are gathered into hullCols and handed to a
 * PirateShipController together with the deck and helm geometry. OnPirateCrewKilled recounts the
 * living crew from the shared pirateCrewList and announces each loss. When none remain, it starts
 * the ship's dynamite explosion, or without a ship root it ends the event and awards one gun token
 * per island key. SyncRemotePirateKill applies a kill for a given crew index to the first matching
 * living member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Rendering;
using FishNet.Managing;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        // ── SPAWNABLE COBBLESTONE CAUSEWAY ASSET ──────────────
        // ==========================================================
        // ☠️ PIRATE PARTY WORLD EVENT — 5 CREW + DECK CANNONS
        // ==========================================================

        // ==========================================================
        // 🛠 BUILD ROBUST PURE PRIMITIVE HULL, DECK & ATTACHED HELM/WHEEL
        // ==========================================================
        private static GameObject BuildPirateShip(Vector3 islandCenter)
        {
            // Root of the whole ship; every part below is parented to it with worldPositionStays
            // false, so all positions in this method are ship-local.
            GameObject ship = new GameObject("Reelbound_PirateShip");
            // Falls back to "Sprites/Default" when GetColoredShader returns null. If that lookup
            // also fails, coloredShader is null and the parts keep Unity's default primitive
            // material.
            Shader coloredShader = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");

            // Helper for decorative parts only: it removes the primitive's collider, so these
            // parts never block movement and never enter hullCols. It sets _BaseColor and _Color
            // only when the shader has them, so the tint works with either shader convention.
            // Shadows are turned off.
            Action<string, PrimitiveType, Vector3, Vector3, Vector3, Color> addShipPart = (name, pt, lPos, lRot, lScale, col) =>
            {
                GameObject nodeObj = GameObject.CreatePrimitive(pt);
                nodeObj.name = name;
                Collider cld = nodeObj.GetComponent<Collider>();
                // Object.Destroy is deferred to the end of the frame, so the collider still exists
                // briefly after this call.
                if (cld != null) UnityEngine.Object.Destroy(cld);
                nodeObj.transform.SetParent(ship.transform, false);
                nodeObj.transform.localPosition = lPos;
                nodeObj.transform.localRotation = Quaternion.Euler(lRot);
                nodeObj.transform.localScale = lScale;
                Renderer rnd = nodeObj.GetComponent<Renderer>();
                if (rnd != null && coloredShader != null)
                {
                    Material mat = new Material(coloredShader);
                    mat.color = col;
                    if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", col);
                    if (mat.HasProperty("_Color")) mat.SetColor("_Color", col);
                    rnd.material = mat;
                    rnd.shadowCastingMode = ShadowCastingMode.Off;
                }
            };

            // Shared palette for parts built in both the primitive branch and the mast and sail
            // section at the end.
            Color pirateHullBarnwood = new Color(0.32f, 0.19f, 0.10f); // Dark Weathered Barnwood
            Color pirateHullPlanks = new Color(0.48f, 0.30f, 0.16f);  // Clean Wood Planks
            Color pirateGoldTrim = new Color(0.86f, 0.68f, 0.22f);  // Distinct sailboat brass gold
            Color pirateBlackSail = new Color(0.10f, 0.10f, 0.13f);  // Clean pirate sail canvas

            // Chooses between the primitive hull built below and deck heights sampled through
            // GetDeckYAt. With false, loadedBoardY stays fixed and the GetDeckYAt calls further
            // down are skipped.
            bool useUvWrapHull = false;
            // These loaded values are what the controller receives at the end. The deck is 2.5
            // wide and 5.7 long, from the half extents 1.25 and 2.85.
            float loadedBoardY = 0.56f; // Lowered deck height so pirates stand on the deck's level!
            float loadedBoardHalfW = 1.25f;
            float loadedBoardHalfL = 2.85f;
            Vector3 loadedWheelPos = new Vector3(0f, 1.38f, -2.55f);
            Vector3 loadedDriverPos = new Vector3(0f, 0.96f, -3.15f);
            // Only parts created with withCollider true, through addShipSolid or
            // addPirateCurvedMesh, land here. These colliders become the controller's
            // HullColliders.
            List<Collider> hullCols = new List<Collider>();

            // Kinematic RB
            Rigidbody rb = ship.AddComponent<Rigidbody>();
            // Kinematic with no gravity, so the physics engine never moves the ship on its own.
            // This also makes the non-convex MeshColliders added below legal, since Unity allows
            // non-convex mesh colliders only on kinematic or static bodies.
            rb.isKinematic = true;
            rb.useGravity = false;

            if (!useUvWrapHull)
            {
                // GREAT PIRATE SAILBOAT — ROBUST PURE PRIMITIVES
                Color deckWoodColor = new Color(0.36f, 0.21f, 0.11f); // Dark Maple Wood
                Color darkIronCarbon = new Color(0.16f, 0.17f, 0.2f); // Aged Iron/Dark Hardware
                Color glowingLanternGold = new Color(1f, 0.72f, 0.22f); // Gold Lantern Glowing color

                // Like addShipPart, but it can keep the collider (recording it in hullCols) and
                // returns the object, so callers can adjust its rotation or reparent it
                // afterwards.
                Func<string, PrimitiveType, Vector3, Vector3, Vector3, Color, bool, GameObject> addShipSolid = (pName, pt, lPos, lRot, lScale, col, withCollider) =>
                {
                    GameObject pObj = GameObject.CreatePrimitive(pt);
                    pObj.name = pName;
                    Collider c = pObj.GetComponent<Collider>();
                    if (!withCollider && c != null) UnityEngine.Object.Destroy(c);
                    else if (withCollider && c != null) hullCols.Add(c); // collect hull walking surfaces
                    pObj.transform.SetParent(ship.transform, false);
                    pObj.transform.localPosition = lPos;
                    pObj.transform.localRotation = Quaternion.Euler(lRot);
                    pObj.transform.localScale = lScale;
                    Renderer rnd = pObj.GetComponent<Renderer>();
                    if (rnd != null && coloredShader != null)
                    {
                        Material mat = new Material(coloredShader);
                        mat.color = col;
                        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", col);
                        if (mat.HasProperty("_Color")) mat.SetColor("_Color", col);
                        rnd.material = mat;
                        rnd.shadowCastingMode = ShadowCastingMode.Off;
                    }
                    return pObj;
                };

                // PIRATE BOAT HULL — CRAFTED ROBUST CURVED VERTICAL SIDES HULL
                Func<string, Mesh, Color, bool, GameObject> addPirateCurvedMesh = (mName, meshObj, col, withCollider) =>
                {
                    // Wraps a generated mesh in a new child object with a MeshFilter and
                    // MeshRenderer. It uses the same two-property tint logic as the primitive
                    // helpers.
                    GameObject meshG = new GameObject(mName);
                    meshG.transform.SetParent(ship.transform, false);
                    MeshFilter mf = meshG.AddComponent<MeshFilter>();
                    mf.sharedMesh = meshObj;
                    MeshRenderer mr = meshG.AddComponent<MeshRenderer>();
                    if (coloredShader != null)
                    {
                        Material mat = new Material(coloredShader);
                        mat.color = col;
                        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", col);
                        if (mat.HasProperty("_Color")) mat.SetColor("_Color", col);
                        mr.material = mat;
                    }
                    mr.shadowCastingMode = ShadowCastingMode.Off;
                    if (withCollider)
                    {
                        MeshCollider mc = meshG.AddComponent<MeshCollider>();
                        mc.sharedMesh = meshObj;
                        // Non-convex, so the collider follows the exact curved surface players
                        // stand on instead of a convex shell that would fill the hull's interior.
                        mc.convex = false;
                        hullCols.Add(mc); // collect hull walking surface!
                    }
                    return meshG;
                };

                // Loft cross-sectional curvature with smooth banana arc and smooth deep-v bottom rocker keel
                int segments = 24;
                // Half-width of the hull at normalized length t, where t=0 is z=-4 and t=1 is
                // z=4.9. Traced values: 1.18 at t=0, 1.58 at t=0.15, 1.72 at t=0.58, then it
                // narrows to about 0.17 at t=1. Max(0.02, …) keeps the Pow base positive.
                Func<float, float> hexA = (float t) =>
                {
                    if (t < 0.15f) return Mathf.Lerp(1.18f, 1.58f, t / 0.15f);
                    else if (t < 0.58f) return Mathf.Lerp(1.58f, 1.72f, (t - 0.15f) / 0.43f);
                    else { float tt = (t - 0.58f) / 0.42f; return 1.72f * Mathf.Pow(Mathf.Max(0.02f, 1f - tt * 0.96f), 0.72f); }
                };
                // Extra height of the hull's top edge toward both ends. The first term falls from
                // 0.42 at t=0 to 0 at t=0.30, and the second rises from 0 at t=0.60 to 0.52 at
                // t=1. Between 0.30 and 0.60 the rim is flat. Example: t=0.8 gives 0.5^1.7·0.52 ≈
                // 0.16.
                Func<float, float> hexBLocal = (float t) =>
                {
                    float bowLift = Mathf.Pow(Mathf.Max(0f, 1f - t / 0.30f), 1.60f) * 0.42f;
                    float sternLift = Mathf.Pow(Mathf.Max(0f, (t - 0.60f) / 0.40f), 1.70f) * 0.52f;
                    return bowLift + sternLift;
                };

                // coneV holds the vertices and coneT the triangle indices of the hull's outer skin
                // first, then the inner skin appended after it.
                List<Vector3> coneV = new List<Vector3>();
                List<int> coneT = new List<int>();
                // Vertices per cross-section ring, ordered left rim, left mid, left lower, keel,
                // right lower, right mid, right rim. Vertex k of ring s is therefore at index
                // s*7+k.
                int cSeg = 7;  // 4 top + 3 boat-belly keel points running straight along the center!

                // segments+1 = 25 rings, so the outer skin has 175 vertices before the closing
                // spike.
                for (int s = 0; s <= segments; s++)
                {
                    float t = s / (float)segments;
                    float z = Mathf.Lerp(-4f, 4.9f, t);
                    float A = hexA(t);
                    float bL = hexBLocal(t);

                    // The keel stays at -0.34 up to t=0.72, then curves up to -0.34+0.45 = 0.11 at
                    // t=1.
                    float bottomY = -0.34f + Mathf.Pow(Mathf.Max(0f, (t - 0.72f) / 0.28f), 1.60f) * 0.45f;
                    float shp = 0.72f;
                    // The rim sits at 0.72 plus the end lift; for example 0.72+0.42 = 1.14 at t=0.
                    float topY = shp + bL;

                    coneV.Add(new Vector3(-A, topY, z));
                    // Mid-side points sit at 90% of the half-width and 48% of the way from keel to
                    // rim.
                    coneV.Add(new Vector3(-A * 0.90f, Mathf.Lerp(bottomY, topY, 0.48f), z));
                    coneV.Add(new Vector3(-A * 0.45f, bottomY + 0.08f, z));
                    coneV.Add(new Vector3(0f, bottomY, z)); // Pure straight boat-belly keel apex!
                    coneV.Add(new Vector3(A * 0.45f, bottomY + 0.08f, z));
                    coneV.Add(new Vector3(A * 0.90f, Mathf.Lerp(bottomY, topY, 0.48f), z));
                    coneV.Add(new Vector3(A, topY, z));
                }

                // Stitches each pair of neighbouring rings with 6 quads of two triangles each.
                // That makes 24·6·2 = 288 triangles, or 864 indices.
                for (int seg = 0; seg < segments; seg++)
                {
                    int r0 = seg * cSeg;
                    int r1 = (seg + 1) * cSeg;
                    for (int k = 0; k < cSeg - 1; k++)
                    {
                        coneT.Add(r0 + k); coneT.Add(r1 + k); coneT.Add(r1 + k + 1);
                        coneT.Add(r0 + k); coneT.Add(r1 + k + 1); coneT.Add(r0 + k + 1);
                    }
                }

                // Close bow perfectly
                int bowSpike = coneV.Count;
                // One extra vertex (index 175) at z=-4 closes the open t=0 ring as a fan of 6
                // triangles over ring 0's vertices 0–6.
                coneV.Add(new Vector3(0f, 0.45f, -4f));
                for (int k = 0; k < cSeg - 1; k++)
                {
                    coneT.Add(bowSpike); coneT.Add(k + 1); coneT.Add(k);
                }

                // Smooth 2-sided hull thickness (open stern, backface tugs inward)
                int iSpikeStart = coneV.Count;
                // Copies all 175 ring vertices, moved 0.04 toward the centreline and raised 0.035,
                // to form an inner skin. The keel vertex has x=0, fails the 0.02 test and keeps
                // its x.
                for (int iBase = 0; iBase < bowSpike; iBase++)
                {
                    Vector3 v = coneV[iBase];
                    float backX = Mathf.Abs(v.x) > 0.02f ? v.x - Mathf.Sign(v.x) * 0.04f : v.x;
                    coneV.Add(new Vector3(backX, v.y + 0.035f, v.z));
                }

                int iBowSpike = coneV.Count;
                // Inner counterpart of the closing spike, set 0.04 inward along z.
                coneV.Add(new Vector3(0f, 0.45f, -3.96f));

                // oldT is 864 ring indices plus 18 fan indices = 882. The loop stops at 882-18 =
                // 864, so only the ring triangles are copied, not the fan that references the
                // outer spike.
                int oldT = coneT.Count;
                for (int t = 0; t < oldT - (cSeg - 1) * 3; t += 3)
                {
                    // Each copied triangle is offset to the inner vertices, and its second and
                    // third indices are swapped. This reverses the winding, so the inner skin
                    // faces the other way and the hull shows from inside as well.
                    coneT.Add(iSpikeStart + coneT[t]);
                    coneT.Add(iSpikeStart + coneT[t + 2]);
                    coneT.Add(iSpikeStart + coneT[t + 1]);
                }
                for (int k = 0; k < cSeg - 1; k++)
                {
                    // The inner fan uses the opposite index order to the outer fan, again so that
                    // it faces the opposite way.
                    coneT.Add(iBowSpike); coneT.Add(iSpikeStart + k); coneT.Add(iSpikeStart + k + 1);
                }

                Mesh curvedHullMesh = new Mesh();
                // 175+1+175+1 = 352 vertices, well within the default 16-bit index format of a new
                // Mesh.
                curvedHullMesh.vertices = coneV.ToArray();
                curvedHullMesh.triangles = coneT.ToArray();
                // The two skins share no vertices, so each gets its own normals instead of
                // averaged ones.
                curvedHullMesh.RecalculateNormals();
                addPirateCurvedMesh("PirateHullCurved", curvedHullMesh, deckWoodColor, true);

                // PIRATE BOAT DECK PLANKING — CRAFTED ROBUST BOTH 2-SIDED TAPERED NARROW ARCH ROOF DECK
                List<Vector3> deckV = new List<Vector3>();
                List<int> deckT = new List<int>();
                // The deck uses 3 vertices per ring: left edge, a centre ridge 0.03 higher and
                // right edge. It spans z -3.95 to 4.75, just inside the hull's -4 to 4.9. At 96%
                // of hexA it stays within the walls.
                for (int s = 0; s <= segments; s++)
                {
                    float t = s / (float)segments;
                    float z = Mathf.Lerp(-3.95f, 4.75f, t);
                    float dHalf = hexA(t) * 0.96f; // 96% perfect deck width to stay inside walls
                    // Only 35% of the end lift is applied. Midships the deck sits at 0.54, 0.18
                    // below the 0.72 rim; at t=0 it is 0.54+0.42·0.35 ≈ 0.69.
                    float dY = 0.54f + hexBLocal(t) * 0.35f; // elegantly flat board height
                    deckV.Add(new Vector3(-dHalf, dY, z));
                    deckV.Add(new Vector3(0f, dY + 0.03f, z));
                    deckV.Add(new Vector3(dHalf, dY, z));
                }
                // Two quads per ring pair (left half and right half), giving 24·4 = 96 triangles.
                for (int seg = 0; seg < segments; seg++)
                {
                    int r0 = seg * 3;
                    int r1 = (seg + 1) * 3;
                    deckT.Add(r0); deckT.Add(r1); deckT.Add(r1 + 1);
                    deckT.Add(r0); deckT.Add(r1 + 1); deckT.Add(r0 + 1);
                    deckT.Add(r0 + 1); deckT.Add(r1 + 1); deckT.Add(r1 + 2);
                    deckT.Add(r0 + 1); deckT.Add(r1 + 2); deckT.Add(r0 + 2);
                }
                int iDeckStart = deckV.Count;
                // Duplicates every deck vertex 0.05 lower to give the board an underside.
                for (int iBase = 0; iBase < iDeckStart; iBase++)
                {
                    Vector3 v = deckV[iBase];
                    deckV.Add(new Vector3(v.x, v.y - 0.05f, v.z));

                }
                int oldDeckT = deckT.Count;
                // Copies all deck triangles onto the lower vertices with reversed winding, so the
                // 0.05-thick deck renders from above and below.
                for (int t = 0; t < oldDeckT; t += 3)
                {
                    deckT.Add(iDeckStart + deckT[t]);
                    deckT.Add(iDeckStart + deckT[t + 2]);
                    deckT.Add(iDeckStart + deckT[t + 1]);
                }

                Mesh curvedDeckMesh = new Mesh();
                curvedDeckMesh.vertices = deckV.ToArray();
                curvedDeckMesh.triangles = deckT.ToArray();
                curvedDeckMesh.RecalculateNormals();
                // The deck collider goes into hullCols with the hull's, so both curved meshes are
                // walkable.
                addPirateCurvedMesh("PirateDeckCurved", curvedDeckMesh, pirateHullPlanks, true);

                // 3. Sleek Sailboat Bowsprit (exactly 72-degree bow angle, straight flat sloping down toward the water)
                addShipSolid("Bowsprit", PrimitiveType.Cylinder, new Vector3(0f, 1.25f, 5.45f), new Vector3(72f, 0f, 0f), new Vector3(0.14f, 1.65f, 0.14f), pirateHullBarnwood, false);

                // Stern Quarterdeck Raised Platform & Sleek Planking Bridge Railings (Pure Cuboids)
                addShipSolid("Quarterdeck", PrimitiveType.Cube, new Vector3(0f, 0.78f, -3.05f), Vector3.zero, new Vector3(2.26f, 0.38f, 1.75f), pirateHullBarnwood, true);
                // The floor spans y 0.92–1.00 on top of the quarterdeck block (0.59–0.97),
                // matching the 0.96 height of loadedDriverPos. It keeps a collider so it can be
                // stood on.
                addShipSolid("QuarterdeckFloor", PrimitiveType.Cube, new Vector3(0f, 0.96f, -3.05f), Vector3.zero, new Vector3(2.18f, 0.08f, 1.65f), pirateHullPlanks, true);
                // Trim is decoration only, so it has no collider.
                addShipSolid("SternTrim", PrimitiveType.Cube, new Vector3(0f, 1.12f, -3.92f), Vector3.zero, new Vector3(2.32f, 0.16f, 0.18f), pirateGoldTrim, false);

                // SCULPTED ELEGANT 2-SIDED PURE PRIMITIVE ARCHED ENCLOSED BRIDGE BALUSTRADE (Port/Starboard)
                for (int side = -1; side <= 1; side += 2)
                {
                    // Seven posts per side. t steps by 0.11 from 0.14 to 0.80, using the same hexA
                    // and hexBLocal curves as the hull.
                    int pCount = 7;
                    for (int p = 0; p < pCount; p++)
                    {
                        float t = 0.14f + p * 0.11f; // Posts span t=0.14 to 0.80
                        float z = Mathf.Lerp(-4f, 4.9f, t);
                        float A = hexA(t) * 0.96f;
                        float bL = hexBLocal(t);
                        float xPos = side * A;
                        // Posts are placed from the hull rim height (0.72 plus lift), not from the
                        // lower deck height.
                        float dY = 0.72f + bL;

                        addShipSolid("RailPost_" + side + "_" + p, PrimitiveType.Cylinder,
                            new Vector3(xPos, dY + 0.14f, z), Vector3.zero, new Vector3(0.08f, 0.22f, 0.08f), pirateHullBarnwood, false);

                        // Add diagonal slanted top handrail segment between current and next posts
                        if (p < pCount - 1)
                        {
                            // Recomputes the next post's position the same way, so each handrail
                            // segment spans exactly two posts.
                            float t2 = 0.14f + (p + 1) * 0.11f;
                            float z2 = Mathf.Lerp(-4f, 4.9f, t2);
                            float A2 = hexA(t2) * 0.96f;
                            float bL2 = hexBLocal(t2);
                            float xPos2 = side * A2;
                            float dY2 = 0.72f + bL2;

                            // Handrail ends sit 0.32 above the rim at the two posts. The cube is
                            // centred on their midpoint and stretched along its local z to the
                            // distance plus 0.04, so neighbouring segments overlap slightly.
                            Vector3 viaPos = new Vector3(xPos, dY + 0.32f, z);
                            Vector3 viaNext = new Vector3(xPos2, dY2 + 0.32f, z2);
                            Vector3 midPos = (viaPos + viaNext) * 0.5f;
                            float segLen = Vector3.Distance(viaPos, viaNext);
                            Vector3 dir = (viaNext - viaPos).normalized;

                            GameObject segObj = addShipSolid("RailSeg_" + side + "_" + p, PrimitiveType.Cube,
                                midPos, Vector3.zero, new Vector3(0.09f, 0.08f, segLen + 0.04f), pirateGoldTrim, false);

                            // LookRotation turns the segment's local z onto the post-to-post
                            // direction, replacing the zero rotation addShipSolid applied. The
                            // guard skips it for near-zero vectors, for which Unity logs a warning
                            // and returns identity.
                            if (dir.sqrMagnitude > 0.001f)
                                segObj.transform.localRotation = Quaternion.LookRotation(dir);
                        }
                    }
                    // Deck cannons (dark iron primitives)
                    for (int k = 0; k < 2; k++)
                    {
                        // Two cannons per side, at z -0.7 and 1.4. Rotating ±90° about z lays each
                        // cylinder's axis along x, pointing outward on that side.
                        float cannonZ = -0.7f + k * 2.1f;
                        addShipSolid("Cannon_" + side + "_" + k, PrimitiveType.Cylinder,
                            new Vector3(side * 1.58f, 0.76f, cannonZ), new Vector3(0f, 0f, side * 90f), new Vector3(0.2f, 0.45f, 0.2f), darkIronCarbon, false);
                    }
                }

                // Gold lanterns (shortened posts)
                addShipSolid("Lantern_L", PrimitiveType.Cube, new Vector3(-1.35f, 1.36f, -3.88f), Vector3.zero, new Vector3(0.22f, 0.3f, 0.22f), glowingLanternGold, false);
                // Mirrored partner of Lantern_L at x 1.35. Neither lantern has a collider.
                addShipSolid("Lantern_R", PrimitiveType.Cube, new Vector3(1.35f, 1.36f, -3.88f), Vector3.zero, new Vector3(0.22f, 0.3f, 0.22f), glowingLanternGold, false);

                // — Captain Helm (Wooden Pedestal & Golden Steering Wheel natively attached + 12 teeth outer rim) —
                // Low fixed helm tower placed far aft to allow the passenger seat to sit in front of it!
                addShipSolid("HelmPedestalBase", PrimitiveType.Cube, new Vector3(0f, 1.06f, -2.55f), Vector3.zero, new Vector3(0.42f, 0.12f, 0.34f), pirateHullBarnwood, false);
                // The post is 0.64 tall and centred at 1.38, so it spans 1.06–1.70. The cap at
                // 1.70 and the wheel pivot share that height.
                addShipSolid("HelmPedestalPost", PrimitiveType.Cube, new Vector3(0f, 1.38f, -2.55f), Vector3.zero, new Vector3(0.2f, 0.64f, 0.22f), pirateHullBarnwood, false);
                addShipSolid("HelmPedestalCap", PrimitiveType.Cube, new Vector3(0f, 1.70f, -2.55f), Vector3.zero, new Vector3(0.26f, 0.10f, 0.26f), pirateGoldTrim, false);

                // Every wheel part is parented to this pivot, so rotating the pivot alone turns
                // the whole wheel. It sits 0.14 behind the pedestal at z -2.69.
                GameObject helmPivot = new GameObject("HelmWheelPivot");
                helmPivot.transform.SetParent(ship.transform, false);
                helmPivot.transform.localPosition = new Vector3(0f, 1.70f, -2.69f);

                // Builds a part through addShipSolid, without a collider, then reparents it with
                // worldPositionStays false, so lPos, lRot and lScale are measured from the pivot
                // instead of the ship root.
                Func<string, PrimitiveType, Vector3, Vector3, Vector3, Color, GameObject> addHelmPart = (hName, pt, lPos, lRot, lScale, col) =>
                {
                    GameObject hObj = addShipSolid(hName, pt, lPos, lRot, lScale, col, false);
                    hObj.transform.SetParent(helmPivot.transform, false);
                    hObj.transform.localPosition = lPos;
                    hObj.transform.localRotation = Quaternion.Euler(lRot);
                    hObj.transform.localScale = lScale;
                    return hObj;
                };
                // Rotated 90° about x, so the hub's axis points along z and the wheel lies in the
                // pivot's xy plane.
                addHelmPart("HelmHub", PrimitiveType.Cylinder, Vector3.zero, new Vector3(90f, 0f, 0f), new Vector3(0.14f, 0.08f, 0.14f), pirateGoldTrim);
                addHelmPart("HelmAxle", PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.08f), new Vector3(90f, 0f, 0f), new Vector3(0.06f, 0.10f, 0.06f), darkIronCarbon);

                // 4 spokes
                for (int s = 0; s < 4; s++)
                {
                    // Each cylinder passes through the hub and sticks out on both sides, so four
                    // at 0°, 45°, 90° and 135° give eight spoke ends.
                    addHelmPart("HelmSpoke_" + s, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0f, 0f, s * 45f), new Vector3(0.035f, 0.34f, 0.035f), deckWoodColor);
                }

                // 12 wooden handle wheel teeth knobs
                for (int k = 0; k < 12; k++)
                {
                    // Knobs sit every 30° on a 0.25 circle; for example, k=3 lands at (0, 0.25,
                    // 0). Rotating each by the same angle turns its long local y axis tangent to
                    // the rim.
                    float ang = k * 30f * Mathf.Deg2Rad;
                    Vector3 rimP = new Vector3(Mathf.Cos(ang) * 0.25f, Mathf.Sin(ang) * 0.25f, 0f);
                    addHelmPart("HelmRim_" + k, PrimitiveType.Cube, rimP, new Vector3(0f, 0f, k * 30), new Vector3(0.055f, 0.145f, 0.055f), pirateHullBarnwood);
                }

                // Replaces the initial (0, 1.38, -2.55) with the pivot's (0, 1.70, -2.69), so the
                // controller's wheel position matches the built wheel.
                loadedWheelPos = helmPivot.transform.localPosition;
                loadedBoardY = 0.56f;
            }

            // The controller is added after every collider-bearing part exists. ToArray snapshots
            // hullCols here, and the mast and sail parts added later have no colliders.
            PirateShipController pc = ship.AddComponent<PirateShipController>();
            pc.IslandCenter = islandCenter;
            pc.HullColliders = hullCols.ToArray(); // ← Pirate hull walking surfaces

            if (useUvWrapHull)
            {
                // Samples the deck height from the controller's hull colliders. The driver is
                // placed 0.52 behind the wheel on that surface, with loadedBoardY as the fallback
                // argument.
                loadedBoardY = pc.GetDeckYAt(0f, 0.15f, -0.68f);
                loadedDriverPos = new Vector3(loadedWheelPos.x, pc.GetDeckYAt(loadedWheelPos.x, loadedWheelPos.z - 0.52f, loadedBoardY), loadedWheelPos.z - 0.52f);
            }
            // Hands the deck and helm geometry to the controller. In the primitive branch these
            // are 0.56, 1.25, 2.85, the helm pivot position and (0, 0.96, -3.15).
            pc.DeckY = loadedBoardY;
            pc.DeckHalfWidth = loadedBoardHalfW;
            pc.DeckHalfLength = loadedBoardHalfL;
            pc.WheelLocalPos = loadedWheelPos;
            pc.DriverLocalPos = loadedDriverPos;

            // Retrieve natively parented 3D wheel
            Transform actualWheel = ship.transform.Find("HelmWheelPivot");
            // Transform.Find searches direct children by name. The pivot is a direct child of the
            // root, so it is found whenever the primitive branch built it; otherwise HelmWheel
            // stays unassigned.
            if (actualWheel != null)
            {
                pc.HelmWheel = actualWheel;
            }

            // Place mast electively to form a balanced triangle across the high middle deck
            float mastZ = 0.15f;
            // The mast stands at z 0.15 and sits on the fixed deck height unless deck sampling is
            // enabled.
            float deckYForMast = useUvWrapHull ? pc.GetDeckYAt(0f, mastZ, loadedBoardY) : loadedBoardY;
            // The mast is 4.7 tall (scale 2.35 on Unity's 2-unit cylinder), centred 2.25 above the
            // deck. The crossbar is laid horizontal by the 90° z rotation, 3.6 wide and 4.0 up.
            addShipPart("MastSocket", PrimitiveType.Cylinder, new Vector3(0f, deckYForMast + 0.05f, mastZ), Vector3.zero, new Vector3(0.42f, 0.14f, 0.42f), pirateGoldTrim);
            addShipPart("Mast", PrimitiveType.Cylinder, new Vector3(0f, deckYForMast + 2.25f, mastZ), Vector3.zero, new Vector3(0.16f, 2.35f, 0.16f), pirateHullBarnwood);
            addShipPart("Crossbar", PrimitiveType.Cylinder, new Vector3(0f, deckYForMast + 4.0f, mastZ), new Vector3(0f, 0f, 90f), new Vector3(0.11f, 1.8f, 0.11f), pirateHullBarnwood);

            // Square Unfurled Pirate Sail
            addShipPart("PirateSail", PrimitiveType.Cube, new Vector3(0f, deckYForMast + 2.9f, mastZ + 0.05f), Vector3.zero, new Vector3(3.1f, 2.0f, 0.06f), pirateBlackSail);
            // The skull and crossed bones are built twice: at mastZ+0.09 in front of the sail,
            // which is centred at mastZ+0.05, and at mastZ+0.01 behind it, so the emblem shows
            // from both sides.
            addShipPart("SkullHeadF", PrimitiveType.Sphere, new Vector3(0f, deckYForMast + 3.05f, mastZ + 0.09f), Vector3.zero, new Vector3(0.68f, 0.68f, 0.06f), Color.white);
            // The two bones are tilted +35° and -35° to form an X below the skull.
            addShipPart("Bone1F", PrimitiveType.Cube, new Vector3(0f, deckYForMast + 2.58f, mastZ + 0.09f), new Vector3(0, 0, 35), new Vector3(0.95f, 0.12f, 0.04f), Color.white);
            addShipPart("Bone2F", PrimitiveType.Cube, new Vector3(0f, deckYForMast + 2.58f, mastZ + 0.09f), new Vector3(0, 0, -35), new Vector3(0.95f, 0.12f, 0.04f), Color.white);
            addShipPart("SkullHeadB", PrimitiveType.Sphere, new Vector3(0f, deckYForMast + 3.05f, mastZ + 0.01f), Vector3.zero, new Vector3(0.68f, 0.68f, 0.06f), Color.white);
            addShipPart("Bone1B", PrimitiveType.Cube, new Vector3(0f, deckYForMast + 2.58f, mastZ + 0.01f), new Vector3(0, 0, 35), new Vector3(0.95f, 0.12f, 0.04f), Color.white);
            addShipPart("Bone2B", PrimitiveType.Cube, new Vector3(0f, deckYForMast + 2.58f, mastZ + 0.01f), new Vector3(0, 0, -35), new Vector3(0.95f, 0.12f, 0.04f), Color.white);

            return ship;
        }

        // ==========================================================
        // 💀 PIRATE SHIP DYNAMITE DESTRUCTION & CREW WRITHING LOGISTICS
        // ==========================================================
        private static void OnPirateCrewKilled()
        {
            // Recount alive crew members locally
            int trackedAlive = 0;
            // Counts the living crew from the list instead of decrementing a counter, so repeated
            // calls for the same death give the same result. Null entries and dead members are
            // skipped.
            for (int i = 0; i < pirateCrewList.Count; i++)
            {
                if (pirateCrewList[i] != null && !pirateCrewList[i].IsDead)
                {
                    trackedAlive++;
                }
            }
            // Overwrites the shared pirateAliveCount with the fresh count.
            pirateAliveCount = trackedAlive;

            // psc is null when there is no ship root or it has no controller. Both branches below
            // treat null as "not crashing".
            PirateShipController psc = pirateShipRoot != null ? pirateShipRoot.GetComponent<PirateShipController>() : null;

            if (trackedAlive > 0)
            {
                // Stage 1: One or more pirates died, but some crew remain! Ship does NOT go down.
                if (psc == null || !psc.IsCrashing)
                {
                    // The total of 5 is fixed in the text; after two deaths it reads "3/5".
                    ShowNotification($"☠ PIRATE DOWN! ({trackedAlive}/5 Pirates Remaining!)");
                }
            }
            else if (isPiratePartyActive)
            {
                // Stage 2: ALL pirates are dead! The ship begins to crash and sink underwater!
                if (psc == null || !psc.IsCrashing)
                {
                    // Starts the explosion only while the controller does not report IsCrashing.
                    if (pirateShipRoot != null)
                    {
                        TriggerPirateBoatDynamiteExplosion(false);
                    }
                    else
                    {
                        // Fallback if boat root doesn't exist
                        EndWorldEvent();
                        // The cleanup also removes any cobblestone placement preview and resets
                        // its timer to -1.
                        if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
                        cobblePlaceTimer = -1f;
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPirateVictoryJingleClip(), 0.9f);

                        // The award is keyed per island. The Contains check gives at most one
                        // token per island key, even if this branch runs again.
                        string pirateAwardKey = "pirate_party_" + GetCurrentIslandKey();
                        if (!IslandsAwardedGunToken.Contains(pirateAwardKey))
                        {
                            IslandsAwardedGunToken.Add(pirateAwardKey);
                            GunTokens++;
                            BroadcastLobbyGunTokenReward(pirateAwardKey);
                        }
                        ShowNotification("☠ ALL PIRATES DEFEATED! Pirate Party Cleared — +1 Gun Token!");
                    }
                }
            }
        }

        /// <summary>
        /// Kills the first living crew member whose CrewIndex matches, using Die(true). Nothing
        /// happens when no pirate party is active, no member matches, or the match is already dead.
        /// </summary>
        private static void SyncRemotePirateKill(int crewIdx)
        {
            // Only applies if there is an active pirate event in progress
            if (!isPiratePartyActive) return;

            for (int i = 0; i < pirateCrewList.Count; i++)
            {
                if (pirateCrewList[i] != null && pirateCrewList[i].CrewIndex == crewIdx && !pirateCrewList[i].IsDead)
                {
                    // Kill member locally to stop aggro looping and turn them into a physics corpse
                    pirateCrewList[i].Die(true);
                    // Stops at the first match, so if several living members share an index only
                    // one dies per call.
                    break;
                }
            }
        }

    }
}

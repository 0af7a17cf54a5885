/*
 * Streams generated low-poly seabed scenery around the player in 24-unit square chunks, each baked
 * into a single vertex-colored mesh, and also keeps custom gun tiers, a short music cue for one
 * equipped weapon and a reflection helper for fish. UpdateAmbientUnderwaterEcosystem is called
 * with the player position; it evicts distant chunks and asks BuildUnderwaterChunkScenery for
 * missing nearby ones, which places props from seeded hashes and merges them through
 * AppendBakedSubmesh. Each chunk GameObject and its mesh are owned by ambientSeabedChunks and
 * destroyed together on eviction or by ClearAmbientUnderwaterEcosystem. UpdateDragonScimitarMusic
 * pauses game music while a clip plays for up to seven seconds after equipping, then resumes what
 * it paused.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Linq;
using BepInEx;
using FishNet;
using FishNet.Managing;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Explicit tier per gun id; when an id is present here it overrides the unlocked and
        /// upgraded sets in GetGunTier.
        /// </summary>
        private static Dictionary<string, int> CustomGunUpgrades = new Dictionary<string, int>();

        /// <summary>
        /// Live seabed chunks keyed by chunk coordinates packed as (cx &lt;&lt; 32) with cz in the
        /// low 32 bits, as built in UpdateAmbientUnderwaterEcosystem.
        /// </summary>
        private static readonly Dictionary<long, GameObject> ambientSeabedChunks = new Dictionary<long, GameObject>();

        private static long lastSeabedCenterChunkKey = long.MinValue;

        /// <summary>
        /// Counts down from 0.2 seconds between chunk refreshes.
        /// </summary>
        private static float ambientSeabedCheckTimer = 0f;





        /// <summary>
        /// Appends one transformed copy of srcMesh to the shared vertex, triangle and color lists,
        /// baking a fixed directional light into the vertex colors so the chunk material needs no
        /// lighting. Vertices are scaled, then rotated, then offset by pos. Triangle indices are
        /// shifted by the vertex count before the call, so several meshes can be merged into one
        /// list without index clashes.
        /// </summary>
        private static void AppendBakedSubmesh(List<Vector3> outVerts, List<int> outTris, List<Color> outCols, Mesh srcMesh, Vector3 pos, Quaternion rot, Vector3 scale, Color baseCol)
        {
            if (srcMesh == null) return;
            Vector3[] srcVerts = srcMesh.vertices;
            Vector3[] srcNormals = srcMesh.normals;
            int[] srcTris = srcMesh.triangles;
            // Index of the first vertex this call adds; every source triangle index is offset by
            // it.
            int offset = outVerts.Count;
            Vector3 sunLight = new Vector3(0.45f, 0.82f, -0.35f).normalized;
            bool hasNormals = (srcNormals != null && srcNormals.Length == srcVerts.Length);
            for (int i = 0; i < srcVerts.Length; i++)
            {
                Vector3 tv = pos + rot * Vector3.Scale(srcVerts[i], scale);
                outVerts.Add(tv);
                // Flat brightness used when the source mesh has no normals or a mismatched normal
                // count.
                float light = 0.88f;
                if (hasNormals)
                {
                    Vector3 tn = (rot * srcNormals[i]).normalized;
                    // Brightness runs from 0.52 for normals facing away from the light to 1.04 for
                    // a normal along it; for example a dot product of 0.5 gives 0.52 + 0.26 =
                    // 0.78, which scales each color channel while alpha is kept.
                    light = Mathf.Clamp(0.52f + Mathf.Max(0f, Vector3.Dot(tn, sunLight)) * 0.52f, 0.45f, 1.08f);
                }
                outCols.Add(new Color(baseCol.r * light, baseCol.g * light, baseCol.b * light, baseCol.a));
            }
            for (int i = 0; i < srcTris.Length; i++)
            {
                outTris.Add(offset + srcTris[i]);
            }
        }




        /// <summary>
        /// Created once on first use, kept across scene loads, and reused for every later equip.
        /// </summary>
        private static AudioSource autumnVoyageMusicSource;


        /// <summary>
        /// Seconds since the scimitar was equipped; reset to zero whenever it is not equipped.
        /// </summary>
        private static float scimitarMusicElapsed = 0f;

        /// <summary>
        /// Set once the seven-second window ends so the cue does not restart until the weapon is
        /// unequipped and equipped again.
        /// </summary>
        private static bool scimitarMusicFinishedThisEquip = false;

        /// <summary>
        /// Found by FindObjectOfType on first need; Unity's null check makes a destroyed manager be
        /// looked up again.
        /// </summary>
        private static MusicManager cachedScimitarMusicMgr;

        /// <summary>
        /// Destroys every chunk's baked mesh as well as its GameObject, since destroying the object
        /// does not free a mesh created with new Mesh(), then empties the dictionary and resets the
        /// last center key to its sentinel.
        /// </summary>
        private static void ClearAmbientUnderwaterEcosystem()
        {
            foreach (var kvp in ambientSeabedChunks)
            {
                if (kvp.Value != null)
                {
                    var mf = kvp.Value.GetComponent<MeshFilter>();
                    if (mf != null && mf.sharedMesh != null)
                    {
                        UnityEngine.Object.Destroy(mf.sharedMesh);
                    }
                    UnityEngine.Object.Destroy(kvp.Value);
                }
            }
            ambientSeabedChunks.Clear();
            lastSeabedCenterChunkKey = long.MinValue;
        }

        /// <summary>
        /// Refreshes the ring of seabed chunks around playerPos. Chunks more than four chunks away
        /// on either axis, or whose object is already destroyed, are removed; missing chunks within
        /// two of the center are built. Keeping at radius two but evicting only beyond four avoids
        /// rebuilding chunks when the player moves back and forth across a border.
        /// </summary>
        private static void UpdateAmbientUnderwaterEcosystem(Vector3 playerPos, bool isUnderwaterNow)
        {
            ambientSeabedCheckTimer -= Time.deltaTime;
            // Work runs at most every 0.2 seconds, except when no chunks exist, in which case it
            // runs on every call so the first scenery appears at once.
            if (ambientSeabedCheckTimer > 0f && ambientSeabedChunks.Count > 0) return;
            ambientSeabedCheckTimer = 0.2f;
            float waterSurfaceY = 0f;
            // Each read sits in its own try so a failing call keeps the previous value, falling
            // back to a surface height of 0.
            try { waterSurfaceY = WaterManager.WaterHeight; } catch {}
            try { waterSurfaceY = WaterManager.GetWaterHeight(playerPos); } catch {}

            float chunkSize = 24f;
            // FloorToInt keeps negative positions in the right chunk; x = -1 gives chunk -1, not
            // 0.
            int centerChunkX = Mathf.FloorToInt(playerPos.x / chunkSize);
            int centerChunkZ = Mathf.FloorToInt(playerPos.z / chunkSize);

            // Keys are collected first and removed after the loop because a Dictionary cannot be
            // modified while it is enumerated.
            List<long> removeKeys = null;
            foreach (var kvp in ambientSeabedChunks)
            {
                // Unpacks the key: the arithmetic shift restores a negative cx, and the low 32
                // bits cast back to int restore a negative cz.
                int cx = (int)(kvp.Key >> 32);
                int cz = (int)(kvp.Key & 0xFFFFFFFFL);
                if (Mathf.Abs(cx - centerChunkX) > 4 || Mathf.Abs(cz - centerChunkZ) > 4 || kvp.Value == null)
                {
                    if (removeKeys == null) removeKeys = new List<long>();
                    removeKeys.Add(kvp.Key);
                }
            }
            if (removeKeys != null)
            {
                for (int r = 0; r < removeKeys.Count; r++)
                {
                    if (ambientSeabedChunks.TryGetValue(removeKeys[r], out var go) && go != null)
                    {
                        var mf = go.GetComponent<MeshFilter>();
                        if (mf != null && mf.sharedMesh != null)
                        {
                            UnityEngine.Object.Destroy(mf.sharedMesh);
                        }
                        UnityEngine.Object.Destroy(go);
                    }
                    ambientSeabedChunks.Remove(removeKeys[r]);
                }
            }

            // Builds at most two chunks per call to spread mesh building over several refreshes;
            // the 5 by 5 grid fills over successive calls.
            int builtThisFrame = 0;
            for (int dx = -2; dx <= 2; dx++)
            {
                for (int dz = -2; dz <= 2; dz++)
                {
                    int cx = centerChunkX + dx;
                    int cz = centerChunkZ + dz;
                    // cx << 32 leaves the low 32 bits zero, so XOR with the unsigned cz acts as a
                    // plain combine; cx = -1, cz = 3 packs to 0xFFFFFFFF00000003.
                    long chunkKey = (((long)cx) << 32) ^ ((uint)cz);
                    if (ambientSeabedChunks.TryGetValue(chunkKey, out GameObject existing) && existing != null) continue;
                    // A null result means no spot in this chunk was valid, so nothing is stored
                    // and the chunk is tried again on the next refresh.
                    GameObject newChunk = BuildUnderwaterChunkScenery(cx, cz, chunkSize, waterSurfaceY);
                    if (newChunk != null)
                    {
                        ambientSeabedChunks[chunkKey] = newChunk;
                        builtThisFrame++;
                        if (builtThisFrame >= 2) return;
                    }
                }
            }
        }

        /// <summary>
        /// Turns an int seed into a repeatable float in [0, 1) using xor-shift and multiply mixing,
        /// then keeping the low 24 bits and dividing by 2^24; low bits of 0x800000 give 0.5.
        /// </summary>
        private static float DeterministicHash01(int seed)
        {
            uint h = (uint)seed;
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            return (h & 0x00FFFFFF) / (float)0x01000000;
        }

        /// <summary>
        /// Builds one chunk's scenery: 32 candidate spots are hashed from the chunk seed, each is
        /// dropped onto the ground with a raycast, and spots between 1.15 and 35 units below the
        /// water surface get one prop group chosen by a hashed value. All pieces are merged into
        /// one mesh on a new GameObject at the chunk origin, or null is returned when nothing was
        /// placed.
        /// </summary>
        private static GameObject BuildUnderwaterChunkScenery(int cx, int cz, float chunkSize, float defaultWaterY)
        {
            // Makes sure the cached rock, cube, shell and prism meshes used below exist before any
            // piece is appended.
            EnsureLowPolySeabedMeshes();

            Vector3 chunkOrigin = new Vector3(cx * chunkSize, 0f, cz * chunkSize);
            Mesh crystalSrcMesh = GetMeteorHighPolyMesh("void_shard");
            Color[] seaweedColorsAmbient = new Color[]
            {
                new Color(0.07f, 0.48f, 0.24f), new Color(0.13f, 0.58f, 0.29f), new Color(0.05f, 0.39f, 0.27f),
                new Color(0.20f, 0.62f, 0.24f), new Color(0.16f, 0.44f, 0.18f)
            };
            Color[] coralColorsAmbient = new Color[]
            {
                new Color(0.14f, 0.64f, 0.32f), new Color(0.22f, 0.70f, 0.34f), new Color(0.09f, 0.52f, 0.28f),
                new Color(0.28f, 0.66f, 0.25f)
            };
            Color[] tropicalColorsAmbient = new Color[]
            {
                new Color(0.95f, 0.26f, 0.54f), new Color(1.00f, 0.50f, 0.18f), new Color(0.20f, 0.86f, 0.92f),
                new Color(0.80f, 0.34f, 0.98f), new Color(0.98f, 0.82f, 0.22f), new Color(0.96f, 0.32f, 0.30f)
            };
            Color[] rockColorsAmbient = new Color[]
            {
                new Color(0.16f, 0.19f, 0.23f), new Color(0.22f, 0.25f, 0.29f), new Color(0.13f, 0.21f, 0.22f),
                new Color(0.26f, 0.24f, 0.22f)
            };
            Color[] shellColorsAmbient = new Color[]
            {
                new Color(0.96f, 0.86f, 0.78f), new Color(0.92f, 0.70f, 0.82f), new Color(0.84f, 0.76f, 0.94f),
                new Color(0.98f, 0.78f, 0.56f), new Color(0.72f, 0.90f, 0.92f)
            };
            Color[] starfishColorsAmbient = new Color[]
            {
                new Color(0.98f, 0.38f, 0.20f), new Color(0.92f, 0.22f, 0.58f), new Color(0.98f, 0.74f, 0.18f),
                new Color(0.58f, 0.28f, 0.94f)
            };

            List<Vector3> vList = new List<Vector3>(2048);
            List<int> tList = new List<int>(4096);
            List<Color> cList = new List<Color>(2048);
            // Combines both chunk coordinates into one seed so every chunk gets its own but
            // repeatable layout, as long as the ground hits stay the same.
            int seed = cx * 73856093 ^ cz * 19349663;

            int foliageCount = 0;
            for (int fi = 0; fi < 32; fi++)
            {
                int cellSeed = seed + fi * 83492791;
                // Offsets within the chunk in [0, chunkSize), so spots never spill into a
                // neighboring chunk.
                float fx = DeterministicHash01(cellSeed + 1) * chunkSize;
                float fz = DeterministicHash01(cellSeed + 2) * chunkSize;
                Vector3 origin = new Vector3(chunkOrigin.x + fx, 0f, chunkOrigin.z + fz);
                
                float currentWaterY = defaultWaterY;
                try { currentWaterY = WaterManager.GetWaterHeight(origin); } catch {}

                // Used when the raycast finds no ground: the prop then sits 7.5 units below the
                // surface on a flat up normal.
                float baseY = currentWaterY - 7.5f;
                Vector3 normal = Vector3.up;
                // Casts from 25 above the water down 65 units, reaching 40 below the surface, and
                // skips layers 2 and 4 (Unity's Ignore Raycast and Water layers) and trigger
                // colliders so the ray lands on solid ground.
                if (Physics.Raycast(new Vector3(origin.x, currentWaterY + 25f, origin.z), Vector3.down, out RaycastHit hit, 65f, ~((1 << 2) | (1 << 4)), QueryTriggerInteraction.Ignore))
                {
                    baseY = hit.point.y;
                    normal = hit.normal;
                }
                
                float depth = currentWaterY - baseY;
                // Skips spots too shallow for props to stay under water or deeper than 35 units.
                if (depth < 1.15f || depth > 35f) continue;

                // x and z are local to the chunk while y is world height, which works because the
                // chunk object sits at y = 0.
                Vector3 basePos = new Vector3(fx, baseY, fz);
                foliageCount++;

                float invType = DeterministicHash01(cellSeed + 3);
                float ryAmbient = DeterministicHash01(cellSeed + 4) * 360f;

                // About 26 percent of spots get a rock with three or four two-segment kelp blades;
                // the remaining bands are 22 percent grass sprigs, 16 percent rock clusters, 16
                // percent a rock with prism arms, 12 percent shells with a starfish, and 8 percent
                // one of three small features.
                if (invType < 0.26f)
                {
                    float radius = 0.4f + DeterministicHash01(cellSeed + 10) * 0.35f;
                    AppendBakedSubmesh(vList, tList, cList, cachedLowPolyRockMesh, basePos, Quaternion.identity, new Vector3(radius * 1.2f, radius * 0.7f, radius), new Color(0.15f, 0.22f, 0.2f));
                    
                    int lfCount = 3 + (Mathf.Abs(cellSeed) % 2);
                    for (int j = 0; j < lfCount; j++)
                    {
                        int bSeed = cellSeed + j * 911;
                        Color bColor = seaweedColorsAmbient[Mathf.Abs(bSeed) % seaweedColorsAmbient.Length];
                        float maxHeight = Mathf.Max(1.2f, depth - 0.55f);
                        // Blade height is capped by the water depth; at depth 3 with a hash of 0.5
                        // the cap is max(1.2, 2.45) = 2.45 against a wanted 4.4, so the blade is
                        // 2.45 tall.
                        float bladeHeight = Mathf.Min(maxHeight, 2.4f + DeterministicHash01(bSeed + 1) * 4.0f);
                        Vector3 baseAnchor = basePos + new Vector3((DeterministicHash01(bSeed + 2) - 0.5f) * 1.0f, 0f, (DeterministicHash01(bSeed + 3) - 0.5f) * 1.0f);
                        int numSegmentsAmbient = 2;
                        float segHeightAmbient = bladeHeight / numSegmentsAmbient;
                        for (int s = 0; s < numSegmentsAmbient; s++)
                        {
                            Quaternion segBendAmbient = Quaternion.Euler((DeterministicHash01(bSeed + 10 + s) - 0.5f) * 16f, DeterministicHash01(bSeed + 30 + s) * 360f, (DeterministicHash01(bSeed + 20 + s) - 0.5f) * 16f);
                            Vector3 segVectorAmbient = segBendAmbient * Vector3.up;
                            // Width narrows from 0.24 on the lower segment to 0.15 on the upper
                            // one.
                            float segWidthAmbient = Mathf.Lerp(0.24f, 0.15f, (float)s);
                            AppendBakedSubmesh(vList, tList, cList, cachedLowPolyCubeMesh, baseAnchor + segVectorAmbient * (segHeightAmbient * 0.5f), segBendAmbient, new Vector3(segWidthAmbient, segHeightAmbient * 1.05f, 0.055f), bColor);
                            // Adds one leaf on each side of the segment, the left one lower (at
                            // 0.42 of its height) and the right higher (at 0.78), tilted outward
                            // and tinted 12 percent brighter.
                            for (int side = -1; side <= 1; side += 2)
                            {
                                AppendBakedSubmesh(vList, tList, cList, cachedLowPolyCubeMesh, baseAnchor + segVectorAmbient * (segHeightAmbient * (side < 0 ? 0.42f : 0.78f)) + segBendAmbient * Vector3.right * (side * 0.24f), segBendAmbient * Quaternion.Euler(12f, 0f, side * -42f), new Vector3(0.46f, 0.14f, 0.035f), bColor * 1.12f);
                            }
                            // Only the upper segment of the first blade gets the small rock drawn
                            // near its tip.
                            if (s == 1 && j == 0)
                            {
                                AppendBakedSubmesh(vList, tList, cList, cachedLowPolyRockMesh, baseAnchor + segVectorAmbient * (segHeightAmbient * 0.85f), Quaternion.identity, Vector3.one * 0.24f, new Color(0.88f, 0.96f, 0.32f));
                            }
                            // Moves the anchor to the tip of this segment so the next one grows
                            // from where this one ends.
                            baseAnchor += segVectorAmbient * segHeightAmbient;
                        }
                    }
                }
                else if (invType < 0.48f)
                {
                    int gSprigCount = 7 + (Mathf.Abs(cellSeed) % 5);
                    for (int j = 0; j < gSprigCount; j++)
                    {
                        int tSeed = cellSeed + j * 419;
                        Color tColor = coralColorsAmbient[Mathf.Abs(tSeed) % coralColorsAmbient.Length];
                        // Sprig height is capped at 0.4 below the water surface, and each sprig is
                        // raised by about half its height so it stands on the ground.
                        float hLimit = Mathf.Min(depth - 0.4f, 0.55f + DeterministicHash01(tSeed + 1) * 1.15f);
                        Vector3 tPos = basePos + new Vector3((DeterministicHash01(tSeed + 2) - 0.5f) * 2.2f, hLimit * 0.48f, (DeterministicHash01(tSeed + 3) - 0.5f) * 2.2f);
                        Quaternion tRot = Quaternion.Euler((DeterministicHash01(tSeed + 4) - 0.5f) * 26f, DeterministicHash01(tSeed + 5) * 360f, (DeterministicHash01(tSeed + 6) - 0.5f) * 26f);
                        AppendBakedSubmesh(vList, tList, cList, cachedLowPolyCubeMesh, tPos, tRot, new Vector3(0.12f + DeterministicHash01(tSeed + 7) * 0.07f, hLimit, 0.035f), tColor);
                    }
                }
                else if (invType < 0.64f)
                {
                    int cCount = 2 + (Mathf.Abs(cellSeed) % 2);
                    for (int j = 0; j < cCount; j++)
                    {
                        int cSeed = cellSeed + j * 613;
                        float rx = 0.85f + DeterministicHash01(cSeed + 1) * 1.55f;
                        float ry = 0.50f + DeterministicHash01(cSeed + 2) * 1.05f;
                        float rz = 0.85f + DeterministicHash01(cSeed + 3) * 1.55f;
                        Vector3 cPos = basePos + new Vector3((DeterministicHash01(cSeed + 4) - 0.5f) * 1.5f, ry * 0.22f, (DeterministicHash01(cSeed + 5) - 0.5f) * 1.5f);
                        Quaternion cRot = Quaternion.Euler(DeterministicHash01(cSeed + 6) * 30f, DeterministicHash01(cSeed + 7) * 360f, DeterministicHash01(cSeed + 8) * 30f);
                        AppendBakedSubmesh(vList, tList, cList, cachedLowPolyRockMesh, cPos, cRot, new Vector3(rx, ry, rz), rockColorsAmbient[Mathf.Abs(cSeed) % rockColorsAmbient.Length]);
                        // The first rock of the cluster gets a flatter colored cap on top; later
                        // rocks get a shell beside them.
                        if (j == 0)
                        {
                            AppendBakedSubmesh(vList, tList, cList, cachedLowPolyRockMesh, cPos + Vector3.up * (ry * 0.34f), cRot, new Vector3(rx * 0.78f, ry * 0.35f, rz * 0.78f), coralColorsAmbient[Mathf.Abs(cSeed) % coralColorsAmbient.Length]);
                        }
                        else
                        {
                            AppendBakedSubmesh(vList, tList, cList, cachedLowPolyShellMesh, cPos + new Vector3(0.18f, ry * 0.38f, 0.12f), Quaternion.Euler(15f, cSeed * 47f, 10f), Vector3.one * 0.32f, shellColorsAmbient[Mathf.Abs(cSeed) % shellColorsAmbient.Length]);
                        }
                    }
                }
                else if (invType < 0.80f)
                {
                    Color sea = tropicalColorsAmbient[Mathf.Abs(cellSeed) % tropicalColorsAmbient.Length];
                    Color sea2 = tropicalColorsAmbient[Mathf.Abs(cellSeed + 3) % tropicalColorsAmbient.Length];
                    float sr = 0.85f + DeterministicHash01(cellSeed + 1) * 0.55f;
                    AppendBakedSubmesh(vList, tList, cList, cachedLowPolyRockMesh, basePos, Quaternion.identity, new Vector3(sr * 1.15f, sr * 0.62f, sr), rockColorsAmbient[Mathf.Abs(cellSeed) % rockColorsAmbient.Length]);
                    
                    // Five to seven arms are spaced evenly around the rock with up to 25 degrees
                    // of hashed jitter, alternating tilt and color between two tropical colors.
                    int anglesAmbient = 5 + (Mathf.Abs(cellSeed >> 3) % 3);
                    for (int a = 0; a < anglesAmbient; a++)
                    {
                        float angle = ((a * (360f / anglesAmbient)) + (DeterministicHash01(cellSeed + a) * 25f)) * Mathf.Deg2Rad;
                        float tilt = 22f + (a % 2) * 16f;
                        Quaternion armRot = Quaternion.Euler(Mathf.Sin(angle) * tilt, a * 55f, -Mathf.Cos(angle) * tilt);
                        Vector3 armU = basePos + new Vector3(Mathf.Cos(angle) * 0.3f, 0.48f, Mathf.Sin(angle) * 0.3f);
                        AppendBakedSubmesh(vList, tList, cList, cachedLowPolyPrismMesh, armU, armRot, new Vector3(0.20f, 0.85f + (a % 3) * 0.22f, 0.20f), a % 2 == 0 ? sea : sea2);
                    }
                }
                else if (invType < 0.92f)
                {
                    // Aligns the group to the ground normal from the raycast, then spins it by a
                    // hashed yaw, so shells and starfish lie flat on slopes.
                    Quaternion hRot = Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(0f, ryAmbient, 0f);
                    // Lifts the group slightly along the normal so it sits on the ground surface
                    // rather than inside it.
                    Vector3 hOrigin = basePos + normal * 0.03f;
                    
                    for (int s = 0; s < 2; s++)
                    {
                        Color sCol = shellColorsAmbient[Mathf.Abs(cellSeed + s * 17) % shellColorsAmbient.Length];
                        float sScale = 0.42f + DeterministicHash01(cellSeed + s * 31) * 0.34f;
                        Vector3 sOff = (hRot * new Vector3(s == 0 ? -0.35f : 0.45f, 0.04f, s == 0 ? 0.15f : -0.3f));
                        AppendBakedSubmesh(vList, tList, cList, cachedLowPolyShellMesh, hOrigin + sOff, hRot * Quaternion.Euler(0f, s * 115f, 0f), Vector3.one * sScale, sCol);
                    }
                    
                    Color shCol = starfishColorsAmbient[Mathf.Abs(cellSeed) % starfishColorsAmbient.Length];
                    Vector3 shOrigin = hOrigin + (hRot * new Vector3(-0.2f, 0.04f, -0.35f));
                    // Five prism rays 72 degrees apart, each laid flat and pushed 0.15 out from
                    // the center, form the starfish.
                    for (int ray = 0; ray < 5; ray++)
                    {
                        float ang = ray * 72f;
                        Quaternion rRot = hRot * Quaternion.Euler(90f, ang, 0f);
                        Vector3 rOff = hRot * (Quaternion.Euler(0f, ang, 0f) * Vector3.forward * 0.15f);
                        AppendBakedSubmesh(vList, tList, cList, cachedLowPolyPrismMesh, shOrigin + rOff, rRot, new Vector3(0.12f, 0.28f, 0.06f), shCol);
                    }
                }
                else
                {
                    // Picks one of three features from the seed: a ring of three to five prisms,
                    // four crystal shards in one of two colors, or a single long leaning brown
                    // prism.
                    int numFeatures = Mathf.Abs(cellSeed) % 3;
                    if (numFeatures == 0)
                    {
                        Color anCol = tropicalColorsAmbient[Mathf.Abs(cellSeed + 2) % tropicalColorsAmbient.Length];
                        int tAnncount = 3 + (Mathf.Abs(cellSeed >> 2) % 3);
                        for (int ta = 0; ta < tAnncount; ta++)
                        {
                            float angle = ta * (360f / tAnncount) * Mathf.Deg2Rad;
                            float h = 0.65f + (ta % 3) * 0.35f;
                            float r = 0.26f + (ta % 2) * 0.10f;
                            AppendBakedSubmesh(vList, tList, cList, cachedLowPolyPrismMesh, basePos + new Vector3(Mathf.Cos(angle) * 0.28f, h * 0.5f, Mathf.Sin(angle) * 0.28f), Quaternion.Euler(Mathf.Sin(angle) * 10f, 0f, -Mathf.Cos(angle) * 10f), new Vector3(r, h, r), anCol);
                        }
                    }
                    else if (numFeatures == 1)
                    {
                        Color anColNeon = (cellSeed % 2 == 0) ? new Color(0.24f, 0.95f, 0.88f) : new Color(0.75f, 0.36f, 1f);
                        for (int firond = 0; firond < 4; firond++)
                        {
                            float angle = firond * 90f * Mathf.Deg2Rad;
                            float scL = 0.55f + (firond % 2) * 0.3f;
                            // Uses the crystal mesh fetched at the top; if that lookup gave null,
                            // AppendBakedSubmesh adds nothing for these shards.
                            AppendBakedSubmesh(vList, tList, cList, crystalSrcMesh, basePos + new Vector3(Mathf.Cos(angle) * 0.18f, 0.05f, Mathf.Sin(angle) * 0.18f), Quaternion.Euler(18f + firond * 6f, firond * 85f, 0f), new Vector3(scL, scL * 1.25f, scL), anColNeon);
                        }
                    }
                    else
                    {
                        Quaternion antRot = Quaternion.Euler(78f, ryAmbient, 15f);
                        AppendBakedSubmesh(vList, tList, cList, cachedLowPolyPrismMesh, basePos + new Vector3(0f, 0.18f, 0f), antRot, new Vector3(0.42f, 2.4f, 0.42f), new Color(0.28f, 0.20f, 0.13f));
                    }
                }
            }

            // No chunk object is made when every spot was skipped, so empty chunks cost nothing.
            if (foliageCount == 0 || vList.Count == 0)
            {
                return null;
            }

            GameObject topChunk = new GameObject("Reelbound_SeabedChunk_" + cx + "_" + cz);
            topChunk.transform.position = chunkOrigin;

            Mesh bakedGo = new Mesh();
            bakedGo.name = "BakedSeabed_" + cx + "_" + cz;
            // Switches to 32-bit indices above 65000 vertices, since the default 16-bit index
            // format cannot address more than 65535.
            if (vList.Count > 65000) bakedGo.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            bakedGo.SetVertices(vList);
            bakedGo.SetTriangles(tList, 0);
            bakedGo.SetColors(cList);
            bakedGo.RecalculateBounds();

            MeshFilter mf = topChunk.AddComponent<MeshFilter>();
            mf.sharedMesh = bakedGo;

            MeshRenderer mr = topChunk.AddComponent<MeshRenderer>();
            // One shared vertex-color material is used; lighting is already baked into the colors,
            // and shadows are turned off for this decorative mesh.
            mr.sharedMaterial = GetSeabedVertexColorMaterial();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            return topChunk;
        }

        /// <summary>
        /// Returns a gun's tier: 0 for a null or empty id, the explicit value when one was stored,
        /// otherwise 2 for an upgraded gun, 1 for an unlocked one, and 0 for any other.
        /// </summary>
        private static int GetGunTier(string gunId)
        {
            if (string.IsNullOrEmpty(gunId)) return 0;
            if (CustomGunUpgrades.ContainsKey(gunId))
            {
                return CustomGunUpgrades[gunId];
            }
            if (UpgradedCustomGuns.Contains(gunId)) return 2;
            if (!UnlockedCustomGuns.Contains(gunId)) return 0;
            return 1;
        }

        /// <summary>
        /// Stores an explicit tier, which wins over the sets in GetGunTier, and adds the gun to the
        /// upgraded set at tier 2 or more. Setting a lower tier later leaves the set unchanged, but
        /// the stored tier is still what GetGunTier returns.
        /// </summary>
        private static void SetGunTier(string gunId, int tier)
        {
            if (string.IsNullOrEmpty(gunId)) return;
            CustomGunUpgrades[gunId] = tier;
            if (tier >= 2 && !UpgradedCustomGuns.Contains(gunId))
                UpgradedCustomGuns.Add(gunId);
        }

        /// <summary>
        /// True when this player has unlocked the scuba kit or at least one remote player is
        /// recorded as having it.
        /// </summary>
        private static bool DoesAnyLobbyPlayerHaveScuba()
        {
            if (UnlockedCustomGuns.Contains("scuba_kit")) return true;
            return remotePlayersWithScuba.Count > 0;
        }

        private static AudioClip TryGetAutumnVoyageClip()
        {
            return ProceduralGunAudio.GetAutumnVoyageMusicClip();
        }

        /// <summary>
        /// Resumes every source paused for the scimitar cue and empties the list. The pirate music
        /// source is left paused when the pirate party is no longer active, so it is not brought
        /// back after its event ended.
        /// </summary>
        private static void RestorePausedScimitarMusic()
        {
            if (pausedForScimitarMusic.Count > 0)
            {
                for (int i = 0; i < pausedForScimitarMusic.Count; i++)
                {
                    AudioSource src = pausedForScimitarMusic[i];
                    if (src != null)
                    {
                        if (src == pirateMusicSource && !isPiratePartyActive) continue;
                        try { src.UnPause(); } catch {}
                    }
                }
                pausedForScimitarMusic.Clear();
            }
        }

        /// <summary>
        /// Called repeatedly; plays the voyage clip for up to seven seconds after the scimitar is
        /// equipped in a gameplay scene, pausing other music meanwhile. Unequipping resets the
        /// timer and the finished flag, stops the clip and resumes the paused sources, so the next
        /// equip plays the cue again.
        /// </summary>
        private static void UpdateDragonScimitarMusic()
        {
            bool scimitarEquipped = IsInGameplayScene() && IsUsingStandaloneCustomGun() && EquippedCustomGunId == "dragon_scimitar";
            if (!scimitarEquipped)
            {
                scimitarMusicElapsed = 0f;
                scimitarMusicFinishedThisEquip = false;
                if (autumnVoyageMusicSource != null && autumnVoyageMusicSource.isPlaying)
                {
                    autumnVoyageMusicSource.Stop();
                }
                RestorePausedScimitarMusic();
                return;
            }
            // After the window has finished, nothing runs until the weapon is unequipped.
            if (scimitarMusicFinishedThisEquip) return;

            scimitarMusicElapsed += Time.deltaTime;
            // The window ends at seven seconds whether or not the clip has ended: the clip is
            // stopped and the paused music is resumed.
            if (scimitarMusicElapsed >= 7f)
            {
                scimitarMusicFinishedThisEquip = true;
                if (autumnVoyageMusicSource != null && autumnVoyageMusicSource.isPlaying)
                {
                    autumnVoyageMusicSource.Stop();
                }
                RestorePausedScimitarMusic();
                return;
            }

            // Runs on every call inside the window so music that starts partway through is paused
            // too. The manager's sources are read from private fields by reflection; any failure
            // is swallowed and only skips the pausing.
            try
            {
                if (cachedScimitarMusicMgr == null)
                {
                    cachedScimitarMusicMgr = UnityEngine.Object.FindObjectOfType<MusicManager>();
                }
                MusicManager musicMgr = cachedScimitarMusicMgr;
                if (musicMgr != null)
                {
                    BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                    FieldInfo loopingField = typeof(MusicManager).GetField("_musicSourceLooping", flags);
                    FieldInfo oneShotField = typeof(MusicManager).GetField("_musicSourceOneShot", flags);
                    AudioSource loopingSrc = loopingField != null ? loopingField.GetValue(musicMgr) as AudioSource : null;
                    AudioSource oneShotSrc = oneShotField != null ? oneShotField.GetValue(musicMgr) as AudioSource : null;
                    if (loopingSrc != null && loopingSrc.isPlaying)
                    {
                        loopingSrc.Pause();
                        // The Contains check keeps each source listed once, so it is resumed only
                        // once.
                        if (!pausedForScimitarMusic.Contains(loopingSrc)) pausedForScimitarMusic.Add(loopingSrc);
                    }
                    if (oneShotSrc != null && oneShotSrc.isPlaying)
                    {
                        oneShotSrc.Pause();
                        if (!pausedForScimitarMusic.Contains(oneShotSrc)) pausedForScimitarMusic.Add(oneShotSrc);
                    }
                }
            }
            catch {}

            try
            {
                if (pirateMusicSource != null && pirateMusicSource.isPlaying)
                {
                    pirateMusicSource.Pause();
                    if (!pausedForScimitarMusic.Contains(pirateMusicSource)) pausedForScimitarMusic.Add(pirateMusicSource);
                }
            }
            catch {}

            AudioClip voyageClip = TryGetAutumnVoyageClip();
            // Without a clip the other music stays paused until the window ends or the weapon is
            // unequipped.
            if (voyageClip == null) return;

            if (autumnVoyageMusicSource == null)
            {
                GameObject musicGo = new GameObject("Reelbound_AutumnVoyageMusic");
                // Kept across scene loads and 2D (spatialBlend 0), so volume does not depend on
                // where the listener is.
                UnityEngine.Object.DontDestroyOnLoad(musicGo);
                autumnVoyageMusicSource = musicGo.AddComponent<AudioSource>();
                autumnVoyageMusicSource.loop = false;
                autumnVoyageMusicSource.spatialBlend = 0f;
                autumnVoyageMusicSource.volume = 0.16f;
                autumnVoyageMusicSource.clip = voyageClip;
            }

            // Full volume of 0.16 up to 5.5 seconds, then a linear fade to zero by 7 seconds; at
            // 6.25 seconds the fade factor is 0.5, giving 0.08.
            float fadeVolume = scimitarMusicElapsed <= 5.5f
                ? 0.16f
                : Mathf.Lerp(0.16f, 0f, Mathf.Clamp01((scimitarMusicElapsed - 5.5f) / 1.5f));
            autumnVoyageMusicSource.volume = fadeVolume;

            // If the provider returns a different clip, it is swapped in and restarted.
            if (autumnVoyageMusicSource.clip != voyageClip)
            {
                autumnVoyageMusicSource.clip = voyageClip;
                autumnVoyageMusicSource.Play();
                return;
            }
            if (!autumnVoyageMusicSource.isPlaying)
            {
                autumnVoyageMusicSource.Play();
            }
        }

        /// <summary>
        /// Marks a fish as drip by setting the Value property of the object held in its private
        /// _isDrip field through reflection. The write only happens when the current value is not
        /// already true, so a fish that is already drip is left untouched. A null fish returns at
        /// once, and a missing field, a null field value or a read-only property leaves the fish
        /// unchanged; any exception is swallowed.
        /// </summary>
        private static void ForceMakeDripFish(Fish cf)
        {
            if (cf == null) return;
            try
            {
                var field = typeof(Fish).GetField("_isDrip", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    object syncVar = field.GetValue(cf);
                    if (syncVar != null)
                    {
                        var valProp = syncVar.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
                        if (valProp != null && valProp.CanWrite)
                        {
                            object currentDrip = valProp.GetValue(syncVar, null);
                            // Also covers a current value that is not a bool, in which case true
                            // is written.
                            if (!(currentDrip is bool currentBool) || !currentBool)
                            {
                                valProp.SetValue(syncVar, true, null);
                            }
                        }
                    }
                }
            }
            catch {}
        }
    }
}

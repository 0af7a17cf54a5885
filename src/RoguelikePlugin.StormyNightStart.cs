/*
 * Starts the stormy-night world event and holds two helpers. Starting a storm ends any running
 * event and resets the storm's timers and flags. It then broadcasts the new state and, only on the
 * first storm, saves the scene's lighting, fog, skybox, camera and water values into static
 * fields. Last, it spawns dark cube clouds over the player, forces the looping music on and warns
 * the player. A sunfish hit-point lookup falls back to fixed values, and a mesh builder makes and
 * caches denser sphere, capsule, cylinder and cube meshes keyed by name.
 */
using BepInEx;
using BepInEx.Logging;
using FishNet;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {


        /// <summary>
        /// Set after the first environment capture. While it is true, later storms skip the
        /// capture, so the saved values stay the pre-storm ones and are not overwritten with an
        /// already darkened scene.
        /// </summary>
        private static bool stormHasSavedEnv = false;
        private static Color stormOrigAmbient;
        private static Color stormOrigFogCol;
        /// <summary>
        /// The first directional light found at capture time, kept so its intensity and colour can
        /// be put back later.
        /// </summary>
        private static Light stormSunLight = null;
        private static float stormOrigSunInt = 0f;
        private static float stormOrigWave1 = 0f;
        private static float stormOrigWave2 = 0f;

        /// <summary>
        /// The saved skybox. It falls back to cleanDaytimeSkybox when the scene had none, so it is
        /// non-null whenever that fallback is non-null.
        /// </summary>
        private static Material stormOrigSkybox = null;

        /// <summary>
        /// World Y positions of the water transforms read from WaterManager. Each stays 0 if its
        /// field or transform was not found.
        /// </summary>
        private static float stormOrigMainWaterY = 0f;
        private static float stormOrigWaterHolderY = 0f;


        /// <summary>
        /// Cache of generated meshes keyed by kind string. An entry whose mesh has been destroyed
        /// reads as null under Unity's equality check and is rebuilt.
        /// </summary>
        private static readonly Dictionary<string, Mesh> pirateHighPolyMeshes = new Dictionary<string, Mesh>();

        private void TriggerStormyNight()
        {
            // Closes whatever world event is running before this one takes over its shared timers
            // and state.
            EndWorldEvent();

            if (cobblePreviewObj != null)
            {
                Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            cobblePlaceTimer = -1f;
            lastWorldEventType = 3;

            // Flags and timers are reset on every trigger so a new storm never inherits a previous
            // storm's flood, wash or drown state. The 10-second warning matches the notification
            // text shown at the end.
            isStormyNightActive = true;
            BroadcastWorldEventState(WorldEventType.StormyNight, Vector3.zero, 0);
            stormWarningTimer = 10f;
            stormFloodActive = false;
            stormWashPending = true;
            stormWashDelayTimer = 1.5f;
            stormWashNotificationShown = false;
            stormDrownCooldown = 0f;
            stormSafeTimer = 30f;
            stormLastKnownHp = -1;
            activeWorldEventTimer = 180.0f;

            if (!stormHasSavedEnv)
            {
                // Captures the environment before any storm changes are applied in this method, so
                // these are the values to restore when the storm ends.
                stormOrigAmbient = RenderSettings.ambientLight;
                stormOrigFogCol = RenderSettings.fogColor;
                stormOrigFogDensity = RenderSettings.fogDensity;
                stormOrigSkybox = RenderSettings.skybox != null ? RenderSettings.skybox : cleanDaytimeSkybox;
                Camera playerCam = GetPlayerCamera();
                if (playerCam != null)
                {
                    stormOrigCamFlags = playerCam.clearFlags;
                    stormOrigCamBg = playerCam.backgroundColor;
                }

                // Takes only the first directional light returned. If there is none, stormSunLight
                // keeps its earlier value.
                Light[] lights = FindObjectsOfType<Light>();
                for (int i = 0; i < lights.Length; i++)
                {
                    if (lights[i] != null && lights[i].type == LightType.Directional)
                    {
                        stormSunLight = lights[i];
                        stormOrigSunInt = lights[i].intensity;
                        stormOrigSunCol = lights[i].color;
                        break;
                    }
                }

                // Reads private water settings by reflection, passing null as the target for
                // static fields. Any failure, such as a missing type or a field that is not a
                // float, is swallowed, and the defaults of 0 are kept.
                try
                {
                    WaterManager wm = FindObjectOfType<WaterManager>();
                    if (wm != null)
                    {
                        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                        FieldInfo lvlField = typeof(WaterManager).GetField("_waterLevel", flags);
                        FieldInfo w1Field = typeof(WaterManager).GetField("_waveHeight1", flags);
                        FieldInfo w2Field = typeof(WaterManager).GetField("_waveHeight2", flags);
                        FieldInfo holderField = typeof(WaterManager).GetField("_waterHolder", flags);
                        FieldInfo mainWaterField = typeof(WaterManager).GetField("_mainWater", flags);

                        if (lvlField != null) stormOrigWaterLevel = (float)lvlField.GetValue(lvlField.IsStatic ? null : (object)wm);
                        if (w1Field != null) stormOrigWave1 = (float)w1Field.GetValue(w1Field.IsStatic ? null : (object)wm);
                        if (w2Field != null) stormOrigWave2 = (float)w2Field.GetValue(w2Field.IsStatic ? null : (object)wm);

                        Transform mTrs = mainWaterField != null ? mainWaterField.GetValue(mainWaterField.IsStatic ? null : (object)wm) as Transform : null;
                        Transform hTrs = holderField != null ? holderField.GetValue(holderField.IsStatic ? null : (object)wm) as Transform : null;
                        if (mTrs != null) stormOrigMainWaterY = mTrs.position.y;
                        if (hTrs != null) stormOrigWaterHolderY = hTrs.position.y;
                    }
                }
                catch { }

                // Set even if the water read failed, so the capture is never retried.
                stormHasSavedEnv = true;
            }

            // Build storm cloud root above player
            if (stormCloudRoot != null) Destroy(stormCloudRoot);
            // The root sits at the player's X/Z at world height 0, so each cloud's local Y equals
            // its world height: the player's height plus 24–40 units.
            stormCloudRoot = new GameObject("Reelbound_StormClouds");
            Vector3 ppos = GetTruePlayerWorldPos();
            stormCloudRoot.transform.position = new Vector3(ppos.x, 0, ppos.z);

            // Uses the mod's coloured shader when one is available, otherwise the built-in sprite
            // shader. If both are null, the cubes keep their default material.
            Shader cloudShader = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");
            for (int i = 0; i < 55; i++)
            {
                GameObject cObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cObj.transform.SetParent(stormCloudRoot.transform, false);
                // Picks a random angle and a distance up to 130 units. Because the distance, not
                // the area, is uniform, clouds cluster more densely near the player.
                float angle = UnityEngine.Random.Range(0f, 6.2831855f);
                float dist = UnityEngine.Random.Range(0f, 130.0f);
                cObj.transform.localPosition = new Vector3(Mathf.Cos(angle) * dist, ppos.y + UnityEngine.Random.Range(24f, 40f), Mathf.Sin(angle) * dist);
                cObj.transform.localScale = new Vector3(UnityEngine.Random.Range(24f, 48f), UnityEngine.Random.Range(3.5f, 7.5f), UnityEngine.Random.Range(24f, 48f));

                // Removes the cube's collider so the clouds cannot block or catch anything.
                Collider c = cObj.GetComponent<Collider>();
                if (c != null) Destroy(c);

                Renderer r = cObj.GetComponent<Renderer>();
                if (r != null && cloudShader != null)
                {
                    Material cMat = new Material(cloudShader);
                    // A near-black tint with a slight blue bias. For example, dark = 0.02 gives
                    // RGB (0.02, 0.023, 0.034).
                    float dark = UnityEngine.Random.Range(0.015f, 0.036f);
                    Color darkCol = new Color(dark, dark + 0.003f, dark + 0.014f, 1.0f);
                    cMat.color = darkCol;
                    // The same colour and a matte finish are written under each common property
                    // name, because different shaders expose different names. Properties a shader
                    // lacks are skipped.
                    if (cMat.HasProperty("_BaseColor")) cMat.SetColor("_BaseColor", darkCol);
                    if (cMat.HasProperty("_Color")) cMat.SetColor("_Color", darkCol);
                    if (cMat.HasProperty("_Smoothness")) cMat.SetFloat("_Smoothness", 0f);
                    if (cMat.HasProperty("_Glossiness")) cMat.SetFloat("_Glossiness", 0f);
                    if (cMat.HasProperty("_Metallic")) cMat.SetFloat("_Metallic", 0f);
                    r.material = cMat;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    r.receiveShadows = false;
                }
            }

            DimVanillaSceneClouds(true);

            // The first lightning strike comes 4–9 seconds into the storm.
            stormLightningTimer = UnityEngine.Random.Range(4f, 9f);
            stormLightningFlash = 0f;
            stormSubmergedTimer = 0f;

            try
            {
                // Stormy night music — same Seagull Boss track, on MusicManager._musicSourceLooping
                PlaySeagullBossMusic();

                MusicManager mgr = FindObjectOfType<MusicManager>();
                if (mgr != null)
                {
                    // Reaches MusicManager's private looping source by reflection and forces it
                    // audible. A volume below 0.55 is raised to 0.75, and playback starts only if
                    // a clip is assigned and it is not already playing. Any error here is ignored,
                    // so music problems never stop the storm from starting.
                    FieldInfo loopingField = typeof(MusicManager).GetField("_musicSourceLooping", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    AudioSource loopingSource = loopingField != null ? loopingField.GetValue(mgr) as AudioSource : null;
                    if (loopingSource != null)
                    {
                        loopingSource.enabled = true;
                        loopingSource.UnPause();
                        if (loopingSource.volume < 0.55f) loopingSource.volume = 0.75f;
                        if (!loopingSource.isPlaying && loopingSource.clip != null) loopingSource.Play();
                    }
                }
            }
            catch { }

            ShowNotification("STORMY NIGHT! Flood incoming in 10 seconds — get to high ground!");
        }

        /// <summary>
        /// Scans every loaded Fish object, including ones not placed in the scene, and uses the
        /// first whose name contains "sunfish", ignoring case. Its MaxHp is floored at 60, so a
        /// MaxHp of 40 returns 60. When no match exists or the lookup throws, the method returns
        /// 200.
        /// </summary>
        private static int GetSunfishMaxHp()
        {
            try
            {
                Fish[] fishO = Resources.FindObjectsOfTypeAll<Fish>();
                for (int s = 0; s < fishO.Length; s++)
                {
                    if (fishO[s] != null && fishO[s].name.ToLower().Contains("sunfish"))
                    {
                        return Mathf.Max(60, fishO[s].MaxHp);
                    }
                }
            }
            catch { }
            return 200;
        }




        /// <summary>
        /// Builds a mesh for the given kind on first request and returns the cached one afterwards.
        /// The shapes have the same sizes as Unity's built-in primitives: a sphere of radius 0.5, a
        /// capsule and a cylinder 2 units tall with radius 0.5, and a unit cube. Any other kind
        /// string builds a cube and is cached under that string.
        /// </summary>
        private static Mesh GetPirateHighPolyMesh(string kind)
        {
            if (pirateHighPolyMeshes.TryGetValue(kind, out Mesh cached) && cached != null) return cached;

            Mesh mesh = new Mesh();
            mesh.name = "PirateHP_" + kind;
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();

            if (kind == "sphere")
            {
                // A latitude/longitude grid from the top pole (phi 0) to the bottom (phi π). Each
                // row repeats its first vertex at theta 2π to close the seam, giving 33 × 49 =
                // 1617 vertices and 3072 triangles.
                int segments = 48;
                int rings = 32;
                float radius = 0.5f;
                for (int y = 0; y <= rings; y++)
                {
                    float v = (float)y / rings;
                    float phi = v * Mathf.PI;
                    float sp = Mathf.Sin(phi);
                    float cp = Mathf.Cos(phi);
                    for (int x = 0; x <= segments; x++)
                    {
                        float u = (float)x / segments;
                        float theta = u * Mathf.PI * 2.0f;
                        verts.Add(new Vector3(Mathf.Cos(theta) * sp * radius, cp * radius, Mathf.Sin(theta) * sp * radius));
                    }
                }
                int stride = segments + 1;
                for (int y = 0; y < rings; y++)
                {
                    for (int x = 0; x < segments; x++)
                    {
                        int a = y * stride + x;
                        int b = a + stride;
                        // Every grid cell becomes two triangles. Here a is the current vertex and
                        // b is the one directly below it in the next row.
                        tris.Add(a); tris.Add(a + 1); tris.Add(b);
                        tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                    }
                }
            }
            else if (kind == "capsule")
            {
                int segs = 40;
                int halfSegs = 12;
                int bodyHalfSegs = 10;
                float radius = 0.5f;
                float height = 0.5f;
                // The capsule's side profile as (radius, y) pairs from top to bottom. There are 13
                // points on the upper quarter-circle from the pole (0, 1) to (0.5, 0.5), 9
                // straight-wall points strictly between y 0.5 and −0.5, and 13 points on the lower
                // quarter-circle down to (0, −1).
                List<Vector2> ring = new List<Vector2>();
                for (int i = 0; i <= halfSegs; i++)
                {
                    float a = Mathf.PI * 0.5f * ((float)i / halfSegs);
                    ring.Add(new Vector2(Mathf.Sin(a) * radius, height + Mathf.Cos(a) * radius));
                }
                // The body loop starts at 1 and stops before bodyHalfSegs, so it never repeats the
                // points where the hemispheres meet the wall.
                for (int i = 1; i < bodyHalfSegs; i++)
                {
                    float t = (float)i / bodyHalfSegs;
                    ring.Add(new Vector2(radius, Mathf.Lerp(height, -height, t)));
                }
                for (int i = 0; i <= halfSegs; i++)
                {
                    float a = Mathf.PI * 0.5f * ((float)i / halfSegs);
                    ring.Add(new Vector2(Mathf.Cos(a) * radius, -height - Mathf.Sin(a) * radius));
                }

                // Each profile point is swept around the Y axis into a ring of 41 vertices, giving
                // 35 × 41 = 1435 vertices in all.
                for (int r = 0; r < ring.Count; r++)
                {
                    float rx = ring[r].x;
                    float ry = ring[r].y;
                    for (int s = 0; s <= segs; s++)
                    {
                        float theta = (float)s / segs * Mathf.PI * 2.0f;
                        verts.Add(new Vector3(Mathf.Cos(theta) * rx, ry, Mathf.Sin(theta) * rx));
                    }
                }
                int stride = segs + 1;
                for (int r = 0; r < ring.Count - 1; r++)
                {
                    for (int s = 0; s < segs; s++)
                    {
                        int a = r * stride + s;
                        int b = a + stride;
                        tris.Add(a); tris.Add(a + 1); tris.Add(b);
                        tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                    }
                }
            }
            else if (kind == "cylinder")
            {
                int segs = 44;
                int rings = 8;
                float radius = 0.5f;
                for (int y = 0; y <= rings; y++)
                {
                    // Side rows run from y = 1 down to y = −1 in 8 steps.
                    float py = Mathf.Lerp(1f, -1f, (float)y / rings);
                    for (int x = 0; x <= segs; x++)
                    {
                        float theta = (float)x / segs * Mathf.PI * 2.0f;
                        verts.Add(new Vector3(Mathf.Cos(theta) * radius, py, Mathf.Sin(theta) * radius));
                    }
                }
                int stride = segs + 1;
                for (int y = 0; y < rings; y++)
                {
                    for (int x = 0; x < segs; x++)
                    {
                        int a = y * stride + x;
                        int b = a + stride;
                        tris.Add(a); tris.Add(a + 1); tris.Add(b);
                        tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                    }
                }
                // Each cap gets its own centre and ring vertices, apart from the side rows.
                // Because of this, the recalculated normals point straight up or down on the caps
                // and stay horizontal on the sides, keeping a hard edge.
                int topCenter = verts.Count;
                verts.Add(new Vector3(0, 1, 0));
                int topRing = verts.Count;
                for (int x = 0; x <= segs; x++)
                {
                    float theta = (float)x / segs * Mathf.PI * 2.0f;
                    verts.Add(new Vector3(Mathf.Cos(theta) * radius, 1, Mathf.Sin(theta) * radius));
                }
                for (int x = 0; x < segs; x++)
                {
                    // The top and bottom fans list their ring indices in opposite orders, so the
                    // two caps face opposite ways.
                    tris.Add(topCenter); tris.Add(topRing + x + 1); tris.Add(topRing + x);
                }
                int botCenter = verts.Count;
                verts.Add(new Vector3(0, -1, 0));
                int botRing = verts.Count;
                for (int x = 0; x <= segs; x++)
                {
                    float theta = (float)x / segs * Mathf.PI * 2.0f;
                    verts.Add(new Vector3(Mathf.Cos(theta) * radius, -1, Mathf.Sin(theta) * radius));
                }
                for (int x = 0; x < segs; x++)
                {
                    tris.Add(botCenter); tris.Add(botRing + x); tris.Add(botRing + x + 1);
                }
            }
            else
            {
                // Each of the six faces is its own 5 × 5 vertex grid, which gives 150 vertices and
                // 192 triangles. Because faces share no vertices, each face keeps a flat normal.
                int subdiv = 4;
                Vector3[] faceNormals = new Vector3[] {
                    Vector3.forward, Vector3.back, Vector3.right, Vector3.left, Vector3.up, Vector3.down
                };
                Vector3[] faceUps = new Vector3[] {
                    Vector3.up, Vector3.up, Vector3.up, Vector3.up, Vector3.forward, Vector3.back
                };
                for (int f = 0; f < 6; f++)
                {
                    Vector3 n = faceNormals[f];
                    // Builds an orthonormal basis for the face. For the front face, right =
                    // Cross(up, forward) = +X and up = Cross(forward, +X) = +Y.
                    Vector3 right = Vector3.Cross(faceUps[f], n).normalized;
                    Vector3 up = Vector3.Cross(n, right).normalized;
                    int start = verts.Count;
                    for (int y = 0; y <= subdiv; y++)
                    {
                        float pv = (float)y / subdiv - 0.5f;
                        for (int x = 0; x <= subdiv; x++)
                        {
                            float pu = (float)x / subdiv - 0.5f;
                            verts.Add(n * 0.5f + right * pu + up * pv);
                        }
                    }
                    int stride = subdiv + 1;
                    for (int y = 0; y < subdiv; y++)
                    {
                        for (int x = 0; x < subdiv; x++)
                        {
                            int a = start + y * stride + x;
                            int b = a + stride;
                            tris.Add(a); tris.Add(a + 1); tris.Add(b);
                            tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                        }
                    }
                }
            }

            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);

            // Planar UVs from the local axes (X+Z / Y+Z).
            List<Vector2> uv = new List<Vector2>(verts.Count);
            for (int i = 0; i < verts.Count; i++)
            {
                Vector3 v = verts[i];
                uv.Add(new Vector2(v.x * 2.2f + v.z * 2.2f, v.y * 2.2f + v.z * 1.1f));
            }
            mesh.SetUVs(0, uv);

            // Normals are recalculated only after the triangles are set, because they are averaged
            // per vertex from the triangles' faces.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            pirateHighPolyMeshes[kind] = mesh;
            return mesh;
        }
    }
}

/*
 * Runs the pirate party world event and blends the stormy-night look of water, fog, sky and sun.
 * TriggerPirateParty ends any running event, picks a centre, measures the island shore with
 * raycasts, puts a pirate ship on a circle around it and seats five crew on its deck.
 * DamagePirateCrew applies each hit to one pirate and records the kill.
 * TriggerPirateBoatDynamiteExplosion blows up the ship, drops a treasure chest made by
 * BuildPirateRupeeChest, and then either leaves the survivors hunting the player or ends the event
 * and awards a gun token. The code shares static state: pirateShipRoot, pirateCrewList,
 * pirateIslandCenter and IslandsAwardedGunToken. ApplyStormEnvironment does nothing until the
 * pre-storm environment values have been saved, and it writes WaterManager's private fields
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using FishNet;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine.Rendering;
using UnityEngine.AI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Holds keys made of "pirate_party_" plus the island key.
        /// TriggerPirateBoatDynamiteExplosion checks and fills this set, so a key earns the gun
        /// token only once while it stays in the set.
        /// </summary>
        public static HashSet<string> IslandsAwardedGunToken = new HashSet<string>();

        /// <summary>
        /// Builds the treasure chest as a root object with many mesh children, 34 coloured gems, a
        /// solid box collider, a rigidbody launched upward and a faint light beam. The
        /// PirateRupeeChest component is added last and gets the beam root. The caller receives the
        /// root object and does not need to position it again.
        /// </summary>
        private static GameObject BuildPirateRupeeChest(Vector3 spawnPos)
        {
            GameObject chest = new GameObject("Reelbound_PirateRupeeChest");
            chest.transform.position = spawnPos;

            // If both shaders are missing, mulSh is null and every part keeps a renderer with no
            // material assigned.
            Shader mulSh = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");

            // Each call makes one child of the chest. The kind string picks the mesh builder: the
            // six kinds listed below come from GetMeteorHighPolyMesh, and every other kind
            // ("sphere", "cylinder", "capsule") comes from GetPirateHighPolyMesh.
            Action<string, string, Vector3, Vector3, Vector3, Color> CreateChestPart = (name, kind, lPos, lRot, lScale, col) =>
            {
                GameObject child = new GameObject(name);
                MeshFilter mf = child.AddComponent<MeshFilter>();
                mf.sharedMesh = (kind == "beveled_box" || kind == "void_shard" || kind == "star_crystal" || kind == "subtle_beam" || kind == "chest_lid_arch" || kind == "rupee_gem")
                    ? GetMeteorHighPolyMesh(kind) : GetPirateHighPolyMesh(kind);
                MeshRenderer mr = child.AddComponent<MeshRenderer>();
                // The child is parented with worldPositionStays false, so the local position,
                // rotation and scale set next are taken relative to the chest root.
                child.transform.SetParent(chest.transform, false);
                child.transform.localPosition = lPos;
                child.transform.localRotation = Quaternion.Euler(lRot);
                child.transform.localScale = lScale;
                // Each part gets its own Material instance. The colour is also written to
                // _BaseColor and _Color when the shader has them, so the tint shows whichever of
                // the two properties the shader reads.
                if (mulSh != null)
                {
                    Material mat = new Material(mulSh);
                    mat.color = col;
                    if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", col);
                    if (mat.HasProperty("_Color")) mat.SetColor("_Color", col);
                    mr.material = mat;
                    mr.shadowCastingMode = ShadowCastingMode.Off;
                }
            };

            // Shared palette for the wood body, the lighter lid, the gold trim and the iron
            // keyhole.
            Color botwWood     = new Color(0.30f, 0.17f, 0.08f);  // ancient chest wood
            Color botwWoodLid  = new Color(0.46f, 0.27f, 0.13f);  // arched lid wood
            Color botwGold     = new Color(0.96f, 0.78f, 0.22f);  // bright gold trim
            Color botwIron     = new Color(0.18f, 0.19f, 0.22f);  // dark iron

            // === CHEST BODY (open top) ===
            CreateChestPart("ChestFloor",  "beveled_box", new Vector3(0f, 0.040f, 0f),  Vector3.zero, new Vector3(0.84f, 0.080f, 0.54f), botwWood);
            // Walls are 0.34 tall and centred at y 0.21, so in local units they span 0.04 to 0.38
            // and sit on the floor slab. The front and back walls are at z ±0.24 and the side
            // walls at x ±0.39.
            CreateChestPart("ChestWallF",  "beveled_box", new Vector3(0f,  0.210f,  0.24f), Vector3.zero, new Vector3(0.84f, 0.340f, 0.070f), botwWood);
            CreateChestPart("ChestWallB",  "beveled_box", new Vector3(0f,  0.210f, -0.24f), Vector3.zero, new Vector3(0.84f, 0.340f, 0.070f), botwWood);
            CreateChestPart("ChestWallL",  "beveled_box", new Vector3(-0.39f, 0.210f, 0f),  Vector3.zero, new Vector3(0.070f, 0.340f, 0.54f), botwWood);
            CreateChestPart("ChestWallR",  "beveled_box", new Vector3(0.39f,  0.210f, 0f),  Vector3.zero, new Vector3(0.070f, 0.340f, 0.54f), botwWood);

            // Rupee-gold treasure FILLS the chest (visible through the open top)
            CreateChestPart("TreasureBed", "sphere", new Vector3(0f, 0.25f, 0f), Vector3.zero, new Vector3(0.72f, 0.180f, 0.44f), new Color(0.85f, 0.66f, 0.14f));

            // Gold metal bands on the chest walls
            CreateChestPart("ChestBandL", "beveled_box", new Vector3(-0.32f, 0.20f, 0f), Vector3.zero, new Vector3(0.06f, 0.380f, 0.57f), botwGold);
            // The bands sit just inside the side walls at x ±0.32. They are a little taller and
            // deeper than the walls, so they stick out past the wood.
            CreateChestPart("ChestBandR", "beveled_box", new Vector3(0.32f,  0.20f, 0f), Vector3.zero, new Vector3(0.06f, 0.380f, 0.57f), botwGold);
            CreateChestPart("LockPlate",  "beveled_box", new Vector3(0f, 0.29f, 0.28f), Vector3.zero, new Vector3(0.14f, 0.16f, 0.04f), botwGold);
            // The cylinder is turned 90 degrees on X so its axis points out of the front face,
            // through the lock plate.
            CreateChestPart("KeyHole",    "cylinder",    new Vector3(0f, 0.28f, 0.30f), new Vector3(90f, 0f, 0f), new Vector3(0.032f, 0.020f, 0.032f), botwIron);

            // Side handles
            CreateChestPart("HandleL", "capsule", new Vector3(-0.44f, 0.21f, 0f), new Vector3(90f, 0f, 0f), new Vector3(0.042f, 0.085f, 0.042f), botwGold);
            // The handles sit at x ±0.44, just outside the side walls, and are turned 90 degrees
            // on X.
            CreateChestPart("HandleR", "capsule", new Vector3(0.44f,  0.21f, 0f), new Vector3(90f, 0f, 0f), new Vector3(0.042f, 0.085f, 0.042f), botwGold);

            // === ARCHED OPEN LID — angles UP & BACK ===
            CreateChestPart("ChestLid",   "chest_lid_arch", new Vector3(0f, 0.37f, -0.26f), new Vector3(-55f, 0f, 0f), Vector3.one, botwWoodLid);
            // The lid and its two gold bands share one pivot behind the back wall and one -55
            // degree X tilt, so the lid looks opened upward and back. The bands are scaled 1.04 so
            // they show just past the lid surface.
            CreateChestPart("LidBandL",   "chest_lid_arch", new Vector3(-0.32f, 0.37f, -0.26f), new Vector3(-55f, 0f, 0f), new Vector3(0.08f, 1.04f, 1.04f), botwGold);
            CreateChestPart("LidBandR",   "chest_lid_arch", new Vector3(0.32f,  0.37f, -0.26f), new Vector3(-55f, 0f, 0f), new Vector3(0.08f, 1.04f, 1.04f), botwGold);

            // === 34 RUPEES piled in the open chest ===
            Color[] rupeeCols = new Color[]
            {
                new Color(0.14f, 0.94f, 0.36f), new Color(0.18f, 0.62f, 1f),
                new Color(0.98f, 0.24f, 0.26f), new Color(1f, 0.86f, 0.20f),
                new Color(0.78f, 0.32f, 0.98f)
            };
            // Places the gems in a spiral. t runs from 0 to just under 1, and each gem steps about
            // 137 degrees around the centre. The spread grows with t while the height drops.
            // Example: m=0 sits at (0, 0.48, 0.04). For m=17, t is 0.5, so the spread is 0.185 on
            // x and 0.12 on z, and y = 0.34 + 0.07 + 2*0.025 = 0.46. Early gems form the top of a
            // mound and later ones ring it lower down.
            for (int m = 0; m < 34; m++)
            {
                float t = m / 34f;
                float rx = Mathf.Sin(m * 2.399f) * Mathf.Lerp(0.05f, 0.32f, t);
                float rz = Mathf.Cos(m * 2.399f) * Mathf.Lerp(0.04f, 0.20f, t);
                float ry = 0.34f + (1f - t) * 0.14f + (m % 3) * 0.025f;
                // The X tilt is 35 plus (m*37 mod 80), so it ranges from 35 to 114 degrees. The
                // colour cycles through the five entries, and the size is random in [0.78, 1.05].
                CreateChestPart("Rupee_" + m, "rupee_gem", new Vector3(rx, ry, rz),
                    new Vector3(35f + m * 37f % 80f, m * 53f % 360f, m * 29f % 60f), Vector3.one * UnityEngine.Random.Range(0.78f, 1.05f),
                    rupeeCols[m % rupeeCols.Length]);
            }

            // === SOLID BOX COLLIDER (nothing floats above the chest) ===
            BoxCollider col0 = chest.AddComponent<BoxCollider>();
            // The collider spans y 0 to 0.56 above the root and is slightly wider than the walls,
            // so loot and props rest on a solid box and do not sink into the open top.
            col0.isTrigger = false;
            col0.center = new Vector3(0f, 0.28f, 0f);
            col0.size = new Vector3(0.88f, 0.56f, 0.58f);
            PirateRupeeChest.IgnoreLootPlayerCollisions(col0);

            // A 4 kg body launched at 4.8 upward with up to ±2.5 sideways, so the chest pops up
            // and lands near the drop point. The damping slows its slide and spin once it lands.
            Rigidbody chestRb = chest.AddComponent<Rigidbody>();
            chestRb.mass = 4.0f;
            chestRb.linearDamping = 1.6f;
            chestRb.angularDamping = 2.0f;
            chestRb.linearVelocity = new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), 4.8f, UnityEngine.Random.Range(-2.5f, 2.5f));

            // Subtle tall beam of light above the chest.
            GameObject beamRoot = new GameObject("GodlyLightBeam");
            // The beam hangs from its own root 0.35 above the chest. The loot component receives
            // this root through BeamRoot, not the cone itself.
            beamRoot.transform.SetParent(chest.transform, false);
            beamRoot.transform.localPosition = new Vector3(0f, 0.35f, 0f);

            GameObject coneBeam = new GameObject("SubtleChestBeam");
            MeshFilter bmf = coneBeam.AddComponent<MeshFilter>();
            bmf.sharedMesh = GetMeteorHighPolyMesh("subtle_beam");
            MeshRenderer bmr = coneBeam.AddComponent<MeshRenderer>();
            coneBeam.transform.SetParent(beamRoot.transform, false);
            coneBeam.transform.localScale = new Vector3(0.24f, 1.50f, 0.24f);
            // Unlike the chest parts, the beam always uses Sprites/Default. Its alpha of 0.20
            // makes it translucent, and shadows are off both ways.
            Material beamMat = new Material(Shader.Find("Sprites/Default"));
            beamMat.color = new Color(0.98f, 0.88f, 0.38f, 0.20f);
            bmr.material = beamMat;
            bmr.shadowCastingMode = ShadowCastingMode.Off;
            bmr.receiveShadows = false;

            PirateRupeeChest loot = chest.AddComponent<PirateRupeeChest>();
            loot.BeamRoot = beamRoot;

            return chest;
        }

        // ==========================================
        // STORMY NIGHT WITH LIGHTNING & RISING WATER
        // ==========================================
        private static float stormOrigFogDensity = 0.1f;
        /// <summary>
        /// Pre-storm sun colour, camera clear flags and background colour. ApplyStormEnvironment
        /// blends back toward these as skyAmt falls and writes them back once skyAmt drops to 0.12
        /// or below.
        /// </summary>
        private static Color stormOrigSunCol = Color.white;
        private static CameraClearFlags stormOrigCamFlags = CameraClearFlags.Skybox;
        private static Color stormOrigCamBg = Color.clear;

        /// <summary>
        /// Blends the scene toward the storm by two factors: skyAmt for fog, ambient light, sky and
        /// sun, and waterAmt for the sea level and waves. Both are used as Lerp weights, so they
        /// act as 0 to 1 amounts. Nothing runs until stormHasSavedEnv is set, because every blend
        /// starts from saved originals. Any exception inside is swallowed, so a failed step leaves
        /// the later ones unapplied for that call.
        /// </summary>
        private static void ApplyStormEnvironment(float skyAmt, float waterAmt)
        {
            if (!stormHasSavedEnv) return;
            try
            {
                // Lightning only adds light while the storm is active. During the restore phase
                // the flash value is ignored, so brightness does not spike while fading back.
                float currentLightning = isStormyNightActive ? stormLightningFlash : 0f;
                Camera cam = GetPlayerCamera();

                // 1. Sea water rises with the storm
                WaterManager wm = UnityEngine.Object.FindObjectOfType<WaterManager>();
                // At waterAmt 1 the sea rises 3.4 units; at 0.5 it rises 1.7.
                float OCEAN_SURGE_AMOUNT = 3.4f * waterAmt;

                // Water is written while the storm runs, while a restore still has water above
                // 0.001, or on the final restore pass (restore lerp finished, no meteor shower).
                // That final pass writes the original level back, since with waterAmt 0 the surge
                // is zero and waves scale by 1.
                if (wm != null && (isStormyNightActive || (stormRestoreHadWater && waterAmt > 0.001f) || (stormRestoreHadWater && stormRestoreLerp <= 0.001f && !isMeteorShowerActive)))
                {
                    // The flags include Static and Instance, and each access passes null for
                    // static fields. The same code therefore works whichever way WaterManager
                    // declares these fields.
                    var bf = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
                    
                    float baseLerp = waterAmt; 
                    float rG = stormOrigWaterLevel + OCEAN_SURGE_AMOUNT;
                    // Wave heights scale from 1x to 2.8x the originals; for example, waterAmt 0.5
                    // gives 1.9x.
                    float waveG1 = stormOrigWave1 * Mathf.Lerp(1f, 2.8f, baseLerp);
                    float waveG2 = stormOrigWave2 * Mathf.Lerp(1f, 2.8f, baseLerp);
                    
                    FieldInfo fLevel = typeof(WaterManager).GetField("_waterLevel", bf);
                    FieldInfo fW1 = typeof(WaterManager).GetField("_waveHeight1", bf);
                    FieldInfo fW2 = typeof(WaterManager).GetField("_waveHeight2", bf);
                    FieldInfo fHolder = typeof(WaterManager).GetField("_waterHolder", bf);
                    FieldInfo fTiles = typeof(WaterManager).GetField("_waterTiles", bf);
                    FieldInfo fMain = typeof(WaterManager).GetField("_mainWater", bf);

                    if (fLevel != null) fLevel.SetValue(fLevel.IsStatic ? null : wm, rG);
                    if (fW1 != null) fW1.SetValue(fW1.IsStatic ? null : wm, waveG1);
                    if (fW2 != null) fW2.SetValue(fW2.IsStatic ? null : wm, waveG2);

                    Transform waterHolder = fHolder != null ? fHolder.GetValue(fHolder.IsStatic ? null : wm) as Transform : null;
                    // The holder is pinned to its saved Y so the surge is applied only once,
                    // through the tiles or the main water below, and not also through their
                    // parent.
                    if (waterHolder != null)
                    {
                        var pos = waterHolder.position;
                        pos.y = stormOrigWaterHolderY; // strictly anchored to original
                        waterHolder.position = pos;
                    }

                    Renderer[] tiles = fTiles != null ? fTiles.GetValue(fTiles.IsStatic ? null : wm) as Renderer[] : null;
                    // When tile renderers exist, each tile's local Y is set to the surged level
                    // directly. The main water transform is moved only when there are no tiles.
                    if (tiles != null && tiles.Length > 0)
                    {
                        for (int z = 0; z < tiles.Length; z++)
                        {
                            if (tiles[z] != null)
                            {
                                Transform t = tiles[z].transform;
                                var lp = t.localPosition;
                                lp.y = rG;
                                t.localPosition = lp;
                            }
                        }
                    }
                    else
                    {
                        Transform mainWater = fMain != null ? fMain.GetValue(fMain.IsStatic ? null : wm) as Transform : null;
                        if (mainWater != null)
                        {
                            var wp = mainWater.position;
                            wp.y = stormOrigMainWaterY + OCEAN_SURGE_AMOUNT;
                            mainWater.position = wp;
                        }
                    }

                    FieldInfo fMat = typeof(WaterManager).GetField("_waterMat", bf);
                    Material waterM = fMat != null ? fMat.GetValue(fMat.IsStatic ? null : wm) as Material : null;
                    // The shader's wave properties are mirrored so the drawn waves match the
                    // heights written to the manager.
                    if (waterM != null)
                    {
                        if (waterM.HasProperty("_WaveHeight1")) waterM.SetFloat("_WaveHeight1", waveG1);
                        if (waterM.HasProperty("_WaveHeight2")) waterM.SetFloat("_WaveHeight2", waveG2);
                    }
                }

                // Check whether the camera is below the risen water and toggle the underwater state.
                bool submerged = false;
                // The underwater test runs only once the water has visibly risen, above 0.05. It
                // uses the higher of the surged level and WaterManager's height at the camera.
                // Below that threshold submerged stays false and the underwater toggle is not
                // called.
                if (cam != null && waterAmt > 0.05f)
                {
                    float realWaterY = stormOrigWaterLevel + OCEAN_SURGE_AMOUNT;
                    try { realWaterY = Mathf.Max(realWaterY, WaterManager.GetWaterHeight(cam.transform.position)); } catch { }
                    
                    submerged = cam.transform.position.y < realWaterY;
                    if (wm != null)
                    {
                        try
                        {
                            System.Reflection.MethodInfo tGm = typeof(WaterManager).GetMethod("TogglePlayerUnderwater", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                            // The toggle is invoked through reflection with the arguments
                            // (submerged, false), and any failure is ignored.
                            if (tGm != null) tGm.Invoke(wm, new object[] { submerged, false });
                        }
                        catch { }
                    }
                }

                // 2. Deeply murky dense blue underwater fog tint
                if (submerged)
                {
                    RenderSettings.ambientLight = new Color(0.04f, 0.14f, 0.24f);
                    RenderSettings.fogColor = new Color(0.03f, 0.14f, 0.26f);
                    RenderSettings.fogDensity = 0.085f;
                    RenderSettings.fog = true;
                }
                else
                {
                    RenderSettings.ambientLight = Color.Lerp(stormOrigAmbient, new Color(0.022f, 0.026f, 0.045f), skyAmt) + new Color(0.24f, 0.28f, 0.36f) * (currentLightning * 0.32f);
                    RenderSettings.fogColor = Color.Lerp(stormOrigFogCol, new Color(0.012f, 0.016f, 0.035f), skyAmt);
                    RenderSettings.fogDensity = Mathf.Lerp(stormOrigFogDensity, 0.024f, skyAmt);
                }

                // 3. Replace the skybox with a solid storm colour (blue when underwater)
                if (skyAmt > 0.12f)
                {
                    RenderSettings.skybox = null;
                    if (cam != null)
                    {
                        cam.clearFlags = CameraClearFlags.SolidColor;
                        cam.backgroundColor = submerged 
                            ? new Color(0.03f, 0.14f, 0.26f)
                            : Color.Lerp(new Color(0.14f, 0.22f, 0.36f), new Color(0.01f, 0.014f, 0.032f), skyAmt) + new Color(0.24f, 0.30f, 0.42f) * (currentLightning * 0.22f);
                    }
                }
                else
                {
                    RenderSettings.skybox = stormOrigSkybox ?? cleanDaytimeSkybox;
                    if (cam != null)
                    {
                        // A saved SolidColor flag is turned into Skybox so the restored camera
                        // shows the sky again. DynamicGI.UpdateEnvironment then refreshes ambient
                        // lighting from the skybox.
                        cam.clearFlags = stormOrigCamFlags == CameraClearFlags.SolidColor ? CameraClearFlags.Skybox : stormOrigCamFlags;
                        cam.backgroundColor = stormOrigCamBg;
                    }
                    try { DynamicGI.UpdateEnvironment(); } catch { }
                }

                // 4. Bright blinding thunder & lightning flashes
                if (stormSunLight != null)
                {
                    // Example: with skyAmt 1 and a full flash of 1, intensity is 0.04 + 0.75 =
                    // 0.79. With no flash the sun dims to 0.04.
                    stormSunLight.intensity = Mathf.Lerp(stormOrigSunInt, 0.04f, skyAmt) + currentLightning * 0.75f;
                    stormSunLight.color = Color.Lerp(stormOrigSunCol, new Color(0.14f, 0.18f, 0.32f), skyAmt) + new Color(0.32f, 0.38f, 0.52f) * currentLightning;
                }
            }
            catch { }
        }


        // ==========================================
        // PIRATE PARTY EVENT
        // ==========================================
        private static AudioSource pirateMusicSource = null;
        /// <summary>
        /// pirateMusicSource is created once and reused by later parties. piratePartySpawnCount
        /// counts triggers. pirateIslandCenter is the explosion spot when no ship exists and the
        /// centre for the dry-landing search.
        /// </summary>
        private static int piratePartySpawnCount = 0;
        private static Vector3 pirateIslandCenter = Vector3.zero;

        /// <summary>
        /// Destroys the pirate ship with visual and audio effects, then drops a treasure chest.
        /// With keepSurvivorsOnIsland the event keeps running with the remaining crew. Otherwise
        /// the event ends and the token reward is handled.
        /// </summary>
        private static void TriggerPirateBoatDynamiteExplosion(bool keepSurvivorsOnIsland = false)
        {
            Vector3 boomPos = (pirateShipRoot != null) ? pirateShipRoot.transform.position : pirateIslandCenter;

            // Three explosions at random offsets within ±2.5 horizontally and at heights 0.8, 1.2
            // and 1.6. Each also gets its own RPGExplosionAnim object.
            for (int i = 0; i < 3; i++)
            {
                Vector3 leftPosition = boomPos + new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), 0.8f + i * 0.4f, UnityEngine.Random.Range(-2.5f, 2.5f));
                try { ParticleManager.Play("Explosion", leftPosition); } catch { }
                
                GameObject animObj = new GameObject("Reelbound_PirateBoatBoom_" + i);
                animObj.transform.position = leftPosition;
                animObj.AddComponent<RPGExplosionAnim>();
            }

            for (int j = 0; j < 18; j++)
            {
                // Every third chunk (j = 0, 3, … 15, so 6 of 18) is orange and the rest are brown
                // wreckage. Each is launched with a random sideways velocity and an upward
                // velocity of 6 to 14.
                Color chunkCol = j % 3 == 0 ? new Color(0.95f, 0.35f, 0.08f) : new Color(0.42f, 0.24f, 0.12f);
                Spawn3DFxPart(PrimitiveType.Cube, boomPos + Vector3.up * 0.8f + UnityEngine.Random.insideUnitSphere * 1.5f, UnityEngine.Random.rotation, new Vector3(0.28f, 0.12f, 0.95f), chunkCol, 1.45f, new Vector3(UnityEngine.Random.Range(-9f, 9f), UnityEngine.Random.Range(6f, 14f), UnityEngine.Random.Range(-9f, 9f)), true);
            }

            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 1.0f);

            // The default drop point is 1.2 above the wreck. It is kept if the overhead check
            // finds nothing or throws.
            Vector3 dropPos = boomPos + Vector3.up * 1.2f;
            try
            {
                // Casts 30 units straight up while ignoring triggers. Hits on the ship, the crew
                // or any player are skipped, so only other geometry counts as blocking the chest's
                // launch.
                RaycastHit[] hits = Physics.RaycastAll(boomPos + Vector3.up * 0.5f, Vector3.up, 30f, ~0, QueryTriggerInteraction.Ignore);
                bool blockedAbove = false;
                for (int h = 0; h < hits.Length; h++)
                {
                    var col = hits[h].collider;
                    if (col == null) continue;
                    if (col.GetComponentInParent<PirateShipController>() != null) continue;
                    if (col.GetComponentInParent<PirateCrewMember>() != null) continue;
                    if (col.GetComponentInParent<Player>() != null) continue;
                    blockedAbove = true;
                    break;
                }

                if (blockedAbove)
                {
                    // Something overhead: drop the chest by the driving player or on dry island ground near the wreck
                    dropPos = IsPlayerDrivingBoat()
                        ? GetTruePlayerWorldPos() + Vector3.up * 0.8f
                        : PirateShipController.FindDryIslandLanding(boomPos, pirateIslandCenter, 99, new List<Vector3>()) + Vector3.up * 0.6f;
                }
            }
            catch { }

            BuildPirateRupeeChest(dropPos);

            // Survivor path: the ship is destroyed and cleared, the alive count is rebuilt from
            // non-null crew that are not dead, and the method returns before EndWorldEvent and the
            // token reward.
            if (keepSurvivorsOnIsland)
            {
                // Survivors stay to chase the player — the ship is destroyed, the raid persists.
                if (pirateShipRoot != null)
                {
                    UnityEngine.Object.Destroy(pirateShipRoot);
                    pirateShipRoot = null;
                }
                int nowAlive = 0;
                for (int i = 0; i < pirateCrewList.Count; i++)
                    if (pirateCrewList[i] != null && !pirateCrewList[i].IsDead) nowAlive++;
                pirateAliveCount = nowAlive;
                ShowNotification(string.Format("BOAT CRASHED! {0} Pirates survived and are hunting you on the island!", nowAlive));
                return;
            }

            // Full clear: the event ends, any cobble placement preview is removed with its timer
            // reset to -1, and the victory jingle plays.
            EndWorldEvent();
            if (cobblePreviewObj != null)
            {
                UnityEngine.Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            cobblePlaceTimer = -1f;

            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetPirateVictoryJingleClip(), 0.9f);

            string piratePartyKeyId = "pirate_party_" + GetCurrentIslandKey();
            // The token is granted and broadcast only the first time this island's key appears.
            // Clearing the same island again still shows the "+1 Gun Token" notification.
            if (!IslandsAwardedGunToken.Contains(piratePartyKeyId))
            {
                IslandsAwardedGunToken.Add(piratePartyKeyId);
                GunTokens += 1;
                BroadcastLobbyGunTokenReward(piratePartyKeyId);
            }

            ShowNotification("☠ PIRATE SHIP OBLITERATED! Pirate Party Cleared — +1 Gun Token!");
        }

        /// <summary>
        /// Applies one hit to one pirate. Null or already dead pirates are ignored.
        /// RegisterLocalKill runs only when this hit is the one that flips IsDead, so one pirate is
        /// counted once.
        /// </summary>
        private static void DamagePirateCrew(PirateCrewMember pirate, int dmg, Vector3 hitPoint, bool isHeadshot = false)
        {
            if (pirate == null || pirate.IsDead) return;
            bool wasAlive = !pirate.IsDead;
            pirate.TakeDamage(dmg, hitPoint);
            if (wasAlive && pirate.IsDead)
            {
                RegisterLocalKill(pirate.GetInstanceID(), pirate.transform.position, "Pirate Raider");
            }

            // Headshots play a louder boom at 0.45 volume and throw a small red cube. Body hits
            // play the reload clack at 0.55.
            if (isHeadshot)
            {
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 0.45f);
                Spawn3DFxPart(PrimitiveType.Cube, hitPoint, UnityEngine.Random.rotation, Vector3.one * 0.22f, new Color(1f, 0.22f, 0.10f), 0.35f, UnityEngine.Random.onUnitSphere * 5f, true);
            }
            else
            {
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadClackClip(), 0.55f);
            }
        }

        /// <summary>
        /// Starts the pirate party. It clears any running event and cobble preview first, so the
        /// two events cannot overlap. It then sets a 210 second timer and marks the last event type
        /// as 4.
        /// </summary>
        private void TriggerPirateParty()
        {
            EndWorldEvent();
            if (cobblePreviewObj != null)
            {
                UnityEngine.Object.Destroy(cobblePreviewObj);
                cobblePreviewObj = null;
            }
            cobblePlaceTimer = -1f;
            lastWorldEventType = 4;

            isPiratePartyActive = true;
            piratePartySpawnCount++;
            piratePartyTimer = 210f;

            Vector3 eventTriggerPos = GetTruePlayerWorldPos();
            // The current island's centre is used only when the player is on foot and within 95
            // units of it. Otherwise the player's own position becomes the centre. A synced
            // multiplayer position, when present, overrides both.
            Vector3 targetIslandCenter = (!IsPlayerDrivingBoat() && Island.CurIsland != null && Vector3.Distance(eventTriggerPos, Island.CurIsland.transform.position) <= 95f)
                ? Island.CurIsland.transform.position : eventTriggerPos;

            Vector3 pirateIslandCenterVal = mpSyncedEventPos.HasValue ? mpSyncedEventPos.Value : targetIslandCenter;
            pirateIslandCenter = pirateIslandCenterVal;
            // The chosen centre is shared through BroadcastWorldEventState with code 6.
            BroadcastWorldEventState(6, pirateIslandCenterVal, 0);

            // Default ship circle radius, widened below to clear the island shore
            float exactShipCircleRadius = 32f;
            try 
            {
                // Cast rays in a circle pattern to find the real island ground (above local sea level).
                float localWaterLevel = 0f;
                try { localWaterLevel = WaterManager.GetWaterHeight(pirateIslandCenterVal); } catch { localWaterLevel = 0f; }

                float trueIslandRadius = 14f;
                // Probes 16 directions 22.5 degrees apart at distances 16, 22, … 76 (11 steps
                // each). Rays start at y 70 and go 72 down. The island radius becomes the farthest
                // distance where any hit, other than players, boats or colliders whose names
                // contain water, ocean, bloom or seagull, lies at or above sea level minus 0.5.
                for (int angleStep = 0; angleStep < 16; angleStep++)
                {
                    float sweepAngle = angleStep * (Mathf.PI * 0.125f); // 22.5 degree steps = 16 rays

                    // Probe from 16m out to 76m to find the shore boundary
                    for (float scanDist = 16f; scanDist <= 76f; scanDist += 6f)
                    {
                        float probeX = pirateIslandCenterVal.x + Mathf.Cos(sweepAngle) * scanDist;
                        float probeZ = pirateIslandCenterVal.z + Mathf.Sin(sweepAngle) * scanDist;

                        RaycastHit[] sweepHits = Physics.RaycastAll(new Vector3(probeX, 70f, probeZ), Vector3.down, 72f, ~0, QueryTriggerInteraction.Ignore);
                        for (int h = 0; h < sweepHits.Length; h++)
                        {
                            var col = sweepHits[h].collider;
                            if (col == null) continue;
                            if (col.GetComponentInParent<Player>() != null) continue;
                            if (col.GetComponentInParent<Boat>() != null) continue;

                            string goName = col.gameObject.name.ToLower();
                            if (goName.Contains("water") || goName.Contains("ocean") || goName.Contains("bloom") || goName.Contains("seagull")) continue;

                            // STRICT LAND VALIDATION: must be above local sea level to be real beach/ground
                            if (sweepHits[h].point.y >= localWaterLevel - 0.5f && scanDist > trueIslandRadius)
                            {
                                trueIslandRadius = scanDist;
                            }
                        }
                    }
                }
                // Keep the ship circle between 29m and 88m (34m if the scan fails)
                exactShipCircleRadius = Mathf.Clamp(trueIslandRadius + 18f, 29f, 88f);
            }
            catch { exactShipCircleRadius = 34f; }

            // The crew list is cleared before the new ship and crew are built, so the list and the
            // alive count describe only this party.
            pirateCrewList.Clear();
            pirateShipRoot = BuildPirateShip(pirateIslandCenterVal);

            float snappedWaterY = 0f;
            try { snappedWaterY = WaterManager.GetWaterHeight(new Vector3(pirateIslandCenterVal.x + exactShipCircleRadius, 0f, pirateIslandCenterVal.z)); } catch { snappedWaterY = 0f; }
            // The ship starts on the +X side of the circle, snapped to the water height at that
            // point.
            pirateShipRoot.transform.position = new Vector3(pirateIslandCenterVal.x + exactShipCircleRadius, snappedWaterY, pirateIslandCenterVal.z);

            PirateShipController shipCtrl = pirateShipRoot.GetComponent<PirateShipController>();
            if (shipCtrl != null)
            {
                shipCtrl.OrbitRadius = exactShipCircleRadius;
                // Speed is 4.2 divided by the radius (at least 22), clamped to [0.055, 0.13].
                // Radius 32 gives 0.131, clamped to 0.13; radius 58 gives about 0.072; radius 88
                // gives 0.048, raised to 0.055.
                shipCtrl.OrbitSpeed = Mathf.Clamp(4.2f / Mathf.Max(22f, exactShipCircleRadius), 0.055f, 0.13f);
            }

            // CREW ON BOARD IN THE SHIP (not on the island): slots match PirateShipController
            PirateRole[] spawnRoles = { PirateRole.BurstRifle, PirateRole.BurstRifle, PirateRole.Pistol, PirateRole.WildAK47, PirateRole.Driver };
            PirateShipController psc = pirateShipRoot.GetComponent<PirateShipController>();
            float crewDeckY = psc != null ? psc.DeckY : -0.38f;
            float crewHalfW = psc != null ? psc.DeckHalfWidth : 0.68f;
            float crewHalfL = psc != null ? psc.DeckHalfLength : 1.65f;
            Vector3 seatDriverSlot = psc != null ? psc.DriverLocalPos : new Vector3(0f, crewDeckY, -crewHalfL * 0.92f);

            // The four raider slots alternate port and starboard at 0.68 of the half-width, going
            // from bow to stern (0.82, 0.48, -0.10, -0.35 of the half-length). Each Y comes from
            // GetDeckYAt when the controller exists.
            Vector3[] crewSlots = new Vector3[]
            {
                new Vector3(-crewHalfW * 0.68f, psc != null ? psc.GetDeckYAt(-crewHalfW * 0.68f, crewHalfL * 0.82f, crewDeckY) : crewDeckY, crewHalfL * 0.82f),
                new Vector3(crewHalfW * 0.68f, psc != null ? psc.GetDeckYAt(crewHalfW * 0.68f, crewHalfL * 0.48f, crewDeckY) : crewDeckY, crewHalfL * 0.48f),
                new Vector3(-crewHalfW * 0.68f, psc != null ? psc.GetDeckYAt(-crewHalfW * 0.68f, -crewHalfL * 0.10f, crewDeckY) : crewDeckY, -crewHalfL * 0.10f),
                new Vector3(crewHalfW * 0.68f, psc != null ? psc.GetDeckYAt(crewHalfW * 0.68f, -crewHalfL * 0.35f, crewDeckY) : crewDeckY, -crewHalfL * 0.35f),
                seatDriverSlot
            };

            for (int n = 0; n < 5; n++)
            {
                // Each crew model is a child of the ship, so the local slot position moves with
                // the orbiting ship.
                BuildPirateCrewMemberModel(pirateShipRoot.transform, spawnRoles[n], n, out PirateCrewMember pc);
                pc.transform.localPosition = crewSlots[n];
                pirateCrewList.Add(pc);
            }
            pirateAliveCount = pirateCrewList.Count;

            try
            {
                // The music object is made once and survives scene loads. It is 2D (spatialBlend
                // 0) and loops. Later triggers only swap the clip and restart it, and any audio
                // failure is ignored.
                if (pirateMusicSource == null)
                {
                    GameObject audObj = new GameObject("Reelbound_PirateJungleMusic");
                    UnityEngine.Object.DontDestroyOnLoad(audObj);
                    pirateMusicSource = audObj.AddComponent<AudioSource>();
                    pirateMusicSource.loop = true;
                    pirateMusicSource.spatialBlend = 0f;
                    pirateMusicSource.volume = 0.42f;
                }
                pirateMusicSource.clip = ProceduralGunAudio.GetPirateJungleMusicClip();
                pirateMusicSource.Play();
            }
            catch { }

            ShowNotification("☠ PIRATE PARTY! 5 Pirates (4 Raiders + 1 Driver) are circling the island — shoot the driver to crash their ship!");
        }

    }
}

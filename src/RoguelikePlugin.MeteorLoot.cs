/*
 * Builds the physical loot objects that a meteor drops and saves the player profile when the
 * plugin shuts down. BuildMeteorLootItem takes an integer kind and creates a root GameObject with
 * a MeteorLootItem component. It first sets the item's name, price and inspect text, then
 * assembles the visual parts, either from mesh primitives or from a weapon rig made by
 * CustomWeaponModels. It then adds a collider, a Rigidbody and a faint vertical beam, all shared
 * by every kind. The MeteorLootItem collects the renderers, lights and arcs that other code
 * animates, so later steps read fields that earlier branches set.
 */
using BepInEx;
using System;
using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Returns a fully assembled loot object at spawnPos. Kinds 0 to 6 and 8 each have their
        /// own branch; every other value, including 7, 9 and negatives, falls through to the
        /// Meddler branch, and only 9 gives the working Meddler there. The object is not registered
        /// anywhere here, so the caller owns it.
        /// </summary>
        private static GameObject BuildMeteorLootItem(int kind, Vector3 spawnPos)
        {
            // The kind is appended to the name, so kind 5 yields "Reelbound_MeteorLoot_5".
            GameObject root = new GameObject("Reelbound_MeteorLoot_" + kind);
            root.transform.position = spawnPos;

            // Opaque parts use the custom colored shader and fall back to Sprites/Default when
            // that lookup returns null.
            Shader sh = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");
            Shader transSh = Shader.Find("Sprites/Default");

            // The component is added before any parts are built because the makePart closure and
            // every kind branch write into it.
            MeteorLootItem item = root.AddComponent<MeteorLootItem>();
            item.LootKind = kind;

            // Local builder shared by the kind branches. It captures root, item and both shaders,
            // so each call adds one child part under root with its own material.
            Action<string, Vector3, Vector3, Vector3, Color, bool, bool> makePart =
                delegate(string meshKind, Vector3 lPos, Vector3 lRot, Vector3 lScale, Color col, bool translucent, bool isShine)
                {
                    GameObject go = new GameObject("Part_" + meshKind);
                    MeshFilter mf = go.AddComponent<MeshFilter>();
                    // Sphere, capsule and cylinder come from the pirate mesh cache; every other
                    // mesh name is looked up in the meteor cache.
                    mf.sharedMesh = (meshKind == "sphere" || meshKind == "capsule" || meshKind == "cylinder")
                        ? GetPirateHighPolyMesh(meshKind)
                        : GetMeteorHighPolyMesh(meshKind);
                    MeshRenderer mr = go.AddComponent<MeshRenderer>();
                    // Parenting with worldPositionStays false means the position, rotation and
                    // scale set next are all relative to root, so parts follow the item wherever
                    // it is spawned.
                    go.transform.SetParent(root.transform, false);
                    go.transform.localPosition = lPos;
                    go.transform.localRotation = Quaternion.Euler(lRot);
                    go.transform.localScale = lScale;

                    // Only translucent parts use Sprites/Default, which lets the alpha in their
                    // colors take effect; opaque parts keep the colored shader.
                    var usedShader = translucent ? (transSh ?? sh) : sh;
                    // Every part gets a fresh material, so recoloring one part later does not
                    // affect its siblings.
                    Material mat = new Material(usedShader);
                    mat.color = col;
                    mr.material = mat;

                    // Parts flagged as shine are collected on the item; the Flux Capacitor's
                    // prongs and core pass true here, and the other primitive-built kinds pass
                    // false.
                    if (isShine)
                    {
                        item.ShineRenderers.Add(mr);
                    }
                };

            // Each branch fills in display name, sell value and inspect text before building
            // parts, because the shared code after the chain reads item fields such as
            // HasLightPhysics.
            if (kind == 0)
            {
                item.DisplayName = "Metal Clump";
                item.SellValue = 50;
                item.InspectDesc = "A craggy chunk of meteoric iron humming with toxic green energy along its edges.";
                makePart.Invoke("ore_clump", Vector3.zero, new Vector3(10f, 22f, 6f), new Vector3(0.54f, 0.44f, 0.5f), new Color(0.24f, 0.27f, 0.32f), false, false);
                makePart.Invoke("ore_clump", new Vector3(0.11f, 0.06f, 0.05f), new Vector3(35f, 80f, 25f), new Vector3(0.32f, 0.28f, 0.3f), new Color(0.18f, 0.21f, 0.25f), false, false);
                makePart.Invoke("void_shard", new Vector3(-0.14f, 0.02f, 0.06f), new Vector3(45f, 15f, 70f), new Vector3(0.22f, 0.26f, 0.22f), new Color(0.2f, 1.0f, 0.34f), false, false);
                makePart.Invoke("void_shard", new Vector3(0.16f, -0.02f, -0.08f), new Vector3(-35f, 40f, -65f), new Vector3(0.2f, 0.24f, 0.2f), new Color(0.24f, 1.0f, 0.38f), false, false);
                makePart.Invoke("void_shard", new Vector3(0.02f, 0.09f, -0.14f), new Vector3(-65f, 10f, 15f), new Vector3(0.18f, 0.22f, 0.18f), new Color(0.18f, 0.96f, 0.3f), false, false);

                // The light goes on root itself and is not stored as CarryGlowLight, unlike the
                // lights for Stardust, Raygun and Flux Capacitor.
                Light light = root.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(0.22f, 1.0f, 0.32f);
                light.range = 2.6f;
                light.intensity = 1.3f;
            }
            else if (kind == 1)
            {
                item.DisplayName = "Stardust";
                item.SellValue = 55;
                item.InspectDesc = "Weightless, shimmering cosmic dust that glitters and floats with eerie lightness.";
                // This flag is set only for Stardust, and it later selects the lighter mass and
                // higher drag on the Rigidbody.
                item.HasLightPhysics = true;
                makePart.Invoke("sphere", Vector3.zero, Vector3.zero, new Vector3(0.24f, 0.22f, 0.24f), new Color(1.0f, 0.94f, 0.50f), false, false);
                makePart.Invoke("star_crystal", new Vector3(0f, 0.02f, 0f), new Vector3(12f, 15f, 8f), new Vector3(0.55f, 0.55f, 0.55f), new Color(1.0f, 0.90f, 0.36f), false, false);
                makePart.Invoke("star_crystal", new Vector3(0.08f, 0.09f, -0.05f), new Vector3(68f, 35f, 22f), new Vector3(0.36f, 0.36f, 0.36f), new Color(0.45f, 0.96f, 1.0f), false, false);
                makePart.Invoke("star_crystal", new Vector3(-0.09f, -0.04f, 0.08f), new Vector3(-42f, 80f, 35f), new Vector3(0.32f, 0.32f, 0.32f), new Color(1.0f, 0.96f, 0.72f), false, false);

                Light light = root.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(0.75f, 0.95f, 1.0f);
                light.range = 3.0f;
                light.intensity = 1.4f;
                // Stored so the item can reach this light after creation; the Stardust light is
                // both on root and referenced here.
                item.CarryGlowLight = light;
            }
            else if (kind == 2)
            {
                item.DisplayName = "Void Glass";
                item.SellValue = 150;
                item.InspectDesc = "A translucent violet crystal cluster forged in cosmic impact heat.";
                makePart.Invoke("sphere", new Vector3(0f, 0.04f, 0f), Vector3.zero, new Vector3(0.16f, 0.2f, 0.16f), new Color(0.92f, 0.54f, 1.0f), false, false);
                // The shards use alpha between 0.46 and 0.50 and pass translucent true, so they
                // render with Sprites/Default, while the solid violet core sphere above stays
                // opaque.
                makePart.Invoke("void_shard", new Vector3(0f, -0.08f, 0f), new Vector3(4f, 12f, -3f), new Vector3(0.62f, 0.52f, 0.62f), new Color(0.58f, 0.16f, 0.96f, 0.48f), true, false);
                makePart.Invoke("void_shard", new Vector3(0.10f, -0.08f, 0.06f), new Vector3(22f, 55f, -18f), new Vector3(0.44f, 0.40f, 0.44f), new Color(0.72f, 0.28f, 1.0f, 0.46f), true, false);
                makePart.Invoke("void_shard", new Vector3(-0.10f, -0.08f, -0.04f), new Vector3(-24f, -30f, 20f), new Vector3(0.42f, 0.36f, 0.42f), new Color(0.48f, 0.12f, 0.88f, 0.50f), true, false);
                makePart.Invoke("void_shard", new Vector3(0.02f, -0.08f, -0.11f), new Vector3(-28f, 15f, -12f), new Vector3(0.34f, 0.30f, 0.34f), new Color(0.66f, 0.22f, 0.98f, 0.48f), true, false);

                Light light = root.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(0.68f, 0.24f, 1.0f);
                light.range = 2.6f;
                light.intensity = 1.3f;
            }
            else if (kind == 3)
            {
                item.DisplayName = "Cosmic Ash";
                item.SellValue = 140;
                item.InspectDesc = "Smoldering meteor ash radiating intense heat and wisps of rising steam.";
                // Only Cosmic Ash sets this flag; nothing in this method builds steam visuals
                // itself.
                item.HasSteamFx = true;
                makePart.Invoke("ash_mound", Vector3.zero, Vector3.zero, new Vector3(0.68f, 0.72f, 0.68f), new Color(0.20f, 0.19f, 0.21f), false, false);
                makePart.Invoke("ore_clump", new Vector3(0.06f, 0.09f, 0.04f), new Vector3(12f, 40f, 8f), new Vector3(0.14f, 0.10f, 0.14f), new Color(1.0f, 0.36f, 0.06f), false, false);
                makePart.Invoke("ore_clump", new Vector3(-0.08f, 0.07f, -0.05f), new Vector3(-18f, 20f, 30f), new Vector3(0.12f, 0.08f, 0.12f), new Color(1.0f, 0.54f, 0.12f), false, false);

                Light light = root.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1.0f, 0.36f, 0.08f);
                light.range = 2.4f;
                light.intensity = 1.1f;
            }
            else if (kind == 4 || kind == 8)
            {
                // Kinds 4 and 8 share one model. Kind 8 is the working Raygun, with sell value 0
                // and the unlock id "raygun"; kind 4 is the broken one, worth 1200, with an empty
                // unlock id.
                bool isPerfect = (kind == 8);
                item.DisplayName = isPerfect ? "Raygun" : "Broken Raygun";
                item.SellValue = isPerfect ? 0 : 1200;
                item.UnlockGunId = isPerfect ? "raygun" : "";
                item.InspectDesc = isPerfect ? "A fully restored Element-115 Raygun! Press [E] to unlock & equip it into your Gun HUD." : "A battered Element-115 Raygun sparking with cracked green coils and smoke.";
                item.GlowsGreenOnPickup = true;

                // The gun mesh comes from the same weapon model builder as the held weapons and is
                // parented straight under root.
                var rig = CustomWeaponModels.BuildModel("raygun", sh, root.transform);
                // If the builder returns no rig, the item still gets its glow light, collider,
                // body and beam, but no visible gun mesh.
                if (rig != null && rig.Root != null)
                {
                    rig.Root.transform.localPosition = Vector3.zero;
                    rig.Root.transform.localRotation = Quaternion.identity;
                    // The rig is reset to the item origin and enlarged by 1.35 so it reads at
                    // pickup size.
                    rig.Root.transform.localScale = Vector3.one * 1.35f;

                    if (rig.MuzzleFlash != null)
                    {
                        // The muzzle flash stays hidden while the gun lies on the ground as loot.
                        rig.MuzzleFlash.gameObject.SetActive(false);
                    }

                    if (!isPerfect)
                    {
                        // Passing true includes inactive children, so hidden parts are damaged too
                        // and keep a consistent look if they are enabled later.
                        MeshRenderer[] raygunRenderers = rig.Root.GetComponentsInChildren<MeshRenderer>(true);
                        for (int i = 0; i < raygunRenderers.Length; i++)
                        {
                            var r = raygunRenderers[i];
                            // Renderers without a material are skipped. Reading r.material gives
                            // each renderer its own material instance, so the recoloring below
                            // does not leak into other rigs.
                            if (r == null || r.material == null) continue;

                            // Lowercasing makes the barrel, ring and emitter name checks
                            // case-insensitive.
                            string n = r.gameObject.name.ToLower();
                            Color c = r.material.color;

                            if (n.Contains("barrel") || n.Contains("ring") || n.Contains("emitter"))
                            {
                                // Parts whose names match are knocked out of line, alternating by
                                // renderer index: even indices turn by (5, 7, 4) degrees and odd
                                // ones by (-4, -6, 4).
                                r.transform.localRotation *= Quaternion.Euler(i % 2 == 0 ? 5f : -4f, i % 2 == 0 ? 7f : -6f, 4f);
                            }

                            // This test picks bright green parts, meaning high green and low red,
                            // such as the coils; all other parts are dulled toward grey below.
                            if (c.g > 0.75f && c.r < 0.45f)
                            {
                                // Even-indexed coils are darkened strongly and odd ones lightly.
                                // For c = (0.2, 1, 0.3) and t = 0.65, the result is about (0.135,
                                // 0.51, 0.18), which gives an uneven, cracked glow.
                                Color cracked = Color.Lerp(c, new Color(0.10f, 0.25f, 0.12f), (i % 2 == 0) ? 0.65f : 0.25f);
                                r.material.color = cracked;
                                // The emission is set to a quarter of the cracked color. Any
                                // exception from SetColor is swallowed, so one material cannot
                                // stop the loop.
                                try { r.material.SetColor("_EmissionColor", cracked * 0.25f); } catch { }
                            }
                            else
                            {
                                // Non-coil parts move 34% of the way toward a dark grey, which
                                // gives the whole body a worn, sooty tint.
                                r.material.color = Color.Lerp(c, new Color(0.14f, 0.13f, 0.14f), 0.34f);
                            }
                        }
                    }
                }

                // The glow sits on its own child, offset up and forward from root, rather than on
                // root as the other kinds' lights do.
                GameObject glowObj = new GameObject("RaygunGlowLight");
                glowObj.transform.SetParent(root.transform, false);
                glowObj.transform.localPosition = new Vector3(0f, 0.22f, 0.10f);
                Light rainGlow = glowObj.AddComponent<Light>();
                rainGlow.type = LightType.Point;
                rainGlow.color = new Color(0.24f, 0.96f, 0.36f);
                rainGlow.range = 1.1f;
                // The working Raygun glows almost twice as strongly as the broken one (0.25
                // against 0.14), and both glows reach only 1.1 units.
                rainGlow.intensity = isPerfect ? 0.25f : 0.14f;
                rainGlow.enabled = true;
                item.CarryGlowLight = rainGlow;
            }
            else if (kind == 5)
            {
                item.DisplayName = "Flux Capacitor";
                item.SellValue = 1200;
                item.InspectDesc = "A temporal capacitor crackling with golden-white electricity across its three Y-prongs.";
                Color dark = new Color(0.24f, 0.26f, 0.30f);
                Color metal = new Color(0.68f, 0.72f, 0.76f);
                Color red = new Color(0.74f, 0.16f, 0.14f);
                Color gold = new Color(1.0f, 0.86f, 0.22f);

                makePart.Invoke("beveled_box", Vector3.zero, Vector3.zero, new Vector3(0.4f, 0.48f, 0.17f), dark, false, false);
                makePart.Invoke("beveled_box", new Vector3(0f, 0f, 0.055f), Vector3.zero, new Vector3(0.3f, 0.38f, 0.06f), new Color(0.06f, 0.08f, 0.11f), false, false);
                // The faceplate is translucent and sits just in front of the dark inner box, so
                // the gold prongs behind it show through a tinted glass.
                makePart.Invoke("beveled_box", new Vector3(0f, 0f, 0.092f), Vector3.zero, new Vector3(0.3f, 0.38f, 0.015f), new Color(0.65f, 0.88f, 1f, 0.22f), true, false);
                makePart.Invoke("cylinder", new Vector3(-0.16f, 0.20f, 0.086f), new Vector3(90f, 0f, 0f), new Vector3(0.025f, 0.010f, 0.025f), metal, false, false);
                makePart.Invoke("cylinder", new Vector3(0.16f, 0.20f, 0.086f), new Vector3(90f, 0f, 0f), new Vector3(0.025f, 0.010f, 0.025f), metal, false, false);
                makePart.Invoke("cylinder", new Vector3(-0.16f, -0.20f, 0.086f), new Vector3(90f, 0f, 0f), new Vector3(0.025f, 0.010f, 0.025f), metal, false, false);
                makePart.Invoke("cylinder", new Vector3(0.16f, -0.20f, 0.086f), new Vector3(90f, 0f, 0f), new Vector3(0.025f, 0.010f, 0.025f), metal, false, false);
                makePart.Invoke("cylinder", new Vector3(-0.10f, 0.13f, 0.068f), new Vector3(90f, 0f, 0f), new Vector3(0.055f, 0.028f, 0.055f), red, false, false);
                makePart.Invoke("cylinder", new Vector3(0.10f, 0.13f, 0.068f), new Vector3(90f, 0f, 0f), new Vector3(0.055f, 0.028f, 0.055f), red, false, false);
                makePart.Invoke("cylinder", new Vector3(0f, -0.14f, 0.068f), new Vector3(90f, 0f, 0f), new Vector3(0.055f, 0.028f, 0.055f), red, false, false);
                // The three capsules and the core sphere are the only parts that pass isShine
                // true, so they are the parts collected on ShineRenderers.
                makePart.Invoke("capsule", new Vector3(-0.055f, 0.072f, 0.076f), new Vector3(0f, 0f, 38f), new Vector3(0.028f, 0.078f, 0.028f), gold, false, true);
                makePart.Invoke("capsule", new Vector3(0.055f, 0.072f, 0.076f), new Vector3(0f, 0f, -38f), new Vector3(0.028f, 0.078f, 0.028f), gold, false, true);
                makePart.Invoke("capsule", new Vector3(0f, -0.076f, 0.076f), Vector3.zero, new Vector3(0.028f, 0.082f, 0.028f), gold, false, true);
                makePart.Invoke("sphere", new Vector3(0f, 0.005f, 0.078f), Vector3.zero, new Vector3(0.072f, 0.072f, 0.072f), new Color(1f, 0.96f, 0.72f), false, true);

                // A single material is shared by all three arcs.
                Material arcMat = new Material(Shader.Find("Sprites/Default"));
                for (int i = 0; i < 3; i++)
                {
                    GameObject arc = new GameObject("FluxArc_" + i);
                    arc.transform.SetParent(root.transform, false);
                    LineRenderer line = arc.AddComponent<LineRenderer>();
                    line.useWorldSpace = false;
                    line.startWidth = 0.014f;
                    line.endWidth = 0.006f;
                    line.material = arcMat;
                    line.startColor = new Color(1f, 0.98f, 0.75f, 0.95f);
                    line.endColor = new Color(0.45f, 0.88f, 1f, 0.85f);
                    // Both end points are set to the same spot in front of the core, so each arc
                    // has zero length as built; its points are reachable through
                    // item.ElectricArcs.
                    line.positionCount = 2;
                    line.SetPosition(0, new Vector3(0f, 0.005f, 0.085f));
                    line.SetPosition(1, new Vector3(0f, 0.005f, 0.085f));
                    item.ElectricArcs.Add(line);
                }

                Light fluxLight = root.AddComponent<Light>();
                fluxLight.type = LightType.Point;
                fluxLight.color = new Color(1f, 0.88f, 0.36f);
                fluxLight.range = 3.0f;
                fluxLight.intensity = 1.5f;
                item.CarryGlowLight = fluxLight;
            }
            else if (kind == 6)
            {
                item.DisplayName = "Fallen Soldier's Helmet";
                item.SellValue = 1200;
                item.InspectDesc = "A dented olive-and-crimson bounty helmet complete with a T-visor, kill-stripes, and rangefinder.";
                Color olive = new Color(0.27f, 0.39f, 0.25f);
                Color darkOlive = new Color(0.16f, 0.24f, 0.15f);
                Color crimson = new Color(0.64f, 0.12f, 0.12f);
                Color visor = new Color(0.03f, 0.03f, 0.05f);
                Color gold = new Color(0.96f, 0.78f, 0.16f);

                // The helmet is the only kind built entirely from parts, with no light component
                // and no CarryGlowLight.
                makePart.Invoke("fett_helmet", Vector3.zero, Vector3.zero, new Vector3(1f, 1f, 1f), olive, false, false);
                makePart.Invoke("beveled_box", new Vector3(-0.15f, -0.09f, 0.19f), new Vector3(0f, -36f, 0f), new Vector3(0.11f, 0.19f, 0.08f), darkOlive, false, false);
                makePart.Invoke("beveled_box", new Vector3(0.15f, -0.09f, 0.19f), new Vector3(0f, 36f, 0f), new Vector3(0.11f, 0.19f, 0.08f), darkOlive, false, false);
                makePart.Invoke("cylinder", new Vector3(0f, 0.082f, 0.045f), Vector3.zero, new Vector3(0.505f, 0.024f, 0.525f), crimson, false, false);
                makePart.Invoke("beveled_box", new Vector3(-0.085f, -0.085f, 0.255f), new Vector3(0f, -18f, 0f), new Vector3(0.095f, 0.22f, 0.055f), crimson, false, false);
                makePart.Invoke("beveled_box", new Vector3(0.085f, -0.085f, 0.255f), new Vector3(0f, 18f, 0f), new Vector3(0.095f, 0.22f, 0.055f), crimson, false, false);
                makePart.Invoke("cylinder", new Vector3(0f, 0.034f, 0.058f), Vector3.zero, new Vector3(0.495f, 0.028f, 0.52f), visor, false, false);
                makePart.Invoke("beveled_box", new Vector3(0f, -0.085f, 0.268f), Vector3.zero, new Vector3(0.068f, 0.22f, 0.055f), visor, false, false);
                for (int i = 0; i < 4; i++)
                {
                    // Four small gold stripes step diagonally: x runs -0.195, -0.173, -0.151,
                    // -0.129 while z runs 0.13, 0.116, 0.102, 0.088.
                    makePart.Invoke("beveled_box", new Vector3(-0.195f + i * 0.022f, 0.165f, 0.13f - i * 0.014f), new Vector3(0f, -45f, 0f), new Vector3(0.012f, 0.04f, 0.015f), gold, false, false);
                }
                makePart.Invoke("sphere", new Vector3(-0.07f, 0.225f, 0.145f), new Vector3(12f, 0f, 15f), new Vector3(0.068f, 0.022f, 0.055f), new Color(0.75f, 0.77f, 0.80f), false, false);
                makePart.Invoke("beveled_box", new Vector3(-0.245f, 0.010f, 0f), Vector3.zero, new Vector3(0.048f, 0.14f, 0.095f), new Color(0.32f, 0.34f, 0.36f), false, false);
                makePart.Invoke("beveled_box", new Vector3(0.245f, 0.010f, 0f), Vector3.zero, new Vector3(0.048f, 0.14f, 0.095f), new Color(0.36f, 0.38f, 0.40f), false, false);
                makePart.Invoke("cylinder", new Vector3(0.258f, 0.170f, 0.010f), Vector3.zero, new Vector3(0.016f, 0.15f, 0.016f), new Color(0.70f, 0.72f, 0.76f), false, false);
                makePart.Invoke("beveled_box", new Vector3(0.258f, 0.310f, 0.045f), Vector3.zero, new Vector3(0.050f, 0.036f, 0.095f), new Color(0.16f, 0.16f, 0.18f), false, false);
            }
            else
            {
                // Catch-all branch: any kind not handled above becomes a Meddler, and only kind 9
                // counts as the working version with the "needler" unlock id.
                bool isPerfect = (kind == 9);
                item.DisplayName = isPerfect ? "Meddler" : "Broken Meddler";
                item.SellValue = isPerfect ? 0 : 1200;
                item.UnlockGunId = isPerfect ? "needler" : "";
                item.InspectDesc = isPerfect ? "A fully operational Type-33 Meddler! Press [E] to unlock & equip it into your Gun HUD." : "A scorched Type-33 Meddler with snapped Blamite needles sparking and smoking.";

                var rig = CustomWeaponModels.BuildModel("needler", sh, root.transform);
                if (rig != null && rig.Root != null)
                {
                    rig.Root.transform.localPosition = Vector3.zero;
                    rig.Root.transform.localRotation = Quaternion.identity;
                    rig.Root.transform.localScale = Vector3.one * 1.35f;

                    if (rig.MuzzleFlash != null)
                    {
                        rig.MuzzleFlash.gameObject.SetActive(false);
                    }

                    MeshRenderer[] needlerRenderers = rig.Root.GetComponentsInChildren<MeshRenderer>(true);
                    // This counts only renderers whose names contain "needle", so the damage
                    // pattern depends on needle order rather than on the overall renderer index.
                    int glowIndex = 0;
                    for (int i = 0; i < needlerRenderers.Length; i++)
                    {
                        var r = needlerRenderers[i];
                        if (r == null || r.material == null) continue;

                        string n = r.gameObject.name.ToLower();

                        if (n.Contains("needle"))
                        {
                            glowIndex++;
                            // For broken guns, needles whose count is a multiple of 3 or 5 snap,
                            // which gives needles 3, 5, 6, 9, 10, 12 and 15 among the first
                            // fifteen.
                            if (!isPerfect && (glowIndex % 3 == 0 || glowIndex % 5 == 0))
                            {
                                // A snapped needle is squashed to 42% of its height and tilted 22
                                // degrees, leaning +18 degrees on even counts and -18 on odd ones.
                                // Count 3 leans -18, count 6 leans +18.
                                r.transform.localScale = new Vector3(r.transform.localScale.x, r.transform.localScale.y * 0.42f, r.transform.localScale.z);
                                r.transform.localRotation *= Quaternion.Euler(22f, 0f, (glowIndex % 2 == 0) ? 18f : -18f);
                                r.material.color = new Color(0.28f, 0.14f, 0.3f, 1f);
                            }
                            else
                            {
                                // Intact needles, and every needle on the working gun, are
                                // collected as shine renderers.
                                item.ShineRenderers.Add(r);
                            }
                        }
                        else if (!isPerfect)
                        {
                            // Non-needle parts of the broken gun are pulled 36% toward a dark
                            // purple-grey, and jaw parts are also bent by renderer index parity.
                            r.material.color = Color.Lerp(r.material.color, new Color(0.12f, 0.10f, 0.14f), 0.36f);
                            if (n.Contains("jaw"))
                            {
                                r.transform.localRotation *= Quaternion.Euler(5f, 0f, i % 2 == 0 ? 7f : -7f);
                            }
                        }
                    }
                }

                Light needlerLight = root.AddComponent<Light>();
                needlerLight.type = LightType.Point;
                needlerLight.color = new Color(0.92f, 0.28f, 1f);
                needlerLight.range = 2.4f;
                // The broken Meddler's light is dimmer, 0.7 against 1.15, and like the kind 0, 2
                // and 3 lights it is not stored as CarryGlowLight.
                needlerLight.intensity = isPerfect ? 1.15f : 0.7f;
            }

            // The collider is sized per kind, following the same branch layout as above, so kinds
            // 7, 9 and any other value share the Meddler box in the final else.
            BoxCollider col = root.AddComponent<BoxCollider>();
            if (kind == 0)
            {
                col.center = Vector3.zero;
                col.size = new Vector3(0.5f, 0.38f, 0.48f);
            }
            else if (kind == 1)
            {
                col.center = new Vector3(0f, 0.02f, 0f);
                col.size = new Vector3(0.44f, 0.34f, 0.44f);
            }
            else if (kind == 2)
            {
                col.center = new Vector3(0f, 0.14f, 0f);
                col.size = new Vector3(0.42f, 0.48f, 0.42f);
            }
            else if (kind == 3)
            {
                col.center = new Vector3(0f, 0.10f, 0f);
                col.size = new Vector3(0.68f, 0.32f, 0.68f);
            }
            else if (kind == 4 || kind == 8)
            {
                col.center = new Vector3(0f, 0f, 0.10f);
                col.size = new Vector3(0.24f, 0.32f, 0.68f);
            }
            else if (kind == 5)
            {
                col.center = Vector3.zero;
                col.size = new Vector3(0.38f, 0.46f, 0.18f);
            }
            else if (kind == 6)
            {
                col.center = new Vector3(0f, 0.03f, 0f);
                col.size = new Vector3(0.48f, 0.50f, 0.50f);
            }
            else
            {
                col.center = new Vector3(0f, 0.02f, 0.02f);
                col.size = new Vector3(0.24f, 0.34f, 0.56f);
            }
            // Called only after the box is sized, so the helper receives the final collider.
            PirateRupeeChest.IgnoreLootPlayerCollisions(col);

            Rigidbody rb = root.AddComponent<Rigidbody>();
            // Stardust falls lightly: mass 0.6 and drag 2.4, against 4.0 and 1.6 for every other
            // kind. Angular damping is 2 for all kinds.
            rb.mass = item.HasLightPhysics ? 0.6f : 4.0f;
            rb.useGravity = true;
            rb.linearDamping = item.HasLightPhysics ? 2.4f : 1.6f;
            rb.angularDamping = 2f;

            // The empty parent at the item origin holds the beam mesh, so BeamRoot can toggle or
            // move the whole beam as one object.
            GameObject beam = new GameObject("LootBeam");
            beam.transform.SetParent(root.transform, false);

            GameObject beamMesh = new GameObject("SubtleBeamMesh");
            MeshFilter bmf = beamMesh.AddComponent<MeshFilter>();
            bmf.sharedMesh = GetMeteorHighPolyMesh("subtle_beam");
            MeshRenderer bmr = beamMesh.AddComponent<MeshRenderer>();
            beamMesh.transform.SetParent(beam.transform, false);
            // The beam mesh is thinned to 0.18 on x and z and keeps its full height.
            beamMesh.transform.localScale = new Vector3(0.18f, 1.0f, 0.18f);

            Material bmat = new Material(Shader.Find("Sprites/Default"));
            // The beam tint follows kind: 4 and above give gold with alpha 0.16, 2 and 3 give
            // violet with 0.14, and lower values give green with 0.12. Kind 5 is gold and kind 0
            // is green.
            bmat.color = (kind >= 4) ? new Color(1f, 0.8f, 0.24f, 0.16f) : ((kind >= 2) ? new Color(0.75f, 0.38f, 1f, 0.14f) : new Color(0.35f, 0.96f, 0.48f, 0.12f));
            bmr.material = bmat;
            // The faint beam neither casts nor receives shadows, so it does not darken the ground
            // or the loot beneath it.
            bmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            bmr.receiveShadows = false;

            item.BeamRoot = beam;

            return root;
        }

        /// <summary>
        /// On quit, Unity calls this before OnDestroy, so SaveCurrentProfile may run twice during
        /// one shutdown and has to tolerate repeated calls.
        /// </summary>
        private void OnApplicationQuit()
        {
            SaveCurrentProfile();
        }

        /// <summary>
        /// Saves again when the plugin object is destroyed without quitting the application, so the
        /// profile is still written in that case.
        /// </summary>
        private void OnDestroy()
        {
            SaveCurrentProfile();
        }
    }
}

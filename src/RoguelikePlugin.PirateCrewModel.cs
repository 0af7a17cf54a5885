/*
 * Builds one pirate crew figure at runtime out of separately coloured primitive-shaped meshes hung
 * on a hierarchy of empty pivot objects. The role and crew index pick a colour set and one of five
 * outfit variants, and the role alone picks which gun, if any, is attached under the right arm.
 * Body and head capsule colliders, a targetable component and a PirateCrewMember component are
 * then added. That component is filled with the pivot transforms and with hit points scaled from
 * the static piratePartySpawnCount. The caller gets both the root object and, through the out
 * parameter, the configured component.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using BepInEx;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Returns the root GameObject and sets comp before returning. crewIdx must be
        /// non-negative: it is reduced modulo the colour and variant counts, and a negative
        /// remainder makes the shirts lookup throw. Parts are built in a fixed order because later
        /// pivots (head, arms, gun) are parented to earlier ones (torso, right arm).
        /// </summary>
        private static GameObject BuildPirateCrewMemberModel(Transform parent, PirateRole role, int crewIdx, out PirateCrewMember comp)
        {
            // The crew index goes into the root name, so figures under the same parent can be told
            // apart by name.
            GameObject root = new GameObject($"Reelbound_Pirate_{crewIdx}");
            root.transform.SetParent(parent, false);

            // If GetColoredShader gives null, the built-in sprite shader is tried. If that lookup
            // also finds nothing, sh stays null and makePart assigns no material, so parts render
            // with the renderer's default.
            Shader sh = CustomWeaponModels.GetColoredShader() ?? Shader.Find("Sprites/Default");

            // Shared part factory used for every visible piece: it creates an object with a mesh
            // filter and renderer, parents it, and sets local position, Euler rotation and scale.
            // Each call makes its own Material instance, so parts can carry different colours
            // without affecting each other.
            Action<string, PrimitiveType, Transform, Vector3, Vector3, Vector3, Color> makePart = (name, pt, par, lPos, lRot, lScale, col) =>
            {
                // Only sphere, capsule and cylinder get their own mesh key; Cube and any other
                // primitive type fall through to "box".
                string meshType = "box";
                if (pt == PrimitiveType.Sphere) meshType = "sphere";
                else if (pt == PrimitiveType.Capsule) meshType = "capsule";
                else if (pt == PrimitiveType.Cylinder) meshType = "cylinder";
                else meshType = "box";

                GameObject go = new GameObject(name);
                var mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = GetPirateHighPolyMesh(meshType);
                var mr = go.AddComponent<MeshRenderer>();
                // Parenting passes worldPositionStays false, so the position, rotation and scale
                // set next are taken relative to the parent pivot, not the world.
                go.transform.SetParent(par, false);
                go.transform.localPosition = lPos;
                go.transform.localRotation = Quaternion.Euler(lRot);
                go.transform.localScale = lScale;
                // The colour is written to color and to both _BaseColor and _Color when the shader
                // has them, so the tint applies whichever property name the shader reads.
                if (sh != null)
                {
                    Material m = new Material(sh);
                    m.color = col;
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", col);
                    if (m.HasProperty("_Color")) m.SetColor("_Color", col);
                    mr.material = m;
                    // Shadow casting is turned off only on parts that received a material.
                    mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            };

            // Four shirt tones cycle by crew index, for example crewIdx 5 gives 5 % 4 = 1, the
            // second entry. shirtCol is also reused for the head, both arms and the bare legs of
            // variant 1.
            Color[] shirts = new Color[]
            {
                new Color(0.28f, 0.17f, 0.11f),
                new Color(0.22f, 0.13f, 0.09f),
                new Color(0.34f, 0.21f, 0.13f),
                new Color(0.25f, 0.15f, 0.10f)
            };
            Color shirtCol = shirts[crewIdx % shirts.Length];
            Color beltCol = new Color(0.24f, 0.14f, 0.08f);
            Color buckleCol = new Color(0.9f, 0.74f, 0.24f);
            Color bootsCol = new Color(0.12f, 0.10f, 0.09f);
            Color skinCol = new Color(0.08f, 0.07f, 0.07f);

            // Driver always uses variant 4, whatever its crew index. Every other role takes
            // crewIdx % 4, so indices 0..3 give variants 0..3 and index 6 gives variant 2. A
            // Driver's shirt colour still follows crewIdx.
            int roleVariant = role == PirateRole.Driver ? 4 : (crewIdx % 4);
            // These defaults match variant 0's values and are overwritten by whichever branch
            // below runs.
            Color vestCol = new Color(0.18f, 0.18f, 0.20f);
            Color pantsCol = new Color(0.22f, 0.24f, 0.18f);
            Color bootsColFinal = bootsCol;
            Color hatCol = new Color(0.76f, 0.12f, 0.12f);

            if (roleVariant == 0)
            {
                vestCol = new Color(0.48f, 0.12f, 0.12f);
                pantsCol = new Color(0.22f, 0.25f, 0.18f);
                bootsColFinal = bootsCol;
                hatCol = new Color(0.76f, 0.12f, 0.12f);
            }
            else if (roleVariant == 1)
            {
                vestCol = new Color(0.15f, 0.22f, 0.34f);
                pantsCol = new Color(0.48f, 0.42f, 0.28f);
                bootsColFinal = new Color(0.16f, 0.13f, 0.11f);
                hatCol = new Color(0.20f, 0.24f, 0.16f);
            }
            else if (roleVariant == 2)
            {
                vestCol = new Color(0.74f, 0.72f, 0.66f);
                pantsCol = new Color(0.26f, 0.19f, 0.14f);
                bootsColFinal = new Color(0.14f, 0.11f, 0.09f);
                hatCol = new Color(0.72f, 0.52f, 0.16f);
            }
            else if (roleVariant == 3)
            {
                vestCol = new Color(0.22f, 0.27f, 0.17f);
                pantsCol = new Color(0.15f, 0.16f, 0.18f);
                bootsColFinal = new Color(0.10f, 0.09f, 0.09f);
                hatCol = new Color(0.12f, 0.12f, 0.14f);
            }
            else
            {
                // Variant 4, reached by the Driver and by any roleVariant outside 0..3.
                vestCol = new Color(0.72f, 0.68f, 0.58f);
                pantsCol = new Color(0.14f, 0.17f, 0.24f);
                bootsColFinal = bootsCol;
                hatCol = new Color(0.12f, 0.14f, 0.22f);
            }

            // Leg pivots sit at hip height (y 0.68), either side of centre, and the leg parts hang
            // below them at negative y offsets. Rotating a pivot therefore swings the whole leg
            // from the hip.
            GameObject leftLegPivot = new GameObject("LeftLegPivot");
            leftLegPivot.transform.SetParent(root.transform, false);
            leftLegPivot.transform.localPosition = new Vector3(-0.13f, 0.68f, 0f);

            GameObject rightLegPivot = new GameObject("RightLegPivot");
            rightLegPivot.transform.SetParent(root.transform, false);
            rightLegPivot.transform.localPosition = new Vector3(0.13f, 0.68f, 0f);

            // Variant 1 gets shirt-coloured bare legs, short cylinders for shorts and flat
            // sandals. All other variants get full-length trousers with boot cuffs and boots.
            if (roleVariant == 1)
            {
                makePart("LegL", PrimitiveType.Capsule, leftLegPivot.transform, new Vector3(0f, -0.34f, 0f), Vector3.zero, new Vector3(0.16f, 0.28f, 0.16f), shirtCol);
                makePart("LegR", PrimitiveType.Capsule, rightLegPivot.transform, new Vector3(0f, -0.34f, 0f), Vector3.zero, new Vector3(0.16f, 0.28f, 0.16f), shirtCol);

                makePart("CargoShortL", PrimitiveType.Cylinder, leftLegPivot.transform, new Vector3(0f, -0.14f, 0f), Vector3.zero, new Vector3(0.21f, 0.16f, 0.21f), pantsCol);
                makePart("CargoShortR", PrimitiveType.Cylinder, rightLegPivot.transform, new Vector3(0f, -0.14f, 0f), Vector3.zero, new Vector3(0.21f, 0.16f, 0.21f), pantsCol);

                // The 90-degree X rotation lays the foot capsule along the forward Z axis, and the
                // small +Z offset pushes the foot ahead of the leg.
                makePart("SandalL", PrimitiveType.Capsule, leftLegPivot.transform, new Vector3(0f, -0.62f, 0.04f), new Vector3(90f, 0f, 0f), new Vector3(0.16f, 0.14f, 0.08f), bootsColFinal);
                makePart("SandalR", PrimitiveType.Capsule, rightLegPivot.transform, new Vector3(0f, -0.62f, 0.04f), new Vector3(90f, 0f, 0f), new Vector3(0.16f, 0.14f, 0.08f), bootsColFinal);
            }
            else
            {
                makePart("TrouserL", PrimitiveType.Cylinder, leftLegPivot.transform, new Vector3(0f, -0.26f, 0f), Vector3.zero, new Vector3(0.20f, 0.27f, 0.20f), pantsCol);
                makePart("TrouserR", PrimitiveType.Cylinder, rightLegPivot.transform, new Vector3(0f, -0.26f, 0f), Vector3.zero, new Vector3(0.20f, 0.27f, 0.20f), pantsCol);

                makePart("BootCuffL", PrimitiveType.Cylinder, leftLegPivot.transform, new Vector3(0f, -0.53f, 0f), Vector3.zero, new Vector3(0.18f, 0.10f, 0.18f), bootsColFinal);
                makePart("BootCuffR", PrimitiveType.Cylinder, rightLegPivot.transform, new Vector3(0f, -0.53f, 0f), Vector3.zero, new Vector3(0.18f, 0.10f, 0.18f), bootsColFinal);

                makePart("BootFootL", PrimitiveType.Capsule, leftLegPivot.transform, new Vector3(0f, -0.61f, 0.05f), new Vector3(90f, 0f, 0f), new Vector3(0.18f, 0.16f, 0.11f), bootsColFinal);
                makePart("BootFootR", PrimitiveType.Capsule, rightLegPivot.transform, new Vector3(0f, -0.61f, 0.05f), new Vector3(90f, 0f, 0f), new Vector3(0.18f, 0.16f, 0.11f), bootsColFinal);
            }

            // The torso pivot is a sibling of the leg pivots under root, so turning the torso does
            // not move the legs. The head, both arms and the gun are later parented under it and
            // follow it.
            GameObject torsoPivot = new GameObject("TorsoPivot");
            torsoPivot.transform.SetParent(root.transform, false);
            torsoPivot.transform.localPosition = new Vector3(0f, 0.72f, 0f);

            makePart("Shirt", PrimitiveType.Capsule, torsoPivot.transform, new Vector3(0f, 0.30f, 0f), Vector3.zero, new Vector3(0.45f, 0.34f, 0.29f), vestCol);
            makePart("WaistBelt", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.06f, 0f), Vector3.zero, new Vector3(0.46f, 0.045f, 0.31f), beltCol);
            // The buckle sits at the belt's height with z 0.16, just past the belt's 0.31 depth
            // scale, so it shows on the front.
            makePart("BeltBuckle", PrimitiveType.Cube, torsoPivot.transform, new Vector3(0f, 0.06f, 0.16f), Vector3.zero, new Vector3(0.09f, 0.07f, 0.04f), buckleCol);

            // Torso decorations per variant: 0 adds a vest, pouches and one diagonal shell
            // bandolier; 1 a chest rig with three pouches and a scarf; 2 two stripes and a holster
            // strap; 3 jacket panels and two crossed bandoliers; 4 a vest and red scarf.
            if (roleVariant == 0)
            {
                makePart("TacticalVest", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.26f, 0f), Vector3.zero, new Vector3(0.47f, 0.20f, 0.32f), new Color(0.14f, 0.15f, 0.17f));
                makePart("AmmoPouchL", PrimitiveType.Cube, torsoPivot.transform, new Vector3(-0.14f, 0.14f, 0.16f), Vector3.zero, new Vector3(0.12f, 0.13f, 0.08f), beltCol);
                makePart("AmmoPouchR", PrimitiveType.Cube, torsoPivot.transform, new Vector3(0.14f, 0.14f, 0.16f), Vector3.zero, new Vector3(0.12f, 0.13f, 0.08f), beltCol);
                makePart("BandolierStrap", PrimitiveType.Cube, torsoPivot.transform, new Vector3(0f, 0.32f, 0f), new Vector3(0f, 0f, 38f), new Vector3(0.56f, 0.07f, 0.34f), beltCol);
                
                // Five shells, i = -2..2, step 0.075 in x and 0.055 in y, running from (-0.15,
                // 0.21) to (0.15, 0.43). The rise of 0.055 per 0.075 is close to the strap's
                // 38-degree tilt, so the shells line up along it.
                for (int i = -2; i <= 2; i++)
                {
                    makePart($"Shell_{i}", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(i * 0.075f, 0.32f + i * 0.055f, 0.165f), new Vector3(0f, 0f, 38f), new Vector3(0.025f, 0.045f, 0.025f), buckleCol);
                }
            }
            else if (roleVariant == 1)
            {
                makePart("ChestRig", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.24f, 0f), Vector3.zero, new Vector3(0.47f, 0.15f, 0.32f), new Color(0.42f, 0.36f, 0.24f));
                // Three pouches at x = -0.12, 0 and 0.12 across the front of the chest rig.
                for (int i = -1; i <= 1; i++)
                {
                    makePart($"MagPouch_{i}", PrimitiveType.Cube, torsoPivot.transform, new Vector3(i * 0.12f, 0.22f, 0.17f), Vector3.zero, new Vector3(0.09f, 0.15f, 0.07f), new Color(0.32f, 0.28f, 0.18f));
                }
                makePart("NeckScarf", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.56f, 0f), Vector3.zero, new Vector3(0.30f, 0.06f, 0.28f), new Color(0.24f, 0.28f, 0.18f));
            }
            else if (roleVariant == 2)
            {
                // Both stripes share the shirt's width and differ only in height (0.36 and 0.22),
                // giving two horizontal bands.
                makePart("Stripe1", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.36f, 0f), Vector3.zero, new Vector3(0.46f, 0.04f, 0.30f), new Color(0.14f, 0.20f, 0.36f));
                makePart("Stripe2", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.22f, 0f), Vector3.zero, new Vector3(0.46f, 0.04f, 0.30f), new Color(0.14f, 0.20f, 0.36f));
                makePart("ShoulderHolster", PrimitiveType.Cube, torsoPivot.transform, new Vector3(0f, 0.32f, 0f), new Vector3(0f, 0f, -36f), new Vector3(0.55f, 0.06f, 0.33f), beltCol);
            }
            else if (roleVariant == 3)
            {
                makePart("FieldJacketL", PrimitiveType.Cube, torsoPivot.transform, new Vector3(-0.14f, 0.28f, 0.02f), Vector3.zero, new Vector3(0.20f, 0.44f, 0.31f), new Color(0.18f, 0.22f, 0.14f));
                makePart("FieldJacketR", PrimitiveType.Cube, torsoPivot.transform, new Vector3(0.14f, 0.28f, 0.02f), Vector3.zero, new Vector3(0.20f, 0.44f, 0.31f), new Color(0.18f, 0.22f, 0.14f));
                makePart("BandolierA", PrimitiveType.Cube, torsoPivot.transform, new Vector3(0f, 0.32f, 0f), new Vector3(0f, 0f, 38f), new Vector3(0.56f, 0.065f, 0.34f), beltCol);
                makePart("BandolierB", PrimitiveType.Cube, torsoPivot.transform, new Vector3(0f, 0.32f, 0f), new Vector3(0f, 0f, -38f), new Vector3(0.56f, 0.065f, 0.34f), beltCol);
                
                // Each pass places one shell on each crossed strap. The A row climbs with i to
                // match the +38-degree strap.
                for (int i = -2; i <= 2; i++)
                {
                    makePart($"ShellA_{i}", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(i * 0.075f, 0.32f + i * 0.055f, 0.17f), new Vector3(0f, 0f, 38f), new Vector3(0.024f, 0.042f, 0.024f), buckleCol);
                    // The B row subtracts i * 0.055, so it descends left to right to match the
                    // -38-degree strap and forms an X with the A row.
                    makePart($"ShellB_{i}", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(i * 0.075f, 0.32f - i * 0.055f, 0.17f), new Vector3(0f, 0f, -38f), new Vector3(0.024f, 0.042f, 0.024f), buckleCol);
                }
            }
            else
            {
                makePart("HelmsmanVest", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.26f, 0f), Vector3.zero, new Vector3(0.47f, 0.20f, 0.32f), new Color(0.16f, 0.12f, 0.09f));
                makePart("HelmsmanScarf", PrimitiveType.Cylinder, torsoPivot.transform, new Vector3(0f, 0.56f, 0f), Vector3.zero, new Vector3(0.30f, 0.06f, 0.28f), new Color(0.72f, 0.18f, 0.16f));
            }

            // The head pivot is at torso-local y 0.64, so the head centre (0.365 above it) sits
            // about 0.72 + 0.64 + 0.365 = 1.725 above the root.
            GameObject headPivot = new GameObject("HeadPivot");
            headPivot.transform.SetParent(torsoPivot.transform, false);
            headPivot.transform.localPosition = new Vector3(0f, 0.64f, 0f);

            // The face features below use z offsets near 0.175 to 0.21, so they sit on the front
            // surface of this head part rather than inside it.
            makePart("Head", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.365f, 0f), Vector3.zero, new Vector3(0.42f, 0.77f, 0.43f), shirtCol);
            makePart("EyeWhiteL", PrimitiveType.Sphere, headPivot.transform, new Vector3(-0.09f, 0.23f, 0.175f), Vector3.zero, new Vector3(0.135f, 0.135f, 0.07f), Color.white);
            makePart("EyeWhiteR", PrimitiveType.Sphere, headPivot.transform, new Vector3(0.09f, 0.23f, 0.175f), Vector3.zero, new Vector3(0.135f, 0.135f, 0.07f), Color.white);
            // Pupils share the eye whites' x and y but sit 0.03 further forward in z, so they stay
            // visible in front of the whites.
            makePart("PupilL", PrimitiveType.Sphere, headPivot.transform, new Vector3(-0.09f, 0.23f, 0.205f), Vector3.zero, new Vector3(0.058f, 0.058f, 0.045f), Color.black);
            makePart("PupilR", PrimitiveType.Sphere, headPivot.transform, new Vector3(0.09f, 0.23f, 0.205f), Vector3.zero, new Vector3(0.058f, 0.058f, 0.045f), Color.black);

            // Head Gear
            if (roleVariant == 0)
            {
                makePart("BandanaCap", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.56f, -0.01f), Vector3.zero, new Vector3(0.43f, 0.32f, 0.44f), hatCol);
                makePart("BandanaBand", PrimitiveType.Cylinder, headPivot.transform, new Vector3(0f, 0.54f, 0f), Vector3.zero, new Vector3(0.44f, 0.05f, 0.45f), hatCol);
                makePart("BandanaTailL", PrimitiveType.Cube, headPivot.transform, new Vector3(-0.06f, 0.44f, -0.24f), new Vector3(28f, -15f, 0f), new Vector3(0.07f, 0.22f, 0.03f), hatCol);
                makePart("BandanaTailR", PrimitiveType.Cube, headPivot.transform, new Vector3(0.06f, 0.42f, -0.24f), new Vector3(34f, 15f, 0f), new Vector3(0.07f, 0.2f, 0.03f), hatCol);
                
                makePart("EyePatch", PrimitiveType.Sphere, headPivot.transform, new Vector3(0.09f, 0.23f, 0.195f), Vector3.zero, new Vector3(0.13f, 0.11f, 0.05f), new Color(0.08f, 0.08f, 0.08f));
                makePart("PatchStrap", PrimitiveType.Cylinder, headPivot.transform, new Vector3(0f, 0.25f, 0f), new Vector3(0f, 0f, 12f), new Vector3(0.43f, 0.02f, 0.44f), new Color(0.08f, 0.08f, 0.08f));
                makePart("Goatee", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.05f, 0.15f), Vector3.zero, new Vector3(0.15f, 0.13f, 0.12f), skinCol);
                makePart("GoldEarring", PrimitiveType.Cylinder, headPivot.transform, new Vector3(-0.21f, 0.16f, 0f), new Vector3(0f, 0f, 90f), new Vector3(0.08f, 0.015f, 0.08f), buckleCol);
            }
            else if (roleVariant == 1)
            {
                // The sunglasses in variants 1 and 4 use the same positions as the eyes, so they
                // cover them.
                makePart("BeanieDome", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.59f, -0.02f), Vector3.zero, new Vector3(0.44f, 0.34f, 0.45f), hatCol);
                makePart("BeanieCuff", PrimitiveType.Cylinder, headPivot.transform, new Vector3(0f, 0.53f, 0f), Vector3.zero, new Vector3(0.46f, 0.055f, 0.47f), new Color(0.15f, 0.18f, 0.12f));
                makePart("ShadesL", PrimitiveType.Cube, headPivot.transform, new Vector3(-0.09f, 0.23f, 0.205f), Vector3.zero, new Vector3(0.145f, 0.09f, 0.05f), new Color(0.05f, 0.06f, 0.08f));
                makePart("ShadesR", PrimitiveType.Cube, headPivot.transform, new Vector3(0.09f, 0.23f, 0.205f), Vector3.zero, new Vector3(0.145f, 0.09f, 0.05f), new Color(0.05f, 0.06f, 0.08f));
                makePart("ShadesBridge", PrimitiveType.Cube, headPivot.transform, new Vector3(0f, 0.24f, 0.21f), Vector3.zero, new Vector3(0.11f, 0.025f, 0.04f), new Color(0.08f, 0.08f, 0.10f));
            }
            else if (roleVariant == 2)
            {
                makePart("TurbanTop", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.58f, 0f), Vector3.zero, new Vector3(0.47f, 0.32f, 0.48f), hatCol);
                makePart("TurbanWrap", PrimitiveType.Cylinder, headPivot.transform, new Vector3(0f, 0.54f, 0f), new Vector3(6f, 0f, -6f), new Vector3(0.49f, 0.07f, 0.50f), new Color(0.62f, 0.43f, 0.12f));
                makePart("FaceMask", PrimitiveType.Cylinder, headPivot.transform, new Vector3(0f, 0.10f, 0.02f), Vector3.zero, new Vector3(0.41f, 0.09f, 0.42f), new Color(0.18f, 0.16f, 0.14f));
                makePart("EyePatch", PrimitiveType.Sphere, headPivot.transform, new Vector3(-0.09f, 0.23f, 0.195f), Vector3.zero, new Vector3(0.13f, 0.11f, 0.05f), new Color(0.08f, 0.08f, 0.08f));
            }
            else if (roleVariant == 3)
            {
                makePart("CapDome", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.57f, 0f), Vector3.zero, new Vector3(0.43f, 0.30f, 0.44f), hatCol);
                makePart("CapBrimBack", PrimitiveType.Cube, headPivot.transform, new Vector3(0f, 0.54f, -0.24f), new Vector3(10f, 0f, 0f), new Vector3(0.30f, 0.03f, 0.22f), hatCol);
                makePart("FullBeard", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.08f, 0.09f), Vector3.zero, new Vector3(0.33f, 0.21f, 0.31f), skinCol);
                makePart("Mustache", PrimitiveType.Cube, headPivot.transform, new Vector3(0f, 0.15f, 0.195f), Vector3.zero, new Vector3(0.20f, 0.05f, 0.06f), skinCol);
            }
            else
            {
                makePart("SkipperCapDome", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.58f, 0f), Vector3.zero, new Vector3(0.45f, 0.29f, 0.46f), hatCol);
                makePart("SkipperCapBand", PrimitiveType.Cylinder, headPivot.transform, new Vector3(0f, 0.54f, 0f), Vector3.zero, new Vector3(0.46f, 0.045f, 0.47f), buckleCol);
                makePart("SkipperCapBrim", PrimitiveType.Cube, headPivot.transform, new Vector3(0f, 0.52f, 0.24f), new Vector3(12f, 0f, 0f), new Vector3(0.32f, 0.03f, 0.22f), new Color(0.08f, 0.09f, 0.12f));
                makePart("DriverShadesL", PrimitiveType.Cube, headPivot.transform, new Vector3(-0.09f, 0.23f, 0.205f), Vector3.zero, new Vector3(0.145f, 0.09f, 0.05f), new Color(0.05f, 0.06f, 0.08f));
                makePart("DriverShadesR", PrimitiveType.Cube, headPivot.transform, new Vector3(0.09f, 0.23f, 0.205f), Vector3.zero, new Vector3(0.145f, 0.09f, 0.05f), new Color(0.05f, 0.06f, 0.08f));
                makePart("DriverBeard", PrimitiveType.Sphere, headPivot.transform, new Vector3(0f, 0.06f, 0.145f), Vector3.zero, new Vector3(0.2f, 0.15f, 0.15f), skinCol);
            }

            // Each arm pivot is a shoulder joint placed on the torso at x ±0.30, with the arm
            // hanging 0.22 below it, so rotating the pivot swings the arm from the shoulder.
            GameObject rightArmPivot = new GameObject("RightArmPivot");
            rightArmPivot.transform.SetParent(torsoPivot.transform, false);
            rightArmPivot.transform.localPosition = new Vector3(0.30f, 0.46f, 0f);
            makePart("ArmR", PrimitiveType.Capsule, rightArmPivot.transform, new Vector3(0f, -0.22f, 0f), Vector3.zero, new Vector3(0.14f, 0.24f, 0.14f), shirtCol);
            // Sleeves appear only for variants 0, 2 and 3, and use the vest colour; variants 1 and
            // 4 show the bare arm.
            if (roleVariant == 0 || roleVariant == 2 || roleVariant == 3)
            {
                makePart("SleeveR", PrimitiveType.Cylinder, rightArmPivot.transform, new Vector3(0f, -0.07f, 0f), Vector3.zero, new Vector3(0.16f, 0.09f, 0.16f), vestCol);
            }

            GameObject leftArmPivot = new GameObject("LeftArmPivot");
            leftArmPivot.transform.SetParent(torsoPivot.transform, false);
            leftArmPivot.transform.localPosition = new Vector3(-0.30f, 0.46f, 0f);
            makePart("ArmL", PrimitiveType.Capsule, leftArmPivot.transform, new Vector3(0f, -0.22f, 0f), Vector3.zero, new Vector3(0.14f, 0.24f, 0.14f), shirtCol);
            if (roleVariant == 0 || roleVariant == 2 || roleVariant == 3)
            {
                makePart("SleeveL", PrimitiveType.Cylinder, leftArmPivot.transform, new Vector3(0f, -0.07f, 0f), Vector3.zero, new Vector3(0.16f, 0.09f, 0.16f), vestCol);
            }
            // The red armband is added to variant 3's left arm only.
            if (roleVariant == 3)
            {
                makePart("ArmBandL", PrimitiveType.Cylinder, leftArmPivot.transform, new Vector3(0f, -0.18f, 0f), Vector3.zero, new Vector3(0.155f, 0.03f, 0.155f), new Color(0.76f, 0.12f, 0.12f));
            }

            // The gun pivot is a child of the right arm pivot, so any gun and the muzzle follow
            // both the torso and the right arm's rotation.
            GameObject gunPivot = new GameObject("GunPivot");
            gunPivot.transform.SetParent(rightArmPivot.transform, false);
            gunPivot.transform.localPosition = new Vector3(-0.04f, -0.36f, 0.12f);
            
            // The muzzle is left at the gun pivot's origin unless one of the three gun branches
            // below moves it. A role that matches none of them, such as Driver, gets no gun parts
            // and a muzzle at that origin.
            GameObject muzzlePoint = new GameObject("Muzzle");
            muzzlePoint.transform.SetParent(gunPivot.transform, false);

            Color woodCol = new Color(0.54f, 0.30f, 0.12f);
            Color steelCol = new Color(0.200f, 0.220f, 0.260f);

            if (role == PirateRole.WildAK47)
            {
                // Procedural AK-47, compact scale to fit the crew member's chest
                makePart("AK_Stock", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, -0.02f, -0.18f), new Vector3(8f, 0f, 0f), new Vector3(0.08f, 0.13f, 0.28f), woodCol);
                makePart("AK_Body", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, 0.02f, 0.10f), Vector3.zero, new Vector3(0.09f, 0.12f, 0.36f), steelCol);
                makePart("AK_DustCover", PrimitiveType.Cylinder, gunPivot.transform, new Vector3(0f, 0.07f, 0.10f), new Vector3(90f, 0f, 0f), new Vector3(0.075f, 0.17f, 0.06f), new Color(0.14f, 0.16f, 0.19f));
                makePart("AK_Guard", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, 0.01f, 0.34f), Vector3.zero, new Vector3(0.08f, 0.09f, 0.20f), woodCol);
                makePart("AK_GasTube", PrimitiveType.Cylinder, gunPivot.transform, new Vector3(0f, 0.07f, 0.34f), new Vector3(90f, 0f, 0f), new Vector3(0.032f, 0.10f, 0.032f), steelCol);
                // The barrel is rotated 90 degrees on X so its length runs along the forward Z
                // axis, as are the dust cover and gas tube.
                makePart("AK_Barrel", PrimitiveType.Cylinder, gunPivot.transform, new Vector3(0f, 0.04f, 0.56f), new Vector3(90f, 0f, 0f), new Vector3(0.035f, 0.22f, 0.035f), steelCol);
                makePart("AK_FrontSight", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, 0.09f, 0.68f), Vector3.zero, new Vector3(0.025f, 0.08f, 0.03f), steelCol);
                makePart("AK_Mag", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, -0.14f, 0.16f), new Vector3(20f, 0f, 0f), new Vector3(0.06f, 0.24f, 0.09f), new Color(0.55f, 0.36f, 0.16f));
                // 0.78 equals the barrel's z centre 0.56 plus its 0.22 length scale, placing the
                // muzzle at the front end of the barrel along Z.
                muzzlePoint.transform.localPosition = new Vector3(0f, 0.04f, 0.78f);
            }
            else if (role == PirateRole.BurstRifle)
            {
                // Procedural rifle, compact scale to fit the crew member's chest
                makePart("Rifle_Stock", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, 0f, -0.16f), Vector3.zero, new Vector3(0.07f, 0.12f, 0.24f), new Color(0.14f, 0.15f, 0.18f));
                makePart("Rifle_Body", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, 0.02f, 0.14f), Vector3.zero, new Vector3(0.085f, 0.11f, 0.44f), steelCol);
                makePart("Rifle_Rail", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, 0.09f, 0.14f), Vector3.zero, new Vector3(0.045f, 0.04f, 0.26f), new Color(0.12f, 0.13f, 0.15f));
                makePart("Rifle_Barrel", PrimitiveType.Cylinder, gunPivot.transform, new Vector3(0f, 0.03f, 0.52f), new Vector3(90f, 0f, 0f), new Vector3(0.03f, 0.18f, 0.03f), new Color(0.12f, 0.14f, 0.16f));
                makePart("Rifle_Mag", PrimitiveType.Cube, gunPivot.transform, new Vector3(0f, -0.10f, 0.18f), Vector3.zero, new Vector3(0.055f, 0.16f, 0.08f), steelCol);
                // As with the rifle above, 0.70 is the barrel centre 0.52 plus its 0.18 length
                // scale.
                muzzlePoint.transform.localPosition = new Vector3(0f, 0.03f, 0.70f);
            }
            else if (role == PirateRole.Pistol)
            {
                // Spawn low-poly mini 3D deagle
                var crLocal = CustomWeaponModels.BuildModel("deagle", null, gunPivot.transform);
                // If the pistol model could not be built, the figure simply carries no pistol, but
                // the muzzle below is still placed.
                if (crLocal != null && crLocal.Root != null)
                {
                    crLocal.Root.transform.localPosition = new Vector3(0f, 0f, 0.10f);
                    crLocal.Root.transform.localRotation = Quaternion.identity;
                    crLocal.Root.transform.localScale = Vector3.one * 0.9f;
                }
                // The muzzle is set outside the null check, so Pistol always gets this muzzle
                // position.
                muzzlePoint.transform.localPosition = new Vector3(0f, 0.03f, 0.34f);
            }

            // Solid body collider so the crew member can be hit
            CapsuleCollider cap = root.AddComponent<CapsuleCollider>();
            // A non-trigger capsule on the root: with Unity's default Y axis, centre 0.72 and
            // height 1.45, it spans about y -0.005 to 1.445 with radius 0.5.
            cap.isTrigger = false;
            cap.center = new Vector3(0f, 0.72f, 0f);
            cap.radius = 0.5f;
            cap.height = 1.45f;

            // The head reaches about 1.725 above the root, higher than the body capsule's top, so
            // a separate head hitbox is added. Being a child of the head pivot, it follows any
            // torso or head rotation.
            GameObject headHitbox = new GameObject("PirateHeadHitbox");
            headHitbox.transform.SetParent(headPivot.transform, false);
            CapsuleCollider headCap = headHitbox.AddComponent<CapsuleCollider>();
            headCap.isTrigger = false;
            // The centre and height copy the Head part's local y offset (0.365) and y scale
            // (0.77), so the hitbox lines up with the visible head.
            headCap.center = new Vector3(0f, 0.365f, 0f);
            headCap.radius = 0.28f;
            headCap.height = 0.77f;

            // The targetable component is added to the same root as the body collider and the crew
            // component.
            ReelboundTargetable targetable = root.AddComponent<ReelboundTargetable>();
            // The out parameter is assigned here, before any early exit could occur, so the caller
            // always receives the component along with the root.
            comp = root.AddComponent<PirateCrewMember>();
            comp.CrewIndex = crewIdx;
            comp.Role = role;
            // Health doubles with each further party spawn, capped at ten doublings; the driver gets 2.5x
            int baseHp = Mathf.RoundToInt((25 << Mathf.Clamp(piratePartySpawnCount - 1, 0, 10)) * 1.3f);
            // Worked values: with piratePartySpawnCount 1 the shift is 0, so 25 * 1.3 = 32.5
            // rounds to 32 under Unity's round-half-to-even, and a Driver gets 32 * 2.5 = 80. With
            // a count of 3 the base is 100 * 1.3 = 130 and the Driver gets 325. A count of 0 or
            // less clamps to the first case. Any count of 11 or more stops at 25 << 10 = 25600,
            // giving 33280.
            int maxHp = role == PirateRole.Driver ? Mathf.RoundToInt(baseHp * 2.5f) : baseHp;
            // Hp starts at the full MaxHp value.
            comp.MaxHp = maxHp;
            comp.Hp = maxHp;
            
            // The pivot and muzzle transforms are stored on the component, so they can be reached
            // from it without searching the hierarchy by name.
            comp.TorsoPivot = torsoPivot.transform;
            comp.RightArmPivot = rightArmPivot.transform;
            comp.LeftArmPivot = leftArmPivot.transform;
            comp.RightLegPivot = rightLegPivot.transform;
            comp.LeftLegPivot = leftLegPivot.transform;
            comp.GunPivot = gunPivot.transform;
            comp.MuzzlePoint = muzzlePoint.transform;

            // The root is already parented under parent, so callers only need to place or keep it.
            return root;
        }
    }
}

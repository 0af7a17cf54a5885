/*
 * Builds procedural models out of primitive shapes and adds the small MonoBehaviours that animate
 * or affect them. BuildWearableScubaModel assembles a helmet, twin tanks and optional flippers in
 * either a compact preview layout or a full-size worn layout. BuildFlamingKatanaModel lays a hilt
 * and a tapering, arching blade along +Z and attaches FlamingKatanaAura, whose Start adds a
 * cube-particle flame emitter along the blade. BuildFirstPersonKatanaRig wraps that katana in two
 * nested transforms placed in front of a camera. MinigunSmokeWisp drifts, grows and fades one puff
 * until it destroys itself. CryoFreezeEffect encases its object in an ice cube sized from its
 * bounds, holds it still, then either slows it briefly or restores its colours before removing
 * itself.
 */
using BepInEx;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class CustomWeaponModels
        {

            /// <summary>
            /// The forPreview flag switches between two layouts. In preview, helmet and tanks
            /// shrink to 0.42 and sit close to the origin. Worn, they stay at scale 1, with the
            /// helmet raised 0.12 and the tanks 0.35 down and 0.26 back. Flippers are added only
            /// when withFlippers is set and forPreview is false. With a null parent the root stays
            /// at the scene root.
            /// </summary>
            public static GameObject BuildWearableScubaModel(Transform parent, bool forPreview, bool withFlippers = false)
            {
                GameObject root = new GameObject("Reelbound_ScubaDivingKit");
                root.layer = 0;
                // worldPositionStays is false, so every local offset below is measured from the
                // parent rather than kept in world space.
                if (parent != null) root.transform.SetParent(parent, false);
                Shader shader = GetColoredShader();
                Color brass = new Color(0.82f, 0.62f, 0.2f);
                Color darkBrass = new Color(0.45f, 0.33f, 0.12f);
                Color yellow = new Color(0.96f, 0.78f, 0.14f);
                Color black = new Color(0.12f, 0.14f, 0.18f);
                Color visor = new Color(0.22f, 0.88f, 0.98f);
                GameObject helmet = new GameObject("Reelbound_ScubaHelmet");
                helmet.transform.SetParent(root.transform, false);
                helmet.transform.localPosition = forPreview ? new Vector3(0.0f, 0.04f, 0.04f) : new Vector3(0.0f, 0.12f, 0.0f);
                float helmetScale = forPreview ? 0.42f : 1.0f;
                helmet.transform.localScale = Vector3.one * helmetScale;
                SetMetallic(AddPart("Reelbound_HelmDome", PrimitiveType.Sphere, helmet.transform, Vector3.zero, Vector3.zero, new Vector3(0.36f, 0.38f, 0.36f), brass, shader), 0.82f, 0.58f);
                SetMetallic(AddPart("Reelbound_HelmCollar", PrimitiveType.Cylinder, helmet.transform, new Vector3(0.0f, -0.17f, 0.0f), Vector3.zero, new Vector3(0.34f, 0.05f, 0.34f), darkBrass, shader), 0.78f, 0.48f);
                // Rim and glass are rotated 90° about X so their flat faces point along +Z. The
                // glass is narrower and sits 0.015 further forward, so it shows in front of the
                // rim.
                SetMetallic(AddPart("Reelbound_VisorRim", PrimitiveType.Cylinder, helmet.transform, new Vector3(0.0f, 0.01f, 0.15f), new Vector3(90.0f, 0.0f, 0.0f), new Vector3(0.2f, 0.03f, 0.2f), darkBrass, shader), 0.85f, 0.52f);
                SetMetallic(AddPart("Reelbound_VisorGlass", PrimitiveType.Cylinder, helmet.transform, new Vector3(0.0f, 0.01f, 0.165f), new Vector3(90.0f, 0.0f, 0.0f), new Vector3(0.16f, 0.02f, 0.16f), visor, shader), 0.2f, 0.92f);
                // The dome's X scale of 0.36 gives it a radius of 0.18. Valves at ±0.18, turned
                // 90° about Z so they lie along X, therefore sit on the dome's sides.
                SetMetallic(AddPart("Reelbound_SideValveL", PrimitiveType.Cylinder, helmet.transform, new Vector3(-0.18f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 90.0f), new Vector3(0.09f, 0.03f, 0.09f), darkBrass, shader), 0.8f, 0.5f);
                SetMetallic(AddPart("Reelbound_SideValveR", PrimitiveType.Cylinder, helmet.transform, new Vector3(0.18f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 90.0f), new Vector3(0.09f, 0.03f, 0.09f), darkBrass, shader), 0.8f, 0.5f);

                GameObject tanks = new GameObject("Reelbound_ScubaTanks");
                tanks.transform.SetParent(root.transform, false);
                tanks.transform.localPosition = forPreview ? new Vector3(0.0f, -0.02f, -0.12f) : new Vector3(0.0f, -0.35f, -0.26f);
                tanks.transform.localScale = Vector3.one * (forPreview ? 0.42f : 1.0f);
                // The capsules are 0.15 wide with centres 0.22 apart, leaving a 0.07 gap between
                // them. Their outer edges span about 0.37, which the 0.36-wide bands below wrap.
                SetMetallic(AddPart("Reelbound_TankL", PrimitiveType.Capsule, tanks.transform, new Vector3(-0.11f, 0.0f, 0.0f), Vector3.zero, new Vector3(0.15f, 0.28f, 0.15f), yellow, shader), 0.35f, 0.65f);
                SetMetallic(AddPart("Reelbound_TankR", PrimitiveType.Capsule, tanks.transform, new Vector3(0.11f, 0.0f, 0.0f), Vector3.zero, new Vector3(0.15f, 0.28f, 0.15f), yellow, shader), 0.35f, 0.65f);
                AddPart("Reelbound_TankBandTop", PrimitiveType.Cube, tanks.transform, new Vector3(0.0f, 0.1f, 0.0f), Vector3.zero, new Vector3(0.36f, 0.045f, 0.16f), black, shader);
                AddPart("Reelbound_TankBandBot", PrimitiveType.Cube, tanks.transform, new Vector3(0.0f, -0.1f, 0.0f), Vector3.zero, new Vector3(0.36f, 0.045f, 0.16f), black, shader);
                // A capsule scaled 0.28 in Y is 0.56 tall, so its top is at 0.28. The valve at
                // 0.29 sits just on top of both tanks.
                SetMetallic(AddPart("Reelbound_ValveTop", PrimitiveType.Cylinder, tanks.transform, new Vector3(0.0f, 0.29f, 0.0f), new Vector3(0.0f, 0.0f, 90.0f), new Vector3(0.05f, 0.14f, 0.05f), brass, shader), 0.85f, 0.6f);
                AddPart("Reelbound_Hose", PrimitiveType.Cylinder, tanks.transform, new Vector3(0.1f, 0.32f, 0.12f), new Vector3(60.0f, -20.0f, 0.0f), new Vector3(0.032f, 0.16f, 0.032f), black, shader);

                // Flippers only exist in the worn layout, because the preview layout has no body
                // to place feet against.
                if (withFlippers && !forPreview)
                {
                    GameObject flippers = new GameObject("Reelbound_ScubaFlippers");
                    flippers.transform.SetParent(root.transform, false);
                    // side takes only the values -1 and 1. That gives suffixes L and R and X
                    // offsets of ∓0.14, with both feet 1.41 below the root.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        string suf = side < 0 ? "L" : "R";
                        GameObject foot = new GameObject("Reelbound_Flipper_" + suf);
                        foot.transform.SetParent(flippers.transform, false);
                        foot.transform.localPosition = new Vector3(side * 0.14f, -1.41f, 0.1f);
                        AddPart("FlipperBoot_" + suf, PrimitiveType.Cube, foot.transform, Vector3.zero, Vector3.zero, new Vector3(0.13f, 0.08f, 0.2f), black, shader);
                        // The blade extends 0.26 forward of the boot and is tilted 6° about X. The
                        // two ribs share that tilt and lie ±0.095 along its edges.
                        AddPart("FlipperBlade_" + suf, PrimitiveType.Cube, foot.transform, new Vector3(0.0f, -0.02f, 0.26f), new Vector3(6.0f, 0.0f, 0.0f), new Vector3(0.22f, 0.024f, 0.38f), yellow, shader);
                        AddPart("FlipperRibL_" + suf, PrimitiveType.Cube, foot.transform, new Vector3(-0.095f, -0.01f, 0.24f), new Vector3(6.0f, 0.0f, 0.0f), new Vector3(0.028f, 0.038f, 0.36f), black, shader);
                        AddPart("FlipperRibR_" + suf, PrimitiveType.Cube, foot.transform, new Vector3(0.095f, -0.01f, 0.24f), new Vector3(6.0f, 0.0f, 0.0f), new Vector3(0.028f, 0.038f, 0.36f), black, shader);
                    }
                }

                return root;
            }

            /// <summary>
            /// The root takes the parent's layer, or 0 when there is no parent. The handle lies at
            /// negative Z (about -0.22 to 0), the guard near 0, and the blade from 0.125 out to the
            /// tip near 0.91. The root's local transform is reset so the model sits exactly on the
            /// parent.
            /// </summary>
            public static GameObject BuildFlamingKatanaModel(Transform parent)
            {
                GameObject root = new GameObject("Reelbound_FlamingMuramasaKatana");
                root.layer = (parent != null) ? parent.gameObject.layer : 0;
                if (parent != null) root.transform.SetParent(parent, false);
                root.transform.localPosition = Vector3.zero;
                root.transform.localRotation = Quaternion.identity;
                root.transform.localScale = Vector3.one;
                Shader shader = GetColoredShader();
                // Glowing parts use Sprites/Default when that shader is found, and otherwise fall
                // back to the same coloured shader as the rest of the model.
                Shader glowShader = Shader.Find("Sprites/Default") ?? shader;
                Color ironCol = new Color(0.1f, 0.11f, 0.14f);
                Color rubyCol = new Color(0.82f, 0.1f, 0.14f);
                Color brassCol = new Color(0.96f, 0.76f, 0.22f);
                Color darkCol = new Color(0.16f, 0.18f, 0.24f);
                Color viciousCol = new Color(0.68f, 0.12f, 0.16f);
                Color poisonCol = new Color(1f, 0.42f, 0.08f, 0.98f);
                Color emberCol = new Color(1f, 0.9f, 0.42f, 0.96f);

                SetMetallic(AddPart("Reelbound_KatanaKashira", PrimitiveType.Cylinder, root.transform, new Vector3(0.0f, 0.0f, -0.22f), new Vector3(90f, 0f, 0f), new Vector3(0.034f, 0.014f, 0.026f), brassCol, shader), 0.9f, 0.78f);
                AddPart("Reelbound_KatanaTsukaCore", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.0f, -0.11f), Vector3.zero, new Vector3(0.026f, 0.034f, 0.21f), ironCol, shader);
                // Six wrap cubes are placed every 0.03 from z -0.185 to -0.035. Their Z rotation
                // alternates between +28° and -28° to give a crossed pattern.
                for (int i = 0; i < 6; i++)
                {
                    float z = -0.185f + i * 0.03f;
                    AddPart("Reelbound_KatanaIto_" + i, PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.0f, z), new Vector3(0f, 0f, i % 2 == 0 ? 28f : -28f), new Vector3(0.03f, 0.037f, 0.013f), rubyCol, shader);
                }
                SetMetallic(AddPart("Reelbound_KatanaFuchi", PrimitiveType.Cylinder, root.transform, new Vector3(0.0f, 0.0f, -0.005f), new Vector3(90f, 0f, 0f), new Vector3(0.036f, 0.012f, 0.028f), brassCol, shader), 0.9f, 0.78f);
                SetMetallic(AddPart("Reelbound_KatanaTsuba", PrimitiveType.Cylinder, root.transform, new Vector3(0.0f, 0.0f, 0.012f), new Vector3(90f, 0f, 0f), new Vector3(0.095f, 0.008f, 0.082f), brassCol, shader), 0.92f, 0.82f);
                SetMetallic(AddPart("Reelbound_KatanaTsubaRim", PrimitiveType.Cylinder, root.transform, new Vector3(0.0f, 0.0f, 0.012f), new Vector3(90f, 0f, 0f), new Vector3(0.072f, 0.01f, 0.062f), darkCol, shader), 0.85f, 0.7f);
                SetMetallic(AddPart("Reelbound_KatanaHabaki", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.001f, 0.036f), Vector3.zero, new Vector3(0.022f, 0.032f, 0.036f), brassCol, shader), 0.92f, 0.84f);

                // Trace for five segments: t runs 0, .25, .5, .75, 1 and z runs 0.125, 0.29,
                // 0.455, 0.62, 0.785. The arch rises as t² up to 0.042, and the X tilt goes to
                // -7.5°. Each segment is hiltGap = 0.175 long against a spacing of 0.165, so
                // neighbours overlap by 0.01 and leave no gaps.
                int segments = 5;
                float hiltGap = 0.175f;
                for (int i = 0; i < segments; i++)
                {
                    // segments must be at least 2 so that t runs from 0 to 1 across the segments.
                    float t = i / (float)(segments - 1);
                    float z = 0.125f + i * 0.165f;
                    float arch = t * t * 0.042f;
                    float yaw = -t * 7.5f;
                    // Thickness and width taper linearly from hilt to tip, from 0.028 to 0.016 and
                    // from 0.009 to 0.0045.
                    float thick = Mathf.Lerp(0.028f, 0.016f, t);
                    float width = Mathf.Lerp(0.009f, 0.0045f, t);
                    // The three layers share position, tilt and arch. The spine sits 0.25·thick
                    // below the arch line, the glowing edge 0.28·thick above it, and the fire vein
                    // between them. The vein is 1.12× as wide as the spine, so it shows on both
                    // faces.
                    SetMetallic(AddPart("Reelbound_KatanaSpine_" + i, PrimitiveType.Cube, root.transform, new Vector3(0f, arch - thick * 0.25f, z), new Vector3(yaw, 0f, 0f), new Vector3(width, thick * 0.65f, hiltGap), viciousCol, shader), 0.88f, 0.8f);
                    GameObject poisonEdge = AddPart("Reelbound_KatanaEdge_" + i, PrimitiveType.Cube, root.transform, new Vector3(0f, arch + thick * 0.28f, z), new Vector3(yaw, 0f, 0f), new Vector3(width * 0.65f, thick * 0.52f, hiltGap * 1.01f), poisonCol, glowShader);
                    var rend = poisonEdge.GetComponent<Renderer>();
                    // Glow pieces cast no shadows, so the emissive-looking strips do not darken
                    // the blade or the hand.
                    if (rend != null) rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    GameObject ember = AddPart("Reelbound_KatanaFireVein_" + i, PrimitiveType.Cube, root.transform, new Vector3(0f, arch + thick * 0.05f, z), new Vector3(yaw, 0f, 0f), new Vector3(width * 1.12f, thick * 0.20f, hiltGap * 0.98f), emberCol, glowShader);
                    var emberRend = ember.GetComponent<Renderer>();
                    if (emberRend != null) emberRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }

                // The last segment ends at z 0.8725. The 0.085-long tip, centred at 0.91 and
                // tilted -24°, overlaps it slightly. Its y of 0.048 matches the final arch of
                // 0.042 plus the edge offset.
                GameObject tip = AddPart("Reelbound_KatanaKissaki", PrimitiveType.Cube, root.transform, new Vector3(0f, 0.048f, 0.91f), new Vector3(-24f, 0f, 0f), new Vector3(0.004f, 0.015f, 0.085f), poisonCol, glowShader);
                var tipRend = tip.GetComponent<Renderer>();
                if (tipRend != null) tipRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                // The aura is added after all blade parts exist, so the flame emitter its Start
                // creates is placed among the finished geometry.
                var aura = root.AddComponent<FlamingKatanaAura>();
                aura.BladeRoot = root.transform;
                return root;
            }

            /// <summary>
            /// The holder is offset right, down and forward of the camera parent and tilted. The
            /// inner pivot then pitches the blade -52° and scales it to 0.88. The katana built
            /// under the pivot inherits both transforms and the pivot's layer 0. The holder, not
            /// the katana, is returned.
            /// </summary>
            public static GameObject BuildFirstPersonKatanaRig(Transform camParent)
            {
                GameObject holder = new GameObject("Reelbound_FirstPersonKatanaRig");
                holder.layer = 0;
                if (camParent != null) holder.transform.SetParent(camParent, false);
                holder.transform.localPosition = new Vector3(0.24f, -0.22f, 0.54f);
                holder.transform.localRotation = Quaternion.Euler(-22f, -14f, 16f);
                holder.transform.localScale = Vector3.one;
                GameObject bladePivot = new GameObject("KatanaBladePivot");
                bladePivot.layer = 0;
                bladePivot.transform.SetParent(holder.transform, false);
                bladePivot.transform.localPosition = Vector3.zero;
                bladePivot.transform.localRotation = Quaternion.Euler(-52f, 0f, 0f);
                bladePivot.transform.localScale = Vector3.one * 0.88f;
                BuildFlamingKatanaModel(bladePivot.transform);
                return holder;
            }
        }

        public class FlamingKatanaAura : MonoBehaviour
        {
            public Transform BladeRoot;
            private ParticleSystem flamePs;
            /// <summary>
            /// Shared by every aura instance, so the built-in cube mesh is looked up only once.
            /// </summary>
            private static Mesh cachedCubeMesh;

            /// <summary>
            /// Creates a throwaway cube primitive only to read its shared mesh, then destroys the
            /// temporary object. If no MeshFilter is found the cache stays null, and the next call
            /// tries again.
            /// </summary>
            private static Mesh GetCubeMesh()
            {
                if (cachedCubeMesh != null) return cachedCubeMesh;
                var tmp = GameObject.CreatePrimitive(PrimitiveType.Cube);
                var mf = tmp.GetComponent<MeshFilter>();
                if (mf != null) cachedCubeMesh = mf.sharedMesh;
                UnityEngine.Object.Destroy(tmp);
                return cachedCubeMesh;
            }

            /// <summary>
            /// All setup sits inside a try with an empty catch. Any exception leaves the katana
            /// without flames instead of breaking the caller.
            /// </summary>
            private void Start()
            {
                try
                {
                    Shader coloredShader = RoguelikePlugin.CustomWeaponModels.GetColoredShader();
                    GameObject go = new GameObject("Reelbound_KatanaLowPolyFirePS");
                    go.transform.SetParent(transform, false);
                    // The emitter is centred at z 0.5. Its 0.76-long box spans about 0.12 to 0.88,
                    // roughly the blade's length from the first segment to the tip.
                    go.transform.localPosition = new Vector3(0f, 0.022f, 0.5f);
                    go.transform.localRotation = Quaternion.identity;
                    flamePs = go.AddComponent<ParticleSystem>();
                    var main = flamePs.main;
                    // World simulation space makes emitted flames stay behind as the blade moves,
                    // so swings leave a trail.
                    main.simulationSpace = ParticleSystemSimulationSpace.World;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.24f, 0.44f);
                    main.startSpeed = new ParticleSystem.MinMaxCurve(0.18f, 0.55f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.022f, 0.042f);
                    main.startRotation3D = true;
                    // Start rotations are in radians, so 0 to 2π gives each cube a random
                    // orientation on every axis.
                    main.startRotationX = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                    main.startRotationY = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                    main.startRotationZ = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                    // A negative gravity modifier makes the particles rise like flame.
                    main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.55f);
                    // At 85 per second with lifetimes up to 0.44 s, about 37 particles are alive
                    // at once, well under this cap of 140.
                    main.maxParticles = 140;
                    var emission = flamePs.emission;
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(85f);
                    var shape = flamePs.shape;
                    shape.shapeType = ParticleSystemShapeType.Box;
                    shape.scale = new Vector3(0.012f, 0.016f, 0.76f);
                    var col = flamePs.colorOverLifetime;
                    col.enabled = true;
                    // Colour runs pale yellow, then orange at 42% of life, deep red at 82%, and
                    // near-black at death. Alpha stays full until 70% of life and then fades to
                    // zero.
                    Gradient g = new Gradient();
                    g.SetKeys(
                        new GradientColorKey[] {
                            new GradientColorKey(new Color(1f, 0.96f, 0.65f), 0f),
                            new GradientColorKey(new Color(1f, 0.55f, 0.08f), 0.42f),
                            new GradientColorKey(new Color(0.88f, 0.14f, 0.03f), 0.82f),
                            new GradientColorKey(new Color(0.25f, 0.04f, 0.02f), 1f)
                        },
                        new GradientAlphaKey[] {
                            new GradientAlphaKey(1f, 0f),
                            new GradientAlphaKey(1f, 0.7f),
                            new GradientAlphaKey(0f, 1f)
                        }
                    );
                    col.color = new ParticleSystem.MinMaxGradient(g);
                    var size = flamePs.sizeOverLifetime;
                    size.enabled = true;
                    // Size starts at 0.75 of the start size, peaks at 1.05 at a quarter of the
                    // lifetime, and shrinks to 0. The 1f multiplier keeps the curve's values as
                    // they are.
                    AnimationCurve c = new AnimationCurve();
                    c.AddKey(0f, 0.75f);
                    c.AddKey(0.25f, 1.05f);
                    c.AddKey(1f, 0f);
                    size.size = new ParticleSystem.MinMaxCurve(1f, c);
                    var rotation = flamePs.rotationOverLifetime;
                    rotation.enabled = true;
                    // Spin rates are in radians per second, chosen per particle between -2.5 and
                    // 2.5.
                    rotation.z = new ParticleSystem.MinMaxCurve(-2.5f, 2.5f);
                    var renderer = go.GetComponent<ParticleSystemRenderer>();
                    if (renderer != null)
                    {
                        // Mesh render mode with the cached cube draws each particle as a small 3D
                        // cube instead of a flat billboard.
                        renderer.renderMode = ParticleSystemRenderMode.Mesh;
                        renderer.mesh = GetCubeMesh();
                        Shader pShader = Shader.Find("Sprites/Default") ?? coloredShader;
                        if (pShader != null)
                        {
                            // Each aura builds its own material in white, so particle colour comes
                            // entirely from the colour-over-lifetime gradient.
                            Material m = new Material(pShader);
                            m.color = Color.white;
                            renderer.material = m;
                        }
                        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        renderer.receiveShadows = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Each frame that time is not frozen, the puff moves by DriftVel while DriftVel gains 0.35
        /// upward per second. Scale grows from 0.035 to 0.14 and alpha falls from 0.26 to 0 over
        /// MaxAge. Example: at Age 0.36 with MaxAge 0.72, nk is 0.5, giving scale 0.0875 and alpha
        /// 0.13.
        /// </summary>
        public class MinigunSmokeWisp : MonoBehaviour
        {
            public Vector3 DriftVel;
            public float Age;
            public float MaxAge = 0.72f;
            private Renderer rend;
            private Color baseCol;
            private void Start()
            {
                rend = GetComponent<Renderer>();
                // Renderer.material returns a per-renderer material instance. Only the RGB of
                // baseCol survives, because alpha is overwritten every frame.
                if (rend != null && rend.material != null) baseCol = rend.material.color;
            }
            private void Update()
            {
                // While time is frozen Age does not advance, so the wisp neither fades nor
                // expires.
                if (RoguelikePlugin.isTimeFrozen) return;
                float dt = Time.deltaTime;
                Age += dt;
                // The expiry check runs before the Age / MaxAge division. A MaxAge of 0 therefore
                // destroys the wisp on its first unfrozen frame.
                if (Age >= MaxAge)
                {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
                float nk = Age / MaxAge;
                transform.position += DriftVel * dt;
                DriftVel.y += 0.35f * dt;
                float s = Mathf.Lerp(0.035f, 0.14f, nk);
                transform.localScale = Vector3.one * s;
                if (rend != null && rend.material != null)
                {
                    Color c = baseCol;
                    c.a = Mathf.Lerp(0.26f, 0f, nk);
                    rend.material.color = c;
                    // material.color writes _Color. Shaders that expose _BaseColor receive the
                    // same colour so the fade shows on either kind.
                    if (rend.material.HasProperty("_BaseColor")) rend.material.SetColor("_BaseColor", c);
                }
            }
        }

        /// <summary>
        /// Plain record grouping one entry's Bird and root object, a carried Item, orbit angle,
        /// radius, speed and height, and two flags. It has no methods of its own.
        /// </summary>
        private class SwarmGullEntry
        {
            public Bird BirdComp;
            public GameObject RootObj;
            public Item CarriedFish;
            public bool IsDripCarry;
            public float OrbitAngle;
            public float OrbitRadius;
            public float OrbitSpeed;
            public float FlyHeight;
            public bool FlyingAway;
        }

        /// <summary>
        /// Lifecycle: Start measures the object, builds the ice cube and tints it. Update then runs
        /// FreezeTimer down, and when it ends shatters the cube and rolls once. On a win (50%) it
        /// slows the body for SlowTimer seconds with a lighter tint; otherwise it restores colours
        /// and removes itself at once.
        /// </summary>
        public class CryoFreezeEffect : MonoBehaviour
        {
            public float FreezeTimer = 5f;
            public float SlowTimer;
            /// <summary>
            /// Ensures the 50% roll happens only once, in the frame FreezeTimer first reaches zero.
            /// </summary>
            public bool RolledSlowAfter;
            /// <summary>
            /// When set, the freeze phase leaves the Rigidbody's motion alone but still shows ice
            /// and tint. The later slow phase damps velocity regardless of this flag.
            /// </summary>
            public bool VisualOnly;
            private GameObject iceCube;
            private Rigidbody rb;
            /// <summary>
            /// mobRends and origColors are filled together, so index i in one matches index i in
            /// the other.
            /// </summary>
            private List<Renderer> mobRends = new List<Renderer>();
            private List<Color> origColors = new List<Color>();
            private float mistTimer;
            private void Start()
            {
                rb = GetComponent<Rigidbody>();
                // Metrics from mesh only — do NOT Bounds.Encapsulate(collider) when mesh exists.
                Bounds rb_bounds = new Bounds(transform.position + Vector3.up * 0.35f, new Vector3(1.15f, 1.3f, 1.15f));
                bool haveProp = false;
                // Inactive children are included. Objects named with the Reelbound prefix are
                // skipped, so models added by this plugin are neither measured nor tinted.
                Renderer[] rends = GetComponentsInChildren<Renderer>(true);
                for (int r = 0; r < rends.Length; r++)
                {
                    if (rends[r] == null) continue;
                    if (rends[r].gameObject.name.StartsWith("Reelbound")) continue;
                    // The first bounds found seeds the box and later ones are merged into it, so
                    // the result covers every counted renderer.
                    if (!haveProp) { rb_bounds = rends[r].bounds; haveProp = true; }
                    else rb_bounds.Encapsulate(rends[r].bounds);
                    // A renderer still adds to the bounds when it has no material, but only
                    // renderers with a material are recorded for tinting.
                    if (rends[r].material != null)
                    {
                        mobRends.Add(rends[r]);
                        origColors.Add(rends[r].material.color);
                    }
                }
                // Colliders are measured only when no renderer qualified. The two sources are
                // never mixed.
                if (!haveProp)
                {
                    Collider[] cols = GetComponentsInChildren<Collider>(true);
                    for (int c = 0; c < cols.Length; c++)
                    {
                        if (cols[c] == null) continue;
                        if (cols[c].gameObject.name.StartsWith("Reelbound")) continue;
                        if (!haveProp) { rb_bounds = cols[c].bounds; haveProp = true; }
                        else rb_bounds.Encapsulate(cols[c].bounds);
                    }
                }
                // The centre is converted to local space because the ice cube is parented to this
                // transform.
                Vector3 localCenter = haveProp ? transform.InverseTransformPoint(rb_bounds.center) : new Vector3(0f, 0.35f, 0f);
                Vector3 parentScale = transform.lossyScale;
                // Each axis is 1.18× the measured size, clamped between 0.45 and 30 world units.
                // Example: bounds of 1 × 2 × 0.3 give 1.18 × 2.36 × 0.45.
                Vector3 worldCubeSize = haveProp
                    ? new Vector3(Mathf.Clamp(rb_bounds.size.x * 1.18f, 0.45f, 30f),
                                  Mathf.Clamp(rb_bounds.size.y * 1.18f, 0.45f, 30f),
                                  Mathf.Clamp(rb_bounds.size.z * 1.18f, 0.45f, 30f))
                    : new Vector3(1.15f, 1.35f, 1.15f);
                // Dividing by the absolute lossy scale turns the wanted world size into a local
                // scale under this transform. The 0.05 floor avoids dividing by zero. Example:
                // 1.18 world size with lossy scale 2 gives local 0.59.
                Vector3 cubeScale = new Vector3(
                    worldCubeSize.x / Mathf.Max(0.05f, Mathf.Abs(parentScale.x)),
                    worldCubeSize.y / Mathf.Max(0.05f, Mathf.Abs(parentScale.y)),
                    worldCubeSize.z / Mathf.Max(0.05f, Mathf.Abs(parentScale.z))
                );
                iceCube = RoguelikePlugin.BuildDetailedIceCube(transform, localCenter, cubeScale);
                ApplyTint(new Color(0.32f, 0.78f, 1f, 1f));
            }
            /// <summary>
            /// Overwrites the main colour of every recorded material. The originals remain in
            /// origColors for RestoreAndDestroy.
            /// </summary>
            private void ApplyTint(Color c)
            {
                for (int i = 0; i < mobRends.Count; i++)
                {
                    if (mobRends[i] != null && mobRends[i].material != null) mobRends[i].material.color = c;
                }
            }
            private void Update()
            {
                float dt = Time.deltaTime;
                if (FreezeTimer > 0f)
                {
                    FreezeTimer -= dt;
                    // Velocities are zeroed every frame rather than once, so forces applied
                    // elsewhere cannot move the body during the freeze.
                    if (rb != null && !VisualOnly)
                    {
                        rb.velocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                    }
                    // mistTimer starts at 0, so the first mist cube appears on the first frame.
                    // After that one appears every 0.22 s, about 23 over the default 5 s freeze.
                    mistTimer -= dt;
                    if (mistTimer <= 0f)
                    {
                        mistTimer = 0.22f;
                        // Mist starts at the ice cube, or 0.4 above the object if the cube is
                        // gone, jittered within a 0.45 radius. It falls at 0.7 per second.
                        Vector3 start = (iceCube != null ? iceCube.transform.position : transform.position + Vector3.up * 0.4f) + UnityEngine.Random.insideUnitSphere * 0.45f;
                        RoguelikePlugin.Spawn3DFxPart(PrimitiveType.Cube, start, UnityEngine.Random.rotation, Vector3.one * 0.08f, new Color(0.84f, 0.97f, 1f, 0.78f), 0.48f, new Vector3(0f, -0.7f, 0f), false);
                    }
                    // Shattering happens in the same frame that FreezeTimer crosses zero.
                    if (FreezeTimer <= 0f)
                    {
                        if (iceCube != null)
                        {
                            Vector3 p = iceCube.transform.position;
                            for (int i = 0; i < 8; i++)
                            {
                                // Each of the 8 shard directions is biased upward by 0.4 before
                                // being normalised. Shards then fly out at 5.5.
                                Vector3 dir = UnityEngine.Random.onUnitSphere + Vector3.up * 0.4f;
                                RoguelikePlugin.Spawn3DFxPart(PrimitiveType.Cube, p + dir * 0.2f, UnityEngine.Random.rotation, new Vector3(0.14f, 0.2f, 0.14f), new Color(0.72f, 0.95f, 1f, 0.85f), 0.55f, dir.normalized * 5.5f, true);
                            }
                            UnityEngine.Object.Destroy(iceCube);
                        }
                        if (!RolledSlowAfter)
                        {
                            RolledSlowAfter = true;
                            // Random.value lies in [0, 1), so each outcome has an even chance.
                            if (UnityEngine.Random.value < 0.50f)
                            {
                                SlowTimer = 4f;
                                ApplyTint(new Color(0.45f, 0.82f, 1f, 1f));
                            }
                            else
                            {
                                RestoreAndDestroy();
                                return;
                            }
                        }
                    }
                }
                else if (SlowTimer > 0f)
                {
                    SlowTimer -= dt;
                    // Multiplying by 0.25^dt each frame cuts velocity to a quarter per second
                    // whatever the frame rate. Example: dt 0.02 gives about 0.973 per frame.
                    if (rb != null) rb.velocity *= Mathf.Pow(0.25f, dt);
                    if (SlowTimer <= 0f) RestoreAndDestroy();
                }
            }
            /// <summary>
            /// Restores colours pairwise up to the shorter list's length and destroys the ice cube
            /// if it still exists. It removes only this component; the GameObject stays.
            /// </summary>
            private void RestoreAndDestroy()
            {
                for (int i = 0; i < mobRends.Count && i < origColors.Count; i++)
                {
                    if (mobRends[i] != null && mobRends[i].material != null) mobRends[i].material.color = origColors[i];
                }
                if (iceCube != null) UnityEngine.Object.Destroy(iceCube);
                UnityEngine.Object.Destroy(this);
            }
        }

        public partial class TeslaShockWrapEffect : MonoBehaviour
        {
            /// <summary>
            /// Private state of this partial class: a jitter timer, a spark timer, and a glow
            /// object with its material.
            /// </summary>
            private float jitterTimer;
            private float sparkTimer;
            private GameObject glowCore;
            private Material glowMat;
        }
    }
}

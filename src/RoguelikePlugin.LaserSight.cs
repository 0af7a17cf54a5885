/*
 * Draws a red laser-sight beam and hit dot from the equipped gun each frame, with a second beam
 * from the left pistol of the tier-2 dual golden deagle. It also scrolls the UVs of a diamond
 * pickaxe enchant glint mesh, and renders spinning preview textures of each gun for the armory
 * screen in a hidden studio far below the world. Every visual object is created lazily on first
 * use and kept in static fields, so later calls reuse it instead of rebuilding it. The armory
 * renderer calls the glint update just before drawing the pickaxe, so its preview shows the glint
 * at tier 4 and above.
 */
using BepInEx;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Object;
using FishNet.Object;
using FishNet.Transporting;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    { 
        /// <summary>
        /// Untouched UVs of the glint mesh; while this or the animated array is null, the glint is
        /// shown but not scrolled.
        /// </summary>
        public static Vector2[] diamondPickaxeGlintBaseUvs = null;
        /// <summary>
        /// Scratch buffer that is rewritten in place on each glint update and then assigned to the
        /// mesh, so it must hold at least as many entries as the base array.
        /// </summary>
        public static Vector2[] diamondPickaxeGlintAnimUvs = null;
        /// <summary>
        /// The right-hand beam and dot are created on the first active update and then only hidden
        /// or shown, never destroyed here.
        /// </summary>
        private static LineRenderer laserBeamLine = null;
        private static GameObject laserDotObj = null;
        /// <summary>
        /// The left-hand beam and dot exist only after dual mode has been active once.
        /// </summary>
        private static LineRenderer laserBeamLineLeft = null;
        private static GameObject laserDotObjLeft = null;
        private static void UpdateLaserSight(bool active)
        {
            // Dual mode needs the golden deagle equipped at tier 2 or higher and a built left rig;
            // it is false whenever the sight is inactive.
            bool isDualGun = active && EquippedCustomGunId == "golden_deagle" && GetGunTier("golden_deagle") >= 2 && dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null;
            // Inactive only hides the four objects, so the next active call reuses them as they
            // are.
            if (!active)
            {
                if (laserBeamLine != null && laserBeamLine.gameObject.activeSelf) laserBeamLine.gameObject.SetActive(false);
                if (laserDotObj != null && laserDotObj.activeSelf) laserDotObj.gameObject.SetActive(false);
                if (laserBeamLineLeft != null && laserBeamLineLeft.gameObject.activeSelf) laserBeamLineLeft.gameObject.SetActive(false);
                if (laserDotObjLeft != null && laserDotObjLeft.activeSelf) laserDotObjLeft.gameObject.SetActive(false);
                return;
            }

            Camera cam = GetPlayerCamera();
            // With no camera the method returns before moving anything, so beams that were visible
            // keep their last positions.
            if (cam == null) return;

            if (laserBeamLine == null)
            {
                GameObject line = new GameObject("Reelbound_LaserSight");
                laserBeamLine = line.AddComponent<LineRenderer>();
                laserBeamLine.positionCount = 2;
                laserBeamLine.startWidth = 0.010f;
                laserBeamLine.endWidth = 0.007f;
                // If this shader is not found, the renderer keeps its default material but the
                // colors below are still set.
                Shader sh = Shader.Find("Sprites/Default");
                if (sh != null) laserBeamLine.material = new Material(sh);
                // The beam fades from 0.72 alpha at the muzzle to 0.45 at the far end.
                laserBeamLine.startColor = new Color(1f, 0.12f, 0.12f, 0.72f);
                laserBeamLine.endColor = new Color(1f, 0.12f, 0.12f, 0.45f);
            }
            if (laserDotObj == null)
            {
                laserDotObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                laserDotObj.name = "Reelbound_LaserDot";
                laserDotObj.transform.localScale = Vector3.one * 0.055f;
                // The sphere's collider is removed so the dot cannot block the raycast on later
                // frames and land on itself.
                Collider col = laserDotObj.GetComponent<Collider>();
                if (col != null) Destroy(col);
                Renderer rend = laserDotObj.GetComponent<Renderer>();
                if (rend != null)
                {
                    Shader sh = Shader.Find("Sprites/Default");
                    if (sh != null) rend.material = new Material(sh);
                    rend.material.color = new Color(1f, 0.15f, 0.15f, 0.95f);
                    rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }

            // Fallback start point when no standalone rig exists: 0.6 ahead of the camera, 0.12 to
            // the right and 0.08 down.
            Vector3 start = cam.transform.position + cam.transform.forward * 0.6f + cam.transform.right * 0.12f - cam.transform.up * 0.08f;
            if (standaloneRig != null && standaloneRig.Root != null)
            {
                // The handgun starts the beam at its muzzle-flash transform; other guns use a
                // fixed point on the rig root.
                if (EquippedCustomGunId == "handgun" && standaloneRig.MuzzleFlash != null)
                {
                    start = standaloneRig.MuzzleFlash.position;
                }
                else
                {
                    // Local muzzle offsets go through the root's scale and rotation, so the
                    // minigun's point at 0.85 forward reaches further out than the default 0.24.
                    Vector3 localMuzzle = (EquippedCustomGunId == "minigun")
                        ? new Vector3(0.015f, -0.025f, 0.85f)
                        : (EquippedCustomGunId == "rpg") ? new Vector3(0f, 0.02f, 0.65f)
                        : new Vector3(0f, 0.015f, 0.24f);
                    start = standaloneRig.Root.transform.TransformPoint(localMuzzle);
                }
            }
            // In normal mode the ray comes from the camera centre, so the dot marks what the
            // crosshair aims at and the beam slants from the muzzle to that point.
            Vector3 castStart = cam.transform.position;
            Vector3 castDir = cam.transform.forward;
            // In dual mode the ray leaves the muzzle along the gun's own forward axis, so the beam
            // follows the weapon rather than the view.
            if (isDualGun)
            {
                castStart = start;
                castDir = standaloneRig.Root.transform.forward;
            }
            
            // Without a usable hit the beam ends 220 units out, the same length as the raycast.
            Vector3 end = castStart + castDir * 220f;
            RaycastHit hit;
            if (Physics.Raycast(castStart, castDir, out hit, 220f))
            {
                 // GetComponentInParent checks the hit object and its ancestors; a player hit
                 // hides the dot and leaves the end at the full 220 units, so the beam passes
                 // through players.
                 if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
                 {
                     end = hit.point;
                     // The dot is pulled 0.02 back along the ray so it sits just in front of the
                     // surface instead of inside it.
                     laserDotObj.transform.position = end - castDir * 0.02f;
                     if (!laserDotObj.activeSelf) laserDotObj.SetActive(true);
                 }
                 else
                 {
                     if (laserDotObj.activeSelf) laserDotObj.SetActive(false);
                 }
            }
            else
            {
                 if (laserDotObj.activeSelf) laserDotObj.SetActive(false);
            }
            
            // The right beam is shown on every active frame, whether or not a surface was hit.
            if (!laserBeamLine.gameObject.activeSelf) laserBeamLine.gameObject.SetActive(true);
            laserBeamLine.SetPosition(0, start);
            laserBeamLine.SetPosition(1, end);

            // Secondary independent red laser sight for Dual Golden Deagle Left Pistol
            if (isDualGun)
            {
                // Same widths, shader and colors as the right beam, so both sights look identical.
                if (laserBeamLineLeft == null)
                {
                    GameObject lineL = new GameObject("Reelbound_LaserSightLeft");
                    laserBeamLineLeft = lineL.AddComponent<LineRenderer>();
                    laserBeamLineLeft.positionCount = 2;
                    laserBeamLineLeft.startWidth = 0.010f;
                    laserBeamLineLeft.endWidth = 0.007f;
                    Shader sh = Shader.Find("Sprites/Default");
                    if (sh != null) laserBeamLineLeft.material = new Material(sh);
                    laserBeamLineLeft.startColor = new Color(1f, 0.12f, 0.12f, 0.72f);
                    laserBeamLineLeft.endColor = new Color(1f, 0.12f, 0.12f, 0.45f);
                }
                if (laserDotObjLeft == null)
                {
                    laserDotObjLeft = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    laserDotObjLeft.name = "Reelbound_LaserDotLeft";
                    laserDotObjLeft.transform.localScale = Vector3.one * 0.055f;
                    Collider col = laserDotObjLeft.GetComponent<Collider>();
                    if (col != null) Destroy(col);
                    Renderer rend = laserDotObjLeft.GetComponent<Renderer>();
                    if (rend != null)
                    {
                        Shader sh = Shader.Find("Sprites/Default");
                        if (sh != null) rend.material = new Material(sh);
                        rend.material.color = new Color(1f, 0.15f, 0.15f, 0.95f);
                        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                }

                // Left muzzle tip
                Vector3 startL = dualDeagleLeftRig.Root.transform.TransformPoint(new Vector3(0f, 0.015f, 0.24f));
                // The left ray uses the left rig's forward axis, with the same 220-unit range and
                // player filter as the right ray, folded into one condition.
                Vector3 dirL = dualDeagleLeftRig.Root.transform.forward;
                Vector3 endL = startL + dirL * 220f;
                RaycastHit hitL;
                if (Physics.Raycast(startL, dirL, out hitL, 220f) && hitL.collider != null && hitL.collider.GetComponentInParent<Player>() == null)
                {
                    endL = hitL.point;
                    laserDotObjLeft.transform.position = endL - dirL * 0.02f;
                    if (!laserDotObjLeft.activeSelf) laserDotObjLeft.SetActive(true);
                }
                else
                {
                    if (laserDotObjLeft.activeSelf) laserDotObjLeft.SetActive(false);
                }
                if (!laserBeamLineLeft.gameObject.activeSelf) laserBeamLineLeft.gameObject.SetActive(true);
                laserBeamLineLeft.SetPosition(0, startL);
                laserBeamLineLeft.SetPosition(1, endL);
            }
            else
            {
                // Leaving dual mode hides only the left beam and dot; the right sight keeps
                // running.
                if (laserBeamLineLeft != null && laserBeamLineLeft.gameObject.activeSelf) laserBeamLineLeft.gameObject.SetActive(false);
                if (laserDotObjLeft != null && laserDotObjLeft.activeSelf) laserDotObjLeft.SetActive(false);
            }
        }
        
        private static void UpdateDiamondPickaxeEnchantGlint(CustomWeaponRig rig, bool isEnchanted)
        {
            // Only the first extra glow renderer is treated as the glint; a rig with none is left
            // untouched.
            if (rig == null || rig.ExtraGlowRenderers == null || rig.ExtraGlowRenderers.Count == 0) return;
            var glintRend = rig.ExtraGlowRenderers[0];
            if (glintRend == null) return;
            
            // The enabled flag is written only when it changes.
            if (glintRend.enabled != isEnchanted) glintRend.enabled = isEnchanted;
            
            if (isEnchanted && diamondPickaxeGlintBaseUvs != null && diamondPickaxeGlintAnimUvs != null)
            {
                MeshFilter mf = glintRend.GetComponent<MeshFilter>();
                // The vertex count must equal the base UV count so every vertex gets exactly one
                // shifted UV; otherwise the mesh keeps its current UVs.
                if (mf != null && mf.sharedMesh != null && mf.sharedMesh.vertexCount == diamondPickaxeGlintBaseUvs.Length)
                {
                    // Travel UV coordinates up the surface dynamically across time
                    float offsetU = (Time.unscaledTime * 0.55f) % 1f;
                    // Both offsets stay in 0 to 1 for non-negative time; at 3 seconds U is 1.65
                    // mod 1 = 0.65 and V is 0.96, so U wraps about every 1.82 seconds and V every
                    // 3.125.
                    float offsetV = (Time.unscaledTime * 0.32f) % 1f;
                    for (int i = 0; i < diamondPickaxeGlintBaseUvs.Length; i++)
                    {
                        // The same offset is added to every vertex, so the glint pattern slides
                        // across the surface without stretching.
                        diamondPickaxeGlintAnimUvs[i] = new Vector2(diamondPickaxeGlintBaseUvs[i].x + offsetU, diamondPickaxeGlintBaseUvs[i].y + offsetV);
                    }
                    // Writing to sharedMesh changes the mesh asset itself, so every renderer that
                    // shares it shows the scrolled UVs.
                    mf.sharedMesh.uv = diamondPickaxeGlintAnimUvs;
                }
            }
        }
        /// <summary>
        /// Render textures and preview rigs are cached per gun id and live for the rest of the
        /// session.
        /// </summary>
        private static Dictionary<string, RenderTexture> armoryPreviewRTs = new Dictionary<string, RenderTexture>();
        private static Dictionary<string, CustomWeaponRig> armoryPreviewRigs = new Dictionary<string, CustomWeaponRig>();
        private static Camera armoryPreviewCam = null;
        private static GameObject armoryPreviewRoot = null;
        /// <summary>
        /// Builds the studio, a texture and a scaled rig for the gun on first request, then either
        /// returns the cached texture or draws one frame into it; any exception makes it return
        /// null.
        /// </summary>
        private static Texture GetArmoryGunPreviewTex(string gunId, bool renderNow)
        {
            try
            {
                // 1. Initialize Preview Studio in a distant world coordinate to avoid all collisions,
                // lighting interference, or parent scale distortions in the real world.
                if (armoryPreviewRoot == null)
                {
                    // The studio sits 4500 units below the origin so real scene geometry stays out
                    // of the short camera range.
                    armoryPreviewRoot = new GameObject("Reelbound_ArmoryPreviewStudio");
                    // VOID ZONE: 4500 units below global world floor!
                    armoryPreviewRoot.transform.position = new Vector3(0f, -4500f, 0f);
                    
                    GameObject camObj = new GameObject("PreviewCam");
                    camObj.transform.SetParent(armoryPreviewRoot.transform, false);
                    // The camera sits 2.25 units behind and slightly above the studio origin and
                    // faces it, where each weapon pivot is centred.
                    camObj.transform.localPosition = new Vector3(0f, 0.06f, -2.25f);
                    camObj.transform.LookAt(armoryPreviewRoot.transform.position);
                    
                    armoryPreviewCam = camObj.AddComponent<Camera>();
                    // The camera is disabled so it draws only on the explicit Render call below,
                    // never on its own each frame.
                    armoryPreviewCam.enabled = false; // Render on demand manually
                    armoryPreviewCam.allowMSAA = true;
                    armoryPreviewCam.clearFlags = CameraClearFlags.SolidColor;
                    // Zero alpha makes everything around the weapon transparent in the texture, so
                    // the armory card's own background shows through.
                    armoryPreviewCam.backgroundColor = new Color(0.04f, 0.08f, 0.14f, 0f); // Fully transparent background
                    armoryPreviewCam.fieldOfView = 38f;
                    armoryPreviewCam.nearClipPlane = 0.05f;
                    // A 10-unit far plane limits the view to the studio around the pivot.
                    armoryPreviewCam.farClipPlane = 10f;
                    
                    // Studio point light
                    Light fillLight = camObj.AddComponent<Light>();
                    // The point light is on the camera object, so it lights the weapon from the
                    // viewer's side.
                    fillLight.type = LightType.Point;
                    fillLight.intensity = 1.6f;
                    fillLight.color = Color.white;
                }

                // 2. Create 768x416 RenderTexture per weapon
                if (!armoryPreviewRTs.ContainsKey(gunId) || armoryPreviewRTs[gunId] == null)
                {
                    // 768 by 416 with a 24-bit depth buffer and 4x anti-aliasing; one texture is
                    // made per gun and replaced only if the cached one is null.
                    RenderTexture rt = new RenderTexture(768, 416, 24);
                    rt.antiAliasing = 4;
                    rt.filterMode = FilterMode.Bilinear;
                    rt.Create();
                    armoryPreviewRTs[gunId] = rt;
                }

                // 3. Build isolated model centered at ZERO.
                if (!armoryPreviewRigs.ContainsKey(gunId) || armoryPreviewRigs[gunId] == null || armoryPreviewRigs[gunId].Root == null)
                {
                    // Create a pivot container to guarantee perfect local zero origin
                    GameObject pivotObj = new GameObject("ArmoryPivot_" + gunId);
                    // Each gun gets its own pivot at the studio origin so the rotation below spins
                    // the model about its own centre.
                    pivotObj.transform.SetParent(armoryPreviewRoot.transform, false);
                    pivotObj.transform.localPosition = Vector3.zero;
                    pivotObj.transform.localRotation = Quaternion.identity;

                    // The model is built straight under the pivot; its root's local transform is
                    // reset right after.
                    CustomWeaponRig rig = CustomWeaponModels.BuildModel(gunId, null, pivotObj.transform);
                    
                    if (rig != null && rig.Root != null)
                    {
                        // Reset local transform so the weapon is centered within its own pivot container
                        rig.Root.transform.localPosition = Vector3.zero;
                        rig.Root.transform.localRotation = Quaternion.identity;
                        rig.Root.transform.localScale = Vector3.one;
                        
                        // Auto-measure AABB mesh bounding box and scale to fit the preview frame
                        Renderer[] renderers = rig.Root.GetComponentsInChildren<Renderer>(true);
                        // The seed bounds are discarded as soon as the first non-null renderer is
                        // found; children that are inactive are included too.
                        bool isFirstBound = false;
                        Bounds totalBounds = new Bounds(pivotObj.transform.position, Vector3.zero);
                        
                        for (int ri = 0; ri < renderers.Length; ri++)
                        {
                            if (renderers[ri] == null) continue;
                            if (!isFirstBound)
                            {
                                totalBounds = renderers[ri].bounds;
                                isFirstBound = true;
                            }
                            else
                            {
                                totalBounds.Encapsulate(renderers[ri].bounds);
                            }
                        }

                        // A model with no renderers or near-zero size keeps scale 1 and its built
                        // position.
                        if (isFirstBound && totalBounds.size.magnitude > 0.001f)
                        {
                            // Convert world bounding center to pivot-local coordinates
                            Vector3 localCenter = pivotObj.transform.InverseTransformPoint(totalBounds.center);
                            
                            // Determine scale multiplier so the largest dimension fits the target size
                            float maxDim = Mathf.Max(totalBounds.size.x, Mathf.Max(totalBounds.size.y, totalBounds.size.z));
                            // Long weapons get a slightly larger target size so they fill the
                            // wider frame.
                            float targetDim = (gunId == "rpg" || gunId == "minigun" || gunId == "awp_sniper") ? 1.18f : 1.05f;
                            // Example: a 0.5-unit handgun gets 1.05 / 0.5 = 2.1; a 3-unit rpg gets
                            // 1.18 / 3 ≈ 0.39; a 0.1-unit model is divided by the 0.15 floor to 7
                            // and clamped to 2.5.
                            float targetScale = Mathf.Clamp(targetDim / Mathf.Max(0.15f, maxDim), 0.35f, 2.5f);
                            
                            // The centre was measured at scale 1, so after scaling it lies at
                            // localCenter times the scale, and moving the root by the negative of
                            // that puts the bounds centre on the pivot.
                            rig.Root.transform.localScale = Vector3.one * targetScale;
                            
                            // Offset local position inside pivot to counter the AABB center, placing bounding center at pivot origin
                            rig.Root.transform.localPosition = -localCenter * targetScale;
                        }
                        
                        // From here on the cache treats the pivot as the root, so activation and
                        // rotation act on the centred container, not the model inside it.
                        rig.Root = pivotObj; // Reassign rig root to pivot container for Armory selection highlight/view visibility
                        pivotObj.SetActive(false); // Hide until rendering
                    }
                    // A null result is stored as well, and a gun whose rig is null returns null
                    // whenever a render is requested.
                    armoryPreviewRigs[gunId] = rig;
                }

                // Without renderNow the texture comes back with whatever was last drawn into it,
                // and nothing is drawn for a new gun until a render call.
                if (!renderNow && armoryPreviewRTs.ContainsKey(gunId) && armoryPreviewRTs[gunId] != null)
                {
                    return armoryPreviewRTs[gunId];
                }

                // 4. Render weapon camera perspective for the armory card ONLY on demand
                CustomWeaponRig r = armoryPreviewRigs[gunId];
                // The studio is shared by all guns, so every other cached pivot is switched off
                // and only the requested one is visible during the render.
                if (r != null && r.Root != null && armoryPreviewCam != null)
                {
                    // Deactivate other cached weapons in the Preview environment to avoid overlap
                    foreach (KeyValuePair<string, CustomWeaponRig> kv in armoryPreviewRigs)
                    {
                        if (kv.Value != null && kv.Value.Root != null)
                        {
                            kv.Value.Root.SetActive(kv.Key == gunId);
                        }
                    }
                    
                    // Slow rotation for dynamically animated gallery preview
                    r.Root.transform.localRotation = Quaternion.Euler(10f, Mathf.Repeat(Time.unscaledTime * 55f, 360f), 0f);
                    // At 55 degrees per second of unscaled time the model is at 110 degrees after
                    // 2 seconds, tilted 10 degrees so the top shows.
                    if (gunId == "diamond_pickaxe")
                    {
                        // The diamond pickaxe preview shows the enchant glint only at tier 4 or
                        // higher, matching the in-hand check.
                        UpdateDiamondPickaxeEnchantGlint(r, GetGunTier("diamond_pickaxe") >= 4);
                    }
                    
                    // Render manually into the weapon's texture
                    armoryPreviewCam.targetTexture = armoryPreviewRTs[gunId];
                    armoryPreviewCam.Render();
                    armoryPreviewCam.targetTexture = null;

                    // Turn root off again to hide from world in other states
                    r.Root.SetActive(false);
                    
                    return armoryPreviewRTs[gunId];
                }
            }
            catch
            {
                // fail-safe
            }
            // Reached after a swallowed exception or when the rig or camera is missing.
            return null;
        }}
}

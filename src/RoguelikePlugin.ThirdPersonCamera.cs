using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System;
using System.Linq;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Uniform scale applied to the clone each frame; the measured feet offset is multiplied by
        /// it too, so the scaled model still stands on the floor.
        /// </summary>
        private static float steelHeartVisualScale = 1.35f;

        /// <summary>
        /// Set by ApplyThirdPersonCameraOffset and cleared by RestoreThirdPersonCameraOffset. A
        /// second apply before a restore is ignored, and a restore without an apply does nothing.
        /// </summary>
        private static bool tpAppliedThisRender = false;
        /// <summary>
        /// Camera position captured before the offset. The restore step writes it back, and the
        /// clone sync uses it as a fallback for body and floor height.
        /// </summary>
        private static Vector3 tpSavedCamPos;
        /// <summary>
        /// These four lists are parallel: index i of each saved list holds the original enabled
        /// flag, shadow mode and layer of tpToggledRenderers[i], so they are appended and cleared
        /// together.
        /// </summary>
        private static readonly List<Renderer> tpToggledRenderers = new List<Renderer>();
        private static readonly List<bool> tpSavedEnabled = new List<bool>();
        private static readonly List<UnityEngine.Rendering.ShadowCastingMode> tpSavedShadowModes = new List<UnityEngine.Rendering.ShadowCastingMode>();
        private static readonly List<int> tpSavedLayers = new List<int>();
        /// <summary>
        /// GameObjects that the restore step deactivates again after rendering.
        /// </summary>
        private static readonly List<GameObject> tpActivatedGos = new List<GameObject>();

        private static GameObject tpCharacterCloneRoot = null;
        /// <summary>
        /// Bean state the clone was built with; a mismatch with the current state makes the sync
        /// rebuild it.
        /// </summary>
        private static bool tpCloneWasBean = false;
        /// <summary>
        /// Height to lift the clone's pivot so its lowest renderer bound sits on the floor,
        /// measured at build time at unit scale.
        /// </summary>
        private static float tpCloneFeetOffsetY = 0f;

        /// <summary>
        /// Previous frame's body position, used for finite-difference velocity. tpHasPrevPos is
        /// reset on every rebuild, so the first frame after it reports zero speed rather than a
        /// jump from a stale position.
        /// </summary>
        private static Vector3 tpPrevBodyPos = Vector3.zero;
        private static bool tpHasPrevPos = false;
        /// <summary>
        /// Walk-cycle phase in radians; its sine drives the step bob and the limb swing.
        /// </summary>
        private static float tpWalkPhase = 0f;
        /// <summary>
        /// Exponentially smoothed horizontal speed in units per second, clamped to 0–14.
        /// </summary>
        private static float tpSmoothedSpeed = 0f;

        /// <summary>
        /// Limb transforms found by name on the clone. A limb whose slot stays null is not
        /// animated.
        /// </summary>
        private static Transform tpBoneLeftLeg = null;
        private static Transform tpBoneRightLeg = null;
        private static Transform tpBoneLeftArm = null;
        private static Transform tpBoneRightArm = null;
        /// <summary>
        /// Rest rotations captured when the bones are found. Swing is applied relative to these, so
        /// angles don't build up across frames.
        /// </summary>
        private static Quaternion tpBaseLeftLegRot = Quaternion.identity;
        private static Quaternion tpBaseRightLegRot = Quaternion.identity;
        private static Quaternion tpBaseLeftArmRot = Quaternion.identity;
        private static Quaternion tpBaseRightArmRot = Quaternion.identity;

        private static void SyncThirdPersonCharacterClone(Player pCur, Camera cam, bool forceShow = false)
        {
            // The clone is hidden but kept when the view is off, the player is missing or dead, or
            // the scene is not gameplay, so it can be shown again without a rebuild.
            if ((!debugThirdPersonMode && !forceShow) || pCur == null || IsPlayerDead(pCur) || !IsInGameplayScene())
            {
                if (tpCharacterCloneRoot != null && tpCharacterCloneRoot.activeSelf)
                    tpCharacterCloneRoot.SetActive(false);
                return;
            }
            try
            {
                // Covers static and instance members, public and non-public, because the skin
                // singleton, its flag and its preview fields are all read by reflection.
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
                LocalSkin skinInst = null;
                // First try the LocalSkin singleton through its static _instance field.
                var skinInstField = typeof(LocalSkin).GetField("_instance", flags);
                if (skinInstField != null)
                {
                    skinInst = skinInstField.GetValue(null) as LocalSkin;
                }
                if (skinInst == null)
                {
                    // Otherwise search all loaded LocalSkin objects, preferring one in a valid
                    // scene over prefab assets, and fall back to the first one found.
                    var skins = Resources.FindObjectsOfTypeAll<LocalSkin>();
                    for (int s = 0; s < skins.Length; s++)
                    {
                        if (skins[s] != null && skins[s].gameObject.scene.IsValid())
                        {
                            skinInst = skins[s];
                            break;
                        }
                    }
                    if (skinInst == null && skins.Length > 0) skinInst = skins[0];
                }

                bool isBean = false;
                try
                {
                    // IsBean is read as a static property; if it is missing, throws or is not a
                    // bool, the character is treated as not bean.
                    var isBeanProp = typeof(LocalSkin).GetProperty("IsBean", flags);
                    if (isBeanProp != null)
                    {
                        var iv = isBeanProp.GetValue(null, null);
                        if (iv is bool) isBean = (bool)iv;
                    }
                }
                catch { }

                // A clone built for the other bean state is destroyed, so the block below rebuilds
                // it.
                if (tpCharacterCloneRoot != null && tpCloneWasBean != isBean)
                {
                    UnityEngine.Object.Destroy(tpCharacterCloneRoot);
                    tpCharacterCloneRoot = null;
                }

                if (tpCharacterCloneRoot == null)
                {
                    // The state is recorded before building, so the next frame's comparison
                    // matches even when every source fails and the primitive figure is used.
                    tpCloneWasBean = isBean;
                    GameObject prefabSource = null;
                    if (skinInst != null)
                    {
                        try
                        {
                            // Refresh the skin preview first so the copied preview object shows
                            // the current skin.
                            var updateMethod = typeof(LocalSkin).GetMethod("UpdatePreview", flags);
                            if (updateMethod != null)
                            {
                                updateMethod.Invoke(skinInst, null);
                            }
                        }
                        catch { }

                        var beanGuyField = typeof(LocalSkin).GetField("_beanGuy", flags);
                        var holderField = typeof(LocalSkin).GetField("_previewHolder", flags);
                        GameObject bgGO = beanGuyField != null ? beanGuyField.GetValue(skinInst) as GameObject : null;
                        GameObject hGO = holderField != null ? holderField.GetValue(skinInst) as GameObject : null;

                        // Bean mode uses _beanGuy when present; otherwise the preview holder is
                        // preferred, with _beanGuy as the second choice.
                        prefabSource = isBean && bgGO != null ? bgGO : (hGO ?? bgGO);
                    }

                    if (prefabSource != null)
                    {
                        // The preview object is copied unparented at unit scale, then parts that
                        // would render, light, collide or run logic on their own are stripped.
                        tpCharacterCloneRoot = UnityEngine.Object.Instantiate(prefabSource);
                        tpCharacterCloneRoot.name = "Reelbound_ThirdPersonPlayerClone";
                        tpCharacterCloneRoot.transform.SetParent(null, false);
                        tpCharacterCloneRoot.transform.localScale = Vector3.one;

                        // Cameras are destroyed together with their GameObjects, while lights,
                        // colliders and scripts are removed only as components, so meshes under
                        // them stay.
                        var childCams = tpCharacterCloneRoot.GetComponentsInChildren<Camera>(true);
                        for (int c = 0; c < childCams.Length; c++)
                        {
                            if (childCams[c] != null) UnityEngine.Object.Destroy(childCams[c].gameObject);
                        }
                        var childLights = tpCharacterCloneRoot.GetComponentsInChildren<Light>(true);
                        for (int l = 0; l < childLights.Length; l++)
                        {
                            if (childLights[l] != null) UnityEngine.Object.Destroy(childLights[l]);
                        }
                        var childColliders = tpCharacterCloneRoot.GetComponentsInChildren<Collider>(true);
                        for (int cl = 0; cl < childColliders.Length; cl++)
                        {
                            if (childColliders[cl] != null) UnityEngine.Object.Destroy(childColliders[cl]);
                        }
                        var childScripts = tpCharacterCloneRoot.GetComponentsInChildren<MonoBehaviour>(true);
                        for (int sc = 0; sc < childScripts.Length; sc++)
                        {
                            if (childScripts[sc] != null) UnityEngine.Object.Destroy(childScripts[sc]);
                        }
                    }
                    else
                    {
                        // Second source: a DeadPlayer prefab asset, recognised by not belonging to
                        // a valid scene, dressed in the player's current skin.
                        var allDeadPlayers = Resources.FindObjectsOfTypeAll<DeadPlayer>();
                        DeadPlayer deadPlayerPrefab = null;
                        for (int dp = 0; dp < allDeadPlayers.Length; dp++)
                        {
                            if (allDeadPlayers[dp] != null && !allDeadPlayers[dp].gameObject.scene.IsValid())
                            {
                                deadPlayerPrefab = allDeadPlayers[dp];
                                break;
                            }
                        }

                        if (deadPlayerPrefab != null)
                        {
                            var instDP = UnityEngine.Object.Instantiate(deadPlayerPrefab);
                            tpCharacterCloneRoot = instDP.gameObject;
                            tpCharacterCloneRoot.name = "Reelbound_ThirdPersonCustomSkinClone";
                            tpCharacterCloneRoot.transform.SetParent(null, false);

                            try
                            {
                                if (pCur.Skin != null)
                                {
                                    pCur.Skin.SendSkinToDeadPlayer(instDP);
                                }
                            }
                            catch { }

                            // Rigidbodies are made kinematic without gravity, so the body stays
                            // where it is placed each frame instead of being moved by physics.
                            var rbs = tpCharacterCloneRoot.GetComponentsInChildren<Rigidbody>(true);
                            for (int rb = 0; rb < rbs.Length; rb++)
                            {
                                if (rbs[rb] != null)
                                {
                                    rbs[rb].isKinematic = true;
                                    rbs[rb].useGravity = false;
                                }
                            }
                            var cols = tpCharacterCloneRoot.GetComponentsInChildren<Collider>(true);
                            for (int cl = 0; cl < cols.Length; cl++)
                            {
                                if (cols[cl] != null) UnityEngine.Object.Destroy(cols[cl]);
                            }
                            var scripts = tpCharacterCloneRoot.GetComponentsInChildren<MonoBehaviour>(true);
                            for (int s = 0; s < scripts.Length; s++)
                            {
                                if (scripts[s] != null) UnityEngine.Object.Destroy(scripts[s]);
                            }
                        }
                        else
                        {
                            // Last resort: a capsule torso and a sphere head rising from the
                            // origin to about human height.
                            tpCharacterCloneRoot = new GameObject("Reelbound_ThirdPersonPlayerFallback");
                            var shader = CustomWeaponModels.GetColoredShader();
                            CustomWeaponModels.AddPart("Torso", PrimitiveType.Capsule, tpCharacterCloneRoot.transform, new Vector3(0f, 0.95f, 0f), Vector3.zero, new Vector3(0.46f, 0.52f, 0.34f), new Color(0.2f, 0.48f, 0.78f), shader);
                            CustomWeaponModels.AddPart("Head", PrimitiveType.Sphere, tpCharacterCloneRoot.transform, new Vector3(0f, 1.56f, 0f), Vector3.zero, new Vector3(0.36f, 0.38f, 0.36f), new Color(0.95f, 0.8f, 0.68f), shader);
                        }
                    }

                    // Bone references are reset, so a rebuilt clone never keeps transforms from
                    // the destroyed one.
                    tpBoneLeftLeg = null; tpBoneRightLeg = null; tpBoneLeftArm = null; tpBoneRightArm = null;
                    var tTransforms = tpCharacterCloneRoot.GetComponentsInChildren<Transform>(true);
                    for (int t = 0; t < tTransforms.Length; t++)
                    {
                        if (tTransforms[t] != null)
                        {
                            // Every transform goes to layer 0, which the apply step adds to the
                            // camera's culling mask, and inactive children are switched on.
                            tTransforms[t].gameObject.layer = 0;
                            if (!tTransforms[t].gameObject.activeSelf) tTransforms[t].gameObject.SetActive(true);

                            // Names are compared in lower case by substring. The checks run in
                            // else-if order, the first transform that matches a still-empty slot
                            // fills it, and one transform fills at most one slot.
                            string nameLower = tTransforms[t].name.ToLower();
                            if (tpBoneLeftLeg == null && (nameLower.Contains("leftleg") || nameLower.Contains("leg_l") || nameLower.Contains("leg.l") || nameLower.Contains("thigh_l") || nameLower.Contains("thigh.l") || nameLower == "legl" || (nameLower.Contains("leg") && nameLower.Contains("l"))))
                            {
                                tpBoneLeftLeg = tTransforms[t];
                                tpBaseLeftLegRot = tTransforms[t].localRotation;
                            }
                            else if (tpBoneRightLeg == null && (nameLower.Contains("rightleg") || nameLower.Contains("leg_r") || nameLower.Contains("leg.r") || nameLower.Contains("thigh_r") || nameLower.Contains("thigh.r") || nameLower == "legr" || (nameLower.Contains("leg") && nameLower.Contains("r"))))
                            {
                                tpBoneRightLeg = tTransforms[t];
                                tpBaseRightLegRot = tTransforms[t].localRotation;
                            }
                            else if (tpBoneLeftArm == null && (nameLower.Contains("leftarm") || nameLower.Contains("arm_l") || nameLower.Contains("arm.l") || nameLower.Contains("upperarm_l") || nameLower.Contains("shoulder_l") || (nameLower.Contains("arm") && nameLower.Contains("l"))))
                            {
                                tpBoneLeftArm = tTransforms[t];
                                tpBaseLeftArmRot = tTransforms[t].localRotation;
                            }
                            else if (tpBoneRightArm == null && (nameLower.Contains("rightarm") || nameLower.Contains("arm_r") || nameLower.Contains("arm.r") || nameLower.Contains("upperarm_r") || nameLower.Contains("shoulder_r") || (nameLower.Contains("arm") && nameLower.Contains("r"))))
                            {
                                tpBoneRightArm = tTransforms[t];
                                tpBaseRightArmRot = tTransforms[t].localRotation;
                            }
                        }
                    }

                    // Measuring at the origin with no rotation makes the lowest bound the feet
                    // height relative to the clone's own pivot.
                    tpCharacterCloneRoot.transform.position = Vector3.zero;
                    tpCharacterCloneRoot.transform.rotation = Quaternion.identity;

                    float minFeetY = float.MaxValue;
                    var rs = tpCharacterCloneRoot.GetComponentsInChildren<Renderer>(true);
                    for (int r = 0; r < rs.Length; r++)
                    {
                        if (rs[r] != null)
                        {
                            rs[r].enabled = true;
                            rs[r].gameObject.layer = 0;
                            rs[r].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                            if (rs[r] is SkinnedMeshRenderer sk) sk.updateWhenOffscreen = true;

                            // Renderers with near-zero bounds are skipped, so empty placeholders
                            // don't set the feet height.
                            if (rs[r].bounds.size.sqrMagnitude > 0.0001f)
                            {
                                if (rs[r].bounds.min.y < minFeetY)
                                {
                                    minFeetY = rs[r].bounds.min.y;
                                }
                            }
                        }
                    }
                    // With no usable bounds, minFeetY stays at float.MaxValue and 0.85 is used.
                    // Otherwise a lowest bound at y = -0.9, for example, gives an offset of 0.9,
                    // lifting the pivot 0.9 above the floor before scaling.
                    tpCloneFeetOffsetY = minFeetY < 100f ? -minFeetY : 0.85f;
                    tpHasPrevPos = false;
                }

                if (tpCharacterCloneRoot != null)
                {
                    if (!tpCharacterCloneRoot.activeSelf) tpCharacterCloneRoot.SetActive(true);

                    // The movement root is the body position unless it is missing or within 1 unit
                    // of the world origin; in that case the body goes 1.52 below the saved camera
                    // position.
                    Vector3 diagBaseSource = !(pCur.Movement != null && pCur.Movement.transform.position.sqrMagnitude > 1f)
                        ? (tpSavedCamPos - Vector3.up * 1.52f)
                        : pCur.Movement.transform.position;

                    Vector3 bodyPos = diagBaseSource;
                    // Floor height defaults to 1.52 below the camera. It switches to the bottom of
                    // the movement collider when that collider is taller than 0.3.
                    float floorYBase = tpSavedCamPos.y - 1.52f;

                    try
                    {
                        if (pCur.Movement != null)
                        {
                            Collider pc = pCur.Movement.GetComponent<Collider>() ?? pCur.Movement.GetComponentInChildren<Collider>();
                            if (pc != null)
                            {
                                if (pc.bounds.size.y > 0.3f) floorYBase = pc.bounds.min.y;
                            }
                        }
                    }
                    catch { }

                    bodyPos.y = floorYBase;

                    // Delta time is clamped to 0.001–0.05, so the speed divisions never divide by
                    // zero and a long frame can't produce a huge speed.
                    float dt = Mathf.Clamp(Time.deltaTime, 0.001f, 0.05f);
                    float horizVel = 0f;
                    float vertVel = 0f;
                    Vector3 velVector = Vector3.zero;
                    if (tpHasPrevPos)
                    {
                        // Per-frame displacement: horizontal speed ignores y, and vertical speed
                        // feeds the pitch tilt below.
                        Vector3 posDelta = bodyPos - tpPrevBodyPos;
                        velVector = posDelta;
                        horizVel = new Vector2(posDelta.x, posDelta.z).magnitude / dt;
                        vertVel = posDelta.y / dt;
                    }
                    tpPrevBodyPos = bodyPos;
                    tpHasPrevPos = true;

                    // Frame-rate-independent smoothing. At dt = 0.016 the blend factor is 1 -
                    // e^-0.224 ≈ 0.20, so about a fifth of the gap to the clamped raw speed closes
                    // each frame.
                    tpSmoothedSpeed = Mathf.Lerp(tpSmoothedSpeed, Mathf.Clamp(horizVel, 0f, 14f), 1f - Mathf.Exp(-14f * dt));

                    // Walk weight reaches 1 at 4.2 units/s, and 2.1 gives 0.5. Run weight starts
                    // at 3.5 and reaches 1 at 8, so 5.75 gives 0.5.
                    float walkWeight = Mathf.Clamp01(tpSmoothedSpeed / 4.2f);
                    float runWeight = Mathf.Clamp01((tpSmoothedSpeed - 3.5f) / 4.5f);

                    // While moving, the phase advances at 7.5 + 1.45 × speed radians per second,
                    // for example 13.3 at speed 4.
                    if (walkWeight > 0.05f)
                    {
                        tpWalkPhase += dt * (7.5f + tpSmoothedSpeed * 1.45f);
                    }
                    else
                    {
                        // When nearly still, the phase eases to the nearest multiple of π, where
                        // its sine is zero, so the limbs settle at rest rather than stopping
                        // mid-stride.
                        tpWalkPhase = Mathf.Lerp(tpWalkPhase, Mathf.Round(tpWalkPhase / Mathf.PI) * Mathf.PI, dt * 8f);
                    }

                    // Using |sin| makes the bob peak twice per cycle. Its height reaches 0.028
                    // walking and 0.046 at full run, and a ±0.01 breathing sway grows as walk
                    // weight falls.
                    float stepBob = Mathf.Abs(Mathf.Sin(tpWalkPhase)) * (0.028f + 0.018f * runWeight) * walkWeight;
                    float breathingBob = Mathf.Sin(Time.time * 2.2f) * 0.010f * (1f - walkWeight);
                    float legPhase = Mathf.Sin(tpWalkPhase) * walkWeight;

                    // Facing follows the camera's yaw, or the player transform's yaw when no
                    // camera is given.
                    float currentCamYaw = cam != null ? cam.transform.eulerAngles.y : pCur.transform.eulerAngles.y;

                    Vector3 localVelX = new Vector3(velVector.x / dt, 0f, velVector.z / dt);
                    // Rotating the velocity by minus the yaw expresses it in the facing frame,
                    // with z forward and x sideways.
                    Vector3 localHorizVel = Quaternion.Euler(0f, -currentCamYaw, 0f) * localVelX;

                    float forwardVelNorm = Mathf.Clamp(localHorizVel.z / 7.5f, -1f, 1f);
                    float lateralVelNorm = Mathf.Clamp(localHorizVel.x / 7.5f, -1f, 1f);

                    // Forward speed 7.5 at full run leans the body 11.5 degrees, and vertical
                    // speed adds up to ±8 degrees of pitch. Sideways motion rolls it up to 5.5
                    // degrees, opposite the sign of that motion.
                    float tiltForward = forwardVelNorm * (6.5f + 5.0f * runWeight) + Mathf.Clamp(vertVel * 1.2f, -8f, 8f);
                    float tiltLateral = -lateralVelNorm * 5.5f;

                    // The pivot is lifted by the scaled feet offset so the scaled feet meet the
                    // floor, plus the bob terms.
                    tpCharacterCloneRoot.transform.position = new Vector3(
                        bodyPos.x,
                        floorYBase + tpCloneFeetOffsetY * steelHeartVisualScale + stepBob + breathingBob,
                        bodyPos.z
                    );
                    tpCharacterCloneRoot.transform.rotation = Quaternion.Euler(tiltForward, currentCamYaw, tiltLateral);
                    tpCharacterCloneRoot.transform.localScale = Vector3.one * steelHeartVisualScale;

                    float maxLegSwingAngle = Mathf.Lerp(28f, 46f, runWeight);
                    float maxArmSwingAngle = Mathf.Lerp(22f, 38f, runWeight);

                    // Legs swing in opposite directions about the bone's local x axis, and each
                    // arm swings opposite its same-side leg. Legs reach 28–46 degrees and arms
                    // 22–38 degrees as run weight rises.
                    if (tpBoneLeftLeg != null) tpBoneLeftLeg.localRotation = tpBaseLeftLegRot * Quaternion.Euler(legPhase * maxLegSwingAngle, 0f, 0f);
                    if (tpBoneRightLeg != null) tpBoneRightLeg.localRotation = tpBaseRightLegRot * Quaternion.Euler(-legPhase * maxLegSwingAngle, 0f, 0f);
                    if (tpBoneLeftArm != null) tpBoneLeftArm.localRotation = tpBaseLeftArmRot * Quaternion.Euler(-legPhase * maxArmSwingAngle, 0f, 0f);
                    if (tpBoneRightArm != null) tpBoneRightArm.localRotation = tpBaseRightArmRot * Quaternion.Euler(legPhase * maxArmSwingAngle, 0f, 0f);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs before a camera renders and turns the player camera's view into a chase view for
        /// that render only. It skips other cameras, non-gameplay scenes and a second call before
        /// restore; when third-person mode is off it only hides the clone.
        /// </summary>
        private static void ApplyThirdPersonCameraOffset(Camera cam)
        {
            if (!debugThirdPersonMode)
            {
                if (tpCharacterCloneRoot != null && tpCharacterCloneRoot.activeSelf)
                    tpCharacterCloneRoot.SetActive(false);
                return;
            }
            if (tpAppliedThisRender || cam == null || !IsInGameplayScene()) return;

            try
            {
                Camera playerCam = GetPlayerCamera();
                if (cam != playerCam) return;

                Player pCur = Player.LocalPlayer;
                if (pCur == null) return;

                // The first-person position is saved before the camera moves; the clone sync reads
                // it and the restore step writes it back.
                tpSavedCamPos = cam.transform.position;
                SyncThirdPersonCharacterClone(pCur, cam);

                Vector3 origin = tpSavedCamPos;
                Vector3 desired = -cam.transform.forward;
                float distance = 3.3f;

                // A 0.2-radius sphere cast brings the camera in front of any non-player obstacle,
                // keeping 0.15 clearance and at least 0.85 distance. A hit at 2.0 gives 1.85, and
                // a hit at 0.5 gives 0.85.
                if (Physics.SphereCast(origin, 0.2f, desired, out var hit, distance))
                {
                    if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
                    {
                        distance = Mathf.Max(0.85f, hit.distance - 0.15f);
                    }
                }

                // The camera ends up 3.3 (or less) behind along the view direction and 0.25 up.
                // Layer 0, where the clone lives, is added to the culling mask.
                cam.transform.position = origin + desired * distance + Vector3.up * 0.25f;
                cam.cullingMask |= (1 << 0);

                // Each render starts with empty parallel lists, so the indices line up with this
                // render's saves.
                tpToggledRenderers.Clear();
                tpSavedEnabled.Clear();
                tpSavedShadowModes.Clear();
                tpSavedLayers.Clear();
                tpActivatedGos.Clear();

                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
                HashSet<Renderer> handSet = new HashSet<Renderer>();

                // Only the local hand renderers, read from PlayerSkin's private fields, are
                // hidden. The HashSet keeps a renderer named by both fields from being saved
                // twice.
                PlayerSkin skin = pCur.GetComponentInChildren<PlayerSkin>(true);
                if (skin != null)
                {
                    string[] handFields = { "_localLeftHand", "_localRightHand" };
                    for (int f = 0; f < handFields.Length; f++)
                    {
                        var field = typeof(PlayerSkin).GetField(handFields[f], flags);
                        var r = field != null ? field.GetValue(skin) as Renderer : null;
                        if (r != null) handSet.Add(r);
                    }
                }

                foreach (var rend in handSet)
                {
                    if (rend == null) continue;
                    // The original state is saved before disabling, so the restore puts it back
                    // exactly.
                    tpToggledRenderers.Add(rend);
                    tpSavedEnabled.Add(rend.enabled);
                    tpSavedShadowModes.Add(rend.shadowCastingMode);
                    tpSavedLayers.Add(rend.gameObject.layer);
                    rend.enabled = false;
                }

                // The flag is set only after every step has run. If an exception occurs earlier,
                // it stays false and the restore step does nothing.
                tpAppliedThisRender = true;
            }
            catch { }
        }

        /// <summary>
        /// Undoes ApplyThirdPersonCameraOffset after the render: it restores the camera position
        /// and renderer states, deactivates the listed objects and empties all lists.
        /// </summary>
        private static void RestoreThirdPersonCameraOffset(Camera cam)
        {
            if (!tpAppliedThisRender || cam == null) return;

            try
            {
                cam.transform.position = tpSavedCamPos;
                for (int i = 0; i < tpToggledRenderers.Count; i++)
                {
                    var rend = tpToggledRenderers[i];
                    // Renderers destroyed in the meantime are skipped, and index i still pairs
                    // with the saved lists.
                    if (rend == null) continue;
                    rend.enabled = tpSavedEnabled[i];
                    rend.shadowCastingMode = tpSavedShadowModes[i];
                    rend.gameObject.layer = tpSavedLayers[i];
                }
                for (int g = 0; g < tpActivatedGos.Count; g++)
                {
                    if (tpActivatedGos[g] != null) tpActivatedGos[g].SetActive(false);
                }
                tpToggledRenderers.Clear();
                tpSavedEnabled.Clear();
                tpSavedShadowModes.Clear();
                tpSavedLayers.Clear();
                tpActivatedGos.Clear();
            }
            catch { }
            // The flag is cleared outside the try, so the next render can apply again even if
            // restoring threw.
            tpAppliedThisRender = false;
        }

        /// <summary>
        /// Cached gauge texture plus the step and pulse state it was last drawn with; -1 forces the
        /// first draw.
        /// </summary>
        private static Texture2D scubaLungsCircleTex = null;
        private static int scubaLungsLastStep = -1;
        private static bool scubaLungsLastPulse = false;

        /// <summary>
        /// Returns a 128×128 RGBA texture: a dark disc, a ring filled by pct and a shape drawn in
        /// the middle, tinted red when pulseRed is set. The same texture object is rewritten in
        /// place, so any earlier returned reference shows the new image too.
        /// </summary>
        private static Texture2D GetScubaLungsVitalsCircleTex(float pct, bool pulseRed)
        {
            // pct is quantized to 121 steps only for the cache key (0.5 gives 60). The ring itself
            // uses the exact pct, so changes smaller than a step don't trigger a redraw.
            int step = Mathf.Clamp(Mathf.RoundToInt(pct * 120f), 0, 120);
            if (scubaLungsCircleTex != null && step == scubaLungsLastStep && pulseRed == scubaLungsLastPulse)
                return scubaLungsCircleTex;

            scubaLungsLastStep = step;
            scubaLungsLastPulse = pulseRed;

            int w = 128;
            int h = 128;
            // The texture is created once; later calls only replace its pixels.
            if (scubaLungsCircleTex == null)
            {
                scubaLungsCircleTex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                scubaLungsCircleTex.filterMode = FilterMode.Bilinear;
                scubaLungsCircleTex.wrapMode = TextureWrapMode.Clamp;
            }

            Color32[] pixels = new Color32[w * h];
            // Geometry is in pixels from the center at 64: disc radius 58 and ring band 47–55.5.
            float center = w * 0.5f;
            float outerRadius = 58f;
            float innerRadius = 47f;
            float ringOuterRadius = 55.5f;

            Color filled = pulseRed ? new Color(1f, 0.2f, 0.2f, 0.98f) : new Color(0.96f, 0.97f, 0.99f, 0.96f);
            Color track = new Color(0.16f, 0.2f, 0.26f, 0.55f);
            Color bg = pulseRed ? new Color(0.28f, 0.05f, 0.06f, 0.72f) : new Color(0.08f, 0.12f, 0.18f, 0.68f);
            Color organCol = pulseRed ? new Color(1f, 0.36f, 0.36f, 1f) : new Color(0.97f, 0.98f, 1f, 0.98f);

            for (int y = 0; y < h; y++)
            {
                float dy = y - center;
                for (int x = 0; x < w; x++)
                {
                    float dx = x - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);

                    // Pixels more than 59.2 from the center are fully transparent.
                    if (dist > outerRadius + 1.2f)
                    {
                        pixels[y * w + x] = new Color32(0, 0, 0, 0);
                        continue;
                    }

                    // Background alpha is 1 up to 57.8 and falls to 0 at 58.8, for example 0.5 at
                    // 58.3, which softens the disc edge.
                    float bgAlpha = Mathf.Clamp01((outerRadius + 0.8f) - dist);
                    Color pixelCol = bg;
                    pixelCol.a *= bgAlpha;

                    if (dist >= innerRadius - 1f && dist <= ringOuterRadius + 1f)
                    {
                        // Ring alpha ramps up over the pixel beyond 46 and down over the pixel
                        // before 56.5, softening both ring edges.
                        float ringAlpha = Mathf.Clamp01(Mathf.Min(dist - (innerRadius - 1f), (ringOuterRadius + 1f) - dist));
                        // Atan2(dx, dy) measures from straight up (+y, since texture rows run
                        // bottom to top) toward +x, so the fill runs clockwise from the top. A
                        // pixel directly right of the center gives 0.25 and is filled once pct ≥
                        // 0.25.
                        float angle = Mathf.Atan2(dx, dy);
                        if (angle < 0) angle += Mathf.PI * 2f;
                        float pctVal = angle / (Mathf.PI * 2f);

                        // At or below pct 0.002 the whole ring shows the track colour, so no
                        // pixels near the top angle are filled.
                        Color segmentCol = (pctVal <= pct && pct > 0.002f) ? filled : track;
                        pixelCol = Color.Lerp(pixelCol, segmentCol, ringAlpha);
                    }

                    // The inner shape uses centered coordinates of 32 pixels per unit, with ty
                    // positive upward. It is a vertical stem, two sloping branches near its base
                    // and two mirrored lobes.
                    float tx = dx / 32f;
                    float ty = dy / 32f;

                    bool isOrgan = false;

                    if (Mathf.Abs(tx) <= 0.095f && ty >= 0.12f && ty <= 0.72f)
                        isOrgan = true;

                    float absTx = Mathf.Abs(tx);
                    // The branch band holds pixels within 0.075 of a line that sits 0.06 from
                    // center at ty 0.22 and 0.29 at ty 0.02.
                    if (ty >= 0.02f && ty <= 0.24f && Mathf.Abs(absTx - (0.06f + (0.22f - ty) * 1.15f)) <= 0.075f)
                        isOrgan = true;

                    if (absTx >= 0.14f && absTx <= 0.78f && ty >= -0.64f && ty <= 0.48f)
                    {
                        // gCol runs from 0 at the lobe bottom to 1 at its top. Width wCol is 0.12
                        // at the bottom, 0.40 midway and 0 at the top, the center cCol drifts from
                        // 0.49 to 0.43, and distC is the distance from that center measured in
                        // widths.
                        float gCol = (ty + 0.64f) / 1.12f;
                        float wCol = Mathf.Sin(Mathf.Clamp01(gCol) * Mathf.PI) * 0.34f + (1f - gCol) * 0.12f;
                        float cCol = 0.43f + (1f - gCol) * 0.06f;
                        float distC = Mathf.Abs(absTx - cCol) / Mathf.Max(0.05f, wCol);
                        // The bottom edge is a parabola, lowest at absTx 0.42 (ty -0.58) and
                        // rising toward both sides.
                        float yLimitC = -0.58f + (absTx - 0.42f) * (absTx - 0.42f) * 0.45f;

                        if (distC <= 0.95f && ty >= yLimitC)
                        {
                            // Two thin horizontal gaps at ty 0.10 and -0.16, outside each lobe's
                            // center line, are left unpainted.
                            bool veinC = (Mathf.Abs(ty - 0.10f) < 0.028f || Mathf.Abs(ty + 0.16f) < 0.028f) && absTx > (cCol + 0.04f);
                            if (!veinC) isOrgan = true;
                        }
                    }

                    // Shape pixels blend toward organCol by its alpha: fully when pulsing red
                    // (alpha 1), and at 0.98 otherwise.
                    if (isOrgan) pixelCol = Color.Lerp(pixelCol, organCol, organCol.a);

                    // Channels are rounded and clamped to 0–255 when packed into Color32.
                    pixels[y * w + x] = new Color32(
                        (byte)Mathf.Clamp(Mathf.RoundToInt(pixelCol.r * 255f), 0, 255),
                        (byte)Mathf.Clamp(Mathf.RoundToInt(pixelCol.g * 255f), 0, 255),
                        (byte)Mathf.Clamp(Mathf.RoundToInt(pixelCol.b * 255f), 0, 255),
                        (byte)Mathf.Clamp(Mathf.RoundToInt(pixelCol.a * 255f), 0, 255)
                    );
                }
            }
            // Apply uploads the new pixels to the GPU; without it the texture would keep showing
            // the previous image.
            scubaLungsCircleTex.SetPixels32(pixels);
            scubaLungsCircleTex.Apply();
            return scubaLungsCircleTex;
        }
    }
}

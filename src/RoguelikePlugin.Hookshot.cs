/*
 * Moves the local player and nearby loose objects from a portal to its linked partner, and draws
 * the partner's view on each portal's screen mesh. Velocity is carried through the pair in
 * mirrored form, with minimum exit speeds added on top. Static fields are shared by every portal
 * instance: a cooldown, the portal the player must walk away from, and a short launch hold. One
 * teleport therefore locks the destination portal until the player leaves it. Update handles
 * teleporting. LateUpdate renders the linked portal camera into a render texture and maps it onto
 * the screen with viewport UVs. The hookshot claw builds its visual in Spawn and keeps itself
 * registered as the single active claw; its static helpers raycast from the player camera to find
 * the nearest acceptable surface.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using FishNet.Managing;
using FishNet.Object;
using FishNet;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public partial class PortalSurface : MonoBehaviour
        {
            /// <summary>
            /// Shared by all portals and lowered by every PortalSurface's Update, so a teleport
            /// through any portal blocks player teleports through all of them until it reaches
            /// zero.
            /// </summary>
            private static float globalTeleportCooldown = 0f;
            /// <summary>
            /// Holds the destination portal after a player teleport. That portal skips its own
            /// entry test until the player's chest is more than 2.4 m from its centre, so the
            /// player does not bounce straight back.
            /// </summary>
            private static PortalSurface mustLeavePortal = null;
            /// <summary>
            /// Counts down the launch hold. It is only decremented by the portal stored in
            /// mustLeavePortal, so it drops once per frame no matter how many portals exist.
            /// </summary>
            private static float portalLaunchTimer = 0f;
            /// <summary>
            /// Exit velocity re-applied each frame while portalLaunchTimer is positive.
            /// </summary>
            private static Vector3 portalLaunchVel = Vector3.zero;
            /// <summary>
            /// Keyed by the GameObject instance ID of the moved root, holding the Time.time of its
            /// last teleport. A root is skipped for 0.65 s after each teleport.
            /// </summary>
            private static readonly Dictionary<int, float> entityTeleportCooldowns = new Dictionary<int, float>();
            /// <summary>
            /// Starts at -99 so that it lies well before any Time.time value at startup.
            /// </summary>
            public static float lastPortalShotHitTime = -99f;

            /// <summary>
            /// Records one region of a terrain detail layer: which TerrainData and layer, the base
            /// x and y of the region, and the original values in Orig.
            /// </summary>
            private struct SavedTerrainPatch
            {
                public TerrainData Data;
                public int Layer;
                public int XBase;
                public int YBase;
                public int[,] Orig;
            }
            private readonly List<SavedTerrainPatch> savedDetailPatches = new List<SavedTerrainPatch>();
            private readonly List<Renderer> hiddenFoliageRends = new List<Renderer>();

            /// <summary>
            /// Runs once per frame per portal. It drains the shared cooldown, then, only when a
            /// partner exists, tests the local player for entry, and finally sweeps nearby
            /// non-player objects.
            /// </summary>
            private void Update()
            {
                // This runs before the LinkedPortal check, so unlinked portals still drain the
                // cooldown.
                if (globalTeleportCooldown > 0f)
                {
                    globalTeleportCooldown -= Time.deltaTime;
                }

                // Bypass: If no linked portal in the pair is currently loaded in the scene, this portal's logic is disabled
                if (LinkedPortal == null)
                {
                    return;
                }

                // Player handling below runs only when a local player exists. The entity sweep
                // further down runs regardless.
                Player lp = Player.LocalPlayer;
                if (lp != null)
                {
                    // Local player velocity hold after portal transitions
                    Rigidbody lrb = null;
                    // Looks for the player's Rigidbody in three places: the non-public "_rig"
                    // field through reflection, then a child of Movement, then a child of the
                    // player. Any exception leaves lrb null, and every later use checks for null.
                    try {
                        if (lp.Movement != null) {
                            FieldInfo fi = typeof(PlayerMovement).GetField("_rig", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            if (fi != null) {
                                lrb = fi.GetValue(lp.Movement) as Rigidbody;
                            }
                            if (lrb == null) {
                                lrb = lp.Movement.GetComponentInChildren<Rigidbody>();
                            }
                        }
                        if (lrb == null) {
                            lrb = lp.GetComponentInChildren<Rigidbody>();
                        }
                    } catch {}

                    // The launch hold runs on the destination portal only. It keeps the player
                    // moving along the launch path for 0.18 s after a teleport.
                    if (portalLaunchTimer > 0f && mustLeavePortal == this) {
                        portalLaunchTimer -= Time.deltaTime;
                        if (lrb != null) {
                            Vector3 cv = lrb.velocity;
                            // Horizontal velocity is forced to the launch value, while upward
                            // speed can only rise. Example: launch (3,6,0) and current (1,2,0)
                            // give (3,6,0); a current of (1,9,0) gives (3,9,0).
                            lrb.velocity = new Vector3(portalLaunchVel.x, Mathf.Max(cv.y, portalLaunchVel.y), portalLaunchVel.z);
                        }
                    }

                    // Prefers Movement.CurFeetWorldPos. A value within about 0.03 m of the world
                    // origin (sqrMagnitude 0.001) counts as unset and falls back to the rigidbody
                    // position, then to the transform.
                    Vector3 feetPos = (lp.Movement != null && lp.Movement.CurFeetWorldPos.sqrMagnitude > 0.001f) ? lp.Movement.CurFeetWorldPos : (lrb != null ? lrb.position : lp.transform.position);
                    // The chest point is taken 0.9 m above the feet and is used both for the
                    // leave-distance test and the entry test.
                    Vector3 chestPos = feetPos + Vector3.up * 0.9f;

                    // Clears the lock once the chest is more than 2.4 m from this portal's centre,
                    // so walking back in works again.
                    if (mustLeavePortal == this && Vector3.Distance(chestPos, transform.position) > 2.4f) {
                        mustLeavePortal = null;
                    }

                    // Entry needs the shared cooldown to be spent and this portal not to be the
                    // one the player must first leave.
                    if (globalTeleportCooldown <= 0f && mustLeavePortal != this)
                    {
                        // A "standing" portal here is one whose forward axis is mostly vertical
                        // (|y| > 0.65), meaning it lies on a floor or ceiling.
                        bool isPortalStanding = Mathf.Abs(transform.forward.y) > 0.65f;
                        // On a floor or ceiling portal the player crosses it feet first, so the
                        // test point is 0.35 m above the feet instead of the chest.
                        Vector3 checkPos = isPortalStanding ? (feetPos + Vector3.up * 0.35f) : chestPos;
                        Vector3 localChest = transform.InverseTransformPoint(checkPos);

                        float nx = localChest.x / 0.66f;
                        float ny = localChest.y / 1.06f;
                        float dist2d = nx * nx + ny * ny;

                        // Entry is an ellipse test in the portal's local plane, with half-width
                        // 0.66 and half-height 1.06, within 0.65 of the surface. Example: local
                        // (0.33, 0.53, 0.2) gives 0.25 + 0.25 = 0.5 and teleports; (0.6, 0.9)
                        // gives about 1.55 and does not.
                        if (Mathf.Abs(localChest.z) < 0.65f && dist2d <= 1.0f)
                        {
                            // Successful Teleport! Lock instant return until player walks away
                            globalTeleportCooldown = 0.85f;
                            // Locking the destination, not this portal, is what stops the player
                            // being sent straight back on arrival.
                            mustLeavePortal = LinkedPortal;
                            // Same "mostly vertical forward" rule as isPortalStanding, applied to
                            // the destination.
                            bool destStanding = Mathf.Abs(LinkedPortal.transform.forward.y) > 0.65f;

                            // Finds a horizontal exit direction. For floor or ceiling destinations
                            // it uses the flattened up axis, and falls back to world forward when
                            // that is also near zero.
                            Vector3 exitNormal = new Vector3(LinkedPortal.transform.forward.x, 0f, LinkedPortal.transform.forward.z);
                            if (destStanding || exitNormal.sqrMagnitude < 0.01f) {
                                Vector3 upTangent = new Vector3(LinkedPortal.transform.up.x, 0f, LinkedPortal.transform.up.z);
                                exitNormal = upTangent.sqrMagnitude > 0.01f ? upTangent.normalized : Vector3.forward;
                            } else {
                                exitNormal.Normalize();
                            }
                            // Separated outward gap offsets (1.45m normal) preventing immediate portal recentering locks & wall clips
                            Vector3 offsetBasis = destStanding ?
                                (LinkedPortal.transform.forward * 1.45f + exitNormal * 1.05f + Vector3.up * 0.35f) : 
                                (LinkedPortal.transform.forward * 2.15f + Vector3.up * 0.45f);
                            // A wall destination puts the chest 2.15 m out and 0.45 m up. A flat
                            // destination adds 1.45 m along its normal, 1.05 m sideways along
                            // exitNormal and 0.35 m up. Example: a wall portal at (0,1,0) facing
                            // +x gives a chest at (2.15,1.45,0) and feet at (2.15,0.55,0).
                            Vector3 landingChestPos = LinkedPortal.transform.position + offsetBasis;
                            Vector3 landingFeetPos = landingChestPos - Vector3.up * 0.9f;

                            Vector3 incomingVelocity = lrb != null ? lrb.velocity : Vector3.zero;
                            float velocityMag = incomingVelocity.magnitude;
                            // The velocity is expressed in the source's local space, negated on x
                            // and z (a 180° turn about local y), then rebuilt in the destination's
                            // space. Example: local (0,0,-5) going into the source becomes
                            // (0,0,5), so the player leaves the destination face at 5 m/s.
                            Vector3 localVel = transform.InverseTransformDirection(incomingVelocity);
                            Vector3 mirroredVel = new Vector3(-localVel.x, localVel.y, -localVel.z);
                            Vector3 exitVel = LinkedPortal.transform.TransformDirection(mirroredVel);

                            // For floor or ceiling exits the mirrored velocity is replaced. The
                            // player gets a horizontal push of max(0.75 × speed, 7.5) plus 7.8 up.
                            // Example: entering at 12 m/s gives 9 m/s sideways.
                            if (destStanding) {
                                float carryOut = Mathf.Max(velocityMag * 0.75f, 7.5f);
                                exitVel = exitNormal * carryOut + Vector3.up * 7.8f;
                            } else {
                                // Preserve forward speed exiting through the portal face
                                float minOutSpeed = Mathf.Max(velocityMag, 9.0f);
                                // The outward component is raised to at least max(entry speed, 9)
                                // by adding only the shortfall along the destination's forward
                                // axis. Example: 4 m/s straight in becomes 4 + 5 = 9 m/s out. The
                                // vertical part is then lifted to at least 5.8.
                                float currOut = Vector3.Dot(exitVel, LinkedPortal.transform.forward);
                                if (currOut < minOutSpeed) {
                                    exitVel += LinkedPortal.transform.forward * (minOutSpeed - currOut);
                                }
                                if (exitVel.y < 5.8f) exitVel.y = 5.8f;
                            }

                            // Teleport via PlayerMovement.Teleport, or move the rigidbody directly when there is no movement component
                            if (lp.Movement != null) {
                                // Teleport receives the feet position. A thrown exception is
                                // swallowed, and the velocity and camera steps still run.
                                try {
                                    lp.Movement.Teleport(landingFeetPos, true);
                                } catch {}
                            } else if (lrb != null) {
                                lrb.position = landingFeetPos;
                            }

                            // Sets the exit velocity at once and stores it for the destination
                            // portal's 0.18 s hold. Without a rigidbody no launch happens.
                            if (lrb != null) {
                                lrb.velocity = exitVel;
                                PortalSurface.portalLaunchVel = exitVel;
                                PortalSurface.portalLaunchTimer = 0.18f;
                            }

                            // Pushes the new transforms into the physics scene, so queries later
                            // this frame see the player at the destination.
                            Physics.SyncTransforms();

                            // Heading sync: bend view direction to reflect horizontal normal change (3D space heading compensation)
                            try {
                                Camera pcam = RoguelikePlugin.GetPlayerCamera();
                                if (pcam != null) {
                                    // Uses the same source-to-destination rotation as the portal
                                    // camera in LateUpdate. With two portals of equal rotation it
                                    // is a plain 180° yaw, so the player turns round exactly as
                                    // their path does. Yaw comes from atan2(x, z) of the turned
                                    // forward vector.
                                    Quaternion headingRot = LinkedPortal.transform.rotation * Quaternion.Euler(0f, 180f, 0f) * Quaternion.Inverse(transform.rotation);
                                    Vector3 rotatedFwd = headingRot * pcam.transform.forward;
                                    float destYaw = Mathf.Atan2(rotatedFwd.x, rotatedFwd.z) * Mathf.Rad2Deg;

                                    PlayerCamera pc = lp.GetComponentInChildren<PlayerCamera>();
                                    if (pc != null) {
                                        // Only the y (yaw) entry of the camera's non-public "_rot"
                                        // vector is overwritten, so pitch is kept. If the field is
                                        // missing or is not a Vector3, the heading is left
                                        // unchanged.
                                        FieldInfo frot = typeof(PlayerCamera).GetField("_rot", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                        if (frot != null && frot.GetValue(pc) is Vector3) {
                                            Vector3 currRot = (Vector3)frot.GetValue(pc);
                                            currRot.y = destYaw; // Store absolute world-space yaw
                                            frot.SetValue(pc, currRot);
                                        }
                                    }
                                }
                            } catch {}

                            // Plays the portal clip at 0.78 volume once per player teleport.
                            RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetPortalShotClip(), 0.78f);
                        }
                    }
                }

                // 2. Non-Player Entities & Items (teleported OUTWARD, forced front and away from portal interior volume)
                try
                {
                    // Sweeps all layers, triggers included, within 1.55 m of the portal centre.
                    float now = Time.time;
                    Collider[] hits = Physics.OverlapSphere(transform.position, 1.55f, ~0, QueryTriggerInteraction.Collide);
                    foreach (Collider hit in hits)
                    {
                        // Players are handled above. Portals, boats and cobblestone blocks are
                        // never moved by this sweep.
                        if (hit == null) continue;
                        if (hit.GetComponentInParent<Player>() != null) continue;
                        if (hit.GetComponentInParent<PortalSurface>() != null) continue;
                        if (hit.GetComponentInParent<Boat>() != null) continue;
                        if (hit.GetComponentInParent<CobblestoneTempBlock>() != null) continue;

                        // Picks the transform to move in priority order: creature, crew member,
                        // item, meteor loot, then the object holding a non-kinematic rigidbody.
                        // Colliders matching none of these are ignored.
                        Transform rootTr = null;
                        Creature cr = hit.GetComponentInParent<Creature>();
                        if (cr != null) rootTr = cr.transform;
                        if (rootTr == null) {
                            PirateCrewMember pcm = hit.GetComponentInParent<PirateCrewMember>();
                            if (pcm != null) rootTr = pcm.transform;
                        }
                        if (rootTr == null) {
                            Item it = hit.GetComponentInParent<Item>();
                            if (it != null) rootTr = it.transform;
                        }
                        if (rootTr == null) {
                            MeteorLootItem ml = hit.GetComponentInParent<MeteorLootItem>();
                            if (ml != null) rootTr = ml.transform;
                        }
                        if (rootTr == null && hit.attachedRigidbody != null && !hit.attachedRigidbody.isKinematic) {
                            rootTr = hit.attachedRigidbody.transform;
                        }
                        if (rootTr == null) continue;

                        int id = rootTr.gameObject.GetInstanceID();
                        float lastT = 0f;
                        // The cooldown is written before moving, so other colliders of the same
                        // root met later in this sweep are skipped too.
                        if (entityTeleportCooldowns.TryGetValue(id, out lastT) && now < lastT + 0.65f) continue;

                        // Only teleport objects whose center is actually ENTERING portal volume
                        Vector3 parentCenter = hit.bounds.center;
                        // Uses the hit collider's bounds centre and a slightly larger ellipse
                        // (0.68 by 1.08, depth 0.6) than the player test.
                        Vector3 parentLocal = transform.InverseTransformPoint(parentCenter);
                        float pnx = parentLocal.x / 0.68f;
                        float pny = parentLocal.y / 1.08f;
                        float pdist2d = pnx * pnx + pny * pny;

                        if (Mathf.Abs(parentLocal.z) > 0.6f || pdist2d > 1.0f) continue;

                        entityTeleportCooldowns[id] = now;
                        // Objects exit 1.45 m along the destination normal, plus 0.25 m up only
                        // when that normal points upward (signed y > 0.65).
                        Vector3 exitBasis = LinkedPortal.transform.forward * 1.45f;
                        if (LinkedPortal.transform.forward.y > 0.65f) {
                            exitBasis += Vector3.up * 0.25f;
                        }

                        Vector3 rootRelPos = rootTr.position - parentCenter;
                        // Keeps the root's offset from the collider centre, so the centre, not the
                        // pivot, lands at the exit point. Example: a pivot 0.3 m below the centre
                        // ends up 0.3 m below the exit point.
                        rootTr.position = LinkedPortal.transform.position + exitBasis + rootRelPos;

                        Rigidbody rb = rootTr.GetComponent<Rigidbody>();
                        // Only a rigidbody on the root itself is re-aimed. Kinematic bodies keep
                        // their velocity.
                        if (rb != null && !rb.isKinematic) {
                            Vector3 localVel = transform.InverseTransformDirection(rb.velocity);
                            Vector3 mirVel = new Vector3(-localVel.x, localVel.y, -localVel.z);
                            Vector3 destVel = LinkedPortal.transform.TransformDirection(mirVel);
                            float currOut = Vector3.Dot(destVel, LinkedPortal.transform.forward);
                            // The minimum outward speed is 7.5 for upward-facing exits and 4.5
                            // otherwise; only the shortfall is added.
                            float minOut = LinkedPortal.transform.forward.y > 0.5f ? 7.5f : 4.5f;
                            if (currOut < minOut) {
                                destVel += LinkedPortal.transform.forward * (minOut - currOut);
                            }
                            rb.velocity = destVel;
                        }

                        // The clip plays at 0.55 volume for each object moved.
                        RoguelikePlugin.ProceduralGunAudio.PlayOneShot(RoguelikePlugin.ProceduralGunAudio.GetPortalShotClip(), 0.55f);
                    }
                } catch {}
            }
            /// <summary>
            /// Renders what the linked portal sees from the mirrored player viewpoint into this
            /// portal's texture, then lays it on the screen mesh with viewport UVs.
            /// </summary>
            private void LateUpdate()
            {
                // Needs the screen material and renderer before doing anything.
                if (screenMat == null || screenRend == null) return;
                Camera mainCam = RoguelikePlugin.GetPlayerCamera();

                // Fallback texture if unlinked or camera missing
                if (LinkedPortal == null || portalCam == null || mainCam == null || Vector3.Distance(mainCam.transform.position, transform.position) > 85f)
                {
                    // With no partner, no portal camera, no player camera, or a viewer more than
                    // 85 m away, the screen shows a flat orange or blue colour at 0.82 alpha
                    // instead of a render.
                    if (screenMat.mainTexture != null) screenMat.mainTexture = null;
                    Color fb = IsOrange ? new Color(1f, 0.48f, 0.06f, 0.82f) : new Color(0.12f, 0.68f, 1f, 0.82f);
                    screenMat.color = fb;
                    if (screenMat.HasProperty("_BaseColor")) screenMat.SetColor("_BaseColor", fb);
                    if (screenMesh != null && screenBaseVerts != null)
                    {
                        // Planar UVs for a mesh spanning ±0.72 by ±1.12. Example: vertex (0.72,
                        // -1.12) maps to (1, 0).
                        for (int i = 0; i < screenBaseVerts.Length; i++)
                            screenUvs[i] = new Vector2(0.5f + screenBaseVerts[i].x / 1.44f, 0.5f + screenBaseVerts[i].y / 2.24f);
                        screenMesh.uv = screenUvs;
                    }
                    return;
                }

                // Per-frame aspect-corrected RT with a fixed height of 512
                int targetRtW = Mathf.Clamp(Mathf.RoundToInt(512f * mainCam.aspect), 256, 1024);
                int targetRtH = 512;
                // The texture is 512 high, and its width follows the camera aspect, clamped to
                // 256–1024. Example: 16:9 gives 910. It is rebuilt only when that size changes,
                // and the old texture is released and destroyed first.
                if (portalRT == null || rtW != targetRtW || rtH != targetRtH)
                {
                    if (portalRT != null) { portalRT.Release(); Destroy(portalRT); }
                    portalRT = new RenderTexture(targetRtW, targetRtH, 24);
                    portalRT.filterMode = FilterMode.Bilinear;
                    portalRT.Create();
                    rtW = targetRtW;
                    rtH = targetRtH;
                }

                // Relative decentering (window into world space X=0, Y=0 local window axes)
                Vector3 relPos = transform.InverseTransformPoint(mainCam.transform.position);
                // The viewer's position relative to this portal is turned 180° about local y and
                // placed at the partner. A viewer in front of this portal therefore puts the
                // camera behind the partner, looking through it.
                Vector3 mirroredRelPos = new Vector3(-relPos.x, relPos.y, -relPos.z);
                portalCam.transform.position = LinkedPortal.transform.TransformPoint(mirroredRelPos);
                // 3D decentering: transform camera rotation from local orientation space into destination local orientation space
                // P = M_dest * R * inv(M_src) * C, with R = Diag(-1, 1, -1)
                Quaternion relRot = Quaternion.Inverse(transform.rotation) * mainCam.transform.rotation;
                // Applies the same turn to the rotation: destination rotation × 180° yaw × the
                // viewer's rotation relative to the source.
                portalCam.transform.rotation = LinkedPortal.transform.rotation * Quaternion.Euler(0f, 180f, 0f) * relRot;

                // Matching FOV and aspect is what lets the viewport UVs below line up pixels with
                // the main view.
                portalCam.fieldOfView = mainCam.fieldOfView;
                portalCam.aspect = mainCam.aspect;
                portalCam.cullingMask = mainCam.cullingMask;
                portalCam.clearFlags = mainCam.clearFlags;
                portalCam.backgroundColor = mainCam.backgroundColor;
                portalCam.farClipPlane = mainCam.farClipPlane;

                // Depth-adaptive near clip plane at the destination portal surface
                float destDist = Vector3.Dot(LinkedPortal.transform.position - portalCam.transform.position, LinkedPortal.transform.forward);
                // Moves the near plane to 92% of the camera's distance to the partner's plane, so
                // scenery behind the partner is clipped out. Example: 3 m gives 2.76. At 0.15 m or
                // less it stays at 0.05.
                portalCam.nearClipPlane = destDist > 0.15f ? Mathf.Max(0.05f, destDist * 0.92f) : 0.05f;

                // Temporarily hide the destination portal surface during render (prevents lens feedback loops)
                bool destHidden = (LinkedPortal.screenRend != null) && LinkedPortal.screenRend.enabled;
                // Stores the partner screen's enabled state and disables it for the render. The
                // state is restored afterwards instead of being forced on.
                if (LinkedPortal.screenRend != null) LinkedPortal.screenRend.enabled = false;

                // Get / create 3rd person clone for rendering inside portal frames
                Player lp = Player.LocalPlayer;
                // Records whether the third-person clone was active before syncing it. It is
                // switched off afterwards only if it was off before and debugThirdPersonMode is
                // off.
                bool wasTpActive = RoguelikePlugin.tpCharacterCloneRoot != null && RoguelikePlugin.tpCharacterCloneRoot.activeSelf;
                if (lp != null)
                {
                    RoguelikePlugin.SyncThirdPersonCharacterClone(lp, mainCam, true);
                }

                // Suppress live first-person weapon overlays so portal & reflection scenes only see the high-poly identical 3rd-person clone
                bool shHidden = (RoguelikePlugin.standaloneRig != null && RoguelikePlugin.standaloneRig.Root != null && RoguelikePlugin.standaloneRig.Root.activeSelf);
                // Hides only the weapon rigs that were active, and only those are reactivated
                // after rendering.
                bool dhHidden = (RoguelikePlugin.dualDeagleLeftRig != null && RoguelikePlugin.dualDeagleLeftRig.Root != null && RoguelikePlugin.dualDeagleLeftRig.Root.activeSelf);
                if (shHidden) RoguelikePlugin.standaloneRig.Root.SetActive(false);
                if (dhHidden) RoguelikePlugin.dualDeagleLeftRig.Root.SetActive(false);

                // Sets bit 0 of the copied culling mask.
                portalCam.cullingMask |= (1 << 0); // Ensure Default layer rendering for clone
                portalCam.targetTexture = portalRT;
                // A manual render into portalRT. The target is cleared afterwards so the camera
                // does not keep drawing into it.
                portalCam.Render();
                portalCam.targetTexture = null;

                if (shHidden && RoguelikePlugin.standaloneRig != null && RoguelikePlugin.standaloneRig.Root != null)
                    RoguelikePlugin.standaloneRig.Root.SetActive(true);
                if (dhHidden && RoguelikePlugin.dualDeagleLeftRig != null && RoguelikePlugin.dualDeagleLeftRig.Root != null)
                    RoguelikePlugin.dualDeagleLeftRig.Root.SetActive(true);

                // Restore tp clone state
                if (!debugThirdPersonMode && !wasTpActive && RoguelikePlugin.tpCharacterCloneRoot != null && RoguelikePlugin.tpCharacterCloneRoot.activeSelf)
                {
                    // Undoes the activation from SyncThirdPersonCharacterClone for this render
                    // when the clone was off beforehand.
                    RoguelikePlugin.tpCharacterCloneRoot.SetActive(false);
                }

                if (LinkedPortal.screenRend != null) LinkedPortal.screenRend.enabled = destHidden;

                // The texture and white tint go to both the legacy properties and
                // _BaseMap/_BaseColor when the shader has them.
                screenMat.mainTexture = portalRT;
                screenMat.color = Color.white;
                if (screenMat.HasProperty("_BaseMap")) screenMat.SetTexture("_BaseMap", portalRT);
                if (screenMat.HasProperty("_BaseColor")) screenMat.SetColor("_BaseColor", Color.white);

                // Viewport remapping
                if (screenMesh != null && screenBaseVerts != null)
                {
                    // Each screen vertex takes its main-camera viewport position as its UV. The
                    // texture was rendered with the same FOV and aspect, so each point shows the
                    // pixel behind it. Example: a vertex at the centre of the view gets (0.5,
                    // 0.5).
                    Transform srcT = screenRend.transform;
                    for (int i = 0; i < screenBaseVerts.Length; i++)
                    {
                        Vector3 worldV = srcT.TransformPoint(screenBaseVerts[i]);
                        Vector3 camLocal = mainCam.transform.InverseTransformPoint(worldV);
                        // Depth is clamped to 0.05 so vertices behind or beside the camera do not
                        // project mirrored.
                        if (camLocal.z < 0.05f) camLocal.z = 0.05f;
                        Vector3 cp = mainCam.WorldToViewportPoint(mainCam.transform.TransformPoint(camLocal));
                        screenUvs[i] = new Vector2(cp.x, cp.y);
                    }
                    screenMesh.uv = screenUvs;
                }
            }
        }
        public partial class HookshotClawProjectile : MonoBehaviour
        {
            /// <summary>
            /// Set from the normalized spawn direction.
            /// </summary>
            public Vector3 Dir;
            /// <summary>
            /// The origin passed to Spawn.
            /// </summary>
            private Vector3 startPos;
            private LineRenderer chainLr;
            private bool returning;
            private bool latchedPulling;
            private Transform yankedTarget;
            private Rigidbody yankedRb;

            /// <summary>
            /// Finds the player Rigidbody in the same order as PortalSurface.Update: reflected
            /// "_rig", then children of Movement, then children of the player. It returns null on
            /// failure.
            /// </summary>
            private static Rigidbody GetLocalPlayerRig(Player lp) {
                if (lp == null) {
                    return null;
                }
                Rigidbody lrb = null;
                try {
                    if (lp.Movement != null) {
                        FieldInfo fi = typeof(PlayerMovement).GetField("_rig", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (fi != null) {
                            lrb = fi.GetValue(lp.Movement) as Rigidbody;
                        }
                        if (lrb == null) {
                            lrb = lp.Movement.GetComponentInChildren<Rigidbody>();
                        }
                    }
                    if (lrb == null) {
                        lrb = lp.GetComponentInChildren<Rigidbody>();
                    }
                } catch {}
                return lrb;
            }

            /// <summary>Muzzle-relative origin for the live hookshot claw and chain.</summary>
            private static Vector3 GetChainAnchorPos(Player lp)
            {
                // The muzzle of the active standalone rig is used when present. Otherwise a point
                // 0.22 m right, 0.16 m down and 0.55 m ahead of the camera, and lastly 1.25 m
                // above the rigidbody or the player transform.
                if (standaloneRig != null && standaloneRig.MuzzleFlash != null &&
                    standaloneRig.Root != null && standaloneRig.Root.activeInHierarchy)
                {
                    return standaloneRig.MuzzleFlash.position;
                }
                Camera cam = GetPlayerCamera();
                if (cam != null)
                {
                    return cam.transform.position
                        + cam.transform.right * 0.22f
                        - cam.transform.up * 0.16f
                        + cam.transform.forward * 0.55f;
                }
                Rigidbody lrb = GetLocalPlayerRig(lp);
                return (lrb != null ? lrb.position : lp.transform.position) + Vector3.up * 1.25f;
            }

            /// <summary>
            /// Keeps a single claw: any existing one is destroyed before the new one is built and
            /// registered.
            /// </summary>
            public static void Spawn(Vector3 origin, Vector3 dir) {
                if (activeHookshotClaw != null) {
                    UnityEngine.Object.Destroy(activeHookshotClaw.gameObject);
                }
                GameObject go = new GameObject("Reelbound_HookshotClaw");
                go.transform.position = origin;
                go.transform.rotation = Quaternion.LookRotation(dir.normalized);

                Color steelCol = new Color(0.84f, 0.86f, 0.90f);
                Color headCol = new Color(0.20f, 0.21f, 0.25f);
                Shader coloredShader = CustomWeaponModels.GetColoredShader();
                // Attaches the spear-head part at the claw root, with the steel colour and uniform
                // 1.45 scale.
                CustomWeaponModels.AddHpPart(
                    "HS_ProjSpear",
                    "hookshot_spearhead_hp",
                    go.transform,
                    Vector3.zero,
                    Vector3.zero,
                    UnityEngine.Vector3.one * 1.45f, steelCol, null, 0.82f, 0.75f, coloredShader);

                GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // Removes the sphere's collider so the head does not block physics queries.
                UnityEngine.Object.Destroy(sphere.GetComponent<Collider>());
                sphere.transform.SetParent(go.transform, false);
                sphere.transform.localPosition = new Vector3(0f, 0f, -0.02f);
                sphere.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                sphere.transform.localScale = new Vector3(0.05f, 0.04f, 0.05f);
                Renderer rendSph = sphere.GetComponent<Renderer>();
                if (rendSph != null && coloredShader != null)
                {
                    // Each claw gets its own material instance holding the dark head colour.
                    rendSph.material = new Material(coloredShader);
                    rendSph.material.color = headCol;
                }

                // A two-point line for the chain. If "Sprites/Default" is not found it falls back
                // to the coloured shader.
                LineRenderer lr = go.AddComponent<LineRenderer>();
                lr.positionCount = 2;
                lr.startWidth = 0.042f;
                lr.endWidth = 0.042f;
                lr.material = new Material(Shader.Find("Sprites/Default") ?? coloredShader);
                lr.startColor = new Color(0.76f, 0.80f, 0.86f);
                lr.endColor = new Color(0.76f, 0.80f, 0.86f);
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                HookshotClawProjectile proj = go.AddComponent<HookshotClawProjectile>();
                proj.Dir = dir.normalized;
                proj.startPos = origin;
                proj.chainLr = lr;

                // Registration comes last, after the component has been fully set up.
                activeHookshotClaw = proj;
            }

            /// <summary>
            /// Destroy is deferred to the end of the frame, so an old claw replaced in Spawn runs
            /// this after the new one is registered. The identity check keeps the new reference.
            /// </summary>
            private void OnDestroy()
            {
                if (activeHookshotClaw == this) {
                    activeHookshotClaw = null;
                }
            }

            /// <summary>
            /// Rejects null, player and portal colliders. Solid colliders are accepted. Trigger
            /// colliders pass only if they belong to a creature, crew member or leviathan target,
            /// or carry one of the two seagull names. The out values are filled either way.
            /// </summary>
            private static bool IsValidHookshotCollider(Collider col, out Creature cr, out PirateCrewMember pcm, out LeviathanBossTarget lev, out bool isGull) {
                cr = null;
                pcm = null;
                lev = null;
                isGull = false;
                if (col == null) {
                    return false;
                }
                if (col.GetComponentInParent<Player>() != null) {
                    return false;
                }
                if (col.GetComponentInParent<PortalSurface>() != null) {
                    return false;
                }
                cr = col.GetComponentInParent<Creature>();
                pcm = col.GetComponentInParent<PirateCrewMember>();
                lev = col.GetComponentInParent<LeviathanBossTarget>();
                isGull = col.gameObject.name.StartsWith("Reelbound_SwarmSeagull") || col.gameObject.name == "Reelbound_RainbowSeagull";
                if (col.isTrigger && cr == null && pcm == null && lev == null && !isGull) {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// RaycastAll gives hits in no set order, so they are sorted by distance and the
            /// nearest valid one is returned, within 48 m. Example: a plain trigger at 5 m and a
            /// wall at 10 m give the wall's point.
            /// </summary>
            public static bool TryGetAimHitPoint(out Vector3 hitPoint) {
                hitPoint = Vector3.zero;
                Camera cam = GetPlayerCamera();
                if (cam == null) {
                    return false;
                }
                RaycastHit[] hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, 48f, ~0, QueryTriggerInteraction.Collide);
                if (hits == null || hits.Length == 0) {
                    return false;
                }
                Array.Sort(hits, (RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));
                for (int i = 0; i < hits.Length; i++) {
                    Creature ecr; PirateCrewMember fmem; LeviathanBossTarget flev; bool gull;
                    if (IsValidHookshotCollider(hits[i].collider, out ecr, out fmem, out flev, out gull)) {
                        hitPoint = hits[i].point;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Same test as TryGetAimHitPoint, with the point thrown away.
            /// </summary>
            public static bool CanAimHitSurface() {
                Vector3 hp;
                return TryGetAimHitPoint(out hp);
            }
        }
    }
}

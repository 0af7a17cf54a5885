/*
 * Decides per frame whether the local player is in a live gameplay scene, and while a custom gun
 * or the flaming katana is held it hides the built-in hands, arms and held-item renderers through
 * HideRendererTracked, then undoes that through RestoreAllTrackedRenderers once they are put away.
 * LateUpdate is the frame driver: it syncs hand visibility, works out canAds and switches the
 * laser sight, while PlayerHandsLateUpdatePostfix repeats the hide or restore on each PlayerHands
 * it is given. EnsurePlayerHasWeaponAndEquip sets the equipped gun id and resets the reload and
 * fire timers that canAds and the rig read. Fire embers, burn effects, a cached procedural flame
 * mesh and a sun-gazing secret card unlock share the same static state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using BepInEx;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Security.Authentication;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Perk cards currently held; CheckSunShotUnlock appends the secret card here, relying on
        /// IsCardAlreadyOwned to keep it from being added twice.
        /// </summary>
        public static List<CardDefinition> ActivePerks = new List<CardDefinition>();
        
        /// <summary>
        /// A value below zero means no reload is running, which canAds requires;
        /// EnsurePlayerHasWeaponAndEquip sets it to -1 on every equip or unequip.
        /// </summary>
        private static float customReloadTimer = 0f;
        public static bool HasPraiseTheGods = false;
        /// <summary>
        /// Set to the unlocked card's id when CheckSunShotUnlock succeeds.
        /// </summary>
        private static string secretUnlockCardId = null;
        /// <summary>
        /// One-way flag: once true, CheckSunShotUnlock returns at once and can never fire again.
        /// </summary>
        private static bool hasPlayerShotSun = false;
        /// <summary>
        /// Keeps the last non-empty gun id, so clearing the equipped gun does not erase it.
        /// </summary>
        private static string lastSelectedCustomGunId = "";
        /// <summary>
        /// While true, PlayerThinking no longer counts as an open menu when canAds is computed.
        /// </summary>
        private static bool wasAnyModMenuOpen = false;
		/// <summary>
		/// True only after a full hiding pass in SyncPlayerHandsVisibility has finished without an
		/// exception; it tells the restore paths there is something to undo.
		/// </summary>
		private static bool playerHandsHidden = false;
        /// <summary>
        /// Built once by GetSolarFlameMesh and reused by every later call.
        /// </summary>
        private static Mesh cachedSolarFlameMesh = null;
        private static readonly List<SolarFlameNode> solarFlameNodes = new List<SolarFlameNode>();
        private static bool solarFlameHasLastPos = false;

        /// <summary>
        /// Needs an active local player that has Vitals and a player camera, then checks the loaded
        /// scenes. A loaded scene with menu, title or lobby in its name forces false even when a
        /// gameplay scene is also loaded, and the loop returns at that point whatever order the
        /// scenes come in. For example, "Game" plus "MainMenu" gives false, while "Game" alone
        /// gives true. Any exception also gives false.
        /// </summary>
        private static bool IsInGameplayScene()
        {
            try
            {
                Player lp = Player.LocalPlayer;
                if (lp == null || !lp.gameObject.activeInHierarchy || lp.Vitals == null)
                {
                    return false;
                }

                Camera playerCam = GetPlayerCamera();
                if (playerCam == null)
                {
                    return false;
                }

                int count = SceneManager.sceneCount;
                bool hasPhysicalGameplaySpace = false;
                for (int i = 0; i < count; i++)
                {
                    Scene s = SceneManager.GetSceneAt(i);
                    if (!s.isLoaded || string.IsNullOrEmpty(s.name))
                    {
                        continue;
                    }

                    string lower = s.name.ToLower();
                    if (lower.Contains("menu") || lower.Contains("title") || lower.Contains("lobby"))
                    {
                        return false;
                    }
                    // Matches are case-insensitive, since the name was lowercased; an exact "game"
                    // counts, as does any name containing island, world or gameplay.
                    if (lower == "game" || lower.Contains("island") || lower.Contains("world") || lower.Contains("gameplay"))
                    {
                        hasPhysicalGameplaySpace = true;
                    }
                }

                return hasPhysicalGameplaySpace;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Walks every renderer under root, inactive ones included, and only touches those whose
        /// object name contains a hand or arm word. It skips inventory slots, anything whose name
        /// starts with reelbound in any case, and anything under the standalone rig, the left dual
        /// deagle rig or the katana rig, so the mod's own models stay visible. With hideHands false
        /// it sets enabled back to true directly rather than going through the tracked restore.
        /// </summary>
        private static void HideHandsRecursive(Transform root, bool hideHands)
        {
            if (root == null)
            {
                return;
            }

            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null) continue;
                // Never hide renderers that belong to inventory slots.
                if (renderers[i].GetComponentInParent<InventorySlot>() != null) continue;
                string rLower = renderers[i].gameObject.name.ToLower();
                if (rLower.StartsWith("reelbound")) continue;
                if (standaloneRig != null && standaloneRig.Root != null && renderers[i].transform.IsChildOf(standaloneRig.Root.transform)) continue;
                if (dualDeagleLeftRig != null && dualDeagleLeftRig.Root != null && renderers[i].transform.IsChildOf(dualDeagleLeftRig.Root.transform)) continue;
                if (fpKatanaRig != null && renderers[i].transform.IsChildOf(fpKatanaRig.transform)) continue;

                string rName = renderers[i].gameObject.name.ToLower();
                // Target human hands/arms only. Do not disable every renderer on the player object
                // because that can make the character disappear in third-person cameras.
                if (rName.Contains("hand") || rName.Contains("arm") || rName.Contains("fist") || rName.Contains("glove") || rName.Contains("sleeve") || rName.Contains("finger"))
                {
                    if (hideHands) HideRendererTracked(renderers[i]);
                    else renderers[i].enabled = true;
                }
            }
        }

        /// <summary>
        /// The unhide path calls the restore only if something is marked hidden or tracked, so
        /// calling it every frame is cheap. The hide path gathers renderers from many sources: the
        /// player, the holding grip, the held item's tool hands, its hand models and melee hands,
        /// the camera, LocalSkin, and the PlayerHands, PlayerArms and PlayerSkin components. Any
        /// exception leaves playerHandsHidden unchanged.
        /// </summary>
        private static void SyncPlayerHandsVisibility(Player p, bool hideHands)
        {
            if (p == null) return;
            if (!hideHands)
            {
                if (playerHandsHidden || hiddenByCustomGunRenderers.Count > 0)
                {
                    RestoreAllTrackedRenderers();
                    playerHandsHidden = false;
                }
                return;
            }

            try
            {
                HideHandsRecursive(p.transform, true);

                var holdingGrip = p.Holding;
                if (holdingGrip != null)
                {
                    HideHandsRecursive(holdingGrip.transform, true);

                    Item heldItem = holdingGrip.HeldItem;
                    if (heldItem != null)
                    {
                        if (heldItem.Tool != null && heldItem.Tool.HandsMesh != null) HideRendererTracked(heldItem.Tool.HandsMesh);
                        if (heldItem.HandModelLeft != null)
                        {
                            foreach (var rr in heldItem.HandModelLeft.GetComponentsInChildren<Renderer>(true)) HideRendererTracked(rr);
                        }
                        if (heldItem.HandModelRight != null)
                        {
                            foreach (var rr in heldItem.HandModelRight.GetComponentsInChildren<Renderer>(true)) HideRendererTracked(rr);
                        }
                        var melee = heldItem as Melee;
                        if (melee != null)
                        {
                            // The private field is looked up by name; if it is missing,
                            // _handsField is null and the melee hands are skipped without error.
                            var _handsField = typeof(Melee).GetField("_hands", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                            Transform[] handTrs = _handsField != null ? _handsField.GetValue(melee) as Transform[] : null;
                            if (handTrs != null)
                            {
                                for (int k = 0; k < handTrs.Length; k++)
                                {
                                    if (handTrs[k] == null) continue;
                                    foreach (var rr in handTrs[k].GetComponentsInChildren<Renderer>(true)) HideRendererTracked(rr);
                                }
                            }
                        }
                        // Hides every renderer of the held item, so the item's own model
                        // disappears too, not only its hands.
                        foreach (var rr in heldItem.GetComponentsInChildren<Renderer>(true)) HideRendererTracked(rr);
                    }
                }

                Camera cam = GetPlayerCamera();
                if (cam != null) HideHandsRecursive(cam.transform, true);

                // A scene-wide search that returns one LocalSkin; it is repeated on every hiding
                // pass.
                LocalSkin skin = UnityEngine.Object.FindObjectOfType<LocalSkin>();
                if (skin != null) HideHandsRecursive(skin.transform, true);

                // Field lookups are done once before the loop; a missing field gives null and that
                // hand is skipped.
                var _rightField = typeof(PlayerHands).GetField("_handModelRight", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                var _leftField = typeof(PlayerHands).GetField("_handModelLeft", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                PlayerHands[] hands = p.GetComponentsInChildren<PlayerHands>(true);
                for (int i = 0; i < hands.Length; i++)
                {
                    if (hands[i] == null) continue;

                    Renderer handR = _rightField != null ? _rightField.GetValue(hands[i]) as Renderer : null;
                    Renderer handL = _leftField != null ? _leftField.GetValue(hands[i]) as Renderer : null;
                    if (handR != null) HideRendererTracked(handR);
                    if (handL != null) HideRendererTracked(handL);

                    Renderer[] rs = hands[i].GetComponentsInChildren<Renderer>(true);
                    // This prefix check is case-sensitive, unlike the lowercase one in
                    // HideHandsRecursive.
                    for (int r = 0; r < rs.Length; r++) if (rs[r] != null && !rs[r].gameObject.name.StartsWith("Reelbound")) HideRendererTracked(rs[r]);
                }

                PlayerArms[] arms = p.GetComponentsInChildren<PlayerArms>(true);
                for (int i = 0; i < arms.Length; i++)
                {
                    if (arms[i] == null) continue;
                    Renderer[] rs = arms[i].GetComponentsInChildren<Renderer>(true);
                    for (int r = 0; r < rs.Length; r++) if (rs[r] != null && !rs[r].gameObject.name.StartsWith("Reelbound")) HideRendererTracked(rs[r]);
                }

                PlayerSkin[] psSkins = p.GetComponentsInChildren<PlayerSkin>(true);
                // Four candidate field names are tried on each PlayerSkin; names the type does not
                // have are skipped.
                string[] psHandFields = { "_localLeftHand", "_localRightHand", "_leftHand", "_rightHand" };
                for (int i = 0; i < psSkins.Length; i++)
                {
                    if (psSkins[i] == null) continue;
                    for (int f = 0; f < psHandFields.Length; f++)
                    {
                        var fi = typeof(PlayerSkin).GetField(psHandFields[f], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        if (fi == null) continue;
                        Renderer dr = fi.GetValue(psSkins[i]) as Renderer;
                        if (dr != null) HideRendererTracked(dr);
                    }
                }

                playerHandsHidden = true;
            }
            catch { }
        }

        /// <summary>
        /// Acts only for the local player and never in debug third-person mode. If the hands'
        /// _player field is missing or null, hp is null and the call goes ahead as if the hands
        /// were the local player's. With a standalone gun or the katana it hides this instance's
        /// hand models, the melee hands and the PlayerSkin hand renderers on every call; otherwise
        /// it restores the tracked renderers and clears forceRenderingOff.
        /// </summary>
        public static void PlayerHandsLateUpdatePostfix(PlayerHands __instance)
        {
            try
            {
                if (__instance == null) return;
                Player lp = Player.LocalPlayer;
                if (lp == null || debugThirdPersonMode) return;

                var pField = typeof(PlayerHands).GetField("_player", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                Player hp = pField != null ? pField.GetValue(__instance) as Player : null;
                // Hands that belong to other players are left alone.
                if (hp != null && hp != lp) return;

                bool useStandalone = IsUsingStandaloneCustomGun() || IsHoldingFlamingKatana(lp);
                if (useStandalone)
                {
                    // Hide the built-in arms when holding custom guns or flaming katana
                    var _rightField = typeof(PlayerHands).GetField("_handModelRight", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    var _leftField = typeof(PlayerHands).GetField("_handModelLeft", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    Renderer handR = _rightField != null ? _rightField.GetValue(__instance) as Renderer : null;
                    Renderer handL = _leftField != null ? _leftField.GetValue(__instance) as Renderer : null;
                    if (handR != null) HideRendererTracked(handR);
                    if (handL != null) HideRendererTracked(handL);

                    // Also hide the hands of a held melee item
                    if (lp.Holding != null && lp.Holding.HeldItem != null)
                    {
                        Melee melee = lp.Holding.HeldItem as Melee;
                        if (melee != null)
                        {
                            var _handsField = typeof(Melee).GetField("_hands", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                            Transform[] handTrs = _handsField != null ? _handsField.GetValue(melee) as Transform[] : null;
                            if (handTrs != null)
                            {
                                for (int k = 0; k < handTrs.Length; k++)
                                {
                                    if (handTrs[k] == null) continue;
                                    foreach (var rr in handTrs[k].GetComponentsInChildren<Renderer>(true)) HideRendererTracked(rr);
                                }
                            }
                        }
                    }
                    PlayerSkin[] psSkins = lp.GetComponentsInChildren<PlayerSkin>(true);
                    string[] psHandFields = { "_localLeftHand", "_localRightHand", "_leftHand", "_rightHand" };
                    for (int i = 0; i < psSkins.Length; i++)
                    {
                        if (psSkins[i] == null) continue;
                        for (int f = 0; f < psHandFields.Length; f++)
                        {
                            var fi = typeof(PlayerSkin).GetField(psHandFields[f], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                            if (fi == null) continue;
                            Renderer dr = fi.GetValue(psSkins[i]) as Renderer;
                            if (dr != null) HideRendererTracked(dr);
                        }
                    }
                }
                else
                {
                    // Restore runs only if something was hidden or is still tracked, and
                    // playerHandsHidden is cleared with it so the next hide pass starts clean.
                    if (playerHandsHidden || hiddenByCustomGunRenderers.Count > 0)
                    {
                        RestoreAllTrackedRenderers();
                        playerHandsHidden = false;
                    }

                    var _rightField = typeof(PlayerHands).GetField("_handModelRight", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    var _leftField = typeof(PlayerHands).GetField("_handModelLeft", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    Renderer handR = _rightField != null ? _rightField.GetValue(__instance) as Renderer : null;
                    Renderer handL = _leftField != null ? _leftField.GetValue(__instance) as Renderer : null;
                    // forceRenderingOff is cleared directly on both hand models and on every
                    // held-item renderer, whether or not they were tracked.
                    if (handR != null) handR.forceRenderingOff = false;
                    if (handL != null) handL.forceRenderingOff = false;
                    if (lp.Holding != null && lp.Holding.HeldItem != null)
                    {
                        Renderer[] rs = lp.Holding.HeldItem.GetComponentsInChildren<Renderer>(true);
                        for (int r = 0; r < rs.Length; r++)
                        {
                            if (rs[r] != null) rs[r].forceRenderingOff = false;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Whether the held custom gun may aim down sights, set each LateUpdate while one is held;
        /// HandleCustomGunInput moves adsProgress by it.
        /// </summary>
        private static bool canAds;

        /// <summary>
        /// IsInGameplayScene is evaluated twice per frame, and each call rescans the loaded scenes.
        /// </summary>
        private void LateUpdate()
        {
            if (IsInGameplayScene()) EnforceStormUnderwaterVisuals(false);

            // Hide the player's hands while a custom gun is equipped and drive the laser sight
            if (IsInGameplayScene() && customHotbarActive && !string.IsNullOrEmpty(EquippedCustomGunId))
            {
                Player lp = Player.LocalPlayer;
                bool playerAlive = lp != null && !IsPlayerDead(lp);
                // In debug third-person mode this passes false, which takes the restore path, so
                // the hands stay visible.
                if (playerAlive) SyncPlayerHandsVisibility(lp, !debugThirdPersonMode);

                bool thinking = false;
                // If reading PlayerThinking throws, thinking stays false and no longer blocks
                // aiming.
                try { thinking = PlayerThinking.IsThinking && !wasAnyModMenuOpen; } catch { }
                bool menuOpen = IsTopMenuOpen || IsBuffsOverlayOpen || IsVendingOpen || IsRadialMenuOpen || IsDebugMenuOpen || thinking;
                // Aiming down sights needs all of these: a live player, a ranged gun of tier 3 or
                // higher that is not on the excluded list, no menu open, and no reload running. A
                // reload timer below zero counts as idle. The laser of the rpg and awp_sniper is
                // also held to adsProgress ≤ 0.25.
                canAds = playerAlive && !IsMeleeOrToolCustomGun(EquippedCustomGunId) && EquippedCustomGunId != "scuba_kit" && EquippedCustomGunId != "needler" && EquippedCustomGunId != "dragon_scimitar" && EquippedCustomGunId != "diamond_pickaxe" && GetGunTier(EquippedCustomGunId) >= 3 && !menuOpen && customReloadTimer < 0f;

                // With the awp_sniper at adsProgress 0.6 the argument is false, so the laser
                // switches off while scoped; at 0.2 it follows canAds. Any other gun id follows
                // canAds directly.
                UpdateLaserSight(canAds && (!(EquippedCustomGunId == "rpg" || EquippedCustomGunId == "awp_sniper") || adsProgress <= 0.25f));
            }
            else
            {
                // Runs outside gameplay or when no custom gun is equipped; the katana still gets
                // its hands hidden, and the laser is always off here.
                Player lp = Player.LocalPlayer;
                if (IsHoldingFlamingKatana(lp)) SyncPlayerHandsVisibility(lp, !debugThirdPersonMode);
                UpdateLaserSight(false);
            }
        }

        /// <summary>
        /// An exception while reading Boat.IsDrivingLocally is treated as not driving.
        /// </summary>
        private static bool IsPlayerDrivingBoat()
        {
            try
            {
                return Boat.IsDrivingLocally;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// True only when the custom hotbar is active, a gun id is set, the player is not driving a
        /// boat, and the local player exists and is alive.
        /// </summary>
        public static bool IsUsingStandaloneCustomGun()
        {
            if (!customHotbarActive || string.IsNullOrEmpty(EquippedCustomGunId)) return false;
            if (IsPlayerDrivingBoat()) return false;
            Player lp = Player.LocalPlayer;
            if (lp == null || IsPlayerDead(lp)) return false;
            return true;
        }

        /// <summary>
        /// A null id becomes "". An empty id turns the hotbar off and restores all tracked
        /// renderers. The reload timer is set to -1, which counts as idle, so aiming is allowed at
        /// once. The idle timer is set to 2.5 and the fire cooldown cleared.
        /// SyncStandaloneWeaponRig runs last so it sees the new id and flags.
        /// </summary>
        private static void EnsurePlayerHasWeaponAndEquip(string gunId)
        {
            // Boat drivers can never hold weapons — strip gun selection
            if (!string.IsNullOrEmpty(gunId) && IsPlayerDrivingBoat())
            {
                gunId = "";
            }

            EquippedCustomGunId = gunId ?? "";
            if (!string.IsNullOrEmpty(EquippedCustomGunId))
            {
                lastSelectedCustomGunId = EquippedCustomGunId;
                customHotbarActive = true;
            }
            else
            {
                customHotbarActive = false;
                RestoreAllTrackedRenderers();
            }
            customReloadTimer = -1f;
            customHotbarIdleTimer = 2.5f;
            standaloneFireCooldown = 0f;
            SyncStandaloneWeaponRig();
        }

        /// <summary>
        /// Creates a new sphere primitive on each call. Its name starts with Reelbound, so
        /// HideHandsRecursive skips it. The collider is removed so the ember does not collide with
        /// the world. If the Sprites/Default shader is not found, it falls back to the renderer's
        /// own material. Velocity, scale and lifetime go to FireProjectileEmber. Any exception is
        /// swallowed and no ember is made.
        /// </summary>
        private static void SpawnFireEmberParticle(Vector3 pos, Vector3 vel, float scale, float maxAge)
        {
            try
            {
                GameObject ember = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                ember.name = "Reelbound_DragonsBreathFlame";
                // Clean up physics collider so it doesn't interfere with world
                Collider col = ember.GetComponent<Collider>();
                if (col != null) UnityEngine.Object.Destroy(col);
                ember.transform.position = pos;
                ember.transform.localScale = Vector3.one * scale;
                Renderer rend = ember.GetComponent<Renderer>();
                if (rend != null)
                {
                    Shader sh = Shader.Find("Sprites/Default");
                    Material mat = sh != null ? new Material(sh) : rend.material;
                    mat.color = new Color(1f, 0.64f, 0.12f, 0.95f);
                    rend.material = mat;
                    rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    rend.receiveShadows = false;
                }
                var beh = ember.AddComponent<FireProjectileEmber>();
                beh.Velocity = vel;
                beh.StartScale = scale;
                beh.MaxAge = maxAge;
            }
            catch { }
        }

        /// <summary>
        /// Always spawns nine embers around hitPos, even when cr is null or dead. An existing
        /// BurningCreatureEffect is reused, so a repeat hit resets the burn to 4.2 rather than
        /// stacking a second one. Tick damage is 22 percent of the hit with a floor of 8: a
        /// 100-damage hit ticks 22, while a 20-damage hit rounds 4.4 to 4 and is raised to 8.
        /// </summary>
        private static void IgniteTargetWithDragonsBreath(Creature cr, Vector3 hitPos, int baseHitDamage)
        {
            // Spawn fiery burst on hit
            for (int i = 0; i < 9; i++)
            {
                Vector3 burstVel = new Vector3(UnityEngine.Random.Range(-3.4f, 3.4f), UnityEngine.Random.Range(1.8f, 5.2f), UnityEngine.Random.Range(-3.4f, 3.4f));
                SpawnFireEmberParticle(hitPos + UnityEngine.Random.insideUnitSphere * 0.14f, burstVel, UnityEngine.Random.Range(0.14f, 0.28f), UnityEngine.Random.Range(0.24f, 0.44f));
            }

            if (cr != null && !cr.IsDead)
            {
                BurningCreatureEffect burn = cr.gameObject.GetComponent<BurningCreatureEffect>();
                if (burn == null)
                {
                    burn = cr.gameObject.AddComponent<BurningCreatureEffect>();
                }
                burn.TargetCreature = cr;
                burn.BurnRemaining = 4.2f;
                burn.TickDamage = Mathf.Max(8, Mathf.RoundToInt(baseHitDamage * 0.22f));
            }
        }

        /// <summary>
        /// Builds a tube 1 unit tall out of 9 rings of 12 vertices, 108 in all, with 8 × 12 × 2 =
        /// 192 triangles. The y coordinate equals t. Radius is 0.04 at the base, about 0.40 at t =
        /// 0.5 (sin(0.732 · π · 0.88) ≈ 0.899, times 0.5^0.55 ≈ 0.683, times 0.62, plus 0.02), and
        /// 0 at the top ring, whose 12 vertices meet in a point.
        /// </summary>
        private static Mesh GetSolarFlameMesh()
        {
            if (cachedSolarFlameMesh != null) return cachedSolarFlameMesh;

            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            int rings = 8;
            int segs = 12;
            for (int r = 0; r <= rings; r++)
            {
                float t = r / (float)rings; // 0 = waist, 1 = tip
                float baseR = (r == rings) ? 0f : (Mathf.Sin(Mathf.Pow(t, 0.45f) * Mathf.PI * 0.88f) * Mathf.Pow(1f - t, 0.55f) * 0.62f + 0.04f * (1f - t));
                // Shifts each ring's centre sideways more as t grows, so the flame leans and curls
                // toward the tip.
                float curlX = Mathf.Sin(t * Mathf.PI * 1.35f) * 0.14f * t;
                float curlZ = Mathf.Cos(t * Mathf.PI * 1.15f) * 0.08f * t;
                for (int s = 0; s < segs; s++)
                {
                    // Each ring is rotated by t · 0.85 radians to twist the tube, and rippleR adds
                    // a ±10 percent three-lobed wobble.
                    float ang = (s / (float)segs) * Mathf.PI * 2f + t * 0.85f;
                    float rippleR = 1f + 0.10f * Mathf.Sin(ang * 3f + t * 4f);
                    verts.Add(new Vector3(Mathf.Cos(ang) * baseR * rippleR + curlX, t, Mathf.Sin(ang) * baseR * rippleR + curlZ));
                }
            }
            for (int r = 0; r < rings; r++)
            {
                int rA = r * segs;
                int rB = (r + 1) * segs;
                for (int s = 0; s < segs; s++)
                {
                    // Wraps the last segment back to zero so the tube is closed around its side;
                    // the base has no cap.
                    int s2 = (s + 1) % segs;
                    tris.Add(rA + s); tris.Add(rB + s); tris.Add(rB + s2);
                    tris.Add(rA + s); tris.Add(rB + s2); tris.Add(rA + s2);
                }
            }
            Mesh m = new Mesh();
            m.name = "Reelbound_SolarFlameHighPoly";
            m.vertices = verts.ToArray();
            m.triangles = tris.ToArray();
            m.RecalculateNormals();
            m.RecalculateBounds();
            cachedSolarFlameMesh = m;
            return m;
        }

        /// <summary>
        /// Destroys every node's GameObject, then empties the node list and hit times and clears
        /// the last-position flag, so the next trail starts with no previous point.
        /// </summary>
        private static void ClearSolarFlameTrail()
        {
            for (int i = 0; i < solarFlameNodes.Count; i++)
            {
                if (solarFlameNodes[i] != null && solarFlameNodes[i].Go != null) UnityEngine.Object.Destroy(solarFlameNodes[i].Go);
            }
            solarFlameNodes.Clear();
            solarFlameLastHitTime.Clear();
            solarFlameHasLastPos = false;
        }

        private static bool HasPlayerEverShotSun()
        {
            return hasPlayerShotSun;
        }

        private static void MarkPlayerShotSun()
        {
            hasPlayerShotSun = true;
        }

        /// <summary>
        /// Returns early if the card is already owned or the sun was shot before. The sun is
        /// RenderSettings.sun, otherwise the brightest directional light, otherwise a fixed
        /// direction. The camera must point within about 12 degrees of the sun (cosine 0.978). It
        /// also needs a clear 450-unit ray: any hit that is not part of a Player blocks the unlock,
        /// so the order of hits does not matter.
        /// </summary>
        private static void CheckSunShotUnlock(Camera cam)
        {
            if (cam == null || IsCardAlreadyOwned("praise_the_gods") || HasPlayerEverShotSun()) return;
            try
            {
                Light sun = RenderSettings.sun;
                if (sun == null)
                {
                    Light[] lights = UnityEngine.Object.FindObjectsOfType<Light>();
                    float bestI = -1f;
                    for (int i = 0; i < lights.Length; i++)
                    {
                        if (lights[i] != null && lights[i].type == LightType.Directional && lights[i].intensity > bestI)
                        {
                            bestI = lights[i].intensity;
                            sun = lights[i];
                        }
                    }
                }

                // A directional light shines along its forward axis, so the sun itself lies along
                // the negated forward.
                Vector3 sunDir = sun != null ? (-sun.transform.forward).normalized : new Vector3(0.45f, 0.72f, 0.52f).normalized;
                Vector3 camDir = cam.transform.forward.normalized;

                if (Vector3.Dot(camDir, sunDir) < 0.978f) return;

                RaycastHit[] hits = Physics.RaycastAll(cam.transform.position, camDir, 450f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < hits.Length; i++)
                {
                    Collider c = hits[i].collider;
                    if (c == null) continue;
                    if (c.GetComponentInParent<Player>() != null) continue;
                    return;
                }

                // Unlocked!
                CardDefinition target = FindCardById("praise_the_gods");
                if (target == null) return;

                // The flag, perk and deltas are updated before the profile is saved, so the save
                // includes the new card.
                secretUnlockCardId = "praise_the_gods";
                MarkPlayerShotSun();
                ActivePerks.Add(target);
                HasPraiseTheGods = true;
                sunUnlockAnimTimer = 3.8f;

                RecomputeDeltas();
                SaveCurrentProfile();

                // Twenty-four embers burst outward from a point 5.5 units in front of the camera.
                Vector3 spawnPos = cam.transform.position + camDir * 5.5f;
                for (int i = 0; i < 24; i++)
                {
                    Vector3 burst = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(3.5f, 9.5f);
                    SpawnFireEmberParticle(spawnPos, burst, UnityEngine.Random.Range(0.22f, 0.45f), UnityEngine.Random.Range(0.55f, 0.95f));
                }

                // Play thunderous epic boom slam
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 0.92f);

                // The chat announcement is sent only when a server instance exists, and it falls
                // back to "Local Angler" if the player has no Steam name.
                if (Server.Instance != null && Player.LocalPlayer != null)
                {
                    string steamName = string.IsNullOrEmpty(Player.LocalPlayer.SteamName) ? "Local Angler" : Player.LocalPlayer.SteamName;
                    Server.Instance.SendChatMessage($"{steamName} unlocked secret card [{target.RarityLabel}] {target.Title}!", null);
                }
            }
            catch { }
        }
    }
}

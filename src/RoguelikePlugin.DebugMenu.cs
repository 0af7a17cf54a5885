/*
 * Draws the debug sandbox panel on each GUI pass and carries out whatever its buttons ask for:
 * resource grants, cheat toggles, spawning and clearing entities, world events, teleports and
 * direct editing of the owned card list. The panel slides down from above the screen with a cubic
 * ease. It holds a two-row quick-action strip, a left column of weapon, event and teleport tools,
 * and a right column of boss, loot, dead-fish and effect tools above a scrolling card gallery.
 * Most controls are a painted pill with an invisible GUI.Button laid over the same rect.
 * Selection, dropdown and scroll state lives in plugin fields, so it persists from one pass to the
 * next. Dropdown lists are measured early so that hovering one disables the controls beneath it,
 * and they are drawn last so they appear on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Object;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Built from immediate-mode GUI calls, so every rect is recomputed on each call. A
        /// button's body runs only on the pass where a click lands inside its rect. The layout
        /// depends on UiWidth, UiHeight and debugSlideProgress, which are read here but not set.
        /// </summary>
        private void DrawDebugSandboxMenu()
        {
            // The panel is capped at 1140 by 688 and shrinks on small screens to keep 12 px side
            // margins and 104 px of vertical room. For example, UiWidth 1280 gives width 1140 and
            // panelX 70, while UiWidth 1000 gives width 976 and panelX 12.
            float panelWidth = Mathf.Min(1140f, UiWidth - 24f);
            float panelHeight = Mathf.Min(688f, UiHeight - 104f);
            float panelX = (UiWidth - panelWidth) / 2f;
            // Cubic ease-out of the slide progress. At progress 0.5 the eased value is 1 − 0.5³ =
            // 0.875, so a 688-tall panel sits at y = −688 + 792 × 0.875 = 5, already close to its
            // resting y of 104. At progress 0 the panel is entirely above the screen.
            float slideSmooth = 1f - Mathf.Pow(1f - debugSlideProgress, 3f);
            float targetY = Mathf.Lerp(-panelHeight, 104f, slideSmooth);

            // The cartoon font may be null. Each style replaces its font only when one was found;
            // otherwise it keeps the skin's default label font.
            Font cartoonFont = GetHudCartoonFont();
            Rect panelRect = new Rect(panelX, targetY, panelWidth, panelHeight);
            DrawCartoonWoodPanel(panelRect, 4f);

            // Styles are created fresh on every call from GUI.skin.label, which is only available
            // during a GUI pass.
            GUIStyle hdrStyle = new GUIStyle(GUI.skin.label);
            if (cartoonFont != null) hdrStyle.font = cartoonFont;
            hdrStyle.alignment = TextAnchor.MiddleCenter;
            hdrStyle.fontSize = 15;
            hdrStyle.fontStyle = FontStyle.Bold;
            hdrStyle.normal.textColor = new Color(1f, 0.88f, 0.34f);
            DrawShadowLabel(new Rect(panelX + 120f, targetY + 8f, panelWidth - 240f, 26f), $"DEBUG SANDBOX ({allCards.Count} CARDS)", hdrStyle);

            GUIStyle btnStyleHdr = new GUIStyle(GUI.skin.label);
            if (cartoonFont != null) btnStyleHdr.font = cartoonFont;
            btnStyleHdr.alignment = TextAnchor.MiddleCenter;
            btnStyleHdr.fontSize = 10;
            btnStyleHdr.fontStyle = FontStyle.Bold;
            btnStyleHdr.normal.textColor = Color.white;

            // Toggle buttons choose from four shades. A shared green pair is used when the flag is
            // on and a button-specific pair when it is off, and within each pair the choice
            // depends on whether the mouse is over the rect on this pass.
            Rect coordsButtonRect = new Rect(panelX + 16f, targetY + 8f, 110f, 26f);
            Color coordsBtnBg = debugShowCoords ? 
                (coordsButtonRect.Contains(Event.current.mousePosition) ? new Color(0.22f, 0.92f, 0.62f, 1f) : new Color(0.14f, 0.74f, 0.48f, 1f)) :
                (coordsButtonRect.Contains(Event.current.mousePosition) ? new Color(0.32f, 0.56f, 0.78f, 1f) : new Color(0.18f, 0.28f, 0.44f, 0.98f));
            DrawCartoonPill(coordsButtonRect, coordsBtnBg, 2f);
            DrawShadowLabel(coordsButtonRect, debugShowCoords ? "COORDS: ON" : "COORDS: OFF", btnStyleHdr);
            // The button has empty content and GUIStyle.none, so it draws nothing and only catches
            // clicks over the pill painted just before it. Most controls below repeat this overlay
            // pattern.
            if (GUI.Button(coordsButtonRect, GUIContent.none, GUIStyle.none))
            {
                debugShowCoords = !debugShowCoords;
                ShowNotification(debugShowCoords ? "COORDINATES HUD: ON" : "COORDINATES HUD: OFF");
            }

            Rect closeButtonRect = new Rect(panelX + panelWidth - 114f, targetY + 8f, 98f, 26f);
            DrawCartoonPill(closeButtonRect, closeButtonRect.Contains(Event.current.mousePosition) ? new Color(0.92f, 0.32f, 0.28f, 1f) : new Color(0.24f, 0.16f, 0.11f, 0.98f), 2f);
            DrawShadowLabel(closeButtonRect, "CLOSE [F11]", btnStyleHdr);
            // Clearing IsDebugMenuOpen affects only later passes. The rest of this pass still lays
            // out the panel and can still handle clicks.
            if (GUI.Button(closeButtonRect, GUIContent.none, GUIStyle.none)) IsDebugMenuOpen = false;

            // --- 1. QUICK ACTIONS GRID (two rows) ---
            float quickY = targetY + 38f;
            float btnH = 24f;
            float contentPadding = 6f;
            // Six equal buttons per row fill the panel width minus 16 px margins on each side and
            // five 6 px gaps. At panelWidth 1140 each button is (1140 − 32 − 30) / 6 ≈ 179.7 px.
            float quickBtnW = (panelWidth - 32f - (contentPadding * 5f)) / 6f;
            
            float bLeft = panelX + 16f;
            float row2LeftX = panelX + 16f;
            float row2Y = quickY + btnH + 4f;

            Rect tokenRect = new Rect(bLeft, quickY, quickBtnW, btnH);
            DrawCartoonPill(tokenRect, tokenRect.Contains(Event.current.mousePosition) ? new Color(0.32f, 0.78f, 1f, 1f) : new Color(0.14f, 0.56f, 0.88f, 1f), 2f);
            DrawShadowLabel(tokenRect, "+1 PERK POINT", btnStyleHdr);
            if (GUI.Button(tokenRect, GUIContent.none, GUIStyle.none))
            {
                // Raises PerkPoints without saving the profile. The card-pack cells in the left
                // column add to the same counter but do save.
                PerkPoints += 1;
                ShowNotification("DEBUG: +1 Perk Point");
            }

            Rect moneyRect = new Rect(tokenRect.xMax + contentPadding, quickY, quickBtnW, btnH);
            DrawCartoonPill(moneyRect, moneyRect.Contains(Event.current.mousePosition) ? new Color(0.28f, 0.94f, 0.48f, 1f) : new Color(0.14f, 0.68f, 0.32f, 1f), 2f);
            DrawShadowLabel(moneyRect, "+$10,000", btnStyleHdr);
            if (GUI.Button(moneyRect, GUIContent.none, GUIStyle.none))
            {
                AddLocalPlayerOnlyMoney(10000);
                ShowNotification("DEBUG: +$10,000 Added!");
            }

            Rect infVitalsRect = new Rect(moneyRect.xMax + contentPadding, quickY, quickBtnW, btnH);
            Color infVitalsBg = debugInfiniteVitals ? 
                (infVitalsRect.Contains(Event.current.mousePosition) ? new Color(0.22f, 0.92f, 0.62f, 1f) : new Color(0.14f, 0.74f, 0.48f, 1f)) :
                (infVitalsRect.Contains(Event.current.mousePosition) ? new Color(0.48f, 0.28f, 0.36f, 1f) : new Color(0.32f, 0.18f, 0.24f, 0.98f));
            DrawCartoonPill(infVitalsRect, infVitalsBg, 2f);
            DrawShadowLabel(infVitalsRect, debugInfiniteVitals ? "INF VITALS: ON" : "INF VITALS: OFF", btnStyleHdr);
            if (GUI.Button(infVitalsRect, GUIContent.none, GUIStyle.none))
            {
                debugInfiniteVitals = !debugInfiniteVitals;
                // The flag is flipped before ApplyRoguelikeModifiers runs, so any read of
                // debugInfiniteVitals inside that call sees the new value.
                ApplyRoguelikeModifiers();
                ShowNotification(debugInfiniteVitals ? "❤ INFINITE HEALTH & HUNGER: ON!" : "❤ INFINITE HEALTH & HUNGER: OFF");
            }

            Rect infAmmoRect = new Rect(infVitalsRect.xMax + contentPadding, quickY, quickBtnW, btnH);
            Color infAmmoBg = debugInfiniteAmmo ? 
                (infAmmoRect.Contains(Event.current.mousePosition) ? new Color(0.22f, 0.92f, 0.62f, 1f) : new Color(0.14f, 0.74f, 0.48f, 1f)) :
                (infAmmoRect.Contains(Event.current.mousePosition) ? new Color(0.56f, 0.4f, 0.18f, 1f) : new Color(0.38f, 0.26f, 0.12f, 0.98f));
            DrawCartoonPill(infAmmoRect, infAmmoBg, 2f);
            DrawShadowLabel(infAmmoRect, debugInfiniteAmmo ? "INF AMMO: ON" : "INF AMMO: OFF", btnStyleHdr);
            if (GUI.Button(infAmmoRect, GUIContent.none, GUIStyle.none))
            {
                debugInfiniteAmmo = !debugInfiniteAmmo;
                // The new ammo state is applied at once to Player.LocalPlayer, which is passed
                // without a null check here.
                ApplyDebugInfiniteAmmo(Player.LocalPlayer);
                ShowNotification(debugInfiniteAmmo ? "∞ INFINITE AMMO (ALL GUNS): ON!" : "∞ INFINITE AMMO: OFF");
            }

            Rect tpRect = new Rect(infAmmoRect.xMax + contentPadding, quickY, quickBtnW, btnH);
            Color tpBg = debugThirdPersonMode ? 
                (tpRect.Contains(Event.current.mousePosition) ? new Color(0.22f, 0.92f, 0.62f, 1f) : new Color(0.14f, 0.74f, 0.48f, 1f)) :
                (tpRect.Contains(Event.current.mousePosition) ? new Color(0.45f, 0.34f, 0.78f, 1f) : new Color(0.28f, 0.22f, 0.56f, 1f));
            DrawCartoonPill(tpRect, tpBg, 2f);
            DrawShadowLabel(tpRect, debugThirdPersonMode ? "3RD PERSON: ON" : "3RD PERSON: OFF", btnStyleHdr);
            if (GUI.Button(tpRect, GUIContent.none, GUIStyle.none))
            {
                // The third-person and noclip toggles only flip their flags and show a notice.
                // Nothing else in this method reads those flags.
                debugThirdPersonMode = !debugThirdPersonMode;
                ShowNotification(debugThirdPersonMode ? "CAMERA: 3RD-PERSON MODE ON" : "CAMERA: 1ST-PERSON MODE");
            }

            Rect noclipRect = new Rect(tpRect.xMax + contentPadding, quickY, quickBtnW, btnH);
            Color noclipBg = debugNoclipMode ? 
                (noclipRect.Contains(Event.current.mousePosition) ? new Color(0.22f, 0.92f, 0.62f, 1f) : new Color(0.14f, 0.74f, 0.48f, 1f)) :
                (noclipRect.Contains(Event.current.mousePosition) ? new Color(0.34f, 0.56f, 0.78f, 1f) : new Color(0.2f, 0.32f, 0.48f, 0.98f));
            DrawCartoonPill(noclipRect, noclipBg, 2f);
            DrawShadowLabel(noclipRect, debugNoclipMode ? "NOCLIP: ON" : "NOCLIP: OFF", btnStyleHdr);
            if (GUI.Button(noclipRect, GUIContent.none, GUIStyle.none))
            {
                debugNoclipMode = !debugNoclipMode;
                ShowNotification(debugNoclipMode ? "NOCLIP: ON (WASD + Space=Up, Shift=Down)" : "NOCLIP: OFF");
            }

            Rect waterFxRect = new Rect(row2LeftX, row2Y, quickBtnW, btnH);
            Color waterFxBg = debugDisableUnderwaterFx ? 
                (waterFxRect.Contains(Event.current.mousePosition) ? new Color(0.22f, 0.92f, 0.62f, 1f) : new Color(0.14f, 0.74f, 0.48f, 1f)) :
                (waterFxRect.Contains(Event.current.mousePosition) ? new Color(0.24f, 0.78f, 0.92f, 1f) : new Color(0.14f, 0.48f, 0.62f, 0.98f));
            DrawCartoonPill(waterFxRect, waterFxBg, 2f);
            // The label is the inverse of the flag: debugDisableUnderwaterFx true displays "WATER
            // FX: OFF".
            DrawShadowLabel(waterFxRect, debugDisableUnderwaterFx ? "WATER FX: OFF" : "WATER FX: ON", btnStyleHdr);
            if (GUI.Button(waterFxRect, GUIContent.none, GUIStyle.none))
            {
                debugDisableUnderwaterFx = !debugDisableUnderwaterFx;
                // Re-enabling the effects turns fog back on and tells ShaderManager to use
                // underwater or overworld fog depending on where the camera is. Any exception from
                // that call is swallowed. Turning the effects off only sets the flag here.
                if (!debugDisableUnderwaterFx)
                {
                    RenderSettings.fog = true;
                    try { ShaderManager.SetFog(IsPlayerCameraUnderwater() ? FogState.Underwater : FogState.Overworld); } catch { }
                }
                ShowNotification(debugDisableUnderwaterFx ? "DEBUG: Underwater Fog & Tint REMOVED!" : "DEBUG: Underwater Fog & Tint RESTORED!");
            }

            Rect resetTutRect = new Rect(waterFxRect.xMax + contentPadding, row2Y, quickBtnW, btnH);
            DrawCartoonPill(resetTutRect, resetTutRect.Contains(Event.current.mousePosition) ? new Color(0.24f, 0.72f, 0.98f, 1f) : new Color(0.14f, 0.46f, 0.76f, 1f), 2f);
            DrawShadowLabel(resetTutRect, "RESET TUTORIAL", btnStyleHdr);
            if (GUI.Button(resetTutRect, GUIContent.none, GUIStyle.none))
            {
                tutorialCompleted = false;
                isTutorialActive = true;
                tutorialStep = 0;
                tutorialStepTimer = 0f;
                // Resets the step index, the step timer and the four seen-step flags together. The
                // profile is saved so the reset persists, and the menu closes.
                tutSawStep0 = tutSawStep1 = tutSawStep4 = tutSawStep5 = false;
                SaveCurrentProfile();
                IsDebugMenuOpen = false;
                ShowNotification("TUTORIAL RESET! Follow the 5 steps at the top!");
            }

            Rect tierRect = new Rect(resetTutRect.xMax + contentPadding, row2Y, quickBtnW, btnH);
            DrawCartoonPill(tierRect, tierRect.Contains(Event.current.mousePosition) ? new Color(1f, 0.78f, 0.22f, 1f) : new Color(0.78f, 0.54f, 0.12f, 0.98f), 2f);
            DrawShadowLabel(tierRect, "TIER +1 [F9]", btnStyleHdr);
            if (GUI.Button(tierRect, GUIContent.none, GUIStyle.none))
            {
                // The notice reads CurrentUnlockTier and PerkPoints after TriggerDebugTierUnlock
                // has run, so it shows the post-unlock values.
                TriggerDebugTierUnlock();
                ShowNotification($"DEBUG: Unlocked Tier {CurrentUnlockTier}! (+1 Perk Point — {PerkPoints} Banked)");
            }

            Rect resetRunRect = new Rect(tierRect.xMax + contentPadding, row2Y, quickBtnW, btnH);
            DrawCartoonPill(resetRunRect, resetRunRect.Contains(Event.current.mousePosition) ? new Color(0.92f, 0.32f, 0.28f, 1f) : new Color(0.54f, 0.18f, 0.16f, 0.98f), 2f);
            DrawShadowLabel(resetRunRect, "RESET RUN [F10]", btnStyleHdr);
            if (GUI.Button(resetRunRect, GUIContent.none, GUIStyle.none))
            {
                FullResetRunAndPrestige();
                ShowNotification("Roguelike Run & Prestige Reset (All Cards Removed)!");
            }

            Rect spawnDummyRect = new Rect(resetRunRect.xMax + contentPadding, row2Y, quickBtnW, btnH);
            DrawCartoonPill(spawnDummyRect, spawnDummyRect.Contains(Event.current.mousePosition) ? new Color(0.98f, 0.68f, 0.22f, 1f) : new Color(0.72f, 0.44f, 0.12f, 0.98f), 2f);
            DrawShadowLabel(spawnDummyRect, "SPAWN DUMMY", btnStyleHdr);
            if (GUI.Button(spawnDummyRect, GUIContent.none, GUIStyle.none))
            {
                Camera cam = GetPlayerCamera();
                Vector3 truePlayerPos = GetTruePlayerWorldPos();
                
                // The spawn origin is the camera's horizontal position at the player's foot
                // height, so camera height and pitch do not raise the spawn point. Without a
                // camera, the player's world position is used.
                Vector3 flatCamPos = cam != null ? new Vector3(cam.transform.position.x, truePlayerPos.y, cam.transform.position.z) : truePlayerPos;
                Vector3 camFwd = cam != null ? cam.transform.forward : GetTruePlayerForward();
                // Forward is flattened onto the XZ plane. If the camera looks nearly straight up
                // or down, the squared length drops below 0.01 and world forward is used instead,
                // which avoids normalizing a near-zero vector.
                camFwd.y = 0f; if (camFwd.sqrMagnitude < 0.01f) camFwd = Vector3.forward; camFwd.Normalize();
                
                // The dummy is placed 3.5 units ahead horizontally, before its height is corrected
                // below.
                Vector3 targetSpawn = flatCamPos + camFwd * 3.5f;
                // Casts straight down from 2.2 above foot height over 16 units, collects every hit
                // and ignores triggers. With feet at y = 10, the ray covers y 12.2 down to −3.8.
                RaycastHit[] hits = Physics.RaycastAll(new Vector3(targetSpawn.x, flatCamPos.y + 2.2f, targetSpawn.z), Vector3.down, 16f, -21, QueryTriggerInteraction.Ignore);
                float highestWalkablePoint = float.MinValue;
                bool foundWalkable = false;
                for (int i = 0; i < hits.Length; i++)
                {
                    Collider col = hits[i].collider;
                    if (col == null) continue;
                    // Hits whose normal has y below 0.45 (slopes steeper than about 63°) count as
                    // walls, not floors.
                    if (hits[i].normal.y < 0.45f) continue;
                    // Colliders that belong to a player or to an existing dummy are skipped, so
                    // the new dummy is not stacked on them.
                    if (col.GetComponentInParent<Player>() != null || col.GetComponentInParent<ScarecrowTestDummy>() != null) continue;
                    // Keeps the highest qualifying hit that is no more than 1.8 above the feet. A
                    // step or low ledge counts, but an overhang above head height does not.
                    // RaycastAll returns hits in no particular order, so every hit is compared.
                    if (hits[i].point.y > highestWalkablePoint && hits[i].point.y <= flatCamPos.y + 1.8f)
                    {
                        highestWalkablePoint = hits[i].point.y;
                        foundWalkable = true;
                    }
                }
                // With no walkable hit, the dummy is placed at foot height.
                if (foundWalkable) targetSpawn.y = highestWalkablePoint;
                else targetSpawn.y = flatCamPos.y;
                // Passing the reversed forward makes the dummy face back toward the player.
                ScarecrowTestDummy.Spawn(targetSpawn, -camFwd);
                IsDebugMenuOpen = false;
                ShowNotification("Spawned Scarecrow Test Dummy!");
            }

            Rect despawnDummyRect = new Rect(spawnDummyRect.xMax + contentPadding, row2Y, quickBtnW, btnH);
            DrawCartoonPill(despawnDummyRect, despawnDummyRect.Contains(Event.current.mousePosition) ? new Color(0.88f, 0.34f, 0.34f, 1f) : new Color(0.56f, 0.2f, 0.2f, 0.98f), 2f);
            DrawShadowLabel(despawnDummyRect, "DESPAWN DUMMY", btnStyleHdr);
            if (GUI.Button(despawnDummyRect, GUIContent.none, GUIStyle.none))
            {
                // FindObjectsOfType returns only active dummies. Destroy takes effect at the end
                // of the frame, so the count is the number of destroy requests made. The notice
                // switches between "Dummy" and "Dummies" based on the count.
                ScarecrowTestDummy[] dummies = UnityEngine.Object.FindObjectsOfType<ScarecrowTestDummy>();
                int count = 0;
                for (int i = 0; i < dummies.Length; i++)
                {
                    if (dummies[i] != null)
                    {
                        UnityEngine.Object.Destroy(dummies[i].gameObject);
                        count++;
                    }
                }
                ShowNotification(count > 0 ? $"Despawned {count} Scarecrow Dumm{(count == 1 ? "y" : "ies")}!" : "No Scarecrow Dummies to despawn!");
            }

            // --- 2. LEFT COLUMN : TOOLS & DEV TELEPORTS ---
            float leftWidth = 320f;
            // Both columns start 96 px below the panel top, under the header and the two
            // quick-action rows, and end 16 px above the bottom (112 = 96 + 16).
            float panelStartY = targetY + 96f;
            float panelH = panelHeight - 112f;
            Rect leftColRect = new Rect(panelX + 16f, panelStartY, leftWidth, panelH);
            DrawCartoonInsetBox(leftColRect);

            GUIStyle wpnTitleStyle = new GUIStyle(GUI.skin.label);
            if (cartoonFont != null) wpnTitleStyle.font = cartoonFont;
            wpnTitleStyle.fontSize = 13;
            wpnTitleStyle.fontStyle = FontStyle.Bold;
            wpnTitleStyle.normal.textColor = new Color(1f, 0.85f, 0.28f);

            // LEFT COL - GUN DROPDOWN & UNLOCK (CUSTOM 3D EQUIP CONTROLS)
            DrawShadowLabel(new Rect(leftColRect.x + 12f, leftColRect.y + 10f, leftWidth - 24f, 22f), "TEST NEW 3D GUNS & WEAPONS", wpnTitleStyle);
            float localLeftY = leftColRect.y + 40f;
            // The selector leaves 96 px on its right for a 6 px gap and the 90 px SPAWN button.
            float selectorW = leftWidth - 24f - 96f;

            // The weapon cache is built the first time it is needed. Because the check also fires
            // on Count == 0, an empty result is rescanned on later passes. The boss and dead-fish
            // caches below rebuild only when null.
            if (cachedWeaponPrefabs == null || cachedWeaponPrefabs.Count == 0)
            {
                cachedWeaponPrefabs = new List<Item>();
                HashSet<string> seenNames = new HashSet<string>();
                Action<Item> addItem = (it) => {
                    // Objects that live in a loaded scene are rejected, so only prefab assets
                    // enter the list.
                    if (it == null || it.gameObject.scene.IsValid()) return;
                    // Keeps Weapon, Melee and Explosive items, plus any Tool that is not a
                    // FishingRod.
                    if (!(it is Weapon || it is Melee || it is Explosive || (it is Tool && !(it is FishingRod)))) return;
                    string lower = it.name.ToLower();
                    // Names containing any of these three substrings are dropped, using a
                    // lowercase comparison.
                    if (lower.Contains("packed") || lower.Contains("backup") || lower.Contains("reelbound")) return;
                    // HashSet.Add returns false for a repeated name, so the first item with a
                    // given name wins. Network spawnable prefabs are scanned before Resources, so
                    // their copy is the one kept.
                    if (seenNames.Add(it.name)) cachedWeaponPrefabs.Add(it);
                };
                try
                {
                    // Reads FishNet's spawnable prefab collection by index. Any exception here is
                    // swallowed, so the Resources scan below still runs.
                    if (InstanceFinder.NetworkManager != null && InstanceFinder.NetworkManager.SpawnablePrefabs != null)
                    {
                        PrefabObjects pObjs = InstanceFinder.NetworkManager.SpawnablePrefabs;
                        int count = pObjs.GetObjectCount();
                        for (int i = 0; i < count; i++)
                        {
                            NetworkObject nObj = pObjs.GetObject(false, i);
                            if (nObj != null) addItem(nObj.GetComponent<Item>());
                        }
                    }
                }
                catch { }
                // FindObjectsOfTypeAll also returns loaded assets as well as scene objects. The
                // scene check in addItem removes the scene objects.
                Item[] allItems = Resources.FindObjectsOfTypeAll<Item>();
                for (int i = 0; i < allItems.Length; i++) addItem(allItems[i]);
                // Sorted case-insensitively. debugSelectedWeaponIdx always refers to positions in
                // this sorted order.
                cachedWeaponPrefabs.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
            }
            
            // The stored index is clamped each time it is read rather than corrected. An index
            // that is too large shows the last entry; a negative one shows the first.
            string selectedDropName = cachedWeaponPrefabs.Count > 0 ? 
                cachedWeaponPrefabs[Mathf.Clamp(debugSelectedWeaponIdx, 0, cachedWeaponPrefabs.Count - 1)].name : "No Weapon Prefabs";
            Rect wpnDropButtonRect = new Rect(leftColRect.x + 12f, localLeftY, selectorW, 30f);
            DrawCartoonPill(wpnDropButtonRect, wpnDropButtonRect.Contains(Event.current.mousePosition) ? new Color(0.24f, 0.56f, 0.88f, 1f) : new Color(0.22f, 0.15f, 0.1f, 0.98f), 2f);
            DrawShadowLabel(new Rect(wpnDropButtonRect.x, wpnDropButtonRect.y, wpnDropButtonRect.width - 18f, wpnDropButtonRect.height), "ITEM: " + selectedDropName, btnStyleHdr);
            DrawShadowLabel(new Rect(wpnDropButtonRect.xMax - 20f, wpnDropButtonRect.y, 16f, wpnDropButtonRect.height), debugWeaponDropdownOpen ? "^" : "v", btnStyleHdr);
            // The toggle works only when the list has entries. Opening it closes the boss and loot
            // lists, so only one list hangs over the panel.
            if (GUI.Button(wpnDropButtonRect, GUIContent.none, GUIStyle.none) && cachedWeaponPrefabs.Count > 0)
            {
                debugWeaponDropdownOpen = !debugWeaponDropdownOpen;
                if (debugWeaponDropdownOpen) { debugBossDropdownOpen = false; debugSellDropdownOpen = false; }
            }

            Rect wpnSpawnRect = new Rect(wpnDropButtonRect.xMax + 6f, localLeftY, 90f, 30f);
            DrawCartoonPill(wpnSpawnRect, wpnSpawnRect.Contains(Event.current.mousePosition) ? new Color(0.32f, 0.86f, 0.48f, 1f) : new Color(0.16f, 0.62f, 0.3f, 1f), 2f);
            DrawShadowLabel(wpnSpawnRect, "SPAWN", btnStyleHdr);
            // Spawning needs ItemManager.Instance. Without it the click does nothing and the menu
            // stays open.
            if (GUI.Button(wpnSpawnRect, GUIContent.none, GUIStyle.none) && cachedWeaponPrefabs.Count > 0 && ItemManager.Instance != null)
            {
                Item chosen = cachedWeaponPrefabs[Mathf.Clamp(debugSelectedWeaponIdx, 0, cachedWeaponPrefabs.Count - 1)];
                Camera cam = GetPlayerCamera();
                Vector3 forward = GetTruePlayerForward();
                // The ray starts at the camera, or 1.1 above the player's feet if there is no
                // camera. The target is 1.8 ahead along the player's forward.
                Vector3 startRay = cam != null ? cam.transform.position : GetTruePlayerWorldPos() + Vector3.up * 1.1f;
                Vector3 targetPos = startRay + forward * 1.8f;
                // Snaps the item to the ground by casting from 2 above the target over 8 units and
                // placing it 0.45 above the hit. With no hit, the item keeps the height of the ray
                // start.
                if (Physics.Raycast(targetPos + Vector3.up * 2f, Vector3.down, out RaycastHit hit, 8f, -21, QueryTriggerInteraction.Ignore))
                    targetPos.y = hit.point.y + 0.45f;
                // LookRotation needs a non-zero direction, so world forward is used when the
                // player's forward is near zero.
                ItemManager.Instance.SpawnNewItem(chosen, targetPos, Quaternion.LookRotation(forward.sqrMagnitude > 0.01f ? forward : Vector3.forward));
                ShowNotification("Spawned: " + chosen.name);
                IsDebugMenuOpen = false;
            }

            // Custom Gun Weapon List
            Rect wpnListRect = Rect.zero;
            // The open weapon list is measured here, before the controls it covers are drawn. It
            // shows up to nine 26 px rows plus 8 px padding, so 20 weapons give 9 × 26 + 8 = 242
            // px.
            if (debugWeaponDropdownOpen && cachedWeaponPrefabs.Count > 0)
            {
                float itemH = 26f;
                int maxVisible = Mathf.Min(9, cachedWeaponPrefabs.Count);
                wpnListRect = new Rect(wpnDropButtonRect.x, wpnDropButtonRect.yMax + 2f, wpnDropButtonRect.width, maxVisible * itemH + 8f);
            }

            localLeftY += 38f;
            
            // The enabled state is saved here and restored once the left column is finished.
            bool prevGuiEnabledWpn = GUI.enabled;
            // While the mouse is over the open weapon list or the teleport list, the left-column
            // controls below are disabled. This stops a click on a list entry from also triggering
            // a button underneath. The teleport list's rect comes from lastNpcDropListRect, which
            // holds the previous pass's value because that list is measured further down.
            if ((debugWeaponDropdownOpen && wpnListRect.Contains(Event.current.mousePosition)) || 
                (debugNpcDropdownOpen && lastNpcDropListRect.Contains(Event.current.mousePosition)))
            {
                GUI.enabled = false;
            }

            Rect wpnUnlockRect = new Rect(leftColRect.x + 12f, localLeftY, leftWidth - 24f, 32f);
            GUI.DrawTexture(wpnUnlockRect, wpnUnlockRect.Contains(Event.current.mousePosition) ? (roundedBtnHoverTex ?? btnHoverTex) : (roundedPureBuffTex ?? pureBuffBgTex));
            GUI.Label(wpnUnlockRect, "UNLOCK ALL CUSTOM 3D GUNS", btnStyleHdr);
            // Adds only the custom gun Ids that are not already unlocked, so repeated clicks add
            // no duplicates. Each click still grants another gun token and saves.
            if (GUI.Button(wpnUnlockRect, GUIContent.none, GUIStyle.none))
            {
                for (int wi = 0; wi < CustomGuns.Length; wi++)
                {
                    if (!UnlockedCustomGuns.Contains(CustomGuns[wi].Id)) UnlockedCustomGuns.Add(CustomGuns[wi].Id);
                }
                GunTokens += 1;
                SaveCurrentProfile();
                ShowNotification("All Custom 3D Armory Items Unlocked + 1 Gun Token!");
            }

            localLeftY += 38f;

            // TOKEN & PACK GRANTS, THEN GUN EQUIP LIST
            float cellW = (leftWidth - 24f - 12f) / 4f;
            // Cells 0 and 1 grant gun tokens; cells 2 and 3 grant card packs, which are stored in
            // PerkPoints. amounts lines up with labels by index. Each cell is (320 − 24 − 12) / 4
            // = 71 px wide, with 4 px gaps.
            string[] labels = new string[] { "+1 TOKEN", "+5 TOKENS", "+1 PACK", "+5 PACKS" };
            int[] amounts = new int[] { 1, 5, 1, 5 };
            GUIStyle cellStyle = new GUIStyle(btnStyleHdr);
            cellStyle.fontSize = 9;
            for (int ci = 0; ci < 4; ci++)
            {
                bool isToken = ci < 2;
                Rect cellRect = new Rect(leftColRect.x + 12f + ci * (cellW + 4f), localLeftY, cellW, 26f);
                bool cellHover = cellRect.Contains(Event.current.mousePosition);
                Color cellBg = isToken ? (cellHover ? new Color(1f, 0.82f, 0.28f, 1f) : new Color(0.82f, 0.6f, 0.12f, 1f)) : (cellHover ? new Color(0.32f, 0.78f, 1f, 1f) : new Color(0.14f, 0.56f, 0.88f, 1f));
                DrawCartoonPill(cellRect, cellBg, 2f);
                DrawShadowLabel(cellRect, labels[ci], cellStyle);
                if (GUI.Button(cellRect, GUIContent.none, GUIStyle.none))
                {
                    // Both branches save immediately. The plural "s" is added only when the amount
                    // is above 1.
                    if (isToken) { GunTokens += amounts[ci]; SaveCurrentProfile(); ShowNotification($"DEBUG: +{amounts[ci]} Gun Token{(amounts[ci] > 1 ? "s" : "")} (now {GunTokens})"); }
                    else { PerkPoints += amounts[ci]; SaveCurrentProfile(); ShowNotification($"DEBUG: +{amounts[ci]} Card Pack{(amounts[ci] > 1 ? "s" : "")} (now {PerkPoints})"); }
                }
            }

            localLeftY += 32f;
            float listH = 134f;
            Rect wpnListViewport = new Rect(leftColRect.x + 10f, localLeftY, leftWidth - 20f, listH);
            // Row 0 is a "Standard Game Gun" entry with an empty Id, followed by one row per
            // CustomGuns entry. The content is therefore (CustomGuns.Length + 1) × 22 px tall
            // inside a 134 px viewport.
            int itemCount = 1 + CustomGuns.Length;
            float itemH2 = 22f;
            Rect wpnListContent = new Rect(0f, 0f, leftWidth - 38f, itemCount * itemH2);
            // The returned scroll position is stored back into debugWeaponListScroll. Rects drawn
            // inside the view are relative to its content area.
            debugWeaponListScroll = GUI.BeginScrollView(wpnListViewport, debugWeaponListScroll, wpnListContent);

            for (int wi = 0; wi < itemCount; wi++)
            {
                string gId = wi == 0 ? "" : CustomGuns[wi - 1].Id;
                string gName = wi == 0 ? "Standard Game Gun" : CustomGuns[wi - 1].Name;
                // A row shows as equipped when its Id equals EquippedCustomGunId. The standard row
                // matches only when that Id is the empty string.
                bool isEquipped = EquippedCustomGunId == gId;
                Rect wpnItemRect = new Rect(0f, wi * itemH2, wpnListContent.width, 20f);
                GUI.DrawTexture(wpnItemRect, isEquipped ? (roundedBuffTex ?? buffBgTex) : (wpnItemRect.Contains(Event.current.mousePosition) ? (roundedBtnHoverTex ?? btnHoverTex) : (roundedPillTex ?? pillTagTex)));
                GUIStyle wpnStyle = new GUIStyle(btnStyleHdr);
                wpnStyle.fontSize = 10;
                wpnStyle.normal.textColor = isEquipped ? new Color(0.45f, 1f, 0.7f) : Color.white;
                GUI.Label(wpnItemRect, (isEquipped ? "EQUIPPED: " : "EQUIP: ") + gName, wpnStyle);
                if (GUI.Button(wpnItemRect, GUIContent.none, GUIStyle.none))
                {
                    // Choosing a locked custom gun unlocks it first. The standard row's empty Id
                    // skips this step. This path does not save the unlock.
                    if (!string.IsNullOrEmpty(gId) && !UnlockedCustomGuns.Contains(gId)) UnlockedCustomGuns.Add(gId);
                    EnsurePlayerHasWeaponAndEquip(gId);
                    ApplyRoguelikeModifiers();
                    ShowNotification("Equipped: " + gName);
                }
            }
            GUI.EndScrollView();

            // WORLD EVENTS & SLIDERS
            localLeftY += listH + 6f;
            localLeftY += 2f;
            DrawShadowLabel(new Rect(leftColRect.x + 12f, localLeftY, leftWidth - 24f, 18f), "WORLD EVENTS & SLIDERS", wpnTitleStyle);
            localLeftY += 20f;

            // Two buttons per row, each (320 − 28) / 2 = 146 px wide with a 4 px gap.
            float evHalfW = (leftWidth - 28f) * 0.5f;
            Rect evBloomRect = new Rect(leftColRect.x + 12f, localLeftY, evHalfW, 26f);
            DrawCartoonPill(evBloomRect, evBloomRect.Contains(Event.current.mousePosition) ? new Color(0.18f, 0.88f, 0.82f, 1f) : new Color(0.1f, 0.64f, 0.62f, 1f), 2f);
            DrawShadowLabel(evBloomRect, "BLOOM", btnStyleHdr);
            if (GUI.Button(evBloomRect, GUIContent.none, GUIStyle.none)) { TriggerBioluminescentBloom(); IsDebugMenuOpen = false; }

            Rect evGullsRect = new Rect(evBloomRect.xMax + 4f, localLeftY, evHalfW, 26f);
            DrawCartoonPill(evGullsRect, evGullsRect.Contains(Event.current.mousePosition) ? new Color(0.98f, 0.72f, 0.22f, 1f) : new Color(0.76f, 0.48f, 0.12f, 1f), 2f);
            DrawShadowLabel(evGullsRect, "SEAGULLS", btnStyleHdr);
            if (GUI.Button(evGullsRect, GUIContent.none, GUIStyle.none)) { TriggerSeagullSwarm(); IsDebugMenuOpen = false; }

            localLeftY += 30f;
            Rect evFrenzyRect = new Rect(leftColRect.x + 12f, localLeftY, evHalfW, 26f);
            DrawCartoonPill(evFrenzyRect, evFrenzyRect.Contains(Event.current.mousePosition) ? new Color(0.95f, 0.35f, 0.28f, 1f) : new Color(0.74f, 0.22f, 0.18f, 1f), 2f);
            DrawShadowLabel(evFrenzyRect, "FISH FRENZY", btnStyleHdr);
            if (GUI.Button(evFrenzyRect, GUIContent.none, GUIStyle.none)) { TriggerFishFrenzy(); IsDebugMenuOpen = false; }

            Rect evStormRect = new Rect(evFrenzyRect.xMax + 4f, localLeftY, evHalfW, 26f);
            DrawCartoonPill(evStormRect, evStormRect.Contains(Event.current.mousePosition) ? new Color(0.32f, 0.56f, 0.98f, 1f) : new Color(0.16f, 0.32f, 0.68f, 1f), 2f);
            DrawShadowLabel(evStormRect, "STORMY NIGHT", btnStyleHdr);
            if (GUI.Button(evStormRect, GUIContent.none, GUIStyle.none)) { TriggerStormyNight(); IsDebugMenuOpen = false; }

            localLeftY += 30f;
            // Four buttons per row, each (320 − 36) / 4 = 71 px wide.
            float ev4W = (leftWidth - 36f) / 4f;
            Rect evPirateRect = new Rect(leftColRect.x + 12f, localLeftY, ev4W, 24f);
            DrawCartoonPill(evPirateRect, evPirateRect.Contains(Event.current.mousePosition) ? new Color(1f, 0.56f, 0.16f, 1f) : new Color(0.72f, 0.34f, 0.1f, 1f), 2f);
            DrawShadowLabel(evPirateRect, "☠ PIRATE", btnStyleHdr);
            if (GUI.Button(evPirateRect, GUIContent.none, GUIStyle.none)) { TriggerPirateParty(); IsDebugMenuOpen = false; }

            Rect evMeteorRect = new Rect(evPirateRect.xMax + 4f, localLeftY, ev4W, 24f);
            DrawCartoonPill(evMeteorRect, evMeteorRect.Contains(Event.current.mousePosition) ? new Color(0.95f, 0.42f, 0.88f, 1f) : new Color(0.62f, 0.22f, 0.58f, 1f), 2f);
            DrawShadowLabel(evMeteorRect, "METEOR", btnStyleHdr);
            if (GUI.Button(evMeteorRect, GUIContent.none, GUIStyle.none)) { TriggerMeteorShower(-1f); IsDebugMenuOpen = false; }

            Rect evEndRect = new Rect(evMeteorRect.xMax + 4f, localLeftY, ev4W, 24f);
            DrawCartoonPill(evEndRect, evEndRect.Contains(Event.current.mousePosition) ? new Color(0.55f, 0.28f, 0.24f, 1f) : new Color(0.32f, 0.18f, 0.14f, 0.98f), 2f);
            DrawShadowLabel(evEndRect, "END EVENT", btnStyleHdr);
            // END EVENT keeps the menu open. It also destroys any cobble preview object and sets
            // cobblePlaceTimer to −1.
            if (GUI.Button(evEndRect, GUIContent.none, GUIStyle.none)) { EndWorldEvent(); if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; } cobblePlaceTimer = -1f; }

            Rect evLevRect = new Rect(evEndRect.xMax + 4f, localLeftY, ev4W, 24f);
            DrawCartoonPill(evLevRect, evLevRect.Contains(Event.current.mousePosition) ? new Color(0.24f, 0.92f, 0.96f, 1f) : new Color(0.1f, 0.62f, 0.68f, 1f), 2f);
            DrawShadowLabel(evLevRect, "LEVIATHAN", btnStyleHdr);
            if (GUI.Button(evLevRect, GUIContent.none, GUIStyle.none)) { TriggerLeviathansNest(); IsDebugMenuOpen = false; }

            localLeftY += 28f;
            GUIStyle sldLabelStyle = new GUIStyle(btnStyleHdr);
            sldLabelStyle.fontSize = 10;
            sldLabelStyle.alignment = TextAnchor.MiddleLeft;

            GUI.Label(new Rect(leftColRect.x + 12f, localLeftY, 138f, 16f), $"Bloom Radius: {debugSliderBloomRadius:0.0}m", sldLabelStyle);
            // Each slider passes its own minimum and maximum: bloom radius 3–15, gull count 15–45,
            // frenzy fish 10–100, countdown 5–600 seconds. Counts are stored as floats and rounded
            // only for display.
            debugSliderBloomRadius = DrawCartoonSlider(new Rect(leftColRect.x + 150f, localLeftY + 1f, leftWidth - 164f, 16f), debugSliderBloomRadius, 3f, 15f, new Color(0.18f, 0.88f, 0.82f, 1f));
            localLeftY += 19f;

            GUI.Label(new Rect(leftColRect.x + 12f, localLeftY, 138f, 16f), $"Swarm Gulls: {Mathf.RoundToInt(debugSliderSwarmCount)}", sldLabelStyle);
            debugSliderSwarmCount = DrawCartoonSlider(new Rect(leftColRect.x + 150f, localLeftY + 1f, leftWidth - 164f, 16f), debugSliderSwarmCount, 15f, 45f, new Color(0.98f, 0.72f, 0.22f, 1f));
            localLeftY += 19f;

            GUI.Label(new Rect(leftColRect.x + 12f, localLeftY, 138f, 16f), $"Frenzy Fish: {Mathf.RoundToInt(debugSliderFrenzyCount)}", sldLabelStyle);
            debugSliderFrenzyCount = DrawCartoonSlider(new Rect(leftColRect.x + 150f, localLeftY + 1f, leftWidth - 164f, 16f), debugSliderFrenzyCount, 10f, 100f, new Color(0.95f, 0.35f, 0.28f, 1f));
            localLeftY += 19f;

            GUI.Label(new Rect(leftColRect.x + 12f, localLeftY, 88f, 16f), $"Next: {Mathf.RoundToInt(debugSliderCountdown)}s", sldLabelStyle);
            // The countdown slider only edits debugSliderCountdown. nextWorldEventCountdown
            // changes only when SET is pressed.
            debugSliderCountdown = DrawCartoonSlider(new Rect(leftColRect.x + 100f, localLeftY + 1f, leftWidth - 160f, 16f), debugSliderCountdown, 5f, 600f, new Color(0.24f, 0.68f, 0.98f, 1f));
            Rect evSetRect = new Rect(leftColRect.x + leftWidth - 56f, localLeftY - 1f, 44f, 18f);
            DrawCartoonPill(evSetRect, evSetRect.Contains(Event.current.mousePosition) ? new Color(0.32f, 0.78f, 1f, 1f) : new Color(0.14f, 0.56f, 0.88f, 1f), 1f);
            DrawShadowLabel(evSetRect, "SET", btnStyleHdr);
            if (GUI.Button(evSetRect, GUIContent.none, GUIStyle.none))
            {
                nextWorldEventCountdown = debugSliderCountdown;
                ShowNotification($"DEBUG: Next World Event in {Mathf.RoundToInt(debugSliderCountdown)}s");
            }

            localLeftY += 24f;
            
            // RE-BUILD TELEPORT NPC / ISLAND TARGETS LIST
            debugTpTargets.Clear();
            // Teleport targets are cleared and rebuilt on every pass, so islands and NPCs that
            // appear or disappear show up at once. debugSelectedNpcIdx is not adjusted and is
            // clamped wherever it is read.
            try
            {
                // IslandManager's static _instance field is read by reflection, falling back to a
                // scene search if the field does not exist. The whole island lookup shares one
                // try, so a failure leaves only NPC targets.
                FieldInfo instFld = typeof(IslandManager).GetField("_instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                IslandManager imInst = instFld != null ? instFld.GetValue(null) as IslandManager : UnityEngine.Object.FindObjectOfType<IslandManager>();
                if (imInst != null)
                {
                    // Islands are read by index up to TotalIslands through GetIslandInfo, and null
                    // entries are skipped.
                    int totalIslandsCount = IslandManager.TotalIslands;
                    FieldInfo scenesFld = typeof(IslandManager).GetField("_scenes", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    List<string> scenesList = scenesFld != null ? scenesFld.GetValue(imInst) as List<string> : null;
                    FieldInfo spawnFld = typeof(IslandInfo).GetField("_spawnPosition", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    for (int isIdx = 0; isIdx < totalIslandsCount; isIdx++)
                    {
                        IslandInfo isInfo = IslandManager.GetIslandInfo(isIdx);
                        if (isInfo != null)
                        {
                            // The default target is 2.5 above the island position. A
                            // _spawnPosition object more than 1 unit from the world origin
                            // (sqrMagnitude > 1) replaces it with that object's position plus 1.5
                            // up. A spawn object at or next to the origin is ignored.
                            Vector3 isPos = isInfo.IslandPosition + Vector3.up * 2.5f;
                            if (spawnFld != null)
                            {
                                GameObject spawnObj = spawnFld.GetValue(isInfo) as GameObject;
                                if (spawnObj != null)
                                {
                                    Vector3 customSpawn = spawnObj.transform.position;
                                    if (customSpawn.sqrMagnitude > 1f)
                                    {
                                        isPos = spawnObj.transform.position + Vector3.up * 1.5f;
                                    }
                                }
                            }
                            // The label uses the scene name at that index from _scenes when it is
                            // present and non-empty, otherwise "Island N". Index 3 with no scene
                            // name becomes "[Main] Island 3" or "[Mini] Island 3".
                            string isName = scenesList != null && isIdx < scenesList.Count && !string.IsNullOrEmpty(scenesList[isIdx]) ? scenesList[isIdx] : "Island " + isIdx;
                            string zoneType = IslandManager.IsMiniIsland((byte)isIdx) ? "Mini" : "Main";
                            // IslandIdx holds the island index, and NPC entries store −1. The
                            // TELEPORT handler uses this to decide whether to queue an island
                            // request.
                            debugTpTargets.Add(new DebugTpTarget { Label = $"[{zoneType}] {isName}", Pos = isPos, IslandIdx = isIdx });
                        }
                    }
                }
            }
            catch { }

            NPC[] activeNpcs = UnityEngine.Object.FindObjectsOfType<NPC>();
            foreach (var npc in activeNpcs)
            {
                // Only active NPCs inside a loaded scene are listed.
                if (npc != null && npc.gameObject.scene.IsValid() && npc.gameObject.activeInHierarchy)
                {
                    // The target is 2.2 units in front of the NPC and 0.4 up, rather than the
                    // NPC's own position. "(Clone)" is removed from the label.
                    Vector3 npcPos = npc.transform.position + npc.transform.forward * 2.2f + Vector3.up * 0.4f;
                    debugTpTargets.Add(new DebugTpTarget { Label = $"[NPC #{npc.ID}] {npc.name.Replace("(Clone)", "").Trim()}", Pos = npcPos, IslandIdx = -1 });
                }
            }

            // 3. TELEPORT TARGETS DROPDOWN DIRECTLY UNDER EVENTS
            float tpW = leftWidth - 24f - 96f;
            Rect npcDropRect = new Rect(leftColRect.x + 12f, localLeftY, tpW, 26f);
            string dropNpcText = debugTpTargets.Count > 0 ? debugTpTargets[Mathf.Clamp(debugSelectedNpcIdx, 0, debugTpTargets.Count - 1)].Label : "No Islands/NPCs";
            DrawCartoonPill(npcDropRect, npcDropRect.Contains(Event.current.mousePosition) ? new Color(0.22f, 0.72f, 0.68f, 1f) : new Color(0.14f, 0.36f, 0.38f, 0.98f), 2f);
            DrawShadowLabel(new Rect(npcDropRect.x, npcDropRect.y, npcDropRect.width - 18f, npcDropRect.height), "TP: " + dropNpcText, btnStyleHdr);
            DrawShadowLabel(new Rect(npcDropRect.xMax - 20f, npcDropRect.y, 16f, npcDropRect.height), debugNpcDropdownOpen ? "^" : "v", btnStyleHdr);
            // The toggle works only when targets exist. Opening it closes the weapon, boss and
            // loot lists.
            if (GUI.Button(npcDropRect, GUIContent.none, GUIStyle.none) && debugTpTargets.Count > 0)
            {
                debugNpcDropdownOpen = !debugNpcDropdownOpen;
                if (debugNpcDropdownOpen) { debugWeaponDropdownOpen = false; debugBossDropdownOpen = false; debugSellDropdownOpen = false; }
            }

            Rect npcTpRect = new Rect(npcDropRect.xMax + 6f, localLeftY, 90f, 26f);
            DrawCartoonPill(npcTpRect, npcTpRect.Contains(Event.current.mousePosition) ? new Color(0.28f, 0.88f, 0.62f, 1f) : new Color(0.14f, 0.64f, 0.42f, 1f), 2f);
            DrawShadowLabel(npcTpRect, "TELEPORT", btnStyleHdr);
            if (GUI.Button(npcTpRect, GUIContent.none, GUIStyle.none) && debugTpTargets.Count > 0)
            {
                DebugTpTarget chosen = debugTpTargets[Mathf.Clamp(debugSelectedNpcIdx, 0, debugTpTargets.Count - 1)];
                Player localP = Player.LocalPlayer;
                if (localP != null && localP.Movement != null)
                {
                    // For island targets, QueueRequest is invoked by reflection with the index as
                    // a byte before teleporting. Unlike the target-building code, there is no
                    // scene-search fallback here, so without _instance the teleport happens
                    // without a request.
                    if (chosen.IslandIdx >= 0)
                    {
                        try
                        {
                            FieldInfo instFld = typeof(IslandManager).GetField("_instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                            IslandManager imInst = instFld != null ? instFld.GetValue(null) as IslandManager : null;
                            if (imInst != null)
                            {
                                MethodInfo qrMethod = typeof(IslandManager).GetMethod("QueueRequest", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                if (qrMethod != null) qrMethod.Invoke(imInst, new object[] { (byte)chosen.IslandIdx });
                            }
                        }
                        catch { }
                    }
                    // Requires a local player with a Movement component. Otherwise nothing happens
                    // and the menu stays open.
                    localP.Movement.Teleport(chosen.Pos, true);
                    ShowNotification("TELEPORTED TO: " + chosen.Label);
                    IsDebugMenuOpen = false;
                }
            }

            Rect npcListRect = Rect.zero;
            if (debugNpcDropdownOpen && debugTpTargets.Count > 0)
            {
                float itemH = 24f;
                int maxVisible = Mathf.Min(10, debugTpTargets.Count);
                float dropH = maxVisible * itemH + 8f;
                // This list opens upward, with its bottom 2 px above the button, and shows up to
                // ten 24 px rows. With ten or more targets it is 248 px tall and starts 250 px
                // above the button.
                npcListRect = new Rect(npcDropRect.x, npcDropRect.y - dropH - 2f, npcDropRect.width, dropH);
            }
            // Saved so the hover check near the top of the left column can use this rect on the
            // next pass.
            lastNpcDropListRect = npcListRect;

            // --- 3. RIGHT COLUMN : BOSS + SELLABLE + FILTERS + CARD GALLERY GRID ---
            float col2Left = leftColRect.x + leftWidth + 16f;
            // The right column takes the remaining width: panel width minus the 320 px left column
            // and three 16 px gutters. A 1140 px panel gives 772 px.
            float col2Width = panelWidth - leftWidth - 48f;

            // Restores the enabled state saved before the left column, so the hover lock does not
            // reach the right column.
            GUI.enabled = prevGuiEnabledWpn;

            Rect rightColRect = new Rect(col2Left, panelStartY, col2Width, panelH);
            DrawCartoonInsetBox(rightColRect);

            GUIStyle inputLabelStyle = new GUIStyle(GUI.skin.label);
            inputLabelStyle.fontSize = 11;
            inputLabelStyle.fontStyle = FontStyle.Bold;
            inputLabelStyle.normal.textColor = new Color(0.85f, 0.92f, 1f);

            // SEARCH & FILTERS
            GUI.Label(new Rect(rightColRect.x + 12f, rightColRect.y + 12f, 60f, 22f), "SEARCH:", inputLabelStyle);
            // The ?? operator ensures TextField never receives null.
            debugSearchText = GUI.TextField(new Rect(rightColRect.x + 70f, rightColRect.y + 10f, 200f, 24f), debugSearchText ?? "");

            string[] rarityLabels = new string[] { "ALL", "COMMON", "UNCOMMON", "RARE", "EPIC", "LEGEND" };
            // rarityIds pairs with the six labels. −1 means no filter; 0–4 are compared against
            // (int)card.Rarity.
            int[] rarityIds = new int[] { -1, 0, 1, 2, 3, 4 };
            float fx = rightColRect.x + 282f;
            // The six filter buttons share the width remaining after a 282 px offset and a 12 px
            // margin. At 772 px each is (478 / 6) − 4 ≈ 75.7 px.
            float fw = ((col2Width - 294f) / 6f) - 4f;
            for (int fi = 0; fi < 6; fi++)
            {
                Rect fBtn = new Rect(fx + fi * (fw + 4f), rightColRect.y + 10f, fw, 24f);
                bool fActive = debugRarityFilter == rarityIds[fi];
                GUI.DrawTexture(fBtn, fActive ? (roundedBtnHoverTex ?? btnHoverTex) : (roundedPillTex ?? pillTagTex));
                GUIStyle fSt = new GUIStyle(btnStyleHdr); fSt.fontSize = 9;
                GUI.Label(fBtn, rarityLabels[fi], fSt);
                // Choosing a filter resets the gallery scroll to the top, so a shorter filtered
                // list is not left scrolled past its end.
                if (GUI.Button(fBtn, GUIContent.none, GUIStyle.none)) { debugRarityFilter = rarityIds[fi]; debugCardScroll = Vector2.zero; }
            }

            // The boss cache is built once when null. Unlike the weapon cache, an empty result
            // stays cached.
            if (cachedBossPrefabs == null)
            {
                cachedBossPrefabs = new List<Fish>();
                Fish[] allFish = Resources.FindObjectsOfTypeAll<Fish>();
                foreach (var f in allFish)
                {
                    // Keeps prefab assets with a BossType other than None, excluding names that
                    // contain "npc" or "dead". This list is not sorted or de-duplicated.
                    if (f != null && !f.gameObject.scene.IsValid() && f.BossType != BossType.None && !f.name.ToLower().Contains("npc") && !f.name.ToLower().Contains("dead"))
                    {
                        cachedBossPrefabs.Add(f);
                    }
                }
            }

            // BOSS DROPDOWN & SPAWN
            float localRightY = rightColRect.y + 40f;
            Rect bossDropButtonRect = new Rect(rightColRect.x + 12f, localRightY, 210f, 26f);
            string selectedBossName = cachedBossPrefabs.Count > 0 ? cachedBossPrefabs[Mathf.Clamp(debugSelectedBossIdx, 0, cachedBossPrefabs.Count - 1)].name : "No Boss Prefabs";
            DrawCartoonPill(bossDropButtonRect, bossDropButtonRect.Contains(Event.current.mousePosition) ? new Color(0.24f, 0.56f, 0.88f, 1f) : new Color(0.22f, 0.15f, 0.1f, 0.98f), 2f);
            DrawShadowLabel(new Rect(bossDropButtonRect.x, bossDropButtonRect.y, bossDropButtonRect.width - 18f, bossDropButtonRect.height), "BOSS: " + selectedBossName, btnStyleHdr);
            DrawShadowLabel(new Rect(bossDropButtonRect.xMax - 20f, bossDropButtonRect.y, 16f, bossDropButtonRect.height), debugBossDropdownOpen ? "^" : "v", btnStyleHdr);
            // Opening the boss list does not close the other lists; only the loot and dead-fish
            // toggles close it.
            if (GUI.Button(bossDropButtonRect, GUIContent.none, GUIStyle.none) && cachedBossPrefabs.Count > 0)
            {
                debugBossDropdownOpen = !debugBossDropdownOpen;
            }

            Rect bossSpawnRect = new Rect(bossDropButtonRect.xMax + 6f, localRightY, 118f, 26f);
            DrawCartoonPill(bossSpawnRect, bossSpawnRect.Contains(Event.current.mousePosition) ? new Color(0.98f, 0.58f, 0.14f, 1f) : new Color(0.8f, 0.42f, 0.1f, 1f), 2f);
            DrawShadowLabel(bossSpawnRect, "SPAWN BOSS", btnStyleHdr);
            // Needs at least one boss prefab and ItemManager.Instance; otherwise the click is
            // ignored.
            if (GUI.Button(bossSpawnRect, GUIContent.none, GUIStyle.none) && cachedBossPrefabs.Count > 0 && ItemManager.Instance != null)
            {
                Fish chosenBoss = cachedBossPrefabs[Mathf.Clamp(debugSelectedBossIdx, 0, cachedBossPrefabs.Count - 1)];
                // The boss is dropped 14 units ahead along the player's forward and 2 up, with no
                // ground raycast.
                Vector3 dropPos = GetTruePlayerWorldPos() + GetTruePlayerForward() * 14f + Vector3.up * 2f;
                Item rawItem = ItemManager.Instance.SpawnNewItem(chosenBoss, dropPos, Quaternion.identity);
                Creature spawnedC = rawItem as Creature;
                if (spawnedC != null)
                {
                    // HP is raised to at least 250. MaxHp 120 becomes 250; MaxHp 3000 stays 3000.
                    int mHp = Mathf.Max(250, spawnedC.MaxHp);
                    
                    // The revive steps run in order, each in its own try, so one failing call does
                    // not stop the rest: heal, the Hp setter found by reflection, the private
                    // fields, registration and fight initialization.
                    try { spawnedC.HealBoss(mHp); } catch { }
                    
                    try
                    {
                        MethodInfo setHpMethod = typeof(Creature).GetMethod("set_Hp", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (setHpMethod != null) setHpMethod.Invoke(spawnedC, new object[] { mHp });
                    }
                    catch { }
                    
                    // The Refl helpers write private fields directly: not dead, not pickable, and
                    // _localHp set to mHp. These three writes are not inside a try.
                    Refl.SetBool(spawnedC, "_localIsDead", false);
                    Refl.SetBool(spawnedC, "_canPickUp", false);
                    FieldInfo fHp = Refl.GetField(typeof(Creature), "_localHp");
                    if (fHp != null) Refl.SetInt(spawnedC, fHp, mHp);
                    
                    // Register with CreatureManager as a living creature
                    try { if (CreatureManager.Instance != null) CreatureManager.Instance.AddAliveCreature(spawnedC); } catch { }
                    
                    // Re-initialize arena combat
                    try 
                    { 
                        // BossManager is found by scene search, and InitializeBossFight is invoked
                        // on it by reflection with the new creature.
                        BossManager bm = UnityEngine.Object.FindObjectOfType<BossManager>(); 
                        if (bm != null) 
                        { 
                            MethodInfo initFight = typeof(BossManager).GetMethod("InitializeBossFight", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance); 
                            if (initFight != null) initFight.Invoke(bm, new object[] { spawnedC }); 
                        } 
                    } 
                    catch { }
                }
                // The notice and menu close happen even when the spawned item is not a Creature.
                ShowNotification("SPAWNED LIVE BOSS: " + chosenBoss.name);
                IsDebugMenuOpen = false;
            }

            // KILL ALL NPCS & CREATURES BUTTON
            float combatRowW = col2Width - (bossSpawnRect.xMax - rightColRect.x) - 18f;
            // KILL ALL and DESPAWN ALL split what is left of the row after SPAWN BOSS. At 772 px,
            // SPAWN BOSS ends 12 + 210 + 6 + 118 = 346 px in, so combatRowW = 772 − 346 − 18 = 408
            // and each button is (408 − 6) / 2 = 201 px.
            float combatBtnW = (combatRowW - 6f) * 0.5f;
            Rect killAllRect = new Rect(bossSpawnRect.xMax + 6f, localRightY, combatBtnW, 26f);
            DrawCartoonPill(killAllRect, killAllRect.Contains(Event.current.mousePosition) ? new Color(0.95f, 0.25f, 0.22f, 1f) : new Color(0.68f, 0.16f, 0.16f, 1f), 2f);
            DrawShadowLabel(killAllRect, "KILL ALL", btnStyleHdr);
            if (GUI.Button(killAllRect, GUIContent.none, GUIStyle.none))
            {
                // Kill-reward suppression is turned on, with 0.5 s in suppressKillRewardsTimer,
                // before any hit is dealt.
                suppressKillRewards = true;
                suppressKillRewardsTimer = 0.5f;
                Creature[] allCreatures = UnityEngine.Object.FindObjectsOfType<Creature>();
                int killCountAll = 0;
                Player localP = Player.LocalPlayer;
                for (int i = 0; i < allCreatures.Length; i++)
                {
                    Creature c = allCreatures[i];
                    if (c == null || c.IsDead) continue;
                    if (!c.gameObject.activeInHierarchy) continue;
                    try
                    {
                        // Each living, active creature takes a 999999 hit attributed to the local
                        // player. killCountAll counts calls that did not throw, not confirmed
                        // deaths.
                        c.LocalHit(c.transform, c.transform.position, Vector3.down, localP, 999999, true, Vector3.zero, false, false, false);
                        killCountAll++;
                    }
                    catch { }
                }
                ShowNotification($"KILLED {killCountAll} ACTIVE NPCS / CREATURES!");
            }

            // DESPAWN ALL NPCS & FISH BUTTON
            Rect despawnAllRect = new Rect(killAllRect.xMax + 6f, localRightY, combatBtnW, 26f);
            DrawCartoonPill(despawnAllRect, despawnAllRect.Contains(Event.current.mousePosition) ? new Color(0.75f, 0.35f, 0.92f, 1f) : new Color(0.46f, 0.18f, 0.62f, 1f), 2f);
            DrawShadowLabel(despawnAllRect, "DESPAWN ALL", btnStyleHdr);
            if (GUI.Button(despawnAllRect, GUIContent.none, GUIStyle.none))
            {
                int despawnCount = 0;
                Creature[] allActiveCreatures = UnityEngine.Object.FindObjectsOfType<Creature>();
                for (int i = 0; i < allActiveCreatures.Length; i++)
                {
                    Creature c = allActiveCreatures[i];
                    if (c == null) continue;
                    if (!c.gameObject.scene.IsValid()) continue;
                    if (c.GetComponentInParent<Player>() != null) continue;
                    try
                    {
                        NetworkObject nObj = c.GetComponent<NetworkObject>();
                        // A spawned network object is despawned through FishNet only when a server
                        // is running locally; otherwise the GameObject is destroyed. Prefab assets
                        // are excluded by the scene check, and anything under a Player is skipped.
                        if (nObj != null && nObj.IsSpawned && InstanceFinder.IsServerStarted)
                        {
                            nObj.Despawn();
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(c.gameObject);
                        }
                        despawnCount++;
                    }
                    catch { }
                }
                // Fish are then scanned with the same rules.
                Fish[] allActiveFish = UnityEngine.Object.FindObjectsOfType<Fish>();
                for (int i = 0; i < allActiveFish.Length; i++)
                {
                    Fish f = allActiveFish[i];
                    if (f == null) continue;
                    if (!f.gameObject.scene.IsValid()) continue;
                    if (f.GetComponentInParent<Player>() != null) continue;
                    try
                    {
                        NetworkObject nObj = f.GetComponent<NetworkObject>();
                        if (nObj != null && nObj.IsSpawned && InstanceFinder.IsServerStarted)
                        {
                            nObj.Despawn();
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(f.gameObject);
                        }
                        despawnCount++;
                    }
                    catch { }
                }

                // The gull swarm and pirate crew lists are walked backwards and each live entry is
                // destroyed. Both lists are then cleared so no destroyed references remain in
                // them.
                for (int i = swarmGulls.Count - 1; i >= 0; i--) { if (swarmGulls[i] != null && swarmGulls[i].RootObj != null) { UnityEngine.Object.Destroy(swarmGulls[i].RootObj); despawnCount++; } }
                swarmGulls.Clear();
                for (int i = pirateCrewList.Count - 1; i >= 0; i--) { if (pirateCrewList[i] != null) { UnityEngine.Object.Destroy(pirateCrewList[i].gameObject); despawnCount++; } }
                pirateCrewList.Clear();
                // The set of already-counted killed creature Ids is cleared as well.
                countedKilledCreatureIds.Clear();

                ShowNotification($"DESPAWNED {despawnCount} FISH / CREATURES / NPCS!");
            }

            // Rebuilt on every pass from allCards. Null cards are skipped, mana cards are hidden
            // until a spell weapon is unlocked, and the rarity filter and search term are applied.
            var filteredCards = new List<CardDefinition>();
            string searchTerm = (debugSearchText ?? "").Trim().ToLower();
            for (int i = 0; i < allCards.Count; i++)
            {
                CardDefinition card = allCards[i];
                if (card == null) continue;
                if (card.RequiresMana && !HasAnySpellWeaponUnlocked()) continue;
                if (debugRarityFilter >= 0 && (int)card.Rarity != debugRarityFilter) continue;
                if (!string.IsNullOrEmpty(searchTerm))
                {
                    // The search is a substring match on the lowercased title, positive text,
                    // negative text and archetype joined together. For example, "fire" matches a
                    // card whose negative text mentions fire.
                    string match = (card.Title + card.PositiveText + card.NegativeText + card.Archetype).ToLower();
                    if (!match.Contains(searchTerm)) continue;
                }
                filteredCards.Add(card);
            }

            // SELLABLE DROPDOWN & SPAWN & SPAWN ALL & DESPAWN ROW
            float sellY = rightColRect.y + 72f;
            Rect sellDropRect = new Rect(rightColRect.x + 12f, sellY, 270f, 26f);
            // The selected loot index is clamped to debugSellableNames. Entry 0 is the rupee
            // chest, and each later entry maps to meteor loot index minus one.
            string selectedSellName = debugSellableNames[Mathf.Clamp(debugSelectedSellIdx, 0, debugSellableNames.Length - 1)];
            DrawCartoonPill(sellDropRect, sellDropRect.Contains(Event.current.mousePosition) ? new Color(0.56f, 0.34f, 0.88f, 1f) : new Color(0.22f, 0.15f, 0.1f, 0.98f), 2f);
            DrawShadowLabel(new Rect(sellDropRect.x, sellDropRect.y, sellDropRect.width - 18f, sellDropRect.height), "LOOT: " + selectedSellName, btnStyleHdr);
            DrawShadowLabel(new Rect(sellDropRect.xMax - 20f, sellDropRect.y, 16f, sellDropRect.height), debugSellDropdownOpen ? "^" : "v", btnStyleHdr);
            if (GUI.Button(sellDropRect, GUIContent.none, GUIStyle.none))
            {
                debugSellDropdownOpen = !debugSellDropdownOpen;
                // Opening the loot list closes only the boss list.
                if (debugSellDropdownOpen) debugBossDropdownOpen = false;
            }

            Rect sellSpawnRect = new Rect(sellDropRect.xMax + 8f, sellY, 150f, 26f);
            DrawCartoonPill(sellSpawnRect, sellSpawnRect.Contains(Event.current.mousePosition) ? new Color(0.32f, 0.86f, 0.48f, 1f) : new Color(0.16f, 0.62f, 0.3f, 1f), 2f);
            DrawShadowLabel(sellSpawnRect, "SPAWN LOOT", btnStyleHdr);
            if (GUI.Button(sellSpawnRect, GUIContent.none, GUIStyle.none))
            {
                Camera camSpawn = GetPlayerCamera();
                Vector3 fwdSpawn = GetTruePlayerForward();
                Vector3 startRayS = camSpawn != null ? camSpawn.transform.position : GetTruePlayerWorldPos() + Vector3.up * 1.1f;
                Vector3 targetS = startRayS + fwdSpawn * 2.2f;
                
                // Ground snap casts from 4 above the target over 12 units and places the loot 0.45
                // above the hit. The spawn point is 2.2 ahead.
                if (Physics.Raycast(targetS + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 12f, -21, QueryTriggerInteraction.Ignore))
                    targetS.y = hit.point.y + 0.45f;

                if (debugSelectedSellIdx == 0)
                    BuildPirateRupeeChest(targetS);
                else
                    BuildMeteorLootItem(debugSelectedSellIdx - 1, targetS);

                ShowNotification("SPAWNED: " + selectedSellName);
                IsDebugMenuOpen = false;
            }

            float ssW = col2Width - (sellSpawnRect.xMax - rightColRect.x) - 20f;
            float ssWHalf = (ssW - 6f) * 0.5f;
            Rect sellSpawnAllRect = new Rect(sellSpawnRect.xMax + 8f, sellY, ssWHalf, 26f);
            DrawCartoonPill(sellSpawnAllRect, sellSpawnAllRect.Contains(Event.current.mousePosition) ? new Color(0.95f, 0.72f, 0.22f, 1f) : new Color(0.68f, 0.48f, 0.12f, 1f), 2f);
            DrawShadowLabel(sellSpawnAllRect, "SPAWN ALL", btnStyleHdr);
            if (GUI.Button(sellSpawnAllRect, GUIContent.none, GUIStyle.none))
            {
                Camera camS = GetPlayerCamera();
                Vector3 startS = camS != null ? camS.transform.position : GetTruePlayerWorldPos() + Vector3.up * 1.1f;
                Vector3 fwdS = GetTruePlayerForward();
                // Cross(up, forward) gives the player's horizontal right vector, used to spread
                // the items sideways.
                Vector3 rightS = Vector3.Cross(Vector3.up, fwdS).normalized;
                for (int i = 0; i < debugSellableNames.Length; i++)
                {
                    float offsetRightS = (i - 4) * 1.15f;
                    Vector3 targetS = startS + fwdS * 3.0f + rightS * offsetRightS;
                    if (Physics.Raycast(targetS + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 12f, -21, QueryTriggerInteraction.Ignore))
                        targetS.y = hit.point.y + 0.45f;
                    if (i == 0) BuildPirateRupeeChest(targetS);
                    else BuildMeteorLootItem(i - 1, targetS);
                }
                ShowNotification("SPAWNED ALL 9 CUSTOM SELLABLES!");
                IsDebugMenuOpen = false;
            }

            Rect sellDespRect = new Rect(sellSpawnAllRect.xMax + 6f, sellY, ssWHalf, 26f);
            DrawCartoonPill(sellDespRect, sellDespRect.Contains(Event.current.mousePosition) ? new Color(0.9f, 0.32f, 0.32f, 1f) : new Color(0.58f, 0.18f, 0.18f, 1f), 2f);
            DrawShadowLabel(sellDespRect, "DESPAWN ITEMS", btnStyleHdr);
            if (GUI.Button(sellDespRect, GUIContent.none, GUIStyle.none))
            {
                int despCount = 0;
                Item[] allItemsD = UnityEngine.Object.FindObjectsOfType<Item>();
                // The private _holder field is looked up once. Items whose holder is non-null
                // count as held and are kept.
                FieldInfo holderFldD = typeof(Item).GetField("_holder", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < allItemsD.Length; i++)
                {
                    Item it = allItemsD[i];
                    if (it == null) continue;
                    if (!it.gameObject.scene.IsValid()) continue;
                    // Creatures and fish are left for DESPAWN ALL, and items parented under the
                    // local player are skipped.
                    if (it is Creature || it is Fish) continue;
                    if (Player.LocalPlayer != null && it.transform.IsChildOf(Player.LocalPlayer.transform)) continue;
                    if (holderFldD != null && holderFldD.GetValue(it) != null) continue;
                    // Remaining loose items go through SafeDespawnItem, and each call counts as
                    // one despawn.
                    SafeDespawnItem(it);
                    despCount++;
                }
                // Custom MeteorLootItem and PirateRupeeChest objects are then destroyed directly
                // and added to the same count.
                var allMeteorLoot = UnityEngine.Object.FindObjectsOfType<MeteorLootItem>();
                for (int i = 0; i < allMeteorLoot.Length; i++) { if (allMeteorLoot[i] != null) { UnityEngine.Object.Destroy(allMeteorLoot[i].gameObject); despCount++; } }
                var allRupeeChests = UnityEngine.Object.FindObjectsOfType<PirateRupeeChest>();
                for (int i = 0; i < allRupeeChests.Length; i++) { if (allRupeeChests[i] != null) { UnityEngine.Object.Destroy(allRupeeChests[i].gameObject); despCount++; } }
                ShowNotification(despCount > 0 ? $"Despawned {despCount} ground item(s)!" : "No ground items to despawn!");
            }

            // DROPDOWN LIST AREAS (drawn later, in front of the card gallery)
            Rect bossDropListRect = Rect.zero;
            Rect sellDropListRect = Rect.zero;
            Rect deadFishDropListRect = Rect.zero;
            // These three rects and the hover flag are worked out before the dead-fish controls,
            // effect row and gallery, so an open list can disable what lies under it. The lists
            // themselves are drawn at the end.
            bool mouseOverVeryFrontDropdown = false;

            if (debugBossDropdownOpen && cachedBossPrefabs != null && cachedBossPrefabs.Count > 0)
            {
                float itemH = 26f;
                int maxVisible = Mathf.Min(10, cachedBossPrefabs.Count);
                bossDropListRect = new Rect(bossDropButtonRect.x, bossDropButtonRect.yMax + 2f, bossDropButtonRect.width, maxVisible * itemH + 8f);
                // Any open front list under the mouse sets the hover flag.
                if (bossDropListRect.Contains(Event.current.mousePosition)) mouseOverVeryFrontDropdown = true;
            }

            if (debugSellDropdownOpen)
            {
                float itemH = 26f;
                // The loot list shows every name without scrolling, so its height is count × 26 +
                // 8.
                sellDropListRect = new Rect(sellDropRect.x, sellDropRect.yMax + 2f, sellDropRect.width, debugSellableNames.Length * itemH + 8f);
                if (sellDropListRect.Contains(Event.current.mousePosition)) mouseOverVeryFrontDropdown = true;
            }

            // BUILD RUNTIME DEAD FISH PREFAB CACHE
            if (cachedDeadFishPrefabs == null)
            {
                // Built once when null. Keeps non-boss prefab assets whose name does not contain
                // "npc", unique by exact name, sorted case-insensitively.
                cachedDeadFishPrefabs = new List<Fish>();
                Fish[] allFishPrefabs = Resources.FindObjectsOfTypeAll<Fish>();
                HashSet<string> seenFishNames = new HashSet<string>();
                for (int i = 0; i < allFishPrefabs.Length; i++)
                {
                    Fish f = allFishPrefabs[i];
                    if (f == null) continue;
                    if (f.gameObject.scene.IsValid()) continue; // MUST BE PREFAB
                    if (f.BossType != BossType.None) continue; // Exclude bosses
                    string lowerName = f.name ?? "";
                    if (lowerName.ToLower().Contains("npc")) continue; // Strictly exclude NPC fish

                    if (seenFishNames.Add(lowerName))
                    {
                        cachedDeadFishPrefabs.Add(f);
                    }
                }
                cachedDeadFishPrefabs.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
            }

            float deadY = rightColRect.y + 134f;
            Rect deadFishDropRect = new Rect(rightColRect.x + 12f, deadY, 270f, 26f);

            if (debugDeadFishDropdownOpen && cachedDeadFishPrefabs.Count > 0)
            {
                float itemH = 26f;
                int maxVisible = Mathf.Min(10, cachedDeadFishPrefabs.Count);
                // Up to ten 26 px rows are visible. Longer lists scroll inside this rect when
                // drawn.
                deadFishDropListRect = new Rect(deadFishDropRect.x, deadFishDropRect.yMax + 2f, deadFishDropRect.width, maxVisible * itemH + 8f);
                if (deadFishDropListRect.Contains(Event.current.mousePosition)) mouseOverVeryFrontDropdown = true;
            }

            bool prevGuiEnabledVeryFront = GUI.enabled;
            // While the mouse is over an open front list, the dead-fish controls, effect row and
            // card gallery are disabled. The saved state is restored just before the lists are
            // drawn.
            if (mouseOverVeryFrontDropdown)
            {
                GUI.enabled = false;
            }

            string deadFishSelText = cachedDeadFishPrefabs.Count > 0 ? cachedDeadFishPrefabs[Mathf.Clamp(debugSelectedDeadFishIdx, 0, cachedDeadFishPrefabs.Count - 1)].name : "No Fish Prefabs";
            DrawCartoonPill(deadFishDropRect, deadFishDropRect.Contains(Event.current.mousePosition) ? new Color(0.18f, 0.54f, 0.72f, 1f) : new Color(0.22f, 0.15f, 0.1f, 0.98f), 2f);
            DrawShadowLabel(new Rect(deadFishDropRect.x, deadFishDropRect.y, deadFishDropRect.width - 18f, deadFishDropRect.height), "DEAD FISH: " + deadFishSelText, btnStyleHdr);
            DrawShadowLabel(new Rect(deadFishDropRect.xMax - 20f, deadFishDropRect.y, 16f, deadFishDropRect.height), debugDeadFishDropdownOpen ? "^" : "v", btnStyleHdr);
            // Opening the dead-fish list closes the boss and loot lists.
            if (GUI.Button(deadFishDropRect, GUIContent.none, GUIStyle.none) && cachedDeadFishPrefabs.Count > 0)
            {
                debugDeadFishDropdownOpen = !debugDeadFishDropdownOpen;
                if (debugDeadFishDropdownOpen) { debugBossDropdownOpen = false; debugSellDropdownOpen = false; }
            }

            Rect deadFishSpawnRect = new Rect(deadFishDropRect.xMax + 8f, deadY, 150f, 26f);
            DrawCartoonPill(deadFishSpawnRect, deadFishSpawnRect.Contains(Event.current.mousePosition) ? new Color(0.32f, 0.86f, 0.48f, 1f) : new Color(0.16f, 0.62f, 0.3f, 1f), 2f);
            DrawShadowLabel(deadFishSpawnRect, "SPAWN DEAD FISH", btnStyleHdr);
            // The fish is spawned 1.8 ahead, snapped by a cast from 3 above over 10 units, and
            // placed 0.35 above the hit.
            if (GUI.Button(deadFishSpawnRect, GUIContent.none, GUIStyle.none) && cachedDeadFishPrefabs.Count > 0 && ItemManager.Instance != null)
            {
                Fish chosen = cachedDeadFishPrefabs[Mathf.Clamp(debugSelectedDeadFishIdx, 0, cachedDeadFishPrefabs.Count - 1)];
                Camera camS = GetPlayerCamera();
                Vector3 fwdS = GetTruePlayerForward();
                Vector3 startS = camS != null ? camS.transform.position : GetTruePlayerWorldPos() + Vector3.up * 1.1f;
                Vector3 targetS = startS + fwdS * 1.8f;
                if (Physics.Raycast(targetS + Vector3.up * 3f, Vector3.down, out RaycastHit hit, 10f, -21, QueryTriggerInteraction.Ignore))
                    targetS.y = hit.point.y + 0.35f;

                Item rawItem = ItemManager.Instance.SpawnNewItem(chosen, targetS, Quaternion.identity);
                Creature cSpawn = rawItem as Creature;
                if (cSpawn != null)
                {
                    try
                    {
                        // If the creature has no bait, the first BaitInfo returned from memory is
                        // assigned. No ordering is applied to that list.
                        if (cSpawn.BaitForCreature == null)
                        {
                            BaitInfo[] baitList = Resources.FindObjectsOfTypeAll<BaitInfo>();
                            if (baitList != null && baitList.Length > 0)
                            {
                                cSpawn.SetBaitUsed(baitList[0]);
                            }
                        }
                    }
                    catch { }

                    // The fish is then killed several ways, each allowed to fail independently:
                    // ServerKillOnSpawn, the dead flag, pick-up enabled, HP set to zero, and a
                    // final 999999 hit from the local player.
                    try { cSpawn.ServerKillOnSpawn(); } catch { }
                    Refl.SetBool(cSpawn, "_localIsDead", true);
                    Refl.SetBool(cSpawn, "_canPickUp", true);
                    FieldInfo localHpFld = Refl.GetField(typeof(Creature), "_localHp");
                    if (localHpFld != null) Refl.SetInt(cSpawn, localHpFld, 0);

                    try { cSpawn.LocalHit(cSpawn.transform, cSpawn.transform.position, Vector3.down, Player.LocalPlayer, 999999, true, Vector3.zero, false, false, false); } catch { }
                }
                ShowNotification("SPAWNED DEAD FISH: " + chosen.name);
                IsDebugMenuOpen = false;
            }

            // EFFECT TEST ROW (inside right col below loot spawn)
            float evLocY = rightColRect.y + 104f;
            // Each label's index decides which effect branch runs below.
            string[] rowLabels = new string[] { "❄ CRYO", "TESLA", "ORB", "THORNS", "BOOM", "VORTEX", "COINS", "BLOODLUST" };
            // Eight buttons share the column width minus 20 px and seven 4 px gaps. At 772 px each
            // is 724 / 8 = 90.5 px.
            float rowBtnW = ((col2Width - 20f) - (rowLabels.Length - 1) * 4f) / rowLabels.Length;
            GUIStyle rowStyle = new GUIStyle(btnStyleHdr); rowStyle.fontSize = 9;

            for (int ri = 0; ri < rowLabels.Length; ri++)
            {
                Rect rBtn = new Rect(rightColRect.x + 10f + ri * (rowBtnW + 4f), evLocY, rowBtnW, 24f);
                DrawCartoonPill(rBtn, rBtn.Contains(Event.current.mousePosition) ? new Color(0.26f, 0.68f, 0.96f, 1f) : new Color(0.18f, 0.24f, 0.34f, 1f), 2f);
                DrawShadowLabel(rBtn, rowLabels[ri], rowStyle);
                if (GUI.Button(rBtn, GUIContent.none, GUIStyle.none))
                {
                    Player localP = Player.LocalPlayer;
                    Camera camL = GetPlayerCamera();
                    // The test point is 4.5 ahead of the camera, else 4.5 ahead of the local
                    // player, else the world origin.
                    Vector3 targetL = camL != null ? camL.transform.position + camL.transform.forward * 4.5f : localP != null ? localP.transform.position + localP.transform.forward * 4.5f : Vector3.zero;
                    
                    // Branches that need the local player do nothing when it is null.
                    if (ri == 0) // CRYO
                    {
                        Creature closestC = null; float closestDist = 999f;
                        Creature[] creatures = UnityEngine.Object.FindObjectsOfType<Creature>();
                        // Finds the living creature nearest the test point. The initial distance
                        // of 999 limits the search to creatures closer than that.
                        for (int ci = 0; ci < creatures.Length; ci++) { if (creatures[ci] != null && !creatures[ci].IsDead) { float dist = Vector3.Distance(targetL, creatures[ci].transform.position); if (dist < closestDist) { closestDist = dist; closestC = creatures[ci]; } } }
                        // An existing freeze is refreshed to 5 s; otherwise the component is added
                        // with its own defaults. With no creature found, an ice-cube visual is
                        // built at the point and destroyed after 2.5 s.
                        if (closestC != null) { CryoFreezeEffect freeze = closestC.GetComponent<CryoFreezeEffect>(); if (freeze != null) freeze.FreezeTimer = 5.0f; else closestC.gameObject.AddComponent<CryoFreezeEffect>(); }
                        else { GameObject dummyFX = BuildDetailedIceCube(null, targetL, new Vector3(1.15f, 1.3f, 1.15f)); UnityEngine.Object.Destroy(dummyFX, 2.5f); }
                    }
                    else if (ri == 1 && localP != null) // TESLA
                    {
                        // Draws an arc from the player's chest height to the test point, then
                        // applies or refreshes a 4 s shock on the nearest living creature, found
                        // the same way as for CRYO.
                        SpawnJaggedLightningArc(localP.transform.position + Vector3.up * 1.2f, targetL);
                        Creature closestC = null; float closestDist = 999f;
                        Creature[] creatures = UnityEngine.Object.FindObjectsOfType<Creature>();
                        for (int ci = 0; ci < creatures.Length; ci++) { if (creatures[ci] != null && !creatures[ci].IsDead) { float dist = Vector3.Distance(targetL, creatures[ci].transform.position); if (dist < closestDist) { closestDist = dist; closestC = creatures[ci]; } } }
                        if (closestC != null) { TeslaShockWrapEffect tesla = closestC.GetComponent<TeslaShockWrapEffect>(); if (tesla != null) tesla.Duration = 4.0f; else closestC.gameObject.AddComponent<TeslaShockWrapEffect>(); }
                    }
                    else if (ri == 2 && localP != null) // ORB
                    {
                        SpawnHomingBloodOrb(targetL, localP, 10, false);
                    }
                    else if (ri == 3 && localP != null) // THORNS
                    {
                        Vector3 centerHitL = localP.transform.position + Vector3.up * 0.9f;
                        SpawnShockwaveRing3D(centerHitL, new Color(0.75f, 0.22f, 0.95f, 0.8f), 3.2f, 0.3f);
                        // Ten spikes are placed every 0.2π rad (36°) around a full circle, tilted
                        // slightly upward by the 0.2 y component before normalizing, and launched
                        // at speed 14.
                        for (int s = 0; s < 10; s++) { float ang = s * (Mathf.PI * 0.2f); Vector3 sDir = new Vector3(Mathf.Cos(ang), 0.2f, Mathf.Sin(ang)).normalized; Spawn3DFxPart(PrimitiveType.Cube, centerHitL + sDir * 0.3f, Quaternion.LookRotation(sDir), new Vector3(0.06f, 0.06f, 0.38f), new Color(0.78f, 0.22f, 0.96f), 0.45f, sDir * 14f, false); }
                    }
                    else if (ri == 4 && localP != null) // BOOM
                    {
                        TriggerVolatileExplosion(targetL, localP);
                    }
                    else if (ri == 5) // VORTEX
                    {
                        // Creates a bare GameObject carrying the vortex component at the test
                        // point. No lifetime is set here.
                        GameObject vortexObj = new GameObject("Reelbound_TestVortex"); vortexObj.transform.position = targetL; vortexObj.AddComponent<AbyssalVortexEffect>();
                    }
                    else if (ri == 6) // COINS
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            // Eight coins with yaw in 45° steps and a random upward velocity.
                            Spawn3DFxPart(PrimitiveType.Cylinder, targetL, Quaternion.Euler(90, i * 45, 0), new Vector3(0.32f, 0.055f, 0.32f), new Color(1f, 0.88f, 0.22f), 0.95f, new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), UnityEngine.Random.Range(4.5f, 7.5f), UnityEngine.Random.Range(-2.5f, 2.5f)), true);
                        }
                    }
                    else if (ri == 7) // BLOODLUST
                    {
                        // Forces Bloodlust on through the override flag and restarts its timer at
                        // zero.
                        debugBloodlustOverride = true;
                        isBloodlustActive = true;
                        bloodlustActiveTimer = 0f;
                        ShowNotification("DEBUG: Bloodlust Pulse Activated (15s)!");
                    }
                }
            }

            // 3-COLUMN x N-ROW card gallery grid
            Rect cardGalleryRect = new Rect(rightColRect.x + 10f, rightColRect.y + 166f, col2Width - 20f, panelH - 176f);
            int colsG = 3;
            float cardGapG = 14f;
            float chipHeightG = 16f;
            float galleryOuterPadG = 10f;
            // Three columns share the gallery width minus 20 px for the scrollbar, two 10 px outer
            // pads and two 14 px gaps. A 752 px gallery gives (752 − 20 − 20 − 28) / 3 = 228 px
            // cards.
            float galleryCardWidth = (cardGalleryRect.width - 20f - (galleryOuterPadG * 2f) - (cardGapG * (colsG - 1))) / colsG;
            float galleryCardHeight = 292f;
            // Rows round up: 10 cards give 4 rows.
            int galleryRows = Mathf.CeilToInt(filteredCards.Count / (float)colsG);
            // Content height is the pads plus row heights plus 16 px between rows. Four rows give
            // 10 + 1168 + 48 + 10 = 1236. It is never less than the viewport height.
            float contentHeightG = galleryOuterPadG + (galleryRows * galleryCardHeight) + (Mathf.Max(0, galleryRows - 1) * chipHeightG) + galleryOuterPadG;
            Rect cardGalleryContent = new Rect(0f, 0f, cardGalleryRect.width - 20f, Mathf.Max(cardGalleryRect.height, contentHeightG));

            debugCardScroll = GUI.BeginScrollView(cardGalleryRect, debugCardScroll, cardGalleryContent);

            // Unscaled time keeps hover easing running regardless of Time.timeScale. Capping it at
            // 0.05 s stops a slow frame from jumping the animation.
            float dtEase = Mathf.Min(0.05f, Time.unscaledDeltaTime);
            for (int i = 0; i < filteredCards.Count; i++)
            {
                CardDefinition card = filteredCards[i];
                int col = i % colsG;
                int row = i / colsG;

                Rect cr = new Rect(galleryOuterPadG + col * (galleryCardWidth + cardGapG), galleryOuterPadG + row * (galleryCardHeight + chipHeightG), galleryCardWidth, galleryCardHeight);
                // Cards more than 40 px outside the visible window are skipped entirely, so they
                // neither animate nor take clicks on this pass.
                if (cr.yMax < debugCardScroll.y - 40f || cr.y > debugCardScroll.y + cardGalleryRect.height + 40f) continue;

                bool isOwned = ActivePerks.Contains(card);
                bool hover = cr.Contains(Event.current.mousePosition);
                // Hover progress is stored in the shared prestigeCardHoverAnims dictionary under
                // "f12_" plus the card Id.
                string hKey = "f12_" + card.Id;
                float hAnim = prestigeCardHoverAnims.ContainsKey(hKey) ? prestigeCardHoverAnims[hKey] : 0f;
                // Moves at 7.5 per second, so going from 0 to 1 takes at least about 0.13 s.
                hAnim = Mathf.MoveTowards(hAnim, hover ? 1f : 0f, dtEase * 7.5f);
                prestigeCardHoverAnims[hKey] = hAnim;

                string buttonText = isOwned ? "ALREADY OWNED" : "+ ADD CARD";
                Color customBtnBg = isOwned ? new Color(0.14f, 0.56f, 0.36f, 0.96f) : new Color(0.12f, 0.44f, 0.78f, 0.96f);
                
                // The remove button sits in the card's top-right corner and only exists for owned
                // cards.
                Rect removeRect = new Rect(cr.xMax - 54f, cr.y + 6f, 48f, 20f);
                bool isHoverRemove = isOwned && removeRect.Contains(Event.current.mousePosition);

                bool clicked = DrawFullVisualDeckCard(card, cr, hAnim, false, isOwned, buttonText, customBtnBg, i, false, null);

                // A card is added only when it is not owned and the click is not over the remove
                // rect.
                if (clicked && !isHoverRemove && !isOwned)
                {
                    ActivePerks.Add(card);
                    // Some card Ids set ability flags or grant extras when added, matched by exact
                    // Id string.
                    if (card.Id == "faustian_bargain")
                    {
                        HasFaustianBargain = true;
                        // Each add of this card grants two more rerolls.
                        RerollsRemaining += 2;
                    }
                    else if (card.Id == "aegis_soulbound")
                    {
                        HasSoulboundAegis = true;
                        // Adding the aegis resets its revive-used flag and clears
                        // SteelHeartStacks.
                        HasUsedSoulboundRevive = false;
                        SteelHeartStacks = 0;
                    }
                    else if (card.Id == "glass_cannon")
                    {
                        HasGlassCannon = true;
                    }
                    else if (card.Id == "muramasa_katana")
                    {
                        HasKatanaTransformation = true;
                    }
                    else if (card.Id == "dragons_breath_shotgun")
                    {
                        HasDragonsBreathFire = true;
                    }
                    else if (card.Id == "thunderstrike_hammer")
                    {
                        HasThunderstrikeCore = true;
                    }
                    else if (card.Id == "praise_the_gods")
                    {
                        HasPraiseTheGods = true;
                    }
                    else if (card.Id == "twin_titans")
                    {
                        BroadcastLobbyTwinTitansUnlock();
                    }
                    else if (card.Id == "alchemists_spark")
                    {
                        // Awards one bonus card: Uncommon or Rare at even odds. The bonus is
                        // skipped if it is null or already owned, and the exclusion list passed is
                        // empty.
                        CardRarity targetRarity = UnityEngine.Random.value > 0.5f ? CardRarity.Uncommon : CardRarity.Rare;
                        CardDefinition awarded = GetCardByRarity(targetRarity, IsWeaponUnlockedForPlayer(), new List<string>());
                        if (awarded != null && !ActivePerks.Contains(awarded)) ActivePerks.Add(awarded);
                    }
                    else if (card.Id == "astral_shard")
                    {
                        // Same bonus pattern, with Rare or Epic at even odds.
                        CardRarity targetRarity = UnityEngine.Random.value > 0.5f ? CardRarity.Rare : CardRarity.Epic;
                        CardDefinition awarded = GetCardByRarity(targetRarity, IsWeaponUnlockedForPlayer(), new List<string>());
                        if (awarded != null && !ActivePerks.Contains(awarded)) ActivePerks.Add(awarded);
                    }
                    else if (card.Id == "pandoras_mystery_box")
                    {
                        // Legendary when Random.value exceeds 0.8 (about one in five), otherwise
                        // Epic.
                        CardRarity targetRarity = UnityEngine.Random.value > 0.8f ? CardRarity.Legendary : CardRarity.Epic;
                        CardDefinition awarded = GetCardByRarity(targetRarity, IsWeaponUnlockedForPlayer(), new List<string>());
                        if (awarded != null && !ActivePerks.Contains(awarded)) ActivePerks.Add(awarded);
                    }

                    // After any add, deltas are recomputed, modifiers reapplied and the profile
                    // saved, in that order.
                    RecomputeDeltas();
                    ApplyRoguelikeModifiers();
                    SaveCurrentProfile();
                    ShowNotification($"Added Card: {card.Title}");
                }

                if (isOwned)
                {
                    Color removeBg = removeRect.Contains(Event.current.mousePosition) ? new Color(0.95f, 0.28f, 0.24f, 1f) : new Color(0.68f, 0.16f, 0.16f, 0.96f);
                    DrawCartoonPill(removeRect, removeBg, 2f);
                    GUIStyle ts = new GUIStyle(btnStyleHdr);
                    ts.fontSize = 9;
                    DrawShadowLabel(removeRect, "- REM", ts);
                    if (GUI.Button(removeRect, GUIContent.none, GUIStyle.none))
                    {
                        // Removing only takes the card out of ActivePerks and then recomputes,
                        // reapplies and saves. Flags set by the add branches are not touched here.
                        ActivePerks.Remove(card);
                        RecomputeDeltas();
                        ApplyRoguelikeModifiers();
                        SaveCurrentProfile();
                        ShowNotification($"Removed Card: {card.Title}");
                    }
                }
            }

            RenderActiveBorderParticles();

            // Once the gallery ends, the enabled state saved before the front lists is restored,
            // so list entries accept clicks even while the mouse is over them.
            GUI.EndScrollView();

            // DRAW THE OPEN DROPDOWN MENUS AFTER THE CARD GALLERY SO THEY RENDER IN FRONT
            GUI.enabled = prevGuiEnabledVeryFront;
            // Drawn after the gallery so it appears on top. Only the first maxVisible boss entries
            // are drawn, without a scroll view.
            if (debugBossDropdownOpen && cachedBossPrefabs != null && cachedBossPrefabs.Count > 0)
            {
                float itemH = 26f;
                int maxVisible = Mathf.Min(10, cachedBossPrefabs.Count);
                
                Rect dropRect = bossDropListRect;
                DrawCartoonWoodPanel(dropRect, 3f);
                
                for (int j = 0; j < maxVisible; j++)
                {
                    Rect itemRect = new Rect(dropRect.x + 4f, dropRect.y + 4f + j * itemH, dropRect.width - 8f, itemH - 2f);
                    bool isItemHover = itemRect.Contains(Event.current.mousePosition);
                    // The hovered row and the selected row both get a highlight pill, in different
                    // shades.
                    if (isItemHover || j == debugSelectedBossIdx)
                    {
                        DrawCartoonPill(itemRect, isItemHover ? new Color(0.24f, 0.68f, 0.98f, 1f) : new Color(0.14f, 0.5f, 0.78f, 1f), 1f);
                    }
                    DrawShadowLabel(itemRect, cachedBossPrefabs[j].name, btnStyleHdr);
                    if (GUI.Button(itemRect, GUIContent.none, GUIStyle.none))
                    {
                        // Picking an entry stores its index and closes the list on the same click.
                        debugSelectedBossIdx = j;
                        debugBossDropdownOpen = false;
                    }
                }
            }

            if (debugSellDropdownOpen)
            {
                float itemH = 26f;
                Rect dropRect = sellDropListRect;
                DrawCartoonWoodPanel(dropRect, 3f);
                
                // The loot list draws every name at a fixed height, matching the rect measured
                // earlier.
                for (int j = 0; j < debugSellableNames.Length; j++)
                {
                    Rect itemRect = new Rect(dropRect.x + 4f, dropRect.y + 4f + j * itemH, dropRect.width - 8f, itemH - 2f);
                    bool isItemHover = itemRect.Contains(Event.current.mousePosition);
                    if (isItemHover || j == debugSelectedSellIdx)
                    {
                        DrawCartoonPill(itemRect, isItemHover ? new Color(0.56f, 0.34f, 0.88f, 1f) : new Color(0.38f, 0.22f, 0.66f, 1f), 1f);
                    }
                    DrawShadowLabel(itemRect, debugSellableNames[j], btnStyleHdr);
                    if (GUI.Button(itemRect, GUIContent.none, GUIStyle.none))
                    {
                        debugSelectedSellIdx = j;
                        debugSellDropdownOpen = false;
                    }
                }
            }

            // DRAW OPEN SCROLLABLE DEAD FISH PREFAB DROPDOWN LIST
            if (debugDeadFishDropdownOpen && cachedDeadFishPrefabs != null && cachedDeadFishPrefabs.Count > 0)
            {
                float itemH = 26f;
                
                Rect dropRect = deadFishDropListRect;
                DrawCartoonWoodPanel(dropRect, 3f);

                // The dead-fish list scrolls inside its panel. The content is 18 px narrower than
                // the view to leave room for the vertical scrollbar, and row rects are relative to
                // the content.
                Rect deadScrollViewRect = new Rect(dropRect.x + 4f, dropRect.y + 4f, dropRect.width - 8f, dropRect.height - 8f);
                Rect deadScrollContent = new Rect(0f, 0f, deadScrollViewRect.width - 18f, cachedDeadFishPrefabs.Count * itemH);
                // The scroll offset is kept in debugDeadFishDropScroll between passes.
                debugDeadFishDropScroll = GUI.BeginScrollView(deadScrollViewRect, debugDeadFishDropScroll, deadScrollContent);

                for (int j = 0; j < cachedDeadFishPrefabs.Count; j++)
                {
                    Rect itemRect = new Rect(0f, j * itemH, deadScrollContent.width, itemH - 2f);
                    bool isItemHover = itemRect.Contains(Event.current.mousePosition);
                    if (isItemHover || j == debugSelectedDeadFishIdx)
                    {
                        DrawCartoonPill(itemRect, isItemHover ? new Color(0.18f, 0.66f, 0.88f, 1f) : new Color(0.14f, 0.44f, 0.64f, 1f), 1f);
                    }
                    DrawShadowLabel(itemRect, cachedDeadFishPrefabs[j].name, btnStyleHdr);
                    if (GUI.Button(itemRect, GUIContent.none, GUIStyle.none))
                    {
                        debugSelectedDeadFishIdx = j;
                        debugDeadFishDropdownOpen = false;
                    }
                }
                GUI.EndScrollView();
            }

            // DRAW OPEN SCROLLABLE CUSTOM 3D WEAPON DROPDOWN LIST
            if (debugWeaponDropdownOpen && cachedWeaponPrefabs != null && cachedWeaponPrefabs.Count > 0)
            {
                float itemH = 26f;
                Rect dropRect = wpnListRect;
                DrawCartoonWoodPanel(dropRect, 3f);

                // The weapon list uses the rect measured before the left-column controls and
                // scrolls through every cached prefab, leaving 16 px for the scrollbar.
                Rect innerList = new Rect(dropRect.x + 4f, dropRect.y + 4f, dropRect.width - 8f, dropRect.height - 8f);
                Rect fullContent = new Rect(0f, 0f, innerList.width - 16f, cachedWeaponPrefabs.Count * itemH);
                debugWeaponDropScroll = GUI.BeginScrollView(innerList, debugWeaponDropScroll, fullContent);

                for (int j = 0; j < cachedWeaponPrefabs.Count; j++)
                {
                    Rect itemRect = new Rect(0f, j * itemH, fullContent.width, itemH - 2f);
                    bool isItemHover = itemRect.Contains(Event.current.mousePosition);
                    if (isItemHover || j == debugSelectedWeaponIdx)
                    {
                        DrawCartoonPill(itemRect, isItemHover ? new Color(0.24f, 0.68f, 0.98f, 1f) : new Color(0.14f, 0.5f, 0.78f, 1f), 1f);
                    }
                    DrawShadowLabel(itemRect, cachedWeaponPrefabs[j].name, btnStyleHdr);
                    if (GUI.Button(itemRect, GUIContent.none, GUIStyle.none))
                    {
                        debugSelectedWeaponIdx = j;
                        debugWeaponDropdownOpen = false;
                    }
                }
                GUI.EndScrollView();
            }

            // DRAW OPEN TELEPORT NPC LIST
            if (debugNpcDropdownOpen && debugTpTargets.Count > 0)
            {
                float itemH = 24f;
                // Uses the rect measured when the teleport button was laid out, so the list is
                // drawn above that button.
                Rect dropRect = npcListRect;
                DrawCartoonWoodPanel(dropRect, 3f);

                Rect innerList = new Rect(dropRect.x + 4f, dropRect.y + 4f, dropRect.width - 8f, dropRect.height - 8f);
                Rect fullContent = new Rect(0f, 0f, innerList.width - 16f, debugTpTargets.Count * itemH);
                // All targets scroll within a box of at most ten visible rows. The offset persists
                // in debugNpcDropScroll.
                debugNpcDropScroll = GUI.BeginScrollView(innerList, debugNpcDropScroll, fullContent);

                for (int j = 0; j < debugTpTargets.Count; j++)
                {
                    Rect itemRect = new Rect(0f, j * itemH, fullContent.width, itemH - 2f);
                    bool isItemHover = itemRect.Contains(Event.current.mousePosition);
                    if (isItemHover || j == debugSelectedNpcIdx)
                    {
                        DrawCartoonPill(itemRect, isItemHover ? new Color(0.22f, 0.72f, 0.68f, 1f) : new Color(0.14f, 0.5f, 0.48f, 1f), 1f);
                    }
                    DrawShadowLabel(itemRect, debugTpTargets[j].Label, btnStyleHdr);
                    if (GUI.Button(itemRect, GUIContent.none, GUIStyle.none))
                    {
                        debugSelectedNpcIdx = j;
                        debugNpcDropdownOpen = false;
                    }
                }
                GUI.EndScrollView();
            }
        }
    }
}

/*
 * Draws the custom-gun hotbar drawer and the four-sector radial weapon wheel with immediate-mode
 * GUI, plus a horizontal slider, a golden secret-card unlock overlay, a typed prefab spawner and a
 * developer infinite-ammo refill. The hotbar and the wheel both read the shared UnlockedCustomGuns
 * list and EquippedCustomGunId. Only the wheel changes the loadout, through
 * EnsurePlayerHasWeaponAndEquip followed by ApplyRoguelikeModifiers when a sector is clicked.
 * Animation progress lives in fields such as customHotbarAnim, radialScaleProgress and
 * sunUnlockAnimTimer, which these draw methods only read; the exception is the hotbar's scroll
 * slide, which it eases itself. The GUI methods use Event.current, GUI.color and GUI.matrix, so
 * they belong in an OnGUI pass.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using FishNet.Object;
using FishNet.Connection;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace HowToFishRoguelike
{
    // ========================================================
    // MAIN PLUGIN ENTRY
    // ========================================================
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Keyed by weapon instance ID, holds the highest Ammo value seen on that weapon, which the
        /// debug refill treats as its magazine size.
        /// </summary>
        private static readonly Dictionary<int, int> debugVanillaMaxMagSeen = new Dictionary<int, int>();


        /// <summary>
        /// Opening progress of the radial wheel, clamped to 0..1 when read; the wheel is 400px at 1
        /// and is skipped below 0.05, where it would be under 20px.
        /// </summary>
        private float radialScaleProgress = 0f;

        /// <summary>
        /// Reflected field read from a weapon's Attachments to get its default magazine size; while
        /// it is null the refill assumes 12.
        /// </summary>
        private static FieldInfo f_defaultAmmoPerMag = null;

        // ========================================================
        // SECRET UNLOCK CEREMONY
        // ========================================================
        private static bool cobbleBuildHidden = false;

        /// <summary>
        /// Drawer open amount, clamped to 0..1 when read: the panel height scales with it, and the
        /// gun cells only appear once it reaches 0.75.
        /// </summary>
        private static float customHotbarAnim = 0f;
        /// <summary>
        /// Signed offset measured in slots. Each selection change adds to it, it is clamped to ±2.5
        /// and eased back to 0, so the row visibly slides toward the new gun.
        /// </summary>
        private static float customHotbarScrollSlide = 0f;
        /// <summary>
        /// Starts at -1 so the first draw counts as a selection change; it also serves as the shown
        /// index when no custom gun is equipped.
        /// </summary>
        private static int customHotbarLastSelIdx = -1;

        // ========================================================
        // DEVELOPER DEBUG: INFINITE AMMO
        // ========================================================
        private static FieldInfo f_weaponAmmo = null;
        /// <summary>
        /// Reset to full by the debug infinite-ammo refill.
        /// </summary>
        private static float energySwordBattery = 100f;


        /// <summary>
        /// Draws the header strip first, then returns early while the drawer is nearly closed, then
        /// draws the drawer background, and finally the cells once the drawer is mostly open, so
        /// partial states show only the layers that fit.
        /// </summary>
        private void DrawDualCustomHotbarHUD()
        {
            // With nothing unlocked, not even the header strip is drawn.
            if (UnlockedCustomGuns.Count == 0) return;

            float anim = UnityEngine.Mathf.Clamp01(customHotbarAnim);
            float s = 1f;
            int count = UnlockedCustomGuns.Count;
            int selIdx = 0;
            // An equipped id that is missing from the list leaves selIdx at 0; with nothing
            // equipped, the last index is clamped into range, so the initial -1 becomes 0.
            if (!string.IsNullOrEmpty(EquippedCustomGunId))
            {
                int idx = UnlockedCustomGuns.IndexOf(EquippedCustomGunId);
                if (idx >= 0) selIdx = idx;
            }
            else
            {
                selIdx = UnityEngine.Mathf.Clamp(customHotbarLastSelIdx, 0, count - 1);
            }

            // Takes the shorter way around the ring. With count 5, last 4 and new 0, delta is -4,
            // which is below -2, so it becomes +1 and the slide moves one step forward instead of
            // four back. With a single gun the last index is never updated.
            if (selIdx != customHotbarLastSelIdx && count > 1)
            {
                int delta = selIdx - customHotbarLastSelIdx;
                if (delta > count / 2) delta -= count;
                else if (delta < -count / 2) delta += count;
                customHotbarScrollSlide = UnityEngine.Mathf.Clamp(customHotbarScrollSlide + delta, -2.5f, 2.5f);
                customHotbarLastSelIdx = selIdx;
            }
            // Frame-rate independent decay on unscaled time, so it runs even while the game is
            // paused. At 60 fps the factor is 1-exp(-16*0.0167)≈0.23, removing about 23% of the
            // remaining offset each frame.
            customHotbarScrollSlide = UnityEngine.Mathf.Lerp(customHotbarScrollSlide, 0f, 1f - UnityEngine.Mathf.Exp(-16f * UnityEngine.Time.unscaledDeltaTime));
            // Snaps the tail of the decay to exactly zero so the row stops drifting.
            if (UnityEngine.Mathf.Abs(customHotbarScrollSlide) < 0.004f) customHotbarScrollSlide = 0f;

            // More than three guns switches to a five-slot carousel centred on the selection, with
            // arrows; the indices wrap, so with four guns one gun appears twice.
            bool scrolling = count > 3;
            int displayCount = scrolling ? 5 : count;
            float cellSize = 56f * s;
            float cellGap = 6f * s;
            float arrowGap = scrolling ? 16f * s : 0f;
            float barPad = 10f * s;
            float cellPad = 8f * s;

            float totalWidth = displayCount * cellSize + (displayCount - 1) * cellGap + arrowGap * 2f + barPad * 2f;
            // The panel is never narrower than the five-slot layout (5*56+4*6+32+20=356px), so its
            // width does not jump when the gun count crosses three.
            float totalWidthFull = 5 * cellSize + 4 * cellGap + 16f * s * 2f + barPad * 2f;
            float panelW = UnityEngine.Mathf.Max(totalWidth, totalWidthFull);
            float expandedBarH = cellSize + cellPad * 2f;
            // The bottom edge is fixed at UiHeight-99, so the drawer grows upward from 0 to 72px
            // (56+2*8) as anim rises.
            float panelH = expandedBarH * anim;
            float panelX = (UiWidth - panelW) * 0.5f;
            float panelY = UiHeight - 99f;
            float panelYTop = panelY - panelH;

            float prefixH = 20f;
            UnityEngine.Color oldGuiCol = UnityEngine.GUI.color;
            float alpha = UnityEngine.Mathf.Clamp01(anim);

            UnityEngine.Font hudFont = GetHudCartoonFont();
            // Gold while the armory hotbar is active, blue while the standard gun is in use; the
            // header and drawer borders reuse this colour.
            UnityEngine.Color selectedCol = customHotbarActive
                ? new UnityEngine.Color(1f, 0.82f, 0.28f, 0.96f)
                : new UnityEngine.Color(0.24f, 0.62f, 0.88f, 0.88f);

            // The header sits 2px above the drawer's top edge, so it rides upward as the drawer
            // opens.
            UnityEngine.Rect prefixRect = new UnityEngine.Rect(panelX, panelYTop - prefixH - 2f, panelW, prefixH);
            UnityEngine.GUI.color = new UnityEngine.Color(0.05f, 0.11f, 0.20f, 0.90f);
            UnityEngine.GUI.DrawTexture(prefixRect, UnityEngine.Texture2D.whiteTexture);
            DrawBorder(prefixRect, 1, new UnityEngine.Color(selectedCol.r, selectedCol.g, selectedCol.b, 0.72f));
            UnityEngine.GUI.color = UnityEngine.Color.white;

            UnityEngine.GUIStyle prefixLabelStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
            if (hudFont != null) prefixLabelStyle.font = hudFont;
            prefixLabelStyle.fontSize = 11;
            prefixLabelStyle.fontStyle = UnityEngine.FontStyle.Bold;
            prefixLabelStyle.alignment = UnityEngine.TextAnchor.MiddleLeft;
            prefixLabelStyle.normal.textColor = customHotbarActive
                ? new UnityEngine.Color(1f, 0.86f, 0.34f)
                : new UnityEngine.Color(0.76f, 0.90f, 1f);

            // The selected gun's name is shown in capitals, falling back to ARMORY when no
            // definition is found; when the hotbar is inactive, STANDARD is shown instead.
            CustomGunDef labelDef = (selIdx >= 0 && selIdx < count) ? GetCustomGunDef(UnlockedCustomGuns[selIdx]) : null;
            string labelText = labelDef != null ? labelDef.Name.ToUpper() : "ARMORY";
            UnityEngine.Rect prefixLabelRect = new UnityEngine.Rect(prefixRect.x + 10f, prefixRect.y, prefixRect.width - 130f, prefixRect.height);
            DrawShadowLabel(prefixLabelRect, customHotbarActive ? labelText : "STANDARD", prefixLabelStyle);

            UnityEngine.GUIStyle toggleHintStyle = new UnityEngine.GUIStyle(prefixLabelStyle);
            toggleHintStyle.alignment = UnityEngine.TextAnchor.MiddleRight;
            toggleHintStyle.normal.textColor = new UnityEngine.Color(0.86f, 0.94f, 1f);
            UnityEngine.Rect toggleHintRect = new UnityEngine.Rect(prefixRect.xMax - 120f, prefixRect.y, 110f, prefixRect.height);
            DrawShadowLabel(toggleHintRect, customHotbarActive ? "[X] STANDARD" : "[X] ARMORY", toggleHintStyle);

            // A side button appears only for the diamond pickaxe at tier 3 or above, or for the
            // portal gun, highlighted when any portal is active. Only its label is drawn here;
            // this method handles no clicks.
            if (customHotbarActive && EquippedCustomGunId == "diamond_pickaxe" && GetGunTier("diamond_pickaxe") >= 3)
            {
                UnityEngine.Rect btnRect = new UnityEngine.Rect(prefixRect.xMax + 8f, prefixRect.y, 136f, prefixH);
                UnityEngine.GUI.color = new UnityEngine.Color(0.05f, 0.11f, 0.20f, 0.90f);
                UnityEngine.GUI.DrawTexture(btnRect, UnityEngine.Texture2D.whiteTexture);
                DrawBorder(btnRect, 1, cobbleBuildHidden ? new UnityEngine.Color(0.55f, 0.65f, 0.78f, 0.72f) : new UnityEngine.Color(0.28f, 0.92f, 0.96f, 0.85f));
                UnityEngine.GUI.color = UnityEngine.Color.white;
                UnityEngine.GUIStyle btnStyle = new UnityEngine.GUIStyle(prefixLabelStyle);
                btnStyle.alignment = UnityEngine.TextAnchor.MiddleCenter;
                btnStyle.normal.textColor = cobbleBuildHidden ? new UnityEngine.Color(0.75f, 0.82f, 0.9f) : new UnityEngine.Color(0.45f, 0.98f, 0.96f);
                DrawShadowLabel(btnRect, cobbleBuildHidden ? "[H] SHOW BUILD" : "[H] HIDE BUILD", btnStyle);
            }
            else if (customHotbarActive && EquippedCustomGunId == "portal_gun")
            {
                bool hasActiveDst = RoguelikePlugin.PortalSurface.HasAnyActivePortal();
                UnityEngine.Rect btnRect = new UnityEngine.Rect(prefixRect.xMax + 8f, prefixRect.y, 154f, prefixH);
                UnityEngine.GUI.color = new UnityEngine.Color(0.05f, 0.11f, 0.20f, 0.90f);
                UnityEngine.GUI.DrawTexture(btnRect, UnityEngine.Texture2D.whiteTexture);
                DrawBorder(btnRect, 1, hasActiveDst ? new UnityEngine.Color(0.28f, 0.92f, 0.96f, 0.85f) : new UnityEngine.Color(0.55f, 0.65f, 0.78f, 0.72f));
                UnityEngine.GUI.color = UnityEngine.Color.white;
                UnityEngine.GUIStyle btnStyle = new UnityEngine.GUIStyle(prefixLabelStyle);
                btnStyle.alignment = UnityEngine.TextAnchor.MiddleCenter;
                btnStyle.normal.textColor = hasActiveDst ? new UnityEngine.Color(0.45f, 0.98f, 0.96f) : new UnityEngine.Color(0.75f, 0.82f, 0.9f);
                DrawShadowLabel(btnRect, "[H] CLEAR PORTALS", btnStyle);
            }

            // The header stays visible even when the drawer is closed; only the drawer body is
            // skipped below this alpha.
            if (alpha <= 0.02f)
            {
                UnityEngine.GUI.color = oldGuiCol;
                return;
            }

            float barH = expandedBarH;
            UnityEngine.Rect barRect = new UnityEngine.Rect(panelX, panelYTop, panelW, panelH);
            UnityEngine.Color drawerCol = new UnityEngine.Color(0.05f, 0.10f, 0.18f, 0.94f * alpha);
            UnityEngine.GUI.color = drawerCol;
            UnityEngine.GUI.DrawTexture(barRect, UnityEngine.Texture2D.whiteTexture);
            UnityEngine.GUI.color = new UnityEngine.Color(0.28f, 0.68f, 0.96f, 0.16f * alpha);
            // The top highlight band is at most 12px tall and never negative while the panel is
            // shorter than 4px.
            UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(barRect.x + 2f, barRect.y + 2f, barRect.width - 4f, UnityEngine.Mathf.Min(12f, UnityEngine.Mathf.Max(0f, panelH - 4f))), UnityEngine.Texture2D.whiteTexture);
            DrawBorder(barRect, 2, new UnityEngine.Color(selectedCol.r, selectedCol.g, selectedCol.b, selectedCol.a * alpha));
            UnityEngine.GUI.color = new UnityEngine.Color(1f, 1f, 1f, alpha);

            // Below 0.75, only the empty background shows, so 56px cells never overflow a
            // half-opened drawer.
            if (anim < 0.75f)
            {
                UnityEngine.GUI.color = oldGuiCol;
                return;
            }

            if (scrolling)
            {
                UnityEngine.GUIStyle arrowStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
                if (hudFont != null) arrowStyle.font = hudFont;
                arrowStyle.fontSize = UnityEngine.Mathf.Max(12, UnityEngine.Mathf.RoundToInt(14f * s));
                arrowStyle.fontStyle = UnityEngine.FontStyle.Bold;
                arrowStyle.alignment = UnityEngine.TextAnchor.MiddleCenter;
                arrowStyle.normal.textColor = new UnityEngine.Color(0.55f, 0.82f, 1f, 0.72f * alpha);
                DrawShadowLabel(new UnityEngine.Rect(panelX + 4f * s, panelYTop, arrowGap + 4f, barH), "◀", arrowStyle);
                DrawShadowLabel(new UnityEngine.Rect(panelX + panelW - arrowGap - 8f * s, panelYTop, arrowGap + 4f, barH), "▶", arrowStyle);
            }

            float rowW = displayCount * cellSize + (displayCount - 1) * cellGap;
            float rowStartX = panelX + (panelW - rowW) * 0.5f;
            // In carousel mode, slot 2 of 5 is the centre and holds the selected gun.
            int firstIdx = scrolling ? (displayCount / 2) : 0;

            for (int slot = 0; slot < displayCount; slot++)
            {
                int offset = scrolling ? slot - firstIdx : slot;
                // The double modulo keeps the index non-negative. With selIdx 0, offset -2 and
                // count 4, -2 % 4 is -2; adding 4 gives 2, and 2 % 4 is 2.
                int gunIdx = scrolling
                    ? ((selIdx + offset) % count + count) % count
                    : slot;
                string gunId = UnlockedCustomGuns[gunIdx];
                CustomGunDef def = GetCustomGunDef(gunId);
                bool isTargetSlot = scrolling ? (offset == 0) : (gunIdx == selIdx);
                bool isEdge = scrolling && UnityEngine.Mathf.Abs(offset) == 2;
                bool isEquipped = customHotbarActive && EquippedCustomGunId == gunId && isTargetSlot;
                UnityEngine.Color borderCol = def != null ? def.AccentColor : new UnityEngine.Color(0.32f, 0.78f, 1f);
                // Edge slots at offset ±2 are faded to 34% and shrunk to 84%, and the equipped
                // centre cell is enlarged to 104%, giving the carousel its depth.
                float slotAlpha = isEdge ? 0.34f * alpha : (isTargetSlot ? alpha : 0.9f * alpha);
                float baseScale = isEdge ? 0.84f : (isEquipped ? 1.04f : 0.96f);
                float iconSize = cellSize * baseScale;
                // A slide of 1 shifts every cell by (56+6)*0.45≈27.9px, which then shrinks back as
                // the slide decays.
                float slideOffset = customHotbarScrollSlide * (cellSize + cellGap) * 0.45f;
                float baseX = rowStartX + slot * (cellSize + cellGap) + slideOffset;
                float cellX = baseX + (cellSize - iconSize) * 0.5f;
                float cellY = panelYTop + cellPad + (cellSize - iconSize) * 0.5f;
                UnityEngine.Rect cellRect = new UnityEngine.Rect(cellX, cellY, iconSize, iconSize);

                // Only cells lying fully outside the panel are skipped; partly visible ones are
                // still drawn.
                if (cellRect.xMax < panelX + 2f || cellRect.xMin > panelX + panelW - 2f) continue;

                UnityEngine.Color cellTint = isEquipped
                    ? new UnityEngine.Color(borderCol.r * 0.28f + 0.08f, borderCol.g * 0.28f + 0.12f, borderCol.b * 0.30f + 0.18f, 0.96f * slotAlpha)
                    : new UnityEngine.Color(0.08f, 0.15f, 0.25f, 0.90f * slotAlpha);
                UnityEngine.GUI.color = cellTint;
                UnityEngine.GUI.DrawTexture(cellRect, UnityEngine.Texture2D.whiteTexture);

                if (isEquipped)
                {
                    DrawBorder(cellRect, 2, new UnityEngine.Color(1f, 0.84f, 0.30f, slotAlpha));
                    UnityEngine.GUI.color = new UnityEngine.Color(borderCol.r, borderCol.g, borderCol.b, 0.92f * slotAlpha);
                    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(cellRect.x + 2f, cellRect.y + 2f, cellRect.width - 4f, 3f * s), UnityEngine.Texture2D.whiteTexture);
                }
                else
                {
                    DrawBorder(cellRect, 1, new UnityEngine.Color(0.24f, 0.54f, 0.78f, 0.55f * slotAlpha));
                }

                UnityEngine.GUI.color = new UnityEngine.Color(1f, 1f, 1f, slotAlpha);
                UnityEngine.GUIStyle numStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
                if (hudFont != null) numStyle.font = hudFont;
                numStyle.fontSize = UnityEngine.Mathf.Max(9, UnityEngine.Mathf.RoundToInt(10f * s * baseScale));
                numStyle.fontStyle = UnityEngine.FontStyle.Bold;
                numStyle.alignment = UnityEngine.TextAnchor.UpperLeft;
                numStyle.normal.textColor = isEquipped
                    ? new UnityEngine.Color(1f, 0.88f, 0.38f, slotAlpha)
                    : new UnityEngine.Color(0.72f, 0.86f, 0.98f, slotAlpha);
                // The number shown is the gun's position in the unlocked list plus one, not the
                // slot position.
                DrawShadowLabel(new UnityEngine.Rect(cellX + 4f * s, cellY + 2f * s, 22f * s, 15f * s), (gunIdx + 1).ToString(), numStyle);

                Texture2D iconTex = GetCustomWeaponIconTex(gunId);
                if (iconTex != null)
                {
                    // The icon box is 80% of the cell wide and 68% of that tall, placed slightly
                    // below centre by the 0.52 factor; ScaleToFit keeps the texture's proportions
                    // inside it.
                    float imgPad = iconSize * 0.8f;
                    float imgHeight = imgPad * 0.68f;
                    UnityEngine.Rect imgRect = new UnityEngine.Rect(cellX + (iconSize - imgPad) * 0.5f, cellY + (iconSize - imgHeight) * 0.52f, imgPad, imgHeight);
                    UnityEngine.GUI.DrawTexture(imgRect, iconTex, UnityEngine.ScaleMode.ScaleToFit, true);
                }
            }
            UnityEngine.GUI.color = oldGuiCol;
        }

        /// <summary>
        /// Works out which of four sectors the mouse is over from its angle and distance to the
        /// screen centre, draws the wheel texture and labels for that state, and on a left click
        /// equips the hovered gun and closes the wheel.
        /// </summary>
        private void DrawRadialWeaponWheelUI()
        {
            float cx = UiWidth * 0.5f;
            float cy = UiHeight * 0.5f;
            float scale = UnityEngine.Mathf.Clamp01(radialScaleProgress);
            float wheelSize = 400f * scale;
            if (wheelSize < 20f) return;

            UnityEngine.Vector2 mousePos = UnityEngine.Event.current.mousePosition;
            // Y is flipped because GUI coordinates grow downward, which makes positive angles
            // point up for Atan2.
            UnityEngine.Vector2 delta = new UnityEngine.Vector2(mousePos.x - cx, cy - mousePos.y);
            float dist = delta.magnitude;
            
            // Hover only counts inside a 55–240px ring; the hub and anything beyond the ring leave
            // no sector hovered. These distances do not scale with the opening animation.
            if (dist > 55f && dist < 240f)
            {
                // The sectors are 0 at top (45°–135°), 1 at right, 2 at bottom, and 3 at left,
                // which also takes the ±180° seam.
                float angle = UnityEngine.Mathf.Atan2(delta.y, delta.x) * UnityEngine.Mathf.Rad2Deg;
                if (angle >= 45f && angle < 135f) radialHoveredSector = 0;
                else if (angle >= -45f && angle < 45f) radialHoveredSector = 1;
                else if (angle >= -135f && angle < -45f) radialHoveredSector = 2;
                else radialHoveredSector = 3;
            }
            else
            {
                radialHoveredSector = -1;
            }

            UnityEngine.Rect wheelRect = new UnityEngine.Rect(cx - wheelSize * 0.5f, cy - wheelSize * 0.5f, wheelSize, wheelSize);
            UnityEngine.Texture2D tex = GetRadialWheelTex(radialHoveredSector);
            if (tex != null)
            {
                UnityEngine.GUI.DrawTexture(wheelRect, tex);
            }

            UnityEngine.GUIStyle labelStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
            labelStyle.alignment = UnityEngine.TextAnchor.MiddleCenter;
            labelStyle.fontSize = 12;
            labelStyle.fontStyle = UnityEngine.FontStyle.Bold;

            float dConst = 126f * scale;
            // Unlocked guns get a two-line label and locked ones a one-line name; the label order
            // matches the sector order and the rowPos positions.
            string[] rowTexts = new string[] {
                "STANDARD\nGUN",
                UnlockedCustomGuns.Contains("minigun") ? "M134\nMINIGUN" : "MINIGUN",
                UnlockedCustomGuns.Contains("golden_deagle") ? "GOLDEN\nDEAGLE" : "DEAGLE",
                UnlockedCustomGuns.Contains("rpg") ? "RPG-7\nLAUNCHER" : "RPG-7"
            };
            UnityEngine.Vector2[] rowPos = new UnityEngine.Vector2[] {
                new UnityEngine.Vector2(0f, -dConst),
                new UnityEngine.Vector2(dConst, 0f),
                new UnityEngine.Vector2(0f, dConst),
                new UnityEngine.Vector2(-dConst, 0f)
            };

            // Indexed by sector; the empty id stands for the standard gun and is always treated as
            // unlocked.
            string[] gunIds = new string[] { "", "minigun", "golden_deagle", "rpg" };
            for (int i = 0; i < 4; i++)
            {
                bool unlocked = (i == 0 || UnlockedCustomGuns.Contains(gunIds[i]));
                bool equipped = (EquippedCustomGunId == gunIds[i]);
                labelStyle.normal.textColor = equipped ? new UnityEngine.Color(1f, 0.86f, 0.25f) : (unlocked ? UnityEngine.Color.white : new UnityEngine.Color(0.55f, 0.62f, 0.72f));
                UnityEngine.Rect r = new UnityEngine.Rect(cx + rowPos[i].x - 62f, cy + rowPos[i].y - 22f, 124f, 44f);
                DrawShadowLabel(r, rowTexts[i], labelStyle);
            }

            UnityEngine.Rect cRect = new UnityEngine.Rect(cx - 54f, cy - 28f, 108f, 56f);
            UnityEngine.GUIStyle cStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
            cStyle.alignment = UnityEngine.TextAnchor.MiddleCenter;
            cStyle.fontSize = 11;
            cStyle.fontStyle = UnityEngine.FontStyle.Bold;
            cStyle.normal.textColor = new UnityEngine.Color(0.85f, 0.94f, 1f);
            DrawShadowLabel(cRect, "WEAPON WHEEL\n[C] Close", cStyle);

            // Only a left-button press while a sector is hovered acts; both the equip path and the
            // locked path consume the event so nothing else reacts to the click.
            if (UnityEngine.Event.current.type == UnityEngine.EventType.MouseDown && UnityEngine.Event.current.button == 0)
            {
                if (radialHoveredSector >= 0)
                {
                    string selectedId = gunIds[radialHoveredSector];
                    if (string.IsNullOrEmpty(selectedId) || UnlockedCustomGuns.Contains(selectedId))
                    {
                        EnsurePlayerHasWeaponAndEquip(selectedId);
                        ApplyRoguelikeModifiers();
                        CustomGunDef cg = GetCustomGunDef(selectedId);
                        // When no custom-gun definition exists for the id, as with the standard
                        // gun's empty id, the standard message is shown.
                        ShowNotification(cg != null ? $"Equipped: {cg.Name}" : "Reverted to Standard Gun");
                        IsRadialMenuOpen = false;
                        UnityEngine.Event.current.Use();
                    }
                    else
                    {
                        ShowNotification("Unlock this gun in the Vending Machine [V] first!");
                        UnityEngine.Event.current.Use();
                    }
                }
            }
        }

        // --- NATIVE ITEM SPAWNING ---
        private static void SpawnTestItemPrefab<T>(string label) where T : Item
        {
            // Spawns the first loaded T that is an asset rather than a scene object, placed in
            // front of the local player; when none is found it silently does nothing.
            try
            {
                Player lp = Player.LocalPlayer;
                if (lp == null || ItemManager.Instance == null)
                {
                    Debug.LogWarning("[HowToFishRoguelike] Cannot spawn item: Player or ItemManager missing.");
                    return;
                }

                // 1. Dynamic asset search: find a valid Prefab by Type 'T' (completely ignores hardcoded names)
                T[] all = Resources.FindObjectsOfTypeAll<T>();
                T prefab = null;
                foreach (var item in all)
                {
                    // An object whose scene is not valid is not part of any loaded scene, which
                    // picks out prefab assets from the results of FindObjectsOfTypeAll.
                    if (item != null && item.gameObject.scene.IsValid() == false)
                    {
                        prefab = item;
                        break;
                    }
                }

                // 2. Spawn through the ItemManager
                if (prefab != null)
                {
                    Vector3 forwardXZ = GetTruePlayerForward();
                    // Spawns 2 units ahead on the flattened forward vector and 0.9 units up.
                    Vector3 spawnPos = GetTruePlayerWorldPos() + forwardXZ * 2f + Vector3.up * 0.9f;
                    // LookRotation falls back to world forward when the flattened forward vector
                    // is near zero.
                    ItemManager.Instance.SpawnNewItem(
                        (Item)prefab,
                        spawnPos,
                        Quaternion.LookRotation(forwardXZ.sqrMagnitude > 0.01f ? forwardXZ : Vector3.forward)
                    );
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged with their message, so a bad spawn never propagates to
                // the caller.
                Debug.LogWarning("[HowToFishRoguelike] SpawnTestItemPrefab error: " + ex.Message);
            }
        }



        /// <summary>
        /// A click-and-drag horizontal slider; it returns the possibly changed value, which the
        /// caller must store and pass back in on every GUI event.
        /// </summary>
        private float DrawCartoonSlider(UnityEngine.Rect r, float val, float min, float max, UnityEngine.Color fillCol)
        {
            // The control ID is stable only if this is requested on every event in the same call
            // order, which drag tracking through hotControl relies on.
            int controlID = UnityEngine.GUIUtility.GetControlID(UnityEngine.FocusType.Passive, r);
            UnityEngine.Event e = UnityEngine.Event.current;

            if (e.type == UnityEngine.EventType.MouseDown && e.button == 0 && r.Contains(e.mousePosition))
            {
                UnityEngine.GUIUtility.hotControl = controlID;
                // Maps the x position across the rect to min..max. With r.x 100, width 200 and the
                // mouse at 150, p is 0.25, and a 0–10 range gives 2.5. The Max(1, width) guard
                // prevents division by zero.
                float p = UnityEngine.Mathf.Clamp01((e.mousePosition.x - r.x) / UnityEngine.Mathf.Max(1f, r.width));
                val = UnityEngine.Mathf.Lerp(min, max, p);
                e.Use();
            }
            else if (e.type == UnityEngine.EventType.MouseDrag && UnityEngine.GUIUtility.hotControl == controlID)
            {
                float p = UnityEngine.Mathf.Clamp01((e.mousePosition.x - r.x) / UnityEngine.Mathf.Max(1f, r.width));
                val = UnityEngine.Mathf.Lerp(min, max, p);
                e.Use();
            }
            else if (e.type == UnityEngine.EventType.MouseUp && UnityEngine.GUIUtility.hotControl == controlID)
            {
                UnityEngine.GUIUtility.hotControl = 0;
                e.Use();
            }

            // The Max guard keeps min equal to max from dividing by zero, and the fraction is
            // clamped so out-of-range values still draw sensibly.
            float frac = UnityEngine.Mathf.Clamp01((val - min) / UnityEngine.Mathf.Max(0.0001f, max - min));

            UnityEngine.Rect trackRect = new UnityEngine.Rect(r.x, r.y + r.height * 0.5f - 4f, r.width, 8f);
            UnityEngine.GUI.color = new UnityEngine.Color(0.08f, 0.11f, 0.16f, 0.95f);
            UnityEngine.GUI.DrawTexture(trackRect, (UnityEngine.Texture)(roundedPillTex != null ? roundedPillTex : UnityEngine.Texture2D.whiteTexture));

            if (frac > 0.01f)
            {
                UnityEngine.Rect fillRect = new UnityEngine.Rect(trackRect.x, trackRect.y, trackRect.width * frac, trackRect.height);
                UnityEngine.GUI.color = fillCol;
                UnityEngine.GUI.DrawTexture(fillRect, (UnityEngine.Texture)(roundedPillTex != null ? roundedPillTex : UnityEngine.Texture2D.whiteTexture));
            }

            // The 12px thumb is centred on the end of the fill and clamped between 2px before the
            // track start and 10px before its end.
            float thumbX = UnityEngine.Mathf.Clamp(trackRect.x + trackRect.width * frac - 6f, trackRect.x - 2f, trackRect.xMax - 10f);
            UnityEngine.Rect thumbRect = new UnityEngine.Rect(thumbX, r.y + r.height * 0.5f - 6f, 12f, 12f);
            UnityEngine.GUI.color = (UnityEngine.GUIUtility.hotControl == controlID || r.Contains(e.mousePosition)) ? UnityEngine.Color.white : new UnityEngine.Color(0.92f, 0.96f, 1f);
            UnityEngine.GUI.DrawTexture(thumbRect, (UnityEngine.Texture)(roundedPillTex != null ? roundedPillTex : UnityEngine.Texture2D.whiteTexture));
            UnityEngine.GUI.color = UnityEngine.Color.white;
            return val;
        }

        // ========================================================
        // GORGEOUS MVP GOLDEN OVERLAY CEREMONY UI
        // ========================================================
        private void DrawSunUnlockCeremonyOverlay()
        {
            // Runs over a 3.8s timeline; remaining counts down as sunUnlockAnimTimer rises, and
            // the timer itself is advanced elsewhere.
            float total = 3.8f;
            float remaining = UnityEngine.Mathf.Clamp(total - sunUnlockAnimTimer, 0f, total);

            // The panel fades in over the first 0.55s.
            float panelFade = sunUnlockAnimTimer < 0.55f ? UnityEngine.Mathf.Clamp01(sunUnlockAnimTimer / 0.55f) : 1f;

            if (remaining < 0.7f)
            {
                // During the last 0.7s a full-screen gold wash builds up to 0.48 alpha; at 0.35s
                // remaining it is 0.24.
                float flashA = UnityEngine.Mathf.Clamp01(1f - remaining / 0.7f) * 0.48f;
                UnityEngine.Color priorCol = UnityEngine.GUI.color;
                UnityEngine.GUI.color = new UnityEngine.Color(1f, 0.84f, 0.28f, flashA);
                UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(0f, 0f, UiWidth, UiHeight), UnityEngine.Texture2D.whiteTexture);
                UnityEngine.GUI.color = priorCol;
            }

            CardDefinition def = FindCardById(secretUnlockCardId);
            // Without a matching card only the flash is drawn.
            if (def == null) return;

            float enterT = UnityEngine.Mathf.Clamp01(remaining / 0.42f);
            // Pop stays at 1 until the last 0.42s, then the card shrinks. At enterT 0.5 it is
            // 1.16*SmoothStep(0.35,1,0.5)=1.16*0.675≈0.78, and at 0 it reaches 0.35.
            float pop = enterT < 1f ? (1f + UnityEngine.Mathf.Sin(enterT * UnityEngine.Mathf.PI) * 0.16f) * UnityEngine.Mathf.SmoothStep(0.35f, 1f, enterT) : 1f;

            float cardW = 220f;
            float cardH = 308f;
            float px = UiWidth * 0.5f;
            float py = 328f;

            UnityEngine.Color priorColorPop = UnityEngine.GUI.color;
            UnityEngine.Matrix4x4 priorMat = UnityEngine.GUI.matrix;
            UnityEngine.GUI.color = new UnityEngine.Color(1f, 1f, 1f, panelFade);
            // Scaling works through GUI.matrix, so the saved matrix must be restored afterwards,
            // or every later GUI draw would inherit the scale.
            UnityEngine.GUIUtility.ScaleAroundPivot(new UnityEngine.Vector2(pop, pop), new UnityEngine.Vector2(px, py));

            // The glow alpha pulses between 0.56 and 1.0 on unscaled time.
            float pulse = 0.78f + 0.22f * UnityEngine.Mathf.Sin(UnityEngine.Time.unscaledTime * 7.5f);
            UnityEngine.Texture2D glow = GetCardGlowTex(CardRarity.Legendary, def.RarityColor);
            if (glow != null)
            {
                UnityEngine.GUI.color = new UnityEngine.Color(1f, 0.86f, 0.28f, panelFade * pulse);
                UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(px - cardW * 0.5f - 34f, py - cardH * 0.5f - 34f, cardW + 68f, cardH + 68f), glow);
            }

            UnityEngine.GUI.color = new UnityEngine.Color(1f, 1f, 1f, panelFade);
            UnityEngine.Font hudFont = GetHudCartoonFont();
            UnityEngine.GUIStyle heroStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
            if (hudFont != null) heroStyle.font = hudFont;
            heroStyle.alignment = UnityEngine.TextAnchor.MiddleCenter;
            heroStyle.fontSize = 15;
            heroStyle.fontStyle = UnityEngine.FontStyle.Bold;
            heroStyle.normal.textColor = new UnityEngine.Color(1f, 0.88f, 0.26f, panelFade);
            UnityEngine.Rect labelRect = new UnityEngine.Rect(px - 175f, py - cardH * 0.5f - 40f, 350f, 32f);
            DrawCartoonPill(labelRect, new UnityEngine.Color(0.24f, 0.12f, 0.04f, 0.96f * panelFade), 2f);
            DrawBorder(labelRect, 2, new UnityEngine.Color(1f, 0.78f, 0.18f, 0.9f * panelFade));
            DrawShadowLabel(labelRect, "SECRET CARD UNLOCKED!", heroStyle);

            UnityEngine.Rect cardRect = new UnityEngine.Rect(px - cardW * 0.5f, py - cardH * 0.5f, cardW, cardH);
            // Any card other than power_rings gets the solar flame stamp.
            string stamp = secretUnlockCardId == "power_rings" ? "VELOCITY SPARKS ACTIVE" : "SOLAR FLAME TRAIL ACTIVE";

            DrawFullVisualDeckCard(def, cardRect, 1f, false, false, stamp,
                new UnityEngine.Color(0.74f, 0.28f, 0.04f, 1f), 99, false, null);

            UnityEngine.GUI.matrix = priorMat;
            UnityEngine.GUI.color = priorColorPop;
        }



        /// <summary>
        /// Tops up ammo only when the debug flag is on and the account passes the developer check.
        /// </summary>
        private static void ApplyDebugInfiniteAmmo(Player p)
        {
            if (!debugInfiniteAmmo) return;
            if (!IsDeveloperAccount()) return;

            energySwordBattery = 100f;

            if (!string.IsNullOrEmpty(EquippedCustomGunId))
            {
                // A custom gun with no recorded maximum is treated as having a one-round magazine;
                // ammo and reserve magazines are only ever raised, never lowered.
                int maxMag = standaloneMaxAmmo.ContainsKey(EquippedCustomGunId) ? standaloneMaxAmmo[EquippedCustomGunId] : 1;
                if (!standaloneAmmo.ContainsKey(EquippedCustomGunId) || standaloneAmmo[EquippedCustomGunId] < maxMag) standaloneAmmo[EquippedCustomGunId] = maxMag;
                if (!standaloneReserveMags.ContainsKey(EquippedCustomGunId) || standaloneReserveMags[EquippedCustomGunId] < 3) standaloneReserveMags[EquippedCustomGunId] = 3;
            }

            if (p != null && p.Holding != null && p.Holding.HeldItem != null)
            {
                Weapon weapon = p.Holding.HeldItem as Weapon;
                if (weapon != null && f_weaponAmmo != null)
                {
                    int weaponId = weapon.GetInstanceID();
                    int currentAmmo = weapon.Ammo;
                    // Records the highest ammo count seen on this weapon instance, so a magazine
                    // size raised by upgrades is learned from observation.
                    if (!debugVanillaMaxMagSeen.TryGetValue(weaponId, out int cachedMax) || currentAmmo > cachedMax)
                    {
                        debugVanillaMaxMagSeen[weaponId] = currentAmmo;
                    }

                    int defaultAmmoPerMag = 12;
                    if (weapon.Attachments != null && f_defaultAmmoPerMag != null)
                    {
                        // Reads the default magazine size reflectively, defaulting to 12 and never
                        // going below 1.
                        defaultAmmoPerMag = Mathf.Max(1, Refl.GetInt(weapon.Attachments, f_defaultAmmoPerMag, 12));
                    }

                    // Refills to the larger of the two sizes: with a default of 12 and an observed
                    // 30, the magazine is refilled to 30. It only writes when the current count is
                    // lower.
                    int effectiveMaxMag = Mathf.Max(defaultAmmoPerMag, debugVanillaMaxMagSeen[weaponId]);
                    if (currentAmmo < effectiveMaxMag)
                        Refl.SetInt(weapon, f_weaponAmmo, effectiveMaxMag);
                }
            }
        }
    }

}

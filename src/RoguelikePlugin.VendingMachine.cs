/*
 * Draws the armory vending menu with Unity's immediate-mode GUI and applies each purchase on the
 * call where its button is clicked. Every call recomputes the sliding panel position, then draws
 * the header, an optional roll reel, a scrollable weapon list, an inspector for the selected
 * weapon and a row of buy buttons. Clickable areas are invisible GUI.Button hit boxes laid over
 * hand-drawn pills, so a control's look and its click handling are coded separately but share one
 * Rect. Gun tokens, money, the unlocked and impounded gun lists, gun tiers and the ammo
 * dictionaries are shared plugin state that the handlers change directly, and several handlers
 * then call SaveCurrentProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using BepInEx;
using BepInEx.Bootstrap;
using FishNet.Object;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Because this is immediate-mode GUI, layout and hover state are rebuilt on every call,
        /// and GUI.Button reports a click only on the call that processes the mouse event. The
        /// method reads vendingSlideProgress, vendingSpinning and the spin timer but does not
        /// advance them.
        /// </summary>
        private void DrawGunVendingMachineUI()
        {
            // ARMORY CASE — custom wood panel
            float cw = Mathf.Min(980f, UiWidth - 24f);
            // The panel is capped at 980x568 and shrinks to keep a 24 px horizontal margin and 126
            // px of vertical room. On a 1920x1080 UI both caps apply, and the panel is centred at
            // cx = (1920 - 980) / 2 = 470.
            float ch = Mathf.Min(568f, UiHeight - 126f);
            float cx = (UiWidth - cw) * 0.5f;
            // This is a cubic ease-out of the slide progress. At progress 0.5, slideEase = 1 -
            // 0.5^3 = 0.875, so the panel moves fast at first and settles gently.
            float slideEase = 1f - Mathf.Pow(1f - vendingSlideProgress, 3f);
            // The panel slides from fully above the screen (y = -ch) down to y = 102. With ch 568
            // and ease 0.875, cy = -568 + 670 * 0.875 = 18.25.
            float cy = Mathf.Lerp(-ch, 102f, slideEase);
            // This only ever raises the recorded bottom edge, so the lowest menu reported wins.
            activeMenuBottomY = Mathf.Max(activeMenuBottomY, cy + ch);

            // A null font leaves a style on the skin's default font, which is why each style below
            // checks before assigning it.
            Font cartoonArmoryFont = GetHudCartoonFont();
            Rect panelRect = new Rect(cx, cy, cw, ch);
            DrawCartoonWoodPanel(panelRect, 4f);

            GUIStyle titleStyle = new GUIStyle(GUI.skin.label);
            if (cartoonArmoryFont != null) titleStyle.font = cartoonArmoryFont;
            titleStyle.alignment = TextAnchor.MiddleCenter;
            titleStyle.fontSize = 19;
            titleStyle.fontStyle = FontStyle.Bold;
            titleStyle.normal.textColor = new Color(1f, 0.88f, 0.30f);
            // The title is inset 240 px on both sides so it stays clear of the token chip on the
            // left and the close button on the right.
            DrawShadowLabel(new Rect(cx + 240f, cy + 10f, cw - 480f, 28f), "ARMORY CASE • CUSTOM 3D WEAPONS", titleStyle);

            GUIStyle subtitleStyle = new GUIStyle(GUI.skin.label);
            if (cartoonArmoryFont != null) subtitleStyle.font = cartoonArmoryFont;
            subtitleStyle.alignment = TextAnchor.MiddleCenter;
            subtitleStyle.fontSize = 11;
            subtitleStyle.normal.textColor = new Color(0.88f, 0.94f, 1f);
            // The hint text flips once the current island's key is in IslandsAwardedGunToken.
            string earnTokenHint = IslandsAwardedGunToken.Contains(GetCurrentIslandKey())
                ? "Boss Token Claimed on This Island"
                : "Win Island Boss Fight for +1 Gun Token";
            DrawShadowLabel(new Rect(cx + 180f, cy + 38f, cw - 360f, 18f), $"{earnTokenHint}  •  [X] Toggle Armory Hotbar", subtitleStyle);

            GUIStyle tokenStyle = new GUIStyle(GUI.skin.label);
            if (cartoonArmoryFont != null) tokenStyle.font = cartoonArmoryFont;
            tokenStyle.alignment = TextAnchor.MiddleCenter;
            tokenStyle.fontSize = 11;
            tokenStyle.fontStyle = FontStyle.Bold;
            tokenStyle.normal.textColor = Color.white;
            // The token chip sits in the top-left corner, level with the close button, and shows
            // the current GunTokens count.
            Rect tokenChip = new Rect(cx + 16f, cy + 14f, 128f, 28f);
            DrawCartoonPill(tokenChip, new Color(0.14f, 0.24f, 0.38f, 0.98f), 2f);
            DrawBorder(tokenChip, 1, new Color(0.98f, 0.78f, 0.22f, 0.85f));
            // This overrides the white set above. tokenStyle is shared, so its text colour is
            // reset before each later use.
            tokenStyle.normal.textColor = new Color(1f, 0.88f, 0.32f);
            DrawShadowLabel(tokenChip, $"TOKENS: {GunTokens}", tokenStyle);

            // Developer accounts get an extra pill to the right of the token chip that adds one
            // token per click.
            if (IsDeveloperAccount())
            {
                Rect debugAddToken = new Rect(tokenChip.xMax + 8f, cy + 14f, 94f, 28f);
                // Hover is tested against the raw mouse position because this Rect is in panel
                // coordinates, outside any group or scroll view.
                bool debugHover = debugAddToken.Contains(Event.current.mousePosition);
                DrawCartoonPill(debugAddToken, debugHover ? new Color(0.24f, 0.68f, 0.98f, 1f) : new Color(0.16f, 0.36f, 0.58f, 0.98f), 2f);
                tokenStyle.normal.textColor = Color.white;
                DrawShadowLabel(debugAddToken, "+1 TOKEN", tokenStyle);
                // This is an invisible button on the same Rect as the pill. GUIStyle.none draws
                // nothing, so the pill above is the only visual.
                if (GUI.Button(debugAddToken, GUIContent.none, GUIStyle.none))
                {
                    GunTokens++;
                    ShowNotification("DEBUG: +1 Gun Token added!");
                }
            }

            // The close button mirrors the token chip at the right edge, 118 px in from the
            // panel's right side.
            Rect closeBtn = new Rect(cx + cw - 118f, cy + 14f, 102f, 28f);
            bool closeHover = closeBtn.Contains(Event.current.mousePosition);
            DrawCartoonPill(closeBtn, closeHover ? new Color(0.92f, 0.32f, 0.28f, 1f) : new Color(0.58f, 0.18f, 0.16f, 0.98f), 2f);
            tokenStyle.normal.textColor = Color.white;
            DrawShadowLabel(closeBtn, "CLOSE [ESC]", tokenStyle);
            // Closing only clears the flag; the rest of the panel still draws and handles input on
            // this call.
            if (GUI.Button(closeBtn, GUIContent.none, GUIStyle.none)) IsVendingOpen = false;

            // ANIMATED CASE ROLL REEL
            if (vendingSpinning)
            {
                // The reel takes an 88 px strip below the header. While it shows, the browse area
                // below starts lower and is shorter to make room.
                float reelY = cy + 66f;
                float reelH = 88f;
                Rect reelClip = new Rect(cx + 24f, reelY, cw - 48f, reelH);
                DrawCartoonInsetBox(reelClip, new Color(0.08f, 0.10f, 0.14f, 0.96f));
                // BeginGroup clips drawing to the reel and makes coordinates inside it relative to
                // the reel's top-left, so item x positions below start at 0. The try/finally keeps
                // the group stack balanced even if drawing throws.
                GUI.BeginGroup(reelClip);
                try
                {
                    // Spin progress runs 0 to 1 from timer over duration. It is clamped so the
                    // reel holds on its final slot once the timer passes the duration.
                    float t = Mathf.Clamp01(vendingSpinTimer / vendingSpinDuration);
                    float easeT = 1f - Mathf.Pow(1f - t, 3f);

                    float itemWidth = 148f;
                    float itemSpacing = 10f;
                    float totalItemW = itemWidth + itemSpacing;

                    // The reel pool leaves out meteor-only guns and four fixed ids. If
                    // vendingWonGunId is not in this pool, winIdx stays 0 and the reel lands on
                    // the first pool entry.
                    List<CustomGunDef> activeGuns = new List<CustomGunDef>();
                    for (int i = 0; i < CustomGuns.Length; i++)
                    {
                        if (!IsMeteorOnlyGun(CustomGuns[i].Id) && CustomGuns[i].Id != "energy_sword" && CustomGuns[i].Id != "lancer_ar" && CustomGuns[i].Id != "master_sword" && CustomGuns[i].Id != "harpoon_fish")
                        {
                            activeGuns.Add(CustomGuns[i]);
                        }
                    }
                    // If every gun is filtered out, the whole list is used so the reel is never
                    // empty and the modulo below never divides by zero.
                    if (activeGuns.Count == 0) activeGuns.AddRange(CustomGuns);

                    // Defaults to the first pool entry when the won id is not found.
                    int winIdx = 0;
                    for (int i = 0; i < activeGuns.Count; i++)
                    {
                        if (activeGuns[i].Id == vendingWonGunId) { winIdx = i; break; }
                    }

                    // The reel runs three full laps plus the winner's index. With 8 guns and
                    // winIdx 5 it passes 29 slots, and 29 % 8 = 5 lands on the winner.
                    int totalSlots = activeGuns.Count * 3 + winIdx;
                    // This is the slot under the marker right now. The ease-out makes slot changes
                    // slow down toward the end.
                    int currentSlot = Mathf.FloorToInt(easeT * totalSlots);
                    // lastCaseReelSlot persists across calls, so the tick plays once per slot
                    // crossed rather than once per GUI event.
                    if (currentSlot != lastCaseReelSlot)
                    {
                        lastCaseReelSlot = currentSlot;
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCaseTickClip(), 0.72f);
                    }

                    // The offset is chosen so that at easeT = 1 the left edge of item totalSlots
                    // sits at width/2 - 74, centring that 148 px item under the marker. For
                    // example, 29 slots scroll 29 * 158 = 4582 px.
                    float offset = (easeT * (totalSlots * totalItemW)) - (reelClip.width * 0.5f - itemWidth * 0.5f);

                    // Drawing count * 4 + 2 items covers the winner at index count * 3 + winIdx
                    // (at most count * 4 - 1), plus trailing items that fill the strip to its
                    // right.
                    for (int i = 0; i < activeGuns.Count * 4 + 2; i++)
                    {
                        CustomGunDef def = activeGuns[i % activeGuns.Count];
                        float itemX = (i * totalItemW) - offset;
                        // Items lying wholly outside the strip are skipped instead of being drawn
                        // and then clipped by the group.
                        if (itemX < -itemWidth || itemX > reelClip.width) continue;

                        Rect itemRect = new Rect(itemX, 8f, itemWidth, reelH - 16f);
                        // The background is a dark tint of the accent: 24% of each channel plus a
                        // blue-leaning base. Pure red (1,0,0) gives (0.32, 0.14, 0.22).
                        DrawCartoonPill(itemRect, new Color(def.AccentColor.r * 0.24f + 0.08f, def.AccentColor.g * 0.24f + 0.14f, def.AccentColor.b * 0.24f + 0.22f, 0.96f), 2f);
                        Texture2D weaponIconTex = GetCustomWeaponIconTex(def.Id);
                        if (weaponIconTex != null)
                        {
                            GUI.DrawTexture(new Rect(itemRect.x + (itemRect.width - 64f) * 0.5f, itemRect.y + 6f, 64f, 42f), weaponIconTex, ScaleMode.ScaleToFit, true);
                        }
                        GUIStyle itemLbl = new GUIStyle(tokenStyle);
                        itemLbl.fontSize = 9;
                        itemLbl.normal.textColor = def.AccentColor;
                        DrawShadowLabel(new Rect(itemRect.x + 4f, itemRect.yMax - 20f, itemRect.width - 8f, 18f), def.Name.ToUpper(), itemLbl);
                    }

                    // This draws a 4 px gold marker at the reel's centre, where the winning item
                    // stops. GUI.color is then reset to white so later textures are not tinted.
                    GUI.color = new Color(1f, 0.84f, 0.18f, 0.95f);
                    GUI.DrawTexture(new Rect(reelClip.width * 0.5f - 2f, 0f, 4f, reelH), Texture2D.whiteTexture);
                    GUI.color = Color.white;
                }
                finally
                {
                    GUI.EndGroup();
                }
            }

            // VERTICAL BROWSE ARMORY CASE
            float browseY = cy + (vendingSpinning ? 164f : 66f);
            // Without the reel, the browse area uses a 66 px offset and 142 px of reserved height;
            // with it, 164 and 240. For ch 568 that gives 426 px or 328 px of height.
            float browseH = ch - (vendingSpinning ? 240f : 142f);

            // LEFT: VERTICAL SCROLLING WEAPONS LIST (54px rows)
            float listW = 315f;
            Rect listContainerRect = new Rect(cx + 18f, browseY, listW, browseH);
            DrawCartoonInsetBox(listContainerRect, new Color(0.05f, 0.10f, 0.19f, 0.96f));

            // The list holds indices into CustomGuns, so entries compare directly with
            // armorySelectedGunIdx.
            List<int> displayIndices = new List<int>();
            for (int i = 0; i < CustomGuns.Length; i++)
            {
                // harpoon_fish and master_sword are never listed, even when unlocked or impounded.
                if (CustomGuns[i].Id == "harpoon_fish" || CustomGuns[i].Id == "master_sword") continue;
                // && binds tighter than ||, so a gun is listed when it is in the normal pool, or
                // when it is unlocked, or when it is impounded. energy_sword, lancer_ar and
                // meteor-only guns therefore appear only in those last two cases.
                if (!IsMeteorOnlyGun(CustomGuns[i].Id) && CustomGuns[i].Id != "energy_sword" && CustomGuns[i].Id != "lancer_ar" && CustomGuns[i].Id != "master_sword" || UnlockedCustomGuns.Contains(CustomGuns[i].Id) || DeathLockedCustomGuns.Contains(CustomGuns[i].Id))
                {
                    displayIndices.Add(i);
                }
            }

            // This keeps the selection on a visible row. With nothing listed, it falls back to
            // index 0.
            if (!displayIndices.Contains(armorySelectedGunIdx))
            {
                armorySelectedGunIdx = displayIndices.Count > 0 ? displayIndices[0] : 0;
            }

            float rowH = 54f;
            float rowSp = 6f;
            // Content height is one 60 px step per row plus 8 px padding, but never shorter than
            // the view. Ten rows need 608 px and scroll inside a 418 px view.
            float listContentH = Mathf.Max(browseH - 12f, displayIndices.Count * (rowH + rowSp) + 8f);
            Rect listScrollViewRect = new Rect(listContainerRect.x + 4f, listContainerRect.y + 4f, listContainerRect.width - 8f, listContainerRect.height - 8f);
            // The content is 18 px narrower than the view to leave room for the always-on vertical
            // scrollbar requested below.
            Rect listInnerContentRect = new Rect(0f, 0f, listScrollViewRect.width - 18f, listContentH);
            // BeginScrollView returns the updated scroll position, which is stored back so the
            // list keeps its scroll. Inside the view, rows and the mouse position use content
            // coordinates.
            armoryListScroll = GUI.BeginScrollView(listScrollViewRect, armoryListScroll, listInnerContentRect, false, true);
            try
            {
                for (int d = 0; d < displayIndices.Count; d++)
                {
                    int gIdx = displayIndices[d];
                    CustomGunDef def = CustomGuns[gIdx];
                    bool isSelected = armorySelectedGunIdx == gIdx;
                    bool isUnlocked = UnlockedCustomGuns.Contains(def.Id);
                    // A gun counts as impounded only when it is not also unlocked, so a gun in
                    // both lists shows as unlocked.
                    bool isDeathLocked = !isUnlocked && DeathLockedCustomGuns.Contains(def.Id);
                    bool isEquipped = EquippedCustomGunId == def.Id;
                    int tier = GetGunTier(def.Id);

                    // Rows stack every 60 px (a 54 px row plus a 6 px gap), starting 4 px down.
                    Rect itemRow = new Rect(4f, 4f + d * (rowH + rowSp), listInnerContentRect.width - 8f, rowH);
                    bool rowHover = itemRow.Contains(Event.current.mousePosition);

                    // Row backing pill
                    Color rowBg = isSelected ? new Color(0.16f, 0.42f, 0.74f, 0.98f) :
                                  rowHover ? new Color(0.13f, 0.27f, 0.46f, 0.96f) : new Color(0.09f, 0.17f, 0.30f, 0.96f);
                    // Selected rows get a thicker pill outline, with an accent border drawn on
                    // top.
                    DrawCartoonPill(itemRow, rowBg, isSelected ? 2.5f : 1.5f);

                    if (isSelected)
                    {
                        DrawBorder(itemRow, 2, new Color(def.AccentColor.r, def.AccentColor.g, def.AccentColor.b, 0.92f));
                    }

                    // Left vertical accent stripe
                    GUI.color = isUnlocked ? def.AccentColor : new Color(0.38f, 0.42f, 0.48f, 0.75f);
                    // The stripe is tinted by the GUI.color set just above: the gun's accent when
                    // unlocked, grey otherwise.
                    GUI.DrawTexture(new Rect(itemRow.x + 5f, itemRow.y + 6f, 4f, rowH - 12f), Texture2D.whiteTexture);
                    GUI.color = Color.white;

                    // Weapon icon on left
                    Texture2D menuIconTex = GetCustomWeaponIconTex(def.Id);
                    // Name and status text start after the icon when there is one, otherwise 15 px
                    // in.
                    float gunTextX = itemRow.x + 15f;
                    if (menuIconTex != null)
                    {
                        float iconS = 42f;
                        GUI.color = isUnlocked ? Color.white : new Color(0.65f, 0.68f, 0.74f, 0.85f);
                        // The icon is drawn at 42x32 (a 0.76 aspect), vertically centred in the
                        // row and greyed when the gun is not unlocked.
                        GUI.DrawTexture(new Rect(itemRow.x + 13f, itemRow.y + (rowH - iconS * 0.76f) * 0.5f, iconS, iconS * 0.76f), menuIconTex, ScaleMode.ScaleToFit, true);
                        GUI.color = Color.white;
                        gunTextX = itemRow.x + 19f + iconS;
                    }

                    // The accent is pushed 45% toward white so the text reads on the dark row. A
                    // channel of 0.2 becomes 0.2 + 0.8 * 0.45 = 0.56.
                    Color brightAccent = new Color(Mathf.Lerp(def.AccentColor.r, 1f, 0.45f), Mathf.Lerp(def.AccentColor.g, 1f, 0.45f), Mathf.Lerp(def.AccentColor.b, 1f, 0.45f));

                    GUIStyle rowNameStyle = new GUIStyle(tokenStyle);
                    rowNameStyle.alignment = TextAnchor.MiddleLeft;
                    rowNameStyle.fontSize = 13;
                    rowNameStyle.normal.textColor = isSelected ? Color.white : (isUnlocked ? brightAccent : new Color(0.84f, 0.88f, 0.94f));
                    // Text widths leave 52 px at the right for the tier dots.
                    DrawShadowLabel(new Rect(gunTextX, itemRow.y + 5f, itemRow.xMax - gunTextX - 52f, 22f), def.Name, rowNameStyle);

                    GUIStyle rowStatStyle = new GUIStyle(tokenStyle);
                    rowStatStyle.alignment = TextAnchor.MiddleLeft;
                    rowStatStyle.fontSize = 10;
                    rowStatStyle.normal.textColor = isEquipped ? new Color(0.45f, 1f, 0.65f) : (isUnlocked ? new Color(0.62f, 0.88f, 1f) : (isDeathLocked ? new Color(1f, 0.56f, 0.34f) : new Color(0.66f, 0.72f, 0.80f)));
                    // Status priority runs equipped, unlocked, impounded, locked. The first two
                    // show the tier out of 4, and impounded shows the rebuy price.
                    string rowStatTag = isEquipped ? $"EQUIPPED • T{tier}/4" : (isUnlocked ? $"UNLOCKED • T{tier}/4" : (isDeathLocked ? "IMPOUNDED • $200" : "LOCKED"));
                    DrawShadowLabel(new Rect(gunTextX, itemRow.y + 27f, itemRow.xMax - gunTextX - 52f, 20f), rowStatTag, rowStatStyle);

                    // Tier dots are drawn only for unlocked guns.
                    if (isUnlocked)
                    {
                        float dotW = 8f;
                        float dotH = 8f;
                        float dotGap = 3f;
                        // Four 8 px dots with 3 px gaps span 41 px, which fits inside the 48 px
                        // reserved at the row's right edge.
                        float dotStartX = itemRow.xMax - 48f;
                        float dotY = itemRow.y + (rowH - dotH) * 0.5f;
                        for (int g = 1; g <= 4; g++)
                        {
                            // Dots up to the current tier light up green, and the fourth is gold.
                            // At tier 2, two dots are filled.
                            GUI.color = tier >= g ? (g == 4 ? new Color(1f, 0.82f, 0.22f, 1f) : new Color(0.32f, 0.95f, 0.58f, 1f)) : new Color(0.18f, 0.24f, 0.34f, 0.9f);
                            GUI.DrawTexture(new Rect(dotStartX + (g - 1) * (dotW + dotGap), dotY, dotW, dotH), Texture2D.whiteTexture);
                        }
                        GUI.color = Color.white;
                    }

                    // Clicking a row only selects it; equipping and purchases happen in the
                    // inspector.
                    if (GUI.Button(itemRow, GUIContent.none, GUIStyle.none))
                    {
                        armorySelectedGunIdx = gIdx;
                    }
                }
            }
            finally
            {
                // This pairs with BeginScrollView in a finally block so the GUI clip stack stays
                // balanced.
                GUI.EndScrollView();
            }

            // RIGHT: CUSTOM GUN INSPECTOR PANEL
            armorySelectedGunIdx = Mathf.Clamp(armorySelectedGunIdx, 0, CustomGuns.Length - 1);
            CustomGunDef selGun = CustomGuns[armorySelectedGunIdx];
            bool selUnlocked = UnlockedCustomGuns.Contains(selGun.Id);
            bool selDeathLocked = !selUnlocked && DeathLockedCustomGuns.Contains(selGun.Id);
            bool selEquipped = EquippedCustomGunId == selGun.Id;
            int selTier = GetGunTier(selGun.Id);

            // The inspector takes the panel width left after the list and margins: 980 - 315 - 50
            // = 615 px.
            float inspectW = cw - listW - 50f;
            Rect inspectArea = new Rect(listContainerRect.xMax + 14f, browseY, inspectW, browseH);
            DrawCartoonInsetBox(inspectArea, new Color(0.07f, 0.13f, 0.23f, 0.97f));
            // An accent border marks the gun as owned; locked and impounded guns get a neutral
            // blue-grey.
            DrawBorder(inspectArea, 2, selUnlocked ? new Color(selGun.AccentColor.r, selGun.AccentColor.g, selGun.AccentColor.b, 0.85f) : new Color(0.28f, 0.38f, 0.52f, 0.85f));

            Rect inspHeader = new Rect(inspectArea.x + 8f, inspectArea.y + 8f, inspectArea.width - 16f, 52f);
            DrawCartoonPill(inspHeader, new Color(0.10f, 0.20f, 0.35f, 0.96f), 2f);
            // This is the same whitening as the list rows, but 42% toward white.
            Color headerNameCol = new Color(Mathf.Lerp(selGun.AccentColor.r, 1f, 0.42f), Mathf.Lerp(selGun.AccentColor.g, 1f, 0.42f), Mathf.Lerp(selGun.AccentColor.b, 1f, 0.42f));

            GUIStyle inspNameStyle = new GUIStyle(GUI.skin.label);
            if (cartoonArmoryFont != null) inspNameStyle.font = cartoonArmoryFont;
            inspNameStyle.alignment = TextAnchor.MiddleLeft;
            inspNameStyle.fontSize = 18;
            inspNameStyle.fontStyle = FontStyle.Bold;
            inspNameStyle.normal.textColor = headerNameCol;
            DrawShadowLabel(new Rect(inspHeader.x + 14f, inspHeader.y + 4f, inspHeader.width - 130f, 26f), selGun.Name, inspNameStyle);

            GUIStyle inspSubStyle = new GUIStyle(GUI.skin.label);
            inspSubStyle.alignment = TextAnchor.MiddleLeft;
            inspSubStyle.fontSize = 11;
            inspSubStyle.fontStyle = FontStyle.Italic;
            inspSubStyle.normal.textColor = new Color(0.86f, 0.93f, 1f);
            DrawShadowLabel(new Rect(inspHeader.x + 14f, inspHeader.y + 28f, inspHeader.width - 130f, 18f), selGun.Subtitle, inspSubStyle);

            Rect inspTierChip = new Rect(inspHeader.xMax - 110f, inspHeader.y + 11f, 98f, 28f);
            // Chip colour is gold at tier 4, green at lower owned tiers, rust for impounded and
            // grey for locked.
            Color tierChipClr = selUnlocked ? (selTier >= 4 ? new Color(0.88f, 0.58f, 0.12f, 1f) : new Color(0.16f, 0.56f, 0.38f, 1f)) : (selDeathLocked ? new Color(0.68f, 0.24f, 0.14f, 0.98f) : new Color(0.22f, 0.24f, 0.28f, 0.96f));
            DrawCartoonPill(inspTierChip, tierChipClr, 1.5f);
            tokenStyle.normal.textColor = Color.white;
            DrawShadowLabel(inspTierChip, selUnlocked ? $"TIER {selTier} / 4" : (selDeathLocked ? "$200 REBUY" : "LOCKED"), tokenStyle);

            // The podium gets the browse height left after the header, tier cells, stats band and
            // buttons: browseH - 196, or 230 px when browseH is 426.
            Rect inspPodiumBox = new Rect(inspectArea.x + 14f, inspHeader.yMax + 8f, inspectArea.width - 28f, browseH - 196f);
            DrawCartoonInsetBox(inspPodiumBox, new Color(0.04f, 0.08f, 0.14f, 0.96f));

            Texture previewTex = GetArmoryGunPreviewTex(selGun.Id, false);
            if (previewTex != null)
            {
                GUI.DrawTexture(new Rect(inspPodiumBox.x + 4f, inspPodiumBox.y + 2f, inspPodiumBox.width - 8f, inspPodiumBox.height - 6f), previewTex, ScaleMode.ScaleToFit, true);
            }

            // TIER BREAKDOWN
            float attBandY = inspPodiumBox.yMax + 6f;
            float tierSegW = 6f;
            // Four cells with three 6 px gaps share the inner width. For 615 px that is (615 - 28
            // - 18) / 4 = 142.25 px each.
            float cellW = (inspectArea.width - 28f - tierSegW * 3f) / 4f;
            for (int g = 1; g <= 4; g++)
            {
                Rect cellRect = new Rect(inspectArea.x + 14f + (g - 1) * (cellW + tierSegW), attBandY, cellW, 18f);
                // A cell lights up only for an owned gun at or above that tier; tier 4 is gold and
                // lower tiers are blue.
                bool cellUnlocked = selUnlocked && selTier >= g;
                Color cellBg = cellUnlocked ? (g == 4 ? new Color(0.92f, 0.64f, 0.14f, 0.98f) : new Color(0.20f, 0.64f, 0.92f, 0.98f)) : new Color(0.12f, 0.18f, 0.28f, 0.95f);
                DrawCartoonPill(cellRect, cellBg, 1f);

                GUIStyle cellStyle = new GUIStyle(tokenStyle);
                cellStyle.fontSize = 9;
                cellStyle.normal.textColor = cellUnlocked ? Color.white : new Color(0.62f, 0.70f, 0.80f);
                DrawShadowLabel(cellRect, g == 1 ? "T1 BASE" : $"TIER {g}", cellStyle);
            }

            Rect statsBand = new Rect(inspectArea.x + 14f, attBandY + 24f, inspectArea.width - 28f, 44f);
            DrawCartoonInsetBox(statsBand, new Color(0.05f, 0.10f, 0.18f, 0.92f));

            GUIStyle statsLblStyle = new GUIStyle(GUI.skin.label);
            statsLblStyle.alignment = TextAnchor.MiddleCenter;
            statsLblStyle.wordWrap = true;
            statsLblStyle.fontSize = 11;
            statsLblStyle.fontStyle = FontStyle.Bold;
            statsLblStyle.normal.textColor = new Color(0.96f, 0.98f, 1f);
            // Word wrap lets longer StatsText fit inside the 44 px band.
            DrawShadowLabel(new Rect(statsBand.x + 8f, statsBand.y + 2f, statsBand.width - 16f, statsBand.height - 4f), selGun.StatsText, statsLblStyle);

            // BOTTOM ACTION BUTTONS
            float inspBtnW = (inspectArea.width - 40f) * 0.5f;
            // The two buttons split the inspector width minus 40 px of margins and gap, and sit 48
            // px above its bottom edge.
            float inspBtnY = inspectArea.yMax - 48f;

            Rect equipBtn = new Rect(inspectArea.x + 14f, inspBtnY, inspBtnW, 38f);
            bool equipHover = equipBtn.Contains(Event.current.mousePosition);
            // This is the rebuy price for one impounded gun. The same 200 appears in the labels,
            // messages and the group unlock button below.
            int customRebuyCost = 200;
            // This is only true for impounded guns; the unlocked and locked cases ignore it.
            bool canAffordCustomRebuy = selDeathLocked && MoneyManager.Money >= customRebuyCost && !vendingSpinning;
            Color equipBorderClr = selUnlocked ?
                (selEquipped ? new Color(0.14f, 0.58f, 0.36f, 1f) : (equipHover ? new Color(0.24f, 0.68f, 0.98f, 1f) : new Color(0.14f, 0.52f, 0.82f, 1f))) :
                (selDeathLocked && canAffordCustomRebuy ? (equipHover ? new Color(0.95f, 0.68f, 0.18f, 1f) : new Color(0.80f, 0.52f, 0.12f, 1f)) : new Color(selDeathLocked ? 0.32f : 0.22f, selDeathLocked ? 0.18f : 0.15f, selDeathLocked ? 0.12f : 0.10f, 0.96f));
            // The button colour covers five states: equipped (green), unlocked (blue, lighter on
            // hover), affordable rebuy (orange), unaffordable rebuy (dark rust) and locked (dark
            // brown).
            DrawCartoonPill(equipBtn, equipBorderClr, 2f);

            GUIStyle equipLblStyle = new GUIStyle(tokenStyle);
            equipLblStyle.fontSize = 11;
            equipLblStyle.normal.textColor = (selUnlocked || (selDeathLocked && canAffordCustomRebuy)) ? Color.white : new Color(0.70f, 0.65f, 0.58f);
            string equipBtnTxt = selEquipped ? "EQUIPPED" : (selUnlocked ? "CLICK TO EQUIP" : (selDeathLocked ? "RE-UNLOCK ($200)" : "LOCKED"));
            DrawShadowLabel(equipBtn, equipBtnTxt, equipLblStyle);

            // The hit box exists only while no roll is running, so equip and rebuy clicks are
            // ignored during a roll even though the label still draws.
            if (selUnlocked && !vendingSpinning)
            {
                if (GUI.Button(equipBtn, GUIContent.none, GUIStyle.none))
                {
                    // The timer is set before the weapon swap and the modifier refresh, in the
                    // same sequence the rebuy and impound paths use.
                    justSwitchedCustomGunTimer = 0.35f;
                    EnsurePlayerHasWeaponAndEquip(selGun.Id);
                    ApplyRoguelikeModifiers();
                    ShowNotification("Equipped: " + selGun.Name);
                }
            }
            else if (selDeathLocked && !vendingSpinning)
            {
                // Unlike the tier button, the rebuy hit box is live without enough money, so a
                // click gives feedback instead of doing nothing.
                if (GUI.Button(equipBtn, GUIContent.none, GUIStyle.none))
                {
                    // Money is checked again at click time; canAffordCustomRebuy only styles the
                    // button.
                    if (MoneyManager.Money >= customRebuyCost)
                    {
                        DeductPlayerMoney(customRebuyCost);
                        // Moves the gun from impounded to unlocked without duplicating it, then
                        // equips the gun and saves the profile.
                        DeathLockedCustomGuns.Remove(selGun.Id);
                        if (!UnlockedCustomGuns.Contains(selGun.Id)) UnlockedCustomGuns.Add(selGun.Id);
                        justSwitchedCustomGunTimer = 0.35f;
                        EnsurePlayerHasWeaponAndEquip(selGun.Id);
                        ApplyRoguelikeModifiers();
                        SaveCurrentProfile();
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.90f);
                        ShowNotification("RE-UNLOCKED: " + selGun.Name + " (-$200)");
                    }
                    else
                    {
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadStartClip(), 0.35f);
                        ShowNotification("Need $200 to re-unlock " + selGun.Name + "!");
                    }
                }
            }

            bool selMaxed = selTier >= 4;
            // The tier button is live only for an owned, not-maxed gun, with at least one token
            // and no roll running.
            bool canAffordFinalTier = selUnlocked && !selMaxed && GunTokens > 0 && !vendingSpinning;
            Rect mainTierBtn = new Rect(equipBtn.xMax + 12f, inspBtnY, inspBtnW, 38f);
            bool finalTierHover = canAffordFinalTier && mainTierBtn.Contains(Event.current.mousePosition);
            Color finalTierClr = selMaxed ? new Color(0.96f, 0.66f, 0.12f, 1f) :
                                 (canAffordFinalTier ? (finalTierHover ? new Color(0.72f, 0.34f, 0.96f, 1f) : new Color(0.56f, 0.24f, 0.84f, 1f)) : new Color(0.20f, 0.14f, 0.10f, 0.92f));
            DrawCartoonPill(mainTierBtn, finalTierClr, 2f);

            GUIStyle tierLblStyle = new GUIStyle(equipLblStyle);
            tierLblStyle.fontSize = 10;
            tierLblStyle.normal.textColor = selMaxed ? new Color(0.12f, 0.08f, 0.04f) : (canAffordFinalTier ? Color.white : new Color(0.65f, 0.60f, 0.54f));
            // The text depends on the current tier and the gun id. Below tier 2 it names the tier
            // 2 perk, with HEAT-SEEKER for any id not listed. At tier 2 it names tier 3 (LASER
            // SIGHT by default), at tier 3 it names tier 4 (CROSSHAIR by default), and at tier 4
            // it shows MAXED.
            string tierBtnTxt = !selUnlocked ? "LOCKED" : (selTier < 2
                ? (selGun.Id == "minigun" ? "T2: +100 CLIP (1 TKN)" : selGun.Id == "golden_deagle" ? "T2: DUAL WIELD (1 TKN)" : selGun.Id == "handgun" ? "T2: DOUBLE BANG (1 TKN)" : selGun.Id == "scuba_kit" ? "T2: 60s AIR (+15s) (1 TKN)" : selGun.Id == "raygun" ? "T2: PORTER'S X2 (1 TKN)" : selGun.Id == "handsome_jack" ? "T2: QUICK-LEVER + 10-RD TUBE (1 TKN)" : selGun.Id == "needler" ? "T2: SUPER-TRACKER (1 TKN)" : selGun.Id == "dragon_scimitar" ? "T2: 2X DAMAGE (1 TKN)" : selGun.Id == "diamond_pickaxe" ? "T2: +65% PICKAXE DMG (1 TKN)" : "T2: HEAT-SEEKER (1 TKN)")
                : (selTier == 2 ? (selGun.Id == "scuba_kit" ? "T3: 75s AIR + FLIPPERS (1 TKN)" : selGun.Id == "needler" ? "T3: DUAL WIELD (1 TKN)" : selGun.Id == "dragon_scimitar" ? "T3: DRAGON DEFENDER (1 TKN)" : selGun.Id == "diamond_pickaxe" ? "T3: COBBLESTONE [RMB] (1 TKN)" : "T3: LASER SIGHT (1 TKN)")
                : (selTier == 3 ? (selGun.Id == "scuba_kit" ? "T4: 90s AIR (+15s) (1 TKN)" : selGun.Id == "dragon_scimitar" ? "T4: SPECIAL ATTACK (1 TKN)" : selGun.Id == "diamond_pickaxe" ? "T4: ENCHANTED +50% DMG (1 TKN)" : "T4: CROSSHAIR (1 TKN)")
                : "MAXED (TIER 4)")));
            DrawShadowLabel(mainTierBtn, tierBtnTxt, tierLblStyle);

            // && short-circuits, so no hit box is created when the upgrade is unavailable.
            if (canAffordFinalTier && GUI.Button(mainTierBtn, GUIContent.none, GUIStyle.none))
            {
                // One token buys exactly one tier. The new tier is stored and the profile saved
                // before any per-gun effects below run.
                GunTokens -= 1;
                int newTier = selTier + 1;
                SetGunTier(selGun.Id, newTier);
                SaveCurrentProfile();
                if (newTier == 2)
                {
                    if (selGun.Id == "minigun")
                    {
                        standaloneMaxAmmo["minigun"] = 300;
                        // Raises the cap to 300 and adds 100 to the current clip, using 200 when
                        // no clip value is stored yet. A clip at 200 becomes 300.
                        standaloneAmmo["minigun"] = (standaloneAmmo.ContainsKey("minigun") ? standaloneAmmo["minigun"] : 200) + 100;
                        ShowNotification("MINIGUN TIER 2: +100 Bullets in Clip (300-Round Drum)!");
                    }
                    else if (selGun.Id == "golden_deagle")
                    {
                        // The clip becomes 14 and is filled, followed by SyncStandaloneWeaponRig,
                        // as the tier 3 melee upgrades below also do.
                        standaloneMaxAmmo["golden_deagle"] = 14;
                        standaloneAmmo["golden_deagle"] = 14;
                        SyncStandaloneWeaponRig();
                        ShowNotification("GOLDEN DEAGLE TIER 2: Dual Wield Unlocked!");
                    }
                    else if (selGun.Id == "handgun")
                    {
                        // Some tier 2 perks change no values here and only announce the unlock.
                        ShowNotification("THE HANDGUN TIER 2: Double-Bang Shot Unlocked!");
                    }
                    else if (selGun.Id == "rpg")
                    {
                        ShowNotification("RPG-7 TIER 2: Heat-Seeker Rockets when ADS'ing!");
                    }
                    else if (selGun.Id == "raygun")
                    {
                        // These upgrades set both the cap and the current clip to the new size, so
                        // the clip is full right after buying.
                        standaloneMaxAmmo["raygun"] = 40;
                        standaloneAmmo["raygun"] = 40;
                        ShowNotification("RAYGUN TIER 2: Porter's X2! 40-Round Cell & Crimson Plasma!");
                    }
                    else if (selGun.Id == "needler")
                    {
                        standaloneMaxAmmo["needler"] = 30;
                        standaloneAmmo["needler"] = 30;
                        ShowNotification("MEDDLER TIER 2: Super-Tracker! 5-Needle Supercombine & 30-Shard Clip!");
                    }
                    else if (selGun.Id == "dragon_scimitar")
                    {
                        ShowNotification("DRAGON SCIMITAR TIER 2: Double Damage Unlocked!");
                    }
                    else if (selGun.Id == "diamond_pickaxe")
                    {
                        ShowNotification("BEDROCK-BITER TIER 2: +65% Pickaxe Damage Unlocked!");
                    }
                    else if (selGun.Id == "handsome_jack")
                    {
                        standaloneMaxAmmo["handsome_jack"] = 10;
                        standaloneAmmo["handsome_jack"] = 10;
                        ShowNotification("THE HANDSOME JACK TIER 2: Quick-Lever Fire Rate & 10-Round Tube!");
                    }
                }
                else if (newTier == 3)
                {
                    // Only these two ids resync the rig at tier 3. Every id shares one
                    // notification built from the gun name plus a per-id suffix.
                    if (selGun.Id == "dragon_scimitar" || selGun.Id == "diamond_pickaxe") SyncStandaloneWeaponRig();
                    ShowNotification(selGun.Name + (selGun.Id == "needler" ? " TIER 3: Dual Wield Unlocked!" : (selGun.Id == "dragon_scimitar" ? " TIER 3: Dragon Defender & Bonus Damage Unlocked!" : (selGun.Id == "diamond_pickaxe" ? " TIER 3: Offhand Cobblestone! [RMB] Build on Grid (4s Decay)!" : " TIER 3: Laser Sight Equipped!"))));
                }
                else if (newTier == 4)
                {
                    // Tier 4 changes nothing here beyond the tier already saved; it only shows the
                    // notification.
                    ShowNotification(selGun.Name + (selGun.Id == "dragon_scimitar" ? " TIER 4: Special Attack [RMB: SEVER] Unlocked!" : (selGun.Id == "diamond_pickaxe" ? " TIER 4: ENCHANTED! +50% Further Damage & Enchantment Glint!" : " TIER 4: Dynamic Crosshair Unlocked!")));
                }
                // The jingle plays for every upgrade, whichever tier was reached.
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.90f);
            }

            // BOTTOM: BUY BUTTONS
            bool hasScubaRow = UnlockedCustomGuns.Contains("scuba_kit");
            // The optional scuba and impound buttons change the button count, which resizes every
            // button in the row.
            bool hasImpoundRow = DeathLockedCustomGuns.Count > 0;
            int buyBtnCount = 3 + (hasScubaRow ? 1 : 0) + (hasImpoundRow ? 1 : 0);
            float buyBtnGap = 10f;
            // The buttons share the panel width minus 52 px of margins and the gaps. With cw 980,
            // three buttons are floor(908 / 3) = 302 px each and five are floor(888 / 5) = 177 px
            // each.
            float buyBtnW = Mathf.Floor((cw - 52f - buyBtnGap * (buyBtnCount - 1)) / buyBtnCount);
            float buyBtnX = cx + 26f;

            Rect spinBtnRect = new Rect(buyBtnX, cy + ch - 68f, buyBtnW, 46f);
            bool canAffordSpin = GunTokens > 0 && !vendingSpinning;
            bool spinHover = canAffordSpin && spinBtnRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(spinBtnRect, canAffordSpin ? (spinHover ? new Color(0.24f, 0.72f, 0.98f, 1f) : new Color(0.14f, 0.54f, 0.86f, 1f)) : new Color(0.12f, 0.20f, 0.32f, 0.92f), 2f);

            GUIStyle spinBtnLblStyle = new GUIStyle(GUI.skin.label);
            if (cartoonArmoryFont != null) spinBtnLblStyle.font = cartoonArmoryFont;
            spinBtnLblStyle.alignment = TextAnchor.MiddleCenter;
            // The font shrinks as more buttons squeeze into the row, and the labels below copy
            // this style.
            spinBtnLblStyle.fontSize = buyBtnCount >= 5 ? 9 : (buyBtnCount >= 4 ? 10 : 11);
            spinBtnLblStyle.fontStyle = FontStyle.Bold;
            spinBtnLblStyle.normal.textColor = canAffordSpin ? Color.white : new Color(0.65f, 0.60f, 0.54f);
            // The rolling state takes priority over the token count in the label.
            string spinBtnLbl = vendingSpinning ? "ROLLING ARMORY..." : (GunTokens > 0 ? $"ROLL NEW ITEM (1 TKN • {GunTokens})" : "NEED 1 GUN TOKEN");
            DrawShadowLabel(spinBtnRect, spinBtnLbl, spinBtnLblStyle);

            // The roll button is live only with a token in hand and no roll running;
            // StartVendingRoll starts the roll.
            if (canAffordSpin && GUI.Button(spinBtnRect, GUIContent.none, GUIStyle.none))
            {
                StartVendingRoll();
            }

            Rect purchaseBtnRect = new Rect(spinBtnRect.xMax + buyBtnGap, cy + ch - 68f, buyBtnW, 46f);
            // A gun token costs 2500 in money.
            int tokenCost = 2500;
            bool canAffordToken = MoneyManager.Money >= tokenCost && !vendingSpinning;
            bool purchaseHover = canAffordToken && purchaseBtnRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(purchaseBtnRect, canAffordToken ? (purchaseHover ? new Color(0.98f, 0.78f, 0.22f, 1f) : new Color(0.84f, 0.62f, 0.12f, 1f)) : new Color(0.12f, 0.20f, 0.32f, 0.92f), 2f);

            GUIStyle purchaseLblStyle = new GUIStyle(spinBtnLblStyle);
            purchaseLblStyle.normal.textColor = canAffordToken ? Color.white : new Color(0.65f, 0.60f, 0.54f);
            // A shorter label is used when five buttons share the row.
            DrawShadowLabel(purchaseBtnRect, buyBtnCount >= 5 ? "BUY TOKEN ($2,500)" : "BUY GUN TOKEN ($2,500)", purchaseLblStyle);

            if (canAffordToken && GUI.Button(purchaseBtnRect, GUIContent.none, GUIStyle.none))
            {
                // The money is deducted and the token added on the same click, then the profile is
                // saved.
                DeductPlayerMoney(tokenCost);
                GunTokens += 1;
                SaveCurrentProfile();
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.90f);
                ShowNotification("GUN TOKEN PURCHASED! (-$2,500 • +1 Gun Token)");
            }

            Rect ammoBtnRect = new Rect(purchaseBtnRect.xMax + buyBtnGap, cy + ch - 68f, buyBtnW, 46f);
            int refillCost = 750;
            // A refill also needs at least one unlocked custom gun, besides the 750 and no roll
            // running.
            bool canAffordRefill = MoneyManager.Money >= refillCost && UnlockedCustomGuns.Count > 0 && !vendingSpinning;
            bool refillHover = canAffordRefill && ammoBtnRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(ammoBtnRect, canAffordRefill ? (refillHover ? new Color(0.24f, 0.78f, 0.48f, 1f) : new Color(0.14f, 0.58f, 0.36f, 1f)) : new Color(0.12f, 0.20f, 0.32f, 0.92f), 2f);

            GUIStyle ammoLblStyle = new GUIStyle(spinBtnLblStyle);
            ammoLblStyle.normal.textColor = canAffordRefill ? Color.white : new Color(0.65f, 0.60f, 0.54f);
            DrawShadowLabel(ammoBtnRect, buyBtnCount >= 4 ? "BUY AMMO (+2 MAGS • $750)" : "BUY AMMO (+2 MAGS ALL GUNS) • $750", ammoLblStyle);

            // TUTORIAL: pulsing highlight and hint banner over BUY AMMO while meteorAmmoGuideStep == 2
            if (meteorAmmoGuideStep == 2)
            {
                // The border alpha pulses between 0.35 and 1 as |sin(6.5t)|, one full pulse about
                // every 0.48 s.
                float pulse = 0.35f + 0.65f * Mathf.Abs(Mathf.Sin(Time.time * 6.5f));
                DrawBorder(new Rect(ammoBtnRect.x - 4f, ammoBtnRect.y - 4f, ammoBtnRect.width + 8f, ammoBtnRect.height + 8f), 3, new Color(1f, 0.86f, 0.22f, pulse));
                // The banner sits 54 px above the ammo button and extends 24 px past it on each
                // side.
                Rect tutorialBanner = new Rect(ammoBtnRect.x - 24f, ammoBtnRect.y - 54f, ammoBtnRect.width + 48f, 44f);
                DrawCartoonWoodPanel(tutorialBanner, 2f);
                DrawBorder(new Rect(tutorialBanner.x - 3f, tutorialBanner.y - 3f, tutorialBanner.width + 6f, tutorialBanner.height + 6f), 2, new Color(1f, 0.86f, 0.22f, pulse));

                GUIStyle arrowStyle = new GUIStyle(GUI.skin.label);
                arrowStyle.fontSize = 12;
                arrowStyle.fontStyle = FontStyle.Bold;
                arrowStyle.wordWrap = true;
                arrowStyle.alignment = TextAnchor.MiddleCenter;
                arrowStyle.normal.textColor = new Color(1f, 0.90f, 0.42f);
                DrawShadowLabel(new Rect(tutorialBanner.x + 8f, tutorialBanner.y + 4f, tutorialBanner.width - 16f, tutorialBanner.height - 8f), "1 CLIP ONLY! Click BUY AMMO ($750) below for +2 Reserve Mags!", arrowStyle);
            }

            if (canAffordRefill && GUI.Button(ammoBtnRect, GUIContent.none, GUIStyle.none))
            {
                // Buying ammo while the guide is at step 2 ends the guide.
                if (meteorAmmoGuideStep == 2)
                {
                    meteorAmmoGuideStep = 0; // tutorial complete
                }
                DeductPlayerMoney(refillCost);
                // Every unlocked custom gun gets two reserve mags, counting from 0 if it had no
                // entry.
                for (int i = 0; i < UnlockedCustomGuns.Count; i++)
                {
                    string gId = UnlockedCustomGuns[i];
                    int prevMags = standaloneReserveMags.ContainsKey(gId) ? standaloneReserveMags[gId] : 0;
                    standaloneReserveMags[gId] = prevMags + 2;
                    // An empty clip with a known max is refilled at once and uses one of the two
                    // new mags: prevMags 1 goes to 3, then to 2 with a full clip.
                    if (standaloneAmmo.ContainsKey(gId) && standaloneAmmo[gId] <= 0 && standaloneMaxAmmo.ContainsKey(gId))
                    {
                        standaloneAmmo[gId] = standaloneMaxAmmo[gId];
                        standaloneReserveMags[gId] = prevMags + 1;
                    }
                }
                SaveCurrentProfile();
                ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadFinishClip(), 0.90f);
                ShowNotification("AMMO RESUPPLIED! (-$750 • +2 Reserve Mags for all unlocked custom guns!)");
            }

            if (hasScubaRow)
            {
                float scubaMaxRefill = GetScubaMaxOxygen();
                // The tank counts as full within 0.1 s of max, so a tiny shortfall does not keep
                // the refill button live.
                bool scubaTankFull = scubaOxygen >= scubaMaxRefill - 0.1f;
                int scubaRefillCost = 150;
                Rect oxygenBtnRect = new Rect(ammoBtnRect.xMax + buyBtnGap, cy + ch - 68f, buyBtnW, 46f);
                // Oxygen cannot be bought when the tank is full, money is short or a roll is
                // running.
                bool canAffordOxygen = !scubaTankFull && MoneyManager.Money >= scubaRefillCost && !vendingSpinning;
                bool oxyHover = canAffordOxygen && oxygenBtnRect.Contains(Event.current.mousePosition);
                Color oxyClr = canAffordOxygen ? (oxyHover ? new Color(0.22f, 0.86f, 0.98f, 1f) : new Color(0.12f, 0.64f, 0.78f, 1f)) : new Color(0.12f, 0.20f, 0.32f, 0.92f);
                DrawCartoonPill(oxygenBtnRect, oxyClr, 2f);

                GUIStyle oxyLblStyle = new GUIStyle(ammoLblStyle);
                oxyLblStyle.normal.textColor = canAffordOxygen ? Color.white : new Color(0.65f, 0.60f, 0.54f);
                // Both label states show seconds rounded to whole numbers.
                string oxyLabel = scubaTankFull
                    ? $"OXYGEN FULL ({scubaMaxRefill:0}s / {scubaMaxRefill:0}s)"
                    : $"REFILL OXYGEN ${scubaRefillCost} ({scubaOxygen:0}/{scubaMaxRefill:0}s)";
                DrawShadowLabel(oxygenBtnRect, oxyLabel, oxyLblStyle);

                if (canAffordOxygen && GUI.Button(oxygenBtnRect, GUIContent.none, GUIStyle.none))
                {
                    DeductPlayerMoney(scubaRefillCost);
                    // The refill sets oxygen straight to the current maximum from
                    // GetScubaMaxOxygen.
                    scubaOxygen = scubaMaxRefill;
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetScubaBreathClip(), 0.72f);
                    ShowNotification($"OXYGEN TANK REFILLED (-${scubaRefillCost})! ({scubaMaxRefill:0}s / {scubaMaxRefill:0}s)");
                }
            }

            if (hasImpoundRow)
            {
                int group = DeathLockedCustomGuns.Count;
                // This counts how many impounded guns the money covers at 200 each, capped by how
                // many are impounded. With 450 money and 3 impounded, min(3, 2) = 2 guns for 400.
                int canAffordGroup = Mathf.Min(group, Mathf.FloorToInt(MoneyManager.Money / 200f));
                int refundGroupCost = canAffordGroup * 200;
                // The button takes the slot after the oxygen button when that exists, otherwise
                // the slot right after the ammo button.
                float refundBtnX = hasScubaRow ? (ammoBtnRect.xMax + buyBtnGap + buyBtnW + buyBtnGap) : (ammoBtnRect.xMax + buyBtnGap);
                Rect refundBtnRect = new Rect(refundBtnX, cy + ch - 68f, buyBtnW, 46f);
                bool canAffordRefund = canAffordGroup > 0 && !vendingSpinning;
                bool refundHover = canAffordRefund && refundBtnRect.Contains(Event.current.mousePosition);
                Color refundClr = canAffordRefund ? (refundHover ? new Color(0.95f, 0.68f, 0.18f, 1f) : new Color(0.80f, 0.52f, 0.12f, 1f)) : new Color(0.24f, 0.15f, 0.11f, 0.94f);
                DrawCartoonPill(refundBtnRect, refundClr, 2f);

                GUIStyle refundLblStyle = new GUIStyle(ammoLblStyle);
                refundLblStyle.normal.textColor = canAffordRefund ? Color.white : new Color(0.70f, 0.65f, 0.58f);
                // There are three label cases: all guns affordable, a random subset, or none.
                string refundBtnTxt = canAffordGroup >= group
                    ? $"UNLOCK ALL ({group} • ${refundGroupCost})"
                    : (canAffordGroup > 0 ? $"UNLOCK {canAffordGroup}/{group} RANDOM (${refundGroupCost})" : "UNLOCK ALL (NEED $200)");
                DrawShadowLabel(refundBtnRect, refundBtnTxt, refundLblStyle);

                // The hit box is live even when nothing is affordable, so a click can report the
                // shortfall. The roll check comes after the button call.
                if (GUI.Button(refundBtnRect, GUIContent.none, GUIStyle.none) && !vendingSpinning)
                {
                    if (canAffordGroup > 0)
                    {
                        DeductPlayerMoney(refundGroupCost);
                        // A copy is shuffled with Fisher-Yates. Random.Range with int bounds
                        // excludes the max, so i + 1 lets a position swap with itself and the
                        // order comes out uniform. The copy is needed because
                        // DeathLockedCustomGuns is changed in the loop below.
                        List<string> shuffledImpounded = new List<string>(DeathLockedCustomGuns);
                        for (int i = shuffledImpounded.Count - 1; i > 0; i--)
                        {
                            int rIdx = UnityEngine.Random.Range(0, i + 1);
                            string temp = shuffledImpounded[i];
                            shuffledImpounded[i] = shuffledImpounded[rIdx];
                            shuffledImpounded[rIdx] = temp;
                        }

                        string firstUnlockedId = "";
                        // The first canAffordGroup ids of the shuffled copy are freed; when all
                        // are affordable, every impounded gun is freed.
                        for (int i = 0; i < canAffordGroup; i++)
                        {
                            string gId = shuffledImpounded[i];
                            DeathLockedCustomGuns.Remove(gId);
                            if (!UnlockedCustomGuns.Contains(gId)) UnlockedCustomGuns.Add(gId);
                            if (string.IsNullOrEmpty(firstUnlockedId)) firstUnlockedId = gId;
                        }

                        // A gun is auto-equipped only when nothing is equipped, and it is the
                        // first one freed in shuffled order.
                        if (string.IsNullOrEmpty(EquippedCustomGunId) && !string.IsNullOrEmpty(firstUnlockedId))
                        {
                            justSwitchedCustomGunTimer = 0.35f;
                            EnsurePlayerHasWeaponAndEquip(firstUnlockedId);
                        }
                        // The modifiers and the save run once, after the whole batch.
                        ApplyRoguelikeModifiers();
                        SaveCurrentProfile();
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetGunUnlockJingleClip(), 0.90f);
                        ShowNotification(canAffordGroup >= group ? $"ALL IMPOUNDED GUNS UNLOCKED! (-${refundGroupCost})" : $"UNLOCKED {canAffordGroup}/{group} RANDOM IMPOUNDED GUN(S)! (-${refundGroupCost})");
                    }
                    else
                    {
                        ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetReloadStartClip(), 0.35f);
                        ShowNotification("Need at least $200 to unlock an impounded gun!");
                    }
                }
            }
        }
    }
}

/*
 * Draws two overlays on the main menu with Unity's immediate-mode GUI. One is a changelog pill
 * that opens a scrollable modal. The other is a row of link buttons placed beside the screen rect
 * of cachedDiscordRt; the third button shows the result of an update check. That check runs once
 * on a background thread against the Thunderstore package API, and the thread hands its result to
 * the GUI through static flags read every frame. Telemetry state loaded from a config file drives
 * a heartbeat POST, also sent on a background thread, each time the elapsed seconds passed in by
 * the caller add up to 120. Small solid-colour textures and a round dot texture are built lazily
 * and cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using BepInEx;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Shown in the up-to-date label and sent in both request user agents and the heartbeat
        /// body. IsRemoteVersionNewer compares the fetched release number against it.
        /// </summary>
        public const string MOD_VERSION = "0.9.52";
        /// <summary>
        /// Target of the heartbeat POST. When the ROGUELIKE_HEARTBEAT_URL environment variable is
        /// set, only this constant's path is kept, appended to the variable's value.
        /// </summary>
        private const string TELEMETRY_HEARTBEAT_URL = "https://reelbound-telemetry.example/heartbeat";
        /// <summary>
        /// Full-screen backdrop drawn behind the changelog modal; it is assigned outside these
        /// methods.
        /// </summary>
        private Texture2D overlayTex;

        /// <summary>
        /// Solid-colour 2x2 textures are created on first draw and then reused, so each one is
        /// built once per process and not on every OnGUI event. Both draw methods use bmcBlackTex
        /// and bmcCoffeeTex, so each method creates them if they are still null.
        /// </summary>
        private static Texture2D bmcBgTex;
        private static Texture2D bmcHoverTex;
        private static Texture2D bmcBlackTex;
        private static Texture2D bmcCoffeeTex;


        /// <summary>
        /// Fill and hover textures for the second and third link buttons, created the same lazy way
        /// in DrawMainMenuDonateButton.
        /// </summary>
        private static Texture2D ixnonorBgTex;
        private static Texture2D ixnonorHoverTex;
        private static Texture2D tsBgTex;
        private static Texture2D tsHoverTex;

        private static Texture2D clBgTex;
        private static Texture2D clHoverTex;
        /// <summary>
        /// Static, so the modal stays open across frames. The changelog pill toggles it; Escape or
        /// the close button clears it.
        /// </summary>
        private static bool isChangelogModalOpen = false;
        /// <summary>
        /// Scroll offset fed back into BeginScrollView every frame and reset to the top whenever
        /// the pill is clicked.
        /// </summary>
        private static Vector2 changelogScrollPos;

        /// <summary>
        /// versionCheckStarted makes the network check run once per process, with no retry after a
        /// failure. The background thread writes versionCheckDone and isUpdateAvailable while the
        /// GUI thread reads them, and volatile keeps those reads current.
        /// </summary>
        private static bool versionCheckStarted = false;
        private static volatile bool versionCheckDone = false;
        /// <summary>
        /// Stays null when the request fails or neither regex matches; the label then falls back to
        /// its neutral text.
        /// </summary>
        private static string remoteLatestVersion = null;
        private static volatile bool isUpdateAvailable = false;

        /// <summary>
        /// telemetryEnabled starts false and only a config line can turn it on. telemetryTimer
        /// counts seconds since the last heartbeat was sent.
        /// </summary>
        private static bool telemetryInitDone = false;
        private static bool telemetryEnabled = false;
        private static string telemetryClientId = null;
        private static float telemetryTimer = 0f;

        /// <summary>
        /// Call this from OnGUI. It returns at once when the anchor is inactive and the modal is
        /// closed. An open modal is still drawn without the anchor, so it can still be closed with
        /// Escape or its button. Every exception is swallowed, so a drawing failure never reaches
        /// the caller.
        /// </summary>
        void DrawMainMenuChangelogUI()
        {
            try
            {
                bool hasDiscordRt = cachedDiscordRt != null && cachedDiscordRt.gameObject.activeInHierarchy;
                if (!hasDiscordRt && !isChangelogModalOpen) return;

                // Lazily init textures so we can draw them even before the Donate button is ever rendered
                if (bmcBlackTex == null) bmcBlackTex = MakeTex(2, 2, new Color(0f, 0f, 0f, 1f));
                if (bmcCoffeeTex == null) bmcCoffeeTex = MakeTex(2, 2, new Color(1f, 0.867f, 0f, 1f));
                if (clBgTex == null) clBgTex = MakeTex(2, 2, new Color(0.11f, 0.24f, 0.44f, 0.96f));
                if (clHoverTex == null) clHoverTex = MakeTex(2, 2, new Color(0.18f, 0.36f, 0.64f, 1f));

                if (hasDiscordRt)
                {
                    float clw = 158f;
                    float clh = 38f;
                    // The pill sits 18 px from the top-right corner; on a 1920 px wide screen that
                    // gives x = 1920 - 158 - 18 = 1744.
                    float clx = Screen.width - clw - 18f;
                    float cly = 18f;
                    Rect clRect = new Rect(clx, cly, clw, clh);
                    bool clHover = clRect.Contains(Event.current.mousePosition);
                    DrawCartoonPill(clRect, clHover ? new Color(0.18f, 0.42f, 0.76f, 1f) : new Color(0.10f, 0.24f, 0.48f, 0.98f), 2.5f);

                    // The icon is built from stacked rects: a black frame, a white page inside it,
                    // then three short black lines.
                    float cupIconX = clx + 13f;
                    float cupIconY = cly + 11f;
                    GUI.DrawTexture(new Rect(cupIconX, cupIconY, 14f, 16f), bmcBlackTex);
                    GUI.DrawTexture(new Rect(cupIconX + 2f, cupIconY + 2f, 10f, 12f), (new Color(1f, 0.95f, 0.8f, 1f).a > 0 ? Texture2D.whiteTexture : Texture2D.whiteTexture));
                    GUI.DrawTexture(new Rect(cupIconX + 4f, cupIconY + 4f, 6f, 2f), bmcBlackTex);
                    GUI.DrawTexture(new Rect(cupIconX + 4f, cupIconY + 8f, 6f, 2f), bmcBlackTex);
                    GUI.DrawTexture(new Rect(cupIconX + 4f, cupIconY + 11f, 4f, 1f), bmcBlackTex);

                    GUIStyle clLabel = new GUIStyle(GUI.skin.label);
                    clLabel.fontSize = 13;
                    clLabel.fontStyle = FontStyle.Bold;
                    clLabel.alignment = TextAnchor.MiddleLeft;
                    clLabel.normal.textColor = new Color(1f, 0.92f, 0.56f);
                    DrawShadowLabel(new Rect(clx + 35f, cly, clw - 41f, clh), "CHANGELOG", clLabel);

                    // An invisible button covers the drawn pill and acts as its hit area. Each
                    // click flips the modal and scrolls back to the top.
                    if (GUI.Button(clRect, GUIContent.none, GUIStyle.none))
                    {
                        isChangelogModalOpen = !isChangelogModalOpen;
                        changelogScrollPos = new Vector2(0, 0);
                    }
                }

                if (!isChangelogModalOpen) return;

                // Escape is checked before anything in the modal is drawn. Use() consumes the key
                // event so later GUI code in this pass does not react to it too.
                if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)
                {
                    isChangelogModalOpen = false;
                    Event.current.Use();
                    return;
                }

                GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), overlayTex);

                // The modal is at most 820x640 and keeps 30 px margins on small screens. For
                // example, 1280x720 gives 820x640 at (230, 40), and 800x600 gives 740x540 at (30,
                // 30).
                float mw = Mathf.Min(820f, Screen.width - 60f);
                float mh = Mathf.Min(640f, Screen.height - 60f);
                float mx = (Screen.width - mw) * 0.5f;
                float my = (Screen.height - mh) * 0.5f;

                Rect bgRect = new Rect(mx, my, mw, mh);
                DrawCartoonWoodPanel(bgRect, 4f);

                Rect titleRect = new Rect(mx + 16f, my + 14f, mw - 32f, 42f);
                GUIStyle clTitle = new GUIStyle(GUI.skin.label);
                clTitle.fontSize = 20;
                clTitle.fontStyle = FontStyle.Bold;
                clTitle.alignment = TextAnchor.MiddleLeft;
                clTitle.normal.textColor = new Color(1f, 0.90f, 0.36f);
                DrawShadowLabel(new Rect(titleRect.x + 6f, titleRect.y, titleRect.width - 130f, 28f), "REELBOUND CHANGELOG", clTitle);

                GUIStyle clSub = new GUIStyle(GUI.skin.label);
                clSub.fontSize = 11;
                clSub.fontStyle = FontStyle.Bold;
                clSub.alignment = TextAnchor.MiddleLeft;
                clSub.normal.textColor = new Color(0.76f, 0.86f, 0.98f);
                DrawShadowLabel(new Rect(titleRect.x + 6f, titleRect.y + 24f, titleRect.width - 130f, 18f), "Auto-synced from CHANGELOG.md • Full Release History", clSub);

                // The close button sits at the right end of the title row. Returning after a click
                // skips the rest of this frame's drawing.
                Rect closeRect = new Rect(titleRect.xMax - 96f, titleRect.y + 4f, 92f, 32f);
                GUIStyle clCloseStyle = new GUIStyle(GUI.skin.label);
                clCloseStyle.fontSize = 12;
                clCloseStyle.fontStyle = FontStyle.Bold;
                clCloseStyle.alignment = TextAnchor.MiddleCenter;
                clCloseStyle.normal.textColor = Color.white;
                DrawCartoonPill(closeRect, closeRect.Contains(Event.current.mousePosition) ? new Color(0.92f, 0.28f, 0.28f, 1f) : new Color(0.68f, 0.16f, 0.16f, 0.98f), 2f);
                DrawShadowLabel(closeRect, "CLOSE [ESC]", clCloseStyle);
                if (GUI.Button(closeRect, GUIContent.none, GUIStyle.none))
                {
                    isChangelogModalOpen = false;
                    return;
                }

                // Index 0 of this list is treated as the newest entry and gets the highlighted
                // pill and LATEST tag below.
                List<ChangelogVersionEntry> entries = GetParsedChangelogEntries();

                Rect scrollClipRect = new Rect(mx + 16f, my + 66f, mw - 32f, mh - 82f);
                DrawCartoonInsetBox(scrollClipRect, new Color(0.05f, 0.10f, 0.19f, 0.97f));

                GUIStyle clVerStyle = new GUIStyle(GUI.skin.label);
                clVerStyle.fontSize = 14;
                clVerStyle.fontStyle = FontStyle.Bold;
                clVerStyle.alignment = TextAnchor.MiddleCenter;
                clVerStyle.normal.textColor = Color.white;

                GUIStyle clLatestLblStyle = new GUIStyle(clVerStyle);
                clLatestLblStyle.fontSize = 10;

                GUIStyle clBulletStyle = new GUIStyle(GUI.skin.label);
                clBulletStyle.fontSize = 13;
                clBulletStyle.wordWrap = true;
                clBulletStyle.richText = true;
                clBulletStyle.alignment = TextAnchor.UpperLeft;
                clBulletStyle.normal.textColor = new Color(0.90f, 0.94f, 0.99f);

                // The scroll content is 30 px narrower than the inset box, and bullet text wraps
                // at a further 44 px in.
                float scrollAreaWidth = scrollClipRect.width - 30f;
                float contentHeight = 12f;
                float innerClContentWidth = scrollAreaWidth - 44f;

                // A first pass measures total height so the scroll view knows its range. Each card
                // is 44 px of header, plus each bullet's height and a 7 px gap, plus 10 px at the
                // bottom; 12 px separates cards. Two bullets 18 and 36 px high give 44 + 25 + 43 +
                // 10 = 122, adding 134. The drawing loop uses the same constants, and the scroll
                // range matches the drawn cards only while both loops agree.
                for (int i = 0; i < entries.Count; i++)
                {
                    ChangelogVersionEntry entry = entries[i];
                    float cardHeight = 44f;
                    for (int b = 0; b < entry.Bullets.Count; b++)
                    {
                        float bh = clBulletStyle.CalcHeight(new GUIContent("•  " + entry.Bullets[b]), innerClContentWidth);
                        cardHeight += bh + 7f;
                    }
                    cardHeight += 10f;
                    contentHeight += cardHeight + 12f;
                }

                Rect scrollBounds = new Rect(scrollClipRect.x + 6f, scrollClipRect.y + 6f, scrollClipRect.width - 12f, scrollClipRect.height - 12f);
                // The view is at least as tall as the visible area, so a short changelog gets no
                // scroll range.
                Rect viewRect = new Rect(0f, 0f, scrollAreaWidth, Mathf.Max(scrollBounds.height, contentHeight));

                changelogScrollPos = GUI.BeginScrollView(scrollBounds, changelogScrollPos, viewRect);

                // A second pass measures again and keeps the heights in bulletHeights. The card
                // background, each label rect and each Y step then use the same numbers.
                float currentY = 8f;
                for (int i = 0; i < entries.Count; i++)
                {
                    ChangelogVersionEntry entry = entries[i];
                    float cardHeight = 44f;
                    float[] bulletHeights = new float[entry.Bullets.Count];
                    for (int b = 0; b < entry.Bullets.Count; b++)
                    {
                        bulletHeights[b] = clBulletStyle.CalcHeight(new GUIContent("•  " + entry.Bullets[b]), innerClContentWidth);
                        cardHeight += bulletHeights[b] + 7f;
                    }
                    cardHeight += 10f;

                    Rect innerCard = new Rect(6, currentY, scrollAreaWidth - 12f, cardHeight);
                    DrawCartoonInsetBox(innerCard, new Color(0.08f, 0.15f, 0.27f, 0.96f));

                    Rect verPillRect = new Rect(innerCard.x + 12f, innerCard.y + 10f, 108f, 26f);
                    DrawCartoonPill(verPillRect, (i == 0 ? new Color(0.16f, 0.56f, 0.92f, 1f) : new Color(0.24f, 0.34f, 0.50f, 1f)), 2f);
                    DrawShadowLabel(verPillRect, entry.Version.ToUpper(), clVerStyle);

                    if (i == 0)
                    {
                        Rect latestTagRect = new Rect(verPillRect.xMax + 8f, innerCard.y + 13f, 68f, 20f);
                        DrawCartoonPill(latestTagRect, new Color(0.14f, 0.68f, 0.36f, 1f), 1.5f);
                        DrawShadowLabel(latestTagRect, "LATEST", clLatestLblStyle);
                    }

                    // Bullets start below the 44 px header. Each label rect is 2 px taller than
                    // its measured height, while the step to the next bullet is the measured
                    // height plus 7.
                    float bulletY = innerCard.y + 44f;
                    for (int b = 0; b < entry.Bullets.Count; b++)
                    {
                        Rect bRect = new Rect(innerCard.x + 16f, bulletY, innerClContentWidth, bulletHeights[b] + 2f);
                        GUI.Label(bRect, "•  " + entry.Bullets[b], clBulletStyle);
                        bulletY += bulletHeights[b] + 7f;
                    }

                    currentY += cardHeight + 12f;
                }

                // Closes the scroll view opened above, so nothing drawn after this point is
                // clipped or scrolled.
                GUI.EndScrollView();
            }
            catch { }
        }

        /// <summary>
        /// First refreshes the title-menu anchors, then places its buttons relative to
        /// cachedDiscordRt's screen rect and draws nothing while that anchor is missing or
        /// inactive. Three buttons run left to right and wrap upward when the screen is too narrow.
        /// The first draw also starts the one-shot version check. Exceptions are swallowed.
        /// </summary>
        void DrawMainMenuDonateButton()
        {
            try
            {
                RefreshTitleMenuAnchors();
                if (cachedDiscordRt == null || !cachedDiscordRt.gameObject.activeInHierarchy) return;

                Rect rr = GetUiScreenRect(cachedDiscordRt);

                if (bmcBgTex == null) bmcBgTex = MakeTex(2, 2, new Color(0.741f, 0.373f, 1f, 0.96f));
                if (bmcHoverTex == null) bmcHoverTex = MakeTex(2, 2, new Color(0.81f, 0.49f, 1f, 1f));

                if (bmcBlackTex == null) bmcBlackTex = MakeTex(2, 2, new Color(0f, 0f, 0f, 1f));
                if (bmcCoffeeTex == null) bmcCoffeeTex = MakeTex(2, 2, new Color(1f, 0.867f, 0f, 1f)); // #FFDD00

                if (ixnonorBgTex == null) ixnonorBgTex = MakeTex(2, 2, new Color(0.95f, 0.62f, 0.12f, 0.98f));
                if (ixnonorHoverTex == null) ixnonorHoverTex = MakeTex(2, 2, new Color(1f, 0.72f, 0.24f, 1f));
                if (tsBgTex == null) tsBgTex = MakeTex(2, 2, new Color(0.11f, 0.56f, 0.94f, 0.98f));
                if (tsHoverTex == null) tsHoverTex = MakeTex(2, 2, new Color(0.22f, 0.68f, 1f, 1f));

                float width = 186f;
                float height = 36f;
                // Row 1 starts 34 px right of the anchor and is centred on it vertically: an
                // anchor at y=500 with height 48 puts the 36 px row at y=506.
                float x = rr.xMax + 34f;
                float y = rr.y + (rr.height - height) * 0.5f;
                Rect row1Rect = new Rect(x, y, width, height);
                bool isHover1 = row1Rect.Contains(Event.current.mousePosition);

                // A black rect 2 px larger on every side, drawn first, shows as an outline around
                // the fill.
                GUI.DrawTexture(new Rect(x - 2f, y - 2f, width + 4f, height + 4f), bmcBlackTex);
                GUI.DrawTexture(row1Rect, isHover1 ? bmcHoverTex : bmcBgTex);

                float row1IconX = x + 13f;
                float row1IconY = y + 11f;
                // The cup is a coffee-coloured body with a black rim and a handle. The 2x3 rect in
                // the fill colour cuts the handle's hole, and it uses the hover texture during
                // hover so it keeps matching the background.
                GUI.DrawTexture(new Rect(row1IconX, row1IconY, 13f, 12f), bmcCoffeeTex);
                GUI.DrawTexture(new Rect(row1IconX - 1f, row1IconY - 2f, 15f, 2f), bmcBlackTex);
                GUI.DrawTexture(new Rect(row1IconX + 12f, row1IconY + 2f, 4f, 7f), bmcCoffeeTex);
                GUI.DrawTexture(new Rect(row1IconX + 13f, row1IconY + 4f, 2f, 3f), isHover1 ? bmcHoverTex : bmcBgTex);

                GUIStyle s1 = new GUIStyle(GUI.skin.label);
                s1.fontSize = 14;
                s1.fontStyle = FontStyle.Bold;
                s1.alignment = TextAnchor.MiddleLeft;
                s1.normal.textColor = Color.white;
                GUI.Label(new Rect(x + 36f, y, width - 42f, height), "Support the mod", s1);
                // Application.OpenURL hands the link to the system's default handler.
                if (GUI.Button(row1Rect, GUIContent.none, GUIStyle.none)) Application.OpenURL("https://www.buymeacoffee.com/boshgames");

                float w2 = 186f;
                float h2 = 36f;
                float spacing = 14f;
                // Row 2 goes right of row 1 when its right edge stays within 12 px of the screen
                // edge. Otherwise it moves to column x, 46 px higher. With x=1000 on a 1280 px
                // screen, 1000 + 186 + 14 + 186 = 1386 exceeds 1268, so it wraps.
                float x2 = (x + width + spacing + w2 <= Screen.width - 12f) ? (x + width + spacing) : x;
                float y2 = (x2 == x) ? (y - h2 - 10f) : y;

                Rect row2Rect = new Rect(x2, y2, w2, h2);
                bool isHover2 = row2Rect.Contains(Event.current.mousePosition);

                GUI.DrawTexture(new Rect(x2 - 2f, y2 - 2f, w2 + 4f, h2 + 4f), bmcBlackTex);
                GUI.DrawTexture(row2Rect, isHover2 ? ixnonorHoverTex : ixnonorBgTex);

                float row2IconX = x2 + 13f;
                float row2IconY = y2 + 10f;
                GUI.DrawTexture(new Rect(row2IconX, row2IconY, 14f, 16f), bmcBlackTex);
                GUI.DrawTexture(new Rect(row2IconX + 2f, row2IconY + 2f, 10f, 12f), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(row2IconX + 4f, row2IconY + 5f, 6f, 2f), bmcBlackTex);
                GUI.DrawTexture(new Rect(row2IconX + 4f, row2IconY + 9f, 6f, 2f), bmcBlackTex);

                DrawShadowLabel(new Rect(x2 + 36f, y2, w2 - 42f, h2), "Created by Ixnonor", s1);
                if (GUI.Button(row2Rect, GUIContent.none, GUIStyle.none)) Application.OpenURL("https://steamcommunity.com/sharedfiles/filedetails/?id=3844310869");

                // After the first call this returns immediately, so calling it every frame costs
                // only a flag check.
                StartThunderstoreVersionCheck();

                // The row is 20 px wider while an update is available, to fit the longer label.
                float w3 = isUpdateAvailable ? 248f : 228f;
                // Row 3 follows row 2's row when it fits; otherwise it falls back to column x, one
                // row above row 2. If row 2 already wrapped, row 3 can land beside it or above it.
                float x3 = (x2 + w2 + spacing + w3 <= Screen.width - 12f) ? (x2 + w2 + spacing) : x;
                float y3 = (x3 == x) ? (y2 - h2 - 10f) : y2;

                Rect row3Rect = new Rect(x3, y3, w3, h2);
                bool isHover3 = row3Rect.Contains(Event.current.mousePosition);

                GUI.DrawTexture(new Rect(x3 - 2f, y3 - 2f, w3 + 4f, h2 + 4f), bmcBlackTex);
                GUI.DrawTexture(row3Rect, isHover3 ? tsHoverTex : tsBgTex);

                float row3IconX = x3 + 13f;
                float row3IconY = y3 + 10f;
                GUI.DrawTexture(new Rect(row3IconX, row3IconY, 14f, 16f), bmcBlackTex);
                GUI.DrawTexture(new Rect(row3IconX + 5f, row3IconY + 2f, 4f, 7f), bmcCoffeeTex);
                GUI.DrawTexture(new Rect(row3IconX + 3f, row3IconY + 7f, 8f, 3f), bmcCoffeeTex);
                GUI.DrawTexture(new Rect(row3IconX + 5f, row3IconY + 10f, 4f, 2f), bmcCoffeeTex);
                GUI.DrawTexture(new Rect(row3IconX + 2f, row3IconY + 13f, 10f, 2f), Texture2D.whiteTexture);

                // GUI.color tints every later draw, so it is saved here and restored after the
                // badge.
                Color prevColor = GUI.color;
                if (isUpdateAvailable)
                {
                    // Alpha swings between 0.3 and 1.0, one cycle about every 1.05 s (2π / 6).
                    float pulse = 0.65f + 0.35f * Mathf.Sin(Time.realtimeSinceStartup * 6f);
                    GUI.color = new Color(1f, 0.88f, 0.15f, pulse);
                    GUI.DrawTexture(new Rect(x3 + w3 - 8f, y3 - 4f, 10f, 10f), Texture2D.whiteTexture);
                }
                else if (versionCheckDone && !string.IsNullOrEmpty(remoteLatestVersion))
                {
                    GUI.color = new Color(0.25f, 0.95f, 0.45f, 0.95f);
                    GUI.DrawTexture(new Rect(x3 + w3 - 8f, y3 - 4f, 8f, 8f), Texture2D.whiteTexture);
                }
                GUI.color = prevColor;

                // There are four states. While the thread runs the label reads "Checking". Then it
                // shows either the newer remote version, the local version when a remote version
                // was found but is not newer, or neutral text when nothing was fetched.
                string checkLabel;
                if (!versionCheckDone)
                    checkLabel = "Checking for Updates...";
                else if (isUpdateAvailable)
                    checkLabel = "Update Available: v" + remoteLatestVersion + "!";
                else if (!string.IsNullOrEmpty(remoteLatestVersion))
                    checkLabel = "Up to Date (v" + MOD_VERSION + ")";
                else
                    checkLabel = "Check for Latest Release";

                DrawShadowLabel(new Rect(x3 + 34f, y3, w3 - 38f, h2), checkLabel, s1);
                if (GUI.Button(row3Rect, GUIContent.none, GUIStyle.none)) Application.OpenURL("https://thunderstore.io/c/how-to-fish/p/Ixnonor/Reelbound/");
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when remoteVer is strictly newer. Empty input on either side counts as
        /// not newer.
        /// </summary>
        private static bool IsRemoteVersionNewer(string remoteVer, string localVer)
        {
            if (string.IsNullOrEmpty(remoteVer) || string.IsNullOrEmpty(localVer))
                return false;
            // Thunderstore sometimes reports 0.9.50 instead of 0.9.5 due to a truncated semver field.
            // If local is 0.9.5 and remote is 0.9.50, treat them as equal.
            if (localVer == "0.9.5" && remoteVer == "0.9.50")
                return false;
            // Parts are compared as numbers from left to right, and missing parts count as 0. For
            // "1.10.0" against "1.9.3", 1 equals 1 and 10 > 9, so the result is true. "1.2"
            // against "1.2.0" is equal and returns false.
            string[] rParts = remoteVer.Split('.');
            string[] lParts = localVer.Split('.');
            int len = Mathf.Max(rParts.Length, lParts.Length);
            for (int i = 0; i < len; i++)
            {
                int r = 0, l = 0;
                // A part that does not parse, such as "beta", leaves 0 in its out variable and
                // compares as 0.
                if (i < rParts.Length) int.TryParse(rParts[i], out r);
                if (i < lParts.Length) int.TryParse(lParts[i], out l);
                if (r > l) return true;
                if (r < l) return false;
            }
            return false;
        }

        /// <summary>
        /// Runs once. The flag is set before the try block, so a failed load is not retried. The
        /// file holds Key=value lines, and keys match without regard to case.
        /// </summary>
        private static void InitTelemetryConfig()
        {
            if (telemetryInitDone) return;
            telemetryInitDone = true;
            try
            {
                string dir = Paths.ConfigPath;
                if (!System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);
                string path = System.IO.Path.Combine(dir, "Reelbound.Telemetry.cfg");

                if (System.IO.File.Exists(path))
                {
                    string[] lines = System.IO.File.ReadAllLines(path);
                    foreach (string line in lines)
                    {
                        string trimmed = line.Trim();
                        if (trimmed.StartsWith("Enabled=", StringComparison.OrdinalIgnoreCase))
                        {
                            string val = trimmed.Substring(8).Trim();
                            // Any value other than "false" enables telemetry. A file with no
                            // Enabled line leaves it false.
                            telemetryEnabled = !val.Equals("false", StringComparison.OrdinalIgnoreCase);
                        }
                        else if (trimmed.StartsWith("ClientId=", StringComparison.OrdinalIgnoreCase))
                        {
                            telemetryClientId = trimmed.Substring(9).Trim();
                        }
                    }
                }

                // Generate and save GUID if empty or invalid
                if (string.IsNullOrEmpty(telemetryClientId) || telemetryClientId.Length < 8)
                {
                    Guid guid = Guid.NewGuid();
                    telemetryClientId = guid.ToString("N");
                    System.IO.File.WriteAllText(path, $"Enabled={(telemetryEnabled ? "true" : "false")}\r\nClientId={telemetryClientId}\r\n");
                }
            }
            catch
            {
                // When file access throws, an id is still generated, but only for this session; it
                // is never saved.
                if (string.IsNullOrEmpty(telemetryClientId))
                    telemetryClientId = Guid.NewGuid().ToString("N");
            }

            // Fire first ping immediately on startup (timer = 120s so that the first call drops past the 120s checks)
            telemetryTimer = 120f;
        }

        /// <summary>
        /// The caller passes elapsed seconds, and the config is loaded on first use. Nothing is
        /// sent unless telemetry is enabled and an id exists.
        /// </summary>
        private static void UpdateTelemetryHeartbeat(float dt)
        {
            InitTelemetryConfig();
            if (!telemetryEnabled || string.IsNullOrEmpty(telemetryClientId)) return;
            if (TELEMETRY_HEARTBEAT_URL.Contains("YOUR_SUBDOMAIN")) return;

            // InitTelemetryConfig leaves the timer at 120, so the first enabled call sends at
            // once. The timer then resets to 0, and the next send waits until another 120 s have
            // accumulated.
            telemetryTimer += dt;
            if (telemetryTimer < 120f) return; // 2 minute interval

            telemetryTimer = 0f;

            // The thread body uses these local copies of the static values as they were when this
            // send was scheduled.
            string idCopy = telemetryClientId;
            string verCopy = MOD_VERSION;

            try
            {
                // Each send gets its own background thread, so the frame never waits on the
                // network. Both timeouts are 5 s, and every error is swallowed.
                System.Threading.ThreadStart postJob = () =>
                {
                    try
                    {
                        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                        string heartbeatUrl = System.Environment.GetEnvironmentVariable("ROGUELIKE_HEARTBEAT_URL");
                        var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(string.IsNullOrEmpty(heartbeatUrl) ? TELEMETRY_HEARTBEAT_URL : heartbeatUrl + new Uri(TELEMETRY_HEARTBEAT_URL).AbsolutePath);
                        request.Method = "POST";
                        request.ContentType = "application/json";
                        request.Timeout = 5000;
                        request.ReadWriteTimeout = 5000;
                        request.UserAgent = "ReelboundMod/" + verCopy;

                        // The body is a two-field JSON object with the client id and mod version,
                        // UTF-8 encoded, and its byte length is set as Content-Length.
                        string json = $"{{\"id\":\"{idCopy}\",\"version\":\"{verCopy}\"}}";
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
                        request.ContentLength = data.Length;

                        using (var stream = request.GetRequestStream())
                        {
                            stream.Write(data, 0, data.Length);
                        }

                        // The response is opened and disposed only to complete the request; its
                        // body is ignored.
                        using (var resp = (System.Net.HttpWebResponse)request.GetResponse())
                        {
                            // Heartbeat acknowledged
                        }
                    }
                    catch
                    {
                        // Silent fail (no console logging unless debug is needed)
                    }
                };
                var th = new System.Threading.Thread(postJob) { IsBackground = true };
                th.Start();
            }
            catch { }
        }

        /// <summary>
        /// Starts the single background request that fills remoteLatestVersion and
        /// isUpdateAvailable. versionCheckDone ends up true on every path, so the label always
        /// leaves its "Checking" state.
        /// </summary>
        private static void StartThunderstoreVersionCheck()
        {
            if (versionCheckStarted) return;
            versionCheckStarted = true;

            try
            {
                var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                        string siteUrl = System.Environment.GetEnvironmentVariable("ROGUELIKE_MODSITE_URL");
                        // The base address comes from the ROGUELIKE_MODSITE_URL environment
                        // variable, or the public Thunderstore site when that is unset. The
                        // package API path is appended to it.
                        var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create((string.IsNullOrEmpty(siteUrl) ? "https://thunderstore.io" : siteUrl) + "/api/experimental/package/Ixnonor/Reelbound/");
                        request.Method = "GET";
                        request.Timeout = 4500;
                        request.ReadWriteTimeout = 4500;
                        request.UserAgent = "ReelboundMod/" + MOD_VERSION;

                        using (var response = (System.Net.HttpWebResponse)request.GetResponse())
                        using (var stream = response.GetResponseStream())
                        using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                        {
                            string json = reader.ReadToEnd();

                            // This looks first for a version_number after a "latest" key, matching
                            // lazily so the nearest one wins. If that fails it takes the first
                            // version_number anywhere. Only three-part numeric versions match.
                            var match = System.Text.RegularExpressions.Regex.Match(json, @"""latest""\s*:\s*\{[\s\S]*?""version_number""\s*:\s*""([0-9]+\.[0-9]+\.[0-9]+)""");
                            if (!match.Success)
                            {
                                match = System.Text.RegularExpressions.Regex.Match(json, @"""version_number""\s*:\s*""([0-9]+\.[0-9]+\.[0-9]+)""");
                            }

                            if (match.Success)
                            {
                                string latest = match.Groups[1].Value;
                                remoteLatestVersion = latest;
                                isUpdateAvailable = IsRemoteVersionNewer(latest, MOD_VERSION);
                            }
                        }
                    }
                    catch
                    {
                        // Silent fail, leave remoteLatestVersion null
                    }
                    finally
                    {
                        // Set in finally, so a failed request still counts as finished.
                        versionCheckDone = true;
                    }
                }));
                thread.IsBackground = true;
                thread.Start();
            }
            catch
            {
                // When the thread cannot be created at all, the check is marked done here so the
                // label does not stay on "Checking".
                versionCheckDone = true;
            }
        }

        // ==========================================
        // CRISP WHITE DOT TEXTURE CACHING (Anti-Aliased)
        // ==========================================
        private static Texture2D crispDotTex;
        /// <summary>
        /// Builds a 16x16 white texture whose alpha falls off toward the rim, then caches it, so
        /// later calls return the same instance.
        /// </summary>
        private static Texture2D GetCrispDotTex()
        {
            if (crispDotTex != null) return crispDotTex;
            int size = 16;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            // The centre is 7.5 and the radius 7. Alpha is (7.5 - distance) * 1.4, clamped to 0–1:
            // pixel (7,7), about 0.71 away, is fully opaque; distance 7 gives 0.7; pixel (0,7),
            // 7.5 away, is transparent.
            float center = (size - 1) * 0.5f;
            float radius = center - 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Mathf.Sqrt((x - center) * (x - center) + (y - center) * (y - center));
                    float alpha = Mathf.Clamp01((radius + 0.5f - dist) * 1.4f);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            // Apply uploads the pixels to the GPU. Bilinear filtering keeps the edge soft when the
            // dot is scaled.
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            crispDotTex = tex;
            return crispDotTex;
        }
    }
}

/*
 * Draws two slide-in IMGUI overlays, a death log and a kill log. Each has three parts: a ranked
 * tally of causes or targets, a scrollable history with the newest entry first, and, only while
 * multiplayer is connected, a third column of per-player stats. Both panel methods repeat the same
 * layout arithmetic and pass the third column to DrawServerPlayersStatsColumn with a flag that
 * picks deaths or kills. Slide progress and scroll positions live in static fields so they last
 * between frames. Counts, styles and the player list are rebuilt on every call. The GUI and
 * Event.current calls mean these methods must run inside an OnGUI pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using BepInEx;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
namespace HowToFishRoguelike {
    public partial class RoguelikePlugin : BaseUnityPlugin {
        /// <summary>
        /// Animation progress of the death panel, read as a 0-to-1 value. At 0 the panel sits fully
        /// above the screen (top at -panelHeight), and at 1 it rests with its top at 104.
        /// </summary>
        private static float deathsSlideProgress = 0f;
        /// <summary>
        /// Scroll offset of the Recent Deaths list. It is passed into GUI.BeginScrollView and the
        /// returned value is stored back each frame, so the position persists.
        /// </summary>
        private static Vector2 deathsScrollPos = Vector2.zero;
        /// <summary>
        /// Same role as deathsSlideProgress, for the kill panel.
        /// </summary>
        private static float killsSlideProgress = 0f;
        /// <summary>
        /// Scroll offset of the Recent Kills list, kept apart from the deaths offset so each list
        /// keeps its own position.
        /// </summary>
        private static Vector2 killsScrollPos = Vector2.zero;
        
        /// <summary>
        /// Latest synced stats of remote players, keyed by player ObjectId. The server column looks
        /// up each scene player's ObjectId here and shows a zero row when no entry exists.
        /// </summary>
        private static readonly Dictionary<int, ReelboundPlayerStatsSync> mpRemoteStatsMap = new Dictionary<int, ReelboundPlayerStatsSync>();
        /// <summary>
        /// One scroll offset shared by the server column of both panels, so switching between the
        /// death and kill panels keeps the same scroll position there.
        /// </summary>
        private static Vector2 serverStatsScrollPos;

        /// <summary>
        /// Draws the whole death panel for one GUI pass, in this order: header and close button,
        /// the cause ranking, the newest-first history list, then the server column when connected.
        /// </summary>
        private void DrawDeathHistoryPanel()
        {
            // Width is capped at 1080 and keeps a 14-pixel margin each side on narrow screens
            // (UiWidth 900 gives 872). Height is capped at 560 and leaves 126 pixels free on short
            // screens.
            float panelWidth = Mathf.Min(1080f, UiWidth - 28f);
            float panelHeight = Mathf.Min(560f, UiHeight - 126f);
            float panelX = (UiWidth - panelWidth) / 2f;
            // Cubic ease-out. With progress 0.5, t = 1 - 0.5^3 = 0.875, so the panel covers most
            // of its drop early and slows as it lands.
            float t = 1f - Mathf.Pow(1f - deathsSlideProgress, 3f);
            float panelY = Mathf.Lerp(-panelHeight, 104f, t);
            // Keeps activeMenuBottomY at least as low as this panel's current, animated bottom
            // edge; this line only ever raises it.
            activeMenuBottomY = Mathf.Max(activeMenuBottomY, panelY + panelHeight);

            Font cartFont = GetHudCartoonFont();
            Rect mainRect = new Rect(panelX, panelY, panelWidth, panelHeight);
            DrawCartoonWoodPanel(mainRect);

            GUIStyle titleStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) titleStyle.font = cartFont;
            titleStyle.alignment = TextAnchor.MiddleCenter;
            titleStyle.fontSize = 18;
            titleStyle.fontStyle = FontStyle.Bold;
            titleStyle.normal.textColor = new Color(1f, 0.42f, 0.38f);
            // The title is inset 140 on both sides, so it ends before the close button, which
            // spans 118 to 16 in from the right edge.
            DrawShadowLabel(new Rect(panelX + 140f, panelY + 10f, panelWidth - 280f, 26f), "DEATH LOG • " + DeathCount + " TOTAL DEATH(S)", titleStyle);

            GUIStyle hintStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) hintStyle.font = cartFont;
            hintStyle.alignment = TextAnchor.MiddleCenter;
            hintStyle.fontSize = 11;
            hintStyle.normal.textColor = new Color(0.92f, 0.88f, 0.80f);
            GUI.Label(new Rect(panelX, panelY + 36f, panelWidth, 18f), "Click the Death Counter, press [L] or [ESC] to Close", hintStyle);

            // Hover is tested against the mouse before drawing, so the pill turns red while the
            // pointer is over it.
            Rect closeRect = new Rect(panelX + panelWidth - 118f, panelY + 12f, 102f, 28f);
            bool closeHov = closeRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(closeRect, (closeHov ? new Color(0.92f, 0.32f, 0.28f, 1f) : new Color(0.24f, 0.16f, 0.11f, 0.98f)));
            GUIStyle closeStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) closeStyle.font = cartFont;
            closeStyle.alignment = TextAnchor.MiddleCenter;
            closeStyle.fontSize = 11;
            closeStyle.fontStyle = FontStyle.Bold;
            closeStyle.normal.textColor = Color.white;
            DrawShadowLabel(closeRect, "CLOSE [ESC]", closeStyle);

            // An invisible button over the already-drawn pill and label takes the click.
            // GUIStyle.none keeps it from painting anything. This close clears both the death and
            // kill overlay flags.
            if (GUI.Button(closeRect, GUIContent.none, GUIStyle.none))
            {
                IsDeathsOverlayOpen = false;
                IsKillsOverlayOpen = false;
            }

            bool isMp = IsMultiplayerConnected();
            float outerPad = 18f;
            // Multiplayer splits the width into three columns with two gaps of 14; single player
            // uses two columns and one gap of 18. At 1080 wide in multiplayer, availW = 1080 - 36
            // - 28 = 1016.
            float innerGap = isMp ? 14f : 18f;
            float availW = panelWidth - outerPad * 2f - (isMp ? innerGap * 2f : innerGap);

            // In multiplayer the left column is 24% of availW (round(243.84) = 244 at 1016); in
            // single player it is a fixed 340.
            float col1W = isMp ? Mathf.Round(availW * 0.24f) : 340f;
            float contentTop = panelY + 66f;
            // Columns start 66 below the panel top and end 18 above its bottom, so a 560-tall
            // panel gives 476-tall columns.
            float contentHeight = panelHeight - 84f;

            // Left column: Causes of Death ranking chart
            Rect rankBox = new Rect(panelX + outerPad, contentTop, col1W, contentHeight);
            DrawCartoonInsetBox(rankBox);
            GUIStyle rankTitleStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) rankTitleStyle.font = cartFont;
            rankTitleStyle.alignment = TextAnchor.MiddleCenter;
            rankTitleStyle.fontSize = 13;
            rankTitleStyle.fontStyle = FontStyle.Bold;
            rankTitleStyle.normal.textColor = new Color(1f, 0.86f, 0.34f);
            DrawShadowLabel(new Rect(rankBox.x + 8f, rankBox.y + 8f, rankBox.width - 16f, 22f), "CAUSES OF DEATH", rankTitleStyle);

            // Tallies deaths per cause. Null records and blank causes are pooled under Unknown
            // Cause, so they form one ranked row rather than being dropped.
            Dictionary<string, int> causeCounts = new Dictionary<string, int>();
            for (int i = 0; i < DeathHistory.Count; i++)
            {
                string cause = (DeathHistory[i] != null && !string.IsNullOrEmpty(DeathHistory[i].Cause)) ? DeathHistory[i].Cause : "Unknown Cause";
                int c = 0;
                causeCounts.TryGetValue(cause, out c);
                causeCounts[cause] = c + 1;
            }
            List<KeyValuePair<string, int>> rankedCauses = new List<KeyValuePair<string, int>>(causeCounts);
            // Sorts by count, highest first. List.Sort is not stable, so causes with equal counts
            // may appear in either order.
            rankedCauses.Sort((a, b) => b.Value.CompareTo(a.Value));

            GUIStyle causeLabelStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) causeLabelStyle.font = cartFont;
            causeLabelStyle.alignment = TextAnchor.MiddleLeft;
            causeLabelStyle.fontSize = 12;
            causeLabelStyle.fontStyle = FontStyle.Bold;
            GUIStyle causeCountStyle = new GUIStyle(causeLabelStyle);
            causeCountStyle.alignment = TextAnchor.MiddleRight;
            causeCountStyle.normal.textColor = new Color(1f, 0.44f, 0.40f);

            // With no tallies, the message separates a save with no deaths from one where
            // DeathCount is above zero but DeathHistory is empty.
            if (rankedCauses.Count == 0)
            {
                GUIStyle emptyLabelStyle = new GUIStyle(hintStyle);
                emptyLabelStyle.fontSize = 12;
                GUI.Label(new Rect(rankBox.x + 14f, rankBox.y + 52f, rankBox.width - 28f, 44f), DeathCount > 0 ? "No recorded causes yet for prior deaths." : "No deaths recorded yet — stay alive!", emptyLabelStyle);
            }
            else
            {
                float rankY = rankBox.y + 38f;
                // Rows are 26 tall on a 30 step and stop once the next row would cross 8 above the
                // box bottom. In a 476-tall box, rows start 38 down and 14 fit; causes ranked
                // lower are not drawn.
                for (int i = 0; i < rankedCauses.Count && rankY + 28f <= rankBox.yMax - 8f; i++, rankY += 30f)
                {
                    Rect row = new Rect(rankBox.x + 12f, rankY, rankBox.width - 24f, 26f);
                    DrawCartoonPill(row, new Color(0.22f, 0.14f, 0.11f, 0.92f), 1.5f);
                    // causeLabelStyle is shared with the history rows below, which recolor it, so
                    // it is reset to white for every ranking row.
                    causeLabelStyle.normal.textColor = Color.white;
                    DrawShadowLabel(new Rect(row.x + 10f, row.y, row.width - 66f, row.height), rankedCauses[i].Key, causeLabelStyle);
                    // The count takes the right 54 pixels of the row. The cause text stops 66
                    // short of the row end, so the two never overlap.
                    DrawShadowLabel(new Rect(row.xMax - 54f, row.y, 44f, row.height), rankedCauses[i].Value + "x", causeCountStyle);
                }
            }

            // Middle column: Recent Deaths list (newest at top)
            float col2X = rankBox.xMax + innerGap;
            // In multiplayer the middle column is 41% of availW (417 at 1016), leaving 355 for the
            // server column. In single player it fills everything right of the left column: 686 at
            // 1080 wide.
            float col2W = isMp ? Mathf.Round(availW * 0.41f) : (mainRect.xMax - outerPad - col2X);
            Rect logBox = new Rect(col2X, contentTop, col2W, contentHeight);
            DrawCartoonInsetBox(logBox);

            DrawShadowLabel(new Rect(logBox.x + 8f, logBox.y + 8f, logBox.width - 16f, 22f), "RECENT DEATHS", rankTitleStyle);

            Rect outerScrollViewRect = new Rect(
                logBox.x + 10f,
                logBox.y + 36f,
                logBox.width - 20f,
                logBox.height - 46f);

            float rowH = 38f;
            // Scroll content height is 44 per record (38 row plus 6 gap) plus 6, and never less
            // than the viewport; 10 records give 446. The content width drops 18 to leave room for
            // the vertical scrollbar.
            float viewH = Mathf.Max(outerScrollViewRect.height, (float)DeathHistory.Count * (rowH + 6f) + 6f);
            deathsScrollPos = GUI.BeginScrollView(
                outerScrollViewRect,
                deathsScrollPos,
                new Rect(0f, 0f, outerScrollViewRect.width - 18f, viewH));

            // An empty history with a nonzero DeathCount means deaths were counted without
            // records, so it gets its own message.
            if (DeathHistory.Count == 0)
            {
                GUIStyle emptyStyle = new GUIStyle(hintStyle);
                emptyStyle.fontSize = 13;
                GUI.Label(new Rect(10f, 24f, outerScrollViewRect.width - 36f, 36f),
                    DeathCount > 0 ? "Deaths occurred before death cause tracking was added." : "Zero deaths on this save!", emptyStyle);
            }
            else
            {
                // rowStyle copies the font and bold setting of causeLabelStyle, then centers the
                // record number inside its badge.
                GUIStyle rowStyle = new GUIStyle(causeLabelStyle);
                rowStyle.alignment = TextAnchor.MiddleCenter;
                rowStyle.fontSize = 11;
                rowStyle.normal.textColor = new Color(1f, 0.86f, 0.34f);

                GUIStyle timeStyle = new GUIStyle(hintStyle);
                timeStyle.alignment = TextAnchor.MiddleLeft;
                timeStyle.fontSize = 11;
                timeStyle.normal.textColor = new Color(0.84f, 0.80f, 0.74f);

                GUIStyle rightStyle = new GUIStyle(timeStyle);
                rightStyle.alignment = TextAnchor.MiddleRight;

                float innerY = 4f;
                // Walks the list backwards, so the last appended record, the newest, is drawn at
                // the top.
                for (int i = DeathHistory.Count - 1; i >= 0; i--)
                {
                    DeathRecord rec = DeathHistory[i];
                    // Null entries are skipped without advancing innerY, so the next row takes
                    // their place.
                    if (rec == null) continue;
                    Rect row = new Rect(4f, innerY, outerScrollViewRect.width - 26f, rowH);
                    DrawCartoonPill(row, new Color(0.25f, 0.14f, 0.12f, 0.94f), 1.5f);
                    Rect badge = new Rect(row.x + 8f, row.y + 7f, 44f, 24f);
                    DrawCartoonPill(badge, new Color(0.56f, 0.14f, 0.18f, 1f), 1.5f);
                    DrawShadowLabel(badge, "#" + rec.Number, rowStyle);
                    causeLabelStyle.normal.textColor = new Color(1f, 0.44f, 0.40f);
                    // The cause text runs from 10 past the badge (row.x + 62) to row.xMax - 88,
                    // exactly where the 78-wide timestamp area begins. A null cause shows as
                    // Unknown Cause.
                    DrawShadowLabel(new Rect(badge.xMax + 10f, row.y + 3f, row.width - 150f, 18f), rec.Cause ?? "Unknown Cause", causeLabelStyle);
                    if (!string.IsNullOrEmpty(rec.Detail))
                    {
                        GUI.Label(new Rect(badge.xMax + 10f, row.y + 19f, row.width - 150f, 16f), rec.Detail, timeStyle);
                    }
                    if (!string.IsNullOrEmpty(rec.Timestamp))
                    {
                        GUI.Label(new Rect(row.xMax - 88f, row.y, 78f, row.height), rec.Timestamp, rightStyle);
                    }
                    innerY += rowH + 6f;
                }
            }

            // Closes the scroll view before the third column is drawn, because that column uses
            // panel coordinates again rather than scroll-content coordinates.
            GUI.EndScrollView();

            // Right column: Server player table (only if connected to multiplayer)
            if (isMp)
            {
                float col3X = logBox.xMax + innerGap;
                // The third column takes whatever width is left after the middle column and its
                // gap, so rounding in the first two columns is absorbed here.
                float col3W = mainRect.xMax - outerPad - col3X;
                Rect remoteBox = new Rect(col3X, contentTop, col3W, contentHeight);
                // true selects ranking by deaths and the red color scheme.
                DrawServerPlayersStatsColumn(remoteBox, cartFont, true);
            }
        }

        /// <summary>
        /// Draws the server player table inside boxRect. It collects each Player in the scene and
        /// builds one row per distinct ObjectId. It then sorts by deaths when isDeathMode is true,
        /// or by kills otherwise, and lists the rows in a scroll view.
        /// </summary>
        private void DrawServerPlayersStatsColumn(Rect boxRect, Font cartFont, bool isDeathMode)
        {
            DrawCartoonInsetBox(boxRect);
            GUIStyle boxTitleStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) boxTitleStyle.font = cartFont;
            boxTitleStyle.alignment = TextAnchor.MiddleCenter;
            boxTitleStyle.fontSize = 13;
            boxTitleStyle.fontStyle = FontStyle.Bold;
            boxTitleStyle.normal.textColor = new Color(1f, 0.86f, 0.34f);
            DrawShadowLabel(new Rect(boxRect.x + 8f, boxRect.y + 8f, boxRect.width - 16f, 22f), "SERVER PLAYERS", boxTitleStyle);

            List<ReelboundPlayerStatsSync> players = new List<ReelboundPlayerStatsSync>();
            HashSet<int> seenObjectIds = new HashSet<int>();
            Player localPlayer = Player.LocalPlayer;
            // With no local player, localOid is -1, and the local-row branch below is never taken
            // because p is non-null.
            int localOid = localPlayer != null ? localPlayer.ObjectId : -1;

            // Searches for active Player objects on every call, so the table follows whoever is
            // currently in the scene.
            Player[] allPlayers = UnityEngine.Object.FindObjectsOfType<Player>();
            for (int i = 0; i < allPlayers.Length; i++)
            {
                Player p = allPlayers[i];
                if (p == null) continue;
                int oid = p.ObjectId;
                if (!seenObjectIds.Add(oid)) continue; // Prevent duplicate rows if client and server clones share the same scene

                ReelboundPlayerStatsSync stats;
                // The local row always comes from this client's own counters and the last entries
                // of KillHistory and DeathHistory, never from mpRemoteStatsMap. The last cause is
                // empty text when the list is empty, its last entry is null, or that cause is
                // null.
                if (p == localPlayer)
                {
                    // Build the local player's row from the local counters and histories
                    stats = new ReelboundPlayerStatsSync
                    {
                        PlayerObjectId = oid,
                        PlayerName = string.IsNullOrEmpty(p.SteamName) ? "You" : p.SteamName,
                        Kills = KillCount,
                        Deaths = DeathCount,
                        Prestige = PrestigeCount,
                        LastKill = KillHistory.Count > 0 && KillHistory[KillHistory.Count - 1] != null ? KillHistory[KillHistory.Count - 1].Cause ?? "" : "",
                        LastDeath = DeathHistory.Count > 0 && DeathHistory[DeathHistory.Count - 1] != null ? DeathHistory[DeathHistory.Count - 1].Cause ?? "" : ""
                    };
                }
                else if (!mpRemoteStatsMap.TryGetValue(oid, out stats))
                {
                    // Render placeholder with zeroes until their stat sync packet is received
                    stats = new ReelboundPlayerStatsSync
                    {
                        PlayerObjectId = oid,
                        PlayerName = string.IsNullOrEmpty(p.SteamName) ? $"Angler #{oid}" : p.SteamName,
                        Kills = 0,
                        Deaths = 0,
                        Prestige = 0,
                        LastKill = "",
                        LastDeath = ""
                    };
                }
                // Each distinct ObjectId contributes exactly one row, either synced or a zero
                // placeholder.
                players.Add(stats);
            }

            // Rank players: descending by deaths or kills, with local player moved to top of tie-groups
            players.Sort((a, b) =>
            {
                // Orders by the mode's counter, highest first: 5 deaths sorts before 3.
                int main = isDeathMode ? b.Deaths.CompareTo(a.Deaths) : b.Kills.CompareTo(a.Kills);
                if (main != 0) return main;
                // On a tie, the local row (weight 0) sorts ahead of others (weight 1). Two tied
                // remote players compare equal, and the unstable List.Sort may put them in either
                // order.
                int aLoc = a.PlayerObjectId == localOid ? 0 : 1;
                int bLoc = b.PlayerObjectId == localOid ? 0 : 1;
                return aLoc.CompareTo(bLoc);
            });

            float innerY = boxRect.y + 36f;
            float innerH = boxRect.height - 46f;
            // The scroll area starts 36 below the box top, under the SERVER PLAYERS title, and
            // ends 10 above its bottom.
            Rect scrollViewRect = new Rect(boxRect.x + 8f, innerY, boxRect.width - 16f, innerH);
            float rowH = 52f;
            // Each player takes 58 (52 row plus 6 gap), plus 6 overall, and the total is never
            // less than the viewport; 4 players give 238.
            float viewH = Mathf.Max(innerH, (float)players.Count * (rowH + 6f) + 6f);
            serverStatsScrollPos = GUI.BeginScrollView(scrollViewRect, serverStatsScrollPos, new Rect(0f, 0f, scrollViewRect.width - 18f, viewH));

            GUIStyle rowNameStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) rowNameStyle.font = cartFont;
            rowNameStyle.alignment = TextAnchor.MiddleLeft;
            rowNameStyle.fontSize = 12;
            rowNameStyle.fontStyle = FontStyle.Bold;

            GUIStyle rowValStyle = new GUIStyle(rowNameStyle);
            rowValStyle.alignment = TextAnchor.MiddleRight;
            rowValStyle.fontSize = 12;

            GUIStyle rowMetaStyle = new GUIStyle(rowNameStyle);
            rowMetaStyle.fontSize = 10;
            rowMetaStyle.fontStyle = FontStyle.Normal;
            rowMetaStyle.normal.textColor = new Color(0.86f, 0.82f, 0.74f);

            // Row positions here are in scroll-content coordinates, starting 4 from the top of the
            // content, not in panel coordinates.
            float rowY = 4f;
            for (int i = 0; i < players.Count; i++)
            {
                ReelboundPlayerStatsSync s = players[i];
                bool isSelf = (s.PlayerObjectId == localOid);

                Rect row = new Rect(2f, rowY, scrollViewRect.width - 22f, rowH);
                // Deaths use red-brown rows and kills use green ones. The local player's row gets
                // a brighter shade and a larger third argument to DrawCartoonPill (2 instead of
                // 1.5).
                Color rowBg = isDeathMode
                    ? (isSelf ? new Color(0.32f, 0.14f, 0.14f, 0.96f) : new Color(0.20f, 0.14f, 0.13f, 0.94f))
                    : (isSelf ? new Color(0.12f, 0.28f, 0.20f, 0.96f) : new Color(0.11f, 0.19f, 0.16f, 0.94f));
                DrawCartoonPill(row, rowBg, isSelf ? 2f : 1.5f);

                // The name is built in this order: fallback name, then (YOU), then the prestige
                // tag in front. A local player with an empty SteamName and prestige 2 reads [P2]
                // You (YOU).
                string nameStr = !string.IsNullOrEmpty(s.PlayerName) ? s.PlayerName : "Angler";
                if (isSelf) nameStr += " (YOU)";
                if (s.Prestige > 0) nameStr = $"[P{s.Prestige}] " + nameStr;

                rowNameStyle.normal.textColor = isSelf ? new Color(1f, 0.90f, 0.42f) : Color.white;
                DrawShadowLabel(new Rect(row.x + 10f, row.y + 4f, row.width - 110f, 20f), nameStr, rowNameStyle);

                rowValStyle.normal.textColor = isDeathMode ? new Color(1f, 0.44f, 0.40f) : new Color(0.32f, 0.94f, 0.58f);
                // The singular form is used only at exactly 1: 0 DEATHS, 1 DEATH, 2 DEATHS.
                string statsText = isDeathMode
                    ? $"{s.Deaths} DEATH{(s.Deaths == 1 ? "" : "S")}"
                    : $"{s.Kills} KILL{(s.Kills == 1 ? "" : "S")}";
                DrawShadowLabel(new Rect(row.xMax - 102f, row.y + 4f, 92f, 20f), statsText, rowValStyle);

                // K/D divides kills by deaths; with zero deaths it is just the kill count. 7 kills
                // and 2 deaths give 3.5, and 4 and 0 give 4.0; the format keeps one decimal.
                float kdr = (s.Deaths > 0) ? (float)s.Kills / (float)s.Deaths : (float)s.Kills;
                // The last cause shown follows the panel mode, and it is left off the meta line
                // when empty.
                string lastCause = isDeathMode ? s.LastDeath : s.LastKill;
                string metaStr = $"K: {s.Kills}  •  D: {s.Deaths}  •  K/D: {kdr:0.0}";
                if (!string.IsNullOrEmpty(lastCause)) metaStr += $"  •  Last: {lastCause}";

                GUI.Label(new Rect(row.x + 10f, row.y + 25f, row.width - 20f, 20f), metaStr, rowMetaStyle);

                rowY += rowH + 6f;
            }

            // Closes the scroll view opened above; each BeginScrollView needs its matching
            // EndScrollView within the same pass.
            GUI.EndScrollView();
        }

        /// <summary>
        /// Kill-side twin of DrawDeathHistoryPanel with the same layout numbers. It reads KillCount
        /// and KillHistory, uses green, and pools unnamed targets as Sea Creature.
        /// </summary>
        private void DrawKillHistoryPanel()
        {
            float panelWidth = Mathf.Min(1080f, UiWidth - 28f);
            float panelHeight = Mathf.Min(560f, UiHeight - 126f);
            float panelX = (UiWidth - panelWidth) / 2f;
            // Same cubic ease-out as the death panel, driven by killsSlideProgress.
            float t = 1f - Mathf.Pow(1f - killsSlideProgress, 3f);
            float panelY = Mathf.Lerp(-panelHeight, 104f, t);
            activeMenuBottomY = Mathf.Max(activeMenuBottomY, panelY + panelHeight);

            Font cartFont = GetHudCartoonFont();
            Rect mainRect = new Rect(panelX, panelY, panelWidth, panelHeight);
            DrawCartoonWoodPanel(mainRect);

            GUIStyle titleStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) titleStyle.font = cartFont;
            titleStyle.alignment = TextAnchor.MiddleCenter;
            titleStyle.fontSize = 18;
            titleStyle.fontStyle = FontStyle.Bold;
            titleStyle.normal.textColor = new Color(0.32f, 0.94f, 0.58f);
            // Centered between the 140-pixel insets, clear of the close button, as on the death
            // panel.
            DrawShadowLabel(new Rect(panelX + 140f, panelY + 10f, panelWidth - 280f, 26f), "KILL LOG • " + KillCount + " TOTAL KILL(S)", titleStyle);

            GUIStyle hintStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) hintStyle.font = cartFont;
            hintStyle.alignment = TextAnchor.MiddleCenter;
            hintStyle.fontSize = 11;
            hintStyle.normal.textColor = new Color(0.92f, 0.88f, 0.80f);
            GUI.Label(new Rect(panelX, panelY + 36f, panelWidth, 18f), "Click the Kill Counter, press [K] or [ESC] to Close", hintStyle);

            Rect closeRect = new Rect(panelX + panelWidth - 118f, panelY + 12f, 102f, 28f);
            bool closeHov = closeRect.Contains(Event.current.mousePosition);
            DrawCartoonPill(closeRect, (closeHov ? new Color(0.92f, 0.32f, 0.28f, 1f) : new Color(0.24f, 0.16f, 0.11f, 0.98f)));
            GUIStyle closeStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) closeStyle.font = cartFont;
            closeStyle.alignment = TextAnchor.MiddleCenter;
            closeStyle.fontSize = 11;
            closeStyle.fontStyle = FontStyle.Bold;
            closeStyle.normal.textColor = Color.white;
            DrawShadowLabel(closeRect, "CLOSE [ESC]", closeStyle);

            // This close clears only IsKillsOverlayOpen; the death panel's close clears both
            // flags.
            if (GUI.Button(closeRect, GUIContent.none, GUIStyle.none))
            {
                IsKillsOverlayOpen = false;
            }

            bool isMp = IsMultiplayerConnected();
            float outerPad = 18f;
            float innerGap = isMp ? 14f : 18f;
            // Same split as the death panel: 1016 available at 1080 wide in multiplayer, three
            // columns with gaps of 14, or two with one gap of 18.
            float availW = panelWidth - outerPad * 2f - (isMp ? innerGap * 2f : innerGap);

            float col1W = isMp ? Mathf.Round(availW * 0.24f) : 340f;
            float contentTop = panelY + 66f;
            float contentHeight = panelHeight - 84f;

            // Left column: Kills per target ranking chart
            Rect rankBox = new Rect(panelX + outerPad, contentTop, col1W, contentHeight);
            DrawCartoonInsetBox(rankBox);
            GUIStyle rankTitleStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) rankTitleStyle.font = cartFont;
            rankTitleStyle.alignment = TextAnchor.MiddleCenter;
            rankTitleStyle.fontSize = 13;
            rankTitleStyle.fontStyle = FontStyle.Bold;
            rankTitleStyle.normal.textColor = new Color(1f, 0.86f, 0.34f);
            DrawShadowLabel(new Rect(rankBox.x + 8f, rankBox.y + 8f, rankBox.width - 16f, 22f), "KILLS BY TARGET", rankTitleStyle);

            // Kill records that are null or have no target name are tallied together as Sea
            // Creature.
            Dictionary<string, int> causeCounts = new Dictionary<string, int>();
            for (int i = 0; i < KillHistory.Count; i++)
            {
                string cause = (KillHistory[i] != null && !string.IsNullOrEmpty(KillHistory[i].Cause)) ? KillHistory[i].Cause : "Sea Creature";
                int c = 0;
                causeCounts.TryGetValue(cause, out c);
                causeCounts[cause] = c + 1;
            }
            List<KeyValuePair<string, int>> rankedCauses = new List<KeyValuePair<string, int>>(causeCounts);
            // Highest count first. Targets with equal counts may appear in either order.
            rankedCauses.Sort((a, b) => b.Value.CompareTo(a.Value));

            GUIStyle causeLabelStyle = new GUIStyle(GUI.skin.label);
            if (cartFont != null) causeLabelStyle.font = cartFont;
            causeLabelStyle.alignment = TextAnchor.MiddleLeft;
            causeLabelStyle.fontSize = 12;
            causeLabelStyle.fontStyle = FontStyle.Bold;
            GUIStyle causeCountStyle = new GUIStyle(causeLabelStyle);
            causeCountStyle.alignment = TextAnchor.MiddleRight;
            causeCountStyle.normal.textColor = new Color(0.32f, 0.94f, 0.58f);

            // The empty message separates a save with no kills from one where KillCount is above
            // zero but KillHistory is empty.
            if (rankedCauses.Count == 0)
            {
                GUIStyle emptyLabelStyle = new GUIStyle(hintStyle);
                emptyLabelStyle.fontSize = 12;
                GUI.Label(new Rect(rankBox.x + 14f, rankBox.y + 52f, rankBox.width - 28f, 44f), KillCount > 0 ? "No recorded targets yet for prior kills." : "No kills recorded yet!", emptyLabelStyle);
            }
            else
            {
                float rankY = rankBox.y + 38f;
                // Same fitting rule as the cause ranking: 14 rows in a 476-tall box, and
                // lower-ranked targets are not drawn.
                for (int i = 0; i < rankedCauses.Count && rankY + 28f <= rankBox.yMax - 8f; i++, rankY += 30f)
                {
                    Rect row = new Rect(rankBox.x + 12f, rankY, rankBox.width - 24f, 26f);
                    DrawCartoonPill(row, new Color(0.10f, 0.22f, 0.16f, 0.92f), 1.5f);
                    // Reset to white because the history rows below recolor this shared style
                    // green.
                    causeLabelStyle.normal.textColor = Color.white;
                    DrawShadowLabel(new Rect(row.x + 10f, row.y, row.width - 66f, row.height), rankedCauses[i].Key, causeLabelStyle);
                    DrawShadowLabel(new Rect(row.xMax - 54f, row.y, 44f, row.height), rankedCauses[i].Value + "x", causeCountStyle);
                }
            }

            // Middle column: Recent Kills list (newest at top)
            float col2X = rankBox.xMax + innerGap;
            float col2W = isMp ? Mathf.Round(availW * 0.41f) : (mainRect.xMax - outerPad - col2X);
            Rect logBox = new Rect(col2X, contentTop, col2W, contentHeight);
            DrawCartoonInsetBox(logBox);

            DrawShadowLabel(new Rect(logBox.x + 8f, logBox.y + 8f, logBox.width - 16f, 22f), "RECENT KILLS", rankTitleStyle);

            Rect outerScrollViewRect = new Rect(
                logBox.x + 10f,
                logBox.y + 36f,
                logBox.width - 20f,
                logBox.height - 46f);

            float rowH = 38f;
            // 44 per record plus 6, and never less than the viewport; width reduced by 18 for the
            // scrollbar.
            float viewH = Mathf.Max(outerScrollViewRect.height, (float)KillHistory.Count * (rowH + 6f) + 6f);
            killsScrollPos = GUI.BeginScrollView(
                outerScrollViewRect,
                killsScrollPos,
                new Rect(0f, 0f, outerScrollViewRect.width - 18f, viewH));

            if (KillHistory.Count == 0)
            {
                GUIStyle emptyStyle = new GUIStyle(hintStyle);
                emptyStyle.fontSize = 13;
                GUI.Label(new Rect(10f, 24f, outerScrollViewRect.width - 36f, 36f),
                    KillCount > 0 ? "Kills occurred before kill tracking was added." : "Zero kills on this save!", emptyStyle);
            }
            else
            {
                GUIStyle rowStyle = new GUIStyle(causeLabelStyle);
                rowStyle.alignment = TextAnchor.MiddleCenter;
                rowStyle.fontSize = 11;
                rowStyle.normal.textColor = new Color(1f, 0.86f, 0.34f);

                GUIStyle timeStyle = new GUIStyle(hintStyle);
                timeStyle.alignment = TextAnchor.MiddleLeft;
                timeStyle.fontSize = 11;
                timeStyle.normal.textColor = new Color(0.84f, 0.80f, 0.74f);

                GUIStyle rightStyle = new GUIStyle(timeStyle);
                rightStyle.alignment = TextAnchor.MiddleRight;

                float innerY = 4f;
                // Newest kill first, drawn from the end of KillHistory.
                for (int i = KillHistory.Count - 1; i >= 0; i--)
                {
                    // Kill entries use the same DeathRecord type, with Number, Cause, Detail and
                    // Timestamp placed as in the death list. Null entries are skipped without
                    // taking up space.
                    DeathRecord rec = KillHistory[i];
                    if (rec == null) continue;
                    Rect row = new Rect(4f, innerY, outerScrollViewRect.width - 26f, rowH);
                    DrawCartoonPill(row, new Color(0.11f, 0.22f, 0.16f, 0.94f), 1.5f);
                    Rect badge = new Rect(row.x + 8f, row.y + 7f, 44f, 24f);
                    DrawCartoonPill(badge, new Color(0.12f, 0.44f, 0.30f, 1f), 1.5f);
                    DrawShadowLabel(badge, "#" + rec.Number, rowStyle);
                    causeLabelStyle.normal.textColor = new Color(0.32f, 0.94f, 0.58f);
                    // A null target shows as Sea Creature, matching the pooled name in the
                    // ranking.
                    DrawShadowLabel(new Rect(badge.xMax + 10f, row.y + 3f, row.width - 150f, 18f), rec.Cause ?? "Sea Creature", causeLabelStyle);
                    if (!string.IsNullOrEmpty(rec.Detail))
                    {
                        GUI.Label(new Rect(badge.xMax + 10f, row.y + 19f, row.width - 150f, 16f), rec.Detail, timeStyle);
                    }
                    if (!string.IsNullOrEmpty(rec.Timestamp))
                    {
                        GUI.Label(new Rect(row.xMax - 88f, row.y, 78f, row.height), rec.Timestamp, rightStyle);
                    }
                    innerY += rowH + 6f;
                }
            }

            // Ends the history scroll view before the server column is laid out in panel
            // coordinates.
            GUI.EndScrollView();

            // Right column: Server player table (only if connected to multiplayer)
            if (isMp)
            {
                float col3X = logBox.xMax + innerGap;
                float col3W = mainRect.xMax - outerPad - col3X;
                Rect remoteBox = new Rect(col3X, contentTop, col3W, contentHeight);
                // false selects ranking by kills and the green color scheme.
                DrawServerPlayersStatsColumn(remoteBox, cartFont, false);
            }
        }
    }
}

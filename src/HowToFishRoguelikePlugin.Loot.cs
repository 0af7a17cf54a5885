/*
 * Builds procedural UI textures from a rounded-rectangle signed distance, and keeps the main-menu
 * title and version label rewritten by finding text components at runtime. The three
 * distance-based texture builders share RoundedSDF, where negative means inside the shape, and
 * each shades a different band of distance. RefreshTitleMenuAnchors ties the menu pieces together:
 * it calls the version and title appliers, caches the button rects found by FindMenuButtonRect,
 * and limits full scene scans through nextMenuSearchTime. CleanupTitleScreenDiorama destroys
 * title-screen objects and resets the flags the title code depends on.
 */
using System;
using System.Linq;
using FishNet;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin
    {

        /// <summary>
        /// Produces a glow only in a band from 7.5 pixels inside the rounded edge to half a pixel
        /// outside it, and every other pixel is fully transparent; RGB is always rimCol and only
        /// alpha varies.
        /// </summary>
        private static Texture2D MakeNeonRimTex(int w, int h, float radius, Color rimCol)
        {
            Color[] cols = new Color[w * h];
            Vector2 center = new Vector2(w * 0.5f, h * 0.5f);
            Vector2 halfSize = new Vector2(w * 0.5f, h * 0.5f);
            int j;
            int i;
            for (j = 0; j < h; j++)
            {
                for (i = 0; i < w; i++)
                {
                    // Sampling at pixel centres keeps the shape symmetric; because halfSize is
                    // half the texture, the rounded edge sits on the texture border.
                    float sd = RoundedSDF(new Vector2(i + 0.5f, j + 0.5f), center, halfSize, radius);
                    if (sd > 0.5f || sd < -7.5f)
                    {
                        cols[j * w + i] = new Color(0f, 0f, 0f, 0f);
                        continue;
                    }

                    float d = -sd;
                    float falloff = Mathf.Clamp01(1f - d / 7.5f);
                    falloff = falloff * falloff;
                    // Alpha is a squared fade that is 1 at the edge and 0 at 7.5 pixels in, times
                    // an anti-alias ramp that only acts in the last pixel: sd = -3 gives (1 -
                    // 3/7.5)^2 = 0.36, sd = 0 gives 1 * 0.5 = 0.5, and sd = 0.25 gives 1 * 0.25.
                    falloff *= Mathf.Clamp01(0.5f - sd);
                    cols[j * w + i] = new Color(rimCol.r, rimCol.g, rimCol.b, falloff);
                }
            }

            // Clamp wrapping keeps bilinear sampling at the border from pulling in pixels from the
            // opposite edge.
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(cols);
            tex.Apply();
            return tex;
        }

        private static float RoundedSDF(Vector2 p, Vector2 center, Vector2 halfSize, float radius)
        {
            // Abs folds p into one quadrant so one corner stands for all four, and adding radius
            // shrinks the box so the corner arc is measured from its inset centre.
            Vector2 d = new Vector2(Mathf.Abs(p.x - center.x), Mathf.Abs(p.y - center.y)) - halfSize + new Vector2(radius, radius);
            // The first term is the negative inner distance when p is inside the shrunken box and
            // the second is the distance outside it; for a 100x100 texture with radius 10, the
            // centre pixel gives d = (-40, -40) and -40 - 10 = -50, while corner pixel (0.5, 0.5)
            // gives d = (9.5, 9.5), length about 13.43, minus 10 = 3.43, so it falls outside the
            // rounded corner.
            return Mathf.Min(Mathf.Max(d.x, d.y), 0f) + new Vector2(Mathf.Max(d.x, 0f), Mathf.Max(d.y, 0f)).magnitude - radius;
        }

        /// <summary>
        /// Fills the whole rounded shape with a vertical gradient from botCol to topCol, then adds
        /// a top accent, a thin top sheen, a border ring of borderTh pixels and an anti-aliased
        /// edge.
        /// </summary>
        private static Texture2D MakeRoundedPanelTex(int w, int h, float radius, Color topCol, Color botCol, Color borderCol, float borderTh, Color topAccentCol)
        {
            Color[] cols = new Color[w * h];
            Vector2 center = new Vector2(w * 0.5f, h * 0.5f);
            Vector2 halfSize = new Vector2(w * 0.5f, h * 0.5f);
            for (int j = 0; j < h; j++)
            {
                // v runs from 0 on the bottom row to 1 on the top row, since SetPixels fills rows
                // bottom-up.
                float v = (float)j / (float)(h - 1);
                Color cTop = Color.Lerp(botCol, topCol, v);
                // Accent strength is 0 up to v = 0.55 and reaches 1 on the top row; at v = 0.775
                // it is 0.5^1.6, about 0.33, and topAccentCol.a then scales how much is applied.
                float accentStr = Mathf.Pow(Mathf.Max(0f, (v - 0.55f) / 0.45f), 1.6f);
                cTop = Color.Lerp(cTop, new Color(topAccentCol.r, topAccentCol.g, topAccentCol.b, 1f), accentStr * topAccentCol.a);
                for (int i = 0; i < w; i++)
                {
                    float sd = RoundedSDF(new Vector2(i + 0.5f, j + 0.5f), center, halfSize, radius);
                    // Unlike the rim texture, every pixel inside the shape is filled; only pixels
                    // more than half a pixel outside are cleared.
                    if (sd > 0.5f)
                    {
                        cols[j * w + i] = new Color(0f, 0f, 0f, 0f);
                        continue;
                    }

                    Color c = cTop;
                    // Pixels above v = 0.92 that lie inside the border are pushed toward white by
                    // at most (1 - 0.92) * 0.9 = 0.072.
                    if (v > 0.92f)
                    {
                        if (sd < -borderTh)
                        {
                            c = Color.Lerp(c, Color.white, (v - 0.92f) * 0.9f);
                        }
                    }

                    if (sd > -borderTh - 0.5f)
                    {
                        // The border weight ramps across one pixel: with borderTh = 2, sd = -2.5
                        // gives 0 and sd = -1.5 or more gives 1, and borderCol.a caps its
                        // strength.
                        float bw = Mathf.Clamp01(sd + borderTh + 0.5f);
                        c = Color.Lerp(c, borderCol, bw * borderCol.a);
                    }

                    // Edge anti-aliasing multiplies the existing alpha, so a translucent topCol or
                    // botCol stays translucent.
                    float alpha = Mathf.Clamp01(0.5f - sd);
                    c.a *= alpha;
                    cols[j * w + i] = c;
                }
            }

            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(cols);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Draws a dimmed window inset by margin on every side with a glow ring margin pixels wide
        /// around it; the window corner radius is fixed at 14 whatever the texture size.
        /// </summary>
        private static Texture2D MakeOuterGlowTex(int w, int h, float margin, Color glowCol)
        {
            Color[] cols = new Color[w * h];
            Vector2 center = new Vector2(w * 0.5f, h * 0.5f);
            Vector2 windowHalfSize = new Vector2(w * 0.5f - margin, h * 0.5f - margin);
            float windowRadius = 14f;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    float sd = RoundedSDF(new Vector2(i + 0.5f, j + 0.5f), center, windowHalfSize, windowRadius);
                    if (sd <= 0f)
                    {
                        // Inside the window every pixel gets the same quarter-brightness tint of
                        // glowCol at 0.72 alpha.
                        cols[j * w + i] = new Color(glowCol.r * 0.25f, glowCol.g * 0.25f, glowCol.b * 0.25f, 0.72f);
                    }
                    else if (sd < margin)
                    {
                        float t = 1f - (sd / margin);
                        float innerBoost = Mathf.Clamp01(1f - (sd / 5.5f)) * 0.45f;
                        // t fades linearly to 0 at margin, and innerBoost adds up to 0.45 alpha
                        // plus some whitening within 5.5 pixels of the window; with margin 20, sd
                        // = 0 gives min(0.92 + 0.45, 1) = 1, and sd = 2.75 gives 0.8625^1.3 * 0.92
                        // ≈ 0.76 plus 0.225, about 0.98.
                        float alpha = Mathf.Clamp01(Mathf.Pow(t, 1.3f) * 0.92f + innerBoost);
                        Color c = Color.Lerp(glowCol, Color.white, innerBoost * 0.65f);
                        cols[j * w + i] = new Color(c.r, c.g, c.b, alpha);
                    }
                    else
                    {
                        cols[j * w + i] = new Color(0f, 0f, 0f, 0f);
                    }
                }
            }

            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(cols);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Solid single-colour texture using the default Texture2D constructor settings, unlike the
        /// builders above, which set format, filtering and wrapping themselves.
        /// </summary>
        private static Texture2D MakeTex(int width, int height, Color col)
        {
            Color[] array = new Color[width * height];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = col;
            }
            Texture2D texture2D = new Texture2D(width, height);
            texture2D.SetPixels(array);
            texture2D.Apply();
            return texture2D;
        }

        /// <summary>
        /// Returns the first active match, checking TextMesh Pro label text, then legacy Text, then
        /// Button object names; keyword is compared against lower-cased text but is not lower-cased
        /// itself, so callers must pass it lower-case. Among several matches the winner depends on
        /// FindObjectsOfType order, and null means nothing matched.
        /// </summary>
        private static RectTransform FindMenuButtonRect(string keyword)
        {
            TextMeshProUGUI[] tmps = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>();
            foreach (TextMeshProUGUI tmp in tmps)
            {
                if (!(tmp == null) && tmp.gameObject.activeInHierarchy && !string.IsNullOrEmpty(tmp.text) && tmp.text.ToLower().Contains(keyword))
                {
                    // The enclosing Button's rect is preferred so the whole button area is
                    // returned; a label with no Button ancestor returns its own rect.
                    Button b = tmp.GetComponentInParent<Button>();
                    if (!(b != null))
                    {
                        return tmp.rectTransform;
                    }

                    return b.GetComponent<RectTransform>();
                }
            }
            Text[] texts = UnityEngine.Object.FindObjectsOfType<Text>();
            foreach (Text txt in texts)
            {
                if (!(txt == null) && txt.gameObject.activeInHierarchy && !string.IsNullOrEmpty(txt.text) && txt.text.ToLower().Contains(keyword))
                {
                    Button b = txt.GetComponentInParent<Button>();
                    if (!(b != null))
                    {
                        return txt.rectTransform;
                    }

                    return b.GetComponent<RectTransform>();
                }
            }
            Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>();
            foreach (Button b in buttons)
            {
                if (!(b == null) && b.gameObject.activeInHierarchy)
                {
                    string lname = b.gameObject.name.ToLower();
                    if (lname.Contains(keyword))
                    {
                        return b.GetComponent<RectTransform>();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Converts a UI element's world corners into a screen rect in GUI coordinates, with y
        /// measured from the top of the screen.
        /// </summary>
        private static Rect GetUiScreenRect(RectTransform rt)
        {
            Canvas rootCanvas = rt.GetComponentInParent<Canvas>();
            // WorldToScreenPoint needs a null camera for Screen Space Overlay canvases and the
            // canvas's world camera for other modes.
            Camera uiCam = (rootCanvas != null && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay) ? rootCanvas.worldCamera : null;
            // Fills the shared static bmcCorners buffer instead of allocating, so calls must not
            // overlap.
            rt.GetWorldCorners(bmcCorners);
            float minX = float.MaxValue, maxX = float.MinValue;
            float minY = float.MaxValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++) {
                Vector2 sp = RectTransformUtility.WorldToScreenPoint(uiCam, bmcCorners[i]);
                if (sp.x < minX) minX = sp.x;
                if (sp.x > maxX) maxX = sp.x;
                if (sp.y < minY) minY = sp.y;
                if (sp.y > maxY) maxY = sp.y;
            }
            // Flips y to a top-left origin and enforces a 20-pixel minimum size: corners at screen
            // y 100 to 140 on a 1080-pixel screen give y = 940 and height 40.
            return new Rect(minX, Screen.height - maxY, Mathf.Max(20f, maxX - minX), Mathf.Max(20f, maxY - minY));
        }

        /// <summary>
        /// Rewrites the main-menu version label and hides any separate version caption; it returns
        /// at once in gameplay scenes and swallows every exception, leaving the label as it was on
        /// failure.
        /// </summary>
        private static void ApplyMainMenuReelboundVersion() {
            if (IsInGameplayScene()) {
                return;
            }
            try {
                CanvasManager cm = UnityEngine.Object.FindObjectOfType<CanvasManager>();
                if (cm != null) {
                    try {
                        // The private CanvasManager fields are read by reflection; a missing field
                        // yields null and that step is skipped.
                        var permaField = typeof(CanvasManager).GetField("_permaCanvas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                        CanvasGroup perma = permaField != null ? (permaField.GetValue(cm) as CanvasGroup) : null;
                        if (perma != null) {
                            if (!perma.gameObject.activeSelf) perma.gameObject.SetActive(true);
                            // The persistent canvas group is forced active and fully opaque before
                            // the label is touched.
                            if (perma.alpha < 0.99f) perma.alpha = 1f;
                        }
                    } catch {}

                    var field = typeof(CanvasManager).GetField("_versionText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    TextMeshProUGUI vt = field != null ? (field.GetValue(cm) as TextMeshProUGUI) : null;
                    if (vt != null) {
                        cachedMainMenuVersionTmp = vt;
                        if (!vt.gameObject.activeSelf) vt.gameObject.SetActive(true);
                        if (vt.transform.parent != null && !vt.transform.parent.gameObject.activeSelf) vt.transform.parent.gameObject.SetActive(true);
                        // Searching from the grandparent, or the nearest ancestor that exists,
                        // reaches caption labels that sit beside the version text.
                        Transform grp = (vt.transform.parent != null && vt.transform.parent.parent != null) ? vt.transform.parent.parent : (vt.transform.parent != null ? vt.transform.parent : vt.transform);
                        foreach (TextMeshProUGUI other in grp.GetComponentsInChildren<TextMeshProUGUI>(true)) {
                            if (other == null || other == vt) continue;
                            string ln = other.gameObject.name.ToLower();
                            string ot = (other.text ?? "").Trim();
                            // Other labels named versiontext or reading just "version" are blanked
                            // and disabled so only the rewritten label shows.
                            if (ln == "versiontext" || ot.Equals("version", StringComparison.OrdinalIgnoreCase)) {
                                other.text = "";
                                other.enabled = false;
                            }
                        }
                        string ver = "Mod Version 0.9.52";
                        vt.enabled = true;
                        vt.enableWordWrapping = false;
                        vt.overflowMode = TextOverflowModes.Overflow;
                        vt.alignment = TextAlignmentOptions.Right;
                        // Text is assigned only when it differs, so repeated calls leave a correct
                        // label alone.
                        if (vt.text != ver) vt.text = ver;
                        // The scan below runs only when the reflection path found no label.
                        return;
                    }
                }
                // This scan reads nextMenuSearchTime but never advances it, so it repeats on every
                // call until RefreshTitleMenuAnchors moves the time forward.
                if (Time.realtimeSinceStartup < nextMenuSearchTime) {
                    return;
                }
                TextMeshProUGUI[] tmps = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>();
                foreach (TextMeshProUGUI tmp in tmps) {
                    if (tmp == null || !tmp.gameObject.activeInHierarchy) continue;
                    // Labels inside buttons are skipped so button captions are never rewritten.
                    if (tmp.GetComponentInParent<Button>() != null) continue;
                    string lname = tmp.gameObject.name.ToLower();
                    if (lname == "versiontext" || (tmp.text != null && tmp.text.Trim().Equals("version", StringComparison.OrdinalIgnoreCase))) {
                        tmp.text = "";
                        tmp.enabled = false;
                        continue;
                    }
                    // Unlike the reflection path this loop does not return, so every matching
                    // label in the scene is updated.
                    if (lname == "versionnumbertext") {
                        cachedMainMenuVersionTmp = tmp;
                        string ver = "Mod Version 0.9.52";
                        tmp.enabled = true;
                        tmp.enableWordWrapping = false;
                        tmp.overflowMode = TextOverflowModes.Overflow;
                        tmp.alignment = TextAlignmentOptions.Right;
                        if (tmp.text != ver) {
                            tmp.text = ver;
                        }
                    }
                }
            } catch {}
        }

        /// <summary>
        /// Replaces the main-menu title by trying the cached labels, then a scan of TextMesh Pro
        /// labels, legacy Text, and finally title or logo images; the first success caches its
        /// label and sets titleReplacedWithReelbound, and exceptions are swallowed.
        /// </summary>
        private static void ApplyMainMenuReelboundTitle() {
            ApplyMainMenuReelboundVersion();
            try {
                if (cachedMainMenuTitleTmp != null && cachedMainMenuTitleTmp.gameObject != null && cachedMainMenuTitleTmp.gameObject.activeInHierarchy) {
                    // Rewrites only when the text or line spacing differs from the target, so an
                    // intact title is left alone.
                    if (cachedMainMenuTitleTmp.text != "Reelbound\n<voffset=-0.10em><size=24%>A How To Fish Mod Experience</size></voffset>" || cachedMainMenuTitleTmp.lineSpacing != -18f) {
                        cachedMainMenuTitleTmp.richText = true;
                        cachedMainMenuTitleTmp.lineSpacing = -18f;
                        cachedMainMenuTitleTmp.overflowMode = TextOverflowModes.Overflow;
                        cachedMainMenuTitleTmp.text = "Reelbound\n<voffset=-0.10em><size=24%>A How To Fish Mod Experience</size></voffset>";
                    }
                    titleReplacedWithReelbound = true;
                    return;
                }
                if (cachedMainMenuTitleText != null && cachedMainMenuTitleText.gameObject != null && cachedMainMenuTitleText.gameObject.activeInHierarchy) {
                    // Legacy Text is only checked for the marker word, so any text already
                    // containing it is kept as is.
                    if (string.IsNullOrEmpty(cachedMainMenuTitleText.text) || !cachedMainMenuTitleText.text.Contains("Reelbound")) {
                        cachedMainMenuTitleText.supportRichText = true;
                        cachedMainMenuTitleText.text = "Reelbound\n<size=30>A How To Fish Mod Experience</size>";
                    }
                    titleReplacedWithReelbound = true;
                    return;
                }
                TextMeshProUGUI[] tmps = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>();
                foreach (TextMeshProUGUI tmp in tmps) {
                    if (tmp == null || !tmp.gameObject.activeInHierarchy || string.IsNullOrEmpty(tmp.text)) continue;
                    // Line breaks become spaces before matching so a title split across lines
                    // still matches the phrase.
                    string t = tmp.text.Replace("\r", " ").Replace("\n", " ").ToLower();
                    if (t.Contains("how to fish") || t.Contains("reelbound")) {
                        cachedMainMenuTitleTmp = tmp;
                        tmp.richText = true;
                        tmp.lineSpacing = -18f;
                        tmp.overflowMode = TextOverflowModes.Overflow;
                        tmp.text = "Reelbound\n<voffset=-0.10em><size=24%>A How To Fish Mod Experience</size></voffset>";
                        titleReplacedWithReelbound = true;
                        return;
                    }
                }
                Text[] texts = UnityEngine.Object.FindObjectsOfType<Text>();
                foreach (Text txt in texts) {
                    if (txt == null || !txt.gameObject.activeInHierarchy || string.IsNullOrEmpty(txt.text)) continue;
                    string t = txt.text.Replace("\r", " ").Replace("\n", " ").ToLower();
                    if (t.Contains("how to fish") || t.Contains("reelbound")) {
                        cachedMainMenuTitleText = txt;
                        txt.supportRichText = true;
                        txt.text = "Reelbound\n<size=30>A How To Fish Mod Experience</size>";
                        titleReplacedWithReelbound = true;
                        return;
                    }
                }
                Image[] imgs = UnityEngine.Object.FindObjectsOfType<Image>();
                foreach (Image img in imgs) {
                    if (img == null || !img.gameObject.activeInHierarchy) continue;
                    if (img.GetComponentInParent<Button>() != null) continue;
                    string ln = img.gameObject.name.ToLower();
                    string sn = (img.sprite != null) ? img.sprite.name.ToLower() : "";
                    if (ln.Contains("title") || ln.Contains("logo") || sn.Contains("title") || sn.Contains("logo") || sn.Contains("how")) {
                        RectTransform rt = img.rectTransform;
                        // Only images at least 80 units tall qualify, so shorter images with
                        // matching names are passed over.
                        if (rt.rect.height >= 80f) {
                            // Disabling only the Image component keeps its GameObject active, so
                            // the child label created below still renders in its place.
                            img.enabled = false;
                            GameObject rGo = new GameObject("Reelbound_MainMenuTitle");
                            rGo.transform.SetParent(img.transform, false);
                            RectTransform rrt = rGo.AddComponent<RectTransform>();
                            // Full anchors with zero offsets stretch the new label over the
                            // image's rect.
                            rrt.anchorMin = Vector2.zero;
                            rrt.anchorMax = Vector2.one;
                            rrt.offsetMin = Vector2.zero;
                            rrt.offsetMax = Vector2.zero;
                            TextMeshProUGUI t = rGo.AddComponent<TextMeshProUGUI>();
                            // Borrows the font from the cached host button's label when one is
                            // available; otherwise the TextMesh Pro default font stays.
                            if (cachedHostRt != null) {
                                TextMeshProUGUI refTmp = cachedHostRt.GetComponentInChildren<TextMeshProUGUI>(true);
                                if (refTmp != null && refTmp.font != null) {
                                    t.font = refTmp.font;
                                }
                            }
                            t.richText = true;
                            t.lineSpacing = 14f;
                            t.overflowMode = TextOverflowModes.Overflow;
                            t.text = "Reelbound\n<voffset=-0.35em><size=24%>A How To Fish Mod Experience</size></voffset>";
                            t.fontSize = 112f;
                            t.fontStyle = FontStyles.Bold;
                            t.alignment = TextAlignmentOptions.Center;
                            t.color = Color.white;
                            // Caching the new label lets later calls take the cached path instead
                            // of rescanning.
                            cachedMainMenuTitleTmp = t;
                            titleReplacedWithReelbound = true;
                            return;
                        }
                    }
                }
            } catch {}
        }

        /// <summary>
        /// Keeps the menu title, the version label and the cached button rects current; it can be
        /// called every frame because full searches run at most once every 0.3 seconds.
        /// </summary>
        private static void RefreshTitleMenuAnchors() {
            ApplyMainMenuReelboundVersion();
            // titleOk needs a cached, active label whose text still contains the marker word.
            bool titleOk = (cachedMainMenuTitleTmp != null && cachedMainMenuTitleTmp.gameObject.activeInHierarchy && !string.IsNullOrEmpty(cachedMainMenuTitleTmp.text) && cachedMainMenuTitleTmp.text.Contains("Reelbound"))
                || (cachedMainMenuTitleText != null && cachedMainMenuTitleText.gameObject.activeInHierarchy && !string.IsNullOrEmpty(cachedMainMenuTitleText.text) && cachedMainMenuTitleText.text.Contains("Reelbound"));
            // A cached, active title that has lost its text is rewritten at once, without waiting
            // for the throttle, and then counted as correct.
            if (!titleOk && ((cachedMainMenuTitleTmp != null && cachedMainMenuTitleTmp.gameObject.activeInHierarchy) || (cachedMainMenuTitleText != null && cachedMainMenuTitleText.gameObject.activeInHierarchy))) {
                ApplyMainMenuReelboundTitle();
                titleOk = true;
            }
            // Nothing more is needed once both buttons are cached and active and the title is
            // correct.
            if ((cachedDiscordRt != null && cachedDiscordRt.gameObject.activeInHierarchy &&
                 cachedHostRt != null && cachedHostRt.gameObject.activeInHierarchy && titleOk)) {
                return;
            }
            if (Time.realtimeSinceStartup < nextMenuSearchTime) {
                return;
            }
            // Moving the time here also closes the window for the version fallback scan, so the
            // nested version call inside ApplyMainMenuReelboundTitle below skips it; that scan
            // runs through the call at the top of this method instead.
            nextMenuSearchTime = Time.realtimeSinceStartup + 0.3f;

            if (cachedDiscordRt == null || !cachedDiscordRt.gameObject.activeInHierarchy) {
                cachedDiscordRt = FindMenuButtonRect("discord");
            }
            if (cachedHostRt == null || !cachedHostRt.gameObject.activeInHierarchy) {
                cachedHostRt = FindMenuButtonRect("host");
            }
            ApplyMainMenuReelboundTitle();
        }

        /// <summary>
        /// Depth-first over the whole hierarchy under go, inactive children included; a null go is
        /// ignored.
        /// </summary>
        private static void SetLayerRecursive(GameObject go, int layer)
        {
            if (go == null)
            {
                return;
            }

            go.layer = layer;
            Transform tr = go.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                SetLayerRecursive(tr.GetChild(i).gameObject, layer);
            }
        }

        /// <summary>
        /// Destroys the title-screen objects and resets their state; Destroy takes effect at the
        /// end of the frame, but the references are nulled at once.
        /// </summary>
        private static void CleanupTitleScreenDiorama()
        {
            titleEnvApplied = false;
            if (titlePirateShip != null)
            {
                UnityEngine.Object.Destroy(titlePirateShip);
                titlePirateShip = null;
            }
            if (titleHeroComet != null)
            {
                UnityEngine.Object.Destroy(titleHeroComet);
                titleHeroComet = null;
            }
            for (int i = titleComets.Count - 1; i >= 0; i--)
            {
                // Null entries, including objects already destroyed elsewhere, are skipped, and
                // the list is emptied after the loop.
                if (titleComets[i] != null)
                {
                    UnityEngine.Object.Destroy(titleComets[i]);
                }
            }
            titleComets.Clear();
            // When titleDioramaLogged is false, the title flag reset and these environment restore
            // calls are skipped.
            if (titleDioramaLogged)
            {
                titleReplacedWithReelbound = false;
                DimVanillaSceneClouds(false);
                ApplyStormEnvironment(0f, 0f);
                stormHasSavedEnv = false;
                titleDioramaLogged = false;
            }
            // The boat reference and its position flag are cleared on every call.
            titleBoatTr = null;
            titleHasBoatPos = false;
        }
    }
}

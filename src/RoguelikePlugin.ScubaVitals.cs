/*
 * Builds the scuba helmet screen overlay and the bloodlust ring icon from procedurally generated
 * textures, lines up the lungs circle with the game's health and fullness circles, and filters
 * damage to the local player through handlers named and shaped as Harmony prefixes and a postfix.
 * BlockObserverHitWhenProtected tries power rings first and otherwise hands off to
 * BlockWaterDamageWhenScubaActive. That method blocks water damage while scuba oxygen remains,
 * scales the rest by TotalDamageTakenDelta and triggers thorn retaliation.
 * ApplyUnderwaterHazardDamageToLocalPlayer raises allowUnderwaterHazardDamage around its own
 * damage call so the scuba block lets those hits through. Textures, the overlay canvas and the
 * VitalsUI lookup are cached in static fields and reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Connection;
using FishNet.Managing;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using UnityEngine.Rendering;
 using FishNet;
namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// When true and IsDeveloperAccount() holds, the damage handlers below return before any
        /// damage is applied.
        /// </summary>
        public static bool debugInfiniteVitals = false;
        /// <summary>
        /// Additive damage modifier; the handlers multiply damage by 1 + delta floored at 0.15, so
        /// -0.3 gives 0.7 and -2 gives 0.15.
        /// </summary>
        public static float TotalDamageTakenDelta = 0f;
        /// <summary>
        /// Additive oxygen modifier; GetScubaMaxOxygen multiplies by 1 + delta floored at 0.5.
        /// </summary>
        public static float TotalScubaOxygenDelta = 0f;
        /// <summary>
        /// Subtracted from the camera height offset in PlayerCameraSetCamPosRotPostfix.
        /// </summary>
        private static float steelHeartCamThump = 0f;
        /// <summary>
        /// Running sum of every bonus damage value dealt by thorn retaliation.
        /// </summary>
        public static int UrchinThornsBonusDmgTotal = 0;
        /// <summary>
        /// Helmet texture, built once by GetHighDefScubaHelmetTex and reused.
        /// </summary>
        private static Texture2D scubaHdOverlayTex;
        private static GameObject scubaOverlayCanvasObj;
        private static RawImage scubaOverlayRawImg;
        /// <summary>
        /// Bloodlust icon texture plus the quantized step and pulse state it was last drawn with;
        /// together they form the cache key.
        /// </summary>
        private static Texture2D bloodlustCircleTex;
        private static int bloodlustLastStep;
        private static bool bloodlustLastPulse;
        /// <summary>
        /// VitalsUI found in the scene; nextVitalsLookupTime throttles searches while it is
        /// missing.
        /// </summary>
        private static VitalsUI cachedVitalsUi;
        private static float nextVitalsLookupTime;
        /// <summary>
        /// Raised only while ApplyUnderwaterHazardDamageToLocalPlayer deals its hit, so the scuba
        /// water block does not cancel that damage.
        /// </summary>
        private static bool allowUnderwaterHazardDamage;
        /// <summary>
        /// Raised while thorn retaliation hits are dealt and lowered in a finally block, even if a
        /// hit throws.
        /// </summary>
        private static bool suppressRecursiveSpecialHit;

        /// <summary>
        /// Shows or hides a full-screen canvas holding a tinted glass wash under the helmet mask.
        /// Above water it sits at sorting order -50; underwater it is moved one above the game's
        /// underwater image canvas and that image is hidden. Any exception is swallowed, so a
        /// failed frame leaves the overlay as it was.
        /// </summary>
        private static void UpdateScubaHelmetBackgroundOverlay(bool showHelmet, bool underwater) {
            try {
                if (!showHelmet) {
                    if (scubaOverlayCanvasObj != null && scubaOverlayCanvasObj.activeSelf) scubaOverlayCanvasObj.SetActive(false);
                    return;
                }
                // Built lazily and kept across scene loads, so creation happens only once per
                // session unless the object is destroyed.
                if (scubaOverlayCanvasObj == null) {
                    scubaOverlayCanvasObj = new GameObject("Reelbound_ScubaHelmetOverlayCanvas");
                    UnityEngine.Object.DontDestroyOnLoad(scubaOverlayCanvasObj);
                    Canvas scubaCanvas = scubaOverlayCanvasObj.AddComponent<Canvas>();
                    scubaCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    scubaCanvas.sortingOrder = -50;

                    // The wash is added first, so the helmet mask, a later sibling, draws on top
                    // of it. The white texture lets the color alone set the tint.
                    GameObject washObj = new GameObject("GlassWash");
                    washObj.transform.SetParent(scubaOverlayCanvasObj.transform, false);
                    scubaUnderwaterWashImg = washObj.AddComponent<RawImage>();
                    scubaUnderwaterWashImg.raycastTarget = false;
                    scubaUnderwaterWashImg.texture = Texture2D.whiteTexture;
                    RectTransform washRt = washObj.GetComponent<RectTransform>();
                    // Anchors 0..1 with zero offsets stretch the image over the whole canvas.
                    washRt.anchorMin = Vector2.zero; washRt.anchorMax = Vector2.one;
                    washRt.offsetMin = Vector2.zero; washRt.offsetMax = Vector2.zero;

                    GameObject helmetObj = new GameObject("HelmetMask");
                    helmetObj.transform.SetParent(scubaOverlayCanvasObj.transform, false);
                    scubaOverlayRawImg = helmetObj.AddComponent<RawImage>();
                    scubaOverlayRawImg.raycastTarget = false;
                    scubaOverlayRawImg.texture = GetHighDefScubaHelmetTex();
                    scubaOverlayRawImg.color = Color.white;
                    RectTransform rt = helmetObj.GetComponent<RectTransform>();
                    rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
                    rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
                }
                Canvas canvasComp = scubaOverlayCanvasObj.GetComponent<Canvas>();
                if (canvasComp != null) {
                    // Fallback order if the game's underwater image cannot be found. For example,
                    // if that image's canvas has sortingOrder 10, the overlay gets 11.
                    int targetOrder = underwater ? 1 : -50;
                    try {
                        CanvasManager cm = UnityEngine.Object.FindObjectOfType<CanvasManager>();
                        if (cm != null) {
                            // The game's private _underwaterImage field is read by reflection; if
                            // the field is absent, uw stays null and the fallback order is kept.
                            FieldInfo fUI = typeof(CanvasManager).GetField("_underwaterImage", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                            GameObject uw = fUI != null ? (fUI.GetValue(cm) as GameObject) : null;
                            if (uw != null) {
                                if (underwater) {
                                    // The vanilla image is only turned off here while underwater;
                                    // this method does not turn it back on when surfacing.
                                    if (uw.activeSelf) uw.SetActive(false);
                                }
                                Canvas uCanvas = uw.GetComponentInParent<Canvas>();
                                if (uCanvas != null) {
                                    if (underwater) {
                                        targetOrder = uCanvas.sortingOrder + 1;
                                    }
                                }
                            }
                        }
                    } catch {}
                    // Assigns only on change, so re-sorting does not happen every frame.
                    if (canvasComp.sortingOrder != targetOrder) canvasComp.sortingOrder = targetOrder;
                }
                if (!scubaOverlayCanvasObj.activeSelf) scubaOverlayCanvasObj.SetActive(true);
                if (scubaUnderwaterWashImg != null) {
                    // With underwater effects disabled, the wash goes fully transparent but the
                    // helmet mask still shows.
                    if (debugDisableUnderwaterFx) {
                        scubaUnderwaterWashImg.color = Color.clear;
                    } else {
                        // Underwater, the wash is a stronger teal at alpha 0.06; above water it is
                        // a dim tint at alpha 0.03.
                        scubaUnderwaterWashImg.color = underwater
                            ? new Color(0.10f, 0.48f, 0.62f, 0.06f)
                            : new Color(0.12f, 0.30f, 0.38f, 0.03f);
                    }
                }
            } catch {}
        }

        /// <summary>
        /// Returns a 128x128 icon: a dark disc, a progress ring lit clockwise from the top by pct,
        /// and a red reel shape with a glint in the middle. The same texture object is reused and
        /// repainted only when the quantized pct or the pulse flag changes.
        /// </summary>
        private static Texture2D GetBloodlustCircleTex(float pct, bool pulseBright) {
            // pct is quantized to 120 steps and clamped; 0.5 gives 60, and 0.504 also rounds to
            // 60, so it hits the cache.
            int step = Mathf.Clamp(Mathf.RoundToInt(pct * 120f), 0, 120);
            if (bloodlustCircleTex != null && step == bloodlustLastStep && pulseBright == bloodlustLastPulse) return bloodlustCircleTex;
            bloodlustLastStep = step; bloodlustLastPulse = pulseBright;

            int res = 128;
            // Allocated once; later calls overwrite its pixels in place.
            if (bloodlustCircleTex == null) {
                bloodlustCircleTex = new Texture2D(res, res, TextureFormat.RGBA32, false);
                bloodlustCircleTex.filterMode = FilterMode.Bilinear;
                bloodlustCircleTex.wrapMode = TextureWrapMode.Clamp;
            }
            Color32[] colors = new Color32[res * res];
            float cx = res * 0.5f;
            float cy = res * 0.5f;
            float outerRing = 58f;
            float innerRing = 47f;
            // Used as the outer radius of the ring band, so the ring covers roughly 46 to 56.5 px
            // from the centre.
            float ringThickness = 55.5f;

            Color threatRed = pulseBright ? new Color(1.0f, 0.24f, 0.24f, 1.0f) : new Color(0.88f, 0.12f, 0.16f, 0.98f);
            Color threatDark = new Color(0.22f, 0.06f, 0.08f, 0.65f);
            Color innerFill = pulseBright ? new Color(0.32f, 0.04f, 0.06f, 0.8f) : new Color(0.18f, 0.04f, 0.06f, 0.74f);
            Color reelRed = pulseBright ? new Color(1.0f, 0.30f, 0.30f, 1.0f) : new Color(0.92f, 0.14f, 0.18f, 0.98f);
            Color reelGlint = new Color(1.0f, 0.82f, 0.82f, 0.92f);

            for (int y = 0; y < res; y++) {
                float dy = (float)y - cy;
                for (int x = 0; x < res; x++) {
                    float dx = (float)x - cx;
                    float distPx = Mathf.Sqrt(dx * dx + dy * dy);
                    // Pixels beyond 59.2 px are fully transparent.
                    if (distPx > outerRing + 1.2f) { colors[y * res + x] = new Color32(0, 0, 0, 0); continue; }
                    // Soft disc edge: alpha is 1 inside 57.8 px and falls to 0 at 58.8 px.
                    float bgAlpha = Mathf.Clamp01(outerRing + 0.8f - distPx);
                    Color pixel = innerFill;
                    pixel.a *= bgAlpha;
                    if (distPx >= innerRing - 1.0f && distPx <= ringThickness + 1.0f) {
                        // Blends the ring in over about 1 px at both its inner and outer edges.
                        float ringBlend = Mathf.Clamp01(Mathf.Min(distPx - (innerRing - 1.0f), ringThickness + 1.0f - distPx));
                        // Atan2(dx, dy) measures from +y (the top, since texture row 0 is the
                        // bottom) toward +x. A pixel straight right of centre gives π/2, so
                        // angFrac is 0.25 and that pixel lights once pct reaches 0.25.
                        float ang = Mathf.Atan2(dx, dy);
                        if (ang < 0f) ang += Mathf.PI * 2f;
                        float angFrac = ang / (Mathf.PI * 2f);
                        // The pct > 0.002 guard keeps the ring fully dark at zero; otherwise the
                        // angFrac 0 column would still satisfy angFrac <= pct.
                        Color ringPixel = (angFrac <= pct && pct > 0.002f) ? threatRed : threatDark;
                        pixel = Color.Lerp(pixel, ringPixel, ringBlend);
                    }
                    // The reel is laid out in units of 30 px, so its body spans ny -0.62..0.72,
                    // about -18.6..21.6 px.
                    float nx = dx / 30f;
                    float ny = dy / 30f;
                    bool inReel = false;
                    bool isGlint = false;
                    if (ny >= -0.62f && ny <= 0.72f) {
                        // tRel is 0 at the top edge and 1 at the bottom. Half-width grows along a
                        // power curve to 0.56 (16.8 px) at tRel 0.65, then closes elliptically to
                        // 0 at tRel 1.
                        float tRel = Mathf.Clamp01((0.72f - ny) / (0.72f - -0.62f));
                        float halfWidth = (tRel < 0.65f)
                            ? Mathf.Pow(tRel / 0.65f, 0.85f) * 0.56f
                            : Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((tRel - 0.65f) / 0.35f, 2f))) * 0.56f;
                        if (Mathf.Abs(nx) <= halfWidth) {
                            inReel = true;
                            // The glint is a small rectangle on the left of the body, drawn
                            // lighter.
                            if (nx >= -0.30f && nx <= -0.10f && ny >= -0.35f && ny <= 0.05f) isGlint = true;
                        }
                    }
                    // Two small side ellipses join the reel shape. Their y offset is scaled by
                    // 0.75, so each reaches farther vertically than horizontally.
                    float dxLc = (nx - (-0.6f));
                    float dyLc = (ny - (-0.35f)) * 0.75f;
                    float distLc = Mathf.Sqrt(dxLc * dxLc + dyLc * dyLc);
                    float dxRc = (nx - 0.58f);
                    float dyRc = (ny - 0.10f) * 0.75f;
                    float distRc = Mathf.Sqrt(dxRc * dxRc + dyRc * dyRc);
                    if (distLc <= 0.14f || distRc <= 0.12f) inReel = true;
                    if (inReel) pixel = Color.Lerp(pixel, isGlint ? reelGlint : reelRed, isGlint ? reelGlint.a : reelRed.a);
                    // Each channel is converted from 0..1 floats to clamped bytes.
                    colors[y * res + x] = new Color32((byte)Mathf.Clamp(Mathf.RoundToInt(pixel.r * 255f), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(pixel.g * 255f), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(pixel.b * 255f), 0, 255), (byte)Mathf.Clamp(Mathf.RoundToInt(pixel.a * 255f), 0, 255));
                }
            }
            bloodlustCircleTex.SetPixels32(colors);
            // Apply uploads the repainted pixels so the change appears on screen.
            bloodlustCircleTex.Apply();
            return bloodlustCircleTex;
        }

        /// <summary>
        /// Generates a 1024x576 helmet mask once and caches it. Coordinates are normalised to -1..1
        /// and run through a superellipse of exponent 3.6. Pixels at or above 1.035 form the opaque
        /// dark surround, 0.985..1.035 the bright rim, 0.91..0.985 a faint glass glare, and
        /// everything inside is transparent.
        /// </summary>
        private static Texture2D GetHighDefScubaHelmetTex() {
            if (scubaHdOverlayTex != null) return scubaHdOverlayTex;
            int width = 1024; int height = 576;
            Color32[] colors = new Color32[width * height];
            float cx = width * 0.5f;
            float cy = height * 0.5f;

            for (int y = 0; y < height; y++) {
                float normY = (float)(y - cy) / ((float)height * 0.5f);
                for (int x = 0; x < width; x++) {
                    float normX = (float)(x - cx) / ((float)width * 0.5f);

                    float headFwdY = 0f;
                    // Near the bottom edge the oval is pushed up by a Gaussian bump centred in x.
                    // At normX 0 and normY -1, meterX is 1 and the clamp term is 1, so headFwdY is
                    // 0.22.
                    if (normY < -0.55f) {
                        float meterX = Mathf.Exp(-(normX * normX) / 0.032f);
                        float meterHeight = meterX * Mathf.Clamp01(((-normY) - 0.55f) / 0.45f) * 0.22f;
                        headFwdY = meterHeight;
                    }

                    float dxAxis = Mathf.Abs(normX) / 0.93f;
                    float dyAxis = Mathf.Abs(normY - headFwdY) / 0.89f;
                    // Exponent 3.6 gives a squarish rounded oval rather than an ellipse.
                    float oval = Mathf.Pow(Mathf.Pow(dxAxis, 3.6f) + Mathf.Pow(dyAxis, 3.6f), 1f / 3.6f);

                    if (oval >= 1.035f) {
                        // Depth darkens farther out; oval 1.2 gives 1.18 - 0.54 = 0.64.
                        float depth = Mathf.Clamp01(1.18f - oval * 0.45f);
                        byte r = (byte)Mathf.Clamp(Mathf.RoundToInt(16f + depth * 14f), 0, 255);
                        byte g = (byte)Mathf.Clamp(Mathf.RoundToInt(20f + depth * 18f), 0, 255);
                        byte b = (byte)Mathf.Clamp(Mathf.RoundToInt(26f + depth * 22f), 0, 255);
                        colors[y * width + x] = new Color32(r, g, b, 248);
                    }
                    else if (oval >= 0.985f) {
                        // t runs 0..1 across the 0.05-wide rim band; its sine peaks mid-band for a
                        // rounded highlight.
                        float t = (oval - 0.985f) / 0.05f;
                        float peakScale = Mathf.Sin(t * Mathf.PI);
                        // Rim brightness leans toward the top-left, where normX is negative and
                        // normY positive.
                        float edgeDir = Mathf.Clamp01(0.5f + (-normX * 0.35f + normY * 0.45f));
                        float frameStr = peakScale * (0.45f + 0.55f * edgeDir);
                        byte r = (byte)Mathf.Clamp(Mathf.RoundToInt(48f + frameStr * 135f), 0, 255);
                        byte g = (byte)Mathf.Clamp(Mathf.RoundToInt(42f + frameStr * 112f), 0, 255);
                        byte b = (byte)Mathf.Clamp(Mathf.RoundToInt(32f + frameStr * 64f), 0, 255);
                        colors[y * width + x] = new Color32(r, g, b, 255);
                    }
                    else if (oval >= 0.91f) {
                        // t spans a 0.075 band, so near the rim edge it can exceed 1 before the
                        // rim branch takes over. The glare alpha rises quadratically, reaching
                        // 0.38 at t 1.
                        float t = (oval - 0.91f) / 0.075f;
                        float innerGlareAlpha = t * t * 0.38f;
                        // The extra reflection brightens only the upper-left section of the glass.
                        float reflectionX = (normX < -0.25f && normY > 0.25f) ? Mathf.Sin(t * Mathf.PI) * 0.14f : 0f;
                        byte r = (byte)Mathf.Clamp(Mathf.RoundToInt(35f + reflectionX * 600f), 0, 255);
                        byte g = (byte)Mathf.Clamp(Mathf.RoundToInt(95f + reflectionX * 650f), 0, 255);
                        byte b = (byte)Mathf.Clamp(Mathf.RoundToInt(118f + reflectionX * 650f), 0, 255);
                        byte a = (byte)Mathf.Clamp(Mathf.RoundToInt((innerGlareAlpha + reflectionX) * 255f), 0, 255);
                        colors[y * width + x] = new Color32(r, g, b, a);
                    }
                    else {
                        colors[y * width + x] = new Color32(0, 0, 0, 0);
                    }
                }
            }

            // The texture is created only after all pixels are computed and is then stored for
            // reuse.
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels32(colors);
            tex.Apply();
            scubaHdOverlayTex = tex;
            return scubaHdOverlayTex;
        }

        /// <summary>
        /// Computes GUI-space rects (top-left origin) for the health, fullness and lungs circles.
        /// The defaults are 52 px circles at x 20, 76 and 132, with y at the screen height minus
        /// 66. When the game's VitalsUI health and fullness elements can be read by reflection,
        /// their on-screen corners replace the defaults. The lungs circle is then placed right of
        /// fullness at the same spacing as health to fullness.
        /// </summary>
        private static void GetVitalsCircleRects(bool low5s, out Rect hpRect, out Rect fullRect, out Rect lungRect) {
            float sh = (float)Screen.height;
            float circleSize = 52f;
            float circleH = 52f;
            float hpX = 20f;
            float fullX = 76f;
            float lungsX = 132f;
            float uiY = sh - 66f;
            try {
                // While VitalsUI is missing, the scene is searched at most once per second; once
                // found, it is reused.
                if (cachedVitalsUi == null && Time.unscaledTime >= nextVitalsLookupTime) {
                    nextVitalsLookupTime = Time.unscaledTime + 1f;
                    cachedVitalsUi = UnityEngine.Object.FindObjectOfType<VitalsUI>();
                }
                if (cachedVitalsUi != null && cachedVitalsUi.gameObject.activeInHierarchy) {
                    BindingFlags bfInst = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
                    // Tries the _healthPercent field first and falls back to _healthImage;
                    // fullness is found the same way.
                    FieldInfo fHBar = typeof(VitalsUI).GetField("_healthPercent", bfInst)
                        ?? typeof(VitalsUI).GetField("_healthImage", bfInst);
                    FieldInfo fFBar = typeof(VitalsUI).GetField("_fullnessPercent", bfInst)
                        ?? typeof(VitalsUI).GetField("_fullnessImage", bfInst);
                    Component hpCandidate = fHBar != null ? (fHBar.GetValue(cachedVitalsUi) as Component) : null;
                    if (hpCandidate == null) {
                        FieldInfo fImg = typeof(VitalsUI).GetField("_healthImage", bfInst);
                        hpCandidate = fImg != null ? (fImg.GetValue(cachedVitalsUi) as Component) : null;
                    }
                    Component hBar = hpCandidate;
                    Component fullCandidate = fFBar != null ? (fFBar.GetValue(cachedVitalsUi) as Component) : null;
                    if (fullCandidate == null) {
                        FieldInfo fImg = typeof(VitalsUI).GetField("_fullnessImage", bfInst);
                        fullCandidate = fImg != null ? (fImg.GetValue(cachedVitalsUi) as Component) : null;
                    }
                    Component fBar = fullCandidate;
                    RectTransform hRt = hBar != null ? hBar.GetComponent<RectTransform>() : null;
                    RectTransform fRt = fBar != null ? fBar.GetComponent<RectTransform>() : null;
                    if (hRt != null && fRt != null) {
                        // When the two elements have different parents, and the health parent is
                        // wider than the element but at most 160 px, both parents are measured
                        // instead.
                        if (hRt.parent is RectTransform && fRt.parent is RectTransform && hRt.parent != fRt.parent) {
                            RectTransform hParent = hRt.parent as RectTransform;
                            RectTransform fParent = fRt.parent as RectTransform;
                            if (hParent.rect.width > hRt.rect.width && hParent.rect.width <= 160f) {
                                hRt = hParent;
                                fRt = fParent;
                            }
                        }
                        Vector3[] corners = new Vector3[4];
                        Vector3[] fcorners = new Vector3[4];
                        hRt.GetWorldCorners(corners);
                        fRt.GetWorldCorners(fcorners);
                        Canvas canvas = fRt.GetComponentInParent<Canvas>();
                        // Screen-space overlay canvases need a null camera for WorldToScreenPoint;
                        // other modes use the canvas's world camera.
                        Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                            ? canvas.worldCamera
                            : null;
                        Vector2 hpMin = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
                        Vector2 hpMax = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
                        Vector2 fullMin = RectTransformUtility.WorldToScreenPoint(cam, fcorners[0]);
                        Vector2 fullMax = RectTransformUtility.WorldToScreenPoint(cam, fcorners[2]);
                        float w = Mathf.Abs(fullMax.x - fullMin.x);
                        float h = Mathf.Abs(fullMax.y - fullMin.y);
                        // Measured sizes outside 24..180 px are rejected and the defaults stay.
                        if (w >= 24f && w <= 180f && h >= 24f && h <= 180f) {
                            circleSize = w;
                            circleH = h;
                            float dx = fullMin.x - hpMin.x;
                            // Minimum spacing: if circles are 60 px wide and measured dx is 40
                            // (below 51), dx becomes 72 and lungs sit 72 px right of fullness.
                            if (dx < circleSize * 0.85f) dx = circleSize + 12f;
                            hpX = hpMin.x;
                            fullX = fullMin.x;
                            lungsX = fullMin.x + dx;
                            // Screen points are bottom-up, while GUI rects are top-down, so the
                            // top edge is converted with the screen height.
                            uiY = sh - Mathf.Max(fullMin.y, fullMax.y);
                        }
                    }
                }
            } catch {}
            // When low5s is set, lpulse swings ±2.5 px at 15 rad/s. The lungs rect grows by lpulse
            // and shifts by half of it to stay centred; negative values shrink it.
            float lpulse = low5s ? Mathf.Sin(Time.time * 15f) * 2.5f : 0f;
            hpRect = new Rect(hpX, uiY, circleSize, circleH);
            fullRect = new Rect(fullX, uiY, circleSize, circleH);
            lungRect = new Rect(lungsX - lpulse * 0.5f, uiY - lpulse * 0.5f, circleSize + lpulse, circleH + lpulse);
        }

        /// <summary>
        /// Returns only the lungs rect from GetVitalsCircleRects, passing the pulse flag through.
        /// </summary>
        private static Rect GetScubaLungsVitalsScreenRect(bool low5s) {
            Rect _hpRect, _fullRect, lungRect;
            GetVitalsCircleRects(low5s, out _hpRect, out _fullRect, out lungRect);
            return lungRect;
        }

        /// <summary>
        /// True only with the custom hotbar active, the scuba_kit equipped and a gameplay scene
        /// loaded.
        /// </summary>
        public static bool IsWearingScubaKit() {
            return customHotbarActive
                && EquippedCustomGunId == "scuba_kit"
                && IsInGameplayScene();
        }

        /// <summary>
        /// Tier is clamped to 1..4, giving a base of 45, 60, 75 or 90. Tier 3 with a delta of 0.2
        /// gives 75 × 1.2 = 90; a delta of -0.8 hits the 0.5 floor, giving 37.5.
        /// </summary>
        public static float GetScubaMaxOxygen() {
            int tier = Mathf.Clamp(GetGunTier("scuba_kit"), 1, 4);
            float baseOxygen = 45f + ((tier - 1) * 15f);
            return baseOxygen * Mathf.Max(0.5f, 1f + TotalScubaOxygenDelta);
        }

        /// <summary>
        /// Returns true as soon as the movement component's _isHeadUnderwater is set. Otherwise it
        /// compares the camera and body positions against the water height, which storm flooding
        /// can raise, and against WaterManager's own checks. Any exception outside the inner
        /// catches yields false.
        /// </summary>
        private static bool IsPlayerCameraUnderwater() {
            try {
                Player p = Player.LocalPlayer;
                if (p != null && p.Movement != null) {
                    FieldInfo fIsUw = typeof(PlayerMovement).GetField("_isHeadUnderwater", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (fIsUw != null && (fIsUw.GetValue(p.Movement) is bool) && (bool)fIsUw.GetValue(p.Movement)) return true;
                }
                Vector3 truePos = GetTruePlayerWorldPos();
                Camera cam = GetPlayerCamera();
                // A camera near the world origin is treated as not yet placed, and a point 1.45
                // above the player stands in for it.
                Vector3 camPos = (cam != null && cam.transform.position.sqrMagnitude > 1f) ? cam.transform.position : (truePos + Vector3.up * 1.45f);
                float waterH = 0f;
                try { waterH = WaterManager.GetWaterHeight(camPos); } catch {}
                // During a storm flood or its restore phase, the water height is raised to at
                // least stormOrigWaterLevel + 3.4 × stormRestoreLerp; a lerp of 0.5 adds 1.7.
                if ((isStormyNightActive && stormFloodActive) || stormRestoreLerp > 0.01f)
                    waterH = Mathf.Max(waterH, stormOrigWaterLevel + 3.4f * stormRestoreLerp);
                bool under = false;
                try { under = WaterManager.IsUnderWater(camPos) || WaterManager.IsUnderWater(truePos + Vector3.up * 0.4f); } catch {}
                return under || camPos.y < waterH + 0.05f || truePos.y + 0.45f < waterH;
            } catch {}
            return false;
        }

        /// <summary>
        /// Deals hazard damage to the local player unless there is no player, respawn protection is
        /// running, developer infinite vitals applies, or a power ring absorbs the hit. The death
        /// cause label depends on baseDmg reaching 40. allowUnderwaterHazardDamage is held up only
        /// for the duration of the damage call and always reset in finally.
        /// </summary>
        private static void ApplyUnderwaterHazardDamageToLocalPlayer(int baseDmg, Vector3 hitPos, Vector3 pushDir) {
            try {
                Player p = Player.LocalPlayer;
                if (p == null || p.Vitals == null || respawnProtectionTimer > 0f) return;
                if (debugInfiniteVitals && IsDeveloperAccount()) return;
                if (TryInterceptDamageWithPowerRings(p.transform.position)) return;

                allowUnderwaterHazardDamage = true;
                SetPendingDeathCause(baseDmg >= 40 ? "Naval Mine" : "Sea Leviathan", "Leviathan's Nest");
                try {
                    // A client without host authority scales damage locally and sends it through
                    // the server. Base 40 with a delta of -0.25 sends 30. The host path passes
                    // baseDmg unscaled to TakeDamage after zeroing the invulnerability timer by
                    // reflection.
                    if (IsMultiplayerClientOnly()) {
                        float mult = Mathf.Abs(TotalDamageTakenDelta) > 0.001f
                            ? Mathf.Max(0.15f, 1f + TotalDamageTakenDelta)
                            : 1f;
                        int dmg = Mathf.Max(1, Mathf.RoundToInt(baseDmg * mult));
                        if (Server.Instance != null) {
                            Server.Instance.HitPlayer(p, dmg, pushDir * 6f, hitPos, (byte)0, null);
                        }
                    } else {
                        try {
                            FieldInfo fInv = typeof(PlayerVitals).GetField("_invulnerableUntil", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                            if (fInv != null) fInv.SetValue(p.Vitals, 0f);
                        } catch {}
                        p.Vitals.TakeDamage(baseDmg, hitPos, pushDir, true);
                    }
                    // Records the post-hit health as scubaLastSafeHp, read through the reflection
                    // helper with Health as its fallback value.
                    if (f_health != null) {
                        scubaLastSafeHp = RoguelikePlugin.Refl.GetInt(p.Vitals, f_health, p.Vitals.Health);
                    }
                } finally {
                    allowUnderwaterHazardDamage = false;
                }
            } catch {}
        }

        /// <summary>
        /// Damage prefix: returning true lets the original damage run with the possibly modified
        /// amount, and false cancels it. Lightning instakill damage and damage to vitals other than
        /// the local player's pass through untouched. Scuba blocks damage only while oxygen remains
        /// and the player is underwater, unless the hazard flag is raised.
        /// </summary>
        public static bool BlockWaterDamageWhenScubaActive(PlayerVitals __instance, ref int amount) {
            if (allowLightningInstakillDamage) return true;
            try {
                Player localP = Player.LocalPlayer;
                if (localP != null && __instance != null && __instance != localP.Vitals) return true;
            } catch {}
            if (debugInfiniteVitals && IsDeveloperAccount()) return false;
            if (respawnProtectionTimer > 0f) return false;
            if (!allowUnderwaterHazardDamage && IsWearingScubaKit() && scubaOxygen > 0f && (scubaIsUnderwater || IsPlayerCameraUnderwater())) return false;
            if (amount > 0) InferVanillaDeathCauseIfStale();
            // Amounts of 50000 or more skip both scaling and thorns. Amount 20 with a delta of
            // -0.3 becomes 14; a delta of -2 hits the 0.15 floor and gives 3; the result is never
            // below 1.
            if (Mathf.Abs(TotalDamageTakenDelta) > 0.001f && amount > 0 && amount < 50000) {
                float mult = Mathf.Max(0.15f, 1f + TotalDamageTakenDelta);
                amount = Mathf.Max(1, Mathf.RoundToInt(amount * mult));
                // The deflect particles play only when the reduction is at least 20%.
                if (TotalDamageTakenDelta <= -0.2f) {
                    Player playerInstance = Player.LocalPlayer;
                    if (playerInstance != null) {
                        Vector3 fxPos = playerInstance.transform.position + Vector3.up * 1.0f;
                        for (int i = 0; i < 5; i++) {
                            Spawn3DFxPart(PrimitiveType.Cube, fxPos, UnityEngine.Random.rotation, new Vector3(0.06f, 0.06f, 0.22f), new Color(0.55f, 0.85f, 1.0f), 0.28f, UnityEngine.Random.onUnitSphere * 6f + Vector3.up * 2f, true);
                        }
                    }
                }
            }
            // Thorns uses the already scaled amount. Each living creature within 6.5 units takes
            // max(10, amount × 0.6 × card multiplier) once; amount 30 with a multiplier of 1 deals
            // 18. The HashSet stops a creature with several colliders from being hit more than
            // once.
            if (HasThornsShell && amount > 0 && amount < 50000) {
                try {
                    Player plr = Player.LocalPlayer;
                    if (plr != null) {
                        Vector3 pPos = plr.transform.position + Vector3.up * 0.9f;
                        SpawnShockwaveRing3D(pPos, new Color(0.75f, 0.22f, 0.95f, 0.8f), 3.2f, 0.3f);
                        for (int i = 0; i < 10; i++) {
                            float angle = i * (Mathf.PI * 2f / 10f);
                            Vector3 outDir = new Vector3(Mathf.Cos(angle), UnityEngine.Random.Range(0.05f, 0.35f), Mathf.Sin(angle)).normalized;
                            Spawn3DFxPart(PrimitiveType.Cube, pPos + outDir * 0.3f, Quaternion.LookRotation(outDir), new Vector3(0.06f, 0.06f, 0.38f), new Color(0.78f, 0.22f, 0.96f), 0.35f, outDir * 14f, false);
                        }
                        int spikeBonusDmg = Mathf.Max(10, Mathf.RoundToInt(amount * 0.6f * GetCardEffectMult("thorn_shell")));
                        Collider[] hitsInRadius = Physics.OverlapSphere(plr.transform.position, 6.5f);
                        HashSet<Creature> spikedEnemies = new HashSet<Creature>();
                        suppressRecursiveSpecialHit = true;
                        try {
                            for (int j = 0; j < hitsInRadius.Length; j++) {
                                Creature mob = hitsInRadius[j] != null ? hitsInRadius[j].GetComponentInParent<Creature>() : null;
                                if (mob != null && !mob.IsDead && !spikedEnemies.Contains(mob)) {
                                    spikedEnemies.Add(mob);
                                    Vector3 outwardDir = (mob.transform.position - plr.transform.position).normalized;
                                    UrchinThornsBonusDmgTotal += spikeBonusDmg;
                                    mob.LocalHit(hitsInRadius[j].transform, mob.transform.position, outwardDir, plr, spikeBonusDmg, false, outwardDir * 7.0f, false, false, false);
                                }
                            }
                        } finally {
                            suppressRecursiveSpecialHit = false;
                        }
                    }
                } catch {}
            }
            return true;
        }

        /// <summary>
        /// Observer-hit prefix: if a held power ring absorbs the hit, damage is zeroed and the
        /// original is skipped; otherwise the same filter as the water-damage prefix applies.
        /// </summary>
        public static bool BlockObserverHitWhenProtected(PlayerVitals __instance, ref int damage) {
            if (damage > 0 && HasPowerRings && heldPowerRingsCount > 0 && Player.LocalPlayer != null && __instance == Player.LocalPlayer.Vitals) {
                if (TryInterceptDamageWithPowerRings(Player.LocalPlayer.transform.position)) {
                    damage = 0;
                    return false;
                }
            }
            return BlockWaterDamageWhenScubaActive(__instance, ref damage);
        }

        /// <summary>
        /// Always lets the original method run. While protected, it resets the underwater and
        /// last-damage timestamps to the current time, so any elapsed-time checks on those fields
        /// restart each frame.
        /// </summary>
        public static bool BlockPlayerMovementWaterDamagePrefix(PlayerMovement __instance) {
            try {
                Player localP = Player.LocalPlayer;
                if (localP == null || __instance != localP.Movement) return true;
                if ((debugInfiniteVitals && IsDeveloperAccount())
                    || respawnProtectionTimer > 0f
                    || (IsWearingScubaKit() && scubaOxygen > 0f)) {
                    BindingFlags bfInst = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
                    FieldInfo fTimeUnder = typeof(PlayerMovement).GetField("_timeWentUnderWater", bfInst);
                    FieldInfo fTimeLast = typeof(PlayerMovement).GetField("_timeOfLastDamage", bfInst);
                    if (fTimeUnder != null) fTimeUnder.SetValue(__instance, Time.time);
                    if (fTimeLast != null) fTimeLast.SetValue(__instance, Time.time);
                }
            } catch {}
            return true;
        }

        /// <summary>
        /// Raises the local player's camera after its position is set by CamHeight ×
        /// (steelHeartVisualScale - 1) minus the thump, with the height clamped to 0.6..2.2. Height
        /// 1.6 with scale 1.25 lifts it 0.4. Nothing happens when the scale is about 1 and no thump
        /// is active.
        /// </summary>
        public static void PlayerCameraSetCamPosRotPostfix(PlayerCamera __instance) {
            if (__instance == null || __instance.CamTransform == null) return;
            Player p = Player.LocalPlayer;
            if (p == null || __instance != p.Camera) return;
            if (steelHeartVisualScale <= 1.001f && steelHeartCamThump <= 0.001f) return;
            float h = Mathf.Clamp(__instance.CamHeight, 0.6f, 2.2f);
            float dy = h * (steelHeartVisualScale - 1f) - steelHeartCamThump;
            __instance.CamTransform.position += Vector3.up * dy;
        }
    }
}

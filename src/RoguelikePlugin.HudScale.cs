/*
 * Draws orange screen-space dots during OnGUI over nearby uncarried rupee chests and meteor
 * pickups, styled like CloseItemsUI's own dots. It also gives a HUD scale factor against a
 * 1920x1080 reference, and the UI width and height in those scaled units. The dot routine reads
 * CloseItemsUI's private fields by reflection. It caches the FieldInfo handles and the found
 * CloseItemsUI instance in static fields, so each lookup repeats only while its result is still
 * null.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using FishNet.Connection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        private static FieldInfo f_closeItemsDotsEnabled;
        private static FieldInfo f_closeItemsDotPrefab;
        private static CloseItemsUI cachedCloseItemsUI;

        // OnGUI: draw orange dots at each nearby rupee chest + meteor pickup that is not carried,
        // sized like the dots CloseItemsUI uses and hidden when its dots are turned off.
        private static void DrawCustomItemOrangeDots()
        {
            try
            {
                // OnGUI runs for several event types per frame, so drawing only on Repaint avoids
                // repeating the scene searches for layout and input events.
                if (UnityEngine.Event.current.type != EventType.Repaint) return;
                if (IsTopMenuOpen || IsBuffsOverlayOpen || IsVendingOpen || IsDebugMenuOpen) return;
                // These defaults stay in use when CloseItemsUI or its prefab can't be read.
                float dotPx = 5f;
                Color dotCol = new Color(1f, 0.55f, 0.12f, 0.95f);
                if (cachedCloseItemsUI == null) cachedCloseItemsUI = UnityEngine.Object.FindObjectOfType<CloseItemsUI>();
                if (cachedCloseItemsUI != null)
                {
                    BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    if (f_closeItemsDotsEnabled == null) f_closeItemsDotsEnabled = typeof(CloseItemsUI).GetField("_dotsEnabled", bf);
                    if (f_closeItemsDotsEnabled != null)
                    {
                        object dotsOn = f_closeItemsDotsEnabled.GetValue(cachedCloseItemsUI);
                        // Only an explicit false hides the dots; a missing field or a non-bool
                        // value leaves them drawn.
                        if (dotsOn is bool b && !b) return;
                    }
                    if (f_closeItemsDotPrefab == null) f_closeItemsDotPrefab = typeof(CloseItemsUI).GetField("_dotPrefab", bf);
                    if (f_closeItemsDotPrefab != null)
                    {
                        Image prefab = f_closeItemsDotPrefab.GetValue(cachedCloseItemsUI) as Image;
                        if (prefab != null)
                        {
                            Canvas c = prefab.GetComponentInParent<Canvas>();
                            // The prefab width is in canvas units, and the canvas scaleFactor
                            // turns it into pixels. For example, 4 units at scale 1.5 gives 6 px,
                            // which is then clamped to 3.5–7.5; a factor at or below 0.01 counts
                            // as 1.
                            float scale = c != null && c.scaleFactor > 0.01f ? c.scaleFactor : 1f;
                            dotPx = Mathf.Clamp(prefab.rectTransform.sizeDelta.x * scale, 3.5f, 7.5f);
                        }
                    }
                }
                Camera cam = GetPlayerCamera();
                if (cam == null) return;
                Texture2D tex = GetCrispDotTex();
                if (tex == null) return;
                Action<Vector3> drawAt = delegate (Vector3 wp)
                {
                    // Points behind or very close to the camera (depth at most 0.2) are skipped,
                    // since they would otherwise project mirrored onto the screen.
                    if (cam.WorldToScreenPoint(wp).z <= 0.2f) return;
                    Vector3 v = cam.WorldToViewportPoint(wp);
                    if (v.x < 0.01f || v.x > 0.99f || v.y < 0.01f || v.y > 0.99f) return;
                    // GUI y grows downward while viewport y grows upward, so y is flipped;
                    // viewport y 0.25 on a 1080-high screen gives sy 810.
                    float sx = v.x * (float)Screen.width; float sy = (1f - v.y) * (float)Screen.height;
                    float r = dotPx * 0.5f;
                    GUI.color = Color.white;
                    // A black square 1 px larger on each side is drawn first as an outline, then
                    // the coloured dot on top.
                    GUI.DrawTexture(new Rect(sx - r - 1f, sy - r - 1f, dotPx + 2f, dotPx + 2f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(0f, 0f, 0f, 0.92f), 0f, 0f);
                    GUI.DrawTexture(new Rect(sx - r, sy - r, dotPx, dotPx), tex, ScaleMode.StretchToFill, true, 0f, dotCol, 0f, 0f);
                };
                foreach (PirateRupeeChest pc in UnityEngine.Object.FindObjectsOfType<PirateRupeeChest>())
                {
                    if (pc == null || !pc.gameObject.activeInHierarchy || pc.IsCarried) continue;
                    drawAt(pc.transform.position + UnityEngine.Vector3.up * 0.24f);
                }
                foreach (MeteorLootItem ml in UnityEngine.Object.FindObjectsOfType<MeteorLootItem>())
                {
                    if (ml == null || !ml.gameObject.activeInHierarchy || ml.IsCarried) continue;
                    drawAt(ml.transform.position + UnityEngine.Vector3.up * 0.22f);
                }
                GUI.color = UnityEngine.Color.white;
            }
            catch
            {
                // Resets the tint even after a failure, so later GUI drawing isn't coloured.
                GUI.color = UnityEngine.Color.white;
            }
        }

        private static float GetHudUiScale()
        {
            // The smaller ratio keeps the reference layout fitting both axes. For example,
            // 2560x1080 gives min(1.333, 1) = 1, and 800x600 gives 0.417, clamped up to 0.5.
            return Mathf.Clamp(Mathf.Min(Screen.width / 1920f, Screen.height / 1080f), 0.5f, 2f);
        }

        /// <summary>
        /// A 3840-wide screen at scale 2 yields 1920 units.
        /// </summary>
        private static float UiWidth { get { return Screen.width / GetHudUiScale(); } }
        private static float UiHeight { get { return Screen.height / GetHudUiScale(); } }
    }
}

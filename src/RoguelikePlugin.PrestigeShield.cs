/*
 * Draws a 64×64 shield icon procedurally: a dark antialiased outline, a gold rim, a violet body
 * and an optional diagonal light sweep. A single static texture is created on first use and
 * repainted in place. Later calls return that same object, so anything holding it sees each new
 * repaint. Repainting happens only when the quantized sweep phase changes.
 */
using BepInEx;
using FishNet;
using FishNet.Object;
using FishNet.Transporting;
using System.Linq;
using System.Net.Sockets;
using System.Reflection.Emit;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // -- prestige reward shield: golden trim, violet body, shiny sweep -------
        static Texture2D prestigeShieldDynamicTex;
        /// <summary>
        /// Starts at -1 so the first call can't match a real step and always paints.
        /// </summary>
        static int prestigeShieldLastShineStep = -1;

        static Texture2D GetPrestigeShieldTex(float shinePhase)
        {
            // Quantizes the phase into steps of 1/48: 0.50 and 0.51 both give 24, so the second
            // call returns the cached texture untouched.
            int shineStep = Mathf.RoundToInt(shinePhase * 48f);
            if (prestigeShieldDynamicTex != null && shineStep == prestigeShieldLastShineStep)
                return prestigeShieldDynamicTex;

            prestigeShieldLastShineStep = shineStep;
            const int S = 64;
            if (prestigeShieldDynamicTex == null)
            {
                prestigeShieldDynamicTex = new Texture2D(S, S, TextureFormat.RGBA32, false);
                prestigeShieldDynamicTex.filterMode = FilterMode.Bilinear;
                prestigeShieldDynamicTex.wrapMode = TextureWrapMode.Clamp;
            }

            // y grows upward in Unity texture rows, so the narrow point of the shape lands at the
            // bottom and the wide edge at the top.
            var p = new Color32[S * S];
            float cx = S * 0.5f;
            bool sweeping = shinePhase >= 0f && shinePhase <= 1f;
            float shineDiag = Mathf.Lerp(-1.45f, 1.85f,
                Mathf.Clamp01(shinePhase));

            for (int y = 0; y < S; y++)
            {
                // The axes are scaled unevenly (28 vertically, 24 horizontally), so the shape is
                // taller than it is wide.
                float v = (y - cx) / 28f;
                for (int x = 0; x < S; x++)
                {
                    float nx = (x - cx) / 24f;
                    float r = Mathf.Abs(nx);
                    if (v < -0.98f || v > 0.96f)
                    {
                        p[y * S + x] = new Color32(0, 0, 0, 0);
                        continue;
                    }

                    // Top boundary, bulging from 0.88 at the sides to 0.94 at the centre column.
                    float kite = 0.88f + Mathf.Sin(Mathf.Clamp01(1f - r) * Mathf.PI) * 0.06f;
                    if (v > kite + 0.08f)
                    {
                        p[y * S + x] = new Color32(0, 0, 0, 0);
                        continue;
                    }

                    // t runs from 0 at the bottom tip (v = -0.96) to 1 at the top. The half-width
                    // rises steeply to 0.92 by t = 0.58, then widens slowly to 0.96.
                    float t = Mathf.Clamp01((v + 0.96f) / (kite + 0.96f));
                    float kiteHalfW = t < 0.58f
                        ? Mathf.Pow(t / 0.58f, 0.72f) * 0.92f
                        : Mathf.Lerp(0.92f, 0.96f, (t - 0.58f) / 0.42f);
                    // Positive outside the shape, negative inside; it drives the outline, rim and
                    // interior bands.
                    float edge = Mathf.Max(r - kiteHalfW, v - kite);
                    if (edge > 0.11f)
                    {
                        p[y * S + x] = new Color32(0, 0, 0, 0);
                        continue;
                    }
                    if (edge > 0f)
                    {
                        // Alpha fades over the outer part of the 0.11 outline: edge 0.088 gives
                        // about 0.49, so roughly 125 alpha. It is fully opaque at 0.065 and below.
                        float aa = Mathf.Clamp01((0.11f - edge) / 0.045f);
                        p[y * S + x] = new Color32(22, 14, 10, (byte)Mathf.RoundToInt(aa * 255f));
                        continue;
                    }

                    Color c;
                    // gold trim
                    if (edge >= -0.17f)
                    {
                        // Brightens the rim toward the left and top.
                        float hem = Mathf.Clamp01(0.55f
                            + (-nx * 0.35f + v * 0.45f));
                        c = Color.Lerp(
                            new Color(0.84f, 0.56f, 0.08f, 1f),
                            new Color(1.00f, 0.93f, 0.44f, 1f), hem);
                    }
                    else
                    {
                        // Lights the left half 8% and dims the right half 10%. Any overshoot is
                        // clamped when the colour is packed.
                        float shade = nx < 0f ? 1.08f : 0.9f;
                        Color purpleLight = new Color(0.52f * shade, 0.2f * shade,
                            0.86f * shade, 1f);
                        Color purpleDark = new Color(0.24f * shade, 0.09f * shade,
                            0.48f * shade, 1f);
                        c = Color.Lerp(purpleDark, purpleLight, t);
                        // A thin band just inside the rim is tinted 55% toward gold.
                        if (edge >= -0.22f)
                            c = Color.Lerp(c, new Color(1f, 0.84f, 0.28f, 1f), 0.55f);
                    }

                    if (sweeping)
                    {
                        float diag = nx - v * 0.55f;
                        float d = Mathf.Abs(diag - shineDiag);
                        if (d < 0.28f)
                        {
                            // Cosine-squared falloff at 78% strength: d = 0.14 gives 0.5 × 0.78 =
                            // 0.39 blend toward near-white.
                            float band = Mathf.Cos(d / 0.28f * Mathf.PI * 0.5f);
                            band = band * band * 0.78f;
                            c = Color.Lerp(c, new Color(1f, 0.98f, 0.88f, 1f), band);
                        }
                    }

                    p[y * S + x] = new Color32(
                        (byte)Mathf.Clamp(Mathf.RoundToInt(c.r * 255), 0, 255),
                        (byte)Mathf.Clamp(Mathf.RoundToInt(c.g * 255), 0, 255),
                        (byte)Mathf.Clamp(Mathf.RoundToInt(c.b * 255), 0, 255),
                        255);
                }
            }

            prestigeShieldDynamicTex.SetPixels32(p);
            // Uploads the new pixels; without it, the repaint would not appear when the texture is
            // drawn.
            prestigeShieldDynamicTex.Apply();
            return prestigeShieldDynamicTex;
        }
    }
}

using System;
using BepInEx;
using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class ProceduralGunAudio
        {
            /// <summary>
            /// A light pistol reload in the style of the other reload clips: magazine release
            /// click, a short slide-out rattle, the new magazine seating, then the slide snapping
            /// forward. Synthesised once (0.95 s, mono, 44.1 kHz) and cached.
            /// </summary>
            public static AudioClip GetHandgunReloadClip()
            {
                if (handgunReloadClip != null) return handgunReloadClip;
                int sr = 44100;
                int len = (int)(sr * 0.95f);
                float[] d = new float[len];
                var rng = new System.Random(4217);
                float lp = 0f;
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float noise = (float)(rng.NextDouble() * 2.0 - 1.0);
                    float hp = noise - lp * 0.7f;
                    lp = noise;
                    float v = 0f;

                    // Magazine release button.
                    if (t < 0.07f)
                    {
                        v += (Mathf.Sin(Mathf.PI * 2f * 2100f * t) * 0.40f + hp * 0.55f) * Mathf.Exp(-t * 110f);
                    }
                    // Empty magazine sliding out.
                    if (t >= 0.05f && t < 0.22f)
                    {
                        float a = t - 0.05f;
                        float roll = Mathf.Sin(Mathf.Clamp01(a / 0.17f) * Mathf.PI);
                        v += (hp * 0.26f + Mathf.Sin(Mathf.PI * 2f * (780f - 240f * a) * a) * 0.16f) * roll;
                    }
                    // New magazine seating: a low thump with a click on top.
                    if (t >= 0.34f && t < 0.56f)
                    {
                        float a = t - 0.34f;
                        float seat = Mathf.Sin(Mathf.PI * 2f * (150f - 60f * Mathf.Min(1f, a * 18f)) * a) * Mathf.Exp(-a * 30f) * 0.80f;
                        float click = (Mathf.Sin(Mathf.PI * 2f * 1780f * a) * 0.42f + hp * 0.62f) * Mathf.Exp(-a * 70f);
                        v += seat + click;
                    }
                    // Slide pulled back.
                    if (t >= 0.64f && t < 0.78f)
                    {
                        float a = t - 0.64f;
                        v += (Mathf.Sin(Mathf.PI * 2f * 1240f * a) * 0.34f + hp * 0.50f) * Mathf.Exp(-a * 48f);
                    }
                    // Slide snapping forward.
                    if (t >= 0.76f)
                    {
                        float a = t - 0.76f;
                        float bump = Mathf.Sin(Mathf.PI * 2f * (190f - 80f * Mathf.Min(1f, a * 22f)) * a) * Mathf.Exp(-a * 34f) * 0.85f;
                        float snap = (Mathf.Sin(Mathf.PI * 2f * 2600f * a) * 0.42f
                            + Mathf.Sin(Mathf.PI * 2f * 1450f * a) * 0.30f
                            + hp * 0.74f) * Mathf.Exp(-a * 58f);
                        v += bump + snap;
                    }

                    d[i] = Mathf.Clamp((float)Math.Tanh(v * 1.4f), -1f, 1f);
                }
                handgunReloadClip = AudioClip.Create("Reelbound_HandgunReload_HQ", len, 1, sr, false);
                handgunReloadClip.SetData(d, 0);
                return handgunReloadClip;
            }
        }
    }
}

/*
 * Builds mono AudioClips at runtime, either by synthesizing a short tick from two decaying sine
 * tones plus seeded noise and caching it in caseTickClip, or by decoding base64 little-endian
 * 16-bit PCM with a slight gain boost.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Logging;
using FishNet;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class ProceduralGunAudio
        {
            public static AudioClip GetCaseTickClip()
            {
                // Reuses the clip built on an earlier call.
                if (caseTickClip != null) return caseTickClip;
                int sampleRate = 44100;
                // 44100 × 0.045 = 1984.5, truncated to 1984 samples.
                int samples = (int)(sampleRate * 0.045f);
                float[] data = new float[samples];
                // A fixed seed makes the noise burst identical every time.
                System.Random rng = new System.Random(3131);
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float metal = Mathf.Sin(Mathf.PI * 2f * 1680f * t) * Mathf.Exp(-t * 140f) * 0.65f;
                    float body = Mathf.Sin(Mathf.PI * 2f * 620f * t) * Mathf.Exp(-t * 95f) * 0.45f;
                    float click = ((float)(rng.NextDouble() * 2.0 - 1.0)) * Mathf.Exp(-t * 180f) * 0.35f;
                    // Peak amplitudes sum to 0.65 + 0.45 + 0.35 = 1.45, so the mix can exceed full
                    // scale.
                    data[i] = Mathf.Clamp(metal + body + click, -1f, 1f);
                }
                caseTickClip = AudioClip.Create("Reelbound_CaseTick", samples, 1, sampleRate, false);
                caseTickClip.SetData(data, 0);
                return caseTickClip;
            }

            private static AudioClip DecodePcm16Mono(string name, string b64, int sampleRate)
            {
                // Malformed base64 throws and falls to the catch, which returns null.
                try
                {
                    byte[] bytes = Convert.FromBase64String(b64);
                    // An odd trailing byte is dropped, and empty or one-byte input returns null.
                    int samples = bytes.Length / 2;
                    if (samples <= 0) return null;
                    float[] data = new float[samples];
                    for (int i = 0; i < samples; i++)
                    {
                        // Low byte comes first, and the short cast makes 0xFF 0xFF read as -1.
                        short s = (short)(bytes[i * 2] | (bytes[i * 2 + 1] << 8));
                        // The 1.15 gain pushes any |s| above about 28494 into clipping.
                        data[i] = Mathf.Clamp((s / 32768f) * 1.15f, -1f, 1f);
                    }
                    AudioClip clip = AudioClip.Create(name, samples, 1, sampleRate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                catch { return null; }
            }
        }
    }
}

/*
 * Builds mono Unity AudioClips for weapon and tool sounds, either by synthesizing samples from
 * sine partials, filtered noise and exponential envelopes, or by decoding raw PCM embedded as
 * manifest resources in the plugin assembly. Most getters first return a static cached clip if one
 * is set. Otherwise they fill a float buffer one sample at a time, wrap it with AudioClip.Create
 * and SetData, store it and return it, so that work happens once per clip. The resource-backed
 * getters try the embedded data first and synthesize a fallback when the resource is missing, too
 * short, or throws. LoadEmbeddedPcmClip holds that decode and returns null so the caller can
 * decide what to do.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.UI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        #region Procedural retro foley

        /// <summary>
        /// Weapon and tool foley: synthesized clips or embedded PCM resources,
        /// each built once and cached.
        /// </summary>
        public static partial class ProceduralGunAudio
        {
            /// <summary>
            /// Synthesizes a 1.85 s thunder clip at 44.1 kHz from two parts: a bright noise crack
            /// in the first 140 ms and a low-passed rumble that decays slowly and wobbles in level.
            /// The sum is soft-clipped through tanh.
            /// </summary>
            public static AudioClip GetThunderClip()
            {
                if (thunderClip != null) return thunderClip;
                int sr = 44100;
                // Length in samples, about 81585 (44100 × 1.85).
                int len = (int)(sr * 1.85f);
                float[] d = new float[len];
                // A fixed seed makes the noise, and so the clip, identical on every run.
                var rng = new System.Random(4040);
                float lp = 0f;
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float noise = (float)(rng.NextDouble() * 2.0 - 1.0);
                    // One-pole low-pass: each step keeps 94% of the previous output and adds 6% of
                    // the new noise, so only the slow rumble content remains.
                    lp = lp * 0.94f + noise * 0.06f;
                    // Raw, unfiltered noise used only in the first 140 ms; by t = 0.1 its envelope
                    // exp(-2.6) is already about 0.074.
                    float crack = t < 0.14f
                        ? noise * Mathf.Exp(-t * 26f) * 0.85f
                        : 0f;
                    // The rumble decays as exp(-1.6 t), reaching about 0.05 at 1.85 s. The sine
                    // term swings its gain between 0.9 and 1.9.
                    float roll = lp * Mathf.Exp(-t * 1.6f) * (1.4f + 0.5f * Mathf.Sin(t * 9.0f));
                    // The 1.6× gain followed by tanh rounds off loud peaks instead of
                    // hard-clipping them; the clamp keeps every sample in [-1, 1].
                    d[i] = Mathf.Clamp((float)Math.Tanh((crack + roll) * 1.6f), -1f, 1f);
                }
                // Mono, non-streamed clip whose length is given in samples. Storing it in the
                // cache field lets later calls skip the loop.
                thunderClip = AudioClip.Create("Reelbound_Thunder", len, 1, sr, false);
                thunderClip.SetData(d, 0);
                return thunderClip;
            }

            /// <summary>
            /// Synthesizes a 1.32 s reload at 44.1 kHz as a chain of timed, partly overlapping
            /// segments. Each segment adds its own sine-and-noise mix into v, and the total is
            /// saturated at the end.
            /// </summary>
            public static AudioClip GetMinigunReloadClip()
            {
                if (minigunReloadClip != null) return minigunReloadClip;
                int sr = 44100;
                int len = (int)(sr * 1.32f);
                float[] d = new float[len];
                var rng = new System.Random(818);
                float lp = 0f;
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float noise = (float)(rng.NextDouble() * 2.0 - 1.0);
                    // hp subtracts 0.78 of the previous raw noise sample from the current one, a
                    // first difference that tilts the noise toward high frequencies. lp only holds
                    // the last raw sample here.
                    float hp = noise - lp * 0.78f;
                    lp = noise;

                    float v = 0f;
                    // Charging handle snap (0–160ms)
                    if (t < 0.16f)
                    {
                        float env = Mathf.Exp(-t * 42f);
                        v += (Mathf.Sin(Mathf.PI * 2f * (880f) * t) * 0.45f + Mathf.Sin(Mathf.PI * 2f * 240f * t) * 0.45f + hp * 0.55f) * env;
                    }
                    // Belt rack / link drag (160–440ms)
                    if (t >= 0.16f && t < 0.44f)
                    {
                        // a is the time since this segment began; the first term's pitch falls
                        // from 145 Hz as a grows.
                        float a = t - 0.16f;
                        v += (Mathf.Sin(Mathf.PI * 2f * (145f - 45f * a) * a) * 0.6f + hp * 0.35f) * Mathf.Exp(-a * 16f);
                    }
                    // Barrel seating seizure (500–780ms)
                    if (t >= 0.50f && t < 0.78f)
                    {
                        float a = t - 0.50f;
                        // Pitch drops from 95 Hz to 55 Hz over the first 1/12 s (about 83 ms) of
                        // the segment, then holds at 55 Hz.
                        float mech = Mathf.Sin(Mathf.PI * 2f * (95f - 40f * Mathf.Min(1f, a * 12f)) * a) * Mathf.Exp(-a * 20f) * 0.95f;
                        // The bright tone and the high-passed noise share a fast exp(-55a) decay,
                        // so both are almost gone within 50 ms.
                        float snap = Mathf.Sin(Mathf.PI * 2f * 1420f * a) * Mathf.Exp(-a * 55f) * 0.45f + hp * 0.7f * Mathf.Exp(-a * 55f);
                        v += mech + snap;
                    }
                    // Lock-closed chatter ×6 (780–1040ms)
                    if (t >= 0.78f && t < 1.04f)
                    {
                        float a = t - 0.78f;
                        // Mathf.Repeat restarts the click envelope every 42 ms. The 260 ms window
                        // holds six full periods plus a sliver; for example, a = 0.05 gives click
                        // = 0.008.
                        float click = Mathf.Repeat(a, 0.042f);
                        v += (Mathf.Sin(Mathf.PI * 2f * 2100f * click) * 0.35f + hp * 0.55f) * Mathf.Exp(-click * 120f) * 0.65f;
                    }
                    // Ready tone sweep (1020ms onward)
                    if (t >= 1.02f)
                    {
                        float a = t - 1.02f;
                        float step = 0.29f;
                        // Pitch rises from 110 Hz to 330 Hz at a = 0.14 and falls back to 110 Hz
                        // at a = 0.28. The clamp keeps it at 110 Hz after that.
                        float f = 110f + 220f * Mathf.Sin(Mathf.Clamp01(a / 0.28f) * Mathf.PI);
                        // A half-sine gate over 0.29 s opens and closes the tone. Past that point
                        // Clamp01 pins it at sin(π) ≈ 0, and the clip ends at 1.32 s, just after.
                        float gate = Mathf.Sin(Mathf.Clamp01(a / step) * Mathf.PI);
                        v += (Mathf.Sin(Mathf.PI * 2f * f * a) * 0.38f
                            + Mathf.Sin(Mathf.PI * 2f * f * 2f * a) * 0.18f
                            + hp * 0.14f) * gate;
                    }
                    // Gain of 1.35 into tanh softly limits overlapping segments whose sum would
                    // otherwise pass ±1.
                    d[i] = Mathf.Clamp((float)Math.Tanh(v * 1.35f), -1f, 1f);
                }
                minigunReloadClip = AudioClip.Create("Reelbound_MinigunReload_HQ", len, 1, sr, false);
                minigunReloadClip.SetData(d, 0);
                return minigunReloadClip;
            }

            /// <summary>
            /// Synthesizes a 1.15 s pistol reload at 44.1 kHz from five timed segments: an eject
            /// click, a tumbling rattle, a seating thud with a click, a second bright transient,
            /// and a slide-release bump with a snap.
            /// </summary>
            public static AudioClip GetDeagleReloadClip()
            {
                if (deagleReloadClip != null) return deagleReloadClip;
                int sr = 44100;
                int len = (int)(sr * 1.15f);
                float[] d = new float[len];
                var rng = new System.Random(919);
                float lp = 0f;
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float noise = (float)(rng.NextDouble() * 2.0 - 1.0);
                    // Same first-difference high-pass as the other reloads, with 0.75 of the
                    // previous raw sample removed.
                    float hp = noise - lp * 0.75f;
                    lp = noise;
                    float v = 0f;

                    // Mag eject: button clack + plastic tumble + clatter
                    if (t < 0.09f)
                    {
                        float env = Mathf.Exp(-t * 95f);
                        v += (Mathf.Sin(Mathf.PI * 2f * 1850f * t) * 0.45f + hp * 0.65f) * env;
                    }
                    // This window starts 20 ms before the eject click ends, so the two overlap.
                    if (t >= 0.07f && t < 0.30f)
                    {
                        float a = t - 0.07f;
                        // Half-sine window over 0.22 s: it peaks at 1 when a = 0.11 and returns to
                        // about 0 at a = 0.22. The last 10 ms of the segment stay near zero
                        // because Clamp01 holds the argument at 1.
                        float roll = Mathf.Sin(Mathf.Clamp01(a / 0.22f) * Mathf.PI);
                        v += (hp * 0.34f + Mathf.Sin(Mathf.PI * 2f * (620f - 180f * a) * a) * 0.22f) * roll;
                    }

                    // Fresh mag seat: lighter two-part shove with less body
                    if (t >= 0.38f && t < 0.66f)
                    {
                        float a = t - 0.38f;
                        // Pitch slides from 125 Hz to 70 Hz over the first 1/16 s (62.5 ms), then
                        // holds.
                        float seat = Mathf.Sin(Mathf.PI * 2f * (125f - 55f * Mathf.Min(1f, a * 16f)) * a) * Mathf.Exp(-a * 26f) * 0.92f;
                        // The click is built at full level here and only decayed by exp(-65a) when
                        // it is added on the next line.
                        float click = Mathf.Sin(Mathf.PI * 2f * 1620f * a) * 0.48f + hp * 0.72f;
                        v += seat + click * Mathf.Exp(-a * 65f);
                    }
                    // A short second transient mixing two tones and noise, decaying as exp(-34a).
                    if (t >= 0.72f && t < 0.90f)
                    {
                        float a = t - 0.72f;
                        v += (Mathf.Sin(Mathf.PI * 2f * 1120f * a) * 0.42f
                            + Mathf.Sin(Mathf.PI * 2f * 290f * a) * 0.35f
                            + hp * 0.68f) * Mathf.Exp(-a * 34f);
                    }

                    // Slide release: heavier yank, longer follow-through
                    if (t >= 0.89f)
                    {
                        // Starts at 0.89 s, overlapping the previous segment's last 10 ms, and
                        // runs to the end of the clip.
                        float a = t - 0.89f;
                        // Pitch falls from 170 Hz to 85 Hz within the first 50 ms.
                        float bump = Mathf.Sin(Mathf.PI * 2f * (170f - 85f * Mathf.Min(1f, a * 20f)) * a) * Mathf.Exp(-a * 30f) * 0.95f;
                        float snap = (Mathf.Sin(Mathf.PI * 2f * 2450f * a) * 0.46f
                            + Mathf.Sin(Mathf.PI * 2f * 1380f * a) * 0.36f
                            + hp * 0.82f) * Mathf.Exp(-a * 52f);
                        v += bump + snap;
                    }

                    d[i] = Mathf.Clamp((float)Math.Tanh(v * 1.4f), -1f, 1f);
                }
                deagleReloadClip = AudioClip.Create("Reelbound_DeagleReload_HQ", len, 1, sr, false);
                deagleReloadClip.SetData(d, 0);
                return deagleReloadClip;
            }

            /// <summary>
            /// Synthesizes a 1.28 s launcher reload at 44.1 kHz: a low tone with noise, a long
            /// pitched drag, a closing thud with a click, and a short bright tail.
            /// </summary>
            public static AudioClip GetRpgReloadClip()
            {
                if (rpgReloadClip != null) return rpgReloadClip;
                int sr = 44100;
                int len = (int)(sr * 1.28f);
                float[] d = new float[len];
                var rng = new System.Random(747);
                float lp = 0f;
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float noise = (float)(rng.NextDouble() * 2.0 - 1.0);
                    // First-difference high-pass noise with 0.7 of the previous raw sample
                    // removed.
                    float hp = noise - lp * 0.7f;
                    lp = noise;
                    float v = 0f;

                    // Breech latch hiss → pressurized sleeve vent
                    if (t < 0.25f)
                        v += (Mathf.Sin(Mathf.PI * 2f * 190f * t) * 0.5f + hp * 0.35f) * Mathf.Exp(-t * 22f);

                    // Loader drag (main audible reload work)
                    if (t >= 0.26f && t < 0.84f)
                    {
                        float a = t - 0.26f;
                        // Half-sine swell across the whole 0.56 s drag.
                        float scuff = Mathf.Sin(Mathf.Clamp01(a / 0.56f) * Mathf.PI);
                        // For example, at a = 0.28 (mid-drag) scuff is 1 and drag is 240 Hz. The
                        // second partial at 2.02× drag sits slightly off an exact octave.
                        float drag = 310f - 140f * Mathf.Clamp01(a / 0.56f);
                        v += (Mathf.Sin(Mathf.PI * 2f * drag * a) * 0.46f
                            + Mathf.Sin(Mathf.PI * 2f * drag * 2.02f * a) * 0.18f
                            + hp * 0.30f) * scuff;
                    }

                    // Closing thunk
                    if (t >= 0.82f && t < 1.08f)
                    {
                        // Begins 20 ms before the drag ends, so the two overlap.
                        float a = t - 0.82f;
                        // Pitch drops from 110 Hz to 70 Hz over the first 1/14 s (about 71 ms).
                        float tunk = Mathf.Sin(Mathf.PI * 2f * (110f - 40f * Mathf.Min(1f, a * 14f)) * a) * Mathf.Exp(-a * 22f) * 0.9f;
                        float click = (Mathf.Sin(Mathf.PI * 2f * 980f * a) * 0.45f + hp * 0.65f) * Mathf.Exp(-a * 48f);
                        v += tunk + click;
                    }

                    // Gas-tube restabilize hiss tail
                    if (t >= 1.06f)
                    {
                        // Tail from 1.06 s to the end, decaying as exp(-75a), so it is nearly
                        // silent after about 40 ms.
                        float a = t - 1.06f;
                        v += (Mathf.Sin(Mathf.PI * 2f * 1760f * a) * 0.5f + hp * 0.65f) * Mathf.Exp(-a * 75f);
                    }

                    d[i] = Mathf.Clamp((float)Math.Tanh(v * 1.35f), -1f, 1f);
                }
                rpgReloadClip = AudioClip.Create("Reelbound_RpgReload_HQ", len, 1, sr, false);
                rpgReloadClip.SetData(d, 0);
                return rpgReloadClip;
            }

            /// <summary>Hilt ignition — swept hum + noise sizzle.</summary>
            public static AudioClip GetEnergySwordIgniteClip()
            {
                // Builds a 0.48 s clip at 22.05 kHz: a pitch-swept hum plus decaying noise, shaped
                // by one attack-and-decay envelope.
                if (energySwordIgniteClip != null) return energySwordIgniteClip;
                int sr = 22050;
                int len = (int)(sr * 0.48f);
                float[] d = new float[len];
                var rng = new System.Random(11701);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    // A fresh noise draw for each sample, fading as exp(-6.5 t).
                    float sizzle = ((float)(rng.NextDouble() * 2.0 - 1.0)) * Mathf.Exp(-t * 6.5f) * 0.42f;
                    // Quarter-sine rise over 100 ms multiplied by exp(-4.2 t). For example, at t =
                    // 0.05 this is sin(π/4) × exp(-0.21), about 0.57.
                    float env = Mathf.Sin(Mathf.Min(1f, t / 0.10f) * Mathf.PI * 0.5f) * Mathf.Exp(-t * 4.2f);
                    // The main partial starts at 545 Hz and falls toward 125 Hz; a steady 250 Hz
                    // partial sits under it.
                    float hum = Mathf.Sin(Mathf.PI * 2f * (125f + 420f * Mathf.Exp(-t * 9f)) * t) * 0.5f + Mathf.Sin(Mathf.PI * 2f * 250f * t) * 0.25f;
                    // No tanh here; only the clamp limits the 1.1× gain.
                    d[i] = Mathf.Clamp((hum + sizzle) * env * 1.1f, -1f, 1f);
                }
                energySwordIgniteClip = AudioClip.Create("RB_EnergySwordIgnite", len, 1, sr, false);
                energySwordIgniteClip.SetData(d, 0);
                return energySwordIgniteClip;
            }

            /// <summary>Authored blade-slice oneshot (mono PCM). Embedded RB_EnergySwordSlash.pcm;
            /// falls back to procedural synth if the resource stream can't be opened.</summary>
            public static AudioClip GetEnergySwordSlashClip()
            {
                // Tries the embedded resource first. A missing, too-short or failing resource
                // leads to the synthesized tone further down, and either result is cached.
                if (energySwordSlashClip != null) return energySwordSlashClip;

                // Embedded authored slash asset (mono PCM s16le @ 22050 Hz).
                try
                {
                    // Resource names are matched exactly. A null stream means no resource by that
                    // name, and it is checked next.
                    using (var rs = typeof(RoguelikePlugin).Assembly.GetManifestResourceStream("RB_EnergySwordSlash.pcm"))
                    {
                        // At least 2 bytes are needed for one 16-bit sample.
                        if (rs != null && rs.Length >= 2L)
                        {
                            byte[] raw = new byte[rs.Length];
                            // Read may return fewer bytes than requested, so the loop keeps
                            // reading until the buffer is full or the stream returns 0.
                            int read = 0, n;
                            while (read < raw.Length && (n = rs.Read(raw, read, raw.Length - read)) > 0) read += n;
                            // Two bytes per sample; an odd trailing byte is dropped.
                            int n16 = read / 2;
                            var f = new float[n16];
                            for (int i = 0; i < n16; i++)
                            {
                                // Little-endian signed 16-bit: low byte first. For example, bytes
                                // 0xFF, 0x7F give 32767, and 0x00, 0x80 give -32768.
                                short s = (short)(raw[i * 2] | (raw[i * 2 + 1] << 8));
                                // Dividing by 32768 maps samples to [-1, 1); -32768 becomes
                                // exactly -1.
                                f[i] = s / 32768f;
                            }
                            // The rate is fixed at 22050 Hz and must match the encoded data, or
                            // playback speed and pitch shift.
                            energySwordSlashClip = AudioClip.Create("RB_EnergySwordSlash", n16, 1, 22050, false);
                            energySwordSlashClip.SetData(f, 0);
                            return energySwordSlashClip;
                        }
                    }
                }
                catch
                {
                    // fall through to procedural fallback
                }

                // Procedural fallback: decaying tone, 22050 Hz mono.
                int sr = 22050;
                // Fallback: a 0.44 s 360 Hz sine decaying as exp(-8 t), about 0.03 by the end.
                int len = (int)(sr * 0.44f);
                var d = new float[len];
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    d[i] = Mathf.Sin(Mathf.PI * 2f * 360f * t) * Mathf.Exp(-t * 8f) * 0.5f;
                }
                energySwordSlashClip = AudioClip.Create("RB_EnergySwordSlash", len, 1, sr, false);
                energySwordSlashClip.SetData(d, 0);
                return energySwordSlashClip;
            }

            /// <summary>Ringio Power scatter — bright two-note chime.</summary>
            public static AudioClip GetPowerRingChimeClip()
            {
                // A 0.36 s chime at 22.05 kHz that switches pitch once.
                if (powerRingChimeClip != null) return powerRingChimeClip;
                int sr = 22050;
                int len = (int)(sr * 0.36f);
                float[] d = new float[len];
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    // The tone switches frequency at 80 ms; a second partial at twice f is mixed
                    // in at lower level.
                    float f = t < 0.08f ? 1318.5f : 1760f;
                    // Shared decay: exp(-10 t) is about 0.03 at the 0.36 s end.
                    float env = Mathf.Exp(-t * 10f);
                    d[i] = Mathf.Clamp((Mathf.Sin(Mathf.PI * 2f * f * t) * 0.6f
                        + Mathf.Sin(Mathf.PI * 2f * f * 2f * t) * 0.25f) * env, -1f, 1f);
                }
                powerRingChimeClip = AudioClip.Create("RB_PowerRingChime", len, 1, sr, false);
                powerRingChimeClip.SetData(d, 0);
                return powerRingChimeClip;
            }

            /// <summary>Ringio Power scatter — soft plastic-ring tumble under the chime.</summary>
            public static AudioClip GetPowerRingScatterClip()
            {
                // A 0.55 s rattle built from a pulsing, pitch-wobbling sine over steady noise.
                if (powerRingScatterClip != null) return powerRingScatterClip;
                int sr = 22050;
                int len = (int)(sr * 0.55f);
                float[] d = new float[len];
                var rng = new System.Random(1991);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    // |sin(48 t)| peaks every π/48 s, about 65 ms, giving a train of repeated
                    // clacks.
                    float clack = Mathf.Abs(Mathf.Sin(t * 48f));
                    // Pitch swings between 500 Hz and 2300 Hz.
                    float pitch = 1400f + 900f * Mathf.Sin(t * 27f);
                    float env = Mathf.Exp(-t * 4.5f);
                    // The clack pulses gate only the sine; the noise stays at a constant 0.15, and
                    // both fade through env when written.
                    float v = Mathf.Sin(Mathf.PI * 2f * pitch * t) * clack * 0.55f
                        + ((float)(rng.NextDouble() * 2.0 - 1.0)) * 0.15f;
                    d[i] = Mathf.Clamp(v * env, -1f, 1f);
                }
                powerRingScatterClip = AudioClip.Create("RB_PowerRingScatter", len, 1, sr, false);
                powerRingScatterClip.SetData(d, 0);
                return powerRingScatterClip;
            }

            /// <summary>Authored Keyblade slash oneshot. Embedded RB_LockmasterSwing.pcm
            /// (mono PCM s16le @ 22050 Hz); falls back to procedural
            /// slash synth if the resource stream can't be opened.</summary>
            public static AudioClip GetKeybladeSlashClip()
            {
                // Same embedded-then-synth pattern as the energy sword slash, using a different
                // resource and a shorter fallback.
                if (keybladeSlashClip != null) return keybladeSlashClip;

                // Embedded authored keyblade swing, mono PCM s16le @ 22050 Hz.
                try
                {
                    // Same decode as above: at least one little-endian 16-bit sample, read until
                    // full, fixed at 22050 Hz.
                    using (var rs = typeof(RoguelikePlugin).Assembly.GetManifestResourceStream("RB_LockmasterSwing.pcm"))
                    {
                        if (rs != null && rs.Length >= 2L)
                        {
                            byte[] raw = new byte[rs.Length];
                            int read = 0, n;
                            while (read < raw.Length && (n = rs.Read(raw, read, raw.Length - read)) > 0) read += n;
                            int n16 = read / 2;
                            var f = new float[n16];
                            for (int i = 0; i < n16; i++)
                            {
                                short s = (short)(raw[i * 2] | (raw[i * 2 + 1] << 8));
                                f[i] = s / 32768f;
                            }
                            keybladeSlashClip = AudioClip.Create("RB_KeybladeSlash", n16, 1, 22050, false);
                            keybladeSlashClip.SetData(f, 0);
                            return keybladeSlashClip;
                        }
                    }
                }
                catch
                {
                    // fall through to procedural fallback
                }

                // Procedural fallback: quick keyblade swish.
                int sr = 22050;
                // Fallback: 0.28 s of rising tone plus noise under a fast exp(-11 t) decay.
                int len = (int)(sr * 0.28f);
                var d = new float[len];
                var rng = new System.Random(3582);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float env = Mathf.Exp(-t * 11f);
                    // Frequency rises linearly from 980 Hz at t = 0 to 1600 Hz at the 0.28 s end.
                    float sweep = Mathf.Sin(Mathf.PI * 2f * (980f + 620f * (t / 0.28f)) * t) * 0.42f;
                    float air = ((float)(rng.NextDouble() * 2.0 - 1.0)) * 0.4f;
                    d[i] = Mathf.Clamp((sweep + air) * env, -1f, 1f);
                }
                keybladeSlashClip = AudioClip.Create("RB_KeybladeSlash", len, 1, sr, false);
                keybladeSlashClip.SetData(d, 0);
                return keybladeSlashClip;
            }

            /// <summary>
            /// Decodes mono little-endian 16-bit PCM from a manifest resource into a new clip at
            /// the given rate. It returns null when the resource is missing, shorter than 2 bytes,
            /// or any step throws. It does not cache; callers store the result.
            /// </summary>
            static AudioClip LoadEmbeddedPcmClip(string resourceName, string clipName, int sampleRate)
            {
                try
                {
                    using (var rs = typeof(RoguelikePlugin).Assembly.GetManifestResourceStream(resourceName))
                    {
                        if (rs != null && rs.Length >= 2L)
                        {
                            byte[] raw = new byte[rs.Length];
                            int read = 0, n;
                            while (read < raw.Length && (n = rs.Read(raw, read, raw.Length - read)) > 0) read += n;
                            int n16 = read / 2;
                            var f = new float[n16];
                            for (int i = 0; i < n16; i++)
                            {
                                short s = (short)(raw[i * 2] | (raw[i * 2 + 1] << 8));
                                f[i] = s / 32768f;
                            }
                            AudioClip clip = AudioClip.Create(clipName, n16, 1, sampleRate, false);
                            clip.SetData(f, 0);
                            return clip;
                        }
                    }
                }
                catch
                {
                    // fall through to null
                }
                return null;
            }

            /// <summary>Keyblade Fire cast timbre — embedded PCM or rebuilt synth fallback.</summary>
            public static AudioClip GetKeybladeFireCastClip()
            {
                if (keybladeFireCastClip != null) return keybladeFireCastClip;
                // A null result leaves the field null, so the synth path below builds and caches
                // the fallback instead.
                keybladeFireCastClip = LoadEmbeddedPcmClip("RB_PyreOrb.pcm", "RB_KeybladeFireCast", 22050);
                if (keybladeFireCastClip != null) return keybladeFireCastClip;

                int sr = 22050;
                int len = (int)(sr * 0.34f);
                float[] d = new float[len];
                var rng = new System.Random(4911);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float whoom = Mathf.Exp(-t * 14f);
                    // Two fixed partials, the second at 0.65 level, decaying through whoom.
                    float bell = Mathf.Sin(Mathf.PI * 2f * 1046.5f * t) + Mathf.Sin(Mathf.PI * 2f * 1318.5f * t) * 0.65f;
                    float v = bell * whoom * 0.28f;
                    float noise = ((float)(rng.NextDouble() * 2.0 - 1.0));
                    noise *= 0.45f;
                    // Linear attack over 40 ms, then exp(-6.5 t) decay.
                    float env = Mathf.Min(1f, t / 0.04f) * Mathf.Exp(-t * 6.5f);
                    // Tone swept from 360 Hz down toward 140 Hz, mixed with the noise under the
                    // slower envelope.
                    v += (Mathf.Sin(Mathf.PI * 2f * (140f + 220f * Mathf.Exp(-t * 9f)) * t) * 0.55f + noise) * env * 0.55f;
                    // 1.25× into tanh softly limits the summed bell and sweep.
                    d[i] = Mathf.Clamp((float)Math.Tanh((v) * 1.25f), -1f, 1f);
                }
                keybladeFireCastClip = AudioClip.Create("RB_KeybladeFireCast", len, 1, sr, false);
                keybladeFireCastClip.SetData(d, 0);
                return keybladeFireCastClip;
            }

            /// <summary>Keyblade Ice cast timbre — embedded PCM or rebuilt synth fallback.</summary>
            public static AudioClip GetKeybladeIceCastClip()
            {
                if (keybladeIceCastClip != null) return keybladeIceCastClip;
                // A null result from the helper falls through to the synthesized shimmer, which is
                // then cached.
                keybladeIceCastClip = LoadEmbeddedPcmClip("RB_FrostOrb.pcm", "RB_KeybladeIceCast", 22050);
                if (keybladeIceCastClip != null) return keybladeIceCastClip;

                int sr = 22050;
                int len = (int)(sr * 0.36f);
                float[] d = new float[len];
                var rng = new System.Random(6277);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    // Three fixed partials with falling weights of 0.45, 0.35 and 0.2.
                    float shimmer = Mathf.Sin(Mathf.PI * 2f * 1760f * t) * 0.45f
                        + Mathf.Sin(Mathf.PI * 2f * 2637f * t) * 0.35f
                        + Mathf.Sin(Mathf.PI * 2f * 3520f * t) * 0.2f;
                    float env = Mathf.Exp(-t * 9.5f);
                    float crystal = shimmer * env * 0.4f;
                    // Noise ramps in over 25 ms, then decays as exp(-8 t).
                    float noise = ((float)(rng.NextDouble() * 2.0 - 1.0)) * Mathf.Min(1f, t / 0.025f) * Mathf.Exp(-t * 8f) * 0.32f;
                    d[i] = Mathf.Clamp((float)Math.Tanh((crystal + noise) * 1.15f), -1f, 1f);
                }
                keybladeIceCastClip = AudioClip.Create("RB_KeybladeIceCast", len, 1, sr, false);
                keybladeIceCastClip.SetData(d, 0);
                return keybladeIceCastClip;
            }

            /// <summary>Lancer switch-on — servo whine with clatter.</summary>
            public static AudioClip GetLancerShotClip()
            {
                // A 0.14 s burst of a falling motor tone and noise.
                if (lancerShotClip != null) return lancerShotClip;
                int sr = 22050;
                int len = (int)(sr * 0.14f);
                float[] d = new float[len];
                var rng = new System.Random(308);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float env = Mathf.Exp(-t * 26f);
                    // mechanical servo buzz + high-freq clatter
                    float motor = Mathf.Sin(Mathf.PI * 2f * (180f * Mathf.Exp(-t * 18f)) * t) * 0.65f;
                    // Full-band noise at constant level; it is shaped only by env on the next
                    // line.
                    float clatter = ((float)(rng.NextDouble() * 2.0 - 1.0)) * 0.6f;
                    // env is applied before tanh, so saturation is strongest at the start and
                    // fades as the clip decays; at the 0.14 s end env is about 0.026.
                    d[i] = Mathf.Clamp((float)Math.Tanh((motor + clatter) * env * 1.4f), -1f, 1f);
                }
                lancerShotClip = AudioClip.Create("RB_LancerShot", len, 1, sr, false);
                lancerShotClip.SetData(d, 0);
                return lancerShotClip;
            }

            /// <summary>Lancer sustained cut — saw-tooth chainsaw loop while RB fires.</summary>
            public static AudioClip GetLancerChainsawClip()
            {
                // A 0.22 s buzz clip whose gate starts and ends at zero.
                if (lancerChainsawClip != null) return lancerChainsawClip;
                int sr = 22050;
                int len = (int)(sr * 0.22f);
                float[] d = new float[len];
                var rng = new System.Random(6661);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    // fast sawtooth motor whine
                    float cyc = t * 115f % 1f;
                    // t × 115 % 1 ramps from 0 to 1 115 times a second; doubling and shifting
                    // turns it into a sawtooth in [-1, 1].
                    float saw = cyc * 2f - 1f;
                    float high = ((float)(rng.NextDouble() * 2.0 - 1.0)) * 0.35f;
                    // Half-sine over the whole 0.22 s, so the first and last samples are near
                    // silence.
                    float gate = Mathf.Sin(Mathf.Clamp01(t / 0.22f) * Mathf.PI);
                    d[i] = Mathf.Clamp((saw * 0.55f + high) * gate, -1f, 1f);
                }
                lancerChainsawClip = AudioClip.Create("RB_LancerChainsaw", len, 1, sr, false);
                lancerChainsawClip.SetData(d, 0);
                return lancerChainsawClip;
            }

            /// <summary>Lancer trigger-release (overheat) — noise vent with a short ding.</summary>
            public static AudioClip GetLancerOverheatClip()
            {
                // A 0.85 s clip of high-passed noise with a short low tone and a brief brighter
                // tone.
                if (lancerOverheatClip != null) return lancerOverheatClip;
                int sr = 22050;
                int len = (int)(sr * 0.85f);
                float[] d = new float[len];
                var rng = new System.Random(6669);
                float smooth = 0f;
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float noise = (float)(rng.NextDouble() * 2.0 - 1.0);
                    // One-pole low-pass of the noise.
                    smooth = smooth * 0.72f + noise * 0.28f;
                    // Noise minus its low-passed copy leaves the high band, decaying as exp(-2.8
                    // t).
                    float low = (noise - smooth) * Mathf.Exp(-t * 2.8f) * 0.85f;
                    // 190 Hz tone confined to the first 80 ms.
                    float ding = t < 0.08f
                        ? Mathf.Sin(Mathf.PI * 2f * 190f * t) * Mathf.Exp(-t * 45f) * 0.75f
                        : 0f;
                    // 1180 Hz tone from 40 ms to 260 ms, timed from its own start.
                    float haze = t >= 0.04f && t < 0.26f
                        ? Mathf.Sin(Mathf.PI * 2f * 1180f * (t - 0.04f)) * Mathf.Exp(-(t - 0.04f) * 14f) * 0.35f
                        : 0f;
                    d[i] = Mathf.Clamp(low + ding + haze, -1f, 1f);
                }
                lancerOverheatClip = AudioClip.Create("RB_LancerOverheat", len, 1, sr, false);
                lancerOverheatClip.SetData(d, 0);
                return lancerOverheatClip;
            }

            public static AudioClip GetPickaxeChopClip()
            {
                // A 0.16 s hit: a falling body tone, two bright partials and low-passed noise,
                // summed and clamped.
                if (pickaxeChopClip != null) return pickaxeChopClip;
                int sr = 22050;
                int len = (int)(sr * 0.16f);
                float[] d = new float[len];
                var rng = new System.Random(2049);
                float smooth = 0f;
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float thud = Mathf.Exp(-t * 42f);
                    // Body pitch starts at 250 Hz (185 + 65) and settles toward 65 Hz.
                    float body = Mathf.Sin(Mathf.PI * 2f * (185f * Mathf.Exp(-t * 14f) + 65f) * t) * 0.55f * thud;
                    float crack = Mathf.Exp(-t * 28f);
                    float tick = Mathf.Sin(Mathf.PI * 2f * 1680f * t) * 0.22f * crack + Mathf.Sin(Mathf.PI * 2f * 2520f * t) * 0.14f * crack;
                    float noise = (float)(rng.NextDouble() * 2.0 - 1.0);
                    // Moves 35% of the way toward each new noise sample, a low-pass that smooths
                    // the scrape.
                    smooth += (noise - smooth) * 0.35f;
                    float scrape = smooth * 0.42f * Mathf.Exp(-t * 32f);
                    d[i] = Mathf.Clamp(body + tick + scrape, -1f, 1f);
                }
                pickaxeChopClip = AudioClip.Create("RB_PickaxeChop", len, 1, sr, false);
                pickaxeChopClip.SetData(d, 0);
                return pickaxeChopClip;
            }

            /// <summary>Shiny Ore cobble-place signature — RB_CobblePlace.pcm.</summary>
            public static AudioClip GetCobblePlaceClip()
            {
                // Unlike the 16-bit getters, this resource is read as raw 32-bit floats.
                if (cobblePlaceClip != null) return cobblePlaceClip;
                try
                {
                    using (var rs = typeof(RoguelikePlugin).Assembly.GetManifestResourceStream("RB_CobblePlace.pcm"))
                    {
                        // No minimum-length check here; the n32 > 0 test below handles streams
                        // shorter than one sample.
                        if (rs != null)
                        {
                            byte[] raw = new byte[rs.Length];
                            int read = 0, n;
                            while (read < raw.Length && (n = rs.Read(raw, read, raw.Length - read)) > 0) read += n;
                            // Four bytes per sample; 1–3 trailing bytes are dropped.
                            int n32 = read / 4;
                            if (n32 > 0)
                            {
                                var f = new float[n32];
                                // BlockCopy copies the bytes unchanged into the float array, so
                                // the data is read in the machine's byte order.
                                Buffer.BlockCopy(raw, 0, f, 0, n32 * 4);
                                cobblePlaceClip = AudioClip.Create("RB_CobblePlace", n32, 1, 22050, false);
                                cobblePlaceClip.SetData(f, 0);
                                return cobblePlaceClip;
                            }
                        }
                    }
                }
                catch
                {
                    // fall through to clack fallback
                }
                // The fallback is not stored in cobblePlaceClip, so each call that reaches this
                // point opens the resource again.
                return GetReloadClackClip();
            }

            public static AudioClip GetPortalShotClip()
            {
                // A 0.28 s tone pitched downward with a partial at 1.5× its frequency.
                if (portalShotClip != null) return portalShotClip;
                int sr = 22050;
                int len = (int)(sr * 0.28f);
                float[] d = new float[len];
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    float env = Mathf.Exp(-t * 10f);
                    // Frequency falls linearly from 680 Hz at t = 0 to 240 Hz at the end.
                    float f = 680f - 440f * (t / 0.28f);
                    float v = Mathf.Sin(Mathf.PI * 2f * f * t) * 0.55f
                        + Mathf.Sin(Mathf.PI * 2f * f * 1.5f * t) * 0.25f;
                    d[i] = Mathf.Clamp(v * env, -1f, 1f);
                }
                portalShotClip = AudioClip.Create("RB_PortalShot", len, 1, sr, false);
                portalShotClip.SetData(d, 0);
                return portalShotClip;
            }

            public static AudioClip GetHookshotFireClip()
            {
                // A 0.42 s clip: a falling launch tone plus bright partials and noise chopped into
                // repeating plucks.
                if (hookshotFireClip != null) return hookshotFireClip;
                int sr = 22050;
                int len = (int)(sr * 0.42f);
                float[] d = new float[len];
                var rng = new System.Random(777);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    // Launch pitch starts at 860 Hz and falls toward 320 Hz, fading as exp(-22 t).
                    float launch = Mathf.Sin(Mathf.PI * 2f * (320f + 540f * Mathf.Exp(-t * 28f)) * t) * Mathf.Exp(-t * 22f) * 0.65f;
                    // The fractional part of 28 t resets about every 35.7 ms.
                    float wires = t * 28f % 1f;
                    // Each reset restarts a fast exp(-11) pluck envelope, while exp(-2.8 t) fades
                    // the whole train.
                    float wire = Mathf.Exp(-wires * 11f) * Mathf.Exp(-t * 2.8f);
                    // Three fixed bright partials plus noise, gated by wire when added below.
                    float strum = Mathf.Sin(Mathf.PI * 2f * 2380f * t) * 0.42f + Mathf.Sin(Mathf.PI * 2f * 3640f * t) * 0.3f
                        + Mathf.Sin(Mathf.PI * 2f * 5120f * t) * 0.18f + ((float)(rng.NextDouble() * 2.0 - 1.0)) * 0.28f;
                    d[i] = Mathf.Clamp(launch + strum * wire * 0.85f, -1f, 1f);
                }
                hookshotFireClip = AudioClip.Create("RB_HookshotFire", len, 1, sr, false);
                hookshotFireClip.SetData(d, 0);
                return hookshotFireClip;
            }

            public static AudioClip GetHookshotLatchClip()
            {
                // A 0.26 s latch: a falling low thud, a three-partial ring and a short noise
                // click, mixed at 0.95.
                if (hookshotLatchClip != null) return hookshotLatchClip;
                int sr = 22050;
                int len = (int)(sr * 0.26f);
                float[] d = new float[len];
                var rng = new System.Random(778);
                for (int i = 0; i < len; i++)
                {
                    float t = (float)i / sr;
                    // Thud pitch starts at 210 Hz (145 + 65) and settles toward 65 Hz.
                    float thunk = Mathf.Sin(Mathf.PI * 2f * (145f * Mathf.Exp(-t * 16f) + 65f) * t) * Mathf.Exp(-t * 18f) * 0.7f;
                    // Three fixed partials sharing one exp(-13 t) decay.
                    float spanner = (Mathf.Sin(Mathf.PI * 2f * 640f * t) * 0.4f + Mathf.Sin(Mathf.PI * 2f * 1380f * t) * 0.35f
                        + Mathf.Sin(Mathf.PI * 2f * 2460f * t) * 0.25f) * Mathf.Exp(-t * 13f);
                    // Noise decays as exp(-55 t), so it lasts only the first few tens of
                    // milliseconds.
                    float clack = ((float)(rng.NextDouble() * 2.0 - 1.0)) * Mathf.Exp(-t * 55f) * 0.55f;
                    d[i] = Mathf.Clamp((thunk + spanner + clack) * 0.95f, -1f, 1f);
                }
                hookshotLatchClip = AudioClip.Create("RB_HookshotLatch", len, 1, sr, false);
                hookshotLatchClip.SetData(d, 0);
                return hookshotLatchClip;
            }
        }

        #endregion
    }
}

/*
 * Builds the game's weapon, reload, jingle and cue sounds as mono AudioClips, generating each one
 * once and returning the same instance on later calls. A getter first returns its cached clip if
 * it is set. Otherwise it fills a float buffer sample by sample from sines, seeded noise and
 * exponential envelopes, keeps the values in [-1, 1], creates the clip with streaming off, fills
 * it with SetData at offset 0 and stores it. The three scimitar getters instead decode embedded
 * base64 unsigned 8-bit PCM through DecodeOsrsPcm8, and the special clip layers a synthesized
 * sweep over that decoded audio. The katana getter caches one clip per combo step in an array. The
 * getters share only their cache fields, so they can be called in any order.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AI;
using BepInEx;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class ProceduralGunAudio
        {
            // NEEDLER RELOAD: Gas canister pop + magazine slide-and-lock. (3302)
            public static AudioClip GetNeedlerReloadClip()
            {
                // The clip is synthesized on the first call only. Later calls get the same
                // AudioClip instance, so any change to its data affects every caller.
                if (needlerReloadClip != null) return needlerReloadClip;
                int sampleRate = 44100;
                float clipLength = 0.85f;
                // 44100 Hz × 0.85 s truncates to 37485 mono samples.
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                // The fixed seed 3302 makes the noise repeatable. Noise is drawn only inside the
                // two time windows below, so moving or widening a window shifts which random
                // values land in later samples.
                System.Random rnd = new System.Random(3302);

                for (int i = 0; i < totalSamples; i++)
                {
                    // t is seconds from the clip start, and every layer is timed from it rather
                    // than from i.
                    float t = (float)i / sampleRate;
                    float v = 0f;

                    // 1. Gas canister release: sharp HISS (0.08s - 0.28s)
                    if (t >= 0.08f && t < 0.28f)
                    {
                        // ht restarts time at the hiss onset so both exponentials start at full
                        // level there. At rate 45 the noise falls to about 1% by 0.1 s (e^-4.5 ≈
                        // 0.011), while the 1680 Hz tone decays more slowly at rate 28.
                        float ht = t - 0.08f;
                        v += (float)(rnd.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-ht * 45f) * 0.35f;
                        v += Mathf.Sin(2.0f * Mathf.PI * 1680.0f * ht) * Mathf.Exp(-ht * 28f) * 0.25f;
                    }

                    // 2. Magazine slide + lock: metallic clanks and latch tones. (0.45s onward)
                    if (t >= 0.45f)
                    {
                        // From 0.45 s to the clip end (0.4 s), the 1920 Hz and 2640 Hz tones and a
                        // fast noise burst all restart from ct = 0, so they strike together rather
                        // than one after another.
                        float ct = t - 0.45f;
                        // Metallic clank 1 (slide catch)
                        v += Mathf.Sin(2.0f * Mathf.PI * 1920.0f * ct) * Mathf.Exp(-ct * 14f) * 0.35f;
                        // Metallic clank 2 (lock snap)
                        v += Mathf.Sin(2.0f * Mathf.PI * 2640.0f * ct) * Mathf.Exp(-ct * 18f) * 0.28f;
                        // Latch click transient
                        v += (float)(rnd.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-ct * 55f) * 0.30f;
                    }

                    // The windows never overlap. The hiss peaks at 0.6 and the clanks at 0.93, so
                    // after the 0.85 gain the largest value is about 0.79 and the clamp only
                    // guards the range.
                    samples[i] = Mathf.Clamp(v * 0.85f, -1f, 1f);
                }

                // One channel at 44100 Hz with stream false, so the whole buffer is held in memory
                // and filled at once by SetData.
                needlerReloadClip = AudioClip.Create("NeedlerReload_Blamite", totalSamples, 1, sampleRate, false);
                needlerReloadClip.SetData(samples, 0);
                return needlerReloadClip;
            }

            /// <summary>
            /// Converts unsigned 8-bit PCM to floats as (byte − 128) / 128, so 0 → -1.0, 128 → 0.0
            /// and 255 → 0.9921875. The output length equals the byte count.
            /// Convert.FromBase64String throws FormatException on malformed text, and that reaches
            /// the caller before any clip is stored.
            /// </summary>
            private static float[] DecodeOsrsPcm8(string b64)
            {
                byte[] raw = Convert.FromBase64String(b64);
                float[] f = new float[raw.Length];
                for (int i = 0; i < raw.Length; i++)
                    f[i] = (raw[i] - 128) / 128f;
                return f;
            }

            // OSRS Scimitar Slash (2500.ogg) - 22050Hz
            public static AudioClip GetScimitarSlashClip()
            {
                // The decoded samples are used as they are at 22050 Hz, so duration is byte count
                // / 22050; for example, 11025 bytes give 0.5 s.
                if (scimitarSlashClip != null) return scimitarSlashClip;
                float[] s = DecodeOsrsPcm8(OSRS_SCIM_SLASH_B64);
                scimitarSlashClip = AudioClip.Create("OSRS_Scim_Slash_2500", s.Length, 1, 22050, false);
                scimitarSlashClip.SetData(s, 0);
                return scimitarSlashClip;
            }

            // OSRS Dragon Scimitar Sever Special (2540.ogg)
            public static AudioClip GetScimitarSpecClip()
            {
                if (scimitarSpecClip != null) return scimitarSpecClip;
                // Decodes the slash data again rather than reading the cached slash clip, and uses
                // it as the base layer under a synthetic falling tone.
                float[] sweep = DecodeOsrsPcm8(OSRS_SCIM_SLASH_B64);
                int sr = 22050;
                // Length is fixed at 0.42 s whatever the decoded slash length is. Samples past the
                // slash's end get only the tone, and slash samples beyond 0.42 s are dropped.
                int n = (int)(sr * 0.42f);
                float[] d = new float[n];
                float phase = 0f;
                for (int i = 0; i < n; i++)
                {
                    float t = (float)i / sr;
                    // The slash layer is scaled to 0.72 to leave headroom for the tone added on
                    // top.
                    float m = i < sweep.Length ? sweep[i] * 0.72f : 0f;
                    // The sweep falls linearly from 1680 Hz at t = 0 to 520 Hz at 0.28 s and then
                    // holds at 520 Hz; at 0.14 s, for example, it is 1100 Hz.
                    float freq = Mathf.Lerp(1680f, 520f, Mathf.Clamp01(t / 0.28f));
                    // Phase is accumulated per sample, so the changing frequency stays continuous.
                    // The 1.498× copy of the same phase adds a second partial just under a fifth
                    // above.
                    phase += 2f * Mathf.PI * freq / sr;
                    // The tone decays at rate 8.5, reaching about e^-3.57 ≈ 0.028 by the clip end.
                    float tone = (Mathf.Sin(phase) * 0.42f + Mathf.Sin(phase * 1.498f) * 0.28f) * Mathf.Exp(-t * 8.5f);
                    // Slash peak 0.72 plus tone peak 0.70 can pass 1, so the clamp hard-limits
                    // here.
                    d[i] = Mathf.Clamp(m + tone, -1f, 1f);
                }
                scimitarSpecClip = AudioClip.Create("OSRS_DScim_Sever_2540", n, 1, sr, false);
                scimitarSpecClip.SetData(d, 0);
                return scimitarSpecClip;
            }

            // OSRS Scimitar Impact (2501.ogg)
            public static AudioClip GetScimitarHitClip()
            {
                if (scimitarHitClip != null) return scimitarHitClip;
                // Same decode path as the slash, but from OSRS_SCIM_STAB_B64. It plays at 22050
                // Hz, and its length is set by the decoded byte count.
                float[] h = DecodeOsrsPcm8(OSRS_SCIM_STAB_B64);
                scimitarHitClip = AudioClip.Create("OSRS_Scim_Hit_2501", h.Length, 1, 22050, false);
                scimitarHitClip.SetData(h, 0);
                return scimitarHitClip;
            }

            // NEEDLER SUPERCOMBINE: Reelbound premium combine finisher.
            public static AudioClip GetNeedlerSupercombineClip()
            {
                // Two overlapping stages: a rising tone over the first 0.16 s, then from 0.12 s an
                // impact made of a pitch-dropping sub, noise and a ring. For 40 ms both stages
                // sound together.
                if (needlerSupercombineClip != null) return needlerSupercombineClip;

                int sampleRate = 44100;
                float clipLen = 0.62f;
                // 44100 × 0.62 s gives 27342 samples.
                int n = (int)(sampleRate * clipLen);
                float[] samples = new float[n];
                // phaseRise persists across iterations and is advanced only while t < 0.16 s.
                float phaseRise = 0f;
                System.Random rnd = new System.Random(3303);

                for (int i = 0; i < n; i++)
                {
                    float t = (float)i / sampleRate;
                    float v = 0f;

                    if (t < 0.16f)
                    {
                        // Frequency climbs linearly from 900 to 3100 Hz. Accumulating phase,
                        // rather than taking sin(f·t), keeps the heard pitch equal to fr at each
                        // sample, and the t / 0.16 fade brings the level from 0 to 0.55 at the
                        // hand-off.
                        float fr = 900f + 2200f * (t / 0.16f);
                        phaseRise += 2f * Mathf.PI * fr / sampleRate;
                        v += Mathf.Sin(phaseRise) * (t / 0.16f) * 0.55f;
                    }

                    if (t >= 0.12f)
                    {
                        float ht = t - 0.12f;
                        // The sub starts at 150 Hz (55 + 95) and settles toward 55 Hz as the
                        // rate-12 exponential dies, while its amplitude falls at rate 6.5.
                        float sub = Mathf.Sin(2f * Mathf.PI * (55f + 95f * Mathf.Exp(-ht * 12f)) * ht) * Mathf.Exp(-ht * 6.5f) * 0.95f;
                        // Noise is drawn only from 0.12 s on, and seed 3303 repeats the same burst
                        // on every build.
                        float transient = (float)(rnd.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-ht * 11f) * 0.72f;
                        float ring = Mathf.Sin(2f * Mathf.PI * 2240f * ht) * Mathf.Exp(-ht * 14f) * 0.30f;
                        v += sub + transient + ring;
                    }

                    // The sum is driven by 1.35 into tanh, which rounds off peaks instead of
                    // cutting them, then scaled to 0.90. For example, v = 1.0 gives tanh(1.35) ≈
                    // 0.874, then ≈ 0.787. tanh already bounds the value to (-1, 1).
                    samples[i] = Mathf.Clamp((float)Math.Tanh(v * 1.35f) * 0.90f, -1f, 1f);
                }

                needlerSupercombineClip = AudioClip.Create("NeedlerSupercombine", n, 1, sampleRate, false);
                needlerSupercombineClip.SetData(samples, 0);
                return needlerSupercombineClip;
            }

            // KATANA SWING: Premium slash: fast attack, controlled body, long whoosh tail.
            public static AudioClip GetKatanaSwingClip(int comboStep = 0)
            {
                // Out-of-range steps are folded into 0..4 (for example -1 → 0 and 7 → 4), which
                // keeps the index valid for the five-entry pitch array and for the cache slots
                // used.
                int step = Mathf.Clamp(comboStep, 0, 4);
                // Each step has its own cached clip, so the five variants are built lazily and
                // independently.
                if (katanaComboClips[step] != null) return katanaComboClips[step];

                int sampleRate = 44100;
                // Step 4 is the finisher. It is longer (0.36 s, or 15876 samples, instead of 0.25
                // s, or 11025 samples) and is driven harder into tanh.
                bool finisher = step == 4;
                float clipLength = finisher ? 0.36f : 0.25f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                // The seed varies per step (step 2 → 4242 + 1822 = 6064), giving each variant
                // different but repeatable noise.
                System.Random rnd = new System.Random(4242 + step * 911);

                // Per-step pitch multipliers scale all three filter centres and the shimmer. Step
                // 3 sits below 1.0 and the finisher is highest.
                float[] pitch = { 1.00f, 1.09f, 1.16f, 0.92f, 1.22f };
                float pm = pitch[step];

                // State for three state-variable filters: s is the low-pass integrator and b the
                // band-pass output. Both carry across samples and start at zero.
                float s1 = 0f, b1 = 0f;
                float s2 = 0f, b2 = 0f;
                float s3 = 0f, b3 = 0f;

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    // p runs from 0 to just under 1, so the envelope shape stretches with
                    // clipLength.
                    float p = t / clipLength;
                    float src = (float)(rnd.NextDouble() * 2.0 - 1.0);

                    // The envelope rises to 1 at p = 0.28 along a 0.65 power curve (p = 0.14 →
                    // 0.5^0.65 ≈ 0.64), then falls to 0 at p = 1 along a 1.65 power curve.
                    float env;
                    if (p < 0.28f)
                        env = Mathf.Pow(p / 0.28f, 0.65f);
                    else
                        env = Mathf.Pow(Mathf.Clamp01(1f - (p - 0.28f) / 0.72f), 1.65f);

                    // The filter centre follows the envelope, so the whoosh sweeps up and then
                    // down. At env 1 and pitch 1.0, band 1 sits at 1500 Hz.
                    float f1 = (280f + 1220f * env) * pm;
                    // The coefficient 2·sin(π·f / sampleRate) sets the centre; 1500 Hz gives about
                    // 0.213. Min caps it at 0.65.
                    float w1 = Mathf.Min(0.65f, 2f * Mathf.Sin(Mathf.PI * f1 / sampleRate));
                    float q1 = 0.58f;
                    // High-pass is the input minus low-pass minus damped band-pass. Band then low
                    // integrate in that order, and s must follow b because it uses the new b. q is
                    // damping, so a larger q gives a wider, less resonant band.
                    float hp1 = src - s1 - q1 * b1;
                    b1 += w1 * hp1;
                    s1 += w1 * b1;

                    // The second band runs higher (900–3050 Hz at pitch 1.0) with less weight in
                    // the mix.
                    float f2 = (900f + 2150f * env) * pm;
                    float w2 = Mathf.Min(0.75f, 2f * Mathf.Sin(Mathf.PI * f2 / sampleRate));
                    float q2 = 0.68f;
                    float hp2 = src - s2 - q2 * b2;
                    b2 += w2 * hp2;
                    s2 += w2 * b2;

                    // The third band stays low (140–430 Hz at pitch 1.0), has the heaviest damping
                    // and a tighter coefficient cap.
                    float f3 = (140f + 290f * env) * pm;
                    float w3 = Mathf.Min(0.35f, 2f * Mathf.Sin(Mathf.PI * f3 / sampleRate));
                    float q3 = 0.85f;
                    float hp3 = src - s3 - q3 * b3;
                    b3 += w3 * hp3;
                    s3 += w3 * b3;

                    // A faint tone at 2180 Hz × pitch, shaped by env squared so it shows mainly
                    // near the envelope peak.
                    float shimmer = Mathf.Sin(2f * Mathf.PI * (2180f * pm) * t) * env * env * 0.032f;

                    // Only the band-pass outputs are mixed. The sum is multiplied by env again, so
                    // the envelope acts on both the filter sweep and the level, and the finisher
                    // gets 1.55 gain versus 1.38.
                    float raw = (b1 * 1.15f + b2 * 0.58f + b3 * 0.65f + shimmer) * env * (finisher ? 1.55f : 1.38f);
                    // tanh soft-saturates the mix into (-1, 1), so the clamp only guards the
                    // range.
                    samples[i] = Mathf.Clamp((float)Math.Tanh(raw), -1f, 1f);
                }

                // The step number is appended to the clip name so each variant has its own name.
                katanaComboClips[step] = AudioClip.Create("Reelbound_KatanaSlashWhoosh_" + step, totalSamples, 1, sampleRate, false);
                katanaComboClips[step].SetData(samples, 0);
                return katanaComboClips[step];
            }

            // RESPAWN COUNTDOWN: double-thump heartbeat.
            public static AudioClip GetHeartbeatClip()
            {
                // Two low thumps: 0–0.15 s, silence until 0.19 s, 0.19–0.35 s, then silence to the
                // end at 0.52 s.
                if (heartbeatClip != null) return heartbeatClip;

                int sampleRate = 22050;
                float clipLength = 0.52f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float v = 0f;
                    // Thump 1: 0.00–0.15s
                    if (t < 0.15f)
                    {
                        // The half-sine window is zero at both ends of the thump, so it starts and
                        // stops without a jump, and a rate-14 decay tilts it toward the start.
                        float env = Mathf.Sin(Mathf.Clamp01(t / 0.15f) * Mathf.PI) * Mathf.Exp(-t * 14f);
                        // Pitch glides from 58 Hz to 38 Hz across the thump, with a quieter 108 Hz
                        // overtone.
                        v += Mathf.Sin(2f * Mathf.PI * (58f - 20f * (t / 0.15f)) * t) * env * 0.92f;
                        v += Mathf.Sin(2f * Mathf.PI * 108f * t) * env * 0.22f;
                    }
                    // Thump 2: 0.19–0.35s
                    if (t >= 0.19f && t < 0.35f)
                    {
                        // The second thump is 0.16 s long, pitched 68 → 44 Hz, quieter (0.72
                        // versus 0.92) and decays faster at rate 16.
                        float tt = t - 0.19f;
                        float env = Mathf.Sin(Mathf.Clamp01(tt / 0.16f) * Mathf.PI) * Mathf.Exp(-tt * 16f);
                        v += Mathf.Sin(2f * Mathf.PI * (68f - 24f * (tt / 0.16f)) * tt) * env * 0.72f;
                        v += Mathf.Sin(2f * Mathf.PI * 124f * tt) * env * 0.18f;
                    }
                    // A gain of 1.35 into tanh thickens the thumps while the output stays in (-1,
                    // 1).
                    samples[i] = Mathf.Clamp((float)Math.Tanh(v * 1.35f), -1f, 1f);
                }

                heartbeatClip = AudioClip.Create("Reelbound_RespawnHeartbeat", totalSamples, 1, sampleRate, false);
                heartbeatClip.SetData(samples, 0);
                return heartbeatClip;
            }

            // THUNDERSTRIKE: Overhead lightning bolt strike - instant, violent SFX.
            // Low thunder rumble + sharp crack + electric warble.
            public static AudioClip GetThunderstrikeShockClip()
            {
                // All three layers start at t = 0 and decay together, so the strike has no onset
                // delay.
                if (thunderstrikeShockClip != null) return thunderstrikeShockClip;

                int sampleRate = 44100;
                float clipLength = 0.38f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                // Seed 6868 fixes the crack noise.
                System.Random rnd = new System.Random(6868);

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    // Rumble pitch falls from 95 Hz at rate 8 while its level falls at rate 9. The
                    // whine's 1240 Hz carrier swings ±620 Hz with sin(t·95), about 15 swings per
                    // second, and the crack noise decays fastest at rate 22.
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0);

                    // Deep thunder rumble sweeping down from 95 Hz
                    float rumble = Mathf.Sin(2f * Mathf.PI * (95f * Mathf.Exp(-t * 8f)) * t) * Mathf.Exp(-t * 9f) * 0.78f;

                    // Electric warble: 1240 Hz +/- 620 Hz, 15.0 decay
                    float whine = Mathf.Sin(2f * Mathf.PI * (1240f + 620f * Mathf.Sin(t * 95f)) * t) * Mathf.Exp(-t * 15f) * 0.42f;

                    // Sharp crack: white noise spike, 22.0 decay
                    float crack = noise * Mathf.Exp(-t * 22f) * 0.58f;

                    // The layers sum to at most 1.78 before the 1.4 drive, so tanh saturates
                    // heavily near the start and keeps the result inside (-1, 1).
                    samples[i] = Mathf.Clamp((float)Math.Tanh((rumble + whine + crack) * 1.4f), -1f, 1f);
                }

                thunderstrikeShockClip = AudioClip.Create("Reelbound_ThunderstrikeShock", totalSamples, 1, sampleRate, false);
                thunderstrikeShockClip.SetData(samples, 0);
                return thunderstrikeShockClip;
            }

            // HEARTSTEEL CLANG: Reelbound Cast special weapon slam clang.
            // Layers low ringing bell envelopes with short high-frequency metal impact overtones.
            public static AudioClip GetHeartsteelClangClip()
            {
                // Mixes a noise strike, a descending ring and four fixed partials. Each higher
                // partial decays faster, so the tone darkens over time.
                if (heartsteelClangClip != null) return heartsteelClangClip;

                int sampleRate = 44100;
                float clipLength = 0.72f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                // Seed 4242 equals katana step 0's seed, so the two draw the same noise sequence.
                System.Random rnd = new System.Random(4242);

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    // The noise burst decays at rate 55 and is nearly gone by 0.1 s (e^-5.5 ≈
                    // 0.004).
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-t * 55f) * 0.55f;
                    // Ring pitch starts at 130 Hz (88 + 42) and settles toward 42 Hz.
                    float ring = Mathf.Sin(2f * Mathf.PI * (88f * Mathf.Exp(-t * 10f) + 42f) * t) * Mathf.Exp(-t * 9f) * 0.75f;
                    // Partials at 523.25, 812, 1318.5 and 2040 Hz use decay rates 5.2, 6.5, 8.5
                    // and 12 with falling levels.
                    float bell1 = Mathf.Sin(2f * Mathf.PI * 523.25f * t) * Mathf.Exp(-t * 5.2f) * 0.42f;
                    float bell2 = Mathf.Sin(2f * Mathf.PI * 812f * t) * Mathf.Exp(-t * 6.5f) * 0.34f;
                    float bell3 = Mathf.Sin(2f * Mathf.PI * 1318.5f * t) * Mathf.Exp(-t * 8.5f) * 0.24f;
                    float bell4 = Mathf.Sin(2f * Mathf.PI * 2040f * t) * Mathf.Exp(-t * 12f) * 0.16f;

                    // A drive of 1.25 into tanh, then 0.85 output gain, keeps peaks below 0.85.
                    samples[i] = Mathf.Clamp((float)Math.Tanh((noise + ring + bell1 + bell2 + bell3 + bell4) * 1.25f) * 0.85f, -1f, 1f);
                }

                heartsteelClangClip = AudioClip.Create("Reelbound_HeartsteelClang", totalSamples, 1, sampleRate, false);
                heartsteelClangClip.SetData(samples, 0);
                return heartsteelClangClip;
            }

            // COLOSSUS STOMP: Massive impact + low rumble sub-bass
            public static AudioClip GetColossusStompClip()
            {
                if (colossusStompClip != null) return colossusStompClip;

                int sampleRate = 22050;
                float clipLength = 0.32f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                System.Random rnd = new System.Random(9090);

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    // Sub-bass punch: 102 Hz -> 34 Hz
                    float freq = 34f + 68f * Mathf.Exp(-t * 18f);
                    // Frequency starts at 102 Hz and decays toward 34 Hz at rate 18. Amplitude
                    // falls at rate 10, to about 4% by the end (e^-3.2 ≈ 0.041).
                    float bass = Mathf.Sin(2f * Mathf.PI * freq * t) * Mathf.Exp(-t * 10f) * 0.95f;
                    // Impact crackle
                    float crackle = (float)(rnd.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-t * 24f) * 0.32f;
                    // A drive of 1.4 into tanh and 0.85 output gain keep peaks below 0.85.
                    samples[i] = Mathf.Clamp((float)Math.Tanh((bass + crackle) * 1.4f) * 0.85f, -1f, 1f);
                }

                colossusStompClip = AudioClip.Create("Reelbound_ColossusStomp", totalSamples, 1, sampleRate, false);
                colossusStompClip.SetData(samples, 0);
                return colossusStompClip;
            }

            /// <summary>
            /// A single shot of 1433 samples (22050 × 0.065 s): a short, seeded burst of noise and
            /// tone.
            /// </summary>
            public static AudioClip GetMinigunShotClip()
            {
                if (minigunClip != null) return minigunClip;
                
                // Generate a sharp mechanical chugging sound
                int sampleRate = 22050;
                float clipLength = 0.065f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                System.Random rnd = new System.Random(1337);
                
                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    // The rate-48 decay leaves about 4% level at the end (e^-3.12 ≈ 0.044).
                    float env = Mathf.Exp(-t * 48.0f);
                    // The frequency term 150 − 900t falls from 150 Hz to 91.5 Hz at t = 0.065 and
                    // is multiplied by t inside the sine.
                    float tone = Mathf.Sin(2f * Mathf.PI * (150.0f - t * 900.0f) * t);
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0);
                    // Tone and noise are weighted equally at 0.55, so early peaks can reach 1.1
                    // and the clamp limits them.
                    samples[i] = Mathf.Clamp((tone * 0.55f + noise * 0.55f) * env, -1f, 1f);
                }
                
                minigunClip = AudioClip.Create("MinigunShot", totalSamples, 1, sampleRate, false);
                minigunClip.SetData(samples, 0);
                return minigunClip;
            }
            
            /// <summary>
            /// A falling low tone with a fast decay, plus a noise layer that ramps in and fades
            /// slowly.
            /// </summary>
            public static AudioClip GetRpgLaunchClip()
            {
                if (rpgLaunchClip != null) return rpgLaunchClip;
                
                int sampleRate = 22050;
                float clipLength = 0.42f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                System.Random rnd = new System.Random(777);
                
                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float env = Mathf.Exp(-t * 14f);
                    // Tone pitch falls from 110 Hz at rate 8 under a rate-14 envelope.
                    float whoosh = Mathf.Sin(2f * Mathf.PI * (110f * Mathf.Exp(-t * 8f)) * t) * env;
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0);
                    // The boost rises linearly to full at 0.04 s (t·25 = 1) while following the
                    // rate-4.2 decay. At 0.02 s it is 0.5 × 0.92 ≈ 0.46, and at 0.04 s about 0.85.
                    float rocketBoost = Mathf.Clamp01(t * 25.0f) * Mathf.Exp(-t * 4.2f);
                    // Peak weights 0.85 + 0.65 can pass 1, so the clamp limits the sum.
                    samples[i] = Mathf.Clamp(whoosh * 0.85f + noise * 0.65f * rocketBoost, -1f, 1f);
                }
                
                rpgLaunchClip = AudioClip.Create("RpgLaunch", totalSamples, 1, sampleRate, false);
                rpgLaunchClip.SetData(samples, 0);
                return rpgLaunchClip;
            }
            
            /// <summary>
            /// Boom and noise share one rate-5.2 envelope, which is down to about 6% at 0.55 s
            /// (e^-2.86 ≈ 0.057).
            /// </summary>
            public static AudioClip GetExplosionClip()
            {
                if (explosionClip != null) return explosionClip;
                
                int sampleRate = 22050;
                float clipLength = 0.55f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                System.Random rnd = new System.Random(999);
                
                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float env = Mathf.Exp(-t * 5.2f);
                    // Boom pitch starts at 75 Hz and sinks slowly at rate 3.
                    float boom = Mathf.Sin(2f * Mathf.PI * (75.0f * Mathf.Exp(-t * 3.0f)) * t);
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0);
                    // Weights 0.7 + 0.8 let early samples pass 1, so the clamp flattens the
                    // loudest peaks.
                    samples[i] = Mathf.Clamp((boom * 0.7f + noise * 0.8f) * env, -1f, 1f);
                }
                
                explosionClip = AudioClip.Create("RpgExplosion", totalSamples, 1, sampleRate, false);
                explosionClip.SetData(samples, 0);
                return explosionClip;
            }

            public static AudioClip GetReloadClackClip()
            {
                // A 520 Hz ping and half-level noise, both under a rate-55 decay and scaled by
                // 0.6, so peaks stay at or below 0.9.
                if (reloadClackClip != null) return reloadClackClip;

                int sampleRate = 22050;
                float clipLength = 0.08f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                // Seed 42 fixes the noise.
                System.Random rnd = new System.Random(42);

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float env = Mathf.Exp(-t * 55f);
                    float ping = Mathf.Sin(2f * Mathf.PI * 520f * t);
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0);
                    samples[i] = Mathf.Clamp((ping + noise * 0.5f) * env * 0.6f, -1f, 1f);
                }

                reloadClackClip = AudioClip.Create("ReloadClack", totalSamples, 1, sampleRate, false);
                reloadClackClip.SetData(samples, 0);
                return reloadClackClip;
            }

            public static AudioClip GetReloadStartClip()
            {
                // Two clicks, at 0 ms and 45 ms, followed by a soft filtered-noise rub between
                // 0.08 s and 0.2 s.
                if (reloadStartClip != null) return reloadStartClip;

                int sampleRate = 22050;
                float clipLength = 0.24f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                System.Random rnd = new System.Random(101);
                // prevNoise holds the previous raw noise sample for the first-difference filter
                // and starts at 0.
                float prevNoise = 0f;

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0);
                    // Subtracting 0.65 of the previous sample tilts the noise toward high
                    // frequencies, so the clicks sound brighter than raw noise.
                    float filtered = noise - prevNoise * 0.65f;
                    prevNoise = noise;

                    // Sin(3300·π·t) is a 1650 Hz tone. The rate-160 decay keeps this first click
                    // to a few milliseconds (about 0.2 at 10 ms).
                    float eject = Mathf.Exp(-t * 160f) * (filtered * 0.85f + Mathf.Sin(3300f * Mathf.PI * t) * 0.45f);
                    // The second click starts at 0.045 s with its own time origin: 1150 Hz and 140
                    // Hz tones plus noise, rate-120 decay. Before 0.045 s it contributes 0.
                    float hold = t >= 0.045f ? Mathf.Exp(-(t - 0.045f) * 120f) * (filtered * 0.75f + Mathf.Sin(2300f * Mathf.PI * (t - 0.045f)) * 0.4f + Mathf.Sin(280f * Mathf.PI * (t - 0.045f)) * 0.35f) : 0f;

                    // A half-sine window from 0.08 s to 0.2 s peaks at 0.14 s and is zero at both
                    // edges, shaping the noise into a swell.
                    float handSwish = (t >= 0.08f && t <= 0.2f) ? Mathf.Sin(Mathf.PI * (t - 0.08f) / 0.12f) : 0f;
                    float airRub = handSwish * filtered * 0.28f;

                    // The filtered noise can reach about ±1.65, so the first click's sum can pass
                    // ±1 and the clamp limits it.
                    samples[i] = Mathf.Clamp(eject + hold + airRub, -1f, 1f);
                }

                reloadStartClip = AudioClip.Create("ReloadStart", totalSamples, 1, sampleRate, false);
                reloadStartClip.SetData(samples, 0);
                return reloadStartClip;
            }

            public static AudioClip GetReloadFinishClip()
            {
                // A dropping thud and a button click at 0 s, a latch click at 0.16 s and a palm
                // slap at 0.24 s, all sharing one high-tilted noise stream.
                if (reloadFinishClip != null) return reloadFinishClip;

                int sampleRate = 22050;
                float clipLength = 0.36f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                System.Random rnd = new System.Random(202);
                // Same first-difference noise state as the reload start, reset on each build.
                float prevNoise = 0f;

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float noise = (float)(rnd.NextDouble() * 2.0 - 1.0);
                    float filtered = noise - prevNoise * 0.65f;
                    prevNoise = noise;

                    // Pitch glides from 120 Hz to 65 Hz over the first 1/18 s (about 56 ms) and
                    // then holds.
                    float catchDrop = Mathf.Exp(-t * 48f) * Mathf.Sin(2f * Mathf.PI * (120f - 55f * Mathf.Min(1f, t * 18f)) * t) * 0.8f;
                    // Sin(2960·π·t) is 1480 Hz, and rate 140 confines the click to the first few
                    // milliseconds.
                    float detentButton = Mathf.Exp(-t * 140f) * (filtered * 0.7f + Mathf.Sin(2960f * Mathf.PI * t) * 0.45f);

                    float latchPop = 0f;
                    if (t >= 0.16f)
                    {
                        float lt = t - 0.16f;
                        // The latch uses its own time origin lt from 0.16 s: 1920 Hz and 220 Hz
                        // tones plus noise, with a rate-95 decay.
                        latchPop = Mathf.Exp(-lt * 95f) * (filtered * 0.75f + Mathf.Sin(3840f * Mathf.PI * lt) * 0.42f + Mathf.Sin(440f * Mathf.PI * lt) * 0.35f);
                    }

                    float palmUp = 0f;
                    if (t >= 0.24f)
                    {
                        float pt = t - 0.24f;
                        // From 0.24 s: a thud gliding 150 → 70 Hz over about 45 ms (1/22 s), plus
                        // a brighter noise burst with 2280 Hz and 1180 Hz tones.
                        float woodFx = Mathf.Exp(-pt * 52f) * Mathf.Sin(2f * Mathf.PI * (150f - 80f * Mathf.Min(1f, pt * 22f)) * pt) * 0.85f;
                        float skinSwipe = Mathf.Exp(-pt * 115f) * (filtered * 0.9f + Mathf.Sin(4560f * Mathf.PI * pt) * 0.5f + Mathf.Sin(2360f * Mathf.PI * pt) * 0.35f);
                        palmUp = woodFx + skinSwipe;
                    }

                    // The four layers are summed and hard-clamped. The latch and palm layers start
                    // at full level, so their onsets can reach the clamp.
                    samples[i] = Mathf.Clamp(catchDrop + detentButton + latchPop + palmUp, -1f, 1f);
                }

                reloadFinishClip = AudioClip.Create("ReloadFinish", totalSamples, 1, sampleRate, false);
                reloadFinishClip.SetData(samples, 0);
                return reloadFinishClip;
            }
            
            public static AudioClip GetBuffUnlockJingleClip()
            {
                // A four-note rising arpeggio. Each note keeps ringing after the next begins, so
                // later samples are chords.
                if (buffJingleClip != null) return buffJingleClip;
                
                int sampleRate = 22050;
                float clipLength = 0.62f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                
                float[] notes = { 523.25f, 659.25f, 783.99f, 1046.5f }; // C5, E5, G5, C6
                // Onsets are 90 ms apart. notes and noteStarts are indexed in parallel and must
                // keep the same length.
                float[] noteStarts = { 0.0f, 0.09f, 0.18f, 0.27f };
                
                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float val = 0f;
                    
                    for (int n = 0; n < notes.Length; n++)
                    {
                        if (t >= noteStarts[n])
                        {
                            float nt = t - noteStarts[n];
                            // An 8 ms linear attack avoids a jump at each onset. The last note
                            // decays at rate 6.5 instead of 11; 0.1 s in, an earlier note is at
                            // e^-1.1 ≈ 0.33 and the last at e^-0.65 ≈ 0.52.
                            float env = Mathf.Exp(-nt * (n == 3 ? 6.5f : 11.0f)) * Mathf.Clamp01(nt / 0.008f);
                            // Fundamental at 0.65 plus the octave at 0.25.
                            val += env * (0.65f * Mathf.Sin(2f * Mathf.PI * notes[n] * nt) + 0.25f * Mathf.Sin(2f * Mathf.PI * notes[n] * 2f * nt));
                        }
                    }
                    // Up to four overlapping notes can sum above 1, so the 0.48 scale and the
                    // clamp keep the output in range.
                    samples[i] = Mathf.Clamp(val * 0.48f, -1f, 1f);
                }
                
                buffJingleClip = AudioClip.Create("BuffUnlockJingle", totalSamples, 1, sampleRate, false);
                buffJingleClip.SetData(samples, 0);
                return buffJingleClip;
            }
            
            public static AudioClip GetGunUnlockJingleClip()
            {
                // Same stacked-onset scheme as the buff jingle, with 110–120 ms gaps, a sawtooth
                // layer and a partial a fifth above each note.
                if (gunJingleClip != null) return gunJingleClip;
                
                int sampleRate = 22050;
                float clipLength = 0.85f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                
                // Heroic sawtooth weapon brass blare fanfare
                float[] notes = { 392.0f, 493.88f, 587.33f, 783.99f }; // G4, B4, D5, G5
                float[] noteStarts = { 0.0f, 0.11f, 0.22f, 0.34f };
                
                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float val = 0f;
                    
                    for (int n = 0; n < notes.Length; n++)
                    {
                        if (t >= noteStarts[n])
                        {
                            float nt = t - noteStarts[n];
                            // A 10 ms attack. The last note decays at 4.5, half the others' rate
                            // of 9.
                            float env = Mathf.Exp(-nt * (n == 3 ? 4.5f : 9.0f)) * Mathf.Clamp01(nt / 0.01f);
                            // x − floor(0.5 + x) is the signed distance to the nearest whole
                            // cycle, in [-0.5, 0.5), so doubling it gives a sawtooth from -1 to
                            // just under 1 at the note's frequency.
                            float sawtooth = 2.0f * (nt * notes[n] - Mathf.Floor(0.5f + nt * notes[n]));
                            // Sine at 0.55, sawtooth at 0.25 and the 1.5× partial at 0.2.
                            val += env * (0.55f * Mathf.Sin(2f * Mathf.PI * notes[n] * nt) + 0.25f * sawtooth + 0.2f * Mathf.Sin(2f * Mathf.PI * notes[n] * 1.5f * nt));
                        }
                    }
                    // Scaled by 0.46, then clamped.
                    samples[i] = Mathf.Clamp(val * 0.46f, -1f, 1f);
                }
                
                gunJingleClip = AudioClip.Create("GunUnlockJingle", totalSamples, 1, sampleRate, false);
                gunJingleClip.SetData(samples, 0);
                return gunJingleClip;
            }

            public static AudioClip GetPirateVictoryJingleClip()
            {
                // Nine voices: a five-note run, then a four-note chord struck together at 0.70 s
                // with slow decays, so the chord fills the rest of the clip.
                if (pirateVictoryJingleClip != null) return pirateVictoryJingleClip;
                
                int sampleRate = 22050;
                float clipLength = 1.65f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                
                // Victory tune in C major: C5, E5, G5, A5, G5, C6
                float[] notes = { 523.25f, 659.25f, 783.99f, 880.0f, 783.99f, 1046.5f, 523.25f, 659.25f, 783.99f };
                // notes, noteStarts and noteDecays are parallel arrays indexed by n up to
                // notes.Length, so the other two need at least as many entries as notes.
                float[] noteStarts = { 0.0f, 0.12f, 0.24f, 0.38f, 0.54f, 0.70f, 0.70f, 0.70f, 0.70f };
                float[] noteDecays = { 8.5f, 8.5f, 8.5f, 7.5f, 7.5f, 2.8f, 3.2f, 3.2f, 3.2f };
                
                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float val = 0f;
                    
                    for (int n = 0; n < notes.Length; n++)
                    {
                        if (t >= noteStarts[n])
                        {
                            float nt = t - noteStarts[n];
                            // Each voice has a 12 ms attack.
                            float env = Mathf.Exp(-nt * noteDecays[n]) * Mathf.Clamp01(nt / 0.012f);
                            // Harmonic metallic brass blend
                            float tri = 2.0f * Mathf.Abs(2.0f * (nt * notes[n] - Mathf.Floor(nt * notes[n] + 0.5f))) - 1.0f;
                            // tri maps the distance to the nearest cycle boundary through 2·|2·d|
                            // − 1 onto a triangle wave from -1 to 1. It is mixed at 0.30 with the
                            // sine at 0.55 and the octave at 0.15.
                            val += env * (0.55f * Mathf.Sin(2f * Mathf.PI * notes[n] * nt) + 0.30f * tri + 0.15f * Mathf.Sin(2f * Mathf.PI * notes[n] * 2f * nt));
                        }
                    }
                    // Scaled by 0.44 and clamped, since the four chord voices plus the ringing run
                    // notes can sum above 1.
                    samples[i] = Mathf.Clamp(val * 0.44f, -1f, 1f);
                }
                
                pirateVictoryJingleClip = AudioClip.Create("PirateVictoryJingle", totalSamples, 1, sampleRate, false);
                pirateVictoryJingleClip.SetData(samples, 0);
                return pirateVictoryJingleClip;
            }
            
            public static AudioClip GetLegendaryFlipClip()
            {
                // Six notes enter 45 ms apart (the last at 0.225 s) over a low swell. Their slow
                // rate-2.6 decay makes them overlap into a held chord.
                if (legendaryFlipClip != null) return legendaryFlipClip;
                
                int sampleRate = 22050;
                float clipLength = 1.15f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];
                
                // Spooky music box arpeggio with deep low-end swell
                float[] notes = { 261.63f, 392.0f, 523.25f, 659.25f, 783.99f, 1046.5f };
                
                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    // Swell pitch glides from 90 Hz to 48 Hz by 0.4 s and then holds, decaying at
                    // rate 4.5.
                    float swell = Mathf.Exp(-t * 4.5f) * Mathf.Sin(2f * Mathf.PI * (90.0f - 42f * Mathf.Min(1f, t * 2.5f)) * t) * 0.55f;
                    float val = 0f;
                    
                    for (int n = 0; n < notes.Length; n++)
                    {
                        // The onset comes from the index, so each added note extends the arpeggio
                        // by 45 ms.
                        float startT = n * 0.045f;
                        if (t >= startT)
                        {
                            float nt = t - startT;
                            // A 25 ms attack softens each entry.
                            float env = Mathf.Exp(-nt * 2.6f) * Mathf.Clamp01(nt / 0.025f);
                            val += env * (0.28f * Mathf.Sin(2f * Mathf.PI * notes[n] * nt) + 0.12f * Mathf.Sin(2f * Mathf.PI * notes[n] * 2f * nt));
                        }
                    }
                    // The notes are scaled by 0.45 before the swell is added, then clamped.
                    samples[i] = Mathf.Clamp(swell + val * 0.45f, -1f, 1f);
                }
                
                legendaryFlipClip = AudioClip.Create("LegendaryFlip", totalSamples, 1, sampleRate, false);
                legendaryFlipClip.SetData(samples, 0);
                return legendaryFlipClip;
            }

            // High-precision radar lock-on beep: two brief tones at 1320 Hz and 1760 Hz
            public static AudioClip GetLockOnBeepClip()
            {
                // Two beeps: 1320 Hz from 0 to 0.09 s, silence until 0.12 s, 1760 Hz from 0.12 s
                // to 0.23 s, then silence to 0.24 s.
                if (lockOnBeepClip != null) return lockOnBeepClip;

                int sampleRate = 44100;
                float clipLength = 0.24f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    float val = 0f;
                    // Beep 1: 0.000s – 0.090s at 1320 Hz
                    if (t < 0.09f)
                    {
                        // A trapezoid envelope: 8 ms linear rise and 15 ms linear fall ending at
                        // 0.09 s. At 0.085 s the fall factor is 0.005 / 0.015 ≈ 0.33.
                        float env = Mathf.Clamp01(t / 0.008f) * Mathf.Clamp01((0.09f - t) / 0.015f);
                        val = Mathf.Sin(2f * Mathf.PI * 1320f * t) * env * 0.58f;
                    }
                    // Beep 2: 0.120s – 0.230s at 1760 Hz
                    else if (t >= 0.12f && t < 0.23f)
                    {
                        // The second beep restarts time at 0.12 s. Its 0.11 s span matches the
                        // fall term, which reaches zero at 0.23 s.
                        float tt = t - 0.12f;
                        float env = Mathf.Clamp01(tt / 0.008f) * Mathf.Clamp01((0.11f - tt) / 0.015f);
                        val = Mathf.Sin(2f * Mathf.PI * 1760f * tt) * env * 0.68f;
                    }
                    // val stays 0 in the gaps because neither branch runs there.
                    samples[i] = Mathf.Clamp(val, -1f, 1f);
                }

                lockOnBeepClip = AudioClip.Create("Reelbound_LockOnBeep", totalSamples, 1, sampleRate, false);
                lockOnBeepClip.SetData(samples, 0);
                return lockOnBeepClip;
            }

            // Crisp countdown tick (little clack) at 980 Hz
            public static AudioClip GetCountdownTickClip()
            {
                // A single 80 ms tick.
                if (countdownTickClip != null) return countdownTickClip;

                int sampleRate = 44100;
                float clipLength = 0.08f;
                int totalSamples = (int)(sampleRate * clipLength);
                float[] samples = new float[totalSamples];

                for (int i = 0; i < totalSamples; i++)
                {
                    float t = (float)i / sampleRate;
                    // At rate 55 the level is about 1.2% at the end (e^-4.4 ≈ 0.012).
                    float env = Mathf.Exp(-t * 55f);
                    // Clack ping: sine at 980 Hz + octave harmonic
                    float ping = (Mathf.Sin(2f * Mathf.PI * 980f * t) * 0.5f +
                                  Mathf.Sin(2f * Mathf.PI * 1960f * t) * 0.25f) * env;
                    // The peak is 0.75, so the clamp never changes a sample.
                    samples[i] = Mathf.Clamp(ping, -1f, 1f);
                }

                countdownTickClip = AudioClip.Create("Reelbound_CountdownTick", totalSamples, 1, sampleRate, false);
                countdownTickClip.SetData(samples, 0);
                return countdownTickClip;
            }
        }
    }
}

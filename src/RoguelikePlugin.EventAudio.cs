/*
 * Synthesizes the game's procedural sound effects and music into Unity AudioClips. Each getter
 * checks its own cached clip field and, on the first call, fills a float buffer one sample at a
 * time from sine oscillators, exponential envelopes and seeded System.Random noise. It then wraps
 * the buffer with AudioClip.Create and SetData and stores the clip, so later calls return that
 * same object. Every clip is mono; the effects use 44100 Hz and the two music tracks use 22050 Hz.
 * The autumn theme first tries to load an embedded raw PCM resource and synthesizes the track only
 * when that fails.
 */
using BepInEx;
using System;
using System.IO;
using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class ProceduralGunAudio
        {
            /// <summary>
            /// Builds a rising charge-up tone: two sines, at a pitch and 1.5 times that pitch,
            /// sweep upward together under a swell-then-cut envelope.
            /// </summary>
            public static AudioClip GetCardChargeClip()
            {
                // A non-null cached clip is returned at once, so the synthesis below runs only on
                // the first call, or again after the field has been cleared.
                if (cardChargeClip != null) return cardChargeClip;
                const int sampleRate = 44100;
                // 44100 × 0.55 gives 24255 samples, which is 0.55 seconds of mono audio.
                int samples = (int)(sampleRate * 0.55f);
                float[] data = new float[samples];
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float progress = t / 0.55f;
                    // Squaring progress keeps the pitch low at first and speeds the rise near the
                    // end; at progress 0.5 the frequency is 180 + 560 × 0.25 = 320 Hz.
                    float frequency = Mathf.Lerp(180f, 740f, progress * progress);
                    // The first factor reaches 1 at progress 1/1.2 ≈ 0.833 and the second starts
                    // falling at 1 − 1/6 ≈ 0.833, so the swell peaks there and fades to zero over
                    // the last sixth.
                    float envelope = Mathf.Clamp01(progress * 1.2f) * Mathf.Clamp01((1f - progress) * 6f);
                    float value = (Mathf.Sin(2f * Mathf.PI * frequency * t) * 0.45f +
                                   Mathf.Sin(2f * Mathf.PI * frequency * 1.5f * t) * 0.22f) * envelope;
                    data[i] = Mathf.Clamp(value, -1f, 1f);
                }
                // The clip is created as non-streamed mono at the same rate used to compute t.
                // SetData at offset 0 then copies the whole buffer in, so the rate and the sample
                // count must match the loop above.
                cardChargeClip = AudioClip.Create("Reelbound_CardCharge", samples, 1, sampleRate, false);
                cardChargeClip.SetData(data, 0);
                return cardChargeClip;
            }

            /// <summary>
            /// Builds an impact sound from three layers: a low thump whose pitch drops, a short
            /// burst of noise, and a decaying ring tone. The sum is saturated through tanh.
            /// </summary>
            public static AudioClip GetCardSlamBoomClip()
            {
                if (cardSlamBoomClip != null) return cardSlamBoomClip;
                const int sampleRate = 44100;
                int samples = (int)(sampleRate * 0.48f);
                float[] data = new float[samples];
                // The fixed seed makes the noise burst identical on every run, so the clip always
                // sounds the same.
                System.Random random = new System.Random(777);
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    // The thump starts at 32 + 115 = 147 Hz and settles toward 32 Hz as exp(−18t)
                    // dies out, while its amplitude fades more slowly at exp(−6.5t).
                    float thump = Mathf.Sin(2f * Mathf.PI * (32f + 115f * Mathf.Exp(-t * 18f)) * t) * Mathf.Exp(-t * 6.5f) * 0.95f;
                    float clap = (float)(random.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-t * 24f) * 0.55f;
                    float ring = Mathf.Sin(2f * Mathf.PI * 523.25f * t) * Mathf.Exp(-t * 7f) * 0.22f;
                    // tanh after the 1.4× gain rounds off peaks where the three layers add up, so
                    // loud sums saturate smoothly and stay inside ±1 instead of hard-clipping.
                    data[i] = Mathf.Clamp((float)Math.Tanh((thump + clap + ring) * 1.4f), -1f, 1f);
                }
                cardSlamBoomClip = AudioClip.Create("Reelbound_CardSlamBoom", samples, 1, sampleRate, false);
                cardSlamBoomClip.SetData(data, 0);
                return cardSlamBoomClip;
            }

            /// <summary>
            /// Builds a 1.15-second low growl: a wobbling three-partial body over low-pass-filtered
            /// noise, shaped by a smooth attack and a late exponential decay.
            /// </summary>
            public static AudioClip GetLeviathanRoarClip()
            {
                if (leviathanRoarClip != null) return leviathanRoarClip;
                const int sampleRate = 44100;
                int samples = (int)(sampleRate * 1.15f);
                float[] data = new float[samples];
                System.Random random = new System.Random(919);
                // The state of the one-pole low-pass filter is carried across samples and starts
                // at silence.
                float rumble = 0f;
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    // SmoothStep over the first 0.16 s gives an S-shaped fade-in. The decay below
                    // holds at 1 until 0.18 s, so the roar sustains briefly before it falls away.
                    float attack = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.16f));
                    float decay = Mathf.Exp(-Mathf.Max(0f, t - 0.18f) * 2.5f);
                    float wobble = Mathf.Sin(2f * Mathf.PI * 18f * t) * 10f;
                    // The base pitch glides from 64 Hz to 34 Hz over 0.95 s and then holds. An 18
                    // Hz wobble adds ±10 Hz on top, so early samples sit between 54 and 74 Hz.
                    float pitch = Mathf.Lerp(64f, 34f, Mathf.Clamp01(t / 0.95f)) + wobble;
                    float body = Mathf.Sin(2f * Mathf.PI * pitch * t) * 0.45f + Mathf.Sin(2f * Mathf.PI * (pitch * 1.48f) * t) * 0.20f + Mathf.Sin(2f * Mathf.PI * (pitch * 2.02f) * t) * 0.08f;
                    float noiseValue = (float)(random.NextDouble() * 2.0 - 1.0);
                    // Each sample moves the filter 3.5% of the way toward the new noise value,
                    // which leaves mostly low rumble in the noise.
                    rumble += 0.035f * (noiseValue - rumble);
                    // The ±0.45 clamp and the 0.42 gain keep this clip well below full scale,
                    // quieter than the effects that clamp at ±1.
                    data[i] = Mathf.Clamp((body + rumble * 0.35f) * attack * decay * 0.42f, -0.45f, 0.45f);
                }
                leviathanRoarClip = AudioClip.Create("Reelbound_LeviathanRoar", samples, 1, sampleRate, false);
                leviathanRoarClip.SetData(data, 0);
                return leviathanRoarClip;
            }

            /// <summary>
            /// Builds a short scraping sound from filtered noise, a downward-sweeping squeal and a
            /// fast low knock, all under a steep exponential decay.
            /// </summary>
            public static AudioClip GetLeviathanScratchClip()
            {
                if (leviathanScratchClip != null) return leviathanScratchClip;
                const int sampleRate = 44100;
                int samples = (int)(sampleRate * 0.36f);
                float[] data = new float[samples];
                System.Random random = new System.Random(404);
                float filtered = 0f;
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float envelope = Mathf.Exp(-t * 12.5f);
                    float noiseValue = (float)(random.NextDouble() * 2.0 - 1.0);
                    // A coefficient of 0.14 lets more high-frequency noise through than the roar's
                    // 0.035, which gives a harsher grit.
                    filtered += 0.14f * (noiseValue - filtered);
                    // The squeal's frequency falls linearly from 680 Hz at t = 0 to 175 Hz at the
                    // clip's end, 0.36 s.
                    float squeal = Mathf.Sin(2f * Mathf.PI * Mathf.Lerp(680f, 175f, t / 0.36f) * t) * 0.26f;
                    float knuckles = Mathf.Sin(2f * Mathf.PI * 95f * t) * Mathf.Exp(-t * 28f) * 0.32f;
                    data[i] = Mathf.Clamp((filtered * 0.40f + squeal + knuckles) * envelope * 0.42f, -0.45f, 0.45f);
                }
                leviathanScratchClip = AudioClip.Create("Reelbound_LeviathanScratch", samples, 1, sampleRate, false);
                leviathanScratchClip.SetData(data, 0);
                return leviathanScratchClip;
            }

            /// <summary>
            /// Builds a rising four-note opening flourish with overtones. Underneath it a low tone
            /// swells and fades over the full 1.25 seconds, and the mix is saturated through tanh.
            /// </summary>
            public static AudioClip GetPrestigeCeremonyOpenClip()
            {
                if (prestigeOpenClip != null) return prestigeOpenClip;
                const int sampleRate = 44100;
                float duration = 1.25f;
                int samples = (int)(sampleRate * duration);
                float[] data = new float[samples];
                float[] notes = { 392f, 493.88f, 587.33f, 783.99f };
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float value = 0f;
                    for (int n = 0; n < notes.Length; n++)
                    {
                        // Notes enter 85 ms apart, so the fourth starts at 0.255 s. Until a note's
                        // start time it is skipped and adds nothing.
                        float start = n * 0.085f;
                        if (t < start) continue;
                        float local = t - start;
                        // The quarter-sine attack reaches full level after 1/18 s ≈ 56 ms, and
                        // exp(−2.6 × local) then lets each note ring out. Times are measured from
                        // each note's own start.
                        float env = Mathf.Sin(Mathf.Min(1f, local * 18f) * Mathf.PI * 0.5f) * Mathf.Exp(-local * 2.6f);
                        float freq = notes[n];
                        // Each note adds its fundamental at 0.30 plus its second and third
                        // harmonics at 0.14 and 0.06, and all four notes sum into the same value.
                        value += (Mathf.Sin(2f * Mathf.PI * freq * local) * 0.30f + Mathf.Sin(2f * Mathf.PI * freq * 2f * local) * 0.14f + Mathf.Sin(2f * Mathf.PI * freq * 3f * local) * 0.06f) * env;
                    }
                    // A half sine over the whole duration is 0 at both ends and 1 at the midpoint,
                    // so this 196 Hz layer fades in and out without clicks.
                    float sweepEnv = Mathf.Sin(Mathf.Clamp01(t / duration) * Mathf.PI);
                    value += Mathf.Sin(2f * Mathf.PI * 196f * t) * sweepEnv * 0.22f;
                    data[i] = Mathf.Clamp((float)Math.Tanh(value * 1.25f), -1f, 1f);
                }
                prestigeOpenClip = AudioClip.Create("Reelbound_PrestigeOpen", samples, 1, sampleRate, false);
                prestigeOpenClip.SetData(data, 0);
                return prestigeOpenClip;
            }

            /// <summary>
            /// Builds a two-strike chime: an 880 Hz tone with its octave, followed 55 ms later by a
            /// higher, longer-ringing pair.
            /// </summary>
            public static AudioClip GetPrestigeSelectChimeClip()
            {
                if (prestigeSelectChimeClip != null) return prestigeSelectChimeClip;
                const int sampleRate = 44100;
                float duration = 0.42f;
                int samples = (int)(sampleRate * duration);
                float[] data = new float[samples];
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float first = Mathf.Exp(-t * 14f);
                    float value = Mathf.Sin(2f * Mathf.PI * 880f * t) * first * 0.45f + Mathf.Sin(2f * Mathf.PI * 1760f * t) * first * 0.18f;
                    // The second strike's phase and envelope count from its own onset, so it
                    // starts cleanly at zero phase instead of partway through a cycle.
                    if (t >= 0.055f)
                    {
                        float second = t - 0.055f;
                        float secondEnv = Mathf.Exp(-second * 9.5f);
                        value += Mathf.Sin(2f * Mathf.PI * 1318.51f * second) * secondEnv * 0.50f + Mathf.Sin(2f * Mathf.PI * 2637.02f * second) * secondEnv * 0.20f;
                    }
                    data[i] = Mathf.Clamp(value, -1f, 1f);
                }
                prestigeSelectChimeClip = AudioClip.Create("Reelbound_PrestigeSelectChime", samples, 1, sampleRate, false);
                prestigeSelectChimeClip.SetData(data, 0);
                return prestigeSelectChimeClip;
            }

            /// <summary>
            /// Builds a 2.1-second celebratory fanfare. Two pitch-dropping thumps sit under a
            /// four-note rising chord, followed by a run of bright ticks and an opening noise
            /// burst, and the mix passes through tanh.
            /// </summary>
            public static AudioClip GetPrestigeAscendFanfareClip()
            {
                if (prestigeAscendFanfareClip != null) return prestigeAscendFanfareClip;
                const int sampleRate = 44100;
                float duration = 2.1f;
                int samples = (int)(sampleRate * duration);
                float[] data = new float[samples];
                System.Random random = new System.Random(2026);
                float[] freqs = { 523.25f, 659.25f, 783.99f, 1046.50f };
                // starts[n] is the onset in seconds of freqs[n]; both arrays must keep the same
                // length for the note loop below.
                float[] starts = { 0.00f, 0.14f, 0.28f, 0.44f };
                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float value = 0f;
                    // The opening thump falls from 65.41 + 45 = 110.41 Hz toward 65.41 Hz and
                    // fades at exp(−3.8t).
                    float reveal = Mathf.Sin(2f * Mathf.PI * (65.41f + 45f * Mathf.Exp(-t * 16f)) * t) * Mathf.Exp(-t * 3.8f) * 0.48f;
                    value += reveal;
                    // A second, higher thump starts at 0.44 s, together with the last chord note,
                    // and uses time measured from that point.
                    if (t >= 0.44f)
                    {
                        float u = t - 0.44f;
                        value += Mathf.Sin(2f * Mathf.PI * (130.81f + 35f * Mathf.Exp(-u * 14f)) * u) * Mathf.Exp(-u * 2.2f) * 0.42f;
                    }
                    for (int n = 0; n < freqs.Length; n++)
                    {
                        if (t < starts[n]) continue;
                        float local = t - starts[n];
                        // The last note (n == 3) decays at 1.65 instead of 3.4, so it keeps
                        // ringing after the first three notes have faded.
                        float decay = n == 3 ? 1.65f : 3.4f;
                        float env = Mathf.Sin(Mathf.Min(1f, local * 35f) * Mathf.PI * 0.5f) * Mathf.Exp(-local * decay);
                        float f = freqs[n];
                        value += (Mathf.Sin(2f * Mathf.PI * f * local) * 0.34f + Mathf.Sin(2f * Mathf.PI * f * 2f * local) * 0.18f + Mathf.Sin(2f * Mathf.PI * f * 3f * local) * 0.09f) * env;
                    }
                    // Deterministic shimmer notes give the fanfare a casino
                    // cash-register texture without depending on external assets.
                    if (t >= 0.45f && t < 1.95f)
                    {
                        float local = t - 0.45f;
                        // The ticks come at 16 per second. shimmer counts ticks since 0.45 s and
                        // sl is the time within the current tick, so every tick restarts its own
                        // fast decay.
                        int shimmer = Mathf.FloorToInt(local * 16f);
                        // The pitch cycles through four steps 261.63 Hz apart. At local 0.2 s,
                        // shimmer is 3, giving 1567.98 + 3 × 261.63 = 2352.87 Hz; at 0.25 s,
                        // shimmer is 4 and it wraps back to 1567.98 Hz.
                        float f = 1567.98f + (shimmer % 4) * 261.63f;
                        float sl = local - shimmer / 16f;
                        float env = Mathf.Exp(-sl * 28f) * Mathf.Exp(-local * 1.4f);
                        value += Mathf.Sin(2f * Mathf.PI * f * local) * env * 0.16f;
                    }
                    // The noise decays at exp(−18t), so it only colours the first fraction of a
                    // second.
                    float noise = (float)(random.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-t * 18f) * 0.12f;
                    data[i] = Mathf.Clamp((float)Math.Tanh((value + noise) * 1.32f), -1f, 1f);
                }
                prestigeAscendFanfareClip = AudioClip.Create("Reelbound_PrestigeAscendFanfare", samples, 1, sampleRate, false);
                prestigeAscendFanfareClip.SetData(data, 0);
                return prestigeAscendFanfareClip;
            }

            /// <summary>
            /// Builds a 3.1-second breathing cycle: an inhale swell from 0 to 1.05 s, silence until
            /// 1.35 s, an exhale with bubbles until 2.95 s, then silence to the end.
            /// </summary>
            public static AudioClip GetScubaBreathClip()
            {
                if (scubaBreathClip != null) return scubaBreathClip;
                const int sampleRate = 44100;
                float duration = 3.1f;
                int samples = (int)(sampleRate * duration);
                float[] data = new float[samples];
                System.Random random = new System.Random(5150);
                float filtered = 0f;

                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    float noise = (float)(random.NextDouble() * 2.0 - 1.0);
                    // This is the same one-pole low-pass form as filtered += 0.12 × (noise −
                    // filtered). The filter runs on every sample, including the silent gaps, so
                    // its state carries straight into the exhale.
                    filtered = filtered * 0.88f + noise * 0.12f;

                    float value = 0f;
                    // Samples outside both branches keep value 0, which produces the pause between
                    // breaths and the quiet tail.
                    if (t < 1.05f)
                    {
                        // Inhale: fuller low-noise swell with a small airflow whistle.
                        float env = Mathf.Sin(Mathf.PI * (t / 1.05f));
                        float hiss = (noise * 0.25f + filtered * 0.75f) * env * 0.34f;
                        float whistle = Mathf.Sin(2f * Mathf.PI * (420f + 90f * env) * t) * env * 0.08f;
                        value = hiss + whistle;
                    }
                    else if (t >= 1.35f && t < 2.95f)
                    {
                        // Exhale: downward air sweep plus small bubble bursts.
                        float local = (t - 1.35f) / (2.95f - 1.35f);
                        float env = Mathf.Sin(Mathf.PI * local);
                        float exhale = (filtered * env) * 0.30f;
                        float bubbleRate = 11.5f;
                        // bubblePhase goes from 0 to 1 eleven and a half times per second. Each
                        // cycle starts a new bubble whose level falls with exp(−5.5 × phase).
                        float bubblePhase = (t * bubbleRate) % 1f;
                        // Within each bubble the pitch rises from 190 Hz to 610 Hz, and a slow
                        // sine shifts the whole range by up to ±60 Hz.
                        float bubbleFreq = 190f + bubblePhase * 420f + Mathf.Sin(t * 7f) * 60f;
                        float bubble = Mathf.Sin(2f * Mathf.PI * bubbleFreq * t) * Mathf.Exp(-bubblePhase * 5.5f) * env * 0.38f;
                        value = exhale + bubble;
                    }

                    data[i] = Mathf.Clamp(value, -1f, 1f);
                }

                scubaBreathClip = AudioClip.Create("Reelbound_ScubaBreath", samples, 1, sampleRate, false);
                scubaBreathClip.SetData(data, 0);
                return scubaBreathClip;
            }

            /// <summary>
            /// Sequences a looping-style tune on a fixed step grid: a held-note lead, a bass that
            /// changes every six steps, a kick and hi-hat noise, with short fades at both ends.
            /// </summary>
            public static AudioClip GetPirateJungleMusicClip()
            {
                if (pirateJungleMusicClip != null) return pirateJungleMusicClip;
                const int sampleRate = 22050;
                float bar = 0.175f;
                int bars = 96;
                // 96 steps × 0.175 s = 16.8 s, which gives 370440 samples at 22050 Hz.
                float duration = bars * bar;
                int samples = (int)(sampleRate * duration);
                float[] data = new float[samples];
                System.Random random = new System.Random(42069);

                float tonic = 220f;
                float cMajMid = 261.63f;
                float dMid = 293.66f;
                float eMid = 329.63f;
                float fMid = 349.23f;
                float gMid = 392.0f;
                float aMid = 440.0f;
                float bMid = 466.16f;

                // One entry per step; zero marks a step where the previous note rings on.
                float[] melody = new float[]
                {
                    dMid, 0f, dMid, dMid, eMid, 0f, fMid, 0f, fMid, fMid, gMid, 0f,
                    eMid, 0f, eMid, dMid, cMajMid, dMid, dMid, 0f, 0f, 0f, tonic, cMajMid,
                    dMid, 0f, dMid, dMid, fMid, 0f, gMid, 0f, gMid, gMid, aMid, 0f,
                    bMid, 0f, bMid, aMid, gMid, aMid, dMid, 0f, 0f, 0f, dMid, eMid,
                    fMid, 0f, fMid, gMid, aMid, 0f, dMid, 0f, dMid, fMid, eMid, 0f,
                    eMid, 0f, fMid, dMid, eMid, 0f, dMid, 0f, 0f, 0f, aMid, gMid,
                    fMid, 0f, fMid, gMid, aMid, 0f, gMid, 0f, gMid, aMid, bMid, 0f,
                    aMid, 0f, gMid, fMid, eMid, 0f, dMid, 0f, 0f, 0f, tonic, cMajMid
                };
                // There is one bass frequency per group of six steps; 96 / 6 = 16 groups, matching
                // the 16 entries.
                float[] bassLine = new float[] {
                    73.42f, 87.31f, 65.41f, 73.42f, 73.42f, 98f, 58.27f, 73.42f,
                    73.42f, 58.27f, 65.41f, 73.42f, 58.27f, 49f, 55f, 73.42f
                };

                // These track the sounding lead note and how long it has rung, and carry across
                // samples. lastStep = −1 makes the first sample count as a new step.
                float currentNote = 0f;
                float noteAge = 0f;
                int lastStep = -1;
                for (int i = 0; i < samples; i++)
                {
                    float time = (float)i / sampleRate;
                    // The Min keeps step within 0..95 even if float rounding puts the last samples
                    // at 96 × bar.
                    int step = Mathf.Min(bars - 1, (int)(time / bar));
                    int group = step / 6;
                    int beat = step % 6;
                    float stepTime = time - step * bar;
                    if (step != lastStep)
                    {
                        lastStep = step;
                        float next = melody[step];
                        // Only entries above 1 start a new note and reset its age. A 0 entry keeps
                        // the previous note, so the first entry must be a real note or the lead
                        // stays silent.
                        if (next > 1f)
                        {
                            currentNote = next;
                            noteAge = 0f;
                        }
                        else if (beat == 3)
                        {
                            // On a held step that falls on beat 3, the note ages by a whole extra
                            // step, so notes held across the middle of a group fade faster.
                            noteAge += bar;
                        }
                    }
                    else
                    {
                        // Within a step, age advances by one sample period. On a held step that is
                        // not beat 3, the first sample of the step adds nothing.
                        noteAge += 1f / sampleRate;
                    }

                    float value = 0f;
                    float bassFreq = bassLine[group];
                    // Beat 0 gets the strongest bass hit, beat 3 a medium one and the other beats
                    // a soft one. Each hit decays from the start of its step.
                    float bassLevel = beat == 3 ? 0.28f : (beat == 0 ? 0.34f : 0.18f);
                    float bassEnv = Mathf.Exp(-stepTime * 7.5f) * bassLevel;
                    float bass = Mathf.Sin(2f * Mathf.PI * bassFreq * time) * 0.65f + Mathf.Sin(2f * Mathf.PI * (bassFreq * 2f) * time) * 0.25f + Mathf.Sin(2f * Mathf.PI * (bassFreq * 3f) * time) * 0.1f;
                    value += bass * bassEnv;

                    if (currentNote > 1f)
                    {
                        float attack = Mathf.Clamp01(noteAge / 0.018f);
                        float decay = Mathf.Exp(-noteAge * 3.8f);
                        float env = attack * decay;
                        float lead = currentNote;
                        float detuned = currentNote * 1.004f;
                        float tone = Mathf.Sin(2f * Mathf.PI * lead * time) * 0.5f + Mathf.Sin(2f * Mathf.PI * (lead * 2f) * time) * 0.28f + Mathf.Sin(2f * Mathf.PI * (lead * 3f) * time) * 0.14f + Mathf.Sin(2f * Mathf.PI * detuned * time) * 0.22f;
                        // From group 8 onward (step 48, the second half), an extra octave partial
                        // is layered on to brighten the lead.
                        if (group >= 8)
                        {
                            tone += Mathf.Sin(2f * Mathf.PI * (lead * 2f) * time) * 0.18f;
                        }
                        value += tone * env * 0.28f;
                    }

                    // Kicks land on beats 0 and 3 of each six-step group, with the first one
                    // louder. Their pitch drops from 158 Hz toward 48 Hz within the step.
                    if (beat == 0 || beat == 3)
                    {
                        float kickFreq = 110f * Mathf.Exp(-stepTime * 16f) + 48f;
                        value += Mathf.Sin(2f * Mathf.PI * kickFreq * stepTime) * Mathf.Exp(-stepTime * 12f) * (beat == 0 ? 0.36f : 0.26f);
                    }
                    // Beats 2 and 5 add a 32-per-second decaying noise burst as a hi-hat, using
                    // the seeded generator.
                    if (beat == 2 || beat == 5)
                    {
                        float hatEnv = Mathf.Exp(-stepTime * 32f) * 0.16f;
                        value += (float)(random.NextDouble() * 2.0 - 1.0) * hatEnv;
                    }

                    // Linear 30 ms ramps at the start and end bring the clip to zero amplitude at
                    // both boundaries, avoiding clicks.
                    if (time < 0.03f) value *= time / 0.03f;
                    else if (time > duration - 0.03f) value *= (duration - time) / 0.03f;
                    data[i] = Mathf.Clamp(value, -0.95f, 0.95f);
                }

                pirateJungleMusicClip = AudioClip.Create("Reelbound_PirateThemeMusic", samples, 1, sampleRate, false);
                pirateJungleMusicClip.SetData(data, 0);
                return pirateJungleMusicClip;
            }

            /// <summary>
            /// Loads the autumn theme from an embedded 16-bit mono PCM resource when one is
            /// readable. Otherwise it renders the theme by mixing an arpeggio, a bass and a melody
            /// additively into one buffer, then soft-clipping it.
            /// </summary>
            public static AudioClip GetAutumnVoyageMusicClip()
            {
                if (autumnVoyageMusicClip != null) return autumnVoyageMusicClip;
                // Prefer the pre-rendered 16-bit mono PCM resource; synthesize
                // the theme only when it is missing or unreadable.
                try
                {
                    using (Stream stream = typeof(RoguelikePlugin).Assembly.GetManifestResourceStream("RB_AutumnVoyage.pcm"))
                    {
                        // A null stream or one shorter than a single 16-bit sample skips loading
                        // and falls through to synthesis.
                        if (stream != null && stream.Length >= 2L)
                        {
                            byte[] bytes = new byte[stream.Length];
                            int offset = 0;
                            while (offset < bytes.Length)
                            {
                                int read = stream.Read(bytes, offset, bytes.Length - offset);
                                // A read that returns 0 stops the loop early; only the bytes
                                // actually read (offset) are decoded.
                                if (read <= 0) break;
                                offset += read;
                            }
                            // An odd trailing byte is dropped because integer division discards
                            // it.
                            int sampleCount = offset / 2;
                            float[] pcm = new float[sampleCount];
                            for (int i = 0; i < sampleCount; i++)
                            {
                                // Each sample is little-endian: the low byte comes first and the
                                // high byte is shifted up 8 bits. Casting to short restores the
                                // sign, and dividing by 32768 maps the result into [−1, 1).
                                short sample = (short)(bytes[i * 2] | (bytes[i * 2 + 1] << 8));
                                pcm[i] = sample / 32768f;
                            }
                            // The resource is assumed to be 22050 Hz mono; its length alone sets
                            // the clip's duration.
                            autumnVoyageMusicClip = AudioClip.Create("Reelbound_AutumnVoyage", sampleCount, 1, 22050, false);
                            autumnVoyageMusicClip.SetData(pcm, 0);
                            return autumnVoyageMusicClip;
                        }
                    }
                }
                catch { }

                const int sampleRate = 22050;
                float bar = 0.46153846f;
                int bars = 16;
                // 16 × 0.46153846 s ≈ 7.38 s, which is about 162830 samples at 22050 Hz;
                // everything below is mixed into that fixed-length buffer.
                float duration = bars * bar;
                int samples = (int)(sampleRate * duration);
                float[] data = new float[samples];

                // Converts a MIDI note number to Hz with note 69 at 440 Hz and 12 notes per
                // doubling; for example, 59 maps to 440 × 2^(−10/12) ≈ 246.9 Hz.
                System.Func<int, float> ToFreq = midi => 440f * Mathf.Pow(2f, (midi - 69) / 12f);

                // There are 16 three-note chords, one per block of four bar units. The arpeggio
                // below indexes each chord's entries 0–2 through arpSequence.
                int[][] arpNotes = new int[][] {
                    new int[]{59, 62, 66}, new int[]{55, 59, 62}, new int[]{62, 66, 69}, new int[]{57, 61, 64},
                    new int[]{59, 62, 66}, new int[]{52, 55, 59}, new int[]{54, 57, 61}, new int[]{59, 62, 66},
                    new int[]{55, 59, 62}, new int[]{62, 66, 69}, new int[]{52, 55, 59}, new int[]{59, 62, 66},
                    new int[]{55, 59, 62}, new int[]{57, 61, 64}, new int[]{54, 57, 61}, new int[]{59, 62, 66}
                };
                int[] bassNotes = new int[]{47, 43, 50, 45, 47, 40, 42, 47, 43, 50, 40, 47, 43, 45, 42, 47};
                // Each melody entry is {start, length, MIDI note}, with start and length in bar
                // units. The note number is stored as a float and rounded back to an int before
                // conversion.
                float[][] autumnMelody = new float[][]
                {
                    new float[]{0.0f, 1.0f, 71}, new float[]{1.0f, 0.5f, 73}, new float[]{1.5f, 0.5f, 74}, new float[]{2.0f, 1.0f, 78},
                    new float[]{3.0f, 1.0f, 74}, new float[]{4.0f, 1.5f, 71}, new float[]{5.5f, 0.5f, 74}, new float[]{6.0f, 1.0f, 76},
                    new float[]{7.0f, 1.0f, 74}, new float[]{8.0f, 1.0f, 74}, new float[]{9.0f, 0.5f, 78}, new float[]{9.5f, 0.5f, 81},
                    new float[]{10.0f, 1.0f, 78}, new float[]{11.0f, 1.0f, 74}, new float[]{12.0f, 1.5f, 73}, new float[]{13.5f, 0.5f, 71},
                    new float[]{14.0f, 2.0f, 69}, new float[]{16.0f, 1.0f, 71}, new float[]{17.0f, 0.5f, 73}, new float[]{17.5f, 0.5f, 74},
                    new float[]{18.0f, 1.0f, 78}, new float[]{19.0f, 1.0f, 74}, new float[]{20.0f, 1.0f, 76}, new float[]{21.0f, 0.5f, 74},
                    new float[]{21.5f, 0.5f, 71}, new float[]{22.0f, 2.0f, 67}, new float[]{24.0f, 1.0f, 66}, new float[]{25.0f, 0.5f, 69},
                    new float[]{25.5f, 0.5f, 73}, new float[]{26.0f, 1.0f, 74}, new float[]{27.0f, 1.0f, 73}, new float[]{28.0f, 3.0f, 71},
                    new float[]{32.0f, 1.0f, 79}, new float[]{33.0f, 0.5f, 78}, new float[]{33.5f, 0.5f, 76}, new float[]{34.0f, 1.0f, 74},
                    new float[]{35.0f, 1.0f, 71}, new float[]{36.0f, 1.5f, 74}, new float[]{37.5f, 0.5f, 76}, new float[]{38.0f, 2.0f, 78},
                    new float[]{40.0f, 1.0f, 76}, new float[]{41.0f, 0.5f, 74}, new float[]{41.5f, 0.5f, 73}, new float[]{42.0f, 1.0f, 71},
                    new float[]{43.0f, 1.0f, 67}, new float[]{44.0f, 1.5f, 66}, new float[]{45.5f, 0.5f, 69}, new float[]{46.0f, 2.0f, 71},
                    new float[]{48.0f, 1.0f, 71}, new float[]{49.0f, 0.5f, 74}, new float[]{49.5f, 0.5f, 76}, new float[]{50.0f, 1.0f, 79},
                    new float[]{51.0f, 1.0f, 78}, new float[]{52.0f, 1.0f, 76}, new float[]{53.0f, 0.5f, 74}, new float[]{53.5f, 0.5f, 73},
                    new float[]{54.0f, 2.0f, 73}, new float[]{56.0f, 1.0f, 74}, new float[]{57.0f, 0.5f, 73}, new float[]{57.5f, 0.5f, 71},
                    new float[]{58.0f, 1.0f, 69}, new float[]{59.0f, 1.0f, 66}, new float[]{60.0f, 3.5f, 71}
                };
                // The eight indices pick which chord tone sounds on each half-bar step of a block.
                int[] arpSequence = { 0, 1, 2, 1, 0, 2, 1, 2 };

                for (int b = 0; b < 16; b++)
                {
                    int[] notes = arpNotes[b];
                    for (int step = 0; step < 8; step++)
                    {
                        // Block b starts at 4 × b bar units, and its steps are half a bar apart.
                        // Each note lasts 0.72 bar, so consecutive arpeggio notes overlap and ring
                        // into each other.
                        float stepStart = (b * 4f + step * 0.5f) * bar;
                        float noteLen = 0.72f * bar;
                        float freq = ToFreq(notes[arpSequence[step]]);
                        int startSample = Mathf.Max(0, (int)(stepStart * sampleRate));
                        // Start and end samples are clamped to the buffer, so any note or note
                        // tail past the end of the clip is cut off rather than written out of
                        // range.
                        int endSample = Mathf.Min(samples, (int)((stepStart + noteLen) * sampleRate));
                        for (int s = startSample; s < endSample; s++)
                        {
                            // t counts from the note's own start, so its phase and envelope
                            // restart with each note. The 8 ms attack avoids a click at the onset.
                            float t = (float)(s - startSample) / sampleRate;
                            float attack = Mathf.Min(1f, t / 0.008f);
                            float decay = Mathf.Exp(-t * 6.5f);
                            float env = attack * decay;
                            float osc = Mathf.Sin(2f * Mathf.PI * freq * t) * 0.65f + Mathf.Sin(2f * Mathf.PI * freq * 2f * t) * 0.25f + Mathf.Sin(2f * Mathf.PI * freq * 3f * t) * 0.12f;
                            data[s] += osc * env * 0.14f;
                        }
                    }
                    float bassFreq = ToFreq(bassNotes[b]);
                    for (int beat = 0; beat < 2; beat++)
                    {
                        // Two bass notes per block, 2 bar units apart and each 1.85 bar long,
                        // overlap slightly and decay slowly at exp(−1.4t).
                        float noteStart = (b * 4f + beat * 2f) * bar;
                        float noteLen = 1.85f * bar;
                        int startSample = Mathf.Max(0, (int)(noteStart * sampleRate));
                        int endSample = Mathf.Min(samples, (int)((noteStart + noteLen) * sampleRate));
                        for (int s = startSample; s < endSample; s++)
                        {
                            float t = (float)(s - startSample) / sampleRate;
                            float attack = Mathf.Min(1f, t / 0.035f);
                            float decay = Mathf.Exp(-t * 1.4f);
                            float env = attack * decay;
                            float osc = Mathf.Sin(2.0f * Mathf.PI * bassFreq * t) * 0.75f + Mathf.Sin(2.0f * Mathf.PI * bassFreq * 2f * t) * 0.22f;
                            data[s] += osc * env * 0.20f;
                        }
                    }
                }

                foreach (float[] note in autumnMelody)
                {
                    float start = note[0] * bar;
                    float len = note[1] * bar;
                    float freq = ToFreq(Mathf.RoundToInt(note[2]));
                    int startSample = Mathf.Max(0, (int)(start * sampleRate));
                    int endSample = Mathf.Min(samples, (int)((start + len) * sampleRate));
                    for (int s = startSample; s < endSample; s++)
                    {
                        float t = (float)(s - startSample) / sampleRate;
                        // remaining is the time left in the note. The release factor falls
                        // linearly over the last 45 ms, bringing the note to zero by its end.
                        float remaining = len - t;
                        float attack = Mathf.Min(1f, t / 0.030f);
                        float release = Mathf.Min(1f, remaining / 0.045f);
                        float env = attack * release;
                        // Vibrato bends the pitch by ±0.45% at 5.2 Hz and fades in over the first
                        // 0.18 s, so short notes stay mostly steady.
                        float vibrato = 1f + 0.0045f * Mathf.Sin(2f * Mathf.PI * 5.2f * t) * Mathf.Clamp01(t / 0.18f);
                        float pitch = freq * vibrato;
                        float lead = Mathf.Sin(2f * Mathf.PI * pitch * t) * 0.78f + Mathf.Sin(2f * Mathf.PI * pitch * 2f * t) * 0.16f + Mathf.Sin(2f * Mathf.PI * pitch * 3f * t) * 0.05f;
                        data[s] += lead * env * 0.28f;
                    }
                }

                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    // The mixed layers can sum past ±1. tanh after the 0.92 gain compresses peaks
                    // smoothly before the edge fades and the final ±0.95 clamp.
                    float soft = (float)Math.Tanh(data[i] * 0.92f);
                    if (t < 0.03f) soft *= t / 0.03f;
                    else if (t > duration - 0.03f) soft *= (duration - t) / 0.03f;
                    data[i] = Mathf.Clamp(soft, -0.95f, 0.95f);
                }

                autumnVoyageMusicClip = AudioClip.Create("Reelbound_AutumnVoyage", samples, 1, sampleRate, false);
                autumnVoyageMusicClip.SetData(data, 0);
                return autumnVoyageMusicClip;
            }

            /// <summary>
            /// Builds a 65 ms dry click from two fast-decaying tones and a shorter noise scratch.
            /// </summary>
            public static AudioClip GetLowAmmoClickClip()
            {
                if (lowAmmoClickClip != null) return lowAmmoClickClip;
                const int sampleRate = 44100;
                // 44100 × 0.065 = 2866.5, truncated to 2866 samples.
                int samples = (int)(sampleRate * 0.065f);
                float[] data = new float[samples];
                System.Random random = new System.Random(7741);

                for (int i = 0; i < samples; i++)
                {
                    float t = (float)i / sampleRate;
                    // The higher tone decays at exp(−115t) and the lower at exp(−150t); the noise,
                    // at exp(−210t), is gone first, so the click ends on the tones.
                    float firstTine = Mathf.Sin(2f * Mathf.PI * 3450f * t) * Mathf.Exp(-t * 115f) * 0.72f;
                    float secondTine = Mathf.Sin(2f * Mathf.PI * 1420f * t) * Mathf.Exp(-t * 150f) * 0.55f;
                    float scratch = (float)(random.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-t * 210f) * 0.42f;
                    data[i] = Mathf.Clamp(firstTine + secondTine + scratch, -1f, 1f);
                }

                lowAmmoClickClip = AudioClip.Create("Reelbound_LowAmmoClick", samples, 1, sampleRate, false);
                lowAmmoClickClip.SetData(data, 0);
                return lowAmmoClickClip;
            }
        }
    }
}

/*
 * Builds and plays weapon sound effects without audio asset files. Several getters synthesize mono
 * 44.1 kHz clips sample by sample from pitch sweeps, fixed-seed noise and exponential envelopes,
 * store each clip in a static field and return that same clip on later calls. PlayWeaponOneShot
 * levels a clip's loudness in place the first time it sees that clip, then passes it to
 * PlayOneShot. PlayOneShot creates one persistent 2D AudioSource on first use and plays every clip
 * through it. All state is static (clip caches, the shared source and the set of processed clip
 * IDs), so synthesis and levelling each run at most once per clip per session.
 */
using BepInEx;
using FishNet.Object;
using FishNet.Connection;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class ProceduralGunAudio
        {
            private const string OSRS_SCIM_SLASH_B64 = "fn+AgH9/gICAgICAfoGAf35+gICAgICAfn9+gYGBgICAgICAfoCBfn+BgICAgICAgH9+fX99goCAgICAgICAgoCCgn2AgICAgICAfX1/f4KCgICAgICAgIKCgoKAf4CAgICAgIB/f4CDg3+AgICAgICAgICAfICAgICAgICAgIB/f4ODfHyAgICAgICAgH+Ag4CDg4CAgICAgICAgICAhIB7gICAgICAgICAgICEe3uAgICAgICAgISAf3+EgICAgICAgICAgIB/f396eoCAgICAgICAgICAgICAhYCAgICAgICAgIWAgIWFhYCAgICAgICAgH9/f39/f4CAgICAgICAgH9/f39/f4CAgICAgICAgICAgICGhoCAgICAgICAgICAeYCGhoCAgICAgICAgICAgIB4eHh4f4CAgICAgICAgICHgICAgIeAgICAgICAgICAeHh/f3h4gICAgICAgICAgICAiICAgH+AgICAgICAgICAgIiAf3d3iICAgICAgICAgICAd3d3f3d/gICAgICAgICAgICJgYGBdnaAgICAgICAgICAgH6BiYl2doCAgICAgICAgICAioGKioGBgICAgICAgICAgIB+jIGBjY2AgICAgICAgICAgIGBgYGPj4CAgICAgICAgICAgYGBgYGCgICAgICAgICAgIB9fX2UgoKAgICAgICAgICAgJaWgoKCgoCAgICAgICAgICAmIJnZ4KCgICAgICAgICAgICCg4NkfHyAgICAgICAgICAgIOdg4Nig4CAgICAgICAgICAYJ+fg3yDgICAgICAgICAgICioqJdg3yAgICAgICAgICAgHt7pIR7WoCAgICAgICAgICAe3tYWKd7gICAgICAgICAgIBWVnt7VlWAgICAgICAgICAgKurVKxTU4CAgICAgICAgICAelF6eoV6gICAgICAgICAgIBPT4V6eoWAgICAgICAgICAgIV6eoVMs4CAgICAgICAgICAtXqFSoVJgICAgICAgICAgIC3SEh5uHmAgICAgICAgICAgLpFebpFRYCAgICAgICAgICAeYZDQ3l5gICAgICAgICAgICGh3hAQHiAgICAgICAgICAgId4eIfBeICAgICAgICAgICAw4fDxIfEgICAgICAgICAgIA5OTl4eHiAgICAgICAgICAgHd3Nzc2NoCAgICAgICAgICAysvLy8vLgICAgICAgICAgICIiIiIiIiAgICAgICAgICAgIiIiIiIiICAgICAgICAgICA0tLS0omJgICAgICAgICAgICJiYmJ1dWAgICAgICAgICAgIDX19fXiYmAgICAgICAgICAgICJ2dnadSWAgICAgICAgICAgIB1dXV1dXWAgICAgICAgICAgIAhdSGKiiCAgICAgICAgICAgIB14YqKinWAgICAgICAgICAgIB0dOSLdBuAgICAgICAgICAgIDmGeYZ5ouAgICAgICAgICAgIDodOl0i3SAgICAgICAgICAgIDr6xTrdHOAgICAgICAgICAgICMjIzujO6AgICAgICAgICAgICMc/APDnOAgICAgICAgICAgIDzcwyMjPOAgICAgICAgICAgIBy9Y2NjfaAgICAgICAgICAgIByjQdycgeAgICAgICAgICAgIALC4yMDXOAgICAgICAgICAgICMjBOMExSAgICAgICAgICAgIB0i3TldIuAgICAgICAgICAgICKdYqK3iGAgICAgICAgICAgIDZdnZ2dteAgICAgICAgICAgICJidF2LoiAgICAgICAgICAgIDLy8t3iMmAgICAgICAgICAgIDEeMQ8eMOAgICAgICAgICAgIBBhoZ5vEOAgICAgICAgICAgIB5hkm2tYWAgICAgICAgICAgICwsK96eoWAgICAgICAgICAgICEe3tXV3uAgICAgICAgICAgIBcoqJeoaGAgICAgICAgICAgICDZJtkfZqAgICAgICAgICAgICVgoJ9a32AgICAgICAgICAgIB+gYGNjXOAgICAgICAgICAgIB+dIt0dHSAgICAgICAgICAgIB0dIF+fn6AgICAgICAgICAgICBdH5+i3SAgICAgICAgICAgICLi4uBgXSAgICAgICAgICAgIB0gXR0dIuAgICAgICAgICAgIB+gYuLgYuAgICAgICAgICAgICBgXV+fnWAgICAgICAgICAgICBinV+dYqAgICAgICAgICAgICBdYp1inWAgICAgICAgICAgIB1dXV+foGAgICAgICAgICAgICBgYGKgYGAgICAgICAgICAgICKinV1gYqAgICAgICAgICAgICBgX51dYGAgICAgICAgICAgIB1in6BioGAgICAgICAgICAgIB+dn52gYGAgICAgICAgICAgICBiYmBfn6AgICAgICAgICAgICBfol+dnaAgICAgICAgICAgIB2iX5+iXaAgICAgICAgICAgIB+gX6JgYmAgICAgICAgICAgICJdnaJiYmAgICAgICAgICAgIB2iYl+foGAgICAgICAgICAgICJgXaBdomAgICAgICAgICAgICJgXeBiIGAgICAgICAgICAgIB3gIB/d3eAgICAgICAgICAgICIiHd/iHeAgICAgICAgICAgIB/gIh/iHeAgICAgICAgICAgIB/d4iId4iAgICAgICAgICAgIB/iH93gHeAgICAgICAgICAgICIf4B/f3+AgICAgICAgICAgICIgH+Ad4CAgICAgICAgICAgICId3eAiH+AgICAgICAgICAgICAgHh4gH+AgICAgICAgICAgICAgICAh4CAgICAgICAgICAgIB/f3h/f4eAgICAgICAgICAgICHgIB4h4CAgICAgICAgICAgICHeId4gHiAgICAgICAgICAgIB4h3iHh3+AgICAgICAgICAgIB4h4CAh3iAgICAgICAgICAgIB/gHh4f4CAgICAgICAgICAgICGhoaGeYaAgICAgICAgICAgIB/f4CAeXmAgICAgICAgICAgIB/f39/eXmAgICAgICAgICAgICAf4CAhn+AgICAgICAgICAgICAgIB5hnmAgICAgICAgICAgICAeX+Af3+AgICAgICAgICAgIB/gIB/eYaAgICAgICAgICAgICAgIB/f3+AgICAgICAgICAgICAhX+AhYCAgICAgICAgICAgICAf4WFeoCAgICAgICAgICAgIB/f4V6f3+AgICAgICAgICAgICAf3p6eoCAgICAgICAgICAgICAhYB/eoWAgICAgICAgICAgIB/f3p/hX+AgICAgICAgICAgIB/f4V6f4CAgICAgICAgICAgIB6f4V6gHqAgICAgICAgICAgIB/gHt7hICAgICAgICAgICAgICEhIR/hHuAgICAgICAgICAgIB7e3t7gICAgICAgICAgICAgIB/f4SEf3uAgICAgICAgICAgIB/gIB/e4SAgICAgICAgICAgIB7gH9/gHuAgICAgICAgICAgIB/e3+AhISAgICAgICAgICAgICAhISAf3+AgICAgICAgICAgICEhIB/f3yAgICAgICAgICAgICAfHx/fH+AgICAgICAgICAgIB8fHyDg4OAgICAgICAgICAgICDgICDgHyAgICAgICAgICAgICDg4OAgIOAgICAgICAgICAgICAgHx/f3+AgICAgICAgICAgICDfH+Dg3+AgICAgICAgICAgIB8f3x/f3yAgICAgICAgICAgICDg3yAgHyAgICAgICAgICAgICCfX99f4CAgICAgICAgICAgIB9fYCCgIKAgICAgICAgICAgICCgH99fX2AgICAgICAgICAgIB/goCCgIKAgICAgICAgICAgICAfYJ9f3+AgICAgICAgICAgIB/goB9fYCAgICAgICAgICAgIB/goJ/goKAgICAgICAgICAgIB/f399fYKAgICAgICAgICAgICAf39+gX6AgICAgICAgICAgIB/fn5+gYCAgICAgICAgICAgICBgYF+gH6AgICAgICAgICAgICBgH5/fn+AgICAgICAgICAgICAfoGAgIGAgICAgICAgICAgIB+gICAgICAgICAgICAgICAgIB+fg==";
            private const string OSRS_SCIM_STAB_B64 = "AP9u/5H/gAAA/wD//4AA/5D/b2+A//8Ab2//gABwcAD/cIAAAAD/AP+AcHAAAI5xgHH/cY4AcYAA/44AjQCAjQCN/40AgAByAAByjICMc/+McwCAAIyMc3P/gIB0dAD/i4uAgIsDiwUG+YCAior19HXzgIDxihDvEe2AgBR26nZ2F4CA5Rrk4xzigIDg39533SOAgHcmiCd4h4CAK3h4LYfRgIB4MXh5M4aAgHk3OHnGhoCAhjw9PoV6gICAQnpEerpGgICAe7Z7hIR7gICAT4R7rlKEgICAqnx8g6d8gICAg4OiXn1fgICAfZyCZH19gICAaYKVgX6TgICAkIGBcYGBgICAdYCJgIB2gICAdoB2gICAgICAgIqKf4CKdYCAgICAf4CKf3WAgICAf4B1gX50gICAgIt+fnSLgYCAgICBfot0i36AgICAjIGBgX6BgICAgIFzgXOBjICAgICBjY1ygX6AgICAjY2Ncn6BgICAgHJygXJ+cYCAgICAgXF+cX5+gICAgICOgXGBcYGAgICAgH5wfoGBgYCAgICAgYF+j3CBgICAgIB+foFvgW+AgICAgJCQgZB+gYCAgICAfn5ufn6BgICAgIBugZGBgZGAgICAgIB+bW1+gW2AgICAgIBtkoFtbZKAgICAgIB+k5OBfn6AgICAgIB+gZOTbIGAgICAgIB+lH6UlJSAgICAgIB+lGuBgZSAgICAgICUgWqBlYGAgIAZGRovLxuBinOJiYmJgOPj5d/L333f4eHh4eGA4Ml0eWDhlt/f397e3oB0dHTf38WAd3d3d3eIgopwil9fd4Da2Xd3d3R9j7/VdHgogCgoh9ZfkGd6dSyHh4eAgIeHoKDQuWaZeHh4eHjRgICJbUh1Xc2AgDAwh4eHh4JlFi51knjNgIAzMzMzGDFkmxh7ysrKyoCANjYaM4OIfX15eXl5eceAgMPD4uGo4YCAeXl5xMR5Y2N7e3aDhoaAgIA+Pj4gQXd9Yp16enp6enqAgIBnZoeHRGCAgIB6eryFhUR9noKCvLd6enqAgIC5uLi1mJh9gmCFhYSEhISAgICBaSprfX2AgICzs7OzhISggqCGY2OEhISAgICAhISAgGIuXqGAgFFRUlJSUoCAg15PMVdXVFSAgICAVVVWVjNZg6JdXXx8qKenp4CAgICpqcnIgaiAgICApKSkpKOjg4N8fMWloqKhoYCAgICgoHt7oqKDpICAnp6enp6dgIBaWlqYmJicm5uAgICAgJqanZyAgIODgICAfX19fX19gHx8fHx5eX19fX2AgICAgH2Pa2tAQFiAgICAaGhoaWlpWKenp6eqgoKCgoKAgICAgIWFhYWFhYCAgICAgIKCgoJ+fnx8fKmAgIKCgoKCgoCAqampqaqrgYGBgYCAgICAgH1mlJSUlICAgICAgGpqampmZnx8fHyAgIGBgYGBgYCAg1R8fH18gYGBgYCAgICAgIWFhVR8rYCAgICAgICBa2uYmJiEhISAgICAa2tra2trU4Orq3x8gIGBgYGBgYCAgHxYWKd9p4GBgYGAgICAgICDfaN9faOBgICAgICAgJOTc7GPX559gICAgIB+fn5+foB9fWZmZoCAgG1tbW2BgYBpaYGBamuAgZJ+fn5+gICAbpFuboGCgYGBgW6AgICAgI2Ncn+Cf5GRkYCAgICAgIB2iJCQmZGRgICAgICAgICRlpGQlnh6gICAgICAgIFvb2lpb4V/f4CAgICAgH5+fpCAe4CFenqAgICAgIGBgYGBgHqFhYV6gICAgI+Pj49+fn+FhYB/eoCAgI+Pj4+Pj4CFf4V/f3qAgHBwcHBwcICAhX96hX+AgHGBgYGBgYCAgIWAhYB6hYBxcXFxcXGAgICFgHqAf4WAcXFxcXFxgICAgHp/f4V/gHJycnJycoCAgHqAhX+AgIBycnJycnKAgICFgICAhYWAcnJycnJygICAgICAgHp6gHJzc3Nzc4CAgICAgIB6eoCBgYGBc3OAgICAgIB6enp6c3Nzc3NzgICAgICAgICAgIGBgYGBgYCAgICAgH+FgIB0dHR0dHSAgICAgICAf39/e4GLi35+gICAgICAgIB6hZCKiomKioCAgICAgICAgISJiYmFhYqAgICAgICAgICAf3p+g4ODgICAgICAgICAgIB7e3t/f3+AgICAgICAgIB2dnFxcXaAhICAgICAgICAdnaAhISEf39/gICAgICAgICAgICAgICAgICAgICAgICAgICAgICAgIB/f4CAgICAd3d3d3d3hH97e3t/gICAgIiIiIiIiICAe39/gICAgIB/f39/f3+AgHt7f4R/f4CAgICAgICAgICAf3+EhH9/gHh4eHh4eICAgICAf4R7f4B5eXl5eXmAgICAgIR/e4SAgICAeXl5gICAgICAgIR7e4GFhoaGf4CAgICAgICEhH96g3p/enqAgICAgICAgH9/eXp6fnp6gICAgICAgICAf4WEhX9/gICAgICAgICAgICFhYSEgH+AgICAgICAgICAgH91fnl6hICAgICAgICAgIWFhYCAhYCAgICAgICAgICFhYWJiYV8f3+AgICAgICAhYWFhYiFgH+Af4CAgICAgIWFhYWFhIODg3+AgICAgIB/f39/f398fHyDfHyAgICAenp6enp6gH9/g4B8g4CAgHp6enp6eoCAg4ODf4OAgIB6enp6enqAgICDgIB8gHyAenp6enp6gICAgH9/fHx8fIB6eoCAgIWAgICAg4N/g3+DgIWFhYWFhYCAgICAf4ODg3+AhYWFhYWFgICAgHx8f398gICFhYWFhYWAgICAf3+Dg4ODgIWFhYWFhYCAgICAgICAg4OAf39/f39/gICAgICAf4OAgICEhISEhH+AgICAf3x8fHx/gISEhISEhICAgICAf4CAg4CAhISEhISEgICAgHyAfH9/gICEhISEhISAgICAg4B/g4N8gICAgICAgICAgICDfIODg3yAgICAgICAgICAgH98fH+Dg4CEhISEhISAgICAgIOAg3+AgISEhISEhICAgIB9gn9/fYKAhISEhISEgICAgIJ9gICCgoCEhISEhISAgICAf3+AfX+AgH9/f39/f4CAgICCgH2Af32Af39/f39/gICAgH2Agn+CgICEhICAgICAgICAf3+CgH2CgISEhISEhICAgIB/gn1/f3+AhISEhIR/gICAgIB9gn99fYJ/hISEhISAgICAgIB/f32AfYSEhH9/f4CAgICAgICCgH19goCAgICAgICAgICAgIB/fYB7fXt7e3uAgICAgICAgIB/gHt6fnt8fICAgICAgICAgICAf4ODhYWDgICAgICAgICAgICDgoKFhYOAgICAgICAgICAgIB+eXl5e4CAgICAgICAgICAf4ODhYWFfYKAgICAgICAgICDg4ODg4B9fX+AgICAgICAgIODg4ODg4KCf4CAgICAgICAg4ODg4OAgH2Cf32AgICAgICDg4ODg4N+gH6Bf4GAgICAgH9/f39/f4CBgIGAgH+AgICAg4ODg4ODgICBgYGAfoGAgICAgICAgICAgICBgYCAf3+AgHx8fHx8f4CAgICAfoGAgH+Af39/f39/gICAgIB/gH5/foF/f39/f3+AgICAgIB+gIF+gX5/f4ODg4CAgICAgICBf4CAgH+AgICAgICAgICAgIB/f36BgICAgICAgICAgICAgICAgXx6fXx8fICAgICAgICAgIB/enx7fX18gICAgICAgICAgIB+f4GBgH6AgICAgICAgICAgIB/gYCAgICAgICAgICAgICAfX18fnx9f3+AgICAgICAgICAgIB/gYB/gYGAgICAgICAgIKCgoKDgYCBf4GAgICAgICAgoKCgoKDfoGBf4CAgICAgIB9fX19fX1/gIF+foGAgICAgH9/f39/f4CBfn9/f4GAgICAgIKCgoKAgICAf39/gH+AgICAgIKCf39/f4B/gIB/f4CAgICAgIKCgoKCgoB/gICAf4CAgICAgIKCgn9/f4CAf39/gICAgICAgH9/f39/f4B/f4B/gICAgICAgH9/f39/f4B/f3+AgH+AgICAgIKCgoKCgoCAgIB/gH+AgICAgICAgICAgIB/f4CAgICAgICAgIKCgoKCgoCAgH9/gH+AgICAgICAgICAgICAgH9/f3+AgICAgICAgICAgIB/f39/f3+AgICAgH19fX19fYCAf39/gH+AgICAgICAgICAgIB/f4CAgH+AgICAgICAgICAgICAf4B/gICAgICAgICAgICAgIB/f39/f3+AgICAgICAgICAgYB/f39/f4CAgICAgIGBgYGBgYB/f39/gH+AgICAgH9/fn5+foB/gICAgH+AgICAgH5+fn5+foCAgIB/f4CAgICAgH9/f39/f4CAgICAgICAgICAgIGBgYGBgYCAgICAgICAgICAgH9/f39/gYCAgICAgICAgICAgIGBgYGBgYCAgICAgICAgICAgIGBgYGBgYCAgICAgICAgICAgIGBgYGBgYCAgICAgICAgICAgIGBgYGBgYCAgICAgICAgICAgIGBgYGBgYCAgICAgICAgICAgIGBgYGBgYCAgICAgICAgICAgH5+fg==";
            /// <summary>
            /// Static clip caches. Among these, deagleClip is filled by GetDeagleShotClip; a
            /// non-null value makes that getter skip synthesis and return the stored clip.
            /// </summary>
            private static AudioClip minigunClip, deagleClip, rpgLaunchClip, explosionClip;
            /// <summary>
            /// More static clip caches. raygunShotClip, raygunReloadClip and needlerShotClip are
            /// filled by their getters below and then reused on every later call.
            /// </summary>
            private static AudioClip reloadClackClip, reloadStartClip, reloadFinishClip, buffJingleClip, gunJingleClip, legendaryFlipClip, raygunShotClip, raygunReloadClip, needlerShotClip, needlerReloadClip, needlerSupercombineClip;
            private static AudioClip heartsteelClangClip, colossusStompClip;
            /// <summary>
            /// Single AudioSource shared by every one-shot; PlayOneShot creates it on first use.
            /// </summary>
            private static AudioSource sharedSource;



            /// <summary>
            /// Plays a weapon clip at a consistent loudness. On the first call for a given clip, it
            /// scales the clip's samples toward a target RMS of 0.20, soft-clips them and writes
            /// them back into the clip itself, so every later playback of that clip uses the
            /// levelled data. This includes playback through PlayOneShot directly. Failures during
            /// levelling are swallowed, and the clip still plays.
            /// </summary>
            public static void PlayWeaponOneShot(AudioClip clip, float vol = 0.55f)
            {
                // A null clip is dropped before any levelling or playback.
                if (clip == null) return;
                try
                {
                    // The instance ID is the key for once-per-clip processing; distinct clip
                    // objects with the same sound are levelled separately.
                    int cid = clip.GetInstanceID();
                    if (!normalizedWeaponClips.Contains(cid))
                    {
                        // The ID is recorded before the data is read, so a clip whose GetData
                        // fails or throws is never retried and keeps playing unlevelled.
                        normalizedWeaponClips.Add(cid);
                        // GetData fills interleaved samples, so the buffer needs frames times
                        // channels entries; a stereo clip of 1000 frames needs 2000 floats.
                        int totalSamples = clip.samples * clip.channels;
                        if (totalSamples > 0)
                        {
                            float[] data = new float[totalSamples];
                            // When GetData returns false, the clip stays as it is; the ID is
                            // already recorded, so it is not retried.
                            if (clip.GetData(data, 0))
                            {
                                double sumSq = 0.0;
                                int nz = 0;
                                // RMS is measured only over samples above 0.010 in magnitude, so
                                // long silent stretches do not drag the average down and cause
                                // over-amplification.
                                for (int i = 0; i < totalSamples; i++)
                                {
                                    float a = Mathf.Abs(data[i]);
                                    if (a > 0.010f) { sumSq += (double)data[i] * data[i]; nz++; }
                                }
                                // With fewer than 16 samples above the threshold, the gated
                                // average would rest on too few values, so RMS is measured over
                                // the whole clip instead.
                                if (nz < 16)
                                {
                                    sumSq = 0.0;
                                    for (int i = 0; i < totalSamples; i++) sumSq += (double)data[i] * data[i];
                                    nz = totalSamples;
                                }
                                // nz is the divisor. For example, three samples of 0.3, 0.4 and
                                // 0.5 above the threshold give sqrt(0.50 / 3), which is about
                                // 0.41.
                                float rms = nz > 0 ? Mathf.Sqrt((float)(sumSq / (double)nz)) : 0f;
                                // Skip near-silence; do not amplify decode noise floor
                                if (rms > 5.0e-4f)
                                {
                                    // The gain aims for an RMS of 0.20 but is kept between 0.20
                                    // and 3.00. For example, an RMS of 0.10 gives a gain of 2.0,
                                    // while an RMS of 0.02 would ask for 10 and is held to 3.0.
                                    float pre = Mathf.Clamp(0.20f / rms, 0.20f, 3.00f);
                                    for (int i = 0; i < totalSamples; i++)
                                    {
                                        // An extra 1.10 is applied on top of the gain. With a gain
                                        // of 2.0, an input of 0.3 becomes 0.66.
                                        float v = data[i] * pre * 1.10f;
                                        // tanh rounds off peaks instead of cutting them, and the
                                        // clamp keeps output within ±0.95. The 0.66 above becomes
                                        // about 0.578; only inputs above about 1.83 reach the
                                        // clamp.
                                        v = Mathf.Clamp((float)System.Math.Tanh((double)v), -0.95f, 0.95f);
                                        data[i] = v;
                                    }
                                    // Writing back alters the shared clip asset, which is why the
                                    // once-only ID check above matters: a second pass would add
                                    // gain and saturation again.
                                    clip.SetData(data, 0);
                                }
                            }
                        }
                    }
                }
                catch { }
                // Runs whether or not levelling happened or failed.
                PlayOneShot(clip, vol);
            }
            /// <summary>
            /// Plays a clip at the given volume on the shared source, without levelling. Exceptions
            /// are swallowed, so a failed playback is silent.
            /// </summary>
            public static void PlayOneShot(AudioClip clip, float vol)
            {
                if (clip == null) return;
                try
                {
                    // The source is built on first use. DontDestroyOnLoad keeps it alive across
                    // scene loads, so it is not rebuilt per scene.
                    if (sharedSource == null)
                    {
                        GameObject ao = new GameObject("ReelboundGunAudio");
                        UnityEngine.Object.DontDestroyOnLoad(ao);
                        sharedSource = ao.AddComponent<AudioSource>();
                        // spatialBlend 0 makes the sound fully 2D, so volume does not depend on
                        // where the listener is.
                        sharedSource.spatialBlend = 0f;
                        sharedSource.playOnAwake = false;
                    }
                    // AudioSource.PlayOneShot layers clips on the one source, so rapid shots
                    // overlap instead of cutting each other off.
                    if (sharedSource != null) sharedSource.PlayOneShot(clip, vol);
                }
                catch { }
            }


            /// <summary>
            /// Synthesizes the deagle shot once and caches it. Each sample is the sum of two
            /// pitch-falling sine layers and two decaying noise layers, shaped by tanh.
            /// </summary>
            public static AudioClip GetDeagleShotClip()
            {
                if (deagleClip != null) return deagleClip;
                // Generate a procedural "Archmage .50AE Heavyweight" shot using a heavy reflector sweep, punchy transient, and deeply shaped low thumps
                int sampleRate = 44100;
                // Length is 44100 × 0.56, giving 24696 samples.
                int length = (int)(sampleRate * 0.56f); // 560 ms heavy reflector tail decay
                float[] data = new float[length];
                // The fixed seed makes the noise, and so the clip, identical on every run.
                System.Random rnd = new System.Random(5050);
                for (int i = 0; i < length; i++)
                {
                    // t is the time in seconds of sample i; sample 22050 is t = 0.5.
                    float t = i / (float)sampleRate;
                    // Narrow-band pitch drop resonance (157Hz falling to 42Hz)
                    float body = Mathf.Sin(2f * Mathf.PI * (42f + 115f * Mathf.Exp(-t * 22f)) * t) * Mathf.Exp(-t * 7.5f) * 1.05f;
                    // Low rumble sub-harmonic boom that fades quickly
                    float rumble = Mathf.Sin(2f * Mathf.PI * (145f * Mathf.Exp(-t * 14f)) * t) * Mathf.Exp(-t * 11f) * 0.72f;
                    // Sharp, high-attack metallic transient burst core
                    float crack = ((float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-t * 42f)) * 0.85f;
                    // Noise tail decay with low frequency focus
                    float noise = ((float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-t * 6.8f)) * 0.32f;
                    // The four layers decay at different rates. At t = 0.1 the crack envelope
                    // exp(-4.2) is about 0.015, while the noise envelope exp(-0.68) is still about
                    // 0.51.
                    float sample = body + rumble + crack + noise;
                    // Amplify and tanh-clip soft for ultra-satisfying thickness
                    data[i] = Mathf.Clamp((float)System.Math.Tanh(sample * 1.65f) * 0.85f, -1f, 1f);
                }
                // Mono, 44.1 kHz, not streamed; SetData then fills the whole clip from offset 0.
                deagleClip = AudioClip.Create("DeagleShot_Heavy50AE", length, 1, sampleRate, false);
                deagleClip.SetData(data, 0);
                // The same clip object is returned on every later call.
                return deagleClip;
            }

            /// <summary>
            /// Synthesizes the raygun shot once and caches it. It is a falling two-partial tone
            /// with a decaying 52 Hz wobble, gated by a short attack, plus a noise burst and a 95
            /// Hz sub tone.
            /// </summary>
            public static AudioClip GetRaygunShotClip()
            {
                if (raygunShotClip != null) return raygunShotClip;
                // Generate the sleek Precursor/Archmage Dial-17 Raygun energy pulse (high-pitched synth downward sweep + sine hum)
                int sampleRate = 44100;
                // 44100 × 0.34 gives 14994 samples.
                int length = (int)(sampleRate * 0.34f);
                float[] data = new float[length];
                // Phases are built up sample by sample, so the pitch can change continuously
                // without jumps in the waveform.
                float phase1 = 0f, phase2 = 0f, lfoPhase = 0f;
                System.Random rnd = new System.Random(1150);
                for (int i = 0; i < length; i++)
                {
                    float t = i / (float)sampleRate;
                    // Rapid high-frequency pitch drop: 1880Hz -> 260Hz falling perfectly downward
                    float freq = 260f + (1620f * Mathf.Exp(-t * 14.5f));
                    // Sweeping LFO to create the sleek energy wow-wow synth laser
                    lfoPhase += 2f * Mathf.PI * 52f / sampleRate;
                    // The wobble depth starts at ±140 Hz and fades with exp(-6.5t), so by t = 0.3
                    // it is about ±20 Hz.
                    float lfoDepth = Mathf.Sin(lfoPhase) * 140f * Mathf.Exp(-t * 6.5f);
                    // The phase step is 2π × frequency / rate. At 1880 Hz the phase advances about
                    // 0.268 radians per sample.
                    phase1 += 2f * Mathf.PI * (freq + lfoDepth) / sampleRate;
                    // The second partial sits at 1.98 times the main pitch and has no wobble of
                    // its own.
                    phase2 += 2f * Mathf.PI * (freq * 1.98f) / sampleRate; // Harmonic for richness
                    // The tone partials are weighted 0.62 and 0.28, so the tone peaks at 0.90
                    // before shaping.
                    float wave = Mathf.Sin(phase1) * 0.62f + Mathf.Sin(phase2) * 0.28f;
                    // Hardware trigger click attack at start
                    float attack = Mathf.Min(1f, t / 0.004f) * Mathf.Exp(-t * 8.5f);
                    // The noise burst is nearly gone within about 50 ms (exp(-2.4) ≈ 0.09 at t =
                    // 0.05).
                    float noise = ((float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-t * 48f)) * 0.45f;
                    // The sub tone uses a fixed 95 Hz, so a plain t-based phase is used here.
                    float sub = Mathf.Sin(2f * Mathf.PI * 95f * t) * Mathf.Exp(-t * 15f) * 0.35f;
                    // Only the tone is gated by the attack ramp; noise and sub start at full level
                    // on the first sample.
                    float combined = (wave * attack) + noise + sub;
                    // tanh times 0.85 keeps samples within ±0.85, so the clamp never changes a
                    // value.
                    data[i] = Mathf.Clamp((float)System.Math.Tanh(combined * 1.45f) * 0.85f, -1f, 1f);
                }
                // Mono, 44.1 kHz, not streamed.
                raygunShotClip = AudioClip.Create("RaygunShot_115", length, 1, sampleRate, false);
                raygunShotClip.SetData(data, 0);
                return raygunShotClip;
            }

            /// <summary>
            /// Synthesizes the raygun reload once and caches it. Two timed windows produce sound: a
            /// falling clack from 0.06 s to 0.30 s, and a rising charge with a click from 0.50 s to
            /// the end. Everything outside these windows is silent.
            /// </summary>
            public static AudioClip GetRaygunReloadClip()
            {
                if (raygunReloadClip != null) return raygunReloadClip;
                // Generate Reload Sequence: Clip Open -> Clip Return/Slot -> Dial Charge Up/Lock
                int sampleRate = 44100;
                // 44100 × 0.85 gives 37485 samples.
                int length = (int)(sampleRate * 0.85f);
                float[] data = new float[length];
                // The noise generator is drawn from only inside the windows, so the noise values
                // depend on how many samples fall in each window.
                System.Random rnd = new System.Random(1151);
                for (int i = 0; i < length; i++)
                {
                    float t = i / (float)sampleRate;
                    // The windows never overlap, so each sample gets at most one of the two
                    // contributions.
                    float sample = 0f;
                    // 1. Clip detach frequency clack (at 0.06s)
                    if (t >= 0.06f && t < 0.30f)
                    {
                        // tc restarts at zero when the first window opens, so its envelopes begin
                        // at full strength.
                        float tc = t - 0.06f;
                        // The clack's pitch term slides from 680 down to about 603 across the 0.24
                        // s window.
                        sample += Mathf.Sin(2f * Mathf.PI * (680f - 320f * tc) * tc) * Mathf.Exp(-tc * 12f) * 0.45f;
                        sample += ((float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-tc * 55f)) * 0.35f;
                    }
                    // 2. Magazine seating locking clack (at 0.5s) + charge sweep
                    if (t >= 0.50f)
                    {
                        // tr counts from 0.50 s, and the window runs to the end of the clip, a
                        // span of 0.35 s.
                        float tr = t - 0.50f;
                        // Ascending high-pitch synth charging spin
                        sample += Mathf.Sin(2f * Mathf.PI * (340f + 780f * Mathf.Min(1f, tr * 3.2f)) * tr) * Mathf.Exp(-tr * 7.5f) * 0.55f;
                        // Final confirm lock click clack
                        sample += ((float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-tr * 65f)) * 0.45f;
                    }
                    // This path has no tanh. The peak is (0.55 + 0.45) × 0.85 = 0.85 in the second
                    // window and 0.80 × 0.85 = 0.68 in the first, so the clamp to ±1 is never
                    // reached.
                    data[i] = Mathf.Clamp(sample * 0.85f, -1f, 1f);
                }
                // Mono, 44.1 kHz, not streamed.
                raygunReloadClip = AudioClip.Create("RaygunReload_115", length, 1, sampleRate, false);
                raygunReloadClip.SetData(data, 0);
                return raygunReloadClip;
            }

            /// <summary>
            /// Synthesizes the short needler shot once and caches it. It combines a fast-falling
            /// two-partial chirp, a sharp noise snap and a longer hiss, shaped by tanh.
            /// </summary>
            public static AudioClip GetNeedlerShotClip()
            {
                if (needlerShotClip != null) return needlerShotClip;
                // Short crystalline needle shot: falling two-tone chirp over a noise snap
                int sampleRate = 44100;
                // 44100 × 0.14 gives 6174 samples.
                int length = (int)(sampleRate * 0.14f);
                float[] data = new float[length];
                float phase1 = 0f, phase2 = 0f;
                System.Random rnd = new System.Random(3301);
                for (int i = 0; i < length; i++)
                {
                    float t = i / (float)sampleRate;
                    // The pitch starts at 2800 Hz and settles toward 1150 Hz. exp(-36t) halves
                    // about every 19 ms, so by 40 ms the pitch is about 1530 Hz.
                    float freq = 1150f + 1650f * Mathf.Exp(-t * 36f);
                    phase1 += 2f * Mathf.PI * freq / sampleRate;
                    // The upper partial sits at 2.41 times the pitch, which is not a whole
                    // multiple, for a bell-like, inharmonic sound.
                    phase2 += 2f * Mathf.PI * (freq * 2.41f) / sampleRate;
                    float tone = (Mathf.Sin(phase1) * 0.55f + Mathf.Sin(phase2) * 0.30f) * Mathf.Exp(-t * 24f);
                    // The snap decays at 70 per second and the hiss at 18, so the hiss outlasts
                    // the snap. At t = 0.05 the snap envelope is about 0.03 and the hiss envelope
                    // about 0.41.
                    float snap = ((float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-t * 70f)) * 0.55f;
                    float hiss = ((float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-t * 18f)) * 0.22f;
                    float sample = tone + snap + hiss;
                    // tanh times 0.8 keeps samples within ±0.80.
                    data[i] = Mathf.Clamp((float)System.Math.Tanh(sample * 1.4f) * 0.8f, -1f, 1f);
                }
                // Mono, 44.1 kHz, not streamed.
                needlerShotClip = AudioClip.Create("NeedlerShot_Blamite", length, 1, sampleRate, false);
                needlerShotClip.SetData(data, 0);
                return needlerShotClip;
            }



            /// <summary>
            /// Further static clip slots of the same kind. As statics they are shared by every
            /// caller and outlive scene changes; the methods above do not assign any of them.
            /// </summary>
            private static AudioClip heartbeatClip;
            private static AudioClip thunderstrikeShockClip;
            private static AudioClip pirateVictoryJingleClip;
            private static AudioClip lockOnBeepClip, countdownTickClip, cardChargeClip, cardSlamBoomClip, leviathanRoarClip, leviathanScratchClip;
            private static AudioClip minigunReloadClip, deagleReloadClip, rpgReloadClip, handgunBangClip, handgunReloadClip;

            private static AudioClip thunderClip;
            private static AudioClip caseTickClip, lowAmmoClickClip;
            private static AudioClip scubaBreathClip;
            private static AudioClip prestigeOpenClip, prestigeSelectChimeClip, prestigeAscendFanfareClip;
            private static AudioClip pirateJungleMusicClip, autumnVoyageMusicClip;
            private static AudioClip energySwordIgniteClip, energySwordSlashClip, powerRingChimeClip, powerRingScatterClip;
            private static AudioClip keybladeSlashClip, keybladeFireCastClip, keybladeIceCastClip;
            private static AudioClip lancerShotClip, lancerChainsawClip, lancerOverheatClip;
            private static AudioClip pickaxeChopClip, cobblePlaceClip, portalShotClip;
            private static AudioClip hookshotFireClip, hookshotLatchClip;
            private static AudioClip awpShotClip, awpScopeClip, awpReloadClip;
            private static AudioClip handsomeJackShotClip, handsomeJackReloadClip;

            private static System.Func<int, float> dj;
            private static AudioClip hitmarkerClip;
        }

    }
}

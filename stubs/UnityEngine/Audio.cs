// Stand-in for Unity's audio: AudioClip keeps its samples; AudioSource keeps its settings and play state and outputs nothing.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data = new float[0];
        private int frames, channelCount, rate;

        public int samples => frames;
        public int channels => channelCount;
        public float length => rate > 0 ? (float)frames / rate : 0f;

        /// <summary>
        /// The stream flag is ignored and the full sample buffer is always kept, unlike Unity,
        /// where it asks for a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip
            {
                name = name,
                frames = lengthSamples,
                channelCount = channels,
                rate = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        // Interleaved samples from offsetSamples (in frames) on, wrapping round to the start.
        public bool SetData(float[] samples, int offsetSamples)
        {
            if (samples == null || data.Length == 0 || offsetSamples < 0) return false;
            int start = offsetSamples % frames * channelCount;
            for (int i = 0; i < samples.Length; i++) data[(start + i) % data.Length] = samples[i];
            return true;
        }

        public bool GetData(float[] samples, int offsetSamples)
        {
            if (samples == null || data.Length == 0 || offsetSamples < 0) return false;
            int start = offsetSamples % frames * channelCount;
            for (int i = 0; i < samples.Length; i++) samples[i] = data[(start + i) % data.Length];
            return true;
        }
    }

    // Playing runs on Time.time: a clip plays for its length, a looping one until stopped.
    public class AudioSource : Behaviour
    {
        private AudioClip current;
        private bool playing, paused;
        private float startedAt, pausedAfter;

        public AudioClip clip
        {
            get => current;
            set
            {
                if (!ReferenceEquals(value, current)) playing = false;
                current = value;
            }
        }

        /// <summary>
        /// Stored as given with no clamp, unlike Unity, which keeps volume between 0 and 1.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// Also stored unclamped here; Unity keeps it between 0 and 1.
        /// </summary>
        public float spatialBlend { get; set; }

        public bool isPlaying =>
            playing && !paused && current != null && isActiveAndEnabled && (loop || Time.time - startedAt < current.length);

        public void Play()
        {
            if (current == null) return;
            playing = true;
            paused = false;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            paused = true;
            pausedAfter = Time.time - startedAt;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt = Time.time - pausedAfter;
        }

        // One-shots mix over the source's own clip and leave its play state alone.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length * Math.Max(0.01f, Time.timeScale));
        }
    }
}

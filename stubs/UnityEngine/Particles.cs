// Stand-in for Unity's ParticleSystem (its modules, MinMaxCurve/MinMaxGradient, bursts, renderer), Gradient and AnimationCurve: settings are stored and particles are counted as they are emitted and live out their lifetime.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stores particle system settings and tracks only how many particles are alive, each one
    /// reduced to a death time that emission and bursts add. Time advances only when isPlaying,
    /// Play or Pause calls Sync.
    /// </summary>
    public enum ParticleSystemShapeType { Sphere, Cone, Box, Circle }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemRenderMode { Billboard, Mesh }

    public class ParticleSystem : Component
    {
        // Main module.
        private float duration = 5f;
        private bool looping = true;
        private bool playOnAwake = true;
        /// <summary>
        /// Speed, size, colour, rotation, gravity, shape and the over-lifetime modules are only
        /// stored. Particles here have no position, so unlike in Unity these settings change
        /// nothing.
        /// </summary>
        private MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
        private MinMaxCurve startRotationX = 0f, startRotationY = 0f, startRotationZ = 0f;
        private bool startRotation3D;
        private MinMaxGradient startColor = Color.white;
        private int maxParticles = 1000;
        private ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;

        // Emission, shape and the over-lifetime modules.
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = 10f;
        private Burst[] bursts = new Burst[0];
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        private float shapeRadius = 1f, shapeAngle = 25f;
        private Vector3 shapeScale = Vector3.one;
        private bool colorOverLifetimeEnabled, sizeOverLifetimeEnabled, rotationOverLifetimeEnabled;
        private MinMaxGradient colorOverLifetimeColor = Color.white;
        private MinMaxCurve sizeOverLifetimeSize = 1f;
        private MinMaxCurve rotationOverLifetimeZ = Mathf.PI / 4f;

        // Simulation: ageClock runs while not paused and particles die on it; systemTime is the time since Play.
        private List<float> deathTimes = new List<float>();
        private float ageClock, systemTime, emitCarry, lastSync;
        private bool playing, emitting, paused;

        internal override void OnAttached()
        {
            lastSync = Time.time;
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
            if (playOnAwake) Play(false);
        }

        internal override void OnCloned()
        {
            deathTimes = new List<float>(deathTimes);
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);

        public bool isPlaying { get { Sync(); return playing && !paused; } }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            Sync();
            if (paused) paused = false;
            else if (!playing) { playing = true; emitting = true; systemTime = 0f; emitCarry = 0f; }
            if (withChildren) foreach (ParticleSystem ps in Children()) ps.Play(false);
        }

        public void Pause(bool withChildren)
        {
            Sync();
            if (playing) paused = true;
            if (withChildren) foreach (ParticleSystem ps in Children()) ps.Pause(false);
        }

        private IEnumerable<ParticleSystem> Children()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(ps, this)) yield return ps;
        }

        // Particles born at offset seconds into a step of dt; only those still alive at its end are kept.
        private void Spawn(int count, float offset, float dt)
        {
            for (int i = 0; i < count && deathTimes.Count < maxParticles; i++)
            {
                float death = ageClock + offset + Mathf.Max(0f, startLifetime.Sample((systemTime + offset) / Mathf.Max(duration, 1e-4f)));
                if (death > ageClock + dt) deathTimes.Add(death);
            }
        }

        // Brings the simulation up to the current game time.
        private void Sync()
        {
            // Time passes only when one of isPlaying, Play or Pause runs, not every frame as in
            // Unity. A long gap is taken as one step, with the emission rate sampled once at its
            // start.
            float now = Time.time, dt = now - lastSync;
            lastSync = now;
            if (paused || dt <= 0f) return;
            float t0 = systemTime, t1 = systemTime + dt;
            if (playing && emitting && emissionEnabled)
            {
                float end = looping ? t1 : Mathf.Min(t1, duration);
                if (end > t0)
                {
                    float cycle = Mathf.Max(duration, 1e-4f);
                    float rate = Mathf.Max(0f, rateOverTime.Sample(Mathf.Repeat(t0, cycle) / cycle));
                    float carry = emitCarry + rate * (end - t0);
                    int n = (int)carry;
                    for (int i = 1; i <= n; i++) Spawn(1, (i - emitCarry) / rate, dt);
                    emitCarry = carry - n;
                    for (int k = (int)(t0 / cycle); k * cycle <= end; k++)
                    {
                        foreach (Burst b in bursts)
                        {
                            float at = k * cycle + b.time;
                            if (at >= t0 && at < end) Spawn(Mathf.RoundToInt(b.count.Sample(0f)), at - t0, dt);
                        }
                        if (!looping) break;
                    }
                }
            }
            systemTime = t1;
            ageClock += dt;
            deathTimes.RemoveAll(d => d <= ageClock);
            if (playing && !looping && systemTime >= duration)
            {
                emitting = false;
                if (deathTimes.Count == 0) playing = false;
            }
        }

        public struct Burst
        {
            internal float time;
            internal MinMaxCurve count;

            public Burst(float _time, short _count)
            {
                time = _time;
                count = _count;
            }
        }

        public struct MinMaxCurve
        {
            private readonly int mode;
            private readonly float min, max;
            private readonly AnimationCurve curve;

            public MinMaxCurve(float constant) { mode = 0; min = max = constant; curve = null; }
            public MinMaxCurve(float min, float max) { mode = 1; this.min = min; this.max = max; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = 2; min = max = multiplier; this.curve = curve; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            // A value at normalised time t; between two constants a random one.
            internal float Sample(float t) => mode == 1 ? Mathf.Lerp(min, max, Random.value) : mode == 2 && curve != null ? curve.Evaluate(t) * max : max;
        }

        public struct MinMaxGradient
        {
            private readonly int mode;
            private readonly Color min, max;
            private readonly Gradient gradient;

            public MinMaxGradient(Color color) { mode = 0; min = max = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { mode = 1; this.min = min; this.max = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { mode = 2; min = max = Color.white; this.gradient = gradient; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float duration { get => ps.duration; set => ps.duration = Mathf.Max(0.05f, value); }
            public bool loop { get => ps.looping; set => ps.looping = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public bool startRotation3D { get => ps.startRotation3D; set => ps.startRotation3D = value; }
            public MinMaxCurve startRotationX { get => ps.startRotationX; set => ps.startRotationX = value; }
            public MinMaxCurve startRotationY { get => ps.startRotationY; set => ps.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => ps.startRotationZ; set => ps.startRotationZ = value; }
            public MinMaxCurve gravityModifier { get => ps.gravityModifier; set => ps.gravityModifier = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = Math.Max(0, value); }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
            public void SetBursts(Burst[] bursts) => ps.bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
            public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.colorOverLifetimeEnabled; set => ps.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => ps.colorOverLifetimeColor; set => ps.colorOverLifetimeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.sizeOverLifetimeEnabled; set => ps.sizeOverLifetimeEnabled = value; }
            public MinMaxCurve size { get => ps.sizeOverLifetimeSize; set => ps.sizeOverLifetimeSize = value; }
        }

        public struct RotationOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal RotationOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.rotationOverLifetimeEnabled; set => ps.rotationOverLifetimeEnabled = value; }
            public MinMaxCurve z { get => ps.rotationOverLifetimeZ; set => ps.rotationOverLifetimeZ = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public Mesh mesh { get; set; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        private GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(this.colorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(this.alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }
    }

    public class AnimationCurve
    {
        private readonly List<(float time, float value)> keys = new List<(float, float)>();

        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < keys.Count && keys[i].time < time) i++;
            if (i < keys.Count && keys[i].time == time) return -1;
            keys.Insert(i, (time, value));
            return i;
        }

        // Linear between keys, held flat before the first and after the last.
        public float Evaluate(float time)
        {
            // Unity interpolates between keys with smooth tangents by default, so values between
            // keys differ from the straight-line blend used here.
            if (keys.Count == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 0; i < keys.Count - 1; i++)
            {
                if (time < keys[i + 1].time)
                    return Mathf.Lerp(keys[i].value, keys[i + 1].value, (time - keys[i].time) / (keys[i + 1].time - keys[i].time));
            }
            return keys[keys.Count - 1].value;
        }
    }
}

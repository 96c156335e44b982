// Stand-in for UnityEngine's ParticleSystem, its modules, MinMaxCurve and MinMaxGradient (particles counted and aged with Time, nothing drawn), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        // ---------------- value types ----------------
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constantMax;
                    case ParticleSystemCurveMode.TwoConstants: return constantMin + (constantMax - constantMin) * lerpFactor;
                    case ParticleSystemCurveMode.Curve: return (curveMax != null ? curveMax.Evaluate(time) : 0f) * curveMultiplier;
                    default:
                        float a = curveMin != null ? curveMin.Evaluate(time) : 0f, b = curveMax != null ? curveMax.Evaluate(time) : 0f;
                        return (a + (b - a) * lerpFactor) * curveMultiplier;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>
        /// A burst holds only a time and a count, so it fires once per cycle; Unity's bursts can
        /// also repeat within a cycle through a cycle count and interval, and can fire with a
        /// probability.
        /// </summary>
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
        }

        /// <summary>A position, velocity or lifetime set here overrides the system's own start value for the emitted particles.</summary>
        public struct EmitParams
        {
            internal bool hasPosition, hasVelocity, hasLifetime;
            Vector3 m_Position, m_Velocity;
            float m_Lifetime;
            public Vector3 position { get => m_Position; set { m_Position = value; hasPosition = true; } }
            public bool applyShapeToPosition { get; set; }
            public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; hasVelocity = true; } }
            public float startLifetime { get => m_Lifetime; set { m_Lifetime = value; hasLifetime = true; } }
            public float startSize { get; set; }
            public Vector3 rotation3D { get; set; }
            public Color32 startColor { get; set; }
        }

        // ---------------- settings (copied per system when an Instantiate clone first touches them) ----------------
        [Serializable]
        internal sealed class Settings
        {
            [NonSerialized] public object Owner;
            // main
            public float duration = 5f;
            // Unity's new systems loop; a system that stands in for an unset prefab reference is taken as a one-shot,
            // so code waiting for it to finish goes on.
            public bool loop = false;
            public bool playOnAwake = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = new Color(1, 1, 1, 1);
            public float simulationSpeed = 1f;
            public bool useUnscaledTime;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            // emission
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public Burst[] bursts = new Burst[0];
            // shape
            public bool shapeEnabled = true;
            public float radius = 1f;
            public Vector3 shapePosition, shapeScale = new Vector3(1, 1, 1);
            // lights
            public bool lightsEnabled;
            public MinMaxCurve lightIntensity = 1f;

            public Settings Copy(object owner)
            {
                var s = (Settings)MemberwiseClone();
                s.bursts = (Burst[])bursts.Clone();
                s.Owner = owner;
                return s;
            }
        }

        /// <summary>Live state: which particles exist and where playback stands.</summary>
        internal sealed class Runtime
        {
            public int Owner;
            public readonly List<Particle> Particles = new List<Particle>();
            public bool Playing, Paused, Emitting;
            public float Time;          // playback position in the current cycle
            public float LastClock = float.NaN;
            public float EmitAccumulator;
        }

        // Particles draw their random start values from their own generator, so the game's Random sequence is untouched.
        static readonly System.Random s_Rng = new System.Random(0x5eed);
        static float Rnd() { lock (s_Rng) return (float)s_Rng.NextDouble(); }

        Settings m_Settings = new Settings();
        [NonSerialized] Runtime m_Runtime;

        public ParticleSystem() { m_Settings.Owner = this; }

        internal Settings S
        {
            get
            {
                if (!ReferenceEquals(m_Settings.Owner, this)) m_Settings = m_Settings.Copy(this);
                return m_Settings;
            }
        }
        Runtime R
        {
            get
            {
                // Live particles belong to this instance only: an Instantiate clone starts with none.
                if (m_Runtime == null || m_Runtime.Owner != GetInstanceID()) m_Runtime = new Runtime { Owner = GetInstanceID() };
                return m_Runtime;
            }
        }

        // ---------------- simulation ----------------
        float Clock => S.useUnscaledTime ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time;

        /// <summary>Brings the particles up to the current time: ages them, drops the dead, emits by rate and bursts.</summary>
        void Sync()
        {
            // Nothing advances between calls, because particles catch up only when a public member
            // of this system is read or called, while Unity simulates every frame.
            var r = R;
            float now = Clock;
            if (float.IsNaN(r.LastClock)) { r.LastClock = now; return; }
            float dt = now - r.LastClock;
            r.LastClock = now;
            if (dt <= 0f || r.Paused) return;
            // Long gaps between reads are simulated in short steps, so particles born during the gap age from their birth.
            float left = dt * Math.Max(0f, S.simulationSpeed);
            float step = Math.Max(1f / 30f, left / 300f);
            while (left > 1e-7f) { float d = Math.Min(step, left); Advance(d); left -= d; }
        }

        void Advance(float dt)
        {
            var r = R; var s = S;
            // age and move
            for (int i = r.Particles.Count - 1; i >= 0; i--)
            {
                var p = r.Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { r.Particles.RemoveAt(i); continue; }
                if (p.velocity.x != 0f || p.velocity.y != 0f || p.velocity.z != 0f) p.position += p.velocity * dt;
                r.Particles[i] = p;
            }
            if (!r.Playing) return;
            if (r.Emitting)
            {
                float t0 = r.Time, t1 = r.Time + dt;
                float end = s.loop ? t1 : Math.Min(t1, s.duration);
                if (s.emissionEnabled && end > t0)
                {
                    float rate = s.rateOverTime.Evaluate(s.duration > 0f ? (t0 % s.duration) / s.duration : 0f, 0.5f);
                    r.EmitAccumulator += rate * (end - t0);
                    int n = (int)Math.Floor(r.EmitAccumulator + 1e-4f);
                    if (n > 0) { r.EmitAccumulator -= n; EmitInternal(n, null); }
                    // bursts within this cycle
                    var bursts = s.bursts;
                    for (int b = 0; b < bursts.Length; b++)
                    {
                        float bt = bursts[b].time;
                        float cycleT0 = s.duration > 0f && s.loop ? t0 % s.duration : t0;
                        float cycleT1 = cycleT0 + (end - t0);
                        // Burst counts are taken at the midpoint (lerp factor 0.5) of a
                        // two-constant or two-curve setting, where Unity picks a random value
                        // between the two.
                        if (bt >= cycleT0 && bt < cycleT1) EmitInternal((int)Math.Round(bursts[b].count.Evaluate(0f, 0.5f)), null);
                    }
                }
                r.Time = t1;
                if (!s.loop && r.Time >= s.duration) r.Emitting = false;
            }
            else r.Time += dt;
            // A stopped system stays "playing" until its last particle has died, as in Unity.
            if (!r.Emitting && r.Particles.Count == 0) { r.Playing = false; r.Time = 0f; }
        }

        Vector3 EmitOrigin => S.simulationSpace == ParticleSystemSimulationSpace.World && transform != null ? transform.position : Vector3.zero;

        /// <summary>
        /// Every particle starts at the origin, or at the transform's position in world space, and
        /// moves along local +z or the transform's forward; the shape module's settings are stored
        /// but never read here, while Unity spreads emission over the shape.
        /// </summary>
        void EmitInternal(int count, EmitParams? ep)
        {
            var r = R; var s = S;
            float norm = s.duration > 0f ? Math.Clamp(r.Time / s.duration, 0f, 1f) : 0f;
            for (int i = 0; i < count && r.Particles.Count < s.maxParticles; i++)
            {
                float life = s.startLifetime.Evaluate(norm, Rnd());
                var dir = transform != null && s.simulationSpace == ParticleSystemSimulationSpace.World ? transform.forward : new Vector3(0, 0, 1);
                var p = new Particle
                {
                    position = EmitOrigin,
                    velocity = dir * s.startSpeed.Evaluate(norm, Rnd()),
                    remainingLifetime = life,
                };
                // Only the position, velocity and lifetime of the EmitParams are applied;
                // startSize, startColor, rotation3D and applyShapeToPosition are dropped, whereas
                // Unity applies each of them.
                if (ep.HasValue)
                {
                    var e = ep.Value;
                    if (e.hasPosition) p.position = e.position;
                    if (e.hasVelocity) p.velocity = e.velocity;
                    if (e.hasLifetime) p.remainingLifetime = e.startLifetime;
                }
                if (p.remainingLifetime > 0f) r.Particles.Add(p);
            }
        }

        IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (!withChildren || gameObject == null) { yield return this; yield break; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) yield return ps;
        }

        // Engine messages: a system with playOnAwake starts when it is enabled, and stops and clears when disabled.
        void OnEnable() { if (S.playOnAwake) PlaySelf(); }
        void OnDisable() { var r = R; r.Particles.Clear(); r.Playing = r.Emitting = r.Paused = false; r.Time = 0f; }

        // ---------------- playback ----------------
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var ps in Targets(withChildren)) ps.PlaySelf(); }
        void PlaySelf()
        {
            Sync();
            var r = R;
            if (r.Paused) { r.Paused = false; r.LastClock = Clock; return; }
            if (r.Playing && r.Emitting) return;
            r.Playing = true; r.Emitting = true; r.Time = 0f; r.EmitAccumulator = 0f; r.LastClock = Clock;
            // Bursts at time zero fire at once.
            foreach (var b in S.bursts) if (b.time <= 0f && S.emissionEnabled) EmitInternal((int)Math.Round(b.count.Evaluate(0f, 0.5f)), null);
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.Sync();
                var r = ps.R;
                r.Emitting = false; r.Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) r.Particles.Clear();
                if (r.Particles.Count == 0) { r.Playing = false; r.Time = 0f; }
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var ps in Targets(withChildren)) { ps.Sync(); if (ps.R.Playing) ps.R.Paused = true; } }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var ps in Targets(withChildren)) { ps.Sync(); ps.R.Particles.Clear(); if (!ps.R.Emitting) ps.R.Playing = false; } }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Targets(withChildren)) { ps.Sync(); var r = ps.R; if ((r.Playing && r.Emitting) || r.Particles.Count > 0) return true; }
            return false;
        }
        public void Emit(EmitParams emitParams, int count) { Sync(); EmitInternal(count, emitParams); }

        public bool isPlaying { get { Sync(); return R.Playing && !R.Paused; } }
        public int particleCount { get { Sync(); return R.Particles.Count; } }
        public float time { get { Sync(); return R.Time; } set { Sync(); R.Time = Math.Max(0f, value); } }

        // ---------------- obsolete top-level accessors ----------------
        public Color startColor { get => S.startColor.color; set { var g = S.startColor; g.color = value; S.startColor = g; } }

        // ---------------- modules ----------------
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public LightsModule lights => new LightsModule(this);

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public float startLifetimeMultiplier { get => Mult(S.startLifetime); set => S.startLifetime = SetMult(S.startLifetime, value); }
            public MinMaxCurve startSpeed { get => S.startSpeed; set => S.startSpeed = value; }
            public MinMaxCurve startSize { get => S.startSize; set => S.startSize = value; }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => S.simulationSpace; set => S.simulationSpace = value; }

            // The multiplier of a curve mode is its curveMultiplier; of a constant mode, the constant itself.
            static float Mult(MinMaxCurve c) => c.mode == ParticleSystemCurveMode.Constant || c.mode == ParticleSystemCurveMode.TwoConstants ? c.constantMax : c.curveMultiplier;
            static MinMaxCurve SetMult(MinMaxCurve c, float v)
            {
                if (c.mode == ParticleSystemCurveMode.Constant) c.constantMax = v;
                else if (c.mode == ParticleSystemCurveMode.TwoConstants) { float old = c.constantMax; c.constantMin = old != 0f ? c.constantMin * v / old : c.constantMin; c.constantMax = v; }
                else c.curveMultiplier = v;
                return c;
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_PS;
            internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.emissionEnabled; set => S.emissionEnabled = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_PS;
            internal ShapeModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.shapeEnabled; set => S.shapeEnabled = value; }
            public float radius { get => S.radius; set => S.radius = value; }
            public Vector3 position { get => S.shapePosition; set => S.shapePosition = value; }
            public Vector3 scale { get => S.shapeScale; set => S.shapeScale = value; }
        }

        /// <summary>
        /// Both values are only stored and no lights are made, unlike Unity's lights module, which
        /// attaches real-time lights to a share of the particles.
        /// </summary>
        public struct LightsModule
        {
            readonly ParticleSystem m_PS;
            internal LightsModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.lightsEnabled; set => S.lightsEnabled = value; }
            public MinMaxCurve intensity { get => S.lightIntensity; set => S.lightIntensity = value; }
        }
    }
}

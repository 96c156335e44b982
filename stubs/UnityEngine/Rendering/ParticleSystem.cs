// Stand-in for UnityEngine's ParticleSystem, its modules, MinMaxCurve/MinMaxGradient and ParticleSystemRenderer (particles counted and aged with Time, nothing drawn), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float sortingFudge { get; set; }
        public Vector3 pivot { get; set; }
        public bool enableGPUInstancing { get; set; } = true;
        internal override bool TryGetLocalBounds(out Bounds b) { b = default; return false; }
    }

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
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }

            public float Evaluate(float time) => Evaluate(time, 1f);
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
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }

            public Color Evaluate(float time) => Evaluate(time, 1f);
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.Color: return colorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient:
                    case ParticleSystemGradientMode.RandomColor: return gradientMax != null ? gradientMax.Evaluate(time) : new Color(1, 1, 1, 1);
                    default:
                        Color a = gradientMin != null ? gradientMin.Evaluate(time) : new Color(1, 1, 1, 1), b = gradientMax != null ? gradientMax.Evaluate(time) : new Color(1, 1, 1, 1);
                        return Color.Lerp(a, b, lerpFactor);
                }
            }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public short minCount { get => (short)count.constantMin; set => count = new MinMaxCurve(value, maxCount); }
            public short maxCount { get => (short)count.constantMax; set => count = new MinMaxCurve(minCount, value); }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
            public Burst(float time, short minCount, short maxCount) : this() { this.time = time; count = new MinMaxCurve(minCount, maxCount); cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 animatedVelocity => Vector3.zero;
            public Vector3 totalVelocity => velocity;
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public uint randomSeed { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public float GetCurrentSize(ParticleSystem system) => startSize;
            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
        }

        /// <summary>Each value that is set here overrides the system's own start value for the emitted particles.</summary>
        public struct EmitParams
        {
            internal bool hasPosition, hasVelocity, hasLifetime, hasColor, hasSize, hasSize3D, hasRotation, hasRotation3D, hasAngular, hasAngular3D, hasSeed;
            Vector3 m_Position, m_Velocity, m_Size3D, m_Rotation3D, m_Angular3D;
            float m_Lifetime, m_Size, m_Rotation, m_Angular;
            Color32 m_Color;
            uint m_Seed;
            public Particle particle { get; set; }
            public Vector3 position { get => m_Position; set { m_Position = value; hasPosition = true; } }
            public bool applyShapeToPosition { get; set; }
            public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; hasVelocity = true; } }
            public float startLifetime { get => m_Lifetime; set { m_Lifetime = value; hasLifetime = true; } }
            public float startSize { get => m_Size; set { m_Size = value; hasSize = true; } }
            public Vector3 startSize3D { get => m_Size3D; set { m_Size3D = value; hasSize3D = true; } }
            public Vector3 axisOfRotation { get; set; }
            public float rotation { get => m_Rotation; set { m_Rotation = value; hasRotation = true; } }
            public Vector3 rotation3D { get => m_Rotation3D; set { m_Rotation3D = value; hasRotation3D = true; } }
            public float angularVelocity { get => m_Angular; set { m_Angular = value; hasAngular = true; } }
            public Vector3 angularVelocity3D { get => m_Angular3D; set { m_Angular3D = value; hasAngular3D = true; } }
            public Color32 startColor { get => m_Color; set { m_Color = value; hasColor = true; } }
            public uint randomSeed { get => m_Seed; set { m_Seed = value; hasSeed = true; } }
            public void ResetPosition() => hasPosition = false;
            public void ResetVelocity() => hasVelocity = false;
            public void ResetStartLifetime() => hasLifetime = false;
            public void ResetStartColor() => hasColor = false;
            public void ResetStartSize() => hasSize = hasSize3D = false;
            public void ResetRotation() => hasRotation = hasRotation3D = false;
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
            public bool prewarm;
            public bool playOnAwake = true;
            public MinMaxCurve startDelay = 0f;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotation = 0f;
            public MinMaxGradient startColor = new Color(1, 1, 1, 1);
            public MinMaxCurve gravityModifier = 0f;
            public float simulationSpeed = 1f;
            public bool useUnscaledTime;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public Transform customSimulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
            public bool startSize3D, startRotation3D;
            public float flipRotation;
            // emission
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public MinMaxCurve rateOverDistance = 0f;
            public Burst[] bursts = new Burst[0];
            // shape
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, radiusThickness = 1f, angle = 25f, arc = 360f, length = 5f, donutRadius = 0.2f, randomDirectionAmount, sphericalDirectionAmount, normalOffset;
            public Vector3 shapePosition, shapeRotation, shapeScale = new Vector3(1, 1, 1), boxThickness;
            public bool alignToDirection;
            public Mesh shapeMesh;
            public MeshRenderer shapeMeshRenderer;
            public SkinnedMeshRenderer shapeSkinnedMeshRenderer;
            // lights
            public bool lightsEnabled;
            public float lightsRatio;
            public Light light;
            public bool useRandomDistribution = true, useParticleColor = true, sizeAffectsRange = true, alphaAffectsIntensity = true;
            public MinMaxCurve lightRange = 1f, lightIntensity = 1f;
            public int maxLights = 20;
            // velocity / colour / size over lifetime
            public bool velocityEnabled;
            public MinMaxCurve velX = 0f, velY = 0f, velZ = 0f, speedModifier = 1f;
            public ParticleSystemSimulationSpace velSpace = ParticleSystemSimulationSpace.Local;
            public bool colorEnabled;
            public MinMaxGradient colorOverLifetime = new Color(1, 1, 1, 1);
            public bool sizeEnabled;
            public MinMaxCurve sizeOverLifetime = 1f;
            public bool noiseEnabled;
            public float noiseStrength = 1f, noiseFrequency = 0.5f;
            public bool collisionEnabled, trailsEnabled, subEmittersEnabled, textureSheetEnabled;
            public bool useAutoRandomSeed = true;
            public uint randomSeed;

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
            public int NextBurst;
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

        void EmitInternal(int count, EmitParams? ep)
        {
            var r = R; var s = S;
            float norm = s.duration > 0f ? Math.Clamp(r.Time / s.duration, 0f, 1f) : 0f;
            for (int i = 0; i < count && r.Particles.Count < s.maxParticles; i++)
            {
                float life = s.startLifetime.Evaluate(norm, Rnd());
                var dir = transform != null && s.simulationSpace == ParticleSystemSimulationSpace.World ? transform.forward : new Vector3(0, 0, 1);
                var c = s.startColor.Evaluate(norm, Rnd());
                var p = new Particle
                {
                    position = EmitOrigin,
                    velocity = dir * s.startSpeed.Evaluate(norm, Rnd()),
                    startLifetime = life, remainingLifetime = life,
                    startSize = s.startSize.Evaluate(norm, Rnd()),
                    startColor = new Color32((byte)Math.Round(Math.Clamp(c.r, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.g, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.b, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.a, 0f, 1f) * 255f)),
                    rotation = s.startRotation.Evaluate(norm, Rnd()),
                };
                if (ep.HasValue)
                {
                    var e = ep.Value;
                    if (e.hasPosition) p.position = e.position;
                    if (e.hasVelocity) p.velocity = e.velocity;
                    if (e.hasLifetime) { p.startLifetime = e.startLifetime; p.remainingLifetime = e.startLifetime; }
                    if (e.hasSize) p.startSize = e.startSize;
                    if (e.hasSize3D) p.startSize3D = e.startSize3D;
                    if (e.hasColor) p.startColor = e.startColor;
                    if (e.hasRotation) p.rotation = e.rotation;
                    if (e.hasRotation3D) p.rotation3D = e.rotation3D;
                    if (e.hasAngular) p.angularVelocity = e.angularVelocity;
                    if (e.hasAngular3D) p.angularVelocity3D = e.angularVelocity3D;
                    if (e.hasSeed) p.randomSeed = e.randomSeed;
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
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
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
        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in Targets(withChildren))
            {
                var r = ps.R;
                if (restart) { r.Particles.Clear(); r.Time = 0f; r.EmitAccumulator = 0f; }
                r.Playing = true; r.Emitting = true; r.Paused = true; r.LastClock = ps.Clock;
                ps.Advance(t);
            }
        }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Targets(withChildren)) { ps.Sync(); var r = ps.R; if ((r.Playing && r.Emitting) || r.Particles.Count > 0) return true; }
            return false;
        }
        public void Emit(int count) { Sync(); EmitInternal(count, null); }
        public void Emit(EmitParams emitParams, int count) { Sync(); EmitInternal(count, emitParams); }
        public void TriggerSubEmitter(int subEmitterIndex) { }

        public bool isPlaying { get { Sync(); return R.Playing && !R.Paused; } }
        public bool isEmitting { get { Sync(); return R.Playing && R.Emitting && !R.Paused; } }
        public bool isStopped { get { Sync(); return !R.Playing; } }
        public bool isPaused { get { Sync(); return R.Paused; } }
        public int particleCount { get { Sync(); return R.Particles.Count; } }
        public float time { get { Sync(); return R.Time; } set { Sync(); R.Time = Math.Max(0f, value); } }
        public float totalTime => time;
        public bool useAutoRandomSeed { get => S.useAutoRandomSeed; set => S.useAutoRandomSeed = value; }
        public uint randomSeed { get => S.randomSeed; set => S.randomSeed = value; }
        public bool proceduralSimulationSupported => true;

        public int GetParticles(Particle[] particles) => GetParticles(particles, particles?.Length ?? 0, 0);
        public int GetParticles(Particle[] particles, int size) => GetParticles(particles, size, 0);
        public int GetParticles(Particle[] particles, int size, int offset)
        {
            if (particles == null) return 0;
            Sync();
            var list = R.Particles;
            int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), list.Count - offset));
            for (int i = 0; i < n; i++) particles[i] = list[offset + i];
            return n;
        }
        public void SetParticles(Particle[] particles) => SetParticles(particles, particles?.Length ?? 0, 0);
        public void SetParticles(Particle[] particles, int size) => SetParticles(particles, size, 0);
        public void SetParticles(Particle[] particles, int size, int offset)
        {
            Sync();
            var list = R.Particles;
            if (particles == null) return;
            int n = Math.Min(size, particles.Length);
            list.RemoveRange(Math.Min(offset, list.Count), list.Count - Math.Min(offset, list.Count));
            for (int i = 0; i < n && list.Count < S.maxParticles; i++) if (particles[i].remainingLifetime > 0f) list.Add(particles[i]);
        }

        // ---------------- obsolete top-level accessors ----------------
        public Color startColor { get => S.startColor.color; set { var g = S.startColor; g.color = value; S.startColor = g; } }
        public float startSize { get => S.startSize.constant; set => S.startSize = value; }
        public float startLifetime { get => S.startLifetime.constant; set => S.startLifetime = value; }
        public float startSpeed { get => S.startSpeed.constant; set => S.startSpeed = value; }
        public float startDelay { get => S.startDelay.constant; set => S.startDelay = value; }
        public float startRotation { get => S.startRotation.constant; set => S.startRotation = value; }
        public float playbackSpeed { get => S.simulationSpeed; set => S.simulationSpeed = value; }
        public float emissionRate { get => S.rateOverTime.constant; set => S.rateOverTime = value; }
        public bool enableEmission { get => S.emissionEnabled; set => S.emissionEnabled = value; }
        public bool loop { get => S.loop; set => S.loop = value; }
        public bool playOnAwake { get => S.playOnAwake; set => S.playOnAwake = value; }
        public float duration => S.duration;
        public float gravityModifier { get => S.gravityModifier.constant; set => S.gravityModifier = value; }
        public int maxParticles { get => S.maxParticles; set => S.maxParticles = value; }
        public ParticleSystemSimulationSpace simulationSpace { get => S.simulationSpace; set => S.simulationSpace = value; }

        // ---------------- modules ----------------
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public LightsModule lights => new LightsModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public float duration { get => S.duration; set => S.duration = Math.Max(0.05f, value); }
            public bool loop { get => S.loop; set => S.loop = value; }
            public bool prewarm { get => S.prewarm; set => S.prewarm = value; }
            public bool playOnAwake { get => S.playOnAwake; set => S.playOnAwake = value; }
            public MinMaxCurve startDelay { get => S.startDelay; set => S.startDelay = value; }
            public float startDelayMultiplier { get => S.startDelay.constant; set { var c = S.startDelay; c.constant = value; S.startDelay = c; } }
            public MinMaxCurve startLifetime { get => S.startLifetime; set => S.startLifetime = value; }
            public float startLifetimeMultiplier { get => Mult(S.startLifetime); set => S.startLifetime = SetMult(S.startLifetime, value); }
            public MinMaxCurve startSpeed { get => S.startSpeed; set => S.startSpeed = value; }
            public float startSpeedMultiplier { get => Mult(S.startSpeed); set => S.startSpeed = SetMult(S.startSpeed, value); }
            public MinMaxCurve startSize { get => S.startSize; set => S.startSize = value; }
            public float startSizeMultiplier { get => Mult(S.startSize); set => S.startSize = SetMult(S.startSize, value); }
            public bool startSize3D { get => S.startSize3D; set => S.startSize3D = value; }
            public MinMaxCurve startRotation { get => S.startRotation; set => S.startRotation = value; }
            public float startRotationMultiplier { get => Mult(S.startRotation); set => S.startRotation = SetMult(S.startRotation, value); }
            public bool startRotation3D { get => S.startRotation3D; set => S.startRotation3D = value; }
            public float flipRotation { get => S.flipRotation; set => S.flipRotation = value; }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
            public MinMaxCurve gravityModifier { get => S.gravityModifier; set => S.gravityModifier = value; }
            public float gravityModifierMultiplier { get => Mult(S.gravityModifier); set => S.gravityModifier = SetMult(S.gravityModifier, value); }
            public float simulationSpeed { get => S.simulationSpeed; set => S.simulationSpeed = value; }
            public bool useUnscaledTime { get => S.useUnscaledTime; set => S.useUnscaledTime = value; }
            public int maxParticles { get => S.maxParticles; set => S.maxParticles = Math.Max(0, value); }
            public ParticleSystemSimulationSpace simulationSpace { get => S.simulationSpace; set => S.simulationSpace = value; }
            public Transform customSimulationSpace { get => S.customSimulationSpace; set => S.customSimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => S.scalingMode; set => S.scalingMode = value; }
            public ParticleSystemStopAction stopAction { get => S.stopAction; set => S.stopAction = value; }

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
            public MinMaxCurve rateOverTime { get => S.rateOverTime; set => S.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => S.rateOverTime.constant; set { var c = S.rateOverTime; c.constant = value; S.rateOverTime = c; } }
            public MinMaxCurve rateOverDistance { get => S.rateOverDistance; set => S.rateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => S.rateOverDistance.constant; set { var c = S.rateOverDistance; c.constant = value; S.rateOverDistance = c; } }
            public int burstCount { get => S.bursts.Length; set { var b = S.bursts; Array.Resize(ref b, Math.Max(0, value)); S.bursts = b; } }
            public void SetBursts(Burst[] bursts) => S.bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone();
            public void SetBursts(Burst[] bursts, int size) { var b = new Burst[Math.Min(size, bursts?.Length ?? 0)]; if (bursts != null) Array.Copy(bursts, b, b.Length); S.bursts = b; }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts?.Length ?? 0, S.bursts.Length); if (n > 0) Array.Copy(S.bursts, bursts, n); return n; }
            public Burst GetBurst(int index) => S.bursts[index];
            public void SetBurst(int index, Burst burst) { var b = (Burst[])S.bursts.Clone(); b[index] = burst; S.bursts = b; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_PS;
            internal ShapeModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.shapeEnabled; set => S.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => S.shapeType; set => S.shapeType = value; }
            public float radius { get => S.radius; set => S.radius = value; }
            public float radiusThickness { get => S.radiusThickness; set => S.radiusThickness = value; }
            public float angle { get => S.angle; set => S.angle = value; }
            public float arc { get => S.arc; set => S.arc = value; }
            public float length { get => S.length; set => S.length = value; }
            public float donutRadius { get => S.donutRadius; set => S.donutRadius = value; }
            public Vector3 position { get => S.shapePosition; set => S.shapePosition = value; }
            public Vector3 rotation { get => S.shapeRotation; set => S.shapeRotation = value; }
            public Vector3 scale { get => S.shapeScale; set => S.shapeScale = value; }
            public Vector3 boxThickness { get => S.boxThickness; set => S.boxThickness = value; }
            public bool alignToDirection { get => S.alignToDirection; set => S.alignToDirection = value; }
            public float randomDirectionAmount { get => S.randomDirectionAmount; set => S.randomDirectionAmount = value; }
            public float sphericalDirectionAmount { get => S.sphericalDirectionAmount; set => S.sphericalDirectionAmount = value; }
            public float normalOffset { get => S.normalOffset; set => S.normalOffset = value; }
            public Mesh mesh { get => S.shapeMesh; set => S.shapeMesh = value; }
            public MeshRenderer meshRenderer { get => S.shapeMeshRenderer; set => S.shapeMeshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => S.shapeSkinnedMeshRenderer; set => S.shapeSkinnedMeshRenderer = value; }
        }

        public struct LightsModule
        {
            readonly ParticleSystem m_PS;
            internal LightsModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.lightsEnabled; set => S.lightsEnabled = value; }
            public float ratio { get => S.lightsRatio; set => S.lightsRatio = value; }
            public Light light { get => S.light; set => S.light = value; }
            public bool useRandomDistribution { get => S.useRandomDistribution; set => S.useRandomDistribution = value; }
            public bool useParticleColor { get => S.useParticleColor; set => S.useParticleColor = value; }
            public bool sizeAffectsRange { get => S.sizeAffectsRange; set => S.sizeAffectsRange = value; }
            public bool alphaAffectsIntensity { get => S.alphaAffectsIntensity; set => S.alphaAffectsIntensity = value; }
            public MinMaxCurve range { get => S.lightRange; set => S.lightRange = value; }
            public float rangeMultiplier { get => S.lightRange.constant; set { var c = S.lightRange; c.constant = value; S.lightRange = c; } }
            public MinMaxCurve intensity { get => S.lightIntensity; set => S.lightIntensity = value; }
            public float intensityMultiplier { get => S.lightIntensity.constant; set { var c = S.lightIntensity; c.constant = value; S.lightIntensity = c; } }
            public int maxLights { get => S.maxLights; set => S.maxLights = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.velocityEnabled; set => S.velocityEnabled = value; }
            public MinMaxCurve x { get => S.velX; set => S.velX = value; }
            public MinMaxCurve y { get => S.velY; set => S.velY = value; }
            public MinMaxCurve z { get => S.velZ; set => S.velZ = value; }
            public MinMaxCurve speedModifier { get => S.speedModifier; set => S.speedModifier = value; }
            public ParticleSystemSimulationSpace space { get => S.velSpace; set => S.velSpace = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            internal ColorOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.colorEnabled; set => S.colorEnabled = value; }
            public MinMaxGradient color { get => S.colorOverLifetime; set => S.colorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            internal SizeOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.sizeEnabled; set => S.sizeEnabled = value; }
            public MinMaxCurve size { get => S.sizeOverLifetime; set => S.sizeOverLifetime = value; }
            public float sizeMultiplier { get => S.sizeOverLifetime.constant; set { var c = S.sizeOverLifetime; c.constant = value; S.sizeOverLifetime = c; } }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem m_PS;
            internal NoiseModule(ParticleSystem ps) { m_PS = ps; }
            Settings S => m_PS.S;
            public bool enabled { get => S.noiseEnabled; set => S.noiseEnabled = value; }
            public float strengthMultiplier { get => S.noiseStrength; set => S.noiseStrength = value; }
            public float frequency { get => S.noiseFrequency; set => S.noiseFrequency = value; }
        }
    }

    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
}

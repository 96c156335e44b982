// Stand-in for UnityEngine's Animator, AnimatorStateInfo, Animation/AnimationState, AnimationClip and RuntimeAnimatorController (parameters kept, state time advances with Time, nothing posed), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; } = "";
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; } = SendMessageOptions.RequireReceiver;
        public AnimationEvent() { }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;
        [SerializeField] float m_FrameRate = 60f;
        [SerializeField] bool m_Loop;
        [NonSerialized] List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public AnimationClip() { }
        public float length => m_Length;
        public float frameRate { get => m_FrameRate; set => m_FrameRate = value; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => m_Loop;
        public bool empty => m_Length <= 0f;
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events { get => (m_Events ??= new List<AnimationEvent>()).ToArray(); set => m_Events = value == null ? new List<AnimationEvent>() : new List<AnimationEvent>(value); }
        public void AddEvent(AnimationEvent evt) { if (evt != null) (m_Events ??= new List<AnimationEvent>()).Add(evt); }
        public void SampleAnimation(GameObject go, float time) { }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve != null && curve.length > 0) m_Length = Math.Max(m_Length, curve[curve.length - 1].time);
        }
        public void ClearCurves() { }
        public void EnsureQuaternionContinuity() { }
        /// <summary>Sets the clip's length and looping, the two things the stand-in animators read.</summary>
        public void SetTiming(float length, bool loop) { m_Length = Math.Max(0f, length); m_Loop = loop; }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_Clips = new AnimationClip[0];
        public AnimationClip[] animationClips { get => (AnimationClip[])m_Clips.Clone(); set => m_Clips = value == null ? new AnimationClip[0] : (AnimationClip[])value.Clone(); }
        internal AnimationClip FindClip(string stateName)
        {
            foreach (var c in m_Clips) if (c != null && c.name == stateName) return c;
            return null;
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path, m_FullPath, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed, m_SpeedMultiplier;
        internal bool m_Loop;
        public int fullPathHash => m_FullPath;
        public int nameHash => m_Path;
        public int shortNameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => m_SpeedMultiplier;
        public int tagHash => m_Tag;
        public bool loop => m_Loop;
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name || h == m_Path;
        }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>Length of a state whose controller holds no clip of that name.</summary>
        public static float DefaultStateLength = 1f;
        /// <summary>Lengths by state name, for states without a clip in the controller.</summary>
        public static readonly Dictionary<string, float> StateLengths = new Dictionary<string, float>();
        /// <summary>Raised when a state starts (Play, CrossFade, or a trigger naming it), so a host can send the animation events the clip would.</summary>
        public static event Action<Animator, string> StateStarted;
        /// <summary>Raised when a parameter is set (name, new value); triggers report true.</summary>
        public static event Action<Animator, string, object> ParameterSet;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool fireEvents { get; set; } = true;
        public bool logWarnings { get; set; } = true;
        public bool stabilizeFeet { get; set; }
        public int layerCount => 1;
        public bool isInitialized => true;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public bool isHuman => false;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;
        public float playbackTime { get; set; }

        // Parameter and state storage.
        sealed class State
        {
            public int Owner;
            public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
            public readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
            public readonly Dictionary<int, bool> Bools = new Dictionary<int, bool>();
            public readonly Dictionary<int, string> Names = new Dictionary<int, string>();
            public string StateName = "";
            public float StateTime;          // seconds into the current state
            public float LastClock = float.NaN;
            public float LayerWeight = 1f;
        }
        [NonSerialized] State m_State;
        State St
        {
            get
            {
                // Runtime state belongs to this instance only: an Instantiate clone starts from the entry state.
                if (m_State == null || m_State.Owner != GetInstanceID()) m_State = new State { Owner = GetInstanceID() };
                return m_State;
            }
        }

        float m_Speed = 1f;
        public float speed { get => m_Speed; set { Sync(); m_Speed = value; } }

        float Clock => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        // State time advances by the time that passes while the animator is active (brought up to date when read,
        // and every frame through the engine's Update message, which also sends the clip's animation events).
        void Sync() => Advance(isActiveAndEnabled);
        void Advance(bool running)
        {
            var s = St;
            float now = Clock;
            if (!float.IsNaN(s.LastClock) && running) s.StateTime += (now - s.LastClock) * m_Speed;
            s.LastClock = now;
        }

        void OnEnable() { St.LastClock = Clock; }
        void OnDisable()
        {
            Advance(true);
            if (!keepAnimatorControllerStateOnDisable) Rebind();
        }
        void Update()
        {
            Sync();
            FireEvents();
        }

        [NonSerialized] string m_EventState;
        [NonSerialized] float m_EventTime;
        void FireEvents()
        {
            var s = St;
            // A new state (or the same one restarted) sends its events from the start.
            if (m_EventState != s.StateName || s.StateTime < m_EventTime) { m_EventState = s.StateName; m_EventTime = -1e-6f; }
            if (!fireEvents || runtimeAnimatorController == null) { m_EventTime = s.StateTime; return; }
            var clip = runtimeAnimatorController.FindClip(s.StateName);
            if (clip != null)
            {
                float len = clip.length;
                foreach (var ev in clip.events)
                {
                    if (string.IsNullOrEmpty(ev.functionName)) continue;
                    bool hit;
                    if (clip.isLooping && len > 0f)
                    {
                        // every time the event's point in a loop falls within (m_EventTime, StateTime]
                        double k0 = Math.Floor((m_EventTime - ev.time) / len), k1 = Math.Floor((s.StateTime - ev.time) / len);
                        hit = k1 > k0;
                    }
                    else hit = ev.time > m_EventTime && ev.time <= s.StateTime;
                    if (!hit || gameObject == null) continue;
                    object arg = ev.objectReferenceParameter != null ? ev.objectReferenceParameter
                        : !string.IsNullOrEmpty(ev.stringParameter) ? ev.stringParameter
                        : ev.intParameter != 0 ? ev.intParameter : (object)ev.floatParameter;
                    gameObject.SendMessage(ev.functionName, arg, SendMessageOptions.DontRequireReceiver);
                }
            }
            m_EventTime = s.StateTime;
        }

        void StartState(string name, float normalizedTime)
        {
            Sync();
            var s = St;
            s.StateName = name ?? "";
            s.Names[StringToHash(s.StateName)] = s.StateName;
            float len = LengthOf(s.StateName);
            s.StateTime = float.IsNegativeInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime * len;
            StateStarted?.Invoke(this, s.StateName);
        }

        float LengthOf(string state)
        {
            var clip = runtimeAnimatorController != null ? runtimeAnimatorController.FindClip(state) : null;
            if (clip != null) return clip.length;
            return StateLengths.TryGetValue(state ?? "", out var l) ? l : DefaultStateLength;
        }
        bool LoopOf(string state)
        {
            var clip = runtimeAnimatorController != null ? runtimeAnimatorController.FindClip(state) : null;
            return clip != null && clip.isLooping;
        }

        // ---- hashing (Unity hashes names with CRC-32) ----
        static uint[] s_crc;
        public static int StringToHash(string name)
        {
            if (s_crc == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                s_crc = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? "")) crc = s_crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }
        string NameOf(int hash) => St.Names.TryGetValue(hash, out var n) ? n : hash.ToString();
        int Id(string name) { int h = StringToHash(name); St.Names[h] = name ?? ""; return h; }

        // ---- parameters ----
        public void SetBool(string name, bool value) => SetBool(Id(name), value);
        public void SetBool(int id, bool value) { St.Bools[id] = value; ParameterSet?.Invoke(this, NameOf(id), value); }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => St.Bools.TryGetValue(id, out var v) && v;
        public void SetFloat(string name, float value) => SetFloat(Id(name), value);
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(Id(name), value);
        public void SetFloat(int id, float value) { St.Floats[id] = value; ParameterSet?.Invoke(this, NameOf(id), value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => St.Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => SetInteger(Id(name), value);
        public void SetInteger(int id, int value) { St.Ints[id] = value; ParameterSet?.Invoke(this, NameOf(id), value); }
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => St.Ints.TryGetValue(id, out var v) ? v : 0;
        /// <summary>With no state machine to follow, a trigger starts the state of the same name.</summary>
        public void SetTrigger(string name) => SetTrigger(Id(name));
        public void SetTrigger(int id) { St.Bools[id] = true; ParameterSet?.Invoke(this, NameOf(id), true); StartState(NameOf(id), float.NegativeInfinity); }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => St.Bools[id] = false;
        public bool IsParameterControlledByCurve(string name) => false;
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var l = new List<AnimatorControllerParameter>();
                foreach (var kv in St.Floats) l.Add(new AnimatorControllerParameter { name = NameOf(kv.Key), type = AnimatorControllerParameterType.Float, defaultFloat = kv.Value });
                foreach (var kv in St.Ints) l.Add(new AnimatorControllerParameter { name = NameOf(kv.Key), type = AnimatorControllerParameterType.Int, defaultInt = kv.Value });
                foreach (var kv in St.Bools) l.Add(new AnimatorControllerParameter { name = NameOf(kv.Key), type = AnimatorControllerParameterType.Bool, defaultBool = kv.Value });
                return l.ToArray();
            }
        }
        public int parameterCount => parameters.Length;

        // ---- states ----
        public void Play(string stateName) => StartState(stateName, float.NegativeInfinity);
        public void Play(string stateName, int layer) => StartState(stateName, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => StartState(stateName, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => StartState(NameOf(stateNameHash), normalizedTime);
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
            => StartState(stateName, float.IsNegativeInfinity(fixedTime) ? fixedTime : fixedTime / Math.Max(1e-6f, LengthOf(stateName)));
        public void CrossFade(string stateName, float normalizedTransitionDuration) => StartState(stateName, float.NegativeInfinity);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => StartState(stateName, float.NegativeInfinity);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => StartState(stateName, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => StartState(NameOf(stateHashName), normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => StartState(stateName, fixedTimeOffset / Math.Max(1e-6f, LengthOf(stateName)));

        /// <summary>Back to the entry state with default parameters.</summary>
        public void Rebind()
        {
            var s = St;
            s.Floats.Clear(); s.Ints.Clear(); s.Bools.Clear();
            s.StateName = ""; s.StateTime = 0f; s.LastClock = Clock;
        }
        public void WriteDefaultValues() { }
        /// <summary>Steps the state by deltaTime (scaled by speed), as a manual update does.</summary>
        public void Update(float deltaTime) { Sync(); St.StateTime += deltaTime * m_Speed; }
        public void StartPlayback() { }
        public void StopPlayback() { }
        public void StartRecording(int frameCount) { }
        public void StopRecording() { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            var s = St;
            float len = LengthOf(s.StateName);
            int h = StringToHash(s.StateName);
            return new AnimatorStateInfo
            {
                m_Name = h, m_Path = StringToHash("Base Layer." + s.StateName), m_FullPath = StringToHash("Base Layer." + s.StateName),
                m_Length = len, m_NormalizedTime = len > 0f ? s.StateTime / len : 0f, m_Speed = 1f, m_SpeedMultiplier = 1f,
                m_Loop = LoopOf(s.StateName), m_Tag = 0,
            };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = runtimeAnimatorController != null ? runtimeAnimatorController.FindClip(St.StateName) : null;
            return clip != null ? new[] { new AnimatorClipInfo { clip = clip, weight = 1f } } : new AnimatorClipInfo[0];
        }
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public bool IsInTransition(int layerIndex) => false;
        public bool HasState(int layerIndex, int stateID) => true;
        public string GetLayerName(int layerIndex) => layerIndex == 0 ? "Base Layer" : null;
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;
        public float GetLayerWeight(int layerIndex) => St.LayerWeight;
        public void SetLayerWeight(int layerIndex, float weight) => St.LayerWeight = weight;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }
    }

    public sealed class Avatar : Object { public bool isValid => true; public bool isHuman => false; }
    public enum HumanBodyBones { Hips = 0, Head = 10, LastBone = 55 }

    public sealed class AnimationState
    {
        internal Animation m_Owner;
        internal float m_StartClock = float.NaN, m_TimeAtStart;
        public string name { get; set; } = "";
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length => clip != null ? clip.length : Animator.DefaultStateLength;
        public float time
        {
            get => enabled && !float.IsNaN(m_StartClock) ? m_TimeAtStart + (Time.time - m_StartClock) * speed : m_TimeAtStart;
            set { m_TimeAtStart = value; m_StartClock = Time.time; }
        }
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        internal bool Running
        {
            get
            {
                if (!enabled) return false;
                bool loops = wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || (clip != null && clip.isLooping);
                return loops || time < length;
            }
        }
    }

    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public sealed class Animation : Behaviour, IEnumerable
    {
        // Engine message: playAutomatically starts the default clip when enabled.
        void OnEnable() { if (playAutomatically && clip != null) Play(); }

        [NonSerialized] Dictionary<string, AnimationState> m_States;
        [NonSerialized] object m_StatesOwner;
        Dictionary<string, AnimationState> States
        {
            get
            {
                if (m_States == null || !ReferenceEquals(m_StatesOwner, this))
                {
                    var d = new Dictionary<string, AnimationState>();
                    if (m_States != null) foreach (var kv in m_States) d[kv.Key] = new AnimationState { m_Owner = this, name = kv.Value.name, clip = kv.Value.clip, wrapMode = kv.Value.wrapMode, speed = kv.Value.speed };
                    if (clip != null && !d.ContainsKey(clip.name)) d[clip.name] = new AnimationState { m_Owner = this, name = clip.name, clip = clip };
                    m_States = d; m_StatesOwner = this;
                }
                return m_States;
            }
        }

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public Bounds localBounds { get; set; }

        public AnimationState this[string name] => name != null && States.TryGetValue(name, out var s) ? s : null;
        public int GetClipCount() => States.Count;
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null || newName == null) return;
            States[newName] = new AnimationState { m_Owner = this, name = newName, clip = clip, wrapMode = wrapMode };
        }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame = false) => AddClip(clip, newName);
        public void RemoveClip(string clipName) => States.Remove(clipName);
        public void RemoveClip(AnimationClip clip) { foreach (var k in new List<string>(States.Keys)) if (States[k].clip == clip) States.Remove(k); }

        public bool isPlaying { get { foreach (var s in States.Values) if (s.Running) return true; return false; } }
        public bool IsPlaying(string name) => this[name]?.Running ?? false;

        public bool Play() => clip != null ? Play(clip.name) : false;
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            var st = this[animation];
            if (st == null) return false;
            foreach (var s in States.Values) if (s != st) s.enabled = false;
            st.enabled = true; st.time = 0f;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { var s = this[animation]; if (s != null) { s.enabled = true; s.weight = targetWeight; } }
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); return this[animation]; }
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) => PlayQueued(animation, queue, mode);
        public void Stop() { foreach (var s in States.Values) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (var s in States.Values) s.time = 0f; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }
        public void Sample() { }
        public IEnumerator GetEnumerator() => new List<AnimationState>(States.Values).GetEnumerator();
    }

    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }
}

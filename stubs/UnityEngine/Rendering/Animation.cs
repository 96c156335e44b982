// Stand-in for UnityEngine's Animator, AnimatorStateInfo, AnimationClip and RuntimeAnimatorController (parameters kept, state time advances with Time, nothing posed), written from the game's callers.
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
        public AnimationEvent() { }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;
        [SerializeField] bool m_Loop;
        [NonSerialized] List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public AnimationClip() { }
        public float length => m_Length;
        public bool isLooping => m_Loop;
        public AnimationEvent[] events { get => (m_Events ??= new List<AnimationEvent>()).ToArray(); set => m_Events = value == null ? new List<AnimationEvent>() : new List<AnimationEvent>(value); }
        public void AddEvent(AnimationEvent evt) { if (evt != null) (m_Events ??= new List<AnimationEvent>()).Add(evt); }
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

    public struct AnimatorStateInfo
    {
        internal float m_Length;
        public float length => m_Length;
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
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool fireEvents { get; set; } = true;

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
        /// <summary>With no state machine to follow, a trigger starts the state of the same name.</summary>
        public void SetTrigger(string name) => SetTrigger(Id(name));
        public void SetTrigger(int id) { St.Bools[id] = true; ParameterSet?.Invoke(this, NameOf(id), true); StartState(NameOf(id), float.NegativeInfinity); }

        // ---- states ----
        public void Play(string stateName) => StartState(stateName, float.NegativeInfinity);
        public void Play(string stateName, int layer) => StartState(stateName, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => StartState(stateName, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => StartState(NameOf(stateNameHash), normalizedTime);

        /// <summary>Back to the entry state with default parameters.</summary>
        public void Rebind()
        {
            var s = St;
            s.Floats.Clear(); s.Ints.Clear(); s.Bools.Clear();
            s.StateName = ""; s.StateTime = 0f; s.LastClock = Clock;
        }
        /// <summary>Steps the state by deltaTime (scaled by speed), as a manual update does.</summary>
        public void Update(float deltaTime) { Sync(); St.StateTime += deltaTime * m_Speed; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            var s = St;
            return new AnimatorStateInfo { m_Length = LengthOf(s.StateName) };
        }
    }
}

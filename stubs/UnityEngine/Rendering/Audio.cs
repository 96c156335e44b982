// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (values kept, playback timed with Time, no sound), written from the game's callers.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples;
        [SerializeField] int m_Frequency = 44100;

        public AudioClip() { }
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
        public int frequency => m_Frequency;
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    /// <summary>A source "plays" for the clip's length at its pitch, measured in unscaled time (audio ignores timeScale).</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }

        // Playback position, advanced lazily by the unscaled time that passed while playing.
        bool m_Playing, m_Paused;
        float m_Position;        // seconds into the clip
        float m_Delay;           // seconds before the clip starts
        float m_OneShotLeft;     // seconds left of one-shots
        float m_LastClock = float.NaN;

        void Sync()
        {
            float now = Time.unscaledTime;
            if (float.IsNaN(m_LastClock)) { m_LastClock = now; return; }
            float dt = now - m_LastClock;
            m_LastClock = now;
            if (dt <= 0f || (AudioListener.pause && !ignoreListenerPause)) return;
            m_OneShotLeft = Math.Max(0f, m_OneShotLeft - dt);
            if (!m_Playing || m_Paused) return;
            if (m_Delay > 0f) { float d = Math.Min(m_Delay, dt); m_Delay -= d; dt -= d; }
            float len = clip != null ? clip.length : 0f;
            m_Position += dt * Math.Abs(pitch);
            if (len <= 0f) { m_Playing = false; m_Position = 0f; return; }
            if (loop) m_Position %= len;
            else if (m_Position >= len) { m_Playing = false; m_Position = 0f; }
        }

        // Engine messages: playOnAwake starts the clip when the source is enabled; disabling stops it.
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }
        public float time
        {
            get { Sync(); return m_Position; }
            set { Sync(); float len = clip != null ? clip.length : 0f; m_Position = Math.Clamp(value, 0f, Math.Max(0f, len)); }
        }

        public void Play() { Sync(); m_Playing = clip != null && clip.length > 0f; m_Paused = false; m_Position = 0f; m_Delay = 0f; }
        public void Play(ulong delay) { Play(); if (clip != null) m_Delay = (float)delay / clip.frequency; }
        public void Stop() { Sync(); m_Playing = false; m_Paused = false; m_Position = 0f; m_Delay = 0f; m_OneShotLeft = 0f; }
        public void Pause() { Sync(); if (m_Playing) m_Paused = true; }
    }
}

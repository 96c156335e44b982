// Stand-in for the UnityEngine.Audio namespace (AudioMixer, AudioMixerGroup, AudioMixerSnapshot: values kept, no sound), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }

    public class AudioMixer : Object
    {
        [NonSerialized] Dictionary<string, float> m_Floats;
        [NonSerialized] object m_FloatsOwner;
        Dictionary<string, float> Floats
        {
            get
            {
                if (m_Floats == null || !ReferenceEquals(m_FloatsOwner, this)) { m_Floats = m_Floats == null ? new Dictionary<string, float>() : new Dictionary<string, float>(m_Floats); m_FloatsOwner = this; }
                return m_Floats;
            }
        }
        public AudioMixer() { }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }
        /// <summary>The snapshot most recently transitioned to on this mixer.</summary>
        public AudioMixerSnapshot ActiveSnapshot { get; internal set; }

        /// <summary>Exposed parameters: any name may be set; reading one never set fails as in Unity.</summary>
        public bool SetFloat(string name, float value) { if (string.IsNullOrEmpty(name)) return false; Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => Floats.TryGetValue(name ?? "", out value);
        public bool ClearFloat(string name) => Floats.Remove(name ?? "");
        [NonSerialized] Dictionary<string, AudioMixerSnapshot> m_Snapshots;
        /// <summary>Snapshots are made on first request by name and kept, so the same name gives the same snapshot.</summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            m_Snapshots ??= new Dictionary<string, AudioMixerSnapshot>();
            if (!m_Snapshots.TryGetValue(name ?? "", out var s) || s == null)
                m_Snapshots[name ?? ""] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
            return s;
        }
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || snapshots.Length == 0) return;
            int best = 0;
            for (int i = 1; i < snapshots.Length && weights != null && i < weights.Length; i++) if (weights[i] > weights[best]) best = i;
            snapshots[best]?.TransitionTo(timeToReach);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup() { }
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot() { }
        public AudioMixer audioMixer { get; internal set; }
        /// <summary>The snapshot most recently transitioned to, on any mixer.</summary>
        public static AudioMixerSnapshot LastTransitionedTo { get; private set; }
        public float LastTransitionTime { get; private set; }
        public void TransitionTo(float timeToReach)
        {
            LastTransitionTime = timeToReach;
            LastTransitionedTo = this;
            if (audioMixer != null) audioMixer.ActiveSnapshot = this;
        }
    }
}

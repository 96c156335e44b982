// Stand-in for the UnityEngine.Audio namespace (AudioMixer, AudioMixerSnapshot: values kept, no sound), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixer() { }
        /// <summary>The snapshot most recently transitioned to on this mixer.</summary>
        public AudioMixerSnapshot ActiveSnapshot { get; internal set; }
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

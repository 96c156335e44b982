// Stand-in for Dark Tonic's Master Audio SoundGroupVariation: one playing voice of a sound group. It plays nothing; it
// counts as playing until its end time (kept by MasterAudio's tick), Stop or a fade, then raises SoundFinished once.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation
    {
        // The game's handlers take the finished variation.
        public delegate void SoundFinishedEventHandler(SoundGroupVariation variation);
        public event SoundFinishedEventHandler SoundFinished;

        public string SoundGroupName { get; private set; }
        public Transform ObjectToTriggerFrom { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsFinished { get; private set; }
        internal float EndTime;
        private float _remaining;

        internal SoundGroupVariation(string group, Transform from, float endTime)
        {
            SoundGroupName = group;
            ObjectToTriggerFrom = from;
            EndTime = endTime;
        }

        // Like AudioSource.isPlaying: false once finished and while paused.
        public bool IsPlaying => !IsFinished && !IsPaused;

        public void AdjustVolume(float volumePercentage) { }

        public void Stop(bool stopEndDetection = false, bool skipLinked = false) { Finish(); }

        public void FadeOutNow() { FadeOut(MasterAudio.StandInFadeOutTime); }

        internal void FadeOut(float seconds)
        {
            if (IsFinished) return;
            if (seconds <= 0f) { Finish(); return; }
            EndTime = Mathf.Min(EndTime, MasterAudio.Now + seconds);
            if (IsPaused) _remaining = Mathf.Min(_remaining, seconds);
        }

        internal void Pause()
        {
            if (IsFinished || IsPaused) return;
            IsPaused = true;
            _remaining = Mathf.Max(0f, EndTime - MasterAudio.Now);
        }

        internal void Unpause()
        {
            if (!IsPaused) return;
            IsPaused = false;
            EndTime = MasterAudio.Now + _remaining;
        }

        internal void Finish()
        {
            if (IsFinished) return;
            IsFinished = true;
            IsPaused = false;
            MasterAudio.Remove(this);
            SoundFinished?.Invoke(this);
        }
    }
}

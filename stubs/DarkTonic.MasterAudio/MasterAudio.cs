// Stand-in for Dark Tonic's Master Audio (DarkTonic.MasterAudio.MasterAudio): the static sound API the game calls.
// Nothing is heard: every call is recorded in MasterAudio.History, a played sound counts as playing for a short time
// of (unscaled) game time and then finishes and raises SoundFinished; group volumes are kept and read back, bus
// volumes only recorded.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStubs.Packages;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public const string NoGroupName = "[None]";

        // Marks a string field as a sound group name (the game writes it both as [SoundGroup] and
        // [MasterAudio.SoundGroupAttribute]).
        [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
        public class SoundGroupAttribute : Attribute { }

        // One recorded call: Kind is the method name, Group the sound group (or bus) it named.
        public sealed class HistoryEntry
        {
            public string Kind;
            public string Group;
            public float Volume;
            public float Time;
            public override string ToString() { return Kind + "(" + Group + ", " + Volume + ") @" + Time; }
        }

        public static readonly List<HistoryEntry> History = new List<HistoryEntry>();

        // How long a played sound counts as playing, in seconds; per-group lengths override the default.
        public static float StandInSoundLength = 1f;
        public static readonly Dictionary<string, float> StandInSoundLengths = new Dictionary<string, float>();
        // Seconds that FadeOutNow takes.
        public static float StandInFadeOutTime = 0.5f;
        // Which bus a group is routed to; when a group is not listed, a name prefix before '_' that names a known
        // bus ("SFX_PickupStar" -> "SFX") is used.
        public static readonly Dictionary<string, string> GroupBusNames = new Dictionary<string, string>();

        public static MasterAudio Instance { get; private set; }

        private static readonly HashSet<string> _buses = new HashSet<string>();   // bus names, as SetBusVolumeByName gives them
        private static readonly Dictionary<string, float> _groupVolumes = new Dictionary<string, float>();
        private static readonly List<SoundGroupVariation> _active = new List<SoundGroupVariation>();

        protected virtual void Awake()
        {
            if (Instance == null) Instance = this;
            PackageFrameRunner.Register(Tick);
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        internal static float Now => Time.unscaledTime;

        private static void Record(string kind, string group, float volume)
        {
            History.Add(new HistoryEntry { Kind = kind, Group = group, Volume = volume, Time = Now });
        }

        // Ends the sounds whose time is up and raises their SoundFinished.
        internal static void Tick()
        {
            if (_active.Count == 0) return;
            float now = Now;
            foreach (var v in _active.ToArray())
                if (!v.IsPaused && now >= v.EndTime) v.Finish();
        }

        internal static void Remove(SoundGroupVariation v) { _active.Remove(v); }

        private static bool IsNoGroup(string sType) { return string.IsNullOrEmpty(sType) || sType == NoGroupName; }

        private static PlaySoundResult Play(string kind, string sType, Transform trans, float volume, float? pitch, float delay)
        {
            Record(kind, sType, volume);
            if (IsNoGroup(sType)) return null;
            PackageFrameRunner.Register(Tick);
            float length;
            if (!StandInSoundLengths.TryGetValue(sType, out length)) length = StandInSoundLength;
            var v = new SoundGroupVariation(sType, trans, Now + Mathf.Max(0f, delay) + length);
            _active.Add(v);
            return new PlaySoundResult { ActingVariation = v };
        }

        public static PlaySoundResult PlaySound(string sType, float volume = 1f, float? pitch = null, float delaySoundTime = 0f,
            string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            return Play("PlaySound", sType, null, volume, pitch, delaySoundTime);
        }

        public static bool PlaySoundAndForget(string sType, float volume = 1f, float? pitch = null, float delaySoundTime = 0f,
            string variationName = null, double? timeToSchedulePlay = null)
        {
            return Play("PlaySoundAndForget", sType, null, volume, pitch, delaySoundTime) != null;
        }

        public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volume = 1f, float? pitch = null,
            float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false,
            bool isSingleSubscribedPlay = false)
        {
            return Play("PlaySound3DAtTransform", sType, sourceTrans, volume, pitch, delaySoundTime);
        }

        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volume = 1f, float? pitch = null,
            float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
        {
            return Play("PlaySound3DAtTransformAndForget", sType, sourceTrans, volume, pitch, delaySoundTime) != null;
        }

        private static List<SoundGroupVariation> OfGroup(string sType)
        {
            return _active.FindAll(v => v.SoundGroupName == sType);
        }

        public static void StopAllOfSound(string sType)
        {
            Record("StopAllOfSound", sType, 0f);
            foreach (var v in OfGroup(sType)) v.Stop();
        }

        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            Record("FadeOutAllOfSound", sType, 0f);
            foreach (var v in OfGroup(sType)) v.FadeOut(fadeTime);
        }

        public static void PauseSoundGroup(string sType)
        {
            Record("PauseSoundGroup", sType, 0f);
            foreach (var v in OfGroup(sType)) v.Pause();
        }

        public static void UnpauseSoundGroup(string sType)
        {
            Record("UnpauseSoundGroup", sType, 0f);
            foreach (var v in OfGroup(sType)) v.Unpause();
        }

        public static float GetGroupVolume(string sType)
        {
            float vol;
            return _groupVolumes.TryGetValue(sType ?? "", out vol) ? vol : 1f;
        }

        public static void SetGroupVolume(string sType, float volumeLevel)
        {
            Record("SetGroupVolume", sType, volumeLevel);
            _groupVolumes[sType ?? ""] = volumeLevel;
        }

        public static void SetBusVolumeByName(string busName, float newVolume)
        {
            Record("SetBusVolumeByName", busName, newVolume);
            _buses.Add(busName ?? "");
        }

        public static string BusNameOfGroup(string sType)
        {
            string bus;
            if (GroupBusNames.TryGetValue(sType, out bus)) return bus;
            int cut = sType.IndexOf('_');
            if (cut > 0)
            {
                string prefix = sType.Substring(0, cut);
                foreach (var name in _buses)
                    if (string.Equals(name, prefix, StringComparison.OrdinalIgnoreCase)) return name;
            }
            return null;
        }

        public static List<SoundGroupVariation> GetAllPlayingVariationsInBus(string busName)
        {
            return _active.FindAll(v => v.IsPlaying && BusNameOfGroup(v.SoundGroupName) == busName);
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class SoundGroupAttribute : Attribute { }

    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation;
    }
}

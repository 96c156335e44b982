// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (values kept, playback timed with Time, no sound), written from the game's callers.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        [SerializeField] int m_Samples;
        [SerializeField] int m_Channels = 1;
        [SerializeField] int m_Frequency = 44100;
        [NonSerialized] float[] m_Data;

        public AudioClip() { }
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
        public bool isReadyToPlay => true;
        public AudioClipLoadType loadType { get; set; } = AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData { get; set; } = true;
        public bool loadInBackground { get; set; }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public bool ambisonic => false;
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_Samples = Math.Max(0, lengthSamples), m_Channels = Math.Max(1, channels), m_Frequency = Math.Max(1, frequency) };
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) => Create(name, lengthSamples, channels, frequency, stream);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback) => Create(name, lengthSamples, channels, frequency, stream);

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            for (int i = 0; i < data.Length; i++)
            {
                int src = offsetSamples * m_Channels + i;
                data[i] = m_Data != null && src >= 0 && src < m_Data.Length ? m_Data[src] : 0f;
            }
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            m_Data ??= new float[m_Samples * m_Channels];
            for (int i = 0; i < data.Length; i++)
            {
                int dst = offsetSamples * m_Channels + i;
                if (dst >= 0 && dst < m_Data.Length) m_Data[dst] = data[i];
            }
            return true;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
    }

    /// <summary>A source "plays" for the clip's length at its pitch, measured in unscaled time (audio ignores timeScale).</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public bool isVirtual => false;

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

        public bool isPlaying
        {
            get
            {
                Sync();
                return m_OneShotLeft > 0f || (m_Playing && !m_Paused);
            }
        }
        public float time
        {
            get { Sync(); return m_Position; }
            set { Sync(); float len = clip != null ? clip.length : 0f; m_Position = Math.Clamp(value, 0f, Math.Max(0f, len)); }
        }
        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        public void Play() { Sync(); m_Playing = clip != null && clip.length > 0f; m_Paused = false; m_Position = 0f; m_Delay = 0f; }
        public void Play(ulong delay) { Play(); if (clip != null) m_Delay = (float)delay / clip.frequency; }
        public void PlayDelayed(float delay) { Play(); m_Delay = Math.Max(0f, delay); }
        public void PlayScheduled(double time) { Play(); m_Delay = Math.Max(0f, (float)(time - AudioSettings.dspTime)); }
        public void SetScheduledStartTime(double time) { m_Delay = Math.Max(0f, (float)(time - AudioSettings.dspTime)); }
        public void SetScheduledEndTime(double time) { }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Sync();
            if (clip == null) return;
            float p = Math.Abs(pitch);
            if (p > 0f) m_OneShotLeft = Math.Max(m_OneShotLeft, clip.length / p);
        }
        public void Stop() { Sync(); m_Playing = false; m_Paused = false; m_Position = 0f; m_Delay = 0f; m_OneShotLeft = 0f; }
        public void Stop(bool stopOneShots) { Sync(); m_Playing = false; m_Paused = false; m_Position = 0f; if (stopOneShots) m_OneShotLeft = 0f; }
        public void Pause() { Sync(); if (m_Playing) m_Paused = true; }
        public void UnPause() { Sync(); m_Paused = false; }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var src = go.AddComponent<AudioSource>();
            src.clip = clip; src.volume = volume; src.spatialBlend = 1f;
            src.Play();
            Destroy(go, clip.length * Math.Max(Time.timeScale, 0.01f));
        }

        public void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
    }

    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public static class AudioSettings
    {
        public static double dspTime => Time.unscaledTime;
        public static int outputSampleRate { get; set; } = 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
    }
}

// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener): holds settings and play state, makes no sound.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { loadState = AudioDataLoadState.Loaded; frequency = 44100; channels = 1; }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get; private set; }
        public bool preloadAudioData { get { return true; } }

        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }

        /// <summary>
        /// The stream flag is ignored and no sample data is made; only the length, channels and
        /// frequency are kept.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; }

        static AudioListener() { volume = 1f; }
    }

    /// <summary>Plays silently: isPlaying holds from Play until Stop or until the clip's length has passed (looping clips play on).</summary>
    public sealed class AudioSource : Behaviour
    {
        float m_StartedAt = -1f;
        bool m_Paused;
        float m_PausedTime;

        public AudioSource()
        {
            volume = 1f;
            pitch = 1f;
            playOnAwake = true;
            priority = 128;
            minDistance = 1f;
            maxDistance = 500f;
            dopplerLevel = 1f;
            rolloffMode = AudioRolloffMode.Logarithmic;
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public int priority { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float dopplerLevel { get; set; }
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public float reverbZoneMix { get; set; }

        float Elapsed { get { return m_Paused ? m_PausedTime : Time.unscaledTime - m_StartedAt; } }

        public bool isPlaying
        {
            get
            {
                if (m_StartedAt < 0f || m_Paused) return false;
                if (loop) return true;
                return clip != null && Elapsed < clip.length / Math.Max(0.01f, Math.Abs(pitch));
            }
        }

        public float time
        {
            get
            {
                if (m_StartedAt < 0f || clip == null || clip.length <= 0f) return 0f;
                float t = Elapsed * Math.Abs(pitch);
                return loop ? t % clip.length : Math.Min(t, clip.length);
            }
            set { if (m_StartedAt >= 0f) m_StartedAt = Time.unscaledTime - value / Math.Max(0.01f, Math.Abs(pitch)); }
        }

        public void Play()
        {
            m_StartedAt = Time.unscaledTime;
            m_Paused = false;
        }

        /// <summary>
        /// The delay is ignored and play starts at once; Unity waits that many samples at 44.1 kHz.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { m_StartedAt = Time.unscaledTime + delay; m_Paused = false; }
        /// <summary>Starts at the given time of the audio clock, which here is the unscaled time; a past time starts now.</summary>
        public void PlayScheduled(double time) { m_StartedAt = Math.Max(Time.unscaledTime, (float)time); m_Paused = false; }
        /// <summary>
        /// One-shots make no sound and leave isPlaying and time alone; in Unity isPlaying is true
        /// while one plays.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public void Stop()
        {
            m_StartedAt = -1f;
            m_Paused = false;
        }

        public void Pause()
        {
            if (m_StartedAt < 0f || m_Paused) return;
            m_PausedTime = Elapsed;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartedAt = Time.unscaledTime - m_PausedTime;
        }

        /// <summary>
        /// Nothing is created; Unity spawns a short-lived object with an AudioSource at the
        /// position.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}

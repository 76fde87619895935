// Stand-in for the engine: AudioSource, AudioClip, AudioListener and the audio filters (state holders: nothing is heard, play time is counted).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    /// <summary>A sound asset; only its length and format are kept.</summary>
    public sealed class AudioClip : Object
    {
        [SerializeField]
        private int m_Samples;
        [SerializeField]
        private int m_Channels = 1;
        [SerializeField]
        private int m_Frequency = 44100;

        AudioClip()
        {
        }

        /// <summary>A silent clip of the given number of samples per channel at the given rate.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // Unlike Unity, which rejects a clip of zero samples, this stub accepts one and gives
            // it a length of 0 seconds; the stream argument is ignored.
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0)
            {
                throw new ArgumentException("AudioClip.Create: the samples, channels and frequency must be positive.");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            return clip;
        }

        /// <summary>Seconds: samples over frequency.</summary>
        public float length
        {
            get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0.0f; }
        }

        public int samples
        {
            get { return m_Samples; }
        }

        public int channels
        {
            get { return m_Channels; }
        }

        public int frequency
        {
            get { return m_Frequency; }
        }
    }

    /// <summary>
    /// Plays a clip in name only: after Play it counts as playing until the clip's length has
    /// passed in unscaled time (divided by the pitch), or for ever when it loops, or until Stop.
    /// PlayOneShot sounds count in isPlaying the same way.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_audioClip;
        [SerializeField]
        private float m_Volume = 1.0f;
        [SerializeField]
        private float m_Pitch = 1.0f;
        [SerializeField]
        private bool m_Loop;
        [SerializeField]
        private bool m_Mute;
        [SerializeField]
        private bool m_PlayOnAwake = true;
        [SerializeField]
        private int m_Priority = 128;
        [SerializeField]
        private float m_SpatialBlend;
        [SerializeField]
        private float m_MinDistance = 1.0f;
        [SerializeField]
        private float m_MaxDistance = 500.0f;
        [SerializeField]
        private AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        [SerializeField]
        private bool m_BypassEffects;
        [SerializeField]
        private bool m_IgnoreListenerPause;
        [SerializeField]
        private bool m_IgnoreListenerVolume;

        [NonSerialized]
        private bool m_Playing;
        [NonSerialized]
        private bool m_Paused;
        [NonSerialized]
        private float m_TimeAtBase;
        [NonSerialized]
        private float m_BaseClock;
        [NonSerialized]
        private float m_OneShotsEnd = float.NegativeInfinity;

        AudioSource()
        {
        }

        static float Clock
        {
            get { return Time.unscaledTime; }
        }

        public AudioClip clip
        {
            get { return m_audioClip; }
            set { m_audioClip = value; }
        }

        /// <summary>Kept between 0 and 1.</summary>
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                float t = time;
                m_Pitch = value;
                time = t;
            }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        /// <summary>Kept for the content; the stand-in does not start sounds on its own.</summary>
        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public int priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = Mathf.Clamp01(value); }
        }

        public float minDistance
        {
            get { return m_MinDistance; }
            set { m_MinDistance = value; }
        }

        public float maxDistance
        {
            get { return m_MaxDistance; }
            set { m_MaxDistance = value; }
        }

        public AudioRolloffMode rolloffMode
        {
            get { return m_RolloffMode; }
            set { m_RolloffMode = value; }
        }

        public bool bypassEffects
        {
            get { return m_BypassEffects; }
            set { m_BypassEffects = value; }
        }

        public bool ignoreListenerPause
        {
            get { return m_IgnoreListenerPause; }
            set { m_IgnoreListenerPause = value; }
        }

        public bool ignoreListenerVolume
        {
            get { return m_IgnoreListenerVolume; }
            set { m_IgnoreListenerVolume = value; }
        }

        /// <summary>The play position in seconds within the clip (wrapping when it loops).</summary>
        public float time
        {
            get
            {
                float t = m_TimeAtBase;
                if (m_Playing && !m_Paused)
                {
                    // Negative pitch moves the play position forward just as positive pitch does
                    // here, whereas Unity plays the clip backwards.
                    t += (Clock - m_BaseClock) * Math.Abs(m_Pitch);
                }
                float len = m_audioClip != null ? m_audioClip.length : 0.0f;
                if (m_Loop && len > 0.0f)
                {
                    t %= len;
                }
                return t;
            }
            set
            {
                m_TimeAtBase = Math.Max(0.0f, value);
                m_BaseClock = Clock;
            }
        }

        /// <summary>True from Play until Stop, the end of a clip that does not loop, or the object going inactive; also while a one-shot sounds.</summary>
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    m_Playing = false;
                    m_Paused = false;
                    m_OneShotsEnd = float.NegativeInfinity;
                    return false;
                }
                if (m_Playing && !m_Paused && !m_Loop)
                {
                    float len = m_audioClip != null ? m_audioClip.length : 0.0f;
                    float t = m_TimeAtBase + (Clock - m_BaseClock) * Math.Abs(m_Pitch);
                    if (t > len)
                    {
                        m_Playing = false;
                        m_TimeAtBase = 0.0f;
                    }
                }
                return (m_Playing && !m_Paused) || Clock <= m_OneShotsEnd;
            }
        }

        public void Play()
        {
            // With an inactive source or no clip this returns without a word, where Unity logs a
            // warning for a disabled source.
            if (m_audioClip == null || !isActiveAndEnabled)
            {
                return;
            }
            m_Playing = true;
            m_Paused = false;
            time = 0.0f;
        }

        public void Play(ulong delay)
        {
            // The delay is ignored here and play starts at once; Unity waits that many samples at
            // 44100 Hz before starting.
            Play();
        }

        public void PlayDelayed(float delay)
        {
            if (m_audioClip == null || !isActiveAndEnabled)
            {
                return;
            }
            m_Playing = true;
            m_Paused = false;
            time = 0.0f;
            m_BaseClock = Clock + Math.Max(0.0f, delay) / Math.Max(0.0001f, Math.Abs(m_Pitch));
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1.0f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            // The volume scale is ignored, and the one-shot changes neither the time property nor
            // isPaused; only isPlaying sees it until the computed end.
            float end = Clock + clip.length / Math.Max(0.0001f, Math.Abs(m_Pitch));
            m_OneShotsEnd = Math.Max(m_OneShotsEnd, end);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_TimeAtBase = 0.0f;
            m_OneShotsEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (m_Playing && !m_Paused)
            {
                float t = time;
                m_Paused = true;
                m_TimeAtBase = t;
            }
        }

        public void UnPause()
        {
            if (m_Paused)
            {
                m_Paused = false;
                m_BaseClock = Clock;
            }
        }

        /// <summary>Whether Pause was called on a playing sound (the stand-in's way to read it back).</summary>
        public bool isPaused
        {
            get { return m_Playing && m_Paused; }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1.0f;

        AudioListener()
        {
        }

        public static float volume
        {
            get { return s_Volume; }
            set { s_Volume = value; }
        }

        /// <summary>
        /// Here this is only a stored flag: no source reads it, so isPlaying and time keep running;
        /// in Unity, pausing the listener pauses all sources except those set to ignore listener
        /// pause.
        /// </summary>
        public static bool pause { get; set; }

        internal static void ResetStatics()
        {
            s_Volume = 1.0f;
            pause = false;
        }
    }

    public sealed class AudioEchoFilter : Behaviour
    {
        [SerializeField]
        private float m_Delay = 500.0f;
        [SerializeField]
        private float m_DecayRatio = 0.5f;
        [SerializeField]
        private float m_DryMix = 1.0f;
        [SerializeField]
        private float m_WetMix = 1.0f;

        AudioEchoFilter()
        {
        }

        public float delay
        {
            get { return m_Delay; }
            set { m_Delay = value; }
        }

        public float decayRatio
        {
            get { return m_DecayRatio; }
            set { m_DecayRatio = value; }
        }

        public float dryMix
        {
            get { return m_DryMix; }
            set { m_DryMix = value; }
        }

        public float wetMix
        {
            get { return m_WetMix; }
            set { m_WetMix = value; }
        }
    }

    public enum AudioReverbPreset
    {
        Off,
        Generic,
        PaddedCell,
        Room,
        Bathroom,
        Livingroom,
        Stoneroom,
        Auditorium,
        Concerthall,
        Cave,
        Arena,
        Hangar,
        CarpetedHallway,
        Hallway,
        StoneCorridor,
        Alley,
        Forest,
        City,
        Mountains,
        Quarry,
        Plain,
        ParkingLot,
        SewerPipe,
        Underwater,
        Drugged,
        Dizzy,
        Psychotic,
        User
    }

    public sealed class AudioReverbFilter : Behaviour
    {
        [SerializeField]
        private AudioReverbPreset m_ReverbPreset = AudioReverbPreset.User;

        AudioReverbFilter()
        {
        }

        public AudioReverbPreset reverbPreset
        {
            get { return m_ReverbPreset; }
            set { m_ReverbPreset = value; }
        }
    }
}

// Stand-in for the engine: the legacy Animation component, AnimationState, AnimationClip and AnimationEvent (state holders that count time, nothing animated).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    /// <summary>A call a clip makes at a time of its own: the function is sent by name to the animated GameObject.</summary>
    [Serializable]
    public sealed class AnimationEvent
    {
        [SerializeField]
        private string m_FunctionName = "";
        [SerializeField]
        private float m_Time;
        [SerializeField]
        private SendMessageOptions m_MessageOptions = SendMessageOptions.RequireReceiver;

        public string functionName
        {
            get { return m_FunctionName; }
            set { m_FunctionName = value; }
        }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public SendMessageOptions messageOptions
        {
            get { return m_MessageOptions; }
            set { m_MessageOptions = value; }
        }
    }

    /// <summary>An animation asset; only its length, rate, wrap mode and events are kept.</summary>
    public sealed class AnimationClip : Object
    {
        [SerializeField]
        private float m_Length;
        [SerializeField]
        private float m_FrameRate = 60.0f;
        [SerializeField]
        private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField]
        private bool m_Legacy;
        /// <summary>
        /// The events are only stored here: no Animation in this stub ever sends them, unlike
        /// Unity, where a legacy clip that plays past an event's time calls its function on the
        /// GameObject.
        /// </summary>
        [SerializeField]
        private AnimationEvent[] m_Events = new AnimationEvent[0];

        public AnimationClip()
        {
        }

        /// <summary>Seconds; settable here so scene content can give a placeholder clip a length.</summary>
        public float length
        {
            get { return m_Length; }
            set { m_Length = Math.Max(0.0f, value); }
        }

        public float frameRate
        {
            get { return m_FrameRate; }
            set { m_FrameRate = value; }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public bool legacy
        {
            get { return m_Legacy; }
            set { m_Legacy = value; }
        }

        /// <summary>The clip's events (a copy, as the engine gives it).</summary>
        public AnimationEvent[] events
        {
            get { return (AnimationEvent[])m_Events.Clone(); }
            set { m_Events = value != null ? (AnimationEvent[])value.Clone() : new AnimationEvent[0]; }
        }

        public void AddEvent(AnimationEvent evt)
        {
            List<AnimationEvent> list = new List<AnimationEvent>(m_Events);
            list.Add(evt);
            m_Events = list.ToArray();
        }
    }

    /// <summary>
    /// One clip of an Animation under a name. While enabled its time runs on with the game clock
    /// (scaled time) times its speed; a clip that neither loops nor clamps stops at its end.
    /// </summary>
    public sealed class AnimationState
    {
        readonly Animation m_Owner;
        float m_TimeAtBase;
        float m_BaseClock;
        bool m_Enabled;
        float m_Speed = 1.0f;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_Owner = owner;
            this.clip = clip;
            this.name = name;
            weight = 1.0f;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        /// <summary>
        /// The weight is only stored in this stub and nothing is blended by it, unlike Unity, which
        /// mixes the states that play at once by their weights.
        /// </summary>
        public float weight { get; set; }

        public int layer { get; set; }

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0.0f; }
        }

        internal WrapMode EffectiveWrapMode
        {
            get
            {
                if (wrapMode != WrapMode.Default)
                {
                    return wrapMode;
                }
                if (m_Owner != null && m_Owner.wrapMode != WrapMode.Default)
                {
                    return m_Owner.wrapMode;
                }
                if (clip != null && clip.wrapMode != WrapMode.Default)
                {
                    return clip.wrapMode;
                }
                return WrapMode.Once;
            }
        }

        static float Clock
        {
            get { return Time.time; }
        }

        public float time
        {
            get
            {
                if (!m_Enabled)
                {
                    return m_TimeAtBase;
                }
                return m_TimeAtBase + (Clock - m_BaseClock) * m_Speed;
            }
            set
            {
                m_TimeAtBase = value;
                m_BaseClock = Clock;
            }
        }

        public float normalizedTime
        {
            get { return length > 0.0f ? time / length : 0.0f; }
            set { time = value * length; }
        }

        public float speed
        {
            get { return m_Speed; }
            set
            {
                // The time so far keeps the old speed; the new speed counts from now.
                float t = time;
                m_Speed = value;
                time = t;
            }
        }

        /// <summary>Whether the state is playing; a Once clip that has run past its end switches itself off.</summary>
        public bool enabled
        {
            get
            {
                if (m_Enabled && Finished)
                {
                    // When a Once or Clamp state stops, this stub leaves its time at the clip's
                    // end (or at zero when the speed is negative). Unity instead resets the time
                    // to the clip's beginning.
                    float end = m_Speed >= 0.0f ? length : 0.0f;
                    m_Enabled = false;
                    m_TimeAtBase = end;
                }
                return m_Enabled;
            }
            set
            {
                if (value == m_Enabled)
                {
                    return;
                }
                float t = time;
                m_Enabled = value;
                time = t;
            }
        }

        bool Finished
        {
            get
            {
                WrapMode mode = EffectiveWrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
                {
                    return false;
                }
                float t = time;
                return m_Speed >= 0.0f ? t > length : t < 0.0f;
            }
        }
    }

    /// <summary>The legacy animation player: a set of named clips, which of them play, and their time.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField]
        private AnimationClip m_Animation;
        [SerializeField]
        private List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField]
        private List<string> m_ClipNames = new List<string>();
        [SerializeField]
        private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField]
        private bool m_PlayAutomatically = true;

        [NonSerialized]
        private List<AnimationState> m_States;

        Animation()
        {
        }

        List<AnimationState> States
        {
            get
            {
                if (m_States == null)
                {
                    m_States = new List<AnimationState>();
                    for (int i = 0; i < m_Clips.Count && i < m_ClipNames.Count; i++)
                    {
                        m_States.Add(new AnimationState(this, m_Clips[i], m_ClipNames[i]));
                    }
                }
                return m_States;
            }
        }

        /// <summary>The default clip, played by Play().</summary>
        public AnimationClip clip
        {
            get { return m_Animation; }
            set { m_Animation = value; }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public bool playAutomatically
        {
            get { return m_PlayAutomatically; }
            set { m_PlayAutomatically = value; }
        }

        /// <summary>
        /// The flag is only kept in this stub and changes nothing, since nothing is animated here,
        /// whether in physics steps or otherwise.
        /// </summary>
        public bool animatePhysics { get; set; }

        public AnimationState this[string name]
        {
            get { return FindState(name); }
        }

        /// <summary>True while any state plays.</summary>
        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States)
                {
                    if (s.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        AnimationState FindState(string name)
        {
            foreach (AnimationState s in States)
            {
                if (s.name == name)
                {
                    return s;
                }
            }
            return null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                Debug.LogError("Animation.AddClip: the clip is null.");
                return;
            }
            AnimationState existing = FindState(newName);
            if (existing != null)
            {
                RemoveClip(newName);
            }
            m_Clips.Add(clip);
            m_ClipNames.Add(newName);
            States.Add(new AnimationState(this, clip, newName));
        }

        public void RemoveClip(string clipName)
        {
            for (int i = States.Count - 1; i >= 0; i--)
            {
                if (States[i].name == clipName)
                {
                    States.RemoveAt(i);
                }
            }
            for (int i = m_ClipNames.Count - 1; i >= 0; i--)
            {
                if (m_ClipNames[i] == clipName)
                {
                    m_ClipNames.RemoveAt(i);
                    m_Clips.RemoveAt(i);
                }
            }
        }

        public void RemoveClip(AnimationClip clip)
        {
            for (int i = States.Count - 1; i >= 0; i--)
            {
                if (States[i].clip == clip)
                {
                    RemoveClip(States[i].name);
                }
            }
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = FindState(name);
            return s != null ? s.clip : null;
        }

        public int GetClipCount()
        {
            return States.Count;
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = FindState(name);
            return s != null && s.enabled;
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        public bool Play(PlayMode mode)
        {
            if (m_Animation == null)
            {
                return false;
            }
            AnimationState s = FindState(m_Animation.name);
            if (s == null || s.clip != m_Animation)
            {
                s = null;
                foreach (AnimationState st in States)
                {
                    if (st.clip == m_Animation)
                    {
                        s = st;
                        break;
                    }
                }
            }
            if (s == null)
            {
                AddClip(m_Animation, m_Animation.name);
                s = FindState(m_Animation.name);
            }
            return PlayState(s, mode);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = FindState(animation);
            if (s == null)
            {
                return false;
            }
            return PlayState(s, mode);
        }

        /// <summary>Stops the others (of the same layer, or all); a state that is not playing starts from the beginning.</summary>
        bool PlayState(AnimationState s, PlayMode mode)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            foreach (AnimationState other in States)
            {
                if (other != s && (mode == PlayMode.StopAll || other.layer == s.layer))
                {
                    other.enabled = false;
                    other.time = 0.0f;
                }
            }
            if (!s.enabled)
            {
                s.time = s.speed >= 0.0f ? 0.0f : s.length;
                s.enabled = true;
            }
            s.weight = 1.0f;
            return true;
        }

        /// <summary>
        /// The crossfade switches to the named state at once through Play, unlike Unity, which
        /// fades it in over a default length while fading the others out.
        /// </summary>
        public void CrossFade(string animation)
        {
            Play(animation);
        }

        /// <summary>
        /// The fadeLength is ignored in this stub and the switch happens at once, unlike Unity,
        /// which fades over that many seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            Play(animation, mode);
        }

        /// <summary>Stops every state and rewinds it.</summary>
        public void Stop()
        {
            foreach (AnimationState s in States)
            {
                s.enabled = false;
                s.time = 0.0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = FindState(name);
            if (s != null)
            {
                s.enabled = false;
                s.time = 0.0f;
            }
        }

        public void Rewind()
        {
            foreach (AnimationState s in States)
            {
                s.time = 0.0f;
            }
        }

        public void Rewind(string name)
        {
            AnimationState s = FindState(name);
            if (s != null)
            {
                s.time = 0.0f;
            }
        }

        /// <summary>
        /// This does nothing in this stub, unlike Unity, where Sample applies every enabled state
        /// at its current time to the animated object at once.
        /// </summary>
        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return States.ToArray().GetEnumerator();
        }
    }
}

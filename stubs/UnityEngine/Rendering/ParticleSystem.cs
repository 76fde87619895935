// Stand-in for the engine: ParticleSystem (a state holder that counts time: nothing is emitted or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    /// <summary>
    /// A particle effect in name only. After Play it emits for its start delay and duration (for
    /// ever when it loops) on scaled time, and its particles live startLifetime seconds longer;
    /// Stop ends the emission and the last particles die startLifetime later; Clear removes them
    /// at once. While particles live it reports at least one (never more than maxParticles).
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        [SerializeField]
        private bool m_Looping = true;
        [SerializeField]
        private float m_Duration = 5.0f;
        [SerializeField]
        private float m_StartLifetime = 5.0f;
        [SerializeField]
        private float m_StartSpeed = 5.0f;
        [SerializeField]
        private float m_StartSize = 1.0f;
        [SerializeField]
        private Color m_StartColor = Color.white;
        [SerializeField]
        private float m_StartDelay;
        [SerializeField]
        private int m_MaxParticles = 1000;
        [SerializeField]
        private bool m_PlayOnAwake = true;
        [SerializeField]
        private float m_PlaybackSpeed = 1.0f;
        [SerializeField]
        private float m_EmissionRate = 10.0f;
        [SerializeField]
        private bool m_EnableEmission = true;
        [SerializeField]
        private ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;

        [NonSerialized]
        private bool m_Active;
        [NonSerialized]
        private bool m_Stopped;
        [NonSerialized]
        private bool m_Paused;
        [NonSerialized]
        private float m_PausedAt;
        [NonSerialized]
        private float m_StartClock;
        // Clock times (scaled) at which the emission ends and the last particle dies.
        [NonSerialized]
        private float m_EmitEndClock;
        [NonSerialized]
        private float m_DeathClock;
        [NonSerialized]
        private int m_Emitted;

        ParticleSystem()
        {
        }

        static float Clock
        {
            get { return Time.time; }
        }

        float Now
        {
            get { return m_Paused ? m_PausedAt : Clock; }
        }

        float Speed
        {
            // A playback speed of zero or less is taken as 0.0001 in this stub, so the clocks
            // still run out, only very slowly, rather than the simulation standing still as it
            // does in Unity at speed zero.
            get { return Math.Max(0.0001f, m_PlaybackSpeed); }
        }

        bool Alive
        {
            get
            {
                if (m_Active && Now > m_DeathClock)
                {
                    m_Active = false;
                    m_Paused = false;
                    m_Emitted = 0;
                }
                return m_Active;
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> systems = new List<ParticleSystem> { this };
            if (withChildren)
            {
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                {
                    if (ps != this)
                    {
                        systems.Add(ps);
                    }
                }
            }
            return systems;
        }

        public bool loop
        {
            get { return m_Looping; }
            set { m_Looping = value; }
        }

        public float duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        public float startLifetime
        {
            get { return m_StartLifetime; }
            set { m_StartLifetime = value; }
        }

        public float startSpeed
        {
            get { return m_StartSpeed; }
            set { m_StartSpeed = value; }
        }

        public float startSize
        {
            get { return m_StartSize; }
            set { m_StartSize = value; }
        }

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public float startDelay
        {
            get { return m_StartDelay; }
            set { m_StartDelay = value; }
        }

        public int maxParticles
        {
            get { return m_MaxParticles; }
            set { m_MaxParticles = Math.Max(0, value); }
        }

        /// <summary>Kept for the content; the stand-in does not start effects on its own.</summary>
        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public float playbackSpeed
        {
            get { return m_PlaybackSpeed; }
            set { m_PlaybackSpeed = value; }
        }

        public float emissionRate
        {
            get { return m_EmissionRate; }
            set { m_EmissionRate = value; }
        }

        /// <summary>
        /// Stored only in this stub: turning emission off changes no clock, so isEmitting and
        /// particleCount report as before. In Unity, no new particles are born while it is off.
        /// </summary>
        public bool enableEmission
        {
            get { return m_EnableEmission; }
            set { m_EnableEmission = value; }
        }

        /// <summary>
        /// Stored only in this stub; no particle positions exist, so Local, World and Custom behave
        /// alike, unlike Unity, where the space decides which transform particles move with.
        /// </summary>
        public ParticleSystemSimulationSpace simulationSpace
        {
            get { return m_SimulationSpace; }
            set { m_SimulationSpace = value; }
        }

        /// <summary>Seconds since Play (within the duration when looping).</summary>
        public float time
        {
            get
            {
                if (!Alive)
                {
                    return 0.0f;
                }
                float t = (Now - m_StartClock) * Speed - m_StartDelay;
                if (t < 0.0f)
                {
                    return 0.0f;
                }
                if (m_Looping && m_Duration > 0.0f)
                {
                    t %= m_Duration;
                }
                return Math.Min(t, m_Duration);
            }
        }

        /// <summary>From Play until Stop, or until the last particle of a one-shot dies.</summary>
        public bool isPlaying
        {
            get { return Alive && !m_Paused && !m_Stopped; }
        }

        public bool isPaused
        {
            get { return Alive && m_Paused; }
        }

        public bool isStopped
        {
            get { return !isPlaying && !isPaused; }
        }

        public bool isEmitting
        {
            get { return Alive && !m_Paused && Now < m_EmitEndClock; }
        }

        public int particleCount
        {
            get
            {
                if (!Alive)
                {
                    return 0;
                }
                return Math.Min(m_MaxParticles, Math.Max(1, m_Emitted));
            }
        }

        public void Play()
        {
            Play(true);
        }

        /// <summary>Starts (or resumes) the system, and its children's when asked.</summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.PlayThis();
            }
        }

        void PlayThis()
        {
            if (Alive && m_Paused)
            {
                float shift = Clock - m_PausedAt;
                m_StartClock += shift;
                m_EmitEndClock += shift;
                m_DeathClock += shift;
                m_Paused = false;
                if (!m_Stopped)
                {
                    return;
                }
            }
            if (Alive && !m_Stopped)
            {
                return;
            }
            float now = Clock;
            m_Active = true;
            m_Stopped = false;
            m_Paused = false;
            m_StartClock = now;
            m_EmitEndClock = m_Looping ? float.PositiveInfinity : now + (m_StartDelay + m_Duration) / Speed;
            m_DeathClock = m_EmitEndClock + m_StartLifetime / Speed;
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>Ends the emission; the particles already out live on for their lifetime.</summary>
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.Alive || ps.m_Stopped)
                {
                    continue;
                }
                ps.m_Stopped = true;
                ps.m_EmitEndClock = Math.Min(ps.m_EmitEndClock, ps.Now);
                ps.m_DeathClock = ps.m_EmitEndClock + ps.m_StartLifetime / ps.Speed;
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.Alive && !ps.m_Paused)
                {
                    ps.m_PausedAt = Clock;
                    ps.m_Paused = true;
                }
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>Removes every particle; a system still emitting goes on.</summary>
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Emitted = 0;
                if (ps.Alive && !ps.isEmitting && !ps.m_Paused)
                {
                    ps.m_Active = false;
                }
            }
        }

        /// <summary>Adds particles at once, which live startLifetime seconds.</summary>
        public void Emit(int count)
        {
            if (count <= 0)
            {
                return;
            }
            m_Emitted += count;
            float now = Clock;
            if (!Alive)
            {
                m_Active = true;
                m_Stopped = true;
                m_Paused = false;
                m_StartClock = now;
                m_EmitEndClock = now;
            }
            m_DeathClock = Math.Max(m_DeathClock, now + m_StartLifetime / Speed);
        }

        /// <summary>True while the system emits or has particles alive (its children's too, when asked).</summary>
        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.Alive)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

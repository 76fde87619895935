/*
 * Value type for one collectible ring. It stores its type, world position, up vector, offset from
 * the start of its streak and magnet-movement state. CheckCollection compares the ring with the
 * player's positions on two successive updates. On a hit it triggers the scoring, audio, animation
 * and dash effects for the type, clears Active and returns true. Because Ring is a struct, that
 * change lands only on the instance the method is called on, so calling it on a copy leaves the
 * stored ring active.
 */
using System;
using SonicDash.Gameplay;
using SonicDash.Player;
using UnityEngine;

namespace SonicDash.Rings
{
    [Serializable]
	public struct Ring
	{
		/// <summary>
		/// Counts the Type values (four) and sizes the per-type arrays in Settings.
		/// </summary>
		public static readonly int TypeLength = Enum.GetValues(typeof(Type)).Length;
        public enum Type { Gold, Green, Pink, Blue }

		/// <summary>
		/// Active is the only flag, and the setter changes just that bit.
		/// </summary>
		[Flags]
		private enum State
		{
			Active = 1,
		}

        /// <summary>
        /// Runtime-only. Of the ring's fields, only the offset, the up vector and the type are
        /// saved.
        /// </summary>
        [NonSerialized]
        private Vector3 m_position;
		[NonSerialized]
        private State m_state;

        //Need to be able to save this to disk, and have it spread over the sequence
		[SerializeField]
        private Vector3 m_offset;

        //Need to save this
        [SerializeField]
        private Vector3 m_up;

        //Need to be able to save this to quickly check for type
        [SerializeField]
        private Type m_type;

        /// <summary>
        /// These private fields have no SerializeField, so Unity does not save them and they take
        /// default values on load.
        /// </summary>
        private bool m_magnetized;
        private Vector3 m_originalPosition;

        private float m_timeMoving;
        /// <summary>
        /// Exposed as AttractionTimeReciprocal and set to 1 by the constructor.
        /// </summary>
        private float m_attractionTime;

        public Ring(Type type, Vector3 position, Vector3 up, Vector3 streakStart)
		{
            m_type = type;
            m_position = position;
			m_up = up;
			m_state = State.Active;
			// The offset is relative to the streak start. For example, a position of (0,0,10) with
			// a start of (0,0,4) gives (0,0,6).
			m_offset = position - streakStart;
            m_magnetized = false;
            m_originalPosition = position;
            m_timeMoving = 0;
            m_attractionTime = 1f;
        }

		public Vector3 Position { get { return m_position; } set { m_position = value; } }
        public bool Magnetized { get { return m_magnetized; } set { m_magnetized = value; } }
        public Vector3 OriginalPosition { get { return m_originalPosition; } set { m_originalPosition = value; } }
        public float TimeMoving { get { return m_timeMoving; } set { m_timeMoving = value; } }
        public float AttractionTimeReciprocal { get { return m_attractionTime; } set { m_attractionTime = value; } }

        public Vector3 Up { get { return m_up; } }
		public Vector3 Offset { get { return m_offset; } }
        public Type RingType { get { return m_type; } }

        public bool Active
		{
			get { return (m_state & State.Active) != 0; }
			set
			{
				if (value)
				{
					m_state |= State.Active;
				}
				else
				{
					m_state &= ~State.Active;
				}
			}
		}

		public bool CheckCollection(Vector3 previousPosition, Vector3 currentPosition)
		{
            // Both player positions are raised along the ring's up vector by Settings.Offset
            // before comparing.
            Vector3 previousHero = previousPosition + m_up * Settings.Offset;
            Vector3 currentHero = currentPosition + m_up * Settings.Offset;

            Vector3 towardsPreviousHero = m_position - previousHero;
            Vector3 towardsCurrentHero = m_position - currentHero;

            const float kCollectionDistance = 0.9f;
            float dot = Vector3.Dot(towardsPreviousHero, towardsCurrentHero);

            //Check to make sure the ring isn't behind the player
            //Check to ensure the ring hasn't been passed
            //Check to ensure ring is within given collection distance.
            if (dot <= 0 || (currentHero - m_position).sqrMagnitude <= kCollectionDistance * kCollectionDistance)
			{
                if (m_type == Type.Gold)
                {
                    Audio.RingCollected();
                    MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, 1f);
                    if (this.Magnetized == true)
                        MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsCollectedWithMagnet, 1);
                    MonoSingleton<Team>.Instance.CurrentCharacter.AnimationController.RingCollected();
                }
                else if (m_type == Type.Blue)
                {
                    Audio.OrbCollected();
                    MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.OrbsCollected, 1f);
                    MonoSingleton<Team>.Instance.CurrentCharacter.AnimationController.OrbCollected();
                    MonoSingleton<Dashing>.Instance.IncreaseCharge(MonoSingleton<Team>.Instance.CurrentCharacter.DashingChargePerRing); //Add Dash Amt when it's a blue ring.
                }
                    

                // Active is cleared here but never read by this method, so the result depends only
                // on position.
                m_state &= ~State.Active;
				return true;
			}
			return false;
		}
	}
}

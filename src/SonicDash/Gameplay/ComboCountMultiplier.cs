using System;
using SonicDash.Constants;
using SonicDash.Utils;
using SonicDash.SpriteBehaviour;
using UnityEngine;

namespace SonicDash.Gameplay
{
	/// <summary>
	/// A Sprite Behaviour that uses the combo length to create a multiplier effect for the score (bonus) a smaller window can be opened with an ability - this window is where the combo is active
	/// </summary>
	public class ComboCountMultiplier : BonusAbilityObject
	{
		[SerializeField] private Scoring.ScoreCriteria m_affectsScoreModifier;
		[Range(1, 50)][SerializeField] private int m_multiplier = 2;

		/// <summary>
		/// Only applies while the ability is unlocked; when locked it is 1, so it leaves the score
		/// unchanged.
		/// </summary>
		public int Multiplier
		{
			get { return m_unlocked ? m_multiplier : 1; }
			private set { m_multiplier = value; }
		}

		public Scoring.ScoreCriteria AffectsScoreModifier
		{
			get { return m_affectsScoreModifier; }
			set { m_affectsScoreModifier = value; }
		}
	}
}

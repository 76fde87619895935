/*
 * A bonus ability object that records which single threat type it protects against; None means no
 * threat.
 */
using UnityEngine;

namespace SonicDash.Gameplay
{
	public class ProtectionAbility : BonusAbilityObject 
	{
		public enum ThreatType
		{
			None,
			Crabmeat,
			MotoBug,
			Spike,
			Mine,
			BuzzBomber
		}

		[SerializeField]	
		private ThreatType m_protectsAgainst;

		public ThreatType ProtectsAgainst
		{
			get { return m_protectsAgainst; }
			set { m_protectsAgainst = value; }
		}
	}
}

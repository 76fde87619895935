/*
 * Holds per-object scoring tweaks set in the inspector: a base and an additional combo delta, a
 * combo timeout multiplier limited to 0–10 in the inspector, and one multiplier per ScoreCriteria,
 * all exposed read-only.
 */
using UnityEngine;
using SonicDash.Gameplay;
using SonicDash.Utils;

public class ScoreModifier : MonoBehaviour 
{
	[SerializeField]
	private int m_baseComboDelta;

	[SerializeField]
	private int m_additionalComboDelta;

	[SerializeField]
	private float[] m_multipliers = new float[EnumUtilities.GetCount<Scoring.ScoreCriteria>()];

	[SerializeField, Range(0f, 10f)]
	private float m_comboTimeoutMultiplier = 1f;

	public ScoreModifier()
	{
		for(int i = 0; i < m_multipliers.Length; i++)
		{
			m_multipliers[i] = 1f;
		}
	}

	public float GetMultiplier(Scoring.ScoreCriteria criteria)
	{
		int id = (int)criteria;
		// Criteria past the end of the array, as with a shorter serialized array, count as a
		// neutral 1.
		return (id < m_multipliers.Length ? m_multipliers[id] : 1f);
	}

	public int BaseComboDelta
	{
		get{ return m_baseComboDelta; }
	}

	public int AdditionalComboDelta
	{
		get{ return m_additionalComboDelta; }
	}

	public float ComboTimeoutMultiplier
	{
		get{ return m_comboTimeoutMultiplier; } 
	}
}

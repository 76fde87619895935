/*
 * Runs a timed score bonus for one scoring criterion. On a tunnel entry a random index stages the
 * criterion, multiplier and description at that index as the next bonus; on the exit they become
 * current and the countdown restarts, which Update runs down by Time.deltaTime.
 * GetCurrentMultiplier gives the bonus only for the current criterion while time is left, and 1
 * otherwise. The multiplier and description arrays are read at the same index as
 * m_possibleCriterias, so they need at least as many entries. The tunnel handlers are reached
 * through the names registered in Start.
 */
using UnityEngine;

namespace SonicDash.Gameplay {
public class StageScoreMultiplier : MonoSingleton<StageScoreMultiplier> {

	private Scoring.ScoreCriteria? m_currentScoringBonusCriteria;
	private float m_currentScoringBonusMultiplier;
	private Lorsalio.Localisation.LanguageStringIdentifier m_currentCriteriaStringIdentifier;

	private Scoring.ScoreCriteria? m_nextScoringBonusCriteria;
	private float m_nextScoringBonusMultiplier;
	private Lorsalio.Localisation.LanguageStringIdentifier m_nextCriteriaStringIdentifier;

	private float m_durationLeft;


	//Configurable
	[SerializeField]
	private Scoring.ScoreCriteria[] m_possibleCriterias = { Scoring.ScoreCriteria.RingsCollected,
															Scoring.ScoreCriteria.EnemiesDestroyed,
															Scoring.ScoreCriteria.DistanceCovered,
															Scoring.ScoreCriteria.Combo };

	[SerializeField]
	private Lorsalio.Localisation.LanguageStringIdentifier[] m_possibleCriteriasDescriptions;

	[SerializeField]
	private float[] m_possibleMultipliers = { 2.0f, 2.0f, 2.0f, 2.0f };

	/// <summary>
	/// Evaluates to 600000 and is copied into m_durationLeft on each tunnel exit.
	/// </summary>
	[SerializeField]
	private float m_duration = 10 * 60000;

	//----- interface -----

	public float GetCurrentMultiplier(Scoring.ScoreCriteria criteria)
	{
		// The nullable criterion compares false while no bonus is set, so the result stays 1 until
		// the first tunnel exit with a staged criterion.
		if (criteria == m_currentScoringBonusCriteria && m_durationLeft > 0.0f)
		{
			return m_currentScoringBonusMultiplier;
		}

		return 1.0f;
	}

	public Scoring.ScoreCriteria? GetCurrentCriteria
	{
		get
		{
			return m_currentScoringBonusCriteria;
		}
	}

	public Lorsalio.Localisation.LanguageStringIdentifier GetCurrentCriteriaStringIdentifier
	{
		get
		{
			return m_currentCriteriaStringIdentifier;
		}
	}

	public Scoring.ScoreCriteria? GetNextCriteria
	{
		get
		{
			return m_nextScoringBonusCriteria;
		}
	}

	public Lorsalio.Localisation.LanguageStringIdentifier GetNextCriteriaStringIdentifier
	{
		get
		{
			return m_nextCriteriaStringIdentifier;
		}
	}



	public float GetNextMultiplierValue
	{
		get
		{
			return m_nextScoringBonusMultiplier;
		}
	}

	//----- end interface -----
	
	private void Start()
	{
		HLEventDispatch.RegisterInterest("EnterTunnel", this);
		HLEventDispatch.RegisterInterest("ExitTunnel", this);
	}

	private void Update()
	{
		if (m_durationLeft > 0.0f)
		{
			m_durationLeft -= Time.deltaTime;
		}
		// Clamps the overshoot from the last frame so the remaining time never goes below zero.
		if (m_durationLeft < 0.0f)
		{
			m_durationLeft = 0.0f;
		}
	}

	private void SelectNextCriteria()
	{
		int randomCriteriaIndex = Random.Range(0, m_possibleCriterias.Length);

		m_nextScoringBonusCriteria = m_possibleCriterias[randomCriteriaIndex];
		m_nextScoringBonusMultiplier = m_possibleMultipliers[randomCriteriaIndex];
		m_nextCriteriaStringIdentifier = m_possibleCriteriasDescriptions[randomCriteriaIndex];

	}

	private void Event_EnterTunnel()
	{
		SelectNextCriteria();
	}

	private void Event_ExitTunnel()
	{
		m_currentScoringBonusCriteria		= m_nextScoringBonusCriteria;
		m_currentScoringBonusMultiplier		= m_nextScoringBonusMultiplier;
		m_currentCriteriaStringIdentifier	= m_nextCriteriaStringIdentifier;

		m_durationLeft = m_duration;

		// With the staged criterion cleared, a second exit without a new entry makes the current
		// criterion null, so the bonus stays at 1 even though the timer restarts. The staged
		// description is not cleared.
		m_nextScoringBonusCriteria = null;
		m_nextScoringBonusMultiplier = 1.0f;
	}


}

} // SonicDash.Gameplay

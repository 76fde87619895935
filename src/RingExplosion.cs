using UnityEngine;
using SonicDash;
using SonicDash.Player;

/// <summary>
/// The burst of rings a runner drops when a hit costs it its held rings: the dropped rings are
/// counted and scattered from the runner.
/// </summary>
public class RingExplosion : Singleton<RingExplosion>
{
	[SerializeField]
	private ParticleSystem m_ringParticles;

	/// <summary>
	/// Most rings shown at once, however many were lost.
	/// </summary>
	[SerializeField]
	private int m_maxRingsShown = 30;

	public void TriggerRingLoss(int numRings)
	{
		MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.DroppedRings, numRings);

		if (m_ringParticles != null && Team.Instance != null && Team.Instance.CurrentCharacter != null)
		{
			m_ringParticles.transform.position = Team.Instance.CurrentCharacter.GetRingExplosionPosition().position;
			m_ringParticles.Emit(Mathf.Min(numRings, m_maxRingsShown));
		}
	}
}

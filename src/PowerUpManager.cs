using UnityEngine;
using SonicDash;

/// <summary>
/// Keeps the red star rings found on the track: a collected one is added to the profile's free
/// red star rings and counted for the day; every one that leaves the track marks the day one was
/// spawned.
/// </summary>
public class PowerUpManager : MonoSingleton<PowerUpManager>
{
	public void RSRCollected()
	{
		MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.RSRCollected, 1);

		HLTime.HLDateTime now = HLTime.GetCurrentTime();
		HLTime.HLDateTime lastDay = PlayerState.Instance.LastDaySpawnedRSR;
		bool sameDay = lastDay != null && lastDay.CurrentTime.Date == now.CurrentTime.Date;

		using (PlayerStateWriter writer = new PlayerStateWriter("RSRCollected"))
		{
			writer.PlayerState.AddFreeRedStarRings(1);
			writer.PlayerState.setNumRSRCollectedToday((sameDay ? PlayerState.Instance.NumRSRCollectedToday : 0) + 1);
			writer.PlayerState.SetLastDataSpawnedRSR(now);
		}
	}

	public void RSRDespawned()
	{
		using (NonCriticalPlayerStateWriter writer = new NonCriticalPlayerStateWriter())
		{
			writer.PlayerState.SetLastDataSpawnedRSR(HLTime.GetCurrentTime());
		}
	}
}

using UnityEngine;

/// <summary>
/// The object the device's plugins report back to by name; hands the ad reports on to
/// Lorsalio.Ads.
/// </summary>
public class AlleLorController : MonoSingleton<AlleLorController>
{
	public void AdsIncentivisedVideoComplete(string adProvider)
	{
		Lorsalio.Ads.AdIncentivisedVideoComplete(adProvider);
	}

	public void Ads3rdPartyInactive(string adProvider)
	{
		Lorsalio.Ads.AdInactive(adProvider);
	}
}

using UnityEngine;

/// <summary>
/// Rewarded videos through the ad network's SDK, which it starts. How a shown video ended goes to
/// Lorsalio.Ads: watched through, then closed.
/// </summary>
public class FyberAdsManager : MonoSingleton<FyberAdsManager>
{
	private const string Provider = "Fyber";

	protected override void Awake()
	{
		base.Awake();
		AdNetwork.Sdk.Start();
	}

	public bool IsVideoReady()
	{
		return AdNetwork.Sdk.IsVideoReady;
	}

	public void ShowRewardedVideo()
	{
		AdNetwork.Sdk.ShowVideo(OnVideoClosed);
	}

	private void OnVideoClosed(bool watched)
	{
		if (watched)
		{
			Lorsalio.Ads.AdIncentivisedVideoComplete(Provider);
		}
		Lorsalio.Ads.AdInactive(Provider);
	}
}

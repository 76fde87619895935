/*
 * Static front end for advertising. Initialise tries once to create the native ad interface, and
 * the calls that use it check s_adsInterface for null and do nothing until it exists.
 * Interstitials, banners and promotions go to the native class, while rewarded videos are checked
 * and shown through a separate manager singleton. A rewarded view runs through shared static
 * state: ShowRewarded stores the callback and clears m_rewardedWatched,
 * AdIncentivisedVideoComplete sets it, and AdInactive reports it once. Two four-slot ring buffers
 * hold recent status lines for the RewardedStatus and InterstitialStatus texts.
 */
using UnityEngine;

namespace Lorsalio {
//============================================================================
public class Ads {
	public delegate void OnIncentivisedVideoCallback(bool success, string provider);
	/// <summary>
	/// Held from ShowRewarded until AdInactive; a later ShowRewarded replaces any callback still
	/// pending.
	/// </summary>
	static OnIncentivisedVideoCallback m_incentivisedVideoCallback					= null;

	//------------------------------------------------------------------------
	const int MaxNumStatus = 4;
	static AndroidJavaClass s_adsInterface									= null;
	static bool m_interstitialsShowing										= false;
	static bool m_rewardedWatched											= false;
	static bool m_enabled													= false;
	
	/// <summary>
	/// Count numbers every status ever added, while Index points at the newest slot and stays -1
	/// until the first add, which makes the status getter return an empty string.
	/// </summary>
	static int RewardedStatusCount											= 0;
	static int RewardedStatusIndex											= -1;
	static string[] RewardedStatusList										= new string[MaxNumStatus];
	
	static int InterstitialStatusCount										= 0;
	static int InterstitialStatusIndex										= -1;
	static string[] InterstitialStatusList									= new string[MaxNumStatus];
	
	public static bool InterstitialsShowing									{ get{return(m_interstitialsShowing);} }

	//------------------------------------------------------------------------
	public static void Initialise() {
		// m_enabled is set even when creation throws, so a failed Initialise is not retried and
		// s_adsInterface stays null, leaving the native calls disabled.
		if(!m_enabled) {
			try {
				s_adsInterface = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.adverts.HLAdvertsInterface");
				s_adsInterface.CallStatic("Initialise");
			}
			catch(AndroidJavaException) {
				s_adsInterface = null;
			}
			m_enabled = true;
		}
	}

	//------------------------------------------------------------------------
	public static void Cache()
	{
		if (SonicDash.SupportedFeatures.IsFeatureSupported(SonicDash.SupportedFeatures.FeatureType.Ads) && s_adsInterface != null)
		{		
            s_adsInterface.CallStatic("Cache");
        }
	}
	
	//------------------------------------------------------------------------
	public static void ShowInterstitial()
	{
		if(s_adsInterface != null)
		{
			// Set before display; only AdInactive clears it again.
			m_interstitialsShowing = true;
			s_adsInterface.CallStatic("Display");
		}
	}
	
	//------------------------------------------------------------------------
	public static bool IsRewardedReady()
	{
		// Unlike ShowRewarded, this does not check s_adsInterface, so it can report ready while
		// ShowRewarded would do nothing.
		return FyberAdsManager.Instance.IsVideoReady();
	}
	
	//------------------------------------------------------------------------
	public static void ShowRewarded(OnIncentivisedVideoCallback callback)
	{
		if(s_adsInterface != null)
		{
			// Reset before showing so a completion flag left over from an earlier video is not
			// reported for this one.
			m_rewardedWatched = false;
			m_incentivisedVideoCallback = callback;
			FyberAdsManager.Instance.ShowRewardedVideo();
		}
	}

	//------------------------------------------------------------------------
	public static void DisplayBanner(string spaceName, bool top)
	{
		if(s_adsInterface != null)
		{
			s_adsInterface.CallStatic("DisplayBanner", spaceName, top);
		}
	}
	
	//------------------------------------------------------------------------
	public static void CloseBanner(string spaceName)
	{
		if(s_adsInterface != null)
		{
			s_adsInterface.CallStatic("CloseBanner", spaceName);
		}
	}
	
	//------------------------------------------------------------------------
	public static bool IsMoreGamesReady()
	{
		if(s_adsInterface != null)
		{
			return s_adsInterface.CallStatic<bool>("IsMoreGamesReady");
		}
		return false;
	}
	
	//------------------------------------------------------------------------
	public static void ShowMoreApps()
	{
		if(s_adsInterface != null)
		{
			s_adsInterface.CallStatic("DisplayMoreGames");
		}
	}
	
	//------------------------------------------------------------------------
	public static void ShowCrossPromo()
	{
		if(s_adsInterface != null)
		{
			s_adsInterface.CallStatic("DisplayCrossPromo");
		}
	}
	
	//------------------------------------------------------------------------
	public static bool RewardedFullyWatched()
	{
		return m_rewardedWatched;
	}

	//------------------------------------------------------------------------
	public static void AdActive(string adProvider)
	{
	}
	
	//------------------------------------------------------------------------
	public static void AdIncentivisedVideoComplete(string adProvider)
	{
		m_rewardedWatched = true;
	}
	
	//------------------------------------------------------------------------
	public static void AdInactive(string adProvider)
	{	
		// Clears the interstitial flag and, if a rewarded callback is pending, passes it whether
		// the video completed plus an empty provider name, then drops it so it fires at most once
		// per ShowRewarded.
		m_interstitialsShowing = false;

		if (m_incentivisedVideoCallback != null)
		{
			m_incentivisedVideoCallback(m_rewardedWatched, string.Empty);
			m_incentivisedVideoCallback = null;
		}
	}
	
	//------------------------------------------------------------------------
	public static void AdFailedToLoad()
	{
	}
	
	//------------------------------------------------------------------------
	public static void OnApplicationFocus(bool focusState)
	{
	}
	
	//------------------------------------------------------------------------
	public static void OnApplicationPause(bool pauseState)
	{
	}
	
	//------------------------------------------------------------------------
	public static void OnApplicationQuit()
	{
	}

    //------------------------------------------------------------------------
	public static void ChangeAddUnits(string phoneAdUnit, string tabletAdUnit)
	{
		if(SonicDash.SupportedFeatures.IsFeatureSupported(SonicDash.SupportedFeatures.FeatureType.Ads) && s_adsInterface != null)
		{
            s_adsInterface.CallStatic("ChangeAddUnits", phoneAdUnit, tabletAdUnit);
		}
	}

    //------------------------------------------------------------------------
	static void AddRewardedStatus(string status)
	{
		RewardedStatusCount ++;
		// With MaxNumStatus 4 the index runs 0, 1, 2, 3, 0, so the fifth status, written as "5 -
		// status", overwrites slot 0 that held the first.
		RewardedStatusIndex = (RewardedStatusIndex + 1) % MaxNumStatus;
		RewardedStatusList[RewardedStatusIndex] = string.Format("{0} - {1}", RewardedStatusCount, status);
	}
	
	//------------------------------------------------------------------------
	static void AddInterstitialStatus(string status)
	{
		InterstitialStatusCount ++;
		InterstitialStatusIndex = (InterstitialStatusIndex + 1) % MaxNumStatus;
		InterstitialStatusList[InterstitialStatusIndex] = string.Format("{0} - {1}", InterstitialStatusCount, status);
	}
	
	//------------------------------------------------------------------------
	public static string RewardedStatus					
	{ 
		get
		{
			if(RewardedStatusIndex >= 0)
			{
				System.Text.StringBuilder buildRewardedStatus = new System.Text.StringBuilder();
				buildRewardedStatus.AppendLine("Rewarded Ads [" + (IsRewardedReady() ? "Ready" : "Not ready") + "]");
				// Walks from the slot after the newest, wrapping round to just before it, so lines
				// come out oldest to newest, with slots still null before the buffer fills
				// skipped; the newest is appended last. Example: newest at index 1 reads slots 2,
				// 3 and 0, then 1.
				for(int i = (RewardedStatusIndex + 1) % MaxNumStatus; i != RewardedStatusIndex; i = (i + 1) % MaxNumStatus)
				{
					if(RewardedStatusList[i] != null)
						buildRewardedStatus.AppendLine(RewardedStatusList[i]);
				}
				if(RewardedStatusList[RewardedStatusIndex] != null)
					buildRewardedStatus.AppendLine(RewardedStatusList[RewardedStatusIndex]);
				return(buildRewardedStatus.ToString());
			}
			return string.Empty;
		}
	}
	
	//------------------------------------------------------------------------
	public static string InterstitialStatus
	{
		get
		{
			if(InterstitialStatusIndex >= 0)
			{
				System.Text.StringBuilder buildInterstitialStatus = new System.Text.StringBuilder();
				buildInterstitialStatus.AppendLine("Interstitial Ads");
				// Same oldest-to-newest walk as RewardedStatus, under a heading with no ready
				// state.
				for(int i = (InterstitialStatusIndex + 1) % MaxNumStatus; i != InterstitialStatusIndex; i = (i + 1) % MaxNumStatus)
				{
					if(InterstitialStatusList[i] != null)
						buildInterstitialStatus.AppendLine(InterstitialStatusList[i]);
				}
				if(InterstitialStatusList[InterstitialStatusIndex] != null)
					buildInterstitialStatus.AppendLine(InterstitialStatusList[InterstitialStatusIndex]);
				return(buildInterstitialStatus.ToString());
			}
			return string.Empty;
		}
	}

}

} // namespace Lorsalio

using UnityEngine;
using SonicDash.UI;
using SonicDash.Analytics;
using SonicDash.FTUE;

namespace SonicDash
{
	/// <summary>
	/// Singleton deciding when to enqueue the rate-us dialog. A request raised in game can be held
	/// and shown on the next LandingPage call.
	/// </summary>
	public class RateUs : MonoSingleton<RateUs>
	{
		// Pick an option at which point you want the popup to appear...
		//************************************************************************
		public enum WhenToAsk
		{
			/// <summary>
			/// When m_waitToReturnToLanding is set, this value only releases a request held
			/// earlier. It never runs the run-count or FTUE checks itself.
			/// </summary>
			LandingPage,
			AfterResults,
			AfterHighscore,
			AfterRSRPrize,
			AfterLevelUp
		}

		// Set it in the inspector to say whether to ask during the FTUE or not.
		[SerializeField] private bool m_askDuringFTUE;

		// These two should never be set in the inspector...
		private bool m_rateLater;
		/// <summary>
		/// Set when a request qualifies away from the landing page while waiting is enabled. Read
		/// on the next LandingPage call.
		/// </summary>
		private bool m_ratePending;
		//************************************************************************


		// Set these values in the inspector...
		//*************************************************************************************
		[SerializeField] private string 	m_storeURL_iTunes 		  = "https://itunes.apple.com/app/id000000000";
		/// <summary>
		/// StoreURL returns this field.
		/// </summary>
		[SerializeField] private string 	m_storeURL_GooglePlay 	= "https://play.google.com/store/apps/details?id=com.example.app";

		// The number of runs a player must play before we ask them to rate us...
		[SerializeField] private int 			m_numberOfRunsBeforeAsking = 3;

		// Set this in the inspector to control at which point in the game we ask them to rate us...
		[SerializeField] private WhenToAsk m_whenToAsk = WhenToAsk.AfterHighscore;

		// Set it in the inspector to say whether to wait until they return to the landing page, before changing the flow from within the game!
		[SerializeField] private bool m_waitToReturnToLanding = true;
		//*************************************************************************************
		public string 		StoreURL 	 { get { return m_storeURL_GooglePlay ; } }
	 
	 
	
		/**
		 * Called to see if we should display the POPUP.
		 */
		public void TryShowRateUsDialog(WhenToAsk situation)
		{
			// Early out if the user says never to ask again, or that they want to be asked later...
			if( m_rateLater || PlayerState.Instance.AppRated ) { return; }
		
		
			// True whenever the run-count, situation and FTUE checks must be made. It is false
			// only for LandingPage while waiting is enabled.
			bool delayRate 		= false;
			bool rateApp 			= false;
		
			
			// Delay asking the user to rate us, so that FTUE looks better...
			//*********************************************************************************************************
			if( m_waitToReturnToLanding )
			{
				// Show the popup rate us - when we arrive at the LandingScreen...
				if( WhenToAsk.LandingPage == situation )
				{
					// Shows the dialog only if an earlier situation already qualified.
					rateApp = m_ratePending;
				}
				else
				{
					// Check the conditions below, before trying to show rate popup...
					delayRate = true;
				}
			}
			else
			{
				// Check the conditions below, before trying to show rate popup...
        delayRate = true;
			}
			//*********************************************************************************************************
		
			
			// Check we are prepared to ask the player to rate us...
			// have they played a certain number of times; and if so, when should we ask them...
			if (delayRate && !rateApp && m_whenToAsk == situation && PlayerStats.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_Session ) >= m_numberOfRunsBeforeAsking)
			{
				// We want to ask after the 2nd character is unlocked......
				if( FTUEManager.Instance.IsPhaseComplete( FTUEManager.Phase.FTUE_Run_With_Second_Character ) || m_askDuringFTUE )
					rateApp = true;
			}
			
			
			// Should we ask them to rate us...?
			if( rateApp )
			{
				
				// If needs be, we should postpone this operation,
				// until we return to the landing-page - such that FTUE looks more progressive...
				if( m_waitToReturnToLanding && WhenToAsk.LandingPage != situation )
				{
					// Held rather than shown, so the dialog does not interrupt flow outside the
					// landing page.
					m_ratePending = true;
				}
				else
				{
					// Record in stats that it was shown...
					PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.RateUsDialogShown, 1 );
					
					// Display dialog...
					DialogSystem.Instance.EnqueuePage( DialogPageIdentifier.rate_us );
				}
			}
		}
	
		
		
		/// <summary>
		/// Takes user to the store page of the app...
		/// </summary>
		public void UserRequest_Rate()
		{
			// Register that user is happy to rate the app...
			Telemetry.A26_RateMeDialogShown( "YES" );
			using (PlayerStateWriter writer = new PlayerStateWriter("SetAppRated"))
				writer.PlayerState.SetAppRated("1.4.0");
		
			// Redirect user to the store...
			Application.OpenURL( StoreURL );
		}
	
	
	
		/// <summary>
		/// User has requested that they do not want to rate the game...
		/// </summary>
		public void UserRequest_DontRate()
		{
			// Register that user never wants to rate the app...
			Telemetry.A26_RateMeDialogShown( "NEVER" );
			using (PlayerStateWriter writer = new PlayerStateWriter("SetAppRated"))
				writer.PlayerState.SetAppRated(string.Empty);
		}



		/// <summary>
		/// User would want to rate the game, but not just now.
		/// Do not ask again...
		/// </summary>
		public void UserRequest_RateLater()
		{
			Telemetry.A26_RateMeDialogShown( "NOT NOW" );
			// Not serialized, so this blocks every later TryShowRateUsDialog call only for the
			// life of this instance.
			m_rateLater = true;
		}
	}
}

using System.Collections;
using UnityEngine;
using SonicDash;
using SonicDash.Analytics;
using SonicDash.Constants;
using SonicDash.Events;
using SonicDash.Loaders;
using SonicDash.Missions;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.Utils;
using Lorsalio.Localisation;
using SonicDash.Boss;
using Event = SonicDash.Events.Event;

/// <summary>
/// Controls the game flow after the boot phase.
/// </summary>
public class GameFlow : MonoSingleton<GameFlow>
{
	#region Public Properties

	/// <summary>
	/// Gets a value indicating whether a run is in progress.
	/// </summary>		
	public bool RunInProgress
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets a value indicating whether the player quit from the run.
	/// </summary>		
	public bool HasQuitFromRun
	{
		get;
		private set;
	}

	#endregion // Public Properties

	#region Private Properties

	private bool m_waitingForSwipeIn;
	private bool m_noInternetDetected;

	#endregion // Private Properties

	#region Public Methods

	/// <summary>
	/// Returns at once; the run is set up over several frames by the coroutine, and RunInProgress
	/// only turns true at the end of it.
	/// </summary>
	public void GameStartSelected(RunType type, Event currentEvent = null)
	{
		StartCoroutine(RequestRun(type, currentEvent));
	}

	#endregion // Public Methods

	#region Mono Behaviour

	private void Start()
	{
		HLEventDispatch.RegisterInterest("EndRunning", this);
		HasQuitFromRun = false;
	}

    #endregion

    #region GameSwipe Delegates

	public void OnGameSwipeComplete()
	{
		m_waitingForSwipeIn = false;
	}

	public void OnGameSwipeRemoved()
	{
		
	}

	#endregion

	#region Private Methods

	private IEnumerator RequestRun(RunType type, Event currentEvent = null)
	{
		// Disable the navigation's bar
		MenuSystem.Instance.CurrentPage.SetInteractable(false);
		
		// Set before the swipe page is shown; OnGameSwipeComplete clears it. If that callback
		// never comes, this coroutine waits forever.
		m_waitingForSwipeIn = true;
		OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.game_swipe);

		while (m_waitingForSwipeIn)
		{
			yield return null;
		}

		// Emtpy the menu's stack
		MenuSystem.Instance.CloseAllPages();
		OverlaySystem.Instance.LoadInGameOverlays(currentEvent);

		// Setup the track for the next run.
		bool useStandardTemplates = true;
		int zonesListIndex = 0;
		string[] zonesListToUse = TrackResourcesManager.s_normalZones;

		if (currentEvent != null)
		{
			// Clears any speed override left from an earlier event run; a boss may set a new one
			// below.
			TrackResourcesManager.Instance.ClearOverrideSpeedDescriptor();

			if (currentEvent.Def.SpecialZones != null && currentEvent.Def.SpecialZones != string.Empty)
			{
				// Spaces are removed before splitting, so "a, b" gives the entries "a" and "b".
				// This replaces the shared static list.
				TrackResourcesManager.s_specialZones = currentEvent.Def.SpecialZones.Replace(" ", string.Empty).Split(',');
                zonesListToUse = TrackResourcesManager.s_specialZones;
				zonesListIndex = 0;
			}

			if (currentEvent.Def.HasSpecialLineUp == true)
			{
				CharacterLoader.Instance.SetSpecialCharacterLineUp(currentEvent.Def.SpecialLineUp);

				// Check if the character lineup contains shadow only - in that case, ignore the track generator templates, 
				// use shadow templates instead.
				bool useShadowSpecialTemplates = false;

				// Default (empty) slots are skipped. Any other non-Shadow character stops the loop
				// and turns the flag off, so a lineup of Shadow plus empty slots uses the Shadow
				// templates.
				for (int i = 0; i < currentEvent.Def.SpecialLineUp.Length; ++i)
				{
					if (currentEvent.Def.SpecialLineUp[i] == CharacterDefines.Type.Shadow)
					{
						useShadowSpecialTemplates = true;
					}
					else if (currentEvent.Def.SpecialLineUp[i] != default(CharacterDefines.Type))
					{
						useShadowSpecialTemplates = false;
						break;
					}
				}

				if (useShadowSpecialTemplates)
				{
					TracksManager.Instance.GetTrackGenerator(SonicDash.Track.Track.Type.Main).OverrideTemplates(TracksManager.Instance.m_shadowEventTemplates, true);
					useStandardTemplates = false;
				}

			}
			else
			{
				CharacterLoader.Instance.SetRegularCharacterLineUp();
			}

			if (currentEvent.Def.SpecialBoss != null && currentEvent.Def.SpecialBoss != string.Empty)
			{
				// Waits until the boss loader exists, then until the boss has loaded, before
				// reading its templates and speed.
				yield return StartCoroutine(BossLoader.WaitOnInstance());

				yield return StartCoroutine(BossLoader.Instance.LoadBoss(false));
				TrackGeneratorTemplates templates = BossLoader.Instance.CurrentBoss.GetBossTemplates();
				if (templates != null)
				{
                    TracksManager.Instance.GetTrackGenerator(SonicDash.Track.Track.Type.Main).OverrideTemplates(templates, true);
					useStandardTemplates = false;
				} 
				
				SpeedDescriptor speedDescriptor = BossLoader.Instance.CurrentBoss.GetSpeedDescriptor();
				if(speedDescriptor != null)
				{
					TrackResourcesManager.Instance.OverrideSpeedDescriptor(speedDescriptor);
				}
			}
		}

		// Runs after all overrides, so the flag tells it whether templates were already replaced
		// by a Shadow or boss set.
		TracksManager.Instance.ResetTrack(zonesListIndex, zonesListToUse, useStandardTemplates);

		EditorLoader eLoader = FindObjectOfType<EditorLoader>();
		// When an EditorLoader in the scene forces a boss, it loads after the track reset and only
		// changes the speed; the track templates stay as they were.
		if(eLoader != null && eLoader.m_forceBoss)
		{
			yield return StartCoroutine(BossLoader.WaitOnInstance());
			
			yield return StartCoroutine(BossLoader.Instance.LoadBoss(false));
		
			SpeedDescriptor speedDescriptor = BossLoader.Instance.CurrentBoss.GetSpeedDescriptor();
			if(speedDescriptor != null)
			{
				TrackResourcesManager.Instance.OverrideSpeedDescriptor(speedDescriptor);
			}
		}

		// A fixed one-second pause before resource loading starts; the swipe overlay stays up the
		// whole time.
		yield return new WaitForSeconds(1.0f);

		yield return StartCoroutine(RequestRunLoading(type));
		// The start event is sent only after all loading has finished; the flag is set right after
		// it.
		HLEventDispatch.GenerateEvent("StartRunning");
		RunInProgress = true;

		// Cache an advert for when we may need one
		Lorsalio.Ads.Cache();

		OverlaySystem.Instance.HidePage(OverlayPageIdentifier.game_swipe);
	}

	/// <summary>
	/// Loads the required resources for the run.
	/// </summary>
	/// <param name="type">The type of run.</param>
	private IEnumerator RequestRunLoading(RunType type)
	{
		// First, wait for the intermediate stuff to be loaded.
		while(!TrackResourcesManager.IsLoaded)
		{
			yield return null;
		}

        while(TracksManager.Instance.IsReadyForRun == false)
        {
            yield return null;
        }

		CharacterLoader.Instance.SetupDefault();
		CharacterLoader.Instance.PerformCharacterLoading();

		// load the sprites needed for the run.
		yield return StartCoroutine(SpriteLoader.Instance.PerformSpriteLoading());

        // Called after sprite loading, so assets released by the previous run are unloaded before
        // play starts.
        Resources.UnloadUnusedAssets();
        PlayerStats.Instance.ResetStatsPerRun();
		HasQuitFromRun = false;

		switch(type)
		{
			// Only free runs and mission runs start missions; all other run types skip them.
			case RunType.FreeRun:
			case RunType.Mission:
			{
				MissionManager.Instance.StartMissions();
			}
			break;
		}

		// Telemetry: set run type
		Telemetry.SetRunType(type);
	}

	/// <summary>
	/// Opens the results screen.
	/// </summary>
	/// <param name="delay">The delay to wait before showing results.</param>
	private IEnumerator OpenResults(float delay)
	{
		// A negative delay skips the wait. The wait uses real seconds, so it still runs while the
		// game is paused or time-scaled.
		if (delay >= 0.0f)
		{
			yield return StartCoroutine(Utilities.WaitForRealSeconds(delay));
		}

		// An open revive dialog is closed here, because results can only open once no dialog is on
		// screen.
		if(DialogSystem.Instance.CurrentPage != null && DialogSystem.Instance.CurrentPage.Identifier == DialogPageIdentifier.revive.ToString())
		{
			DialogSystem.Instance.CloseCurrentPage();
		}

		// Wait until the dialogs are empty - we can only open results when no dialog is on screen.
		while(!DialogSystem.Instance.Empty)
		{
			yield return null;
		}
        
        m_noInternetDetected = false;

        // Server reachability is only checked after event runs.
        bool wasEvent = !(MonoSingleton<EventsController>.Instance.EventRunEnded == null);
        if(wasEvent)
        {
	        CheckForNoInternet();
        }

        // Wait until there are no dialogs to open, we're clear to open results
        while (m_noInternetDetected || !DialogSystem.Instance.Empty)
        {
            yield return null;
        }

		MenuSystem.Instance.MoveToPage(MenuPageIdentifier.results);

		yield return StartCoroutine(SpriteLoader.Instance.PerformSpriteUnloading());
	}

    private void CheckForNoInternet()
    {
        if (!ServerDispatch.IsServerContactable())
        {
            m_noInternetDetected = true;
            // Retry calls this method again, so a still-offline server sets the flag and opens the
            // dialog again.
            StartCoroutine(ShowNoInternetDialog());
        }
    }

    private IEnumerator ShowNoInternetDialog()
    {
        yield return StartCoroutine(Utilities.WaitForRealSeconds(0.5f));

        // Wait until the dialogs are empty - we can only open results when no dialog is on screen.
        while (!DialogSystem.Instance.Empty)
        {
            yield return null;
        }

        // Show the dialog - if retry succeeds, we have to check the flags again for when the dialog reappears.
        DialogGeneralInformation.DisplayProperties dialogProperties = new DialogGeneralInformation.DisplayProperties()
        {
            m_confirmationCallback      = CheckForNoInternet,
            m_titleID                   = LanguageStringIdentifier.NO_INTERNET_TITLE,
            m_informationLabelID        = LanguageStringIdentifier.NO_INTERNET_END_RUN,
            m_negativeButtonLabelID     = LanguageStringIdentifier.ACTION_SKIP,
            m_positiveButtonLabelID     = LanguageStringIdentifier.LABEL_FTUE_TRY_AGAIN,
            m_negativeButtonEnabled     = true,
            m_closeButtonEnabled        = true
        };

        DialogGeneralInformationHelper.OpenDialogGeneralInformation(dialogProperties, false);
        // Cleared once the dialog is open; from then on the empty-dialog check keeps results
        // waiting.
        m_noInternetDetected = false;
    }

	private void Event_EndRunning(PlayerStateWriter writer, string reason)
	{
		// check if we quit from the pause menu
		if(PauseSystem.Instance.IsPaused)
		{
			HasQuitFromRun = true;
		}

		// Stop missions, evaluate data.
		MissionManager.Instance.EndMissions(writer);

		// Unload boss on death instead
		if (BossLoader.Instance.IsBossLoaded())
		{
			BossLoader.Instance.UnLoadBoss();
		}

		// Events
		Telemetry.A4_EndRun(reason);
		Telemetry.A7_RunStageEnd(true);

		// RunInProgress turns false right away, but results open only after the delay and once all
		// dialogs are closed.
		StartCoroutine(OpenResults(0.25f));
		RunInProgress = false;
	}

	#endregion // Private Methods
}

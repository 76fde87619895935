using SonicDash;
using SonicDash.UI;
using System.Collections;
using UnityEngine;

/// <summary>
/// Mediates the request and granting of pausing and unpausing.
/// </summary>
public class PauseSystem : MonoSingleton<PauseSystem>
{
	/// <summary>
	/// Whether the game is currently paused.
	/// </summary>
	public bool IsPaused { get; private set; }

	/// <summary>
	/// Whether the game is currently unpausing. Unpausing is a period between unpause request and grant -
	/// during this period the pause on screen is animated away.
	/// </summary>
	public bool IsUnpausing { get; private set; }

	public bool ShowQuitButton { get; private set; }

	/// <summary>
	/// The coroutine being used for the most recent unpause request.
	/// </summary>
	private IEnumerator m_unpausing;

	/// <summary>
	/// The delay before unpausing.
	/// </summary>
	[SerializeField]
	protected float m_unpauseDuration = 1;

	/// <summary>
	/// Initialization, registers interests with the event dispatch system.
	/// </summary>
	void Start()
	{
		HLEventDispatch.RegisterInterest( "EndRunning", this, HLEventDispatch.Priority.Lowest);
	}
	
	/// <summary>
	/// Processes the pause request and may grant it.
	/// </summary>
	public void RequestPause(bool showQuitOption)
	{
		// A pending countdown is stopped and its overlay hidden, so a pause during the countdown
		// is not undone when the countdown ends.
		if (m_unpausing != null)
		{
			if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown))
			{
				OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingame_countdown);
			}
			StopCoroutine(m_unpausing);
			m_unpausing = null;
			IsUnpausing = false;
		}

		IsPaused = true;
		ShowQuitButton = showQuitOption;

		MenuSystem.Instance.MoveToPage( MenuPageIdentifier.pause, null );

		HLEventDispatch.GenerateEvent( "OnGamePause" );

		// Time is stopped last, once the pause page and the event are out.
		TimeScaler.Pause = 0;
	}
	
	///<summary>
	///Called when the app is paused
	///</summary>
	public void OnApplicationPause(bool pause)
	{
		// Pauses only during a run with no menu page shown, none pending and no dialog open, so an
		// existing screen is not covered by the pause page.
		if(pause && MonoSingleton<GameFlow>.Instance.RunInProgress)
		{
			//Check if we are not showing any other type of menu
			if(MenuSystem.Instance.CurrentPage == null && MenuSystem.Instance.NextPageID == (int)MenuPageIdentifier.Invalid && DialogSystem.Instance.CurrentPage == null)
			{
				if (m_unpausing != null)
				{
					if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown))
					{
						OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingame_countdown);
					}
					StopCoroutine(m_unpausing);
				}				
				OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingame_countdown);
				
				// An app-switch pause offers no quit button.
				RequestPause(false);
			}
		}
	}

	/// <summary>
	/// Processes the unpause request.
	/// </summary>
	public void RequestUnpause()
	{
		// Ignored when not paused, so no countdown starts while the game is running.
		if (IsPaused)
		{
			m_unpausing = Unpause();
			StartCoroutine(m_unpausing);
		}
	}

	/// <summary>
	/// Force unpause after the countdown
	/// </summary>
	public void ForceUnpauseCountdown()
	{
		if (m_unpausing != null)
		{
			if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown))
			{
				OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingame_countdown);
			}
			StopCoroutine(m_unpausing);
		}
		// Stops time first so the countdown always runs from a frozen state, even when the game
		// was not paused.
		TimeScaler.Pause = 0;
		m_unpausing = Unpause();
		StartCoroutine(m_unpausing);
	}
	
	public void RequestQuit()
	{
		// the pause request may be granted but it's such a soon moment it's better not to quit immediately.
		if (!IsUnpausing)
		{
			if (m_unpausing != null)
			{
				if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown))
				{
					OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingame_countdown);
				}
				StopCoroutine(m_unpausing);
				// Clearing the handle means no later pause request will try to stop this finished
				// coroutine again.
				m_unpausing = null;
			}

			using (PlayerStateWriter writer = new PlayerStateWriter("Quit Run"))
			{
				// The run is ended as cancelled before the unpause event, so listeners see the end
				// first.
				HLEventDispatch.GenerateEvent("EndRunning", writer, "Cancelled");
			}

			HLEventDispatch.GenerateEvent( "OnGameUnpause" );
			
			IsPaused = false;
			IsUnpausing = false;
		}
	}
	
	/// <summary>
	/// Toggle the pause state of the game.
	/// </summary>
	public void RequestTogglePause()
	{
		if (!IsPaused)
		{
			RequestPause(true);
		}
		else if (!IsUnpausing)
		{
			RequestUnpause();
		}
	}
	
	/// <summary>
	/// Length of time between unpause request and grant.
	/// The intended use case is that the game continues normally at the grant, but the pause menu is removed by means of an animation that lasts for the length of unpausing.
	/// </summary>
	public float UnpauseDuration
	{
		get
		{
			return m_unpauseDuration;
		}
		
		// The setter is empty, so assignments to UnpauseDuration have no effect.
		set
		{
		}
	}

	/// <summary>
	/// Processes and grants the unpause request.
	/// </summary>
	private IEnumerator Unpause()
	{
		IsUnpausing = true;

		if(MenuSystem.Instance.IsOpen)
		{	
			MenuSystem.Instance.CloseAllPages();
		}
		OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.ingame_countdown );
		// Waits in real seconds, since the scaled clock is stopped while paused.
		yield return StartCoroutine( Utilities.WaitForRealSeconds( m_unpauseDuration ) );

		TimeScaler.Pause = 1;
		IsPaused = false;
		IsUnpausing = false;
		HLEventDispatch.GenerateEvent( "OnGameUnpause" );

		// Cleared last so a pause arriving mid-countdown still sees the running coroutine and
		// stops it.
		m_unpausing = null;
	}
	
	/// <summary>
	/// Everything paused during the run
	/// </summary>
	private void Event_EndRunning( PlayerStateWriter writer, string reason )
	{
		// Registered at lowest priority, so this runs after other listeners have handled the end
		// of the run.
		StartCoroutine(WaitBeforeUnPausing());
	}
	
	/// <summary>
	///  Ensure that a player can die even if the game is paused
	/// </summary>
	IEnumerator WaitBeforeUnPausing()
	{
		// have to make sure that the death animation plays properly - slowmo
		yield return StartCoroutine( Utilities.WaitForRealSeconds( 0.5f ) );
		TimeScaler.Pause = 1;
	}
}

/*
 * Rotates an event button's content between three panels: a Win RSR panel, the chosen event's
 * title scrolling sideways, and a live countdown for that event. Each mode runs as a coroutine
 * that ends by calling ChooseNextMode, which starts the next coroutine. The cycle is therefore a
 * chain that OnEnable starts and OnDisable breaks with StopAllCoroutines. The name and timer modes
 * fetch the event again from EventsController when they start. UpdateDisplayElements picks the
 * visible panel from the current mode and the button's interactable state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SonicDash;
using SonicDash.Events;
using Event = SonicDash.Events.Event;

public class EventsButtonContentHandler : MonoBehaviour 
{
	public enum EventsButtonMode
	{
		WinRSR,
		EventName,
		TimerCountdown,
		/// <summary>
		/// Sentinel for wrapping; ChooseNextMode never leaves the mode on Max.
		/// </summary>
		Max
	}

	[SerializeField] private GameObject m_winRSR;
	[SerializeField] private GameObject m_eventNameDetails;
	[SerializeField] private GameObject m_eventTimerDetails;

	[SerializeField] private Text m_eventNameDetailsText;
	[SerializeField] private Text m_eventTimerDetailsText;

	[SerializeField] private ScrollRect m_scrollRect;

	[SerializeField] [Tooltip("Speed is between 0 and 1. Values around 0.2 recommended.")] 
	private float m_nameTextScrollSpeed = 0.2f;

	[SerializeField] [Tooltip("Two oscillations means back and forth.")] 
	private int m_numberOfOscillations = 2;

	[SerializeField] [Tooltip("In seconds.")]
	private float m_textScrollStartEndPause = 0.5f;

	[SerializeField] private float m_cycleTime = 3f;

	private Event m_bestEvent;
	private Button m_button;

	/// <summary>
	/// Starts on TimerCountdown, so the first ChooseNextMode after enabling wraps to WinRSR; a
	/// later re-enable moves on from the mode that was current when disabled.
	/// </summary>
	private EventsButtonMode m_currentMode = EventsButtonMode.TimerCountdown;

	private void Awake()
	{
		m_button = GetComponent<Button>();
	}

	private void OnEnable()
	{
		// Choose what to display
		FindBestEventToDisplay();

		// Start a loop at a new mode
		ChooseNextMode();
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	private void ChooseNextMode()
	{
		// The order is WinRSR, EventName, TimerCountdown, then back. For example, from
		// TimerCountdown (2) the next value is 3, which equals Max and becomes WinRSR (0).
		int newModeInt = (int)m_currentMode + 1;
		
		if(newModeInt == (int)EventsButtonMode.Max)
		{
			newModeInt = (int)EventsButtonMode.WinRSR;
		}

		m_currentMode = (EventsButtonMode)newModeInt;

		// Start the next one
		CallAppropriateCoroutine();
	}

	private void CallAppropriateCoroutine()
	{
		switch(m_currentMode)
		{
			case EventsButtonMode.WinRSR:
			{
				StartCoroutine(WinRSRLoop());
			}
			break;

			case EventsButtonMode.EventName:
			{
				StartCoroutine(EventNameLoop());
			}
			break;

			case EventsButtonMode.TimerCountdown:
			{
				StartCoroutine(TimerCountdownLoop());
			}
			break;

			default:
			{
				StartCoroutine(WinRSRLoop());
			}
			break;
		}
	}

	private IEnumerator WinRSRLoop()
	{
		m_currentMode = EventsButtonMode.WinRSR;

		UpdateDisplayElements();

		// Waits for cycle time
		yield return new WaitForSeconds(m_cycleTime);

		// Next Mode
		ChooseNextMode();
	}

	private IEnumerator TimerCountdownLoop()
	{
		// Update best event to display in case anything changed.
		FindBestEventToDisplay();

		// With no event, this mode and EventName call ChooseNextMode without yielding, so the
		// chain falls straight through to WinRSR. WinRSR's wait is what keeps the loop from
		// spinning within a single frame.
		if( m_bestEvent != null )
		{
			// Update display options
			UpdateDisplayElements();

			m_currentMode = EventsButtonMode.TimerCountdown;

			float m_timer = m_cycleTime;
			// The countdown text is rewritten every frame for m_cycleTime seconds.
			while(m_timer > 0f)
			{
				m_eventTimerDetailsText.text = m_bestEvent.TimeStatus();
				m_timer -= Time.deltaTime;

				yield return null;
			}
		}

		// Next Mode
		ChooseNextMode();
	}

	private IEnumerator EventNameLoop()
	{
		// Update best event to display in case anything changed.
		FindBestEventToDisplay();

		if( m_bestEvent != null )
		{
			m_currentMode = EventsButtonMode.EventName;
			UpdateDisplayElements();

			// Set the text to the event title
			m_eventNameDetailsText.text = m_bestEvent.Title;

			// wait for a bit
			yield return new WaitForSeconds(m_textScrollStartEndPause);

			// Scroll text
			bool scrollFinished = false;
			float currentPosition = 0f;

			while (!scrollFinished)
			{
				// Position grows by speed times frame time, and scrolling stops once it passes
				// m_numberOfOscillations. With speed 0.2 and 2 oscillations that takes about 10
				// seconds: one pass out to 1 and one back to 0, between two pauses.
				currentPosition += m_nameTextScrollSpeed * Time.deltaTime;

				// PingPong gives us a bouncing period between 0 and 1
				m_scrollRect.horizontalNormalizedPosition = Mathf.PingPong(currentPosition, 1f);

				yield return null;

				if (currentPosition > m_numberOfOscillations)
				{
					scrollFinished = true;
				}
			}

			// wait for a bit
			yield return new WaitForSeconds(m_textScrollStartEndPause);
		}

		// Next Mode
		ChooseNextMode();
	}

	private void FindBestEventToDisplay()
	{
		m_bestEvent = EventsController.Instance.GetEventForLandingScreenEventButton();
	}

	/// <summary>
	/// When the button is not interactable, all three panels are hidden whatever the mode.
	/// </summary>
	private void UpdateDisplayElements()
	{
		// Are we interactable?
		if( m_button.interactable == true )
		{
			// Win RSR Mode
			if ( m_currentMode == EventsButtonMode.WinRSR )
			{
				m_winRSR.SetActive( true );
				m_eventNameDetails.SetActive( false );
				m_eventTimerDetails.SetActive( false );
			}
			// Event name Mode
			else if ( m_currentMode == EventsButtonMode.EventName )
			{				
				m_winRSR.SetActive( false );
				m_eventNameDetails.SetActive( true );
				m_eventTimerDetails.SetActive( false );
			}
			// Timer Countdown Mode
			else if ( m_currentMode == EventsButtonMode.TimerCountdown )
			{
				m_winRSR.SetActive( false );
				m_eventTimerDetails.SetActive( true );
				m_eventNameDetails.SetActive( false );
			}
		}
		else
		{
			m_winRSR.SetActive( false );
			m_eventNameDetails.SetActive( false );
			m_eventTimerDetails.SetActive( false );
		}
	}
}

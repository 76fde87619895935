/*
 * Decides whether an interstitial dialog may open and, if so, opens it after a short delay. Each
 * controller joins a static list and the InterstitialTriggerManager in Awake, finds its menu page
 * in Start, and listens for page open/close and property store save/load events. Page events, or
 * the static TryToShowDialog, call TryToDisplay, which runs the checks switched on in
 * m_triggerType against per-dialog history kept in PlayerState's DialogManager under keys suffixed
 * with m_dialogId. A successful show records time, count and run number there, enqueues the page,
 * and clears m_canShow until SetPermissionToShow sets it again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System;

namespace SonicDash.UI
{
	[RequireComponent( typeof(ABTesting) )]
	public class InterstitialTriggerController : MonoBehaviour
	{
		#region Enums
		/// <summary>
		/// Selects which unit WasDialogShownInTimeSpan compares against.
		/// </summary>
		public enum IntervalType
		{
			hours,
			minutes,
			days,
		}

		/// <summary>
		/// Chooses whether the page-opened or the page-closing event calls TryToDisplay.
		/// </summary>
		public enum WhenToShow
		{
			EnteringPage,
			LeavingPage,
		}
		#endregion

		#region Flags
		/// <summary>
		/// Each bit switches on one gate in TryToDisplay and CanShow; a dialog must pass every gate
		/// whose bit is set. EventActive is only checked through m_canShow in
		/// HasPermissionToTrigger.
		/// </summary>
		[System.Flags]
		public enum TriggerType
		{
			OnceDaily 			= 1 << 0,
			TimeInterval		= 1 << 1,
			NumberOfImpressions = 1 << 2,
			NumberOfRuns		= 1 << 3,
			DateInterval		= 1 << 4,
			EventActive			= 1 << 5,
			MinimumRunsToday	= 1 << 6,
			MinimumRunsSession	= 1 << 7,
			FacebookLogin		= 1 << 8,
		}

		/// <summary>
		/// AfterDailyBonus must be set for a dialog to show through TryToShow(true) or
		/// TryToShowDialog, both of which pass nonEvent as true.
		/// </summary>
		[System.Flags]
		public enum LocationType
		{
			PageLocation		= 1 << 0,
			AfterDailyBonus		= 1 << 1,
		}
		#endregion

		[BitMask(typeof(TriggerType))]
		[SerializeField]	public TriggerType					m_triggerType 			= TriggerType.OnceDaily;
		/// <summary>
		/// Suffix for every stored history key and the name TryToShowDialog searches for;
		/// controllers sharing an id share the same stored history.
		/// </summary>
		[SerializeField]	public string 						m_dialogId 				= string.Empty;
		[SerializeField]	public DialogPageIdentifier  		m_pageToOpen 			= DialogPageIdentifier.NONE;
		[SerializeField]	public SonicDash.UI.Content.DialogContentController 	m_contentController		= null;
		/// <summary>
		/// When true, TryToDisplay refuses before any other check except the permission check.
		/// </summary>
		[SerializeField]	public bool							m_killSwitch			= false;
		[SerializeField]	public bool							m_allowInFtue			= false;

		// Page specific
		[SerializeField]	public MenuPageIdentifier			m_location				= MenuPageIdentifier.INVALID;
		[SerializeField]	public WhenToShow					m_locationTiming 		= WhenToShow.EnteringPage;

		[BitMask(typeof(TriggerType))]
		[SerializeField]	public LocationType					m_locationType			= LocationType.PageLocation;

		/// <summary>
		/// Used with NumberOfImpressions: the dialog passes while its stored show count is below
		/// this. With the default -1 even a count of 0 fails.
		/// </summary>
		[SerializeField]	public int							m_timesToShowTotal			= -1;

		/// <summary>
		/// Used with NumberOfRuns only before the first show, when no run number has been stored
		/// yet.
		/// </summary>
		[SerializeField]	public int							m_minRunCount				= -1;
		/// <summary>
		/// Used with NumberOfRuns after the first show: the runs needed since the stored run
		/// number.
		/// </summary>
		[SerializeField]	public int							m_intervalInRuns			= -1;

		/// <summary>
		/// Only the first positive one of hours, minutes and days, checked in that order, is used
		/// by TimeRequirementsHaveBeenMet; values of 0 or less are skipped.
		/// </summary>
		[SerializeField]	public int							m_intervalInDays			= -1;
		[SerializeField]	public float						m_intervalInHours			= -1;
		[SerializeField]	public float						m_intervalInMinutes			= -1;

		/// <summary>
		/// Both must be in dd/MM/yyyy HH:mm form for DateRequirements to parse them.
		/// </summary>
		[SerializeField]	public string						m_startDate					= "12/11/2015 18:11";
		[SerializeField]	public string						m_endDate					= "18/11/2015 18:11";

				// Stats for the last day
		[SerializeField]	public int							m_minRunsToday				= -1;
		/// <summary>
		/// RunsPerSessionRequirements passes only while the session run count is below this value.
		/// </summary>
		[SerializeField]	public int							m_minRunsSession			= -1;

		/// <summary>
		/// FacebookLogin passes when the social login state equals this value, so false shows the
		/// dialog only to logged-out players.
		/// </summary>
		[SerializeField]	public bool							m_loginCheck				= false;

		/// <summary>
		/// Shared by all controllers in the order their Awake ran; TryToShowDialog walks this order
		/// and stops at the first match.
		/// </summary>
		private static List<InterstitialTriggerController>		s_listOfDialogs				= null;

		/// <summary>
		/// In-memory show count; TimesShownDialog reloads it from the store and
		/// MarkDialogAsShownNow increments and saves it.
		/// </summary>
		private int												m_timesShown				= 0;
		/// <summary>
		/// Only consulted when EventActive is set; DialogShowComplete sets it false after each
		/// show.
		/// </summary>
		private bool											m_canShow					= true;
		private MenuPage										m_thisMenuPage				= null;
		private DialogPage										m_thisDialogPage			= null;

		private SonicDash.Events.Event							m_event						= null;

		/// <summary>
		/// Total profile run count at the start of the current MinimumRunsToday window.
		/// </summary>
		private long											m_runCountAtDate			= -1;
		private System.DateTime									m_currentDayTracking;
		/// <summary>
		/// Set by the property store load; until then RunsTodayRequirements keeps resetting its
		/// window and fails.
		/// </summary>
		private bool											m_dataLoaded				= false;
		/// <summary>
		/// Lets OnEnable tell the first enable, before Start, from later ones.
		/// </summary>
		private bool											m_started					= false;

		private void Awake()
		{
			// Both branches add this controller, so the list holds every controller whose Awake
			// has run.
			if( s_listOfDialogs == null )
			{
				s_listOfDialogs = new List<InterstitialTriggerController>();
				s_listOfDialogs.Add(this);
			}
			else
			{
				s_listOfDialogs.Add(this);
			}

			
			m_thisDialogPage = GetComponent<DialogPage>();

			RegisterWithInterStitialTriggerManager();

			// Starts the daily window at the Unix epoch with a zero baseline until a property
			// store load replaces them.
			m_currentDayTracking = Utilities.FromUnixTime(0);
			m_runCountAtDate = 0;
		}

		private	void Start()
		{
			RegisterInterests();

			// Looked up once, so the page events below compare against this reference only.
			m_thisMenuPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<MenuPage>((int)m_location);
			m_started = true;
		}

		/// <summary>
		/// The first enable comes before Start, which registers; later ones undo OnDisable.
		/// </summary>
		private void OnEnable()
		{
			if( m_started )
			{
				RegisterInterests();
			}
		}

		private void RegisterInterests()
		{
			HLEventDispatch.RegisterInterest( "MenuSystemPageClosing", this );
			HLEventDispatch.RegisterInterest( "MenuSystemPageOpened", this );
			HLEventDispatch.RegisterInterest( "OnPropertyStoreSave", this );
			HLEventDispatch.RegisterInterest( "OnPropertyStoreLoad", this );
		}

		private void OnDisable()
		{
			HLEventDispatch.UnregisterAllInterests( this );
		}

		private void OnDestroy()
		{
			// Awake made the list before adding this controller to it.
			s_listOfDialogs.Remove( this );
		}

// Date checks ---------------------------
		private System.DateTime DialogLastShown(string key)
		{
			// With no stored value the epoch is returned, so a dialog never shown looks long
			// overdue to every time check.
			System.DateTime lastShown = Utilities.FromUnixTime( 0 );

			lastShown = GetDateTimeFromDialogManagerPlayerState("DialogTimeLastShown_" + key, Utilities.FromUnixTime(0));

			return lastShown;
		}

		private System.DateTime CurrentDayTracking(string key)
		{
			System.DateTime tracking = Utilities.FromUnixTime( 0 );

			tracking = GetDateTimeFromDialogManagerPlayerState("DialogDateTracked_" + key, Utilities.FromUnixTime(0));

			return tracking;
		}

		/// <summary>
		/// Returns false when any of the current day, month or year is greater than the stored one;
		/// e.g. stored day 5 of a month and today day 6 of that month gives false. With the epoch
		/// default any current date gives false.
		/// </summary>
		private bool WasDialogShownToday(string key)
		{
			System.DateTime lastShown = DialogLastShown( key );
			System.DateTime currentTime = System.DateTime.Now;

			if( currentTime.Day > lastShown.Day ||
				currentTime.Month > lastShown.Month ||
				currentTime.Year > lastShown.Year )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false once the elapsed time in the chosen unit is strictly greater than
		/// timeSpan, meaning enough time has passed.
		/// </summary>
		private bool WasDialogShownInTimeSpan(string key, float timeSpan, IntervalType interval)
		{	
			System.DateTime lastShown = DialogLastShown( key );
			System.TimeSpan timeBetween = System.DateTime.Now - lastShown;

			if( interval == IntervalType.hours &&
				timeBetween.TotalHours > timeSpan )
			{
				return false;
			}
			else if( interval == IntervalType.minutes &&
					timeBetween.TotalMinutes > timeSpan )
			{
				return false;
			}
			else if( interval == IntervalType.days &&
					timeBetween.TotalDays > timeSpan )
			{
				return false;
			}
			return true;
		}
// Date checks ---------------------------

// Time checks ---------------------------
		private bool TimeRequirementsHaveBeenMet()
		{

			// Example: hours 4 and last shown 5 hours ago gives TotalHours 5 > 4, so
			// WasDialogShownInTimeSpan is false and this returns true. If no interval is positive
			// this returns false and TimeInterval always fails.
			IntervalType interval = IntervalType.hours;
			if(m_intervalInHours > 0)
			{
				interval = IntervalType.hours;
				if(!WasDialogShownInTimeSpan(m_dialogId, m_intervalInHours, interval))
				{
					return true;
				}
			}
			else if(m_intervalInMinutes > 0)
			{
				interval = IntervalType.minutes;
				if(!WasDialogShownInTimeSpan(m_dialogId, m_intervalInMinutes, interval))
				{
					return true;
				}
			}
			else if(m_intervalInDays > 0)
			{
				interval = IntervalType.days;
				if(!WasDialogShownInTimeSpan(m_dialogId, m_intervalInDays, interval))
				{
					return true;
				}
			}

			return false;
		}
// Time checks ---------------------------

// Run count checks ----------------------
		private bool RunCountRequirementsHaveBeenMet()
		{
			long lastRunCount = RunsLastShowDialog( m_dialogId );
			long currentRunCount = CurrentRunCount();

			// -1 is the default for a dialog with no stored run number. Example after a show at
			// run 20 with interval 5: at run 24 the difference 4 fails, at run 25 it passes.
			if( lastRunCount == -1 )
			{
				if( currentRunCount >= m_minRunCount )
				{
					return true;
				}
			}
			else
			{
				if( ( currentRunCount - lastRunCount ) >= m_intervalInRuns )
				{
					return true;
				}
			}

			return false;
		}

		private long RunsLastShowDialog( string key )
		{
			return GetLongFromDialogManagerPlayerState( "DialogRunLastShown_" + key, -1 );
		}

		private long CurrentRunCount()
		{
			long runCount = MonoSingleton<PlayerStats>.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_TotalProfile );
			return runCount;
		}
// Run count checks ----------------------

// Impression checks ---------------------
		private int TimesShownDialog( string key )
		{
			// Refreshes the cached count from the store so MarkDialogAsShownNow increments the
			// saved value.
			m_timesShown = GetIntFromDialogManagerPlayerState( "DialogTimesShown_" + key, 0 );

			return m_timesShown;
		}

		private bool ImpressionRequirements()
		{
			if( TimesShownDialog( m_dialogId ) < m_timesToShowTotal )
			{
				return true;
			}
			return false;
		}
// Impression checks ---------------------

// Session run checks --------------------
		private bool RunsPerSessionRequirements()
		{
			if( MonoSingleton<PlayerStats>.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_Session ) < m_minRunsSession )
			{
				return true;
			}
			return false;
		}
// Session run checks --------------------

// Daily run count checks ----------------
		private bool RunsTodayRequirements()
		{
			if( m_dataLoaded )
			{
				// The window lasts more than one full day, not a calendar day. Example: baseline
				// 40 runs, 43 runs five hours later and m_minRunsToday 3 gives a difference of 3,
				// which passes.
				System.TimeSpan currentTime = System.DateTime.Now - m_currentDayTracking;

				// 2nd day or more
				if( currentTime.TotalDays > 1 )
				{
					// Past a day the window and baseline restart at now and the check fails, so
					// runs must be counted again.
					m_currentDayTracking = System.DateTime.Now;
					m_runCountAtDate = MonoSingleton<PlayerStats>.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_TotalProfile );
					return false;
				}
				else
				{
					long difference = MonoSingleton<PlayerStats>.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_TotalProfile ) - m_runCountAtDate;
					if( difference >= m_minRunsToday )
					{
						return true;
					}
					return false;
				}
			}

			// Before the store load the window restarts on every call, so this gate cannot pass
			// yet.
			m_currentDayTracking = System.DateTime.Now;
			m_runCountAtDate = MonoSingleton<PlayerStats>.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_TotalProfile );
			return false;
			
		}
// Daily run count checks ----------------

// Date range checks
		private bool DateRequirements()
		{
			System.DateTime startDate = Utilities.FromUnixTime(0);
			System.DateTime endDate = Utilities.FromUnixTime(0);

// 18/11/2015 18:11
			if( string.IsNullOrEmpty( m_startDate ) || string.IsNullOrEmpty( m_endDate ) )
			{
				return false;
			}

			try
			{
				startDate = System.DateTime.ParseExact(m_startDate, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
				endDate = System.DateTime.ParseExact(m_endDate, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
			}
			catch(System.Exception e)
			{
				// Both strings are logged since the exception does not say which of them failed to
				// parse.
				Debug.LogError("Parsing date failed: " + m_startDate + "\n" + e.ToString());
				Debug.LogError("Parsing date failed: " + m_endDate + "\n" + e.ToString());
				return false;
			}

			System.DateTime now = System.DateTime.Now;
			// Both bounds are inclusive and compared against local time.
			if( now >= startDate && now <= endDate )
			{
				return true;
			}
			return false;
		}
// Date range checks

// Event Checks
		private bool EventRequirements()
		{
			if( m_event == null )
			{
				m_event = MonoSingleton<SonicDash.Events.EventsController>.Instance.GetEventWithInterstitial();
			}

			if( m_event != null && m_event.IsOpen )
			{
				return true;
			}

			return false;
		}
// Event Checks

// Login checks
		private bool FacebookLoginRequirements()
		{
			// Passes when the social login state matches m_loginCheck.
			if( SLPluginSocial.IsSocialLoggedIn() == m_loginCheck )
			{
			    return true;
			}
			else
			{
			    return false;
			}
		}
// Login checks
		

		protected virtual void Event_MenuSystemPageClosing( MenuPage thePage )
		{
			// Runs only for the page found in Start and only when this dialog is set to show on
			// leaving it.
			if( m_thisMenuPage == thePage &&
				m_locationTiming == WhenToShow.LeavingPage )
			{
				TryToDisplay();
			}
		}

		protected virtual void Event_MenuSystemPageOpened( MenuPage thePage )
		{
			if( m_thisMenuPage == thePage &&
				m_locationTiming == WhenToShow.EnteringPage )
			{
				TryToDisplay();
			}
		}

		protected void Event_OnPropertyStoreSave( HLPropertyList propertyList )
		{
			// Saved only when MinimumRunsToday is set, at minute precision; these keys lack the
			// underscore used by the DialogManager keys.
			if( ( m_triggerType & TriggerType.MinimumRunsToday ) == TriggerType.MinimumRunsToday )
			{
				propertyList.AddProperty( "DialogDateTracked" + m_dialogId, m_currentDayTracking.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) );
				propertyList.AddProperty( "RunCountAtDate" + m_dialogId, m_runCountAtDate.ToString() );
			}
		}

		protected void Event_OnPropertyStoreLoad( HLPropertyList propertyList )
		{
			if( ( m_triggerType & TriggerType.MinimumRunsToday ) == TriggerType.MinimumRunsToday )
			{
				if( propertyList.PropertyValid( "DialogDateTracked" + m_dialogId ) )
				{
					string dateTracked = propertyList.AsString( "DialogDateTracked" + m_dialogId );

					try
					{
						// On parse failure the value from Awake or an earlier load is kept.
						m_currentDayTracking = System.DateTime.ParseExact(dateTracked, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
					}
					catch(System.Exception e)
					{
						Debug.LogError("Parsing date failed: " + dateTracked + "\n" + e.ToString());
					}
				}
				else
				{
					m_currentDayTracking = Utilities.FromUnixTime(0);
				}

				if( propertyList.PropertyValid( "RunCountAtDate" + m_dialogId ) )
				{
					m_runCountAtDate = propertyList.AsLong( "RunCountAtDate" + m_dialogId );
				}
				else
				{
					// With no saved baseline, today's run count starts from the current total.
					m_runCountAtDate = MonoSingleton<PlayerStats>.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_TotalProfile );
				}
			}

			// Set even when MinimumRunsToday is off, so RunsTodayRequirements trusts its fields
			// after any load.
			m_dataLoaded = true;
		}

		private bool HasPermissionToTrigger()
		{
			// The only external trigger is the event alert, so don't attempt if event isn't ready
			if( ( m_triggerType & TriggerType.EventActive ) == TriggerType.EventActive && m_canShow )
			{
				// With EventActive set, showing waits for m_canShow, which an outside caller sets
				// through SetPermissionToShow.
				return true;
			}
			else if( ( m_triggerType & TriggerType.EventActive ) != TriggerType.EventActive ) // everything else is internal
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Hook for subclasses to add a final condition; it runs before the FacebookLogin gate.
		/// </summary>
		protected virtual bool TryToDisplay_Derived()
		{
			return true;
		}

		/// <summary>
		/// Gates run in order and return at the first failure, so later checks, including
		/// RunsTodayRequirements which can reset its window, run only when earlier ones pass.
		/// </summary>
		private bool TryToDisplay( bool nonEvent = false )
		{
			if( !HasPermissionToTrigger() )
			{
				return false;
			}

			if( m_killSwitch )
			{
				return false;
			}

			// Only dialogs with m_allowInFtue may show before the event FTUE is complete.
			bool eventFtueComplete = MonoSingleton<SonicDash.FTUE.FTUEManager>.Instance.IsEventFTUEComplete();
			if( !eventFtueComplete && !m_allowInFtue )
			{
				return false;
			}

			if( nonEvent && ( m_locationType & LocationType.AfterDailyBonus ) != LocationType.AfterDailyBonus )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.OnceDaily ) == TriggerType.OnceDaily &&
				!ShouldDialogBeShownToday( m_dialogId ) )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.TimeInterval ) == TriggerType.TimeInterval && 
				!TimeRequirementsHaveBeenMet() )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.NumberOfRuns ) == TriggerType.NumberOfRuns &&
				!RunCountRequirementsHaveBeenMet() )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.NumberOfImpressions ) == TriggerType.NumberOfImpressions &&
				!ImpressionRequirements() )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.DateInterval ) == TriggerType.DateInterval &&
				!DateRequirements() )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.MinimumRunsToday ) == TriggerType.MinimumRunsToday &&
				!RunsTodayRequirements() )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.MinimumRunsSession ) == TriggerType.MinimumRunsSession &&
				!RunsPerSessionRequirements() )
			{
				return false;
			}

			if( !TryToDisplay_Derived() )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.FacebookLogin ) == TriggerType.FacebookLogin &&
				!FacebookLoginRequirements() )
			{
				return false;
			}

			// History is written now, before the delayed enqueue, so repeat calls in the next 0.2
			// seconds see this show.
			MarkDialogAsShownNow( m_dialogId );

			StartCoroutine( DelayShowDialog( 0.2f ) );

			return true;
		}

		private System.Collections.IEnumerator DelayShowDialog( float seconds )
		{
			// After the delay the page is enqueued, content is set with this dialog's id and
			// event, and DialogShowComplete asks the manager to recheck triggers and clears
			// m_canShow.
			yield return new WaitForSeconds( seconds );
			DialogSystem.Instance.EnqueuePage( m_pageToOpen, null, null );
			if( m_contentController != null )
			{
				m_contentController.SetContent( m_dialogId, m_event );
			}

			DialogShowComplete();
		}

		private int GetIntFromDialogManagerPlayerState(string key, int defaultValue)
		{
			if (PlayerState.Instance.DialogManager.ContainsKey(key))
			{
				int returnValue = 0;
				// Missing keys and values that fail to parse both fall back to defaultValue.
				bool didConvert = int.TryParse(PlayerState.Instance.DialogManager[key], out returnValue);
				if(didConvert)
				{
					return returnValue;
				}
			}
			return defaultValue;
		}

		private long GetLongFromDialogManagerPlayerState(string key, long defaultValue)
		{
			if (PlayerState.Instance.DialogManager.ContainsKey(key))
			{
				long returnValue = 0;
				bool didConvert = long.TryParse(PlayerState.Instance.DialogManager[key], out returnValue);
				if(didConvert)
				{
					return returnValue;
				}
			}
			return defaultValue;
		}

		private float GetFloatFromDialogManagerPlayerState(string key, float defaultValue)
		{
			if (PlayerState.Instance.DialogManager.ContainsKey(key))
			{
				float returnValue = System.Convert.ToSingle(PlayerState.Instance.DialogManager[key], CultureInfo.InvariantCulture);
				return returnValue;	
			}
			return defaultValue;
		}

		private System.DateTime GetDateTimeFromDialogManagerPlayerState(string key, System.DateTime defaultValue)
		{
			if (PlayerState.Instance.DialogManager.ContainsKey(key))
			{
				System.DateTime tempDate = System.DateTime.Now;
				try
				{
					// Stored times have minute precision, so elapsed-time checks are accurate to
					// about a minute.
					tempDate = System.DateTime.ParseExact(PlayerState.Instance.DialogManager[key], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
					return tempDate;
				}
				catch(System.Exception e)
				{
					Debug.LogError("Parsing date failed: " + PlayerState.Instance.DialogManager[key] + "\n" + e.ToString());
					return defaultValue;
				}
			}
			return defaultValue;
		}

		public bool ShouldDialogBeShownToday(string key)
		{
			if( !WasDialogShownToday(key) )
			{
				return true;
			}
			
			return false;
		}

		public void MarkDialogAsShownNow(string key)
		{
			// Time, count and run number are written together in one writer scope; the count is
			// the cached m_timesShown plus one.
			string currentTime = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

			++m_timesShown;

			using( NonCriticalPlayerStateWriter w = new NonCriticalPlayerStateWriter() )
			{
				w.PlayerState.SetDialogManagerProperty("DialogTimeLastShown_" + key, currentTime );
				w.PlayerState.SetDialogManagerProperty("DialogTimesShown_" + key, m_timesShown.ToString() );
				w.PlayerState.SetDialogManagerProperty("DialogRunLastShown_" + key, CurrentRunCount().ToString() );
			}
		}

		public bool TryToShow( bool nonEvent = false )
		{
			return TryToDisplay( nonEvent );
		}

		/// <summary>
		/// An empty id tries every controller in Awake order and stops at the first that shows; any
		/// other id tries only the first controller with that id. Returns false when the list has
		/// never been created or nothing shows.
		/// </summary>
		public static bool TryToShowDialog( string dialogId = "" )
		{
			if( dialogId == string.Empty && s_listOfDialogs != null )
			{
				int i = 0;

				bool dialogTooltipShown = false;
				while( i < s_listOfDialogs.Count && !dialogTooltipShown )
				{
					dialogTooltipShown = s_listOfDialogs[i].TryToShow( true );
					++i;
				}
				return dialogTooltipShown;
			}
			else if( s_listOfDialogs != null )
			{
				int i = 0;
				while( i < s_listOfDialogs.Count && s_listOfDialogs[i].m_dialogId != dialogId )
				{
					++i;
				}
				if( i >= s_listOfDialogs.Count )
				{
					return false;
				}
				return s_listOfDialogs[i].TryToShow( true );
			}
			return false;
		}

// externals
		public void SetPermissionToShow( bool value )
		{
			m_canShow = value;
		}

		public void SetEventInstance( SonicDash.Events.Event newEvent )
		{
			m_event = newEvent;
		}

		/// <summary>
		/// Runs the same history gates as TryToDisplay without permission, kill switch, FTUE,
		/// location, subclass or login checks and without showing; RunsTodayRequirements can still
		/// reset its window and TimesShownDialog can refresh the cached count.
		/// </summary>
		public bool CanShow()
		{
// Daily check -----------------
			if( ( m_triggerType & TriggerType.OnceDaily ) == TriggerType.OnceDaily && 
				!ShouldDialogBeShownToday( m_dialogId ) )
			{
				return false;
			}
// Daily check -----------------

// Time check ------------------
			if( ( m_triggerType & TriggerType.TimeInterval ) == TriggerType.TimeInterval && 
				!TimeRequirementsHaveBeenMet() )
			{
				return false;
			}
// Time check ------------------

// Run Count check -------------
			if( ( m_triggerType & TriggerType.NumberOfRuns ) == TriggerType.NumberOfRuns &&
				!RunCountRequirementsHaveBeenMet() )
			{
				return false;
			}
// Run Count check -------------

// Impression check ------------
			if( ( m_triggerType & TriggerType.NumberOfImpressions ) == TriggerType.NumberOfImpressions &&
				!ImpressionRequirements() )
			{
				return false;
			}
// Impression check ------------

// Date check ----------------
			if( ( m_triggerType & TriggerType.DateInterval ) == TriggerType.DateInterval &&
				!DateRequirements() )
			{
				return false;
			}
// Date check -----------------

			if( ( m_triggerType & TriggerType.MinimumRunsToday ) == TriggerType.MinimumRunsToday &&
				!RunsTodayRequirements() )
			{
				return false;
			}

			if( ( m_triggerType & TriggerType.MinimumRunsSession ) == TriggerType.MinimumRunsSession &&
				!RunsPerSessionRequirements() )
			{
				return false;
			}

			return true;
		}

		private void RegisterWithInterStitialTriggerManager()
		{
			// Registration is skipped when no manager instance is returned.
			if( MonoSingleton<InterstitialTriggerManager>.Instance != null )
			{
				MonoSingleton<InterstitialTriggerManager>.Instance.RegisterDialogTriggers( this );
			}
		}

		private void DialogShowComplete()
		{
			MonoSingleton<InterstitialTriggerManager>.Instance.CheckDialogTriggers();

			m_canShow = false;
		}
	}
}

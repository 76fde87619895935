/*
 * Draws an event banner from an Event. Setup stores the event and fills icons, prize, progress and
 * state, and Update calls Refresh every frame to recompute the banner state and redraw title, time
 * text, ranking, progress and prize. The state comes from the event's start, finish, remaining
 * time, entry and eligibility. UpdateContent toggles ribbons, labels and the run button, and
 * reapplies theme colours, only when that state differs from m_previousState. Theme settings come
 * from EventThemeController, keyed by the event's special theme and a theme-state string from the
 * inspector mapping list.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash.Player;
using SonicDash.Events;
using SonicDash.Inventory;

using Event = SonicDash.Events.Event;
using ServerDefResponse = System.Collections.Generic.List<object>;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Inspector entry that maps a banner state to the theme-state string passed to
	/// EventThemeController. ConvertEventStateToThemeState uses the first entry whose m_eventState
	/// matches.
	/// </summary>
	[System.Serializable]
	public class StateToThemeMapping
	{
		public EventBanner.EventBannerState m_eventState;
		public string m_name = "default";
		public string m_themeState = "active";
	}

	/// <summary>
	/// Event banner
	/// </summary>
	public class EventBanner : MonoBehaviour
	{
		/// <summary>
		/// None is only the reset marker kept in m_previousState. CalculateStateThenUpdateContent
		/// never produces it, so after OnEnable the next update always counts as a state change.
		/// </summary>
		public enum EventBannerState { None, NotEligible, Active, Finished, NotStarted, FinishingSoon, CalculatingRewards }

		[SerializeField] private Image m_eventSpecialImage;
		[SerializeField] private Image m_prizeImage;
		[SerializeField] private GameObject m_boxTag;
		[SerializeField] private Text m_boxTagText;
		[SerializeField] private Image m_bannerBackgroundImage;
		[SerializeField] private Image m_bannerImage;
		[SerializeField] private Image m_insertImage;
		[SerializeField] private Text m_titleText;
		[SerializeField] private Text m_eventLabelText;
		[SerializeField] private GameObject m_timeLeftLabel;
		[SerializeField] private Text m_timeLeftLabelText;
		[SerializeField] private GameObject m_timeStartLabel;
		[SerializeField] private Text m_timeStartLabelText;
		[SerializeField] private GameObject m_progress;
		[SerializeField] private Image m_fill;
		[SerializeField] private GameObject m_progressLabel;
		[SerializeField] private GameObject m_rankingProgressLabel;
		[SerializeField] private GameObject m_ranking;
		[SerializeField] private Image m_rankingPanel;
		[SerializeField] private Text m_rankText;
		[SerializeField] private Text m_totalText;
		[SerializeField] private GameObject m_runButton;
		[SerializeField] private GameObject m_calculatingRibbon;
		[SerializeField] private GameObject m_comingSoonRibbon;
		[SerializeField] private GameObject m_finishedRibbon;
		[SerializeField] private GameObject m_lockedUntilLevelRibbon;
		[SerializeField] private PropertyReference m_prizeText;
		[SerializeField] private Text m_prizeTextLabel;
		[SerializeField] private GameObject m_EventIconParant;
		[SerializeField] private GameObject m_prizeInfoParant;
		[SerializeField] private Image m_dailyIcon;
		[SerializeField] private Image m_globalIcon;
		[SerializeField] private Image m_progressIcon;
		[SerializeField] private Image m_rankingIcon;
		[SerializeField] private AnimationCurve m_finishingSoonCurve;
		[SerializeField] private List<StateToThemeMapping> m_eventStateToThemeMapping = null;

		/// <summary>
		/// Event shown by this banner. While it is null, Refresh only recalculates the state.
		/// </summary>
		private Event m_myEvent = null;
		/// <summary>
		/// Seconds into the current one-second flash cycle. Refresh keeps it within 0 to 1, and it
		/// is used to sample m_finishingSoonCurve.
		/// </summary>
		private float m_flashTime = 0;

		/// <summary>
		/// Refresh runs before the null check, so state and theme are applied either way. A null
		/// event then hides the banner; otherwise icons, prize and progress are drawn and the
		/// object is activated.
		/// </summary>
		public void Setup(Event theEvent)
		{
			m_myEvent = theEvent;

			Refresh();

			if (theEvent != null)
			{
				DoIcons(theEvent);
				CalculateStateThenUpdateContent(theEvent);
				DoRightBar(theEvent);
				DoProgress(theEvent);

				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Redraws every frame, so countdowns, progress and transitions such as entering the last
		/// hour show up without another Setup call.
		/// </summary>
		void Update ()
		{
			Refresh();
		}

		private EventBannerState m_previousState = EventBannerState.None;

		/// <summary>
		/// Forcing None makes the next UpdateContent treat any state as new, so visibility and
		/// theme left over from an earlier event are reapplied.
		/// </summary>
		void OnEnable()
		{
			m_previousState = EventBannerState.None; // Resets the active event banner state when the page gets shown again
		}
		
		public void Refresh() 
		{
			// state here also includes eventcontroller data so that the banner can update as soon as data is available (waiting for refresh ping from server)
			m_flashTime += Time.deltaTime;
			// Wraps rather than resets, so the cycle stays continuous: 0.98 plus a 0.05 frame
			// gives 1.03, which becomes 0.03.
			if (m_flashTime > 1.0f)
			{
				m_flashTime -= 1.0f;
			}

			// Also runs with no event, which settles on the Active state and the default theme.
			CalculateStateThenUpdateContent(m_myEvent);

			if (m_myEvent != null)
			{
				DoTitle(m_myEvent);
				DoRanking(m_myEvent);
				DoProgress(m_myEvent);
				DoRightBar(m_myEvent);
			}
		}

		/// <summary>
		/// Acts only when the connection check returns true. It then hands m_myEvent to EventInfo,
		/// asks EventsController for a delayed refresh of that event's data and opens the event
		/// info page.
		/// </summary>
		public void ShowEventInfo()
		{
			// Attempt to connect to the server.
			if(ServerDispatch.EnsureConnectionNotifyUser(null) == true)
			{
				EventInfo.SetEvent(m_myEvent);
				MonoSingleton<SonicDash.Events.EventsController>.Instance.DelayedRefreshEventData(m_myEvent.EventId);
				MenuSystem.Instance.MoveToPage(MenuPageIdentifier.Events_Info);
			}
		}

		/// <summary>
		/// Shows the event's top prize, and does nothing when there is no m_prizeImage.
		/// </summary>
		private void DoRightBar (Event theEvent)
		{
			if (m_prizeImage != null)
			{
				int prizeQuantity = 0;
				string prizeProductId = "GoldRing";
				// TopPrize must assign both out values, so the initial GoldRing and 0 are always
				// replaced before use.
				theEvent.TopPrize(out prizeProductId, out prizeQuantity);
				m_prizeImage.sprite = MonoSingleton<PrizeManager>.Instance.ProductIdToPrizeImage(prizeProductId);
				if(m_prizeText!=null){
					m_prizeText.Set( MonoSingleton<PrizeManager>.Instance.ProductIdToPrizeText(prizeProductId));
				}
				if (m_boxTag != null)
				{
					// The multiplier tag appears only for more than one item: quantity 5 shows it
					// with 5 formatted into the localised multiplier string, and quantity 1 hides
					// it. The text is formatted even while the tag is hidden.
					m_boxTag.SetActive(prizeQuantity > 1);
					if(m_boxTagText != null)
					{
						m_boxTagText.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PRIZE_MULTIPLIER), prizeQuantity);
					}
				}
			}
		}

		/// <summary>
		/// Shows only the icon whose classification matches the event. Any other classification
		/// hides all four.
		/// </summary>
		private void DoIcons(Event theEvent)
		{
			m_dailyIcon.gameObject.SetActive(theEvent.EventClassification == EventDefinition.Classification.Daily);
			m_globalIcon.gameObject.SetActive(theEvent.EventClassification == EventDefinition.Classification.Global);
			m_progressIcon.gameObject.SetActive(theEvent.EventClassification == EventDefinition.Classification.Progress);
			m_rankingIcon.gameObject.SetActive(theEvent.EventClassification == EventDefinition.Classification.Ranking);
		}

		private void DoTitle (Event theEvent)
		{
			if (m_titleText != null)
			{
				m_titleText.text = theEvent.Title;
			}
			if (m_eventLabelText != null)
			{
				m_eventLabelText.text = theEvent.Info;
			}
			// Both time labels show TimeStatus, but only a label that UpdateContent left active
			// gets new text.
			if (m_timeLeftLabel != null && m_timeLeftLabel.activeSelf)
			{
				m_timeLeftLabelText.text = theEvent.TimeStatus();
			}
			if (m_timeStartLabel != null && m_timeStartLabel.activeSelf)
			{
				m_timeStartLabelText.text = theEvent.TimeStatus();
			}
		}

		/// <summary>
		/// Ranking events hide the progress bar. Otherwise the fill is the percentage scaled to 0–1
		/// and the label gets it truncated to an integer: 42.7 gives fill 0.427 and the text 42.
		/// </summary>
		private void DoProgress (Event theEvent)
		{
			bool bShowProgress = (theEvent.EventClassification != EventDefinition.Classification.Ranking);

			if (m_progress != null)
			{
				m_progress.SetActive(bShowProgress);
			}

			if (bShowProgress)
			{
				if (m_fill != null)
				{
					m_fill.fillAmount = theEvent.PercentageComplete() / 100.0f;
				}

				if (m_progressLabel != null)
				{
					// Expects an HLLocalisedString on the label; FormatString puts the percentage
					// into its localised text.
					HLLocalisedString localString = m_progressLabel.gameObject.GetComponent<HLLocalisedString>();
					localString.FormatString(((int) theEvent.PercentageComplete()).ToString());
				}
			}
		}

		/// <summary>
		/// The reverse of DoProgress: only Ranking events show this panel.
		/// </summary>
		private void DoRanking (Event theEvent)
		{
			bool bShowRanking = (theEvent.EventClassification == EventDefinition.Classification.Ranking);

			if (m_ranking != null)
			{
				m_ranking.SetActive(bShowRanking);
			}

			if (bShowRanking)
			{
				int iPlayerRanking, iTotalPlayers;
				theEvent.LocalPlayerRanking(out iPlayerRanking, out iTotalPlayers);

				if (m_rankText != null)
				{
					// A rank of zero or below is shown as "--". Rank 3 of 120 players shows "3"
					// and "/120".
					if (iPlayerRanking > 0)
					{
						m_rankText.text = iPlayerRanking.ToString();
					}
					else
					{
						m_rankText.text = "--";
					}
				}

				if (m_totalText != null)
				{
					m_totalText.text = "/" + iTotalPlayers.ToString();
				}
			}
		}

		/// <summary>
		/// Changes only the alpha of the time-left text and keeps its current colour.
		/// </summary>
		private void SetLeftTimeAlpha (float a)
		{
			Color alpha = m_timeLeftLabelText.color;
			alpha.a = a;
			m_timeLeftLabelText.color = alpha;
		}

		/// <summary>
		/// Finished takes precedence over not started, which takes precedence over the running
		/// sub-states. A null event keeps Active.
		/// </summary>
		private void CalculateStateThenUpdateContent(Event theEvent)
		{
			EventBannerState state = EventBannerState.Active;
			// NOTE: Because we have not started downloading the events from the server the events will be null for now

			if (theEvent != null)
			{
				if (theEvent.HasFinished())
				{
					state = EventBannerState.Finished;

				}
				else if(!theEvent.HasStarted())
				{
					state = EventBannerState.NotStarted;
				}
				else
				{
					// calculate time remaining
					if (theEvent.TimeRemaining <= TimeSpan.Zero && MonoSingleton<EventsController>.Instance.HasEnteredEvent(theEvent.EventId))
					{// we are in calculation state then
						// If time has run out but the player never entered, the next check still
						// sees fewer than 60 minutes and picks FinishingSoon. With 45 minutes left
						// the state is FinishingSoon; with 2 hours it stays Active.
						state = EventBannerState.CalculatingRewards;
					}
					else if (theEvent.TimeRemaining.TotalMinutes < 60)
					{
						// "Finished Soon" //  (default: Red event background. Flashing countdown.
						state = EventBannerState.FinishingSoon;
					}
				}

				// Checked last, so NotEligible replaces any state, whether the event is running,
				// finished or not started.
				if (!theEvent.IsEligible())
				{
					state = EventBannerState.NotEligible;
				}

			}

			UpdateContent(theEvent, state);
		}

		/// <summary>
		/// Visibility and theme change only on a state transition, so calls with an unchanged state
		/// only animate the FinishingSoon flash. On a switch every optional element is first hidden
		/// and full alpha restored, then the switch enables what the new state needs.
		/// </summary>
		public void UpdateContent(Event theEvent, EventBannerState state)
		{
			bool stateChanged = false;

			if (state != m_previousState)
			{
				stateChanged = true;
				m_previousState = state;
			}

			if (stateChanged)
			{
				// everything to inactive
				if (m_progress != null)
				{
					m_progress.SetActive(false);
				}
				if (m_ranking != null)
				{
					m_ranking.SetActive(false);
				}
				m_timeLeftLabel.SetActive(false);
				m_timeStartLabel.SetActive(false);
				m_runButton.SetActive(false);
				m_calculatingRibbon.SetActive(false);
				m_comingSoonRibbon.SetActive(false);
				m_finishedRibbon.SetActive(false);
				if (m_lockedUntilLevelRibbon != null)
				{
					m_lockedUntilLevelRibbon.SetActive(false);
				}

				// Restores full opacity so a flash cut off mid-fade does not leave the time text
				// dimmed in the new state.
				SetLeftTimeAlpha(1f);

			}

			if (stateChanged)
			{
				switch (state)
				{
					case EventBannerState.NotEligible:
						/*
						 * Not Eligible tag
						 * Time remaining
						 * Left bar = Locked light blue gradient
						 * X stars to go
						 */
						m_timeLeftLabel.SetActive(true);
						if (m_lockedUntilLevelRibbon != null)
						{
							m_lockedUntilLevelRibbon.SetActive(true);
						}
						if (theEvent != null)
						{
							// BroadcastMessage calls UpdateRequiredLevel, with the required XP, on
							// components of this GameObject and its children that define it.
							BroadcastMessage("UpdateRequiredLevel", theEvent.Def.RequiredXP);
						}
						break;
					case EventBannerState.Finished: 
						//("Event Type icon"+ small grey/ light blue "Event Finished" text)
						/* Event Type icon (see below)
						 * small grey/ light blue "Event Finished" text)
						 * Blue/grey "Finished" tag
						 * Right bar = Blue light blue gradient
						 * 10 daily tokens
						 * Box tag (X5)
						*/
						m_finishedRibbon.SetActive(true);
						break;
					case EventBannerState.NotStarted: 
						//("Event Type icon"+ small grey/ light blue "Event Starts in X time" text)
						/*
						 * Blue/grey "Comming soon" tag
						 * Right bar = Coming soon colour, i.e. blue
						 * 10 daily tokens
						 * Box tag (x5)
						 */
						m_timeStartLabel.SetActive(true);
						m_comingSoonRibbon.SetActive(true);
						break;
					case EventBannerState.CalculatingRewards: 
						m_calculatingRibbon.SetActive(true);
						break;
					// FinishingSoon and Active both land here, showing the time-left label and the
					// run button.
					default: // Running etc.
						/*
						 * Run button
						 * Time remaining
						 * Event Type icon (see below)
						 * Event text (i.e. Most score / highest score)
						 */
						m_timeLeftLabel.SetActive(true);
						m_runButton.SetActive(true);
						break;
				}
			}

			if (state == EventBannerState.FinishingSoon)
			{
				if (m_finishingSoonCurve != null)
				{
					// The curve is sampled at the flash phase on every call, so the time-left text
					// pulses with the curve's shape once per wrapped second.
					float alpha = m_finishingSoonCurve.Evaluate(m_flashTime);
					SetLeftTimeAlpha(alpha);
				}
			}
			if ( stateChanged )
			{
				// A null event falls back to the "default" theme; otherwise the event definition's
				// special theme is used.
				string theme = "default";
				if (theEvent != null)
				{
					theme = theEvent.Def.SpecialTheme;
				}

				UpdateBannerFromTheme(theEvent, theme, state);
			}
		}

		/// <summary>
		/// Leaves the current look unchanged when there is no EventThemeController instance or no
		/// settings for this theme and state pair.
		/// </summary>
		private void UpdateBannerFromTheme (Event thisEvent, string themeId, EventBannerState state)
		{
			string eventState = ConvertEventStateToThemeState(state);
			EventThemeController eventThemeController = MonoSingleton<EventThemeController>.Instance;
			if (eventThemeController != null)
			{
				EventStateThemeSetting themeSettings = eventThemeController.GetThemeSettings(eventState, themeId);

				if (themeSettings != null)
				{
					ApplyThemeSettings(themeSettings, thisEvent);
				}
			}
		}

		/// <summary>
		/// The first entry whose state matches wins. An unmapped state or a missing list gives
		/// "active".
		/// </summary>
		private string ConvertEventStateToThemeState(EventBannerState state)
		{
			if (m_eventStateToThemeMapping != null)
			{
				for (int i = 0; i < m_eventStateToThemeMapping.Count; i++)
				{
					if (m_eventStateToThemeMapping[i].m_eventState == state)
					{
						return m_eventStateToThemeMapping[i].m_themeState;
					}
				}
			}
			return "active";
		}

		/// <summary>
		/// The banner and ranking panel share the banner gradient, while the background has its
		/// own. Elements without a Gradient or BetterOutline component keep their colours.
		/// </summary>
		private void ApplyThemeSettings (EventStateThemeSetting themeSettings, Event thisEvent = null)
		{
			if (m_bannerBackgroundImage != null)
			{
				Lorsalio.UI.Gradient gradient = m_bannerBackgroundImage.GetComponent<Lorsalio.UI.Gradient>();
				if (gradient!=null)
				{
					gradient.StartColour = themeSettings.m_banner_background_StartColour;
					gradient.EndColour = themeSettings.m_banner_background_EndColour;
				}
			}

			Lorsalio.UI.Gradient mainGrad = m_bannerImage.GetComponent<Lorsalio.UI.Gradient>();
			if (mainGrad != null)
			{
				mainGrad.StartColour = themeSettings.m_banner_startColour;
				mainGrad.EndColour = themeSettings.m_banner_endColour;
			}

			if (m_rankingPanel != null)
			{
				Lorsalio.UI.Gradient gradient = m_rankingPanel.GetComponent<Lorsalio.UI.Gradient>();
				if (gradient != null)
				{
					gradient.StartColour = themeSettings.m_banner_startColour;
					gradient.EndColour = themeSettings.m_banner_endColour;
				}
			}

			if (m_insertImage != null)
			{
				m_insertImage.color = themeSettings.m_banner_insetColour;
			}
			
			m_dailyIcon.color = themeSettings.m_banner_typeColour;
			m_globalIcon.color = themeSettings.m_banner_typeColour;
			m_progressIcon.color = themeSettings.m_banner_typeColour;
			m_rankingIcon.color = themeSettings.m_banner_typeColour;

			if (m_EventIconParant != null)
			{
				m_EventIconParant.SetActive(themeSettings.m_banner_typeImageActive);
			}

			if (m_prizeInfoParant != null)
			{
				m_prizeInfoParant.SetActive(themeSettings.m_banner_prizeImageActive);
			}

			if (m_eventSpecialImage.gameObject != null)
			{
				m_eventSpecialImage.gameObject.SetActive(themeSettings.m_banner_specialImageActive);

				// A theme sprite wins when the special image is enabled and set. Otherwise the
				// event's own image is used, even when the theme hides the image, and with no
				// event the sprite stays as it was.
				if (themeSettings.m_banner_specialImageActive && themeSettings.m_banner_specialImage != null)
				{
					m_eventSpecialImage.sprite = themeSettings.m_banner_specialImage;
				}
				else if (thisEvent != null)
				{
					m_eventSpecialImage.sprite = thisEvent.Image;
				}
			}
			m_titleText.color = themeSettings.m_banner_textColour;

			Lorsalio.UI.BetterOutline outline = m_titleText.GetComponent<Lorsalio.UI.BetterOutline>();
			if (outline != null)
			{
				outline.effectColor = themeSettings.m_banner_textEffectColour;
			}
			m_eventLabelText.color = themeSettings.m_banner_textSecondaryColour;
			m_prizeTextLabel.color = themeSettings.m_banner_textTertiaryColour;
			Text progressLabelText = m_progressLabel.GetComponent<Text>();
			if (progressLabelText != null)
			{
				progressLabelText.color = themeSettings.m_banner_textSecondaryColour;
			}
			// The ranking caption reuses the secondary text colour so it matches the progress
			// caption.
			progressLabelText = m_rankingProgressLabel.GetComponent<Text>();
			if (progressLabelText != null)
			{
				progressLabelText.color = themeSettings.m_banner_textSecondaryColour;
			}
			m_timeLeftLabelText.color = themeSettings.m_banner_textTertiaryColour;
			m_timeStartLabelText.color = themeSettings.m_banner_textTertiaryColour;
		}
	}
}

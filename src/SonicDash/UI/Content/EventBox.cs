/*
 * Refreshes a small event box each time it is enabled. It restarts a reset animation, then, if
 * EventsController has a last active event, shows the icon for that event's classification and
 * sets the description text. Each helper fetches LastActiveEvent again rather than receiving it as
 * an argument.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;
using SonicDash.Events;

using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Event box
	/// </summary>
	public class EventBox : MonoBehaviour
	{
		[SerializeField] private GameObject m_iconDaily;
		[SerializeField] private GameObject m_iconProgress;
		[SerializeField] private GameObject m_iconGlobal;
		[SerializeField] private GameObject m_iconRanking;
		[SerializeField] private GameObject m_textDesc;
		/// <summary>
		/// An empty name skips the animation reset.
		/// </summary>
		[SerializeField] private string m_resetAnimationName = "event_reset_box";

		void OnEnable()
		{
			ResetAnimation();

			// Display the most recent info about the event.
			if(MonoSingleton<EventsController>.Instance != null)
			{
				Event theEvent = MonoSingleton<EventsController>.Instance.LastActiveEvent;
				if(theEvent != null)
				{
					UpdateIcons();
					UpdateText();
				}
			}
		}

		void ResetAnimation()
		{
			if (!string.IsNullOrEmpty(m_resetAnimationName))
			{
				Animator animator = GetComponent<Animator>();
				if (animator)
				{
					// Normalised time 0 restarts the named state from its beginning.
					animator.Play(m_resetAnimationName, -1, 0f);
				}
			}
		}

		void UpdateIcons()
		{
			Event theEvent = MonoSingleton<EventsController>.Instance.LastActiveEvent;
			if (theEvent != null)
			{
				// One icon stays active when the classification is one of the four. Missing icon
				// objects are skipped by ActivateIcon.
				ActivateIcon(m_iconDaily, (theEvent.EventClassification == EventDefinition.Classification.Daily));
				ActivateIcon(m_iconProgress, (theEvent.EventClassification == EventDefinition.Classification.Progress));
				ActivateIcon(m_iconGlobal, (theEvent.EventClassification == EventDefinition.Classification.Global));
				ActivateIcon(m_iconRanking, (theEvent.EventClassification == EventDefinition.Classification.Ranking));
			}
		}

		void ActivateIcon(GameObject obj, bool bActive)
		{
			if (obj != null)
			{
				obj.SetActive(bActive);
			}
		}

		void UpdateText()
		{
			Event theEvent = MonoSingleton<EventsController>.Instance.LastActiveEvent;
			if (theEvent != null && m_textDesc != null)
			{
				// Without a Text component on m_textDesc the text is left unchanged.
				Text theText = m_textDesc.GetComponent<Text>();
				if (theText != null)
				{
					// if you have completed all progress rewards, show the event complete message
					if(theEvent.AllProgressRewardsCompleted())
					{
						theText.text = HLLanguage.Strings.GetString(LanguageStringIdentifier.EVENT_COMPLETE_HUD);
					}
					else
					{
						theText.text = theEvent.Info;
					}
				}
			}
		}
	}
}

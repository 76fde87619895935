/*
 * Shows either an event's total length in days or a live countdown, depending on
 * m_isLabelDuration. Without a content controller the event comes from EventsController once at
 * Start. With one, the event is re-read from the controller on each enable. In duration mode the
 * label is written only from OnEnable; in countdown mode Update rewrites it every frame.
 */
using Lorsalio.Localisation;
using SonicDash.Events;
using UnityEngine;
using UnityEngine.UI;
using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
    [RequireComponent(typeof(Text))]
    public class EventDialogUITimer : MonoBehaviour
    {
        [SerializeField]
        private Text m_timeLeftLabelText;
        [SerializeField]
        private bool m_isLabelDuration;
        [SerializeField]
        private DialogContentController m_contentController;

        private Event m_event = null;

        #region main_monobehaviour_methods
        void Start()
        {
            if (m_contentController == null)
            {
                m_event = EventsController.Instance.GetEventWithInterstitial();
            }

            // This replaces any serialized label with the first Text found on this object or its
            // children, which RequireComponent guarantees exists.
            this.m_timeLeftLabelText = this.GetComponentsInChildren<Text>()[0];

            if (m_isLabelDuration)
            {
                // The first OnEnable ran before the event was known, so write the duration now.
                OnEnable();
            }
        }
        #endregion

        void OnEnable()
        {
            // late initialisation can happen, we need to be defensive
            if (this.m_timeLeftLabelText == null)
            {
                // Same lookup as Start, for when OnEnable runs before Start has assigned the
                // label.
                this.m_timeLeftLabelText = this.GetComponentsInChildren<Text>()[0];
            }

            if (m_contentController != null)
            {
                m_event = m_contentController.CurrentEvent;
            }

            if (m_event != null && m_isLabelDuration)
            {
                string template = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPECIAL_EVENT_DURATION);
                string days = HLLanguage.Strings.GetString(LanguageStringIdentifier.DURATION_DAYS);
                // Days is only the whole-day component of the TimeSpan, so a 7 day 12 hour event
                // shows "7".
                string eventDuration = m_event.Duration.Days.ToString();

                // The template takes the day count as {0} and the localised word for days as {1}.
                m_timeLeftLabelText.text = string.Format(template, eventDuration, days);
            }
        }

        void Update()
        {
            if (!m_isLabelDuration)
            {
                UpdateTimer();
            }
        }

        void UpdateTimer()
        {
            // Events that only appear on the controller after enable are picked up lazily here.
            if (m_event == null && m_contentController != null)
            {
                m_event = m_contentController.CurrentEvent;
            }

            // Nothing is written while the label object is inactive or no event is known.
            if (m_timeLeftLabelText != null && m_timeLeftLabelText.gameObject.activeSelf && m_event != null)
            {
                m_timeLeftLabelText.text = m_event.TimeRemainingSimple();
            }
        }
    }
}

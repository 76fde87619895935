/*
 * Handles the server's answer to a request to enter an event. The event is held in a static field,
 * set through SetEvent, that every instance shares. Show registers for "EnterEventResponse" and
 * Hide unregisters. A status of 0 starts the event run, and any other status queues a "not open"
 * information dialog. Starting the run spends the event's ticket cost and then clears the stored
 * event, as cancelling does, so later responses are ignored.
 */
using CTNetTypes;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Analytics;
using SonicDash.Constants;
using SonicDash.UI;
using UnityEngine;

namespace SonicDash.UI
{
    public class EventEnterDialog : DialogPage
    {
        /// <summary>
        /// Static, so it keeps its value across instances and after the page hides, until a start
        /// or a cancel clears it.
        /// </summary>
        private static SonicDash.Events.Event m_myEvent = null;

        public EventEnterDialog()
        {
        }

        public static void SetEvent(SonicDash.Events.Event evt)
        {
            m_myEvent = evt;
        }

        public override void Show(object parameters)
        {
            base.Show(parameters);
            HLEventDispatch.RegisterInterest("EnterEventResponse", this);
        }

        public override void Hide()
        {
            base.Hide();
            HLEventDispatch.UnregisterInterest("EnterEventResponse", this);
        }

        /// <summary>
        /// The user has pressed the confirm button to enter an event!
        /// </summary>
        public static void EventCommence(SonicDash.Events.Event currentEvent)
        {
            using (var writer = new PlayerStateWriter("StartEvent"))
            {
                // The run is started from the stored event, so SetEvent must have been called
                // first or m_myEvent.Cost would fail.
                MonoSingleton<SonicDash.Events.EventsController>.Instance.StartEventRun(m_myEvent);

                // Tickets are taken off by adding the negative cost. For example, a cost of 3 adds
                // -3.
                writer.PlayerState.AddTickets(-m_myEvent.Cost);
                Telemetry.SetRunEvent(m_myEvent);

                // So As to Hide Ad Banner
                OverlaySystem.Instance.HidePage(OverlayPageIdentifier.info);

                MonoSingleton<GameFlow>.Instance.GameStartSelected(RunType.Event, currentEvent);
            }
            
            // Clearing the event after the writer block makes any further response return early.
            m_myEvent = null;
        }

        public void Event_EnterEventResponse(int enterStatus)
        {
            // A missing event means the user cancelled or the run already started, so a late
            // response does nothing and the page stays open.
            if (m_myEvent == null)
                return;

            Close();

            switch (enterStatus)
            {
                case 0:
                    EventCommence(m_myEvent);
                    break;
                // Any status other than 0, including negative ones, shows the same "not open"
                // message with a single OK button.
                default:
                    DialogGeneralInformation.DisplayProperties e = new DialogGeneralInformation.DisplayProperties();
                    e.m_confirmationCallback = ErrorDialogDismised;
                    e.m_titleID = LanguageStringIdentifier.EVENT_ENTER_NOT_OPEN_TITLE;
                    e.m_informationLabelID = LanguageStringIdentifier.EVENT_ENTER_NOT_OPEN_BODY;
                    e.m_confirmationLabelID = LanguageStringIdentifier.None;
                    e.m_negativeButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                    e.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                    e.m_negativeButtonEnabled = false;
                    e.m_closeButtonEnabled = false;

                    DialogGeneralInformationHelper.OpenDialogGeneralInformation(e, true);
                    break;
            }
        }

        public void ErrorDialogDismised()
        {

        }

        public void UserCancelled()
        {
            // The event is cleared before closing, so a response that is still on its way is
            // ignored.
            m_myEvent = null;
            Close();
        }
    }
}

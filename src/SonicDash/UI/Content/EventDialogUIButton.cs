using UnityEngine;
using UnityEngine.UI;
using SonicDash.Events;
using Event = SonicDash.Events.Event;
using ServerDefResponse = System.Collections.Generic.List<object>;

/// <summary>
/// Event dialog UI button
/// </summary>
namespace SonicDash.UI.Content
{
	[RequireComponent(typeof(Button))]
	public class EventDialogUIButton : MonoBehaviour
	{
		[SerializeField] private Button m_button;
		[SerializeField] private DialogContentController m_contentController; // used to get the event the dialog is displaying
		private Event m_event;

		/// <summary>
		/// Start overwrites any serialized button with the first Button found on this object or its
		/// children; RequireComponent ensures this object has one.
		/// </summary>
		void Start()
		{
			m_button = GetComponentsInChildren<Button>()[0];
			m_button.onClick.AddListener(ShowEventInfo);
		}

		public void ShowEventInfo()
		{

			// The event is taken from the content controller once and kept, so later clicks reuse
			// it even if the dialog shows a different event.
			if (m_event == null && m_contentController != null)
			{
				m_event = m_contentController.CurrentEvent;
			}

			// Attempt to connect to the server.
			if (ServerDispatch.EnsureConnectionNotifyUser(null) == true)
			{
				if (m_event != null)
				{
					EventInfo.SetEvent(m_event);
					MonoSingleton<EventsController>.Instance.DelayedRefreshEventData(m_event.EventId);
					MenuSystem.Instance.MoveToPage(MenuPageIdentifier.Events_Info);
				}
			}
		}
	}
}

using UnityEngine;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// The event_pop_up overlay: tells the player an event is about to end (HurryUp) or has
	/// ended (TimesUp). ShowNext chooses which before the page is shown; the page closes itself
	/// after its display time.
	/// </summary>
	public class EventPopUp : OverlayPage
	{
		public enum PopUpType
		{
			HurryUp,
			TimesUp
		}

		[SerializeField] private GameObject m_hurryUp;
		[SerializeField] private GameObject m_timesUp;
		[SerializeField] private float m_displayTime = 3.0f;

		private static PopUpType s_nextPopUp = PopUpType.HurryUp;
		private float m_timeLeft;

		public static PopUpType NextPopUp { get { return s_nextPopUp; } }

		public static void ShowNext(PopUpType popUpType)
		{
			s_nextPopUp = popUpType;
		}

		public override void Show(object parameters)
		{
			base.Show(parameters);

			if (m_hurryUp != null)
			{
				m_hurryUp.SetActive(s_nextPopUp == PopUpType.HurryUp);
			}
			if (m_timesUp != null)
			{
				m_timesUp.SetActive(s_nextPopUp == PopUpType.TimesUp);
			}
			m_timeLeft = m_displayTime;
		}

		private void Update()
		{
			if (m_timeLeft > 0.0f)
			{
				m_timeLeft -= Time.unscaledDeltaTime;
				if (m_timeLeft <= 0.0f)
				{
					Close();
				}
			}
		}
	}
}

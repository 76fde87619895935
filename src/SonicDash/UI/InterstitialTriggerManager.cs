using System.Collections.Generic;

namespace SonicDash.UI
{
	/// <summary>
	/// Keeps the interstitial triggers that registered on waking. CheckDialogTriggers re-checks
	/// their rules and gives each trigger leave to show (the permission an event-driven trigger
	/// waits on) only while its rules pass.
	/// </summary>
	public class InterstitialTriggerManager : MonoSingleton<InterstitialTriggerManager>
	{
		private List<InterstitialTriggerController> m_triggers = new List<InterstitialTriggerController>();

		public void RegisterDialogTriggers(InterstitialTriggerController trigger)
		{
			if (!m_triggers.Contains(trigger))
			{
				m_triggers.Add(trigger);
			}
		}

		public void CheckDialogTriggers()
		{
			m_triggers.RemoveAll(trigger => trigger == null);
			foreach (InterstitialTriggerController trigger in m_triggers)
			{
				trigger.SetPermissionToShow(trigger.CanShow());
			}
		}
	}
}

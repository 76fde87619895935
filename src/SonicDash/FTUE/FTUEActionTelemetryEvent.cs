/*
 * Sends one FTUE step event to analytics when TriggerFTUEActionTelemetryEvent is called. The send
 * is gated by the object being active, the step fields being set and, optionally, the FTUE phases.
 * Step IDs already saved or queued in FTUEManager are skipped, and with OnlyTriggerOnce set the ID
 * is queued there to block repeats.
 */
using System.Diagnostics;
using SonicDash.Analytics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SonicDash.FTUE
{
	public class FTUEActionTelemetryEvent : MonoBehaviour
	{
		[SerializeField] string m_StepID;
		[SerializeField] string m_StepName;
		[SerializeField] int m_EventPriority;
		[BitMask(typeof(FTUEManager.Phase))]
		[SerializeField] FTUEManager.Phase m_PhasesToSendOn;
		[SerializeField] bool m_OnlyTriggerOnce = true;
		[SerializeField] bool m_requiresFTUEToBeActive = true;

		public string StepID { get { return m_StepID; } set { m_StepID = value; } }
		public string StepName { get { return m_StepName; } set { m_StepName = value; } }
		public int EventPriority { get { return m_EventPriority; } set { m_EventPriority = value; } }
		public bool OnlyTriggerOnce { get { return m_OnlyTriggerOnce; } set { m_OnlyTriggerOnce = value; } }
		public bool RequiresFTUEToBeActive { get { return m_requiresFTUEToBeActive; } set { m_requiresFTUEToBeActive = value; } }
		public FTUEManager.Phase PhaseToSendOn { get { return m_PhasesToSendOn; } set { m_PhasesToSendOn = value; } }

		private bool CanSend()
		{
			if (!gameObject.activeInHierarchy)
			{
				return false;
			}
			if (m_StepID == null || m_StepName == null)
			{
				return false;
			}
			// The phase gate uses IsAnyPhaseActive, so one matching bit in m_PhasesToSendOn is
			// enough; with m_requiresFTUEToBeActive false the phases are ignored.
			if (m_requiresFTUEToBeActive && !FTUEManager.Instance.IsAnyPhaseActive(m_PhasesToSendOn))
			{
				return false;
			}
			return true;
		}

		public void TriggerFTUEActionTelemetryEvent()
		{
			if (CanSend())
			{
				if (!FTUEManager.Instance.HasTelemetryEventBeenSent(m_StepID))
				{
					Telemetry.A1_LogFTUEEvent(m_StepID, m_StepName, m_EventPriority);
					// Without OnlyTriggerOnce the ID is never recorded, so each call that passes
					// the checks logs again.
					if(m_OnlyTriggerOnce)
						FTUEManager.Instance.LogFTUITelemetryEvent(StepID);
				}
			}
		}
	}
}

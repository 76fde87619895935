/*
 * Runs an ordered list of FTUESequenceStep components while one FTUE phase is active. It starts
 * when the phase is active on enable or when OnPhaseStart finds it active, shows a waiting state
 * while the phase is still to come, and ends when OnPhaseComplete finds the phase inactive. Update
 * starts each step and advances once it reports IsComplete; after the last step it fires
 * m_onSequenceComplete and, with m_autoCompletePhase set, completes the phase.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using SonicDash.Missions;

namespace SonicDash.FTUE
{
	public class FTUESequence : MonoBehaviour
	{
		[Serializable]
		public class FTUESequenceEvent : UnityEvent<BaseEventData> { }

		[SerializeField] FTUEManager.Phase m_activePhase;
		[SerializeField] bool m_autoCompletePhase = false;
		[SerializeField] FTUESequenceEvent m_onSequenceStart;
		[SerializeField] FTUESequenceEvent m_onSequenceComplete;
		[SerializeField] FTUESequenceEvent m_onSequenceWaiting;
		[SerializeField] FTUESequenceStep[] m_steps;
		int m_currentStepIndex = 0;
		bool m_stepActive = false;
		bool m_seqenceActive = false;



		// Using OnEnable so that we can subscribe to HL events
		private void OnEnable()
		{
			HLEventDispatch.RegisterInterest(FTUEManager.OnPhaseStart, this);
			HLEventDispatch.RegisterInterest(FTUEManager.OnPhaseComplete, this);

			// A phase that is already completed fires neither start nor waiting.
			if (FTUEManager.Instance.IsPhaseActive(m_activePhase))
			{
				StartSequence();
			}
			else if (!FTUEManager.Instance.IsPhaseComplete(m_activePhase))
			{
				m_onSequenceWaiting.Invoke(null);
			}
		}

		protected void OnDisable()
		{
			HLEventDispatch.UnregisterAllInterests(this);
		}

		//==========================================================Event Handlers
		private void Event_OnPhaseStart()
		{
			if (FTUEManager.Instance.IsPhaseActive(m_activePhase) &&
				 !m_seqenceActive)
			{
				StartSequence();
			}
		}

		//==========================================================Event Handlers
		private void Event_OnPhaseComplete()
		{
			// The phase ending elsewhere finishes the sequence without calling CompletePhase.
			if (!FTUEManager.Instance.IsPhaseActive(m_activePhase) &&
				 m_seqenceActive)
			{
				m_onSequenceComplete.Invoke(null);
				m_seqenceActive = false;
				m_stepActive = false;
			}
		}

		private void StartSequence()
		{
			m_currentStepIndex = 0;
			m_stepActive = false;
			m_seqenceActive = true;
			m_onSequenceStart.Invoke(null);
			if (m_steps.Length > 0 &&
				 m_steps[0] != null)
			{
				m_steps[0].StartStep();
				m_stepActive = true;
			}
		}

		private void CompleteSequence()
		{
			// Cleared before CompletePhase so the OnPhaseComplete it may raise doesn't invoke
			// m_onSequenceComplete a second time.
			m_seqenceActive = false;
			m_onSequenceComplete.Invoke(null);
			if (m_autoCompletePhase)
				FTUEManager.Instance.CompletePhase(m_activePhase);
		}

		private void Update()
		{
			if (!m_seqenceActive)
			{
				return;
			}
			// At most one step starts or finishes per frame.
			if (m_currentStepIndex < m_steps.Length)
			{
				if (m_stepActive)
				{
					if (m_steps[m_currentStepIndex].IsComplete)
					{
						m_stepActive = false;
						m_currentStepIndex++;
						if (m_currentStepIndex >= m_steps.Length)
						{
							CompleteSequence();
						}
					}
				}
				else if (m_steps[m_currentStepIndex] != null)
				{
					m_steps[m_currentStepIndex].StartStep();
					m_stepActive = true;
				}
			}
		}
		/// <summary>
		/// Ends the sequence early, skipping any remaining steps.
		/// </summary>
		public void Complete()
		{
			if (m_seqenceActive)
			{
				CompleteSequence();
			}
		}
	}
}

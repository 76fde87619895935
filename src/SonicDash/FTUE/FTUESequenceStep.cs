/*
 * One stage of an FTUESequence: StartStep fires m_onStart and arms the step, and Complete sets
 * IsComplete, which the sequence polls each frame.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

namespace SonicDash.FTUE
{
	public class FTUESequenceStep : MonoBehaviour
	{
		[Serializable]
		public class FTUESequenceStepEvent : UnityEvent<BaseEventData> { }

		[SerializeField] FTUESequenceStepEvent m_onStart;
		[SerializeField] FTUESequenceStepEvent m_onComplete;
		bool m_active = false;

		public bool IsComplete
		{
			get;
			private set;
		}

		public void StartStep()
		{
			IsComplete = false;
			m_active = true;
			m_onStart.Invoke(null);
		}

		/// <summary>
		/// Ignored unless started, so repeated calls fire m_onComplete only once.
		/// </summary>
		public void Complete()
		{
			if (m_active)
			{
				IsComplete = true;
				m_active = false;
				m_onComplete.Invoke(null);
			}
		}

		public void Reset()
		{
			IsComplete = false;
		}
	}
}

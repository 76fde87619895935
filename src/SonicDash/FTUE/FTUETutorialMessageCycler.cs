/*
 * Rotates through message objects: each time this component is disabled it hides the current
 * message, shows the next one, wrapping at the end, and marks itself LastActive. A
 * RewindTutorialMessage event steps the most recent cycler back by one message.
 */
using UnityEngine;
using System;
using System.Collections.Generic;	// List<>
using SonicDash.Utils;

namespace SonicDash.FTUE
{
	public class FTUETutorialMessageCycler : MonoBehaviour
	{
		public const string rewind_tutorial_message = "RewindTutorialMessage";

		[SerializeField] GameObject[] m_mesageElements;

		public static FTUETutorialMessageCycler LastActive = null;

		int m_index = 0;


		protected void Awake()
		{
			HLEventDispatch.RegisterInterest(rewind_tutorial_message, this);
		}

		protected void OnDestroy()
		{
			HLEventDispatch.UnregisterAllInterests(this);
		}

		protected void OnDisable()
		{
			if (m_mesageElements != null &&
				 m_mesageElements.Length > 0)
			{
				m_mesageElements[m_index].SetActive(false);
				m_index++;
				if (m_index >= m_mesageElements.Length)
				{
					m_index = 0;
				}
				m_mesageElements[m_index].SetActive(true);
				FTUETutorialMessageCycler.LastActive = this;
			}
		}

		private void Event_RewindTutorialMessage()
		{
			// Only the last cycler rewinds, and clearing LastActive limits it to one step; with 3
			// messages, index 0 rewinds to 2.
			if (FTUETutorialMessageCycler.LastActive != null && 
				 FTUETutorialMessageCycler.LastActive.Equals(this) &&
				 m_mesageElements != null &&
				 m_mesageElements.Length > 0)
			{
				m_mesageElements[m_index].SetActive(false);
				m_index--;
				if (m_index < 0)
				{
					m_index = m_mesageElements.Length - 1;
				}
				m_mesageElements[m_index].SetActive(true);
				FTUETutorialMessageCycler.LastActive = null;
			}
		}
	}
}

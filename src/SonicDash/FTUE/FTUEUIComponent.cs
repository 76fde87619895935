/*
 * Fires UnityEvents on a UI object as the FTUE phases in its bit mask start and complete. m_active
 * remembers the last event sent, so m_onActivate and m_onDeactivate fire only when the state
 * changes. Phase-start events can only activate and phase-complete events can only deactivate,
 * while enabling the object or loading the player state re-checks both ways. While none of the
 * masked phases has begun, m_onWaiting fires instead.
 */
using System;
using SonicDash.FTUE;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace SonicDash.FTUE
{
	public class FTUEUIComponent : MonoBehaviour
	{
		#region Fields

		[BitMask(typeof(FTUEManager.Phase))][SerializeField] private FTUEManager.Phase m_PhasesActiveOn;
		[SerializeField] private bool m_ActiveIfReplayingGameplayTutorial = false;
		[SerializeField] private FTUEUIComponentEvent m_onActivate;
		[SerializeField] private FTUEUIComponentEvent m_onDeactivate;
		[SerializeField] private FTUEUIComponentEvent m_onWaiting;

		/// <summary>
		/// Changes only when the matching event is assigned. If m_onActivate is unset, this stays
		/// false and every later check still sees a change.
		/// </summary>
		private bool m_active = false; // Private references to whether this should be active
		
		#endregion	// Fields

		#region Public functions

		[Serializable]
		public class FTUEUIComponentEvent : UnityEvent<BaseEventData> {}
		#endregion

		#region Mono Behaviours

		protected void Awake()
		{
			HLEventDispatch.RegisterInterest("OnPhaseStart", this);
			HLEventDispatch.RegisterInterest("OnPhaseComplete", this);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this, HLEventDispatch.Priority.Lowest);
		}

		public void UpdateActivation()
		{
			bool shouldBeActive = ShouldBeActive();
			if (m_active != shouldBeActive)
			{
				if (shouldBeActive && m_onActivate != null)
				{
					m_onActivate.Invoke(null);
					m_active = true;
				}
				else if(shouldBeActive == false && m_onDeactivate != null)
				{
					m_onDeactivate.Invoke(null);
					m_active = false;
				}
			}
			else if (ShouldBeWaiting())
			{
				// Reached only when the state is unchanged and IsWaiting holds, so it can fire on
				// every call, such as each OnEnable.
				m_onWaiting.Invoke(null);
			}
		}

		private bool ShouldBeActive()
		{
			if(IsPartOfPhase())
			{
				return true;
			}

			// This path can make the component active even when PlayerState.Instance is null.
			if(m_ActiveIfReplayingGameplayTutorial && MonoSingleton<FTUEManager>.Instance.GetIsReplayingTutorial())
			{
				return true;
			}
			return false;
		}

		private bool ShouldBeWaiting()
		{
			if (IsWaiting())
			{
				return true;
			}

			return false;
		}

		protected void OnEnable()
		{
			UpdateActivation();
		}

		protected void OnDestroy()
		{
			HLEventDispatch.UnregisterAllInterests(this);
		}

		public void ResetAndRevaluate()
		{
			// Clearing the flag makes a still-wanted activation fire m_onActivate again. If the
			// component should now be inactive, m_onDeactivate does not fire, because the state
			// then already matches.
			m_active = false;
			UpdateActivation();
		}


		#endregion //Mono behaviours

		#region Private Functions

		private bool IsPartOfPhase()
		{
			if(PlayerState.Instance == null)
			{
				return false;
			}

			return MonoSingleton<FTUEManager>.Instance.IsAnyPhaseActive(m_PhasesActiveOn);
		}

		private bool IsWaiting()
		{
			if (PlayerState.Instance == null)
			{
				return false;
			}

			// Is active means that it is already going, why would it be waiting
			if (MonoSingleton<FTUEManager>.Instance.IsAnyPhaseActive(m_PhasesActiveOn))
			{
				return false;
			}

			// This method of waiting does not support reactivating things - once something has been complete, this method
			// of triggering will never said that as being waiting.
			if (MonoSingleton<FTUEManager>.Instance.IsAnyPhaseComplete(m_PhasesActiveOn))
			{
				return false;
			}

			// At this point we are not active and phase is not complete meaning that we are waiting for completion
			return true;
		}


		#endregion // Private functions

		#region Event Listeners

		private void Event_OnPhaseStart()
		{
			bool shouldBeActive = ShouldBeActive();

			if (m_active == false && shouldBeActive && m_onActivate != null)
			{
				m_onActivate.Invoke(null);
				m_active = true;
			}
		}

		private void Event_OnPhaseComplete()
		{
			bool shouldBeActive = ShouldBeActive();
			if (m_active && shouldBeActive == false && m_onDeactivate != null)
			{
				m_onDeactivate.Invoke(null);
				m_active = false;
			}
		}

		private void Event_PlayerStateLoadComplete(PlayerState state)
		{
			ResetAndRevaluate();
		}

		#endregion //Event Listeners
	}

}

using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;



namespace SonicDash.Utils
{
    /// <summary>
    /// Any given StateMachine needs its own enumeration type.
    /// </summary>
public class StateMachine<T> where T : struct, IConvertible
{
	/// <summary>
	/// All three start at the enum's zero value, so HasPendingState is false until SetState picks
	/// another value.
	/// </summary>
	int m_pendingState = Convert.ToInt32(default(T));
	int m_state = Convert.ToInt32(default(T));
	int m_previousState = Convert.ToInt32(default(T));

	/// <summary>
	/// Keyed by the enum's integer value; two members sharing a value would make Add throw in the
	/// constructor.
	/// </summary>
	Dictionary<int, StateInfo> m_stateHandlers;

	float m_timeInState;
	bool m_retriggerIfSame;
	bool m_stateStarted;

	/// <summary>
	/// Reused for every extended call to avoid allocating; the array is shared, so calls are not
	/// reentrant-safe across threads.
	/// </summary>
	object[] m_parameterList = new object[1];

	object m_stateclass;

	class StateInfo
	{
		public MethodInfo m_updateHandler;
		public MethodInfo m_lateUpdateHandler;
		public MethodInfo m_enterHandler;
		public MethodInfo m_exitHandler;
		public Dictionary<string, MethodInfo> m_extendedMethods;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="StateMachine`1"/> class.
	/// </summary>
	/// <param name='stateclass'>
	/// Instance of the class that contains the enter/update/exit functions.
	/// </param>
	public StateMachine(object stateclass)
	{
		if(!typeof(T).IsEnum)
		{
			throw new ArgumentException("T must be an enumerated type");
		}

		m_stateclass = stateclass;
		Type type = m_stateclass.GetType();

		m_stateHandlers = new Dictionary<int, StateInfo>();
		// Handlers are found by naming convention, e.g. member Run binds Enter_Run, Update_Run,
		// LateUpdate_Run and Exit_Run; any missing one stays null and is skipped.
		foreach(T e in  Enum.GetValues(typeof(T))) 
		{
			StateInfo info = new StateInfo();
			info.m_enterHandler = type.GetMethod("Enter_" + Enum.GetName(typeof(T), e), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			info.m_updateHandler = type.GetMethod("Update_" + Enum.GetName(typeof(T), e), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			info.m_lateUpdateHandler = type.GetMethod("LateUpdate_" + Enum.GetName(typeof(T), e), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			info.m_exitHandler = type.GetMethod("Exit_" + Enum.GetName(typeof(T), e), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			info.m_extendedMethods = null;
			m_stateHandlers.Add(Convert.ToInt32(e), info);
		}

	}

	/// <summary>
	/// Registers an additional method of name name+"_"+"name of the enum".
	/// Call before examining the result.
	/// </summary>
	/// <param name='name'>
	/// Name.
	/// </param>
	public void RegisterExtendedMethod(string name)
	{
		Type type = m_stateclass.GetType();

		foreach(T e in  Enum.GetValues(typeof(T))) 
		{
			int val = Convert.ToInt32(e);
			StateInfo info = m_stateHandlers[val];

			if(info.m_extendedMethods == null)
			{
				info.m_extendedMethods = new Dictionary<string, MethodInfo>();
			}
				
			// Registering the same name twice throws, because Dictionary.Add rejects duplicate
			// keys; a missing per-state method is stored as null.
			info.m_extendedMethods.Add(name, type.GetMethod(name + "_" + Enum.GetName(typeof(T), e), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
			m_stateHandlers[val] = info;
		}
	}

	/// <summary>
	/// Evaluates the extended method. Does not return a value, or check for a method present.
	/// </summary>
	/// <param name='name'>
	/// Name.
	/// </param>
	public void CallExtendedMethod(string name, object parameter = null)
	{
		StateInfo info = m_stateHandlers[m_state];
		// The indexer throws KeyNotFoundException if the name was never registered; only a null
		// entry is skipped quietly.
		if(info.m_extendedMethods != null && info.m_extendedMethods[name] != null)
		{

			m_parameterList[0] = parameter;
			// A null parameter invokes with no arguments, so the target method must then take
			// none.
			info.m_extendedMethods[name].Invoke(m_stateclass, parameter == null ? null : m_parameterList);
		}
	}

	/// <summary>
	/// Evaluates the extended method. returns the result and a flag as to whether a method was found or not.
	/// </summary>
	/// <returns>
	/// The extended method.
	/// </returns>
	/// <param name='name'>
	/// Name.
	/// </param>
	/// <param name='validResult'>
	/// Valid result.
	/// </param>
	/// <typeparam name='R'>
	/// The 1st type parameter.
	/// </typeparam>
	public R CallExtendedMethod<R>(string name, out bool validResult, object parameter=null)
	{
		StateInfo info = m_stateHandlers[m_state];
		if(info.m_extendedMethods != null && info.m_extendedMethods[name] != null)
		{
			validResult = true;

			m_parameterList[0] = parameter;
			// The cast throws if the method returns a value not convertible to R; for a void
			// method it unboxes null.
			return (R)info.m_extendedMethods[name].Invoke(m_stateclass, parameter == null ? null : m_parameterList);
		}

		validResult = false;

		return default(R);

	}


	/// <summary>
	/// Gets the state.
	/// </summary>
	/// <returns>
	/// The state.
	/// </returns>
	public T getState()
	{
		return ToState(m_state);
	}

	/// <summary>
	/// Gets the previous state.
	/// </summary>
	/// <returns>
	/// The previous state.
	/// </returns>
	public T getPreviousState()
	{
		return ToState(m_previousState);
	}

	/// <summary>
	/// Gets the time in state.
	/// </summary>
	/// <returns>
	/// The time in state.
	/// </returns>
	public float getTimeInState()
	{
		return m_timeInState;
	}

	/// <summary>
	/// Sets the state.
	/// </summary>
	/// <param name='newState'>
	/// New state.
	/// </param>
	/// <param name='retriggerIfSame'>
	/// reenter state even if same
	/// </param>
	public void SetState(T newState, bool retriggerIfSame = false)
	{
		// Only recorded here; the switch happens on the next UpdateStateChanges.
		m_pendingState = Convert.ToInt32(newState);
		m_retriggerIfSame = retriggerIfSame;
	}

	/// <summary>
	/// Determines whether this instance has pending state.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has pending state; otherwise, <c>false</c>.
	/// </returns>
	public bool HasPendingState()
	{
		return !m_state.Equals(m_pendingState);
	}

	/// <summary>
	/// Gets the pending state.
	/// </summary>
	/// <returns>
	/// The pending state.
	/// </returns>
	public T GetPendingState()
	{
		return ToState(m_pendingState);
	}

	static T ToState(int value)
	{
		return (T)Enum.ToObject(typeof(T), value);
	}

	/// <summary>
	/// If newStatus is different to current state, then call exit to current Status, then enter new status.
	/// Status is changed after exit, but before enter.
	/// </summary>
	public void UpdateStateChanges(bool forceStateChange = false)
	{
		// While game time is zero, state changes are held back unless forced.
		if(TimeScaler.Game != 0f || forceStateChange )
		{
			// The first call always runs, even for the default state, so its Enter handler fires
			// once.
			if(!m_state.Equals(m_pendingState) || m_retriggerIfSame || !m_stateStarted)
			{
			
				// Exit runs with the old state still current.
				if(m_stateHandlers[m_state].m_exitHandler != null)
				{
					m_stateHandlers[m_state].m_exitHandler.Invoke(m_stateclass, null);
				}
				
				m_previousState = m_state;
				// State is switched after Exit and before Enter, so Enter sees the new state
				// through getState.
				m_state = m_pendingState;
				m_timeInState = 0f;
				m_retriggerIfSame = false;
						
				if(m_stateHandlers[m_state].m_enterHandler != null)
				{
					m_stateHandlers[m_state].m_enterHandler.Invoke(m_stateclass, null);
				}
				m_stateStarted = true;
			}
		}
	}

	/// <summary>
	/// Finite State machine update - call once per frame in Monobehaviour Update.
	/// </summary>
	public void Update()
	{
		// call update handler
		if(TimeScaler.Game != 0f )
		{
			// Uses unscaled-by-TimeScaler Time.deltaTime, only skipping accumulation while game
			// time is zero.
			m_timeInState += Time.deltaTime;

			if(m_stateHandlers[m_state].m_updateHandler != null)
			{
				m_stateHandlers[m_state].m_updateHandler.Invoke(m_stateclass, null);
			}
		}
	}
	/// <summary>
	/// Finite State machine late update - call once per frame in Monobehaviour LateUpdate.
	/// </summary>
	public void LateUpdate()
	{
		// call late update handler
		if(TimeScaler.Game != 0f)
		{
			if(m_stateHandlers[m_state].m_lateUpdateHandler != null)
			{
				m_stateHandlers[m_state].m_lateUpdateHandler.Invoke(m_stateclass, null);
				
			}
		}
	}

}

}

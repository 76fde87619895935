/*
 * Keeps one listener list per event name in a static dictionary. Each list is put in priority
 * order at insertion, so dispatch just walks it front to back. For each listener GenerateEvent
 * finds a handler by reflection through FindHandler and invokes it. A handler's exception is
 * logged and the next listener still runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Events by name. A listener registers interest in a name and GenerateEvent calls its method
/// Event_ plus that name (private ones too) with the event's arguments, highest priority first
/// and in order of registration within a priority. A destroyed MonoBehaviour listener is skipped.
/// </summary>
public static class HLEventDispatch
{
	public enum Priority
	{
		Highest,
		High,
		Normal,
		Low,
		Lowest
	}

	class Listener
	{
		public object m_target;
		public Priority m_priority;
	}

	static readonly Dictionary<string, List<Listener>> s_listeners = new Dictionary<string, List<Listener>>();

	public static void RegisterInterest(string eventName, object listener)
	{
		RegisterInterest(eventName, listener, Priority.Normal);
	}

	public static void RegisterInterest(string eventName, object listener, Priority priority)
	{
		List<Listener> list;
		if (!s_listeners.TryGetValue(eventName, out list))
		{
			list = new List<Listener>();
			s_listeners[eventName] = list;
		}
		// Steps back from the end past entries with a larger Priority value, so the new listener
		// lands after all of equal priority. For example, registering Normal into [High, Normal,
		// Low] inserts at index 2, just before Low.
		int index = list.Count;
		while (index > 0 && list[index - 1].m_priority > priority)
		{
			index--;
		}
		// There is no duplicate check: registering the same object twice calls it twice per event,
		// while one Unregister call removes both copies.
		list.Insert(index, new Listener { m_target = listener, m_priority = priority });
	}

	public static void UnregisterInterest(string eventName, object listener)
	{
		List<Listener> list;
		if (s_listeners.TryGetValue(eventName, out list))
		{
			list.RemoveAll(l => ReferenceEquals(l.m_target, listener));
		}
	}

	public static void UnregisterAllInterests(object listener)
	{
		foreach (List<Listener> list in s_listeners.Values)
		{
			list.RemoveAll(l => ReferenceEquals(l.m_target, listener));
		}
	}

	public static void GenerateEvent(string eventName, params object[] args)
	{
		List<Listener> list;
		if (!s_listeners.TryGetValue(eventName, out list))
		{
			return;
		}
		// A single null argument arrives as a null params array, so it is dispatched as zero
		// arguments.
		if (args == null)
		{
			args = new object[0];
		}
		string methodName = "Event_" + eventName;
		// Iterating a copy lets handlers register or unregister during dispatch, and those changes
		// apply from the next event.
		foreach (Listener listener in list.ToArray())
		{
			UnityEngine.Object engineObject = listener.m_target as UnityEngine.Object;
			// Unity's overloaded == reports a destroyed object as null while the reference still
			// exists. Targets that are not engine objects fail the cast and are not skipped.
			if (!ReferenceEquals(engineObject, null) && engineObject == null)
			{
				continue;
			}
			MethodInfo method = FindHandler(listener.m_target.GetType(), methodName, args);
			if (method == null)
			{
				UnityEngine.Debug.LogWarning(listener.m_target.GetType().Name + " has no " + methodName + " taking " + args.Length + " argument(s)");
				continue;
			}
			try
			{
				method.Invoke(listener.m_target, method.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				UnityEngine.Debug.LogException(e.InnerException ?? e);
			}
		}
	}

	static MethodInfo FindHandler(Type type, string methodName, object[] args)
	{
		MethodInfo parameterless = null;
		for (Type t = type; t != null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != methodName)
				{
					continue;
				}
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0 && parameterless == null)
				{
					parameterless = m;
				}
				if (ps.Length != args.Length)
				{
					continue;
				}
				bool fits = true;
				for (int i = 0; i < ps.Length && fits; i++)
				{
					// A null fits any reference or Nullable<> parameter. Otherwise the runtime
					// type must match, so a boxed int does not fit a long parameter.
					fits = args[i] == null ? !ps[i].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[i].ParameterType) != null : ps[i].ParameterType.IsInstanceOfType(args[i]);
				}
				if (fits)
				{
					return m;
				}
			}
		}
		// With no exact match, the most derived parameterless Event_ method is used, and it is
		// invoked without the arguments.
		return parameterless;
	}
}

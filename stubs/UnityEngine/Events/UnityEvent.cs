// Stand-in for the engine: UnityEvent, UnityEvent<T0..T3> and the UnityAction delegates.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>
    /// A listener set up with the scene content (as the inspector would): a method on a target
    /// object, called by name through reflection, with an optional fixed argument.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField]
        private Object m_target;
        [SerializeField]
        private string m_methodName;
        [SerializeField]
        private bool m_hasArgument;
        [SerializeField]
        private Object m_objectArgument;
        [SerializeField]
        private string m_stringArgument;
        [SerializeField]
        private int m_intArgument;
        [SerializeField]
        private float m_floatArgument;
        [SerializeField]
        private bool m_boolArgument;
        [SerializeField]
        private int m_argumentKind;

        public PersistentCall()
        {
        }

        internal PersistentCall(Object target, string methodName)
        {
            m_target = target;
            m_methodName = methodName;
        }

        internal PersistentCall(Object target, string methodName, object argument) : this(target, methodName)
        {
            m_hasArgument = true;
            if (argument == null || argument is Object)
            {
                m_argumentKind = 0;
                m_objectArgument = (Object)argument;
            }
            else if (argument is string)
            {
                m_argumentKind = 1;
                m_stringArgument = (string)argument;
            }
            else if (argument is int)
            {
                m_argumentKind = 2;
                m_intArgument = (int)argument;
            }
            else if (argument is float)
            {
                m_argumentKind = 3;
                m_floatArgument = (float)argument;
            }
            else if (argument is bool)
            {
                m_argumentKind = 4;
                m_boolArgument = (bool)argument;
            }
            else
            {
                throw new ArgumentException("A persistent listener's argument is an Object, string, int, float or bool.");
            }
        }

        public Object target
        {
            get { return m_target; }
        }

        public string methodName
        {
            get { return m_methodName; }
        }

        internal bool HasArgument
        {
            get { return m_hasArgument; }
        }

        internal object Argument
        {
            get
            {
                switch (m_argumentKind)
                {
                    case 1: return m_stringArgument;
                    case 2: return m_intArgument;
                    case 3: return m_floatArgument;
                    case 4: return m_boolArgument;
                    default: return m_objectArgument;
                }
            }
        }

        /// <summary>
        /// This stub keeps no call state, so a persistent call runs every time the event is
        /// invoked. In Unity each persistent call has a UnityEventCallState, and a call set to Off
        /// is skipped.
        /// </summary>
        internal void Invoke(object[] eventArgs)
        {
            // A destroyed or missing target is skipped, as the engine does.
            if (m_target == null || string.IsNullOrEmpty(m_methodName))
            {
                return;
            }
            object[] callArgs;
            MethodInfo method = FindMethod(m_target.GetType(), eventArgs, out callArgs);
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + m_methodName + " on " + m_target.GetType().Name + " for a persistent listener.");
                return;
            }
            try
            {
                method.Invoke(m_target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }

        MethodInfo FindMethod(Type type, object[] eventArgs, out object[] callArgs)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != m_methodName || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (m_hasArgument)
                    {
                        object arg = Argument;
                        if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                        {
                            callArgs = new[] { arg };
                            return m;
                        }
                        continue;
                    }
                    if (ps.Length == eventArgs.Length && ps.Length > 0 && Matches(ps, eventArgs))
                    {
                        callArgs = eventArgs;
                        return m;
                    }
                }
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == m_methodName && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0 && !m_hasArgument)
                    {
                        callArgs = null;
                        return m;
                    }
                }
            }
            callArgs = null;
            return null;
        }

        static bool Matches(ParameterInfo[] ps, object[] args)
        {
            for (int i = 0; i < ps.Length; i++)
            {
                if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// The listener lists every UnityEvent keeps: persistent calls (part of the serialized
    /// content, so a copied object keeps them) and listeners added at run time (not copied).
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [NonSerialized]
        private List<Delegate> m_runtimeListeners = new List<Delegate>();

        List<Delegate> RuntimeListeners
        {
            get
            {
                // A copy made without running the constructor has no runtime list yet.
                if (m_runtimeListeners == null)
                {
                    m_runtimeListeners = new List<Delegate>();
                }
                return m_runtimeListeners;
            }
        }

        List<PersistentCall> PersistentCalls
        {
            get
            {
                if (m_PersistentCalls == null)
                {
                    m_PersistentCalls = new List<PersistentCall>();
                }
                return m_PersistentCalls;
            }
        }

        /// <summary>Adds a listener as scene content would: the method (public or private) is found by name on the target when the event fires.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            // Unlike Unity, this stub makes the method public. Unity's UnityEventBase has no such
            // method; there, persistent listeners are added through
            // UnityEditor.Events.UnityEventTools, which is available only in the editor.
            PersistentCalls.Add(new PersistentCall(target, methodName));
        }

        /// <summary>Adds a listener with a fixed argument (an Object, string, int, float or bool), as scene content would.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            PersistentCalls.Add(new PersistentCall(target, methodName, argument));
        }

        public int GetPersistentEventCount()
        {
            return PersistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return PersistentCalls[index].target;
        }

        public string GetPersistentMethodName(int index)
        {
            return PersistentCalls[index].methodName;
        }

        public void RemoveAllListeners()
        {
            RuntimeListeners.Clear();
        }

        internal List<KeyValuePair<string, object>> Listeners()
        {
            List<KeyValuePair<string, object>> listeners = new List<KeyValuePair<string, object>>();
            foreach (PersistentCall call in PersistentCalls)
            {
                listeners.Add(new KeyValuePair<string, object>(call.methodName, call.HasArgument ? call.Argument : null));
            }
            foreach (Delegate d in RuntimeListeners)
            {
                listeners.Add(new KeyValuePair<string, object>(d.Method.Name, null));
            }
            return listeners;
        }

        internal int ListenerCount
        {
            get { return RuntimeListeners.Count; }
        }

        protected void AddDelegate(Delegate listener)
        {
            if (listener != null)
            {
                RuntimeListeners.Add(listener);
            }
        }

        protected void RemoveDelegate(Delegate listener)
        {
            if (listener == null)
            {
                return;
            }
            List<Delegate> list = RuntimeListeners;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Equals(listener))
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Persistent calls first, then the run-time listeners, over a snapshot so listeners may
        /// change the lists; a listener's exception is logged and the next listener called.
        /// </summary>
        protected void InvokeAll(object[] args, Action<Delegate> callRuntime)
        {
            foreach (PersistentCall call in PersistentCalls.ToArray())
            {
                CallLogged(() => call.Invoke(args));
            }
            foreach (Delegate d in RuntimeListeners.ToArray())
            {
                CallLogged(() => callRuntime(d));
            }
        }

        static void CallLogged(Action listener)
        {
            try
            {
                listener();
            }
            catch (Exception e)
            {
                PlayerLoop.LogException(e);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            InvokeAll(new object[0], d => ((UnityAction)d)());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokeAll(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokeAll(new object[] { arg0, arg1, arg2, arg3 }, d => ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3));
        }
    }
}

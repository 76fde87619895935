// Stand-in for the engine: message dispatch by name through reflection (private methods too).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<Type, Dictionary<string, List<MethodInfo>>> s_cache = new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();

        static List<MethodInfo> Find(Type type, string name)
        {
            Dictionary<string, List<MethodInfo>> byName;
            if (!s_cache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, List<MethodInfo>>();
                s_cache[type] = byName;
            }
            List<MethodInfo> methods;
            if (!byName.TryGetValue(name, out methods))
            {
                methods = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition)
                        {
                            methods.Add(m);
                        }
                    }
                    if (methods.Count > 0)
                    {
                        break;
                    }
                }
                byName[name] = methods;
            }
            return methods;
        }

        static MethodInfo Pick(List<MethodInfo> methods, object[] args)
        {
            int count = args == null ? 0 : args.Length;
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == count)
                {
                    bool ok = true;
                    for (int i = 0; i < count; i++)
                    {
                        if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i]))
                        {
                            ok = false;
                        }
                    }
                    if (ok)
                    {
                        return m;
                    }
                }
            }
            foreach (MethodInfo m in methods)
            {
                if (m.GetParameters().Length == 0)
                {
                    return m;
                }
            }
            return null;
        }

        internal static bool Has(object target, string name)
        {
            return Find(target.GetType(), name).Count > 0;
        }

        /// <summary>Calls the method and returns its result; no coroutine is started.</summary>
        internal static object Call(object target, string name, object[] args)
        {
            MethodInfo m = Pick(Find(target.GetType(), name), args);
            if (m == null)
            {
                return null;
            }
            object[] callArgs = m.GetParameters().Length == 0 ? null : args;
            try
            {
                return m.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                PlayerLoop.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Sends a message: a method that returns IEnumerator runs as a coroutine.</summary>
        internal static bool Invoke(object target, string name, object[] args)
        {
            MethodInfo m = Pick(Find(target.GetType(), name), args);
            if (m == null)
            {
                return false;
            }
            object[] callArgs = m.GetParameters().Length == 0 ? null : args;
            object result;
            try
            {
                result = m.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                PlayerLoop.LogException(e.InnerException ?? e);
                return true;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null)
            {
                mb.StartCoroutine(routine);
            }
            return true;
        }

        internal static bool SendToObject(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_destroyed)
                {
                    received |= Invoke(c, name, new[] { value });
                }
            }
            return received;
        }
    }
}

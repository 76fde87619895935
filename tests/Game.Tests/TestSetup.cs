using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts each test from an empty engine world and from the game's static state as a fresh
    /// app start has it.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Every static field of the game with the value it had before any test ran.</summary>
        static readonly List<KeyValuePair<FieldInfo, object>> s_fresh = new List<KeyValuePair<FieldInfo, object>>();

        static EngineTest()
        {
            // The game's classes, and the generic bases they close (MonoSingleton<T>.Instance).
            HashSet<Type> types = new HashSet<Type>();
            foreach (Type type in typeof(HLEventDispatch).Assembly.GetTypes())
            {
                for (Type closed = type; closed != null && !closed.ContainsGenericParameters; closed = closed.BaseType)
                {
                    types.Add(closed);
                }
            }
            foreach (Type type in types)
            {
                foreach (FieldInfo field in type.GetFields(Statics))
                {
                    if (!field.IsLiteral && field.DeclaringType.Assembly == typeof(HLEventDispatch).Assembly)
                    {
                        s_fresh.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
                    }
                }
            }
        }

        protected EngineTest()
        {
            EngineHost.Reset();
            ResetGameStatics();
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
        }

        /// <summary>
        /// Puts each static field back as it started: values are set again (arrays as copies of
        /// the first ones), collections (all start empty: event listeners, page registries...)
        /// are emptied, and objects a class keeps of itself for the whole app (the page systems)
        /// are made anew in place.
        /// </summary>
        protected static void ResetGameStatics()
        {
            foreach (KeyValuePair<FieldInfo, object> fresh in s_fresh)
            {
                object value = fresh.Value;
                if (!fresh.Key.IsInitOnly)
                {
                    fresh.Key.SetValue(null, value is Array array ? array.Clone() : value);
                }
                if (value is System.Collections.IEnumerable && !(value is Array) && !(value is string))
                {
                    value.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(value, null);
                }
                else if (value != null && value.GetType() == fresh.Key.DeclaringType)
                {
                    Renew(value);
                }
            }
        }

        /// <summary>Makes the object anew in place: every field as a fresh instance has it.</summary>
        internal static void Renew(object instance)
        {
            object created = Activator.CreateInstance(instance.GetType(), true);
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(instance, field.GetValue(created));
                }
            }
        }
    }
}

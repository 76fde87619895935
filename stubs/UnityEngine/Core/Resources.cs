// Stand-in for the engine: ScriptableObject and Resources (assets a host or test registered by path).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static void Register(ScriptableObject so)
        {
            PlayerLoop.s_scriptableObjects.Add(so);
            Messages.Invoke(so, "Awake", null);
            Messages.Invoke(so, "OnEnable", null);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.FillDefaults(so);
            Register(so);
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(className);
                if (t != null)
                {
                    return CreateInstance(t);
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (!m_destroyed)
            {
                Messages.Invoke(this, "OnDisable", null);
                Messages.Invoke(this, "OnDestroy", null);
            }
            base.DestroyNow();
            PlayerLoop.s_scriptableObjects.Remove(this);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal static void Reset()
        {
            s_assets.Clear();
        }

        internal static void Register(string path, Object asset)
        {
            s_assets[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (path != null && s_assets.TryGetValue(path, out asset) && !IsNullAsset(asset) && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return null;
        }

        static bool IsNullAsset(Object asset)
        {
            return Object.IsNull(asset);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T)))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/');
            List<Object> list = new List<Object>();
            foreach (KeyValuePair<string, Object> pair in s_assets)
            {
                bool inFolder = prefix.Length == 0 || pair.Key.Equals(prefix, StringComparison.OrdinalIgnoreCase)
                    || pair.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
                if (inFolder && !IsNullAsset(pair.Value) && systemTypeInstance.IsInstanceOfType(pair.Value))
                {
                    list.Add(pair.Value);
                }
            }
            return list.ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> list = new List<Object>(PlayerLoop.LiveObjects(type, true));
            foreach (Object o in s_assets.Values)
            {
                if (!IsNullAsset(o) && type.IsInstanceOfType(o) && !list.Contains(o))
                {
                    list.Add(o);
                }
            }
            Array typed = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                typed.SetValue(list[i], i);
            }
            return (Object[])typed;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return (T[])FindObjectsOfTypeAll(typeof(T));
        }

        /// <summary>
        /// This stub unloads nothing and leaves the asset registered, unlike Unity, which frees the
        /// asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// The operation comes back already complete and nothing is unloaded, whereas Unity runs
        /// the unload asynchronously and frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}

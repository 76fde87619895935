// Stand-in for the engine: serialized-field defaults and Instantiate's copy of objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }

    internal static class SerializedFields
    {
        /// <summary>
        /// This stub fills defaults only down to nesting depth 7, while Unity's serializer goes to
        /// a depth limit of 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>The fields the engine would serialize: public or [SerializeField], not [NonSerialized], not static or readonly.</summary>
        internal static List<FieldInfo> Of(Type type)
        {
            List<FieldInfo> list;
            if (s_fields.TryGetValue(type, out list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral)
                    {
                        continue;
                    }
                    if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
                    {
                        continue;
                    }
                    // Skipping compiler-generated fields drops auto-property backing fields marked
                    // [field: SerializeField], which Unity does serialize.
                    if (f.GetCustomAttribute(typeof(CompilerGeneratedAttribute)) != null)
                    {
                        continue;
                    }
                    list.Add(f);
                }
            }
            s_fields[type] = list;
            return list;
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && t.IsSerializable && !t.IsArray
                && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && typeof(IEnumerable).IsAssignableFrom(t))
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static void FillDefaults(object target)
        {
            Fill(target, 0);
        }

        static void Fill(object target, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in Of(target.GetType()))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (ft == typeof(string))
                    {
                        f.SetValue(target, "");
                    }
                    else if (ft.IsArray && ft.GetArrayRank() == 1)
                    {
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (IsList(ft))
                    {
                        f.SetValue(target, Activator.CreateInstance(ft));
                    }
                    else if (IsSerializableClass(ft) && !ft.IsGenericType)
                    {
                        object inner = Activator.CreateInstance(ft, true);
                        Fill(inner, depth + 1);
                        f.SetValue(target, inner);
                    }
                }
                else if (!ft.IsValueType && IsSerializableClass(value.GetType()) && !IsList(value.GetType()))
                {
                    Fill(value, depth + 1);
                }
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject;
            if (sourceGo == null && original is Component)
            {
                sourceGo = ((Component)original).gameObject;
            }
            if (sourceGo == null)
            {
                return CloneAsset(original);
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            PlayerLoop.BeginDeferred();
            try
            {
                copy = CreateTree(sourceGo, null, map);
                copy.name = sourceGo.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map)
                {
                    Component src = pair.Key as Component;
                    if (src != null && !(src is Transform))
                    {
                        CopyFields(src, pair.Value, map, 0);
                    }
                    else if (src is RectTransform)
                    {
                        CopyFields(src, pair.Value, map, 0);
                    }
                }
                if (parent != null)
                {
                    copy.transform.SetParent(parent, worldPositionStays);
                }
                if (position.HasValue)
                {
                    copy.transform.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    copy.transform.rotation = rotation.Value;
                }
            }
            finally
            {
                PlayerLoop.EndDeferred();
            }
            if (original is Component)
            {
                return (Object)map[original];
            }
            return copy;
        }

        static GameObject CreateTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            bool rect = source.transform is RectTransform;
            GameObject go = new GameObject(source.name, false, null, rect);
            go.tag = source.tag;
            go.layer = source.layer;
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform t = go.transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed)
                {
                    continue;
                }
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_gameObject = go;
                nc.name = c.name;
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)nc).m_enabled = b.m_enabled;
                }
                go.m_components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.m_children)
            {
                CreateTree(child.m_gameObject, t, map);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[original] = copy;
            CopyAllFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            ScriptableObject so = copy as ScriptableObject;
            if (so != null)
            {
                ScriptableObject.Register(so);
            }
            return copy;
        }

        static void CopyAllFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly)
                    {
                        continue;
                    }
                    bool serialized = SerializedFields.Of(src.GetType()).Contains(f);
                    // Fields outside the serialized set are copied by reference here, whereas
                    // Unity's Instantiate clones an asset through serialization, so such fields
                    // start from the type's own initial values.
                    f.SetValue(dst, serialized ? CopyValue(f.GetValue(src), map, 1) : f.GetValue(src));
                }
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields.Of(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 10)
            {
                return value;
            }
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                }
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in src)
                {
                    dst.Add(CopyValue(item, map, depth + 1));
                }
                return dst;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == typeof(Object).Assembly)
                {
                    return value;
                }
                object boxed = value;
                CopyFields(value, boxed, map, depth);
                return boxed;
            }
            if (SerializedFields.IsSerializableClass(t))
            {
                object copy = Activator.CreateInstance(t, true);
                CopyFields(value, copy, map, depth);
                return copy;
            }
            return null;
        }
    }
}

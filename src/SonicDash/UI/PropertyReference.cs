/*
 * Every member access goes through FindMember, which repeats the reflection lookup on each call:
 * it searches the component and then its GameObject, and tries a property, then a field, then a
 * method of one parameter. isValid, Get and Set therefore always follow the current target and
 * name, and nothing is cached between calls. Get reads only properties and fields. Set also
 * converts the value to the member's type before it writes the value or invokes the method.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Points at one member of a component: a property, a field, or a method taking one value
    /// (SetActive and the like, looked up on the component's GameObject too). Get reads it and Set
    /// writes it, turning the value into the member's type (any value into a string, numbers into
    /// each other).
    /// </summary>
    [Serializable]
    public class PropertyReference
    {
        [SerializeField]
        private Component m_target;
        [SerializeField]
        private string m_property;

        public PropertyReference()
        {
        }

        public PropertyReference(Component target, string property)
        {
            m_target = target;
            m_property = property;
        }

        public Component target
        {
            get { return m_target; }
        }

        public string property
        {
            get { return m_property; }
        }

        public bool isValid
        {
            // The full lookup runs here, so a name that matches nothing is invalid, while a member
            // that only matches a method still counts as valid even though Get returns null for
            // it.
            get { return m_target != null && !string.IsNullOrEmpty(m_property) && FindMember(out object owner) != null; }
        }

        public object Get()
        {
            object owner;
            MemberInfo member = FindMember(out owner);
            if (member is PropertyInfo)
            {
                return ((PropertyInfo)member).GetValue(owner, null);
            }
            if (member is FieldInfo)
            {
                return ((FieldInfo)member).GetValue(owner);
            }
            // A method match or no match at all gives null.
            return null;
        }

        public void Set(object value)
        {
            object owner;
            MemberInfo member = FindMember(out owner);
            if (member is PropertyInfo)
            {
                PropertyInfo info = (PropertyInfo)member;
                info.SetValue(owner, Convert(value, info.PropertyType), null);
            }
            else if (member is FieldInfo)
            {
                FieldInfo info = (FieldInfo)member;
                info.SetValue(owner, Convert(value, info.FieldType));
            }
            else if (member is MethodInfo)
            {
                MethodInfo info = (MethodInfo)member;
                // FindMember only accepts one-parameter methods, so the argument array always
                // holds exactly one value.
                info.Invoke(owner, new object[] { Convert(value, info.GetParameters()[0].ParameterType) });
            }
        }

        private MemberInfo FindMember(out object owner)
        {
            owner = null;
            if (m_target == null || string.IsNullOrEmpty(m_property))
            {
                return null;
            }
            // The component is searched before its GameObject, so a same-named member on the
            // component wins over the GameObject's.
            foreach (object candidate in new object[] { m_target, m_target.gameObject })
            {
                // NonPublic lets private fields and properties bind as well, and Instance alone
                // leaves static members out.
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                Type type = candidate.GetType();
                // A property is preferred over a field, and a field over a method.
                MemberInfo member = type.GetProperty(m_property, flags);
                if (member == null)
                {
                    member = type.GetField(m_property, flags);
                }
                if (member == null)
                {
                    foreach (MethodInfo method in type.GetMethods(flags))
                    {
                        if (method.Name == m_property && method.GetParameters().Length == 1)
                        {
                            member = method;
                            break;
                        }
                    }
                }
                if (member != null)
                {
                    owner = candidate;
                    return member;
                }
            }
            return null;
        }

        private static object Convert(object value, Type type)
        {
            // A null value is passed on unconverted.
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            // ChangeType rounds to even, so a float 2.5 bound to an int member becomes 2. The
            // invariant culture makes a string "1.5" parse with a dot.
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            // Any other value is left unchanged for the reflection call.
            return value;
        }
    }
}

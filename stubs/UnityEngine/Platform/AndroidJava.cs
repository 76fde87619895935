// Stand-in for the engine: AndroidJavaObject, AndroidJavaClass and AndroidJavaException (off a device there is no Java VM, so every use throws, except on a class that a stand-in plays as a device plugin).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        readonly string m_JavaStackTrace;

        public AndroidJavaException(string message, string javaStackTrace) : base(message)
        {
            m_JavaStackTrace = javaStackTrace;
        }

        public override string StackTrace
        {
            get { return m_JavaStackTrace + base.StackTrace; }
        }
    }

    /// <summary>
    /// How a stand-in plays a device plugin's Java class: it answers each call made on the class or
    /// on an object made from it ("&lt;init&gt;" when the object is made), and returns the result.
    /// </summary>
    public delegate object AndroidJavaMethod(AndroidJavaObject target, string methodName, object[] args);

    /// <summary>
    /// A Java object; there is no Java VM here, so making one throws AndroidJavaException unless a
    /// stand-in plays its class (EngineHost.RegisterJavaClass).
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, AndroidJavaMethod> s_Classes = new Dictionary<string, AndroidJavaMethod>();

        readonly AndroidJavaMethod m_Methods;

        internal static AndroidJavaException NoVM(string className)
        {
            return new AndroidJavaException("java.lang.ClassNotFoundException: " + className + " (no Java VM: not running on an Android device)", "");
        }

        internal static void RegisterClass(string className, AndroidJavaMethod methods)
        {
            s_Classes[className] = methods;
        }

        internal static void ResetStatics()
        {
            s_Classes.Clear();
        }

        public AndroidJavaObject(string className, params object[] args) : this(className)
        {
            m_Methods(this, "<init>", args);
        }

        internal AndroidJavaObject(string className)
        {
            if (className == null || !s_Classes.TryGetValue(className, out m_Methods))
            {
                throw NoVM(className);
            }
        }

        internal AndroidJavaObject()
        {
        }

        object Invoke(string methodName, object[] args)
        {
            if (m_Methods == null)
            {
                throw NoVM(methodName);
            }
            return m_Methods(this, methodName, args);
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            throw NoVM(fieldName);
        }

        public void Set<FieldType>(string fieldName, FieldType val)
        {
            throw NoVM(fieldName);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            throw NoVM(fieldName);
        }

        public void SetStatic<FieldType>(string fieldName, FieldType val)
        {
            throw NoVM(fieldName);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A Java class; there is no Java VM here, so making one throws AndroidJavaException unless a stand-in plays it.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

// Stand-in for the engine: AndroidJavaObject, AndroidJavaClass and AndroidJavaException (off a device there is no Java VM, so every use throws).
using System;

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

    /// <summary>A Java object; there is no Java VM here, so making one throws AndroidJavaException.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal static AndroidJavaException NoVM(string className)
        {
            return new AndroidJavaException("java.lang.ClassNotFoundException: " + className + " (no Java VM: not running on an Android device)", "");
        }

        public AndroidJavaObject(string className, params object[] args)
        {
            throw NoVM(className);
        }

        internal AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args)
        {
            throw NoVM(methodName);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            throw NoVM(methodName);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            throw NoVM(methodName);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            throw NoVM(methodName);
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

    /// <summary>A Java class; there is no Java VM here, so making one throws AndroidJavaException.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw NoVM(className);
        }
    }
}

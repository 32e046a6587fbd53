// Stand-in for Unity's AndroidJavaObject and AndroidJavaClass: there is no JVM here, so each Java call is printed (class, method, arguments) and gives the default value; an object-typed result is another such object.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        T Result<T>(string member, object[] args)
        {
            Console.WriteLine("AndroidJava " + m_ClassName + "." + member + (args == null ? "" : "(" + string.Join(", ", args) + ")"));
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_ClassName + "." + member) : default(T);
        }

        public void Call(string methodName, params object[] args) { Result<object>(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Result<T>(methodName, args); }
        public T GetStatic<T>(string fieldName) { return Result<T>(fieldName, null); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

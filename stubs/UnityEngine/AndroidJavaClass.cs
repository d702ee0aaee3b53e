// Stand-in for UnityEngine's AndroidJavaClass (the Unity engine is not here, nor a Java VM): static calls are
// printed to standard output as "AndroidJavaClass <class>.<method>(<args>)" and return the default value.
using System;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        readonly string m_className;

        public AndroidJavaClass(string className) { m_className = className; }

        public void CallStatic(string methodName, params object[] args) { Print(methodName, args); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            Print(methodName, args);
            return default(ReturnType);
        }

        void Print(string methodName, object[] args)
        {
            string[] parts = Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString());
            Console.WriteLine("AndroidJavaClass " + m_className + "." + methodName + "(" + string.Join(", ", parts) + ")");
        }

        public void Dispose() { }
    }
}

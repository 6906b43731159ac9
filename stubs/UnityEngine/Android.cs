// Stand-in for UnityEngine's Android bridge (Unity engine): a device without the plug-ins. Construction never throws;
// Call/CallStatic/Get/GetStatic answer defaults (blank objects for AndroidJavaObject); fields set are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        static readonly Dictionary<string, object> statics = new Dictionary<string, object>();
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        static T Default<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default;
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => Default<T>();
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => Default<T>();
        public T Get<T>(string fieldName) => fields.TryGetValue(fieldName, out var v) ? (T)v : Default<T>();
        public void Set<T>(string fieldName, T val) => fields[fieldName] = val;
        public T GetStatic<T>(string fieldName) { lock (statics) return statics.TryGetValue(className + "." + fieldName, out var v) ? (T)v : Default<T>(); }
        public void SetStatic<T>(string fieldName, T val) { lock (statics) statics[className + "." + fieldName] = val; }
        public IntPtr GetRawObject() => IntPtr.Zero;
        public IntPtr GetRawClass() => IntPtr.Zero;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }
        public virtual AndroidJavaObject Invoke(string methodName, object[] args) => null;
    }

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }
}

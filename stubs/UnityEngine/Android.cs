// Stand-in for UnityEngine's Android bridge (Unity engine) and the phone behind it. A Java class the phone does not have
// answers defaults (blank objects for AndroidJavaObject); fields set are kept. The phone has the OpenId sign-in plug-ins
// (com.boniotw.openid.*): static start(gameObjectName, ...) makes their static "instance" and answers OnReady through
// UnitySendMessage to that object; startAuth signs in the phone's user (AndroidDevice) at the provider's sign-in service
// and answers OnAuthorized "AUTH_SUCCESS"; the getters give that user's id, name and tokens. QQ and WeChat sign in through
// their apps, which the phone lacks unless AndroidDevice.InstalledApps lists them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// Stand-in only: the phone's installed apps (package names) and its user, as the sign-in services know them.
    public static class AndroidDevice
    {
        public const string QQApp = "com.tencent.mobileqq", WeChatApp = "com.tencent.mm";
        public static readonly HashSet<string> InstalledApps = new HashSet<string>();
        public static string UserId = "20001", UserName = "Device User";

        // UnityPlayer.UnitySendMessage: delivered on the main thread at the next frame, to the named object.
        public static void UnitySendMessage(string objectName, string methodName, string message) =>
            FrameLoop.Post(() => GameObject.Find(objectName)?.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver));
    }

    public class AndroidJavaObject : IDisposable
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        static readonly Dictionary<string, object> statics = new Dictionary<string, object>();
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        static T Default<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default;
        static T As<T>(object value) => value is T t ? t : Default<T>();
        public void Call(string methodName, params object[] args) => Native(methodName, args);
        public T Call<T>(string methodName, params object[] args) => As<T>(Native(methodName, args));
        public void CallStatic(string methodName, params object[] args) => NativeStatic(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => As<T>(NativeStatic(methodName, args));
        public T Get<T>(string fieldName) => fields.TryGetValue(fieldName, out var v) ? (T)v : Default<T>();
        public void Set<T>(string fieldName, T val) => fields[fieldName] = val;
        public T GetStatic<T>(string fieldName) { lock (statics) return statics.TryGetValue(className + "." + fieldName, out var v) ? (T)v : Default<T>(); }
        public void SetStatic<T>(string fieldName, T val) { lock (statics) statics[className + "." + fieldName] = val; }
        public IntPtr GetRawObject() => IntPtr.Zero;
        public IntPtr GetRawClass() => IntPtr.Zero;
        public void Dispose() { }

        private protected virtual object Native(string methodName, object[] args) => null;

        object NativeStatic(string methodName, object[] args)
        {
            if (!className.StartsWith(SignInPlugin.Package) || methodName != "start") return null;
            var plugin = new SignInPlugin(className, (string)args[0]);
            SetStatic<AndroidJavaObject>("instance", plugin);
            AndroidDevice.UnitySendMessage(plugin.Receiver, "OnReady", "");
            return null;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    // One of the phone's OpenId plug-ins, talking to its provider's sign-in service on behalf of the game object Receiver.
    sealed class SignInPlugin : AndroidJavaObject
    {
        public const string Package = "com.boniotw.openid.";
        public readonly string Receiver;
        readonly string provider;
        bool authorized;

        public SignInPlugin(string className, string receiver) : base(className)
        {
            Receiver = receiver;
            provider = className.Substring(Package.Length).Split('.')[0].Replace("login", "");
        }

        string Issued(string kind) => authorized ? $"{provider}-{kind}-{AndroidDevice.UserId}" : "";

        private protected override object Native(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "isQQAppInstalled": return AndroidDevice.InstalledApps.Contains(AndroidDevice.QQApp);
                case "isWechatAppInstalled": return AndroidDevice.InstalledApps.Contains(AndroidDevice.WeChatApp);
                case "isAuthorized": return authorized;
                case "getUserId": return authorized ? AndroidDevice.UserId : "";
                case "getUserName": return authorized ? AndroidDevice.UserName : "";
                case "getAccessToken": return Issued("access");
                case "getIdToken": return Issued("id");
                case "getAuthCode": return Issued("code");
                case "startAuth":
                    authorized = true;
                    AndroidDevice.UnitySendMessage(Receiver, "OnAuthorized", "AUTH_SUCCESS");
                    return null;
                case "logout":
                    authorized = false;
                    return null;
            }
            return null;
        }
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

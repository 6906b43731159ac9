/*
 * Android wrapper for a native QQ login class, started from a QQLoginConfig asset. Setup creates
 * the class handle and calls the static start with the game object name, appId and scope. The
 * other calls, including the QQ app installed check, use the Java object in the static "instance"
 * field, so they depend on Setup having run. It overrides the install check and the locale key,
 * which the base class leaves at true and empty, so callers can test for the QQ app and show a
 * localized message when it is missing.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace Valderix.OpenId
{
    public class QQLoginConfig : ScriptableObject
    {
        public string appId;
        public string appSecret;
        public string scope;
    }
    
    public class OpenIdQQAndroid : OpenId
    {
        private readonly QQLoginConfig _config;
        private AndroidJavaObject Instance => _nativeLoginClass.GetStatic<AndroidJavaObject>("instance");

        private AndroidJavaClass _nativeLoginClass;
        private Action<string> _onReady;
        private Action<string> _onAuthorized;

        public OpenIdQQAndroid(string gameObjectName, QQLoginConfig config) : base(gameObjectName)
        {
            _config = config;
        }

        /// <summary>
        /// Goes through Instance, so calling it before Setup throws instead of returning false.
        /// </summary>
        public override bool IsOpenIdAppInstalled()
        {
            return NativeIsQQAppInstalled();
        }

        /// <summary>
        /// A lookup key for localized text, not the text itself.
        /// </summary>
        public override string OpenIdAppNotInstalledLocaleKey()
        {
            return "Global/Login/QQNotInstalled";
        }

        public override void Setup(Action<string> onReady)
        {
            _onReady = onReady;
            _nativeLoginClass = new AndroidJavaClass("com.boniotw.openid.qqlogin.QQLogin");
            NativeStart(GameObjectName, _config.appId, _config.scope);
        }

        public override void Authenticate(Action<string> onAuthorized)
        {
            _onAuthorized = onAuthorized;
            NativeStartAuth();
        }

        public override bool IsAuthorized()
        {
            return NativeIsAuthorized();
        }

        public override string GetAccessToken()
        {
            return NativeGetAccessToken();
        }

        public override string GetUserId()
        {
            return NativeGetUserId();
        }

        /// <summary>
        /// Among the Android wrappers, only the QQ one overrides GetUserName; the others inherit
        /// the base's empty string.
        /// </summary>
        public override string GetUserName()
        {
            return NativeGetUserName();
        }

        public override void Logout()
        {
            NativeLogout();
        }
        
        public override void OnAuthorized(string result)
        {
            _onAuthorized?.Invoke(result);
        }

        public override void OnReady(string result)
        {
            _onReady?.Invoke(result);
        }

        private bool NativeIsQQAppInstalled()
        {
            return Instance.Call<bool>("isQQAppInstalled");
        }

        private void NativeStart(string gameObjectName, string appId, string scope)
        {
            _nativeLoginClass.CallStatic("start", gameObjectName, appId, scope);
        }
        
        private void NativeStartAuth()
        {
            Instance.Call("startAuth");
        }

        private bool NativeIsAuthorized()
        {
            return Instance.Call<bool>("isAuthorized");
        }

        private string NativeGetAccessToken()
        {
            return Instance.Call<string>("getAccessToken");
        }

        private string NativeGetUserId()
        {
            return Instance.Call<string>("getUserId");
        }

        private string NativeGetUserName()
        {
            return Instance.Call<string>("getUserName");
        }

        private void NativeLogout()
        {
            Instance.Call("logout");
        }
    }
}

/*
 * Wraps a native Android login plugin that is configured from an AppLoginConfig asset and driven
 * through calls on a Java class. Setup must run first: it creates the AndroidJavaClass handle and
 * calls the static start method with the game object name and the config strings. Every later call
 * reaches the Java side through the class's static "instance" field. Results come back through
 * OnReady and OnAuthorized, which forward the result string to the callbacks saved by Setup and
 * Authenticate.
 */
using System;
using UnityEngine;

namespace Valderix.OpenId
{
    /// <summary>
    /// Asset holding the strings for the native start call; NativeStart receives them in
    /// declaration order, so cliendSecret goes in as the clientSecret argument.
    /// </summary>
    public class AppLoginConfig : ScriptableObject
    {
        public string clientId;
        public string cliendSecret;
        public string redirectUri;
        public string scope;
        public string authorizationUri;
        public string tokenUri;
    }

    public class OpenIdAppAndroid : OpenId
    {
        private readonly AppLoginConfig _config;
        /// <summary>
        /// Reads the static field on every access instead of caching it, so each call uses whatever
        /// object the Java class holds at that moment; it throws if Setup has not yet assigned
        /// _nativeLoginClass.
        /// </summary>
        private AndroidJavaObject Instance => _nativeLoginClass.GetStatic<AndroidJavaObject>("instance");

        private AndroidJavaClass _nativeLoginClass;
        private Action<string> _onReady;
        private Action<string> _onAuthorized;

        public OpenIdAppAndroid(string gameObjectName, AppLoginConfig config) : base(gameObjectName)
        {
            _config = config;
        }

        public override void Setup(Action<string> onReady)
        {
            _onReady = onReady;
            _nativeLoginClass = new AndroidJavaClass("com.boniotw.openid.applogin.AppLogin");
            NativeStart(GameObjectName, _config.clientId, _config.cliendSecret, _config.redirectUri, _config.scope, _config.authorizationUri, _config.tokenUri);
        }

        public override void Authenticate(Action<string> onAuthorized)
        {
            // Only the latest callback is kept, so a second Authenticate before the first result
            // replaces the earlier handler.
            _onAuthorized = onAuthorized;
            NativeStartAuth();
        }

        public override bool IsAuthorized()
        {
            return NativeIsAuthorized();
        }

        public override string GetAuthCode()
        {
            return NativeGetAuthCode();
        }
        
        public override string GetAccessToken()
        {
            return NativeGetAccessToken();
        }

        public override string GetIdToken()
        {
            return NativeGetIdToken();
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

        private void NativeStart(string gameObjectName, string clientId, string clientSecret, string redirectUri, string scope, string authorizationUri, string tokenUri)
        {
            _nativeLoginClass.CallStatic("start", gameObjectName, clientId, clientSecret, redirectUri, scope, authorizationUri, tokenUri);
        }
        
        private void NativeStartAuth()
        {
            Instance.Call("startAuth");
        }

        private bool NativeIsAuthorized()
        {
            return Instance.Call<bool>("isAuthorized");
        }
        
        private string NativeGetAuthCode()
        {
            return Instance.Call<string>("getAuthCode");
        }

        private string NativeGetAccessToken()
        {
            return Instance.Call<string>("getAccessToken");
        }

        private string NativeGetIdToken()
        {
            return Instance.Call<string>("getIdToken");
        }

        private void NativeLogout()
        {
            Instance.Call("logout");
        }
    }
}

/*
 * Android wrapper around a native Facebook login class that needs no config asset: Setup creates
 * the class handle and calls its static start with only the game object name, and the remaining
 * calls go through the Java object in the static "instance" field. Setup has to run before any
 * other method, since _nativeLoginClass stays null until then. Results arrive via OnReady and
 * OnAuthorized, which pass the string to the most recently stored callback.
 */
using System;
using UnityEngine;

namespace Valderix.OpenId
{
    public class OpenIdFacebookAndroid : OpenId
    {
        private AndroidJavaObject Instance => _nativeLoginClass.GetStatic<AndroidJavaObject>("instance");

        private AndroidJavaClass _nativeLoginClass;
        private Action<string> _onReady;
        private Action<string> _onAuthorized;

        public OpenIdFacebookAndroid(string gameObjectName) : base(gameObjectName)
        {
        }

        public override void Setup(Action<string> onReady)
        {
            _onReady = onReady;
            _nativeLoginClass = new AndroidJavaClass("com.boniotw.openid.facebooklogin.FacebookLogin");
            NativeStart(GameObjectName);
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

        /// <summary>
        /// Overrides the base, which returns an empty string; the id comes from the native
        /// getUserId call.
        /// </summary>
        public override string GetUserId()
        {
            return NativeGetUserId();
        }

        public override void Logout()
        {
            NativeLogout();
        }

        public override void OnAuthorized(string result)
        {
            _onAuthorized?.Invoke(result);
        }

        /// <summary>
        /// Does nothing if Setup has not stored a callback yet.
        /// </summary>
        public override void OnReady(string result)
        {
            _onReady?.Invoke(result);
        }

        private void NativeStart(string gameObjectName)
        {
            _nativeLoginClass.CallStatic("start", gameObjectName);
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

        private void NativeLogout()
        {
            Instance.Call("logout");
        }
    }
}

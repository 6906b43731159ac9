/*
 * Android wrapper for a native WeChat login class, configured from a WechatLoginConfig asset.
 * Setup creates the class handle and calls the static start with the game object name, appId,
 * appSecret and scope, in that order. Every later call, including the WeChat app installed check,
 * is made on the Java object in the static "instance" field. OnReady and OnAuthorized hand the
 * native result string to the callbacks stored by Setup and Authenticate, and drop it silently
 * when none is stored.
 */
using System;
using UnityEngine;

namespace Valderix.OpenId
{
    public class WechatLoginConfig : ScriptableObject
    {
        public string appId;
        public string appSecret;
        public string scope;
        public string universalLink;
    }

    public class OpenIdWechatAndroid : OpenId
    {
        private readonly WechatLoginConfig _config;
        private AndroidJavaObject Instance => _nativeLoginClass.GetStatic<AndroidJavaObject>("instance");
        private AndroidJavaClass _nativeLoginClass;
        private Action<string> _onReady;
        private Action<string> _onAuthorized;
        
        public OpenIdWechatAndroid(string gameObjectName, WechatLoginConfig config) : base(gameObjectName)
        {
            _config = config;
        }
        
        /// <summary>
        /// Unlike the base default of true, this asks the native side, so it needs Setup first;
        /// pair it with OpenIdAppNotInstalledLocaleKey to report a missing WeChat app.
        /// </summary>
        public override bool IsOpenIdAppInstalled()
        {
            return NativeIsWeChatAppInstalled();
        }

        public override string OpenIdAppNotInstalledLocaleKey()
        {
            return "Global/Login/WeChatNotInstalled";
        }
        
        /// <summary>
        /// Creates a new class handle on every call and replaces the ready callback, so calling
        /// Setup again calls the native start again with the current config.
        /// </summary>
        public override void Setup(Action<string> onReady)
        {
            _onReady = onReady;
            _nativeLoginClass = new AndroidJavaClass("com.boniotw.openid.wechatlogin.WechatLogin");
            NativeStart(GameObjectName, _config.appId, _config.appSecret, _config.scope);
        }

        public override void Authenticate(Action<string> onAuthorized)
        {
            _onAuthorized = onAuthorized;
            NativeStartAuth();
        }

        public override bool IsAuthorized()
        {
            return  NativeIsAuthorized();
        }

        public override string GetAccessToken()
        {
            return NativeGetAccessToken();
        }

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

        public override void OnReady(string result)
        {
            _onReady?.Invoke(result);
        }

        private bool NativeIsWeChatAppInstalled()
        {
            // The Java method name spells Wechat with a lower-case c, unlike this method's name;
            // the string must match the Java side exactly.
            return Instance.Call<bool>("isWechatAppInstalled");
        }
        
        private void NativeStart(string gameObjectName, string appId, string appSecret, string scope)
        {
            _nativeLoginClass.CallStatic("start", gameObjectName, appId, appSecret, scope);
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

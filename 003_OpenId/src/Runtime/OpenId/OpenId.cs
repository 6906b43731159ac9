/*
 * Base class for the platform login wrappers, holding the game object name they pass to native
 * code and one virtual method for each login operation. Its defaults do nothing or return neutral
 * values (true, false or an empty string), so a wrapper only overrides what its platform supports.
 * Setup and Authenticate here never call their callbacks.
 */
using System;

namespace Valderix.OpenId
{
    public class OpenId
    {
        // define const variable
        public const string AuthStatusSuccess = "AUTH_SUCCESS";
        public const string AuthStatusCanceled = "AUTH_CANCELED";
        public const string AuthStatusInvalid = "AUTH_INVALID";
        
        /// <summary>
        /// Set once by the constructor; subclasses pass it to the native start call.
        /// </summary>
        protected readonly string GameObjectName;
        
        public OpenId(string gameObjectName)
        {
            GameObjectName = gameObjectName;
        }
        
        public virtual bool IsOpenIdAppInstalled()
        {
            return true;
        }

        public virtual string OpenIdAppNotInstalledLocaleKey()
        {
            return string.Empty;
        }

        public virtual void Setup(Action<string> onReady)
        {
            
        }

        public virtual void Authenticate(Action<string> onAuthenticated)
        {
            
        }

        public virtual void Logout()
        {
        }

        public virtual bool IsAuthorized()
        {
            return false;
        }

        public virtual string GetAuthCode()
        {
            return string.Empty;
        }

        public virtual string GetAccessToken()
        {
            return string.Empty;
        }

        public virtual string GetIdToken()
        {
            return string.Empty;
        }

        /// <summary>
        /// None of the Android wrappers override this, so it returns an empty string for each of
        /// them.
        /// </summary>
        public virtual string GetClientSecret()
        {
            return string.Empty;
        }

        public virtual string GetUserId()
        {
            return string.Empty;
        }

        public virtual string GetUserName()
        {
            return string.Empty;
        }
        
        public virtual void OnAuthorized(string result)
        {
        }

        public virtual void OnReady(string result)
        {
        }
    }
}

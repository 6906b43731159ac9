// Stand-in for Google's sign-in plug-in (outside code: Google's sign-in SDK behind an OpenId of Valderix.OpenId; the tree
// holds no Google plug-in). Being an OpenId it is built with the game (PaGamO.csproj), not in Stubs.csproj. As the phone's
// other sign-in plug-ins do (UnityEngine/Android.cs), it signs in the phone's user (AndroidDevice) and answers through
// UnitySendMessage to the game object named: OnReady, then OnAuthorized "AUTH_SUCCESS"; the id token names that user.
using System;
using UnityEngine;

namespace Valderix.OpenId
{
    public class OpenIdGoogle : OpenId
    {
        private Action<string> _onReady;
        private Action<string> _onAuthorized;
        private bool _authorized;

        public OpenIdGoogle(string gameObjectName) : base(gameObjectName)
        {
        }

        public override void Setup(Action<string> onReady)
        {
            _onReady = onReady;
            AndroidDevice.UnitySendMessage(GameObjectName, "OnReady", "");
        }

        public override void Authenticate(Action<string> onAuthorized)
        {
            _onAuthorized = onAuthorized;
            _authorized = true;
            AndroidDevice.UnitySendMessage(GameObjectName, "OnAuthorized", AuthStatusSuccess);
        }

        public override bool IsAuthorized() => _authorized;

        public override string GetUserId() => _authorized ? AndroidDevice.UserId : "";

        public override string GetIdToken() => _authorized ? "google-id-" + AndroidDevice.UserId : "";

        public override void Logout() => _authorized = false;

        public override void OnReady(string result) => _onReady?.Invoke(result);

        public override void OnAuthorized(string result) => _onAuthorized?.Invoke(result);
    }
}

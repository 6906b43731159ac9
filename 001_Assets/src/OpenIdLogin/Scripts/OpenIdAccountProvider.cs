using System;
using UniRx.Async;
using Valderix.OpenId;

/// <summary>
/// Sign in through a plug-in of Valderix.OpenId: it answers through UnitySendMessage to AccountProviderManager's object
/// (OnReady, OnAuthorized), then the server signs in with the tokens the plug-in got.
/// </summary>
public class OpenIdAccountProvider : AccountProvider
{
    private const float AnswerTimeout = 10f;

    private readonly Func<OpenId, ValderixRequest> _createRequest;
    private bool _isReady;

    public OpenIdAccountProvider(string name, OpenId openId, Func<OpenId, ValderixRequest> createRequest) : base(name)
    {
        OpenId = openId;
        _createRequest = createRequest;
    }

    /// <summary>The plug-in; null when this build has none for the provider.</summary>
    public OpenId OpenId { get; }

    public override async UniTask<ValderixRequest> CreateSignInRequest()
    {
        if (OpenId == null)
        {
            throw new NotSupportedException($"{Name} sign-in is not available on this device");
        }

        // Setup starts on each call until it has answered once. The source is made before the
        // install check so that check can cancel it.
        var ready = _isReady ? null : Start(OpenId.Setup);
        if (!OpenId.IsOpenIdAppInstalled())
        {
            // Canceled so an answer that still arrives from Setup is dropped.
            ready?.TrySetCanceled();
            throw new Exception(I2.Loc.ScriptLocalization.Get(OpenId.OpenIdAppNotInstalledLocaleKey()));
        }

        if (ready != null)
        {
            await WaitForAnswer(ready);
            // Set only after Setup answers in time; after a timeout the next call starts Setup
            // again.
            _isReady = true;
        }

        if (!OpenId.IsAuthorized())
        {
            // Unlike Setup, this answer has no timeout.
            var status = await Start(OpenId.Authenticate).Task;
            if (status != OpenId.AuthStatusSuccess)
            {
                throw new Exception($"{Name}: {status}");
            }
        }

        // Falls back to the provider name when the plug-in gives no user id.
        UserId = string.IsNullOrEmpty(OpenId.GetUserId()) ? Name : OpenId.GetUserId();
        return _createRequest(OpenId);
    }

    public override void SignOut()
    {
        if (_isReady)
        {
            OpenId.Logout();
        }
    }

    private static UniTaskCompletionSource<string> Start(Action<Action<string>> start)
    {
        var answer = new UniTaskCompletionSource<string>();
        start(result => answer.TrySetResult(result));
        return answer;
    }

    // A device without the plug-in never answers: give up after a while.
    private async UniTask<string> WaitForAnswer(UniTaskCompletionSource<string> answer)
    {
        GiveUpLater(answer);
        return await answer.Task;
    }

    private async void GiveUpLater(UniTaskCompletionSource<string> answer)
    {
        await UniTask.Delay(TimeSpan.FromSeconds(AnswerTimeout));
        // Has no effect when the answer came first.
        answer.TrySetException(new TimeoutException($"{Name} sign-in did not answer"));
    }
}

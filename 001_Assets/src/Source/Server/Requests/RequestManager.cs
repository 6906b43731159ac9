/*
 * Sends every request through DoQueryAsync. Each request is registered in a map keyed by
 * RequestId, subject to a cap. Listeners get a send event before the query and a receive event
 * after it, and the entry is removed from the map on success and on failure. An auth failure shows
 * a tip whose callback is sign-out. Network-type errors are retried through
 * NetworkUtil.CheckNetworkQuery by calling DoQueryAsync again, while all other errors are
 * rethrown. The Get, Put and Delete wrappers force their verb; the default Post defers to the
 * request's own method.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Valderix.Exceptions;
using BestHTTP;
using Server.Status;
using UniRx.Async;
using UnityEngine.Events;

public class RequestManager : Singleton<RequestManager>
{
    /// <summary>
    /// TryPendingRequest rejects only when the count is greater than this value. A request is still
    /// added while 30 are pending, so up to 31 can be tracked at once.
    /// </summary>
    private const int MaxRequestNum = 30;

    public event OnSendRequest SendRequestEvent;
    public event OnReceiveResponse ReceiveResponseEvent;

    public async UniTask<ServerResponse> DoGetQueryAsync(ValderixRequest request)
    {
        return await DoQueryAsync(request, HTTPMethods.Get);
    }

    public async UniTask<ServerResponse> DoPutQueryAsync(ValderixRequest request)
    {
        return await DoQueryAsync(request, HTTPMethods.Put);
    }

    public async UniTask<ServerResponse> DoDeleteQueryAsync(ValderixRequest request)
    {
        return await DoQueryAsync(request, HTTPMethods.Delete);
    }

    /// <summary>
    /// RequestManager is the best place to handle user refused response, HandleUserAuthFailed().
    /// No need to add try catch in server model.
    /// </summary>
    public async UniTask<ServerResponse> DoQueryAsync(ValderixRequest request, HTTPMethods verb = HTTPMethods.Post)
    {
        if (!TryPendingRequest(request))
        {
            throw new RequestOverloadedException();
        }

        // Post acts as "use the request's own method". For example, UpdateUserInfo's Patch is kept
        // when the caller uses the default verb.
        var httpVerb = verb == HTTPMethods.Post ? request.RequestMethod : verb;

        try
        {
            OnSendRequestEvent(request);
            var response = await request.DoQuery(httpVerb);
            OnReceiveResponseEvent(request, response);
            RemoveRequest(request);

            return response;
        }
        catch (Exception ex)
        {
            // The request is removed before any retry, because the retry adds the same RequestId
            // again and Dictionary.Add throws on a duplicate key.
            RemoveRequest(request);

            if (ex is UserAuthFailedException)
            {
                HandleUserAuthFailed();
            }

            // rethrow every error that is not a network error
            if (!(ex is NoNetworkException || ex is SocketException || ex is RequestFailedException ||
                ex is MaxRetryReachedException))
            {
                // Http Request Error still need to call OnReceiveResponseEvent
                if (ex is ResponseHasErrorException exception)
                {
                    // Server-reported errors still reach receive listeners with their parsed
                    // response before the exception goes up to the caller.
                    OnReceiveResponseEvent(request, exception.ServerResponse);
                }

                throw;
            }

            // retry when network error
            return await Singleton<NetworkUtil>.Instance.CheckNetworkQuery(() =>
            {
                // The already-resolved verb is passed on. Each retry goes through the cap check
                // again, so it can also throw RequestOverloadedException.
                return DoQueryAsync(request, httpVerb);
            });
        }
    }

    /// <summary>
    /// Try to add this request to the requestMap. This method return false when the request is exceeded the MaxRequestNum
    /// </summary>
    private bool TryPendingRequest(ValderixRequest request)
    {
        if (_requestMap.Count > MaxRequestNum)
        {
            return false;
        }
        // Add throws if a request with the same RequestId is already pending, for example when the
        // same request object is sent twice at the same time.
        _requestMap.Add(request.RequestId, request);
        return true;
    }

    private void RemoveRequest(ValderixRequest request)
    {
        _requestMap.Remove(request.RequestId);
    }

    private static void HandleUserAuthFailed()
    {
        // Shows a localized tip and hands it AccountProviderManager's SignOut as the callback.
        Singleton<ModalFactory>.Instance.ShowTip(I2.Loc.ScriptLocalization.Get("Request/UserAuthFailed"), Singleton<AccountProviderManager>.Instance.SignOut);
    }

    private readonly Dictionary<int, ValderixRequest> _requestMap = new Dictionary<int, ValderixRequest>();

    #region Event

    public delegate void OnSendRequest(ValderixRequest request);
    public delegate void OnReceiveResponse(ValderixRequest request, ServerResponse response);

    private void OnSendRequestEvent(ValderixRequest request)
    {
        SendRequestEvent?.Invoke(request);
    }

    private void OnReceiveResponseEvent(ValderixRequest request, ServerResponse response)
    {
        ReceiveResponseEvent?.Invoke(request, response);
    }
    #endregion

}

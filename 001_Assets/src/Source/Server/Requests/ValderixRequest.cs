/*
 * Wraps one server call. The constructor fixes the url, body data, token use, timeout, retry count
 * and gzip. DoQuery sends the request with the verb it is given and resends it while no answer
 * arrives. CreateHttpRequest turns the data into a JSON body or a query string and adds the
 * headers. ReadResponse maps the answer to a ServerResponse or to one of several exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using BestHTTP;
using MiniJSON;
using UniRx.Async;
using Valderix.Exceptions;

/// <summary>
/// One call to the game's server, sent through BestHTTP by RequestManager.
/// POST/PUT/PATCH send the post data as a JSON body, GET/DELETE as the query string.
/// </summary>
public class ValderixRequest
{
    private const int StatusUnauthorized = 401;
    private const float RetryDelay = 1f;
    private const string ErrorCodeUserAuthFailed = "USER_AUTH_FAILED";
    private const string ErrorCodeVersionNotCorrect = "VERSION_NOT_CORRECT";
    private const string ErrorCodeForceUpgrade = "FORCE_UPGRADE";

    /// <summary>
    /// Shared by all requests; Interlocked.Increment gives each a distinct, rising id, even across
    /// threads.
    /// </summary>
    private static int _lastRequestId;

    private readonly Dictionary<string, object> _postData;
    private readonly bool _needToken;
    private readonly float _timeout;
    private readonly int _maxRetry;
    private readonly bool _isGzipType;

    public ValderixRequest(string url, Dictionary<string, object> postData = null, bool needToken = true, float timeout = 20f,
        int maxRetry = 4, HTTPMethods httpMethod = HTTPMethods.Post, bool isGzipType = false)
    {
        RequestId = Interlocked.Increment(ref _lastRequestId);
        RequestUrl = url;
        RequestMethod = httpMethod;
        _postData = postData;
        _needToken = needToken;
        _timeout = timeout;
        _maxRetry = maxRetry;
        _isGzipType = isGzipType;
    }

    public int RequestId { get; }

    public string RequestUrl { get; }

    public HTTPMethods RequestMethod { get; }

    /// <summary>
    /// Sends the request with the given verb, retrying a failed connection up to maxRetry times.
    /// Throws UserAuthFailedException, VersionNotCorrectException, ForceUpgradeException or ResponseHasErrorException
    /// when the server answers so, MaxRetryReachedException when it cannot be reached.
    /// </summary>
    public async UniTask<ServerResponse> DoQuery(HTTPMethods verb)
    {
        // Unbounded loop: it ends only by returning or by throwing once attempt reaches _maxRetry.
        // So maxRetry 4 means up to 5 sends, one second apart.
        for (var attempt = 0; ; attempt++)
        {
            var completion = new UniTaskCompletionSource<HTTPRequest>();
            // The BestHTTP callback completes the task source, which turns the callback into
            // something that can be awaited.
            var httpRequest = CreateHttpRequest(verb, (req, resp) => completion.TrySetResult(req));
            httpRequest.Send();
            var result = await completion.Task;

            // Finished means an HTTP answer arrived, whatever its status; errors in it go to
            // ReadResponse and are not retried.
            if (result.State == HTTPRequestStates.Finished)
            {
                return ReadResponse(result.Response);
            }

            if (attempt >= _maxRetry)
            {
                throw new MaxRetryReachedException($"{verb} {RequestUrl}: {result.State}", result.Exception);
            }

            await UniTask.Delay(TimeSpan.FromSeconds(RetryDelay));
        }
    }

    private HTTPRequest CreateHttpRequest(HTTPMethods verb, OnRequestFinishedDelegate callback)
    {
        var hasBody = verb == HTTPMethods.Post || verb == HTTPMethods.Put || verb == HTTPMethods.Patch;
        var url = RequestUrl;
        if (!hasBody && _postData != null && _postData.Count > 0)
        {
            // String values go as they are and other values as JSON, both escaped. For example,
            // {page: 2, q: "a b"} gives page=2&q=a%20b.
            var query = string.Join("&", _postData.Select(p => p.Key + "=" + Uri.EscapeDataString(
                p.Value is string text ? text : Json.Serialize(p.Value))));
            // Joins with & when the url already holds a query.
            url += (url.Contains("?") ? "&" : "?") + query;
        }

        var httpRequest = new HTTPRequest(new Uri(url), verb, callback)
        {
            Timeout = TimeSpan.FromSeconds(_timeout)
        };
        if (hasBody)
        {
            httpRequest.SetHeader("Content-Type", "application/json");
            // A body verb always sends a JSON object, {} when there is no data.
            httpRequest.RawData = Encoding.UTF8.GetBytes(Json.Serialize(_postData ?? new Dictionary<string, object>()));
        }

        // With needToken false, or with no token yet, the request goes without an Authorization
        // header.
        var token = _needToken ? Singleton<AccountProviderManager>.Instance.Token : null;
        if (!string.IsNullOrEmpty(token))
        {
            httpRequest.SetHeader("Authorization", "Bearer " + token);
        }

        if (_isGzipType)
        {
            httpRequest.SetHeader("Accept-Encoding", "gzip");
        }

        return httpRequest;
    }

    private ServerResponse ReadResponse(HTTPResponse httpResponse)
    {
        var response = new ServerResponse(httpResponse.StatusCode, this, httpResponse.DataAsText ?? string.Empty);
        // Checked before HasError, so a 401 throws even when the body reports no error.
        if (httpResponse.StatusCode == StatusUnauthorized || response.ErrorCode == ErrorCodeUserAuthFailed)
        {
            throw new UserAuthFailedException(response.ErrorMessage);
        }

        if (!response.HasError)
        {
            return response;
        }

        switch (response.ErrorCode)
        {
            case ErrorCodeVersionNotCorrect:
                throw new VersionNotCorrectException(response.ErrorMessage);
            case ErrorCodeForceUpgrade:
                throw new ForceUpgradeException(response.ErrorMessage);
            default:
                // Any other error code carries the whole response and its params for the caller.
                throw new ResponseHasErrorException(response.ErrorMessage, response.ErrorCode, response, response.ErrorParams);
        }
    }
}

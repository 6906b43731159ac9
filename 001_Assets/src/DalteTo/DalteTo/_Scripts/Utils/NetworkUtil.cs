/*
 * Guards network use: a check passes when Unity reports carrier or LAN reachability and a ping to
 * AppInfo's address answers within about seven seconds. Queued actions run after a passing check,
 * and queries run behind one. On failure an error modal appears whose callback waits a second and
 * checks again. Two self-rescheduling loops run in the background: CheckNetworkAbility rechecks
 * every 30 seconds and reloads the map scene after a recorded error, and the IP loop re-verifies
 * access every 30 minutes.
 */
using System;
using System.Collections.Generic;
using Valderix.AnalyticsEvents;
using Valderix.Exceptions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;
using UniRx.Async;

public class NetworkUtil : Singleton<NetworkUtil>
{
    /// <summary>
    /// Carries a check's outcome as data so CheckNetworkQuery can branch to the retry dialog
    /// without catching.
    /// </summary>
    private class NetworkCheckResult
    {
        public const int CheckResultFailed = 0;
        public const int CheckResultSuccess = 1;

        public int Result { get; set; }
        public string ErrorMessage { get; set; }
    }

    public delegate UniTask<ServerResponse> DoQuery();

    public delegate void OnNetworkCheckFailed();

    public delegate void OnlineAction();

    /// <summary>
    /// DoPing waits PingWaitTime per tick and gives up once the count exceeds PingFailTicks, which
    /// is after seven waits, about 7 s.
    /// </summary>
    private const int PingFailTicks = 6;
    private const float PingWaitTime = 1.0f;
    private const float CheckPeriod = 30.0f;
    private const float CheckIpPeriod = 30.0f * 60;
    private const float RetryDelayTime = 1.0f;
    /// <summary>
    /// CheckValidUserIpAuth reads an exception with this message as a rejected IP rather than an
    /// error.
    /// </summary>
    private const string MsgIpInvalid = "INVALID";

    private bool _isCheckIpPeriodically;
    private bool _isIpv4Valid;
    private bool _isIpv6Valid;
    private bool _isNetworkError;

    private readonly List<OnlineAction> _onlineActions = new List<OnlineAction>();

    private event OnNetworkCheckFailed OnNetworkCheckFailedListeners;

    public void AddOnNetworkCheckFailedListener(OnNetworkCheckFailed onNetworkCheckFailedCallback)
    {
        OnNetworkCheckFailedListeners += onNetworkCheckFailedCallback;
    }

    public void RemoveOnNetworkCheckFailedListener(OnNetworkCheckFailed onNetworkCheckFailedCallback)
    {
        OnNetworkCheckFailedListeners -= onNetworkCheckFailedCallback;
    }

    public void StartCheckValidIpPeriodically(bool checkPeriodically)
    {
        _isCheckIpPeriodically = checkPeriodically;
        if (!_isCheckIpPeriodically) return;
        DoCheckIpLimitPeriodically();
    }

    /// <summary>
    /// True only when the last IPv4 ping failed and the IPv6 flag is set.
    /// </summary>
    public bool IsIpv6()
    {
        return !_isIpv4Valid && _isIpv6Valid;
    }

    public async void CheckNetworkBeforeAction(OnlineAction onCheckSuccess = null)
    {
        // The action is queued before the check, so a failure keeps it. The modal's callback later
        // reruns this method and runs it.
        if (onCheckSuccess != null)
            _onlineActions.Add(onCheckSuccess);

        try
        {
            await CheckNetworkAvailable();
            ExecuteAllOnlineAction();
        }
        catch (Exception ex)
        {
            OnNetworkCheckFailedHandler(ex);
        }
    }

    public async UniTask<ServerResponse> CheckNetworkQuery(DoQuery doQuery)
    {
        // On failure, waits for the modal's callback and repeats this whole method, possibly many
        // times.
        var checkResult = await CheckNetworkStatus();
        if (checkResult.Result != NetworkCheckResult.CheckResultSuccess)
            return await OnNetworkCheckQueryFailed(checkResult.ErrorMessage, doQuery);

        try
        {
            // Query errors are logged and rethrown unchanged.
            Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get("NetworkUtil/Reconnect"),
                TextAlignmentOptions.Center);
            return await doQuery();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns true on success and false when the request fails with message INVALID; other errors
    /// propagate.
    /// </summary>
    public async UniTask<bool> CheckValidUserIpAuth()
    {
        try
        {
            await Singleton<RequestManager>.Instance.DoQueryAsync(APIBase.ValidUserIpAuth(), BestHTTP.HTTPMethods.Post);
            return true;
        }
        catch (Exception ex)
        {
            if (ex.Message == MsgIpInvalid)
                return false;
            throw;
        }
    }

    /// <summary>
    /// With the queue empty, the callback marks the error and restarts CheckNetworkAbility, which
    /// reloads the scene once a later check passes. Otherwise it reruns CheckNetworkBeforeAction to
    /// run the queue.
    /// </summary>
    private void OnNetworkCheckFailedHandler(Exception err)
    {
        OnNetworkCheckFailedListeners?.Invoke();
        Singleton<AnalyticsManager>.Instance.Log(AppEvents.AppConnectNoNetwork());
        Singleton<ModalFactory>.Instance.ShowError(err.Message, async () =>
        {
            await UniTask.Delay(TimeSpan.FromSeconds(RetryDelayTime));
            if (_onlineActions.Count == 0)
            {
                _isNetworkError = true;
                CheckNetworkAbility();
                return;
            }

            CheckNetworkBeforeAction();
        }, TextAlignmentOptions.Center);
    }

    private void ExecuteAllOnlineAction()
    {
        if (_onlineActions.Count <= 0) return;
        // Reversing runs the most recently queued action first. Executed actions are removed only
        // after the loop, because removing them inside foreach would throw.
        _onlineActions.Reverse();
        var actions = new List<OnlineAction>();
        foreach (var onlineAction in _onlineActions)
        {
            onlineAction();
            actions.Add(onlineAction);
        }

        foreach (var action in actions)
        {
            _onlineActions.Remove(action);
        }
    }


    private async UniTask CheckNetworkAvailable()
    {
        var reachableFlag = Application.internetReachability;
        // Carrier or LAN reachability still needs a passing ping, while no reachability throws at
        // once.
        switch (reachableFlag)
        {
            case NetworkReachability.ReachableViaCarrierDataNetwork:
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                await DoCheck();
                break;
            case NetworkReachability.NotReachable:
                throw new NoNetworkException(ScriptLocalization.Get("NetworkUtil/InternetNotReachable"));
        }
    }

    /// <summary>
    /// Turns the modal's callback into an awaitable. The task completes only when that callback
    /// runs, carrying the retried query's result or its exception.
    /// </summary>
    private UniTask<ServerResponse> OnNetworkCheckQueryFailed(string message, DoQuery doQuery)
    {
        var onCompletionSource = new UniTaskCompletionSource<ServerResponse>();

        OnNetworkCheckFailedListeners?.Invoke();
        Singleton<ModalFactory>.Instance.ShowError(message, async () =>
        {
            await UniTask.Delay(TimeSpan.FromSeconds(RetryDelayTime));
            try
            {
                onCompletionSource.TrySetResult(await CheckNetworkQuery(doQuery));
            }
            catch (Exception e)
            {
                onCompletionSource.TrySetException(e);
            }
        }, TextAlignmentOptions.Center);

        return onCompletionSource.Task;
    }

    private async UniTask<NetworkCheckResult> CheckNetworkStatus()
    {
        var checkResult = new NetworkCheckResult();
        try
        {
            await CheckNetworkAvailable();
            checkResult.Result = NetworkCheckResult.CheckResultSuccess;
        }
        catch (Exception e)
        {
            checkResult.Result = NetworkCheckResult.CheckResultFailed;
            checkResult.ErrorMessage = e.Message;
        }

        return checkResult;
    }

    /// <summary>
    /// After a passing check it waits CheckPeriod, then either reloads the scene once to clear a
    /// recorded error or schedules itself again. A failing check hands over to the failure modal,
    /// and the loop stops until its callback.
    /// </summary>
    private async void CheckNetworkAbility()
    {
        try
        {
            await CheckNetworkAvailable();
            await UniTask.Delay(TimeSpan.FromSeconds(CheckPeriod));

            if (_isIpv4Valid || _isIpv6Valid)
            {
                if (_isNetworkError)
                {
                    _isNetworkError = false;
                    Singleton<MapSceneManager>.Instance.ReloadScene();
                    return;
                }

                CheckNetworkAbility();
                return;
            }

            CheckNetworkAbility();
        }
        catch (Exception ex)
        {
            OnNetworkCheckFailedHandler(ex);
        }
    }

    /// <summary>
    /// Valid access reschedules the check after CheckIpPeriod. Rejected access shows a tip carrying
    /// ForceToCourseLobby as its callback and ends the loop.
    /// </summary>
    private async void DoCheckIpLimitPeriodically()
    {
        try
        {
            if (await CheckValidUserIpAuth())
            {
                await UniTask.Delay(TimeSpan.FromSeconds(CheckIpPeriod));
                DoCheckIpLimitPeriodically();
                return;
            }

            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("NetworkUtil/NotValidIP"),
                Singleton<CourseManager>.Instance.ForceToCourseLobby, null, TextAlignmentOptions.TopLeft);
        }
        catch (Exception ex)
        {
            OnNetworkCheckFailedHandler(ex);
        }
    }

    private async UniTask DoCheck()
    {
        var isIpv4Valid = await DoPing(new Ping(AppInfo.GetPingIp()));
        // Stored so later reads in IsIpv6 and CheckNetworkAbility see the latest ping.
        _isIpv4Valid = isIpv4Valid;
        if (!isIpv4Valid)
            throw new NoNetworkException(ScriptLocalization.Get("NetworkUtil/Timeout"));
    }

    private static async UniTask<bool> DoPing(Ping ping)
    {
        var pingFailTick = 0;
        while (!ping.isDone)
        {
            if (pingFailTick > PingFailTicks)
                return false;
            await UniTask.Delay(TimeSpan.FromSeconds(PingWaitTime));
            pingFailTick++;
        }

        // A negative ping time counts as a failure.
        return ping.isDone && ping.time >= 0;
    }
}

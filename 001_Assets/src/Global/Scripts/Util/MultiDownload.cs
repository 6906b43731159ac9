/*
 * Downloads one URL into a file and exposes progress, done and error flags, which
 * DownloadTaskManager averages for its progress. Each attempt has its own timeout, and by default
 * failed attempts are retried without limit.
 */
using System;
using System.IO;
using DG.Tweening;
using I2.Loc;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Networking;
using ObservableWebRequest = UniRx.WebRequest.ObservableWebRequest;
using TMPro;

public class DownloadTask
{
    /// <summary>
    /// Passing this as retryCount selects Retry() with no limit; any other value goes to
    /// Retry(count).
    /// </summary>
    private const int RetryInfinite = -1;
    private const int DefaultTimeout = 60;

    private readonly string _url;
    private readonly string _fileLocation;
    private readonly int _retryCount;
    private readonly int _timeout;

    public bool IsDone { get; private set; }
    public bool IsError { get; private set; }
    public float CurrentProgress { get; private set; }

    public DownloadTask(string url, string location, int retryCount = RetryInfinite,
        int timeout = DefaultTimeout)
    {
        _url = url;
        _fileLocation = location;
        _retryCount = retryCount;
        _timeout = timeout;
    }

    public async UniTask Download()
    {
        ScheduledNotifier<float> notifier;
        IObservable<byte[]> request;

        IsDone = false;
        try
        {
            notifier = new ScheduledNotifier<float>();
            notifier.Subscribe(p => { CurrentProgress = p; });
            // Timeout sits before Retry, so every resubscription gets a fresh window of _timeout
            // seconds.
            request = ObservableWebRequest.GetAndGetBytes(_url, null, notifier).Timeout(TimeSpan.FromSeconds(_timeout));
            request = _retryCount == RetryInfinite ? request.Retry() : request.Retry(_retryCount);
            var binary = await request;
            // IsDone is set before the write. If writing throws, the catch sets IsError to true
            // and rethrows.
            SetDownloadResult(false);
            File.WriteAllBytes(_fileLocation, binary);
        }
        catch
        {
            SetDownloadResult(true);
            throw;
        }
    }
    
    private void SetDownloadResult(bool isError)
    {
        IsError = isError;
        IsDone = true;
    }
}

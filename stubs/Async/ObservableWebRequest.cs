// Stand-in for UniRx's ObservableWebRequest add-on (UniRx.WebRequest): a real download with System.Net.Http.
// Each subscription downloads anew (so Retry works); progress, value and end are posted to the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx.WebRequest
{
    public static class ObservableWebRequest
    {
        static readonly HttpClient Client = new HttpClient();

        public static IObservable<byte[]> GetAndGetBytes(string url, IDictionary<string, string> requestHeaders = null, IProgress<float> progress = null) =>
            new AnonymousObservable<byte[]>(observer =>
            {
                var cancel = new CancellationTokenSource();
                Download(url, requestHeaders, progress, cancel.Token).ContinueWith(t => FrameLoop.Post(() =>
                {
                    if (cancel.IsCancellationRequested) return;
                    if (t.IsFaulted) observer.OnError(t.Exception.InnerException);
                    else
                    {
                        observer.OnNext(t.Result);
                        observer.OnCompleted();
                    }
                }), TaskScheduler.Default);
                return new Subscription(cancel.Cancel);
            });

        static async Task<byte[]> Download(string url, IDictionary<string, string> headers, IProgress<float> progress, CancellationToken cancel)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (headers != null)
                foreach (var header in headers) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            using var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var length = response.Content.Headers.ContentLength ?? 0;
            using var stream = await response.Content.ReadAsStreamAsync(cancel).ConfigureAwait(false);
            var data = new MemoryStream();
            var buffer = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel).ConfigureAwait(false)) > 0)
            {
                data.Write(buffer, 0, read);
                if (progress != null && length > 0)
                {
                    var value = (float)data.Length / length;
                    FrameLoop.Post(() => progress.Report(value));
                }
            }
            if (progress != null) FrameLoop.Post(() => progress.Report(1f));
            return data.ToArray();
        }
    }
}

// Stand-in for UnityEngine.Networking (Unity engine): UnityWebRequest really downloads through System.Net.Http (file:// reads the local file); the
// UnityWebRequestAsyncOperation completes on the main thread (posted to the FrameLoop). Textures get their PNG/JPEG size;
// audio clips are blank.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public bool isDone { get; internal set; }
        internal virtual void Received(UnityWebRequest request) { }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }
        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { }
        /// <summary>
        /// The readable flag is ignored here and in GetTexture below, so every downloaded texture
        /// comes out readable in this stub.
        /// </summary>
        internal override void Received(UnityWebRequest r) { texture = new Texture2D(2, 2) { name = r.url }; texture.LoadImage(data ?? new byte[0]); }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public AudioClip audioClip { get; private set; }
        public DownloadHandlerAudioClip(string url, AudioType audioType) { }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) { }
        internal override void Received(UnityWebRequest r) => audioClip = new AudioClip { name = r.url };
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource cancel;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" });

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Jumps straight from 0 to 1 when the request completes in this stub, unlike Unity, which
        /// reports intermediate values while data moves.
        /// </summary>
        public float downloadProgress => isDone ? 1 : 0;
        public float uploadProgress => isDone ? 1 : 0;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetRequestHeader(string name) => headers.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;
        public void Abort() => cancel?.Cancel();
        /// <summary>
        /// Disposes only the cancellation source in this stub: disposeDownloadHandlerOnDispose is
        /// never read, whereas Unity disposes the attached handlers.
        /// </summary>
        public void Dispose() => cancel?.Dispose();

        /// <summary>
        /// Calling this a second time starts a fresh request and replaces the cancellation source
        /// in this stub, while Unity throws an InvalidOperationException for a request that was
        /// already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            cancel = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan);
            var msg = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler?.data != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.data);
                if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in headers)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var token = cancel.Token;
            System.Threading.Tasks.Task.Run(async () =>
            {
                byte[] body = null; long code = 0; string err = null; var rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); var res = Result.Success;
                try
                {
                    if (msg.RequestUri.IsFile) { body = await System.IO.File.ReadAllBytesAsync(msg.RequestUri.LocalPath, token); code = 200; }
                    else using (var resp = await client.SendAsync(msg, token))
                    {
                        code = (long)resp.StatusCode;
                        body = await resp.Content.ReadAsByteArrayAsync();
                        foreach (var h in resp.Headers) rh[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) rh[h.Key] = string.Join(", ", h.Value);
                        if (code >= 400) { res = Result.ProtocolError; err = $"HTTP/1.1 {code} {resp.ReasonPhrase}"; }
                    }
                }
                catch (Exception e) { res = Result.ConnectionError; err = e is OperationCanceledException ? "Request timeout" : e.InnerException?.Message ?? e.Message; }
                FrameLoop.Post(() =>
                {
                    responseCode = code; responseHeaders = rh; error = err; result = res; isDone = true;
                    if (downloadHandler != null)
                    {
                        downloadHandler.data = body;
                        downloadHandler.isDone = true;
                        downloadHandler.Received(this);
                    }
                    op.Complete();
                });
            });
            return op;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}

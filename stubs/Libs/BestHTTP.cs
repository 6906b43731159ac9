// Stand-in for Best HTTP/2 (BestHTTP, BestHTTP.Cookies): HTTPRequest sent over System.Net.Http on a worker thread; when
// it ends, State/Response/Exception are set and the callback runs on the main thread through UnityEngine.FrameLoop.Post.
// Cookies live in one shared CookieJar.Container used by every request whose IsCookiesEnabled is true.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Cookies;
using UnityEngine;

namespace BestHTTP
{
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options, Connect }

	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public enum HTTPFormUsage { Automatic, UrlEncoded, Multipart }

	public sealed class HTTPRequest
	{
		static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
		{
			UseCookies = false,
			AutomaticDecompression = DecompressionMethods.All,
			ConnectTimeout = TimeSpan.FromSeconds(20),
		}) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		readonly Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
		readonly List<(string Field, byte[] Data, string FileName, string MimeType)> _binary = new List<(string, byte[], string, string)>();
		CancellationTokenSource _cts;
		TaskCompletionSource<HTTPResponse> _tcs;
		bool _aborted;

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
		public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null) { }

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
		}

		public Uri Uri { get; set; }
		public HTTPMethods MethodType { get; set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public byte[] RawData { get; set; }
		public HTTPFormUsage FormUsage { get; set; }
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
		/// <summary>Kept for callers; connecting is bounded by the shared handler's 20 s and by Timeout.</summary>
		public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
		/// <summary>There is no local cache: nothing to disable.</summary>
		public bool DisableCache { get; set; }
		public bool IsCookiesEnabled { get; set; } = true;
		public object Tag { get; set; }
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }
		public HTTPResponse Response { get; private set; }

		public void AddHeader(string name, string value)
		{
			if (!_headers.TryGetValue(name, out var values)) _headers[name] = values = new List<string>();
			values.Add(value);
		}

		public void SetHeader(string name, string value) => _headers[name] = new List<string> { value };
		public bool RemoveHeader(string name) => _headers.Remove(name);
		public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

		public void AddBinaryData(string fieldName, byte[] content, string fileName = null, string mimeType = null) =>
			_binary.Add((fieldName, content, fileName, mimeType));

		/// <summary>Starts sending in the background and returns at once; the callback comes on the main thread.</summary>
		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Queued;
			_cts = new CancellationTokenSource(Timeout);
			Task.Run(Run);
			return this;
		}

		public void Abort()
		{
			_aborted = true;
			_cts?.Cancel();
		}

		/// <summary>Sends and completes with the response (any status) on the main thread; throws when no response came.</summary>
		public Task<HTTPResponse> GetHTTPResponseAsync(CancellationToken token = default)
		{
			_tcs = new TaskCompletionSource<HTTPResponse>();
			token.Register(Abort);
			Send();
			return _tcs.Task;
		}

		public async Task<string> GetAsStringAsync(CancellationToken token = default)
		{
			var response = await GetHTTPResponseAsync(token);
			if (!response.IsSuccess)
				throw new Exception($"Request finished, but the server sent an error. Status Code: {response.StatusCode}-{response.Message} Message: {response.DataAsText}");
			return response.DataAsText;
		}

		async Task Run()
		{
			HTTPResponse response = null;
			Exception error = null;
			var state = HTTPRequestStates.Finished;
			try
			{
				State = HTTPRequestStates.Processing;
				using var message = BuildMessage();
				using var reply = await Client.SendAsync(message, _cts.Token).ConfigureAwait(false);
				var data = await reply.Content.ReadAsByteArrayAsync(_cts.Token).ConfigureAwait(false);
				var headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
				foreach (var h in reply.Headers.Concat(reply.Content.Headers)) headers[h.Key.ToLowerInvariant()] = h.Value.ToList();
				if (IsCookiesEnabled && headers.TryGetValue("set-cookie", out var cookies))
					foreach (var cookie in cookies)
						try { CookieJar.Container.SetCookies(Uri, cookie); } catch (CookieException) { }
				response = new HTTPResponse(this, (int)reply.StatusCode, reply.ReasonPhrase, data, headers);
			}
			catch (OperationCanceledException e)
			{
				state = _aborted ? HTTPRequestStates.Aborted : HTTPRequestStates.TimedOut;
				error = _aborted ? null : e;
			}
			catch (Exception e)
			{
				state = HTTPRequestStates.Error;
				error = e;
			}
			FrameLoop.Post(() => Finish(state, response, error));
		}

		HttpRequestMessage BuildMessage()
		{
			var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
			if (RawData != null)
				message.Content = new ByteArrayContent(RawData);
			else if (_binary.Count > 0 || FormUsage == HTTPFormUsage.Multipart)
			{
				var multipart = new MultipartFormDataContent();
				foreach (var field in _fields) multipart.Add(new StringContent(field.Value), field.Key);
				foreach (var bin in _binary)
				{
					var part = new ByteArrayContent(bin.Data);
					if (bin.MimeType != null) part.Headers.ContentType = new MediaTypeHeaderValue(bin.MimeType);
					multipart.Add(part, bin.Field, bin.FileName ?? bin.Field);
				}
				message.Content = multipart;
			}
			else if (_fields.Count > 0)
				message.Content = new FormUrlEncodedContent(_fields);

			foreach (var header in _headers)
			{
				if (message.Headers.TryAddWithoutValidation(header.Key, header.Value)) continue;
				message.Content ??= new ByteArrayContent(Array.Empty<byte>());
				message.Content.Headers.Remove(header.Key);
				message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			if (IsCookiesEnabled)
			{
				var cookie = CookieJar.Container.GetCookieHeader(Uri);
				if (cookie.Length > 0) message.Headers.TryAddWithoutValidation("Cookie", cookie);
			}
			return message;
		}

		void Finish(HTTPRequestStates state, HTTPResponse response, Exception error)
		{
			State = state;
			Response = response;
			Exception = error;
			try
			{
				Callback?.Invoke(this, response);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			if (_tcs == null) return;
			if (state == HTTPRequestStates.Finished) _tcs.TrySetResult(response);
			else if (state == HTTPRequestStates.Aborted) _tcs.TrySetCanceled();
			else _tcs.TrySetException(error ?? new Exception("Request ended: " + state));
		}
	}

	public class HTTPResponse
	{
		string _text;
		Texture2D _texture;

		public HTTPResponse(HTTPRequest request, int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
		{
			baseRequest = request;
			StatusCode = statusCode;
			Message = message;
			Data = data;
			Headers = headers;
		}

		public HTTPRequest baseRequest { get; }
		public int StatusCode { get; }
		public string Message { get; }
		public bool IsSuccess => StatusCode >= 200 && StatusCode < 300 || StatusCode == 304;
		public byte[] Data { get; }
		public Dictionary<string, List<string>> Headers { get; }
		public string DataAsText => _text ??= Data == null ? null : Encoding.UTF8.GetString(Data);

		/// <summary>A blank texture of the image's size (Texture2D.LoadImage reads it); null when there is no data.</summary>
		public Texture2D DataAsTexture2D
		{
			get
			{
				if (_texture != null || Data == null || Data.Length == 0) return _texture;
				_texture = new Texture2D(0, 0);
				_texture.LoadImage(Data);
				return _texture;
			}
		}

		public List<string> GetHeaderValues(string name) => Headers.TryGetValue(name, out var values) ? values : null;
		public string GetFirstHeaderValue(string name) => GetHeaderValues(name)?.FirstOrDefault();
	}
}

namespace BestHTTP.Cookies
{
	/// <summary>
	/// Cookies live only in memory in this stub, so none survive a restart. Best HTTP's CookieJar
	/// also saves them to storage and loads them back on platforms that allow it.
	/// </summary>
	public static class CookieJar
	{
		/// <summary>The cookies sent and stored by every HTTPRequest.</summary>
		public static CookieContainer Container { get; private set; } = new CookieContainer();

		public static void Clear() => Container = new CookieContainer();
	}
}

namespace BestHTTP.Extensions
{
	/// <summary>Marks the namespace, which the game imports without using anything from it.</summary>
	public static class ExtensionsNamespace { }
}

namespace BestHTTP.SocketIO3
{
	/// <summary>Marks the namespace, which the game imports without using anything from it.</summary>
	public static class SocketIO3Namespace { }
}

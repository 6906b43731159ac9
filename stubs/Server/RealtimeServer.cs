// Stand-in helper for the game's realtime server (not part of the project): starts the plain socket.io stand-in
// (stubs/realtime/server.js under the machine's Node.js, `npm ci` done in stubs/realtime) on a free 127.0.0.1 port and stops it.
// Give Url to ServerDef.RealtimeHost and ServerDef.RealtimeApiHost.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs.Server
{
	public sealed class RealtimeServer : IDisposable
	{
		readonly Process _process;

		/// <summary>The base URL, e.g. http://127.0.0.1:5124 (no trailing slash).</summary>
		public string Url { get; }

		/// <summary>Starts node on server.js (found above the current or the program's folder unless given) and waits until it listens.</summary>
		public static RealtimeServer Start(string serverJs = null) => new RealtimeServer(serverJs ?? FindServerJs());

		RealtimeServer(string serverJs)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = $"http://127.0.0.1:{port}";

			var info = new ProcessStartInfo("node") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			foreach (var arg in new[] { serverJs, port.ToString(), "--exit-with-stdin" }) info.ArgumentList.Add(arg);
			_process = Process.Start(info);
			var listening = new TaskCompletionSource<bool>();
			_process.OutputDataReceived += (s, e) => { if (e.Data == null) listening.TrySetResult(false); else if (e.Data.Contains("listening")) listening.TrySetResult(true); };
			_process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine("[realtime] " + e.Data); };
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			if (!listening.Task.Wait(TimeSpan.FromSeconds(20)) || !listening.Task.Result)
			{
				Dispose();
				throw new InvalidOperationException($"The realtime stand-in did not start ({serverJs}); run `npm ci` in stubs/realtime.");
			}
		}

		static string FindServerJs()
		{
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					var path = Path.Combine(dir.FullName, "stubs", "realtime", "server.js");
					if (File.Exists(path)) return path;
				}
			throw new FileNotFoundException("stubs/realtime/server.js not found above " + Directory.GetCurrentDirectory());
		}

		public void Dispose()
		{
			try
			{
				if (!_process.HasExited) _process.Kill(true);
				_process.WaitForExit(5000);
			}
			catch (InvalidOperationException) { }
			_process.Dispose();
		}
	}
}

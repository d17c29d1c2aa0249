// Stand-in for the Unity engine's web transport: real HTTP through HttpClient and file:// reads; results land on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>What came back from one request.</summary>
	internal sealed class HttpResult
	{
		public long Status;
		public byte[] Body = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string NetworkError;
		public string ReasonPhrase = "";
	}

	internal static class Http
	{
		// An idle connection is let go before a listener's keep-alive timeout (15 s in .NET's HttpListener), so a request
		// never goes out on a connection the server is closing at that moment (a reset, where the engine would get its answer).
		static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true, UseProxy = false, PooledConnectionIdleTimeout = TimeSpan.FromSeconds(5) }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		/// <summary>Starts the request; onDone runs at the start of a frame once the answer is in.</summary>
		internal static CancellationTokenSource Send(string url, string method, byte[] body, IDictionary<string, string> headers, int timeoutSeconds, Action<HttpResult> onDone)
		{
			CancellationTokenSource cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource();
			Task.Run(async () =>
			{
				HttpResult r = new HttpResult();
				try
				{
					if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url, r);
					else if (url != null && !url.Contains("://") && Path.IsPathRooted(url)) ReadFile("file://" + url, r);	// a plain path: this device reads it as a file
					else await Fetch(url, method, body, headers, cts.Token, r);
				}
				catch (OperationCanceledException) { r.NetworkError = cts.IsCancellationRequested ? "Request timeout" : "Request aborted"; }
				catch (Exception e) { r.NetworkError = Describe(e); }
				FrameLoop.AtFrameStart(() => onDone(r));
			});
			return cts;
		}

		static string Describe(Exception e)
		{
			Exception inner = e;
			while (inner.InnerException != null) inner = inner.InnerException;
			if (inner is System.Net.Sockets.SocketException) return "Cannot connect to destination host";
			if (e is UriFormatException || e is InvalidOperationException || e is ArgumentException) return "Malformed URL";
			return inner.Message;
		}

		static void ReadFile(string url, HttpResult r)
		{
			string path = Uri.UnescapeDataString(url.Substring("file://".Length));
			if (File.Exists(path)) { r.Body = File.ReadAllBytes(path); r.Status = 200; }
			else r.NetworkError = "Couldn't open file " + path;
		}

		static async Task Fetch(string url, string method, byte[] body, IDictionary<string, string> headers, CancellationToken token, HttpResult r)
		{
			using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method ?? "GET"), url))
			{
				string contentType = null;
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
						msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				if (body != null)
				{
					msg.Content = new ByteArrayContent(body);
					msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
				}
				using (HttpResponseMessage resp = await _client.SendAsync(msg, token))
				{
					r.Status = (long)resp.StatusCode;
					r.ReasonPhrase = resp.ReasonPhrase ?? "";
					r.Body = await resp.Content.ReadAsByteArrayAsync(token);
					foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers.Concat(resp.Content.Headers))
						r.Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				}
			}
		}
	}
}

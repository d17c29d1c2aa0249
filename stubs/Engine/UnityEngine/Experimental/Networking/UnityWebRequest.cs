// Stand-in for the Unity engine (UnityEngine.Experimental.Networking.UnityWebRequest and its handlers): real HTTP and file:// reads, finished on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine.Experimental.Networking
{
	/// <summary>
	/// A request goes to Http.Send only on the first SendWebRequest, and later calls return the
	/// same operation. Finish then stores the result, hands the body to the download handler and
	/// completes the operation. Abort or Dispose cancels the transfer through the token source.
	/// </summary>
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";

		readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		HttpResult _result;
		bool _sent, _done, _aborted;
		CancellationTokenSource _cts;
		UnityWebRequestAsyncOperation _op;

		public UnityWebRequest() { method = kHttpVerbGET; }
		public UnityWebRequest(string url) : this() { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public int timeout { get; set; }
		/// <summary>
		/// redirectLimit, chunkedTransfer and useHttpContinue are only stored: SendWebRequest never
		/// passes them to Http.Send, unlike Unity, which applies them to the transfer.
		/// </summary>
		public int redirectLimit { get; set; } = 32;
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;

		#region Factories
		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
		public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
		public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }
		/// <summary>A form post of an already url-encoded string.</summary>
		public static UnityWebRequest Post(string uri, string postData)
		{
			UploadHandlerRaw up = new UploadHandlerRaw(Encoding.UTF8.GetBytes(WWW.EscapeURL(postData ?? "")));
			up.contentType = "application/x-www-form-urlencoded";
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
		}
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UploadHandlerRaw up = new UploadHandlerRaw(formData.data);
			up.contentType = formData.headers["Content-Type"];
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
		}
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<string, string> kv in formFields) form.AddField(kv.Key, kv.Value);
			return Post(uri, form);
		}
		public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0u, 0u); }
		public static UnityWebRequest GetAssetBundle(string uri, uint crc) { return GetAssetBundle(uri, 0u, crc); }
		public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
		{
			return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, version, crc), null);
		}
		public static string EscapeURL(string s) { return WWW.EscapeURL(s); }
		public static string UnEscapeURL(string s) { return WWW.UnEscapeURL(s); }
		#endregion

		#region Headers
		public void SetRequestHeader(string name, string value) { _headers[name] = value; }
		public string GetRequestHeader(string name) { string v; return _headers.TryGetValue(name, out v) ? v : null; }
		public Dictionary<string, string> GetResponseHeaders() { return _result == null ? null : new Dictionary<string, string>(_result.Headers); }
		public string GetResponseHeader(string name) { string v; return _result != null && _result.Headers.TryGetValue(name, out v) ? v : null; }
		#endregion

		#region Sending
		public AsyncOperation Send() { return SendWebRequest(); }
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (_sent) return _op;
			_sent = true;
			_op = new UnityWebRequestAsyncOperation(this);
			Dictionary<string, string> h = new Dictionary<string, string>(_headers);
			if (uploadHandler != null && uploadHandler.contentType != null && !h.ContainsKey("Content-Type")) h["Content-Type"] = uploadHandler.contentType;
			byte[] body = uploadHandler == null ? null : uploadHandler.data;
			_cts = Http.Send(url, method, body, h, timeout, Finish);
			return _op;
		}

		void Finish(HttpResult r)
		{
			if (_done) return;
			_result = r;
			_done = true;
			if (downloadHandler != null) downloadHandler.Receive(r.Body, r.NetworkError == null);
			if (r.NetworkError == null && downloadHandler is DownloadHandlerAssetBundle)
				Caching.MarkCached(url, (int)((DownloadHandlerAssetBundle)downloadHandler)._version);
			_op.Complete();
		}

		public void Abort()
		{
			if (_done) return;
			_aborted = true;
			if (_cts != null) _cts.Cancel();
			if (!_sent) return;
			Finish(new HttpResult { NetworkError = "Request aborted" });
		}
		#endregion

		#region Results
		public bool isDone { get { return _done; } }
		public bool isError { get { return _done && _result.NetworkError != null; } }
		public bool isNetworkError { get { return isError; } }
		public bool isHttpError { get { return _done && _result.NetworkError == null && _result.Status >= 400; } }
		public bool isModifiable { get { return !_sent; } }
		public string error { get { return _done ? _result.NetworkError : null; } }
		public long responseCode { get { return _done && _result.NetworkError == null ? _result.Status : (_done ? 0 : -1); } }
		/// <summary>
		/// Progress jumps from 0 straight to 1 when the request finishes, unlike Unity, which
		/// reports partial progress while bytes arrive.
		/// </summary>
		public float downloadProgress { get { return _done ? 1f : (_sent ? 0f : -1f); } }
		public float uploadProgress { get { return _done ? 1f : (_sent ? 0f : -1f); } }
		public ulong downloadedBytes { get { return _result == null ? 0UL : (ulong)_result.Body.Length; } }
		public ulong uploadedBytes { get { return _done && uploadHandler != null && uploadHandler.data != null ? (ulong)uploadHandler.data.Length : 0UL; } }
		#endregion

		public void Dispose()
		{
			if (!_done && _cts != null) _cts.Cancel();
			if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
		}
	}

	public abstract class DownloadHandler : IDisposable
	{
		internal byte[] _data;
		bool _isDone;
		public bool isDone { get { return _isDone; } }
		public byte[] data { get { return GetData(); } }
		public string text { get { return GetText(); } }
		protected virtual byte[] GetData() { return _data; }
		protected virtual string GetText()
		{
			byte[] b = GetData();
			return b == null ? null : Encoding.UTF8.GetString(b);
		}
		internal virtual void Receive(byte[] body, bool ok) { _data = body; _isDone = true; }
		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
	}

	/// <summary>Keeps the downloaded bytes as a stand-in bundle.</summary>
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		readonly string _url;
		internal readonly uint _version;
		AssetBundle _bundle;
		public DownloadHandlerAssetBundle(string url, uint crc) : this(url, 0u, crc) { }
		/// <summary>
		/// The crc argument is ignored, so no checksum is verified, unlike Unity, which fails the
		/// download on a crc mismatch.
		/// </summary>
		public DownloadHandlerAssetBundle(string url, uint version, uint crc) { _url = url; _version = version; }
		public AssetBundle assetBundle { get { return _bundle; } }
		internal override void Receive(byte[] body, bool ok)
		{
			base.Receive(body, ok);
			if (!ok) return;
			string name = _url;
			try { name = Path.GetFileNameWithoutExtension(new Uri(_url).AbsolutePath); } catch (Exception) { }
			_bundle = new AssetBundle { _bytes = body, name = name };
		}
		protected override byte[] GetData() { return null; }
		protected override string GetText() { return null; }
		public static AssetBundle GetContent(UnityWebRequest www) { return ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle; }
	}

	public abstract class UploadHandler : IDisposable
	{
		internal byte[] _data;
		public byte[] data { get { return _data; } }
		public string contentType { get; set; }
		public virtual void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { _data = data; }
	}
}

// Stand-in for the Unity engine (UnityEngine.WWW, WWWForm): a yieldable download by real HTTP or file://, finished on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		string _url;
		HttpResult _result;
		bool _done;
		CancellationTokenSource _cts;
		AssetBundle _bundle;
		int _cacheVersion = -1;

		public WWW(string url) { InitWWW(url, null, null); }
		public WWW(string url, byte[] postData) { Start(url, postData, null); }
		public WWW(string url, WWWForm form) { Start(url, form.data, form.headers); }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) { Start(url, postData, headers); }

		/// <summary>Starts (again) with a url; headers come as name, value pairs.</summary>
		public void InitWWW(string url, byte[] postData, string[] iHeaders)
		{
			Dictionary<string, string> h = new Dictionary<string, string>();
			if (iHeaders != null) for (int i = 0; i + 1 < iHeaders.Length; i += 2) h[iHeaders[i]] = iHeaders[i + 1];
			Start(url, postData, h);
		}

		void Start(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_url = url; _result = null; _done = false; _bundle = null;
			if (string.IsNullOrEmpty(url)) return;	// an empty one (pooled) stays idle
			Dictionary<string, string> h = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
			if (postData != null && !h.Keys.Any(k => string.Equals(k, "Content-Type", StringComparison.OrdinalIgnoreCase)))
				h["Content-Type"] = "application/x-www-form-urlencoded";
			_cts = Http.Send(url, postData != null ? "POST" : "GET", postData, h, 0, r => { _result = r; _done = true; if (_cacheVersion >= 0 && error == null) Caching.MarkCached(_url, _cacheVersion); });
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { WWW w = new WWW(url); w._cacheVersion = version; return w; }
		/// <summary>
		/// The crc argument is ignored here. Unity compares a nonzero crc with the checksum of the
		/// downloaded bundle and fails the load when they differ.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return LoadFromCacheOrDownload(url, version); }

		public override bool keepWaiting { get { return !_done; } }
		public bool isDone { get { return _done; } }
		/// <summary>
		/// Unity reports the fraction received while downloading. This stub gives only 0 until the
		/// request finishes and 1 afterwards, and uploadProgress below does the same.
		/// </summary>
		public float progress { get { return _done ? 1f : 0f; } }
		public float uploadProgress { get { return _done ? 1f : 0f; } }
		public int bytesDownloaded { get { return _result == null ? 0 : _result.Body.Length; } }
		public string url { get { return _url; } }

		public string error
		{
			get
			{
				if (!_done || _result == null) return null;
				if (_result.NetworkError != null) return _result.NetworkError;
				if (_result.Status >= 400) return _result.Status + " " + _result.ReasonPhrase;
				return null;
			}
		}
		public byte[] bytes { get { return _result == null ? new byte[0] : _result.Body; } }
		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		public Dictionary<string, string> responseHeaders
		{
			get
			{
				Dictionary<string, string> h = _result == null ? new Dictionary<string, string>() : new Dictionary<string, string>(_result.Headers);
				if (_result != null && _result.Status > 0) h["STATUS"] = "HTTP/1.1 " + _result.Status + " " + _result.ReasonPhrase;
				return h;
			}
		}
		public AssetBundle assetBundle
		{
			get
			{
				if (_bundle is null && _done && error == null) _bundle = new AssetBundle { _bytes = bytes, name = Path.GetFileNameWithoutExtension(new Uri(_url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(_url).AbsolutePath : _url) };
				return _bundle;
			}
		}
		/// <summary>
		/// The downloaded bytes are ignored: this stub always returns a new 2x2 texture, unlike
		/// Unity, which decodes the response as a PNG or JPG image.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		/// <summary>
		/// Returns an empty clip without reading the downloaded data, unlike Unity, which builds
		/// the clip from the response.
		/// </summary>
		public AudioClip GetAudioClip() { return new AudioClip(); }

		public void Dispose() { if (_cts != null && !_done) _cts.Cancel(); }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		/// <summary>Form encoding: spaces become '+', other reserved bytes %XX.</summary>
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
				else if (c == ' ') sb.Append('+');
				else sb.Append('%').Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
		public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}

	/// <summary>Form fields sent url-encoded (or multipart when binary data is added).</summary>
	public class WWWForm
	{
		readonly List<KeyValuePair<string, byte[]>> _fields = new List<KeyValuePair<string, byte[]>>();
		readonly List<string> _fileNames = new List<string>(), _mimeTypes = new List<string>();
		bool _multipart;
		readonly string _boundary = "----form" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e) { _fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? ""))); _fileNames.Add(null); _mimeTypes.Add(null); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			_multipart = true;
			_fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents ?? new byte[0])); _fileNames.Add(fileName); _mimeTypes.Add(mimeType);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string> { { "Content-Type", _multipart ? "multipart/form-data; boundary=\"" + _boundary + "\"" : "application/x-www-form-urlencoded" } };
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				if (!_multipart)
				{
					string s = string.Join("&", _fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(f.Value))));
					byte[] b = Encoding.UTF8.GetBytes(s);
					ms.Write(b, 0, b.Length);
					return ms.ToArray();
				}
				for (int i = 0; i < _fields.Count; i++)
				{
					StringBuilder head = new StringBuilder();
					head.Append("--").Append(_boundary).Append("\r\n");
					head.Append("Content-Disposition: form-data; name=\"").Append(_fields[i].Key).Append('"');
					if (_fileNames[i] != null) head.Append("; filename=\"").Append(_fileNames[i]).Append('"');
					head.Append("\r\n");
					if (_mimeTypes[i] != null) head.Append("Content-Type: ").Append(_mimeTypes[i]).Append("\r\n");
					head.Append("\r\n");
					byte[] hb = Encoding.UTF8.GetBytes(head.ToString());
					ms.Write(hb, 0, hb.Length);
					ms.Write(_fields[i].Value, 0, _fields[i].Value.Length);
					ms.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] tail = Encoding.UTF8.GetBytes("--" + _boundary + "--\r\n");
				ms.Write(tail, 0, tail.Length);
				return ms.ToArray();
			}
		}
	}
}

// Stand-in for the game's server: the HTTP side. Three listeners, all on 127.0.0.1 only: the
// game services (auth, transactions, account), the info service and the content host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>
	/// Serves the requests of one run. Requests are handled one at a time (one lock), so the
	/// players' state needs no further locking.
	/// </summary>
	public sealed class GameServerHost : IDisposable
	{
		private readonly object _lock = new object();
		private readonly List<HttpListener> _listeners = new List<HttpListener>();
		private readonly ServerOptions _options;
		private AccountStore _accounts;
		private ContentStore _content;
		private TransactionService _transactions;
		private ChatService _chat;
		private AnalyticsService _analytics;

		public GameServerHost(ServerOptions options)
		{
			_options = options;
		}

		public int GamePort { get; private set; }
		public int InfoPort { get; private set; }
		public int ContentPort { get; private set; }
		public AccountStore Accounts { get { return _accounts; } }
		public ContentStore Content { get { return _content; } }
		public AnalyticsService Analytics { get { return _analytics; } }
		/// <summary>The settings of this run (the client version gates are read on each request).</summary>
		public ServerOptions Options { get { return _options; } }

		/// <summary>
		/// Builds the content from the data sources, then starts listening. A port of 0 takes a free
		/// loopback port.
		/// </summary>
		public void Start()
		{
			_accounts = new AccountStore();
			_content = new ContentStore(_options.GameFolder);
			_transactions = new TransactionService(_accounts, _content, new PlayerStateFactory(_options.GameFolder));
			_chat = new ChatService();
			_analytics = new AnalyticsService();
			_transactions.Chat = _chat;
			_transactions.Options = _options;

			GamePort = Listen(_options.GamePort, HandleGame);
			InfoPort = Listen(_options.InfoPort, HandleInfo);
			ContentPort = Listen(_options.ContentPort, HandleContent);
		}

		public void Dispose()
		{
			foreach (HttpListener listener in _listeners)
			{
				try { listener.Close(); } catch (ObjectDisposedException) { }
			}
			_listeners.Clear();
		}

		#region Listening
		private int Listen(int port, Action<HttpListenerContext> handle)
		{
			if (port == 0)
			{
				port = FreeLoopbackPort();
			}
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			_listeners.Add(listener);

			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = await listener.GetContextAsync();
					}
					catch (Exception)
					{
						return; // closed
					}
					_ = Task.Run(() => Serve(context, handle));
				}
			});
			return port;
		}

		private void Serve(HttpListenerContext context, Action<HttpListenerContext> handle)
		{
			try
			{
				lock (_lock)
				{
					handle(context);
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("GameServer: " + context.Request.Url + ": " + ex);
				try { Reply(context, 500, Protocol.Error(500, ex.Message, Protocol.Now())); } catch (Exception) { }
			}
		}

		private static int FreeLoopbackPort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
		#endregion

		#region Services
		/// <summary>
		/// POST / (auth), /transaction, /registerDevice (account), and the chat commands. Bodies are
		/// JSON.
		/// </summary>
		private void HandleGame(HttpListenerContext context)
		{
			long now = Protocol.Now();
			string path = NormalizePath(context.Request.Url.AbsolutePath);
			if (context.Request.HttpMethod != "POST")
			{
				Reply(context, 405, Protocol.Error(405, "POST only", now));
				return;
			}

			if (AnalyticsService.Serves(path))
			{
				var upload = new MemoryStream();
				context.Request.InputStream.CopyTo(upload);
				Reply(context, 200, _analytics.Receive(context.Request.QueryString["uid"], context.Request.ContentType, upload.ToArray()));
				return;
			}

			JsonObject body = ReadJsonBody(context.Request);
			if (body == null)
			{
				Reply(context, 400, Protocol.Error(400, "body is not a JSON object", now));
				return;
			}

			string accountId = context.Request.Headers["auth-user-key"];
			string token = context.Request.Headers["auth-token"];

			switch (path)
			{
				case "/":
				case "/auth":
					Reply(context, 200, _accounts.Auth(body, now));
					break;

				case "/transaction":
					JsonObject reply = _transactions.Handle(body, accountId, token, context.Request.Headers["device-id"], now);
					Account account = _accounts.Authenticate(accountId, token);
					if (account != null)
					{
						context.Response.Headers["x-telnoren-cas-token"] = account.Version.ToString();
					}
					Reply(context, 200, reply);
					break;

				case "/registerDevice":
					Reply(context, 200, RegisterDevice(_accounts.Authenticate(accountId, token), body, now));
					break;

				default:
					if (ChatService.Serves(path.Substring(1)))
					{
						Reply(context, 200, _chat.Handle(path.Substring(1), _accounts.Authenticate(accountId, token), body, now));
					}
					else
					{
						Reply(context, 404, Protocol.Error(404, "no service at " + path, now));
					}
					break;
			}
		}

		/// <summary>
		/// Keeps the device's push token with the account; a device already registered is updated.
		/// </summary>
		private static JsonObject RegisterDevice(Account account, JsonObject body, long now)
		{
			if (account == null)
			{
				return Protocol.Error(401, "not signed in", now);
			}
			string deviceToken = (string)body["device_token"];
			if (string.IsNullOrEmpty(deviceToken))
			{
				return Protocol.Error(400, "device_token missing", now);
			}
			account.Devices.RemoveAll(d => (string)d["device_token"] == deviceToken);
			JsonObject device = (JsonObject)body.DeepClone();
			device["registeredAt"] = now;
			account.Devices.Add(device);

			JsonObject reply = Protocol.Ok(now);
			reply["result"] = new JsonObject { ["devices"] = account.Devices.Count };
			return reply;
		}

		/// <summary>
		/// POST /api/v1/getenvironmentconfig (a form with gameId, buildId, uuid, ...): names the
		/// server environment this run serves, the one the client then looks up in envConfig.json.
		/// </summary>
		private void HandleInfo(HttpListenerContext context)
		{
			long now = Protocol.Now();
			string path = NormalizePath(context.Request.Url.AbsolutePath);
			if (path != "/api/v1/getenvironmentconfig")
			{
				Reply(context, 404, Protocol.Error(404, "no service at " + path, now));
				return;
			}
			string form = ReadText(context.Request);
			string gameId = FormValue(form, "gameId");
			Reply(context, 200, new JsonObject { ["name"] = _options.EnvironmentName, ["gameId"] = gameId });
		}

		/// <summary>
		/// GET of the manifests, versioned files and data bundles built at start.
		/// </summary>
		private void HandleContent(HttpListenerContext context)
		{
			string path = NormalizePath(context.Request.Url.AbsolutePath);
			byte[] bytes;
			if (context.Request.HttpMethod != "GET" || !_content.TryGet(path, out bytes))
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			context.Response.StatusCode = 200;
			context.Response.ContentType = "application/octet-stream";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
		#endregion

		#region Helpers
		private static string NormalizePath(string path)
		{
			path = Uri.UnescapeDataString(path);
			while (path.Contains("//"))
			{
				path = path.Replace("//", "/");
			}
			if (path.Length > 1 && path.EndsWith("/"))
			{
				path = path.TrimEnd('/');
			}
			return path;
		}

		private static string ReadText(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		private static JsonObject ReadJsonBody(HttpListenerRequest request)
		{
			try
			{
				return JsonNode.Parse(ReadText(request)) as JsonObject;
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
		}

		private static string FormValue(string form, string name)
		{
			foreach (string pair in form.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == name)
				{
					return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
				}
			}
			return null;
		}

		private static void Reply(HttpListenerContext context, int status, JsonNode body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
		#endregion
	}
}

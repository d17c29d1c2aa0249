/*
 * Runs the client's network stack against a real server host on loopback. The first test starts
 * the host, points the client at the host's game port through a temporary environment config, logs
 * in anonymously, sends UserInit, and checks both the reply and the account the host now stores.
 * Replies arrive through callbacks that set locals. RunUntil steps frames and updates the client
 * until a reply is set, or fails the test after 20 seconds. The second test needs no server: it
 * checks the socket state after a refused connect.
 */
extern alias server;

using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Boot's login and UserInit through the client's own network stack (AlvitiaNet and its
/// transaction engine, as NetworkManager.Login and Profile.SendProfileTransaction drive them),
/// against the server stand-in on a free loopback port.
/// </summary>
[Collection("Game")] // steps the engine stand-in's frame loop, which the booted game shares
public class NetworkLoginTests
{
	[Fact]
	public void AnonymousLoginThenUserInitGivesANewPlayerKeptByTheServer()
	{
		var options = new server::GameServer.ServerOptions
		{
			// Port 0 lets the host pick free ports, so the client is given host.GamePort once the
			// host has started.
			GamePort = 0,
			InfoPort = 0,
			ContentPort = 0,
			GameFolder = server::GameServer.ServerOptions.FindGameFolder(AppContext.BaseDirectory)
		};
		using (var host = new server::GameServer.GameServerHost(options))
		{
			host.Start();
			AlvitiaNet net = StartNet(host.GamePort);
			AlvitiaTransactionEngine txn = net.TransactionEngine;
			txn.Identity.UUID = "test-device-1";
			txn.Identity.InitialUUID = "test-device-1";

			Json.Value authReply = null;
			// Success stores the reply that RunUntil polls; any failure callback fails the test at
			// once.
			txn.Auth(AlvitiaAuthType.Anonymous, txn.Identity.UUID, null, r => authReply = r, (code, r) => Assert.Fail("auth failed: " + code));
			RunUntil(net, () => authReply != null);

			Assert.True(txn.IsAuthenticated);
			Assert.Equal(authReply["account_id"].AsString, txn.Identity.AccountId);

			Json.Value initReply = null;
			var request = new Json.Builder();
			request["profileName"] = "Ada";
			txn.SendTransaction("UserController", "UserInit", request, r => initReply = r, (code, r) => Assert.Fail("UserInit failed: " + code));
			RunUntil(net, () => initReply != null);

			Json.Value user = initReply["user"];
			Assert.Equal(txn.Identity.AccountId, user["id"].AsString);
			Assert.Equal("Ada", user["ProfileData"]["Name"].AsString);
			Assert.Equal(1, user["ProfileData"]["Level"].AsInt);
			Assert.True(initReply["serverNow"].AsLong > 0);

			// The server keeps the player: the account it issued now has a state.
			Assert.NotNull(host.Accounts.Find(txn.Identity.AccountId).User);
			net.Teardown();
		}
	}

	/// <summary>A refused connect leaves the socket closed, not connecting, when its callback runs.</summary>
	[Fact]
	public void RefusedSocketConnectEndsClosed()
	{
		// Binding to port 0 and then stopping leaves a known port with no listener, so the connect
		// below is refused.
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();

		var engine = new AlvitiaSocketEngine();
		engine.Setup();
		AlvitiaSocketHandle handle = null;
		var called = new System.Threading.ManualResetEventSlim();
		// called.Set is the connect callback, and handle is filled in through the ref argument.
		engine.AcquireSocket(AlvitiaSocketAddressType.IPv4, AlvitiaSocketProtocolType.TCP, new AlvitiaHost { url = "127.0.0.1", port = port }, called.Set, ref handle);
		Assert.True(called.Wait(TimeSpan.FromSeconds(20)), "the connect callback did not run");
		Assert.Equal(AlvitiaSocketState.Closed, handle.Socket.State);
		engine.Teardown();
	}

	private static AlvitiaNet StartNet(int gamePort)
	{
		// A unique file name per run keeps runs from sharing a config. The auth, transaction and
		// account services all point at the one game port under the "localhost" environment that
		// SetupServerEnvironment selects.
		string envConfig = Path.Combine(Path.GetTempPath(), "envConfig-" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(envConfig,
			"{\"localhost\": {\"defaultUrl\": \"http://127.0.0.1\", " +
			"\"auth\": {\"port\": " + gamePort + "}, \"transaction\": {\"port\": " + gamePort + "}, \"account\": {\"port\": " + gamePort + "}}}");

		var net = new AlvitiaNet();
		net.Setup();
		net.Start(new AlvitiaNetConfig
		{
			gameId = "test",
			retryTimeout = 15f,
			maxRetires = 5,
			reachabilityTimeout = 5f,
			envConfigFilePath = envConfig,
			maxRunningTransactions = 5,
			transactionConstants = new Json.Builder()
		});
		net.SetupServerEnvironment("localhost");
		return net;
	}

	private static void RunUntil(AlvitiaNet net, Func<bool> done)
	{
		DateTime giveUp = DateTime.UtcNow.AddSeconds(20);
		while (!done())
		{
			Assert.True(DateTime.UtcNow < giveUp, "no reply from the server stand-in");
			// Each pass advances one engine frame and then lets the client process pending sends
			// and replies.
			FrameLoop.Step();
			net.Update(Time.deltaTime);
		}
	}
}

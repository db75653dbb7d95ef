/*
 * Drives a PlayRealManager and its ServerConnection against a test server through Peer, which
 * exposes the manager, the connection, the server and the messages the server got. Unity lifecycle
 * messages sent to the scene object act out enabling, pausing and quitting. The connection raises
 * its events on the main thread, so they are only seen while the test calls RunUntil or RunFor.
 * The tests cover authentication over plain TCP and over TLS with a pinned key, message framing,
 * pings, reconnection with the stored session and the limit on reconnection attempts.
 */
using System.Diagnostics;
using com.zenmerix.@async;
using ScalableServerStandIn;
using TorsaNix.Foundation;
using TorsaNix.Network;
using TorsaNix.Network.ScalableServer;
using UnityEngine;
using Xunit;

public class PlayRealManagerTests
{
	[Fact]
	public void TheFirstInstanceOwnsTheConnectionAndASecondDestroysItself()
	{
		using Peer peer = new Peer();
		GameObject second = new GameObject("Second");
		PlayRealManager copy = second.AddComponent<PlayRealManager>();

		Assert.Same(peer.Manager, PlayRealManager.Instance);
		Assert.NotNull(peer.Manager.ServerConnection);
		Assert.NotNull(peer.Manager.Persistence);
		// A destroyed Unity object compares as false, so this checks that the second manager
		// destroyed itself and never opened a connection.
		Assert.False(second);
		Assert.Null(copy.ServerConnection);

		// Disabled, then enabled again
		peer.Scene.SendMessage("OnEnable");
		// Re-enabling the owner must keep it alive and leave it as the instance.
		Assert.True(peer.Scene);
		Assert.Same(peer.Manager, PlayRealManager.Instance);
	}

	[Fact]
	public void PauseDisconnectsAndResumeReconnectsWithTheSameSession()
	{
		using Peer peer = new Peer(reconnectDelay: 0.1f);
		peer.Scene.SendMessage("OnApplicationPause", true);
		peer.Scene.SendMessage("OnApplicationPause", false);
		// Pausing and resuming before any connection exists must not start one.
		Assert.Equal(ConnectionState.NotInitialized, peer.Connection.ConnectionState);

		peer.Authenticate();
		bool disconnected = false, reconnected = false;
		peer.Connection.DisconnectedFromServerEvent += () => disconnected = true;
		peer.Connection.ReconnectedToServerEvent += () => reconnected = true;
		peer.Scene.SendMessage("OnApplicationPause", true);
		peer.Sent(m => m.async_disconnect_request);
		peer.RunUntil(() => disconnected);
		// Three reconnect delays pass while still paused, and the connection must stay down.
		peer.RunFor(0.3);
		Assert.Equal(ConnectionState.NotConnected, peer.Connection.ConnectionState);

		peer.Scene.SendMessage("OnApplicationPause", false);
		peer.RunUntil(() => reconnected);
		List<AsyncAuthRequest> authentications = peer.Sent(m => m.async_auth_request, 2);
		Assert.Equal(2, authentications.Count);
		// The first authentication had no session yet, and the one sent on reconnection must carry
		// the stored session's id.
		Assert.Null(authentications[0].session);
		Assert.Equal(peer.Manager.Persistence.Session.id, authentications[1].session.id);
	}

	[Fact]
	public void QuitDisconnectsAndDisposes()
	{
		using Peer peer = Peer.Authenticated();
		ServerConnection connection = peer.Connection;
		peer.Scene.SendMessage("OnApplicationQuit");

		Assert.Null(peer.Manager.ServerConnection);
		// Quitting drops the manager's connection and marks the old one as quitting before its
		// disconnect request goes out.
		Assert.True(connection.IsQuitting);
		peer.Sent(m => m.async_disconnect_request);
	}
}

public class ServerConnectionTests
{
	[Fact]
	public void AuthenticatesOverTcpAndPingsEveryPingDelayOnceAuthenticated()
	{
		using Peer peer = new Peer(pingDelay: 0.1f);
		bool connected = false;
		peer.Connection.ConnectedToServerEvent += () => connected = true;
		peer.Connection.Connect();
		peer.RunUntil(() => connected);
		peer.RunFor(0.3);
		// Three ping delays after connecting, nothing is expected yet, since pings only begin once
		// authenticated.
		Assert.Empty(peer.Received);

		peer.Connection.AuthenticateUser();
		AsyncAuthRequest authentication = peer.Sent(m => m.async_auth_request)[0];
		Assert.Equal(Environment.UserName, authentication.name);
		Assert.Equal(CoreApplication.GetUserAgent(), authentication.user_agent.full_user_agent);
		// Each ping sent after authentication carries a positive timestamp.
		Assert.All(peer.Sent(m => m.ping_request, 3), ping => Assert.True(ping.timestamp > 0));
	}

	[Fact]
	public void AuthenticatesOverTlsWithThePinnedKey()
	{
		using Peer peer = new Peer(tls: true);
		peer.Authenticate();
		Assert.Equal(ConnectionState.Authenticated, peer.Connection.ConnectionState);
	}

	[Fact]
	public void RefusesAServerWhoseKeyIsNotPinned()
	{
		using Peer peer = new Peer(tls: true, pin: "not the server's key");
		bool connected = false;
		peer.Connection.ConnectedToServerEvent += () => connected = true;
		peer.Connection.Connect();
		peer.RunFor(1);
		// The pin does not match the server's key, so within a second the connection must never
		// report itself connected.
		Assert.False(connected);
	}

	[Fact]
	public void FramesSplitAndJoinedPacketsAndRaisesTheirEventsOnTheMainThread()
	{
		using Peer peer = Peer.Authenticated();
		List<string> received = new List<string>();
		List<int> threads = new List<int>();
		peer.Connection.ClientDataEvent += data =>
		{
			received.Add("data " + data.data.Length);
			threads.Add(Environment.CurrentManagedThreadId);
		};
		peer.Connection.ClientChatEvent += chat =>
		{
			received.Add(chat.text);
			threads.Add(Environment.CurrentManagedThreadId);
		};
		// The 700-byte frame is split below, and the two chat frames are joined into one buffer.
		byte[] large = peer.Server.Frame(new Message { client_data_request = new ClientDataRequest { data = new byte[700] } });
		byte[] chats = peer.Server.Frame(new Message { client_chat_request = new ClientChatRequest { text = "one" } })
			.Concat(peer.Server.Frame(new Message { client_chat_request = new ClientChatRequest { text = "two" } })).ToArray();

		// The first send stops 3 bytes into the frame, and the second carries the rest plus both
		// chats, so the reader must rebuild one frame and then split two frames out of the same
		// read.
		peer.Server.Send(large.Take(3).ToArray());
		Thread.Sleep(100);
		peer.Server.Send(large.Skip(3).Concat(chats).ToArray());
		Thread.Sleep(200);
		// The bytes have arrived, but no event may fire until the test's own thread runs the
		// connection.
		Assert.Empty(received);

		peer.RunUntil(() => received.Count == 3);
		Assert.Equal(new[] { "data 700", "one", "two" }, received);
		// Every handler ran on the thread that runs the test.
		Assert.All(threads, thread => Assert.Equal(Environment.CurrentManagedThreadId, thread));
	}

	[Fact]
	public void ReconnectsWithItsLastSessionWhenTheConnectionDropsAndStillPingsOncePerPingDelay()
	{
		using Peer peer = new Peer(pingDelay: 0.1f, reconnectDelay: 0.2f);
		peer.Authenticate();
		bool disconnected = false, reconnected = false;
		peer.Connection.DisconnectedFromServerEvent += () => disconnected = true;
		peer.Connection.ReconnectedToServerEvent += () => reconnected = true;

		// The connection drops in the middle of a packet
		peer.Server.Send(peer.Server.Frame(new Message { client_chat_request = new ClientChatRequest { text = "cut" } }).Take(3).ToArray());
		// The sleep lets the partial frame reach the client before the drop.
		Thread.Sleep(100);
		peer.Server.DropClients();
		peer.RunUntil(() => reconnected);
		Assert.True(disconnected);
		Assert.Equal(peer.Manager.Persistence.Session.id, peer.Sent(m => m.async_auth_request, 2)[1].session.id);

		int pings = peer.Sent(m => m.ping_request, 0).Count;
		peer.RunFor(1);
		// At a 0.1 s ping delay about 10 pings fit in a second, and the upper bound of 12 catches
		// pings sent twice per delay.
		Assert.InRange(peer.Sent(m => m.ping_request, 0).Count - pings, 1, 12);
	}

	[Fact]
	public void ReconnectsAgainWhenTheConnectionDropsBeforeTheReconnectionIsAuthenticated()
	{
		using Peer peer = Peer.Authenticated(0.2f);
		bool reconnected = false;
		peer.Connection.ReconnectedToServerEvent += () => reconnected = true;
		int authentications = 0;
		peer.Server.Received += message =>
		{
			// This handler is added after the first authentication, so the first request it counts
			// is the reconnection's, and the server drops it before it can complete.
			if (message.async_auth_request != null && ++authentications == 1)
				peer.Server.DropClients();
		};

		peer.Server.DropClients();
		peer.RunUntil(() => reconnected);
		// One dropped reconnection plus the one that succeeded.
		Assert.Equal(2, authentications);
	}

	[Fact]
	public void RetriesAFirstConnectionThatFailsUntilTheServerIsUp()
	{
		using Peer peer = new Peer(reconnectDelay: 0.2f);
		int port = peer.Server.Port;
		// The port is kept and the server closed, so the first connection has nothing to reach and
		// must retry.
		peer.Server.Dispose();
		bool connected = false;
		peer.Connection.ConnectedToServerEvent += () => connected = true;
		peer.Connection.Connect();
		peer.RunFor(0.3);
		Assert.NotEqual(ConnectionState.Connected, peer.Connection.ConnectionState);

		using StandInServer server = new StandInServer(port, false);
		// Once a server listens again on the same port, a later retry must connect.
		peer.RunUntil(() => connected);
		// Quits before the server closes, which would start a reconnection during the quit.
		peer.Dispose();
	}

	[Fact]
	public void GoesOnReceivingAfterAPacketItCannotRead()
	{
		using Peer peer = new Peer(pingDelay: 0.1f);
		peer.Authenticate();
		string chat = null;
		// An empty handler is subscribed to player lists, and the server then sends one without
		// its list; the chat sent after it must still arrive.
		peer.Connection.LobbyPlayerListEvent += players => { };
		peer.Connection.ClientChatEvent += received => chat = received.text;

		// A player list without its list
		peer.Server.Send(new Message { lobby_player_list_request = new LobbyPlayerListRequest() });
		peer.Server.Send(new Message { client_chat_request = new ClientChatRequest { text = "after" } });
		peer.RunUntil(() => chat == "after");
	}

	[Fact]
	public void GivesUpAfterTenFailedReconnectionAttempts()
	{
		using Peer peer = Peer.Authenticated(0.05f);
		bool cantReconnect = false;
		peer.Connection.CantReconnectToServerEvent += () => cantReconnect = true;

		peer.Server.Dispose();
		Stopwatch watch = Stopwatch.StartNew();
		peer.RunUntil(() => cantReconnect);
		// Ten attempts with 0.05 s between them leave at least nine waits, or 0.45 s, before the
		// connection gives up.
		Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(0.05 * 9));
	}
}

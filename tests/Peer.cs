using System.Diagnostics;
using com.zenmerix.@async;
using ScalableServerStandIn;
using TorsaNix.Foundation;
using TorsaNix.Network;
using TorsaNix.Network.ScalableServer;
using UnityEngine;
using Xunit;

/// <summary>
/// A scene set up as the example sets it up, whose PlayRealManager has the Scalable Server
/// stand-in as its peer. Frames run on the test's thread.
/// </summary>
public sealed class Peer : IDisposable
{
	public readonly StandInServer Server;
	public readonly GameObject Scene = new GameObject("Scene");
	public readonly PlayRealManager Manager;
	public readonly List<Message> Received = new List<Message>();

	public Peer(bool tls = false, string pin = null, float pingDelay = 30, float reconnectDelay = 5)
	{
		// Frames run on a pool thread: enough threads that the socket and timer callbacks are not delayed.
		ThreadPool.SetMinThreads(8, 8);
		Server = new StandInServer(0, tls);
		Server.Received += message =>
		{
			lock (Received)
				Received.Add(message);
		};
		Scene.AddComponent<EventManager>();
		Scene.AddComponent<CoreApplication>();
		PlayRealManager.Instance = null;
		Manager = Scene.AddComponent<PlayRealManager>();
		NetworkParameters parameters = Manager.NetworkParameters;
		parameters.HostName = "127.0.0.1";
		parameters.HostPort = Server.Port;
		parameters.UseSSL = tls;
		parameters.PinPublicKeys = new[] { pin ?? Server.PublicKey };
		parameters.PingDelay = pingDelay;
		parameters.AutoReconnectDelay = reconnectDelay;
	}

	public ServerConnection Connection
	{
		get { return Manager.ServerConnection; }
	}

	public static Peer Authenticated(float reconnectDelay = 5)
	{
		Peer peer = new Peer(reconnectDelay: reconnectDelay);
		peer.Authenticate();
		return peer;
	}

	/// <summary>Connects and authenticates as the example does, keeping the session's player.</summary>
	public void Authenticate()
	{
		void OnConnected()
		{
			Connection.ConnectedToServerEvent -= OnConnected;
			Connection.AuthenticateUser();
		}
		Connection.ConnectedToServerEvent += OnConnected;
		Connection.AsyncConnectedEvent += connected =>
		{
			Manager.Persistence.Session = connected.session;
			Manager.Persistence.ConnectedPlayer = connected.player;
		};
		Connection.Connect();
		RunUntil(() => Manager.Persistence.ConnectedPlayer != null);
	}

	/// <summary>Runs frames until the condition holds, and fails after 10 seconds.</summary>
	public void RunUntil(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "Timed out");
			Scene.SendMessage("Update");
			Thread.Sleep(5);
		}
	}

	public void RunFor(double seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		RunUntil(() => watch.Elapsed.TotalSeconds >= seconds);
	}

	/// <summary>The requests of one kind that the server received, once there are count of them.</summary>
	public List<T> Sent<T>(Func<Message, T> request, int count = 1) where T : class
	{
		List<T> sent = null;
		RunUntil(() =>
		{
			lock (Received)
				sent = Received.Select(request).Where(r => r != null).ToList();
			return sent.Count >= count;
		});
		return sent;
	}

	public void Dispose()
	{
		Scene.SendMessage("OnApplicationQuit");
		Server.Dispose();
		PlayRealManager.Instance = null;
	}
}

// Stand-in for the game's Scalable Server, which is not here: a plain server on 127.0.0.1 that
// reads the client's framing (a 4-byte big-endian length, then a protobuf Packet), prints each
// request it receives, and answers as the server would from what it received. It knows only its
// connected players, their sessions and the games created through it. Tests run it in-process.
using com.zenmerix;
using com.zenmerix.@async;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using TorsaNix.Network.ScalableServer;
using TorsaNix.Utils;

namespace ScalableServerStandIn
{
	public class StandInServer : IDisposable
	{
		const string LogModuleName = "ScalableServer";

		class Client
		{
			public TcpClient Tcp;
			public Stream Stream;
			public Player Player;
			public string Name;
		}

		readonly TcpListener _listener;
		readonly X509Certificate2 _certificate;
		readonly TorsaNixSerializer _serializer = new TorsaNixSerializer();
		readonly List<Client> _clients = new List<Client>();
		readonly Dictionary<long, Player> _sessions = new Dictionary<long, Player>();
		readonly Dictionary<long, GameCreatedRequest> _games = new Dictionary<long, GameCreatedRequest>();
		long _lastId;

		/// <summary>Each message received, once printed and before it is answered.</summary>
		public event Action<Message> Received;

		/// <summary>Listens on 127.0.0.1 at the port (0 for any free one), over TLS with a self-signed certificate made now.</summary>
		public StandInServer(int port, bool useTls)
		{
			if (useTls)
				_certificate = CreateCertificate();
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			_ = AcceptAsync();
		}

		public int Port
		{
			get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
		}

		/// <summary>What NetworkParameters.PinPublicKeys must hold to trust this server over TLS.</summary>
		public string PublicKey
		{
			get { return _certificate?.GetPublicKeyString(); }
		}

		static X509Certificate2 CreateCertificate()
		{
			using (RSA key = RSA.Create(2048))
			{
				CertificateRequest request = new CertificateRequest("CN=ScalableServerStandIn", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
				{
					return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
				}
			}
		}

		async Task AcceptAsync()
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = await _listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = ServeAsync(new Client { Tcp = tcp, Stream = tcp.GetStream() });
			}
		}

		async Task ServeAsync(Client client)
		{
			try
			{
				if (_certificate != null)
				{
					SslStream ssl = new SslStream(client.Stream);
					await ssl.AuthenticateAsServerAsync(_certificate);
					client.Stream = ssl;
				}
				lock (_clients)
					_clients.Add(client);

				byte[] header = new byte[4];
				while (await client.Stream.ReadAtLeastAsync(header, 4, false) == 4)
				{
					byte[] body = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
					await client.Stream.ReadExactlyAsync(body);
					Packet packet = (Packet)_serializer.Deserialize(new MemoryStream(body), null, typeof(Packet));
					if (!Answer(client, packet.payload))
						break;
				}
			}
			catch (Exception e)
			{
				GalterixLogger.Warning(LogModuleName, "Connection ended: " + e.Message);
			}
			Close(client);
		}

		/// <summary>Answers a request; false when the client disconnects.</summary>
		bool Answer(Client client, Message message)
		{
			object request = AsyncMessageHelper.GetRequestByMessage(message);
			GalterixLogger.Info(LogModuleName, ServerConnection.GetLogMessageFromPayload(message.request_number, ServerConnection.GetRequestType(request)), Reflection.HashtableFromObject(request, null, 30u));
			Received?.Invoke(message);

			Message answer = new Message { request_number = message.request_number };
			switch (request)
			{
				case AsyncAuthRequest auth:
					answer.async_connected_request = Authenticate(client, auth);
					break;
				case PingRequest ping:
					answer.ping_request = new PingRequest { timestamp = ping.timestamp };
					break;
				case EngageGameWithFriendsRequest engage:
					answer.game_created_request = CreateGame(engage.configuration);
					break;
				case LobbyCreateGameRequest create:
					answer.game_created_request = CreateGame(create.configuration);
					break;
				case CommitActionRequest commit:
					StatusReport report = new StatusReport { game_id = commit.game_id, data = commit.next_state };
					report.players.Add(client.Player);
					report.next_player_ids.AddRange(commit.next_player_ids);
					answer.game_status_report_request = new GameStatusReportRequest();
					answer.game_status_report_request.reports.Add(report);
					break;
				case MulticastDataRequest data:
					answer.client_data_request = new ClientDataRequest { data = data.data };
					break;
				case MulticastChatRequest chat:
					answer.client_chat_request = new ClientChatRequest { text = chat.text };
					break;
				case EnterLobbyRequest _:
					Send(client, new Message { request_number = message.request_number, lobby_entered_request = new LobbyEnteredRequest() });
					Send(client, new Message { request_number = message.request_number, lobby_player_list_request = new LobbyPlayerListRequest { player_list = Zlib(LobbyPlayers()) } });
					answer.lobby_game_list_request = new LobbyGameListRequest { game_list = Zlib(LobbyGames()) };
					break;
				case ExitLobbyRequest _:
					answer.lobby_exited_request = new LobbyExitedRequest();
					break;
				case AsyncDisconnectRequest _:
					return false;
				default:
					return true;
			}
			Send(client, answer);
			return true;
		}

		/// <summary>A new session and player, or those of the session that the request carries.</summary>
		AsyncConnectedRequest Authenticate(Client client, AsyncAuthRequest auth)
		{
			lock (_sessions)
			{
				Session session = auth.session;
				Player player;
				if (session == null || !_sessions.TryGetValue(session.id, out player))
				{
					session = new Session { id = ++_lastId };
					player = new Player { id = (int)++_lastId, w_w_w_id = (int)++_lastId };
					_sessions.Add(session.id, player);
				}
				client.Player = player;
				client.Name = auth.name;
				return new AsyncConnectedRequest { session = session, player = player };
			}
		}

		GameCreatedRequest CreateGame(GameConfiguration configuration)
		{
			lock (_games)
			{
				GameCreatedRequest game = new GameCreatedRequest { game_id = ++_lastId, configuration = configuration };
				_games.Add(game.game_id, game);
				return game;
			}
		}

		SmallPlayer[] LobbyPlayers()
		{
			lock (_clients)
				return _clients.Where(c => c.Player != null).Select(c => new SmallPlayer { id = c.Player.id, name = c.Name }).ToArray();
		}

		GameList LobbyGames()
		{
			GameList list = new GameList();
			lock (_games)
				list.game_ids.AddRange(_games.Keys);
			return list;
		}

		/// <summary>zlib data: the client skips its 2-byte header and inflates the rest.</summary>
		byte[] Zlib(object value)
		{
			MemoryStream packed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				_serializer.Serialize(zlib, value);
			}
			return packed.ToArray();
		}

		/// <summary>A packet as ServerConnection reads it: its length, big-endian, then its bytes.</summary>
		public byte[] Frame(Message message)
		{
			MemoryStream body = new MemoryStream();
			_serializer.Serialize(body, new Packet { payload = message });
			byte[] frame = new byte[4 + body.Length];
			BinaryPrimitives.WriteInt32BigEndian(frame, (int)body.Length);
			body.ToArray().CopyTo(frame, 4);
			return frame;
		}

		/// <summary>Sends a packet to every connected client.</summary>
		public void Send(Message message)
		{
			Send(Frame(message));
		}

		/// <summary>Writes the bytes as they are to every connected client, in one write each.</summary>
		public void Send(byte[] bytes)
		{
			lock (_clients)
			{
				foreach (Client client in _clients)
					Write(client, bytes);
			}
		}

		void Send(Client client, Message message)
		{
			Write(client, Frame(message));
		}

		static void Write(Client client, byte[] bytes)
		{
			lock (client)
			{
				client.Stream.Write(bytes);
				client.Stream.Flush();
			}
		}

		void Close(Client client)
		{
			lock (_clients)
				_clients.Remove(client);
			client.Tcp.Close();
		}

		/// <summary>Closes every client connection and goes on listening.</summary>
		public void DropClients()
		{
			lock (_clients)
			{
				foreach (Client client in _clients.ToArray())
					Close(client);
			}
		}

		public void Dispose()
		{
			_listener.Stop();
			DropClients();
		}
	}
}

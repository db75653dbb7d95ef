/*
 * Keeps one TCP connection to a game server, optionally wrapped in SSL with public-key pinning.
 * Connect resolves the host and starts an asynchronous connect. Once the first packet has been
 * written, a read loop reassembles length-prefixed frames from a shared byte buffer, deserializes
 * each into a Packet and passes it to PacketProcessor, which logs it and queues the matching
 * public event on EventManager. Outgoing calls build a Packet with a request number and one
 * request field, log it with sensitive fields left out, and hand it to SendToServer, which adds a
 * 4-byte length and writes asynchronously. ConnectionState is shared by the socket callbacks and
 * two timers: one pings while authenticated, the other drives up to ten reconnection attempts
 * after a loss.
 */
using TorsaNix.Foundation;
using TorsaNix.Utils;
using com.zenmerix;
using @async = com.zenmerix.@async;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using UnityEngine;

using NetworkParameters = TorsaNix.Network.NetworkParameters;

namespace TorsaNix.Network.ScalableServer
{
	public class ServerConnection : IDisposable
	{
		/// <summary>
		/// Base module name for log entries; LogPayload appends ".receiver" or ".sender" to it,
		/// while AuthenticateUser writes "AsyncServer.sender" as a literal, so changing this value
		/// splits those entries apart.
		/// </summary>
		public const string DebugModuleName = "AsyncServer";

		/// <summary>
		/// When true, ReceiveCallback dumps each completed frame's payload as hex before it is
		/// deserialized.
		/// </summary>
		public bool LogPacketEnabled     = false;
		/// <summary>
		/// When true, every read dumps the whole receive buffer as hex, including bytes of frames
		/// that are not yet complete.
		/// </summary>
		public bool LogAllBytesEnabled   = false;
		/// <summary>
		/// Set by Dispose; SendToServer then drops every packet silently instead of throwing.
		/// </summary>
		public bool IsQuitting = false;

		/// <summary>
		/// Receive-side reassembly state, replaced by a fresh instance on each Connect. Bytes holds
		/// raw stream bytes starting at the next unprocessed frame, and ComputeStateReceive derives
		/// the other fields from it.
		/// </summary>
		public class BufferPacket
		{
			/// <summary>
			/// Null while fewer than four header bytes are buffered or the header reads zero; 0
			/// once a whole frame is buffered; otherwise the number of bytes still missing.
			/// </summary>
			public int? BytesToRead = null;
			public List<byte> Bytes = new List<byte>();
			/// <summary>
			/// Payload length read from the 4-byte big-endian header, not counting the header
			/// itself.
			/// </summary>
			public int? PacketSize = null;
			/// <summary>
			/// The current frame's payload as a read-only stream over a copy of the buffered bytes;
			/// LogPacket reads it first, then the deserializer.
			/// </summary>
			public MemoryStream StreamPacket =null;
		}

		private IPEndPoint _endPoint;
		/// <summary>
		/// Replaced on every Connect; ConnectCallback wraps it in _networkStream.
		/// </summary>
		public  Socket     _socket;

		/// <summary>
		/// Only built when UseSSL is true; sends and reads then go through it instead of
		/// _networkStream.
		/// </summary>
		private SslStream _sslStream;
		private NetworkStream _networkStream;
		/// <summary>
		/// False until the first write on this connection completes; SendCallback then sets it and
		/// starts the single receive loop. Connect and CloseConnection reset it.
		/// </summary>
		private bool _allreadySent = false;

		private NetworkParameters _networkParameters;

		private BufferPacket _bufferPacket = new BufferPacket();

		/// <summary>
		/// System.Timers.Timer fires on a thread-pool thread every PingDelay seconds;
		/// TimerPing_Elapsed sends a ping only while Authenticated.
		/// </summary>
		private Timer _timerPing;
		/// <summary>
		/// Exists only while a reconnection is in progress; its presence also tells
		/// DisconnectedFromServer and Reconnect that retries are already running.
		/// </summary>
		private Timer _timerReconnect;

		/// <summary>
		/// Limit on counted ticks: with 10, ticks 1 to 10 each may call Connect and the 11th gives
		/// up and raises CantReconnectToServerEvent.
		/// </summary>
		private int _maxReconnectionAttempt = 10;
		private int _reconnectionAttempt;
		/// <summary>
		/// Set by Reconnect and cleared only when the server answers the re-sent authentication, so
		/// the ConnectedToServerEvent handler knows to authenticate again.
		/// </summary>
		private bool _forceReconnection;
		/// <summary>
		/// Set by Disconnect so the server closing the socket afterwards does not start a
		/// reconnection; cleared by Connect.
		/// </summary>
		private bool _disconnecting;



		/// <summary>
		/// Shared by socket callbacks, timers and callers. Several checks compare with &lt;
		/// Connected, so every state ordered before Connected in the enum counts as unusable.
		/// WaitingAuthentication is only read in this class, never set.
		/// </summary>
		public ConnectionState ConnectionState = ConnectionState.NotInitialized;

		/// <summary>
		/// Serializes outgoing packets and game data, and deserializes incoming frames and inflated
		/// lobby lists.
		/// </summary>
		public TorsaNixSerializer GameDataModel = new TorsaNixSerializer();

		/// <summary>
		/// Subscribes its own handlers to two events, so that during a reconnection a new
		/// connection authenticates again and the server's reply ends the reconnection; Dispose
		/// removes them. No connection is made until Connect.
		/// </summary>
		public ServerConnection(NetworkParameters networkParameters)
		{
			_networkParameters = networkParameters;

			ConnectedToServerEvent += ServerConnection_ConnectedToServerEvent;
			AsyncConnectedEvent += ServerConnection_AsyncConnectedEvent;

		}

		/// <summary>
		/// Session taken from the last AsyncConnectedRequest; AuthenticateUser sends it back, so it
		/// is null on the first authentication.
		/// </summary>
		private async.Session _lastSession;
		/// <summary>
		/// None of these events is invoked directly: when subscribed, each is queued on
		/// EventManager.Instance, and its handlers run when that queue dispatches it.
		/// </summary>
		public event System.Action ConnectedToServerEvent;
		public event System.Action DisconnectedFromServerEvent;
		public event System.Action ReconnectedToServerEvent;
		public event System.Action CantReconnectToServerEvent;
		/// <summary>
		/// Each typed event carries one payload of an incoming packet and is raised from
		/// PacketProcessor.
		/// </summary>
		public event System.Action<com.zenmerix.async.AsyncConnectedRequest>                 AsyncConnectedEvent;
		public event System.Action<com.zenmerix.async.AsyncConnectionErrorRequest>           AsyncConnectionErrorEvent;
		public event System.Action<com.zenmerix.async.GameCreatedRequest>                    GameCreatedEvent;
		public event System.Action<com.zenmerix.async.ActionRequiredRequest>                 ActionRequiredEvent;
		public event System.Action<com.zenmerix.async.StatusReport>                          GameStatusReportEvent;
		public event System.Action<List<com.zenmerix.async.StatusReport>>                    GameStatusReportAllEvent;
		public event System.Action<com.zenmerix.async.InvitationAnsweredRequest>             InvitationAnsweredEvent;
		public event System.Action<com.zenmerix.async.PlayerPresenceUpdateRequest>           PlayerPresenceUpdatedEvent;
		public event System.Action<com.zenmerix.async.LobbyPlayerInfoRequest>                LobbyPlayerInfoEvent;
		public event System.Action<com.zenmerix.async.PlayerInfoRequest>                     PlayerInfoEvent;
		public event System.Action<com.zenmerix.async.PingRequest>                           PingEvent;
		public event System.Action<com.zenmerix.async.AsyncBuddyListContentRequest>          AsyncBuddyListContentEvent;
		public event System.Action<com.zenmerix.async.ActionCommitedRequest>                 ActionCommitedEvent;
		public event System.Action<com.zenmerix.async.PlayerReplacedRequest>                 PlayerReplacedEvent;
		public event System.Action<com.zenmerix.async.GameAbortedRequest>                    GameAbortedEvent;
		public event System.Action<com.zenmerix.async.PlayerTimeoutRequest>                  PlayerTimeoutEvent;
		public event System.Action<com.zenmerix.async.ClientDataRequest>                     ClientDataEvent;
		public event System.Action<com.zenmerix.async.GameOutcomeRequest>                    GameOutcomeEvent;
		public event System.Action<com.zenmerix.async.GameForfeitedRequest>                  GameForfeitedEvent;
		public event System.Action<com.zenmerix.async.LobbyEnteredRequest>                   LobbyEnteredEvent;
		public event System.Action<List<com.zenmerix.async.SmallPlayer>>                     LobbyPlayerListEvent;
		public event System.Action<com.zenmerix.async.GameList>                              LobbyGameListEvent;
		public event System.Action<com.zenmerix.async.LobbyExitedRequest>                   LobbyExitedEvent;
		public event System.Action<com.zenmerix.async.ClientChatRequest>                     ClientChatEvent;
		public event System.Action<com.zenmerix.async.ClientChatHistoryRequest>              ClientChatHistoryEvent;
		public event System.Action<com.zenmerix.async.AsyncIgnoreListContentRequest>         AsyncIgnoreListContentEvent;
		public event System.Action<com.zenmerix.async.LobbyGameCreatedRequest>               LobbyGameCreatedEvent;
		public event System.Action<com.zenmerix.async.LobbyJoinDeniedRequest>                LobbyJoinDeniedEvent;
		public event System.Action<com.zenmerix.async.LobbyNewPlayerRequest>                 LobbyNewPlayerEvent;
		public event System.Action<com.zenmerix.async.LobbyPlayerLeftGameRequest>            LobbyPlayerLeftGameEvent;
		public event System.Action<com.zenmerix.async.ErrorRequest>                          ErrorEvent;
        public event System.Action<com.zenmerix.async.ClientChatBlockedRequest>              ClientChatBlockedEvent;
        public event System.Action<com.zenmerix.async.ServerStatisticsRequest>               ServerStatisticsEvent;
		public event System.Action<com.zenmerix.async.AsyncDeviceUnlinkedRequest>            AsyncDeviceUnlinkedEvent;
		public event System.Action<com.zenmerix.async.AsyncBuddyPresencePartialUpdateRequest> AsyncBuddyPresencePartialUpdateEvent;
		public event System.Action<com.zenmerix.async.AsyncBuddyAddedRequest>                AsyncBuddyAddedEvent;
		public event System.Action<com.zenmerix.async.AsyncBuddyRemovedRequest>              AsyncBuddyRemovedEvent;
        public event System.Action<com.zenmerix.async.ClocksStatusRequest>                   ClocksStatusEvent;
		public event System.Action<com.zenmerix.async.AsyncIgnoreAddedRequest>               AsyncIgnoreAddedEvent;
		public event System.Action<com.zenmerix.async.AsyncIgnoreRemovedRequest>             AsyncIgnoreRemovedEvent;
        public event System.Action<com.zenmerix.async.GameObservedRequest>                   GameObservedEvent;

		#region Connection

		/// <summary>
		/// Tears down any earlier streams and socket, starts an asynchronous connect whose outcome
		/// ConnectCallback handles, and restarts the ping timer. Dns.GetHostEntry blocks the caller
		/// and throws if the name cannot be resolved.
		/// </summary>
		public void Connect()
		{
			IPHostEntry hostEntry = Dns.GetHostEntry(_networkParameters.HostName);
			// Only the first resolved address is tried; its family, IPv4 or IPv6, decides the
			// socket family below and the logged protocol.
			IPAddress ipAddress = hostEntry.AddressList[0];

			GalterixLogger.Info(DebugModuleName, "Connecting to Scalable Server", new Hashtable() {
				{ 	"internet_protocol",	string.Format("IPv{0}", ipAddress.AddressFamily == AddressFamily.InterNetworkV6 ? "6" : "4") 	},
				{ 	"host_name"			,	_networkParameters.HostName 																	},
				{ 	"host_port"			,	_networkParameters.HostPort																		}
			});

			_endPoint = new IPEndPoint(ipAddress, _networkParameters.HostPort);

			// The old streams wrap the old socket and go first; the SslStream was built to leave
			// the NetworkStream open, so each is disposed on its own.
			if (_sslStream != null)
				_sslStream.Dispose();
			if (_networkStream != null)
				_networkStream.Dispose();
			if (_socket != null)
				_socket.Close();
			_socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

			// Set before BeginConnect, so a fast completion that sets Connected cannot be
			// overwritten afterwards, and reconnection ticks wait instead of starting another
			// attempt.
			ConnectionState = ConnectionState.WaitingConnection;

			_socket.BeginConnect(_endPoint, ConnectCallback, _socket);

			// Nothing reads _bufferPacket before the first write completes, and writing needs the
			// connect to finish, so resetting after BeginConnect still comes before any read of
			// the new connection.
			_allreadySent = false;
			_disconnecting = false;
			_bufferPacket = new BufferPacket();

			// Starting Timer to send ping every X seconds, X given by server connection
			if (_timerPing != null)
				_timerPing.Dispose();
			// PingDelay is in seconds while Timer takes milliseconds; for example 30 becomes
			// 30000.
			_timerPing = new Timer(_networkParameters.PingDelay * 1000);
			_timerPing.Elapsed += TimerPing_Elapsed;
			_timerPing.Enabled = true;
		}

		/// <summary>
		/// Certificate callback for the SslStream. It accepts the server only when the hex string
		/// from GetPublicKeyString equals one entry of PinPublicKeys exactly, using an ordinal,
		/// case-sensitive comparison. The decision rests on that comparison alone; the chain and
		/// sslPolicyErrors are not consulted, and an empty pin list rejects every server.
		/// </summary>
		public bool PinPublicKey(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (certificate == null)
			{
				return false;
			}
			String pk = certificate.GetPublicKeyString();
			for (int i = 0; i < _networkParameters.PinPublicKeys.Length; ++i)
			{
				if (pk.Equals(_networkParameters.PinPublicKeys[i]))
				{
					return true;
				}
			}

			Debug.LogError("The public key do not correspond to the key received from the server");

			return false;
		}

		/// <summary>
		/// Runs on a thread-pool thread when BeginConnect finishes. It completes the connect,
		/// builds the stream layers and, with SSL, runs the handshake synchronously here. Only
		/// after all of that succeeds does the state become Connected and ConnectedToServerEvent
		/// get queued. Any failure, including a rejected certificate, sets NotConnected and goes
		/// through DisconnectedFromServer.
		/// </summary>
		private void ConnectCallback(IAsyncResult ar)
		{
			try
			{
				Socket socket = (Socket) ar.AsyncState;
				socket.EndConnect(ar);

				// ssl stream
				_networkStream = new NetworkStream(_socket);
				if (_networkParameters.UseSSL)
				{
					// The second argument leaves _networkStream open when the SslStream is
					// disposed; PinPublicKey decides whether the server certificate is accepted.
					_sslStream = new SslStream(_networkStream, true, PinPublicKey);

					_sslStream.AuthenticateAsClient("always_wrong");
				}
				ConnectionState = ConnectionState.Connected;

				if (ConnectedToServerEvent != null)
				{
					EventManager.Instance.QueueEvent(ConnectedToServerEvent);
				}
			}
			catch (Exception e)
			{
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);

				ConnectionState = ConnectionState.NotConnected;
				DisconnectedFromServer();
			}
		}

		/// <summary>
		/// Common path for every detected connection loss: it queues DisconnectedFromServerEvent
		/// and starts a reconnection, unless the guard below returns first.
		/// </summary>
		private void DisconnectedFromServer()
		{
			// The server also closes a connection that the client asked to disconnect. While
			// reconnecting, the reconnection timer retries, until it stops once connected.
			if ((_forceReconnection && _timerReconnect != null) || _disconnecting)
				return;

			GalterixLogger.Warning(DebugModuleName, "Disconnected from the server");

			if (DisconnectedFromServerEvent != null)
			{
				EventManager.Instance.QueueEvent(DisconnectedFromServerEvent);
			}

			Reconnect();
		}

		/// <summary>
		/// Public way to force a reconnection, also used after each loss. While a reconnection
		/// timer runs, the guard makes repeated calls do nothing, so the attempt count is not
		/// reset.
		/// </summary>
		public void Reconnect()
		{
			if (_forceReconnection && _timerReconnect != null)
				return;

			_forceReconnection = true;

			// NotConnected lets the first tick call Connect.
			ConnectionState = ConnectionState.NotConnected;

			StartTimerReconnect();
		}

		/// <summary>
		/// Creates the timer only if none exists, resets the attempt count, and runs the first tick
		/// at once instead of after AutoReconnectDelay seconds.
		/// </summary>
		private void StartTimerReconnect()
		{
			if (_timerReconnect == null)
			{
				_reconnectionAttempt = 0;
				_timerReconnect      = new Timer(_networkParameters.AutoReconnectDelay * 1000);
				_timerReconnect.Elapsed += _timerReconnect_Elapsed;
				_timerReconnect.Start();
				_timerReconnect_Elapsed(null, null);
			}
		}

		/// <summary>
		/// Calling it twice does nothing more; nulling the field is what lets a later Reconnect
		/// start a new series.
		/// </summary>
		private void StopTimerReconnect()
		{
			if (_timerReconnect != null)
			{
				_timerReconnect.Stop();
				_timerReconnect.Dispose();
				_timerReconnect = null;
			}
		}

		/// <summary>
		/// Each tick may start one attempt. With AutoReconnectDelay 5, for example, attempt 1 runs
		/// immediately and later ticks come every 5 seconds. A tick that finds a connect still
		/// pending is skipped without being counted, so the total wait can exceed ten times the
		/// delay.
		/// </summary>
		private void _timerReconnect_Elapsed(object sender, ElapsedEventArgs e)
		{
			// A tick that finds Connected demotes it, so the code below counts an attempt and
			// calls Connect, which replaces that connection.
			if (ConnectionState == ConnectionState.Connected)
				ConnectionState = ConnectionState.NotConnected;

			// A connect is still in flight: skip this tick without using up an attempt.
			if (ConnectionState == ConnectionState.WaitingConnection || ConnectionState == ConnectionState.WaitingAuthentication)
				return;

			if (_reconnectionAttempt >= _maxReconnectionAttempt)
			{
				GalterixLogger.Error(DebugModuleName, "Can't reconnect to the server", new Hashtable() {
					{   "trials_count",	_maxReconnectionAttempt }
				});

				StopTimerReconnect();

				if (CantReconnectToServerEvent != null)
				{
					EventManager.Instance.QueueEvent(CantReconnectToServerEvent);
				}

				return;
			}

			_reconnectionAttempt++;
			GalterixLogger.Warning(DebugModuleName, "Reconnection attempt", new Hashtable() {
				{   "trial",	_reconnectionAttempt },
				{   "max_trials",	_maxReconnectionAttempt }
			});

			// Only NotConnected starts a connect; a tick in any other state that reaches here is
			// counted without one.
			if (ConnectionState == ConnectionState.NotConnected)
			{
				Connect();
			}
		}

		/// <summary>
		/// Queued reaction to a successful connect. During a reconnection it stops the retry timer
		/// and re-sends authentication. On an ordinary connect it does nothing, so no
		/// authentication is sent from here.
		/// </summary>
		private void ServerConnection_ConnectedToServerEvent()
		{
			if (_forceReconnection)
			{
				GalterixLogger.Debug(DebugModuleName, "Reconnection : Connected to server");
				StopTimerReconnect();
				AuthenticateUser();
			}
		}

		/// <summary>
		/// Queued reaction to the server accepting authentication. It records Authenticated, which
		/// enables pings, and keeps the session for a later re-authentication. If this ends a
		/// reconnection, it clears the flag and queues ReconnectedToServerEvent.
		/// </summary>
		private void ServerConnection_AsyncConnectedEvent(async.AsyncConnectedRequest obj)
		{
			ConnectionState     = ConnectionState.Authenticated;
			_lastSession        = obj.session;
            
			if (_forceReconnection)
			{
				GalterixLogger.Debug(DebugModuleName, "Reconnection : Authenticated");
				_forceReconnection = false;

				if (ReconnectedToServerEvent != null)
				{
					EventManager.Instance.QueueEvent(ReconnectedToServerEvent);
				}
			}
		}
        #endregion

        /// <summary>
        /// Frames a packet as a 4-byte big-endian payload length followed by the serialized packet,
        /// and writes it asynchronously on the SSL or plain stream. After Dispose it returns
        /// silently. Below Connected it throws to the caller, because that check sits outside the
        /// try. Inside the try, IO errors start the disconnection path and other errors are only
        /// logged. callBackSent runs from SendCallback once the write completes.
        /// </summary>
        private void SendToServer(async.Packet packet, System.Action callBackSent = null)
		{
			if (IsQuitting)
				return;

			if (ConnectionState < ConnectionState.Connected)
				throw new Exception("Not authenticated to game server");

			try
			{
				StateObject state = new StateObject();

				state.CallbackSent  = callBackSent;

				if (_networkParameters.UseSSL)
				{
					state.WorkStream    = _sslStream;
				}
				else
				{
					state.WorkStream = _networkStream;
				}

				// Serialize msg
				byte[] data;
				using (MemoryStream ms = new MemoryStream())
				{
					GameDataModel.Serialize(ms, packet);
					data = ms.ToArray();
				}

				// header
				byte[] header = BitConverter.GetBytes(data.Length);
				Array.Reverse(header);

				// One buffer holds header and payload, so a single write carries the whole frame.
				byte[] datas            = new byte[data.Length + 4];

				Array.Copy(header, 0, datas, 0, 4);
				Array.Copy(data, 0, datas, 4, data.Length);

				state.WorkStream.BeginWrite(datas, 0, datas.Length, SendCallback, state);
			}
			catch (IOException ex)
			{
				GalterixLogger.LogException(ex, DebugModuleName, GalterixLogger.Severity.Error);

				DisconnectedFromServer();
			}
			catch (Exception e)
			{
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);
			}
		}

		/// <summary>
		/// Completes a write on an I/O thread. A completion arriving after the state dropped below
		/// Connected is ignored, callback included. The caller's callback runs before the receive
		/// loop may start, so Disconnect's callback can close the connection first; Receive then
		/// returns at once.
		/// </summary>
		private void SendCallback(IAsyncResult ar)
		{
			if (ConnectionState < ConnectionState.Connected)
				return;

			try
			{
				StateObject state = (StateObject) ar.AsyncState;
				state.WorkStream.EndWrite(ar);

				if (state.CallbackSent != null)
				{
					state.CallbackSent();
				}

				// Send request, start to do a receive async
				if (_allreadySent == false)
				{
					// Set before Receive so that only the first completed write starts a read
					// loop; later writes find it true.
					_allreadySent = true;

					Receive();
				}
			}
			catch (IOException ex)
			{
				GalterixLogger.LogException(ex, DebugModuleName, GalterixLogger.Severity.Error);

				DisconnectedFromServer();
			}
			catch (Exception e)
			{
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);
			}
		}

		/// <summary>
		/// Per-operation state passed through BeginWrite or BeginRead: the stream in use and either
		/// the callback to run once sent or, for reads, the 256-byte buffer that read fills.
		/// </summary>
		public class StateObject
		{
			public byte[] Buffer = new byte[BufferSize];

			public Action CallbackSent;

			public Stream WorkStream;

			public const int BufferSize = 256;
		}

		/// <summary>
		/// Starts one asynchronous read of up to BufferSize bytes; ReceiveCallback calls it again
		/// after each read, which forms the loop. Nothing is read once the state is below
		/// Connected.
		/// </summary>
		private void Receive()
		{
			if (ConnectionState < ConnectionState.Connected)
				return;

			try
			{
				StateObject state = new StateObject();

				if (_networkParameters.UseSSL)
				{
					state.WorkStream = _sslStream;
				}
				else
				{
					state.WorkStream = _networkStream;
				}

				state.WorkStream.BeginRead(state.Buffer, 0, StateObject.BufferSize, ReceiveCallback, state);
			}
			catch (IOException ex)
			{
				GalterixLogger.LogException(ex, DebugModuleName, GalterixLogger.Severity.Error);

				DisconnectedFromServer();
			}
			catch (Exception e)
			{
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);
			}
		}

		/// <summary>
		/// Appends each read to _bufferPacket.Bytes, processes every complete frame now buffered in
		/// order, then starts the next read. For example, a 300-byte payload needs 304 bytes. After
		/// a first 256-byte read BytesToRead is 48. After a second read 512 bytes are buffered and
		/// BytesToRead is 0, so the loop handles the frame and 208 bytes remain for the next one.
		/// </summary>
		private void ReceiveCallback(IAsyncResult ar)
		{
			if (ConnectionState < ConnectionState.Connected)
				return;

			try
			{
				StateObject state = (StateObject) ar.AsyncState;

				int bytesRead = state.WorkStream.EndRead(ar);
				// A zero-byte read means the server closed the stream; raising IOException sends
				// it down the same reconnection path as a socket error.
				if (bytesRead == 0)
					throw new IOException("The server closed the connection");
				if (bytesRead > 0)
				{
					for (int i = 0; i < bytesRead; ++i)
					{
						_bufferPacket.Bytes.Add(state.Buffer[i]);
					}
					ComputeStateReceive(_bufferPacket);
				}

				if (LogAllBytesEnabled)
				{
					LogAllBytes();
				}

				// One read can hold several frames, so this repeats until less than a full frame
				// remains, which ComputeStateReceive signals with a positive or null BytesToRead.
				while (_bufferPacket.BytesToRead == 0)
				{
					// The payload starts after the 4 header bytes. ToArray copies the buffer, so
					// removing bytes below does not disturb this stream.
					_bufferPacket.StreamPacket = new MemoryStream(_bufferPacket.Bytes.ToArray(), 4, (int) _bufferPacket.PacketSize, false, true);

					if (LogPacketEnabled)
					{
						LogPacket();
					}

					// The frame is removed and the state recomputed for the next frame before this
					// one is deserialized, so a deserialization failure still leaves the buffer
					// aligned on the following frame.
					_bufferPacket.Bytes.RemoveRange(0, (int)_bufferPacket.PacketSize + 4);

					ComputeStateReceive(_bufferPacket);

					async.Packet rawPacket = (async.Packet)GameDataModel.Deserialize(_bufferPacket.StreamPacket, null, typeof(async.Packet));

					PacketProcessor(rawPacket);
				}

				// Stops the loop if the connection was closed while these frames were handled.
				if (ConnectionState < ConnectionState.Connected)
					return;

				// loop
				Receive();
			}
			catch (IOException ex)
			{
				GalterixLogger.LogException(ex, DebugModuleName, GalterixLogger.Severity.Error);

				DisconnectedFromServer();

			}
			catch (Exception e)
			{
				// Any other error, such as a frame that fails to deserialize, is logged with
				// buffer and packet dumps, and reading continues on the same connection without
				// that frame.
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);

				LogAllBytes();

				LogPacket();

				Receive();
			}
		}

		/// <summary>
		/// Derives PacketSize and BytesToRead from the buffered bytes and must run after every
		/// change to Bytes. With fewer than four bytes or a zero header, GetSize returns null. Null
		/// then flows through the arithmetic, so BytesToRead stays null and no frame is taken.
		/// </summary>
		private void ComputeStateReceive(BufferPacket bufferPacket)
		{
			lock (bufferPacket)
			{
				bufferPacket.PacketSize = GetSize(bufferPacket.Bytes.ToArray());

				// A first header byte of 0x80 or more makes GetSize negative, and sizes above
				// int.MaxValue - 4 would overflow when 4 is added. Both cases clear the buffer and
				// raise IOException, which ReceiveCallback treats as a lost connection.
				if (bufferPacket.PacketSize < 0 || bufferPacket.PacketSize > int.MaxValue - 4)
				{
					bufferPacket.Bytes.Clear();
					bufferPacket.PacketSize = null;
					bufferPacket.BytesToRead = null;
					throw new IOException("Invalid packet size received from server");
				}

				// Total frame length including the header; for example, PacketSize 300 gives 304
				// before the buffered count is subtracted.
				bufferPacket.BytesToRead = bufferPacket.PacketSize + 4;

				if (bufferPacket.BytesToRead > 0)
				{
					bufferPacket.BytesToRead = bufferPacket.BytesToRead - bufferPacket.Bytes.Count;
					if (bufferPacket.BytesToRead < 0)
					{
						// More than one frame is buffered. 0 still marks the current one as
						// complete, and the extra bytes stay for the next.
						bufferPacket.BytesToRead = 0;
					}
				}
			}
		}

		#region Log

		/// <summary>
		/// Hex dump of the current frame's payload when BytesToRead is 0, otherwise a note that the
		/// frame is incomplete. Output goes through lambdas, so the strings are built only when the
		/// logger uses them.
		/// </summary>
		private void LogPacket()
		{
			GalterixLogger.Debug(DebugModuleName, "Log packet - Start");

			if (_bufferPacket.BytesToRead == 0)
			{
				GalterixLogger.Debug(DebugModuleName, () => string.Format("Packet received - size : {0}\n", _bufferPacket.PacketSize.ToString()));

				if (_bufferPacket.StreamPacket != null)
				{
					StringBuilder strBuilder = new StringBuilder();

					for (int i = 0; i < _bufferPacket.StreamPacket.Length; i++)
					{
						int value = _bufferPacket.StreamPacket.ReadByte();
						strBuilder.Append(value.ToString("X2") + " ");
					}
					// Rewinds to the payload start, so the deserializer that runs afterwards still
					// reads the whole frame.
					_bufferPacket.StreamPacket.Seek(0, SeekOrigin.Begin);
					GalterixLogger.Debug(DebugModuleName, () => strBuilder.ToString());
				}
			}
			else
			{
				GalterixLogger.Debug(DebugModuleName, "Packet not completed");
			}

			GalterixLogger.Debug(DebugModuleName, "Log packet - End");
		}

		/// <summary>
		/// Logs the buffered byte count, the bytes still missing when known, and a hex dump of
		/// everything in Bytes, which may span several frames or a partial one.
		/// </summary>
		private void LogAllBytes()
		{
			Hashtable hash = new Hashtable()
			{
				{ "size", _bufferPacket.Bytes.Count }
			};
			if (_bufferPacket.BytesToRead != null)
			{
				hash.Add("remaining_bytes", _bufferPacket.BytesToRead.ToString());
			}
			GalterixLogger.Debug(DebugModuleName, "Bytes received", hash);
			if (_bufferPacket.Bytes.Count > 0)
			{
				StringBuilder strBuilder = new StringBuilder();

				for (int i = 0; i < _bufferPacket.Bytes.Count; i++)
				{
					strBuilder.Append(_bufferPacket.Bytes[i].ToString("X2") + " ");
				}

				GalterixLogger.Debug(DebugModuleName, () => strBuilder.ToString());
			}

			GalterixLogger.Debug(DebugModuleName, "Log all bytes - End");
		}

		/// <summary>
		/// Produces text such as "Request 511-WhatsNewPussycatRequest".
		/// </summary>
		public static string GetLogMessageFromPayload(int requestNumber, string requestType)
		{
			return string.Format("Request {0}-{1}", requestNumber, requestType);
		}

		/// <summary>
		/// Keeps the text after the last dot of request.ToString(). For a type with the default
		/// ToString this is the short type name, so com.zenmerix.async.PingRequest gives
		/// PingRequest. Null gives "null", and text without a dot is returned whole.
		/// </summary>
		public static string GetRequestType(object request)
		{
			string requestType = request != null ? request.ToString() : "null";

			int index = requestType.LastIndexOf(".");

			if (index != -1)
			{
				requestType = requestType.Substring(index + 1, requestType.Length - index - 1);
			}
			return requestType;
		}

		/// <summary>
		/// Logs a request's fields as a hashtable under the sender or receiver module name. "pass"
		/// and "password" are always left out, and "data" too outside debug builds. When the caller
		/// passes a set, these names are added to that set itself.
		/// </summary>
		public static void LogPayload(GalterixLogger.Severity severity, bool isReceived, int requestNumber, System.Object request, HashSet<string> excludedFields = null)
		{
			if (excludedFields == null)
			{
				excludedFields = new HashSet<string>();
			}
			excludedFields.Add("pass");
			excludedFields.Add("password");
			if (GalterixLogger.IsDebugBuild == false)
			{
				excludedFields.Add("data");
			}

			Hashtable hash = Reflection.HashtableFromObject(request, excludedFields, 30u);

			string requestType = GetRequestType(request);

			string message = GetLogMessageFromPayload(requestNumber, requestType);

			string moduleName = DebugModuleName + (isReceived ? ".receiver" : ".sender");

			GalterixLogger.Log(severity, moduleName, message, hash);
		}
		#endregion

		/// <summary>
		/// Runs on a timer thread and skips every tick unless the state is Authenticated.
		/// </summary>
		private void TimerPing_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (ConnectionState == ConnectionState.Authenticated)
			{
				PingToServer();
			}
		}

		/// <summary>
		/// Reads the first four bytes as a big-endian int; for example, 00 00 01 2C gives 300.
		/// Fewer than four bytes and a value of zero both give null, so a zero-length frame is
		/// never seen as complete. A first byte of 0x80 or more gives a negative number, which
		/// ComputeStateReceive rejects.
		/// </summary>
		public static int? GetSize(byte[] data)
		{
			if (data.Length < 4)
			{
				return null;
			}
			int size = data[0] << 24;
			size += data[1] << 16;
			size += data[2] << 8;
			size += data[3] << 0;
			if (size == 0)
			{
				return null;
			}
			return size;
		}

		/// <summary>
		/// Discards the first two bytes of datas, inflates the rest with DeflateStream and
		/// deserializes a T from it. datas must carry those two bytes ahead of the deflate data.
		/// </summary>
		public T GetObjectFromDeflateDatas<T>(byte[] datas)
		{
			T data = default(T);
			using (MemoryStream mem = new MemoryStream(datas))
			{
				mem.ReadByte();
				mem.ReadByte();

				using (Unity.IO.Compression.DeflateStream deflate = new Unity.IO.Compression.DeflateStream(mem, Unity.IO.Compression.CompressionMode.Decompress))
				{
					data = (T)GameDataModel.Deserialize(deflate, null, typeof(T));
				}
			}
			return data;
		}

		/// <summary>
		/// Returns the serialized bytes, or null instead of an empty array when data is null.
		/// </summary>
		private byte[] SeralizeData<T>(T data)
		{
			byte[] bytes = null;
			if (data != null)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					GameDataModel.Serialize(ms, data);
					bytes = ms.ToArray();
				}
			}
			return bytes;
		}

		/// <summary>
		/// Dispatches a received packet by the first non-null request field in the order below, so
		/// a packet with several fields set raises only the first. Each branch except ping logs the
		/// payload, and each queues its event only when it has subscribers. Unmatched packets are
		/// logged at debug level with their request number.
		/// </summary>
		private void PacketProcessor(async.Packet packetReceived)
		{
			if (packetReceived.payload.async_connected_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_connected_request);

				if (AsyncConnectedEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncConnectedEvent, packetReceived.payload.async_connected_request);
				}
			}

			else if (packetReceived.payload.async_connection_error_request != null)
			{
				LogPayload(GalterixLogger.Severity.Error, true, packetReceived.payload.request_number, packetReceived.payload.async_connection_error_request);

				if (AsyncConnectionErrorEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncConnectionErrorEvent, packetReceived.payload.async_connection_error_request);
				}
			}

			else if (packetReceived.payload.game_created_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.game_created_request);

				if (GameCreatedEvent != null)
				{
					EventManager.Instance.QueueEvent(GameCreatedEvent, packetReceived.payload.game_created_request);
				}
			}

			else if (packetReceived.payload.invitation_answered_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.invitation_answered_request);

				if (InvitationAnsweredEvent != null)
				{
					EventManager.Instance.QueueEvent(InvitationAnsweredEvent, packetReceived.payload.invitation_answered_request);
				}
			}

			else if (packetReceived.payload.player_presence_update_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.player_presence_update_request);

				if (PlayerPresenceUpdatedEvent != null)
				{
					EventManager.Instance.QueueEvent(PlayerPresenceUpdatedEvent, packetReceived.payload.player_presence_update_request);
				}
			}

			else if (packetReceived.payload.action_required_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.action_required_request);

				if (ActionRequiredEvent != null)
				{
					EventManager.Instance.QueueEvent(ActionRequiredEvent, packetReceived.payload.action_required_request);
				}
			}

			else if (packetReceived.payload.game_status_report_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.game_status_report_request);

				// Each report is queued as its own event, then, if the list is non-empty, the
				// whole list once more for GameStatusReportAllEvent.
				if (GameStatusReportEvent != null)
				{
					foreach (var report in packetReceived.payload.game_status_report_request.reports)
					{
						EventManager.Instance.QueueEvent(GameStatusReportEvent, report);
					}
				}

				if (GameStatusReportAllEvent != null)
				{
					if (packetReceived.payload.game_status_report_request.reports != null && packetReceived.payload.game_status_report_request.reports.Count > 0)
					{
						EventManager.Instance.QueueEvent(GameStatusReportAllEvent, packetReceived.payload.game_status_report_request.reports);
					}
				}
			}

			else if (packetReceived.payload.lobby_player_info_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.lobby_player_info_request);

				if (LobbyPlayerInfoEvent != null)
				{
					EventManager.Instance.QueueEvent(LobbyPlayerInfoEvent, packetReceived.payload.lobby_player_info_request);
				}
			}

			else if (packetReceived.payload.player_info_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.player_info_request);

				if (PlayerInfoEvent != null)
				{
					EventManager.Instance.QueueEvent(PlayerInfoEvent, packetReceived.payload.player_info_request);
				}
			}

			else if (packetReceived.payload.ping_request != null)
			{
				if (PingEvent != null)
				{
					EventManager.Instance.QueueEvent(PingEvent, packetReceived.payload.ping_request);
				}
			}

			else if (packetReceived.payload.async_buddy_list_content_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_buddy_list_content_request);

				if (AsyncBuddyListContentEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncBuddyListContentEvent, packetReceived.payload.async_buddy_list_content_request);
				}
			}

			else if (packetReceived.payload.action_commited_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.action_commited_request);

				if (ActionCommitedEvent != null)
				{
					EventManager.Instance.QueueEvent(ActionCommitedEvent, packetReceived.payload.action_commited_request);
				}
			}

			else if (packetReceived.payload.player_replaced_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.player_replaced_request);

				if (PlayerReplacedEvent != null)
				{
					EventManager.Instance.QueueEvent(PlayerReplacedEvent, packetReceived.payload.player_replaced_request);
				}
			}

			else if (packetReceived.payload.game_aborted_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.game_aborted_request);

				if (GameAbortedEvent != null)
				{
					EventManager.Instance.QueueEvent(GameAbortedEvent, packetReceived.payload.game_aborted_request);
				}
			}

			else if (packetReceived.payload.player_timeout_request != null)
			{
				LogPayload(GalterixLogger.Severity.Warning, true, packetReceived.payload.request_number, packetReceived.payload.player_timeout_request);

				if (PlayerTimeoutEvent != null)
				{
					EventManager.Instance.QueueEvent(PlayerTimeoutEvent, packetReceived.payload.player_timeout_request);
				}
			}

			else if (packetReceived.payload.error_request != null)
			{
				LogPayload(GalterixLogger.Severity.Error, true, packetReceived.payload.request_number, packetReceived.payload.error_request);

				if (ErrorEvent != null)
				{
					EventManager.Instance.QueueEvent(ErrorEvent, packetReceived.payload.error_request);
				}
			}

			else if (packetReceived.payload.client_data_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.client_data_request);

				if (ClientDataEvent != null)
				{
					EventManager.Instance.QueueEvent(ClientDataEvent, packetReceived.payload.client_data_request);
				}
			}

			else if (packetReceived.payload.game_outcome_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.game_outcome_request);

				if (GameOutcomeEvent != null)
				{
					EventManager.Instance.QueueEvent(GameOutcomeEvent, packetReceived.payload.game_outcome_request);
				}
			}

			else if (packetReceived.payload.game_forfeited_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.game_forfeited_request);

				if (GameForfeitedEvent != null)
				{
					EventManager.Instance.QueueEvent(GameForfeitedEvent, packetReceived.payload.game_forfeited_request);
				}
			}

			else if (packetReceived.payload.lobby_entered_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.lobby_entered_request);

				if (LobbyEnteredEvent != null)
				{
					EventManager.Instance.QueueEvent(LobbyEnteredEvent, packetReceived.payload.lobby_entered_request);
				}
			}

			else if (packetReceived.payload.lobby_player_list_request != null)
			{
				LogPayload(GalterixLogger.Severity.Debug, true, packetReceived.payload.request_number, packetReceived.payload.lobby_player_list_request);

				if (LobbyPlayerListEvent != null)
				{
					// The player list arrives compressed; it is inflated only when someone
					// subscribes and is handed on as a List.
					async.SmallPlayer[] data = GetObjectFromDeflateDatas<async.SmallPlayer[]>(packetReceived.payload.lobby_player_list_request.player_list);
					EventManager.Instance.QueueEvent(LobbyPlayerListEvent, data.ToList<async.SmallPlayer>());
				}
			}

			else if (packetReceived.payload.lobby_game_list_request != null)
			{
				LogPayload(GalterixLogger.Severity.Debug, true, packetReceived.payload.request_number, packetReceived.payload.lobby_game_list_request);

				if (LobbyGameListEvent != null)
				{
					async.GameList data = GetObjectFromDeflateDatas<async.GameList>(packetReceived.payload.lobby_game_list_request.game_list);
					EventManager.Instance.QueueEvent(LobbyGameListEvent, data);

				}
			}

			else if (packetReceived.payload.lobby_exited_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.lobby_exited_request);

				if (LobbyExitedEvent != null)
				{
					EventManager.Instance.QueueEvent(LobbyExitedEvent, packetReceived.payload.lobby_exited_request);
				}
			}

			else if (packetReceived.payload.client_chat_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.client_chat_request);

				if (ClientChatEvent != null)
				{
					EventManager.Instance.QueueEvent(ClientChatEvent, packetReceived.payload.client_chat_request);
				}

			}

			else if (packetReceived.payload.client_chat_history_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.client_chat_history_request);

				if (ClientChatHistoryEvent != null)
				{
					EventManager.Instance.QueueEvent(ClientChatHistoryEvent, packetReceived.payload.client_chat_history_request);
				}
			}

			else if (packetReceived.payload.async_ignore_list_content_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_ignore_list_content_request);

				if (AsyncIgnoreListContentEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncIgnoreListContentEvent, packetReceived.payload.async_ignore_list_content_request);
				}
			}

			else if (packetReceived.payload.lobby_game_created_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.lobby_game_created_request);

				if (LobbyGameCreatedEvent != null)
				{
					EventManager.Instance.QueueEvent(LobbyGameCreatedEvent, packetReceived.payload.lobby_game_created_request);
				}
			}

			else if (packetReceived.payload.lobby_join_denied_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.lobby_join_denied_request);

				if (LobbyJoinDeniedEvent != null)
				{
					EventManager.Instance.QueueEvent(LobbyJoinDeniedEvent, packetReceived.payload.lobby_join_denied_request);
				}
			}

			else if (packetReceived.payload.lobby_new_player_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.lobby_new_player_request);

				if (LobbyNewPlayerEvent != null)
				{
					EventManager.Instance.QueueEvent(LobbyNewPlayerEvent, packetReceived.payload.lobby_new_player_request);
				}
			}

			else if (packetReceived.payload.lobby_player_left_game_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.lobby_player_left_game_request);

				if (LobbyPlayerLeftGameEvent != null)
				{
					EventManager.Instance.QueueEvent(LobbyPlayerLeftGameEvent, packetReceived.payload.lobby_player_left_game_request);
				}
			}

			else if (packetReceived.payload.client_chat_blocked_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.client_chat_blocked_request);

				if (ClientChatBlockedEvent != null)
				{
					EventManager.Instance.QueueEvent(ClientChatBlockedEvent, packetReceived.payload.client_chat_blocked_request);
				}
			}

			else if (packetReceived.payload.server_statistics_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.server_statistics_request);

				if (ServerStatisticsEvent != null)
				{
					EventManager.Instance.QueueEvent(ServerStatisticsEvent, packetReceived.payload.server_statistics_request);
				}
			}

			else if (packetReceived.payload.async_device_unlinked_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_device_unlinked_request);

				if (AsyncDeviceUnlinkedEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncDeviceUnlinkedEvent, packetReceived.payload.async_device_unlinked_request);
				}
			}

			else if (packetReceived.payload.async_buddy_presence_partial_update_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_buddy_presence_partial_update_request);
				if (AsyncBuddyPresencePartialUpdateEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncBuddyPresencePartialUpdateEvent, packetReceived.payload.async_buddy_presence_partial_update_request);
				}
			}

			else if (packetReceived.payload.async_buddy_added_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_buddy_added_request);
				if (AsyncBuddyAddedEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncBuddyAddedEvent, packetReceived.payload.async_buddy_added_request);
				}
			}

			else if (packetReceived.payload.async_buddy_removed_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_buddy_removed_request);
				if (AsyncBuddyRemovedEvent != null)
				{
					EventManager.Instance.QueueEvent(AsyncBuddyRemovedEvent, packetReceived.payload.async_buddy_removed_request);
				}
			}

			else if (packetReceived.payload.clocks_status_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.clocks_status_request);
				if (ClocksStatusEvent != null)
				{
					EventManager.Instance.QueueEvent(ClocksStatusEvent, packetReceived.payload.clocks_status_request);
				}
			}

            else if (packetReceived.payload.async_ignore_added_request != null)
            {
                LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_ignore_added_request);
                if (AsyncIgnoreAddedEvent != null)
                {
                    EventManager.Instance.QueueEvent(AsyncIgnoreAddedEvent, packetReceived.payload.async_ignore_added_request);
                }
            }

            else if (packetReceived.payload.async_ignore_removed_request != null)
            {
                LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.async_ignore_removed_request);
                if (AsyncIgnoreRemovedEvent != null)
                {
                    EventManager.Instance.QueueEvent(AsyncIgnoreRemovedEvent, packetReceived.payload.async_ignore_removed_request);
                }
            }

            else if (packetReceived.payload.game_observed_request != null)
			{
				LogPayload(GalterixLogger.Severity.Info, true, packetReceived.payload.request_number, packetReceived.payload.game_observed_request);
				if (GameObservedEvent != null)
				{
					EventManager.Instance.QueueEvent(GameObservedEvent, packetReceived.payload.game_observed_request);
				}
			}

			else
			{
				GalterixLogger.Debug(DebugModuleName, "Message unknown id : " + packetReceived.payload.request_number);
			}
		}
		#region Request to Server

		/// <summary>
		/// Builds and sends the authentication request: login name, game type, the OAuth access
		/// token as partner token, the last server session (null the first time) and the user
		/// agent. It can only send once the state is Connected. The server's reply arrives as
		/// AsyncConnectedEvent.
		/// </summary>
		public void AuthenticateUser()
		{
			// Default for every platform; only Android also supplies a token.
			com.zenmerix.game.push.Devices.Type deviceType = com.zenmerix.game.push.Devices.Type.WIN;
			byte[] Token = null;

			RuntimePlatform platform = Application.platform;
			OAuthGateSteam auth = CoreApplication.Instance.OAuthGate;

			if (platform == RuntimePlatform.IPhonePlayer)
			{
				deviceType = com.zenmerix.game.push.Devices.Type.IOS;
			}
			else if (platform == RuntimePlatform.Android)
			{
				deviceType = com.zenmerix.game.push.Devices.Type.ANDROID;
				// Only Android builds a token, from the device identifier as ASCII. Without a
				// token no device block is sent, so on iOS the IOS type chosen above is not sent
				// either.
				Token = System.Text.Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier);
			}

			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 400;
			packet.payload.async_auth_request      = new async.AsyncAuthRequest();

			packet.payload.async_auth_request.name				     = auth.UserDetails.LoginName;
			packet.payload.async_auth_request.game_type              = _networkParameters.GameType;

			packet.payload.async_auth_request.partner_token      = new async.PartnerToken();
			packet.payload.async_auth_request.partner_token.sessionToken = auth.AccessToken;

			packet.payload.async_auth_request.session                = _lastSession;
			packet.payload.async_auth_request.user_agent             = new async.AsyncAuthRequest.UserAgent();
			packet.payload.async_auth_request.user_agent.full_user_agent = CoreApplication.GetUserAgent();

			if (Token != null)
			{
				packet.payload.async_auth_request.device             = new com.zenmerix.game.push.DeviceType();
				packet.payload.async_auth_request.device.type        = deviceType;
				packet.payload.async_auth_request.device.token       = Token;
			}

			try
			{
				object request  = AsyncMessageHelper.GetRequestByMessage(packet.payload);
				// Builds its own exclusion set instead of using LogPayload, so the access token
				// stays out of the log along with "pass".
				HashSet<string> excludedFields = new HashSet<string>() { "pass", "partner_token" };

				Hashtable hash  = Reflection.HashtableFromObject(request, excludedFields, 30u);
				string    requestType = GetRequestType(request);
				string    message     = GetLogMessageFromPayload(packet.payload.request_number, requestType);
				// The lambda defers building the message until the logger uses it.
				GalterixLogger.Info("AsyncServer.sender", () => message + " (by token)", hash);

				SendToServer(packet);
			}
			catch (System.Exception e)
			{
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);
			}
		}

		/// <summary>
		/// Asks the server to end the session. After the request is written, it closes streams and
		/// socket and queues DisconnectedFromServerEvent. Does nothing below Connected.
		/// </summary>
		public void Disconnect()
		{
			if (ConnectionState < ConnectionState.Connected)
				return;

			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 401;

			async.AsyncDisconnectRequest disconnectRequest = new async.AsyncDisconnectRequest();
			packet.payload.async_disconnect_request        = disconnectRequest;
			// Set before sending, so the server closing the socket in response is not taken for a
			// connection loss.
			_disconnecting = true;

			SendToServer(packet, () =>
			{

				// Runs on the write-completion thread; CloseConnection also detaches pings and
				// stops any reconnection timer.
				CloseConnection();

				// Trick to force the disconnect since we are not reconnecting
				// and the event is also here in case the server cut the connection
				if (DisconnectedFromServerEvent != null)
				{
					EventManager.Instance.QueueEvent(DisconnectedFromServerEvent);
				}
			});
		}

		/// <summary>
		/// Wrapped in try, so errors such as the not-connected exception or a null id list are
		/// logged instead of reaching the caller; most request methods below have no such wrapper.
		/// </summary>
		public void CreateInvitationGame(async.GameConfiguration gameConf, List<int> DoWIds)
		{
			try
			{
				async.Packet packet      = new async.Packet();
				packet.payload           = new async.Message();
				packet.payload.request_number           = 405;

				async.EngageGameWithFriendsRequest createInvitationGameRequest     = new async.EngageGameWithFriendsRequest();
				packet.payload.engage_game_with_friends_request                    = createInvitationGameRequest;

				createInvitationGameRequest.friends.AddRange(DoWIds);
				createInvitationGameRequest.configuration = gameConf;
				
				object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
				LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

				SendToServer(packet);
			}
			catch (Exception e)
			{
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);
			}
		}

		/// <summary>
		/// Wrapped like CreateInvitationGame. The password goes into the request, but LogPayload
		/// leaves a field named password out of the log.
		/// </summary>
		public void CreateOnlineGame(async.GameConfiguration gameConf, string password)
		{
			try
			{
				async.Packet packet = new async.Packet();
				packet.payload = new async.Message();
				packet.payload.request_number = 607;

				async.LobbyCreateGameRequest createOnlineGameRequest = new async.LobbyCreateGameRequest();
				packet.payload.lobby_create_game_request = createOnlineGameRequest;

				createOnlineGameRequest.configuration = gameConf;
				createOnlineGameRequest.password = password;

				object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);

				LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

				SendToServer(packet);
			}
			catch (Exception e)
			{
				GalterixLogger.LogException(e, DebugModuleName, GalterixLogger.Severity.Error);
			}
		}

		/// <summary>
		/// Shares its request number with DeclineInvitation, and only accept tells them apart.
		/// There is no try here, so a not-connected exception reaches the caller.
		/// </summary>
		public void AcceptInvitation(long gameId)
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 540;

			async.AnswerInvitationRequest answerInvitationRequest    = new async.AnswerInvitationRequest();
			packet.payload.answer_invitation_request                = answerInvitationRequest;

			answerInvitationRequest.game_id = gameId;
			answerInvitationRequest.accept  = true;

			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void DeclineInvitation(long gameId)
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 540;

			async.AnswerInvitationRequest answerInvitationRequest    = new async.AnswerInvitationRequest();
			packet.payload.answer_invitation_request                 = answerInvitationRequest;

			answerInvitationRequest.game_id = gameId;
			answerInvitationRequest.accept  = false;
			
			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// Without gameId the game_id field is left unassigned.
		/// </summary>
		public void WhatsNewPussycat(long? gameId = null)
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 511;

			async.WhatsNewPussycatRequest whatsNewPussycatRequest    = new async.WhatsNewPussycatRequest();
			packet.payload.whats_new_pussycat_request                     = whatsNewPussycatRequest;

			if (gameId.HasValue)
			{
				whatsNewPussycatRequest.game_id   = gameId.Value;
			}
			
			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// The game state is serialized with GameDataModel into next_state; the next player ids are
		/// copied in the order given.
		/// </summary>
		public void CommitAction<T>(long gameId, int playerId, List<int> nextPlayers, T gameData) where T : GameStateBase
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 501;

			async.CommitActionRequest commitActionRequest    = new async.CommitActionRequest();
			packet.payload.commit_action_request             = commitActionRequest;

			commitActionRequest.game_id = gameId;
			commitActionRequest.player_id = playerId;
			commitActionRequest.next_player_ids.AddRange(nextPlayers);
			commitActionRequest.next_state = SeralizeData(gameData);

			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// Buddy add and remove share one request number and differ only by operation; the player
		/// id goes into a nested AsyncBuddy.
		/// </summary>
		public void AddBuddy(int DowId)
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number = 518;
			packet.payload.async_buddy_management_request = new async.AsyncBuddyManagementRequest();
			packet.payload.async_buddy_management_request.operation = async.AsyncBuddyManagementRequest.Operation.ADD;
			async.AsyncBuddy buddy = new async.AsyncBuddy();
			packet.payload.async_buddy_management_request.buddy = buddy;
			buddy.player_id = DowId;

			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void RemoveBuddy(int DowId)
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 518;

			packet.payload.async_buddy_management_request              = new async.AsyncBuddyManagementRequest();
			packet.payload.async_buddy_management_request.operation    = async.AsyncBuddyManagementRequest.Operation.REMOVE;

			async.AsyncBuddy buddy = new async.AsyncBuddy();
			packet.payload.async_buddy_management_request.buddy        = buddy;
			buddy.player_id                                             = DowId;

			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// Ignore add and remove share one request number and differ only by operation, like the
		/// buddy requests.
		/// </summary>
		public void AddToIgnore(int DowId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 562;
			packet.payload.async_ignore_management_request = new async.AsyncIgnoreManagementRequest();
			packet.payload.async_ignore_management_request.operation = async.AsyncIgnoreManagementRequest.Operation.ADD;
			async.AsyncIgnore ignore = new async.AsyncIgnore();
			packet.payload.async_ignore_management_request.ignore = ignore;
			ignore.player_id = DowId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void RemoveFromIgnore(int DowId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 562;

			packet.payload.async_ignore_management_request = new async.AsyncIgnoreManagementRequest();
			packet.payload.async_ignore_management_request.operation = async.AsyncIgnoreManagementRequest.Operation.REMOVE;

			async.AsyncIgnore ignore = new async.AsyncIgnore();
			packet.payload.async_ignore_management_request.ignore = ignore;
			ignore.player_id = DowId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void AskPlayerInfoRequest(int playerId)
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 605;

			packet.payload.ask_player_info_request              = new async.AskPlayerInfoRequest();
			packet.payload.ask_player_info_request.player_id    = playerId;

			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}


		/// <summary>
		/// Sent without logging, and the ping timer calls it repeatedly. timestamp is whole seconds
		/// since the Unix epoch in UTC, with the fraction truncated.
		/// </summary>
		public void PingToServer()
		{
			async.Packet packet					  = new async.Packet();
			packet.payload						  = new async.Message();
			packet.payload.request_number		  = 777;
			packet.payload.ping_request			  = new async.PingRequest();
			packet.payload.ping_request.timestamp = (long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

			SendToServer(packet);
		}

		public void AsyncBuddyListRequest()
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 515;

			packet.payload.async_buddy_list_request       = new async.AsyncBuddyListRequest();

			object request   = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void AsyncIgnoreListRequest()
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 560;

			packet.payload.async_ignore_list_request = new async.AsyncIgnoreListRequest();

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// data is serialized with GameDataModel; a null playersId leaves recipient_ids empty.
		/// </summary>
		public void MultiCastDataRequest<T>(long gameId, List<int> playersId, T data) where T : IMessage
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 502;

			async.MulticastDataRequest multicastDataRequest    = new async.MulticastDataRequest();
			packet.payload.multicast_data_request              = multicastDataRequest;

			multicastDataRequest.game_id = gameId;
			if (playersId != null)
			{
				multicastDataRequest.recipient_ids.AddRange(playersId);
			}
			multicastDataRequest.data = SeralizeData(data);

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// Ranks follow list order starting at 1, and every entry whose score equals the first
		/// entry's score is marked winner. For example, (7,50), (3,50), (9,20) gives ranks 1, 2 and
		/// 3, with players 7 and 3 as winners. An empty list adds no scores and never reads index
		/// 0.
		/// </summary>
		public void GameOverRequest<T>(long gameId, List<TorsaNix.Utils.Tuple<int, int>> playersWinnerOrderedAndScore, T gameData, bool isRanked) where T : GameStateBase
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 507;

			async.GameOverRequest gameOverRequest	= new async.GameOverRequest();
			gameOverRequest.game_id					= gameId;
			gameOverRequest.data					= SeralizeData(gameData);
			gameOverRequest.is_ranked				= isRanked;

			for (int i = 0; i < playersWinnerOrderedAndScore.Count; ++i)
			{
				com.zenmerix.FinalScore    finalScore = new com.zenmerix.FinalScore();
				finalScore.game_rank = (i + 1);
				finalScore.player_id = playersWinnerOrderedAndScore[i].Item1;
				finalScore.game_score = playersWinnerOrderedAndScore[i].Item2; 
				if (playersWinnerOrderedAndScore[i].Item2 == playersWinnerOrderedAndScore[0].Item2)
				{
					finalScore.winner = true;
				}
				gameOverRequest.finalScores.Add(finalScore);
			}
			packet.payload.game_over_request = gameOverRequest;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void GameOutcomeConfirmationRequest(long gameId, int playerId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 522;

			packet.payload.game_outcome_confirmation_request = new async.GameOutcomeConfirmationRequest();
			packet.payload.game_outcome_confirmation_request.game_id = gameId;
			packet.payload.game_outcome_confirmation_request.player_id = playerId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void GameForfeitRequest(long gameId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 513;

			packet.payload.game_forfeit_request = new async.GameForfeitRequest();
			packet.payload.game_forfeit_request.game_id = gameId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void LeaveSyncGameRequest(long gameId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 538;

			packet.payload.leave_sync_game_request = new async.LeaveSyncGameRequest();
			packet.payload.leave_sync_game_request.game_id = gameId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void ResumeSyncGameRequest(long gameId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 539;

			packet.payload.resume_sync_game_request = new async.ResumeSyncGameRequest();
			packet.payload.resume_sync_game_request.game_id = gameId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// A null gameId leaves game_id unassigned.
		/// </summary>
		public void SwitchedToGameRequest(long? gameId = null)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 534;

			packet.payload.switched_to_game_request = new async.SwitchedToGameRequest();

			if (gameId.HasValue)
			{
				packet.payload.switched_to_game_request.game_id = gameId.Value;
			}

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void EnterLobbyRequest()
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 600;

			packet.payload.enter_lobby_request = new async.EnterLobbyRequest();

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void ExitLobbyRequest()
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 602;

			packet.payload.exit_lobby_request = new async.ExitLobbyRequest();

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// The chat text is sent as given; game_id is set only when gameId has a value.
		/// </summary>
		public void MultiCastChatRequest(string chat, long? gameId = null)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 524;

			packet.payload.multicast_chat_request = new async.MulticastChatRequest();

			if (gameId.HasValue)
			{
				packet.payload.multicast_chat_request.game_id = gameId.Value;
			}
			packet.payload.multicast_chat_request.text = chat;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void GetChatHistoryRequest(long? gameId = null)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 535;

			packet.payload.get_chat_history_request = new async.GetChatHistoryRequest();

			if (gameId.HasValue)
			{
				packet.payload.get_chat_history_request.game_id = gameId.Value;
			}
			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// The password and userData are passed as given; LogPayload leaves the password field out
		/// of the log.
		/// </summary>
		public void LobbyJoinGameRequest(long gameId, string password = "", byte[] userData = null)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 610;

			packet.payload.lobby_join_game_request = new async.LobbyJoinGameRequest();
			packet.payload.lobby_join_game_request.game_id = gameId;
			packet.payload.lobby_join_game_request.password = password;
			packet.payload.lobby_join_game_request.user_data = userData;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void LobbyLeaveGameRequest(long gameId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 613;

			packet.payload.lobby_leave_game_request = new async.LobbyLeaveGameRequest();
			packet.payload.lobby_leave_game_request.game_id = gameId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void GameAbortedConfirmationRequest(long gameId, int playerId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 531;

			packet.payload.game_aborted_confirmation_request = new async.GameAbortedConfirmationRequest();
			packet.payload.game_aborted_confirmation_request.game_id = gameId;
			packet.payload.game_aborted_confirmation_request.player_id = playerId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void AsyncUnlinkDeviceRequest(com.zenmerix.game.push.Devices.Type deviceType, byte[] deviceToken)
		{
			async.Packet packet     = new async.Packet();
			packet.payload          = new async.Message();
			packet.payload.request_number          = 412;

			packet.payload.async_unlink_device_request = new async.AsyncUnlinkDeviceRequest();
			packet.payload.async_unlink_device_request.device = new com.zenmerix.game.push.DeviceType();
			packet.payload.async_unlink_device_request.device.type = deviceType;
			packet.payload.async_unlink_device_request.device.token = deviceToken;

			object request    = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void AskServerStatisticsRequest(bool subscribe)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 408;

			packet.payload.ask_server_statistics_request = new async.AskServerStatisticsRequest();
			packet.payload.ask_server_statistics_request.subscribe = subscribe;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		/// <summary>
		/// There is no try here; a null playerIds makes AddRange throw to the caller.
		/// </summary>
		public void RegisterPresenceRequest(List<int> playerIds)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 527;

			packet.payload.register_presence_request = new async.RegisterPresenceRequest();
			packet.payload.register_presence_request.player_ids.AddRange(playerIds);

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void UnregisterPresenceRequest(List<int> playerIds)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 528;

			packet.payload.unregister_presence_request = new async.UnregisterPresenceRequest();
			packet.payload.unregister_presence_request.player_ids.AddRange(playerIds);

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void SubscribePresenceServiceRequest()
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 532;

			packet.payload.subscribe_presence_service_request = new async.SubscribePresenceServiceRequest();

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void UnsubscribePresenceServiceRequest()
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 533;

			packet.payload.unsubscribe_presence_service_request = new async.UnsubscribePresenceServiceRequest();

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void GetClocksRequest(long gameId)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 546;

			packet.payload.get_clocks_request = new async.GetClocksRequest();
			packet.payload.get_clocks_request.game_id = gameId;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void StartObserveGameRequest(long gameId, int observer, long session)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 650;

			packet.payload.start_observe_game_request = new async.StartObserveGameRequest();
			packet.payload.start_observe_game_request.game_id = gameId;
			packet.payload.start_observe_game_request.observer = observer;
			packet.payload.start_observe_game_request.observer_session = session;
			
			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		public void StopObserveGameRequest(long gameId, long session)
		{
			async.Packet packet = new async.Packet();
			packet.payload = new async.Message();
			packet.payload.request_number = 651;

			packet.payload.stop_observe_game_request = new async.StopObserveGameRequest();
			packet.payload.stop_observe_game_request.game_id = gameId;
			packet.payload.stop_observe_game_request.session = session;

			object request = AsyncMessageHelper.GetRequestByMessage(packet.payload);
			LogPayload(GalterixLogger.Severity.Info, false, packet.payload.request_number, request);

			SendToServer(packet);
		}

		#endregion

		/// <summary>
		/// Sets IsQuitting, stops both timers and detaches the handlers added by the constructor.
		/// Streams and socket are left as they are; CloseConnection is what releases them.
		/// </summary>
		public void Dispose()
		{
			IsQuitting = true;

			if (_timerPing != null)
			{
				_timerPing.Elapsed -= TimerPing_Elapsed;
				_timerPing.Dispose();
			}

			StopTimerReconnect();
			ConnectedToServerEvent -= ServerConnection_ConnectedToServerEvent;
			AsyncConnectedEvent -= ServerConnection_AsyncConnectedEvent;
		}

		/// <summary>
		/// Resets the state and the receive flag, detaches the ping handler, stops any
		/// reconnection, then releases the SSL stream, network stream and socket in that order.
		/// Each is nulled so a later Connect starts clean. The ping timer object stays alive
		/// without a handler until Connect replaces it.
		/// </summary>
		private void CloseConnection()
		{
			GalterixLogger.Warning(DebugModuleName, "Close connection");

			// Set to NotConnected first, so callbacks of the streams being closed return early
			// instead of reporting a loss.
			ConnectionState = ConnectionState.NotConnected;
			_allreadySent = false;

			if (_timerPing != null)
			{
				_timerPing.Elapsed -= TimerPing_Elapsed;
			}

			StopTimerReconnect();

			if (_sslStream != null)
			{
				_sslStream.Close();
				_sslStream.Dispose();
				_sslStream = null;
			}

			if (_networkStream != null)
			{
				_networkStream.Close();
				_networkStream.Dispose();
				_networkStream = null;
			}

			if (_socket != null)
			{
				_socket.Shutdown(SocketShutdown.Both);
				_socket.Close();
				_socket = null;
			}

		}
	}
}

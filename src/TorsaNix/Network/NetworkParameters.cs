using System;
using com.zenmerix;

namespace TorsaNix.Network
{
	/// <summary>
	/// Where and how the client reaches the Scalable Server. Delays are in seconds.
	/// </summary>
	[Serializable]
	public class NetworkParameters
	{
		public string HostName;
		public int HostPort;
		public float PingDelay = 30;
		public float AutoReconnectDelay = 5;
		public string[] PinPublicKeys = new string[0];
		public bool UseSSL;
		public GameType GameType;
	}

	/// <summary>
	/// Ordered: ServerConnection and PlayRealManager compare states, and from Connecting up a
	/// connection counts as active.
	/// </summary>
	public enum ConnectionState
	{
		NotInitialized,
		NotConnected,
		Connecting,
		WaitingConnection,
		Connected,
		WaitingAuthentication,
		Authenticated
	}
}

using ProtoBuf;
using System.Collections.Generic;
using TorsaNix.Utils;

namespace TorsaNix.Network.ScalableServer
{
	/// <summary>
	/// The state of a game, which the server stores and hands on. Events grow with each action, and
	/// NextPlayers holds the turn order.
	/// </summary>
	[ProtoContract]
	public abstract class GameStateBase
	{
		[ProtoMember(1)]
		public List<string> Events = new List<string>();

		[ProtoMember(2)]
		public List<int> NextPlayers = new List<int>();

		/// <summary>
		/// Throws when a decoded state lacks the events or the next players that are read from it.
		/// </summary>
		public void CheckGameState()
		{
			if (Events == null || NextPlayers == null)
				throw new DataCorruptedException("The game state has no events or no next players");
		}
	}
}

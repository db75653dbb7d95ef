using com.zenmerix;

namespace TorsaNix.Network.ScalableServer
{
	/// <summary>A player's seat in a game, by the player's id in that game.</summary>
	public interface IPlayerSeat
	{
		int LocalId { get; }

		Player DoWPlayer { get; }
	}

	/// <summary>The seat of the player on this device.</summary>
	public class LocalPlayerSeat : IPlayerSeat
	{
		public LocalPlayerSeat(Player dowPlayer)
		{
			DoWPlayer = dowPlayer;
		}

		public int LocalId
		{
			get { return DoWPlayer.id; }
		}

		public Player DoWPlayer { get; private set; }
	}

	/// <summary>The seat of a player on another device, online or not.</summary>
	public class DistantPlayerSeat : IPlayerSeat
	{
		public DistantPlayerSeat(Player dowPlayer, bool online)
		{
			DoWPlayer = dowPlayer;
			Online = online;
		}

		public int LocalId
		{
			get { return DoWPlayer.id; }
		}

		public Player DoWPlayer { get; private set; }

		public bool Online { get; set; }
	}

	/// <summary>The seat of a player that left, which the server plays.</summary>
	public class RobotPlayerSeat : IPlayerSeat
	{
		public RobotPlayerSeat(Player dowPlayer)
		{
			DoWPlayer = dowPlayer;
		}

		public int LocalId
		{
			get { return DoWPlayer.id; }
		}

		public Player DoWPlayer { get; private set; }
	}
}

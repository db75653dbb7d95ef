namespace TorsaNix.Network.ScalableServer
{
	/// <summary>A part of the game that works with the server connection and the session data.</summary>
	public interface ILogic
	{
		Persistence Persistence { get; set; }

		ServerConnection ServerConnection { get; set; }
	}

	/// <summary>A message that the players of a game send to each other as client data.</summary>
	public interface IMessage
	{
	}
}

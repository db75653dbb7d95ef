/*
 * Records every callback of a distant game for the console example, with an empty protobuf state
 * and a one-string message type. The constructor makes the connected player the only seat and puts
 * that seat's id in the state's next players. From then on the gameplay component calls the
 * interface methods. Each one builds a line from its arguments and passes it to Tell, which always
 * appends it to Told and prints it only when logging is on. The game-over and outcome flags are
 * kept separately and read together.
 */
using com.zenmerix.@async;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaNix.Network.ScalableServer;

/// <summary>
/// Declares no members, so the Events and NextPlayers used below are the ones inherited from
/// GameStateBase.
/// </summary>
[ProtoContract]
public class ExampleState : GameStateBase
{
}

[ProtoContract]
public class ExampleMessage : IMessage
{
	/// <summary>
	/// Tag 1 identifies text on the wire, so both ends must use the same number.
	/// </summary>
	[ProtoMember(1)]
	public string text;
}

/// <summary>
/// The game's side of a distant game in this example: it starts with the connected player's seat
/// and turn, and prints what DistantGameplayComponent tells it, keeping it in Told too.
/// </summary>
public class ExampleLogic : LogicBase, IDistantGameplayLogic<ExampleState, ExampleMessage>
{
	/// <summary>
	/// Kept apart from the outcome flag so that SetGameOutcome(false) cannot clear a game over that
	/// is already recorded.
	/// </summary>
	bool _gameOver;
	bool _gameOutcome;

	public readonly List<string> Told = new List<string>();

	public ExampleLogic(ServerConnection serverConnection, Persistence persistence) : base(serverConnection, persistence)
	{
		LogName = "ExampleLogic";
		CurrentPlayer = new LocalPlayerSeat(persistence.ConnectedPlayer);
		PlayersSeats.Add(CurrentPlayer);
		// The local seat's id starts as the only next player, so the first move belongs to the
		// connected player.
		GameState.NextPlayers.Add(CurrentPlayer.LocalId);
	}

	public ExampleState GameState { get; set; } = new ExampleState();

	public IPlayerSeat CurrentPlayer { get; set; }

	public List<IPlayerSeat> PlayersSeats { get; } = new List<IPlayerSeat>();

	/// <summary>
	/// Told gets the line even when LogEnabled is off; with LogWithTime the printed line starts
	/// with hour, minute and second.
	/// </summary>
	void Tell(string what)
	{
		Told.Add(what);
		if (LogEnabled)
			Console.WriteLine((LogWithTime ? DateTime.Now.ToString("HH:mm:ss ") : "") + LogName + ": " + what);
	}

	/// <summary>The seats by type and id, with the distant players that are offline.</summary>
	public string Seats()
	{
		// Example: a local seat 1 and an offline distant seat 2 give "LocalPlayerSeat 1,
		// DistantPlayerSeat 2 offline"; online distant seats get no suffix.
		return string.Join(", ", PlayersSeats.Select(s => s.GetType().Name + " " + s.LocalId + (s is DistantPlayerSeat d && !d.Online ? " offline" : "")));
	}

	public bool IsGameOverOrGameOutcome()
	{
		return _gameOver || _gameOutcome;
	}

	public void SetGameOver()
	{
		_gameOver = true;
		Tell("game over");
	}

	public void SetGameOutcome(bool gameOutcome)
	{
		_gameOutcome = gameOutcome;
		Tell("game outcome with " + GameState.Events.Count + " events");
	}

	public void UpdateNextPlayer(List<int> nextPlayerIds, bool afterTimeout)
	{
		// Copies the ids, so later changes to the caller's list do not reach the state.
		GameState.NextPlayers = new List<int>(nextPlayerIds);
		Tell("next players " + string.Join(",", nextPlayerIds) + (afterTimeout ? " after a timeout" : ""));
	}

	public void RefreshGameStatus(StatusReport statusReport)
	{
		Tell("status of game " + statusReport.game_id + ": " + GameState.Events.Count + " events, seats " + Seats());
	}

	public void PlayerPresenceUpdated()
	{
		Tell("presence: " + Seats());
	}

	public void GameAborted(GameAbortedRequest gameAbortedRequest)
	{
		Tell("game " + gameAbortedRequest.game_id + " aborted");
	}

	public void LocalPlayerQuitGame(IPlayerSeat robot, int status)
	{
		Tell("local player " + robot.LocalId + " quit, status " + status);
	}

	public void OtherPlayerQuitGame(IPlayerSeat robot, int status)
	{
		Tell("player " + robot.LocalId + " quit, status " + status);
	}

	public void PlayerJoinGame(IPlayerSeat player)
	{
		Tell("player " + player.LocalId + " joined");
	}

	public void MessageReceived(ExampleMessage message)
	{
		Tell("message: " + message.text);
	}
}

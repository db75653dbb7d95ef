/*
 * Declares what a gameplay component calls on the game's logic. It is typed by a protobuf state
 * based on GameStateBase and by a message type that implements IMessage. The logic owns the state,
 * the current seat and the list of seats. It also reports whether either end condition has been
 * reached.
 */
using System.Collections.Generic;
using com.zenmerix.@async;

namespace TorsaNix.Network.ScalableServer
{
	/// <summary>
	/// The game's side of a distant game, which DistantGameplayComponent tells what the server sends.
	/// </summary>
	public interface IDistantGameplayLogic<T, U>
		where T : GameStateBase
		where U : IMessage
	{
		T GameState { get; set; }

		IPlayerSeat CurrentPlayer { get; set; }

		List<IPlayerSeat> PlayersSeats { get; }

		bool IsGameOverOrGameOutcome();

		void SetGameOver();

		void SetGameOutcome(bool gameOutcome);

		void UpdateNextPlayer(List<int> nextPlayerIds, bool afterTimeout);

		void RefreshGameStatus(StatusReport statusReport);

		void PlayerPresenceUpdated();

		void GameAborted(GameAbortedRequest gameAbortedRequest);

		void LocalPlayerQuitGame(IPlayerSeat robot, int status);

		void OtherPlayerQuitGame(IPlayerSeat robot, int status);

		void PlayerJoinGame(IPlayerSeat player);

		void MessageReceived(U message);
	}
}

/*
 * Passes server game events to a distant-gameplay logic object for the current game. Init
 * subscribes eight handlers on ServerConnection, and Dispose removes the same eight. Most handlers
 * drop messages whose game_id differs from Persistence.CurrentGameDetails, and several also stop
 * once the logic reports game over or an outcome. Incoming players are merged into the logic's
 * PlayersSeats by RefreshPlayerSeat. A serialized state replaces the logic's GameState only
 * through RetrieveGameState, which refuses states that are behind. Outgoing moves go through
 * CommitAction, which rotates the turn order and sends the whole state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TorsaNix.Utils.Extensions;
using com.zenmerix;
using com.zenmerix.@async;
using TorsaNix.Utils;

namespace TorsaNix.Network.ScalableServer
{
    public class DistantGameplayComponent<T, U> : ILogic, IDisposable
        where T : GameStateBase
        where U : IMessage
    {
        /// <summary>
        /// Receives the seat list, current player, game state and every notification; it is only
        /// assigned in the constructor.
        /// </summary>
        IDistantGameplayLogic<T, U> _distantGameplayLogic;

        public DistantGameplayComponent(ServerConnection serverConnection, Persistence persistence, IDistantGameplayLogic<T, U> distantGameplayLogic)
        {
            ServerConnection = serverConnection;
            Persistence = persistence;
            _distantGameplayLogic = distantGameplayLogic;
        }

        public Persistence Persistence { get; set; }

        public ServerConnection ServerConnection { get; set; }

        /// <summary>
        /// Should run once before events are expected; each further call adds every handler again,
        /// so each event would be handled once per call.
        /// </summary>
        public void Init()
        {
            ServerConnection.GameStatusReportEvent += ServerConnection_GameStatusReportEvent;
            ServerConnection.ActionRequiredEvent += ServerConnection_ActionRequiredEvent;
            ServerConnection.PlayerPresenceUpdatedEvent += ServerConnection_PlayerPresenceUpdatedEvent;
            ServerConnection.GameAbortedEvent += ServerConnection_GameAbortedEvent;
            ServerConnection.PlayerReplacedEvent += ServerConnection_PlayerReplacedEvent;
            ServerConnection.ClientDataEvent += ServerConnection_ClientDataEvent;
            ServerConnection.GameOutcomeEvent += ServerConnection_GameOutcomeEvent;
            ServerConnection.PlayerTimeoutEvent += ServerConnection_PlayerTimeoutEvent;
        }

        /// <summary>
        /// With nextPlayerTurn true, the first id in NextPlayers moves to the end before sending,
        /// so [3, 5, 7] is sent as [5, 7, 3]; this expects NextPlayers to hold at least one id. The
        /// acting id sent is the current player's LocalId.
        /// </summary>
        public void CommitAction(bool nextPlayerTurn = true)
        {
            if (nextPlayerTurn)
            {
                int firstPlayerId = _distantGameplayLogic.GameState.NextPlayers.First();
                _distantGameplayLogic.GameState.NextPlayers.RemoveAt(0);
                _distantGameplayLogic.GameState.NextPlayers.Add(firstPlayerId);
            }

            int currentId = _distantGameplayLogic.CurrentPlayer.LocalId;
            ServerConnection.CommitAction<T>(Persistence.CurrentGameDetails.game_id, currentId, _distantGameplayLogic.GameState.NextPlayers, _distantGameplayLogic.GameState);
        }

        /// <summary>
        /// Sync games first get a leave request for the current game id; every mode then sends the
        /// switched-to-game request, so CurrentGameDetails must be set.
        /// </summary>
        public void LeaveGame()
        {
            if (Persistence.CurrentGameDetails.configuration.game_mode == GameConfiguration.GameMode.Sync)
            {
                ServerConnection.LeaveSyncGameRequest(Persistence.CurrentGameDetails.game_id);
            }
            ServerConnection.SwitchedToGameRequest();
        }

        /// <summary>
        /// Adds a seat only for each player not yet seated, matching seat LocalId to player id;
        /// existing seats stay as they are, even for players missing from dowPlayers. A new seat is
        /// a robot if its id is in leftPlayers, the local seat if its w_w_w_id equals the connected
        /// player's, and a distant seat otherwise.
        /// </summary>
        void RefreshPlayerSeat(List<Player> dowPlayers, List<int> leftPlayers)
        {
            foreach (Player dowPlayer in dowPlayers)
            {
                IPlayerSeat playerSeat = _distantGameplayLogic.PlayersSeats.Find(ps => ps.LocalId == dowPlayer.id);
                if (playerSeat == null)
                {
                    if (leftPlayers.Contains(dowPlayer.id))
                    {
                        playerSeat = new RobotPlayerSeat(dowPlayer);
                    }
                    else if (dowPlayer.w_w_w_id == Persistence.ConnectedPlayer.w_w_w_id)
                    {
                        playerSeat = new LocalPlayerSeat(dowPlayer);
                        // Copies the seat's LocalId into the connected player so id lookups match
                        // this seat.
                        Persistence.ConnectedPlayer.id = playerSeat.LocalId;
                    }
                    else
                    {
                        playerSeat = new DistantPlayerSeat(dowPlayer, true);
                    }
                    _distantGameplayLogic.PlayersSeats.Add(playerSeat);
                }
            }
            // Rebinds CurrentPlayer to the listed seat with the same w_w_w_id, so it points at the
            // list's instance; List.Find yields null if none matches.
            if (_distantGameplayLogic.CurrentPlayer != null)
            {
                _distantGameplayLogic.CurrentPlayer = _distantGameplayLogic.PlayersSeats.Find(ps => ps.DoWPlayer.w_w_w_id == _distantGameplayLogic.CurrentPlayer.DoWPlayer.w_w_w_id);
            }
        }

        /// <summary>
        /// Returns false only when a non-empty state was read but has fewer events than the current
        /// one, which is then kept: with 10 current events, an incoming 12 or 10 replaces it and 9
        /// is dropped. Null or empty data changes nothing and returns true. CheckGameState runs on
        /// each decoded state before the comparison.
        /// </summary>
        bool RetrieveGameState(byte[] data)
        {
            var updatedGameState = true;

            if (data != null && data.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    T gameState = (T)ServerConnection.GameDataModel.Deserialize(stream, null, typeof(T));
                    gameState.CheckGameState();

                    if (gameState.Events.Count >= _distantGameplayLogic.GameState.Events.Count)
                    {
                        _distantGameplayLogic.GameState = gameState;
                    }
                    else
                    {
                        updatedGameState = false;
                    }
                }
            }

            return updatedGameState;
        }

        /// <summary>
        /// Only this handler allows a missing current game; it logs the report as a warning. For
        /// the current game it refreshes seats, treating left_players as robots, then the state,
        /// then next players and status, even if the state was stale and kept.
        /// </summary>
        void ServerConnection_GameStatusReportEvent(StatusReport statusReport)
        {
            if (Persistence.CurrentGameDetails == null)
            {
                Hashtable info = Reflection.HashtableFromObject(statusReport);
                GalterixLogger.Warning(nameof(DistantGameplayComponent<T, U>), "Received a status report, but there is no current game", info);
                return;
            }

            if (statusReport.game_id == Persistence.CurrentGameDetails.game_id)
            {
                RefreshPlayerSeat(statusReport.players, statusReport.left_players);
                RetrieveGameState(statusReport.data);
                _distantGameplayLogic.UpdateNextPlayer(statusReport.next_player_ids, false);
                _distantGameplayLogic.RefreshGameStatus(statusReport);
            }
        }

        /// <summary>
        /// Seats are refreshed with no left players, so a newly seen player becomes a local or
        /// distant seat. A DataCorruptedException from these steps is logged and the remaining
        /// steps are skipped; other exceptions propagate.
        /// </summary>
        void ServerConnection_ActionRequiredEvent(ActionRequiredRequest actionRequiredRequest)
        {
            try
            {
                if (actionRequiredRequest.game_id == Persistence.CurrentGameDetails.game_id)
                {
                    RefreshPlayerSeat(actionRequiredRequest.players, new List<int>());
                    RetrieveGameState(actionRequiredRequest.state);
                    _distantGameplayLogic.UpdateNextPlayer(actionRequiredRequest.next_player_ids, false);
                }
            }
            catch (DataCorruptedException e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// A distant seat is online exactly when its LocalId is in in_game; local and robot seats
        /// are untouched, and the logic is notified once after all seats are set.
        /// </summary>
        void ServerConnection_PlayerPresenceUpdatedEvent(PlayerPresenceUpdateRequest playerPresenceUpdateRequest)
        {
            if (_distantGameplayLogic.IsGameOverOrGameOutcome() ||
                playerPresenceUpdateRequest.game_id != Persistence.CurrentGameDetails.game_id)
            {
                return;
            }

            foreach (IPlayerSeat playerSeat in _distantGameplayLogic.PlayersSeats)
            {
                DistantPlayerSeat distantPlayer = playerSeat as DistantPlayerSeat;
                if (distantPlayer != null)
                {
                    distantPlayer.Online = playerPresenceUpdateRequest.in_game.Contains(distantPlayer.LocalId);
                }
            }
            _distantGameplayLogic.PlayerPresenceUpdated();
        }

        void ServerConnection_GameAbortedEvent(GameAbortedRequest gameAbortedRequest)
        {
            if (_distantGameplayLogic.IsGameOverOrGameOutcome() ||
                gameAbortedRequest.game_id != Persistence.CurrentGameDetails.game_id)
            {
                return;
            }

            _distantGameplayLogic.GameAborted(gameAbortedRequest);
        }

        /// <summary>
        /// player_id must name an existing seat. That seat is swapped for a new one that keeps its
        /// DoWPlayer, and the new seat is appended, so it moves to the end of PlayersSeats.
        /// </summary>
        void ServerConnection_PlayerReplacedEvent(PlayerReplacedRequest playerReplacedRequest)
        {
            if (_distantGameplayLogic.IsGameOverOrGameOutcome() ||
                playerReplacedRequest.game_id != Persistence.CurrentGameDetails.game_id)
            {
                return;
            }

            IPlayerSeat replacedSeat = _distantGameplayLogic.PlayersSeats.Find(p => p.LocalId == playerReplacedRequest.player_id);
            if (playerReplacedRequest.become_robot)
            {
                var newRobot = new RobotPlayerSeat(replacedSeat.DoWPlayer);
                _distantGameplayLogic.PlayersSeats.Remove(replacedSeat);
                _distantGameplayLogic.PlayersSeats.Add(newRobot);

                // Only the loss of the local seat sets game over; another player's loss just
                // notifies the logic.
                if (replacedSeat is LocalPlayerSeat)
                {
                    _distantGameplayLogic.SetGameOver();
                    _distantGameplayLogic.LocalPlayerQuitGame(newRobot, playerReplacedRequest.status);
                }
                else
                {
                    _distantGameplayLogic.OtherPlayerQuitGame(newRobot, playerReplacedRequest.status);
                }
            }
            else
            {
                var newPlayer = new DistantPlayerSeat(replacedSeat.DoWPlayer, true);
                _distantGameplayLogic.PlayersSeats.Remove(replacedSeat);
                _distantGameplayLogic.PlayersSeats.Add(newPlayer);
                _distantGameplayLogic.PlayerJoinGame(newPlayer);
            }
        }

        /// <summary>
        /// Checks neither the game id nor the game-over state: any non-empty payload is decoded as
        /// U and passed on, and null or empty data is ignored.
        /// </summary>
        void ServerConnection_ClientDataEvent(ClientDataRequest clientDataRequest)
        {
            if (clientDataRequest.data != null && clientDataRequest.data.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(clientDataRequest.data))
                {
                    U message = (U)ServerConnection.GameDataModel.Deserialize(stream, null, typeof(U));
                    _distantGameplayLogic.MessageReceived(message);
                }
            }
        }

        /// <summary>
        /// The final state is applied before the outcome flag is set; a stale state is kept, but
        /// the outcome is still set.
        /// </summary>
        void ServerConnection_GameOutcomeEvent(GameOutcomeRequest gameOutcomeRequest)
        {
            if (_distantGameplayLogic.IsGameOverOrGameOutcome() ||
                gameOutcomeRequest.game_id != Persistence.CurrentGameDetails.game_id)
            {
                return;
            }

            RetrieveGameState(gameOutcomeRequest.data);
            _distantGameplayLogic.SetGameOutcome(true);
        }

        /// <summary>
        /// Next players are updated only when the state was accepted or empty, so a timeout that
        /// carries an older state than the local one changes nothing.
        /// </summary>
        void ServerConnection_PlayerTimeoutEvent(PlayerTimeoutRequest playerTimeoutRequest)
        {
            if (_distantGameplayLogic.IsGameOverOrGameOutcome() ||
                playerTimeoutRequest.game_id != Persistence.CurrentGameDetails.game_id)
            {
                return;
            }

            var gameStateUpdated = RetrieveGameState(playerTimeoutRequest.state);
            if (gameStateUpdated)
            {
                _distantGameplayLogic.UpdateNextPlayer(playerTimeoutRequest.next_player_ids, true);
            }
        }

        /// <summary>
        /// Unsubscribes from whatever ServerConnection the property holds now; this is the one Init
        /// used only if the property was not reassigned in between.
        /// </summary>
        public void Dispose()
        {
            ServerConnection.GameStatusReportEvent -= ServerConnection_GameStatusReportEvent;
            ServerConnection.ActionRequiredEvent -= ServerConnection_ActionRequiredEvent;
            ServerConnection.PlayerPresenceUpdatedEvent -= ServerConnection_PlayerPresenceUpdatedEvent;
            ServerConnection.GameAbortedEvent -= ServerConnection_GameAbortedEvent;
            ServerConnection.PlayerReplacedEvent -= ServerConnection_PlayerReplacedEvent;
            ServerConnection.ClientDataEvent -= ServerConnection_ClientDataEvent;
            ServerConnection.GameOutcomeEvent -= ServerConnection_GameOutcomeEvent;
            ServerConnection.PlayerTimeoutEvent -= ServerConnection_PlayerTimeoutEvent;
        }
    }
}

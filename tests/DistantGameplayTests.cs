/*
 * Feeds server messages for games 8 and 9 to a DistantGameplayComponent while game 9 is the
 * current game, then reads back what the ExampleLogic recorded in Told, its seats and its game
 * state. A marker message ends every batch and the test waits for it, so each check runs after the
 * whole batch has been handled. States are serialized with a chosen number of events, and the
 * event count shows which state reached the logic. The last test checks the requests the component
 * sends for commits and for leaving.
 */
using com.zenmerix;
using com.zenmerix.@async;
using TorsaNix.Network.ScalableServer;
using Xunit;

/// <summary>
/// DistantGameplayComponent over the example's logic in game 9, with the server's events sent by
/// the stand-in.
/// </summary>
public class DistantGameplayTests : IDisposable
{
	readonly Peer _peer = Peer.Authenticated();
	readonly ExampleLogic _logic;
	readonly DistantGameplayComponent<ExampleState, ExampleMessage> _gameplay;
	readonly Player _me;
	/// <summary>
	/// Ids 50 and 60 are the ones matched by next_player_ids, left_players and in_game in the
	/// messages below.
	/// </summary>
	readonly Player _other = new Player { id = 50, w_w_w_id = 51 };
	readonly Player _left = new Player { id = 60, w_w_w_id = 61 };
	/// <summary>
	/// Counter that makes each Receive marker unique.
	/// </summary>
	int _sync;

	public DistantGameplayTests()
	{
		Persistence persistence = _peer.Manager.Persistence;
		// Game 9 in sync mode is the current game, so messages for game 8 are expected to be
		// ignored.
		persistence.CurrentGameDetails = new GameCreatedRequest { game_id = 9, configuration = new GameConfiguration { game_mode = GameConfiguration.GameMode.Sync } };
		_me = persistence.ConnectedPlayer;
		_logic = new ExampleLogic(_peer.Connection, persistence);
		_gameplay = new DistantGameplayComponent<ExampleState, ExampleMessage>(_peer.Connection, persistence, _logic);
		_gameplay.Init();
	}

	public void Dispose()
	{
		_gameplay.Dispose();
		_peer.Dispose();
	}

	static byte[] State(int events)
	{
		ExampleState state = new ExampleState();
		// States hold the events "event 1" to "event n", so their count identifies which message
		// the logic took.
		state.Events.AddRange(Enumerable.Range(1, events).Select(i => "event " + i));
		MemoryStream stream = new MemoryStream();
		new TorsaNixSerializer().Serialize(stream, state);
		return stream.ToArray();
	}

	/// <summary>Sends the messages, then client data that reaches the logic after them.</summary>
	void Receive(params Message[] messages)
	{
		string sync = "sync " + ++_sync;
		MemoryStream data = new MemoryStream();
		new TorsaNixSerializer().Serialize(data, new ExampleMessage { text = sync });
		foreach (Message message in messages.Append(new Message { client_data_request = new ClientDataRequest { data = data.ToArray() } }))
			_peer.Server.Send(message);
		// The wait relies on the marker being handled after the messages sent before it.
		_peer.RunUntil(() => _logic.Told.Contains("message: " + sync));
	}

	[Fact]
	public void StateReportsOfTheCurrentGameReachTheLogicAndStaleOrOtherOnesDoNot()
	{
		Receive(
			new Message { game_status_report_request = new GameStatusReportRequest { reports = { new StatusReport { game_id = 8, data = State(5), players = { _other } } } } },
			new Message { game_status_report_request = new GameStatusReportRequest { reports = { new StatusReport { game_id = 9, data = State(2), players = { _me, _other, _left }, left_players = { 60 }, next_player_ids = { 50, _me.id } } } } });
		// Player 60 is listed in left_players and takes a robot seat, while 50 is a distant
		// player.
		Assert.Equal("LocalPlayerSeat " + _me.id + ", DistantPlayerSeat 50, RobotPlayerSeat 60", _logic.Seats());
		Assert.Equal((2, _me.id), (_logic.GameState.Events.Count, _logic.CurrentPlayer.LocalId));
		Assert.Equal(new[] { 50, _me.id }, _logic.GameState.NextPlayers);
		Assert.DoesNotContain(_logic.Told, told => told.StartsWith("status of game 8"));

		Receive(
			new Message { action_required_request = new ActionRequiredRequest { game_id = 9, state = State(3), next_player_ids = { _me.id } } },
			new Message { action_required_request = new ActionRequiredRequest { game_id = 8, state = State(9) } },
			new Message { player_timeout_request = new PlayerTimeoutRequest { game_id = 9, state = State(1), next_player_ids = { 50 } } });
		// The action required with 3 events is taken and the one for game 8 is ignored. The
		// timeout with only 1 event leaves both the state and the turn order as they were.
		Assert.Equal(3, _logic.GameState.Events.Count);
		Assert.Equal(new[] { _me.id }, _logic.GameState.NextPlayers);

		Receive(new Message { player_timeout_request = new PlayerTimeoutRequest { game_id = 9, state = State(4), next_player_ids = { 50 } } });
		// A timeout carrying 4 events, more than the 3 held, is taken and reported.
		Assert.Contains("next players 50 after a timeout", _logic.Told);

		Receive(
			new Message { game_outcome_request = new GameOutcomeRequest { game_id = 8, data = State(7) } },
			new Message { game_outcome_request = new GameOutcomeRequest { game_id = 9, data = State(6) } },
			new Message { player_timeout_request = new PlayerTimeoutRequest { game_id = 9, state = State(8) } });
		// Only game 9's outcome is reported, and the timeout after it with 8 events no longer
		// replaces the state of 6.
		Assert.Equal(new[] { "game outcome with 6 events" }, _logic.Told.Where(told => told.StartsWith("game outcome")));
		Assert.Equal(6, _logic.GameState.Events.Count);
	}

	[Fact]
	public void PresenceReplacementsAbortAndLocalQuitReachTheLogicUntilTheGameIsOver()
	{
		Receive(new Message { game_status_report_request = new GameStatusReportRequest { reports = { new StatusReport { game_id = 9, data = State(1), players = { _me, _other } } } } });

		Receive(
			new Message { player_presence_update_request = new PlayerPresenceUpdateRequest { game_id = 9 } },
			new Message { player_presence_update_request = new PlayerPresenceUpdateRequest { game_id = 8, in_game = { 50 } } });
		// A game 9 presence update with no one in game marks 50 offline, while the game 8 update
		// listing 50 changes nothing.
		Assert.Equal("LocalPlayerSeat " + _me.id + ", DistantPlayerSeat 50 offline", _logic.Seats());

		Receive(new Message { player_replaced_request = new PlayerReplacedRequest { game_id = 9, player_id = 50, become_robot = true, status = 3 } });
		Assert.Equal("LocalPlayerSeat " + _me.id + ", RobotPlayerSeat 50", _logic.Seats());
		Receive(
			new Message { player_replaced_request = new PlayerReplacedRequest { game_id = 9, player_id = 50 } },
			new Message { player_replaced_request = new PlayerReplacedRequest { game_id = 8, player_id = 50, become_robot = true } },
			new Message { game_aborted_request = new GameAbortedRequest { game_id = 8 } },
			new Message { game_aborted_request = new GameAbortedRequest { game_id = 9 } });
		// Replacing 50 without become_robot brings it back as a distant player, and the game 8
		// replacement and abort change nothing.
		Assert.Equal("LocalPlayerSeat " + _me.id + ", DistantPlayerSeat 50", _logic.Seats());

		Receive(
			new Message { player_replaced_request = new PlayerReplacedRequest { game_id = 9, player_id = _me.id, become_robot = true, status = 2 } },
			new Message { game_aborted_request = new GameAbortedRequest { game_id = 9 } },
			new Message { player_presence_update_request = new PlayerPresenceUpdateRequest { game_id = 9 } });
		// After game 9 is aborted and over, the local player's robot replacement is still told,
		// but the second abort and the presence update are not.
		Assert.Equal(new[] { "presence: " + "LocalPlayerSeat " + _me.id + ", DistantPlayerSeat 50 offline", "player 50 quit, status 3", "player 50 joined", "game 9 aborted", "game over", "local player " + _me.id + " quit, status 2" },
			_logic.Told.Where(told => !told.StartsWith("message: sync") && !told.StartsWith("status") && !told.StartsWith("next players")));
	}

	[Fact]
	public void CommitActionRotatesTheTurnOrderAndLeaveGameLeavesOnlyASyncGame()
	{
		// Turn order 3, 1, 2: both commits are expected to send 1, 2, 3, with the first player
		// moved to the end.
		_logic.GameState.NextPlayers = new List<int> { 3, 1, 2 };
		_gameplay.CommitAction();
		_gameplay.CommitAction(false);
		List<CommitActionRequest> commits = _peer.Sent(m => m.commit_action_request, 2);
		Assert.Equal((9L, _me.id), (commits[0].game_id, commits[0].player_id));
		Assert.Equal(new[] { 1, 2, 3 }, commits[0].next_player_ids);
		Assert.Equal(new[] { 1, 2, 3 }, commits[1].next_player_ids);

		// In sync mode, leaving sends a switch and a sync-game leave, and in async mode only the
		// switch, which makes two switches and one leave for game 9.
		_gameplay.LeaveGame();
		_peer.Manager.Persistence.CurrentGameDetails.configuration.game_mode = GameConfiguration.GameMode.Async;
		_gameplay.LeaveGame();
		_peer.Sent(m => m.switched_to_game_request, 2);
		Assert.Equal(9, _peer.Sent(m => m.leave_sync_game_request).Single().game_id);
	}
}

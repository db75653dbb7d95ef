/*
 * Calls each request method of an authenticated ServerConnection and checks, through the messages
 * the test server got, that each one carries the values passed in. Serialized payloads such as
 * states and multicast data are decoded back with TorsaNixSerializer so their fields can be
 * compared. Only the lobby test waits for replies, by subscribing to the connection's events and
 * running the connection until they arrive. A fresh authenticated peer is made for each test and
 * disposed after it.
 */
using com.zenmerix.@async;
using com.zenmerix.game.push;
using TorsaNix.Network.ScalableServer;
using Xunit;

/// <summary>Each request method sends its request with the values it was given.</summary>
public class RequestTests : IDisposable
{
	/// <summary>
	/// A shared sync-mode configuration whose game_mode the tests expect to come through unchanged.
	/// </summary>
	static readonly GameConfiguration Sync = new GameConfiguration { game_mode = GameConfiguration.GameMode.Sync };

	readonly Peer _peer = Peer.Authenticated();

	ServerConnection Connection
	{
		get { return _peer.Connection; }
	}

	public void Dispose()
	{
		_peer.Dispose();
	}

	/// <summary>
	/// Reads bytes written by TorsaNixSerializer back into a T, so tests compare decoded fields
	/// rather than raw bytes.
	/// </summary>
	static T Decode<T>(byte[] data)
	{
		return (T)new TorsaNixSerializer().Deserialize(new MemoryStream(data), null, typeof(T));
	}

	[Fact]
	public void GamesAndInvitations()
	{
		Connection.CreateInvitationGame(Sync, new List<int> { 5, 6 });
		Connection.CreateOnlineGame(Sync, "secret");
		// The invitation answers follow call order: game 7 accepted, game 8 declined.
		Connection.AcceptInvitation(7);
		Connection.DeclineInvitation(8);

		// Friends and configuration go in engage_game_with_friends_request, and the online game's
		// password goes in lobby_create_game_request.
		EngageGameWithFriendsRequest engage = _peer.Sent(m => m.engage_game_with_friends_request)[0];
		Assert.Equal(new[] { 5, 6 }, engage.friends);
		Assert.Equal(GameConfiguration.GameMode.Sync, engage.configuration.game_mode);
		LobbyCreateGameRequest create = _peer.Sent(m => m.lobby_create_game_request)[0];
		Assert.Equal(("secret", GameConfiguration.GameMode.Sync), (create.password, create.configuration.game_mode));
		Assert.Equal(new[] { (7L, true), (8L, false) }, _peer.Sent(m => m.answer_invitation_request, 2).Select(a => (a.game_id, a.accept)));
	}

	[Fact]
	public void InGame()
	{
		// Turn 4 marks this state so its serialized copies in the commit and the game over can be
		// recognized after decoding.
		TestState state = new TestState { Turn = 4 };
		Connection.CommitAction(9, 1, new List<int> { 2, 1 }, state);
		Connection.MultiCastDataRequest(9, new List<int> { 2 }, new ExampleMessage { text = "hi" });
		// Each pair is a player id and a score, in that order.
		Connection.GameOverRequest(9, new List<TorsaNix.Utils.Tuple<int, int>> { new(1, 30), new(2, 30), new(3, 10) }, state, true);
		Connection.GameOutcomeConfirmationRequest(9, 1);
		Connection.GameAbortedConfirmationRequest(9, 2);
		Connection.GameForfeitRequest(9);
		Connection.LeaveSyncGameRequest(9);
		Connection.ResumeSyncGameRequest(9);
		Connection.SwitchedToGameRequest(9);
		Connection.GetClocksRequest(9);
		Connection.WhatsNewPussycat(9);

		CommitActionRequest commit = _peer.Sent(m => m.commit_action_request)[0];
		Assert.Equal((9L, 1, 4), (commit.game_id, commit.player_id, Decode<TestState>(commit.next_state).Turn));
		Assert.Equal(new[] { 2, 1 }, commit.next_player_ids);
		MulticastDataRequest data = _peer.Sent(m => m.multicast_data_request)[0];
		Assert.Equal((9L, 2, "hi"), (data.game_id, data.recipient_ids.Single(), Decode<ExampleMessage>(data.data).text));
		GameOverRequest gameOver = _peer.Sent(m => m.game_over_request)[0];
		Assert.Equal((9L, true, 4), (gameOver.game_id, gameOver.is_ranked, Decode<TestState>(gameOver.data).Turn));
		// Ranks follow list order, 1 to 3, while both players on the top score of 30 count as
		// winners and the player with 10 does not.
		Assert.Equal(new[] { (1, 1, 30, true), (2, 2, 30, true), (3, 3, 10, false) }, gameOver.finalScores.Select(s => (s.game_rank, s.player_id, s.game_score, s.winner)));
		GameOutcomeConfirmationRequest outcome = _peer.Sent(m => m.game_outcome_confirmation_request)[0];
		GameAbortedConfirmationRequest aborted = _peer.Sent(m => m.game_aborted_confirmation_request)[0];
		Assert.Equal(((9L, 1), (9L, 2)), ((outcome.game_id, outcome.player_id), (aborted.game_id, aborted.player_id)));
		// These requests carry only a game id, which must be 9 in each one.
		long[] gameIds =
		{
			_peer.Sent(m => m.game_forfeit_request)[0].game_id,
			_peer.Sent(m => m.leave_sync_game_request)[0].game_id,
			_peer.Sent(m => m.resume_sync_game_request)[0].game_id,
			_peer.Sent(m => m.switched_to_game_request)[0].game_id,
			_peer.Sent(m => m.get_clocks_request)[0].game_id,
			_peer.Sent(m => m.whats_new_pussycat_request)[0].game_id
		};
		Assert.All(gameIds, id => Assert.Equal(9, id));
	}

	[Fact]
	public void BuddiesIgnoresPlayerInfoAndPresence()
	{
		Connection.AddBuddy(3);
		Connection.RemoveBuddy(4);
		Connection.AddToIgnore(5);
		Connection.RemoveFromIgnore(6);
		Connection.AsyncBuddyListRequest();
		Connection.AsyncIgnoreListRequest();
		Connection.AskPlayerInfoRequest(7);
		Connection.RegisterPresenceRequest(new List<int> { 1, 2 });
		Connection.UnregisterPresenceRequest(new List<int> { 2 });
		Connection.SubscribePresenceServiceRequest();
		Connection.UnsubscribePresenceServiceRequest();

		// ADD and REMOVE follow the order of the calls, and each request carries the player id it
		// was given.
		Assert.Equal(new[] { (AsyncBuddyManagementRequest.Operation.ADD, 3), (AsyncBuddyManagementRequest.Operation.REMOVE, 4) },
			_peer.Sent(m => m.async_buddy_management_request, 2).Select(b => (b.operation, b.buddy.player_id)));
		Assert.Equal(new[] { (AsyncIgnoreManagementRequest.Operation.ADD, 5), (AsyncIgnoreManagementRequest.Operation.REMOVE, 6) },
			_peer.Sent(m => m.async_ignore_management_request, 2).Select(i => (i.operation, i.ignore.player_id)));
		// List and presence-service requests carry no values, so the test only checks that they
		// were sent.
		_peer.Sent(m => m.async_buddy_list_request);
		_peer.Sent(m => m.async_ignore_list_request);
		Assert.Equal(7, _peer.Sent(m => m.ask_player_info_request)[0].player_id);
		Assert.Equal(new[] { 1, 2 }, _peer.Sent(m => m.register_presence_request)[0].player_ids);
		Assert.Equal(new[] { 2 }, _peer.Sent(m => m.unregister_presence_request)[0].player_ids);
		_peer.Sent(m => m.subscribe_presence_service_request);
		_peer.Sent(m => m.unsubscribe_presence_service_request);
	}

	[Fact]
	public void LobbyAndChat()
	{
		GameCreatedRequest created = null;
		List<SmallPlayer> players = null;
		GameList games = null;
		string chat = null;
		bool exited = false;
		Connection.GameCreatedEvent += game => created = game;
		Connection.LobbyPlayerListEvent += list => players = list;
		Connection.LobbyGameListEvent += list => games = list;
		Connection.ClientChatEvent += line => chat = line.text;
		Connection.LobbyExitedEvent += _ => exited = true;
		// Empty password; the GameCreatedEvent reply supplies the game id that the lobby calls
		// below need.
		Connection.CreateOnlineGame(Sync, "");
		_peer.RunUntil(() => created != null);

		Connection.EnterLobbyRequest();
		Connection.LobbyJoinGameRequest(created.game_id, "secret", new byte[] { 1, 2 });
		Connection.LobbyLeaveGameRequest(created.game_id);
		Connection.MultiCastChatRequest("hello", created.game_id);
		Connection.GetChatHistoryRequest(created.game_id);
		Connection.ExitLobbyRequest();
		// The wait covers every reply the lobby calls produce before any of them is checked.
		_peer.RunUntil(() => players != null && games != null && chat != null && exited);

		// The lobby lists only the connected player, named after the system user.
		Assert.Equal((_peer.Manager.Persistence.ConnectedPlayer.id, Environment.UserName), (players.Single().id, players.Single().name));
		Assert.Equal(new[] { created.game_id }, games.game_ids);
		Assert.Equal("hello", chat);
		LobbyJoinGameRequest join = _peer.Sent(m => m.lobby_join_game_request)[0];
		// The user data bytes 1 and 2 read as hex 0102.
		Assert.Equal((created.game_id, "secret", "0102"), (join.game_id, join.password, Convert.ToHexString(join.user_data)));
		Assert.Equal(created.game_id, _peer.Sent(m => m.lobby_leave_game_request)[0].game_id);
		Assert.Equal(created.game_id, _peer.Sent(m => m.multicast_chat_request)[0].game_id);
		Assert.Equal(created.game_id, _peer.Sent(m => m.get_chat_history_request)[0].game_id);
	}

	[Fact]
	public void ObservingServerStatisticsAndDeviceUnlink()
	{
		// The arguments map to game id, observer and observer session, in that order.
		Connection.StartObserveGameRequest(9, 2, 77);
		Connection.StopObserveGameRequest(9, 77);
		Connection.AskServerStatisticsRequest(true);
		Connection.AsyncUnlinkDeviceRequest(Devices.Type.IOS, new byte[] { 4, 2 });

		StartObserveGameRequest start = _peer.Sent(m => m.start_observe_game_request)[0];
		Assert.Equal((9L, 2, 77L), (start.game_id, start.observer, start.observer_session));
		StopObserveGameRequest stop = _peer.Sent(m => m.stop_observe_game_request)[0];
		Assert.Equal((9L, 77L), (stop.game_id, stop.session));
		Assert.True(_peer.Sent(m => m.ask_server_statistics_request)[0].subscribe);
		DeviceType device = _peer.Sent(m => m.async_unlink_device_request)[0].device;
		// The device type and the token bytes 4 and 2 must arrive unchanged.
		Assert.Equal((Devices.Type.IOS, "0402"), (device.type, Convert.ToHexString(device.token)));
	}
}

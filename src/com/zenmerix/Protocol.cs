// Protocol of the Scalable Server: protobuf-net contracts, in the shape of generated code, with
// the fields that the client reads or sets.
using ProtoBuf;
using System.Collections.Generic;
using System.Reflection;

namespace com.zenmerix
{
	[ProtoContract] public partial class Player
	{
		/// <summary>
		/// protobuf-net identifies fields by these tags, not by property names, so renaming is
		/// harmless but renumbering breaks exchange with existing peers; partial lets other
		/// declarations add members.
		/// </summary>
		[ProtoMember(1)] public int id { get; set; }
		/// <summary>
		/// A second integer id carried next to id under tag 2.
		/// </summary>
		[ProtoMember(2)] public int w_w_w_id { get; set; }
	}

	/// <summary>
	/// DEFAULT is the only value and is zero, so an auth request that never sets game_type still
	/// carries DEFAULT.
	/// </summary>
	public enum GameType { DEFAULT = 0 }

	[ProtoContract] public partial class FinalScore
	{
		[ProtoMember(1)] public int player_id { get; set; }
		[ProtoMember(2)] public int game_rank { get; set; }
		[ProtoMember(3)] public int game_score { get; set; }
		/// <summary>
		/// One player's rank, score and winner flag; GameOverRequest carries a list of these in
		/// finalScores.
		/// </summary>
		[ProtoMember(4)] public bool winner { get; set; }
	}

	public static class AsyncMessageHelper
	{
		/// <summary>The one request that the message holds, or null when it holds none.</summary>
		public static object GetRequestByMessage(com.zenmerix.async.Message message)
		{
			// Walks every public property of Message and returns the first class-typed one that is
			// set; request_number is an int, so it is never returned.
			foreach (PropertyInfo property in typeof(com.zenmerix.async.Message).GetProperties())
			{
				// Value-typed properties are skipped before GetValue; message must not be null,
				// because GetValue reads instance properties from it.
				object request = property.PropertyType.IsClass ? property.GetValue(message) : null;
				// Stops at the first set request; when a message holds only one, as the summary
				// expects, property order does not matter.
				if (request != null)
					return request;
			}
			// Also reached when only request_number is set.
			return null;
		}
	}
}

namespace com.zenmerix.game.push
{
	[ProtoContract] public partial class Devices
	{
		/// <summary>
		/// WIN is zero, so a DeviceType whose type is never set reads as WIN.
		/// </summary>
		public enum Type { WIN = 0, IOS = 1, ANDROID = 2 }
	}

	[ProtoContract] public partial class DeviceType
	{
		[ProtoMember(1)] public Devices.Type type { get; set; }
		/// <summary>
		/// The device token is raw bytes, written by protobuf-net as a length-delimited field of
		/// any length.
		/// </summary>
		[ProtoMember(2)] public byte[] token { get; set; }
	}
}

namespace com.zenmerix.@async
{
	[ProtoContract] public partial class Packet
	{
		/// <summary>
		/// A packet wraps one Message under tag 1; every request is reached through payload.
		/// </summary>
		[ProtoMember(1)] public Message payload { get; set; }
	}

	[ProtoContract] public partial class Message
	{
		/// <summary>
		/// Tag 1 holds this counter, so request fields start at tag 2.
		/// </summary>
		[ProtoMember(1)] public int request_number { get; set; }
		/// <summary>
		/// From here on, each property is one request kind with its own tag from 2 to 76; a message
		/// is meant to set one, and the unset ones stay null.
		/// </summary>
		[ProtoMember(2)] public AsyncAuthRequest async_auth_request { get; set; }
		[ProtoMember(3)] public AsyncConnectedRequest async_connected_request { get; set; }
		[ProtoMember(4)] public AsyncConnectionErrorRequest async_connection_error_request { get; set; }
		[ProtoMember(5)] public AsyncDisconnectRequest async_disconnect_request { get; set; }
		[ProtoMember(6)] public PingRequest ping_request { get; set; }
		[ProtoMember(7)] public EngageGameWithFriendsRequest engage_game_with_friends_request { get; set; }
		[ProtoMember(8)] public LobbyCreateGameRequest lobby_create_game_request { get; set; }
		[ProtoMember(9)] public GameCreatedRequest game_created_request { get; set; }
		[ProtoMember(10)] public AnswerInvitationRequest answer_invitation_request { get; set; }
		[ProtoMember(11)] public InvitationAnsweredRequest invitation_answered_request { get; set; }
		[ProtoMember(12)] public WhatsNewPussycatRequest whats_new_pussycat_request { get; set; }
		/// <summary>
		/// Tag 13 carries CommitActionRequest; tag 14, ActionCommitedRequest, is a different and
		/// empty type.
		/// </summary>
		[ProtoMember(13)] public CommitActionRequest commit_action_request { get; set; }
		[ProtoMember(14)] public ActionCommitedRequest action_commited_request { get; set; }
		[ProtoMember(15)] public ActionRequiredRequest action_required_request { get; set; }
		[ProtoMember(16)] public GameStatusReportRequest game_status_report_request { get; set; }
		[ProtoMember(17)] public PlayerPresenceUpdateRequest player_presence_update_request { get; set; }
		[ProtoMember(18)] public PlayerReplacedRequest player_replaced_request { get; set; }
		[ProtoMember(19)] public PlayerTimeoutRequest player_timeout_request { get; set; }
		[ProtoMember(20)] public MulticastDataRequest multicast_data_request { get; set; }
		[ProtoMember(21)] public ClientDataRequest client_data_request { get; set; }
		[ProtoMember(22)] public GameOverRequest game_over_request { get; set; }
		[ProtoMember(23)] public GameOutcomeRequest game_outcome_request { get; set; }
		[ProtoMember(24)] public GameOutcomeConfirmationRequest game_outcome_confirmation_request { get; set; }
		[ProtoMember(25)] public GameAbortedRequest game_aborted_request { get; set; }
		[ProtoMember(26)] public GameAbortedConfirmationRequest game_aborted_confirmation_request { get; set; }
		[ProtoMember(27)] public GameForfeitRequest game_forfeit_request { get; set; }
		[ProtoMember(28)] public GameForfeitedRequest game_forfeited_request { get; set; }
		[ProtoMember(29)] public LeaveSyncGameRequest leave_sync_game_request { get; set; }
		[ProtoMember(30)] public ResumeSyncGameRequest resume_sync_game_request { get; set; }
		[ProtoMember(31)] public SwitchedToGameRequest switched_to_game_request { get; set; }
		[ProtoMember(32)] public GetClocksRequest get_clocks_request { get; set; }
		[ProtoMember(33)] public ClocksStatusRequest clocks_status_request { get; set; }
		[ProtoMember(34)] public AsyncBuddyListRequest async_buddy_list_request { get; set; }
		[ProtoMember(35)] public AsyncBuddyListContentRequest async_buddy_list_content_request { get; set; }
		[ProtoMember(36)] public AsyncBuddyManagementRequest async_buddy_management_request { get; set; }
		[ProtoMember(37)] public AsyncBuddyAddedRequest async_buddy_added_request { get; set; }
		[ProtoMember(38)] public AsyncBuddyRemovedRequest async_buddy_removed_request { get; set; }
		[ProtoMember(39)] public AsyncBuddyPresencePartialUpdateRequest async_buddy_presence_partial_update_request { get; set; }
		[ProtoMember(40)] public AsyncIgnoreListRequest async_ignore_list_request { get; set; }
		[ProtoMember(41)] public AsyncIgnoreListContentRequest async_ignore_list_content_request { get; set; }
		[ProtoMember(42)] public AsyncIgnoreManagementRequest async_ignore_management_request { get; set; }
		[ProtoMember(43)] public AsyncIgnoreAddedRequest async_ignore_added_request { get; set; }
		[ProtoMember(44)] public AsyncIgnoreRemovedRequest async_ignore_removed_request { get; set; }
		[ProtoMember(45)] public AskPlayerInfoRequest ask_player_info_request { get; set; }
		[ProtoMember(46)] public PlayerInfoRequest player_info_request { get; set; }
		[ProtoMember(47)] public LobbyPlayerInfoRequest lobby_player_info_request { get; set; }
		[ProtoMember(48)] public RegisterPresenceRequest register_presence_request { get; set; }
		[ProtoMember(49)] public UnregisterPresenceRequest unregister_presence_request { get; set; }
		[ProtoMember(50)] public SubscribePresenceServiceRequest subscribe_presence_service_request { get; set; }
		[ProtoMember(51)] public UnsubscribePresenceServiceRequest unsubscribe_presence_service_request { get; set; }
		[ProtoMember(52)] public EnterLobbyRequest enter_lobby_request { get; set; }
		[ProtoMember(53)] public LobbyEnteredRequest lobby_entered_request { get; set; }
		[ProtoMember(54)] public LobbyPlayerListRequest lobby_player_list_request { get; set; }
		[ProtoMember(55)] public LobbyGameListRequest lobby_game_list_request { get; set; }
		[ProtoMember(56)] public ExitLobbyRequest exit_lobby_request { get; set; }
		[ProtoMember(57)] public LobbyExitedRequest lobby_exited_request { get; set; }
		[ProtoMember(58)] public LobbyGameCreatedRequest lobby_game_created_request { get; set; }
		[ProtoMember(59)] public LobbyJoinGameRequest lobby_join_game_request { get; set; }
		[ProtoMember(60)] public LobbyJoinDeniedRequest lobby_join_denied_request { get; set; }
		[ProtoMember(61)] public LobbyLeaveGameRequest lobby_leave_game_request { get; set; }
		[ProtoMember(62)] public LobbyNewPlayerRequest lobby_new_player_request { get; set; }
		[ProtoMember(63)] public LobbyPlayerLeftGameRequest lobby_player_left_game_request { get; set; }
		[ProtoMember(64)] public MulticastChatRequest multicast_chat_request { get; set; }
		[ProtoMember(65)] public ClientChatRequest client_chat_request { get; set; }
		[ProtoMember(66)] public GetChatHistoryRequest get_chat_history_request { get; set; }
		[ProtoMember(67)] public ClientChatHistoryRequest client_chat_history_request { get; set; }
		[ProtoMember(68)] public ClientChatBlockedRequest client_chat_blocked_request { get; set; }
		[ProtoMember(69)] public ErrorRequest error_request { get; set; }
		[ProtoMember(70)] public AskServerStatisticsRequest ask_server_statistics_request { get; set; }
		[ProtoMember(71)] public ServerStatisticsRequest server_statistics_request { get; set; }
		[ProtoMember(72)] public AsyncUnlinkDeviceRequest async_unlink_device_request { get; set; }
		[ProtoMember(73)] public AsyncDeviceUnlinkedRequest async_device_unlinked_request { get; set; }
		[ProtoMember(74)] public StartObserveGameRequest start_observe_game_request { get; set; }
		[ProtoMember(75)] public StopObserveGameRequest stop_observe_game_request { get; set; }
		/// <summary>
		/// Tag 76 is the highest; a new kind needs an unused number, because peers that know the
		/// old meaning would read a reused tag as the wrong type.
		/// </summary>
		[ProtoMember(76)] public GameObservedRequest game_observed_request { get; set; }
	}

	[ProtoContract] public partial class Session
	{
		/// <summary>
		/// Session ids are 64-bit; the example keeps the connected session in Persistence and
		/// treats a non-null one as already authenticated.
		/// </summary>
		[ProtoMember(1)] public long id { get; set; }
	}

	[ProtoContract] public partial class PartnerToken
	{
		/// <summary>
		/// A partner login is carried as one string token under tag 1.
		/// </summary>
		[ProtoMember(1)] public string sessionToken { get; set; }
	}

	[ProtoContract] public partial class GameConfiguration
	{
		/// <summary>
		/// game_mode is the only configuration field; the example creates games in Sync mode and
		/// prints the mode back after creation.
		/// </summary>
		[ProtoMember(1)] public GameMode game_mode { get; set; }

		/// <summary>
		/// Async is zero, so a configuration without game_mode reads as Async.
		/// </summary>
		public enum GameMode { Async = 0, Sync = 1 }
	}

	/// <summary>The game that a request names, with its configuration.</summary>
	public interface IGameDetails
	{
		/// <summary>
		/// GameCreatedRequest implements this with properties of the same names, so code can read a
		/// created game's id and configuration through the interface.
		/// </summary>
		long game_id { get; }
		GameConfiguration configuration { get; }
	}

	[ProtoContract] public partial class AsyncBuddy
	{
		/// <summary>
		/// A buddy entry names a player by id only; AsyncBuddyManagementRequest wraps one together
		/// with the operation.
		/// </summary>
		[ProtoMember(1)] public int player_id { get; set; }
	}

	[ProtoContract] public partial class AsyncIgnore
	{
		/// <summary>
		/// Same shape as a buddy entry, used by AsyncIgnoreManagementRequest.
		/// </summary>
		[ProtoMember(1)] public int player_id { get; set; }
	}

	[ProtoContract] public partial class SmallPlayer
	{
		[ProtoMember(1)] public int id { get; set; }
		/// <summary>
		/// The short form of a player: an id plus a display name.
		/// </summary>
		[ProtoMember(2)] public string name { get; set; }
	}

	[ProtoContract] public partial class GameList
	{
		/// <summary>
		/// Getter-only lists start empty, so protobuf-net adds decoded values into them and readers
		/// never get null; the same pattern holds for every list below.
		/// </summary>
		[ProtoMember(1)] public List<long> game_ids { get; } = new List<long>();
	}

	[ProtoContract] public partial class StatusReport
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// players holds full Player entries, while left_players and next_player_ids hold bare ids.
		/// </summary>
		[ProtoMember(2)] public List<Player> players { get; } = new List<Player>();
		[ProtoMember(3)] public List<int> left_players { get; } = new List<int>();
		/// <summary>
		/// Raw bytes with no structure defined in this contract.
		/// </summary>
		[ProtoMember(4)] public byte[] data { get; set; }
		[ProtoMember(5)] public List<int> next_player_ids { get; } = new List<int>();
	}

	[ProtoContract] public partial class AsyncAuthRequest
	{
		/// <summary>
		/// name, partner_token and session are separate optional fields, and the contract requires
		/// none of them.
		/// </summary>
		[ProtoMember(1)] public string name { get; set; }
		[ProtoMember(2)] public GameType game_type { get; set; }
		[ProtoMember(3)] public PartnerToken partner_token { get; set; }
		[ProtoMember(4)] public Session session { get; set; }
		[ProtoMember(5)] public UserAgent user_agent { get; set; }
		/// <summary>
		/// device uses DeviceType from the push namespace, named in full because it lives outside
		/// this namespace.
		/// </summary>
		[ProtoMember(6)] public com.zenmerix.game.push.DeviceType device { get; set; }

		[ProtoContract] public partial class UserAgent
		{
			/// <summary>
			/// Nested in the auth request, so its full name is AsyncAuthRequest.UserAgent; it holds
			/// one string.
			/// </summary>
			[ProtoMember(1)] public string full_user_agent { get; set; }
		}
	}

	[ProtoContract] public partial class AsyncConnectedRequest
	{
		[ProtoMember(1)] public Session session { get; set; }
		/// <summary>
		/// Carries a Session and a Player together, each as a nested message.
		/// </summary>
		[ProtoMember(2)] public Player player { get; set; }
	}

	[ProtoContract] public partial class PingRequest
	{
		/// <summary>
		/// A timestamp as a 64-bit integer; the contract does not state its unit.
		/// </summary>
		[ProtoMember(1)] public long timestamp { get; set; }
	}

	[ProtoContract] public partial class EngageGameWithFriendsRequest
	{
		/// <summary>
		/// friends holds player ids; configuration sets the mode of the game.
		/// </summary>
		[ProtoMember(1)] public List<int> friends { get; } = new List<int>();
		[ProtoMember(2)] public GameConfiguration configuration { get; set; }
	}

	[ProtoContract] public partial class LobbyCreateGameRequest
	{
		[ProtoMember(1)] public GameConfiguration configuration { get; set; }
		/// <summary>
		/// password is a plain string next to the configuration.
		/// </summary>
		[ProtoMember(2)] public string password { get; set; }
	}

	[ProtoContract] public partial class GameCreatedRequest : IGameDetails
	{
		/// <summary>
		/// game_id is 64-bit here, as in every request that names a game, while player ids are
		/// 32-bit.
		/// </summary>
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public GameConfiguration configuration { get; set; }
	}

	[ProtoContract] public partial class AnswerInvitationRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// accept is a bool, so an unset field reads as false.
		/// </summary>
		[ProtoMember(2)] public bool accept { get; set; }
	}

	[ProtoContract] public partial class WhatsNewPussycatRequest
	{
		/// <summary>
		/// Names only a game id.
		/// </summary>
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class CommitActionRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public int player_id { get; set; }
		[ProtoMember(3)] public List<int> next_player_ids { get; } = new List<int>();
		/// <summary>
		/// next_state is raw bytes beside next_player_ids, so one commit carries both the new state
		/// and the players who move next.
		/// </summary>
		[ProtoMember(4)] public byte[] next_state { get; set; }
	}

	[ProtoContract] public partial class ActionRequiredRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public List<Player> players { get; } = new List<Player>();
		[ProtoMember(3)] public byte[] state { get; set; }
		/// <summary>
		/// players, state and next_player_ids mirror the fields of a commit.
		/// </summary>
		[ProtoMember(4)] public List<int> next_player_ids { get; } = new List<int>();
	}

	[ProtoContract] public partial class GameStatusReportRequest
	{
		/// <summary>
		/// Reports come as a list, so one message can cover several games.
		/// </summary>
		[ProtoMember(1)] public List<StatusReport> reports { get; } = new List<StatusReport>();
	}

	[ProtoContract] public partial class PlayerPresenceUpdateRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// in_game holds player ids, so presence arrives as ids, not as Player entries.
		/// </summary>
		[ProtoMember(2)] public List<int> in_game { get; } = new List<int>();
	}

	[ProtoContract] public partial class PlayerReplacedRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public int player_id { get; set; }
		[ProtoMember(3)] public bool become_robot { get; set; }
		/// <summary>
		/// become_robot and status sit beside the replaced player's id, under tags 3 and 4.
		/// </summary>
		[ProtoMember(4)] public int status { get; set; }
	}

	[ProtoContract] public partial class PlayerTimeoutRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public byte[] state { get; set; }
		/// <summary>
		/// The same pair of state and next players as an action request, here under tags 2 and 3.
		/// </summary>
		[ProtoMember(3)] public List<int> next_player_ids { get; } = new List<int>();
	}

	[ProtoContract] public partial class MulticastDataRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// recipient_ids lists the players the data is addressed to; data stays raw bytes.
		/// </summary>
		[ProtoMember(2)] public List<int> recipient_ids { get; } = new List<int>();
		[ProtoMember(3)] public byte[] data { get; set; }
	}

	[ProtoContract] public partial class ClientDataRequest
	{
		/// <summary>
		/// Only raw bytes, with no game id.
		/// </summary>
		[ProtoMember(1)] public byte[] data { get; set; }
	}

	[ProtoContract] public partial class GameOverRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public byte[] data { get; set; }
		[ProtoMember(3)] public bool is_ranked { get; set; }
		/// <summary>
		/// finalScores holds FinalScore entries; is_ranked is a separate flag next to them.
		/// </summary>
		[ProtoMember(4)] public List<FinalScore> finalScores { get; } = new List<FinalScore>();
	}

	[ProtoContract] public partial class GameOutcomeRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// Outcome data is raw bytes tied to a game id.
		/// </summary>
		[ProtoMember(2)] public byte[] data { get; set; }
	}

	[ProtoContract] public partial class GameOutcomeConfirmationRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// A confirmation pairs a game id with the confirming player's id; the aborted confirmation
		/// below has the same shape.
		/// </summary>
		[ProtoMember(2)] public int player_id { get; set; }
	}

	[ProtoContract] public partial class GameAbortedRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class GameAbortedConfirmationRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public int player_id { get; set; }
	}

	[ProtoContract] public partial class GameForfeitRequest
	{
		/// <summary>
		/// The forfeit, leave, resume, switch and clock requests all carry only a game id.
		/// </summary>
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class LeaveSyncGameRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class ResumeSyncGameRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class SwitchedToGameRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class GetClocksRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class AsyncBuddyManagementRequest
	{
		[ProtoMember(1)] public Operation operation { get; set; }
		[ProtoMember(2)] public AsyncBuddy buddy { get; set; }

		/// <summary>
		/// ADD is zero, so an unset operation reads as ADD; the ignore request's Operation has the
		/// same values but is a separate type.
		/// </summary>
		public enum Operation { ADD = 0, REMOVE = 1 }
	}

	[ProtoContract] public partial class AsyncIgnoreManagementRequest
	{
		[ProtoMember(1)] public Operation operation { get; set; }
		[ProtoMember(2)] public AsyncIgnore ignore { get; set; }

		public enum Operation { ADD = 0, REMOVE = 1 }
	}

	[ProtoContract] public partial class AskPlayerInfoRequest
	{
		[ProtoMember(1)] public int player_id { get; set; }
	}

	[ProtoContract] public partial class RegisterPresenceRequest
	{
		/// <summary>
		/// Registering and unregistering both carry a list of player ids.
		/// </summary>
		[ProtoMember(1)] public List<int> player_ids { get; } = new List<int>();
	}

	[ProtoContract] public partial class UnregisterPresenceRequest
	{
		[ProtoMember(1)] public List<int> player_ids { get; } = new List<int>();
	}

	[ProtoContract] public partial class LobbyPlayerListRequest
	{
		/// <summary>
		/// The lobby's player list travels as raw bytes, not as repeated SmallPlayer entries.
		/// </summary>
		[ProtoMember(1)] public byte[] player_list { get; set; }
	}

	[ProtoContract] public partial class LobbyGameListRequest
	{
		/// <summary>
		/// The game list is also raw bytes, even though GameList exists as a contract with
		/// game_ids.
		/// </summary>
		[ProtoMember(1)] public byte[] game_list { get; set; }
	}

	[ProtoContract] public partial class LobbyJoinGameRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public string password { get; set; }
		/// <summary>
		/// user_data is raw bytes sent with the join, next to the game id and password.
		/// </summary>
		[ProtoMember(3)] public byte[] user_data { get; set; }
	}

	[ProtoContract] public partial class LobbyLeaveGameRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class MulticastChatRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// Chat text with a game id; ClientChatRequest carries the text alone.
		/// </summary>
		[ProtoMember(2)] public string text { get; set; }
	}

	[ProtoContract] public partial class ClientChatRequest
	{
		[ProtoMember(1)] public string text { get; set; }
	}

	[ProtoContract] public partial class GetChatHistoryRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
	}

	[ProtoContract] public partial class AskServerStatisticsRequest
	{
		/// <summary>
		/// A single flag under tag 1; an unset field reads as false.
		/// </summary>
		[ProtoMember(1)] public bool subscribe { get; set; }
	}

	[ProtoContract] public partial class AsyncUnlinkDeviceRequest
	{
		/// <summary>
		/// Unlinking names the device with the same DeviceType used at authentication.
		/// </summary>
		[ProtoMember(1)] public com.zenmerix.game.push.DeviceType device { get; set; }
	}

	[ProtoContract] public partial class StartObserveGameRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		[ProtoMember(2)] public int observer { get; set; }
		/// <summary>
		/// observer is a 32-bit player id and observer_session a 64-bit session id, the same widths
		/// as Player.id and Session.id.
		/// </summary>
		[ProtoMember(3)] public long observer_session { get; set; }
	}

	[ProtoContract] public partial class StopObserveGameRequest
	{
		[ProtoMember(1)] public long game_id { get; set; }
		/// <summary>
		/// Stopping names only the game and a session.
		/// </summary>
		[ProtoMember(2)] public long session { get; set; }
	}

	[ProtoContract] public partial class AsyncConnectionErrorRequest { }
	[ProtoContract] public partial class AsyncDisconnectRequest { }
	[ProtoContract] public partial class InvitationAnsweredRequest { }
	[ProtoContract] public partial class ActionCommitedRequest { }
	[ProtoContract] public partial class GameForfeitedRequest { }
	[ProtoContract] public partial class ClocksStatusRequest { }
	[ProtoContract] public partial class AsyncBuddyListRequest { }
	[ProtoContract] public partial class AsyncBuddyListContentRequest { }
	[ProtoContract] public partial class AsyncBuddyAddedRequest { }
	[ProtoContract] public partial class AsyncBuddyRemovedRequest { }
	[ProtoContract] public partial class AsyncBuddyPresencePartialUpdateRequest { }
	[ProtoContract] public partial class AsyncIgnoreListRequest { }
	[ProtoContract] public partial class AsyncIgnoreListContentRequest { }
	[ProtoContract] public partial class AsyncIgnoreAddedRequest { }
	[ProtoContract] public partial class AsyncIgnoreRemovedRequest { }
	[ProtoContract] public partial class PlayerInfoRequest { }
	[ProtoContract] public partial class LobbyPlayerInfoRequest { }
	[ProtoContract] public partial class SubscribePresenceServiceRequest { }
	[ProtoContract] public partial class UnsubscribePresenceServiceRequest { }
	[ProtoContract] public partial class EnterLobbyRequest { }
	[ProtoContract] public partial class LobbyEnteredRequest { }
	[ProtoContract] public partial class ExitLobbyRequest { }
	[ProtoContract] public partial class LobbyExitedRequest { }
	[ProtoContract] public partial class LobbyGameCreatedRequest { }
	[ProtoContract] public partial class LobbyJoinDeniedRequest { }
	[ProtoContract] public partial class LobbyNewPlayerRequest { }
	[ProtoContract] public partial class LobbyPlayerLeftGameRequest { }
	[ProtoContract] public partial class ClientChatHistoryRequest { }
	[ProtoContract] public partial class ClientChatBlockedRequest { }
	[ProtoContract] public partial class ErrorRequest { }
	[ProtoContract] public partial class ServerStatisticsRequest { }
	[ProtoContract] public partial class AsyncDeviceUnlinkedRequest { }
	[ProtoContract] public partial class GameObservedRequest { }
}

// The example does the engine's part and the caller's: it sets up what a scene would hold, delivers
// Update each frame, and does with the client what a game would, printing each result ("==").
//   dotnet run --project example -- [--host <name>] [--port <port>] [--tls --pin <key>] [--login <name>]
using com.zenmerix.@async;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorsaNix.Foundation;
using TorsaNix.Network;
using TorsaNix.Network.ScalableServer;
using TorsaNix.UserInterface;
using UnityEngine;

// Returns the argument that follows the first occurrence of name; e.g. "--port 9000" gives "9000",
// while a missing or trailing "--port" gives the fallback.
string Option(string name, string fallback)
{
	int index = Array.IndexOf(args, name);
	return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
}

void Print(string line)
{
	Console.WriteLine("== " + line);
}

// The scene
GameObject eventManager = new GameObject("EventManager");
eventManager.AddComponent<EventManager>();
GameObject coreApplication = new GameObject("CoreApplication");
coreApplication.AddComponent<CoreApplication>();
GameObject playReal = new GameObject("PlayRealManager");
PlayRealManager manager = playReal.AddComponent<PlayRealManager>();
// Frame and the quit step visit the objects in this order.
GameObject[] scene = { eventManager, coreApplication, playReal };

NetworkParameters parameters = manager.NetworkParameters;
parameters.HostName = Option("--host", "127.0.0.1");
// int.Parse throws on a port that is not a number, before anything connects.
parameters.HostPort = int.Parse(Option("--port", "7777"));
parameters.UseSSL = args.Contains("--tls");
parameters.PinPublicKeys = new[] { Option("--pin", "") };
string login = Option("--login", Environment.UserName);
// The login name is set here, well before Connect runs below.
CoreApplication.Instance.OAuthGate.UserDetails.LoginName = login;

// One simulated frame asks every scene object to run Update and then sleeps 15 ms, so the
// 15-second wait below allows at most about 1000 frames.
void Frame()
{
	foreach (GameObject gameObject in scene)
		gameObject.SendMessage("Update");
	Thread.Sleep(15);
}

// What the game does with the connection
ServerConnection connection = manager.ServerConnection;
Persistence persistence = manager.Persistence;
bool networkDone = false;

void Authenticate()
{
	// Unsubscribes itself first, so a second connected event does not authenticate again.
	connection.ConnectedToServerEvent -= Authenticate;
	Print("Connected to " + parameters.HostName + ":" + parameters.HostPort + (parameters.UseSSL ? " over TLS" : ""));
	connection.AuthenticateUser();
}
connection.ConnectedToServerEvent += Authenticate;

connection.AsyncConnectedEvent += connected =>
{
	// Only the first connected event counts: once a session is stored, later events return at
	// once.
	if (persistence.Session != null)
		return;
	persistence.Session = connected.session;
	persistence.ConnectedPlayer = connected.player;
	Print("Authenticated as " + login + ": player " + connected.player.id + ", session " + connected.session.id);
	connection.CreateOnlineGame(new GameConfiguration { game_mode = GameConfiguration.GameMode.Sync }, "");
};

// The flow is a chain: authentication creates a game, the game commits a move, its status report
// enters the lobby, the lobby game list sends a chat, and the chat ends the wait.
connection.GameCreatedEvent += created =>
{
	persistence.CurrentGameDetails = created;
	Print("Game " + created.game_id + " created, " + created.configuration.game_mode);
	ExampleLogic logic = new ExampleLogic(connection, persistence);
	DistantGameplayComponent<ExampleState, ExampleMessage> gameplay = new DistantGameplayComponent<ExampleState, ExampleMessage>(connection, persistence, logic);
	gameplay.Init();
	// Subscribed inside the game-created handler, so every created game adds one more status
	// handler.
	connection.GameStatusReportEvent += report =>
	{
		Print("Status report of game " + report.game_id + ": next players " + string.Join(",", report.next_player_ids) + ", events: " + string.Join("; ", logic.GameState.Events));
		// The save and load use the same path, so the printed events show the state after a round
		// trip.
		SaveManager.SaveGameState(logic.GameState, "TorsaNixExample/game.sav");
		ExampleState loaded = SaveManager.LoadGameState<ExampleState>("TorsaNixExample/game.sav");
		Print("Saved and loaded back: " + string.Join("; ", loaded.Events) + "; " + SaveManager.GetLocalFiles("TorsaNixExample/*.sav").Length + " save(s)");
		connection.EnterLobbyRequest();
	};
	// The event is added before CommitAction, so the committed state already holds it.
	logic.GameState.Events.Add(login + " played the first move");
	gameplay.CommitAction();
};

connection.LobbyPlayerListEvent += players => Print("Lobby players: " + string.Join(", ", players.Select(p => p.name + " (" + p.id + ")")));
connection.LobbyGameListEvent += games =>
{
	Print("Lobby games: " + string.Join(", ", games.game_ids));
	connection.MultiCastChatRequest("Hello from " + login);
};
connection.ClientChatEvent += chat =>
{
	Print("Chat: " + chat.text);
	// Receiving any chat ends the network phase, even if it is not the one sent above.
	networkDone = true;
};

connection.Connect();
Stopwatch watch = Stopwatch.StartNew();
while (!networkDone && watch.Elapsed < TimeSpan.FromSeconds(15))
	Frame();
// Reached when 15 seconds pass without a chat.
if (!networkDone)
	Print("The Scalable Server at " + parameters.HostName + ":" + parameters.HostPort + " did not answer it all");

// The chat tab of the community hub
ChatContent chatContent = new ChatContent();
chatContent.LoadDisplayedContent(DisplayMode.Portrait);
Print("Chat tab loaded: " + chatContent.Controller.gameObject.name + ", layout " + chatContent.DisplayedLayout + ", " + chatContent.TabIcons.Length + " icon(s)");
chatContent.DisposeDisplayedContent();
// Reads Controller again after disposal, to show whether the tab let go of it.
Print("Chat tab disposed: " + (chatContent.Controller == null ? "no controller left" : "controller left"));

// The three abilities on a small board, in fog
Card NewCard(string name, int hp, int power)
{
	// Each card is its own GameObject, with HP and power set directly and no damage added.
	Card card = new GameObject(name).AddComponent<Card>();
	card.HP = hp;
	card.power = power;
	return card;
}

T AddAbility<T>(Card card) where T : TriggeredAbility
{
	// Each ability is a child object of its card, named after the ability type.
	GameObject ability = new GameObject(typeof(T).Name);
	ability.transform.SetParent(card.transform);
	return ability.AddComponent<T>();
}

// Fog goes on the one static weather before any ability resolves.
Game.currentWeather.fog = true;
HiveContainer hive = new GameObject("Hive").AddComponent<HiveContainer>();
hive.lane = new GameObject("Lane").AddComponent<Lane>();
Card beetle = NewCard("Beetle", 4, 2);
Card wasp = NewCard("Wasp", 3, 1);
hive.lane.troops.AddRange(new[] { beetle, wasp });

Card queen = NewCard("Hive Queen", 5, 1);
queen.container = hive;
// Resolved with no targets; the result is printed as HP minus damage, not as HP alone.
AddAbility<TroopHPReductionAbility>(queen).Resolve(null, 0);
Print("Troop HP reduction: " + beetle.name + " at " + (beetle.HP - beetle.damage) + " health");

Card stalker = NewCard("Twilight Stalker", 3, 2);
stalker.container = hive;
TwilightStalkerAbility stalkerAbility = AddAbility<TwilightStalkerAbility>(stalker);
stalkerAbility.amount = 1;
BuffAbility stalkerBuff = AddAbility<BuffAbility>(stalker);
stalkerBuff.power = 1;
stalkerBuff.hp = 1;
// Both abilities go into the Stalker's list, Stalker ability first and buff second, before the
// Stalker ability resolves.
stalker.triggeredAbilities.AddRange(new TriggeredAbility[] { stalkerAbility, stalkerBuff });
stalkerAbility.Resolve(null, 0);
Print("Twilight Stalker: " + beetle.name + " at " + (beetle.HP - beetle.damage) + " health, Stalker power " + stalker.power + ", HP " + stalker.HP);

Card gorgon = NewCard("Swamp Gorgon", 4, 1);
SwampGorgonAbility gorgonAbility = AddAbility<SwampGorgonAbility>(gorgon);
// The Wasp is passed to the Gorgon as its only target, and slowStriker is printed before and after
// the Wasp attacks the Stalker.
gorgonAbility.Resolve(new[] { wasp }, 0);
Print("Swamp Gorgon: " + wasp.name + (wasp.slowStriker ? " is" : " is not") + " a slow striker");
wasp.Attack(stalker);
Print("After its attack: " + wasp.name + (wasp.slowStriker ? " is" : " is not") + " a slow striker");

// Runs until a line or the end of the input, then quits as the engine would
Print("Running; press Enter to quit");
// ReadLine runs on a worker, so frames keep going until Enter is pressed or the input ends.
Task<string> input = Task.Run(Console.ReadLine);
while (!input.IsCompleted)
	Frame();
// Each object is asked to run OnApplicationQuit, and ten more frames, about 150 ms, follow before
// the final line.
foreach (GameObject gameObject in scene)
	gameObject.SendMessage("OnApplicationQuit");
for (int i = 0; i < 10; i++)
	Frame();
Print("Stopped");

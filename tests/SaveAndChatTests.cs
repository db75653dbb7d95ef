/*
 * Saves TestState objects through SaveManager and reads them back, and loads and disposes the chat
 * tab from the community hub skin of a new CoreApplication.
 */
using ProtoBuf;
using TorsaNix.Foundation;
using TorsaNix.Network.ScalableServer;
using TorsaNix.UserInterface;
using UnityEngine;
using Xunit;

/// <summary>
/// Adds one numbered field to GameStateBase, so a saved and loaded state can be compared beyond its
/// events and next players.
/// </summary>
[ProtoContract]
public class TestState : GameStateBase
{
	[ProtoMember(1)]
	public int Turn;
}

public class SaveManagerTests
{
	[Fact]
	public void SavesAStateLoadsItBackAndListsSavesByPattern()
	{
		// A unique folder keeps runs apart, and the finally block deletes it under
		// LocalApplicationData, where the relative save paths end up.
		string folder = "TorsaNixTests" + Guid.NewGuid().ToString("N");
		TestState state = new TestState { Turn = 3 };
		state.Events.Add("played");
		state.NextPlayers.AddRange(new[] { 2, 1 });
		try
		{
			SaveManager.SaveGameState(state, Path.Combine(folder, "first.sav"));
			SaveManager.SaveGameState(new TestState(), Path.Combine(folder, "second.sav"));

			TestState loaded = SaveManager.LoadGameState<TestState>(Path.Combine(folder, "first.sav"));
			Assert.Equal(3, loaded.Turn);
			Assert.Equal(new[] { "played" }, loaded.Events);
			Assert.Equal(new[] { 2, 1 }, loaded.NextPlayers);
			Assert.Equal(2, SaveManager.GetLocalGameState<TestState>(Path.Combine(folder, "*.sav")).Count);
			// A missing file gives null instead of throwing.
			Assert.Null(SaveManager.LoadGameState<TestState>(Path.Combine(folder, "third.sav")));
			Assert.Equal(2, SaveManager.GetLocalFiles(Path.Combine(folder, "*.sav")).Length);

			// After the file is overwritten with two bytes the load cannot read, the load must
			// return null, and a missing folder must list as empty.
			File.WriteAllBytes(SaveManager.GetLocalFiles(Path.Combine(folder, "second.sav"))[0], new byte[] { 0xFF, 0xFF });
			Assert.Null(SaveManager.LoadGameState<TestState>(Path.Combine(folder, "second.sav")));
			Assert.Empty(SaveManager.GetLocalFiles(Path.Combine(folder + "Missing", "*.sav")));
		}
		finally
		{
			Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folder), true);
		}
	}
}

public class ChatContentTests
{
	readonly CommunityHubSkin _skin = new GameObject("Core").AddComponent<CoreApplication>().CommunityHubLauncher.communityHubSkin;

	[Fact]
	public void LoadsTheChatTabForADisplayModeAndDisposesIt()
	{
		ChatContent chat = new ChatContent();
		chat.LoadDisplayedContent(DisplayMode.Portrait);
		ChatContentController controller = chat.Controller;
		// A second load for the same mode keeps the same controller.
		chat.LoadDisplayedContent(DisplayMode.Portrait);

		Assert.Same(controller, chat.Controller);
		// The controller sits on a copy, not on the prefab itself.
		Assert.NotSame(_skin.chatContentPrefabs[DisplayMode.Portrait], controller.gameObject);
		Assert.Same(_skin.chatContentIcons, chat.TabIcons);

		chat.DisposeDisplayedContent();
		Assert.Null(chat.Controller);
		// Disposing destroys the copy and leaves the prefab alive.
		Assert.False(controller);
		Assert.True(_skin.chatContentPrefabs[DisplayMode.Portrait]);
	}

	[Fact]
	public void AnIncompletePrefabIsDisposedAndCanBeLoadedAgain()
	{
		GameObject complete = _skin.chatContentPrefabs[DisplayMode.Landscape];
		// A bare GameObject replaces the landscape prefab, so loading gives no controller, and
		// once the prefab is restored the same ChatContent loads it.
		_skin.chatContentPrefabs[DisplayMode.Landscape] = new GameObject("Incomplete");
		ChatContent chat = new ChatContent();

		chat.LoadDisplayedContent(DisplayMode.Landscape);
		Assert.Null(chat.Controller);

		_skin.chatContentPrefabs[DisplayMode.Landscape] = complete;
		chat.LoadDisplayedContent(DisplayMode.Landscape);
		Assert.NotNull(chat.Controller);
	}
}

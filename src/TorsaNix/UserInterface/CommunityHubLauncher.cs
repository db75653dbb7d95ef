using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorsaNix.UserInterface
{
	public class CommunityHubLauncher : MonoBehaviour
	{
		public CommunityHubSkin communityHubSkin = new CommunityHubSkin();
	}

	/// <summary>
	/// The views and icons of the community hub. The chat view is a chat object with its
	/// controller, for each display mode; the icons are blank.
	/// </summary>
	public class CommunityHubSkin
	{
		public Dictionary<DisplayMode, GameObject> chatContentPrefabs = new Dictionary<DisplayMode, GameObject>();

		public Sprite[] chatContentIcons = { new Sprite { name = "ChatTabIcon" } };

		public CommunityHubSkin()
		{
			foreach (DisplayMode displayMode in Enum.GetValues(typeof(DisplayMode)))
			{
				GameObject chat = new GameObject("Chat");
				chat.AddComponent<ChatContentController>();
				chatContentPrefabs[displayMode] = chat;
			}
		}
	}
}

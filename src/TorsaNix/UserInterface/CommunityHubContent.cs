using UnityEngine;

namespace TorsaNix.UserInterface
{
	/// <summary>Where a content is displayed in the community hub.</summary>
	public enum Layout
	{
		Tab
	}

	public enum DisplayMode
	{
		Landscape,
		Portrait
	}

	/// <summary>
	/// A content of the community hub, which loads its view for a display mode and disposes it.
	/// </summary>
	public abstract class CommunityHubContent
	{
		protected GameObject _root;

		public abstract Layout DisplayedLayout { get; }

		public Sprite[] TabIcons { get; protected set; }

		public abstract void LoadDisplayedContent(DisplayMode displayMode);

		public abstract void DisposeDisplayedContent();
	}
}

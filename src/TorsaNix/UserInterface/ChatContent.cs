using TorsaNix.Foundation;
using TorsaNix.Utils;
using UnityEngine;

namespace TorsaNix.UserInterface
{
    /// <summary>
    /// Displays chat content (friend and users chat).
    /// </summary>
    public class ChatContent : CommunityHubContent
    {
        private const string _debugModuleName = "ChatContent";

        /// <summary>
        /// Content controller.
        /// </summary>
        private ChatContentController _controller;

        /// <summary>
        /// Get layout type to define where to display content.
        /// </summary>
        public override Layout DisplayedLayout
        {
            get { return Layout.Tab; }
        }

        /// <summary>
        /// Controller that handles the chat logic.
        /// </summary>
        public ChatContentController Controller
        {
            get { return _controller; }
        }

        public override void LoadDisplayedContent(DisplayMode displayMode)
        {
            if (_root != null || _controller != null)
            {
                // Chat already loaded
                return;
            }

            var skin = CoreApplication.Instance.CommunityHubLauncher.communityHubSkin;

            _root = Object.Instantiate(skin.chatContentPrefabs[displayMode]);
            _controller = _root.GetComponent<ChatContentController>();

            if (_root == null || _controller == null)
            {
                GalterixLogger.Debug(_debugModuleName, "Incomplete ChatContent Prefab");
                // Disposing clears both fields, so a later load instantiates the prefab again
                // instead of returning at the already-loaded check.
                DisposeDisplayedContent();
            }

            // The icons are assigned even when an incomplete view was disposed just above.
            TabIcons = skin.chatContentIcons;
        }

        public override void DisposeDisplayedContent()
        {
            Object.Destroy(_root);
            // Both fields must be cleared, because loading treats either one being set as already
            // loaded.
            _root = null;
            _controller = null;
        }
    }
}

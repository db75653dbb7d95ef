using UnityEngine;

namespace TorsaNix.UserInterface
{
	/// <summary>
	/// Handles the chat logic of the chat view.
	/// </summary>
	public class ChatContentController : MonoBehaviour
	{
	}
}

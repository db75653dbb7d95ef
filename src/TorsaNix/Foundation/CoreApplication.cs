/*
 * Sets up shared services when its object wakes: Awake publishes this instance, adds a community
 * hub launcher to the same object and creates the sign-in gate.
 */
using System;
using TorsaNix.UserInterface;
using UnityEngine;

namespace TorsaNix.Foundation
{
	public class CoreApplication : MonoBehaviour
	{
		public static CoreApplication Instance;

		public CommunityHubLauncher CommunityHubLauncher;

		public OAuthGateSteam OAuthGate;

		/// <summary>
		/// Sets up the community hub launcher and the sign-in gate.
		/// </summary>
		void Awake()
		{
			// Each Awake overwrites Instance, so the most recently woken one is reached.
			Instance = this;
			CommunityHubLauncher = gameObject.AddComponent<CommunityHubLauncher>();
			OAuthGate = new OAuthGateSteam();
		}

		public static string GetUserAgent()
		{
			return string.Format("TorsaNix ({0}; {1})", Application.platform, Environment.OSVersion);
		}
	}
}

// Stands in for the Steamworks.NET binding and its SteamManager script: there is no Steam client here.
using System.Collections.Generic;

namespace Steamworks
{
	public struct AppId_t
	{
		internal uint m_id;

		public AppId_t(uint id)
		{
			m_id = id;
		}
	}

	public static class SteamApps
	{
		/// <summary>
		/// The app ids that answer as subscribed; empty unless a test adds one.
		/// </summary>
		public static HashSet<uint> Subscribed = new HashSet<uint>();

		public static bool BIsSubscribedApp(AppId_t appId)
		{
			return Subscribed.Contains(appId.m_id);
		}
	}
}

public class SteamManager : UnityEngine.MonoBehaviour
{
	public static bool Initialized;
}

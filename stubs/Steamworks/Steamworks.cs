// Stand-in for Steamworks.NET and the Steam and GOG Galaxy manager components: no platform client is running, so nothing is signed in, owned or shown.
using UnityEngine;

namespace Steamworks
{
	public static class SteamAPI
	{
		public static void Shutdown()
		{
		}
	}

	public static class SteamFriends
	{
		// There is no overlay without a running Steam client, so no page is shown.
		public static void ActivateGameOverlayToWebPage(string url)
		{
		}
	}
}

public class SteamManager : MonoBehaviour
{
}

public class GogGalaxyManager : MonoBehaviour
{
}

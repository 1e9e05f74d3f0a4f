/*
 * On Awake, activates the manager object that matches the build type, and activates neither for
 * any other build type.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class ClientActivator : MonoBehaviour
	{
		public GogGalaxyManager gogGalaxyManager;
		public SteamManager steamManager;
		
		private void Awake()
		{	
			switch (GameVersion.Get().buildType)
			{
				case GameVersion.BuildType.GOG:
					gogGalaxyManager.gameObject.SetActive(true);
					break;
				case GameVersion.BuildType.STEAM:
					steamManager.gameObject.SetActive(true);
					break;
			}
		}
	}
}

/*
 * Opens a fullscreen panel when the local player's company is taken over. It subscribes to
 * HostileTakeoverEvent once the world is ready and unsubscribes when destroyed. ReturnToMainMenu
 * leaves the game immediately.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class HostileTakeoverPanelViewModel : MonoBehaviour, IWorldReadyListener
	{
		public string fullscreenPanelId = "HostileTakeover";

		public void ReturnToMainMenu()
		{
			ManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately();
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<HostileTakeoverEvent>(this, OnHostileTakevoer);
		}

		private void OnDestroy()
		{
			// The dispatcher is checked because it may already be gone when this object is
			// destroyed.
			if (ManagerBehaviour<EventDispatcher>.instance != null)
			{
				ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<HostileTakeoverEvent>(this);
			}
		}

		private void OnHostileTakevoer(HostileTakeoverEvent e)
		{
			// Takeovers of other companies are ignored.
			if (!object.ReferenceEquals(e.originalOwner, Player.localPlayer))
			{
				return;
			}
			ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel(fullscreenPanelId);
		}
	}
}

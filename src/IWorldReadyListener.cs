/*
 * Callback when the world becomes ready, with a flag for loading from a savegame.
 */
namespace ProjectAutomata
{
	public interface IWorldReadyListener
	{
		void OnWorldBecameReady(bool isLoadedFromSavegame);
	}
}

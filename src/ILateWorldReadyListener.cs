/*
 * Late variant of the world-ready callback; the flag tells whether the world was loaded from a
 * savegame.
 */
namespace ProjectAutomata
{
	public interface ILateWorldReadyListener
	{
		void OnLateWorldBecameReady(bool isLoadedFromSavegame);
	}
}

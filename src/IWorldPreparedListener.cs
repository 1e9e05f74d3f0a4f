/*
 * Callback after the world is prepared, with a flag for loading from a savegame.
 */
namespace ProjectAutomata
{
	public interface IWorldPreparedListener
	{
		void OnWorldPrepared(bool isLoadedFromSavegame);
	}
}

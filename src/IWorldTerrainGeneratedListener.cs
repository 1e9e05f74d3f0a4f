/*
 * Callback after terrain is generated, with a flag for loading from a savegame.
 */
namespace ProjectAutomata
{
	public interface IWorldTerrainGeneratedListener
	{
		void OnWorldTerrainGenerated(bool isLoadedFromSavegame);
	}
}

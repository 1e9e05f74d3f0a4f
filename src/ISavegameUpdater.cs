/*
 * Upgrades a Savegame and receives a follow-up call once the world is ready.
 */
namespace ProjectAutomata
{
	public interface ISavegameUpdater
	{
		void UpdateSavegame(Savegame savegame);

		void OnWorldReady();
	}
}

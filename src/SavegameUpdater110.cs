/*
 * Migrates savegames to format 110 by registering a TechTreeAgent component updater before calling
 * the base update.
 */
namespace ProjectAutomata
{
    [SavegameUpdater(version = 110)]
    public class SavegameUpdater110 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(TechTreeAgent), UpdateTechTreeAgent);
            base.UpdateSavegame(savegame);
        }

        private void UpdateTechTreeAgent(EntityComponentSaveData data)
        {
            // Four capacity unlocks get short identifier names.
            SavegameUpdaterUtility.RenameUnlock(data, "Boat Capacity +3", "BoatCapacity");
            SavegameUpdaterUtility.RenameUnlock(data, "Train Capacity +2", "TrainCapacity");
            SavegameUpdaterUtility.RenameUnlock(data, "Truck Capacity +1", "TruckCapacity");
            SavegameUpdaterUtility.RenameUnlock(data, "Zeppelin Capacity +1", "ZeppelinCapacity");
            // Research data is cleared after the renames.
            SavegameUpdaterUtility.ClearResearchData(data);
        }
    }
}

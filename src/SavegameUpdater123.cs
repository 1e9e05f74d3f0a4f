/*
 * Migrates savegames to format 123 by registering a TechTreeAgent component updater before calling
 * the base update.
 */
namespace ProjectAutomata
{
    [SavegameUpdater(version = 123)]
    public class SavegameUpdater123 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(TechTreeAgent), UpdateTechTreeAgent);
            base.UpdateSavegame(savegame);
        }

        private void UpdateTechTreeAgent(EntityComponentSaveData data)
        {
            // Two warehouse destination unlocks are removed, and two warehouse unlocks get new
            // identifier names.
            SavegameUpdaterUtility.RemoveUnlock(data, "Warehouse Destinations +3 A");
            SavegameUpdaterUtility.RemoveUnlock(data, "Warehouse Destinations +3 B");
            SavegameUpdaterUtility.RenameUnlock(data, "Warehouse Collection Radius", "WarehouseCollectionRadiusA");
            SavegameUpdaterUtility.RenameUnlock(data, "Warehouse Storage", "WarehouseStorageA");
            // Research data is cleared after the unlock changes.
            SavegameUpdaterUtility.ClearResearchData(data);
        }
    }
}

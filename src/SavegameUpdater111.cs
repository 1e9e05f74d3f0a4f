/*
 * Migrates savegames to format 111 by filtering the HelpManager data through a registered updater.
 */
using System.IO;
using System;

namespace ProjectAutomata
{
    [SavegameUpdater(version = 111)]
    public class SavegameUpdater111 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(HelpManager), UpdateHelpManager);
            base.UpdateSavegame(savegame);
        }

        private void UpdateHelpManager(ManagerSaveData data)
        {
            // Reads each entry of "dismissed" as a string and drops those equal to the given text,
            // ignoring case. The remaining entries are written back with BinaryWriter.Write.
            SavegameUpdaterUtility.FilterSavegameCollection<HelpManager, string>("dismissed", data, (BinaryReader r) => r.ReadString(), (string e) => !string.Equals(e, "Opening a AI Owned Building", StringComparison.OrdinalIgnoreCase), (BinaryWriter w, string e) => w.Write(e));
        }
    }
}

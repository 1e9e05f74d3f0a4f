using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	/// <summary>
	/// Compares the mods a save was made with against the mods loaded now.
	/// </summary>
	public static class SavegameHelper
	{
		/// <summary>
		/// A saved mod with no loaded mod of its name is missing; one whose loaded version is lower
		/// than the saved one is outdated.
		/// </summary>
		public static void CheckMods(SavegameHeader header, List<ModInstance> loadedMods, List<SavegameHeader.ModEntryInfo> missingMods, List<SavegameHeader.ModEntryInfo> outdatedMods)
		{
			foreach (var mod in header.mods)
			{
				ModInstance loaded = loadedMods?.FirstOrDefault(m => m.description.name == mod.name);
				if (loaded == null)
					missingMods.Add(mod);
				else if (loaded.description.version < mod.version)
					outdatedMods.Add(mod);
			}
		}
	}
}

/*
 * Adds updaters to a dictionary that groups lists of ISavegameUpdater under integer keys.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ISavegameUpdaterLocator
	{
		void GetUpdaters(Dictionary<int, List<ISavegameUpdater>> updaters);
	}
}

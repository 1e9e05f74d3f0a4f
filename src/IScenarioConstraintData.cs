/*
 * Scenario constraint data with special savegame serialization and a Clone that returns the same
 * interface type.
 */
namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public interface IScenarioConstraintData
	{
		IScenarioConstraintData Clone();
	}
}

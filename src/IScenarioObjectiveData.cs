/*
 * Scenario objective data with a settable Normal or Optional logic type, special savegame
 * serialization, and a Clone.
 */
namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public interface IScenarioObjectiveData
	{
		ScenarioObjectiveBoolLogicType boolLogicType { get; set; }

		IScenarioObjectiveData Clone();
	}
}

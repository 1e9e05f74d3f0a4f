using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// A scenario is an asset containing the definition of a scenario.
	/// It contains, all the data relevant to the scenario and its parameters.
	/// </summary>
	[CreateAssetMenu(fileName = "New Scenario", menuName = "Rise of Industry/Scenarios/Scenario")]
	[LocalizedType]
	[SavegameGameDataObject(gameDataType = "scenarioDefinitions")]
	public class ScenarioDefinition : ScriptableObject
	{
		[NonLocalizedField]
		public string id;
		/// <summary>
		/// Resolved as a game data object by reference rather than stored inline.
		/// </summary>
		[GameDataObjectProperty(typeof(ScenarioCategory))]
		public ScenarioCategory category;

		/// <summary>
		/// Filled in by the exporter with the current world when a scenario is exported.
		/// </summary>
		public WorldData worldData;
		/// <summary>
		/// Template state only; the manager clones it at scenario start and saves the clone.
		/// </summary>
		public ScenarioData scenarioData;

		public ScenarioParameters scenarioParameters;
		public DifficultyParameters difficultyParameters;
		public WorldParameters worldParameters;

		/// <summary>
		/// Pairs of option key and chosen index; may hold duplicate keys since it is a list.
		/// </summary>
		public List<KeyValuePair<string, int>> optionSelections;

		public string heightmapName;

		public WGComposition composition;
	}
}

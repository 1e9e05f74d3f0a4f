using System;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
	/// <summary>
	/// Contains parameters for scenarios on how to win them and what to restrict. It is separated from the ScenarioTracker
	/// to better allow for data editing in the Game Data editor as well as editor only application in the validation of
	/// the ScenarioTracker.
	/// </summary>
	[Serializable, SavegameGameDataObject(gameDataType = "scenarios"), LocalizedType]
	public class ScenarioParameters
	{
		/// <summary>
		/// This is the in-game visible name for the scenario.
		/// </summary>
		public string scenarioName;

		/// <summary>
		/// A description of the scenario to explain primarily for the sake of objectives.
		/// </summary>
		[TextArea]
		public string scenarioDescription;

		/// <summary>
		/// Each objective is paired with its own constraint, kept side by side in one serialized
		/// struct so the editor edits them together.
		/// </summary>
		public ObjectiveConstraintPair[] objectives;

		/// <summary>
		/// Defines copy constraints for the scenario so that what is built can more directly match a larger save.
		/// </summary>
		[GameDataObjectProperty(typeof(ScenarioConstraint))]
		public ScenarioConstraint[] constraints;

		/// <summary>
		/// World events that will be complete once the scenario starts.
		/// </summary>
		public ScenarioWorldEvent[] permanentEvents;

		/// <summary>
		/// The fog of war buildings that are restricted from being built.
		/// </summary>
		[GameDataObjectProperty(typeof(Building))]
		public Building[] restrictedBuildings;

		/// <summary>
		/// The tags whose buildings are restricted from being built.
		/// </summary>
		[GameDataObjectProperty(typeof(BuildingTag))]
		public BuildingTag[] restrictedTags;

		/// <summary>
		/// The building categories whose buildings are restricted from being built.
		/// </summary>
		[GameDataObjectProperty(typeof(DataCategory))]
		public DataCategory[] restrictedBuildingCategories;

		/// <summary>
		/// Defaults of true mean a scenario allows demolishing, bankruptcy and loans unless the
		/// data switches them off.
		/// </summary>
		public bool winOneMode;

		public bool demolishing = true;

		public bool bankruptcy = true;

		public bool loans = true;


		[Serializable]
		public struct ObjectiveConstraintPair
		{
			[GameDataObjectProperty(typeof(ScenarioObjective))]
			public ScenarioObjective objective;

			[GameDataObjectProperty(typeof(ScenarioConstraint))]
			public ScenarioConstraint constraint;

			/// <summary>
			/// Plain field copy; the pair stores the references given, null included.
			/// </summary>
			public ObjectiveConstraintPair(ScenarioObjective objective, ScenarioConstraint constraint)
			{
				this.objective = objective;
				this.constraint = constraint;
			}
		}
	}

	/// <summary>
	/// Represents a world event that gets triggered on the relevant actor when a scenario starts.
	/// </summary>
	[Serializable]
	public class ScenarioWorldEvent
	{
		[GameDataObjectProperty(typeof(StaticWorldEventData))]
		public StaticWorldEventData data;

		/// <summary>
		/// May be null in the data; readers must check before iterating.
		/// </summary>
		[CanBeNull]
		public WorldEventEffectBuildSettings[] settings;
	}
}

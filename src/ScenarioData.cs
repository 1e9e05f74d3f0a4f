/*
 * Holds a scenario's saved state objects for objectives, per-objective constraints and global
 * constraints, each array serialized polymorphically so the concrete data types come back on load.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	[SavegameSpecialSerialized]
	public class ScenarioData
	{
		[SavegameSerialized, JsonConverter(typeof(PolymorphicJsonConverter))]
		public IScenarioObjectiveData[] objectivesData;
		[SavegameSerialized, JsonConverter(typeof(PolymorphicJsonConverter))]
		public IScenarioConstraintData[] constraintsData;
		[SavegameSerialized, JsonConverter(typeof(PolymorphicJsonConverter))]
		public IScenarioConstraintData[] globalConstraintsData;

		/// <summary>
		/// Copies each array by calling Clone on every element, so the copy gets new element
		/// objects; an array that is null stays null in the copy.
		/// </summary>
		public ScenarioData Clone()
		{
			var d = new ScenarioData();
			d.objectivesData = objectivesData?.Select(x => x.Clone()).ToArray();
			d.constraintsData = constraintsData?.Select(x => x.Clone()).ToArray();
			d.globalConstraintsData = globalConstraintsData?.Select(x => x.Clone()).ToArray();
			return d;
		}

		public void Clear()
		{
			objectivesData = null;
			constraintsData = null;
			globalConstraintsData = null;
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Base of the placement restriction assets; the validator runs them in ascending
	/// validationPriority and shows the validationError of the first that fails.
	/// </summary>
	public abstract class BuildingPlacementRestriction : ScriptableObject, IBuildingPlacementRestriction
	{
		public int validationPriority;

		public string validationError;

		public abstract bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles);

		public virtual string GetValidationError()
		{
			return validationError;
		}
	}
}

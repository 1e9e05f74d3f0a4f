/*
 * Runs a configured list of placement restrictions in priority order and remembers the first one
 * that rejected a placement, so that a later error query can return that restriction's message.
 * OnGameDataLoaded sorts the list by ascending validationPriority, and ValidatePlacement stops at
 * the first restriction that fails. The failed restriction is kept in a field, so ValidationFailed
 * and GetValidationError describe only the most recent ValidatePlacement call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class BuildingPlacementValidator : BuildingBehaviour, IBuildingPlacementRestriction
	{
		[FormerlySerializedAs("_restrictions")]
		public BuildingPlacementRestriction[] restrictions;

		/// <summary>
		/// Set by each ValidatePlacement call: the restriction that rejected the placement, or null
		/// after a full pass.
		/// </summary>
		private IBuildingPlacementRestriction _failedRestriction;

		public override bool removeOnPreview => false;

		public bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			BuildingPlacementRestriction[] array = restrictions;
			foreach (BuildingPlacementRestriction buildingPlacementRestriction in array)
			{
				// Holding the restriction's own lock serializes calls on one restriction instance;
				// several restrictions keep per-call state in fields, such as scratch tile lists
				// and recorded error data.
				lock (buildingPlacementRestriction)
				{
					if (!buildingPlacementRestriction.ValidatePlacement(prefab, owner, context, tile, rotation, affectedTiles))
					{
						_failedRestriction = buildingPlacementRestriction;
						return false;
					}
				}
			}
			// Cleared only when every restriction passes; an empty array passes too.
			_failedRestriction = null;
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, Placement placement, List<int> affectedTiles)
		{
			return ValidatePlacement(prefab, owner, context, placement.tile, placement.rotation, affectedTiles);
		}

		public string GetValidationError()
		{
			if (!ValidationFailed())
			{
				return string.Empty;
			}
			return _failedRestriction.GetValidationError();
		}

		public bool ValidationFailed()
		{
			return _failedRestriction != null;
		}

		public override void OnGameDataLoaded()
		{
			base.OnGameDataLoaded();
			// Lower validationPriority runs first, so priorities 5, 1, 3 end up as 1, 3, 5.
			// Array.Sort is not stable, so restrictions with equal priority may run in either
			// order.
			Array.Sort(restrictions, (BuildingPlacementRestriction x, BuildingPlacementRestriction y) => x.validationPriority.CompareTo(y.validationPriority));
		}
	}
}

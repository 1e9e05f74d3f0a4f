/*
 * For settlement owners, defers to the urban planner's check that a block can be placed around the
 * building at this tile and rotation; any other owner, including null, passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Within Residential Block", menuName = "Rise of Industry/Restrictions/Within Residential Block")]
	public class WithinResidentialBlock : BuildingPlacementRestriction
	{
		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			SettlementBase settlementBase = owner as SettlementBase;
			if (object.ReferenceEquals(settlementBase, null))
			{
				return true;
			}
			return settlementBase.urbanPlanner.CanPlaceBlockAroundBuilding(prefab, tile, rotation);
		}
	}
}

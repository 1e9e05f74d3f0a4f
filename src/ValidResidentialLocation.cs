/*
 * For settlement owners, every affected tile must pass the settlement's urban planner tile check,
 * and one failing tile rejects the placement; other owners pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Valid Residential Location", menuName = "Rise of Industry/Restrictions/Valid Residential Location")]
	public class ValidResidentialLocation : BuildingPlacementRestriction
	{
		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			SettlementBase settlementBase = owner as SettlementBase;
			if (!settlementBase)
			{
				return true;
			}
			foreach (int affectedTile in affectedTiles)
			{
				if (!settlementBase.urbanPlanner.ValidateTile(affectedTile))
				{
					return false;
				}
			}
			return true;
		}
	}
}

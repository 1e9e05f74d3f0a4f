/*
 * Keeps settlement buildings from two tag groups apart. A prefab tagged from groupA must be at
 * least `distance` away from every groupB building of the settlement, and a prefab tagged from
 * groupB must keep the same distance from every groupA building. Owners that are not settlements
 * always pass. Each distance comes from distanceFormula evaluated on the two tiles' coordinates,
 * then rounded to an int.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Distance Between Buildings")]
	public class DistanceBetweenBuildingsRestriction : BuildingPlacementRestriction
	{
		[GameDataObjectProperty(typeof(BuildingTag))]
		public List<BuildingTag> groupA;

		[GameDataObjectProperty(typeof(BuildingTag))]
		public List<BuildingTag> groupB;

		public int distance;

		[GameDataObjectProperty(typeof(Formula))]
		public Formula distanceFormula;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			SettlementBase settlementBase = owner as SettlementBase;
			if (!settlementBase)
			{
				return true;
			}
			// groupA is tested first, so a prefab tagged from both groups is checked only against
			// groupB buildings.
			if (prefab.HasAnyTag(groupA))
			{
				return EnforceDistance(tile, settlementBase, groupB);
			}
			if (prefab.HasAnyTag(groupB))
			{
				return EnforceDistance(tile, settlementBase, groupA);
			}
			return true;
		}

		private bool EnforceDistance(int tile, SettlementBase settlement, List<BuildingTag> tags)
		{
			int outX;
			int outY;
			Tile.GetCoordinates(tile, out outX, out outY);
			foreach (BuildingTag tag in tags)
			{
				foreach (Building item in settlement.buildings.Filter(tag))
				{
					if (!EnforceDistance(outX, outY, item))
					{
						return false;
					}
				}
			}
			return true;
		}

		private bool EnforceDistance(int x, int y, Building building)
		{
			int outX;
			int outY;
			Tile.GetCoordinates(building.tile, out outX, out outY);
			SettlementDistanceRestrictionArguments arguments = new SettlementDistanceRestrictionArguments(x, y, outX, outY);
			// With distance 3, a formula value of 2.6 rounds to 3 and passes, while 2.4 rounds to
			// 2 and fails.
			int roundedDistance = Mathf.RoundToInt((float)distanceFormula.Evaluate(arguments));
			// A rounded distance equal to `distance` passes.
			return roundedDistance >= distance;
		}
	}
}

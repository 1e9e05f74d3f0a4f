using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Settlement Distance", menuName = "Rise of Industry/Restrictions/Settlement Distance")]
	public class SettlementDistanceRestriction : BuildingPlacementRestriction
	{
		[FormerlySerializedAs("_minDistance")]
		public int minDistance;

		[GameDataObjectProperty(typeof(Formula))]
		public Formula distanceFormula;

		[FormerlySerializedAs("_maxDistance")]
		public int maxDistance = int.MaxValue;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			SettlementBase settlementBase = owner as SettlementBase;
			if (!settlementBase)
			{
				return true;
			}
			Tile.GetCoordinates(tile, out var outX, out var outY);
			Tile.GetCoordinates(settlementBase.region.center, out var outX2, out var outY2);
			SettlementDistanceRestrictionArguments arguments = new SettlementDistanceRestrictionArguments(outX, outY, outX2, outY2);
			int num = Mathf.RoundToInt((float)distanceFormula.Evaluate(arguments));
			if (num < minDistance || num > maxDistance)
			{
				return false;
			}
			return true;
		}
	}
}

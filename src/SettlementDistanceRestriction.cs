/*
 * For settlement owners only, keeps a placement within a band of distances from the centre of the
 * settlement's region. The distance comes from distanceFormula on the tile and centre coordinates,
 * rounded to the nearest int. Both bounds are inclusive: with minDistance 3 and maxDistance 10,
 * rounded distances of 3 or 10 pass, while 2 or 11 fail.
 */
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

		/// <summary>
		/// Defaults to int.MaxValue, so there is no upper bound unless one is configured.
		/// </summary>
		[FormerlySerializedAs("_maxDistance")]
		public int maxDistance = int.MaxValue;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			SettlementBase settlementBase = owner as SettlementBase;
			if (!settlementBase)
			{
				return true;
			}
			Tile.GetCoordinates(tile, out var tileX, out var tileY);
			Tile.GetCoordinates(settlementBase.region.center, out var centerX, out var centerY);
			SettlementDistanceRestrictionArguments arguments = new SettlementDistanceRestrictionArguments(tileX, tileY, centerX, centerY);
			int distance = Mathf.RoundToInt((float)distanceFormula.Evaluate(arguments));
			if (distance < minDistance || distance > maxDistance)
			{
				return false;
			}
			return true;
		}
	}
}

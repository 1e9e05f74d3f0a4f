/*
 * Passes only when the tile is in the same connected water body as a connection tile of the hub,
 * which is looked up by the network name in waterNetwokName. context.hub must be set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "In Owner Water Body", menuName = "Rise of Industry/Restrictions/In Owner Water Body")]
	public class InOwnerWaterBodyRestriction : BuildingPlacementRestriction
	{
		[NonLocalizedField]
		public string waterNetwokName = "Water";

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			int anyConnectionTile = context.hub.topology.GetAnyConnectionTile(waterNetwokName, true);
			return World.Water.waterBodies.AreWaterTilesConnected(tile, anyConnectionTile);
		}
	}
}

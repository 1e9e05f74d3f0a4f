/*
 * Tile-based urban planning for a settlement: validating tiles, spotting residential block tiles,
 * checking and tracing blocks around a building prefab at a tile and rotation, and expanding the
 * urban area by a count that defaults to 1, optionally for a tier.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ISettlementUrbanPlanner
	{
		bool ValidateTile(int tile);

		bool IsResidentialBlockTile(int tile);

		bool CanPlaceBlockAroundBuilding(Building prefab, int tile, Direction rotation);

		/// <summary>
		/// Returns a tile list rather than a bool; the optional list defaults to null.
		/// </summary>
		List<int> TryGetBlockPath(Building prefab, int tile, Direction direction, List<int> preAlloc = null);

		void ExpandUrbanArea(int count = 1, SettlementTier tier = null);

		List<int> GetResidentialBlockTiles(List<int> preAlloc = null);
	}
}

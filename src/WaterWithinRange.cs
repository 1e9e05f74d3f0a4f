/*
 * Passes when a water tile lies on any square ring at Chebyshev distance 1 to range around the
 * tile. Rings are scanned from the outermost inward, and each ring is traced along its top row,
 * right column, bottom row and left column. The centre tile itself is never checked, and a range
 * of 0 or less always fails.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Water Within Range", menuName = "Rise of Industry/Restrictions/Water Within Range")]
	public class WaterWithinRange : BuildingPlacementRestriction
	{
		[FormerlySerializedAs("_range")]
		public int range = 20;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			Tile.GetCoordinates(tile, out var outX, out var outY);
			// Range 2 checks the 16 tiles of ring 2 and then the 8 tiles of ring 1, 24 tiles in
			// all.
			for (int ring = range; ring > 0; ring--)
			{
				int minX = outX - ring;
				int maxX = outX + ring;
				int minY = outY - ring;
				int maxY = outY + ring;
				for (int i = minX; i <= maxX; i++)
				{
					if (IsValidTileWithWater(i, maxY))
					{
						return true;
					}
				}
				// The column loops skip the corners, which the top and bottom row loops already
				// visit.
				for (int y = maxY - 1; y > minY; y--)
				{
					if (IsValidTileWithWater(maxX, y))
					{
						return true;
					}
				}
				for (int x = maxX; x >= minX; x--)
				{
					if (IsValidTileWithWater(x, minY))
					{
						return true;
					}
				}
				for (int j = minY + 1; j < maxY; j++)
				{
					if (IsValidTileWithWater(minX, j))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsValidTileWithWater(int x, int y)
		{
			// Coordinates off the map count as dry, so rings near the map edge are clipped.
			if (x >= 0 && x < World.Size && y >= 0 && y < World.Size)
			{
				return World.Water.IsWater(Tile.GetIndex(x, y));
			}
			return false;
		}
	}
}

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

		/// <summary>
		/// Scans square rings from the outer radius inward and stops at the first water tile found.
		/// With range 20, 20 rings are checked; the centre tile itself is never checked.
		/// </summary>
		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			Tile.GetCoordinates(tile, out var outX, out var outY);
			for (int num = range; num > 0; num--)
			{
				int num2 = outX - num;
				int num3 = outX + num;
				int num4 = outY - num;
				int num5 = outY + num;
				for (int i = num2; i <= num3; i++)
				{
					if (IsValidTileWithWater(i, num5))
					{
						return true;
					}
				}
				for (int num6 = num5 - 1; num6 > num4; num6--)
				{
					if (IsValidTileWithWater(num3, num6))
					{
						return true;
					}
				}
				for (int num7 = num3; num7 >= num2; num7--)
				{
					if (IsValidTileWithWater(num7, num4))
					{
						return true;
					}
				}
				for (int j = num4 + 1; j < num5; j++)
				{
					if (IsValidTileWithWater(num2, j))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsValidTileWithWater(int x, int y)
		{
			// Coordinates outside the square world never count as water.
			if (x >= 0 && x < World.Size && y >= 0 && y < World.Size)
			{
				return World.Water.IsWater(Tile.GetIndex(x, y));
			}
			return false;
		}
	}
}

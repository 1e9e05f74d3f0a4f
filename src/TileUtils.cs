using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public static partial class Utils
	{
		/// <summary>
		/// The valid tiles of an area of effect: those whose distance from the centre, rounded up,
		/// is at most the radius rounded up (the same circle that TileHighlight draws).
		/// </summary>
		public static IEnumerable<int> GetIndicesForAoE(this int center, float radius)
		{
			int half = Mathf.CeilToInt(radius);
			Tile.GetCoordinates(center, out var cx, out var cy);
			for (int y = cy - half; y <= cy + half; y++)
				for (int x = cx - half; x <= cx + half; x++)
					if (Tile.IsValid(x, y) && Mathf.CeilToInt(Tile.Distance(x, y, cx, cy)) <= half)
						yield return Tile.GetIndex(x, y);
		}
	}
}

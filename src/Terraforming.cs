using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Changes corner heights: an operation is a map from corner (edge) index to its new height.
	/// </summary>
	public class Terraforming : WorldComponent
	{
		/// <summary>
		/// Fills modifiedEdges with the new heights of the selected corners (FLATTEN sets them to
		/// height, OFFSET adds height to each) and of the neighbours that must follow, and
		/// modifiedRegions with the regions they touch. False if a height leaves the byte range.
		/// </summary>
		public bool PrepareTerraformingOperation(List<int> selectedEdges, int height, TerraformingMode mode, Dictionary<int, byte> modifiedEdges, List<int> modifiedRegions)
		{
			foreach (int edge in selectedEdges)
			{
				int newHeight = mode == TerraformingMode.FLATTEN ? height : world.height.GetHeight(edge) + height;
				if (newHeight < byte.MinValue || newHeight > byte.MaxValue)
					return false;
				if (newHeight != world.height.GetHeight(edge))
					modifiedEdges[edge] = (byte)newHeight;
			}
			PostProcessTerraformingOperation(modifiedEdges);
			var regions = new HashSet<int>();
			foreach (int edge in modifiedEdges.Keys)
				foreach (var region in GetRegions(edge))
					if (regions.Add(Tile.GetRegionIndex(region.x, region.y)))
						modifiedRegions.Add(Tile.GetRegionIndex(region.x, region.y));
			return true;
		}

		/// <summary>
		/// Adds the neighbouring corners that must move so that no two neighbouring corners differ
		/// by more than one level.
		/// </summary>
		public void PostProcessTerraformingOperation(Dictionary<int, byte> modifiedEdges)
		{
			var open = new Queue<int>(modifiedEdges.Keys);
			while (open.Count > 0)
			{
				int edge = open.Dequeue();
				int h = modifiedEdges[edge];
				TileEdge.GetCoordinates(edge, out var x, out var y);
				for (int d = 0; d < 4; d++)
				{
					int nx = x + Tile.dirX[d], ny = y + Tile.dirY[d];
					if (nx < 0 || ny < 0 || nx > World.Size || ny > World.Size)
						continue;
					int n = TileEdge.GetIndex(nx, ny);
					int nh = modifiedEdges.TryGetValue(n, out var m) ? m : world.height.GetHeight(n);
					int clamped = Mathf.Clamp(nh, h - 1, h + 1);
					if (clamped == nh)
						continue;
					modifiedEdges[n] = (byte)clamped;
					open.Enqueue(n);
				}
			}
		}

		/// <summary>
		/// Applies the heights and updates every tile on a changed corner.
		/// </summary>
		public void Terraform(Dictionary<int, byte> modifiedEdges)
		{
			var tiles = new HashSet<int>();
			foreach (var edge in modifiedEdges)
			{
				world.height.SetHeight(edge.Key, edge.Value);
				TileEdge.GetTilesOnEdge(edge.Key, tiles);
			}
			foreach (int tile in tiles)
				world.UpdateTile(tile, WorldUpdateMask.ALL);
		}

		/// <summary>
		/// Writes the operation into per-region height copies (see WorldHeight.GetRegionHeights),
		/// keyed by region index; regions without a copy are skipped.
		/// </summary>
		public void TerraformPreview(Dictionary<int, byte[]> heightOverrides, Dictionary<int, byte> modifiedEdges)
		{
			foreach (var edge in modifiedEdges)
			{
				TileEdge.GetCoordinates(edge.Key, out var x, out var y);
				foreach (var region in GetRegions(edge.Key))
					if (heightOverrides.TryGetValue(Tile.GetRegionIndex(region.x, region.y), out var heights))
						heights[x - region.x * World.REGION_SIZE + (y - region.y * World.REGION_SIZE) * World.REGION_SIZE_PLUS_1] = edge.Value;
			}
		}

		/// <summary>
		/// The regions whose height grid holds the corner; corners on a region border belong to up
		/// to four.
		/// </summary>
		private static IEnumerable<Int2> GetRegions(int edge)
		{
			TileEdge.GetCoordinates(edge, out var x, out var y);
			for (int ry = (y - 1) / World.REGION_SIZE; ry <= y / World.REGION_SIZE; ry++)
				for (int rx = (x - 1) / World.REGION_SIZE; rx <= x / World.REGION_SIZE; rx++)
					if (rx >= 0 && ry >= 0 && rx < World.RegionCount && ry < World.RegionCount && x - rx * World.REGION_SIZE <= World.REGION_SIZE && y - ry * World.REGION_SIZE <= World.REGION_SIZE)
						yield return new Int2(rx, ry);
		}
	}
}

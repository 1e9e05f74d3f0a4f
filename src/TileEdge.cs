using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Helpers for tile corners (edges): the height grid is one wider than the tile grid, an edge
	/// index is x + y * (World.Size + 1), and tile (x, y) has the corners (x, y) to (x + 1, y + 1).
	/// </summary>
	public static class TileEdge
	{
		private static int width => World.Size + 1;

		public static int GetIndex(int x, int y)
		{
			return x + y * width;
		}

		public static int GetIndex(Int2 c)
		{
			return GetIndex(c.x, c.y);
		}

		public static void GetCoordinates(int edge, out int x, out int y)
		{
			x = edge % width;
			y = edge / width;
		}

		/// <summary>
		/// Corners lie half a tile below and left of the tile centres, at their terrain height.
		/// </summary>
		public static Vector3 GetWorldspace(int edge)
		{
			GetCoordinates(edge, out var x, out var y);
			return new Vector3(x - 0.5f, World.Height.GetHeightFloat(edge), y - 0.5f);
		}

		/// <summary>
		/// The corners of a tile counter-clockwise from its south-west corner.
		/// </summary>
		public static void GetTileEdges(int tile, out int e0, out int e1, out int e2, out int e3)
		{
			Tile.GetCoordinates(tile, out var x, out var y);
			e0 = GetIndex(x, y);
			e1 = GetIndex(x + 1, y);
			e2 = GetIndex(x + 1, y + 1);
			e3 = GetIndex(x, y + 1);
		}

		public static void GetTileEdges(int tile, List<int> edges)
		{
			GetTileEdges(tile, out var e0, out var e1, out var e2, out var e3);
			edges.Add(e0);
			edges.Add(e1);
			edges.Add(e2);
			edges.Add(e3);
		}

		/// <summary>
		/// Adds the valid tiles that share the corner.
		/// </summary>
		public static void GetTilesOnEdge(int edge, ICollection<int> tiles)
		{
			GetCoordinates(edge, out var x, out var y);
			for (int ty = y - 1; ty <= y; ty++)
				for (int tx = x - 1; tx <= x; tx++)
					if (Tile.IsValid(tx, ty))
						tiles.Add(Tile.GetIndex(tx, ty));
		}

		/// <summary>
		/// Adds every corner of the rectangle spanned by two corners that passes the filter (a
		/// null filter passes all).
		/// </summary>
		public static void GetAllEdgesRect(int start, int end, List<int> edges, Func<int, bool> filter)
		{
			GetCoordinates(start, out var x0, out var y0);
			GetCoordinates(end, out var x1, out var y1);
			for (int y = Mathf.Min(y0, y1); y <= Mathf.Max(y0, y1); y++)
				for (int x = Mathf.Min(x0, x1); x <= Mathf.Max(x0, x1); x++)
				{
					int edge = GetIndex(x, y);
					if (filter == null || filter(edge))
						edges.Add(edge);
				}
		}
	}
}

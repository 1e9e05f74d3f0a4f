using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Terrain heights in whole levels, one per tile corner (see TileEdge); levelHeight is the
	/// world-space height of one level.
	/// </summary>
	public class WorldHeight : WorldComponent
	{
		public float levelHeight = 0.5f;

		private byte[] heights;

		public override void OnPrepareWorld()
		{
			base.OnPrepareWorld();
			// A new world starts as flat land at water level.
			heights = new byte[(World.Size + 1) * (World.Size + 1)];
			for (int i = 0; i < heights.Length; i++)
				heights[i] = WorldWater.WaterLevel;
		}

		public byte[] GetHeightData()
		{
			return heights;
		}

		public void SetHeightData(byte[] data)
		{
			heights = data;
		}

		public byte GetHeight(int edge)
		{
			return heights[edge];
		}

		public byte GetHeight(int x, int y)
		{
			return heights[TileEdge.GetIndex(x, y)];
		}

		public void SetHeight(int edge, byte height)
		{
			heights[edge] = height;
		}

		public void SetHeight(int x, int y, byte height)
		{
			heights[TileEdge.GetIndex(x, y)] = height;
		}

		/// <summary>
		/// A corner off the map (a footprint held over the map's border) takes the height of the nearest corner on it.
		/// </summary>
		public float GetHeightFloat(int edge)
		{
			TileEdge.GetCoordinates(edge, out var x, out var y);
			return GetHeight(Mathf.Clamp(x, 0, World.Size), Mathf.Clamp(y, 0, World.Size)) * levelHeight;
		}

		public float GetHeightFloat(int x, int y)
		{
			return GetHeightFloat(TileEdge.GetIndex(x, y));
		}

		public byte GetMinHeight(int tile)
		{
			TileEdge.GetTileEdges(tile, out var e0, out var e1, out var e2, out var e3);
			return (byte)Mathf.Min(heights[e0], heights[e1], heights[e2], heights[e3]);
		}

		public byte GetMinHeight(int x, int y)
		{
			return GetMinHeight(Tile.GetIndex(x, y));
		}

		public byte GetMaxHeight(int tile)
		{
			TileEdge.GetTileEdges(tile, out var e0, out var e1, out var e2, out var e3);
			return (byte)Mathf.Max(heights[e0], heights[e1], heights[e2], heights[e3]);
		}

		public byte GetMaxHeight(int x, int y)
		{
			return GetMaxHeight(Tile.GetIndex(x, y));
		}

		/// <summary>
		/// A tile's level is its lowest corner.
		/// </summary>
		public byte GetHeightTile(int tile)
		{
			return GetMinHeight(tile);
		}

		/// <summary>
		/// Sets all four corners of the tile.
		/// </summary>
		public void SetHeightTile(int tile, byte height)
		{
			TileEdge.GetTileEdges(tile, out var e0, out var e1, out var e2, out var e3);
			heights[e0] = heights[e1] = heights[e2] = heights[e3] = height;
		}

		/// <summary>
		/// World-space height of the tile centre, the mean of its corners.
		/// </summary>
		public float GetHeightFloatTile(int tile)
		{
			TileEdge.GetTileEdges(tile, out var e0, out var e1, out var e2, out var e3);
			return (heights[e0] + heights[e1] + heights[e2] + heights[e3]) * 0.25f * levelHeight;
		}

		/// <summary>
		/// The tile centre's height plus offset, kept at or above the water surface unless
		/// canBeUnderwater.
		/// </summary>
		public float GetTileHeightFloat(int tile, float offset, bool canBeUnderwater)
		{
			float height = GetHeightFloatTile(tile) + offset;
			return canBeUnderwater ? height : Mathf.Max(height, world.water.waterLevel + offset);
		}

		/// <summary>
		/// Copies the corner heights of one region, (REGION_SIZE + 1) squared values.
		/// </summary>
		public byte[] GetRegionHeights(int rx, int ry, byte[] array)
		{
			for (int y = 0; y < World.REGION_SIZE_PLUS_1; y++)
				for (int x = 0; x < World.REGION_SIZE_PLUS_1; x++)
					array[x + y * World.REGION_SIZE_PLUS_1] = GetHeight(rx * World.REGION_SIZE + x, ry * World.REGION_SIZE + y);
			return array;
		}

		public byte[] GetRegionHeights(int rx, int ry)
		{
			return GetRegionHeights(rx, ry, new byte[World.REGION_SIZE_PLUS_1_BY_2]);
		}
	}
}

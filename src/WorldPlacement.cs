using UnityEngine;

namespace ProjectAutomata
{
	public partial class World
	{
		/// <summary>
		/// Puts the position on the tile (see Pos) and, when rotateToSlope is set and the tile is
		/// not flat, tilts the rotation onto the tile's plane with its forward pointing downhill.
		/// </summary>
		private void _Place(ref Vector3 position, ref Quaternion rotation, int index, bool rotateToSlope)
		{
			Tile.GetCoordinates(index, out var x, out var y);
			position = _Pos(x, y);
			if (!rotateToSlope || height == null)
				return;
			TileEdge.GetTileEdges(index, out var sw, out var se, out var ne, out var nw);
			float dx = (height.GetHeightFloat(se) + height.GetHeightFloat(ne) - height.GetHeightFloat(sw) - height.GetHeightFloat(nw)) * 0.5f;
			float dz = (height.GetHeightFloat(nw) + height.GetHeightFloat(ne) - height.GetHeightFloat(sw) - height.GetHeightFloat(se)) * 0.5f;
			if (dx == 0f && dz == 0f)
				return;
			// Downhill along the surface: one step against the gradient drops by its squared length.
			rotation = Quaternion.LookRotation(new Vector3(-dx, -(dx * dx + dz * dz), -dz), new Vector3(-dx, 1f, -dz).normalized);
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public static class TerrainHelper
	{
		/// <summary>
		/// The valid tiles in the circle around (x, y), the same ones as GetIndicesForAoE.
		/// </summary>
		public static int[] GetTilesInRadius(int x, int y, int radius)
		{
			return Tile.GetIndex(x, y).GetIndicesForAoE(radius).ToArray();
		}

		/// <summary>
		/// Adds the ground face of tile (x, y): its four corners at terrain height raised by
		/// verticalOffset, as two triangles facing up.
		/// </summary>
		public static void GenerateTileFaces(int x, int y, List<Vector3> verts, List<Vector3> normals, List<Vector2> uvs, List<int> tris, float verticalOffset = 0f)
		{
			TileEdge.GetTileEdges(Tile.GetIndex(x, y), out var e0, out var e1, out var e2, out var e3);
			int start = verts.Count;
			foreach (int edge in new[] { e0, e1, e2, e3 })
				verts.Add(TileEdge.GetWorldspace(edge) + Vector3.up * verticalOffset);
			Vector3 normal = Vector3.Cross(verts[start + 2] - verts[start], verts[start + 1] - verts[start + 3]).normalized;
			for (int i = 0; i < 4; i++)
				normals.Add(normal);
			uvs.Add(new Vector2(0f, 0f));
			uvs.Add(new Vector2(1f, 0f));
			uvs.Add(new Vector2(1f, 1f));
			uvs.Add(new Vector2(0f, 1f));
			tris.AddRange(new[] { start, start + 3, start + 2, start, start + 2, start + 1 });
		}

		public static void GenerateTileFaces(int x, int y, float verticalOffset, ProceduralMeshGenerator mesh)
		{
			GenerateTileFaces(x, y, mesh.vertices, mesh.normals, mesh.uvs, mesh.indices, verticalOffset);
		}
	}
}

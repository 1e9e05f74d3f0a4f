/*
 * Builds terrain meshes on the CPU. Create lays a vertex on every corner of a region, two
 * triangles per tile, with heights from the height bytes or flattened to a clamp. CreateDrape adds
 * vertical quads along whichever map borders the region touches, running from the top height down
 * to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Builds terrain meshes on the CPU: a region mesh has one vertex per corner, placed in region
	/// space, with the corner's biome in uv.x; a drape closes the map's outer edge down to 0.
	/// </summary>
	public class CPUTerrainMeshGenerationCore : ITerrainMeshGenerationCore
	{
		public Mesh Create(byte[] heightData, Biome[] biomeData, List<int> cutouts, float heightClamp, bool calculateTangents = false)
		{
			// With REGION_SIZE 4, n is 5, which gives 25 vertices and 4 × 4 × 2 = 32 triangles.
			const int n = World.REGION_SIZE_PLUS_1;
			var vertices = new Vector3[n * n];
			var uvs = new Vector2[n * n];
			for (int y = 0; y < n; y++)
				for (int x = 0; x < n; x++)
				{
					int i = x + y * n;
					// A NaN clamp means heights come from the data scaled by levelHeight; any
					// other value sets every vertex to that height.
					vertices[i] = new Vector3(x, float.IsNaN(heightClamp) ? heightData[i] * World.Height.levelHeight : heightClamp, y);
					uvs[i] = new Vector2((float)biomeData[i], 0f);
				}
			var triangles = new List<int>();
			for (int y = 0; y < World.REGION_SIZE; y++)
				for (int x = 0; x < World.REGION_SIZE; x++)
				{
					int i = x + y * n;
					// Each cell is split along its diagonal from corner i to i+n+1; with n = 5 and
					// i = 0 the triangles are 0,5,6 and 0,6,1.
					triangles.AddRange(new[] { i, i + n, i + n + 1, i, i + n + 1, i + 1 });
				}
			var mesh = new Mesh { vertices = vertices, uv = uvs, triangles = triangles.ToArray() };
			mesh.RecalculateNormals();
			if (calculateTangents)
				mesh.RecalculateTangents();
			return mesh;
		}

		public Mesh CreateDrape(int rx, int ry, float heightClamp = float.NaN, Func<int, int, bool> tileValidator = null)
		{
			var vertices = new List<Vector3>();
			var triangles = new List<int>();
			for (int side = 0; side < 4; side++)
			{
				var border = (Direction)side;
				// Counts regions inward from the tested side: ry for south, rx for west, and
				// RegionCount-1 minus ry or rx for north or east. Only a region on that edge (0)
				// gets a drape; with RegionCount 4, rx = 3 lies on the east edge.
				int regionFromBorder = border == Direction.South ? ry : border == Direction.West ? rx : World.RegionCount - 1 - (border == Direction.North ? ry : rx);
				if (regionFromBorder != 0)
					continue;
				bool alongX = border == Direction.South || border == Direction.North;
				// North and east drapes lie on corner line World.Size, the far edge. The tile
				// passed to the validator is clamped to Size-1 because tiles end one short of that
				// corner line.
				int fixedCorner = border == Direction.North || border == Direction.East ? World.Size : 0;
				for (int k = 0; k < World.REGION_SIZE; k++)
				{
					int a = (alongX ? rx : ry) * World.REGION_SIZE + k;
					int tx = alongX ? a : Mathf.Min(fixedCorner, World.Size - 1), ty = alongX ? Mathf.Min(fixedCorner, World.Size - 1) : a;
					if (tileValidator != null && !tileValidator(tx, ty))
						continue;
					int start = vertices.Count;
					for (int c = 0; c <= 1; c++)
					{
						int ex = alongX ? a + c : fixedCorner, ey = alongX ? fixedCorner : a + c;
						float top = float.IsNaN(heightClamp) ? World.Height.GetHeightFloat(ex, ey) : heightClamp;
						// Each edge corner gives a top vertex and a vertex at height 0, shifted
						// half a tile. The two triangles start,start+2,start+1 and
						// start+1,start+2,start+3 join these four vertices into one quad per tile.
						vertices.Add(new Vector3(ex - 0.5f, top, ey - 0.5f));
						vertices.Add(new Vector3(ex - 0.5f, 0f, ey - 0.5f));
					}
					triangles.AddRange(new[] { start, start + 2, start + 1, start + 1, start + 2, start + 3 });
				}
			}
			var mesh = new Mesh();
			mesh.SetVertices(vertices);
			mesh.SetTriangles(triangles, 0);
			mesh.RecalculateNormals();
			return mesh;
		}
	}
}

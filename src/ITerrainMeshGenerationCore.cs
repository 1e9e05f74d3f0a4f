/*
 * Builds terrain meshes: Create works from byte height data, a biome array, a list of cutouts and
 * a height clamp, computing tangents only when asked. CreateDrape takes rx and ry, an optional
 * clamp that defaults to NaN, and an optional tile filter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public interface ITerrainMeshGenerationCore
	{
		Mesh Create(byte[] heightData, Biome[] biomeData, List<int> cutouts, float heightClamp, bool calculateTangents = false);

		Mesh CreateDrape(int rx, int ry, float heightClamp = float.NaN, System.Func<int, int, bool> tileValidator = null);
	}
}

using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// The biome of every tile.
	/// </summary>
	public class WorldBiomes : WorldComponent
	{
		[System.NonSerialized]
		public Biome[] biomes;

		public override void OnPrepareWorld()
		{
			base.OnPrepareWorld();
			biomes = new Biome[World.SizeIndex];
		}

		public Biome GetBiome(int tile)
		{
			return biomes[tile];
		}

		/// <summary>
		/// Fills (REGION_SIZE + 1) squared values, one per region corner like the heights; the last
		/// row and column repeat the nearest tile inside the world.
		/// </summary>
		public Biome[] GetRegionBiomes(int rx, int ry, Biome[] array)
		{
			for (int y = 0; y < World.REGION_SIZE_PLUS_1; y++)
				for (int x = 0; x < World.REGION_SIZE_PLUS_1; x++)
					array[x + y * World.REGION_SIZE_PLUS_1] = biomes[Tile.GetIndex(
						Mathf.Min(rx * World.REGION_SIZE + x, World.Size - 1),
						Mathf.Min(ry * World.REGION_SIZE + y, World.Size - 1))];
			return array;
		}

		public Biome[] GetRegionBiomes(int rx, int ry)
		{
			return GetRegionBiomes(rx, ry, new Biome[World.REGION_SIZE_PLUS_1_BY_2]);
		}
	}
}

using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// First generation step: grass land at water level with simplex-noise hills. Noise above
	/// hillStart rises linearly up to HillHeight levels.
	/// </summary>
	public class WGBaseLand : WGBehaviour
	{
		[Range(0f, 1f)]
		public float hillStart = 0.6f;
		public float HillHeight = 8f;
		public float hillFrequency = 1f;
		public int hillOctaves = 3;
		public float HillLacunarity = 2f;
		public float HillPersistence = 0.5f;

		protected override WGResult DoGenerate()
		{
			var simplex = new SimplexHeightMap(World.instance.deterministicRandom.Next());
			for (int y = 0; y <= World.Size; y++)
			{
				for (int x = 0; x <= World.Size; x++)
				{
					float noise = simplex.Get(x, y, hillFrequency, hillOctaves, HillLacunarity, HillPersistence);
					int hill = noise > hillStart ? Mathf.RoundToInt((noise - hillStart) / (1f - hillStart) * HillHeight) : 0;
					World.Height.SetHeight(x, y, (byte)Mathf.Clamp(WorldWater.WaterLevel + hill, 0, byte.MaxValue));
				}
			}
			for (int tile = 0; tile < World.SizeIndex; tile++)
				World.Biomes.biomes[tile] = Biome.Grass;
			return WGResult.Success();
		}
	}
}

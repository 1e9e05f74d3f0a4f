using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Fractal 2D simplex noise over the tile grid, in the range 0 to 1. A frequency of 1 gives
	/// about one feature per region (World.REGION_SIZE tiles).
	/// </summary>
	public class SimplexHeightMap
	{
		private static readonly float F2 = (float)(0.5 * (Math.Sqrt(3.0) - 1.0));
		private static readonly float G2 = (float)((3.0 - Math.Sqrt(3.0)) / 6.0);
		private static readonly int[] gradX = { 1, -1, 1, -1, 1, -1, 0, 0 };
		private static readonly int[] gradY = { 1, 1, -1, -1, 0, 0, 1, -1 };

		private readonly int[] perm = new int[512];

		public SimplexHeightMap(int seed = 0)
		{
			var random = new System.Random(seed);
			var p = Enumerable.Range(0, 256).OrderBy(i => random.Next()).ToArray();
			for (int i = 0; i < perm.Length; i++)
				perm[i] = p[i & 255];
		}

		public float Get(int tile, float frequency, int octaves, float lacunarity, float persistence)
		{
			Tile.GetCoordinates(tile, out var x, out var y);
			return Get(x, y, frequency, octaves, lacunarity, persistence);
		}

		/// <summary>
		/// Each octave multiplies the frequency by lacunarity and the weight by persistence.
		/// </summary>
		public float Get(float x, float y, float frequency, int octaves, float lacunarity, float persistence)
		{
			float sum = 0f, weight = 1f, total = 0f, f = frequency / World.REGION_SIZE;
			for (int o = 0; o < octaves; o++)
			{
				sum += weight * Noise(x * f, y * f);
				total += weight;
				weight *= persistence;
				f *= lacunarity;
			}
			return total > 0f ? Mathf.Clamp01((sum / total + 1f) * 0.5f) : 0.5f;
		}

		// Simplex noise in -1 to 1 (after Gustavson's 2D reference).
		private float Noise(float xin, float yin)
		{
			float s = (xin + yin) * F2;
			int i = Mathf.FloorToInt(xin + s), j = Mathf.FloorToInt(yin + s);
			float t = (i + j) * G2;
			float x0 = xin - (i - t), y0 = yin - (j - t);
			int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
			int ii = i & 255, jj = j & 255;
			return 70f * (Corner(x0, y0, perm[ii + perm[jj]])
				+ Corner(x0 - i1 + G2, y0 - j1 + G2, perm[ii + i1 + perm[jj + j1]])
				+ Corner(x0 - 1f + 2f * G2, y0 - 1f + 2f * G2, perm[ii + 1 + perm[jj + 1]]));
		}

		private static float Corner(float x, float y, int gradient)
		{
			float t = 0.5f - x * x - y * y;
			if (t < 0f)
				return 0f;
			t *= t;
			return t * t * (gradX[gradient & 7] * x + gradY[gradient & 7] * y);
		}
	}
}

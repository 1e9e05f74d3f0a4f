using System;

namespace ProjectAutomata
{
	[Serializable]
	public struct RangedFloat
	{
		public float minValue;
		public float maxValue;

		public RangedFloat(float minValue, float maxValue)
		{
			this.minValue = minValue;
			this.maxValue = maxValue;
		}

		/// <summary>
		/// The deterministic path uses the world's seeded random, so results repeat for a seed.
		/// </summary>
		public float RandomInRange(bool deterministic = false)
		{
			return deterministic
				? minValue + (float)World.instance.deterministicRandom.NextDouble() * (maxValue - minValue)
				: UnityEngine.Random.Range(minValue, maxValue);
		}
	}
}

using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// A sound asset that sets a clip, volume and pitch on a source and plays it. A non-zero seed
	/// makes the random choices repeat for that seed.
	/// </summary>
	public abstract class AudioEvent : ScriptableObject
	{
		public abstract void Play(AudioSource source, int seed = 0, float baseVolume = 1f);

		protected static float NextFloat(System.Random random)
		{
			return random != null ? (float)random.NextDouble() : Random.value;
		}

		protected static System.Random SeededRandom(int seed)
		{
			return seed != 0 ? new System.Random(seed) : null;
		}
	}
}

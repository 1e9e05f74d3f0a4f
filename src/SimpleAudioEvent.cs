using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Plays one of its clips, picked at random, at a volume and pitch picked in their ranges.
	/// </summary>
	public class SimpleAudioEvent : AudioEvent
	{
		public AudioClip[] clips = new AudioClip[0];
		public RangedFloat volume;
		public RangedFloat pitch;

		public override void Play(AudioSource source, int seed = 0, float baseVolume = 1f)
		{
			if (clips.Length == 0)
			{
				return;
			}

			System.Random random = SeededRandom(seed);
			source.clip = clips[Mathf.Min((int)(NextFloat(random) * clips.Length), clips.Length - 1)];
			source.volume = baseVolume * Mathf.Lerp(volume.minValue, volume.maxValue, NextFloat(random));
			source.pitch = Mathf.Lerp(pitch.minValue, pitch.maxValue, NextFloat(random));
			source.Play();
		}
	}
}

/*
 * Draws a number in [0, total weight) and subtracts each positive weight in order until it drops
 * below zero, then plays that entry's event with the same seed and volume.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Plays one of its events, picked at random in proportion to the entries' weights.
	/// </summary>
	public class CompositeAudioEvent : AudioEvent
	{
		[Serializable]
		public struct CompositeEntry
		{
			public AudioEvent Event;
			public float Weight;
		}

		public CompositeEntry[] Entries = new CompositeEntry[0];

		public override void Play(AudioSource source, int seed = 0, float baseVolume = 1f)
		{
			float total = 0f;
			foreach (CompositeEntry entry in Entries)
			{
				total += entry.Weight;
			}

			float pick = NextFloat(SeededRandom(seed)) * total;
			AudioEvent chosen = null;
			foreach (CompositeEntry entry in Entries)
			{
				// Non-positive weights are never chosen. With weights 1 and 3 and a draw of 2.5,
				// 1.5 remains after the first entry and the second is picked at -1.5.
				if (entry.Weight <= 0f)
				{
					continue;
				}
				chosen = entry.Event;
				pick -= entry.Weight;
				if (pick < 0f)
				{
					break;
				}
			}

			if (chosen)
			{
				chosen.Play(source, seed, baseVolume);
			}
		}
	}
}

/*
 * Declares an empty base type for effect filters and a subclass that adds an amount.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldEventEffectFilter
	{
	}

	public class WorldEventEffectFilterWithAmount : WorldEventEffectFilter
	{
		public WorldEventEffectFilterAmount amount;
	}
}

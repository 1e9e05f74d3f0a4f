/*
 * Holds a network name as a string, which defaults to "Road".
 */
using UnityEngine;

namespace ProjectAutomata
{
	[System.Serializable]
	public class WorldEventNetworkFilter : WorldEventEffectFilter
	{
		public string network = "Road";
	}
}

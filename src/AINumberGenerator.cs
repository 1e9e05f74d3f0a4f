/*
 * Asset mapping map sizes to AI counts, with a display name and UI order; GetAICount scans the
 * mappings for an exact size match.
 */
using UnityEngine;
using System;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/AI/AINumberGenerator")]
	public class AINumberGenerator : ScriptableObject
	{
		[Serializable]
		public class AINumberSizeMapping
		{
			public int mapSize;

			public int aiCount;
		}

		public AINumberSizeMapping[] sizeMappings;

		public string displayName;

		public int uiOrder;

		public int GetAICount(int mapSize)
		{
			AINumberSizeMapping[] array = sizeMappings;
			foreach (AINumberSizeMapping aINumberSizeMapping in array)
			{
				// The first entry whose size matches wins, so a later duplicate size is never
				// used.
				if (aINumberSizeMapping.mapSize == mapSize)
				{
					return aINumberSizeMapping.aiCount;
				}
			}
			// An unlisted size logs an error and yields zero.
			Debug.LogError("Could not find AI mapping for map size: " + mapSize);
			return 0;
		}
	}
}

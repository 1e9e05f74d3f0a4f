/*
 * Maps building tags to road tiers for settlement placement.
 */
using UnityEngine.Serialization;
using System;

namespace ProjectAutomata
{
	[Serializable]
	public struct SettlementRoadPlacementConfig
	{
		/// <summary>
		/// Returns the tier of the first entry, in array order, whose tag the prefab has, or 0 when
		/// none match.
		/// </summary>
		public int GetTierForBuilding(Building prefab)
		{
			foreach (SettlementBuildingRoadTierConfig settlementBuildingRoadTierConfig in this.tiers)
			{
				if (prefab.HasTag(settlementBuildingRoadTierConfig.tag))
				{
					return settlementBuildingRoadTierConfig.tier;
				}
			}
			return 0;
		}

		[FormerlySerializedAs("_tiers")]
		public SettlementBuildingRoadTierConfig[] tiers;
	}
}

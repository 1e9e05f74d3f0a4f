/*
 * Serializable pairing of a building tag, marked as a BuildingTag game data property, with a road
 * tier number.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public struct SettlementBuildingRoadTierConfig
	{
		[GameDataObjectProperty(typeof(BuildingTag))]
		public BuildingTag tag;

		public int tier;
	}
}

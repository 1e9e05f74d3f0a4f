/*
 * Holds building filter data: a match-all flag, listed buildings, building tags and excluded
 * buildings, plus the inherited amount.
 */
namespace ProjectAutomata
{
	[System.Serializable]
	public class WorldEventBuildingFilter : WorldEventEffectFilterWithAmount
	{
		public bool fromAll;
		[GameDataObjectProperty(typeof(Building))]
		public Building[] fromBuildings;

		[GameDataObjectProperty(typeof(BuildingTag))]
		public BuildingTag[] fromTags;

		[GameDataObjectProperty(typeof(Building))]
		public Building[] exceptBuildings;
	}
}

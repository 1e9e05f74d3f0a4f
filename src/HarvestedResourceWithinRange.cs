/*
 * Gives ResourceWithinRange the hub building's initial recipe and the prefab's harvester radius. A
 * hub is required, because the recipe is read through hub.building.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Harvested Resource Within Range", menuName = "Rise of Industry/Restrictions/Harvested Resource Within Range")]
	public class HarvestedResourceWithinRange : ResourceWithinRange
	{
		protected override Recipe GetRecipe(Building building, ModuleOwner hub)
		{
			return hub.building.recipeUser.initialRecipe;
		}

		protected override float GetValidationRange(Building building, ModuleOwner hub)
		{
			return building.harvester.radius;
		}
	}
}

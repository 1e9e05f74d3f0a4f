/*
 * Gives ResourceWithinRange the prefab's own initial recipe and module-owner radius, so the
 * resource is searched for within the building's own radius. The hub argument is not used.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Gathered Resource Within Range", menuName = "Rise of Industry/Restrictions/Gathered Resource Within Range")]
	public class GatheredResourceWithinRange : ResourceWithinRange
	{
		protected override Recipe GetRecipe(Building building, ModuleOwner hub)
		{
			return building.recipeUser.initialRecipe;
		}

		protected override float GetValidationRange(Building building, ModuleOwner hub)
		{
			return building.moduleOwner.radius;
		}
	}
}

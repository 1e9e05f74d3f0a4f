/*
 * Keeps a de-duplicated list of the recipe users among buildings, so production of one product
 * over a date range can be summed per owner. RegisterAllBuildings rebuilds the list from the
 * building manager, and AddBuilding and RemoveBuilding keep it current in between. Buildings
 * without a RecipeUser component are ignored.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class ScenarioTrackerRecipeUsers
	{
		private readonly List<RecipeUser> allRecipeUsers = new List<RecipeUser>();

		public void RegisterAllBuildings()
		{
			allRecipeUsers.Clear();
			ManagerBehaviour<BuildingManager>.instance.buildingsList.ForEach(AddBuilding);
		}

		public void AddBuilding(Building building)
		{
			var recipeUser = building.GetComponent<RecipeUser>();
			if (!recipeUser)
				return;

			if (allRecipeUsers.Contains(recipeUser))
				return;

			allRecipeUsers.Add(recipeUser);
		}

		public void RemoveBuilding(Building building)
		{
			var recipeUser = building.GetComponent<RecipeUser>();
			if (!recipeUser)
				return;

			allRecipeUsers.Remove(recipeUser);
		}

		public void Clear()
		{
			allRecipeUsers.Clear();
		}

		public int GetProductionInRange(ProductDefinition productDefinition, IActor actor, GameDate from, GameDate to)
		{
			int production = 0;

			foreach (var recipeUser in allRecipeUsers)
			{
				// Only recipe users whose building belongs to the given actor count; the sum
				// starts at 0, so an empty list gives 0.
				if (recipeUser.building.GetOwner() == actor)
					production += recipeUser.GetProducedInRange(productDefinition, from, to);
			}

			return production;
		}
	}
}

/*
 * A tech-tree unlock asset that hands each listed recipe to the unlocking agent. Once game data
 * has loaded, it stamps its own tier onto those recipes, so each recipe carries the tier of the
 * unlock that lists it.
 */
namespace ProjectAutomata
{
	[global::UnityEngine.CreateAssetMenu(fileName = "New Recipe Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Recipe Unlock")]
	public class TechTreeRecipeUnlock : global::ProjectAutomata.TechTreeUnlock
	{
		[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.Recipe), null)]
		public global::ProjectAutomata.Recipe[] recipes;

		public override void Unlock(global::ProjectAutomata.TechTreeAgent unlocker)
		{
			global::ProjectAutomata.Recipe[] array = recipes;
			foreach (global::ProjectAutomata.Recipe recipe in array)
			{
				unlocker.UnlockRecipe(recipe);
			}
		}

		public override void OnGameDataLoaded()
		{
			base.OnGameDataLoaded();
			global::ProjectAutomata.Recipe[] array = recipes;
			foreach (global::ProjectAutomata.Recipe recipe in array)
			{
				recipe.tier = tier;
			}
		}
	}
}

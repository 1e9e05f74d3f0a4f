/*
 * Checks whether the recipe user lacks ingredients while it should be producing, with the
 * day-based grace period of BuildingRequirementDelayed.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Checks if the recipe has all ingredients available
    /// </summary>
    public class BuildingRequirementRecipeUserInput : BuildingRequirementDelayed
    {
        private RecipeUser _recipeUser;
        private ModuleOwner _moduleOwner;

        protected override void Awake()
        {
            base.Awake();

            _recipeUser = GetComponent<RecipeUser>();
            _moduleOwner = GetComponent<ModuleOwner>();
        }

        protected override bool IsRequirementMetDelayed()
        {
            // Each early return counts as met: no recipe, the building switched off by the user,
            // the listed state flags, or all ingredients in storage.
            if (!_recipeUser.currentRecipe) return true;
            if (!_recipeUser.building.IsStateFlagSet(BuildingStateFlags.UserEnabled)) return true;
            // IsWorking is among the flags that LogisticalBuildingWorkingCheck sets.
            if (_recipeUser.building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking)) return true;
            if (StorageHelper.ContainsAll(_recipeUser.storage, _recipeUser.currentRecipe.ingredients)) return true;

            // operators can work on the remaining modules if the gatherer has no ingredients
            if (_moduleOwner && AllModulesAreWorking()) return true;

            return false;
        }

        /// <summary>
        /// True when every module has progress above zero; also true when there are no modules.
        /// </summary>
        private bool AllModulesAreWorking()
        {
            foreach (var module in _moduleOwner.modules)
            {
                if (module.currentProgress <= 0f) return false;
            }

            return true;
        }
    }
}

/*
 * Keeps per-product daily production and consumption rates for a zone by adding or subtracting
 * recipe rates as recipe users and modules are built, demolished, change owner or switch recipe.
 * Registering a recipe user hooks its building's demolish and owner-change events and its
 * recipe-changed event, and those handlers undo its contribution. Recipe users with a module owner
 * contribute once per module, through OnBuiltInZone calls for the modules. Nothing here is saved;
 * RestoreAfterSavegameLoad rebuilds the totals from a zone's lists.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class RegionZoneProductionTracker : IProductionTracker
    {
        /// <summary>
        /// Units per game day, keyed by product; entries are created on first use and stay,
        /// possibly at zero, after their recipe is removed.
        /// </summary>
        private Dictionary<ProductDefinition, float> _dailyProduction = new Dictionary<ProductDefinition, float>();
        private Dictionary<ProductDefinition, float> _dailyConsumption = new Dictionary<ProductDefinition, float>();

        /// <summary>
        /// A building with a recipe user is registered as one; otherwise a module adds one more
        /// copy of its owner's recipe; any other building is ignored.
        /// </summary>
        public void OnBuiltInZone(Building building)
        {
            var recipeUser = building.recipeUser;

            if (!ReferenceEquals(recipeUser, null))
            {
                OnBuiltRecipeUserInZone(recipeUser);
            }
            else
            {
                var module = building.module;
                if (!ReferenceEquals(module, null))
                {
                    OnBuiltModuleInZone(module);
                }
            }
        }

        private void OnBuiltRecipeUserInZone(RecipeUser recipeUser)
        {
            // Without a module owner the building counts as a single copy of its recipe.
            if (!ReferenceEquals(recipeUser.currentRecipe, null) && ReferenceEquals(recipeUser.building.moduleOwner, null))
            {
                // If the module owner is available, AddRecipe is called by <see cref="OnBuiltModuleInZone"/>
                AddRecipe(recipeUser.currentRecipe);
            }

            recipeUser.building.onDemolish += OnRecipeUserDemolished;
            recipeUser.building.onOwnerChanged += OnRecipeUserOwnerChanged;
            recipeUser.onRecipeChanged.AddListener(OnRecipeUserRecipeChanged);
        }

        private void OnBuiltModuleInZone(Module module)
        {
            if (module.moduleOwner.building.recipeUser)
            {
                var currentRecipe = module.moduleOwner.building.recipeUser.currentRecipe;

                if (!ReferenceEquals(currentRecipe, null))
                {
                    AddRecipe(currentRecipe);
                }
            }
        }

        private void OnRecipeUserDemolished(Building building, IActor demolisher, IActor owner)
        {
            OnBuildingDemolishedOrChangedOwner(building);
        }

        private void OnRecipeUserOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            OnBuildingDemolishedOrChangedOwner((Building) obj);
        }

        private void OnBuildingDemolishedOrChangedOwner(Building building)
        {
            // Unregister event handlers.
            building.onDemolish -= OnRecipeUserDemolished;
            building.onOwnerChanged -= OnRecipeUserOwnerChanged;
            var recipeUser = building.recipeUser;
            recipeUser.onRecipeChanged.RemoveListener(OnRecipeUserRecipeChanged);
            var moduleOwner = building.moduleOwner;
            // Undoes as many copies as the owner has modules, matching one AddRecipe per module;
            // without an owner one copy was added. Example: an owner with 3 modules gained 3
            // copies through OnBuiltModuleInZone and loses 3 here.
            var moduleCount = !ReferenceEquals(moduleOwner, null) ? moduleOwner.moduleCount : 1;
            RemoveRecipe(recipeUser.currentRecipe, moduleCount);
        }

        private void OnRecipeUserRecipeChanged(RecipeUser recipeUser, Recipe oldRecipe, Recipe newRecipe)
        {
            var moduleOwner = recipeUser.building.moduleOwner;
            var moduleCount = !ReferenceEquals(moduleOwner, null) ? moduleOwner.moduleCount : 1;
            // Removing the old recipe and adding the new one at the same count keeps totals
            // consistent when a recipe user switches recipes.
            RemoveRecipe(oldRecipe, moduleCount);
            AddRecipe(newRecipe, moduleCount);
        }

        private void RemoveRecipe(Recipe recipe, int count = 1)
        {
            UpdateRecipe(recipe, count, RecipeUpdateType.RECIPE_REMOVED);
        }

        private void AddRecipe(Recipe recipe, int count = 1)
        {
            UpdateRecipe(recipe, count, RecipeUpdateType.RECIPE_ADDED);
        }

        /// <summary>
        /// Turns each ingredient and result into a per-day rate and adds or subtracts it. Example:
        /// adding, with count 3, a 2-day recipe that uses 4 of a product raises that product's
        /// consumption by 3*4/2 = 6 per day. A null recipe changes nothing.
        /// </summary>
        private void UpdateRecipe(Recipe recipe, int count, RecipeUpdateType updateType)
        {
            if (ReferenceEquals(recipe, null))
                return;

            foreach (var ingredient in recipe.ingredients)
            {
                var pd = ingredient.definition;
                if (!_dailyConsumption.TryGetValue(pd, out var currentAmount))
                    currentAmount = 0;

                var operation = updateType == RecipeUpdateType.RECIPE_ADDED ? 1 : -1;
                currentAmount += operation * count * ingredient.amount / recipe.gameDays;
                _dailyConsumption[pd] = currentAmount;
            }

            foreach (var product in recipe.result)
            {
                var pd = product.definition;
                if (!_dailyProduction.TryGetValue(pd, out var currentAmount))
                    currentAmount = 0;

                var operation = updateType == RecipeUpdateType.RECIPE_ADDED ? 1 : -1;
                currentAmount += operation * count * product.amount / recipe.gameDays;
                _dailyProduction[pd] = currentAmount;
            }
        }

        public float GetDailyProduction(ProductDefinition product)
        {
            if (!_dailyProduction.TryGetValue(product, out var value))
                return 0f;
            return value;
        }

        public float GetDailyConsumption(ProductDefinition product)
        {
            if (!_dailyConsumption.TryGetValue(product, out var value))
                return 0f;
            return value;
        }

        /// <summary>
        /// Positive when the zone makes more of the product than it uses.
        /// </summary>
        public float GetDailyNetProduction(ProductDefinition product)
        {
            return GetDailyProduction(product) - GetDailyConsumption(product);
        }

        public void RestoreAfterSavegameLoad(RegionZone zone)
        {
            RestoreRecipeUsers(zone.gatherers);
            RestoreRecipeUsers(zone.producers);
        }

        /// <summary>
        /// Replays the build notifications, first the recipe user and then each of its owner's
        /// modules, so a recipe user with modules again ends at one copy per module.
        /// </summary>
        private void RestoreRecipeUsers(ReadOnlyList<RecipeUser> recipeUsers)
        {
            foreach (var recipeUser in recipeUsers)
            {
                OnBuiltRecipeUserInZone(recipeUser);

                var moduleOwner = recipeUser.building.moduleOwner;
                if (!ReferenceEquals(moduleOwner, null))
                {
                    foreach (var module in moduleOwner.modules)
                    {
                        OnBuiltModuleInZone(module);
                    }
                }
            }
        }

        private enum RecipeUpdateType
        {
            RECIPE_ADDED,
            RECIPE_REMOVED,
        }
    }
}

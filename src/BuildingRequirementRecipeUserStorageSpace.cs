/*
 * Fails when the product storage lacks room for one batch of any product the current recipe
 * produces; with no recipe the requirement is met.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Checks if there is storage space left for the currently chosen recipe output.
    /// </summary>
	public class BuildingRequirementRecipeUserStorageSpace : BuildingRequirement
    {
        private RecipeUser _recipeUser;
        private IProductStorage _storage;
        private List<ProductDefinition> _products = new List<ProductDefinition>();

        protected override void Awake()
        {
            base.Awake();

            _recipeUser = GetComponent<RecipeUser>();
            _storage = GetComponent<IProductStorage>();
        }

        public override bool IsRequirementMet()
        {
            var recipe = _recipeUser.currentRecipe;
            if (!recipe) return true;

            foreach (var result in recipe.result)
            {
                // For example, a result of 2 units with free space 1 fails the check even if the
                // other results fit.
                if (_storage.FreeSpace(result.definition) < result.amount)
                    return false;
            }

            return true;
        }
    }
}

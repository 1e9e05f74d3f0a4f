using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which calculate values of <see cref="Recipe"/>s.
    /// </summary>
    public struct RecipeTimeFormulaArguments : IFormulaArgumentsProvider
    {
        public Recipe recipe;

        public RecipeTimeFormulaArguments(Recipe recipe)
        {
            this.recipe = recipe;
        }

        /// <summary>
        /// Only the recipe's tier is exposed, under the key tier.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["tier"] = recipe.tier;
        }
    }
}

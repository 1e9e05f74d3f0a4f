/*
 * Picks a product's category from the tier of its first recipe, using that tier as an index into
 * tierToCategory. It falls back to the product's current category when the product has no recipe
 * or the tier is past the end of the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Product Definition Data Category Override")]
    public class ProductDefinitionDataCategoryProvider : ScriptableObject, IDataCategoryProvider<ProductDefinition>
    {
        [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
        public List<DataCategory> tierToCategory;

        public DataCategory GetOverrideCategory(ProductDefinition obj)
        {
            var recipes = RecipeDatabase.instance.GetRecipes(obj);
            if (recipes.count == 0)
                return obj.category;

            // Take first recipe since could have many- and they should all have the same tier?
            var recipe = recipes[0];
            // With a three-entry list, tier 2 maps to the third entry and tier 3 falls back.
            if (recipe.tier >= tierToCategory.Count)
                return obj.category;

            return tierToCategory[recipe.tier];
        }
    }
}

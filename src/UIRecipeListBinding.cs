using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectAutomata
{
    /**
     * This is for the list of available recipes of a given Building
     * It keeps one entry per available recipe, telling whether it is unlocked
     * and whether it is the building's current recipe.
     */
    public class UIRecipeListBinding : MonoBehaviour
    {
        [System.Serializable]
        public class RecipeListEntry
        {
            public Recipe recipe;
            public bool isUnlocked;
            public bool isCurrentRecipe;
        }

        [Header("Config")]
        public GameObject setRecipePopup;

        [Header("Set by ui")]
        public Building building;

        [Header("UI bindings")]
        public RecipeListEntry[] recipes;
        public RecipeUIViewHelper recipeViewHelper;

        public Recipe currentBuildingRecipe;
        private Recipe selectedRecipe;

        /// <summary>
        /// Fills the entries once before the first frame so the view shows the building's recipe
        /// immediately.
        /// </summary>
        public void Start()
        {
            Update();
            SetCurrentRecipeToView();
        }

        public void Update()
        {
            // With no building, or a building lacking a RecipeUser, the list is left unchanged.
            RecipeUser user = building?.GetComponent<RecipeUser>();
            if (!user)
            {
                return;
            }

            currentBuildingRecipe = user.currentRecipe;

            // Entries are reused across frames and only reallocated when the recipe count changes.
            if (recipes == null || recipes.Length != user.availableRecipes.Length)
            {
                recipes = new RecipeListEntry[user.availableRecipes.Length];
                for(int i = 0; i < recipes.Length; i++)
                {
                    recipes[i] = new RecipeListEntry();
                }
            }

            // Copy the available recipes array into a mutable list.

            System.Collections.Generic.List<Recipe> availableRecipes = ListPool<Recipe>.Get();
            foreach(Recipe availableRecipe in user.availableRecipes) {
                availableRecipes.Add(availableRecipe);
            }

            // Sort the list: unlocked recipes first, then alphabetically.
            availableRecipes.Sort((recipe, otherRecipe) =>
            {
                // Unlock state is read during every comparison, so it reflects the tech tree on
                // this frame.
                bool recipeUnlocked = Player.localPlayer.techTree.IsRecipeUnlocked(recipe);
                bool otherRecipeUnlocked = Player.localPlayer.techTree.IsRecipeUnlocked(otherRecipe);
                if (recipeUnlocked && !otherRecipeUnlocked)
                {
                    return -1;
                }
                else if (!recipeUnlocked && otherRecipeUnlocked)
                {
                    return 1;
                }
                
                // Case-insensitive ordinal comparison, so "alloy" and "Alloy" tie and equal titles
                // keep no defined order.
                return string.Compare(recipe.Title, otherRecipe.Title, System.StringComparison.OrdinalIgnoreCase);
            });

            // Create a list entry based on the sorted list.
            for (int i=0; i < recipes.Length; i++) {
                Recipe r = availableRecipes[i];
                bool unlocked = Player.localPlayer.techTree.IsRecipeUnlocked(r);
                recipes[i].recipe = r;
                recipes[i].isUnlocked = unlocked;
                recipes[i].isCurrentRecipe = r == currentBuildingRecipe;
            }

            ListPool<Recipe>.Return(availableRecipes);

        }

        public void SetRecipe(Recipe recipe)
        {
            selectedRecipe = recipe;

            //Open a dialog if a recipe change might delete items
            if (building.storage.occupiedSlots > 0)
            {
                setRecipePopup.SetActive(true);
            }
            else
            {
                // Skip popup
                SetRecipeFromPopup();
            }
        }

        public void SetRecipeFromPopup()
        {
            // Applies the recipe remembered by SetRecipe, not one passed in.
            building.GetComponent<RecipeUser>().currentRecipe = selectedRecipe;
            setRecipePopup.SetActive(false);
            // currentBuildingRecipe is refreshed from the building first, so the view shows the new recipe.
            Update();
            SetCurrentRecipeToView();
        }

        public void SetCurrentRecipeToView()
        {
            recipeViewHelper.recipe = currentBuildingRecipe;
        }
    }
}

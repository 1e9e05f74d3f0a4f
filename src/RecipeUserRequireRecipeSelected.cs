namespace ProjectAutomata
{
    /// <summary>
    /// Checks if the user of a recipe has a recipe selected.
    /// </summary>
    public class RecipeUserRequireRecipeSelected : BuildingRequirement
    {
        private RecipeUser _recipeUser;

        protected override void Awake()
        {
            base.Awake();

            _recipeUser = GetComponent<RecipeUser>();
        }

        public override bool IsRequirementMet()
        {
            // Uses Unity's implicit bool conversion of the recipe object, so a destroyed recipe
            // also counts as none selected.
            return _recipeUser.currentRecipe;
        }
    }
}

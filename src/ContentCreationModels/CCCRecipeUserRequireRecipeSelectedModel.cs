/*
 * Binds RecipeUserRequireRecipeSelected using only the inherited deactivation flag and
 * notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(RecipeUserRequireRecipeSelected))]
    public class CCCRecipeUserRequireRecipeSelectedModel : CCCBuildingRequirementModelBase<RecipeUserRequireRecipeSelected>
    {
    }
}

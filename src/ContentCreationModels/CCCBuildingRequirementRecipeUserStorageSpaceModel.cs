/*
 * Binds BuildingRequirementRecipeUserStorageSpace to content data using only the inherited
 * deactivation flag and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingRequirementRecipeUserStorageSpace))]
    public class CCCBuildingRequirementRecipeUserStorageSpaceModel : CCCBuildingRequirementModelBase<BuildingRequirementRecipeUserStorageSpace>
    {
    }
}

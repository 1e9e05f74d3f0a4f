/*
 * Binds BuildingRequirementStorageSpace to content data using only the inherited deactivation flag
 * and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingRequirementStorageSpace))]
    public class CCCBuildingRequirementStorageSpaceModel : CCCBuildingRequirementModelBase<BuildingRequirementStorageSpace>
    {
    }
}

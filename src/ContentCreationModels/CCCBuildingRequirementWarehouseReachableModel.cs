/*
 * Binds BuildingRequirementWarehouseReachable to content data using only the inherited
 * deactivation flag and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingRequirementWarehouseReachable))]
    public class CCCBuildingRequirementWarehouseReachableModel : CCCBuildingRequirementModelBase<BuildingRequirementWarehouseReachable>
    {
    }
}

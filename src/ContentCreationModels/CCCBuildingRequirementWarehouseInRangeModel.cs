/*
 * Binds BuildingRequirementWarehouseInRange to content data using only the inherited deactivation
 * flag and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingRequirementWarehouseInRange))]
    public class CCCBuildingRequirementWarehouseInRangeModel : CCCBuildingRequirementModelBase<BuildingRequirementWarehouseInRange>
    {
    }
}

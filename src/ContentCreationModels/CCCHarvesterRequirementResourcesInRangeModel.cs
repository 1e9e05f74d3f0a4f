/*
 * Binds HarvesterRequirementResourcesInRange to content data using only the inherited deactivation
 * flag and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(HarvesterRequirementResourcesInRange))]
    public class CCCHarvesterRequirementResourcesInRangeModel : CCCBuildingRequirementModelBase<HarvesterRequirementResourcesInRange>
    {
    }
}

/*
 * Binds HarvesterRequirementRoadConnection to content data using only the inherited deactivation
 * flag and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(HarvesterRequirementRoadConnection))]
    public class CCCHarvesterRequirementRoadConnectionModel : CCCBuildingRequirementModelBase<HarvesterRequirementRoadConnection>
    {
    }
}

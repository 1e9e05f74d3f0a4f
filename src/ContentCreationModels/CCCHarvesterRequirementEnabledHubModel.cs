/*
 * Binds HarvesterRequirementEnabledHub to content data using only the inherited deactivation flag
 * and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    
    [ContentCreationComponentModel(componentType = typeof(HarvesterRequirementEnabledHub))]
    public class CCCHarvesterRequirementEnabledHubModel : CCCBuildingRequirementModelBase<HarvesterRequirementEnabledHub>
    {
    }
}

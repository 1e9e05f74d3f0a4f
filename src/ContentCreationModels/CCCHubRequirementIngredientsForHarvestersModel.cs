/*
 * Binds HubRequirementIngredientsForHarvesters to content data using only the inherited
 * deactivation flag and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(HubRequirementIngredientsForHarvesters))]
    public class CCCHubRequirementIngredientsForHarvestersModel : CCCBuildingRequirementModelBase<HubRequirementIngredientsForHarvesters>
    {
    }
}

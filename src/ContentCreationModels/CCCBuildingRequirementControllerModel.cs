/*
 * Configures a BuildingRequirementController with a randomized check interval and an alert icon.
 * The icon is looked up in game data by name, and the default name is "AlertIcon".
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingRequirementController))]
    public class CCCBuildingRequirementControllerModel : ContentCreationComponentModel<BuildingRequirementController>
    {
        public RangedFloat checkInterval;
        public float       warmUpTime      = 1;
        public string      alertIconPrefab = "AlertIcon";

        protected override void _LoadData(BuildingRequirementController component)
        {
            // The RangedFloat's min and max become the bounds of a RandomAwait, so each check
            // waits a random time inside that range.
            component.checkInterval    = new RandomAwait { intervalMin = checkInterval.minValue, intervalMax = checkInterval.maxValue };
            component.alertIconPrefab = ContentCreationUtil.ResolveGameDataAsset<BuildingRequirementAlertIcon>(alertIconPrefab);
        }
    }
}

/*
 * Configures a JITVehicleFleet with its vehicle prefab, resolved by name from game data, along
 * with amount limits and an infinite-amount flag.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(JITVehicleFleet))]
    public class CCCJITVehicleFleetModel : ContentCreationComponentModel<JITVehicleFleet>
    {
        public bool infiniteAmount;
        public string vehiclePrefab;
        public int initialVehicleAmount;
        public int maximumVehicleAmount;

        protected override void _LoadData(JITVehicleFleet component)
        {
            component.infiniteAmount = infiniteAmount;
            component.vehiclePrefab  = ContentCreationUtil.ResolveGameDataAsset<Vehicle>(vehiclePrefab);
            // The data field initialVehicleAmount feeds the component field initialAmount. The
            // names differ between data and component.
            component.initialAmount = initialVehicleAmount;
            component.maximumVehicleAmount = maximumVehicleAmount;
        }
    }
}

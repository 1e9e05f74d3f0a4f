/*
 * Configures a LandTransportJobVehicleDispatcher with a number and a fleet picked by index among
 * the GameObject's JITVehicleFleet components.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(LandTransportJobVehicleDispatcher))]
    public class CCCLogisticsVehicleDispatcherModel : ContentCreationComponentModel<LandTransportJobVehicleDispatcher>
    {
        public int fleet;
        public float dispatchInterval = 2f;

        protected override void _LoadData(LandTransportJobVehicleDispatcher component)
        {
            // The data field dispatchInterval is stored in maxDispatchedVehiclesDaily. Its default
            // is 2.
            component.maxDispatchedVehiclesDaily  = dispatchInterval;
            // The array is indexed directly, so an index outside the component count throws.
            component.fleet = component.GetComponents<JITVehicleFleet>()[fleet];
        }
    }
}

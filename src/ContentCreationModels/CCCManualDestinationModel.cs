/*
 * Configures a ManualDestinationManager with a network name and slot count, on top of the shared
 * transport-manager fields.
 */
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ManualDestinationManager))]
    public class CCCManualDestinationModel : CCCTransportManagerUserModel<ManualDestinationManager>
    {
        public string networkName;
        public int slotCount;

        protected override void _LoadData(ManualDestinationManager component)
        {
            base._LoadData(component);
            component.networkName = this.networkName;
            // The slot count is written to the component's _slotCount field.
            component._slotCount  = this.slotCount;
        }
    }
}

/*
 * Configures a LogisticNetworkUser. After the shared transport-manager setup, it picks a payment
 * handler and two fleets by index among the GameObject's components, then resolves an SVG graph
 * icon by name.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(LogisticNetworkUser))]
    public class CCCLogisticNetworUserModel : CCCTransportManagerUserModel<LogisticNetworkUser>
    {
        public int logisticPaymentHandler;
        public int logisticFleet;
        public int endpointFleet;
        public string graphIcon;
        protected override void _LoadData(LogisticNetworkUser component)
        {
            // Sets the error types and the base paymentHandler before the logistic-specific
            // fields.
            base._LoadData(component);
            // GetComponentByIndex returns null when the index is out of range, so a bad index
            // leaves the handler unset rather than failing.
            component.logisticPaymentHandler = GetComponentByIndex<TransportRequestPaymentHandlerBehaviour>(component, logisticPaymentHandler);
            // Both fleets index the same array of JITVehicleFleet components, in component order.
            // An out-of-range index here throws IndexOutOfRangeException.
            component.logisticFleet          = component.GetComponents<JITVehicleFleet>()[logisticFleet];
            component.endpointFleet          = component.GetComponents<JITVehicleFleet>()[endpointFleet];
            component.graphIcon              = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(graphIcon);
        }
    }
}

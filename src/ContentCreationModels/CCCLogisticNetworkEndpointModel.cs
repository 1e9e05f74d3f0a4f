/*
 * Binds LogisticNetworkEndpoint using only the inherited error types and payment handler.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(LogisticNetworkEndpoint))]
    public class CCCLogisticNetworkEndpointModel : CCCTransportManagerUserModel<LogisticNetworkEndpoint>
    {
    }
}

/*
 * Shared base for transport-manager users. It resolves pathing and reservation error types by name
 * and picks a payment handler by index among the GameObject's components.
 */
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    public class CCCTransportManagerUserModel<T> : ContentCreationComponentModel<T>
        where T : TransportManagerUser
    {
        public string pathingError;
        public string reservationError;
        public int paymentHandler;
        protected override void _LoadData(T component)
        {
            component.pathingError       = ContentCreationUtil.ResolveGameDataAsset<TransportErrorType>(pathingError);
            component.reservationError   = ContentCreationUtil.ResolveGameDataAsset<TransportErrorType>(reservationError);
            // GetComponentByIndex returns null for a negative or too-large index, so the handler
            // can end up unset.
            component.paymentHandler = GetComponentByIndex<TransportRequestPaymentHandlerBehaviour>(component, paymentHandler);
        }
    }
}

/*
 * Transport user that schedules nothing itself and acts only when Deliver is called, queuing a
 * road delivery from its own logistics to the destination, checked by the common validator.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class OnDemandDelivery : TransportManagerUser, ITransportRequestValidatorBehaviour
    {
        protected override void MakeTransportRequests() { }


        public void Deliver(ProductDefinition product, int amount, BuildingLogistics destination)
        {
            transport.EnqueueRequest(TransportRequestType.DELIVER_TO, logistics, destination, ConnectivityNetworks.Road, product, amount, this, null);
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            return ValidateRequestCommon(request);
        }
    }
}

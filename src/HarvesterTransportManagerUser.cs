/*
 * Lets a harvester deliver what it has stored of its hub's current recipe results to the hub, with
 * one request for each product it holds. Validation defers to the shared base check.
 */
namespace ProjectAutomata
{
    public class HarvesterTransportManagerUser : TransportManagerUser, ITransportRequestValidatorBehaviour
    {
        private LazyComponentRef<Harvester> _harvester = new LazyComponentRef<Harvester>();

        private Harvester harvester => _harvester.Get(this);
        /// <summary>
        /// This is null when the harvester has no hub or the hub has no current recipe, and
        /// CanMakeTransportRequests uses that to block requests.
        /// </summary>
        private Recipe recipe => harvester.hub?.currentRecipe;

        protected override bool CanMakeTransportRequests()
        {
            return base.CanMakeTransportRequests() && (recipe != null);
        }

        protected override void MakeTransportRequests()
        {
            foreach (var product in recipe.result)
            {
                int amount = building.storage.Count(product.definition);
                // Products with nothing stored are skipped, so no zero-amount request is queued.
                if (amount <= 0)
                {
                    continue;
                }

                transport.EnqueueRequest(TransportRequestType.DELIVER_TO, building.logistics, harvester.hub.logistics, defaultFleet.vehiclePrefab.networkManager,
                    product.definition, amount, this, paymentHandler);
            }
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            return ValidateRequestCommon(request);
        }

    }
}

/*
 * Event telling receivers that a region purchase offer was created, accepted or rejected. The
 * static helpers build the event with the matching state and dispatch it through the
 * EventDispatcher.
 */
namespace ProjectAutomata
{
    public struct RegionPurchaseOfferEvent
    {
        public RegionPurchaseOffer offer;
        public RegionPurchaseOfferState state;

        public RegionPurchaseOfferEvent(RegionPurchaseOffer offer, RegionPurchaseOfferState state)
        {
            this.offer = offer;
            this.state = state;
        }

        public static void New(RegionPurchaseOffer offer) => ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new RegionPurchaseOfferEvent(offer, RegionPurchaseOfferState.NEW));
        public static void Accepted(RegionPurchaseOffer offer) => ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new RegionPurchaseOfferEvent(offer, RegionPurchaseOfferState.ACCEPTED));
        public static void Rejected(RegionPurchaseOffer offer) => ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new RegionPurchaseOfferEvent(offer, RegionPurchaseOfferState.REJECTED));
    }
}

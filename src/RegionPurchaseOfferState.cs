/*
 * State of a region purchase offer: new, accepted or rejected.
 */
namespace ProjectAutomata
{
	public enum RegionPurchaseOfferState
	{
		NEW,
		ACCEPTED,
		REJECTED
	}
}

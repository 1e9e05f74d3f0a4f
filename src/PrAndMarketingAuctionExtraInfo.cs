/*
 * Base for assets that compute an auction's starting bid from the settlement and the event
 * definition being auctioned.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class PrAndMarketingAuctionExtraInfo : ScriptableObject
	{
		public abstract float GetStartingBid(SettlementBase settlement, PrAndMarketingEventDefinition e);
	}
}

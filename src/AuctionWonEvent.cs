/*
 * Event payload pairing the winning actor with the auction it won.
 */
namespace ProjectAutomata
{
	public struct AuctionWonEvent
	{
		public IActor actor;
		public Auction auction;
	}
}

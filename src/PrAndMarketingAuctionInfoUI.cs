/*
 * Auction info panel that keeps the auctioning settlement and the reward event, so it can show
 * that event's description formatted for the settlement.
 */
namespace ProjectAutomata
{
	public class PrAndMarketingAuctionInfoUI : AuctionInfoUI
	{
		private SettlementBase _settlement;
		private PrAndMarketingEvent _rewardEvent;

		public string eventDescrition => this._rewardEvent.GetFormattedDescription(this._settlement);

		/// <summary>
		/// Both casts throw unless the auctioneer is a settlement and the reward is a PR and
		/// marketing reward.
		/// </summary>
		public override void Initialize(Auction auction)
		{
			this._settlement = (SettlementBase)auction.auctioner;
			PrAndMarketingAuctionReward prAndMarketingAuctionReward = (PrAndMarketingAuctionReward)auction.reward;
			this._rewardEvent = prAndMarketingAuctionReward.rewardEvent;
		}
	}
}

/*
 * Auction reward that, when claimed, activates the stored event on the stored settlement's event
 * source against the winning actor. Both fields are written to the save.
 */
using System;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class PrAndMarketingAuctionReward : IAuctionReward
	{
		[SavegameSerialized]
		private SettlementBase _settlement;
		[SavegameSerialized]
		private PrAndMarketingEvent _rewardEvent;

		public PrAndMarketingEvent rewardEvent => this._rewardEvent;

		public PrAndMarketingAuctionReward()
		{
		}

		public PrAndMarketingAuctionReward(SettlementBase settlement, PrAndMarketingEvent rewardEvent)
		{
			this._settlement = settlement;
			this._rewardEvent = rewardEvent;
		}

		public void ClaimReward(IActor actor)
		{
			// Throws InvalidOperationException when the settlement has no event source.
			// ActivateEvent also throws if the source already has an active event.
			PrAndMarketingEventSource component = this._settlement.GetComponent<PrAndMarketingEventSource>();
			if (component == null)
			{
				throw new InvalidOperationException();
			}
			component.ActivateEvent(this._rewardEvent, actor);
		}

		public void ResetReward()
		{
		}

		public void Serialize()
		{
		}

		public void Deserialize()
		{
		}

		public Building GetContext()
		{
			return null;
		}
	}
}

/*
 * Auction asset that names the event definition won as reward and a settlement filter, hides the
 * auctioneer, and hands starting-bid override and validity checks to that event definition.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Auction")]
	public class PrAndMarketingAuctionDefinition : AuctionDefinition
	{
		public PrAndMarketingEventFilter filter;
		[GameDataObjectProperty(typeof(PrAndMarketingEventDefinition))]
		public PrAndMarketingEventDefinition rewardEvent;

		public override bool showAuctioneer => false;

		public bool TryGetStartingBidOverride(SettlementBase settlement, out float startingBid)
		{
			return this.rewardEvent.TryGetStartingBidOverride(settlement, out startingBid);
		}

		public bool Validate()
		{
			return this.rewardEvent.Validate();
		}

		[ContextMenu("Force")]
		public void Force()
		{
			ManagerBehaviour<PrAndMarketingManager>.instance.StartAuction(this);
		}

		/// <summary>
		/// Enables the "Force" context-menu entry only in play mode, where it asks the manager to
		/// enqueue an auction built from this asset.
		/// </summary>
		[ContextMenu("Force", true)]
		private bool ForceValidate()
		{
			return Application.isPlaying;
		}
	}
}

/*
 * Info view for asset-reward auctions that shows the name of the reward's first region.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class PermitAuctionInfoUI : AuctionInfoUI
    {
        private Auction _auction;
        private AssetsAuctionReward _permitReward;

        public string regionName => _permitReward.regions[0].regionName;


        public override void Initialize(Auction auction)
        {
            _auction = auction;
            _permitReward = auction.reward as AssetsAuctionReward;
        }
    }
}

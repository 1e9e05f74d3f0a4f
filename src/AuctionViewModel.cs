/*
 * Presents one auction to the UI: title, formatted start bid, auctioneer name and remaining days,
 * plus a bidder list that is rebuilt on every placed bid.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class AuctionViewModel
    {
        private Auction _auction;
        private Bid _startBid;
        public List<BidderViewModel> bidders = new List<BidderViewModel>();

        public AuctionViewModel(Auction auction)
        {
            _auction = auction;
            // The start amount is wrapped in a Bid so FormatBid renders it like real bids.
            _startBid = _auction.bidController.CreateBid(Player.localPlayer, _auction.startBid);
            auction.onBidPlaced += OnBidPlaced;
            UpdateBids();
        }

        public string title => _auction.title;
        public string startBid => _auction.FormatBid(_startBid);
        public bool showAuctioneer => _auction.showAuctioneer;

        public string auctioner => !string.IsNullOrEmpty(_auction.auctioner.actorName)
            ? _auction.auctioner.actorName
            : "Unknown";

        public int remainingDays => _auction.remainingDays;

        public void OnBidPlaced(Bid obj) => UpdateBids();
        

        /// <summary>
        /// Lists each AI player other than the local player, whether or not it has bid; bid holds
        /// whatever GetBid returns for that actor, and BidderViewModel treats null as no bid.
        /// </summary>
        private void UpdateBids()
        {
            bidders.Clear();
            foreach (IActor actor in ManagerBehaviour<ActorManager>.instance.actors)
            {
                if (actor.Equals(Player.localPlayer) || !(actor is AiPlayer))
                {
                    continue;
                }

                BidderViewModel item = new BidderViewModel(_auction, actor);
                item.bid = _auction.GetBid(actor);
                bidders.Add(item);
            }
        }
    }
}

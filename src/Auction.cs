/*
 * Holds the state of one auction: the reward on sale, its length in days, and its bids kept sorted
 * by the bid controller so the leader sits first. Bids enter through MakeBid or PlaceBid. These
 * ask the controller to verify the bid, replace any earlier bid from the same bidder, re-sort, and
 * then raise the threshold and bid-placed notifications. remainingDays counts from a start date.
 * StartAuction sets that date, and each successful actor bid moves it to today, restarting the
 * countdown. The savegame hooks serialize and deserialize the reward alongside the auction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{

    [SavegameSpecialSerialized]
    public class Auction
    {
        [SavegameSerialized]
        private List<Bid> _bids = new List<Bid>();

        [SavegameSerialized]
        private int _duration;

        [SavegameSerialized]
        private float _startBid;

        [SavegameSerialized(isGameDataEntity = true)]
        private BidController _bidder;

        [SavegameSerialized]
        private IAuctionReward _reward;

        [SavegameSerialized]
        private GameDate _startDate;

        [SavegameSerialized]
        private IActor _auctioner;

        [SavegameSerialized(isGameDataEntity = true)]
        private AuctionDefinition _definition;

        [SavegameSerialized]
        private string _description;

        public Action onThresholdReached;
        public Auction() {}

        public Auction(AuctionDefinition definition, int duration, float startBid, BidController bidder, IAuctionReward reward, IActor auctioner)
        {
            _definition = definition;
            _duration = duration;
            _startBid = startBid;
            _bidder = bidder;
            _reward = reward;
            _auctioner = auctioner;
        }

        public string description => _description;

        public string title => _definition.title;

        public int duration => _duration;

        public float startBid => _startBid;

        public BidController bidController => _bidder;

        public IAuctionReward reward => _reward;

        public int remainingDays
        {
            get
            {
                // Elapsed days are clamped at zero so a future start date adds no time, and the
                // result is clamped too: duration 10 with 12 days elapsed gives 0, not -2.
                return Mathf.Max(0, duration - Mathf.Max(0, (ManagerBehaviour<TimeManager>.instance.today - _startDate).CountDays()));
            }
        }

        public bool isOver => remainingDays <= 0;

        public Bid highestBid => _bids.Count > 0 ? _bids[0] : null;

        public bool showAuctioneer => _definition.showAuctioneer;

        public IActor auctioner => _auctioner;

        public ReadOnlyList<Bid> bids => new ReadOnlyList<Bid>(_bids);

        public event Action<Bid> onBidPlaced;

        /// <summary>
        /// Before any bid the opening price is startBid; afterwards the controller derives the next
        /// price from the leader's amount.
        /// </summary>
        public float nextBid => _bids.Count > 0 ? _bidder.NextBid(highestBid.amount) : startBid;

        public AuctionDefinition definition => _definition;

        public void SetDescription(string description)
        {
            _description = description;
        }

        public void StartAuction(GameDate startDate)
        {
            Debug.Log("Starting auction!");
            _startDate = startDate;
        }

        /// <summary>
        /// Builds the bid at the current nextBid price; only on acceptance does the start date move
        /// to today, giving the full duration again.
        /// </summary>
        public bool MakeBid(IActor actor, out Bid bid)
        {
            Bid newBid = bidController.CreateBid(actor, nextBid);

            if (PlaceBid(newBid))
            {
                bid = newBid;
                _startDate = ManagerBehaviour<TimeManager>.instance.today;
                return true;
            }

            bid = null;
            return false;
        }

        /// <summary>
        /// Places a caller-built bid and leaves the start date untouched, unlike the actor
        /// overload.
        /// </summary>
        public bool MakeBid(Bid bid)
        {
            return PlaceBid(bid);
        }

        private bool PlaceBid(Bid bid)
        {
            // A bidder already present has its entry replaced instead of gaining a second one.
            int index = _bids.FindIndex(b => b.bidder == bid.bidder);
            if (bidController.Verify(bid, reward))
            {
                if(index >= 0)
                {
                    _bids[index] = bid;
                }
                else
                {
                    _bids.Add(bid);
                }

                // The controller is the comparer, so its ordering decides which bid becomes the
                // leader.
                _bids.Sort(bidController);

                // Checked against the leader after sorting, not the bid just placed, and fires
                // only when the leading amount is approximately equal to the threshold.
                if (_bidder.useThreshold && Mathf.Approximately(_bidder.threshold, highestBid.amount))
                {
                    onThresholdReached?.Invoke();
                }

                onBidPlaced?.Invoke(bid);
                return true;
            }

            return false;
        }

        public Bid GetBid(IActor actor)
        {
            return bids.FirstOrDefault(b => b.bidder == actor);
        }

        public string FormatBid(Bid bid)
        {
            return _bidder.FormatBid(bid, _reward);
        }

        public void OnSavegameDeserialize()
        {
            _reward.Deserialize();
        }

        public void OnSavegameSerialize()
        {
            _reward.Serialize();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", definition.title, _reward.ToString());
        }
    }
}

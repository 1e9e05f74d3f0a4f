/*
 * Base asset that defines an auction's bidding rules. Subclasses decide whether a bid can be paid,
 * how the winning bid is paid and how it is shown. This base creates bids, orders them, and
 * computes the next bid step, capped by an optional threshold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    [SavegameGameDataObject]
    public abstract class BidController : ScriptableObject, IComparer<Bid>
    {
        public enum BidType
        {
            ASCENDING = 0,
            DESCENDING,
        }

        public float bidAmount;
        public bool useThreshold;
        public float threshold;
        public BidType bidType;

        public abstract bool Verify(Bid bid, IAuctionReward reward);
        public abstract void Pay(Bid bid, IAuctionReward reward, IActor auctioner);
        public abstract string FormatBid(Bid bid, IAuctionReward reward);

        public virtual Bid CreateBid(IActor bidder, float amount)
        {
            return new Bid(bidder, amount);
        }

        public virtual int Compare(Bid x, Bid y)
        {
            // For ascending bids, the higher amount sorts first: with x=100 and y=150,
            // 150.CompareTo(100) is 1, so x goes after y. For descending bids, the lower amount
            // sorts first.
            return bidType == BidType.DESCENDING ? x.amount.CompareTo(y.amount) : y.amount.CompareTo(x.amount);
        }

        public float NextBid(float lastBid)
        {
            // Ascending example: last bid 980, step 50, threshold 1000 gives 1030, capped to 1000.
            // Descending example: last bid 20, step 10, threshold 15 gives 10, raised to 15.
            float nextBid = lastBid + (bidType == BidType.ASCENDING ? bidAmount : -bidAmount);
            if (useThreshold)
            {
                return bidType == BidType.ASCENDING ? Mathf.Min(nextBid, threshold) : Mathf.Max(nextBid, threshold);
            }
            return nextBid;
        }
    }
}

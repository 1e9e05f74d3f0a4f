/*
 * Auction participation contract that exposes the current auction and last bid, with calls to
 * start or end an auction and to check or make bids.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public interface IAuctionsAgent
    {
        Auction currentAuction { get; }
        float lastBidAmount { get; }
        Bid lastBid { get; }
        bool hasBid { get; }
        void StartAuction(Auction auction);
        void EndAuction();
        void MakeBid();
        bool CanBid();
    }
}

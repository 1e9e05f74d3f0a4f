/*
 * Holds one bidder's row in an auction display: the actor, its colour captured at construction,
 * its current bid, and text and flags read from the auction on each access.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class BidderViewModel
    {
        private Auction _auction;

        public BidderViewModel(Auction auction, IActor actor)
        {
            _auction = auction;
            this.actor = actor;
            this.actorColor = actor.color;
        }

        public Bid bid { get; set; }

        public int id
        {
            get { return this.actor.id; }
        }

        public IActor actor { get; }

        public string actorName
        {
            get
            {
                // Unnamed actors fall back to their id, for example "AI Player 3".
                return string.IsNullOrEmpty(this.actor.actorName) 
                    ? $"AI Player {id}"
                    : this.actor.actorName;
            }
        }

        public string amountString
        {
            // With no bid, amountString is empty and hasBid is false.
            get { return this.bid == null ? string.Empty : this._auction.FormatBid(this.bid); }
        }

        public bool hasBid
        {
            get { return this.bid != null; }
        }

        public Color actorColor { get; private set; }

        public bool isHighesBid
        {
            get { return this.actor.Equals(this._auction.highestBid?.bidder); }
        }
    }
}

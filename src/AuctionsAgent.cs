/*
 * Tracks one actor's part in the running auction. It follows the auctions manager's start and end
 * events, remembers the auction and this actor's latest accepted bid, and forwards bid attempts to
 * the auction. CanBid runs the same create-and-verify step the auction uses, without placing
 * anything.
 */
namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AuctionsAgent : ActorComponent, IAuctionsAgent
    {
        /// <summary>
        /// Only _lastBid carries the savegame attribute; the auction itself is set again through
        /// StartAuction.
        /// </summary>
        protected Auction _currentAuction;
        [SavegameSerialized]
        protected Bid _lastBid;

        public Auction currentAuction => _currentAuction;
        public float lastBidAmount => _lastBid?.amount ?? 0.0f;

        public Bid lastBid => _lastBid;

        public bool hasBid => _lastBid != null;

        void Start()
        {
            ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded += AuctionEnded;
            ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted += StartAuction;
        }

        public virtual void EndAuction()
        {
            _currentAuction = null;
            _lastBid = null;
        }

        public virtual bool CanBid()
        {
            if (_currentAuction == null)
                return false;

            Bid bid = _currentAuction.bidController.CreateBid(actor, _currentAuction.nextBid);
            return _currentAuction.bidController.Verify(bid, _currentAuction.reward);
        }

        public virtual void MakeBid()
        {
            if (_currentAuction == null)
                return;

            // _lastBid changes only when the auction accepts the bid, so a rejected attempt keeps
            // the earlier one.
            if (_currentAuction.MakeBid(actor, out Bid bid))
                _lastBid = bid;
        }

        public virtual void StartAuction(Auction auction)
        {
            _currentAuction = auction;
            _lastBid = null;

            // Joining an auction already under way recovers this actor's existing bid, so hasBid
            // and lastBidAmount reflect it.
            foreach (Bid bid in _currentAuction.bids)
            {
                if (bid.bidder == actor)
                {
                    _lastBid = bid;
                    break;
                }
            }
        }

        void OnDestroy()
        {
            // The manager may already be gone at teardown, so handlers are removed only while it
            // exists.
            if (ManagerBehaviour<AuctionsManager>.instance != null)
            {
                ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded -= AuctionEnded;
                ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted -= StartAuction;
            }
        }

        void AuctionEnded(Auction auction)
        {
            EndAuction();
        }
    }
}

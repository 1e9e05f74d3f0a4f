/*
 * Lets an AI rival bid automatically. When an auction starts and after each bid, a hesitation
 * delay is drawn from the personality's evaluator. Update counts that delay down while the rival
 * is not the highest bidder. When the delay runs out, the evaluator decides once whether to bid.
 * The timer and money threshold are saved with the component.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AutoBiddingAuctionsAgent : AuctionsAgent
    {
        public AiPlayer aiPlayer => actor as AiPlayer;
        AiAuctionsEvaluator evaluator => aiPlayer.personality.auctions;

        public float currentAuctionMoneyThreshold => _moneyThreshold;
        [SavegameSerialized] float _moneyThreshold;

        [SavegameSerialized] float _hesitationTimer;

        bool auctionOngoing => _currentAuction != null;
        /// <summary>
        /// A null highest bid gives a null bidder, so an auction with no bids counts as not
        /// leading.
        /// </summary>
        bool isHighestBidder => _currentAuction.highestBid?.bidder == aiPlayer;

        public override void StartAuction(Auction auction)
        {
            base.StartAuction(auction);

            auction.onBidPlaced += OnBidPlaced;

            // The balance to keep after a bid: a random fraction of the local player's balance, drawn once per auction.
            _moneyThreshold = (float)ManagerBehaviour<MoneyManager>.instance.GetBalance(Player.localPlayer.money) * evaluator.localPlayerBalanceRange.RandomInRange();

            UpdateHesitation();
        }

        public override void EndAuction()
        {
            _currentAuction.onBidPlaced -= OnBidPlaced;
            base.EndAuction();
        }

        void OnBidPlaced(Bid bid)
        {
            UpdateHesitation();
        }

        void UpdateHesitation()
        {
            _hesitationTimer = evaluator.GetHesitationTime();
        }

        protected virtual bool EvaluateAuction(Auction auction, Bid lastBid)
        {
            return evaluator.ShouldBid(auction, lastBid, aiPlayer);
        }

        void Update()
        {
            // No countdown runs while the rival leads, so the delay stays where it was until
            // another bid redraws it.
            if (!auctionOngoing || isHighestBidder)
                return;

            _hesitationTimer -= Time.deltaTime;
            if (_hesitationTimer < 0f)
            {
                if (EvaluateAuction(_currentAuction, _lastBid))
                    MakeBid();

                // After one decision the timer is set to infinity, so nothing more happens until
                // OnBidPlaced or a new auction draws a fresh delay.
                _hesitationTimer = float.PositiveInfinity;
            }
        }

        void OnDestroy()
        {
            // If the component is destroyed mid-auction, the handler is removed so the auction
            // does not call into a destroyed agent.
            if (_currentAuction != null)
                _currentAuction.onBidPlaced -= OnBidPlaced;
        }
    }
}

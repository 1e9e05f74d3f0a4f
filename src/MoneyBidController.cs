/*
 * Bid controller for cash bids. Verify checks that the bidder can pay without going negative. Pay
 * sends the money from the bidder to the auctioner under the configured bill category. Both use
 * CalculateAmount, so a subclass that overrides it changes both together. FormatBid still shows
 * the raw bid amount.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    [SavegameGameDataObject]
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/MoneyBidController")]
    public class MoneyBidController: BidController
    {
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory billCategory;

        public override void Pay(Bid bid, IAuctionReward reward, IActor auctioner)
        {
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(bid.bidder.money, auctioner.money, CalculateAmount(reward, bid), billCategory);
        }

        public override bool Verify(Bid bid, IAuctionReward reward)
        {
            return bid.bidder.money.CanPayWithoutGoingNegative(CalculateAmount(reward, bid));
        }

        public virtual float CalculateAmount(IAuctionReward reward, Bid bid)
        {
            return bid.amount;
        }

        public override string FormatBid(Bid bid, IAuctionReward reward)
        {
            return Currency.ToString(bid.amount);
        }
    }
}

/*
 * Bid controller for contract auctions, where the bid amount is a percentage of the contract's
 * market value. Winning sets a delivery contract's reward from that percentage. Every bid passes
 * Verify.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/ContractBidController")]
    public class ContractBidController: BidController
    {
        public override void Pay(Bid bid, IAuctionReward reward, IActor auctioner)
        {
            if (reward is ContractAuctionReward conReward && conReward.contract is DeliveryContract con)
            {
                float unitPrice = ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(con.product);
                ulong rewardPrice = (ulong)(unitPrice * bid.amount * con.amount);
                // For example, a final price of 20, a bid of 80 and an amount of 50 give 20 × 80 ×
                // 0.01 × 50 = 800. Contracts that are not delivery contracts are left unchanged.
                con.reward = new ContractResult(CalculateReward(con, bid), 1);
            }
        }

        public override bool Verify(Bid bid, IAuctionReward reward)
        {
            return true;
        }

        public override string FormatBid(Bid bid, IAuctionReward reward)
        {
            var contract = (reward as ContractAuctionReward)?.contract;
            // Shows the percentage with its currency value; a missing contract formats the value
            // as 0.
            return string.Format("{0}% ({1})", bid.amount, Currency.ToString(CalculateReward(contract, bid)));
        }

        private ulong CalculateReward(Contract contract, Bid bid)
        {
            // The ulong cast drops any fraction of the computed reward.
            return (ulong)(contract == null ? 0 : ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(contract.product) * bid.amount * 0.01f * contract.amount);
        }
    }
}

/*
 * Wraps whatever contract was last assigned into a new ContractAuctionReward. The property is
 * never reset, so it is set before each generation.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/Contract Reward Generator")]
    public class ContractRewardGenerator: AuctionRewardGenerator
    {
        public Contract contract
        {
            get; set;
        }

        public override IAuctionReward GenerateReward()
        {
            return new ContractAuctionReward(contract);
        }
    }
}

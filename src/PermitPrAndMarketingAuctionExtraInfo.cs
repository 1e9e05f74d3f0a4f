/*
 * Sets a permit auction's starting bid to the region's permit cost scaled by a random factor. For
 * example, a cost of 1000 and a draw of 1.2 give a bid of 1200.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Permit Auction Extra Info")]
    public class PermitPrAndMarketingAuctionExtraInfo : PrAndMarketingAuctionExtraInfo
    {
        /// <summary>
        /// Range of the random multiplier; a new value is drawn on each GetStartingBid call.
        /// </summary>
        public RangedFloat permitCostModifier;
        public override float GetStartingBid(SettlementBase settlement, PrAndMarketingEventDefinition e)
        {
            float rand = permitCostModifier.RandomInRange(); 
            return PermitManager.instance.GetPermitCost(settlement.region, null) * rand;
            
        }

    }
}

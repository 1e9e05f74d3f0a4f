/*
 * Prices a bid on an asset reward as a share of the reward's value. The value is the buildings'
 * summed base cost scaled by buildingCostPercentage, plus the permit cost of each region for the
 * reward's permit type. The bid amount is read as a percent of that value.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{

    [System.Serializable]
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/AssetsBidController")]
    [SavegameGameDataObject]
    public class AssetsBidController : MoneyBidController
    {
        public float buildingCostPercentage = 0.5f;

        public override float CalculateAmount(IAuctionReward reward, Bid bid)
        {
            // The cast yields null for any other reward type, so this controller only works with
            // asset rewards.
            AssetsAuctionReward assetReward = reward as AssetsAuctionReward;

            float buildingCosts = 0.0f;
            buildingCosts += assetReward.buildings.Sum(b => b.baseCost) * buildingCostPercentage; // take only one part for balancing.
            buildingCosts += assetReward.regions.Sum(r => ManagerBehaviour<PermitManager>.instance.GetPermitCost(r, assetReward.permitType));

            // Bid amounts are percents. Example: 200 of building base cost at 0.5 plus one permit
            // costing 40, with a bid of 25, gives (100 + 40) * 0.25 = 35.
            return (buildingCosts) * (bid.amount * 0.01f);
        }

        public override string FormatBid(Bid bid, IAuctionReward reward)
        {
            return string.Format("{0}% ({1})", bid.amount, Currency.ToString(CalculateAmount(reward, bid)));
        }
    }
}

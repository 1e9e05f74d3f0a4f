/*
 * An asset generator that also records the actor whose assets are sold and passes it into a
 * BankruptcyAuctionReward. ResetGenerator does not clear the auctioner, so SetAuctioner is called
 * for each auction.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/BankruptcyRewardGenerator")]
    public class BankruptcyRewardGenerator : AssetRewardGenerator
    {
        private IActor _auctioner;

        public void SetAuctioner(IActor auctioner)
        {
            _auctioner = auctioner;
        }
        
        public override IAuctionReward GenerateReward()
        {
            return new BankruptcyAuctionReward(_auctioner, _buildings, _regions, permitType);
        }
    }
}

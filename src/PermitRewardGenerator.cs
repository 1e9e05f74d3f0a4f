/*
 * An asset that builds a PermitAuctionReward from its serialized region and permit type. The
 * region can be changed at runtime through the property; the permit type is fixed in the asset.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/PermitRewardGenerator")]
    public class PermitRewardGenerator : AuctionRewardGenerator
    {
        [SerializeField]
        Region _region;

        [SerializeField]
        PermitType _permitType;

        public Region region
        {
            get => _region;
            set => _region = value;
        }

        public override IAuctionReward GenerateReward()
        {
            return new PermitAuctionReward(_region, _permitType);
        }
    }
}

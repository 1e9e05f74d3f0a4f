/*
 * A reward of one permit type in one region, granted to the winner on claim. A reset does nothing,
 * so an unsold permit stays where it was. The region and permit type are saved through attributes,
 * so the save hooks have nothing to do.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class PermitAuctionReward : IAuctionReward
    {
        [SavegameSerialized] Region _region;
        [SavegameSerialized] PermitType _permitType;

        public PermitAuctionReward()
        { }

        public PermitAuctionReward(Region region, PermitType permitType)
        {
            _region = region;
            _permitType = permitType;
        }

        public Region region => _region;
        public PermitType permitType => _permitType;

        public void ClaimReward(IActor actor)
        {
            Debug.Log($"Granding permit reward for {_region} to {actor}");
            ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(_region, _permitType, actor);
        }

        public void ResetReward() { }

        public void Deserialize() { }

        public void Serialize() { }

        public Building GetContext()
        {
            // The context is the region's regional building, which may be null.
            return region.regionalBuilding;
        }
    }
}

/*
 * A reward made of assets. On claim, the winner gets the stored permit type in each region and
 * ownership of each building. On reset, each building goes to State and State gets the full permit
 * in each region. The lists and permit type are saved through savegame attributes, so Serialize
 * and Deserialize have nothing to do.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class AssetsAuctionReward : IAuctionReward
    {
        [SavegameSerialized] protected List<Building> _buildings;
        [SavegameSerialized] protected List<Region> _regions = new List<Region>();
        [SavegameSerialized(isGameDataEntity = true)] protected PermitType _permitType;

        /// <summary>
        /// This constructor is used for savegame loading. _buildings stays null until
        /// deserialization fills it, while _regions starts empty.
        /// </summary>
        public AssetsAuctionReward()
        {
        }

        public AssetsAuctionReward(List<Building> buildings, List<Region> regions, PermitType permitType)
        {
            // Both incoming lists are copied, so later changes to the caller's lists do not reach
            // this reward.
            _buildings = new List<Building>(buildings);
            _regions.AddRange(regions);
            _permitType = permitType;
        }

        public ReadOnlyList<Building> buildings => new ReadOnlyList<Building>(_buildings);

        public ReadOnlyList<Region> regions => new ReadOnlyList<Region>(_regions);

        public PermitType permitType => _permitType;

        public virtual void ClaimReward(IActor actor)
        {
            foreach (Region region in _regions) 
            {
                ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(region, _permitType, actor);
            }

            foreach (Building building in _buildings)
            {
                building.ChangeOwner(actor);
            }
        }

        public virtual void ResetReward()
        {
            foreach (Building building in _buildings)
            {
                building.ChangeOwner(State.instance);
            }

            foreach (Region region in _regions)
            {
                // A reset grants the full permit, not _permitType.
                ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(region, ManagerBehaviour<PermitManager>.instance.fullPermit, State.instance);
            }
        }

        public void Deserialize()
        {
        }

        public void Serialize()
        {
        }

        public Building GetContext()
        {
            // The context is the first building. If there is none, it is the regional building of
            // the first region that has one. If neither exists, it is null.
            Building ret = buildings.FirstOrDefault();
            // The cast to object makes this a plain reference check, which bypasses any overloaded
            // == on Building.
            return (object)ret == null ? regions.FirstOrDefault(r => r.regionalBuilding)?.regionalBuilding : ret;
        }
    }
}

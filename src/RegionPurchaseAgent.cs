/*
 * Carries out transfers of region permits between actors. TransferRegionOwnership checks the
 * seller and the buyer's funds, moves the money and transfers the permit. Then, in that order, the
 * seller's agent hands over buildings and network tiles and the buyer's agent reacts. Subclasses
 * override these two hooks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class RegionPurchaseAgent: ActorComponent
    {
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory billCategory;
        public float assetsValueMultiplier = 0.75f;
        
        protected virtual void OnRegionSold(Region region, IActor oldOwner, IActor newOwner)
        {
            TransferBuildingsOwnership(region, oldOwner, newOwner);
            TransferNetworkTilesOwnership(region, oldOwner, newOwner);
        }

        /// <summary>
        /// Loops over a copy, so ownership changes that alter oldOwner.buildings do not disturb the
        /// loop.
        /// </summary>
        protected void TransferBuildingsOwnership(Region region, IActor oldOwner, IActor newOwner)
        {
            List<Building> buildings = new List<Building>(oldOwner.buildings);
            foreach (Building building in buildings)
            {
                if (building.region != region)
                {
                    continue;
                }
        
                building.ChangeOwner(newOwner);
            }
        }
        
        private static void TransferNetworkTilesOwnership(Region region, IActor oldOwner, IActor newOwner)
        {
            foreach (ConnectivityNetwork connectivityNetwork in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                ConnectivityNetworkLayer layer = connectivityNetwork.realityLayer;

                //Loop through all tiles in the region...
                int threadCount = 4;
                // Each iteration index takes one contiguous slice of the region's tiles. With 10
                // tiles, segmentSize is ceil(10/4) = 3, giving [0,3), [3,6), [6,9) and [9,10).
                // With 2 tiles, the slices for indexes 2 and 3 start at or past the end and do
                // nothing. Only tiles on the layer that are owned by oldOwner change owner.
                Parallel.For(threadCount, iteration =>
                {
                    ReadOnlyList<int> regionTiles = region.tiles;
                    int segmentSize = Mathf.CeilToInt((float) regionTiles.count / threadCount);
                    int minIdx = iteration * segmentSize;
                    int maxIdx = Mathf.Min((iteration + 1) * segmentSize, regionTiles.count);
        
                    for (int iter = minIdx; iter < maxIdx; iter++)
                    {
                        int tile = region.tiles[iter];
                        if (!layer.At(tile))
                        {
                            continue;
                        }
                        
                        IActor owner = layer.GetOwner(tile);
                        if (owner == oldOwner)
                        {
                            layer.SetOwner(tile, newOwner);
                        }
                    }
                });
                
            }
        }
        
        protected virtual void OnRegionPurchased(Region region, IActor oldOwner, IActor newOwner) { }

        public static bool TransferRegionOwnership(Region region, IActor actor, int cost)
        {
            IActor owner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, null);
            if (owner == null)
            {
                Debug.LogError("Attempted to purchase region with no owner!");
                return false;
            }

            RegionPurchaseAgent sellerPurchaseAgent = owner.Get<RegionPurchaseAgent>();

            // A cost of 0 or less skips both the funds check and the payment, so the region
            // changes hands for free.
            if (cost > 0 && !actor.money.CanPayWithoutGoingNegative(cost))
            {
                Debug.LogError("Attempted to purchase region that cannot be afforded!");
                return false;
            }

            
            RegionPurchaseAgent purchaserPurchaseAgent = actor.Get<RegionPurchaseAgent>();
            if (cost > 0)
            {
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(actor.money, owner.money, cost, purchaserPurchaseAgent.billCategory, null, 0);
            }
            // The permit is transferred before either hook runs.
            ManagerBehaviour<PermitManager>.instance.TransferPermit(region, actor);
            sellerPurchaseAgent.OnRegionSold(region, owner, actor);
            purchaserPurchaseAgent.OnRegionPurchased(region, owner, actor);
            
            return true;
        }
    }
}

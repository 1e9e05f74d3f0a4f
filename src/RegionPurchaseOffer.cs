/*
 * Plain data for one region purchase offer. Accept sells the region to the offering actor for
 * offeredAmount through TransferRegionOwnership and discards its result. Reject does nothing, and
 * neither method uses the owner argument.
 */
using System;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class RegionPurchaseOffer
    {
        [SavegameSerialized] public Region region;
        [SavegameSerialized] public IActor offeringActor;
        public int offeredAmount;
        [SavegameSerialized] public int remainingDays;

        public RegionPurchaseOffer()
        {
            
        }
        
        public RegionPurchaseOffer(Region region, IActor offeringActor, int offeredAmount, int lifetime)
        {
            this.region = region;
            this.offeringActor = offeringActor;
            this.offeredAmount = offeredAmount;
            remainingDays = lifetime;
        }

        public void Accept(IActor owner)
        {
            RegionPurchaseAgent.TransferRegionOwnership(region, offeringActor, offeredAmount);
        }

        public void Reject(IActor owner)
        {
            
        }
    }
}

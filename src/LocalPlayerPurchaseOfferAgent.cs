/*
 * Keeps at most one pending region purchase offer for the local player. HandleOffer values the
 * region, stores the offer and announces it. Accepting or rejecting runs the offer's action,
 * announces the result and clears the offer. A daily tick counts the offer down and rejects it
 * automatically when its days run out.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class LocalPlayerPurchaseOfferAgent : ActorComponent
    {
        [SavegameSerialized] private RegionPurchaseOffer _currentOffer;
        public int autoRejectAfterDays = 30;
        
        public RegionPurchaseOffer currentOffer => _currentOffer;

        public bool HasOffer() => _currentOffer != null;

        public void HandleOffer(Region region, IActor offeringActor)
        {
            if (HasOffer())
            {
                Debug.LogError("There is already an active offer!");
                return;
            }
            
            // The price is computed by this actor, the seller, from its own CompanyStats and
            // assetsValueMultiplier; the offering actor does not choose it.
            int offeredAmount = actor.Get<CompanyStats>().ComputeRegionValue(region, actor.Get<RegionPurchaseAgent>().assetsValueMultiplier);
            _currentOffer = new RegionPurchaseOffer(region, offeringActor, offeredAmount, autoRejectAfterDays);
            RegionPurchaseOfferEvent.New(_currentOffer);
        }
        
        [ContextMenu("Force Offer")]
        public void DebugForceRandomOffer()
        {
            // Editor helper: picks a random AI player as buyer, and the first region whose permit
            // the local player holds that is not the HQ region.
            ReadOnlyList<AiPlayer> aiPlayers = ManagerBehaviour<AiPlayerManager>.instance.aiPlayers;
            if (aiPlayers.count == 0)
            {
                Debug.LogError("No AI players on the map!");
                return;
            }
            
            AiPlayer aiPlayer = aiPlayers[Random.Range(0, aiPlayers.count)];
            Region regionToPurchase = null;
            foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
            {
                bool ownedByThisPlayer = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, null) == Player.localPlayer;
                bool isNotHQ = region != Player.localPlayer.hq.region;
                if (ownedByThisPlayer && isNotHQ)
                {
                    regionToPurchase = region;
                    break;
                }
            }

            if (regionToPurchase == null)
            {
                Debug.LogError("No player region to purchase!");
                return;
            }
            HandleOffer(regionToPurchase, aiPlayer);
        }
        
        public void AcceptCurrentOffer()
        {
            if (!HasOffer())
            {
                Debug.LogError("There is no offer to accept!");
                return;
            }
            
            _currentOffer.Accept(actor);
            // The event is dispatched before the field is cleared, so receivers still see the
            // offer as currentOffer.
            RegionPurchaseOfferEvent.Accepted(_currentOffer);
            _currentOffer = null;
        }

        public void RejectCurrentOffer()
        {
            if (!HasOffer())
            {
                Debug.LogError("There is no offer to reject!");
                return;
            }
            
            _currentOffer.Reject(actor);
            RegionPurchaseOfferEvent.Rejected(_currentOffer);
            _currentOffer = null;
        }

        private void OnDayEnd(GameDate gd)
        {
            TickOffer();
        }

        private void TickOffer()
        {
            if (!HasOffer())
            {
                return;
            }
            
            // The count goes down only while it is positive. With 30 days, the 30th day end
            // reaches 0 and rejects the offer; an offer created with 0 days is never rejected
            // automatically.
            if (_currentOffer.remainingDays > 0 && --_currentOffer.remainingDays == 0)
            {
                RejectCurrentOffer();
            }
        }

        public override void OnActorAwake(IActor actor)
        {
            base.OnActorAwake(actor);
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        private void OnDestroy()
        {
            // The TimeManager may already be gone during teardown, so the handler is removed only
            // if it still exists.
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }
    }
}

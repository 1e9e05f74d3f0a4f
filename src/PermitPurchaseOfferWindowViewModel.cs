/*
 * Exposes the local player's current region purchase offer to a window. Every property reads the
 * offer live from LocalPlayerPurchaseOfferAgent and falls back to null or 0 when there is none.
 * The window opens when a NEW offer event arrives and closes on accepted or rejected ones. The
 * receiver is registered once the world is ready and removed on destroy.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class PermitPurchaseOfferWindowViewModel : MonoBehaviour, IWorldReadyListener
    {
        public RegionPurchaseOffer offer => Player.localPlayer.Get<LocalPlayerPurchaseOfferAgent>().currentOffer;
        public IActor offeringActor => offer?.offeringActor;
        public string offeringActorName => offeringActor?.actorName;
        public int offeredAmount => offer?.offeredAmount ?? 0;
        public string offeredAmountCurrencyString => Currency.ToString(offeredAmount);
        public int remainingDays => offer?.remainingDays ?? 0;
        public Region region => offer?.region;
        public string regionName => region?.regionName;
        public bool hasOffer => offer != null;
        public bool isOpen => gameObject.activeSelf;
        public bool hasOfferAndIsClosed => hasOffer && !isOpen;

        public void SetVisiblity(bool visible) => gameObject.SetActive(visible);

        public void Open() => SetVisiblity(true);
        public void Close() => SetVisiblity(false);

        public void AcceptOffer() => Player.localPlayer.Get<LocalPlayerPurchaseOfferAgent>().AcceptCurrentOffer();
        public void RejectOffer() => Player.localPlayer.Get<LocalPlayerPurchaseOfferAgent>().RejectCurrentOffer();

        private void OnCurrentOfferChanged(RegionPurchaseOfferEvent e) => SetVisiblity(e.state == RegionPurchaseOfferState.NEW);

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<RegionPurchaseOfferEvent>(this, OnCurrentOfferChanged);
        }

        private void OnDestroy()
        {
            // The dispatcher may already be destroyed during teardown, so removal is guarded.
            if (ManagerBehaviour<EventDispatcher>.instance != null)
            {
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<RegionPurchaseOfferEvent>(this);
            }
        }
    }
}

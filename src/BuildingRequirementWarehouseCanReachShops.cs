/*
 * Checks whether shops this warehouse pulls for can reach it by road, and raises a pathing
 * notification that points at the first shop that cannot. IsRequirementMet stores its result so
 * that GetNotifications, which the controller calls afterward for failing requirements, adds the
 * notification only when the last check failed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Checks if there is a path from this Warehouse to any Shop.
    /// </summary>
    public class BuildingRequirementWarehouseCanReachShops : BuildingRequirementBase
    {
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification pathingErrorNotification;
        
        private Warehouse _warehouse;
        private NetworkManager _network;
        private Notification _notification;
        private bool _requirementMet;
        private List<IWarehouseClient> _clients = new List<IWarehouseClient>();

        private void Awake()
        {
            _warehouse = GetComponent<Warehouse>();
            _network = ConnectivityNetworks.Road;
            // One notification object is reused; each failing check only changes its context.
            _notification = new Notification(pathingErrorNotification, building);
        }

        public override bool IsRequirementMet()
        {
            _requirementMet = true;

            // In the SHOPS_NO pull mode the check passes without looking at any clients.
            if (_warehouse.awhPullMode == Warehouse.AwhPullMode.SHOPS_NO) return true;

            _clients.Clear();
            _warehouse.GetClients(Warehouse.Operation.PULL, _clients);
            foreach (var client in _clients)
            {
                // only client type shops are supported
                var c = client as ShopWarehouseClient;
                if (c == null)
                    continue;

                // Shops that sell nothing this warehouse currently holds are skipped.
                if (!AnySoldProductStored(c.shop))
                    continue;

                // Only clients served by this warehouse count; the first one whose transport has
                // no path and no search under way fails the check.
                if (c.warehouse == _warehouse && !c.transport.IsFindingPathOrItWasFoundAlready(_warehouse.logistics, _network))
                {
                    _requirementMet = false;
                    _notification.context = c.logistics;
                    break;
                }
            }

            return _requirementMet;
        }

        private bool AnySoldProductStored(Shop shop)
        {
            foreach (var product in shop.sold)
            {
                if (_warehouse.storage.Count(product) > 0) return true;
            }
            return false;
        }

        public override void GetNotifications(ICollection<Notification> notifications)
        {
            if (!_requirementMet) notifications.Add(_notification);
        }
    }
}

/*
 * At each month end, raises a RequestZeroServedEvent for each product the endpoint requests but
 * its storage holds none of, naming the product and the building's owner. It subscribes to the
 * TimeManager month-end event in Awake and unsubscribes on destroy.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    //Check if a goal was not met at the end of the month
    public class RequestFulfilledChecker : MonoBehaviour
    {
        private LazyComponentRef<IProductStorage> storage;
        private LazyComponentRef<LogisticNetworkEndpoint> endpoint;

        private void Awake()
        {
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }

        private void OnMonthEnd(GameDate date)
        {
            var logisticEndpoint = endpoint.Get(this);
            var productStorage = storage.Get(this);
            foreach (var productDef in logisticEndpoint.requests)
            {
                // A count of zero or below counts as unserved; any stock at all suppresses the
                // event.
                if (productStorage.Count(productDef.product) <= 0)
                {
                    ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new Events.RequestZeroServedEvent(productDef.product, logisticEndpoint.building.GetOwner()));
                }
            }
        }
    }
}

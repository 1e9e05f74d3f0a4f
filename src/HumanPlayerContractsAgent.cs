/*
 * Adds player feedback to contract completion. For a delivery contract, it records the outcome in
 * a stat, reports it to analytics when that manager exists, and posts a completed or expired
 * notification carrying the product's icon. It then hands off to the base class, which raises the
 * event.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class HumanPlayerContractsAgent : ContractsAgent
    {
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification contractCompletedSpec;
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification contractExpiredSpec;
        [FormerlySerializedAs("_completedContractsStat")]
        public Stat completedContractsStat;

        protected override void OnContractCompleted(Contract contract)
        {
            if (contract is DeliveryContract deliveryContract)
            {
                // Records 1 for a fulfilled contract and 0 for an expired one.
                completedContractsStat?.SetValue((deliveryContract.fulfilled) ? 1 : 0, true);

                ManagerBehaviour<AnalyticsManager>.instance?.ContractCompleted(deliveryContract.fulfilled);

                var notificationSpec = deliveryContract.fulfilled ? contractCompletedSpec : contractExpiredSpec;
                
                var notification = ManagerBehaviour<NotificationManager>.instance.AddNotification(notificationSpec, null, contract);
                notification.icon = deliveryContract.product.svgIcon;
            }
            
            base.OnContractCompleted(contract);
        }
    }
}

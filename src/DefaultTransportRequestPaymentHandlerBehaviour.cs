/*
 * Charges for each vehicle dispatch by evaluating a configured formula, and reports the month's
 * running total to analysis. PayVehicleDispatch prices the dispatch through the base class
 * overload, moves the money from the payer to the State money agent, and adds the amount to
 * _paidForTheMonth. OnMonthEnd is subscribed in Awake; it logs that total and then resets it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class DefaultTransportRequestPaymentHandlerBehaviour : TransportRequestPaymentHandlerBehaviour
    {
        [GameDataObjectProperty(typeof(Formula))]
        public Formula formula;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory billCategory;
        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition analysisItem;

        /// <summary>
        /// Saved with the game, so a month's partial total survives loading.
        /// </summary>
        [SavegameSerialized]
        private float _paidForTheMonth;
        private LazyComponentRef<IDefaultTransportRequestPaymentHandlerInfoProvider> _paymentInfo;

        private IDefaultTransportRequestPaymentHandlerInfoProvider paymentInfo => _paymentInfo.Get(this);

        public override float PayVehicleDispatch(TransportRequest request, Vehicle vehicle)
        {
            // Without an info provider component, the building owner's money agent pays; otherwise
            // the provider picks the payer.
            var payer = paymentInfo == null ? building.GetOwner().Get<IMoneyAgent>() : paymentInfo.GetDispatchCostPayer();
            // Goes through the base overload, which prices the request's distance with a product
            // amount of 1.
            float amount = GetVehicleDispatchCost(request, vehicle);

            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(payer, State.instance.Get<IMoneyAgent>(), amount, billCategory, vehicle.transform.position);
            _paidForTheMonth += amount;

            return amount;
        }

        public override float GetVehicleDispatchCost(BuildingLogistics origin, Vehicle vehicle, int distance, int productAmount)
        {
            // With no formula assigned, dispatches cost nothing and nothing is charged.
            if (!formula)
                return 0f;

            TransportRequestPaymentFormulaArguments args = GetDispatchCostFormulaArguments(origin, vehicle, distance, productAmount);
            return (float)formula.Evaluate(args);
        }

        private void OnMonthEnd(GameDate gd)
        {
            // The total is reset even when nothing is logged, so it never carries into the next
            // month.
            if (analysis && analysisItem)
                analysis.LogAnalysisData(analysisItem, _paidForTheMonth);

            _paidForTheMonth = 0f;
        }

        private void Awake()
        {
            analysis?.InitializeAnalysisItemDefUsage(analysisItem);
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when the TimeManager is already gone or destroyed, using Unity's
            // object null check.
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }
    }
}

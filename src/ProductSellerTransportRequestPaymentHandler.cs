/*
 * Charges for deliveries from a product seller. The payer is the local player when
 * playerAlwaysPaysDeliveries is set, otherwise the request's destination owner. The dispatch cost
 * goes to the State's money agent. The product's sale price, as the seller quotes it to the
 * destination owner, goes to this building's owner.
 */
using UnityEngine;

namespace ProjectAutomata
{
  [SavegameEntityComponent]
  public class ProductSellerTransportRequestPaymentHandler : TransportRequestPaymentHandlerBehaviour
  {
    [GameDataObjectProperty(typeof(MoneyBillCategory))]
    public MoneyBillCategory productBillCategory;

    [GameDataObjectProperty(typeof(MoneyBillCategory))]
    public MoneyBillCategory dispatchBillCategory;

    [GameDataObjectProperty(typeof(Formula))]
    public Formula dsipatchCostFormula;

    public Stat soldToPlayer;

    public bool playerAlwaysPaysDeliveries = false;

    private LazyComponentRef<IProductSeller> _productSeller;

    private IProductSeller productSeller
    {
      get { return this._productSeller.Get(this); }
    }

    public override float PayVehicleDispatch(TransportRequest request, Vehicle vehicle)
    {
      var dispatchCost = this.GetVehicleDispatchCost(request, vehicle);
      var productCost = this.productSeller.GetSalePrice(request.product, request.destination.owner);

      var origin = playerAlwaysPaysDeliveries ? Player.localPlayer.Get<IMoneyAgent>() : request.destination.owner.Get<IMoneyAgent>();
      ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(origin,
        State.instance.Get<IMoneyAgent>(),
        dispatchCost, this.dispatchBillCategory, vehicle.transform.position, 0f);

      ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(origin,
        this.building.GetOwner().Get<IMoneyAgent>(), productCost, this.productBillCategory,
        vehicle.transform.position, 0.2f);
      // Set to 1 on every paid dispatch, whoever paid.
      if (this.soldToPlayer != null)
      {
        this.soldToPlayer.SetValue(1f, true, true);
      }

      // Returns both amounts together: a dispatch cost of 5 and a price of 12.5 give 17.5.
      return dispatchCost + productCost;
    }

    public override float GetVehicleDispatchCost(BuildingLogistics origin, Vehicle vehicle, int distance,
      int productAmount)
    {
      // Without a formula, dispatch costs nothing; otherwise the formula is evaluated with the
      // arguments the base class builds.
      if (!this.dsipatchCostFormula)
      {
        return 0f;
      }

      var arguments = this.GetDispatchCostFormulaArguments(origin, vehicle, distance, productAmount);
      return (float) this.dsipatchCostFormula.Evaluate(arguments);
    }
  }
}

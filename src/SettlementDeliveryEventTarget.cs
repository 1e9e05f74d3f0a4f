/*
 * Forwards a building's storage events (put, reserved, reservation released) with the owning
 * settlement attached, and answers logistics acceptance checks against a list of registered
 * delivery records. Start subscribes the three private handlers to storage, and OnDestroy removes
 * them when storage is non-null. Each handler raises its public event only when something is
 * subscribed.
 */
using System.Collections.Generic;

namespace ProjectAutomata;

public class SettlementDeliveryEventTarget : BuildingBehaviour, ILogisticsAcceptControl
{
  public delegate void StorageChangedDelegate(
  ProductDefinition definition,
  int amount,
  IActor actor,
  SettlementBase settlement);

  /// <summary>
  /// Delivery records added and removed by callers; CanAccept scans this list on every query.
  /// </summary>
  private List<WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData> _deliveries = new List<WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData>();

  public event StorageChangedDelegate onStoragePut;

  public event StorageChangedDelegate onStorageReserved;

  public event StorageChangedDelegate onStorageReservationReleased;

  public void AddDeliveryData(WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData data)
  {
    _deliveries.Add(data);
  }

  public void RemoveDeliveryData(WorldEventObjectiveCheckerSettlementDelivery.EventDeliveryData data)
  {
    // List.Remove drops only the first equal entry, so a record added twice needs two removals.
    _deliveries.Remove(data);
  }

  /// <summary>
  /// True only when one record both names this actor as deliverer and associates the product; an
  /// empty list always refuses.
  /// </summary>
  public bool CanAccept(IActor actor, ProductDefinition product)
  {
    foreach (var item in _deliveries)
    {
      if (item.deliverer == actor && item.IsProductAssociated(product))
      {
        return true;
      }
    }
    return false;
  }

  private void OnStorageReservationReleased(StorageReservationHandle reservation)
  {
    if (this.onStorageReservationReleased != null)
      this.onStorageReservationReleased(reservation.definition, reservation.amount, reservation.reserver, this.settlement);
  }

  private void OnStorageReserved(StorageReservationHandle reservation)
  {
    if (this.onStorageReserved != null)
      this.onStorageReserved(reservation.definition, reservation.amount, reservation.reserver, this.settlement);
  }

  private void OnStoragePut(ProductDefinition definition, int amount, IActor deliverer)
  {
    if (this.onStoragePut != null)
      this.onStoragePut(definition, amount, deliverer, this.settlement);
  }

  public void Start()
  {
    // Storage events are forwarded only after Start has run, so nothing put or reserved earlier
    // reaches the public events.
    this.storage.onPut += new StorageEvent(this.OnStoragePut);
    this.storage.onReserved += new ReservationEvent(this.OnStorageReserved);
    this.storage.onReservationReleased += new ReservationEvent(this.OnStorageReservationReleased);
  }

  public void OnDestroy()
  {
    if (storage != null)
    {
      // A new delegate built from the same instance method compares equal to the subscribed one,
      // so this removes the earlier subscription.
      this.storage.onPut -= new StorageEvent(this.OnStoragePut);
      this.storage.onReserved -= new ReservationEvent(this.OnStorageReserved);
      this.storage.onReservationReleased -= new ReservationEvent(this.OnStorageReservationReleased);
    }
  }
}

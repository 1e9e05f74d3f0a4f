/*
 * View model for one manual destination slot row. Most read-only properties tolerate a null slot
 * by returning false, 0 or null. Edits such as pause, vehicle filling, minimum and maximum
 * amounts, product and source go to the slot, the destination's product storage or the manager.
 * The slot and destinationsManager fields must be set before Start. Start builds the source list,
 * beginning with the manager's own building and followed by one entry per source prefab.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
  public class ManualDestinationSlotViewModel : MonoBehaviour
  {
    /// <summary>
    /// Resolved from destinationsManager, and null while the manager is unset.
    /// </summary>
    private LazyComponentRef<ILogisticsUser> _logistics;
    private readonly List<ManualSlotDepotItemViewModel> _sources = new List<ManualSlotDepotItemViewModel>();

    public ManualDestinationSlot slot;
    public ManualDestinationManager destinationsManager;
    public bool hasDestination => slot?.destination;
    public bool hasError => slot?.hasError == true;
    /// <summary>
    /// Empty when there is no error. It can be null when the slot has an error but no matching
    /// notification exists.
    /// </summary>
    public string error => hasError ? ManagerBehaviour<NotificationManager>.instance.GetNotificationForContext(slot)?.message : string.Empty;
    public string destinationName => slot?.destination?.userName;
    public SVGImporter.SVGAsset destinationIcon => slot?.destination?.building.svgIcon;
    public int distance => slot.distance;
    public float dispatchCost => slot.dispatchCost;
    public string dispatchCostString => Currency.ToString(dispatchCost, CurrencyFormat.AUTO);
    public SettlementBase settlement => slot?.destination?.settlement;
    public string settlementName => settlement?.settlementName;
    public bool hasSettlement => settlement;
    public ProductDefinition productDefinition => slot?.product;
    public bool hasProduct => productDefinition;
    public bool hasProductAndDestination => hasProduct && slot?.destination;
    public int maxAmount => slot?.maxAcceptedAtDestination ?? 0;
    public int minAmount => slot?.minStoredAtSource ?? 0;
    /// <summary>
    /// A null slot counts as infinite, matching maxAmount falling back to 0.
    /// </summary>
    public bool maxAmountIsInfinite => slot == null || slot.destinationAcceptsInfiniteAmount;
    public bool minAmountIsInfinite => slot == null || slot.sourceKeepsAll;
    public List<ProductDefinition> outgoingProducts => logistics?.outgoing;
    public bool advancedSelection => logistics?.canAcceptAndProvideAll == true;
    private ILogisticsUser logistics => !destinationsManager ? null : _logistics.Get(destinationsManager);
    public bool paused => slot?.paused == true;
    public bool canWaitTillVehicleFull => slot?.canWaitTillVehicleFull == true;
    public bool waitTillVehicleFull => slot?.waitTillVehicleFull == true;
    public bool hasMultipleOutgoingProducts => outgoingProducts?.Count > 1;

    public List<ManualSlotDepotItemViewModel> sources => _sources;
    /// <summary>
    /// Needs the manager's own building plus at least one other source, and a destination that has
    /// manual destinations.
    /// </summary>
    public bool canSelectSources => sources.Count > 1 && slot.destination && slot.destination.building.manualDestinations;

    private void Start()
    {
      // The first entry, with a null sourcePrefab, stands for the manager's own building.
      sources.Add(new ManualSlotDepotItemViewModel
      {
        manualDestinations = destinationsManager,
        slot = slot,
        sourceBuildingPrefab = destinationsManager.building.prefab,
        sourcePrefab = null,
        icon = destinationsManager.graphIcon
      });
      var sourcePrefabs = destinationsManager.GetSourcePrefabs();
      foreach (var prefab in sourcePrefabs)
      {
        sources.Add(new ManualSlotDepotItemViewModel
        {
          manualDestinations = destinationsManager,
          slot = slot,
          sourceBuildingPrefab = prefab.building,
          sourcePrefab = prefab,
          icon = prefab.GetComponent<LogisticNetworkUser>()?.graphIcon ?? prefab.building.svgIcon
        });
      }
      // The prefab list is pooled and is returned once every entry has been built.
      ListPool<ManualDestinationSource>.Return(sourcePrefabs);
    }

    public void ToggleTemplatePause()
    {
      if (slot != null)
      {
        slot.paused = !slot.paused;
      }
    }

    public void ToggleFillVehicles()
    {
      if (canWaitTillVehicleFull)
      {
        slot.waitTillVehicleFull = !slot.waitTillVehicleFull;
      }
    }

    public void IncrementMaxAmount(int amount)
    {
      AddToMaxAmount(amount);
    }

    public void DecrementMaxAmount(int amount)
    {
      AddToMaxAmount(-1 * amount);
    }

    public void IncrementMinAmount(int amount)
    {
      AddToMinAmount(amount);
    }

    public void DecrementMinAmount(int amount)
    {
      AddToMinAmount(-1 * amount);
    }

    private void AddToMaxAmount(int value)
    {
      if (!hasProductAndDestination)
      {
        return;
      }

      var productStorage = slot?.destination?.productStorage;
      if (productStorage == null)
      {
        return;
      }

      // Steps wrap around instead of clamping. With 10 slots, 9 + 5 = 14 exceeds 10 and becomes 0,
      // while 0 - 1 = -1 becomes 10.
      var newAmount = productStorage.GetMaxAccepted(productDefinition) + value;
      var maxAmount = productStorage.GetSlots(productDefinition);
      productStorage.SetMaxAccepted(productDefinition, newAmount >= 0 ? newAmount <= maxAmount ? newAmount : 0 : maxAmount);
    }

    private void AddToMinAmount(int value)
    {
      if (!hasProduct)
      {
        return;
      }

      if (slot.sourceKeepsAll)
      {
        // When the source keeps everything, stepping down lands on 99 and stepping up lands on 0.
        slot.minStoredAtSource = value <= 0 ? 99 : 0;
      }
      else
      {
        if (slot.minStoredAtSource == 0)
        {
          // At 0, stepping up takes the step size, for example 5, and stepping down jumps to
          // int.MaxValue.
          slot.minStoredAtSource = value >= 0 ? value : int.MaxValue;
        }
        else if(slot.minStoredAtSource == 99)
        {
          // At 99, stepping up jumps to int.MaxValue and stepping down subtracts, for example 99 -
          // 5 = 94.
          slot.minStoredAtSource = value <= 0 ? (slot.minStoredAtSource + value) : int.MaxValue;
        }
        else
        {
          // Any other value is clamped into 0..99, for example 3 - 5 gives 0.
          slot.minStoredAtSource = Mathf.Clamp(slot.minStoredAtSource + value, 0, 99);
        }
      }
    }

    public void SetProduct(ProductDefinition definition)
    {
      if (slot == null)
      {
        return;
      }
      slot.product = definition;
    }

    public void Clear()
    {
      destinationsManager.ClearSlot(slot);
    }

    public void LookAtDestination()
    {
      var destination = slot?.destination;
      if (!destination)
      {
        return;
      }
      ManagerBehaviour<CameraManager>.instance.LookAt(destination.building, LookAtMovementType.IMMEDIATE, 1f);
    }

    public void SetMaxAmount(string value)
    {
      if (int.TryParse(value, out var amount))
      {
        // The parsed amount is passed on without any range check.
        slot?.destination?.productStorage.SetMaxAccepted(productDefinition, amount);
      }
    }

    public void SetMinAmount(string value)
    {
      if (int.TryParse(value, out var amount) && slot != null)
      {
        // Values above 99 are stored as int.MaxValue, the same value the steppers use above 99.
        slot.minStoredAtSource = amount <= 99 ? amount : int.MaxValue;
      }
    }

    public void SetSourcePrefab(ManualDestinationSource sourcePrefab)
    {
      // Picks the first existing source whose building prefab carries the given
      // ManualDestinationSource. If none matches, the slot's source is cleared.
      foreach (var existingSource in destinationsManager.sources)
      {
        if (existingSource.building.prefab.GetComponent<ManualDestinationSource>() == sourcePrefab)
        {
          slot.source = existingSource;
          return;
        }
      }

      slot.source = null;
    }
  }
}

/*
 * Represents one pickable source option for a manual destination slot, where a missing
 * sourcePrefab stands for the default road option. The selection, built and selectable flags are
 * evaluated fresh from the slot and the destination's manual destination manager on every read.
 * Capacity comes from GetCapacity, which looks up how much the relevant vehicle can carry of the
 * slot's product.
 */
using SVGImporter;

using UnityEngine;

namespace ProjectAutomata;

public class ManualSlotDepotItemViewModel
{
    public Building sourceBuildingPrefab { get; set; }
    public ManualDestinationSource sourcePrefab { get; set; }
    public ManualDestinationManager manualDestinations { get; set; }
    public ManualDestinationSlot slot { get; set; }

    public bool isDefault => !sourcePrefab;
    /// <summary>
    /// When the slot has no source yet, only the default option reads as selected; otherwise the
    /// option whose prefab equals the current source building's prefab is selected.
    /// </summary>
    public bool selected => !slot.source ? isDefault : slot.source.building.prefab == sourceBuildingPrefab;
    public bool isBuilt => isDefault || manualDestinations.HasSourceOfType(sourceBuildingPrefab);

    public bool canSelect
    {
        get
        {
            if (!isBuilt)
                return false;

            var destination = slot.destination;
            if (!destination)
                return false;

            var destinations = destination.building.manualDestinations;
            if (!destinations)
                return false;

            // A non-default option also needs a source of the same prefab type on the destination
            // side, not only on the origin side.
            if (!isDefault && !destinations.HasSourceOfType(sourceBuildingPrefab))
                return false;

            return true;
        }
    }

    public string sourceName => sourceBuildingPrefab.buildingName;
    public int capacity => GetCapacity();
    public SVGAsset icon { get; set; }

    int _vehicleCapacity;
    object _capacityProduct;

    /// <summary>
    /// Capacity is cached on the first positive result for the slot's current product; a result
    /// of zero is recomputed on every read.
    /// </summary>
    int GetCapacity()
    {
        if (_vehicleCapacity > 0 && Equals(_capacityProduct, slot.product))
            return _vehicleCapacity;

        _capacityProduct = slot.product;
        _vehicleCapacity = 0;

        if (sourcePrefab != null)
        {
            // Searches the origin's module owner for the first module built from the source
            // prefab's building and uses its fleet vehicle's network; if no module matches,
            // capacity stays 0 and is recomputed next read.
            var owner = slot.origin.building.moduleOwner;
            foreach (var module in owner.modules)
            {
                if (module.building.prefab == sourcePrefab.building)
                {
                    var manualSource = module.GetComponent<ManualDestinationSource>();
                    var vehicle = manualSource.fleet.vehiclePrefab;
                    var network = World.Networks.GetNetwork(vehicle.networkName);
                    _vehicleCapacity = module.transport.GetVehicleCapacityForNetwork(network, slot.product);
                    break;
                }
            }
        }
        else
        {
            // The default option measures the origin building's own vehicle capacity on the road
            // network.
            _vehicleCapacity = slot.origin.transport.GetVehicleCapacityForNetwork(ConnectivityNetworks.Road, slot.product);
        }

        return _vehicleCapacity;
    }
}

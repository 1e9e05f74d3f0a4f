/*
 * Base for components that react to a vehicle's product storage. It subscribes to the storage put
 * and pull events and to the post-load event, and routes all of them into OnStorageChanged for
 * subclasses to override. Subscriptions made in Awake are removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public class VehicleProductVisualizationBase : VehicleBehaviour
{
    public bool isCarryingProduct => !this.vehicle.productStorage.isEmpty;

    public ProductDefinition carryingProduct
    {
        get
        {
            if (!isCarryingProduct)
                return null;
            // A pooled list avoids allocating on every read and is handed back before the result
            // is returned.
            List<ProductDefinition> products = ListPool<ProductDefinition>.Get();
            vehicle.productStorage.WriteAvailableProducts(products);

            // When several products are stored, only the first one reported is returned.
            ProductDefinition result = products.FirstOrDefault();
            ListPool<ProductDefinition>.Return(products);
            return result;
        }
    }

    protected virtual void Awake()
    {
        this.vehicle.productStorage.onPull += this.StorageEvent;
        this.vehicle.productStorage.onPut += this.StorageEvent;
        this.vehicle.onVehicleAfterSavegameLoad += OnStorageChanged;
    }

    protected virtual void OnDestroy()
    {
        this.vehicle.productStorage.onPull -= this.StorageEvent;
        this.vehicle.productStorage.onPut -= this.StorageEvent;
        this.vehicle.onVehicleAfterSavegameLoad -= OnStorageChanged;
    }

    private void StorageEvent(ProductDefinition definition, int amount, IActor deliverer = null)
    {
        this.OnStorageChanged();
    }

    protected virtual void Start()
    {
        // The initial call syncs with whatever the storage already holds.
        this.OnStorageChanged();
    }

    protected virtual void OnStorageChanged()
    {
    }
}

/*
 * Base for buildings that trade products with warehouses. Discovery callbacks fill the in-range
 * warehouse list and per-product distributor lists, and the closest warehouse is recomputed on
 * each add or removal. The warehouse property prefers a manually chosen warehouse over that
 * closest one. With automatic warehouse delivery on and a road path found, MakeTransportRequests
 * delivers each sending product to the warehouse unless a distributor with free space can take it.
 * Subclasses override the capability flags and the needed and sending products, and size pulls
 * with CountNeededAmountCommon.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public abstract class WarehouseClientBase : TransportManagerUser, IDiscoverable, ITransportRequestValidatorBehaviour, ICopyableSettings, IWarehouseClient, IBuildingBuiltCallbackReceiver
{
	[SerializeField]
	private List<Warehouse> _warehousesInRange;

	[SerializeField]
	private bool _canUseProductDistributor = true;

	[SavegameSerialized]
	protected Warehouse _manualWarehouse;

	[SavegameSerialized]
	protected Warehouse _closestWarehouse;

	/// <summary>
	/// Maps each product to the in-range distributors that handle it and accept this building as a
	/// source. The lists come from ListPool and are returned when emptied or in OnDestroy.
	/// </summary>
	private Dictionary<ProductDefinition, List<ProductDistributor>> _distributorsByProduct = new Dictionary<ProductDefinition, List<ProductDistributor>>();

	public virtual int cycles { get; set; }

	public virtual bool infiniteCycles => false;

	public virtual bool hasAllNeededProducts => false;

	public bool canUseProductDistributor => _canUseProductDistributor;

	public virtual bool autoWarehousePush => (logistics.options & LogisticsUserOptions.AUTO_WH) != 0;

	public ReadOnlyList<Warehouse> warehousesInRange => new ReadOnlyList<Warehouse>(_warehousesInRange);

	public Warehouse manualTarget => _manualWarehouse;

	public Warehouse closestWarehouse => _closestWarehouse;

	public Warehouse warehouse
	{
		get
		{
			return _manualWarehouse ?? _closestWarehouse;
		}
		set
		{
			_manualWarehouse = value;
		}
	}

	public virtual bool canPush => false;

	public virtual bool canPull => false;

	public virtual ReadOnlyList<Product> GetNeededProducts()
	{
		return default(ReadOnlyList<Product>);
	}

	public virtual bool CanBeDiscovered(IActor owner)
	{
		return owner == building.GetOwner();
	}

	public virtual int CountNeededAmount(Product ingredient)
	{
		return 0;
	}

	public virtual void AcquireProduct(Warehouse warehouse, ProductDefinition product, int amount)
	{
		// Enqueues a road pickup of the product from the given warehouse into this client, using
		// the default fleet's network manager.
		transport.EnqueueRequest(TransportRequestType.PICKUP_FROM, logistics, warehouse.logistics, defaultFleet.vehiclePrefab.networkManager, product, amount, this, paymentHandler);
	}

	protected virtual ReadOnlyList<Product> GetSendingProducts()
	{
		return default(ReadOnlyList<Product>);
	}

	protected override bool CanMakeTransportRequests()
	{
		// Requests are made only if the client can push, the base allows it, the auto-warehouse
		// bit is set, a warehouse is chosen and a road path to it exists.
		if (canPush && base.CanMakeTransportRequests() && (logistics.options & LogisticsUserOptions.AUTO_WH) != 0 && (bool)warehouse)
		{
			return HasPathToWarehouse();
		}
		return false;
	}

	protected override void MakeTransportRequests()
	{
		ReadOnlyList<Product> sendingProducts = GetSendingProducts();
		// A default ReadOnlyList carries no list, so a client that does not override
		// GetSendingProducts sends nothing.
		if (!sendingProducts.hasList)
		{
			return;
		}
		foreach (Product item in sendingProducts)
		{
			// When distributors may be used, a product a distributor has room for is left to it.
			// Otherwise the warehouse must accept the push under transport-priority validation.
			if ((!canUseProductDistributor || !HasDistributorForProduct(item.definition)) && warehouse.AcceptsPush(building, item.definition, Warehouse.AutoWhOperationValidation.USE_TRANSPORT_PRIORITY))
			{
				int stored = building.storage.Count(item.definition);
				int free = warehouse.storage.FreeSpace(item.definition);
				// Sends the smaller of stock and warehouse room. Example: 12 stored and 5 free
				// enqueues 5, while 0 free enqueues nothing.
				int amount = Mathf.Min(stored, free);
				if (amount > 0)
				{
					transport.EnqueueRequest(TransportRequestType.DELIVER_TO, building.logistics, warehouse.logistics, defaultFleet.vehiclePrefab.networkManager, item.definition, amount, this, paymentHandler);
				}
			}
		}
	}

	public void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
	{
		// A discoverer is treated as a warehouse first and only checked for a distributor if it
		// has no Warehouse component.
		Warehouse warehouse = buildingDiscoverer.GetComponent<Warehouse>();
		if ((bool)warehouse)
		{
			RegisterWarehouse(warehouse);
			return;
		}
		ProductDistributor distributor = buildingDiscoverer.GetComponent<ProductDistributor>();
		if ((bool)distributor)
		{
			RegisterProductDistributor(distributor);
		}
	}

	private void RegisterWarehouse(Warehouse warehouse)
	{
		_warehousesInRange.Add(warehouse);
		// The closest warehouse is recomputed on every add, and a road path is registered so
		// HasPath can later succeed.
		_closestWarehouse = GetClosestWarehouse();
		transport.AddPath(warehouse.logistics, ConnectivityNetworks.Road);
	}

	private void RegisterProductDistributor(ProductDistributor distributor)
	{
		// Distributors that reject this building as a source are ignored; the same check on
		// unregister keeps the map in step.
		if (!distributor.IsValidSource(building))
		{
			return;
		}
		foreach (ProductDefinition distributedProduct in distributor.distributedProducts)
		{
			if (!_distributorsByProduct.TryGetValue(distributedProduct, out var value))
			{
				value = ListPool<ProductDistributor>.Get();
				_distributorsByProduct[distributedProduct] = value;
			}
			value.Add(distributor);
		}
	}

	public void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
	{
		Warehouse warehouse = buildingDiscoverer.GetComponent<Warehouse>();
		if ((bool)warehouse)
		{
			UnregisterWarehouse(warehouse);
			return;
		}
		ProductDistributor distributor = buildingDiscoverer.GetComponent<ProductDistributor>();
		if ((bool)distributor)
		{
			UnregisterProductDistributor(distributor);
		}
	}

	private void UnregisterWarehouse(Warehouse warehouse)
	{
		// Only a registered warehouse triggers cleanup: its pending requests are cancelled, its
		// path removed, the closest recomputed, and a manual choice of it cleared.
		if (_warehousesInRange.Remove(warehouse))
		{
			transport.CancelRequestsWithDestination(warehouse.building);
			transport.RemovePath(warehouse.logistics, ConnectivityNetworks.Road);
			_closestWarehouse = GetClosestWarehouse();
			if (_manualWarehouse == warehouse)
			{
				_manualWarehouse = null;
			}
		}
	}

	private void UnregisterProductDistributor(ProductDistributor distributor)
	{
		if (!distributor.IsValidSource(building))
		{
			return;
		}
		foreach (ProductDefinition distributedProduct in distributor.distributedProducts)
		{
			if (_distributorsByProduct.TryGetValue(distributedProduct, out var value) && value.Remove(distributor))
			{
				// An emptied list is dropped from the map and pooled, so HasDistributorForProduct
				// then finds no entry.
				if (value.Count == 0)
				{
					_distributorsByProduct.Remove(distributedProduct);
					ListPool<ProductDistributor>.Return(value);
				}
			}
			else
			{
				Debug.LogError("Unregistering unknown distributor.");
			}
		}
	}

	private Warehouse GetClosestWarehouse()
	{
		// Measures distance on the ground plane, since y is zeroed, and compares squared values.
		// The nearest enabled warehouse wins, otherwise the nearest overall, or null if none is in
		// range. Example: a disabled warehouse at squared distance 4 and an enabled one at 9 gives
		// the enabled one.
		float closestSqrDistance = float.PositiveInfinity;
		Warehouse closest = null;
		float closestEnabledSqrDistance = float.PositiveInfinity;
		Warehouse closestEnabled = null;
		foreach (Warehouse item in _warehousesInRange)
		{
			Vector3 vector = base.transform.position - item.transform.position;
			vector.y = 0f;
			float sqrMagnitude = vector.sqrMagnitude;
			if (sqrMagnitude < closestSqrDistance)
			{
				closestSqrDistance = sqrMagnitude;
				closest = item;
			}
			if (item.building.IsStateFlagSet(BuildingStateFlags.UserEnabled) && sqrMagnitude < closestEnabledSqrDistance)
			{
				closestEnabledSqrDistance = sqrMagnitude;
				closestEnabled = item;
			}
		}
		if ((bool)closestEnabled)
		{
			return closestEnabled;
		}
		return closest;
	}

	public bool HasPathToWarehouse()
	{
		if ((bool)warehouse)
		{
			return transport.HasPath(warehouse.logistics, ConnectivityNetworks.Road);
		}
		return false;
	}

	public bool TryGetPathToWarehouse(out List<int> path)
	{
		return GetPath(from: false, out path);
	}

	public bool TryGetPathFromWarehouse(out List<int> path)
	{
		return GetPath(from: true, out path);
	}

	public bool ValidateRequest(TransportRequestHandle request)
	{
		return ValidateRequestCommon(request);
	}

	public virtual void WriteMySettingsTo(object other)
	{
		WarehouseClientBase warehouseClientBase = (WarehouseClientBase)other;
		// The manual warehouse is copied only if the target's tile lies within its range;
		// otherwise the target's manual choice is cleared.
		if (!_manualWarehouse || !_manualWarehouse.IsWithinRange(Tile.GetIndex(warehouseClientBase.transform.position)))
		{
			warehouseClientBase._manualWarehouse = null;
		}
		else
		{
			warehouseClientBase._manualWarehouse = _manualWarehouse;
		}
	}

	public bool HasDistributorForProduct(ProductDefinition product)
	{
		// True only when a distributor for the product has free space for it at this moment.
		if (!_distributorsByProduct.TryGetValue(product, out var value))
		{
			return false;
		}
		foreach (ProductDistributor item in value)
		{
			if (item.storage.FreeSpace(product) > 0)
			{
				return true;
			}
		}
		return false;
	}

	protected override void Awake()
	{
		base.Awake();
		logistics.optionsChanged += LogisticsOptionsChanged;
	}

	protected virtual void OnDestroy()
	{
		logistics.optionsChanged -= LogisticsOptionsChanged;
		foreach (List<ProductDistributor> value in _distributorsByProduct.Values)
		{
			ListPool<ProductDistributor>.Return(value);
		}
	}

	private void LogisticsOptionsChanged(ILogisticsUser sender, LogisticsUserOptions options)
	{
		// Turning auto-warehouse on re-adds road paths to every in-range warehouse, and turning it
		// off clears errors. The component's enabled state follows the option.
		bool autoWarehouse = (options & LogisticsUserOptions.AUTO_WH) != 0;
		if (autoWarehouse)
		{
			foreach (Warehouse item in warehousesInRange)
			{
				transport.AddPath(item.logistics, ConnectivityNetworks.Road);
			}
		}
		else
		{
			errors.Clear();
		}
		base.enabled = autoWarehouse;
	}

	protected bool GetPath(bool from, out List<int> path)
	{
		path = null;
		// With no warehouse, path stays null and false is returned; from picks the direction of
		// the path.
		if (!warehouse)
		{
			return false;
		}
		if (from)
		{
			return transport.TryGetPathFrom(warehouse.logistics, ConnectivityNetworks.Road, out path);
		}
		return transport.TryGetPath(warehouse.logistics, ConnectivityNetworks.Road, out path);
	}

	public virtual void OnBuilt(Building building)
	{
		foreach (Warehouse item in _warehousesInRange)
		{
			// Once built, each warehouse in range refreshes its pull operations for this client.
			item.UpdateAllOperations(this, Warehouse.Operation.PULL);
		}
	}

	protected int CountNeededAmountCommon(Product product, bool infiniteCycles, int cycles, bool hasAllNeededProducts)
	{
		int needed;
		// Infinite cycles start from int.MaxValue; the subtraction of stock and the free-space cap
		// below bound it.
		if (infiniteCycles)
		{
			needed = int.MaxValue;
		}
		else
		{
			if (cycles <= 0)
			{
				// With zero or negative cycles nothing is requested, even before counting stock.
				return 0;
			}
			// Per-cycle need times cycles; a module owner multiplies by module count, then
			// subtracts one amount per module passing the state flag check. Without modules, one
			// amount is subtracted when all needed products are already held.
			needed = cycles * product.amount;
			if ((bool)building.moduleOwner)
			{
				needed *= building.moduleOwner.moduleCount;
				foreach (Module module in building.moduleOwner.modules)
				{
					if (module.building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking))
					{
						needed -= product.amount;
					}
				}
			}
			else if (hasAllNeededProducts)
			{
				needed -= product.amount;
			}
		}
		// Subtracts current stock, caps at free space and floors at zero. Example: 3 cycles of 2
		// with no modules gives 6; with 1 stored it is 5, and with 4 free it is 4.
		needed -= storage.Count(product.definition, false, false);
		needed = Mathf.Min(needed, storage.FreeSpace(product.definition));
		return Mathf.Max(0, needed);
	}
}

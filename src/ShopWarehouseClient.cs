/*
 * Warehouse client for a shop that only pulls: its needed products mirror the shop's demand for
 * each sold product, as seen by the owner of the warehouse building. The list is rebuilt from
 * pooled Product objects whenever the shop raises its demand-updated event, which is subscribed in
 * Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public class ShopWarehouseClient : WarehouseClientBase, IWarehousePullPredictor
{
	private LazyComponentRef<Shop> _shop;

	[SerializeField]
	[SavegameSerialized]
	private int _cycles = 2;

	private List<Product> _neededProducts = new List<Product>();

	public override int cycles
	{
		get
		{
			return _cycles;
		}
		set
		{
			// Unlike the recipe client, the value is stored unclamped.
			_cycles = value;
		}
	}

	public override bool canPush => false;

	public override bool canPull => true;

	public Shop shop => _shop.Get(this);

	private IActor warehouseOwner => warehouse?.building.buildingOwner;

	private void OnDemandUpdated()
	{
		UpdateNeededProducts();
	}

	private void UpdateNeededProducts()
	{
		// Old entries go back to the Product pool before the list is cleared and refilled with one
		// entry per sold product.
		foreach (Product neededProduct in _neededProducts)
		{
			Product.Return(neededProduct);
		}
		_neededProducts.Clear();
		foreach (ProductDefinition soldProduct in shop.sold)
		{
			int demand = shop.GetDemand(soldProduct, warehouseOwner);
			Product neededProduct = Product.Create(soldProduct, demand);
			_neededProducts.Add(neededProduct);
		}
	}

	public override bool CanBeDiscovered(IActor owner)
	{
		return true;
	}

	public override ReadOnlyList<Product> GetNeededProducts()
	{
		return new ReadOnlyList<Product>(_neededProducts);
	}

	public override int CountNeededAmount(Product ingredient)
	{
		return CountNeededAmountCommon(ingredient, infiniteCycles, cycles, HasEnoughOf(ingredient));
	}

	protected bool HasEnoughOf(Product product)
	{
		int amount = storage.Count(product.definition);
		// Enough means stock meets demand; for example, 12 stored against a demand of 12 counts as
		// enough.
		return amount >= shop.GetDemand(product.definition, warehouseOwner);
	}

	public override void WriteMySettingsTo(object other)
	{
		base.WriteMySettingsTo(other);
		ShopWarehouseClient shopWarehouseClient = (ShopWarehouseClient)other;
		shopWarehouseClient.cycles = cycles;
	}

	public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
	{
		ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);
		if (shop == null)
		{
			return preAlloc;
		}
		// Each sold product is predicted at its current demand, repeating at the settlement's
		// consumption interval.
		int consumeProductsInterval = settlement.config.growth.consumeProductsInterval;
		foreach (ProductDefinition item in shop.sold)
		{
			preAlloc.Add(new PredictedRecurringTransport
			{
				amount = shop.GetDemand(item, warehouseOwner),
				daysInterval = consumeProductsInterval,
				definition = item
			});
		}
		return preAlloc;
	}

	protected override void Awake()
	{
		base.Awake();
		shop.demandUpdatedEvent += OnDemandUpdated;
	}

	protected override void OnDestroy()
	{
		shop.demandUpdatedEvent -= OnDemandUpdated;
		base.OnDestroy();
	}
}

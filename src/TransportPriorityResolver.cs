/*
 * Decides whether one way of moving a product must hold back because a way ranked ahead of it
 * still has demand for that product. The ranking lives in _transportOrder. It is rebuilt when the
 * building is created and whenever game options are applied, from the owner's
 * ITransportPriorityOverride if it has one, otherwise from the global option. IsTransportBlocked
 * walks the ways ranked ahead of the asked one and asks each check whether demand remains. The
 * checks cover the manual providers, the automatic warehouse or distributor, and the logistic
 * network endpoint.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata;

public class TransportPriorityResolver : BuildingBehaviour, IBuildingCreatedCallbackReceiver
{
	public enum TransportType
	{
		MANUAL,
		AUTO,
		LOGISTIC
	}

	/// <summary>
	/// Transport types from highest to lowest priority. It stays empty until UpdateTransportOrder
	/// runs, or if the priority matches no case, and while empty nothing is ever reported as
	/// blocked.
	/// </summary>
	private List<TransportType> _transportOrder = new List<TransportType>();

	private List<IManualProductProvider> _manualProductProviders;

	private List<IWarehouseClient> _warehouseClients = new List<IWarehouseClient>();

	private LazyComponentRef<Warehouse> _warehouse;

	private LazyComponentRef<ProductDistributor> _distributor;

	private LazyComponentRef<LogisticNetworkEndpoint> _logisticEndpoint;

	private Warehouse warehouse => _warehouse.Get(this);

	private ProductDistributor distributor => _distributor.Get(this);

	private LogisticNetworkEndpoint logisticEndpoint => _logisticEndpoint.Get(this);

	private void Awake()
	{
		_manualProductProviders = new List<IManualProductProvider>();
		// Providers are gathered once here from this GameObject; providers added later are not
		// seen by CheckManual.
		GetComponents(_manualProductProviders);
		// The subscription is to a static event, so OnDestroy must remove it or a destroyed
		// resolver would keep being called.
		GameOptions.GameOptionsApplied += UpdateTransportOrder;
	}

	private void OnDestroy()
	{
		GameOptions.GameOptionsApplied -= UpdateTransportOrder;
	}

	public bool IsTransportBlocked(ProductDefinition product, TransportType type)
	{
		// Starts just above the asked type and walks up to the highest rank, stopping at the first
		// check with demand. Example: for the order LOGISTIC, MANUAL, AUTO, asking about AUTO
		// checks MANUAL and then LOGISTIC. The top-ranked type, or a type missing from the list
		// (IndexOf gives -1), runs no iterations and returns false.
		for (int i = _transportOrder.IndexOf(type) - 1; i >= 0; i--)
		{
			if (CheckTransportType(product, _transportOrder[i]))
			{
				return true;
			}
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool CheckTransportType(ProductDefinition product, TransportType type)
	{
		return type switch
		{
			TransportType.MANUAL => CheckManual(product), 
			TransportType.AUTO => CheckAuto(product), 
			TransportType.LOGISTIC => CheckLogistic(product), 
			_ => false, 
		};
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool CheckManual(ProductDefinition product)
	{
		// Manual has demand as soon as one provider has an unsatisfied consumer; with no providers
		// it has none.
		foreach (IManualProductProvider manualProductProvider in _manualProductProviders)
		{
			if (!manualProductProvider.AllConsumersSatisfied(product))
			{
				return true;
			}
		}
		return false;
	}

	private bool CheckAuto(ProductDefinition product)
	{
		// A warehouse takes precedence, so a building with both a warehouse and a distributor only
		// consults the warehouse.
		if ((bool)warehouse)
		{
			return CheckWarehouse(product);
		}
		if ((bool)distributor)
		{
			return CheckProductDistributor(product);
		}
		return false;
	}

	private bool CheckWarehouse(ProductDefinition product)
	{
		// The buffer is shared across calls, so it is cleared first to drop clients from the
		// previous check without allocating.
		_warehouseClients.Clear();
		warehouse.GetClients(Warehouse.Operation.PULL, _warehouseClients);
		foreach (IWarehouseClient warehouseClient in _warehouseClients)
		{
			if (!warehouseClient.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
			{
				continue;
			}
			foreach (Product neededProduct in warehouseClient.GetNeededProducts())
			{
				// A client counts only if it needs this exact product, the warehouse accepts the
				// pull under transport-priority validation, and the client still needs more than
				// zero.
				if ((object)neededProduct.definition == product && warehouse.AcceptsPull(warehouseClient.building, neededProduct.definition, Warehouse.AutoWhOperationValidation.USE_TRANSPORT_PRIORITY) && warehouseClient.CountNeededAmount(neededProduct) > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool CheckProductDistributor(ProductDefinition product)
	{
		if (!distributor.distributedProducts.Contains(product))
		{
			return false;
		}
		// The list comes from ListPool and is returned on both exit paths below.
		List<RecipeUser> targetsWithinRange = distributor.GetTargetsWithinRange();
		foreach (RecipeUser item in targetsWithinRange)
		{
			// Targets with no current recipe, or that the user disabled, cannot need anything and
			// are skipped.
			if (!item.currentRecipe || !item.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
			{
				continue;
			}
			foreach (Product ingredient in item.currentRecipe.ingredients)
			{
				if (ingredient.definition == product && distributor.NeedsToDistribute(ingredient.definition, item))
				{
					ListPool<RecipeUser>.Return(targetsWithinRange);
					return true;
				}
			}
		}
		ListPool<RecipeUser>.Return(targetsWithinRange);
		return false;
	}

	private bool CheckLogistic(ProductDefinition product)
	{
		// Logistic demand requires an endpoint with pull enabled; the owner's logistic network
		// then decides whether that endpoint serves any request for the product.
		if ((bool)logisticEndpoint && !logisticEndpoint.isPullDisabled)
		{
			return building.GetOwner().logisticNetwork.IsEndpointServingAnyRequest(logisticEndpoint, product);
		}
		return false;
	}

	private void UpdateTransportOrder()
	{
		// Cleared first, so after a matching case the list holds exactly three entries.
		_transportOrder.Clear();
		switch (GetTransportPriority())
		{
		case TransportPriority.MAN_LN_AWH:
			_transportOrder.Add(TransportType.MANUAL);
			_transportOrder.Add(TransportType.LOGISTIC);
			_transportOrder.Add(TransportType.AUTO);
			break;
		case TransportPriority.MAN_AWH_LN:
			_transportOrder.Add(TransportType.MANUAL);
			_transportOrder.Add(TransportType.AUTO);
			_transportOrder.Add(TransportType.LOGISTIC);
			break;
		case TransportPriority.LN_MAN_AWH:
			_transportOrder.Add(TransportType.LOGISTIC);
			_transportOrder.Add(TransportType.MANUAL);
			_transportOrder.Add(TransportType.AUTO);
			break;
		case TransportPriority.LN_AWH_MAN:
			_transportOrder.Add(TransportType.LOGISTIC);
			_transportOrder.Add(TransportType.AUTO);
			_transportOrder.Add(TransportType.MANUAL);
			break;
		case TransportPriority.AWH_MAN_LN:
			_transportOrder.Add(TransportType.AUTO);
			_transportOrder.Add(TransportType.MANUAL);
			_transportOrder.Add(TransportType.LOGISTIC);
			break;
		case TransportPriority.AWH_LN_MAN:
			_transportOrder.Add(TransportType.AUTO);
			_transportOrder.Add(TransportType.LOGISTIC);
			_transportOrder.Add(TransportType.MANUAL);
			break;
		}
	}

	private TransportPriority GetTransportPriority()
	{
		// An override on the owner wins over the global game option.
		if (building.GetOwner().Get<ITransportPriorityOverride>() is ITransportPriorityOverride transportPriorityOverride && !ReferenceEquals(transportPriorityOverride, null))
		{
			return transportPriorityOverride.GetTransportPriority();
		}
		return GameOptions.transportPriority;
	}

	public void OnCreated(Building building)
	{
		// Builds the first order; Awake does not, so until this runs IsTransportBlocked returns
		// false.
		UpdateTransportOrder();
	}
}

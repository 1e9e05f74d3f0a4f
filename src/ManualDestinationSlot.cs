/*
 * Holds one manual delivery route from the owning manager's building: a destination, a product, a
 * source, pause state, limits at source and destination, and the transport requests still in
 * flight. The destination, product and source setters raise change events carrying the previous
 * value, and only when the value really changes. Distance and dispatch cost are computed on demand
 * through the manager, and Clear cancels outstanding requests before resetting the route.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata;

[Serializable]
[SavegameSpecialSerialized(SavegameHandling.Serialize, typeof(ManualDestinationSlot))]
public class ManualDestinationSlot
{
	[SavegameSerialized]
	public ManualDestinationManager destinationManager;

	public TransportError validationError;

	[SavegameSerialized]
	public bool paused;

	[SavegameSerialized]
	private BuildingLogistics _destination;

	[SavegameSerialized]
	private ManualDestinationSource _source;

	[SavegameSerialized]
	private ProductDefinition _product;

	[SavegameSerialized]
	private bool _waitTillVehicleFull;

	[SavegameSerialized]
	private int _minStoredAtSource;

	/// <summary>
	/// Handles of requests issued for this slot that are still outstanding; Clear asks the manager
	/// to cancel them.
	/// </summary>
	[SavegameSerialized]
	public List<TransportRequestHandle> activeRequests = new List<TransportRequestHandle>();

	public BuildingLogistics origin => destinationManager.logistics;

	public BuildingLogistics destination
	{
		get
		{
			return _destination;
		}
		set
		{
			// The old destination is kept so its onAcceptedUpdated handler can be removed and so
			// it can be passed to destinationChanged listeners; Unity object truthiness also
			// treats destroyed objects as absent.
			if (_destination != value)
			{
				BuildingLogistics destination = _destination;
				_destination = value;
				if ((bool)destination)
				{
					destination.onAcceptedUpdated -= OnDestinationAcceptedProductsChanged;
				}
				if ((bool)value)
				{
					value.onAcceptedUpdated += OnDestinationAcceptedProductsChanged;
				}
				this.destinationChanged?.Invoke(this, destination);
			}
		}
	}

	public ManualDestinationSource source
	{
		get
		{
			return _source;
		}
		set
		{
			if (_source != value)
			{
				ManualDestinationSource source = _source;
				_source = value;
				this.sourceChanged?.Invoke(this, source);
			}
		}
	}

	public int distance
	{
		get
		{
			// Zero both when no destination is set and when the transport has no path yet;
			// otherwise the path is measured on the slot's network.
			if (!(destination != null))
			{
				return 0;
			}
			NetworkManager networkForSlot = destinationManager.GetNetworkForSlot(this);
			if (!destinationManager.GetTransportForSlot(this).TryGetPath(destinationManager.GetDestinationForSlot(this), networkForSlot, out var path))
			{
				return 0;
			}
			return networkForSlot.CalculateDistance(path);
		}
	}

	public float dispatchCost
	{
		get
		{
			if (!(destination != null))
			{
				return 0f;
			}
			return destinationManager.GetPredictedVehicleDispatchCost(this);
		}
	}

	public ProductDefinition product
	{
		get
		{
			return _product;
		}
		set
		{
			if (_product != value)
			{
				ProductDefinition product = _product;
				_product = value;
				this.productChanged?.Invoke(this, product);
			}
		}
	}

	public bool hasValidDestinationAndProduct => (bool)destination && (bool)product;

	/// <summary>
	/// Max number of items accepted at the destination. It's deducted from the storage limits at the moment of query.
	/// </summary>
	public int maxAcceptedAtDestination => destination?.productStorage.GetMaxAccepted(product) ?? 0;

	/// <summary>
	/// Min amount to keep stored at the source.
	/// </summary>
	public int minStoredAtSource
	{
		get
		{
			return _minStoredAtSource;
		}
		set
		{
			// Negative inputs become 0; int.MaxValue is the value that sourceKeepsAll reads as
			// keeping everything.
			_minStoredAtSource = Mathf.Max(0, value);
		}
	}

	/// <summary>
	/// Check to disable the max at destination.
	/// </summary>
	public bool destinationAcceptsInfiniteAmount => maxAcceptedAtDestination == 0;

	/// <summary>
	/// Check to disable the min remaining at source.
	/// </summary>
	public bool sourceKeepsAll => minStoredAtSource == int.MaxValue;

	public bool hasError => TransportError.IsError(validationError);

	public bool canWaitTillVehicleFull => destinationManager.canWaitTillVehicleFull;

	/// <summary>
	/// Enables/Disables waiting till the vehicle is full.
	/// </summary>
	public bool waitTillVehicleFull
	{
		get
		{
			return _waitTillVehicleFull;
		}
		set
		{
			_waitTillVehicleFull = value;
		}
	}

	public event Action<ManualDestinationSlot, BuildingLogistics> destinationChanged;

	public event Action<ManualDestinationSlot, ProductDefinition> productChanged;

	public event Action<ManualDestinationSlot, ManualDestinationSource> sourceChanged;

	public event Action<ManualDestinationSlot> destinationAcceptedProductsChanged;

	private void OnDestinationAcceptedProductsChanged()
	{
		this.destinationAcceptedProductsChanged?.Invoke(this);
	}

	/// <summary>
	/// Passing clearProduct as false keeps the product and resets only the route;
	/// waitTillVehicleFull goes back to the game option default rather than to false.
	/// </summary>
	public void Clear(bool clearProduct = true)
	{
		// Requests are cancelled while the destination is still set, before the destination setter
		// detaches its handler and raises destinationChanged.
		destinationManager.CancelSlotRequests(this, destinationManager.GetTransportForSlot(this));
		destination = null;
		paused = false;
		_waitTillVehicleFull = GameOptions.autoWaitTillFull;
		if (clearProduct)
		{
			product = null;
		}
	}

	/// <summary>
	/// Checks if the destination still accepts the product.
	/// </summary>
	public bool DestinationAcceptsProduct()
	{
		// A max of 0 means no limit. Otherwise, for example, 40 stored against a max of 50 accepts
		// more, while 50 of 50 does not.
		if (!destinationAcceptsInfiniteAmount)
		{
			return destination.storage.Count(product) < maxAcceptedAtDestination;
		}
		return true;
	}

	public void WriteMySettingsTo(ManualDestinationSlot otherSlot)
	{
		// Backing fields are written directly, so no change events fire on the other slot and its
		// destination's onAcceptedUpdated subscription is left as it was; source and active
		// requests are not copied.
		otherSlot.paused = paused;
		otherSlot._destination = _destination;
		otherSlot._product = _product;
		otherSlot._minStoredAtSource = _minStoredAtSource;
		otherSlot._waitTillVehicleFull = _waitTillVehicleFull;
	}
}

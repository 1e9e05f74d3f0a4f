/*
 * Base for building components that make transport requests on a timer. On each custom update, an
 * enabled building ticks a random interval, and when it fires the subclass issues its requests.
 * Validation checks queue capacity, path availability and reservations, and records at most one
 * error per validation. Dispatch cost prediction resolves the path, dispatcher and vehicle prefab
 * before asking the payment handler.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

[SavegameEntityComponent(SavegameHandling.EntityComponentOwnedByEntityOrSettlementPrefab, SavegameHandling.EntityComponentOwnedByEntityOrSettlementPrefab)]
public abstract class TransportManagerUser : BuildingBehaviour, ITransportErrorProvider, ICustomUpdateble
{
	[Tooltip("Performance tuning only! Use maxDispatchedVehiclesDaily to set the number of vehicles dispatched daily.")]
	public RandomAwait interval;

	[SerializeField]
	public TransportRequestPaymentHandlerBehaviour _paymentHandler;

    [GameDataObjectProperty(typeof(TransportErrorType), null)]
    public TransportErrorType pathingError;

	[GameDataObjectProperty(typeof(TransportErrorType), null)]
	public TransportErrorType reservationError;

	[SerializeField]
	private List<TransportError> _errors;

	private LazyComponentRef<JITVehicleFleet> _defaultFleet;

	private LazyComponentRef<VehicleQueue> _vehicleQueue;

	public virtual bool hasErrors => errors.Count > 0;

	public TransportRequestPaymentHandlerBehaviour paymentHandler
	{
		get
		{
			return _paymentHandler;
		}
		set
		{
			_paymentHandler = value;
		}
	}

	protected List<TransportError> errors => _errors;

	protected JITVehicleFleet defaultFleet => _defaultFleet.Get(this);

	protected VehicleQueue vehicleQueue => _vehicleQueue.Get(this);

    public virtual List<TransportError> GetTransportErrors(List<TransportError> preAlloc = null)
    {
        // Errors are appended to the given or pooled list without clearing it first.
        ListPool<TransportError>.GetIfNull(ref preAlloc);
        foreach (TransportError error in errors)
        {
            preAlloc.Add(error);
        }
        return preAlloc;
    }

    protected bool ValidateRequestCommon(TransportRequestHandle request)
    {
        // Errors are reset on each call, so they reflect only the most recently validated request.
        errors.Clear();
        if (!CommonValidation(request, this, out TransportError error))
        {
            if (TransportError.IsError(error))
            {
                errors.Add(error);
            }
            return false;
        }
        return true;
    }

    protected abstract void MakeTransportRequests();

	protected bool CommonValidation(TransportRequestHandle request, object context, out TransportError error)
	{
		return CommonValidation(request, context, vehicleQueue, base.transport, out error);
	}

	protected bool CommonValidation(TransportRequestHandle request, object context, VehicleQueue vehicleQueue, BuildingTransportManager transportManager, out TransportError error)
	{
		error = TransportError.NONE;
		// A full queue rejects the request without recording an error.
		if (vehicleQueue?.IsQueueFull() ?? false)
		{
			return false;
		}
		if (!transportManager.HasPath(request))
		{
			// A missing path triggers a path request when pathingError is configured; an error is
			// produced only if that path cannot be added, and the request is rejected this round
			// either way.
			if ((bool)pathingError && !transportManager.AddPath(request.destination, request.network))
			{
				error = pathingError.CreateError(context);
			}
			return false;
		}
		if (!request.CanReserve(out var senderReserved, out var receiverReserved))
		{
			// Reservation failures become an error only for DELIVER_TO requests where the sender
			// side could not reserve.
			if ((bool)reservationError && request.type == TransportRequestType.DELIVER_TO && !senderReserved)
			{
				error = reservationError.CreateError(context);
			}
			return false;
		}
		return true;
	}

	protected virtual void Awake()
	{
		// The error list is created fresh on Awake, so serialized entries do not carry over.
		_errors = new List<TransportError>();
	}

	protected virtual void OnEnable()
	{
		ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
	}

	public virtual void CustomUpdate()
	{
		if (!base.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
		{
			return;
		}
		// Uses unscaled time, so the request interval does not depend on game speed or pause.
		if (!interval.Tick(Time.unscaledDeltaTime))
		{
			return;
		}
		if (CanMakeTransportRequests())
		{
			MakeTransportRequests();
		}
		
	}

	protected virtual bool CanMakeTransportRequests()
	{
		return base.building.IsStateFlagSet(BuildingStateFlags.UserEnabled);
	}

	/// <summary>
	/// Gets the amount charged for dispatching a vehicle.
	/// </summary>
	public float GetPredictedVehicleDispatchCost(NetworkManager network, BuildingLogistics destination)
	{
		return GetPredictedVehicleDispatchCostCommon(base.transport, paymentHandler, network, destination);
	}

	protected float GetPredictedVehicleDispatchCostCommon(BuildingTransportManager transportManager, ITransportRequestPaymentHandlerBehaviour payment, NetworkManager network, BuildingLogistics destination)
	{
		// Returns 0 when there is no payment handler, path, dispatcher for the network or vehicle
		// prefab; otherwise the handler prices the fleet's vehicle prefab over the path's network
		// distance.
		if (payment == null)
		{
			return 0f;
		}
		if (!transportManager.TryGetPath(destination, network, out var path))
		{
			return 0f;
		}
		transportManager.TryGetDispatcherForNetwork(network, out var dispatcher);
		if (!dispatcher)
		{
			return 0f;
		}
		Vehicle vehiclePrefab = dispatcher.fleet.vehiclePrefab;
		if (!vehiclePrefab)
		{
			return 0f;
		}
		return payment.GetVehicleDispatchCost(base.logistics, vehiclePrefab, network.CalculateDistance(path), 1);
	}
}

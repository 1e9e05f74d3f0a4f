/*
 * Turns transport requests into tickets and sends fleet vehicles out for the tickets' jobs on a
 * timer. MoveProduct checks fleet capacity, takes a ticket from the pooled ticket manager, records
 * it in _tickets and _dispatchQueue, and lets the subclass fill it with jobs. Once the building is
 * built or the world is ready, CustomUpdate advances a timer whose interval is a day's seconds
 * divided by maxDispatchedVehiclesDaily. Each time the interval elapses, DispatchNextVehicle pulls
 * one vehicle for the first queued job. When a vehicle returns, the ticket that sent it is
 * finished and pooled once no jobs or vehicles remain; cancellation goes through OnTicketCanceled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static ProjectAutomata.TimeManager;

namespace ProjectAutomata
{

// VehicleDispatcher processes logistic requests using Just-In-Time transportation.
//
// To start a transportation request, call the `DeliverTo` or `PickUpFrom` methods.
// Each request creates a ticket that is queued for dispatching; subclasses set up the ticket's jobs.
// The dispatcher pulls a vehicle from its fleet for each queued job, dispatching at most
// `maxDispatchedVehiclesDaily` vehicles per in-game day.
// A ticket is done when all of its jobs have been dispatched and all of its vehicles have returned.
//
[SavegameEntityComponent]
public abstract class VehicleDispatcher : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, ICustomUpdateble
{
    /// <summary>
    /// Raised when a ticket is marked DONE or is canceled, just before it goes back to the pool.
    /// </summary>
    public event Action<VehicleDispatcher, VehicleDispatchTicketHandle> ticketHandled;
    public event Action<VehicleDispatcher, VehicleDispatchTicketHandle, Vehicle> vehicleDispatched;

    public JITVehicleFleet fleet;
    public Stat vehicleTripsStat;

    /// <summary>
    /// Also the divisor of dispatchInterval: with 2, one vehicle leaves every half day.
    /// </summary>
    public float maxDispatchedVehiclesDaily = 1;

    [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
    public AnalysisItemDefinition dispatchCountAnalysisItemDef;

    /// <summary>
    /// Counted up by each dispatch, then logged and reset in OnMonthEnd.
    /// </summary>
    [SavegameSerialized] protected int _dispatchedVehicleCountThisMonth;

    /// <summary>
    /// _tickets keeps each ticket until it is canceled or finished; _dispatchQueue keeps, in
    /// arrival order, those still being dispatched.
    /// </summary>
    [SavegameSerialized] protected List<VehicleDispatchTicketHandle> _tickets = new List<VehicleDispatchTicketHandle>();
    [SavegameSerialized] protected List<VehicleDispatchTicketHandle> _dispatchQueue = new List<VehicleDispatchTicketHandle>();

    public ReadOnlyList<VehicleDispatchTicketHandle> tickets => new ReadOnlyList<VehicleDispatchTicketHandle>(_tickets);
    public ReadOnlyList<VehicleDispatchTicketHandle> dispatchQueue => new ReadOnlyList<VehicleDispatchTicketHandle>(_dispatchQueue);

    public int pendingJobCount
    {
        get
        {
            int count = 0;
            foreach (var ticket in _dispatchQueue)
            {
                count += ticket.jobsQueued;
            }
            return count;
        }
    }

    /// <summary>
    /// Idle vehicles not yet claimed by queued jobs: 5 idle and 3 queued jobs leave 2. The result
    /// is not clamped at zero.
    /// </summary>
    public int availableVehicles => fleet.inactiveVehicleCount - pendingJobCount;

    [SavegameSerialized] protected float _dispatchTimer;
    /// <summary>
    /// Set by OnBuilt or OnWorldBecameReady; CustomUpdate does nothing until then.
    /// </summary>
    private bool _ready = false;
	private LazyComponentRef<VehicleQueue> _vehicleQueue;
	private VehicleQueue vehicleQueue => _vehicleQueue.Get(this);

    public void OnBuilt(Building building)
    {
        _ready = true;
    }

    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
        _ready = true;
    }

#region Request Ticket Methods

    /// <summary>
    /// With 2 available vehicles that each carry 10 of the product, the limit is 20.
    /// </summary>
    public int GetMaxAmountForMove(ProductDefinition product) {
        if (fleet.infiniteAmount) {
            return int.MaxValue;
        } else {
            return availableVehicles * fleet.GetVehicleCapacity(product);
        }
    }

    public bool DeliverTo(ProductDefinition product, int amount, BuildingLogistics target,
                          List<int> pathToTarget, List<int> pathFromTarget, out VehicleDispatchTicketHandle ticket)
    {
        return MoveProduct(product, amount, target, pathToTarget, pathFromTarget, TransportOperation.DELIVER_TO, out ticket);
    }

    public bool PickUpFrom(ProductDefinition product, int amount, BuildingLogistics target,
                           List<int> pathToTarget, List<int> pathFromTarget, out VehicleDispatchTicketHandle ticket)
    {
        return MoveProduct(product, amount, target, pathToTarget, pathFromTarget, TransportOperation.PICKUP_FROM, out ticket);
    }

    protected abstract void SetupTicket(VehicleDispatchTicketHandle ticket, ProductDefinition product, int amount, BuildingLogistics target,
                                        List<int> originToDestinationPath, List<int> destinationToOriginPath, TransportOperation operation);

    private bool MoveProduct(ProductDefinition product, int amount, BuildingLogistics target,
                             List<int> originToDestinationPath, List<int> destinationToOriginPath,
                             TransportOperation operation,
                             out VehicleDispatchTicketHandle ticket)
    {
        ticket = VehicleDispatchTicketHandle.INVALID;
        // A request above the limit fails without creating a ticket, leaving ticket as INVALID.
        if (GetMaxAmountForMove(product) < amount) {
            return false;
        }

        // create ticket
        ticket = ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance.GetHandle();
        ticket.InitializeTicket(this);

        // add ticket to records and queue
        _tickets.Add(ticket);
        // The ticket is recorded and queued first, then SetupTicket adds its jobs.
        _dispatchQueue.Add(ticket);

        // setup ticket in subclass
        SetupTicket(ticket, product, amount, target, originToDestinationPath, destinationToOriginPath, operation);

        return true;
    }

    public void OnTicketCanceled(VehicleDispatchTicketHandle ticket)
    {
        // Unknown tickets are logged and not returned to the pool.
        if (!_tickets.Remove(ticket))
        {
            Debug.LogError($"Invoked clean up for unknown ticket. {ticket}");
            return;
        }

        // A ticket missing from the queue is accepted when it has no queued jobs, since
        // DispatchNextVehicle drops tickets once their jobs are all handed out.
        if (!_dispatchQueue.Remove(ticket))
        {
            if (ticket.jobsQueued > 0)
            {
                Debug.LogError($"Ticket with queued jobs not found in the dispatch queue. {ticket}");
                return;
            }
        }

        ticketHandled?.Invoke(this, ticket);
        ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.ReturnEntity(ticket);
    }

#endregion

#region Dispatching

    private bool UpdateDispatchTimer(float dt)
    {
        _dispatchTimer += dt;
        // Only one interval is subtracted per call. With interval 10, timer 9 and dt 12, the timer
        // reaches 21, one dispatch happens and 11 remains, so the next frame dispatches again.
        if (_dispatchTimer >= dispatchInterval)
        {
            _dispatchTimer -= dispatchInterval;
            return true;
        }

        return false;
    }

    /// <summary>
    /// With 600 seconds per day and 2 vehicles daily, one dispatch every 300 seconds.
    /// </summary>
    private float dispatchInterval => ManagerBehaviour<TimeManager>.instance.secondsPerDay / maxDispatchedVehiclesDaily;

    private void DispatchNextVehicle()
    {
        // Loops only to skip invalid or emptied tickets at the head; a real dispatch returns after
        // one vehicle.
        while (_dispatchQueue.Count > 0)
        {
            var ticket = _dispatchQueue[0];

            // validate ticket
            if (!ticket.IsValidHandle)
            {
                Debug.LogError($"Dispatching Invalid ticket: {ticket}", this);
                _dispatchQueue.RemoveAt(0);
                continue;
            }

            // start dispacthing ticket
            ticket.state = VehicleDispatchTicketState.DOING;

            // get next job
            var job = ticket.DequeueJob();

            // ticket queue is empty, remove it
            if (job == null)
            {
                // The ticket leaves the queue but stays in _tickets until its vehicles return.
                _dispatchQueue.RemoveAt(0);
                continue;
            }

            // pull a vehicle and setup the job
            var vehicle = fleet.PullVehicle();
            // Unity's bool check: with no vehicle, an error is logged and this tick ends.
            if (!vehicle)
            {
                Debug.LogError("No vehicle available for next job.");
                return;
            }
            vehicle.ExecuteJob(job);
            // Registering lets OnVehicleReturned match the vehicle back to this ticket.
            ticket.RegisterVehicle(vehicle);

            // log jit delivery dispatch
            ++_dispatchedVehicleCountThisMonth;

            // register active vehicle
            vehicleQueue?.Queue(vehicle, VehicleQueueType.DISPATCH);
            vehicleDispatched?.Invoke(this, ticket, vehicle);

            if (ticket.jobsQueued == 0)
            {
                // A ticket whose last job just left is dropped from the queue at once.
                _dispatchQueue.RemoveAt(0);
            }
            return;  // dispatch one vehicle per tick
        }
    }

    private void OnVehicleReturned(Vehicle vehicle)
    {
        // iterate backwards allowing removal of ticket elements from list
        for (int i = _tickets.Count - 1; i >= 0; --i)
        {
            var ticket = _tickets[i];
            // True only for tickets that listed this vehicle.
            var vehicleRegistered = ticket.DeregisterVehicle(vehicle);

            if (vehicleRegistered)
            {
                // A ticket ends only when no jobs wait and every vehicle it sent is back.
                if (ticket.jobsQueued == 0 && ticket.dispatchedVehicles.Count == 0)
                {
                    _tickets.RemoveAt(i);

                    // Only a ticket that reached DOING is marked DONE and announced; others go
                    // back to the pool without the event.
                    if (ticket.state == VehicleDispatchTicketState.DOING)
                    {
                        ticket.state = VehicleDispatchTicketState.DONE;
                        ticketHandled?.Invoke(this, ticket);
                    }
                    ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.ReturnEntity(ticket);
                }
            }
        }

        // log
        vehicleTripsStat?.SetValue(1.0f, allowOverflow: true, allowUnderflow: true);
    }

    private void OnMonthEnd(GameDate gd)
    {
        // Logging is skipped when analysis or the item definition is missing, but the counter
        // still resets every month.
        if (analysis && dispatchCountAnalysisItemDef)
        {
            analysis.LogAnalysisData(dispatchCountAnalysisItemDef, _dispatchedVehicleCountThisMonth);
        }
        _dispatchedVehicleCountThisMonth = 0;
    }

#endregion // Dispatching

#region GameObject Lifetime Methods

    private void Awake()
    {
        if (!fleet)
        {
            Debug.LogWarning($"{nameof(JITVehicleFleet)} ref unassigned in {gameObject.name}.");
            // Falls back to a fleet on the same GameObject.
            fleet = GetComponent<JITVehicleFleet>();
        }

        analysis?.InitializeAnalysisItemDefUsage(dispatchCountAnalysisItemDef);

        ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        // Both subscriptions are undone in OnDestroy.
        fleet.onVehicleReturned += OnVehicleReturned;
    }

    protected virtual void OnEnable() {
        ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
    }

    private void OnDestroy()
    {
        for (int i = _dispatchQueue.Count - 1; i >= 0; --i)
        {
            // Every queued ticket is canceled, then every recorded ticket goes back to the pool.
            _dispatchQueue[i].Cancel();
        }

        _dispatchQueue.Clear();

        foreach (var ticket in _tickets)
        {
            ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.
                ReturnEntity(ticket);
        }

        if (fleet)
        {
            fleet.onVehicleReturned -= OnVehicleReturned;
        }

        if (ManagerBehaviour<TimeManager>.instance)
        {
            ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
        }
    }

#endregion // GameObject Lifetime Methods

    public void CustomUpdate()
    {
        if (!_ready) return;

        // The timer keeps running while the vehicle queue is full, up to one interval, so a
        // dispatch becomes due as soon as the queue has room.
        if (IsVehicleQueueFull())
        {
            _dispatchTimer = Mathf.Min(_dispatchTimer + Time.deltaTime, dispatchInterval);
        }
        else if (UpdateDispatchTimer(Time.deltaTime))
        {
            // Otherwise the timer advances with scaled Time.deltaTime, and at most one vehicle
            // leaves per call.
            DispatchNextVehicle();
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private bool IsVehicleQueueFull()
    {
        var b = vehicleQueue;
        // Having no vehicle queue counts as not full.
        return (b?.IsQueueFull() ?? default(bool?)).GetValueOrDefault();
    }

    [ContextMenu("Initialize Fleet")]
    public void InitializeFleet()
    {
        fleet = GetComponent<JITVehicleFleet>();
    }
}
}

/*
 * Queues transport requests for a building and, on every custom late update, validates them and
 * hands them to the vehicle dispatcher attached for the request's network. A request goes from
 * _requestQueue into _requestsBeingHandled when dispatched. Two mirrored request/ticket
 * dictionaries and a per-destination list let completion callbacks, cancellations and building
 * destruction find the same request and release it through CleanUp. A path cache holds paths
 * between this building and its destinations and refreshes one cached path per late update. Awake
 * builds every collection and subscribes to dispatcher and building events, so it must run before
 * any request is enqueued; the savegame hooks flatten the mappings into lists and rebuild them
 * after load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace ProjectAutomata
{

    [SavegameEntityComponent]
    public class BuildingTransportManager : BuildingBehaviour, ICustomLateUpdatable, IPathfindingDebuggable
    {
        /// <summary>
        /// Logged both when a completed-deliveries callback and when a DONE handled ticket have no
        /// matching request.
        /// </summary>
        private const string INVALID_TICKET_TO_REQUEST_MAPPING_ERROR = "Invalid Dispatch Ticket to Transport Request mapping.";

        /// <summary>
        /// Chooses the recalculation flag that CustomLateUpdate passes to the path cache through
        /// shouldRecalcPaths.
        /// </summary>
        public enum PathRecalHandling
        {
            NEVER_RECALC,
            RECALC,
            RECALC_ONLY_IF_PLAYER_OWNED,
        }

        public PathRecalHandling pathRecalc = PathRecalHandling.RECALC_ONLY_IF_PLAYER_OWNED;

        /// <summary>
        /// Requests waiting for dispatch; CustomLateUpdate empties this list completely on every
        /// call.
        /// </summary>
        [SavegameSerialized]
        private List<TransportRequestHandle> _requestQueue;

        /// <summary>
        /// Requests taken from the queue for dispatch; CleanUp removes them only when it is given a
        /// valid ticket.
        /// </summary>
        [SavegameSerialized]
        private List<TransportRequestHandle> _requestsBeingHandled;

        // Both directions for easy lookup.
        private Dictionary<TransportRequestHandle, VehicleDispatchTicketHandle> _requestToTicket;
        private Dictionary<VehicleDispatchTicketHandle, TransportRequestHandle> _ticketToRequest;

        // For quick cleanup when a building was deconstructed.
        private Dictionary<Building, List<TransportRequestHandle>> _destinationToRequestList;

        /// <summary>
        /// Snapshot of cached paths walked one entry per late update; it is refilled from the cache
        /// once the walk reaches its end.
        /// </summary>
        private List<CachedPath> _cachedPathsToUpdate = new List<CachedPath>();
        private PathCache _pathCache;

        private Dictionary<NetworkManager, VehicleDispatcher> _networkToDispatcher;

        /// <summary>
        /// Next entry of _cachedPathsToUpdate to refresh.
        /// </summary>
        private int _updatePathIndex = 0;

        // Savegame
        [SavegameSerialized]
        private List<VehicleDispatchTicketHandle> _savegameDispatchTickets = new List<VehicleDispatchTicketHandle>();

        [SavegameSerialized]
        private List<TransportRequestHandle> _savegameTransportRequests = new List<TransportRequestHandle>();

        /// <summary>
        /// Maps each request to the Guid of its destination building, because building references
        /// are saved through GuidMapper rather than directly.
        /// </summary>
        [SavegameSerialized]
        private Dictionary<TransportRequestHandle, Guid> _savegameDestinationToRequest;

        /// <summary>
        /// Created once in Awake so subscribing and unsubscribing on tickets use one delegate
        /// instance without allocating a new one each time.
        /// </summary>
        private Action<VehicleDispatchTicketHandle> _onTicketDeliveriesCompletedDelegate;

        /// <summary>
        /// RECALC gives true, NEVER_RECALC gives false, and RECALC_ONLY_IF_PLAYER_OWNED gives true
        /// only while the building's owner is the local player.
        /// </summary>
        private bool shouldRecalcPaths { get { return pathRecalc == PathRecalHandling.RECALC || (pathRecalc == PathRecalHandling.RECALC_ONLY_IF_PLAYER_OWNED && building.GetOwner() == Player.localPlayer); } }

        public event Action<BuildingTransportManager, TransportRequestHandle> requestValidationFailed;

        public event Action<BuildingTransportManager, TransportRequestHandle, VehicleDispatchTicketState> requestHandled;

        public event Action<BuildingTransportManager, TransportRequestHandle> deliveriesCompleted;

        public event Action<BuildingTransportManager, TransportRequestHandle, Vehicle, float> paidForDispatch;

        /// <summary>
        /// Takes a pooled request handle, fills every field, marks it NEW and queues it through the
        /// overload below; it is dispatched on the next late update.
        /// </summary>
        public TransportRequestHandle EnqueueRequest(
            TransportRequestType type,
            BuildingLogistics origin,
            BuildingLogistics destination,
            NetworkManager network,
            ProductDefinition product,
            int productAmount,
            ITransportRequestValidatorBehaviour validator = null,
            ITransportRequestPaymentHandlerBehaviour paymentHandler = null)
        {
            var transportRequest = ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance.GetHandle();

            transportRequest.status = TransportRequestStatus.NEW;
            transportRequest.type = type;
            transportRequest.origin = origin;
            transportRequest.destination = destination;
            transportRequest.network = network;
            transportRequest.product = product;
            transportRequest.productAmount = productAmount;
            transportRequest.validator = validator;
            transportRequest.paymentHandler = paymentHandler;

            EnqueueRequest(transportRequest);

            return transportRequest;
        }

        /// <summary>
        /// Queues the request, records it under its destination building for fast cancellation, and
        /// registers its path with the cache. The first request for a destination gets a pooled
        /// list that CleanUp returns once the list empties.
        /// </summary>
        public void EnqueueRequest(TransportRequestHandle request)
        {
            _requestQueue.Add(request);

            if (!_destinationToRequestList.TryGetValue(request.destination.building, out var requestList))
            {
                requestList = ListPool<TransportRequestHandle>.Get();
                _destinationToRequestList[request.destination.building] = requestList;
            }

            requestList.Add(request);

            _pathCache.AddPath(request);
        }

        /// <summary>
        /// True while the request is still queued or once it has a dispatch ticket.
        /// </summary>
        public bool HasRequest(TransportRequestHandle request)
        {
            var dispatchTicket = VehicleDispatchTicketHandle.INVALID;

            // The ticket lookup only runs when the request is not in the queue.
            if (!_requestQueue.Contains(request) &&
                !_requestToTicket.TryGetValue(request, out dispatchTicket))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A queued request is removed from the queue and cleaned up with an invalid ticket, so
        /// CleanUp skips the dispatcher side; a dispatched request is found through its ticket,
        /// which CleanUp cancels. A request with neither is logged and left alone.
        /// </summary>
        public void CancelRequest(TransportRequestHandle request)
        {
            var dispatchTicket = VehicleDispatchTicketHandle.INVALID;

            if (!_requestQueue.Remove(request) &&
                !_requestToTicket.TryGetValue(request, out dispatchTicket))
            {
                UnityEngine.Debug.LogError("Invalid Transport Request to Dispatch Ticket mapping.");
                return;
            }

            request.Fail();

            CleanUp(request, dispatchTicket);
        }

        /// <summary>
        /// Walks backwards because each cancellation removes its request from this same list; for
        /// three requests, indices 2, 1 and 0 are visited and none is skipped.
        /// </summary>
        public void CancelRequestsWithDestination(Building building)
        {
            if (!_destinationToRequestList.TryGetValue(building, out var requestList))
            {
                return;
            }

            for (int i = requestList.Count - 1; i >= 0; --i)
            {
                CancelRequest(requestList[i]);
            }
        }

        /// <summary>
        /// Both loops run backwards because cancelling removes the request from the list being
        /// walked, from the queue directly and from the being-handled list inside CleanUp.
        /// </summary>
        public void CancelAllRequests()
        {
            for (int i = _requestQueue.Count - 1; i >= 0; --i)
            {
                CancelRequest(_requestQueue[i]);
            }

            for (int i = _requestsBeingHandled.Count - 1; i >= 0; --i)
            {
                CancelRequest(_requestsBeingHandled[i]);
            }
        }

        /// <summary>
        /// False while the request has no ticket; true once its ticket has moved past NEW.
        /// </summary>
        public bool DidRequestHandlingStart(TransportRequestHandle request)
        {
            if (!_requestToTicket.TryGetValue(request, out var dispatchTicket))
            {
                return false;
            }

            return dispatchTicket.state != VehicleDispatchTicketState.NEW;
        }

        /// <summary>
        /// Paths in these methods start or end at this building's own logistics component.
        /// </summary>
        public bool AddPath(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.AddPath(logistics, destination, network);
        }

        public void RemovePath(BuildingLogistics destination, NetworkManager network)
        {
            _pathCache.RemovePath(logistics, destination, network);
        }

        public bool HasPath(TransportRequestHandle request)
        {
            return _pathCache.HasPath(request);
        }

        /// <summary>
        /// Requires paths in both directions, since dispatch uses an outbound path and a return
        /// path.
        /// </summary>
        public bool HasPath(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.HasPath(logistics, destination, network) &&
                   _pathCache.HasPath(destination, logistics, network);
        }

        public bool ContainsPath(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.Contains(logistics, destination, network);
        }

        /// <summary>
        /// True if either direction is still being searched.
        /// </summary>
        public bool IsFindingPath(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.IsFindingPath(logistics, destination, network) ||
                   _pathCache.IsFindingPath(destination, logistics, network);
        }

        public bool IsFindingPathOrItWasFoundAlready(BuildingLogistics destination, NetworkManager network)
        {
            return _pathCache.IsFindingPathOrItWasFoundAlreadyBothWays(logistics, destination, network);
        }

        public bool TryGetPath(BuildingLogistics destination, NetworkManager network, out List<int> path)
        {
            return _pathCache.TryGetPath(logistics, destination, network, out path);
        }

        public bool TryGetPathFrom(BuildingLogistics origin, NetworkManager network, out List<int> path)
        {
            return _pathCache.TryGetPath(origin, logistics, network, out path);
        }

        /// <summary>
        /// Terminates because each DispatchNextRequest removes the head of the queue, whether
        /// validation succeeds or not.
        /// </summary>
        private void DispatchAllRequests()
        {
            while (_requestQueue.Count > 0)
            {
                DispatchNextRequest();
            }
        }
        /// <summary>
        /// Requests failing validation are failed, reported through requestValidationFailed and
        /// cleaned up without a ticket; the rest are marked STARTED and dispatched.
        /// </summary>
        private bool DispatchNextRequest()
        {
            var request = _requestQueue[0];
            _requestQueue.RemoveAt(0);
            if (!request.Validate())
            {
                request.Fail();
                requestValidationFailed?.Invoke(this, request);
                CleanUp(request, VehicleDispatchTicketHandle.INVALID);
                return false;
            }
            request.status = TransportRequestStatus.STARTED;
            DispatchVehicles(request);
            return true;
        }

        private void DispatchVehicles(TransportRequestHandle request)
        {
            // Recorded as being handled before the dispatcher lookup, so an error return below
            // leaves it in this list with no ticket.
            _requestsBeingHandled.Add(request);

            // Outbound and return paths come from the cache; the outbound one also gives the
            // distance stored on the request.
            _pathCache.TryGetPath(request.origin, request.destination, request.network, out var path);
            _pathCache.TryGetPath(request.destination, request.origin, request.network, out var backPath);
            request.distance = request.network.CalculateDistance(path);

            if (!TryGetDispatcherForNetwork(request.network, out var dispatcher))
            {
                UnityEngine.Debug.LogError($"No dispatcher for network '{request.network.networkName}'.");
                return;
            }

            VehicleDispatchTicketHandle dispatchTicket;
            // Both request types pass the destination to the dispatcher; the origin is used only
            // to pick the paths.
            switch (request.type)
            {
                case TransportRequestType.DELIVER_TO:
                    dispatcher.DeliverTo(request.product, request.productAmount, request.destination, path, backPath, out dispatchTicket);
                    break;
                case TransportRequestType.PICKUP_FROM:
                    dispatcher.PickUpFrom(request.product, request.productAmount, request.destination, path, backPath, out dispatchTicket);
                    break;
                default:
                    Debug.LogError($"Invalid {nameof(TransportRequestType)} '{request.type}'.");
                    return;
            }

            // Mapped both ways so dispatcher callbacks, which only carry the ticket, can find the
            // request.
            _requestToTicket[request] = dispatchTicket;
            _ticketToRequest[dispatchTicket] = request;

            dispatchTicket.deliveriesCompleted += _onTicketDeliveriesCompletedDelegate;
        }

        public bool TryGetDispatcherForNetwork(NetworkManager network, out VehicleDispatcher dispatcher)
        {
            return _networkToDispatcher.TryGetValue(network, out dispatcher);
        }

        /// <summary>
        /// Returns 0 when no dispatcher serves the network.
        /// </summary>
        public int GetVehicleCapacityForNetwork(NetworkManager network, ProductDefinition product)
        {
            return TryGetDispatcherForNetwork(network, out var dispatcher) ? dispatcher.fleet.GetVehicleCapacity(product) : 0;
        }

        /// <summary>
        /// Unsubscribes first so each subscription produces at most one notification, then raises
        /// deliveriesCompleted before telling the request.
        /// </summary>
        private void OnTicketDeliveriesCompleted(VehicleDispatchTicketHandle ticket)
        {
            ticket.deliveriesCompleted -= _onTicketDeliveriesCompletedDelegate;

            if (!_ticketToRequest.TryGetValue(ticket, out var request))
            {
                UnityEngine.Debug.LogError(INVALID_TICKET_TO_REQUEST_MAPPING_ERROR);
                return;
            }

            deliveriesCompleted?.Invoke(this, request);
            request.NotifyDeliveriesCompleted();
        }

        /// <summary>
        /// Releases every record of a request: the per-destination list, and for dispatched
        /// requests the being-handled entry, both mappings and the ticket subscription, cancelling
        /// the ticket if it is still NEW or DOING. The handle goes back to the pool last.
        /// </summary>
        private void CleanUp(TransportRequestHandle request, VehicleDispatchTicketHandle ticket)
        {
            // With both handles invalid there is nothing to release; any mapping entry still
            // present for them is removed and logged.
            if (!request.IsValidHandle && !ticket.IsValidHandle)
            {
                if (_requestToTicket.Remove(request) ||
                    _ticketToRequest.Remove(ticket))
                {
                    UnityEngine.Debug.LogError($"Removing invalid requests / tickets\n{request}\n{ticket}");
                }
                return;
            }

            // A NEW request is reported as an error and left untouched.
            if (request.status == TransportRequestStatus.NEW)
            {
                UnityEngine.Debug.LogError("Attempted to clean up invalid request! Probably the request was already cleaned up.");
                return;
            }

            var destinationBuilding = request.destination.building;
            if (!_destinationToRequestList.TryGetValue(destinationBuilding, out var requestList) ||
                !requestList.Remove(request))
            {
                UnityEngine.Debug.LogError($"Invalid Building to Transport Request list mapping.\n{ticket}\n{request}");
                return;
            }

            // An emptied list is returned to the pool and dropped from the dictionary, so the next
            // request for that building gets a fresh list.
            if (requestList.Count == 0)
            {
                _destinationToRequestList.Remove(destinationBuilding);
                ListPool<TransportRequestHandle>.Return(requestList);
            }

            // Only dispatched requests carry a valid ticket; queued cancellations and failed
            // validations pass INVALID and skip this block.
            if (ticket.IsValidHandle)
            {
                if (!_requestsBeingHandled.Remove(request))
                {
                    UnityEngine.Debug.LogError("Transport Request not found in 'being handled' list.");
                    return;
                }

                _requestToTicket.Remove(request);
                _ticketToRequest.Remove(ticket);

                if (ticket.hasDeliveries)
                {
                    ticket.deliveriesCompleted -= _onTicketDeliveriesCompletedDelegate;
                }

                // Only tickets that are still NEW or DOING are cancelled.
                if (ticket.state == VehicleDispatchTicketState.NEW ||
                    ticket.state == VehicleDispatchTicketState.DOING)
                {
                    ticket.Cancel();
                }
            }

            // The null-conditional skips the return when no pool manager instance exists.
            ManagerBehaviour<AdvancedPooledEntityManager<TransportRequestHandle, TransportRequest>>.instance?.ReturnEntity(request);
        }

        /// <summary>
        /// Raised by any of this building's dispatchers; tickets without a mapping are ignored, and
        /// only a DONE one is logged. A mapped request is completed, reported with the ticket's
        /// final state, then cleaned up.
        /// </summary>
        private void OnTicketHandled(VehicleDispatcher sender, VehicleDispatchTicketHandle ticket)
        {
            TransportRequestHandle request = TransportRequestHandle.INVALID;
            if (!_ticketToRequest.TryGetValue(ticket, out request))
            {
                if (ticket.state == VehicleDispatchTicketState.DONE)
                {
                    UnityEngine.Debug.LogError(INVALID_TICKET_TO_REQUEST_MAPPING_ERROR);
                }
                return;
            }

            request.Complete();
            requestHandled?.Invoke(this, request, ticket.state);

            CleanUp(request, ticket);
        }

        /// <summary>
        /// Called for every destroyed building, not just this one: requests going to it are
        /// cancelled and the cached outbound paths to it are dropped on each connectivity network.
        /// </summary>
        private void OnBuildingDestroyed(Building building)
        {
            CancelRequestsWithDestination(building);

            if (building.logistics)
            {
                foreach (ConnectivityNetwork network in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
                {
                    _pathCache.RemovePath(logistics, building.logistics, network);
                }
            }
        }

        /// <summary>
        /// Charges the request for the dispatched vehicle; paidForDispatch fires only when the
        /// charged amount is positive.
        /// </summary>
        private void OnVehicleDispatched(VehicleDispatcher sender, VehicleDispatchTicketHandle ticket, Vehicle vehicle)
        {
            TransportRequestHandle request = TransportRequestHandle.INVALID;
            if (!_ticketToRequest.TryGetValue(ticket, out request))
            {
                UnityEngine.Debug.LogError("No request associated with vehicle dispatch.");
                return;
            }

            var amount = request.PayVehicleDispatch(vehicle);
            if (amount > 0)
            {
                paidForDispatch?.Invoke(this, request, vehicle, amount);
            }
        }

        /// <summary>
        /// The path query debugger's view of this building: the road's vehicle pathfinder and the
        /// road paths that its requests' trucks drive, from origin to destination tile.
        /// </summary>
        public PathfinderInstance GetPathfinderInstance()
        {
            return ConnectivityNetworks.Road.vehiclePathfinder;
        }

        /// <summary>
        /// Only road paths are listed; the list from GetPaths goes back to ListPool once the
        /// queries are built.
        /// </summary>
        public DebugPathQuery[] GetPathQueries()
        {
            List<CachedPath> paths = _pathCache.GetPaths(null);
            DebugPathQuery[] queries = paths.Where(p => p.network == ConnectivityNetworks.Road).Select(p => new DebugPathQuery
            {
                name = Tile.GetCoordinates(p.origin) + " to " + Tile.GetCoordinates(p.destination),
                start = p.origin,
                end = p.destination,
                args = _pathCache.pathfinderArguments,
            }).ToArray();
            ListPool<CachedPath>.Return(paths);
            return queries;
        }

        /// <summary>
        /// Builds every collection first, since the event handlers subscribed below rely on them.
        /// </summary>
        private void Awake()
        {
            _requestQueue = new List<TransportRequestHandle>();
            _requestsBeingHandled = new List<TransportRequestHandle>();
            _requestToTicket = new Dictionary<TransportRequestHandle, VehicleDispatchTicketHandle>();
            _ticketToRequest = new Dictionary<VehicleDispatchTicketHandle, TransportRequestHandle>();
            _destinationToRequestList = new Dictionary<Building, List<TransportRequestHandle>>();

            _pathCache = new PathCache(1.5f, 4.5f);
            _onTicketDeliveriesCompletedDelegate = OnTicketDeliveriesCompleted;

            _networkToDispatcher = new Dictionary<NetworkManager, VehicleDispatcher>();

            // Each dispatcher is keyed by its fleet's vehicle network; if two share a network the
            // later one wins the lookup, though both stay subscribed.
            var dispatchers = GetComponents<VehicleDispatcher>();
            for (int i = 0; i < dispatchers.Length; ++i)
            {
                var dispatcher = dispatchers[i];
                var network = dispatcher.fleet.vehiclePrefab.networkManager;
                _networkToDispatcher[network] = dispatcher;

                dispatcher.ticketHandled += OnTicketHandled;
                dispatcher.vehicleDispatched += OnVehicleDispatched;
            }

            building.onDemolish += OnDemolish;

            // Subscribes to the global destroy event so requests to any demolished destination get
            // cancelled.
            BuildingManager.instance.OnBuildingDestroyed += OnBuildingDestroyed;
        }

        private void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        /// <summary>
        /// The truthiness checks use Unity's object test, so a manager or dispatcher already
        /// destroyed is skipped.
        /// </summary>
        private void OnDestroy()
        {
            if (BuildingManager.instance)
            {
                BuildingManager.instance.OnBuildingDestroyed -= OnBuildingDestroyed;
            }

            building.onDemolish -= OnDemolish;

            foreach (var kvp in _networkToDispatcher)
            {
                var dispatcher = kvp.Value;
                if (!dispatcher)
                {
                    continue;
                }
                dispatcher.vehicleDispatched -= OnVehicleDispatched;
                dispatcher.ticketHandled -= OnTicketHandled;
            }
        }

        /// <summary>
        /// Demolishing this building cancels every queued and dispatched request it owns.
        /// </summary>
        private void OnDemolish(Building building, IActor demolisher, IActor owner)
        {
            CancelAllRequests();
        }

        /// <summary>
        /// Refreshes at most one cached path per call; when the snapshot is used up, that call
        /// takes a new snapshot instead. With three cached paths, calls one to three refresh
        /// entries 0, 1 and 2 and call four takes the snapshot again. All queued requests are
        /// dispatched on every call.
        /// </summary>
        public void CustomLateUpdate()
        {
            if (_updatePathIndex < _cachedPathsToUpdate.Count)
            {
                _pathCache.UpdateCachedPath(_cachedPathsToUpdate[_updatePathIndex++], shouldRecalcPaths);
            }
            else
            {
                _updatePathIndex = 0;
                _cachedPathsToUpdate.Clear();
                _pathCache.GetPaths(_cachedPathsToUpdate);
            }

            DispatchAllRequests();
        }

        private void OnDrawGizmosSelected()
        {
            _pathCache?.DrawGizmos();
        }

        /// <summary>
        /// Merges both dictionaries into one keyed by request, so saved tickets and requests line
        /// up by index; a Dictionary's Keys and Values enumerate in matching order.
        /// </summary>
        public void OnSavegameSerialize()
        {
            var m = GuidMapper.instance;

            // Collect all tickets and requests to save that are in the code below.
            // Also order the tickets and requests like they are mapped in the dictionaries.
            var requestTicketMapping = new Dictionary<TransportRequestHandle, VehicleDispatchTicketHandle>();
            requestTicketMapping.AddRange(_requestToTicket);
            foreach (var kvp in _ticketToRequest)
            {
                if (requestTicketMapping.ContainsKey(kvp.Value))
                {
                    continue;
                }
                requestTicketMapping.Add(kvp.Value, kvp.Key);
            }

            _savegameDispatchTickets = requestTicketMapping.Values.ToList();
            _savegameTransportRequests = requestTicketMapping.Keys.ToList();

            // Flattens the per-destination lists into request-to-Guid pairs; ToDictionary throws
            // if a request appears twice.
            _savegameDestinationToRequest = _destinationToRequestList.SelectMany(x => x.Value.Select(y => new KeyValuePair<TransportRequestHandle, Guid>(y, m.GetGUIDForObject(x.Key)))).
                ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Rebuilds both mappings from the index-paired lists, pairing only up to the shorter
        /// length when the counts differ after logging. Destination lists are restored from Guids,
        /// skipping unknown buildings and invalid handles.
        /// </summary>
        public void AfterSavegameLoad()
        {
            var m = GuidMapper.instance;

            if (_savegameDispatchTickets.Count != _savegameTransportRequests.Count)
            {
                Debug.LogError($"Error loading tickes and requests in {this}");
            }

            int countMin = Mathf.Min(_savegameDispatchTickets.Count, _savegameTransportRequests.Count);
            for (int i = 0; i < countMin; i++)
            {
                // Add throws if the same ticket or request appears twice in the saved lists.
                _ticketToRequest.Add(_savegameDispatchTickets[i], _savegameTransportRequests[i]);
                _requestToTicket.Add(_savegameTransportRequests[i], _savegameDispatchTickets[i]);
            }

            foreach (var kvp in _savegameDestinationToRequest)
            {
                var destBuilding = m.GetObjectByGuid<Building>(kvp.Value);
                if (!destBuilding)
                {
                    Debug.LogError($"{nameof(_savegameDestinationToRequest)} had null key.");
                    continue;
                }

                if (!kvp.Key.IsValidHandle)
                {
                    Debug.LogError($"{nameof(_savegameDestinationToRequest)} had null value.");
                    continue;
                }

                var transportOrders = _destinationToRequestList.GetSafe(destBuilding);
                transportOrders.Add(kvp.Key);
            }
            // Cleared because the loaded data has been moved into _destinationToRequestList.
            _savegameDestinationToRequest = null;

            // Resubscribes the completion callback only for tickets that have deliveries, the same
            // condition CleanUp uses when unsubscribing.
            foreach (var ticket in _ticketToRequest.Keys)
            {
                if (!ticket.hasDeliveries)
                {
                    continue;
                }
                ticket.deliveriesCompleted += _onTicketDeliveriesCompletedDelegate;
            }
        }

        /// <summary>
        /// Explicit interface members forward to the MonoBehaviour properties of the same name.
        /// </summary>
        GameObject ICustomLateUpdatable.gameObject => gameObject;
        bool ICustomLateUpdatable.isActiveAndEnabled => isActiveAndEnabled;
    }
}

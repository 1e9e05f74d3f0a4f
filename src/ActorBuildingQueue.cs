/*
 * Runs an actor's building requests one at a time: RequestBuilding queues a prefab with its
 * placement context, HandleNextRequest dequeues one and starts an ActorPlacementFinder search, and
 * Update polls that finder every frame. When the finder has a result, the building is created, the
 * paths found with it are placed on the configured network, and success is reported; when the
 * finder stops without a success for the current request, failure is reported and the next request
 * is started. Both outcomes go to the request's own callback and then to the requestHandled event.
 * OnActorAwake must run before Update, since it fetches the finder and the decorators passed to
 * each search.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace ProjectAutomata
{
    public class ActorBuildingQueue : ActorComponent
    {
        #region Member Fields

        /// <summary>
        /// Names the network whose reality layer receives each placement's paths; only its
        /// networkName is used, to look up the live network.
        /// </summary>
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;

        private Queue<BuildingRequest> _requests = new Queue<BuildingRequest>();

        /// <summary>
        /// Holds the request being searched for; it stays set after a success until the finder
        /// reports STOPPED, which is when Update clears it.
        /// </summary>
        private BuildingRequest? _currentRequestNullable;

        private List<IPlacementFinderDecorator> _decorators = new List<IPlacementFinderDecorator>();

        private ActorPlacementFinder _placementFinder;

        /// <summary>
        /// Lets Update know the current request already succeeded, so the later STOPPED state is
        /// not also reported as a failure.
        /// </summary>
        private bool _lastRequestSucceeded = false;

        #endregion

        #region Public Fields

        public bool isHandlingAnyRequest => _currentRequestNullable.HasValue;

        /// <summary>
        /// Counts the request in progress as pending too, e.g. two queued plus one being handled
        /// gives 3.
        /// </summary>
        public int pendingRequestCount => _requests.Count + (!isHandlingAnyRequest ? 0 : 1);

        /// <summary>
        /// With no request in progress this yields a default request whose prefab, context and
        /// callback are all default values.
        /// </summary>
        private BuildingRequest currentRequest => _currentRequestNullable ?? new BuildingRequest();

        #endregion

        #region Events

        public event BuildingQueueRequestHandledDelegate requestHandled;

        #endregion

        #region Public Methods

        /// <summary>
        /// Only queues the request; nothing starts until HandleNextRequest runs, called directly or
        /// from Update once the finder is STOPPED.
        /// </summary>
        public void RequestBuilding(Building prefab, PlacementContext context, BuildingQueueRequestHandledDelegate callback = null)
        {
            _requests.Enqueue(new BuildingRequest(prefab, context, callback));
        }

        public bool HasRequestForBuilding(Building prefab)
        {
            // Check whether request for building is currently being handled
            if (currentRequest.prefab == prefab)
                return true;

            // Check pending requests
            foreach (BuildingRequest request in _requests)
            {
                if (request.prefab == prefab)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Resumes building requests after an interruption.
        /// </summary>
        public void HandleNextRequest()
        {
            // A second search is never started while one is running, and an empty queue leaves the
            // current request as it is.
            if (_requests.Count == 0 || _placementFinder.state == PlacementFinderState.SEARCHING)
                return;

            _lastRequestSucceeded = false;
            _currentRequestNullable = _requests.Dequeue();

            // A request rejected by ValidateRequest still becomes current, but no search is
            // started for it.
            if (ValidateRequest(currentRequest))
                _placementFinder.FindPlacement(currentRequest.prefab, currentRequest.context, _decorators);
        }

        protected virtual bool ValidateRequest(BuildingRequest request)
        {
            return true;
        }

        /// <summary>
        /// Forces requests synchronously.
        /// 
        /// Use with caution! This method does not take into
        /// account asynchronous placement searches.
        /// </summary>
        public void ForceRequests()
        {
            // Each Update either handles a result or, with the finder stopped, finishes the
            // current request and starts the next, until nothing is queued or in progress.
            while (pendingRequestCount > 0)
                Update();
        }

        #endregion

        #region Overrides

        public override void OnActorAwake(IActor actor)
        {
            base.OnActorAwake(actor);

            // The finder comes from the owning actor's components, so it must be among them before
            // this runs.
            _placementFinder = this.actor.Get<ActorPlacementFinder>();

            // Fills _decorators with every IPlacementFinderDecorator on this object and its
            // children; the same list is passed to every search.
            GetComponentsInChildren(_decorators);
        }
        #endregion

        #region MonoBehaviour implementation

        void Update()
        {
            // The state is read before the results: the search queues its last results before it stops, so a stopped search
            // read first has no result still to come.
            PlacementFinderState state = _placementFinder.state;
            if (_placementFinder.HasResult())
            {
                HandleSearchResult();
            }
            else if (state == PlacementFinderState.STOPPED)
            {
                // If there was no result and the searcher was interrupted,
                // there most likely isn't enough space to continue here
                if (isHandlingAnyRequest)
                {
                    // A stopped finder without a success for the current request counts as a
                    // failure, reported once before the request is cleared.
                    if (!_lastRequestSucceeded)
                        OnRequestFailed(currentRequest);

                    _currentRequestNullable = null;
                }

                HandleNextRequest();
            }
        }

        private void HandleSearchResult()
        {
            int tileX, tileY;
            Placement result;

            // A copy of the struct, so the lambdas below keep these values even if the current
            // request changes later.
            BuildingRequest request = this.currentRequest;
            if (!_placementFinder.TryGetResult(request.prefab, request.context, out result))
                return;
            
            Building hub = request.context.hub;
            // True only when a hub was given and its object has since been destroyed; a request
            // without a hub never counts as gone.
            bool isBuildingGone = !ReferenceEquals(hub, null) && !hub;
            if (isBuildingGone)
            {
                OnRequestFailed(request);
                _placementFinder.Dispose(result);
                _currentRequestNullable = null;
                return;
            }

            // The placement gives a single tile index, split here into x and y for the build
            // callbacks and Building.Create.
            Tile.GetCoordinates(result.tile, out tileX, out tileY);

            // Receivers on the prefab are told about the building before it is created.
            request.prefab.Invoke<Building, IBuildingWillBeBuiltCallbackReceiver>(
                (receiver, buildingInstance) =>
                {
                    receiver.OnWillBeBuilt(request.context.owner, buildingInstance, tileX, tileY, result.rotation);
                });

            // Passes the hub's GameObject, or null when the request has no hub.
            Building building = Building.Create(request.prefab, tileX, tileY, result.rotation, request.context.owner, hub?.gameObject);

            ConnectivityNetwork roadNetwork = ConnectivityNetworkManager.instance.GetNetwork(network.networkName);
            foreach (Path path in result.paths)
                roadNetwork.realityLayer.PlacePath(path.tiles, request.context.owner, null, ConnectivityNetworkLayer.PlaceOptions.NONE);

            building.Invoke<Building, IBuildingBuiltCallbackReceiver>(
                (receiver, buildingInstance) =>
                {
                    receiver.OnBuilt(buildingInstance);
                });

            OnRequestSucceeded(request, building, result);
            _placementFinder.Dispose(result);

            _lastRequestSucceeded = true;
        }

        #endregion

        #region Helper Methods

        protected void OnRequestSucceeded(BuildingRequest request, Building building, Placement placement)
        {
            var args = BuildingQueueRequestHandledDelegateArgs.Success(request.prefab, building, placement.tile, placement.rotation, placement.paths, request.context);

            // The request's own callback runs before the requestHandled event, for success and
            // failure alike.
            request.InvokeCallback(args);
            // Dispatch event
            requestHandled?.Invoke(args);
        }

        protected void OnRequestFailed(BuildingRequest request)
        {
            var args = BuildingQueueRequestHandledDelegateArgs.Failure(request.prefab, request.context);

            request.InvokeCallback(args);
            // Dispatch event
            requestHandled?.Invoke(args);
        }

        #endregion

        #region Structs

        protected struct BuildingRequest
        {
            // Member Fields

            public Building prefab;
            public PlacementContext context;
            public BuildingQueueRequestHandledDelegate callback;

            // Construction

            public BuildingRequest(Building prefab, PlacementContext context, BuildingQueueRequestHandledDelegate callback)
            {
                this.prefab = prefab;
                this.context = context;
                this.callback = callback;
            }

            // Public Methods

            public void InvokeCallback(BuildingQueueRequestHandledDelegateArgs args)
            {
                // Requests queued without a callback report only through requestHandled.
                if (callback == null)
                    return;

                callback(args);
            }
        }

        #endregion
    }
}

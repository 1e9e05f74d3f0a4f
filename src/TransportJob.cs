/*
 * Runs a round trip for one vehicle between an origin and a destination. Setup copies the tile
 * paths and reserves put and pull capacity. BuildTasks then lines up pickup, moves, drop-off,
 * queueing and optional fades according to _operation. DELIVER_TO pulls at the origin and puts at
 * the destination; PICKUP_FROM reverses this. The job watches both reservations: if one is
 * released while the task that needs it is still pending, the vehicle is sent home. CancelJob
 * returns reservations that were not handled, and Reset clears state so the pooled job can be
 * reused.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Base class for all jobs that transport cargo between buildings and/or cities.
    /// </summary>
    public class TransportJob<T> : JobPoolJob<T>
        where T : TransportJob<T>, new()
    {
        [SavegameSerialized]
        protected BuildingLogistics _origin;
        [SavegameSerialized]
        protected BuildingLogistics _destination;
        [SavegameSerialized]
        protected ProductDefinition _product;
        [SavegameSerialized]
        protected int _productAmount;
        [SavegameSerialized]
        protected TransportOperation _operation;

        /// <summary>
        /// Setup fills these with copies of the paths it is given, so later changes to the caller's
        /// lists do not affect the job.
        /// </summary>
        [SavegameSerialized]
        protected List<int> _originToDestinationPath = new List<int>();
        [SavegameSerialized]
        protected List<int> _destinationToOriginPath = new List<int>();

        /// <summary>
        /// Task instances are created once in the constructor and configured again by every
        /// BuildTasks call.
        /// </summary>
        private PickupTask _pickup;
        private DropoffTask _dropoff;
        private MovePathTask _moveFromOriginToDestination;
        private MovePathTask _moveFromDestinationToOrigin;
        private QueueTask _queueTask;
        private AnimateTask _fadeOutTask;
        private AnimateTask _fadeInTask;

        [SavegameSerialized]
        protected StorageReservationHandle _putReservation;
        [SavegameSerialized]
        protected StorageReservationHandle _pullReservation;

        /// <summary>
        /// Cached once, so subscribing and unsubscribing use one delegate object and do not create
        /// a new one per call.
        /// </summary>
        private System.Action<StorageReservationHandle> _onReservationReleasedDelegate;

        /// <summary>
        /// Copied from each building's connection manager in Setup and cleared by Reset.
        /// </summary>
        public bool originOneWay;
        public bool destinationOneWay;

        public TransportJob()
        {
            _pickup = new PickupTask();
            _dropoff = new DropoffTask();
            _queueTask = new QueueTask();
            _fadeOutTask = new AnimateTask();
            _fadeInTask = new AnimateTask();

            _moveFromOriginToDestination = CreateMoveTask();
            _moveFromDestinationToOrigin = CreateMoveTask();

            _onReservationReleasedDelegate = OnReservationReleased;
        }

        public ReadOnlyList<int> originToDestinationPath
        {
            get { return new ReadOnlyList<int>(_originToDestinationPath); }
        }

        public ReadOnlyList<int> destinationToOriginPath
        {
            get { return new ReadOnlyList<int>(_destinationToOriginPath); }
        }

        private IProductStorage originStorage
        {
            get
            {
                return _origin.productStorage;
            }
        }

        private IProductStorage destinationStorage
        {
            get
            {
                return _destination.productStorage;
            }
        }

        private IProductStorage putStorage
        {
            get
            {
                // DELIVER_TO puts into the destination; any other operation puts into the origin.
                return _operation == TransportOperation.DELIVER_TO ? destinationStorage : originStorage;
            }
        }

        private IProductStorage pullStorage
        {
            get
            {
                return _operation == TransportOperation.DELIVER_TO ? originStorage : destinationStorage;
            }
        }

        /// <summary>
        /// Must be called before trying to do anything else with this job.
        /// Takes in a batch of parameters and information on storages, vehicles, and the path to take.
        /// </summary>
        public void Setup(BuildingLogistics origin, BuildingLogistics destination, ProductDefinition product, int productAmount, List<int> originToDestinationPath, List<int> destinationToOriginPath, TransportOperation operation = TransportOperation.DELIVER_TO)
        {
            _origin = origin;
            _destination = destination;
            _product = product;
            _productAmount = productAmount;
            _operation = operation;
            
            destinationOneWay = _destination.building.connectionManager.oneWayConnections;
            originOneWay = _origin.building.connectionManager.oneWayConnections;

            _originToDestinationPath.Clear();
            foreach (int tile in originToDestinationPath)
            {
                _originToDestinationPath.Add(tile);
            }

            _destinationToOriginPath.Clear();
            foreach (int tile in destinationToOriginPath)
            {
                _destinationToOriginPath.Add(tile);
            }

            // Reserving comes last because putStorage and pullStorage depend on _operation and the
            // building fields set above.
            MakeReservations();
        }

        private void MakeReservations()
        {
            // In both cases the actor is the owner at the pull side: the origin for DELIVER_TO and
            // the destination for PICKUP_FROM.
            IActor actor = _operation == TransportOperation.DELIVER_TO ? _origin.owner : _destination.owner;
            // The PUT reservation comes first; if it fails, an error is logged and no PULL
            // reservation is attempted.
            if (!putStorage.Reserve(_product, _productAmount, StorageReservationType.PUT, actor, out _putReservation))
            {
                LogReservationError(StorageReservationType.PUT);
                return;
            }

            if (!pullStorage.Reserve(_product, _productAmount, StorageReservationType.PULL, actor, out _pullReservation))
            {
                // If the PULL reservation fails, a valid PUT handle is returned to the pool so
                // that no half reservation stays active.
                if(_putReservation.isValidHandle)
                {
                    ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(_putReservation);
                }
                LogReservationError(StorageReservationType.PULL);
                return;
            }

            // The handlers are attached only after both reservations have succeeded.
            if(_putReservation.isValidHandle)
            {
                _putReservation.onReleased += _onReservationReleasedDelegate;
            }

            if(_pullReservation.isValidHandle)
            {
                _pullReservation.onReleased += _onReservationReleasedDelegate;
            }
        }

        private void LogReservationError(StorageReservationType reservationType)
        {
            Debug.LogError(string.Format("Failed reserving {0} of {1} for {2}.", _productAmount, _product, reservationType));
        }

        private void OnReservationReleased(StorageReservationHandle reservation)
        {
            // Unsubscribing first makes the handler fire at most once for each reservation.
            reservation.onReleased -= _onReservationReleasedDelegate;

            // The released handle is compared with the PUT handle first; if it does not match, the
            // PULL handle and the pickup task are checked.
            if(CheckReservationWasNeeded(ref _putReservation, reservation, _dropoff))
            {
                return;
            }

            CheckReservationWasNeeded(ref _pullReservation, reservation, _pickup);
        }

        private bool CheckReservationWasNeeded(ref StorageReservationHandle reservation, StorageReservationHandle releasedReservation, Task taskNeedingReservation)
        {
            if(reservation.id != releasedReservation.id)
            {
                return false;
            }

            // The vehicle is sent home only if it exists, is not already heading home, and the
            // task that needs this reservation is still in the job's task list.
            if(vehicle != null && !vehicle.IsGoingHome() && tasks.Contains(taskNeedingReservation))
            {
                vehicle.ExecuteJob(new GoHomeJob());
            }

            return true;
        }

        public override void CancelJob()
        {
            // Reservations are released before the base cancel runs.
            ReleaseReservationsQuitely();
            base.CancelJob();
        }

        private void ReleaseReservationsQuitely()
        {
            if(_putReservation.isValidHandle)
            {
                ReleaseReservationQuitely(ref _putReservation);
            }

            if(_pullReservation.isValidHandle)
            {
                ReleaseReservationQuitely(ref _pullReservation);
            }
        }

        private void ReleaseReservationQuitely(ref StorageReservationHandle reservation)
        {
            // Reservations already marked as handled are left alone.
            if(reservation.wasHandled)
            {
                return;
            }

            // Unsubscribing first means that, if returning the entity raises onReleased, this job
            // does not react to a release it caused itself.
            reservation.onReleased -= _onReservationReleasedDelegate;
            ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
        }

        public override void Initialize(Vehicle vehicle)
        {
            base.Initialize(vehicle);
            InitializeVehiclePositionAndRotation(vehicle);
        }

        private void InitializeVehiclePositionAndRotation(Vehicle vehicle)
        {
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;

            IConnectionManager connectionManager = vehicle.fleet.connectionManager;
            ReadOnlyList<Vector3> leavingPath = connectionManager.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
            // Without a leaving path, the vehicle starts on the first tile of the outbound path;
            // this requires that path to be non-empty.
            if(!leavingPath || leavingPath.count <= 0)
            {
                position = World.Pos(_originToDestinationPath[0]);
                
                // With a single tile there is no next tile to face, so the rotation stays
                // identity.
                if (_originToDestinationPath.Count > 1)
                {
                    byte direction = Tile.GetDirection(_originToDestinationPath[0], _originToDestinationPath[1]);
                    rotation = Tile.GetRotation(direction);
                }
            }
            else
            {
                position = leavingPath[0];
                // First() throws if the fleet has no connection for this network, so a leaving
                // path implies such a connection exists.
                Connection connection = connectionManager.FindConnectionsForNetwork(vehicle.networkName).First();
                rotation = Tile.GetRotation(connection.GetConnectionDirection(Direction.Invalid));
            }

            this.vehicle.transform.SetPositionAndRotation(position, rotation);
        }

        public override void Reset()
        {
            _origin = null;
            _destination = null;
            destinationOneWay = false;
            originOneWay = false;
            _product = null;
            _productAmount = 0;
            _originToDestinationPath.Clear();
            _destinationToOriginPath.Clear();

            // The handles are replaced with EMPTY without being returned to the pool.
            _putReservation = StorageReservationHandle.EMPTY;
            _pullReservation = StorageReservationHandle.EMPTY;

            base.Reset();
        }

        protected override void BuildTasks()
        {
            tooltipData.origin = _origin.gameObject;
            tooltipData.destination = _destination.gameObject;

            // The pickup uses the PULL reservation and the drop-off the PUT reservation, matching
            // the pull and put storages.
            _pickup.Setup(pullStorage, _product, _productAmount, _pullReservation);
            _dropoff.Setup(putStorage, _product, _productAmount, _putReservation);
            _queueTask.Setup(_destination.queue);

            VehicleFadingVisualization fadingViz = vehicle.fadingViz;
            _fadeOutTask.Setup(fadingViz, false, true); //Fade out till invisible
            _fadeInTask.Setup(fadingViz, true, false); //Fade in till visible

            // Both move tasks are configured here, before they are ordered; each setup method
            // writes to its own named field.
            SetupDestinationToOriginTask(_moveFromOriginToDestination);
            SetupOriginToDestinationTask(_moveFromDestinationToOrigin);

            switch(_operation)
            {
                // Order: fade in, load at the origin, drive, unload at the destination, fade out,
                // queue, fade in, drive back, fade out.
                case TransportOperation.DELIVER_TO:
                {
                    // The same fade instances are added twice; a second run works because EndTask
                    // clears _isStarted.
                    AddFadeInTask(fadingViz);
                    tasks.Add(_pickup);
                    tasks.Add(_moveFromOriginToDestination);
                    tasks.Add(_dropoff);
                    AddFadeOutTask(fadingViz);
                    tasks.Add(_queueTask);
                    AddFadeInTask(fadingViz);
                    tasks.Add(_moveFromDestinationToOrigin);
                    AddFadeOutTask(fadingViz);
                    break;
                }
                // Order: the vehicle drives empty to the destination, loads there, queues, returns
                // and unloads at the origin.
                case TransportOperation.PICKUP_FROM:
                {
                    AddFadeInTask(fadingViz);
                    tasks.Add(_moveFromOriginToDestination);
                    tasks.Add(_pickup);
                    AddFadeOutTask(fadingViz);
                    tasks.Add(_queueTask);
                    AddFadeInTask(fadingViz);
                    tasks.Add(_moveFromDestinationToOrigin);
                    tasks.Add(_dropoff);
                    AddFadeOutTask(fadingViz);
                    break;
                }
            }
        }

        private void AddFadeOutTask(VehicleFadingVisualization visualization)
        {            
            // A missing or destroyed visualization evaluates to false, and the job then runs
            // without fade steps.
            if(!visualization)
            {
                return;
            }
            tasks.Add(_fadeOutTask);
        }
        private void AddFadeInTask(VehicleFadingVisualization visualization)
        {
            if(!visualization)
            {
                return;
            }
            tasks.Add(_fadeInTask);
        }

        /// <summary>
        /// Overridable factory, so derived jobs can supply their own move task type.
        /// </summary>
        protected virtual MovePathTask CreateMoveTask()
        {
            return new MovePathTask();
        }

        protected virtual void SetupOriginToDestinationTask(MovePathTask task)
        {
            // If a building has no connection manager, the ?? default fallback passes an empty
            // extra path.
            ReadOnlyList<Vector3>? parkingPath = _destination.connectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
            ReadOnlyList<Vector3>? leavingPath = _origin.connectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
            _moveFromOriginToDestination.Setup(_originToDestinationPath, parkingPath ?? default, leavingPath ?? default);
        }

        protected virtual void SetupDestinationToOriginTask(MovePathTask task)
        {
            ReadOnlyList<Vector3>? parkingPath = _origin.connectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
            ReadOnlyList<Vector3>? leavingPath = _destination.connectionManager?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
            _moveFromDestinationToOrigin.Setup(_destinationToOriginPath, parkingPath ?? default, leavingPath ?? default);
        }

        public override bool IsGoingHome()
        {
            // The job counts as going home once the outbound move is neither pending in tasks nor
            // the current task.
            return !tasks.Contains(_moveFromOriginToDestination) && _currentTask != _moveFromOriginToDestination;
        }

        public override bool DestinationExists()
        {
            return _destination != null;
        }
    }
}

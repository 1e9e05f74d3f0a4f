/*
 * Moves a vehicle along a list of tile indices by first turning it into a WaypointPath, off the
 * main thread, and then advancing along that path one segment at a time. Move stores the tiles and
 * queues _Initialize. _Initialize has the subclass fill the path through InitializeMovement,
 * precomputes the segment lengths and sets _isMoving. ParallelFixedUpdate then advances speed and
 * position under _updateLock, and SyncUpdate copies the result to the Transform.
 * initializationLock covers path building, so OnDestroy and OnSavegameSerialize can wait for it to
 * finish, while _updateLock guards the movement state shared by Move, Stop, ResetState and the
 * per-step update. Paths come from a static pool and go back to it on reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public abstract class WaypointMover : MonoBehaviour, IMover
    {
        /// <summary>
        /// This is read without a lock through isInitializing and isInitializingOrMoving. volatile
        /// keeps those reads current between the worker thread and other threads.
        /// </summary>
        [SavegameSerialized] protected volatile bool _isInitializing;
        [SavegameSerialized] protected bool _isMoving;
        [SavegameSerialized] protected bool _isBroken;
        /// <summary>
        /// Holds the tile where a tunnel was entered, or -1 outside a tunnel. OnMovedToNewTile sets
        /// and clears it.
        /// </summary>
        [SavegameSerialized] protected int _tunnelEntered = -1;

        protected TunnelBridgeModule tunnelBridgeModule;
        protected OneWayTraversabilityModule oneWayModule;

        public bool isInitializingOrMoving { get { return _isInitializing || _isMoving; } }
        public bool isInitializing { get { return _isInitializing; } }
        public bool isMoving { get { return _isMoving; } }
        public bool isBroken { get { return _isBroken; } }

        private object initializationLock = new object();

        [NonSerialized, SavegameSerialized]
        protected float movementSpeedCoeff = 1;
        [SavegameSerialized]
        protected float _currentMovementSpeed;

        public int tilesInPath { get { return tilePath.Count; } }
        public virtual int distance { get { return tilesInPath; } }
        public float currentMovementSpeed { get { return _currentMovementSpeed; } }
        public int currentTileIndex { get { return currentIndex; } }
        /// <summary>
        /// On the entry tile itself this is still false; it becomes true once the vehicle moves on
        /// to another tile.
        /// </summary>
        public bool isInTunnel { get { return _tunnelEntered != -1 && currentIndex != _tunnelEntered; } }
        public float progress
        {
            get
            {
                // Index fraction plus one segment's share of the path. For example, with 4
                // waypoints, index 1, a segment length of 2 and a path length of 10, this gives
                // 0.25 + 0.2 = 0.45.
                float p = (float)waypointIndex / waypointPath.count;
                p += waypointPath.GetSegmentLength(waypointIndex) / waypointPath.pathLength;
                return p;
            }
        }

        public event Action onVehicleMoveStarted;

        #region Path
        // Instanced pool that grabs paths for every vehicle
        private static ObjectPool<WaypointPath> pathPool = new ObjectPool<WaypointPath>(
            () => { return new WaypointPath(); },
            (path) => {path.Clear();}
        );
        /// <summary>
        /// Taken from pathPool in _Initialize. ResetState returns it and sets it to null, which the
        /// update and gizmo code check for.
        /// </summary>
        [SavegameSerialized] protected WaypointPath waypointPath;
        /// <summary>
        /// The list passed to Move is stored as given, not copied.
        /// </summary>
        [SavegameSerialized] protected List<int> tilePath;
        protected ReadOnlyList<Vector3> parkingPath;
        protected ReadOnlyList<Vector3> leavingPath;
        [SavegameSerialized] protected int waypointIndex;
        [SavegameSerialized] protected float waypointProgress;

        [SavegameSerialized] protected Vector3 position;
        [SavegameSerialized] protected Quaternion rotation;

        [NonSerialized] protected Vehicle vehicle;

        [NonSerialized] 
        protected NetworkManager network;

        /// <summary>
        /// Move sets this directly from the transform without running the hook. Later changes go
        /// through SetCurrentTile.
        /// </summary>
        [NonSerialized, SavegameSerialized]
        protected int currentIndex;

        /// <summary>
        /// These fields hold the current segment's endpoints, their orientations and its length, as
        /// read by ReadSegmentInfo. SyncWaypoints interpolates position and rotation between them.
        /// </summary>
        [NonSerialized, SavegameSerialized]
        protected Vector3 waypoint;
        [NonSerialized, SavegameSerialized]
        protected Vector3 nextWaypoint;
        [NonSerialized, SavegameSerialized]
        protected Quaternion waypointOrientation;
        [NonSerialized, SavegameSerialized]
        protected Quaternion nextWaypointOrientation;
        [NonSerialized, SavegameSerialized]
        protected float segmentDistance;
        #endregion

        #region Threading
        protected Transform _transform;
        protected VehicleMovementManager _movementManager;
        private WaitCallback _initializeDelegate;
        #endregion

        public virtual void Awake()
        {
            _movementManager = VehicleMovementManager.instance;
            _transform = transform;

            vehicle = GetComponent<Vehicle>();
            network = vehicle.networkManager;

            // The tunnel and one-way modules exist only on a ConnectivityNetwork. Otherwise they
            // stay null, and OnMovedToNewTile skips tunnel tracking.
            var conn = network as ConnectivityNetwork;
            if (conn != null)
            {
                tunnelBridgeModule = conn.realityLayer.GetModule<TunnelBridgeModule>();
                oneWayModule = conn.realityLayer.GetModule<OneWayTraversabilityModule>();
            }

            // The delegate is created once, so each Move queues the same instance.
            _initializeDelegate = _Initialize;
        }

        /// <summary>
        /// Updates current speed and other metrics in preparation for vehicle movement SyncUpdate.
        /// This method is called once per frame for "moving" vehicles.
        /// 
        /// Please note that this method is executed in a separate thread and should not try to influence Unity main thread.
        /// Unity API has a lot of thread safety checks in place, so be careful.
        /// </summary>
        protected virtual void OnBeforeMovementUpdate()
        {
            float targetSpeed = GetMaxSpeed();
            float speedDelta = vehicle.acceleration * movementSpeedCoeff * _movementManager.deltaTime;
            // Speed closes a fraction of the gap to the target each step. For example,
            // acceleration 0.25, coefficient 1 and a deltaTime of 0.02 give a factor of 0.005, so
            // going from 0 toward 1.5 gains 0.0075.
            _currentMovementSpeed += speedDelta * (targetSpeed - _currentMovementSpeed);
            // The clamps keep the speed within 0 to targetSpeed. Without them a tile with a lower
            // coefficient, or a large step, could leave it outside that range.
            _currentMovementSpeed = _currentMovementSpeed > targetSpeed ? targetSpeed : _currentMovementSpeed;
            _currentMovementSpeed = _currentMovementSpeed < 0.0f ? 0.0f : _currentMovementSpeed;
        }

        protected virtual float GetMaxSpeed()
        {
            return vehicle.GetMaxSpeed() * movementSpeedCoeff;
        }

        /// <summary>
        /// Executed every time vehicle enters a new tile.
        /// </summary>
        /// <param name="lastTile">Previous tile index</param>
        /// <param name="newTile">New tile index</param>
        protected virtual void OnMovedToNewTile(int lastTile, int newTile)
        {
            var wasInTunnel = _tunnelEntered != -1;
            // The coefficient is updated on every tile change, before the tunnel check.
            movementSpeedCoeff = network.GetMovementCoefficient(newTile, vehicle.GetOwner());

            if (!ReferenceEquals(tunnelBridgeModule, null) && tunnelBridgeModule.HasTunnel(newTile))
            {
                // For example, entering tunnel tile 10 sets the marker to 10. The next tunnel tile
                // reached, say 15, clears it back to -1. Non-tunnel tiles leave the marker
                // unchanged.
                if (wasInTunnel && _tunnelEntered != newTile)
                    _tunnelEntered = -1;    // Exit tunnel
                else if (!wasInTunnel)
                    _tunnelEntered = newTile;   // Enter tunnel
            }
        }

        /// <summary>
        /// Executed at the end of every <see cref="ParallelFixedUpdate"/>
        /// </summary>
        protected virtual void OnAfterMovementUpdate() { }

        protected virtual void ResetState()
        {
            // C# locks are reentrant, so Move and Stop can call this while they already hold
            // _updateLock.
            lock (_updateLock)
            {
                _isBroken = false;
                _isInitializing = false;
                _isMoving = false;
                waypointProgress = 0.0f;
                waypointIndex = 0;
                _currentMovementSpeed = 0.0f;
                
                if (!ReferenceEquals(waypointPath, null))
                {
                    // Returning the path to the pool runs its Clear, emptying its waypoints and
                    // lengths.
                    pathPool.Return(waypointPath);
                    waypointPath = null;
                }
            }
        }

        /// <summary>
        /// Prepares and subsequently starts movement over given path. Path must be a list of tile indices.
        /// </summary>
        public virtual void Move(List<int> path, ReadOnlyList<Vector3> parkingPath = default, ReadOnlyList<Vector3> leavingPath = default)
        {
            if (path == null) throw new ArgumentException("Path cannot be null!");

            lock (_updateLock)
            {
                // A moving vehicle goes through Stop, so OnMovementStop runs. An idle one is only
                // reset.
                if (_isMoving) Stop();
                else ResetState();

                _isInitializing = true;

                tilePath = path;
                this.parkingPath = parkingPath;
                this.leavingPath = leavingPath;
                // Position and rotation are captured here, because _Initialize runs as a
                // thread-pool WaitCallback and cannot read the Transform.
                position = transform.position;
                rotation = transform.rotation;

                if (onVehicleMoveStarted != null)
                    onVehicleMoveStarted();

                currentIndex = Tile.GetIndex(position);

                lock (initializationLock)
                {
                    // _Initialize takes initializationLock too, so its body cannot start until
                    // this inner block exits.
                    Utils.ThreadPoolQueue(_initializeDelegate, null);
                }
            }
        }

        private void _Initialize(object state)
        {
            lock (initializationLock)
            {
                try
                {
                    _isBroken = false;
                    // InitializeMovement fills the path first. Precompute then measures the final
                    // waypoints, and the hook sees the measured path.
                    waypointPath = pathPool.Get();
                    InitializeMovement(waypointPath, tilePath, leavingPath, parkingPath);
                    waypointPath.Precompute();

                    OnPrecomputeWaypointPath(waypointPath);

                    // A path needs at least two waypoints to form a segment. With fewer, _isMoving
                    // stays false and the vehicle does not move.
                    if (waypointPath.count > 0 && waypointPath.ReadSegmentInfo(0, out waypoint, out nextWaypoint, out waypointOrientation, out nextWaypointOrientation, out segmentDistance))
                    {
                        // Movement starts at the first waypoint, not at the position captured in
                        // Move.
                        waypointPath.GetWaypoint(0, out position, out rotation);
                        waypointIndex = 0;
                        _isMoving = true;
                    }

                    // Cleared only once _isMoving is set, and volatile, so that the main thread
                    // never reads isInitializingOrMoving as false before the movement starts.
                    _isInitializing = false;
                }
                catch (Exception e)
                {
                    // Vehicle.UpdateVehicle reads this flag, then drops its job and returns itself
                    // to the fleet.
                    _isBroken = true;
                    Debug.LogError("FATAL ERROR: Vehicle path init failed! Setting waypoint mover as broken");
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Executed after vehicle waypoint path has been initialized, but before making it ready for movement.
        /// </summary>
        protected virtual void OnPrecomputeWaypointPath(WaypointPath waypointPath) { }

        /// <summary>
        /// IMPORTANT: We must ensure that calling Destroy on vehicle is always threadsafe. 
        /// The reason is that the threaded calculation of waypoints will continue for some time after OnDestroy was called.
        /// </summary>
        public virtual void OnDestroy()
        {
            // This will wait for all ongoing path free.
            Monitor.Enter(initializationLock);
            Monitor.Exit(initializationLock);
        }

        /// <summary>
        /// Runs on the worker thread inside initializationLock. Implementations add waypoints from
        /// the tile path plus the optional leaving and parking points.
        /// </summary>
        protected abstract void InitializeMovement(WaypointPath waypointPath, List<int> path,
            ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath);

        /// <summary>
        /// Stops the vehicle movement and resets the mover state.
        /// </summary>
        public void Stop()
        {
            lock (_updateLock)
            {
                // The hook runs before ResetState, so overrides can still read the path, index and
                // progress.
                OnMovementStop();
                ResetState();
            }
        }

        protected readonly object _updateLock = new object();

        public virtual void ParallelFixedUpdate()
        {
            // Checked outside the lock as a cheap early exit. The state is re-checked once
            // inside.
            if (!_isMoving || ReferenceEquals(waypointPath, null))
                return;

            lock (_updateLock)
            {
                // Stop or Move may have reset the state between the unlocked check and taking the
                // lock.
                if (!_isMoving || ReferenceEquals(waypointPath, null))
                    return;

                OnBeforeMovementUpdate();

                // waypointProgress is a fraction of the current segment. For example, speed 1.5
                // and deltaTime 0.02 move 0.03 units, which on a 2-unit segment adds 0.015.
                float movementDelta = _currentMovementSpeed * _movementManager.deltaTime;
                waypointProgress += movementDelta / segmentDistance;

                // Repeat segment movement calculation until we consume needed progress
                while (waypointProgress > 1.0f)
                {
                    // The overshoot carries into the next segment. For example, progress 1.2 on a
                    // 2-unit segment leaves 0.4 units, which becomes progress 0.1 on a 4-unit
                    // segment.
                    float skipDistance = (waypointProgress - 1.0f);
                    movementDelta = skipDistance * segmentDistance;
                    waypointIndex += 1;

                    // A false result means there is no next segment: the end of the path is
                    // reached, so movement stops.
                    if (!waypointPath.ReadSegmentInfo(waypointIndex, out waypoint, out nextWaypoint, out waypointOrientation, out nextWaypointOrientation, out segmentDistance))
                    {
                        waypointPath.ReadSegmentInfo(waypointIndex, out waypoint, out nextWaypoint, out waypointOrientation, out nextWaypointOrientation, out segmentDistance);
                        OnAfterMovementUpdate();
                        Stop();
                        return;
                    }

                    waypointProgress = movementDelta / segmentDistance;
                }

                SyncWaypoints();
                OnAfterMovementUpdate();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SyncWaypoints()
        {
            // Rotation and position are linear interpolations between the current segment's
            // endpoints.
            rotation = Quaternion.Lerp(waypointOrientation, nextWaypointOrientation, waypointProgress);
            position.x = waypoint.x + waypointProgress * (nextWaypoint.x - waypoint.x);
            position.y = waypoint.y + waypointProgress * (nextWaypoint.y - waypoint.y);
            position.z = waypoint.z + waypointProgress * (nextWaypoint.z - waypoint.z);

            SetCurrentTile(Tile.GetIndex(position));
        }

        protected void SetCurrentTile(int newTile)
        {
            // The hook runs before currentIndex changes, so it receives the old tile as lastTile.
            if (newTile != currentIndex)
            {
                OnMovedToNewTile(currentIndex, newTile);
                currentIndex = newTile;
            }
        }

        /// <summary>
        /// Invoked when vehicle movement is stopped. 
        /// Any final non-updating actions (that require no concurrence) can be performed here.
        /// </summary>
        protected virtual void OnMovementStop() { }

        public virtual void OnSavegameSerialize()
        {
            // This will wait for all ongoing path free.
            Monitor.Enter(initializationLock);
            Monitor.Exit(initializationLock);

            VehicleMovementManager.instance.WaitParallelUpdate();
        }

        public virtual void AfterSavegameLoad()
        {
            // A mover that was moving when saved places its Transform at the loaded position.
            SyncUpdate();
        }

        public virtual void OnDrawGizmosSelected()
        {
            if (ReferenceEquals(waypointPath, null)) return;

            waypointPath.DebugDrawGizmos();

            if (ReferenceEquals(this.tilePath, null)) return;

            Gizmos.color = Color.black;
            foreach (int tile in this.tilePath)
            {
                Gizmos.DrawCube(World.Pos(tile) + Vector3.up, Vector3.one * 0.25f);
            }
        }

        public virtual void SyncUpdate()
        {
            if (!_isMoving)
                return;

            // Only this main-thread call writes to the Transform. The worker-side updates change
            // only the position and rotation fields.
            _transform.SetPositionAndRotation(position, rotation);
        }
    }

    [SavegameSpecialSerialized]
    public class WaypointPath
    {
        [SavegameSpecialSerialized]
        private struct Waypoint : ISavegameSerializable
        {
            public Vector3 position;
            public Quaternion orientation;

            public Waypoint(Vector3 position, Quaternion orientation)
            {
                this.position = position;
                this.orientation = orientation;
            }

            public void Serialize(BinaryWriter writer)
            {
                Serializer.SerializeVector3(writer, position);
                Serializer.SerializeQuaternion(writer, orientation);
            }

            public void Deserialize(BinaryReader reader)
            {
                position = (Vector3)Serializer.DeserializeVector3(reader);
                orientation = (Quaternion)Serializer.DeserializeQuaternion(reader);
            }
        }
        /// <summary>
        /// segmentLengths runs parallel to waypoints. Entry i is the distance from waypoint i to
        /// waypoint i+1, and the last entry stays 0.
        /// </summary>
        [SavegameSerialized] private List<Waypoint> waypoints = new List<Waypoint>();
        [SavegameSerialized] private List<float> segmentLengths = new List<float>();
        /// <summary>
        /// Kept equal to waypoints.Count by Add and Clear.
        /// </summary>
        [SavegameSerialized] private int _count;
        /// <summary>
        /// Not saved. Precompute recalculates it.
        /// </summary>
        private float _pathLength;

        private static Quaternion identityQuaternion = Quaternion.identity;
        private static Vector3 vector3Zero = Vector3.zero;

        public int count { get { return _count; } }
        public float pathLength { get { return _pathLength; } }

        public void Precompute()
        {
            // With fewer than two waypoints there is no segment to measure.
            if (_count < 2)
                return;

            int last = _count - 1;

            _pathLength = 0.0f;

            Waypoint previous = waypoints[0];
            for (int i = 0; i < last; i++)
            {
                Waypoint current = waypoints[i + 1];

                // For example, waypoints (0,0,0), (3,0,0) and (3,4,0) give segment lengths 3 and 4
                // and a path length of 7.
                float segmentLength  = (current.position - previous.position).magnitude;

                segmentLengths[i] = segmentLength;
                _pathLength += segmentLength;

                previous = current;
            }
        }

        public void ComputeOrientations(bool onlyDefaultQuaternions = false, bool ignoreY = false)
        {
            int count = this.count;
            if (count < 2) return;

            int last = count - 1;

            Waypoint previous = waypoints[0];
            // Each waypoint except the last is turned to face the next one. The last waypoint
            // keeps the orientation it had.
            for (int i = 0; i < last; i++)
            {
                if (onlyDefaultQuaternions)
                {
                    Waypoint w = waypoints[i];
                    // Skips waypoints whose orientation differs from the all-zero default
                    // quaternion. This leaves orientations that were explicitly set unchanged.
                    if (!w.orientation.Equals(default(Quaternion)))
                    {
                        previous = waypoints[i + 1];
                        continue;
                    }
                }

                Waypoint current = waypoints[i + 1];
                Vector3 direction = (current.position - previous.position).normalized;
                if (ignoreY) direction.y = 0;
                previous.orientation = Quaternion.LookRotation(direction, Vector3.up);
                // Waypoint is a struct, so the changed copy must be written back into the list.
                waypoints[i] = previous;
                previous = current;
            }
        }

        /// <summary>
        /// The segment length starts at 0 and is filled in by Precompute.
        /// </summary>
        public void Add(Vector3 position, Quaternion orientation = default(Quaternion))
        {
            waypoints.Add(new Waypoint(position, orientation));
            segmentLengths.Add(0f);
            _count++;
        }

        public void GetWaypoint(int waypointIndex, out Vector3 position, out Quaternion orientation)
        {
            var waypoint = waypoints[waypointIndex];
            position = waypoint.position;
            orientation = waypoint.orientation;
        }

        public void SetWaypoint(int waypointIndex, Vector3 position, Quaternion orientation)
        {

        }

        public float GetSegmentLength(int waypointIndex)
        {
            return segmentLengths[waypointIndex];
        }

        public bool ReadSegmentInfo(int waypointIndex,
            out Vector3 waypoint,
            out Vector3 nextWaypoint,
            out Quaternion waypointOrientation,
            out Quaternion nextWaypointOrientation,
            out float segmentLength)
        {
            // The outputs are assigned before the bounds check, so callers get defaults on
            // failure.
            waypoint = nextWaypoint = vector3Zero;
            waypointOrientation = nextWaypointOrientation = identityQuaternion;
            segmentLength = 0.0f;

            // With 3 waypoints, indices 0 and 1 have a segment and index 2 returns false.
            if (_count <= waypointIndex + 1)
            {
                return false;
            }

            var waypointA = waypoints[waypointIndex];
            var waypointB = waypoints[waypointIndex + 1];

            waypoint = waypointA.position;
            waypointOrientation = waypointA.orientation;

            nextWaypoint = waypointB.position;
            nextWaypointOrientation = waypointB.orientation;

            segmentLength = segmentLengths[waypointIndex];
            return true;
        }

        public void Clear()
        {
            waypoints.Clear();
            segmentLengths.Clear();
            _count = 0;
        }

        public void DebugDrawGizmos()
        {
            // Draws each segment, plus an arrow showing the orientation at the segment's start.
            for (int i = 0; i < this.count - 1; i++)
            {
                Vector3 current;
                Quaternion a;
                GetWaypoint(i, out current, out a);

                Vector3 next;
                Quaternion b;
                GetWaypoint(i + 1, out next, out b);

                Gizmos.DrawLine(current, next);
                GizmosEx.Arrow(current, a * Vector3.forward, 0.25f, 20f);
            }
        }
    }
}

/*
 * Moves a truck along a waypoint path while reserving the tiles it will cross through the traffic
 * locking manager. During path setup, InitializeMovement joins the leaving, main and parking paths
 * into tile indices and builds the waypoints from them. OnPrecomputeWaypointPath then fills
 * _lockInfo with one entry per tile and fills the per-tile path lengths. On each step,
 * ParallelFixedUpdate runs under _updateLock. It checks whether the next tile can be entered,
 * adjusts speed, advances along the tile and its waypoint segments, releases and reserves tiles as
 * it goes, and then interpolates position and rotation. Lock entries are saved as flat integer
 * triples, and the remaining locks are released when the truck stops or when locking is disabled.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class TruckMover : WaypointMover
    {
        #region Attributes

        /// <summary>
        /// Passed to PathHelper.InsertTurningWaypoint as an absolute, non-normalized distance,
        /// together with smoothness.
        /// </summary>
        public float cornerTurnDistance = 0.6f;
        public float smoothness = 3.0f;

        /// <summary>
        /// Fraction of the current tile's path length after which that tile's lock is released. For
        /// example, with a tile length of 1.2 and the default 0.7, the lock is released once
        /// progress passes 0.84.
        /// </summary>
        [Range(0.51f, 1.0f)]
        public float unlockThreshold = 0.7f;

        /// <summary>
        /// Holds one entry per tile of the path, in travel order, and is indexed by
        /// _currentTileIndex in step with _tilePathLengthLookup.
        /// </summary>
        private List<LockInfo> _lockInfo = new List<LockInfo>();
        private ConnectivityNetworkLayer _layer;

        /// <summary>
        /// When its disableLocking flag is set, the truck skips all locking, releases the locks it
        /// holds and moves at the penalty speed from GetMaxSpeed.
        /// </summary>
        private VehicleLockOverride _lockOverride;

        #endregion

        #region Savegame data

        /// <summary>
        /// Index into _lockInfo, plus the distance already travelled inside that tile's share of
        /// the path.
        /// </summary>
        [SavegameSerialized]
        private int _currentTileIndex;
        [SavegameSerialized]
        private float _tileProgress;

        /// <summary>
        /// Index of the current waypoint segment, plus the distance along it; the final position is
        /// interpolated from these two values.
        /// </summary>
        [SavegameSerialized]
        private int _currentWaypoint;
        [SavegameSerialized]
        private float _waypointProgress;

        /// <summary>
        /// Path length that falls inside each tile, filled by InitializeTileLengthLooup and
        /// compared against _tileProgress.
        /// </summary>
        [SavegameSerialized]
        private List<float> _tilePathLengthLookup = new List<float>();

        /// <summary>
        /// Number of reserved tiles counted from the current tile onward. LockAhead resumes
        /// reserving at _currentTileIndex + _lockedTileCount, and entering a new tile lowers the
        /// count by one.
        /// </summary>
        [SavegameSerialized]
        private int _lockedTileCount;
        /// <summary>
        /// Reset to false on every tile change, so the early unlock fires at most once per tile.
        /// </summary>
        private bool _currentTileUnclocked;  // don't save, infer from _lockedTileCount

        /// <summary>
        /// Holds three ints per _lockInfo entry (tile, quadrants, layer). It is rebuilt in
        /// OnSavegameSerialize and decoded in AfterSavegameLoad.
        /// </summary>
        [SavegameSerialized]
        public int[] _savegameLockData;

        /// <summary>
        /// While true, the movement target shrinks to the middle of the current tile and the speed
        /// is scaled by the remaining progress. StopIfCannotEnterNextTile rewrites this flag on
        /// every check.
        /// </summary>
        [SavegameSerialized]
        private bool _stoppingOrStopped = true;

        #endregion

        public ConnectivityNetwork network => (ConnectivityNetwork)base.network;

        #region Implementation

        /// <summary>
        /// Requires a VehicleLockOverride on the same GameObject, because the result is used
        /// directly to subscribe, so that locks can be released the moment locking is switched off.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            _lockOverride = GetComponent<VehicleLockOverride>();
            _lockOverride.disableLockingChanged += OnDisableLockingChanged;
            _layer = network.realityLayer;
        }

        public override void OnDestroy()
        {
            // Unity's implicit bool check skips unsubscribing when the component has already been
            // destroyed.
            if (_lockOverride)
            {
                _lockOverride.disableLockingChanged -= OnDisableLockingChanged;
            }
            base.OnDestroy();
        }

        private void OnDisableLockingChanged(bool disableLocking)
        {
            // Only a switch to disabled acts here; once locking is enabled again, tiles are
            // reserved by the next LockAhead call.
            if (disableLocking)
            {
                UnlockRemaining();
            }
        }

        protected override void ResetState()
        {
            // Runs under the same lock as ParallelFixedUpdate, so a worker thread never sees the
            // lists half-cleared.
            lock (_updateLock)
            {
                base.ResetState();

                _lockInfo.Clear();
                _tilePathLengthLookup.Clear();
                // If the parameters manager is missing, the null-conditional yields null, the
                // comparison is false, and the truck starts in normal mode.
                _stoppingOrStopped = ManagerBehaviour<GameParametersManager>.instance?.difficulty.traffic == true;

                _currentTileIndex = 0;
                _tileProgress = 0.0f;

                _currentWaypoint = 0;
                _waypointProgress = 0.0f;

                _lockedTileCount = 0;
                _currentTileUnclocked = false;

                _lockOverride.ResetState();
            }
        }

        /// <summary>
        /// Runs on a worker thread. The frame's delta time is used up in slices: each loop pass
        /// moves at most to the current movement target, and any leftover time carries into the
        /// next tile.
        /// </summary>
        public override void ParallelFixedUpdate()
        {
            // exit early; don't lock while mover is stopped
            if (!_isMoving)
            {
                return;
            }
            lock (_updateLock)
            {
                // stopped by the main thread while this waited for the lock (the lock info is cleared then)
                if (!_isMoving)
                {
                    return;
                }

                #region Lock influence check

                int lockTileIndex, tile;

                // Lets the override re-evaluate against the current tile, which is passed as both
                // the previous and the new tile. This is skipped while locking is already
                // disabled.
                if (!_lockOverride.disableLocking)
                {
                    lockTileIndex = _currentTileIndex;
                    var currIntersectionInfo = _lockInfo[lockTileIndex];
                    tile = currIntersectionInfo.tile;
                    _lockOverride.UpdateLockOverride(tile, tile, lockTileIndex, _lockInfo);
                }

                #endregion

                var lockingManager = TrafficManager.instance.lockingManager;

                float dt = _movementManager.deltaTime;

                while (dt > 0)
                {
                    #region Lock check

                    LockInfo lockInfo;
                    // On the first tile, tile 1 is checked explicitly. The second check inside
                    // StopIfCannotEnterNextTile runs after LockAhead, so the truck halts for this
                    // frame only if the tile still cannot be entered after that attempt.
                    if (_currentTileIndex == 0 && _lockInfo.Count > 1)
                    {
                        lockInfo = _lockInfo[1];

                        bool shouldLock = _lockOverride.disableLocking || lockingManager.CanEnter(vehicle, lockInfo.tile, lockInfo.layer, lockInfo.quadrants);
                        if (!shouldLock && StopIfCannotEnterNextTile(lockInfo))
                        {
                            break;
                        }
                    }

                    // For every tile before the last, the next tile is checked again, which also
                    // refreshes the locks ahead. Here there is no break: a blocked truck keeps
                    // moving but slows toward the middle of its tile.
                    if (_currentTileIndex < _lockInfo.Count - 1)
                    {
                        lockInfo = _lockInfo[_currentTileIndex + 1];
                        StopIfCannotEnterNextTile(lockInfo);
                    }

                    #endregion

                    #region Kinematics

                    float tileLength = _tilePathLengthLookup[_currentTileIndex];

                    // coming to a stop:
                    //   * target the center of the hex if we're going to stop ignoring the idle timeout
                    //   * stopping at the end in all other cases
                    float maxTileProg = (_stoppingOrStopped ? 0.5f * tileLength : tileLength) - _tileProgress;
                    // Example with tile length 2 and progress 0.4: while stopping, maxTileProg is
                    // 0.6 and the speed cap is scaled by 2*0.6/2 = 0.6. At progress 1.0 the cap
                    // falls to its floor.
                    UpdateSpeed(dt, 2.0f * maxTileProg / tileLength);

                    // This is the time needed to reach the target at the current speed, capped at
                    // the remaining dt. For example, with maxTileProg 0.6, speed 2 and dt 0.5,
                    // moveTime is 0.3, 0.2 is carried over, and finalMov is 0.6.
                    float moveTime = maxTileProg / _currentMovementSpeed;
                    moveTime = moveTime < dt ? moveTime : dt;
                    dt -= moveTime;

                    float finalMov = _currentMovementSpeed * moveTime;

                    #endregion

                    // rounding errors, can't do anymore
                    if (Mathf.Approximately(finalMov, 0) || finalMov < 0)
                    {
                        break;
                    }

                    _tileProgress += finalMov;

                    #region Tile unlocking

                    // Releases the current tile once the truck is past unlockThreshold of it,
                    // while it is still inside the tile. The flag prevents a second Unlock on the
                    // same tile.
                    if (!_currentTileUnclocked && _tileProgress > unlockThreshold * tileLength)
                    {
                        // early unlock
                        LockInfo currIntersectionInfo = _lockInfo[_currentTileIndex];
                        lockingManager.Unlock(vehicle, currIntersectionInfo.tile, currIntersectionInfo.layer);
                        _currentTileUnclocked = true;
                    }

                    #endregion

                    #region Waypoint movement

                    // Spreads the step over the waypoint segments, and any overshoot wraps into
                    // the next segment. For example, with segments of 0.3 and 1.0, progress 0.2
                    // and a step of 0.5, the first segment takes 0.1 and the second ends at 0.4.
                    while (finalMov > 0)
                    {
                        float waypointLength = waypointPath.GetSegmentLength(_currentWaypoint);
                        float maxWaypointProg = waypointLength - _waypointProgress;

                        float finalWaypointMov = finalMov < maxWaypointProg ? finalMov : maxWaypointProg;
                        _waypointProgress += finalWaypointMov;
                        finalMov -= finalWaypointMov;

                        // if clamping close enough, move to the next waypoint
                        if (Mathf.Approximately(_waypointProgress, waypointLength) || _waypointProgress > waypointLength)
                        {
                            _waypointProgress -= waypointLength;

                            // dest point takes up no space; reached destination if current waypoint just became the dest point
                            if (++_currentWaypoint == waypointPath.count - 1)
                            {
                                Stop();
                                return;
                            }
                        }
                    }

                    // When the tile is complete, the index advances, and running past the last
                    // entry means the trip is over. Otherwise the overshoot carries into the new
                    // tile, the lock count drops for the tile just left, and more tiles are
                    // reserved before the override is told about the move.
                    if (Mathf.Approximately(_tileProgress, tileLength) || _tileProgress > tileLength)
                    {
                        // increment tile
                        if (++_currentTileIndex == _lockInfo.Count)
                        {
                            Stop();
                            return;
                        }

                        _tileProgress -= tileLength;
                        // decrement number of intersections in the danger zone!
                        _lockedTileCount--;
                        _currentTileUnclocked = false;
                        LockAhead(TrafficManager.instance.lockAheadAmount);
                        OnMovedToNewTile(_lockInfo[_currentTileIndex - 1].tile, _lockInfo[_currentTileIndex].tile);
                    }

                    #endregion
                }

                #region Waypoint position and rotation calculation

                // Position is interpolated linearly between the segment's end points, and rotation
                // with Quaternion.Lerp, both by the fraction of the segment travelled.
                waypointPath.ReadSegmentInfo(_currentWaypoint, out var start, out var end, out var startRotation, out var endRotation, out float wLen);
                float segProgress = _waypointProgress / wLen;

                position.x = start.x + segProgress * (end.x - start.x);
                position.y = start.y + segProgress * (end.y - start.y);
                position.z = start.z + segProgress * (end.z - start.z);
                rotation = Quaternion.Lerp(startRotation, endRotation, segProgress);

                #endregion
            }
        }

        /// <summary>
        /// Moves the speed toward the cap by a step proportional to the gap, tdiff * acceleration *
        /// dt, capped at the gap itself, and snaps to the cap when within 0.01. For example, with
        /// cap 4, speed 2, acceleration 3 and dt 0.1, the speed becomes 2.6. While stopping, the
        /// cap is scaled by the remaining progress with a floor of 0.01, so the truck keeps
        /// creeping forward.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateSpeed(float dt, float normalizedRemainingProgress)
        {
            float max = GetMaxSpeed();
            // when stopping, don't forget to consider the turn-space needed for the destination
            // this means that when stopping normally, we want to reach the middle of the next tile, not its exit
            // this helps the case where a cell has been destroyed while we're making a turn, in which case this ensures we stop in the middle of the turn instead of at the very end
            if (_stoppingOrStopped)
            {
                max *= normalizedRemainingProgress;
                max = max > 0.01f ? max : 0.01f;
            }

            // max v - current v is negative -> we need to decelerate
            float tdiff = max - _currentMovementSpeed;
            float absTdiff = tdiff > 0 ? tdiff : -tdiff;
            if (absTdiff < 0.01f)
            {
                _currentMovementSpeed = max;
                return;
            }
            float desiredMag = tdiff * vehicle.acceleration * dt;
            float absDesiredMag = desiredMag > 0 ? desiredMag : -desiredMag;
            if (absDesiredMag > absTdiff)
            {
                desiredMag = tdiff;
            }

            _currentMovementSpeed += desiredMag;
            _currentMovementSpeed = _currentMovementSpeed > 0 ? _currentMovementSpeed : 0;
            _currentMovementSpeed = _currentMovementSpeed < max ? _currentMovementSpeed : max;
        }

        /// <summary>
        /// Tries to reserve tiles ahead first, then raises the stopping flag only if locking is
        /// enabled and the tile still cannot be entered. Otherwise the flag is cleared, so normal
        /// speed returns once the way is open.
        /// </summary>
        private bool StopIfCannotEnterNextTile(LockInfo lockInfo)
        {
            LockAhead(TrafficManager.instance.lockAheadAmount);

            _stoppingOrStopped = !_lockOverride.disableLocking && !TrafficManager.instance.lockingManager.CanEnter(vehicle, lockInfo.tile, lockInfo.layer, lockInfo.quadrants);

            return _stoppingOrStopped;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override float GetMaxSpeed()
        {
            float result = base.GetMaxSpeed();
            // Trucks running without locks are slowed by the override's movementPenalty factor.
            if (_lockOverride.disableLocking)
            {
                result *= _lockOverride.movementPenalty;
            }

            return result;
        }

        protected override void OnMovedToNewTile(int lastTile, int newTile)
        {
            base.OnMovedToNewTile(lastTile, newTile);

            // The override is updated with the new index before the check below, so a decision to
            // disable locking made here releases the locks straight away.
            _lockOverride.UpdateLockOverride(lastTile, newTile, _currentTileIndex, _lockInfo);
            if (_lockOverride.disableLocking)
            {
                UnlockRemaining();
            }
        }

        protected override void OnMovementStop()
        {
            base.OnMovementStop();

            // called on destroy too, so we need to make sure this happens before TrafficManager.instance is null
            if (TrafficManager.instance)
            {
                UnlockRemaining();
            }
        }

        private void LockAhead(int lockAhead)
        {
            if (_lockOverride.disableLocking)
            {
                return;
            }

            // when we arrive at a new intersection, then we're no longer locked at _lockedIntersections - 1, so we have to lock 1 more than we normally would have
            lockAhead -= _lockedTileCount - 1;
            if (lockAhead <= 0) return;

            var lockingManager = TrafficManager.instance.lockingManager;

            bool consecutiveLock = false;
            int consecutiveStart = -1;

            int nextLocked = _currentTileIndex + _lockedTileCount;

            int endInclusive = _lockInfo.Count;

            while (true)
            {
                int max = _currentTileIndex + lockAhead + 1, end = max >= endInclusive ? endInclusive : max;
                if (nextLocked >= end)
                {
                    break;
                }

                LockInfo lockInfo = _lockInfo[nextLocked];
                // An intersection on layer 0 that is not the path's last entry is not locked
                // directly. It opens an exclusive section, adds one to the budget so it doesn't
                // count against it, and is only checked with CanLock.
                if (lockInfo.layer == 0 && _layer.IsIntersection(lockInfo.tile) && nextLocked < endInclusive - 1)
                {
                    // if we encounter the first intersection, lock it exclusively
                    // we need to lock all intersections that don't have enough paddding --relative to the starting point of the exclusive access--  exclusively
                    // if there is an exclusive lock already active, then consecutive locks belong in the same set (padding accounted for)
                    if (consecutiveStart < 0)
                    {
                        consecutiveStart = nextLocked;
                        lockingManager.BeginExclusiveAccess();
                        consecutiveLock = true;
                    }

                    lockAhead++;

                    // we need to ensure we can lock the intersections ahead of this intersection, to keep things consistent
                    if (!lockingManager.CanLock(vehicle, lockInfo.tile, lockInfo.layer, lockInfo.quadrants))
                    {
                        lockingManager.EndExclusiveAccess();
                        return;
                    }
                }
                else
                {
                    // If the lock fails, the method returns and closes any open exclusive section.
                    // Locks taken earlier in this call stay in place.
                    if (!lockingManager.TryLock(vehicle, lockInfo.tile, lockInfo.layer, lockInfo.quadrants))
                    {
                        // on failure, roll back
                        if (consecutiveLock)
                        {
                            lockingManager.EndExclusiveAccess();
                        }
                        return;
                    }
                    _lockedTileCount++;

                    // A run of intersections is locked only together with the first ordinary tile
                    // after it. The run is locked walking backwards, inside the same exclusive
                    // section, and the section is then closed.
                    if (consecutiveStart >= 0)
                    {
                        // the path here depends on the position of this truck. that's why we have to regenerate it here.
                        int consecutive = nextLocked - consecutiveStart;
                        for (int i = 0; i < consecutive; i++)
                        {
                            LockInfo info = _lockInfo[nextLocked - i - 1];
                            if (!lockingManager.TryLock(vehicle, info.tile, info.layer, info.quadrants))
                            {
                                Debug.LogError("Race condition caused failure when locking ahead intersections!");
                            }
                            _lockedTileCount++;
                        }
                        consecutiveStart = -1;
                        lockingManager.EndExclusiveAccess();
                        consecutiveLock = false;
                    }
                }

                nextLocked++;
            }
        }

        /// <summary>
        /// Releases every entry from the current tile to the end inside one exclusive section, then
        /// treats nothing as held.
        /// </summary>
        private void UnlockRemaining()
        {
            var lockingManager = ManagerBehaviour<TrafficManager>.instance.lockingManager;

            // ensure that no 2 threads attempt to unlock the last intersection at the same time, to avoid asserts in LockingManager
            lockingManager.BeginExclusiveAccess();

            for (int i = _currentTileIndex; i < _lockInfo.Count; i++)
            {
                LockInfo info = _lockInfo[i];
                lockingManager.Unlock(vehicle, info.tile, info.layer);
            }

            lockingManager.EndExclusiveAccess();

            _lockedTileCount = 0;
        }

        protected override void InitializeMovement(WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath)
        {
            // The combined tile list is built in a pooled list, converted into waypoints, and
            // returned to the pool.
            var scratchPath = ListPool<int>.Get();
            ConcatenatePaths(scratchPath);
            InitializeWaypointPath(scratchPath);
            ListPool<int>.Return(scratchPath);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ConcatenatePaths(List<int> path)
        {
            if (leavingPath)
            {
                for (int i = 0; i < leavingPath.count; i++)
                {
                    path.Add(Tile.GetIndex(leavingPath[i]));
                }
            }
            for (int i = 0; i < tilePath.Count; i++)
            {
                path.Add(tilePath[i]);
            }
            if (parkingPath)
            {
                for (int i = 0; i < parkingPath.count; i++)
                {
                    path.Add(Tile.GetIndex(parkingPath[i]));
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InitializeWaypointPath(List<int> path)
        {
            var tileData = ListPool<PathHelper.WaypointTileData>.Get();
            var waypoints = ListPool<Vector3>.Get();
            PathHelper.GenerateWaypointData(path, network, tunnelBridgeModule, oneWayModule, tileData);

            UsesOneWayConnections(out bool origin, out bool destination);
            if (origin)
            {
                for (int i = 0; i < leavingPath.count; i++)
                {
                    var dt = tileData[i];
                    dt.isOneWay = true;
                    tileData[i] = dt;
                }
            }
            if (destination)
            {
                for (int i = tileData.Count - parkingPath.count; i < tileData.Count; i++)
                {
                    var dt = tileData[i];
                    dt.isOneWay = true;
                    tileData[i] = dt;
                }
            }

            PathHelper.ChooseLanes(tileData, network, ManagerBehaviour<GameParametersManager>.instance.world.lane, parkingPath.count);
            PathHelper.GeneratePositions(tileData, waypoints);
            PathHelper.InsertTurningWaypoint(waypoints, cornerTurnDistance, normalizedCornerTurnDistance: false, smoothness);
            // we do this after the turn because cop flashing lights are harmed by shit like this
            PathHelper.MergeClumps(waypoints, null, threshold: 0.01f, yWeight: 1.0f);

            foreach (var p in waypoints)
            {
                waypointPath.Add(p);
            }
            waypointPath.ComputeOrientations();

            ListPool<PathHelper.WaypointTileData>.Return(tileData);
            ListPool<Vector3>.Return(waypoints);
        }

        // if starting or destination tile had a one-way street, hook it up seemlessly
        // otherwise, it's a tile in the middle of a long one-way street chain, meaning lanes can split and join as one-way streets or interchanges connect/disconnect
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UsesOneWayConnections(out bool origin, out bool destination)
        {
            // Both flags stay false unless the active job is a LandTransportJob. When going home,
            // the job's origin and destination flags are swapped.
            origin = destination = false;
            if (vehicle.activeJob is LandTransportJob job)
            {
                bool isGoingHome = vehicle.IsGoingHome();
                origin = isGoingHome ? job.destinationOneWay : job.originOneWay;
                destination = isGoingHome ? job.originOneWay : job.destinationOneWay;
            }
        }

        protected override void OnPrecomputeWaypointPath(WaypointPath waypointPath)
        {
            // build the list of lock info
            _lockInfo.Clear();
            // Order matters: the lock entries must exist before the length lookup and before the
            // override is given the leaving and parking counts. The lookup is only appended to, so
            // it relies on ResetState having cleared it.
            TrafficManager.instance.CalculatePathQuadrants(this.waypointPath, tilePath, tunnelBridgeModule, _lockInfo);

            InitializeTileLengthLooup();
            _lockOverride.Initialize(_lockInfo, leavingPath.count, parkingPath.count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InitializeTileLengthLooup()
        {
            waypointPath.GetWaypoint(0, out var waypoint, out _);
            int last = Tile.GetIndex(waypoint);
            float lastProgress = 0.0f;
            for (int i = 1; i < waypointPath.count; i++)
            {
                waypointPath.ReadSegmentInfo(i - 1, out var a, out waypoint, out _, out _, out float len);

                int current = Tile.GetIndex(waypoint);
                if (last == current)
                {
                    lastProgress += len;
                }
                else
                {
                    float accum = 0.0f;
                    float prog = 0.0f;
                    // we're leaving the last tile at some point in this waypoint
                    // find plane intersection
                    Plane cross = new Plane();
                    byte dir = Tile.GetDirection(last, current);
                    Tile.GetCoordinates(last, out int x, out int y);
                    // Direction codes 0 and 2 give a plane facing along z, and 1 and 3 a plane
                    // facing along x. For any other value the Plane stays default-constructed.
                    switch (dir)
                    {
                        case 0:
                        case 2:
                            cross.normal = dir == 0 ? Vector3.forward : Vector3.back;
                            cross.distance = (y + 0.501f * (dir == 0 ? -1 : 1)) * (dir == 0 ? -1 : 1);
                            break;
                        case 1:
                        case 3:
                            cross.normal = dir == 1 ? Vector3.left : Vector3.right;
                            cross.distance = (x + 0.501f * (dir == 1 ? 1 : -1)) * (dir == 1 ? 1 : -1);
                            break;
                        default:
                            break;
                    }
                    var ray = new Ray(a, waypoint - a);
                    cross.Raycast(ray, out var dist);
                    Vector3 intersection = ray.GetPoint(dist);

                    // The crossing distance from the segment start is credited to the tile being
                    // left, and the rest of the segment to the next tile.
                    accum = (intersection - a).magnitude;
                    prog = len - accum;

                    _tilePathLengthLookup.Add(lastProgress + accum);
                    lastProgress = prog;
                    last = current;
                }
            }
            _tilePathLengthLookup.Add(lastProgress);
        }

        public override void OnSavegameSerialize()
        {
            base.OnSavegameSerialize();
            // Quadrants and layer are widened to int here and narrowed back to byte on load.
            _savegameLockData = new int[_lockInfo.Count * 3];

            for (int i = 0; i < _lockInfo.Count; i++)
            {
                int index = i * 3;
                _savegameLockData[index] = _lockInfo[i].tile;
                _savegameLockData[index + 1] = _lockInfo[i].quadrants;
                _savegameLockData[index + 2] = _lockInfo[i].layer;
            }
        }

        public override void AfterSavegameLoad()
        {
            // restore _locks
            _lockInfo.Clear();
            // Integer division drops any trailing values that do not form a full triple.
            var lockCount = _savegameLockData.Length / 3;
            for (int i = 0; i < lockCount; i++)
            {
                int index = i * 3;
                _lockInfo.Add(new LockInfo { tile = _savegameLockData[index], quadrants = (byte)_savegameLockData[index + 1], layer = (byte)_savegameLockData[index + 2] });
            }

            base.AfterSavegameLoad();
        }

        #endregion
    }
}

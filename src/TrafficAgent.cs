/*
 * Sets a vehicle's speed each physics step from tile locks and heat held by the network's
 * TrafficLayerModule. When an intersection is the next tile, the agent tries to lock it. On
 * failure it locks its own occupied tiles and stands still until it gets the lock or
 * intersectionLockTimeout runs out, then crosses and returns to Driving once the intersection is
 * no longer ahead. While Driving it drops locks it no longer needs and stops behind a vehicle that
 * locks the tile ahead in a similar direction; otherwise it slows on heated tiles. Every step it
 * heats the tiles it occupies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [RequireComponent(typeof(ITrafficAgentMover), typeof(Vehicle))]
    [SavegameEntityComponent]
    public class TrafficAgent : MonoBehaviour
    {
        public float heatSpeedClampMin = 0.25f;
        public float heatSpeedClampMax = 1f;
        /// <summary>
        /// This is the smallest dot product between this vehicle's forward and another locker's
        /// direction that still makes the tile ahead block it; 0.9 means within about 26 degrees.
        /// </summary>
        public float directionDotThreshold = 0.9f;
        private LazyComponentRef<ITrafficAgentMover> _agentMover;

        private LazyComponentRef<Vehicle> _vehicle;

        [Header("Config")]
        public float clippingSlowdownFactor;
        public float intersectionLockTimeout;

        [Header("Rendering")]
        public Material defaultMaterial;
        public Material transparentMaterial;
        [Header("Debug")]
        [SavegameSerialized]
        [SerializeField]
        private List<int> occupiedTiles;

        protected TrafficLayerModule trafficModule;

        [SavegameSerialized]
        [SerializeField]
        private List<int> lockedTiles = new List<int>();

        [SavegameSerialized]
        [SerializeField]
        private State state;

        [SavegameSerialized]
        [SerializeField]
        private int currentlyPassingIntersection;

        /// <summary>
        /// Seconds spent waiting for the intersection lock: -1 while not waiting, set to 0 when
        /// waiting starts.
        /// </summary>
        [SavegameSerialized]
        [SerializeField]
        private float waitingForIntersectionLock = -1;

        [SerializeField]
        private float debugSpeedModifier;

        [SerializeField]
        private float debugNextTile;

        public ITrafficAgentMover agentMover
        {
            get { return _agentMover.Get(this); }
        }

        public Vehicle vehicle
        {
            get { return _vehicle.Get(this); }
        }

        public void Awake()
        {
            agentMover.onVehicleMoveStarted += OnVehicleMoveStarted;
        }

        /// <summary>
        /// A new move restarts the agent: the state returns to Driving and OnDestroy's cleanup
        /// releases every lock.
        /// </summary>
        private void OnVehicleMoveStarted()
        {
            state = State.Driving;
            OnDestroy();
        }

        /// <summary>
        /// Clears intersection tracking and releases every held lock, so a destroyed vehicle leaves
        /// no tiles locked through this agent.
        /// </summary>
        public void OnDestroy()
        {
            currentlyPassingIntersection = -1;
            ReleaseLocks();
            waitingForIntersectionLock = -1;
        }

        public void Start()
        {
            trafficModule = agentMover.network.realityLayer.GetComponent<TrafficLayerModule>();
            // Without a TrafficLayerModule on the network's reality layer, the agent component
            // destroys itself.
            if (trafficModule == null)
            {
                Debug.LogError(
                    "Traffic agent on a vehicle operating in a network that doesnt have a traffic module! Destroying agent...");
                Destroy(this);
            }
        }

        /// <summary>
        /// With no exclude list, every tile in lockedTiles is unlocked. Otherwise only tiles
        /// missing from exclude that the module still reports as locked are unlocked; entries whose
        /// module lock is already gone stay in lockedTiles.
        /// </summary>
        private void ReleaseLocks(List<int> exclude = null)
        {
            List<int> released = ListPool<int>.Get();
            bool releaseAll = object.ReferenceEquals(exclude, null);
            for (int i = 0; i < lockedTiles.Count; i++)
            {
                if ((releaseAll || (!exclude.Contains(lockedTiles[i]) && trafficModule.IsTileLocked(lockedTiles[i]))))
                {
                    trafficModule.Unlock(lockedTiles[i]);
                    released.Add(lockedTiles[i]);
                }
            }

            // Removal waits until after the loop, because removing from lockedTiles while indexing
            // through it would skip entries.
            for (int i = 0; i < released.Count; i++)
            {
                lockedTiles.Remove(released[i]);
            }

            ListPool<int>.Return(released);
        }

        /// <summary>
        /// Builds one facing direction per tile: the first tile uses transform.forward, and each
        /// later tile i uses the unit vector from tile i toward tile i-1. The two-tile branch
        /// computes the same single extra vector the loop would. Tiles another vehicle holds are
        /// skipped, and the rest are recorded in lockedTiles.
        /// </summary>
        private void LockTiles(List<int> tiles)
        {
            if (tiles.Count == 0)
                return;
            List<Vector3> tileDirs = ListPool<Vector3>.Get();
            if (tiles.Count == 1)
                tileDirs.Add(transform.forward);
            else
            {
                tileDirs.Add(transform.forward);
                if (tiles.Count > 2)
                {
                    for (int i = 1; i < tiles.Count; i++)
                    {
                        Vector3 tileA = Tile.GetPosition(tiles[i - 1]);
                        Vector3 tileB = Tile.GetPosition(tiles[i]);
                        tileDirs.Add((tileA - tileB).normalized);
                    }
                }
                else
                {
                    Vector3 tileA = Tile.GetPosition(tiles[0]);
                    Vector3 tileB = Tile.GetPosition(tiles[1]);
                    tileDirs.Add((tileA - tileB).normalized);
                }
            }

            for (int i = 0; i < tiles.Count; i++)
            {
                if (trafficModule.TryLockTile(tiles[i], new TrafficTileLocker(vehicle, tileDirs[i])))
                {
                    lockedTiles.Add(tiles[i]);
                }
            }

            ListPool<Vector3>.Return(tileDirs);
        }

        public void FixedUpdate()
        {
            var speedModifier = 1f;
            int occupiedTilesCount;
            int nextTile = agentMover.GetTileInFrontOfMover();
            occupiedTiles = agentMover.GetOccupiedTiles();
            occupiedTilesCount = occupiedTiles.Count;
            // With no tile ahead, full speed is restored and every lock is released except those
            // on tiles the vehicle still occupies.
            if (nextTile == -1)
            {
                vehicle.OverrideMaxSpeed(vehicle.maxSpeed);
                ReleaseLocks(occupiedTiles);
                return;
            }

            int curTile = Tile.GetIndex(transform.position);
            bool isIntersection = trafficModule.IsIntersection(nextTile);

            //Pre-step, detecting that vehicle is moving towards an upcoming junction
            //and should attempt to request a lock
            if (isIntersection && state == State.Driving)
            {
                // Only a Driving agent starts an approach; while waiting or crossing, this block
                // is skipped, so the intersection is not requested again.
                currentlyPassingIntersection = nextTile;
                //if succesfully locked, move to passing state
                if (trafficModule.TryLockTile(nextTile, new TrafficTileLocker(vehicle, transform.forward)))
                {
                    lockedTiles.Add(nextTile);
                    state = State.DrivingAcrossIntersection;
                }
                //otherwise, move to wait
                else
                {
                    //lock agents occupied tiles
                    LockTiles(occupiedTiles);
                    // Locking its occupied tiles while it waits stops Driving agents whose next
                    // tile is one of them, provided their direction is similar.
                    state = State.WaitingForIntersectionLock;
                    waitingForIntersectionLock = 0;
                }
            }

            switch (state)
            {
                //Step1 -- waiting for lock
                case State.WaitingForIntersectionLock:
                    if (trafficModule.TryLockTile(nextTile, new TrafficTileLocker(vehicle, transform.forward)))
                    {
                        lockedTiles.Add(nextTile);
                        state = State.DrivingAcrossIntersection;
                    }
                    else
                    {
                        // The timer is checked before it is increased. With
                        // intersectionLockTimeout 2 and a 0.02 s step, the agent gives up after
                        // about 100 steps in this state and crosses with no intersection lock
                        // held.
                        if (waitingForIntersectionLock >= intersectionLockTimeout)
                        {
                            Debug.Log("Intersection lock could not be acquired after "+intersectionLockTimeout+" seconds - continuing without lock!");
                            state = State.DrivingAcrossIntersection;
                        }

                        waitingForIntersectionLock += Time.deltaTime;
                    }

                    // Speed is zero on every step in this case, including the step where the lock
                    // is finally taken or the timeout fires; movement resumes on the next step.
                    speedModifier = 0f;

                    break;
                case State.DrivingAcrossIntersection:
                    // Once the tile ahead is no longer the recorded intersection, the crossing is
                    // over. A later Driving step releases its lock once the vehicle no longer
                    // occupies it.
                    if (currentlyPassingIntersection != nextTile)
                    {
                        currentlyPassingIntersection = -1;
                        state = State.Driving;
                    }

                    break;
                case State.Driving:
                    // Keeps the locks on the tile ahead and on the occupied tiles and releases all
                    // others, such as an intersection left behind or tiles locked while waiting.
                    var lockedToRelease = ListPool<int>.Get();
                    lockedToRelease.Add(nextTile);
                    int i;
                    for (i = 0; i < occupiedTilesCount; i++)
                        lockedToRelease.Add(occupiedTiles[i]);
                    ReleaseLocks(lockedToRelease);
                    ListPool<int>.Return(lockedToRelease);

                    //If tile in front is locked by someone else with a similiar direction vector, dont move.

                    TrafficTileLocker locker;
                    // The agent's own locks never block it. Another vehicle's lock blocks only
                    // when its stored direction is close to this vehicle's forward; a lock facing
                    // a clearly different way does not.
                    if (trafficModule.TryGetLocker(nextTile, out locker) && !object.ReferenceEquals(locker.vehicle, vehicle) &&
                        Vector3.Dot(transform.forward, locker.direction) >= directionDotThreshold)
                        speedModifier = 0f;
                    else
                    {
                        //also, driving with constant heat infuences speed a bit
                        var heat = trafficModule.GetHeat(nextTile);
                        // Heat becomes speed as 1 - heat: heat 0.2 gives 0.8, and heat 0.9 gives
                        // 0.1, which the default clamps raise to 0.25.
                        speedModifier = Mathf.Clamp(1 - heat, heatSpeedClampMin, heatSpeedClampMax);
                    }

                    break;
            }

            // Heating happens in every state, even at speed zero, so a waiting vehicle keeps its
            // tiles at full heat.
            for (var i = 0; i < occupiedTilesCount; i++) trafficModule.HeatUp(occupiedTiles[i]);

            debugSpeedModifier = speedModifier;
            debugNextTile = nextTile;

            // The modifier scales vehicle.maxSpeed; 0 halts the vehicle for this step.
            vehicle.OverrideMaxSpeed(vehicle.maxSpeed * speedModifier);
        }

        [Serializable]
        public enum State : byte
        {
            Driving = 0,
            WaitingForIntersectionLock,
            DrivingAcrossIntersection
        }
    }
}

using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Finds a path just in time when the task starts, rather than receiving a prepared one, and
    /// then drives to a connection tile and parks.
    /// </summary>
    public class JITPathfinderMoveTask : Task
    {
        /// <summary>
        /// Tiles searched outward from the vehicle when it is not standing on the network; the ring
        /// of size 10 is 21 tiles across.
        /// </summary>
        private const int MAX_NETWORK_SEARCH_RADIUS = 10;

        public int _targetConnectionTile;
        private ReadOnlyList<Vector3> _targetParkingPath;
        private Building _targetBuilding;
        private bool _forceGhost;

        private Path _path;
        private bool _startedMoving;

        public JITPathfinderMoveTask(int targetConnectionTile, ReadOnlyList<Vector3> targetParkingPath, Building targetBuilding, bool forceGhost = true)
        {
            _targetConnectionTile = targetConnectionTile;
            _targetParkingPath = targetParkingPath;
            _targetBuilding = targetBuilding;
            _forceGhost = forceGhost;
        }

        protected override void StartTask()
        {
            // May return a tile that is not on the network when nothing is found within the
            // radius; the pathfinder then gets that tile as its start.
            int startTile = FindSuitableStartTile();
            _path = vehicle.networkManager.vehiclePathfinder.FindPath(startTile, _targetConnectionTile);
            // We want a JIT path, cancel any other paths the vehicle is currently doing
            vehicle.mover.Stop();
        }

        public override void LoadedFromSavegame()
        {
            //The start is valid even after a save/load because it was executed before the save and it
            //takes effect immediately, so no need to start it anew after a load.
            _isStarted = _startedMoving = vehicle.mover.isMoving;
        }

        protected override bool UpdateTask()
        {
            // Waits for the asynchronous path; _startedMoving stops a second Move once the mover
            // reports it is not moving.
            if (!vehicle.mover.isMoving && !_startedMoving)
            {
                if(_path.isReady)
                {
                    if(!_path.wasFound)
                    {
                        // Ends the task when no route exists, so the vehicle stays where it is.
                        return false;
                    }
                    
                    AircraftMover am = vehicle.mover as AircraftMover;
                    if(am != null)
                    {
                        // Clears the origin so that AircraftMover starts from its current position
                        // instead of an airfield.
                        am.SetPathInformation(null, _targetBuilding, false); //Fix: Makes Helipads work.
                    }
                    vehicle.mover.Move(_path.tiles, _targetParkingPath);
                    if(_forceGhost && vehicle.GetComponent<VehicleLockOverride>() != null)
                    {
                        vehicle.GetComponent<VehicleLockOverride>().ForceDisableLocking();
                    }
                    _startedMoving = true;
                }
                // Keeps the task alive while the path is still being computed.
                return true;
            }
            return vehicle.mover.isInitializingOrMoving;
        }

        protected override void EndTask()
        {
            // Returns the path to the shared pool exactly once and clears the field so a repeated
            // EndTask does not return it twice.
            if(_path != null)
            {
                Pathfinding.pathPool.Return(_path);
                _path = null;
            }

            base.EndTask();
        }

        /// <summary>
        /// Checks if the current position of the vehicle is at a network position.
        /// If so, return it, if not, returns a closest network tile.
        /// -1 if no closest network tile can be found.
        /// </summary>
        private int FindSuitableStartTile()
        {
            int startTile = Tile.GetIndex(vehicle.transform.position);
            if (!vehicle.networkManager.At(startTile))
            {
                // if agents is not at a valid road tiles, try to get closest
                int closesRoadTile = FindClosestNetworkTile(startTile);
                if (Tile.IsValid(closesRoadTile))
                {
                    startTile = closesRoadTile;
                }
            }

            return startTile;
        }

        /// <summary>
        /// Finds closest network tile.
        /// -1 if nothing can be found.
        /// </summary>
        private int FindClosestNetworkTile(int startTile)
        {
            int locationX, locationY;
            Tile.GetCoordinates(startTile, out locationX, out locationY);
            // Checks square rings of growing size, so a tile at distance 1 is always found before
            // one at distance 2.
            for (int tileDistance = 1; tileDistance <= MAX_NETWORK_SEARCH_RADIUS; tileDistance++)
            {
                // Top and bottom rows of the ring, corners included.
                for (int i = -tileDistance; i <= tileDistance; ++i)
                {
                    int searchTile = Tile.GetIndex(locationX + i, locationY - tileDistance);
                    if (NetworkAt(searchTile))
                    {
                        return searchTile;
                    }

                    searchTile = Tile.GetIndex(locationX + i, locationY + tileDistance);
                    if (NetworkAt(searchTile))
                    {
                        return searchTile;
                    }
                }

                // Left and right columns, without the corners the rows already covered; for
                // distance 2 that is i from -1 to 1.
                for (int i = -tileDistance + 1; i < tileDistance; ++i)
                {
                    int searchTile = Tile.GetIndex(locationX - tileDistance, locationY + i);
                    if (NetworkAt(searchTile))
                    {
                        return searchTile;
                    }

                    searchTile = Tile.GetIndex(locationX + tileDistance, locationY + i);
                    if (NetworkAt(searchTile))
                    {
                        return searchTile;
                    }
                }
            }
            return -1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool NetworkAt(int tile)
        {
            // The validity check guards coordinates that fall off the map before the network is
            // queried.
            return Tile.IsValid(tile) && vehicle.networkManager.At(tile);
        }
    }
}

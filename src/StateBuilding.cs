/*
 * Once the world is ready, gives a state building invisible connections at each state connection
 * tile and keeps their tile indices. These indices serve distance queries and a rotating look-at
 * target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class StateBuilding : BuildingBehaviour, IBuildingDistanceEvaluator, IWorldReadyListener, ILookAtTargetProvider
    {

        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork connectionsNetwork;

        /// <summary>
        /// Returns the smallest rounded tile distance from any connection, or int.MaxValue when
        /// there are none, e.g. before the world is ready.
        /// </summary>
        public int GetDistanceTo(int tile)
        {
            int minValue = int.MaxValue;

            foreach (var connection in _connections)
            {
                var connectionToTileDistance = Mathf.RoundToInt(Tile.Distance(connection, tile));

                minValue = Mathf.Min(connectionToTileDistance, minValue);
            }
            
            return minValue;
        }

        /// <summary>
        /// Filled by InitializeConnections and read by the distance and look-at queries.
        /// </summary>
        private readonly List<int> _connections = new List<int>();

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            InitializeConnections();
        }

        /// <summary>
        /// Replaces the manager's connection array with one invisible, single-tile Connection on
        /// connectionsNetwork per state connection, recording each tile index.
        /// </summary>
        void InitializeConnections()
        {
            var worldPos = building.transform.position;
            
            Tile.GetCoordinates(Tile.GetIndex(worldPos), out var posX, out var posY);

            var connectionManager = building.connectionManager;
            
            connectionManager.connections = new Connection[State.instance.stateConnections.count];
            
            for (var i = 0; i < State.instance.stateConnections.count; i++)
            {
                var connIndex = State.instance.stateConnections[i];
                
                Tile.GetCoordinates(connIndex, out int fromt, out int toty);

                connectionManager.connections[i] = new Connection
                {
                    connectionType = ConnectionFlags.DEFAULT,
                    x = fromt,
                    y = toty,
                    direction = Tile.GetBorderDir(connIndex),
                    invisible = true,
                    tilesAmt = 1,
                    network = connectionsNetwork.networkName,
                    connectionManager = connectionManager
                };
                _connections.Add(Tile.GetIndex(fromt, toty));
            }
        }

        int _lookAtIndex = 0;
        /// <summary>
        /// Cycles through the connection tiles in order (with three: 0, 1, 2, 0) and falls back to
        /// the building's own tile when there are none.
        /// </summary>
        public int GetLookAtTargetTile()
        {
            if (_connections.Count == 0)
            {
                return Tile.GetIndex(transform.position);
            }

            var ret = _connections[_lookAtIndex];
            _lookAtIndex = (_lookAtIndex + 1) % _connections.Count;
            return ret;
        }
    }
}

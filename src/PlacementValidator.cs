/*
 * Checks a candidate against the prefab's own placement rules and against the pathfinder, and
 * builds the connecting paths a placement needs. Initialize must supply the pathfinder first.
 * FindPathsForPlacement seeks one path from each of the prefab's connection tiles on the network
 * to the context's target, either a tile or the state road. Found paths are appended to the
 * placement, and the search stops at the first failure.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{

    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Validator")]
    public class PlacementValidator : ScriptableObject
    {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;

        private IAiPlayerPathfinder _pathfinder;

        /// <summary>
        /// Reused buffer cleared on each call, so one instance serves a single search at a time;
        /// PlacementFinder works on its own clone.
        /// </summary>
        private List<int> _connections = new List<int>();

        public void Initialize(IAiPlayerPathfinder pathfinder)
        {
            _pathfinder = pathfinder;
        }

        public bool ValidatePlacement(Placement placement, Building prefab, PlacementContext context, List<int> affectedTiles)
        {
            if (!ValidateRestrictions(placement, prefab, context, affectedTiles))
                return false;

            if (!ValidatePaths(placement))
                return false;

            return true;
        }

        public bool FindPathsForPlacement(Placement placement, Building prefab, PlacementContext context, List<int> affectedTiles)
        {
            // A negative tile target means no connection is wanted, so the placement passes with
            // no paths.
            if (context.connectionsTargetType == PlacementConnectionTargetType.TILE && context.connectionsTarget < 0)
                return true;

            _connections.Clear();
            prefab.topology.GetConnectionTiles(_connections, placement.tile, placement.rotation, network.networkName);
            for (int i = 0; i < _connections.Count; i++)
            {
                int tile = _connections[i];

                // Paths already found for this placement are passed to the pathfinder along with
                // the building's tiles; any other target type throws.
                Path path = context.connectionsTargetType switch
                {
                    PlacementConnectionTargetType.TILE       =>
                        _pathfinder.FindPath(tile, context.connectionsTarget, context.owner, affectedTiles, placement.paths),
                    PlacementConnectionTargetType.STATE_ROAD => _pathfinder.FindPathToStateRoad(tile, context.owner, affectedTiles, placement.paths),
                    _                                        => throw new System.NotImplementedException()
                };

                // A missing path fails the placement at once; paths found before it stay in
                // placement.paths.
                if (path.wasFound)
                    placement.paths.Add(path);
                else
                    return false;
            }

            return true;
        }

        private bool ValidateRestrictions(Placement placement, Building prefab, PlacementContext context, List<int> affectedTiles)
        {
            return prefab.validator.ValidatePlacement(prefab, context.owner, context, placement.tile, placement.rotation, affectedTiles);
        }

        /// <summary>
        /// Re-checks each stored path's tiles with the pathfinder; a placement with no paths
        /// passes.
        /// </summary>
        private bool ValidatePaths(Placement placement)
        {
            for (int i = 0; i < placement.paths.Count; i++)
            {
                Path path = placement.paths[i];
                if (!_pathfinder.ValidatePathPlacement(path.tiles))
                    return false;
            }

            return true;
        }
    }
}

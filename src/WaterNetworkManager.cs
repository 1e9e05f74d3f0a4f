/*
 * Treats every water tile as part of a vehicle network and offers an A* pathfinder over an
 * eight-direction world graph; no building pathfinder is provided. OnWorldPrepared builds the
 * graph and hooks world tile updates. Updates that touch water are collected in a set and pushed
 * to the graph on the next Update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class WaterNetworkManager : NetworkManager, IWorldPreparedListener
    {
        private const int PATHFINDER_PANIC = 100000;
        private PathfinderInstance _vehiclePathfinder;

        public override PathfinderInstance vehiclePathfinder
        {
            get { return _vehiclePathfinder; }
        }

        public override PathfinderInstance buildingPathfinder
        {
            get { return null; }
        }

        private WorldPathfinderGraph _vehiclePathfinderGraph;
        private HashSet<int> _updatedTiles = new HashSet<int>();

        public override bool At(int index)
        {
            return World.Water.IsWater(index);
        }

        /// <summary>
        /// Adjacency is not checked: any two water tiles count as connected, so path validation
        /// only confirms that each step lands on water.
        /// </summary>
        public override bool IsConnected(int index1, int index2)
        {
            return At(index1) && At(index2);
        }

        /// <summary>
        /// Serves as the pathfinder's validation callback. An empty path passes, a single tile must
        /// be water, and a longer path checks each consecutive pair: [a, b, c] checks (a, b) and
        /// (b, c).
        /// </summary>
        public bool ValidateVehiclePath(List<int> path)
        {
            if (path.Count == 0)
            {
                return true;
            }

            if (path.Count == 1)
            {
                return At(path[0]);
            }

            for (var i = 0; i < path.Count - 1; i++)
            {
                int pathTile = path[i];
                int pathTile2 = path[i + 1];
                if (!IsConnected(pathTile, pathTile2))
                {
                    return false;
                }
            }

            return true;
        }

        [ContextMenu("Debug draw A*")]
        public void DebugDrawAstar()
        {
            _vehiclePathfinderGraph.DebugDraw();
        }

        /// <summary>
        /// Hooks tile updates, then builds the whole graph once with GetCost and eight-way
        /// neighbours; _vehiclePathfinder stays null until this runs.
        /// </summary>
        public void OnWorldPrepared(bool isLoadedFromSavegame)
        {
            World.instance.onWorldTileUpdated += OnTileUpdated;
            var arguments = new PathfinderArguments();
            arguments.panic = PATHFINDER_PANIC;
            _vehiclePathfinderGraph = new WorldPathfinderGraph(GetCost, null, Tile.dir8I);
            _vehiclePathfinderGraph.BuildGraph();
            _vehiclePathfinder = new PathfinderInstance(Pathfinding.astar, _vehiclePathfinderGraph, arguments,
                ValidateVehiclePath);
        }

        private void OnTileUpdated(int tile, WorldUpdateMask worldUpdateMask)
        {
            if ((worldUpdateMask & WorldUpdateMask.WATER) == 0)
            {
                return;
            }

            // A HashSet, so a tile changed several times before the next Update is refreshed once.
            _updatedTiles.Add(tile);
        }

        /// <summary>
        /// A target that is not water costs int.MaxValue, and a water tile that is partially water
        /// costs 1000. Open water costs 10 plus twice its minimum height, so height 3 gives 16; the
        /// from tile plays no part.
        /// </summary>
        private int GetCost(int from, int to)
        {
            if (!World.Water.IsWater(to))
            {
                return int.MaxValue;
            }

            if (World.Water.IsPartiallyWater(to))
            {
                return 1000;
            }

            return 10 + 2 * World.Height.GetMinHeight(to);
        }

        private void Update()
        {
            if (_updatedTiles.Count == 0)
            {
                return;
            }

            foreach (int updatedTile in _updatedTiles)
            {
                _vehiclePathfinderGraph.UpdateTile(updatedTile);
            }

            _updatedTiles.Clear();
        }

        /// <summary>
        /// Fills in a default in the editor, so Awake registers the network under "Water" when no
        /// name is set.
        /// </summary>
        private void OnValidate()
        {
            if (string.IsNullOrEmpty(networkName))
            {
                networkName = "Water";
            }
        }
    }
}

/*
 * Keeps one network layer on the world tile grid: which tiles this layer occupies, the links
 * between neighbouring tiles, each tile's owner and its visualization state, with attached modules
 * able to veto, extend or reprice most steps. Awake creates the containers, then Initialize sorts
 * the modules by callOrder, gives each a visualization bit range, loads savegame data if given and
 * builds the pathfinders. Place and Remove change the maps, then UpdateTile redraws the tile and
 * its neighbours and refreshes the vehicle pathfinder graph for them before raising events. The
 * pathfinders get costs and extra connections through callbacks that chain through the modules in
 * call order, and Serialize and Deserialize share one fixed write and read order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public class ConnectivityNetworkLayer : MonoBehaviour
    {
        /// <summary>
        /// Raised at the end of DoTileCacheUpdate, after the vehicle pathfinder graph and the
        /// modules have seen the tile.
        /// </summary>
        public event Action<int> onTileCacheUpdate; 

        /// <summary>
        /// Raised once per UpdateTile call with the changed tile, after its neighbours were also
        /// redrawn.
        /// </summary>
        public event Action<int> onTileUpdate; 
        /// <summary>
        /// Raised after each single-tile redraw in DoUpdateTile; Initialize hooks this layer's
        /// DoUpdateTile onto this event of every layer listed as a visualization suppressor, so a
        /// redraw there redraws the same tile here.
        /// </summary>
        public event Action<int> onDoTileUpdate; 

        // Configuration options
        [Header("Layer config")]
        public BlockReason layerBlockReason;
        /// <summary>
        /// When set, Serialize writes an empty array and Deserialize returns without reading, so
        /// this layer's own maps start empty after a load.
        /// </summary>
        public bool doNotSaveData;

        /// <summary>
        /// InitPathfinding builds the vehicle pathfinder only when hasPathfinding is set and the
        /// build pathfinder only when hasBuildPathfinding is set; otherwise the matching fields
        /// below stay null.
        /// </summary>
        [Header("Pathfinding")]
        public bool hasPathfinding;
        public bool hasBuildPathfinding;

        /// <summary>
        /// Indexing method passed to the vehicle pathfinder; the next field does the same for the
        /// build pathfinder.
        /// </summary>
        public NodeIndexingMethod pathfindingIndexing;
        public NodeIndexingMethod buildPathfindingIndexing;

        [NonSerialized]
        public PathfinderInstance pathfinder;

        /// <summary>
        /// DoTileCacheUpdate pushes each changed tile into this graph, and checks for null because
        /// it is never built without hasPathfinding.
        /// </summary>
        [NonSerialized]
        public WorldPathfinderGraph pathfinderGraph;

        [NonSerialized]
        public PathfinderInstance buildPathfinder;

        /// <summary>
        /// This graph is given GetBuildPathfinderCost, which tests CanConnect instead of existing
        /// links, so it can route across tiles with no network yet.
        /// </summary>
        [NonSerialized]
        public WorldJITPathfinderGraph buildPathfinderGraph;

        /// <summary>
        /// Registered with the visualizations under their array index as the id, before any module
        /// registers its states.
        /// </summary>
        [Header("Visualization")]
        public GameObject[] baseVisualizations;

        /// <summary>
        /// Price per connection direction in GetPathCost; an empty tile costs this times the
        /// network's possibleConnectionDirections.
        /// </summary>
        [Header("Financial")]
        public double connectionCost;

        [Header("Debug configuration")]
        public bool supressVisualizationErrors;

        private ConnectivityNetwork _network;

        public ConnectivityNetwork network => _network;

        /// <summary>
        /// Neighbour offsets as tile-index deltas, four for Direct and eight for Diagonal mode;
        /// UpdateTile adds them to a tile index to reach the tiles whose shared links may have
        /// changed. Any other mode yields null.
        /// </summary>
        public int[] adjacentDirs
        {
            get
            {
                switch (_network.connectivityMode)
                {
                    case ConnectivityMode.Direct:
                        return Tile.dir4;
                    case ConnectivityMode.Diagonal:
                        return Tile.dir8;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Same neighbour sets as Int2 offsets, handed to both pathfinder graphs when they are
        /// built.
        /// </summary>
        public Int2[] adjacentDirsI
        {
            get
            {
                switch (_network.connectivityMode)
                {
                    case ConnectivityMode.Direct:
                        return Tile.dir4I;
                    case ConnectivityMode.Diagonal:
                        return Tile.dir8I;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Actor id per tile index, one byte each, 0 when no owner is set; sized to the world in
        /// Awake and saved with the layer.
        /// </summary>
        protected byte[] owners;

        protected ConnectivityNetworkLayerVisualizations visualizations;
        public ConnectivityNetworkLayerVisualizations viz => visualizations;

        protected List<ConnectivityNetworkLayerModule> modules;

        /// <summary>
        /// Link bits per tile: two in Direct mode and four in Diagonal mode. Each link between two
        /// tiles is stored once, on one tile of the pair, so both tiles read the same bit;
        /// GetConnectivity shows the layout.
        /// </summary>
        protected NBitDataMap layerData;

        /// <summary>
        /// Visualization state per tile, written by Place and UpdateVisualization, removed by
        /// Remove, and saved; Deserialize rebuilds the occupancy map from it.
        /// </summary>
        protected Dictionary<int, ConnectivityVisualizationState> tiles;

        /// <summary>
        /// One bit per tile marking tiles this layer itself occupies; At also asks the modules
        /// unless told to ignore them.
        /// </summary>
        protected NBitDataMap _tileMap;

        protected WorldBlock worldBlock;

        protected World worldInstance;

        /// <summary>
        /// When false, Place and Remove skip notifying the world with NETWORK_TILE_PLACED or
        /// NETWORK_TILE_REMOVED, while local redraws and pathfinder updates still run.
        /// </summary>
        public bool triggerTileUpdate = true;

        /// <summary>
        /// Returns the first module of type T in callOrder order, or null; modules is null until
        /// Initialize, so calling this earlier throws.
        /// </summary>
        public T GetModule<T>() where T : ConnectivityNetworkLayerModule
        {
            for(int i = 0; i < modules.Count; i++)
            {
                if(modules[i] is T)
                {
                    return modules[i] as T;
                }
            }

            return null;
        }

        #region "Connectivity"

        /// <summary>
        /// Builds the tile's link mask from shared edge bits: bit 0 at (x, y) is the link toward y
        /// - 1 and bit 1 the link toward x - 1, while the links toward y + 1 and x + 1 come from
        /// bits 0 and 1 of the neighbours at (x, y + 1) and (x + 1, y). Links up and right give 1 |
        /// 2 = 3. Returns 0 before Initialize creates layerData.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetConnectivity(int x, int y)
        {
            if(layerData == null)
            {
                return 0;
            }

            int data = 0;

            data |= layerData.Get(x, y, 0) ? 1 : 0;         // 1 is up
            data |= layerData.Get(x, y, 1) ? 8 : 0;         // 8 is left
            data |= layerData.Get(x, y + 1, 0) ? 4 : 0;     // 4 is down
            data |= layerData.Get(x + 1, y, 1) ? 2 : 0;     // 2 is right

            // Bit 2 at (x, y) links to (x - 1, y - 1) and bit 3 links to (x - 1, y + 1), so the
            // opposite diagonals are read from the neighbours at (x + 1, y + 1) and (x + 1, y -
            // 1).
            if(_network.connectivityMode == ConnectivityMode.Diagonal)
            {
                data |= layerData.Get(x, y, 2) ? 64 : 0;         // 64 is up left
                data |= layerData.Get(x, y, 3) ? 32 : 0;         // 32 is down left
                data |= layerData.Get(x + 1, y + 1, 2) ? 128 : 0;     // 128 is down right
                data |= layerData.Get(x + 1, y - 1, 3) ? 16 : 0;     // 16 is up right
            }

            return (byte) data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetConnectivity(int index)
        {
            Tile.GetCoordinates(index, out int x, out int y);

            return GetConnectivity(x, y);
        }

        /// <summary>
        /// Counts set link bits with the same reads as GetConnectivity, but needs layerData to
        /// exist, so it must not run before Initialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedTiles(int x, int y)
        {
            int count = 0;

            count += layerData.Get(x, y, 0) ? 1 : 0;         // 1 is up
            count += layerData.Get(x, y, 1) ? 1 : 0;         // 1 is left
            count += layerData.Get(x, y + 1, 0) ? 1 : 0;     // 1 is down
            count += layerData.Get(x + 1, y, 1) ? 1 : 0;     // 1 is right

            if(_network.connectivityMode == ConnectivityMode.Diagonal)
            {
                count += layerData.Get(x, y, 2) ? 1 : 0;         // 1 is up left
                count += layerData.Get(x, y, 3) ? 1 : 0;         // 1 is down left
                count += layerData.Get(x + 1, y + 1, 2) ? 1 : 0;     // 1 is down right
                count += layerData.Get(x + 1, y - 1, 3) ? 1 : 0;     // 1 is up right
            }

            return count;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedTiles(int tile)
        {
            Tile.GetCoordinates(tile, out int x, out int y);

            return CountConnectedTiles(x, y);
        }

        /// <summary>
        /// Counts linked neighbours that the one-way module reports as one-way, or returns 0 when
        /// that module is absent. Bit i of the mask is taken to point at Tile.dirX[i],
        /// Tile.dirY[i], so the mask bit order and those tables must agree.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedOneWayTiles(int x, int y)
        {
            OneWayTraversabilityModule owtModule = GetModule<OneWayTraversabilityModule>();

            if(!owtModule)
            {
                return 0;
            }

            int count = 0;

            byte connectivity = GetConnectivity(x, y);

            int ndirs = _network.connectivityMode == ConnectivityMode.Direct ? 4 : 8;

            for(int i = 0; i < ndirs; i++)
            {
                if((connectivity & (1 << i)) != 0)
                {
                    int toX = x + Tile.dirX[i];
                    int toY = y + Tile.dirY[i];

                    if(owtModule.IsOneWayTile(toX, toY, 0))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedOneWayTiles(int tile)
        {
            Tile.GetCoordinates(tile, out int x, out int y);

            return CountConnectedOneWayTiles(x, y);
        }

        /// <summary>
        /// Picks the one edge bit the two tiles share, using the GetConnectivity layout, so
        /// swapping from and to reads the same bit. Any direction outside the eight listed cases
        /// returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnected(int fromX, int fromY, int toX, int toY)
        {
            switch ((Direction)Tile.GetDirection(fromX, fromY, toX, toY))
            {
                case Direction.South:
                    return layerData.Get(fromX, fromY, 0);
                case Direction.East:
                    return layerData.Get(fromX + 1, fromY, 1);
                case Direction.North:
                    return layerData.Get(fromX, fromY + 1, 0);
                case Direction.West:
                    return layerData.Get(fromX, fromY, 1);
                case Direction.SouthEast:
                    return layerData.Get(fromX + 1, fromY - 1, 3);
                case Direction.NorthWest:
                    return layerData.Get(fromX, fromY, 3);
                case Direction.SouthWest:
                    return layerData.Get(fromX, fromY, 2);
                case Direction.NorthEast:
                    return layerData.Get(fromX + 1, fromY + 1, 2);
                default:
                    return false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnected(int fromTile, int toTile)
        {
            Tile.GetCoordinates(fromTile, out int fromX, out int fromY);
            Tile.GetCoordinates(toTile, out int toX, out int toY);

            return IsConnected(fromX, fromY, toX, toY);
        }

        /// <summary>
        /// A move is traversable only if every module allows it; with no modules every move is.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTraversable(int fromX, int fromY, int toX, int toY)
        {
            for (int i = 0; i < modules.Count; i++)
            {
                var module = modules[i];

                if(!module.IsTraversable(fromX, fromY, toX, toY))
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTraversable(int fromTile, int toTile)
        {
            Tile.GetCoordinates(fromTile, out int fromX, out int fromY);
            Tile.GetCoordinates(toTile, out int toX, out int toY);

            return IsTraversable(fromX, fromY, toX, toY);
        }

        /// <summary>
        /// Short-circuits, so module traversability is asked only for moves that already have a
        /// link.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnectedAndTraversable(int fromX, int fromY, int toX, int toY)
        {
            return IsConnected(fromX, fromY, toX, toY) && IsTraversable(fromX, fromY, toX, toY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnectedAndTraversable(int fromTile, int toTile)
        {
            Tile.GetCoordinates(fromTile, out int fromX, out int fromY);
            Tile.GetCoordinates(toTile, out int toX, out int toY);

            return IsConnectedAndTraversable(fromX, fromY, toX, toY);
        }

        /// <summary>
        /// Overwrites all link bits of the tile, clearing those not in the mask; since links are
        /// shared, this also changes what the neighbours read, so passing 0 cuts the tile off from
        /// all of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetConnectivity(int x, int y, byte connectivity)
        {
            layerData.Set(x, y, 0, (connectivity & 1) == 0 ? false : true);      // 1 is up
            layerData.Set(x, y, 1, (connectivity & 8) == 0 ? false : true);      // 8 is left
            layerData.Set(x, y + 1, 0, (connectivity & 4) == 0 ? false : true);  // 4 is down
            layerData.Set(x + 1, y, 1, (connectivity & 2) == 0 ? false : true);  // 2 is right

            if(_network.connectivityMode == ConnectivityMode.Diagonal)
            {
                layerData.Set(x, y, 2, (connectivity & 64) == 0 ? false : true);          // 64 is up left
                layerData.Set(x, y, 3, (connectivity & 32) == 0 ? false : true);          // 32 is down left
                layerData.Set(x + 1, y + 1, 2, (connectivity & 128) == 0 ? false : true);    // 128 is down right
                layerData.Set(x + 1, y - 1, 3, (connectivity & 16) == 0 ? false : true);     // 16 is up right
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetConnectivity(int index, byte connectivity)
        {
            Tile.GetCoordinates(index, out int x, out int y);

            SetConnectivity(x, y, connectivity);
        }

        /// <summary>
        /// Adds links without removing any: with an existing mask of 1 and a new mask of 2 it
        /// writes 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateConnectivity(int x, int y, byte connectivity)
        {
            SetConnectivity(x, y, (byte)(GetConnectivity(x, y) | connectivity));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateConnectivity(int index, byte connectivity)
        {
            Tile.GetCoordinates(index, out int x, out int y);

            UpdateConnectivity(x, y, connectivity);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsIntersection(int index)
        {
            Tile.GetCoordinates(index, out int x, out int y);

            return IsIntersection(x, y);
        }

        /// <summary>
        /// Indexed by a four-direction mask from 0 to 15; true exactly for masks with three or four
        /// bits set, such as 7 (up, right, down) or 15.
        /// </summary>
        private static bool[] _intersections =
        {
            false, false, false, false, false, false, false, true,
            false, false, false, true, false, true, true, true
        };

        /// <summary>
        /// Masks below 16 have no diagonal bit and use the table; a mask with any diagonal link
        /// counts its links instead, so three or more make an intersection.
        /// </summary>
        public bool IsIntersection(int x, int y)
        {
            byte connectivity = GetConnectivity(x, y);

            return connectivity < _intersections.Length ? _intersections[connectivity] : CountConnectedTiles(x, y) >= 3;
        }

        /// <summary>
        /// Estimates the build cost of a path. A lone empty tile pays for every possible direction;
        /// in longer paths each tile whose existing links lack a required one pays for all
        /// directions if empty, or only for the missing directions if occupied. With connectionCost
        /// 5, existing mask 1 and required mask 3, one direction is new, adding 5. Module costs are
        /// added last.
        /// </summary>
        public double GetPathCost(List<int> path)
        {
            double cost = 0;

            if (path.Count < 2)
            {
                if (path.Count == 1 && At(path[0]) == false)
                {
                    cost += connectionCost * _network.possibleConnectionDirections;
                }
            }
            else
            {
                byte[] connectivities = ConnectivityUtils.CalculateConnectivities(path, false);

                for (int i = 0; i < path.Count; i++)
                {
                    byte existing = GetConnectivity(path[i]);
                    byte required = connectivities[i];

                    // A required mask of 0 also enters this branch, so such a tile is charged in
                    // full when it is empty.
                    if ((existing & required) != required || required == 0)
                    {
                        if (At(path[i]) == false)
                        {
                            cost += connectionCost * _network.possibleConnectionDirections;
                        }
                        else
                        {
                            Direction[] existingDirs = Tile.GetDirsFromConnectivity(existing);
                            Direction[] requiredDirs = Tile.GetDirsFromConnectivity(required);

                            float newDirs = requiredDirs.Count(d => !existingDirs.Contains(d));

                            cost += connectionCost * newDirs;
                        }
                    }
                }
            }

            CallOnModules<double>(module => module.GetPathCost(path), ret => cost += ret);

            return cost;
        }

        #endregion "Connectivity"

        #region "Pathfinding"

        /// <summary>
        /// Builds the vehicle and build pathfinders as configured, then tells each module.
        /// Initialize calls this after Deserialize, so on a loaded game the graph is filled here
        /// from every occupied tile, because the tile cache updates that normally feed it did not
        /// run during loading.
        /// </summary>
        private void InitPathfinding(bool wasLoadedFromSavegame)
        {
            if (hasPathfinding)
            {
                // The heuristics object is static, so all layers share the first one built.
                if (_heuristics == null)
                {
                    _heuristics = new PathfinderHeuristics(
                        Pathfinding.ManhattanHeuristic
                    );
                }

                PathfinderArguments pathfinderArgs = new PathfinderArguments
                {
                    options = PathfinderOptions.MULTITHREADED,
                    indexingMethod = pathfindingIndexing,
                    heuristics = _heuristics,
                    panic = 10000
                };

                // The graph is given GetVehiclePathfinderCost and GetVehiclePathfinderConnections
                // as callbacks, so the module hooks behind them shape vehicle routes.
                pathfinderGraph = new WorldPathfinderGraph(
                    GetVehiclePathfinderCost,
                    GetVehiclePathfinderConnections,
                    adjacentDirsI
                );
                
                pathfinder = new PathfinderInstance(
                    Pathfinding.astar,
                    pathfinderGraph,
                    pathfinderArgs,
                    ValidateVehiclePath,
                    GetVehiclePathfinderAdditionalCost
                );

                if(wasLoadedFromSavegame)
                {
                    for(int i = 0; i < World.SizeIndex; i++)
                    {
                        if(At(i))
                        {
                            pathfinderGraph.UpdateTile(i);
                        }
                    }
                }
            }

            if(hasBuildPathfinding)
            {
                PathfinderArguments buildPathfinderArgs = new PathfinderArguments
                {
                    indexingMethod = buildPathfindingIndexing
                };

                buildPathfinderGraph = new WorldJITPathfinderGraph(
                    GetBuildPathfinderCost,
                    GetBuildPathfinderAdditionalConnections,
                    adjacentDirsI
                );

                // No path validator is given here, while the vehicle pathfinder checks its results
                // with ValidateVehiclePath.
                buildPathfinder = new PathfinderInstance(
                    Pathfinding.astar,
                    buildPathfinderGraph,
                    buildPathfinderArgs,
                    null,
                    GetBuildPathfinderAdditionalCost
                );
            }

            CallOnModules(module => module.OnPathfinderInitialize());
        }

        /// <summary>
        /// Each module receives the running cost and returns the new one in callOrder order, so a
        /// later module can add to or replace an earlier result; with no modules the cost is 0.
        /// </summary>
        public virtual int GetVehiclePathfinderAdditionalCost(int from, int to, int approachedFrom, AStarOpenListNode node)
        {
            int cost = 0;

            for(int i = 0; i < modules.Count; i++)
            {
                cost = modules[i].OnVehiclePathfinderGetAdditionalCost(from, to, approachedFrom, node, cost);
            }

            return cost;
        }

        public virtual int GetBuildPathfinderAdditionalCost(int from, int to, int approachedFrom, AStarOpenListNode node)
        {
            int cost = 0;

            for (int i = 0; i < modules.Count; i++)
            {
                var module = modules[i];

                cost = module.OnBuildPathfinderGetAdditionalCost(from, to, approachedFrom, node, cost);
            }

            return cost;
        }

        /// <summary>
        /// Modules append extra neighbour tiles to the list; steps between tiles that are not
        /// adjacent are later checked only by the modules in ValidateVehiclePath.
        /// </summary>
        protected virtual void GetVehiclePathfinderConnections(int tile, List<int> lst)
        {
            for (int i = 0; i < modules.Count; i++)
            {
                modules[i].OnVehiclePathfinderGetAdditionalConnections(tile, lst);
            }
        }

        protected virtual void GetBuildPathfinderAdditionalConnections(int tile, List<int> lst)
        {
            for (int i = 0; i < modules.Count; i++)
            {
                modules[i].OnBuildPathfinderGetAdditionalConnections(tile, lst);
            }
        }

        /// <summary>
        /// Base cost is 10 for a linked step and int.MaxValue for an unlinked one; modules may then
        /// replace it in turn, even for an unlinked step.
        /// </summary>
        public virtual int GetVehiclePathfinderCost(int from, int to)
        {
            int cost = IsConnected(from, to) == false ? int.MaxValue : 10;

            foreach (var module in modules)
            {
                cost = module.OnVehiclePathfinderGetCost(from, to, cost);
            }

            return cost;
        }

        public virtual int GetBuildPathfinderCost(int from, int to)
        {
            // we need to check CanConnect, not IsConnected, because build pathfinding ignores the vehicle connectivity
            int cost = CanConnect(from, to) == false ? int.MaxValue : 10;

            for (int i = 0; i < modules.Count; i++)
            {
                var module = modules[i];

                cost = module.OnBuildPathfinderGetCost(from, to, cost);
            }

            return cost;
        }

        #endregion

        /// <summary>
        /// Copies the keys first because Remove deletes from the tiles dictionary, and enumerating
        /// it while it changes would throw.
        /// </summary>
        public void RemoveAllTiles()
        {
            foreach (var i in GetAllTiles().ToArray())
            {
                Remove(i);
            }
        }

        /// <summary>
        /// Returns a live view of the dictionary keys, not a copy, so it must not be enumerated
        /// while tiles are placed or removed.
        /// </summary>
        public IEnumerable<int> GetAllTiles()
        {
            return tiles.Keys;
        }

        /// <summary>
        /// The first tile must be occupied. Steps between adjacent tiles need the target occupied,
        /// a link, traversability and every module's Validate; steps between tiles that are not
        /// adjacent are judged only by the modules, so with no modules they pass.
        /// </summary>
        public bool ValidateVehiclePath(List<int> path)
        {
            // Vehicles should be allowed to be spawned on the same tile as their path origin
            // This will also allow connectivity networks to have a non-empty path even if no route can be found

            if(path.Count == 0)
            {
                return true;
            }

            if(At(path[0]) == false)
            {
                return false;
            }

            int prev = path[0];

            for (int i = 1; i < path.Count; i++)
            {
                int tile = path[i];

                if (Tile.IsAdjacent(prev, tile))
                {
                    // If the given parent is in a position adjacent to the given tile and the parent is empty or the connection is not available/traversable
                    if (At(tile) == false || IsConnectedAndTraversable(prev, tile) == false)
                    {
                        return false;
                    }

                    foreach (var module in modules)
                    {
                        if (module.Validate(prev, tile) == false)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    foreach (var module in modules)
                    {
                        if (module.ValidateNonAdjacentPathSegment(prev, tile) == false)
                        {
                            return false;
                        }
                    }
                }

                prev = tile;
            }

            return true;
        }

        /// <summary>
        /// A single tile only needs to be unblocked; longer paths are checked pair by pair with
        /// CanConnect, which includes the blocking test, and the first failing pair yields a
        /// localized message with both coordinates. Modules run last and may reject with their own
        /// message.
        /// </summary>
        public bool ValidatePathPlacement(List<int> path, out string validationError)
        {
            validationError = string.Empty;

            if (path.Count == 1 && worldBlock.IsBlocked(path[0], _network.checkBlockMask))
            {
                validationError = LocalizedTextTable.instance.cannotBuildHereError;

                return false;
            }

            for (int i = 1; i < path.Count; i++)
            {
                int from = path[i - 1];
                int to = path[i];

                if (!CanConnect(from, to))
                {
                    validationError = string.Format(LocalizedTextTable.instance.cannotConnectError, Tile.GetCoordinateString(from), Tile.GetCoordinateString(to));

                    return false;
                }
            }

            foreach (var module in modules)
            {
                if (!module.ValidatePathPlacement(path, out validationError))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Flags for Place; FORCE_REPLACE_OWNER makes placing on an occupied tile take over its
        /// owner, which is otherwise kept.
        /// </summary>
        [Flags]
        public enum PlaceOptions
        {
            NONE = 0,
            FORCE_REPLACE_OWNER = 1 << 0
        }

        /// <summary>
        /// Computes link masks from the path when none are given. Modules may replace both the path
        /// and the masks by reference before placing, and the loop uses the replaced ones, so
        /// masks[i] must stay aligned with path[i].
        /// </summary>
        public void PlacePath(List<int> path, IActor owner, byte[] connectivities = null, PlaceOptions options = PlaceOptions.NONE)
        {
            if (connectivities == null)
            {
                connectivities = ConnectivityUtils.CalculateConnectivities(path, false);
            }

            foreach (var module in modules)
            {
                module.OnPrePlacePath(ref path, ref connectivities, owner);
            }

            for (int i = 0; i < path.Count; i++)
            {
                Place(path[i], owner, connectivities[i], options);
            }

            foreach (var module in modules)
            {
                module.OnPostPlacePath(ref path, ref connectivities, owner);
            }
        }

        /// <summary>
        /// Adds a tile or extends an existing one. Occupancy is read before the map bit is set, so
        /// an existing owner is kept unless FORCE_REPLACE_OWNER is given. The tile gets this
        /// layer's block reason, its visualization state is reset, and links are OR'd in, so links
        /// already present stay.
        /// </summary>
        public void Place(int tile, IActor owner, byte connectivity, PlaceOptions options = PlaceOptions.NONE)
        {
            foreach (var module in modules)
            {
                module.OnPrePlace(tile, connectivity, owner);
            }

            bool owned = At(tile);

            _tileMap.Set(tile, 0, true);

            worldBlock.blocked[tile] |= layerBlockReason;
            tiles[tile] = new ConnectivityVisualizationState();

            UpdateConnectivity(tile, connectivity);
            // Redraws this tile and its neighbours and refreshes their pathfinder entries before
            // the owner is set and the post-place hooks run.
            UpdateTile(tile);

            if (owned == false || (options & PlaceOptions.FORCE_REPLACE_OWNER) != 0)
            {
                SetOwner(tile, owner);
            }

            foreach (var module in modules)
            {
                module.OnPostPlace(tile, connectivity, owner);
            }

            if (triggerTileUpdate)
            {
                worldInstance.UpdateTile(tile, WorldUpdateMask.NETWORK_TILE_PLACED);
            }
        }

        /// <summary>
        /// Returns at once for tiles At reports empty. The mask is read before it is cleared so
        /// post-remove modules learn which links the tile had; clearing it also drops the
        /// neighbours' shared links, and UpdateTile runs after the modules so neighbours redraw
        /// without them.
        /// </summary>
        public void Remove(int tile)
        {
            if (At(tile) == false)
            {
                return;
            }

            foreach (var module in modules)
            {
                module.OnPreRemove(tile);
            }

            _tileMap.Set(tile, 0, false);

            worldBlock.blocked[tile] &= ~layerBlockReason;
            tiles.Remove(tile);

            byte connectivity = GetConnectivity(tile);
            SetConnectivity(tile, 0);
            SetOwner(tile, null);

            foreach (var module in modules)
            {
                module.OnPostRemove(tile, connectivity);
            }

            UpdateTile(tile);

            if (triggerTileUpdate)
            {
                worldInstance.UpdateTile(tile, WorldUpdateMask.NETWORK_TILE_REMOVED);
            }
        }

        /// <summary>
        /// Does nothing when the layer has no one-way module; the two-way method below behaves the
        /// same way.
        /// </summary>
        public void MakePathOneWay(List<int> path, IActor actor)
        {
            var module = GetModule<OneWayTraversabilityModule>();

            if(module == null)
            {
                return;
            }

            module.MakePathOneWay(path, actor);
        }

        public void MakePathTwoWay(List<int> path, IActor actor)
        {
            var module = GetModule<OneWayTraversabilityModule>();

            if (module == null)
            {
                return;
            }

            module.MakePathTwoWay(path, actor);
        }

        /// <summary>
        /// Neighbours are redrawn too because links sit on shared edges, so a change here changes
        /// their masks. Each redraw is followed by a tile cache update for the same tile, and
        /// offsets that land outside the world are skipped by Tile.IsValid.
        /// </summary>
        public virtual void UpdateTile(int tile)
        {
            // We also re-evaluate the visualization of the adjacent tiles.

            for(int i = 0; i < modules.Count; i++)
            {
                modules[i].OnPreUpdateTile(tile);
            }

            DoUpdateTile(tile);
            QueueTileCacheUpdate(tile);

            int[] dirs = adjacentDirs;

            foreach (int d in dirs)
            {
                int t = tile + d;

                if (Tile.IsValid(t))
                {
                    DoUpdateTile(t);
                    QueueTileCacheUpdate(t);
                }
            }

            for (int i = 0; i < modules.Count; i++)
            {
                modules[i].OnPostUpdateTile(tile);
            }

            onTileUpdate?.Invoke(tile);
        }

        /// <summary>
        /// Redraws one tile between the module pre and post hooks, then raises onDoTileUpdate,
        /// without touching the pathfinder graph.
        /// </summary>
        protected virtual void DoUpdateTile(int tile)
        {
            for (int i = 0; i < modules.Count; i++)
            {
                modules[i].OnPreDoUpdateTile(tile);
            }

            UpdateVisualization(tile);

            for (int i = 0; i < modules.Count; i++)
            {
                modules[i].OnPostDoUpdateTile(tile);
            }

            onDoTileUpdate?.Invoke(tile);
        }

        /// <summary>
        /// Old visuals are removed first. New ones are drawn only when the tile is occupied,
        /// counting modules, and not suppressed; the owned flag passed to drawing ignores modules,
        /// so it marks tiles this layer placed itself. The returned state replaces the stored one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateVisualization(int tile)
        {
            // Remove existing visualizations, if any
            byte connectivity = GetConnectivity(tile);
            bool owned = At(tile, true);

            viz.CleanVisualization(tile);

            if (At(tile) && viz.IsTileVisualizationSuppressed(tile) == false)
            {
                tiles[tile] = viz.DrawVisualization(
                    tile,
                    connectivity,
                    owned
                );
            }
        }

        /// <summary>
        /// Static, created once by the first layer that builds a vehicle pathfinder and reused by
        /// the rest.
        /// </summary>
        private static PathfinderHeuristics _heuristics;

        private void InitBaseVisualizations()
        {
            for (int i = 0; i < baseVisualizations.Length; i++)
            {
                viz.RegisterVisualizationPrefab((ulong)i, baseVisualizations[i]);
            }
        }

        /// <summary>
        /// Runs the cache update at once; nothing is queued.
        /// </summary>
        public void QueueTileCacheUpdate(int tile)
        {
            DoTileCacheUpdate(tile);
        }

        /// <summary>
        /// Redraws every tile index in the world but does not refresh the pathfinder graph or raise
        /// onTileUpdate.
        /// </summary>
        public void UpdateAllTiles()
        {
            for (int i = 0; i < World.SizeIndex; i++)
            {
                DoUpdateTile(i);
            }
        }

        /// <summary>
        /// Starts at 1 and lets each module adjust it by reference in callOrder order.
        /// </summary>
        public float GetMovementCoefficient(int index)
        {
            float coeff = 1.0f;

            int moduleCount = modules.Count;

            for (int i = 0; i < moduleCount; i++)
            {
                modules[i].OnGetMovementCoefficient(index, ref coeff);
            }

            return coeff;
        }

        /// <summary>
        /// Returns null for empty tiles and for tiles with no stored visualization state.
        /// </summary>
        public ConnectivityVisualizationSpecialHeightPlane GetSpecialHeightPlane(int tile)
        {
            if(At(tile) == false)
            {
                return null;
            }

            if (!tiles.TryGetValue(tile, out var state))
            {
                return null;
            }

            return this.viz.GetSpecialHeightPlane(state);
        }

        /// <summary>
        /// The graph is null without vehicle pathfinding or before InitPathfinding runs, so updates
        /// then reach only the modules and listeners.
        /// </summary>
        protected void DoTileCacheUpdate(int tile)
        {
            for(int i = 0; i < modules.Count; i++)
            {
                modules[i].OnPreTileCacheUpdate(tile);
            }

            if(pathfinderGraph != null)
            {
                pathfinderGraph.UpdateTile(tile);
            }

            for (int i = 0; i < modules.Count; i++)
            {
                modules[i].OnPostTileCacheUpdate(tile);
            }

            onTileCacheUpdate?.Invoke(tile);
        }

        /// <summary>
        /// Checks this layer's own bit first, then each module's occupancy unless ignoreModules is
        /// set; the null check lets this run before Initialize creates the module list.
        /// </summary>
        public bool At(int index, bool ignoreModules = false)
        {
            if(_tileMap.Get(index, 0))
            {
                return true;
            }

            if(!ignoreModules && modules != null) for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].Get(index))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both tiles must be free of the network's block mask. For adjacent tiles, each
        /// direction's single-link mask must have a registered visualization, so a link is allowed
        /// only if it can be drawn; modules then get a veto. Tiles that are not adjacent skip the
        /// visualization test.
        /// </summary>
        public bool CanConnect(int tile1, int tile2)
        {
            if(worldBlock.IsBlocked(tile1, _network.checkBlockMask) || worldBlock.IsBlocked(tile2, _network.checkBlockMask))
            {
                return false;
            }

            if(Tile.IsAdjacent(tile1, tile2))
            {
                byte fromTile1 = Tile.GetConnectivity(tile1, tile2);
                byte fromTile2 = Tile.GetConnectivity(tile2, tile1);

                if (!viz.HasVisualization(fromTile1) || !viz.HasVisualization(fromTile2))
                {
                    return false;
                }
            }

            bool output = true;

            for (int i = 0; i < modules.Count; i++)
            {
                var module = modules[i];

                if(!module.CanConnect(tile1, tile2))
                {
                    output = false;
                    break;
                }
            }

            return output;
        }

        /// <summary>
        /// Invokes the action on each module in callOrder order.
        /// </summary>
        public void CallOnModules(Action<ConnectivityNetworkLayerModule> action)
        {
            for(int i = 0; i < modules.Count; i++)
            {
                action.Invoke(modules[i]);
            }
        }


        /// <summary>
        /// Hands each module's return value to the handler, as GetPathCost does to sum module
        /// costs.
        /// </summary>
        public void CallOnModules<TReturn>(Func<ConnectivityNetworkLayerModule, TReturn> action, Action<TReturn> valueHandler)
        {
            for (int i = 0; i < modules.Count; i++)
            {
                valueHandler.Invoke(action(modules[i]));
            }
        }

        /// <summary>
        /// Combines module results with OR or AND and stops at the first result that settles it;
        /// with no modules OR yields false and AND yields true.
        /// </summary>
        public bool CallOnModules(Func<ConnectivityNetworkLayerModule, bool> fnc, bool orOperation)
        {
            // orOperation == true -> OR
            // orOperation == false -> AND

            bool output = orOperation ? false : true;

            if (orOperation)
            {
                output = false;

                for (int i = 0; i < modules.Count; i++)
                {
                    output |= fnc(modules[i]);

                    if (output)
                    {
                        break;
                    }
                }
            }
            else
            {
                output = true;

                for (int i = 0; i < modules.Count; i++)
                {
                    output &= fnc(modules[i]);

                    if (!output)
                    {
                        break;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Looks up the stored actor id; if that gives no actor, the first module whose owner id
        /// resolves to an actor wins. Empty tiles, counting modules, return null.
        /// </summary>
        public IActor GetOwner(int tile)
        {
            if(At(tile) == false)
            {
                return null;
            }

            IActor output = ActorManager.instance.GetActor(owners[tile]);

            if(output == null)
            {
                // Maybe the layer owning this tile is a module
                foreach(var module in modules)
                {
                    output = ActorManager.instance.GetActor(module.GetOwner(tile));

                    if(output != null)
                    {
                        return output;
                    }
                }

            }

            return output;
        }

        /// <summary>
        /// Stores the actor id as one byte, or 0 for no owner.
        /// </summary>
        public void SetOwner(int tile, IActor actor)
        {
            owners[tile] = actor != null ? (byte) actor.id : (byte) 0;
        }

        #region "Serialization"

        /// <summary>
        /// Writes link bits, tile indices, their states, owners, then each module in callOrder
        /// order; Deserialize reads in exactly this order, so both must change together.
        /// </summary>
        public byte[] Serialize()
        {
            if(doNotSaveData)
            {
                return new byte[0];
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    Serializer.Serialize(writer, layerData.data);

                    List<int> tileIndices = new List<int>();
                    List<ConnectivityVisualizationState> tileStates = new List<ConnectivityVisualizationState>();

                    foreach(var kv in tiles)
                    {
                        tileIndices.Add(kv.Key);
                        tileStates.Add(kv.Value);
                    }

                    Serializer.Serialize(writer, tileIndices.ToArray());
                    Serializer.Serialize(writer, tileStates.ToArray());
                    Serializer.Serialize(writer, owners);

                    for(int i = 0; i < modules.Count; i++)
                    {
                        modules[i].Serialize(writer);
                    }
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// layerData must already exist, so this runs from Initialize after creating it. The
        /// occupancy map is not saved; it is rebuilt from the saved states, setting a tile only
        /// when its state has drawMain set.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            if (doNotSaveData)
            {
                return;
            }

            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    layerData.data = (uint[]) Serializer.Deserialize(reader);

                    tiles = new Dictionary<int, ConnectivityVisualizationState>();
                    _tileMap = new NBitDataMap(1);

                    int[] tileIndices = (int[]) Serializer.Deserialize(reader);
                    ConnectivityVisualizationState[] tileStates = (ConnectivityVisualizationState[]) Serializer.Deserialize(reader);

                    for (int i = 0; i < tileIndices.Length; i++)
                    {
                        tiles.Add(tileIndices[i], tileStates[i]);

                        if(tileStates[i].drawMain)
                        {
                            _tileMap.Set(tileIndices[i], 0, true);
                        }
                    }

                    owners = (byte[]) Serializer.Deserialize(reader);

                    for (int i = 0; i < modules.Count; i++)
                    {
                        modules[i].Deserialize(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the post-load notice to each module in callOrder order.
        /// </summary>
        public void AfterSavegameLoad()
        {
            for(int i = 0; i < modules.Count; i++)
            {
                modules[i].AfterSavegameLoad();
            }
        }

        #endregion "Serialization"

        /// <summary>
        /// Creates the empty containers and finds the visualization component, world references and
        /// parent network; modules and layerData stay unset until Initialize, which must follow.
        /// </summary>
        public void Awake()
        {
            tiles = new Dictionary<int, ConnectivityVisualizationState>();
            _tileMap = new NBitDataMap(1);
            owners = new byte[World.SizeIndex];

            visualizations = GetComponent<ConnectivityNetworkLayerVisualizations>();
            worldBlock = World.Block;
            worldInstance = World.instance;
            _network = GetComponentInParent<ConnectivityNetwork>();
        }

        public void Initialize(byte[] savegameData)
        {
            // Two bits per tile for the vertical and horizontal link, four when the two diagonals
            // are added.
            layerData = new NBitDataMap(_network.connectivityMode == ConnectivityMode.Direct ? 2 : 4);

            // This order is used by every module loop in the class.
            modules = GetComponents<ConnectivityNetworkLayerModule>().OrderBy(m => m.callOrder).ToList();

            InitBaseVisualizations();

            // Full visualizations count
            int visualizationStateOffset = _network.connectivityMode == ConnectivityMode.Direct ? 4 : 8;
            // Base states take one bit per direction, 4 or 8, and each module gets the next free
            // range: in Direct mode a first module with 3 visualization bits starts at 4 and the
            // second at 7. Additional bits are handed out from 0 the same way.
            int additionalStateOffset = 0;

            foreach (var module in modules)
            {
                module.Initialize(savegameData != null);
                module.SetVisualizationStateOffset(visualizationStateOffset, additionalStateOffset);
                module.RegisterVisualizationStates(viz);

                visualizationStateOffset += module.visualizationBits;
                additionalStateOffset += module.additionalVisualizationBits;
            }

            viz.InitVisualizations(modules);

            // Redraws this layer's tile whenever a suppressing layer redraws it, since suppression
            // decides whether the tile is drawn here.
            foreach(var layer in viz.visualizationSuppressors)
            {
                layer.onDoTileUpdate += DoUpdateTile;
            }
             
            // Loading happens before pathfinding is built so InitPathfinding can fill the vehicle
            // graph from the loaded tiles.
            if(savegameData != null)
            {
                Deserialize(savegameData);
            }

            InitPathfinding(savegameData != null);
        }
    }
}

/*
 * Runs road-building path searches for actors over one connectivity network, using a building
 * pathfinder and arguments held in static fields. Every public search takes a static lock;
 * PrepareSearch then loads the actor, blocked tiles, earlier path tiles and cost values into
 * shared state, and the pathfinder calls CostFunction for each step, which reads that state.
 * Initialize, called at world ready, must run before any search, because it fetches the network
 * instance, its tunnel and bridge module and the pathfinder. FindPathToStateRoad and
 * FindPathToBorder pass start as both start and target and replace the heuristic.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata;

public class AiPlayerSharedPathfinder : MonoBehaviour, IAiPlayerPathfinder, IWorldReadyListener
{
	public struct CostValues
	{
		public int buildRoadPenalty;

		public int buildTurnPenalty;

		public int buildRampPenalty;

		public int buildWormholePenaltyPerTile;
	}

	[GameDataObjectProperty(typeof(ConnectivityNetwork))]
	public ConnectivityNetwork network;

	/// <summary>
	/// Copied into the search arguments by Initialize; zero or a negative value becomes
	/// int.MaxValue.
	/// </summary>
	public int panic = 100000;

	public int buildRoadPenalty = 100;

	public int buildTurnPenalty = 200;

	public int buildRampPenalty = 1000;

	public int buildWormholePenaltyPerTile = 200;

	private CostValues _costValues;

	private bool _initialized;

	/// <summary>
	/// Static, so it is shared across instances and only meaningful inside the lock during one
	/// search.
	/// </summary>
	private static HashSet<int> _blockedTiles = new HashSet<int>();

	private static HashSet<int> _previousPathsTiles = new HashSet<int>();

	private ConnectivityNetwork _networkInstance;

	private TunnelBridgeModule _tunnelBridgeModule;

	private static readonly object _pathfinderLock = new object();

	private static PathfinderInstance _pathfinder;

	private static PathfinderArguments _pathfinderArguments;

	/// <summary>
	/// Read by CostFunction for the permit check on AiPlayer actors.
	/// </summary>
	private static IActor _currentActor;

	public Path FindPath(int start, int target, IActor actor, List<int> blockedTiles = null, List<Path> previousPaths = null)
	{
		lock (_pathfinderLock)
		{
			PrepareSearch(actor, blockedTiles, previousPaths, GetDefaultValues());
			return _pathfinder.FindPath(start, target, _pathfinderArguments);
		}
	}

	public Path FindPath(int start, int target, IActor actor, CostValues costValues, List<int> blockedTiles = null, List<Path> previousPaths = null)
	{
		lock (_pathfinderLock)
		{
			PrepareSearch(actor, blockedTiles, previousPaths, costValues);
			return _pathfinder.FindPath(start, target, _pathfinderArguments);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void PrepareSearch(IActor actor, List<int> blockedTiles, List<Path> previousPaths, CostValues costValues)
	{
		// CostFunction reads these values during the FindPath call that follows, which is why
		// every caller sets them under the same lock.
		_costValues = costValues;
		_currentActor = actor;
		_blockedTiles.Clear();
		if (blockedTiles != null)
		{
			for (int i = 0; i < blockedTiles.Count; i++)
			{
				_blockedTiles.Add(blockedTiles[i]);
			}
		}
		_previousPathsTiles.Clear();
		if (previousPaths == null)
		{
			return;
		}
		for (int j = 0; j < previousPaths.Count; j++)
		{
			Path path = previousPaths[j];
			for (int k = 0; k < path.tiles.Count; k++)
			{
				_previousPathsTiles.Add(path.tiles[k]);
			}
		}
	}

	/// <summary>
	/// Returns the extra cost of stepping from tileFrom to tileTo, where int.MaxValue means the
	/// step is impassable; the checks run from blocked tiles to permits to adjacency before any
	/// penalty.
	/// </summary>
	public int CostFunction(int tileFrom, int tileTo, int approachedFrom, AStarOpenListNode node)
	{
		if (TileBlocked(tileFrom) || TileBlocked(tileTo))
		{
			return int.MaxValue;
		}
		// AI players may only enter regions whose permit they own; other actor types skip this
		// check.
		if (_currentActor is AiPlayer && !ReferenceEquals(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tileTo)), _currentActor))
		{
			return int.MaxValue;
		}
		// A step between tiles that are not adjacent is allowed only as a wormhole jump from
		// tileFrom to its destination.
		if (!Tile.IsAdjacent(tileFrom, tileTo) && !(WormholeManager.instance.TryGetWormholeAtLocation(tileFrom, out var type, out var destination) && destination == tileTo))
		{
			return int.MaxValue;
		}
		int cost = 0;
		// Tiles already on the road layer, or on an earlier planned path, skip both the turn and
		// the road-building penalties.
		bool onRoadOrPlannedPath = _networkInstance.realityLayer.At(tileTo) || _previousPathsTiles.Contains(tileTo);
		// Turning compares the tile approached from with tileTo: from (5,5) through (6,5) to
		// (6,6), both dx and dy are 1, so it counts as a turn.
		if (!onRoadOrPlannedPath && Turning(approachedFrom, tileTo))
		{
			cost += _costValues.buildTurnPenalty;
		}
		int wormholeCost = 0;
		if (WormholeManager.instance.TryGetWormholeAtLocation(tileFrom, out var wormholeType, out var wormholeExit) && wormholeExit == tileTo)
		{
			// A jump counts as new when neither end already has a structure of that wormhole type,
			// and it costs the per-tile penalty times the straight distance, for example 200 × 4 =
			// 800.
			bool newWormhole = (wormholeType == WormholeType.BRIDGE && !_tunnelBridgeModule.HasBridge(tileFrom) && !_tunnelBridgeModule.HasBridge(tileTo)) || (wormholeType == WormholeType.TUNNEL && !_tunnelBridgeModule.HasTunnel(tileFrom) && !_tunnelBridgeModule.HasTunnel(tileTo));
			if (newWormhole)
			{
				wormholeCost = _costValues.buildWormholePenaltyPerTile * (int)Tile.DistanceStraight(tileFrom, tileTo);
			}
		}
		// A new wormhole's cost replaces the road and ramp penalties; otherwise an off-road tileTo
		// pays buildRoadPenalty.
		if (wormholeCost > 0)
		{
			cost += wormholeCost;
		}
		else if (!onRoadOrPlannedPath)
		{
			cost += _costValues.buildRoadPenalty;
			// With the defaults, a non-flat off-road tile costs 100 + 1000 = 1100, plus 200 more
			// if the step turns.
			if (World.instance.block.IsBlocked(tileTo, BlockReason.NonFlat))
			{
				cost += _costValues.buildRampPenalty;
			}
		}
		return cost;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool TileBlocked(int tile)
	{
		return _blockedTiles.Contains(tile);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool Turning(int from, int to)
	{
		Tile.GetCoordinates(from, out var x, out var y);
		Tile.GetCoordinates(to, out var x2, out var y2);
		int dx = Mathf.Abs(x - x2);
		int dy = Mathf.Abs(y - y2);
		return dx != 0 && dy != 0;
	}

	public Path FindPathToStateRoad(int start, IActor actor, List<int> blockedTiles = null, List<Path> previousPaths = null)
	{
		lock (_pathfinderLock)
		{
			PrepareSearch(actor, blockedTiles, previousPaths, GetDefaultValues());
			// Works on a clone, so the changed panic and heuristic do not leak into the shared
			// arguments used by FindPath.
			PathfinderArguments pathfinderArguments = _pathfinderArguments.Clone();
			pathfinderArguments.panic = int.MaxValue;
			pathfinderArguments.heuristics = delegate(int fromX, int fromY, int toX, int toY)
			{
				int index = Tile.GetIndex(toX, toY);
				ConnectivityNetworkLayer realityLayer = _networkInstance.realityLayer;
				bool onStateRoad = realityLayer.At(index) && realityLayer.GetOwner(index) == State.instance;
				// The goal given equals start, and the heuristic is 0 on a State-owned road tile
				// and 10 elsewhere, which steers the search toward such tiles.
				return (!onStateRoad) ? 10 : 0;
			};
			return _pathfinder.FindPath(start, start, pathfinderArguments);
		}
	}

	public Path FindPathToBorder(int start, Direction border, IActor actor, List<int> blockedTiles = null, List<Path> previousPaths = null)
	{
		lock (_pathfinderLock)
		{
			PrepareSearch(actor, blockedTiles, previousPaths, GetDefaultValues());
			PathfinderArguments pathfinderArguments = _pathfinderArguments.Clone();
			pathfinderArguments.panic = int.MaxValue;
			// The estimate is the distance to the chosen border times 10, so a tile 7 tiles from
			// it scores 70.
			pathfinderArguments.heuristics = (int fromX, int fromY, int toX, int toY) => Tile.DistanceToBorder(toX, toY, border) * 10;
			return _pathfinder.FindPath(start, start, pathfinderArguments);
		}
	}

	public CostValues GetDefaultValues()
	{
		return new CostValues
		{
			buildRampPenalty = buildRampPenalty,
			buildRoadPenalty = buildRoadPenalty,
			buildTurnPenalty = buildTurnPenalty,
			buildWormholePenaltyPerTile = buildWormholePenaltyPerTile
		};
	}

	public bool ValidatePathPlacement(List<int> tiles)
	{
		string msg;
		// Only the result is returned; the validation message is dropped.
		return _networkInstance.realityLayer.ValidatePathPlacement(tiles, out msg);
	}

	public void Initialize()
	{
		// Later calls on the same instance do nothing, but the pathfinder and its arguments are
		// static and shared across instances.
		if (!_initialized)
		{
			_networkInstance = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(network.networkName);
			_tunnelBridgeModule = _networkInstance.realityLayer.GetModule<TunnelBridgeModule>();
			_pathfinder = _networkInstance.buildingPathfinder;
			_pathfinderArguments = _pathfinder.standardArguments.Clone();
			_pathfinderArguments.options &= ~(PathfinderOptions)1;
			// Plugs CostFunction into every search made with these arguments, including the clones
			// made in FindPathToStateRoad and FindPathToBorder.
			_pathfinderArguments.additionalCostFnc = CostFunction;
			_pathfinderArguments.panic = ((panic <= 0) ? int.MaxValue : panic);
			_initialized = true;
		}
	}

	public void OnWorldBecameReady(bool isLoadedFromSavegame)
	{
		Initialize();
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Owns the tile quadrant locks that vehicles take ahead of them. A vehicle driving in a
	/// direction holds the two quadrants of its right-hand lane; on a tile where it turns it holds
	/// the lanes it enters and leaves by. Quadrant bits: 1 south-west, 2 south-east, 4 north-east,
	/// 8 north-west.
	/// </summary>
	[SavegameManagerObject]
	public class TrafficManager : ManagerBehaviour<TrafficManager>
	{
		private const byte ALL_QUADRANTS = 15;

		/// <summary>
		/// Indexed by Direction: South, East, North, West.
		/// </summary>
		private static readonly byte[] _laneQuadrants = { 1 | 8, 1 | 2, 2 | 4, 4 | 8 };

		/// <summary>
		/// How many path tiles a vehicle locks ahead of its position.
		/// </summary>
		public int lockAheadAmount = 3;

		public bool showDebugVisualization;

		[SavegameSerialized]
		public LockingManager lockingManager;

		private LockingDebugManager _debug;

		public void Initialize(bool isLoadedFromSavegame = false)
		{
			if (!isLoadedFromSavegame || lockingManager == null)
				lockingManager = new LockingManager(World.Size);
			_debug = new LockingDebugManager(lockingManager, 0);
		}

		public void UpdateDebugVisualization()
		{
			if (_debug == null)
				return;
			if (_debug.isEnabled != showDebugVisualization)
				_debug.SetEnabled(showDebugVisualization);
			if (showDebugVisualization)
				_debug.Update();
		}

		/// <summary>
		/// For a path of world positions, one entry per tile passed.
		/// </summary>
		public void CalculatePathQuadrants(ReadOnlyList<Vector3> path, List<LockInfo> lockInfo)
		{
			List<int> tiles = ListPool<int>.Get();
			for (int i = 0; i < path.count; i++)
			{
				int tile = Tile.GetIndex(path[i]);
				if (tiles.Count == 0 || tiles[tiles.Count - 1] != tile)
					tiles.Add(tile);
			}
			CalculatePathQuadrants(tiles, lockInfo);
			ListPool<int>.Return(tiles);
		}

		/// <summary>
		/// The lock entries follow the tiles that the waypoints pass, the leaving and parking paths' tiles included, one to one with
		/// the mover's tile lengths; wormholes do not change them.
		/// </summary>
		public void CalculatePathQuadrants(WaypointPath waypointPath, List<int> tilePath, TunnelBridgeModule tunnelBridgeModule, List<LockInfo> lockInfo)
		{
			List<Vector3> positions = ListPool<Vector3>.Get();
			for (int i = 0; i < waypointPath.count; i++)
			{
				waypointPath.GetWaypoint(i, out Vector3 position, out _);
				positions.Add(position);
			}
			CalculatePathQuadrants(new ReadOnlyList<Vector3>(positions), lockInfo);
			ListPool<Vector3>.Return(positions);
		}

		private static void CalculatePathQuadrants(List<int> tiles, List<LockInfo> lockInfo)
		{
			for (int i = 0; i < tiles.Count; i++)
			{
				byte quadrants = 0;
				if (i > 0)
					quadrants |= GetLaneQuadrants(tiles[i - 1], tiles[i]);
				if (i < tiles.Count - 1)
					quadrants |= GetLaneQuadrants(tiles[i], tiles[i + 1]);
				lockInfo.Add(new LockInfo { tile = tiles[i], layer = 0, quadrants = quadrants == 0 ? ALL_QUADRANTS : quadrants });
			}
		}

		/// <summary>
		/// Diagonal and non-adjacent steps hold the whole tile.
		/// </summary>
		private static byte GetLaneQuadrants(int from, int to)
		{
			if (!Tile.IsAdjacent(from, to))
				return ALL_QUADRANTS;
			int dir = Tile.GetDirection(from, to);
			return dir < _laneQuadrants.Length ? _laneQuadrants[dir] : ALL_QUADRANTS;
		}
	}
}

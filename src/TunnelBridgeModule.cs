/*
 * Records the bridge and tunnel links that a network layer places and feeds them to costing and
 * pathfinding. OnPostPlacePath turns each non-adjacent step of a placed path into a two-way link,
 * first unlinking both ends so that each tile ends at most one link. OnPreRemove unlinks a removed
 * tile. The vehicle pathfinder gets each link's far end as an extra neighbour and scales that
 * step's cost. Only the two link maps are saved; the bridge segment map is rebuilt from them on
 * load.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Keeps the bridges and tunnels of a layer: a placed path step between two non-adjacent tiles
	/// links them, as a tunnel where the world has a tunnel wormhole between them, otherwise as a
	/// bridge. Each end maps to the other; every tile a bridge spans, ends included, maps to its
	/// two ends.
	/// </summary>
	public class TunnelBridgeModule : ConnectivityNetworkLayerModule
	{
		public double bridgeBaseCost;
		public double tunnelBaseCost;
		public double bridgeTileCost;
		public double tunnelTileCost;
		public float bridgePathfinderCostMultiplier = 1;
		public float tunnelPathfinderCostMultiplier = 1;
		public BlockReason undergroundBlock;
		public GameObject[] ramps;
		public GameObject[] segments;
		public GameObject[] tunnelEntrances;

		/// <summary>
		/// Both directions of each link are stored, so either end finds the other.
		/// </summary>
		protected Dictionary<int, int> _bridges = new Dictionary<int, int>();
		protected Dictionary<int, int> _tunnels = new Dictionary<int, int>();
		/// <summary>
		/// Maps every tile a bridge spans, ends included, to that bridge's two end tiles.
		/// </summary>
		private readonly Dictionary<int, Int2> _bridgeSegments = new Dictionary<int, Int2>();

		public override void Initialize(bool isLoadedFromSavegame) { }

		public bool HasBridge(int tile)
		{
			return _bridges.ContainsKey(tile);
		}

		public bool HasTunnel(int tile)
		{
			return _tunnels.ContainsKey(tile);
		}

		public bool HasBridgeOrTunnel(int tile)
		{
			return HasBridge(tile) || HasTunnel(tile);
		}

		public bool TryGetBridgeExit(int entrance, out int exit)
		{
			return _bridges.TryGetValue(entrance, out exit);
		}

		public bool TryGetBridgeOrTunnelExit(int entrance, out int exit)
		{
			// Bridges are checked first; a tunnel is looked up only when the tile has no bridge.
			return _bridges.TryGetValue(entrance, out exit) || _tunnels.TryGetValue(entrance, out exit);
		}

		public bool TryGetBridgeBySegment(int tile, out Int2 bridgeEndpoints)
		{
			return _bridgeSegments.TryGetValue(tile, out bridgeEndpoints);
		}

		/// <summary>
		/// True when any tile from entrance to exit, ends included, lies under an existing bridge.
		/// </summary>
		public bool IntersectsAnyBridge(int entrance, int exit)
		{
			List<int> span = PathHelper.GetTilesInbetweenWormhole(entrance, exit, true);
			bool intersects = span.Exists(t => _bridgeSegments.ContainsKey(t));
			ListPool<int>.Return(span);
			return intersects;
		}

		/// <summary>
		/// The straight connectivity of the bridge spanning the tile, or 0.
		/// </summary>
		public byte GetBridgeDirectionAtTile(int tile)
		{
			if (!_bridgeSegments.TryGetValue(tile, out Int2 ends))
				return 0;
			byte dir = Tile.GetDirectionNonAdjacent(ends.x, ends.y);
			// Combining the direction with its inverse gives a straight line open at both ends.
			return (byte)(Tile.GetConnectivity(dir) | Tile.GetConnectivity(Tile.InvertDirection(dir)));
		}

		/// <summary>
		/// Each new link costs its base cost plus the tile cost for every tile it spans.
		/// </summary>
		public override double GetPathCost(List<int> path)
		{
			double cost = 0;
			for (int i = 0; i < path.Count - 1; i++)
			{
				int from = path[i];
				int to = path[i + 1];
				// Adjacent steps cost nothing here, nor does a step that follows an existing link
				// to the same exit, since that link is already built.
				if (Tile.IsAdjacent(from, to) || (TryGetBridgeOrTunnelExit(from, out int existing) && existing == to))
					continue;
				List<int> span = PathHelper.GetTilesInbetweenWormhole(from, to);
				// For example, a bridge with a base cost of 100, a tile cost of 10 and a span of 3
				// tiles costs 130.
				cost += IsTunnel(from, to) ? tunnelBaseCost + tunnelTileCost * span.Count : bridgeBaseCost + bridgeTileCost * span.Count;
				ListPool<int>.Return(span);
			}
			return cost;
		}

		public override void OnPostPlacePath(ref List<int> path, ref byte[] connectivity, IActor owner = null)
		{
			for (int i = 0; i < path.Count - 1; i++)
			{
				int from = path[i];
				int to = path[i + 1];
				if (Tile.IsAdjacent(from, to))
					continue;
				// Clearing the old links of both ends first means no stale reverse entry or bridge
				// segment outlives a replaced link.
				Unlink(from);
				Unlink(to);
				Dictionary<int, int> links = IsTunnel(from, to) ? _tunnels : _bridges;
				links[from] = to;
				links[to] = from;
				// Only bridges record segments; tunnels pass under tiles without claiming them.
				if (links == _bridges)
					AddSegments(from, to);
			}
		}

		public override void OnPreRemove(int tile)
		{
			Unlink(tile);
		}

		public override void OnVehiclePathfinderGetAdditionalConnections(int tile, List<int> lst)
		{
			if (TryGetBridgeOrTunnelExit(tile, out int exit))
				lst.Add(exit);
		}

		public override int OnVehiclePathfinderGetCost(int from, int to, int currentCost)
		{
			// A cost of int.MaxValue is returned as is rather than scaled.
			if (currentCost == int.MaxValue)
				return currentCost;
			if (_bridges.TryGetValue(from, out int exit) && exit == to)
				return (int)(currentCost * bridgePathfinderCostMultiplier);
			if (_tunnels.TryGetValue(from, out exit) && exit == to)
				return (int)(currentCost * tunnelPathfinderCostMultiplier);
			return currentCost;
		}

		private static bool IsTunnel(int from, int to)
		{
			WormholeManager wormholes = WormholeManager.instance;
			// A step counts as a tunnel only when a TUNNEL wormhole starts at from and exits
			// exactly at to; without a WormholeManager every link is a bridge.
			return wormholes && wormholes.TryGetWormholeAtLocation(from, out WormholeType type, out int exit) && type == WormholeType.TUNNEL && exit == to;
		}

		private void AddSegments(int from, int to)
		{
			List<int> span = PathHelper.GetTilesInbetweenWormhole(from, to, true);
			foreach (int t in span)
				_bridgeSegments[t] = new Int2(from, to);
			ListPool<int>.Return(span);
		}

		private void Unlink(int tile)
		{
			if (_tunnels.TryGetValue(tile, out int other))
			{
				_tunnels.Remove(tile);
				_tunnels.Remove(other);
			}
			if (_bridges.TryGetValue(tile, out other))
			{
				_bridges.Remove(tile);
				_bridges.Remove(other);
				// The segments are cleared over the same span, ends included, that AddSegments
				// filled.
				List<int> span = PathHelper.GetTilesInbetweenWormhole(tile, other, true);
				foreach (int t in span)
					_bridgeSegments.Remove(t);
				ListPool<int>.Return(span);
			}
		}

		public override void Serialize(BinaryWriter writer)
		{
			Serializer.Serialize(writer, _bridges);
			Serializer.Serialize(writer, _tunnels);
		}

		public override void Deserialize(BinaryReader reader)
		{
			_bridges = (Dictionary<int, int>)Serializer.Deserialize(reader);
			_tunnels = (Dictionary<int, int>)Serializer.Deserialize(reader);
			_bridgeSegments.Clear();
			foreach (KeyValuePair<int, int> link in _bridges)
				if (link.Key < link.Value)
					AddSegments(link.Key, link.Value);
		}
	}
}

/*
 * Finds and keeps tile pairs that form bridges across water and tunnels between ramps at equal
 * height. Pairs are stored as maps from an entry tile to its exit per wormhole type, plus a set of
 * every entry tile for quick lookup. OnTileUpdate only queues tiles whose update carries the
 * WORMHOLES flags. Update then drops each wormhole whose span crosses a queued tile, removing both
 * ends, and rescans the queued and freed tiles. A scan starts only on a slope-blocked tile,
 * searches along the slope for an opposite ramp, then scans the exit once so it records the
 * reverse pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ProjectAutomata.Events;

namespace ProjectAutomata {
	[SavegameManagerObject(queue = 10)]
	public class WormholeManager : WorldComponent, IWorldReadyListener {
		/// <summary>
		/// Predicate on tile coordinates, used by Search both to accept a tile and to stop early.
		/// </summary>
		private delegate bool SearchFunc(int x, int y);

		/// <summary>
		/// Compares wormhole types by value and hashes them by their integer value; it is handed to
		/// the wormholes dictionary in Awake.
		/// </summary>
		[Serializable]
		private class WormholeTypeEqualityComparer : IEqualityComparer<WormholeType> {
			public bool Equals(WormholeType whType1, WormholeType whType2) {
				return whType1 == whType2;
			}

			public int GetHashCode(WormholeType whType) {
				return (int)whType;
			}
		}

		/// <summary>
		/// Backing field for instance, which fills it lazily.
		/// </summary>
		public static WormholeManager _instance;

		/// <summary>
		/// Per type, each key is an entry tile and its value the exit tile at the far end; the two
		/// ends of a pair are normally stored as separate entries, one per direction.
		/// </summary>
		[SavegameSerialized]
		public Dictionary<WormholeType, Dictionary<int, int>> wormholes;

		// direct access to the above for easier code
		private Dictionary<int, int> tunnels;
		private Dictionary<int, int> bridges;

		/// <summary>
		/// Block reasons that make the tile just before an entry or just beyond an exit unusable,
		/// as checked in WormholeValid.
		/// </summary>
		[EnumFlags(typeof(BlockReason))]
		public BlockReason blockCheckMask;

		/// <summary>
		/// Tiles reported since the last Update; being a set, repeated reports of one tile within a
		/// frame collapse to one.
		/// </summary>
		private HashSet<int> updatedTiles = new HashSet<int>();

		/// <summary>
		/// Frame of the last FindObjectOfType search; starting at int.MinValue lets the first
		/// access search at once.
		/// </summary>
		private static int lastSearchCheckFrameCount = int.MinValue;

		private static Color[] gizmoColors = new Color[] { Color.white, Color.red, Color.yellow, Color.blue };

		public WormholeType debugType = WormholeType.NONE;

		/// <summary>
		/// Holds every entry tile present in bridges or tunnels, and each add or remove on those
		/// maps has to be mirrored here.
		/// </summary>
		private HashSet<int> whLookup = new HashSet<int>();

		/// <summary>
		/// Draws a thin cube on each entry tile of debugType, coloured by the direction from entry
		/// to exit, which indexes the four-entry gizmoColors.
		/// </summary>
		public void OnDrawGizmos() {
			if (debugType == WormholeType.NONE) return;

			Dictionary<int, int> bridges = null;

			if (wormholes.TryGetValue(debugType, out bridges)) {
				foreach (KeyValuePair<int, int> pair in bridges) {
					int key = pair.Key;
					int value = pair.Value;
					Vector3 pos = World.Pos(key) + Vector3.up * 0.1f;
					Gizmos.color = gizmoColors[Tile.GetDirectionNonAdjacent(key, value)];
					Gizmos.DrawCube(pos, new Vector3(1, 0.2f, 1));
				}
			}
		}

		public static WormholeManager instance {
			get {
				if (_instance == null) {
					// While nothing is cached, a search runs only if none ran in the previous
					// frame. A search at frame 5 blocks frame 6 and allows frame 7, and null is
					// returned in between.
					if (WormholeManager.lastSearchCheckFrameCount < Time.frameCount - 1) {
						WormholeManager._instance = FindObjectOfType<WormholeManager>();
						WormholeManager.lastSearchCheckFrameCount = Time.frameCount;
					}
				}
				return WormholeManager._instance;
			}
		}

		public void Awake() {
			wormholes = new Dictionary<WormholeType, Dictionary<int, int>>(new WormholeTypeEqualityComparer());
			// Direct references to the bridge and tunnel maps, used by TryGetWormholeAtLocation.
			bridges = wormholes.GetSafe(WormholeType.BRIDGE);
			tunnels = wormholes.GetSafe(WormholeType.TUNNEL);
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame) {
			// The maps are fetched again and the lookup set is rebuilt from their keys, so both
			// agree with whatever wormholes holds once the world is ready.
			bridges = wormholes.GetSafe(WormholeType.BRIDGE);
			tunnels = wormholes.GetSafe(WormholeType.TUNNEL);

			whLookup.Clear();
			whLookup.UnionWith(bridges.Keys);
			whLookup.UnionWith(tunnels.Keys);
		}

		public void Update() {
			if (updatedTiles.Count == 0) return;

			// Two pooled sets: the first marks tiles that invalidate crossing wormholes, the
			// second the tiles to scan, to which revalidation adds freed wormhole ends.
			var toRevalidate = HashSetPool<int>.Get();
			var tilesToScan = HashSetPool<int>.Get();
			foreach (var tile in updatedTiles) {
				toRevalidate.Add(tile);
				tilesToScan.Add(tile);
			}

			RevalidateWormholesCrossing(toRevalidate, tilesToScan);

			foreach (var whTile in tilesToScan) {
				if (!HasWormholeAtLocation(whTile)) {
					ScanTile(whTile);
				}
			}

			HashSetPool<int>.Return(toRevalidate);
			HashSetPool<int>.Return(tilesToScan);

			updatedTiles.Clear();
		}

		public bool HasWormholeAtLocation(int tile) {
			return whLookup.Contains(tile);
		}

		public bool TryGetWormholeAtLocation(int tile, out WormholeType type, out int wormholeExit) {
			type = WormholeType.NONE;
			wormholeExit = -1;

			// The lookup set answers the common no-wormhole case before either map is touched;
			// bridges are checked before tunnels.
			if (!whLookup.Contains(tile)) return false;

			if (bridges.TryGetValue(tile, out wormholeExit)) {
				type = WormholeType.BRIDGE;
				return true;
			}

			if (tunnels.TryGetValue(tile, out wormholeExit)) {
				type = WormholeType.TUNNEL;
				return true;
			}

			return false;
		}

		public override void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
			if ((updateMask & WorldUpdateMask.WORMHOLES) == 0) { // If updateMask does not contain any of WORMHOLES
				return;
			}

			updatedTiles.Add(tile);
		}

		/// <summary>
		/// Entries are only collected during enumeration and removed afterwards, because removing
		/// from a dictionary while iterating it throws.
		/// </summary>
		private void RevalidateWormholesCrossing(HashSet<int> tiles, HashSet<int> reScan) {
			var toDelete = HashSetPool<int>.Get();

			// Find invalid wormholes, queue for deletion
			foreach (var type in wormholes) {
				foreach (var whPair in type.Value) {
					int from = whPair.Key;
					int to = whPair.Value;

					byte dir = Tile.GetDirectionNonAdjacent(from, to);
					// dirIndex is the tile-index step for that direction, and the walk covers
					// from, every tile between, and to. For example, from 10 to 40 with step 10
					// visits 10, 20, 30 and 40; this relies on to being reachable by whole steps.
					int dirIndex = Tile.dir4[(int)dir];

					for (int i = from; i != to + dirIndex; i += dirIndex) {
						if (tiles.Contains(i)) {
							// Both ends are dropped and rescanned, since each end is stored as its
							// own entry.
							toDelete.Add(from);
							toDelete.Add(to);
							reScan.Add(from);
							reScan.Add(to);
							break;
						}
					}
				}
			}

			// Delete them
			foreach (var _tile in toDelete) {
				// Each deleted tile is removed from both type maps, because its type is not
				// tracked.
				wormholes.GetSafe(WormholeType.BRIDGE).Remove(_tile);
				wormholes.GetSafe(WormholeType.TUNNEL).Remove(_tile);
				whLookup.Remove(_tile);
				reScan.Add(_tile);
			}

			HashSetPool<int>.Return(toDelete);
		}

		private void ScanTile(int tile, bool propagateToOpposite = true) {
			// Tiles that already start a wormhole are left as they are.
			if (wormholes.GetSafe(WormholeType.TUNNEL).ContainsKey(tile)
				|| wormholes.GetSafe(WormholeType.BRIDGE).ContainsKey(tile)) return;

			int iterations = 0;
			BlockReason blockReason = World.Block.blocked[tile];

			// Only slope tiles can start a wormhole; any other tile yields nothing.
			if ((blockReason & BlockReason.Slope) != 0) {
				// When several slope flags are set, the first of EtoW, NtoS, StoN and WtoE wins,
				// and the exit must carry the opposite slope.
				var slopeReson = ExtractSlopeBlockReason(blockReason);
				Int2 searchForward = GetForwardForSlope(slopeReson);
				var partialWater = World.Water.IsPartiallyWater(tile);
				var otherBlockReason = InvertSlopeBlockReason(slopeReson);

				// Search through water
				if (partialWater) {
					// Over water the search runs against the slope's forward direction, looking
					// for a partially watered opposite ramp. It gives up on reaching a tile with
					// no water.
					searchForward *= -1;
					int result = Search(tile, searchForward,
						(int _x, int _y) => {
							var _t = Tile.GetIndex(_x, _y);
							return World.Block.IsBlocked(_t, otherBlockReason) && World.Water.IsPartiallyWater(_t);
						}, out iterations,
						(int _x, int _y) => {
							return !World.Water.IsWater(Tile.GetIndex(_x, _y));
						});

					if (result != -1) {
						// iterations is the step distance to the exit, so with
						// minBridgeSegmentCount 3 the exit must lie at least 4 steps away.
						if (WormholeValid(tile, result) && iterations >= minBridgeSegmentCount + 1) {
							wormholes.GetSafe(WormholeType.BRIDGE).Add(tile, result);
							whLookup.Add(tile);
							// The exit is scanned once with propagation off, letting it record the
							// reverse pair without recursing back.
							if (propagateToOpposite) ScanTile(result, false);
						}
					}
				}

				// Search on the mountain top
				else {
					// Tiles already blocked by water get no tunnel.
					if ((blockReason & BlockReason.Water) == 0) {
						var tileHeight = World.Height.GetMaxHeight(tile);
						int result = Search(tile, searchForward,
							(int _x, int _y) => {
								var _t = Tile.GetIndex(_x, _y);
								var height = World.Height.GetMaxHeight(_t);
								// The exit must be an opposite ramp at exactly the start's maximum
								// height; stepping onto a lower or water tile ends the search.
								// Tunnels have no minimum length.
								return height == tileHeight && World.Block.IsBlocked(_t, otherBlockReason);
							}, out iterations,
							(int _x, int _y) => {
								var _t = Tile.GetIndex(_x, _y);
								var height = World.Height.GetMaxHeight(_t);
								return height < tileHeight || World.Water.IsWater(_t);
							});
						if (result != -1 && WormholeValid(tile, result)) {
							wormholes.GetSafe(WormholeType.TUNNEL).Add(tile, result);
							whLookup.Add(tile);
							if (propagateToOpposite) ScanTile(result, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks the approach tiles: one step back from t1 and one step past t2, along the
		/// t1-to-t2 direction. Both must lie on the map and be free of every reason in
		/// blockCheckMask.
		/// </summary>
		private bool WormholeValid(int t1, int t2) {
			byte dir = Tile.GetDirectionNonAdjacent(t1, t2);
			byte invDir = Tile.InvertDirection(dir);

			int t1x, t2x, t1y, t2y;

			Tile.GetCoordinates(t1, out t1x, out t1y);
			Tile.GetCoordinates(t2, out t2x, out t2y);

			Tile.Move(ref t1x, ref t1y, invDir);
			Tile.Move(ref t2x, ref t2y, dir);

			if (Tile.IsValid(t1x, t1y) && Tile.IsValid(t2x, t2y)) {
				int _t1 = Tile.GetIndex(t1x, t1y);
				int _t2 = Tile.GetIndex(t2x, t2y);
				return !(World.Block.IsBlocked(_t1, blockCheckMask) || World.Block.IsBlocked(_t2, blockCheckMask));
			}

			return false;
		}

		/// <summary>
		/// Checks the start tile first, then steps by dir until check matches or the map edge is
		/// reached. breakCondition is tested only on tiles after the start that are on the map, and
		/// it gives up before check sees that tile. Returns -1 if nothing is found.
		/// </summary>
		private int Search(int start, Int2 dir, SearchFunc check, out int iterations, SearchFunc breakCondition = null) {
			int curX = 0, curY = 0;

			Tile.GetCoordinates(start, out curX, out curY);
			bool found = false;
			iterations = 0;

			// iterations counts the steps taken, so a match three tiles away returns that tile
			// with iterations 3.
			while (Tile.IsValid(curX, curY)) {
				if (check(curX, curY)) {
					found = true;
					break;
				}
				curX += dir.x;
				curY += dir.y;
				iterations++;
				if (breakCondition != null && Tile.IsValid(curX, curY)) {
					if (breakCondition(curX, curY)) {
						break;
					}
				}
			}

			if (found) {
				return Tile.GetIndex(curX, curY);
			}

			return -1;
		}

		/// <summary>
		/// Maps each slope to a unit step taken from Tile.dir4I; any other value gives a default
		/// Int2.
		/// </summary>
		private static Int2 GetForwardForSlope(BlockReason reason) {
			switch (reason) {
				case BlockReason.SlopeEtoW:
					return Tile.dir4I[3];
				case BlockReason.SlopeNtoS:
					return Tile.dir4I[0];
				case BlockReason.SlopeStoN:
					return Tile.dir4I[2];
				case BlockReason.SlopeWtoE:
					return Tile.dir4I[1];
				default:
					return new Int2();
			}
		}

		/// <summary>
		/// Gives the slope of a ramp facing the other way, which ScanTile requires at the exit;
		/// non-slope input gives None.
		/// </summary>
		public static BlockReason InvertSlopeBlockReason(BlockReason reason) {
			switch (reason) {
				case BlockReason.SlopeEtoW:
					return BlockReason.SlopeWtoE;
				case BlockReason.SlopeNtoS:
					return BlockReason.SlopeStoN;
				case BlockReason.SlopeStoN:
					return BlockReason.SlopeNtoS;
				case BlockReason.SlopeWtoE:
					return BlockReason.SlopeEtoW;
				default:
					return BlockReason.None;
			}
		}

		/// <summary>
		/// Tests single flags in a fixed order and returns only the first one set, or None when no
		/// slope flag is present.
		/// </summary>
		public static BlockReason ExtractSlopeBlockReason(BlockReason reason) {
			if ((reason & BlockReason.SlopeEtoW) != 0) {
				return BlockReason.SlopeEtoW;
			}

			if ((reason & BlockReason.SlopeNtoS) != 0) {
				return BlockReason.SlopeNtoS;
			}

			if ((reason & BlockReason.SlopeStoN) != 0) {
				return BlockReason.SlopeStoN;
			}

			if ((reason & BlockReason.SlopeWtoE) != 0) {
				return BlockReason.SlopeWtoE;
			}

			return BlockReason.None;
		}

		/// <summary>
		/// Minimum bridge span, compared with Search's step count as iterations &gt;=
		/// minBridgeSegmentCount + 1; tunnels ignore it.
		/// </summary>
		public int minBridgeSegmentCount;
	}
}

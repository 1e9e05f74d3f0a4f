/*
 * Splits a connectivity network into signal blocks, which are runs of tiles lying between two
 * junction tiles that are crossings or T-junctions. OnPostUpdateTile tears down blocks touched by
 * a removed tile or junction. From each junction it then walks outward with ScanAlongNetwork and
 * records new blocks in four shared collections. OnVehiclePathfinderGetCost reads those
 * collections to make moves into, out of or within a block impassable according to the block's
 * signal state and flow. Only blocks and tileIntersectionMappings are saved; Deserialize rebuilds
 * the other two maps and redraws every block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using static ProjectAutomata.World;
using static ProjectAutomata.Tile;

namespace ProjectAutomata
{
	public class SignalingModule : ConnectivityNetworkLayerModule
	{
		[Header("Signaling")]
		public SignalPrefabSet signalPrefabs;

		[SavegameSerializedAttribute]
		protected List<SignalBlock> blocks;
		/// <summary>
		/// Junction tile to the blocks ending at it; not saved but rebuilt from blocks on load, and
		/// a key stays after its blocks are destroyed.
		/// </summary>
		protected Dictionary<int, LinkedList<SignalBlock>> intersections;
		/// <summary>
		/// Maps each tile inside a block to that block; junction tiles themselves are not entries.
		/// </summary>
		protected Dictionary<int, SignalBlock> tileBlockMappings;
		[SavegameSerializedAttribute]
		protected Dictionary<int, int[]> tileIntersectionMappings;

		/// <summary>
		/// Only these junction states end a block.
		/// </summary>
		private static readonly JunctionState[] intersectionJunctionStates = new JunctionState[] { JunctionState.CROSS, JunctionState.T_JUNCTION };

		public override void Initialize(bool isLoadedFromSavegame) { }

		public override void Awake()
		{
			base.Awake();
			// The containers are created here so that Deserialize can clear them and rebuild into
			// them.
			blocks = new List<SignalBlock>();
			intersections = new Dictionary<int, LinkedList<SignalBlock>>();
			tileBlockMappings = new Dictionary<int, SignalBlock>();
			tileIntersectionMappings = new Dictionary<int, int[]>();
		}

		public SignalBlock GetSignalBlockAt(int tile)
		{
			SignalBlock block = null;
			tileBlockMappings.TryGetValue(tile, out block);
			return block;
		}

		public override void Serialize(BinaryWriter writer)
		{

			// Serialize the main signal data
			Serializer.Serialize(writer, blocks.Count);
			// Deserialize reads the block count, the blocks and then the mappings, so this order
			// has to match it.
			for (int i = 0; i < blocks.Count; ++i)
				SignalBlock.Serialize(writer, blocks[i]);
			Serializer.Serialize(writer, tileIntersectionMappings);
		}

		public override void Deserialize(BinaryReader reader)
		{
			// Deserialize main data
			int count = (int)Serializer.Deserialize(reader);
			blocks = new List<SignalBlock>();
			for (int i = 0; i < count; ++i)
				blocks.Add(SignalBlock.Deserialize(reader));
			tileIntersectionMappings = (Dictionary<int, int[]>)Serializer.Deserialize(reader);

			// Fill serialization dictionaries from deserialized main data
			intersections.Clear();
			tileBlockMappings.Clear();
			foreach (SignalBlock block in blocks)
			{
				// The layer reference and the visualization array are not saved, so they are
				// restored here before UpdateBlock uses them.
				block.connectivityNetworkLayer = base.layer;
				block.signalVisualizations = new GameObject[block.intersections.Length];
				foreach (int tile in block.tiles)
				{
					// A tile claimed by two blocks keeps the first block that claimed it.
					if (tileBlockMappings.ContainsKey(tile))
					{
						Debug.LogError("Tile is part of more than one block?! " + tile);
						continue;
					}
					tileBlockMappings.Add(tile, block);
				}

				foreach (int intersection in block.intersections)
				{
					// The result is used without a null check, so GetSafe has to supply a list for
					// a junction that has no entry yet.
					var intersection_blocks = intersections.GetSafe(intersection, null);
					if (!intersection_blocks.Contains(block))
						intersection_blocks.AddLast(block);
				}
			}

			// Update all blocks
			foreach (SignalBlock block in blocks)
			{
				UpdateBlock(block);
			}
		}

		/// <summary>
		/// Destroys the given block.
		/// </summary>
		/// <param name="block">Block.</param>
		protected virtual void DestroyBlock(SignalBlock block)
		{
			// tileIntersectionMappings is left untouched, which keeps the junction pair available
			// for re-updating neighbours later.
			foreach (int tile in block.tiles)
			{
				tileBlockMappings.Remove(tile);
			}
			foreach (int tile in block.intersections)
			{
				if (intersections.ContainsKey(tile))
					intersections[tile].Remove(block);
			}
			block.DestroySignalVisualizations();
			blocks.Remove(block);
		}

		/// <summary>
		/// The cost c passes through unchanged unless the move enters, leaves or runs inside a
		/// block and the block's state forbids it, in which case int.MaxValue marks it impassable.
		/// </summary>
		public override int OnVehiclePathfinderGetCost(int tileIndex, int targetIndex, int c)
		{
			if (c != int.MaxValue)
			{
				bool indexInside = tileBlockMappings.TryGetValue(tileIndex, out SignalBlock info);
				bool targetInside = tileBlockMappings.TryGetValue(targetIndex, out SignalBlock info2);
				// Entering means stepping from a junction onto a block tile; exiting is the
				// reverse. Entering is tested first.
				bool entering = targetInside && intersections.ContainsKey(tileIndex);
				bool exiting = indexInside && intersections.ContainsKey(targetIndex);
				bool wormhole = indexInside && targetInside;
				Direction moveDir = (Direction)Tile.GetDirection(tileIndex, targetIndex);
				if (entering)
				{
					if (info2 == null)
					{
						Debug.LogError("A* tried to enter a signaling block but there is no tile -> block mapping existing for the block?! " + tileIndex + " - " + targetIndex);
						return int.MaxValue;
					}
					Direction targetFlow = info2.GetFlowAt(targetIndex);
					// NO_PASS blocks every move and ALL_PASS allows every move. Other states
					// reject the move when IsTurn45DegreeOrStraight rejects the turn from the flow
					// at the target tile to the move direction.
					if ((info2.signalState == SignalState.NO_PASS) ||
						(info2.signalState != SignalState.ALL_PASS && !ConnectivityUtils.IsTurn45DegreeOrStraight(targetFlow, moveDir)))
					{
						return int.MaxValue;
					}
				}
				else if (exiting)
				{
					if (info == null)
					{
						Debug.LogError("A* tried to exit a signaling block but there is no tile -> block mapping existing for the block?! " + tileIndex + " - " + targetIndex);
						return int.MaxValue;
					}
					Direction myFlow = info.GetFlowAt(tileIndex);
					if (info.signalState == SignalState.NO_PASS ||
						(info.signalState != SignalState.ALL_PASS && !ConnectivityUtils.IsTurn45DegreeOrStraight(myFlow, moveDir)))
					{
						return int.MaxValue;
					}
				}
				else if (wormhole)
				{
					if (info == null || info2 == null)
					{
						Debug.LogError("Index or target block null while A* tried to pathfind in it?! " + tileIndex + " - " + targetIndex);
						return int.MaxValue;
					}
					if (info != info2)
					{
						Debug.LogError("Index / target block mismatch while A* tried to pathfind in it?! " + tileIndex + " - " + targetIndex);
						return int.MaxValue;
					}
					// Inside a block the check is stricter than at the ends: unless the state is
					// ALL_PASS, the move direction must equal the flow at the target tile exactly.
					if (info2.signalState == SignalState.NO_PASS ||
						(info2.signalState != SignalState.ALL_PASS && info2.GetFlowAt(targetIndex) != moveDir))
					{
						return int.MaxValue;
					}
				}
			}
			return c;
		}

		public virtual void UpdateBlock(SignalBlock block)
		{
			block.DestroySignalVisualizations();
			int lastTileIndex = block.tiles.Length - 1;
			// Signals go on the first and last tiles, facing the flow there, so tiles must be
			// non-empty and signalVisualizations must hold at least two slots.
			block.signalVisualizations[0] = signalPrefabs.CreateSignalRepresentation(block.tiles[0], block.flow[0], block.signalState);
			block.signalVisualizations[1] = signalPrefabs.CreateSignalRepresentation(block.tiles[lastTileIndex], block.flow[lastTileIndex], block.signalState);
			block.signalVisualizations[0].transform.parent = transform;
			block.signalVisualizations[1].transform.parent = transform;
			// Queuing cache updates for the junctions and every block tile lets their visuals
			// reflect the new state.
			for (int i = 0; i < block.intersections.Length; ++i)
			{
				layer.QueueTileCacheUpdate(block.intersections[i]);
			}
			for (int i = 0; i < block.tiles.Length; ++i)
			{
				layer.QueueTileCacheUpdate(block.tiles[i]);
			}
		}

		public override void OnPostUpdateTile(int tile)
		{
			int x = 0;
			int y = 0;
			Tile.GetCoordinates(tile, out x, out y);
			byte c = layer.GetConnectivity(x, y);
			JunctionState state = ConnectivityUtils.GetJunctionState(c);
			bool validConnectivityJunction = intersectionJunctionStates.Contains(state);
			bool curTileIsSignalIntersection = intersections.ContainsKey(tile);

			// If the tile is gone from the layer, its junction pair is dropped and its block is
			// destroyed.
			if (!layer.At(tile))
			{
				if (tileIntersectionMappings.ContainsKey(tile))
				{
					tileIntersectionMappings.Remove(tile);
				}
				if (tileBlockMappings.ContainsKey(tile))
				{
					DestroyBlock(tileBlockMappings[tile]);
				}
			}

			if (curTileIsSignalIntersection)
			{
				// Otherwise, we destroy all the blocks of which the now removed intersection was a part of, as they are now invalid
				var blocks = intersections[tile].ToArray();
				foreach (SignalBlock b in blocks)
					DestroyBlock(b);
				intersections.Remove(tile);
			}

			// A tile that is a junction now rebuilds one block per connected direction; since its
			// old blocks were destroyed above, an updated junction always gets fresh blocks.
			if (validConnectivityJunction)
			{
				Direction[] dirs = GetDirsFromConnectivity(c);
				int cx = x;
				int cy = y;

				foreach (Direction dir in dirs)
				{
					Tile.Move(ref cx, ref cy, (byte)dir);
					if (!Tile.IsValid(cx, cy))
					{
						Debug.LogError("FATAL ERROR! Signaling connectivity network intersection connected to an invalid tile!??!");
					}
					else
					{
						int otherIntersection = Tile.GetIndex(cx, cy);
						Direction comingFromDir = dir;

						int foundIntersection;
						// The inverted direction points back at this junction, so the scan walks
						// away from it.
						int[] tiles = ScanAlongNetwork(otherIntersection, Tile.InvertDirection(comingFromDir), out foundIntersection);
						// A dead end, a loop, or a junction directly adjacent (which leaves tiles
						// empty) creates no block.
						if (foundIntersection != -1 && tiles.Length >= 1)
						{
							// Found exactly one other junction, create new bridge
							int tileCurIntersection = tile;
							int tileOtherIntersection = foundIntersection;
							int[] intersections = new int[] { tileCurIntersection, tileOtherIntersection };
							SignalBlock block = new SignalBlock(new int[] {
								tileCurIntersection,
								tileOtherIntersection
							}, layer);
							block.tiles = tiles;
							block.Update();
							this.intersections.GetSafe(tileCurIntersection, null).AddLast(block);
							this.intersections.GetSafe(tileOtherIntersection, null).AddLast(block);
							blocks.Add(block);
							foreach (int tile2 in tiles)
							{
								tileIntersectionMappings.SetSafe(tile2, intersections);
								if (tileBlockMappings.ContainsKey(tile2))
									tileBlockMappings[tile2] = block;
								else
									tileBlockMappings.Add(tile2, block);
							}
							UpdateBlock(block);
						}
					}
					// Tile.Move changed cx and cy, so they are reset before the next direction
					// steps from the junction again.
					cx = x;
					cy = y;
				}
			}
			else if (!tileBlockMappings.ContainsKey(tile))
			{
				Direction[] dirs = GetDirsFromConnectivity(c);
				int moved = 0;
				int[] intersectionIndices = null;
				foreach (Direction dir in dirs)
				{
					moved = Tile.Move(tile, (byte)dir);
					if (tileIntersectionMappings.TryGetValue(moved, out intersectionIndices))
					{
						if (intersectionJunctionStates.Contains(ConnectivityUtils.GetJunctionState(layer.GetConnectivity(intersectionIndices[0]))))
						{
							layer.UpdateTile(intersectionIndices[0]);
						}
						if (intersectionJunctionStates.Contains(ConnectivityUtils.GetJunctionState(layer.GetConnectivity(intersectionIndices[1]))))
						{
							layer.UpdateTile(intersectionIndices[1]);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Walks tile by tile from startTile, with comingFromDir pointing back at the previous
		/// tile. At each step it drops the way back and any direction IsTurn45DegreeOrStraight
		/// rejects relative to the travel direction, then follows the first one left. The junction
		/// or dead-end tile where the walk stops is not added. Example: junction A, three straight
		/// tiles, junction B gives those three tiles and foundIntersection = B. A dead end or
		/// revisiting a tile leaves it at -1.
		/// </summary>
		protected virtual int[] ScanAlongNetwork(int startTile, Direction comingFromDir, out int foundIntersection)
		{
			HashSet<int> visitedTiles = new HashSet<int>();
			List<int> tiles = new List<int>();
			int cur = startTile;
			foundIntersection = -1;

			// stop on dead ends and junctions and detect them
			while (!visitedTiles.Contains(cur))
			{
				// Get connectivity of current tile
				byte connectivity = layer.GetConnectivity(cur);
				Direction invertedComingFromDir = Tile.InvertDirection(comingFromDir);
				// Get possible directions
				Direction[] dirs = GetDirsFromConnectivity(connectivity);
				Direction[] filteredDirs = dirs.Where(d => d != comingFromDir && ConnectivityUtils.IsTurn45DegreeOrStraight(invertedComingFromDir, d)).ToArray();
				// Runs before the dead-end check, so a junction is reported even when the walk
				// could not continue past it, as at a T-junction reached from its stem.
				if (dirs.Length > 2)
				{
					foundIntersection = cur;
					break;
				}
				// Nowhere to walk
				if (filteredDirs.Length <= 0)
				{
					break;
				}
				// Otherwise: found a path through the network
				visitedTiles.Add(cur);
				tiles.Add(cur);
				Direction dir = filteredDirs[0];
				comingFromDir = Tile.InvertDirection(dir);
				cur = Tile.Move(cur, dir);
			}
			return tiles.ToArray();
		}

		public void OnDrawGizmosSelected()
		{
			// Outside play mode nothing is drawn.
			if (!Application.isPlaying) return;
			
			// Visualization.
			foreach (int junction in intersections.Keys)
			{
				Vector3 pos = World.Pos(junction);
				
				Gizmos.color = Color.blue;
				Gizmos.DrawSphere(pos + Vector3.up * 0.1f, 0.25f);
			}

			Vector3 size = Vector3.left + Vector3.forward + Vector3.up * 0.1f ;
			foreach (SignalBlock block in blocks)
			{
				for (int i = 0; i < block.tiles.Length; ++i)
				{
					int tile = block.tiles[i];
					Vector3 tilePos = World.Pos(tile);
					Gizmos.color = block.debugColor;
					Vector3 tilePosOff = tilePos + Vector3.up * block.debugOffset;
					Gizmos.DrawCube(tilePosOff, size);

					Direction dir = block.flow[i];
					GizmosEx.Arrow(tilePosOff + Vector3.up, Tile.GetRotation(dir) * Vector3.forward, 0.25f, 20);
				}
			}
		}
	}
}

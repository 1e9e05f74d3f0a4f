/*
 * Builds pathfinding nodes for world tiles on demand instead of storing them. A node is filled
 * with the neighbours at the adjacentDirs offsets that lie inside the world, plus targets from an
 * optional callback, keeping only targets whose cost is below int.MaxValue. By default every
 * request refills one shared node. The class hands out a reader-writer lock for callers, but none
 * of its own methods take it.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldJITPathfinderGraph : IPathfinderGraph
	{
		public delegate void GetAdditionalConnections(int tile, List<int> lst);
		public delegate int GetCost(int from, int to);
		
		private ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();
		private readonly ManagedList<int> dataStore = new ManagedList<int>();
		
		public GetCost costFnc;
		public GetAdditionalConnections addConnectionsFnc;
		protected Int2[] adjacentDirs;

		/// <summary>
		/// Each default GetGraphNode call returns this same instance, so a node held by a caller is
		/// overwritten by the next request.
		/// </summary>
		private readonly PathfinderGraphNode _graphNode;

		public WorldJITPathfinderGraph(GetCost costFnc, GetAdditionalConnections addConnectionsFnc, Int2[] adjacentDirs)
		{
			this.costFnc = costFnc;
			this.addConnectionsFnc = addConnectionsFnc;
			this.adjacentDirs = adjacentDirs;
			_graphNode = new PathfinderGraphNode(dataStore);
		}

		public void GetGraphDimensions(out int x, out int y)
		{
			x = World.Size;
			y = World.Size;
		}

		/// <summary>
		/// A subclass can pass its own node to fill. Connections and costs are cleared first so
		/// that reused nodes carry no old edges.
		/// </summary>
		protected virtual PathfinderGraphNode _BuildGraphNode(int x, int y, PathfinderGraphNode node = null)
		{
			if (node == null)
				node = _graphNode;
			
			node.connections.Clear();
			node.costs.Clear();
			int xb, yb;
			int from = GetIndex(x, y);
			for (int d = 0; d < adjacentDirs.Length; d++)
			{
				xb = x + adjacentDirs[d].x;
				yb = y + adjacentDirs[d].y;
				if (xb < 0 || xb >= World.Size || yb < 0 || yb >= World.Size)
					continue;
				
				int to = GetIndex(xb, yb);
				int cost = costFnc(from, to);
				// A cost of int.MaxValue marks an impassable step. For example, a cost of 5 adds
				// that edge, while int.MaxValue leaves it out.
				if (cost < int.MaxValue)
				{
					node.connections.Add(to);
					node.costs.Add(cost);
				}
		   }
			if (addConnectionsFnc != null)
			{
				// Extra targets skip the bounds check and go through the same cost filter. The
				// pooled list is returned afterwards.
				List<int> add = ListPool<int>.Get();
				addConnectionsFnc(from, add);
				if (add.Count > 0)
				{
					for (int i = 0; i < add.Count; i++)
					{
						int to = add[i];
                        int cost = costFnc(from, to);
                        if (cost < int.MaxValue)
                        {
                            node.connections.Add(to);
                            node.costs.Add(cost);
                        }
					}	
				}
				ListPool<int>.Return(add);
			}

			node.index = from;
			node.x = x;
			node.y = y;
			return node;
		}

		protected virtual PathfinderGraphNode BuildGraphNode(int x, int y)
		{
			return _BuildGraphNode(x, y);
		}

		public virtual PathfinderGraphNode GetGraphNode(int x, int y)
		{
			return BuildGraphNode(x, y);
		}

		public virtual PathfinderGraphNode GetGraphNode(int index)
		{
			int x, y;
			GetCoordinates(index, out x, out y);
			return GetGraphNode(x, y);
		}

		public ReaderWriterLockSlim GetLockObject()
		{
			return lockObject;
		}

		public int GetIndex(int x, int y)
		{
			return Tile.GetIndex(x, y);
		}

		public void GetCoordinates(int index, out int x, out int y)
		{
			Tile.GetCoordinates(index, out x, out y);
		}

		/// <summary>
		/// Draws each tile's edges 0.1 above the terrain height at both ends, and the lines stay
		/// visible for 50 seconds.
		/// </summary>
		public virtual void DebugDraw()
		{
			for (int tile = 0; tile < World.SizeIndex; tile++)
			{
				Vector3 p1 = Tile.GetPositionTileCenter(tile) + new Vector3(0, World.Height.GetHeightTile(tile) * World.Height.levelHeight + 0.1f, 0);
				PathfinderGraphNode node = GetGraphNode(tile);

				if (node == null)
					continue;
				
				for (int j = 0; j < node.connections.count; j++)
				{
					int to = node.connections[j];
					float cost = node.costs[j];
					Color c = cost == int.MaxValue ? Color.blue : Color.red;
					Vector3 p2 = Tile.GetPositionTileCenter(to) + new Vector3(0, World.Height.GetHeightTile(to) * World.Height.levelHeight + 0.1f, 0);
					GizmosEx.DebugArrow(p1, p2 - p1, c, 50f, 0.25f, 20f);
					Debug.DrawLine(p1, p2, c, 50f);
				}
			}
		}
	}
}

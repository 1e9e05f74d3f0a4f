/*
 * Provides pathfinding graphs and a trivial pathfinder. FlexiblePathfindingGraph keeps one node
 * slot per cell in a row-major array; a slot may be null. ClearGraphNode creates or empties nodes,
 * and UpdateGraphNode gives them edges. NullPathfinderGraph reports dimensions but returns no node
 * for any index, so a search on it cannot expand beyond its start. NullPathfinder does no search
 * and returns the start and target as the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
    public class FlexiblePathfindingGraph : IPathfinderGraph
    {
        /// <summary>
        /// nodes has width * height slots; an index outside that range throws from the array
        /// access.
        /// </summary>
        private readonly int width, height;

        private readonly PathfinderGraphNode[] nodes;
        private readonly ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();
        /// <summary>
        /// Shared by every node this graph creates in ClearGraphNode.
        /// </summary>
        private readonly ManagedList<int> dataStore = new ManagedList<int>();

        public FlexiblePathfindingGraph(int width, int height)
        {
            this.width = width;
            this.height = height;

            nodes = new PathfinderGraphNode[width * height];
        }

        public virtual void UpdateGraphNode(int nodeIndex, List<int> connections, List<int> costs)
        {
            // This takes the write lock of the ReaderWriterLockSlim, which excludes its read lock.
            lockObject.EnterWriteLock();
            try
            {
                var node = nodes[nodeIndex];

                if (node == null)
                {
                    Debug.LogError("Tried to update null graph node!");

                    // Returning inside the try still runs the finally, so each early exit releases
                    // the write lock.
                    return;
                }

                if (connections == null || costs == null)
                {
                    Debug.LogError("Connections or costs array null when trying to update graph node");

                    return;
                }

                if (connections.Count != costs.Count)
                {
                    Debug.LogError("Connections length mismatching with costs length!");

                    return;
                }

                // connections[i] pairs with costs[i], and A* reads both by the same index, hence
                // the length check above.
                node.connections.CopyFrom(connections);
                node.costs.CopyFrom(costs);
            }
            finally
            {
                lockObject.ExitWriteLock();
            }
        }

        public virtual void ClearGraphNode(int nodeIndex, bool emptyNode)
        {
            lock (lockObject)
            {
                // A null slot gives A* a dead end; otherwise a fresh node replaces the old one,
                // with coordinates taken from the index, e.g. width 8 and index 19 give (3,2).
                if (emptyNode)
                {
                    nodes[nodeIndex] = null;
                }
                else
                {
                    GetCoordinates(nodeIndex, out var x, out var y);

                    var node = new PathfinderGraphNode(dataStore);

                    node.Init(x, y, GetIndex(x, y));

                    nodes[nodeIndex] = node;
                }
            }
        }

        public virtual PathfinderGraphNode GetGraphNode(int x, int y)
        {
            return GetGraphNode(Tile.GetIndex(x, y));
        }

        public virtual PathfinderGraphNode GetGraphNode(int index)
        {
            lock (lockObject)
            {
                return nodes[index];
            }
        }

        public virtual ReaderWriterLockSlim GetLockObject()
        {
            return lockObject;
        }

        public virtual int GetIndex(int x, int y)
        {
            // Rows are width wide, matching GetCoordinates; for example, with width 10, (3,2)
            // gives 23 and 23 gives back (3,2).
            return x + y * width;
        }

        public virtual void GetCoordinates(int index, out int x, out int y)
        {
            x = index % width;
            // The float division is floored, which for non-negative indices equals integer
            // division.
            y = Mathf.FloorToInt((float) index / width);
        }

        public virtual void GetGraphDimensions(out int x, out int y)
        {
            x = width;
            y = height;
        }
    }

    public class NullPathfinderGraph : IPathfinderGraph
    {
        private readonly int width, height;
        private readonly ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();
        private readonly ManagedList<int> dataStore = new ManagedList<int>();

        public NullPathfinderGraph(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public virtual PathfinderGraphNode GetGraphNode(int x, int y)
        {
            return GetGraphNode(Tile.GetIndex(x, y));
        }

        public virtual PathfinderGraphNode GetGraphNode(int index)
        {
            // No node exists for any index, so the A* expansion step returns at once for every
            // tile.
            return null;
        }

        public virtual ReaderWriterLockSlim GetLockObject()
        {
            return lockObject;
        }

        public virtual int GetIndex(int x, int y)
        {
            return x + y * height;
        }

        public virtual void GetCoordinates(int index, out int x, out int y)
        {
            x = index % height;
            y = Mathf.FloorToInt((float) index / height);
        }

        public virtual void GetGraphDimensions(out int x, out int y)
        {
            x = width;
            y = height;
        }
    }

    //this pathfinder always returns the start and target directly
    public class NullPathfinder : PathfinderBase
    {
        public NullPathfinder()
        {

        }

        protected override void FindPath(Path path, IPathfinderGraph graph, PathfinderArguments arguments, 
            PathfinderAdditionalCostFunc additionalCostFunc)
        {
            var list = ListPool<int>.Get();

            list.Add(path.start);
            list.Add(path.target);

            // The list is built start first; reversing gives target then start, the same order A*
            // reports when reversedPath is set.
            if (arguments.reversedPath)
                list.Reverse();

            // Cost 0 and no analysis frames are reported; the pooled list goes to the path.
            path.SearchFinished(list, 0, null);
        }
    }
}

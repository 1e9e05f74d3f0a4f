/*
 * Shared pathfinding state and helpers: a pool of Path objects, single A* and null pathfinder
 * instances, a graph extension that checks a tile sequence against node connections, and two grid
 * heuristics.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public static class Pathfinding {
        /// <summary>
        /// New Paths are built empty; the second callback runs Reset, which clears both lists and
        /// marks the Path inactive.
        /// </summary>
        public static readonly ObjectPool<Path> pathPool = new ObjectPool<Path>(() => new Path(), obj => obj.Reset());
        public static readonly AStarPathfinder astar = new AStarPathfinder();
        public static readonly NullPathfinder Null = new NullPathfinder();

        /// <summary>
        /// Checks each consecutive pair in order: [a, b, c] needs b among a's connections and c
        /// among b's. Costs are ignored, and an empty or one-tile path counts as valid.
        /// </summary>
        public static bool ValidatePath(this IPathfinderGraph graph, List<int> path) {
            bool valid = true;
            bool required = false;
            var iterationLength = path.Count - 1;
            int a = 0, b = 0;
            for(int i = 0; i < iterationLength; i++) {
                a = path[i];
                b = path[i + 1];
                var na = graph.GetGraphNode(a);
                required = false;
                for(int idx = 0; idx < na.connections.count; idx++) {
                    if(na.connections[idx] == b) {
                        required = true;
                        break;
                    }
                }
                if(!required) {
                    valid = false;
                    break;
                }
            }
            return valid;
        }

        public static int ManhattanHeuristic(int posX, int posY, int targetX, int targetY) {
            // Example: (2, 3) to (5, 7) gives 10 * (3 + 4) = 70.
            return 10 * (Mathf.Abs(posX - targetX) + Mathf.Abs(posY - targetY));
        }

        public static int EuclidHeuristic(int posX, int posY, int targetX, int targetY) {
            return Mathf.FloorToInt( 10.0f * Mathf.Pow(targetX - posX, 2) + Mathf.Pow(targetY - posY, 2) );
        }
    }
}

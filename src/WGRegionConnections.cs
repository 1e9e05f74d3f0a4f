/*
 * Links all regions by roads and ties the network to the map edges. On the main thread, it builds
 * a minimum spanning tree over region centres by squared distance, finds a road path for each tree
 * edge, and places and registers that path. Then, for each map side without a coast, it routes the
 * nearest region that succeeds to that side and records the path's last tile as a state
 * connection. The state building is created only if at least one such connection exists. Failures
 * at each step are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    public class WGRegionConnections : WGBehaviour {
        [FormerlySerializedAs("stateLogicBuildingPrefab")]
        public Building _statePrefab;

        private AiPlayerSharedPathfinder _pathfinder;

        protected override WGResult DoGenerate ()
        {
            EnqueueMainThreadAction(() => {
                // Without a pathfinder the whole queued action stops, so no roads or state
                // building are created.
                _pathfinder = GetPathfinder();
                if(_pathfinder == null) {
                    Debug.LogError("Could not resolve pathfinder to connect regions!");
                    return;
                }
                
                var regions = ManagerBehaviour<RegionManager>.instance.regions;
                var centers = regions.Select(x => x.center).ToArray();
                var connections = MinSpanningTree(centers);
                var realityLayer = ConnectivityNetworks.Road.realityLayer;

                foreach (var connection in connections)
                {
                    var p1 = centers[connection.x];
                    var p2 = centers[connection.y];
                    var path = _pathfinder.FindPath(p1, p2, State.instance);
                    if (!path.wasFound)
                    {
                        Debug.LogError($"Could not find path between regions {p1} and {p2}.");
                        continue;
                    }

                    if (!ConnectivityUtils.PlacePathAndValidate(realityLayer, path.tiles, State.instance))
                    {
                        Debug.LogError($"Could not place path between regions {p1} and {p2}.");
                        continue;
                    }

                    State.instance.pathfinder.AddConnection(path.tiles);
                }

                var coasts = WGCoastline.generatedCoastlines;
                // Only the first four directions are considered as map sides, and sides used by
                // coasts are excluded.
                var validBorders = Tile.directions.Take(4).Where(x => coasts == null || !coasts.Contains(x));
                foreach (var border in validBorders)
                {
                    // Regions are tried nearest-first, and the loop stops at the first one whose
                    // path was placed and has tiles.
                    var orderedRegions = regions.OrderBy(region => Tile.DistanceToBorder(region.center, border));
                    foreach (var region in orderedRegions)
                    {
                        var tile = region.center;
                        var path = _pathfinder.FindPathToBorder(tile, border, State.instance);
                        if (!path.wasFound)
                        {
                            Debug.LogError(
                                $"Cannot find path between region {tile} and border {border}.");
                            continue;
                        }

                        if (!ConnectivityUtils.PlacePathAndValidate(realityLayer, path.tiles, State.instance))
                        {
                            Debug.LogError($"Could not place path between regions {tile} and border {border}.");
                            continue;
                        }

                        if (path.tiles.Count > 0)
                        {
                            // The path's last tile is the one on the border, and it becomes the
                            // state connection.
                            State.instance.AddStateConnection(path.tiles[path.tiles.Count - 1]);
                            State.instance.pathfinder.AddConnection(path.tiles);
                            break;
                        }
                    }
                }

                if (State.instance.stateConnections.count > 0) {
                    State.CreateBuilding (_statePrefab);
                } else {
                    Debug.LogError ("Could make any connections to state. Skipping state placement.");                    
                }
            });

            // The result is success even if the queued action later fails, because its failures
            // are only logged.
            return WGResult.Success ();
        }

        AiPlayerSharedPathfinder GetPathfinder() {
            var pathfinder = GetComponent<AiPlayerSharedPathfinder>();
            if(pathfinder == null) {
                // The pathfinder on this object is preferred; otherwise any one found in the scene
                // is used, and whichever is found is initialized before use.
                pathfinder = FindObjectOfType<AiPlayerSharedPathfinder>();
            }
            if(pathfinder != null) {
                pathfinder.Initialize();
            }
            return pathfinder;
        }

        /// <summary>
        /// Runs Kruskal's algorithm over all ordered pairs, encoded as e = i * n + j, so both
        /// directions of a pair and self pairs are present. Example with n = 3: e = 5 gives the
        /// pair (1,2). The method yields pairs of indices into the given array, at most n - 1 of
        /// them.
        /// </summary>
        IEnumerable<Int2> MinSpanningTree(int[] tiles)
        {
            var tileCount = tiles.Length;
            var tileCountSquared = (int) Mathf.Pow(tileCount, 2);
            var edges = new List<int>(tileCountSquared);
            for (int i = 0; i < tileCountSquared; i++)
            {
                edges.Add(i);
            }

            // Because the method is an iterator, this sort runs only when the caller first
            // enumerates the result.
            edges = edges.OrderBy(e => Tile.DistanceSq(tiles[e / tileCount], tiles[e % tileCount])).ToList();
            var minimumSpanningTree = new List<Int2>();
            var vertexSets = new int[tileCount];
            for (int i = 0; i < tileCount; i++)
            {
                vertexSets[i] = i;
            }

            foreach (var edge in edges)
            {
                var tileIndex1 = edge / tileCount;
                var tileIndex2 = edge % tileCount;
                // Self pairs such as e = 0, 4 and 8 for n = 3 have distance zero and would sort
                // first, so they are skipped.
                if (tileIndex1 == tileIndex2)
                {
                    continue;
                }

                var set1 = GetSet(ref vertexSets, tileIndex1);
                var set2 = GetSet(ref vertexSets, tileIndex2);
                if (set1 == set2)
                {
                    continue;
                }

                yield return new Int2(tileIndex1, tileIndex2);
                // The pair's two sets are united by pointing the second root at the first, so the
                // reverse ordered pair is later rejected as already connected.
                vertexSets[set2] = set1;
            }
        }

        int GetSet(ref int[] sets, int vertex)
        {
            var discoveredVertices = new List<int>();
            // The loop follows parent links to the root, and every visited vertex is then pointed
            // straight at that root so that later lookups are shorter.
            while (vertex != sets[vertex])
            {
                discoveredVertices.Add(vertex);
                vertex = sets[vertex];
            }

            foreach (var discovered in discoveredVertices)
            {
                sets[discovered] = vertex;
            }

            return vertex;
        }
    }
}

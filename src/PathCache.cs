/*
 * Caches pathfinding results between pairs of building logistics, one entry per origin,
 * destination and network, using CachedPath objects from a static pool. AddPathOneWay picks the
 * closest output-to-input connection tiles, creates the entry, requests an update and registers
 * the entry with PathValidationManager when that manager exists. RemovePathOneWay returns the
 * entry to the pool and deregisters it. UpdateCachedPath throttles work: a path is skipped until
 * unscaled time reaches its pathUpdateTime plus pathUpdateCooldown, and otherwise it is updated
 * with the current time plus a random offset from the cooldown range.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata
{
    public class PathCache
    {
        /// <summary>
        /// With both defaults, pathUpdateCooldown is (1.5 + 4.5) × 0.5 = 3 seconds, and the random
        /// offsets range from 1.5 to 4.5 seconds.
        /// </summary>
        public const float DEFAULT_MIN_UPDATE_COOLDOWN = 1.5f;
        public const float DEFAULT_MAX_UPDATE_COOLDOWN = 4.5f;

        /// <summary>
        /// Shared by every PathCache; returned paths are Cleared before reuse.
        /// </summary>
        private static ObjectPool<CachedPath> _cachedPathPool = new ObjectPool<CachedPath>(
            () => new CachedPath(),
            (x) => x.Clear()
        );

        private Dictionary<int, CachedPath> _cache;
        /// <summary>
        /// The constructor always replaces this with its own min and max.
        /// </summary>
        private RangedFloat _cooldownRange = new RangedFloat(0.75f, 2.25f);


        public float pathUpdateCooldown { get; }

        public PathfinderArguments pathfinderArguments { get; }
        
        /// <summary>
        /// True for an empty cache; a single path still searching makes it false.
        /// </summary>
        public bool isReady
        {
            get
            {
                foreach (CachedPath path in _cache.Values)
                {
                    if (!path.isReady)
                    {
                        return false;
                    }
                }
                return true;
            }
        }


        public PathCache(float minPathCooldown = DEFAULT_MIN_UPDATE_COOLDOWN, float maxPathCooldown = DEFAULT_MAX_UPDATE_COOLDOWN, PathfinderArguments pathfinderArguments = null)
        {
            _cache = new Dictionary<int, CachedPath>();

            pathUpdateCooldown = (minPathCooldown + maxPathCooldown) * 0.5f;
            this.pathfinderArguments = pathfinderArguments;

            _cooldownRange = new RangedFloat(minPathCooldown, maxPathCooldown);
        }

        public bool TryGetPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network, out List<int> path)
        {
            path = null;

            CachedPath cachedPath;
            // No entry means false with a null path; otherwise the entry decides.
            if (!_cache.TryGetValue(GetCacheKey(origin, destination, network), out cachedPath))
            {
                return false;
            }

            return cachedPath.TryGetPath(out path);
        }

        public bool HasPath(TransportRequestHandle request)
        {
            // A request counts only with found paths in both directions.
            return HasPath(request.origin, request.destination, request.network) && HasPath(request.destination, request.origin, request.network);
        }

        public bool HasPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            CachedPath cachedPath;
            if (!_cache.TryGetValue(GetCacheKey(origin, destination, network), out cachedPath))
            {
                return false;
            }

            // A missing entry counts as no path; otherwise the entry's wasFound decides.
            return cachedPath.wasFound;
        }

        public bool AddPath(TransportRequestHandle request)
        {
            return AddPath(request.origin, request.destination, request.network);
        }

        public bool AddPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // The && short-circuits: if the forward entry already exists or has no usable tiles,
            // the reverse is not attempted. True means both directions were newly added.
            return AddPathOneWay(origin, destination, network) && AddPathOneWay(destination, origin, network);
        }

        public bool AddPathOneWay(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // Duplicates are rejected, so an existing entry is never replaced.
            if (Contains(origin, destination, network))
            {
                return false;
            }

            if (!GetPathOriginAndDestination(origin, destination, network, out int originTile, out int destinationTile))
            {
                return false;
            }

            var cachedPath = _cachedPathPool.Get();
            cachedPath.Initialize(originTile, destinationTile, network);
            _cache[GetCacheKey(origin, destination, network)] = cachedPath;

            // The first update does not force recalculation and still goes through the cooldown
            // check.
            UpdateCachedPath(cachedPath, false);
            if (ManagerBehaviour<PathValidationManager>.instance)
            {
                ManagerBehaviour<PathValidationManager>.instance.RegisterPath(cachedPath);
            }

            return true;
        }

        public void RemovePath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            RemovePathOneWay(origin, destination, network);
            RemovePathOneWay(destination, origin, network);
        }

        /// <summary>
        /// A missing entry does nothing, so removing a pair twice has no further effect.
        /// </summary>
        private void RemovePathOneWay(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            int cacheKey = GetCacheKey(origin, destination, network);

            if (!_cache.TryGetValue(cacheKey, out CachedPath cachedPath))
            {
                return;
            }

            _cachedPathPool.Return(cachedPath);
            if (ManagerBehaviour<PathValidationManager>.instance)
            {
                ManagerBehaviour<PathValidationManager>.instance.DeregisterPath(cachedPath);
            }

            _cache.Remove(cacheKey);
        }

        public void UpdatePaths(bool shouldRecalcPaths)
        {
            // Each path is throttled on its own by UpdateCachedPath.
            foreach (KeyValuePair<int, CachedPath> kvp in _cache)
            {
                CachedPath cachedPath = kvp.Value;
                UpdateCachedPath(cachedPath, shouldRecalcPaths);
            }
        }

        public List<CachedPath> GetPaths(List<CachedPath> paths)
        {
            ListPool<CachedPath>.GetIfNull(ref paths);

            foreach (KeyValuePair<int, CachedPath> keyValuePair in _cache)
            {
                paths.Add(keyValuePair.Value);
            }

            return paths;
        }

        /// <summary>
        /// Compares every output connection of origin with every input connection of destination on
        /// the given network and keeps the pair with the smallest squared tile distance. The strict
        /// &lt; keeps the first pair on a tie. E.g. two output tiles at squared distances 9 and 4
        /// from the single input tile choose the second. If either side has no matching connection,
        /// both tiles stay -1 and the method returns false.
        /// </summary>
        private bool GetPathOriginAndDestination(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network, out int originTile, out int destinationTile)
        {
            originTile = destinationTile = -1;


            BuildingConnectionManager originConnections = origin.building.connectionManager;
            BuildingConnectionManager destinationConnections = destination.building.connectionManager;

            float smallestSqrDistance = float.PositiveInfinity;
            for (int i = 0; i < originConnections.connections.Length; i++)
            {
                Connection c1 = originConnections.connections[i];

                if ((c1.connectionType & ConnectionFlags.OUTPUT) == 0)
                {
                    continue;
                }
                if (c1.networkManager != network)
                {
                    continue;
                }

                int t1 = c1.GetConnectionTile();

                for (int j = 0; j < destinationConnections.connections.Length; j++)
                {
                    Connection c2 = destinationConnections.connections[j];

                    if ((c2.connectionType & ConnectionFlags.INPUT) == 0)
                    {
                        continue;
                    }
                    if (c2.networkManager != network)
                    {
                        continue;
                    }

                    int t2 = c2.GetConnectionTile();

                    float sqrDistance = Tile.DistanceSq(t1, t2);
                    if (sqrDistance < smallestSqrDistance)
                    {
                        smallestSqrDistance = sqrDistance;
                        originTile = t1;
                        destinationTile = t2;
                    }
                }
            }

            if (originTile < 0 || destinationTile < 0)
            {
                return false;
            }

            return true;
        }

        public bool Contains(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            return _cache.TryGetValue(GetCacheKey(origin, destination, network), out CachedPath cachedPath);
        }

        /// <summary>
        /// True only while an entry exists and is not yet ready.
        /// </summary>
        public bool IsFindingPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            return _cache.TryGetValue(GetCacheKey(origin, destination, network), out CachedPath cachedPath) && !cachedPath.isReady;
        }

        public bool IsFindingPathOrItWasFoundAlready(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // Needs an entry that is still searching or has found a path.
            return _cache.TryGetValue(GetCacheKey(origin, destination, network), out CachedPath cachedPath) && (!cachedPath.isReady || cachedPath.wasFound);
        }

        /// <summary>
        /// Unlike the one-way checks, a missing entry counts as true; only an entry that finished
        /// without finding a path, in either direction, returns false.
        /// </summary>
        public bool IsFindingPathOrItWasFoundAlreadyBothWays(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            if (_cache.TryGetValue(GetCacheKey(origin, destination, network), out CachedPath cachedPath) && cachedPath.isReady && !cachedPath.wasFound)
            {
                return false;
            }

            if (_cache.TryGetValue(GetCacheKey(destination, origin, network), out cachedPath) && cachedPath.isReady && !cachedPath.wasFound)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unscaled time ignores Time.timeScale. With a 3 second cooldown and a pathUpdateTime of
        /// 10, calls before 13 return early. At 13.2 the path is updated and handed 13.2 plus a
        /// random 1.5 to 4.5 seconds with the default range.
        /// </summary>
        public void UpdateCachedPath(CachedPath cachedPath, bool shouldRecalcPaths)
        {
            float unscaledTime = Time.unscaledTime;
            if (unscaledTime < cachedPath.pathUpdateTime + pathUpdateCooldown)
            {
                return;
            }
            cachedPath.UpdatePath(unscaledTime + UnityEngine.Random.Range(_cooldownRange.minValue, _cooldownRange.maxValue), shouldRecalcPaths, this.pathfinderArguments);
        }


        private static int GetCacheKey(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // Folds the three instance IDs with the multipliers 17 and 31, weighting origin and
            // destination differently so that the two directions of a pair normally map to
            // separate entries. Int overflow wraps in the default unchecked context.
            int result = 17;

            result = result * 31 + origin.GetInstanceID();
            result = result * 31 + destination.GetInstanceID();
            result = result * 31 + network.GetInstanceID();

            return result;
        }


        /// <summary>
        /// Draws one magenta cube per distinct tile across all found paths, with the pooled set
        /// removing repeats, and restores the previous gizmo color.
        /// </summary>
        public void DrawGizmos()
        {
            HashSet<int> tiles = HashSetPool<int>.Get();

            foreach (CachedPath cachedPath in this._cache.Values)
            {
                if (!cachedPath.wasFound)
                {
                    continue;
                }

                foreach (int tile in cachedPath.tiles)
                {
                    tiles.Add(tile);
                }
            }

            Color oldColor = Gizmos.color;
            Gizmos.color = Color.magenta;
            foreach (int tile in tiles)
            {
                Gizmos.DrawCube(World.Pos(tile) + Vector3.up, 0.5f * Vector3.one);
            }
            Gizmos.color = oldColor;

            HashSetPool<int>.Return(tiles);
        }
    }
}

/*
 * Splits a region into an industrial and a rural zone, each anchored on a center tile picked on a
 * thread-pool worker, and sums their production figures. A ManualResetEvent marks whether the
 * worker is running: Setup resets it and the worker sets it when done, so isWorking and ready read
 * it without blocking, while saving blocks on it. Until both zones are assigned, members that
 * dereference a zone directly, such as FindBuildingZone, the center properties and the production
 * getters, need ready to be true.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class RegionZones : IProductionTracker
    {
        [SavegameSerialized]
        private Region _region;

        [SavegameSerialized]
        private RegionZone _industrialZone;

        [SavegameSerialized]
        private RegionZone _ruralZone;

        /// <summary>
        /// Created signaled, meaning no work is in progress.
        /// </summary>
        private ManualResetEvent _waitHandle = new ManualResetEvent(true);

        public RegionZones()
        {
            // Necessary for savegames.
        }

        public RegionZones(Region region)
        {
            _region = region;
        }


        public Region region => _region;
        public RegionZone industrialZone => _industrialZone;
        public int industrialCenter => _industrialZone.center;
        public RegionZone ruralZone => _ruralZone;
        public int ruralCenter => _ruralZone.center;

        /// <summary>
        /// WaitOne(0) only polls: it returns false while the handle is reset, that is while the
        /// worker runs.
        /// </summary>
        public bool isWorking => !_waitHandle.WaitOne(0);
        public bool ready => !isWorking && _industrialZone != null && _ruralZone != null;

        /// <summary>
        /// The industrial zone is checked first; returns false with zone null when neither zone
        /// holds the building.
        /// </summary>
        public bool FindBuildingZone(Building building, out RegionZone zone)
        {
            zone = null;

            if (industrialZone.Contains(building))
            {
                zone = industrialZone;
                return true;
            }

            if (ruralZone.Contains(building))
            {
                zone = ruralZone;
                return true;
            }

            return false;
        }

        public void CleanUp()
        {
            _industrialZone?.CleanUp();
            _ruralZone?.CleanUp();
        }

        /// <summary>
        /// Values handed to the worker: how many layers to peel off the region, the minimum
        /// distance between the two centers, and how many random pairs to try.
        /// </summary>
        private class SetupWorkerState
        {
            public int contourWidth;
            public int distanceBetweenZoneCenters;
            public int bruteForcePanic;
        }

        public void Setup()
        {
            if (ready)
            {
                Debug.LogWarning($"Setup of region '{region.settlement.settlementName}' was completed already!");
                return;
            }
            
            // Reset before queueing, so isWorking is already true when Setup returns.
            _waitHandle.Reset();
            var state = new SetupWorkerState()
            {
                contourWidth = 10,
                distanceBetweenZoneCenters = 50,
                bruteForcePanic = 1000,
            };
            ThreadPool.QueueUserWorkItem(SetupWorker, state);
        }

        private void SetupWorker(object state)
        {
            // Start timer for benchmarks.
            var stopWatch = Stopwatch.StartNew();

            var stateObject = (SetupWorkerState) state;
            // Each depth pass drops tiles that can't be built on, lie in the settlement's urban
            // area, or have one of the first four Tile.dir8 neighbours already removed, in another
            // region or in the urban area.
            var irregularContour = new List<int>(region.tiles);
            var removalBuffer = new List<int>();
            var removedTiles = new HashSet<int>();
            for (var depth = 0; depth < stateObject.contourWidth; depth++)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited.
                for (var i = irregularContour.Count - 1; i >= 0; i--)
                {
                    var tileIndex = irregularContour[i];
                    
                    if (World.Block.IsBlocked(tileIndex, BlockReason.CantBuild))
                    {
                        irregularContour.RemoveAt(i);
                        // Blocked and boundary tiles go to the buffer and join removedTiles only
                        // after the pass, so a pass sees only tiles removed by earlier passes and
                        // peels one layer at a time; urban tiles are not added, since the
                        // neighbour check catches the urban area anyway.
                        removalBuffer.Add(tileIndex);
                        continue;
                    }
                    
                    if (region.settlement.IsWithinUrbanArea(tileIndex))
                    {
                        irregularContour.RemoveAt(i);
                        continue;
                    }

                    for (var j = 0; j < 4; j++)
                    {
                        var ti = tileIndex + Tile.dir8[j];
                        bool exterior =
                            removedTiles.Contains(ti)
                            || !ReferenceEquals(region, ManagerBehaviour<RegionManager>.instance.GetRegionByTile(ti))
                            || region.settlement.IsWithinUrbanArea(ti);
                        
                        if (exterior)
                        {
                            irregularContour.RemoveAt(i);
                            removalBuffer.Add(tileIndex);
                            break;
                        }
                    }
                }

                foreach (var removedTile in removalBuffer)
                {
                    removedTiles.Add(removedTile);
                }
                    
                removalBuffer.Clear();
            }

            int bruteForcePanic = stateObject.bruteForcePanic;
            // Squared so it compares with Tile.DistanceSq without a square root: 50 tiles gives
            // 2500.
            var distanceThreshold = stateObject.distanceBetweenZoneCenters * stateObject.distanceBetweenZoneCenters;
            var random = World.instance.deterministicRandom;
            var industrialTile = 0;
            var ruralTile = 0;
            // Tries up to 1000 random pairs; if none is far enough, the last pair drawn is kept.
            // With an empty contour the zones stay null; the handle is set, so a save does not wait for them.
            if (irregularContour.Count == 0)
            {
                _waitHandle.Set();
                return;
            }
            while (bruteForcePanic-- > 0)
            {
                industrialTile = irregularContour[random.Next(irregularContour.Count)];
                ruralTile = irregularContour[random.Next(irregularContour.Count)];
                var distance = (int) Tile.DistanceSq(industrialTile, ruralTile);
                if (distance >= distanceThreshold)
                    break;
            }

            // Assign to discriminate between null and an empty zone.
            _industrialZone = new RegionZone(_region, industrialTile);
            // Both zones are assigned before the handle is set, so anything that sees the worker
            // finished also finds both zones present.
            _ruralZone = new RegionZone(_region, ruralTile);
            
            _waitHandle.Set();
            stopWatch.Stop();
            var settlementName = region.settlement.settlementName;
            var time = stopWatch.Elapsed.TotalSeconds;
            Debug.Log($"Setup of '{settlementName}' took {time:0.000} seconds.");
        }

        /// <summary>
        /// Sums both zones; a zone that is still null here throws, so call these only once ready.
        /// </summary>
        public float GetDailyProduction(ProductDefinition product)
        {
            return industrialZone.GetDailyProduction(product) + ruralZone.GetDailyProduction(product);
        }

        public float GetDailyConsumption(ProductDefinition product)
        {
            return industrialZone.GetDailyConsumption(product) + ruralZone.GetDailyConsumption(product);
        }

        public float GetDailyNetProduction(ProductDefinition product)
        {
            return industrialZone.GetDailyNetProduction(product) + ruralZone.GetDailyNetProduction(product);
        }

        /// <summary>
        /// Called before saving; blocks the caller until the worker has signaled, so the zones are
        /// not written while being assigned.
        /// </summary>
        public void OnSavegameSerialize()
        {
            // Wait until the worker is done if we are in the middle of something.
            _waitHandle.WaitOne();
        }

        public void AfterSavegameLoad()
        {
            // A zone can be null when setup never finished or the contour was empty, hence the
            // null checks.
            _industrialZone?.AfterSavegameLoad();
            _ruralZone?.AfterSavegameLoad();
        }
    }
}

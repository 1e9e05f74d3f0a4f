using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Flags a cached path for rebuild only when a recent tile change lies close enough to its
    /// endpoints to plausibly affect it.
    /// </summary>
    public class FilteringRoadRebuildUpdate : IRoadRebuildUpdateStrategy {
        public class UpdateReason : IDisposable {
            public float time;
            public List<int> tiles;

            public UpdateReason(float time, List<int> tiles) {
                this.time = time;
                // Copies the tiles into a pooled list so later changes to the caller's list do not
                // affect the reason; Dispose returns it.
                this.tiles = ListPool<int>.Get(tiles);
            }

            public void Dispose() {
                ListPool<int>.Return(tiles);
            }
        }

        private float _tileUpdateDelay;
        private float _updatePersistance;
        private float _lastTileUpdate;
        private float _roadCoefficient = 1.0f;

        private List<UpdateReason> _updateReasons = new List<UpdateReason>();

        public FilteringRoadRebuildUpdate(float tileUpdateDelay, float reasonPersistance, float roadCoefficient) {
            this._tileUpdateDelay = tileUpdateDelay;
            this._updatePersistance = reasonPersistance;
            this._roadCoefficient = roadCoefficient;
        }

        public bool NeedsRebuild(CachedPath cachedPath) {
            if(
                    !cachedPath.wasFound
                || _lastTileUpdate + _tileUpdateDelay > Time.unscaledTime   // Within the time threshold, not flagging for an update
                || cachedPath.pathUpdateTime > _lastTileUpdate      // Path was updated after last tile update
            ) return false;
            
            // Reasons are appended in time order, so walking backwards can stop at the first one
            // older than the path's last update.
            for(int i = _updateReasons.Count - 1; i >= 0; i--) {
                var updateReason = _updateReasons[i];
                if(updateReason.time < cachedPath.pathUpdateTime) {
                    break;
                }
                
                // An empty tile list means an update that requires all paths to be checked
                if(updateReason.tiles.Count == 0) {
                    return true;
                }

                // Tiles that have been sent filter out the ones that are too far
                // away to make a change. Tile manhattan distance in combination
                // with the coefficient ensures this.
                foreach(var tile in updateReason.tiles) {
                    int fromStart = Tile.ManhattanDistance(tile, cachedPath.origin);
                    int fromTarget = Tile.ManhattanDistance(tile, cachedPath.destination);
                    // e.g. a tile 3 from the origin and 4 from the destination with coefficient
                    // 1.0 triggers a rebuild for a path longer than 7 tiles.
                    if((fromStart + fromTarget) * _roadCoefficient < cachedPath.tiles.Count) {
                        return true;
                    }
                }
            }

            return false;
        }

        public void RegisterChange(float time, List<int> tiles) {
            _lastTileUpdate = time;
            _updateReasons.Add(new UpdateReason(time, tiles));
        }
        
        /// <summary>
        /// Drops reasons older than the persistence window, front first, relying on time order;
        /// paths last updated before then can no longer be flagged by them.
        /// </summary>
        public void Update() {
            while(_updateReasons.Count > 0) {
                UpdateReason earliestCheck = _updateReasons[0];
                if(Time.unscaledTime - earliestCheck.time <= _updatePersistance)
                    break;
                earliestCheck.Dispose();
                _updateReasons.RemoveAt(0);
            }
        }
    }
}

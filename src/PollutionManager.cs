/*
 * Passes every pollution query and registration on to the assigned PollutionStrategyBase, but only
 * after OnLateWorldBecameReady has hooked tile updates and day events and let the strategy set
 * itself up. Before that, reads return 0 or null and register or remove calls are dropped, not
 * queued. Tile indices from callers are turned into grid coordinates here, so the strategy works
 * only with Vector2Int positions. Each day start advances pollution, and each day end hands the
 * traffic heatmap to the strategy.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using Unity.Burst;
using System;

namespace ProjectAutomata
{
    /// <summary>
    /// This class represents a singleton manager
    /// that keeps track of the level of
    /// pollution in the game.
    /// <para/>
    /// Uses a PollutionStrategyBase to implement
    /// a specific way of storing and updating
    /// the pollution.
    /// 
    /// </summary>
    public class PollutionManager : ManagerBehaviour<PollutionManager>, ILateWorldReadyListener
    {
        #region Variables Declaration
      
        public PollutionStrategyBase pollutionStrategy;

        /// <summary>
        /// Set only in OnLateWorldBecameReady; every forwarding method below checks it.
        /// </summary>
        private bool _isInitialized;

        #endregion


        #region Events
        public event Action initialized;
        #endregion
        #region Properties

        /// <summary>
        /// Returns the strategy's buffer with no initialization check.
        /// </summary>
        public NativeArray<Color32> nativeData
        {
            get => pollutionStrategy.nativeData;
        }

        public bool isInitialized
        {
            get => _isInitialized;
        }
        #endregion
        #region Operations

        /// <summary>
        /// Flags, so a cleaner can target ground, water or both; ALL equals 3.
        /// </summary>
        [Serializable, Flags]
        public enum Terrain
        {
            GROUND = 1,
            WATER = 2,
            ALL = GROUND | WATER,
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            World.instance.onWorldTileUpdated += OnWorldTileUpdated;
            TimeManager.instance.onDayStart += UpdatePollution;
            TimeManager.instance.onDayEnd += UpdateTrafficData;

            // The strategy is set up before _isInitialized turns true, so no forwarded call
            // reaches it early.
            pollutionStrategy.OnWorldBecameReady(isLoadedFromSavegame);
            _isInitialized = true;

            // Listeners run after the flag is set, so they can register right away.
            initialized?.Invoke();
        }


        void OnWorldTileUpdated(int index, WorldUpdateMask mask)
        {
            pollutionStrategy.OnWorldTileUpdated(index, mask);
        }

        public float GetPollution(int tile)
        {
            // Out-of-range indices are clamped to the first or last tile; for example, -5 reads
            // tile 0.
            Int2 coords = Tile.GetCoordinates(Mathf.Clamp(tile, 0, World.SizeIndex - 1));

            return GetPollution(coords.x, coords.y);

        }
        public float GetPollution(int x, int y)
        {
            if (_isInitialized)
            {
                return pollutionStrategy.GetPollution(x, y);
            }

            return 0;
        }

        public Texture AsTexture()
        {
            if (_isInitialized)
            {
                return pollutionStrategy.GetTexture();
            }

            return null;
        }


        #region Register
        public void RegisterPolluter(List<int> affectedTiles, float rate)
        {
            if (_isInitialized)
            {
                // Each call builds a new coordinate list from the tile indices.
                pollutionStrategy.RegisterPolluter(GetCoords(affectedTiles), rate);
            }
        }

        public void RegisterCleaner(List<int> affectedTiles, int radius, float amount, Terrain terrain)
        {
            if (_isInitialized)
            {
                pollutionStrategy.RegisterCleaner(GetCoords(affectedTiles), radius, amount, terrain);
            }
        }

        public void RegisterCleanerSingleTile(int tile, float amount)
        {
            if (_isInitialized)
            {
                // The single-tile variants convert one index directly, with no list.
                pollutionStrategy.RegisterCleanerSingleTile(Tile.GetCoordinatesVector(tile), amount);
            }
        }
        #endregion


        #region Remove
        public void RemovePolluter(List<int> affectedTiles)
        {
            if (_isInitialized)
            {
                pollutionStrategy.RemovePolluter(GetCoords(affectedTiles));
            }
        }

        /// <summary>
        /// The callers here pass the same radius, amount and terrain that they registered with.
        /// </summary>
        public void RemoveCleaner(List<int> affectedTiles, int radius, float amount, Terrain terrain)
        {
            if (_isInitialized)
            {
                pollutionStrategy.RemoveCleaner(GetCoords(affectedTiles), radius, amount, terrain);
            }
        }

        public void RemoveCleanerSingleTile(int tile, float amount)
        {
            if (_isInitialized)
            {
                pollutionStrategy.RemoveOneTileCleaner(Tile.GetCoordinatesVector(tile), amount);
            }
        }
        #endregion
        public void SetTrafficData(NativeArray<float> trafficData)
        {
           if (_isInitialized)
            {
                pollutionStrategy.SetTrafficData(trafficData);
            }
        }
        public void UpdatePollution(GameDate gd)
        {
            if (_isInitialized)
            {
                pollutionStrategy.UpdatePollution(gd);
            }
        }

        /// <summary>
        /// Runs at the end of each day and hands the current traffic heatmap to the strategy.
        /// </summary>
        private void UpdateTrafficData(GameDate gd)
        {
            SetTrafficData(TrafficHeatmapManager.instance.heatmapData);
        }


        #region Utils

        private List<Vector2Int> GetCoords(List<int> tiles)
        {
            // Converts tile indices in order with Tile.GetCoordinatesVector; an empty list gives
            // an empty list.
            return tiles.Select(Tile.GetCoordinatesVector).ToList();
        }
        #endregion

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The strategy releases its resources after the base teardown.
            pollutionStrategy.Cleanup();
        }	
        #endregion
    }
}

/*
 * Keeps a map from tile index to water body ID. AddWaterBody gives each new body the next ID,
 * starting at 0, and assigns it to every tile passed in, so a tile added again moves to the newer
 * body. GetWaterBodies rebuilds the reverse map from ID to tiles. AreWaterTilesConnected compares
 * the two tiles' IDs, which makes two unknown tiles equal, since both get INVALID_ID.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class WaterBodyCollection
    {

        public const int INVALID_ID = -1;


        public WaterBodyCollection()
        {
        }

        // returns the ID assigned to the added water body
        public int AddWaterBody(IEnumerable<int> tiles) 
        {
            if (tiles == null)
            {
                throw new ArgumentNullException("tiles");
            }

            foreach (int tile in tiles)
            {
                _tileToWaterBodyId[tile] = _waterBodyCount;
            }

            // Returns the current count and then increments it, so the first body gets ID 0 and
            // the next gets 1.
            return _waterBodyCount++;
        }

        public void Clear()
        {
            _tileToWaterBodyId.Clear();
            // Resetting the counter means IDs start again from 0 after a Clear.
            _waterBodyCount = 0;
        }

        public Dictionary<int, List<int>> GetWaterBodies()
        {
            var waterToTiles = new Dictionary<int, List<int>>(); 
            foreach (KeyValuePair<int, int> pair in _tileToWaterBodyId)
            {
                waterToTiles.GetSafe(pair.Value).Add(pair.Key);
            }
            return waterToTiles;
        }

        int GetWaterBodyId(int tile)
        {
            if (!_tileToWaterBodyId.TryGetValue(tile, out int waterBodyId))
            {
                return WaterBodyCollection.INVALID_ID;
            }
            return waterBodyId;
        }

        public bool AreWaterTilesConnected(int tile, int otherTile)
        {
            return GetWaterBodyId(tile) == GetWaterBodyId(otherTile);
        }

        int _waterBodyCount = 0;
        readonly IDictionary<int, int> _tileToWaterBodyId = new Dictionary<int, int>();
    }
}

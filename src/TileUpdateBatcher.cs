using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Collects distinct tile indices and hands them to the handler in one call. Being a struct,
    /// copies share the same set and handler, but a default instance has a null set and throws on
    /// use.
    /// </summary>
    public struct TileUpdateBatcher
    {
        public delegate void OnUpdateTiles(IEnumerable<int> tiles);

        OnUpdateTiles updateHandler;
        HashSet<int> tiles;

        public TileUpdateBatcher(OnUpdateTiles updateHandler)
        {
            this.updateHandler = updateHandler;
            tiles = new HashSet<int>();
        }

        public void UpdateTile(int tile)
        {
            // HashSet.Add already ignores duplicates, so each tile is reported at most once per
            // flush.
            if (tiles.Contains(tile))
            {
                return;
            }

            tiles.Add(tile);
        }

        public void Flush()
        {
            // The set is cleared on each flush, so later flushes send only tiles added since the last one.
            var batch = new List<int>(tiles);
            tiles.Clear();
            updateHandler(batch);
        }
    }
}

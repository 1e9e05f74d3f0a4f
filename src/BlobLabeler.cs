/*
 * Splits the whole world into connected blobs of tiles by a four-way flood fill, where a neighbour
 * joins a blob when the comparer accepts it against the blob's label. DoLabel walks tile indices
 * in order and starts a new blob at each tile that no earlier fill has reached. DoLabelBlob runs a
 * breadth-first fill that records the blob's tiles, its contour neighbours with other labels and
 * whether it reaches the world edge. Blobs are grouped by label for lookup, and the next DoLabel
 * call resets all of this state.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata {
    public class BlobLabeler<TLabel> {
        /// <summary>
        /// Tiles already placed in a blob during the current DoLabel run; it is cleared only when a
        /// new run starts.
        /// </summary>
        private readonly ICollection<int> _labeled = new HashSet<int>();
        /// <summary>
        /// Mirrors the queue's contents so that membership checks do not have to scan the queue.
        /// </summary>
        private readonly ICollection<int> _toLabel = new HashSet<int>();
        private readonly Queue<int> _toLabelQueue = new Queue<int>();
        private readonly IDictionary<TLabel, ICollection<TileBlob<TLabel>>> _blobsByLabel = new Dictionary<TLabel, ICollection<TileBlob<TLabel>>>();

        public void DoLabel(Func<int, TLabel> labeler, Func<TLabel, TLabel, bool> comparer) {
            _labeled.Clear();
            _blobsByLabel.Clear();
            for (int tile = 0; tile < World.SizeIndex; tile++) {
                if (_labeled.Contains(tile))
                    continue;

                // The blob takes the label of its first tile, and every later tile is compared
                // against that label rather than against the neighbour it was reached from.
                var blob = AddBlob(labeler(tile));
                DoLabelBlob(blob, tile, labeler, comparer);
            }
        }

        public IEnumerable<TileBlob<TLabel>> GetBlobs(TLabel label) {
            if (!_blobsByLabel.TryGetValue(label, out var blobs)) {
                // An unknown label yields an empty array, while a known label returns the stored
                // collection itself.
                return new TileBlob<TLabel>[0];
            }

            return blobs;
        }

        public int GetBlobCount(TLabel label) {
            if (!_blobsByLabel.TryGetValue(label, out var blobs)) {
                return 0;
            }
            return blobs.Count;
        }

        private void DoLabelBlob(TileBlob<TLabel> blob, int origin, Func<int, TLabel> labeler,
            Func<TLabel, TLabel, bool> comparer)
        {
            _toLabel.Clear();
            _toLabelQueue.Clear();

            _toLabel.Add(origin);
            _toLabelQueue.Enqueue(origin);

            while (_toLabelQueue.Count > 0) {
                int tile = _toLabelQueue.Dequeue();
                _toLabel.Remove(tile);

                blob.tiles.Add(tile);

                foreach (int d in Tile.dir4) {
                    int t = tile + d;

                    int tx, ty;
                    Tile.GetCoordinates(t, out tx, out ty);
                    bool isValid = Tile.IsValid(tx, ty);
                    // A neighbour that is already waiting in the queue is skipped before the
                    // comparison, so it is neither compared nor added to the contour a second
                    // time.
                    if(isValid && _toLabel.Contains(t)) {
                        continue;
                    }

                    if (isValid) {
                        TLabel tLabel = labeler(t);
                        if (!comparer(blob.label, tLabel)) {
                            // A rejected neighbour goes to the contour under its own label but is
                            // not marked as labeled, so DoLabel can later start a new blob from
                            // it.
                            blob.AddContourTile(tLabel, t);
                            continue;
                        }
                    } else {
                        blob.touchesWorldBoundaries = true;
                        continue;
                    }

                    if (_labeled.Contains(t))
                        continue;

                    _toLabel.Add(t);
                    _toLabelQueue.Enqueue(t);
                }

                // A tile is marked as labeled only after all of its neighbours have been examined.
                _labeled.Add(tile);
            }
        }

        // Shortstyle for creating a blob and assigning it to the collection.
        private TileBlob<TLabel> AddBlob(TLabel label) {
            var blob = new TileBlob<TLabel>(label);
            
            if(!_blobsByLabel.TryGetValue(label, out var blobs)) {
                blobs = new List<TileBlob<TLabel>>();
                _blobsByLabel[label] = blobs;
            }
            
            blobs.Add(blob);
            
            return blob;
        }
    }
}

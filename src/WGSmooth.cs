/*
 * Smooths the corner height map by replacing each corner with the rounded average of its eight
 * neighbours, repeated heightSmoothingPasses times. The first pass scans every corner away from
 * the edges in parallel. Each later pass looks again only at the neighbours of corners that
 * changed in the pass before. Every pass collects the new values first and writes them afterwards,
 * so all results within one pass come from the same heights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class WGSmooth : WGBehaviour
    {
        [WGBehaviourUserIntField(
            name = "Height Smoothing Passes",
            presets = new string[]
            {
                "Low", "Medium", "High"
            },
            presetName = "Smoothing",
            presetValues = new object[]
            {
                0, 2, 4
            },
            standardPresetValue = 1
        )]
        public int heightSmoothingPasses = 0;

        // Index offsets of the eight neighbouring corners, in the order of Tile.dir8.
        private int[] dir8;

        protected override WGResult DoGenerate()
        {
            // One lock guards both lists, so the value at each index always belongs to the corner
            // at the same index.
            object lockObject = new object();
            List<int> changedTilesThisPass = new List<int>();
            List<byte> valuesThisPass = new List<byte>();
            List<int> tempTilesChangedThisPass = new List<int>();

            int i = 0;

            byte[] height = World.Height.GetHeightData();
            // Heights are per corner, on a grid one wider than the tiles (see TileEdge).
            int w = World.Size + 1;
            dir8 = new[] { -w, 1, w, -1, -w + 1, w - 1, -w - 1, w + 1 };
            if (i < heightSmoothingPasses)
            {
                // first pass
                Parallel.For(World.Size, x =>
                {
                    // The outer columns and rows are skipped so that the eight offsets are only
                    // applied away from the edge of the grid.
                    if (x == 0 || x == World.Size - 1)
                    {
                        return; // skip borders
                    }

                    for (int y = 1; y < World.Size - 1; ++y)
                    {
                        int tile = TileEdge.GetIndex(x, y);
                        byte v = GetSmoothedData(height, tile);
                        if (v != height[tile])
                        {
                            lock (lockObject)
                            {
                                changedTilesThisPass.Add(tile);
                                valuesThisPass.Add(v);
                            }
                        }
                    }
                });

                // Writing only after the whole scan means no parallel worker reads a height that
                // was already changed in this pass.
                ApplyPass(height, changedTilesThisPass, valuesThisPass);

                // subsequent passes
                for (i = 1; i < heightSmoothingPasses && changedTilesThisPass.Count > 0; ++i)
                {
                    tempTilesChangedThisPass.Clear();
                    valuesThisPass.Clear();
                    // The previous pass's corners are copied out because changedTilesThisPass is
                    // reused to collect this pass's changes.
                    tempTilesChangedThisPass.AddRange(changedTilesThisPass);
                    changedTilesThisPass.Clear();
                    Parallel.ForEach(tempTilesChangedThisPass, tile =>
                    {
                        // set tiles around this tile to smoothed data and add them to next pass
                        foreach (var d in dir8)
                        {
                            int t = tile + d;
                            TileEdge.GetCoordinates(t, out var tx, out var ty);
                            if (!Tile.IsValidAndNotBorder(Tile.GetIndex(tx, ty)))
                            {
                                continue;
                            }

                            byte v = GetSmoothedData(height, t);
                            if (v != height[t])
                            {
                                lock (lockObject)
                                {
                                    // A corner next to several changed corners can be added more
                                    // than once. Each copy holds the same value, because height is
                                    // not written until ApplyPass, so applying it twice has no
                                    // further effect.
                                    changedTilesThisPass.Add(t);
                                    valuesThisPass.Add(v);
                                }
                            }
                        }
                    });
                    ApplyPass(height, changedTilesThisPass, valuesThisPass);
                }
            }

            return WGResult.Success();
        }

        private void ApplyPass(byte[] tileData, List<int> tilesChanged, List<byte> values)
        {
            for (int i = 0; i < tilesChanged.Count; ++i)
            {
                tileData[tilesChanged[i]] = values[i];
            }
        }

        private byte GetSmoothedData(byte[] tileData, int tile)
        {
            int totalValue = 0;
            foreach (int t in dir8)
            {
                totalValue += tileData[t + tile];
            }

            // The centre corner itself is not part of the average. Example: neighbours summing to
            // 90 give 11.25, which rounds to 11.
            return (byte)Mathf.RoundToInt(totalValue / 8.0f);
        }
    }
}

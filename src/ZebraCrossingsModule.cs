/*
 * Adds zebra crossing visuals to two-way road tiles that border an intersection, inside urban
 * areas of the configured tier. It reserves four visualization bits: a flag bit plus three bits
 * above it. RegisterVisualizationStates maps each state, including combinations with the one-way
 * module's bits, to a prefab. ApplyVisualizationState sets or clears these bits per tile, using
 * the modules that Initialize looks up.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ZebraCrossingsModule : ConnectivityNetworkLayerModule
    {
        public GameObject[] visualizations;
        public GameObject[] oneWayVisualizations;

        public int requiredTier;

        public override int visualizationBits
        {
            get { return 4; }
        }

        public ulong visualizationMask
        {
            // Covers all four reserved bits from the first state offset; with an offset of 10 it
            // spans bits 10 to 13.
            get { return 0xFUL << visualizationStateOffset; }
        }

        private int visualizationStateOffset
        {
            get { return visualizationStateOffsets[0]; }
        }

        private OneWayTraversabilityModule _onewWayModule;

        private TierModule _tierModule;

        public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
            for (int i = 0; i < visualizations.Length; i++)
            {
                // Each entry i is keyed by direction i's connectivity joined with its inverse's,
                // the flag bit, and i stored above the flag. Shift binds looser than +, so with
                // offset 10 and i = 1 the index is conn | 1 << 10 | 1 << 11.
                byte conn = Tile.GetConnectivity((byte) i);
                ulong index = (ulong) (conn | Tile.GetConnectivity(Tile.InvertDirection((byte) i)));
                index |= (ulong) 1 << visualizationStateOffset;
                index |= (ulong) i << visualizationStateOffset + 1;

                // An index that already has a prefab is left alone, so the first registration for
                // it wins.
                if (!viz.HasVisualization(index))
                    viz.RegisterVisualizationPrefab(index, visualizations[i]);
            }

            if (_onewWayModule)
            {
                int a;
                int b;
                _onewWayModule.GetVisualizationStateOffsets(out a, out b);
                // Entries come in pairs sharing dir = i / 2. Each is registered once with the
                // one-way module's bit a set, then again with bits a + 1 and dir + a + 2 added;
                // odd entries use the inverted direction for that last bit.
                for (int i = 0; i < oneWayVisualizations.Length; i++)
                {
                    byte dir = (byte) (i / 2);
                    byte conn = (byte) (Tile.GetConnectivity(dir) | Tile.GetConnectivity(Tile.InvertDirection(dir)));
                    // Here | binds looser than <<, so this is conn | (1 << a).
                    ulong index = (ulong) conn | (ulong) 1 << a;
                    index |= (ulong) 1 << visualizationStateOffset;
                    index |= (ulong) dir << visualizationStateOffset + 1;
                    if (!viz.HasVisualization(index))
                        viz.RegisterVisualizationPrefab(index, oneWayVisualizations[i]);
                    if (i % 2 != 0)
                        dir = Tile.InvertDirection(dir);

                    // The second key builds on the first, so it keeps conn, bit a, the flag bit
                    // and dir.
                    index |= (ulong) 1 << a + 1;
                    index |= (ulong) 1 << dir + a + 2;
                    if (!viz.HasVisualization(index))
                        viz.RegisterVisualizationPrefab(index, oneWayVisualizations[i]);
                }
            }
        }

        public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            bool doApply = false;
            byte conn = layer.GetConnectivity(tile);
            // A missing SettlementManager makes the ?. result null, which fails == true, so no
            // crossing is applied.
            if (ManagerBehaviour<SettlementManager>.instance?.IsUrbanArea(tile) == true &&
                _tierModule.GetTier(tile) == requiredTier)
            {
                var dirs = Tile.GetDirsFromConnectivity(conn);
                // Only tiles with exactly two connected directions whose indices differ by 2
                // qualify.
                if (dirs.Length == 2 && Mathf.Abs((byte) dirs[0] - (byte) dirs[1]) == 2)
                {
                    byte intMask = 0;
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        // Each connected neighbour that is an intersection sets doApply and ORs
                        // that direction's value into intMask, which is then written above the
                        // flag bit.
                        if (layer.IsIntersection(Tile.Move(tile, dirs[i])))
                        {
                            doApply = true;
                            intMask |= (byte) dirs[i];
                        }
                    }

                    if (doApply)
                    {
                        value |= (ulong) 1 << visualizationStateOffset;
                        value |= (ulong) intMask << visualizationStateOffset + 1;
                    }
                }
            }

            // A tile with any connectivity but no crossing has all four bits cleared; a tile with
            // no connectivity keeps value unchanged.
            if (conn > 0 && !doApply)
                value &= ~visualizationMask;

            return value;
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
            // ApplyVisualizationState calls _tierModule without a null check, so it relies on this
            // lookup having run.
            _onewWayModule = layer.GetComponent<OneWayTraversabilityModule>();
            _tierModule = layer.GetComponent<TierModule>();
        }
    }
}

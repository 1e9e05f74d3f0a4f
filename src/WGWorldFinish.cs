/*
 * Finishes terrain by limiting slopes on the corner height map and then refreshing every tile
 * without visuals. FixTerrainHeights repeatedly scans the inner corners until no corner is more
 * than one unit above any of its four neighbours. It then copies the nearest inner row or column
 * onto each of the four outer edges. The height fix runs before UpdateAllTiles, so the tile update
 * reads the final heights.
 */
namespace ProjectAutomata
{
    public class WGWorldFinish : WGBehaviour
    {
        protected override WGResult DoGenerate()
        {
            FixTerrainHeights();
            World.instance.UpdateAllTiles(WorldUpdateMask.ALL_NOVISUALS);
            return WGResult.Success();
        }

        private void FixTerrainHeights()
        {
            var changed = true;
            var borderSizeSmall = World.Size + 1;
            byte[] height = World.Height.GetHeightData();
            // Offsets to the corners above, to the right, below and to the left, on a grid
            // World.Size + 1 wide.
            int[] dir4 = { -borderSizeSmall, 1, borderSizeSmall, -1 };

            while (changed)
            {
                changed = false;
                // The two outermost rows and columns on each side are left out of the scan. Every
                // offset from an inner corner therefore stays inside the array.
                for (int y = 2; y < borderSizeSmall - 2; y++)
                {
                    for (int x = 2; x < borderSizeSmall - 2; x++)
                    {
                        int loc = (y * borderSizeSmall) + x;
                        byte g = 1;

                        for (int n = 0; n < dir4.Length; n++)
                        {
                            if (height[loc + dir4[n]] + g < height[loc])
                            {
                                // Corners above 6 are lowered and lower corners raise their
                                // neighbour instead. Example: a height of 10 beside a 7 becomes 8,
                                // while a height of 5 beside a 2 raises the 2 to 4.
                                if (height[loc] > 6)
                                {
                                    height[loc] = (byte)(height[loc + dir4[n]] + g);
                                }
                                else
                                {
                                    height[loc + dir4[n]] = (byte)(height[loc] - g);
                                }
                                changed = true;
                            }
                        }
                    }
                }
            }

            // This is the index of the first corner in the last row.
            int maxBorderIndex = (borderSizeSmall - 1) * borderSizeSmall;

            // Set top and bottom borders' height to the closest adjacent (inside) tile
            for (int x = 0; x < borderSizeSmall; x++)
            {
                height[x] = height[x + borderSizeSmall];
                height[x + maxBorderIndex] = height[x + maxBorderIndex - borderSizeSmall];
            }

            // Set left and right borders' height to the closest adjacent (inside) tile
            for (int z = 0; z < borderSizeSmall; z++)
            {
                // This loop runs after the top and bottom rows have been copied, so the four grid
                // corners take their values from the already updated edge rows.
                height[z * borderSizeSmall] = height[z * borderSizeSmall + 1];
                height[(z * borderSizeSmall) + borderSizeSmall - 1] = height[(z * borderSizeSmall) + borderSizeSmall - 2];
            }
        }
    }
}

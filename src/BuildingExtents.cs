/*
 * Inclusive integer rectangle on the tile grid, with growth on all sides and point-containment
 * tests.
 */
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
    public struct BuildingExtents
    {
        public int minX;
        public int maxX;
        public int minY;
        public int maxY;

        public BuildingExtents(int minX, int maxX, int minY, int maxY)
        {
            this.minX = minX;
            this.maxX = maxX;
            this.minY = minY;
            this.maxY = maxY;
        }

        /// <summary>
        /// Bounds are inclusive, hence the +1: minX 2 and maxX 4 give a width of 3.
        /// </summary>
        public int width => maxX - minX + 1;
        public int height => maxY - minY + 1;

        //expanding the range by amount for all sides
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Extrude(int amount)
        {
            // A negative amount shrinks the rectangle, and nothing stops min from passing max. For
            // example, 2..4 extruded by -2 becomes 4..2, which has width -1 and contains nothing.
            minX -= amount;
            maxX += amount;
            minY -= amount;
            maxY += amount;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsHorizontal(int x)
        {
            return x >= minX && x <= maxX;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsVertical(int y)
        {
            return y >= minY && y <= maxY;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(int x, int y)
        {
            // Example: extents 0..2 by 0..2 contain (2,2) but not (3,0).
            return ContainsHorizontal(x) && ContainsVertical(y);
        }
    }
}

/*
 * Yields flat cell indices in a square spiral around start on a grid sizeX wide. start comes
 * first, then runs of 1, 1, 2, 2, 3, 3 … steps, with Tile.Rotate changing the direction after each
 * run. Cells on the outer ring or outside the grid are skipped, but the walk goes on through them.
 * It stops once the run length would exceed the larger grid side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class EnumeratorHelper
    {
        public static IEnumerable<int> Square(int start, int sizeX, int sizeY)
        {
            yield return start;
            var x = start % sizeX;
            var y = start / sizeX;
            var dx = 1;
            var dy = 0;
            var c = 1;
            var cmax = Math.Max(sizeX, sizeY);
            var inc = false;
            while (true)
            {
                for (var i = 0; i < c; i++)
                {
                    x += dx;
                    y += dy;
                    // Only cells with 1 ≤ x ≤ sizeX − 2 and 1 ≤ y ≤ sizeY − 2 are yielded; start
                    // is yielded above without this check.
                    if (x <= 0 || x >= sizeX - 1 || y <= 0 || y >= sizeY - 1)
                    {
                        continue;
                    }
                    
                    yield return x + y * sizeX;
                }
                Tile.Rotate(ref dx, ref dy);
                if (inc)
                {
                    c++;
                    if (c > cmax)
                        yield break;
                }

                inc = !inc;
            }
        }
    }
}

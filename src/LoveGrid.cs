/*
 * Builds a 2D score grid and picks well-spread high-scoring tiles from it. The constructor builds
 * a diamond falloff kernel, then has each interior cell add its evaluator value, weighted by the
 * kernel, to the cells around it. It then sets a border band to -15 and box-smooths the grid.
 * GetTiles picks the highest cell repeatedly. After each pick it adds a penalty to the area around
 * that cell, so the next pick tends to land elsewhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class LoveGrid
    {
        private float[][] _loveGrid;
        private float[][] _localSmoothGrid;
        private int sizeX;
        private int sizeY;

        /// <summary>
        /// Width of the border band that MakeLoveGrid sets to -15 and that GetTiles and Smooth
        /// leave out.
        /// </summary>
        private int MinTileDistanceFromBorder;
        private int EffectRadius = 3;

        public LoveGrid(int sizeX, int sizeY, int EffectRadius, Func<int, int, float> valueEvaluator, int MinTileDistanceFromBorder = 0, int smoothradius = 3)
        {
            float start = Time.realtimeSinceStartup;
            this.sizeX = sizeX;
            this.sizeY = sizeY;
            this.EffectRadius = EffectRadius;
            this.MinTileDistanceFromBorder = MinTileDistanceFromBorder;

            // A kernel of (2R+1)x(2R+1) weights, each 2R minus the Manhattan distance from the
            // centre. With R = 3, the centre weighs 6, an orthogonal neighbour 5 and a corner 0,
            // so no weight inside the square is negative.
            _localSmoothGrid = new float[EffectRadius * 2 + 1][];
            int maxTotalVal = EffectRadius * 2;
            for (int x = -EffectRadius; x <= EffectRadius; x++)
            {
                _localSmoothGrid[EffectRadius + x] = new float[EffectRadius * 2 + 1];
                for (int y = -EffectRadius; y <= EffectRadius; y++)
                {
                    _localSmoothGrid[EffectRadius + x][EffectRadius + y] = maxTotalVal - (Mathf.Abs(x) + Mathf.Abs(y));
                }
            }
            MakeLoveGrid(valueEvaluator);
            // The smoothing divisor is fixed at 3.0; only the smoothing radius can be passed in.
            Smooth(3.0f, smoothradius);
        }

        public float Get(int x, int y)
        {
            // Does no bounds check, unlike Set, so an out-of-range x or y throws.
            return _loveGrid[x][y];
        }

        public void Set(int x, int y, float val)
        {
            if (x < 0 || y < 0 || x >= sizeX || y >= sizeY)
            {
                // Coordinates outside the grid are ignored silently.
                return;
            }
            _loveGrid[x][y] = val;
        }

        public void DrawGizmos(Vector3 offset)
        {
            if (_loveGrid == null)
            {
                return;
            }

            // Draws each cell as lines to its +x and +y neighbours, with height scaled down
            // tenfold. The last row and column are drawn only as line ends.
            for (int x = 0; x < sizeX - 1; x++)
            {
                for (int y = 0; y < sizeY - 1; y++)
                {
                    float val = _loveGrid[x][y];
                    float valX = _loveGrid[x + 1][y];
                    float valY = _loveGrid[x][y + 1];

                    val /= 10.0f;
                    valX /= 10.0f;
                    valY /= 10.0f;

                    Gizmos.DrawLine(new Vector3(x, val, y) + offset, new Vector3(x + 1, valX, y) + offset);
                    Gizmos.DrawLine(new Vector3(x, val, y) + offset, new Vector3(x, valY, y + 1) + offset);
                }
            }
        }

        public List<Int2> GetTiles(float frequency, int minTilesBetweenPoints)
        {
            // The frequency is per region squared. With RegionCount 4 and frequency 0.3, 16 * 0.3
            // = 4.8 rounds up to 5 tiles. A zero result becomes 2; a negative one passes through,
            // and the loop below then picks nothing.
            int amount = Mathf.CeilToInt(World.RegionCount * World.RegionCount * frequency);
            if (amount == 0)
            {
                amount = 2;
            }
            return GetTiles(amount, minTilesBetweenPoints);
        }

        public List<Int2> GetTiles(int amount, int minTilesBetweenPoints, int applyWeightToArea = -20)
        {
            List<Int2> result = new List<Int2>();
            float testval = 0;
            for (int i = 0; i < amount; i++)
            {
                Int2 maxPos = new Int2();
                // The search starts below any normal score. If the border band leaves no cells to
                // scan, maxPos stays at (0, 0).
                float maxVal = -9999;
                //iterate through all maxima
                for (int x = MinTileDistanceFromBorder; x < sizeX - MinTileDistanceFromBorder; x++)
                {
                    for (int y = MinTileDistanceFromBorder; y < sizeY - MinTileDistanceFromBorder; y++)
                    {
                        testval = Get(x, y);
                        // The comparison is strict less-than, so on ties the last cell scanned
                        // wins, meaning the one with the highest x, then the highest y.
                        if (testval < maxVal)
                        {
                            continue;
                        }

                        maxVal = testval;
                        maxPos = new Int2
                        {
                            x = x,
                            y = y
                        };
                    }
                }

                result.Add(maxPos);
                // The penalty (-20 by default) is added flat over a square of radius
                // `minTilesBetweenPoints`. If that radius equals EffectRadius, the kernel weights
                // apply instead. A penalty smaller than the peak's lead lets the same cell be
                // picked again.
                SetGridNeighbors(maxPos.x, maxPos.y, applyWeightToArea, 1f, minTilesBetweenPoints);
            }
            return result;
        }

        private void MakeLoveGrid(Func<int, int, float> valueEvaluator)
        {
            _loveGrid = new float[sizeX][];
            for (int x = 0; x < sizeX; x++)
            {
                _loveGrid[x] = new float[sizeY];
            }

            // The evaluator is only called for cells off the outermost ring. Edge cells get values
            // only by spreading from their neighbours.
            for (int x = 1; x < sizeX - 1; x++)
            {
                for (int y = 1; y < sizeY - 1; y++)
                {
                    SetGridNeighbors(x, y, valueEvaluator(x, y), 1f, EffectRadius);
                }
            }

            if (MinTileDistanceFromBorder > 0)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    for (int y = 0; y < MinTileDistanceFromBorder; y++)
                    {
                        // These lines write a band MinTileDistanceFromBorder wide along all four
                        // edges. It replaces whatever the spreading added there, so picks and
                        // smoothing steer away from edges.
                        _loveGrid[x][y] = -15.0f;
                        // Here x is the second index, and in the line two below it too, so these
                        // writes stay in range only when sizeY is at least sizeX.
                        _loveGrid[y][x] = -15.0f;
                        _loveGrid[x][sizeY - 1 - y] = -15.0f;
                        _loveGrid[sizeX - 1 - y][x] = -15.0f;
                    }
                }
            }
        }

        public void SetGridNeighbors(int x, int y, float value, float weight, int radius)
        {
            // The offsets run from -radius up to radius - 1, both clamped to the grid. With x = 5
            // and radius 3, the loop covers cells 2..7. With x = 1, it covers 0..3. With x = 8 in
            // a 10-wide grid, it covers 5..9.
            for (int x2 = x - radius >= 0 ? -radius : -x; x2 < (x + radius < sizeX ? radius : sizeX - x); x2++)
            {
                for (int y2 = y - radius >= 0 ? -radius : -y; y2 < (y + radius < sizeY ? radius : sizeY - y); y2++)
                {
                    // The kernel falloff is used only when the radius equals EffectRadius. The
                    // kernel covers exactly that radius, so its indices EffectRadius + x2 stay
                    // within 0..2R.
                    if (radius != EffectRadius)
                    {
                        _loveGrid[x + x2][y + y2] += value * weight;
                    }
                    else
                    {
                        _loveGrid[x + x2][y + y2] += value * weight * _localSmoothGrid[EffectRadius + x2][EffectRadius + y2];
                    }
                }
            }
        }

        //WARNING: This is slow for large radius values!
        private void Smooth(float factor, int radius)
        {
            if (radius <= 0)
            {
                return;
            }

            // Staying at least `radius` from every edge keeps the kernel inside the grid. Staying
            // at least the border width leaves the -15 band unchanged.
            int factorRad = Mathf.Max(MinTileDistanceFromBorder, radius);

            for (int x = factorRad; x < sizeX - factorRad; x++)
            {
                for (int y = factorRad; y < sizeY - factorRad; y++)
                {
                    float val = 0;
                    for (int dx = -radius; dx <= radius; dx++)
                    {
                        for (int dy = -radius; dy <= radius; dy++)
                        {
                            // The grid is updated in place, so cells later in the scan read
                            // neighbours that have already been smoothed.
                            val += _loveGrid[x + dx][y + dy];
                        }
                    }

                    int dim = radius * 2;
                    // (2r+1)² cells are summed but divided by (2r)² and by the factor. With r = 3
                    // and factor 3, a flat field of v becomes v * 49 / 108, about 0.45v.
                    _loveGrid[x][y] = val / (dim * dim) / factor;
                }
            }
        }
    }
}

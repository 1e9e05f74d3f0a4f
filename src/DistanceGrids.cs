/*
 * Computes, for every cell of a w×h grid, the number of orthogonal steps to the nearest cell that
 * the source predicate accepts. It uses a breadth-first search seeded with all source cells at
 * once. The distances live in a GrayIntGrid, a flat int array with a border of "gray" cells around
 * the data, so neighbour indices are plain offsets and need no bounds checks. DistanceGrid fills
 * that border with int.MinValue, which never equals the unvisited marker, so the search never
 * walks into it.
 */
using System;
using System.Linq;
using System.Text;

namespace ProjectAutomata
{
    public class DistanceGrid
    {
        private int w;
        private int h;

        private GrayIntGrid distances;

        /// <summary>
        /// Marks cells not yet reached; a cell still holding it after the search cannot be reached
        /// from any source.
        /// </summary>
        private const int INFINITE_DISTANCE = int.MaxValue;

        public DistanceGrid(int w, int h, Func<int,int, bool> source)
        {
            this.w = w;
            this.h = h;
            distances = new GrayIntGrid(w, h, int.MinValue);

            CalculateDistances(source);
        }

        private void CalculateDistances(Func<int,int, bool> source)
        {
            FastIntQueue queue = new FastIntQueue(w * h);
            
            //load grid with infinite distances and set the starting
            //locations at distance zero
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int index = distances.Index(x, y);
                    // On a 3×1 grid where only x=0 is accepted, the search yields 0, 1, 2. With no
                    // accepted cell, every cell stays INFINITE_DISTANCE.
                    if (source(x, y))
                    {
                        distances.grid[index] = 0;
                        queue.AddBack(index);
                    }
                    else
                    {
                        distances.grid[index] = INFINITE_DISTANCE;
                    }
                }
            }

            //grab a temporary copy of the ortho neighbors {up, right, down, left} of
            //a single 2D cell
            int[] neighbors = new int[4];

            //as the queue grows whenever we discover an unlabelled neighbor,
            //this loop will keep going until the entire map is labelled
            while (queue.Size() > 0)
            {
                int current_index = queue.RemoveFront();
                int current_distance = distances.grid[current_index];

                //load the ortho neighbors into the temporary array
                distances.AssignAdjacent4(ref neighbors, current_index);

                // In breadth-first order the first label a cell gets is its smallest distance, so
                // labelled cells are never updated again. It also means each cell enters the queue
                // at most once.
                foreach (int nbr_index in neighbors)
                {
                    int nbr_distance = distances.grid[nbr_index];

                    //if we have not labelled the neighbor yet
                    if (nbr_distance == INFINITE_DISTANCE)
                    {
                        //set the neighbor to have its lowest possible distance
                        distances.grid[nbr_index] = current_distance + 1;

                        //bring this neighbor into consideration later on
                        queue.AddBack(nbr_index);
                    }
                }
            }
        }

        public int this[int x, int y]
        {
            get { return distances[x, y]; }
        }

        public GrayIntGrid GetInternalGrid()
        {
            return distances;
        }

        /// <summary>
        /// Array-backed queue with no wrap-around or growth. It takes at most maxAdds additions in
        /// total, which w*h covers because each cell is enqueued at most once.
        /// </summary>
        private class FastIntQueue
        {
            private int startIndex;
            private int endIndex;
            private int[] data;

            public FastIntQueue(int maxAdds)
            {
                startIndex = 0;
                endIndex = 0;
                data = new int[maxAdds];
            }

            public int Size() => endIndex - startIndex;

            public void AddBack(int val) => data[endIndex++] = val;

            public int RemoveFront() => data[startIndex++];
        }
    }


    public class GrayIntGrid
    {
        /// <summary>
        /// Value written into the border cells around the data.
        /// </summary>
        public readonly int GRAY;
        public readonly int[] grid;
        public readonly int w;
        public readonly int h;
        /// <summary>
        /// Offsets added to a flat index to reach each neighbour; each row in the array is w + 1
        /// ints wide.
        /// </summary>
        public readonly int UP;
        public readonly int DN;
        public readonly int LT;
        public readonly int RT;
        public readonly int UL;
        public readonly int UR;
        public readonly int DL;
        public readonly int DR;

        private readonly int[] directions;
        private readonly int[] cardinals;

        public GrayIntGrid(int w, int h, int grayValue)
        {
            this.w = w;
            this.h = h;
            // Rows -1 through h give h + 2 rows of w + 1 ints. The extra int holds the
            // bottom-right corner, which lands at index (w+1)(h+2). For w=3, h=2 the array has 17
            // ints.
            grid = new int[(w + 1) * (h + 2) + 1];
            GRAY = grayValue;

            UP = -w - 1;
            DN = w + 1;
            LT = -1;
            RT = +1;
            UL = UP + LT;
            UR = UP + RT;
            DL = DN + LT;
            DR = DN + RT;

            directions = new[] { UP, DN, LT, RT, UL, UR, DL, DR };
            cardinals = new[] { UP, DN, LT, RT };

            InitGrayValues();
        }

        private void InitGrayValues()
        {
            grid[Index(0, 0) + UL] = GRAY;
            grid[Index(0, h - 1) + DL] = GRAY;
            grid[Index(w - 1, h - 1) + DR] = GRAY;

            for (int x = 0; x < w; x++)
            {
                grid[Index(x, 0) + UP] = GRAY;
                grid[Index(x, h - 1) + DN] = GRAY;
            }

            // Each row has one padding column before x=0. Because rows are w + 1 wide, that column
            // is also the right-hand neighbour of the previous row's last cell.
            for (int y = 0; y < h; y++)
            {
                grid[Index(0, y) + LT] = GRAY;
            }
            //note that we do not need RT gray indices because our safe loops bound on the usefull data
        }

        public static GrayIntGrid ConstructFromArray(int[,] arr, int grayIntValue)
        {
            // The input is indexed [row, column], so its second dimension becomes the width;
            // To2DArray returns the opposite order, [x, y].
            GrayIntGrid g = new GrayIntGrid(arr.GetLength(1), arr.GetLength(0), grayIntValue);

            for (int y = 0; y < g.h; y++)
            {
                for (int x = 0; x < g.w; x++)
                {
                    g[x, y] = arr[y, x]; // transpose in this step...
                }
            }

            return g;
        }

        public int[,] To2DArray()
        {
            int[,] result = new int[w, h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    result[x, y] = this[x, y];
                }
            }
            return result;
        }

        public int this[int x, int y]
        {
            get { return grid[Index(x, y)]; }
            set { grid[Index(x, y)] = value; }
        }

        public int Index(int x, int y)
        {
            // Skips the top padding row and the padding column: with w=3, cell (0,0) is at 5 and
            // cell (2,1) is at 11.
            return (y + 1) * (w + 1) + 1 + x;
        }

        /// <summary>
        /// result needs room for 8 entries: up, down, left, right, then the four diagonals.
        /// </summary>
        public void AssignAdjacent8(ref int[] result, int x, int y)
        {
            int mid = Index(x, y);
            for (int i = 0; i < directions.Length; i++)
            {
                result[i] = mid + directions[i];
            }
        }

        public void AssignAdjacent8(ref int[] result, int cellIndex)
        {
            for (int i = 0; i < directions.Length; i++)
            {
                result[i] = cellIndex + directions[i];
            }
        }

        /// <summary>
        /// result needs 4 entries; only the offsets for up, down, left and right are written.
        /// </summary>
        public void AssignAdjacent4(ref int[] result, int x, int y)
        {
            int mid = Index(x, y);
            for (int i = 0; i < cardinals.Length; i++)
            {
                result[i] = mid + directions[i];
            }
        }

        public void AssignAdjacent4(ref int[] result, int cellIndex)
        {
            for (int i = 0; i < cardinals.Length; i++)
            {
                result[i] = cellIndex + directions[i];
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (int i in Enumerable.Range(0, h))
            {
                foreach (int j in Enumerable.Range(0, w))
                {
                    if (j != 0)
                        sb.Append(' ');

                    sb.Append(this[j, i]);
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Border cells are compared too, so two grids with the same data but different gray values
        /// are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            GrayIntGrid b = obj as GrayIntGrid;

            if (b == null)
                return false;

            if (this.w != b.w) return false;
            if (this.h != b.h) return false;

            return grid.SequenceEqual(b.grid);
        }
    }
}

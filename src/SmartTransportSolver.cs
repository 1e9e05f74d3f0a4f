using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Picks the cheapest mix of vehicles for a shipment by treating each individual vehicle as a
    /// 0-1 knapsack item whose weight is its capacity.
    /// </summary>
    public class SmartTransportSolver : TransportSolver
    {
        // The maximum amount of vehicles from the transport pool we support (larger amounts would take much memory)
        private const int MAX_VEHICLES = 50;
        // The total maximum amount of product we support in a request
        private const int MAX_PRODUCT = 100;

        // Used in the cost minimization formula where the "RequestedAmount" acts as the "MaximumWeight" and the cost of the vehicle acts as the "Item Value".
        private struct ProcessedInput
        {
            // the amount by which the costs are multiplied before reaching integer precision
            public const int ACCURACY = 100;

            /// <summary>
            /// Shared by every instance and rewritten by ProcessInput on each solve, so values read
            /// between solves belong to the last call.
            /// </summary>
            public static int maxCost;
            public int originalIndex;
            public int size;
            public float cost;

            /// <summary>
            /// Cost of one trip, floored to an integer: a size of 3 at cost 2.5 gives 7.
            /// </summary>
            public int vehicleCost => Mathf.FloorToInt(size * cost);

            public int value
            {
                get
                {
                    // Cheaper vehicles score higher relative to the dearest one. With maxCost 10,
                    // cost 2 and size 3 this is 10/2*3*100 = 1500. A cost of zero divides to
                    // infinity.
                    return Mathf.FloorToInt((maxCost / cost) * size * ACCURACY);
                }
            }
        }

        /// <summary>
        /// Cargo actually covered, which can fall short of the requested amount when capacity is
        /// scarce.
        /// </summary>
        int _solutionSize;
        float _solutionCost;
        int[][] _solutionMatrix;

        private List<TransportSolutionItem> _solution = new List<TransportSolutionItem>();
        private Dictionary<int, int> _solutionMapping = new Dictionary<int, int>();
        private List<ProcessedInput> _processedInput = new List<ProcessedInput>();

        public SmartTransportSolver()
        {
            // Preallocated once at the largest supported size, so solves never allocate the table;
            // rows past the input count and columns past the request stay stale but are never
            // read.
            _solutionMatrix = new int[MAX_VEHICLES + 1][];
            for (int i = 0; i < MAX_VEHICLES + 1; i++)
            {
                _solutionMatrix[i] = new int[MAX_PRODUCT + 1];
            }
        }

        public override ReadOnlyList<TransportSolutionItem> solution => new ReadOnlyList<TransportSolutionItem>(_solution);

        public override int solutionSize => _solutionSize;

        public override float solutionCost => _solutionCost;

        public override void SolveTransport(int requiredAmount, List<TransportSoverInput> input)
        {
            _solution.Clear();
            _solutionCost = 0;
            _solutionSize = 0;
            if (input.Count == 0)
            {
                return;
            }

            // Requests above MAX_PRODUCT are capped, so the solution may cover only part of a
            // larger shipment.
            requiredAmount = Mathf.Min(requiredAmount, MAX_PRODUCT);

            ProcessInput(input, _processedInput);
            SolveKnapsack(requiredAmount, _processedInput, ref _solutionMatrix);
            // Fills _solutionMapping with vehicle counts per original input index, which is turned
            // into the result list below.
            UnwrapSolution(requiredAmount, _solutionMatrix, _processedInput, _solutionMapping, out _solutionCost, out _solutionSize);

            foreach (var item in _solutionMapping)
            {
                _solution.Add(new TransportSolutionItem { amount = item.Value, index = item.Key });
            }
        }

        private void ProcessInput(List<TransportSoverInput> input, List<ProcessedInput> processedInput)
        {
            // We can only support up to {MAX_VEHICLES} different vehicle types.
            // Convert the 2D vehicle input array into a 1D (flat) array that the algorithm can process.
            processedInput.Clear();
            // Reset before the scan so a previous solve's maximum cannot leak in.
            ProcessedInput.maxCost = 0;

            for (int inputIndex = 0; inputIndex < input.Count; inputIndex++)
            {
                // The maximum is floored, so costs below 1 everywhere give maxCost 0 and every
                // item value 0, leaving nothing chosen.
                ProcessedInput.maxCost = Mathf.Max(ProcessedInput.maxCost, Mathf.FloorToInt(input[inputIndex].cost));

                // Each available vehicle becomes its own item, so three of a type can be picked 0
                // to 3 times.
                for (int numOfSameVehicleType = 0; numOfSameVehicleType < input[inputIndex].available; numOfSameVehicleType++)
                {
                    processedInput.Add(new ProcessedInput { originalIndex = inputIndex, cost = input[inputIndex].cost, size = input[inputIndex].vehicleSize });
                    // Stops expanding once the table's row limit is reached; vehicles from later
                    // input entries are then never considered.
                    if (processedInput.Count == MAX_VEHICLES)
                    {
                        return;
                    }
                }
            }
        }

        private void SolveKnapsack(int knapsackSize, List<ProcessedInput> input, ref int[][] matrix)
        {
            // 0-1 Knapsack DP algorithm, where the value of an item is higher the cheaper its vehicle is.
            for (int i = 0; i <= input.Count; i++)
            {
                for (int j = 0; j <= knapsackSize; j++)
                {
                    // Row 0 and column 0 are the empty base cases every other cell builds on.
                    if (i == 0 || j == 0) // No room for anything or we have nothing left to pick from
                    {
                        matrix[i][j] = 0;
                    }
                    else
                    {
                        // A vehicle larger than the remaining capacity cannot be taken, so
                        // oversized vehicles are never chosen even if nothing smaller exists.
                        if (input[i - 1].size > j)
                        {
                            matrix[i][j] = matrix[i - 1][j];
                        }
                        else
                        {
                            // Either skip this vehicle or take it and add its value to the best
                            // fill of the remaining capacity.
                            matrix[i][j] = Mathf.Max(matrix[i - 1][j], matrix[i - 1][j - input[i - 1].size] + input[i - 1].value);
                        }
                    }
                }
            }
        }

        private void UnwrapSolution(int requiredAmount, int[][] matrix, List<ProcessedInput> input, Dictionary<int, int> mapping, out float solutionCost, out int solutionAmount)
        {
            mapping.Clear();

            solutionCost = 0;
            solutionAmount = 0;

            // Unwrap the matrix to find which items were chosen.
            int totalValue = matrix[input.Count][requiredAmount];
            int knapsackWeight = requiredAmount;
            int i = input.Count;

            // Walks rows backward; an unchanged value from the row above means that item was
            // skipped.
            for (; i >= 0 && totalValue > 0; i--)
            {
                // This item wasn't chosen, continue
                if (i > 0 && (totalValue == matrix[i - 1][knapsackWeight]))
                {
                    continue;
                }

                // This item was chosen
                var inputItem = input[i - 1];
                // Subtracting the taken item's value and weight locates the cell the remaining
                // choice came from.
                totalValue -= input[i - 1].value;
                solutionCost += inputItem.vehicleCost;
                knapsackWeight -= inputItem.size;
                // GetSafe supplies the starting count for a type seen for the first time.
                mapping[inputItem.originalIndex] = mapping.GetSafe(inputItem.originalIndex) + 1;

                if (i == 0 && totalValue > 0)
                {
                    Debug.LogError("Error unwrapping knapsack solution");
                }
            }

            // Capacity left unused is subtracted, so a request of 10 filled with 8 units reports
            // 8.
            solutionAmount = requiredAmount - knapsackWeight;
        }
    }
}

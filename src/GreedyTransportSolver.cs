/*
 * Fills a requested amount with whole vehicle loads, cheapest input first. Each input offers up to
 * `available` vehicles of `vehicleSize` units at a per-unit `cost`. The solver takes as many whole
 * vehicles as still fit, records the count against the input's index, and stops once nothing
 * remains.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class GreedyTransportSolver : TransportSolver
    {
        private List<TransportSolutionItem> _solution = new List<TransportSolutionItem>();


        private bool _inputIsSorted;

        private int _solutionSize;
        private float _solutionCost;


        public GreedyTransportSolver(bool inputIsSorted)
        {
            _inputIsSorted = inputIsSorted;
        }

        public override ReadOnlyList<TransportSolutionItem> solution => new ReadOnlyList<TransportSolutionItem>(_solution);

        public override int solutionSize => _solutionSize;

        public override float solutionCost => _solutionCost;

        public override void SolveTransport(int amount, List<TransportSoverInput> data)
        {
            _solutionSize = 0;
            _solutionCost = 0f;
            // Sorting happens in place, so solution indexes point into the caller's list in its
            // sorted order.
            if (!_inputIsSorted)
            {
                data.Sort((TransportSoverInput sd1, TransportSoverInput sd2) => sd1.cost.CompareTo(sd2.cost));
            }
            int localAmount = amount;
            _solution.Clear();
            for (int i = 0; i < data.Count; i++)
            {
                // Integer division keeps only whole vehicles. Example: for amount 25, a first
                // input of size 10 with 1 available takes 1, leaving 15; then an input of size 5
                // with 4 available takes min(4, 3) = 3, leaving 0.
                var multiCount = UnityEngine.Mathf.Min(data[i].available, localAmount / data[i].vehicleSize);
                if(multiCount > 0)
                {
                    localAmount -= multiCount * data[i].vehicleSize;
                    _solution.Add(new TransportSolutionItem()
                    {
                        index = i,
                        amount = multiCount
                    });
                    // Cost is per unit, so a load adds cost × size × count; in the example that is
                    // 2×10×1 + 3×5×3 = 65.
                    _solutionCost += data[i].cost * data[i].vehicleSize * multiCount;
                }
                if (localAmount <= 0)
                {
                    break;
                }
            }
            // This is the amount actually covered, which is less than requested when whole
            // vehicles can't match the remainder.
            _solutionSize = amount - localAmount;
        }
    }
}

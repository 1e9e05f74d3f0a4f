/*
 * Generates a fixed number of evenly spaced grid lines across the range they are spaced along,
 * with the first and last lines on the range's ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  [CreateAssetMenu(menuName = "Rise of Industry/Graph/FixedLinesGenerator")]
  public class UIGraphFixedGridLinesGenerator : UIGraphLinesGenerator
  {
    public int maxGridLines;

    public override IEnumerable<GridLineInfo> GetGridLines(RangedFloat vRange, RangedFloat hRange, UIGraph.GridLinesType direction)
    {
      var line = Vector2.zero;

      var range = direction == UIGraph.GridLinesType.Vertical ? hRange : vRange;
      // Example: range 0..100 with maxGridLines 5 gives a step of 25 and lines at 0, 25, 50, 75
      // and 100.
      var step = (range.maxValue - range.minValue) / (maxGridLines - 1);
      for (int i = 0; i < maxGridLines; ++i)
      {
        var point = range.minValue + i * step;
        line.x = direction == UIGraph.GridLinesType.Vertical ? point : hRange.minValue;
        line.y = direction == UIGraph.GridLinesType.Horizontal ? point : vRange.minValue;
        yield return new GridLineInfo
        {
          position = line,
          value = point,
          index = i
        };
      }
    }
  }
}

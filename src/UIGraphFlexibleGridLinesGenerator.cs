/*
 * Generates grid lines every stepSize along the range they are spaced over, starting at its
 * minimum. It adds a closing line at the maximum when the steps do not land on it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  [CreateAssetMenu(menuName = "Rise of Industry/Graph/FlexibleLinesGenerator")]
  public class UIGraphFlexibleGridLinesGenerator : UIGraphLinesGenerator
  {
    public float stepSize;

    public override IEnumerable<GridLineInfo> GetGridLines(RangedFloat vRange, RangedFloat hRange, UIGraph.GridLinesType direction)
    {
      var line = Vector2.zero;

      var range = direction == UIGraph.GridLinesType.Vertical ? hRange : vRange;

      // Example: range 0..100 with stepSize 30 gives 3, so lines at 0, 30, 60 and 90, then a
      // closing line at 100 with index 4. Range 0..90 ends at 90 with no extra line.
      var maxGridLines = Mathf.FloorToInt((range.maxValue - range.minValue) / stepSize);
      for (int i = 0; i <= maxGridLines; ++i)
      {
        var point = range.minValue + i * stepSize;
        line.x = direction == UIGraph.GridLinesType.Vertical ? point : hRange.minValue;
        line.y = direction == UIGraph.GridLinesType.Horizontal ? point : vRange.minValue;
        yield return new GridLineInfo
        {
          position = line,
          value = point,
          index = i
        };
      }

      if (!Mathf.Approximately(range.minValue + maxGridLines * stepSize, range.maxValue))
      {
        line.x = direction == UIGraph.GridLinesType.Vertical ? range.maxValue : hRange.minValue;
        line.y = direction == UIGraph.GridLinesType.Horizontal ? range.maxValue : vRange.minValue;
        yield return new GridLineInfo
        {
          position = line,
          value = range.maxValue,
          index = maxGridLines + 1
        };
      }
    }
  }
}

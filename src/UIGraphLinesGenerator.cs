/*
 * Base asset for grid line producers: for each line it yields a start point in data coordinates,
 * the line's label value and its index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  public abstract class UIGraphLinesGenerator : ScriptableObject
  {
    public struct GridLineInfo
    {
      public Vector2 position;
      public float value;
      public int index;
    }

    public abstract IEnumerable<GridLineInfo> GetGridLines(RangedFloat vRange, RangedFloat hRange, UIGraph.GridLinesType direction);
  }
}

/*
 * Renders one graph series through a UILineRenderer on the same object, converting data points
 * into the owning graph's local space, and tests a position against its segments for hovering.
 * Initialize must run before DrawData, since DrawData calls back into the graph to transform
 * points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  public class UIGraphLine : MonoBehaviour
  {
    private RectTransform _rectTransform;
    private UILineRenderer _line;
    private UIGraph _graph;

    public float opacity = 0.7f;

    public Color color => _line.color;

    public Vector2[] positions
    {
      get => _line.positions;
      set => _line.positions = value;
    }

    private void Awake()
    {
      _rectTransform = GetComponent<RectTransform>();
      _line = GetComponent<UILineRenderer>();
    }

    public void Initialize(UIGraph graph, RectTransform parent, Color color, float thickness)
    {
      _rectTransform.SetParent(parent, false);

      _line.color = new Color(color.r, color.g, color.b, opacity);
      _line.thickness = thickness;

      _graph = graph;
    }

    public void DrawData(List<Vector2> points, Color color, bool padData = true)
    {
      // With padData, one extra point at each end extends the series flat to the edges of the
      // horizontal range, so points must hold at least one entry. For example, 3 points become 5
      // positions.
      _line.positions = new Vector2[points.Count + (padData ? 2 : 0)];
      for (int i = 0; i < points.Count; ++i)
      {
        var point = points[i];
        _line.positions[i + (padData ? 1 : 0)] = _graph.TransformPoint(point);
      }

      if (padData)
      {
        _line.positions[0] = _graph.TransformPoint(new Vector2(_graph.horizontalRange.minValue, points[0].y));
        _line.positions[_line.positions.Length - 1] = _graph.TransformPoint(new Vector2(_graph.horizontalRange.maxValue, points[points.Count - 1].y));
      }
    }

    public bool HoverLine(Vector2 position, float hoverTolerance, out Vector2 closestPoint)
    {
      for (int i = 0; i < _line.positions.Length - 1; ++i)
      {
        var start = _line.positions[i];
        var stop = _line.positions[i + 1];
        var diff = stop - start;
        if (diff.magnitude > 0)
        {
          var positionDir = position - start;
          // crossLength is the distance from position to the segment's infinite line, and t is
          // where position projects along the segment, 0 at start and 1 at stop.
          var crossLength = Vector3.Cross(diff.normalized, positionDir.normalized).magnitude * positionDir.magnitude;
          var t = Vector2.Dot(positionDir, diff) / diff.sqrMagnitude;
          if (crossLength < hoverTolerance && t <= 1 && t > 0)
          {
            // A hit returns the nearer segment end, not the projected point.
            closestPoint = Vector2.Distance(position, start) < Vector2.Distance(position, stop) ? start : stop;
            return true;
          }
        }
      }

      closestPoint = Vector2.zero;
      return false;
    }
  }
}

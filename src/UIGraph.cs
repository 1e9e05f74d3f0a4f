/*
 * Plots data series and a grid inside a RectTransform by mapping data coordinates, bounded by
 * horizontalRange and verticalRange, to local pixels. Awake caches the RectTransform, adds a
 * segment-mode line renderer for the grid, creates the highlight line and draws the grid. DrawData
 * and ClearData then add and remove series keyed by generated GUID strings. Grid lines come from
 * two generator assets and are labelled by two labeler assets. The hover methods copy a series'
 * positions onto the single highlight line, which ClearAllData and a missed hover search reset.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
  public class UIGraph : MonoBehaviour
  {
    public enum GridLinesType
    {
      Horizontal,
      Vertical
    }

    public enum DataDisplayType
    {
      Lines,
      Bars
    }

    #region Range

    public RangedFloat verticalRange;

    public RangedFloat horizontalRange;

    public UIGraphLinesGenerator _verticalLinesGenerator;

    public UIGraphLinesGenerator _horizontalLinesGenerator;

    public Color gridColor;

    public float gridLineThickness;

    public float dataLineThickness;

    public UIGraphLabeler horizontalLabels;

    public UIGraphLabeler verticalLabels;

    #endregion

    private UILineRenderer _gridLines;

    private RectTransform _rectTransform;

    public UIGraphLine linePrefab;

    #region Hovering

    private Dictionary<string, UIGraphLine> _lineDrawers = new Dictionary<string, UIGraphLine>();

    private UIGraphLine _hoverLine;

    private string _hoverLineId = string.Empty;

    public float hoverTolerance = 10f;

    #endregion

    public bool drawGridLines = true;

    private void Awake()
    {
      _rectTransform = GetComponent<RectTransform>();

      // Segment mode draws each consecutive pair of points as its own line, matching the start/end
      // pairs that RegenerateGridLines appends.
      _gridLines = gameObject.AddComponent<UILineRenderer>();
      _gridLines.color = gridColor;
      _gridLines.thickness = gridLineThickness;
      _gridLines.mode = UILineRenderer.Mode.SEGMENTS;

      // The highlight line is drawn 2 units thicker than data lines. Initialize replaces the 0.5
      // alpha with the prefab's opacity.
      _hoverLine = CreateLine(new Color(1, 1, 1, 0.5f), dataLineThickness + 2f);

      DrawGraph();
    }

    public void InitializeGraph()
    {
      ClearAllData();
      DrawGraph();
    }

    private void DrawGraph()
    {
      var allPoints = ListPool<Vector2>.Get();
      // Vertical grid lines are spaced along x, so they get the horizontal-axis labels, and the
      // horizontal lines get the vertical-axis ones.
      RegenerateGridLines(_verticalLinesGenerator, GridLinesType.Vertical, horizontalLabels, allPoints);
      RegenerateGridLines(_horizontalLinesGenerator, GridLinesType.Horizontal, verticalLabels, allPoints);

      if (drawGridLines)
      {
        // ToArray gives the renderer its own array, so the pooled list can go back to the pool.
        _gridLines.positions = allPoints.ToArray();
      }

      ListPool<Vector2>.Return(allPoints);
    }

    private void RegenerateGridLines(UIGraphLinesGenerator gen, GridLinesType dir, UIGraphLabeler labels, List<Vector2> lines)
    {
      if (labels != null)
      {
        labels.Clear();
      }

      foreach (var info in gen.GetGridLines(verticalRange, horizontalRange, dir))
      {
        var start = TransformPoint(info.position);
        // Each grid line runs from its generated start point to the top edge (vertical lines) or
        // the right edge (horizontal lines) of the data range.
        var end = TransformPoint(dir == GridLinesType.Vertical ? new Vector2(info.position.x, verticalRange.maxValue) : new Vector2(horizontalRange.maxValue, info.position.y));

        if (labels != null)
        {
          labels.CreateLabel(info.index, info.value, start, end, _rectTransform);
        }

        if (drawGridLines)
        {
          lines.Add(start);
          lines.Add(end);
        }
      }
    }

    public string DrawData(List<Vector2> points, Color color, bool padData = true, bool hovered = false)
    {
      var lineDrawer = CreateLine(color, dataLineThickness);
      lineDrawer.DrawData(points, color, padData);

      // A fresh GUID string keys the series, so callers can remove it later with ClearData.
      var id = System.Guid.NewGuid().ToString();
      _lineDrawers.Add(id, lineDrawer);

      if (hovered)
      {
        _hoverLineId = id;
        _hoverLine.positions = lineDrawer.positions;
      }

      return id;
    }

    public void ClearAllData()
    {
      foreach (var kv in _lineDrawers)
      {
        if (kv.Value && kv.Value.gameObject)
        {
          Destroy(kv.Value.gameObject);
        }
      }

      _hoverLineId = string.Empty;
      _hoverLine.positions = null;
      _lineDrawers.Clear();
    }

    /// <param name="lineId">The line id returned at the time of creation.</param>
    public void ClearData(string lineId)
    {
      if (_lineDrawers.ContainsKey(lineId))
      {
        Destroy(_lineDrawers[lineId].gameObject);
        _lineDrawers.Remove(lineId);
      }
    }

    private UIGraphLine CreateLine(Color color, float thickness)
    {
      var line = Instantiate(linePrefab).GetComponent<UIGraphLine>();
      line.Initialize(this, _rectTransform, color, thickness);

      return line;
    }

    #region Public hover methods

    public Vector2 TransformPoint(Vector2 dataPoint)
    {
      // InverseLerp clamps to 0..1, so points outside the ranges sit on the edges. For example,
      // with range 0..100 and width 400, x=25 maps to 100.
      float horizontalValue = Mathf.InverseLerp(horizontalRange.minValue, horizontalRange.maxValue, dataPoint.x) * _rectTransform.rect.width;
      float verticalValue = Mathf.InverseLerp(verticalRange.minValue, verticalRange.maxValue, dataPoint.y) * _rectTransform.rect.height;

      return new Vector2(horizontalValue, verticalValue);
    }

    /// <summary>
    /// Reverses TransformPoint. Lerp likewise clamps the results to the ranges.
    /// </summary>
    public Vector2 InverseTransformPoint(Vector2 linePoint)
    {
      return new Vector2(Mathf.Lerp(horizontalRange.minValue, horizontalRange.maxValue, linePoint.x / _rectTransform.rect.width),
        Mathf.Lerp(verticalRange.minValue, verticalRange.maxValue, linePoint.y / _rectTransform.rect.height));
    }

    public void HoverLine(string id)
    {
      if (string.IsNullOrEmpty(id)) return;

      _hoverLineId = id;
      if (_lineDrawers.TryGetValue(id, out var line))
      {
        _hoverLine.positions = line.positions;
      }
      else
      {
        _hoverLine.positions = null;
      }
    }

    public string HoverLine(Vector2 position, out Vector2 closestPoint, out Color color)
    {
      closestPoint = Vector2.zero;
      var hit = false;
      foreach (var kpv in _lineDrawers)
      {
        // Returns the first series, in dictionary enumeration order, that lies within
        // hoverTolerance of position, which is in the same local space as the line positions.
        // closestPoint comes back in data coordinates.
        if (kpv.Value != null && kpv.Value.HoverLine(position, hoverTolerance, out closestPoint))
        {
          hit = true;
          closestPoint = InverseTransformPoint(closestPoint);
          color = kpv.Value.color;
          if (_hoverLineId != kpv.Key)
          {
            // Placing the highlight just before the hovered series in sibling order draws it
            // behind that series.
            _hoverLine.transform.SetSiblingIndex(Mathf.Max(kpv.Value.transform.GetSiblingIndex() - 1, 0));
            _hoverLine.positions = kpv.Value.positions;
            _hoverLineId = kpv.Key;
          }

          return kpv.Key;
        }
      }

      if (!hit)
      {
        _hoverLine.positions = null;
        _hoverLineId = string.Empty;
      }

      color = Color.white;
      return string.Empty;
    }

    #endregion
  }
}

/*
 * Test harness for UIGraph. It initializes the graph on Start, and on each Space press it clears
 * its index list and builds one random point series per color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  public class UIGraphTester : MonoBehaviour
  {
    private UIGraph graph;

    public Color[] colors;

    private List<int> dataIndexes = new List<int>();

    public float segmentSize;

    void Start()
    {
      graph = GetComponent<UIGraph>();
      graph.InitializeGraph();
    }

    void Update()
    {
      if (Input.GetKeyDown(KeyCode.Space))
      {
        dataIndexes.Clear();
        DrawData();
      }
    }

    private void DrawData()
    {
      segmentSize = (graph.horizontalRange.maxValue - graph.horizontalRange.minValue) / 10f;

      foreach (var color in colors)
        {
          List<Vector2> points = new List<Vector2>();
          var xValue = graph.horizontalRange.minValue;
          var yValue = Random.Range(graph.verticalRange.minValue, graph.verticalRange.maxValue);
          // randomRange is the distance to the nearer range edge, so each y stays inside
          // verticalRange. x advances by a random amount of up to a tenth of the horizontal range.
          var randomRange = Mathf.Min(graph.verticalRange.maxValue - yValue, yValue - graph.verticalRange.minValue);
          while (xValue < graph.horizontalRange.maxValue)
          {
            points.Add(new Vector2(xValue, yValue + Random.Range(-randomRange, randomRange)));
            xValue += Random.Range(0, segmentSize);
          }
        }
    }
  }
}

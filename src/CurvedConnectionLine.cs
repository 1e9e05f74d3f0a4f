using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Draws an arc between two points with its line renderer; the arc rises by arcHeight per unit
	/// of distance at its middle.
	/// </summary>
	public class CurvedConnectionLine : MonoBehaviour
	{
		public LineRenderer lineRenderer;
		public int segments = 20;
		public float arcHeight = 0.25f;

		public Vector3 topVerticlePos { get; private set; }

		private Vector3[] _positions;

		public void Show(Vector3 from, Vector3 to)
		{
			if (_positions == null || _positions.Length != segments + 1)
				_positions = new Vector3[segments + 1];
			Vector3 control = (from + to) * 0.5f + Vector3.up * (Vector3.Distance(from, to) * arcHeight * 2f);
			topVerticlePos = from;
			for (int i = 0; i <= segments; i++)
			{
				float t = (float)i / segments;
				// Quadratic Bezier through the raised middle control point.
				Vector3 p = (1 - t) * (1 - t) * from + 2 * (1 - t) * t * control + t * t * to;
				_positions[i] = p;
				if (p.y > topVerticlePos.y)
					topVerticlePos = p;
			}
			lineRenderer.positionCount = _positions.Length;
			lineRenderer.SetPositions(_positions);
			lineRenderer.enabled = true;
		}

		public void Hide()
		{
			lineRenderer.enabled = false;
		}
	}
}

/*
 * Draws a polyline as a UI Graphic by emitting one quad per segment, _thickness wide. Setting
 * mode, thickness or positions marks the graphic dirty, so OnPopulateMesh rebuilds the mesh. Each
 * segment's corners are offset half the thickness above and below its endpoints, then rotated
 * about those endpoints to follow the segment's direction. U runs from 0 to 1 along the whole
 * line; V is 0 on the bottom edge and 1 on the top. In LINE mode consecutive points are joined,
 * and an extra quad fills each joint; in SEGMENTS mode the positions are read as separate pairs.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UILineRenderer : Graphic
{
	public enum Mode
	{
		LINE,
		SEGMENTS
	}

	[UnityEngine.SerializeField]
	private Mode _mode;

    [UnityEngine.SerializeField]
    private Vector2[] _positions;

    [UnityEngine.SerializeField]
    private float _thickness = 1f;

	public Mode mode
    {
		get{
			return _mode;
		}
		set{
			_mode = value;
			this.SetAllDirty ();
		}
    }
    public float thickness
    {
        get
        {
            return _thickness;
        }
        set
        {
            _thickness = value;
            this.SetAllDirty();
        }
    }
    public Vector2[] positions
    {
        get
        {
            return _positions;
        }
        set
        {
            _positions = value;
            this.SetAllDirty();
        }
    }

    override
    protected void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        
        // Exit early if not enough positions
        if (_positions == null || _positions.Length < 2)
        {
            return;
        }

        var previousStart = Vector2.zero;
        var previousEnd = Vector2.zero;
        var uvStartBottom = Vector2.zero;
        var uvStartTop = Vector2.up;
        var uvEndBottom = Vector2.zero;
        var uvEndTop = Vector2.up;

        // Counts segments, not vertices, and is a float so the U division is not truncated; 5
        // points give 4, so segment i spans U from (i-1)/4 to i/4.
        var totalVertCount = Mathf.Max(0f, _positions.Length - 1);

        var i = 1;
        while (i < _positions.Length)
        {
            var start = _positions[i];
            // start is the later point and end the earlier one, so the angle points along the
            // direction of travel.
            var end = _positions[i - 1];

            // FInd the angle between the line segments.
            var degrees = Mathf.Atan2(start.y - end.y, start.x - end.x) * Mathf.Rad2Deg;

            // Calculate default UV values
            var defaultUv1 = new Vector2(0f, _thickness * 0.5f);
            // Before rotation, the corners sit straight below and above each endpoint; thickness 4
            // with end at (0,0) gives (0,-2) and (0,2).
            var defaultUv2 = end - defaultUv1;
            var defaultUv3 = end + defaultUv1;
            var defaultUv4 = start + defaultUv1;
            var defaultUv5 = start - defaultUv1;

            // Rotating by the segment angle turns the vertical offset perpendicular to the
            // segment; for a segment heading straight up (90°), (0,-2) about (0,0) becomes (2,0).
            defaultUv2 = RotatePointAroundPivot(defaultUv2, end, degrees);
            defaultUv3 = RotatePointAroundPivot(defaultUv3, end, degrees);
            defaultUv4 = RotatePointAroundPivot(defaultUv4, start, degrees);
            defaultUv5 = RotatePointAroundPivot(defaultUv5, start, degrees);

            // Calculate vert / UV values
            var startU = (i - 1) / totalVertCount;
            var endU = i / totalVertCount;
            uvStartBottom.x = startU;
            uvStartTop.x = startU;
            uvEndBottom.x = endU;
            uvEndTop.x = endU;

            switch (_mode)
            {
                case Mode.LINE:
                    if (i > 1)
                    {
                        // The joint quad spans from the previous segment's far-end corners to this
                        // segment's near-end corners, covering the wedge at a bend; it uses this
                        // segment's start U throughout.
                        AddQuad(vh, previousEnd, previousStart, defaultUv3, defaultUv2, uvStartBottom, uvStartTop, uvStartBottom, uvStartTop);
                    }

                    AddQuad(vh, defaultUv2, defaultUv3, defaultUv4, defaultUv5, uvStartBottom, uvStartTop, uvEndTop, uvEndBottom);
                    break;
                case Mode.SEGMENTS:
                    AddQuad(vh, defaultUv2, defaultUv3, defaultUv4, defaultUv5, uvStartBottom, uvStartTop, uvEndTop, uvEndBottom);
                    break;
            }

            // Only LINE mode keeps the far-end corners for the next joint.
            if (_mode != Mode.SEGMENTS)
            {
                previousStart = defaultUv4;
                previousEnd = defaultUv5;
                i+=1;
            } else
            {
                // Advancing by two makes the pairs (0,1), (2,3) and so on; with 5 points, point 4
                // is never drawn.
                i += 2;
            }
        }
    }

    /// <summary>
    /// Vector2 arguments widen to Vector3 with z 0; the rotation is about z only, so the result
    /// stays in the plane.
    /// </summary>
    private Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, float angle)
    {
        var dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(new Vector3(0, 0, angle)) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }

    /// <summary>
    /// Adds four vertices in the graphic's color and two triangles, 0-1-2 and 2-3-0, that share the
    /// 0-2 diagonal.
    /// </summary>
    private void AddQuad(VertexHelper vh, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4)
    {
        var startIndex = vh.currentVertCount;

        vh.AddVert(v1, color, uv1);
        vh.AddVert(v2, color, uv2);
        vh.AddVert(v3, color, uv3);
        vh.AddVert(v4, color, uv4);

        vh.AddTriangle(startIndex + 0, startIndex + 1, startIndex + 2);
        vh.AddTriangle(startIndex + 2, startIndex + 3, startIndex + 0);
    }
}

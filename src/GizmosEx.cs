/*
 * Adds drawing helpers for gizmos and debug lines. Arrow draws a shaft plus two head strokes from
 * the tip. The colour overload sets Gizmos.color and then restores it around the plain call.
 * DrawLine imitates a thick line by drawing parallel lines offset across the view of the current
 * camera.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public static class GizmosEx
	{

		public static void Arrow(Vector3 position, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Gizmos.DrawRay(position, direction);

            Quaternion lookrot = Quaternion.LookRotation(direction);
            // Rotating forward by 180 ± angle about the local y axis gives two vectors that point
            // back along the shaft, splayed `arrowHeadAngle` degrees to either side. Drawn from
            // the tip, they form the head.
            Vector3 right = lookrot * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * Vector3.forward;
            Vector3 left = lookrot * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * Vector3.forward;
            Gizmos.DrawRay(position + direction, right * arrowHeadLength);
            Gizmos.DrawRay(position + direction, left * arrowHeadLength);
		}

        public static void Arrow(Vector3 position, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
        {
            // The previous gizmo colour is saved and restored, so callers' colour state is not
            // changed.
            Color oldcolor = Gizmos.color;
            Gizmos.color = color;
            Arrow(position, direction, arrowHeadLength, arrowHeadAngle);
            Gizmos.color = oldcolor;
        }

        public static void DebugArrow(Vector3 position, Vector3 direction, Color color, float duration, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
        {
            // Only the two head strokes get `color` and `duration`; this shaft uses
            // Debug.DrawRay's defaults.
            Debug.DrawRay(position, direction);
            Quaternion lookrot = Quaternion.LookRotation(direction);
            Vector3 right = lookrot * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * Vector3.forward;
            Vector3 left = lookrot * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * Vector3.forward;
            Debug.DrawRay(position + direction, right * arrowHeadLength, color, duration);
            Debug.DrawRay(position + direction, left * arrowHeadLength, color, duration);
        }
        public static void DrawLine(Vector3 fromPoint, Vector3 toPoint, float width)
        {
            // The width is rounded up to a number of lines. Width 0.5 gives 1 line and width 2.2
            // gives 3.
            int count = Mathf.CeilToInt(width); // how many lines are needed.
            if (count == 1)
                Gizmos.DrawLine(fromPoint, toPoint);
            else
            {
                Camera c = Camera.current;
                // Without a current camera, no direction across the view can be found, so nothing
                // is drawn.
                if (!c)
                {
                    return;
                }
                Vector3 v1 = (toPoint - fromPoint).normalized; // line direction
                Vector3 v2 = (c.transform.position - fromPoint).normalized; // direction to camera
                // The cross product is perpendicular to both the line and the view direction, so
                // the offset lines spread sideways as seen from the camera.
                Vector3 n = Vector3.Cross(v1, v2); // normal vector
                for (int i = 0; i < count; i++)
                {
                    // Example with width 3, so count 3: i / 2 - 0.5 gives -0.5, 0 and 0.5, and the
                    // offsets are n * -1.5, 0 and n * 1.5, centred on the original line.
                    Vector3 o = n * width * ((float)i / (count - 1) - 0.5f);
                    Gizmos.DrawLine(fromPoint + o, toPoint + o);
                }
            }
        }
    }
}

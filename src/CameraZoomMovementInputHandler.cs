/*
 * While zooming in, shifts the camera toward the point under the pointer by intersecting rays
 * through the screen center and the pointer with the ground plane y=0. For example, points 100
 * units apart, a zoom drop of 0.01 and speed 50 give a 50-unit move. Zooming out, or a ray that
 * misses the plane, gives no movement.
 */
using UnityEngine;

namespace ProjectAutomata {

public class CameraZoomMovementInputHandler : CameraMovementInputHandler {

	#region Fields

	public float speed;

	private readonly Plane groundPlane = new Plane(Vector3.up, 0);

	private float _lastZoom = 0.5f;

	#endregion

	#region Methods

	public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta) {
		float zoomDelta = _lastZoom - zoom;
		_lastZoom = zoom;

		if (zoomDelta > Mathf.Epsilon) {
			Vector2 center = new Vector2(Screen.width, Screen.height) * 0.5f;
			if (GetTargetPosition(targetCamera, center, out Vector3 vecCenter) && GetTargetPosition(targetCamera, InputManager.pointerPosition, out Vector3 vecMouse)) {
				delta = (vecMouse - vecCenter) * zoomDelta * speed;
				return true;
			}
		}
		delta = Vector3.zero;
		return false;
	}

	private bool GetTargetPosition(Camera targetCamera, Vector2 screenPosition, out Vector3 pos) {
		pos = Vector3.zero;
		var ray = targetCamera.ScreenPointToRay(screenPosition);
		float distance;
		if (!groundPlane.Raycast(ray, out distance)) {
			return false;
		}
		pos = ray.GetPoint(distance);
		return true;
	}

	#endregion
}
}

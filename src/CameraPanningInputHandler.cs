/*
 * Pans the camera by dragging. Pressing the button and moving the pointer sets an anchor; after
 * that, the pointer's offset from the anchor sets a velocity, so holding the pointer still away
 * from the anchor keeps the camera moving.
 */
using UnityEngine;

namespace ProjectAutomata
{
public class CameraPanningInputHandler : SpeedBasedCameraMovementInputHandler
{
	#region Fields

	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton button;
	[SerializeField] private AnimationCurve speedCurve = AnimationCurve.Linear(0, 0, 1, 1);

	private Vector3? draggingStartPosition;

	#endregion

	#region Methods

	public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
	{
		bool pointerMoved = InputManager.pointerMoved;
		delta = Vector3.zero;

		if (TutorialManager.instance.IsCameraLocked(CameraLockOptions.MoveWithMouse)) {
			return false;
		}

		if (!InputManager.GetButton(button)) {
			draggingStartPosition = null;
			return false;
		}

		if (draggingStartPosition == null && Utils.IsPointerOverUI()) {
			return false;
		}

		// The first frame of a drag returns true with a zero delta, which still counts as manual
		// movement to the controller.
		if (draggingStartPosition == null) {
			if (pointerMoved) {
				draggingStartPosition = InputManager.pointerPosition;
				return true;
			}
			return false;
		}

		Vector3 frontBack = InputManager.pointerPosition - draggingStartPosition.Value;

		// The offset is measured against half the smaller screen side and capped at 1. On a
		// 1920×1080 screen, 270 pixels right of the anchor gives 0.5, which the linear default
		// curve keeps at 0.5 before it is scaled by the zoom-based speed.
		float maxDistance = 0.5f * Mathf.Min(Screen.width, Screen.height);
		frontBack = frontBack.normalized * Mathf.Clamp01(frontBack.magnitude / maxDistance);

		frontBack.x = Mathf.Sign(frontBack.x) * speedCurve.Evaluate(Mathf.Abs(frontBack.x));
		frontBack.y = Mathf.Sign(frontBack.y) * speedCurve.Evaluate(Mathf.Abs(frontBack.y));

		frontBack *= GetSpeed(zoom, speedMultiplier);

		delta = frontBack.x * GetSideDirection(targetCamera) + frontBack.y * GetForwardDirection(targetCamera);
		delta = delta * Time.unscaledDeltaTime;

		if (GameOptions.mousePanningInvert == OnOffSetting.ON) {
			delta *= -1;
		}

		return true;
	}

	#endregion
}
}

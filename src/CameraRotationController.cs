/*
 * Turns the camera in quarter turns around the vertical axis on button presses. Each update then
 * eases the yaw toward the target with SmoothDampAngle on unscaled time, until a step no longer
 * changes it. The target is the default rotation plus an accumulated yaw, so repeated presses add
 * up and presses during an animation retarget it.
 */
using UnityEngine;

namespace ProjectAutomata {

public class CameraRotationController : CameraController {

	#region Fields

	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton rotateRightButton;
	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton rotateLeftButton;
	[SerializeField] [GameDataObjectProperty(typeof(AudioEvent))]  private AudioEvent rotateAudioEvent;
	[SerializeField] private float animationDuration = 0.1f;

	private Vector3 _defaultCameraRotation = Vector3.zero;
	private bool animatingRotation;
	private float targetYaw;
	private float animationVelocity;

	#endregion

	#region Properties

	public Vector3 TargetRotation {
		get {
			return _defaultCameraRotation + Vector3.up * targetYaw;
		}
	}

	#endregion

	#region Methods

	public override void UpdateCamera(Camera targetCamera) {
		// A tutorial lock also pauses an animation already underway; it resumes once the lock
		// lifts.
		if (TutorialManager.instance.IsCameraLocked(CameraLockOptions.Rotate)) {
			return;
		}

		bool rightRotation = InputManager.GetButtonDown(rotateRightButton);
		bool leftRotation = InputManager.GetButtonDown(rotateLeftButton);

		bool rotate = rightRotation || leftRotation;
		if (rotate && CanRotateCamera()) {
			// Right turns subtract 90 degrees and left turns add 90; the tutorial action reports
			// right as 1 and left as −1.
			targetYaw += rightRotation ? -90 : 90;
			SoundManager.Instance.PlayOneShot(rotateAudioEvent, null, GameOptions.soundEffectsValue, 0);
			animatingRotation = true;

			if (TutorialManager.instance.isTutorialActive) {
				var action = new CameraManipulatedGameAction(CameraManipulationType.Rotate, rightRotation ? 1 : -1);
				EventDispatcher.instance.DispatchEvent(new GameActionPerformedEvent(action, Player.localPlayer));
			}
		}

		if (animatingRotation) {
			AnimateCameraRotation(targetCamera.transform);
		}
	}

	private bool CanRotateCamera() {
		GameObject pointerOverUI;
		// Rotation is allowed when the pointer is off UI, the reported UI object is null, or it
		// sits under an AllowZoomIfPointerOver parent, and only while no text is being entered.
		return (!Utils.IsPointerOverUI(out pointerOverUI) || !pointerOverUI || pointerOverUI.GetComponentInParent<AllowZoomIfPointerOver>()) && !Utils.IsInputtingTextToUI();
	}

	public void SetDefaultCameraRotation(Vector3 euler) {
		_defaultCameraRotation = euler;
	}

	private void AnimateCameraRotation(Transform targetCamera) {
		Vector3 euler = targetCamera.eulerAngles;
		float oldY = euler.y;
		// Only yaw is animated; pitch and roll are kept from the transform as it is.
		euler.y = Mathf.SmoothDampAngle(euler.y, TargetRotation.y, ref animationVelocity, animationDuration, Mathf.Infinity, Time.unscaledDeltaTime);
		if (Mathf.Approximately(euler.y, oldY)) {
			// animation done
			euler.y = TargetRotation.y;
			animatingRotation = false;
		}
		targetCamera.rotation = Quaternion.Euler(euler);
	}

	public void CompleteRotationNow(Camera targetCamera) {
		targetCamera.transform.rotation = Quaternion.Euler(TargetRotation);
		AnimateCameraRotation(targetCamera.transform);
	}

	#endregion

}
}

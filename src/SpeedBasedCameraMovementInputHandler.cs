/*
 * Gives handlers a speed blended from nearSpeed at zoom 0 to farSpeed at zoom 1; with the
 * defaults, zoom 0.5 gives 275, which is then multiplied by the speed multiplier.
 */
using UnityEngine;

namespace ProjectAutomata {

public abstract class SpeedBasedCameraMovementInputHandler : CameraMovementInputHandler {

	#region Fields

	[SerializeField] protected float nearSpeed = 50f;
	[SerializeField] protected float farSpeed = 500f;

	#endregion

	#region Methods

	protected float GetSpeed(float zoom, float speedMultiplier) {
		return Mathf.Lerp(nearSpeed, farSpeed, zoom) * speedMultiplier;
	}

	#endregion

}
}

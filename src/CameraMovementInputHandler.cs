/*
 * Base for a camera movement input source. Subclasses turn input into a world delta along the
 * camera's right vector and, depending on forwardIsUp, its up or forward vector, with an optional
 * cursor and UI lock applied while moving.
 */
using UnityEngine;

namespace ProjectAutomata {

public abstract class CameraMovementInputHandler : MonoBehaviour {

	#region Fields

	[SerializeField] private Texture2D _cursor;

	public bool forwardIsUp;
	public bool lockUiInput;

	#endregion

	#region Properties

	public Texture2D cursor {
		get {
			return _cursor;
		}
	}

	#endregion

	#region Methods

	public abstract bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta);

	protected virtual Vector3 GetForwardDirection(Camera targetCamera) {
		return forwardIsUp ? targetCamera.transform.up : targetCamera.transform.forward;
	}

	protected virtual Vector3 GetSideDirection(Camera targetCamera) {
		return targetCamera.transform.right;
	}

	#endregion

}
}

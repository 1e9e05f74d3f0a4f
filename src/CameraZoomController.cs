/*
 * Keeps the zoom as a normalized value from 0 to 1, which zoom-out input raises, and maps it
 * through zoomCurve onto a value between _minZoom and _maxZoom. Mouse wheel and zoom keys move a
 * target value, and each update eases the current value toward it. Each change is published as the
 * global shader float _CameraZoom. Setting normalizedZoom or zoom jumps there immediately, with no
 * easing.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {

public class CameraZoomController : CameraController {

	#region Fields

	[SerializeField] private BuildMode[] _suppressingBuildModes;
	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton mouseZoomAxis;
	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton zoomInButton;
	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton zoomOutButton;
	[SerializeField] private float keyboardZoomSpeedMultiplier = 0.4f;
	[SerializeField] private float step = 2f;
	[SerializeField] [FormerlySerializedAs("minZoom")] private float _minZoom = 200f;
	[SerializeField] [FormerlySerializedAs("maxZoom")] private float _maxZoom = 2000f;
	[SerializeField] [Range(0, 1)] private float _normalizedZoom = 0.5f;
	[SerializeField] private AnimationCurve zoomCurve = AnimationCurve.Linear(0, 0, 1, 1);
	[SerializeField] private float zoomAnimationLerpFactor = 8f;
	[SerializeField] private double _lerpThreshold = 0.002f;

	private float _targetNormalizedZoom;
	private float _zoom;
	private Vector3 _mousePositionWhenZoomedIn;
	private int cameraZoomShaderPropertyId;

	#endregion

	#region Properties

	public float normalizedZoom {
		get {
			return _normalizedZoom;
		}
		set {
			_normalizedZoom = value;
			_targetNormalizedZoom = _normalizedZoom;
			UpdateZoom();
			UpdateShader();
		}
	}

	public float zoom {
		get {
			return _zoom;
		}
		set {
			// The conversion is linear and ignores zoomCurve, so with a non-linear curve the zoom
			// read back can differ from the value set. With the linear default, 1100 gives 0.5 and
			// reads back as 1100.
			normalizedZoom = Mathf.Clamp01((value - _minZoom) / (_maxZoom - _minZoom));
		}
	}

	public float minZoom {
		get {
			return _minZoom;
		}
	}

	public float maxZoom {
		get {
			return _maxZoom;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Sets the raw zoom as given, without clamping it or applying zoomCurve, and leaves the shader
	/// value unchanged; the next UpdateZoom recomputes _zoom from the normalized value.
	/// </summary>
	public void ForceZoomLevel(float zoom) {
		_zoom = zoom;
		_normalizedZoom = Mathf.Clamp01((zoom - _minZoom) / (_maxZoom - _minZoom));
		_targetNormalizedZoom = _normalizedZoom;
	}

	public override void UpdateCamera(Camera targetCamera) {
		if (TutorialManager.instance.IsCameraLocked(CameraLockOptions.Zoom)) {
			return;
		}

		if (GameOptions.mouseBuildingRotation) {
			// With mouse building rotation on, any enabled build mode in the list skips the whole
			// update, including easing already underway.
			foreach (var mode in _suppressingBuildModes) {
				if (mode.enabled) {
					return;
				}
			}
		}

		GameObject pointerOverUI;
		if (Utils.IsPointerOverUI(out pointerOverUI) && pointerOverUI && !pointerOverUI.GetComponentInParent<AllowZoomIfPointerOver>()) {
			return;
		}
		if (Utils.IsInputtingTextToUI()) {
			return;
		}

		float mouseZoomDelta = InputManager.GetAxisRaw(mouseZoomAxis);
		float keyboardZoomDelta = (InputManager.GetAxisRaw(zoomOutButton) - InputManager.GetAxisRaw(zoomInButton)) * keyboardZoomSpeedMultiplier;
		float finalZoomDelta = mouseZoomDelta + keyboardZoomDelta;
		if (!Mathf.Approximately(finalZoomDelta, 0)) {
			if (finalZoomDelta < 0) {
				if ((InputManager.pointerPosition - _mousePositionWhenZoomedIn).sqrMagnitude > 10) {
					_mousePositionWhenZoomedIn = InputManager.pointerPosition;
				}
			}

			// Example: holding only the zoom-out key gives 0.4; with step 2, zoom speed 1 and 60
			// frames per second, the target rises by about 0.013 per frame.
			float delta = Mathf.Clamp(finalZoomDelta, -1f, 1f) * step * GameOptions.zoomSpeed * Time.unscaledDeltaTime;
			_targetNormalizedZoom = Mathf.Clamp01(_targetNormalizedZoom + delta);
		}

		if (Mathf.Approximately(_normalizedZoom, _targetNormalizedZoom)) {
			_normalizedZoom = _targetNormalizedZoom;
			return;
		}

		// Each frame closes a fraction of 8 × deltaTime of the remaining gap (about 0.13 at 60
		// fps), then snaps once within _lerpThreshold so the easing ends.
		_normalizedZoom = Mathf.Lerp(_normalizedZoom, _targetNormalizedZoom, zoomAnimationLerpFactor * Time.unscaledDeltaTime);
		if (Mathf.Abs(_normalizedZoom - _targetNormalizedZoom) < _lerpThreshold) {
      		_normalizedZoom = _targetNormalizedZoom;
		} 

		UpdateZoom();
		UpdateShader();
	
		// The tutorial event is sent only on frames where the zoom is still changing, since the
		// early return above skips it otherwise.
		if (TutorialManager.instance.isTutorialActive && !Mathf.Approximately(finalZoomDelta, 0)) {
			var action = new CameraManipulatedGameAction(CameraManipulationType.Zoom, Mathf.Sign(finalZoomDelta));
			EventDispatcher.instance.DispatchEvent(new GameActionPerformedEvent(action, Player.localPlayer));
		}
	}

	private void UpdateZoom() {
		float curveZoom = zoomCurve.Evaluate(_normalizedZoom);
		_zoom = Mathf.Lerp(_minZoom, _maxZoom, curveZoom);
	}

	private void UpdateShader() {
		Shader.SetGlobalFloat(cameraZoomShaderPropertyId, normalizedZoom);
	}

	private void Awake() {
		UpdateZoom();
		_targetNormalizedZoom = _normalizedZoom;
		cameraZoomShaderPropertyId = Shader.PropertyToID("_CameraZoom");
		UpdateShader();
	}

	private void OnValidate() {
		if (!Application.isPlaying) {
			// _minZoom and _maxZoom are not even fully initialized yet, skip zoom value recalculation.
			return;
		}

		_targetNormalizedZoom = _normalizedZoom;
		UpdateZoom();
	}

	#endregion

}
}

/*
 * Moves the camera's target point from player input, tile clicks, followed objects and animated
 * look-at requests, and exposes it as targetPosition. Each UpdateCamera call tries three things in
 * order: a jump to the player's HQ, a move to the clicked tile, then the input handlers. Manual
 * movement from the handlers cancels any look-at animation and any following. Animated look-ats
 * run as a coroutine, and its handle in animationCoroutine marks that an animation is in progress
 * and lets a new request or manual input stop it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Serialization;

namespace ProjectAutomata {

public class CameraMovementController : CameraController, ICameraMovement {

	#region Fields

	[SerializeField] private float moveToTileSpeed       = 250f;
	[SerializeField] private float fastSpeedMultiplier   = 2f;
	[SerializeField] private float slowSpeedMultiplier   = 0.5f;
	[SerializeField] private bool moveToTileEnabled;
	[SerializeField] private int moveToTileButtonIndex;
	[SerializeField] private CameraZoomController        zoomController;
	[SerializeField] private CameraMovementInputHandler[] inputHandlers;
	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton fastSpeedButton;
	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton slowSpeedButton;
	[SerializeField] [GameDataObjectProperty(typeof(InputButton))] private InputButton _lookAtHqButton;

	private Vector3       _targetPosition;
	private bool          _cameraMovedPrevFrame;
	private Coroutine     animationCoroutine;

	#endregion

	#region Properties

	public Transform targetObject {
		get;
		set;
	}

	public Vector3 targetPosition {
		get {
			return _targetPosition;
		}
	}

	public bool cameraMoved {
		get;
		private set;
	}

	public GameObject followingObject {
		get {
			return targetObject?.gameObject;
		}
	}

	#endregion

	#region Methods

	public override void UpdateCamera(Camera targetCamera) {
		cameraMoved = false;
		bool uiInputDisabled = false;

		if (Player.localPlayer.hqBuilt && InputManager.GetButtonDown(_lookAtHqButton)) {
			LookAt(Player.localPlayer.hq, LookAtMovementType.IMMEDIATE);
			cameraMoved = true;
			return;
		}

		if (MoveToClickedTile(targetCamera)) {
			cameraMoved = true;
			return;
		}

		bool manualMovement = UpdateTargetPosition(targetCamera, out uiInputDisabled);
		if (manualMovement) {
			CancelMoveAnimation();
			targetObject = null;
		} else if (targetObject) {
			// Following re-targets the followed transform's position every frame, without
			// animation.
			LookAt(targetObject.position, LookAtMovementType.IMMEDIATE);
		}
		// This stays true on every frame while an object is followed or an animation coroutine is
		// running, not only on frames with input.
		cameraMoved = manualMovement || targetObject || animationCoroutine != null;

		UIManager.instance.disableInput = uiInputDisabled;
	}

	public void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f) {
		LookAt(World.Pos(tile), movementType, speed);
	}

	public void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f) {
		if (movementType == LookAtMovementType.IMMEDIATE) {
			_targetPosition = position;
		} else {
			CancelMoveAnimation();
			animationCoroutine = StartCoroutine(LookAtAsync(position, speed));
		}
	}

	public void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f) {
		LookAt(building.transform.position, movementType, speed);
	}

	public void Follow(GameObject target) {
		targetObject = target.transform;
	}

	private bool MoveToClickedTile(Camera targetCamera) {
		if (!moveToTileEnabled || Utils.IsPointerOverUI()) {
			return false;
		}

		// GetMouseButton reports the button as held. While it stays down, every frame starts a new
		// animation toward the tile under the pointer, and each one replaces the last through
		// LookAt.
		bool inputDown = Input.GetMouseButton(moveToTileButtonIndex);
		if (!inputDown || !Tile.IsValid(MousePos.tileIndex) || EditMode.IsAnyEditModeCurrentlyActive()) {
			return false;
		}

		var ray = targetCamera.ScreenPointToRay(InputManager.pointerPosition);
		// A click that hits a collider with a Building component is not treated as a move request.
		if (Physics.Raycast(ray, out RaycastHit hit) && hit.collider.GetComponent<Building>()) {
			return false;
		}

		LookAt(MousePos.tileIndex, LookAtMovementType.ANIMATED);
		return true;
	}

	/// <summary>
	/// Asks the handlers in array order and uses only the first one that reports movement; if none
	/// reports movement, or the array is empty, it returns false. That handler's delta is added to
	/// the target, its cursor and UI lock are applied, and a tutorial event is sent.
	/// </summary>
	private bool UpdateTargetPosition(Camera targetCamera, out bool uiInputDisabled) {
		bool cameraMoved = false;
		uiInputDisabled = false;
		float speedMultiplier = GetMovementSpeedMultiplier();

		foreach (var inputHandler in inputHandlers) {
			cameraMoved = inputHandler.GetMovementDelta(targetCamera, zoomController.normalizedZoom, speedMultiplier, out Vector3 delta);
			if (cameraMoved) {
				_cameraMovedPrevFrame = true;
				uiInputDisabled = inputHandler.lockUiInput;
				_targetPosition += delta;

				if (inputHandler.cursor != null && !EditMode.IsAnyEditModeCurrentlyActive()) {
					UnityCursor.SetCursor(inputHandler.cursor, Vector2.zero, CursorMode.Auto);
				}

				DispatchTutorialEvent(inputHandler, delta);

				break; // only use the highest input handler
			}
		}

		// Restores the default cursor once, on the first frame after movement stops, unless an
		// edit mode is active.
		if (!cameraMoved && _cameraMovedPrevFrame) {
			_cameraMovedPrevFrame = false;
			if (!EditMode.IsAnyEditModeCurrentlyActive()) {
				UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
		}

		// Only x and z are limited to 0..World.Size, and only after manual input, so LookAt
		// targets outside that range are kept as given.
		if (cameraMoved) {
			// Clamp target position if camera moved.
			_targetPosition.x = Mathf.Clamp(_targetPosition.x, 0, World.Size);
			_targetPosition.z = Mathf.Clamp(_targetPosition.z, 0, World.Size);
		}

		return cameraMoved;
	}

	private void DispatchTutorialEvent(CameraMovementInputHandler inputHandler, Vector3 delta) {
		if (!TutorialManager.instance.isTutorialActive) {
			return;
		}

		// keyboardHandler is null for any handler that is not a CameraKeyboardInputHandler. Fast
		// takes precedence over slow, as in GetMovementSpeedMultiplier.
		var keyboardHandler = inputHandler as CameraKeyboardInputHandler;
		bool fastSpeed = InputManager.GetButton(fastSpeedButton);
		bool slowSpeed = InputManager.GetButton(slowSpeedButton);
		var manipulationType = CameraManipulationType.Move;
		if (fastSpeed) {
			manipulationType = CameraManipulationType.FastMove;
		} else if (slowSpeed) {
			manipulationType = CameraManipulationType.SlowMove;
		}
		var action = new CameraManipulatedGameAction(manipulationType, delta, keyboardHandler);

		EventDispatcher.instance.DispatchEvent(new GameActionPerformedEvent(action, Player.localPlayer));
	}

	private float GetMovementSpeedMultiplier() {
		if (InputManager.GetButton(fastSpeedButton)) {
			return fastSpeedMultiplier;
		} else if (InputManager.GetButton(slowSpeedButton)) {
			return slowSpeedMultiplier;
		} else {
			return 1.0f;
		}
	}

	private IEnumerator LookAtAsync(Vector3 position, float speed) {
		// The rate is speed squared times moveToTileSpeed times the modifier. With speed 1 and no
		// modifier held it is 250 units per second, so a 500-unit move takes 2 seconds; speed 2
		// gives 1000 units per second.
		speed *= moveToTileSpeed * speed * GetMovementSpeedMultiplier();

		float animationDuration = (_targetPosition - position).magnitude / speed;
		// A zero distance gives a zero duration, which would divide by zero in the loop; the
		// target is then set after one frame.
		if (!Mathf.Approximately(animationDuration, 0)) {
			Vector3 startingPosition = _targetPosition;
			float t = 0;
			while (t < 1f) {
				// 3t² − 2t³ eases in and out: it is 0 at t=0, 0.5 at t=0.5 and 1 at t=1. t
				// advances with unscaled time, so the move ignores Time.timeScale.
				float smoothstep = 3f * t * t - 2f * t * t * t;
				_targetPosition = Vector3.Lerp(startingPosition, position, smoothstep);
				t += Time.unscaledDeltaTime / animationDuration;
				yield return null;
			}
		} else {
			// Waits a frame, so the routine does not end inside StartCoroutine before LookAt
			// stores the handle that is cleared below.
			yield return null;
		}

		// The loop's last step uses a t below 1, so the exact end point is set here.
		_targetPosition = position;
		animationCoroutine = null;
	}

	/// <summary>
	/// Clearing the handle matters because UpdateCamera treats a non-null handle as ongoing
	/// movement.
	/// </summary>
	private void CancelMoveAnimation() {
		if (animationCoroutine == null) {
			return;
		}
		StopCoroutine(animationCoroutine);
		animationCoroutine = null;
	}

	public void Shake(Vector2 intensity) { }

	public bool ProcessMove()
	{
		return false;
	}

	#endregion

}
}

/*
 * Abstract base for a camera mode component. A concrete mode moves the camera each update, looks
 * at or follows targets, saves and restores its state through SavegameCameraData, and fills in
 * rendering settings. This base holds the mode type and hands out a per-instance copy of its
 * post-processing profile. The activation hooks receive the camera and the previous mode type;
 * they and Shake do nothing unless overridden.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata {

public abstract class CameraMode : MonoBehaviour, ICameraMovement, IRenderingSettingsProvider {

	#region Fields

	[SerializeField] private CameraModeType _type;
	[SerializeField] private PostProcessProfile _postProcessingProfile;

	private PostProcessProfile _runtimePostProcessingProfile;

	#endregion

	#region Properties

	public CameraModeType type {
		get {
			return _type;
		}
	}

	public abstract GameObject followingObject {
		get;
	}

	#endregion

	#region Lifecycle

	public virtual void OnModeActivated(Camera targetCamera, CameraModeType previousMode) {
	}

	public virtual void OnModeDeactivated(Camera targetCamera) {
	}

	#endregion

	#region Methods

	public abstract void UpdateCamera(Camera camera, bool inputEnabled);
	public abstract SavegameCameraData GetSavegameData(Camera targetCamera);
	public abstract void ApplySavegameData(SavegameCameraData savegameCameraData, Camera targetCamera);
	public abstract GameObject GetFollowedGameObject();

	public abstract void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f);
	public abstract void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f);
	public abstract void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f);
	public abstract void Follow(GameObject target);

	public PostProcessProfile GetPostProcessingProfile() {
		// Unity's null check also treats a destroyed clone as missing, so a new copy is made in
		// that case; the clone keeps runtime edits off the serialized profile asset.
		if (!_runtimePostProcessingProfile) {
			_runtimePostProcessingProfile = Instantiate(_postProcessingProfile);
		}
		return _runtimePostProcessingProfile;
	}

	public abstract void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings);

	public virtual void Shake(Vector2 intensity) { }

	#endregion

}
}

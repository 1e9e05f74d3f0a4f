/*
 * A camera mode that keeps the camera a zoom distance back along its forward vector from a target
 * point at water level. Movement, rotation and zoom are delegated to three controllers. A spring
 * adds screen-space shake on top of that position. On activation the mode jumps or animates from
 * the previous camera; the transitioning flag blocks UpdateCamera until the animation ends. Near
 * and far clip distances come from where the viewport corners meet two horizontal planes, built in
 * Awake.
 */
using System.Collections;
using UnityEngine;

namespace ProjectAutomata
{
	public class LockedCameraMode : CameraMode
	{
		[Header("Controllers")]
		[SerializeField]
		public CameraRotationController rotationController;

		[SerializeField]
		private CameraZoomController zoomController;

		[SerializeField]
		private CameraMovementController movementController;

		public float shakeDamping = 0.5f;

		public float shakeStiffness = 10f;

		public float shakeStrengthMin = 10f;

		public float shakeStrengthMax = 10f;

		[Header("Camera")]
		[SerializeField]
		private float _fov = 2f;

		[SerializeField]
		private float transitionTime = 1f;

		[SerializeField]
		private Vector3 _defaultRotation = new Vector3(30f, 45f, 0f);

		[SerializeField]
		private ShadowProjection _shadowProjection;

		[SerializeField]
		private int _shadowCascades;

		[Header("HBAO")]
		[SerializeField]
		private float _hbaoMinRadius = 0.2f;

		[SerializeField]
		private float _hbaoMaxRadius = 1.25f;

		[Header("Clipping")]
		[SerializeField]
		private float _clippingPadding = 25f;

		[SerializeField]
		private float _clippingBottom = -100f;

		[SerializeField]
		private float _clippingTop = 100f;

		[SerializeField]
		private Vector2 _nearClamp = new Vector2(0.5f, 100000f);

		[SerializeField]
		private Vector2 _farClamp = new Vector2(0.5f, 100000f);

		/// <summary>
		/// These buffers are reused by each clipping calculation to avoid allocating arrays per
		/// call.
		/// </summary>
		private readonly Ray[] _viewportCornerRays = new Ray[4];

		private readonly float[] _bottomPlaneHitDistances = new float[4];

		private readonly float[] _topPlaneHitDistances = new float[4];

		private Plane _topPlane;

		private Plane _bottomPlane;

		private bool transitioning;

		/// <summary>
		/// Shake is stepped in fixed slices of this length, although the literal 0.02f is what the
		/// stepping code uses.
		/// </summary>
		private const float updateInterval = 0.02f;

		private Vector2 shakeState;

		private Vector2 shakeVelocity;

		private float time;

		public Vector3 targetPosition
		{
			get
			{
				return movementController.targetPosition;
			}
		}

		public float normalizedZoom
		{
			get
			{
				return zoomController.normalizedZoom;
			}
			set
			{
				zoomController.normalizedZoom = value;
			}
		}

		public float zoom
		{
			get
			{
				return zoomController.zoom;
			}
			set
			{
				zoomController.ForceZoomLevel(value);
			}
		}

		public override GameObject followingObject
		{
			get
			{
				return movementController.targetObject ? movementController.targetObject.gameObject : null;
			}
		}

		public float shakeStrength
		{
			get
			{
				// Shake scales with normalizedZoom between the min and max; with both defaults at
				// 10 the strength stays constant.
				return Mathf.Lerp(shakeStrengthMin, shakeStrengthMax, normalizedZoom);
			}
		}

		private void UpdateShaking()
		{
			// Accumulating unscaled time keeps the spring running at the same rate when game time
			// is paused or scaled.
			time += Time.unscaledDeltaTime;
			while (time >= 0.02f)
			{
				time -= 0.02f;
				_UpdateShaking();
			}
		}

		private void _UpdateShaking()
		{
			// Spring step: the pull back toward zero grows with stiffness, then velocity is
			// multiplied by damping. A damping of 0.5 halves it every step. The position
			// integrates using Time.fixedDeltaTime rather than the step length.
			shakeVelocity += Vector2.Scale(-shakeState, Vector2.one * shakeStiffness);
			shakeVelocity = Vector2.Scale(shakeVelocity, Vector2.one * shakeDamping);
			shakeState += shakeVelocity * Time.fixedDeltaTime;
		}

		public override void Shake(Vector2 intensity)
		{
			// A shake only adds to velocity; the spring in _UpdateShaking turns it into an offset
			// that oscillates and decays.
			shakeVelocity += intensity * shakeStrength;
		}

		public override void OnModeActivated(Camera targetCamera, CameraModeType previousMode)
		{
			QualitySettings.shadowProjection = _shadowProjection;
			QualitySettings.shadowCascades = _shadowCascades;
			rotationController.SetDefaultCameraRotation(_defaultRotation);
			Debug.Log("Activating mode: " + type);
			// Coming from flyby, or while an earlier transition is still running, the coroutine is
			// stopped and the camera snaps into place instead of animating.
			if (previousMode == CameraModeType.FLYBY || transitioning)
			{
				StopAllCoroutines();
				transitioning = false;
				InstantTransition(targetCamera);
			}
			else
			{
				AnimatedTransition(targetCamera);
			}
		}

		public override void OnModeDeactivated(Camera targetCamera)
		{
			StopAllCoroutines();
			transitioning = false;
		}

		private Vector3 GetTargetPosition(Camera targetCamera)
		{
			float heightAboveWater = targetCamera.transform.position.y - World.instance.water.waterLevel;
			// Returns where the forward ray meets the water plane. The distance along the ray is
			// the height divided by the cosine to straight down. At height 10 and 60° from down,
			// cos is 0.5, so the point is 20 units ahead.
			float cosineToDown = Vector3.Dot(Vector3.down, targetCamera.transform.forward);
			return targetCamera.transform.position + targetCamera.transform.forward * (heightAboveWater / cosineToDown);
		}

		protected void InstantTransition(Camera targetCamera)
		{
			Vector3 position = targetCamera.transform.position;
			// Snaps the target to the water-level point directly below the camera, then applies
			// the default rotation, mid zoom and mode FOV.
			position.y = World.instance.water.waterLevel;
			LookAt(position);
			targetCamera.transform.eulerAngles = rotationController.TargetRotation;
			zoomController.normalizedZoom = 0.5f;
			targetCamera.fieldOfView = _fov;
		}

		public override void UpdateCamera(Camera targetCamera, bool inputEnabled)
		{
			if (transitioning)
			{
				return;
			}
			if (inputEnabled)
			{
				movementController.UpdateCamera(targetCamera);
				// A camera move finishes any pending rotation at once instead of stepping it this
				// frame.
				if (!movementController.cameraMoved)
				{
					rotationController.UpdateCamera(targetCamera);
				}
				else
				{
					rotationController.CompleteRotationNow(targetCamera);
				}
				zoomController.UpdateCamera(targetCamera);
			}
			// Shake and repositioning still run when input is disabled, so the camera keeps
			// tracking a moving target.
			UpdateShaking();
			Vector3 position = movementController.targetPosition;
			position.y = World.instance.water.waterLevel;
			// The offset uses this component's own right and up axes, not the camera's.
			Vector3 shakeOffset = base.transform.right * shakeState.x + base.transform.up * shakeState.y;
			targetCamera.transform.position = position - targetCamera.transform.forward * zoomController.zoom + shakeOffset;
		}

		public override SavegameCameraData GetSavegameData(Camera targetCamera)
		{
			// Zoom is saved normalized, and ApplySavegameData restores it the same way.
			return new SavegameCameraData
			{
				position = movementController.targetPosition,
				rotation = targetCamera.transform.rotation,
				zoom = zoomController.normalizedZoom,
				mode = CameraModeType.LOCKED
			};
		}

		public override void ApplySavegameData(SavegameCameraData savegameCameraData, Camera targetCamera)
		{
			LookAt(savegameCameraData.position);
			targetCamera.transform.rotation = savegameCameraData.rotation;
			zoomController.normalizedZoom = savegameCameraData.zoom;
		}

		public override void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			movementController.LookAt(tile, movementType, speed);
		}

		public override void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			movementController.LookAt(position, movementType, speed);
		}

		public override void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			movementController.LookAt(building, movementType, speed);
		}

		public override void Follow(GameObject target)
		{
			movementController.Follow(target);
		}

		public override void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings)
		{
			float near;
			float far;
			GetCameraClippingPlanes(targetCamera, out near, out far);
			HBAO_Core.AOSettings hbaoAoSettings = settings.hbaoAoSettings;
			hbaoAoSettings.radius = Mathf.Lerp(_hbaoMinRadius, _hbaoMaxRadius, normalizedZoom);
			// Shadows switch off beyond a zoom cutoff set by the shadow-distance option. For
			// example, min 10, max 110 and option 0.5 give 60, so shadows show only at zoom below
			// 60.
			float shadowCutoff = zoomController.minZoom + GameOptions.shadowDistance * (zoomController.maxZoom - zoomController.minZoom);
			settings.cameraNear = near;
			settings.cameraFar = far;
			settings.cameraFov = _fov;
			settings.shadowsEnabled = zoom < shadowCutoff;
			settings.shadowDistance = shadowCutoff;
			settings.hbaoAoSettings = hbaoAoSettings;
		}

		private void GetCameraClippingPlanes(Camera targetCamera, out float near, out float far)
		{
			// The camera is reset to the widest clamp values before its corner rays are built.
			targetCamera.nearClipPlane = _nearClamp.x;
			targetCamera.farClipPlane = _farClamp.y;
			_viewportCornerRays[0] = targetCamera.ViewportPointToRay(new Vector3(0f, 0f, 0f));
			_viewportCornerRays[1] = targetCamera.ViewportPointToRay(new Vector3(1f, 0f, 0f));
			_viewportCornerRays[2] = targetCamera.ViewportPointToRay(new Vector3(0f, 1f, 0f));
			_viewportCornerRays[3] = targetCamera.ViewportPointToRay(new Vector3(1f, 1f, 0f));
			for (int i = 0; i < _viewportCornerRays.Length; i++)
			{
				Ray ray = _viewportCornerRays[i];
				// The hit flags from Raycast are ignored; only the distances are kept.
				_bottomPlane.Raycast(ray, out _bottomPlaneHitDistances[i]);
				_topPlane.Raycast(ray, out _topPlaneHitDistances[i]);
			}
			float closestTopHit = float.MaxValue;
			float farthestBottomHit = float.MinValue;
			for (int j = 0; j < _topPlaneHitDistances.Length; j++)
			{
				if (closestTopHit > _topPlaneHitDistances[j])
				{
					closestTopHit = _topPlaneHitDistances[j];
				}
			}
			for (int k = 0; k < _bottomPlaneHitDistances.Length; k++)
			{
				if (farthestBottomHit < _bottomPlaneHitDistances[k])
				{
					farthestBottomHit = _bottomPlaneHitDistances[k];
				}
			}
			// Near is the closest top-plane hit minus padding, and far is the farthest
			// bottom-plane hit plus padding. For example, top hits 110–150 and bottom hits 330–420
			// with padding 25 give near 85 and far 445, before clamping.
			near = Mathf.Clamp(closestTopHit - _clippingPadding, _nearClamp.x, _nearClamp.y);
			far = Mathf.Clamp(farthestBottomHit + _clippingPadding, _farClamp.x, _farClamp.y);
		}

		protected void AnimatedTransition(Camera targetCamera)
		{
			StopAllCoroutines();
			StartCoroutine(AnimatedTransitionRoutine(targetCamera));
		}

		protected IEnumerator AnimatedTransitionRoutine(Camera targetCamera)
		{
			// While this flag is set, UpdateCamera returns early, so input cannot fight the
			// animation.
			transitioning = true;
			Vector3 targetPosition = GetTargetPosition(targetCamera);
			LookAt(targetPosition);
			Quaternion defaultRotation = Quaternion.Euler(rotationController.TargetRotation);
			Quaternion startRotation = targetCamera.transform.localRotation;
			float startFov = targetCamera.fieldOfView;
			float timer = transitionTime;
			while (timer > 0f)
			{
				timer -= Time.unscaledDeltaTime;
				// On the last frame timer drops below zero and t exceeds 1. Both Lerp calls clamp
				// t, so rotation and FOV land exactly on their targets.
				float t = 1f - timer / transitionTime;
				targetCamera.transform.localRotation = Quaternion.Lerp(startRotation, defaultRotation, t);
				targetCamera.fieldOfView = Mathf.Lerp(startFov, _fov, t);
				// The position is recomputed every frame from the interpolated forward, so the
				// target point stays centered as the camera turns.
				targetCamera.transform.position = targetPosition - targetCamera.transform.forward * zoomController.zoom;
				yield return null;
			}
			transitioning = false;
		}

		private void Awake()
		{
			// Both planes face up at heights set in the inspector and bound the clipping
			// calculation.
			_bottomPlane = new Plane(Vector3.up, Vector3.up * _clippingBottom);
			_topPlane = new Plane(Vector3.up, Vector3.up * _clippingTop);
		}

		public override GameObject GetFollowedGameObject()
		{
			return movementController.targetObject ? movementController.targetObject.gameObject : null;
		}
	}
}

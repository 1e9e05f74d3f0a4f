/*
 * A free-flying camera mode: each frame UpdateCamera turns movement, look, field-of-view and
 * depth-of-field input into target values, and the camera transform eases toward those targets by
 * an inertia factor while staying above ground or water. The targets (_targetPosition,
 * _targetAngles and the normalized lens values) are the state shared by the handlers; input moves
 * the targets, the transform follows them. Clicking a nearby vehicle locks onto it, after which
 * LateUpdate places the camera over the vehicle until movement input releases it.
 * GetRenderingSettings maps the normalized values to real FOV, depth of field and shadow distance,
 * and optional clipping hides buildings around the camera.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class FlybyCameraMode: CameraMode
    {
        /// <summary>
        /// Bindings read through InputManager; the move and fly pairs are combined as
        /// positive/negative buttons into one axis, while the fields named as axes are each read as
        /// a single axis.
        /// </summary>
        [System.Serializable]
        public class InputSettings
        {
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton moveLeftButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton moveRightButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton moveForwardButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton moveBackButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton flyUpButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton flyDownButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton runButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton walkButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton brakeButton;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton yawAxis;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton pitchAxis;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton fovAxis;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton depthOfFieldAxis;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton depthOfFieldDistanceAxis;
            [GameDataObjectProperty(typeof(InputButton), null)]
            public InputButton toggleDepthOfField;
        }

        /// <summary>
        /// Speeds in units per second, later scaled by GameOptions.flybyMovementSpeed and by the
        /// run or walk multiplier.
        /// </summary>
        [System.Serializable]
        public class MovementSettings
        {
            public float walkSpeed = 10.0f;
            public float runSpeedMultiplier = 2.0f;
            public float walkSpeedMultiplier = 0.5f;
            public float leftRightSpeed = 8.0f;
            public float flySpeed = 5.0f;
            /// <summary>
            /// Share of the remaining gap kept each frame: the camera covers 1 - inertia of it per
            /// frame, so 0.9 closes 10% per frame, 0 snaps at once and 1 never moves.
            /// </summary>
            [Range(0, 1)]
            public float inertia = 0.9f;
            /// <summary>
            /// Horizontal distance ahead of the target, along the view direction, where ground
            /// height is sampled.
            /// </summary>
            public float lookAhead = 1.0f;
            /// <summary>
            /// Minimum height the target keeps above the sampled ground or water level.
            /// </summary>
            public float groundOffset = 0.5f;
        }

        [System.Serializable]
        public class RotationSettings
        {
            public float speed = 50.0f;
            [Range(0, 1)]
            public float intertia = 0.9f;
        }

        /// <summary>
        /// Maps a normalized 0..1 value onto min..max; rate is normalized units per second at full
        /// axis input, so rate 1 sweeps 0 to 1 in one second.
        /// </summary>
        [System.Serializable]
        public class LerpSettings
        {
            public float min = 0.0f;
            public float max = 1.0f;
            public float rate = 1.0f;
            [Range(0, 1)]
            public float inertia = 0.5f;
        }

        /// <summary>
        /// Camera height above water between heightMin and heightMax scales shadow distance between
        /// distanceMin and distanceMax.
        /// </summary>
        [System.Serializable]
        public class ShadowsSettings
        {
            public float heightMin = 0.0f;
            public float heightMax = 20.0f;
            public float distanceMin = 10.0f;
            public float distanceMax = 60.0f;
        }

        #region Internal variables

        [SerializeField] private PhysicsRaycaster _physicsRaycaster;
        /// <summary>
        /// Shadow projection and cascade count are pushed into QualitySettings when the mode
        /// activates.
        /// </summary>
        [SerializeField] private ShadowProjection _shadowProjection;
        [SerializeField] private int _shadowCascades;
        public bool buildingsClippingEnabled = false;
        [SerializeField] private InputSettings _input;
        [SerializeField] private MovementSettings _movement;
        [SerializeField] private RotationSettings _rotation;
        [SerializeField] private LerpSettings _fov;
        [SerializeField] private LerpSettings _depthOfFieldAperture;
        [SerializeField] private LerpSettings _depthOfFieldDistance;
        [SerializeField] private ShadowsSettings _shadows;
        [SerializeField] private float _cameraNear = 0.1f;
        [SerializeField] private float _cameraFar = 1000.0f;
        /// <summary>
        /// Pitch limit in degrees either side of the horizon.
        /// </summary>
        [SerializeField, Range(0, 90)] private float _verticalViewRange = 90.0f;
        /// <summary>
        /// A building stays visible only while the camera is more than this far above the
        /// building's origin.
        /// </summary>
        [SerializeField] private float _buildingHeight = 2.0f;

        [Header("Debug Info")]
        [SerializeField] private Vector3 _targetPosition;
        [SerializeField] private Vector3 _targetAngles;
        /// <summary>
        /// Eased 0..1 value used for rendering; _targetFov is the clamped 0..1 target it eases
        /// toward.
        /// </summary>
        private float _normalizedFov;
        [SerializeField] private float _targetFov;
        private float _normalizedDofAperture;
        private float _normalizedDofDistance;
        /// <summary>
        /// Target for the normalized aperture value, eased into _normalizedDofAperture.
        /// </summary>
        [SerializeField] private float _targetDofLength;
        [SerializeField] private float _targetDofDistance;
        /// <summary>
        /// Vehicle being chased; null means free flight.
        /// </summary>
        [SerializeField] private Vehicle _lockedVehicle;
        public override GameObject followingObject => _lockedVehicle ? _lockedVehicle.gameObject : null;
        /// <summary>
        /// Buildings hidden by clipping; they must be made visible again before the set is cleared
        /// or they stay hidden.
        /// </summary>
        private readonly HashSet<Building> _clippedBuildings = new HashSet<Building>();

        #endregion

        #region Abstract method implementations

        /// <summary>
        /// Keeps the camera's current orientation, resets FOV to the top of its range (normalized 1
        /// maps to _fov.max) and starts the depth-of-field values equal to their targets so nothing
        /// eases in.
        /// </summary>
        public override void OnModeActivated(Camera targetCamera, CameraModeType lastMode)
        {
            _targetAngles = targetCamera.transform.eulerAngles;
            _normalizedFov = _targetFov = 1.0f;
            _normalizedDofAperture = _targetDofLength;
            _normalizedDofDistance = _targetDofDistance;
            {
                // Starts from the locked mode's target, drops it to water level and backs off 30
                // units along the view direction; when looking down, backing off raises the
                // camera. Setting transform and target to the same point avoids an easing jump.
                LockedCameraMode lockedCameraMode = CameraManager.instance.GetCameraMode<LockedCameraMode>(CameraModeType.LOCKED);
                _targetPosition = lockedCameraMode.targetPosition;
                _targetPosition.y = World.instance.water.waterLevel;
                _targetPosition -= targetCamera.transform.forward * 30.0f;
                targetCamera.transform.position = _targetPosition;
            }
            EditMode.StopEditModes(null);
            QualitySettings.shadowProjection = _shadowProjection;
            QualitySettings.shadowCascades = _shadowCascades;
            DispatchTutorialEvent(CameraManipulationType.ModeToggle);
        }

        /// <summary>
        /// Shows any clipped buildings again and frees the cursor, since neither would be undone
        /// once this mode stops updating.
        /// </summary>
        public override void OnModeDeactivated(Camera targetCamera)
        {
            SetBuildingsVisibility(_clippedBuildings, true);
            SetCursorLockState(false);
            DispatchTutorialEvent(CameraManipulationType.ModeToggle);
        }

        /// <summary>
        /// Order matters: a click can lock a vehicle before HandleMovement runs, and any movement
        /// input in the same frame releases it again. Rotation and clipping are skipped while
        /// locked because LateUpdate then sets the transform.
        /// </summary>
        public override void UpdateCamera(Camera targetCamera, bool inputEnabled)
        {
            // Runs before the input check so the cursor is locked whenever the main menu is
            // hidden, even with input disabled.
            SetCursorLockState(!MainMenu.IsShown);

            if (!inputEnabled)
            {
                return;
            }
            CheckLockOnVehicle(targetCamera);
            HandleFov();
            HandleDepthOfField();

            if (HandleMovement(targetCamera))
            {
                _lockedVehicle = null;
            }
            if (!_lockedVehicle)
            {
                HandleRotation(targetCamera);
                if (buildingsClippingEnabled)
                {
                    ClipBuildings(targetCamera);
                }
            }
        }

        private void SetCursorLockState(bool locked)
        {
            // Physics raycasts for pointer events are turned off while the cursor is hidden and
            // locked.
            _physicsRaycaster.enabled = !locked;
            Cursor.visible = !locked;
            Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        }

        /// <summary>
        /// Stores only the transform pose; target and lens values are not saved.
        /// </summary>
        public override SavegameCameraData GetSavegameData(Camera targetCamera)
        {
            SavegameCameraData savegameData = new SavegameCameraData();
            savegameData.position = targetCamera.transform.position;
            savegameData.rotation = targetCamera.transform.rotation;
            savegameData.mode = CameraModeType.FLYBY;
            return savegameData;
        }


        /// <summary>
        /// Targets are set equal to the restored pose so the camera does not ease back to old
        /// targets.
        /// </summary>
        public override void ApplySavegameData(SavegameCameraData savegameCameraData, Camera targetCamera)
        {
            targetCamera.transform.position = savegameCameraData.position;
            _targetPosition = savegameCameraData.position;
            targetCamera.transform.rotation = savegameCameraData.rotation;
            _targetAngles = savegameCameraData.rotation.eulerAngles;
        }

        public override void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE ,float speed = 1)
        {
        }

        public override void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1)
        {
        }

        public override void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed=1)
        {
        }

        public override void Follow(GameObject target)
        {
            // GetComponent yields null when target has no Vehicle, which leaves free flight.
            _lockedVehicle = target.GetComponent<Vehicle>();
        }

        /// <summary>
        /// Example with shadow defaults: camera 5 units above water gives (5 - 0) / (20 - 0) =
        /// 0.25, so shadow distance = 10 + 0.25 * 50 = 22.5. Heights below heightMin or above
        /// heightMax clamp to the ends.
        /// </summary>
        public override void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings)
        {
            HBAO_Core.AOSettings hbaoSettings = settings.hbaoAoSettings;
            // Ambient occlusion radius is forced to zero in this mode.
            hbaoSettings.radius = 0.0f;
            {
                float groundOffset = targetCamera.transform.position.y - World.instance.water.waterLevel;
                float normalizedGroundOffset = Mathf.Clamp01((groundOffset - _shadows.heightMin) / (_shadows.heightMax - _shadows.heightMin));
                settings.cameraNear = _cameraNear;
                settings.cameraFar = _cameraFar;
                settings.cameraFov = Mathf.Lerp(_fov.min, _fov.max, _normalizedFov);
                settings.shadowsEnabled = true;
                settings.shadowDistance = Mathf.Lerp(_shadows.distanceMin, _shadows.distanceMax, normalizedGroundOffset);
                settings.depthOfFieldAperture = Mathf.Lerp(_depthOfFieldAperture.min, _depthOfFieldAperture.max, _normalizedDofAperture);
                settings.depthOfFieldDistance = Mathf.Lerp(_depthOfFieldDistance.min, _depthOfFieldDistance.max, _normalizedDofDistance);
                settings.hbaoAoSettings = hbaoSettings;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Moves _targetPosition from input, keeps it above ground, eases the camera toward it and
        /// reports whether any movement input was given.
        /// </summary>
        private bool HandleMovement(Camera targetCamera)
        {
            float horizontalInput = 0.0f;
            float verticalInput = 0.0f;
            float climbInput = 0.0f;
            bool isRunning = false;
            bool isWalking = false;

            // While braking all input stays zero, so the camera only finishes easing toward the
            // existing target.
            if (!InputManager.GetButton(_input.brakeButton))
            {
                horizontalInput = InputManager.GetAxisRaw(_input.moveRightButton, _input.moveLeftButton);
                verticalInput = InputManager.GetAxisRaw(_input.moveForwardButton, _input.moveBackButton);
                climbInput = InputManager.GetAxisRaw(_input.flyUpButton, _input.flyDownButton);
                isRunning = InputManager.GetButton(_input.runButton);
                isWalking = InputManager.GetButton(_input.walkButton);
            }
            
            
            {
                Vector3 right = targetCamera.transform.right;
                Vector3 fwd = targetCamera.transform.forward;
                Vector3 up = Vector3.up;
                // Forward uses the full camera forward, vertical part included, so moving forward
                // while looking down also descends. Example: walkSpeed 10, forward input 1, speed
                // option 1 and run held gives 10 * 2 = 20 units per second.
                Vector3 xzTranslation = horizontalInput * right * _movement.leftRightSpeed +
                    verticalInput * fwd * _movement.walkSpeed;
                Vector3 yTranslation = climbInput * up * _movement.flySpeed;
                Vector3 translation = xzTranslation + yTranslation;
                translation *= GameOptions.flybyMovementSpeed;
                // Walk takes priority when both walk and run are held.
                if (isWalking)
                {
                    translation *= _movement.walkSpeedMultiplier;
                }
                else if (isRunning)
                {
                    translation *= _movement.runSpeedMultiplier;
                }
                _targetPosition = _targetPosition + translation * Time.unscaledDeltaTime;
            
                // Forward with its vertical part removed; looking straight down leaves a zero
                // vector, so the ground is sampled at the target itself.
                Vector3 lookAheadDirection = (fwd - Vector3.up * fwd.y).normalized;
                Vector3 lookAhead = _movement.lookAhead * lookAheadDirection;
                float groundHeight = this.GetGroundHeight(_targetPosition + lookAhead);
                // Sampling ahead lets the target rise before it reaches higher ground.
                _targetPosition.y = Mathf.Max(_targetPosition.y, _movement.groundOffset + groundHeight);

                // With inertia 0.9 and the camera 10 units from the target, one frame leaves 9
                // units.
                targetCamera.transform.position = Vector3.Lerp(targetCamera.transform.position, _targetPosition, 1.0f - _movement.inertia);
                // Snaps once within 0.01 units (squared distance 0.0001) so easing ends exactly on
                // the target.
                if ((targetCamera.transform.position - _targetPosition).sqrMagnitude < 0.0001f)
                {
                    targetCamera.transform.position = _targetPosition;
                }

                if (!Mathf.Approximately(horizontalInput + verticalInput, 0))
                {
                    DispatchTutorialEvent(CameraManipulationType.FlybyMove);
                }
                else if (!Mathf.Approximately(climbInput, 0))
                {
                    DispatchTutorialEvent(CameraManipulationType.FlybyFly);
                }

                // Any nonzero input of the three reports movement, and UpdateCamera then
                // releases the followed vehicle.
                return !Mathf.Approximately(horizontalInput, 0.0f) || !Mathf.Approximately(verticalInput, 0.0f) || !Mathf.Approximately(climbInput, 0.0f);
            }
        }

        /// <summary>
        /// Height from a raycast against the road network, floored at water level so the camera
        /// never goes below the water surface.
        /// </summary>
        private float GetGroundHeight(Vector3 position)
        {
            float groundHeight = PathHelper.RaycastHeight(position, ConnectivityNetworks.Road).y;
            groundHeight = Mathf.Max(groundHeight, World.instance.water.waterLevel);
            return groundHeight;
        }

        private void HandleRotation(Camera targetCamera)
        {
            float yawInput = InputManager.GetAxisRaw(_input.yawAxis);
            float pitchInput = InputManager.GetAxisRaw(_input.pitchAxis);
            yawInput *= GameOptions.flybySensitivity;
            pitchInput *= GameOptions.flybySensitivity;
            // Yaw input adds to the Y angle; pitch input subtracts from X, since a larger X angle
            // tilts the view down.
            _targetAngles.y = _targetAngles.y + yawInput * _rotation.speed * Time.unscaledDeltaTime;
            _targetAngles.x = _targetAngles.x - pitchInput * _rotation.speed * Time.unscaledDeltaTime;
            // DeltaAngle wraps pitch to -180..180 before clamping, e.g. 350 becomes -10, so the
            // limit works on both sides of the horizon. Yaw is not wrapped; LerpAngle takes the
            // short way round.
            _targetAngles.x = Mathf.Clamp(Mathf.DeltaAngle(0.0f, _targetAngles.x), -_verticalViewRange, _verticalViewRange);

            float inverseInertia = 1.0f - _rotation.intertia;
            Vector3 currentAngles = targetCamera.transform.eulerAngles;
            float angleX = Mathf.LerpAngle(currentAngles.x, _targetAngles.x, inverseInertia);
            float angleY = Mathf.LerpAngle(currentAngles.y, _targetAngles.y, inverseInertia);
            float angleZ = Mathf.LerpAngle(currentAngles.z, _targetAngles.z, inverseInertia);
            targetCamera.transform.eulerAngles = new Vector3(angleX, angleY, angleZ);
            // Snaps to the target angles once within 0.01 squared degrees.
            if ((targetCamera.transform.eulerAngles - _targetAngles).sqrMagnitude < 0.01f)
            {
                targetCamera.transform.eulerAngles = _targetAngles;
            }

            if (!Mathf.Approximately(yawInput + pitchInput, 0))
            {
                DispatchTutorialEvent(CameraManipulationType.FlybyLookAround);
            }
        }

        private void HandleFov()
        {
            // Normalized FOV 1 maps to _fov.max in GetRenderingSettings.
            HandleLerpInput(ref _normalizedFov, ref _targetFov, _input.fovAxis, _fov);
        }

        private void HandleDepthOfField()
        {
            HandleLerpInput(ref _normalizedDofAperture, ref _targetDofLength, _input.depthOfFieldAxis, _depthOfFieldAperture);
            HandleLerpInput(ref _normalizedDofDistance, ref _targetDofDistance, _input.depthOfFieldDistanceAxis, _depthOfFieldDistance);
            // Flips the global depth-of-field option only on the frame the button goes down.
            if (InputManager.GetButtonDown(_input.toggleDepthOfField))
            {
                GameOptions.depthOfField = !GameOptions.depthOfField;
            }
        }

        /// <summary>
        /// Example: rate 1, full input and a 0.02 s frame move target by 0.02, clamped to 0..1;
        /// with inertia 0.5 value then covers half its gap to target.
        /// </summary>
        private void HandleLerpInput(ref float value, ref float target, InputButton axisButton, LerpSettings settings)
        {
            float input = InputManager.GetAxisRaw(axisButton);
            target = target + input * settings.rate * Time.unscaledDeltaTime;
            target = Mathf.Clamp01(target);
            value = Mathf.Lerp(value, target, 1.0f - settings.inertia);
        }

        /// <summary>
        /// On left mouse release, casts a ray from the pointer up to 10 units; only a hit object
        /// with a Vehicle changes the lock, and a miss or another object keeps the current one.
        /// </summary>
        private void CheckLockOnVehicle(Camera targetCamera)
        {
            if (!UnityEngine.Input.GetMouseButtonUp(0))
            {
                return;
            }
            
            Ray ray = targetCamera.ScreenPointToRay(InputManager.pointerPosition);
            RaycastHit hit;
            if (!Physics.Raycast(ray, out hit, 10.0f))
            {
                return;
            }

            Vehicle vehicle = hit.transform.GetComponent<Vehicle>();
            if (vehicle)
            {
                _lockedVehicle = vehicle;
            }
        }

        /// <summary>
        /// Places the camera above the vehicle: collider center plus half of (1 + box height)
        /// upward, e.g. center (0,1,0) and height 2 give (0,2.5,0), half a unit above the box top.
        /// It then faces along the vehicle and pitches 15 degrees down about its own right axis.
        /// </summary>
        private void ChaseLockedVehicle(Camera targetCamera)
        {
            if (!_lockedVehicle)
            {
                return;
            }

            BoxCollider collider = _lockedVehicle.GetComponent<BoxCollider>();
            Vector3 relativePosition = collider.center + (1.0f + collider.size.y) * 0.5f * Vector3.up;
            targetCamera.transform.position = _lockedVehicle.transform.position + relativePosition;
            _targetPosition = targetCamera.transform.position;
            targetCamera.transform.forward = _lockedVehicle.transform.forward;
            targetCamera.transform.Rotate(Vector3.right, 15, Space.Self);
            // Targets follow the chased pose so releasing the lock continues from here without
            // easing.
            _targetAngles = targetCamera.transform.eulerAngles;
        }

        /// <summary>
        /// Shows the previous set, then collects the building on the camera's tile and on each
        /// offset in Tile.dir8, and hides the new set; a building in both sets is shown and hidden
        /// again in the same frame.
        /// </summary>
        private void ClipBuildings(Camera camera)
        {
            SetBuildingsVisibility(_clippedBuildings, true);
            _clippedBuildings.Clear();
            int tile = Tile.GetIndex(camera.transform.position);
            ClipBuilding(camera, tile);
            foreach (int neighbourDelta in Tile.dir8)
            {
                ClipBuilding(camera, tile + neighbourDelta);
            }
            SetBuildingsVisibility(_clippedBuildings, false);
        }

        /// <summary>
        /// Hides a building when the camera is at most _buildingHeight above its origin, including
        /// below it; the set keeps a building found for more than one tile only once.
        /// </summary>
        private void ClipBuilding(Camera targetCamera, int tile)
        {
            Building building = BuildingManager.instance.GetBuilding(tile);
            if (building)
            {
                float height = targetCamera.transform.position.y - building.transform.position.y;
                if (height > _buildingHeight)
                {
                    return;
                }
                _clippedBuildings.Add(building);
            }
        }

        private void SetBuildingsVisibility(IEnumerable<Building> buildings, bool visible)
        {
            foreach (Building building in buildings)
            {
                SetBuildingVisibility(building, visible);
            }
        }

        private void SetBuildingVisibility(Building building, bool visible)
        {
            // Renderer list comes from a pool and is returned after the loop.
            List<Renderer> renderers = ListPool<Renderer>.Get();
            building.GetComponentsInChildren(renderers);
            foreach (Renderer rendererComponent in renderers)
            {
                rendererComponent.enabled = visible;
            }
            ListPool<Renderer>.Return(renderers);
        }

        /// <summary>
        /// Only dispatches while a tutorial is active, reporting the manipulation with a zero
        /// position for the local player.
        /// </summary>
        private void DispatchTutorialEvent(CameraManipulationType manipulationType)
        {
            if (!TutorialManager.instance.isTutorialActive)
            {
                return;
            }
            CameraManipulatedGameAction action = new CameraManipulatedGameAction(manipulationType, Vector3.zero, false);
            GameActionPerformedEvent e = new GameActionPerformedEvent(action, Player.localPlayer);
            EventDispatcher.instance.DispatchEvent(e);
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Runs only while this is the active mode, placing the camera on the vehicle's pose after
        /// the frame's updates.
        /// </summary>
        private void LateUpdate()
        {
            if (CameraManager.instance.activeMode != this)
            {
                return;
            }
            if (_lockedVehicle)
            {
                ChaseLockedVehicle(CameraManager.instance.targetCamera);
            }
        }

        /// <summary>
        /// Returns the same object as followingObject.
        /// </summary>
        public override GameObject GetFollowedGameObject()
        {
            return _lockedVehicle ? _lockedVehicle.gameObject : null;
        }

        #endregion
    }
}

/*
 * Owns the scene camera and a set of camera modes keyed by CameraModeType, and forwards movement,
 * shake, look-at, follow and savegame requests to whichever mode is active. Awake registers the
 * three serialized modes and starts in LOCKED. In each Update, when a local player exists, it
 * decides whether camera input is allowed and handles the mode toggle buttons. It then lets the
 * active mode move the camera and rebuilds clip planes, shadows, ambient occlusion and
 * post-processing from that mode's rendering settings and the game options. ActivateMode switches
 * modes and carries over any followed object. When a new world becomes ready, the camera is
 * pointed at the most populous settlement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class CameraManager : ManagerBehaviour<CameraManager>, ICameraMovement, IWorldReadyListener
    {
        [SerializeField]
        Camera _targetCamera;

        [FormerlySerializedAs("techTreeUI")]
        [SerializeField]
        private GameObject _techTreeUI;

        [SerializeField]
        private PostProcessVolume _postProcessingVolume;

        [SerializeField]
        private PostProcessVolume _overridePostProcessingVolume;

        [SerializeField]
        private PostProcessLayer _postProcessingLayer;

        [SerializeField]
        private HBAO _hbao;

        [GameDataObjectProperty(typeof(InputButton))]
        [SerializeField]
        private InputButton _toggleFlyby;

        [GameDataObjectProperty(typeof(InputButton))]
        [SerializeField]
        private InputButton _toggleTopDown;

        [SerializeField]
        private CameraMode _lockedMode;
        [SerializeField]
        private float[] _sharpnessIntensity;

        [SerializeField]
        private CameraMode _flybyMode;
        [SerializeField]
        private TopDownCameraMode _topDownMode;

        /// <summary>
        /// Filled once in Awake; the indexer in GetCameraMode throws KeyNotFoundException for any
        /// type not registered there.
        /// </summary>
        private readonly IDictionary<CameraModeType, CameraMode> _cameraModesByType = new Dictionary<CameraModeType, CameraMode>();

        public Camera targetCamera => _targetCamera;

        public CameraMode activeMode {
            get; private set;
        }

        public void Shake(Vector2 intensity) {
            activeMode.Shake(intensity);
        }

        /// <summary>
        /// Does nothing if the requested mode is already active. Otherwise the old mode is
        /// deactivated and the new one is told which mode preceded it. The new mode then follows
        /// the object the old mode was following, if there was one.
        /// </summary>
        public void ActivateMode(CameraModeType mode)
        {
            // Starts as the requested mode, so the first activation from Awake, when no mode is
            // active, reports LOCKED as its own previous mode.
            var previousMode = mode;
            GameObject target = null;

            if (activeMode)
            {
                if (activeMode.type == mode)
                {
                    return;
                }

                target = activeMode.GetFollowedGameObject();

                activeMode.OnModeDeactivated(_targetCamera);
                previousMode = activeMode.type;
            }
           
            activeMode = GetCameraMode(mode);
            if (activeMode)
            {
                activeMode.OnModeActivated(_targetCamera, previousMode);
                if (target)
                {
                    activeMode.Follow(target);
                }
            }
        }

        public CameraMode GetCameraMode(CameraModeType mode)
        {
            return _cameraModesByType[mode];
        }

        public T GetCameraMode<T>(CameraModeType mode) where T : CameraMode
        {
            return (T)GetCameraMode(mode);
        }

        public SavegameCameraData GetSavegameData()
        {
            return activeMode.GetSavegameData(_targetCamera);
        }

        /// <summary>
        /// The saved mode is activated first so that the data is applied to the same kind of mode
        /// that produced it.
        /// </summary>
        public void ApplySavegameData(SavegameCameraData savegameCameraData)
        {
            ActivateMode(savegameCameraData.mode);
            activeMode.ApplySavegameData(savegameCameraData, _targetCamera);
        }

        public void OverridePostprocessing(PostProcessProfile profile)
        {
            _overridePostProcessingVolume.sharedProfile = profile;
        }

        /// <summary>
        /// The active mode gets a deactivation call before the base teardown, the same call it
        /// receives when another mode takes over.
        /// </summary>
        public override void OnDestroy()
        {
            if (activeMode)
            {
                activeMode.OnModeDeactivated(_targetCamera);
            }
            
            base.OnDestroy();
        }

        /// <summary>
        /// Only changes effects present in the profile; a missing effect is left alone.
        /// </summary>
        private void SetEffectEnabled<T>(PostProcessProfile profile, bool enabled) where T : PostProcessEffectSettings
        {
            T setting = profile.GetSetting<T>();
            if (setting != null)
            {
                setting.enabled.Override(enabled);
            }
        }

        private void UpdateRenderingSettings()
        {
            // Defaults come from the current profile and the HBAO settings. The active mode then
            // adjusts them in place through the ref parameter before they are applied.
            RenderingSettings renderingSettings = GetDefaultRenderingSettings();
            activeMode.GetRenderingSettings(targetCamera, ref renderingSettings);

            targetCamera.nearClipPlane = renderingSettings.cameraNear;
            targetCamera.farClipPlane = renderingSettings.cameraFar;
            targetCamera.fieldOfView = renderingSettings.cameraFov;

            // Shadow quality comes from the player's option only when the mode wants shadows;
            // otherwise shadows are turned off globally.
            if (renderingSettings.shadowsEnabled)
            {
                QualitySettings.shadows = GameOptions.shadowQualityUnitySetting;
                QualitySettings.shadowDistance = renderingSettings.shadowDistance;
            }
            else
            {
                QualitySettings.shadows = ShadowQuality.Disable;
            }

            _hbao.aoSettings = renderingSettings.hbaoAoSettings;

            PostProcessProfile profile = activeMode.GetPostProcessingProfile();
            
            var depthOfField = profile.GetSetting<DepthOfField>();
            if (depthOfField != null)
            {
                // Writes back the depth-of-field values that GetDefaultRenderingSettings read from
                // this same profile, so they stay unchanged unless the mode altered them.
                depthOfField.aperture.Override(renderingSettings.depthOfFieldAperture);
                depthOfField.focusDistance.Override(renderingSettings.depthOfFieldDistance);
            }

            // A theme that overrides the color temperature takes priority over the player's
            // option. Color grading stays enabled only when the resulting temperature is nonzero.
            var colorTemperature = GameOptions.theme != null && GameOptions.theme.colorGradingTemperature.overrideState ? GameOptions.theme.colorGradingTemperature : GameOptions.colorTemperature;

            SetEffectEnabled<DepthOfField>(profile, GameOptions.depthOfField);
            SetEffectEnabled<Bloom>(profile, GameOptions.bloomSetting == OnOffSetting.ON);
            SetEffectEnabled<ColorGrading>(profile, !Mathf.Approximately(0,colorTemperature));
            SetEffectEnabled<Vignette>(profile, GameOptions.vignetteSetting == OnOffSetting.ON);
            
            profile.GetSetting<ColorGrading>().temperature.value = colorTemperature;
            _hbao.enabled = GameOptions.ambientOcclusionSetting == OnOffSetting.ON;
            switch (GameOptions.aaSetting)
            {
                case AntiAliasingSetting.FXAA:
                    _postProcessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                    break;
                case AntiAliasingSetting.TAA:
                    _postProcessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                    break;
                default:
                    _postProcessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                    break;
            }

            if (profile.GetSetting<Sharpen>())
            {
                Sharpen sharpen = profile.GetSetting<Sharpen>();
                if (sharpen)
                {
                    // The none option disables sharpening. Any other option indexes
                    // _sharpnessIntensity by its integer value minus one, so an option with value
                    // 2 reads element 1.
                    if (GameOptions.sharpenAmount == SharpenOptions.SharpenNoneIntensity )
                    {
                        sharpen.enabled.Override(false);
                    }
                    else
                    {
                        sharpen.enabled.Override(true);
                        sharpen.intensity.Override(_sharpnessIntensity[(int)GameOptions.sharpenAmount - 1]);
                    }
                }
            }

            // Assigning the active mode's profile every frame keeps the volume on the current
            // mode's profile after a mode switch.
            _postProcessingVolume.profile = profile;
        }
        
        private RenderingSettings GetDefaultRenderingSettings()
        {
            // These values are used when the profile has no depth of field: aperture 0 and focus
            // distance 50.
            float aperture = 0, focusDistance = 50;
            
            PostProcessProfile profile = activeMode.GetPostProcessingProfile();
            
            var depthOfField = profile.GetSetting<DepthOfField>();
            if (depthOfField != null)
            {
                aperture = depthOfField.aperture.GetValue<float>();
                focusDistance = depthOfField.focusDistance.GetValue<float>();
            }
            
            return new RenderingSettings
            {
                hbaoAoSettings = _hbao.aoSettings,
                depthOfFieldAperture = aperture,
                depthOfFieldDistance = focusDistance
            };
        }
        
        private void Awake()
        {
            // The mode table must be filled before ActivateMode, which reads it through
            // GetCameraMode.
            _targetCamera.opaqueSortMode = OpaqueSortMode.NoDistanceSort;
            _cameraModesByType[CameraModeType.LOCKED] = _lockedMode;
            _cameraModesByType[CameraModeType.FLYBY] = _flybyMode;
            _cameraModesByType[CameraModeType.TOPDOWN] = _topDownMode;

            ActivateMode(CameraModeType.LOCKED);
        }

        private void Update()
        {
            if (!Player.localPlayerExists)
            {
                return;
            }

            // Camera input is disabled while input is locked, text is being typed into UI, the
            // main menu is shown or the tech tree is open. The active mode is still updated, but
            // it is told that input is disabled.
            var cameraInputEnabled = !InputManager.IsInputLocked && !Utils.IsInputtingTextToUI() && !MainMenu.IsShown && !_techTreeUI.activeInHierarchy;
            HandleCameraModeToggle(cameraInputEnabled);
            activeMode.UpdateCamera(_targetCamera, cameraInputEnabled);
            // Rendering settings are reapplied every frame after the camera update, so they
            // reflect this frame's mode and options.
            UpdateRenderingSettings();
        }

        private void HandleCameraModeToggle(bool inputEnabled)
        {
            // Both buttons are checked in the same frame. If both are pressed while in LOCKED, the
            // first switch goes to FLYBY, the second check sees FLYBY and does nothing, so flyby
            // wins.
            if (inputEnabled && TutorialManager.instance.CanToggleCameraMode())
            {
                if (InputManager.GetButtonDown(_toggleFlyby))
                {
                    switch (activeMode.type)
                    {
                        case CameraModeType.LOCKED:
                            ActivateMode(CameraModeType.FLYBY);
                            break;

                        case CameraModeType.FLYBY:
                            ActivateMode(CameraModeType.LOCKED);
                            break;

                        default:
                            break;
                    }
                }

                if (InputManager.GetButtonDown(_toggleTopDown))
                {
                    // Top-down can only be toggled from LOCKED or back to LOCKED; pressing it in
                    // FLYBY is ignored.
                    switch (activeMode.type)
                    {
                        case CameraModeType.LOCKED:
                            ActivateMode(CameraModeType.TOPDOWN);
                            break;

                        case CameraModeType.TOPDOWN:
                            ActivateMode(CameraModeType.LOCKED);
                            break;
                    }
                }
            }
        }

        public void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f) {
            activeMode.LookAt(tile, movementType, speed);
        }

        public void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f) {
            activeMode.LookAt(position, movementType, speed);
        }

        public void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f) {
            activeMode.LookAt(building, movementType, speed);
        }

        public void Follow(GameObject target) {
            activeMode.Follow(target);
        }

        public GameObject followingObject => activeMode.followingObject;

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Loaded games return here without moving the camera; only new worlds get an initial
            // view.
            if (isLoadedFromSavegame)
            {
                return;
            }

            SettlementBase foundSettlement = null;
            var maxPopulation = int.MinValue;

            foreach (SettlementBase settlement in SettlementManager.instance.settlements)
            {
                // The strict comparison keeps the first settlement among equal populations.
                // Starting from int.MinValue lets any settlement be chosen, even one with zero
                // population.
                if (settlement.population > maxPopulation)
                {
                    foundSettlement = settlement;
                    maxPopulation = settlement.population;
                }
            }

            if (foundSettlement)
            {
                LookAt(foundSettlement.region.center);
            }
            else
            {
                // Without any settlement, the camera looks at the world's center, for example
                // (128, 0, 128) for a World.Size of 256.
                LookAt(0.5f * new Vector3(World.Size, 0f, World.Size));
            }
        }
    }
}

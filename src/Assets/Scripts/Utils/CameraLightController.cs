/*
 * Sets the intensities of two theme lights and the ambient equator colour from the camera's yaw,
 * but only while the camera is in LockedCameraMode. The yaw becomes a 0–1 value that samples three
 * animation curves every frame.
 */
using ProjectAutomata;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class CameraLightController : MonoBehaviour
    {
        public AnimationCurve mainSunIntensity;
        public AnimationCurve secondSunIntensity;
        public AnimationCurve ambientLightIntensity;
        [ColorUsage(false, true)]
        public Color equatorColor; 
        
        public ThemeManager themeManager;
        
        /*
         * Follows script execution order
         *
         * Make sure to run after the cameramanager has updated the camera
         */
        void Update()
        {
            var lockedCameraMode = CameraManager.instance.activeMode as LockedCameraMode;
            if (lockedCameraMode)
            {
                var rot = CameraManager.instance.targetCamera.transform.localRotation;
                // eulerAngles.y lies in [0, 360), so a yaw of 90 degrees gives 0.25 as the curve
                // input.
                var time = rot.eulerAngles.y / 360f;
                
                themeManager.light1.intensity = mainSunIntensity.Evaluate(time);
                themeManager.light2.intensity = secondSunIntensity.Evaluate(time);

                // The ambient curve scales the HDR equatorColor, so a curve value of 0 gives a
                // black ambient equator colour.
                RenderSettings.ambientEquatorColor = equatorColor * ambientLightIntensity.Evaluate(time);
            }
        }
    }
}

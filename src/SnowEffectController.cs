/*
 * Every frame, switches the snow camera and particle system off while the camera manager's active
 * mode is top-down, and back on otherwise.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata {
    public class SnowEffectController:MonoBehaviour {
        public ParticleSystem system;

        public Camera camera;

        void Update() {
            var isTopDown = CameraManager.instance.activeMode is TopDownCameraMode;

            camera.enabled = !isTopDown;
            system.gameObject.SetActive(!isTopDown);
        }
    }
}

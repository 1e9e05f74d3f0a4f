/*
 * Each frame, publishes the game camera's camera-to-world matrix and the water level as global
 * shader values that any shader can read.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class GlobalShaderPropertiesUpdate : MonoBehaviour
    {
		private void Update()
		{
            Shader.SetGlobalMatrix("_InverseViewMatrix", CameraManager.instance.targetCamera.cameraToWorldMatrix);
            Shader.SetGlobalFloat("_WaterHeight", World.instance.water.waterLevel);
		}
	}
}

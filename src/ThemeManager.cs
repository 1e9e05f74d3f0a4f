using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Holds the scene's two sun lights, which CameraLightController turns with the camera.
	/// </summary>
	public class ThemeManager : MonoBehaviour
	{
		public Light light1;
		public Light light2;
	}
}

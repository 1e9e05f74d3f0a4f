/*
 * Reports whether the camera manager's currently active mode has the flyby type.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class CameraModeViewModel : MonoBehaviour
	{
		public bool isFlybyModeActive
		{
			get { return ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.FLYBY; }
		}
	}
}

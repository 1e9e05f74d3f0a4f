/*
 * Each frame copies every setting of the main camera onto this camera, then restores its own
 * culling mask and clear flags.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class OverlayCamera : MonoBehaviour
	{
		[SerializeField]
		private Camera mainCamera;

		[SerializeField]
		private LayerMask _layers;

		[SerializeField]
		private CameraClearFlags _clearFlags;

		private Camera overlayCamera;

		private void Start()
		{
			overlayCamera = GetComponent<Camera>();
		}

		private void Update()
		{
			overlayCamera.CopyFrom(mainCamera);
			overlayCamera.cullingMask = _layers;
			overlayCamera.clearFlags = _clearFlags;
		}
	}
}

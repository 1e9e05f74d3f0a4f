/*
 * Left-clicking this object makes CameraManager follow its GameObject, unless input is locked or
 * the TruckCameraFollowOnClick button check is false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class VehicleCameraFollow : MonoBehaviour, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData eventData)
		{
            if (InputManager.IsInputLocked)
                return;

            if (eventData.button == PointerEventData.InputButton.Left && InputManager.GetButton("TruckCameraFollowOnClick"))
			    CameraManager.instance.Follow(this.gameObject);
		}
	}
}

using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Drag-to-pan: the ground point grabbed on the y=0 plane is kept under the pointer.
    /// </summary>
    public class CameraGrabbingInputHandler : CameraMovementInputHandler
    {
        [GameDataObjectProperty(typeof(InputButton))]
        [SerializeField]
        private InputButton button;

        private Vector3? grabbedPosition;

        public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
        {
            //the line below relies on checking whether the pointer moved seperately to the rest of the checks, 
            //and also must be placed up here, otherwise conditions below will stop it from being checked correctly
            //Which is why it's like this
            var pointerMoved = InputManager.pointerMoved;

            delta = Vector3.zero;

            if (TutorialManager.instance.IsCameraLocked(CameraLockOptions.MoveWithMouse))
            {
                return false;
            }

            if (!InputManager.GetButton(button))
            {
                grabbedPosition = null;
                return false;
            }

            // A drag can only start off the UI. Once grabbed, it continues over the UI.
            if (grabbedPosition == null && Utils.IsPointerOverUI())
            {
                return false;
            }

            var ray = targetCamera.ScreenPointToRay(InputManager.pointerPosition);
            // A ray that misses the ground plane, such as one pointing at the sky, ends the grab.
            if (!new Plane(Vector3.up, 0f).Raycast(ray, out float distanceToPoint))
            {
                grabbedPosition = null;
                return false;
            }

            Vector3 point = ray.GetPoint(distanceToPoint);

            if (grabbedPosition != null)
            {
                // The camera moves by the offset between the grabbed point and the current one, so
                // the grabbed point stays under the pointer.
                delta = grabbedPosition.Value - point;
            }
            else if (pointerMoved)
            {
                // The grab starts only once the pointer moves, so a simple click does not pan.
                grabbedPosition = point;
            }
                
            return grabbedPosition != null;
        }
    }
}

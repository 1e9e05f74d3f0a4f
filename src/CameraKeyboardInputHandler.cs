/*
 * Turns four directional buttons into a camera movement delta along the camera's side and forward
 * directions, unless the tutorial has locked keyboard movement.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraKeyboardInputHandler : SpeedBasedCameraMovementInputHandler
    {
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton leftButton;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton rightButton;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton upButton;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton downButton;

        public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
        {
            delta = Vector3.zero;
            
            if (TutorialManager.instance.IsCameraLocked(CameraLockOptions.MoveWithKeyboard))
            {
                return false;
            }

            var leftInputMagnitude = InputManager.GetAxisRaw(leftButton);
            var rightInputMagnitude = InputManager.GetAxisRaw(rightButton);
            var upInputMagnitude = InputManager.GetAxisRaw(upButton);
            var downInputMagnitude = InputManager.GetAxisRaw(downButton);

            // Opposite buttons cancel: holding left and right together gives 0, and when both axes
            // are 0 no movement is returned.
            var rightAmount = rightInputMagnitude - leftInputMagnitude;
            var frontAmount = upInputMagnitude - downInputMagnitude;

            if (Mathf.Approximately(rightAmount, 0) && Mathf.Approximately(frontAmount, 0))
            {
                return false;
            }

            // Normalizing keeps diagonal movement, such as right 1 and up 1, at the same speed as
            // movement along one axis.
            var direction = (rightAmount * GetSideDirection(targetCamera) + frontAmount * GetForwardDirection(targetCamera)).normalized;
            delta = GetSpeed(zoom, speedMultiplier) * direction * Time.unscaledDeltaTime;
            
            return true;
        }
    }
}

/*
 * Moves the camera when the pointer rests near an edge of a UI area. After a short dwell, it
 * returns a movement delta toward that edge, and the delta grows along a curve the longer the
 * pointer stays. GetMovementDelta runs the gating checks and asks GetScrollDirection which edge
 * band the pointer is in. It tracks stayTime across frames and resets it whenever the pointer is
 * in no band.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraEdgeScrollingInputHandler : SpeedBasedCameraMovementInputHandler
    {
        [SerializeField]
        private RectTransform scrollingArea;
        [SerializeField]
        private RectOffset border;
        [SerializeField]
        private float minStayTime = 0.05f;
        [SerializeField]
        private AnimationCurve speedCurve = AnimationCurve.Linear(0, 0, 1, 1);

        private float stayTime;
        private bool scrolling;

        public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
        {
            delta = Vector3.zero;

            if (TutorialManager.instance.IsCameraLocked(CameraLockOptions.MoveWithMouse))
            {
                return false;
            }

            if (!Application.isFocused)
            {
                return false;
            }

            if (!GameOptions.AllowEdgeScroll) 
            {
                return false;
            }

            if (Utils.IsPointerOverUI())
            {
                return false;
            }
            
            if (!GetScrollDirection(targetCamera, out var direction))
            {
                scrolling = false;
                stayTime = 0;

                return false;
            }

            // Unscaled time keeps the dwell and the scroll speed independent of Time.timeScale.
            // Example: with minStayTime 0.05 and the pointer held for 0.2 s, scrollTime is 0.15,
            // and the default linear curve scales the speed by 0.15.
            stayTime += Time.unscaledDeltaTime;
            if (stayTime < minStayTime)
            {
                return false;
            }

            scrolling = true;

            var scrollTime = stayTime - minStayTime;

            var speed = GetSpeed(zoom, speedMultiplier) * speedCurve.Evaluate(scrollTime) * GameOptions.edgeScrollingSpeed;
            // The direction is normalized so that only the speed sets the distance; multiplying by
            // frame time turns that speed into a step for this frame.
            delta = speed * direction.normalized * Time.unscaledDeltaTime;

            return true;
        }

        private bool GetScrollDirection(Camera targetCamera, out Vector3 direction)
        {
            direction = Vector3.zero;

            Vector2 mousePosition;
            // Converts the pointer into scrollingArea's local space so it can be compared directly
            // with the rect and the border offsets.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollingArea, InputManager.pointerPosition, null, out mousePosition);

            var rect = scrollingArea.rect;
            if (!rect.Contains(mousePosition))
            {
                return false;
            }

            var right = GetSideDirection(targetCamera);
            var forward = GetForwardDirection(targetCamera);

            // Sides are tested in the order left, right, bottom, top, and the first match wins, so
            // in a corner the pointer scrolls only sideways, never diagonally.
            if (mousePosition.x < rect.xMin + border.left)
            {
                direction = -1 * right;
                return true;
            }

            if (mousePosition.x > rect.xMax - border.right)
            {
                direction = right;
                return true;
            }

            if (mousePosition.y < rect.yMin + border.bottom)
            {
                direction = -1 * forward;
                return true;
            }

            if (mousePosition.y > rect.yMax - border.top)
            {
                direction = forward;
                return true;
            }

            return false;
        }
    }
}

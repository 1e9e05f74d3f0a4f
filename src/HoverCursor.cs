/*
 * Swaps in a custom cursor while the pointer hovers this UI element. Entering saves the cursor and
 * hotspot that UnityCursor reports and sets the custom one, and RestoreCursor puts the saved pair
 * back. Exiting, being disabled while hovered, and losing application focus all end the hover
 * through RestoreCursor.
 */
namespace ProjectAutomata {
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class HoverCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Texture2D customCursor;
        public Vector2 cursorHotspot;

        private Texture2D _savedCursor;
        private Vector2 _savedHotspot;
        private bool _pointerInside;

        public void OnPointerEnter(PointerEventData eventData)
        {
            _savedCursor = UnityCursor.currentCursor;
            _savedHotspot = UnityCursor.currentHotspot;
            UnityCursor.SetCursor(customCursor, cursorHotspot, CursorMode.Auto);
            _pointerInside = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            RestoreCursor();
        }

        private void RestoreCursor()
        {
            UnityCursor.SetCursor(_savedCursor, _savedHotspot, CursorMode.Auto);
            // Clearing the saved pair and the inside flag keeps OnDisable from restoring a second
            // time after a normal exit.
            _savedCursor = null;
            _savedHotspot = Vector2.zero;
            _pointerInside = false;
        }

        // Safety net for edge cases the pointer-exit event doesn't cover,
        // e.g. this object is disabled or destroyed while hovered.
        private void OnDisable()
        {
            if (_pointerInside)
                RestoreCursor();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
                RestoreCursor();
        }
    }
}

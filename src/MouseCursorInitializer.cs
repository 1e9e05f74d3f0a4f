/*
 * On Awake, sets the cursor with no texture and a zero hotspot.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class MouseCursorInitializer : MonoBehaviour
    {
        void Awake()
        {
            UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}

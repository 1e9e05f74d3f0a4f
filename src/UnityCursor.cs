using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Sets the engine's cursor and remembers it, so a caller can put the previous one back.
    /// </summary>
    public static class UnityCursor
    {
        public static Texture2D currentCursor { get; private set; }
        public static Vector2 currentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode)
        {
            currentCursor = texture;
            currentHotspot = hotspot;
            Cursor.SetCursor(texture, hotspot, mode);
        }
    }
}

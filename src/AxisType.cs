/*
 * Serializable input axis selector with explicit values; None is zero and the default.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum AxisType
    {
        None = 0,
        MouseX = 1,
        MouseY = 2,
        ScrollWheel = 3
    }
}

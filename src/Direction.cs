/*
 * Byte-sized directions: cardinals are 0 to 3, diagonals are 4 to 7, and Invalid is 255.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public enum Direction : byte
    {
        South = 0,
        East = 1,
        North = 2,
        West = 3,

        SouthEast = 4,
        NorthWest = 5,
        SouthWest = 6,
        NorthEast = 7,

        Invalid = 255,
    }
}

/*
 * Serializable selector for which extra path GetAdditionalPath returns: parking or leaving.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum AdditionalPathType
    {
        PARKING,
        LEAVING
    }
}

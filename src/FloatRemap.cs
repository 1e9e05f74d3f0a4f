/*
 * Adds a float extension that linearly maps a value from one range to another. Either range may be
 * given high-to-low, and the mapping is then mirrored.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{

    public static class FloatRemap
    {
        public static float Remap(this float value, float oldMin, float oldMax, float newMin, float newMax)
        {
            float oldRangeMin = Mathf.Min(oldMin, oldMax);
            float oldRangeMax = Mathf.Max(oldMin, oldMax);
            // An old range given high-to-low is measured from its top, and a new range given
            // high-to-low is filled from its top.
            bool reverseOld = oldRangeMin != oldMin;

            float newRangeMin = Mathf.Min(newMin, newMax);
            float newRangeMax = Mathf.Max(newMin, newMax);
            bool reverseNew = Math.Abs(newRangeMin - newMin) > Single.Epsilon;

            float oldReverseCalc = reverseOld ? (oldRangeMax - value) :
                    (value - oldRangeMin);

            float oldAndNewRangeCalc = oldReverseCalc *
                (newRangeMax - newRangeMin) / (oldRangeMax - oldRangeMin);

            // Example: Remap(2, 0, 10, 100, 0). The old range is not reversed, so the offset is 2,
            // scaled to 2 * 100 / 10 = 20. The new range is reversed, so the result is 100 - 20 =
            // 80.
            float reverseCalc = reverseNew ? (newRangeMax - oldAndNewRangeCalc) :
                    oldAndNewRangeCalc + newRangeMin;

            return reverseCalc;
        }
    }

}

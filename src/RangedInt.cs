/*
 * A serializable integer range with a strict and an inclusive membership test and a random pick;
 * the old field names are kept as serialization aliases.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [System.Serializable]
    public class RangedInt
    {
        [FormerlySerializedAs("minValue")]
        public int min;

        [FormerlySerializedAs("maxValue")]
        public int max;

        public RangedInt(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public RangedInt()
        {
        }

        public bool IsInRange(int value)
        {
            // Strict bounds: with min 2 and max 5, only 3 and 4 pass.
            return value > min && value < max;
        }

        public bool IsInRangeInclusive(int value)
        {
            return value >= min && value <= max;
        }
        
        public int RandomInRange(bool deterministic = false)
        {
            // Unity's integer Random.Range excludes max, so the non-deterministic pick lies in
            // min..max-1.
            return deterministic ? World.instance.deterministicRandom.Next(min, max) : UnityEngine.Random.Range(min, max);
        }
    }
}

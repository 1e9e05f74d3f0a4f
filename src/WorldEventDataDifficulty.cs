/*
 * Holds per-difficulty settings for a static event: its effects and a duration range, with both
 * bounds defaulting to 30.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    [System.Serializable]
    public class WorldEventDataDifficulty
    {
        public List<WorldEventEffectData> effects;
        public int durationMin = 30;
        public int durationMax = 30;
    }
}

using System;

namespace ProjectAutomata
{
    /// <summary>
    /// One choice of the event difficulty option: how often events come and which difficulty
    /// block (0 easy, 1 normal, 2 hard) of each event is used.
    /// </summary>
    [Serializable]
    public struct WorldEventDifficultyValue
    {
        public float chanceModifier;
        public int effect;
    }
}

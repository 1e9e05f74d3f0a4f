/*
 * Base asset for a game-ending check, with a description text and an optional stat to record.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class EndGameCondition : ScriptableObject
    {
        public Stat stat;

        public abstract bool Check();
        public abstract string GetDescription();

    }
}

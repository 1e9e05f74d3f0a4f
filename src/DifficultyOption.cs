/*
 * Difficulty option assets in which each value index can carry a score modifier, and the typed
 * variant maps an index to its value.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class DifficultyOption : NewGameOption
    {
        public float[] scoreModifiers;
        public float[] difficultyModifiers;
    }

    public class DifficultyOption<T> : DifficultyOption, INewGameOption<T>
    {
        public T[] values;

        public T GetValue(int index)
        {
            // There is no bounds check; an index outside values throws, which
            // ConfigurableOptionsUI.Get catches.
            return values[index];
        }
    }
}

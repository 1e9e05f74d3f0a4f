/*
 * World option assets: a base holding the initially selected value index, and a typed form whose
 * lookup logs an error and clamps out-of-range indices.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldOption : NewGameOption
    {
        public int initialValueIndex;
    }
    
    public class WorldOption<T> : WorldOption, INewGameOption<T>
    {
        public T[] values;
    
        public virtual T GetValue(int index)
        {
            if (index >= values.Length || index < 0)
                Debug.LogError("Value index is out of bounds.");
            return this.values[Mathf.Clamp(index, 0, this.values.Length - 1)];
        }
    }
}

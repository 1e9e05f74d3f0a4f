using System;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A base class for ui options, contains a value struct and simple sets for each override task
    /// T must be serializable as it contains a value of the type
    /// </summary>
    /// <typeparam name="T"> Any serializable type </typeparam>
    [Serializable]
    public abstract class OptionUIBase<T> : OptionUI
    {
        protected T value;

        /// <summary>
        /// The boxed model value goes to the backend setter, which casts it.
        /// </summary>
        public override void UpdateLogicFromModel()
        {
            set(value);
        }

        public override void UpdateModelFromLogic()
        {
            // The getter must return a boxed T of exactly this type. For example, an int returned
            // to a float option throws InvalidCastException.
            value = (T)get();
        }

        public T GetValue()
        {
            return value;
        }
    }
}

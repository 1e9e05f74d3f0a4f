/*
 * Holds a list of modifier values with an index selecting the active one. Index changes are gated
 * by tech tree unlocks and reported through valueChanged.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public abstract class UnlockableModifier : BuildingBehaviour
    {
        [SavegameSerialized]
        protected int _modifierValueIndex;

        private LazyComponentRef<TechTreeAgent> _techTreeAgent;
        
        public List<float> modifierValues;

        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> unlocks;

        public int modifierValueIndex
        {
            get => _modifierValueIndex;
            set => _modifierValueIndex = value;
        }
            
        public float modifierValue => modifierValues[_modifierValueIndex];

        public ITechTreeAgent techTreeAgent => building.buildingOwner.Get<ITechTreeAgent>();

        public event Action<UnlockableModifier, float> valueChanged;

        /// <summary>
        /// Returns true with no tech tree, with no unlocks entry for the index, or when the entry
        /// is null; otherwise the tech tree decides.
        /// </summary>
        public bool IsUnlocked(int index)
        {
            // If there is no tech tree, everything is unlocked anyways.
            if (techTreeAgent == null)
            {
                return true;
            }

            if (index < 0 || index >= unlocks.Count)
            {
                return true;
            }
            
            return !unlocks[index] || techTreeAgent.IsUnlocked(unlocks[index]);
        }

        /// <summary>
        /// Throws outside modifierValues and ignores the current or a locked index, so valueChanged
        /// fires only on a real change. The modifierValueIndex setter bypasses all of these checks.
        /// </summary>
        public void SetIndex(int index)
        {
            if (index < 0 || index >= modifierValues.Count)
            {
                throw new InvalidOperationException();
            }

            if (_modifierValueIndex == index)
            {
                return;
            }

            if (!IsUnlocked(index))
            {
                return;
            }

            _modifierValueIndex = index;
            
            valueChanged?.Invoke(this, modifierValue);
        }
    }
}

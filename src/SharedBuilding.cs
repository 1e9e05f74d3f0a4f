/*
 * Lets behaviour tree tasks share a Building, with an implicit conversion that wraps a plain
 * building in a new shared variable.
 */
using System;
using BehaviorDesigner.Runtime;

namespace ProjectAutomata
{
    [Serializable]
    public class SharedBuilding : SharedVariable<Building>
    {
        public static implicit operator SharedBuilding(Building value)
        {
            SharedBuilding sharedVariable = new SharedBuilding();
            sharedVariable.Value = value;
            return sharedVariable;
        }
    }
}

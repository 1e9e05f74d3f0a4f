/*
 * Lets behaviour tree tasks share a ProductDefinition, with an implicit conversion that wraps a
 * plain definition in a new shared variable.
 */
using System;
using BehaviorDesigner.Runtime;

namespace ProjectAutomata
{
    [Serializable]
    public class SharedProductDefinition : SharedVariable<ProductDefinition>
    {
        public static implicit operator SharedProductDefinition(ProductDefinition value)
        {
            SharedProductDefinition sharedVariable = new SharedProductDefinition();
            sharedVariable.Value = value;
            return sharedVariable;
        }
    }
}

/*
 * Lets behaviour tree tasks share an AiProductGoal, with an implicit conversion that wraps a plain
 * goal in a new shared variable.
 */
using System;
using BehaviorDesigner.Runtime;

namespace ProjectAutomata
{
    [Serializable]
    public class SharedAiProductGoal : SharedVariable<AiProductGoal>
    {
        public static implicit operator SharedAiProductGoal(AiProductGoal value)
        {
            SharedAiProductGoal sharedVariable = new SharedAiProductGoal();
            sharedVariable.Value = value;
            return sharedVariable;
        }
    }
}

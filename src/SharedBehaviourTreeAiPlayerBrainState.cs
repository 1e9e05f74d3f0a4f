/*
 * Lets behaviour tree tasks share the brain state object, with an implicit conversion that wraps a
 * plain state in a new shared variable.
 */
using System;
using BehaviorDesigner.Runtime;

namespace ProjectAutomata
{
    [Serializable]
    public class SharedBehaviourTreeAiPlayerBrainState : SharedVariable<BehaviourTreeAiPlayerBrainState>
    {
        public static implicit operator SharedBehaviourTreeAiPlayerBrainState(BehaviourTreeAiPlayerBrainState value)
        {
            SharedBehaviourTreeAiPlayerBrainState sharedVariable = new SharedBehaviourTreeAiPlayerBrainState();
            sharedVariable.Value = value;
            return sharedVariable;
        }
    }
}

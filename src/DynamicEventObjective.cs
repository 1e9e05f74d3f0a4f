/*
 * Abstract base for dynamic event objectives; each subclass builds the event's player-facing
 * description.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class DynamicEventObjective : ScriptableObject
    {
        public abstract string Description(DynamicWorldEvent dynamicEvent);
    }
}

/*
 * Provides an objective with no goal; Description ignores the event and always returns the same
 * fixed text.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Project Automata/Empty World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class EmptyDynamicEventObjective : DynamicEventObjective
    {
        public override string Description(DynamicWorldEvent dynamicEvent)
        {
            return "DO NOTHING";
        }
    }
}

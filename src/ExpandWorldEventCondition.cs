/*
 * Matches when a world-event notification is opened. It can optionally be limited to the
 * configured world event data; with none set, any opened notification matches.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Expand World Event")]
    public class ExpandWorldEventCondition : HelpCondition<WorldEventNotificationOpenedEvent>
    {
        [GameDataObjectProperty(typeof(StaticWorldEventData))]
        public StaticWorldEventData worldEventData;

        protected override bool Handle(WorldEventNotificationOpenedEvent e, System.Collections.Generic.IDictionary<string, object> arguments)
        {
            if(worldEventData && e.eventData != worldEventData)
            {
                return false;
            }

            return true;
        }
    }
}

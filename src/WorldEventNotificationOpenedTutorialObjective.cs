/*
 * Objective that listens for world event notifications being opened after activation. It completes
 * at the manager's next poll once an opened notification's event data matches the configured one,
 * and it stops listening on completion.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [TutorialObjectiveName("World Event Notification Opened")]
    public class WorldEventNotificationOpenedTutorialObjective : TutorialObjective
    {
        public StaticWorldEventData eventData;
        
        private bool _completed;
        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();
            _completed = false;
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<WorldEventNotificationOpenedEvent>(this, CheckOpenedEvent);
        }
        
        public override void OnCompleted()
        {
            if (ManagerBehaviour<EventDispatcher>.instance)
            {
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<WorldEventNotificationOpenedEvent>(this);
            }
            base.OnCompleted();
        }

        public override bool PollObjectiveCompleted()
        {
            return _completed;
        }
        
        private void CheckOpenedEvent(WorldEventNotificationOpenedEvent e)
        {
            // Each event overwrites the flag, so a non-matching notification opened before the
            // next poll clears an earlier match.
            _completed = e.eventData == eventData;
        }
    }
}

/*
 * Objective that fires a configured static world event for the local player on activation and
 * completes at the manager's next poll, because its poll always returns true.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [TutorialObjectiveName("Trigger World Event")]
    public class TriggerEventTutorialObjective : TutorialObjective
    {
        public StaticWorldEventData eventData;
        public override bool pollingEnabled => true;
        
        public override void OnActivated()
        {
            base.OnActivated();
            ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(eventData, Player.localPlayer.worldEvents);
        }
        
        public override bool PollObjectiveCompleted()
        {
            return true;
        }
    }
}

/*
 * Objective that completes once more than waitTime seconds of unscaled time have passed since
 * activation; because it is polled at the manager's interval, completion may come up to one
 * interval later.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [TutorialObjectiveName("Wait")]
    public class WaitTutorialObjective : TutorialObjective
    {
        public float waitTime = 1.0f;
        
        private float _time;
        public override bool pollingEnabled => true;
        
        public override void OnActivated()
        {
            base.OnActivated();
            _time = Time.unscaledTime;
        }
        public override bool PollObjectiveCompleted()
        {
            return Time.unscaledTime - _time > waitTime;
        }
    }
}

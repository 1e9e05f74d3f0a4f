/*
 * Tutorial step that forces the local player's research onto one unlock, speeds it up, and
 * completes once that unlock is owned. Activation stores the current speed modifier so that
 * completion can restore it.
 */
using UnityEngine;

namespace ProjectAutomata {
    [TutorialObjectiveName("Complete Research")]
    public class CompleteResearchTutorialObjective : TutorialObjective {
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock unlock;
        
        public float researchSpeedMultiplier = 100f;

        public override bool pollingEnabled => true;

        private float _speedMultiplierOnActivated;

        public override void OnActivated() {
            base.OnActivated();

            var state = Player.localPlayer.techTree.research;
            // int.MaxValue is passed as the number of unlock points to spend.
            state.SpendUnlockPoints(int.MaxValue);

            _speedMultiplierOnActivated = state.speedModifier;
            // The modifier is stored as the multiplier minus one, so the default 100 writes 99.
            state.speedModifier = researchSpeedMultiplier - 1f;

            var activeUnlock = state.activeUnlock;
            // Active research is cancelled repeatedly until nothing or the target is active. The
            // target is then started only if it is not already running.
            while (activeUnlock != null && activeUnlock != unlock) {
                state.CancelResearch(activeUnlock);
                activeUnlock = state.activeUnlock;
            }

            if (state.activeUnlock != unlock) {
                state.ResearchUnlock(unlock);
            }
        }

        public override void OnCompleted() {
            Player.localPlayer.techTree.research.speedModifier = _speedMultiplierOnActivated;
            _speedMultiplierOnActivated = 0f;
            
            base.OnCompleted();
        }

        public override bool PollObjectiveCompleted() {
            // A null unlock completes on the first poll.
            return unlock == null || Player.localPlayer.techTree.IsUnlocked(unlock);
        }
    }
}

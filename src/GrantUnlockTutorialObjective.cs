/*
 * Tutorial step that completes research of one unlock for the local player as soon as it
 * activates, and then finishes on the first poll.
 */
namespace ProjectAutomata {
    [TutorialObjectiveName("Grant Unlock")]
    public class GrantUnlockTutorialObjective : TutorialObjective {
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock unlock;
        
        public override bool pollingEnabled => true;

        public override void OnActivated() {
            base.OnActivated();

            Player.localPlayer.techTree.research.CompleteResearch(unlock);
        }

        public override bool PollObjectiveCompleted() {
            return true;
        }
    }
}

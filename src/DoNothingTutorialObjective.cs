/*
 * Tutorial step that finishes at once: it is polled every frame, and its poll always reports
 * completion.
 */
namespace ProjectAutomata {
    [TutorialObjectiveName("Do Nothing")]
    public class DoNothingTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;
        
        public override bool pollEveryFrame => true;

        public override bool PollObjectiveCompleted() {
            return true;
        }
    }
}

/*
 * Tutorial step that completes on the first poll in which InputManager reports the configured
 * button as pressed down; polling is requested every frame.
 */
namespace ProjectAutomata {
    [TutorialObjectiveName("Press Button")]
    public class PressButtonTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;

        public override bool pollEveryFrame => true;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton button;

        public override bool PollObjectiveCompleted() {
            return InputManager.GetButtonDown(button);
        }
    }
}

/*
 * Carries one game speed change as its old and new level, plus a flag that SpeedControls.SetLevel
 * fills from its playAudio argument.
 */
namespace ProjectAutomata.Events
{
    public struct SpeedChangeEvent
    {
        public readonly int oldSpeed;
        public readonly int newSpeed;
        public bool userChanged;

        public SpeedChangeEvent(int oldSpeed, int newSpeed, bool userChanged)
        {
            this.userChanged = userChanged;
            this.oldSpeed = oldSpeed;
            this.newSpeed = newSpeed;
        }
    }
}

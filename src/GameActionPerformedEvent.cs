/*
 * Event payload pairing any performed action object with the actor that performed it. The
 * parameterless constructor leaves both null.
 */
namespace ProjectAutomata
{
    public class GameActionPerformedEvent
    {
        public GameActionPerformedEvent()
        {
        }
        
        public GameActionPerformedEvent(object action, IActor performer)
        {
            this.action = action;
            this.performer = performer;
        }
        
        public object action { get; set; }
        public IActor performer { get; set; }
    }
}

/*
 * Base for actor components owned by an AiPlayer, casting the actor to that type.
 */
namespace ProjectAutomata {
    public class AiPlayerComponent : ActorComponent {
        public AiPlayer player { get { return (AiPlayer)actor; } }
    }
}

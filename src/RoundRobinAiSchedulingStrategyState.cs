/*
 * Per-savegame round-robin data: calls counted since the last turn and the last AI player to act.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class RoundRobinAiSchedulingStrategyState : AiSchedulingStrategyState
    {
        [SavegameSerialized]
        public int daysSinceLastAction;

        [SavegameSerialized]
        public AiPlayer lastActingPlayer;
    }
}

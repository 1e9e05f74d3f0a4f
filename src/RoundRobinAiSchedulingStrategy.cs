/*
 * Scheduling strategy that lets AI players act one at a time in list order, a turn falling due
 * after a fixed number of calls.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Round Robin Scheduling Strategy")]
    public class RoundRobinAiSchedulingStrategy : AiSchedulingStrategy
    {
        public int interval = 7;

        public override AiSchedulingStrategyState CreateEmptyState()
        {
            return new RoundRobinAiSchedulingStrategyState();
        }

        public override bool TryGetActingPlayer(ReadOnlyList<AiPlayer> players, AiSchedulingStrategyState state, out AiPlayer actingPlayer)
        {
            actingPlayer = null;

            if (players.count == 0)
                return false;
            
            var schedulingState = (RoundRobinAiSchedulingStrategyState)state;

            // The counter rises on every call and a player acts only once it reaches interval;
            // with interval 7 the seventh call acts and resets it to 0.
            if (++schedulingState.daysSinceLastAction < interval)
                return false;

            schedulingState.daysSinceLastAction = 0;

            if (schedulingState.lastActingPlayer == null)
            {
                actingPlayer = players[0];
            }
            else
            {
                for (var i = 0; i < players.count; i++)
                {
                    var player = players[i];
                    if (schedulingState.lastActingPlayer != player) continue;
                
                    // The player after the last actor, wrapping around: with 3 players and the
                    // last at index 2, index 0 acts next.
                    actingPlayer = players[(i + 1) % players.count];
                    break;
                }
            }

            schedulingState.lastActingPlayer = actingPlayer;
            return true;
        }
    }
}

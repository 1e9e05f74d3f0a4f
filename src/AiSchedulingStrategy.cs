using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Decides which AiPlayer is allowed to act in a given tick.
    /// </summary>
    public abstract class AiSchedulingStrategy : ScriptableObject
    {
        /// <summary>
        /// Each savegame gets its own state object, because the strategy asset is shared.
        /// </summary>
        public abstract AiSchedulingStrategyState CreateEmptyState();
        
        public abstract bool TryGetActingPlayer(ReadOnlyList<AiPlayer> players, AiSchedulingStrategyState state, out AiPlayer actingPlayer);
    }
}

/*
 * Abstract brain asset that creates an empty state, takes daily turns and ticks for a given AI
 * player.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AiPlayerBrain : ScriptableObject
    {
        public abstract AiPlayerBrainState CreateEmptyState();

        public abstract void TakeTurn(AiPlayer player);

        public abstract AiPlayerTurnResult Tick(AiPlayer player);
    }
}

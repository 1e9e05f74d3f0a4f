/*
 * Base brain state that goes into savegames; its Initialize and Dispose do nothing, and subclasses
 * can override them to set up and release per-player data.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class AiPlayerBrainState
    {
        public virtual void Initialize(AiPlayer player, AiPlayerBrain brainImpl, bool isLoadedFromSavegame = false)
        {
            // Nop
        }

        public virtual void Dispose()
        {
            // Nop
        }
    }
}

/*
 * Carries whether the world came from a savegame to WorldReadyEvent subscribers.
 */
namespace ProjectAutomata.Events
{
	public struct WorldReadyEvent
    {
        public readonly bool isLoadedFromSavegame;

        public WorldReadyEvent(bool isLoadedFromSavegame)
        {
            this.isLoadedFromSavegame = isLoadedFromSavegame;
        }
    }
}

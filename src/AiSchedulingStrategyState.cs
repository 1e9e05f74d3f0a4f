namespace ProjectAutomata
{
    /// <summary>
    /// Holds state for a scheduling strategy that must be savegameable.
    /// 
    /// Only one instance of an AiSchedulingStrategy exists across all savegames,
    /// therefore we need a separate state for per-savegame storage.
    /// </summary>
    [SavegameSpecialSerialized]
    public abstract class AiSchedulingStrategyState
    {
        /// <summary>
        /// The base does nothing; subclasses may seed their state from the player list.
        /// </summary>
        public virtual void Initialize(ReadOnlyList<AiPlayer> players, AiSchedulingStrategy strategy)
        {
            // Do nothing by default.
        }
    }
}

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for building components supporting callbacks when built.
    /// </summary>
    public interface IBuildingBuiltCallbackReceiver
    {
        /// <summary>
        /// Called when a building has been built.
        /// </summary>
        /// <param name="building">
        /// The building being built
        /// </param>
        void OnBuilt(Building building);
    }
}

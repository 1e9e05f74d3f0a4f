namespace ProjectAutomata
{
    /// <summary>
    /// Interface for building components supporting callbacks when initialized.
    /// </summary>
    public interface IBuildingCreatedCallbackReceiver
    {
        /// <summary>
        /// Called when a building has been created.
        /// </summary>
        /// <param name="building">
        /// The building being created
        /// </param>
        void OnCreated(Building building);
    }
}

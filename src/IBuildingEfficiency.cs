namespace ProjectAutomata
{
    /// <summary>
    /// Building efficiency interface.
    /// </summary>
    /// <remarks>
    /// Provides efficiency value, i.e. the building's inner speed.
    /// </remarks>
    public interface IBuildingEfficiency
    {
        /// <summary>
        /// The efficiency value to be applied to the building component this interface belongs to.
        /// </summary>
        float efficiency { get; }

        /// <summary>
        /// The efficiency value to be applied to the building's upkeep.
        /// </summary>
        float upkeepModifier { get; }
    }
}

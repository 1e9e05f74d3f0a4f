namespace ProjectAutomata
{
    /// <summary>
    /// Whether an effect acts on the whole map or on one region.
    /// </summary>
    public enum WorldEventEffectWhereFilter
    {
        Global,
        Region
    }
}

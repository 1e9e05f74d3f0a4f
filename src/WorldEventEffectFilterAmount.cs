namespace ProjectAutomata
{
    /// <summary>
    /// Whether an effect acts on every object its filter matches or on a random one of them.
    /// </summary>
    public enum WorldEventEffectFilterAmount
    {
        All,
        Random
    }
}

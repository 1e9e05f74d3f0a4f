namespace ProjectAutomata
{
    /// <summary>
    /// None is 0, so it is the default.
    /// </summary>
    public enum FogQuality
    {
        None,
        Low,
        High
    }
}

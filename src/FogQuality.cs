namespace ProjectAutomata
{
    /// <summary>
    /// Off is 0, so it is the default.
    /// </summary>
    public enum FogQuality
    {
        Off,
        Low,
        High
    }
}

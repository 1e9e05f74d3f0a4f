namespace ProjectAutomata
{
    /// <summary>
    /// The value indexes GameOptions' ShadowResolution table.
    /// </summary>
    public enum ShadowResolutionSetting
    {
        LOW,
        MEDIUM,
        HIGH,
        VERY_HIGH
    }
}

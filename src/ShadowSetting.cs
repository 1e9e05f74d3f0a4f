namespace ProjectAutomata
{
    /// <summary>
    /// Shadow filtering; the value indexes GameOptions' ShadowQuality table (disabled, hard, soft).
    /// </summary>
    public enum ShadowSetting
    {
        DISABLED,
        HARD,
        SOFT
    }
}

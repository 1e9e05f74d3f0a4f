namespace ProjectAutomata
{
    /// <summary>
    /// A long-term modifier holds while the event runs and is undone at its end; a one-time effect
    /// is paid when the event begins; a monthly one at each month end.
    /// </summary>
    public enum WorldEventEffectApplyOption
    {
        LongTermModifier,
        OneTime,
        Monthly
    }
}

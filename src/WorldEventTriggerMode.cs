namespace ProjectAutomata
{
    /// <summary>
    /// Periodical events are drawn in the months of their "when" mask; manual ones only run when
    /// asked for by name or data.
    /// </summary>
    public enum WorldEventTriggerMode
    {
        Periodical,
        Manual
    }
}

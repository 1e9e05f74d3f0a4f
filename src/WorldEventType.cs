namespace ProjectAutomata
{
    /// <summary>
    /// Whether an event is good, neutral or bad news for the player; the event panel colours by it.
    /// </summary>
    public enum WorldEventType
    {
        Good,
        Neutral,
        Bad
    }
}

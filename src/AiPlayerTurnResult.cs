/*
 * State reported for an AI player's turn: idle, thinking, or done.
 */
namespace ProjectAutomata
{
    public enum AiPlayerTurnResult
    {
        IDLE,
        THINKING,
        DONE
    }
}

/*
 * Creatable asset type for a difficulty option whose values are WorldEventDifficultyValue entries,
 * chosen by index.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty (WorldEventDifficultyValue)")]
    public class DifficultyOptionWorldEventDifficultyValue : DifficultyOption<WorldEventDifficultyValue>
    {
    }
}

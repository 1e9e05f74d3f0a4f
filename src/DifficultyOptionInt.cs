/*
 * Creatable asset type for a difficulty option whose values are ints, chosen by index.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty (int)")]
    public class DifficultyOptionInt : DifficultyOption<int>
    {
    }
}

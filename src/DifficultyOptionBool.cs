/*
 * Creatable asset type for a difficulty option whose values are booleans, chosen by index.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty (bool)")]
    public class DifficultyOptionBool : DifficultyOption<bool>
    {
    }
}

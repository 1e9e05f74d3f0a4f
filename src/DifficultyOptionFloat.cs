/*
 * Creatable asset type for a difficulty option whose values are floats, chosen by index.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty (float)")]
    public class DifficultyOptionFloat : DifficultyOption<float>
    {
    }
}

/*
 * Creatable asset type for a difficulty option whose values are PollutionIntensity entries, chosen
 * by index.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty (PollutionIntensity)")]
    public class DifficultyOptionPollutionIntensity : DifficultyOption<PollutionIntensity>
    {
    }
}

/*
 * Asset-menu world option whose selectable values are floats.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/World (float)")]
    public class WorldOptionFloat : WorldOption<float>
    {
        
    }
}

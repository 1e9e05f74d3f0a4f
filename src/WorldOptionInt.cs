/*
 * Asset-menu world option whose selectable values are integers.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/World (int)")]
    public class WorldOptionInt : WorldOption<int>
    {
        
    }
}

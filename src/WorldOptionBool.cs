/*
 * Asset-menu world option whose selectable values are booleans.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/World (bool)")]
    public class WorldOptionBool : WorldOption<bool>
    {
        
    }
}

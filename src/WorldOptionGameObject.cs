/*
 * Asset-menu world option whose selectable values are GameObject references.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/World (GameObject)")]
    public class WorldOptionGameObject : WorldOption<GameObject>
    {
    }
}

/*
 * Bool-typed heightmap option that the world options panel shows as an action button.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/World (heightmap)")]
    public class WorldOptionHeightmap : WorldOption<bool>
    {
    }
}

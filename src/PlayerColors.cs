/*
 * Asset holding a list of player colors, created from the editor menu.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PlayerColors")]
    public class PlayerColors : ScriptableObject
    {
        public Color[] colors;
    }
}

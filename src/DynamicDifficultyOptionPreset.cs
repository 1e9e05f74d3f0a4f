/*
 * Difficulty option listing every Preset asset by display name, in the descending uiOrder that
 * Preset.CompareTo defines.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Difficulty Dynamic (preset)")]
    public class DynamicDifficultyOptionPreset : DynamicDifficultyOption<Preset>
    {
        public override string GetAssetName(Preset asset)
        {
            return asset.displayName;
        }
    }
}

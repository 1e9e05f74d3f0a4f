/*
 * One preset entry: the value index a given preset picks for a given difficulty option.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName="Rise of Industry/UI/New Game Options/Preset Value")]
    public class PresetValue : ScriptableObject
    {
        [GameDataObjectProperty(typeof(Preset))] public Preset           preset;
        [GameDataObjectProperty(typeof(DifficultyOption))] public DifficultyOption option;
        /// <summary>
        /// Index into the option's values; ApplyPreset skips negative indexes.
        /// </summary>
        public int                                             valueIndex;
    }
}

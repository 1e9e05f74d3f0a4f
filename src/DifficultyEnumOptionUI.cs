/*
 * Enum dropdown that also shows the score modifier of the selected value as a signed percentage,
 * refreshed every frame.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class DifficultyEnumOptionUI : EnumOptionUI
    {
        public TextMeshProUGUI scoreModifierText;
        float[]                _scoreModifiers;

        public void SetScoreModifiers(float[] scoreModifiers)
        {
            _scoreModifiers = scoreModifiers;
        }

        /// <summary>
        /// SetScoreModifiers must be called before the first Update. An empty array hides the text.
        /// </summary>
        void Update()
        {
            scoreModifierText.enabled = _scoreModifiers.Length > 0;
            if (!scoreModifierText.enabled)
                return;

            float v;
            try
            {
                // A selection beyond the array shows as zero.
                v = _scoreModifiers[selectionControl.value];
            }
            catch (IndexOutOfRangeException)
            {
                v = 0;
            }

            // Format sections are positive;negative;zero: 0.15 shows "+15%", -0.125 shows
            // "-12.5%", and 0 shows "+0%".
            scoreModifierText.text = $"{v * 100:+0.#;-0.#;+0}%";
        }
    }
}

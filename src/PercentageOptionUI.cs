using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class PercentageOptionUI : OptionUIBase<float>
    {
        [Header("UI Refs")]
        public FloatSlider sliderUi;

        /// <summary>
        /// Unlike DynamicPercentageOptionUI, no listener is added. The model changes only when the
        /// master calls UpdateModelFromUI.
        /// </summary>
        public void SetSliderProps(float min, float max, float stepSize, bool remapPercentageText01 = false)
        {
            sliderUi.min = min;
            sliderUi.max = max;
            sliderUi.stepSize = stepSize;
            sliderUi.remapText01 = remapPercentageText01;
        }

        public override void UpdateModelFromUI()
        {
            value = (float)sliderUi.value;
        }

        public override void UpdateUIFromModel()
        {
            sliderUi.value = value;
        }
    }
}

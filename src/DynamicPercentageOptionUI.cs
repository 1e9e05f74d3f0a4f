/*
 * Binds a FloatSlider to a float option and, once SetSliderProps has attached the listener, writes
 * each slider change straight through to the setter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class DynamicPercentageOptionUI : OptionUIBase<float>
    {
        [Header("UI Refs")]
        public FloatSlider sliderUi;

        public void SetSliderProps(float min, float max, float stepSize, bool remapPercentageText01 = false)
        {
            sliderUi.min = min;
            sliderUi.max = max;
            sliderUi.stepSize = stepSize;
            sliderUi.remapText01 = remapPercentageText01;
            sliderUi.ignoreDrag = true;
            sliderUi.OnValueChanged.AddListener(ValueChanged);
        }

        /// <summary>
        /// The slider's argument is ignored; the model is re-read from sliderUi.value first and
        /// only then passed to the setter, so the setter always receives the new slider position.
        /// </summary>
        private void ValueChanged(double value)
        {
            UpdateModelFromUI();
            UpdateLogicFromModel();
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

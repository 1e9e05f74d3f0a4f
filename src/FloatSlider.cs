using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// A slider over [min, max] in steps of stepSize that shows its value as a percentage. Player
    /// moves raise OnValueChanged, at once with ignoreDrag, else when the drag ends; setting value
    /// from code raises nothing.
    /// </summary>
    public class FloatSlider : MonoBehaviour
    {
        [Serializable]
        public class DoubleEvent : UnityEvent<double>
        {
        }

        public Slider slider;
        public TextMeshProUGUI valueText;

        public float min = 0f;
        public float max = 1f;
        public float stepSize = 0.01f;

        /// <summary>
        /// Shows min as 0% and max as 100% instead of the value itself as a percentage.
        /// </summary>
        public bool remapText01;

        public bool ignoreDrag;

        public DoubleEvent OnValueChanged = new DoubleEvent();

        private double _value;
        private bool _changePending;

        public double value
        {
            get { return _value; }
            set
            {
                SetValue(value);
                if (slider)
                    slider.SetValueWithoutNotify((float) _value);
            }
        }

        private void Awake()
        {
            if (slider)
                slider.onValueChanged.AddListener(OnSliderChanged);
        }

        private void Update()
        {
            if (_changePending && !Input.GetMouseButton(0))
            {
                _changePending = false;
                OnValueChanged.Invoke(_value);
            }
        }

        private void OnSliderChanged(float sliderValue)
        {
            SetValue(sliderValue);
            if (ignoreDrag || !Input.GetMouseButton(0))
                OnValueChanged.Invoke(_value);
            else
                _changePending = true;
        }

        private void SetValue(double newValue)
        {
            if (stepSize > 0f)
                newValue = min + Math.Round((newValue - min) / stepSize) * stepSize;
            _value = Math.Min(Math.Max(newValue, min), max);

            if (valueText)
            {
                double shown = remapText01 && max > min ? (_value - min) / (max - min) : _value;
                valueText.text = Math.Round(shown * 100) + "%";
            }
        }
    }
}

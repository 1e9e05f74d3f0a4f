/*
 * Binds a Toggle to a boolean option value, copying between toggle.isOn and the model in either
 * direction.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class ActionOptionUI : OptionUIBase<bool>
    {
        [Header("UI Refs")]
        public TMP_Text actionText;
        public Toggle toggle;

        public override void UpdateModelFromUI()
        {
            value = toggle.isOn;
        }

        public override void UpdateUIFromModel()
        {
            toggle.isOn = value;
        }

        public void SetToggleGroup(ToggleGroup group)
        {
            toggle.group = group;
        }

        public void SetButtonText(string text) {
            actionText.text = text;
        }

        public void SetActiveValue(bool value)
        {
            // Sends the new value to the setter but leaves the toggle unchanged until
            // UpdateUIFromModel runs.
            this.value = value;
            UpdateLogicFromModel();
        }
    }
}

/*
 * Binds a text input field to a float option, parsing the typed text into the model.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class FloatOptionUI : OptionUIBase<float>
    {
        [Header("UI Refs")]
        public TMP_InputField inputField;

        public override void UpdateModelFromUI()
        {
            float val;

            // On a failed parse the model reloads from the getter and the field is rewritten, so
            // text like "abc" is discarded.
            if (!float.TryParse(inputField.text, out val))
            {
                UpdateModelFromLogic();
                UpdateUIFromModel();
                Debug.LogErrorFormat("Float parse failed on string {0}", inputField.text);
                return;
            }

            value = val;
        }

        public override void UpdateUIFromModel()
        {
            inputField.text = value.ToString();
        }
    }
}

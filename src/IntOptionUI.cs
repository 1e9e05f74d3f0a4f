/*
 * Binds a text input field to an integer option, parsing the typed text into the model.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class IntOptionUI : OptionUIBase<int>
    {
        [Header("UI Refs")]
        public TMP_InputField inputField;

        public void Awake() {
            // Integer-only characters, at most six of them, keep any parsed value far inside the
            // int range.
            inputField.characterValidation = TMP_InputField.CharacterValidation.Integer;
            inputField.characterLimit = 6;
        }

        public override void UpdateModelFromUI()
        {
            int val;

            // Empty text or a lone "-" still fails to parse, reverting the model and the field to
            // the getter's value.
            if (!int.TryParse(inputField.text, out val))
            {
                UpdateModelFromLogic();
                UpdateUIFromModel();
                Debug.LogErrorFormat("Int parse failed on string {0}", inputField.text);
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

/*
 * Shows and rebinds the keys of one input button, holding a Key array as the model and colouring
 * each key and the label by whether it matches InputManager's current bindings.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class KeybindingOptionUI : OptionUIBase<Key[]>
    {
        [Header("UI Refs")]
        public TMP_Text[] buttonTexts;
        public Color textNormalColor, textDiffColor;
        [HideInInspector]
        public InputButton inputButton;
        public IKeybinder keybinder;

        public void StartRebind(int index)
        {
            // The index is captured so the keybinder's callback writes the slot that started the
            // rebind.
            keybinder.StartBinding((Key k) => OnBind(k, index), inputButton);
        }

        private void OnBind(Key key, int index)
        {
            value[index] = key;
            UpdateUIFromModel();
        }

        /// <summary>
        /// Left empty because OnBind writes the model as soon as a key arrives.
        /// </summary>
        public override void UpdateModelFromUI()
        {

        }

        public override void UpdateUIFromModel()
        {
            buttonTexts[0].text = InputManager.ToString(value[0]);
            buttonTexts[1].text = InputManager.ToString(value[1]);
            // textDiffColor marks a slot whose key differs from InputManager's binding for that
            // slot.
            buttonTexts[0].color = InputManager.instance.GetKey(inputButton, 0).Equals(value[0]) ? textNormalColor : textDiffColor;
            buttonTexts[1].color = InputManager.instance.GetKey(inputButton, 1).Equals(value[1]) ? textNormalColor : textDiffColor;
            label.color = AreEqual(inputButton.keys, value) ? textNormalColor : textDiffColor;
        }

        /// <summary>
        /// Compares slot by slot; extra model slots match only with keyCode 0, so logic [A] and
        /// model [A, none] count as equal.
        /// </summary>
        private bool AreEqual(Key[] logic, Key[] model)
        {
            for (int i = 0; i < model.Length; i++)
            {
                Key m = model[i];
                if (i < logic.Length)
                {
                    Key l = logic[i];
                    if (!l.Equals(m))
                        return false;
                }
                else
                {
                    if ((int)m.keyCode != 0)
                        return false;
                }
            }
            return true;
        }
    }
}

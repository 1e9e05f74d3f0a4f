using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Concrete implementation of the options UI, implementing a value and a string
    /// </summary>
    public class StringOptionUI : OptionUIBase<string>
    {
        [Header("UI Refs")]
        public TMP_InputField field;

        #region Overrides

        public override void UpdateUIFromModel()
        {
            field.text = value;
        }

        /// <summary>
        /// Copied as is: empty text and any characters are accepted.
        /// </summary>
        public override void UpdateModelFromUI()
        {
            value = field.text;
        }

        #endregion
    }
}

/*
 * Writes bound text into a TMP input field, but skips the write while the field has focus so the
 * user's typing is not overwritten.
 */
using TMPro;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/TMPro Input Leaf")]
    public class DataBindingTMProTextInputLeaf : DataBindingTextLeafBase<TMP_InputField>
    {
        protected override void SetText(string text)
        {
            if (!this.text.isFocused)
                this.text.text = text;
        }
    }
}

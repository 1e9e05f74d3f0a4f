/*
 * Writes the formatted bound text from the base class straight into a TextMeshProUGUI label.
 */
using TMPro;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/TMPro Text Leaf")]
    public class DataBindingTMProTextLeaf : DataBindingTextLeafBase<TextMeshProUGUI>
    {
        protected override void SetText(string text)
        {
            this.text.text = text;
        }
    }
}

/*
 * Writes the text produced by the parameterized base class into a TextMeshProUGUI label, replacing
 * the whole text on each update.
 */
using TMPro;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/TMP Parameterized Text Leaf")]
    public class DataBindingTMProParameterizedTextLeaf : DataBindingParameterizedTextLeafBase<TextMeshProUGUI>
    {
        protected override void SetText(string text)
        {
            this.text.text = text;
        }
    }
}

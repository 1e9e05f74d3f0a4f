/*
 * Holds a named value for parameterized text and tooltip components to read. Its own update does
 * nothing, because those readers read cachedObject themselves.
 */
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Text Parameter Leaf")]
    public class DataBindingTextParameterLeaf : DataBindingLeaf
    {
        public string parameterName;

        protected override void UpdateLeaf()
        {
            return;
        }
    }
}

/*
 * A float variable; Add increases the stored value by the given amount.
 */
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingFloatVariable : DataBindingVariable<float>
    {
        public void Add(float val)
        {
            value += val;
        }
    }
}

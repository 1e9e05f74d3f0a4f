/*
 * A data binding variable that stores a single int value.
 */
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingIntVariable : DataBindingVariable<int>
    {
    }
}

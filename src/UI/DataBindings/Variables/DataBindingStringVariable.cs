/*
 * A data binding variable that stores a single string value.
 */
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingStringVariable : DataBindingVariable<string>
    {
    }
}

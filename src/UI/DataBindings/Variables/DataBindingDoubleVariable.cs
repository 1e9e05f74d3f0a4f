/*
 * A data binding variable that stores a single double value.
 */
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingDoubleVariable : DataBindingVariable<double>
    {
    }
}

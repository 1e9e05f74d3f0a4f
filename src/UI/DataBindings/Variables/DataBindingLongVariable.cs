/*
 * A data binding variable that stores a single long value.
 */
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingLongVariable : DataBindingVariable<long>
    {
    }
}

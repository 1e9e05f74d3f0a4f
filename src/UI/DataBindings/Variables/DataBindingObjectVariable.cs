/*
 * A data binding variable that stores any object as its value.
 */
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingObjectVariable : DataBindingVariable<System.Object>
    {
    }
}

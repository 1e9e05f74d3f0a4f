/*
 * A data binding variable that stores a Unity object reference.
 */
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingUnityObjectVariable : DataBindingVariable<UnityEngine.Object>
    {
    }
}

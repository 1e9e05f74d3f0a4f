using UnityEngine;

namespace UI.DataBindings
{
    /// <summary>
    /// Calls a method without parameters on the object of its binding, or a static method.
    /// </summary>
    [AddComponentMenu("DataBindings/Invoker")]
    public class DataBindingInvoker : MonoBehaviour
    {
        public DataBinding dataBinding;

        public SerializableMethodInfo method;

        public void Invoke()
        {
            var methodInfo = method.methodInfo;
            methodInfo.Invoke(methodInfo.IsStatic ? null : dataBinding.cachedObject, null);
        }
    }
}

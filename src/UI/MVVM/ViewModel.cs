/*
 * Groups the ViewModelParameter components on its GameObject and routes values and type queries to
 * them by name. Lookups use case-sensitive string equality and take the first match, so if two
 * parameters share a name, the later one is never reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI.MVVM
{
    [AddComponentMenu("DataBindings/MVVM/View Model")]
    public class ViewModel : MonoBehaviour
    {
        public void SetParameter(string parameterName, object obj)
        {
            ViewModelParameter viewModelParameter = GetParameters()
                .Where(p => p.parameterName.Equals(parameterName))
                .FirstOrDefault();

            // Unknown parameter names are ignored without error.
            if (viewModelParameter != null)
                viewModelParameter.SetTargetObject(obj);
        }
        
        public IEnumerable<ViewModelParameter> GetParameters()
        {
            return GetComponents<ViewModelParameter>();
        }

        public Type GetParameterType(string parameterName)
        {
            ViewModelParameter viewModelParameter = GetParameters()
                .Where(p => p.parameterName.Equals(parameterName))
                .FirstOrDefault();

            // Returns null when the parameter is missing or its type is unset.
            return viewModelParameter == null || viewModelParameter.parameterType == null ||
                   viewModelParameter.parameterType.IsNull()
                ? null
                : viewModelParameter.parameterType.type;
        }
    }
}

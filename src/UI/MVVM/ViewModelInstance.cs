/*
 * Spawns a copy of a view model prefab as a child and forwards values to it. Awake instantiates
 * the copy at this object's position and rotation, then pushes each
 * ViewModelInstanceParameterLeaf's current value into it by name. Type queries read the prefab's
 * parameters, while SetParameter writes to the spawned copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.MVVM
{
    [AddComponentMenu("DataBindings/MVVM/View Model Instance")]
    public class ViewModelInstance : MonoBehaviour
    {
        public ViewModel viewModel;
        public ViewModel viewModelInstance;

        public void Awake()
        {
            // Instantiated under this transform, then placed explicitly at this object's world
            // position and rotation.
            var go = Instantiate(viewModel.gameObject, transform, false);
            go.transform.position = transform.position;
            go.transform.rotation = transform.rotation;
            viewModelInstance = go.GetComponent<ViewModel>();

            var parameterLeafs = GetComponents<ViewModelInstanceParameterLeaf>();
            foreach (var viewModelInstanceParameterLeaf in parameterLeafs)
            {
                viewModelInstance.SetParameter(viewModelInstanceParameterLeaf.parameterName, viewModelInstanceParameterLeaf.cachedObject);
            }
        }

        public IEnumerable<ViewModelParameter> GetParameters()
        {
            // Without a prefab, reports no parameters instead of throwing.
            if (viewModel == null)
                return new ViewModelParameter[0];
            
            return viewModel.GetParameters();
        }

        public Type GetParameterType(string parameterName)
        {
            if (viewModel == null)
                return null;
            
            return viewModel.GetParameterType(parameterName);
        }

        public void SetParameter(string parameterName, object obj)
        {
            // Calls that arrive before Awake has created the copy are dropped.
            if (viewModelInstance == null)
                return;
            
            viewModelInstance.SetParameter(parameterName, obj);
        }
    }
}

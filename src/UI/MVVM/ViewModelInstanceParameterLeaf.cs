/*
 * On every leaf update, feeds its bound value into a named parameter of the ViewModelInstance on
 * the same object. It accepts only types assignable to that parameter's declared type.
 */
using System;
using UnityEngine;

namespace UI.MVVM
{
    [RequireComponent(typeof(ViewModelInstance))]
    [AddComponentMenu("DataBindings/MVVM/View Model Instance Parameter Leaf")]
    public class ViewModelInstanceParameterLeaf : DataBindings.DataBindingLeaf
    {
        private ViewModelInstance _viewModelInstance;

        public string parameterName;

        /// <summary>
        /// Looked up on first use and cached after that.
        /// </summary>
        public ViewModelInstance viewModelInstance
        {
            get
            {
                if (_viewModelInstance == null)
                    _viewModelInstance = GetComponent<ViewModelInstance>();
                return _viewModelInstance;
            }
        }

        protected override void UpdateLeaf()
        {
            viewModelInstance.SetParameter(parameterName, cachedObject);
        }

        public override bool AcceptsType(Type type)
        {
            // An unnamed or unknown parameter rejects every type.
            if (string.IsNullOrEmpty(parameterName))
                return false;
            
            Type acceptedType = viewModelInstance.GetParameterType(parameterName);
            return acceptedType != null ? acceptedType.IsAssignableFrom(type) : false;
        }
    }
}

/*
 * A named, typed slot inside a view model that also acts as a binding root, so values pushed in
 * through SetTargetObject become available to bind. When no value has been set, targetObject falls
 * back to parsing defaultValue with the type's Parse(string) method. With isCollection set, the
 * slot is typed as List<parameterType>, and incoming collections are copied into a new list of
 * that type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.MVVM
{
    [RequireComponent(typeof(ViewModel))]
    [AddComponentMenu("DataBindings/MVVM/View Model Parameter")]
    public class ViewModelParameter : DataBindings.DataBinding
    {
        public string parameterName;

        public SerializableType parameterType;

        public bool isCollection;

        public string defaultValue;
        
        private object _targetObject;

        /// <summary>
        /// The List&lt;T&gt; type, built on the first read of targetType and reused after that.
        /// </summary>
        private Type _genericCollectionType;
        
        public override string dataBindingName
        {
            get
            {
                if (targetType == null || targetType.IsNull())
                    return string.Empty;
                return "VM Parameter (" + parameterName + ", " + targetType.typeName + ")";
            }
        }

        protected override object targetObject
        {
            get
            {
                // An unset or null value falls back to the default, which is parsed again on every
                // read.
                if (_targetObject == null)
                    return GetDefault();
                return _targetObject;
            }
        }

        public override SerializableType targetType
        {
            get
            {
                if (isCollection)
                {
                    if (_genericCollectionType == null)
                        _genericCollectionType = typeof(List<>).MakeGenericType(parameterType.type);
                    return ReflectionSerializableCache<Type, SerializableType>.Get(_genericCollectionType);
                }
                
                return parameterType;
            }
        }

        public void SetTargetObject(object obj)
        {
            if (isCollection)
            {
                // Copying gives the slot its own list. obj must implement ICollection, and each
                // element must fit parameterType or Add throws.
                ICollection collection = (ICollection) obj;
                IList newCollection = (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(parameterType.type));
                foreach (var o in collection)
                {
                    newCollection.Add(o);
                }
                _targetObject = newCollection;
            }
            else
            {
                _targetObject = obj;
            }
        }

        public object GetDefault()
        {
            // An empty string and the text "NULL" both mean there is no default.
            if (string.IsNullOrEmpty(defaultValue) || "NULL".Equals(defaultValue))
                return null;
            
            // Parse is looked up on targetType, which in collection mode is the List type. For
            // int, the string "42" yields 42. A type with no public Parse(string) yields null.
            var parseMethod = targetType.type.GetMethod("Parse", new [] {typeof(string)});
            if (parseMethod != null)
                return parseMethod.Invoke(null, new object[] {defaultValue});
            return null;
        }

    }
}

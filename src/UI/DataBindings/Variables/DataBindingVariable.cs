/*
 * A named, typed value that acts as its own binding root. Its target object is the component
 * itself, typed as DataBindingVariable<T>. SetValue gives typed writes, while Set and Get give
 * untyped access. Set casts with (T), so an incompatible object throws.
 */
using System;
using UnityEngine;

namespace UI.DataBindings.Variables
{
    public class DataBindingVariable<T> : DataBinding, IDataBindingVariable
    {
        public string variableName;

        public T value;

        public virtual void SetValue(T value)
        {
            this.value = value;
        }

        public virtual void Set(System.Object obj)
        {
            value = (T) obj;
        }

        public virtual System.Object Get()
        {
            return value;
        }

        public override string dataBindingName
        {
            get { return "DB Variable " + variableName; }
        }

        public override SerializableType targetType
        {
            get { return ReflectionSerializableCache<System.Type, SerializableType>.Get(typeof(DataBindingVariable<T>)); }
        }

        protected override object targetObject
        {
            get { return this; }
        }
    }
}

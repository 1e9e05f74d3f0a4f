/*
 * A root binding that exposes one assigned Unity object as its target, typed by that object's
 * runtime type.
 */
using Newtonsoft.Json;
using UI.DataBindings;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Roots/Global DataBinding")]
    public class GlobalDataBinding : DataBinding
    {
        public Object boundObject;
        
        public override SerializableType targetType
        {
            // Reads boundObject.GetType(), so boundObject must be assigned. dataBindingName checks
            // for null first and returns an empty name instead.
            get { return ReflectionSerializableCache<System.Type, SerializableType>.Get(boundObject.GetType()); }
        }

        public override string dataBindingName
        {
            get
            {
                if (boundObject == null)
                    return string.Empty;

                return boundObject.name + " ( " + targetType.typeName + ")";
            }
        }

        protected override object targetObject
        {
            get { return boundObject; }
        }
    }
}

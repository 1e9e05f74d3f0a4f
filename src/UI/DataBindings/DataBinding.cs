using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UI.DataBindings
{
    /// <summary>
    /// A root that hands one object to the leaves bound to it; leaves read it, or one of its fields
    /// or properties, through cachedObject.
    /// </summary>
    public abstract class DataBinding : MonoBehaviour
    {
        public abstract SerializableType targetType { get; }

        public abstract string dataBindingName { get; }

        protected abstract object targetObject { get; }

        /// <summary>
        /// Read anew on every access, so leaves follow changes of the bound object.
        /// </summary>
        public object cachedObject
        {
            get { return targetObject; }
        }

        /// <summary>
        /// The public instance fields and properties of targetType, for a leaf to bind to.
        /// </summary>
        public virtual IEnumerable<SerializableFieldPropertyInfo> GetTargetFieldProperties()
        {
            if (targetType == null || targetType.IsNull())
                return new SerializableFieldPropertyInfo[0];

            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            return targetType.type.GetFields(flags).Select(SerializableFieldPropertyInfo.Get)
                .Union(targetType.type.GetProperties(flags).Select(SerializableFieldPropertyInfo.Get));
        }
    }
}
